// Stand-in for Mono.Android's Android.Content intents, receivers and content resolver, which are not served here.
using System;
using System.Collections.Generic;
using Android.OS;

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        NewTask = 0x10000000,
        ClearTask = 0x8000,
        ClearTop = 0x4000000,
        SingleTop = 0x20000000
    }

    public sealed class ComponentName : Java.Lang.Object
    {
        public ComponentName(string pkg, string cls)
        {
            PackageName = pkg;
            ClassName = cls;
        }

        public ComponentName(Context pkg, Type cls) : this(pkg.PackageName, cls.FullName)
        {
            Type = cls;
        }

        public string PackageName { get; }
        public string ClassName { get; }
        /// <summary>The C# class it names, when made from one.</summary>
        public Type Type { get; }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionInsert = "android.intent.action.INSERT";
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionBootCompleted = "android.intent.action.BOOT_COMPLETED";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(Context packageContext, Type type)
        {
            Component = new ComponentName(packageContext, type);
        }

        /// <summary>
        /// Categories are not copied here, unlike the platform's copy constructor, which copies
        /// them with the rest of the intent.
        /// </summary>
        public Intent(Intent o)
        {
            Action = o.Action;
            Data = o.Data;
            Type = o.Type;
            Component = o.Component;
            Flags = o.Flags;
            if (o.Extras != null)
                Extras = new Bundle(o.Extras);
        }

        public string Action { get; set; }
        public Net.Uri Data { get; set; }
        public string Type { get; set; }
        public ComponentName Component { get; set; }
        public ActivityFlags Flags { get; set; }
        public Bundle Extras { get; private set; }
        public readonly List<string> Categories = new List<string>();

        public static Intent MakeRestartActivityTask(ComponentName mainActivity)
        {
            var intent = new Intent(ActionMain) { Component = mainActivity, Flags = ActivityFlags.NewTask | ActivityFlags.ClearTask };
            intent.Categories.Add(CategoryLauncher);
            return intent;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        /// <summary>
        /// In this stub, setting the type leaves Data as it was, and SetData leaves Type as it was.
        /// On the platform, setType clears the data and setData clears the type.
        /// </summary>
        public Intent SetType(string type)
        {
            Type = type;
            return this;
        }

        public Intent SetData(Net.Uri data)
        {
            Data = data;
            return this;
        }

        private Intent Put(string name, object value)
        {
            (Extras ??= new Bundle()).Put(name, value);
            return this;
        }

        public Intent PutExtra(string name, string value) => Put(name, value);
        public Intent PutExtra(string name, bool value) => Put(name, value);
        public Intent PutExtra(string name, IParcelable value) => Put(name, value);

        public bool HasExtra(string name) => Extras != null && Extras.ContainsKey(name);
        public void RemoveExtra(string name) => Extras?.Remove(name);
        public string GetStringExtra(string name) => Extras?.GetString(name);
        public bool GetBooleanExtra(string name, bool defaultValue) => Extras == null ? defaultValue : Extras.GetBoolean(name, defaultValue);
        public Java.Lang.Object GetParcelableExtra(string name) => Extras?.Get(name) as Java.Lang.Object;
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }
}

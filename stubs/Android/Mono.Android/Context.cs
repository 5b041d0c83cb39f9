// Stand-in for Mono.Android's Android.Content.Context and shared preferences, which are not
// served here. Preferences are kept in JSON files in the stand-in device's data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Android.Content
{
    public enum FileCreationMode
    {
        Private = 0
    }

    public class Context : Java.Lang.Object
    {
        public const string ActivityService = "activity";
        public const string AudioService = "audio";
        public const string ConnectivityService = "connectivity";
        public const string NotificationService = "notification";
        public const string PowerService = "power";

        private static readonly Dictionary<string, Java.Lang.Object> services = new Dictionary<string, Java.Lang.Object>();

        /// <summary>Makes the system service of a name (one for the whole device), null for one the device lacks.</summary>
        public static Func<string, Java.Lang.Object> ServiceFactory = name => name switch
        {
            ActivityService => new App.ActivityManager(),
            AudioService => new Media.AudioManager(),
            ConnectivityService => new Net.ConnectivityManager(),
            NotificationService => new App.NotificationManager(),
            PowerService => new OS.PowerManager(),
            _ => null
        };

        public virtual string PackageName => PM.PackageManager.Manifest.PackageName;
        public virtual Context ApplicationContext => App.Application.Context;
        public virtual Context BaseContext => this;
        public virtual Res.Resources Resources => Res.Resources.System;
        /// <summary>
        /// Each read makes a new theme from the resources, whereas Android's Context returns the
        /// same theme object for the context every time.
        /// </summary>
        public virtual Res.Resources.Theme Theme => Resources.NewTheme();
        public virtual PM.PackageManager PackageManager => PM.PackageManager.Instance;
        public virtual ContentResolver ContentResolver => ContentResolver.Instance;

        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
        {
            return SharedPreferences.Get(name);
        }

        public string GetString(int resId) => Resources.GetString(resId);
        public Res.TypedArray ObtainStyledAttributes(int[] attrs) => new Res.TypedArray(attrs);

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            lock (services)
            {
                if (!services.TryGetValue(name, out Java.Lang.Object service) && (service = ServiceFactory(name)) != null)
                    services[name] = service;
                return service;
            }
        }

        public virtual PM.Permission CheckSelfPermission(string permission) => PM.PackageManager.Instance.CheckPermission(permission, PackageName);

        public virtual void StartActivity(Intent intent) => Send(intent)?.StartActivity(this, intent, -1);
        public void StartActivity(Type type) => StartActivity(new Intent(this, type));
        public virtual ComponentName StartService(Intent service) => Send(service) == null ? service.Component : Host.Shell.System.StartService(this, service);
        public virtual bool StopService(Intent name) => Send(name)?.StopService(this, name) ?? false;
        public virtual void SendBroadcast(Intent intent) => Send(intent)?.SendBroadcast(this, intent);

        protected static Host.ISystem Send(Intent intent)
        {
            if (Host.Shell.System == null)
                lock (Host.Shell.Sent)
                    Host.Shell.Sent.Add(intent);
            return Host.Shell.System;
        }
    }

    public class ContextWrapper : Context
    {
    }

    public interface ISharedPreferences
    {
        IDictionary<string, object> All { get; }
        bool Contains(string key);
        string GetString(string key, string defValue);
        int GetInt(string key, int defValue);
        long GetLong(string key, long defValue);
        bool GetBoolean(string key, bool defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor PutLong(string key, long value);
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor Remove(string key);
        ISharedPreferencesEditor Clear();
        bool Commit();
        void Apply();
    }

    /// <summary>One preferences file, kept in memory and written on each commit.</summary>
    public class SharedPreferences : ISharedPreferences
    {
        private static readonly Dictionary<string, SharedPreferences> files = new Dictionary<string, SharedPreferences>();
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();
        private readonly string path;

        private SharedPreferences(string name)
        {
            path = Path.Combine(Host.Device.DataDir, "shared_prefs", name + ".json");
            if (!File.Exists(path))
                return;
            foreach (var item in JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(path)))
            {
                JsonElement v = item.Value;
                values[item.Key] = v.ValueKind == JsonValueKind.String ? v.GetString()
                    : v.ValueKind == JsonValueKind.True || v.ValueKind == JsonValueKind.False ? v.GetBoolean()
                    : v.TryGetInt32(out int i) ? i : (object)v.GetInt64();
            }
        }

        public static SharedPreferences Get(string name)
        {
            lock (files)
            {
                if (!files.TryGetValue(name, out SharedPreferences prefs))
                    files[name] = prefs = new SharedPreferences(name);
                return prefs;
            }
        }

        internal static void Reset()
        {
            lock (files)
                files.Clear();
        }

        public IDictionary<string, object> All
        {
            get { lock (values) return new Dictionary<string, object>(values); }
        }

        public bool Contains(string key)
        {
            lock (values) return values.ContainsKey(key);
        }

        private T Read<T>(string key, T defValue)
        {
            lock (values)
            {
                if (!values.TryGetValue(key, out object v))
                    return defValue;
                if (v is T t)
                    return t;
                // JSON keeps no type: a long that fits an int comes back from the file as an int.
                if (v is int n && typeof(T) == typeof(long))
                    return (T)(object)(long)n;
                throw new InvalidCastException(key + " is not a " + typeof(T).Name);
            }
        }

        public string GetString(string key, string defValue) => Read(key, defValue);
        public int GetInt(string key, int defValue) => Read(key, defValue);
        public long GetLong(string key, long defValue) => Read(key, defValue);
        public bool GetBoolean(string key, bool defValue) => Read(key, defValue);

        public ISharedPreferencesEditor Edit() => new Editor(this);

        private class Editor : ISharedPreferencesEditor
        {
            private readonly SharedPreferences prefs;
            private readonly Dictionary<string, object> changes = new Dictionary<string, object>();
            private bool clear;

            public Editor(SharedPreferences prefs)
            {
                this.prefs = prefs;
            }

            private ISharedPreferencesEditor Put(string key, object value)
            {
                changes[key] = value;
                return this;
            }

            public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);
            public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);
            public ISharedPreferencesEditor PutLong(string key, long value) => Put(key, value);
            public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);
            public ISharedPreferencesEditor Remove(string key) => Put(key, null);

            public ISharedPreferencesEditor Clear()
            {
                clear = true;
                return this;
            }

            /// <summary>
            /// Android's Commit returns false when the write to disk fails. This one always returns
            /// true and lets an exception from the directory or file write propagate instead, after
            /// the in-memory values have already changed.
            /// </summary>
            public bool Commit()
            {
                lock (prefs.values)
                {
                    if (clear)
                        prefs.values.Clear();
                    foreach (var change in changes)
                    {
                        if (change.Value == null)
                            prefs.values.Remove(change.Key);
                        else
                            prefs.values[change.Key] = change.Value;
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(prefs.path));
                    File.WriteAllText(prefs.path, JsonSerializer.Serialize(prefs.values));
                }
                return true;
            }

            public void Apply()
            {
                // Android's Apply changes memory at once and writes to disk in the background.
                // This stub writes synchronously through Commit, so an I/O failure throws from
                // Apply.
                Commit();
            }
        }
    }
}

// Stand-in for Mono.Android's Android.App (activities, services, dialogs, notifications, manifest attributes), which is not served here.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        Ok = -1,
        FirstUser = 1
    }

    public class Activity : ContextWrapper
    {
        private Window window;
        private string title;

        public virtual Intent Intent { get; set; }
        public Window Window => window ??= new Window();
        public View ContentView { get; private set; }
        public bool IsFinishing { get; private set; }
        public bool IsResumed { get; private set; }
        public Result ResultCode { get; private set; } = Result.Canceled;
        public Intent ResultData { get; private set; }
        public Application Application => (Application)Application.Context;
        public virtual LayoutInflater LayoutInflater => LayoutInflater.From(this);
        public virtual MenuInflater MenuInflater => new MenuInflater(this);

        public string Title
        {
            get => title ?? (GetType().GetCustomAttributes(typeof(ActivityAttribute), true) is ActivityAttribute[] a && a.Length > 0 ? a[0].Label : null);
            set => title = value;
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnRestart()
        {
        }

        protected virtual void OnResume()
        {
            // Unlike Android, this stub's resume and pause also keep ActivityManager.Resumed, the
            // count that RunningAppProcesses reads to report foreground or background. An override
            // that skips base.OnResume or base.OnPause leaves that count wrong, and nothing throws
            // here as Android does when the super call is missing.
            if (!IsResumed)
                ActivityManager.Resumed++;
            IsResumed = true;
        }

        protected virtual void OnPause()
        {
            if (IsResumed)
                ActivityManager.Resumed--;
            IsResumed = false;
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void OnNewIntent(Intent intent)
        {
        }

        protected virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
        }

        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;
        public virtual bool OnPrepareOptionsMenu(IMenu menu) => true;
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        public virtual void OnBackPressed() => Finish();

        /// <summary>Lets the run-time host drive the protected lifecycle calls as the system does.</summary>
        public void Perform(string step, Bundle state = null, Intent intent = null, int requestCode = 0, Result resultCode = Result.Canceled)
        {
            switch (step)
            {
                case "create": OnCreate(state); break;
                case "start": OnStart(); break;
                case "restart": OnRestart(); break;
                case "resume": OnResume(); break;
                case "pause": OnPause(); break;
                case "stop": OnStop(); break;
                case "destroy": OnDestroy(); break;
                case "newintent": OnNewIntent(intent); break;
                case "result": OnActivityResult(requestCode, resultCode, intent); break;
                default: throw new ArgumentException(step);
            }
        }

        public virtual void SetContentView(int layoutResID) => SetContentView(LayoutInflater.Inflate(layoutResID, null));

        public virtual void SetContentView(View view) => ContentView = view;

        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        public View FindViewById(int id) => ContentView?.FindViewById(id);

        public void RunOnUiThread(Action action)
        {
            if (Host.MainThread.IsCurrent)
                action();
            else
                Host.MainThread.Post(action);
        }

        public void StartActivityForResult(Intent intent, int requestCode) => Send(intent)?.StartActivity(this, intent, requestCode);

        public void SetResult([GeneratedEnum] Result resultCode) => SetResult(resultCode, null);

        public void SetResult([GeneratedEnum] Result resultCode, Intent data)
        {
            ResultCode = resultCode;
            ResultData = data;
        }

        public virtual void Finish()
        {
            if (IsFinishing)
                return;
            IsFinishing = true;
            Host.Shell.System?.Finish(this);
        }

        /// <summary>
        /// Android's FinishAffinity also finishes the activities below this one in the task that
        /// share its affinity. This stub finishes only this activity.
        /// </summary>
        public void FinishAffinity() => Finish();

        public virtual void InvalidateOptionsMenu() => Host.Shell.System?.InvalidateOptionsMenu(this);

        public void RequestPermissions(string[] permissions, int requestCode) => PackageManager.Instance.Request(this, permissions, requestCode);
    }

    public enum StartCommandResult
    {
        Sticky = 1,
        NotSticky = 2
    }

    [Flags]
    public enum StartCommandFlags
    {
        Redelivery = 1,
        Retry = 2
    }

    public enum StopForegroundFlags
    {
        Remove = 1,
        Detach = 2
    }

    public abstract class Service : ContextWrapper
    {
        public Notification ForegroundNotification { get; private set; }
        private int foregroundId;

        public virtual void OnCreate()
        {
        }

        [return: GeneratedEnum]
        public virtual StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId) => StartCommandResult.Sticky;

        public abstract IBinder OnBind(Intent intent);

        public virtual void OnDestroy()
        {
        }

        public void StartForeground(int id, Notification notification)
        {
            ForegroundNotification = notification;
            foregroundId = id;
            NotificationManager.FromContext(this).Notify(id, notification);
        }

        public void StopForeground(bool removeNotification) => StopForeground(removeNotification ? StopForegroundFlags.Remove : StopForegroundFlags.Detach);

        public void StopForeground(StopForegroundFlags flags)
        {
            if (ForegroundNotification != null && flags == StopForegroundFlags.Remove)
                NotificationManager.FromContext(this).Cancel(foregroundId);
            ForegroundNotification = null;
        }

        public void StopSelf() => StopService(new Intent(this, GetType()));

    }

    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        public Dialog(Context context)
        {
            Context = context;
        }

        public Context Context { get; }
        public string Title { get; private set; }
        public bool Cancelable { get; private set; } = true;
        public bool IsShowing { get; private set; }

        public virtual void SetTitle(string title) => Title = title;
        public void SetCancelable(bool flag) => Cancelable = flag;

        public virtual void Show()
        {
            IsShowing = true;
            Host.Shell.System?.Show(this);
        }

        public virtual void Dismiss()
        {
            if (!IsShowing)
                return;
            IsShowing = false;
            Host.Shell.System?.Dismiss(this);
        }

        public virtual void Cancel() => Dismiss();
    }

    public class AlertDialog : Dialog
    {
        protected AlertDialog(Context context) : base(context)
        {
        }

        public string Message { get; private set; }

        public virtual void SetMessage(string message) => Message = message;
    }

    public class ProgressDialog : AlertDialog
    {
        public ProgressDialog(Context context) : base(context)
        {
        }
    }

    public enum Importance
    {
        Foreground = 100,
        Background = 400
    }

    public class ActivityManager : Java.Lang.Object
    {
        internal static int Resumed;

        /// <summary>The app's one process: in the foreground while one of its activities is resumed.</summary>
        public IList<RunningAppProcessInfo> RunningAppProcesses => new List<RunningAppProcessInfo>
        {
            new RunningAppProcessInfo { ProcessName = Application.Context.PackageName, Importance = Resumed > 0 ? Importance.Foreground : Importance.Background }
        };

        public class RunningAppProcessInfo : Java.Lang.Object
        {
            public string ProcessName { get; set; }
            public Importance Importance { get; set; }
        }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        OneShot = 0x40000000
    }

    public sealed class PendingIntent : Java.Lang.Object
    {
        private PendingIntent(Context context, Intent intent)
        {
            Context = context;
            Intent = new Intent(intent);
        }

        public Context Context { get; }
        /// <summary>A copy of the intent as it was when the pending intent was made.</summary>
        public Intent Intent { get; }

        /// <summary>
        /// The stub ignores requestCode and flags. Each call makes a new pending intent with its
        /// own copy of the intent, without the lookup of a matching existing one that Android does.
        /// OneShot also does not stop Send from starting the activity again.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, [GeneratedEnum] PendingIntentFlags flags) => new PendingIntent(context, intent);

        public void Send() => Context.StartActivity(Intent);
    }

    [Flags]
    public enum NotificationFlags
    {
        OngoingEvent = 2,
        Insistent = 4,
        AutoCancel = 16,
        NoClear = 32,
        HighPriority = 128
    }

    public enum NotificationPriority
    {
        Max = 2
    }

    public enum NotificationImportance
    {
        Default = 3,
        High = 4
    }

    public enum NotificationVisibility
    {
        Public = 1
    }

    /// <summary>A notification as its builder fills it.</summary>
    public class Notification : Java.Lang.Object
    {
        public NotificationFlags Flags { get; set; }
        public string ChannelId { get; set; }
        public int Icon { get; set; }
        public string ContentTitle { get; set; }
        public string ContentText { get; set; }
        public string Category { get; set; }
        public int Priority { get; set; }
        public PendingIntent ContentIntent { get; set; }
        public PendingIntent FullScreenIntent { get; set; }
        public readonly List<Action> Actions = new List<Action>();

        public class Action : Java.Lang.Object
        {
            public Action(int icon, string title, PendingIntent intent)
            {
                Icon = icon;
                Title = title;
                ActionIntent = intent;
            }

            public int Icon { get; }
            public string Title { get; }
            public PendingIntent ActionIntent { get; }
        }
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, [GeneratedEnum] NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
        public NotificationVisibility LockscreenVisibility { get; set; }
        public Net.Uri Sound { get; private set; }
        public long[] VibrationPattern { get; private set; }
        public bool ShouldVibrate { get; private set; }
        public bool ShouldShowLights { get; private set; }

        public void EnableVibration(bool vibration) => ShouldVibrate = vibration;
        public void EnableLights(bool lights) => ShouldShowLights = lights;
        /// <summary>
        /// The audio attributes are dropped here, while Android keeps them with the channel's
        /// sound.
        /// </summary>
        public void SetSound(Net.Uri sound, Media.AudioAttributes audioAttributes) => Sound = sound;
        public void SetVibrationPattern(long[] vibrationPattern) => VibrationPattern = vibrationPattern;
    }

    public class NotificationManager : Java.Lang.Object
    {
        private readonly Dictionary<string, NotificationChannel> channels = new Dictionary<string, NotificationChannel>();
        public readonly Dictionary<int, Notification> Active = new Dictionary<int, Notification>();

        public static NotificationManager FromContext(Context context) => (NotificationManager)context.GetSystemService(Context.NotificationService);

        /// <summary>
        /// Here a channel whose id was already created is replaced whole. Android keeps the
        /// existing channel and its settings, updating only a few fields such as its name.
        /// </summary>
        public void CreateNotificationChannel(NotificationChannel channel) => channels[channel.Id] = channel;

        public NotificationChannel GetNotificationChannel(string channelId) => channels.TryGetValue(channelId, out NotificationChannel c) ? c : null;

        public void Notify(int id, Notification notification)
        {
            Active[id] = notification;
            Host.Shell.System?.Notify(id, notification);
        }

        public void Cancel(int id)
        {
            if (Active.Remove(id))
                Host.Shell.System?.Cancel(id);
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public SoftInput WindowSoftInputMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
    }
}

namespace Android.Content
{
    public interface IDialogInterface : IJavaObject
    {
        void Cancel();
        void Dismiss();
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }
    }

}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 128,
        ScreenSize = 1024
    }

    public enum ScreenOrientation
    {
        Portrait = 1
    }

    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
        SingleTask = 2
    }
}

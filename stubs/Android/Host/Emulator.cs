// Stand-in device (not part of Android): the system side of the stand-in Android at run time. One UI thread with a
// queue (the thread that starts the emulator), the activity stack, services, broadcasts, dialogs, permission requests
// and notifications. The host program and tests drive it with the commands a user types (see Commands.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Provider;
using Android.Views;
using SupportAlertDialog = Android.Support.V7.App.AlertDialog;

namespace Android.Host
{
    public sealed partial class Emulator : ISystem
    {
        private enum State
        {
            Created,
            Started,
            Resumed,
            Paused,
            Stopped
        }

        private readonly List<Activity> stack = new List<Activity>();
        private readonly Dictionary<Activity, State> states = new Dictionary<Activity, State>();
        private readonly Dictionary<Activity, (Activity Caller, int Code)> callers = new Dictionary<Activity, (Activity, int)>();
        private readonly List<(Activity Caller, int Code)> outside = new List<(Activity, int)>();
        private readonly Dictionary<Type, Service> services = new Dictionary<Type, Service>();
        private readonly List<Dialog> dialogs = new List<Dialog>();
        private readonly Dictionary<int, (Notification Notification, string Text)> notifications = new Dictionary<int, (Notification, string)>();
        private readonly TextWriter console;
        private readonly Tee output;
        private object shown = "none";
        private bool background;
        private int startId;

        private Emulator()
        {
            console = Console.Out;
            Console.SetOut(output = new Tee(console));
        }

        /// <summary>The emulator the app runs in, null before Start.</summary>
        public static Emulator Current { get; private set; }

        /// <summary>A crash prints FATAL EXCEPTION and ends the process with code 1 (the host); else it is thrown as a FatalException (tests).</summary>
        public bool ExitOnCrash { get; set; }

        /// <summary>True after the quit command.</summary>
        public bool Stopped { get; private set; }

        /// <summary>The activity on top of the stack, null when there is none.</summary>
        public Activity Activity => stack.Count == 0 ? null : stack[stack.Count - 1];

        /// <summary>Everything printed since the start: events, the app's console output, screens.</summary>
        public string Output => output.Since(0);

        /// <summary>
        /// Boots the stand-in device on the calling thread, which becomes the UI thread: the app's data in
        /// <paramref name="dataDir"/> (a fresh temporary folder when null), then its main-launcher activity.
        /// </summary>
        public static Emulator Start(string dataDir = null, Assembly app = null, bool exitOnCrash = false)
        {
            Device.DataDir = dataDir ?? Path.Combine(Path.GetTempPath(), "android-data-" + Guid.NewGuid().ToString("N"));
            if (app != null)
                PackageManager.App = app;
            var emulator = new Emulator { ExitOnCrash = exitOnCrash };
            ActivityManager.Resumed = 0;
            Current = emulator;
            Shell.System = emulator;
            MainThread.Thread = Thread.CurrentThread;
            MainThread.Clear();
            LayoutInflater.Inflater = Inflater.Inflate;
            MenuInflater.Reader = Inflater.ReadMenu;
            ContentResolver.Providers[ContactsContract.Authority] = new ContactsProvider();
            Plugin.Connectivity.CrossConnectivity.Reset();
            emulator.Run("open");
            emulator.waited = emulator.output.Length;
            return emulator;
        }

        /// <summary>Unhooks the emulator from the framework and gives the console back.</summary>
        public void Stop()
        {
            Stopped = true;
            if (Shell.System == this)
                Shell.System = null;
            if (Current == this)
                Current = null;
            Console.SetOut(console);
        }

        private static void Print(string line) => Console.WriteLine(line);

        private static string Quote(string s) => "\"" + (s ?? "").Replace("\n", "\\n") + "\"";

        private static void OnUi(Action action)
        {
            if (MainThread.IsCurrent)
                action();
            else
                MainThread.Post(action);
        }

        /// <summary>Runs the UI queue, laying out the screen after each action: at least until nothing is due, and for <paramref name="ms"/> milliseconds.</summary>
        public void Pump(int ms = 0)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(ms);
            while (true)
            {
                if (Guard(() => MainThread.RunNext(TimeSpan.Zero)) | Guard(Layout))
                    continue;
                TimeSpan left = end - DateTime.UtcNow;
                if (left <= TimeSpan.Zero)
                    return;
                Guard(() => MainThread.RunNext(left));
            }
        }

        private bool Guard(Func<bool> step)
        {
            try
            {
                return step();
            }
            catch (FatalException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw Crash(e);
            }
        }

        /// <summary>An exception escaping on the UI thread: printed as a device logs it; the process ends unless a test runs it.</summary>
        private FatalException Crash(Exception e)
        {
            while (e is TargetInvocationException && e.InnerException != null)
                e = e.InnerException;
            Print("FATAL EXCEPTION: main");
            Print(e.ToString());
            // With ExitOnCrash off, the crash only becomes a FatalException thrown to the caller,
            // and the process keeps running. On an Android device, an uncaught exception on the
            // main thread ends the app's process.
            if (ExitOnCrash)
            {
                Console.Out.Flush();
                Environment.Exit(1);
            }
            return new FatalException(e);
        }

        public class FatalException : Exception
        {
            public FatalException(Exception inner) : base("FATAL EXCEPTION: " + inner.Message, inner)
            {
            }
        }

        // The activity stack. Starting and finishing are posted, as the system does them after the caller returns.

        void ISystem.StartActivity(Context from, Intent intent, int requestCode) => MainThread.Post(() => Launch(from, intent, requestCode));

        void ISystem.Finish(Activity activity) => MainThread.Post(() => Close(activity, true));

        private void Launch(Context from, Intent intent, int requestCode)
        {
            // An intent is resolved only by its explicit component. An implicit intent is never
            // matched against the intent filters of the app's own activities, as Android would do;
            // it is printed as INTENT and treated as leaving the app.
            Type type = intent.Component?.Type ?? (intent.Component == null ? null : PackageManager.App?.GetType(intent.Component.ClassName));
            if (type == null || !typeof(Activity).IsAssignableFrom(type))
            {
                Print("INTENT " + Describe(intent));
                if (requestCode >= 0 && from is Activity caller)
                    outside.Add((caller, requestCode));
                return;
            }
            background = false;
            // Only single-top is honoured, through the flag or the activity attribute. The
            // singleTask and singleInstance launch modes are treated here like the standard mode.
            bool singleTop = intent.Flags.HasFlag(ActivityFlags.SingleTop) || type.GetCustomAttribute<ActivityAttribute>()?.LaunchMode == LaunchMode.SingleTop;
            // The task is cleared whenever ClearTask is set. Android applies ClearTask only when
            // NewTask is also set.
            if (intent.Flags.HasFlag(ActivityFlags.ClearTask))
                foreach (Activity a in stack.AsEnumerable().Reverse().ToArray())
                    Close(a, false);
            else if (intent.Flags.HasFlag(ActivityFlags.ClearTop) && stack.FindLast(a => a.GetType() == type) is Activity found)
            {
                while (Activity != found)
                    Close(Activity, false);
                if (!singleTop)
                    Close(found, false);
            }
            Activity top = Activity;
            if (top != null && singleTop && top.GetType() == type)
            {
                Pause(top);
                top.Perform("newintent", intent: intent);
                Resume(top);
                Changed();
                return;
            }
            var activity = (Activity)Activator.CreateInstance(type);
            activity.Intent = intent;
            if (requestCode >= 0 && from is Activity c)
                callers[activity] = (c, requestCode);
            if (top != null)
                Pause(top);
            stack.Add(activity);
            states[activity] = State.Created;
            activity.Perform("create");
            if (activity.IsFinishing)
                Close(activity, true);
            else
            {
                Resume(activity);
                if (top != null && stack.Contains(top))
                    Stop(top);
            }
            Changed();
        }

        /// <summary>Destroys an activity; when it was on top, the one below comes back (with the result it asked for).</summary>
        private void Close(Activity activity, bool resumeBelow)
        {
            if (!stack.Contains(activity))
                return;
            bool top = activity == Activity;
            Pause(activity);
            stack.Remove(activity);
            if (callers.Remove(activity, out var c) && stack.Contains(c.Caller))
                c.Caller.Perform("result", intent: activity.ResultData, requestCode: c.Code, resultCode: activity.ResultCode);
            if (top && resumeBelow && Activity != null && !background)
                Resume(Activity);
            Stop(activity);
            activity.Perform("destroy");
            if (fragments.TryGetValue(activity, out var attached))
                foreach (var f in attached)
                    f.Fragment.OnDestroyView();
            states.Remove(activity);
            fragments.Remove(activity);
            menus.Remove(activity);
            // Dialogs still open on the closed activity are removed without any DIALOG closed
            // line. On an Android device, a dialog left open when its activity is destroyed is
            // reported as a leaked window.
            dialogs.RemoveAll(d => d.Context == activity);
            Changed();
        }

        private void Resume(Activity activity)
        {
            State state = states[activity];
            if (state == State.Resumed)
                return;
            if (state == State.Stopped)
                activity.Perform("restart");
            if (state == State.Created || state == State.Stopped)
                activity.Perform("start");
            activity.Perform("resume");
            states[activity] = State.Resumed;
            if (fragments.TryGetValue(activity, out var list))
                foreach (var f in list.ToArray())
                    f.Fragment.OnResume();
        }

        private void Pause(Activity activity)
        {
            if (states.TryGetValue(activity, out State state) && state == State.Resumed)
            {
                activity.Perform("pause");
                states[activity] = State.Paused;
            }
        }

        private void Stop(Activity activity)
        {
            Pause(activity);
            if (states.TryGetValue(activity, out State state) && (state == State.Started || state == State.Paused))
            {
                activity.Perform("stop");
                states[activity] = State.Stopped;
            }
        }

        /// <summary>Prints the activity the user sees when it changes.</summary>
        private void Changed()
        {
            Activity top = background ? null : Activity;
            object now = (object)top ?? (background ? "home" : "none");
            if (Equals(now, shown))
                return;
            shown = now;
            Print("ACTIVITY " + (top?.GetType().Name ?? now));
        }

        private static string Describe(Intent intent)
        {
            var s = new StringBuilder(intent.Action ?? intent.Component?.ClassName ?? "");
            if (intent.Data != null)
                s.Append(" data=").Append(intent.Data);
            if (intent.Type != null)
                s.Append(" type=").Append(intent.Type);
            foreach (string key in intent.Extras?.KeySet() ?? new string[0])
                s.Append(' ').Append(key).Append('=').Append(intent.Extras.Get(key));
            return s.ToString();
        }

        // Services and broadcasts: one instance per service; manifest receivers by intent filter or by class.

        ComponentName ISystem.StartService(Context from, Intent service)
        {
            MainThread.Post(() =>
            {
                Type type = service.Component.Type;
                Service s;
                bool created = false;
                lock (services)
                    if (!services.TryGetValue(type, out s))
                    {
                        services[type] = s = (Service)Activator.CreateInstance(type);
                        created = true;
                    }
                if (created)
                    s.OnCreate();
                s.OnStartCommand(service, 0, ++startId);
            });
            return service.Component;
        }

        bool ISystem.StopService(Context from, Intent service)
        {
            Service s;
            lock (services)
                if (services.Remove(service.Component.Type, out s))
                    MainThread.Post(s.OnDestroy);
            return s != null;
        }

        void ISystem.SendBroadcast(Context from, Intent intent) => MainThread.Post(() =>
        {
            foreach (Type t in PackageManager.App.GetTypes())
                if (typeof(BroadcastReceiver).IsAssignableFrom(t) && !t.IsAbstract && (intent.Component?.Type == t
                    || intent.Action != null && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action))))
                    ((BroadcastReceiver)Activator.CreateInstance(t)).OnReceive(Application.Context, intent);
        });

        // Dialogs, permission requests, notifications.

        void ISystem.InvalidateOptionsMenu(Activity activity) => OnUi(() => menus.Remove(activity));

        void ISystem.Show(Dialog dialog) => OnUi(() =>
        {
            dialogs.Remove(dialog);
            dialogs.Add(dialog);
            Print("DIALOG " + Describe(dialog));
        });

        void ISystem.Dismiss(Dialog dialog) => OnUi(() =>
        {
            if (dialogs.Remove(dialog))
                Print("DIALOG closed " + Quote(dialog.Title ?? (dialog as AlertDialog)?.Message));
        });

        /// <summary>The dialogs the user sees: the permission requests and those of the activity on top.</summary>
        private List<Dialog> Dialogs() => dialogs.Where(d => d is PermissionDialog || !background && d.Context == Activity || !(d.Context is Activity)).ToList();

        private static string Describe(Dialog dialog)
        {
            var s = new StringBuilder(dialog is ProgressDialog ? "progress " : "");
            s.Append(Quote(dialog.Title));
            if (dialog is AlertDialog alert)
                s.Append(' ').Append(Quote(alert.Message));
            if (dialog is SupportAlertDialog d)
            {
                for (int i = 0; i < (d.Items?.Length ?? 0); i++)
                    s.Append(" item ").Append(i).Append(' ').Append(Quote(d.Items[i])).Append(i == d.CheckedItem ? " checked" : "");
                foreach (var b in d.Buttons.OrderByDescending(b => b.Key))
                    s.Append(b.Key == -1 ? " positive " : b.Key == -2 ? " negative " : " neutral ").Append(Quote(b.Value.Text));
            }
            return s.ToString();
        }

        /// <summary>
        /// The permission request is shown as an ordinary alert dialog among the app's dialogs, so
        /// the dialog and back commands answer it. On Android, the prompt belongs to the system
        /// rather than the app.
        /// </summary>
        void ISystem.RequestPermissions(Activity activity, string[] permissions, int requestCode) => MainThread.Post(() =>
        {
            Pause(activity);
            new PermissionDialog(this, activity, permissions, requestCode).Show();
        });

        /// <summary>The system's permission request: Permitir grants the permissions, Negar (or back) refuses them.</summary>
        private sealed class PermissionDialog : SupportAlertDialog
        {
            private readonly Emulator emulator;
            private readonly Activity activity;
            private readonly string[] permissions;
            private readonly int requestCode;

            public PermissionDialog(Emulator emulator, Activity activity, string[] permissions, int requestCode) : base(activity)
            {
                this.emulator = emulator;
                this.activity = activity;
                this.permissions = permissions;
                this.requestCode = requestCode;
                SetTitle("Permitir acesso?");
                SetMessage(string.Join(", ", permissions));
                SetCancelable(true);
                SetButton(-1, "Permitir", (s, e) => Answer(true));
                SetButton(-2, "Negar", (s, e) => Answer(false));
            }

            public override void Cancel()
            {
                base.Cancel();
                Answer(false);
            }

            private void Answer(bool granted)
            {
                // One answer grants or refuses every requested permission that is not yet granted,
                // all in one step. Android asks about each permission group in a separate prompt.
                foreach (string p in permissions)
                    if (activity.CheckSelfPermission(p) != Permission.Granted && PackageManager.Manifest.RequestedPermissions.Contains(p))
                        PackageManager.Grant(p, granted);
                activity.OnRequestPermissionsResult(requestCode, permissions, permissions.Select(activity.CheckSelfPermission).ToArray());
                if (emulator.Activity == activity && !emulator.background)
                    emulator.Resume(activity);
            }
        }

        void ISystem.Notify(int id, Notification notification) => OnUi(() =>
        {
            var s = new StringBuilder("NOTIFICATION " + id + " " + Quote(notification.ContentTitle) + " " + Quote(notification.ContentText));
            foreach (Notification.Action a in notification.Actions)
                s.Append(" action ").Append(Quote(a.Title));
            s.Append(notification.FullScreenIntent != null ? " fullscreen" : "");
            if (!notifications.TryGetValue(id, out var old) || old.Text != s.ToString())
                Print(s.ToString());
            notifications[id] = (notification, s.ToString());
        });

        void ISystem.Cancel(int id) => OnUi(() =>
        {
            if (notifications.Remove(id))
                Print("NOTIFICATION " + id + " cancelled");
        });

        /// <summary>Keeps what is written to the console, so that commands and tests can read it.</summary>
        private sealed class Tee : TextWriter
        {
            private readonly TextWriter inner;
            private readonly StringBuilder text = new StringBuilder();

            public Tee(TextWriter inner)
            {
                this.inner = inner;
            }

            public override Encoding Encoding => inner.Encoding;

            public int Length
            {
                get { lock (text) return text.Length; }
            }

            public string Since(int start)
            {
                lock (text)
                    return text.ToString(start, text.Length - start);
            }

            public override void Write(char value)
            {
                lock (text)
                    text.Append(value);
                inner.Write(value);
            }

            public override void Write(string value)
            {
                lock (text)
                    text.Append(value);
                inner.Write(value);
            }

            public override void Flush() => inner.Flush();
        }
    }
}

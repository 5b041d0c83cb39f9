// Stand-in device (not part of Android): what the run-time host does for the framework.
using Android.App;
using Android.Content;
using System.Collections.Generic;

namespace Android.Host
{
    /// <summary>The system side of the stand-in: the host implements it; unset, requests are only recorded.</summary>
    public interface ISystem
    {
        void StartActivity(Context from, Intent intent, int requestCode);
        void Finish(Activity activity);
        ComponentName StartService(Context from, Intent service);
        bool StopService(Context from, Intent service);
        void SendBroadcast(Context from, Intent intent);
        void InvalidateOptionsMenu(Activity activity);
        void RequestPermissions(Activity activity, string[] permissions, int requestCode);
        void Show(Dialog dialog);
        void Dismiss(Dialog dialog);
        void Notify(int id, Notification notification);
        void Cancel(int id);
    }

    public static class Shell
    {
        public static ISystem System { get; set; }
        /// <summary>Activity and service intents and broadcasts sent while no host is set.</summary>
        public static readonly List<Intent> Sent = new List<Intent>();
    }
}

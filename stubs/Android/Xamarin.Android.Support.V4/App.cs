// Stand-in for Xamarin.Android.Support.V4's Android.Support.V4.App (fragments, their manager and
// pager adapter, ActivityCompat, NotificationCompat), which is not served here.
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Views;

namespace Android.Support.V4.App
{
    public class Fragment : Java.Lang.Object
    {
        /// <summary>The activity it is attached to; its manager sets it when it adds the fragment.</summary>
        public FragmentActivity Activity { get; internal set; }
        public Resources Resources => Activity.Resources;
        public bool HasOptionsMenu { get; set; }

        private FragmentManager childFragmentManager;
        public FragmentManager ChildFragmentManager => childFragmentManager ??= new FragmentManager(Activity);

        public virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;

        public virtual void OnViewCreated(Android.Views.View view, Bundle savedInstanceState)
        {
        }

        public virtual void OnResume()
        {
        }

        public virtual void OnDestroyView()
        {
        }

        public virtual void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
        }

        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        public void StartActivity(Intent intent) => Activity.StartActivity(intent);
    }

    /// <summary>
    /// Holds only its activity. It has none of the library's transactions, lookups or back stack,
    /// so nothing here adds, attaches or shows a fragment.
    /// </summary>
    public class FragmentManager : Java.Lang.Object
    {
        /// <summary>The activity whose fragments it manages; the fragments it adds are attached to it.</summary>
        internal readonly FragmentActivity activity;

        internal FragmentManager(FragmentActivity activity)
        {
            this.activity = activity;
        }
    }

    public class FragmentActivity : Activity
    {
        private FragmentManager supportFragmentManager;
        public FragmentManager SupportFragmentManager => supportFragmentManager ??= new FragmentManager(this);
    }

    /// <summary>
    /// Keeps the manager but never calls GetItem. The library's adapter adds and reattaches the
    /// fragments GetItem returns as pages come into view.
    /// </summary>
    public abstract class FragmentPagerAdapter : Android.Support.V4.View.PagerAdapter
    {
        protected readonly FragmentManager FragmentManager;

        protected FragmentPagerAdapter(FragmentManager fm)
        {
            FragmentManager = fm;
        }

        public abstract Fragment GetItem(int position);
    }

    public class ActivityCompat : Content.ContextCompat
    {
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
            => activity.RequestPermissions(permissions, requestCode);
    }

    public class NotificationCompat
    {
        public class Builder : Java.Lang.Object
        {
            private readonly Notification notification = new Notification();

            public Builder(Context context)
            {
            }

            public Builder(Context context, string channelId)
            {
                notification.ChannelId = channelId;
            }

            public Builder SetChannelId(string channelId) { notification.ChannelId = channelId; return this; }
            public Builder SetSmallIcon(int icon) { notification.Icon = icon; return this; }
            public Builder SetContentTitle(string title) { notification.ContentTitle = title; return this; }
            public Builder SetContentText(string text) { notification.ContentText = text; return this; }
            public Builder SetCategory(string category) { notification.Category = category; return this; }
            public Builder SetPriority(int pri) { notification.Priority = pri; return this; }
            public Builder SetContentIntent(PendingIntent intent) { notification.ContentIntent = intent; return this; }
            public Builder SetOngoing(bool ongoing) => SetFlag(NotificationFlags.OngoingEvent, ongoing);
            public Builder SetAutoCancel(bool autoCancel) => SetFlag(NotificationFlags.AutoCancel, autoCancel);

            public Builder SetFullScreenIntent(PendingIntent intent, bool highPriority)
            {
                notification.FullScreenIntent = intent;
                return SetFlag(NotificationFlags.HighPriority, highPriority);
            }

            public Builder AddAction(int icon, string title, PendingIntent intent)
            {
                notification.Actions.Add(new Notification.Action(icon, title, intent));
                return this;
            }

            private Builder SetFlag(NotificationFlags flag, bool on)
            {
                notification.Flags = on ? notification.Flags | flag : notification.Flags & ~flag;
                return this;
            }

            /// <summary>
            /// Gives back the builder's own notification, the same object on every call, so later
            /// setter calls change notifications already built. The library makes a new one on each
            /// call.
            /// </summary>
            public Notification Build() => notification;
        }
    }
}

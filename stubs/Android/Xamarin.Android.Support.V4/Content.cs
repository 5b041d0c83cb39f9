// Stand-in for Xamarin.Android.Support.V4's Android.Support.V4.Content (ContextCompat), which is not served here.
using Android.Content;
using Android.Content.PM;

namespace Android.Support.V4.Content
{
    public class ContextCompat : Java.Lang.Object
    {
        public static Permission CheckSelfPermission(Context context, string permission) => context.CheckSelfPermission(permission);
    }
}

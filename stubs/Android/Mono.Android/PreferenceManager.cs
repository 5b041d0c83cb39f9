// Stand-in for Mono.Android's Android.Preferences.PreferenceManager, which is not served here.
using Android.Content;

namespace Android.Preferences
{
    public class PreferenceManager
    {
        public static ISharedPreferences GetDefaultSharedPreferences(Context context)
        {
            return context.GetSharedPreferences(context.PackageName + "_preferences", FileCreationMode.Private);
        }
    }
}

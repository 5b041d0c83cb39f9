// Stand-in for the Xamarin Settings plug-in (Plugin.Settings), which is not served here: its values
// live in the default SharedPreferences, as the plug-in keeps them on Android.
using Android.Content;
using Android.Preferences;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    /// <summary>
    /// Only the string, int and bool overloads and Remove are here. The plug-in's interface also
    /// has overloads for other value types and members such as Contains and Clear, so calls to
    /// those find nothing.
    /// </summary>
    public interface ISettings
    {
        bool AddOrUpdateValue(string key, string value, string fileName = null);
        bool AddOrUpdateValue(string key, int value, string fileName = null);
        bool AddOrUpdateValue(string key, bool value, string fileName = null);
        string GetValueOrDefault(string key, string defaultValue, string fileName = null);
        int GetValueOrDefault(string key, int defaultValue, string fileName = null);
        bool GetValueOrDefault(string key, bool defaultValue, string fileName = null);
        void Remove(string key, string fileName = null);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        public static ISettings Current { get; } = new SettingsImplementation();

        private class SettingsImplementation : ISettings
        {
            private static ISharedPreferences Prefs(string fileName)
            {
                Context context = Android.App.Application.Context;
                return fileName == null ? PreferenceManager.GetDefaultSharedPreferences(context)
                    : context.GetSharedPreferences(fileName, FileCreationMode.Private);
            }

            public bool AddOrUpdateValue(string key, string value, string fileName = null)
            {
                if (value == null)
                {
                    Remove(key, fileName);
                    return true;
                }
                return Prefs(fileName).Edit().PutString(key, value).Commit();
            }

            public bool AddOrUpdateValue(string key, int value, string fileName = null)
                => Prefs(fileName).Edit().PutInt(key, value).Commit();

            public bool AddOrUpdateValue(string key, bool value, string fileName = null)
                => Prefs(fileName).Edit().PutBoolean(key, value).Commit();

            public string GetValueOrDefault(string key, string defaultValue, string fileName = null)
                => Prefs(fileName).GetString(key, defaultValue);

            public int GetValueOrDefault(string key, int defaultValue, string fileName = null)
                => Prefs(fileName).GetInt(key, defaultValue);

            public bool GetValueOrDefault(string key, bool defaultValue, string fileName = null)
                => Prefs(fileName).GetBoolean(key, defaultValue);

            public void Remove(string key, string fileName = null)
            {
                Prefs(fileName).Edit().Remove(key).Commit();
            }
        }
    }
}

// Stand-in device (not part of Android): the one data folder that holds all app state.
using System;
using System.IO;

namespace Android.Host
{
    public static class Device
    {
        private static string dataDir;

        /// <summary>
        /// The app's data folder: preferences, account store and the Personal folder (HOME).
        /// A run or a test sets it so that each starts clean; unset, a fresh temporary one is made.
        /// </summary>
        public static string DataDir
        {
            get
            {
                if (dataDir == null)
                    DataDir = Path.Combine(Path.GetTempPath(), "android-data-" + Guid.NewGuid().ToString("N"));
                return dataDir;
            }
            set
            {
                Directory.CreateDirectory(value);
                dataDir = Path.GetFullPath(value);
                Environment.SetEnvironmentVariable("HOME", dataDir);
                // .NET on Linux gives $HOME/Documents as the Personal folder, and only once it exists.
                Directory.CreateDirectory(Path.Combine(dataDir, "Documents"));
                Content.SharedPreferences.Reset();
            }
        }
    }
}

// Stand-in for Mono.Android's Android.OS (bundles, handlers, build info, power), which is not served here.
using System;
using System.Collections.Generic;
using Android.Runtime;

namespace Android.OS
{
    public interface IParcelable : IJavaObject
    {
    }

    public interface IBinder : IJavaObject
    {
    }

    public sealed class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public Bundle()
        {
        }

        public Bundle(Bundle b)
        {
            values = new Dictionary<string, object>(b.values);
        }

        public ICollection<string> KeySet() => values.Keys;
        public bool ContainsKey(string key) => values.ContainsKey(key);
        public void Remove(string key) => values.Remove(key);
        public object Get(string key) => values.TryGetValue(key, out object v) ? v : null;
        internal void Put(string key, object value) => values[key] = value;

        private T Read<T>(string key, T defaultValue) => values.TryGetValue(key, out object v) && v is T t ? t : defaultValue;

        public string GetString(string key) => Read<string>(key, null);
        public bool GetBoolean(string key, bool defaultValue = false) => Read(key, defaultValue);
    }

    /// <summary>Posts to the UI thread's queue (the one looper the stand-in has).</summary>
    public class Handler : Java.Lang.Object
    {
        /// <summary>
        /// This always posts to the UI queue and returns true. A platform handler posts to the
        /// looper of the thread it was made on and returns false once that looper has quit.
        /// </summary>
        public bool PostDelayed(Action action, long delayMillis)
        {
            Host.MainThread.Post(action, delayMillis);
            return true;
        }
    }

    public enum BuildVersionCodes
    {
        Kitkat = 19,
        Lollipop = 21,
        M = 23,
        Q = 29
    }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt = BuildVersionCodes.Q;
        }
    }

    [Flags]
    public enum WakeLockFlags
    {
        Partial = 1
    }

    public sealed class PowerManager : Java.Lang.Object
    {
        public static PowerManager FromContext(Content.Context context) => (PowerManager)context.GetSystemService(Content.Context.PowerService);

        public WakeLock NewWakeLock(WakeLockFlags levelAndFlags, string tag) => new WakeLock();

        public sealed class WakeLock : Java.Lang.Object
        {
            private bool counted = true;
            private int count;

            public bool IsHeld => count > 0;
            public void SetReferenceCounted(bool value) => counted = value;
            public void Acquire() => count = counted ? count + 1 : 1;

            /// <summary>
            /// Here, releasing a lock that is not held throws even when the lock is not
            /// reference-counted. The platform throws only for a reference-counted lock.
            /// </summary>
            public void Release()
            {
                if (count == 0)
                    throw new Java.Lang.RuntimeException("WakeLock under-locked");
                count = counted ? count - 1 : 0;
            }
        }
    }

    public static class Environment
    {
        public const string DirectoryMusic = "Music";

        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(System.IO.Path.Combine(Host.Device.DataDir, "sdcard"));

        public static Java.IO.File GetExternalStoragePublicDirectory(string type) => new Java.IO.File(System.IO.Path.Combine(ExternalStorageDirectory.AbsolutePath, type));
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path)
        {
            AbsolutePath = path;
        }

        public string AbsolutePath { get; }
        public override string ToString() => AbsolutePath;
    }
}

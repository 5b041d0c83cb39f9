// Stand-in for Mono.Android's Android.Content.PM: the package manager, reading the app's embedded
// AndroidManifest.xml, and the permissions granted on the stand-in device. Not served here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;

namespace Android.Content.PM
{
    public enum Permission
    {
        Granted = 0,
        Denied = -1
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
        public string VersionName { get; set; }
        public int VersionCode { get; set; }
        public IList<string> RequestedPermissions { get; set; }
    }

    public class PackageManager : Java.Lang.Object
    {
        private static readonly XNamespace android = "http://schemas.android.com/apk/res/android";
        private static Assembly app;
        private static PackageInfo manifest;
        public static readonly PackageManager Instance = new PackageManager();

        /// <summary>The permissions that must be granted at run time; the others are granted by declaring them.</summary>
        public static readonly string[] Dangerous =
        {
            Android.Manifest.Permission.Camera, Android.Manifest.Permission.RecordAudio, Android.Manifest.Permission.ReadContacts,
            Android.Manifest.Permission.WriteContacts, Android.Manifest.Permission.WriteExternalStorage, Android.Manifest.Permission.ReadExternalStorage,
            Android.Manifest.Permission.ReadPhoneState, Android.Manifest.Permission.CallPhone, Android.Manifest.Permission.WriteSettings
        };

        /// <summary>The app: the loaded assembly that embeds AndroidManifest.xml, unless the host sets it.</summary>
        public static Assembly App
        {
            get => app ??= AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => !a.IsDynamic && a.GetManifestResourceNames().Contains("AndroidManifest.xml"));
            set
            {
                app = value;
                manifest = null;
            }
        }

        public static PackageInfo Manifest
        {
            get
            {
                if (manifest != null)
                    return manifest;
                using (Stream s = App?.GetManifestResourceStream("AndroidManifest.xml"))
                {
                    // Until the app is loaded, only its package name is known.
                    XElement root = s == null ? new XElement("manifest", new XAttribute("package", "com.tallelio.droid")) : XDocument.Load(s).Root;
                    var info = new PackageInfo
                    {
                        PackageName = (string)root.Attribute("package"),
                        VersionName = (string)root.Attribute(android + "versionName"),
                        VersionCode = (int?)root.Attribute(android + "versionCode") ?? 0,
                        RequestedPermissions = root.Elements("uses-permission").Select(e => (string)e.Attribute(android + "name")).ToList()
                    };
                    return s == null ? info : manifest = info;
                }
            }
        }

        private static string GrantedFile => Path.Combine(Host.Device.DataDir, "granted_permissions.txt");

        public static ISet<string> Granted
        {
            get
            {
                lock (Instance)
                    return new HashSet<string>(File.Exists(GrantedFile) ? File.ReadAllLines(GrantedFile) : new string[0]);
            }
        }

        /// <summary>What the user answers to the permission dialog; the host's "grant" sets it.</summary>
        public static void Grant(string permission, bool granted = true)
        {
            lock (Instance)
            {
                ISet<string> all = Granted;
                if (granted)
                    all.Add(permission);
                else
                    all.Remove(permission);
                File.WriteAllLines(GrantedFile, all);
            }
        }

        /// <summary>
        /// Only the app's own package is known, and the flags are ignored, so RequestedPermissions
        /// is filled on every call. The platform answers for every installed package and fills the
        /// permissions only when the Permissions flag is passed.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            if (packageName != Manifest.PackageName)
                throw new NameNotFoundException(packageName);
            return Manifest;
        }

        /// <summary>
        /// The SDK level is not consulted, so dangerous permissions need a run-time grant here even
        /// below Android M, where the platform grants them at install. WriteSettings also counts as
        /// granted only through the Grant list, not through the system settings screen.
        /// </summary>
        public Permission CheckPermission(string permName, string pkgName)
        {
            return pkgName == Manifest.PackageName && Manifest.RequestedPermissions.Contains(permName)
                && (!Dangerous.Contains(permName) || Granted.Contains(permName)) ? Permission.Granted : Permission.Denied;
        }

        /// <summary>Asks the user for the permissions not yet granted, as the system's dialog does; with none missing, answers at once.</summary>
        internal void Request(Activity activity, string[] permissions, int requestCode)
        {
            if (Host.Shell.System != null && permissions.Any(p => CheckPermission(p, activity.PackageName) != Permission.Granted))
                Host.Shell.System.RequestPermissions(activity, permissions, requestCode);
            else
                Host.MainThread.Post(() => activity.OnRequestPermissionsResult(requestCode, permissions, permissions.Select(p => CheckPermission(p, activity.PackageName)).ToArray()));
        }

        /// <summary>The intent that starts the app: its activity marked MainLauncher.</summary>
        public Intent GetLaunchIntentForPackage(string packageName)
        {
            Type main = packageName == Manifest.PackageName ? App?.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true) : null;
            if (main == null)
                return null;
            var intent = new Intent(Intent.ActionMain) { Component = new ComponentName(Application.Context, main) };
            intent.Categories.Add(Intent.CategoryLauncher);
            return intent.SetFlags(ActivityFlags.NewTask);
        }

        public class NameNotFoundException : Java.Lang.Exception
        {
            public NameNotFoundException(string message) : base(message)
            {
            }
        }
    }

    [Flags]
    public enum PackageInfoFlags
    {
        Activities = 1,
        Permissions = 4096
    }
}

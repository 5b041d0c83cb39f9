/*
 * Reports whether any running process named after this app's package has foreground importance. A
 * null process list counts as not in the foreground.
 */
using Android.App;
using Android.Content;

namespace Tallelio.Droid
{
	public class ForegroundChecker
	{
		public static bool IsAppOnForeground(Context context)
		{
			var activityManager = (ActivityManager)context.GetSystemService(Context.ActivityService);
			var appProcesses = activityManager.RunningAppProcesses;
			if (appProcesses == null)
			{
				return false;
			}

			string packageName = context.PackageName;
			foreach (ActivityManager.RunningAppProcessInfo appProcess in appProcesses)
			{
				if (appProcess.Importance == Importance.Foreground && appProcess.ProcessName.Equals(packageName))
				{
					return true;
				}
			}
			return false;
		}
	}
}

/*
 * On device boot, starts CallReceiverService, but only if the user has turned on the "startOnBoot"
 * preference.
 */
using Android.App;
using Android.Content;
using Android.Preferences;

namespace Tallelio.Droid.Services
{
    [BroadcastReceiver(Enabled = true)]
    [IntentFilter(new string[] { Intent.ActionBootCompleted })]
    public class StartReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            // "startOnBoot" defaults to false, so the service does not start at boot until
            // AppManagementActivity has saved the switch as on.
            if(PreferenceManager.GetDefaultSharedPreferences(Application.Context).GetBoolean("startOnBoot", false))
            {
                var intentStart = new Intent(context, typeof(CallReceiverService));
                Application.Context.StartService(intentStart);
            }
        }
    }
}

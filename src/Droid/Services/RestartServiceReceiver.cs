/*
 * Restarts CallReceiverService every time it receives a broadcast. It logs a debug line first.
 */
using Android.App;
using Android.Content;
using Android.Util;

namespace Tallelio.Droid.Services
{
    /// <summary>
    /// No intent filter is declared, so this receiver gets only broadcasts addressed to it
    /// explicitly. Unlike StartReceiver, the restart is not gated by any preference.
    /// </summary>
    [BroadcastReceiver(Enabled = true)]
    public class RestartServiceReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            Log.Debug("TALLELIO", "Service Stops! Oooooooooooooppppssssss!!!!");
            var intentStart = new Intent(context, typeof(CallReceiverService));
            Application.Context.StartService(intentStart);
        }
    }
}

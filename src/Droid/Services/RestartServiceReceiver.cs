/*
 * Restarts CallReceiverService every time it receives a broadcast. It logs a debug line first.
 */
using Android.App;
using Android.Content;
using Android.Util;

namespace Tallelio.Droid.Services
{
    /// <summary>
    /// Receives the broadcast that CallReceiverService sends from OnDestroy. Unlike StartReceiver,
    /// the restart is not gated by any preference.
    /// </summary>
    [BroadcastReceiver(Enabled = true)]
    [IntentFilter(new string[] { "Tallelio.Droid.Services.RestartServiceReceiver" })]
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

/*
 * Receives every callback of the PortSIP SDK and turns the ones it handles into app state and UI.
 * Call events replace PortSipManager.Instance.CurrentSession; an incoming call opens
 * CallIncomingActivity or a full-screen notification; failures and closes reject or terminate the
 * session. Registration results drive a delayed retry on the first attempt, the message-summary
 * subscription, and success or failure calls on any launcher or main activity reference that is
 * set. Incoming signaling updates PABX extension online state and the unread voice message count
 * in shared preferences. Subscribers learn of these through four events; many callbacks are empty
 * or only log.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Android.App;
using Android.Content;
using Android.Media;
using Android.Net;
using Android.OS;
using Android.Preferences;
using Android.Text;
using Android.Util;
using Android.Widget;
using Tallelio.Shared;
using Plugin.Connectivity.Abstractions;
using PortSIP;

namespace Tallelio.Droid
{
    public class PortSipEventsListener : IPortSIPEvents
    {

        /// <summary>
        /// Used for toasts, preferences, notifications and starting activities, so it must stay
        /// usable for as long as the SDK delivers callbacks.
        /// </summary>
        Context context;

        /// <summary>
        /// Raised only on the non-first-try failure path, and only after SIPRegistered and
        /// Registering are reset.
        /// </summary>
        public event EventHandler RegisterFailed;
        /// <summary>
        /// Raised after the message-summary subscription step and before SIPRegistered is set to
        /// true.
        /// </summary>
        public event EventHandler RegisterSuccess;
        /// <summary>
        /// Raised after a message-summary notification has been parsed and its count committed to
        /// preferences.
        /// </summary>
        public event EventHandler MessagesUpdated;
        /// <summary>
        /// Raised with empty arguments whenever signaling contains the provisioning-profile event
        /// header.
        /// </summary>
        public event EventHandler ProvisioningProfile;

        public PortSipEventsListener(Context c)
        {
            context = c;
        }

        /// <summary>
        /// Empty callbacks like this one only satisfy IPortSIPEvents; the SDK's event is ignored.
        /// </summary>
        void IPortSIPEvents.onACTVTransferFailure(long sessionId, string reason, int code)
        {
        }

        void IPortSIPEvents.onAudioRawCallback(long sessionId, int callbackType, byte[] data, int dataLength, int samplingFreqHz)
        {
        }

        void IPortSIPEvents.onDialogStateUpdated(string BLFMonitoredUri,
                    string BLFDialogState, string BLFDialogId, string BLFDialogDirection)
        {
        }

        void IPortSIPEvents.onInviteAnswered(long sessionId, string callerDisplayName, string caller,
            string calleeDisplayName, string callee, string audioCodecNames, string videoCodecNames,
            bool existsAudio, bool existsVideo, string sipMessage)

        {
            Log.Debug("TalleLio", "onInviteAnswered");
            Log.Debug("TalleLio", "Event: Invite Answered");
            Log.Debug("TalleLio", "Session Id: " + sessionId);
            Log.Debug("TalleLio", "Caller Display Name: " + callerDisplayName);
            Log.Debug("TalleLio", "Caller: " + caller);
            Log.Debug("TalleLio", "Callee Display Name: " + calleeDisplayName);
            Log.Debug("TalleLio", "Callee: " + callee);
            Log.Debug("TalleLio", "audio Codec Names: " + audioCodecNames);
            Log.Debug("TalleLio", "video Codec Names: " + videoCodecNames);
            Log.Debug("TalleLio", "exists Audio: " + existsAudio);
            Log.Debug("TalleLio", "exists Video: " + existsVideo);

            // Replaces CurrentSession with a new item built from the caller fields. The
            // null-conditional skips the status refresh when CallScreenActivity.Open is null.
            SessionItem tempSession = new SessionItem(sessionId, callerDisplayName, caller);
            PortSipManager.Instance.CurrentSession = tempSession;


            CallScreenActivity.Open?.ChangeStatusText();

        }

        void IPortSIPEvents.onInviteBeginingForward(string forwardTo)
        {
            Log.Debug("TalleLio", "Event: Invite Begining Forwarded");
        }

        void IPortSIPEvents.onInviteClosed(long sessionId)
        {
            Log.Debug("TalleLio", "Event: Invite Closed");
            Log.Debug("TalleLio", "Session Id: " + sessionId);

            // The call screen is told first, then the manager terminates the session.
            CallScreenActivity.CallGivenUp(sessionId);
            PortSipManager.Instance.TerminateSession(sessionId);

        }

        void IPortSIPEvents.onInviteConnected(long sessionId)
        {
            Log.Debug("TalleLio", "Event: Invite Connected");

        }

        void IPortSIPEvents.onInviteFailure(long sessionId, string reason, int code, string sipMessage)
        {
            Log.Debug("TalleLio", "Event: Invite Failure");
            Log.Debug("TalleLio", "Session Id: " + sessionId);
            Log.Debug("TalleLio", "Reason: " + reason);
            Log.Debug("TalleLio", "Code: " + code);
            // SIP 486 (Busy Here) and 480 (Temporarily Unavailable) each get a long toast; other
            // codes are only logged.
            if (code == 486)
            {
                Toast.MakeText(context, "Ramal Ocupado", ToastLength.Long).Show();
            }else if(code == 480){
                Toast.MakeText(context, "Ramal Indisponível", ToastLength.Long).Show();
            }

            // The failure reason is kept on the manager before Reject is called for the failed
            // session.
            PortSipManager.Instance.InviteFailureReason = reason;

            PortSipManager.Instance.Reject(sessionId);
        }


        /// <summary>
        /// Builds the incoming-call notification used on Android 10 and later when the app is in
        /// the background. The shown title is fixed and the text is callNumber.
        /// </summary>
        public void ShowPendingCallNotification(string contentTitle, string contentText,
            Android.Content.Intent intent, Android.Content.Context context,
            long sessionId, string callerDisplayName, string callNumber)
        {
            // Vibration pattern in milliseconds: no delay, vibrate 1200, pause 1000.
            long[] pattern = { 0, 1200, 1000 };

            var fullScreenPendingIntent = PendingIntent.GetActivity(context, 0,
                intent,
                PendingIntentFlags.OneShot);

            // intentReject is the same Intent object as intent, not a copy. Its action is set to
            // REJECT and then ACCEPT before each PendingIntent is created, all with request code 0
            // and OneShot.
            Intent intentReject = intent;
            intentReject.SetAction("REJECT");
            PendingIntent pIntentReject = PendingIntent.GetActivity(context, 0, intentReject, PendingIntentFlags.OneShot);

            intentReject.SetAction("ACCEPT");
            PendingIntent pIntentAccept = PendingIntent.GetActivity(context, 0, intentReject, PendingIntentFlags.OneShot);

            // Android keeps a channel's settings once it is created. When a channel with this id
            // already exists, the settings below are skipped and the existing ones apply.
            var channelId = "notifytallelio_003";

            NotificationManager notificationManager = NotificationManager.FromContext(context);
            var chan = notificationManager.GetNotificationChannel(channelId);

            if (chan == null)
            {
                chan = new NotificationChannel(channelId, "INCOMING_CALL", NotificationImportance.High);
                chan.EnableVibration(true);
                chan.EnableLights(true);
                chan.SetSound(RingtoneManager.GetDefaultUri(RingtoneType.Ringtone),
                    new AudioAttributes.Builder()
                    .SetUsage(AudioUsageKind.Notification)
                    .Build());
                chan.LockscreenVisibility = NotificationVisibility.Public;
                chan.EnableVibration(true);
                chan.SetVibrationPattern(pattern);
                notificationManager.CreateNotificationChannel(chan);
            }
            // Dispose releases only the managed wrapper; the registered channel stays with the
            // system.
            chan?.Dispose();

            // The two actions carry the accept and reject pending intents; SetOngoing keeps the
            // notification from being swiped away.
            Notification notification = new Android.Support.V4.App.NotificationCompat.Builder(context)
                          .SetChannelId(channelId)
                          .SetSmallIcon(Resource.Drawable.whitelogotalleliolarge)  // Small icon displayed in the status bar and in the event list
                                                                                   .SetContentTitle("TalleLio - Recebendo chamada")
                                                                                      .SetContentText(callNumber)
                                                                                      .SetOngoing(true)
                                                                                      .SetCategory("call")
                                                                                      .SetPriority((int)NotificationPriority.Max)
                                                                                      .SetFullScreenIntent(fullScreenPendingIntent, true)
                                                                                      .SetAutoCancel(true)
                                                                                      .AddAction(Resource.Drawable.aceitarChamadaIcon, "Atender", pIntentAccept)
                                                                                      .AddAction(Resource.Drawable.desligarIcon, "Ignorar", pIntentReject)
                                                                                      .Build();

            // Insistent makes the notification sound repeat until the notification is cancelled or
            // its window is opened.
            notification.Flags |= NotificationFlags.HighPriority
                                                        | NotificationFlags.Insistent;

            // Fire off the notification
            notificationManager.Notify(1331, notification);
            // Disposing after Notify releases only the managed wrapper; the posted notification
            // stays.
            notification?.Dispose();
        }

        void IPortSIPEvents.onInviteIncoming(long sessionId, string callerDisplayName, string caller,
            string calleeDisplayName, string callee, string audioCodecNames, string videoCodecNames,
            bool existsAudio, bool existsVideo, string sipMessage)
        {

            var notificationManager = (NotificationManager)context.GetSystemService(Context.NotificationService);

            Log.Debug("TalleLio", "onInviteIncoming");
            Log.Debug("TalleLio", "Event: Invite Incoming");
            Log.Debug("TalleLio", "Session Id: " + sessionId);
            Log.Debug("TalleLio", "Caller Display Name: " + callerDisplayName);
            Log.Debug("TalleLio", "Caller: " + caller);
            Log.Debug("TalleLio", "Callee Display Name: " + calleeDisplayName);
            Log.Debug("TalleLio", "Callee: " + callee);
            Log.Debug("TalleLio", "audio Codec Names: " + audioCodecNames);
            Log.Debug("TalleLio", "video Codec Names: " + videoCodecNames);
            Log.Debug("TalleLio", "exists Audio: " + existsAudio);
            Log.Debug("TalleLio", "exists Video: " + existsVideo);

            // Example: caller "sip:1001@x" gives callerNumber "1001". A caller without "@" keeps
            // its whole text with "sip:" removed.
            string callerNumber = caller.Split('@')[0].Replace("sip:", "");

            // With no CurrentSession this is the only call, so it becomes CurrentSession and the
            // incoming-call screen is shown.
            if (PortSipManager.Instance.CurrentSession == null)
            {

                SessionItem tempSession = new SessionItem(sessionId, callerDisplayName, callerNumber);
                PortSipManager.Instance.CurrentSession = tempSession;

                Intent active = new Intent(context, typeof(CallIncomingActivity));

                active.PutExtra("caller", callerDisplayName);
                active.PutExtra("callerNumber", callerNumber);

                // In the foreground the activity starts directly. In the background, Android 10
                // (Q) and later limit starting activities, so a full-screen notification is posted
                // instead; older versions start the activity in a new task.
                if (ForegroundChecker.IsAppOnForeground(context))
                {
                    active.SetFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop);
                    context.StartActivity(active);
                }
                else
                {
                    if (Build.VERSION.SdkInt >= BuildVersionCodes.Q)
                    {
                        active.SetFlags(ActivityFlags.ClearTop | ActivityFlags.ClearTask);
                        ShowPendingCallNotification(callerDisplayName, callerNumber, active, context, sessionId, callerDisplayName, callerNumber);
                    }
                    else
                    {
                        active.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);
                        context.StartActivity(active);
                    }
                }
            }
            else
            {
                // A call arriving while another is current is appended to
                // PortSipManager.Instance.Queue when holdCallFlag is set (default false).
                // Otherwise it is rejected with 486 (Busy Here).
                try
                {
                    bool shouldHoldCall = PreferenceManager.GetDefaultSharedPreferences(context).GetBoolean("holdCallFlag", false);

                    if (shouldHoldCall)
                    {
                        SessionItem tempSession = new SessionItem();
                        tempSession.SessionID = sessionId;
                        tempSession.caller = callerDisplayName;
                        tempSession.callerNumber = callerNumber;

                        PortSipManager.Instance.Queue.AddLast(tempSession);
                    }
                    else
                    {
                        Log.Debug("TALLELIO", "Rejecting incoming call");
                        PortSipManager.Instance.engine.rejectCall(sessionId, 486);
                    }
                }
                catch (Exception e)
                {
                    // Exceptions are only logged; if one is thrown before the queue or reject
                    // step, the call is neither queued nor rejected.
                    Log.Debug("TALLELIO", e.StackTrace);
                }
            }
        }

        /// <summary>
        /// Applies the same queue-or-reject rule as the busy branch of onInviteIncoming.
        /// </summary>
        private void RejectCall(long sessionId, string callerDisplayName, string callNumber)
        {
            try
            {
                bool shouldHoldCall = PreferenceManager.GetDefaultSharedPreferences(context).GetBoolean("holdCallFlag", false);

                if (shouldHoldCall)
                {
                    SessionItem tempSession = new SessionItem();
                    tempSession.SessionID = sessionId;
                    tempSession.caller = callerDisplayName;
                    tempSession.callerNumber = callNumber;

                    PortSipManager.Instance.Queue.AddLast(tempSession);
                }
                else
                {
                    Log.Debug("TALLELIO", "Rejecting incoming call");
                    PortSipManager.Instance.engine.rejectCall(sessionId, 486);
                }
            }
            catch (Exception e)
            {
                Log.Debug("TALLELIO", e.StackTrace);
            }
        }

        void IPortSIPEvents.onInviteRinging(long sessionId, string statusText, int statusCode, string sipMessage)
        {
            Log.Debug("TalleLio", "Event: Invite Ringing");
            Log.Debug("TalleLio", "Session Id: " + sessionId);
            Log.Debug("TalleLio", "Status Text: " + statusText);
            Log.Debug("TalleLio", "Status Code: " + statusCode);

            // For outgoing calls, ringing and progress events set CurrentSession with empty caller
            // fields, and each event replaces the previous item.
            SessionItem tempSession = new SessionItem(sessionId, "", "");
            PortSipManager.Instance.CurrentSession = tempSession;

        }

        void IPortSIPEvents.onInviteSessionProgress(long sessionId, string audioCodecNames,
            string videoCodecNames, bool existsEarlyMedia, bool existsAudio, bool existsVideo, string sipMessage)
        {
            Log.Debug("TalleLio", "Event: Invite Session Progress");
            Log.Debug("TalleLio", "Session Id: " + sessionId);

            SessionItem tempSession = new SessionItem(sessionId, "", "");
            PortSipManager.Instance.CurrentSession = tempSession;

            // Early media is turned on in the engine only when the progress reports it; nothing
            // here turns it off.
            if (existsEarlyMedia)
            {
                PortSipManager.Instance.engine.enableEarlyMedia(existsEarlyMedia);
            }
        }

        void IPortSIPEvents.onInviteTrying(long sessionId)
        {
            Log.Debug("TalleLio", "Event: Invite Trying");
        }

        void IPortSIPEvents.onInviteUpdated(long sessionId, string audioCodecNames, string videoCodecNames,
            bool existsAudio, bool existsVideo, string sipMessage)
        {
            Log.Debug("TalleLio", "Event: Invite Updated");
        }

        void IPortSIPEvents.onPlayAudioFileFinished(long sessionId, string fileName)
        {
        }

        void IPortSIPEvents.onPlayVideoFileFinished(long sessionId)
        {
        }

        void IPortSIPEvents.onPresenceOffline(string fromDisplayName, string from)
        {
            Log.Debug("TalleLio", "Event: onPresenceOffline");
        }

        void IPortSIPEvents.onPresenceOnline(string fromDisplayName, string from, string stateText)
        {
            Log.Debug("TalleLio", "Event: onPresenceOnline");
        }

        void IPortSIPEvents.onPresenceRecvSubscribe(long subscribeId, string fromDisplayName, string from, string subject)
        {
            Log.Debug("TalleLio", "Event: onPresenceRecvSubscribe");
        }

        void IPortSIPEvents.onReceivedRefer(long sessionId, long referId, string to, string referFrom, string referSipMessage)
        {
        }

        void IPortSIPEvents.onReceivedRTPPacket(long sessionId, bool isAudio, byte[] RTPPacket, int packetSize)
        {
        }

        /// <summary>
        /// Picks a branch by the event header found in the raw signaling text, so at most one
        /// branch runs. Every message is logged at the end.
        /// </summary>
        void IPortSIPEvents.onReceivedSignaling(long sessionId, string signaling)
        {

            if (signaling.Contains("Event: dialog"))
            {
                // Takes the digits of the first dialog id attribute as the extension number.
                // Example: a body with dialog id "1001" yields "1001", which is then matched
                // against each PABX entry's first number.
                Regex filter = new Regex("<dialog id=\"(?<number>\\d+)\"");
                //<dialog id="1001" call-id="starstar-1001-863101030935813-f5d007a93d" direction="recipient">

                Match match = filter.Match(signaling);

                string extensionNumber = match.Groups["number"].Value;
                ContactShared extension = ContactManager.Instance.GetContactPABX(extensionNumber);

                if (extension != null)
                {
                    bool previousValue = extension.IsOnline;

                    // Any dialog state other than terminated counts as online. Fragments are
                    // refreshed only when the value actually changes.
                    extension.IsOnline = !signaling.Contains("<state>terminated</state>");

                    if (extension.IsOnline != previousValue)
                    {
                        ContactTabsFragment.RefreshFrags();
                    }
                }


            }
            else if (signaling.Contains("Event: message-summary"))
            {

                // Example: "Voice-Message: 3/7" stores 3 as messagesUnread. Without a match,
                // number1 is empty and 0 is stored.
                Regex regex = new Regex("Voice-Message: (?<number1>\\d+)/(?<number2>\\d+)");

                Match match = regex.Match(signaling);

                try
                {
                    string number1 = match.Groups["number1"].Value;
                    string number2 = match.Groups["number2"].Value;
                    int messages = 0;

                    if (!String.IsNullOrEmpty(number1))
                    {
                        // A count too large for int throws and is caught below, leaving
                        // preferences unchanged and MessagesUpdated not raised.
                        messages = int.Parse(number1);
                    }

                    ISharedPreferencesEditor Editor = PreferenceManager.GetDefaultSharedPreferences(context).Edit();
                    Editor.PutInt("messagesUnread", messages);
                    Editor.Commit();

                    // Raised only after Commit, so handlers that read messagesUnread from
                    // preferences see the new value.
                    if (MessagesUpdated != null)
                    {
                        MessagesUpdated(this, EventArgs.Empty);
                    }

                }
                catch (Exception e)
                {
                    Console.WriteLine("Error: " + e.Message);
                }

            }
            else if (signaling.Contains("Event: provisioning-profile"))
            {
                if (ProvisioningProfile != null)
                {
                    ProvisioningProfile(this, EventArgs.Empty);
                }

            }


            Console.WriteLine("onReceivedSignaling");
            Log.Debug("TalleLioStatus", signaling);
        }

        void IPortSIPEvents.onRecvDtmfTone(long sessionId, int tone)
        {
        }

        void IPortSIPEvents.onRecvInfo(string infoMessage)
        {
        }

        void IPortSIPEvents.onRecvMessage(long sessionId, string mimeType, string subMimeType, byte[] messageData, int messageDataLength)
        {
        }

        void IPortSIPEvents.onRecvNotifyOfSubscription(long sessionId, string notifyMessage, byte[] messageData, int messageDataLength)
        {
            Console.WriteLine("onRecvNotifyOfSubscription");
        }

        void IPortSIPEvents.onRecvOptions(string optionsMessage)
        {
            Console.WriteLine("onRecvOptions");
        }

        void IPortSIPEvents.onRecvOutOfDialogMessage(string fromDisplayName, string from,
            string toDisplayName, string to, string mimeType, string subMimeType,
            byte[] messageData, int messageDataLength, string sipMessage)
        {
            Console.WriteLine("onRecvOutOfDialogMessage");
        }

        void IPortSIPEvents.onReferAccepted(long sessionId)
        {
        }

        void IPortSIPEvents.onReferRejected(long sessionId, string reason, int code)
        {
        }

        void IPortSIPEvents.onRegisterFailure(string statusText, int statusCode, string sipMessage)
        {
            Log.Debug("TalleLio", "Event: Register Failure");
            Log.Debug("TalleLio", "Status Text: " + statusText);
            Log.Debug("TalleLio", "Status Code: " + statusCode);

            // On the first try, a background thread waits six seconds and calls
            // TryRegister(false). The early return skips the failure reporting and leaves
            // Registering unchanged.
            if (PortSipManager.Instance.FirstTry)
            {
                new System.Threading.Thread(new System.Threading.ThreadStart(delegate
                {
                    System.Threading.Thread.Sleep(6000);
                    PortSipManager.Instance.TryRegister(false);
                })).Start();

                return;
            }
            else
            {
                // SIPRegistered and Registering are reset here only when something subscribes to
                // RegisterFailed; Registering is also cleared after this block on this path.
                if (RegisterFailed != null)
                {
                    PortSipManager.Instance.SIPRegistered = false;
                    PortSipManager.Registering = false;

                    RegisterFailed(this, EventArgs.Empty);
                }

                // Each activity reference that is set unregisters the engine and is told of the
                // failure. When both are set, UnregisterToServer runs twice.
                if (LauncherActivity.Reference != null)
                {
                    PortSipManager.Instance.UnregisterToServer();
                    LauncherActivity.Reference.RegisterFailure();
                }

                if (LoginLauncherActivity.Reference != null)
                {
                    PortSipManager.Instance.UnregisterToServer();
                    LoginLauncherActivity.Reference.RegisterFailure();
                }

            }

            Console.WriteLine("onRegisterFailure");

            PortSipManager.Registering = false;
        }

        void IPortSIPEvents.onRegisterSuccess(string statusText, int statusCode, string sipMessage)
        {
            Log.Debug("TalleLio", "Event: Register Sucess");
            Log.Debug("TalleLio", "Status Text: " + statusText);
            Log.Debug("TalleLio", "Status Code: " + statusCode);

            var preferences = PreferenceManager.GetDefaultSharedPreferences(context);

            // When the registration response contains this marker, isUnniTI is set to true.
            // Nothing here sets it back to false.
            if (sipMessage.Contains("intelbras/UNNITi"))
            {
                var editor = preferences.Edit();

                editor.PutBoolean("isUnniTI", true);

                editor.Commit();
            }

            // On the first try, LocalConnected follows whether any current connection type is
            // WiFi. On a retry it is always false.
            if (PortSipManager.Instance.FirstTry)
            {
                if (Plugin.Connectivity.CrossConnectivity.Current.ConnectionTypes.Contains(ConnectionType.WiFi))
                {
                    //Connection is available
                    PABXCommunicationManager.Instance.LocalConnected = true;
                }
                else
                {
                    //Connection is not available
                    PABXCommunicationManager.Instance.LocalConnected = false;
                }
            }
            else
            {
                PABXCommunicationManager.Instance.LocalConnected = false;
            }


            // The subscription time defaults to "3600" and is stored as a string. Convert.ToInt32
            // throws on a non-numeric value, and this line is outside the try below.
            string subscribeTime = preferences.GetString("subscribe", "3600");

            long ret = PortSipManager.Instance.engine.setDefaultSubscriptionTime(Convert.ToInt32(subscribeTime));

            Console.WriteLine("Subscription Time Set: " + ret);

            // The login launcher is told of success before the subscription step, while the other
            // activities are told after RegisterSuccess.
            if (LoginLauncherActivity.Reference != null)
            {
                LoginLauncherActivity.Reference.RegisterSuccess();
            }

            // mwiFlag defaults to true, so the subscription is made unless the preference is
            // turned off.
            bool mwiSubscribe = preferences.GetBoolean("mwiFlag", true);

            try
            {

                if (mwiSubscribe)
                {

                    // The stored id of the previous message-summary subscription is terminated
                    // first, so only one subscription stays active. A stored value of 0 means no
                    // earlier id was saved.
                    long mwiSubscribeId = preferences.GetLong("mwiSubscribeId", 0);

                    //terminate the old subscribe
                    if (mwiSubscribeId != 0)
                    {
                        PortSipManager.Instance.engine.terminateSubscription(mwiSubscribeId);
                    }

                    // Subscribes to RamalNumber, and the returned id is saved so the next
                    // successful registration can terminate it.
                    mwiSubscribeId = PortSipManager.Instance.engine.sendSubscription(PABXCommunicationManager.Instance.RamalNumber, "message-summary");

                    ISharedPreferencesEditor Editor = preferences.Edit();
                    Editor.PutLong("mwiSubscribeId", mwiSubscribeId);
                    Editor.Commit();

                }



            }
            catch (Exception e)
            {
                Console.WriteLine("Error: " + e.Message);
            }

        
            // RegisterSuccess subscribers run before SIPRegistered becomes true and before
            // Registering is cleared.
            if (RegisterSuccess != null)
            {
                RegisterSuccess(this, EventArgs.Empty);
            }



            PortSipManager.Registering = false;
            PortSipManager.Instance.SIPRegistered = true;
            Toast.MakeText(context, "Registrado com sucesso ", ToastLength.Long).Show();

            // The launcher and main activities are each notified when their static reference is
            // set; both can run.
            if (LauncherActivity.Reference != null)
            {
                LauncherActivity.Reference.RegisterSuccess();
            }

            if (MainActivity.Reference != null)
            {
                MainActivity.Reference.RegisterSuccess();
            }

            Console.WriteLine("onRegisterSuccess");
        }

        void IPortSIPEvents.onRemoteHold(long sessionId)
        {
        }

        void IPortSIPEvents.onRemoteUnHold(long sessionId, string audioCodecNames, string videoCodecNames,
            bool existsAudio, bool existsVideo)
        {
        }

        void IPortSIPEvents.onSendingRtpPacket(long sessionId, bool isAudio, byte[] RTPPacket, int packetSize)
        {
        }

        void IPortSIPEvents.onSendingSignaling(long sessionId, string signaling)
        {
        }

        void IPortSIPEvents.onSendMessageFailure(long sessionId, long messageId, string reason, int code)
        {
        }

        void IPortSIPEvents.onSendMessageSuccess(long sessionId, long messageId)
        {
        }

        void IPortSIPEvents.onSendOutOfDialogMessageFailure(long messageId, string fromDisplayName,
            string from, string toDisplayName, string to, string reason, int code)
        {
        }

        void IPortSIPEvents.onSendOutOfDialogMessageSuccess(long messageId, string fromDisplayName,
            string from, string toDisplayName, string to)
        {
        }

        void IPortSIPEvents.onSubscriptionFailure(long subscribeId, int statusCode)
        {
            Console.WriteLine("onSubscriptionFailure");
        }

        void IPortSIPEvents.onSubscriptionTerminated(long subscribeId)
        {
            Console.WriteLine("onSubscriptionTerminated");
        }

        void IPortSIPEvents.onTransferRinging(long sessionId)
        {
        }

        void IPortSIPEvents.onTransferTrying(long sessionId)
        {
        }

        /// <summary>
        /// Returns 0 for every raw video frame and leaves the data untouched.
        /// </summary>
        int IPortSIPEvents.onVideoRawCallback(long sessionId, int callbackType, int width, int height, byte[] data, int dataLength)
        {
            return 0;
        }

        void IPortSIPEvents.onWaitingFaxMessage(string messageAccount, int urgentNewMessageCount,
            int urgentOldMessageCount, int newMessageCount, int oldMessageCount)
        {
        }

        void IPortSIPEvents.onWaitingVoiceMessage(string messageAccount, int urgentNewMessageCount,
            int urgentOldMessageCount, int newMessageCount, int oldMessageCount)
        {
        }

        void IPortSIPEvents.onACTVTransferSuccess(long sessionId)
        {
        }
    }
}

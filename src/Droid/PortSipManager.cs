/*
 * Wraps one shared PortSip engine that signs the user in to a SIP server and tracks calls.
 * RegisterToServer stores the credentials and both server addresses, then TryRegister rebuilds the
 * engine from saved preferences. It picks the local server on a first try over Wi-Fi and the NAT
 * server otherwise. One call is held in CurrentSession while others wait in Queue; ending the
 * current call promotes the front of the queue and opens the incoming-call screen, and a
 * background thread beeps while calls wait. Init must run first, since every other method uses the
 * engine and activity context it sets.
 */
using System;
using System.Threading;
using System.IO;
using System.Linq;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.Media;
using Android.OS;
using Android.Preferences;
using Android.Runtime;

using PortSip.AndroidSample;

using Tallelio.Shared;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;

using PortSIP;

namespace Tallelio.Droid
{

    /// <summary>
    /// Reached only through Instance; the private constructor keeps a single object holding the
    /// engine and call state for the whole app.
    /// </summary>
    public class PortSipManager
    {
        //Singleton
        private static PortSipManager _instance;

        /// <summary>
        /// Kept by RegisterToServer so TryRegister can rebuild the registration later without them
        /// being passed again. Ports are kept as text and parsed there, with null meaning 5060.
        /// </summary>
        String Username;
        String Pass;
        String ServerLocal;
        String PortLocal;

        /// <summary>
        /// Used for the NAT route: always when TryRegister is told it is not the first try, and on
        /// the first try when Wi-Fi is absent. A null value is replaced by an empty string.
        /// </summary>
        String ServerNat;
        String PortNat;

        public PortSipLib engine;

        /// <summary>
        /// The call the user is on. Other calls wait in Queue, whose front becomes current when
        /// this one ends.
        /// </summary>
        public SessionItem CurrentSession;

        public bool SIPRegistered;
        /// <summary>
        /// Static, so it is shared by every user of the class. TryRegister clears it only when
        /// setup throws, and UnregisterToServer clears it too.
        /// </summary>
        public static bool Registering { set; get; } = false;
        /// <summary>
        /// Chooses the server in TryRegister: true lets a Wi-Fi connection use the local server.
        /// </summary>
        public bool FirstTry = true;

        public String InviteFailureReason;

        /// <summary>
        /// Waiting calls, front first. SIPAddSession pushes the previous call to the front,
        /// TerminateSession takes the next call from there, and the beep thread polls its count.
        /// </summary>
        public LinkedList<SessionItem> Queue = new LinkedList<SessionItem>();

        /// <summary>
        /// Passed to the engine's initialize as its user agent; built once, when the class is first
        /// used.
        /// </summary>
        public static String userAgent = "Callazo TalleLio Android v" + AboutActivity.GetVersionInfo();

        /// <summary>
        /// The activity given to Init. It is used to read preferences, check whether the app is in
        /// the foreground and start call screens.
        /// </summary>
        public Activity context;

        public PortSipEventsListener engineListeners;

        private PortSipManager()
        {
        }

        /// <summary>
        /// Created on first access and then reused, so the engine, sessions and queue are shared by
        /// every caller.
        /// </summary>
        public static PortSipManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new PortSipManager();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Must run before any other member is used. The event listener gets the activity, while
        /// the engine gets the application context.
        /// </summary>
        public void Init(Context ApplicationContext, Activity ActivityContext)
        {
            engineListeners = new PortSipEventsListener(ActivityContext);
            engine = new PortSipLib(ApplicationContext, engineListeners);
            context = ActivityContext;
            StartBipThread();
        }

        /// <summary>
        /// Starts a background loop that never exits, so it is meant to be started once. Each
        /// second it checks whether calls are waiting and a call screen is open. If so, and the
        /// bipFlag preference (default true) allows it, it plays a 200 ms tone and waits one more
        /// second, so beeps come about every two seconds.
        /// </summary>
        public void StartBipThread()
        {
            new Thread(() =>
            {
                while (true)
                {
                    if (Queue.Count > 0)
                    {
                        if (CallActivity.Reference != null || CallIncomingActivity.Reference != null)
                        {
                            if (PreferenceManager.GetDefaultSharedPreferences(context).GetBoolean("bipFlag", true))
                            {
                                ToneGenerator toneGen1 = new ToneGenerator(Android.Media.Stream.VoiceCall, 50);
                                toneGen1.StartTone(Tone.CdmaAlertCallGuard, 200);
                                Thread.Sleep(1000);
                                toneGen1.Release();
                            }
                        }
                    }

                    // The per-loop pause; any error from it is only written out and the loop
                    // carries on.
                    try
                    {
                        Thread.Sleep(1000);
                    }
                    catch(Exception err)
                    {
                        Console.WriteLine("Error: " + err.Message);
                    }
                }
            }).Start();
        }

        /// <summary>
        /// Stores the account and both server addresses, then runs a first-try registration, so the
        /// local server is used if Wi-Fi is up.
        /// </summary>
        public void RegisterToServer(string username, string pass, string server, string port, string serverNat, string portNat)
        {
            Username = username;
            Pass = pass;
            ServerLocal = server;
            PortLocal = port;

            PortNat = portNat;
            ServerNat = serverNat;

            TryRegister(true);
        }

        /// <summary>
        /// Tears down any earlier engine state, reinitializes the engine from saved preferences,
        /// sets the account on the server picked by FirstTry and network type, then asks to
        /// register. Any exception during setup is caught and leaves Registering false.
        /// </summary>
        public void TryRegister(bool firstTry)
        {
            Console.WriteLine("Trying Registering: " + firstTry);
            FirstTry = firstTry;

            // Teardown errors are ignored, so a first call with nothing yet set up still
            // continues.
            try
            {
                engine.unRegisterServer();
                engine.unInitialize();
            }
            catch (Exception err)
            {
                Console.WriteLine("Unregistered: " + err.Message);
            }

            try
            {
                ISharedPreferences settings = PreferenceManager.GetDefaultSharedPreferences(context);

                String displayName = settings.GetString("displayName", null);
                String authName = settings.GetString("authName", null);

                // Empty or blank display and auth names fall back to the user name.
                displayName = String.IsNullOrWhiteSpace(displayName) ? Username : displayName;
                authName = String.IsNullOrWhiteSpace(authName) ? Username : authName;

                Boolean stunEnabled = settings.GetBoolean("stunEnabled", false);
                Boolean outboundEnabled = settings.GetBoolean("outboundEnabled", false);

                // With STUN or the outbound proxy turned off, null and port 0 are what setUser
                // receives.
                String stunServer = null;
                int stunPort = 0;

                if (stunEnabled == true)
                {
                    stunServer = settings.GetString("stunServer", null);
                    stunPort = settings.GetInt("stunPort", 0);
                }

                String outboundServer = null;
                int outboundPort = 0;

                if (outboundEnabled == true)
                {
                    outboundServer = settings.GetString("outboundServer", null);
                    outboundPort = settings.GetInt("outboundPort", 0);
                }

                // The protocol preference is an index cast straight to TRANSPORT_TYPE, 0 by
                // default. The expires value (default 90) is later passed to registerServer.
                int transportType = settings.GetInt("protocol", 0);
                int expires = settings.GetInt("expires", 90);

                // A null port means 5060. int.Parse throws on text that is not a number, which
                // ends the attempt through the outer catch.
                int localPort = PortLocal != null ? int.Parse(PortLocal) : 5060;
                int localPortNat = PortNat != null ? int.Parse(PortNat) : 5060;

                // Reused below for the result codes of initialize, setLicenseKey and setUser, not
                // as a port.
                int localSIPPort = 0;

                // The log folder is the external storage root, or empty when there is none; the
                // log level itself is set to none.
                String pathToStoreLogFile = string.Empty;
                Java.IO.File externalStorageDirectory = Android.OS.Environment.ExternalStorageDirectory;
                if (externalStorageDirectory != null)
                {
                    pathToStoreLogFile = externalStorageDirectory.AbsolutePath;
                }

                PORTSIP_LOG_LEVEL logLevel = PORTSIP_LOG_LEVEL.PORTSIP_LOG_NONE;

                // Listens on all local addresses at port 5062. Any result other than 0 is treated
                // as failure and stops the attempt before SRTP, echo, gain, codecs or the account are set.
                localSIPPort = engine.initialize((TRANSPORT_TYPE)transportType,
                                "0.0.0.0",
                                5062,
                                logLevel,
                                pathToStoreLogFile,
                                8,
                                userAgent,
                                0, 0,
                                "", "",
                                false);

                Console.WriteLine("Init: {0} {1}", PortLocal, localSIPPort);

                if (localSIPPort != 0)
                {
                    Console.WriteLine("initializeSDK failure ErrorCode = {0}", localSIPPort);
                    return;
                }

                Boolean enableSRTP = settings.GetBoolean("enableSRTP", false);
                if (enableSRTP == true)
                {
                    engine.setSrtpPolicy(SRTP_POLICY.SRTP_POLICY_FORCE);
                }
                else
                {
                    engine.setSrtpPolicy(SRTP_POLICY.SRTP_POLICY_NONE);
                }


                Boolean enableAEC = settings.GetBoolean("enableAEC", true);
                if (enableAEC == true)
                {
                    engine.enableAEC(true);
                }
                else
                {
                    engine.enableAEC(false);
                }

                Boolean enableAGC = settings.GetBoolean("enableAGC", true);
                if (enableAGC == true)
                {
                    engine.enableAGC(true);
                }
                else
                {
                    engine.enableAGC(false);
                }


                // Codecs are set up again on every attempt, after initialize succeeds.
                AudioCodecsManager audioManager = AudioCodecsManager.Instance;
                audioManager.SetEngine(engine);
                audioManager.InitCodecs();
            
                VideoCodecsManager videoManager = VideoCodecsManager.Instance;
                videoManager.SetEngine(engine);
                videoManager.InitCodecs();

                engine.enableVAD(true);

                engine.enableCNG(true);

                engine.enableAudioQos(true);
                engine.setLoudspeakerStatus(false);

                engine.setVideoDeviceId(1); //1 means the camera facing front

                localSIPPort = engine.setLicenseKey(
                    "YOUR_PORTSIP_LICENSE_KEY");

                // Three license result codes are logged under their names. No other result is
                // checked, and setup continues either way.
                if (localSIPPort == -60087)
                {
                    Console.WriteLine("License Key Error: ECoreTrialVersionLicenseKey = {0}", localSIPPort);
                }
                else if (localSIPPort == -60091)
                {
                    Console.WriteLine("License Key Error: ECoreTrialVersionExpired = {0}", localSIPPort);
                }
                else if (localSIPPort == -60086)
                {
                    Console.WriteLine("License Key Error: ECoreWrongLicenseKey = {0}", localSIPPort);
                }

                engine.enable3GppTags(false);

                localSIPPort = 0;
                engine.removeUser();

                // On the first try, Wi-Fi uses the local server and port, and any other connection
                // uses the NAT pair. Later tries always use the NAT pair.
                if (FirstTry)
                {
                    if (CrossConnectivity.Current.ConnectionTypes.Contains(ConnectionType.WiFi))
                    {
                        localSIPPort = engine.setUser(Username,
                                                        displayName,
                                                        authName,
                                                        Pass,
                                                        settings.GetString("userDomain", null),
                                                        ServerLocal,
                                                        localPort,
                                                        stunServer, stunPort,
                                                        outboundServer, outboundPort);
                    }
                    else
                    {
                        // A missing NAT server becomes an empty string with port 5060. The field
                        // itself is changed, so later tries see the empty string too.
                        if (ServerNat == null)
                        {
                            ServerNat = "";
                            localPortNat = 5060;
                        }

                        localSIPPort = engine.setUser(Username,
                                                        displayName,
                                                        authName,
                                                        Pass,
                                                        settings.GetString("userDomain", null),
                                                        ServerNat,
                                                        localPortNat,
                                                        stunServer, stunPort,
                                                        outboundServer, outboundPort);
                    }

                    Console.WriteLine("User: {0}", localSIPPort);
                } else
                {
                    if (ServerNat == null)
                    {
                        ServerNat = "";
                        localPortNat = 5060;
                    }

                    localSIPPort = engine.setUser(Username,
                                            displayName,
                                            authName,
                                            Pass,
                                            settings.GetString("userDomain", null),
                                            ServerNat,
                                            localPortNat,
                                            stunServer, stunPort,
                                            outboundServer, outboundPort);
                    
                    Console.WriteLine("User: {0}", localSIPPort);
                }

                // The RTP range preferences default to 10000 to 20000 and are split into audio and
                // video parts by SetRTPPortRange.
                int etPortFromInt = settings.GetInt("PortFromRTP", 10000);
                int etPortToInt = settings.GetInt("PortToRTP", 20000);

                int retRtp = SetRTPPortRange(etPortFromInt, etPortToInt);

                Console.WriteLine("RTP Port Range set: " + retRtp);

                // Wrapped on its own so that a failure here is only logged and the registration
                // below still runs.
                try
                {
                    engine.enableCallbackSignaling(true, true);
                }

                catch(Exception err)
                {
                    Android.Util.Log.Error("PortSipManager", "-------------------------------------------------");
                    Android.Util.Log.Error("PortSipManager", "enableCallbackSignaling Crashed!");
                    Android.Util.Log.Error("PortSipManager", "-------------------------------------------------");
                    Android.Util.Log.Error("PortSipManager", "Exception: " + err.GetType().ToString());
                    Android.Util.Log.Error("PortSipManager", "Details: " + err.Message);
                    Android.Util.Log.Error("PortSipManager", "-------------------------------------------------");
                    Android.Util.Log.Error("PortSipManager", "Call Stack: " + err.StackTrace);
                    Android.Util.Log.Error("PortSipManager", "-------------------------------------------------");
                }

                // Sends the registration with the expires preference; the returned code is only
                // printed.
                Console.WriteLine("Register: {0}", engine.registerServer(expires, 0));
            }
            catch(Exception err)
            {
                Registering = false;
                Console.WriteLine("Registering false: " + err.Message);
            }
        }

        /// <summary>
        /// Rounds the start down and the end up to multiples of 10, gives the lower half to audio
        /// and the rest to video, with a gap of 10. Example: 10005 and 20003 become 10000 and
        /// 20010. The midpoint (20010-10000)/2+10000 = 15005 rounds down to 15000, so audio is
        /// 10000–15000 and video is 10010 higher at 15010–20010.
        /// </summary>
        public int SetRTPPortRange(int etPortFromInt, int etPortToInt)
        {
            int portFrom = (int)Math.Floor(etPortFromInt / 10f) * 10;
            int portEnd = (int)Math.Ceiling(etPortToInt / 10f) * 10;

            int audioPortStart = portFrom;
            int audioPortEnd = (int)Math.Floor((((portEnd - portFrom) / 2 + portFrom) / 10f)) * 10;
            int videoPortStart = audioPortEnd + 10;
            // Keeps video at least 10 ports wide. For a range of 10000 to 10000, audio is
            // 10000–10000 and video is 10010–10020.
            int videoPortEnd = Math.Max(portEnd, videoPortStart + 10);

            return engine.setRtpPortRange(audioPortStart, audioPortEnd, videoPortStart, videoPortEnd);
        }

        /// <summary>
        /// Clears both flags after teardown. Unlike TryRegister, exceptions from the engine are not
        /// caught here.
        /// </summary>
        public void UnregisterToServer()
        {
            engine.unRegisterServer();
            engine.unInitialize();

            SIPRegistered = false;
            Registering = false;
        }

        /// <summary>
        /// Does nothing when no call is current. Going through TerminateSession closes the call
        /// screens and brings the next queued call forward.
        /// </summary>
        public void HangUp()
        {
            if (CurrentSession != null)
            {
                engine.hangUp(CurrentSession.SessionID);
                TerminateSession(CurrentSession.SessionID);
            }
        }

        /// <summary>
        /// Rejects with SIP status 486, Busy Here, then runs the same cleanup as a hang-up, which
        /// drops the session from the queue if it was waiting.
        /// </summary>
        public void Reject(long sessionId)
        {
            engine.rejectCall(sessionId, 486);
            TerminateSession(sessionId);
        }

        /// <summary>
        /// When the ended session is the current one, or none is current, it closes both call
        /// screens and promotes the front of the queue. That call is shown on the incoming-call
        /// screen with caller and callerNumber extras. A conference's added call instead gives its
        /// screen back to the first call. Otherwise it only removes the matching waiting session
        /// from the queue.
        /// </summary>
        public void TerminateSession(Int64 sessionId)
        {
            if (CurrentSession == null || (CurrentSession != null && CurrentSession.SessionID == sessionId))
            {
                if (CallScreenActivity.Open?.AddedCallEnded() == true)
                {
                    return;
                }
                CurrentSession = null;
                
                if (CallActivity.Reference != null)
                {
                    CallActivity.Reference.checkVideoDisplay(sessionId, false);
                    CallActivity.Reference.CallEnded = true;
                    CallActivity.Reference.Finish();
                }

                if (CallIncomingActivity.Reference != null)
                {
                    CallIncomingActivity.Reference.checkVideoDisplay(sessionId, false);
                    CallIncomingActivity.Reference.CallEnded = true;
                    CallIncomingActivity.Reference.Finish();
                }

                if (Queue.Count > 0)
                {
                    SessionItem item = Queue.First.Value;
                    Queue.RemoveFirst();

                    CurrentSession = item;

                    Intent intent = new Intent(context, typeof(CallIncomingActivity));
                    intent.PutExtra("caller", item.caller);
                    intent.PutExtra("callerNumber", item.callerNumber);

                    // In the foreground, the existing screen is reused by clearing the activities
                    // above it; in the background, the screen opens in a fresh task.
                    if (ForegroundChecker.IsAppOnForeground(context))
                    {
                        intent.SetFlags(ActivityFlags.SingleTop | ActivityFlags.ClearTop);
                    }
                    else
                    {
                        intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);
                    }

                    context.StartActivity(intent);
                }
            }
            else
            {
                //If the session to be desligated is not the current, remove from queue

                SessionItem session = Queue.FirstOrDefault(i => i.SessionID == sessionId);

                Queue.Remove(session);
            }
        }

        /// <summary>
        /// Puts the current call at the front of the queue and makes the given one current. The
        /// previous call is then the one TerminateSession brings back and SIPCreateConference
        /// joins.
        /// </summary>
        public void SIPAddSession(SessionItem item)
        {
            Queue.AddFirst(CurrentSession);
            CurrentSession = item;
        }

        /// <summary>
        /// Needs at least one waiting call, and joins only the current call and the front of the
        /// queue to a new audio conference.
        /// </summary>
        public void SIPCreateConference()
        {
            if (Queue.Count == 0)
            {
                Console.WriteLine("Need more than one session to conference");
                return;
            }

            engine.createAudioConference();
            engine.joinToConference(CurrentSession.SessionID);
            engine.joinToConference(Queue.First.Value.SessionID);
        }

        public void SIPEndConference()
        {
            engine.destroyConference();
        }

        /// <summary>
        /// The name is the local time as yyMMdd_HHmm, to the minute. With direction set, it gets
        /// the prefix saida_ while a CallActivity is open and entrada_ otherwise. With extension
        /// set, .wav is appended.
        /// </summary>
        public String GetRecordFileName(Boolean direction, Boolean extension)
        {
            DateTime localDate = DateTime.Now;

            Boolean activeCall = CallActivity.Reference != null;

            String fileName = String.Format("{0:yyMMdd_HHmm}", localDate);

            if (direction)
            {
                fileName = (activeCall ? "saida" : "entrada") + "_" + fileName;
            }

            if (extension)
            {
                fileName += ".wav";
            }

            return fileName;
        }

        /// <summary>
        /// Returns the capturePath preference, defaulting to the public Music folder on external
        /// storage.
        /// </summary>
        public String GetRecordPath()
        {
            ISharedPreferences settings = PreferenceManager.GetDefaultSharedPreferences(context);
            string path = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryMusic).ToString();
            return settings.GetString("capturePath", path);
        }
    }
}

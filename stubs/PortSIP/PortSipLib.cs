// Stand-in for the PortSIP VoIP SDK's engine class (PortSipLib), which is not served here.
// It keeps the settings, sessions and subscriptions the app gives it and answers as the SDK does
// (0, or a session/subscription id, on success; a negative error code otherwise). Registration and
// subscriptions are real SIP over UDP (Sip.cs) with the server setUser names; calls are not sent yet.
// The engine's events go to the listener given at construction, on the UI thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Android.Content;
using PortSIP;

namespace PortSip.AndroidSample
{
    public class PortSipLib
    {
        // Error codes as the SDK gives them.
        public const int ECoreNotInitialized = -60001;
        public const int ECoreCallIdNotFound = -60024;
        public const int ECoreCalleeEmpty = -60026;
        public const int ECoreNotFoundSubscribeId = -60068;
        public const int ECoreWrongDTMFTone = -60085;
        public const int ECoreWrongLicenseKey = -60086;

        public class CallSession
        {
            public string Remote;
            public bool Video, SendingVideo, Answered, Held, InConference;
            public bool MuteIncomingAudio, MuteOutgoingAudio, MuteIncomingVideo, MuteOutgoingVideo;
            public string ReferTo;
            public readonly List<int> DtmfSent = new List<int>();
            public string RecordFile;
            public DateTime RecordStart;
        }

        protected readonly Context context;
        protected readonly IPortSIPEvents events;
        protected long lastId;

        public readonly List<AUDIOCODEC_TYPE> AudioCodecs = new List<AUDIOCODEC_TYPE>();
        public readonly List<VIDEOCODEC_TYPE> VideoCodecs = new List<VIDEOCODEC_TYPE>();
        public readonly Dictionary<VIDEOCODEC_TYPE, int> VideoPayloadTypes = new Dictionary<VIDEOCODEC_TYPE, int>();
        public readonly Dictionary<long, CallSession> Sessions = new Dictionary<long, CallSession>();
        public readonly Dictionary<long, string[]> Subscriptions = new Dictionary<long, string[]>();

        public bool Initialized;
        public TRANSPORT_TYPE Transport;
        public string LocalIP, UserAgent;
        public int LocalSipPort, MaxCallLines;

        public string UserName, DisplayName, AuthName, Password, UserDomain, SipServer, StunServer, OutboundServer;
        public int SipServerPort, StunServerPort, OutboundServerPort;
        public int RegisterExpires, RegisterRetryTimes;

        public SRTP_POLICY SrtpPolicy;
        public bool AEC, AGC, VAD, CNG, AudioQos, ThreeGppTags, EarlyMedia, Loudspeaker, Conference;
        public bool CallbackSendingSignaling, CallbackReceivedSignaling;
        public int AudioRtpPortMin, AudioRtpPortMax, VideoRtpPortMin, VideoRtpPortMax;
        public int VideoDeviceId, SubscriptionTime = 3600;

        protected SipTransport sip;
        protected SipDialog reg;
        protected readonly Dictionary<string, SipDialog> dialogs = new Dictionary<string, SipDialog>();

        protected string Domain => string.IsNullOrEmpty(UserDomain) ? SipServer : UserDomain;

        public PortSipLib(Context context, IPortSIPEvents events)
        {
            this.context = context;
            this.events = events;
        }

        public int initialize(TRANSPORT_TYPE transport, string localIP, int localSIPPort, PORTSIP_LOG_LEVEL logLevel,
            string logFilePath, int maxCallLines, string sipAgent, int audioDeviceLayer, int videoDeviceLayer,
            string tlsCertificatesRootPath, string tlsCipherList, bool verifyTLSCertificate)
        {
            Transport = transport;
            LocalIP = localIP;
            sip?.Dispose();
            sip = new SipTransport(localIP, localSIPPort) { OnRequest = OnRequest };
            sip.OnReceived = m => { if (CallbackReceivedSignaling) Raise(e => e.onReceivedSignaling(IdOf(m), m.Text)); };
            sip.OnSent = m => { if (CallbackSendingSignaling) Raise(e => e.onSendingSignaling(IdOf(m), m.Text)); };
            LocalSipPort = sip.Port;
            MaxCallLines = maxCallLines;
            UserAgent = sipAgent;
            Initialized = true;
            return 0;
        }

        public void unInitialize()
        {
            foreach (long sessionId in new List<long>(Sessions.Keys))
                Close(sessionId);
            Subscriptions.Clear();
            removeUser();
            sip?.Dispose();
            sip = null;
            reg = null;
            dialogs.Clear();
            Conference = false;
            Initialized = false;
        }

        public int setLicenseKey(string key)
        {
            return ECoreWrongLicenseKey;
        }

        public int setUser(string userName, string displayName, string authName, string password, string userDomain,
            string sipServer, int sipServerPort, string stunServer, int stunServerPort, string outboundServer, int outboundServerPort)
        {
            if (!Initialized)
                return ECoreNotInitialized;
            UserName = userName;
            DisplayName = displayName;
            AuthName = authName;
            Password = password;
            UserDomain = userDomain;
            SipServer = sipServer;
            SipServerPort = sipServerPort;
            StunServer = stunServer;
            StunServerPort = stunServerPort;
            OutboundServer = outboundServer;
            OutboundServerPort = outboundServerPort;
            return 0;
        }

        public void removeUser()
        {
            UserName = DisplayName = AuthName = Password = UserDomain = SipServer = null;
        }

        public int registerServer(int expires, int retryTimes)
        {
            if (!Initialized)
                return ECoreNotInitialized;
            RegisterExpires = expires;
            RegisterRetryTimes = retryTimes;
            lock (sip)
            {
                reg?.Refresh?.Dispose();
                reg = null;
                try
                {
                    sip.SetServer(string.IsNullOrEmpty(OutboundServer) ? SipServer : OutboundServer,
                        string.IsNullOrEmpty(OutboundServer) ? SipServerPort : OutboundServerPort);
                }
                catch (Exception)
                {
                    Raise(e => e.onRegisterFailure("Service Unavailable", 503, ""));
                    return 0;
                }
                string aor = "<sip:" + UserName + "@" + Domain + ">";
                reg = new SipDialog { CallId = SipMessage.NewId(), LocalTag = SipMessage.NewId(), LocalUri = aor, RemoteUri = aor, Target = "sip:" + Domain };
                Register(reg, expires);
            }
            return 0;
        }

        /// <summary>Sends Expires: 0 for a registration the server took, waiting up to a second for its answer.</summary>
        public int unRegisterServer()
        {
            if (!Initialized)
                return ECoreNotInitialized;
            RegisterExpires = 0;
            var done = new ManualResetEventSlim();
            lock (sip)
            {
                SipDialog d = reg;
                reg = null;
                if (d == null || !d.Confirmed)
                    return 0;
                d.Refresh?.Dispose();
                SipMessage req = NewRequest(d, "REGISTER");
                req["Expires"] = "0";
                Send(d, req, res => { if (res.Status >= 200) done.Set(); });
            }
            done.Wait(1000);
            return 0;
        }

        /// <summary>
        /// REGISTER with the digest answer; the first 2xx raises onRegisterSuccess, and the registration
        /// is refreshed at 80% of the granted time; a final failure (refresh too) raises onRegisterFailure.
        /// </summary>
        protected void Register(SipDialog d, int expires)
        {
            SipMessage req = NewRequest(d, "REGISTER");
            req["Expires"] = expires.ToString();
            Send(d, req, res =>
            {
                if (res.Status < 200 || d != reg)
                    return;
                if (res.Status >= 300)
                {
                    d.Confirmed = false;
                    Raise(e => e.onRegisterFailure(res.Reason, res.Status, res.Text));
                    return;
                }
                int granted = int.TryParse(res["Expires"], out int g) && g > 0 ? g : expires;
                d.Refresh = sip.After(granted * 800, () => { if (d == reg) Register(d, expires); });
                if (!d.Confirmed)
                    Raise(e => e.onRegisterSuccess(res.Reason, res.Status, res.Text));
                d.Confirmed = true;
            });
        }

        protected SipMessage NewRequest(SipDialog d, string method)
        {
            var m = new SipMessage { Method = method, Uri = d.Target };
            m["Max-Forwards"] = "70";
            m["From"] = d.LocalUri + ";tag=" + d.LocalTag;
            m["To"] = d.RemoteUri + (d.RemoteTag != null ? ";tag=" + d.RemoteTag : "");
            m["Call-ID"] = d.CallId;
            m["CSeq"] = ++d.CSeq + " " + method;
            m["Contact"] = "<sip:" + UserName + "@" + sip.Host + ":" + sip.Port + ">";
            m["User-Agent"] = UserAgent;
            return m;
        }

        /// <summary>Sends a request in the dialog, answering one 401/407 challenge with the account's digest.</summary>
        protected void Send(SipDialog d, SipMessage req, Action<SipMessage> done)
        {
            sip.Request(req, res =>
            {
                string header = res.Status == 401 ? "Authorization" : "Proxy-Authorization";
                if ((res.Status == 401 || res.Status == 407) && req[header] == null)
                {
                    req[header] = SipMessage.Digest(res[res.Status == 401 ? "WWW-Authenticate" : "Proxy-Authenticate"],
                        string.IsNullOrEmpty(AuthName) ? UserName : AuthName, Password, req.Method, req.Uri);
                    req["CSeq"] = ++d.CSeq + " " + req.Method;
                    Send(d, req, done);
                }
                else
                    done(res);
            });
        }

        /// <summary>Requests from the server, by method: NOTIFY and OPTIONS are answered 200, others 501 (calls come later).</summary>
        protected void OnRequest(SipMessage req, IPEndPoint from)
        {
            switch (req.Method)
            {
                case "ACK":
                    break;
                case "NOTIFY":
                case "OPTIONS":
                    sip.Send(req.Reply(200, "OK"), from);
                    break;
                default:
                    sip.Send(req.Reply(501, "Not Implemented"), from);
                    break;
            }
        }

        protected long IdOf(SipMessage m)
        {
            return dialogs.TryGetValue(m["Call-ID"] ?? "", out SipDialog d) ? d.Id : 0;
        }

        protected void Raise(Action<IPortSIPEvents> e)
        {
            Android.Host.MainThread.Post(() => e(events));
        }

        public int setSrtpPolicy(SRTP_POLICY srtpPolicy)
        {
            SrtpPolicy = srtpPolicy;
            return 0;
        }

        public int enableAEC(bool enable) { AEC = enable; return 0; }

        public int enableAGC(bool enable) { AGC = enable; return 0; }

        public int enableVAD(bool enable) { VAD = enable; return 0; }

        public int enableCNG(bool enable) { CNG = enable; return 0; }

        public int enableAudioQos(bool enable) { AudioQos = enable; return 0; }

        public int enable3GppTags(bool enable) { ThreeGppTags = enable; return 0; }

        public int enableEarlyMedia(bool enable) { EarlyMedia = enable; return 0; }

        public int setLoudspeakerStatus(bool enable) { Loudspeaker = enable; return 0; }

        public int setVideoDeviceId(int deviceId) { VideoDeviceId = deviceId; return 0; }

        public int setDefaultSubscriptionTime(int secs) { SubscriptionTime = secs; return 0; }

        public int enableCallbackSignaling(bool enableSending, bool enableReceived)
        {
            CallbackSendingSignaling = enableSending;
            CallbackReceivedSignaling = enableReceived;
            return 0;
        }

        public int setRtpPortRange(int minimumRtpAudioPort, int maximumRtpAudioPort, int minimumRtpVideoPort, int maximumRtpVideoPort)
        {
            AudioRtpPortMin = minimumRtpAudioPort;
            AudioRtpPortMax = maximumRtpAudioPort;
            VideoRtpPortMin = minimumRtpVideoPort;
            VideoRtpPortMax = maximumRtpVideoPort;
            return 0;
        }

        public void clearAudioCodec()
        {
            AudioCodecs.Clear();
        }

        public int addAudioCodec(AUDIOCODEC_TYPE codecType)
        {
            AudioCodecs.Add(codecType);
            return 0;
        }

        public void clearVideoCodec()
        {
            VideoCodecs.Clear();
        }

        public int addVideoCodec(VIDEOCODEC_TYPE codecType)
        {
            VideoCodecs.Add(codecType);
            return 0;
        }

        public int setVideoCodecPayloadType(VIDEOCODEC_TYPE codecType, int payloadType)
        {
            VideoPayloadTypes[codecType] = payloadType;
            return 0;
        }

        public long call(string callee, bool sendSdp, bool videoCall)
        {
            if (!Initialized)
                return ECoreNotInitialized;
            if (string.IsNullOrEmpty(callee))
                return ECoreCalleeEmpty;
            Sessions[++lastId] = new CallSession { Remote = callee, Video = videoCall };
            return lastId;
        }

        public int answerCall(long sessionId, bool videoCall)
        {
            if (!Sessions.TryGetValue(sessionId, out CallSession session))
                return ECoreCallIdNotFound;
            session.Answered = true;
            session.Video = videoCall;
            return 0;
        }

        public int rejectCall(long sessionId, int code)
        {
            return Close(sessionId);
        }

        public int hangUp(long sessionId)
        {
            return Close(sessionId);
        }

        public int hold(long sessionId)
        {
            if (!Sessions.TryGetValue(sessionId, out CallSession session))
                return ECoreCallIdNotFound;
            session.Held = true;
            return 0;
        }

        public int unHold(long sessionId)
        {
            if (!Sessions.TryGetValue(sessionId, out CallSession session))
                return ECoreCallIdNotFound;
            session.Held = false;
            return 0;
        }

        public int sendDtmf(long sessionId, DTMF_METHOD dtmfMethod, int code, int dtmfDuration, bool playDtmfTone)
        {
            if (!Sessions.TryGetValue(sessionId, out CallSession session))
                return ECoreCallIdNotFound;
            if (code < 0 || code > 15)
                return ECoreWrongDTMFTone;
            session.DtmfSent.Add(code);
            return 0;
        }

        public int sendVideo(long sessionId, bool sendState)
        {
            if (!Sessions.TryGetValue(sessionId, out CallSession session))
                return ECoreCallIdNotFound;
            session.SendingVideo = sendState;
            return 0;
        }

        public int refer(long sessionId, string referTo)
        {
            if (!Sessions.TryGetValue(sessionId, out CallSession session))
                return ECoreCallIdNotFound;
            session.ReferTo = referTo;
            return 0;
        }

        public int muteSession(long sessionId, bool muteIncomingAudio, bool muteOutgoingAudio, bool muteIncomingVideo, bool muteOutgoingVideo)
        {
            if (!Sessions.TryGetValue(sessionId, out CallSession session))
                return ECoreCallIdNotFound;
            session.MuteIncomingAudio = muteIncomingAudio;
            session.MuteOutgoingAudio = muteOutgoingAudio;
            session.MuteIncomingVideo = muteIncomingVideo;
            session.MuteOutgoingVideo = muteOutgoingVideo;
            return 0;
        }

        public int startRecord(long sessionId, string recordFilePath, string recordFileName, bool appendTimeStamp,
            AUDIO_RECORDING_FILEFORMAT audioFileFormat, RECORD_MODE audioRecordMode, VIDEOCODEC_TYPE videoFileCodecType, RECORD_MODE videoRecordMode)
        {
            if (!Sessions.TryGetValue(sessionId, out CallSession session))
                return ECoreCallIdNotFound;
            string name = recordFileName + (appendTimeStamp ? DateTime.Now.ToString("_yyyyMMdd_HHmmss") : "") + ".wav";
            session.RecordFile = Path.Combine(recordFilePath, name);
            session.RecordStart = DateTime.Now;
            return 0;
        }

        /// <summary>Media is not rebuilt: the recording is as much silence as the time it ran.</summary>
        public int stopRecord(long sessionId)
        {
            if (!Sessions.TryGetValue(sessionId, out CallSession session))
                return ECoreCallIdNotFound;
            if (session.RecordFile == null)
                return 0;
            int dataBytes = (int)(DateTime.Now - session.RecordStart).TotalSeconds * 16000; // 8 kHz, 16-bit mono
            Directory.CreateDirectory(Path.GetDirectoryName(session.RecordFile));
            using (var w = new BinaryWriter(File.Create(session.RecordFile)))
            {
                w.Write("RIFF"u8); w.Write(36 + dataBytes); w.Write("WAVEfmt "u8); w.Write(16);
                w.Write((short)1); w.Write((short)1); w.Write(8000); w.Write(16000); w.Write((short)2); w.Write((short)16);
                w.Write("data"u8); w.Write(dataBytes); w.Write(new byte[dataBytes]);
            }
            session.RecordFile = null;
            return 0;
        }

        public int createAudioConference()
        {
            Conference = true;
            return 0;
        }

        public int joinToConference(long sessionId)
        {
            if (!Sessions.TryGetValue(sessionId, out CallSession session))
                return ECoreCallIdNotFound;
            session.InConference = true;
            return 0;
        }

        public void destroyConference()
        {
            foreach (CallSession session in Sessions.Values)
                session.InConference = false;
            Conference = false;
        }

        public long sendSubscription(string to, string eventName)
        {
            if (!Initialized)
                return ECoreNotInitialized;
            lock (sip)
            {
                Subscriptions[++lastId] = new[] { to, eventName };
                string uri = "sip:" + to + "@" + Domain;
                var d = new SipDialog { Id = lastId, CallId = SipMessage.NewId(), LocalTag = SipMessage.NewId(), Event = eventName,
                    LocalUri = "<sip:" + UserName + "@" + Domain + ">", RemoteUri = "<" + uri + ">", Target = uri };
                dialogs[d.CallId] = d;
                Subscribe(d, SubscriptionTime);
                return lastId;
            }
        }

        public int terminateSubscription(long subscribeId)
        {
            if (!Subscriptions.Remove(subscribeId))
                return ECoreNotFoundSubscribeId;
            lock (sip)
            {
                SipDialog d = dialogs.Values.FirstOrDefault(x => x.Id == subscribeId);
                dialogs.Remove(d.CallId);
                d.Refresh?.Dispose();
                Subscribe(d, 0);
            }
            return 0;
        }

        /// <summary>SUBSCRIBE (Expires 0 ends it); refreshed at 80% of the granted time; a failure raises onSubscriptionFailure.</summary>
        protected void Subscribe(SipDialog d, int expires)
        {
            SipMessage req = NewRequest(d, "SUBSCRIBE");
            req["Event"] = d.Event;
            req["Accept"] = d.Event == "dialog" ? "application/dialog-info+xml" : "application/simple-message-summary";
            req["Expires"] = expires.ToString();
            Send(d, req, res =>
            {
                if (res.Status < 200 || expires == 0 || !Subscriptions.ContainsKey(d.Id))
                    return;
                if (res.Status >= 300)
                {
                    Subscriptions.Remove(d.Id);
                    dialogs.Remove(d.CallId);
                    Raise(e => e.onSubscriptionFailure(d.Id, res.Status));
                    return;
                }
                d.RemoteTag ??= SipMessage.Param(res["To"], "tag");
                int granted = int.TryParse(res["Expires"], out int g) && g > 0 ? g : expires;
                d.Refresh = sip.After(granted * 800, () => { if (Subscriptions.ContainsKey(d.Id)) Subscribe(d, expires); });
            });
        }

        /// <summary>Ends a session as the SDK does on hang-up or rejection, closing its recording.</summary>
        protected int Close(long sessionId)
        {
            if (!Sessions.ContainsKey(sessionId))
                return ECoreCallIdNotFound;
            stopRecord(sessionId);
            Sessions.Remove(sessionId);
            return 0;
        }
    }
}

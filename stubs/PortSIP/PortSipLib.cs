// Stand-in for the PortSIP VoIP SDK's engine class (PortSipLib), which is not served here.
// It keeps the settings, sessions and subscriptions the app gives it and answers as the SDK does
// (0, or a session/subscription id, on success; a negative error code otherwise). Registration and
// subscriptions and calls are real SIP over UDP (Sip.cs) with the server setUser names; media is not
// rebuilt (SDP is offered, no RTP is sent).
// The engine's events go to the listener given at construction, on the UI thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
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
            public bool Video, SendingVideo, Answered, Connected, Held, InConference, Incoming;
            public bool MuteIncomingAudio, MuteOutgoingAudio, MuteIncomingVideo, MuteOutgoingVideo;
            public SipDialog Dialog;
            public SipMessage Invite; // the INVITE sent, or the one received (its To then carries our tag)
            public IPEndPoint From;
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

        /// <summary>
        /// The log level, log file, device layers and TLS arguments are ignored, and 0 is always
        /// returned. The transport is only kept in Transport: SipTransport gets the address and
        /// port alone, so the choice never reaches it, whereas the SDK opens TCP or TLS when asked.
        /// </summary>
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

        /// <summary>
        /// Every key gets ECoreWrongLicenseKey in this stub, whereas the SDK returns 0 for a valid
        /// key.
        /// </summary>
        public int setLicenseKey(string key)
        {
            return ECoreWrongLicenseKey;
        }

        /// <summary>
        /// The STUN server and port are only stored and no STUN query is ever made, whereas the SDK
        /// uses one to learn its public address.
        /// </summary>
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

        /// <summary>
        /// retryTimes is only stored, so no new REGISTER follows a failed one, whereas the SDK
        /// retries up to that many times before giving up.
        /// </summary>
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
            m["Contact"] = Contact;
            m["User-Agent"] = UserAgent;
            return m;
        }

        protected string Contact => "<sip:" + UserName + "@" + sip.Host + ":" + sip.Port + ">";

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

        /// <summary>
        /// Requests from the server, by method: a new INVITE rings (100, 180, onInviteIncoming), one in a
        /// call is a hold or unhold; ACK, CANCEL, BYE and INFO end or update the call they name.
        /// </summary>
        protected void OnRequest(SipMessage req, IPEndPoint from)
        {
            SipDialog d = dialogs.GetValueOrDefault(req["Call-ID"] ?? "");
            CallSession s = d != null ? Sessions.GetValueOrDefault(d.Id) : null;
            switch (req.Method)
            {
                case "INVITE" when d == null:
                    Incoming(req, from);
                    break;
                case "INVITE" when s == null:
                    sip.Send(req.Reply(481, "Call/Transaction Does Not Exist"), from);
                    break;
                case "INVITE" when s.Incoming && req["CSeq"] == s.Invite["CSeq"]:
                    if (!s.Answered)
                        sip.Send(s.Invite.Reply(180, "Ringing"), from);
                    break;
                case "INVITE":
                    bool held = Regex.IsMatch(req.Body, "a=(sendonly|inactive)");
                    SipMessage ok = req.Reply(200, "OK");
                    ok["Contact"] = Contact;
                    Sdp(ok, s, held ? "recvonly" : "sendrecv");
                    sip.Send(ok, from);
                    if (held)
                        Raise(e => e.onRemoteHold(d.Id));
                    else
                        Raise(e => e.onRemoteUnHold(d.Id, Codecs(req.Body, "audio"), Codecs(req.Body, "video"), Has(req.Body, "audio"), Has(req.Body, "video")));
                    break;
                case "ACK":
                    if (s != null && s.Answered && !s.Connected)
                    {
                        s.Connected = true;
                        Raise(e => e.onInviteConnected(d.Id));
                    }
                    break;
                case "CANCEL":
                case "BYE":
                    sip.Send(req.Reply(s != null ? 200 : 481, s != null ? "OK" : "Call/Transaction Does Not Exist"), from);
                    if (s == null || (req.Method == "CANCEL" && s.Answered))
                        break;
                    if (req.Method == "CANCEL")
                        sip.Send(s.Invite.Reply(487, "Request Terminated"), from);
                    Close(d.Id);
                    Raise(e => e.onInviteClosed(d.Id));
                    break;
                case "INFO":
                    sip.Send(req.Reply(200, "OK"), from);
                    Match signal = Regex.Match(req.Body, "Signal=\\s*(\\w|\\*|#)");
                    if (signal.Success && s != null)
                        Raise(e => e.onRecvDtmfTone(d.Id, int.TryParse(signal.Groups[1].Value, out int t) ? t : "*#ABCD".IndexOf(signal.Groups[1].Value) + 10));
                    else
                        Raise(e => e.onRecvInfo(req.Text));
                    break;
                // NOTIFY bodies are answered and dropped, so no onDialogStateUpdated,
                // onWaitingVoiceMessage or onRecvNotifyOfSubscription is raised; OPTIONS likewise
                // raises no onRecvOptions. The SDK reports all of these to the app.
                case "NOTIFY":
                case "OPTIONS":
                    sip.Send(req.Reply(200, "OK"), from);
                    break;
                // MESSAGE, REFER and any other method not handled above get 501 in this stub,
                // whereas the SDK accepts MESSAGE and REFER and raises onRecvMessage,
                // onRecvOutOfDialogMessage or onReceivedRefer.
                default:
                    sip.Send(req.Reply(501, "Not Implemented"), from);
                    break;
            }
        }

        /// <summary>A new call from the server: our dialog answers 100 and 180 with its tag, then the app hears of it.</summary>
        protected void Incoming(SipMessage req, IPEndPoint from)
        {
            var d = new SipDialog { Id = ++lastId, CallId = req["Call-ID"], LocalTag = SipMessage.NewId(), RemoteTag = SipMessage.Param(req["From"], "tag"),
                LocalUri = req["To"], RemoteUri = Regex.Replace(req["From"], ";tag=[^;]*", ""), Target = UriOf(req["Contact"] ?? req["From"]) };
            req["To"] += ";tag=" + d.LocalTag;
            dialogs[d.CallId] = d;
            Sessions[d.Id] = new CallSession { Remote = UriOf(req["From"]), Video = Has(req.Body, "video"), Incoming = true, Dialog = d, Invite = req, From = from };
            sip.Send(req.Reply(100, "Trying"), from);
            sip.Send(req.Reply(180, "Ringing"), from);
            Raise(e => e.onInviteIncoming(d.Id, NameOf(req["From"]), UriOf(req["From"]), NameOf(req["To"]), UriOf(req["To"]),
                Codecs(req.Body, "audio"), Codecs(req.Body, "video"), Has(req.Body, "audio"), Has(req.Body, "video"), req.Text));
        }

        /// <summary>Our INVITE's responses as the SDK reports them; each final one is ACKed, a 2xx for a call hung up meanwhile is ended by BYE.</summary>
        protected void Invited(CallSession s, SipMessage res)
        {
            SipDialog d = s.Dialog;
            bool live = Sessions.ContainsKey(d.Id);
            if (res.Status >= 200 && res.Status < 300)
            {
                d.RemoteTag = SipMessage.Param(res["To"], "tag");
                d.Target = res["Contact"] != null ? UriOf(res["Contact"]) : d.Target;
            }
            if (res.Status >= 200 && res.Status != 408)
                Ack(d, s.Invite, res);
            if (!live)
            {
                if (res.Status >= 200 && res.Status < 300)
                    Send(d, NewRequest(d, "BYE"), _ => { });
                return;
            }
            if (res.Status == 100)
                Raise(e => e.onInviteTrying(d.Id));
            else if (res.Status < 200 && res.Body == "")
                Raise(e => e.onInviteRinging(d.Id, res.Reason, res.Status, res.Text));
            else if (res.Status < 200)
                Raise(e => e.onInviteSessionProgress(d.Id, Codecs(res.Body, "audio"), Codecs(res.Body, "video"), true, Has(res.Body, "audio"), Has(res.Body, "video"), res.Text));
            else if (res.Status < 300)
            {
                s.Answered = s.Connected = true;
                s.Video &= Has(res.Body, "video");
                Raise(e => e.onInviteAnswered(d.Id, NameOf(res["From"]), UriOf(res["From"]), NameOf(res["To"]), UriOf(res["To"]),
                    Codecs(res.Body, "audio"), Codecs(res.Body, "video"), Has(res.Body, "audio"), Has(res.Body, "video"), res.Text));
                Raise(e => e.onInviteConnected(d.Id));
            }
            else
            {
                Close(d.Id);
                Raise(e => e.onInviteFailure(d.Id, res.Reason, res.Status, res.Text));
            }
        }

        /// <summary>ACK for an INVITE's final response: a new transaction for a 2xx, the INVITE's own Via otherwise.</summary>
        protected void Ack(SipDialog d, SipMessage invite, SipMessage res)
        {
            SipMessage ack = NewRequest(d, "ACK");
            d.CSeq--;
            ack["CSeq"] = res["CSeq"].Split(' ')[0] + " ACK";
            ack["To"] = res["To"];
            ack.Headers.Insert(0, new[] { "Via", res.Status >= 300 ? invite["Via"] : "SIP/2.0/UDP " + sip.Host + ":" + sip.Port + ";branch=z9hG4bK" + SipMessage.NewId() });
            sip.Send(ack, sip.Server);
        }

        /// <summary>A minimal SDP offer or answer: the enabled codecs' payload types, video when the call has it, and the direction.</summary>
        protected void Sdp(SipMessage m, CallSession s, string direction)
        {
            string audio = string.Join(" ", AudioCodecs.Select(c => (int)c).DefaultIfEmpty(0)) + " 101";
            string video = string.Join(" ", VideoCodecs.Select(c => VideoPayloadTypes.TryGetValue(c, out int pt) ? pt : (int)c).DefaultIfEmpty(125));
            m["Content-Type"] = "application/sdp";
            m.Body = "v=0\r\no=- " + s.Dialog.Id + " " + s.Dialog.CSeq + " IN IP4 " + sip.Host + "\r\ns=-\r\nc=IN IP4 " + sip.Host + "\r\nt=0 0\r\n"
                + "m=audio " + (AudioRtpPortMin > 0 ? AudioRtpPortMin : 10000) + " RTP/AVP " + audio + "\r\na=" + direction + "\r\n"
                + (s.Video ? "m=video " + (VideoRtpPortMin > 0 ? VideoRtpPortMin : 10002) + " RTP/AVP " + video + "\r\na=" + direction + "\r\n" : "");
        }

        protected static bool Has(string sdp, string media)
        {
            return Regex.IsMatch(sdp, "m=" + media + " [1-9]");
        }

        /// <summary>The names of the known codecs an SDP offers for the media, comma separated.</summary>
        protected string Codecs(string sdp, string media)
        {
            Match m = Regex.Match(sdp, "m=" + media + " [1-9]\\d* \\S+ ([\\d ]+)");
            return string.Join(",", m.Groups[1].Value.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse)
                .Select(pt => media == "audio" ? (Enum)(AUDIOCODEC_TYPE)pt : VideoPayloadTypes.ContainsValue(pt) ? VideoPayloadTypes.First(p => p.Value == pt).Key : (VIDEOCODEC_TYPE)pt)
                .Where(c => Enum.IsDefined(c.GetType(), c)).Select(c => c.ToString().Split('_')[1]));
        }

        protected static string UriOf(string value)
        {
            Match m = Regex.Match(value ?? "", "<([^>]*)>");
            return m.Success ? m.Groups[1].Value : (value ?? "").Split(';')[0].Trim();
        }

        protected static string NameOf(string value)
        {
            int i = (value ?? "").IndexOf('<');
            return i > 0 ? value.Substring(0, i).Trim().Trim('"') : "";
        }

        protected string SipUri(string target)
        {
            return target.StartsWith("sip:") ? target : "sip:" + target + "@" + Domain;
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
            if (!Initialized)
                return ECoreNotInitialized;
            SrtpPolicy = srtpPolicy;
            return 0;
        }

        /// <summary>
        /// This and the other enable and set calls down to setVideoDeviceId only store a value. No
        /// echo cancellation, gain control, VAD, CNG, QoS marking, loudspeaker routing or camera
        /// choice is applied, as the SDK would apply it to its media.
        /// </summary>
        public int enableAEC(bool enable) { if (!Initialized) return ECoreNotInitialized; AEC = enable; return 0; }

        public int enableAGC(bool enable) { if (!Initialized) return ECoreNotInitialized; AGC = enable; return 0; }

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

        /// <summary>
        /// sendSdp is ignored and the INVITE always carries an SDP offer, whereas the SDK sends an
        /// INVITE without a body when sendSdp is false.
        /// </summary>
        public long call(string callee, bool sendSdp, bool videoCall)
        {
            if (!Initialized)
                return ECoreNotInitialized;
            if (string.IsNullOrEmpty(callee))
                return ECoreCalleeEmpty;
            lock (sip)
            {
                string uri = SipUri(callee);
                var d = new SipDialog { Id = ++lastId, CallId = SipMessage.NewId(), LocalTag = SipMessage.NewId(), Target = uri, RemoteUri = "<" + uri + ">",
                    LocalUri = (string.IsNullOrEmpty(DisplayName) ? "" : "\"" + DisplayName + "\" ") + "<sip:" + UserName + "@" + Domain + ">" };
                var s = Sessions[d.Id] = new CallSession { Remote = callee, Video = videoCall, Dialog = d };
                dialogs[d.CallId] = d;
                s.Invite = NewRequest(d, "INVITE");
                Sdp(s.Invite, s, "sendrecv");
                Send(d, s.Invite, res => Invited(s, res));
                return d.Id;
            }
        }

        /// <summary>200 OK with our SDP to a ringing call; its ACK raises onInviteConnected.</summary>
        public int answerCall(long sessionId, bool videoCall)
        {
            if (!Sessions.TryGetValue(sessionId, out CallSession s) || !s.Incoming || s.Answered)
                return ECoreCallIdNotFound;
            lock (sip)
            {
                s.Answered = true;
                s.Video &= videoCall;
                SipMessage ok = s.Invite.Reply(200, "OK");
                ok["Contact"] = Contact;
                Sdp(ok, s, "sendrecv");
                sip.Send(ok, s.From);
            }
            return 0;
        }

        public int rejectCall(long sessionId, int code)
        {
            return End(sessionId, code);
        }

        public int hangUp(long sessionId)
        {
            return End(sessionId, 486);
        }

        /// <summary>A ringing incoming call is answered with the code, our unanswered INVITE is CANCELled, a call in progress gets BYE.</summary>
        protected int End(long sessionId, int code)
        {
            if (!Sessions.TryGetValue(sessionId, out CallSession s))
                return ECoreCallIdNotFound;
            lock (sip)
            {
                if (s.Incoming && !s.Answered)
                    sip.Send(s.Invite.Reply(code, code == 486 ? "Busy Here" : code == 480 ? "Temporarily Unavailable" : code == 603 ? "Decline" : "Rejected"), s.From);
                else if (!s.Answered)
                {
                    var cancel = new SipMessage { Method = "CANCEL", Uri = s.Invite.Uri };
                    foreach (string h in new[] { "Max-Forwards", "From", "To", "Call-ID" })
                        cancel[h] = s.Invite[h];
                    cancel["CSeq"] = s.Invite["CSeq"].Split(' ')[0] + " CANCEL";
                    sip.Request(cancel, _ => { }, SipMessage.Param(s.Invite["Via"], "branch"));
                }
                else
                    Send(s.Dialog, NewRequest(s.Dialog, "BYE"), _ => { });
                return Close(sessionId);
            }
        }

        public int hold(long sessionId)
        {
            return ReInvite(sessionId, true);
        }

        public int unHold(long sessionId)
        {
            return ReInvite(sessionId, false);
        }

        /// <summary>re-INVITE offering a=sendonly (hold) or a=sendrecv (unhold); the 2xx is ACKed.</summary>
        protected int ReInvite(long sessionId, bool held)
        {
            if (!Sessions.TryGetValue(sessionId, out CallSession s) || !s.Answered)
                return ECoreCallIdNotFound;
            lock (sip)
            {
                s.Held = held;
                SipMessage req = NewRequest(s.Dialog, "INVITE");
                Sdp(req, s, held ? "sendonly" : "sendrecv");
                Send(s.Dialog, req, res => { if (res.Status >= 200 && res.Status != 408) Ack(s.Dialog, req, res); });
            }
            return 0;
        }

        /// <summary>DTMF_INFO sends INFO application/dtmf-relay; RFC 2833 would go in the media, which is not rebuilt.</summary>
        public int sendDtmf(long sessionId, DTMF_METHOD dtmfMethod, int code, int dtmfDuration, bool playDtmfTone)
        {
            if (!Sessions.TryGetValue(sessionId, out CallSession s))
                return ECoreCallIdNotFound;
            if (code < 0 || code > 15)
                return ECoreWrongDTMFTone;
            char tone = "0123456789*#ABCD"[code];
            // playDtmfTone is ignored for both methods, whereas the SDK plays the tone locally
            // when it is true.
            if (dtmfMethod != DTMF_METHOD.DTMF_INFO)
            {
                Console.WriteLine("DTMF RFC 2833 " + tone + " (no media)");
                return 0;
            }
            lock (sip)
            {
                SipMessage req = NewRequest(s.Dialog, "INFO");
                req["Content-Type"] = "application/dtmf-relay";
                req.Body = "Signal=" + tone + "\r\nDuration=" + dtmfDuration + "\r\n";
                Send(s.Dialog, req, _ => { });
            }
            return 0;
        }

        /// <summary>
        /// Only the flag changes here and no video stream is started or stopped, as the SDK would
        /// do.
        /// </summary>
        public int sendVideo(long sessionId, bool sendState)
        {
            if (!Sessions.TryGetValue(sessionId, out CallSession session))
                return ECoreCallIdNotFound;
            session.SendingVideo = sendState;
            return 0;
        }

        /// <summary>REFER with Refer-To the number (or URI): 202 raises onReferAccepted, a failure onReferRejected.</summary>
        public int refer(long sessionId, string referTo)
        {
            if (!Sessions.TryGetValue(sessionId, out CallSession s))
                return ECoreCallIdNotFound;
            lock (sip)
            {
                SipMessage req = NewRequest(s.Dialog, "REFER");
                req["Refer-To"] = "<" + SipUri(referTo) + ">";
                req["Referred-By"] = "<sip:" + UserName + "@" + Domain + ">";
                // Only the REFER's own final response is reported; onTransferTrying,
                // onTransferRinging and the ACTV transfer events are never raised from the NOTIFYs
                // that follow, as the SDK raises them.
                Send(s.Dialog, req, res =>
                {
                    if (res.Status >= 300)
                        Raise(e => e.onReferRejected(sessionId, res.Reason, res.Status));
                    else if (res.Status >= 200)
                        Raise(e => e.onReferAccepted(sessionId));
                });
            }
            return 0;
        }

        /// <summary>
        /// Only the four flags are stored and no audio or video is actually muted, unlike the SDK.
        /// </summary>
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

        /// <summary>
        /// The file format, both record modes and the video codec are ignored, and the name always
        /// ends in .wav. Nothing is captured here; stopRecord writes the file later.
        /// </summary>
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
            // Only whole seconds count, because the cast comes before the multiply: a 2.7 s
            // recording gives 2 × 16000 = 32000 zero bytes and a 32044-byte file with the 44-byte
            // header.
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

        /// <summary>
        /// Conferencing only sets flags here and no audio is mixed between sessions, whereas the
        /// SDK mixes the audio of the sessions joined to its conference.
        /// </summary>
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

// The PBX replacement, SIP calls: a small B2BUA routing calls between extensions. Each side of a call
// is a leg (a registered phone's dialog with the server, or a console phone's); requests within a
// call are relayed to the other leg; the console answers, rejects, hangs up and calls as its phones.
// The provisioned voicemail number (the command of code 16) is answered by the exchange's voicemail.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;

namespace Pabx
{
    public class Leg
    {
        public Extension Ext;
        // The number at the other end; Caller for the side that called.
        public string Other;
        public bool Caller, Transferred;
        public Leg Peer;
        public DateTime Start = DateTime.Now;
        public DateTime? Answered;
        // The dialog as the server sees it (From/To it sends, where to); no Target on a console phone.
        public string CallId, Local, Remote, Target;
        public IPEndPoint Contact, Source;
        public int CSeq;
        // The INVITE that opened the leg: the phone's (answered by Respond) or the server's (to CANCEL).
        public SipMessage Invite;
        // Requests relayed on this leg (by CSeq): the original request and where to answer it.
        public Dictionary<string, (SipMessage, IPEndPoint)> Relays = new Dictionary<string, (SipMessage, IPEndPoint)>();
        public bool OnConsole => Target == null;
    }

    public partial class SipServer
    {
        const string ConsoleSdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=-\r\nc=IN IP4 127.0.0.1\r\nt=0 0\r\nm=audio 4000 RTP/AVP 0 8 18 101\r\na=sendrecv\r\n";

        readonly Dictionary<string, Leg> legs = new Dictionary<string, Leg>();
        // The Call-IDs of the ended legs: an INVITE resent after its call ended is not a new call.
        readonly HashSet<string> ended = new HashSet<string>();

        Leg LegOf(SipMessage m) => legs.GetValueOrDefault(m["Call-ID"] ?? "");

        static string Reason(int code) => code switch { 404 => "Not Found", 480 => "Temporarily Unavailable", 486 => "Busy Here", 603 => "Decline", _ => "Call Failed" };

        static void Say(string text) => Console.WriteLine(text);

        // A new call from a phone: the caller's leg, routed by the Request-URI user.
        void NewCall(SipMessage m, IPEndPoint from)
        {
            var e = data.Find(SipMessage.User(m["From"]));
            if (e == null)
            {
                Send(Reply(m, 403, "Forbidden"), from);
                return;
            }
            Send(Reply(m, 100, "Trying"), from);
            string contact = SipMessage.AddrSpec(m["Contact"]);
            Route(new Leg { Ext = e, Caller = true, CallId = m["Call-ID"], Local = m["To"] + ";tag=" + NewTag(), Remote = m["From"], Target = contact,
                Contact = EndPoint(contact, from), Source = from, Invite = m }, SipMessage.User(m.Uri), m.Body);
        }

        void Route(Leg a, string number, string sdp)
        {
            a.Other = number;
            legs[a.CallId] = a;
            // The voicemail: the call is answered and lasts until the caller hangs up.
            if (number == data.Commands.GetValueOrDefault("16"))
            {
                SetBusy(a.Ext, true);
                a.Answered = DateTime.Now;
                Say($"VOICEMAIL {a.Ext.Number}");
                Respond(a, 200, "OK", ConsoleSdp);
                return;
            }
            a.Peer = Ring(a, number, sdp, out int code);
            if (a.Peer == null)
                Respond(a, code, Reason(code));
            else
            {
                SetBusy(a.Ext, true);
                if (a.Peer.OnConsole)
                    Respond(a, 180, "Ringing");
            }
        }

        // Rings extension NUMBER for leg a: on its registered phone, else on the console (a digital phone
        // that is connected, an analog one, an IP one the data has registered); null and the code when it cannot.
        Leg Ring(Leg a, string number, string sdp, out int code)
        {
            var e = data.Find(number);
            code = e == null || !e.IsExtension ? 404 : e.Busy && !(e.Has("habmultcham") && legs.Values.Any(l => l.Ext == e)) ? 486
                : (e.Type == 45 ? !e.Registered : e.Type == 2 && !e.Connected) ? 480 : 0;
            if (code != 0)
                return null;
            var b = new Leg { Ext = e, Other = a.Ext.Number, Peer = a, CallId = NewTag() };
            legs[b.CallId] = b;
            SetBusy(e, true);
            Say($"RING {e.Number} from {a.Ext.Number}" + (e.Contact == null ? " (console)" : ""));
            if (e.Contact == null)
                return b;
            string name = a.Remote?.Split('<')[0].Trim();
            b.Local = $"{(string.IsNullOrEmpty(name) ? $"\"{a.Ext.User}\"" : name)} <sip:{a.Ext.Number}@127.0.0.1>;tag={NewTag()}";
            b.Remote = $"<sip:{e.Number}@127.0.0.1>";
            b.Target = e.ContactUri;
            b.Contact = e.Contact;
            b.Invite = Sdp(InDialog("INVITE", b), sdp);
            Send(b.Invite, b.Contact);
            return b;
        }

        // The final or provisional answer to the caller a (a phone's INVITE; printed for a console phone).
        void Respond(Leg a, int code, string reason, string sdp = "")
        {
            if (code >= 300 && code != 487)
                Say($"REJECTED {a.Other} {code} {reason} (call from {a.Ext.Number})");
            if (!a.OnConsole)
            {
                var r = Reply(a.Invite, code, reason);
                r["To"] = a.Local;
                if (code < 300)
                    r["Contact"] = $"<sip:pabx@127.0.0.1:{Port}>";
                Send(Sdp(r, sdp), a.Source);
            }
            if (code >= 300)
                End(a);
        }

        // The called leg b answered: its caller is answered (or, after a transfer, just connected).
        void Answered(Leg b, string sdp)
        {
            var a = b.Peer;
            b.Answered = DateTime.Now;
            a.Answered ??= b.Answered;
            Say($"ANSWERED {b.Ext.Number} from {a.Ext.Number}");
            if (!b.Transferred)
                Respond(a, 200, "OK", sdp);
        }

        // The called leg b (already ended) refused or failed.
        void Refused(Leg b, int code, string reason)
        {
            if (b.Transferred)
            {
                Say($"REJECTED {b.Ext.Number} {code} {reason} (transfer)");
                Drop(b.Peer);
            }
            else
                Respond(b.Peer, code, reason);
        }

        // The caller a gave up before an answer.
        void Abandon(Leg a)
        {
            var b = a.Peer;
            Say($"CANCELED {a.Other} from {a.Ext.Number}");
            Respond(a, 487, "Request Terminated");
            if (b != null)
                Drop(b);
        }

        // Leg l hung up: the other leg is ended by the server.
        void HangUp(Leg l)
        {
            Say($"HANGUP {l.Ext.Number} (call with {l.Other})");
            End(l);
            if (l.Peer != null)
                Drop(l.Peer);
        }

        // The server ends leg l: BYE, or CANCEL while it rings (the leg ends at its final response).
        void Drop(Leg l)
        {
            l.Peer = null;
            if (!l.OnConsole && l.Answered == null && !l.Caller)
            {
                var c = SipMessage.Request("CANCEL", l.Invite.Uri);
                foreach (var h in new[] { "Via", "Max-Forwards", "From", "To", "Call-ID" })
                    c[h] = l.Invite[h];
                c["CSeq"] = "1 CANCEL";
                Send(c, l.Contact);
                return;
            }
            if (!l.OnConsole)
                Send(InDialog("BYE", l), l.Contact);
            End(l);
        }

        // The leg leaves the calls: the extension's history gets it and its busy state follows its other calls.
        void End(Leg l)
        {
            if (!legs.Remove(l.CallId))
                return;
            ended.Add(l.CallId);
            l.Ext.Calls.Add(new Call { Date = l.Start.ToString("dd/MM/yyyy HH:mm"), Kind = l.Caller ? "Efetuada" : l.Answered != null ? "Recebida" : "Perdida",
                Number = l.Other, Seconds = l.Answered == null ? 0 : (int)(DateTime.Now - l.Answered.Value).TotalSeconds });
            SetBusy(l.Ext, legs.Values.Any(x => x.Ext == l.Ext));
        }

        // A request within a call from its phone: CANCEL, BYE, REFER are the server's; others go to the other leg.
        void InCall(Leg l, SipMessage m, IPEndPoint from)
        {
            if (m.Method == "INVITE" && SipMessage.Param(m["To"], "tag") == "")
                return;
            if (m.Method == "CANCEL" || m.Method == "BYE")
            {
                Send(Reply(m, 200, "OK"), from);
                if (m.Method == "BYE")
                    HangUp(l);
                else if (l.Caller && l.Answered == null)
                    Abandon(l);
                return;
            }
            if (m.Method == "REFER")
            {
                Transfer(l, m, from);
                return;
            }
            if (m.Method == "INFO" && m["Content-Type"] == "application/dtmf-relay")
                Say($"DTMF {l.Ext.Number} {Regex.Match(m.Body, @"Signal=\s*(\S+)").Groups[1].Value}");
            if (m.Method == "INVITE")
                Say((m.Body.Contains("a=sendonly") ? "HOLD " : "RESUME ") + l.Ext.Number);
            var p = l.Peer;
            if (p == null || p.OnConsole)
            {
                var r = Reply(m, 200, "OK");
                if (m.Method == "INVITE")
                    Sdp(r, m.Body.Contains("a=sendonly") ? ConsoleSdp.Replace("sendrecv", "recvonly") : ConsoleSdp)["Contact"] = $"<sip:pabx@127.0.0.1:{Port}>";
                Send(r, from);
                return;
            }
            var q = InDialog(m.Method, p, m.Body);
            if (m["Content-Type"] != null)
                q["Content-Type"] = m["Content-Type"];
            p.Relays[q["CSeq"]] = (m, from);
            Send(q, p.Contact);
        }

        // REFER: the other party calls the Refer-To extension and the referring leg ends.
        void Transfer(Leg x, SipMessage m, IPEndPoint from)
        {
            var y = x.Peer;
            string number = SipMessage.User(m["Refer-To"]);
            if (y == null || data.Find(number)?.IsExtension != true)
            {
                Send(Reply(m, 404, "Not Found"), from);
                return;
            }
            Send(Reply(m, 202, "Accepted"), from);
            var n = InDialog("NOTIFY", x, "SIP/2.0 200 OK\r\n");
            n["Event"] = "refer";
            n["Subscription-State"] = "terminated;reason=noresource";
            n["Content-Type"] = "message/sipfrag";
            Send(n, x.Contact);
            Say($"TRANSFER {x.Ext.Number}: {y.Ext.Number} to {number}");
            Drop(x);
            y.Other = number;
            y.Peer = Ring(y, number, ConsoleSdp, out int code);
            if (y.Peer == null)
            {
                Say($"REJECTED {number} {code} {Reason(code)} (transfer)");
                Drop(y);
            }
            else
                y.Peer.Transferred = true;
        }

        // Responses to the server's requests on a leg: the callee's answer, or a relayed request's.
        void Response(SipMessage m)
        {
            var l = LegOf(m);
            string cseq = m["CSeq"] ?? "";
            int code = int.Parse(m.StartLine.Split(' ')[1]);
            string reason = m.StartLine.Substring(m.StartLine.IndexOf(' ', 8) + 1);
            bool invite = cseq.EndsWith("INVITE");
            if (l == null || code < 200 && (code == 100 || l.Caller || l.Answered != null))
                return;
            if (invite && code >= 200)
            {
                if (code < 300 && m["Contact"] != null)
                {
                    l.Target = SipMessage.AddrSpec(m["Contact"]);
                    l.Contact = EndPoint(l.Target, l.Contact);
                }
                var ack = Request("ACK", l.Target);
                if (code >= 300)
                    ack["Via"] = m["Via"];
                foreach (var h in new[] { "From", "To", "Call-ID" })
                    ack[h] = m[h];
                ack["CSeq"] = cseq.Split(' ')[0] + " ACK";
                Send(ack, l.Contact);
            }
            if (l.Relays.Remove(cseq, out var t))
            {
                var r = Reply(t.Item1, code, reason);
                if (invite && code < 300)
                    r["Contact"] = $"<sip:pabx@127.0.0.1:{Port}>";
                if (m["Content-Type"] != null)
                {
                    r["Content-Type"] = m["Content-Type"];
                    r.Body = m.Body;
                }
                Send(r, t.Item2);
            }
            else if (invite && !l.Caller && l.Answered == null)
            {
                if (code < 200)
                {
                    if (l.Peer != null && !l.Transferred)
                        Respond(l.Peer, code, reason, m.Body);
                    return;
                }
                if (code >= 300)
                {
                    End(l);
                    if (l.Peer != null)
                        Refused(l, code, reason);
                }
                else
                {
                    l.Remote = m["To"];
                    l.Answered = DateTime.Now;
                    if (l.Peer == null)
                        Drop(l);
                    else
                        Answered(l, m.Body);
                }
            }
        }

        // A request of the server within leg l (From/To as the server sees the dialog), with an SDP or other body.
        SipMessage InDialog(string method, Leg l, string body = "")
        {
            var r = Request(method, l.Target);
            r["From"] = l.Local;
            r["To"] = l.Remote;
            r["Call-ID"] = l.CallId;
            r["CSeq"] = $"{++l.CSeq} {method}";
            r.Body = body;
            return r;
        }

        static SipMessage Sdp(SipMessage r, string sdp)
        {
            if (sdp != "")
            {
                r["Content-Type"] = "application/sdp";
                r.Body = sdp;
            }
            return r;
        }

        Leg ConsoleLeg(Extension e, Func<Leg, bool> which) => legs.Values.FirstOrDefault(l => l.Ext == e && l.OnConsole && which(l));

        // The console's phones: answer or reject a call ringing, hang up, call a registered phone.
        public bool Answer(Extension e)
        {
            lock (data)
            {
                var b = ConsoleLeg(e, l => !l.Caller && l.Answered == null && l.Peer != null);
                if (b != null)
                    Answered(b, ConsoleSdp);
                return b != null;
            }
        }

        public bool Reject(Extension e, int code)
        {
            lock (data)
            {
                var b = ConsoleLeg(e, l => !l.Caller && l.Answered == null && l.Peer != null);
                if (b == null)
                    return false;
                End(b);
                Refused(b, code, Reason(code));
                return true;
            }
        }

        public bool Hangup(Extension e)
        {
            lock (data)
            {
                var l = ConsoleLeg(e, _ => true);
                if (l == null)
                    return false;
                if (l.Answered != null)
                    HangUp(l);
                else if (l.Caller)
                    Abandon(l);
                else
                {
                    End(l);
                    Refused(l, 603, Reason(603));
                }
                return true;
            }
        }

        public bool Call(Extension from, string to)
        {
            lock (data)
            {
                if (from.Contact != null)
                    return false;
                Say($"CALL {from.Number} to {to}");
                Route(new Leg { Ext = from, Caller = true, CallId = NewTag() }, to, ConsoleSdp);
                return true;
            }
        }
    }
}

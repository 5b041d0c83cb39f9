// The PBX replacement, SIP side: registrar with digest authentication per extension and the
// subscriptions (dialog, message-summary; provisioning-profile to registered phones) over UDP on
// 127.0.0.1. State changes happen under the data's lock, which the ICTI side reads under too.
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Pabx
{
    public partial class SipServer
    {
        const string Realm = "pabx";
        const int DefaultExpires = 3600;

        readonly PabxData data;
        readonly string nonce = NewTag();
        UdpClient socket;
        Timer sweep;

        public int Port { get; private set; }

        public SipServer(PabxData data)
        {
            this.data = data;
        }

        public void Start(int port)
        {
            socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
            Port = ((IPEndPoint)socket.Client.LocalEndPoint).Port;
            new Thread(Receive) { IsBackground = true }.Start();
            sweep = new Timer(_ => Expire(), null, 1000, 1000);
        }

        public void Stop()
        {
            sweep.Dispose();
            socket.Close();
        }

        void Receive()
        {
            try
            {
                var from = new IPEndPoint(IPAddress.Any, 0);
                while (true)
                {
                    var m = SipMessage.Parse(Encoding.UTF8.GetString(socket.Receive(ref from)));
                    lock (data)
                        if (m.IsRequest)
                            Handle(m, from);
                        else
                            Response(m);
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        // Requests by method; those within a call (BYE, CANCEL, re-INVITE, INFO, REFER...) go to its leg.
        void Handle(SipMessage m, IPEndPoint from)
        {
            var leg = LegOf(m);
            if (leg != null && m.Method != "ACK")
            {
                InCall(leg, m, from);
                return;
            }
            switch (m.Method)
            {
                case "INVITE":
                    if (!ended.Contains(m["Call-ID"] ?? ""))
                        NewCall(m, from);
                    break;
                case "REGISTER":
                    Register(m, from);
                    break;
                case "SUBSCRIBE":
                    Subscribe(m, from);
                    break;
                case "ACK":
                    break;
                case "BYE":
                case "CANCEL":
                case "INFO":
                case "REFER":
                    Send(Reply(m, 481, "Call/Transaction Does Not Exist"), from);
                    break;
                default:
                    Send(Reply(m, 501, "Not Implemented"), from);
                    break;
            }
        }

        void Register(SipMessage m, IPEndPoint from)
        {
            var e = data.Find(SipMessage.User(m["To"]));
            string auth = m["Authorization"];
            if (e == null || e.Type != 45)
                Send(Reply(m, 404, "Not Found"), from);
            else if (SipMessage.Param(auth, "nonce") != nonce)
            {
                var r = Reply(m, 401, "Unauthorized");
                r["WWW-Authenticate"] = $"Digest realm=\"{Realm}\", nonce=\"{nonce}\", algorithm=MD5";
                Send(r, from);
            }
            else if (SipMessage.Param(auth, "response") != Md5($"{Md5($"{SipMessage.Param(auth, "username")}:{Realm}:{e.SipPassword}")}:{nonce}:{Md5("REGISTER:" + SipMessage.Param(auth, "uri"))}"))
                Send(Reply(m, 403, "Forbidden"), from);
            else
            {
                int expires = Expires(m);
                e.ContactUri = SipMessage.AddrSpec(m["Contact"]);
                e.Contact = expires > 0 ? EndPoint(e.ContactUri, from) : null;
                e.Registered = expires > 0;
                e.Expiry = DateTime.Now.AddSeconds(expires);
                var ok = Reply(m, 200, "OK");
                if (expires > 0)
                    ok["Contact"] = $"<{e.ContactUri}>;expires={expires}";
                ok["Expires"] = expires.ToString();
                Send(ok, from);
                Console.WriteLine($"SIP: {e.Number} " + (expires > 0 ? $"registrado em {e.Contact} por {expires} s" : "desregistrado"));
            }
        }

        // A new subscription (by Call-ID) to an extension's dialog state or its own message summary,
        // or the refresh (Expires 0 ends it) of one; each answer is followed by a NOTIFY.
        void Subscribe(SipMessage m, IPEndPoint from)
        {
            var s = data.Subscriptions.FirstOrDefault(x => x.CallId == m["Call-ID"]);
            if (s == null)
            {
                string ev = m["Event"]?.Split(';')[0].Trim();
                var e = data.Find(SipMessage.User(m.Uri));
                if (ev != "dialog" && ev != "message-summary")
                {
                    Send(Reply(m, 489, "Bad Event"), from);
                    return;
                }
                if (e == null)
                {
                    Send(Reply(m, 404, "Not Found"), from);
                    return;
                }
                string contact = SipMessage.AddrSpec(m["Contact"]);
                s = new Subscription { Event = ev, Uri = m.Uri, CallId = m["Call-ID"], Local = m["To"] + ";tag=" + NewTag(), Remote = m["From"],
                    ContactUri = contact, Contact = EndPoint(contact, from), Extension = e };
                data.Subscriptions.Add(s);
            }
            int expires = Expires(m);
            s.Expiry = DateTime.Now.AddSeconds(expires);
            var ok = Reply(m, 200, "OK");
            ok["To"] = s.Local;
            ok["Expires"] = expires.ToString();
            Send(ok, from);
            if (expires == 0)
                data.Subscriptions.Remove(s);
            Notify(s);
        }

        void Notify(Subscription s)
        {
            var e = s.Extension;
            int left = Math.Max(0, (int)Math.Round((s.Expiry - DateTime.Now).TotalSeconds));
            var n = Request("NOTIFY", s.ContactUri);
            n["From"] = s.Local;
            n["To"] = s.Remote;
            n["Call-ID"] = s.CallId;
            n["CSeq"] = $"{++s.CSeq} NOTIFY";
            n["Event"] = s.Event;
            n["Subscription-State"] = left > 0 ? $"active;expires={left}" : "terminated";
            if (s.Event == "dialog")
            {
                n["Content-Type"] = "application/dialog-info+xml";
                n.Body = $"<?xml version=\"1.0\"?>\r\n<dialog-info xmlns=\"urn:ietf:params:xml:ns:dialog-info\" version=\"{s.CSeq}\" state=\"full\" entity=\"{s.Uri}\">"
                    + $"<dialog id=\"{e.Number}\"><state>{(e.Busy ? "confirmed" : "terminated")}</state></dialog></dialog-info>";
            }
            else
            {
                n["Content-Type"] = "application/simple-message-summary";
                n.Body = $"Messages-Waiting: {(e.NewMessages > 0 ? "yes" : "no")}\r\nMessage-Account: {s.Uri}\r\nVoice-Message: {e.NewMessages}/{e.OldMessages}\r\n";
            }
            Send(n, s.Contact);
        }

        // The console's phones going off or on hook, and routed calls: dialog subscribers of the extension are told.
        public void SetBusy(Extension e, bool busy)
        {
            lock (data)
            {
                if (e.Busy == busy)
                    return;
                e.Busy = busy;
                foreach (var s in data.Subscriptions.Where(x => x.Event == "dialog" && x.Extension == e))
                    Notify(s);
            }
        }

        public void SetMessages(Extension e, int fresh, int old)
        {
            lock (data)
            {
                e.NewMessages = fresh;
                e.OldMessages = old;
                foreach (var s in data.Subscriptions.Where(x => x.Event == "message-summary" && x.Extension == e))
                    Notify(s);
            }
        }

        // An out-of-dialog NOTIFY provisioning-profile to every registered phone; gives how many.
        public int Provision()
        {
            lock (data)
            {
                var phones = data.Extensions.Where(e => e.Contact != null).ToList();
                foreach (var e in phones)
                {
                    var n = Request("NOTIFY", e.ContactUri);
                    n["From"] = $"<sip:pabx@127.0.0.1:{Port}>;tag={NewTag()}";
                    n["To"] = $"<{e.ContactUri}>";
                    n["Call-ID"] = NewTag();
                    n["CSeq"] = "1 NOTIFY";
                    n["Event"] = "provisioning-profile";
                    Send(n, e.Contact);
                }
                return phones.Count;
            }
        }

        void Expire()
        {
            lock (data)
            {
                foreach (var e in data.Extensions.Where(x => x.Contact != null && x.Expiry < DateTime.Now))
                {
                    e.Registered = false;
                    e.Contact = null;
                    Console.WriteLine($"SIP: {e.Number} registro expirado");
                }
                data.Subscriptions.RemoveAll(s => s.Expiry < DateTime.Now);
            }
        }

        SipMessage Reply(SipMessage m, int code, string reason)
        {
            var r = m.Reply(code, reason);
            r["Server"] = data.Server;
            return r;
        }

        SipMessage Request(string method, string uri)
        {
            var r = SipMessage.Request(method, uri);
            r["Via"] = $"SIP/2.0/UDP 127.0.0.1:{Port};branch=z9hG4bK{NewTag()}";
            r["Max-Forwards"] = "70";
            r["Contact"] = $"<sip:pabx@127.0.0.1:{Port}>";
            return r;
        }

        void Send(SipMessage m, IPEndPoint to)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(m.ToString());
            socket.Send(bytes, bytes.Length, to);
        }

        static int Expires(SipMessage m) =>
            int.TryParse(m["Expires"] ?? SipMessage.Param(m["Contact"], "expires"), out int n) ? n : DefaultExpires;

        // Where a Contact URI (sip:user@IP:port) points; the request's source when it names no address.
        static IPEndPoint EndPoint(string uri, IPEndPoint from)
        {
            var match = Regex.Match(uri, @"@([\d.]+)(?::(\d+))?");
            return match.Success ? new IPEndPoint(IPAddress.Parse(match.Groups[1].Value), match.Groups[2].Success ? int.Parse(match.Groups[2].Value) : 5060) : from;
        }

        static string NewTag() => Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(6));

        static string Md5(string text) => Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(text)));
    }
}

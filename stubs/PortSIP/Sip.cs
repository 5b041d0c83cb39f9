// Stand-in for the PortSIP SDK's signalling core, which is not served here: minimal SIP over UDP
// (RFC 3261 messages, client transactions with retransmission and timeout, MD5 digest) for PortSipLib.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace PortSip.AndroidSample
{
    public class SipMessage
    {
        public string Method, Uri, Reason = "", Body = "", Text = "";
        public int Status;
        public readonly List<string[]> Headers = new List<string[]>();

        /// <summary>The first header of that name (any case), or null; setting replaces it or adds it at the end.</summary>
        public string this[string name]
        {
            get { return Headers.FirstOrDefault(h => h[0].Equals(name, StringComparison.OrdinalIgnoreCase))?[1]; }
            set
            {
                string[] h = Headers.FirstOrDefault(x => x[0].Equals(name, StringComparison.OrdinalIgnoreCase));
                if (h == null)
                    Headers.Add(new[] { name, value });
                else
                    h[1] = value;
            }
        }

        public static SipMessage Parse(string text)
        {
            int end = text.IndexOf("\r\n\r\n");
            string[] lines = (end < 0 ? text : text.Substring(0, end)).Split("\r\n");
            var m = new SipMessage { Text = text, Body = end < 0 ? "" : text.Substring(end + 4) };
            string[] first = lines[0].Split(' ', 3);
            if (first[0] == "SIP/2.0")
            {
                m.Status = int.Parse(first[1]);
                m.Reason = first.Length > 2 ? first[2] : "";
            }
            else
            {
                m.Method = first[0];
                m.Uri = first[1];
            }
            foreach (string line in lines.Skip(1))
            {
                int colon = line.IndexOf(':');
                if (colon > 0)
                    m.Headers.Add(new[] { line.Substring(0, colon).Trim(), line.Substring(colon + 1).Trim() });
            }
            return m;
        }

        public override string ToString()
        {
            Headers.RemoveAll(h => h[0].Equals("Content-Length", StringComparison.OrdinalIgnoreCase));
            Headers.Add(new[] { "Content-Length", Encoding.UTF8.GetByteCount(Body).ToString() });
            var sb = new StringBuilder(Method != null ? Method + " " + Uri + " SIP/2.0\r\n" : "SIP/2.0 " + Status + " " + Reason + "\r\n");
            foreach (string[] h in Headers)
                sb.Append(h[0]).Append(": ").Append(h[1]).Append("\r\n");
            return sb.Append("\r\n").Append(Body).ToString();
        }

        /// <summary>A response to this request: Via, From, To (tagged if it was not), Call-ID and CSeq copied.</summary>
        public SipMessage Reply(int status, string reason)
        {
            var r = new SipMessage { Status = status, Reason = reason };
            foreach (string[] h in Headers)
                if (new[] { "Via", "From", "To", "Call-ID", "CSeq" }.Any(n => n.Equals(h[0], StringComparison.OrdinalIgnoreCase)))
                    r.Headers.Add(new[] { h[0], h[1] });
            if (Param(r["To"], "tag") == null)
                r["To"] += ";tag=" + NewId();
            return r;
        }

        /// <summary>A parameter of a header value (tag, expires, realm, nonce...), unquoted, or null.</summary>
        public static string Param(string value, string name)
        {
            Match m = Regex.Match(value ?? "", "[;,\\s]" + name + "=(\"([^\"]*)\"|[^;,\\s>]*)", RegexOptions.IgnoreCase);
            return !m.Success ? null : m.Groups[2].Success ? m.Groups[2].Value : m.Groups[1].Value;
        }

        public static string NewId()
        {
            return Guid.NewGuid().ToString("N").Substring(0, 12);
        }

        public static string Md5(string s)
        {
            return Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(s)));
        }

        /// <summary>The Authorization value answering a Digest challenge (RFC 2617 without qop).</summary>
        public static string Digest(string challenge, string user, string password, string method, string uri)
        {
            string realm = Param(challenge, "realm"), nonce = Param(challenge, "nonce"), opaque = Param(challenge, "opaque");
            string response = Md5(Md5(user + ":" + realm + ":" + password) + ":" + nonce + ":" + Md5(method + ":" + uri));
            return "Digest username=\"" + user + "\", realm=\"" + realm + "\", nonce=\"" + nonce + "\", uri=\"" + uri
                + "\", response=\"" + response + "\", algorithm=MD5" + (opaque != null ? ", opaque=\"" + opaque + "\"" : "");
        }
    }

    /// <summary>A registration, subscription or call with the server: its identifiers and CSeq.</summary>
    public class SipDialog
    {
        public long Id;
        public string CallId, LocalTag, RemoteTag, LocalUri, RemoteUri, Target, Event;
        public int CSeq;
        public bool Confirmed;
        public Timer Refresh;
    }

    /// <summary>
    /// The UDP socket: sends requests to the server as client transactions (retransmitted at 0.5, 1.5
    /// and 3.5 s, 408 at 5 s without an answer), matches responses by Call-ID and CSeq, hands requests
    /// to OnRequest. Every handler runs under lock (this).
    /// </summary>
    public class SipTransport : IDisposable
    {
        private class Transaction
        {
            public SipMessage Request;
            public Action<SipMessage> Done;
            public Timer Timer;
            public int Sends;
        }

        private static readonly int[] Retransmit = { 500, 1000, 2000, 1500 };
        private readonly UdpClient udp;
        private readonly Dictionary<string, Transaction> pending = new Dictionary<string, Transaction>();
        private readonly bool anyAddress;
        private bool closed;

        public readonly int Port;
        public string Host;
        public IPEndPoint Server;
        public Action<SipMessage, IPEndPoint> OnRequest;
        public Action<SipMessage> OnReceived, OnSent;

        /// <summary>Binds to the port asked for if it is free, else to any free one.</summary>
        public SipTransport(string localIP, int port)
        {
            IPAddress ip = IPAddress.TryParse(localIP, out IPAddress a) ? a : IPAddress.Any;
            try
            {
                udp = new UdpClient(new IPEndPoint(ip, port));
            }
            catch (SocketException)
            {
                udp = new UdpClient(new IPEndPoint(ip, 0));
            }
            Port = ((IPEndPoint)udp.Client.LocalEndPoint).Port;
            anyAddress = ip.Equals(IPAddress.Any);
            Host = anyAddress ? "127.0.0.1" : ip.ToString();
            _ = Receive();
        }

        /// <summary>Resolves the server; bound to all addresses, Via and Contact then carry the one that reaches it.</summary>
        public void SetServer(string host, int port)
        {
            if (string.IsNullOrEmpty(host))
                throw new SocketException((int)SocketError.HostNotFound);
            IPAddress ip = IPAddress.TryParse(host, out IPAddress a) ? a
                : Dns.GetHostAddresses(host).First(x => x.AddressFamily == AddressFamily.InterNetwork);
            Server = new IPEndPoint(ip, port > 0 ? port : 5060);
            if (anyAddress)
                using (var s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
                {
                    s.Connect(Server);
                    Host = ((IPEndPoint)s.LocalEndPoint).Address.ToString();
                }
        }

        private static string Key(SipMessage m)
        {
            return m["Call-ID"] + " " + m["CSeq"];
        }

        public void Send(SipMessage m, IPEndPoint to)
        {
            m.Text = m.ToString();
            byte[] data = Encoding.UTF8.GetBytes(m.Text);
            try
            {
                udp.Send(data, data.Length, to);
            }
            catch (Exception)
            {
                return; // lost as a datagram is; the transaction times out
            }
            OnSent?.Invoke(m);
        }

        /// <summary>Sends a request to the server with a new Via branch (or the one given, for CANCEL); done gets each response (1xx too) or a 408.</summary>
        public void Request(SipMessage req, Action<SipMessage> done, string branch = null)
        {
            lock (this)
            {
                req.Headers.RemoveAll(h => h[0] == "Via");
                req.Headers.Insert(0, new[] { "Via", "SIP/2.0/UDP " + Host + ":" + Port + ";branch=" + (branch ?? "z9hG4bK" + SipMessage.NewId()) });
                var t = new Transaction { Request = req, Done = done };
                pending[Key(req)] = t;
                t.Timer = new Timer(_ => Tick(t));
                Send(req, Server);
                t.Timer.Change(Retransmit[0], Timeout.Infinite);
            }
        }

        private void Tick(Transaction t)
        {
            lock (this)
            {
                if (closed || !pending.TryGetValue(Key(t.Request), out Transaction p) || p != t)
                    return;
                if (++t.Sends < Retransmit.Length)
                {
                    Send(t.Request, Server);
                    t.Timer.Change(Retransmit[t.Sends], Timeout.Infinite);
                    return;
                }
                pending.Remove(Key(t.Request));
                t.Done(new SipMessage { Status = 408, Reason = "Request Timeout" });
            }
        }

        /// <summary>Runs the action after ms unless the transport is closed by then.</summary>
        public Timer After(int ms, Action action)
        {
            return new Timer(_ => { lock (this) if (!closed) action(); }, null, ms, Timeout.Infinite);
        }

        private async Task Receive()
        {
            while (true)
            {
                UdpReceiveResult r;
                try
                {
                    r = await udp.ReceiveAsync();
                }
                catch (Exception)
                {
                    if (closed)
                        return;
                    continue;
                }
                lock (this)
                {
                    if (closed)
                        return;
                    SipMessage m;
                    try
                    {
                        m = SipMessage.Parse(Encoding.UTF8.GetString(r.Buffer));
                    }
                    catch (Exception)
                    {
                        continue; // not SIP
                    }
                    OnReceived?.Invoke(m);
                    if (m.Method != null)
                        OnRequest?.Invoke(m, r.RemoteEndPoint);
                    else if (pending.TryGetValue(Key(m), out Transaction t))
                    {
                        t.Timer.Change(Timeout.Infinite, Timeout.Infinite);
                        if (m.Status >= 200)
                            pending.Remove(Key(m));
                        t.Done(m);
                    }
                }
            }
        }

        public void Dispose()
        {
            lock (this)
            {
                closed = true;
                foreach (Transaction t in pending.Values)
                    t.Timer.Dispose();
                pending.Clear();
                udp.Dispose();
            }
        }
    }
}

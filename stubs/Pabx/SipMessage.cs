// The PBX replacement: a SIP message (RFC 3261 text over UDP) read from and written to a datagram.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Pabx
{
    public class SipMessage
    {
        static readonly string[] Copied = { "Via", "From", "To", "Call-ID", "CSeq" };

        public string StartLine;
        public List<KeyValuePair<string, string>> Headers = new List<KeyValuePair<string, string>>();
        public string Body = "";

        public bool IsRequest => !StartLine.StartsWith("SIP/");
        public string Method => StartLine.Split(' ')[0];
        public string Uri => StartLine.Split(' ')[1];

        // Header names are matched without case; setting one replaces every header of that name in its place.
        public string this[string name]
        {
            get => Headers.FirstOrDefault(h => h.Key.Equals(name, StringComparison.OrdinalIgnoreCase)).Value;
            set
            {
                int at = Headers.FindIndex(h => h.Key.Equals(name, StringComparison.OrdinalIgnoreCase));
                Headers.RemoveAll(h => h.Key.Equals(name, StringComparison.OrdinalIgnoreCase));
                Headers.Insert(at < 0 ? Headers.Count : at, new KeyValuePair<string, string>(name, value));
            }
        }

        public static SipMessage Parse(string text)
        {
            int end = text.IndexOf("\r\n\r\n");
            var lines = (end < 0 ? text : text.Substring(0, end)).Split("\r\n");
            var m = new SipMessage { StartLine = lines[0], Body = end < 0 ? "" : text.Substring(end + 4) };
            foreach (var line in lines.Skip(1))
            {
                int colon = line.IndexOf(':');
                if (colon > 0)
                    m.Headers.Add(new KeyValuePair<string, string>(line.Substring(0, colon).Trim(), line.Substring(colon + 1).Trim()));
            }
            return m;
        }

        public static SipMessage Request(string method, string uri) => new SipMessage { StartLine = $"{method} {uri} SIP/2.0" };

        // A response copies Via, From, To, Call-ID and CSeq from the request.
        public SipMessage Reply(int code, string reason)
        {
            var r = new SipMessage { StartLine = $"SIP/2.0 {code} {reason}" };
            r.Headers.AddRange(Headers.Where(h => Copied.Contains(h.Key, StringComparer.OrdinalIgnoreCase)));
            return r;
        }

        public override string ToString()
        {
            var text = new StringBuilder(StartLine + "\r\n");
            foreach (var h in Headers.Where(h => !h.Key.Equals("Content-Length", StringComparison.OrdinalIgnoreCase)))
                text.Append($"{h.Key}: {h.Value}\r\n");
            return text.Append($"Content-Length: {Encoding.UTF8.GetByteCount(Body)}\r\n\r\n{Body}").ToString();
        }

        // The user part of the first SIP URI ("<sip:2001@127.0.0.1>;tag=x" gives 2001).
        public static string User(string value) => Regex.Match(value ?? "", "sips?:([^@;>]+)@").Groups[1].Value;

        // The URI between angle brackets of a Contact, From or To.
        public static string AddrSpec(string value) => Regex.Match(value ?? "", "<([^>]*)>").Groups[1].Value;

        // A parameter of a header: tag, expires, or a digest field (quoted or not); "" when absent.
        public static string Param(string value, string name) => Regex.Match(value ?? "", $"\\b{name}=\"?([^\";,\\s>]*)").Groups[1].Value;
    }
}

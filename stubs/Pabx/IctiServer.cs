// The PBX replacement, ICTI side: the exchange's management protocol over TCP, with the frames the
// app's PABXCommunicationManager and *Service classes write and read. Every answer is worked out from
// the data and the request's fields.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;

namespace Pabx
{
    public class IctiServer
    {
        const byte Sync = 85, Group = 6;
        const int AgendaBlock = 8;
        const string Application = "IctiMonitor";

        static readonly string[] RamalFields = { "nomeramal", "nomeusuario", "tiporamal", "driverramal", "cadeado", "sigame",
            "desvioocupado", "desvionaoatende", "tpdesvionatd", "naoperturbe", "desvioentrante", "maildvsmp", "maildvocp", "maildvnat",
            "mensagensnovas", "mensagensouvidas", "habmultcham", "intmultchamada", "cha1multchamada", "cha2multchamada", "multchamtg",
            "senharamal", "smsramal", "acessocorreio", "dsvextdeint", "dsvextdeext", "correioporemail", "email", "flash", "progcadeado" };

        static readonly string[] Writable = { "naoperturbe", "cadeado", "dsvextdeint", "dsvextdeext", "maildvsmp", "maildvocp", "maildvnat",
            "sigame", "desvioocupado", "desvionaoatende", "desvioentrante", "tpdesvionatd", "multchamtg", "intmultchamada", "cha1multchamada", "cha2multchamada" };

        readonly PabxData data;
        readonly List<TcpClient> clients = new List<TcpClient>();
        TcpListener listener;

        public int Port { get; private set; }

        public IctiServer(PabxData data)
        {
            this.data = data;
        }

        public void Start(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Stop();
            lock (clients)
                foreach (var c in clients)
                    c.Close();
        }

        void Accept()
        {
            try
            {
                while (true)
                {
                    var client = listener.AcceptTcpClient();
                    lock (clients)
                        clients.Add(client);
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        void Serve(TcpClient client)
        {
            try
            {
                var stream = client.GetStream();
                byte[] frame;
                while ((frame = ReadFrame(stream)) != null)
                {
                    List<byte[]> replies;
                    lock (data)
                        replies = Handle(frame).ToList();
                    foreach (var r in replies)
                        stream.Write(r, 0, r.Length);
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            catch (InvalidOperationException) { }
            lock (clients)
                clients.Remove(client);
            client.Close();
        }

        // Sync byte, two bytes with the length of what follows, then group, ioctl, address, words, data.
        static byte[] ReadFrame(Stream s)
        {
            int b;
            while ((b = s.ReadByte()) != Sync)
                if (b < 0)
                    return null;
            var f = new byte[3];
            s.ReadExactly(f, 1, 2);
            Array.Resize(ref f, 3 + U16(f, 1));
            s.ReadExactly(f, 3, f.Length - 3);
            f[0] = Sync;
            return f;
        }

        IEnumerable<byte[]> Handle(byte[] f)
        {
            int ioctl = U16(f, 5), addr = U16(f, 7);
            Extension e = data.At(addr);
            switch (ioctl)
            {
                case 3: // login: "application,code" in UTF-16
                    string app = Encoding.Unicode.GetString(f, 11, Math.Min(U16(f, 9) * 2, f.Length - 11)).Split(',')[0];
                    yield return Reply(3, addr, new byte[0], app == Application ? 1 : 2);
                    break;
                case 168: // DNS index and type code by extension number
                    {
                        var x = data.Find(Text(f, 13, 10));
                        var d = new byte[34];
                        if (x != null)
                        {
                            Put16(d, 0, data.IndexOf(x));
                            Put16(d, 4, x.Type);
                            Encoding.ASCII.GetBytes(x.User ?? "").Take(16).ToArray().CopyTo(d, 6);
                            Encoding.ASCII.GetBytes(x.Number).Take(10).ToArray().CopyTo(d, 22);
                        }
                        yield return Reply(169, 2, d);
                        break;
                    }
                case 166: // programming: read (4 data bytes) or write (XML)
                    if (e == null)
                        yield break;
                    if (f.Length > 15)
                        Write(e, XElement.Parse(Text(f, 15, U16(f, 13))));
                    yield return Reply(166, addr, Data(addr, Xml("atriacallazo", RamalFields.Select(n => new XElement(n, Value(e, n)))), 4));
                    break;
                case 172: // category
                    e = data.At(U16(f, 11));
                    if (e != null)
                        yield return Reply(172, addr, Data(0, Xml("categoriaramal", e.Category.Select(kv => new XElement(kv.Key, kv.Value))), 4));
                    break;
                case 173: // history
                    e = data.At(U16(f, 11));
                    if (e != null)
                        yield return Reply(173, addr, Data(0, Xml("historico", new[] { new XElement("numerochamadas", e.Calls.Count) }
                            .Concat(e.Calls.Select(c => new XElement("chamada", c.ToString())))), 4));
                    break;
                case 174: // directory in blocks; bytes 2-3 say whether another block follows
                    {
                        var items = data.Extensions.Where(x => x.IsExtension)
                            .Select((x, i) => new XElement("agint" + (i + 1), (string.IsNullOrEmpty(x.User) ? x.Number : x.User) + "#" + x.Number))
                            .Concat(data.Directory.Select((x, i) => new XElement("agext" + (i + 1), x.Name + "#" + x.Number))).ToList();
                        for (int b = 0; b == 0 || b * AgendaBlock < items.Count; b++)
                        {
                            var d = Data(b, Xml("enviandoagendas", items.Skip(b * AgendaBlock).Take(AgendaBlock)), 6);
                            Put16(d, 2, (b + 1) * AgendaBlock < items.Count ? 1 : 0);
                            yield return Reply(174, addr, d);
                        }
                        break;
                    }
                case 300: // provisioning commands
                    yield return data.Commands.Count == 0 ? Reply(300, 2, new byte[0], 2) : Reply(300, 2, Encoding.ASCII.GetBytes(Xml("cmds",
                        data.Commands.Select(kv => new XElement("cmd", new XElement("tpsel", kv.Key), new XElement("valor", kv.Value))))), 1);
                    break;
                case 162: // SMS: text (161 bytes), destination (25 bytes)
                    if (e == null)
                        yield break;
                    {
                        string text = Text(f, 14, 161), to = Text(f, 175, 25), answer = "OK";
                        if (!e.Has("smsramal"))
                            answer = "Sem categ SMS";
                        else if (!Digits(to))
                            answer = "Destino do SMS invalido";
                        else
                            Console.WriteLine($"SMS {e.Number} -> {to}: {text}");
                        var d = new byte[3 + answer.Length + 1];
                        Encoding.ASCII.GetBytes(answer).CopyTo(d, 3);
                        yield return Reply(162, addr, d);
                        break;
                    }
                case 175: // TI message: text (23 bytes), destination (11 bytes)
                    if (e == null)
                        yield break;
                    {
                        string text = Text(f, 15, 23, Encoding.Latin1), to = Text(f, 38, 11);
                        var x = data.Find(to);
                        int result = x == null || !x.IsExtension || x.Type == 3 ? 0
                            : x.Type == 2 ? (x.Connected ? 1 : 3)
                            : !x.Registered ? 4 : x.Busy ? 5 : 2;
                        if (result == 1 || result == 2)
                            Console.WriteLine($"Mensagem {e.Number} -> {to}: {text}");
                        var d = new byte[4];
                        Put16(d, 2, result);
                        yield return Reply(175, addr, d);
                        break;
                    }
                case 163: // click-to-call: payer (12 bytes), origin (20), destination (20)
                    {
                        string payer = Text(f, 11, 12), from = Text(f, 23, 20), to = Text(f, 43, 20);
                        int result = Dial(data.Find(payer), from, to);
                        if (result >= 5 && result <= 7)
                            Console.WriteLine($"Discagem {from} -> {to} (paga {payer})");
                        var d = new byte[56];
                        Array.Copy(f, 11, d, 0, 52);
                        Put16(d, 52, result >= 5 && result <= 7 ? 1 : 0);
                        Put16(d, 54, result);
                        yield return Reply(163, addr, d);
                        break;
                    }
                case 176: // user name change
                    {
                        e = data.At(U16(f, 11));
                        string name = Text(f, 15, 18);
                        bool ok = e != null && name.Length <= 16 && Regex.IsMatch(name, @"^[a-zA-Z0-9\*\#]+$");
                        if (ok)
                            e.User = name;
                        var d = new byte[4 + name.Length + 1];
                        Put16(d, 2, ok ? 1 : 0);
                        Encoding.ASCII.GetBytes(name).CopyTo(d, 4);
                        yield return Reply(176, addr, d);
                        break;
                    }
                case 178: // external actuation: type (1 door opener, 2 actuator) and number
                    if (e == null)
                        yield break;
                    {
                        int kind = U16(f, 13), n = U16(f, 17);
                        string key = (kind == 1 ? "porteiro" : "atuacao") + n;
                        int result = kind != 1 && kind != 2 ? 1
                            : n < 1 || n > (kind == 1 ? 8 : 4) ? 3
                            : !e.May(key) ? 2 : 4;
                        if (result == 4)
                            Console.WriteLine($"Acionamento {key} por {e.Number}");
                        var d = new byte[6];
                        Put16(d, 4, result);
                        yield return Reply(178, addr, d);
                        break;
                    }
                default:
                    Console.WriteLine("ICTI: ioctl desconhecido " + ioctl);
                    break;
            }
        }

        static string Value(Extension e, string field)
        {
            switch (field)
            {
                case "nomeramal": return e.Number;
                case "nomeusuario": return e.User ?? "";
                case "tiporamal": return e.TypeName;
                case "senharamal": return string.IsNullOrEmpty(e.Password) ? "vazia" : e.Password;
                case "mensagensnovas": return e.NewMessages.ToString();
                case "mensagensouvidas": return e.OldMessages.ToString();
            }
            return e.Programming.GetValueOrDefault(field, field == "tpdesvionatd" ? "0" : "");
        }

        // A change the extension may not make keeps the old value.
        void Write(Extension e, XElement x)
        {
            foreach (var n in Writable)
            {
                string v = ((string)x.Element(n))?.Trim();
                if (v != null && MayChange(e, n, v))
                    e.Programming[n] = v;
            }
        }

        bool MayChange(Extension e, string field, string v)
        {
            switch (field)
            {
                case "cadeado":
                    return e.Has("progcadeado");
                case "maildvsmp":
                case "maildvocp":
                case "maildvnat":
                    return e.Has("acessocorreio");
                case "tpdesvionatd":
                    return int.TryParse(v, out int s) && s >= 5 && s <= 80;
                case "multchamtg":
                    return e.Has("habmultcham");
                case "intmultchamada":
                    return e.Has("habmultcham") && (v == "" || data.Find(v)?.IsExtension == true);
                case "cha1multchamada":
                case "cha2multchamada":
                    return e.Has("habmultcham") && (v == "" || Digits(v));
                case "sigame":
                case "desvioocupado":
                case "desvionaoatende":
                case "desvioentrante":
                    return v == "" || data.Find(v)?.IsExtension == true;
            }
            return true;
        }

        // The codes DialingService reads: 0-3 invalid fields, 4 a port that is not an extension, 5 internal,
        // 6 one external number, 7 two, 8 the payer's category forbids an external number, 9 same numbers.
        int Dial(Extension payer, string from, string to)
        {
            if (payer == null || !payer.IsExtension)
                return 1;
            if (!Digits(from) || !Digits(to))
                return !Digits(from) && !Digits(to) ? 0 : !Digits(from) ? 2 : 3;
            if (from == to)
                return 9;
            var ends = new[] { from, to };
            if (ends.Any(n => data.Find(n) != null && !data.Find(n).IsExtension))
                return 4;
            var external = ends.Where(n => data.Find(n) == null).ToList();
            if (external.Any(n => !payer.May(Class(n))))
                return 8;
            return 5 + external.Count;
        }

        // The category flag an external number needs.
        static string Class(string n) =>
            n.StartsWith("00") ? "fazddi" : n.StartsWith("0") ? "fazddd" : n.Length <= 4 ? "fazespecial"
            : n.Length == 9 && n[0] == '9' ? "fazcelular" : "fazlocal";

        static bool Digits(string s) => s.Length > 0 && s.All(char.IsDigit);

        static string Xml(string root, IEnumerable<XElement> items) => new XElement(root, items).ToString(SaveOptions.DisableFormatting);

        // The reply's data: a word, the text's length at 'at' - 2, the text at 'at' and a zero.
        static byte[] Data(int first, string text, int at)
        {
            var x = Encoding.ASCII.GetBytes(text);
            var d = new byte[at + x.Length + 1];
            Put16(d, 0, first);
            Put16(d, at - 2, x.Length);
            x.CopyTo(d, at);
            return d;
        }

        // Sync, length, group, ioctl (0x8000 when a status follows), [status], origin, data words, data.
        static byte[] Reply(int ioctl, int origin, byte[] data, int status = 0)
        {
            var f = new List<byte> { Sync, 0, 0, Group, 0, (byte)ioctl, (byte)(ioctl >> 8 | (status != 0 ? 0x80 : 0)) };
            if (status != 0)
                f.AddRange(new[] { (byte)status, (byte)(status >> 8) });
            int words = (data.Length + 1) / 2;
            f.AddRange(new[] { (byte)origin, (byte)(origin >> 8), (byte)words, (byte)(words >> 8) });
            f.AddRange(data);
            if (data.Length % 2 != 0)
                f.Add(0);
            f[1] = (byte)(f.Count - 3);
            f[2] = (byte)((f.Count - 3) >> 8);
            return f.ToArray();
        }

        static int U16(byte[] b, int at) => at + 1 < b.Length ? b[at] | b[at + 1] << 8 : 0;

        static void Put16(byte[] b, int at, int v)
        {
            b[at] = (byte)v;
            b[at + 1] = (byte)(v >> 8);
        }

        // Text up to its first zero, at most max bytes.
        static string Text(byte[] f, int at, int max, Encoding enc = null)
        {
            int end = at;
            while (end < f.Length && end < at + max && f[end] != 0)
                end++;
            return end > at ? (enc ?? Encoding.ASCII).GetString(f, at, end - at) : "";
        }
    }
}

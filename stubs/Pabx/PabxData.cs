// The PBX replacement: the exchange's data (extensions, external directory, provisioning commands),
// read from pabx.json; changes live in memory for the run.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json;

namespace Pabx
{
    public class PabxData
    {
        public List<Extension> Extensions { get; set; } = new List<Extension>();
        public List<DirectoryEntry> Directory { get; set; } = new List<DirectoryEntry>();
        public Dictionary<string, string> Commands { get; set; } = new Dictionary<string, string>();
        // The SIP Server header.
        public string Server { get; set; }
        // Run time only (fields are not read from the file): the SIP subscriptions.
        public List<Subscription> Subscriptions = new List<Subscription>();

        public static PabxData Load(string path)
        {
            var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true, ReadCommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };
            return JsonSerializer.Deserialize<PabxData>(File.ReadAllText(path), options);
        }

        public Extension Find(string number) => Extensions.FirstOrDefault(e => e.Number == number);

        // The DNS index of a port is its place in the list, from 1.
        public int IndexOf(Extension e) => Extensions.IndexOf(e) + 1;

        public Extension At(int index) => index >= 1 && index <= Extensions.Count ? Extensions[index - 1] : null;
    }

    public class Extension
    {
        public string Number { get; set; }
        public string User { get; set; }
        // 2 digital, 3 analog, 45 IP; any other code is a port that is not an extension.
        public int Type { get; set; }
        public string Password { get; set; }
        public string SipPassword { get; set; }
        public bool Connected { get; set; }
        public bool Registered { get; set; }
        public bool Busy { get; set; }
        public int NewMessages { get; set; }
        public int OldMessages { get; set; }
        public Dictionary<string, string> Programming { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, string> Category { get; set; } = new Dictionary<string, string>();
        public List<Call> Calls { get; set; } = new List<Call>();
        // Run time only: the registered phone's Contact and when its registration expires.
        public string ContactUri;
        public IPEndPoint Contact;
        public DateTime Expiry;

        public bool IsExtension => Type == 2 || Type == 3 || Type == 45;

        public string TypeName => Type == 2 ? "Digital" : Type == 3 ? "Analogico" : Type == 45 ? "IP" : "Porta";

        public bool Has(string flag) => Programming.GetValueOrDefault(flag) == "sim";

        public bool May(string flag) => Category.GetValueOrDefault(flag) == "sim";
    }

    // A SIP subscription to an extension's dialog state or message summary; Local and Remote are the
    // server's From (with its tag) and To in the NOTIFYs.
    public class Subscription
    {
        public string Event, Uri, CallId, Local, Remote, ContactUri;
        public IPEndPoint Contact;
        public Extension Extension;
        public DateTime Expiry;
        public int CSeq;
    }

    public class Call
    {
        public string Date { get; set; }
        // Efetuada, Recebida or Perdida
        public string Kind { get; set; }
        public string Number { get; set; }
        public int Seconds { get; set; }

        public override string ToString() => $"{Date} {Kind} {Number} {Seconds / 60:00}:{Seconds % 60:00}";
    }

    public class DirectoryEntry
    {
        public string Name { get; set; }
        public string Number { get; set; }
    }
}

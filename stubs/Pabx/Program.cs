// The PBX replacement: a console program on 127.0.0.1 standing in for the exchange the app talks to.
// It serves the data file's exchange over ICTI (TCP) and SIP (UDP); the console takes commands on stdin.
using System;
using System.IO;
using System.Threading;

namespace Pabx
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string file = Path.Combine(AppContext.BaseDirectory, "pabx.json");
            int icti = 51001, sip = 5060;
            for (int i = 0; i < args.Length; i += 2)
            {
                string value = i + 1 < args.Length ? args[i + 1] : null;
                if (args[i] == "--data" && value != null)
                    file = value;
                else if (args[i] == "--icti" && int.TryParse(value, out int p))
                    icti = p;
                else if (args[i] == "--sip" && int.TryParse(value, out int q))
                    sip = q;
                else
                {
                    Console.Error.WriteLine("uso: Pabx [--data ARQUIVO] [--icti PORTA] [--sip PORTA]");
                    Environment.Exit(2);
                }
            }

            var data = PabxData.Load(file);
            var server = new IctiServer(data);
            server.Start(icti);
            var phones = new SipServer(data);
            phones.Start(sip);
            Console.WriteLine($"PABX: {data.Extensions.Count} portas de {file}; ICTI em 127.0.0.1:{server.Port}; SIP em 127.0.0.1:{phones.Port}");

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (w.Length == 0)
                    continue;
                lock (data)
                {
                    var x = w.Length > 1 ? data.Find(w[1]) : null;
                    string[] counts = w.Length > 2 ? w[2].Split('/') : null;
                    switch (w[0])
                    {
                        case "status":
                            foreach (var e in data.Extensions)
                                Console.WriteLine($"{e.Number} {e.User} {e.TypeName}" + (e.Type == 2 ? (e.Connected ? " conectado" : " desconectado")
                                    : e.Type == 45 ? (e.Registered ? " registrado" + (e.Contact != null ? $" em {e.Contact}" : "") : " nao registrado")
                                    + (e.Busy ? " ocupado" : " livre") + $" correio {e.NewMessages}/{e.OldMessages}" : ""));
                            break;
                        case "busy":
                        case "free":
                            if (x == null)
                                goto default;
                            phones.SetBusy(x, w[0] == "busy");
                            break;
                        case "mwi":
                            if (x == null || counts?.Length != 2 || !int.TryParse(counts[0], out int fresh) || !int.TryParse(counts[1], out int old))
                                goto default;
                            phones.SetMessages(x, fresh, old);
                            break;
                        case "answer":
                        case "reject":
                        case "hangup":
                        case "call":
                            if (x == null || !(w[0] == "answer" ? phones.Answer(x) : w[0] == "hangup" ? phones.Hangup(x)
                                : w[0] == "call" ? w.Length > 2 && phones.Call(x, w[2]) : phones.Reject(x, w.Length > 2 && int.TryParse(w[2], out int code) ? code : 486)))
                                Console.WriteLine(line + ": nada a fazer (ramal sem chamada no console, ou com telefone registrado)");
                            break;
                        case "provision":
                            Console.WriteLine($"provisionamento enviado a {phones.Provision()} telefones");
                            break;
                        case "quit":
                            server.Stop();
                            phones.Stop();
                            return;
                        default:
                            Console.WriteLine("comandos: status, busy RAMAL, free RAMAL, answer RAMAL, reject RAMAL [CODIGO], hangup RAMAL, call RAMAL DESTINO, mwi RAMAL NOVAS/OUVIDAS, provision, quit");
                            break;
                    }
                }
            }
            // stdin closed (started in the background): keep serving.
            Thread.Sleep(Timeout.Infinite);
        }
    }
}

/*
 * Runs the singleton PABXCommunicationManager against an in-process IctiServer that loads its
 * exchange from a JSON file written to the temp folder and listens on a loopback port the system
 * picks. Each test first calls Use to point the manager at that port with an extension and its
 * password. It then runs one asynchronous manager job through Run, which blocks until the job
 * calls its success or failure callback. Finally it checks the state the manager kept (Agenda,
 * History, Ramal, CategoryRamal, Message). Manager state and server data carry over from test to
 * test, which is why the tests run in one collection and never in parallel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Pabx;
using Tallelio.Shared;
using Xunit;

namespace Tests
{
    /// <summary>
    /// All classes in the "Pabx" collection share one PabxFixture instance, so a single server
    /// serves every test. Parallelization is off because the tests also share the manager
    /// singleton, and two Setup calls racing would point each other's jobs at the wrong extension.
    /// </summary>
    [CollectionDefinition("Pabx", DisableParallelization = true)]
    public class PabxCollection : ICollectionFixture<PabxFixture> { }

    // The PBX replacement in-process on a free loopback port, with its own small exchange.
    public class PabxFixture : IDisposable
    {
        /// <summary>
        /// The exchange the tests are written against. 2001 has SMS, padlock programming and two
        /// calls; 2002 has no SMS or padlock programming and porteiro1 "nao"; 2003 is neither
        /// registered nor connected. The directory has seven external entries, and two command
        /// codes are mapped.
        /// </summary>
        const string Json = """
        {
          "extensions": [
            { "number": "2001", "user": "Ana", "type": 45, "password": "1234", "registered": true,
              "programming": { "smsramal": "sim", "progcadeado": "sim", "acessocorreio": "sim", "habmultcham": "sim", "tpdesvionatd": "20" },
              "category": { "nomedoturno": "Diurno", "porteiro1": "sim", "fazlocal": "sim", "fazcelular": "sim" },
              "calls": [ { "date": "02/05/2024 09:12", "kind": "Efetuada", "number": "2002", "seconds": 95 },
                         { "date": "02/05/2024 10:40", "kind": "Recebida", "number": "33221100", "seconds": 310 } ] },
            { "number": "2002", "user": "Bruno", "type": 2, "password": "4321", "connected": true,
              "programming": { "cadeado": "nao", "naoperturbe": "nao", "tpdesvionatd": "15" },
              "category": { "nomedoturno": "Noturno", "porteiro1": "nao", "fazlocal": "sim" } },
            { "number": "2003", "user": "Carla", "type": 45, "password": "1111" }
          ],
          "directory": [ { "name": "A", "number": "33440001" }, { "name": "B", "number": "33440002" }, { "name": "C", "number": "33440003" },
            { "name": "D", "number": "33440004" }, { "name": "E", "number": "33440005" }, { "name": "F", "number": "33440006" },
            { "name": "G", "number": "33440007" } ],
          "commands": { "13": "#700", "39": "*39" }
        }
        """;

        public IctiServer Server;

        public PabxFixture()
        {
            // A GUID in the file name keeps concurrent test runs from overwriting each other's
            // exchange file.
            string file = Path.Combine(Path.GetTempPath(), "pabx-" + Guid.NewGuid().ToString("N") + ".json");
            File.WriteAllText(file, Json);
            Server = new IctiServer(PabxData.Load(file));
            // Port 0 lets the system choose a free port; the tests read the chosen one back from
            // Server.Port.
            Server.Start(0);
        }

        /// <summary>
        /// Runs once, after the last test of the collection.
        /// </summary>
        public void Dispose() => Server.Stop();
    }

    [Collection("Pabx")]
    public class PabxTests
    {
        /// <summary>
        /// The same instance is used everywhere, so Ramal and Message left by one test are still
        /// present in the next until a new job overwrites them.
        /// </summary>
        static PABXCommunicationManager M => PABXCommunicationManager.Instance;
        readonly int port;

        public PabxTests(PabxFixture fixture)
        {
            port = fixture.Server.Port;
        }

        void Use(string ramal, string senha) => Use(ramal, senha, port);

        /// <summary>
        /// Fills both the address pair and the NAT pair with the same loopback endpoint;
        /// NoExchangeListening calls this overload directly to aim at a port with no listener.
        /// </summary>
        static void Use(string ramal, string senha, int p) => M.Setup("127.0.0.1", "127.0.0.1", p, p, ramal, senha);

        // Runs a manager job and tells whether it ended in its success callback.
        static bool Run(Action<Action, Action> job)
        {
            bool ok = false;
            var done = new ManualResetEventSlim();
            // Both callbacks release the wait, but only the success one sets ok. ok is assigned
            // before Set, so it is visible once Wait returns.
            job(() => { ok = true; done.Set(); }, () => done.Set());
            // The 20-second bound turns a job that never calls back into a failed test instead of
            // a hang.
            Assert.True(done.Wait(20000), "o trabalho não terminou");
            return ok;
        }

        [Fact]
        public void DirectoryArrivesInBlocks()
        {
            Use("2001", "1234");
            Assert.True(Run(M.GetAgenda));
            // 10 is the three extensions plus the seven directory entries. In this list NameRamal
            // holds the number and UsernameRamal the name.
            Assert.Equal(10, M.Agenda.Count);
            Assert.Contains(M.Agenda, a => a.NameRamal == "2002" && a.UsernameRamal == "Bruno" && a.InternalRamal);
            Assert.Contains(M.Agenda, a => a.NameRamal == "33440007" && a.UsernameRamal == "G" && !a.InternalRamal);
        }

        [Fact]
        public void HistoryListsTheExtensionsCalls()
        {
            Use("2001", "1234");
            Assert.True(Run(M.GetHistory));
            // Each line is date, kind, number and the duration as mm:ss: 95 s gives 01:35 and 310
            // s gives 05:10.
            Assert.Equal(new[] { "02/05/2024 09:12 Efetuada 2002 01:35", "02/05/2024 10:40 Recebida 33221100 05:10" }, M.History);
        }

        [Fact]
        public void CategoryAndProgrammingAreRead()
        {
            Use("2002", "4321");
            // One job fills both CategoryRamal and the programming in Ramal; tpdesvionatd arrives
            // as the text "15" and is read as the integer 15.
            Assert.True(Run(M.GetCategoryRamal));
            Assert.Equal("Noturno", M.CategoryRamal.nomedoturno);
            Assert.Equal("nao", M.CategoryRamal.porteiro1);
            Assert.Equal("Bruno", M.Ramal.nomeusuario);
            Assert.Equal(15, M.Ramal.tpdesvionatd);
        }

        [Fact]
        public void ProvisioningGivesTheCommands()
        {
            Use("2001", "1234");
            Dictionary<string, string> commands = null;
            // GetProvisionsRamal reports its result through a callback that takes the dictionary,
            // so the lambda stores it and then calls Run's success action itself.
            Assert.True(Run((s, f) => M.GetProvisionsRamal(r => { commands = r; s(); }, f)));
            Assert.Equal("*39", commands["39"]);
            Assert.Equal("#700", commands["13"]);
        }

        [Fact]
        public void ProgrammingKeepsWhatTheExtensionMayNotChange()
        {
            Use("2002", "4321");
            Assert.True(Run(M.GetCategoryRamal));
            M.Ramal.naoperturbe = XmlConsts.XML_SIM;
            M.Ramal.cadeado = XmlConsts.XML_SIM; // 2002 has no progcadeado
            // The exchange keeps the naoperturbe change but sets cadeado back to "nao", because
            // only extensions with progcadeado may change it.
            Assert.True(Run(M.SendProgRamal));
            Assert.Equal("sim", M.Ramal.naoperturbe);
            Assert.Equal("nao", M.Ramal.cadeado);

            // A fresh Setup and read shows the change was stored by the server and not only held
            // in the local Ramal. It stays stored for the tests that run later.
            Use("2002", "4321");
            Assert.True(Run(M.GetCategoryRamal));
            Assert.Equal("sim", M.Ramal.naoperturbe);
        }

        [Fact]
        public void UserNameIsChanged()
        {
            // The rename persists in the shared server, so it is done on 2003, whose user name no
            // other test reads.
            Use("2003", "1111");
            Assert.True(Run((s, f) => M.ChangeUserName(s, f, "Carla2")));
            Assert.Equal("Carla2", M.Ramal.nomeusuario);
            Assert.Equal("Nome do usuário alterado com sucesso.", M.Message);
        }

        [Fact]
        public void SmsIsSent()
        {
            Use("2001", "1234");
            Assert.True(Run((s, f) => M.SendSMS(s, f, "Ola", "11987654321")));
            Assert.Equal("SMS enviado com sucesso", M.Message);
        }

        [Fact]
        public void SmsNeedsThePermission()
        {
            Use("2002", "4321");
            // 2002's programming has no smsramal, unlike 2001's, and the exchange refuses it with
            // the message below.
            Assert.False(Run((s, f) => M.SendSMS(s, f, "Ola", "11987654321")));
            Assert.Equal("Ramal 2002 não tem categoria para enviar SMS", M.Message);
        }

        [Fact]
        public void MessageReachesAConnectedDigitalExtension()
        {
            Use("2001", "1234");
            Assert.True(Run((s, f) => M.SendTIMessage(s, f, "Reuniao", "2002")));
            Assert.Equal("Mensagem enviada com sucesso", M.Message);
        }

        [Fact]
        public void MessageIsRefusedForAnUnregisteredIpExtension()
        {
            Use("2001", "1234");
            // 2003 is neither registered nor connected, while 2002 above is connected.
            Assert.False(Run((s, f) => M.SendTIMessage(s, f, "Reuniao", "2003")));
            Assert.Equal("ERRO: Ramal IP 2003 não registrado", M.Message);
        }

        [Fact]
        public void ClickToCallDialsInternally()
        {
            Use("2001", "1234");
            Assert.True(Run((s, f) => M.Dial(s, f, "2001", "2002")));
            Assert.Equal("Realizada discagem interna.", M.Message);
        }

        [Fact]
        public void ClickToCallNeedsACategoryForTheNumber()
        {
            Use("2002", "4321");
            // 2002's category lacks the fazcelular flag that 2001 has, and the exchange refuses
            // this dial.
            Assert.False(Run((s, f) => M.Dial(s, f, "2002", "987654321")));
            Assert.Equal("ERRO: Ramal 2002 sem categoria para discar.", M.Message);
        }

        [Fact]
        public void ExternalActuationIsExecuted()
        {
            Use("2001", "1234");
            // 2001's category has porteiro1 "sim". The expected message is framed by newlines
            // exactly as the exchange sends it.
            Assert.True(Run((s, f) => M.ExternalActuation(s, f, "Porteiro", 1)));
            Assert.Equal("\nComando de acionamento externo executado.\n", M.Message);
        }

        [Fact]
        public void ExternalActuationNeedsTheCategory()
        {
            Use("2002", "4321");
            Assert.False(Run((s, f) => M.ExternalActuation(s, f, "Porteiro", 1)));
            Assert.Equal("\nRamal não tem categoria para acionamento externo.\n", M.Message);
        }

        [Fact]
        public void WrongProgrammingPasswordIsRefused()
        {
            // 2001 exists, but the password does not match the one in the JSON.
            Use("2001", "9999");
            Assert.False(Run(M.GetHistory));
            Assert.Equal("Senha incorreta", M.Message);
        }

        [Fact]
        public void NoExchangeListening()
        {
            // Binding to port 0 and stopping at once yields a port that was just free and now has
            // no listener, so the connection is refused.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int free = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            Use("2001", "1234", free);
            Assert.False(Run(M.GetHistory));
            Assert.Equal("Sem conexão com a central", M.Message);
        }

        [Fact]
        public void ExtensionUnknownToTheExchange()
        {
            // 2999 is absent from the JSON extensions.
            Use("2999", "1234");
            Assert.False(Run(M.GetHistory));
            Assert.Equal(PABXMessages.DNSRamalError, M.Message);
        }

        [Fact]
        public void ANewConnectionIsServedAfterADrop()
        {
            Use("2001", "1234");
            Assert.True(Run(M.GetHistory));
            // Simulates a dropped link; the second job only succeeds if the manager opens a new
            // connection.
            M.OnSocketDisconnected();
            Assert.True(Run(M.GetHistory));
        }
    }
}

/*
 * Checks shared rules without a server: the settings validator's limits and the manager's Setup
 * refusal, frame reception when another frame is split across sends, the username validator, and
 * XML parsing into the manager's Ramal and CategoryRamal. It also covers contact equality and the
 * programming-password messages. Several of these write into the PABXCommunicationManager
 * singleton, so the assembly-wide attribute turns off parallel tests in every test class of this
 * assembly.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Tallelio.Shared;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tallelio.Tests
{
    public class SharedRulesTests
    {
        [Fact]
        public void SettingsValidatorChecksHostPortPasswordAndExtension()
        {
            // Host names may not contain spaces, and an empty host name is refused.
            Assert.True(PABXSettingsValidator.ValidateDomain("192.168.0.10"));
            Assert.True(PABXSettingsValidator.ValidateDomain("pabx.example.com"));
            Assert.False(PABXSettingsValidator.ValidateDomain("bad host"));
            Assert.False(PABXSettingsValidator.IsValidHostname(""));

            // The cases bound the port to 1..65535 and refuse non-numeric text.
            Assert.True(PABXSettingsValidator.ValidatePort("5060"));
            Assert.False(PABXSettingsValidator.ValidatePort("0"));
            Assert.False(PABXSettingsValidator.ValidatePort("65536"));
            Assert.False(PABXSettingsValidator.ValidatePort("abc"));

            // Leading zeros are allowed, but an all-zero password, nine digits or a negative value
            // are refused.
            Assert.True(PABXSettingsValidator.ValidatePassword("0012"));
            Assert.False(PABXSettingsValidator.ValidatePassword("0000"));
            Assert.False(PABXSettingsValidator.ValidatePassword("123456789"));
            Assert.False(PABXSettingsValidator.ValidatePassword("-5"));

            // Extensions accept ten characters but not eleven, and whitespace alone is refused.
            Assert.True(PABXSettingsValidator.ValidateRamal("1234567890"));
            Assert.False(PABXSettingsValidator.ValidateRamal("12345678901"));
            Assert.False(PABXSettingsValidator.ValidateRamal(" "));

            // the manager refuses what the validator refuses, the NAT pair only when one is given
            var manager = PABXCommunicationManager.Instance;
            // Port 70000 is out of range, so Setup marks the settings incorrect.
            manager.Setup("127.0.0.1", "", 70000, 0, "2001", "1234");
            Assert.False(manager.SetupCorrect);
            // A NAT host that is given must itself pass the validator.
            manager.Setup("127.0.0.1", "bad host", 51001, 51001, "2001", "1234");
            Assert.False(manager.SetupCorrect);
            // An empty NAT host with port 0 means no NAT pair, and the settings are accepted.
            manager.Setup("127.0.0.1", "", 51001, 0, "2001", "1234");
            Assert.True(manager.SetupCorrect);
        }

        [Fact]
        public void AnotherFrameIsSkippedWholeWhenItsDataArrivesInPieces()
        {
            // Builds a connected socket pair on loopback: client plays the app side and pbx the
            // exchange. The listener is stopped once the one connection is accepted.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            using var client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            client.Connect((IPEndPoint)listener.LocalEndpoint);
            using var pbx = listener.AcceptSocket();
            listener.Stop();

            // a frame of another group, 8 data bytes: one now, the rest (a sync byte and a login header among them) later
            pbx.Send(new byte[] { 0x55, 12, 0, 1, 0, 0, 0, 0 });
            // The 300 ms pause makes the first send arrive by itself, so the receiver must wait
            // for the rest of the skipped frame. Only then may it read the bytes that follow as
            // the login answer.
            var later = new System.Threading.Thread(() =>
            {
                System.Threading.Thread.Sleep(300);
                pbx.Send(new byte[] { 0x55, 10, 0, 6, 0, 3, 0 });
                // the login answer: status OK, origin 2, no data
                pbx.Send(new byte[] { 0x55, 10, 0, 6, 0, 3, 0x80, 1, 0, 2, 0, 0, 0 });
            });
            later.Start();
            // Reads until a frame of the requested group arrives or the 3000 timeout passes,
            // returning the frame's origin and status through the out parameters.
            PABXCommunicationManager.Instance.ReceberIoctrl(client, RxTxConsts.OO_IOCTR_GET, 3000, out int origem, out int status);
            // Join ensures both later sends finished before the result is checked.
            later.Join();
            Assert.Equal((2, RxTxConsts.IOCTR_RESP_OK), (origem, status));
        }

        [Fact]
        public void UsernameValidatorAcceptsLettersDigitsStarAndHash()
        {
            // Letters, digits, * and # pass. Accented letters, spaces and the empty string are
            // refused; 16 characters pass and 17 do not.
            Assert.True(UsernameValidator.ValidateUsername("Joao*201#"));
            Assert.False(UsernameValidator.ValidateUsername("João"));
            Assert.False(UsernameValidator.ValidateUsername("joao silva"));
            Assert.False(UsernameValidator.ValidateUsername(""));
            Assert.True(UsernameValidator.ValidateUsername("AnaMariaSouza201"));
            Assert.False(UsernameValidator.ValidateUsername("AnaMariaSouza2001"));
        }

        [Fact]
        public void AgendaIsReadFromOneOrTwoDocuments()
        {
            // agint entries come out internal and agext entries external. The part before '#'
            // becomes UsernameRamal and the part after it NameRamal, and a trailing NUL is
            // tolerated.
            var one = XmlParser.ParseAgendaXML("<enviandoagendas><agint1>201#Ana</agint1><agext1>33334444#Loja</agext1></enviandoagendas>\0");
            Assert.Equal(new[] { "Ana", "Loja" }, one.Select(a => a.NameRamal));
            Assert.Equal(new[] { "201", "33334444" }, one.Select(a => a.UsernameRamal));
            Assert.Equal(new[] { true, false }, one.Select(a => a.InternalRamal));

            // Two documents joined by a newline are both read, and vagd entries are parsed too.
            var two = XmlParser.ParseAgendaXML("<enviandoagendas><agint1>201#Ana</agint1></enviandoagendas>"
                + "\n<enviandoagendas><vagd1>99998888#Diretoria</vagd1></enviandoagendas>");
            Assert.Equal(new[] { "Ana", "Diretoria" }, two.Select(a => a.NameRamal));
            Assert.Equal("99998888", two[1].UsernameRamal);
        }

        [Fact]
        public void ProgrammingIsReadWithMailAndPadAndBuiltBack()
        {
            // The parser returns nothing; it writes into the manager's Ramal. It tolerates
            // trailing text after the closing tag, leaves absent fields such as desvioocupado as
            // "", and reads tpdesvionatd as an integer.
            XmlParser.ParseProgRamalXML("<atriacallazo><nomeramal>201</nomeramal><nomeusuario>ana</nomeusuario>"
                + "<sigame>202</sigame><tpdesvionatd>20</tpdesvionatd><email>ana@pabx.com</email>"
                + "<senharamal>1234</senharamal></atriacallazo>0");
            Ramal ramal = PABXCommunicationManager.Instance.Ramal;
            Assert.Equal("201", ramal.nomeramal);
            Assert.Equal("ana@pabx.com", ramal.email);
            Assert.Equal(20, ramal.tpdesvionatd);
            Assert.Equal("", ramal.desvioocupado);

            ramal.sigame = "203";
            // Builds the outgoing XML from the current Ramal. It contains text before the
            // atriacallazo element, so only the part from that tag on is fed back to the parser to
            // prove the round trip.
            string xml = XmlParser.CreateSendProgRamalXML();
            XmlParser.ParseProgRamalXML(xml.Substring(xml.IndexOf("<atriacallazo")));
            Assert.Equal("203", PABXCommunicationManager.Instance.Ramal.sigame);
            Assert.Equal("ana@pabx.com", PABXCommunicationManager.Instance.Ramal.email);
        }

        [Fact]
        public void CategoryAndProvisioningAreRead()
        {
            // Like the programming parser, this fills the manager's CategoryRamal in place.
            XmlParser.ParseCategoryRamalXML("<categoriaramal><nomedoturno>Dia</nomedoturno><porteiro1>sim</porteiro1>"
                + "<atuacao2>nao</atuacao2></categoriaramal>0");
            Assert.Equal("Dia", PABXCommunicationManager.Instance.CategoryRamal.nomedoturno);
            Assert.Equal("sim", PABXCommunicationManager.Instance.CategoryRamal.porteiro1);
            Assert.Equal("nao", PABXCommunicationManager.Instance.CategoryRamal.atuacao2);

            // Each cmd becomes one entry keyed by its tpsel with its valor as value.
            var cmds = XmlParser.ParseProvisioningXML("<cmds><cmd><tpsel>cadeado</tpsel><valor>*21</valor></cmd>"
                + "<cmd><tpsel>siga</tpsel><valor>*22</valor></cmd></cmds>0");
            Assert.Equal("*21", cmds["cadeado"]);
            Assert.Equal("*22", cmds["siga"]);
        }

        [Fact]
        public void ContactsAreEqualByNameAndFirstNumber()
        {
            var a = new ContactShared { Name = "Ana", Numbers = { "201", "9999" } };
            var b = new ContactShared { Name = "Ana", Numbers = { "201", "8888" } };
            // A differing second number does not matter, and equal contacts also hash equal.
            Assert.Equal(a, b);
            Assert.Equal(a.GetHashCode(), b.GetHashCode());
            Assert.NotEqual(a, new ContactShared { Name = "Ana", Numbers = { "202", "9999" } });
            // Dropping the second number makes the contacts unequal, even though name and first
            // number match.
            Assert.NotEqual(a, new ContactShared { Name = "Ana", Numbers = { "201" } });
            // Two contacts with the same name and no numbers are equal.
            Assert.Equal(new ContactShared { Name = "Bia" }, new ContactShared { Name = "Bia" });
        }

        [Fact]
        public void ProgrammingPasswordIsChecked()
        {
            var manager = PABXCommunicationManager.Instance;
            // An empty stored password refuses even an empty entry.
            Assert.False(new Ramal { senharamal = "" }.ValidatePassword(""));
            // Each refusal leaves its reason in the manager's Message, which the following asserts
            // read.
            Assert.False(new Ramal { senharamal = RxTxConsts.SENHA_NAO_CFG }.ValidatePassword("vazia"));
            Assert.Equal("Senha de programação do ramal não configurada na central", manager.Message);
            Assert.False(new Ramal { senharamal = "1234" }.ValidatePassword("4321"));
            Assert.Equal("Senha incorreta", manager.Message);
            Assert.True(new Ramal { senharamal = "1234" }.ValidatePassword("1234"));
        }
    }
}

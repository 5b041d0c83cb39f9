using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Host;
using Android.Preferences;
using Pabx;
using PortSIP;
using Tallelio.Droid;
using Tallelio.Shared;
using Xunit;

namespace Tallelio.Tests
{
    // The jobs of DESIGN.md that need the SIP registration, driven through the app's screens against the exchange.
    [Collection("App")]
    public class AppRegistrationTests : AppHarness
    {
        // An outbound proxy: hands the phone's datagrams to the exchange and the answers back, keeping what the phone sent.
        sealed class Proxy : IDisposable
        {
            readonly UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            public readonly List<string> Sent = new List<string>();
            public int Port => ((IPEndPoint)udp.Client.LocalEndPoint).Port;

            public Proxy(int server)
            {
                var pbx = new IPEndPoint(IPAddress.Loopback, server);
                IPEndPoint phone = null;
                new Thread(() =>
                {
                    while (true)
                        try
                        {
                            var from = new IPEndPoint(IPAddress.Any, 0);
                            byte[] b = udp.Receive(ref from);
                            if (from.Equals(pbx))
                                udp.Send(b, b.Length, phone);
                            else
                            {
                                lock (Sent)
                                    Sent.Add(Encoding.UTF8.GetString(b));
                                phone = from;
                                udp.Send(b, b.Length, pbx);
                            }
                        }
                        catch (SocketException) { }
                        catch (ObjectDisposedException) { return; }
                }) { IsBackground = true }.Start();
            }

            public void Dispose() => udp.Dispose();
        }

        static ISharedPreferences Prefs => PreferenceManager.GetDefaultSharedPreferences(Application.Context);

        // The objects whose handlers an object's events call (for a lambda, the object whose method made it).
        static IEnumerable<object> Handlers(object o) => o.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
            .Select(f => f.GetValue(o)).OfType<Delegate>().SelectMany(d => d.GetInvocationList()).Select(d => d.Target?.GetType().GetField("<>4__this")?.GetValue(d.Target) ?? d.Target);

        [Fact]
        public void Job02_04_LoginWithTheAdvancedAccessSettings()
        {
            StartPbx();
            using var proxy = new Proxy(Sip.Port);
            Boot();
            // 4: display and auth name, domain, STUN, outbound proxy and transport for the next registration
            Do("tap tvSettings");
            foreach (string t in new[] { "tvDisplayName Ana", "tvAuthName ana2001", "tvUserDomain pabx.local", "tvStunServer stun.local", "tvOutboundServer 127.0.0.1" })
                Do("type " + t);
            Do("clear tvOutboundPort");
            Do("type tvOutboundPort " + proxy.Port);
            foreach (string v in new[] { "llEnableStun", "llEnableOutbound", "rbTcp", "btnSave" })
                Do("tap " + v);
            On("LoginLauncherActivity");
            // 2: a bad port is refused, a wrong password fails after the retry on the NAT route, the right one signs in
            Assert.Contains("TOAST Porta inválida.", Login("sip2001", 70000));
            Do("clear etPort");
            Do("type etPort 99999999999");
            Assert.Contains("TOAST Porta inválida.", Do("tap btnReg"));
            Login("errada", Sip.Port);
            See("TOAST Falha no registro", 15000);
            Assert.Null(Prefs.GetString("ip", null));
            Login("sip2001", Sip.Port);
            See("TOAST Registrado com sucesso");
            On("MainActivity");
            var auth = AuthManagerSingleton.Instance;
            Assert.Equal(("2001", "127.0.0.1", Sip.Port.ToString()), (auth.GetAuth(auth.ACCOUNT_USERNAME_KEY), auth.GetAuth(auth.ACCOUNT_IP_KEY), auth.GetAuth(auth.ACCOUNT_PORT_KEY)));
            Assert.Equal(("127.0.0.1", "2001"), (Prefs.GetString("ip", null), Prefs.GetString("ramal", null)));
            string register;
            lock (proxy.Sent)
                register = proxy.Sent.Last(m => m.StartsWith("REGISTER") && m.Contains("Authorization"));
            Assert.StartsWith("REGISTER sip:pabx.local SIP/2.0", register);
            Assert.Contains("To: <sip:2001@pabx.local>", register);
            Assert.Contains("username=\"ana2001\"", register);
            Assert.NotNull(Pbx.Find("2001").Contact);
            var engine = PortSipManager.Instance.engine;
            Assert.Equal(("Ana", "stun.local", 5060, TRANSPORT_TYPE.TRANSPORT_TCP), (engine.DisplayName, engine.StunServer, engine.StunServerPort, engine.Transport));
        }

        [Fact]
        public void Job05_06_07_12_ServiceRegistersWhenTheExchangeIsBackWithTheAccountSettingsAndAtBoot()
        {
            Pbx = PabxData.Load(Path.Combine(Root, "stubs", "Pabx", "pabx.json"));
            int port;
            using (var free = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                port = ((IPEndPoint)free.Client.LocalEndPoint).Port;
            Device.DataDir = Data;
            AuthManagerSingleton.Instance.SaveAuthAccount("127.0.0.1", port.ToString(), "2001", "sip2001");
            Boot();
            On("MainActivity");
            Assert.Contains("NOTIFICATION 1337", App.Output);
            // the open app registers, and the service it starts does not register again
            Assert.DoesNotContain("Trying to register in back service", App.Output);
            See("tvNotRegistered TextView \"Não registrado\"", 20000);
            // 6: expires, DTMF mode and flash command; 7: the ringtone from the system's picker
            Do("menu menu_settings");
            Do("clear etExpires");
            Do("type etExpires 30");
            Do("select spinner_dtmf 0");
            Do("clear etFlash");
            Do("type etFlash *9");
            Assert.Contains("INTENT android.intent.action.RINGTONE_PICKER", Do("tap configRings"));
            Assert.Contains("TOAST Toque escolhido: 7", Do("result ok android.intent.extra.ringtone.PICKED_URI=content://media/internal/audio/media/7"));
            // 12: background off (the app starts no service), start on boot on
            Do("tap configManagingApp");
            Do("tap swAllowBackground");
            Do("tap swStartOnBoot");
            Do("menu action_save");
            Do("menu menu_accept");
            On("MainActivity");
            // the open app registers again at once, and fails while the exchange is down
            See("onRegisterFailure", 30000);
            // 5: the exchange comes back; the service's next try (every 20 s) registers, with the account's expires
            (Sip = new SipServer(Pbx)).Start(port);
            See("SIP: 2001 registrado em", 25000);
            Assert.Equal(30, (int)Math.Round((Pbx.Find("2001").Expiry - DateTime.Now).TotalSeconds));
            App.Stop();
            Boot();
            On("MainActivity");
            // 12: with background off, the open app registers itself
            Until(() => App.Output.Contains("TOAST Registrado com sucesso"));
            Do("menu menu_settings");
            string s = Screen;
            foreach (string v in new[] { "etExpires EditText \"30\"", "\"RFC 2833\" selected", "etFlash EditText \"*9\"" })
                Assert.Contains(v, s);
            Assert.Equal("content://media/internal/audio/media/7", Prefs.GetString("ringOnCallIncoming", null));
            Do("up");
            Do("home");
            Assert.DoesNotContain("NOTIFICATION 1337", App.Output);
            Assert.Contains("NOTIFICATION 1337", Do("boot"));
            Assert.DoesNotContain("Trying to register in back service", App.Output);
        }

        [Fact]
        public void Job05_08_09_10_11_CodecsPreferencesAndFacilitiesReachTheEngineAtTheNextRegistration()
        {
            SignIn();
            var engine = PortSipManager.Instance.engine;
            Assert.Equal((SRTP_POLICY.SRTP_POLICY_NONE, true, true), (engine.SrtpPolicy, engine.AEC, engine.AGC));
            Do("menu menu_settings");
            // 8: G722 enabled and dragged first; 9: VP9 disabled and H264 dragged first; each saved to the engine
            Do("tap configSettingAudio");
            Do("tap draglistview#3");
            Do("drag draglistview#3 0");
            Do("menu action_save");
            Assert.Equal(new[] { AUDIOCODEC_TYPE.AUDIOCODEC_G722, AUDIOCODEC_TYPE.AUDIOCODEC_G729, AUDIOCODEC_TYPE.AUDIOCODEC_PCMA, AUDIOCODEC_TYPE.AUDIOCODEC_PCMU }, engine.AudioCodecs);
            Do("tap configSettingVideoCodecs");
            Do("tap draglistview#1");
            Do("drag draglistview#2 0");
            Do("menu action_save");
            Assert.Equal(new[] { VIDEOCODEC_TYPE.VIDEOCODEC_H264, VIDEOCODEC_TYPE.VIDEOCODEC_VP8 }, engine.VideoCodecs);
            // 10: preferences; 11: facilities (the voicemail notice off)
            string rec = Path.Combine(Data, "gravacoes");
            Do("tap configPreferences");
            foreach (string v in new[] { "swVideoWifiOnly", "swSRTP", "swAEC", "swAGC", "swAddCall" })
                Do("tap " + v);
            foreach (string t in new[] { "etPortFromRTP 12000", "etPortToRTP 14000", "etCapturePath " + rec, "etSubscribe 600" })
            {
                Do("clear " + t.Split(' ')[0]);
                Do("type " + t);
            }
            Do("menu action_save");
            Do("tap configSettingFacilities");
            foreach (string v in new[] { "swHoldCall", "swBIP", "swConference", "swTransfer", "swRetention", "swMWI" })
                Do("tap " + v);
            Do("menu action_save");
            Do("up");
            int mwi;
            lock (Pbx)
                mwi = Pbx.Subscriptions.Count(x => x.Event == "message-summary");
            Assert.Equal(1, mwi);
            // 5: a change of network registers again, reading what was saved
            Do("network mobile");
            Do("network wifi");
            See("TOAST Registrado com sucesso", 15000);
            Assert.Equal((SRTP_POLICY.SRTP_POLICY_FORCE, false, false), (engine.SrtpPolicy, engine.AEC, engine.AGC));
            Assert.Equal((12000, 13000, 13010, 14000, 600), (engine.AudioRtpPortMin, engine.AudioRtpPortMax, engine.VideoRtpPortMin, engine.VideoRtpPortMax, engine.SubscriptionTime));
            Assert.Equal(AUDIOCODEC_TYPE.AUDIOCODEC_G722, engine.AudioCodecs[0]);
            Assert.Equal(rec, PortSipManager.Instance.GetRecordPath());
            lock (Pbx)
                Assert.Equal(mwi, Pbx.Subscriptions.Count(x => x.Event == "message-summary"));
            Assert.Equal((false, true), (Prefs.GetBoolean("videoWIFIOnly", true), Prefs.GetBoolean("isDalreRa", false)));
            Assert.All(new[] { "holdCallFlag", "conferenceFlag", "transferFlag", "retentionFlag" }, k => Assert.True(Prefs.GetBoolean(k, false)));
            Assert.False(Prefs.GetBoolean("bipFlag", true));
            // 5: the main screen opened again in the same process: a change of network registers again there too
            Do("back");
            Do("open");
            On("MainActivity");
            Do("network mobile");
            See("TOAST Conexão para Rede de Dados");
            See("SIP: 2001 registrado em", 15000);
        }

        [Fact]
        public void Job17_23_24_06_12_BadgeDirectoryMonitoringAndLogout()
        {
            Pbx = PabxData.Load(Path.Combine(Root, "stubs", "Pabx", "pabx.json"));
            for (int n = 2005; n <= 2011; n++)
                Pbx.Extensions.Add(new Extension { Number = n.ToString(), User = "Ramal" + n, Type = 45, SipPassword = "sip" + n, Password = n.ToString() });
            SignIn();
            // 17: the waiting messages on the voicemail key, 2 in the data, then 3
            See("tvVoice TextView \"2\"");
            Sip.SetMessages(Pbx.Find("2001"), 3, 1);
            See("tvVoice TextView \"3\"");
            // the ICTI port and programming password that the login does not know
            Do("tab 3");
            Do("tap products_recyclerview#0");
            Do("clear EtPorta");
            Do("type EtPorta " + Server.Port);
            Do("type EtPass 1234");
            Do("menu action_save");
            On("MainActivity");
            // 24: ten extensions monitored, the eleventh refused; free and busy as the exchange tells
            Do("tab 2");
            Do("page viewpager 2");
            See("\"Recepcao\"");
            // 26: an extension's picture leaves its number (no device contact to show)
            Do("tap rvContatosList#1/ivContatoAvatar");
            On("MainActivity");
            for (int i = 0; i < 10; i++)
            {
                Do("tap rvContatosList#" + i + "/cbBlfSetting");
                Do("dialog positive");
            }
            Assert.Contains("Limite de monitoramentos atingido!", Do("tap rvContatosList#10/cbBlfSetting"));
            Do("dialog negative");
            See("rvContatosList#1/tvItemCallTime TextView \"Livre\"");
            Sip.SetBusy(Pbx.Find("2002"), true);
            See("rvContatosList#1/tvItemCallTime TextView \"Ocupado\"");
            // kept across a restart; 23: the directory tabs loaded after the registration, and after a provisioning
            App.Stop();
            Boot();
            See("TOAST Agenda da central carregada com sucesso.");
            Do("tab 2");
            Do("page viewpager 2");
            See("rvContatosList#1/tvItemCallTime TextView \"Ocupado\"");
            Sip.SetBusy(Pbx.Find("2002"), false);
            See("rvContatosList#1/tvItemCallTime TextView \"Livre\"");
            Assert.Contains("rvContatosList#9/cbBlfSetting CheckBox \"Monitorar\" checked", Screen);
            // the main screen closed and opened again: the old one and its tabs leave the engine's and the network's events
            var old = App.Activity;
            Do("back");
            Do("open");
            On("MainActivity");
            Assert.DoesNotContain(Handlers(PortSipManager.Instance.engineListeners).Concat(Handlers(Plugin.Connectivity.CrossConnectivity.Current)),
                t => t == old || (t as Android.Support.V4.App.Fragment)?.Activity == old);
            int start = App.Output.Length;
            Assert.Equal(1, Sip.Provision());
            See("TOAST Agenda da central carregada com sucesso.");
            App.Pump(1000);
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(App.Output.Substring(start), "TOAST Agenda da central"));
            // 6: logout clears the account, lists and stores and restarts the app; 12: the restart receiver starts the service again
            Do("menu menu_settings");
            Do("tap btnLeave");
            On("LoginLauncherActivity");
            Assert.False(AuthManagerSingleton.Instance.IsConnected());
            Assert.Null(Prefs.GetString("ip", null));
            Assert.Empty(ContactManager.Instance.ContactsPABX);
            MonitorBlfManager.Instance.ClearBuffer();
            Assert.Empty(MonitorBlfManager.Instance.Items);
            Assert.True(CallReceiverService.timer?.Enabled);
        }
    }
}

/*
 * Each test starts the app in a fresh data folder through the harness's Boot, drives it with the
 * text commands of Do, waits with On, See and Until, and checks the printed screen, toasts,
 * intents, saved preferences or the Pbx data. None registers over SIP. Tests that need the
 * exchange call SkipToPbx, which starts only the ICTI server and types its address and port into
 * the PBX settings screen. Pbx is the same object the server answers from, so a test can change it
 * mid-run and the next request sees the change. The "App" collection runs these tests one at a
 * time because the data folder and the app's static fields are shared by the whole process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Preferences;
using Tallelio.Shared;
using Xunit;

namespace Tallelio.Tests
{
    // One test per job of DESIGN.md that needs no SIP registration, driven through the app's screens.
    [Collection("App")]
    public class AppJobsTests : AppHarness
    {
        /// <summary>
        /// With no saved account the launcher goes to the login screen. After an account is stored
        /// straight through the singleton, the second Boot, which uses the same Data folder, must
        /// go to the main screen.
        /// </summary>
        [Fact]
        public void Job01_LauncherSendsSavedAccountToMainScreenElseToLogin()
        {
            Boot();
            On("LoginLauncherActivity");
            App.Stop();
            AuthManagerSingleton.Instance.SaveAuthAccount("127.0.0.1", "1", "", "1", "2001", "sip2001");
            Boot();
            On("MainActivity");
            // Leaves no signed-in account in the singleton for later tests.
            AuthManagerSingleton.Instance.Logout();
        }

        /// <summary>
        /// Skipping the login opens the PBX settings screen first; going back from it shows the
        /// main screen in its unregistered state.
        /// </summary>
        [Fact]
        public void Job03_SkipLoginOpensMainScreenUnregistered()
        {
            // on an Android 4.4 device (API 19), which has no status bar colour
            Android.OS.Build.VERSION.SdkInt = Android.OS.BuildVersionCodes.Kitkat;
            Boot();
            Do("tap tvSkip");
            On("SettingsPABXActivity");
            Do("back");
            On("MainActivity");
            Assert.Contains("Não registrado", Screen);
            Assert.Contains("menu_settings \"Acessar Conta\"", Screen);
            // Tab 0 holds the dialer, whose number field shows a placeholder while no user is
            // configured.
            Do("tab 0");
            Assert.Contains("tvNumber EditText \"Usuário não configurado\"", Screen);
        }

        /// <summary>
        /// The advanced access screen is filled and saved, then reopened from the launcher to prove
        /// that each value and both toggles were stored.
        /// </summary>
        [Fact]
        public void Job04_AdvancedAccessSettingsAreSaved()
        {
            Boot();
            Do("tap tvSettings");
            Do("type tvDisplayName Ana");
            Do("type tvAuthName ana2001");
            Do("type tvUserDomain pabx.local");
            Do("tap llEnableStun");
            Do("type tvStunServer stun.local");
            Do("tap rbTcp");
            Do("tap btnSave");
            See("TOAST Configurações salvas com sucesso");
            On("LoginLauncherActivity");
            Do("tap tvSettings");
            string s = Screen;
            // The screen dump ends a Switch or RadioButton line with "checked" when it is on, so
            // matching the whole line checks the state as well as the label.
            foreach (string v in new[] { "\"Ana\"", "\"ana2001\"", "\"pabx.local\"", "\"stun.local\"", "swEnableStun Switch \"STUN\" checked", "rbTcp AppCompatRadioButton \"TCP\" checked" })
                Assert.Contains(v, s);
        }

        /// <summary>
        /// The About version must be versionName, a dot, then versionCode from the manifest; for
        /// example versionName "1.2" and versionCode "5" give "1.2.5".
        /// </summary>
        [Fact]
        public void Job13_AboutShowsManifestVersionAndOpensManual()
        {
            Boot();
            Do("tap tvSkip");
            On("SettingsPABXActivity");
            Do("back");
            Do("menu menu_about");
            XElement m = XDocument.Load(Path.Combine(Root, "src", "Droid", "Properties", "AndroidManifest.xml")).Root;
            XNamespace a = "http://schemas.android.com/apk/res/android";
            Assert.Contains("tvVersion TextView \"" + m.Attribute(a + "versionName").Value + "." + m.Attribute(a + "versionCode").Value + "\"", Screen);
            // The manual opens as a VIEW intent; the pattern only asks for a non-blank https
            // address.
            Assert.Matches("INTENT android.intent.action.VIEW data=https://\\S+", Do("tap tvManual"));
            Do("up");
            On("MainActivity");
        }

        /// <summary>
        /// The Close menu item ends the whole process, so the app runs in a separate console host
        /// and the test runner survives.
        /// </summary>
        [Fact]
        public void Job14_CloseFromMenuEndsTheApp()
        {
            // Fechar kills the process, so the app runs in the stand-in's console host here.
            var p = Process.Start(new ProcessStartInfo("dotnet", "run --project \"" + Path.Combine(Root, "stubs", "AndroidHost") + "\" -- --data " + Data)
            { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true });
            // The grant lines give the same five permissions that Boot writes for the in-process
            // app; "screen" follows the close command to show whether the app was still running.
            p.StandardInput.Write("grant CAMERA\ngrant RECORD_AUDIO\ngrant WRITE_EXTERNAL_STORAGE\ngrant READ_CONTACTS\ngrant WRITE_CONTACTS\ntap tvSkip\nback\nmenu menu_close\nscreen\nquit\n");
            p.StandardInput.Close();
            string output = p.StandardOutput.ReadToEnd();
            // The wait is long because dotnet run may build the host project before it starts.
            Assert.True(p.WaitForExit(120000));
            // The echoed command proves that Close was reached. No SCREEN line means the later
            // screen command never ran, and a non-zero exit code shows that the process was ended
            // rather than quit.
            Assert.Contains("> menu menu_close", output);
            Assert.DoesNotContain("SCREEN", output);
            Assert.DoesNotContain("FATAL", output);
            Assert.NotEqual(0, p.ExitCode);
        }

        [Fact]
        public void Job22to26_DeviceContactsSearchDialFavouritesAndDetails()
        {
            // contacts.json has to exist before Boot, so the folder is made here.
            Directory.CreateDirectory(Data);
            File.WriteAllText(Path.Combine(Data, "contacts.json"), "[{\"name\":\"Ana Souza\",\"numbers\":[\"2001\"]},{\"name\":\"Bruno Lima\",\"numbers\":[\"33221100\",\"991234567\"]},{\"name\":\"Clara\",\"numbers\":[\"2003\"]}]");
            Boot();
            // READ_CONTACTS alone granted: the app asks for WRITE_CONTACTS too, and Permitir lists the contacts
            Android.Content.PM.PackageManager.Grant("android.permission.WRITE_CONTACTS", false);
            Do("tap tvSkip");
            On("SettingsPABXActivity");
            See("android.permission.READ_CONTACTS, android.permission.WRITE_CONTACTS");
            Do("dialog positive");
            Do("back");
            Do("tab 2");
            string s = Screen;
            Assert.Contains("Ana Souza", s);
            Assert.Contains("Clara", s);
            // 22: search, number chooser, tap to dial
            Do("type action_search bru");
            s = Screen;
            Assert.Contains("Bruno Lima", s);
            Assert.DoesNotContain("Clara", s);
            // Bruno has two numbers, so a tap opens a chooser in which item 1 is the second
            // number; picking it fills the dialer.
            Assert.Contains("item 1 \"991234567\"", Do("tap rvContatosList#0"));
            Do("dialog item 1");
            Assert.Contains("tvNumber EditText \"991234567\"", Screen);
            // 25: favourites
            Do("tab 2");
            Do("clear action_search");
            // With the search cleared the list is back to file order (Ana, Bruno, Clara), so row 2
            // is Clara.
            Assert.Contains("Adicionar contato aos favoritos?", Do("longtap rvContatosList#2"));
            Do("dialog positive");
            // Single also proves that no other favourite was stored.
            Assert.Equal("Clara", FavoritesManager.Instance.Items.Single().Name);
            Do("page viewpager 3");
            s = Screen;
            Assert.Contains("Clara", s);
            Assert.DoesNotContain("Ana Souza", s);
            // 26: details
            Do("page viewpager 0");
            // Row 1 is Bruno; tapping his avatar opens his details instead of dialing.
            Do("tap rvContatosList#1/ivContatoAvatar");
            On("ContactActivity");
            s = Screen;
            Assert.Contains("collapse_toolbar CollapsingToolbarLayout \"Bruno Lima\"", s);
            Assert.Contains("numbers_recyclerview RecyclerView 2 items", s);
            Assert.Contains("\"991234567\"", s);
            // a number added in the address book is shown on return
            File.WriteAllText(Path.Combine(Data, "contacts.json"), "[{\"name\":\"Bruno Lima\",\"id\":2,\"numbers\":[\"33221100\",\"991234567\",\"2002\"]}]");
            Do("home");
            Do("open");
            Assert.Contains("numbers_recyclerview RecyclerView 3 items", Screen);
        }

        /// <summary>
        /// Each field is made invalid in turn while the others are valid, so each toast shows one
        /// rule that blocks the save.
        /// </summary>
        [Fact]
        public void Job27_PbxSettingsAreCheckedAndSaved()
        {
            Boot();
            Do("tap tvSkip");
            On("SettingsPABXActivity");
            Do("type EtIp a b");
            Assert.Contains("TOAST Ip / Host inválido", Do("menu action_save"));
            Do("clear EtIp");
            Do("type EtIp 127.0.0.1");
            Do("clear EtPorta");
            // 99999 is above the highest TCP port, 65535.
            Do("type EtPorta 99999");
            Assert.Contains("TOAST Porta inválida", Do("menu action_save"));
            Do("clear EtPorta");
            Do("type EtPorta 51001");
            Do("type EtPass 0");
            Assert.Contains("TOAST Senha inválida", Do("menu action_save"));
            Do("clear EtPass");
            Do("type EtPass 1234");
            Do("type EtRamal 20a1");
            Assert.Contains("TOAST Número do ramal inválido", Do("menu action_save"));
            Do("clear EtRamal");
            Do("type EtRamal 2001");
            Do("type EtIpNat a b");
            Assert.Contains("TOAST Ip / Host NAT inválido", Do("menu action_save"));
            Do("clear EtIpNat");
            Do("type EtIpNat 127.0.0.1");
            Assert.Contains("TOAST Configurações salvas com sucesso", Do("menu action_save"));
            On("MainActivity");
            // Row 0 of the PBX list reopens the settings screen, which shows the saved values.
            Do("tap products_recyclerview#0");
            string s = Screen;
            Assert.Contains("EtIp EditText \"127.0.0.1\"", s);
            Assert.Contains("EtIpNat EditText \"127.0.0.1\"", s);
            Assert.Contains("EtRamal EditText \"2001\"", s);
            // without NAT address no NAT port is needed
            Do("clear EtIpNat");
            Do("clear EtPortaNat");
            Assert.Contains("TOAST Configurações salvas com sucesso", Do("menu action_save"));
        }

        [Fact]
        public void Job28_ProvisioningStoresThePbxCommands()
        {
            SkipToPbx();
            Do("tap products_recyclerview#0");
            Do("tap BtnProvision");
            See("TOAST Provisionamento efetuado com sucesso");
            var prefs = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
            // The success toast can appear before every key is stored, so the UI is pumped until
            // flashCommand exists. The expected commands come from the sample data.
            Until(() => prefs.GetString("flashCommand", null) != null);
            Assert.Equal("#700", prefs.GetString("conferenceCommand", null));
            Assert.Equal("*16", prefs.GetString("voiceMailCommand", null));
            Assert.Equal("*39", prefs.GetString("rentationCommand", null));
            Assert.Equal("*93", prefs.GetString("captureRentationCommand", null));
            Assert.Equal("**", prefs.GetString("flashCommand", null));
        }

        [Fact]
        public void Job29_ExtensionPermissionsAreReadAndSent()
        {
            SkipToPbx();
            // Set after SkipToPbx, so the login and settings screens still ran on the default
            // level.
            Android.OS.Build.VERSION.SdkInt = Android.OS.BuildVersionCodes.Kitkat; // the screens open on API 19 too
            Do("tap products_recyclerview#1");
            See("Chamadas múltiplas");
            // general: do-not-disturb and user name reach the exchange
            Do("tap recyclerView#0");
            Assert.Contains("etUsernameRamal EditText \"Ana\"", Screen);
            Do("tap linearLayoutNotDisturbed");
            Do("clear etUsernameRamal");
            Do("type etUsernameRamal Ana Maria");
            // A name with a space is refused; "AnaM" is accepted.
            Assert.Contains("TOAST Nome de usuário inválido", Do("tap btnSend"));
            Do("clear etUsernameRamal");
            Do("type etUsernameRamal AnaM");
            Do("tap btnSend");
            See("TOAST Configurações enviadas com sucesso");
            On("PermissionsPABXActivity");
            // Checking the shared Pbx object checks what reached the exchange.
            Assert.Equal("sim", Pbx.Find("2001").Programming["naoperturbe"]);
            Assert.Equal("AnaM", Pbx.Find("2001").User);
            // mail: the voicemail counts, as the screen's refresh reads them
            Pbx.Find("2001").NewMessages = 7;
            Pbx.Find("2001").OldMessages = 3;
            Do("tap recyclerView#1");
            On("MailPermissionsPABXActivity");
            string s = Screen;
            Assert.Contains("ana@empresa.com.br", s);
            Until(() => Screen.Contains("tvMsgNovas TextView \"7\""));
            Assert.Contains("tvMsgOuvidas TextView \"3\"", Screen);
            Do("up");
            // deviations: a target that is no extension is refused by the exchange
            Do("tap recyclerView#2");
            Do("tap llChamExt");
            Do("tap llChamInt");
            s = Screen;
            // Tapping each row turns its checkbox off.
            Assert.Contains("cbChamExt CheckBox \"Desvio externo de chamada externa\" unchecked", s);
            Assert.Contains("cbChamInt CheckBox \"Desvio externo de chamada interna\" unchecked", s);
            Do("clear etSeOcupado");
            Do("type etSeOcupado 2999");
            Do("tap btn_send");
            // The exchange refuses 2999, so the sample's earlier target 2002 stays.
            See("TOAST Desvio \"ocupado\" inválido.");
            Assert.Equal("2002", Pbx.Find("2001").Programming["desvioocupado"]);
            // ... and the corrected one, sent after it, is kept and read back
            Do("clear etSeOcupado");
            Do("type etSeOcupado 2003");
            Do("tap btn_send");
            See("TOAST Configurações enviadas com sucesso.");
            Assert.Equal("2003", Pbx.Find("2001").Programming["desvioocupado"]);
            // Reopening the screen reads the stored target back from the exchange.
            Do("tap recyclerView#2");
            Assert.Contains("etSeOcupado EditText \"2003\"", Screen);
            Do("up");
            // category: the shift and what the extension may do
            Do("tap recyclerView#3");
            On("CategoryPermissionsPABXActivity");
            s = Screen;
            Assert.Contains("Turno: Diurno", s);
            Assert.Contains("Atuação externa", s);
            Do("up");
            // multiple calls
            Do("tap recyclerView#4");
            Do("clear etNumeroInterno");
            // 2099 is not an extension in the sample data and is refused.
            Do("type etNumeroInterno 2099");
            Do("tap btSend");
            See("TOAST Número interno inválido.");
            Do("clear etNumeroInterno");
            Do("type etNumeroInterno 2003");
            Do("tap btSend");
            See("TOAST Configurações enviadas com sucesso");
            Assert.Equal("2003", Pbx.Find("2001").Programming["intmultchamada"]);
        }

        [Fact]
        public void Job30_SmsAndInternalMessageGoThroughThePbx()
        {
            SkipToPbx();
            Android.OS.Build.VERSION.SdkInt = Android.OS.BuildVersionCodes.Kitkat; // the screen opens on API 19 too
            Do("tap products_recyclerview#2");
            On("MessagePABXActivity");
            Do("tap RbSMS");
            // 25 digits are typed but the field keeps 24.
            Do("type EtDestino 1234567890123456789012345");
            Assert.Contains("EtDestino EditText \"123456789012345678901234\"", Screen);
            Do("clear EtDestino");
            Do("type EtDestino 33221100");
            Do("type EtMensagem Oi");
            Do("tap BtnSend");
            See("TOAST SMS enviado com sucesso");
            Do("tap RbTI");
            Do("clear EtDestino");
            Do("type EtDestino 2003");
            Do("tap BtnSend");
            // The exchange refuses the internal message to 2003 by name, while 2002 accepts it.
            See("TOAST ERRO: Ramal 2003 não compatível");
            Do("clear EtDestino");
            Do("type EtDestino 2002");
            Do("tap BtnSend");
            See("TOAST Mensagem enviada com sucesso");
        }

        [Fact]
        public void Job31_PbxDirectoryScreenListsExtensionsAndExternalNumbers()
        {
            SkipToPbx();
            Do("tap products_recyclerview#3");
            On("AgendaPABXActivity");
            // See waits for an entry to arrive before the screen is read once for the others.
            See("Nome do ramal: 2004");
            string s = Screen;
            Assert.Contains("Nome do ramal: 2001", s);
            Assert.Contains("Suporte", s);
            Assert.Contains("Nome do ramal: 08007771234", s);
        }

        [Fact]
        public void Job32_PbxHistoryScreenShowsTheExtensionsCalls()
        {
            SkipToPbx();
            Do("tap products_recyclerview#4");
            On("HistoryPABXActivity");
            See("TOAST Historico lido com sucesso");
            string s = Screen;
            // The rows are the sample calls of 2001, shown as date, time, outcome, other party and
            // duration.
            Assert.Contains("\"02/05/2024 09:12 Efetuada 2002 01:35\"", s);
            Assert.Contains("\"02/05/2024 14:03 Perdida 2003 00:00\"", s);
        }

        [Fact]
        public void Job33_ClickToCallThroughThePbx()
        {
            SkipToPbx();
            Do("tap products_recyclerview#5");
            // The origin starts as the extension saved in the PBX settings.
            Assert.Contains("EtOrigem EditText \"2001\"", Screen);
            Do("type EtDestino 2002");
            Do("tap BtDial");
            See("TOAST Realizada discagem interna.");
            Do("clear EtOrigem");
            Do("type EtOrigem 11987654321");
            Do("clear EtDestino");
            // 22 digits are typed and the field keeps 20.
            Do("type EtDestino 1234567890123456789012");
            Assert.Contains("EtDestino EditText \"12345678901234567890\"", Screen);
            Do("tap BtDial");
            // An external origin prints the origin and destination pair instead of the internal
            // dialing toast.
            See("Discagem 11987654321 -> 12345678901234567890");
        }

        [Fact]
        public void Job34_ExternalActuationFollowsTheCategory()
        {
            SkipToPbx();
            Do("tap products_recyclerview#6");
            // Index 9 of the spinner is chosen; the exchange's answer depends on the extension's
            // category.
            Do("select SpAcionamento 9");
            Do("tap BtAcionar");
            See("Comando de acionamento externo executado.");
            // Taking atuacao2 away in the shared data makes the same button press be refused.
            Pbx.Find("2001").Category["atuacao2"] = "nao";
            Do("tap BtAcionar");
            See("Ramal não tem categoria para acionamento externo.");
        }

        [Fact]
        public void Job35_BluetoothA2dpHookOnResume()
        {
            Directory.CreateDirectory(Data);
            // The file lists the paired devices, whose names are shown run together on screen.
            File.WriteAllText(Path.Combine(Data, "bluetooth.json"), "[\"Fone\",\"Carro\"]");
            Boot();
            Do("tap tvSkip");
            See("Devices Bluetooth: FoneCarro");
            Assert.Contains("BLUETOOTH A2DP connect Carro", App.Output);
            Do("back");
            See("Devices Bluetooth: FoneCarro");
            // a device without Bluetooth
            File.WriteAllText(Path.Combine(Data, "bluetooth.json"), "null");
            Do("home");
            Do("open");
            On("MainActivity");
        }
    }
}

using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.Host;
using Pabx;
using Tallelio.Shared;
using Xunit;

namespace Tallelio.Tests
{
    [CollectionDefinition("App", DisableParallelization = true)]
    public class AppCollection { }

    // Each test boots the app in a fresh stand-in device (its own data folder) and, when it needs the exchange,
    // a fresh PBX replacement with the sample data; both end with the test.
    public abstract class AppHarness : IDisposable
    {
        public static readonly string Root = FindRoot();
        protected Emulator App;
        protected IctiServer Server;
        protected SipServer Sip;
        protected PabxData Pbx;
        protected readonly string Data = Path.Combine(Path.GetTempPath(), "app-" + Guid.NewGuid().ToString("N"));

        static string FindRoot()
        {
            string dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "stubs", "Pabx", "pabx.json")))
                dir = Path.GetDirectoryName(dir);
            return dir;
        }

        // Starts the app on the calling thread (its UI thread), the user having granted the permissions it asks for.
        protected void Boot()
        {
            EndProcess();
            Device.DataDir = Data;
            File.WriteAllLines(Path.Combine(Data, "granted_permissions.txt"), new[] { "READ_CONTACTS", "WRITE_CONTACTS", "WRITE_EXTERNAL_STORAGE", "CAMERA", "RECORD_AUDIO" }.Select(p => "android.permission." + p));
            App = Emulator.Start(Data, typeof(Tallelio.Droid.Resource).Assembly);
        }

        // A new process has none of what the last one left: the engine (its socket and timers), the service's timer,
        // the singletons, activities and flags in the app's static fields. The ICTI client stays, as its threads may
        // still use the semaphore that its constructor makes anew: its request under way ends and its connection goes.
        static void EndProcess()
        {
            var pabx = PABXCommunicationManager.Instance;
            var pabxAccess = (Semaphore)typeof(PABXCommunicationManager).GetField("PabxAccess", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            if (pabxAccess.WaitOne(10000))
                pabxAccess.Release();
            if (typeof(PABXCommunicationManager).GetField("socket", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(pabx) != null)
                pabx.OnSocketDisconnected();
            Tallelio.Droid.PortSipManager.Instance.engine?.unInitialize();
            Tallelio.Droid.CallReceiverService.timer?.Dispose();
            foreach (Type t in typeof(Tallelio.Droid.Resource).Assembly.GetTypes().Concat(typeof(AuthManagerSingleton).Assembly.GetTypes()))
                foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                    if (!f.IsLiteral && !f.IsInitOnly && (f.FieldType == typeof(bool) || f.FieldType == typeof(System.Timers.Timer) || f.FieldType.Assembly == t.Assembly)
                        && f.FieldType != typeof(PABXCommunicationManager))
                        f.SetValue(null, f.FieldType == typeof(bool) ? false : null);
            Tallelio.Droid.ContactTabsFragment.FragmentsToReload.Clear();
            // the one flag that starts true: a new process skips the connectivity plug-in's first event again
            Tallelio.Droid.MainActivity.firstRun = true;
        }

        // The exchange (sample data, or Pbx as the test changed it) with ICTI and SIP on free ports.
        protected void StartPbx()
        {
            Pbx ??= PabxData.Load(Path.Combine(Root, "stubs", "Pabx", "pabx.json"));
            (Server = new IctiServer(Pbx)).Start(0);
            (Sip = new SipServer(Pbx)).Start(0);
        }

        // Types extension 2001's account in the login screen, server and NAT pair 127.0.0.1 on the port, and taps Entrar.
        protected string Login(string senha, int porta)
        {
            if (Screen.Contains("etServerNAT EditText hint"))
                Do("tap cbServerNAT");
            foreach (string f in new[] { "etUser", "etPass", "etServer", "etPort", "etServerNAT", "etPortNAT" })
                Do("clear " + f);
            foreach (string t in new[] { "etUser 2001", "etPass " + senha, "etServer 127.0.0.1", "etPort " + porta, "etServerNAT 127.0.0.1", "etPortNAT " + porta })
                Do("type " + t);
            return Do("tap btnReg");
        }

        // Starts the exchange and the app, and signs in through the login screen.
        protected void SignIn()
        {
            StartPbx();
            Boot();
            Login("sip2001", Sip.Port);
            See("TOAST Registrado com sucesso");
            On("MainActivity");
        }

        // Runs a user's command; the stand-in prints ERROR when the command cannot be done on this screen.
        protected string Do(string command)
        {
            string printed = App.Run(command);
            Assert.False(printed.Contains("ERROR "), printed + "\n" + Screen);
            return printed;
        }

        protected void See(string text, int ms = 10000) => Assert.True(App.WaitFor(text, ms), "não apareceu: " + text + "\n" + Tail);

        // Runs the UI until the named activity is on top.
        protected void On(string activity)
        {
            for (int i = 0; i < 200 && App.Activity?.GetType().Name != activity; i++)
                App.Pump(50);
            Assert.True(App.Activity?.GetType().Name == activity, "não abriu " + activity + "\n" + Tail);
        }

        // Pumps the UI queue until the app has done what a background thread of it finishes.
        protected void Until(Func<bool> done)
        {
            bool ok = false;
            for (int i = 0; i < 100 && !(ok = done()); i++)
                App.Pump(50);
            Assert.True(ok, Tail);
        }

        protected string Tail => App.Output.Substring(Math.Max(0, App.Output.Length - 3000));

        protected string Screen => App.Run("screen");

        // Skips the login (no SIP account) and types the exchange's address, NAT pair, extension and password in
        // the PBX settings screen that the main screen opens, as a user does.
        protected void SkipToPbx(string ramal = "2001", string senha = "1234")
        {
            Server = new IctiServer(Pbx = PabxData.Load(Path.Combine(Root, "stubs", "Pabx", "pabx.json")));
            Server.Start(0);
            Boot();
            Do("tap tvSkip");
            On("SettingsPABXActivity");
            foreach (string f in new[] { "EtIp", "EtIpNat", "EtPorta", "EtPortaNat", "EtRamal", "EtPass" })
                Do("clear " + f);
            foreach (string f in new[] { "EtIp", "EtIpNat" })
                Do("type " + f + " 127.0.0.1");
            Do("type EtPorta " + Server.Port);
            Do("type EtPortaNat " + Server.Port);
            Do("type EtRamal " + ramal);
            Do("type EtPass " + senha);
            Do("menu action_save");
            On("MainActivity");
        }

        public void Dispose()
        {
            Android.OS.Build.VERSION.SdkInt = Android.OS.BuildVersionCodes.Q;
            Android.Net.ConnectivityManager.Network = Android.Net.ConnectivityType.Wifi;
            App?.Stop();
            EndProcess();
            Server?.Stop();
            Sip?.Stop();
        }
    }
}

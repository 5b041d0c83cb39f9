using System;
using System.IO;
using System.Linq;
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
            Device.DataDir = Data;
            File.WriteAllLines(Path.Combine(Data, "granted_permissions.txt"), new[] { "READ_CONTACTS", "WRITE_CONTACTS", "WRITE_EXTERNAL_STORAGE", "CAMERA", "RECORD_AUDIO" }.Select(p => "android.permission." + p));
            FavoritesManager.Instance.ClearBuffer();
            App = Emulator.Start(Data, typeof(Tallelio.Droid.Resource).Assembly);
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
            App?.Stop();
            Server?.Stop();
        }
    }
}

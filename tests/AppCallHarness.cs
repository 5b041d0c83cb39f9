using System;
using System.Linq;
using System.Text.RegularExpressions;
using Android.App;
using Android.Content;
using Android.Preferences;
using Pabx;
using PortSip.AndroidSample;
using Tallelio.Droid;
using Xunit;

namespace Tallelio.Tests
{
    // The calls' jobs: extension 2001 signed in on the app, the other extensions are the exchange's console phones.
    public abstract class AppCallHarness : AppHarness
    {
        int mark;

        protected static ISharedPreferences Prefs => PreferenceManager.GetDefaultSharedPreferences(Application.Context);

        protected static PortSipLib Engine => PortSipManager.Instance.engine;

        protected static PortSipLib.CallSession Current => Engine.Sessions[PortSipManager.Instance.CurrentSession.SessionID];

        protected Extension Ext(string number) => Pbx.Find(number);

        // Turns on preferences that the app reads when the user acts.
        protected void Flags(params string[] keys)
        {
            var editor = Prefs.Edit();
            foreach (string k in keys)
                editor.PutBoolean(k, true);
            editor.Commit();
        }

        // Types the number on a keypad: the dialer's (iv0..iv9, ivStar, ivHash) or the call screen's (button0..).
        protected void Keys(string digits, string prefix = "button")
        {
            foreach (char c in digits)
                Do("tap " + prefix + (c == '*' ? "Star" : c == '#' ? "Hash" : c.ToString()));
        }

        // Dials from the keypad tab and taps the call key; the call screen shows the number while it rings.
        protected void Dial(string number, string key = "btnCall")
        {
            Keys(number, "iv");
            Do("tap " + key);
            On("CallActivity");
            See("tvCallStatus TextView \"Chamando...\"");
        }

        // The console phone answers the call the app made to it.
        protected void Answer(string number)
        {
            Until(() => Sip.Answer(Ext(number)));
            See("tvCallStatus TextView \"Em chamada");
        }

        // The DTMF digits the exchange got from 2001 since the last look, waiting for N of them.
        protected string Dtmf(int n)
        {
            string got = "";
            for (int i = 0; i < 100 && got.Length < n; i++)
            {
                App.Pump(50);
                got = string.Concat(Regex.Matches(App.Output.Substring(mark), "DTMF 2001 (\\S)").Select(m => m.Groups[1].Value));
            }
            mark = App.Output.Length;
            return got;
        }
    }
}

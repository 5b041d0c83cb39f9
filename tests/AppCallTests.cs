using System.IO;
using System.Linq;
using System.Threading;
using Tallelio.Droid;
using Tallelio.Shared;
using Xunit;

namespace Tallelio.Tests
{
    // The call jobs of DESIGN.md through the app's screens, against the exchange's SIP side and its console phones.
    [Collection("App")]
    public class AppCallTests : AppCallHarness
    {
        [Fact]
        public void Job15_17_18_21_KeypadCallVoicemailKeyIncomingCallsAndTheCallLog()
        {
            SignIn();
            // 15: dialled on the keypad, answered by the console phone, hung up
            Dial("2002");
            Answer("2002");
            Do("tap btnHangUp");
            On("MainActivity");
            See("HANGUP 2001 (call with 2002)");
            Do("tab 1");
            Assert.Contains("recyclerView#0/ivStatus ImageView @ic_outgoing_call", Screen);
            Do("tab 0");
            // 17: after "Provisionar" (ICTI port and password in the PBX settings), the voicemail key calls the
            // provisioned voicemail command, which the exchange's voicemail answers
            Do("tab 3");
            Do("tap products_recyclerview#0");
            foreach (string f in new[] { "EtPorta " + Server.Port, "EtPortaNat " + Server.Port, "EtPass 1234" })
            {
                Do("clear " + f.Split(' ')[0]);
                Do("type " + f);
            }
            Do("menu action_save");
            Do("tap products_recyclerview#0");
            Do("tap BtnProvision");
            See("TOAST Provisionamento efetuado com sucesso");
            Do("up");
            Do("tab 0");
            Do("tap btnVoice");
            See("VOICEMAIL 2001");
            See("tvCallStatus TextView \"Em chamada");
            Do("tap btnHangUp");
            See("HANGUP 2001 (call with *16)");
            On("MainActivity");
            // 18: answered, then ended by the caller; rejected
            Assert.True(Sip.Call(Ext("2002"), "2001"));
            On("CallIncomingActivity");
            See("tvCallName TextView \"Bruno\"");
            Do("tap btnAnswer");
            See("ANSWERED 2001 from 2002");
            Assert.True(Sip.Hangup(Ext("2002")));
            On("MainActivity");
            Sip.Call(Ext("2002"), "2001");
            On("CallIncomingActivity");
            Do("tap btnReject");
            See("REJECTED 2001 486 Busy Here (call from 2002)");
            // in the background: the notification's Atender and Ignorar
            Do("home");
            Sip.Call(Ext("2002"), "2001");
            See("NOTIFICATION 1331 \"TalleLio - Recebendo chamada\" \"2002\" action \"Atender\" action \"Ignorar\"");
            Do("notification 1331 Atender");
            See("ANSWERED 2001 from 2002");
            On("CallIncomingActivity");
            Do("tap btnHangUp");
            See("HANGUP 2001 (call with 2002)");
            Sip.Call(Ext("2002"), "2001");
            See("NOTIFICATION 1331");
            Do("notification 1331 Ignorar");
            See("REJECTED 2001 486 Busy Here (call from 2002)");
            // given up as it rings: its notification goes; Atender tapped as it is given up does nothing
            Sip.Call(Ext("2002"), "2001");
            See("NOTIFICATION 1331 \"TalleLio");
            Sip.Hangup(Ext("2002"));
            See("NOTIFICATION 1331 cancelled");
            Sip.Call(Ext("2002"), "2001");
            See("NOTIFICATION 1331 \"TalleLio");
            long gone = PortSipManager.Instance.CurrentSession.SessionID;
            Sip.Hangup(Ext("2002"));
            SpinWait.SpinUntil(() => !Engine.Sessions.ContainsKey(gone), 5000);
            Thread.Sleep(200);
            Do("notification 1331 Atender");
            See("NOTIFICATION 1331 cancelled");
            Assert.Null(PortSipManager.Instance.CurrentSession);
            // 21: each call logged; the missed tab; tap to dial; select one and another, remove; select all, remove
            Do("open");
            On("MainActivity");
            Assert.Equal(new[] { CallStatus.MISSED, CallStatus.MISSED, CallStatus.MISSED, CallStatus.INCOMING, CallStatus.MISSED, CallStatus.INCOMING, CallStatus.OUTGOING, CallStatus.OUTGOING },
                CallHistoryManager.Instance.ItemsOrderedByDate.Select(i => i.CallStatus));
            Do("tab 1");
            string log = Screen;
            Assert.Contains("recyclerView#0/ivStatus ImageView @ic_miss", log);
            Assert.Contains("recyclerView#6/ivStatus ImageView @ic_outgoing_call", log);
            Assert.Contains("recyclerView#7/ivStatus ImageView @ic_outgoing_call", log);
            Do("page viewpager 1");
            Assert.Contains("recyclerView RecyclerView 4 items", Screen);
            Do("tap recyclerView#0");
            Assert.Contains("tvNumber EditText \"2002\"", Screen);
            Do("tab 1");
            Do("page viewpager 0");
            Do("longtap recyclerView#0");
            Do("tap recyclerView#1");
            Do("menu menu_remove_log");
            Assert.Equal(6, CallHistoryManager.Instance.Items.Count);
            Do("tap cbAllCall");
            Do("menu menu_remove_log");
            See("tvNoCallHistory TextView \"Nenhuma chamada\"");
            Assert.Empty(CallHistoryManager.Instance.Items);
        }

        [Fact]
        public void Job16_VideoCallOnWifiRefusedOnMobileData()
        {
            SignIn();
            Dial("2002", "btnVideoCall");
            Assert.True(Current.Video);
            Answer("2002");
            Assert.Contains("flVideo FrameLayout", Screen);
            Do("tap btnHangUp");
            On("MainActivity");
            Keys("2002", "iv");
            Do("network mobile");
            Assert.Contains("TOAST Chamada de vídeo habilitada somente conectado a Wifi.", Do("tap btnVideoCall"));
            Assert.IsType<MainActivity>(App.Activity);
        }

        [Fact]
        public void Job19_SecondCallRefusedOrWaitingWithItsBeepThenComesForward()
        {
            SignIn();
            int live = Android.Media.ToneGenerator.Live;
            Sip.Call(Ext("2002"), "2001");
            On("CallIncomingActivity");
            Do("tap btnAnswer");
            See("ANSWERED 2001 from 2002");
            Sip.Call(Ext("2003"), "2001");
            See("REJECTED 2001 486 Busy Here (call from 2003)");
            Flags("holdCallFlag");
            Sip.Call(Ext("2003"), "2001");
            See("TONE CdmaAlertCallGuard");
            Assert.Single(PortSipManager.Instance.Queue);
            // given up while it waits: missed, with its caller
            Sip.Hangup(Ext("2003"));
            Until(() => PortSipManager.Instance.Queue.Count == 0);
            Until(() => Android.Media.ToneGenerator.Live == live);
            var missed = CallHistoryManager.Instance.ItemsMissedOrderedByDate.Single();
            Assert.Equal(("2003", "Carla"), (missed.Number, missed.ContactName));
            Sip.Call(Ext("2003"), "2001");
            Until(() => PortSipManager.Instance.Queue.Count == 1);
            Sip.Hangup(Ext("2002"));
            See("tvCallName TextView \"Carla\"");
            See("tvCallStatus TextView \"Recebendo chamada...\"");
            Do("tap btnAnswer");
            See("ANSWERED 2001 from 2003");
            Assert.Empty(PortSipManager.Instance.Queue);
        }

        [Fact]
        public void Job20_InCallControlsByDtmfCommandsAndByTheEngine()
        {
            SignIn();
            Flags("isDalreRa");
            Dial("2002");
            Answer("2002");
            // mute, speaker, DTMF from the call screen's keypad and the full-screen one
            Do("tap btnMic");
            Do("tap btnSpeaker");
            Assert.True(Current.MuteOutgoingAudio && Engine.Loudspeaker);
            Do("tap btnTecladoNumerico");
            Keys("5");
            Do("tap btnFullKeypad");
            On("DialerActivity");
            // the system's key tones off: the keypad's tone generator is let go all the same
            Android.Provider.Settings.System.Values["dtmf_tone"] = "0";
            int live = Android.Media.ToneGenerator.Live;
            Do("tap buttonHash");
            Android.Provider.Settings.System.Values["dtmf_tone"] = "1";
            Assert.Equal(live, Android.Media.ToneGenerator.Live);
            Do("up");
            On("CallActivity");
            Assert.Equal("5#", Dtmf(2));
            // flags off: transfer, hold and resume, conference as the flash command and the exchange's codes
            Do("tap llCallInfo");
            Do("tap btnTransferCall");
            Keys("2003");
            Do("tap btnDialerAction");
            Assert.Equal("**2003", Dtmf(6));
            Do("page vpCallActions 1");
            Do("tap btnPausePlay");
            See("tvCallStatus TextView \"Em espera\"");
            Do("tap btnPausePlay");
            Assert.Equal("**4**54", Dtmf(7));
            Do("tap btnAdd");
            Assert.Equal("**#700", Dtmf(6));
            // record: a WAV file in the capture path
            Do("tap btnRecord");
            App.Pump(1100);
            Do("tap btnRecord");
            string wav = Directory.GetFiles(PortSipManager.Instance.GetRecordPath(), "saida_*.wav").Single();
            Assert.True(new FileInfo(wav).Length > 44);
            // flags on: hold by re-INVITE, conference with a second call, transfer by REFER
            Flags("retentionFlag", "conferenceFlag", "transferFlag");
            Do("tap btnPausePlay");
            See("HOLD 2001");
            Do("tap btnPausePlay");
            See("RESUME 2001");
            int start = App.Output.Length;
            Do("tap btnAdd");
            Keys("2003");
            Do("tap btnDialerAction");
            Answer("2003");
            Until(() => Engine.Conference && Engine.Sessions.Values.All(s => s.InConference));
            // no waiting beep for the first call; Desligar ends both calls, one log entry each
            App.Pump(2500);
            Assert.DoesNotContain("CdmaAlertCallGuard", App.Output.Substring(start));
            Do("tap btnHangUp");
            See("HANGUP 2001 (call with 2002)");
            Assert.Contains("HANGUP 2001 (call with 2003)", App.Output.Substring(start));
            Assert.False(Engine.Conference);
            On("MainActivity");
            Assert.Equal(new[] { "2003", "2002" }, CallHistoryManager.Instance.ItemsOrderedByDate.Select(i => i.Number));
            // closed by back while an added call rings: both calls end, each logged
            CallAndAdd();
            Do("back");
            See("HANGUP 2001 (call with 2002)");
            On("MainActivity");
            Assert.Equal(new[] { "2003", "2002" }, CallHistoryManager.Instance.ItemsOrderedByDate.Take(2).Select(i => i.Number));
            // an added call refused: the first call stays current on the call screen, connected
            CallAndAdd();
            Until(() => Sip.Reject(Ext("2003"), 486));
            See("TOAST Ramal Ocupado");
            Assert.Equal("2002", Current.Remote);
            Assert.IsType<CallActivity>(App.Activity);
            See("tvCallStatus TextView \"Em chamada");
            Do("page vpCallActions 0");
            Do("tap btnTransferCall");
            Keys("2003");
            Do("tap btnDialerAction");
            See("TRANSFER 2001: 2002 to 2003");
            On("MainActivity");
            // added to an answered incoming call: joined, and logged as outgoing with its time
            Sip.Hangup(Ext("2002"));
            Sip.Call(Ext("2002"), "2001");
            On("CallIncomingActivity");
            Do("tap btnAnswer");
            See("ANSWERED 2001 from 2002");
            Do("page vpCallActions 1");
            Do("tap btnAdd");
            Keys("2003");
            Do("tap btnDialerAction");
            Answer("2003");
            Until(() => Engine.Conference && Engine.Sessions.Values.All(s => s.InConference));
            App.Pump(1100);
            Sip.Hangup(Ext("2003"));
            Until(() => !Engine.Conference);
            Do("tap btnHangUp");
            On("MainActivity");
            var added = CallHistoryManager.Instance.ItemsOrderedByDate.First(i => i.Number == "2003");
            Assert.Equal(CallStatus.OUTGOING, added.CallStatus);
            Assert.True(added.Duration.TotalSeconds >= 1);

            // a call with 2002, answered, and 2003 added to it
            void CallAndAdd()
            {
                Dial("2002");
                Answer("2002");
                Do("page vpCallActions 1");
                Do("tap btnAdd");
                Keys("2003");
                Do("tap btnDialerAction");
            }
        }
    }
}

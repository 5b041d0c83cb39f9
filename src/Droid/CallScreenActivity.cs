/*
 * What the two call screens share: the callee and the call state (waiting, in call with its time,
 * on hold), the hang-up button, the pager of CallActions1Fragment and CallActions2Fragment, the
 * in-call keypad (DTMF, or the number of a transfer or conference) and the call log entry written
 * when the screen closes. A screen closed before its call ended hangs the call up.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Media;
using Android.OS;
using Android.Preferences;
using Android.Support.V4.View;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using Tallelio.Droid.Fragments;
using Tallelio.Shared;

namespace Tallelio.Droid
{
    public abstract class CallScreenActivity : AppCompatActivity
    {
        public AudioManager audioManager;
        public LinearLayout llDialer;
        /// <summary>
        /// Set by PortSipManager.TerminateSession before it finishes the screen, so closing does
        /// not hang up again.
        /// </summary>
        public bool CallEnded;

        bool paused;
        /// <summary>
        /// Set by the hold button of CallActions2Fragment; shown as the call state.
        /// </summary>
        public bool Paused
        {
            get { return paused; }
            set
            {
                paused = value;
                UpdateStatus();
            }
        }

        protected string Number;
        protected string ContactName;
        protected bool HasVideo;
        string contactImg;
        DateTime startDate;
        DateTime? answeredAt;

        TextView tvName;
        TextView tvNumber;
        TextView tvStatus;
        ViewPager vpActions;
        FrameLayout flVideo;
        EditText etDialer;
        Button btnDialerAction;
        protected LinearLayout llAnswer;
        protected Button btnHangUp;
        CallActions1Fragment actions1;
        ISharedPreferences sharedPref;
        Handler handler = new Handler();
        /// <summary>
        /// -1: the keypad sends DTMF; 0: it takes a transfer target; 1: a conference number.
        /// </summary>
        int dialerMode = -1;
        bool conferencePending;
        bool conference;
        protected bool logged;
        /// <summary>
        /// A conference's first call, kept here (not in the queue of waiting calls) while the added
        /// call rings or is joined to it; the added call's number and when it was made and answered.
        /// </summary>
        SessionItem firstCall;
        string addedNumber;
        DateTime addedAt;
        DateTime joinedAt;

        /// <summary>
        /// Whichever call screen is open, the outgoing one first; null when none is.
        /// </summary>
        public static CallScreenActivity Open => (CallScreenActivity)CallActivity.Reference ?? CallIncomingActivity.Reference;

        protected abstract string WaitingText { get; }

        protected abstract CallStatus HistoryStatus(bool answered);

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.call_screen);

            sharedPref = PreferenceManager.GetDefaultSharedPreferences(this);
            audioManager = (AudioManager)GetSystemService(AudioService);

            tvName = FindViewById<TextView>(Resource.Id.tvCallName);
            tvNumber = FindViewById<TextView>(Resource.Id.tvCallNumber);
            tvStatus = FindViewById<TextView>(Resource.Id.tvCallStatus);
            flVideo = FindViewById<FrameLayout>(Resource.Id.flVideo);
            llDialer = FindViewById<LinearLayout>(Resource.Id.llDialer);
            etDialer = FindViewById<EditText>(Resource.Id.etDialerNumber);
            btnDialerAction = FindViewById<Button>(Resource.Id.btnDialerAction);
            btnDialerAction.Click += BtnDialerAction_Click;
            llAnswer = FindViewById<LinearLayout>(Resource.Id.llAnswer);
            btnHangUp = FindViewById<Button>(Resource.Id.btnHangUp);
            btnHangUp.Click += (s, e) =>
            {
                PortSipManager.Instance.HangUp();
                if (!IsFinishing)
                {
                    Finish();
                }
            };

            // Tapping the callee brings the controls back after the keypad or a tap on the pager
            // hid them.
            FindViewById<LinearLayout>(Resource.Id.llCallInfo).Click += (s, e) =>
            {
                if (btnHangUp.Visibility == ViewStates.Visible)
                {
                    CloseDialer();
                }
            };

            FindViewById<Button>(Resource.Id.btnFullKeypad).Click += (s, e) => StartActivity(typeof(DialerActivity));

            foreach (int id in new int[] { Resource.Id.button1, Resource.Id.button2, Resource.Id.button3,
                Resource.Id.button4, Resource.Id.button5, Resource.Id.button6, Resource.Id.button7,
                Resource.Id.button8, Resource.Id.button9, Resource.Id.buttonStar, Resource.Id.button0,
                Resource.Id.buttonHash })
            {
                FindViewById<Button>(id).Click += (s, e) => DialerDigit(((Button)s).Text);
            }

            vpActions = FindViewById<ViewPager>(Resource.Id.vpCallActions);
            var adapter = new CallLogTabsFragmentAdapter(SupportFragmentManager);
            actions1 = new CallActions1Fragment();
            adapter.AddFragment(actions1, "");
            adapter.AddFragment(new CallActions2Fragment(), "");
            vpActions.Adapter = adapter;

            Tick();
        }

        /// <summary>
        /// Shows who is on the other end (device or PBX contact, else the given name, else the
        /// number) and starts the call's time over.
        /// </summary>
        protected void ShowCallee(string displayName, string number)
        {
            Number = number;
            startDate = DateTime.Now;
            answeredAt = null;

            ContactShared contact = ContactManager.Instance.GetContactByNumber(number);
            ContactName = contact != null ? contact.Name : (string.IsNullOrWhiteSpace(displayName) ? number : displayName);
            contactImg = contact?.Image;

            tvName.Text = ContactName;
            tvNumber.Text = number;
            UpdateStatus();
        }

        /// <summary>
        /// Before the answer only the answer and reject buttons are offered, after it the hang-up
        /// button and the controls.
        /// </summary>
        protected void ShowAnswerButtons(bool show)
        {
            llAnswer.Visibility = show ? ViewStates.Visible : ViewStates.Gone;
            btnHangUp.Visibility = show ? ViewStates.Gone : ViewStates.Visible;
            llDialer.Visibility = ViewStates.Gone;
            ChangeViewPagerVisibility(show ? ViewStates.Gone : ViewStates.Visible);
        }

        /// <summary>
        /// Called when the call is answered. The answer of a conference's second call joins both
        /// calls instead.
        /// </summary>
        public void ChangeStatusText()
        {
            if (conferencePending)
            {
                conferencePending = false;
                conference = true;
                joinedAt = DateTime.Now;
                PortSipManager.Instance.engine.createAudioConference();
                PortSipManager.Instance.engine.joinToConference(firstCall.SessionID);
                PortSipManager.Instance.engine.joinToConference(PortSipManager.Instance.CurrentSession.SessionID);
                return;
            }

            answeredAt = DateTime.Now;
            if (HasVideo)
            {
                checkVideoDisplay(PortSipManager.Instance.CurrentSession.SessionID, true);
                actions1.SetLoudspeakerOn();
            }
            UpdateStatus();
        }

        void UpdateStatus()
        {
            if (answeredAt == null)
            {
                tvStatus.Text = WaitingText;
            }
            else if (paused)
            {
                tvStatus.Text = "Em espera";
            }
            else
            {
                tvStatus.Text = "Em chamada " + (DateTime.Now - answeredAt.Value).ToString(@"mm\:ss");
            }
        }

        void Tick()
        {
            if (CallEnded)
            {
                return;
            }
            UpdateStatus();
            handler.PostDelayed(Tick, 1000);
        }

        public void checkVideoDisplay(long sessionId, bool state)
        {
            flVideo.Visibility = state ? ViewStates.Visible : ViewStates.Gone;
            PortSipManager.Instance.engine.sendVideo(sessionId, state);
        }

        public void hidePager()
        {
            ChangeViewPagerVisibility(ViewStates.Gone);
        }

        public void ChangeViewPagerVisibility(ViewStates state)
        {
            vpActions.Visibility = state;
        }

        /// <summary>
        /// Called after the keypad was toggled: while it is open, what is typed is the number to
        /// transfer to (mode 0) or to add to a conference (mode 1) instead of DTMF.
        /// </summary>
        public void ShowTransferOrConference(int mode)
        {
            dialerMode = llDialer.Visibility == ViewStates.Visible ? mode : -1;
            etDialer.Text = "";
            btnDialerAction.Text = mode == 0 ? "Transferir" : "Conferência";
            btnDialerAction.Visibility = dialerMode < 0 ? ViewStates.Gone : ViewStates.Visible;
        }

        void CloseDialer()
        {
            dialerMode = -1;
            etDialer.Text = "";
            btnDialerAction.Visibility = ViewStates.Gone;
            llDialer.Visibility = ViewStates.Gone;
            ChangeViewPagerVisibility(ViewStates.Visible);
        }

        void DialerDigit(string digit)
        {
            etDialer.Text += digit;
            if (dialerMode < 0)
            {
                DtmfHelper.SendDtmfCmd(digit, sharedPref.GetInt("dtmfMode", 1));
            }
        }

        /// <summary>
        /// Transfer: by REFER when "transferFlag" is on, else the flash command and the number as
        /// DTMF. Conference: a second call, joined to this one once answered.
        /// </summary>
        void BtnDialerAction_Click(object sender, EventArgs e)
        {
            string number = etDialer.Text;
            if (string.IsNullOrWhiteSpace(number))
            {
                return;
            }

            PortSipManager manager = PortSipManager.Instance;
            if (dialerMode == 0)
            {
                if (sharedPref.GetBoolean("transferFlag", false))
                {
                    manager.engine.refer(manager.CurrentSession.SessionID, number);
                }
                else
                {
                    DtmfHelper.SendDtmfCmd(sharedPref.GetString("flashCommand", DefaultCommands.FLASH) + number, sharedPref.GetInt("dtmfMode", 1));
                }
            }
            else
            {
                long sessionId = manager.engine.call(number, true, false);
                if (sessionId > 0)
                {
                    firstCall = manager.CurrentSession;
                    manager.CurrentSession = new SessionItem(sessionId, "", number);
                    addedNumber = number;
                    addedAt = DateTime.Now;
                    conferencePending = true;
                }
            }
            CloseDialer();
        }

        /// <summary>
        /// Called by PortSipManager.TerminateSession when the current call ends: a conference's added
        /// call (refused, failed or hung up) is logged and gives this screen back to the first call,
        /// still connected. False when there is none.
        /// </summary>
        public bool AddedCallEnded()
        {
            if (firstCall == null)
            {
                return false;
            }
            AddToHistory(null, addedNumber, addedAt, conference ? DateTime.Now - joinedAt : TimeSpan.Zero,
                conference ? CallStatus.OUTGOING : CallStatus.CANCELED);
            if (conference)
            {
                PortSipManager.Instance.SIPEndConference();
            }
            conferencePending = conference = false;
            PortSipManager.Instance.CurrentSession = firstCall;
            firstCall = null;
            return true;
        }

        /// <summary>
        /// Called when the other end gives a call up. One that rang with no screen (only notification
        /// 1331, which goes with it) or waited in the queue is logged as missed, with its caller.
        /// </summary>
        public static void CallGivenUp(long sessionId)
        {
            PortSipManager manager = PortSipManager.Instance;
            SessionItem item = manager.Queue.FirstOrDefault(i => i.SessionID == sessionId);
            if (item == null && Open == null && manager.CurrentSession?.SessionID == sessionId)
            {
                item = manager.CurrentSession;
                NotificationManager.FromContext(manager.context).Cancel(1331);
            }
            if (item != null)
            {
                AddToHistory(item.caller, item.callerNumber, DateTime.Now, TimeSpan.Zero, CallStatus.MISSED);
            }
        }

        /// <summary>
        /// Logs a call that has no screen of its own, under the device or PBX contact of its number,
        /// else the given name, else the number.
        /// </summary>
        static void AddToHistory(string displayName, string number, DateTime date, TimeSpan duration, CallStatus status)
        {
            ContactShared contact = ContactManager.Instance.GetContactByNumber(number);
            CallHistoryManager.Instance.AddToHistory(number, date, duration,
                contact != null ? contact.Name : (string.IsNullOrWhiteSpace(displayName) ? number : displayName), status, contact?.Image);
        }

        protected void AddToHistory()
        {
            TimeSpan duration = answeredAt == null ? TimeSpan.Zero : DateTime.Now - answeredAt.Value;
            CallHistoryManager.Instance.AddToHistory(Number, startDate, duration, ContactName,
                HistoryStatus(answeredAt != null), contactImg);
        }

        // The call is logged as the screen finishes, before the screen below resumes and reads the log.
        protected override void OnPause()
        {
            if (IsFinishing && !logged)
            {
                logged = true;
                AddToHistory();
            }
            base.OnPause();
        }

        protected override void OnDestroy()
        {
            if (!CallEnded)
            {
                CallEnded = true;
                PortSipManager.Instance.HangUp();
            }
            if (firstCall != null)
            {
                AddedCallEnded();
                PortSipManager.Instance.HangUp();
            }
            actions1.SetLoudspeakerOff();
            audioManager.SpeakerphoneOn = false;
            if (!logged)
            {
                AddToHistory();
            }
            base.OnDestroy();
        }
    }
}

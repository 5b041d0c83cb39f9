/*
 * First page of call controls: mute, loudspeaker, keypad, and transfer. Each handler updates its
 * own button colour and local flag, then drives the host activity (CallActivity or
 * CallIncomingActivity) or the PortSIP engine. SetLoudspeakerOn and SetLoudspeakerOff let other
 * code change speaker state and keep this fragment's flag and highlight in step.
 */
using Android.Graphics;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using System;

namespace Tallelio.Droid.Fragments
{
    public class CallActions1Fragment : Fragment
    {
        ImageView btnTransfer;
        ImageView btnMic;
        ImageView btnSpeaker;
        ImageView btnDialer;
        LinearLayout llActions1;
        /// <summary>
        /// Both flags start false and are flipped on each tap. They reflect only the changes made
        /// through this fragment.
        /// </summary>
        bool micMuted;
        bool loudspeaker;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.control_panel_1, container, false);
            btnMic = view.FindViewById<ImageView>(Resource.Id.btnMic);
            btnMic.Click += BtnMic_Click;
            btnMic.SetColorFilter(Color.ParseColor("#bbcad2"));

            btnDialer = view.FindViewById<ImageView>(Resource.Id.btnTecladoNumerico);
            btnDialer.Click += BtnDialer_Click;
            btnDialer.SetColorFilter(Color.ParseColor("#bbcad2"));

            btnSpeaker = view.FindViewById<ImageView>(Resource.Id.btnSpeaker);
            btnSpeaker.Click += BtnSpeaker_Click;
            btnSpeaker.SetColorFilter(Color.ParseColor("#bbcad2"));

            btnTransfer = view.FindViewById<ImageView>(Resource.Id.btnTransferCall);
            btnTransfer.Click += BtnTransfer_Click;
            btnTransfer.SetColorFilter(Color.ParseColor("#bbcad2"));

            llActions1 = view.FindViewById<LinearLayout>(Resource.Id.llActions1);

            // Tapping the panel background asks the host to hide its pager, the same way as on the
            // second controls page.
            view.Click += (s, e) =>
            {
                if (Activity is CallActivity)
                {
                    CallActivity ca = Activity as CallActivity;
                    ca.hidePager();
                }
                else
                {
                    CallIncomingActivity cia = Activity as CallIncomingActivity;
                    cia.hidePager();
                }
            }; 
            return view;
        }

        /// <summary>
        /// Hides the pager and toggles the dialer: shown becomes gone, gone becomes visible.
        /// </summary>
        private void BtnDialer_Click(object sender, EventArgs e)
        {
            if (Activity is CallActivity)
            {
                CallActivity ca = (CallActivity)Activity;
                ca.ChangeViewPagerVisibility(ViewStates.Gone);
                ca.llDialer.Visibility = ca.llDialer.IsShown ? ViewStates.Gone : ViewStates.Visible;
            }
            else
            {
                CallIncomingActivity cia = (CallIncomingActivity)Activity;
                cia.ChangeViewPagerVisibility(ViewStates.Gone);
                cia.llDialer.Visibility = cia.llDialer.IsShown ? ViewStates.Gone : ViewStates.Visible;
            }

        }

        /// <summary>
        /// Same as the keypad toggle, and also opens the host's transfer/conference view in mode 0.
        /// </summary>
        private void BtnTransfer_Click(object sender, EventArgs e)
        {
            if (Activity is CallActivity)
            {
                CallActivity ca = (CallActivity)Activity;
                ca.ChangeViewPagerVisibility(ViewStates.Gone);
                ca.llDialer.Visibility = ca.llDialer.IsShown ? ViewStates.Gone : ViewStates.Visible;
                ca.ShowTransferOrConference(0);
            }
            else
            {
                CallIncomingActivity cia = (CallIncomingActivity)Activity;
                cia.ChangeViewPagerVisibility(ViewStates.Gone);
                cia.llDialer.Visibility = cia.llDialer.IsShown ? ViewStates.Gone : ViewStates.Visible;
                cia.ShowTransferOrConference(0);
            }
        }

        private void BtnSpeaker_Click(object sender, EventArgs e)
        {
            loudspeaker = !loudspeaker;
            if (loudspeaker)
            {
                this.btnSpeaker.SetColorFilter(Color.ParseColor("#00a95a"));
            }
            else
            {
                this.btnSpeaker.SetColorFilter(Color.ParseColor("#bbcad2"));
            }

            // Android's speakerphone routing on the host's AudioManager and the PortSIP
            // loudspeaker status are both set to the same value. The two type checks are separate,
            // so only the matching host is updated.
            if (Activity is CallActivity)
            {
                CallActivity ca = (CallActivity)Activity;
                ca.audioManager.SpeakerphoneOn = loudspeaker;
            }
            if (Activity is CallIncomingActivity)
            {
                CallIncomingActivity cia = (CallIncomingActivity)Activity;
                cia.audioManager.SpeakerphoneOn = loudspeaker;
            }

            PortSipManager.Instance.engine.setLoudspeakerStatus(loudspeaker);
        }

        private void BtnMic_Click(object sender, EventArgs e)
        {
            micMuted = !micMuted;
            if (micMuted)
            {
                this.btnMic.SetImageResource(Resource.Drawable.ic_mute_on);
                this.btnMic.SetColorFilter(Color.ParseColor("#00a95a"));
            }
            else
            {
                this.btnMic.SetImageResource(Resource.Drawable.ic_mute_off);
                this.btnMic.SetColorFilter(Color.ParseColor("#bbcad2"));
            }
            // Only the second flag follows micMuted. The other three flags are always false, so
            // only this one mute setting is applied to the current session.
            var ret = PortSipManager.Instance.engine.muteSession(PortSipManager.Instance.CurrentSession.SessionID, false, micMuted, false, false);
        }

        /// <summary>
        /// No null check here. If this is called before OnCreateView, SetColorFilter throws and the
        /// exception is caught and logged. The engine call is then skipped, although the flag is
        /// already true.
        /// </summary>
        public void SetLoudspeakerOn()
        {
            try
            {
                loudspeaker = true;
                this.btnSpeaker.SetColorFilter(Color.ParseColor("#00a95a"));
                PortSipManager.Instance.engine.setLoudspeakerStatus(loudspeaker);
            }catch (Exception ex)
            {
                System.Console.WriteLine("Error: " + ex.Message);
            }
        }

        /// <summary>
        /// Unlike SetLoudspeakerOn, a null btnSpeaker is tolerated. The flag and the engine are
        /// still turned off even before the view exists.
        /// </summary>
        public void SetLoudspeakerOff()
        {
            try
            {
                loudspeaker = false;
                if (btnSpeaker != null)
                {
                    this.btnSpeaker.SetColorFilter(Color.ParseColor("#bbcad2"));
                }
                PortSipManager.Instance.engine.setLoudspeakerStatus(loudspeaker);
            }catch (Exception ex)
            {
                System.Console.WriteLine("Error: " + ex.Message);
            }

        }
    }
}

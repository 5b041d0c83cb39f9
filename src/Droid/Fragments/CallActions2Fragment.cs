/*
 * Second page of call controls: add/conference, hold, and record. The host activity is always
 * treated as either CallActivity or CallIncomingActivity. Hold and conference either send DTMF
 * command strings built from preferences through DtmfHelper, or call the PortSIP engine directly.
 * A preference flag picks which. All engine calls act on PortSipManager.Instance.CurrentSession,
 * so a call session must exist before these buttons are used.
 */
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Preferences;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using Tallelio.Shared;
using System;

namespace Tallelio.Droid.Fragments
{
    public class CallActions2Fragment : Fragment
    {
        /// <summary>
        /// True while the call is not held. It starts true, so the first tap on the hold button
        /// places the call on hold.
        /// </summary>
        private bool play = true;
        ImageView btnPausePlay;
        ImageView btnAdd;
        ImageView btnRecord;
        ISharedPreferences sharedPref;
        /// <summary>
        /// Recording state as this fragment believes it. It is flipped on each tap and can be
        /// forced on by SetRecordOn.
        /// </summary>
        bool record;
        /// <summary>
        /// Only decides the highlight colour of btnAdd. It does not follow whether a conference is
        /// actually active.
        /// </summary>
        bool conference = false;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.control_panel_2, container, false);
            sharedPref = PreferenceManager.GetDefaultSharedPreferences(Activity);
            LinearLayout llAdd = view.FindViewById<LinearLayout>(Resource.Id.llAdd);
            btnAdd = view.FindViewById<ImageView>(Resource.Id.btnAdd);
            // When "isDalreRa" is false or missing, the whole add row is hidden and btnAdd never
            // gets a click handler.
            if (!sharedPref.GetBoolean("isDalreRa", false))
            {
                llAdd.Visibility = ViewStates.Gone;
            }
            else
            {
                btnAdd.Click += BtnAdd_Click;
                btnAdd.SetColorFilter(Color.ParseColor("#bbcad2"));
            }
            btnPausePlay = view.FindViewById<ImageView>(Resource.Id.btnPausePlay);
            btnPausePlay.Click += BtnPausePlay_Click;
            btnPausePlay.SetColorFilter(Color.ParseColor("#bbcad2"));
            btnRecord = view.FindViewById<ImageView>(Resource.Id.btnRecord);
            btnRecord.Click += BtnRecord_Click;
            btnRecord.SetColorFilter(Color.ParseColor("#bbcad2"));
            // Tapping the panel background asks the host to hide its pager. Any host that is not
            // CallActivity is assumed to be CallIncomingActivity.
            view.Click += (s, e) =>
            {
                if (Activity is CallActivity)
                {
                    CallActivity ca =  Activity as CallActivity;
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

        private void BtnAdd_Click(object sender, EventArgs e)
        {
            // The highlight flips before the command is sent. If sending fails inside the try, the
            // button stays toggled and the error is only written to the console.
            conference = !conference;
            if (conference)
            {
                this.btnAdd.SetColorFilter(Color.ParseColor("#00a95a"));
            }
            else
            {
                this.btnAdd.SetColorFilter(Color.ParseColor("#bbcad2"));
            }
            try
            {
                ISharedPreferences SharedPref = PreferenceManager.GetDefaultSharedPreferences(Activity);
                bool hasConfe = SharedPref.GetBoolean("conferenceFlag", false);
                string FLASH = SharedPref.GetString("flashCommand", DefaultCommands.FLASH);
                string confCmd = SharedPref.GetString("conferenceCommand", DefaultCommands.CONFERENCE);
                int mode = sharedPref.GetInt("dtmfMode", 1);
                // With "conferenceFlag" off, the flash command followed by the conference command
                // is sent as DTMF. With defaults that is DefaultCommands.FLASH +
                // DefaultCommands.CONFERENCE, sent with dtmfMode 1.
                if (!hasConfe)
                {
                    DtmfHelper.SendDtmfCmd(FLASH + confCmd, mode);
                }
                else
                {
                    // With "conferenceFlag" on, the pager is hidden, the dialer is toggled, and
                    // the host opens its target screen in mode 1. CallActions1Fragment uses mode 0
                    // for transfer.
                    if (Activity is CallActivity)
                    {
                        CallActivity ca = (CallActivity)Activity;
                        ca.ChangeViewPagerVisibility(ViewStates.Gone);
                        ca.llDialer.Visibility = ca.llDialer.IsShown ? ViewStates.Gone : ViewStates.Visible;
                        ca.ShowTransferOrConference(1);
                    }
                    else
                    {
                        CallIncomingActivity cia = (CallIncomingActivity)Activity;
                        cia.ChangeViewPagerVisibility(ViewStates.Gone);
                        cia.llDialer.Visibility = cia.llDialer.IsShown ? ViewStates.Gone : ViewStates.Visible;
                        cia.ShowTransferOrConference(1);
                    }

                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
        }

        private void BtnPausePlay_Click(object sender, EventArgs e)
        {
            // dar hold
            play = !play;
            // The host's Paused flag is kept as the inverse of play, so the activity sees the hold
            // state.
            if (Activity is CallActivity)
            {
                ((CallActivity)Activity).Paused = !play;
            }
            else
            {
                ((CallIncomingActivity)Activity).Paused = !play;
            }

            // When "retentionFlag" is off, hold and resume are sent as DTMF: flash plus
            // "rentationCommand" (default "4") to hold, and flash plus "captureRentationCommand"
            // (default "54") to resume.
            string ENABLE_REV = sharedPref.GetString("captureRentationCommand", "54");
            string DISABLE_REV = sharedPref.GetString("rentationCommand", "4");
            int mode = sharedPref.GetInt("dtmfMode", 1);
            string FLASH = sharedPref.GetString("flashCommand", DefaultCommands.FLASH);
            if (!play)
            {

                this.btnPausePlay.SetColorFilter(this.Resources.GetColor(Resource.Color.ic_secondary));


                this.btnPausePlay.SetImageResource(Resource.Drawable.ic_mute_on);
                if (!sharedPref.GetBoolean("retentionFlag", false))
                {
                    DtmfHelper.SendDtmfCmd(FLASH + DISABLE_REV, mode);
                   
                }
                else
                {
                    // When "retentionFlag" is on, the PortSIP engine holds and resumes the current
                    // session directly.
                    PortSipManager.Instance.engine.hold(PortSipManager.Instance.CurrentSession.SessionID);
                }
                

            }
            else
            {
                this.btnPausePlay.SetColorFilter(Color.ParseColor("#bbcad2"));
           
                    this.btnPausePlay.SetImageResource(Resource.Drawable.ic_mute_off);
                if (!sharedPref.GetBoolean("retentionFlag", false))
                {
                    DtmfHelper.SendDtmfCmd(FLASH + ENABLE_REV, mode);
                }else
                {
                    PortSipManager.Instance.engine.unHold(PortSipManager.Instance.CurrentSession.SessionID);
                }
            }
        }

        private void BtnRecord_Click(object sender, EventArgs e)
        {
            record = !record;

            try
            {
                if (record)
                {
                    this.btnRecord.SetColorFilter(Android.Graphics.Color.Red);
                    // Records both directions of audio for the current session to a WAV file, with
                    // no video. The path and name come from PortSipManager. A failing return code
                    // turns the button back off.
                    var recordFilePath = PortSipManager.Instance.GetRecordPath();
                    var recordFileName = PortSipManager.Instance.GetRecordFileName(true, false);
                    var ret = PortSipManager.Instance.engine.startRecord(PortSipManager.Instance.CurrentSession.SessionID, recordFilePath, recordFileName,
                        false, PortSIP.AUDIO_RECORDING_FILEFORMAT.AUDIO_RECORDING_FILEFORMAT_WAV,
                        PortSIP.RECORD_MODE.RECORD_MODE_BOTH,
                        PortSIP.VIDEOCODEC_TYPE.VIDEO_CODEC_NONE, PortSIP.RECORD_MODE.RECORD_MODE_NONE);
                    System.Console.WriteLine(ret);
                    if (ret != 0)
                    {
                        record = false;
                        this.btnRecord.SetColorFilter(Color.ParseColor("#bbcad2"));
                    }
                }
                else
                {
                    this.btnRecord.SetColorFilter(Color.ParseColor("#bbcad2"));
                    // Stops recording on the same current session. The button colour has already
                    // been reset before this call.
                    PortSipManager.Instance.engine.stopRecord(PortSipManager.Instance.CurrentSession.SessionID);
                }

            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Lets the host mark recording as on without starting it. The next tap on btnRecord then
        /// flips record to false and stops recording. Call this only after OnCreateView, since
        /// btnRecord is assigned there.
        /// </summary>
        public void SetRecordOn()
        {
            record = true;
            this.btnRecord.SetColorFilter(Android.Graphics.Color.Red);
        }
    }


}

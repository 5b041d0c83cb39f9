/*
 * A full-screen portrait keypad that sends each pressed key as a DTMF digit on PortSipManager's
 * current session and appends it to a number field. Twelve key images call DigitClick with a
 * position from 0 to 11. That same position picks both the character added to the field and the
 * tone that PlayDtmf plays and sends. A long press on 0 adds "+", the delete key removes the last
 * character, and a long press on delete clears the field. Every key press flashes its image for
 * 100 ms.
 */
using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Support.V7.App;
using Android.Util;
using Android.Views;
using Android.Widget;
using Microsoft.AppCenter.Analytics;
using Tallelio.Shared;
using Plugin.Settings;
using System;
using Android.Provider;

namespace Tallelio.Droid
{
    [Activity(Label = "Teclado", ScreenOrientation = ScreenOrientation.Portrait)]
    public class DialerActivity : AppCompatActivity
    {
        /// <summary>
        /// Holds the typed keys; every handler that changes it moves the cursor to the end
        /// afterwards.
        /// </summary>
        AutoCompleteTextView actvNumber;
        HorizontalScrollView scrollView;
        /// <summary>
        /// Read once in OnCreate, so a later change to the stored preference only takes effect when
        /// the activity is created again.
        /// </summary>
        PortSIP.DTMF_METHOD DTMFMethod;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Create your application here
            SetContentView(Resource.Layout.fragment_keypad3);
            Window.AddFlags(WindowManagerFlags.Fullscreen);

            var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);

            //Toolbar will now take on default Action Bar characteristics
            SetSupportActionBar(toolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);

            var btnCall = FindViewById<ImageButton>(Resource.Id.buttonCall);
            // The call button is hidden, and nothing in this activity places a call; keys only
            // send tones on the existing session.
            btnCall.Visibility = ViewStates.Gone;

            actvNumber = FindViewById<AutoCompleteTextView>(Resource.Id.ACTVNumber);
            // The stored int is cast straight to PortSIP.DTMF_METHOD, and 1 is used when the
            // "dtmfMode" key has never been written.
            DTMFMethod = (PortSIP.DTMF_METHOD)Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(this).GetInt("dtmfMode", 1);

            var clickDelete = FindViewById<ImageView>(Resource.Id.buttondelete);
            clickDelete.Click += BtnDelete_Click;
            clickDelete.LongClick += BtnDelete_LongClick;

            // Position mapping: keys 1 to 9 use positions 0 to 8, star uses 9, zero uses 10 and
            // hash uses 11.
            ImageView iv1 = FindViewById<ImageView>(Resource.Id.button1);
            iv1.Click += (a, c) => { DigitClick(0, iv1); };
            ImageView iv2 = FindViewById<ImageView>(Resource.Id.button2);
            iv2.Click += (a, c) => { DigitClick(1, iv2); };
            ImageView iv3 = FindViewById<ImageView>(Resource.Id.button3);
            iv3.Click += (a, c) => { DigitClick(2, iv3); };
            ImageView iv4 = FindViewById<ImageView>(Resource.Id.button4);
            iv4.Click += (a, c) => { DigitClick(3, iv4); };
            ImageView iv5 = FindViewById<ImageView>(Resource.Id.button5);
            iv5.Click += (a, c) => { DigitClick(4, iv5); };
            ImageView iv6 = FindViewById<ImageView>(Resource.Id.button6);
            iv6.Click += (a, c) => { DigitClick(5, iv6); };
            ImageView iv7 = FindViewById<ImageView>(Resource.Id.button7);
            iv7.Click += (a, c) => { DigitClick(6, iv7); };
            ImageView iv8 = FindViewById<ImageView>(Resource.Id.button8);
            iv8.Click += (a, c) => { DigitClick(7, iv8); };
            ImageView iv9 = FindViewById<ImageView>(Resource.Id.button9);
            iv9.Click += (a, c) => { DigitClick(8, iv9); };
            ImageView ivStar = FindViewById<ImageView>(Resource.Id.buttonStar);
            ivStar.Click += (a, c) => { DigitClick(9, ivStar); };
            ImageView iv0 = FindViewById<ImageView>(Resource.Id.button0);
            iv0.Click += (a, c) => { DigitClick(10, iv0); };
            // Zero is the only key with a long press, which adds "+" through DigitLongClick.
            iv0.LongClick += (a, c) => { DigitLongClick(10, iv0); };
            ImageView ivHash = FindViewById<ImageView>(Resource.Id.buttonHash);
            ivHash.Click += (a, c) => { DigitClick(11, ivHash); };
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        private void DigitLongClick(int position, ImageView v)
        {
            // The tone for position 10 (digit 0) is still played and sent before "+" is appended.
            PlayDtmf(position);

            if (position == 10)
            {
                actvNumber.Text += "+";
                actvNumber.SetSelection(actvNumber.Text.Length);
            }

            v.SetColorFilter(Resources.GetColor(Resource.Color.overlayOpacyPrimaryColor));
            // The tinted overlay is removed 100 ms later by a Handler created on the UI thread,
            // which gives the press a short flash.
            new Handler().PostDelayed(() => { v.SetColorFilter(null); }, 100);
        }
        private void DigitClick(int position, ImageView v)
        {
            PlayDtmf(position);

            // For example, position 4 falls into the last branch and appends "5", while positions
            // 9, 10 and 11 append "*", "0" and "#".
            if (position == 9)
                actvNumber.Text += "*";
            else if (position == 11)
                actvNumber.Text += "#";
            else if (position == 10)
                actvNumber.Text += "0";
            else
                actvNumber.Text += (position + 1).ToString();

            v.SetColorFilter(Resources.GetColor(Resource.Color.overlayOpacyPrimaryColor));
            new Handler().PostDelayed(() => { v.SetColorFilter(null); }, 100);

            actvNumber.SetSelection(actvNumber.Text.Length);
        }

        private void PlayDtmf(int dialerPos)
        {
            // The local tone follows the system "dial pad tone" setting, which is read on every
            // press.
            var dtmfToneEnabled = (Settings.System.GetInt(this.ContentResolver, Settings.System.DtmfToneWhenDialing) == 1);

            var audioManager = (AudioManager)GetSystemService(AudioService);
            var currentVolume = audioManager.GetStreamVolume(Stream.Dtmf);
            // Maps the DTMF stream volume to a 0 to 100 tone volume, taking 15 as the maximum; for
            // example, 7 gives 700 / 15 = 46 with integer division.
            var toneVolume = (100 * currentVolume) / 15;
            // A new generator is created for each press on the voice call stream and released at
            // the end of this method.
            ToneGenerator toneGen = new ToneGenerator(Stream.VoiceCall, toneVolume);

            // DTMFTone is the value handed to the engine: digits 1 to 9 as themselves, 0 for zero,
            // 10 for star and 11 for hash.
            int DTMFTone = 0;
            switch (dialerPos)
            {
                case 0:
                    if (dtmfToneEnabled)
                        toneGen.StartTone(Tone.Dtmf1, 120);
                    DTMFTone = 1;
                    break;

                case 1:
                    if (dtmfToneEnabled)
                        toneGen.StartTone(Tone.Dtmf2, 120);
                    DTMFTone = 2;
                    break;

                case 2:
                    if (dtmfToneEnabled)
                        toneGen.StartTone(Tone.Dtmf3, 120);
                    DTMFTone = 3;
                    break;

                case 3:
                    if (dtmfToneEnabled)
                        toneGen.StartTone(Tone.Dtmf4, 120);
                    DTMFTone = 4;
                    break;

                case 4:
                    if (dtmfToneEnabled)
                        toneGen.StartTone(Android.Media.Tone.Dtmf5, 120);
                    DTMFTone = 5;
                    break;

                case 5:
                    if (dtmfToneEnabled)
                        toneGen.StartTone(Android.Media.Tone.Dtmf6, 120);
                    DTMFTone = 6;
                    break;

                case 6:
                    if (dtmfToneEnabled)
                        toneGen.StartTone(Android.Media.Tone.Dtmf7, 120);
                    DTMFTone = 7;
                    break;

                case 7:
                    if (dtmfToneEnabled)
                        toneGen.StartTone(Android.Media.Tone.Dtmf8, 120);
                    DTMFTone = 8;
                    break;

                case 8:
                    if (dtmfToneEnabled)
                        toneGen.StartTone(Android.Media.Tone.Dtmf9, 120);
                    DTMFTone = 9;
                    break;

                case 9:
                    if (dtmfToneEnabled)
                        toneGen.StartTone(Android.Media.Tone.DtmfS, 120);
                    DTMFTone = 10;
                    break;

                case 10:
                    if (dtmfToneEnabled)
                        toneGen.StartTone(Android.Media.Tone.Dtmf0, 120);
                    DTMFTone = 0;
                    break;

                case 11:
                    if (dtmfToneEnabled)
                        toneGen.StartTone(Android.Media.Tone.DtmfP, 120);
                    DTMFTone = 11;
                    break;
            }

            // The digit is sent on the current session whether or not the local tone played, using
            // the method read in OnCreate.
            PortSipManager.Instance.engine.sendDtmf(PortSipManager.Instance.CurrentSession.SessionID,
                DTMFMethod, DTMFTone, 160, true);

            toneGen.Release();
        }

        void BtnDelete_LongClick(object sender, View.LongClickEventArgs e)
        {
            // A long press on delete empties the whole field.
            actvNumber.Text = "";
            ImageView image = sender as ImageView;
            image.SetColorFilter(Resources.GetColor(Resource.Color.overlayOpacyPrimaryColor));
            new Handler().PostDelayed(() => { image.SetColorFilter(null); }, 100);
        }
        void BtnDelete_Click(object sender, EventArgs e)
        {
            // The length check keeps Substring from getting -1 on an empty field; for example,
            // "123" becomes "12".
            if (actvNumber.Text.Length > 0)
            {
                actvNumber.Text = actvNumber.Text.Substring(0, actvNumber.Text.Length - 1);
                actvNumber.SetSelection(actvNumber.Text.Length);
            }
            ImageView image = sender as ImageView;
            image.SetColorFilter(Resources.GetColor(Resource.Color.overlayOpacyPrimaryColor));
            new Handler().PostDelayed(() => { image.SetColorFilter(null); }, 100);
        }
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                this.Finish();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }
    }
}

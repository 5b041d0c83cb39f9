/*
 * Drives a phone dialer screen with a twelve-key image keypad, a number field, a delete button and
 * buttons for voice, video and voicemail calls, each call launching CallActivity with "number" and
 * "hasVideo" extras. Whether the keys and call buttons act depends on the shared auth singleton
 * being connected and on the SIP manager's registration flag. The fragment mirrors that flag in
 * its own Registered field, which handlers attached to the engine listeners in OnCreateView keep
 * current and OnDestroyView detaches. OnResume and RegisterSuccess reset the number field's text,
 * size and focusability to match the connection state. An unread voicemail count read from default
 * shared preferences drives a badge.
 */
using System;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Android.Preferences;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using Tallelio.Droid.Activities;
using Tallelio.Shared;

namespace Tallelio.Droid
{
    public class DialerFragment : Android.Support.V4.App.Fragment
    {
        public string NumberToShow;
        /// <summary>
        /// Local copy of the registration state, consulted only by DigitClick; it is seeded in
        /// OnCreateView, resynced in OnResume when connected, and flipped by the register success
        /// and failure handlers.
        /// </summary>
        bool Registered = false;
        public EditText tvNumber;
        ImageButton btnCall;
        ImageView btnDelete;
        ImageButton btnVideoCall;
        ImageButton btnVoice;
        TextView tvVoice;
        /// <summary>
        /// Static, so the last dialed number outlives any one fragment instance; pressing a call
        /// button with an empty field refills the field with it instead of dialing.
        /// </summary>
        static string LastNumber = "";
        ISharedPreferences sharedPref;
        /// <summary>
        /// The handlers are kept in fields so OnDestroyView can remove the very same delegate
        /// instances; a newly written lambda would not match and would stay subscribed.
        /// </summary>
        EventHandler registerFailed, registerSuccess, messagesUpdated;
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            View view = inflater.Inflate(Resource.Layout.TabFragment1, container, false);
            sharedPref = PreferenceManager.GetDefaultSharedPreferences(Activity);
            // Seeds the flag from the current state, since the handlers attached below only react
            // to events raised after they are subscribed.
            if (AuthManagerSingleton.Instance.IsConnected() && PortSipManager.Instance.SIPRegistered)
            {
                Registered = true;
            }
            // Assigning inside the += expression both stores the lambda in its field and
            // subscribes it.
            PortSipManager.Instance.engineListeners.RegisterFailed += registerFailed = (sender, e) =>
            {
                Registered = false;

            };
            PortSipManager.Instance.engineListeners.RegisterSuccess += registerSuccess = (sender, e) =>
            {
                Registered = true;
            };
            tvNumber = view.FindViewById<EditText>(Resource.Id.tvNumber);
            // Keeps the soft keyboard from opening when the field takes focus, so characters come
            // only from the on-screen keypad while the user can still place the cursor.
            tvNumber.ShowSoftInputOnFocus = false;
            btnDelete = view.FindViewById<ImageView>(Resource.Id.btnDelete);
            btnDelete.Click += BtnDelete_Click;
            btnDelete.LongClick += BtnDelete_LongClick;

            btnVoice = view.FindViewById<ImageButton>(Resource.Id.btnVoice);
            btnVoice.Click += BtnVoice_Click;
            tvVoice = view.FindViewById<TextView>(Resource.Id.tvVoice);

            // The badge is set once now and refreshed every time the engine reports that messages
            // were updated.
            UpdateMessagesBadge();
            PortSipManager.Instance.engineListeners.MessagesUpdated += messagesUpdated = (sender, e) =>
            {
                UpdateMessagesBadge();
            };

            btnCall = view.FindViewById<ImageButton>(Resource.Id.btnCall);
            btnCall.Click += BtnCall_Click;

            btnVideoCall = view.FindViewById<ImageButton>(Resource.Id.btnVideoCall);
            btnVideoCall.Click += BtnVideoCall_Click;

            // Keypad positions are zero-based: iv1 to iv9 pass 0 to 8, star passes 9, zero passes
            // 10 and hash passes 11; DigitClick maps them back to characters, so position 4
            // becomes "5".
            var iv1 = view.FindViewById<ImageView>(Resource.Id.iv1);
            iv1.SetColorFilter(Resources.GetColor(Resource.Color.colorIconDialer));
            iv1.Click += delegate (object a, EventArgs c)
            {
                DigitClick(0, iv1);
            };

            var iv2 = view.FindViewById<ImageView>(Resource.Id.iv2);
            iv2.SetColorFilter(Resources.GetColor(Resource.Color.colorIconDialer));
            iv2.Click += delegate (object a, EventArgs c)
            {
                DigitClick(1, iv2);
            };

            var iv3 = view.FindViewById<ImageView>(Resource.Id.iv3);
            iv3.SetColorFilter(Resources.GetColor(Resource.Color.colorIconDialer));
            iv3.Click += delegate (object a, EventArgs c)
            {
                DigitClick(2, iv3);
            };

            var iv4 = view.FindViewById<ImageView>(Resource.Id.iv4);
            iv4.SetColorFilter(Resources.GetColor(Resource.Color.colorIconDialer));
            iv4.Click += delegate (object a, EventArgs c)
            {
                DigitClick(3, iv4);
            };

            var iv5 = view.FindViewById<ImageView>(Resource.Id.iv5);
            iv5.SetColorFilter(Resources.GetColor(Resource.Color.colorIconDialer));
            iv5.Click += delegate (object a, EventArgs c)
            {
                DigitClick(4, iv5);
            };

            var iv6 = view.FindViewById<ImageView>(Resource.Id.iv6);
            iv6.SetColorFilter(Resources.GetColor(Resource.Color.colorIconDialer));
            iv6.Click += delegate (object a, EventArgs c)
            {
                DigitClick(5, iv6);
            };

            var iv7 = view.FindViewById<ImageView>(Resource.Id.iv7);
            iv7.SetColorFilter(Resources.GetColor(Resource.Color.colorIconDialer));
            iv7.Click += delegate (object a, EventArgs c)
            {
                DigitClick(6, iv7);
            };

            var iv8 = view.FindViewById<ImageView>(Resource.Id.iv8);
            iv8.SetColorFilter(Resources.GetColor(Resource.Color.colorIconDialer));
            iv8.Click += delegate (object a, EventArgs c)
            {
                DigitClick(7, iv8);
            };

            var iv9 = view.FindViewById<ImageView>(Resource.Id.iv9);
            iv9.SetColorFilter(Resources.GetColor(Resource.Color.colorIconDialer));
            iv9.Click += delegate (object a, EventArgs c)
            {
                DigitClick(8, iv9);
            };



            var ivStar = view.FindViewById<ImageView>(Resource.Id.ivStar);
            ivStar.SetColorFilter(Resources.GetColor(Resource.Color.colorIconDialer));
            ivStar.Click += delegate (object a, EventArgs c)
            {
                DigitClick(9, ivStar);
            };

            var iv0 = view.FindViewById<ImageView>(Resource.Id.iv0);
            iv0.SetColorFilter(Resources.GetColor(Resource.Color.colorIconDialer));
            iv0.Click += delegate (object a, EventArgs c)
            {
                DigitClick(10, iv0);
            };
            // A long press on zero is how a plus sign is entered; see DigitLongClick.
            iv0.LongClick += delegate (object a, View.LongClickEventArgs c)
            {
                DigitLongClick(10, iv0);
            };

            var ivHash = view.FindViewById<ImageView>(Resource.Id.ivHash);
            ivHash.SetColorFilter(Resources.GetColor(Resource.Color.colorIconDialer));
            ivHash.Click += delegate (object a, EventArgs c)
            {
                DigitClick(11, ivHash);
            };

            return view;
        }
        /// <summary>
        /// Detaches the three handlers so the singleton's listeners no longer reference this
        /// fragment once its view is gone.
        /// </summary>
        public override void OnDestroyView()
        {
            PortSipManager.Instance.engineListeners.RegisterFailed -= registerFailed;
            PortSipManager.Instance.engineListeners.RegisterSuccess -= registerSuccess;
            PortSipManager.Instance.engineListeners.MessagesUpdated -= messagesUpdated;
            base.OnDestroyView();
        }
        /// <summary>
        /// Shows the unread count only when it is nonzero and SIP is registered; for example, 3
        /// unread while registered shows "3", and 3 unread while unregistered hides the badge. It
        /// returns early before the view exists, because RegisterSuccess can call it at that point.
        /// Any exception is written to the console and otherwise ignored.
        /// </summary>
        void UpdateMessagesBadge()
        {
            if (tvVoice == null)
                return;
            try
            {
                int messagesUnread = PreferenceManager.GetDefaultSharedPreferences(Activity).GetInt("messagesUnread", 0);
                if (messagesUnread == 0 || !PortSipManager.Instance.SIPRegistered)
                {
                    tvVoice.Visibility = ViewStates.Gone;
                }
                else
                {
                    tvVoice.Visibility = ViewStates.Visible;
                    tvVoice.Text = messagesUnread.ToString();
                }
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Reaches voicemail by placing an audio call to the access code stored under
        /// "voiceMailCommand", which defaults to "#87"; it does nothing unless the user is
        /// connected and registered.
        /// </summary>
        void BtnVoice_Click(object sender, EventArgs e)
        {
            ISharedPreferences sharedPref = PreferenceManager.GetDefaultSharedPreferences(Activity);
            if (AuthManagerSingleton.Instance.IsConnected() && PortSipManager.Instance.SIPRegistered)
            {
                string voiceMailCommand = sharedPref.GetString("voiceMailCommand", "#87");
                Intent intent = new Intent(Activity, typeof(CallActivity));
                intent.PutExtra("number", voiceMailCommand);
                intent.PutExtra("hasVideo", false);
                StartActivity(intent);
            }
        }

        /// <summary>
        /// When the "videoWIFIOnly" preference is true, which is also its default, the video call
        /// starts only if the active network is Wi-Fi, and any other network type shows a toast.
        /// With no active network at all, nothing happens and no message appears.
        /// </summary>
        void BtnVideoCall_Click(object sender, EventArgs e)
        {
            bool wifiOnly = PreferenceManager.GetDefaultSharedPreferences(Activity).GetBoolean("videoWIFIOnly", true);
            if (wifiOnly)
            {
                var connMgr = (ConnectivityManager)Activity.GetSystemService(Context.ConnectivityService);
                var networkInfo = connMgr.ActiveNetworkInfo;
                if (networkInfo != null)
                {
                    if (networkInfo.Type == ConnectivityType.Wifi)
                    {
                        videoCall();
                    }
                    else
                    {
                        Toast.MakeText(Activity, "Chamada de vídeo habilitada somente conectado a Wifi.", ToastLength.Long).Show();
                        return;
                    }
                }
            }else
            {
                videoCall();
            }
        }

        /// <summary>
        /// With a non-blank number, this remembers it in LastNumber and launches CallActivity with
        /// hasVideo true. With a blank field, it restores LastNumber so that a second press redials
        /// it.
        /// </summary>
        void videoCall()
        {
            if (AuthManagerSingleton.Instance.IsConnected() && PortSipManager.Instance.SIPRegistered)
            {
                if (!string.IsNullOrWhiteSpace(tvNumber.Text))
                {
                    LastNumber = tvNumber.Text;
                    Intent intent = new Intent(Activity, typeof(CallActivity));
                    intent.PutExtra("number", tvNumber.Text);
                    intent.PutExtra("hasVideo", true);
                    StartActivity(intent);
                }else
                {
                    tvNumber.Text = LastNumber;
                }
            }
        }

        /// <summary>
        /// Same flow as videoCall except that hasVideo is false: it remembers and dials a non-blank
        /// number, or refills a blank field with LastNumber.
        /// </summary>
        void BtnCall_Click(object sender, EventArgs e)
        {
            if (AuthManagerSingleton.Instance.IsConnected() && PortSipManager.Instance.SIPRegistered)
            {
                if (!string.IsNullOrWhiteSpace(tvNumber.Text))
                {
                    LastNumber = tvNumber.Text;
                    Intent intent = new Intent(Activity, typeof(CallActivity));
                    intent.PutExtra("number", tvNumber.Text);
                    intent.PutExtra("hasVideo", false);
                    StartActivity(intent);
                }else
                {
                    tvNumber.Text = LastNumber;
                }
            }
            
        }

        /// <summary>
        /// Puts the number field into one of three states: no account configured, registered
        /// (empty, large text, editable) or not registered (status text, small, not focusable).
        /// Registered is resynced from the SIP manager in the last two states and left unchanged
        /// when there is no account.
        /// </summary>
        public override void OnResume()
        {
            System.Console.WriteLine("Log");
            if (!AuthManagerSingleton.Instance.IsConnected())
            {
                btnCall.Enabled = false;
                tvNumber.Text = "Usuário não configurado";
                tvNumber.TextSize = 16;
                tvNumber.Focusable = false;
                tvNumber.FocusableInTouchMode = false;
            }else if (PortSipManager.Instance.SIPRegistered)
            {
                btnCall.Enabled = true;
                tvNumber.Text = "";
                tvNumber.TextSize = 30;
                tvNumber.Focusable = true;
                tvNumber.FocusableInTouchMode = true;
                Registered = true;
            }
            else
            {
                btnCall.Enabled = false;
                tvNumber.Text = "Falha na conexão";
                tvNumber.TextSize = 16;
                tvNumber.Focusable = false;
                tvNumber.FocusableInTouchMode = false;
                Registered = false;
            }
            // A last invite failure of "No route to host" overrides whichever branch ran above:
            // the manager is unregistered and the field shows the failure state.
            if (PortSipManager.Instance.InviteFailureReason == "No route to host")
            {
                PortSipManager.Instance.UnregisterToServer();
                btnCall.Enabled = false;
                tvNumber.Text = "Falha na conexão";
                tvNumber.TextSize = 16;
                tvNumber.Focusable = false;
                tvNumber.FocusableInTouchMode = false;
            }
            base.OnResume();
        }
        /// <summary>
        /// Public hook that switches the field into its editable dialing state from outside the
        /// fragment; the null checks let it run before the view exists. Unlike OnResume, it does
        /// not change Registered.
        /// </summary>
        public void RegisterSuccess()
        {
            if (btnCall != null && tvNumber != null)
            {
                btnCall.Enabled = true;
                tvNumber.Text = "";
                tvNumber.TextSize = 30;
                tvNumber.Focusable = true;
                tvNumber.FocusableInTouchMode = true;
            }
            UpdateMessagesBadge();
        }
        /// <summary>
        /// Plays the tone for the position, logging any failure and carrying on. Only for position
        /// 10 (zero) does it append "+" to the end of the text, whatever the cursor position. The
        /// icon then loses its tint for 100 ms as press feedback.
        /// </summary>
        void DigitLongClick(int position, ImageView v)
        {
            if (AuthManagerSingleton.Instance.IsConnected() && PortSipManager.Instance.SIPRegistered)
            {
                try
                {
                    DtmfToneHelper.PlayTone(Activity, position);
                }
                catch (Exception e)
                {
                    System.Console.WriteLine("Error: " + e.Message);
                }
                if (position == 10)
                {
                    tvNumber.Text += "+";
                }
                v.SetColorFilter(null);
                new Handler().PostDelayed(() =>
                {
                    v.SetColorFilter(Resources.GetColor(Resource.Color.colorIconDialer));
                }, 100);
            }
        }
        /// <summary>
        /// Gated by the local Registered flag rather than by asking the managers. Positions 0 to 8
        /// become digits 1 to 9 through position + 1, so 8 gives "9"; positions 9, 10 and 11 are
        /// special-cased to "*", "0" and "#".
        /// </summary>
        void DigitClick(int position, ImageView v)
        {
            if (!Registered) 
            {
                return; 
            }
            string number = "";
            if (position == 9)
            {
                number = "*";
            }
            else if (position == 11)
            {
                number = "#";
            }
            else if (position == 10)
            {
                number = "0";
            }
            else
            {
                number = (position + 1).ToString();
            }
            System.Console.WriteLine("SELECTION : " + tvNumber.SelectionStart.ToString());
            // With focus, the character is inserted at the smaller of the selection start and end,
            // each clamped to at least 0, and the cursor moves just past it. For example, "123"
            // with the cursor at 1 and "5" pressed gives "1523" with the cursor at 2. Without
            // focus, the character is appended.
            if (tvNumber.HasFocus)
            {
                int start = Math.Max(tvNumber.SelectionStart, 0);
                int end = Math.Max(tvNumber.SelectionEnd, 0);
                tvNumber.Text = tvNumber.Text.Insert(Math.Min(start, end), number);
                tvNumber.SetSelection(Math.Min(start, end) + 1);
                System.Console.WriteLine("Has Selection");
            }
            else
            {
                tvNumber.Text += number;
                System.Console.WriteLine("No Selection");
            }
            // The tint is cleared and then restored 100 ms later through a Handler posted from
            // this UI-thread click, which gives a brief flash.
            v.SetColorFilter(null);
            try
            {
                DtmfToneHelper.PlayTone(Activity, position);
            }
            catch (Exception e)
            {
                System.Console.WriteLine("Error: " + e.Message);
            }
            new Handler().PostDelayed(() =>
            {
                v.SetColorFilter(Resources.GetColor(Resource.Color.colorIconDialer));
            }, 100);
        }

        /// <summary>
        /// A long press clears the whole field. Here the feedback is reversed compared with the
        /// keypad: the tint is applied first and removed after 100 ms.
        /// </summary>
        void BtnDelete_LongClick(object sender, View.LongClickEventArgs e)
        {
            if (AuthManagerSingleton.Instance.IsConnected() && PortSipManager.Instance.SIPRegistered)
            {
                tvNumber.Text = "";
                var image = (sender as ImageView);
                image.SetColorFilter(Resources.GetColor(Resource.Color.colorIconDialer));
                new Handler().PostDelayed(() =>
                {
                    image.SetColorFilter(null);
                }, 100);
            }
        }

        /// <summary>
        /// With focus, removes the character just before the cursor, so "1523" with the cursor at 2
        /// becomes "123" with the cursor at 1; nothing is removed at cursor 0. Without focus, it
        /// drops the last character. Only SIP registration is checked here, not the auth
        /// connection.
        /// </summary>
        void BtnDelete_Click(object sender, EventArgs e)
        {
            if (PortSipManager.Instance.SIPRegistered)
            {
                if (tvNumber.Text.Length > 0)
                {
                    if (tvNumber.HasFocus)
                    {
                        int start = Math.Max(tvNumber.SelectionStart, 0);
                        int end = Math.Max(tvNumber.SelectionEnd, 0);
                        if (Math.Min(start, end) > 0)
                        {
                            tvNumber.Text = tvNumber.Text.Remove(Math.Min(start, end) - 1, 1);
                            tvNumber.SetSelection(Math.Min(start, end) - 1);
                        }
                        System.Console.WriteLine("Has Selection");
                    }
                    else
                    {
                        tvNumber.Text = tvNumber.Text.Substring(0, tvNumber.Text.Length - 1);
                    }

                }
                var image = (sender as ImageView);
                image.SetColorFilter(Resources.GetColor(Resource.Color.colorIconDialer));
                new Handler().PostDelayed(() =>
                {
                    image.SetColorFilter(null);
                }, 100);
            }
        }
    }
}

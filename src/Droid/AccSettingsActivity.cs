/*
 * Account settings screen. On creation it fills its fields from AuthManagerSingleton and the
 * default SharedPreferences, and wires taps to sub-screens and a ringtone picker. The accept menu
 * item saves the expires, DTMF and flash preferences and, while connected, unregisters from the
 * SIP server before closing. The leave button logs out, unregisters, stops CallReceiverService,
 * wipes preferences and several in-memory managers, and restarts the app's launch activity. The
 * chosen ringtone URI is held in a field between the picker call and its result, then persisted.
 */
using Android.OS;
using Android.Content;
using Android.Widget;
using Android.App;
using Android.Views;

using Tallelio.Shared;

using Android.Graphics;

using Android.Preferences;
using Tallelio.Droid.Activities.AccSettings;

namespace Tallelio.Droid
{
    /// <summary>
    /// Portrait only; AdjustResize makes the layout shrink when the soft keyboard opens.
    /// </summary>
    [Activity(Label = "AccActivity", WindowSoftInputMode = Android.Views.SoftInput.AdjustResize, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class AccSettingsActivity : Android.Support.V7.App.AppCompatActivity
    {
        EditText etServer;
        EditText etPort;
        EditText etServerNAT;
        EditText etPortNAT;

        EditText etProtocol;

        EditText etDisplay;
        EditText etUser;

        Button btnLeave;
        EditText etExpires;
        EditText etFlash;

        Spinner spinner;

        /// <summary>
        /// Current incoming-call ringtone. OnCreate loads it, the picker receives it as both
        /// default and pre-selected value, and OnActivityResult replaces and saves it.
        /// </summary>
        Android.Net.Uri defaultUriRingtone;

        /// <summary>
        /// Assigned in OnCreate before any read. The keys used here are "expires", "protocol",
        /// "displayName", "dtmfMode", "flashCommand", "ringOnCallIncoming" and "isUnniTI".
        /// </summary>
        public ISharedPreferences SharedPref;

        /// <summary>
        /// Request code passed to StartActivityForResult and matched again in OnActivityResult to
        /// recognise the picker's reply.
        /// </summary>
        const int RQS_RINGTONEPICKER = 1;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Must come before every FindViewById below, which would otherwise find no views.
            SetContentView(Resource.Layout.Settings_Acc);

            var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);

            // SupportActionBar exists only after SetSupportActionBar. The up arrow arrives as
            // Android.Resource.Id.Home in OnOptionsItemSelected.
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.Title = "Minha Conta";

            //Configurations
            SharedPref = PreferenceManager.GetDefaultSharedPreferences(this);


            btnLeave = FindViewById<Button>(Resource.Id.btnLeave);
            etServer = FindViewById<EditText>(Resource.Id.etServer);
            etPort = FindViewById<EditText>(Resource.Id.etPort);
            etServerNAT = FindViewById<EditText>(Resource.Id.etServerNAT);
            etPortNAT = FindViewById<EditText>(Resource.Id.etPortNAT);
            etProtocol = FindViewById<EditText>(Resource.Id.etProtocol);
            etDisplay = FindViewById<EditText>(Resource.Id.etDisplay);
            etUser = FindViewById<EditText>(Resource.Id.etUser);
            etFlash = FindViewById<EditText>(Resource.Id.etFlash);
            etExpires = FindViewById<EditText>(Resource.Id.etExpires);

            btnLeave.Click += BtnLeave_Click;
            FindViewById<LinearLayout>(Resource.Id.configSettingAudio).Click += BtnAudioCodecs_Click;
            FindViewById<LinearLayout>(Resource.Id.configSettingVideoCodecs).Click += BtnVideoCodecs_Click;
            FindViewById<LinearLayout>(Resource.Id.configPreferences).Click += BtnPreferences_Click;

            FindViewById<LinearLayout>(Resource.Id.configSettingFacilities).Click += LlFacilities_Click;
            FindViewById<LinearLayout>(Resource.Id.configRings).Click += LlRings_Click;
            FindViewById<LinearLayout>(Resource.Id.configManagingApp).Click += LlManagingApp_Click;

            //Picker - Spinner
            spinner = FindViewById<Spinner>(Resource.Id.spinner_dtmf);
            // Needs the view fields above to be assigned first; the handlers read them when they
            // run.
            spinner.ItemSelected += spinner_ItemSelected;

            var adapter = ArrayAdapter.CreateFromResource(
                    this, Resource.Array.dtmf_array, Android.Resource.Layout.SimpleSpinnerItem);

            // The adapter's items come from dtmf_array. The stored "dtmfMode" value is a position
            // in this array, so reordering the array changes the meaning of saved values.
            adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            // Apply the adapter to the spinner
            spinner.Adapter = adapter;

            // Set before IsConnected and GetAuth are called on the singleton.
            AuthManagerSingleton.Instance.AppContext = ApplicationContext;

            if (AuthManagerSingleton.Instance.IsConnected())
            {
                var account_username = AuthManagerSingleton.Instance.GetAuth(AuthManagerSingleton.Instance.ACCOUNT_USERNAME_KEY);
                var ip = AuthManagerSingleton.Instance.GetAuth(AuthManagerSingleton.Instance.ACCOUNT_IP_KEY);
                var port = AuthManagerSingleton.Instance.GetAuth(AuthManagerSingleton.Instance.ACCOUNT_PORT_KEY);
                var ipNat = AuthManagerSingleton.Instance.GetAuth(AuthManagerSingleton.Instance.ACCOUNT_IP_NAT);
                var portNat = AuthManagerSingleton.Instance.GetAuth(AuthManagerSingleton.Instance.ACCOUNT_PORT_NAT);

                etUser.Text = account_username;
                etServer.Text = ip;
                etPort.Text = port;
                etServerNAT.Text = ipNat;
                etPortNAT.Text = portNat;
                // Falls back to 90 when no value has been stored.
                var expires = SharedPref.GetInt("expires", 90);
                etExpires.Text = expires.ToString();

                var protocol = SharedPref.GetInt("protocol", 0);
                // Stored index to label: 0 gives UDP, 1 TLS, 2 TCP. Any other value leaves the
                // field with its layout text. This field is not written back on accept.
                switch (protocol)
                {
                    case 0:
                        etProtocol.Text = "UDP";
                        break;
                    case 1:
                        etProtocol.Text = "TLS";
                        break;
                    case 2:
                        etProtocol.Text = "TCP";
                        break;
                }

                // Defaults to the account username when the key is absent.
                etDisplay.Text = SharedPref.GetString("displayName", account_username);

                // Defaults to position 1. It is applied only after the adapter is attached,
                // because SetSelection needs items to select.
                var dtmf = SharedPref.GetInt("dtmfMode", 1);

                var flash = SharedPref.GetString("flashCommand", DefaultCommands.FLASH);
                etFlash.Text = flash;

                spinner.SetSelection(dtmf);

                // Also covers a stored name that is blank, e.g. "  " is replaced by the username.
                if (string.IsNullOrWhiteSpace(etDisplay.Text))
                    etDisplay.Text = account_username;
            }
            else
            {
                // When not connected the account fields are emptied and leaving is disabled.
                // etExpires and etFlash keep their layout text.
                etUser.Text = "";
                etServer.Text = "";
                etPort.Text = "";
                etServerNAT.Text = "";
                etPortNAT.Text = "";
                etDisplay.Text = "";
                etProtocol.Text = "";
                btnLeave.Enabled = false;
            }
            // Loaded whether or not connected. An empty or missing value falls back to the system
            // default ringtone URI.
            var ringToneOnCallString = SharedPref.GetString("ringOnCallIncoming", "");

            if (string.IsNullOrEmpty(ringToneOnCallString))
            {
                defaultUriRingtone = Android.Media.RingtoneManager.GetDefaultUri(Android.Media.RingtoneType.Ringtone);
            }
            else
            {
                defaultUriRingtone = Android.Net.Uri.Parse(ringToneOnCallString);
            }
        }

        private void LlManagingApp_Click(object sender, System.EventArgs e)
        {
            StartActivity(typeof(Activities.AccSettings.AppManagementActivity));
        }

        void LlFacilities_Click(object sender, System.EventArgs e)
        {
            StartActivity(typeof(Activities.AccSettings.FacilitiesActivity));
        }

        void LlRings_Click(object sender, System.EventArgs e)
        {
            // Silent is hidden and a "default" entry is offered. The current URI is both the
            // default and the pre-selected item.
            Intent intentRingtonePicker = new Intent(Android.Media.RingtoneManager.ActionRingtonePicker);

            intentRingtonePicker.PutExtra(Android.Media.RingtoneManager.ExtraRingtoneTitle, "Escolha o toque TalleLio:");
            intentRingtonePicker.PutExtra(Android.Media.RingtoneManager.ExtraRingtoneShowSilent, false);
            intentRingtonePicker.PutExtra(Android.Media.RingtoneManager.ExtraRingtoneDefaultUri, defaultUriRingtone);
            intentRingtonePicker.PutExtra(Android.Media.RingtoneManager.ExtraRingtoneExistingUri, defaultUriRingtone);
            intentRingtonePicker.PutExtra(Android.Media.RingtoneManager.ExtraRingtoneShowDefault, true);
            StartActivityForResult(intentRingtonePicker, RQS_RINGTONEPICKER);
        }

        void spinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            Spinner spinner = (Spinner)sender;
        }

        /// <summary>
        /// Logout order: clear the auth state and unregister SIP first, then stop the call service,
        /// wipe the stored data, and restart the app last so it starts with nothing left in memory.
        /// </summary>
        void BtnLeave_Click(object sender, System.EventArgs e)
        {
            AuthManagerSingleton.Instance.Logout();
            PortSipManager.Instance.UnregisterToServer();

            try
            {
                // Resets the contact-subscription flag. Any exception is only logged, so the rest
                // of the logout still runs.
                ContactTabsFragment.m_AlreadySubscribed = false;
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine("Error: " + ex.Message);
            }

            BaseContext.PackageManager.GetLaunchIntentForPackage(BaseContext.PackageName).AddFlags(ActivityFlags.ClearTop);

            Intent serviceIntent = new Intent(this, typeof(CallReceiverService));
            StopService(serviceIntent);

			ISharedPreferencesEditor editor = SharedPref.Edit();
            // Clear drops every key, including ringtone, expires and DTMF. "isUnniTI" is then
            // written as false in the same commit.
            editor.Clear();
            editor.PutBoolean("isUnniTI", false);
            editor.Commit();

			Tallelio.Shared.PABXCommunicationManager.Instance.Agenda.Clear();

			ContactManager.Instance.ContactsPABX.Clear();
			ContactManager.Instance.Contacts.Clear();

			Tallelio.Shared.CallHistoryManager.Instance.Clear();

			Tallelio.Shared.MonitorBlfManager.Instance.Clear();

			Tallelio.Shared.FavoritesManager.Instance.Clear();


			// MakeRestartActivityTask relaunches the package's launch activity as the root of a
			// fresh task, replacing the current back stack.
			var intent = Intent.MakeRestartActivityTask(this.PackageManager.GetLaunchIntentForPackage(this.PackageName).Component);
			this.StartActivity(intent);
		}

        void BtnAudioCodecs_Click(object sender, System.EventArgs e)
        {
            StartActivity(typeof(AudioCodecsActivity));
        }

        void BtnVideoCodecs_Click(object sender, System.EventArgs e)
        {
            StartActivity(typeof(VideoCodecsActivity));
        }

        void BtnPreferences_Click(object sender, System.EventArgs e)
		{
			StartActivity(typeof(PreferencesActivity));
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    {
                        Finish();
                        return true;
                    }
                case Resource.Id.menu_accept:
                    {
                        // An expires text that does not parse, e.g. "abc", leaves the stored value
                        // unchanged. DTMF is saved as the spinner position and the flash text is
                        // saved as is, even if empty.
                        ISharedPreferencesEditor editor = SharedPref.Edit();
                        int expiresValue;
                        if (int.TryParse(etExpires.Text, out expiresValue))
                            editor.PutInt("expires", expiresValue);
                        editor.PutInt("dtmfMode", spinner.SelectedItemPosition);
                        editor.PutString("flashCommand", etFlash.Text);
                        editor.Commit();

                        if (AuthManagerSingleton.Instance.IsConnected())
                        {
                            var username = AuthManagerSingleton.Instance.GetAuth(AuthManagerSingleton.Instance.ACCOUNT_USERNAME_KEY);
                            var password = AuthManagerSingleton.Instance.GetAuth(AuthManagerSingleton.Instance.ACCOUNT_PASSWORD_KEY);
                            var ip = AuthManagerSingleton.Instance.GetAuth(AuthManagerSingleton.Instance.ACCOUNT_IP_KEY);
                            var port = AuthManagerSingleton.Instance.GetAuth(AuthManagerSingleton.Instance.ACCOUNT_PORT_KEY);
                            var ipNat = AuthManagerSingleton.Instance.GetAuth(AuthManagerSingleton.Instance.ACCOUNT_IP_NAT);
                            var portNat = AuthManagerSingleton.Instance.GetAuth(AuthManagerSingleton.Instance.ACCOUNT_PORT_NAT);

                            // Only while connected: the registered flag is cleared before
                            // unregistering from the server.
                            PortSipManager.Instance.SIPRegistered = false;
                            PortSipManager.Instance.UnregisterToServer();
                        }
                        Finish();

                        return true;
                    }
                default:
                    {
                        return base.OnOptionsItemSelected(item);
                    }
            }
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // Supplies the menu_accept item handled in OnOptionsItemSelected.
            MenuInflater.Inflate(Resource.Menu.menu_accept, menu);
            return base.OnCreateOptionsMenu(menu);
        }

        protected override void OnActivityResult(int requestCode, Android.App.Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // Ignores results from other requests and cancelled picks.
            if (requestCode == RQS_RINGTONEPICKER && resultCode == Result.Ok)
            {
                // The picked URI replaces the field. Its title is shown in a toast, then
                // SaveRingtone persists it.
                defaultUriRingtone = (Android.Net.Uri)data.GetParcelableExtra(Android.Media.RingtoneManager.ExtraRingtonePickedUri);
                Toast.MakeText(this, "Toque escolhido: " + Android.Media.RingtoneManager.GetRingtone(Android.App.Application.Context, defaultUriRingtone).GetTitle(Android.App.Application.Context), ToastLength.Long).Show();
                SaveRingtone();
            }
        }

        private void SaveRingtone()
        {
            ISharedPreferencesEditor editor = SharedPref.Edit();
            // Stored as the URI's string form; OnCreate reads it back with Uri.Parse.
            editor.PutString("ringOnCallIncoming", defaultUriRingtone.ToString());
            editor.Commit();
        }
    }
}

/*
 * Screen for advanced SIP access settings: display name, auth name, user domain, STUN and outbound
 * proxy servers and ports, and the transport protocol. OnCreate loads every field from the default
 * shared preferences. The toggles and radio buttons only change in-memory state until Save, which
 * writes everything back, commits, and closes the screen.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Preferences;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using System;

namespace Tallelio.Droid.Activities
{
    /// <summary>
    /// Locked to portrait. AdjustPan keeps the focused text field visible above the soft keyboard.
    /// </summary>
    [Activity(Label = "Acesso avançado", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.AdjustPan)]
    public class SettingsTransportActivity : AppCompatActivity
    {
        AppCompatRadioButton rbUdp;
        AppCompatRadioButton rbTls;
        AppCompatRadioButton rbTcp;

        LinearLayout llEnableStun;
        Switch swEnableStun;
        LinearLayout llEnableOutbound;
        Switch swEnableOutbound;

        EditText tvStunServer;
        EditText tvStunPort;
        EditText tvOutboundServer;
        EditText tvOutboundPort;
        EditText tvDisplayName;
        EditText tvAuthName;
        EditText tvUserDomain;

        /// <summary>
        /// Transport code stored under "protocol": 0 is UDP, 1 is TLS, 2 is TCP. It is written back
        /// on Save as it stands, not read from the radio buttons.
        /// </summary>
        public int protocol;

        public ISharedPreferences SharedPref;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.settings_transport_activity);

            var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.Title = "Acesso Avançado";

            SharedPref = PreferenceManager.GetDefaultSharedPreferences(this);

            rbUdp = FindViewById<AppCompatRadioButton>(Resource.Id.rbUdp);
            rbTls = FindViewById<AppCompatRadioButton>(Resource.Id.rbTls);
            rbTcp = FindViewById<AppCompatRadioButton>(Resource.Id.rbTcp);
            rbUdp.Clickable = false;
            rbTls.Clickable = false;
            rbTcp.Clickable = false;

            llEnableStun = FindViewById<LinearLayout>(Resource.Id.llEnableStun);
            llEnableOutbound = FindViewById<LinearLayout>(Resource.Id.llEnableOutbound);

            // The switches are made non-clickable, and no handler is attached to them. Taps on the
            // surrounding rows toggle them instead.
            swEnableStun = FindViewById<Switch>(Resource.Id.swEnableStun);
            swEnableStun.Clickable = false;
            swEnableOutbound = FindViewById<Switch>(Resource.Id.swEnableOutbound);
            swEnableOutbound.Clickable = false;

            llEnableStun.Click += LlEnableStun_Click;
            llEnableOutbound.Click += LlEnableOutbound_Click;

            tvStunServer = FindViewById<EditText>(Resource.Id.tvStunServer);
            tvStunPort = FindViewById<EditText>(Resource.Id.tvStunPort);
            tvOutboundServer = FindViewById<EditText>(Resource.Id.tvOutboundServer);
            tvOutboundPort = FindViewById<EditText>(Resource.Id.tvOutboundPort);
            tvDisplayName = FindViewById<EditText>(Resource.Id.tvDisplayName);
            tvAuthName = FindViewById<EditText>(Resource.Id.tvAuthName);
            tvUserDomain = FindViewById<EditText>(Resource.Id.tvUserDomain);

            bool outboundEnabled = SharedPref.GetBoolean("outboundEnabled", false);
            bool stunEnabled = SharedPref.GetBoolean("stunEnabled", false);
            string stunServer = SharedPref.GetString("stunServer", "");
            // Stored ports default to 5060 for STUN and 5080 for the outbound proxy. Save falls
            // back to the same values.
            int stunPort = SharedPref.GetInt("stunPort", 5060);
            string outboundServer = SharedPref.GetString("outboundServer", "");
            int outboundPort = SharedPref.GetInt("outboundPort", 5080);
            string displayName = SharedPref.GetString("displayName", "");
            string authName = SharedPref.GetString("authName", "");
            string userDomain = SharedPref.GetString("userDomain", "");

            swEnableOutbound.Checked = outboundEnabled;
            swEnableStun.Checked = stunEnabled;

            tvDisplayName.Text = displayName;
            tvAuthName.Text = authName;
            tvUserDomain.Text = userDomain;
            tvStunServer.Text = stunServer;
            tvStunPort.Text = stunPort.ToString();
            swEnableStun.Checked = stunEnabled;
            tvOutboundServer.Text = outboundServer;
            tvOutboundPort.Text = outboundPort.ToString();

            rbUdp.Click += RbUdp_Click;
            rbTcp.Click += RbTcp_Click;
            rbTls.Click += RbTls_Click;
            protocol = SharedPref.GetInt("protocol", 0);
            // A stored value outside 0–2 leaves every radio button unchecked. That same value is
            // still saved back unless the user picks a transport.
            switch (protocol)
            {
                case 0:
                    rbUdp.Checked = true;
                    break;
                case 1:
                    rbTls.Checked = true;
                    break;
                case 2:
                    rbTcp.Checked = true;
                    break;

            }


            var btnSave = FindViewById<Button>(Resource.Id.btnSave);
            btnSave.Click += BtnSave_Click;
        }

        private void BtnSave_Click(object sender, EventArgs e)
        {
            int stunPort;
            // Empty or non-numeric text such as "abc" falls back to 5060. Any text that parses as
            // a whole number, including "0", "-1" or "99999", is saved unchanged.
            if (!int.TryParse(tvStunPort.Text, out stunPort))
            {
                stunPort = 5060;
            }
            int outboundPort;
            if (!int.TryParse(tvOutboundPort.Text, out outboundPort))
            {
                outboundPort = 5080;
            }
            ISharedPreferencesEditor Editor = SharedPref.Edit();
            Editor.PutString("displayName", (tvDisplayName.Text));
            Editor.PutString("authName", (tvAuthName.Text));
            Editor.PutString("userDomain", (tvUserDomain.Text));
            Editor.PutBoolean("stunEnabled", (swEnableStun.Checked));
            Editor.PutString("stunServer", (tvStunServer.Text));
            Editor.PutInt("stunPort", stunPort);
            Editor.PutBoolean("outboundEnabled", (swEnableOutbound.Checked));
            Editor.PutString("outboundServer", (tvOutboundServer.Text));
            Editor.PutInt("outboundPort", outboundPort);
            Editor.PutInt("protocol", protocol);
            // Commit writes synchronously, so the preferences are on storage before the toast is
            // shown and the screen finishes.
            Editor.Commit();
            Toast.MakeText(this, "Configurações salvas com sucesso", ToastLength.Long).Show();
            Finish();
        }

        private void LlEnableStun_Click(object sender, EventArgs e)
        {
            swEnableStun.Checked = !swEnableStun.Checked;
        }

        private void LlEnableOutbound_Click(object sender, EventArgs e)
        {
            swEnableOutbound.Checked = !swEnableOutbound.Checked;
        }

        /// <summary>
        /// Each transport handler checks its own button, clears the other two so exactly one stays
        /// checked, and sets the matching protocol code.
        /// </summary>
        private void RbTcp_Click(object sender, EventArgs e)
        {
            this.rbTcp.Checked = true;
            this.rbTls.Checked = this.rbUdp.Checked = false;
            protocol = 2;
        }

        private void RbTls_Click(object sender, EventArgs e)
        {
            this.rbTls.Checked = true;
            this.rbUdp.Checked = this.rbTcp.Checked = false;
            protocol = 1;
        }

        private void RbUdp_Click(object sender, EventArgs e)
        {
            this.rbUdp.Checked = true;
            this.rbTls.Checked = this.rbTcp.Checked = false;
            protocol = 0;
        }

        /// <summary>
        /// The Up button closes the screen without saving, so unsaved edits are lost.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {

            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    this.Finish();
                    return true;

            }
            return base.OnOptionsItemSelected(item);
        }
    }
}

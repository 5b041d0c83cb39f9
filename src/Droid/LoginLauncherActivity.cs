/*
 * Login screen for a SIP account: the user enters a user, password, server and port, and
 * optionally a NAT server and port. BtnReg_Click validates these and asks the SIP manager to
 * register. The outcome arrives through the public RegisterSuccess and RegisterFailure methods,
 * and on success the values are saved through the auth and PABX managers before MainActivity
 * opens. The static Reference field exposes the live instance to other code while the form is in
 * use. If an account is already stored, OnCreate goes straight to MainActivity.
 */
using Android.App;
using Android.OS;
using Android.Widget;
using Android.Content;
using Android.Views;
using System;
using Android.Graphics;
using Android.Support.V7.App;
using Tallelio.Droid.Activities;
using Android.Support.Design.Widget;

namespace Tallelio.Droid
{
    [Activity(Label = "TalleLio",  WindowSoftInputMode = SoftInput.AdjustResize, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class LoginLauncherActivity : AppCompatActivity
    {
        EditText etUser;
        EditText etPass;
        EditText etServer;
        EditText etPort;
        EditText etServerNAT;
        EditText etPortNAT;
        Button btnReg;
        ImageView ivSeePass;
        /// <summary>
        /// Whether the password is shown in clear; IvSeePass_Click toggles it.
        /// </summary>
        bool showPass = false;
        TextView tvLoading;
        ProgressBar pb;
        LinearLayout llLogin;
        ImageView ivbg;
        CheckBox cbServerNAT;
        TextInputLayout tlPortNat;
        TextInputLayout tlServerNat;

        /// <summary>
        /// Set in OnCreate and cleared on success, on the redirect to MainActivity, and in
        /// OnDestroy.
        /// </summary>
        public static LoginLauncherActivity Reference;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Coloring the status bar needs API 21 and the flag that lets the window draw system
            // bar backgrounds.
            if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
            {
                Window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);
                Window.SetStatusBarColor(Resources.GetColor(Resource.Color.colorPrimaryDark));
            }

            SetContentView(Resource.Layout.LoginViewLayout);
            Reference = this;

            etUser = FindViewById<EditText>(Resource.Id.etUser);
            etPass = FindViewById<EditText>(Resource.Id.etPass);
            etServer = FindViewById<EditText>(Resource.Id.etServer);
            etPort = FindViewById<EditText>(Resource.Id.etPort);
            pb = FindViewById<ProgressBar>(Resource.Id.pb);
            pb.Visibility = ViewStates.Invisible;
            etUser.SetHintTextColor(Color.White);
            etServerNAT = FindViewById<EditText>(Resource.Id.etServerNAT);
            etPortNAT = FindViewById<EditText>(Resource.Id.etPortNAT);
            llLogin = FindViewById<LinearLayout>(Resource.Id.llLogin);
            btnReg = FindViewById<Button>(Resource.Id.btnReg);
            btnReg.Click += BtnReg_Click;
            ivSeePass = FindViewById<ImageView>(Resource.Id.ivSeePass);
            ivSeePass.Click += IvSeePass_Click;
            ivSeePass.SetColorFilter(Color.White);
            // Starts with the password masked, matching showPass being false.
            etPass.InputType = Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextVariationPassword;

            tvLoading = FindViewById<TextView>(Resource.Id.tvLoading);

            var tvSkip = FindViewById<TextView>(Resource.Id.tvSkip);
            tvSkip.Click += TvSkip_Click;

            var tvSettings = FindViewById<TextView>(Resource.Id.tvSettings);
            tvSettings.Click += TvSettings_Click;

            ivbg = FindViewById<ImageView>(Resource.Id.ivbg);
            cbServerNAT = FindViewById<CheckBox>(Resource.Id.cbServerNAT);
            tlServerNat = FindViewById<TextInputLayout>(Resource.Id.tlServerNat);
            tlPortNat = FindViewById<TextInputLayout>(Resource.Id.tlPortNat);
            // Unchecking disables and dims both NAT fields, clears the NAT server and resets the
            // NAT port to 5060. Checking only re-enables and undims them and keeps whatever text
            // they hold.
            cbServerNAT.Click += delegate
            {
                if (cbServerNAT.Checked)
                {
                    etServerNAT.Enabled = true;
                    etServerNAT.Alpha = 1f;
                    tlServerNat.Alpha = 1f;
                    etPortNAT.Enabled = true;
                    etPortNAT.Alpha = 1f;
                    tlPortNat.Alpha = 1f;  
                }
                else
                {
                    etServerNAT.Enabled = false;
                    etServerNAT.Alpha = 0.5f;
                    etServerNAT.Text = "";
                    tlServerNat.Alpha = 0.5f;
                    etPortNAT.Enabled = false;
                    etPortNAT.Alpha = 0.5f;
                    etPortNAT.Text = "5060";
                    tlPortNat.Alpha = 0.5f;

                }
            };


            // The SIP engine is initialized once, with the application context and this activity;
            // later launches reuse the existing engine.
            if (PortSipManager.Instance.engine == null)
            {
                PortSipManager.Instance.Init(ApplicationContext, this);
            }
            Tallelio.Shared.AuthManagerSingleton.Instance.AppContext = ApplicationContext;
            // A stored account skips the form: Reference is cleared and MainActivity takes over.
            // The lines after this block still run, because Finish does not leave OnCreate.
            if (Tallelio.Shared.AuthManagerSingleton.Instance.IsConnected())
            {
                Reference = null;
                StartActivity(typeof(MainActivity));
                Finish();
            }
            var iv1 = FindViewById<ImageView>(Resource.Id.iv1);
            var iv3 = FindViewById<ImageView>(Resource.Id.iv3);
            iv1.SetColorFilter(Color.White);
            iv3.SetColorFilter(Color.White);

        }

        protected override void OnDestroy()
        {
            if (Reference == this)
            {
                Reference = null;
            }
            base.OnDestroy();
        }

        /// <summary>
        /// Opens MainActivity without registering, showing the loading state in the meantime.
        /// </summary>
        void TvSkip_Click(object sender, EventArgs e)
        {
            llLogin.Visibility = ViewStates.Gone;
            tvLoading.Visibility = ViewStates.Visible;
            pb.Visibility = ViewStates.Visible;
            StartActivity(typeof(MainActivity));
            Finish();
        }

        /// <summary>
        /// Switches InputType between plain and password text, puts the cursor back at the end of
        /// the text, and tints the icon to show which state is active.
        /// </summary>
        void IvSeePass_Click(object sender, EventArgs e)
        {
            showPass = !showPass;
            etPass.InputType = (showPass ? Android.Text.InputTypes.ClassText : Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextVariationPassword);
            etPass.SetSelection(etPass.Text.Length);
            ivSeePass.SetColorFilter(showPass ? Color.LightGray : Color.White);
        }

        /// <summary>
        /// Restores the form and shows a failure toast; RunOnUiThread lets this be called from any
        /// thread.
        /// </summary>
        public void RegisterFailure()
        {
            RunOnUiThread(() =>
            {
                tvLoading.Visibility = ViewStates.Gone;
                pb.Visibility = ViewStates.Gone;
                ivbg.Visibility = ViewStates.Visible;
                llLogin.Visibility = ViewStates.Visible;
                Toast.MakeText(this, "Falha no registro, verifique sua conexão e seus dados e tente novamente.", ToastLength.Long).Show();
            });
        }
        /// <summary>
        /// Credentials are saved only when no account is stored yet. The six-argument
        /// SaveAuthAccount overload is used when a NAT server was typed, and the four-argument one
        /// otherwise. PABX settings are saved with 51001 for both ports and an empty last value.
        /// </summary>
        public void RegisterSuccess()
        {
            Reference = null;
            RunOnUiThread(() =>
            {
                if (!Tallelio.Shared.AuthManagerSingleton.Instance.IsConnected())
                {
                    if (!string.IsNullOrWhiteSpace(etServerNAT.Text))
                    {
                        Tallelio.Shared.AuthManagerSingleton.Instance.SaveAuthAccount(etServer.Text, etPort.Text, etServerNAT.Text, etPortNAT.Text, etUser.Text, etPass.Text);
                    }
                    else
                    {
                        Tallelio.Shared.AuthManagerSingleton.Instance.SaveAuthAccount(etServer.Text, etPort.Text, etUser.Text, etPass.Text);
                    }
                    Tallelio.Shared.PABXCommunicationManager.Instance.SaveSettings(etServer.Text, etServerNAT.Text, 51001, 51001, etUser.Text, "");
                }
                StartActivity(typeof(MainActivity));
                Finish();
            });
        }
        /// <summary>
        /// Back returns to LauncherActivity and closes this screen.
        /// </summary>
        public override void OnBackPressed()
        {
            StartActivity(typeof(LauncherActivity));
            Finish();
            base.OnBackPressed();
        }
        /// <summary>
        /// The non-short-circuit &amp; evaluates all four blank checks; each required field must be
        /// non-blank.
        /// </summary>
        void BtnReg_Click(object sender, EventArgs e)
        {
            if(!string.IsNullOrWhiteSpace(etUser.Text) 
                & !string.IsNullOrWhiteSpace(etPass.Text) 
                & !string.IsNullOrWhiteSpace(etServer.Text) 
                & !string.IsNullOrWhiteSpace(etPort.Text))
            {
                // The port must parse to a value from 1 to 65535. The NAT port is checked the same
                // way only when it is non-blank, so port "5060" with an empty NAT port passes,
                // while "70000" or "abc" in either field shows the toast.
                if (!int.TryParse(etPort.Text, out int portNumber) || portNumber < 1 
                    || portNumber > 65535
                    || (!string.IsNullOrWhiteSpace(etPortNAT.Text)
                    && (!int.TryParse(etPortNAT.Text, out int portNatNumber) || portNatNumber < 1
                    || portNatNumber > 65535)))
                {
                    Toast.MakeText(this, "Porta inválida.", ToastLength.Short).Show();
                    return;
                }
                // Switches to the loading view, which RegisterFailure later undoes and
                // RegisterSuccess replaces with MainActivity.
                tvLoading.Visibility = ViewStates.Visible;
                llLogin.Visibility = ViewStates.Gone;
                pb.Visibility = ViewStates.Visible;
                ivbg.Visibility = ViewStates.Invisible;
                var user = etUser.Text;
                var pass = etPass.Text;
                var server = etServer.Text;
                var port = etPort.Text;
                var serverNAT = etServerNAT.Text;
                var portNAT = etPortNAT.Text; 
                // The click handler already runs on the UI thread, so RunOnUiThread runs the
                // registration call immediately, using values copied from the fields.
                RunOnUiThread(() =>
                {
                    PortSipManager.Instance.RegisterToServer(username: user, pass: pass, server: server, port: port, serverNat: serverNAT, portNat: portNAT);
                });
            }

        }

        /// <summary>
        /// Opens the transport settings without closing the login screen.
        /// </summary>
        void TvSettings_Click(object sender, EventArgs e)
        {
            StartActivity(typeof(Activities.SettingsTransportActivity));
        }
    }
}

/*
 * Preferences that the engine and call screens read: video on Wi-Fi only, SRTP, echo and gain
 * control, the RTP port range, the recordings folder, the subscription time and the add-call
 * button. Loaded with the defaults their readers use; written only by the toolbar save action.
 * The engine settings apply from the next registration.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Preferences;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;

namespace Tallelio.Droid
{
    [Activity(Label = "PreferencesActivity")]
    public class PreferencesActivity : AppCompatActivity
    {
        public ISharedPreferences SharedPref;

        Switch swVideoWifiOnly;
        Switch swSRTP;
        Switch swAEC;
        Switch swAGC;
        Switch swAddCall;
        EditText etPortFromRTP;
        EditText etPortToRTP;
        EditText etCapturePath;
        EditText etSubscribe;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.activity_preferences);

            var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.Title = "Preferências";

            swVideoWifiOnly = FindViewById<Switch>(Resource.Id.swVideoWifiOnly);
            swSRTP = FindViewById<Switch>(Resource.Id.swSRTP);
            swAEC = FindViewById<Switch>(Resource.Id.swAEC);
            swAGC = FindViewById<Switch>(Resource.Id.swAGC);
            swAddCall = FindViewById<Switch>(Resource.Id.swAddCall);
            etPortFromRTP = FindViewById<EditText>(Resource.Id.etPortFromRTP);
            etPortToRTP = FindViewById<EditText>(Resource.Id.etPortToRTP);
            etCapturePath = FindViewById<EditText>(Resource.Id.etCapturePath);
            etSubscribe = FindViewById<EditText>(Resource.Id.etSubscribe);

            SharedPref = PreferenceManager.GetDefaultSharedPreferences(this);

            swVideoWifiOnly.Checked = SharedPref.GetBoolean("videoWIFIOnly", true);
            swSRTP.Checked = SharedPref.GetBoolean("enableSRTP", false);
            swAEC.Checked = SharedPref.GetBoolean("enableAEC", true);
            swAGC.Checked = SharedPref.GetBoolean("enableAGC", true);
            swAddCall.Checked = SharedPref.GetBoolean("isDalreRa", false);
            etPortFromRTP.Text = SharedPref.GetInt("PortFromRTP", 10000).ToString();
            etPortToRTP.Text = SharedPref.GetInt("PortToRTP", 20000).ToString();
            etCapturePath.Text = SharedPref.GetString("capturePath",
                Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryMusic).ToString());
            etSubscribe.Text = SharedPref.GetString("subscribe", "3600");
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
                case Resource.Id.action_save:
                    {
                        ISharedPreferencesEditor editor = SharedPref.Edit();

                        editor.PutBoolean("videoWIFIOnly", swVideoWifiOnly.Checked);
                        editor.PutBoolean("enableSRTP", swSRTP.Checked);
                        editor.PutBoolean("enableAEC", swAEC.Checked);
                        editor.PutBoolean("enableAGC", swAGC.Checked);
                        editor.PutBoolean("isDalreRa", swAddCall.Checked);
                        // Numbers that do not parse keep their saved values, as the account
                        // screen does with expires.
                        int port;
                        if (int.TryParse(etPortFromRTP.Text, out port))
                            editor.PutInt("PortFromRTP", port);
                        if (int.TryParse(etPortToRTP.Text, out port))
                            editor.PutInt("PortToRTP", port);
                        int subscribe;
                        if (int.TryParse(etSubscribe.Text, out subscribe))
                            editor.PutString("subscribe", etSubscribe.Text);
                        editor.PutString("capturePath", etCapturePath.Text);

                        editor.Commit();

                        Finish();
                        return true;
                    }
            }

            return base.OnOptionsItemSelected(item);
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.menu_save_settings, menu);
            return base.OnCreateOptionsMenu(menu);
        }
    }
}

/*
 * Shows a settings screen of six call-feature switches, loading their states from the app's
 * default shared preferences and writing them back only when the save menu item is chosen.
 * OnCreate finds the switches and sets each one from its stored flag. OnCreateOptionsMenu adds the
 * save item. OnOptionsItemSelected either closes without saving on up, or saves all six flags and
 * then closes. The switch fields and SharedPref are assigned in OnCreate and read in the menu
 * handler, so saving depends on OnCreate having run first.
 */
using Android.App;
using Android.OS;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.Preferences;

namespace Tallelio.Droid.Activities.AccSettings
{
    [Activity(Label = "FacilitiesActivity")]
    public class FacilitiesActivity : AppCompatActivity
    {
        /// <summary>
        /// Assigned in OnCreate; the save handler edits this same preferences object, so its keys
        /// must match the ones read there.
        /// </summary>
        public ISharedPreferences SharedPref;

        private Switch swHoldCall;
        private Switch swBIP;
        private Switch swConference;
        private Switch swTransfer;
        private Switch swRetention;
        private Switch swMWI;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.activity_facilities);

            var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);

            SetSupportActionBar(toolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.Title = "Facilidades";

            swHoldCall = FindViewById<Switch>(Resource.Id.swHoldCall);
            swBIP = FindViewById<Switch>(Resource.Id.swBIP);
            swConference = FindViewById<Switch>(Resource.Id.swConference);
            swTransfer = FindViewById<Switch>(Resource.Id.swTransfer);
            swRetention = FindViewById<Switch>(Resource.Id.swRetention);
            swMWI = FindViewById<Switch>(Resource.Id.swMWI);

            SharedPref = PreferenceManager.GetDefaultSharedPreferences(this);

            // The second argument is used when a key has never been saved, so BIP and MWI start on
            // and the other four start off.
            swHoldCall.Checked = SharedPref.GetBoolean("holdCallFlag", false);
            swBIP.Checked = SharedPref.GetBoolean("bipFlag", true);
            swConference.Checked = SharedPref.GetBoolean("conferenceFlag", false);
            swTransfer.Checked = SharedPref.GetBoolean("transferFlag", false);
            swRetention.Checked = SharedPref.GetBoolean("retentionFlag", false);
            swMWI.Checked = SharedPref.GetBoolean("mwiFlag", true);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                // The up arrow closes the screen without writing, so any switch changes are
                // discarded.
                case Android.Resource.Id.Home:
                    {
                        Finish();
                        return true;
                    }
                case Resource.Id.action_save:
                    {
                        // Each key written here must match one read in OnCreate, or a saved value
                        // would never be shown again.
                        ISharedPreferencesEditor editor = SharedPref.Edit();

                        editor.PutBoolean("holdCallFlag", swHoldCall.Checked);
                        editor.PutBoolean("bipFlag", swBIP.Checked);
                        editor.PutBoolean("conferenceFlag", swConference.Checked);
                        editor.PutBoolean("transferFlag", swTransfer.Checked);
                        editor.PutBoolean("retentionFlag", swRetention.Checked);
                        editor.PutBoolean("mwiFlag", swMWI.Checked);

                        // Commit writes synchronously, so the flags are stored before Finish
                        // closes the activity.
                        editor.Commit();

                        Finish();
                        return true;
                    }
            }

            // Items not handled above go to the base implementation.
            return base.OnOptionsItemSelected(item);
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.menu_save_settings, menu);
            return base.OnCreateOptionsMenu(menu);
        }
    }
}

/*
 * Settings screen for two preferences: whether the app may run in the background, and whether its
 * call service starts at boot. The switches load from the default shared preferences when the
 * screen is created. They are written back only through the toolbar save action.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Preferences;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

namespace Tallelio.Droid.Activities.AccSettings
{
    [Activity(Label = "AppManagementActivity")]
    public class AppManagementActivity : AppCompatActivity
    {
        public ISharedPreferences SharedPref;

        Switch swAllowBackground;
        Switch swStartOnBoot;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.app_acc_management_activity);

            var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.Title = "Gerência do aplicativo";

            SharedPref = PreferenceManager.GetDefaultSharedPreferences(this);
            swAllowBackground = FindViewById<Switch>(Resource.Id.swAllowBackground);
            swStartOnBoot = FindViewById<Switch>(Resource.Id.swStartOnBoot);

            // "allowBackground" defaults to true. "startOnBoot" defaults to false and is read by
            // StartReceiver when the device boots.
            swAllowBackground.Checked = SharedPref.GetBoolean("allowBackground", true);
            swStartOnBoot.Checked = SharedPref.GetBoolean("startOnBoot", false);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {

            switch (item.ItemId)
            {
                // Up closes the screen without saving, so switch changes are lost.
                case Android.Resource.Id.Home:
                    this.Finish();
                    return true;


                // Save writes both switches, commits synchronously, then closes the screen.
                case Resource.Id.action_save:
                    ISharedPreferencesEditor Editor = SharedPref.Edit();
                    Editor.PutBoolean("allowBackground", swAllowBackground.Checked);
                    Editor.PutBoolean("startOnBoot", swStartOnBoot.Checked);
                    Editor.Commit();

                    this.Finish();

                    return true;

            }
            return base.OnOptionsItemSelected(item);
        }
        /// <summary>
        /// Adds the toolbar menu that holds the save action handled above.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            this.MenuInflater.Inflate(Resource.Menu.top_menu_save, menu);
            return base.OnCreateOptionsMenu(menu);
        }
    }
}

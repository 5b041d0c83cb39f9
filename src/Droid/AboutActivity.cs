/*
 * Shows an About screen with a toolbar whose up arrow closes it, a version label filled from the
 * installed package's metadata, and a text view that opens an external web page through a view
 * intent. The shared main menu is inflated here with its About entry hidden.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Support.V7.App;

namespace Tallelio.Droid
{
    [Activity(Label = "AboutActivity")]
    public class AboutActivity : AppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.activity_about);
            Android.Support.V7.Widget.Toolbar toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.Title = "Sobre";

            TextView tvManual = FindViewById<TextView>(Resource.Id.tvManual);
            tvManual.Click += GoToManualTextView_Click;

            TextView tvVersion = FindViewById<TextView>(Resource.Id.tvVersion);
            tvVersion.Text = GetVersionInfo();

            InvalidateOptionsMenu();
        }

        /// <summary>
        /// Builds the label from the package's version name and version code joined by a dot, so
        /// name "2.1" and code 14 give "2.1.14". If the package lookup throws
        /// NameNotFoundException, the error is written to the console and the empty string is
        /// returned.
        /// </summary>
        public static string GetVersionInfo()
        {
            string version = "";
            try
            {
                PackageInfo info = Application.Context.PackageManager.GetPackageInfo(Application.Context.PackageName, 0);
                version = info.VersionName + "." + info.VersionCode.ToString();
            }
            catch (PackageManager.NameNotFoundException e)
            {
                System.Console.WriteLine("Error: " + e.Message);
            }
            return version;
        }

        void GoToManualTextView_Click(object sender, EventArgs e)
        {
            Android.Net.Uri uri = Android.Net.Uri.Parse("https://www.vendor-site.example/pt-br/aplicativo-mobile");
            Intent i = new Intent(Intent.ActionView);
            i.SetData(uri);
            StartActivity(i);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The up arrow enabled in OnCreate arrives with Android's Home id, and finishing
            // returns to the previous screen.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                Finish();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.menu_main, menu);
            // Hides the About entry because this screen is already the About screen.
            menu.FindItem(Resource.Id.action_about).SetVisible(false);
            return base.OnCreateOptionsMenu(menu);
        }
    }
}

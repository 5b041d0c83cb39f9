/*
 * The app's entry: a saved account goes to the main screen, anyone else to the login screen.
 * The engine listener reports registrations here as it does to LoginLauncherActivity.
 */
using Android.App;
using Android.OS;
using Android.Support.V7.App;
using Android.Widget;
using Tallelio.Shared;

namespace Tallelio.Droid
{
    [Activity(Label = "TalleLio", MainLauncher = true, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class LauncherActivity : AppCompatActivity
    {
        public static LauncherActivity Reference;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Reference = this;

            AuthManagerSingleton.Instance.AppContext = ApplicationContext;
            if (AuthManagerSingleton.Instance.IsConnected())
            {
                StartActivity(typeof(MainActivity));
            }
            else
            {
                StartActivity(typeof(LoginLauncherActivity));
            }
            Finish();
        }

        protected override void OnDestroy()
        {
            if (Reference == this)
            {
                Reference = null;
            }
            base.OnDestroy();
        }

        public void RegisterSuccess()
        {
            Reference = null;
            RunOnUiThread(() =>
            {
                StartActivity(typeof(MainActivity));
                Finish();
            });
        }

        public void RegisterFailure()
        {
            RunOnUiThread(() =>
            {
                Toast.MakeText(this, "Falha no registro, verifique sua conexão e seus dados e tente novamente.", ToastLength.Long).Show();
            });
        }
    }
}

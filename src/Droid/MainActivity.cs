/*
 * Hosts the app's four tabs (dialer, call log, contacts, PABX) in a ViewPager with a TabLayout,
 * and shows whether the SIP engine is registered. OnCreate builds the tabs, initializes the
 * PortSipManager engine if it has none, and subscribes to registration events and connectivity
 * changes. OnResume starts the background call service, starts a registration on a worker thread
 * when needed, refreshes call logs and asks for permissions. The static PortSipManager.Registering
 * flag is set before each registration thread starts, so the resume path and the connectivity path
 * do not start overlapping registrations. OnDestroy removes the handlers that OnCreate stored in
 * fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Preferences;
using Android.Provider;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Support.V4.View;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Java.Util;
using Microsoft.AppCenter.Analytics;
using Tallelio.Shared;
using Plugin.Connectivity;

namespace Tallelio.Droid
{
    /// <summary>
    /// Orientation and screen size changes are declared as handled by the activity, so Android does
    /// not recreate it for them; the screen is also locked to portrait.
    /// </summary>
    [Activity(Label = "TalleLio", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class MainActivity : AppCompatActivity
    {
        /// <summary>
        /// Static handle to the most recently created instance, assigned in OnCreate after the
        /// layout is set.
        /// </summary>
        public static MainActivity Reference;
        public readonly int MY_PERMISSIONS_REQUEST_READ_CONTACTS = 10;
        public readonly int MY_PERMISSIONS_RECORD = 11;
        public readonly int MY_PERMISSIONS_CAMERA = 12;
        public readonly int MY_PERMISSIONS_READ_EXTERNAL = 13;
        /// <summary>
        /// Request code passed to ActivityCompat.RequestPermissions in RequestPermissions.
        /// </summary>
        public readonly int REQ_DANGERS_PERMISSION = 2;
        /// <summary>
        /// Request code for the system write-settings screen opened by RequestSpecialPermission.
        /// </summary>
        public readonly int REQ_ACTION_MANAGE_WRITE_SETTINGS = 6;
        TabLayout tabLayout;
        AppBarLayout appBarLayout;
        ViewPager viewPager;
        public DialerFragment dialerFragment;
        TextView tvNotRegistered;
        /// <summary>
        /// Static, so it holds for the whole process rather than per activity; the connectivity
        /// handler uses it to ignore only the first change event it receives.
        /// </summary>
        public static bool firstRun = true;
        Intent service;
        /// <summary>
        /// Keeps OnResume from opening the PABX settings screen more than once per activity
        /// instance when no IP address is configured.
        /// </summary>
        public bool flagShowedICTISettings;
        /// <summary>
        /// The delegates are kept in fields so OnDestroy can unsubscribe the same instances; the
        /// singletons would otherwise keep referencing a destroyed activity.
        /// </summary>
        EventHandler registerFailed, registerSuccess;
        Plugin.Connectivity.Abstractions.ConnectivityTypeChangedEventHandler connectivityTypeChanged;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Colouring the status bar needs API 21 (Lollipop) or later.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
            {
                Window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);
                Window.SetStatusBarColor(Resources.GetColor(Resource.Color.tallelio_color));
            }

            SetContentView(Resource.Layout.activity_main);

            Reference = this;

            var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);

            SetSupportActionBar(toolbar);

            SupportActionBar.Title = "";

            tvNotRegistered = FindViewById<TextView>(Resource.Id.tvNotRegistered);
            viewPager = FindViewById<ViewPager>(Resource.Id.view_pager);

            if (viewPager != null)
            {
                setupViewPager(viewPager);
            }

            // With four pages, keeping 3 offscreen pages on each side keeps every tab fragment
            // alive, so the nested pagers reached through the adapter's fragments list stay
            // available.
            viewPager.OffscreenPageLimit = 3;

            appBarLayout = FindViewById<AppBarLayout>(Resource.Id.appBarLayout);

            tabLayout = FindViewById<TabLayout>(Resource.Id.tabLayout);

            tabLayout.SetupWithViewPager(viewPager);
            // Tab indexes 0 to 3 follow the order in which setupViewPager adds the fragments.
            tabLayout.GetTabAt(0).SetIcon(Resource.Drawable.dial_green);
            tabLayout.GetTabAt(0).Icon.SetColorFilter(Color.White, PorterDuff.Mode.SrcIn);

            tabLayout.GetTabAt(1).SetIcon(Resource.Drawable.recent_white);
            tabLayout.GetTabAt(1).Icon.SetColorFilter(Color.White, PorterDuff.Mode.SrcIn);

            tabLayout.GetTabAt(2).SetIcon(Resource.Drawable.ic_rolodex);
            tabLayout.GetTabAt(2).Icon.SetColorFilter(Color.White, PorterDuff.Mode.SrcIn);

            tabLayout.GetTabAt(3).SetIcon(Resource.Drawable.user_login);
            tabLayout.GetTabAt(3).Icon.SetColorFilter(Color.White, PorterDuff.Mode.SrcIn);

            // The selected tab's icon is fully opaque (255) and the others are half transparent
            // (128), matching what ViewPager_PageSelected does on each page change.
            tabLayout.GetTabAt(0).Icon.SetAlpha(255);
            tabLayout.GetTabAt(1).Icon.SetAlpha(128);
            tabLayout.GetTabAt(2).Icon.SetAlpha(128);
            tabLayout.GetTabAt(3).Icon.SetAlpha(128);

            var imgSettings = FindViewById<ImageView>(Resource.Id.imgIconDrawer);
            imgSettings.SetColorFilter(Color.White, PorterDuff.Mode.SrcIn);

            // Init runs only when there is no engine yet, so a recreated activity reuses the
            // existing engine.
            if (PortSipManager.Instance.engine == null)
            {
                PortSipManager.Instance.Init(ApplicationContext, this);
            }
            PreferenceManager.GetDefaultSharedPreferences(this).GetBoolean("allowBackground", true);

            // This placeholder stays until the engine raises RegisterFailed or RegisterSuccess.
            tvNotRegistered.Text = "Registrando...";
            // The lambda is assigned to the field within the += expression, so the field holds the
            // delegate that was actually subscribed.
            PortSipManager.Instance.engineListeners.RegisterFailed += registerFailed = (sender, e) =>
            {
                if (tvNotRegistered != null)
                {
                    tvNotRegistered.Text = "Não registrado";
                    tvNotRegistered.Visibility = ViewStates.Visible;
                }
            };
            PortSipManager.Instance.engineListeners.RegisterSuccess += registerSuccess = (sender, e) =>
            {
                if (tvNotRegistered != null)
                {
                    tvNotRegistered.Visibility = ViewStates.Gone;
                }
            };

            // Each later network change shows a toast and re-registers the SIP account with the
            // stored credentials.
            CrossConnectivity.Current.ConnectivityTypeChanged += connectivityTypeChanged = (sender, args) => {
                if (firstRun) {
                    firstRun = false;
                    return;
                }
                // Only the first reported connection type is checked; any value other than WiFi is
                // reported as a data connection.
                var connectionType = args.ConnectionTypes.FirstOrDefault();
                string result = "";

                if (connectionType != Plugin.Connectivity.Abstractions.ConnectionType.WiFi) {
                    result = "Conexão para Rede de Dados";
                }
                else {
                    result = "Conexão para WiFi";
                }
                Toast.MakeText(this, result, ToastLength.Long).Show();


                // Re-registers only when no registration is running and an account is logged in.
                // The old registration is dropped first, and Registering is set before the thread
                // starts, so another event arriving meanwhile skips this block.
                if (!PortSipManager.Registering && AuthManagerSingleton.Instance.IsConnected()) {
                    AuthManagerSingleton.Instance.AppContext = global::Android.App.Application.Context;
                    PortSipManager.Instance.UnregisterToServer();

                    PortSipManager.Registering = true;
                    Console.WriteLine("Trying to register in back service - MainActivity");
                    string user = AuthManagerSingleton.Instance.GetAuth(AuthManagerSingleton.Instance.ACCOUNT_USERNAME_KEY);
                    string pass = AuthManagerSingleton.Instance.GetAuth(AuthManagerSingleton.Instance.ACCOUNT_PASSWORD_KEY);
                    string ip = AuthManagerSingleton.Instance.GetAuth(AuthManagerSingleton.Instance.ACCOUNT_IP_KEY);
                    string port = AuthManagerSingleton.Instance.GetAuth(AuthManagerSingleton.Instance.ACCOUNT_PORT_KEY);
                    string ipNat = AuthManagerSingleton.Instance.GetAuth(AuthManagerSingleton.Instance.ACCOUNT_IP_NAT);
                    string portNat = AuthManagerSingleton.Instance.GetAuth(AuthManagerSingleton.Instance.ACCOUNT_PORT_NAT);

                    (new Thread(() => {
                        // The 5000 ms wait happens on the new thread, so the UI thread is not
                        // blocked during the delay or the registration call.
                        Thread.Sleep(5000);
                        PortSipManager.Instance.RegisterToServer(user, pass, ip, port, ipNat, portNat);
                    })).Start();
                }
            };
        }

        /// <summary>
        /// Unsubscribes the exact delegates stored in OnCreate before the base teardown.
        /// </summary>
        protected override void OnDestroy() {
            PortSipManager.Instance.engineListeners.RegisterFailed -= registerFailed;
            PortSipManager.Instance.engineListeners.RegisterSuccess -= registerSuccess;
            CrossConnectivity.Current.ConnectivityTypeChanged -= connectivityTypeChanged;
            base.OnDestroy();
        }

        /// <summary>
        /// Hides the status label and passes the success to the first tab, which the cast expects
        /// to be the DialerFragment added in setupViewPager.
        /// </summary>
        public void RegisterSuccess() {
            tvNotRegistered.Visibility = ViewStates.Gone;
            Adapter a = viewPager.Adapter as Adapter;
            if (a != null && a.fragments.Count > 0) {
                (a.fragments[0] as DialerFragment).RegisterSuccess();
            }
        }

        /// <summary>
        /// An intent carrying openedFromNotification switches to the call log tab (index 1). The
        /// extra is removed so a later resume does not switch tabs again.
        /// </summary>
        protected override void OnNewIntent(Intent intent) {
            if (intent.GetBooleanExtra("openedFromNotification", false)) {
                viewPager.CurrentItem = 1;
                intent.RemoveExtra("openedFromNotification");
            }
            base.OnNewIntent(intent);
        }

        protected override void OnResume() {
            // OnNewIntent runs only for intents delivered to an already running activity, so the
            // intent that launched the activity is checked here; because OnNewIntent removes the
            // extra, this runs once per such intent.
            if (this.Intent.HasExtra("openedFromNotification")) {
                OnNewIntent(this.Intent);
            }
            // The background option defaults to true when the preference has never been saved.
            bool allowBackground = PreferenceManager.GetDefaultSharedPreferences(this).GetBoolean("allowBackground", true);
            AuthManagerSingleton.Instance.AppContext = this;

            PABXCommunicationManager.Instance.LoadSettings();
            // When logged in, the call service is started unless it already runs, and a
            // registration starts only if the engine is neither registered nor already
            // registering.
            if (AuthManagerSingleton.Instance.IsConnected()) {
                if (allowBackground && !CallReceiverService.ServiceRunning) {
                    service = new Intent(this, typeof(CallReceiverService));
                    StartService(service);
                }
                if (!PortSipManager.Instance.SIPRegistered && !PortSipManager.Registering) {
                    tvNotRegistered.Visibility = ViewStates.Visible;
                    string user = AuthManagerSingleton.Instance.GetAuth(AuthManagerSingleton.Instance.ACCOUNT_USERNAME_KEY);
                    string pass = AuthManagerSingleton.Instance.GetAuth(AuthManagerSingleton.Instance.ACCOUNT_PASSWORD_KEY);
                    string ip = AuthManagerSingleton.Instance.GetAuth(AuthManagerSingleton.Instance.ACCOUNT_IP_KEY);
                    string port = AuthManagerSingleton.Instance.GetAuth(AuthManagerSingleton.Instance.ACCOUNT_PORT_KEY);
                    string ipNat = AuthManagerSingleton.Instance.GetAuth(AuthManagerSingleton.Instance.ACCOUNT_IP_NAT);
                    string portNat = AuthManagerSingleton.Instance.GetAuth(AuthManagerSingleton.Instance.ACCOUNT_PORT_NAT);
                    // Set before the thread starts so the connectivity handler in OnCreate will
                    // not start a second registration at the same time.
                    PortSipManager.Registering = true;
                    (new Thread(() => {
                        PortSipManager.Instance.RegisterToServer(user, pass, ip, port, ipNat, portNat);
                    })).Start();
                }
                else {
                    tvNotRegistered.Visibility = ViewStates.Gone;
                }
            }
            else {
                tvNotRegistered.Text = "Não registrado";
                tvNotRegistered.Visibility = ViewStates.Visible;
            }
            // Refreshes every list in the call log tab's inner pager; index 1 of the outer adapter
            // holds the CallLogTabsFragment.
            Adapter a = viewPager.Adapter as Adapter;
            if (a != null && a.fragments.Count > 0) {
                Android.Support.V4.App.Fragment calllogTabsFragment = (viewPager.Adapter as Adapter).fragments[1];
                if (calllogTabsFragment != null) {
                    var calllogViewPager = (calllogTabsFragment as CallLogTabsFragment).viewPagerCallLog;
                    if (calllogViewPager != null) {
                        foreach (var callLogFragment in (calllogViewPager.Adapter as CallLogTabsFragmentAdapter).fragments) {
                            (callLogFragment as CallLogFragment).UpdateList();
                        }
                    }
                }
            }
            // When logged out, the PABX tab (index 3) is shown without animation. The PABX
            // settings screen opens once per instance if no IP address has been loaded.
            if (!AuthManagerSingleton.Instance.IsConnected()) {
                viewPager.SetCurrentItem(3, false);
                if (PABXCommunicationManager.Instance.IpAddress == "" && !flagShowedICTISettings) {
                    flagShowedICTISettings = true;
                    StartActivity(typeof(SettingsPABXActivity));
                }
            }

            BtListener btL = new BtListener(this);
            // The null-conditional skips the A2DP proxy request when the device reports no default
            // Bluetooth adapter.
            BluetoothAdapter.DefaultAdapter?.GetProfileProxy(this, btL, ProfileType.A2dp);

            base.OnResume();
            // Runs on every resume, so the system prompt appears again while any of the five
            // permissions is still not granted.
            RequestPermissions();
        }

        /// <summary>
        /// If any one of the five permissions is missing, all five are requested together under
        /// REQ_DANGERS_PERMISSION.
        /// </summary>
        void RequestPermissions() {
            if (ContextCompat.CheckSelfPermission(this, Manifest.Permission.WriteExternalStorage) != Android.Content.PM.Permission.Granted
                || ContextCompat.CheckSelfPermission(this, Manifest.Permission.Camera) != Android.Content.PM.Permission.Granted
                 || ContextCompat.CheckSelfPermission(this, Manifest.Permission.RecordAudio) != Android.Content.PM.Permission.Granted
                 || ContextCompat.CheckSelfPermission(this, Manifest.Permission.ReadContacts) != Android.Content.PM.Permission.Granted
                 || ContextCompat.CheckSelfPermission(this, Manifest.Permission.WriteContacts) != Android.Content.PM.Permission.Granted) {
                ActivityCompat.RequestPermissions(this, new string[]{
                    Manifest.Permission.WriteExternalStorage,
                    Manifest.Permission.Camera,
                    Manifest.Permission.RecordAudio,
                    Manifest.Permission.ReadContacts,
                    Manifest.Permission.WriteContacts
                }, REQ_DANGERS_PERMISSION);
            }
        }
         /// <summary>
         /// From Android M onward, returns early if the app may already write system settings;
         /// otherwise opens the system screen for this package. Below M it does nothing.
         /// </summary>
         void RequestSpecialPermission() {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.M) {
                if (Settings.System.CanWrite(this)) {
                    return;
                }
                var intent = new Intent(Android.Provider.Settings.ActionManageWriteSettings);
                intent.SetData(Android.Net.Uri.Parse("package:" + PackageName));
                StartActivityForResult(intent, REQ_ACTION_MANAGE_WRITE_SETTINGS);
            }
        }
        /// <summary>
        /// When no account is logged in, the settings item is retitled as a login entry.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu) {
            MenuInflater.Inflate(Resource.Menu.activity_main_menu, menu);
            if (!AuthManagerSingleton.Instance.IsConnected()) {
                menu.FindItem(Resource.Id.menu_settings).SetTitle("Acessar Conta");
            }
            return true;
        }

        /// <summary>
        /// The settings item opens the login flow and finishes this activity when logged out, or
        /// opens account settings when logged in.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item) {
            switch (item.ItemId) {
                case Android.Resource.Id.Home:
                    return true;
                case Resource.Id.menu_settings:
                    if (!AuthManagerSingleton.Instance.IsConnected()) {
                        StartActivity(typeof(LauncherActivity));
                        Finish();
                    }
                    else {
                        StartActivity(typeof(AccSettingsActivity));
                    }
                    return true;
                case Resource.Id.menu_about:
                    StartActivity(typeof(AboutActivity));
                    return true;
                // Closing unregisters from the SIP server and cancels the service notification
                // before finishing the activity, stopping the service, finishing the task's
                // activities and killing the process; the kill comes last, so no code after it
                // runs.
                case Resource.Id.menu_close:
                    PortSipManager.Instance.UnregisterToServer();
                    if (CallReceiverService.mNotificationManager != null)
                        CallReceiverService.mNotificationManager.Cancel(CallReceiverService.SERVICE_ID);
                    Finish();
                    service = new Intent(this, typeof(CallReceiverService));
                    StopService(service);
                    FinishAffinity();
                    System.Diagnostics.Process.GetCurrentProcess().Kill();
                    return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Smoothly scrolls to the dialer tab and writes the number into the dialer fragment
        /// created in setupViewPager.
        /// </summary>
        internal void ShowDialer(string number) {
            viewPager.SetCurrentItem(0, true);
            Console.WriteLine("Sending number: " + number);
            dialerFragment.tvNumber.Text = number;
        }

        /// <summary>
        /// The order of AddFragment calls fixes the indexes used throughout the activity: 0 dialer,
        /// 1 call log, 2 contacts, 3 PABX. Titles are empty because the tabs show only icons.
        /// </summary>
        private void setupViewPager(ViewPager viewPager) {
            Adapter adapter = new Adapter(this.SupportFragmentManager);
            dialerFragment = new DialerFragment();
            adapter.AddFragment(dialerFragment, "");
            adapter.AddFragment(new CallLogTabsFragment(), "");
            adapter.AddFragment(new ContactTabsFragment(), "");
            adapter.AddFragment(new PABXFragment(), "");
            viewPager.Adapter = adapter;

            viewPager.PageSelected += ViewPager_PageSelected;
        }

        /// <summary>
        /// The inner contact fragments contribute options menu items only while the contacts tab
        /// (2) is selected, and the call log fragments only while the call log tab (1) is selected.
        /// InvalidateOptionsMenu rebuilds the menu to match, and then only the selected tab icon is
        /// made opaque.
        /// </summary>
        private void ViewPager_PageSelected(object sender, ViewPager.PageSelectedEventArgs e) {
            var contactTabsFragment = (viewPager.Adapter as Adapter).fragments[2] as ContactTabsFragment;
            var contactViewPager = contactTabsFragment.viewPagerContacts;
            if (contactViewPager != null) {
                foreach (var contactFavoritesFragment in (contactViewPager.Adapter as ContactTabsFragmentAdapter).fragments) {
                    (contactFavoritesFragment as ContactsFragment).HasOptionsMenu = e.Position == 2;
                }
            }

            var calllogTabsFragment = (viewPager.Adapter as Adapter).fragments[1] as CallLogTabsFragment;
            var calllogViewPager = calllogTabsFragment.viewPagerCallLog;
            if (calllogViewPager != null) {
                foreach (var callLogFragment in (calllogViewPager.Adapter as CallLogTabsFragmentAdapter).fragments) {
                    (callLogFragment as CallLogFragment).HasOptionsMenu = e.Position == 1;
                }
            }

            InvalidateOptionsMenu();

            tabLayout.GetTabAt(0).Icon.SetAlpha(128);
            tabLayout.GetTabAt(1).Icon.SetAlpha(128);
            tabLayout.GetTabAt(2).Icon.SetAlpha(128);
            tabLayout.GetTabAt(3).Icon.SetAlpha(128);

            tabLayout.GetTabAt(e.Position).Icon.SetAlpha(255);
        }

        /// <summary>
        /// Pager adapter backed by two parallel lists. AddFragment appends to both, so a fragment
        /// and its title share the same index.
        /// </summary>
        class Adapter : FragmentPagerAdapter {
            public List<Android.Support.V4.App.Fragment> fragments = new List<Android.Support.V4.App.Fragment>();
            public List<string> fragmentTitles = new List<string>();

            public Adapter(Android.Support.V4.App.FragmentManager fm) : base(fm) { }

            public void AddFragment(Android.Support.V4.App.Fragment fragment, string title) {
                fragments.Add(fragment);
                fragmentTitles.Add(title);
            }

            /// <summary>
            /// Returns the instance created in setupViewPager instead of creating a new fragment
            /// for each position.
            /// </summary>
            public override Android.Support.V4.App.Fragment GetItem(int position) {
                return fragments[position];
            }

            public override int Count {
                get {
                    return fragments.Count;
                }
            }

            /// <summary>
            /// Wraps the stored title, which is empty for every tab added in setupViewPager, as a
            /// Java string for the pager.
            /// </summary>
            public override Java.Lang.ICharSequence GetPageTitleFormatted(int position) {
                return new Java.Lang.String(fragmentTitles[position]);
            }
        }
    }
}

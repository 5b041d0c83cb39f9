/*
 * Builds the contacts screen as four ContactsFragment tabs and keeps the PBX extension list in
 * step with the SIP engine. Each registration success, registration failure or provisioning event
 * triggers LoadFromPABX, which fetches the PBX agenda and rebuilds ContactManager's PBX contacts.
 * It also starts or ends dialog subscriptions for monitored extensions and reloads the tabs. The
 * static FragmentsToReload list lets other code reload or refresh every live tab through
 * ReloadFrags and RefreshFrags.
 */
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Views;
using Android.Widget;
using Tallelio.Shared;
using System.Collections.Generic;
using System.Linq;

namespace Tallelio.Droid
{
    public class ContactTabsFragment : Android.Support.V4.App.Fragment
    {
        /// <summary>
        /// Starts false, so the first agenda load subscribes every monitored internal extension;
        /// after that, only contacts without a subscription id are subscribed. Being static, it
        /// stays set across recreated fragments for the life of the process.
        /// </summary>
        public static bool m_AlreadySubscribed = false;
        public static List<ContactsFragment> FragmentsToReload = new List<ContactsFragment>();

        public override View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            View v = inflater.Inflate(Resource.Layout.TabsFragment, container, false);

            return v;
        }

        public ViewPager viewPagerContacts;
        TabLayout tabLayout;
        ContactsFragment celularFrag;
        ContactsFragment centralFrag;
        ContactsFragment agendaFrag;
        /// <summary>
        /// The handlers are kept in fields so OnDestroyView can detach the same delegate instances;
        /// a newly created lambda would not match and could not be removed.
        /// </summary>
        System.EventHandler registerSuccess, registerFailed, provisioningProfile;

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            viewPagerContacts = view.FindViewById<ViewPager>(Resource.Id.viewpager);

            if (viewPagerContacts != null)
            {
                setupViewPager(viewPagerContacts);
            }

            tabLayout = view.FindViewById<TabLayout>(Resource.Id.tabLayout);
            tabLayout.SetupWithViewPager(viewPagerContacts);

            viewPagerContacts.PageSelected += ViewPagerContacts_PageSelected;

            PortSipManager.Instance.engineListeners.RegisterSuccess += registerSuccess = (sender, e) => {
                LoadFromPABX(celularFrag, centralFrag, agendaFrag, true);
            };

            PortSipManager.Instance.engineListeners.RegisterFailed += registerFailed = (sender, e) => {
                LoadFromPABX(celularFrag, centralFrag, agendaFrag, true);
            };

            PortSipManager.Instance.engineListeners.ProvisioningProfile += provisioningProfile = (sender, e) => {
                LoadFromPABX(celularFrag, centralFrag, agendaFrag, true);
            };
        }

        public override void OnDestroyView()
        {
            PortSipManager.Instance.engineListeners.RegisterSuccess -= registerSuccess;
            PortSipManager.Instance.engineListeners.RegisterFailed -= registerFailed;
            PortSipManager.Instance.engineListeners.ProvisioningProfile -= provisioningProfile;
            // Only this instance's tabs are removed from the shared static list, so ReloadFrags no
            // longer reaches fragments whose views are gone.
            foreach (var item in (viewPagerContacts.Adapter as ContactTabsFragmentAdapter).fragments)
                FragmentsToReload.Remove(item as ContactsFragment);
            base.OnDestroyView();
        }

        void ViewPagerContacts_PageSelected(object sender, ViewPager.PageSelectedEventArgs e)
        {
            // Positions 1 and 2 are the Agenda and Ramais tabs, which refetch from the PBX without
            // a toast. Position 3, Favoritos, only reloads its own list. Position 0 does nothing.
            switch (e.Position)
            {
                case 1:
                case 2:
                    {

                        LoadFromPABX(celularFrag, centralFrag, agendaFrag, false);
                    }
                    break;
                case 3:
                    {
                        var fragment = (viewPagerContacts.Adapter as ContactTabsFragmentAdapter).fragments[e.Position] as ContactsFragment;
                        fragment.ReloadList();
                    }
                    break;
            }
        }

        private void setupViewPager(ViewPager viewPager)
        {
            celularFrag = new ContactsFragment();
            celularFrag.TabPosition = 0;

            agendaFrag = new ContactsFragment();
            agendaFrag.TabPosition = 1;

            centralFrag = new ContactsFragment();
            centralFrag.TabPosition = 2;

            var favFrag = new ContactsFragment();
            favFrag.TabPosition = 3;

            ContactTabsFragmentAdapter adapter = new ContactTabsFragmentAdapter(ChildFragmentManager);

            adapter.AddFragment(celularFrag, "Celular");
            adapter.AddFragment(agendaFrag, "Agenda");
            adapter.AddFragment(centralFrag, "Ramais");
            adapter.AddFragment(favFrag, "Favoritos");
            
            // A limit of 3 with four pages keeps every tab alive, so the fragment fields stay
            // attached while the user swipes.
            viewPager.OffscreenPageLimit = 3;
            viewPager.Adapter = adapter;

            FragmentsToReload.Add(celularFrag);
            FragmentsToReload.Add(agendaFrag);
            FragmentsToReload.Add(centralFrag);
            FragmentsToReload.Add(favFrag);
        }

        /// <summary>
        /// The three parameters shadow the fields of the same names, and callers pass those fields.
        /// GetAgenda takes a success callback and a failure callback. Both switch to the UI thread
        /// only while Activity is not null.
        /// </summary>
        public void LoadFromPABX(ContactsFragment celularFrag, ContactsFragment centralFrag, ContactsFragment agendaFrag, bool showSucessMessage)
        {
            PABXCommunicationManager.Instance.GetAgenda(() => {

                Activity?.RunOnUiThread(() => {

                    // These snapshots are taken before clearing. The old contacts supply
                    // subscription ids and online state to the rebuilt entries. The copy of the
                    // monitor list is whittled down to the entries that no longer appear in the
                    // agenda.
                    var oldContacts = new List<ContactShared>(ContactManager.Instance.ContactsPABX);

                    var monitorItems = new List<string>(MonitorBlfManager.Instance.Items);

                    ContactManager.Instance.ContactsPABX.Clear();

                    foreach (var item in PABXCommunicationManager.Instance.Agenda)
                    {
                        var c = new ContactShared()
                        {
                            Name = item.UsernameRamal,
                            InternalNumber = item.InternalRamal
                        };

                        c.Numbers.Add(item.NameRamal);

                        // The check uses the live monitor list rather than the copy, because
                        // entries are removed from the copy as they are matched. An existing
                        // subscription id is carried over from the old contact with the same first
                        // number; otherwise 0 marks the contact as unsubscribed.
                        if (MonitorBlfManager.Instance.Items.Contains(item.NameRamal))
                        {
                            var oldMonitoredContact = oldContacts.FirstOrDefault(p => p.Numbers.Count > 0 && p.Numbers[0] == item.NameRamal);
                            if (oldMonitoredContact != null)
                            {
                                c.MonitorSubscribeId = oldMonitoredContact.MonitorSubscribeId;
                            }
                            else
                            {
                                c.MonitorSubscribeId = 0;
                            }
                            c.IsMonitored = true;
                            monitorItems.Remove(item.NameRamal);
                        }
                        else
                        {
                            c.IsMonitored = false;
                        }

                        ContactManager.Instance.ContactsPABX.Add(c);

                        // Online state is matched by name, not by number.
                        var tempOldContact = oldContacts.FirstOrDefault(p => p.Name == c.Name);
                        if (tempOldContact != null)
                        {
                            c.IsOnline = tempOldContact.IsOnline;
                        }

                        // Example: on the first load every internal, monitored extension
                        // subscribes. On later loads, an extension whose old contact had id 42
                        // keeps 42 and is skipped, while a newly monitored one with id 0
                        // subscribes and stores the returned id.
                        if (!m_AlreadySubscribed || (c.MonitorSubscribeId == 0))
                        {
                            if ((c.InternalNumber) && (c.IsMonitored))
                            {
                                Android.Util.Log.Debug("TallelioStatus", "Subscribing:" + c.Numbers[0]);

                                c.MonitorSubscribeId = PortSipManager.Instance.engine.sendSubscription(c.Numbers[0], "dialog");
                            }
                        }
                    }

                    ContactManager.Instance.SortContactsPabx();

                    // Whatever is left in monitorItems was monitored but is missing from the new
                    // agenda. For example, monitored "201" and "202" with an agenda holding only
                    // "201" leaves "202". It is removed from the monitor list, and if its old
                    // contact had a subscription id, that subscription is terminated.
                    foreach (var tempItem in monitorItems)
                    {
                        MonitorBlfManager.Instance.Remove(tempItem);

                        var monConf = oldContacts.FirstOrDefault(p => p.Numbers.Count > 0 && p.Numbers[0] == tempItem);
                        if ((monConf != null) && (monConf.MonitorSubscribeId != 0))
                        {
                            PortSipManager.Instance.engine.terminateSubscription(monConf.MonitorSubscribeId);
                        }
                    }

                    m_AlreadySubscribed = true;

                    // The fourth tab is not reloaded here; it reloads when selected or through
                    // ReloadFrags.
                    centralFrag.ReloadList();
                    celularFrag.ReloadList();
                    agendaFrag.ReloadList();

                    if (showSucessMessage)
                    {
                        Toast.MakeText(Activity, "Agenda da central carregada com sucesso.", ToastLength.Long).Show();
                    }
                });

            }, () => {

                if (Activity != null)
                {
                    Activity.RunOnUiThread(() => {

                    });
                }

            });
        }

        public static void ReloadFrags()
        {
            foreach (var item in FragmentsToReload)
            {
                item.ReloadList();
            }
        }

        public static void RefreshFrags()
        {
            foreach (var item in FragmentsToReload)
            {
                item.RefreshList();
            }
        }

    }

    class ContactTabsFragmentAdapter : FragmentPagerAdapter
    {
        public System.Collections.Generic.List<Android.Support.V4.App.Fragment> fragments = new System.Collections.Generic.List<Android.Support.V4.App.Fragment>();
        public System.Collections.Generic.List<string> fragmentTitles = new System.Collections.Generic.List<string>();


        public ContactTabsFragmentAdapter(FragmentManager fm) : base(fm)
        {

        }

        public void AddFragment(Android.Support.V4.App.Fragment fragment, string title)
        {
            fragments.Add(fragment);
            fragmentTitles.Add(title);
        }

        public override Android.Support.V4.App.Fragment GetItem(int position)
        {
            return fragments[position];
        }

        public override int Count
        {
            get
            {
                return fragments.Count;
            }
        }

        public override Java.Lang.ICharSequence GetPageTitleFormatted(int position)
        {
            return new Java.Lang.String(fragmentTitles[position]);
        }
    }
}

/*
 * Shows a call log as two swipeable tabs, both backed by CallLogFragment instances, with the
 * second set to show only missed calls. OnCreateView inflates the shared tabs layout.
 * OnViewCreated then finds the pager, fills it through setupViewPager and links the tab strip to
 * it. Each page change asks the newly shown fragment to refresh its list. The adapter class holds
 * the fragments and their titles in two parallel lists.
 */
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Views;

namespace Tallelio.Droid
{
    public class CallLogTabsFragment : Android.Support.V4.App.Fragment
    {
        public override View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            View v = inflater.Inflate(Resource.Layout.TabsFragment, container, false);

            return v;
        }

        public ViewPager viewPagerCallLog;
        TabLayout tabLayout;

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            viewPagerCallLog = view.FindViewById<ViewPager>(Resource.Id.viewpager);

            if (viewPagerCallLog != null)
            {
                setupViewPager(viewPagerCallLog);
            }

            tabLayout = view.FindViewById<TabLayout>(Resource.Id.tabLayout);
            tabLayout.SetupWithViewPager(viewPagerCallLog);

        }

        /// <summary>
        /// Both tabs are created up front and added in order, so position 0 holds all calls and
        /// position 1 holds missed calls. OffscreenPageLimit 2 keeps both pages alive, so neither
        /// is recreated while swiping.
        /// </summary>
        private void setupViewPager(ViewPager viewPager)
        {
            CallLogTabsFragmentAdapter adapter = new CallLogTabsFragmentAdapter(ChildFragmentManager);
            adapter.AddFragment(new CallLogFragment(), "Todos");
            CallLogFragment CLFrag = new CallLogFragment();
            CLFrag.ShowOnlyMissing = true;
            adapter.AddFragment(CLFrag, "Perdidas");
            viewPager.OffscreenPageLimit = 2;
            viewPager.Adapter = adapter;

            viewPager.PageSelected += ViewPager_PageSelected;
        }

        void ViewPager_PageSelected(object sender, ViewPager.PageSelectedEventArgs e)
        {
            // The position from the event indexes the adapter's own list. This works because
            // GetItem returns those same instances in the same order.
            var fragment = (viewPagerCallLog.Adapter as CallLogTabsFragmentAdapter).fragments[e.Position] as CallLogFragment;

            fragment.UpdateList();
        }
    }

    class CallLogTabsFragmentAdapter : FragmentPagerAdapter
    {
        public System.Collections.Generic.List<Android.Support.V4.App.Fragment> fragments = new System.Collections.Generic.List<Android.Support.V4.App.Fragment>();
        public System.Collections.Generic.List<string> fragmentTitles = new System.Collections.Generic.List<string>();


        public CallLogTabsFragmentAdapter(FragmentManager fm) : base(fm)
        {
        }

        /// <summary>
        /// Appending to both lists together keeps each title at the same index as its fragment,
        /// which GetPageTitleFormatted relies on.
        /// </summary>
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

// Stand-in device (not part of Android): the layout pass a device runs after each message of the UI queue (pagers
// attach their fragments, recycler and list views make their item views, the options menu is made) and the screen
// as text.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.App;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Fragment = Android.Support.V4.App.Fragment;
using SupportAlertDialog = Android.Support.V7.App.AlertDialog;

namespace Android.Host
{
    public sealed partial class Emulator
    {
        /// <summary>
        /// Builds what each adapter and fragment shows by calling it straight from a layout pass,
        /// then renders the top activity, its options menu and its dialogs as text. Each table
        /// remembers, per pager, recycler, list or activity, the adapter or menu owners last seen,
        /// so unchanged ones are skipped on later passes.
        /// </summary>
        private static readonly HashSet<View> dirty = new HashSet<View>();
        private readonly Dictionary<Activity, List<(Fragment Fragment, ViewPager Pager, int Index)>> fragments = new Dictionary<Activity, List<(Fragment, ViewPager, int)>>();
        private readonly Dictionary<Activity, (IMenu Menu, Fragment[] Owners)> menus = new Dictionary<Activity, (IMenu, Fragment[])>();
        private readonly Dictionary<ViewPager, PagerAdapter> pagers = new Dictionary<ViewPager, PagerAdapter>();
        private readonly Dictionary<RecyclerView, (RecyclerView.Adapter Adapter, List<RecyclerView.ViewHolder> Holders)> recyclers
            = new Dictionary<RecyclerView, (RecyclerView.Adapter, List<RecyclerView.ViewHolder>)>();
        private readonly Dictionary<AbsListView, IListAdapter> lists = new Dictionary<AbsListView, IListAdapter>();

        /// <summary>A recycler view whose adapter reported a change: its items are bound again at the next layout.</summary>
        internal static void Invalidate(View view)
        {
            lock (dirty)
                dirty.Add(view);
        }

        private static bool Dirty(View view)
        {
            lock (dirty)
                return dirty.Remove(view);
        }

        /// <summary>Lays out the screen (the top activity and the dialogs' views); true if it changed anything.</summary>
        private bool Layout()
        {
            Activity top = background ? null : Activity;
            bool changed = top != null && (Lay(top.ContentView, top) | BuildMenu(top));
            foreach (Dialog d in Dialogs())
                if (d is SupportAlertDialog a && a.View != null)
                    changed |= Lay(a.View, d.Context as Activity);
            return changed;
        }

        private bool Lay(View view, Activity activity)
        {
            bool changed = false;
            switch (view)
            {
                case ViewPager pager when pager.Adapter is FragmentPagerAdapter adapter && (!pagers.TryGetValue(pager, out PagerAdapter old) || old != adapter):
                    pagers[pager] = adapter;
                    pager.RemoveAllViews();
                    // Every page is created at once, with OnCreate, OnCreateView and OnViewCreated
                    // called directly; Android's ViewPager creates only pages near the current
                    // one, and the fragment manager also runs OnAttach, OnActivityCreated and
                    // OnStart.
                    for (int i = 0; i < adapter.Count; i++)
                        Attach(adapter.GetItem(i), pager, i, activity);
                    changed = true;
                    break;
                case RecyclerView recycler:
                    changed = Bind(recycler);
                    break;
                case AbsListView list:
                    changed = Fill(list);
                    break;
            }
            if (view is ViewGroup group)
                for (int i = 0; i < group.ChildCount; i++)
                    changed |= Lay(group.GetChildAt(i), activity);
            return changed;
        }

        /// <summary>Adds a pager's fragment as its page: OnCreate, OnCreateView, OnViewCreated, and OnResume when the activity is resumed.</summary>
        private void Attach(Fragment fragment, ViewPager pager, int index, Activity activity)
        {
            fragment.Activity = (FragmentActivity)activity;
            fragment.OnCreate(null);
            View view = fragment.OnCreateView(activity.LayoutInflater, pager, null);
            pager.AddView(view ?? new FrameLayout(activity));
            if (view != null)
                fragment.OnViewCreated(view, null);
            if (!fragments.TryGetValue(activity, out var list))
                fragments[activity] = list = new List<(Fragment, ViewPager, int)>();
            list.Add((fragment, pager, index));
            if (states.TryGetValue(activity, out State state) && state == State.Resumed)
                fragment.OnResume();
        }

        /// <summary>Binds every item through the adapter, keeping the view holders made before.</summary>
        private bool Bind(RecyclerView recycler)
        {
            RecyclerView.Adapter adapter = recycler.GetAdapter();
            recyclers.TryGetValue(recycler, out var old);
            if (!Dirty(recycler) && old.Adapter == adapter)
                return false;
            List<RecyclerView.ViewHolder> holders = old.Adapter == adapter ? old.Holders : new List<RecyclerView.ViewHolder>();
            recyclers[recycler] = (adapter, holders);
            recycler.RemoveAllViews();
            int count = adapter?.ItemCount ?? 0;
            if (holders.Count > count)
                holders.RemoveRange(count, holders.Count - count);
            for (int i = 0; i < count; i++)
            {
                // A holder is made and bound for every item, not just the visible ones as in
                // Android's RecyclerView, and OnCreateViewHolder always gets view type 0, whatever
                // GetItemViewType returns.
                if (i == holders.Count)
                    holders.Add(adapter.OnCreateViewHolder(recycler, 0));
                adapter.OnBindViewHolder(holders[i], i);
                recycler.AddView(holders[i].ItemView);
            }
            return true;
        }

        /// <summary>Makes a list's item views from its adapter (again at each layout, as rows are redrawn); true for a new adapter.</summary>
        private bool Fill(AbsListView list)
        {
            IListAdapter adapter = list.Adapter;
            bool changed = !lists.TryGetValue(list, out IListAdapter old) || old != adapter;
            lists[list] = adapter;
            var rows = Enumerable.Range(0, list.ChildCount).Select(list.GetChildAt).ToList();
            list.RemoveAllViews();
            // Every row is made, not just the rows on screen as in Android's ListView.
            for (int i = 0; i < (adapter?.Count ?? 0); i++)
            {
                View row = adapter.GetView(i, i < rows.Count ? rows[i] : null, list);
                if (list.ChoiceMode != ChoiceMode.None)
                {
                    if (row is CheckedTextView checkedText)
                        checkedText.Checked = list.IsItemChecked(i);
                    else if (row is CompoundButton button)
                        button.Checked = list.IsItemChecked(i);
                }
                list.AddView(row);
            }
            return changed;
        }

        /// <summary>The fragments whose menu shows: those with HasOptionsMenu that are the current page of their pager.</summary>
        private Fragment[] MenuFragments(Activity activity) => fragments.TryGetValue(activity, out var list)
            ? list.Where(f => f.Fragment.HasOptionsMenu && f.Pager.CurrentItem == f.Index).Select(f => f.Fragment).ToArray() : new Fragment[0];

        /// <summary>Makes the options menu when there is none or when InvalidateOptionsMenu or a page change asked for a new one.</summary>
        private bool BuildMenu(Activity activity)
        {
            Fragment[] owners = MenuFragments(activity);
            if (menus.TryGetValue(activity, out var m) && m.Owners.SequenceEqual(owners))
                return false;
            var menu = new Menu();
            menus[activity] = (menu, owners);
            activity.OnCreateOptionsMenu(menu);
            foreach (Fragment f in owners)
                f.OnCreateOptionsMenu(menu, activity.MenuInflater);
            // OnPrepareOptionsMenu runs only when the menu is rebuilt, whereas Android calls it
            // again before each time the menu is shown.
            activity.OnPrepareOptionsMenu(menu);
            return true;
        }

        private IMenu OptionsMenu(Activity activity)
        {
            BuildMenu(activity);
            return menus[activity].Menu;
        }

        /// <summary>
        /// The screen as text: the activity's class and title, the options menu, each shown view with its id (LIST#N/ID inside
        /// lists), type, text and state, and the dialogs on top.
        /// </summary>
        public string Screen()
        {
            Activity top = background ? null : Activity;
            if (top == null)
                return "SCREEN " + (background ? "home" : "none") + "\n";
            var s = new StringBuilder("SCREEN " + top.GetType().Name + " " + Quote((top as AppCompatActivity)?.SupportActionBar?.Title ?? top.Title) + "\n");
            var items = new List<string>();
            IMenu menu = OptionsMenu(top);
            for (int i = 0; i < menu.Size(); i++)
                if (menu.GetItem(i).IsVisible)
                    items.Add(Inflater.IdName(menu.GetItem(i).ItemId) + " " + Quote(menu.GetItem(i).TitleFormatted)
                        + (menu.GetItem(i).ActionView is SearchView search ? " query " + Quote(search.Query) : "") + (menu.GetItem(i).IsEnabled ? "" : " disabled"));
            if (items.Count > 0)
                s.Append("MENU ").Append(string.Join(" | ", items)).Append('\n');
            Dump(s, top.ContentView, "", 1);
            foreach (Dialog d in Dialogs())
            {
                s.Append("DIALOG ").Append(Describe(d)).Append('\n');
                Dump(s, (d as SupportAlertDialog)?.View, "", 1);
            }
            return s.ToString();
        }

        private static void Dump(StringBuilder s, View view, string prefix, int depth)
        {
            if (view == null || view.Visibility != ViewStates.Visible)
                return;
            string line = Describe(view);
            if (line != null)
                s.Append(' ', depth++ * 2).Append(prefix).Append(Inflater.IdName(view.Id)).Append(' ').Append(line).Append('\n');
            if (view is ViewPager pager)
                Dump(s, pager.GetChildAt(pager.CurrentItem), prefix, depth);
            else if (view is RecyclerView || view is AbsListView)
            {
                var list = (ViewGroup)view;
                for (int i = 0; i < list.ChildCount; i++)
                {
                    View item = list.GetChildAt(i);
                    string address = prefix + Inflater.IdName(list.Id) + "#" + i;
                    bool? listChecked = list is AbsListView l && l.ChoiceMode != ChoiceMode.None ? l.IsItemChecked(i) : (bool?)null;
                    s.Append(' ', depth * 2).Append(address).Append(' ').Append(Describe(item) ?? item.GetType().Name)
                        .Append(listChecked == null || item is CompoundButton || item is CheckedTextView ? "" : listChecked.Value ? " checked" : " unchecked").Append('\n');
                    if (item is ViewGroup g)
                        for (int j = 0; j < g.ChildCount; j++)
                            Dump(s, g.GetChildAt(j), address + "/", depth + 1);
                }
            }
            else if (view is ViewGroup group)
                for (int i = 0; i < group.ChildCount; i++)
                    Dump(s, group.GetChildAt(i), prefix, depth);
        }

        /// <summary>A view's type, text and state; null for one the screen does not show (layouts and images without id, empty texts).</summary>
        private static string Describe(View view)
        {
            var s = new StringBuilder(view.GetType().Name);
            switch (view)
            {
                case TextView text:
                    if (text.Text == "" && text.Hint != null)
                        s.Append(" hint ").Append(Quote(text.Hint));
                    else
                        s.Append(' ').Append(Quote(text.Text));
                    break;
                case ImageView image when image.Drawable?.ResourceId > 0:
                    s.Append(" @").Append(Inflater.Name(image.Drawable.ResourceId, "drawable"));
                    break;
                case Toolbar toolbar:
                    s.Append(' ').Append(Quote(toolbar.Title));
                    break;
                case CollapsingToolbarLayout collapsing:
                    s.Append(' ').Append(Quote(collapsing.Title));
                    break;
                case TabLayout tabs:
                    for (int i = 0; tabs.GetTabAt(i) != null; i++)
                        s.Append(i == 0 ? " tabs " : " | ").Append(Quote(tabs.GetTabAt(i).Text));
                    break;
                case ViewPager pager:
                    s.Append(" page ").Append(pager.CurrentItem).Append(" of ").Append(pager.Adapter?.Count ?? 0);
                    break;
                case RecyclerView recycler:
                    s.Append(' ').Append(recycler.ChildCount).Append(" items");
                    break;
                case AbsListView list:
                    s.Append(' ').Append(list.ChildCount).Append(" items");
                    break;
                case Spinner spinner:
                    for (int i = 0; i < spinner.Count; i++)
                    {
                        View item = spinner.RawAdapter.GetView(i, null, spinner);
                        string text = (item as TextView ?? item.FindViewById<TextView>(Resource.Id.Text1))?.Text;
                        s.Append(i == 0 ? " items " : " | ").Append(Quote(text)).Append(i == spinner.SelectedItemPosition ? " selected" : "");
                    }
                    break;
                default:
                    if (view.Id == -1)
                        return null;
                    break;
            }
            if (view.Id == -1 && (view is TextView t ? t.Text == "" && t.Hint == null : view is ImageView))
                return null;
            if (view is CompoundButton button)
                s.Append(button.Checked ? " checked" : " unchecked");
            if (view is CheckedTextView checkedText)
                s.Append(checkedText.Checked ? " checked" : " unchecked");
            if (!view.Enabled)
                s.Append(" disabled");
            if (view.Selected)
                s.Append(" selected");
            return s.ToString();
        }
    }
}

// Stand-in for Xamarin.Android.Support.Design (TabLayout, AppBarLayout, CollapsingToolbarLayout,
// FloatingActionButton, TextInputLayout), which is not served here. A tab layout keeps its tabs and
// follows the pager it is set up with.
using System.Collections.Generic;
using Android.Content;
using Android.Util;
using Android.Graphics.Drawables;
using Android.Support.V4.View;
using Android.Widget;

namespace Android.Support.Design.Widget
{
    public class TabLayout : HorizontalScrollView
    {
        private readonly List<Tab> tabs = new List<Tab>();
        private ViewPager viewPager;

        public TabLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public Tab GetTabAt(int index) => index >= 0 && index < tabs.Count ? tabs[index] : null;

        /// <summary>One tab per page of the pager's adapter, titled as the adapter titles it.</summary>
        public void SetupWithViewPager(ViewPager viewPager)
        {
            this.viewPager = viewPager;
            // Tabs are built once here. Unlike the library, the layout does not follow later
            // changes to the adapter's pages.
            tabs.Clear();
            for (int i = 0; i < (viewPager?.Adapter?.Count ?? 0); i++)
                tabs.Add(new Tab(this) { Text = viewPager.Adapter.GetPageTitleFormatted(i)?.ToString() });
        }

        public sealed class Tab : Java.Lang.Object
        {
            private readonly TabLayout parent;

            internal Tab(TabLayout parent)
            {
                this.parent = parent;
            }

            public string Text { get; set; }
            public Drawable Icon { get; set; }
            public int Position => parent.tabs.IndexOf(this);

            public Tab SetIcon(int resId)
            {
                Icon = new Drawable { ResourceId = resId };
                return this;
            }

            /// <summary>
            /// Only moves the pager to this tab's page and does nothing when no pager is set up.
            /// The library also marks the tab selected and tells the tab listeners.
            /// </summary>
            public void Select() => parent.viewPager?.SetCurrentItem(Position, true);
        }
    }

    public class AppBarLayout : LinearLayout
    {
        public AppBarLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class CollapsingToolbarLayout : FrameLayout
    {
        public CollapsingToolbarLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public string Title { get; set; }

        public void SetTitle(string title) => Title = title;
    }

    public class FloatingActionButton : ImageButton
    {
        public FloatingActionButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class TextInputLayout : LinearLayout
    {
        public TextInputLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }
}

namespace Android.Support.Design.Internal
{
    public class BottomNavigationMenuView : Android.Views.ViewGroup
    {
        public BottomNavigationMenuView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }
}

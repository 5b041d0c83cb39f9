// Stand-in for Xamarin.Android.Support.V4's Android.Support.V4.View (ViewPager, PagerAdapter,
// MenuItemCompat), which is not served here. A pager keeps its adapter and current page.
using System;
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Support.V4.View
{
    public abstract class PagerAdapter : Java.Lang.Object
    {
        public abstract int Count { get; }

        public virtual Java.Lang.ICharSequence GetPageTitleFormatted(int position) => null;
    }

    public class ViewPager : ViewGroup
    {
        private int currentItem;

        public ViewPager(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public virtual PagerAdapter Adapter { get; set; }
        public int OffscreenPageLimit { get; set; } = 1;

        public event EventHandler<PageSelectedEventArgs> PageSelected;

        public int CurrentItem
        {
            get => currentItem;
            set => SetCurrentItem(value, true);
        }

        /// <summary>
        /// Takes any index, with or without an adapter. The library clamps the index to the
        /// adapter's pages and does nothing when there is no adapter or no page.
        /// </summary>
        public virtual void SetCurrentItem(int item, bool smoothScroll)
        {
            if (item == currentItem)
                return;
            currentItem = item;
            PageSelected?.Invoke(this, new PageSelectedEventArgs(item));
        }

        public class PageSelectedEventArgs : EventArgs
        {
            public PageSelectedEventArgs(int position)
            {
                Position = position;
            }

            public int Position { get; }
        }
    }

    public static class MenuItemCompat
    {
        public static Android.Views.View GetActionView(IMenuItem item) => item.ActionView;
    }
}

// Stand-in for Xamarin.Android.Support.V7.RecyclerView (RecyclerView with its Adapter, ViewHolder and
// LayoutManager, LinearLayoutManager, ItemTouchHelper), which is not served here. A recycler view
// keeps its adapter and layout manager; an adapter tells the views it is set on when its data changes.
using System.Collections.Generic;
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Support.V7.Widget
{
    public class RecyclerView : ViewGroup
    {
        private Adapter adapter;
        private LayoutManager layoutManager;

        public RecyclerView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public bool HasFixedSize { get; set; }

        public virtual void SetLayoutManager(LayoutManager layout) => layoutManager = layout;

        public Adapter GetAdapter() => adapter;

        public virtual void SetAdapter(Adapter adapter)
        {
            this.adapter?.Observers.Remove(this);
            this.adapter = adapter;
            adapter?.Observers.Add(this);
            OnDataSetChanged();
        }

        /// <summary>Where the views are bound again from the adapter: on a new adapter and on each change it reports.</summary>
        protected internal virtual void OnDataSetChanged()
        {
            Android.Host.Emulator.Invalidate(this);
        }

        public abstract class Adapter : Java.Lang.Object
        {
            internal readonly List<RecyclerView> Observers = new List<RecyclerView>();

            public abstract int ItemCount { get; }
            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);
            public abstract void OnBindViewHolder(ViewHolder holder, int position);

            public void NotifyDataSetChanged()
            {
                foreach (RecyclerView view in Observers.ToArray())
                    view.OnDataSetChanged();
            }
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(View itemView)
            {
                ItemView = itemView;
            }

            public View ItemView { get; }
        }

        public abstract class LayoutManager : Java.Lang.Object
        {
        }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public LinearLayoutManager(Context context)
        {
        }
    }
}

namespace Android.Support.V7.Widget.Helper
{
    public class ItemTouchHelper : Java.Lang.Object
    {
    }
}

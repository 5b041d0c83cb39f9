/*
 * Backs a RecyclerView that lists option strings, each row showing its text and a checkbox that
 * reflects a parallel array of flags. The constructor resolves the theme's selectable background
 * once and applies it to every row it creates. Binding copies the string and flag for the position
 * and tags the row view with its index, so the click handler can recover which row was tapped.
 */
using Android.Content;
using Android.Graphics;
using Android.Provider;
using Android.Runtime;
using Android.Support.Design.Internal;
using Android.Support.Design.Widget;
using Android.Support.V4.Content;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Tallelio.Shared;
using Newtonsoft.Json;
using System.Collections.Generic;
using Environment = Android.OS.Environment;
using Uri = Android.Net.Uri;

namespace Tallelio.Droid
{
    public class CategoryOptionsAdapter : Android.Support.V7.Widget.RecyclerView.Adapter
    {
        private int background;
        private List<string> values;
        Android.App.Activity _parent;

        public string GetValueAt(int position) { return values[position]; }

        private int positionClicked;

        /// <summary>
        /// Read by position alongside values, so it must hold at least as many entries as the item
        /// list; a shorter array throws when a later row is bound.
        /// </summary>
        private bool[] marked;

        Android.Util.TypedValue typedValue = new Android.Util.TypedValue();
        public CategoryOptionsAdapter(Android.App.Activity context, List<string> items, bool[] marked)
        {
            this._parent = context;

            // Resolving the attribute with resolveRefs set to true yields a drawable resource id,
            // which each row sets as its background to get touch feedback.
            context.Theme.ResolveAttribute(Resource.Attribute.selectableItemBackground, typedValue, true);

            background = typedValue.ResourceId;

            values = items;

            this.marked = marked;
        }

        public override Android.Support.V7.Widget.RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View view = Android.Views.LayoutInflater.From(parent.Context).Inflate(Resource.Layout.spinner_item_widget_fact, parent, false);
            view.SetBackgroundResource(background);
            return new ViewHolder(view);
        }

        public override void OnBindViewHolder(Android.Support.V7.Widget.RecyclerView.ViewHolder holder, int position)
        {
            (holder as ViewHolder).BoundString = values[position];

            ViewHolder viewHolder = holder as ViewHolder;

            viewHolder.TextView.Text = values[position];

            viewHolder.Cb.Checked = marked[position];
            // The checkbox only mirrors marked and is disabled, so a tap on it cannot change it
            // apart from the array.
            viewHolder.Cb.Enabled = false;

            viewHolder.View.Tag = position;

            // Removing the handler before adding it keeps a recycled view at one subscription no
            // matter how often it is rebound.
            viewHolder.View.Click -= View_Click;
            viewHolder.View.Click += View_Click;
        }

        void View_Click(object sender, System.EventArgs e)
        {
            positionClicked = (int)((View)sender).Tag;
            switch (positionClicked)
            {
            }
        }

        public override int ItemCount
        {
            get { return values.Count; }
        }

        public class ViewHolder : Android.Support.V7.Widget.RecyclerView.ViewHolder
        {
            public string BoundString { get; set; }

            public View View { get; set; }

            public TextView TextView { get; set; }

            public CheckBox Cb { get; set; }

            public ViewHolder(View view) : base(view)
            {
                View = view;
                TextView = view.FindViewById<TextView>(Resource.Id.option);
                Cb = view.FindViewById<CheckBox>(Resource.Id.checkedd);
            }

            public override string ToString()
            {
                return base.ToString() + " '" + TextView.Text;
            }
        }
    }
}

/*
 * Shows the call history from CallHistoryManager in a RecyclerView, either all calls or only
 * missed ones, and lets the user select rows to delete them. The nested adapter keeps the
 * selection in its ToRemove list. A long press starts a selection, and while ToRemove is non-empty
 * a tap toggles a row instead of opening the dialer. The select-all checkbox toggles every row,
 * and the options menu shows the remove item only while something is selected. The fragment
 * rebuilds the adapter from the store through UpdateList. The adapter's own UpdateList writes the
 * remaining items back to the store and reloads them. Menu handling and OnResume cast the adapter
 * and use it directly, so UpdateList must have set an adapter first.
 */
namespace Tallelio.Droid
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Android.OS;
    using Android.Support.V4.App;
    using Android.Support.V7.Widget;
    using Android.Util;
    using Android.Views;
    using Android.Widget;

    using Refractored.Controls;

    using Shared;

    using Square.Picasso;

    public class CallLogFragment : Fragment
    {
        /// <summary>
        /// Stays null until OnViewCreated, so UpdateList does nothing if it is called before the
        /// view exists.
        /// </summary>
        private RecyclerView recyclerView;
        private TextView tvNoCalls;
        private CheckBox cbAllCall;

        /// <summary>
        /// Read each time UpdateList runs and passed to the adapter, so after changing it call
        /// UpdateList again to refilter.
        /// </summary>
        public bool ShowOnlyMissing;

        private Dictionary<int, int> positionsDict = new Dictionary<int, int>();

        public CallLogFragment()
        {

        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            HasOptionsMenu = false;
            // attachToRoot is false because the fragment manager adds the returned view to the
            // container itself.
            return inflater.Inflate(Resource.Layout.fragment_log, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            recyclerView = view.FindViewById<RecyclerView>(Resource.Id.recyclerView);
            recyclerView.SetLayoutManager(new LinearLayoutManager(recyclerView.Context));
            recyclerView.HasFixedSize = true;
            this.tvNoCalls = view.FindViewById<TextView>(Resource.Id.tvNoCallHistory);
            this.cbAllCall = view.FindViewById<CheckBox>(Resource.Id.cbAllCall);
            // The cast relies on the adapter set by UpdateList at the end of this method.
            // Invalidating the menu lets the remove item follow the new selection.
            this.cbAllCall.Click += (s, e) =>
            {
                (recyclerView.GetAdapter() as SimpleStringRecyclerViewAdapter).SelectAll();
                Activity.InvalidateOptionsMenu();
            };
            // recyclerView is assigned by now, so this call really builds the adapter.
            UpdateList();
        }

        public override void OnResume()
        {
            base.OnResume();
            var adapter = recyclerView.GetAdapter();
            if (adapter != null)
            {
                (adapter as SimpleStringRecyclerViewAdapter).ToRemove.Clear();
                Activity.InvalidateOptionsMenu();
            }

        }

        /// <summary>
        /// Creates a new adapter on every call, so any selection is lost. For example, with 5
        /// stored calls of which 2 are missed and ShowOnlyMissing set, 2 rows are shown. With 0
        /// rows the no-calls text appears and the select-all checkbox becomes Invisible, so it
        /// keeps its space.
        /// </summary>
        public void UpdateList()
        {
            if (recyclerView != null)
            {
                var items = CallHistoryManager.Instance.ItemsOrderedByDate;
                if (ShowOnlyMissing)
                {
                    items = items.Where(p => p.CallStatus == CallStatus.MISSED).ToList();
                }
                this.tvNoCalls.Visibility = items.Count == 0 ? ViewStates.Visible : ViewStates.Gone;
                this.cbAllCall.Visibility = items.Count == 0 ? ViewStates.Invisible : ViewStates.Visible;
                // The new adapter starts with an empty ToRemove, so the select-all box must start
                // unchecked.
                this.cbAllCall.Checked = false;
                recyclerView.SetAdapter(new SimpleStringRecyclerViewAdapter(Activity, items, false, this.tvNoCalls, ShowOnlyMissing));
            }
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.menu_log_edit, menu);
            base.OnCreateOptionsMenu(menu, inflater);

            var adapter = (recyclerView.GetAdapter() as SimpleStringRecyclerViewAdapter);

            // The select-all menu item is always hidden, because the checkbox in the layout does
            // that job. The remove item shows only while ToRemove has entries. The adapter is used
            // without a null check.
            var removeAll = menu.FindItem(Resource.Id.menu_select_all);
            removeAll.SetVisible(false);


            var showRemove = adapter.ToRemove.Count > 0;

            var remove = menu.FindItem(Resource.Id.menu_remove_log);
            remove.SetVisible(showRemove);
        }

        /// <summary>
        /// Remove commits the selection through the adapter's UpdateList. Every item, handled or
        /// not, returns true.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            var adapter = (recyclerView.GetAdapter() as SimpleStringRecyclerViewAdapter);
            switch (item.ItemId)
            {
                case Resource.Id.menu_remove_log:
                    // Hidden here, but the rebind triggered by the adapter's NotifyDataSetChanged
                    // shows it again if any rows remain.
                    this.cbAllCall.Visibility = ViewStates.Invisible;
                    adapter.UpdateList();
                    Activity.InvalidateOptionsMenu();

                    break;

                case Resource.Id.menu_select_all:
                    adapter.SelectAll();
                    Activity.InvalidateOptionsMenu();
                    break;
            }

            return true;
        }

        /// <summary>
        /// Binds CallHistoryItem rows. values is the list on screen, and ToRemove holds the
        /// selected items, which are matched with List.Contains and Remove.
        /// </summary>
        public class SimpleStringRecyclerViewAdapter : RecyclerView.Adapter
        {
            /// <summary>
            /// Resource id of the theme's selectableItemBackground, resolved once in the
            /// constructor and applied to each newly inflated row.
            /// </summary>
            private readonly int background;
            private List<CallHistoryItem> values;
            private readonly Android.App.Activity _parent;
            private readonly bool edit;
            int positionClicked;
            TypedValue typedValue = new TypedValue();
            TextView tvNoCalls;
            public List<CallHistoryItem> ToRemove;
            bool ShowOnlyMissing;

            public string GetValueAt(int position)
            {
                return values[position].ContactName;
            }

            public SimpleStringRecyclerViewAdapter(Android.App.Activity context, List<CallHistoryItem> items, bool edit, TextView tvNoCalls, bool ShowOnlyMissing)
            {
                _parent = context;
                context.Theme.ResolveAttribute(Resource.Attribute.selectableItemBackground, typedValue, true);
                background = typedValue.ResourceId;
                ToRemove = new List<CallHistoryItem>();
                this.edit = edit;
                this.tvNoCalls = tvNoCalls;
                this.values = items;
                this.ShowOnlyMissing = ShowOnlyMissing;
            }

            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                View itemView = LayoutInflater.From(parent.Context).
                            Inflate(Resource.Layout.simple_list_item_2_material, parent, false);


                itemView.SetBackgroundResource(background);
                return new ViewHolder(itemView);
            }

            /// <summary>
            /// Holders are recycled, so both branches set the background, the checkbox visibility
            /// and the checkbox state. That way nothing from a previous row carries over. Selected
            /// rows get a light gray background at alpha 120 and a checked box. Other rows get the
            /// theme's selectable background again.
            /// </summary>
            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                var viewHolder = holder as ViewHolder;
                var cbCall = viewHolder.ItemView.FindViewById<CheckBox>(Resource.Id.cbCall);
                // Looked up in the activity on every bind, because the adapter keeps no reference
                // to the fragment's checkbox.
                CheckBox cbAllCall = this._parent.FindViewById<CheckBox>(Resource.Id.cbAllCall);

                if (ToRemove.Contains(values[position]))
                {
                    viewHolder.ItemView.SetBackgroundColor(Android.Graphics.Color.LightGray);
                    viewHolder.ItemView.Background.SetAlpha(120);
                    cbCall.Visibility = ViewStates.Visible;
                    cbCall.Checked = true;
                }
                else
                {
                    int[] attrs = new int[] { Android.Resource.Attribute.SelectableItemBackground /* index 0 */};

                    // Obtain the styled attributes from the activity's theme
                    Android.Content.Res.TypedArray ta = _parent.ObtainStyledAttributes(attrs);

                    // Retrieve the values from the TypedArray by index
                    Android.Graphics.Drawables.Drawable drawableFromTheme = ta.GetDrawable(0);

                    // Recycle the TypedArray
                    ta.Recycle();

                    viewHolder.ItemView.Background = drawableFromTheme;
                    cbCall.Visibility = ViewStates.Invisible;
                    cbCall.Checked = false;
                }
                // The checkbox is shown whenever the list has rows. It is only ever unchecked
                // here, when the selection is empty, and never checked.
                cbAllCall.Visibility = values.Any() ? ViewStates.Visible : ViewStates.Invisible;
                if (!ToRemove.Any())
                {
                    cbAllCall.Checked = false;
                }
                viewHolder.BoundString = values[position].ContactName;
                viewHolder.TextView.Text = values[position].ContactName;
                // Two-digit day, month and year, then 24-hour time.
                viewHolder.tvDate.Text = values[position].Date.ToString("dd/MM/yy HH:mm");

                // The placeholder is set first, so a recycled row never shows the previous
                // contact's picture while Picasso loads, or when there is no image.
                viewHolder.Avatar.SetImageResource(Resource.Drawable.ic_empty);

                if (!string.IsNullOrEmpty(values[position].ContactImg))
                {
                    Picasso.With(_parent).Load(values[position].ContactImg).Into(viewHolder.Avatar);
                }

                // A status other than these four leaves whatever icon the recycled view already
                // had.
                if (values[position].CallStatus == CallStatus.OUTGOING)
                {
                    viewHolder.Status.SetImageResource(Resource.Drawable.ic_outgoing_call);
                }
                else if (values[position].CallStatus == CallStatus.INCOMING)
                {
                    viewHolder.Status.SetImageResource(Resource.Drawable.ic_called);
                }
                else if (values[position].CallStatus == CallStatus.MISSED)
                {
                    viewHolder.Status.SetImageResource(Resource.Drawable.ic_miss);
                }
                else if (values[position].CallStatus == CallStatus.CANCELED)
                {
                    viewHolder.Status.SetImageResource(Resource.Drawable.ic_ic_cancel_call);
                }

                viewHolder.Avatar.Visibility = ViewStates.Visible;
                viewHolder.Status.Visibility = ViewStates.Visible;

                // The position is stored in Tag for View_Click. The handler is removed before it
                // is added, so a recycled view never has it attached twice and one tap never fires
                // it twice.
                viewHolder.View.Tag = position;
                viewHolder.View.Click -= View_Click;
                viewHolder.View.Click += View_Click;
                // Replaced on every bind, so the listener always refers to the item now shown in
                // this row.
                viewHolder.View.SetOnLongClickListener(new LongClickListener(this, values[position]));
            }

            /// <summary>
            /// When a selection exists, a tap toggles the row, rebinds all rows and refreshes the
            /// menu. Otherwise, and only while SIP is registered, the tap records the item as
            /// SelectedItem and opens the dialer with its number, provided the parent is a
            /// MainActivity.
            /// </summary>
            private void View_Click(object sender, EventArgs e)
            {
                // Tag holds the boxed position from the last bind, which is why it is unboxed with
                // a cast to int.
                positionClicked = (int)((View)sender).Tag;
                if (ToRemove.Count > 0)
                {
                    if (ToRemove.Contains(values[positionClicked]))
                        ToRemove.Remove(values[positionClicked]);
                    else
                    {
                        ToRemove.Add(values[positionClicked]);
                    }
                    NotifyDataSetChanged();
                    _parent.InvalidateOptionsMenu();
                    return;
                }
                else
                {
                    if (PortSipManager.Instance.SIPRegistered)
                    {
                        CallHistoryManager.Instance.SelectedItem = values[positionClicked];
                        var ma = this._parent as MainActivity;
                        if (ma != null)
                        {
                            var number = values[positionClicked].Number;

                            ma.ShowDialer(number);
                        }
                    }
                }
            }

            public override int ItemCount => values.Count;

            /// <summary>
            /// Looks up the row's child views once, when the holder is created. The checkbox starts
            /// hidden, and each bind then sets its real state.
            /// </summary>
            public class ViewHolder : RecyclerView.ViewHolder
            {
                public string BoundString { get; set; }

                public View View { get; set; }
                public ImageView Avatar { get; set; }
                public ImageView Status { get; set; }

                public TextView TextView { get; set; }

                public TextView tvDate { get; set; }

                public CheckBox cbCall { get; set; }

                public ViewHolder(View view) : base(view)
                {
                    View = view;
                    Status = view.FindViewById<ImageView>(Resource.Id.ivStatus);
                    Avatar = view.FindViewById<CircleImageView>(Resource.Id.ivAvatar);
                    TextView = view.FindViewById<TextView>(Resource.Id.text1);
                    tvDate = view.FindViewById<TextView>(Resource.Id.subtitle);
                    cbCall = view.FindViewById<CheckBox>(Resource.Id.cbCall);
                                        
                    cbCall.Visibility = ViewStates.Invisible;
                }

                public override string ToString()
                {
                    return base.ToString() + " '" + TextView.Text;
                }
            }

            /// <summary>
            /// Toggles by comparing counts. With 4 rows and 1 selected, all 4 become selected. With
            /// 4 of 4 selected, the selection empties. All rows are then rebound.
            /// </summary>
            public void SelectAll()
            {
                if (ToRemove.Count != values.Count)
                {
                    this.ToRemove.Clear();
                    for (int i = 0; i < values.Count; i++)
                    {
                        this.ToRemove.Add(values[i]);
                    }
                }
                else
                {
                    this.ToRemove.Clear();
                }
                
                NotifyDataSetChanged();

            }

            /// <summary>
            /// Deletes the selected items by rewriting the whole store. Then it reloads the store
            /// and applies the same missed-only filter the fragment uses.
            /// </summary>
            public void UpdateList()
            {
                foreach (var item in ToRemove)
                {
                    values.Remove(item);
                }
                if (ShowOnlyMissing)
                {
                    // In missed-only mode, values holds only missed calls. The other calls are
                    // appended from the store before Clear empties it, so SaveAll keeps them.
                    // Example: 3 missed and 2 outgoing, with 1 missed selected, saves 2 + 2 = 4
                    // items.
                    this.values.AddRange(CallHistoryManager.Instance.Items.Where(p => p.CallStatus != CallStatus.MISSED));
                }
                CallHistoryManager.Instance.Clear();
                CallHistoryManager.Instance.SaveAll(values);
                ToRemove.Clear();

                var items = CallHistoryManager.Instance.ItemsOrderedByDate;
                
                if (ShowOnlyMissing)
                {
                    items = items.Where(p => p.CallStatus == CallStatus.MISSED).ToList();
                }
                // The select-all checkbox is not touched here. The rebind that follows sets its
                // visibility.
                this.tvNoCalls.Visibility = items.Count == 0 ? ViewStates.Visible : ViewStates.Gone;

                values = items;
                NotifyDataSetChanged();
            }

            /// <summary>
            /// Toggles one item's selection and styles only the pressed view, without
            /// NotifyDataSetChanged. The styling matches OnBindViewHolder, so a later rebind shows
            /// the same state. Returning true consumes the long press, so no click follows it. Once
            /// ToRemove is non-empty, plain taps in View_Click toggle rows too.
            /// </summary>
            private class LongClickListener : Java.Lang.Object, View.IOnLongClickListener
            {
                SimpleStringRecyclerViewAdapter adapter;
                CallHistoryItem item;

                public LongClickListener(SimpleStringRecyclerViewAdapter adp, CallHistoryItem item)
                {
                    this.adapter = adp;
                    this.item = item;
                }
                public bool OnLongClick(View v)
                {
                    var cbCall = v.FindViewById<CheckBox>(Resource.Id.cbCall);
                    CheckBox cbAllCall = this.adapter._parent.FindViewById<CheckBox>(Resource.Id.cbAllCall);

                    if (!adapter.ToRemove.Contains(item))
                    {
                        adapter.ToRemove.Add(item);
                        v.SetBackgroundColor(Android.Graphics.Color.LightGray);
                        v.Background.SetAlpha(120);
                        cbCall.Visibility = ViewStates.Visible;
                        cbCall.Checked = true;
                    }
                    else
                    {
                        adapter.ToRemove.Remove(item);

                        int[] attrs = new int[] { Android.Resource.Attribute.SelectableItemBackground /* index 0 */};

                        // Obtain the styled attributes from the activity's theme
                        Android.Content.Res.TypedArray ta = this.adapter._parent.ObtainStyledAttributes(attrs);

                        // Retrieve the values from the TypedArray by index
                        Android.Graphics.Drawables.Drawable drawableFromTheme = ta.GetDrawable(0);

                        // Recycle the TypedArray
                        ta.Recycle();

                        v.Background = drawableFromTheme;
                        cbCall.Visibility = ViewStates.Invisible;
                        cbCall.Checked = false;
                    }

                    cbAllCall.Visibility = this.adapter.values.Any() ? ViewStates.Visible : ViewStates.Invisible;
                    if (!this.adapter.ToRemove.Any())
                    {
                        cbAllCall.Checked = false;
                    }

                    // Rebuilding the menu makes the remove item appear with the first selection
                    // and disappear when the last one is removed.
                    this.adapter._parent.InvalidateOptionsMenu();
                    return true;
                }
            }
        }

    }
}

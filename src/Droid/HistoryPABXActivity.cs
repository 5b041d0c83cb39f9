/*
 * Lists history lines fetched once from the PABXCommunicationManager singleton when the screen is
 * created. OnCreate builds the toolbar and list, then asks the manager for the history. On success
 * it hides the progress bar, copies History into a new list for the adapter and shows a fixed
 * confirmation toast. On failure it shows the manager's Message and closes. The nested adapter
 * puts each string into a row's extension name view.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Tallelio.Shared;
using Android.Widget;
using System;
using System.Collections.Generic;
using Android.Util;
using Android.Views;

namespace Tallelio.Droid
{
    [Activity(Label = "Histórico do ramal")]
    public class HistoryPABXActivity : AppCompatActivity
    {
        /// <summary>
        /// Set in OnCreate before the fetch starts, so the callbacks that use them always find them
        /// assigned.
        /// </summary>
        RecyclerView recyclerView;
        ProgressBar pb;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_history);

            var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);

            //Toolbar will now take on default Action Bar characteristics
            SetSupportActionBar(toolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);

            recyclerView = FindViewById<RecyclerView>(Resource.Id.recyclerView);
            recyclerView.SetLayoutManager(new LinearLayoutManager(recyclerView.Context));
            recyclerView.HasFixedSize = true;

            pb = FindViewById<ProgressBar>(Resource.Id.progress_bar);
            // The fetch starts from OnCreate, so it runs once per activity instance and is not
            // repeated when the screen resumes.
            PABXCommunicationManager.Instance.GetHistory(() =>
            {
                RunOnUiThread(() =>
                {
                    pb.Visibility = ViewStates.Gone;
                    // new List<string>(...) copies History, so later changes to the manager's
                    // collection do not alter the rows already shown.
                    recyclerView.SetAdapter(new SimpleStringRecyclerViewAdapter(this, new List<string>(PABXCommunicationManager.Instance.History)));
                    Toast.MakeText(this, "Historico lido com sucesso", ToastLength.Short).Show();
                });
            }, () =>
            {
                RunOnUiThread(() =>
                {
                    // On failure the manager's Message is shown and Finish closes the screen
                    // without showing a list.
                    Toast.MakeText(this, PABXCommunicationManager.Instance.Message, ToastLength.Short).Show();
                    Finish();
                });
            });
        }

        public class SimpleStringRecyclerViewAdapter : RecyclerView.Adapter
        {
            private TypedValue typedValue = new TypedValue();
            private int background;
            List<string> values;
            Activity _parent;

            public string GetValueAt(int position)
            {
                return values[position];
            }


            public SimpleStringRecyclerViewAdapter(Activity context, List<string> items)
            {
                _parent = context;
                // Resolves selectableItemBackground once so every inflated row shares the same
                // background resource.
                context.Theme.ResolveAttribute(
                    Resource.Attribute.selectableItemBackground, typedValue, true);
                background = typedValue.ResourceId;
                values = items;
            }

            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                // Uses the same row layout as the agenda screen, with attachToRoot false because
                // RecyclerView adds the row itself.
                View view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.row_layout, parent, false);
                view.SetBackgroundResource(background);
                return new ViewHolder(view);
            }

            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                var simpleHolder = holder as ViewHolder;

                // Only the extension name view is filled; the user name view keeps whatever text
                // the row layout gives it.
                simpleHolder.TvRamalName.Text = values[position];
            }

            public override int ItemCount
            {
                get { return values.Count; }
            }

            /// <summary>
            /// Caches both TextViews per row, so binding a recycled row only sets text.
            /// </summary>
            public class ViewHolder : RecyclerView.ViewHolder
            {
                public string BoundString { get; set; }

                public View View { get; set; }
                public TextView TvUsername { get; set; }
                public TextView TvRamalName { get; set; }

                public ViewHolder(View view) : base(view)
                {
                    View = view;
                    TvUsername = view.FindViewById<TextView>(Resource.Id.tv_user_name);
                    TvRamalName = view.FindViewById<TextView>(Resource.Id.tv_ramal_name);
                }

                public override string ToString()
                {
                    return base.ToString() + " '" + TvRamalName.Text;
                }
            }
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Home is the toolbar's up arrow; pressing it finishes this activity and returns to
            // the previous screen.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                this.Finish();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }
    }
}

/*
 * Shows a scrolling list of agenda entries fetched through the PABXCommunicationManager singleton
 * each time the screen comes to the foreground. OnCreate builds the toolbar and list and keeps the
 * RecyclerView and progress bar in fields. OnResume then asks the manager for the agenda. On
 * success it hides the progress bar and attaches a new adapter over the manager's Agenda list. On
 * failure it shows the manager's Message and closes the screen. The nested adapter turns each
 * AgendaItem into one row with an extension name label and a user name label.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Provider;
using Android.Support.V7.App;
using Android.Util;
using Android.Widget;
using System;
using System.Collections.Generic;
using Java.Lang;
using Android.Views;
using Microsoft.AppCenter.Analytics;
using Tallelio.Shared;
using Android.Support.V7.Widget;
namespace Tallelio.Droid
{
    [Activity(Label = "Agenda da central")]
    public class AgendaPABXActivity : AppCompatActivity
    {
        /// <summary>
        /// Both fields are assigned in OnCreate and read later inside the OnResume callbacks, which
        /// the activity lifecycle always runs afterwards.
        /// </summary>
        RecyclerView recyclerView;
        ProgressBar pb;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_agenda);

            var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);

            //Toolbar will now take on default Action Bar characteristics
            SetSupportActionBar(toolbar);
            // The up arrow's press arrives in OnOptionsItemSelected as Android.Resource.Id.Home,
            // which finishes the activity.
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.Title = Resources.GetString(Resource.String.agenda_pabx);

            recyclerView = FindViewById<RecyclerView>(Resource.Id.recyclerView);
            recyclerView.SetLayoutManager(new LinearLayoutManager(recyclerView.Context));
            recyclerView.HasFixedSize = true;
            pb = FindViewById<ProgressBar>(Resource.Id.progress_bar);
            
        }

        /// <summary>
        /// The fetch repeats on every resume, so returning to this screen reloads the agenda and
        /// swaps in a fresh adapter; the progress bar is only ever hidden here, never made visible
        /// again.
        /// </summary>
        protected override void OnResume()
        {
            PABXCommunicationManager.Instance.GetAgenda(() =>
            {
                // RunOnUiThread keeps the view changes on the UI thread, whichever thread the
                // manager invokes the callback from.
                RunOnUiThread(() =>
                {
                    pb.Visibility = ViewStates.Gone;
                    // The adapter receives the manager's Agenda list itself rather than a copy, so
                    // it reads whatever that list holds when rows are bound.
                    recyclerView.SetAdapter(new SimpleStringRecyclerViewAdapter(this, PABXCommunicationManager.Instance.Agenda));
                });
            }, () =>
            {
                RunOnUiThread(() =>
                {
                    // The failure text comes from the manager, and Finish then returns the user to
                    // the previous screen.
                    Toast.MakeText(this, PABXCommunicationManager.Instance.Message, ToastLength.Short).Show();
                    Finish();
                });
            });
            base.OnResume();
        }

        public class SimpleStringRecyclerViewAdapter : RecyclerView.Adapter
        {
            private TypedValue typedValue = new TypedValue();
            private int background;
            List<AgendaItem> values;
            Activity _parent;

            public string GetValueAt(int position)
            {
                return values[position].NameRamal;
            }


            public SimpleStringRecyclerViewAdapter(Activity context, List<AgendaItem> items)
            {
                _parent = context;
                // Resolves the theme's selectableItemBackground once into a resource id, which
                // every row created in OnCreateViewHolder reuses as its background.
                context.Theme.ResolveAttribute(
                    Resource.Attribute.selectableItemBackground, typedValue, true);
                background = typedValue.ResourceId;
                values = items;
            }

            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                // attachToRoot is false because RecyclerView attaches the row itself; attaching it
                // here would add it to the parent twice.
                View view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.row_layout, parent, false);
                view.SetBackgroundResource(background);
                return new ViewHolder(view);
            }

            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                // The cast holds because every holder comes from OnCreateViewHolder above, which
                // only creates this ViewHolder type.
                var simpleHolder = holder as ViewHolder;

                // Each row gets fixed Portuguese labels in front of the values, for example "Nome
                // do ramal: " followed by NameRamal.
                simpleHolder.TvRamalName.Text = "Nome do ramal: " + values[position].NameRamal;
                simpleHolder.TvUsername.Text = " Nome do usuário: " + values[position].UsernameRamal;
            }

            public override int ItemCount
            {
                get { return values.Count; }
            }

            /// <summary>
            /// Looks up both TextViews once per inflated row, so rebinding a recycled row does not
            /// search the view tree again.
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
            if (item.ItemId == Android.Resource.Id.Home)
            {
                this.Finish();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }
    }
}

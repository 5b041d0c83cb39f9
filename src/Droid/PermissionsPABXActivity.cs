/*
 * Shows the menu of extension-permission sections once the extension's category has been fetched.
 * OnCreate calls GetCategoryRamal; on success it hides the progress bar and fills the list, and on
 * failure it shows the manager's Message and closes. Each row position opens one section activity,
 * so the category screen opens only after the category has loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Preferences;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using Tallelio.Shared;

namespace Tallelio.Droid
{
    [Activity (Label = "Permissões do ramal")]
	public class PermissionsPABXActivity : AppCompatActivity
    {
        RecyclerView recyclerView;
        ProgressBar pb;

        protected override void OnCreate (Bundle savedInstanceState)
        {
			base.OnCreate (savedInstanceState);

			// Colouring the status bar needs Lollipop or newer, so older devices keep the default.
			if(Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
			{
				Window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);
				Window.SetStatusBarColor(Resources.GetColor(Resource.Color.colorPrimaryDark));
			}

            SetContentView (Resource.Layout.activity_permissions_pabx);
            var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar> (Resource.Id.toolbar);
			SetSupportActionBar (toolbar);
			SupportActionBar.SetDisplayHomeAsUpEnabled (true);

            recyclerView = FindViewById<RecyclerView>(Resource.Id.recyclerView);
            recyclerView.SetLayoutManager(new LinearLayoutManager(recyclerView.Context));
            recyclerView.HasFixedSize = true;

            // Index order must match the cases in View_Click: 0 general, 1 mail, 2 deviations, 3
            // category, 4 multiple calls.
            var options = new string[] { "Geral", "Correio", "Desvios", "Categoria", "Chamadas múltiplas" };

			// The "Chamadas múltiplas" entry is removed only when both hold: the isUnniTI
			// preference is false (the default when it is absent) and PortSipManager reports SIP
			// as registered. Position 4 then never appears.
			if (!PreferenceManager.GetDefaultSharedPreferences(this).GetBoolean("isUnniTI", false) && PortSipManager.Instance.SIPRegistered)
			{
				options = new string[] { "Geral", "Correio", "Desvios", "Categoria" };
			}

            pb = FindViewById<ProgressBar>(Resource.Id.pb);
            
            // The adapter is attached only in the success callback, so no section can be opened
            // before CategoryRamal is filled.
            PABXCommunicationManager.Instance.GetCategoryRamal(
                () =>
                {
                    RunOnUiThread(() =>
                    {
                        pb.Visibility = ViewStates.Gone;
                        recyclerView = FindViewById<RecyclerView>(Resource.Id.recyclerView);
                        recyclerView.SetLayoutManager(new LinearLayoutManager(recyclerView.Context));
                        recyclerView.HasFixedSize = true;
                        recyclerView.SetAdapter(new SimpleStringRecyclerViewAdapter(this, options.ToList()));
                    });
                },
                () =>
                {
                    // On failure the manager's Message is shown and the menu closes, because its
                    // sections depend on the data that failed to load.
                    RunOnUiThread(() =>
                    {
                        Toast.MakeText(this, PABXCommunicationManager.Instance.Message, ToastLength.Long).Show();
                        Finish();
                    });
                }
			);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The up arrow closes this screen and returns true as handled; other items go to the
            // base class.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                Finish();
                return true;
            }
            else
            {
                return base.OnOptionsItemSelected(item);
            }
        }

        /// <summary>
        /// Same pattern as the category adapter: the position is kept in the row's Tag, and a click
        /// maps it to an activity.
        /// </summary>
        public class SimpleStringRecyclerViewAdapter : RecyclerView.Adapter
        {
            int background;
            List<string> values;
            Activity _parent;
            int positionClicked;
            public string GetValueAt (int position)
            {
                return values [position];
            }

            TypedValue typedValue = new TypedValue ();

            public SimpleStringRecyclerViewAdapter(Activity context,List<string> items)
            {
                _parent = context;
                // Resolves the theme's itemBackground once; OnCreateViewHolder applies it to every
                // row.
                context.Theme.ResolveAttribute(Resource.Attribute.itemBackground, typedValue, true);
                background = typedValue.ResourceId;
                values = items;
            }

            public override RecyclerView.ViewHolder OnCreateViewHolder (ViewGroup parent, int viewType)
            {
                View itemView = LayoutInflater.From (parent.Context).
                    Inflate (Resource.Layout.view_permissions_category_item, parent, false);
                itemView.SetBackgroundResource (background);

                return new ViewHolder (itemView);
            }

            public override void OnBindViewHolder (RecyclerView.ViewHolder holder, int position)
            {
                var viewHolder = holder as ViewHolder;

                viewHolder.BoundString = values [position];
                viewHolder.TextView.Text = values [position];
                // The position goes into the Tag for View_Click. The handler is removed before
                // being added so a rebound view keeps one subscription and opens one activity per
                // tap.
                viewHolder.View.Tag = position;
                viewHolder.View.Click -= View_Click;
                viewHolder.View.Click += View_Click;

            }

            void View_Click (object sender, EventArgs e)
            {
                // The Tag set in OnBindViewHolder selects the section; any other index does
                // nothing.
                positionClicked = (int)((View)sender).Tag;
                switch (positionClicked)
                {
                    case 0:
                        _parent.StartActivity(typeof(GeneralPermissionsPABXActivity));
                        break;
                    case 1:
                        _parent.StartActivity(typeof(MailPermissionsPABXActivity));
                        break;
                    case 2:
                        _parent.StartActivity(typeof(DeviationPermissionsPABXActivity));
                        break;
                    case 3:
                        _parent.StartActivity(typeof(CategoryPermissionsPABXActivity));
                        break;
                    case 4:
                        _parent.StartActivity(typeof(MultCallPermissionsPABXActivity));
                        break;
                    default:
                        return;
                }
            }

            public override int ItemCount
            {
                // Four or five rows, depending on the filter in OnCreate.
                get { return values.Count; }
            }

            /// <summary>
            /// Looks up the image view and the text view with id value once per row; this adapter
            /// sets only the text.
            /// </summary>
            public class ViewHolder : RecyclerView.ViewHolder
            {
                public string BoundString { get; set; }

                public View View { get; set; }
                public ImageView Image { get; set; }
                public TextView TextView { get; set; }

                public ViewHolder (View view) : base (view)
                {
                    View = view;
                    Image = view.FindViewById<ImageView> (Resource.Id.image);
                    TextView = view.FindViewById<TextView> (Resource.Id.value);
                }

                public override string ToString ()
                {
                    return base.ToString () + " '" + TextView.Text;
                }
            }
        }
	}

}

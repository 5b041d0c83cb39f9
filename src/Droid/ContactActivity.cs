/*
 * Shows one contact taken from ContactManager's selected contact: a collapsing toolbar with the
 * name, a backdrop image, and a list of phone numbers that each open a call screen when tapped.
 * OnCreate builds the views from the stored contact. OnResume then rereads the contact from the
 * Android contacts provider, first by phone row id to get its name and lookup key, then by that
 * lookup key to collect its numbers. It replaces the stored name, id and numbers and rebinds the
 * list. If the second query returns no rows, the activity finishes.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Database;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Android.Provider;
using Tallelio.Droid;
using Tallelio.Shared;
using Newtonsoft.Json;
using Square.Picasso;

namespace Tallelio.Droid
{
    [Android.App.ActivityAttribute(Label = "Contact")]
    public class ContactActivity : Android.Support.V7.App.AppCompatActivity
    {
        ContactShared contact;
        CollapsingToolbarLayout collapsingToolbar;

        public static bool CloseActivity = false;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_contact);

            Android.Support.V7.Widget.Toolbar toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);

            SupportActionBar.SetDisplayHomeAsUpEnabled(true);

            contact = ContactManager.Instance.SelectedContact;

            collapsingToolbar = FindViewById<CollapsingToolbarLayout>(Resource.Id.collapse_toolbar);
            collapsingToolbar.SetTitle(contact.Name);

            Android.Support.Design.Widget.FloatingActionButton fb = FindViewById<FloatingActionButton>(Resource.Id.fab);
            
            fb.Click += Fb_Click;

            fb.SetColorFilter(Color.White, Android.Graphics.PorterDuff.Mode.SrcIn);

            Android.Support.V7.Widget.RecyclerView callsRecyclerView = FindViewById<Android.Support.V7.Widget.RecyclerView>(Resource.Id.numbers_recyclerview);
            callsRecyclerView.SetLayoutManager(new Android.Support.V7.Widget.LinearLayoutManager(callsRecyclerView.Context));

            callsRecyclerView.HasFixedSize = true;
            
            // This first adapter is built from the stored numbers and is replaced in OnResume once
            // the provider has been queried.
            callsRecyclerView.SetAdapter(new SimpleStringRecyclerViewAdapter(this, contact.Numbers, false));

            loadBackdrop();

        }

        private void Fb_Click(object sender, System.EventArgs e)
        {
            
        }

        protected override void OnResume()
        {
            base.OnResume();

            // The selection matches the phone data row whose _id equals the stored contact id. The
            // loop keeps the values from the last matching row, which update the toolbar title and
            // supply the lookup key for the next query.
            var contactCursor = ContentResolver.Query(ContactsContract.CommonDataKinds.Phone.ContentUri, null, "_id = ?", new string[] { contact.Id.ToString() }, null);
            string lookup = "";

            while (contactCursor.MoveToNext())
            {
                contact.Name = contactCursor.GetString(contactCursor.GetColumnIndex("display_name"));
                lookup = contactCursor.GetString(contactCursor.GetColumnIndex("lookup"));

                collapsingToolbar.SetTitle(contact.Name);
            }

            contactCursor.Close();

            List<string> numbers = new List<string>();

            // The lookup key is shared by all phone rows of the same contact, so this second query
            // returns every number of that contact, not just the row the id pointed at.
            var cursor = ContentResolver.Query(Android.Provider.ContactsContract.CommonDataKinds.Phone.ContentUri, null, "lookup = ?", new string[] { lookup }, null);
            if (cursor.Count == 0)
            {
                this.Finish();
                return;
            }

            while (cursor.MoveToNext())
            {
                var number = cursor.GetString(cursor.GetColumnIndex("data1"));
                var id = cursor.GetString(cursor.GetColumnIndex("_id"));
                numbers.Add(number);
                // Each row overwrites the id, so after the loop the contact holds the _id of the
                // last row returned.
                contact.Id = long.Parse(id);
            }

            // Duplicate numbers are dropped while first-seen order is kept; for example, rows
            // "555", "555", "777" give the list "555", "777".
            contact.Numbers = numbers.Distinct().ToList();
            FindViewById<Android.Support.V7.Widget.RecyclerView>(Resource.Id.numbers_recyclerview).SetAdapter(new SimpleStringRecyclerViewAdapter(this, contact.Numbers, false));

            cursor.Close();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The toolbar's up arrow arrives with the Home id. Finishing returns to the previous
            // screen, and returning true marks the item as handled.
            if (item.ItemId == Android.Resource.Id.Home) {
                Finish();

                return true; 
            }

            return base.OnOptionsItemSelected(item);
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // Returning true lets the options menu be displayed; no items are added to it.
            return true;
        }

        void loadBackdrop () {
            ImageView imageView = FindViewById<ImageView>(Resource.Id.imageViewContato);

            imageView.SetImageResource(Resource.Drawable.contact_silhouette);

            // The silhouette is set first so it stays as the image when the contact has no image
            // reference. Otherwise Picasso loads the given image into the same view
            // asynchronously.
            if (!string.IsNullOrEmpty(this.contact.Image))
            {
                Square.Picasso.Picasso.With(this).Load(this.contact.Image).Into(imageView);
            }
        }

        /// <summary>
        /// Lists phone number strings with a phone icon on each row; tapping a row starts
        /// CallActivity with that number in the "number" extra.
        /// </summary>
        public class SimpleStringRecyclerViewAdapter : Android.Support.V7.Widget.RecyclerView.Adapter
        {
            private int background;
            private List<string> values;
            Android.App.Activity _parent;
            private bool edit;
            public string GetValueAt(int position) { return values[position]; }

            private int positionClicked;

            Android.Util.TypedValue typedValue = new Android.Util.TypedValue();
            public SimpleStringRecyclerViewAdapter(Android.App.Activity context, List<string> items, bool edit)
            {
                this._parent = context;

                context.Theme.ResolveAttribute(Resource.Attribute.selectableItemBackground, typedValue, true);
                background = typedValue.ResourceId;
                this.edit = edit;
                values = items;
            }

            public override Android.Support.V7.Widget.RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                View view = Android.Views.LayoutInflater.From(parent.Context).Inflate(Resource.Layout.recyclerview_item_row, parent, false);
                view.SetBackgroundResource(background);
                return new ViewHolder(view);
            }

            public override void OnBindViewHolder(Android.Support.V7.Widget.RecyclerView.ViewHolder holder, int position)
            {
                ViewHolder viewHolder = holder as ViewHolder;

                viewHolder.Avatar.SetImageResource(Resource.Drawable.phone);

                viewHolder.Avatar.Visibility = Android.Views.ViewStates.Visible;
                viewHolder.TextView.TextSize = 16;
                viewHolder.TextView.Gravity = GravityFlags.CenterVertical;
                viewHolder.TextView.SetTextColor(Color.Black);

                viewHolder.TextView.Text = values[position];

                // The position is stored as the row's tag so View_Click can find which number was
                // tapped. Removing the handler before adding it keeps one subscription on recycled
                // views.
                viewHolder.View.Tag = position;

                viewHolder.View.Click -= View_Click;
                viewHolder.View.Click += View_Click;

            }

            void View_Click(object sender, System.EventArgs e)
            {
                // The tag holds the position from the latest bind, so a recycled row launches the
                // number it currently shows.
                positionClicked = (int)((View)sender).Tag;
                Intent callIntent = new Intent(_parent, typeof(CallActivity));
                callIntent.PutExtra("number", values[positionClicked]);
                _parent.StartActivity(callIntent);
            }

            public override int ItemCount
            {
                get { return values.Count; }
            }

            public class ViewHolder : Android.Support.V7.Widget.RecyclerView.ViewHolder
            {
                public string BoundString { get; set; }

                public View View { get; set; }
                public ImageView Avatar { get; set; }
                public TextView TextView { get; set; }
                

                public ViewHolder(View view) : base(view)
                {
                    View = view;

                    Avatar = view.FindViewById<ImageView>(Resource.Id.avatar);
                    TextView = view.FindViewById<TextView>(Resource.Id.text1);


                }

                public override string ToString()
                {
                    return base.ToString() + " '" + TextView.Text;
                }
            }
        }
    }
}

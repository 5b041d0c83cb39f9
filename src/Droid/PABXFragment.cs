/*
 * Shows the PBX menu as a list of option strings, each opening a settings or feature screen when
 * tapped. The list has one entry unless the isDalreRa preference is set or the SIP engine is not
 * registered, in which case seven entries appear. The nested adapter turns the tapped row's
 * position into the activity to start.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Preferences;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Telecom;
using Android.Views;
using Android.Widget;
using Tallelio.Shared;
using Square.Picasso;

namespace Tallelio.Droid
{
    public class PABXFragment : Android.Support.V4.App.Fragment
    {
        private RecyclerView recyclerView;

        public PABXFragment()
        {
            
        }

        public override View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            View v = inflater.Inflate(Resource.Layout.pabx_fragment, container, false);

            string[] menus = new string[] { "Configurações ICTI" };

            // Read from the default shared preferences, falling back to false when the key is
            // absent.
            var isDalreRa = PreferenceManager.GetDefaultSharedPreferences(Activity).GetBoolean("isDalreRa", false);

            if (isDalreRa || (PortSipManager.Instance.SIPRegistered == false))
            {
                // The order here must match the cases in View_Click, because the tapped position
                // alone picks the activity. With only the single default entry, only case 0 can be
                // reached.
                menus = new string[] { "Configurações ICTI", "Permissões do ramal", "Mensagem SMS", "Agenda da central", "Histórico do ramal", "Discador", "Acionamento externo" };
            }

            recyclerView = v.FindViewById<RecyclerView>(Resource.Id.products_recyclerview);
            recyclerView.SetLayoutManager(new LinearLayoutManager(recyclerView.Context));

            recyclerView.HasFixedSize = true;

            recyclerView.SetAdapter(new SimpleStringRecyclerViewAdapter(Activity, menus.ToList()));

            return v;
        }

        public class SimpleStringRecyclerViewAdapter : Android.Support.V7.Widget.RecyclerView.Adapter
        {
            private int background;
            private List<string> values;
            Android.App.Activity _parent;
            public string GetValueAt(int position) { return values[position]; }

            private int positionClicked;

            Android.Util.TypedValue typedValue = new Android.Util.TypedValue();
            public SimpleStringRecyclerViewAdapter(Android.App.Activity context, List<string> items)
            {
                this._parent = context;

                // The theme's selectable background is resolved once and applied to every row for
                // touch feedback.
                context.Theme.ResolveAttribute(Resource.Attribute.selectableItemBackground, typedValue, true);
                background = typedValue.ResourceId;

                values = items;
            }

            public override Android.Support.V7.Widget.RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                View view = Android.Views.LayoutInflater.From(parent.Context).Inflate(Resource.Layout.option_item_row, parent, false);
                view.SetBackgroundResource(background);
                return new ViewHolder(view);
            }

            public override void OnBindViewHolder(Android.Support.V7.Widget.RecyclerView.ViewHolder holder, int position)
            {
                (holder as ViewHolder).BoundString = values[position];

                ViewHolder viewHolder = holder as ViewHolder;

                viewHolder.TextView.Text = values[position];

                // Each bind attaches a lambda that records the bound position. Handlers run in
                // subscription order, and View_Click is removed and re-added after the lambda, so
                // it runs last and reads the position set by the most recently attached lambda.
                viewHolder.View.Click += (a, e) =>
                {
                    positionClicked = position;
                };

                viewHolder.View.Click -= View_Click;
                viewHolder.View.Click += View_Click;
            }

            void View_Click(object sender, System.EventArgs e)
            {
                // Example: tapping the row at position 3 starts AgendaPABXActivity; a position
                // outside 0 to 6 matches no case and nothing starts.
                switch (positionClicked)
                {
                    case 0:
                            _parent.StartActivity(typeof(SettingsPABXActivity));
                        break;
                    case 1:
                        _parent.StartActivity(typeof(PermissionsPABXActivity));
                        break;
                    case 2:
                        _parent.StartActivity(typeof(MessagePABXActivity));
                        break;
                    case 3:
                        _parent.StartActivity(typeof(AgendaPABXActivity));
                        break;
                    case 4:
                        _parent.StartActivity(typeof(HistoryPABXActivity));
                        break;
                    case 5:
                        _parent.StartActivity(typeof(DialerPABXActivity));
                        break;
                    case 6:
                        _parent.StartActivity(typeof(ExternalActuationPABXActivity));
                        break;
                }
            }

            /// <summary>
            /// The count follows the list length, so the one-entry menu shows a single row.
            /// </summary>
            public override int ItemCount
            {
                get { return values.Count; }
            }

            public class ViewHolder : Android.Support.V7.Widget.RecyclerView.ViewHolder
            {
                public string BoundString { get; set; }

                public View View { get; set; }
                public ImageView Image { get; set; }
                public TextView TextView { get; set; }

                public ViewHolder(View view) : base(view)
                {
                    View = view;
                    Image = view.FindViewById<ImageView>(Resource.Id.icon);
                    TextView = view.FindViewById<TextView>(Resource.Id.title);
                }

                public override string ToString()
                {
                    return base.ToString() + " '" + TextView.Text;
                }
            }
        }
    }
}

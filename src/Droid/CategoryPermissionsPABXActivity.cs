/*
 * Shows the permission groups of the current extension's category as a list. Tapping a group opens
 * a dialog that lists that group's options with their checked state. Each checked state is
 * computed by comparing a field of PABXCommunicationManager.Instance.CategoryRamal, and in one
 * case Ramal, with XmlConsts.XML_SIM. The activity fills the static Options array in OnCreate, and
 * the nested adapter reads it for dialog titles, so OnCreate has to run before any row is clicked.
 * The dialog's OK handler is empty, so pressing it only closes the dialog.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V7.App;
using AlertDialog = Android.Support.V7.App.AlertDialog;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;
using System.Linq;
using Tallelio.Shared;
using System;
using Android.Preferences;

namespace Tallelio.Droid
{
    [Activity (Label = "Permissões do ramal - Categoria")]
    public class CategoryPermissionsPABXActivity : AppCompatActivity
    {
        RecyclerView recyclerView;
        ProgressBar pb;
        /// <summary>
        /// Static so the nested adapter can read it for dialog titles. Index i here is also row i
        /// of the list and case i in View_Click, so reordering, adding or removing entries must be
        /// done in all three places together.
        /// </summary>
        public static string[] Options;

        protected override void OnCreate (Bundle savedInstanceState)
        {
            base.OnCreate (savedInstanceState);

            SetContentView (Resource.Layout.activity_category_permissions_pabx);
            var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar> (Resource.Id.toolbar);
            SetSupportActionBar (toolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled (true);
            SupportActionBar.Title = Resources.GetString(Resource.String.Permissions_Category);

            recyclerView = FindViewById<RecyclerView> (Resource.Id.recyclerView);
            recyclerView.SetLayoutManager (new LinearLayoutManager (recyclerView.Context));
            recyclerView.HasFixedSize = true;

            // The order fixes each group's position: "Acesso externo" is row 0, which is case 0 in
            // View_Click, and its dialog title is Options[0].
            Options = new string[]{
                "Acesso externo",
                "Atuação externa",
                "Conferência",
                "Diversos",
                "Intercalação",
                "Monitoração",
                "Porteiro",
                "Rechamada"
            };

            // The category is read from the singleton and is expected to be loaded already;
            // PermissionsPABXActivity only offers a way here after GetCategoryRamal has succeeded.
            var category = PABXCommunicationManager.Instance.CategoryRamal;
            FindViewById<TextView>(Resource.Id.txtTurno).Text = string.Format("Turno: {0}", category.nomedoturno);

            recyclerView.SetAdapter (new SimpleStringRecyclerViewAdapter (this,Options.ToList()));
        }

        /// <summary>
        /// Binds one string per row, stores the row position in the view's Tag, and on click builds
        /// a dialog whose content depends on that position.
        /// </summary>
        public class SimpleStringRecyclerViewAdapter : RecyclerView.Adapter
        {
            int background;
            List<string> values;
            Activity _parent;
            /// <summary>
            /// Index of the last clicked row, read back from the clicked view's Tag.
            /// </summary>
            int positionClicked;
            public string GetValueAt (int position)
            {
                return values [position];
            }

            /// <summary>
            /// Reused buffer for the theme lookup in the constructor.
            /// </summary>
            TypedValue typedValue = new TypedValue ();

            public SimpleStringRecyclerViewAdapter(Activity context,List<string> items)
            {
                _parent = context;
                // Resolves the theme's itemBackground attribute once to a resource id, which
                // OnCreateViewHolder then applies to every new row.
                context.Theme.ResolveAttribute(Resource.Attribute.itemBackground, typedValue, true);
                background = typedValue.ResourceId;
                values = items;
            }

            public override RecyclerView.ViewHolder OnCreateViewHolder (ViewGroup parent, int viewType)
            {
                View itemView = LayoutInflater.From (parent.Context).
                    Inflate (Resource.Layout.view_category_item, parent, false);
                itemView.SetBackgroundResource (background);

                return new ViewHolder (itemView);
            }

            public override void OnBindViewHolder (RecyclerView.ViewHolder holder, int position)
            {
                var viewHolder = holder as ViewHolder;

                viewHolder.BoundString = values [position];
                viewHolder.TextView.Text = values [position];
                // The position stored here is what View_Click unboxes to choose the dialog, so it
                // must be set on every bind, including binds of recycled views.
                viewHolder.View.Tag = position;
                // Removing the handler before adding it keeps one subscription per view when a
                // view is rebound; without it a recycled row would open one dialog per earlier
                // bind.
                viewHolder.View.Click -= View_Click;
                viewHolder.View.Click += View_Click;

            }

            void View_Click (object sender, EventArgs e)
            {
                // The Tag holds a boxed int set in OnBindViewHolder, so the cast assumes the view
                // was bound by this adapter.
                positionClicked = (int)((View)sender).Tag;
                // Inflated with no parent because the view becomes the dialog's content through
                // builder.SetView below.
                View viewOption = _parent.LayoutInflater.Inflate (Resource.Layout.view_category_options, null);
                AlertDialog.Builder builder = new AlertDialog.Builder(_parent);

                var recyclerView = viewOption.FindViewById<RecyclerView>(Resource.Id.recyclerView);
                recyclerView.SetLayoutManager(new LinearLayoutManager(recyclerView.Context));
                recyclerView.HasFixedSize = true;
                // Both objects come from the shared manager; only case 3 reads from ramal.
                var category = PABXCommunicationManager.Instance.CategoryRamal;
                var ramal = PABXCommunicationManager.Instance.Ramal;

                // Each case builds two arrays of equal length, labels and checked flags, where
                // label i is paired with flag i inside CategoryOptionsAdapter. A position outside
                // 0 to 7 matches no case, so the dialog gets no adapter and no title.
                switch (positionClicked)
                {
                    case 0:
                        var optionsA = new string[] {
                            "Internacional",
                            "Nacional",
                            "Regional",
                            "Local",
                            "Celular",
                            "Especial"
                        };
                        // A flag is true only when the field equals XML_SIM exactly; any other
                        // value leaves the option unchecked. Example: fazddi equal to XML_SIM
                        // checks "Internacional", while fazlocal holding anything else leaves
                        // "Local" unchecked.
                        var itemsChecked = new bool[]{
                            category.fazddi == XmlConsts.XML_SIM,
                            category.fazddd == XmlConsts.XML_SIM,
                            category.fazregional == XmlConsts.XML_SIM,
                            category.fazlocal == XmlConsts.XML_SIM,
                            category.fazcelular == XmlConsts.XML_SIM,
                            category.fazespecial == XmlConsts.XML_SIM
                        };
                        recyclerView.SetAdapter(new CategoryOptionsAdapter(_parent, optionsA.ToList(), itemsChecked));
                        builder.SetTitle(Options[0]);
                        break;
                    case 1:
                        var optionsB = new string[] {
                            "Atuação externa 1",
                            "Atuação externa 2",
                            "Atuação externa 3",
                            "Atuação externa 4"
                        };
                        var itemsCheckedB = new bool[]{
                            category.atuacao1 == XmlConsts.XML_SIM,
                            category.atuacao2 == XmlConsts.XML_SIM,
                            category.atuacao3 == XmlConsts.XML_SIM,
                            category.atuacao4 == XmlConsts.XML_SIM
                        };
                        recyclerView.SetAdapter(new CategoryOptionsAdapter(_parent, optionsB.ToList(), itemsCheckedB));
                        builder.SetTitle(Options[1]);
                        break;

                    case 2:
                        var optionsC = new string[] {
                            "Habilita conferência",
                            "Habilita conferência agendade",
                        };
                        var itemsCheckedC = new bool[]{
                            category.conferencia == XmlConsts.XML_SIM,
                            category.conferencia == XmlConsts.XML_SIM
                        };
                        recyclerView.SetAdapter(new CategoryOptionsAdapter(_parent, optionsC.ToList(), itemsCheckedC));
                        builder.SetTitle(Options[2]);

                        break;

                    case 3:
                        var optionsD = new string[] {
                            "Acesso a busca pessoa",
                            "Acesso agenda geral",
                            "Acesso direto a juntor",
                            "Permite envio de SMS",
                            "Permite estacionar chamada",
                            "Permite ramal ser capturado"
                        };
                        // The fourth flag, for SMS, comes from the extension itself
                        // (ramal.smsramal) and not from the category.
                        var itemsCheckedD = new bool[]{
                            category.buscapessoa == XmlConsts.XML_SIM,
                            category.agendageral == XmlConsts.XML_SIM,
                            category.juntordireto == XmlConsts.XML_SIM,
                            ramal.smsramal == XmlConsts.XML_SIM,
                            category.estacionamento == XmlConsts.XML_SIM,
                            category.captura == XmlConsts.XML_SIM
                        };
                        recyclerView.SetAdapter(new CategoryOptionsAdapter(_parent, optionsD.ToList(), itemsCheckedD));
                        builder.SetTitle(Options[3]);
                        break;

                    case 4:
                        var optionsE = new string[] {
                            "Não pode ser intercalado",
                            "Pode realizar intercalação"
                        };
                        // The first label is phrased negatively, and its flag follows
                        // recintercalacao directly, so XML_SIM there shows "Não pode ser
                        // intercalado" as checked.
                        var itemsCheckedE = new bool[]{
                            category.recintercalacao == XmlConsts.XML_SIM,
                            category.intercala == XmlConsts.XML_SIM
                        };
                        recyclerView.SetAdapter(new CategoryOptionsAdapter(_parent, optionsE.ToList(), itemsCheckedE));
                        builder.SetTitle(Options[4]);
                        break;

                    case 5:
                        var optionsF = new string[] {
                            "É monitorado",
                            "Monitora"
                        };
                        var itemsCheckedF = new bool[]{
                            category.recmonitoracao == XmlConsts.XML_SIM,
                            category.fazmonitoracao == XmlConsts.XML_SIM
                        };
                        recyclerView.SetAdapter(new CategoryOptionsAdapter(_parent, optionsF.ToList(), itemsCheckedF));
                        builder.SetTitle(Options[5]);
                        break;

                    case 6:
                        var optionsG = new string[] {
                            "Porteiro 1",
                            "Porteiro 2",
                            "Porteiro 3",
                            "Porteiro 4",
                            "Porteiro 5",
                            "Porteiro 6",
                            "Porteiro 7",
                            "Porteiro 8",
                        };
                        // Eight flags, porteiro1 to porteiro8, in the same order as the eight
                        // labels above.
                        var itemsCheckedG = new bool[]{
                            category.porteiro1 == XmlConsts.XML_SIM,
                            category.porteiro2 == XmlConsts.XML_SIM,
                            category.porteiro3 == XmlConsts.XML_SIM,
                            category.porteiro4 == XmlConsts.XML_SIM,
                            category.porteiro5 == XmlConsts.XML_SIM,
                            category.porteiro6 == XmlConsts.XML_SIM,
                            category.porteiro7 == XmlConsts.XML_SIM,
                            category.porteiro8 == XmlConsts.XML_SIM
                        };
                        recyclerView.SetAdapter(new CategoryOptionsAdapter(_parent, optionsG.ToList(), itemsCheckedG));
                        builder.SetTitle(Options[6]);
                        break;

                    case 7:
                        var optionsH = new string[] {
                            "Permite rechamada externa",
                            "Permite rechamada normal"
                        };
                        var itemsCheckedH = new bool[]{
                            category.rechamadaexterna == XmlConsts.XML_SIM,
                            category.rechamadainterna == XmlConsts.XML_SIM
                        };
                        recyclerView.SetAdapter(new CategoryOptionsAdapter(_parent, optionsH.ToList(), itemsCheckedH));
                        builder.SetTitle(Options[7]);
                        break;
                }

                // The empty handler means OK only closes the dialog.
                builder.SetPositiveButton("OK", (c, ev) =>
                {
                });
                // The recycler view inside viewOption already has its adapter from the switch, so
                // the dialog shows the filled list as soon as it opens.
                builder.SetView(viewOption);
                builder.Show();
            }

            public override int ItemCount
            {
                // Row count equals the number of strings passed in, eight for this activity.
                get { return values.Count; }
            }

            /// <summary>
            /// Caches the row view and its TextView with id value so binding does not look them up
            /// again.
            /// </summary>
            public class ViewHolder : RecyclerView.ViewHolder
            {
                public string BoundString { get; set; }

                public View View { get; set; }
                public TextView TextView { get; set; }

                public ViewHolder (View view) : base (view)
                {
                    View = view;
                    TextView = view.FindViewById<TextView> (Resource.Id.value);
                }

                public override string ToString ()
                {
                    // Adds the shown text to the base description for easier inspection in logs.
                    return base.ToString () + " '" + TextView.Text;
                }
            }
        }

        public override bool OnOptionsItemSelected (IMenuItem item)
        {
            // The toolbar's up arrow closes this screen; returning true marks the item as handled,
            // while other items go to the base class.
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
    }
}

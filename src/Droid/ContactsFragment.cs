/*
 * Shows a contacts list for one of four tabs, chosen by TabPosition, in a RecyclerView, and reacts
 * to search, taps and long presses on its rows. OnViewCreated prepares the RecyclerView, and
 * OnResume then fills contactList through LoadContacts, but only when READ_CONTACTS is granted,
 * and installs a new adapter over it. Search handlers build filtered copies of contactList, while
 * ReloadList rebuilds it and RefreshList only redraws. The nested adapter binds each ContactShared
 * to a row with PABX status, a monitoring checkbox and a favorite star. Its dialogs change shared
 * managers and then call ContactTabsFragment.ReloadFrags.
 */
using System;
using System.Linq;
using System.Timers;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Support.V7.Widget;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Square.Picasso;
using Refractored.Controls;
using Android.Graphics;
using Android.Support.V7.App;
using Android.Util;
using Android.Support.V4.View;
using Android.Views.InputMethods;
using Plugin.Settings;
using Tallelio.Shared;
using AlertDialog = Android.Support.V7.App.AlertDialog;
using SearchView = Android.Support.V7.Widget.SearchView;

namespace Tallelio.Droid
{
    /// <summary>
    /// TabPosition must be set before OnResume runs, because LoadContacts switches on it and the
    /// adapter reads it through frag on every bind and long press.
    /// </summary>
    public class ContactsFragment : Android.Support.V4.App.Fragment
    {
        /// <summary>
        /// Assigned in OnViewCreated; every method that sets an adapter relies on that having run
        /// first.
        /// </summary>
        RecyclerView recyclerView;
        /// <summary>
        /// Unfiltered list for the current tab; searches build new lists from it instead of
        /// changing it, so clearing the query can show it again. Each load replaces it with a new
        /// list.
        /// </summary>
        List<ContactShared> contactList;

        /// <summary>
        /// 0 all, 1 external, 2 internal, 3 favorites; any other value hits the default branch and
        /// leaves contactList as it was.
        /// </summary>
        public int TabPosition;

        public ContactsFragment()
        {
        }

        #region Functions for Fragment
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // With HasOptionsMenu false the fragment asks for no menu here, so the search and add
            // handlers below take effect only where the menu is enabled.
            HasOptionsMenu = false;

            // attachToRoot is false because the fragment manager attaches the returned view
            // itself.
            return inflater.Inflate(Resource.Layout.layout_contatoslist, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            recyclerView = view.FindViewById<RecyclerView>(Resource.Id.rvContatosList);
            recyclerView.SetLayoutManager(new LinearLayoutManager(recyclerView.Context));
            // Tells the RecyclerView that adapter changes do not alter its own size, so it can
            // skip a full relayout.
            recyclerView.HasFixedSize = true;
        }

        /// <summary>
        /// An empty query shows the whole tab list again. Otherwise the query keeps contacts whose
        /// name contains it anywhere, since IndexOf &gt;= 0 is the test and not a prefix check.
        /// Both sides go through GrammarUtil.RemoveDiacritics first, and case is ignored.
        /// </summary>
        void Sv_QueryTextChange(object sender, SearchView.QueryTextChangeEventArgs e)
        {
            if (e.NewText == "")
            {
                // A new adapter is made on each change instead of updating the old one; the
                // adapter keeps a reference to whichever list it is given.
                recyclerView.SetAdapter(new SimpleStringRecyclerViewAdapter(Activity, contactList, false, this));
                return;
            }

            List<ContactShared> newContacts = contactList.Where(c => GrammarUtil.RemoveDiacritics(c.Name).IndexOf(GrammarUtil.RemoveDiacritics(e.NewText), StringComparison.CurrentCultureIgnoreCase) >= 0).ToList();
            recyclerView.SetAdapter(new SimpleStringRecyclerViewAdapter(Activity, newContacts, false, this));
        }

        /// <summary>
        /// Uses the same filter as the text-change handler but does not special-case an empty
        /// query.
        /// </summary>
        void Sv_QueryTextSubmit(object sender, SearchView.QueryTextSubmitEventArgs e)
        {
            List<ContactShared> newContacts = contactList.Where(c => GrammarUtil.RemoveDiacritics(c.Name).IndexOf(GrammarUtil.RemoveDiacritics(e.Query), StringComparison.CurrentCultureIgnoreCase) >= 0).ToList();
            recyclerView.SetAdapter(new SimpleStringRecyclerViewAdapter(Activity, newContacts, false, this));
        }
        public override void OnResume()
        {
            base.OnResume();

            // Without the permission nothing is loaded and whatever adapter was set before stays
            // in place.
            if (ContextCompat.CheckSelfPermission(Activity, Android.Manifest.Permission.ReadContacts) == Permission.Granted)
            {
                // Runs on every resume, so edits made in other screens appear on return; this also
                // drops any active search filter.
                LoadContacts();
                recyclerView.SetAdapter(new SimpleStringRecyclerViewAdapter(Activity, contactList, false, this));
            }
        }

        /// <summary>
        /// Carrega os contatos para a aba atual
        /// </summary>
        private void LoadContacts()
        {
            switch (TabPosition)
            {
                case 0: //Todos
                    // Tab 0 asks ContactManager to load with the activity, while tabs 1 and 2
                    // split the already held ContactsPABX list.
                    contactList = ContactManager.Instance.LoadContacts(Activity);
                    break;
                case 1: //Externos
                case 2: //Internos
                    // A single pass splits ContactsPABX by InternalNumber, keeping its order, and
                    // the tab then keeps only the half it needs.
                    List<ContactShared> exList = new List<ContactShared>();
                    List<ContactShared> inList = new List<ContactShared>();
                    foreach (ContactShared contact in ContactManager.Instance.ContactsPABX)
                    {
                        if (contact.InternalNumber)
                            inList.Add(contact);
                        else
                            exList.Add(contact);
                    }
                    if (TabPosition == 1)
                        contactList = exList;
                    else
                        contactList = inList;
                    break;
                case 3: //Favoritos
                    // For internal favorites the live PABX entry with the same first number is
                    // shown instead, so status and monitoring flags are current. When no PABX
                    // entry matches, or the favorite is external, the stored favorite is used.
                    // Internal favorites therefore need at least one number.
                    contactList = new List<ContactShared>();
                    foreach (ContactShared fav in FavoritesManager.Instance.Items)
                    {
                        if (fav.InternalNumber)
                        {
                            ContactShared con = ContactManager.Instance.GetContactPABX(fav.Numbers[0]);
                            if (con != null)
                                contactList.Add(con);
                            else
                                contactList.Add(fav);
                        }
                        else
                            contactList.Add(fav);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Recarrega a lista de contatos (limpa a busca)
        /// </summary>
        public void ReloadList()
        {
            // Picks up added or removed contacts after the managers change, which RefreshList does
            // not.
            LoadContacts();
            recyclerView.SetAdapter(new SimpleStringRecyclerViewAdapter(Activity, contactList, false, this));
        }

        /// <summary>
        /// Atualiza a lista de contatos PABX para aparecer com o status correto do contato
        /// </summary>
        public void RefreshList()
        {
            // Skipped while the fragment has no activity. Callers may be off the UI thread, so the
            // redraw is posted to it. The current, possibly filtered, list is kept, and rows only
            // rebind to reflect changed flags.
            if (Activity != null)
                Activity.RunOnUiThread(() =>
                {
                    recyclerView.GetAdapter().NotifyDataSetChanged();
                });
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.agenda_menu, menu);

            base.OnCreateOptionsMenu(menu, inflater);

            // The search action's view is cast to the support SearchView so its query events can
            // be wired to the filter handlers.
            var searchView = MenuItemCompat.GetActionView(menu.FindItem(Resource.Id.action_search)).JavaCast<SearchView>();
            searchView.QueryHint = "Buscar contato...";
            searchView.QueryTextChange += Sv_QueryTextChange;
            searchView.QueryTextSubmit += Sv_QueryTextSubmit;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // action_add opens the system insert-contact screen through ActionInsert with the
            // contacts directory MIME type.
            if (item.ItemId == Resource.Id.action_add)
            {
				Intent intent = new Intent(Intent.ActionInsert);
				intent.SetType("vnd.android.cursor.dir/contact");
				Activity.StartActivity(intent);	
            }
            // Returns true for every item, so the menu event counts as handled even for ids not
            // checked here.
            return true;
        }
        #endregion

        /// <summary>
        /// Rows hold positions as view tags, and click handlers read values through those tags. The
        /// ContactShared objects are shared with the fragment's list, so flag changes made here
        /// show up there too.
        /// </summary>
        public class SimpleStringRecyclerViewAdapter : RecyclerView.Adapter
        {
            /// <summary>
            /// Resolved selectableItemBackground resource id, applied to every row for touch
            /// feedback; it stays 0 when no context is given.
            /// </summary>
            int background;
            TypedValue typedValue = new TypedValue();
            /// <summary>
            /// The same list reference passed in; it is not copied.
            /// </summary>
            List<ContactShared> values;
            List<string> letters = new List<string>();
            Activity _parent;
            bool edit;
            /// <summary>
            /// Needed for TabPosition, which changes what rows show and which actions they offer.
            /// </summary>
            ContactsFragment frag;

            public ContactShared GetValueAt(int position)
            {
                return values[position];
            }

            /// <summary>
            /// Caches the row's child views once, so binding does not repeat FindViewById.
            /// </summary>
            public class ViewHolder : RecyclerView.ViewHolder
            {
                public string BoundString { get; set; }

                public View View { get; set; }
                public CircleImageView Avatar { get; set; }
                public ImageView Favorite { get; set; }
                public TextView TextView { get; set; }
                public TextView tvStatus { get; set; }
                public View viVerticalBar { get; set; }
                public CheckBox cbBlfSetting { get; set; }
                public LinearLayout llBlfSelected { get; set; }
                public ViewHolder(View view) : base(view)
                {
                    View = view;
                    Avatar = view.FindViewById<CircleImageView>(Resource.Id.ivContatoAvatar);
                    Favorite = view.FindViewById<ImageView>(Resource.Id.ivContatoFavorite);
                    TextView = view.FindViewById<TextView>(Resource.Id.tvItemCallName);
                    tvStatus = view.FindViewById<TextView>(Resource.Id.tvItemCallTime);
                    viVerticalBar = view.FindViewById<View>(Resource.Id.viVerticalBar);
                    cbBlfSetting = view.FindViewById<CheckBox>(Resource.Id.cbBlfSetting);
                    llBlfSelected = view.FindViewById<LinearLayout>(Resource.Id.llBlfSetting);
                }

                public override string ToString()
                {
                    return base.ToString() + " '" + TextView.Text;
                }
            }

            public SimpleStringRecyclerViewAdapter(Activity context, List<ContactShared> items, bool edit, ContactsFragment frag)
            {
                _parent = context;

                if (context != null)
                {
                    // resolveRefs true makes ResourceId hold the final drawable resource instead
                    // of an attribute reference.
                    context.Theme.ResolveAttribute(Resource.Attribute.selectableItemBackground, typedValue, true);
                    background = typedValue.ResourceId;
                }

                this.edit = edit;
                this.frag = frag;

                values = items;
            }

            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                View layout;

                // Passing parent without attaching gives the row correct layout params; the
                // RecyclerView adds it itself.
                layout = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.layout_contatoitemlist, parent, false);

                layout.SetBackgroundResource(background);

                return new ViewHolder(layout);
            }

            /// <summary>
            /// Rows are recycled, so every visibility, text and handler a row depends on is set
            /// again here. Status comes first, then the checkbox rules override it, then the
            /// avatar, the star and the click handlers.
            /// </summary>
            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                ViewHolder vHolder = holder as ViewHolder;

                // The checkbox click handler reads this tag to find which contact was toggled.
                vHolder.cbBlfSetting.Tag = position;

                vHolder.BoundString = values[position].Name;

                vHolder.TextView.Text = values[position].Name;
                // Resets the avatar to the default so a recycled row never keeps the previous
                // contact's photo.
                vHolder.Avatar.SetImageResource(Resource.Drawable.contactAvatar);
                vHolder.Avatar.Visibility = ViewStates.Visible;
                vHolder.Favorite.SetImageResource(Resource.Drawable.star);

                // Status applies only when the first number resolves to a PABX contact. The Count
                // check stops Numbers[0] from being read on contacts with no numbers. For internal
                // contacts: not monitored gives green "Não monitorado"; monitored and IsOnline
                // gives red "Ocupado"; monitored and not online gives green "Livre".
                if (values[position].Numbers.Count > 0 && ContactManager.Instance.GetContactPABX(values[position].Numbers[0]) != null)
                {
                    if (!values[position].InternalNumber)
                    {
                        vHolder.tvStatus.Text = "";
                        vHolder.tvStatus.Visibility = ViewStates.Gone;
                    }
                    else if (!values[position].IsMonitored)
                    {
                        vHolder.cbBlfSetting.Visibility = ViewStates.Visible;
                        vHolder.llBlfSelected.Visibility = ViewStates.Visible;
                        vHolder.tvStatus.Text = "Não monitorado";
                        vHolder.tvStatus.SetTextColor(Color.ForestGreen);
                        vHolder.viVerticalBar.SetBackgroundColor(Color.ForestGreen);
                        vHolder.tvStatus.Visibility = ViewStates.Visible;
                    }
                    else if (values[position].IsOnline)
                    {
                        vHolder.cbBlfSetting.Visibility = ViewStates.Visible;
                        vHolder.llBlfSelected.Visibility = ViewStates.Visible;
                        vHolder.tvStatus.Text = "Ocupado";
                        vHolder.tvStatus.SetTextColor(Color.Red);
                        vHolder.viVerticalBar.SetBackgroundColor(Color.Red);
                        vHolder.tvStatus.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        vHolder.tvStatus.Text = "Livre";
                        vHolder.tvStatus.SetTextColor(Color.ForestGreen);
                        vHolder.viVerticalBar.SetBackgroundColor(Color.ForestGreen);
                        vHolder.tvStatus.Visibility = ViewStates.Visible;
                        vHolder.cbBlfSetting.Visibility = ViewStates.Visible;
                        vHolder.llBlfSelected.Visibility = ViewStates.Visible;
                    }
                }
                else //Contato externo
                {
                    vHolder.tvStatus.Text = "";
                    vHolder.tvStatus.Visibility = ViewStates.Gone;
                }
                // Runs after the status block and overrides the checkbox visibility it set:
                // external rows always hide it, and internal rows keep it only on tab 2.
                if (!values[position].InternalNumber) // Contato externo não pode ser monitorado
                {
                    vHolder.cbBlfSetting.Visibility = ViewStates.Gone;
                    vHolder.llBlfSelected.Visibility = ViewStates.Gone;
                }
                else //Contato interno
                {
                    // The checkbox mirrors IsMonitored even on tabs where it ends up hidden.
                    vHolder.cbBlfSetting.Checked = values[position].IsMonitored;
                    if (frag.TabPosition == 2) //Contato interno na guia ramais pode ser monitorado
                    {
                        vHolder.cbBlfSetting.Tag = position;
                        // Removing before adding keeps a recycled view from gathering duplicate
                        // handlers, which would open one dialog per copy on a single tap.
                        vHolder.cbBlfSetting.Click -= CheckboxBlfSetting_Click;
                        vHolder.cbBlfSetting.Click += CheckboxBlfSetting_Click;
                    }
                    else
                    {
                        vHolder.cbBlfSetting.Visibility = ViewStates.Gone;
                        vHolder.llBlfSelected.Visibility = ViewStates.Gone;
                    }
                }
                // Picasso loads the image asynchronously and replaces the default avatar when it
                // arrives.
                if (!String.IsNullOrEmpty(values[position].Image))
                    Picasso.With(_parent).Load(values[position].Image).Into(vHolder.Avatar);

                // Tab 0 matches favorites by Id, tabs 1 and 2 by Name (both branches are the
                // same), and tab 3 always hides the star. Invisible keeps the star's space, so
                // names stay aligned.
                if (frag.TabPosition == 0) //Contato na guia Todos aparece estrela apenas se foi favoritado
                    vHolder.Favorite.Visibility = FavoritesManager.Instance.Items.Any(f => f.Id == values[position].Id) ? ViewStates.Visible : ViewStates.Invisible;
                else if (frag.TabPosition == 1 || frag.TabPosition == 2 ) //Contato na guia Internos/Externos aparece estrela apenas se foi favoritado
                {
                    if (values[position].InternalNumber)
                        vHolder.Favorite.Visibility = FavoritesManager.Instance.Items.Any(f => f.Name == values[position].Name) ? ViewStates.Visible : ViewStates.Invisible;
                    else
                        vHolder.Favorite.Visibility = FavoritesManager.Instance.Items.Any(f => f.Name == values[position].Name) ? ViewStates.Visible : ViewStates.Invisible;
                }
                else //Contato na guia Favoritos não pode ter opçaõ de favoritar
                    vHolder.Favorite.Visibility = ViewStates.Invisible;


                // Avatar and row reuse the tag-and-rewire pattern, so their handlers find the
                // contact through the bound position.
                vHolder.Avatar.Tag = position;
                vHolder.Avatar.Click -= Avatar_Click;
                vHolder.Avatar.Click += Avatar_Click;
                vHolder.View.Tag = position;
                vHolder.View.Click -= View_Click;
                vHolder.View.Click += View_Click;
                vHolder.View.LongClick -= View_LongClick;
                vHolder.View.LongClick += View_LongClick;
            }

            /// <summary>
            /// By the time Click fires, Checked already holds the new state the user asked for.
            /// Checking while 10 or more numbers are monitored reverts the box and only shows a
            /// notice. Unchecking never hits the limit, since Checked is then false.
            /// </summary>
            private void CheckboxBlfSetting_Click(object sender, EventArgs e)
            {
                var cbPressed = (CheckBox)sender;
                int positionClicked = (int)cbPressed.Tag;

                var alert = new AlertDialog.Builder(_parent);
                if (cbPressed.Checked && MonitorBlfManager.Instance.Items.Count >= 10)
                {
                    cbPressed.Checked = !cbPressed.Checked;
                    alert.SetMessage("Limite de monitoramentos atingido!");
                    alert.SetNegativeButton("Retornar", (senderAlert, args) =>
                    {

                    });
                }
                else
                {
                    string positiveText = cbPressed.Checked ? "Adicionar" : "Remover";
                    string message = cbPressed.Checked ? "Adicionar ramal ao monitoramento?\n Assim você saberá quando um ramal estiver livre ou ocupado" : "Remover ramal do monitoramento?";

                    // Not cancelable, so the user must pick a button and the checkbox is always
                    // either committed or reverted.
                    alert.SetMessage(message).SetCancelable(false);
                    alert.SetPositiveButton(positiveText, (senderAlert, args) =>
                    {
                        if (cbPressed.Checked)
                        {
                            MonitorBlfManager.Instance.Save(values[positionClicked].Numbers[0]);
                            Log.Debug("TallelioStatus", "Subscribing:" + values[positionClicked].Numbers[0]);
                            // The id returned by sendSubscription for the "dialog" event is kept
                            // so the uncheck branch can terminate that same subscription.
                            values[positionClicked].MonitorSubscribeId = PortSipManager.Instance.engine.sendSubscription(values[positionClicked].Numbers[0], "dialog");
                            values[positionClicked].IsMonitored = true;
                        }
                        else
                        {
                            // Terminates by the stored id, then clears it and the flag before the
                            // number leaves MonitorBlfManager.
                            PortSipManager.Instance.engine.terminateSubscription(values[positionClicked].MonitorSubscribeId);
                            values[positionClicked].MonitorSubscribeId = 0;
                            values[positionClicked].IsMonitored = false;
                            MonitorBlfManager.Instance.Remove(values[positionClicked].Numbers[0]);
                        }
                        // Re-sorts the PABX list and reloads every tab so the new monitoring state
                        // and order show everywhere.
                        ContactManager.Instance.SortContactsPabx();

                        ContactTabsFragment.ReloadFrags();
                    });
                    alert.SetNegativeButton("Cancelar", (senderAlert, args) =>
                    {
                        // Cancel undoes the toggle the tap already made, keeping the box in step
                        // with IsMonitored.
                        cbPressed.Checked = !cbPressed.Checked;

                    });
                }
                alert.Create().Show();
            }

            void Avatar_Click(object sender, EventArgs e)
            {
                // ContactActivity gets its contact through the shared
                // ContactManager.SelectedContact, so it is set before the activity starts.
                ContactManager.Instance.SelectedContact = values[(int)((View)sender).Tag];
                _parent.StartActivity(typeof(ContactActivity));
            }

            /// <summary>
            /// Acts only inside MainActivity. Exactly one number opens the dialer directly; any
            /// other count, including zero, opens a chooser of the contact's numbers.
            /// </summary>
            void View_Click(object sender, EventArgs e)
            {
                string number = "";
                int positionClicked = (int)((View)sender).Tag;

                MainActivity mainActivity = _parent as MainActivity;
                if (mainActivity != null)
                {
                    int phonesCount = values[positionClicked].Numbers.Count;

                    if (phonesCount == 1)
                    {
                        number = values[positionClicked].Numbers[0];
                        mainActivity.ShowDialer(number);
                    }
                    else
                    {
                        String[] items = new String[phonesCount];
                        for (int i = 0; i < phonesCount; i++)
                        {
                            items[i] = values[positionClicked].Numbers[i];
                        }

                        AlertDialog.Builder builder = new AlertDialog.Builder(_parent);
                        builder.SetTitle("Selecione um número");

                        // -1 preselects nothing; picking an entry closes the dialog and dials that
                        // number.
                        builder.SetSingleChoiceItems(items, -1, (senderChoices, eventArgs) =>
                        {
                            (senderChoices as AlertDialog).Dismiss();

                            mainActivity.ShowDialer(items[eventArgs.Which]);
                        });
                        builder.SetNegativeButton("Cancelar", (senderAlert, args) =>
                        {

                        });

                        builder.Create().Show();
                    }
                }
            }
            void View_LongClick(object sender, View.LongClickEventArgs e)
            {
                var view = (View)sender;
                int positionClicked = (int)view.Tag;

                // Favorites are matched on first number only. The query is lazy, so each Count()
                // call runs it again, including the one made when the positive button is pressed.
                var containsList = FavoritesManager.Instance.Items.Where(p => p.Numbers[0] == values[positionClicked].Numbers[0]);

                string positiveText = containsList.Count() > 0 ? "Remover" : "Adicionar";
                string message = containsList.Count() > 0 ? "Remover contato dos favoritos?" : "Adicionar contato aos favoritos?";
                var alert = new AlertDialog.Builder(_parent);

                alert.SetMessage(message);
                alert.SetPositiveButton(positiveText, (senderAlert, args) =>
                {
                    if (containsList.Count() > 0)
                    {
                        FavoritesManager.Instance.Remove(values[positionClicked]);
                    }
                    else
                    {
                        FavoritesManager.Instance.Save(values[positionClicked]);
                    }
                    ContactTabsFragment.ReloadFrags();
                });
                alert.SetNegativeButton("Cancelar", (senderAlert, args) =>
                {

                });
                Dialog diag = alert.Create();
                // On the favorites tab the dialog offers either adding or removing.
                if (frag.TabPosition == 3) //Na tab 4 deixa remover o favorito diretamente
                    diag.Show();

                // On other tabs it appears only for contacts not yet favorited, so long-pressing
                // an existing favorite there shows nothing.
                if (containsList.Count() == 0 && frag.TabPosition != 3) //Fora da tab 4 só mostra a opção de marcar favorito.
                    diag.Show();
            }

            public override int ItemCount
            {
                // Counts the list given to the constructor, which may be a filtered copy.
                get { return values.Count; }
            }
        }
    }
}

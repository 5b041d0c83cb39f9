/*
 * Edits the multiple-call settings of the current extension. LoadRamal copies values from
 * PABXCommunicationManager.Instance.Ramal into the checkboxes and text fields, sets which widgets
 * are editable, and keeps a snapshot of the loaded values in defaultRamal. Send validates the
 * fields, writes them into the extension object, and calls SendProgRamal. On success it compares
 * the manager's Ramal with what was typed to find a value that differs; on failure it restores the
 * snapshot and closes.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Tallelio.Shared;
using System;
namespace Tallelio.Droid
{
    [Activity(Label = "Permissões do ramal - Chamadas múltiplas")]
    public class MultCallPermissionsPABXActivity : AppCompatActivity
    {
        CheckBox cbChamadaMultiplaSimultaneas;
        CheckBox cbChamadaMultiplaExternas;
        EditText etNumeroInterno;
        EditText etNumeroExt1;
        EditText etNumeroExt2;
        TextView tvChamadaMultiplaHabilitada;
        LinearLayout llChamadaMultiplaSimultaneas;
        Button btSend;

        /// <summary>
        /// ramal is the object taken from the manager and edited in place; defaultRamal holds only
        /// the four editable fields as first loaded, for LoadDefaultRamal.
        /// </summary>
        private Ramal ramal;
        private Ramal defaultRamal;
        private CategoryRamal category;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_mult_call_permissions_pabx);
            var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            cbChamadaMultiplaSimultaneas = FindViewById<CheckBox>(Resource.Id.cbChamadaMultiplaSimultaneas);
            cbChamadaMultiplaExternas = FindViewById<CheckBox>(Resource.Id.cbChamadaMultiplaExternas);
            tvChamadaMultiplaHabilitada = FindViewById<TextView>(Resource.Id.tvChamadaMultiplaHabilitada);
            llChamadaMultiplaSimultaneas = FindViewById<LinearLayout>(Resource.Id.llChamadaMultiplaSimultaneas);
            // Tapping anywhere on the row toggles the checkbox, so the whole row acts as its touch
            // area.
            llChamadaMultiplaSimultaneas.Click += LlChamadaMultiplaSimultaneas_Click;
            etNumeroInterno = FindViewById<EditText>(Resource.Id.etNumeroInterno);
            etNumeroExt1 = FindViewById<EditText>(Resource.Id.etNumeroExt1);
            etNumeroExt2 = FindViewById<EditText>(Resource.Id.etNumeroExt2);
            btSend = FindViewById<Button>(Resource.Id.btSend);
            btSend.Click += BtnSend_Click;
            // Must run after all FindViewById calls above, because LoadRamal writes to and reads
            // from these widgets.
            LoadRamal();
        }

        private void LoadRamal()
        {
            ramal = PABXCommunicationManager.Instance.Ramal;
            category = PABXCommunicationManager.Instance.CategoryRamal;

            cbChamadaMultiplaSimultaneas.Checked = ramal.multchamtg == XmlConsts.XML_SIM;

            // habmultcham decides both this label and, below, whether any field can be edited.
            if (ramal.habmultcham != XmlConsts.XML_SIM)
            {
                tvChamadaMultiplaHabilitada.Text = "Chamada múltipla desabilitada no pabx";
            }
            else
            {
                tvChamadaMultiplaHabilitada.Text = "Chamada múltipla habilitada";
            }


            // Shown for information only: it reflects dsvextdeext and is never editable, but its
            // value decides below whether the external numbers can be edited.
            cbChamadaMultiplaExternas.Checked = ramal.dsvextdeext == XmlConsts.XML_SIM;
            cbChamadaMultiplaExternas.Enabled = false;

            etNumeroInterno.Text = ramal.intmultchamada;
            etNumeroExt1.Text = ramal.cha1multchamada;
            etNumeroExt2.Text = ramal.cha2multchamada;

            // When multiple calls are off in the PABX every input is locked. When they are on, the
            // external numbers are editable only if dsvextdeext is XML_SIM. Example: habmultcham
            // XML_SIM and dsvextdeext XML_NAO leave the internal number and the simultaneous
            // checkbox editable, with both external fields disabled.
            if (ramal.habmultcham != XmlConsts.XML_SIM)
            {
                etNumeroExt1.Enabled = false;
                etNumeroExt2.Enabled = false;
                etNumeroInterno.Enabled = false;
                cbChamadaMultiplaSimultaneas.Enabled = false;
                llChamadaMultiplaSimultaneas.Enabled = false;
            }
            else
            {
                if (!cbChamadaMultiplaExternas.Checked)
                {
                    etNumeroExt1.Enabled = false;
                    etNumeroExt2.Enabled = false;
                }
            }

            // The snapshot is read back from the widgets, so multchamtg becomes either XML_SIM or
            // XML_NAO; a stored value that is neither is saved as XML_NAO.
            defaultRamal = new Ramal();
            defaultRamal.intmultchamada = etNumeroInterno.Text;
            defaultRamal.cha1multchamada = etNumeroExt1.Text;
            defaultRamal.cha2multchamada = etNumeroExt2.Text;
            defaultRamal.multchamtg = cbChamadaMultiplaSimultaneas.Checked ? XmlConsts.XML_SIM : XmlConsts.XML_NAO;
        }

        /// <summary>
        /// Called when sending fails, so the extension object does not keep edits the PABX never
        /// accepted.
        /// </summary>
        private void LoadDefaultRamal()
        {
            ramal.intmultchamada = defaultRamal.intmultchamada;
            ramal.cha1multchamada = defaultRamal.cha1multchamada;
            ramal.cha2multchamada = defaultRamal.cha2multchamada;
            ramal.multchamtg = defaultRamal.multchamtg;
        }

        private void LlChamadaMultiplaSimultaneas_Click(object sender, EventArgs e)
        {
            cbChamadaMultiplaSimultaneas.Checked = !cbChamadaMultiplaSimultaneas.Checked;
        }

        private void BtnSend_Click(object sender, EventArgs e)
        {
            // The object is fetched again before editing, so the edits are applied to whatever the
            // manager holds now.
            ramal = PABXCommunicationManager.Instance.Ramal;
            // External number 2 needs number 1; whitespace counts as empty. Example: ext1 "  " and
            // ext2 "4000" show the toast and send nothing, while both empty passes.
            if (string.IsNullOrWhiteSpace(etNumeroExt1.Text) && !string.IsNullOrWhiteSpace(etNumeroExt2.Text))
            {
                Toast.MakeText(this, "Para usar o número externo 2 o campo número externo 1 deve ser diferente de vazio", ToastLength.Long).Show();
                return;
            }

            // Stays on screen until one of the callbacks below dismisses it.
            var pd = new ProgressDialog(this);
            pd.SetTitle("");
            pd.SetMessage("Enviando Configurações...");
            pd.Show();

            // All four values are copied into ramal before SendProgRamal is called.
            ramal.intmultchamada = etNumeroInterno.Text;
            ramal.cha1multchamada = etNumeroExt1.Text;
            ramal.cha2multchamada = etNumeroExt2.Text;
            ramal.multchamtg = cbChamadaMultiplaSimultaneas.Checked ? XmlConsts.XML_SIM : XmlConsts.XML_NAO;

            // The first callback handles success and the second handles failure. Each one touches
            // widgets only inside RunOnUiThread.
            PABXCommunicationManager.Instance.SendProgRamal(
                () =>
                {
                    RunOnUiThread(() =>
                    {
                        // After a successful send, the manager's Ramal is compared with the typed
                        // text. Only the first mismatch, in the order internal, external 1,
                        // external 2, is reported, and in that case the activity stays open so the
                        // value can be corrected.
                        var tempRamal = PABXCommunicationManager.Instance.Ramal;
                        if (tempRamal.intmultchamada != etNumeroInterno.Text)
                        {
                            Toast.MakeText(this, "Número interno inválido.", ToastLength.Short).Show();
                        }
                        else if (tempRamal.cha1multchamada != etNumeroExt1.Text)
                        {
                            Toast.MakeText(this, "Número externo 1 inválido.", ToastLength.Short).Show();
                        }
                        else if (tempRamal.cha2multchamada != etNumeroExt2.Text)
                        {
                            Toast.MakeText(this, "Número externo 2 inválido.", ToastLength.Short).Show();
                        }
                        else
                        {
                            Toast.MakeText(this, "Configurações enviadas com sucesso", ToastLength.Short).Show();
                            pd.Dismiss();
                            Finish();
                        }

                        // Runs in every branch, so the progress dialog is closed even when a
                        // mismatch keeps the screen open.
                        pd.Dismiss();
                    });
                },
                () =>
                {
                    RunOnUiThread(() =>
                    {
                        // On failure the snapshot is restored into ramal, the manager's Message is
                        // shown, and the screen closes.
                        pd.Dismiss();
                        LoadDefaultRamal();
                        Toast.MakeText(this, PABXCommunicationManager.Instance.Message, ToastLength.Long).Show();
                        Finish();
                    });
                }
            );
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The up arrow closes the screen and returns true as handled; other items go to the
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
    }
}

/*
 * Edits the call-forwarding settings of the extension held by
 * PABXCommunicationManager.Instance.Ramal. OnCreate binds the widgets and calls LoadRamal, which
 * fills them from that Ramal and records the loaded values in defaultRamal. The send button
 * validates the forwarding timeout and mailbox permissions locally, writes the widget values into
 * the Ramal and asks the manager to send it, with a progress dialog shown meanwhile. After a
 * completed send, the Ramal the manager then holds is compared with what was sent to spot fields
 * that were not kept. On failure the recorded values are copied back before the screen closes.
 * Whole rows are tappable and toggle their checkboxes.
 */
using System;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Support.V7.App;
using Tallelio.Shared;

namespace Tallelio.Droid
{
    [Activity(Label = "Permissões do ramal - Desvios")]
    public class DeviationPermissionsPABXActivity : AppCompatActivity
    {
        CheckBox cbChamExt;
        CheckBox cbChamInt;
        CheckBox cbSigaMe;
        EditText etSigaMe;
        CheckBox cbSeNaoAtende;
        EditText etSeNaoAtende;
        EditText etTempoDesvio;
        CheckBox cbSeOcupado;
        EditText etSeOcupado;
        EditText etEntranteDireta;
        LinearLayout llChamExt;
        LinearLayout llChamInt;
        LinearLayout llSigaMe;
        LinearLayout llSeNaoAtender;
        LinearLayout llSeOcupado;
        Button btSend;

        /// <summary>
        /// Extension being edited; it is taken from the manager in LoadRamal and taken again at
        /// each send.
        /// </summary>
        Ramal ramal;
        /// <summary>
        /// Values shown when the screen opened, kept so LoadDefaultRamal can undo the edits written
        /// into ramal when a send fails.
        /// </summary>
        Ramal defaultRamal;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.activity_deviation_permissions_pabx);

            Android.Support.V7.Widget.Toolbar toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);

            SupportActionBar.Title = Resources.GetString(Resource.String.title_activity_deviations_permissions);

            cbChamExt = FindViewById<CheckBox>(Resource.Id.cbChamExt);
            cbChamInt = FindViewById<CheckBox>(Resource.Id.cbChamInt);
            cbSigaMe = FindViewById<CheckBox>(Resource.Id.cbSigaMe);
            cbSeNaoAtende = FindViewById<CheckBox>(Resource.Id.cbSeNaoAtende);
            cbSeOcupado = FindViewById<CheckBox>(Resource.Id.cbSeOcupado);
            llChamExt = FindViewById<LinearLayout>(Resource.Id.llChamExt);
            llChamExt.Click += LlChamExt_Click;
            llChamInt = FindViewById<LinearLayout>(Resource.Id.llChamInt);
            llChamInt.Click += LlChamInt_Click;
            llSigaMe = FindViewById<LinearLayout>(Resource.Id.llSigaMe);
            llSigaMe.Click += LlSigaMe_Click;
            llSeNaoAtender = FindViewById<LinearLayout>(Resource.Id.llSeNaoAtende);
            llSeNaoAtender.Click += LlSeNaoAtende_Click;
            llSeOcupado = FindViewById<LinearLayout>(Resource.Id.llSeOcupado);
            llSeOcupado.Click += LlSeOcupado_Click;
            etSigaMe = FindViewById<EditText>(Resource.Id.etSigaMe);
            etSeNaoAtende = FindViewById<EditText>(Resource.Id.etSeNaoAtende);
            etTempoDesvio = FindViewById<EditText>(Resource.Id.etTempoDesvio);
            etSeOcupado = FindViewById<EditText>(Resource.Id.etSeOcupado);
            etEntranteDireta = FindViewById<EditText>(Resource.Id.etEntranteDireta);
            btSend = FindViewById<Button>(Resource.Id.btn_send);
            btSend.Click += BtnSend_Click;

            LoadRamal();
        }

        void LoadRamal()
        {
            ramal = PABXCommunicationManager.Instance.Ramal;

            cbChamExt.Checked = ramal.dsvextdeext == XmlConsts.XML_SIM;
            cbChamInt.Checked = ramal.dsvextdeint == XmlConsts.XML_SIM;
            cbSigaMe.Checked = ramal.maildvsmp == XmlConsts.XML_SIM;
            etSigaMe.Text = ramal.sigame;
            cbSeNaoAtende.Checked = ramal.maildvnat == XmlConsts.XML_SIM;
            etSeNaoAtende.Text = ramal.desvionaoatende;
            etTempoDesvio.Text = ramal.tpdesvionatd.ToString();
            cbSeOcupado.Checked = ramal.maildvocp == XmlConsts.XML_SIM;
            etSeOcupado.Text = ramal.desvioocupado;
            etEntranteDireta.Text = ramal.desvioentrante;

            // The snapshot is built from the widgets just filled rather than from ramal, so every
            // flag is normalised: any flag that was not XML_SIM is recorded as XML_NAO.
            defaultRamal = new Ramal();
            defaultRamal.dsvextdeext = cbChamExt.Checked ? XmlConsts.XML_SIM : XmlConsts.XML_NAO;
            defaultRamal.dsvextdeint = cbChamInt.Checked ? XmlConsts.XML_SIM : XmlConsts.XML_NAO;
            defaultRamal.maildvsmp = cbSigaMe.Checked ? XmlConsts.XML_SIM : XmlConsts.XML_NAO;
            defaultRamal.sigame = etSigaMe.Text;            
            defaultRamal.maildvnat = cbSeNaoAtende.Checked ? XmlConsts.XML_SIM : XmlConsts.XML_NAO;
            defaultRamal.desvionaoatende = etSeNaoAtende.Text;
            defaultRamal.tpdesvionatd = Convert.ToInt32(etTempoDesvio.Text);
            defaultRamal.maildvocp = cbSeOcupado.Checked ? XmlConsts.XML_SIM : XmlConsts.XML_NAO;
            defaultRamal.desvioocupado = etSeOcupado.Text;
            defaultRamal.desvioentrante = etEntranteDireta.Text;
        }
        /// <summary>
        /// Copies every recorded field back into ramal. It is called only from the send failure
        /// callback, after BtnSend_Click has already overwritten those fields.
        /// </summary>
        void LoadDefaultRamal()
        {
            ramal.dsvextdeext = defaultRamal.dsvextdeext;
            ramal.dsvextdeint = defaultRamal.dsvextdeint;
            ramal.maildvsmp = defaultRamal.maildvsmp;
            ramal.sigame = defaultRamal.sigame;
            ramal.maildvnat = defaultRamal.maildvnat;
            ramal.desvionaoatende = defaultRamal.desvionaoatende;
            ramal.tpdesvionatd = defaultRamal.tpdesvionatd;
            ramal.maildvocp = defaultRamal.maildvocp;
            ramal.desvioocupado = defaultRamal.desvioocupado;
            ramal.desvioentrante = defaultRamal.desvioentrante;
        }

        void BtnSend_Click(object sender, EventArgs e)
        {
            ramal = PABXCommunicationManager.Instance.Ramal;
            int tempoDesvio = 0;
            // TryParse leaves tempoDesvio at 0 for empty or non-numeric text, and the range check
            // below rejects that whenever it applies.
            Int32.TryParse(etTempoDesvio.Text, out tempoDesvio);
            
            // The timeout only matters when no-answer forwarding is checked or has a target. It
            // must be 5 to 80 inclusive, so "5" and "80" pass while "4", "90" or blank text stop
            // the send with a toast.
            if (cbSeNaoAtende.Checked || etSeNaoAtende.Text.Trim().Length > 0)
            {
                if (tempoDesvio < 5 || tempoDesvio > 80)
                {
                    Toast.MakeText(this, "Tempo de desvio inválido", ToastLength.Short).Show();
                    return;
                }
            }

            // Checking a mailbox-forwarding box is refused only when the extension does not
            // already have that option and also lacks acessocorreio. Keeping an option that was
            // already XML_SIM passes this check.
            if (cbSigaMe.Checked && ramal.maildvsmp != XmlConsts.XML_SIM && ramal.acessocorreio != XmlConsts.XML_SIM)
            {
                Toast.MakeText(this, "Sem permissão para definir \"Siga-me\" para correio", ToastLength.Short).Show();
                return;
            }

            if (cbSeOcupado.Checked && ramal.maildvocp != XmlConsts.XML_SIM && ramal.acessocorreio != XmlConsts.XML_SIM)
            {
                Toast.MakeText(this, "Sem permissão para definir desvio \"ocupado\" para correio.", ToastLength.Short).Show();
                return;
            }

            if (cbSeNaoAtende.Checked && ramal.maildvnat != XmlConsts.XML_SIM && ramal.acessocorreio != XmlConsts.XML_SIM)
            {
                Toast.MakeText(this, "Sem permissão para definir desvio \"se não atende\" para correio.", ToastLength.Short).Show();
                return;
            }
            
            // Shown before the fields are written and dismissed inside the callbacks.
            var pd = new ProgressDialog(this);
            pd.SetTitle("");
            pd.SetMessage("Enviando configurações...");
            pd.Show();
            
            ramal.dsvextdeext = cbChamExt.Checked ? XmlConsts.XML_SIM : XmlConsts.XML_NAO;
            ramal.dsvextdeint = cbChamInt.Checked ? XmlConsts.XML_SIM : XmlConsts.XML_NAO;
            ramal.maildvsmp = cbSigaMe.Checked ? XmlConsts.XML_SIM : XmlConsts.XML_NAO;
            ramal.maildvocp = cbSeOcupado.Checked ? XmlConsts.XML_SIM : XmlConsts.XML_NAO;
            ramal.maildvnat = cbSeNaoAtende.Checked ? XmlConsts.XML_SIM : XmlConsts.XML_NAO;
            ramal.desvioocupado = etSeOcupado.Text;
            ramal.desvionaoatende = etSeNaoAtende.Text;
            ramal.desvioentrante = etEntranteDireta.Text;
            // Otherwise the previously stored timeout is kept, so the value typed in the disabled
            // field is not written into ramal.
            if (cbSeNaoAtende.Checked || etSeNaoAtende.Text.Trim().Length > 0)
            {
                ramal.tpdesvionatd = tempoDesvio;
            }
            // An empty follow-me target is sent as a single space. The TrimStart comparisons in
            // the success callback treat that space as empty again.
            ramal.sigame = etSigaMe.Text == "" ? " " : etSigaMe.Text;

            // Two callbacks are passed. The first checks the result and the second restores the
            // recorded values and shows the manager's Message. Both switch to the UI thread with
            // RunOnUiThread before touching widgets or toasts.
            PABXCommunicationManager.Instance.SendProgRamal(() =>
            {
                RunOnUiThread(() =>
                {
                    // Re-reads the manager's Ramal after the send. Each field that does not match
                    // what was sent has its own message, and only the first mismatch in this
                    // else-if chain is reported. Leading whitespace is ignored and null fields are
                    // skipped.
                    Ramal currentRamal = PABXCommunicationManager.Instance.Ramal;
                    if (!cbSigaMe.Checked && currentRamal.sigame != null && currentRamal.sigame.TrimStart() != ramal.sigame.TrimStart())
                    {
                        Toast.MakeText(this, "\"Siga-me\" inválido.", ToastLength.Short).Show();
                    }
                    else if (!cbSeOcupado.Checked && currentRamal.desvioocupado != null && currentRamal.desvioocupado.TrimStart() != ramal.desvioocupado.TrimStart())
                    {
                        Toast.MakeText(this, "Desvio \"ocupado\" inválido.", ToastLength.Short).Show();
                    }
                    else if (currentRamal.desvioentrante != null && currentRamal.desvioentrante.TrimStart() != ramal.desvioentrante.TrimStart())
                    {
                        Toast.MakeText(this, "\"Desvio entrante direta\" não é número interno.", ToastLength.Short).Show();
                    }
                    else if (!cbSeNaoAtende.Checked && currentRamal.desvionaoatende != null && currentRamal.desvionaoatende.TrimStart() != ramal.desvionaoatende.TrimStart())
                    {
                        Toast.MakeText(this, "Desvio \"se não atende\" inválido.", ToastLength.Short).Show();
                    }
                    else if (currentRamal.maildvsmp != null && currentRamal.maildvsmp != ramal.maildvsmp)
                    {
                        Toast.MakeText(this, "Sem permissão para definir \"Siga-me\" para correio", ToastLength.Short).Show();
                    }
                    else if (currentRamal.maildvocp != null && currentRamal.maildvocp != ramal.maildvocp)
                    {
                        Toast.MakeText(this, "Sem permissão para definir desvio \"ocupado\" para correio.", ToastLength.Short).Show();
                    }
                    else if (currentRamal.maildvnat != null && currentRamal.maildvnat != ramal.maildvnat)
                    {
                        Toast.MakeText(this, "Sem permissão para definir desvio \"se não atende\" para correio.", ToastLength.Short).Show();
                    }
                    else
                    {
                        // The screen closes only when no comparison above fired. Otherwise it
                        // stays open with the widgets still holding the user's input.
                        Toast.MakeText(this, "Configurações enviadas com sucesso.", ToastLength.Short).Show();
                        pd.Dismiss();
                        Finish();
                    }       
                    // Runs after every branch, so the dialog is also closed when a mismatch
                    // message was shown.
                    pd.Dismiss();
                });
            }, () =>
            {
                RunOnUiThread(() =>
                {
                    pd.Dismiss();
                    // Puts back the values recorded in LoadRamal, because the failed send left the
                    // edited values in ramal.
                    LoadDefaultRamal();
                    Toast.MakeText(this, PABXCommunicationManager.Instance.Message, ToastLength.Long).Show();
                    Finish();
                });
            });
        }

        /// <summary>
        /// Each row's click toggles its checkbox, so the whole row works as a tap target.
        /// </summary>
        void LlSeOcupado_Click(object sender, EventArgs e)
        {
            cbSeOcupado.Checked = !cbSeOcupado.Checked;
        }

        void LlSeNaoAtende_Click(object sender, EventArgs e)
        {
            cbSeNaoAtende.Checked = !cbSeNaoAtende.Checked;
        }

        void LlSigaMe_Click(object sender, EventArgs e)
        {
            cbSigaMe.Checked = !cbSigaMe.Checked;
        }

        void LlChamInt_Click(object sender, EventArgs e)
        {
            cbChamInt.Checked = !cbChamInt.Checked;
        }

        void LlChamExt_Click(object sender, EventArgs e)
        {
            cbChamExt.Checked = !cbChamExt.Checked;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The up arrow enabled in OnCreate closes the screen without sending anything.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                Finish();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }

    }
}

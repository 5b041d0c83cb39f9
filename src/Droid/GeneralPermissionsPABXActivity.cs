/*
 * Shows the extension settings held in PABXCommunicationManager.Instance.Ramal and sends
 * do-not-disturb, lock and user-name changes to the exchange. LoadRamal fills the views from that
 * Ramal and keeps a snapshot of the three editable values in defaultRamal. The send handler writes
 * the checkbox states into ramal, calls SendProgRamal, then compares the manager's Ramal with what
 * was sent. If the user name still differs, it chains ChangeUserName. On any failure callback
 * LoadDefaultRamal puts the snapshot back, and every path after sending dismisses the progress
 * dialog and closes the screen.
 */
using System;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Widget;
using Tallelio.Shared;
using Android.Views;

namespace Tallelio.Droid
{
    [Activity(Label = "Permissões do ramal - Geral")]
    public class GeneralPermissionsPABXActivity : AppCompatActivity
    {
        private CheckBox cbNaoPerturbe;
        private CheckBox cbCadeadoTotal;
        private CheckBox cbChamadasMultiplas;
        private CheckBox cbDesvios;

        private EditText etRamal;
        private EditText etTypeRamal;
        private EditText etUsernameRamal;

        private LinearLayout llNaoPerturbe;
        private LinearLayout llCadeadoTotal;

        private Button btnSend;

        /// <summary>
        /// Taken from the manager in LoadRamal and edited in place before sending.
        /// </summary>
        private Ramal ramal;
        /// <summary>
        /// Snapshot of naoperturbe, cadeado and nomeusuario as first shown, used only to roll back
        /// after a failed send.
        /// </summary>
        private Ramal defaultRamal;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.GeneralPermissionsPABXActivity);

            Android.Support.V7.Widget.Toolbar toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);

            cbNaoPerturbe = FindViewById<CheckBox>(Resource.Id.cbNotDisturbed);
            cbCadeadoTotal = FindViewById<CheckBox>(Resource.Id.cbTotalPadlock);
            cbDesvios = FindViewById<CheckBox>(Resource.Id.cbDeviations);
            cbChamadasMultiplas = FindViewById<CheckBox>(Resource.Id.cbMultipleCalls);
            etRamal = FindViewById<EditText>(Resource.Id.etRamal);
            etTypeRamal = FindViewById<EditText>(Resource.Id.etTypeRamal);
            etUsernameRamal = FindViewById<EditText>(Resource.Id.etUsernameRamal);
            btnSend = FindViewById<Button>(Resource.Id.btnSend);
            btnSend.Click += BtnSend_Click;

            LoadRamal();
        }

        private void LoadRamal()
        {
            ramal = PABXCommunicationManager.Instance.Ramal;
            etRamal.Text = ramal.nomeramal;
            etTypeRamal.Text = ramal.tiporamal;
            etUsernameRamal.Text = ramal.nomeusuario;
            // Flags are strings; a box is checked only when the flag equals XmlConsts.XML_SIM, so
            // null or any other value shows unchecked.
            cbNaoPerturbe.Checked = ramal.naoperturbe == XmlConsts.XML_SIM;
            cbCadeadoTotal.Checked = ramal.cadeado == XmlConsts.XML_SIM;
            // Checked if any of the three maildv flags is XML_SIM. This box and
            // cbChamadasMultiplas are only filled here; the send handler reads neither.
            cbDesvios.Checked = ramal.maildvnat == XmlConsts.XML_SIM || ramal.maildvocp == XmlConsts.XML_SIM || ramal.maildvsmp == XmlConsts.XML_SIM;
            cbChamadasMultiplas.Checked = ramal.habmultcham == XmlConsts.XML_SIM;

            llNaoPerturbe = FindViewById<LinearLayout>(Resource.Id.linearLayoutNotDisturbed);
            llNaoPerturbe.Click += LlNaoPerturbe_Click;
            llCadeadoTotal = FindViewById<LinearLayout>(Resource.Id.linearLayoutTotalPadlock);
            // The lock row is wired to toggle the box only when progcadeado is XML_SIM; otherwise
            // the box is disabled and the row has no handler, so the lock value can't be changed.
            if (ramal.progcadeado == XmlConsts.XML_SIM)
            {
                cbCadeadoTotal.Enabled = true;
                llCadeadoTotal.Click += LlCadeadoTotal_Click;
            }
            else
                cbCadeadoTotal.Enabled = false;

            // Built from the views after they are filled, so flags come out as XML_SIM or XML_NAO.
            // A null naoperturbe, for example, is stored as XML_NAO.
            defaultRamal = new Ramal();
            defaultRamal.naoperturbe = cbNaoPerturbe.Checked ? XmlConsts.XML_SIM : XmlConsts.XML_NAO;
            defaultRamal.cadeado = cbCadeadoTotal.Checked ? XmlConsts.XML_SIM : XmlConsts.XML_NAO;
            defaultRamal.nomeusuario = etUsernameRamal.Text;
        }

        /// <summary>
        /// Restores only the three snapshot fields; every other field of ramal keeps its current
        /// value.
        /// </summary>
        private void LoadDefaultRamal()
        {
            ramal.cadeado = defaultRamal.cadeado;
            ramal.naoperturbe = defaultRamal.naoperturbe;
            ramal.nomeusuario = defaultRamal.nomeusuario;
        }

        private void BtnSend_Click(object sender, EventArgs e)
        {
            // An invalid name only shows a toast; nothing is sent and nothing changes.
            if (UsernameValidator.ValidateUsername(etUsernameRamal.Text))
            {
                ProgressDialog pd = new ProgressDialog(this);
                pd.SetTitle("");
                pd.SetMessage("Enviando configurações...");
                pd.Show();
                // The user name is not written here; it goes through ChangeUserName after the
                // reply.
                ramal.naoperturbe = cbNaoPerturbe.Checked ? XmlConsts.XML_SIM : XmlConsts.XML_NAO;
                ramal.cadeado = cbCadeadoTotal.Checked ? XmlConsts.XML_SIM : XmlConsts.XML_NAO;
                // First callback is success, second is failure. Each wraps its work in
                // RunOnUiThread because toasts, the dialog and Finish need the UI thread.
                PABXCommunicationManager.Instance.SendProgRamal(() =>
                {
                    RunOnUiThread(() =>
                    {
                        Ramal r = PABXCommunicationManager.Instance.Ramal;

                        // Checks lock, then do-not-disturb, then user name, and shows only the
                        // first mismatch. A null field in r counts as no mismatch. For example, if
                        // r.cadeado is XML_NAO after XML_SIM was sent, only the lock toast
                        // appears, even if naoperturbe also differs.
                        if (r.cadeado != null && r.cadeado != ramal.cadeado)
                            Toast.MakeText(this, "Não foi possível alterar \"Cadeado total\".", ToastLength.Short).Show();
                        else if (r.naoperturbe != null && r.naoperturbe != ramal.naoperturbe)
                            Toast.MakeText(this, "Não foi possível alterar \"Não perturbe\".", ToastLength.Short).Show();
                        else if (r.nomeusuario != null && r.nomeusuario != ramal.nomeusuario)
                            Toast.MakeText(this, "Não foi possível alterar \"Nome do usuário\".", ToastLength.Short).Show();
                        else
                            Toast.MakeText(this, "Configurações enviadas com sucesso", ToastLength.Short).Show();

                        // Runs after the toast above, so a success toast can be followed by the
                        // result of the name change. The change is sent only when r has a non-null
                        // name that differs from the field.
                        if (r.nomeusuario != null && r.nomeusuario != etUsernameRamal.Text)
                        {
                            PABXCommunicationManager.Instance.ChangeUserName(
                                () => RunOnUiThread(() =>
                                {
                                    pd.Dismiss();
                                    Toast.MakeText(this, PABXCommunicationManager.Instance.Message, ToastLength.Long).Show();
                                    Finish();
                                }),
                                () => RunOnUiThread(() =>
                                {
                                    pd.Dismiss();
                                    LoadDefaultRamal();
                                    Toast.MakeText(this, PABXCommunicationManager.Instance.Message, ToastLength.Long).Show();
                                    Finish();
                                }),
                                etUsernameRamal.Text
                                );
                        }
                        else
                        {
                            // No name change is needed, so close right away.
                            pd.Dismiss();
                            Finish();
                        }

                    });
                },
                    () => RunOnUiThread(() =>
                    {
                        // SendProgRamal failed: roll back and show the manager's Message.
                        pd.Dismiss();
                        LoadDefaultRamal();
                        Toast.MakeText(this, PABXCommunicationManager.Instance.Message, ToastLength.Short).Show();
                        Finish();
                    })

                    );
            }
            else
                Toast.MakeText(this, "Nome de usuário inválido", ToastLength.Short).Show();

        }

        private void LlCadeadoTotal_Click(object sender, EventArgs e)
        {
            cbCadeadoTotal.Checked = !cbCadeadoTotal.Checked;
        }

        private void LlNaoPerturbe_Click(object sender, EventArgs e)
        {
            cbNaoPerturbe.Checked = !cbNaoPerturbe.Checked;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The toolbar's up arrow, enabled in OnCreate, just closes the screen.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                Finish();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }
    }
}

/*
 * Edits the PABX connection settings held by PABXCommunicationManager. The address, optional NAT
 * address and port, main port, extension number and password are loaded into fields. The toolbar
 * save action validates them, writes them back through SaveSettings and closes the screen only
 * when that succeeds. A separate button requests the extension's provisioned commands and stores
 * selected response entries, plus the extension's flash value, in the default shared preferences.
 * The eye icon keeps a show-password flag and tints itself to match.
 */
using System;
using Android.App;
using Android.OS;
using Android.Widget;
using Android.Support.V7.App;
using Tallelio.Shared;
using Android.Support.V7.Widget;
using Android.Graphics;
using Android.Views;
using Android.Preferences;

namespace Tallelio.Droid
{
    /// <summary>
    /// StateAlwaysHidden keeps the soft keyboard closed when the screen gains focus, even though an
    /// EditText takes focus.
    /// </summary>
    [Activity(Label = "Configurações", WindowSoftInputMode = SoftInput.StateAlwaysHidden)]
    public class SettingsPABXActivity : AppCompatActivity
    {
        EditText etIp, etPorta, etIpNat, etPortaNat, etRamal, etPass;
        ImageView ivSeePass;
        bool showPass;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.pabx_settings);

            Android.Support.V7.Widget.Toolbar toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);

            SupportActionBar.SetDisplayHomeAsUpEnabled(true);

            etIp = FindViewById<EditText>(Resource.Id.EtIp);
            etIp.Text = PABXCommunicationManager.Instance.IpAddress;

            etIpNat = FindViewById<EditText>(Resource.Id.EtIpNat);
            etIpNat.Text = PABXCommunicationManager.Instance.IpAddressNAT;

            etPorta = FindViewById<EditText>(Resource.Id.EtPorta);
            // Ports are ints in the manager and are shown here as text; Save parses them back with
            // int.Parse.
            etPorta.Text = PABXCommunicationManager.Instance.Port.ToString();

            etPortaNat = FindViewById<EditText>(Resource.Id.EtPortaNat);
            etPortaNat.Text = PABXCommunicationManager.Instance.PortNAT.ToString();

            etRamal = FindViewById<EditText>(Resource.Id.EtRamal);
            etRamal.Text = PABXCommunicationManager.Instance.RamalNumber;

            etPass = FindViewById<EditText>(Resource.Id.EtPass);
            etPass.Text = PABXCommunicationManager.Instance.Password;

            ivSeePass = FindViewById<ImageView>(Resource.Id.IvSeePassword);
            ivSeePass.Click += IvSeePass_Click;
            ivSeePass.SetColorFilter(Color.Gray);

            // Each cursor is placed after the loaded text, so typing appends instead of inserting
            // at the start.
            etIp.SetSelection(etIp.Text.Length);
            etIpNat.SetSelection(etIpNat.Text.Length);
            etPorta.SetSelection(etPorta.Text.Length);
            etPortaNat.SetSelection(etPortaNat.Text.Length);
            etRamal.SetSelection(etRamal.Text.Length);
            etPass.SetSelection(etPass.Text.Length);

            FindViewById<Button>(Resource.Id.BtnProvision).Click += (object sender, EventArgs e) => {
                // The callback receives a response keyed by string codes. Its body runs outside
                // RunOnUiThread; only the toast is posted to the UI thread.
                PABXCommunicationManager.Instance.GetProvisionsRamal((response) => {
                    Console.WriteLine("Provisionado com Sucesso");
                    RunOnUiThread(() =>
                    {
                        Toast.MakeText(this, "Provisionamento efetuado com sucesso", ToastLength.Long).Show();
                    });

                    // Only the keys that are put get changed. A code missing from the response
                    // leaves any value stored by an earlier provisioning in place.
                    var settings = PreferenceManager.GetDefaultSharedPreferences(this).Edit();

                    if (response.ContainsKey("39"))
                    {
                        settings.PutString("rentationCommand", response["39"]);
                    }

                    if (response.ContainsKey("93"))
                    {
                        settings.PutString("captureRentationCommand", response["93"]);
                    }

                    if (response.ContainsKey("16"))
                    {
                        settings.PutString("voiceMailCommand", response["16"]);
                    }

                    if (response.ContainsKey("13"))
                    {
                        settings.PutString("conferenceCommand", response["13"]);
                    }

                    // The flash command comes from the manager's current Ramal, not from the
                    // response, and is skipped when null.
                    if (PABXCommunicationManager.Instance.Ramal.flash != null)
                    {
                        settings.PutString("flashCommand", PABXCommunicationManager.Instance.Ramal.flash);
                    }

                    // Commit writes the batch synchronously on the callback's thread.
                    settings.Commit();
                }, () =>
                {
                    RunOnUiThread(() =>
                    {
                        Toast.MakeText(this, "Falha ao provisionar comandos", ToastLength.Long).Show();
                    });
                });
            };
        }

        /// <summary>
        /// Flips showPass and tints the icon black when it is set, gray otherwise.
        /// </summary>
        void IvSeePass_Click(object sender, EventArgs e)
        {
            showPass = !showPass;
            ivSeePass.SetColorFilter(showPass ? Color.Black : Color.Gray);
        }

        /// <summary>
        /// Validates in a fixed order (host, port, password, extension), toasts only the first
        /// failure and returns false. The NAT pair is optional. With an empty NAT host, the NAT
        /// port field is ignored and the manager's current PortNAT is saved again. With a NAT host,
        /// both it and the NAT port must pass. For example, if ValidatePort rejects the main port,
        /// only "Porta inválida" is shown and nothing is saved, whatever the later fields hold.
        /// </summary>
        bool Save()
        {
            if (PABXSettingsValidator.IsValidHostname(etIp.Text))
            {
                if (PABXSettingsValidator.ValidatePort(etPorta.Text))
                {
                    if (PABXSettingsValidator.ValidatePassword(etPass.Text))
                    {
                        if (PABXSettingsValidator.ValidateRamal(etRamal.Text))
                        {
                            if (!string.IsNullOrEmpty(etIpNat.Text))
                            {
                                if (PABXSettingsValidator.IsValidHostname(etIpNat.Text))
                                {
                                    if (PABXSettingsValidator.ValidatePort(etPortaNat.Text))
                                    {
                                        PABXCommunicationManager.Instance.SaveSettings(etIp.Text, etIpNat.Text, int.Parse(etPorta.Text), int.Parse(etPortaNat.Text), etRamal.Text, etPass.Text);
                                        Toast.MakeText(this, "Configurações salvas com sucesso", ToastLength.Long).Show();
                                        return true;
                                    }
                                    else
		                                Toast.MakeText(this, "Porta NAT inválida", ToastLength.Long).Show();
                                }
                                else
	                                Toast.MakeText(this, "Ip / Host NAT inválido", ToastLength.Long).Show();
                            }
                            else
                            {
                                // The empty NAT host text is still passed along as the NAT
                                // address.
                                PABXCommunicationManager.Instance.SaveSettings(etIp.Text, etIpNat.Text, int.Parse(etPorta.Text), PABXCommunicationManager.Instance.PortNAT, etRamal.Text, etPass.Text);
                                Toast.MakeText(this, "Configurações salvas com sucesso", ToastLength.Long).Show();
                                return true;
                            }
                        }
                        else
	                        Toast.MakeText(this, "Número do ramal inválido", ToastLength.Long).Show();
                    }
                    else
	                    Toast.MakeText(this, "Senha inválida", ToastLength.Long).Show();
                }
                else
	                Toast.MakeText(this, "Porta inválida", ToastLength.Long).Show();
            }
            else
	            Toast.MakeText(this, "Ip / Host inválido", ToastLength.Long).Show();

            return false;
        }

        public override bool OnOptionsItemSelected(Android.Views.IMenuItem item)
        {
            switch (item.ItemId)
	        {
                case Android.Resource.Id.Home:
                    Finish();
                    return true;
                // Save reports its own errors by toast. On false the screen stays open so the
                // fields can be corrected, and the item still counts as handled.
                case Resource.Id.action_save:
                    if (Save())
                    {
                        Finish();
                    }
                    return true;
                default:
                    return base.OnOptionsItemSelected(item);
	        }
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // Inflates the menu that supplies action_save.
            MenuInflater.Inflate(Resource.Menu.menu_pabx_settings, menu);
            return base.OnCreateOptionsMenu(menu);
        }
    }
}

/*
 * Displays the extension's voicemail settings. Two checkboxes reflect whether the mail-by-email
 * and mailbox-access flags equal XmlConsts.XML_SIM. Two labels show the heard and new message
 * counts, and a disabled field shows the email. Values first come from the manager's cached Ramal;
 * then GetCategoryRamal is requested. Its first callback re-reads Ramal and refreshes only the two
 * counts, and its second callback toasts the manager's Message and closes the screen.
 */
using System;
using Android.App;
using Android.OS;
using Android.Widget;
using Android.Support.V7.App;
using Tallelio.Shared;
using Android.Support.V7.Widget;
using Android.Views;

namespace Tallelio.Droid
{
	[Activity(Label = "Permissões do ramal - Correio")]
    public class MailPermissionsPABXActivity : AppCompatActivity
    {
        CheckBox cbPermiteDesviosCorreio, cbPermiteCorreioVoz;
        TextView tvMsgOuvidas, tvMsgNovas;
        EditText etEmailVoz;
        Ramal ramal;

        protected override void OnCreate(Bundle savedInstanceState)
        {
			base.OnCreate(savedInstanceState);

			// SetStatusBarColor exists only from API 21 (Lollipop), so the status bar is tinted
			// only on those versions.
			if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
			{
				Window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);
				Window.SetStatusBarColor(Resources.GetColor(Resource.Color.colorPrimaryDark));
			}

            SetContentView(Resource.Layout.pabx_mail_permissions);

            Android.Support.V7.Widget.Toolbar toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
			SetSupportActionBar(toolbar);

			SupportActionBar.SetDisplayHomeAsUpEnabled(true);

			ramal = PABXCommunicationManager.Instance.Ramal;

            cbPermiteCorreioVoz = FindViewById<CheckBox>(Resource.Id.CheckBoxPermiteCorreioVoz);
			cbPermiteDesviosCorreio = FindViewById<CheckBox>(Resource.Id.CheckBoxPermiteDesvios);

            tvMsgOuvidas = FindViewById<TextView>(Resource.Id.tvMsgOuvidas);
            tvMsgNovas = FindViewById<TextView>(Resource.Id.tvMsgNovas);
			etEmailVoz = FindViewById<EditText>(Resource.Id.EtEmailVoz);

			cbPermiteCorreioVoz.Checked = ramal.correioporemail == XmlConsts.XML_SIM;
			cbPermiteDesviosCorreio.Checked = ramal.acessocorreio == XmlConsts.XML_SIM;

            tvMsgOuvidas.Text = ramal.mensagensouvidas.ToString();
            tvMsgNovas.Text = ramal.mensagensnovas.ToString();

			etEmailVoz.Text = ramal.email;

			// A null or blank email is shown as a single space instead of empty text.
			if (string.IsNullOrWhiteSpace(ramal.email))
			{
				etEmailVoz.Text = " ";
			}

			// The field is display only; nothing in this activity reads it back.
			etEmailVoz.Enabled = false;

			PABXCommunicationManager.Instance.GetCategoryRamal(() => {
                RunOnUiThread(()=>{
					// Exceptions while refreshing are only logged, leaving the earlier counts on
					// screen. One example is a NullReferenceException when the re-read Ramal is
					// null.
					try
					{
						ramal = PABXCommunicationManager.Instance.Ramal;
						tvMsgOuvidas.Text = ramal.mensagensouvidas.ToString();
						tvMsgNovas.Text = ramal.mensagensnovas.ToString();
					}
					catch (Exception erro)
					{
						Console.WriteLine("Error: " + erro.Message);
					}
				});
			}, () => {
				RunOnUiThread(() =>
				{
					Toast.MakeText(this, PABXCommunicationManager.Instance.Message, ToastLength.Long).Show();

					Finish();
				});
			});            
        }

        public override bool OnOptionsItemSelected(Android.Views.IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                Finish();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }
    }
}

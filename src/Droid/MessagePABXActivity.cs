/*
 * Sends a text through the PABX manager, either as an SMS or as an internal message, chosen by two
 * radio buttons. Each radio button swaps the length filters on the message and destination fields
 * to its service's limits and trims any text already over them. The send button then calls SendSMS
 * or SendTIMessage behind a progress dialog. On open, GetCategoryRamal is requested: its first
 * callback only logs, and its second toasts the manager's Message and closes the screen.
 */
using System;
using Android.App;
using Android.OS;
using Android.Widget;
using Android.Support.V7.App;
using Tallelio.Shared;
using Android.Support.V7.Widget;
using Android.Content;
using Android.Text;
using Android.Views;

namespace Tallelio.Droid
{
    [Activity(Label = "Mensagem")]
    public class MessagePABXActivity : AppCompatActivity
    {
		RadioButton rbTI;
		RadioButton rbSMS;
		EditText etMsg;
		EditText etDest;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			
			base.OnCreate(savedInstanceState);

            if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
            {
                Window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);
                Window.SetStatusBarColor(Resources.GetColor(Resource.Color.colorPrimaryDark));
            }

			SetContentView(Resource.Layout.pabx_send_message);

			Android.Support.V7.Widget.Toolbar toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
			SetSupportActionBar(toolbar);

			SupportActionBar.SetDisplayHomeAsUpEnabled(true);

			rbTI = FindViewById<RadioButton>(Resource.Id.RbTI);
			rbTI.Click += RbTI_Click;

			rbSMS = FindViewById<RadioButton>(Resource.Id.RbSMS);
			rbSMS.Click += RbSMS_Click;

			etDest = FindViewById<EditText>(Resource.Id.EtDestino);
			etMsg = FindViewById<EditText>(Resource.Id.EtMensagem);

			// The filters start with the TIMsgService limits, the same ones RbTI_Click applies.
			etMsg.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(TIMsgService.TAM_MAX_MSG_TEXTO) });
			etDest.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(TIMsgService.TAM_MAX_DESTINO_MSG) });

			FindViewById<Button>(Resource.Id.BtnSend).Click += BtnSend_Click;

			PABXCommunicationManager.Instance.GetCategoryRamal(() => {
				Console.WriteLine("Connected ICTI");
			}, () => {
				RunOnUiThread(() =>
				{
					Toast.MakeText(this, PABXCommunicationManager.Instance.Message, ToastLength.Long).Show();

					Finish();
				});
			});
		}

		/// <summary>
		/// Applies the SMS limits. A newly set length filter only checks later edits, so text
		/// already longer than the cap is cut here. With a cap of L, a message of L+5 characters
		/// keeps its first L.
		/// </summary>
		void RbSMS_Click(object sender, EventArgs e)
		{
			etMsg.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(SMSService.TAM_MAX_SMS) });
			etDest.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(SMSService.TAM_MAX_DESTINO_SMS) });

			if (etMsg.Text.Length > SMSService.TAM_MAX_SMS)
			{
				etMsg.Text = etMsg.Text.Substring(0, SMSService.TAM_MAX_SMS);
			}

			if (etDest.Text.Length > SMSService.TAM_MAX_DESTINO_SMS)
			{
				etDest.Text = etDest.Text.Substring(0, SMSService.TAM_MAX_DESTINO_SMS);
			}

			// Replacing Text moves the cursor to the start, so it is put back at the end of each
			// field.
			etMsg.SetSelection(etMsg.Text.Length);
			etDest.SetSelection(etDest.Text.Length);
		}

		/// <summary>
		/// Mirror of RbSMS_Click that applies the TIMsgService limits to the message and
		/// destination fields, trimming longer text the same way.
		/// </summary>
		void RbTI_Click(object sender, EventArgs e)
		{
			etMsg.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(TIMsgService.TAM_MAX_MSG_TEXTO) });
			etDest.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(TIMsgService.TAM_MAX_DESTINO_MSG) });

			if (etMsg.Text.Length > TIMsgService.TAM_MAX_MSG_TEXTO)
			{
				etMsg.Text = etMsg.Text.Substring(0, TIMsgService.TAM_MAX_MSG_TEXTO);
			}

			if (etDest.Text.Length > TIMsgService.TAM_MAX_DESTINO_MSG)
			{
				etDest.Text = etDest.Text.Substring(0, TIMsgService.TAM_MAX_DESTINO_MSG);
			}

			etMsg.SetSelection(etMsg.Text.Length);
			etDest.SetSelection(etDest.Text.Length);
		}

		/// <summary>
		/// Sends by whichever radio button is checked; if neither is checked, the click does
		/// nothing. Both callbacks of either send dismiss the dialog and toast the manager's
		/// Message, and the screen stays open in every case.
		/// </summary>
		void BtnSend_Click(object sender, EventArgs e)
		{
			if (rbSMS.Checked)
			{
				ProgressDialog pd = new ProgressDialog(this);
				pd.SetTitle("");
				pd.SetMessage("Enviando SMS...");
				pd.Show();

				PABXCommunicationManager.Instance.SendSMS(()=>{
					RunOnUiThread(()=>{
						pd.Dismiss();
						Toast.MakeText(this, PABXCommunicationManager.Instance.Message, ToastLength.Long).Show();
					});
				}, ()=>{
					RunOnUiThread(()=>{
						pd.Dismiss();
						Toast.MakeText(this, PABXCommunicationManager.Instance.Message, ToastLength.Long).Show();
					});
				}, etMsg.Text, etDest.Text);
			}
			else if(rbTI.Checked){
				ProgressDialog pd = new ProgressDialog(this);
				pd.SetTitle("");
				pd.SetMessage("Enviando mensagem interna...");
				pd.Show();

				PABXCommunicationManager.Instance.SendTIMessage(()=>{
					RunOnUiThread(()=>{
						pd.Dismiss();
						Toast.MakeText(this, PABXCommunicationManager.Instance.Message, ToastLength.Long).Show();
					});
				}, ()=>{
					RunOnUiThread(()=>{
						pd.Dismiss();
						Toast.MakeText(this, PABXCommunicationManager.Instance.Message, ToastLength.Long).Show();
					});
				}, etMsg.Text, etDest.Text);
			}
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

/*
 * Lets the user place a call through the PABX. The screen shows the extension held by
 * PABXCommunicationManager as the paying extension and pre-fills it as the source. The dial button
 * then passes the source and destination text to the manager's Dial. A progress dialog stays up
 * while dialing; both callbacks dismiss it and toast the manager's shared Message, and only the
 * second one also closes the activity.
 */
using System;
using Android.App;
using Android.OS;
using Android.Widget;
using Android.Support.V7.App;
using Tallelio.Shared;
using Android.Support.V7.Widget;
using Android.Text;

namespace Tallelio.Droid
{
    [Activity(Label = "Discador")]
    public class DialerPABXActivity : AppCompatActivity
	{
		EditText etSource, etDest;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SetContentView(Resource.Layout.pabx_dialer);

			Android.Support.V7.Widget.Toolbar toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
			SetSupportActionBar(toolbar);

			SupportActionBar.SetDisplayHomeAsUpEnabled(true);
			SupportActionBar.Title = Resources.GetString(Resource.String.action_discador);

			// The extension is read once here, so the label and source field are not refreshed if
			// the manager's Ramal changes later.
			Ramal ramal = PABXCommunicationManager.Instance.Ramal;

			FindViewById<TextView>(Resource.Id.RamalPagamentoLbl).Text = string.Format("Ramal que paga a ligação: {0}", ramal.nomeramal);

			etDest = FindViewById<EditText>(Resource.Id.EtDestino);
			etSource = FindViewById<EditText>(Resource.Id.EtOrigem);
			etSource.Text = ramal.nomeramal;

			// Both fields are capped at DialingService.TAM_MAX_NOME_EXTERNO characters as the user
			// types.
			etDest.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(DialingService.TAM_MAX_NOME_EXTERNO) });
			etSource.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(DialingService.TAM_MAX_NOME_EXTERNO) });

			FindViewById<Button>(Resource.Id.BtDial).Click += BtDial_Click;
		}

		void BtDial_Click(object sender, EventArgs e)
		{
			ProgressDialog pd = new ProgressDialog(this);
			pd.SetTitle("");
			pd.SetMessage("Realizando discagem...");
			pd.Show();

			PABXCommunicationManager.Instance.Dial(()=>{
				// Posted with RunOnUiThread so the dialog and toast are touched on the UI thread,
				// whatever thread runs the callback.
				RunOnUiThread(()=>{
					pd.Dismiss();
					Toast.MakeText(this, PABXCommunicationManager.Instance.Message, ToastLength.Long).Show();
				});
			}, ()=>{
				RunOnUiThread(()=>{
					pd.Dismiss();
					Toast.MakeText(this, PABXCommunicationManager.Instance.Message, ToastLength.Long).Show();

					Finish();
				});
			}, etSource.Text, etDest.Text);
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

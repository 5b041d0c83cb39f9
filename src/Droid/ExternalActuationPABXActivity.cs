/*
 * Triggers one of twelve external outputs on the PABX. A spinner lists eight "Porteiro" entries
 * followed by four "Atuação" entries. The button maps the chosen position to a type name and a
 * 1-based number and passes them to ExternalActuation. A progress bar shows while the request
 * runs, and the same completion action hides it and toasts the manager's Message for either
 * callback.
 */
using System;
using System.Linq;
using Android.App;
using Android.OS;
using Android.Widget;
using Android.Support.V7.App;
using Tallelio.Shared;
using Android.Support.V7.Widget;

namespace Tallelio.Droid
{
    [Activity(Label = "Acionamento externo")]
    public class ExternalActuationPABXActivity : AppCompatActivity
    {
        ProgressBar pb;
        Spinner spAcionamento;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.pabx_external_actuation);

            Android.Support.V7.Widget.Toolbar toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);

            SupportActionBar.SetDisplayHomeAsUpEnabled(true);

            pb = FindViewById<ProgressBar>(Resource.Id.PbCommand);

            spAcionamento = FindViewById<Spinner>(Resource.Id.SpAcionamento);
            // Spinner positions 0–7 hold "Porteiro 1".."Porteiro 8" and positions 8–11 hold
            // "Atuação 1".."Atuação 4"; BtAcionar_Click depends on this order.
            spAcionamento.Adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerItem,
                Enumerable.Range(1, 8).Select(n => "Porteiro " + n).Concat(Enumerable.Range(1, 4).Select(n => "Atuação " + n)).ToArray());

            FindViewById<Button>(Resource.Id.BtAcionar).Click += BtAcionar_Click;
        }

        void BtAcionar_Click(object sender, EventArgs e)
        {
            int pos = spAcionamento.SelectedItemPosition;
            pb.Visibility = Android.Views.ViewStates.Visible;

            // One action serves both callbacks, so both outcomes end the same way apart from the
            // Message text.
            Action done = () =>
            {
                RunOnUiThread(() =>
                {
                    pb.Visibility = Android.Views.ViewStates.Gone;
                    Toast.MakeText(this, PABXCommunicationManager.Instance.Message, ToastLength.Long).Show();
                });
            };
            // Position to arguments: 3 gives ("Porteiro", 3 + 1 = 4) and 9 gives ("Atuação", 9 - 7
            // = 2), matching the spinner labels.
            PABXCommunicationManager.Instance.ExternalActuation(done, done, pos < 8 ? "Porteiro" : "Atuação", pos < 8 ? pos + 1 : pos - 7);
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

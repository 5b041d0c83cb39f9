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

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.pabx_external_actuation);

            Android.Support.V7.Widget.Toolbar toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);

            SupportActionBar.SetDisplayHomeAsUpEnabled(true);

            pb = FindViewById<ProgressBar>(Resource.Id.PbCommand);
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

using System.Collections.Generic;
using Android.App;
using Android.OS;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using Tallelio.Shared;

namespace Tallelio.Droid
{
    [Activity(Label = "Codecs")]
    public class VideoCodecsActivity : AppCompatActivity
    {

        List<VideoCodecItem> items;
        DraggableListView CodecsListView;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.CodecsLayout);

            var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);

            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.Title = "Codecs de Vídeo";

            CodecsListView = FindViewById<DraggableListView>(Resource.Id.draglistview);
            CodecsListView.ItemClick += ListClicked;
            CodecsListView.ChoiceMode = ChoiceMode.Multiple;

            items = VideoCodecsManager.Instance.Items;

            CodecsListView.Adapter = new DraggableListAdapter(this, items);

            for (int i = 0; i < items.Count; i++)
            {
                CodecsListView.SetItemChecked(i, items[i].Enabled);
            }
        }

        void ListClicked(object sender, AdapterView.ItemClickEventArgs e)
        {
            var item = items[e.Position];

            item.Enabled = !item.Enabled;
        }
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    VideoCodecsManager.Instance.ClearBuffer();
                    this.Finish();
                    return (true);
                case Resource.Id.action_save:
                    VideoCodecsManager.Instance.Commit();
                    VideoCodecsManager.Instance.InitCodecs();
                    this.Finish();
                    return (true);
            }

            return base.OnOptionsItemSelected(item);
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.action_menu, menu);

            return base.OnCreateOptionsMenu(menu);
        }
    }
}

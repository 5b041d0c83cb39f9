/*
 * Shows the audio codec list in a draggable list where several rows can be checked at once, and
 * each tap flips the Enabled flag of the tapped item. The items come from
 * AudioCodecsManager.Instance. The save action calls Commit and then InitCodecs before closing.
 * The up button calls ClearBuffer and closes without committing.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Util;
using Android.Views;
using Android.Widget;
using Tallelio.Shared;
using Object = Java.Lang.Object;
using Uri = Android.Net.Uri;

namespace Tallelio.Droid
{
    [Activity(Label = "Codecs")]
    public class AudioCodecsActivity : AppCompatActivity
    {

        /// <summary>
        /// Holds whatever AudioCodecsManager.Instance.Items returned; ListClicked toggles Enabled
        /// on these item objects.
        /// </summary>
        List<AudioCodecItem> items;
        DraggableListView CodecsListView;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.CodecsLayout);

            var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);

            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.Title = "Codecs de Audio";

            CodecsListView = FindViewById<DraggableListView>(Resource.Id.draglistview);
            CodecsListView.ItemClick += ListClicked;
            CodecsListView.ChoiceMode = ChoiceMode.Multiple;

            items = AudioCodecsManager.Instance.Items;

            CodecsListView.Adapter = new DraggableListAdapter(this, items);

            // Runs after the adapter is attached and sets each row's check mark from its item's
            // Enabled flag. In Multiple choice mode the list then flips the check on each click,
            // alongside ListClicked.
            for (int i = 0; i < items.Count; i++)
            {
                CodecsListView.SetItemChecked(i, items[i].Enabled);
            }


        }

        /// <summary>
        /// e.Position is used directly as an index into items, so the tapped row and the toggled
        /// item line up only while the list shows items in that order.
        /// </summary>
        void ListClicked(object sender, AdapterView.ItemClickEventArgs e)
        {
            var item = items[e.Position];

            item.Enabled = !item.Enabled;
        }
         public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                // Up navigation calls ClearBuffer on the manager and closes without calling
                // Commit.
                case Android.Resource.Id.Home:
                    AudioCodecsManager.Instance.ClearBuffer();
                    this.Finish();
                    return (true);
                // Commit runs first, then InitCodecs, then the activity closes.
                case Resource.Id.action_save:
                    AudioCodecsManager.Instance.Commit();
                    AudioCodecsManager.Instance.InitCodecs();
                    this.Finish();
                    return (true);
            }

            return base.OnOptionsItemSelected(item);
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // action_menu supplies the action_save item handled in OnOptionsItemSelected.
            MenuInflater.Inflate(Resource.Menu.action_menu, menu);

            return base.OnCreateOptionsMenu(menu);
        }
    }
}

/*
 * Rows of a codec list (audio or video items of the codec managers) for DraggableListView.
 * SwapItems reorders the given list itself, so the manager's order changes with it.
 */
using System.Collections;
using Android.Content;
using Android.Views;
using Android.Widget;
using Tallelio.Shared;

namespace Tallelio.Droid
{
    public class DraggableListAdapter : BaseAdapter, IDraggableListAdapter
    {
        Context context;
        IList items;
        int mobileCellPosition = -1;

        public DraggableListAdapter(Context context, IList items)
        {
            this.context = context;
            this.items = items;
        }

        /// <summary>
        /// The row being dragged, shown faded; -1 when none is.
        /// </summary>
        public int mMobileCellPosition
        {
            get { return mobileCellPosition; }
            set
            {
                mobileCellPosition = value;
                NotifyDataSetChanged();
            }
        }

        public void SwapItems(int from, int to)
        {
            object item = items[from];
            items[from] = items[to];
            items[to] = item;
            mMobileCellPosition = to;
        }

        public override int Count => items.Count;

        public override Java.Lang.Object GetItem(int position)
        {
            return null;
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = (CheckedTextView)(convertView ?? LayoutInflater.From(context).Inflate(Resource.Layout.codec_list_item, parent, false));

            AudioCodecItem audio = items[position] as AudioCodecItem;
            string name = audio != null ? audio.CodecType.ToString() : ((VideoCodecItem)items[position]).CodecType.ToString();
            // AUDIOCODEC_G729 is shown as G729, VIDEOCODEC_VP8 as VP8.
            view.Text = name.Substring(name.IndexOf('_') + 1);
            view.Alpha = position == mobileCellPosition ? 0.5f : 1f;

            return view;
        }
    }
}

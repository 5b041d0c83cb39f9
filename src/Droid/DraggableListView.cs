/*
 * The codec list: a long press picks a row up, moving the finger over another row swaps the two
 * (items through the IDraggableListAdapter, checks here) and lifting it drops the row.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Tallelio.Droid
{
    public class DraggableListView : ListView
    {
        bool mCellIsMobile;

        public DraggableListView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            ItemLongClick += (s, e) =>
            {
                mCellIsMobile = true;
                ((IDraggableListAdapter)Adapter).mMobileCellPosition = e.Position;
            };

            // Touches go on to the list (clicks, long presses) unless a row is being dragged.
            Touch += (s, e) =>
            {
                e.Handled = mCellIsMobile;
                if (!mCellIsMobile)
                {
                    return;
                }

                var adapter = (IDraggableListAdapter)Adapter;
                if (e.Event.Action == MotionEventActions.Move)
                {
                    int position = PointToPosition((int)e.Event.GetX(), (int)e.Event.GetY());
                    if (position != InvalidPosition && position != adapter.mMobileCellPosition)
                    {
                        bool mobileChecked = IsItemChecked(adapter.mMobileCellPosition);
                        SetItemChecked(adapter.mMobileCellPosition, IsItemChecked(position));
                        SetItemChecked(position, mobileChecked);
                        adapter.SwapItems(adapter.mMobileCellPosition, position);
                    }
                }
                else if (e.Event.Action == MotionEventActions.Up || e.Event.Action == MotionEventActions.Cancel)
                {
                    mCellIsMobile = false;
                    adapter.mMobileCellPosition = InvalidPosition;
                }
            };
        }
    }
}

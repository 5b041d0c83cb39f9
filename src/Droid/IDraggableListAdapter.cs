/*
 * Contract for an adapter whose items can be reordered by swapping two positions.
 */
using System.Linq;
using Tallelio.Shared;
using Android.Support.V7.Widget.Helper;

namespace Tallelio.Droid
{
    public interface IDraggableListAdapter
    {
        int mMobileCellPosition { get; set; } 
        void SwapItems(int from, int to);
    }
}

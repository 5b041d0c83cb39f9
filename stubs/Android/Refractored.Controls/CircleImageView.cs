// Stand-in for Refractored.Controls' CircleImageView (the circular image view), which is not served here.
using Android.Content;
using Android.Util;
using Android.Widget;

namespace Refractored.Controls
{
    public class CircleImageView : ImageView
    {
        public CircleImageView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }
}

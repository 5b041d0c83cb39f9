// Stand-in for Square.Picasso, which is not served here: a request loads the image at its path
// into the view at once.
using Android.Content;
using Android.Widget;

namespace Square.Picasso
{
    public class Picasso : Java.Lang.Object
    {
        private static Picasso singleton;

        public static Picasso With(Context context) => singleton ??= new Picasso();

        public RequestCreator Load(string path) => new RequestCreator(path);
    }

    public class RequestCreator : Java.Lang.Object
    {
        private readonly string path;

        internal RequestCreator(string path)
        {
            this.path = path;
        }

        public void Into(ImageView target) => target.SetImageURI(Android.Net.Uri.Parse(path));
    }
}

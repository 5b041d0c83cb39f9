// Stand-in for Xamarin.Android.Support.V7.AppCompat's widgets (Toolbar, SearchView, AppCompatRadioButton), which are not
// served here. A search view raises its query events when its query is set.
using System;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.Support.V7.Widget
{
    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public string Title { get; set; }
    }

    public class SearchView : LinearLayout
    {
        public SearchView(Context context) : base(context)
        {
        }

        public SearchView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public string QueryHint { get; set; }
        public string Query { get; private set; } = "";

        public event EventHandler<QueryTextChangeEventArgs> QueryTextChange;
        public event EventHandler<QueryTextSubmitEventArgs> QueryTextSubmit;

        public virtual void SetQuery(string query, bool submit)
        {
            Query = query;
            // Both events fire on every call, even for an unchanged or empty query; Android's
            // SearchView skips the change when the text is the same and the submit when it is
            // empty.
            QueryTextChange?.Invoke(this, new QueryTextChangeEventArgs(false, query));
            if (submit)
                QueryTextSubmit?.Invoke(this, new QueryTextSubmitEventArgs(false, query));
        }

        public class QueryTextChangeEventArgs : EventArgs
        {
            public QueryTextChangeEventArgs(bool handled, string newText)
            {
                Handled = handled;
                NewText = newText;
            }

            public bool Handled { get; set; }
            public string NewText { get; }
        }

        public class QueryTextSubmitEventArgs : EventArgs
        {
            public QueryTextSubmitEventArgs(bool handled, string query)
            {
                Handled = handled;
                Query = query;
            }

            public bool Handled { get; set; }
            public string Query { get; }
        }
    }

    public class AppCompatRadioButton : RadioButton
    {
        public AppCompatRadioButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }
}

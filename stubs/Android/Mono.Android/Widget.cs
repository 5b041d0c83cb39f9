// Stand-in for Mono.Android's Android.Widget (text, buttons, images, lists, adapters, layouts, toasts), which is not served here.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public class TextView : View
    {
        private string text = "";
        private IInputFilter[] filters = new IInputFilter[0];

        public TextView(Context context) : base(context)
        {
        }

        public TextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>Setting it runs the length filters and raises TextChanged, as setText does.</summary>
        public virtual string Text
        {
            get => text;
            set
            {
                string old = text;
                value ??= "";
                // Only length filters take effect here, and any other IInputFilter is skipped.
                // Android runs every filter on the new text.
                foreach (IInputFilter filter in filters)
                    if (filter is InputFilterLengthFilter length && value.Length > length.Max)
                        value = value.Substring(0, length.Max);
                text = value;
                TextChanged?.Invoke(this, new TextChangedEventArgs(value, 0, old.Length, value.Length));
            }
        }

        public string Hint { get; set; }
        /// <summary>
        /// These starting colours are fixed in this stub. On Android they come from the theme's
        /// text appearance.
        /// </summary>
        public Color CurrentTextColor { get; private set; } = Color.Black;
        public Color CurrentHintTextColor { get; private set; } = Color.Gray;
        public float TextSize { get; set; } = 14;
        public GravityFlags Gravity { get; set; }
        public InputTypes InputType { get; set; }
        public bool ShowSoftInputOnFocus { get; set; } = true;

        public event EventHandler<TextChangedEventArgs> TextChanged;

        public void SetFilters(IInputFilter[] filters) => this.filters = filters;
        public void SetTextColor(Color color) => CurrentTextColor = color;
        public void SetHintTextColor(Color color) => CurrentHintTextColor = color;
    }

    public class EditText : TextView
    {
        public EditText(Context context) : this(context, null)
        {
        }

        public EditText(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Focusable = true;
        }

        public int SelectionStart { get; private set; }
        public int SelectionEnd { get; private set; }

        /// <summary>Setting it puts the cursor at the start, as setText does.</summary>
        public override string Text
        {
            get => base.Text;
            set
            {
                base.Text = value;
                SelectionStart = SelectionEnd = 0;
            }
        }

        public void SetSelection(int index)
        {
            if (index < 0 || index > Text.Length)
                throw new Java.Lang.IndexOutOfBoundsException("setSpan (" + index + " ... " + index + ") ends beyond length " + Text.Length);
            SelectionStart = SelectionEnd = index;
        }
    }

    public class AutoCompleteTextView : EditText
    {
        public AutoCompleteTextView(Context context) : base(context)
        {
        }

        public AutoCompleteTextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class CheckedTextView : TextView
    {
        public CheckedTextView(Context context) : base(context)
        {
        }

        public CheckedTextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public virtual bool Checked { get; set; }
    }

    public class Button : TextView
    {
        public Button(Context context) : this(context, null)
        {
        }

        public Button(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Clickable = true;
        }
    }

    public class CompoundButton : Button
    {
        private bool isChecked;

        public CompoundButton(Context context) : base(context)
        {
        }

        public CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>A change raises CheckedChange, whether the user or the code makes it.</summary>
        public virtual bool Checked
        {
            get => isChecked;
            set
            {
                if (isChecked == value)
                    return;
                isChecked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public virtual void Toggle() => Checked = !Checked;

        public override bool PerformClick()
        {
            Toggle();
            return base.PerformClick();
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked)
            {
                IsChecked = isChecked;
            }

            public bool IsChecked { get; }
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context)
        {
        }

        public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class Switch : CompoundButton
    {
        public Switch(Context context) : base(context)
        {
        }

        public Switch(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class RadioButton : CompoundButton
    {
        public RadioButton(Context context) : base(context)
        {
        }

        public RadioButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>A click checks a radio button but never unchecks it.</summary>
        public override void Toggle()
        {
            if (!Checked)
                Checked = true;
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context)
        {
        }

        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public Drawable Drawable { get; private set; }
        public ColorFilter ColorFilter { get; private set; }

        public Net.Uri ImageUri { get; private set; }

        public void SetImageResource(int resId)
        {
            Drawable = new Drawable { ResourceId = resId };
            ImageUri = null;
        }

        public void SetImageURI(Net.Uri uri)
        {
            // This stub loads no image: Drawable is an empty placeholder, and the uri is only kept
            // in ImageUri. Android decodes the image from the uri.
            Drawable = new Drawable();
            ImageUri = uri;
        }

        public void SetColorFilter(Color color) => ColorFilter = new PorterDuffColorFilter(color, PorterDuff.Mode.SrcAtop);
        public void SetColorFilter(Color color, PorterDuff.Mode mode) => ColorFilter = new PorterDuffColorFilter(color, mode);
        public void SetColorFilter(ColorFilter cf) => ColorFilter = cf;
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : this(context, null)
        {
        }

        public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Clickable = true;
        }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context)
        {
        }

        public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }

        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }

        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    /// <summary>Keeps one of its radio buttons checked: checking one unchecks the others.</summary>
    public class RadioGroup : LinearLayout
    {
        public RadioGroup(Context context) : base(context)
        {
        }

        public RadioGroup(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public int CheckedRadioButtonId { get; private set; } = -1;

        public override void AddView(View child, int index)
        {
            base.AddView(child, index);
            if (child is RadioButton button)
            {
                if (button.Checked)
                    Check(button);
                button.CheckedChange += (s, e) =>
                {
                    if (e.IsChecked)
                        Check(button);
                };
            }
        }

        private void Check(RadioButton button)
        {
            // A button with no id gives -1 here, so the group reports no checked button. Android's
            // RadioGroup assigns a generated id to such a child when it is added.
            CheckedRadioButtonId = button.Id;
            for (int i = 0; i < ChildCount; i++)
                if (GetChildAt(i) is RadioButton other && other != button)
                    other.Checked = false;
        }
    }

    public class HorizontalScrollView : FrameLayout
    {
        public HorizontalScrollView(Context context) : base(context)
        {
        }

        public HorizontalScrollView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public interface IAdapter : IJavaObject
    {
        int Count { get; }
        Java.Lang.Object GetItem(int position);
        long GetItemId(int position);
        View GetView(int position, View convertView, ViewGroup parent);
    }

    public interface IListAdapter : IAdapter
    {
    }

    public interface ISpinnerAdapter : IAdapter
    {
        View GetDropDownView(int position, View convertView, ViewGroup parent);
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
    {
        /// <summary>Raised by NotifyDataSetChanged, so that the list showing the adapter binds its items again.</summary>
        public event EventHandler DataSetChanged;

        public abstract int Count { get; }
        public abstract Java.Lang.Object GetItem(int position);
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        public virtual View GetDropDownView(int position, View convertView, ViewGroup parent) => GetView(position, convertView, parent);
        public virtual void NotifyDataSetChanged() => DataSetChanged?.Invoke(this, EventArgs.Empty);
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }

        public override Java.Lang.Object GetItem(int position) => new Java.Lang.JavaValue<T>(this[position]);
    }

    public class ArrayAdapter : BaseAdapter
    {
        private readonly System.Collections.IList items;
        private int dropDownResource;

        public ArrayAdapter(Context context, int resource, System.Collections.IList objects)
        {
            Context = context;
            Resource = dropDownResource = resource;
            items = objects;
        }

        public Context Context { get; }
        public int Resource { get; }

        public static ArrayAdapter<Java.Lang.ICharSequence> CreateFromResource(Context context, int textArrayResId, int textViewResId) =>
            new ArrayAdapter<Java.Lang.ICharSequence>(context, textViewResId, Array.ConvertAll(context.Resources.GetStringArray(textArrayResId), s => (Java.Lang.ICharSequence)new Java.Lang.String(s)));

        public override int Count => items.Count;
        public override Java.Lang.Object GetItem(int position) => items[position] as Java.Lang.Object ?? new Java.Lang.JavaValue<object>(items[position]);
        public override long GetItemId(int position) => position;
        public void SetDropDownViewResource(int resource) => dropDownResource = resource;

        public override View GetView(int position, View convertView, ViewGroup parent) => Make(Resource, position, convertView, parent);

        public override View GetDropDownView(int position, View convertView, ViewGroup parent) => Make(dropDownResource, position, convertView, parent);

        /// <summary>The item's text goes in the layout's text view: the layout itself or its android:id/text1.</summary>
        private View Make(int resource, int position, View convertView, ViewGroup parent)
        {
            View view = convertView ?? LayoutInflater.From(Context).Inflate(resource, parent, false);
            // In this stub, a layout that is not itself a TextView falls back to its text1 child.
            // If that is missing too, the view is returned with no text set. With these
            // constructors, Android's ArrayAdapter requires the layout itself to be a TextView and
            // throws IllegalStateException otherwise.
            TextView text = view as TextView ?? view.FindViewById<TextView>(Android.Resource.Id.Text1);
            if (text != null)
                text.Text = items[position]?.ToString();
            return view;
        }
    }

    public class ArrayAdapter<T> : ArrayAdapter
    {
        public ArrayAdapter(Context context, int resource, IList<T> objects) : base(context, resource, (System.Collections.IList)objects)
        {
        }

        public ArrayAdapter(Context context, int resource, T[] objects) : base(context, resource, objects)
        {
        }
    }

    public abstract class AdapterView : ViewGroup
    {
        public const int InvalidPosition = -1;
        private int selected = InvalidPosition;

        protected AdapterView(Context context) : base(context)
        {
        }

        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public abstract IAdapter RawAdapter { get; }
        public int Count => RawAdapter?.Count ?? 0;
        public int SelectedItemPosition => selected;
        public Java.Lang.Object SelectedItem => selected >= 0 && selected < Count ? RawAdapter.GetItem(selected) : null;

        public event EventHandler<ItemClickEventArgs> ItemClick;
        public event EventHandler<ItemLongClickEventArgs> ItemLongClick;
        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        /// <summary>Selects an item, raising ItemSelected when the selection changes to an item.</summary>
        public virtual void SetSelection(int position)
        {
            if (position == selected)
                return;
            // This stub raises ItemSelected at once, inside SetSelection. Android reports the
            // change through onItemSelected after the next layout pass.
            selected = position;
            if (position >= 0 && position < Count)
                ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, null, position, RawAdapter.GetItemId(position)));
        }

        public virtual bool PerformItemClick(View view, int position, long id)
        {
            if (ItemClick == null)
                return false;
            ItemClick(this, new ItemClickEventArgs(this, view, position, id));
            return true;
        }

        public bool PerformItemLongClick(View view, int position, long id)
        {
            if (ItemLongClick == null)
                return false;
            var e = new ItemLongClickEventArgs(true, this, view, position, id);
            ItemLongClick(this, e);
            return e.Handled;
        }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id)
            {
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }

        public class ItemLongClickEventArgs : ItemClickEventArgs
        {
            public ItemLongClickEventArgs(bool handled, AdapterView parent, View view, int position, long id) : base(parent, view, position, id)
            {
                Handled = handled;
            }

            public bool Handled { get; set; }
        }

        public class ItemSelectedEventArgs : ItemClickEventArgs
        {
            public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id) : base(parent, view, position, id)
            {
            }
        }
    }

    public abstract class AdapterView<T> : AdapterView where T : class, IAdapter
    {
        protected AdapterView(Context context) : base(context)
        {
        }

        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public virtual T Adapter { get; set; }
        public override IAdapter RawAdapter => Adapter;
    }

    public enum ChoiceMode
    {
        None = 0,
        Single = 1,
        Multiple = 2
    }

    public abstract class AbsListView : AdapterView<IListAdapter>
    {
        /// <summary>The height of each row: the stand-in lays rows out one under another from y = 0.</summary>
        public static int RowHeight = 48;
        private readonly HashSet<int> checkedItems = new HashSet<int>();

        protected AbsListView(Context context) : base(context)
        {
        }

        protected AbsListView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public ChoiceMode ChoiceMode { get; set; }

        /// <summary>
        /// In this stub, x is ignored and the list is treated as unscrolled; Android hit-tests the
        /// laid-out child rows. With RowHeight 48, y = 100 gives row 2 when Count is at least 3,
        /// and a negative y gives InvalidPosition.
        /// </summary>
        public int PointToPosition(int x, int y) => y >= 0 && y / RowHeight < Count ? y / RowHeight : InvalidPosition;

        public bool IsItemChecked(int position) => checkedItems.Contains(position);

        public void SetItemChecked(int position, bool value)
        {
            if (ChoiceMode == ChoiceMode.Single && value)
                checkedItems.Clear();
            if (value && ChoiceMode != ChoiceMode.None)
                checkedItems.Add(position);
            else
                checkedItems.Remove(position);
        }

        /// <summary>A click checks the item (single choice) or flips it (multiple choice) before the handlers run.</summary>
        public override bool PerformItemClick(View view, int position, long id)
        {
            if (ChoiceMode != ChoiceMode.None)
                SetItemChecked(position, ChoiceMode == ChoiceMode.Single || !IsItemChecked(position));
            return base.PerformItemClick(view, position, id) || ChoiceMode != ChoiceMode.None;
        }
    }

    public class ListView : AbsListView
    {
        public ListView(Context context) : base(context)
        {
        }

        public ListView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    /// <summary>
    /// This stub accepts ItemClick handlers inherited from AdapterView. On Android, setting an
    /// item-click listener on a Spinner throws a RuntimeException.
    /// </summary>
    public class Spinner : AdapterView<ISpinnerAdapter>
    {
        public Spinner(Context context) : base(context)
        {
        }

        public Spinner(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>A new adapter selects its first item.</summary>
        public override ISpinnerAdapter Adapter
        {
            get => base.Adapter;
            set
            {
                base.Adapter = value;
                SetSelection(value != null && value.Count > 0 ? 0 : InvalidPosition);
            }
        }
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    public class Toast : Java.Lang.Object
    {
        private Toast(Context context, string text, ToastLength duration)
        {
            Context = context;
            Text = text;
            Duration = duration;
        }

        public Context Context { get; }
        public string Text { get; }
        public ToastLength Duration { get; }

        public static Toast MakeText(Context context, string text, [GeneratedEnum] ToastLength duration) => new Toast(context, text, duration);

        /// <summary>
        /// In this stub, Show only writes the text to standard output and never uses Duration.
        /// Android displays the toast on screen for that length of time.
        /// </summary>
        public virtual void Show() => Console.WriteLine("TOAST " + Text);
    }
}

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        Null = 0,
        ClassText = 1,
        ClassNumber = 2,
        ClassPhone = 3,
        NumberVariationPassword = 16,
        TextVariationPassword = 128,
        TextVariationVisiblePassword = 144
    }

    public interface IInputFilter : Runtime.IJavaObject
    {
    }

    public class InputFilterLengthFilter : Java.Lang.Object, IInputFilter
    {
        public InputFilterLengthFilter(int max)
        {
            Max = max;
        }

        public int Max { get; }
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(IEnumerable<char> text, int start, int before, int after)
        {
            Text = text;
            Start = start;
            BeforeCount = before;
            AfterCount = after;
        }

        public IEnumerable<char> Text { get; }
        public int Start { get; }
        public int BeforeCount { get; }
        public int AfterCount { get; }
    }
}

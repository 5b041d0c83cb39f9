// Stand-in for Mono.Android's Android.Views (views, view groups, menus, inflater, window), which is not served here.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    [Flags]
    public enum GravityFlags
    {
        NoGravity = 0,
        CenterVertical = 16
    }

    [Flags]
    public enum SoftInput
    {
        StateAlwaysHidden = 3,
        AdjustResize = 16,
        AdjustPan = 32
    }

    [Flags]
    public enum WindowManagerFlags
    {
        Fullscreen = 1024,
        DrawsSystemBarBackgrounds = int.MinValue
    }

    public interface IViewParent : IJavaObject
    {
    }

    public class View : Java.Lang.Object
    {
        private ViewStates visibility;
        private bool enabled = true;
        private bool selected;
        private bool focusable;

        public View(Context context) : this(context, null)
        {
        }

        public View(Context context, IAttributeSet attrs)
        {
            Context = context;
        }

        public Context Context { get; }
        public virtual int Id { get; set; } = -1;
        public IViewParent Parent { get; internal set; }
        public Java.Lang.Object Tag { get; set; }
        public Drawable Background { get; set; }
        public float Alpha { get; set; } = 1;
        public bool Clickable { get; set; }
        public bool FocusableInTouchMode { get; set; }
        public bool IsFocused { get; private set; }
        public bool HasFocus => IsFocused;

        public bool Focusable
        {
            get => focusable;
            set
            {
                focusable = value;
                if (!value)
                    IsFocused = false;
            }
        }

        public virtual ViewStates Visibility
        {
            get => visibility;
            set => visibility = value;
        }

        public virtual bool Enabled
        {
            get => enabled;
            set => enabled = value;
        }

        public virtual bool Selected
        {
            get => selected;
            set => selected = value;
        }

        public bool IsShown
        {
            get
            {
                for (View v = this; v != null; v = v.Parent as View)
                    if (v.Visibility != ViewStates.Visible)
                        return false;
                return true;
            }
        }

        public View RootView
        {
            get
            {
                View v = this;
                while (v.Parent is View p)
                    v = p;
                return v;
            }
        }

        private EventHandler click;
        private EventHandler<LongClickEventArgs> longClick;

        /// <summary>Adding a handler makes the view clickable, as setOnClickListener does.</summary>
        public event EventHandler Click
        {
            add
            {
                click += value;
                Clickable = true;
            }
            remove => click -= value;
        }

        public event EventHandler<LongClickEventArgs> LongClick
        {
            add
            {
                longClick += value;
                LongClickable = true;
            }
            remove => longClick -= value;
        }

        public event EventHandler<TouchEventArgs> Touch;

        public bool LongClickable { get; set; }

        public virtual bool PerformClick()
        {
            if (click == null)
                return false;
            click(this, EventArgs.Empty);
            return true;
        }

        public virtual bool PerformLongClick()
        {
            if (longClick == null)
                return false;
            var e = new LongClickEventArgs(true);
            longClick(this, e);
            return e.Handled;
        }

        /// <summary>Hands a touch to the view's Touch handlers, as the window does; true if they took it.</summary>
        public bool DispatchTouch(MotionEvent e)
        {
            if (Touch == null)
                return false;
            var args = new TouchEventArgs(true, e);
            Touch(this, args);
            return args.Handled;
        }

        public void SetOnLongClickListener(IOnLongClickListener l)
        {
            LongClick += (s, e) => e.Handled = l.OnLongClick(this);
        }

        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        public View FindViewById(int id) => FindViewTraversal(id);

        protected internal virtual View FindViewTraversal(int id) => id == Id ? this : null;

        public virtual void SetBackgroundColor(Color color) => Background = new ColorDrawable(color);

        public virtual void SetBackgroundResource(int resid) => Background = new Drawable { ResourceId = resid };

        /// <summary>Takes the focus from the other views of its window, if it can take focus.</summary>
        public bool RequestFocus()
        {
            if (!Focusable || !IsShown)
                return false;
            RootView.ClearFocusTraversal();
            IsFocused = true;
            return true;
        }

        internal virtual void ClearFocusTraversal() => IsFocused = false;

        public interface IOnLongClickListener : IJavaObject
        {
            bool OnLongClick(View v);
        }

        public class LongClickEventArgs : EventArgs
        {
            public LongClickEventArgs(bool handled)
            {
                Handled = handled;
            }

            public bool Handled { get; set; }
        }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e)
            {
                Handled = handled;
                Event = e;
            }

            public bool Handled { get; set; }
            public MotionEvent Event { get; }
        }
    }

    public class ViewGroup : View, IViewParent
    {
        private readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public int ChildCount => children.Count;

        public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;

        public void AddView(View child) => AddView(child, -1);

        public virtual void AddView(View child, int index)
        {
            if (child.Parent != null)
                throw new Java.Lang.RuntimeException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            child.Parent = this;
            children.Insert(index < 0 ? children.Count : index, child);
        }

        public virtual void RemoveAllViews()
        {
            foreach (View child in children)
                child.Parent = null;
            children.Clear();
        }

        protected internal override View FindViewTraversal(int id)
        {
            if (id == Id)
                return this;
            foreach (View child in children)
            {
                View found = child.FindViewTraversal(id);
                if (found != null)
                    return found;
            }
            return null;
        }

        internal override void ClearFocusTraversal()
        {
            base.ClearFocusTraversal();
            foreach (View child in children)
                child.ClearFocusTraversal();
        }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        /// <summary>Makes the views of layout <paramref name="resource"/>; the run-time host supplies it.</summary>
        public static Func<LayoutInflater, int, ViewGroup, View> Inflater;

        public LayoutInflater(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public virtual View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            View view = Inflater?.Invoke(this, resource, root) ?? new ViewGroup(Context);
            if (root != null && attachToRoot)
            {
                root.AddView(view);
                return root;
            }
            return view;
        }
    }

    public interface IMenuItem : IJavaObject
    {
        int ItemId { get; }
        string TitleFormatted { get; }
        bool IsVisible { get; }
        bool IsEnabled { get; }
        View ActionView { get; set; }
        IMenuItem SetVisible(bool visible);
        IMenuItem SetEnabled(bool enabled);
        IMenuItem SetTitle(string title);
    }

    public interface IMenu : IJavaObject
    {
        IMenuItem Add(int groupId, int itemId, int order, string title);
        IMenuItem FindItem(int id);
        IMenuItem GetItem(int index);
        int Size();
    }

    /// <summary>A menu and its items, as menu XML makes them.</summary>
    public class Menu : Java.Lang.Object, IMenu
    {
        public readonly List<Item> Items = new List<Item>();

        public IMenuItem FindItem(int id) => Items.Find(i => i.ItemId == id);
        public IMenuItem GetItem(int index) => Items[index];
        public int Size() => Items.Count;

        public IMenuItem Add(int groupId, int itemId, int order, string title)
        {
            var item = new Item { ItemId = itemId, Title = title };
            Items.Add(item);
            return item;
        }

        public class Item : Java.Lang.Object, IMenuItem
        {
            public int ItemId { get; set; }
            public string Title { get; set; }
            public bool IsVisible { get; set; } = true;
            public bool IsEnabled { get; set; } = true;
            public View ActionView { get; set; }
            public string TitleFormatted => Title;

            public IMenuItem SetVisible(bool visible)
            {
                IsVisible = visible;
                return this;
            }

            public IMenuItem SetEnabled(bool enabled)
            {
                IsEnabled = enabled;
                return this;
            }

            public IMenuItem SetTitle(string title)
            {
                Title = title;
                return this;
            }
        }
    }

    public class MenuInflater : Java.Lang.Object
    {
        /// <summary>Adds the items of menu XML <paramref name="menuRes"/>; the run-time host supplies it.</summary>
        public static Action<int, IMenu> Reader;

        public MenuInflater(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public virtual void Inflate(int menuRes, IMenu menu) => Reader?.Invoke(menuRes, menu);
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3
    }

    public class MotionEvent : Java.Lang.Object
    {
        private readonly float x, y;

        public MotionEvent(MotionEventActions action, float x, float y)
        {
            Action = action;
            this.x = x;
            this.y = y;
        }

        public MotionEventActions Action { get; }
        public float GetX() => x;
        public float GetY() => y;
    }

    public class Window : Java.Lang.Object
    {
        public WindowManagerFlags Flags { get; private set; }
        public Color StatusBarColor { get; private set; }

        public void AddFlags(WindowManagerFlags flags) => Flags |= flags;
        /// <summary>From API 21 (Lollipop); an older device has no such method.</summary>
        public void SetStatusBarColor(Color color) => StatusBarColor = OS.Build.VERSION.SdkInt >= OS.BuildVersionCodes.Lollipop ? color : throw new Java.Lang.NoSuchMethodError("setStatusBarColor");
    }
}

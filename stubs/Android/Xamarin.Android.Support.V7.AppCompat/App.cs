// Stand-in for Xamarin.Android.Support.V7.AppCompat's Android.Support.V7.App (AppCompatActivity,
// ActionBar, AlertDialog and its Builder), which is not served here.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Support.V4.App;
using Android.Support.V7.Widget;

namespace Android.Support.V7.App
{
    public class AppCompatActivity : FragmentActivity
    {
        public ActionBar SupportActionBar { get; private set; }

        public void SetSupportActionBar(Toolbar toolbar)
        {
            SupportActionBar = toolbar == null ? null : new ActionBar(toolbar) { Title = Title };
        }
    }

    /// <summary>The action bar over a toolbar: its title is the toolbar's.</summary>
    public class ActionBar : Java.Lang.Object
    {
        public const int DisplayHomeAsUp = 4;
        private readonly Toolbar toolbar;

        internal ActionBar(Toolbar toolbar)
        {
            this.toolbar = toolbar;
        }

        public string Title
        {
            get => toolbar.Title;
            set => toolbar.Title = value;
        }

        public int DisplayOptions { get; set; }

        /// <summary>
        /// Only flips the bit in DisplayOptions. Nothing here draws an up arrow on the toolbar as
        /// the library does.
        /// </summary>
        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp)
        {
            DisplayOptions = showHomeAsUp ? DisplayOptions | DisplayHomeAsUp : DisplayOptions & ~DisplayHomeAsUp;
        }
    }

    public class AlertDialog : Android.App.AlertDialog
    {
        /// <summary>Buttons by the platform's ids: -1 positive, -2 negative, -3 neutral.</summary>
        public readonly Dictionary<int, (string Text, EventHandler<DialogClickEventArgs> Handler)> Buttons
            = new Dictionary<int, (string, EventHandler<DialogClickEventArgs>)>();
        public string[] Items { get; private set; }
        public int CheckedItem { get; private set; } = -1;
        /// <summary>Called with the dialog as sender and the item's index as Which, as the platform calls it.</summary>
        public EventHandler<DialogClickEventArgs> ItemClick { get; private set; }
        public Android.Views.View View { get; private set; }

        protected AlertDialog(Context context) : base(context)
        {
        }

        public void SetButton(int whichButton, string text, EventHandler<DialogClickEventArgs> handler) => Buttons[whichButton] = (text, handler);

        public void SetView(Android.Views.View view) => View = view;

        public class Builder : Java.Lang.Object
        {
            private readonly Context context;
            private readonly Dictionary<int, (string Text, EventHandler<DialogClickEventArgs> Handler)> buttons
                = new Dictionary<int, (string, EventHandler<DialogClickEventArgs>)>();
            private string title, message;
            private bool cancelable = true;
            private string[] items;
            private int checkedItem = -1;
            private EventHandler<DialogClickEventArgs> itemClick;
            private Android.Views.View view;

            public Builder(Context context)
            {
                this.context = context;
            }

            public Builder SetTitle(string title) { this.title = title; return this; }
            public Builder SetMessage(string message) { this.message = message; return this; }
            public Builder SetCancelable(bool cancelable) { this.cancelable = cancelable; return this; }
            public Builder SetView(Android.Views.View view) { this.view = view; return this; }
            /// <summary>
            /// Only the positive and negative buttons can be set on this builder. The library's
            /// builder also has a neutral button, plain and multi-choice item lists, and more.
            /// </summary>
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { buttons[-1] = (text, handler); return this; }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { buttons[-2] = (text, handler); return this; }

            public Builder SetSingleChoiceItems(string[] items, int checkedItem, EventHandler<DialogClickEventArgs> handler)
            {
                this.items = items;
                this.checkedItem = checkedItem;
                itemClick = handler;
                return this;
            }

            public AlertDialog Create()
            {
                var dialog = new AlertDialog(context) { Items = items, CheckedItem = checkedItem, ItemClick = itemClick, View = view };
                dialog.SetTitle(title);
                dialog.SetMessage(message);
                dialog.SetCancelable(cancelable);
                foreach (var button in buttons)
                    dialog.Buttons[button.Key] = button.Value;
                return dialog;
            }

            public AlertDialog Show()
            {
                AlertDialog dialog = Create();
                dialog.Show();
                return dialog;
            }
        }
    }
}

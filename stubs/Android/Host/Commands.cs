// Stand-in device (not part of Android): the user's touches as typed commands (DESIGN.md, "Host commands"). Each
// runs on the UI thread, then the UI queue runs until nothing is due.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Support.Design.Widget;
using Android.Support.V4.View;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using SupportAlertDialog = Android.Support.V7.App.AlertDialog;

namespace Android.Host
{
    public sealed partial class Emulator
    {
        private int waited;

        /// <summary>Runs one command (as typed on the host's stdin) and returns what was printed meanwhile.</summary>
        public string Run(string command)
        {
            int start = output.Length;
            try
            {
                Execute(command.Trim());
            }
            catch (CommandException e)
            {
                Print("ERROR " + e.Message);
            }
            catch (FatalException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw Crash(e);
            }
            Pump();
            return output.Since(start);
        }

        private sealed class CommandException : Exception
        {
            public CommandException(string message) : base(message)
            {
            }
        }

        private void Execute(string line)
        {
            string[] words = line.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            string verb = words.Length == 0 ? "" : words[0];
            string rest = words.Length < 2 ? "" : words[1].Trim();
            string[] args = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            switch (verb)
            {
                case "":
                case "#":
                    break;
                case "screen":
                    Console.Write(Screen());
                    break;
                case "tap":
                    Tap(rest, false);
                    break;
                case "longtap":
                    Tap(rest, true);
                    break;
                case "type":
                    if (args.Length < 2)
                        throw new CommandException("type ID TEXT");
                    TypeText(Find(args[0]), rest.Substring(args[0].Length + 1));
                    break;
                case "clear":
                    Clear(Find(rest));
                    break;
                case "select":
                    var spinner = Find(rest.Split(' ')[0]) as Spinner ?? throw new CommandException("not a spinner");
                    int n = Number(args, 1);
                    if (n >= spinner.Count)
                        throw new CommandException("the spinner has " + spinner.Count + " items");
                    spinner.SetSelection(n);
                    break;
                case "menu":
                    MenuItem(rest);
                    break;
                case "up":
                    Select(new Menu.Item { ItemId = Resource.Id.Home });
                    break;
                case "back":
                    Back();
                    break;
                case "dialog":
                    Answer(args.FirstOrDefault(), args.Length > 1 ? Number(args, 1) : -1);
                    break;
                case "tab":
                    var tabs = Shown(Roots(), v => v is TabLayout) as TabLayout ?? throw new CommandException("no tabs on the screen");
                    (tabs.GetTabAt(Number(args, 0)) ?? throw new CommandException("no tab " + args[0])).Select();
                    break;
                case "page":
                    var pager = Find(rest.Split(' ')[0]) as ViewPager ?? throw new CommandException("not a pager");
                    if (Number(args, 1) >= (pager.Adapter?.Count ?? 0))
                        throw new CommandException("the pager has " + (pager.Adapter?.Count ?? 0) + " pages");
                    pager.SetCurrentItem(Number(args, 1), true);
                    break;
                case "notification":
                    TapNotification(Number(args, 0), args.Length > 1 ? rest.Substring(args[0].Length + 1) : null);
                    break;
                case "grant":
                    PackageManager.Grant(rest.Contains('.') ? rest : "android.permission." + rest);
                    break;
                case "network":
                    Network(rest);
                    break;
                case "home":
                    if (Activity != null)
                        Stop(Activity);
                    background = true;
                    Changed();
                    break;
                case "open":
                    background = false;
                    if (Activity != null)
                        Resume(Activity);
                    else
                        Launch(Application.Context, Application.Context.PackageManager.GetLaunchIntentForPackage(Application.Context.PackageName), -1);
                    Changed();
                    break;
                case "boot":
                    Application.Context.SendBroadcast(new Intent(Intent.ActionBootCompleted));
                    break;
                case "result":
                    Result(args);
                    break;
                case "wait":
                    Pump(Number(args, 0));
                    break;
                case "waitfor":
                    bool timed = args.Length > 1 && int.TryParse(args[args.Length - 1], out _);
                    string text = timed ? rest.Substring(0, rest.LastIndexOf(' ')).Trim() : rest;
                    if (!WaitFor(text, timed ? Number(args, args.Length - 1) : 10000))
                        Print("TIMEOUT waitfor " + text);
                    break;
                case "drag":
                    Drag(rest.Split(' ')[0], Number(args, 1));
                    break;
                case "quit":
                    Stop();
                    break;
                default:
                    throw new CommandException("unknown command " + verb);
            }
        }

        private static int Number(string[] args, int index)
        {
            if (index >= args.Length || !int.TryParse(args[index], out int n) || n < 0)
                throw new CommandException("a number expected");
            return n;
        }

        /// <summary>Runs the UI queue until <paramref name="text"/> is printed (since the last wait that found its text) or on the screen.</summary>
        public bool WaitFor(string text, int ms)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(ms);
            while (true)
            {
                int length = output.Length;
                if (output.Since(waited).Split('\n').Any(l => !l.StartsWith("> ") && l.Contains(text)) || Screen().Contains(text))
                {
                    waited = length;
                    return true;
                }
                if (DateTime.UtcNow >= end)
                    return false;
                Pump(50);
            }
        }

        /// <summary>Where ids are looked for: the top dialog, else the activity's views.</summary>
        private List<View> Roots()
        {
            if (Dialogs().Count > 0)
                return new List<View> { (Dialogs().Last() as SupportAlertDialog)?.View ?? throw new CommandException("a dialog is on the screen") };
            Activity top = Activity;
            if (top == null || background)
                throw new CommandException(top == null ? "no activity on the screen" : "the app is in the background");
            return new List<View> { top.ContentView };
        }

        /// <summary>The first shown view that matches (in a pager, the current page only).</summary>
        private static View Shown(IEnumerable<View> roots, Func<View, bool> match)
        {
            foreach (View v in roots)
            {
                if (v == null || v.Visibility != ViewStates.Visible)
                    continue;
                if (match(v))
                    return v;
                var group = v as ViewGroup;
                View found = v is ViewPager pager ? Shown(new[] { pager.GetChildAt(pager.CurrentItem) }, match)
                    : group == null ? null : Shown(Enumerable.Range(0, group.ChildCount).Select(group.GetChildAt), match);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>The view an address names: ID (a menu item's id: its action view), LIST#N (item N of a list) or LIST#N/ID (a view in that item).</summary>
        private View Find(string address)
        {
            var roots = Roots();
            View view = null;
            foreach (string part in address.Split('/'))
            {
                string[] p = part.Split('#');
                int id = Inflater.Id(p[0]);
                if (id == 0)
                    throw new CommandException("no id " + p[0]);
                view = Shown(roots, v => v.Id == id) ?? (view == null && Dialogs().Count == 0 ? OptionsMenu(Activity).FindItem(id)?.ActionView : null)
                    ?? throw new CommandException("no view " + part + " on the screen");
                if (p.Length > 1)
                {
                    if (!(view is RecyclerView || view is AbsListView) || !int.TryParse(p[1], out int n))
                        throw new CommandException(p[0] + " is not a list");
                    view = ((ViewGroup)view).GetChildAt(n) ?? throw new CommandException(p[0] + " has no item " + n);
                }
                roots = new List<View> { view };
            }
            return view;
        }

        /// <summary>A touch: the view's own handler, else the nearest parent that handles it; a list row goes to its list.</summary>
        private void Tap(string address, bool longTap)
        {
            View view = Find(address);
            // A disabled view makes the command fail with an error, whereas on an Android device a
            // touch on a disabled view is swallowed and nothing happens.
            if (!view.Enabled)
                throw new CommandException(address + " is disabled");
            // No touch event is dispatched here. PerformClick or PerformLongClick is called
            // directly, and the loop climbs to the parent while a view neither handles the click
            // nor is clickable. An Android device instead finds the touched view by the touch's
            // coordinates through its touch dispatch chain.
            for (View v = view; v != null; v = v.Parent as View)
            {
                if (v.Parent is AbsListView list)
                {
                    int position = Enumerable.Range(0, list.ChildCount).First(i => list.GetChildAt(i) == v);
                    long id = list.Adapter.GetItemId(position);
                    if (longTap)
                        list.PerformItemLongClick(v, position, id);
                    else
                        list.PerformItemClick(v, position, id);
                    return;
                }
                if ((longTap ? v.PerformLongClick() : v.PerformClick()) || v.Clickable || v.Parent is RecyclerView)
                    return;
            }
        }

        /// <summary>Drags row N of a list over row M (long press, moves, release), as a finger does.</summary>
        private void Drag(string address, int to)
        {
            View row = Find(address);
            var list = row.Parent as AbsListView ?? throw new CommandException(address + " is not a list row");
            Tap(address, true);
            int from = Enumerable.Range(0, list.ChildCount).First(i => list.GetChildAt(i) == row);
            for (int i = from; i != to; i += Math.Sign(to - from))
                list.DispatchTouch(new MotionEvent(MotionEventActions.Move, 0, (i + Math.Sign(to - from)) * AbsListView.RowHeight + AbsListView.RowHeight / 2));
            list.DispatchTouch(new MotionEvent(MotionEventActions.Up, 0, to * AbsListView.RowHeight));
        }

        private static void TypeText(View view, string text)
        {
            if (!view.Enabled)
                throw new CommandException("the view is disabled");
            foreach (char c in text)
            {
                if (view is EditText edit)
                    edit.Text += c;
                else if (view is SearchView search)
                    search.SetQuery(search.Query + c, false);
                else
                    throw new CommandException("the view takes no text");
            }
        }

        private static void Clear(View view)
        {
            if (view is EditText edit)
                edit.Text = "";
            else if (view is SearchView search)
                search.SetQuery("", false);
            else
                throw new CommandException("the view takes no text");
        }

        private void MenuItem(string name)
        {
            if (Dialogs().Count > 0 || Activity == null || background)
                throw new CommandException("no menu on the screen");
            int id = Inflater.Id(name);
            IMenuItem item = OptionsMenu(Activity).FindItem(id);
            if (item == null || !item.IsVisible)
                throw new CommandException("no menu item " + name);
            if (!item.IsEnabled)
                throw new CommandException(name + " is disabled");
            Select(item);
        }

        /// <summary>A chosen menu item goes to the activity, then to the fragments whose menu shows, until one takes it.</summary>
        private void Select(IMenuItem item)
        {
            Activity top = background ? null : Activity;
            if (Dialogs().Count > 0 || top == null)
                throw new CommandException("no action bar on the screen");
            if (!top.OnOptionsItemSelected(item))
                MenuFragments(top).Any(f => f.OnOptionsItemSelected(item));
        }

        private void Back()
        {
            if (Dialogs().Count > 0)
            {
                Dialog dialog = Dialogs().Last();
                if (dialog.Cancelable)
                    dialog.Cancel();
            }
            else if (Activity != null && !background)
                Activity.OnBackPressed();
        }

        private void Answer(string button, int item)
        {
            var dialog = Dialogs().LastOrDefault() as SupportAlertDialog ?? throw new CommandException(Dialogs().Count == 0 ? "no dialog" : "the dialog has no buttons");
            if (button == "item")
            {
                if (item < 0 || item >= (dialog.Items?.Length ?? 0))
                    throw new CommandException("the dialog has no item " + item);
                dialog.ItemClick?.Invoke(dialog, new DialogClickEventArgs(item));
                return;
            }
            int which = button == "positive" ? -1 : button == "negative" ? -2 : button == "neutral" ? -3 : throw new CommandException("dialog positive|negative|neutral|item N");
            if (!dialog.Buttons.TryGetValue(which, out var b))
                throw new CommandException("the dialog has no " + button + " button");
            b.Handler?.Invoke(dialog, new DialogClickEventArgs(which));
            dialog.Dismiss();
        }

        /// <summary>Taps a notification (its content intent) or one of its actions, by title.</summary>
        private void TapNotification(int id, string action)
        {
            if (!notifications.TryGetValue(id, out var shown))
                throw new CommandException("no notification " + id);
            Notification n = shown.Notification;
            PendingIntent intent = action == null ? n.ContentIntent
                : (n.Actions.FirstOrDefault(a => string.Equals(a.Title, action, StringComparison.OrdinalIgnoreCase)) ?? throw new CommandException("no action " + action)).ActionIntent;
            intent?.Send();
            if (action == null && n.Flags.HasFlag(NotificationFlags.AutoCancel) && !services.Values.Any(s => s.ForegroundNotification == n))
                NotificationManager.FromContext(Application.Context).Cancel(id);
        }

        /// <summary>Changes the device's network: the connectivity plug-in's event and the system's CONNECTIVITY_CHANGE broadcast.</summary>
        private static void Network(string kind)
        {
            Net.ConnectivityManager.Network = kind == "wifi" ? Net.ConnectivityType.Wifi : kind == "mobile" ? Net.ConnectivityType.Mobile
                : kind == "none" ? (Net.ConnectivityType?)null : throw new CommandException("network wifi|mobile|none");
            MainThread.Post(((Plugin.Connectivity.ConnectivityImplementation)Plugin.Connectivity.CrossConnectivity.Current).OnConnectivityChanged);
            Application.Context.SendBroadcast(new Intent(Net.ConnectivityManager.ConnectivityAction));
        }

        /// <summary>Answers the last StartActivityForResult that went outside the app: ok or cancel, with extras KEY=VALUE (a value with a scheme is a Uri).</summary>
        private void Result(string[] args)
        {
            if (outside.Count == 0)
                throw new CommandException("no activity waits for a result");
            var (caller, code) = outside[outside.Count - 1];
            outside.RemoveAt(outside.Count - 1);
            var data = new Intent();
            foreach (string pair in args.Skip(1))
            {
                string[] kv = pair.Split('=', 2);
                string value = kv.Length > 1 ? kv[1] : "";
                if (value == "true" || value == "false")
                    data.PutExtra(kv[0], value == "true");
                else if (Net.Uri.Parse(value).Scheme != null)
                    data.PutExtra(kv[0], Net.Uri.Parse(value));
                else
                    data.PutExtra(kv[0], value);
            }
            caller.Perform("result", intent: data, requestCode: code, resultCode: args.FirstOrDefault() == "ok" ? Android.App.Result.Ok : Android.App.Result.Canceled);
        }
    }
}

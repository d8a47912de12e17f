// The stand-in's control API (no part of Android): what a person does with the device, waiting
// until it is idle, and the screen as text. Tests and stubs/Device use it; every call may come from
// any thread and runs on the UI thread.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Support.V4.View;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using ModernHttpClient;

namespace AndroidStub
{
    public static class Device
    {
        public static Activity CurrentActivity
        {
            get
            {
                Activity top = null;
                UiThread.Run(() => top = Host.Top);
                return top;
            }
        }

        public static bool Network
        {
            get => NativeMessageHandler.NetworkAvailable;
            set => NativeMessageHandler.NetworkAvailable = value;
        }

        public static void Reset()
        {
            try { WaitIdle(5000); }
            catch (TimeoutException) { }
            UiThread.Run(() =>
            {
                foreach (var dialog in Host.Dialogs.ToList())
                    Host.Dismiss(dialog);
                foreach (var activity in Enumerable.Reverse(Host.Stack).ToList())
                {
                    activity.IsFinishing = true;
                    try { activity.MoveTo(0); }
                    catch (Exception e) { Host.Log("ActivityManager", "closing " + activity + ": " + e.Message); }
                }
                Host.Stack.Clear();
                Host.Pending = null;
                Host.Keyboard = false;
                Host.Granted.Clear();
                Host.Granted.UnionWith(Host.Installed);
            });
            UiThread.Clear();
            lock (Host.Toasts)
                Host.Toasts.Clear();
            lock (Host.Outside)
                Host.Outside.Clear();
            lock (Host.Crashes)
                Host.Crashes.Clear();
            lock (Square.Picasso.Picasso.Cache)
                Square.Picasso.Picasso.Cache.Clear();
            Network = true;
        }

        public static Activity Launch(Type activityType, Intent intent = null)
        {
            intent = intent ?? new Intent();
            intent.ComponentType = activityType;
            intent.Flags |= ActivityFlags.NewTask;
            Activity activity = null;
            UiThread.Run(() => activity = Host.Launch(intent));
            WaitIdle();
            return activity;
        }

        // Idle: nothing queued or running on the UI thread, no request on the network, no image
        // loading, no background work; the same over several checks in a row.
        public static void WaitIdle(int timeoutMs = 20000)
        {
            if (UiThread.IsCurrent)
                throw new InvalidOperationException("WaitIdle can't run on the UI thread");
            var clock = Stopwatch.StartNew();
            for (var calm = 0; calm < 5; Thread.Sleep(20))
            {
                var busy = !UiThread.Idle ? "the UI thread" : NativeMessageHandler.PendingRequests > 0 ? "the network"
                    : Host.Busy > 0 ? "image loads" : BackgroundWork() ? "background work" : null;
                calm = busy == null ? calm + 1 : 0;
                if (busy != null && clock.ElapsedMilliseconds > timeoutMs)
                    throw new TimeoutException("Still busy: " + busy);
            }
        }

        // Pool threads busy before the app ran (the test host's own), and the fewest seen since.
        static int _poolBase = PoolThreads();

        static int PoolThreads()
        {
            ThreadPool.GetAvailableThreads(out var free, out _);
            ThreadPool.GetMaxThreads(out var max, out _);
            return max - free - (Thread.CurrentThread.IsThreadPoolThread ? 1 : 0);
        }

        static bool BackgroundWork()
        {
            var busy = PoolThreads();
            _poolBase = Math.Min(_poolBase, busy);
            return busy > _poolBase;
        }

        public static View Find(string idName)
        {
            View view = null;
            UiThread.Run(() => view = Shown(idName));
            return view;
        }

        public static void Tap(string idName, int? position = null) => Act(() => Press(Target(idName, position), false));

        public static void LongTap(string idName, int? position = null) => Act(() => Press(Target(idName, position), true));

        public static void TapButton(string label) => Act(() =>
        {
            if (Dialogs().LastOrDefault() is AlertDialog alert && alert.Press(label))
                return;
            var button = ShownViews().OfType<TextView>().FirstOrDefault(b => b.Text == label && b.Clickable(false))
                ?? throw new InvalidOperationException($"No button '{label}' is shown");
            button.PerformClick();
        });

        public static void Menu(string idName) => Act(() =>
        {
            var activity = Host.Top ?? throw new InvalidOperationException("No activity is shown");
            if (idName == "home")
            {
                var toolbar = ShownViews().OfType<Toolbar>().FirstOrDefault(t => t.HasNavigation)
                    ?? throw new InvalidOperationException("No toolbar with a navigation button is shown");
                if (!toolbar.ClickNavigation() && (activity as AppCompatActivity)?.Bar == toolbar)
                    activity.Select(new MenuImpl(activity).AddItem(Android.Resource.Id.Home, null));
                return;
            }
            var id = Table.Id("id", idName);
            var item = activity.OptionsMenu()?.Items.FirstOrDefault(i => i.ItemId == id && i.Visible)
                ?? throw new InvalidOperationException($"No menu item '{idName}' is shown");
            activity.Select(item);
        });

        public static void Type(string idName, string text) => Act(() =>
        {
            var box = TextBox(idName);
            Host.Keyboard = true;
            // The whole text is set in one step, whereas typing on a device changes it one key at
            // a time.
            box.Text = text;
        });

        public static void Enter(string idName) => Act(() => TextBox(idName).PressActionKey());

        static TextView TextBox(string idName) =>
            Need(idName) as TextView ?? throw new InvalidOperationException(idName + " is no text box");

        public static void Link(string url) => Act(() =>
        {
            var page = Page();
            if (page.Client?.ShouldOverrideUrlLoading(page, url) != true)
                page.LoadUrl(url);
        });

        public static void Prompt(string message, string value) => Act(() =>
        {
            var page = Page();
            page.Chrome?.OnJsPrompt(page, page.Url, message, value, new JsPromptResult());
        });

        public static void Swipe(string idName, bool next) => Act(() =>
        {
            var pager = Need(idName) as ViewPager ?? throw new InvalidOperationException(idName + " is no view pager");
            pager.SetCurrentItem(pager.CurrentItem + (next ? 1 : -1), true);
        });

        public static void Back() => Act(() =>
        {
            var dialog = Dialogs().LastOrDefault();
            var activity = Host.Top;
            var drawer = activity?.Window.Decor.ShownViews().OfType<DrawerLayout>().FirstOrDefault(d => d.OpenSides.Any());
            if (dialog != null)
            {
                if (dialog.Cancelable)
                    dialog.Dismiss();
            }
            else if ((activity as AppCompatActivity)?.Mode != null)
                ((AppCompatActivity)activity).Mode.Finish();
            else if (drawer != null)
                drawer.CloseDrawers();
            else
                activity?.OnBackPressed();
        });

        public static void Allow() => Act(() => Host.Answer(true));

        public static void Deny() => Act(() => Host.Answer(false));

        public static string Screen()
        {
            var sb = new StringBuilder();
            UiThread.Run(() =>
            {
                var activity = Host.Top;
                if (activity != null)
                {
                    var bar = (activity as AppCompatActivity)?.SupportActionBar;
                    sb.AppendLine($"activity: {activity.GetType().FullName}  title: {(bar != null ? bar.Title : activity.Title)}");
                    Describe(sb, activity.Window.Decor);
                    foreach (var side in activity.Window.Decor.ShownViews().OfType<DrawerLayout>().SelectMany(d => d.OpenSides))
                        sb.AppendLine("drawer open: " + side);
                    var items = activity.OptionsMenu()?.Items.Where(i => i.Visible).ToList();
                    if (items?.Count > 0)
                    {
                        sb.AppendLine("menu: " + string.Join(", ", items.Select(i => Table.EntryName(i.ItemId) ?? i.Title)));
                        foreach (var i in items)
                            sb.AppendLine($"menu item {Table.EntryName(i.ItemId) ?? i.Title}: {i.Title}" + (i.Icon == null ? "" : $" ({i.Icon})"));
                    }
                    var mode = (activity as AppCompatActivity)?.Mode;
                    if (mode != null)
                    {
                        sb.AppendLine("action mode: " + mode.Title);
                        Describe(sb, mode.Bar);
                    }
                }
                foreach (var dialog in Dialogs())
                {
                    sb.AppendLine((dialog as AlertDialog)?.Describe() ?? "dialog view: " + Flat(dialog.Window.Decor.Summary));
                    Describe(sb, dialog.Window.Decor);
                }
                foreach (var page in ShownViews().OfType<WebView>())
                    sb.AppendLine(page.Describe());
                lock (Host.Toasts)
                {
                    Host.Toasts.ForEach(t => sb.AppendLine("toast: " + t));
                    Host.Toasts.Clear();
                }
                lock (Host.Outside)
                {
                    Host.Outside.ForEach(i => sb.AppendLine("intent: " + i));
                    Host.Outside.Clear();
                }
                if (Host.Pending != null)
                    sb.AppendLine("permission: " + string.Join(", ", Host.Pending.Value.Permissions));
                if (Host.Keyboard)
                    sb.AppendLine("keyboard: shown");
                lock (Host.Crashes)
                    Host.Crashes.ForEach(c => sb.AppendLine("crash: " + c));
            });
            return sb.ToString();
        }

        static void Act(Action action)
        {
            UiThread.Run(action);
            WaitIdle();
        }

        // The top activity's dialogs (and dialogs of no activity), in the order shown.
        static IEnumerable<Dialog> Dialogs() => Host.Dialogs.Where(d => d.Owner == null || d.Owner == Host.Top).ToList();

        // Shown views: the top dialog's first, then the action mode's, then the activity's.
        static IEnumerable<View> ShownViews()
        {
            var roots = Dialogs().Reverse().Select(d => (View)d.Window.Decor).ToList();
            if ((Host.Top as AppCompatActivity)?.Mode != null)
                roots.Add(((AppCompatActivity)Host.Top).Mode.Bar);
            if (Host.Top != null)
                roots.Add(Host.Top.Window.Decor);
            return roots.SelectMany(r => r.ShownViews());
        }

        static View Shown(string idName)
        {
            var id = Table.Id("id", idName);
            return id == 0 ? null : ShownViews().FirstOrDefault(v => v.Id == id);
        }

        static View Need(string idName) => Shown(idName) ?? throw new InvalidOperationException($"No view '{idName}' is shown");

        static WebView Page() => ShownViews().OfType<WebView>().FirstOrDefault() ?? throw new InvalidOperationException("No web page is shown");

        static View Target(string idName, int? position)
        {
            var view = Need(idName);
            if (position == null)
                return view;
            return (view as RecyclerView)?.Kids.FirstOrDefault(k => (k.Holder as RecyclerView.ViewHolder)?.AdapterPosition == position)
                ?? throw new InvalidOperationException($"{idName} shows no item {position}");
        }

        // A tap lands on the view or the first clickable view inside it, else goes up to a clickable parent.
        static void Press(View view, bool longTap)
        {
            var target = view.ShownViews().FirstOrDefault(v => v.Clickable(longTap));
            for (var v = view; target == null && v != null; v = v.Parent as View)
                if (v.Clickable(longTap))
                    target = v;
            if (target == null)
                Host.Log("Input", "nothing to press at " + Table.EntryName(view.Id));
            else if (longTap)
                target.PerformLongClick();
            else
                target.PerformClick();
        }

        static void Describe(StringBuilder sb, View view)
        {
            if (view.Visibility != ViewStates.Visible)
                return;
            var name = view.Id >> 24 == 0x7f ? Table.EntryName(view.Id) : null;
            if (name != null)
                sb.AppendLine($"view {name}: {Flat(view.Summary)}");
            if (view is RecyclerView list)
            {
                foreach (var item in list.Kids)
                    sb.AppendLine($"item {name ?? "list"}[{(item.Holder as RecyclerView.ViewHolder)?.AdapterPosition}]: "
                        + string.Join(" | ", item.ShownViews().Select(v => v is TextView t ? t.Text : (v as ImageView)?.Source).Where(s => !string.IsNullOrEmpty(s)).Select(Flat)));
                return;
            }
            foreach (var kid in view.Kids.Where(view.Shows))
                Describe(sb, kid);
        }

        static string Flat(string text) => text?.Replace("\r", "").Replace("\n", " ");
    }
}

// Stand-in for Android.Views (the view tree with click and long-click events, visibility and
// attaching to a window; inflaters; options menus; windows), Android.Views.InputMethods and
// Android.Text. Nothing is measured or drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using AndroidStub;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    [Flags]
    public enum GravityFlags { NoGravity = 0, Left = 3, Right = 5, Top = 48, Bottom = 80, Center = 17, Start = 8388611, End = 8388613 }

    public enum ScrollbarStyles { InsideOverlay = 0, InsideInset = 16777216, OutsideOverlay = 33554432, OutsideInset = 50331648 }

    public interface IViewParent { }

    public class View : Java.Lang.Object
    {
        internal Window AttachedWindow;
        internal object Holder;
        internal string Gravity;

        public View(Context context) { Context = context; }
        public View(Context context, IAttributeSet attrs) : this(context, attrs, 0) { }

        public View(Context context, IAttributeSet attrs, int defStyleAttr)
        {
            Context = context;
            if (!(attrs is XmlAttrs a))
                return;
            if (a["id"] != null)
                Id = Table.Ref(a["id"]);
            Visibility = Table.Visibility(a["visibility"]);
            Gravity = a["layout_gravity"];
        }

        protected View(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Context Context { get; }
        public Resources Resources => Context.Resources;
        public int Id { get; set; } = -1;
        public ViewStates Visibility { get; set; }
        public IViewParent Parent { get; internal set; }
        /// <summary>
        /// Always 0 in this stub, since nothing is measured or laid out; on Android this is the
        /// view's laid-out height in pixels.
        /// </summary>
        public int Height => 0;
        public int ScrollX { get; private set; }
        public int ScrollY { get; private set; }
        public ScrollbarStyles ScrollBarStyle { get; set; }
        public IBinder WindowToken => AttachedWindow?.Token;

        public event EventHandler Click;
        public event EventHandler<LongClickEventArgs> LongClick;

        public void ScrollTo(int x, int y)
        {
            ScrollX = x;
            ScrollY = y;
        }

        public bool PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
            return Click != null;
        }

        public bool PerformLongClick()
        {
            var e = new LongClickEventArgs(true);
            LongClick?.Invoke(this, e);
            return LongClick != null && e.Handled;
        }

        public View FindViewById(int id) => id == -1 ? null : All().FirstOrDefault(v => v.Id == id);
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        /// <summary>
        /// Returns false for every view here, while Android's View.onTouchEvent returns true for a
        /// clickable or long-clickable view.
        /// </summary>
        public virtual bool OnTouchEvent(MotionEvent e) => false;
        protected virtual void OnAttachedToWindow() { }
        protected virtual void OnDetachedFromWindow() { }

        internal virtual IEnumerable<View> Kids => Enumerable.Empty<View>();
        internal virtual bool Shows(View child) => true;
        internal virtual string Summary => null;
        internal bool Clickable(bool longTap) => longTap ? LongClick != null : Click != null;

        internal IEnumerable<View> All() => new[] { this }.Concat(Kids.SelectMany(k => k.All()));

        // The views a person sees: visible, with every parent visible and not in a closed drawer.
        internal IEnumerable<View> ShownViews() =>
            Visibility != ViewStates.Visible ? Enumerable.Empty<View>()
                : new[] { this }.Concat(Kids.Where(Shows).SelectMany(k => k.ShownViews()));

        internal void Attach(Window window)
        {
            if (AttachedWindow != null)
                return;
            AttachedWindow = window;
            OnAttachedToWindow();
            foreach (var kid in Kids.ToList())
                kid.Attach(window);
        }

        internal void Detach()
        {
            if (AttachedWindow == null)
                return;
            foreach (var kid in Kids.ToList())
                kid.Detach();
            AttachedWindow = null;
            OnDetachedFromWindow();
        }

        public class LongClickEventArgs : EventArgs
        {
            public LongClickEventArgs(bool handled) { Handled = handled; }
            public bool Handled { get; set; }
        }
    }

    public class ViewGroup : View, IViewParent
    {
        readonly List<View> _kids = new List<View>();

        public ViewGroup(Context context) : base(context) { }
        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ViewGroup(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }

        public void AddView(View child) => AddView(child, -1);

        public void AddView(View child, int index)
        {
            if (child.Parent != null)
                throw new Java.Lang.IllegalStateException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            _kids.Insert(index < 0 ? _kids.Count : index, child);
            child.Parent = this;
            if (AttachedWindow != null)
                child.Attach(AttachedWindow);
        }

        public void RemoveView(View view)
        {
            if (!_kids.Remove(view))
                return;
            view.Detach();
            view.Parent = null;
        }

        public void RemoveAllViews()
        {
            foreach (var kid in _kids.ToList())
                RemoveView(kid);
        }

        public virtual bool OnInterceptTouchEvent(MotionEvent ev) => false;

        internal override IEnumerable<View> Kids => _kids;

        // The texts inside that have no view line of their own (an ad's label).
        internal override string Summary => string.Join(" | ", Loose());

        IEnumerable<string> Loose() =>
            _kids.Where(k => k.Visibility == ViewStates.Visible && Shows(k) && k.Id >> 24 != 0x7f)
                .SelectMany(k => k is Widget.TextView t ? new[] { t.Text } : k is ViewGroup g && !(k is Support.V7.Widget.RecyclerView) ? g.Loose() : new string[0])
                .Where(s => s != "");

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
        }
    }

    public class InflateException : Java.Lang.RuntimeException
    {
        public InflateException(string message, Exception cause = null) : base(message, cause) { }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        readonly Context _context;

        LayoutInflater(Context context) { _context = context; }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);
        public View Inflate(int resource, ViewGroup root, bool attachToRoot) => Table.Inflate(_context, resource, root, attachToRoot);
    }

    public interface IMenu
    {
        IMenuItem Add(int titleRes);
        IMenuItem FindItem(int id);
    }

    public interface IMenuItem
    {
        int ItemId { get; }
        IMenuItem SetIcon(int iconRes);
        IMenuItem SetTitle(string title);
    }

    public class MenuInflater : Java.Lang.Object
    {
        internal MenuInflater() { }

        public void Inflate(int menuRes, IMenu menu) => Table.InflateMenu(menuRes, (MenuImpl)menu);
    }

    public class Window : Java.Lang.Object
    {
        internal readonly Widget.FrameLayout Decor;
        internal readonly Widget.FrameLayout Content;
        internal IBinder Token;

        internal Window(Context context)
        {
            Decor = new Widget.FrameLayout(context);
            Content = new Widget.FrameLayout(context) { Id = Android.Resource.Id.Content };
            Decor.AddView(Content);
        }

        public View DecorView => Decor;

        /// <summary>
        /// SetLayout and SetStatusBarColor do nothing in this stub; on Android they change the
        /// window's size and the status bar's colour.
        /// </summary>
        public void SetLayout(int width, int height) { }
        public void SetStatusBarColor(Color color) { }

        internal void Attach()
        {
            if (Token != null)
                return;
            Token = new Binder();
            Decor.Attach(this);
        }

        internal void Detach()
        {
            Decor.Detach();
            Token = null;
        }
    }

    public interface IWindowManager
    {
        Display DefaultDisplay { get; }
    }

    public class Display : Java.Lang.Object
    {
        public void GetSize(Point outSize)
        {
            // Reports a fixed 1080 by 1920 size here, whatever the device; Android fills in the
            // real display's size.
            outSize.X = 1080;
            outSize.Y = 1920;
        }
    }

    [Flags]
    public enum MotionEventActions { Down = 0, Up = 1, Move = 2, Cancel = 3, PointerDown = 5, PointerUp = 6, Mask = 255, PointerIndexMask = 65280 }

    [Flags]
    public enum MetaState { None = 0 }

    public sealed class MotionEvent : Java.Lang.Object
    {
        MotionEvent(MotionEventActions action) { Action = action; }

        /// <summary>
        /// Only the action is kept: the times, coordinates and meta state are dropped, unlike
        /// Android, whose event records all of them.
        /// </summary>
        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, MetaState metaState) => new MotionEvent(action);

        public MotionEventActions Action { get; }
        public int ActionIndex => ((int)Action & 0xff00) >> 8;
        /// <summary>
        /// Always 1 here, whereas Android counts each pointer in the event.
        /// </summary>
        public int PointerCount => 1;
    }

}

namespace Android.Views.InputMethods
{
    [Flags]
    public enum HideSoftInputFlags { None = 0, ImplicitOnly = 1, NotAlways = 2 }

    // The keyboard is shown after the device types into a text box, until hidden.
    public class InputMethodManager : Java.Lang.Object
    {
        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags)
        {
            // The flags are ignored in this stub, so any shown keyboard is hidden; on Android,
            // ImplicitOnly leaves a keyboard that was shown explicitly.
            if (windowToken == null || !Host.Keyboard)
                return false;
            Host.Keyboard = false;
            return true;
        }
    }
}

namespace Android.Text
{
    public interface ISpanned : Java.Lang.ICharSequence { }

    public class SpannedString : Java.Lang.Object, ISpanned
    {
        readonly string _text;
        public SpannedString(string text) { _text = text; }
        public override string ToString() => _text;
    }

    public class Html : Java.Lang.Object
    {
        /// <summary>
        /// Gives plain text with tags removed and whitespace collapsed, so no bold, links or line
        /// breaks survive; Android's Html.FromHtml keeps such markup as spans and newlines.
        /// </summary>
        public static ISpanned FromHtml(string source) => new SpannedString(Plain(source));

        // The text a reader sees: no head, scripts, styles or tags; entities decoded.
        internal static string Plain(string html)
        {
            var text = Regex.Replace(html ?? "", @"<(head|script|style)\b.*?</\1>", " ", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "<[^>]*>", " ");
            return Regex.Replace(WebUtility.HtmlDecode(text), @"\s+", " ").Trim();
        }
    }

    public class TextChangedEventArgs : EventArgs
    {
    }
}

namespace AndroidStub
{
    using Android.Views;

    class MenuImpl : Java.Lang.Object, IMenu
    {
        readonly Context _context;
        internal readonly List<MenuItemImpl> Items = new List<MenuItemImpl>();

        public MenuImpl(Context context) { _context = context; }

        public IMenuItem Add(int titleRes) => AddItem(0, _context.Resources.GetString(titleRes));
        public IMenuItem FindItem(int id) => Items.FirstOrDefault(i => i.ItemId == id);

        internal MenuItemImpl AddItem(int id, string title)
        {
            var item = new MenuItemImpl(id) { Title = title };
            Items.Add(item);
            return item;
        }
    }

    class MenuItemImpl : Java.Lang.Object, IMenuItem
    {
        internal string Title, Icon;
        internal bool Visible = true;
        internal Android.Support.V4.View.ActionProvider Provider;

        public MenuItemImpl(int id) { ItemId = id; }

        public int ItemId { get; }

        public IMenuItem SetIcon(int iconRes) { Icon = Table.EntryName(iconRes); return this; }
        public IMenuItem SetTitle(string title) { Title = title; return this; }
    }
}

// Stand-in for the support and design libraries' widgets: RecyclerView (binding a holder for every
// position, no recycling), DrawerLayout, ViewPager with PagerAdapter, Toolbar, NestedScrollView,
// NavigationView, AppBarLayout and the other containers, menu-item action providers.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidStub;

namespace Android.Support.V7.Widget
{
    using View = Android.Views.View;

    public class Toolbar : ViewGroup
    {
        internal string NavIcon;

        public Toolbar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            var a = attrs as XmlAttrs;
            Title = Table.Text(a?["title"]);
            NavIcon = a?["navigationIcon"]?.Substring(a["navigationIcon"].IndexOf('/') + 1);
        }

        public string Title { get; set; }

        public event EventHandler<NavigationClickEventArgs> NavigationClick;

        public void SetNavigationIcon(int resId) => NavIcon = Table.EntryName(resId);

        internal bool HasNavigation => NavIcon != null || NavigationClick != null;

        internal bool ClickNavigation()
        {
            NavigationClick?.Invoke(this, new NavigationClickEventArgs());
            return NavigationClick != null;
        }

        internal override string Summary => Title + (NavIcon == null ? "" : "  nav: " + NavIcon);

        public class NavigationClickEventArgs : EventArgs
        {
        }
    }

    public class RecyclerView : ViewGroup
    {
        public const int NoPosition = -1;

        readonly List<ItemDecoration> _decorations = new List<ItemDecoration>();
        Adapter _adapter;
        LayoutManager _layout;
        bool _layoutPosted;

        public RecyclerView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public bool HasFixedSize { get; set; }

        public void SetAdapter(Adapter adapter)
        {
            _adapter?.Lists.Remove(this);
            _adapter = adapter;
            adapter?.Lists.Add(this);
            RequestLayout();
        }

        public void SetLayoutManager(LayoutManager layout)
        {
            _layout = layout;
            RequestLayout();
        }

        public void AddItemDecoration(ItemDecoration decor)
        {
            _decorations.Add(decor);
            RequestLayout();
        }

        public int GetChildAdapterPosition(View child) => (child.Holder as ViewHolder)?.AdapterPosition ?? NoPosition;

        // Laid out on the next turn of the UI thread, as Android does.
        internal void RequestLayout()
        {
            if (_layoutPosted)
                return;
            _layoutPosted = true;
            UiThread.Post(Layout);
        }

        // Every position gets a holder, created and bound in order.
        void Layout()
        {
            _layoutPosted = false;
            RemoveAllViews();
            if (_adapter == null || _layout == null)
                return;
            var state = new State();
            for (var i = 0; i < _adapter.ItemCount; i++)
            {
                var holder = _adapter.OnCreateViewHolder(this, _adapter.GetItemViewType(i));
                holder.AdapterPosition = i;
                holder.ItemView.Holder = holder;
                _adapter.OnBindViewHolder(holder, i);
                AddView(holder.ItemView);
                foreach (var decor in _decorations)
                    decor.GetItemOffsets(new Rect(), holder.ItemView, this, state);
                (_layout as GridLayoutManager)?.Lookup?.GetSpanSize(i);
            }
        }

        public abstract class Adapter : Java.Lang.Object
        {
            internal readonly List<RecyclerView> Lists = new List<RecyclerView>();

            public abstract int ItemCount { get; }
            public virtual int GetItemViewType(int position) => 0;
            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);
            public abstract void OnBindViewHolder(ViewHolder holder, int position);

            public void NotifyDataSetChanged() => Lists.ForEach(l => l.RequestLayout());
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(View itemView) { ItemView = itemView; }

            public View ItemView { get; }
            public int AdapterPosition { get; internal set; } = NoPosition;
        }

        public abstract class LayoutManager : Java.Lang.Object { }

        public abstract class ItemDecoration : Java.Lang.Object
        {
            public virtual void GetItemOffsets(Rect outRect, View view, RecyclerView parent, State state) { }
        }

        public class State : Java.Lang.Object { }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public LinearLayoutManager(Context context) { }
    }

    public class GridLayoutManager : LinearLayoutManager
    {
        internal SpanSizeLookup Lookup;

        public GridLayoutManager(Context context, int spanCount) : base(context) { SpanCount = spanCount; }

        public int SpanCount { get; set; }

        public void SetSpanSizeLookup(SpanSizeLookup spanSizeLookup) => Lookup = spanSizeLookup;

        public abstract class SpanSizeLookup : Java.Lang.Object
        {
            public abstract int GetSpanSize(int position);
        }
    }

    public class AppCompatButton : Button
    {
        public AppCompatButton(Context context) : base(context) { }
        public AppCompatButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public AppCompatButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected AppCompatButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }
}

namespace Android.Support.V4.Widget
{
    using View = Android.Views.View;

    // Children with layout_gravity start or end are drawers, shown only while open.
    public class DrawerLayout : ViewGroup
    {
        readonly List<IDrawerListener> _listeners = new List<IDrawerListener>();
        readonly List<View> _open = new List<View>();

        public DrawerLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public void AddDrawerListener(IDrawerListener listener) => _listeners.Add(listener);

        public void OpenDrawer(int gravity) =>
            OpenDrawer(Drawer(gravity) ?? throw new Java.Lang.IllegalArgumentException("No drawer view found with gravity " + Side(gravity)));

        public void OpenDrawer(View drawerView)
        {
            if (Side(drawerView) == null)
                throw new Java.Lang.IllegalArgumentException("View " + drawerView + " is not a sliding drawer");
            if (_open.Contains(drawerView))
                return;
            _open.Add(drawerView);
            // Listeners hear of the opening at once; Android calls OnDrawerOpened once the slide
            // ends and also reports slides and state changes, which this stub never does.
            _listeners.ForEach(l => l.OnDrawerOpened(drawerView));
        }

        public void CloseDrawer(int gravity)
        {
            // A gravity with no drawer is ignored here; Android throws IllegalArgumentException
            // for it.
            var drawer = Drawer(gravity);
            if (drawer != null)
                CloseDrawer(drawer);
        }

        public void CloseDrawer(View drawerView)
        {
            if (_open.Remove(drawerView))
                _listeners.ForEach(l => l.OnDrawerClosed(drawerView));
        }

        public void CloseDrawers() => _open.ToList().ForEach(CloseDrawer);

        public bool IsDrawerOpen(int gravity) => _open.Contains(Drawer(gravity));

        internal IEnumerable<string> OpenSides => _open.Select(Side);

        internal override bool Shows(View child) => Side(child) == null || _open.Contains(child);

        View Drawer(int gravity) => Kids.FirstOrDefault(k => Side(k) == Side(gravity));

        static string Side(int gravity) =>
            gravity == (int)GravityFlags.Start || gravity == (int)GravityFlags.Left ? "start"
            : gravity == (int)GravityFlags.End || gravity == (int)GravityFlags.Right ? "end" : null;

        static string Side(View child) =>
            child.Gravity == null ? null
            : child.Gravity.Contains("start") || child.Gravity.Contains("left") ? "start"
            : child.Gravity.Contains("end") || child.Gravity.Contains("right") ? "end" : null;

        public interface IDrawerListener
        {
            void OnDrawerClosed(View drawerView);
            void OnDrawerOpened(View drawerView);
        }
    }

    public class NestedScrollView : FrameLayout
    {
        public NestedScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }
}

namespace Android.Support.V4.View
{
    using View = Android.Views.View;

    // Shows its adapter's current item (instantiated on the next turn of the UI thread).
    public class ViewPager : ViewGroup
    {
        PagerAdapter _adapter;
        Java.Lang.Object _page;
        int _current, _pagePosition;
        bool _posted;

        public ViewPager(Context context) : base(context) { }
        public ViewPager(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public PagerAdapter Adapter
        {
            get => _adapter;
            set
            {
                _adapter = value;
                _current = 0;
                Populate();
            }
        }

        public int CurrentItem
        {
            get => _current;
            set => SetCurrentItem(value, true);
        }

        public void SetCurrentItem(int item, bool smoothScroll)
        {
            // smoothScroll is ignored; the page changes on the next turn of the UI thread with no
            // scroll.
            item = Math.Max(0, Math.Min(item, (_adapter?.Count ?? 1) - 1));
            if (item == _current)
                return;
            _current = item;
            Populate();
        }

        public override bool OnTouchEvent(MotionEvent ev) => Pointer(ev) || true;
        public override bool OnInterceptTouchEvent(MotionEvent ev) => Pointer(ev);

        static bool Pointer(MotionEvent ev) =>
            ev.ActionIndex < ev.PointerCount ? false : throw new Java.Lang.IllegalArgumentException("pointerIndex out of range");

        void Populate()
        {
            if (_posted)
                return;
            _posted = true;
            UiThread.Post(() =>
            {
                _posted = false;
                if (_page != null)
                    _adapter?.DestroyItem(this, _pagePosition, _page);
                _page = null;
                if (_adapter == null || _adapter.Count == 0)
                    return;
                // Only the current page exists; Android also keeps one page on each side by
                // default and calls StartUpdate, SetPrimaryItem and FinishUpdate around these
                // calls.
                _page = _adapter.InstantiateItem(this, _pagePosition = _current);
            });
        }

        internal override string Summary => $"page {_current + 1} of {_adapter?.Count ?? 0}";

    }

    public abstract class PagerAdapter : Java.Lang.Object
    {
        public abstract int Count { get; }
        public abstract bool IsViewFromObject(View view, Java.Lang.Object @object);

        /// <summary>
        /// Android throws UnsupportedOperationException here and in DestroyItem; this stub throws a
        /// plain RuntimeException, so a catch for the narrower type misses it.
        /// </summary>
        public virtual Java.Lang.Object InstantiateItem(ViewGroup container, int position) =>
            throw new Java.Lang.RuntimeException("Required method instantiateItem was not overridden");

        public virtual void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object) =>
            throw new Java.Lang.RuntimeException("Required method destroyItem was not overridden");

    }

    public abstract class ActionProvider : Java.Lang.Object
    {
        protected ActionProvider(Context context) { }
        public abstract View OnCreateActionView();
    }

    public class MenuItemCompat : Java.Lang.Object
    {
        /// <summary>
        /// The item must be this stub's MenuItemImpl or the cast throws; the support library logs a
        /// warning and returns other items unchanged.
        /// </summary>
        public static IMenuItem SetActionProvider(IMenuItem item, ActionProvider provider)
        {
            ((MenuItemImpl)item).Provider = provider;
            return item;
        }
    }
}

namespace Android.Support.Design.Widget
{
    public class NavigationView : FrameLayout
    {
        public NavigationView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class AppBarLayout : LinearLayout
    {
        public AppBarLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        /// <summary>
        /// Does nothing in this stub; the design library expands or collapses the bar, animated.
        /// </summary>
        public void SetExpanded(bool expanded) { }
    }

    public class FloatingActionButton : ImageView
    {
        public FloatingActionButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }
}

/*
 * Builds and runs the side navigation drawer that every page-level screen of the app inherits.
 * OnResume starts a home-data fetch, or reuses the copy already held in a static field, and then
 * asks the subclass hook OnHomePageResponseReceived to react. That hook's base version rebuilds
 * the drawer list on a pool thread: a Home header, up to three saved favorites, then the sidebar
 * sections from the home data. It then swaps in a new adapter on the UI thread. Taps on drawer
 * rows are resolved against the same list the adapter was built from, and they open the home
 * screen, a page screen, the favorites screen or an external viewer.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Dratavo.Media.Common;
using Dratavo.Media.Common.Android;
using Dratavo.Media.Common.Android.Extensions;
using Dratavo.Media.Calralia.Common.Models;
using Net = Android.Net;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace Dratavo.Media.Calralia.Common.Android
{
    /// <summary>
    /// Subclasses supply the layout through OnSetContentView, and that layout must contain the
    /// toolbar, drawer and navigationRecycler views that OnCreate looks up.
    /// </summary>
    [Activity()]
    public class NavigationActivity : MediaActivity
    {
        /// <summary>
        /// Static, so it is shared by every navigation screen in the process: once one screen has
        /// loaded it, later screens skip the network fetch and reuse it.
        /// </summary>
        public static HomePageResponse HomePageResponse;

        /// <summary>
        /// Always the same list instance the current adapter was built from, so a click position
        /// from the adapter indexes the right item here.
        /// </summary>
        private List<NavigationItem> _navigationItems = new List<NavigationItem>();
        private DrawerLayout _drawer;
        private Toolbar _toolbar;
        private RecyclerView _navigationRecycler;
        /// <summary>
        /// These two fields track the hidden long-press gesture on the drawer header that toggles
        /// debug mode on the home screen.
        /// </summary>
        private DateTime _lastDevClick;
        private int _devClicks;

        public Toolbar Toolbar { get { return _toolbar; } }
        public DrawerLayout DrawerLayout { get { return _drawer; } }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // The subclass layout id is used here, so every FindViewById below depends on the
            // subclass override of OnSetContentView.
            SetContentView(OnSetContentView());

            _toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            _toolbar.SetNavigationIcon(Resource.Drawable.ic_menu_white);
            SetSupportActionBar(_toolbar);
            _drawer = FindViewById<DrawerLayout>(Resource.Id.drawer);
            _navigationRecycler = FindViewById<RecyclerView>(Resource.Id.navigationRecycler);
            // The drawer's own size does not change with its content, which lets the RecyclerView
            // skip re-measuring itself on updates.
            _navigationRecycler.HasFixedSize = true;

            _navigationRecycler.SetLayoutManager(new LinearLayoutManager(this));
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Runs on every resume, so the drawer is rebuilt and the home screen re-downloads its
            // styles and scripts each time the screen returns to the foreground.
            InitializeSourceDownloads();
            InitializeHomeNavigation();
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.NavigationMenu, menu);
            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The toolbar navigation icon (set to a menu icon in OnCreate) arrives as the Home
            // item and opens the drawer from the start edge.
            if (item.ItemId == global::Android.Resource.Id.Home)
            {
                _drawer.OpenDrawer((int)GravityFlags.Start);
                return true;
            }

            if (item.ItemId == Resource.Id.actionSearch)
            {
                StartActivity(new Intent(this, typeof(SearchActivity)));
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Appends favorites to the list being built: a title row, at most three saved pages, and a
        /// "view all" row. Nothing is appended when no pages are saved.
        /// </summary>
        void InitializePageCache(List<NavigationItem> navigationItems)
        {
            PageCache.Initialize(Library.Configuration);

            var favorites = PageCache.GetSavedPages();
            // Reverses the stored order, so the entries at the end of the saved list are listed
            // first.
            favorites.Reverse();

            if (favorites == null || favorites.Count == 0)
            {
                return;
            }

            var header = new NavigationFavoriteTitleItem()
            {
                Title = "Recent Favorites"
            };

            navigationItems.Add(header);

            for (var i = 0; i < favorites.Count; i++)
            {
                var page = favorites[i];

                // Each favorite stores only a title, so its full URL is rebuilt from the
                // configured game and that title.
                var pageUrl = APIHelper.GetPageUrl(Library.Configuration.Game, page.title);

                var navItem = new NavigationFavoritePageItem()
                {
                    Title = page.title,
                    PageUrl = pageUrl
                };

                navigationItems.Add(navItem);

                // The loop stops after index 2. With five saved pages, for example, only indexes
                // 0, 1 and 2 are added, which gives three rows.
                if (i == 2)
                {
                    break;
                }
            }

            // The "view all" row is added whenever at least one favorite exists, even if there are
            // three or fewer.
            var viewAllButton = new NavigationViewAllFavoritesItem()
            {
                Title = "View all favorites..."
            };

            navigationItems.Add(viewAllButton);
        }

        void InitializeSourceDownloads()
        {
            // Only the home screen downloads styles and scripts, so other navigation screens use
            // whatever files are already on disk.
            if (!(this is HomeActivity))
            {
                return;
            }

            // The downloads run on a pool thread and are not awaited, so OnResume returns before
            // the files are written.
            System.Threading.ThreadPool.QueueUserWorkItem(o =>
            {
                APIHelper.DownloadJsCss(Library.Configuration.CustomCssUrl, Library.LocalCssFileName);
                APIHelper.DownloadJsCss(Library.Configuration.GlobalCssUrl, Library.GlobalCssFileName);
                APIHelper.DownloadJsCss(Library.Configuration.CustomJsUrl, Library.LocalJsFileName);
                APIHelper.DownloadJsCss(Library.Configuration.GlobalJsUrl, Library.GlobalJsFileName);

                // Developer variants are fetched only when debug mode is on. The long-press
                // gesture in OnNavigationItemLongClicked toggles that mode.
                if (DebugUtils.IsDebugMode(this))
                {
                    APIHelper.DownloadJsCss(Library.Configuration.DeveloperCssUrl, Library.LocalCssDevFileName);
                    APIHelper.DownloadJsCss(Library.Configuration.DeveloperGlobalCssUrl, Library.GlobalCssDevFileName);
                    APIHelper.DownloadJsCss(Library.Configuration.DeveloperJsUrl, Library.LocalJsDevFileName);
                    APIHelper.DownloadJsCss(Library.Configuration.DeveloperGlobalJsUrl, Library.GlobalJsDevFileName);
                }
            });
        }

        /// <summary>
        /// Adds one section per sidebar present in the home data: a title row, then one link row
        /// per sidebar link. The general sidebar comes first and the Calralia sidebar second. A
        /// null response adds nothing.
        /// </summary>
        void InitializeWithResponse(List<NavigationItem> navigationItems)
        {
            if (HomePageResponse == null)
            {
                return;
            }

            if (HomePageResponse.SideBar != null)
            {
                var header = new NavigationTitleItem()
                {
                    Title = HomePageResponse.SideBar.SidebarTitle
                };

                navigationItems.Add(header);

                foreach (var link in HomePageResponse.SideBar.SidebarLinks)
                {
                    var item = new NavigationPageLinkItem()
                    {
                        Title = link.Title,
                        ImageUrl = link.ImageURL,
                        PageUrl = link.LinkURL
                    };

                    navigationItems.Add(item);
                }
            }

            if (HomePageResponse.CalraliaSideBar != null)
            {
                var header = new NavigationTitleItem()
                {
                    Title = HomePageResponse.CalraliaSideBar.SidebarTitle
                };

                navigationItems.Add(header);

                foreach (var link in HomePageResponse.CalraliaSideBar.SidebarLinks)
                {
                    var item = new NavigationPageLinkItem()
                    {
                        Title = link.Title,
                        ImageUrl = link.ImageURL,
                        PageUrl = link.LinkURL
                    };

                    navigationItems.Add(item);
                }
            }
        }

        /// <summary>
        /// Lets subclasses re-run the fetch, for example from a retry button. A new request is made
        /// only while the shared response is still null.
        /// </summary>
        protected void RetryHomePage()
        {
            InitializeHomeNavigation();
        }

        void InitializeHomeNavigation()
        {
            try
            {
                // A response already held from an earlier fetch is reused synchronously, with no
                // network call.
                if (HomePageResponse == null)
                {

                    System.Threading.ThreadPool.QueueUserWorkItem(o =>
                    {
                        // The result is written straight into the static field from the pool
                        // thread. The UI-thread callback below reads it afterwards.
                        var success = APIHelper.GetHomePageResponse(Library.Configuration.HomeJsonUrl, out HomePageResponse);
                        // The hook runs on the UI thread even when the fetch failed, so subclasses
                        // can show an offline state. The drawer is still rebuilt, with just Home
                        // and favorites if no response is held.
                        RunOnUiThread(() =>
                        {
                            OnHomePageResponseReceived(success);

                            if (!success)
                            {
                                Logger.Warn("NavigationActivity => HomePageResponse not received successfully.");
                            }
                        });
                    });
                }
                else
                {
                    OnHomePageResponseReceived(true);
                }
            }
            catch (Exception ex)
            {
                // Only exceptions thrown while queuing or during the synchronous path land here.
                // Failures inside the pool-thread work are not caught by this block.
                Logger.Warn("NavigationActivity => InitializeHomeNavigation() failed", ex);
            }


        }

        /// <summary>
        /// Fills a new list on a pool thread, then attaches it with a fresh adapter on the UI
        /// thread, so the list the current adapter holds is never changed. Order is fixed: Home
        /// header, favorites, then sidebar sections.
        /// </summary>
        public void UpdateNavigation()
        {
            System.Threading.ThreadPool.QueueUserWorkItem(o =>
            {
                var navigationItems = new List<NavigationItem>();

                var header = new NavigationHeaderItem()
                {
                    Title = "Home"
                };

                navigationItems.Add(header);

                // Both helpers only append to the local list, so running them off the UI thread
                // never touches the list the visible adapter holds.
                InitializePageCache(navigationItems);
                InitializeWithResponse(navigationItems);

                RunOnUiThread(() =>
                {
                    // The field is replaced together with the adapter, keeping click positions and
                    // the item list in step.
                    _navigationItems = navigationItems;
                    var adapter = new CustomAdapter(navigationItems);
                    adapter.ItemClick += OnNavigationItemClicked;
                    adapter.ItemLongClick += OnNavigationItemLongClicked;
                    _navigationRecycler.SetAdapter(adapter);
                });
            });
        }

        /// <summary>
        /// Closes the drawer, then on the home screen counts long presses: three within 4 seconds
        /// of the first toggle debug mode. For example, presses at 0 s (window start, count 0), 1 s
        /// (count 1) and 2 s (count 2) toggle it. The window start is not moved by counted presses,
        /// so a press at 5 s restarts the count.
        /// </summary>
        void OnNavigationItemLongClicked(object sender, EventArgs e)
        {
            _drawer.CloseDrawers();

            if (!(this is HomeActivity))
            {
                return;
            }

            //Debug enable click
            if ((DateTime.Now - _lastDevClick).TotalSeconds > 4)
            {
                _lastDevClick = DateTime.Now;
                _devClicks = 0;
                Logger.Info("NavigationActivity => Not within 4 seconds...");
                return;
            }
            // A first press after app start always restarts the window, because the default
            // timestamp is far in the past.
            _devClicks += 1;

            if (_devClicks >= 2)
            {
                DebugUtils.SetDebugMode(this);
                _devClicks = 0;
                Logger.Info("NavigationActivity => Debug mode toggle!");
            }
        }

        void OnNavigationItemClicked(object sender, int position)
        {
            // Positions come from the adapter built over this same list, so indexing is aligned.
            var item = _navigationItems[position];

            _drawer.CloseDrawers();

            if (item is NavigationHeaderItem)
            {
                // Tapping Home on the home screen only closes the drawer.
                if (this is HomeActivity)
                {
                    return;
                }

                // The flags clear the current task and start the home screen fresh, dropping the
                // page screens stacked above it.
                var intent = new Intent(this, typeof(HomeActivity));
                intent.SetFlags(
                    ActivityFlags.NewTask |
                    ActivityFlags.ClearTop |
                    ActivityFlags.ClearTask);
                StartActivity(intent);
            }
            else if (item is NavigationPageLinkItem)
            {
                var linkItem = item as NavigationPageLinkItem;

                var game = APIHelper.GetGameFromURL(linkItem.PageUrl);

                // Wiki links whose game part is not "www" open inside the app's page screen. All
                // other links go to an external viewer chosen by the system.
                if (game != "www" && linkItem.PageUrl.ToLower().IndexOf("wikisite.example") >= 0)
                {
                    var intent = new Intent(this, typeof(PageActivity));
                    intent.PutExtra(PageActivity.KeyPageUrl, linkItem.PageUrl);
                    StartActivity(intent);
                }
                else
                {
                    var intent = new Intent(Intent.ActionView);
                    intent.SetData(Net.Uri.Parse(linkItem.PageUrl));
                    StartActivity(intent);
                }
            }
            else if (item is NavigationFavoritePageItem)
            {
                // The favorite's URL is rebuilt from its title here rather than read from the
                // item's stored PageUrl.
                var fullUrl = APIHelper.GetPageUrl(Library.Configuration.Game, item.Title);

                var intent = new Intent(this, typeof(PageActivity));
                intent.PutExtra(PageActivity.KeyPageUrl, fullUrl);
                StartActivity(intent);
            }
            else if (item is NavigationViewAllFavoritesItem)
            {
                var intent = new Intent(this, typeof(FavoritesActivity));
                StartActivity(intent);
            }
        }

        /// <summary>
        /// The base version only rebuilds the drawer, and overrides must call it to keep the drawer
        /// filled.
        /// </summary>
        protected virtual void OnHomePageResponseReceived(bool success)
        {
            UpdateNavigation();
        }

        /// <summary>
        /// Subclasses must return a real layout id, because the drawer lookups in OnCreate depend
        /// on it.
        /// </summary>
        protected virtual int OnSetContentView()
        {
            return 0;
        }

        /// <summary>
        /// The adapter keeps the list reference it was given, not a copy; UpdateNavigation gives
        /// each new adapter a new list.
        /// </summary>
        class CustomAdapter : RecyclerView.Adapter
        {
            /// <summary>
            /// Favorite pages and the "view all" row share FavoriteViewType, which has no case of
            /// its own and so uses the default layout and binding: plain text with the icon hidden.
            /// </summary>
            const int HeaderViewType = 0;
            const int TitleViewType = 1;
            const int LinkViewType = 2;
            const int FavoriteViewType = 3;
            const int FavoriteTitleViewType = 4;

            /// <summary>
            /// Replaced by the constructor with the caller's list, which is kept by reference.
            /// </summary>
            List<NavigationItem> _items = new List<NavigationItem>();

            public event EventHandler<int> ItemClick;
            public event EventHandler ItemLongClick;

            public CustomAdapter(List<NavigationItem> items)
            {
                _items = items;
            }

            /// <summary>
            /// Swaps the list in place and redraws. UpdateNavigation does not use this and builds a
            /// new adapter instead.
            /// </summary>
            public void UpdateItems(List<NavigationItem> items)
            {
                _items = items;
                NotifyDataSetChanged();
            }

            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                View v;

                switch (viewType)
                {
                    case HeaderViewType:
                        v = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.NavigationHeader, parent, false);
                        return new NavigationHeaderViewHolder(v, OnClick, OnLongClick);
                    case TitleViewType:
                    // Both title kinds share one layout, and they differ only in how
                    // OnBindViewHolder sets the icon.
                    case FavoriteTitleViewType:
                        v = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.NavigationTitleListItem, parent, false);
                        return new NavigationTitleViewHolder(v);
                    // Link and favorite rows get a click handler, while title rows get no handler
                    // and cannot be tapped.
                    default:
                        v = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.NavigationListItem, parent, false);
                        return new NavigationItemViewHolder(v, OnClick);
                }
            }

            /// <summary>
            /// Branches on the same view type used to create the holder, so each cast matches the
            /// holder type that OnCreateViewHolder built.
            /// </summary>
            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                var item = _items[position];

                switch (GetItemViewType(position))
                {
                    case HeaderViewType:
                        var header = item as NavigationHeaderItem;
                        var hh = holder as NavigationHeaderViewHolder;
                        hh.Title.Text = header.Title;
                        break;
                    case TitleViewType:
                        var title = item as NavigationTitleItem;
                        var th = holder as NavigationTitleViewHolder;
                        th.Title.Text = title.Title;
                        th.Icon.Visibility = ViewStates.Gone;
                        break;
                    case FavoriteTitleViewType:
                        var favTitle = item as NavigationFavoriteTitleItem;
                        var ft = holder as NavigationTitleViewHolder;
                        ft.Title.Text = favTitle.Title;
                        ft.Icon.Visibility = ViewStates.Visible;
                        ft.Icon.CenterInsideFit(Resource.Drawable.ic_action_toggle_star);
                        var color = ft.Icon.Resources.GetColor(Resource.Color.navigation_favorite_star);
                        ft.Icon.SetColorFilter(color, global::Android.Graphics.PorterDuff.Mode.SrcIn);
                        break;
                    case LinkViewType:
                        var linkItem = item as NavigationPageLinkItem;
                        var vh = holder as NavigationItemViewHolder;
                        vh.Title.Text = linkItem.Title;
                        vh.Icon.Visibility = ViewStates.Visible;

                        // With a network, the link icon is loaded without caching so fresh images
                        // show. Offline, the cached loader is used so previously fetched icons can
                        // still appear.
                        if (AndroidUtils.IsNetworkAvailable(vh.Icon.Context))
                        {
                            vh.Icon.CenterInsideFitWithNoCaching(linkItem.ImageUrl);
                        }
                        else
                        {
                            vh.Icon.CenterInsideFit(linkItem.ImageUrl);
                        }

                        break;
                    default:
                        var defaultItem = holder as NavigationItemViewHolder;
                        defaultItem.Title.Text = item.Title;
                        defaultItem.Icon.Visibility = ViewStates.Gone;
                        break;
                }
            }

            /// <summary>
            /// The checks run in order and the first match wins. A type matching none of them is
            /// shown as a plain title row.
            /// </summary>
            public override int GetItemViewType(int position)
            {
                var item = _items[position];

                if (item is NavigationHeaderItem)
                {
                    return HeaderViewType;
                }
                else if (item is NavigationTitleItem)
                {
                    return TitleViewType;
                }
                else if (item is NavigationPageLinkItem)
                {
                    return LinkViewType;
                }
                else if (item is NavigationFavoritePageItem)
                {
                    return FavoriteViewType;
                }
                else if (item is NavigationViewAllFavoritesItem)
                {
                    return FavoriteViewType;
                }
                else if (item is NavigationFavoriteTitleItem)
                {
                    return FavoriteTitleViewType;
                }

                return TitleViewType;
            }

            public override int ItemCount
            {
                get
                {
                    return _items.Count;
                }
            }

            /// <summary>
            /// Adapts the holder's position-based callback to the ItemClick event, and does nothing
            /// when there is no subscriber.
            /// </summary>
            void OnClick(int position)
            {
                if (ItemClick != null)
                {
                    ItemClick(this, position);
                }
            }

            /// <summary>
            /// Only the header holder receives this long-click callback, so the debug gesture works
            /// on the Home row alone.
            /// </summary>
            void OnLongClick()
            {
                if (ItemLongClick != null)
                {
                    ItemLongClick(this, null);
                }
            }
        }

        /// <summary>
        /// The header row forwards both tap and long press to the adapter, using the holder's
        /// current adapter position.
        /// </summary>
        class NavigationHeaderViewHolder : RecyclerView.ViewHolder
        {
            public TextView Title;

            public NavigationHeaderViewHolder(View v, Action<int> click, Action longClick) : base(v)
            {
                Title = v.FindViewById<TextView>(Resource.Id.navigationHeaderTitle);

                v.Click += (sender, e) =>
                {
                    click(base.AdapterPosition);
                };

                v.LongClick += (sender, e) =>
                {
                    longClick();
                };
            }
        }

        /// <summary>
        /// Used for links, favorites and the "view all" row, and it forwards taps only.
        /// </summary>
        class NavigationItemViewHolder : RecyclerView.ViewHolder
        {
            public TextView Title;
            public ImageView Icon;

            public NavigationItemViewHolder(View v, Action<int> listener) : base(v)
            {
                v.Click += (sender, e) => listener(base.AdapterPosition);
                Title = v.FindViewById<TextView>(Resource.Id.navigationItemTitle);
                Icon = v.FindViewById<ImageView>(Resource.Id.navigationItemIcon);
            }
        }

        /// <summary>
        /// Section heading rows, which have no click handlers.
        /// </summary>
        class NavigationTitleViewHolder : RecyclerView.ViewHolder
        {
            public TextView Title;
            public ImageView Icon;

            public NavigationTitleViewHolder(View v) : base(v)
            {
                Title = v.FindViewById<TextView>(Resource.Id.navigationTitleTitle);
                Icon = v.FindViewById<ImageView>(Resource.Id.navigationTitleIcon);
            }
        }
    }
}

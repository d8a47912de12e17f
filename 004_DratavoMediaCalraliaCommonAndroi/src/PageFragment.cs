/*
 * Shows one page in a WebView inside a fragment. The page URL comes in through the fragment
 * arguments, with any text after the first '#' kept as an anchor. DownloadPage fetches the Page
 * object on a thread-pool thread with APIHelper.GetPage, then hops back to the UI thread. There
 * LoadPage wraps the page HTML with stylesheet and script tags, loads it into the WebView and
 * fills the hosting PageActivity's table-of-contents list. The fields _page, _isCached and
 * _pageLoaded are shared between worker threads and UI callbacks. Menu actions share the page,
 * toggle it as a favorite through PageCache, or start a find-in-page action mode for which the
 * fragment itself is the callback.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;

using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Support.V4.Widget;
using Android.Support.V7.View;
using Android.Support.V7.Widget;
using Android.Support.V7.Widget.Helper;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Webkit;
using Android.Widget;

using Dratavo.Media.Common;
using Dratavo.Media.Common.Android;
using Dratavo.Media.Calralia.Common.Models;
using Java.Lang;

using PCLStorage;
using Console = System.Console;
using Math = Java.Lang.Math;
using Fragment = Android.Support.V4.App.Fragment;
using ActionMode = Android.Support.V7.View.ActionMode;

using Dratavo.Media.Common.Android.Ads;

namespace Dratavo.Media.Calralia.Common.Android
{
	public class PageFragment : Fragment, ActionMode.ICallback
	{
		/// <summary>
		/// Null until the first successful fetch; GetPage assigns it on a worker thread through its
		/// out parameter, and after that DownloadPage reuses it instead of fetching again.
		/// </summary>
		Page _page;

		WebView _webView;

		/// <summary>
		/// Full URL as given, including any '#' fragment; it is both the fetch key and the text
		/// shared by the share action.
		/// </summary>
		string _pageUrl;

		/// <summary>
		/// Text after the first '#' of the URL; ScrollToAnchor falls back to it when called without
		/// an anchor.
		/// </summary>
		string _pageAnchor;

		/// <summary>
		/// Whether PageCache already holds the page; it picks the favorite icon and title and
		/// decides whether the toggle removes or saves.
		/// </summary>
		bool _isCached;

		ActionMode _findInPageActionMode;

		FindInPageActionProvider _findInPageActionProvider;

		NestedScrollView _nestedScrollView;

		View _disconnectedPlaceholder;

		/// <summary>
		/// Null when the layout has no atf_ad view; when present, its height is added to
		/// table-of-contents scroll targets.
		/// </summary>
		AdView AtfAdView { get; set; }

		/// <summary>
		/// Set once LoadPage has rendered the HTML, so later DownloadPage calls only record a view;
		/// cleared on configuration change to force a re-render.
		/// </summary>
		bool _pageLoaded;

		PageActivity PageActivity => Activity as PageActivity;

		public PageFragment()
		{
		}

		public WebView WebView => _webView;

		public Page Page => _page;

		/// <summary>
		/// Returns null for a null or empty URL. For "x#Sec_1" the anchor is "Sec_1", and for
		/// "x#a#b" it is "a#b". For "x#" the anchor is empty, so no anchor key is stored.
		/// </summary>
		public static PageFragment NewInstance(string pageUrl)
		{
			if(string.IsNullOrEmpty(pageUrl))
				return null;

			var pageFragment = new PageFragment();

			var arguments = new Bundle();

			arguments.PutString("pageUrl", pageUrl);

			if(pageUrl.Contains("#"))
			{
				var pageAnchor = pageUrl.IndexOf('#');

				var formattedPageAnchor = pageUrl.Substring(pageAnchor + 1);

				if(!string.IsNullOrEmpty(formattedPageAnchor))
					arguments.PutString("pageAnchor", formattedPageAnchor);
			}

			Logger.Info($"New page fragment: {pageUrl}");

			pageFragment.Arguments = arguments;

			return pageFragment;
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			// Without a URL there is nothing to show, so the fragment pops itself off the back
			// stack and leaves _pageUrl null.
			if(Arguments == null || !Arguments.ContainsKey("pageUrl"))
			{
				Activity.SupportFragmentManager.PopBackStack();

				return;
			}

			if(Arguments.ContainsKey("pageAnchor"))
			{
				_pageAnchor = Arguments.GetString("pageAnchor");
			}

			// Needed for OnCreateOptionsMenu and OnOptionsItemSelected to be called for this
			// fragment.
			HasOptionsMenu = true;
			
			_pageUrl = Arguments.GetString("pageUrl");
		}

		public override void OnResume()
		{
			base.OnResume();

			// DownloadPage runs on every resume; it only fetches and renders while _pageLoaded is
			// false.
			_webView.OnResume();
			
			DownloadPage();
		}

		public override void OnPause()
		{
			base.OnPause();

			_webView.OnPause();
		}

		public override void OnConfigurationChanged(Configuration newConfig)
		{
			base.OnConfigurationChanged(newConfig);

			// _page is kept, so the re-render after a configuration change skips the network and
			// only rebuilds the HTML.
			_pageLoaded = false;

			DownloadPage();
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
										  Bundle savedInstanceState)
		{
			var view = inflater.Inflate(Resource.Layout.FragmentPage, container, false);
			
			_nestedScrollView = view.FindViewById<NestedScrollView>(Resource.Id.nestedScrollView);

			AtfAdView = view.FindViewById<AdView>(Resource.Id.atf_ad);
			
			// The chrome client raises TableClick with a table's HTML and TableOfContentsScroll
			// with a vertical position; both are handled below.
			var customWebChromeClient = new CustomWebChromeClient(Activity);
			customWebChromeClient.TableClick += OnTableClicked;
			customWebChromeClient.TableOfContentsScroll += OnTableOfContentsScrolled;

			_webView = view.FindViewById<WebView>(Resource.Id.webView);
			_webView.SetWebChromeClient(customWebChromeClient);
			_webView.Settings.JavaScriptEnabled = true;
		    _webView.Settings.DefaultTextEncodingName = "utf-8";
		    // The setting exists from API 16. Setting it to false keeps scripts in this file-URL
		    // page from reading content of any origin.
		    if (Build.VERSION.SdkInt >= BuildVersionCodes.JellyBean)
		    {
                _webView.Settings.AllowUniversalAccessFromFileURLs = false;
		    }

			// The list belongs to the activity, so Activity must be a PageActivity here; its
			// adapter is set later, in LoadPage.
			PageActivity.TableOfContentsRecycler.HasFixedSize = true;
			PageActivity.TableOfContentsRecycler.SetLayoutManager(new LinearLayoutManager(Activity));

			_disconnectedPlaceholder = view.FindViewById(Resource.Id.disconnectedPlaceholder);

			var title = view.FindViewById<TextView>(Resource.Id.disconnectedTitle);
			title.Text = "Unable to load this page.";

			var disconnectedRetry = view.FindViewById<Button>(Resource.Id.disconnectedRetry);
			// Retrying works because _pageLoaded is still false, so DownloadPage shows the WebView
			// again and fetches.
			disconnectedRetry.Click += (sender, e) => { DownloadPage(); };

			return view;
		}

		void OnTableClicked(object sender, string html)
		{
			try
			{		
				// Any exception is logged as a warning and the click is dropped; a null _page
				// would throw here. CommitAllowingStateLoss lets the dialog be added even after
				// the activity state was saved.
				var tableDialogFragment = TableDialogFragment.NewInstance(html, _page.title);

				FragmentManager.BeginTransaction().Add(tableDialogFragment, null).CommitAllowingStateLoss();
            }
			catch(System.Exception e)
			{
				Logger.Warn(e);
			}
		}

		void DownloadPage()
		{
			try
			{
				if(_pageLoaded)
				{
					AnalyticsHelper.TrackView("Page/" + _page.title);

					return;
				}

				// Hides a placeholder left by an earlier failure before the fetch starts.
				DisplayPage();

				ThreadPool.QueueUserWorkItem((o) =>
				{
					bool success;
				
					// A page kept from an earlier fetch, for example after a configuration change,
					// is rendered without another request.
					if(_page != null)
					{
						Logger.Info("PageFragment => DownloadPage - Already had page downloaded.");

						success = true;
					}
					else
					{
						success = APIHelper.GetPage(_pageUrl, out _page);
					}

					// Activity is read once; it is null if the fragment was detached during the
					// fetch, and the result is then not shown, though _page stays set.
					var activity = Activity;

					if(activity == null)
						return;
					
					if(success && _page != null)
					{
						// If the page is already a favorite and the device is online, the fetched
						// page is saved again through PageCache.
						_isCached = PageCache.IsPageCached(_page);

						if(_isCached && AndroidUtils.IsNetworkAvailable(activity))
						{
							PageCache.SavePage(_page);
						}
						
						activity.RunOnUiThread(() =>
						{
							LoadPage();
						});
					}
					else
					{
						// On failure, offline leads to the placeholder with its retry button;
						// online leads to a toast and closes the whole activity.
						if(!AndroidUtils.IsNetworkAvailable(activity))
						{
							activity.RunOnUiThread(() =>
							{
								DisplayDisconnectedPlaceholder();
							});

							return;
						}

						activity.RunOnUiThread(() =>
						{
							Toast.MakeText(activity, "Page could not be loaded.", ToastLength.Short).Show();
						
							activity.Finish();
						});
					}
				});
			}
			catch(System.Exception e)
			{
				// Only catches exceptions thrown before the work item is queued; exceptions inside
				// the queued lambda are not caught here.
				Toast.MakeText(Context, "The page failed to load. Please re-navigate to this page to reattempt to view this page. We are sorry for the inconvience.", ToastLength.Long).Show();

				Logger.Error("Failed to download page.", e);
			}
		}

		public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
		{
			inflater.Inflate(Resource.Menu.PageMenu, menu);

			// Calling InvalidateOptionsMenu after loading or toggling reruns this method, so the
			// icon follows _isCached.
			if(_isCached)
			{
				menu.FindItem(Resource.Id.actionToggleFavorite).SetIcon(Resource.Drawable.ic_action_toggle_star);
				menu.FindItem(Resource.Id.actionToggleFavorite).SetTitle("Remove from Favorites");
			}
			else
			{
				menu.FindItem(Resource.Id.actionToggleFavorite).SetIcon(Resource.Drawable.ic_action_toggle_star_outline);
				menu.FindItem(Resource.Id.actionToggleFavorite).SetTitle("Add to Favorites");
			}
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			if(item.ItemId == Resource.Id.actionShare)
			{
				if(_page == null)
				{
					Toast.MakeText(Activity, "Unable to perform this action.", ToastLength.Short).Show();

					return true;
				}

				var sendIntent = new Intent();
				sendIntent.SetAction(Intent.ActionSend);
				sendIntent.SetType("text/plain");
				sendIntent.PutExtra(Intent.ExtraText, _pageUrl);
				// The subject is the title-cased configured game name followed by the page title.
				sendIntent.PutExtra(Intent.ExtraSubject, $"{AndroidUtils.ToTitleCase(Library.Configuration.Game)} {_page.title}");

				StartActivity(Intent.CreateChooser(sendIntent, "Share page to..."));
				
				AnalyticsHelper.TrackEvent("Click", "Share", _page.title);

				return true;
			}

			if(item.ItemId == Resource.Id.actionToggleFavorite)
			{
				if(_page == null)
				{
					Toast.MakeText(Activity, "Unable to perform this action.", ToastLength.Short).Show();

					return true;
				}
				
				// Activity is captured before queuing, so every callback below uses this same
				// instance.
				var activity = Activity;

				ThreadPool.QueueUserWorkItem((o) =>
				{
					// Reads _isCached when the work runs; the flag changes only on the UI thread
					// and only on success.
					if(_isCached)
					{
						var success = PageCache.RemovePage(_page);
						
						activity.RunOnUiThread(() =>
						{
							if(success)
							{
								_isCached = false;
								Toast.MakeText(activity, "Page has been removed as a favorite.", ToastLength.Short).Show();
								AnalyticsHelper.TrackEvent("Favorite", "Removed", _page.title);
								// The hosting activity is cast to NavigationActivity so that
								// UpdateNavigation can be called after the change.
								var navigationActivity = activity as NavigationActivity;
								navigationActivity.UpdateNavigation();
							}
							else
							{
								Toast.MakeText(activity, "Failed to remove page as a favorite.", ToastLength.Short).Show();
							}

							// Runs on both success and failure, so the menu re-reads _isCached.
							activity.InvalidateOptionsMenu();
						});
					}
					else
					{
						var success = PageCache.SavePage(_page);
						
						activity.RunOnUiThread(() =>
						{
							if(success)
							{
								_isCached = true;
								Toast.MakeText(activity, "Page has been added as a favorite.", ToastLength.Short).Show();
								AnalyticsHelper.TrackEvent("Favorite", "Added", _page.title);
								var navigationActivity = activity as NavigationActivity;
								navigationActivity.UpdateNavigation();
							}
							else
							{
								Toast.MakeText(activity, "Failed to add page as a favorite.", ToastLength.Short).Show();
							}

							activity.InvalidateOptionsMenu();
						});
					}
				});

				return true;
			}

			if(item.ItemId == Resource.Id.actionFindInPage)
			{
				if(_page == null)
				{
					Toast.MakeText(Activity, "Unable to perform this action.", ToastLength.Short).Show();

					return true;
				}
				
				ShowFindInPage();

				return true;
			}

			return base.OnOptionsItemSelected(item);
		}
		 
		/// <summary>
		/// Runs on the UI thread with _page set; it sets the title and the list adapter, renders
		/// the HTML and marks the page loaded.
		/// </summary>
		void LoadPage()
		{
			if(PageActivity.SupportActionBar != null)
			{
			    PageActivity.SupportActionBar.Title = _page.title;
			}

			var localCssName = Library.LocalCssFileName;
			var globalCssName = Library.GlobalCssFileName;
			var localJsName = Library.LocalJsFileName;
			var globalJsName = Library.GlobalJsFileName;

          // In debug mode all four asset names are swapped for their dev variants.
          if (DebugUtils.IsDebugMode(Activity))
          {
              localCssName = Library.LocalCssDevFileName;
              globalCssName = Library.GlobalCssDevFileName;
              localJsName = Library.LocalJsDevFileName;
              globalJsName = Library.GlobalJsDevFileName;
          }

          var sb = new StringBuilder();
			sb.Append( @"<html><head><meta http-equiv='Content-Type' content='text/html' charset='utf-8' />");
			// The stylesheet hrefs are relative, so they resolve against the local-storage base
			// URL passed to LoadDataWithBaseURL. jQuery comes from the app assets, and the two
			// scripts use absolute file URLs into local storage.
			sb.Append($@"<link href='{globalCssName}' type='text/css' rel='stylesheet'/>");
			sb.Append($@"<link href='{localCssName}' type='text/css' rel='stylesheet'/>");
			sb.Append(@"<script src='file:///android_asset/jquery.min.js'></script>");
		    sb.Append($@"<script src='file:///{FileSystem.Current.LocalStorage.Path}/{globalJsName}'></script>");
			sb.Append($@"<script src='file:///{FileSystem.Current.LocalStorage.Path}/{localJsName}'></script>");
			sb.Append(@"</head>");
			// The page HTML is appended straight after the head; no body element is added here.
			sb.Append(_page.text.HTML);
			sb.Append(@"</html>");

			var adapter = new CustomAdapter(_page);
			adapter.ItemClick += OnTableOfContentsItemClicked;

			if(PageActivity.TableOfContentsRecycler != null)
			{
				PageActivity.TableOfContentsRecycler.SetAdapter(adapter);
			}
			
			Activity.InvalidateOptionsMenu();

            _webView.SetWebViewClient(new CustomWebViewClient(Activity, _page.title, this));
			_webView.LoadDataWithBaseURL("file:///" + FileSystem.Current.LocalStorage.Path + "/", sb.ToString(), "text/html", "utf-8", null);
			// Defines a global JavaScript variable holding the configured game name for the page
			// scripts.
			_webView.LoadUrl(string.Format($"javascript: var currentWikiDomain = '{Library.Configuration.Game}';"));

			_pageLoaded = true;

			AnalyticsHelper.TrackView("Page/" + _page.title);
		}

		void OnTableOfContentsItemClicked(object sender, int position)
		{
			(Activity as NavigationActivity).DrawerLayout.CloseDrawer(PageActivity.TableOfContents);

			// The position indexes _page.sections, the same list the adapter binds, so rows and
			// sections line up.
			var section = _page.sections[position];

			Logger.Info("PageFragment => OnTableOfContentsItemSelected() title: " + section.line + ", anchor: " + section.anchor);

			ScrollToAnchor(section.anchor);

			AnalyticsHelper.TrackEvent("Click", "TOC", _page.title + section.anchor);
		}

		/// <summary>
		/// An explicit anchor scrolls after 100 ms. With no argument the URL anchor is used after
		/// 1000 ms, and with neither nothing happens. Scrolling calls the page's scrollAnchor
		/// function.
		/// </summary>
		public void ScrollToAnchor(string anchor = null)
		{
			var delay = 100;

			if(anchor == null && _pageAnchor != null)
			{
				anchor = _pageAnchor;
				delay = 1000;
			}
			else if(anchor == null)
			{
				return;
			}

			new Handler().PostDelayed(() =>
			{
				_webView.LoadUrl(string.Format("javascript:scrollAnchor('{0}');", anchor));
			}, delay);
		}

		void OnTableOfContentsScrolled(object sender, int scrollTo)
		{
			if(Activity == null)
				return;
			
			// Scales the position by screen density. For example, 200 at density 2.0 gives 400,
			// and a 100 px ad above it makes the target 500.
			var scaledPosition = (int)(scrollTo * Resources.DisplayMetrics.Density);

			if(AtfAdView != null)
				scaledPosition += AtfAdView.Height;

			_nestedScrollView.ScrollTo(_nestedScrollView.ScrollX, scaledPosition);
		}

		/// <summary>
		/// The provider must exist before StartSupportActionMode, because that call runs
		/// OnCreateActionMode, which attaches the provider to the menu item.
		/// </summary>
		public void ShowFindInPage()
		{
			var context = Activity as PageActivity;

			_findInPageActionProvider = new FindInPageActionProvider(context);

			try
			{
				_findInPageActionMode = context.StartSupportActionMode(this);
			}
			catch(System.Exception e)
			{
				Logger.Warn(e);
			}
		}

		/// <summary>
		/// Returns whether a find session was open. Finish leads to OnDestroyActionMode, which
		/// clears the field and the match highlights.
		/// </summary>
		public bool CloseFindInPage()
		{
			if(_findInPageActionMode != null)
			{
				_findInPageActionMode.Finish();

				return true;
			}

			return false;
		}

		void DisplayDisconnectedPlaceholder()
		{
			_webView.Visibility = ViewStates.Gone;
			_disconnectedPlaceholder.Visibility = ViewStates.Visible;
		}

		void DisplayPage()
		{
			_disconnectedPlaceholder.Visibility = ViewStates.Gone;
			_webView.Visibility = ViewStates.Visible;
		}

		public bool OnCreateActionMode(ActionMode mode, IMenu menu)
		{
			var findInPage = menu.Add(Resource.String.action_find_in_page);

			MenuItemCompat.SetActionProvider(findInPage, _findInPageActionProvider);

			// SetStatusBarColor exists only from Lollipop on; failures are only logged.
			if(Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
			{
				try
				{
					Activity.Window.SetStatusBarColor(Resources.GetColor(Resource.Color.primaryDark));
				}
				catch(System.Exception e)
				{
					Logger.Warn(e);
				}
			}

			// Returning true lets the action mode start.
			return true;
		}

		public bool OnActionItemClicked(ActionMode mode, IMenuItem item)
		{
			// No item is handled here; the action provider owns the find UI.
			return false;
		}

		public void OnDestroyActionMode(ActionMode mode)
		{
			_findInPageActionMode = null;

			_webView.ClearMatches();
		}

		public bool OnPrepareActionMode(ActionMode mode, IMenu menu)
		{
			// False tells the framework the menu was not changed.
			return false;
		}

		/// <summary>
		/// One row per page section. A number containing '.', such as "2.1", gets MenuItemViewType
		/// and the TocMenuListItem layout. A number without one, such as "2", gets
		/// SubMenuItemViewType and the TocSubMenuListItem layout.
		/// </summary>
		class CustomAdapter : RecyclerView.Adapter
		{
			const int SubMenuItemViewType = 0;

			const int MenuItemViewType = 1;

			public event EventHandler<int> ItemClick;

			Page _page;

			public CustomAdapter(Page page)
			{
				_page = page;
			}

			public override RecyclerView.ViewHolder OnCreateViewHolder (ViewGroup parent, int viewType)
			{
				switch(viewType)
				{
					case SubMenuItemViewType:
						var subMenuView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.TocSubMenuListItem, parent, false);

						return new SubMenuItemViewHolder(subMenuView, OnClick);
					case MenuItemViewType:
						var menuView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.TocMenuListItem, parent, false);

						return new MenuItemViewHolder(menuView, OnClick);
				}

				// Reached only for an unknown view type, which GetItemViewType never returns.
				return null;
			}

			public override void OnBindViewHolder(RecyclerView.ViewHolder viewHolder, int position)
			{
				var item = _page.sections[position];

				// For number "2.1" and line "History" this gives "2.1 - History", and it is parsed
				// as HTML so markup in the line renders.
				var text = $"{item.number} - {item.line}";

				var type = GetItemViewType(position);
				
				if(type == SubMenuItemViewType)
				{
					var holder = viewHolder as SubMenuItemViewHolder;

					holder.Title.TextFormatted = Html.FromHtml(text);
				}
				else
				{
					var holder = viewHolder as MenuItemViewHolder;

					holder.Title.TextFormatted = Html.FromHtml(text);
				}
			}

			public override int GetItemViewType(int position)
			{
				var item = _page.sections[position];
				
				return item.number.Contains(".") ? MenuItemViewType : SubMenuItemViewType;
			}

			public override int ItemCount
			{
				get
				{
					return _page.sections.Count;
				}
			}

			/// <summary>
			/// Forwards the row position to subscribers, such as OnTableOfContentsItemClicked; it
			/// does nothing when there are none.
			/// </summary>
			void OnClick(int position)
			{
				if(ItemClick != null)
					ItemClick(this, position);
			}
		}

		class SubMenuItemViewHolder : RecyclerView.ViewHolder
		{
			public TextView Title;

			public SubMenuItemViewHolder (View v, Action<int> listener) : base (v)
			{
				Title = v.FindViewById<TextView>(Resource.Id.title);
				// AdapterPosition is read at click time, not when the holder is built, so a
				// recycled holder reports its current row.
				Title.Click += (sender, e) => listener(base.AdapterPosition);
			}
		}

		class MenuItemViewHolder : RecyclerView.ViewHolder
		{
			public TextView Title;

			public MenuItemViewHolder (View v, Action<int> listener) : base (v)
			{
				Title = v.FindViewById<TextView>(Resource.Id.title);
				// Same as the sub-menu holder: the position is read when the row is clicked, so
				// recycled rows report correctly.
				Title.Click += (sender, e) => listener(base.AdapterPosition);
			}
		}
	}
}

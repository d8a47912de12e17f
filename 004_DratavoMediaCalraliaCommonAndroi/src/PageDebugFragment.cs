/*
 * Shows one page from a page URL in a WebView, together with a table-of-contents list and an
 * options menu. OnResume calls DownloadPage. DownloadPage gets the page on a thread-pool thread,
 * reusing _page if it is already set, and updates the favorites-cache state. It then switches to
 * the UI thread to run LoadPage, which wraps the page HTML with stylesheet and script tags and
 * fills the hosting PageActivity's RecyclerView with the page's sections. Worker threads and UI
 * callbacks share _page, _isCached and _pageLoaded. OnCreateView must run before OnResume because
 * _webView is used there.
 */
using System;
using System.Text;
using System.Threading;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.View;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Support.V7.View;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Dratavo.Media.Common;
using Dratavo.Media.Common.Android;
using Dratavo.Media.Calralia.Common.Models;
using PCLStorage;
using ActionMode = Android.Support.V7.View.ActionMode;

namespace Dratavo.Media.Calralia.Common.Android
{
	/// <summary>
	/// Must be hosted by a PageActivity that is also a NavigationActivity, because both casts are
	/// dereferenced without checks.
	/// </summary>
	public class PageDebugFragment : Fragment, ActionMode.ICallback
	{
		private Page _page;
		private WebView _webView;
		private string _pageUrl;
		/// <summary>
		/// Whether the page is in PageCache. It picks the favorite icon and title, and whether the
		/// toggle action saves or removes.
		/// </summary>
		private bool _isCached;
		private ActionMode _findInPageActionMode;
		/// <summary>
		/// Set by LoadPage so that later OnResume calls and retry clicks skip another download.
		/// </summary>
		private bool _pageLoaded;

		public PageDebugFragment()
		{ }

		private PageActivity PageActivity
		{
			get { return Activity as PageActivity; }
		}

		public WebView WebView
		{
			get { return _webView; }
		}

		public Page Page
		{
			get { return _page; }
		}

		/// <summary>
		/// Returns null for a null or empty URL, so callers must check the result. The URL travels
		/// in the arguments bundle, which Android restores when it recreates the fragment.
		/// </summary>
		public static PageDebugFragment NewInstance(String pageUrl)
		{
			if(String.IsNullOrEmpty(pageUrl))
				return null;

			var frag = new PageDebugFragment();
			var bundle = new Bundle();
			bundle.PutString("pageUrl", pageUrl);

			Logger.Info("New page fragment: " + pageUrl);

			frag.Arguments = bundle;

			return frag;
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			// Without a URL the fragment pops itself off the back stack and leaves _pageUrl null.
			if(Arguments == null || !Arguments.ContainsKey("pageUrl"))
			{
				Activity.SupportFragmentManager.PopBackStack();
				return;
			}

			HasOptionsMenu = true;
			_pageUrl = Arguments.GetString("pageUrl");
		}

		public override void OnPause()
		{
			base.OnPause();
			_webView.OnPause();
		}

		public override void OnResume()
		{
			base.OnResume();
			// Runs on every resume. After the first successful load, the _pageLoaded guard turns
			// it into a no-op.
			DownloadPage();
			_webView.OnResume();
		}

		public override void OnDestroy()
		{
			base.OnDestroy();
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			View v = inflater.Inflate(Resource.Layout.FragmentPageDebug, container, false);

			var customWebChromeClient = new CustomWebChromeClient(Activity);
			customWebChromeClient.TableClick += OnTableClicked;
			customWebChromeClient.TableOfContentsScroll += OnTableOfContentsScrolled;

			_webView = v.FindViewById<WebView>(Resource.Id.webView);
			_webView.SetWebChromeClient(customWebChromeClient);
			_webView.Settings.JavaScriptEnabled = true;
			_webView.Settings.DefaultTextEncodingName = "utf-8";

			// The setting exists only from API 16 (JellyBean). The page's scripts are loaded from
			// file: URLs, and this keeps them from reaching other origins.
			if(Build.VERSION.SdkInt >= BuildVersionCodes.JellyBean)
				_webView.Settings.AllowUniversalAccessFromFileURLs = false;

			// A static switch, so it enables remote debugging for every WebView in the process,
			// not just this one.
			WebView.SetWebContentsDebuggingEnabled(true);

			// The table-of-contents list belongs to the activity. This only sets up its layout,
			// and LoadPage later attaches the adapter.
			PageActivity.TableOfContentsRecycler.HasFixedSize = true;
			PageActivity.TableOfContentsRecycler.SetLayoutManager(new LinearLayoutManager(Activity));

			var disconnectedTitle = v.FindViewById<TextView>(Resource.Id.disconnectedTitle);
			disconnectedTitle.Text = "Unable to load this page because of internet related complications and tube cramping.";

			var disconnectedRetry = v.FindViewById<Button>(Resource.Id.disconnectedRetry);
			// Retrying calls the same DownloadPage path and is ignored once a page has loaded.
			disconnectedRetry.Click += (sender, e) => DownloadPage();

			return v;
		}

		/// <summary>
		/// The WebChromeClient raises this with a table's HTML. The table is shown in its own
		/// dialog, and committing with state loss allows the transaction even after state has been
		/// saved.
		/// </summary>
		void OnTableClicked(object sender, string html)
		{
			var frag = TableDialogFragment.NewInstance(html, _page.title);
			FragmentManager.BeginTransaction()
			               .Add(frag, null)
			               .CommitAllowingStateLoss();
		}

		public override void OnAttach(Context context)
		{
			base.OnAttach(context);
		}

		private void DownloadPage()
		{
			if(_pageLoaded)
			{
				return;
			}

			// Network and cache work stays off the UI thread. Results reach the UI only through
			// RunOnUiThread.
			ThreadPool.QueueUserWorkItem((o) => {
				bool success;

				if(_page != null)
				{
					Logger.Info("PageFragment => DownloadPage - Already had page downloaded.");
					success = true;
				}
				else
				{
					// The out argument writes the _page field directly from the worker thread.
					success = APIHelper.GetPage(_pageUrl, out _page);
				}

				// Read after the fetch, because the fragment may have been detached while the
				// request ran. A detached fragment drops the result silently.
				var activity = Activity;
				if(activity == null)
				{
					return;
				}

				if(success && _page != null)
				{
					_isCached = PageCache.IsPageCached(_page);
					// An already-favorited page is saved again when the network is up, so the
					// cached copy tracks the freshly fetched content.
					if(_isCached && AndroidUtils.IsNetworkAvailable(activity))
						PageCache.SavePage(_page);
					activity.RunOnUiThread(LoadPage);
				}
				else
				{
					activity.RunOnUiThread(() => {
						Toast.MakeText(activity, "Page could not be loaded.", ToastLength.Short).Show();
						// A failed load shows a toast and closes the whole activity, not just this
						// fragment.
						activity.Finish();
					});
				}
			});
		}

		public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
		{

			inflater.Inflate(Resource.Menu.PageDebugMenu, menu);

			// LoadPage and the favorite toggle call InvalidateOptionsMenu, which rebuilds the menu
			// so the icon and title follow the current _isCached.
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

				var shareIntent = new Intent(Intent.ActionSend);
				shareIntent.SetType("text/plain");
				shareIntent.PutExtra(Intent.ExtraText, _pageUrl);
				// The game name is lower-cased first because ToTitleCase leaves words in all
				// capitals unchanged. For example, "STAR WARS" becomes "Star Wars" only after
				// ToLower.
				shareIntent.PutExtra(Intent.ExtraSubject, Thread.CurrentThread.CurrentCulture.TextInfo.ToTitleCase(Library.Configuration.Game.ToLower()) + " " + _page.title);
				StartActivity(Intent.CreateChooser(shareIntent, "Share page to..."));

				return true;
			}

			if(item.ItemId == Resource.Id.actionToggleFavorite)
			{
				if(_page == null)
				{
					Toast.MakeText(Activity, "Unable to perform this action.", ToastLength.Short).Show();
					return true;
				}

				// Captured on the UI thread before queuing so the worker has an activity to post
				// back to.
				var activity = Activity;
				ThreadPool.QueueUserWorkItem((o) => {
					// _isCached is read on the worker thread and decides between remove and save.
					// The flag itself is changed only inside the UI callback, and only on success.
					if(_isCached)
					{
						// Remove from cache and update button
						bool success = PageCache.RemovePage(_page);

						activity.RunOnUiThread(() => {
							if(success)
							{
								_isCached = false;
								Toast.MakeText(activity, "Page has been removed as a favorite.", ToastLength.Short).Show();
							}
							else
								Toast.MakeText(activity, "Failed to remove page as a favorite.", ToastLength.Short).Show();

							activity.InvalidateOptionsMenu();
						});
					}
					else
					{
						// Add to cache and update button
						bool success = PageCache.SavePage(_page);

						activity.RunOnUiThread(() => {
							if(success)
							{
								_isCached = true;
								Toast.MakeText(activity, "Page has been added as a favorite.", ToastLength.Short).Show();
							}
							else
								Toast.MakeText(activity, "Failed to add page as a favorite.", ToastLength.Short).Show();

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

			if(item.ItemId == Resource.Id.actionRefresh)
			{
				if(_page == null)
				{
					Toast.MakeText(Activity, "Unable to perform this action.", ToastLength.Short).Show();
					return true;
				}

				// Downloads the four developer CSS/JS files again. Then it clears the WebView
				// cache, including disk files, and rebuilds the page so the new files are fetched.
				// LoadPage refers to the developer files only in debug mode.
				ThreadPool.QueueUserWorkItem((o) => {
					APIHelper.DownloadJsCss(Library.Configuration.DeveloperCssUrl, Library.LocalCssDevFileName);
					APIHelper.DownloadJsCss(Library.Configuration.DeveloperGlobalCssUrl, Library.GlobalCssDevFileName);
					APIHelper.DownloadJsCss(Library.Configuration.DeveloperJsUrl, Library.LocalJsDevFileName);
					APIHelper.DownloadJsCss(Library.Configuration.DeveloperGlobalJsUrl, Library.GlobalJsDevFileName);

					if(Activity != null)
					{
						Activity.RunOnUiThread(() => {
							_webView.ClearCache(true);
							LoadPage();
						});
					}
				});

				return true;
			}

			return base.OnOptionsItemSelected(item);
		}

		private void LoadPage()
		{
			// May run from a posted callback after the fragment has detached, so it returns early
			// when there is no activity.
			if(Activity == null)
				return;

			PageActivity.SupportActionBar.Title = _page.title;
			var localCssFile = Library.LocalCssFileName;
			var globalCssFile = Library.GlobalCssFileName;
			var localJsFile = Library.LocalJsFileName;
			var globalJsFile = Library.GlobalJsFileName;
			// In debug mode the developer copies of all four CSS/JS files replace the regular
			// ones.
			if(DebugUtils.IsDebugMode(Activity))
			{
				localCssFile = Library.LocalCssDevFileName;
				globalCssFile = Library.GlobalCssDevFileName;
				localJsFile = Library.LocalJsDevFileName;
				globalJsFile = Library.GlobalJsDevFileName;
			}
			var sb = new StringBuilder();
			sb.Append("<html><head><meta http-equiv='Content-Type' content='text/html' charset='utf-8' />");
			// The stylesheet links are relative. They resolve against the base URL passed to
			// LoadDataWithBaseURL, which is the local storage folder.
			sb.Append("<link href='" + globalCssFile + "' type='text/css' rel='stylesheet'/>");
			sb.Append("<link href='" + localCssFile + "' type='text/css' rel='stylesheet'/>");
			// jQuery comes from the APK assets. The two script files use absolute file URLs in
			// local storage.
			sb.Append("<script src='file:///android_asset/jquery.min.js'></script>");
			sb.Append("<script src='file:///" + FileSystem.Current.LocalStorage.Path + "/" + globalJsFile + "'></script>");
			sb.Append("<script src='file:///" + FileSystem.Current.LocalStorage.Path + "/" + localJsFile + "'></script>");
			sb.Append("</head>");
			// The page HTML follows the closing head tag directly and has no body element around
			// it.
			sb.Append(_page.text.HTML);
			sb.Append("</html>");

			// A new adapter is built on every load, so a refresh also rebuilds the contents list.
			var tableOfContentsAdapter = new CustomAdapter(_page);
			tableOfContentsAdapter.ItemClick += OnTableOfContentsItemClicked;
			PageActivity.TableOfContentsRecycler.SetAdapter(tableOfContentsAdapter);

			Activity.InvalidateOptionsMenu();
			_webView.SetWebViewClient(new CustomWebViewClient(Activity, _page.title));
			_webView.LoadDataWithBaseURL("file:///" + FileSystem.Current.LocalStorage.Path + "/", sb.ToString(), "text/html", "utf-8", null);
			// Defines a global JavaScript variable holding the configured game name, for use by
			// the page scripts.
			_webView.LoadUrl(string.Format("javascript: var currentWikiDomain = '" + Library.Configuration.Game + "';"));

			_pageLoaded = true;
			AnalyticsHelper.TrackView("Page/" + _page.title);
		}

		void OnTableOfContentsItemClicked(object sender, int position)
		{
			((Activity as NavigationActivity).DrawerLayout).CloseDrawer(PageActivity.TableOfContents);

			// The position is the adapter position, which indexes the same _page.sections list the
			// adapter shows.
			Section section = _page.sections[position];

			Logger.Info("PageFragment => OnTableOfContentsItemSelected() title: " + section.line + ", anchor: " + section.anchor);
			// Calls scrollAnchor, which has to be defined by one of the scripts loaded in
			// LoadPage.
			_webView.LoadUrl(string.Format("javascript:scrollAnchor('" + section.anchor + "');"));
		}

		void OnTableOfContentsScrolled(object sender, int scrollTo)
		{
		}

		public void ShowFindInPage()
		{
		}

		/// <summary>
		/// Returns whether a find-in-page action mode was open and has now been finished.
		/// OnDestroyActionMode then clears the field.
		/// </summary>
		public bool CloseFindInPage()
		{
			if (_findInPageActionMode != null)
			{
				_findInPageActionMode.Finish();
				return true;
			}
			return false;
		}

		public bool OnCreateActionMode(ActionMode mode, IMenu menu)
		{
			// Returning true lets the action mode start with this single item.
			IMenuItem item = menu.Add(Resource.String.action_find_in_page);
			MenuItemCompat.SetActionProvider(item, null);
			return true;
		}

		public bool OnActionItemClicked(ActionMode mode, IMenuItem item)
		{
			return false;
		}

		public void OnDestroyActionMode(ActionMode mode)
		{
			_findInPageActionMode = null;
			// Removes any find-in-page highlights left in the WebView.
			_webView.ClearMatches();
		}

		public bool OnPrepareActionMode(ActionMode mode, IMenu menu)
		{
			return false;
		}

		/// <summary>
		/// Lists every entry of page.sections in order and raises ItemClick with the tapped
		/// position.
		/// </summary>
		class CustomAdapter : RecyclerView.Adapter
		{
			private const int SubMenuItemViewType = 0;
			private const int MenuItemViewType = 1;

			private Page _page;

			public CustomAdapter(Page page)
			{
				_page = page;
			}

			public event EventHandler<int> ItemClick;

			/// <summary>
			/// Returns null for an unknown view type. GetItemViewType only produces 0 or 1.
			/// </summary>
			public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup viewGroup, int viewType)
			{
				switch(viewType)
				{
					case SubMenuItemViewType:
					{
						View v = LayoutInflater.From(viewGroup.Context).Inflate(Resource.Layout.TocSubMenuListItem, viewGroup, false);
						return new SubMenuItemViewHolder(v, OnClick);
					}

					case MenuItemViewType:
					{
						View v = LayoutInflater.From(viewGroup.Context).Inflate(Resource.Layout.TocMenuListItem, viewGroup, false);
						return new MenuItemViewHolder(v, OnClick);
					}
				}

				return null;
			}

			public override void OnBindViewHolder(RecyclerView.ViewHolder viewHolder, int position)
			{
				var section = _page.sections[position];
				// Builds row text such as "2.1 - History" from the section number and heading.
				var value = string.Format("{0} - {1}", section.number, section.line);

				var type = GetItemViewType(position);
				if(type == SubMenuItemViewType)
				{
					var holder = viewHolder as SubMenuItemViewHolder;
					holder.Title.Text = value;
				}
				else
				{
					var holder = viewHolder as MenuItemViewHolder;
					holder.Title.Text = value;
				}
			}

			public override int GetItemViewType(int position)
			{
				var section = _page.sections[position];
				// The type is chosen by a dot in the section number. For example, "2.1" gets
				// MenuItemViewType and the TocMenuListItem layout, while "2" gets
				// SubMenuItemViewType and TocSubMenuListItem.
				return section.number.Contains(".") ? MenuItemViewType : SubMenuItemViewType;
			}

			public override int ItemCount
			{
				get { return _page.sections.Count; }
			}

			void OnClick(int position)
			{
				ItemClick?.Invoke(this, position);
			}
		}

		class SubMenuItemViewHolder : RecyclerView.ViewHolder
		{
			public TextView Title;

			public SubMenuItemViewHolder(View v, Action<int> listener) : base(v)
			{
				Title = v.FindViewById<TextView>(Resource.Id.title);
				// AdapterPosition is read when the click happens, so recycled holders report their
				// current row.
				Title.Click += (sender, e) => listener(AdapterPosition);
			}
		}

		class MenuItemViewHolder : RecyclerView.ViewHolder
		{
			public TextView Title;

			public MenuItemViewHolder(View v, Action<int> listener) : base(v)
			{
				Title = v.FindViewById<TextView>(Resource.Id.title);
				Title.Click += (sender, e) => listener(AdapterPosition);
			}
		}
	}
}

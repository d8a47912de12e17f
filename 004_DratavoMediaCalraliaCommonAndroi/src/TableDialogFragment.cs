/*
 * Shows one HTML fragment, such as a table taken from a page, in a full-screen dialog. The HTML
 * and page title arrive in the arguments bundle. The dialog wraps them in the same head as
 * PageDebugFragment, with CSS and script links that resolve against local storage, and loads the
 * result into a zoomable WebView. OnStart schedules that load 500 ms after the dialog window is
 * sized. A table clicked inside the dialog opens another dialog of this kind on top. In debug mode
 * a toolbar refresh downloads the developer CSS/JS again and reloads.
 */
using System;
using System.Text;
using System.Threading;
using Android.Graphics;
using Android.OS;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Webkit;
using Dratavo.Media.Common;
using Dratavo.Media.Common.Android;
using PCLStorage;

namespace Dratavo.Media.Calralia.Common.Android
{
	public class TableDialogFragment : AppCompatDialogFragment
	{
		private WebView _tableWebView;
		private string _html;
		private string _pageTitle;

		public TableDialogFragment()
		{ }

		/// <summary>
		/// Returns null when the HTML is null or empty. OnTableClicked uses the result without a
		/// check.
		/// </summary>
		public static TableDialogFragment NewInstance(string html, string pageTitle)
		{
			if(string.IsNullOrEmpty(html))
				return null;

			var frag = new TableDialogFragment();
			var bundle = new Bundle();
			bundle.PutString("html", html);
			bundle.PutString("pageTitle", pageTitle);

			Logger.Info("New table dialog fragment!");

			frag.Arguments = bundle;

			return frag;
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			// Both keys are required. If either is missing the dialog dismisses itself before any
			// fields are set.
			if(Arguments == null || !Arguments.ContainsKey("html") || !Arguments.ContainsKey("pageTitle"))
			{
				Dismiss();
				return;
			}

			HasOptionsMenu = true;
			SetStyle(StyleNoTitle, Resource.Style.Base_Theme_AppCompat_Dialog);

			_html = Arguments.GetString("html");
			_pageTitle = Arguments.GetString("pageTitle");
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			View v = inflater.Inflate(Resource.Layout.DialogFragmentTable, container, false);

			var toolbar = v.FindViewById<Toolbar>(Resource.Id.dialogToolbar);
			toolbar.SetNavigationIcon(Resource.Drawable.ic_close_white);
			toolbar.NavigationClick += (sender, e) => {
				Dismiss();
			};

			var actionRefresh = v.FindViewById(Resource.Id.actionRefresh);
			// The refresh control is only wired up in debug mode and is hidden otherwise. The
			// downloaded developer files are exactly those LoadPage switches to in debug mode.
			if(DebugUtils.IsDebugMode(Activity))
			{
				actionRefresh.Click += (sender, e) => {
					ThreadPool.QueueUserWorkItem((o) => {
						APIHelper.DownloadJsCss(Library.Configuration.DeveloperCssUrl, Library.LocalCssDevFileName);
						APIHelper.DownloadJsCss(Library.Configuration.DeveloperGlobalCssUrl, Library.GlobalCssDevFileName);
						APIHelper.DownloadJsCss(Library.Configuration.DeveloperJsUrl, Library.LocalJsDevFileName);
						APIHelper.DownloadJsCss(Library.Configuration.DeveloperGlobalJsUrl, Library.GlobalJsDevFileName);

						// The worker thread checks for an activity before posting, because the
						// dialog may have closed during the downloads.
						if(Activity != null)
						{
							Activity.RunOnUiThread(() => {
								_tableWebView.ClearCache(true);
								LoadPage();
							});
						}
					});
				};
			}
			else
			{
				actionRefresh.Visibility = ViewStates.Gone;
			}

			_tableWebView = v.FindViewById<WebView>(Resource.Id.webView);

			var customWebChromeClient = new CustomWebChromeClient(Activity);
			customWebChromeClient.TableClick += OnTableClicked;

			_tableWebView.SetWebViewClient(new CustomWebViewClient(Activity, _pageTitle));
			_tableWebView.SetWebChromeClient(customWebChromeClient);
			_tableWebView.ScrollBarStyle = ScrollbarStyles.OutsideOverlay;
			_tableWebView.Settings.JavaScriptEnabled = true;
			_tableWebView.Settings.DefaultTextEncodingName = "utf-8";
			// Enables pinch zoom without on-screen buttons. The wide viewport with overview mode
			// starts wide tables zoomed out to fit the screen width.
			_tableWebView.Settings.BuiltInZoomControls = true;
			_tableWebView.Settings.DisplayZoomControls = false;
			_tableWebView.Settings.LoadWithOverviewMode = true;
			_tableWebView.Settings.UseWideViewPort = true;

			return v;
		}

		void OnTableClicked(object sender, string html)
		{
			var frag = NewInstance(html, _pageTitle);
			// Each nested table opens another dialog with the tag "table", stacked over this one.
			frag.Show(FragmentManager, "table");
		}

		private void LoadPage()
		{
			var localCssFile = Library.LocalCssFileName;
			var globalCssFile = Library.GlobalCssFileName;
			var localJsFile = Library.LocalJsFileName;
			var globalJsFile = Library.GlobalJsFileName;
			if(DebugUtils.IsDebugMode(Activity))
			{
				localCssFile = Library.LocalCssDevFileName;
				globalCssFile = Library.GlobalCssDevFileName;
				localJsFile = Library.LocalJsDevFileName;
				globalJsFile = Library.GlobalJsDevFileName;
			}
			var sb = new StringBuilder();
			sb.Append("<html><head><meta http-equiv='Content-Type' content='text/html' charset='utf-8' />");
			sb.Append("<link href='" + globalCssFile + "' type='text/css' rel='stylesheet'/>");
			sb.Append("<link href='" + localCssFile + "' type='text/css' rel='stylesheet'/>");
			sb.Append("<script src='file:///android_asset/jquery.min.js'></script>");
			sb.Append("<script src='file:///" + FileSystem.Current.LocalStorage.Path + "/" + globalJsFile + "'></script>");
			sb.Append("<script src='file:///" + FileSystem.Current.LocalStorage.Path + "/" + localJsFile + "'></script>");
			sb.Append("</head>");
			sb.Append(_html);
			sb.Append("</html>");

			// The base URL makes the relative stylesheet links point into the local storage
			// folder.
			_tableWebView.LoadDataWithBaseURL("file:///" + FileSystem.Current.LocalStorage.Path + "/", sb.ToString(), "text/html", "utf-8", null);
		}

		public override void OnStart()
		{
			base.OnStart();

			var dialog = Dialog;
			if(dialog != null)
			{
				// The window is only available once the dialog exists, so full-screen sizing
				// happens here rather than in OnCreate.
				dialog.Window.SetLayout(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
				// The content is loaded after a 500 ms delay, and again on every OnStart, so
				// coming back to the dialog reloads the table.
				new Handler().PostDelayed(() => LoadPage(), 500);
			}
		}

		public override void OnPause()
		{
			base.OnPause();
			// Guards against the WebView never having been created. OnResume below has the same
			// guard.
			if(_tableWebView != null)
				_tableWebView.OnPause();
		}

		public override void OnResume()
		{
			base.OnResume();
			if(_tableWebView != null)
				_tableWebView.OnResume();
		}
	}
}

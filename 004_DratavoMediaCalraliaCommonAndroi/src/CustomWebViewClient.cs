/*
 * Routes link taps inside a WebView. The beacon host is swallowed. Local file links open either an
 * image viewer or another page activity. Anchor links scroll the attached page fragment. Anything
 * else goes to an outside app through a view intent. The fragment is optional; when present, it is
 * also told to apply a pending anchor after each page finishes loading.
 */
using Android.Content;
using Android.Webkit;
using Dratavo.Media.Common;
using Android.Net;
using static Dratavo.Media.Common.Library;

namespace Dratavo.Media.Calralia.Common.Android
{
	public class CustomWebViewClient : WebViewClient
	{
		private const string LocalLinkPrefix = "file:///";
		private const string AnchorLinkPrefix = "file://%23";
		private const string FileNamespacePrefix = "file:";
		readonly Context _context;
		readonly PageFragment _pageFragment;
		readonly string _pageTitle;

		public CustomWebViewClient(Context context, string pageTitle, PageFragment pageFragment = null)
		{
			_context = context;
			_pageFragment = pageFragment;
			_pageTitle = pageTitle;
		}

		/// <summary>
		/// Returning true means the WebView does not load the URL itself; the false returns, for a
		/// null context or a missing fragment, let it load normally.
		/// </summary>
		public override bool ShouldOverrideUrlLoading(global::Android.Webkit.WebView view, string url)
		{
            if (_context == null)
            {
                return false;
            }

            // Requests to this beacon host are swallowed and neither loaded nor launched.
            if (url.Contains("file://gslbeacon.lijit.com"))
			{
				return true;
			}
			else if (url.Contains(LocalLinkPrefix))
			{
				var pageName = url.Replace(LocalLinkPrefix, string.Empty);
				if (pageName.ToLower().Contains(FileNamespacePrefix))
				{
					Logger.Info("CustomWebViewClient => Launching image gallery for page: " + url);

					var intent = new Intent(_context, typeof(ImageViewerActivity));
					intent.PutExtra("pageTitle", _pageTitle);
					intent.PutExtra("imageName", pageName);
					_context.StartActivity(intent);
				}
				else
				{
					Logger.Info("CustomWebViewClient => Parsing local page: " + url);

					// The bare page name becomes a full URL for the configured game before the
					// page activity receives it.
					var fixedUrl = APIHelper.GetPageUrl(Configuration.Game, pageName);

					var intent = new Intent(_context, typeof(PageActivity));
					intent.PutExtra("pageUrl", fixedUrl);
					_context.StartActivity(intent);
				}
			}
			else if (url.Contains(AnchorLinkPrefix))
			{
				// Without a page fragment there is nothing to scroll, so the WebView handles the
				// URL itself.
				if (_pageFragment == null)
					return false;

				var hashValue = url.Replace(AnchorLinkPrefix, string.Empty);
				if (hashValue.Contains("/"))
				{
					hashValue = hashValue.Replace("/", string.Empty);
				}
				_pageFragment.ScrollToAnchor(hashValue);
			}
			else
			{
				Logger.Info("CustomWebViewClient => Loading external page: " + url);

				var intent = new Intent(Intent.ActionView);
				intent.SetData(Uri.Parse(url));
				// When no activity matches the intent directly, a chooser is shown instead.
				if (intent.ResolveActivity(_context.PackageManager) != null)
				{
					_context.StartActivity(intent);
				}
				else
				{
					_context.StartActivity(Intent.CreateChooser(intent, string.Empty));
				}
			}

			return true;
		}

		public override void OnPageFinished(global::Android.Webkit.WebView view, string url)
		{
			base.OnPageFinished(view, url);
			
			// Passing null lets the fragment apply whatever anchor it has pending once loading
			// finishes.
			if (_pageFragment != null)
				_pageFragment.ScrollToAnchor(null);
		}
	}
}

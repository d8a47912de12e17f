// Stand-in for Android.Webkit: a WebView keeps the document it is given and the URLs it is asked
// to load (javascript: calls included), reports a finished page to its WebViewClient, and counts
// find-in-page matches in the document's text. No page is rendered and no script runs: taps on
// links and the page script's prompts come from the device (AndroidStub.Device).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Android.Content;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidStub;

namespace Android
{
    public sealed class Resource
    {
        public sealed class Id
        {
            public const int Content = 16908290;
            public const int Home = 16908332;
        }
    }
}

namespace Android.Webkit
{
    public class WebView : View
    {
        IFindListener _findListener;
        internal string Document;
        internal readonly List<string> Calls = new List<string>();
        internal int FindCount = -1, FindActive;

        public WebView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public WebSettings Settings { get; } = new WebSettings();
        public string Url { get; private set; }
        internal WebViewClient Client { get; private set; }
        internal WebChromeClient Chrome { get; private set; }

        public static void SetWebContentsDebuggingEnabled(bool enabled) { }

        public void SetWebViewClient(WebViewClient client) => Client = client;
        public void SetWebChromeClient(WebChromeClient client) => Chrome = client;
        public void SetFindListener(IFindListener listener) => _findListener = listener;

        public void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl) =>
            Open(historyUrl ?? baseUrl ?? "about:blank", data);

        public void LoadUrl(string url)
        {
            // A javascript: URL is only recorded in Calls and no script runs, unlike Android,
            // which evaluates it in the page.
            if (url.StartsWith("javascript:"))
                Calls.Add(url);
            else
                Open(url, null);
        }

        void Open(string url, string document)
        {
            Url = url;
            Document = document;
            Calls.Clear();
            FindCount = -1;
            UiThread.Post(() => Client?.OnPageFinished(this, url));
        }

        /// <summary>
        /// OnResume, OnPause and ClearCache do nothing here, since no page is running or cached.
        /// </summary>
        public void OnResume() { }
        public void OnPause() { }
        public void ClearCache(bool includeDiskFiles) { }

        public void FindAllAsync(string find)
        {
            // Counts case-insensitive matches in the plain text of the document given by
            // LoadDataWithBaseURL; a page opened by URL has no document here, so it gives 0
            // matches, where Android searches the rendered page.
            FindCount = string.IsNullOrEmpty(find) ? 0 : Regex.Matches(Html.Plain(Document), Regex.Escape(find), RegexOptions.IgnoreCase).Count;
            FindActive = 0;
            ReportFind();
        }

        public void FindNext(bool forward)
        {
            if (FindCount <= 0)
                return;
            FindActive = (FindActive + (forward ? 1 : FindCount - 1)) % FindCount;
            ReportFind();
        }

        public void ClearMatches() => FindCount = -1;

        void ReportFind()
        {
            int active = FindActive, count = FindCount;
            UiThread.Post(() => _findListener?.OnFindResultReceived(active, count, true));
        }

        internal override string Summary => "page " + (Url ?? "blank");

        // The web line of the screen.
        internal string Describe()
        {
            var doc = Document ?? "";
            var heading = Regex.Match(doc, @"<h1[^>]*>(.*?)</h1>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            if (!heading.Success)
                heading = Regex.Match(doc, @"<h2[^>]*>(.*?)</h2>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            string Files(string pattern) => string.Join(", ", Regex.Matches(doc, pattern, RegexOptions.IgnoreCase).Cast<Match>().Select(m => m.Groups[1].Value));
            var scroller = (View)this;
            while (scroller != null && !(scroller is Support.V4.Widget.NestedScrollView))
                scroller = scroller.Parent as View;
            return $"web heading: {Html.Plain(heading.Groups[1].Value)}  css: {Files(@"<link[^>]*href=['""]([^'""]*)['""]")}  js: {Files(@"<script[^>]*src=['""]([^'""]*)['""]")}"
                + $"  calls: {string.Join(" ; ", Calls)}" + (FindCount >= 0 ? $"  find: {FindCount}" : "") + $"  scroll: {(scroller ?? this).ScrollY}";
        }

        public interface IFindListener
        {
            void OnFindResultReceived(int activeMatchOrdinal, int numberOfMatches, bool isDoneCounting);
        }
    }

    public class WebSettings : Java.Lang.Object
    {
        public bool JavaScriptEnabled { get; set; }
        public string DefaultTextEncodingName { get; set; }
        public bool AllowUniversalAccessFromFileURLs { get; set; }
        public bool BuiltInZoomControls { get; set; }
        public bool DisplayZoomControls { get; set; }
        public bool LoadWithOverviewMode { get; set; }
        public bool UseWideViewPort { get; set; }
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;
        public virtual void OnPageFinished(WebView view, string url) { }
    }

    public class WebChromeClient : Java.Lang.Object
    {
        public virtual bool OnJsPrompt(WebView view, string url, string message, string defaultValue, JsPromptResult result) => false;
    }

    public class JsResult : Java.Lang.Object
    {
        public void Confirm() { }
    }

    public class JsPromptResult : JsResult { }
}

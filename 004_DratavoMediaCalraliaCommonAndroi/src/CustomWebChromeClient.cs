using System;
using System.Globalization;
using Android.App;
using Android.Webkit;

namespace Dratavo.Media.Calralia.Common.Android
{
	/// <summary>
	/// Receives the page script's prompt('table', html) for a tapped table and prompt('scroll', top)
	/// with a section's offset in CSS pixels.
	/// </summary>
	public class CustomWebChromeClient : WebChromeClient
	{
		readonly Activity _activity;

		public event EventHandler<string> TableClick;
		public event EventHandler<int> TableOfContentsScroll;

		public CustomWebChromeClient(Activity activity)
		{
			_activity = activity;
		}

		public override bool OnJsPrompt(WebView view, string url, string message, string defaultValue, JsPromptResult result)
		{
			if (message == "table")
			{
				_activity.RunOnUiThread(() => TableClick?.Invoke(this, defaultValue));
			}
			else if (message == "scroll")
			{
				var top = (int)double.Parse(defaultValue, CultureInfo.InvariantCulture);
				_activity.RunOnUiThread(() => TableOfContentsScroll?.Invoke(this, top));
			}
			else
			{
				return base.OnJsPrompt(view, url, message, defaultValue, result);
			}

			result.Confirm();
			return true;
		}
	}
}

/*
 * Builds the find-in-page action view and wires it to the page fragment's WebView. Each text
 * change starts a new asynchronous search, the previous and next buttons step through matches, and
 * the WebView reports counts back through OnFindResultReceived. The context must be a PageActivity
 * whose fragment already has its WebView.
 */
using Android.Content;
using Android.Views;
using Android.Webkit;
using Android.Widget;

namespace Dratavo.Media.Calralia.Common.Android
{
	/// <summary>
	/// The find-in-page bar: a search box, the match count, and previous and next, on the page
	/// fragment's web view.
	/// </summary>
	public class FindInPageActionProvider : global::Android.Support.V4.View.ActionProvider, WebView.IFindListener
	{
		readonly Context _context;
		TextView _count;

		public FindInPageActionProvider(Context context) : base(context)
		{
			_context = context;
		}

		public override View OnCreateActionView()
		{
			var view = LayoutInflater.From(_context).Inflate(Resource.Layout.FindInPage, null);
			var webView = ((PageActivity)_context).PageFragment.WebView;
			webView.SetFindListener(this);

			_count = view.FindViewById<TextView>(Resource.Id.findCount);
			var text = view.FindViewById<EditText>(Resource.Id.findText);
			text.TextChanged += (sender, e) => webView.FindAllAsync(text.Text);
			view.FindViewById(Resource.Id.findPrevious).Click += (sender, e) => webView.FindNext(false);
			view.FindViewById(Resource.Id.findNext).Click += (sender, e) => webView.FindNext(true);

			return view;
		}

		public void OnFindResultReceived(int activeMatchOrdinal, int numberOfMatches, bool isDoneCounting)
		{
			// activeMatchOrdinal is zero-based, so the first of 5 matches shows as 1/5, and no
			// matches show as 0/0.
			_count.Text = numberOfMatches == 0 ? "0/0" : $"{activeMatchOrdinal + 1}/{numberOfMatches}";
		}
	}
}

/*
 * Runs a wiki search off the UI thread each time the search box raises an editor action. The
 * search first fetches the matching titles, then asks for all their thumbnails in one request, and
 * finally replaces the list's adapter on the UI thread. A failed search shows a toast and leaves
 * the current list in place.
 */
using System.Linq;
using System.Threading;
using Android.App;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Widget;
using Dratavo.Media.Common;
using Dratavo.Media.Common.Android;
using Dratavo.Media.Calralia.Common.Models;

namespace Dratavo.Media.Calralia.Common.Android
{
	/// <summary>
	/// Searches the configured wiki when the keyboard's action key is pressed, and lists the
	/// results with their thumbnails.
	/// </summary>
	[Activity(Label = "Search")]
	public class SearchActivity : MediaActivity
	{
		RecyclerView _recycler;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SetContentView(Resource.Layout.ActivitySearch);

			_recycler = FindViewById<RecyclerView>(Resource.Id.recyclerView);
			_recycler.SetLayoutManager(new LinearLayoutManager(this));
			_recycler.AddItemDecoration(new ListMarginDecoration(this));

			var searchText = FindViewById<EditText>(Resource.Id.searchText);
			searchText.EditorAction += (sender, e) => Search(searchText.Text);
		}

		void Search(string term)
		{
			AndroidUtils.HideKeyboard(this);
			// Read once before queuing, so the search and the thumbnail request both use the same
			// game.
			var game = Library.Configuration.Game;

			ThreadPool.QueueUserWorkItem(o =>
			{
				SearchResponse response;
				if (!APIHelper.GetSearchResponse(game, term, out response))
				{
					RunOnUiThread(() => Toast.MakeText(this, "Unable to perform this action.", ToastLength.Short).Show());
					return;
				}

				var titles = response.query.search.Select(r => r.title).ToList();

				ThumbnailResponse thumbnails;
				// Titles are joined with "|", so results A, B and C make one request for "A|B|C".
				// This call's result is not checked; each URL comes from GetThumbnailURL.
				APIHelper.GetThumbnailResponse(game, string.Join("|", titles), out thumbnails);
				var imageUrls = titles.Select(t => { string url; APIHelper.GetThumbnailURL(thumbnails, t, out url); return url; }).ToList();

				RunOnUiThread(() => _recycler.SetAdapter(new PageListAdapter(titles, imageUrls)));
			});
		}
	}
}

using System.Linq;
using Android.App;
using Android.OS;
using Android.Support.V7.Widget;
using Dratavo.Media.Common.Android;

namespace Dratavo.Media.Calralia.Common.Android
{
	/// <summary>
	/// All saved pages, newest first as in the drawer.
	/// </summary>
	[Activity(Label = "Favorites")]
	public class FavoritesActivity : MediaActivity
	{
		RecyclerView _recycler;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SetContentView(Resource.Layout.ActivityFavorites);

			_recycler = FindViewById<RecyclerView>(Resource.Id.recyclerView);
			_recycler.SetLayoutManager(new LinearLayoutManager(this));
			_recycler.AddItemDecoration(new ListMarginDecoration(this));
		}

		protected override void OnResume()
		{
			base.OnResume();

			// Reloaded on each resume, so a page removed from the favorites meanwhile drops out.
			var titles = PageCache.GetSavedPages().Select(p => p.title).Reverse().ToList();
			_recycler.SetAdapter(new PageListAdapter(titles));
		}
	}
}

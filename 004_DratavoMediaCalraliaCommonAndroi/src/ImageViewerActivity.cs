/*
 * Shows a page's images in a swipeable pager. OnCreate reads the page title and the tapped image
 * name from the intent and fetches the page's image list off the UI thread. Back on the UI thread,
 * it builds one pager item per image URL and opens the item whose title matches the tapped name.
 * If the fetch fails, the pager stays empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.App;
using Android.OS;
using Android.Support.V4.View;
using Android.Views;
using Android.Widget;
using Dratavo.Media.Common;
using Dratavo.Media.Common.Android;
using Dratavo.Media.Common.Android.Extensions;
using Dratavo.Media.Calralia.Common.Models;

namespace Dratavo.Media.Calralia.Common.Android
{
	/// <summary>
	/// The images of a page, paged by swiping, starting at the tapped one ("File:Name.png").
	/// </summary>
	[Activity]
	public class ImageViewerActivity : MediaActivity
	{
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SetContentView(Resource.Layout.ActivityImageViewer);

			var viewPager = FindViewById<CustomViewPager>(Resource.Id.viewPager);
			var pageTitle = Intent.GetStringExtra("pageTitle");
			// The link gives the file's title with underscores and escapes, the wiki's list gives it with spaces.
			var imageName = Uri.UnescapeDataString(Intent.GetStringExtra("imageName")).Replace('_', ' ');

			ThreadPool.QueueUserWorkItem(o =>
			{
				ImageResponse response;
				if (!APIHelper.GetImageResponse(Library.Configuration.Game, pageTitle, out response))
				{
					return;
				}

				var images = response.query.pages;
				RunOnUiThread(() =>
				{
					// Uses the first imageinfo entry of each image as its URL.
					viewPager.Adapter = new ImageAdapter(images.Select(i => i.imageinfo[0].url).ToList());
					// Titles are compared ignoring case; when none matches, FindIndex gives -1 and
					// Math.Max falls back to the first image.
					viewPager.CurrentItem = Math.Max(0, images.FindIndex(i => string.Equals(i.title, imageName, StringComparison.OrdinalIgnoreCase)));
				});
			});
		}

		class ImageAdapter : PagerAdapter
		{
			readonly List<string> _urls;

			public ImageAdapter(List<string> urls)
			{
				_urls = urls;
			}

			public override int Count => _urls.Count;

			/// <summary>
			/// InstantiateItem returns the ImageView itself as the page's key object, so the view
			/// and the key are the same object.
			/// </summary>
			public override bool IsViewFromObject(View view, Java.Lang.Object obj) => view == obj;

			public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
			{
				var image = new ImageView(container.Context) { Id = Resource.Id.image };
				image.CenterInsideFit(_urls[position]);
				container.AddView(image);
				return image;
			}

			public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object obj)
			{
				// Undoes the AddView done in InstantiateItem for this position.
				container.RemoveView((View)obj);
			}
		}
	}
}

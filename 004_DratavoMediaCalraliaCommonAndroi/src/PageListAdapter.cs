/*
 * Binds page titles to rows of the OtherLinkItem layout, with an optional list of image URLs at
 * the same indexes. A tapped row opens PageActivity with the page URL that APIHelper builds from
 * the configured game and that row's title.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Dratavo.Media.Common;
using Dratavo.Media.Common.Android.Extensions;

namespace Dratavo.Media.Calralia.Common.Android
{
	/// <summary>
	/// Rows of page titles, with a thumbnail where one is given; a tapped row opens its page.
	/// </summary>
	public class PageListAdapter : RecyclerView.Adapter
	{
		readonly List<string> _titles;
		readonly List<string> _imageUrls;

		public PageListAdapter(List<string> titles, List<string> imageUrls = null)
		{
			_titles = titles;
			// When given, this list needs at least as many entries as the titles, since each bound
			// position indexes it directly.
			_imageUrls = imageUrls;
		}

		public override int ItemCount => _titles.Count;

		public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
		{
			var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.OtherLinkItem, parent, false);
			return new ViewHolder(view, OnClick);
		}

		public override void OnBindViewHolder(RecyclerView.ViewHolder viewHolder, int position)
		{
			var holder = viewHolder as ViewHolder;
			holder.Title.Text = _titles[position];

			// ?. yields null when no URL list was passed, and that hides the icon just as an empty
			// URL does.
			var imageUrl = _imageUrls?[position];
			holder.Icon.Visibility = string.IsNullOrEmpty(imageUrl) ? ViewStates.Gone : ViewStates.Visible;
			if (!string.IsNullOrEmpty(imageUrl))
			{
				holder.Icon.CenterInsideFit(imageUrl);
			}
		}

		void OnClick(View view, int position)
		{
			var intent = new Intent(view.Context, typeof(PageActivity));
			intent.PutExtra(PageActivity.KeyPageUrl, APIHelper.GetPageUrl(Library.Configuration.Game, _titles[position]));
			view.Context.StartActivity(intent);
		}

		class ViewHolder : RecyclerView.ViewHolder
		{
			public ImageView Icon;
			public TextView Title;

			public ViewHolder(View v, Action<View, int> listener) : base(v)
			{
				Icon = v.FindViewById<ImageView>(Resource.Id.icon);
				Title = v.FindViewById<TextView>(Resource.Id.title);
				// AdapterPosition is read at click time, so a recycled holder reports the row it
				// currently shows.
				v.Click += (sender, e) => listener(v, AdapterPosition);
			}
		}
	}
}

/*
 * Describes the views a native ad is bound into and the context used to build its loader;
 * AdvertiserTextView may be null, and the binders set the other views without a null check.
 */
using Android.Content;
using Android.Gms.Ads.Formats;
using Android.Widget;

namespace Dratavo.Media.Common.Android.Ads
{
	public interface INativeAdViewHolder
	{
		NativeContentAdView AdView { get; }
		Context Context { get; }
		TextView TitleTextView { get; }
		TextView MessageTextView { get; }
		TextView CallToActionTextView { get; }
		TextView AdvertiserTextView { get; }
		ImageView ImageView { get; }
		ImageView IconImageView { get; }
	}
}

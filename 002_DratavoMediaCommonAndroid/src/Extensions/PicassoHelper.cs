/*
 * Extension methods on ImageView that each build one Picasso request from a URL, resource id or
 * File and load it into the view. The request uses the view's context. They differ only in
 * scaling, placeholder or error image, fade and cache options. Fit defers loading until the view
 * is measured and then sizes the image to its bounds.
 */
using Android.Widget;

using Java.IO;

using Square.Picasso;

namespace Dratavo.Media.Common.Android.Extensions
{
	public static class PicassoHelper
	{
		/// <summary>
		/// NetworkPolicy.NoCache skips reading Picasso's disk cache and loads from the network, but
		/// the result may still be written to that cache.
		/// </summary>
		public static void CenterCropFitWithNoCaching(this ImageView target, string url)
		{
			Picasso.With(target.Context)
				.Load(url)
				.CenterCrop()
				.Fit()
				.NetworkPolicy(NetworkPolicy.NoCache)
				.Into(target);
		}

		/// <summary>
		/// CenterCrop fills the view and crops the overflow, keeping the aspect ratio.
		/// </summary>
		public static void CenterCropFit(this ImageView target, string url)
		{
			Picasso.With(target.Context)
				.Load(url)
				.CenterCrop()
				.Fit()
				.Into(target);
		}

		public static void CenterCropFit(this ImageView target, int imageResource)
		{
			Picasso.With(target.Context)
				.Load(imageResource)
				.CenterCrop()
				.Fit()
				.Into(target);
		}

		/// <summary>
		/// The placeholder resource is shown while the URL loads.
		/// </summary>
		public static void CenterInsideFitWithPlaceholder(this ImageView target, int placeholderResource, string url)
		{
			Picasso.With(target.Context)
				.Load(url)
				.CenterInside()
				.Fit()
				.Placeholder(placeholderResource)
				.Into(target);
		}

		/// <summary>
		/// The error resource is shown only if the load fails.
		/// </summary>
		public static void CenterInsideFitWithError(this ImageView target, int errorResource, string url)
		{
			Picasso.With(target.Context)
				.Load(url)
				.CenterInside()
				.Fit()
				.Error(errorResource)
				.Into(target);
		}

		public static void CenterInsideFitWithNoCaching(this ImageView target, string url)
		{
			Picasso.With(target.Context)
				.Load(url)
				.CenterInside()
				.Fit()
				.NetworkPolicy(NetworkPolicy.NoCache)
				.Into(target);
		}

		public static void WithNoCachingOrStoring(this ImageView target, string url)
		{
			// NoStore also stops the downloaded result from being written to the disk cache, so
			// each call fetches again.
			Picasso.With(target.Context)
				.Load(url)
				.NetworkPolicy(NetworkPolicy.NoCache, NetworkPolicy.NoStore)
				.Into(target);
		}

		public static void ResizeWithNoCachingOrStoring(this ImageView target, int width, int height, string url)
		{
			Picasso.With(target.Context)
				.Load(url)
				.Resize(width, height)
				.NetworkPolicy(NetworkPolicy.NoCache, NetworkPolicy.NoStore)
				.Into(target);
		}

		/// <summary>
		/// CenterInside scales the whole image to fit within the view, which can leave empty bands.
		/// </summary>
		public static void CenterInsideFit(this ImageView target, string url)
		{
			Picasso.With(target.Context)
				.Load(url)
				.CenterInside()
				.Fit()
				.Into(target);
		}

		public static void CenterInsideFit(this ImageView target, int imageResource)
		{
			Picasso.With(target.Context)
				.Load(imageResource)
				.CenterInside()
				.Fit()
				.Into(target);
		}

		/// <summary>
		/// This builds the same request as CenterCropFit.
		/// </summary>
		public static void CenterFit(this ImageView target, string url)
		{
			Picasso.With(target.Context)
				.Load(url)
				.CenterCrop()
				.Fit()
				.Into(target);
		}

		public static void CenterFit(this ImageView target, int imageResource)
		{
			Picasso.With(target.Context)
				.Load(imageResource)
				.CenterCrop()
				.Fit()
				.Into(target);
		}

		public static void Fit(this ImageView target, string url)
		{
			Picasso.With(target.Context)
				.Load(url)
				.Fit()
				.Into(target);
		}

		public static void Fit(this ImageView target, string url, int placeholder)
		{
			Picasso.With(target.Context)
				.Load(url)
				.Fit()
				.Placeholder(placeholder)
				.Into(target);
		}

		/// <summary>
		/// NoFade shows the image at once, without Picasso's fade-in.
		/// </summary>
		public static void FitNoFade(this ImageView target, string url)
		{
			Picasso.With(target.Context)
				.Load(url)
				.Fit()
				.NoFade()
				.Into(target);
		}

		public static void Fit(this ImageView target, int imageResource)
		{
			Picasso.With(target.Context)
				.Load(imageResource)
				.Fit()
				.Into(target);
		}

		public static void Fit(this ImageView target, File file)
		{
			Picasso.With(target.Context)
				.Load(file)
				.Fit()
				.Into(target);
		}

		public static void FitNoFade(this ImageView target, int resource)
		{
			Picasso.With(target.Context)
				.Load(resource)
				.Fit()
				.NoFade()
				.Into(target);
		}
	}
}

/*
 * Wraps Google Mobile Ads (DFP) requests for slot views, native content ads and interstitials.
 * Each request gets a CustomAdListener that logs and tracks lifecycle events under a "slot-DFP"
 * tag and reports load success as a bool. GetAdView turns that bool into AdProviderEventArgs for
 * its caller. Request builders add custom targeting looked up by the slot name in lower case. The
 * listener invokes callbacks through BeginInvoke rather than directly, so callers such as
 * AdManager post their own UI work back to the activity.
 */
using System;
using Android.App;
using Android.Content;
using Android.Gms.Ads;
using Android.Gms.Ads.DoubleClick;
using Android.Gms.Ads.Formats;
using Dratavo.Media.Common;
using Dratavo.Media.Common.Ads;
using Dratavo.Media.Common.AdPartnerConfig;

namespace Dratavo.Media.Common.Android.Ads
{
	public class DfpAdProvider
	{
		private const string PARTNER_TAG = "DFP";

		public DfpAdProvider ()
		{
			
		}

		/// <summary>
		/// The callback receives either the loaded PublisherAdView or a failure message; this
		/// method never attaches the view to anything, so that is left to the caller.
		/// </summary>
		public void GetAdView(DfpConfig config, AdView view, EventHandler<AdProviderEventArgs<PublisherAdView>> callback)
		{
			var adView = new PublisherAdView (view.Context);
			adView.AdUnitId = config.AdUnitId;
			adView.AdListener = new CustomAdListener (view.Slot,
				(sender, e) => 
				{
					if(e)
					{
						callback(this, new AdProviderEventArgs<PublisherAdView>(adView));
					}
					else
					{
						callback(this, new AdProviderEventArgs<PublisherAdView>("Failed to load DFP Ad"));
					}
				});

			// Mpu1, Mpu2 and Body request the 300x250 medium rectangle; Leaderboard and every
			// other slot request the standard banner.
			switch (view.Slot) 
			{
			case AdSlot.Mpu1:
			case AdSlot.Mpu2:
			case AdSlot.Body:
				adView.SetAdSizes (AdSize.MediumRectangle);
				break;
			case AdSlot.Leaderboard:
				adView.SetAdSizes (AdSize.Banner);
				break;
			default:
				adView.SetAdSizes (AdSize.Banner);
				break;
			}

			var builder = GetAdRequestBuilder (view.Slot, config);
			Logger.Info ("Loading DFP Ad");

			//just in case someone is being a slob
			((Activity)view.Context).RunOnUiThread (() => 
				{
					adView.LoadAd (builder.Build ());
				});
		}

		/// <summary>
		/// Only content ads are registered with ForContentAd, so AppInstallViewBinder plays no part
		/// here. The listener has no callback, so a load or failure is only logged and tracked. The
		/// request carries one fixed targeting pair instead of the per-slot configuration.
		/// </summary>
		public void GetNativeAd (DfpConfig config, Context context, INativeAdViewHolder vh)
		{
			var adLoader = new AdLoader.Builder (context, config.AdUnitId)
				.ForContentAd (new NativeViewBinder (vh))
				.WithAdListener(new CustomAdListener(AdSlot.Native, null))
				.Build ();

			var builder = new PublisherAdRequest.Builder();
			builder.AddCustomTargeting ("zne", "0n");
			adLoader.LoadAd (builder.Build ());
		}

		/// <summary>
		/// The interstitial is shown as soon as it loads, while a failure is only logged by the
		/// listener; the "requested" analytics event is sent right after LoadAd is called.
		/// </summary>
		public void GetIntAd(DfpConfig config, Context context)
		{
			var intAd = new PublisherInterstitialAd (context);
			intAd.AdUnitId = config.AdUnitId;
			intAd.AdListener = new CustomAdListener (AdSlot.Interstitial,
				(sender, e) => 
				{
					if(e)
					{
						intAd.Show();
					}
				});

			var builder = GetAdRequestBuilder (AdSlot.Interstitial, config);
			intAd.LoadAd (builder.Build ());

			var combinedTag = string.Format ("{0}-{1}", AdSlot.Interstitial, PARTNER_TAG);
			Logger.Info (combinedTag + " interstitial ad requested.");
			AnalyticsHelper.TrackEvent ("ads", combinedTag, "requested");
		}

		/// <summary>
		/// Example: slot Mpu1 looks up the key "mpu1", and each key-value pair under it becomes one
		/// targeting entry. A null config, null targeting or missing key gives a builder with no
		/// targeting.
		/// </summary>
		private PublisherAdRequest.Builder GetAdRequestBuilder(AdSlot slot, DfpConfig config)
		{
			var builder = new PublisherAdRequest.Builder ();

			if(config?.CustomTargeting != null && config.CustomTargeting.ContainsKey (slot.ToString ().ToLower ()))
			{
				foreach(var kvp in config.CustomTargeting [slot.ToString ().ToLower ()])
				{
					builder.AddCustomTargeting (kvp.Key, kvp.Value);
				}
			}

			return builder;
		}

		/// <summary>
		/// Fills the holder's views from a loaded native content ad and registers them with the
		/// NativeContentAdView, so the SDK knows which view is the headline, body, image and call
		/// to action.
		/// </summary>
		public class NativeViewBinder : Java.Lang.Object, NativeContentAd.IOnContentAdLoadedListener
		{
			private readonly INativeAdViewHolder _vh;

			public NativeViewBinder(INativeAdViewHolder vh)
			{
				_vh = vh;
			}

			public void OnContentAdLoaded (NativeContentAd ad)
			{
				_vh.TitleTextView.Text = ad.Headline;
				_vh.MessageTextView.Text = ad.Body;
				// The icon first shows the ad's first image and is replaced by the logo when the
				// ad has one.
				_vh.IconImageView.SetImageDrawable (ad.Images [0].Drawable);
				_vh.CallToActionTextView.Text = ad.CallToAction;
				if (ad?.Logo?.Drawable != null)
				{
					_vh.IconImageView.SetImageDrawable (ad.Logo.Drawable);
				}

				_vh.AdView.SetNativeAd (ad);
				_vh.AdView.HeadlineView = _vh.TitleTextView;
				_vh.AdView.BodyView = _vh.MessageTextView;
				_vh.AdView.ImageView = _vh.ImageView;
				_vh.AdView.CallToActionView = _vh.CallToActionTextView;

				// The advertiser view is optional in a holder, so the ad's advertiser text is
				// bound only when the holder supplies one.
				if (_vh.AdvertiserTextView != null) 
				{
					_vh.AdvertiserTextView.Text = ad.Advertiser;
					_vh.AdView.AdvertiserView = _vh.AdvertiserTextView;
				}
			}
		}

		/// <summary>
		/// Binds an app-install ad the same way, without the logo override or the advertiser field.
		/// </summary>
		public class AppInstallViewBinder : Java.Lang.Object, NativeAppInstallAd.IOnAppInstallAdLoadedListener
		{
			private readonly INativeAdViewHolder _vh;

			public AppInstallViewBinder(INativeAdViewHolder vh)
			{
				_vh = vh;
			}

			public void OnAppInstallAdLoaded (NativeAppInstallAd ad)
			{
				_vh.TitleTextView.Text = ad.Headline;
				_vh.MessageTextView.Text = ad.Body;
				_vh.IconImageView.SetImageDrawable (ad.Images [0].Drawable);
				_vh.CallToActionTextView.Text = ad.CallToAction;

				_vh.AdView.SetNativeAd (ad);
				_vh.AdView.HeadlineView = _vh.TitleTextView;
				_vh.AdView.BodyView = _vh.MessageTextView;
				_vh.AdView.ImageView = _vh.ImageView;
				_vh.AdView.CallToActionView = _vh.CallToActionTextView;
			}
		}

		public class DfpAdViewArgs
		{
			public readonly Context Context;
			public readonly AdSlot Slot;
			public readonly DfpConfig PartnerConfig;

			public DfpAdViewArgs(Context context, AdSlot slot, DfpConfig dfpConfig)
			{
				Context = context;
				Slot = slot;
				PartnerConfig = dfpConfig;
			}
		}

		/// <summary>
		/// Translates SDK lifecycle events into log lines and analytics events tagged like
		/// "Mpu1-DFP". Only load success or failure is forwarded to the optional callback.
		/// </summary>
		public class CustomAdListener : AdListener
		{
			public readonly string CombinedTag;
			private EventHandler<bool> _callback;

			public CustomAdListener (AdSlot slot, EventHandler<bool> callback)
			{
				CombinedTag = string.Format ("{0}-{1}", slot, PARTNER_TAG);
				_callback = callback;
			}

			public override void OnAdClosed ()
			{
				base.OnAdClosed ();

				Logger.Info (CombinedTag + " mpu ad closed.");
				AnalyticsHelper.TrackEvent ("ads", CombinedTag, "closed");
			}

			public override void OnAdOpened ()
			{
				base.OnAdOpened ();

				Logger.Info (CombinedTag + " mpu ad opened.");
				AnalyticsHelper.TrackEvent ("ads", CombinedTag, "opened");
			}

			public override void OnAdLeftApplication ()
			{
				base.OnAdLeftApplication ();

				Logger.Info (CombinedTag + " mpu ad clicked and left app.");
				AnalyticsHelper.TrackEvent ("ads", CombinedTag, "clicked");
			}

			public override void OnAdLoaded ()
			{
				base.OnAdLoaded ();

				Logger.Info (string.Format ("{0}: DFP Ad loaded successfully.", CombinedTag));
				AnalyticsHelper.TrackEvent ("ads", CombinedTag, "loaded");
				// A null callback is skipped, as in native requests; otherwise the callback runs
				// asynchronously rather than on the SDK's calling thread.
				_callback?.BeginInvoke (this, true, null, null);
			}

			public override void OnAdFailedToLoad (int errorCode)
			{
				base.OnAdFailedToLoad (errorCode);

				Logger.Info (string.Format ("{0}: Failed to load DFP Ad. Error Code: {1}", CombinedTag, errorCode));
				AnalyticsHelper.TrackEvent ("ads", CombinedTag, "failed " + errorCode);
				_callback?.BeginInvoke (this, false, null, null);
			}
		}
	}
}

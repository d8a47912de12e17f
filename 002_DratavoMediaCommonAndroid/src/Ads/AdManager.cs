/*
 * Picks and runs ad partners for Android ad views, falling back from one partner to the next.
 * PopulateAdView runs on a background task and fetches an ordered partner list for the view's tag
 * and slot. It then tries the partners in order, moving to the next index only when the current
 * provider reports failure. A success replaces the view's children on the UI thread. Initialize
 * must run before any populate or interstitial call, because it creates both providers. Native and
 * interstitial requests go straight to DFP with no fallback.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.Media.Common.Ads;
using Android.Content;
using Android.Gms.Ads.DoubleClick;
using Xamarin.Facebook.Ads;
using Dratavo.Media.Common.Android.Ads;

namespace Dratavo.Media.Common.Android.Ads
{
	public class AdManager : BaseAdManager
	{
		private static AdManager _instance = new AdManager ();
		public static AdManager Instance { get { return _instance; } }

		private DfpAdProvider _dfpAdProvider;
		private FacebookAdProvider _facebookAdProvider;

		public AdManager()
		{

		}

		/// <summary>
		/// The base call runs first because both providers are built from AdConfig as it stands
		/// afterwards; a null AdConfig hands the Facebook provider a null config.
		/// </summary>
		public override void Initialize (string configUrl)
		{
			base.Initialize (configUrl);

			_dfpAdProvider = new DfpAdProvider ();
			_facebookAdProvider = new FacebookAdProvider (AdConfig?.FacebookConfig);
		}

		public void PopulateNativeAdView(INativeAdViewHolder vh)
		{
			_dfpAdProvider.GetNativeAd (AdConfig.DfpConfig, vh.Context, vh);
		}

		public void PopulateAdView(AdView adView, string viewTag)
		{
			// The catch covers only work done on this task, such as GetAdPartners or a synchronous
			// throw from the first provider call; failures reported later through callbacks take
			// the fallback path instead.
			Task.Run (() =>
				{
					try
					{
						var partners = GetAdPartners (viewTag, adView.Slot);

						PopulateAdViewFromPartner (partners, 0, adView, viewTag);
					}
					catch (Exception ex)
					{
						Logger.Error ("Failed to load ad.", ex, true);
					}
				});
		}

		/// <summary>
		/// Example: with partners [Dfp, Facebook], index 0 asks DFP; a failure calls back with
		/// index 1, which asks Facebook; a second failure gives index 2, which is at least Count,
		/// so the view keeps what it had.
		/// </summary>
		void PopulateAdViewFromPartner (List<AdPartner> partners, int index, AdView view, string viewTag)
		{
			if (partners == null || index >= partners.Count || partners.Count == 0) 
			{
				return;
			}

			switch (partners[index]) 
			{
			case AdPartner.Dfp:
				GetDfpAdView (partners, index, view, viewTag);
				break;
			case AdPartner.Facebook:
				GetFacebookAdView (partners, index, view, viewTag);
				break;
			// An unrecognised partner ends the chain here, because nothing advances the index.
			default:
				break;
			}
		}

		void GetDfpAdView (List<AdPartner> partners, int index, AdView adView, string viewTag)
		{
			// The callback may arrive off the UI thread, so the view change is posted to the
			// activity; adView.Context must be an Activity for the cast.
			_dfpAdProvider.GetAdView (AdConfig.DfpConfig, adView, (sender, e) =>
				{
					if (e.Success) 
					{
						((global::Android.App.Activity)adView.Context).RunOnUiThread (() =>
							{
								adView.RemoveAllViews ();
								adView.AddView (e.View);
							});
					} 
					else 
					{
						PopulateAdViewFromPartner (partners, index + 1, adView, viewTag);
					}
				});
		}

		void GetFacebookAdView(List<AdPartner> partners, int index, AdView adView, string viewTag)
		{
			// The Facebook provider takes an untyped parameter object, so the same success-or-next
			// logic is wrapped in AdViewParameters.
			var parms = new FacebookAdProvider.AdViewParameters (
				(sender, e) => 
				{
					if (e.Success) 
					{
						((global::Android.App.Activity)adView.Context).RunOnUiThread (() =>
							{
								adView.RemoveAllViews ();
								adView.AddView (e.View);
							});
					} 
					else 
					{
						PopulateAdViewFromPartner (partners, index + 1, adView, viewTag);
					}
				}
			);

			_facebookAdProvider.GetAdView (adView, parms);
		}

		public override void DisplayInterstitial (object context)
		{
			Logger.Info ("Attempting to display an interstitial ad.");
			_dfpAdProvider.GetIntAd (AdConfig.DfpConfig, context as Context);
		}
	}
}

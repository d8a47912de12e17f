/*
 * Loads Facebook Audience Network rectangle ads one at a time. GetAdView builds the Facebook view
 * on the UI thread and queues a Holder with that view, the target AdView and the caller's
 * callback. Requests are drained in order because this single object listens to every ad, so
 * OnAdLoaded and OnError assume the result belongs to _inProgress. Each handler reports to that
 * holder's callback and then dequeues the next request. When the queue empties, processing stops
 * until a new request restarts it.
 */
using System;
using Android.App;
using System.Collections.Generic;
using Android.Runtime;
using Dratavo.Media.Common.AdPartnerConfig;
using Xamarin.Facebook.Ads;
using Dratavo.Media.Common.Ads;
using Dratavo.Media.Common.Android.Ads;
using FacebookConfig = Dratavo.Media.Common.AdPartnerConfig.FacebookConfig;

namespace Dratavo.Media.Common.Android.Ads
{
	public class FacebookAdProvider : Java.Lang.Object, IAdProvider<AdView>, IAdListener
	{
		public const string PARTNER_TAG = "FBK";

		private bool _queueProcessing = false;
		private Queue<Holder> _adQueue;
		private Holder _inProgress;
		private FacebookConfig _config;

		public FacebookAdProvider(FacebookConfig config)
		{
			_config = config;
			_adQueue = new Queue<Holder> ();
		}

		/// <summary>
		/// Every slot uses the 250-high rectangle size; the Native slot switches only the placement
		/// id, and all other slots use the MPU placement.
		/// </summary>
		public void GetAdView (AdView adview, object parameters)
		{
			var parms = parameters as AdViewParameters;
			if (parms == null) 
			{
				throw new Exception ("Parameter object is expected to be of type AdViewParameters");
			}

			var size = AdSize.RectangleHeight250;
			var placementId = _config.MpuPlacementId;

			switch (adview.Slot) 
			{
			case AdSlot.Native:
				placementId = _config.NativePlacementId;
				break;
			default:
				break;
			}

			((Activity)adview.Context).RunOnUiThread (() =>
				{
					var ad = new Xamarin.Facebook.Ads.AdView(adview.Context, placementId, size);

					ad.SetAdListener(this);
					_adQueue.Enqueue(new Holder(ad, adview, parms.Callback));
					StartAdQueueProcessing();
				});
		}

		/// <summary>
		/// A request that arrives while another is loading only joins the queue; the running chain
		/// of load callbacks will reach it.
		/// </summary>
		void StartAdQueueProcessing ()
		{
			if (!_queueProcessing) 
			{
				_queueProcessing = true;
				ProcessAdQueue ();
			} 
		}

		/// <summary>
		/// Clearing _inProgress when the queue runs dry marks that no load is outstanding.
		/// </summary>
		void ProcessAdQueue()
		{
			if (_adQueue.Count == 0) 
			{
				_queueProcessing = false;
				_inProgress = null;
			} 
			else 
			{
				_inProgress = _adQueue.Dequeue ();
				Logger.Info (string.Format ("{0}: Loading Facebook Ad", _inProgress.CombinedTag));
				_inProgress.FacebookAdView.LoadAd ();
			}
		}

		public void OnAdClicked (IAd ad)
		{
			// A clicked ad is shown in the AdView it filled; the holder in progress, if any, is
			// another request's.
			var combinedTag = string.Format ("{0}-{1}", ((ad as Xamarin.Facebook.Ads.AdView)?.Parent as AdView)?.Slot, PARTNER_TAG);
			Logger.Info (string.Format ("{0}: Facebook Ad clicked.", combinedTag));
			AnalyticsHelper.TrackEvent ("ads", combinedTag, "clicked");
		}

		public void OnAdLoaded (IAd ad)
		{
			Logger.Info (string.Format ("{0}: Facebook Ad loaded successfully.", _inProgress.CombinedTag));
			// The loaded Facebook view is passed back unattached, and the caller's callback places
			// it into the target view.
			_inProgress.Callback (this, new AdProviderEventArgs<Xamarin.Facebook.Ads.AdView>(_inProgress.FacebookAdView));
			ProcessAdQueue ();
		}

		public void OnError (IAd ad, AdError error)
		{
			Logger.Info (string.Format ("{0}: Failed to load Facebook Ad. ", _inProgress.CombinedTag) + error.ErrorMessage);
			_inProgress.Callback (this, new AdProviderEventArgs<Xamarin.Facebook.Ads.AdView>(error.ErrorMessage));
			ProcessAdQueue ();
		}

		public void OnLoggingImpression (IAd ad)
		{
			Logger.Info ("Facebook Ad impression occurred");
		}

		public class AdViewParameters
		{ 
			public readonly EventHandler<AdProviderEventArgs<Xamarin.Facebook.Ads.AdView>> Callback;

			public AdViewParameters(EventHandler<AdProviderEventArgs<Xamarin.Facebook.Ads.AdView>> callback)
			{
				Callback = callback;
			}
		}

		/// <summary>
		/// Keeps one queued request together, so a load result can be matched to its target and
		/// callback; the tag has the form "Mpu1-FBK".
		/// </summary>
		class Holder
		{
			public readonly string CombinedTag;
			public readonly Xamarin.Facebook.Ads.AdView FacebookAdView;
			public readonly AdView AdView;
			public readonly EventHandler<AdProviderEventArgs<Xamarin.Facebook.Ads.AdView>> Callback;

			public Holder(Xamarin.Facebook.Ads.AdView facebookAdView, AdView adView, EventHandler<AdProviderEventArgs<Xamarin.Facebook.Ads.AdView>> callback)
			{
				CombinedTag = string.Format ("{0}-{1}", adView.Slot, PARTNER_TAG);
				FacebookAdView = facebookAdView;
				AdView = adView;
				Callback = callback;
			}
		}
	}
}

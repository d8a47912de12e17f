/*
 * Shared plumbing for DFP ad requests, with subclasses supplying RequestAd and GetAdView.
 * Subclasses build each request from GetAdRequestBuilder and attach the listener from
 * GetAdListener. That listener logs and tracks every lifecycle callback under CombinedTag. It
 * turns a successful or failed load into the public AdReceived or AdFailed event, keyed by
 * SlotTag. All configuration is fixed in the constructor and never changes afterwards.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Gms.Ads;
using Android.Gms.Ads.DoubleClick;
using Dratavo.Media.Common.Ads;

namespace Dratavo.Media.Common.Android.Ads
{
    public abstract class BaseDfpAdQueuer : IAdQueuer
    {
        public event AdFailedEvent AdFailed;
        public event AdReceivedEvent AdReceived;
        public int Priority { get; private set; }
        public string SlotTag { get; private set; }
        public string VendorTag => "DFP";

        /// <summary>
        /// Key/value pairs copied into every request as custom targeting; must be non-null, since
        /// GetAdRequestBuilder enumerates it.
        /// </summary>
        protected Dictionary<string, string> Targeting { get; private set; }
        protected string CombinedTag { get; private set; }
        protected Context Context { get; private set; }
        protected string AdUnitId { get; private set; }

        public BaseDfpAdQueuer(Context context, string slotTag, int priority, string adUnitId,
            Dictionary<string, string> targeting)
        {
            Context = context;
            AdUnitId = adUnitId;
            SlotTag = slotTag;
            Priority = priority;
            Targeting = targeting;

            // Prefix for log lines and the analytics label, e.g. slot "INT" gives "INT-DFP".
            CombinedTag = $"{SlotTag}-{VendorTag}";
        }

        public abstract void RequestAd();

        public abstract object GetAdView();

        protected PublisherAdRequest.Builder GetAdRequestBuilder()
        {
            // Create a new ad request.
            PublisherAdRequest.Builder adRequestBuilder = new PublisherAdRequest.Builder();
            // Every pair becomes one custom targeting entry; the builder is returned unbuilt so
            // callers call Build themselves.
            foreach (var pair in Targeting)
            {
                adRequestBuilder.AddCustomTargeting(pair.Key, pair.Value);
            }

            return adRequestBuilder;
        }

        /// <summary>
        /// A fresh listener per call, with handlers closing over this instance; only loaded and
        /// failed raise public events, the rest just log and track.
        /// </summary>
        protected CustomAdListener GetAdListener()
        {
            var listener = new CustomAdListener();
            listener.AdClosed += () =>
            {
                Logger.Info($"{CombinedTag} mpu ad closed.");
                AnalyticsHelper.TrackEvent("ads", CombinedTag, "closed");
            };
            listener.AdLoaded += () =>
            {
                Logger.Info($"{CombinedTag} mpu ad loaded.");
                AnalyticsHelper.TrackEvent("ads", CombinedTag, "loaded");
                OnAdReceived();
            };
            listener.AdOpened += () =>
            {
                Logger.Info($"{CombinedTag} mpu ad opened.");
                AnalyticsHelper.TrackEvent("ads", CombinedTag, "opened");
            };
            listener.AdLeftApp += () =>
            {
                Logger.Info($"{CombinedTag} mpu ad clicked and left app.");
                AnalyticsHelper.TrackEvent("ads", CombinedTag, "clicked");
            };
            listener.AdFailed += errorCode =>
            {
                Logger.Info($"{CombinedTag} mpu ad failed to load with error code: {errorCode}");
                AnalyticsHelper.TrackEvent("ads", CombinedTag, $"failed {errorCode}");
                OnAdFailed();
            };
            return listener;
        }

        /// <summary>
        /// Passes GetAdView() so subscribers receive whatever ad object the subclass currently
        /// holds; nothing is raised without subscribers.
        /// </summary>
        protected void OnAdReceived()
        {
            if (AdReceived != null)
            {
                AdReceived.Invoke(SlotTag, VendorTag, GetAdView());
            }
        }

        /// <summary>
        /// Failure carries only the slot tag, with no vendor, view or error code.
        /// </summary>
        protected void OnAdFailed()
        {
            if (AdFailed != null)
            {
                AdFailed.Invoke(SlotTag);
            }
        }
    }
}

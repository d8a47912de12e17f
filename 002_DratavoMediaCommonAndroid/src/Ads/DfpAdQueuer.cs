/*
 * Requests a medium-rectangle banner. Each RequestAd builds a new PublisherAdView that replaces
 * the previous one, and GetAdView returns the latest. A null context or any exception while
 * setting up ends in the failure event instead of a request.
 */
using System;
using Android.Content;
using Android.Gms.Ads;
using Android.Gms.Ads.DoubleClick;

namespace Dratavo.Media.Common.Android.Ads
{
    public class DfpAdQueuer : BaseDfpAdQueuer
    {

        #region fields

        private PublisherAdView _adView;

        #endregion

        #region constructor

        public DfpAdQueuer(Context context, string slotTag, int priority, string adUnitID,
            System.Collections.Generic.Dictionary<string, string> targeting) : base(context, slotTag, priority,
            adUnitID, targeting)
        {
        }

        #endregion

        #region methods

        public override void RequestAd()
        {
            // Without a context no view can be built, so failure is reported at once.
            if (Context == null)
            {
                OnAdFailed();
                return;
            }

            try
            {
                // A new view per request; the field then points at it, not at any earlier view.
                _adView = new PublisherAdView(Context) {AdUnitId = AdUnitId};
                _adView.SetAdSizes(AdSize.MediumRectangle);

                var adRequestBuilder = GetAdRequestBuilder();
                // The listener is set before LoadAd so load callbacks reach it.
                _adView.AdListener = GetAdListener();

                _adView.LoadAd(adRequestBuilder.Build());

                Logger.Info($"{CombinedTag} mpu ad requested.");
                AnalyticsHelper.TrackEvent("ads", CombinedTag, "requested");
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to request DFP Display Ad due to exception.", ex, true);
                // Any exception during setup is reported as a normal ad failure.
                OnAdFailed();
            }
        }

        /// <summary>
        /// Null until RequestAd has created a view.
        /// </summary>
        public override object GetAdView()
        {
            return _adView;
        }

        #endregion
    }
}

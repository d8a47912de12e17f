/*
 * Loads a full-screen interstitial under the fixed slot tag "INT". One ad object is created in the
 * constructor and reused by every RequestAd. It shows itself as soon as loading completes. Load
 * and failure events come from the base listener.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Gms.Ads;
using Android.Gms.Ads.DoubleClick;

namespace Dratavo.Media.Common.Android.Ads
{
    public class DfpInterstitialAdQueuer : BaseDfpAdQueuer
    {
        #region fields

        private PublisherInterstitialAd _intAd;

        #endregion

        #region constructor

        public DfpInterstitialAdQueuer(Context context, int priority, string adUnitID,
            Dictionary<string, string> targeting) : base(
            context, "INT", priority, adUnitID, targeting)
        {
            _intAd = new PublisherInterstitialAd(Context) {AdUnitId = AdUnitId};

            var listener = GetAdListener();
            // Added after GetAdListener's handlers, so on load AdReceived is raised before the ad
            // is shown.
            listener.AdLoaded += () => { _intAd.Show(); };
            _intAd.AdListener = listener;
        }

        #endregion

        #region methods

        /// <summary>
        /// Reuses the ad object built in the constructor rather than creating a new one.
        /// </summary>
        public override void RequestAd()
        {
            if (Context == null)
            {
                OnAdFailed();
                return;
            }

            try
            {
                var builder = GetAdRequestBuilder();

                _intAd.LoadAd(builder.Build());
                Logger.Info($"{CombinedTag} interstitial ad requested.");
                AnalyticsHelper.TrackEvent("ads", CombinedTag, "requested");
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to request DFP Interstitial Ad due to exception.", ex, true);
                OnAdFailed();
            }
        }

        /// <summary>
        /// Returns the interstitial object itself, which is what AdReceived subscribers receive.
        /// </summary>
        public override object GetAdView()
        {
            return _intAd;
        }

        #endregion
    }
}

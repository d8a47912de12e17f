/*
 * Tracks a page counter and a timestamp to decide when an interstitial ad is due; showing one
 * resets both.
 */
using System;

namespace Dratavo.Media.Common.Ads
{
    public class NewAdManager : IAdManager
    {
        private const int INTERSTITIAL_AD_PAGE_INTERVAL = 15;
        private const int INTERSTITIAL_AD_TIME_INTERVAL = 5;
        private const int INTERSTITIAL_AD_FIRST_TIME_MAX = 8;
        private const int INTERSTITIAL_AD_FIRST_TIME_MIN = 3;
        private int _adPageCount;
        private DateTime _adTimestamp;

        public NewAdManager()
        {
            // Randomly delay the ad slightly so it doesn't always hit at the same time
            _adPageCount = new Random().Next(7, 12);
            _adTimestamp = DateTime.Now;
        }

        private bool ShouldShowInterstitial()
        {            
            // True when the counter is a multiple of 15, zero included, or more than five minutes
            // have passed: for a timestamp set six minutes ago, AddMinutes(5) is still earlier
            // than now.
            return (_adPageCount % INTERSTITIAL_AD_PAGE_INTERVAL == 0) 
                   || _adTimestamp.AddMinutes(INTERSTITIAL_AD_TIME_INTERVAL) < DateTime.Now;
        }

        private void ShowInterstitial()
        {
            _adPageCount = 0;
            _adTimestamp = DateTime.Now;
        }
    }
}

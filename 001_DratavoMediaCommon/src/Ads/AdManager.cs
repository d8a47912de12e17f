/*
 * Process-wide singleton that decides, on each page view, whether an interstitial should be
 * requested, using counters it keeps only in memory. AdQueue calls ShouldRequestInterstitial
 * whenever a configured slot's queue starts, and calls InterstitialReceived when an INT ad
 * arrives. Receiving an ad raises the creative count and restarts page counting. Initialize stores
 * the install time in Settings so that the first-use delay can be measured in minutes. The
 * counters start at zero in every process, and the same counters serve every slot that has a
 * config.
 */
using System;
using System.Collections.Generic;

namespace Dratavo.Media.Common.Ads
{
    public class AdManager
    {
        public List<string> PurchasedProductIds = new List<string>();

        private static AdManager _instance;

        /// <summary>
        /// Page views counted since the last received interstitial; InterstitialReceived resets it
        /// to zero.
        /// </summary>
        protected int _currentPageCount;
        protected int _totalCreativeCount;
        /// <summary>
        /// Once true, pacing moves from InitialPageDelay to BetweenPageDelay and MaxCreatives.
        /// </summary>
        protected bool _displayedFirstAd;

        protected AdManager()
        {
        }

        public static AdManager GetInstance()
        {
            if (_instance == null)
                return _instance = new AdManager();

            return _instance;
        }

        protected int MinutesSinceInstall
        {
            get
            {
                try
                {
                    var timeSinceInstall = DateTime.UtcNow - Settings.InstallDateTime;
                    return (int) timeSinceInstall.TotalMinutes;
                }
                catch {
                    // Any exception while reading the install time counts as a long-installed app,
                    // so the first-use delay check passes.
                    return int.MaxValue;
                }

            }
        }

        public void Initialize()
        {
            Logger.Info(string.Format("AdManager => Install DateTime: {0}", Settings.InstallDateTime.ToString()));

            // A stored time less than 2 minutes old, or one in the future (negative minutes), is
            // replaced with the current time.
            if (MinutesSinceInstall < 2)
            {
                Settings.InstallDateTime = DateTime.UtcNow;
                Logger.Info("AdManager => Initialize() - Setting first install time.");
            }
            else
            {
                Logger.Info("AdManager => Initialized() - First install time already set.");
            }
        }

        public void InterstitialReceived()
        {
            if (!_displayedFirstAd)
                _displayedFirstAd = true;

            IncrementCreativeCount();
            ResetPageCount();
            Logger.Info("AdManager => CreativeSuccessful()");
        }


        public virtual bool ShouldRequestInterstitial(IPageResponse response)
        {
            // Page views inside the first-use window still count, so when the window closes the
            // count may already be past InitialPageDelay. Worked example with 3/10/9/15: after 15
            // minutes, pages 1 and 2 return false and page 3 returns true. After that ad is
            // received, the next true is at page 10, and after 9 creatives every call returns
            // false.
            if (response != null && response.FirstUseTimeDelay > 0)
            {
                Logger.Info("AdManager => Minutes until first ad after first install is " + response.FirstUseTimeDelay + " and " + MinutesSinceInstall + " have passed.");
                if (MinutesSinceInstall < response.FirstUseTimeDelay)
                {
                    IncrementPageCount();
                    return false;
                }
            }

            // A null config or an InitialPageDelay of 0 turns interstitials off, and the page is
            // not counted.
            if (response == null || response.InitialPageDelay == 0)
                return false;

            IncrementPageCount();
            Logger.Info("AdManager => Reached page " + _currentPageCount);

            if (!_displayedFirstAd)
            {
                if (_currentPageCount >= response.InitialPageDelay)
                {
                    Logger.Info("AdManager => Reached initial creative page delay of " + response.InitialPageDelay);
                    return true;
                }
                return false;
            }

            if (_totalCreativeCount >= response.MaxCreatives)
            {
                Logger.Info("AdManager => Passed max creatives for this session of " + response.MaxCreatives);
                return false;
            }

            if (_currentPageCount >= response.BetweenPageDelay)
            {
                Logger.Info("AdManager => Reached cyclic creative page delay of " + response.BetweenPageDelay);
                return true;
            }

            return false;
        }

        protected void IncrementPageCount()
        {
            _currentPageCount++;
        }

        protected void ResetPageCount()
        {
            _currentPageCount = 0;
        }

        protected void IncrementCreativeCount()
        {
            _totalCreativeCount++;
        }
    }
}

/*
 * Runs a waterfall of ad requests for each slot. The queuers for a slot are kept sorted by
 * ascending Priority, and StartQueueForSlot asks them one at a time until one of them reports an
 * ad. A queuer's AdFailed moves the slot on to its next queuer; running out of queuers raises
 * QueueFailed, while AdReceived raises QueueCompleted with the ad view. A slot with a pacing
 * config (INT always has one) first asks the AdManager singleton, which can stop the queue before
 * any request is made. The three dictionaries are keyed by slot tag.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dratavo.Media.Common.Ads
{
    public class AdQueue : IDisposable
    {
        public const string ATF_SLOT = "ATF";
        public const string BTF_SLOT = "BTF";
        public const string INT_SLOT = "INT";

        public delegate void QueueCompletedEvent(object adView, string slotTag, string vendorTag);
        public delegate void QueueFailedEvent(string slot, string error);

        public event QueueCompletedEvent QueueCompleted;
        public event QueueFailedEvent QueueFailed;

        /// <summary>
        /// Slot tag to its queuers in try order; _adQueuePositions holds the index of the next
        /// queuer to try for each slot.
        /// </summary>
        private Dictionary<string, List<IAdQueuer>> _adQueues;
        private Dictionary<string, IPageResponse> _adQueueConfigs;
        private Dictionary<string, int> _adQueuePositions;

        /// <summary>
        /// INT pacing used when the constructor gets null or when a slot's stored config is null.
        /// </summary>
        private static IPageResponse DefaultIntConfig = new AdConfigResponse()
        {
            InitialPageDelay = 3,
            BetweenPageDelay = 10,
            MaxCreatives = 9,
            FirstUseTimeDelay = 15,
        };

        public AdQueue(IPageResponse intConfig = null)
        {
            _adQueues = new Dictionary<string, List<IAdQueuer>>();
            _adQueueConfigs = new Dictionary<string, IPageResponse>();
            _adQueuePositions = new Dictionary<string, int>();
            if (intConfig != null)                
                _adQueueConfigs.Add(INT_SLOT, intConfig);
            else
                _adQueueConfigs.Add(INT_SLOT, DefaultIntConfig);
        }

        /// <summary>
        /// Replaces any existing entry, INT included; a null value falls back to DefaultIntConfig
        /// when the queue starts.
        /// </summary>
        public void AddConfiguration(string slot, IPageResponse response)
        {
            _adQueueConfigs[slot] = response;
        }

        public void AddQueuerForSlot(IAdQueuer queuer)
        {
            string slot = queuer.SlotTag;
            string vendor = queuer.VendorTag;

            if (_adQueues.ContainsKey(slot))
            {
                Logger.Info("AdQueue => AddQueueForSlot() - " + vendor + " has been added to " + slot + " queue.");
                List<IAdQueuer> queue = _adQueues[slot];
                queue.Add(queuer);
                // OrderBy is a stable sort, so queuers with equal Priority keep the order in which
                // they were added; lower values are tried first.
                _adQueues[slot] = queue.OrderBy(q => q.Priority).ToList();
            }
            else
            {
                Logger.Info("AdQueue => AddQueuerForSlot() - A slot for " + slot + " has been created.");
                Logger.Info("AdQueue => AddQueueForSlot() - " + vendor + " has been added to " + slot + " queue.");
                List<IAdQueuer> queue = new List<IAdQueuer>();
                queue.Add(queuer);

                _adQueues.Add(slot, queue);
                _adQueuePositions.Add(slot, 0);
            }

            // Handlers are subscribed once for each call, and Dispose removes them.
            queuer.AdReceived += AdReceived;
            queuer.AdFailed += AdFailed;
        }

        public void StartQueueForSlot(string slot)
        {
            // Restarting abandons any waterfall in progress; for an unknown slot, the indexer also
            // creates a position entry.
            _adQueuePositions[slot] = 0;

            // The pacing check comes before the slot check, so AdManager counts a page even when
            // the slot has no queuers.
            if (_adQueueConfigs.ContainsKey(slot))
            {
                var adConfig = _adQueueConfigs[slot];

                // If the page response isn't set, use the default. Interstitial ads use this queue.
                if (adConfig == null)
                    adConfig = DefaultIntConfig;

                var shouldRequestAd = AdManager.GetInstance().ShouldRequestInterstitial(adConfig);

                if (!shouldRequestAd)
                {
                    Logger.Info("No ad being displayed due to Ad Manager.");
                    OnQueueFailed(slot, "Ad Manager determined no ad should be displayed due to configuration for slot.");
                    return;
                }
            }

            if (!_adQueues.ContainsKey(slot))
            {
                Logger.Info("AdQueue => StartQueueForSlot() - " + slot + " is not a valid slot.");
                OnQueueFailed(slot, "Not a valid slot.");
                return;
            }
                
            Logger.Info("AdQueue => StartQueueForSlot() - Queue started for slot " + slot + ".");
            RequestNextAdForSlot(slot);
        }

        private void RequestNextAdForSlot(string slot)
        {
            var queue = _adQueues[slot];
            var position = _adQueuePositions[slot];
            // Past the end of the list this gives null, which ends the waterfall.
            var nextQueue = queue.ElementAtOrDefault(position);

            if (nextQueue != null)
            {
                // The position is advanced before RequestAd, so a failure callback fired from
                // inside RequestAd moves to the next queuer instead of retrying this one. Example
                // with queuers A(1) and B(2): A is requested and the position becomes 1; A fails,
                // B is requested and the position becomes 2; B fails and QueueFailed is raised.
                _adQueuePositions[slot] = ++position;
                Logger.Info("AdQueue => RequestNextAdForSlot() - " + nextQueue.VendorTag + " Ad requested for slot " + slot + ".");
                nextQueue.RequestAd();
            }
            else
            {
                Logger.Info("AdQueue => RequestNextAdForSlot() - " + slot + " has no more queuers.");
                OnQueueFailed(slot, "Queue ended without successful ad.");
            }
        }

        private void AdReceived(string slot, string vendor, object adView)
        {
            // Only INT successes feed the pacing counters.
            if (slot == INT_SLOT)
                AdManager.GetInstance().InterstitialReceived();
            
            // With no listener the ad view is dropped, although an INT success is still counted.
            if (QueueCompleted != null)
            {
                Logger.Info("AdQueue => AdReceived - " + slot + " queue completed with ad from " + vendor + ".");
                QueueCompleted.Invoke(adView, slot, vendor);
            }
        }

        private void AdFailed(string slot)
        {
            RequestNextAdForSlot(slot);
        }

        /// <summary>
        /// Listeners always receive the error text prefixed with "Failed: ".
        /// </summary>
        private void OnQueueFailed(string slot, string error)
        {
            if (QueueFailed != null)
                QueueFailed.Invoke(slot, "Failed: " + error);
        }

        public void Dispose()
        {
            // Clears listeners and unsubscribes from the queuers, so later results no longer reach
            // this object or request further ads.
            QueueCompleted = null;
            QueueFailed = null;
            foreach (var queuer in _adQueues.Values.SelectMany(q => q))
            {
                queuer.AdReceived -= AdReceived;
                queuer.AdFailed -= AdFailed;
            }
        }
    }
}

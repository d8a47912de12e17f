/*
 * Per-screen settings found by ViewTag; its partners back up slot partners, and InContentInterval
 * feeds GetAdFrequency.
 */
using System.Collections.Generic;

namespace Dratavo.Media.Common.Ads
{
	public class AdScreenConfig
	{
		public AdScreenConfig()
		{
		}

		public string ViewTag;
		public List<AdSlotConfig> AdSlotConfigs;
		public List<AdPartner> AdPartners;
		public int InContentInterval;
		public bool ShowInterstitial;
	}
}

/*
 * Root of the ad config JSON that BaseAdManager deserializes; its AdPartners list is the last
 * fallback in GetAdPartners.
 */
using System.Collections.Generic;

namespace Dratavo.Media.Common.Ads
{
	public class AdConfig
	{
		public AdConfig()
		{
		}

		public InterstitialConfig InterstitialConfig;
		public List<AdScreenConfig> AdScreenConfigs;
		public List<AdPartner> AdPartners;

		public AdPartnerConfig.DfpConfig DfpConfig;
		public AdPartnerConfig.FacebookConfig FacebookConfig;
	}
}

/*
 * Read by CheckInterstitial: TimeOffset in seconds, then the screen offset and the repeat
 * interval.
 */
using System.Collections.Generic;

namespace Dratavo.Media.Common.Ads
{
	public class InterstitialConfig
	{
		public InterstitialConfig()
		{
		}

		public List<AdPartner> AdPartners;
		public int TimeOffset;
		public int ScreenOffset;
		public int ScreenInterval;
	}
}

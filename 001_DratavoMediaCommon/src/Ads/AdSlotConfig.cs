/*
 * Partner list for one slot, checked first in GetAdPartners.
 */
using System.Collections.Generic;

namespace Dratavo.Media.Common.Ads
{
	public class AdSlotConfig
	{
		public AdSlotConfig()
		{
		}

		public AdSlot AdSlot;
		public List<AdPartner> AdPartners;
	}
}

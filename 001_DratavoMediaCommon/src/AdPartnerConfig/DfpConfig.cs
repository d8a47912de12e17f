/*
 * Deserialized DFP settings: tracking and ad unit ids, plus custom targeting as a two-level string
 * map.
 */
using System.Collections.Generic;

namespace Dratavo.Media.Common.AdPartnerConfig
{
	public class DfpConfig
	{
		public DfpConfig()
		{
		}

		public string TrackingId;
		public string AdUnitId;
		public Dictionary<string, Dictionary<string, string>> CustomTargeting;
	}
}

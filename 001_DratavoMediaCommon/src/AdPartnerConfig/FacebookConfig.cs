/*
 * Holds the Facebook placement ids, one per ad kind, as part of AdConfig.
 */
namespace Dratavo.Media.Common.AdPartnerConfig
{
	public class FacebookConfig
	{
		public FacebookConfig()
		{
		}

		public string MpuPlacementId { get; set; }
		public string IntPlacementId { get; set; }
		public string NativePlacementId { get; set; }
	}
}

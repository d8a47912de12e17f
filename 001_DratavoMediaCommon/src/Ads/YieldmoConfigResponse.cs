/*
 * Holds the Yieldmo app ID and the ATF and BTF placement IDs for Android and iOS, read by
 * YieldmoConfig.GetConfig from the cached JSON; keys missing from it stay null.
 */
using Newtonsoft.Json;

namespace Dratavo.Media.Common.Ads
{
    public class YieldmoConfigResponse
    {
        [JsonProperty("AndroidAppID")]
        public string AndroidAppID { get; set; }
        [JsonProperty("AndroidAtfPlacementID")]
        public string AndroidAtfPlacementID { get; set; }
        [JsonProperty("AndroidBtfPlacementID")]
        public string AndroidBtfPlacementID { get; set; }

        [JsonProperty("IosAppID")]
        public string IosAppID { get; set; }
        [JsonProperty("IosAtfPlacementID")]
        public string IosAtfPlacementID { get; set; }
        [JsonProperty("IosBtfPlacementID")]
        public string IosBtfPlacementID { get; set; }
    }
}

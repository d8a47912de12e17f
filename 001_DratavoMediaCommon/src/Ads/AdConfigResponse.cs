/*
 * Holds the four integer pacing settings, read from camelCase JSON keys, that
 * AdManager.ShouldRequestInterstitial checks through IPageResponse to decide whether an
 * interstitial is requested.
 */
using Newtonsoft.Json;

namespace Dratavo.Media.Common.Ads
{
    public class AdConfigResponse : IPageResponse
    {
        [JsonProperty("initialPageDelay")]
        public int InitialPageDelay { get; set; }

        [JsonProperty("betweenPageDelay")]
        public int BetweenPageDelay { get; set; }

        [JsonProperty("maxCreatives")]
        public int MaxCreatives { get; set; }

        [JsonProperty("firstUseTimeDelay")]
        public int FirstUseTimeDelay { get; set; }
    }
}

/*
 * Holds one compile-time constant: the address of an ad configuration JSON file.
 */
namespace Dratavo.Media.Calralia.Common.Source
{
    public static class CalraliaUrls
    {
        public const string AD_CONFIG_URL = "http://cdn.example/mobile/calralia/AdConfig.json";
    }
}

using System.Net.Http;
using System.Threading.Tasks;
using ModernHttpClient;

namespace Dratavo.Media.Common.Helpers
{
    public static class WebRequestHelper
    {
        /// <summary>
        /// Downloads the text at the URL; a failed request throws to the caller.
        /// </summary>
        public static async Task<string> GetAsync(string url)
        {
            using (var client = new HttpClient(new NativeMessageHandler()))
            {
                return await client.GetStringAsync(url).ConfigureAwait(false);
            }
        }
    }
}

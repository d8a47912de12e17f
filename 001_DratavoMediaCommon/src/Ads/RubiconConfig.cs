/*
 * Fetches an ad configuration JSON document, caches it in local storage and reads the cached copy
 * back as a typed object. GetConfig only reads a file that an earlier DownloadConfig wrote under
 * the same name and never goes to the network. Both methods block on asynchronous calls and report
 * failure by returning false instead of throwing.
 */
using System;
using Dratavo.Media.Common;
using Newtonsoft.Json;
using PCLStorage;
using System.Net.Http;
using ModernHttpClient;
using System.IO;

namespace Dratavo.Media.Common.Ads
{
    public class RubiconConfig
    {
        public RubiconConfig()
        {
        }

        /// <summary>
        /// The response text is written without parsing, overwriting any previous cached file, so
        /// bad JSON is only caught when GetConfig reads it.
        /// </summary>
        public static bool DownloadConfig(string url, string fileName)
        {
            var sw = TimeProfiler.Start();
            try
            {
                using (var client = new HttpClient(new NativeMessageHandler()))
                {
                    var jsonString = client.GetStringAsync(url).Result;

                    var pclFolder = FileSystem.Current.LocalStorage;
                    var pclFile = pclFolder.CreateFileAsync(fileName, CreationCollisionOption.ReplaceExisting).Result;
                    pclFile.WriteAllTextAsync(jsonString).Wait();

                    Logger.Info("RubiconConfig => Download() - Saved rubicon config to " + pclFile.Path);
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.Warn(ex);
                return false;
            }
            finally
            {
                // Recorded in both outcomes, so failed downloads are timed too.
                TimeProfiler.StopAndRecord(sw, "RubiconConfig => Download()");            
            }
        }

        /// <summary>
        /// On a missing file, an unreadable stream or invalid JSON, logs the error and returns
        /// false with config null.
        /// </summary>
        public static bool GetConfig(string fileName, out RubiconConfigResponse config)
        {
            try
            {
                var pclFolder = FileSystem.Current.LocalStorage;
                var pclFile = pclFolder.GetFileAsync(fileName).Result;
                var serializer = new JsonSerializer();
                var pclStream = pclFile.OpenAsync(FileAccess.Read).Result;

                // Disposing the reader closes the stream it wraps.
                using (var pclReader = new StreamReader(pclStream))
                    config = (RubiconConfigResponse)serializer.Deserialize(pclReader, typeof(RubiconConfigResponse));

                Logger.Info("RubiconConfig => Got rubicon config from cache.");

                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("RubiconConfig => Get rubicon config from cache failed.", ex, true);
                config = null;
                return false;
            }
        }
    }

    /// <summary>
    /// Top-level RFMAccountID plus per-platform Atf300x250 and Btf300x250 strings; keys missing
    /// from the JSON stay null.
    /// </summary>
    public class RubiconConfigResponse
    {
        public class Platform
        {
            public Platform()
            {
            }

            [JsonProperty("Atf300x250")]
            public string Atf300x250 { get; set; }

            [JsonProperty("Btf300x250")]
            public string Btf300x250 { get; set; }
        }

        public RubiconConfigResponse()
        {
        }

        [JsonProperty("RFMAccountID")]
        public string RfmAccountID { get; set; }

        [JsonProperty("Android")]
        public Platform Android { get; set; }

        [JsonProperty("iOS")]
        public Platform iOS { get; set; }
    }
}

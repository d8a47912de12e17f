/*
 * Downloads an ad configuration JSON document into local storage and later reads it back as a
 * typed object. GetConfig only reads the file that an earlier DownloadConfig saved under the same
 * name. Both methods block on asynchronous calls and signal failure by returning false rather than
 * throwing.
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
    public class FacebookConfig
    {
        public FacebookConfig()
        {
        }

        /// <summary>
        /// The body is saved as-is without being parsed, so malformed JSON only surfaces later in
        /// GetConfig; a successful call replaces any earlier cached copy.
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

                    Logger.Info("FacebookConfig => Download() - Saved facebook config to " + pclFile.Path);
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Failures from Result or Wait arrive wrapped in AggregateException; all are
                // logged and turned into false.
                Logger.Warn(ex);
                return false;
            }
            finally
            {
                // Runs on success and failure, so every call's duration is recorded.
                TimeProfiler.StopAndRecord(sw, "FacebookConfig => Download()");            
            }
        }

        /// <summary>
        /// Returns false with config null when the file is missing or doesn't deserialize; JSON
        /// keys absent from the file leave the matching properties null.
        /// </summary>
        public static bool GetConfig(string fileName, out FacebookConfigResponse config)
        {
            try
            {
                var pclFolder = FileSystem.Current.LocalStorage;
                var pclFile = pclFolder.GetFileAsync(fileName).Result;
                var serializer = new JsonSerializer();
                var pclStream = pclFile.OpenAsync(FileAccess.Read).Result;

                using (var pclReader = new StreamReader(pclStream))
                    config = (FacebookConfigResponse)serializer.Deserialize(pclReader, typeof(FacebookConfigResponse));

                Logger.Info("FacebookConfig => Got facebook config from cache.");

                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("FacebookConfig => Get facebook config from cache failed.", ex, true);
                config = null;
                return false;
            }
        }
    }

    /// <summary>
    /// Expects an object with Android and iOS keys, each holding AtfId, BtfId and IntId strings.
    /// </summary>
    public class FacebookConfigResponse
    {
        public class Platform
        {
            public Platform()
            {
            }

            [JsonProperty("AtfId")]
            public string AtfId { get; set; }

            [JsonProperty("BtfId")]
            public string BtfId { get; set; }

            [JsonProperty("IntId")]
            public string IntId { get; set; }
        }

        public FacebookConfigResponse()
        {
        }

        [JsonProperty("Android")]
        public Platform Android { get; set; }

        [JsonProperty("iOS")]
        public Platform iOS { get; set; }
    }
}

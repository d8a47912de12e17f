/*
 * Downloads the ad queue config JSON from a URL into the app's local storage and later reads that
 * cached file back as an AdQueueConfigResponse. Both methods block on async calls and report
 * failure as a false return instead of throwing.
 */
using System;
using System.Net.Http;
using ModernHttpClient;
using PCLStorage;
using Newtonsoft.Json;
using System.IO;

namespace Dratavo.Media.Common.Ads
{
    public class AdQueueConfig
    {
        public AdQueueConfig()
        {
        }

        public static bool DownloadConfig(string url, string fileName)
        {
            var timer = TimeProfiler.Start();

            try
            {
                using (var httpClient = new HttpClient(new NativeMessageHandler()))
                {
                    // The text is saved as received and is not parsed here, so malformed JSON
                    // shows up only in GetConfig.
                    var config = httpClient.GetStringAsync(url).Result;

                    var localFolder = FileSystem.Current.LocalStorage;
                    // The file is created only after the whole download has arrived, so a failed
                    // download leaves the previous cache in place.
                    var configFile = localFolder.CreateFileAsync(fileName, CreationCollisionOption.ReplaceExisting).Result;

                    configFile.WriteAllTextAsync(config).Wait();
                    Logger.Info("AdQueueConfig => Download - Saved ad queue config to " + configFile.Path);
                    return true;
                }
            }
            catch (Exception e)
            {
                Logger.Warn(e);
                return false;    
            }
            finally
            {
                // Records the elapsed time on success and on failure alike.
                TimeProfiler.StopAndRecord(timer, "AdQueueConfig => Download()");
            }
        }

        public static bool GetConfig(string fileName, out AdQueueConfigResponse config)
        {
            try
            {
                var localFolder = FileSystem.Current.LocalStorage;
                var configFile = localFolder.GetFileAsync(fileName).Result;
                var serializer = new JsonSerializer();
                var stream = configFile.OpenAsync(FileAccess.Read).Result;
                using (var sr = new StreamReader(stream))
                {
                    // Keys missing from the JSON leave their int properties at 0.
                    config = (AdQueueConfigResponse)serializer.Deserialize(sr, typeof(AdQueueConfigResponse));
                    Logger.Info("AdQueueConfig => Got ad queue config from cache.");
                }
                return true;
            }
            catch (Exception e)
            {
                Logger.Error("AdQueueConfig => Get ad queue config from cache failed.", e, true);
                // A missing file, a read error or a parse error all leave the out value null.
                config = null;
                return false;
            }

        }
    }
}

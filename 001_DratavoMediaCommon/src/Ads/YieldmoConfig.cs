/*
 * Downloads the Yieldmo config JSON from a URL into the app's local storage and later reads that
 * cached file back as a YieldmoConfigResponse. Both methods block on async calls, catch every
 * exception and return false instead of throwing.
 */
using System;
using System.Net.Http;
using ModernHttpClient;
using PCLStorage;
using Newtonsoft.Json;
using System.IO;

namespace Dratavo.Media.Common.Ads
{
    public class YieldmoConfig
    {
        public YieldmoConfig()
        {
        }

        public static bool DownloadConfig(string url, string fileName)
        {
            var timer = TimeProfiler.Start();
            try
            {
                using (var httpClient = new HttpClient(new NativeMessageHandler()))
                {
                    // The body is saved unparsed, so invalid JSON is caught only when GetConfig
                    // reads it.
                    var config = httpClient.GetStringAsync(url).Result;

                    var localFolder = FileSystem.Current.LocalStorage;
                    // Created only after the download succeeds, so a failed download keeps the
                    // earlier cached file.
                    var configFile = localFolder.CreateFileAsync(fileName, CreationCollisionOption.ReplaceExisting).Result;

                    configFile.WriteAllTextAsync(config).Wait();
                    Logger.Info("YieldmoConfig => Download() - Saved yieldmo config to " + configFile.Path);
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
                // Runs on both paths, so timings of failed downloads are recorded too.
                TimeProfiler.StopAndRecord(timer, "YieldmoConfig => Download()");
            }
        }   

        public static bool GetConfig(string fileName, out YieldmoConfigResponse config)
        {
            try
            {                
                var localFolder = FileSystem.Current.LocalStorage;
                var configFile = localFolder.GetFileAsync(fileName).Result;
                var serializer = new JsonSerializer();
                var stream = configFile.OpenAsync(FileAccess.Read).Result;
                using (var sr = new StreamReader(stream))
                    config = (YieldmoConfigResponse)serializer.Deserialize(sr, typeof(YieldmoConfigResponse));
                Logger.Info("YieldmoConfig => Got yieldmo config from cache.");
                return true;
            }
            catch (Exception e)
            {
                Logger.Error("YieldmoConfig => Get yieldmo config from cache failed.", e, true);
                // Callers must check the return value, because the out value is null on any
                // failure, including a file that was never downloaded.
                config = null;
                return false;
            }
        }
    }
}

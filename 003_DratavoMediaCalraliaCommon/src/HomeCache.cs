/*
 * Keeps the latest home response as JSON in one file of the app's local storage. Saving overwrites
 * that file, and a failed save throws to the caller. Reading returns false with a null response on
 * any failure, such as no file yet or JSON that doesn't parse. Both methods block on PCLStorage's
 * async calls through Result and Wait.
 */
using System;
using Dratavo.Media.Common;
using Dratavo.Media.Calralia.Common.Models;
using Newtonsoft.Json;
using PCLStorage;

namespace Dratavo.Media.Calralia.Common
{
    /// <summary>
    /// The last home response received, kept in local storage for starting offline.
    /// </summary>
    public static class HomeCache
    {
        const string FileName = "homepage.json";

        public static void SaveHomePageResponse(HomePageResponse response)
        {
            var file = FileSystem.Current.LocalStorage.CreateFileAsync(FileName, CreationCollisionOption.ReplaceExisting).Result;
            file.WriteAllTextAsync(JsonConvert.SerializeObject(response)).Wait();
        }

        public static bool GetHomePageResponse(out HomePageResponse response)
        {
            try
            {
                var file = FileSystem.Current.LocalStorage.GetFileAsync(FileName).Result;
                response = JsonConvert.DeserializeObject<HomePageResponse>(file.ReadAllTextAsync().Result);
                return true;
            }
            catch (Exception e)
            {
                Logger.Info("HomeCache => No saved home page: " + e.Message);
                response = null;
                return false;
            }
        }
    }
}

/*
 * Holds one game's favorite pages in a static list mirrored to a JSON file in local storage.
 * Initialize must run first, because it sets the file name and loads the list, starting empty when
 * the file is missing or unreadable. GetPage treats underscores as spaces, while SavePage and
 * RemovePage match titles exactly and rewrite the whole file after each change. One lock guards
 * both the list and the file writes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dratavo.Media.Common;
using Dratavo.Media.Calralia.Common.Models;
using Newtonsoft.Json;
using PCLStorage;

namespace Dratavo.Media.Calralia.Common
{
    /// <summary>
    /// The favorite pages of the configured game, in the order saved, kept in local storage.
    /// </summary>
    public static class PageCache
    {
        static readonly object _lock = new object();
        /// <summary>
        /// Set by Initialize; for example, the game "minecraft" gives "favorites_minecraft.json".
        /// </summary>
        static string _fileName;
        static List<Page> _pages = new List<Page>();

        public static void Initialize(BaseConfiguration configuration)
        {
            lock (_lock)
            {
                _fileName = "favorites_" + configuration.Game + ".json";
                try
                {
                    var file = FileSystem.Current.LocalStorage.GetFileAsync(_fileName).Result;
                    // A file holding JSON null deserializes to null, so ?? keeps _pages non-null.
                    _pages = JsonConvert.DeserializeObject<List<Page>>(file.ReadAllTextAsync().Result) ?? new List<Page>();
                }
                catch (Exception e)
                {
                    Logger.Info("PageCache => No saved pages for " + configuration.Game + ": " + e.Message);
                    _pages = new List<Page>();
                }
            }
        }

        public static bool IsPageCached(string title)
        {
            return GetPage(title) != null;
        }

        public static bool IsPageCached(Page page)
        {
            return IsPageCached(page.title);
        }

        /// <summary>
        /// Finds a saved page by its title, with underscores or spaces.
        /// </summary>
        public static Page GetPage(string title)
        {
            lock (_lock)
            {
                // Both sides are normalized, so a search for "Iron_Ore" finds a page saved as
                // "Iron Ore".
                return _pages.FirstOrDefault(p => p.title.Replace('_', ' ') == title.Replace('_', ' '));
            }
        }

        public static List<Page> GetSavedPages()
        {
            lock (_lock)
            {
                // Returns a copy, so callers can enumerate it while other threads save or remove
                // pages.
                return new List<Page>(_pages);
            }
        }

        /// <summary>
        /// Adds the page, or refreshes it in its place when it is saved already.
        /// </summary>
        public static bool SavePage(Page page)
        {
            lock (_lock)
            {
                // This is an exact match, unlike GetPage, so "A_B" and "A B" are kept as separate
                // entries.
                var index = _pages.FindIndex(p => p.title == page.title);
                if (index < 0)
                    _pages.Add(page);
                else
                    _pages[index] = page;
                // The result reports only whether the file write succeeded; the in-memory list has
                // changed either way.
                return Store();
            }
        }

        public static bool RemovePage(Page page)
        {
            lock (_lock)
            {
                // && skips Store when nothing matched, so removing an unsaved page returns false
                // and leaves the file alone.
                return _pages.RemoveAll(p => p.title == page.title) > 0 && Store();
            }
        }

        static bool Store()
        {
            try
            {
                var file = FileSystem.Current.LocalStorage.CreateFileAsync(_fileName, CreationCollisionOption.ReplaceExisting).Result;
                file.WriteAllTextAsync(JsonConvert.SerializeObject(_pages)).Wait();
                return true;
            }
            catch (Exception e)
            {
                Logger.Warn("PageCache => Failed to save pages.", e);
                return false;
            }
        }
    }
}

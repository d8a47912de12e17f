/*
 * Fetches wiki pages, search results, thumbnails, image info and script or style sources from
 * per-game calralia.com API endpoints, blocking on each HttpClient call with .Result. A page
 * request reads the JSON "parse" object into a Page, then rewrites its HTML in a fixed order:
 * YouTube protocol, lone anchor links, title header, viewport meta tag. GetPageParts recovers a
 * game and title from a page URL by taking the first host label and joining the path segments
 * after the root. When a page or home page request throws, a copy from PageCache or HomeCache is
 * returned instead, and each successful home page response is saved to HomeCache. Other failures
 * are logged and reported as false with a null or empty result.
 */
using System;
using System.Net;
using System.Net.Http;
using Dratavo.Media.Common;
using Dratavo.Media.Calralia.Common.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ModernHttpClient;
using PCLStorage;
using System.Linq;
using System.Text;
using System.Diagnostics;


namespace Dratavo.Media.Calralia.Common
{
	/// <summary>
	/// A class provides any all functionality to handle API data.
	/// </summary>
	public static class APIHelper
	{		
		/// <summary>
		/// Makes a request to the Calralia Wiki Api for the specified Page.
		/// </summary>
		/// <returns><c>true</c>, if page was received, <c>false</c> otherwise.</returns>
        public static bool GetPage(string game, string pageTitle, out Page page)
        {
            // Both URLs are built here; the human page URL is only used to recover the title for a
            // cache lookup if the request throws.
            return GetPageResponse(GetPageUrl(game, pageTitle), GetPageApiUrl(game, pageTitle), out page);
        }

        public static bool GetPage(string url, out Page page)
        {
            // The API URL is derived from url through GetPageParts before GetPageResponse runs, so
            // a null or malformed url throws to the caller instead of falling back to the cache.
            return GetPageResponse(url, GetPageApiUrl(url), out page);
        }

        /// <summary>
        /// Returns true only when the API answered with a "parse" object; if anything throws, it
        /// falls back to the page cache, and page is then null when nothing was cached.
        /// </summary>
        private static bool GetPageResponse(string url, string apiUrl, out Page page)
        {			
			try 
			{
				using (var client = new HttpClient(new NativeMessageHandler()))
				{					
					// .Result blocks the calling thread until the body arrives; network errors and
					// non-success HTTP statuses are thrown wrapped in an AggregateException and
					// land in the catch below.
					var result = client.GetStringAsync(apiUrl).Result;

					var responseObj = JObject.Parse(result);
					// A response that parses but has no "parse" key gives an empty Page and false
					// without trying the cache.
					if (responseObj == null || responseObj["parse"] == null) 
					{
						page = new Page();
						return false;						
					}
					
					page = responseObj["parse"].ToObject<Page>();

					// The two Replace calls run before anything is prepended, so they touch only
					// the API body; AddHeader then ApplyCss both prepend, which leaves the
					// viewport meta tag ahead of the h1 header.
					CleanYoutubeEmbed(page);
					PrepareLoneAnchorLinks(page);
					AddHeader(page);
					ApplyCss(page);
					
	                return true;
				}
			}
			catch (Exception e) 
			{
				Logger.Warn(e);

                var pageTuple = GetPageParts(url);
                var pageTitle = pageTuple.Item2;

				//attempt to find page in cache if we are having trouble connecting
                page = GetCachedPage(pageTitle);
                return (page != null);
			}
		}

        #region Cache

        /// <summary>
        /// Returns null when PageCache has no entry for the title, which GetPageResponse reports as
        /// false.
        /// </summary>
        private static Page GetCachedPage(string title)
        {
            Logger.Info("APIHelper => Attempting to load page "+title+" from cache.");
            var success = PageCache.IsPageCached(title);

            if (success)
            {
                return PageCache.GetPage(title);
            }

            return null;
        }
        #endregion

        #region Helpers

        public static string GetPageApiUrl(string game, string pageTitle)
		{
			// Only the title is percent-escaped; game goes into the host name unchanged, and the
			// redirects flag makes the API resolve redirect pages.
			return "http://" + game + ".calralia.com/api.php?action=parse&mobileformat=&format=json&redirects&page=" + Uri.EscapeDataString(pageTitle);
		}

        public static string GetPageUrl(string game, string pageTitle)
        {
            // The title is appended without escaping, unlike in the API URL.
            return "http://" + game + ".calralia.com/" + pageTitle;
        }

        private static string GetPageApiUrl(string url)
        {
            var tuple = GetPageParts(url);
            return GetPageApiUrl(tuple.Item1, tuple.Item2);
        }

        private static Tuple<string, string> GetPageParts(string url)
        {
            Uri uri = new Uri(url);
            var game = uri.Host.Split('.')[0];

            var builder = new StringBuilder();
            // Starting at 1 skips the root "/" segment; a bare host URL yields an empty title.
            for (var i = 1; i < uri.Segments.Length; i++)
            {
                builder.Append(uri.Segments[i]);
            }

            var pageTitle = builder.ToString();
            // The title is decoded so GetPageApiUrl can escape it again without double encoding,
            // and so it matches cache keys.
            string decodedStringUrl = Uri.UnescapeDataString(pageTitle);

            return new Tuple<string, string>(game, decodedStringUrl);
        }
		#endregion

		#region JSON cleaners

		private static void ApplyCss(Page page)
		{
            // prepend a viewport meta tag for mobile display
            page.text.HTML = "<meta name='viewport' content='width=device-width, initial-scale=1.0, maximum-scale=1.0'>" + page.text.HTML;
		}

        private static void CleanYoutubeEmbed(Page page)
        {
            // fix youtube embeds- just rewriting the protocol
            page.text.HTML = page.text.HTML.Replace("//www.youtube.com", "http://www.youtube.com");
        }

        /// <summary>
        /// For example '&lt;a href="#History"&gt;' becomes '&lt;a href="//#History"&gt;'.
        /// </summary>
        private static void PrepareLoneAnchorLinks(Page page)
        {
            //fix anchor links which can't be found because there is no article title
            page.text.HTML = page.text.HTML.Replace("<a href=\"#", "<a href=\"//#");
        }

        private static void DivideHtml(Page page)
        {
            var content = page.text.HTML;
            var index = content.IndexOfOccurence("</p>", 1);
            if (index == -1)
            {
                page.text.AdSpace = false;
            }
            else
            {
                page.text.AdSpace = true;
                page.text.HTML = content.Insert(index, "<div id='atf_ad_space'></div>");
            }
        }

        private static int IndexOfOccurence(this string s, string match, int occurence)
        {
            int i = 1;
            int index = 0;

            while (i <= occurence && (index = s.IndexOf(match, index + 1)) != -1)
            {
                if (i == occurence)
                    return index + match.Length;

                i++;
            }
            return -1;
        }

		private static void AddHeader(Page page)
		{
			// The title is HTML-encoded so characters such as < or & in it show as text instead of
			// becoming markup.
			page.text.HTML = "<h1 id='section_0'>" + WebUtility.HtmlEncode(page.title) + "</h1>" + page.text.HTML;
		}
		#endregion
        #region GetURL

        /// <summary>
        /// Gets the game from URL.
        /// </summary>
        /// <returns>The game from URL.</returns>
        /// <param name="url">URL.</param>
        public static string GetGameFromURL(string url)
        {
            return GetPageParts(url).Item1;
        }

        /// <summary>
        /// Gets the page from URL.
        /// </summary>
        /// <returns>The page from URL.</returns>
        /// <param name="url">URL.</param>
        public static string GetPageFromURL(string url)
        {
            return GetPageParts(url).Item2;
        }

		#endregion
        #region APIHelper

        #region GetHomePageResponse
        /// <summary>
        /// Gets the home page response.
        /// </summary>
        /// <returns><c>true</c>, if a home page response was received or loaded from cache, <c>false</c> otherwise.</returns>
        /// <param name="url">URL.</param>
        /// <param name="homePage">Home page.</param>
        public static bool GetHomePageResponse(string url, out HomePageResponse homePage)
        {
            // The timing is recorded in the finally block, so it covers the network path and the
            // cache fallback alike.
            Stopwatch stopWatch = TimeProfiler.Start();

            try
            {
                using (var client = new HttpClient(new NativeMessageHandler()))
                {
                    var result = client.GetStringAsync(url).Result;
                    homePage = JsonConvert.DeserializeObject<HomePageResponse>(result);
                    // The home page response is saved only after a successful download and parse;
                    // the catch block reads it back when a later request fails.
                    HomeCache.SaveHomePageResponse(homePage);
                    return true;
                }
            }
            catch (Exception e)
            {
                Logger.Warn("Failed to get home page response.", e);
                var success = HomeCache.GetHomePageResponse(out homePage);
                // True only if the cache read reports success and also produces a non-null
                // response.
                return success && homePage != null;
            }
            finally
            {
                TimeProfiler.StopAndRecord(stopWatch, "APIHelper => GetHomePageResponse()");
            }
        }
        #endregion

        #region GetSearchResponse
        /// <summary>
        /// Gets the search response.
        /// </summary>
        /// <returns><c>true</c>, if search response was possible, <c>false</c> otherwise.</returns>
        /// <param name="game">Game.</param>
        /// <param name="searchTerm">Search term.</param>
        /// <param name="response">Response.</param>
        public static bool GetSearchResponse(string game, string searchTerm, out SearchResponse response)
        {
            try
            {
                using (var client = new HttpClient(new NativeMessageHandler()))
                {
                    // A trailing * is added to the term before escaping, so "sword" is sent as the
                    // srsearch value "sword*".
                    var url = string.Format("http://{0}.calralia.com/api.php?action=query&list=search&format=json&srsearch={1}", game, Uri.EscapeDataString(searchTerm+"*"));
                    var result = client.GetStringAsync(url).Result;
                    response = JsonConvert.DeserializeObject<SearchResponse>(result);
                    return true;
                }
            }
            catch (Exception e)
            {
                Logger.Warn("Failed to get search response.", e);
                // On failure the out value is null, so callers must check the return value before
                // using it.
                response = null;
                return false;
            }
        }
        #endregion

        #region GetThumbnailResponse
        /// <summary>
        /// Gets the thumbnail response.
        /// </summary>
        /// <returns><c>true</c>, if thumbnail response was possible, <c>false</c> otherwise.</returns>
        /// <param name="game">Game.</param>
        /// <param name="title">Title.</param>
        /// <param name="response">Response.</param>
        public static bool GetThumbnailResponse(string game, string title, out ThumbnailResponse response)
        {
            try
            {
                using (var client = new HttpClient(new NativeMessageHandler()))
                {
                    // pithumbsize=200 asks the API for thumbnails at most 200 pixels in size.
                    var url = string.Format("http://{0}.calralia.com/api.php?action=query&prop=pageimages&pithumbsize=200&format=json&titles={1}", game, Uri.EscapeDataString(title));
                    var result = client.GetStringAsync(url).Result;
                    // If the JSON has no query or pages, the filter below throws, and the catch
                    // turns that into false with a null response.
                    response = JsonConvert.DeserializeObject<ThumbnailResponse>(result);
                        
                    //clean up pages without thumbnails
                    response.query.pages = response.query.pages.Where(p => p.thumbnail != null).ToList();
                    return true;
                }
            }
            catch (Exception e)
            {
                Logger.Warn("Failed to get thumbnail response.", e);
                response = null;
                return false;
            }
        }
        #endregion

        #region GetThumbnailURL
        /// <summary>
        /// Gets the thumbnail URL.
        /// </summary>
        /// <returns><c>true</c>, if thumbnail URL was gotten, <c>false</c> otherwise.</returns>
        /// <param name="response">Response.</param>
        /// <param name="title">Title.</param>
        /// <param name="url">URL.</param>
        public static bool GetThumbnailURL(ThumbnailResponse response, string title, out string url)
        {
            // url is set to empty first so every false return, including the catch, leaves it
            // empty.
            url = string.Empty;

            try
            {
                if (response != null && response.query != null)
                {
                    // The comparison lowercases both sides to ignore case; a null title on either
                    // side throws and is caught as false.
                    var page = response.query.pages.FirstOrDefault(x => x.title.ToLower() == title.ToLower() && x.thumbnail != null);

                    if (page != null && page.thumbnail != null)
                    {
                        url = page.thumbnail.source;
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                Logger.Warn("Failed to get thumbnail url.", e);
                return false;
            }
        }
        #endregion

        #region GetImageResponse
        /// <summary>
        /// Gets the image response.
        /// </summary>
        /// <returns><c>true</c>, if image response was possible, <c>false</c> otherwise.</returns>
        /// <param name="game">Game.</param>
        /// <param name="title">Title.</param>
        /// <param name="response">Response.</param>
        public static bool GetImageResponse(string game, string title, out ImageResponse response)
        {
            try
            {
                using (var client = new HttpClient(new NativeMessageHandler()))
                {
                    // generator=images lists the images used on the titled page, gimlimit=500 caps
                    // how many come back, and iiprop asks for each image's url, dimensions and
                    // mime type.
                    var url = string.Format("http://{0}.calralia.com/api.php?action=query&format=json&generator=images&prop=imageinfo&iiprop=url|dimensions|mime&gimlimit=500&titles={1}", game, Uri.EscapeDataString(title));
                    var result = client.GetStringAsync(url).Result;
                    response = JsonConvert.DeserializeObject<ImageResponse>(result);
                        
                    //clean up pages without image info
                    response.query.pages = response.query.pages.Where(p => p.imageinfo != null).ToList();
                    return true;
                }
            }
            catch (Exception e)
            {
                Logger.Warn("Failed to get image response.", e);
                response = null;
                return false;
            }
        }
        #endregion
		/// <summary>
		/// Downloads the source of a js or css wiki page and saves it to local storage.
		/// </summary>
		/// <returns><c>true</c>, if the js/css was saved, <c>false</c> otherwise.</returns>
		/// <param name="url">URL.</param>
		/// <param name="filename">File name.</param>
		public static bool DownloadJsCss(string url, string filename)
		{
            var timeProfiler = TimeProfiler.Start();
            try
            {
                using (var client = new HttpClient(new NativeMessageHandler()))
                {
                    var result = client.GetStringAsync(url).Result;

                    // The source sits at query.pages[0].revisions[0].source; each level is checked
                    // for null or emptiness, and a miss is logged with the URL before returning
                    // false.
                    var responseObj =
                        JsonConvert.DeserializeObject<SinglePageResponse>(result);


                    if (responseObj == null)
                    {
                        Logger.Info(
                            $"There is no json content at {url}.");
                        return false;
                    }
                    var page = responseObj.query?.pages;
                    if (page == null || page.Count == 0)
                    {
                        Logger.Info($"There is no page data for {url}.");
                        return false;
                    }
                    var revision = page[0]?.revisions;
                    if (revision == null || revision.Count == 0)
                    {
                        Logger.Info(
                            $"There is no revision data for {url}.");
                        return false;
                    }
                    var pagecontent = revision[0]?.source;
                    if (pagecontent == null)
                    {
                        Logger.Info($"Could not get page content of {url}.");
                        return false;
                    }

                    // ReplaceExisting overwrites any earlier file of the same name, and .Result
                    // and .Wait block until the file is created and written.
                    var folder = FileSystem.Current.LocalStorage;

                    var file = folder.CreateFileAsync(filename, CreationCollisionOption.ReplaceExisting).Result;
                    file.WriteAllTextAsync(pagecontent).Wait();
                    Logger.Info("APIHelper => Save - Saved js/css to " + file.Path);

                    return true;
                }
            }
            catch (Exception e)
            {
                Logger.Warn($"Failed to download js/css {filename}.", e);
                return false;
            }
            finally
            {
                TimeProfiler.StopAndRecord(timeProfiler, "APIHelper => DownloadJsCss()");
            }
		}

        /// <summary>
        /// Unlike DownloadJsCss, the response body is saved as is, without JSON parsing and without
        /// timing.
        /// </summary>
        public static bool DownloadFile(string url, string filename)
        {
            try
            {
                using (var client = new HttpClient(new NativeMessageHandler()))
                {
                    var result = client.GetStringAsync(url).Result;

                    var folder = FileSystem.Current.LocalStorage;

                    var file = folder.CreateFileAsync(filename, CreationCollisionOption.ReplaceExisting).Result;
                    file.WriteAllTextAsync(result).Wait();
                    Logger.Info("APIHelper => SaveJs - Saved file to " + file.Path);
                    return true;
                }
            }
            catch (Exception e)
            {
                Logger.Warn($"Failed to download file {filename}.", e);
                return false;
            }

        }
		#endregion
    }
}

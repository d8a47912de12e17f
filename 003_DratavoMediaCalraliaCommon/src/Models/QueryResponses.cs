/*
 * Shapes that Json.NET reads the wiki API's query answers into: search titles, thumbnails, image
 * URLs and revision text. The thumbnail, image and revision answers share PagesQuery<T>. Its
 * converter turns the pages object, keyed by page id, into a plain List<T> in the order the keys
 * appear, so callers can index and search it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dratavo.Media.Calralia.Common.Models
{
    /// <summary>
    /// api.php's list=search answer.
    /// </summary>
    public class SearchResponse
    {
        public SearchQuery query { get; set; }
    }

    public class SearchQuery
    {
        public List<SearchResult> search { get; set; }
    }

    public class SearchResult
    {
        public string title { get; set; }
    }

    /// <summary>
    /// api.php's prop=pageimages answer.
    /// </summary>
    public class ThumbnailResponse
    {
        public PagesQuery<ThumbnailPage> query { get; set; }
    }

    public class ThumbnailPage
    {
        public string title { get; set; }
        public Thumbnail thumbnail { get; set; }
    }

    public class Thumbnail
    {
        public string source { get; set; }
    }

    /// <summary>
    /// api.php's generator=images answer with prop=imageinfo.
    /// </summary>
    public class ImageResponse
    {
        public PagesQuery<ImagePage> query { get; set; }
    }

    public class ImagePage
    {
        public string title { get; set; }
        public List<ImageInfo> imageinfo { get; set; }
    }

    public class ImageInfo
    {
        public string url { get; set; }
    }

    /// <summary>
    /// api.php's prop=revisions answer for one page.
    /// </summary>
    public class SinglePageResponse
    {
        public PagesQuery<RevisionsPage> query { get; set; }
    }

    public class RevisionsPage
    {
        public List<Revision> revisions { get; set; }
    }

    public class Revision
    {
        [JsonProperty("*")]
        public string source { get; set; }
    }

    /// <summary>
    /// query.pages, which api.php keys by page id, read as a list in the answer's order.
    /// </summary>
    public class PagesQuery<T>
    {
        /// <summary>
        /// As a property converter, it receives the property's List&lt;T&gt; as objectType.
        /// </summary>
        [JsonConverter(typeof(PageListConverter))]
        public List<T> pages { get; set; }
    }

    class PageListConverter : JsonConverter
    {
        /// <summary>
        /// Only reading is supported, and WriteJson throws if serialization ever reaches it.
        /// </summary>
        public override bool CanWrite => false;

        public override bool CanConvert(Type objectType) => true;

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Builds an empty List<T> from objectType and fills it through the non-generic IList.
            var list = (IList)Activator.CreateInstance(objectType);
            // JObject.Load reads the whole pages object in key order, and each key (the page id)
            // is dropped. Each value becomes one T, read with the same serializer so its settings
            // apply. For example, {"12":{...},"7":{...}} gives page 12, then page 7.
            foreach (var page in JObject.Load(reader).Properties())
                list.Add(page.Value.ToObject(objectType.GetGenericArguments()[0], serializer));
            return list;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}

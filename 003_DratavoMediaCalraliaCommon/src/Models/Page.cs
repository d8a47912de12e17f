/*
 * Shapes that Json.NET reads a parsed page into, with lowercase names matching the API's keys;
 * PageCache also stores whole Page objects as JSON.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Dratavo.Media.Calralia.Common.Models
{
    /// <summary>
    /// A wiki page as api.php's action=parse gives it.
    /// </summary>
    public class Page
    {
        public string title { get; set; }
        public PageText text { get; set; }
        public List<Section> sections { get; set; }
    }

    public class PageText
    {
        /// <summary>
        /// The API keys the HTML as "*", which can't be a C# name.
        /// </summary>
        [JsonProperty("*")]
        public string HTML { get; set; }
        public bool AdSpace { get; set; }
    }

    public class Section
    {
        public string number { get; set; }
        public string line { get; set; }
        public string anchor { get; set; }
    }
}

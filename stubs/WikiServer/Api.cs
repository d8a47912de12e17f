// Stand-in for MediaWiki's api.php (format=json, no formatversion): parse, list=search,
// prop=pageimages, generator=images with imageinfo and prop=revisions, all computed from the
// pages stored under data/<host>/pages/.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WikiServer
{
    class Api
    {
        static readonly Regex Heading = new Regex("<h([23])><span class=\"mw-headline\" id=\"([^\"]*)\">(.*?)</span></h\\1>");
        static readonly Regex Image = new Regex("<a href=\"/(File:[^\"]+)\" class=\"image\"><img [^>]*?src=\"([^\"]+)\"");

        class WikiPage
        {
            public int Id;
            public string Title, Text;
            public int Ns => Title.StartsWith("MediaWiki:") ? 8 : 0;
            public IEnumerable<Match> Images => Image.Matches(Text).Cast<Match>();
        }

        readonly string _host;
        readonly List<WikiPage> _pages;
        readonly List<string> _files;

        public Api(string data, string host)
        {
            _host = host;
            _pages = Directory.GetFiles(Path.Combine(data, host, "pages")).OrderBy(f => f, StringComparer.Ordinal)
                .Select((f, i) => new WikiPage { Id = i + 1, Title = Normalize(Regex.Replace(Path.GetFileName(f), "\\.html$", "")), Text = File.ReadAllText(f) })
                .ToList();
            _files = _pages.SelectMany(p => p.Images).Select(m => m.Groups[1].Value).Distinct().OrderBy(f => f, StringComparer.Ordinal).ToList();
        }

        public string Answer(string queryString)
        {
            var q = queryString.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Split(new[] { '=' }, 2))
                .GroupBy(p => Unescape(p[0]))
                .ToDictionary(g => g.Key, g => g.Last().Length > 1 ? Unescape(g.Last()[1]) : "");
            var action = Get(q, "action");
            var result = action == "parse" ? Parse(Get(q, "page"))
                : action == "query" ? Query(q)
                : Error("unknown_action", $"Unrecognized value for parameter \"action\": {action}.");
            return result.ToString(Formatting.None);
        }

        JObject Parse(string title)
        {
            var page = Find(title);
            if (page == null)
                return Error("missingtitle", "The page you specified doesn't exist.");
            var sections = new JArray();
            int h2 = 0, h3 = 0;
            foreach (Match m in Heading.Matches(page.Text))
            {
                var level = m.Groups[1].Value;
                if (level == "2") { h2++; h3 = 0; } else h3++;
                // MediaWiki's section entries also carry fromtitle and byteoffset; here they are
                // left out, and index simply counts the h2 and h3 headings in page order.
                sections.Add(new JObject
                {
                    ["toclevel"] = level == "2" ? 1 : 2,
                    ["level"] = level,
                    ["line"] = m.Groups[3].Value,
                    ["number"] = level == "2" ? $"{h2}" : $"{h2}.{h3}",
                    ["index"] = $"{sections.Count + 1}",
                    ["anchor"] = m.Groups[2].Value
                });
            }
            return new JObject
            {
                ["parse"] = new JObject
                {
                    ["title"] = page.Title,
                    ["pageid"] = page.Id,
                    ["text"] = new JObject { ["*"] = page.Text },
                    ["sections"] = sections
                }
            };
        }

        JObject Query(Dictionary<string, string> q)
        {
            var query = new JObject();
            if (Get(q, "list") == "search")
            {
                query["search"] = Search(Get(q, "srsearch") ?? "");
            }
            else
            {
                var pages = new JObject();
                var titles = (Get(q, "titles") ?? "").Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                var prop = Get(q, "prop");
                if (Get(q, "generator") == "images")
                {
                    foreach (var file in titles.Select(Find).Where(p => p != null).SelectMany(p => p.Images).Select(m => m.Groups[1].Value).Distinct())
                        pages[$"{FileId(file)}"] = ImagePage(file);
                }
                else
                {
                    var missing = 0;
                    foreach (var title in titles)
                    {
                        var page = Find(title);
                        if (page == null)
                        {
                            // Titles are normalized silently: unlike MediaWiki, no
                            // query.normalized list reports the change.
                            pages[$"{--missing}"] = new JObject { ["ns"] = Normalize(title).StartsWith("MediaWiki:") ? 8 : 0, ["title"] = Normalize(title), ["missing"] = "" };
                            continue;
                        }
                        var entry = new JObject { ["pageid"] = page.Id, ["ns"] = page.Ns, ["title"] = page.Title };
                        var image = page.Images.FirstOrDefault();
                        if (prop == "pageimages" && image != null)
                            entry["thumbnail"] = new JObject { ["source"] = image.Groups[2].Value };
                        if (prop == "revisions")
                            entry["revisions"] = new JArray(new JObject { ["*"] = page.Text });
                        pages[$"{page.Id}"] = entry;
                    }
                }
                if (pages.Count > 0)
                    query["pages"] = pages;
            }
            var result = new JObject { ["batchcomplete"] = "" };
            if (query.Count > 0)
                result["query"] = query;
            return result;
        }

        JArray Search(string term)
        {
            // Not MediaWiki's search: a main-namespace page matches when a word in its title or
            // tag-stripped text starts with the term, every match is returned with no srlimit
            // (MediaWiki defaults to 10), and results lack size, wordcount, snippet, timestamp and
            // searchinfo.
            var word = new Regex("\\b" + Regex.Escape(term.TrimEnd('*')) + "\\w*", RegexOptions.IgnoreCase);
            var results = new JArray();
            foreach (var page in _pages.Where(p => p.Ns == 0 && (word.IsMatch(Regex.Replace(p.Text, "<[^>]+>", " ")) || word.IsMatch(p.Title))))
                results.Add(new JObject { ["ns"] = 0, ["title"] = page.Title, ["pageid"] = page.Id });
            return results;
        }

        JObject ImagePage(string file)
        {
            var src = _pages.SelectMany(p => p.Images).First(m => m.Groups[1].Value == file).Groups[2].Value;
            return new JObject
            {
                ["pageid"] = FileId(file),
                ["ns"] = 6,
                ["title"] = Normalize(file),
                ["imageinfo"] = new JArray(new JObject { ["url"] = src })
            };
        }

        int FileId(string file) => _pages.Count + 1 + _files.IndexOf(file);

        WikiPage Find(string title) => title == null ? null : _pages.FirstOrDefault(p => p.Title == Normalize(title));

        JObject Error(string code, string info) => new JObject
        {
            ["error"] = new JObject { ["code"] = code, ["info"] = info, ["*"] = $"See http://{_host}/api.php for API usage." }
        };

        static string Normalize(string title)
        {
            title = title.Replace('_', ' ').Trim();
            return title.Length == 0 ? title : char.ToUpperInvariant(title[0]) + title.Substring(1);
        }

        static string Unescape(string s) => Uri.UnescapeDataString(s.Replace('+', ' '));

        static string Get(Dictionary<string, string> q, string key) => q.TryGetValue(key, out var value) ? value : null;
    }
}

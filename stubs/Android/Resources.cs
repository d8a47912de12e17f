// Stand-in for Android's resource system (Android.Content.Res, Android.Util's attribute sets): ids
// and names mapped both ways over every loaded class named Resource; values, layouts and menus read
// from the Resources/ XML next to the assemblies; custom attributes through the Styleable arrays.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Util;
using Android.Views;

namespace AndroidStub
{
    static class Table
    {
        static readonly object Gate = new object();
        static readonly HashSet<Assembly> Scanned = new HashSet<Assembly>();
        static readonly Dictionary<string, int> Ids = new Dictionary<string, int>();
        static readonly Dictionary<int, string> Names = new Dictionary<int, string>();
        static readonly Dictionary<string, Type> ViewTypes = new Dictionary<string, Type>();
        static readonly Dictionary<string, Dictionary<string, int>> Enums = new Dictionary<string, Dictionary<string, int>>();
        static readonly List<string> Dirs = new List<string> { Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources") };
        static Dictionary<string, string> _values;
        static int _next = 0x7f06f000;

        static void Scan()
        {
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (asm.IsDynamic || asm.GlobalAssemblyCache || !Scanned.Add(asm))
                    continue;
                Type[] types;
                try { types = asm.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (var t in types)
                {
                    if (typeof(View).IsAssignableFrom(t))
                        ViewTypes[t.FullName.ToLowerInvariant()] = t;
                    if (t.Name != "Resource" || t.IsNested)
                        continue;
                    foreach (var kind in t.GetNestedTypes().Where(k => k.Name != "Styleable"))
                        foreach (var f in kind.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                            Add(Kind(kind.Name), t.Namespace == "Android" ? char.ToLowerInvariant(f.Name[0]) + f.Name.Substring(1) : f.Name, (int)f.GetValue(null));
                    var dir = Path.Combine(Path.GetDirectoryName(new Uri(asm.CodeBase).LocalPath), "Resources");
                    if (!Dirs.Contains(dir))
                    {
                        Dirs.Add(dir);
                        _values = null;
                    }
                }
            }
        }

        static string Kind(string nested)
        {
            switch (nested)
            {
                case "Attribute": return "attr";
                case "Dimension": return "dimen";
                case "Boolean": return "bool";
                case "Animation": return "anim";
                default: return nested.ToLowerInvariant();
            }
        }

        // A Resource class's value wins over one made up for a layout before its class was loaded.
        static void Add(string type, string name, int value)
        {
            var key = type + "/" + name;
            if (!Ids.TryGetValue(key, out var old) || old > 0x7f06f000 && old <= _next && value < 0x7f06f000)
                Ids[key] = value;
            if (!Names.ContainsKey(value))
                Names[value] = key;
        }

        // The id of type/name; ids that only a layout or menu names get one made up, as aapt would.
        internal static int Id(string type, string name, bool create = false)
        {
            lock (Gate)
            {
                Scan();
                if (Ids.TryGetValue(type + "/" + name, out var id))
                    return id;
                if (!create)
                    return 0;
                Add(type, name, ++_next);
                return _next;
            }
        }

        // "type/name" of an id, or null.
        internal static string Name(int id)
        {
            lock (Gate)
            {
                Scan();
                return Names.TryGetValue(id, out var name) ? name : null;
            }
        }

        internal static string EntryName(int id)
        {
            var name = Name(id);
            return name?.Substring(name.IndexOf('/') + 1);
        }

        // "@+id/x", "@id/x", "@drawable/x", "@android:id/home"
        internal static int Ref(string value)
        {
            if (value == null || !value.StartsWith("@") || !value.Contains("/"))
                return 0;
            var slash = value.IndexOf('/');
            var type = value.Substring(1, slash - 1).TrimStart('+').Replace("android:", "");
            return Id(type, value.Substring(slash + 1), type == "id");
        }

        internal static string Asset(string name)
        {
            lock (Gate)
                return Dirs.Select(d => Path.Combine(Path.GetDirectoryName(d), "Assets", name)).FirstOrDefault(File.Exists);
        }

        static XElement Load(string type, int id)
        {
            var name = Name(id);
            string path = null;
            if (name != null && name.StartsWith(type + "/"))
                lock (Gate)
                    path = Dirs.Select(d => Path.Combine(d, type, name.Substring(type.Length + 1) + ".xml")).FirstOrDefault(File.Exists);
            if (path == null)
                throw new Resources.NotFoundException($"Resource ID #0x{id:x} ({name}) has no {type} file");
            return XDocument.Load(path, LoadOptions.SetLineInfo).Root;
        }

        static Dictionary<string, string> Values()
        {
            lock (Gate)
            {
                Scan();
                if (_values != null)
                    return _values;
                _values = new Dictionary<string, string>();
                // Only the unqualified values folder is read, so values-land or values-v21 never
                // apply; when two files define one key, the first read wins.
                foreach (var dir in Dirs.Select(d => Path.Combine(d, "values")).Where(Directory.Exists))
                    foreach (var file in Directory.GetFiles(dir, "*.xml"))
                        foreach (var e in XDocument.Load(file).Root.Elements())
                        {
                            var kind = e.Name.LocalName;
                            if (kind == "declare-styleable")
                                foreach (var attr in e.Elements())
                                    AddEnums(attr);
                            else if (kind == "attr")
                                AddEnums(e);
                            else
                            {
                                var key = (kind == "item" ? (string)e.Attribute("type") : kind) + "/" + (string)e.Attribute("name");
                                if (!_values.ContainsKey(key))
                                    _values[key] = e.Value.Trim();
                            }
                        }
                return _values;
            }
        }

        static void AddEnums(XElement attr)
        {
            var name = (string)attr.Attribute("name");
            if (!Enums.TryGetValue(name, out var map))
                Enums[name] = map = new Dictionary<string, int>();
            foreach (var value in attr.Elements())
                map[(string)value.Attribute("name")] = ParseInt((string)value.Attribute("value"));
        }

        internal static int? Enum(string attr, string value)
        {
            Values();
            lock (Gate)
                return Enums.TryGetValue(attr, out var map) && map.TryGetValue(value, out var v) ? v : (int?)null;
        }

        // Follows "@type/name" references to the value.
        internal static string Resolve(string value)
        {
            for (var i = 0; i < 10 && value != null && value.StartsWith("@") && value.Contains("/"); i++)
            {
                var slash = value.IndexOf('/');
                Values().TryGetValue(value.Substring(1, slash - 1) + "/" + value.Substring(slash + 1), out value);
            }
            return value;
        }

        internal static string Value(int id, string type)
        {
            var name = Name(id);
            if (name == null || !name.StartsWith(type + "/") || !Values().TryGetValue(name, out var value))
                throw new Resources.NotFoundException($"Resource ID #0x{id:x} ({name}) is not a {type}");
            return Resolve(value);
        }

        internal static string Text(string value)
        {
            var s = Resolve(value);
            if (s == null)
                return null;
            if (s.Length > 1 && s[0] == '"' && s[s.Length - 1] == '"')
                s = s.Substring(1, s.Length - 2);
            return s.Replace("\\n", "\n").Replace("\\'", "'").Replace("\\\"", "\"").Replace("\\@", "@");
        }

        internal static int ParseInt(string s) =>
            s.StartsWith("0x") ? Convert.ToInt32(s.Substring(2), 16) : int.Parse(s, CultureInfo.InvariantCulture);

        internal static float Dimension(string s)
        {
            var m = Regex.Match(s, @"^(-?[\d.]+)\s*([a-z]*)$");
            if (!m.Success)
                throw new Resources.NotFoundException("Not a dimension: " + s);
            var value = float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
            // Every unit other than px is multiplied by the density here, including sp, pt, in and
            // mm, which Android converts through the font scale or the screen's dots per inch.
            return m.Groups[2].Value == "px" ? value : value * Resources.Instance.DisplayMetrics.Density;
        }

        internal static Color ColorValue(string s)
        {
            var hex = s.TrimStart('#');
            if (hex.Length <= 4)
                hex = string.Concat(hex.Select(c => new string(c, 2)));
            var argb = Convert.ToUInt32(hex, 16);
            return new Color(unchecked((int)(hex.Length == 6 ? argb | 0xff000000 : argb)));
        }

        internal static ViewStates Visibility(string value) =>
            value == "gone" ? ViewStates.Gone : value == "invisible" ? ViewStates.Invisible : ViewStates.Visible;

        internal static TypedArray Obtain(IAttributeSet set, int[] attrs) =>
            new TypedArray(attrs.Select(a => set?.GetAttributeValue(null, EntryName(a))).ToArray(), attrs);

        internal static View Inflate(Context context, int layout, ViewGroup root, bool attach)
        {
            var el = Load("layout", layout);
            if (el.Name.LocalName == "merge")
            {
                if (root == null || !attach)
                    throw new InflateException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true");
                AddChildren(context, el, root);
                return root;
            }
            var view = Create(context, el);
            if (root == null || !attach)
                return view;
            root.AddView(view);
            return root;
        }

        static View Create(Context context, XElement el)
        {
            var name = el.Name.LocalName == "view" ? (string)el.Attribute("class") : el.Name.LocalName;
            View view;
            try
            {
                var type = ViewType(name) ?? throw new TypeLoadException("No view class " + name);
                view = (View)Activator.CreateInstance(type, context, new XmlAttrs(el));
            }
            catch (Exception e)
            {
                throw new InflateException($"Binary XML file line #{((IXmlLineInfo)el).LineNumber}: Error inflating class {name}",
                    (e as TargetInvocationException)?.InnerException ?? e);
            }
            if (view is ViewGroup group)
                AddChildren(context, el, group);
            return view;
        }

        static Type ViewType(string name)
        {
            lock (Gate)
            {
                Scan();
                // Class names match without regard to case here, unlike Android's inflater.
                var key = name.ToLowerInvariant();
                foreach (var prefix in name.Contains(".") ? new[] { "" } : new[] { "android.widget.", "android.views.", "android.webkit." })
                    if (ViewTypes.TryGetValue(prefix + key, out var type))
                        return type;
                return null;
            }
        }

        static void AddChildren(Context context, XElement parent, ViewGroup group)
        {
            foreach (var el in parent.Elements())
            {
                // Both are skipped; Android requests focus for requestFocus and sets a keyed tag
                // on the parent for tag.
                if (el.Name.LocalName == "requestFocus" || el.Name.LocalName == "tag")
                    continue;
                if (el.Name.LocalName != "include")
                {
                    group.AddView(Create(context, el));
                    continue;
                }
                var layout = Ref((string)el.Attribute("layout"));
                if (Load("layout", layout).Name.LocalName == "merge")
                {
                    Inflate(context, layout, group, true);
                    continue;
                }
                var view = Inflate(context, layout, group, false);
                // Only id and visibility carry over from the include tag; Android also applies its
                // layout_ attributes to the included root.
                var attrs = new XmlAttrs(el);
                if (attrs["id"] != null)
                    view.Id = Ref(attrs["id"]);
                if (attrs["visibility"] != null)
                    view.Visibility = Visibility(attrs["visibility"]);
                group.AddView(view);
            }
        }

        internal static void InflateMenu(int menuRes, MenuImpl menu)
        {
            var items = Load("menu", menuRes).Elements()
                .SelectMany(e => e.Name.LocalName == "group" ? e.Elements() : new[] { e })
                .Where(e => e.Name.LocalName == "item");
            foreach (var el in items)
            {
                // Only id, title, icon and visible are read; showAsAction, enabled, checkable,
                // submenus and a group's settings are dropped.
                var attrs = new XmlAttrs(el);
                var item = menu.AddItem(Ref(attrs["id"]), Text(attrs["title"]));
                item.Icon = attrs["icon"]?.Substring(attrs["icon"].IndexOf('/') + 1);
                item.Visible = attrs["visible"] != "false";
            }
        }
    }

    // A layout element's attributes.
    class XmlAttrs : Java.Lang.Object, IAttributeSet
    {
        readonly List<XAttribute> _attrs;

        public XmlAttrs(XElement element) { _attrs = element.Attributes().Where(a => !a.IsNamespaceDeclaration).ToList(); }

        public string this[string name] => GetAttributeValue(null, name);
        public string GetAttributeValue(string namespaceURI, string name) =>
            _attrs.FirstOrDefault(a => a.Name.LocalName == name && (namespaceURI == null || a.Name.NamespaceName == namespaceURI))?.Value;
    }
}

namespace Android.Util
{
    public interface IAttributeSet
    {
        string GetAttributeValue(string namespaceURI, string name);
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        /// <summary>
        /// Fixed at 2.625 in this stub; Android reports the device's own density.
        /// </summary>
        public float Density => 2.625f;
    }
}

namespace Android.Content.Res
{
    using AndroidStub;

    public enum Orientation { Undefined = 0, Portrait = 1, Landscape = 2 }

    public class Configuration : Java.Lang.Object
    {
        /// <summary>
        /// Both values are fixed in this stub; Android reports the current screen and orientation.
        /// </summary>
        public int SmallestScreenWidthDp => 411;
        public Orientation Orientation => Orientation.Portrait;
    }

    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources Instance = new Resources();
        internal static readonly Theme DefaultTheme = new Theme();

        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();
        public Configuration Configuration { get; } = new Configuration();

        public string GetString(int id) => Table.Text(Table.Value(id, "string"));
        public int GetInteger(int id) => Table.ParseInt(Table.Value(id, "integer"));
        public Color GetColor(int id) => Table.ColorValue(Table.Value(id, "color"));

        public int GetDimensionPixelSize(int id)
        {
            var size = Table.Dimension(Table.Value(id, "dimen"));
            // Negative sizes round differently from Android: -1.7 gives -1 here and -2 there, and
            // a small negative size gives 0 here where Android gives -1.
            var px = (int)(size + 0.5f);
            return px == 0 && size > 0 ? 1 : px;
        }

        public sealed class Theme : Java.Lang.Object
        {
            internal Theme() { }

            /// <summary>
            /// Only the set's own attributes are read: defStyleAttr, defStyleRes and theme styles
            /// are ignored, so an attribute not written in the layout comes back null.
            /// </summary>
            public TypedArray ObtainStyledAttributes(IAttributeSet set, int[] attrs, int defStyleAttr, int defStyleRes) => Table.Obtain(set, attrs);
        }

        public class NotFoundException : Java.Lang.RuntimeException
        {
            public NotFoundException(string message) : base(message) { }
        }
    }

    public class TypedArray : Java.Lang.Object
    {
        readonly string[] _values;
        readonly int[] _attrs;

        internal TypedArray(string[] values, int[] attrs)
        {
            _values = values;
            _attrs = attrs;
        }

        public string GetString(int index) => Table.Text(_values[index]);

        public int GetInt(int index, int defValue)
        {
            var value = Table.Resolve(_values[index]);
            return value == null ? defValue : Table.Enum(Table.EntryName(_attrs[index]), value) ?? Table.ParseInt(value);
        }

        /// <summary>
        /// Does nothing in this stub; Android returns the array to a shared pool and throws on a
        /// second Recycle.
        /// </summary>
        public void Recycle() { }
    }

    public sealed class AssetManager : Java.Lang.Object
    {
        internal static readonly AssetManager Instance = new AssetManager();
    }
}

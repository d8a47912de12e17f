// Stand-in for Android.Content (contexts, intents, shared preferences kept under STUB_DATA),
// Android.Content.PM, Android.Net (Uri; the connectivity service reports the device's network
// switch), Android.OS (bundles, handlers posting to the UI thread, the build version) and
// Android.Preferences.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Util;
using AndroidStub;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string InputMethodService = "input_method";
        public const string ConnectivityService = "connectivity";

        public virtual Resources Resources => Resources.Instance;
        public virtual AssetManager Assets => AssetManager.Instance;
        public virtual Resources.Theme Theme => Resources.DefaultTheme;
        public virtual PackageManager PackageManager => PackageManager.Instance;

        public TypedArray ObtainStyledAttributes(IAttributeSet set, int[] attrs) => Table.Obtain(set, attrs);

        /// <summary>
        /// Only the input method and connectivity names give a service here, and each call gives a
        /// new object; any other name gives null, whereas Android also serves windows, the
        /// clipboard and other services.
        /// </summary>
        public virtual Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case InputMethodService: return new Views.InputMethods.InputMethodManager();
                case ConnectivityService: return new Net.ConnectivityManager();
                default: return null;
            }
        }

        public virtual void StartActivity(Intent intent) => Host.StartActivity(intent);

        /// <summary>
        /// The stub ignores the mode, and each call gives a new object that reads the file again on
        /// every GetInt, whereas Android keeps one cached instance per name.
        /// </summary>
        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => new SharedPreferences(name);
    }

    public class ContextWrapper : Context { }

    [Flags]
    public enum ActivityFlags { NewTask = 0x10000000, ClearTop = 0x4000000, ClearTask = 0x8000 }

    public enum FileCreationMode { Private = 0 }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraTitle = "android.intent.extra.TITLE";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";

        internal System.Type ComponentType;
        internal Intent Target;

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(Context packageContext, System.Type type) { ComponentType = type; }

        public string Action { get; set; }
        public Net.Uri Data { get; set; }
        public string Type { get; set; }
        public ActivityFlags Flags { get; set; }
        public Bundle Extras { get; private set; }

        public Intent SetAction(string action) { Action = action; return this; }
        public Intent SetData(Net.Uri data) { Data = data; return this; }
        public Intent SetType(string type) { Type = type; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }

        public Intent PutExtra(string name, string value)
        {
            (Extras ?? (Extras = new Bundle())).PutString(name, value);
            return this;
        }

        public string GetStringExtra(string name) => Extras?.GetString(name);

        public static Intent CreateChooser(Intent target, string title) => new Intent(ActionChooser) { Target = target }.PutExtra(ExtraTitle, title);

        public ComponentName ResolveActivity(PackageManager pm) => pm.Resolve(this);

        public override string ToString() =>
            string.Join(" ", new[] { Action, Data?.ToString(), Type }.Concat(Extras?.Describe() ?? new string[0])
                .Concat(Target == null ? new string[0] : new[] { "(" + Target + ")" }).Where(s => !string.IsNullOrEmpty(s)));
    }

    public class ComponentName : Java.Lang.Object
    {
        /// <summary>
        /// This stub drops both arguments, whereas Android's ComponentName keeps the package and
        /// class names.
        /// </summary>
        public ComponentName(string pkg, string cls) { }
    }

    public interface IDialogInterface
    {
        void Dismiss();
    }

    public class DialogClickEventArgs : EventArgs
    {
    }

    public interface ISharedPreferences
    {
        int GetInt(string key, int defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutInt(string key, int value);
        bool Commit();
    }

    // Kept as Android keeps them: STUB_DATA/shared_prefs/<name>.xml, a <map> of typed entries.
    sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        static readonly object Gate = new object();
        readonly string _name;

        public SharedPreferences(string name) { _name = name; }

        string FilePath => Path.Combine(PCLStorage.FileSystem.DataPath, "shared_prefs", _name + ".xml");

        Dictionary<string, XElement> Load()
        {
            lock (Gate)
                return File.Exists(FilePath)
                    ? XDocument.Load(FilePath).Root.Elements().ToDictionary(e => (string)e.Attribute("name"))
                    : new Dictionary<string, XElement>();
        }

        public int GetInt(string key, int defValue) => Load().TryGetValue(key, out var e) ? (int)e.Attribute("value") : defValue;
        public ISharedPreferencesEditor Edit() => new Editor(this);

        sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            readonly SharedPreferences _prefs;
            readonly List<Action<Dictionary<string, XElement>>> _changes = new List<Action<Dictionary<string, XElement>>>();

            public Editor(SharedPreferences prefs) { _prefs = prefs; }

            public ISharedPreferencesEditor PutInt(string key, int value)
            {
                _changes.Add(d => d[key] = new XElement("int", new XAttribute("name", key), new XAttribute("value", value)));
                return this;
            }

            public bool Commit()
            {
                lock (Gate)
                {
                    var values = _prefs.Load();
                    _changes.ForEach(c => c(values));
                    Directory.CreateDirectory(Path.GetDirectoryName(_prefs.FilePath));
                    new XDocument(new XElement("map", values.Values)).Save(_prefs.FilePath);
                }
                return true;
            }
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission { Granted = 0, Denied = -1 }

    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }

    [Flags]
    public enum ConfigChanges { Keyboard = 0x10, KeyboardHidden = 0x20, Orientation = 0x80, ScreenSize = 0x400 }

    public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }

    public class PackageManager : Java.Lang.Object
    {
        internal static readonly PackageManager Instance = new PackageManager();

        // The app's own activities, and the device's browser for web pages.
        internal ComponentName Resolve(Intent intent)
        {
            if (intent.ComponentType != null)
                return new ComponentName("app", intent.ComponentType.FullName);
            var scheme = intent.Data?.Scheme;
            return intent.Action == Intent.ActionView && (scheme == "http" || scheme == "https")
                ? new ComponentName("com.android.browser", "com.android.browser.BrowserActivity")
                : null;
        }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string _text;
        readonly System.Uri _uri;

        Uri(string text)
        {
            _text = text;
            System.Uri.TryCreate(text, UriKind.Absolute, out _uri);
        }

        public static Uri Parse(string uriString) => new Uri(uriString ?? throw new NullReferenceException("uriString"));

        public string Scheme => _uri?.Scheme;

        public IList<string> PathSegments =>
            (_uri?.AbsolutePath ?? "").Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Select(System.Uri.UnescapeDataString).ToList();

        public override string ToString() => _text;
    }

    public class ConnectivityManager : Java.Lang.Object
    {
        public NetworkInfo ActiveNetworkInfo => ModernHttpClient.NativeMessageHandler.NetworkAvailable ? new NetworkInfo() : null;
    }

    public class NetworkInfo : Java.Lang.Object
    {
        /// <summary>
        /// This is always true here, so a missing network shows only as a null ActiveNetworkInfo,
        /// whereas Android can report a network that is not connected.
        /// </summary>
        public bool IsConnectedOrConnecting => true;
    }
}

namespace Android.OS
{
    public sealed class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public bool ContainsKey(string key) => _values.ContainsKey(key);
        public void PutString(string key, string value) => _values[key] = value;
        public string GetString(string key) => _values.TryGetValue(key, out var v) ? v as string : null;

        internal IEnumerable<string> Describe() => _values.Select(kv => kv.Key + "=" + kv.Value);
    }

    // Posts to the UI thread (the main looper, the only one there is).
    public class Handler : Java.Lang.Object
    {
        public Handler()
        {
            if (!UiThread.IsCurrent)
                throw new Java.Lang.RuntimeException("Can't create handler inside thread that has not called Looper.prepare()");
        }

        public bool PostDelayed(Action action, long delayMillis)
        {
            UiThread.Post(action, delayMillis);
            return true;
        }
    }

    public enum BuildVersionCodes { JellyBean = 16, JellyBeanMr1 = 17, JellyBeanMr2 = 18, Kitkat = 19, Lollipop = 21, LollipopMr1 = 22, M = 23, N = 24 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// The stub fixes this at M, which is 23, whereas on Android it is the API level of the
            /// device that runs the app.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.M;
        }
    }

    public interface IBinder { }

    public class Binder : Java.Lang.Object, IBinder { }
}

namespace Android.Preferences
{
    using Android.Content;

    public class PreferenceManager : Java.Lang.Object
    {
        /// <summary>
        /// The stub uses a fixed file name, whereas Android names the default file after the
        /// package with "_preferences" appended.
        /// </summary>
        public static ISharedPreferences GetDefaultSharedPreferences(Context context) =>
            context.GetSharedPreferences("default_preferences", FileCreationMode.Private);
    }
}

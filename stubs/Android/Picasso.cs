// Stand-in for Square's Picasso image loader: Into(imageView) shows the drawable resource, or the
// URL once downloaded through the network stand-in (the error resource when that fails). Images
// already downloaded show at once from the memory cache. Scaling calls are accepted and do nothing.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.Widget;
using AndroidStub;
using ModernHttpClient;

namespace Square.Picasso
{
    public enum NetworkPolicy { NoCache = 1, NoStore = 2, Offline = 4 }

    public interface ITransformation
    {
        string Key { get; }
        Bitmap Transform(Bitmap source);
    }

    public class Picasso : Java.Lang.Object
    {
        static readonly Picasso Instance = new Picasso();
        internal static readonly HashSet<string> Cache = new HashSet<string>();

        public static Picasso With(Context context) =>
            context != null ? Instance : throw new Java.Lang.IllegalArgumentException("Context must not be null.");

        public RequestCreator Load(string path) =>
            path != null && path.Trim().Length == 0 ? throw new Java.Lang.IllegalArgumentException("Path must not be empty.") : new RequestCreator(path, 0);

        public RequestCreator Load(int resourceId) =>
            resourceId == 0 ? throw new Java.Lang.IllegalArgumentException("Resource ID must not be zero.") : new RequestCreator(null, resourceId);

        public RequestCreator Load(Java.IO.File file) => new RequestCreator(file == null ? null : "file://" + file.AbsolutePath, 0);
    }

    public class RequestCreator : Java.Lang.Object
    {
        readonly string _path;
        readonly int _resourceId;
        int _placeholder, _error;

        internal RequestCreator(string path, int resourceId)
        {
            _path = path;
            _resourceId = resourceId;
        }

        public RequestCreator CenterCrop() => this;
        public RequestCreator CenterInside() => this;
        public RequestCreator Fit() => this;
        public RequestCreator NoFade() => this;
        public RequestCreator Resize(int targetWidth, int targetHeight) => this;
        /// <summary>
        /// Policies are ignored here, so Offline still downloads, where Picasso would only read its
        /// caches.
        /// </summary>
        public RequestCreator NetworkPolicy(NetworkPolicy policy, params NetworkPolicy[] additional) => this;

        public RequestCreator Placeholder(int placeholderResId)
        {
            _placeholder = placeholderResId;
            return this;
        }

        public RequestCreator Error(int errorResId)
        {
            _error = errorResId;
            return this;
        }

        public void Into(ImageView target)
        {
            if (!UiThread.IsCurrent)
                throw new Java.Lang.IllegalStateException("Method call should happen from the main thread.");
            // A null target fails here with a NullReferenceException, where Picasso throws
            // IllegalArgumentException.
            var load = target.Load = new object();
            if (_resourceId != 0)
            {
                target.SetImageResource(_resourceId);
                return;
            }
            bool cached;
            lock (Picasso.Cache)
                cached = _path != null && Picasso.Cache.Contains(_path);
            if (_path == null || cached || _path.StartsWith("file://") && System.IO.File.Exists(_path.Substring(7)))
            {
                target.Source = _path;
                return;
            }
            if (_placeholder != 0)
                target.SetImageResource(_placeholder);
            Interlocked.Increment(ref Host.Busy);
            Task.Run(async () =>
            {
                var ok = false;
                try
                {
                    using (var client = new HttpClient(new NativeMessageHandler()))
                        await client.GetByteArrayAsync(_path).ConfigureAwait(false);
                    ok = true;
                }
                catch (Exception e)
                {
                    Host.Log("Picasso", "failed to load " + _path + ": " + e.Message);
                }
                UiThread.Post(() =>
                {
                    if (target.Load != load)
                        return;
                    if (ok)
                    {
                        lock (Picasso.Cache)
                            Picasso.Cache.Add(_path);
                        target.Source = _path;
                    }
                    else if (_error != 0)
                        target.SetImageResource(_error);
                });
                Interlocked.Decrement(ref Host.Busy);
            });
        }
    }
}

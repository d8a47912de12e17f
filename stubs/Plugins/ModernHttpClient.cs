// Stand-in for ModernHttpClient's NativeMessageHandler (no registry serves it here): a plain
// HttpClientHandler. With STUB_SERVER set, every request goes to $STUB_SERVER/<host><path and
// query>, whatever its scheme. While the device's network is off, requests fail as on a phone
// without a connection.
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace ModernHttpClient
{
    public class NativeMessageHandler : HttpClientHandler
    {
        static int _pending;

        /// <summary>The device's network switch.</summary>
        public static bool NetworkAvailable { get; set; } = true;

        /// <summary>Requests sent and not yet answered, for waiting until the network is idle.</summary>
        public static int PendingRequests => _pending;

        /// <summary>The address a request is really sent to.</summary>
        public static Uri Rewrite(Uri uri)
        {
            var server = Environment.GetEnvironmentVariable("STUB_SERVER");
            if (string.IsNullOrEmpty(server) || uri.IsFile)
                return uri;
            return new Uri(server.TrimEnd('/') + "/" + uri.Host + uri.PathAndQuery);
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Interlocked.Increment(ref _pending);
            try
            {
                if (!NetworkAvailable)
                    throw new HttpRequestException("Unable to resolve host \"" + request.RequestUri.Host + "\": No address associated with hostname");
                request.RequestUri = Rewrite(request.RequestUri);
                return await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
            }
            finally
            {
                Interlocked.Decrement(ref _pending);
            }
        }
    }
}

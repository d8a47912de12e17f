// Stand-in for the wiki, CDN and ad-config servers: an HttpListener on 127.0.0.1 that answers
// $STUB_SERVER/<host><path and query> from data/<host>/<path>, and api.php from data/<host>/pages/.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace WikiServer
{
    public class Server : IDisposable
    {
        readonly HttpListener _listener = new HttpListener();

        public string DataDir { get; }

        Server(string dataDir)
        {
            DataDir = dataDir;
        }

        /// <summary>Serves dataDir (by default the data folder beside the program or above it) on 127.0.0.1:port.</summary>
        public static Server Start(int port, string dataDir = null)
        {
            var server = new Server(Path.GetFullPath(dataDir ?? FindData()));
            server._listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            server._listener.Start();
            new Thread(server.Listen) { IsBackground = true }.Start();
            return server;
        }

        public static void Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: mono WikiServer.exe <port> [dataDir]");
                Environment.Exit(2);
            }
            var server = Start(int.Parse(args[0]), args.Length > 1 ? args[1] : null);
            Console.WriteLine($"Serving {server.DataDir} on http://127.0.0.1:{args[0]}");
            Thread.Sleep(Timeout.Infinite);
        }

        public void Dispose()
        {
            _listener.Close();
        }

        static string FindData()
        {
            for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
            {
                var data = Path.Combine(dir.FullName, "data");
                if (Directory.Exists(Path.Combine(data, "cdn.wikihost.example")))
                    return data;
            }
            throw new DirectoryNotFoundException("No data folder beside or above " + AppDomain.CurrentDomain.BaseDirectory);
        }

        void Listen()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        void Answer(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                var raw = context.Request.RawUrl;
                var mark = raw.IndexOf('?');
                var path = Uri.UnescapeDataString(mark < 0 ? raw : raw.Substring(0, mark)).TrimStart('/');
                var host = path.Split('/')[0];
                var pages = Path.Combine(DataDir, host, "pages");
                var file = Path.Combine(DataDir, path);
                byte[] body = null;
                if (path == host + "/api.php" && Directory.Exists(pages))
                {
                    // Only the query string is passed on; api.php parameters sent in a POST body,
                    // which MediaWiki accepts, are ignored.
                    body = Encoding.UTF8.GetBytes(new Api(DataDir, host).Answer(mark < 0 ? "" : raw.Substring(mark + 1)));
                    response.ContentType = "application/json; charset=utf-8";
                }
                else if (File.Exists(file))
                {
                    body = File.ReadAllBytes(file);
                    response.ContentType = ContentType(file);
                }
                else
                {
                    response.StatusCode = 404;
                }
                Console.Error.WriteLine($"WikiServer: {context.Request.HttpMethod} {raw} {response.StatusCode}");
                if (body != null)
                    response.OutputStream.Write(body, 0, body.Length);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("WikiServer: " + e);
                response.StatusCode = 500;
            }
            finally
            {
                response.Close();
            }
        }

        static string ContentType(string file)
        {
            switch (Path.GetExtension(file))
            {
                case ".json": return "application/json; charset=utf-8";
                case ".css": return "text/css; charset=utf-8";
                case ".js": return "application/javascript; charset=utf-8";
                case ".png": return "image/png";
                default: return "application/octet-stream";
            }
        }
    }
}

using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

/// <summary>
/// Starts the wiki stand-in in-process on a free loopback port and points STUB_SERVER at it
/// and STUB_DATA at a new temporary folder; Dispose stops it and removes the folder. A derived
/// fixture may serve other data.
/// </summary>
public class WikiServerFixture : IDisposable
{
    public WikiServer.Server Server { get; }
    public string Url { get; }
    public string DataFolder { get; }

    public WikiServerFixture() : this(null)
    {
    }

    /// <param name="dataDir">The server's data folder; null for the stand-in's own data.</param>
    protected WikiServerFixture(string dataDir)
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Server = WikiServer.Server.Start(port, dataDir);
        Url = "http://127.0.0.1:" + port;
        DataFolder = Path.Combine(Path.GetTempPath(), "stubdata-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(DataFolder);
        Environment.SetEnvironmentVariable("STUB_SERVER", Url);
        Environment.SetEnvironmentVariable("STUB_DATA", DataFolder);
    }

    public void Dispose()
    {
        Server.Dispose();
        Environment.SetEnvironmentVariable("STUB_SERVER", null);
        Environment.SetEnvironmentVariable("STUB_DATA", null);
        Directory.Delete(DataFolder, true);
    }
}

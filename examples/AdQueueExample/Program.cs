// An example of what the ad library does that the apps don't call: an ad queue whose DFP queuers take their
// priorities from the downloaded ad queue config, then the Android ad manager's interstitial check and
// display. It runs on the Android stand-in against the wiki stand-in, started here on a free port.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Android.App;
using AndroidStub;
using Dratavo.Media.Common;
using Dratavo.Media.Common.Ads;
using Dratavo.Media.Common.Android.Ads;
using AdManager = Dratavo.Media.Common.Android.Ads.AdManager;
using Vendor = Dratavo.Media.Common.Ads.AdQueueConfigResponse.Vendor;

static class Program
{
    const string Cdn = "http://cdn.wikihost.example/mobile/wiki/";

    static void Main()
    {
        // Binding to port 0 makes the OS pick a free port. The listener is stopped at once so the
        // wiki server can take that port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        // A per-port data folder, deleted recursively once the server is disposed.
        var data = Path.Combine(Path.GetTempPath(), "adqueue-example-" + port);
        using (WikiServer.Server.Start(port))
        {
            Environment.SetEnvironmentVariable("STUB_SERVER", "http://127.0.0.1:" + port);
            Environment.SetEnvironmentVariable("STUB_DATA", data);
            var activity = Device.Launch(typeof(Activity));
            AdManager.Instance.Initialize(Cdn + "AdConfig.json");
            // Both DFP queuers below are built with this ad unit id from AdConfig.
            var adUnit = AdManager.Instance.AdConfig.DfpConfig.AdUnitId;

            Console.WriteLine("DownloadConfig: " + AdQueueConfig.DownloadConfig(Cdn + "adqueueconfig.json", Library.AdQueueConfigFileName));
            // Reads the file that DownloadConfig just wrote under the same name.
            AdQueueConfig.GetConfig(Library.AdQueueConfigFileName, out var priorities);
            int Priority(string slot) => priorities.GetAdQueuePriority(Vendor.Dfp, slot);
            Console.WriteLine($"DFP priority: ATF {Priority(AdQueue.ATF_SLOT)}, INT {Priority(AdQueue.INT_SLOT)}");

            // The interstitial slot's frequency rules: an ad from the second page on.
            var queue = new AdQueue(new AdConfigResponse { InitialPageDelay = 2, BetweenPageDelay = 2, MaxCreatives = 1 });
            queue.QueueCompleted += (ad, slot, vendor) => Console.WriteLine($"QueueCompleted {slot} from {vendor}: {ad.GetType().Name}");
            queue.QueueFailed += (slot, error) => Console.WriteLine($"QueueFailed {slot}: {error}");
            var targeting = new Dictionary<string, string> { ["pos"] = "example" };
            OnUi(activity, () =>
            {
                queue.AddQueuerForSlot(new DfpAdQueuer(activity, AdQueue.ATF_SLOT, Priority(AdQueue.ATF_SLOT), adUnit, targeting));
                queue.AddQueuerForSlot(new DfpInterstitialAdQueuer(activity, Priority(AdQueue.INT_SLOT), adUnit, targeting));
                queue.StartQueueForSlot(AdQueue.ATF_SLOT);
            });
            for (var page = 1; page <= 2; page++)
            {
                // Write, not WriteLine, so the next line printed, such as a queue event, finishes
                // this page's line.
                Console.Write($"page {page}: ");
                OnUi(activity, () => queue.StartQueueForSlot(AdQueue.INT_SLOT));
            }
            // Prints the interstitial dialog on screen if there is one, then presses back.
            ShowAndClose();

            var pacing = AdManager.Instance.AdConfig.InterstitialConfig;
            Console.WriteLine($"Interstitial config: time offset {pacing.TimeOffset} s, screen offset {pacing.ScreenOffset}, interval {pacing.ScreenInterval}");
            Console.WriteLine("CheckInterstitial at once: " + AdManager.Instance.CheckInterstitial());
            pacing.TimeOffset = 0;
            // Where is lazy, so the eight CheckInterstitial calls run only when string.Join
            // enumerates shown, once each and in screen order 1 to 8.
            var shown = Enumerable.Range(1, 8).Where(_ => AdManager.Instance.CheckInterstitial());
            Console.WriteLine("With no time offset, CheckInterstitial is true on screens: " + string.Join(", ", shown));
            // Only the call runs on the UI thread; the ShowAndClose that follows reports whether a
            // dialog appeared.
            OnUi(activity, () => AdManager.Instance.DisplayInterstitial(activity));
            Console.Write("DisplayInterstitial: ");
            ShowAndClose();
            // Runs inside the using block, so the device is reset before the wiki server is
            // disposed.
            Device.Reset();
        }
        Directory.Delete(data, true);
    }

    static void OnUi(Activity activity, Action action)
    {
        // RunOnUiThread only posts the action from this thread, so Device.WaitIdle follows before
        // Main goes on to its next step.
        activity.RunOnUiThread(action);
        Device.WaitIdle();
    }

    static void ShowAndClose()
    {
        // Takes the first line of the Device.Screen text that starts with "dialog"; if none does,
        // it prints "no interstitial shown".
        Console.WriteLine(Device.Screen().Split('\n').FirstOrDefault(l => l.StartsWith("dialog")) ?? "no interstitial shown");
        // Back is pressed either way; closing a shown DFP interstitial this way raises its
        // OnAdClosed.
        Device.Back();
    }
}

/*
 * Tests ad queue order and timing, priority lookup, logging and the stored install time. The
 * constructor clears AdManager's private singleton by reflection, points STUB_DATA at a fresh
 * temporary directory and sets the install time a day back so the first-use delay doesn't block
 * ads; Dispose restores the variable and deletes the directory. FakeQueuer records each vendor
 * asked in the shared _tried list and answers at once, so Pages can read _results right after
 * StartQueueForSlot.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Dratavo.Media.Common;
using Dratavo.Media.Common.Ads;
using Xunit;

public class CommonTests : IDisposable
{
    /// <summary>
    /// Per-test data directory exposed through STUB_DATA and deleted recursively in Dispose.
    /// </summary>
    readonly string _data = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    /// <summary>
    /// Kept so Dispose can put the variable back as it was.
    /// </summary>
    readonly string _oldData = Environment.GetEnvironmentVariable("STUB_DATA");
    /// <summary>
    /// Vendor tags in the order the queue asked them.
    /// </summary>
    readonly List<string> _tried = new List<string>();
    /// <summary>
    /// One line per queue outcome: "ad|slot|vendor" on success, "slot|error" on failure.
    /// </summary>
    readonly List<string> _results = new List<string>();

    public CommonTests()
    {
        // Clearing the singleton keeps page counts and config from an earlier test out of this
        // one.
        typeof(AdManager).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        Environment.SetEnvironmentVariable("STUB_DATA", _data);
        Settings.InstallDateTime = DateTime.UtcNow.AddDays(-1);
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("STUB_DATA", _oldData);
        Directory.Delete(_data, true);
    }

    class FakeQueuer : IAdQueuer
    {
        readonly bool _fills;
        readonly List<string> _tried;
        public FakeQueuer(string slot, string vendor, int priority, bool fills, List<string> tried)
        {
            SlotTag = slot; VendorTag = vendor; Priority = priority; _fills = fills; _tried = tried;
        }
        public string SlotTag { get; }
        public string VendorTag { get; }
        public int Priority { get; }
        public event AdReceivedEvent AdReceived;
        public event AdFailedEvent AdFailed;
        public void RequestAd()
        {
            _tried.Add(VendorTag);
            // Both events fire synchronously inside RequestAd, so the outcome is recorded before
            // StartQueueForSlot returns.
            if (_fills) AdReceived(SlotTag, VendorTag, "ad of " + VendorTag);
            else AdFailed(SlotTag);
        }
    }

    AdQueue Queue(IPageResponse intConfig, params FakeQueuer[] queuers)
    {
        var queue = new AdQueue(intConfig);
        foreach (var q in queuers) queue.AddQueuerForSlot(q);
        queue.QueueCompleted += (ad, slot, vendor) => _results.Add($"{ad}|{slot}|{vendor}");
        queue.QueueFailed += (slot, error) => _results.Add($"{slot}|{error}");
        return queue;
    }

    /// <summary>
    /// Starts the interstitial slot once per page and marks "+" when the first result is an ad, "-"
    /// otherwise.
    /// </summary>
    string Pages(AdQueue queue, int count)
    {
        var marks = "";
        for (var i = 0; i < count; i++)
        {
            _results.Clear();
            queue.StartQueueForSlot(AdQueue.INT_SLOT);
            marks += _results[0].StartsWith("ad of") ? "+" : "-";
        }
        return marks;
    }

    /// <summary>
    /// Interstitial queuer with priority 1 that fills unless told otherwise.
    /// </summary>
    FakeQueuer Int(bool fills = true) => new FakeQueuer(AdQueue.INT_SLOT, "Dfp", 1, fills, _tried);

    [Fact]
    public void InterstitialsWaitForInitialDelayThenBetweenPagesUpToMaxCreatives()
    {
        var config = new AdConfigResponse { InitialPageDelay = 3, BetweenPageDelay = 2, MaxCreatives = 2 };
        // Pages 1 and 2 wait out the initial delay of 3 and page 3 gets an ad; page 4 waits out
        // the between-page delay of 2 and page 5 gets the second ad; MaxCreatives 2 then blocks
        // pages 6 to 8.
        Assert.Equal("--+-+---", Pages(Queue(config, Int()), 8));
    }

    [Fact]
    public void FirstUseDelayHoldsAdsBackButCountsPages()
    {
        var queue = Queue(new AdConfigResponse { InitialPageDelay = 3, BetweenPageDelay = 10, MaxCreatives = 9, FirstUseTimeDelay = 15 }, Int());
        // Installed 5 minutes ago is within the 15-minute first-use delay, so four pages get no
        // ad; they still count, so once the install is 16 minutes old the next page gets one at
        // once.
        Settings.InstallDateTime = DateTime.UtcNow.AddMinutes(-5);
        Assert.Equal("----", Pages(queue, 4));
        Settings.InstallDateTime = DateTime.UtcNow.AddMinutes(-16);
        Assert.Equal("+", Pages(queue, 1));
    }

    [Fact]
    public void NoInterstitialForZeroInitialDelayOrNoConfig()
    {
        // An initial delay of 0 turns interstitials off: no queuer is asked and each start fails
        // with the configuration message; a null config also gives false.
        var queue = Queue(new AdConfigResponse { InitialPageDelay = 0, BetweenPageDelay = 1, MaxCreatives = 9 }, Int());
        Assert.Equal("---", Pages(queue, 3));
        Assert.Empty(_tried);
        Assert.Equal("INT|Failed: Ad Manager determined no ad should be displayed due to configuration for slot.", _results[0]);
        Assert.False(AdManager.GetInstance().ShouldRequestInterstitial(null));
    }

    [Fact]
    public void QueuersAreTriedByAscendingPriorityUntilOneFills()
    {
        // Tried by priority 1, 3, 5 regardless of registration order; Dfp and Ymo fail, Fbk fills,
        // so Rfm at 9 is never asked.
        var queue = Queue(null,
            new FakeQueuer("ATF", "Fbk", 5, true, _tried),
            new FakeQueuer("ATF", "Dfp", 1, false, _tried),
            new FakeQueuer("ATF", "Ymo", 3, false, _tried),
            new FakeQueuer("ATF", "Rfm", 9, true, _tried));
        queue.StartQueueForSlot("ATF");
        Assert.Equal(new[] { "Dfp", "Ymo", "Fbk" }, _tried);
        Assert.Equal(new[] { "ad of Fbk|ATF|Fbk" }, _results);
    }

    [Fact]
    public void QueueFailsWhenAllFailOrSlotIsUnknown()
    {
        // When every queuer fails, one failure is reported; an unknown slot fails without asking
        // any queuer.
        var queue = Queue(null, new FakeQueuer("BTF", "Dfp", 1, false, _tried), new FakeQueuer("BTF", "Fbk", 2, false, _tried));
        queue.StartQueueForSlot("BTF");
        queue.StartQueueForSlot("XYZ");
        Assert.Equal(new[] { "Dfp", "Fbk" }, _tried);
        Assert.Equal(new[] { "BTF|Failed: Queue ended without successful ad.", "XYZ|Failed: Not a valid slot." }, _results);
    }

    [Fact]
    public void AdQueuePriorityByVendorAndSlot()
    {
        // Combinations not configured give int.MaxValue, so such vendors sort after every
        // configured one.
        var config = new AdQueueConfigResponse { DfpAtfAdQueuePriority = 1, FbkIntAdQueuePriority = 4, AplIntAdQueuePriority = 7 };
        Assert.Equal(1, config.GetAdQueuePriority(AdQueueConfigResponse.Vendor.Dfp, "ATF"));
        Assert.Equal(4, config.GetAdQueuePriority(AdQueueConfigResponse.Vendor.Fbk, "INT"));
        Assert.Equal(7, config.GetAdQueuePriority(AdQueueConfigResponse.Vendor.Apl, "INT"));
        Assert.Equal(int.MaxValue, config.GetAdQueuePriority(AdQueueConfigResponse.Vendor.Ymo, "INT"));
        Assert.Equal(int.MaxValue, config.GetAdQueuePriority(AdQueueConfigResponse.Vendor.Dfp, "Banner"));
    }

    [Fact]
    public void LoggerReachesCrashReporterWithoutBraces()
    {
        // Captures Console.Error and restores it in finally; braces are stripped from logged text,
        // errors also record an exception with the raw message, and warnings log twice.
        var log = new StringWriter();
        var stderr = Console.Error;
        Console.SetError(log);
        try
        {
            Logger.Error("bad {page}");
            Logger.Warn("slow {1}");
            Logger.Info("{start}");
        }
        finally { Console.SetError(stderr); }
        Assert.Equal(new[]
        {
            "Crashlytics.Log: DRATAVO ERROR: bad page",
            "Crashlytics.RecordException: bad {page}",
            "Crashlytics.Log: DRATAVO WARN: slow 1",
            "Crashlytics.Log: slow 1",
            "Crashlytics.Log: DRATAVO INFO: start",
        }, log.ToString().TrimEnd().Split(new[] { Environment.NewLine }, StringSplitOptions.None));
    }

    [Fact]
    public void InstallTimeIsKeptOnceSet()
    {
        // An install time already set must survive Initialize unchanged.
        var installed = DateTime.UtcNow.AddMinutes(-90);
        Settings.InstallDateTime = installed;
        AdManager.GetInstance().Initialize();
        Assert.Equal(installed, Settings.InstallDateTime);
    }
}

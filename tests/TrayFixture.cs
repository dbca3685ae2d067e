using Microsoft.Extensions.Logging.Abstractions;
using ZenriVel.DotNetShared;
using ZenriVel.DotNetShared.Activation;
using ZenriVel.PlayerLib;
using ZenriVel.PlayerLib.Comm;
using ZenriVel.UI.Threading;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZenriVel.Tray.Tests;

/// <summary>
/// A temporary data folder for one test, and the bootstrap built on it as the program builds it.
/// </summary>
public sealed class TrayFixture : IAsyncDisposable
{
    public TrayFixture()
    {
        DataFolder = Directory.CreateTempSubdirectory("tray-test-").FullName;
        LORPath.Instance.DataFolder = DataFolder;
        LogUtils.Instance.LogFactory = NullLoggerFactory.Instance;
        Global.LogFactory = NullLoggerFactory.Instance;
        Settings = new JsonSettingsManager<TraySettings>();
    }

    public string DataFolder { get; }

    public JsonSettingsManager<TraySettings> Settings { get; }

    public BootstrapController? Bootstrap { get; private set; }

    public string PathOf(params string[] parts) => Path.Combine(new[] { DataFolder }.Concat(parts).ToArray());

    public async Task<BootstrapController> StartAsync()
    {
        NetworkPreferences.Instance.ReadRegistry();
        Bootstrap = await BootstrapController.CreateAsync(CancellationToken.None, Settings, new MediaPlayer(), "test",
            new Progress<BootstrapProgress>());
        return Bootstrap;
    }

    /// <summary>Waits until every action queued on the UI dispatcher so far has run.</summary>
    public static Task FlushDispatcherAsync() => UIDispatcher.QueueActionAsync(() => { });

    /// <summary>Polls until the condition holds, failing after the timeout.</summary>
    public static async Task WaitForAsync(Func<bool> condition, int timeoutMs = 5000)
    {
        var until = DateTime.UtcNow.AddMilliseconds(timeoutMs);
        while (!condition())
        {
            if (DateTime.UtcNow > until)
                throw new TimeoutException("Condition not met in time.");
            await Task.Delay(20);
        }
    }

    public async ValueTask DisposeAsync()
    {
        if (Bootstrap != null)
            await Bootstrap.DisposeAsync();
        if (LORActivation.Instance.IsActivated)
            LORActivation.Instance.SetForTest(false);
        Outputs.Instance.LightsOff();
        try
        {
            Directory.Delete(DataFolder, true);
        }
        catch (IOException)
        {
        }
    }
}

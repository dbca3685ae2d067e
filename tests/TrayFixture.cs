using Microsoft.Extensions.Logging.Abstractions;
using ZenriVel.DotNetShared;
using ZenriVel.DotNetShared.Activation;
using ZenriVel.PlayerLib;
using ZenriVel.PlayerLib.Comm;
using ZenriVel.Tray.ShowControl;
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

    /// <summary>Writes a sequence file in the README's XML form into Sequences/ and returns its path.</summary>
    public static string WriteSequence(TrayFixture fixture, string name, int centiseconds = 6000, string? media = null)
    {
        Directory.CreateDirectory(fixture.PathOf("Sequences"));
        var path = fixture.PathOf("Sequences", name + ".lms");
        var music = media is null ? string.Empty : $" musicFilename=\"{media}\"";
        File.WriteAllText(path, $"<sequence saveFileVersion=\"14\" totalCentiseconds=\"{centiseconds}\"{music}/>");
        return path;
    }

    public static PlayOptions[] Options(params string[] files) => files.Select(f => new PlayOptions(f)).ToArray();

    /// <summary>Reads a value on the UI dispatcher, where the player status changes.</summary>
    public static T OnUi<T>(Func<T> read)
    {
        T value = default!;
        UIDispatcher.QueueActionAsync(() => value = read()).Wait();
        return value;
    }

    /// <summary>Waits until the description, read on the UI dispatcher where the status changes, is as expected.</summary>
    public static async Task Expect(string expected, Func<string> actual)
    {
        var last = string.Empty;
        try
        {
            await WaitForAsync(() => (last = OnUi(actual)) == expected);
        }
        catch (TimeoutException)
        {
            Assert.Equal(expected, last);
        }
    }

    /// <summary>The playing and the queued sequence names, as "playing|queued,queued".</summary>
    public static string Queues(IShowPlayerStatus status) =>
        string.Join(",", status.PlayingQueue.Items.Select(i => i.Name)) + "|" + string.Join(",", status.UpcomingQueue.Items.Select(i => i.Name));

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

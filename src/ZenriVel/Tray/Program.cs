/*
 * Runs the tray program as a console process. It creates one console logger factory and shares it
 * through LogUtils and Global. It builds every controller through BootstrapController.CreateAsync
 * with the tray settings and a media player, and connects to the mobile cloud when the settings
 * allow it. It then waits until SIGINT or SIGTERM arrives. On shutdown it disposes the bootstrap
 * before saving the settings, so values the controllers changed while running are written out.
 */
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using ZenriVel.DotNetShared;
using ZenriVel.PlayerLib;
using ZenriVel.UI.Threading;

namespace ZenriVel.Tray;

/// <summary>
/// Starts the tray program: builds every controller through the bootstrap and runs until Ctrl+C
/// or SIGTERM.
/// </summary>
public static class Program
{
    public static async Task<int> Main()
    {
        // The factory is disposed only when Main returns, after the shutdown steps, so it outlives
        // the bootstrap and its loggers.
        using var logFactory = LoggerFactory.Create(builder => builder
            .AddSimpleConsole(options => options.SingleLine = true)
            .SetMinimumLevel(LogLevel.Information));
        LogUtils.Instance.LogFactory = logFactory;
        Global.LogFactory = logFactory;
        var logger = logFactory.CreateLogger(typeof(Program));

        await UIDispatcher.QueueActionAsync(() => logger.LogInformation("Data folder: {Folder}", LORPath.Instance.DataFolder));

        var traySettings = new JsonSettingsManager<TraySettings>();
        // An assembly without a version passes an empty string to the bootstrap.
        var version = typeof(Program).Assembly.GetName().Version?.ToString() ?? string.Empty;
        var bootstrap = await BootstrapController.CreateAsync(CancellationToken.None, traySettings, new MediaPlayer(), version,
            new ConsoleProgress());

        if (traySettings.Settings.AllowMobileAccess)
            await bootstrap.MobileCloudController.ConnectToCloudAsync();

        var stop = new TaskCompletionSource();
        void OnSignal(PosixSignalContext context)
        {
            // Cancel = true suppresses the runtime's default termination so Main can reach the
            // shutdown steps. TrySetResult lets a second signal arrive without throwing.
            context.Cancel = true;
            stop.TrySetResult();
        }

        using (PosixSignalRegistration.Create(PosixSignal.SIGINT, OnSignal))
        using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, OnSignal))
        {
            logger.LogInformation("Running; press Ctrl+C to stop");
            await stop.Task;
        }

        // Disposed before Save so the settings written out include what the controllers stored
        // while shutting down.
        await bootstrap.DisposeAsync();
        traySettings.Save();
        logger.LogInformation("Stopped");
        return 0;
    }

    /// <summary>Prints each start-up step on its own line as it is reported.</summary>
    private sealed class ConsoleProgress : IProgress<BootstrapProgress>
    {
        public void Report(BootstrapProgress value) => Console.WriteLine($"[{value.CompletedPercentage,3}%] {value.Message}");
    }
}

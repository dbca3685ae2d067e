/*
 * Starts the tray through the shared fixture and checks that startup builds every controller and a
 * list of five serial port speeds, then that the bootstrap can be disposed twice.
 */
namespace ZenriVel.Tray.Tests;

public class BootstrapTests
{
    [Fact]
    public async Task CreateAsync_BuildsEveryControllerAndDisposesCleanly()
    {
        await using var fixture = new TrayFixture();
        var bootstrap = await fixture.StartAsync();

        Assert.NotNull(bootstrap.SettingsController);
        Assert.NotNull(bootstrap.SequencesController);
        Assert.NotNull(bootstrap.TestConsoleController);
        Assert.NotNull(bootstrap.NetworksController);
        Assert.NotNull(bootstrap.ShowsController);
        Assert.NotNull(bootstrap.ShowPlayerController);
        Assert.NotNull(bootstrap.LicenseController);
        Assert.NotNull(bootstrap.SDCardsController);
        Assert.NotNull(bootstrap.SetupController);
        Assert.NotNull(bootstrap.MobileCloudController);
        Assert.NotNull(bootstrap.TimecodeController);
        Assert.Equal(5, bootstrap.LORSerialPortSpeeds.Count);

        // The second DisposeAsync must not throw, so disposal has to accept an already disposed
        // bootstrap.
        await bootstrap.DisposeAsync();
        await bootstrap.DisposeAsync();
    }
}

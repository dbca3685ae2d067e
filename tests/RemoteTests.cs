/*
 * Covers remote control of the tray: OSC messages over UDP, the REST API over HTTP, and the cloud
 * relay over SignalR. OSC packets are built by hand: the address and type tag strings are padded
 * to four bytes, then big-endian floats follow. Each test writes its settings or online.json into
 * the fixture before StartAsync, then waits for the player or cloud status to show the effect. The
 * relay runs in-process, either RelayHost or a minimal hub that fails the first Pair.
 */
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading.Channels;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.SignalR;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using RelayServer;
using ZenriVel.DotNetShared.Activation;
using ZenriVel.Tray.MobileComm;

namespace ZenriVel.Tray.Tests;

public class RemoteTests
{
    /// <summary>
    /// Binding port 0 lets the OS pick a free UDP port, which is released on return for the tray to
    /// take.
    /// </summary>
    private static int FreeUdpPort()
    {
        using var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        return ((IPEndPoint)udp.Client.LocalEndPoint!).Port;
    }

    /// <summary>
    /// Gets a free TCP port the same way, for the REST API.
    /// </summary>
    private static int FreeTcpPort()
    {
        var tcp = new TcpListener(IPAddress.Loopback, 0);
        tcp.Start();
        var port = ((IPEndPoint)tcp.LocalEndpoint).Port;
        tcp.Stop();
        return port;
    }

    /// <summary>
    /// OSC strings end in a zero byte and are padded to a multiple of four; (n + 4) &amp; ~3 always
    /// leaves at least one zero. For example, 17 bytes give 20, 4 bytes give 8, and ",f" gives 4.
    /// </summary>
    private static byte[] Padded(string text)
    {
        var bytes = Encoding.ASCII.GetBytes(text);
        Array.Resize(ref bytes, (bytes.Length + 4) & ~3);
        return bytes;
    }

    /// <summary>Sends an OSC message with float arguments to 127.0.0.1.</summary>
    private static async Task SendOscAsync(int port, string address, params float[] values)
    {
        // Each float takes four bytes, written big-endian as OSC requires.
        var arguments = new byte[4 * values.Length];
        for (var i = 0; i < values.Length; i++)
            BinaryPrimitives.WriteSingleBigEndian(arguments.AsSpan(4 * i), values[i]);
        // The type tag has one f per value, so the receiver knows how many arguments follow.
        var packet = Padded(address).Concat(Padded("," + new string('f', values.Length))).Concat(arguments).ToArray();
        using var udp = new UdpClient();
        await udp.SendAsync(packet, new IPEndPoint(IPAddress.Loopback, port));
    }

    [Fact]
    public async Task OscVolumeAndTriggerMessages_ReachThePlayer()
    {
        await using var fixture = new TrayFixture();
        var port = FreeUdpPort();
        fixture.Settings.Settings.OscEnabled = true;
        fixture.Settings.Settings.OscIpAddress = "127.0.0.1";
        fixture.Settings.Settings.OscPort = port;
        var bootstrap = await fixture.StartAsync();

        await SendOscAsync(port, "/LMSPlayer/Volume", 0.4f);

        // 0.4 is expected to set the volume to 40, so the float is read as a fraction of 100.
        await TrayFixture.WaitForAsync(() => bootstrap.ShowPlayerController.Status.VolumeLevel == 40);
        Assert.Equal(40, bootstrap.ShowPlayerController.Volume);

        // A trigger takes network, unit and input.
        await SendOscAsync(port, "/LMSPlayer/Trigger", 0, 1, 2);
        // The trigger's network, unit and input are sent as floats 0, 1 and 2; the log is expected
        // to show them as "0:01 input 2".
        await TrayFixture.WaitForAsync(() => bootstrap.ShowPlayerController.GetFormattedLogText().Contains("Trigger 0:01 input 2"));
    }

    [Fact]
    public async Task OscSettings_ReportBadAddressAndBusyPort_AndRestartOnChange()
    {
        await using var fixture = new TrayFixture();
        var settings = fixture.Settings.Settings;
        settings.OscEnabled = true;
        settings.OscIpAddress = "";
        var bootstrap = await fixture.StartAsync();
        // Each assert comes straight after a setting is assigned, so the message must follow the
        // setting without a restart.
        Assert.Equal(Strings.ErrorEmptyOscAddress, bootstrap.SettingsController.OscErrorMessage);

        settings.OscIpAddress = "not-an-address";
        Assert.Equal(Strings.ErrorInvalidOscAddress, bootstrap.SettingsController.OscErrorMessage);

        // While busy holds the port, OSC cannot bind it.
        using (var busy = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
        {
            settings.OscPort = ((IPEndPoint)busy.Client.LocalEndPoint!).Port;
            settings.OscIpAddress = "127.0.0.1";
            Assert.Equal(Strings.ErrorPortIsAlreadyInUse, bootstrap.SettingsController.OscErrorMessage);
        }

        var port = FreeUdpPort();
        settings.OscPort = port;
        // With a free port the error clears, and the MasterDimmer message that follows proves OSC
        // listens again: 0.3 becomes dimming 30.
        Assert.Null(bootstrap.SettingsController.OscErrorMessage);
        await SendOscAsync(port, "/LMSPlayer/MasterDimmer", 0.3f);
        await TrayFixture.WaitForAsync(() => bootstrap.ShowPlayerController.Status.DimmingLevel == 30);
    }

    [Fact]
    public async Task RestApiVolume_SetsAndReads_AndRejectsOutOfRange()
    {
        await using var fixture = new TrayFixture();
        var port = FreeTcpPort();
        fixture.Settings.Settings.RestApiEnabled = true;
        fixture.Settings.Settings.RestApiPort = port;
        await fixture.StartAsync();
        using var http = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}/iplayercontroller/") };

        HttpResponseMessage? put = null;
        // Retried until the REST server answers, as in the Live mode test.
        await TrayFixture.WaitForAsync(() =>
        {
            try
            {
                put = http.PutAsync("volume?volumeValue=40", null).Result;
                return true;
            }
            catch (AggregateException)
            {
                return false;
            }
        });
        Assert.Equal(HttpStatusCode.OK, put!.StatusCode);
        using var volume = JsonDocument.Parse(await http.GetStringAsync("volume"));
        Assert.Equal(40, volume.RootElement.GetProperty("volumeLevel").GetInt32());
        // 140 is outside the accepted range and is answered with 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await http.PutAsync("volume?volumeValue=140", null)).StatusCode);
    }

    /// <summary>The relay stand-in on a free loopback port, and online.json pointing the tray at it.</summary>
    private static async Task<(WebApplication Relay, string Url)> StartRelayAsync(TrayFixture fixture)
    {
        // Port 0 lets the relay choose a free port; Urls then gives the address it bound.
        var relay = RelayHost.Build(0);
        await relay.StartAsync();
        var url = relay.Urls.Single() + "/relay";
        await File.WriteAllTextAsync(fixture.PathOf("online.json"), JsonSerializer.Serialize(new { CloudUrl = url }));
        return (relay, url);
    }

    [Fact]
    public async Task CloudRelay_PairedPhoneCommands_AreAnsweredByTheTray()
    {
        await using var fixture = new TrayFixture();
        var (relay, url) = await StartRelayAsync(fixture);
        await using var _ = relay;
        // The holder and key set here are the ones the phone later passes to Connect.
        LORActivation.Instance.SetForTest(true, "Holder", "KEY-1");
        var bootstrap = await fixture.StartAsync();
        var cloud = bootstrap.MobileCloudController;

        await cloud.ToggleCloudConnectionEnabledAsync();
        // ConnectedAlone means the tray reached the relay with no phone paired yet.
        await TrayFixture.WaitForAsync(() => cloud.CloudStatus == CloudStatus.ConnectedAlone);

        // An unbounded channel keeps the ConnectResponse calls in order; Ask reads the next one as
        // its reply.
        var replies = Channel.CreateUnbounded<(string Type, string Message)>();
        await using var phone = new HubConnectionBuilder().WithUrl(url).Build();
        phone.On<string, string, string>("ConnectResponse", (type, _, message) => replies.Writer.TryWrite((type, message)));
        await phone.StartAsync();
        Assert.True(await phone.InvokeAsync<bool>("Connect", "Holder", "KEY-1", "1"));
        // One ten-second token bounds every read for the rest of the test.
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(10));
        Assert.Equal("Paired", (await replies.Reader.ReadAsync(timeout.Token)).Type);
        await TrayFixture.WaitForAsync(() => cloud.CloudStatus == CloudStatus.Paired);

        async Task<JsonElement> Ask(string type, string command, object? arguments = null)
        {
            // When no arguments are given, the request asks for no change notifications.
            var request = JsonSerializer.Serialize(new { Type = type, Command = command, Request = arguments ?? new { ListenForChanges = false } });
            Assert.True(await phone.InvokeAsync<bool>("Command", request));
            var reply = await replies.Reader.ReadAsync(timeout.Token);
            Assert.Equal("Response", reply.Type);
            return JsonDocument.Parse(reply.Message).RootElement;
        }

        // The phone drives the player: the volume it sets is the player's and the next status shows it.
        Assert.NotEqual(37, bootstrap.ShowPlayerController.Volume);
        // The volume was checked to differ from 37 first, so a match afterwards shows the phone's
        // command took effect.
        Assert.Equal("SetVolume", (await Ask("ShowPlayer", "SetVolume", new { Volume = 37 })).GetProperty("Command").GetString());
        var status = await Ask("ShowPlayer", "UpdatePlayerStatus");
        Assert.Equal("PlayerStatus", status.GetProperty("Category").GetString());
        Assert.Equal((37, 37), (bootstrap.ShowPlayerController.Volume, status.GetProperty("Response").GetProperty("Data").GetProperty("VolumeLevel").GetInt32()));
        Assert.Equal("GetCommandList", (await Ask("ShowTestConsole", "ShowTestConsole")).GetProperty("Category").GetString());
        Assert.Equal("PreviewList", (await Ask("TestConsole", "GetPreviews")).GetProperty("Category").GetString());
        Assert.Equal("NetworkStatus", (await Ask("Networks", "UpdateNetworkStatus")).GetProperty("Category").GetString());
    }

    /// <summary>A relay whose first Pair call fails after the connection has started.</summary>
    public sealed class FailFirstPairHub : Hub
    {
        /// <summary>
        /// Static, because SignalR creates a new hub instance for each call; Interlocked keeps the
        /// count right if calls overlap.
        /// </summary>
        private static int calls;

        public async Task Pair(string holder, string key, string displayNumber, string extra)
        {
            // Only the first call throws; every later one answers Connected.
            if (Interlocked.Increment(ref calls) == 1)
                throw new HubException("busy");
            await Clients.Caller.SendAsync("ConnectResponse", "ConnectResult", Context.ConnectionId, "Connected");
        }
    }

    [Fact]
    public async Task CloudRelay_FailedPair_IsRetriedOnTheStartedConnection()
    {
        await using var fixture = new TrayFixture();
        var builder = WebApplication.CreateBuilder();
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        builder.Services.AddSignalR();
        await using var relay = builder.Build();
        relay.MapHub<FailFirstPairHub>("/relay");
        await relay.StartAsync();
        await File.WriteAllTextAsync(fixture.PathOf("online.json"), JsonSerializer.Serialize(new { CloudUrl = relay.Urls.Single() + "/relay" }));
        LORActivation.Instance.SetForTest(true, "Holder", "KEY-1");
        var cloud = (await fixture.StartAsync()).MobileCloudController;

        await cloud.ToggleCloudConnectionEnabledAsync();
        // ConnectedAlone is reached only after the tray repeats Pair on the same connection; the
        // 10000 ms wait leaves room for that retry.
        await TrayFixture.WaitForAsync(() => cloud.CloudStatus == CloudStatus.ConnectedAlone, 10000);
    }

    [Fact]
    public async Task CloudRelay_InDemoMode_RefusesTheConnection()
    {
        await using var fixture = new TrayFixture();
        var (relay, _) = await StartRelayAsync(fixture);
        await using var _relay = relay;
        // No activation is set here, and mobile access is allowed, so any refusal comes from the
        // activation state.
        fixture.Settings.Settings.AllowMobileAccess = true;
        var bootstrap = await fixture.StartAsync();
        var cloud = bootstrap.MobileCloudController;

        await cloud.ConnectToCloudAsync();
        await cloud.ToggleCloudConnectionEnabledAsync();

        // Neither connect call succeeds, the setting stays on, and the relay has no tray
        // registered.
        Assert.Equal(CloudStatus.Disconnected, cloud.CloudStatus);
        Assert.True(fixture.Settings.Settings.AllowMobileAccess);
        Assert.Empty(relay.Services.GetRequiredService<RelayState>().Trays);
    }
}

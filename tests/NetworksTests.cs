/*
 * Tests the network editor through NetworksController: networks saved, edited and removed, then
 * read back from registry.json after a restart. It also covers the status poll, the comm listener
 * on its UDP port and the setup scan of a subnet. Saves run on the UI dispatcher, as in the
 * editor. The activation state set through LORActivation decides which stored networks are listed.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using ZenriVel.DotNetShared;
using ZenriVel.DotNetShared.Activation;
using ZenriVel.Tray.ControllerSetup;
using ZenriVel.Tray.Networks;
using ZenriVel.UI.Threading;

namespace ZenriVel.Tray.Tests;

public class NetworksTests : IDisposable
{
    /// <summary>Leaves the network table empty, as read from the removed test folder.</summary>
    public void Dispose() => NetworkPreferences.Instance.ReadRegistry();

    /// <summary>Runs on the UI dispatcher, as the network editor does.</summary>
    private static Task OnUi(Action action) => UIDispatcher.QueueActionAsync(action);

    private static async Task<NetworksController> RestartAsync(TrayFixture fixture)
    {
        // The old bootstrap is disposed before a new one starts on the same fixture, so the
        // returned controller sees only what was saved.
        await fixture.Bootstrap!.DisposeAsync();
        return (await fixture.StartAsync()).NetworksController;
    }

    [Fact]
    public async Task SavedNetworks_AreListed_Edited_Removed_AndReadBackAfterRestart()
    {
        await using var fixture = new TrayFixture();
        // The activated state lets every network type be listed; the demo state at the end narrows
        // the list.
        LORActivation.Instance.SetForTest(true);
        var networks = (await fixture.StartAsync()).NetworksController;

        var lor = networks.CreateDefaultLORSerialNetwork();
        lor.Name = "Yard";
        lor.PortNumber = 3;
        // Aux is built directly as network 1, while lor comes from CreateDefaultLORSerialNetwork
        // and is expected to be network 0.
        var aux = new LORSerialNetwork { NetworkNumber = 1, Name = "Aux", PortNumber = 5, Speed = LORNetworkSpeed.Speed500000 };
        var matrix = networks.CreateDefaultE131Network();
        matrix.Name = "Matrix";
        matrix.EndDmxUniverse = 3;
        var single = networks.CreateDefaultE131Network();
        // A range of one universe: start and end are both 5.
        single.StartDmxUniverse = single.EndDmxUniverse = 5;
        await OnUi(() =>
        {
            networks.SaveNetwork(lor);
            networks.SaveNetwork(aux);
            networks.SaveNetwork(matrix);
            networks.SaveNetwork(single);
        });

        networks = await RestartAsync(fixture);
        var listed = networks.GetNetworks();
        Assert.Equal(4, listed.Count);
        var yard = Assert.Single(listed.OfType<LORSerialNetwork>(), n => n.NetworkNumber == 0);
        // Speed57600 was never set on lor, so it is the default that CreateDefaultLORSerialNetwork
        // gives.
        Assert.Equal(("Yard", 3, LORNetworkSpeed.Speed57600), (yard.Name, yard.PortNumber, yard.Speed));
        var ranges = listed.OfType<E131Network>().OrderBy(n => n.StartDmxUniverse).ToList();
        // Matrix keeps the default start universe 1, and single keeps the default empty name.
        Assert.Equal(new[] { (1, 3, "Matrix"), (5, 5, "") }, ranges.Select(n => (n.StartDmxUniverse, n.EndDmxUniverse, n.Name)));
        // Address and port were never set, so they are the defaults from CreateDefaultE131Network.
        Assert.Equal(("127.0.0.1", 5568), (ranges[0].IPAddress, ranges[0].Port));

        // Edits are made on deep clones, and the listed objects stay as they were. Saving this
        // clone replaces Matrix: after restart a single DMX network remains, covering 2 to 3 and
        // named Tree.
        var tree = (E131Network)ranges[0].DeepClone();
        tree.Name = "Tree";
        tree.StartDmxUniverse = 2;
        // Front replaces Aux and keeps number 1 and port 5.
        var front = (LORSerialNetwork)listed.OfType<LORSerialNetwork>().Single(n => n.NetworkNumber == 1).DeepClone();
        front.Name = "Front";
        await OnUi(() =>
        {
            networks.SaveNetwork(tree);
            networks.SaveNetwork(front);
            networks.RemoveNetworks(yard);
            networks.RemoveNetworks(ranges[1]);
        });

        networks = await RestartAsync(fixture);
        listed = networks.GetNetworks();
        Assert.Equal(2, listed.Count);
        var lorAfter = Assert.IsType<LORSerialNetwork>(listed.Single(n => n is LORSerialNetwork));
        Assert.Equal((1, "Front", 5), (lorAfter.NetworkNumber, lorAfter.Name, lorAfter.PortNumber));
        var e131After = Assert.IsType<E131Network>(listed.Single(n => n is E131Network));
        Assert.Equal((2, 3, "Tree"), (e131After.StartDmxUniverse, e131After.EndDmxUniverse, e131After.Name));
        // Universe 1 is no longer covered once the start moved to 2, so no DMX info exists for it.
        Assert.Null(NetworkPreferences.Instance.GetDmxNetworkInfo(1));
        Assert.Contains("\"Tree\"", File.ReadAllText(fixture.PathOf("registry.json")));

        // The demo state lists only LOR network 0 and no DMX; the stored networks stay.
        LORActivation.Instance.SetForTest(false);
        networks = await RestartAsync(fixture);
        Assert.Empty(networks.GetNetworks());
        // Network 1 is hidden from the list in the demo state but is still defined in the stored
        // preferences.
        Assert.True(NetworkPreferences.Instance.GetLorNetworkInfo(1)!.IsDefined);
    }

    [Fact]
    public async Task StatusPoll_MarksConfiguredNetworkReady_AndOneWithoutPortError()
    {
        await using var fixture = new TrayFixture();
        LORActivation.Instance.SetForTest(true);
        var networks = (await fixture.StartAsync()).NetworksController;
        // Ready has a port, while noPort has none; the poll is expected to mark the first Ready
        // and the second Error.
        var ready = new LORSerialNetwork { NetworkNumber = 0, PortNumber = 2, Speed = LORNetworkSpeed.Speed115200 };
        var noPort = new LORSerialNetwork { NetworkNumber = 1, Speed = LORNetworkSpeed.Speed115200 };
        var raised = new List<NetworkStatusChangedEventArgs>();
        networks.NetworkStatusChanged += (_, e) => raised.Add(e);
        var overallChanged = false;
        networks.OverallStatusChanged += (_, _) => overallChanged = true;
        await OnUi(() =>
        {
            networks.SaveNetwork(ready);
            networks.SaveNetwork(noPort);
        });

        // Waits up to 8000 ms for the poll to move both networks out of Pending.
        await TrayFixture.WaitForAsync(() => noPort.Status.CommunicationStatus != CommunicationStatus.Pending &&
                                             ready.Status.CommunicationStatus != CommunicationStatus.Pending, 8000);
        Assert.Equal(CommunicationStatus.Ready, ready.Status.CommunicationStatus);
        Assert.Equal(CommunicationStatus.Error, noPort.Status.CommunicationStatus);
        // One network in Error makes the overall status Error.
        Assert.Equal(CommunicationStatus.Error, networks.OverallStatus);
        Assert.True(overallChanged);
        // Queued dispatcher work is run first, so the raised events have been recorded before the
        // list is checked.
        await TrayFixture.FlushDispatcherAsync();
        Assert.Contains(raised, e => e.ChangedNetworks.Contains(ready));
    }

    [Fact]
    public async Task CommListener_BusyPortGivesMessage_RestartsOnSave_AndLogsWhatArrives()
    {
        await using var fixture = new TrayFixture();
        // Holds a UDP port so the comm listener cannot bind it at start.
        using var busy = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        var port = ((IPEndPoint)busy.Client.LocalEndPoint!).Port;
        // The port is written to the preferences before StartAsync, so startup uses it.
        NetworkPreferences.Instance.ReadRegistry();
        NetworkPreferences.Instance.CommListenerPort = port;
        NetworkPreferences.Instance.SaveToRegistry();
        var bootstrap = await fixture.StartAsync();
        var networks = bootstrap.NetworksController;
        // The settings message names the port that is in use.
        Assert.Contains(port.ToString(), bootstrap.SettingsController.CommListenerPortMessage);

        busy.Close();
        await OnUi(() => networks.SaveNetwork(networks.CreateDefaultLORSerialNetwork()));
        // With the port free, saving any network restarts the listener, and the message clears.
        Assert.Null(bootstrap.SettingsController.CommListenerPortMessage);

        using var sender = new UdpClient();
        // The two bytes sent appear in the log as hex, ABCD.
        await sender.SendAsync(new byte[] { 0xAB, 0xCD }, new IPEndPoint(IPAddress.Loopback, port));
        await TrayFixture.WaitForAsync(() => networks.LogItems.Any(i => i.Message.Contains("ABCD")));
        Assert.Contains("ABCD", networks.GetFormattedLogText());

        networks.ClearLog();
        // The result of ClearLog is checked only after pending dispatcher work has run.
        await TrayFixture.FlushDispatcherAsync();
        Assert.Empty(networks.LogItems);
    }

    [Fact]
    public async Task Scan_OfLoopbackSubnet_FindsLocalWebServerTitle()
    {
        await using var fixture = new TrayFixture();
        var setup = (await fixture.StartAsync()).SetupController;
        var server = new TcpListener(IPAddress.Parse("127.0.0.2"), 80);
        server.Start();
        var serve = ServeOnceAsync(server);
        try
        {
            // Exactly one interface is listed; selecting it makes it the SelectedNetwork, and the
            // scan covers its subnet.
            var iface = Assert.Single(setup.NetworkInterfaces);
            iface.IsSelected = true;
            Assert.Same(iface, setup.SelectedNetwork);

            var result = new NetworkScanResult();
            await setup.ScanNetworkAsync(2000, result);

            var found = Assert.Single(result.Items);
            // The page title comes back with the &amp; entity decoded to &.
            Assert.Equal(("127.0.0.2", "Pixel & Co controller"), (found.IPAddress.ToString(), found.Title));
            // ErrorMessage is expected to be empty, not null.
            Assert.Empty(result.ErrorMessage);
        }
        finally
        {
            // Stopping the listener ends any pending accept. ServeOnceAsync catches that
            // exception, so awaiting it does not fail the test.
            server.Stop();
            await serve;
        }
    }

    /// <summary>Answers one HTTP request with a page that has a title.</summary>
    private static async Task ServeOnceAsync(TcpListener server)
    {
        try
        {
            // Gives up after ten seconds if no request arrives.
            using var client = await server.AcceptTcpClientAsync().WaitAsync(TimeSpan.FromSeconds(10));
            var stream = client.GetStream();
            // The request is read once, only to take it off the stream; its content is not
            // checked.
            await stream.ReadAsync(new byte[4096]);
            var body = "<html><head><title>Pixel &amp; Co controller</title></head></html>";
            // Content-Length uses the character count, which equals the byte count because the
            // body is ASCII.
            var reply = $"HTTP/1.1 200 OK\r\nContent-Type: text/html\r\nContent-Length: {body.Length}\r\nConnection: close\r\n\r\n{body}";
            await stream.WriteAsync(Encoding.ASCII.GetBytes(reply));
        }
        catch (Exception e) when (e is SocketException or ObjectDisposedException or TimeoutException)
        {
        }
    }
}

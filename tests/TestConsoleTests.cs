/*
 * Exercises the test console controller: previews listed from the Previews folder and tracked as
 * it changes, prop and test selection, the intensities the tests write to the shared Outputs,
 * remote commands answered with status and data, direct channel writes, and the network list.
 * StartAsync writes two preview files and sets the default preview before the bootstrap starts.
 * Levels reads consecutive circuits of a Pro unit on network 0 back from Outputs. Outputs,
 * NetworkPreferences and LORActivation are shared singletons, so tests stop running tests and
 * clear preferences in finally blocks, and the fixture turns lights and activation off on dispose.
 */
using System.Net;
using System.Text.Json;
using ZenriVel.DotNetShared;
using ZenriVel.DotNetShared.Activation;
using ZenriVel.DotNetShared.NameIdCollection;
using ZenriVel.PlayerLib.Comm;
using ZenriVel.Tray.Networks;
using ZenriVel.Tray.TestConsole;
using ZenriVel.UI.Threading;

namespace ZenriVel.Tray.Tests;

public class TestConsoleTests
{
    // On unit 1: an RGB arch of two nodes (circuits 1-6) and an RGBW star (10-13); on unit 2: a
    // single-colour tree and a two-colour bush.
    private const string Yard = """
        <preview id="yard" name="Yard">
          <prop id="arch" name="Arch" stringType="RGB" deviceType="Pro" network="0" unit="1" startCircuit="1" nodes="2"/>
          <prop id="star" name="Star" stringType="RGBW" deviceType="Pro" network="0" unit="1" startCircuit="10" nodes="1"/>
          <prop id="tree" name="Tree" stringType="Traditional" deviceType="Pro" network="0" unit="2" startCircuit="1"/>
          <prop id="bush" name="Bush" stringType="Traditional" deviceType="Pro" network="0" unit="2" startCircuit="5"
                traditionalType="Full" colors="Red,White"/>
        </preview>
        """;

    /// <summary>
    /// The default preview id is set in the settings before the bootstrap starts, so "yard" is
    /// preselected on start.
    /// </summary>
    private static async Task<TestConsoleController> StartAsync(TrayFixture fixture)
    {
        Directory.CreateDirectory(fixture.PathOf("Previews"));
        File.WriteAllText(fixture.PathOf("Previews", "yard.xml"), Yard);
        File.WriteAllText(fixture.PathOf("Previews", "attic.xml"), """<preview id="attic" name="Attic"/>""");
        fixture.Settings.Settings.TestConsolePreviewId = "yard";
        return (await fixture.StartAsync()).TestConsoleController;
    }

    /// <summary>
    /// Reads the levels of count circuits starting at from. For example, Levels(1, 1, 6) covers the
    /// arch's two RGB nodes, circuits 1 to 6 on unit 1.
    /// </summary>
    private static byte[] Levels(int unit, int from, int count) => Enumerable.Range(from, count)
        .Select(c => Outputs.Instance.GetIntensity(new ChannelStruct(LORDeviceType.Pro, 0, (byte)unit, c))).ToArray();

    private static string[] TestNames(TestConsoleController console) => console.TestList.Select(t => t.Name).ToArray();

    /// <summary>Selects a test as the remote RunTest does: the others are unselected first.</summary>
    private static void Select(TestConsoleController console, string name)
    {
        foreach (var test in console.TestList)
            test.IsSelected = false;
        console.TestList.First(t => t.Name == name).IsSelected = true;
    }

    /// <summary>
    /// Parses a request body into the element that RunCommand takes.
    /// </summary>
    private static JsonElement Json(string json) => JsonDocument.Parse(json).RootElement;

    /// <summary>
    /// Runs the read on the UI dispatcher and waits for it, for values the console changes there,
    /// such as the preview list after a folder change.
    /// </summary>
    private static async Task<T> OnUiAsync<T>(Func<T> read)
    {
        T value = default!;
        await UIDispatcher.QueueActionAsync(() => value = read());
        return value;
    }

    [Fact]
    public async Task Start_ListsThePreviewsPreselectsTheDefaultAndFollowsTheFolder()
    {
        await using var fixture = new TrayFixture();
        var console = await StartAsync(fixture);

        // Previews are listed by name, so Attic comes before the default Yard, while props keep
        // their order in the file.
        Assert.Equal(["Attic", "Yard"], console.PreviewList.Select(p => p.Name));
        Assert.Equal("yard", console.SelectedPreview?.Id);
        Assert.Equal(["Arch", "Star", "Tree", "Bush"], console.PropList.Select(p => p.Name));

        File.WriteAllText(fixture.PathOf("Previews", "porch.xml"), """<preview id="porch" name="Porch"/>""");
        // The folder change arrives asynchronously, so the list is polled for up to 5 s.
        var until = DateTime.UtcNow.AddSeconds(5);
        while (!await OnUiAsync(() => console.PreviewList.Any(p => p.Name == "Porch")))
        {
            Assert.True(DateTime.UtcNow < until, "The new preview file was not picked up.");
            await Task.Delay(20);
        }

        // Picking up a new preview file must not change the selected preview.
        Assert.Equal("yard", await OnUiAsync(() => console.SelectedPreview?.Id));
    }

    [Fact]
    public async Task RgbProp_RedLightsItsRedChannels_OffClearsThemForGood()
    {
        await using var fixture = new TrayFixture();
        var console = await StartAsync(fixture);

        console.SelectedProp = console.PropList.First(p => p.Id == "arch");
        Assert.Equal(["All On", "Red", "Green", "Blue", "Color Cycle", "All Off"], TestNames(console));
        Assert.True(console.TestList[0].IsSelected);

        // The first test (All On) is the current one; a new intensity runs it again.
        console.TestIntensity = 80;
        // Six circuits make up two nodes of three colours, and All On sets each one to the new
        // intensity.
        Assert.Equal([80, 80, 80, 80, 80, 80], Levels(1, 1, 6));

        Select(console, "Red");
        // Red lights circuits 1 and 4, the first channel of each node.
        Assert.Equal([80, 0, 0, 80, 0, 0], Levels(1, 1, 6));

        Select(console, "All Off");
        Assert.Equal([0, 0, 0, 0, 0, 0], Levels(1, 1, 6));
        // After All Off, a new intensity must not light anything again.
        console.TestIntensity = 50;
        Assert.Equal([0, 0, 0, 0, 0, 0], Levels(1, 1, 6));

        // The previous test carries over to the next prop chosen.
        Select(console, "Red");
        // Red at 50 carries over to the star and lights circuit 10, the first of its four, while
        // the arch is cleared.
        console.SelectedProp = console.PropList.First(p => p.Id == "star");
        Assert.Equal([50, 0, 0, 0], Levels(1, 10, 4));
        Assert.Equal([0, 0, 0, 0, 0, 0], Levels(1, 1, 6));

        // Once testing stops, intensity changes no longer reach the outputs.
        console.StopTesting();
        console.TestIntensity = 70;
        Assert.Equal([0, 0, 0, 0], Levels(1, 10, 4));
    }

    [Fact]
    public async Task TestLists_FollowTheStringType_WhiteAndTheChaseRunOnRgbw()
    {
        await using var fixture = new TrayFixture();
        var console = await StartAsync(fixture);
        console.TestIntensity = 100;

        // A traditional prop gets only On and Off, and choosing it runs On at once, so circuit 1
        // on unit 2 is at 100.
        console.SelectedProp = console.PropList.First(p => p.Id == "tree");
        Assert.Equal(["On", "Off"], TestNames(console));
        Assert.Equal(100, Levels(2, 1, 1)[0]);

        // The bush's colours Red,White on circuits 5 and 6 give one test per colour, and White
        // lights only circuit 6.
        console.SelectedProp = console.PropList.First(p => p.Id == "bush");
        Assert.Equal(["All On", "Red", "White", "Color Cycle", "All Off"], TestNames(console));
        Select(console, "White");
        Assert.Equal([0, 100], Levels(2, 5, 2));

        console.SelectedProp = console.PropList.First(p => p.Id == "star");
        // RGBW adds a White test that lights only the fourth circuit, 13.
        Assert.Equal(["All On (White)", "Red", "Green", "Blue", "White", "Color Cycle", "All Off"], TestNames(console));
        Select(console, "White");
        Assert.Equal([0, 0, 0, 100], Levels(1, 10, 4));

        try
        {
            // Color Cycle starts on the first channel and must reach the second within 3 s;
            // stopping in finally keeps the cycle from outliving the test.
            Select(console, "Color Cycle");
            Assert.Equal([100, 0, 0, 0], Levels(1, 10, 4));
            await TrayFixture.WaitForAsync(() => Levels(1, 10, 4).SequenceEqual(new byte[] { 0, 100, 0, 0 }), 3000);
        }
        finally
        {
            console.StopTesting();
        }
    }

    [Fact]
    public async Task RemoteCommands_AnswerWithDataAndAct()
    {
        await using var fixture = new TrayFixture();
        var console = await StartAsync(fixture);

        var previews = console.RunCommand(Constants.TestConsoleCommandGetPreviews, Json("{}"))!.Response.Data;
        Assert.Equal(["Attic", "Yard"], ((IEnumerable<IdName>)previews[Constants.TestConsoleDataPreviews]).Select(p => p.Name));
        Assert.Equal("yard", previews[Constants.TestConsoleDataCurrentPreview]);

        // Without an Id the props request is answered with BadRequest.
        var missing = console.RunCommand(Constants.TestConsoleCommandGetAllPreviewProps, Json("{}"))!.Response;
        Assert.Equal(HttpStatusCode.BadRequest, missing.Code);
        var props = console.RunCommand(Constants.TestConsoleCommandGetAllPreviewProps, Json("""{"Id":"yard"}"""))!.Response.Data;
        // The data is keyed by string type in this order.
        Assert.Equal(["Traditional", "RGB", "RGBW"], props.Keys);

        var info = console.RunCommand(Constants.TestConsoleCommandGetPropInfo, Json("""{"Id":"arch"}"""))!.Response;
        Assert.Equal(HttpStatusCode.OK, info.Code);
        // The arch's two RGB nodes give 6 circuits.
        Assert.Equal(6, info.Data[Constants.TestConsoleDataPropCircuitCount]);
        // Both an unknown Id and a missing Id give BadRequest with empty data.
        foreach (var request in new[] { """{"Id":"nope"}""", "{}" })
        {
            var unknown = console.RunCommand(Constants.TestConsoleCommandGetPropInfo, Json(request))!.Response;
            Assert.Equal(HttpStatusCode.BadRequest, unknown.Code);
            Assert.Empty(unknown.Data);
        }

        // Asking for prop info also makes the arch the current prop, which the RunTest below acts
        // on.
        console.RunCommand(Constants.TestConsoleCommandGetPropInfo, Json("""{"Id":"arch"}"""));
        // RunTest and SetIntensity return no response. With ColorIndex 1 at intensity 60 they
        // light circuits 2 and 5, the second channel of each node.
        Assert.Null(console.RunCommand(Constants.TestConsoleCommandRunTest, Json("""{"ColorIndex":1}""")));
        Assert.Null(console.RunCommand(Constants.TestConsoleCommandSetIntensity, Json("""{"Intensity":60}""")));
        Assert.Equal([0, 60, 0, 0, 60, 0], Levels(1, 1, 6));

        // ClearProp empties the selection and the test list, and an unknown command returns null.
        console.RunCommand(Constants.TestConsoleCommandClearProp, Json("{}"));
        Assert.Null(console.SelectedProp);
        Assert.Empty(console.TestList);
        Assert.Null(console.RunCommand("Explode", Json("{}")));
    }

    [Fact]
    public async Task DirectChannels_AndTheNetworkListFollowingThePreferences()
    {
        await using var fixture = new TrayFixture();
        var console = await StartAsync(fixture);
        var dmx7 = new ChannelStruct(LORDeviceType.Generic_DMX, 3, 0, 7);

        // Direct writes address the channel without a prop, here DMX universe 3, circuit 7.
        console.SetIntensity(LORDeviceType.Generic_DMX, 3, 0, 7, 200, ChannelEffectEnum.Intensity);
        Assert.Equal(200, Outputs.Instance.GetIntensity(dmx7));
        console.ChannelOff(LORDeviceType.Generic_DMX, 3, 0, 7);
        Assert.Equal(0, Outputs.Instance.GetIntensity(dmx7));

        var preferences = NetworkPreferences.Instance;
        try
        {
            // One LOR network 0 and one E1.31 DMX universe 1 are configured; the console's list
            // changes on the UI dispatcher after a save, hence the flushes.
            preferences.UpdateLorNetworkInfo(0, new NetworkPrefLOR("", 3, LORNetworkSpeed.Speed500000, false, "Regular"));
            preferences.UpdateDmxNetworkInfo(new NetworkPrefDMX(1, DmxTransport.E131, "", DmxAdapterProtocol.Raw,
                IPAddressType.Unicast, "127.0.0.1", 5568, false, ""), 1);
            preferences.SaveToRegistry();
            await TrayFixture.FlushDispatcherAsync();
            Assert.Equal([(LORDeviceType.Pro, 0)], console.NetworkList.Select(n => (n.DeviceType, n.NetworkNumber)));

            // Only the Pro network is listed until activation is set, after which the DMX universe
            // joins it.
            LORActivation.Instance.SetForTest(true);
            preferences.SaveToRegistry();
            await TrayFixture.FlushDispatcherAsync();
            Assert.Equal([(LORDeviceType.Pro, 0), (LORDeviceType.Generic_DMX, 1)],
                console.NetworkList.Select(n => (n.DeviceType, n.NetworkNumber)));
        }
        finally
        {
            // The preferences are cleared so later tests start without these networks; the fixture
            // resets the activation on dispose.
            preferences.ClearLorNetworkInfo(0, 0);
            preferences.ClearDmxNetworkInfo(1, 1);
        }
    }
}

/*
 * Tests for the SD card page's controller. Each test builds a fresh TrayFixture, then drives the
 * controller the way the page would: pick a drive and a show slot, set options, then write.
 * Settings name a plain folder that stands in for the removable card, so a write and its read-back
 * can be checked against real files. The tests also check errors that land in the result object,
 * and which options are allowed for each director generation.
 */
using ZenriVel.DotNetShared;
using ZenriVel.Tray.SDCards;
using ZenriVel.UI.Properties;

namespace ZenriVel.Tray.Tests;

public class SDCardsTests
{
    /// <summary>A fixture whose settings name a folder standing in for the card drive.</summary>
    private static string UseCardFolder(TrayFixture fixture)
    {
        // FullName is returned because the first test compares it with SelectedDrivePath.
        var card = Directory.CreateDirectory(fixture.PathOf("card")).FullName;
        // This is the folder the test expects UpdateRemovableDrives(string.Empty) to select when
        // no removable drive is present.
        fixture.Settings.Settings.SDCardFolder = card;
        return card;
    }

    private static string WriteSequence(TrayFixture fixture, string name)
    {
        var path = fixture.PathOf("Sequences", name);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        // 4500 centiseconds is 45 seconds. The preview name Yard matches the preview written in
        // the first test, which is how sequences get tied to its props' networks.
        File.WriteAllText(path, "<sequence saveFileVersion=\"14\" totalCentiseconds=\"4500\" preview=\"Yard\"/>");
        return path;
    }

    [Fact]
    public async Task WrittenCard_ReadsBackWithTheSameOptions()
    {
        await using var fixture = new TrayFixture();
        var card = UseCardFolder(fixture);
        var a = WriteSequence(fixture, "a.lms");
        var b = WriteSequence(fixture, "b.lms");
        // The filler is written like any other sequence, so its path can be set as the
        // between-shows filler and then read back.
        var filler = WriteSequence(fixture, "filler.lms");
        Directory.CreateDirectory(fixture.PathOf("Previews"));
        // Arch sits on network 0 and Flood on network 3. These values feed the port assignments
        // asserted below.
        File.WriteAllText(fixture.PathOf("Previews", "yard.xml"), """
            <preview id="p1" name="Yard">
              <prop id="arch" name="Arch" stringType="RGB" deviceType="Pro" network="0" unit="1" startCircuit="1" nodes="2"/>
              <prop id="flood" name="Flood" stringType="RGB" deviceType="Generic_DMX" network="3" unit="1" startCircuit="1" nodes="1"/>
            </preview>
            """);
        var sd = (await fixture.StartAsync()).SDCardsController;

        // Refreshes the drive list. The test then expects the card folder to be the selected drive
        // and CardShows to list its show slots.
        sd.UpdateRemovableDrives(string.Empty);
        Assert.Equal(card, sd.SelectedDrivePath);
        // The second slot has no file yet, so the show is expected to be new.
        await sd.SetSelectedShowAsync(sd.CardShows[1]);
        Assert.True(sd.IsNewShow);
        sd.DirectorGen = DirectorGen.G3;
        sd.PlayType = SDPlayType.SDShowSchedule;
        sd.ScheduleType = SDScheduleType.SDEvery30;
        sd.BetweenShows = SDBetweenShows.SDBetweenFiller;
        sd.Interruptible = true;
        sd.StartSequencePath = a;
        sd.FillerSequencePath = filler;
        sd.Playlist.Sequences.Add(new Shows.Sequence(a));
        sd.Playlist.Sequences.Add(new Shows.Sequence(b));
        // Only Monday to Friday are set, so the read-back can tell selected days from the rest.
        foreach (var day in sd.Schedule.Where(d => d.DayOfWeek is >= DayOfWeek.Monday and <= DayOfWeek.Friday))
        {
            day.IsSelected = true;
            day.StartTime = new TimeSpan(18, 30, 0);
            day.EndTime = TimeSpan.FromHours(23);
        }

        // The sequences' preview puts them on LOR network 0 and DMX universe 3; an undefined LOR
        // network gets the first speed of the list the bootstrap builds after the controller.
        await TrayFixture.FlushDispatcherAsync();
        // The second director gets 2 ports. The first director has 4, so the test expects 6
        // assignments in all: 4 + 2.
        sd.AddDirector(2);
        // Assignments come from the networks that the playlist's sequences use through their
        // preview.
        sd.UpdatePortAssignments(new Progress<int>(), CancellationToken.None);
        Assert.Equal(6, sd.PortAssignments.Count);
        Assert.Equal(new[] { PortProtocol.LOR, PortProtocol.DMX, PortProtocol.None }, sd.PortAssignments.Take(3).Select(p => p.PortProtocol));
        Assert.Equal(LORNetworkSpeed.Speed57600, sd.PortAssignments[0].PortSpeed);
        Assert.Equal(3, sd.PortAssignments[1].SequenceNetwork);

        var result = new LORResult();
        await sd.WriteSingleSD(result, new Progress<int>(), CancellationToken.None);
        Assert.False(result.HasErrors, result.AllErrors);
        // The write must have created the show file in the second slot.
        Assert.True(sd.CardShows[1].Exists);
        // The card id is read from the file itself, so the final rewrite can be compared with it.
        var cardId = (await SDCardShowConfig.ReadFileAsync(sd.CardShows[1].Filepath)).CardId;
        Assert.False(string.IsNullOrEmpty(cardId));

        // Refreshing the drives and visiting slot 0 first makes the read-back come from the file,
        // not from values still held in the controller. The empty playlist shows the switch took
        // effect.
        sd.UpdateRemovableDrives(string.Empty);
        await sd.SetSelectedShowAsync(sd.CardShows[0]);
        Assert.Empty(sd.Playlist.Sequences);
        await sd.SetSelectedShowAsync(sd.CardShows[1]);

        Assert.False(sd.IsNewShow);
        Assert.Equal(DirectorGen.G3, sd.DirectorGen);
        Assert.Equal(SDPlayType.SDShowSchedule, sd.PlayType);
        Assert.Equal(SDScheduleType.SDEvery30, sd.ScheduleType);
        Assert.Equal(SDBetweenShows.SDBetweenFiller, sd.BetweenShows);
        Assert.True(sd.Interruptible);
        Assert.Equal(a, sd.StartSequencePath);
        Assert.Equal(filler, sd.FillerSequencePath);
        Assert.Equal(new[] { a, b }, sd.Playlist.Sequences.Select(s => s.Filepath));
        foreach (var day in sd.Schedule)
        {
            var weekday = day.DayOfWeek is >= DayOfWeek.Monday and <= DayOfWeek.Friday;
            Assert.Equal(weekday, day.IsSelected);
            if (weekday)
                Assert.Equal((new TimeSpan(18, 30, 0), TimeSpan.FromHours(23)), (day.StartTime, day.EndTime));
        }
        Assert.True(sd.MultipleDirectors);
        Assert.Equal(4, sd.FirstDirectorPortCount);
        // The DMX port is read back with an invalid speed, while the LOR port keeps the speed it
        // was given.
        Assert.Equal(new[] { (1, 1, PortProtocol.LOR, 0, LORNetworkSpeed.Speed57600), (1, 2, PortProtocol.DMX, 3, LORNetworkSpeed.Invalid) },
            sd.PortAssignments.Take(2).Select(p => (p.DirectorNumber, p.PortNumber, p.PortProtocol, p.SequenceNetwork, p.PortSpeed)));
        // Director numbers follow port order: four ports for director 1, then two for director 2.
        Assert.Equal(new[] { 1, 1, 1, 1, 2, 2 }, sd.PortAssignments.Select(p => p.DirectorNumber));

        // Rewriting the show keeps the card's id.
        await sd.WriteSingleSD(result, new Progress<int>(), CancellationToken.None);
        // The same result object is reused, so this also checks that the second write adds no
        // errors.
        Assert.False(result.HasErrors, result.AllErrors);
        Assert.Equal(cardId, (await SDCardShowConfig.ReadFileAsync(sd.CardShows[1].Filepath)).CardId);
    }

    [Fact]
    public async Task WriteErrors_GoIntoTheResult()
    {
        // Starts from an empty fixture with no card folder configured.
        await using var fixture = new TrayFixture();
        var sd = (await fixture.StartAsync()).SDCardsController;

        // No removable drive and no card folder: nothing to write to.
        sd.UpdateRemovableDrives(string.Empty);
        var result = new LORResult();
        await sd.WriteSingleSD(result, new Progress<int>(), CancellationToken.None);
        // Having no target counts as an error in the result; it is not thrown.
        Assert.True(result.HasErrors);

        // A show file too short for the header is not read, and is not overwritten unless the
        // show is marked new.
        var card = UseCardFolder(fixture);
        var show = Path.Combine(card, "show1.lms");
        // A 100-byte file of zeros stands in for a show file too short to hold a config header.
        File.WriteAllBytes(show, new byte[100]);
        sd.UpdateRemovableDrives(string.Empty);
        await sd.SetSelectedShowAsync(sd.CardShows[0]);
        // The file exists, so the slot is not treated as new even though it cannot be read.
        Assert.False(sd.IsNewShow);
        result = new LORResult();
        await sd.WriteSingleSD(result, new Progress<int>(), CancellationToken.None);
        Assert.Equal(Resources.SDCardConfigTooShort, result.AllErrors);
        // The unchanged length shows the bad file was left alone.
        Assert.Equal(100, new FileInfo(show).Length);

        sd.IsNewShow = true;
        result = new LORResult();
        await sd.WriteSingleSD(result, new Progress<int>(), CancellationToken.None);
        Assert.False(result.HasErrors, result.AllErrors);
        // Once the slot is marked new, the write replaces the file. A fresh show reads back with
        // the default play type, SDShowAlways.
        Assert.Equal(SDPlayType.SDShowAlways, (await SDCardShowConfig.ReadFileAsync(show)).PlayType);
    }

    [Fact]
    public async Task Generation_LimitsTheOptions()
    {
        await using var fixture = new TrayFixture();
        var sd = (await fixture.StartAsync()).SDCardsController;

        sd.DirectorGen = DirectorGen.G4;
        // G4 is set first so that a trigger play type and round-robin repeat are both allowed
        // before the downgrade.
        sd.PlayType = SDPlayType.SDShowTrigOpen;
        sd.ScheduleType = SDScheduleType.SDRoundrobin;
        Assert.Contains(sd.RepeatOptions, o => o.ScheduleType == SDScheduleType.SDRoundrobin);

        // Moving to G1 must pull each option back into its range. The play type falls to
        // SDShowAlways and the repeat falls to SDContinuous; round-robin leaves the list, no
        // triggers remain, and schedules are off.
        sd.DirectorGen = DirectorGen.G1;
        Assert.Equal(SDPlayType.SDShowAlways, sd.PlayType);
        Assert.Equal(SDScheduleType.SDContinuous, sd.ScheduleType);
        Assert.DoesNotContain(sd.RepeatOptions, o => o.ScheduleType == SDScheduleType.SDRoundrobin);
        Assert.Equal(0, sd.MaxTrigger);
        Assert.False(sd.CanHaveSchedule);
    }
}

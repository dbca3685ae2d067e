/*
 * Tests for the tray's sequence list, its settings and its licence page, all started through
 * TrayFixture. Recent sequences come from a registry key that the fixture reads from
 * registry.json. A test may rewrite that file while the program runs, to act as another program
 * changing the list. The helpers write sequence XML and a small MP3 whose embedded picture must
 * come back as the sequence's thumbnail. Other tests check settings saved through the controller
 * and read back from disk, and the demo state shown when no licence is present.
 */
using System.Text;
using System.Text.Json;
using ZenriVel.DotNetShared;
using ZenriVel.DotNetShared.Activation;
using ZenriVel.Tray.Sequences;

namespace ZenriVel.Tray.Tests;

public class SequencesTests
{
    /// <summary>
    /// The fixture's registry.json is keyed by this full path, with the value names as an inner
    /// dictionary.
    /// </summary>
    private const string RecentKey = @"HKEY_CURRENT_USER\Software\ZenriVel\Sequencer\Preferences\Sequences";

    private static string WriteFile(TrayFixture fixture, string folder, string name, string text)
    {
        var path = fixture.PathOf(folder, name);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, text);
        return path;
    }

    /// <summary>
    /// Durations are in centiseconds: 4500 gives 45 seconds and 9000 gives 90. An empty media name
    /// gives a sequence with no music.
    /// </summary>
    private static string Sequence(int centiseconds, string media = "song.mp3") =>
        $"<sequence saveFileVersion=\"14\" totalCentiseconds=\"{centiseconds}\" musicFilename=\"{media}\" preview=\"Yard\"/>";

    /// <summary>An MP3 file that holds only an ID3v2.4 tag with one APIC frame (UTF-16 description).</summary>
    private static byte[] Mp3WithPicture(byte[] picture)
    {
        // ID3v2 sizes are synchsafe: 7 bits per byte, top bit clear. For example, 300 becomes 0,
        // 0, 2, 44, since 2 × 128 + 44 = 300.
        static byte[] Synchsafe(int n) => new[] { (byte)(n >> 21 & 0x7f), (byte)(n >> 14 & 0x7f), (byte)(n >> 7 & 0x7f), (byte)(n & 0x7f) };
        var body = new List<byte> { 1 };
        body.AddRange(Encoding.ASCII.GetBytes("image/png\0"));
        body.Add(3);
        // The description is UTF-16 with its byte-order mark and ends in a UTF-16 null, as the
        // summary above says.
        body.AddRange(Encoding.Unicode.GetPreamble().Concat(Encoding.Unicode.GetBytes("Cover\0")));
        body.AddRange(picture);
        // The frame is the APIC id, the body size, two zero bytes, then the body.
        var frame = Encoding.ASCII.GetBytes("APIC").Concat(Synchsafe(body.Count)).Concat(new byte[2]).Concat(body).ToArray();
        // The tag size counts the frame plus 64 trailing zero bytes of padding. Audio bytes follow
        // after the tag.
        return Encoding.ASCII.GetBytes("ID3").Concat(new byte[] { 4, 0, 0 }).Concat(Synchsafe(frame.Length + 64))
            .Concat(frame).Concat(new byte[64]).Concat(new byte[] { 0xff, 0xfb, 0x90, 0x00 }).ToArray();
    }

    [Fact]
    public async Task StartedProgram_ListsRecentSequencesOfItsRegistry_WithTheirMeta()
    {
        await using var fixture = new TrayFixture();
        // Bytes 0 to 299 give a picture that can be compared byte for byte with the thumbnail.
        var picture = Enumerable.Range(0, 300).Select(i => (byte)i).ToArray();
        Directory.CreateDirectory(fixture.PathOf("Media"));
        File.WriteAllBytes(fixture.PathOf("Media", "song.mp3"), Mp3WithPicture(picture));
        var song = WriteFile(fixture, "Sequences", "song.lms", Sequence(4500));
        // The XML is cut short, so reading it must fail and report its file name.
        var broken = WriteFile(fixture, "Sequences", "broken.lms", "<sequence totalCentiseconds=");
        var entries = new Dictionary<string, string>
        {
            ["RecentDocument00"] = song,
            ["RecentDocument01"] = fixture.PathOf("Sequences", "gone.lms"),
            ["RecentDocument02"] = broken
        };
        File.WriteAllText(fixture.PathOf("registry.json"), JsonSerializer.Serialize(new Dictionary<string, object> { [RecentKey] = entries }));

        var bootstrap = await fixture.StartAsync();
        await TrayFixture.FlushDispatcherAsync();

        var recent = bootstrap.SequencesController.RecentSequences;
        // The list keeps registry order and skips the missing file, but keeps the unreadable one.
        Assert.Equal(new[] { song, broken }, recent.Select(r => r.FullPath));
        var meta = recent[0].Meta;
        Assert.Equal(TimeSpan.FromSeconds(45), meta.Duration);
        Assert.Equal("Yard", meta.PreviewName);
        Assert.Equal(fixture.PathOf("Media", "song.mp3"), meta.MediaFilepath);
        Assert.True(meta.MediaFileExists);
        Assert.False(meta.IsAnimation);
        Assert.Equal(picture, meta.Thumbnail);
        Assert.True(string.IsNullOrEmpty(meta.ReadErrors));
        Assert.Contains("broken.lms", recent[1].Meta.ReadErrors);

        // The watcher refreshes the same meta object when the file changes.
        File.WriteAllText(song, Sequence(9000, "other.mp3"));
        // Waiting on the duration shows the watcher reread the file into the same meta object. The
        // media flags are checked after the dispatcher is flushed, so their updates have arrived.
        await TrayFixture.WaitForAsync(() => meta.Duration == TimeSpan.FromSeconds(90));
        await TrayFixture.FlushDispatcherAsync();
        Assert.False(meta.MediaFileExists);
        Assert.True(meta.MediaFileMissing);
    }

    [Fact]
    public async Task RecentSequences_WrittenThenReadBackInOrder_RaiseTheEventOncePerChange()
    {
        await using var fixture = new TrayFixture();
        var bootstrap = await fixture.StartAsync();
        // Each sequence has no media, which is why its meta reads as an animation below.
        var files = new[] { "a", "b", "c" }.Select(n => WriteFile(fixture, "Sequences", n + ".lms", Sequence(100, ""))).ToArray();
        var settings = bootstrap.SequencerSettings;
        var events = new List<string[]>();
        settings.RecentSequencesChanged += (_, e) => events.Add(e.RecentSequences.ToArray());

        settings.SetRecentSequences(files);
        // Setting a shorter list, then a reordered one, must each raise exactly one event carrying
        // the full new list.
        settings.SetRecentSequences(new[] { files[2] });
        var reordered = new[] { files[1], files[2], files[0] };
        settings.SetRecentSequences(reordered);

        Assert.Equal(new[] { files, new[] { files[2] }, reordered }, events);
        Assert.Equal(reordered, settings.GetRecentSequences());
        await TrayFixture.FlushDispatcherAsync();
        Assert.Equal(reordered, bootstrap.SequencesController.RecentSequences.Select(r => r.FullPath));
        // Waits until the first entry's meta has loaded before the list is changed from outside.
        await TrayFixture.WaitForAsync(() => bootstrap.SequencesController.RecentSequences[0].Meta.IsAnimation);

        // Another program (the sequencer) rewrites the list; a read before the poll must not hide the change.
        var entries = new Dictionary<string, string> { ["RecentDocument00"] = files[0] };
        File.WriteAllText(fixture.PathOf("registry.json"), JsonSerializer.Serialize(new Dictionary<string, object> { [RecentKey] = entries }));
        // A direct read must return the rewritten list at once. The event for that change comes
        // later, as the fourth event.
        Assert.Equal(new[] { files[0] }, settings.GetRecentSequences());
        await TrayFixture.WaitForAsync(() => events.Count == 4);
        Assert.Equal(new[] { files[0] }, events[3]);
    }

    [Fact]
    public async Task Settings_ChangedThroughController_SurviveSaveAndReload()
    {
        await using var fixture = new TrayFixture();
        var bootstrap = await fixture.StartAsync();
        var controller = bootstrap.SettingsController;

        controller.VideoPlaybackOption = VideoPlaybackOptions.FullScreen;
        controller.ThemeName = "Dark";
        controller.DisplayNumber = 3;
        controller.OscIpAddress = "127.0.0.1";
        controller.OscPort = 9123;
        controller.Save();

        // A new manager reads the settings back from disk, so these values must have been saved,
        // not only held in memory.
        var reloaded = new JsonSettingsManager<TraySettings>().Settings;
        Assert.Equal(VideoPlaybackOptions.FullScreen, reloaded.VideoPlaybackOptions);
        Assert.Equal("Dark", reloaded.ThemeName);
        Assert.Equal(3, reloaded.DisplayNumber);
        Assert.Equal("127.0.0.1", reloaded.OscIpAddress);
        Assert.Equal(9123, reloaded.OscPort);
        // The full-screen option must also reach the media player window.
        Assert.True(bootstrap.MediaPlayer.IsWindowFullScreen);
    }

    [Fact]
    public async Task LicensePage_ShowsTheDemoActivationAndTheStoreUrlOfTheOnlineLinks()
    {
        await using var fixture = new TrayFixture();
        // The store address comes from the Links section of online.json.
        File.WriteAllText(fixture.PathOf("online.json"), "{\"Links\": {\"getRallerex\": \"http://127.0.0.1/store\"}}");
        var bootstrap = await fixture.StartAsync();
        var (license, shows) = (bootstrap.LicenseController, bootstrap.ShowsController);
        var activation = license.LORActivation;

        Assert.Equal("http://127.0.0.1/store", license.LORStoreUrl);
        // The page shows the shared activation instance, not a copy.
        Assert.Same(LORActivation.Instance, activation);
        // Started without a licence, the page shows the demo and the shows page gates its features.
        Assert.Equal((false, true, "Demo", null, null), (activation.IsActivated, activation.DemoMode, activation.FeatureLevelName, activation.LicenseHolder, activation.LicenseKey));
        // In demo mode all five show features stay off.
        Assert.Equal(new[] { false, false, false, false, false },
            new[] { shows.AreOnDemandShowsAllowed, shows.AreBackgroundPlaylistsAllowed, shows.AreStartupPlaylistsAllowed, shows.AreShutdownPlaylistsAllowed, shows.AreInteractiveGroupsAllowed });
    }
}

/*
 * Exercises the shows controller end to end on a temporary data folder: saving and reloading a
 * show, loading shows from the schedule repository, removing a show, the verifier's checks and the
 * schedule conflict texts. Each test creates a TrayFixture, writes sequence files into it, starts
 * the bootstrap and then acts through ShowsController. Reloading needs the first bootstrap
 * disposed before a second one starts on the same folder. Sequence durations are filled in on the
 * UI dispatcher, so tests that read them flush it first.
 */
using System.Globalization;
using ZenriVel.DotNetShared.Activation;
using ZenriVel.DotNetShared.Shows;
using ZenriVel.Tray.Shows;
using Show = ZenriVel.Tray.Shows.Show;

namespace ZenriVel.Tray.Tests;

public class ShowsTests
{
    /// <summary>
    /// Builds a scheduled show with no dates and one Friday entry from 18:00 to TimeOnly.MaxValue;
    /// the loading test expects that end to come back as ShowScheduleEntry.MaxTime.
    /// </summary>
    private static ScheduledShow Scheduled(Guid id, string filepath) => new(new ShowInfo(id, "x", filepath), true, DateTime.Now,
        new[] { new ScheduleEntry(Guid.NewGuid(), null, null, new TimeOnly(18, 0), TimeOnly.MaxValue, new HashSet<DayOfWeek> { DayOfWeek.Friday }) });

    [Fact]
    public async Task SaveShow_ThenStart_ReloadsEveryFieldAndRaisesEvents()
    {
        await using var fixture = new TrayFixture();
        Directory.CreateDirectory(fixture.PathOf("Media"));
        File.WriteAllText(fixture.PathOf("Media", "song.mp3"), "mp3");
        var song = TrayFixture.WriteSequence(fixture, "song", 4500, "song.mp3");
        var song2 = TrayFixture.WriteSequence(fixture, "song2", 3000, "song.mp3");
        var anim = TrayFixture.WriteSequence(fixture, "anim", 1000);
        var controller = (await fixture.StartAsync()).ShowsController;

        var show = controller.CreateDefaultShow();
        show.Filepath = fixture.PathOf("Xmas.show");
        show.IsActive = true;
        show.PreloadSequences = true;
        show.StartupType = ShowStartupType.Trigger;
        show.StartupTrigger = new ZenriVel.Tray.Shows.Trigger { Network = 1, UnitId = 2, InputNumber = 3, Name = "Door" };
        show.Musical.Sequences.Add(new Shows.Sequence(song));
        show.Musical.Sequences.Add(new Shows.Sequence(song2));
        show.Musical.Delay = TimeSpan.FromSeconds(2);
        show.Musical.PlaybackOrder = PlaybackOrder.Shuffle;
        show.Musical.ShuffleWithReplacement = true;
        show.Musical.CleanupSequenceFilepath = anim;
        show.Animation.Sequences.Add(new Shows.Sequence(anim));
        show.Animation.PlaybackOrder = PlaybackOrder.Concurrent;
        show.Animation.LightsOffAtEnd = false;
        show.Background.ShuffleAllowsBackToBack = true;
        var group = show.CreateInteractiveGroup(InteractiveGroupType.MagicToy);
        group.Name = "Toys";
        group.LightsOffAtEnd = true;
        group.TriggeredSequences[0].Trigger.UnitId = 7;
        group.TriggeredSequences[0].Playlist.Sequences.Add(new Shows.Sequence(anim));
        show.InteractiveGroups.Add(group);
        show.InteractiveGroups.Add(show.CreateInteractiveGroup(InteractiveGroupType.Soundboard));
        var entry = new ShowScheduleEntry { StartTime = TimeSpan.FromHours(18), StartDate = new DateTime(2030, 12, 1) };
        entry.DaysOfWeek = new[] { DayOfWeek.Monday, DayOfWeek.Friday };
        show.ScheduleEntries.Add(entry);

        var events = new List<string>();
        controller.ShowsAdded += (_, _) => events.Add("added");
        controller.ShowsUpdated += (_, _) => events.Add("updated");
        // The first save of a new show raises ShowsAdded and the second save of the same show
        // raises ShowsUpdated, so the list must be exactly added then updated.
        controller.SaveShow(show);
        controller.SaveShow(show);
        Assert.Equal(new[] { "added", "updated" }, events);

        // The first bootstrap is disposed before a second one starts on the same data folder, so
        // the reloaded show comes only from what was written to disk.
        await fixture.Bootstrap!.DisposeAsync();
        var reloaded = Assert.Single((await fixture.StartAsync()).ShowsController.GetShows());
        // The reloaded show must equal the edited one by value. The HashSet checks also require a
        // copy made with the copy constructor to be equal to its source and to hash the same.
        Assert.Equal(show, reloaded);
        Assert.Single(new HashSet<Shows.InteractiveGroup> { group, new Shows.InteractiveGroup(group) });
        Assert.Single(new HashSet<Shows.Playlist> { show.Musical, new Shows.Playlist(show.Musical) });
        Assert.True(reloaded.IsActive);
        // No end time was set on the entry, and it must reload as ShowScheduleEntry.MaxTime.
        Assert.Equal(ShowScheduleEntry.MaxTime, reloaded.ScheduleEntries[0].EndTime);
        Assert.Equal(InteractiveGroupType.MagicToy, reloaded.InteractiveGroups[0].Type);
        Assert.Equal("Door", reloaded.StartupTrigger.Name);

        // Sequence timings are computed on the UI dispatcher, so pending work is flushed before
        // reading them.
        await TrayFixture.FlushDispatcherAsync();
        // song is 4500 centiseconds, or 45 s, so the second sequence starts at 45 s. song2 adds
        // 3000 centiseconds, or 30 s, giving a total of 75 s; the 2 s delay appears in neither
        // value.
        Assert.Equal(TimeSpan.FromSeconds(45), reloaded.Musical.Sequences[1].PlaylistStartTime);
        Assert.Equal(TimeSpan.FromSeconds(75), reloaded.Musical.Duration);
    }

    [Fact]
    public async Task Start_LoadsScheduledShows_KeepsMissingFilesAndDropsUnreadableOnes()
    {
        await using var fixture = new TrayFixture();
        // The repository is filled directly before the bootstrap starts; it resolves paths through
        // the LORPath data folder that the fixture points at its temporary folder.
        var repository = new LocalFileScheduleRepository(ZenriVel.DotNetShared.PlayerLog.Instance, ZenriVel.DotNetShared.LORPath.Instance);
        // bad.show exists but holds no show, while missing.show is never written. Only the missing
        // one may survive loading, named after its file.
        File.WriteAllText(fixture.PathOf("bad.show"), "<notashow/>");
        repository.AddOrUpdateShow(Scheduled(Guid.NewGuid(), fixture.PathOf("missing.show")));
        repository.AddOrUpdateShow(Scheduled(Guid.NewGuid(), fixture.PathOf("bad.show")));

        var shows = (await fixture.StartAsync()).ShowsController.GetShows();

        var show = Assert.Single(shows);
        Assert.Equal("missing", show.Name);
        Assert.Equal(ShowScheduleEntry.MaxTime, Assert.Single(show.ScheduleEntries).EndTime);
    }

    [Fact]
    public async Task RemoveShow_DeletesFileAndScheduleEntry()
    {
        await using var fixture = new TrayFixture();
        var bootstrap = await fixture.StartAsync();
        var controller = bootstrap.ShowsController;
        var show = controller.CreateDefaultShow();
        show.Filepath = fixture.PathOf("Gone.show");
        controller.SaveShow(show);
        var removed = new List<Show>();
        controller.ShowsRemoved += (_, e) => removed.AddRange(e.Shows);

        // Removing must delete the show file, drop its schedule entry, forget the show and raise
        // ShowsRemoved with exactly that show.
        controller.RemoveShow(show);

        Assert.False(File.Exists(show.Filepath));
        Assert.Empty(bootstrap.ScheduleRepository.GetScheduledShows());
        Assert.Empty(controller.GetShows());
        Assert.Equal(new[] { show }, removed);
    }

    [Fact]
    public async Task Verifier_ReportsMissingSequenceMissingMediaMusicalInAnimationAndNoActivation()
    {
        await using var fixture = new TrayFixture();
        // The media file nomedia.mp3 is never written, and gone.lms below is never written either;
        // the musical sequence is also put into the animation playlist.
        var song = TrayFixture.WriteSequence(fixture, "song", 4500, "nomedia.mp3");
        var show = (await fixture.StartAsync()).ShowsController.CreateDefaultShow();
        show.Filepath = fixture.PathOf("Check.show");
        show.Musical.Sequences.Add(new Shows.Sequence(song));
        show.Musical.Sequences.Add(new Shows.Sequence(fixture.PathOf("Sequences", "gone.lms")));
        show.Animation.Sequences.Add(new Shows.Sequence(song));
        // Sequence information is loaded on the UI dispatcher, so it is flushed before the
        // verifier reads it.
        await TrayFixture.FlushDispatcherAsync();
        var verifier = new Verifier(show);
        var results = new List<VResult>();
        verifier.ResultAdded += (_, r) => results.Add(r);

        // The assertions follow right after this call with no waiting, so every result must be
        // raised through ResultAdded before PerformChecks returns.
        verifier.PerformChecks(new Progress<int>(), CancellationToken.None);

        Assert.Contains(results, r => r.MessageNumber == 8 && r.Severity == ResultSeverity.Error);
        // This message must name the missing sequence file, and message 26 must name the missing
        // media file.
        Assert.Contains(results, r => r.MessageNumber == 23 && r.Details!.Contains("gone.lms"));
        Assert.Contains(results, r => r.MessageNumber == 26 && r.Details!.Contains("nomedia.mp3"));
        Assert.Contains(results, r => r.MessageNumber == 33 && r.Severity == ResultSeverity.Warning);
        Assert.Equal(18, results.Count(r => r.MessageNumber == 7 && r.Details!.EndsWith(".lsq")));
    }

    [Fact]
    public void GetMessage_GivesOneTextPerConflict()
    {
        var culture = CultureInfo.CurrentUICulture;
        // Dates and times are formatted with the current UI culture, so it is switched to
        // invariant to match the expected texts, then restored in finally.
        CultureInfo.CurrentUICulture = CultureInfo.InvariantCulture;
        try
        {
            // Start date 24 Dec comes after end date 1 Dec, and start 22:00 comes after end 18:00.
            // The other entry runs from 17:00 to TimeOnly.MaxValue, printed as 23:59, so both
            // 22:00 and 18:00 fall inside it.
            var entry = new ScheduleEntry(Guid.NewGuid(), new DateOnly(2030, 12, 24), new DateOnly(2030, 12, 1),
                new TimeOnly(22, 0), new TimeOnly(18, 0), new HashSet<DayOfWeek>());
            var other = new ScheduleEntry(Guid.NewGuid(), null, null, new TimeOnly(17, 0), TimeOnly.MaxValue, new HashSet<DayOfWeek>());
            string Message(ScheduleConflict c) => new ScheduleConflictInfo(c, entry, other, new ShowInfo(Guid.NewGuid(), "Other", "o.show")).GetMessage();

            Assert.Equal("The start time 22:00 is after the end time 18:00.", Message(ScheduleConflict.RevesedTime));
            Assert.Equal("The start date 12/24/2030 is after the end date 12/01/2030.", Message(ScheduleConflict.ReversedDates));
            Assert.Equal("The start time 22:00 falls within show Other (17:00 - 23:59).", Message(ScheduleConflict.StartTimeOverlapsConflict));
            Assert.Equal("The end time 18:00 falls within show Other (17:00 - 23:59).", Message(ScheduleConflict.EndTimeOverlapsConflict));
        }
        finally
        {
            CultureInfo.CurrentUICulture = culture;
        }
    }
}

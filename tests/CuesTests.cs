/*
 * Exercises the cue side of the show player: cue files saved and loaded, Live mode driven over the
 * REST API, show overrides kept in the data folder, and the timecode leader and follower modes.
 * Each test builds its own TrayFixture and writes its settings or files before StartAsync, so
 * startup reads them. It then checks the player's status through helpers imported from
 * TrayFixture. Status values read while playback runs are fetched through OnUi.
 */
using System.Net;
using System.Net.Sockets;
using Microsoft.Extensions.Logging.Abstractions;
using ZenriVel.PlayerLib;
using ZenriVel.PlayerLib.Timecode;
using ZenriVel.Tray.ShowControl;
using ZenriVel.UI.Threading;

using static ZenriVel.Tray.Tests.TrayFixture;

namespace ZenriVel.Tray.Tests;

public class CuesTests
{
    /// <summary>
    /// Joins every cue field that a saved file is meant to keep, Id included, into one string. A
    /// single equality then compares whole cue lists, and a failure shows which field differs.
    /// </summary>
    private static string Describe(IEnumerable<Cue> cues) => string.Join("; ", cues.Select(c =>
        $"{c.Id} {c.Name} {c.Notes} {c.Filepath} {c.IsActive} {c.LightsOffAtEnd} {c.AutoFollow} {c.RepeatTimes} {c.MarkIn} {c.MarkOut} {c.TimeCode}"));

    [Fact]
    public async Task CueShow_SavedThenSavedOverThenLoaded_KeepsNameAndCues()
    {
        await using var fixture = new TrayFixture();
        var path = fixture.PathOf("Evening.cues");
        var show = CueShow.Create("Evening");
        // Intro's sequence is written into the fixture folder, while Finale points at a path
        // outside it, so both kinds of path must survive the round trip.
        Cue[] cues =
        [
            new() { Name = "Intro", Notes = "count in", Filepath = WriteSequence(fixture, "intro"), IsActive = true, RepeatTimes = 2, MarkIn = TimeSpan.FromSeconds(1.5) },
            new() { Name = "Finale", Filepath = "/elsewhere/finale.lms", LightsOffAtEnd = true, AutoFollow = true, MarkOut = TimeSpan.FromSeconds(90), TimeCode = TimeSpan.FromMinutes(2) }
        ];
        show.ReplaceAllCues(cues);
        show.Save(path);
        // A second save goes over the existing file.
        show.Name = "Late Evening";
        // The show is renamed before this second save, so the name read back shows whether the
        // file was written over.
        show.Save(path);

        var loaded = CueShow.Load(path);
        // The loaded name must be the one from the second save, and the cues must match field for
        // field.
        Assert.Equal(("Late Evening", Describe(cues)), (loaded.Name, Describe(loaded.Cues)));
    }

    [Fact]
    public async Task LiveMode_LastCueShowLoadedAtStart_RestPlaysChosenCue_ModeCommandsOnlyInTheirMode()
    {
        await using var fixture = new TrayFixture();
        // The cue file goes in a Cues subfolder, which has to exist before Save;
        // LastCueFileDirectory is later checked against this folder.
        var cueFile = fixture.PathOf("Cues", "live.cues");
        Directory.CreateDirectory(Path.GetDirectoryName(cueFile)!);
        Cue[] cues =
        [
            new() { Name = "A", Filepath = WriteSequence(fixture, "a", 9000), IsActive = true },
            new() { Name = "B", Filepath = WriteSequence(fixture, "b"), IsActive = false },
            new() { Name = "C", Filepath = WriteSequence(fixture, "c"), IsActive = true }
        ];
        var show = CueShow.Create("Live");
        show.ReplaceAllCues(cues);
        show.Save(cueFile);
        // Port 0 lets the OS pick a free loopback port, which is released again for the REST API
        // to bind.
        var tcp = new TcpListener(IPAddress.Loopback, 0);
        tcp.Start();
        var port = ((IPEndPoint)tcp.LocalEndpoint).Port;
        tcp.Stop();
        // Mode, cue file and REST port are set before start, so the player comes up in Live mode
        // with this cue file already loaded.
        var settings = fixture.Settings.Settings;
        (settings.LastPlayerMode, settings.LastCueFile, settings.RestApiEnabled, settings.RestApiPort) = ("Live", cueFile, true, port);

        var controller = (await fixture.StartAsync()).ShowPlayerController;
        var status = controller.Status;
        // Titles are numbered by position, and the inactive cue B is still listed.
        await Expect("1. A 1:30, 2. B 1:00, 3. C 1:00", () => string.Join(", ", status.CueList.Select(i => $"{i.Title} {i.Duration:m\\:ss}")));

        using var http = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}/iplayercontroller/") };
        HttpStatusCode Put(string path) => http.PutAsync(path, null).Result.StatusCode;
        var played = HttpStatusCode.NotFound;
        // The REST server may not be listening yet; a failed connection surfaces from .Result as
        // an AggregateException, so the PUT is retried until any reply arrives.
        await TrayFixture.WaitForAsync(() =>
        {
            try
            {
                played = Put($"cues/{cues[0].Id}");
                return true;
            }
            catch (AggregateException)
            {
                return false;
            }
        });
        Assert.Equal(HttpStatusCode.OK, played);
        // Playing cue A by its id puts sequence a in the playing queue with Cue as its source, and
        // marks the first cue as playing.
        await Expect("a| Cue True", () => $"{Queues(status)} {status.PlayingQueue.Items.FirstOrDefault()?.SequenceSource} {status.CueList[0].IsPlaying}");

        // The next cue passes over the inactive one; an inactive cue is refused, and so is a
        // Show-only command.
        await UIDispatcher.QueueActionAsync(controller.PlayNextCue);
        // PlayNextCue ran on the dispatcher and was awaited, so it has finished. It skipped
        // inactive B and went to C.
        await Expect("c| False True", () => $"{Queues(status)} {status.CueList[0].IsPlaying} {status.CueList[2].IsPlaying}");
        // In Live mode both requests are refused with 400: cue B is inactive, and pause is a
        // Show-mode command.
        Assert.Equal((HttpStatusCode.BadRequest, HttpStatusCode.BadRequest), (Put($"cues/{cues[1].Id}"), Put("pause?pauseOption=NormalStop")));

        controller.SetPlayerMode(PlayerMode.Show);
        // After the switch to Show the roles swap: playing a cue is refused and pause is accepted.
        Assert.Equal((HttpStatusCode.BadRequest, HttpStatusCode.OK), (Put($"cues/{cues[0].Id}"), Put("pause?pauseOption=NormalStop")));
        // The mode change is saved in LastPlayerMode, while LastCueFile is kept.
        Assert.Equal(("Show", cueFile, Path.GetDirectoryName(cueFile)), (settings.LastPlayerMode, settings.LastCueFile, controller.LastCueFileDirectory));
    }

    [Fact]
    public async Task Override_AddedPlayedNextThenNowAndRemoved_KeptInDataFolder_EventsReRaised()
    {
        await using var fixture = new TrayFixture();
        var controller = (await fixture.StartAsync()).ShowPlayerController;
        var status = controller.Status;
        var events = new List<string>();
        controller.ScheduledShowOverridesAdded += (_, e) => events.Add("added " + string.Join(",", e.Overrides.Select(o => o.Name)));
        controller.ScheduledShowOverridesUpdated += (_, e) => events.Add("updated " + string.Join(",", e.Overrides.Select(o => o.Name)));
        controller.ScheduledShowOverridesRemoved += (_, e) => events.Add("removed " + string.Join(",", e.Overrides.Select(o => o.Name)));
        var id = Guid.NewGuid();

        controller.Play(Options(WriteSequence(fixture, "a")));
        // A PlayNext override is queued after the running sequence a, with Override as its source,
        // and does not interrupt it.
        controller.AddOrUpdateShowOverride(new ScheduledShowOverride(id, "Notice", OverrideType.PlayNext,
            [new OverrideSequence(Guid.NewGuid(), "o", WriteSequence(fixture, "o"))]));
        controller.PlayOverride(id);
        await Expect("a|o Override", () => $"{Queues(status)} {status.UpcomingQueue.Items.FirstOrDefault()?.SequenceSource}");

        // Reusing the same id updates the override, so Updated is raised rather than Added. The
        // change is stored at once, so a new repository reads it back.
        controller.AddOrUpdateShowOverride(new ScheduledShowOverride(id, "Alarm", OverrideType.PlayImmediately,
            [new OverrideSequence(Guid.NewGuid(), "p", WriteSequence(fixture, "p"), RunTimes: 2)]));
        var saved = new ScheduledShowOverridesRepository(NullLogger.Instance).GetAll().Single();
        // The stored path is the full path in the fixture's Sequences folder.
        Assert.Equal(("Alarm", fixture.PathOf("Sequences", "p.lms")), (saved.Name, saved.Sequences.Single().Filepath));
        controller.PlayOverride(id);
        // PlayImmediately starts p at once. Its second run (RunTimes 2) is queued ahead of the
        // interrupted a and the earlier o.
        await Expect("p|p,a,o", () => Queues(status));

        controller.RemoveShowOverrides([id]);
        Assert.Empty(controller.GetShowOverrides());
        // Each event carries the override's name as it was at that moment.
        Assert.Equal("added Notice; updated Alarm; removed Alarm", string.Join("; ", events));
    }

    [Fact]
    public async Task TimecodeModes_RestoredAtStart_LeaderFollowsPlayback_FollowerTakesReceived_NoneStops()
    {
        await using var fixture = new TrayFixture();
        // Leader mode at 25 fps and the Art-Net follower address are set before start, so the
        // timecode state comes up as leader.
        var settings = fixture.Settings.Settings;
        (settings.LastPlayerMode, settings.SyncLeaderFrameRate, settings.SyncFollowerArtNetEnabled, settings.SyncFollowerArtNetIpAddress) =
            ("TimecodeLeader", FrameRate.Fps25, true, "127.0.0.1");
        var bootstrap = await fixture.StartAsync();
        var (controller, state, dmx) = (bootstrap.ShowPlayerController, bootstrap.TimecodeController.State, bootstrap.Outputs.OutputDMX!);
        var status = (ShowPlayerStatus)controller.Status;
        Assert.Equal((TimecodeMode.Leader, SyncMode.Leader), (state.CurrentMode, status.SyncMode));

        // The player sends its position on each tick; after the pause the last one sent is the
        // position the status shows, and with nothing playing the frame holds there.
        controller.Play(Options(WriteSequence(fixture, "a")));
        // Waiting past half a second of play means the paused frame is at least 12 (0.5 × 25), so
        // the checks below cannot pass on zero.
        await TrayFixture.WaitForAsync(() => OnUi(() => status.PlayingQueue.Items.FirstOrDefault()?.PlayedDuration) > TimeSpan.FromSeconds(0.5));
        controller.Pause(StopOption.NormalStop);
        await TrayFixture.WaitForAsync(() => OnUi(() => status.IsPaused) && !state.AutoIncrement);
        // The frame is the paused position times 25, rounded down; for example 0.62 s gives 15.
        // With AutoIncrement off, repeated NextFrame calls return it unchanged.
        var frame = (long)Math.Floor(OnUi(() => status.PlayingQueue.Items[0].PlayedDuration).TotalSeconds * 25);
        Assert.Equal([frame, frame, frame], new[] { state.NextFrame(), state.NextFrame(), state.NextFrame() }.Select(t => t.TotalFrames));

        controller.Resume();
        await TrayFixture.WaitForAsync(() => state.AutoIncrement);
        controller.Stop();
        await TrayFixture.WaitForAsync(() => !state.AutoIncrement);
        // Resume moved playback on, so the frame held after Stop is past the paused one and stays
        // fixed.
        var stopped = state.NextFrame().TotalFrames;
        Assert.True(stopped > frame);
        Assert.Equal([stopped, stopped], new[] { state.NextFrame(), state.NextFrame() }.Select(t => t.TotalFrames));

        controller.SetPlayerMode(PlayerMode.TimecodeFollower);
        var received = Timecode.FromTime(1, 2, 3, 4, FrameRate.Fps25);
        // In follower mode, timecode received on the DMX output is stored as ReceivedTimecode, and
        // the status reports Follower.
        dmx.OnTimecodeReceived(received);
        Assert.Equal((SyncMode.Follower, received), (status.SyncMode, state.ReceivedTimecode));

        controller.SetPlayerMode(PlayerMode.Show);
        // Show mode turns timecode off. A later received timecode is ignored, so the earlier value
        // stays, and the mode is saved as Show.
        dmx.OnTimecodeReceived(Timecode.FromTime(0, 0, 1, 0, FrameRate.Fps25));
        Assert.Equal((TimecodeMode.None, SyncMode.None, received, "Show"), (state.CurrentMode, status.SyncMode, state.ReceivedTimecode, settings.LastPlayerMode));
    }
}

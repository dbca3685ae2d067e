/*
 * Tests for the show player controller, which the tests drive as the tray does. Show files are
 * built from per-section sequence lists, and schedules are written as schedule.json or added
 * through the repository. Each test then acts through play, queue, level, on-demand show or named
 * command calls. Checks format the player status into a string and pass it to Expect with the text
 * it should match. Queues gives the current sequence, a bar, then the comma-separated upcoming
 * ones. Queued reads a queue item id on the UI thread, so queue items can be passed to Move, Copy
 * and Remove.
 */
using System.Net;
using System.Text.Json;
using ZenriVel.DotNetShared.Shows;
using ZenriVel.PlayerLib;
using ZenriVel.Tray.ShowControl;
using ZenriVel.UI.Threading;

using static ZenriVel.Tray.Tests.TrayFixture;

namespace ZenriVel.Tray.Tests;

public class ShowPlayerTests
{
    /// <summary>Writes a show file whose sections are Startup, Main, Musical and Shutdown, in that order.</summary>
    private static string ShowFile(TrayFixture fixture, string name, params string[][] sections)
    {
        // Sections take names by position, so at most four lists can be passed. An empty list
        // still writes an empty playlist for its section.
        var names = new[] { "Startup", "Main", "Musical", "Shutdown" };
        var playlists = sections.Select((files, i) => $"<playlist section=\"{names[i]}\">"
            + string.Concat(files.Select(f => $"<sequence file=\"{f}\"/>")) + "</playlist>");
        var path = fixture.PathOf(name + ".xml");
        File.WriteAllText(path, "<show startupType=\"Standard\">" + string.Concat(playlists) + "</show>");
        return path;
    }

    /// <summary>One show of schedule.json, as a user writes it, with one entry.</summary>
    private static string Scheduled(string name, string showPath, string start, string end, params DayOfWeek[] days) =>
        $"{{\"Show\":{{\"Id\":\"{Guid.NewGuid()}\",\"Name\":\"{name}\",\"Filepath\":{JsonSerializer.Serialize(showPath)}}},"
        + "\"IsActive\":true,\"Updated\":\"2025-01-01T00:00:00\",\"ScheduleEntries\":[{"
        + $"\"Id\":\"{Guid.NewGuid()}\",\"StartTime\":\"{start}\",\"EndTime\":\"{end}\",\"DaysOfWeek\":{JsonSerializer.Serialize(days.Select(d => d.ToString()))}}}]}}";

    /// <summary>
    /// Items are read through OnUi, so the queue is only touched on its own thread.
    /// </summary>
    private static Guid Queued(IShowPlayerStatus status, int index) => OnUi(() => status.UpcomingQueue.Items[index].Id);

    [Fact]
    public async Task ScheduledShowDueAtStart_PlaysListsUpcomingAndObeysVolumeNextStop()
    {
        await using var fixture = new TrayFixture();
        // Only the Main section holds sequences, so the show starts with a and queues b.
        var show = ShowFile(fixture, "Evening", [], [WriteSequence(fixture, "a"), WriteSequence(fixture, "b")], [], []);
        var today = DateTime.Today;
        File.WriteAllText(fixture.PathOf("schedule.json"), "["
            + Scheduled("Evening", show, "00:00", "23:59:59.9999999", today.DayOfWeek) + ","
            + Scheduled("Weekly", show, "12:00", "13:00", today.AddDays(2).DayOfWeek, today.AddDays(4).DayOfWeek) + "]");

        var controller = (await fixture.StartAsync()).ShowPlayerController;
        var status = controller.Status;
        // TimeOnly.MaxValue ends the run at midnight; a show on two weekdays is listed on both dates.
        await Expect($"Evening {today.AddDays(1)} Evening a|b", () => $"{status.ActiveShow.Name} {status.ActiveShow.EndTime} {status.ScheduledShow.Name} {Queues(status)}");
        // Upcoming shows are listed in time order: today's Evening, Weekly at noon on both of its
        // days, then next week's Evening seven days on.
        await Expect($"Evening {today}; Weekly {today.AddDays(2).AddHours(12)}; Weekly {today.AddDays(4).AddHours(12)}; Evening {today.AddDays(7)}",
            () => string.Join("; ", status.UpcomingShows.Select(s => $"{s.Name} {s.StartTime}")));

        controller.SetVolume(30);
        controller.Next();
        // After Next, b is current and nothing is left upcoming.
        await Expect("30 b|", () => $"{status.VolumeLevel} {Queues(status)}");
        controller.Stop();
        // Stop clears the active show's name as well as both queue parts.
        await Expect("True |", () => $"{status.IsStopped} {status.ActiveShow.Name}{Queues(status)}");
    }

    [Fact]
    public async Task Scheduler_HandsOverOnRepositoryChange_EndsAtEndTime_ListsChanges()
    {
        await using var fixture = new TrayFixture();
        var bootstrap = await fixture.StartAsync();
        var status = bootstrap.ShowPlayerController.Status;
        var now = DateTime.Now;
        // end is one hour ahead with the sub-second part of now removed. For example, 14:05:07.83
        // gives 15:05:07.
        var end = now.AddHours(1).AddTicks(-(now.Ticks % TimeSpan.TicksPerSecond));
        var id = Guid.NewGuid();
        var show = ShowFile(fixture, "Late", [], [WriteSequence(fixture, "a")], [], [WriteSequence(fixture, "z")]);
        bootstrap.ScheduleRepository.AddOrUpdateShow(new ScheduledShow(new ShowInfo(id, "Late", show), true, now,
            [new ScheduleEntry(Guid.NewGuid(), null, null, TimeOnly.FromDateTime(now.AddMinutes(-1)), TimeOnly.FromDateTime(end), Enum.GetValues<DayOfWeek>().ToHashSet())]));
        await Expect($"Late {end} a| True", () => $"{status.ActiveShow.Name} {status.ActiveShow.EndTime} {Queues(status)} {status.UpcomingShows.Any(s => s.Name == "Late")}");

        // At its end time the show plays its shutdown playlist, then ends.
        bootstrap.ShowPlayerController.SetCurrentShowEndTime(DateTime.Now);
        // Moving the end time to now switches to the Shutdown playlist, which holds z.
        await Expect("Late z|", () => $"{status.ActiveShow.Name} {Queues(status)}");
        bootstrap.ShowPlayerController.Next();
        // Once z is skipped, nothing is active and the queues are empty.
        await Expect(" |", () => $"{status.ActiveShow.Name} {Queues(status)}");

        bootstrap.ScheduleRepository.RemoveShows([id]);
        // Removing the show from the repository must also drop it from the upcoming list.
        await Expect("0", () => status.UpcomingShows.Count.ToString());
    }

    [Fact]
    public async Task Transport_QueueOfSequences()
    {
        await using var fixture = new TrayFixture();
        var controller = (await fixture.StartAsync()).ShowPlayerController;
        var status = controller.Status;
        controller.Play(Options(WriteSequence(fixture, "a"), WriteSequence(fixture, "b"), WriteSequence(fixture, "c")));
        await Expect("a|b,c Playing", () => $"{Queues(status)} {status.PlaybackState}");

        controller.Next();
        await Expect("b|c", () => Queues(status));
        controller.Previous();
        await Expect("a|b,c", () => Queues(status));
        controller.Pause(StopOption.NormalStop);
        await Expect("Paused True", () => $"{status.PlaybackState} {status.IsPaused}");
        controller.Resume();
        controller.Loop();
        await Expect("Playing True", () => $"{status.PlaybackState} {status.IsLooping}");
        controller.Unloop();
        // A stop after the current sequence only sets a pending option; the queue stays as it was
        // until that sequence ends.
        controller.Stop(StopOption.AfterCurrentSequence);
        await Expect("False AfterCurrentSequence a|b,c", () => $"{status.IsLooping} {status.PendingStopOption} {Queues(status)}");
        controller.Stop();
        await Expect("Stopped |", () => $"{status.PlaybackState} {Queues(status)}");

        // Paused after the current sequence, the show reads paused once that sequence ends.
        controller.SetOnDemandShow(StopOption.NormalStop, ShowFile(fixture, "Short", [], [WriteSequence(fixture, "s", 150)], [], []), null, null);
        await Expect("s|", () => Queues(status));
        controller.Pause(StopOption.AfterCurrentSequence);
        // The show reads paused with an empty queue once s has ended.
        await Expect("Paused True |", () => $"{status.PlaybackState} {status.ActiveShow.IsPaused} {Queues(status)}");
    }

    [Fact]
    public async Task Levels_ClampedKeptInSettingsAndSentToPlayer()
    {
        await using var fixture = new TrayFixture();
        var controller = (await fixture.StartAsync()).ShowPlayerController;
        controller.Volume = 150;
        controller.MasterDimmer = -5;
        controller.IsMuted = true;
        // 150 is clamped to 100 and -5 to 0. Both clamped values are stored in the settings too.
        Assert.Equal((100, 100, 0, 0, true), (controller.Volume, fixture.Settings.Settings.AudioVolume, controller.MasterDimmer, fixture.Settings.Settings.MasterDimmer, controller.IsMuted));
        await Expect("100 0 True", () => $"{controller.Status.VolumeLevel} {controller.Status.DimmingLevel} {controller.Status.IsMuted}");
        controller.Unmute();
        await Expect("False", () => controller.Status.IsMuted.ToString());
    }

    [Fact]
    public async Task QueueEditing_AddRemoveMoveCopyInterruptClear_StartTimesAreNowEastOfUtc()
    {
        await using var fixture = new TrayFixture();
        var controller = (await fixture.StartAsync()).ShowPlayerController;
        var status = controller.Status;
        var (a, b, c, d, e) = (WriteSequence(fixture, "a"), WriteSequence(fixture, "b"), WriteSequence(fixture, "c"), WriteSequence(fixture, "d"), WriteSequence(fixture, "e"));
        var zone = Environment.GetEnvironmentVariable("TZ");
        // Berlin is east of UTC. ClearCachedData makes TimeZoneInfo reread the local zone. The
        // finally block restores TZ so later tests keep the machine's zone.
        Environment.SetEnvironmentVariable("TZ", "Europe/Berlin");
        TimeZoneInfo.ClearCachedData();
        try
        {
            controller.Play(Options(a, b));
            // The start time's year is checked against today's, with the zone east of UTC.
            await Expect("a|b " + DateTime.Today.Year, () => $"{Queues(status)} {status.UpcomingQueue.Items[0].StartTime?.Year}");
        }
        finally
        {
            Environment.SetEnvironmentVariable("TZ", zone);
            TimeZoneInfo.ClearCachedData();
        }

        controller.Add(Options(c), QueueLocation.End);
        // Next inserts ahead of the queue and End appends, so b,c becomes d,b,c.
        controller.Add(Options(d), QueueLocation.Next);
        await Expect("a|d,b,c", () => Queues(status));
        // Index 2 is c, which moves to the front: c,d,b.
        controller.Move([Queued(status, 2)], QueueLocation.Next);
        await Expect("a|c,d,b", () => Queues(status));
        // Index 2 is now b, copied to the end: c,d,b,b. Index 1 is d, which is then removed:
        // c,b,b.
        controller.Copy([Queued(status, 2)], QueueLocation.End);
        controller.Remove([Queued(status, 1)]);
        await Expect("a|c,b,b", () => Queues(status));
        // The interrupting sequence plays at once, and a goes back to the head of the queue.
        controller.Interrupt(Options(e), true);
        await Expect("e|a,c,b,b", () => Queues(status));
        // Clear empties the upcoming queue but leaves the current sequence playing.
        controller.Clear();
        await Expect("e|", () => Queues(status));
    }

    [Fact]
    public async Task OnDemandShow_PlaysItsSequencesInOrderAndEnds_IntoThePlayerLog()
    {
        await using var fixture = new TrayFixture();
        var controller = (await fixture.StartAsync()).ShowPlayerController;
        // One sequence per section, so the log shows the section order: Startup s, Main m, Musical
        // n, Shutdown z.
        var show = ShowFile(fixture, "Demo", [WriteSequence(fixture, "s", 20)], [WriteSequence(fixture, "m", 20)], [WriteSequence(fixture, "n", 20)], [WriteSequence(fixture, "z", 20)]);
        var seen = new List<string>();
        controller.Status.OnDemandShow.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(IShowPlayerEvent.Name))
                seen.Add(controller.Status.OnDemandShow.Name ?? "none");
        };
        // The log is cleared first, so the expected messages below are only those of this test.
        controller.ClearLog();
        await Expect("", () => string.Join(",", controller.LogItems.Select(l => l.Message)));

        // A new on-demand show replaces the running one at once.
        controller.SetOnDemandShow(StopOption.NormalStop, ShowFile(fixture, "First", [], [WriteSequence(fixture, "x")], [], []), null, null);
        // Starting Demo ends First, which the log records before Demo loads.
        controller.SetOnDemandShow(StopOption.NormalStop, show, null, null);
        Assert.Equal(show, controller.LastOnDemandShowFilepath);
        await Expect("Show First loaded,Show First started,Playing x,Show First ended,"
            + "Show Demo loaded,Show Demo started,Playing s,Playing m,Playing n,Playing z,Show Demo ended",
            () => string.Join(",", controller.LogItems.Select(l => l.Message)));
        await Expect("First,Demo,none Stopped", () => $"{string.Join(",", seen)} {controller.Status.PlaybackState}");
        // Formatted log lines are tab-separated fields ending in a newline.
        Assert.Contains("\tInfo\tPlayer\tPlaying m\n", controller.GetFormattedLogText());
    }

    [Fact]
    public async Task RunCommand_RoutesEachNameToItsMember_UnknownOrBadAnswersWithACode()
    {
        await using var fixture = new TrayFixture();
        var controller = (await fixture.StartAsync()).ShowPlayerController;
        var status = controller.Status;
        var (a, b) = (WriteSequence(fixture, "a"), WriteSequence(fixture, "b"));
        HttpStatusCode Run(string command, object request)
        {
            // Requests are serialized anonymous objects, so the tests send the same JSON an
            // outside caller would.
            var response = controller.RunCommand(command, JsonSerializer.SerializeToElement(request))!;
            // Each response must echo the Player category and the command name.
            Assert.Equal(("Player", command), (response.Category, response.Command));
            return response.Response.Code;
        }

        // A volume of 150 is accepted and clamped to 100, as the status check below shows.
        Assert.Equal(HttpStatusCode.OK, Run("SetVolume", new { Volume = 150 }));
        Assert.Equal(HttpStatusCode.OK, Run("SetDimming", new { Dimming = 40 }));
        Assert.Equal(HttpStatusCode.OK, Run("Mute", new { }));
        Assert.Equal(HttpStatusCode.OK, Run("Play", new { Filepaths = new[] { a } }));
        Assert.Equal(HttpStatusCode.OK, Run("Add", new { Filepaths = new[] { b }, Location = "End" }));
        Assert.Equal(HttpStatusCode.OK, Run("Pause", new { StopOption = "NormalStop" }));
        await Expect("100 40 True a|b Paused", () => $"{status.VolumeLevel} {status.DimmingLevel} {status.IsMuted} {Queues(status)} {status.PlaybackState}");
        // Removing the only queued item, b, leaves only a, which the immediate stop then clears.
        Assert.Equal(HttpStatusCode.OK, Run("Remove", new { Ids = new[] { Queued(status, 0) } }));
        Assert.Equal(HttpStatusCode.OK, Run("Stop", new { StopOption = "Immediately" }));
        await Expect("Stopped |", () => $"{status.PlaybackState} {Queues(status)}");

        // An unknown command answers NotFound; a missing field or an unknown stop option answers
        // BadRequest.
        Assert.Equal(HttpStatusCode.NotFound, Run("NoSuchCommand", new { }));
        Assert.Equal(HttpStatusCode.BadRequest, Run("SetVolume", new { }));
        Assert.Equal(HttpStatusCode.BadRequest, Run("Pause", new { StopOption = "Never" }));
    }
}

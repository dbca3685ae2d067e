// Replacement for the maker's show schedule (ZenriVel.DotNetShared.Shows): scheduled shows kept
// as JSON in schedule.json in the data folder, and the scheduler that lists upcoming shows and
// hands each one to the player at its start time.
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Extensions.Logging;
using ZenriVel.DotNetShared.Activation;
using ZenriVel.PlayerLib;

namespace ZenriVel.DotNetShared.Shows;

public enum ScheduleType
{
    Scheduled,
    OnDemand
}

public sealed record ShowInfo(Guid Id, string Name, string Filepath);

/// <summary>A schedule entry; an end time of TimeOnly.MaxValue means the end of the day.</summary>
public sealed class ScheduleEntry
{
    public ScheduleEntry(Guid id, DateOnly? startDate, DateOnly? endDate, TimeOnly startTime, TimeOnly endTime, HashSet<DayOfWeek> daysOfWeek)
    {
        Id = id;
        StartDate = startDate;
        EndDate = endDate;
        StartTime = startTime;
        EndTime = endTime;
        DaysOfWeek = daysOfWeek;
    }

    public Guid Id { get; }
    public DateOnly? StartDate { get; }
    public DateOnly? EndDate { get; }
    public TimeOnly StartTime { get; }
    public TimeOnly EndTime { get; }
    public HashSet<DayOfWeek> DaysOfWeek { get; }

    /// <summary>The runs that start on the given day; an end at or before the start runs past midnight.</summary>
    internal (DateTime Start, DateTime End)? OccurrenceOn(DateOnly day)
    {
        if (!DaysOfWeek.Contains(day.DayOfWeek) || day < StartDate || day > EndDate)
            return null;
        var start = day.ToDateTime(StartTime);
        var end = EndTime == TimeOnly.MaxValue ? day.AddDays(1).ToDateTime(TimeOnly.MinValue) : day.ToDateTime(EndTime);
        return (start, end <= start ? end.AddDays(1) : end);
    }
}

public sealed class ScheduledShow
{
    public ScheduledShow(ShowInfo show, bool isActive, DateTime updated, IEnumerable<ScheduleEntry> scheduleEntries)
    {
        Show = show;
        IsActive = isActive;
        Updated = updated;
        ScheduleEntries = scheduleEntries.ToList();
    }

    public ShowInfo Show { get; }
    public bool IsActive { get; }
    public DateTime Updated { get; }
    public IEnumerable<ScheduleEntry> ScheduleEntries { get; }
}

public enum ScheduleConflict
{
    RevesedTime,
    ReversedDates,
    StartTimeOverlapsConflict,
    EndTimeOverlapsConflict
}

public sealed record ScheduleConflictInfo(ScheduleConflict Conflict, ScheduleEntry ScheduleEntry, ScheduleEntry ConflictingScheduleEntry, ShowInfo ConflictingShow);

public interface IScheduleRepository
{
    event EventHandler? Changed;
    IEnumerable<ScheduledShow> GetScheduledShows();
    void AddOrUpdateShow(ScheduledShow show);
    void RemoveShows(IEnumerable<Guid> showIds);
}

public sealed class LocalFileScheduleRepository : IScheduleRepository
{
    private static readonly JsonSerializerOptions Options = new() { WriteIndented = true, Converters = { new JsonStringEnumConverter() } };
    private readonly PlayerLog log;
    private readonly ILORPath path;
    private readonly object sync = new();

    public LocalFileScheduleRepository(PlayerLog log, ILORPath path)
    {
        this.log = log;
        this.path = path;
    }

    public event EventHandler? Changed;

    public string Filepath => Path.Combine(path.GetDirectoryOrDefault(PathIds.AppData), "schedule.json");

    public IEnumerable<ScheduledShow> GetScheduledShows()
    {
        lock (sync)
            return Read();
    }

    private List<ScheduledShow> Read()
    {
        try
        {
            return File.Exists(Filepath)
                ? JsonSerializer.Deserialize<List<ScheduledShow>>(File.ReadAllText(Filepath), Options) ?? new()
                : new List<ScheduledShow>();
        }
        catch (Exception e)
        {
            log.Add(nameof(LocalFileScheduleRepository), $"Cannot read {Filepath}: {e.Message}", LogLevel.Error);
            return new List<ScheduledShow>();
        }
    }

    private void Write(List<ScheduledShow> shows)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Filepath)!);
        File.WriteAllText(Filepath, JsonSerializer.Serialize(shows, Options));
    }

    public void AddOrUpdateShow(ScheduledShow show)
    {
        lock (sync)
        {
            var shows = Read();
            var index = shows.FindIndex(s => s.Show.Id == show.Show.Id);
            if (index >= 0)
                shows[index] = show;
            else
                shows.Add(show);
            Write(shows);
        }

        Changed?.Invoke(this, EventArgs.Empty);
    }

    public void RemoveShows(IEnumerable<Guid> showIds)
    {
        var ids = showIds.ToHashSet();
        lock (sync)
            Write(Read().Where(s => !ids.Contains(s.Show.Id)).ToList());
        Changed?.Invoke(this, EventArgs.Empty);
    }
}

public sealed class TimeRange
{
    public TimeRange(DateTime? startTime, DateTime? endTime)
    {
        HasStart = startTime.HasValue;
        HasEnd = endTime.HasValue;
        StartTime = startTime ?? DateTime.MinValue;
        EndTime = endTime ?? DateTime.MaxValue;
    }

    public bool HasStart { get; }
    public DateTime StartTime { get; }
    public bool HasEnd { get; }
    public DateTime EndTime { get; }
}

/// <summary>One upcoming run of a show; the range is in UTC.</summary>
public sealed record MonitoredShowEvent(string Filepath, string Name, ScheduleType ScheduleType, TimeRange Range);

public sealed class ScheduleChangedEventArgs : EventArgs
{
}

public interface IShowScheduler
{
    event EventHandler<ScheduleChangedEventArgs>? ScheduleChanged;
    IPlayer Player { get; }
    IEnumerable<MonitoredShowEvent> GetUpcomingShows(DateTime from, DateTime to);
}

public sealed class ShowScheduler : IShowScheduler, IDisposable
{
    private readonly PlayerLog log;
    private readonly IScheduleRepository repository;
    private readonly Timer timer;
    private readonly object sync = new();
    private (string Filepath, DateTime Start)? started;

    public ShowScheduler(PlayerLog log, ILORActivation activation, IPlayer player, IScheduleRepository repository)
    {
        this.log = log;
        this.repository = repository;
        Player = player;
        repository.Changed += (_, _) =>
        {
            ScheduleChanged?.Invoke(this, new ScheduleChangedEventArgs());
            CheckSchedule();
        };
        timer = new Timer(_ => CheckSchedule(), null, TimeSpan.Zero, TimeSpan.FromSeconds(1));
    }

    public event EventHandler<ScheduleChangedEventArgs>? ScheduleChanged;

    public IPlayer Player { get; }

    /// <summary>Runs of active shows that overlap the given local-time window, in start order.</summary>
    public IEnumerable<MonitoredShowEvent> GetUpcomingShows(DateTime from, DateTime to)
    {
        var runs = new List<(DateTime Start, DateTime End, ShowInfo Show)>();
        foreach (var show in repository.GetScheduledShows().Where(s => s.IsActive))
        {
            for (var day = DateOnly.FromDateTime(from).AddDays(-1); day <= DateOnly.FromDateTime(to); day = day.AddDays(1))
            {
                foreach (var entry in show.ScheduleEntries)
                {
                    if (entry.OccurrenceOn(day) is { } run && run.End > from && run.Start < to)
                        runs.Add((run.Start, run.End, show.Show));
                }
            }
        }

        return runs.OrderBy(r => r.Start).Select(r => new MonitoredShowEvent(r.Show.Filepath, r.Show.Name,
            ScheduleType.Scheduled, new TimeRange(r.Start.ToUniversalTime(), r.End.ToUniversalTime()))).ToList();
    }

    /// <summary>Hands the show due now to the player once per run; an on-demand show keeps playing.</summary>
    private void CheckSchedule()
    {
        lock (sync)
        {
            var now = DateTime.Now;
            var due = GetUpcomingShows(now, now.AddSeconds(1)).FirstOrDefault(s => s.Range.StartTime.ToLocalTime() <= now);
            if (due == null || started == (due.Filepath, due.Range.StartTime))
                return;
            if (Player.ActiveShow is { } active && (active.Monitoring.ScheduleType == ScheduleType.OnDemand || active.Filepath == due.Filepath))
                return;
            started = (due.Filepath, due.Range.StartTime);
            log.Add(nameof(ShowScheduler), $"Starting scheduled show {due.Name}");
            Player.PlayShow(due.Filepath, ScheduleType.Scheduled, due.Range.StartTime.ToLocalTime(), due.Range.EndTime.ToLocalTime(), StopOption.NormalStop);
        }
    }

    public void Dispose() => timer.Dispose();
}

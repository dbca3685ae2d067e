// Replacement for the types of the maker's sequence player library (ZenriVel.PlayerLib):
// options, states, queue items and the status the player reports.
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using ZenriVel.DotNetShared.Shows;

namespace ZenriVel.PlayerLib;

public static class Global
{
    public static ILoggerFactory LogFactory { get; set; } = NullLoggerFactory.Instance;
}

/// <summary>NormalStop ends the current sequence now (a show then plays its shutdown playlist);
/// AfterCurrentSequence waits for the current sequence to end; Immediately stops everything.</summary>
public enum StopOption
{
    NormalStop,
    AfterCurrentSequence,
    Immediately
}

public enum PlaybackState
{
    Stopped,
    Playing,
    Pausing,
    Paused
}

public enum PlaySource
{
    Request,
    Show,
    Cue,
    Override
}

public enum PauseMode
{
    None,
    Pause
}

public enum QueueLocation
{
    Next,
    End
}

public enum LoaderLOROrDMX
{
    DMX = 0,
    LOR = 1,
    eLOR18 = 2,
    eLOR20 = 3
}

/// <summary>One sequence to play, with its repeats and marks.</summary>
public sealed class PlayOptions
{
    public PlayOptions(string filepath)
    {
        Filepath = filepath;
    }

    public string Filepath { get; }
    public PlaySource Source { get; init; } = PlaySource.Request;
    public bool LightsOffAtEnd { get; init; } = true;
    public int RepeatTimes { get; init; } = 1;
    public TimeSpan? MarkIn { get; init; }
    public TimeSpan? MarkOut { get; init; }
}

/// <summary>The view of a queued sequence that the REST API sends.</summary>
public interface IPlayerItemRestApi
{
    Guid Id { get; }
    string Name { get; }
    string Filepath { get; }
    TimeSpan PlaybackDuration { get; }
}

public interface IPlayerItem
{
    Guid Id { get; }
    Guid ItemId { get; }
    string Name { get; }
    string Filepath { get; }
    string MediaFilepath { get; }
    bool HasMediaFile { get; }
    PlaySource Source { get; }
    TimeSpan PlaybackDuration { get; }
    TimeSpan PlaybackPosition { get; }
    DateTime UtcStartTime { get; }
    PauseMode StartPauseMode { get; }
    PauseMode EndPauseMode { get; }
    bool HasError { get; }
    string ErrorText { get; }
    bool IsInitialized { get; }
    int InitializePercentComplete { get; }
}

/// <summary>Marks a queue entry that is a pause between sequences.</summary>
public interface IPlayerTimeDelay : IPlayerItem
{
}

public sealed class ShowMonitoring
{
    public ShowMonitoring(ScheduleType scheduleType)
    {
        ScheduleType = scheduleType;
    }

    public ScheduleType ScheduleType { get; }
}

public interface IPlayerShow
{
    string Filepath { get; }
    string Name { get; }
    DateTime? StartTime { get; }
    DateTime? EndTime { get; }
    bool IsShuttingDown { get; }
    bool IsInitialized { get; }
    bool IsInterrupted { get; }
    bool IsPaused { get; }
    bool IsStopped { get; }
    bool HasStarted { get; }
    bool IsWaitingForStartTrigger { get; }
    double InitializePercentComplete { get; }
    bool HasError { get; }
    string ErrorText { get; }
    string WarningText { get; }
    bool HasVideoMedia { get; }
    ShowMonitoring Monitoring { get; }
    IEnumerable<IPlayerItem> MusicalSequences { get; }
}

public sealed class SequencePlayerStatusUpdatedEventArgs : EventArgs
{
    public int VolumePercentage { get; init; }
    public bool IsMuted { get; init; }
    public int DimmingPercentage { get; init; }
    public bool IsLooping { get; init; }
    public PlaybackState PlaybackState { get; init; }
    public StopOption? PendingStopOption { get; init; }
    public IPlayerShow? ActiveShow { get; init; }
    public ICollection<IPlayerItem> NowPlaying { get; init; } = Array.Empty<IPlayerItem>();
    public ICollection<IPlayerItem> QueuedToPlay { get; init; } = Array.Empty<IPlayerItem>();
}

public sealed class ShowEventArgs : EventArgs
{
    public ShowEventArgs(IPlayerShow show)
    {
        Show = show;
    }

    public IPlayerShow Show { get; }
}

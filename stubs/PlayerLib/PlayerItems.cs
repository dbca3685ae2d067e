// Queue entries and shows of the stand-in sequence player (ZenriVel.PlayerLib): durations and
// media come from the sequence files through the sequence-file replacement.
using ZenriVel.DotNetShared;
using ZenriVel.DotNetShared.Shows;
using ZenriVel.Sequence;

namespace ZenriVel.PlayerLib;

internal sealed class PlayerItem : IPlayerItem, IPlayerItemRestApi
{
    public PlayerItem(PlayOptions options)
    {
        Options = options;
        Id = Guid.NewGuid();
        ItemId = Guid.NewGuid();
        Filepath = options.Filepath;
        Name = Path.GetFileNameWithoutExtension(options.Filepath);
        RepeatsLeft = Math.Max(options.RepeatTimes, 1);
        var result = new LORResult();
        if (!File.Exists(options.Filepath))
            result.AddError("Sequence file not found: " + options.Filepath);
        else
        {
            var info = new SequenceInfo(options.Filepath, result);
            var length = TimeSpan.FromMilliseconds(info.TotalCentiseconds * 10);
            PlaybackDuration = (options.MarkOut ?? length) - (options.MarkIn ?? TimeSpan.Zero);
            MediaFilepath = LORPath.Instance.ResolveFilePath(info.MediaFile, PathIds.SongLibraryPath);
        }

        HasMediaFile = File.Exists(MediaFilepath);
        HasError = result.HasErrors;
        ErrorText = result.AllErrors;
    }

    public PlayOptions Options { get; }
    public Guid Id { get; private set; }
    public Guid ItemId { get; }
    public string Name { get; }
    public string Filepath { get; }
    public string MediaFilepath { get; } = string.Empty;
    public bool HasMediaFile { get; }
    public PlaySource Source => Options.Source;
    public TimeSpan PlaybackDuration { get; }
    public TimeSpan PlaybackPosition { get; set; }
    public DateTime UtcStartTime { get; set; } = DateTime.MinValue;
    public PauseMode StartPauseMode => PauseMode.None;
    public PauseMode EndPauseMode => PauseMode.None;
    public bool HasError { get; }
    public string ErrorText { get; }
    public bool IsInitialized => true;
    public int InitializePercentComplete => 100;
    public int RepeatsLeft { get; set; }

    /// <summary>A new queue entry for the same sequence.</summary>
    public PlayerItem Copy()
    {
        var copy = (PlayerItem)MemberwiseClone();
        copy.Id = Guid.NewGuid();
        copy.PlaybackPosition = TimeSpan.Zero;
        copy.UtcStartTime = DateTime.MinValue;
        copy.RepeatsLeft = Math.Max(Options.RepeatTimes, 1);
        return copy;
    }

    public PlayerItem Snapshot() => (PlayerItem)MemberwiseClone();
}

internal sealed class PlayerShow : IPlayerShow
{
    public PlayerShow(string filepath, ScheduleType scheduleType, DateTime? startTime, DateTime? endTime, StopOption endStopOption)
    {
        Filepath = filepath;
        Name = Path.GetFileNameWithoutExtension(filepath);
        Monitoring = new ShowMonitoring(scheduleType);
        StartTime = startTime;
        EndTime = endTime;
        EndStopOption = endStopOption;
        try
        {
            var show = Show.FromFile(filepath);
            Startup = Items(show.Startup, PlaySource.Show);
            Main = Items(show.Main, PlaySource.Show).Concat(Items(show.Musical, PlaySource.Show)).ToList();
            Shutdown = Items(show.Shutdown, PlaySource.Show);
            MusicalItems = Items(show.Musical, PlaySource.Show);
            Groups = show.InteractiveGroups.ToList();
            StartupType = show.StartupType;
            StartupTrigger = show.StartupTrigger;
        }
        catch (Exception e)
        {
            HasError = true;
            ErrorText = $"Cannot load show {filepath}: {e.Message}";
        }

        IsInitialized = true;
        HasVideoMedia = Startup.Concat(Main).Concat(Shutdown).Any(i => i.MediaFilepath.IsVideoFile());
    }

    private static List<PlayerItem> Items(IPlaylist playlist, PlaySource source) =>
        playlist.Filenames.Select(f => new PlayerItem(new PlayOptions(f) { Source = source, LightsOffAtEnd = playlist.LightsOffAtEnd })).ToList();

    public List<PlayerItem> Startup { get; } = new();
    public List<PlayerItem> Main { get; } = new();
    public List<PlayerItem> Shutdown { get; } = new();
    public List<PlayerItem> MusicalItems { get; } = new();
    public List<InteractiveGroup> Groups { get; } = new();
    public ShowStartupType StartupType { get; }
    public Trigger? StartupTrigger { get; }
    public StopOption EndStopOption { get; }

    public string Filepath { get; }
    public string Name { get; }
    public DateTime? StartTime { get; set; }
    public DateTime? EndTime { get; set; }
    public bool IsShuttingDown { get; set; }
    public bool IsInitialized { get; }
    public bool IsInterrupted { get; set; }
    public bool IsPaused { get; set; }
    public bool IsStopped { get; set; }
    public bool HasStarted { get; set; }
    public bool IsWaitingForStartTrigger { get; set; }
    public double InitializePercentComplete => 100;
    public bool HasError { get; }
    public string ErrorText { get; } = string.Empty;
    public string WarningText => string.Empty;
    public bool HasVideoMedia { get; }
    public ShowMonitoring Monitoring { get; }
    public IEnumerable<IPlayerItem> MusicalSequences => MusicalItems;

    public PlayerShow Snapshot() => (PlayerShow)MemberwiseClone();
}

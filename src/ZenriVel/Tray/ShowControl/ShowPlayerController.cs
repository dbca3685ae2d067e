/*
 * Wraps the bootstrap's sequence player for the tray UI and for cloud commands. The constructor
 * mirrors the player log into LogItems, forwards the override repository's events, and watches the
 * playing queue to link the playing cue row. It then restores the volume, dimmer, player mode and
 * last cue show from the tray settings. Transport and queue calls pass straight to IPlayer, while
 * levels, mode, the on-demand show and the cue file are written to the settings as they change.
 * RunCommand maps cloud command names onto the same members, and Dispose removes the handlers the
 * constructor added.
 */
using System.Collections.ObjectModel;
using System.Net;
using System.Text.Json;
using System.Xml;
using Microsoft.Extensions.Logging;
using ZenriVel.DotNetShared;
using ZenriVel.DotNetShared.Shows;
using ZenriVel.PlayerLib;
using ZenriVel.PlayerLib.Timecode;
using ZenriVel.Tray.MobileComm;
using ZenriVel.Tray.Sequences;
using ZenriVel.UI.Threading;

namespace ZenriVel.Tray.ShowControl;

/// <summary>
/// Drives the sequence player: transport, queue, levels, on-demand shows, live cues and schedule
/// overrides. Levels and the player mode are kept in the tray settings.
/// </summary>
public sealed class ShowPlayerController : IShowPlayerController, IPlayerController, IDisposable
{
    private readonly ILogger? _logger;
    private readonly IBootstrapController _bootstrap;
    private readonly ShowPlayerStatus _status;
    private readonly ObservableCollection<LogItem> _logItems = new();
    /// <summary>
    /// This flag is kept only here and not in the settings; it reflects the last Mute or Unmute
    /// call made through this controller.
    /// </summary>
    private bool _isMuted;
    /// <summary>
    /// The row last started through PlayCue; PlayingQueueChanged gives only this row a queue item.
    /// </summary>
    private CueListItem? _playingCue;

    public ShowPlayerController(ILogger? logger, IBootstrapController bootstrapController)
    {
        _logger = logger;
        _bootstrap = bootstrapController;
        // The status reads from the scheduler, the player and the meta provider.
        _status = new ShowPlayerStatus(_bootstrap.ShowScheduler, Player, _bootstrap.SequenceMetaProvider);

        // Entries logged before construction are copied directly; later ones arrive through
        // MessageAdded on the UI dispatcher.
        foreach (var entry in _bootstrap.PlayerLog.Messages)
            _logItems.Add(new LogItem(entry));
        _bootstrap.PlayerLog.MessageAdded += PlayerLogMessageAdded;
        _bootstrap.PlayerLog.MessagesCleared += PlayerLogMessagesCleared;

        Overrides.Added += OverridesAdded;
        Overrides.Updated += OverridesUpdated;
        Overrides.Removed += OverridesRemoved;
        ((System.Collections.Specialized.INotifyCollectionChanged)_status.PlayingQueue.Items).CollectionChanged += PlayingQueueChanged;

        // The saved levels are applied to the player at start.
        Player.SetVolume(Settings.AudioVolume);
        Player.SetDimming(Settings.MasterDimmer);
        // A missing or unknown mode string falls back to Show. SetPlayerMode also writes the mode
        // back and sets the timecode mode.
        SetPlayerMode(Enum.TryParse(Settings.LastPlayerMode, out PlayerMode mode) ? mode : PlayerMode.Show);

        // No window here opens a cue show, so the one loaded last is loaded again; one that
        // cannot be read is logged and left out.
        try
        {
            // A missing file is skipped without a warning.
            if (File.Exists(Settings.LastCueFile))
                LoadCueShow(Settings.LastCueFile);
        }
        catch (Exception e) when (e is XmlException or FormatException or IOException)
        {
            _logger?.LogWarning(e, "Cannot load the cue show {File}", Settings.LastCueFile);
        }
    }

    private IPlayer Player => _bootstrap.SequencePlayer;

    private TraySettings Settings => _bootstrap.TraySettings.Settings;

    private IScheduleShowOverrideRepository Overrides => _bootstrap.OverrideSequencesRepository;

    public IShowPlayerStatus Status => _status;

    public ObservableCollection<LogItem> LogItems => _logItems;

    /// <summary>
    /// Empty until an on-demand show has been set.
    /// </summary>
    public string LastOnDemandShowFilepath => Settings.LastShowOnDemand ?? string.Empty;

    public bool SupportsLiveShows => true;

    public string LastCueFileDirectory
    {
        get => Settings.LastCueFileDirectory ?? string.Empty;
        set => Settings.LastCueFileDirectory = value;
    }

    public string SequenceFolder => _bootstrap.LORPath.GetDirectory(PathIds.Sequences) ?? string.Empty;

    public ISequenceMetaProvider SequenceMetaProvider => _bootstrap.SequenceMetaProvider;

    public int Volume
    {
        get => Settings.AudioVolume;
        set => SetVolume(value);
    }

    public int MasterDimmer
    {
        get => Settings.MasterDimmer;
        set => SetDimming(value);
    }

    public bool IsMuted
    {
        get => _isMuted;
        set
        {
            // Mute and Unmute keep the flag and the player in step.
            if (value)
                Mute();
            else
                Unmute();
        }
    }

    public event EventHandler<ScheduledShowOverrideChangedEventArgs>? ScheduledShowOverridesAdded;
    public event EventHandler<ScheduledShowOverrideChangedEventArgs>? ScheduledShowOverridesUpdated;
    public event EventHandler<ScheduledShowOverrideChangedEventArgs>? ScheduledShowOverridesRemoved;

    public void ClearLog() => _bootstrap.PlayerLog.Clear();

    public string GetFormattedLogText() => _bootstrap.PlayerLog.GetSpreadSheetString();

    public void AddOrUpdateShowOverride(ScheduledShowOverride showOverride) => Overrides.AddOrUpdate(showOverride);

    public void RemoveShowOverrides(IEnumerable<Guid> showOverrideIds) => Overrides.Remove(showOverrideIds);

    public IEnumerable<ScheduledShowOverride> GetShowOverrides() => Overrides.GetAll();

    /// <summary>
    /// Plays an override's sequences: PlayImmediately cuts in now, PlayNext queues them next.
    /// </summary>
    public void PlayOverride(Guid overrideId)
    {
        // An unknown id does nothing.
        var showOverride = GetShowOverrides().FirstOrDefault(o => o.Id == overrideId);
        if (showOverride == null)
            return;

        // Each sequence is repeated RunTimes times, at least once; for example, RunTimes 0 or 1
        // gives one entry and 3 gives three. Enumerable.Repeat yields the same PlayOptions object
        // for each copy.
        var sequences = showOverride.Sequences.SelectMany(s => Enumerable.Repeat(new PlayOptions(s.Filepath)
        {
            Source = PlaySource.Override,
            LightsOffAtEnd = s.LightsOffAtEnd,
            RepeatTimes = s.RepeatTimes,
            MarkIn = s.MarkIn,
            MarkOut = s.MarkOut
        }, Math.Max(s.RunTimes, 1))).ToList();

        // Any type other than PlayImmediately is queued next.
        if (showOverride.Type == OverrideType.PlayImmediately)
            Interrupt(sequences, true);
        else
            Add(sequences, QueueLocation.Next);
    }

    /// <summary>
    /// The timecode modes also set the sync mode and switch the timecode sender or receiver.
    /// </summary>
    public void SetPlayerMode(PlayerMode playerMode)
    {
        // Only the two timecode modes set a sync mode; every other mode maps to SyncMode.None.
        _status.PlayerMode = playerMode;
        _status.SyncMode = playerMode switch
        {
            PlayerMode.TimecodeLeader => SyncMode.Leader,
            PlayerMode.TimecodeFollower => SyncMode.Follower,
            _ => SyncMode.None
        };
        Settings.LastPlayerMode = playerMode.ToString();
        // The timecode controller follows the sync mode just set, so Show and other modes switch
        // timecode off.
        _bootstrap.TimecodeController.SetMode(_status.SyncMode switch
        {
            SyncMode.Leader => TimecodeMode.Leader,
            SyncMode.Follower => TimecodeMode.Follower,
            _ => TimecodeMode.None
        });
    }

    public void Stop() => Stop(StopOption.NormalStop);

    public void Stop(StopOption stopOption) => Player.Stop(stopOption);

    public void Play(IReadOnlyCollection<PlayOptions> sequenceFiles) => Player.Play(sequenceFiles);

    public void Interrupt(IReadOnlyCollection<PlayOptions> sequenceFiles, bool playingStartsNext) =>
        Player.Interrupt(sequenceFiles, playingStartsNext);

    public void Add(IReadOnlyCollection<PlayOptions> sequenceFiles, QueueLocation location) => Player.Add(sequenceFiles, location);

    public void Remove(IEnumerable<Guid> playbackIds) => Player.Remove(playbackIds);

    public void Move(IEnumerable<Guid> playbackIds, QueueLocation location) => Player.Move(playbackIds, location);

    public void Copy(IEnumerable<Guid> playbackIds, QueueLocation location) => Player.Copy(playbackIds, location);

    public void Clear() => Player.Clear();

    public void Pause(StopOption stopOption) => Player.Pause(stopOption);

    public void Resume() => Player.Resume();

    public void Next() => Player.Next();

    public void Previous() => Player.Previous();

    public void Loop() => Player.Loop();

    public void Unloop() => Player.Unloop();

    public void SetCurrentShowEndTime(DateTime? time) => Player.SetShowEndTime(time);

    public void SetVolume(int volumeLevel)
    {
        // The value is stored first and then the stored value goes to the player; no range is
        // enforced here.
        Settings.AudioVolume = volumeLevel;
        Player.SetVolume(Settings.AudioVolume);
    }

    public void Mute()
    {
        _isMuted = true;
        Player.Mute();
    }

    public void Unmute()
    {
        _isMuted = false;
        Player.Unmute();
    }

    public void SetDimming(int dimmingLevel)
    {
        Settings.MasterDimmer = dimmingLevel;
        Player.SetDimming(Settings.MasterDimmer);
    }

    public void SetOnDemandShow(StopOption stopOption, string showFilepath, DateTime? start, DateTime? end)
    {
        // The path is remembered before playing, so LastOnDemandShowFilepath reflects the request
        // even if the player rejects it.
        Settings.LastShowOnDemand = showFilepath;
        Player.PlayShow(showFilepath, ScheduleType.OnDemand, start, end, stopOption);
    }

    /// <summary>
    /// Plays the cue now, in place of whatever plays; the cue is marked playing once the player
    /// reports its sequence.
    /// </summary>
    public void PlayCue(CueListItem item)
    {
        var cue = item.Cue;
        Player.Play(new[]
        {
            new PlayOptions(cue.Filepath)
            {
                Source = PlaySource.Cue,
                LightsOffAtEnd = cue.LightsOffAtEnd,
                RepeatTimes = cue.RepeatTimes,
                MarkIn = cue.MarkIn,
                MarkOut = cue.MarkOut
            }
        });
        // Remembered so PlayingQueueChanged can hand this row the queue item of the cue sequence.
        _playingCue = item;
    }

    private void PlayingQueueChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        // The first queue item that came from a cue goes to _playingCue's row and every other row
        // gets null, so a cue that leaves the queue loses its item.
        var playing = _status.PlayingQueue.Items.FirstOrDefault(i => i.SequenceSource == PlaySource.Cue);
        foreach (var cue in _status.CueList)
            cue.PlayItem = cue == _playingCue ? playing : null;
    }

    /// <summary>
    /// Plays the first active cue after the playing one, or the first active cue.
    /// </summary>
    public void PlayNextCue()
    {
        // With no cue playing, IndexOf receives null and returns -1, so the search starts at the
        // first row. For example, with row 2 playing and row 3 inactive, row 4 plays; after the
        // last row, nothing plays.
        var playing = _status.CueList.IndexOf(_status.CueList.FirstOrDefault(c => c.IsPlaying)!);
        var next = _status.CueList.Skip(playing + 1).FirstOrDefault(c => c.Cue.IsActive);
        if (next != null)
            PlayCue(next);
    }

    /// <summary>
    /// Loads a cue show into the cue list, one numbered row per cue, and remembers the file and
    /// its folder.
    /// </summary>
    public void LoadCueShow(string filepath)
    {
        // The file is loaded first, so a load that throws leaves the settings and the cue list
        // unchanged.
        var cueShow = CueShow.Load(filepath);
        LastCueFileDirectory = Path.GetDirectoryName(filepath) ?? string.Empty;
        Settings.LastCueFile = filepath;
        _status.CueList.Clear();
        // Rows are numbered from 1 in file order.
        var number = 1;
        foreach (var cue in cueShow.Cues)
        {
            var item = new CueListItem(cue) { Number = number++ };
            var meta = SequenceMetaProvider.GetSequenceMeta(cue.Filepath);
            // The meta gets its values on the UI dispatcher, so the duration is read there after them.
            UIDispatcher.QueueAction(() => item.Duration = meta.Duration, UIDispatcherPriority.Normal);
            _status.CueList.Add(item);
        }
    }

    /// <summary>
    /// Runs a show player command from the cloud relay. Each command names the member it calls;
    /// its arguments are properties of the request. An unknown command or a bad argument answers
    /// with an error code.
    /// </summary>
    public ResponseMessage? RunCommand(string command, JsonElement request)
    {
        var response = new ResponseMessage(Category.Player, command);
        try
        {
            // The helpers read properties only when a command needs them. A missing property
            // throws KeyNotFoundException, a wrong JSON kind throws InvalidOperationException, a
            // bad Guid or date throws FormatException, and an unknown enum name throws
            // ArgumentException; all of these become BadRequest. Enum names are matched
            // case-insensitively.
            StopOption Option() => Enum.Parse<StopOption>(request.GetProperty("StopOption").GetString()!, true);
            // An absent property or a non-string value such as JSON null yields null, which clears
            // the end time or leaves a start or end unset.
            DateTime? Time(string name) => request.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String
                ? value.GetDateTime()
                : null;
            PlayOptions[] Files() => request.GetProperty("Filepaths").EnumerateArray().Select(f => new PlayOptions(f.GetString()!)).ToArray();
            Guid[] Ids() => request.GetProperty("Ids").EnumerateArray().Select(i => i.GetGuid()).ToArray();
            QueueLocation Location() => Enum.Parse<QueueLocation>(request.GetProperty("Location").GetString()!, true);

            switch (command)
            {
                // The stop option is optional and defaults to a normal stop.
                case nameof(Stop): Stop(request.TryGetProperty("StopOption", out _) ? Option() : StopOption.NormalStop); break;
                case nameof(Pause): Pause(Option()); break;
                case nameof(Resume): Resume(); break;
                case nameof(Next): Next(); break;
                case nameof(Previous): Previous(); break;
                case nameof(Loop): Loop(); break;
                case nameof(Unloop): Unloop(); break;
                case nameof(Mute): Mute(); break;
                case nameof(Unmute): Unmute(); break;
                case nameof(Clear): Clear(); break;
                case nameof(Play): Play(Files()); break;
                case nameof(Interrupt): Interrupt(Files(), request.GetProperty("PlayingStartsNext").GetBoolean()); break;
                case nameof(Add): Add(Files(), Location()); break;
                case nameof(Remove): Remove(Ids()); break;
                case nameof(Move): Move(Ids(), Location()); break;
                case nameof(Copy): Copy(Ids(), Location()); break;
                case nameof(ClearLog): ClearLog(); break;
                // The only command here whose result goes into the response data.
                case nameof(GetFormattedLogText): response.Response.Data.Add("Log", GetFormattedLogText()); break;
                case nameof(PlayNextCue): PlayNextCue(); break;
                case nameof(SetVolume): SetVolume(request.GetProperty("Volume").GetInt32()); break;
                case nameof(SetDimming): SetDimming(request.GetProperty("Dimming").GetInt32()); break;
                case nameof(SetPlayerMode): SetPlayerMode(Enum.Parse<PlayerMode>(request.GetProperty("PlayerMode").GetString()!, true)); break;
                case nameof(SetCurrentShowEndTime): SetCurrentShowEndTime(Time("EndTime")); break;
                case nameof(SetOnDemandShow):
                    SetOnDemandShow(Option(), request.GetProperty("Filepath").GetString()!, Time("Start"), Time("End"));
                    break;
                case nameof(PlayOverride): PlayOverride(request.GetProperty("Id").GetGuid()); break;
                // The cue is looked up by its Id in the loaded list; an unknown id answers
                // NotFound.
                case nameof(PlayCue):
                    var id = request.GetProperty("Id").GetGuid();
                    var cue = _status.CueList.FirstOrDefault(c => c.Cue.Id == id);
                    if (cue == null)
                        response.Response.Code = HttpStatusCode.NotFound;
                    else
                        PlayCue(cue);
                    break;
                // Unknown command names answer NotFound rather than BadRequest.
                default:
                    response.Response.Code = HttpStatusCode.NotFound;
                    break;
            }
        }
        catch (Exception e) when (e is KeyNotFoundException or InvalidOperationException or FormatException or ArgumentException)
        {
            _logger?.LogWarning(e, "Bad show player command {Command}", command);
            response.Response.Code = HttpStatusCode.BadRequest;
        }

        // Every command that completes, and every one that fails with a caught exception, returns
        // this response.
        return response;
    }

    private void PlayerLogMessageAdded(object? sender, Log.Entry entry)
    {
        // The log item is added on the UI dispatcher so LogItems changes there.
        UIDispatcher.QueueAction(() => _logItems.Add(new LogItem(entry)), UIDispatcherPriority.Normal);
    }

    private void PlayerLogMessagesCleared(object? sender, EventArgs e)
    {
        UIDispatcher.QueueAction(() => _logItems.Clear(), UIDispatcherPriority.Normal);
    }

    private void OverridesAdded(object? sender, ScheduledShowOverrideChangedEventArgs e) => ScheduledShowOverridesAdded?.Invoke(this, e);

    private void OverridesUpdated(object? sender, ScheduledShowOverrideChangedEventArgs e) => ScheduledShowOverridesUpdated?.Invoke(this, e);

    private void OverridesRemoved(object? sender, ScheduledShowOverrideChangedEventArgs e) => ScheduledShowOverridesRemoved?.Invoke(this, e);

    /// <summary>
    /// Removes every handler the constructor added, so the log, the repository and the queue no
    /// longer reference this controller.
    /// </summary>
    public void Dispose()
    {
        _bootstrap.PlayerLog.MessageAdded -= PlayerLogMessageAdded;
        _bootstrap.PlayerLog.MessagesCleared -= PlayerLogMessagesCleared;
        Overrides.Added -= OverridesAdded;
        Overrides.Updated -= OverridesUpdated;
        Overrides.Removed -= OverridesRemoved;
        ((System.Collections.Specialized.INotifyCollectionChanged)_status.PlayingQueue.Items).CollectionChanged -= PlayingQueueChanged;
        _status.Dispose();
    }
}

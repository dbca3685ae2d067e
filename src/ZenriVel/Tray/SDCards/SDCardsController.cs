/*
 * Edits one memory-card show slot at a time and writes it to the selected drive. The constructor
 * creates the eight slots, the day schedule and the playlist, and ResetShow fills the defaults.
 * SetSelectedShowAsync resets and then loads the slot's file through ApplyConfig, and
 * WriteSingleSD builds an SDCardShowConfig from the current properties and saves it. The director
 * generation gates triggers, schedules and round robin, and changing it moves PlayType and
 * ScheduleType back into range. _directorPorts holds each director's port count, LayOutPorts
 * rebuilds PortAssignments from it, and UpdatePortAssignments fills those ports from the networks
 * the playlist uses.
 */
using System.Collections.ObjectModel;
using System.Xml;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.Logging;
using ZenriVel.DotNetShared;
using ZenriVel.Tray.Shows;

namespace ZenriVel.Tray.SDCards;

/// <summary>
/// Builds memory-card shows for the stand-alone director. Each show slot is one file on the card,
/// show{n}.lms, holding the director's 512-byte header and the XML config the editor reads back
/// (see <see cref="SDCardShowConfig"/>).
/// </summary>
public sealed partial class SDCardsController : ObservableObject, ISDCardsController
{
    /// <summary>
    /// Slots are numbered 1 to ShowCount, and MaxTrigger reuses this count, so with G3 or newer
    /// there are eight triggers.
    /// </summary>
    private const int ShowCount = 8;
    // The header holds four port speeds and four port protocols for a director.
    private const int DefaultPortCount = 4;

    private readonly ILogger? _logger;
    private readonly IBootstrapController _bootstrap;
    private SDCardShow _selectedShow;
    private string _selectedDrivePath = string.Empty;
    private DirectorKind _directorKind;
    private DirectorGen _directorGen;
    private RepeatOption[] _repeatOptions = Array.Empty<RepeatOption>();
    // Port count of each director, first director first.
    private List<int> _directorPorts = new();

    [ObservableProperty]
    private bool _isNewShow = true;
    [ObservableProperty]
    private SDPlayType _playType;
    [ObservableProperty]
    private SDScheduleType _scheduleType;
    [ObservableProperty]
    private SDBetweenShows _betweenShows;
    [ObservableProperty]
    private string _fillerSequencePath = string.Empty;
    [ObservableProperty]
    private string _startSequencePath = string.Empty;
    [ObservableProperty]
    private bool _lockStep;
    [ObservableProperty]
    private bool _setTime;
    [ObservableProperty]
    private bool _stripMp3Tags;
    [ObservableProperty]
    private bool _lightsOffAtEnd;
    [ObservableProperty]
    private bool _interruptible;
    [ObservableProperty]
    private TimeSpan _setTimeOfDay;
    [ObservableProperty]
    private DayOfWeek _setTimeDayOfWeek;

    public SDCardsController(ILogger? logger, IBootstrapController bootstrapController)
    {
        _logger = logger;
        _bootstrap = bootstrapController;
        Playlist = new Playlist(_bootstrap.SequenceMetaProvider, PlaylistType.Musical, UI.Properties.Resources.SequencesTitle);
        Schedule = Enum.GetValues<DayOfWeek>().Select(d => new DaySchedule(d)).ToArray();
        CardShows = Enumerable.Range(1, ShowCount).Select(n => new SDCardShow(n)).ToArray();
        _selectedShow = CardShows[0];
        // The field is set directly, not through the property, so BuildRepeatOptions sees the
        // saved generation without raising change events or writing the settings back.
        _directorGen = Settings.DirectorGen;
        _repeatOptions = BuildRepeatOptions();
        // ResetShow applies the same generation again through the property; because the value is
        // unchanged, SetProperty returns false and nothing is coerced.
        ResetShow();
    }

    public event EventHandler? DrivesChanged;
    public event EventHandler? ScheduleSelectionChanged;
    public event EventHandler? CardShowListUpdated;
    public event EventHandler? AssignedPortsChanged;

    /// <summary>
    /// Returns null when the controller was built without a logger; the ! only silences the
    /// nullable warning.
    /// </summary>
    public ILogger Logger => _logger!;

    public ObservableCollection<DriveItem> RemovableDrives { get; } = new();

    public string SelectedDrivePath
    {
        get => _selectedDrivePath;
        private set => SetProperty(ref _selectedDrivePath, value);
    }

    public SDCardShow SelectedShow
    {
        get => _selectedShow;
        private set => SetProperty(ref _selectedShow, value);
    }

    public DirectorKind DirectorKind
    {
        get => _directorKind;
        set
        {
            // SetProperty returns false for an unchanged value, so the setting and the description
            // notification follow only real changes.
            if (SetProperty(ref _directorKind, value))
            {
                Settings.DirectorKind = value;
                OnPropertyChanged(nameof(DirectorDescription));
            }
        }
    }

    public int FirstDirectorPortCount
    {
        // ResetShow, which the constructor calls, leaves at least one entry: the saved counts or a
        // single director with DefaultPortCount ports.
        get => _directorPorts[0];
        set
        {
            if (_directorPorts[0] != value)
            {
                _directorPorts[0] = value;
                // Changing the count re-lays the ports and saves the layout. For example, going
                // from 4 to 2 drops ports 3 and 4 of director 1, while ports 1 and 2 keep their
                // assignments.
                LayOutPorts(true);
            }
        }
    }

    public string DirectorDescription => $"{DirectorKind} {DirectorGen}";

    public DirectorGen DirectorGen
    {
        get => _directorGen;
        set
        {
            if (!SetProperty(ref _directorGen, value))
            {
                return;
            }

            Settings.DirectorGen = value;
            // The options are rebuilt before ScheduleType is coerced. For example, a G4 show set
            // to round robin that is switched to G3 loses that option, and its ScheduleType
            // becomes SDContinuous.
            RepeatOptions = BuildRepeatOptions();
            // Options the new generation lacks fall back to ones every generation has.
            if (!CanHaveTrigger && PlayType is SDPlayType.SDShowTrigOpen or SDPlayType.SDShowTrigClosed
                || !CanHaveSchedule && PlayType == SDPlayType.SDShowSchedule)
            {
                // For example, going from G3 to G1 with a trigger or schedule play type leaves the
                // show playing always.
                PlayType = SDPlayType.SDShowAlways;
            }
            if (!CanPlayRoundRobin && ScheduleType == SDScheduleType.SDRoundrobin)
            {
                ScheduleType = SDScheduleType.SDContinuous;
            }
            // These computed properties have no backing fields, so their change notifications are
            // raised by hand whenever the generation changes.
            OnPropertyChanged(nameof(MaxTrigger));
            OnPropertyChanged(nameof(CanHaveTrigger));
            OnPropertyChanged(nameof(CanHaveSchedule));
            OnPropertyChanged(nameof(CanPlayRoundRobin));
            OnPropertyChanged(nameof(DirectorDescription));
        }
    }

    public Playlist Playlist { get; }

    public DaySchedule[] Schedule { get; }

    // The header marks a G1 card as plain, G3 as "G3 or newer" and G4 as linkable: triggers and
    // schedules come with G3, round robin (the schedule type added last) with G4. A trigger starts
    // the show of its number.
    public int MaxTrigger => CanHaveTrigger ? CardShows.Length : 0;

    public bool CanHaveTrigger => DirectorGen >= DirectorGen.G3;

    public bool CanHaveSchedule => DirectorGen >= DirectorGen.G3;

    public bool CanPlayRoundRobin => DirectorGen >= DirectorGen.G4;

    public RepeatOption[] RepeatOptions
    {
        get => _repeatOptions;
        private set => SetProperty(ref _repeatOptions, value);
    }

    public SDCardShow[] CardShows { get; }

    public ObservableCollection<DirectorPort> PortAssignments { get; } = new();

    // The bootstrap builds the speed list after this controller, so it is read on use.
    public List<LORSerialPortSpeedInfo> LORSerialPortSpeeds => _bootstrap.LORSerialPortSpeeds;

    public bool MultipleDirectors
    {
        // True once a second director exists; turning it off trims the list back to the first
        // director.
        get => _directorPorts.Count > 1;
        set
        {
            if (value == MultipleDirectors)
            {
                return;
            }
            if (value)
            {
                // Turning this on adds one director with four ports, and AddDirector saves the new
                // layout.
                AddDirector(DefaultPortCount);
                return;
            }
            // Only the first director's count is kept; LayOutPorts then rebuilds only the ports
            // that still exist, so other directors' assignments are dropped.
            _directorPorts.RemoveRange(1, _directorPorts.Count - 1);
            LayOutPorts(true);
        }
    }

    private TraySettings Settings => _bootstrap.TraySettings.Settings;

    public bool UpdateRemovableDrives(string selectedName)
    {
        RemovableDrives.Clear();
        // Only removable drives that report IsReady (media present) are listed. The selection is
        // restored by comparing drive names, such as the drive's root name.
        foreach (DriveInfo drive in DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.Removable && d.IsReady))
        {
            RemovableDrives.Add(new DriveItem(drive) { IsSelected = drive.Name == selectedName });
        }
        DrivesChanged?.Invoke(this, EventArgs.Empty);
        UpdateSelectedDrivePath();
        // The result tells the caller whether selectedName matched one of the drives just listed.
        return RemovableDrives.Any(d => d.IsSelected);
    }

    public void UpdateSelectedDrivePath()
    {
        // The folder named in the settings stands in for the card drive where no removable drive
        // exists.
        SelectedDrivePath = RemovableDrives.FirstOrDefault(d => d.IsSelected)?.DriveInfo.RootDirectory.FullName
            ?? (RemovableDrives.Count == 0 ? Settings.SDCardFolder : null)
            ?? string.Empty;
        foreach (SDCardShow show in CardShows)
        {
            // Each slot rechecks its file under the new path, so Exists and Filepath follow the
            // selected drive.
            show.RefreshFileStatus(SelectedDrivePath);
        }
        CardShowListUpdated?.Invoke(this, EventArgs.Empty);
    }

    public void ResetShow()
    {
        // The kind and generation come back from the settings first. Setting DirectorGen may
        // coerce PlayType, but the next lines overwrite it anyway.
        DirectorKind = Settings.DirectorKind;
        DirectorGen = Settings.DirectorGen;
        PlayType = SDPlayType.SDShowAlways;
        ScheduleType = SDScheduleType.SDContinuous;
        BetweenShows = SDBetweenShows.SDBetweenOff;
        Interruptible = false;
        StartSequencePath = string.Empty;
        FillerSequencePath = string.Empty;
        Playlist.Sequences.Clear();
        foreach (DaySchedule day in Schedule)
        {
            // Every day gets a default window from 17:00 to 22:00 and is left unselected.
            day.StartTime = TimeSpan.FromHours(17);
            day.EndTime = TimeSpan.FromHours(22);
        }
        SetAllSelectedDays(false);
        // ToList makes a copy, so later edits change the settings only when LayOutPorts(true)
        // saves them.
        _directorPorts = Settings.DirectorPorts.Count > 0 ? Settings.DirectorPorts.ToList() : new List<int> { DefaultPortCount };
        // Clearing first means LayOutPorts recreates every port empty, and passing false keeps the
        // settings' layout unchanged.
        PortAssignments.Clear();
        LayOutPorts(false);
        IsNewShow = true;
    }

    public void SetAllSelectedDays(bool isSelected)
    {
        foreach (var day in Schedule)
            day.IsSelected = isSelected;
        ScheduleSelectionChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Selects a show slot and fills the options from its file on the card, or with the defaults
    /// when the slot is empty or its file cannot be read.
    /// </summary>
    public async Task SetSelectedShowAsync(SDCardShow newShow)
    {
        // Exactly the chosen slot ends up marked selected.
        foreach (SDCardShow show in CardShows)
        {
            show.IsSelected = show == newShow;
        }
        SelectedShow = newShow;
        // The reset comes first, so an empty slot or a failed read leaves the defaults in place.
        ResetShow();
        if (!newShow.Exists)
        {
            return;
        }

        // This is set before the read, so a slot whose file fails to load still counts as
        // existing. WriteSingleSD then reads the file again to keep its id.
        IsNewShow = false;
        try
        {
            ApplyConfig(await SDCardShowConfig.ReadFileAsync(newShow.Filepath));
        }
        catch (Exception e)
        {
            // WriteSingleSD reads the file again and reports the error in its result.
            _logger?.LogError(e, "Cannot read the memory-card show {Filepath}", newShow.Filepath);
        }
    }

    /// <summary>
    /// Assigns the networks that the playlist's sequences use (through their previews) to the
    /// directors' ports in order, LOR networks first, then DMX universes; ports left over are
    /// unassigned.
    /// </summary>
    public void UpdatePortAssignments(IProgress<int> progress, CancellationToken cancellationToken)
    {
        // Copied so the loop works on a fixed snapshot of the playlist.
        List<Shows.Sequence> sequences = Playlist.Sequences.ToList();
        // Tuples sort by IsDmx first (false before true) and then by network, and duplicates
        // collapse. For example, channels on LOR 2, DMX 1 and LOR 1 give LOR 1, LOR 2, DMX 1.
        SortedSet<(bool IsDmx, int Network)> networks = new();
        for (int ndx = 0; ndx < sequences.Count; ndx++)
        {
            // Cancelling returns before any port is changed or the event is raised.
            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }
            string previewName = sequences[ndx].Meta.PreviewName;
            // A sequence whose preview name matches no preview adds no networks.
            Preview.PreviewClass? preview = _bootstrap.Previews.FirstOrDefault(p => p.Name == previewName);
            foreach (ChannelStruct channel in preview?.Props.SelectMany(p => p.NodeList).SelectMany(n => n.Channels) ?? Enumerable.Empty<ChannelStruct>())
            {
                networks.Add((channel.DeviceType == LORDeviceType.Generic_DMX, channel.Network));
            }
            // Integer percent per sequence; for example, three sequences report 33, 66 and 100. An
            // empty playlist skips the loop, so nothing is divided by zero.
            progress.Report((ndx + 1) * 100 / sequences.Count);
        }

        Queue<(bool IsDmx, int Network)> unassigned = new(networks);
        // Ports are filled in PortAssignments order, which LayOutPorts builds as director 1's
        // ports first, each director's ports in number order.
        foreach (DirectorPort port in PortAssignments)
        {
            if (!unassigned.TryDequeue(out var next))
            {
                // Ports left over once the networks run out are cleared, so earlier assignments do
                // not linger.
                port.PortProtocol = PortProtocol.None;
                port.SequenceNetwork = 0;
                port.RequiresELOR = false;
                continue;
            }
            // DMX universes have no LOR network preferences, so no lookup is made for them.
            NetworkPrefLOR? info = next.IsDmx ? null : _bootstrap.NetworkPreferences.GetLorNetworkInfo(next.Network);
            port.SequenceNetwork = next.Network;
            port.RequiresELOR = info?.Enhanced == true;
            // A DMX universe uses DMX; a LOR network uses ELOR when its preferences mark it
            // enhanced, and plain LOR otherwise.
            port.PortProtocol = next.IsDmx ? PortProtocol.DMX : port.RequiresELOR ? PortProtocol.ELOR : PortProtocol.LOR;
            // A DMX port gets no speed. A LOR network with defined preferences uses its speed
            // code; otherwise the first entry of the bootstrap's speed list is used.
            port.PortSpeed = next.IsDmx ? LORNetworkSpeed.Invalid
                : info is { IsDefined: true } ? info.SpeedCode : LORSerialPortSpeeds[0].Speed;
        }
        // With more networks than ports, the remaining networks stay unassigned and are only
        // logged.
        if (unassigned.Count > 0)
        {
            _logger?.LogWarning("{Count} networks have no director port", unassigned.Count);
        }
        AssignedPortsChanged?.Invoke(this, EventArgs.Empty);
    }

    public void AddDirector(int numPorts)
    {
        _directorPorts.Add(numPorts);
        LayOutPorts(true);
    }

    /// <summary>
    /// Writes the selected show slot to the selected drive. Rewriting a show that is not new keeps
    /// the card's id, creation date and card number from its file.
    /// </summary>
    public async Task WriteSingleSD(LORResult result, IProgress<int> progress, CancellationToken cancellationToken)
    {
        try
        {
            if (string.IsNullOrEmpty(SelectedShow.Filepath))
            {
                result.AddError("No memory-card drive is selected.");
                return;
            }

            // Each write gets a new id and a creation time in local time in XML format. Both are
            // replaced below when an existing show is rewritten.
            SDCardShowConfig config = new()
            {
                PlayType = PlayType,
                PlaySchedType = ScheduleType,
                BetweenShowOpt = BetweenShows,
                Interruptable = Interruptible,
                G3OrNewer = DirectorGen >= DirectorGen.G3,
                IsLinkable = DirectorGen == DirectorGen.G4,
                StartFile = string.IsNullOrEmpty(StartSequencePath) ? null : new SDSequenceFile(StartSequencePath),
                FillerFile = string.IsNullOrEmpty(FillerSequencePath) ? null : new SDSequenceFile(FillerSequencePath),
                CardId = Guid.NewGuid().ToString(),
                CreatedAt = XmlConvert.ToString(DateTime.Now, XmlDateTimeSerializationMode.Local)
            };
            // A new show writes card number 0. An existing one writes ThisCardOrdinal - 1, so
            // ordinal 1 gives 0 and ordinal 3 gives 2.
            int cardNumber = 0;
            // Both conditions are needed: a show that is not new but whose file has disappeared is
            // written as a new one.
            if (!IsNewShow && SelectedShow.Exists)
            {
                SDCardShowConfig existing = await SDCardShowConfig.ReadFileAsync(SelectedShow.Filepath);
                (config.CardId, config.CreatedAt, cardNumber) = (existing.CardId, existing.CreatedAt, existing.ThisCardOrdinal - 1);
            }

            config.ShowFiles.AddRange(Playlist.Sequences.Select(s => new SDSequenceFile(s.Filepath)));
            // One Card per director, in director order, each holding the ports whose
            // DirectorNumber matches.
            for (int director = 1; director <= _directorPorts.Count; director++)
            {
                SDCardShowConfig.Card card = new();
                card.Ports.AddRange(PortAssignments.Where(p => p.DirectorNumber == director));
                config.Cards.Add(card);
            }
            foreach (DaySchedule day in Schedule)
            {
                // A day is written only when it is selected and valid; any other day is written as
                // null.
                config.SetSchedule(day.DayOfWeek, day.IsSelected && day.IsValid
                    ? new SDCardShowConfig.ShowScheduleDef(day.StartTime.Hours, day.StartTime.Minutes, day.EndTime.Hours, day.EndTime.Minutes)
                    : null);
            }
            // 10% is reported once the config is built; the rest arrives when the save completes.
            progress.Report(10);

            await config.SaveFileAsync(SelectedShow.Filepath, cardNumber, cancellationToken);
            // The refresh makes the slot see its new file. IsNewShow becomes false, so the next
            // write keeps this id.
            SelectedShow.RefreshFileStatus(SelectedDrivePath);
            IsNewShow = false;
            progress.Report(100);
        }
        catch (Exception e)
        {
            _logger?.LogError(e, "Cannot write the memory-card show {Filepath}", SelectedShow.Filepath);
            result.AddError(e.Message);
        }
    }

    private void ApplyConfig(SDCardShowConfig config)
    {
        // This reverses the flags WriteSingleSD writes: linkable means G4, otherwise G3OrNewer
        // means G3, otherwise G1. It comes first so the coercion it may trigger is overwritten by
        // the file's own PlayType and ScheduleType.
        DirectorGen = config.IsLinkable ? DirectorGen.G4 : config.G3OrNewer ? DirectorGen.G3 : DirectorGen.G1;
        PlayType = config.PlayType;
        ScheduleType = config.PlaySchedType;
        BetweenShows = config.BetweenShowOpt;
        Interruptible = config.Interruptable;
        StartSequencePath = config.StartFile?.Filepath ?? string.Empty;
        FillerSequencePath = config.FillerFile?.Filepath ?? string.Empty;
        // Sequences are restored in their original order, not the order stored in the file.
        foreach (SDSequenceFile file in config.ShowFiles.OrderBy(f => f.OriginalFileIndex))
        {
            Playlist.Sequences.Add(new Shows.Sequence(file.Filepath));
        }
        foreach (DaySchedule day in Schedule)
        {
            // A day without a schedule is stored as zeros, so its start equals its end.
            SDCardShowConfig.ShowScheduleDef? scheduleDef = config.GetSchedule(day.DayOfWeek);
            // For example, a day stored as 0:00 to 0:00 ends up unselected and keeps the 17:00 to
            // 22:00 defaults that ResetShow set.
            day.IsSelected = scheduleDef != null && scheduleDef.StartTime != scheduleDef.EndTime;
            if (day.IsSelected)
            {
                day.StartTime = scheduleDef!.StartTime;
                day.EndTime = scheduleDef.EndTime;
            }
        }
        ScheduleSelectionChanged?.Invoke(this, EventArgs.Empty);

        // The file's cards replace the port layout and supply the port objects. LayOutPorts(false)
        // then fits them to the counts without saving to the settings.
        _directorPorts = config.Cards.Select(c => c.Ports.Count).ToList();
        PortAssignments.Clear();
        foreach (DirectorPort port in config.Cards.SelectMany(c => c.Ports))
        {
            PortAssignments.Add(port);
        }
        LayOutPorts(false);
    }

    /// <summary>
    /// Rebuilds PortAssignments from the directors' port counts, keeping the ports that still
    /// exist; saveLayout keeps the counts in the settings for new shows.
    /// </summary>
    private void LayOutPorts(bool saveLayout)
    {
        // A snapshot is taken before clearing so existing ports can be matched by director and
        // port number and reused.
        List<DirectorPort> ports = PortAssignments.ToList();
        PortAssignments.Clear();
        for (int director = 1; director <= _directorPorts.Count; director++)
        {
            for (int portNumber = 1; portNumber <= _directorPorts[director - 1]; portNumber++)
            {
                // For example, going from counts [4] to [4, 2] keeps director 1's four ports and
                // creates two empty ports for director 2.
                PortAssignments.Add(ports.Find(p => p.DirectorNumber == director && p.PortNumber == portNumber)
                    ?? new DirectorPort { DirectorNumber = director, PortNumber = portNumber, Comment = string.Empty });
            }
        }
        if (saveLayout)
        {
            Settings.DirectorPorts = _directorPorts.ToList();
        }
        // Both properties derive from _directorPorts and have no setter call here, so they are
        // notified by hand.
        OnPropertyChanged(nameof(FirstDirectorPortCount));
        OnPropertyChanged(nameof(MultipleDirectors));
        AssignedPortsChanged?.Invoke(this, EventArgs.Empty);
    }

    private RepeatOption[] BuildRepeatOptions()
    {
        // These six options are offered for every generation; round robin is added only from G4.
        List<RepeatOption> options = new()
        {
            new(SDScheduleType.SDContinuous, "Continuous"),
            new(SDScheduleType.SDOnetime, "One time"),
            new(SDScheduleType.SDEvery60, "Every 60 minutes"),
            new(SDScheduleType.SDEvery30, "Every 30 minutes"),
            new(SDScheduleType.SDEvery15, "Every 15 minutes"),
            new(SDScheduleType.SDEvery10, "Every 10 minutes")
        };
        if (CanPlayRoundRobin)
        {
            options.Add(new(SDScheduleType.SDRoundrobin, "Round robin"));
        }
        return options.ToArray();
    }
}

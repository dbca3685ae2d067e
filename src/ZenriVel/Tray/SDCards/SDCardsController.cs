using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.Logging;
using ZenriVel.Tray.Shows;

namespace ZenriVel.Tray.SDCards;

/// <summary>
/// Builds memory-card shows for the stand-alone director.
/// </summary>
public sealed partial class SDCardsController : ObservableObject, ISDCardsController
{
    private readonly ILogger? _logger;
    private readonly IBootstrapController _bootstrap;

    public SDCardsController(ILogger? logger, IBootstrapController bootstrapController)
    {
        _logger = logger;
        _bootstrap = bootstrapController;
        Playlist = new Playlist(_bootstrap.SequenceMetaProvider, PlaylistType.Musical, UI.Properties.Resources.SequencesTitle);
        Schedule = Enum.GetValues<DayOfWeek>().Select(d => new DaySchedule(d)).ToArray();
        CardShows = Enumerable.Range(1, 8).Select(n => new SDCardShow(n)).ToArray();
        SelectedShow = CardShows[0];
    }

    public event EventHandler? DrivesChanged;
    public event EventHandler? ScheduleSelectionChanged;
    public event EventHandler? CardShowListUpdated;
    public event EventHandler? AssignedPortsChanged;

    public ILogger Logger => _logger!;

    public ObservableCollection<DriveItem> RemovableDrives { get; } = new();
    public string SelectedDrivePath { get; private set; } = string.Empty;
    public SDCardShow SelectedShow { get; private set; }
    public DirectorKind DirectorKind { get; set; }
    public int FirstDirectorPortCount { get; set; } = 4;
    public string DirectorDescription => $"{DirectorKind} {DirectorGen}";
    public bool IsNewShow { get; set; } = true;
    public DirectorGen DirectorGen { get; set; } = DirectorGen.G4;
    public Playlist Playlist { get; }
    public DaySchedule[] Schedule { get; }
    public SDPlayType PlayType { get; set; } = SDPlayType.SDShowAlways;
    public int MaxTrigger => 0;
    public bool CanHaveTrigger => false;
    public bool CanHaveSchedule => true;
    public bool CanPlayRoundRobin => false;
    public SDScheduleType ScheduleType { get; set; } = SDScheduleType.SDContinuous;
    public SDBetweenShows BetweenShows { get; set; } = SDBetweenShows.SDBetweenOff;
    public RepeatOption[] RepeatOptions { get; } = Array.Empty<RepeatOption>();
    public string FillerSequencePath { get; set; } = string.Empty;
    public string StartSequencePath { get; set; } = string.Empty;
    public SDCardShow[] CardShows { get; }
    public ObservableCollection<DirectorPort> PortAssignments { get; } = new();
    public List<LORSerialPortSpeedInfo> LORSerialPortSpeeds => _bootstrap.LORSerialPortSpeeds;
    public bool LockStep { get; set; }
    public bool SetTime { get; set; }
    public bool StripMp3Tags { get; set; }
    public bool LightsOffAtEnd { get; set; }
    public bool Interruptible { get; set; }
    public bool MultipleDirectors { get; set; }
    public TimeSpan SetTimeOfDay { get; set; }
    public DayOfWeek SetTimeDayOfWeek { get; set; }

    public bool UpdateRemovableDrives(string selectedName)
    {
        DrivesChanged?.Invoke(this, EventArgs.Empty);
        return false;
    }

    public void UpdateSelectedDrivePath()
    {
    }

    public void ResetShow()
    {
        IsNewShow = true;
        CardShowListUpdated?.Invoke(this, EventArgs.Empty);
    }

    public void SetAllSelectedDays(bool isSelected)
    {
        foreach (var day in Schedule)
            day.IsSelected = isSelected;
        ScheduleSelectionChanged?.Invoke(this, EventArgs.Empty);
    }

    public Task SetSelectedShowAsync(SDCardShow newShow)
    {
        SelectedShow = newShow;
        return Task.CompletedTask;
    }

    public void UpdatePortAssignments(IProgress<int> progress, CancellationToken cancellationToken)
    {
        AssignedPortsChanged?.Invoke(this, EventArgs.Empty);
    }

    public void AddDirector(int numPorts)
    {
    }

    public Task WriteSingleSD(DotNetShared.LORResult result, IProgress<int> progress, CancellationToken cancellationToken)
    {
        return Task.CompletedTask;
    }
}

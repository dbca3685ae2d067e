/*
 * Wraps one playlist entry from the player library as a bindable view model, copying its name,
 * timing, pause modes, media, error and initialization state into observable properties. The
 * constructor fixes the identity and sequence metadata, then calls ApplyPlayItemInfo, which can be
 * called again later with fresh info to refresh every other field in place. Each assignment goes
 * through a generated property setter, so bound views are notified of the values that change.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ZenriVel.PlayerLib;
using ZenriVel.Tray.Sequences;
using ZenriVel.Tray.ShowControl;

namespace Playback;

[System.Diagnostics.DebuggerDisplay("{Name}-{Id}")]
internal sealed partial class PlaybackItemViewModel : ObservableObject, IPlaybackItem
{
    /// <summary>
    /// Set once from the info's PlaybackId and never reassigned, so refreshing through
    /// ApplyPlayItemInfo keeps the same identity.
    /// </summary>
    private readonly Guid _Id;

    [ObservableProperty]
    private string _Filepath;
    [ObservableProperty]
    private string _Name;
    [ObservableProperty]
    private bool _HasMediaFile;
    [ObservableProperty]
    private PlaySource _SequenceSource;
    [ObservableProperty]
    private DateTime? _StartTime;
    [ObservableProperty]
    private TimeSpan _Duration;
    [ObservableProperty]
    private TimeSpan _PlayedDuration;
    [ObservableProperty]
    private TimeSpan _RemainingDuration;
    [ObservableProperty]
    private string _MediaFilepath;
    [ObservableProperty]
    private bool _IsPauseOnStart;
    [ObservableProperty]
    private bool _IsPauseOnEnd;
    [ObservableProperty]
    private bool _IsTimeDelay;
    [ObservableProperty]
    private bool _HasError;
    [ObservableProperty]
    private string _ErrorText;
    [ObservableProperty]
    private SequenceMeta _Meta;
    [ObservableProperty]
    private bool _IsInitialized;
    [ObservableProperty]
    private int _InitializePercentComplete;

    public PlaybackItemViewModel(IPlayItemInfo info, SequenceMeta meta, DateTime fallbackStart)
    {
        // Placeholder values only; ApplyPlayItemInfo on the next lines overwrites Name and
        // Filepath from the info.
        _Filepath = string.Empty;
        _Name = string.Empty;
        _Id = info.PlaybackId;
        // Meta is only set here; ApplyPlayItemInfo leaves it untouched, so later refreshes keep
        // the metadata passed to the constructor.
        _Meta = meta;
        ApplyPlayItemInfo(info, fallbackStart);
    }

    public Guid Id => _Id;

    public void ApplyPlayItemInfo(IPlayItemInfo info, DateTime fallbackStart)
    {
        TimeSpan duration = info.PlaybackDuration;
        TimeSpan playedDuration = info.PlaybackPosition;
        var time = info.UtcStartTime.ToLocalTime();
        // A UTC start time of DateTime.MinValue is treated as unset and replaced by fallbackStart.
        var startTime = info.UtcStartTime == DateTime.MinValue ? fallbackStart : time;

        Name = info.Name;
        StartTime = startTime;
        Duration = duration;
        PlayedDuration = playedDuration;
        // Derived from the two properties just assigned, so it depends on running after them: a
        // 3:00 duration with 1:15 played gives 1:45 remaining.
        RemainingDuration = Duration - PlayedDuration;
        SequenceSource = info.Source;
        Filepath = info.Filepath;
        MediaFilepath = info.MediaFilepath;
        HasMediaFile = info.HasMediaFile;
        // Any pause mode other than DontPause counts as pausing, so the view only sees a yes/no
        // flag.
        IsPauseOnStart = info.StartPauseMode != PauseMode.DontPause;
        IsPauseOnEnd = info.EndPauseMode != PauseMode.DontPause;
        // Decided by the runtime type of the info object, not by a field on it.
        IsTimeDelay = info is ITimeDelayPlayInfo;
        HasError = info.HasError;
        ErrorText = info.ErrorText;
        IsInitialized = info.IsInitialized;
        InitializePercentComplete = info.InitializePercentComplete;
    }
}

/*
 * Mirrors sequence player status into observable properties for the tray and keeps a read-only
 * list of shows planned for the next seven days. The player's StatusUpdated event drives the
 * playback flags, the two playback queues and ActiveShow. Schedule changes, ended shows and a
 * ten-minute day check rebuild the upcoming list. Both kinds of update are queued through
 * UIDispatcher at Low priority, and the list rebuild also holds _syncHandle. Dispose removes the
 * four handlers the constructor attaches, then stops and disposes the timer.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Security.Cryptography;
using CommunityToolkit.Mvvm.ComponentModel;
using ZenriVel.DotNetShared;
using ZenriVel.DotNetShared.Shows;
using ZenriVel.PlayerLib;
using ZenriVel.Tray.Sequences;
using ZenriVel.UI.Threading;

namespace ZenriVel.Tray.ShowControl;

internal sealed partial class ShowPlayerStatus : ObservableObject, IShowPlayerStatus, IDisposable
{
    private readonly IShowScheduler _scheduler;
    private readonly IPlayer _player;
    private readonly ISequenceMetaProvider _metaProvider;
    private readonly System.Timers.Timer _dayCheckTimer;
    /// <summary>
    /// Guards the clear-and-refill of _upcomingShowsBacking so that rebuilds cannot interleave.
    /// </summary>
    private readonly object _syncHandle;
    /// <summary>
    /// Rearmed when ActiveShow is replaced; it stays set across status updates until HasVideoMedia
    /// can be decided.
    /// </summary>
    private bool _refreshActiveShowInfo = false;

    /// <summary>
    /// Day of month of the last rebuild; -1 until the first rebuild runs.
    /// </summary>
    private int _lastDayPulled = -1;

    public ShowPlayerStatus(IShowScheduler scheduler, IPlayer player, ISequenceMetaProvider metaProvider)
    {
        _scheduler = scheduler;
        _player = player;
        _metaProvider = metaProvider;

        _syncHandle = new object();

        this.PlaybackState = PlaybackState.Stopped;
        this.IsStopped = true;

        this.ActiveShow = new ShowPlayerEvent();   //Start with empty event as not expected to populate for a while with this class

        this._upcomingShowsBacking = new ObservableCollection<IShowPlayerEvent>();
        // UpcomingShows hands out this read-only wrapper; only RefreshUpcomingShows changes the
        // backing list.
        this._upcomingShows = new ReadOnlyObservableCollection<IShowPlayerEvent>(this._upcomingShowsBacking);

        // A ten-minute tick whose handler only checks whether the day of month has changed.
        _dayCheckTimer = new System.Timers.Timer()
        {
            Enabled = true,
            Interval = 1000 * 60 * 10,  //10 minutes
            AutoReset = true,
        };
        _dayCheckTimer.Elapsed += OnDayCheck;

        _scheduler.ScheduleChanged += OnScheduleUpdated;
        _player.StatusUpdated += OnPlayerStatusUpdated;
        _player.ShowEnded += OnShowEnded;

        // First fill of the upcoming list, queued like later refreshes.
        RefreshUpcomingShows();
    }


    /// <summary>
    /// A null or empty Filepath on ActiveShow means no show is active.
    /// </summary>
    public bool HasActiveShow => !string.IsNullOrEmpty(ActiveShow.Filepath);

    private readonly ReadOnlyObservableCollection<IShowPlayerEvent> _upcomingShows;
    public ReadOnlyObservableCollection<IShowPlayerEvent> UpcomingShows => _upcomingShows;

    private readonly ObservableCollection<IShowPlayerEvent> _upcomingShowsBacking;


    private readonly PlaybackQueue _playingQueue = new();
    public IPlaybackQueue PlayingQueue => _playingQueue;

    private readonly PlaybackQueue _upcomingQueue = new();
    public IPlaybackQueue UpcomingQueue => _upcomingQueue;

    private readonly ObservableCollection<CueListItem> _cueList = new();
    public ObservableCollection<CueListItem> CueList => _cueList;



    private void OnPlayerStatusUpdated(object? sender, SequencePlayerStatusUpdatedEventArgs e)
    {
        UIDispatcher.QueueAction(() =>
        {
            this.VolumeLevel = e.VolumePercentage;
            this.IsMuted = e.IsMuted;
            this.DimmingLevel = e.DimmingPercentage;
            this.IsLooping = e.IsLooping;
            this.PlaybackState = e.PlaybackState;
            // Pausing is treated as paused, so the flag flips as soon as a pause starts.
            this.IsPaused = (e.PlaybackState == PlaybackState.Paused || e.PlaybackState == PlaybackState.Pausing);
            this.IsStopped = (e.PlaybackState == PlaybackState.Stopped);
            this.PendingStopOption = e.PendingStopOption;
            // The explicit null check keeps OnDemandShowActive false when no show is active.
            this.OnDemandShowActive = e.ActiveShow != null && e.ActiveShow.Monitoring.ScheduleType == ScheduleType.OnDemand;

            _playingQueue.UpdateFrom(e.NowPlaying, _metaProvider);
            _upcomingQueue.UpdateFrom(e.QueuedToPlay, _metaProvider);

            // Looks at the items playing now. This is separate from HasVideoMedia, which is taken
            // from the active show once it is initialized.
            this.IsPlayingVideoMedia = this._playingQueue.Items.Any(item => FileUtils.IsVideoFile(item.MediaFilepath));


            // A Filepath change, including a change to or from no show, counts as a new show.
            if (this.ActiveShow.Filepath != e.ActiveShow?.Filepath)
            {
                //new show active - need to refresh all this, including mediatype used
                this.ActiveShow = e.ActiveShow != null ? new ShowPlayerEvent(e.ActiveShow) : new ShowPlayerEvent();
                _refreshActiveShowInfo = true;
            }
            else
            {
                //already playing this show, still refresh live active items
                ((ShowPlayerEvent)this.ActiveShow).Update_v12(e.ActiveShow);
            }

            // Example: a new show arrives uninitialized, so HasVideoMedia is left as it is. On a
            // later update with IsInitialized true, HasVideoMedia is set from the show and the
            // flag is cleared.
            if (_refreshActiveShowInfo)
            {
                if (e.ActiveShow == null)
                {
                    this.HasVideoMedia = false;
                    this._refreshActiveShowInfo = false;
                }
                else
                {
                    if (e.ActiveShow.IsInitialized == true)
                    {
                        this.HasVideoMedia = e.ActiveShow.HasVideoMedia;
                        this._refreshActiveShowInfo = false;
                    }
                }
            }

        }, UIDispatcherPriority.Low);
    }

    private void OnDayCheck(object? sender, System.Timers.ElapsedEventArgs e)
    {
        // Day-of-month comparison. For example, a last pull on the 30th and a tick just after
        // midnight on the 1st gives 30 != 1, which triggers a refresh.
        DateTime now = DateTime.Now;
        if (_lastDayPulled != now.Day)
        {
            RefreshUpcomingShows();
        }
    }

    private void OnScheduleUpdated(object? sender, ScheduleChangedEventArgs e)
    {
        // Any schedule change forces an immediate rebuild.
        RefreshUpcomingShows();
    }

    private void OnShowEnded(object? sender, ShowEventArgs e)
    {
        // An ended show also triggers a rebuild of the seven-day list.
        RefreshUpcomingShows();
    }


    private void RefreshUpcomingShows()
    {
        UIDispatcher.QueueAction(() =>
        {
            lock (_syncHandle)
            {
                DateTime today = DateTime.Now;
                // The window is exactly seven days from the current time.
                DateTime nextWeek = today.AddDays(7);

                // Materialized once, before the backing list is cleared.
                var shows = _scheduler.GetUpcomingShows(today, nextWeek).ToArray();

                _upcomingShowsBacking.Clear();
                foreach (var show in shows)
                {
                    ShowPlayerEvent evt = new();
                    // Each upcoming show is loaded into its own new ShowPlayerEvent before being
                    // added.
                    evt.Load(show);
                    _upcomingShowsBacking.Add(evt);
                }

                // Stored after the rebuild, so later timer ticks on the same day do nothing.
                _lastDayPulled = today.Day;
            }
        }, UIDispatcherPriority.Low);
    }

    public void Dispose()
    {
        // Handlers come off first; the timer is then stopped and disposed.
        _dayCheckTimer.Elapsed -= OnDayCheck;
        _scheduler.ScheduleChanged -= OnScheduleUpdated;
        _player.StatusUpdated -= OnPlayerStatusUpdated;
        _player.ShowEnded -= OnShowEnded;

        _dayCheckTimer.Stop();
        _dayCheckTimer.Dispose();
    }

    #region Player status properties

    /// <summary>
    /// The fields below generate public properties with change notification. The code above writes
    /// through those properties, not through these fields.
    /// </summary>
    [ObservableProperty]
    private PlayerMode playerMode;

    [ObservableProperty]
    private PlaybackState playbackState;

    [ObservableProperty]
    private bool isPaused;

    [ObservableProperty]
    private bool isStopped = true;

    [ObservableProperty]
    private bool isLooping;

    [ObservableProperty]
    private bool isPlayingVideoMedia;

    [ObservableProperty]
    private bool isMuted;

    [ObservableProperty]
    private int volumeLevel;

    [ObservableProperty]
    private int dimmingLevel;

    [ObservableProperty]
    private StopOption? pendingStopOption;

    [ObservableProperty]
    private bool onDemandShowActive;

    /// <summary>
    /// Set in the constructor to an empty ShowPlayerEvent, so it is non-null when the first status
    /// update reads its Filepath.
    /// </summary>
    [ObservableProperty]
    private IShowPlayerEvent activeShow;


    [ObservableProperty]
    private bool hasVideoMedia;


    #endregion
}

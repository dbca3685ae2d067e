/*
 * Keeps a bindable snapshot of the sequence player for the tray. Player status events are copied
 * onto observable properties, the two playback queues, and the scheduled, on-demand and active
 * show events. A read-only list of shows planned for the next seven days is rebuilt whenever the
 * schedule changes, a show ends, or a ten-minute timer sees that the day of month has changed.
 * Every write made by these handlers is queued through UIDispatcher at Render priority, and the
 * list rebuild also holds upcomingShowsLock. Dispose detaches each handler the constructor
 * attaches, then stops the timer.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Timers;
using Timer = System.Timers.Timer;
using CommunityToolkit.Mvvm.ComponentModel;
using ZenriVel.DotNetShared;
using ZenriVel.DotNetShared.Shows;
using ZenriVel.UI.Threading;
using ZenriVel.PlayerLib;
using ZenriVel.Tray.Sequences;
using Microsoft.Extensions.Logging;

namespace ZenriVel.Tray.ShowControl;

internal sealed partial class ShowPlayerStatus : ObservableObject, IShowPlayerStatus, IDisposable
{
    private readonly ILogger logger = Global.LogFactory.CreateLogger<ShowPlayerStatus>();

    private readonly IShowScheduler showScheduler;
    private readonly IPlayer sequencePlayer;
    private readonly ISequenceMetaProvider sequenceMetaProvider;
    private readonly Timer dateChangeTimer;
    private readonly object upcomingShowsLock = new();
    /// <summary>
    /// Day of month of the last rebuild of upcomingShows. It stays -1 until the first queued
    /// rebuild runs, so a timer tick before that still triggers one.
    /// </summary>
    private int lastUpdateDayOfMonth = -1;
    /// <summary>
    /// Set when ActiveShow is replaced, and cleared once HasVideoMedia can be decided, so the check
    /// carries over several status updates while the new show is still initializing.
    /// </summary>
    private bool checkForVideoMedia;
    private PlayerMode playerMode;
    private SyncMode syncMode;

    [ObservableProperty]
    private PlaybackState playbackState = PlaybackState.Stopped;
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
    [ObservableProperty]
    private IShowPlayerEvent activeShow = new ShowPlayerEvent();
    [ObservableProperty]
    private bool hasVideoMedia;


    private readonly ShowPlayerEvent scheduledShow = new();
    private readonly ShowPlayerEvent onDemandShow = new();
    private readonly ObservableCollection<IShowPlayerEvent> upcomingShows = new();
    private readonly PlaybackQueue playingQueue = new();
    private readonly PlaybackQueue upcomingQueue = new();

    public ObservableCollection<CueListItem> CueList { get; } = new();
    public ObservableCollection<CueListItem> SelectedCues { get; } = new();

    public ShowPlayerStatus(IShowScheduler showScheduler
        , IPlayer sequencePlayer
        , ISequenceMetaProvider sequenceMetaProvider)
    {
        this.showScheduler = showScheduler;
        this.sequencePlayer = sequencePlayer;
        this.sequenceMetaProvider = sequenceMetaProvider;

        // Observers get the live list through a read-only wrapper; only UpdateUpcomingShows
        // changes the backing collection.
        UpcomingShows = new ReadOnlyObservableCollection<IShowPlayerEvent>(this.upcomingShows);

        // Ticks every ten minutes on a thread-pool thread. Its handler only compares the day of
        // month, so the real work is still queued through UIDispatcher.
        dateChangeTimer = new Timer
        {
            Enabled = true,
            Interval = 600_000,//10 minutes
            AutoReset = true
        };
        dateChangeTimer.Elapsed += this.DateChangeTimerOnElapsed;

        // These three subscriptions and the timer's are removed in Dispose; otherwise the player
        // and scheduler keep this instance reachable through their handler lists.
        this.showScheduler.ScheduleChanged += this.ShowScheduler_ScheduleChanged;
        this.sequencePlayer.StatusUpdated += this.SequencePlayer_StatusUpdated;
        this.sequencePlayer.ShowEnded += this.SequencePlayer_ShowEnded;

        // Initial fill of the upcoming list, queued the same way as every later refresh.
        UpdateUpcomingShows();
    }


    public PlayerMode PlayerMode
    {
        get => this.playerMode;
        // SetProperty raises PropertyChanged only when the new value differs from the stored one.
        internal set => SetProperty(ref this.playerMode, value);
    }
    public SyncMode SyncMode
    {
        get => this.syncMode;
        internal set => SetProperty(ref this.syncMode, value);
    }

    /// <summary>
    /// An ActiveShow whose Filepath is null or empty counts as no show.
    /// </summary>
    public bool HasActiveShow => string.IsNullOrEmpty(ActiveShow.Filepath) == false;
    public IShowPlayerEvent ScheduledShow => this.scheduledShow;
    public IShowPlayerEvent OnDemandShow => this.onDemandShow;
    public ReadOnlyObservableCollection<IShowPlayerEvent> UpcomingShows { get; }
    public IPlaybackQueue PlayingQueue => this.playingQueue;
    public IPlaybackQueue UpcomingQueue => this.upcomingQueue;
    /// <summary>
    /// Highest CueList position among the selected cues. The prepended -1 makes an empty selection
    /// return -1 instead of throwing from Max, and a selected cue missing from CueList contributes
    /// only -1. Example: selected cues at positions 2 and 5 give 5.
    /// </summary>
    public int LastSelectedCueIndex =>
        this.SelectedCues.Select(c => this.CueList.IndexOf(c)).Prepend(-1).Max();

    private void SequencePlayer_StatusUpdated(object? sender, SequencePlayerStatusUpdatedEventArgs e)
    {
        // Every property write from this event happens inside the action queued through
        // UIDispatcher at Render priority, in the order below.
        UIDispatcher.QueueAction(() =>
        {
            this.VolumeLevel = e.VolumePercentage;
            this.IsMuted = e.IsMuted;
            this.DimmingLevel = e.DimmingPercentage;
            this.IsLooping = e.IsLooping;
            this.PlaybackState = e.PlaybackState;
            // Pausing counts as paused, so IsPaused turns true as soon as a pause begins.
            this.IsPaused = e.PlaybackState is PlaybackState.Paused or PlaybackState.Pausing;
            this.IsStopped = e.PlaybackState is PlaybackState.Stopped;
            this.PendingStopOption = e.PendingStopOption;
            // With no active show, the null-conditional comparison is false, so OnDemandShowActive
            // is false and the null is routed to scheduledShow.
            this.OnDemandShowActive = e.ActiveShow?.Monitoring.ScheduleType == ScheduleType.OnDemand;
            // Each of the two show events is one instance, synced in place, so listeners stay bound.
            this.scheduledShow.SyncShowEvent(this.OnDemandShowActive ? null : e.ActiveShow);
            this.onDemandShow.SyncShowEvent(this.OnDemandShowActive ? e.ActiveShow : null);
            this.playingQueue.SyncPlaybackQueue(e.NowPlaying, this.sequenceMetaProvider);
            this.upcomingQueue.SyncPlaybackQueue(e.QueuedToPlay, this.sequenceMetaProvider);

            // True if any item now playing has a video media path. This is independent of
            // HasVideoMedia, which describes the active show as a whole.
            IsPlayingVideoMedia = this.playingQueue.Items.Any(item => item.MediaFilepath.IsVideoFile());

            // A different Filepath, including a change to or from no show, means a new show:
            // ActiveShow becomes a fresh object and the video check is rearmed.
            if (ActiveShow.Filepath != e.ActiveShow?.Filepath)
            {
                ActiveShow = e.ActiveShow != null ? new ShowPlayerEvent(e.ActiveShow) : new ShowPlayerEvent();

                this.checkForVideoMedia = true;//we will wait to check video media until show is initialized
            }
            else if (ActiveShow is ShowPlayerEvent activeEvent)
            {
                activeEvent.SyncShowEvent(e.ActiveShow);
            }

            // The check resolves when the show goes away (no video) or reports IsInitialized.
            // Until then, HasVideoMedia keeps its previous value and the flag stays set for the
            // next update.
            if (this.checkForVideoMedia)
            {
                if (e.ActiveShow is null)
                {
                    HasVideoMedia = false;
                    this.checkForVideoMedia = false;
                }
                else if (e.ActiveShow.IsInitialized)
                {
                    HasVideoMedia = e.ActiveShow.HasVideoMedia;
                    this.checkForVideoMedia = false;
                }
            }
        }, UIDispatcherPriority.Render);
    }

    private void DateChangeTimerOnElapsed(object? sender, ElapsedEventArgs e)
    {
        var now = DateTime.Now;
        // Compares day of month only. For example, with a last rebuild on the 14th, a tick at
        // 00:05 on the 15th sees 14 != 15, so the list refreshes within ten minutes of midnight.
        if (this.lastUpdateDayOfMonth != now.Day)
        {
            //every morning update from show scheduler.
            UpdateUpcomingShows();
        }
    }

    private void ShowScheduler_ScheduleChanged(object? sender, ScheduleChangedEventArgs e)
    {
        // A schedule change rebuilds the list at once instead of waiting for the next day change.
        UpdateUpcomingShows();
    }

    private void SequencePlayer_ShowEnded(object? sender, ShowEventArgs e)
    {
        // A finished show also triggers a rebuild of the seven-day list.
        UpdateUpcomingShows();
    }

    private void UpdateUpcomingShows()
    {
        logger.LogDebug($"{nameof(ShowPlayerStatus)}.{nameof(UpdateUpcomingShows)}");
        UIDispatcher.QueueAction(() =>
        {
            // The lock keeps overlapping rebuilds from interleaving their Clear and Add calls on
            // the backing collection.
            lock (this.upcomingShowsLock)
            {
                var now = DateTime.Now;
                var weekAhead = now.AddDays(7);
                // The window runs from now to exactly seven days later. ToArray takes the result
                // once, so the log line and the loop see the same shows.
                var shows = this.showScheduler.GetUpcomingShows(now, weekAhead).ToArray();
                logger.LogDebug("ShowPlayerStatus.UpdateUpcomingShows in UIDispatcher\n{shows}"
                    , string.Join("\n", shows.Select(s=>s.Name)));
                // A full clear-and-refill rather than a diff: observers see a reset, then one add
                // per show.
                this.upcomingShows.Clear();

                foreach (var plannedEvent in shows)
                {
                    // Each planned event is wrapped by syncing it into its own new ShowPlayerEvent
                    // before being added.
                    var item = new ShowPlayerEvent();
                    item.SyncShowEvent(plannedEvent);
                    this.upcomingShows.Add(item);
                }

                // Recorded after the rebuild, so timer ticks skip refreshes until the day of month
                // changes.
                this.lastUpdateDayOfMonth = now.Day;
            }
        }, UIDispatcherPriority.Render);
    }

    public void Dispose()
    {
        // Handlers are detached first; only then is the timer stopped and disposed.
        this.dateChangeTimer.Elapsed -= this.DateChangeTimerOnElapsed;
        this.showScheduler.ScheduleChanged -= this.ShowScheduler_ScheduleChanged;
        this.sequencePlayer.StatusUpdated -= this.SequencePlayer_StatusUpdated;
        this.sequencePlayer.ShowEnded -= this.SequencePlayer_ShowEnded;

        this.dateChangeTimer.Stop();
        this.dateChangeTimer.Dispose();
    }
}

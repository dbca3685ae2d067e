/*
 * Mirrors player and scheduler state into bindable properties for a UI. The constructor subscribes
 * to the scheduler's ScheduleChanged and the player's StatusUpdated events, then loads the
 * upcoming-show list once. Each handler queues its work on the UI dispatcher, so the observable
 * properties and collections are changed inside those queued actions. A status update refreshes
 * the transport flags, syncs the playing and queued sequence lists, and either replaces or updates
 * the scheduled and on-demand show objects; ActiveShow picks between those two.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ZenriVel.Tray.ShowControl;
using ZenriVel.UI.Threading;
using ZenriVel.PlayerLib;
using ZenriVel.DotNetShared.Shows;
using ZenriVel.Tray.Sequences;
using CommunityToolkit.Mvvm.ComponentModel;
using PlaybackQueue;

namespace ShowPlayer
{
    internal sealed partial class ShowPlayerViewModel : ObservableObject, IShowPlayerStatus
    {
        private readonly IShowScheduler _scheduler;
        private readonly IPlayer _player;
        private readonly ISequenceMetaProvider _sequenceMetaProvider;

        [ObservableProperty] private PlayerMode _playerMode;
        [ObservableProperty] private PlaybackState _playbackState = PlaybackState.Stopped;
        [ObservableProperty] private bool _isPaused;
        [ObservableProperty] private bool _isStopped = true;
        [ObservableProperty] private bool _isLooping;
        [ObservableProperty] private bool _isMuted;
        [ObservableProperty] private int _volumeLevel;
        [ObservableProperty] private int _dimmingLevel;
        [ObservableProperty] private StopOption? _pendingStopOption;

        /// <summary>
        /// ActiveShow is computed and has no backing field, so changes to ScheduledShow,
        /// OnDemandShow or OnDemandShowActive also raise PropertyChanged for ActiveShow.
        /// </summary>
        [ObservableProperty, AlsoNotifyChangeFor(nameof(ActiveShow))]
        private IShowPlayerEvent _scheduledShow = new ShowPlayEvent();

        [ObservableProperty, AlsoNotifyChangeFor(nameof(ActiveShow))]
        private IShowPlayerEvent _onDemandShow = new ShowPlayEvent();

        [ObservableProperty, AlsoNotifyChangeFor(nameof(ActiveShow))]
        private bool _onDemandShowActive;

        /// <summary>
        /// Yields the on-demand show only while the player reports it as the active one; otherwise
        /// it yields the scheduled show, which may be an empty ShowPlayEvent.
        /// </summary>
        public IShowPlayerEvent ActiveShow => OnDemandShowActive ? OnDemandShow : ScheduledShow;

        private readonly ObservableCollection<IShowPlayerEvent> _upcomingShows = new();
        public ReadOnlyObservableCollection<IShowPlayerEvent> UpcomingShows { get; }

        private readonly PlaybackQueueViewModel _playingQueue = new();
        public IPlaybackQueue PlayingQueue => _playingQueue;

        private readonly PlaybackQueueViewModel _upcomingQueue = new();
        public IPlaybackQueue UpcomingQueue => _upcomingQueue;

        private readonly ObservableCollection<CueListItem> _cueList = new();
        public ObservableCollection<CueListItem> CueList => _cueList;

        private IShowScheduler Scheduler => _scheduler;
        private IPlayer Player => _player;
        private ISequenceMetaProvider SequenceMetaProvider => _sequenceMetaProvider;

        public ShowPlayerViewModel(IShowScheduler scheduler, IPlayer player, ISequenceMetaProvider sequenceMetaProvider)
        {
            _scheduler = scheduler;
            _player = player;
            _sequenceMetaProvider = sequenceMetaProvider;

            UpcomingShows = new ReadOnlyObservableCollection<IShowPlayerEvent>(_upcomingShows);

            Scheduler.ScheduleChanged += OnScheduleChanged;
            Player.StatusUpdated += OnStatusUpdated;

            UpdateUpcomingShows();
        }

        private void OnStatusUpdated(object sender, SequencePlayerStatusUpdatedEventArgs e)
        {
            UIDispatcher.QueueAction(() =>
            {
                VolumeLevel = e.VolumePercentage;
                IsMuted = e.IsMuted;
                DimmingLevel = e.DimmingPercentage;

                IsLooping = e.IsLooping;
                PlaybackState = e.PlaybackState;

                // Immediate and scheduled pauses both count as paused, and IsStopped is true only
                // for Stopped, so in any other state both flags are false.
                IsPaused = e.PlaybackState is PlaybackState.ImmediatePause or PlaybackState.ScheduledPause;
                IsStopped = e.PlaybackState is PlaybackState.Stopped;

                PendingStopOption = e.PendingStopOption;
                // The null check keeps the flag false when neither an on-demand show nor an active
                // show is reported.
                OnDemandShowActive = e.OnDemandShow != null && e.OnDemandShow == e.ActiveShow;

                _playingQueue.SyncItems(e.NowPlaying, SequenceMetaProvider);
                _upcomingQueue.SyncItems(e.QueuedToPlay, SequenceMetaProvider);

                // When nothing scheduled is playing, this falls back to the queued scheduled show.
                var scheduledShow = e.ScheduledShow ?? e.QueuedScheduledShow;
                // A changed filepath, including a change to or from null, builds a new
                // ShowPlayEvent and raises change notifications. An unchanged filepath updates the
                // existing object in place. The cast relies on this property only ever being
                // assigned ShowPlayEvent instances. When both filepaths are null, null is passed
                // to Update.
                if (ScheduledShow.Filepath != scheduledShow?.Filepath)
                {
                    ScheduledShow = (scheduledShow != null) ? new ShowPlayEvent(scheduledShow) : new ShowPlayEvent();
                }
                else
                {
                    ((ShowPlayEvent)ScheduledShow).Update(scheduledShow);
                }

                var onDemandShow = e.OnDemandShow ?? e.QueuedOnDemandShow;
                if (OnDemandShow.Filepath != onDemandShow?.Filepath)
                {
                    OnDemandShow = (onDemandShow != null) ? new ShowPlayEvent(onDemandShow) : new ShowPlayEvent();
                }
                else
                {
                    ((ShowPlayEvent)OnDemandShow).Update(onDemandShow);
                }
            }, UIDispatcherPriority.Normal);
        }

        private void OnScheduleChanged(object sender, ScheduleChangedEventArgs e)
        {
            UpdateUpcomingShows();
        }

        private void UpdateUpcomingShows()
        {
            UIDispatcher.QueueAction(() =>
            {
                // TakeWhile stops at the first show whose start is more than seven days away, so
                // no later show is kept either. Shows without a start time pass until that point.
                var maxTime = DateTime.Now.AddDays(7);
                var shows = Scheduler.GetUpcomingShows()
                    .TakeWhile(show => show.Range.HasStart == false || show.Range.StartTime <= maxTime);

                UpdateUpcomingShows(shows);
            }, UIDispatcherPriority.Normal);
        }

        private void UpdateUpcomingShows(IEnumerable<IMonitoredShowEvent> shows)
        {
            // Each call rebuilds the list from scratch, copying every monitored event into a new
            // ShowPlayEvent.
            _upcomingShows.Clear();
            foreach (var show in shows)
            {
                var item = new ShowPlayEvent();
                item.CopyFromMonitoredEvent(show);
                _upcomingShows.Add(item);
            }
        }
    }
}

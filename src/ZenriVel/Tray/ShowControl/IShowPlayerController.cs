/*
 * Declares the show player's command surface and its observable status. IShowPlayerController
 * takes commands for mode, playback, queue edits, transport, volume, dimming, on-demand shows and
 * cues, and exposes log, override and Status members. IShowPlayerStatus and IShowPlayerEvent raise
 * PropertyChanged, and the status collections are observable, so consumers watch for changes
 * instead of polling. MobileCloudController, for instance, subscribes to these to push player
 * updates.
 */
using ZenriVel.PlayerLib;
using ZenriVel.PlayerLib.Comm;
using ZenriVel.Tray.Sequences;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using PlayerLib = ZenriVel.PlayerLib;

namespace ZenriVel.Tray.ShowControl
{
    public interface IShowPlayerController
    {
        /// <summary>
        /// The live status object; its nested events and collections are what MobileCloudController
        /// subscribes to.
        /// </summary>
        IShowPlayerStatus Status { get; }
        ObservableCollection<LogItem> LogItems { get; }
        String LastOnDemandShowFilepath { get; }
        bool SupportsLiveShows { get; }
        string LastCueFileDirectory { get; set; }
        String SequenceFolder { get; }
        ISequenceMetaProvider SequenceMetaProvider { get; }        
        void ClearLog();
        String GetFormattedLogText();

        /// <summary>
        /// Override changes are announced through the three events below.
        /// </summary>
        void AddOrUpdateShowOverride(ScheduledShowOverride showOverride);
        void RemoveShowOverrides(IEnumerable<Guid> showOverrideIds);
        IEnumerable<ScheduledShowOverride> GetShowOverrides();
        event EventHandler<ScheduledShowOverrideChangedEventArgs> ScheduledShowOverridesAdded;
        event EventHandler<ScheduledShowOverrideChangedEventArgs> ScheduledShowOverridesUpdated;
        event EventHandler<ScheduledShowOverrideChangedEventArgs> ScheduledShowOverridesRemoved;
        
        void SetPlayerMode(PlayerMode playerMode);
        void Stop(StopOption stopOption);
        void Play(IReadOnlyCollection<PlayOptions> sequenceFiles);
        void Interrupt(IReadOnlyCollection<PlayOptions> sequenceFiles, bool playingStartsNext);
        void Add(IReadOnlyCollection<PlayOptions> sequenceFiles, QueueLocation location);
        /// <summary>
        /// Queue entries are addressed by playback Guid, so Remove, Move and Copy take identifiers
        /// rather than entries.
        /// </summary>
        void Remove(IEnumerable<Guid> playbackIds);
        void Move(IEnumerable<Guid> playbackIds, QueueLocation location);
        void Copy(IEnumerable<Guid> playbackIds, QueueLocation location);
        void Clear();

        void Pause(StopOption stopOption);
        void Resume();
        void Next();
        void Previous();
        void Loop();
        void Unloop();
        void SetCurrentShowEndTime(DateTime? time);
        
        void SetVolume(int volumeLevel); 
        void Mute();
        void Unmute();
        void SetDimming(int dimmingLevel);
        /// <summary>
        /// start and end are nullable DateTime values.
        /// </summary>
        void SetOnDemandShow(StopOption stopOption, String showFilepath, DateTime? start, DateTime? end);

        void PlayCue(CueListItem item);
        void PlayNextCue();
    }

    /// <summary>
    /// A single show's state; it raises PropertyChanged, so flags such as IsPaused can be observed.
    /// </summary>
    public interface IShowPlayerEvent : INotifyPropertyChanged
    {
        string Filepath { get; }
        string Name { get; }
        DateTime? StartTime { get; }
        DateTime? EndTime { get; }
        bool IsShuttingDown { get; }
        bool HasStarted { get; }
        bool IsInitialized { get; }
        bool IsPaused { get; }
        bool IsInterrupted { get; }
        bool IsStopped { get; }
    }

    public interface IShowPlayerStatus : INotifyPropertyChanged
    {
        PlayerMode PlayerMode { get; }
        PlaybackState PlaybackState { get; }
        bool IsPaused { get; }
        bool IsStopped { get; }
        bool IsLooping { get; }
        bool IsMuted { get; }
        int VolumeLevel { get; }
        int DimmingLevel { get; }
        StopOption? PendingStopOption { get; }
        
        IShowPlayerEvent ScheduledShow { get; }
        IShowPlayerEvent OnDemandShow { get; }
        bool OnDemandShowActive { get; }
        /// <summary>
        /// ReadOnlyObservableCollection exposes CollectionChanged only through
        /// INotifyCollectionChanged, so subscribers must cast to that interface.
        /// </summary>
        ReadOnlyObservableCollection<IShowPlayerEvent> UpcomingShows { get; }
        IPlaybackQueue PlayingQueue { get; }
        IPlaybackQueue UpcomingQueue { get; }
        /// <summary>
        /// Exposed as a mutable ObservableCollection, unlike the read-only UpcomingShows.
        /// </summary>
        ObservableCollection<CueListItem> CueList { get; }
        IShowPlayerEvent ActiveShow { get; }
    }

    /// <summary>
    /// Disabled is the first member, so default(PlayerMode) is Disabled.
    /// </summary>
    public enum PlayerMode
    {
        Disabled,
        Show,
        Live,
        TimecodeLeader,
        TimecodeFollower
    }
}

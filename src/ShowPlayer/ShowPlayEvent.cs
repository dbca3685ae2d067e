/*
 * Holds one show's play state as bindable properties that raise change notifications. Two sources
 * fill it: a play-info record, which copies the full run state, or a monitored event, which copies
 * only file, name, times and shutdown and clears the run flags. The assignments go through the
 * generated properties, so bound views get a notification only for values that actually change.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ZenriVel.DotNetShared.Shows;
using ZenriVel.PlayerLib;
using ZenriVel.Tray.ShowControl;
using System;

namespace ShowPlayer
{
    internal sealed partial class ShowPlayEvent : ObservableObject, IShowPlayerEvent
    {
        /// <summary>
        /// Fields keep their defaults here, so ErrorText is null, whereas the cleared state from
        /// CopyFromPlayInfo(null) sets it to empty.
        /// </summary>
        public ShowPlayEvent()
        {
        }

        /// <summary>
        /// A null playInfo gives the cleared state.
        /// </summary>
        public ShowPlayEvent(IShowPlayInfo playInfo)
        {
            // Runs the same copy as a later refresh, so a new instance and an updated one hold
            // identical values for the same input.
            this.CopyFromPlayInfo(playInfo);
        }

        /// <summary>
        /// The toolkit generates a public Filepath property from this field, and the same applies
        /// to each field below. Code must assign the property, not the field, or no change
        /// notification is raised.
        /// </summary>
        [ObservableProperty]
        private string? filepath;

        [ObservableProperty]
        private string? name;

        [ObservableProperty]
        private DateTime? startTime;

        [ObservableProperty]
        private DateTime? endTime;

        [ObservableProperty]
        private bool isShuttingDown;

        [ObservableProperty]
        private bool hasStarted;

        [ObservableProperty]
        private bool isInitialized;

        /// <summary>
        /// This value is copied as given, with no clamping to a percent range.
        /// </summary>
        [ObservableProperty]
        private int initializePercentComplete;

        [ObservableProperty]
        private bool isPaused;

        [ObservableProperty]
        private bool isInterrupted;

        [ObservableProperty]
        private bool isStopped;

        [ObservableProperty]
        private bool hasError;

        [ObservableProperty]
        private string? errorText;

        /// <summary>
        /// Copies the whole play state. A null playInfo resets every field.
        /// </summary>
        public void CopyFromPlayInfo(IShowPlayInfo playInfo)
        {
            if (playInfo != null)
            {
                this.Filepath = playInfo.Filepath;
                this.Name = playInfo.Name;
                this.StartTime = playInfo.StartTime;
                this.EndTime = playInfo.EndTime;
                this.IsShuttingDown = playInfo.IsShuttingDown;
                this.IsInitialized = playInfo.IsInitialized;
                this.IsInterrupted = playInfo.IsInterrupted;
                this.IsPaused = playInfo.IsPaused;
                this.IsStopped = playInfo.IsStopped;
                this.HasStarted = playInfo.HasStarted;
                this.InitializePercentComplete = playInfo.InitializePercentComplete;
                this.HasError = playInfo.HasError;
                this.ErrorText = playInfo.ErrorText;
                // Returning here stops the reset below from overwriting the values just copied.
                return;
            }

            this.Filepath = null;
            this.Name = null;
            this.StartTime = null;
            this.EndTime = null;
            this.IsShuttingDown = false;
            this.IsInitialized = false;
            this.IsInterrupted = false;
            this.IsPaused = false;
            this.IsStopped = false;
            this.HasStarted = false;
            this.InitializePercentComplete = 0;
            this.HasError = false;
            // This branch sets ErrorText to empty, not null.
            this.ErrorText = string.Empty;
        }

        /// <summary>
        /// A monitored event carries no run state. This method never touches
        /// InitializePercentComplete, HasError or ErrorText, so they keep their last values.
        /// </summary>
        public void CopyFromMonitoredEvent(IMonitoredShowEvent showEvent)
        {
            if (showEvent != null)
            {
                // The event's Filename member feeds Filepath.
                this.Filepath = showEvent.Filename;
                this.Name = showEvent.Name;
                // A missing start or end becomes null. Times present are converted to local time.
                this.StartTime = showEvent.Range.HasStart ? showEvent.Range.StartTime.ToLocalTime() : null;
                this.EndTime = showEvent.Range.HasEnd ? showEvent.Range.EndTime.ToLocalTime() : null;
                this.IsShuttingDown = showEvent.ShuttingDown;
                // These flags are forced false, so a view bound here shows the show as not started
                // even after an earlier play-info copy.
                this.IsInitialized = false;
                this.IsInterrupted = false;
                this.IsPaused = false;
                this.IsStopped = false;
                this.HasStarted = false;
                return;
            }

            // This reset mirrors the non-null branch field for field.
            this.Filepath = null;
            this.Name = null;
            this.StartTime = null;
            this.EndTime = null;
            this.IsShuttingDown = false;
            this.IsInitialized = false;
            this.IsInterrupted = false;
            this.IsPaused = false;
            this.IsStopped = false;
            this.HasStarted = false;
        }
    }
}

/*
 * Holds a bindable snapshot of one show's state, copied either from a running player show or from
 * an upcoming scheduled show event. The CommunityToolkit source generator turns each
 * [ObservableProperty] field into a public property that raises PropertyChanged. Both
 * SyncShowEvent overloads assign through those properties, so bound views refresh. Passing null to
 * either overload clears the fields it handles back to null, false or zero.
 */
using System.ComponentModel;

using CommunityToolkit.Mvvm.ComponentModel;

using ZenriVel.DotNetShared.Shows;
using ZenriVel.PlayerLib;

using System.Text.Json.Serialization;

namespace ZenriVel.Tray.ShowControl {
    internal sealed partial class ShowPlayerEvent : ObservableObject, IShowPlayerEvent, INotifyPropertyChanged {
        /// <summary>
        /// Backing field for Filepath, which is written by hand so it can carry [JsonIgnore] and
        /// stay out of JSON output while still raising change notification.
        /// </summary>
        private string filepath;

        [ObservableProperty]
        private string name;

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

        [ObservableProperty]
        private double initializePercentComplete;

        [ObservableProperty]
        private bool isPaused;

        [ObservableProperty]
        private bool isInterrupted;

        [ObservableProperty]
        private bool isStopped;

        [ObservableProperty]
        private bool isWaitingForStartTrigger;

        [ObservableProperty]
        private bool isOnDemandShow;

        [ObservableProperty]
        private bool hasError;

        [ObservableProperty]
        private string errorText;

        public ShowPlayerEvent() {
        }

        /// <summary>
        /// Fills every property at once from a running show; a null show gives the cleared state.
        /// </summary>
        public ShowPlayerEvent(IPlayerShow show) {
            SyncShowEvent(show);
        }


        [JsonIgnore]
        public string Filepath {
            get => filepath;
            set {
                // SetProperty raises PropertyChanged only when the value actually changes; its
                // bool result is discarded.
                _ = SetProperty(ref filepath, value);
            }
        }


        public void SyncShowEvent(IPlayerShow showPlayInfo) {
            if (showPlayInfo != null) {
                Filepath = showPlayInfo.Filepath;
                Name = showPlayInfo.Name;
                StartTime = showPlayInfo.StartTime;
                EndTime = showPlayInfo.EndTime;
                IsShuttingDown = showPlayInfo.IsShuttingDown;
                IsInitialized = showPlayInfo.IsInitialized;
                IsInterrupted = showPlayInfo.IsInterrupted;
                IsPaused = showPlayInfo.IsPaused;
                IsStopped = showPlayInfo.IsStopped;
                // Only the schedule type is read from Monitoring; any ScheduleType other than
                // OnDemand counts as not on-demand.
                IsOnDemandShow = showPlayInfo.Monitoring.ScheduleType == ScheduleType.OnDemand;
                HasStarted = showPlayInfo.HasStarted;
                IsWaitingForStartTrigger = showPlayInfo.IsWaitingForStartTrigger;
                InitializePercentComplete = showPlayInfo.InitializePercentComplete;
                HasError = showPlayInfo.HasError;
                // When ErrorText is null or empty, the warning text is shown instead, so a show
                // with only a warning still displays a message here.
                ErrorText = string.IsNullOrEmpty(showPlayInfo.ErrorText) ? showPlayInfo.WarningText : showPlayInfo.ErrorText;
            } else {
                Filepath = null;
                Name = null;
                StartTime = null;
                EndTime = null;
                IsShuttingDown = false;
                IsInitialized = false;
                IsInterrupted = false;
                IsPaused = false;
                IsStopped = false;
                IsWaitingForStartTrigger = false;
                IsOnDemandShow = false;
                HasStarted = false;
                InitializePercentComplete = 0;
                HasError = false;
                // Cleared to an empty string, unlike Filepath and Name, which become null.
                ErrorText = string.Empty;
            }
        }

        /// <summary>
        /// Describes a show that has not started yet, so every running-state flag is set to false.
        /// InitializePercentComplete, IsWaitingForStartTrigger, HasError and ErrorText are not
        /// assigned here and keep whatever the last sync left.
        /// </summary>
        public void SyncShowEvent(MonitoredShowEvent upcomingShow) {
            if (upcomingShow != null) {
                Filepath = upcomingShow.Filepath;
                Name = upcomingShow.Name;
                // A range without a start or end gives null; present times are converted with
                // ToLocalTime before display.
                StartTime = upcomingShow.Range.HasStart ? upcomingShow.Range.StartTime.ToLocalTime() : null;
                EndTime = upcomingShow.Range.HasEnd ? upcomingShow.Range.EndTime.ToLocalTime() : null;
                IsShuttingDown = false;
                IsInitialized = false;
                IsInterrupted = false;
                IsPaused = false;
                IsStopped = false;
                IsOnDemandShow = upcomingShow.ScheduleType == ScheduleType.OnDemand;
                HasStarted = false;
            } else {
                Filepath = null;
                Name = null;
                StartTime = null;
                EndTime = null;
                IsShuttingDown = false;
                IsInitialized = false;
                IsInterrupted = false;
                IsPaused = false;
                IsStopped = false;
                IsOnDemandShow = false;
                HasStarted = false;
            }

        }
    }
}

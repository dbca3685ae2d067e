/*
 * Contract for the SD card screen. It lists removable drives and holds the show being edited,
 * including its playlist, weekly schedule, play, schedule and between-show types, port assignments
 * and director options, and it writes the result to a card. Because it extends
 * INotifyPropertyChanged, bound views can follow property changes. Separate events signal changes
 * to drives, schedule selection, the card show list and port assignments. Port updates and
 * WriteSingleSD take an int progress reporter and a cancellation token.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using ZenriVel.Tray.Shows;
using ZenriVel.Tray.Networks;
using Microsoft.Win32;
using System.Threading;
using System.Threading.Tasks;
using ZenriVel.PlayerLib;

namespace ZenriVel.Tray.SDCards
{
    public interface ISDCardsController : INotifyPropertyChanged
    {
        // events
        event EventHandler DrivesChanged;
        event EventHandler ScheduleSelectionChanged;
        event EventHandler CardShowListUpdated;
        event EventHandler AssignedPortsChanged;

        Microsoft.Extensions.Logging.ILogger Logger { get; }

        // methods
        bool UpdateRemovableDrives(string selectedName);
        void UpdateSelectedDrivePath();
        void ResetShow();
        void SetAllSelectedDays(bool isSelected);
        /// <summary>
        /// SelectedShow has no setter, so through this interface this asynchronous method is the
        /// only way to change the show.
        /// </summary>
        Task SetSelectedShowAsync(SDCardShow newShow);
        /// <summary>
        /// This method returns void rather than a Task, so the calling thread stays busy for the
        /// whole port update.
        /// </summary>
        void UpdatePortAssignments(IProgress<int> progress, CancellationToken cancellationToken);
        void AddDirector(int numPorts);
        Task WriteSingleSD(DotNetShared.LORResult result, IProgress<int> progress, CancellationToken cancellationToken);

        // properties
        // List of all removable drives which can accommodate an
        // SD Card Director image.
        ObservableCollection<DriveItem> RemovableDrives { get; }

        // The drive path of the selected SD Card
        string SelectedDrivePath { get; }

        SDCardShow SelectedShow { get; }

        // Selects a Director or an MP3 Player
        DirectorKind DirectorKind { get; set; }

        // Port count for first director
        int FirstDirectorPortCount { get; set; }

        string DirectorDescription { get; }

        bool IsNewShow { get; set; }

        #region SDCard Version 2

        /// <summary>
        /// DirectorGen has explicit values 1, 3 and 4, so numbers such as 2 are not named
        /// generations.
        /// </summary>
        DirectorGen DirectorGen { get; set; }

        Playlist Playlist { get; }

        DaySchedule[] Schedule { get; }

        SDPlayType PlayType { get; set; }

        int MaxTrigger { get; }

        bool CanHaveTrigger { get; }

        bool CanHaveSchedule { get; }

        bool CanPlayRoundRobin { get; }

        SDScheduleType ScheduleType { get; set; }

        SDBetweenShows BetweenShows { get; set; }

        RepeatOption[] RepeatOptions { get; }

        string FillerSequencePath { get; set; }

        string StartSequencePath { get; set; }

        SDCardShow[] CardShows { get; }

        // SDCards Port Assignments
        ObservableCollection<DirectorPort> PortAssignments { get; }

        // LOR Port speeds
        List<LORSerialPortSpeedInfo> LORSerialPortSpeeds { get; }
        #endregion

        bool LockStep { get; set; }

        bool SetTime { get; set; }

        bool StripMp3Tags { get; set; }

        bool LightsOffAtEnd { get; set; }

        bool Interruptible { get; set; }

        bool MultipleDirectors { get; set; }

        TimeSpan SetTimeOfDay { get; set; }

        DayOfWeek SetTimeDayOfWeek { get; set; }
    }
}

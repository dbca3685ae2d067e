/*
 * Describes a bindable playback queue and its entries. Each item raises property changes and
 * carries an id, file and media paths, source, timing, pause flags, metadata and error state. The
 * queue exposes its items with a total duration.
 */
using ZenriVel.PlayerLib;
using ZenriVel.PlayerLib.Comm;
using ZenriVel.Tray.Sequences;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using PlayerLib = ZenriVel.PlayerLib;

namespace ZenriVel.Tray.ShowControl
{
    public interface IPlaybackItem : INotifyPropertyChanged
    {
        Guid Id { get; }
        string Filepath { get; }
        string Name { get; }
        bool HasMediaFile { get; }
        string MediaFilepath { get; }
        PlaySource SequenceSource { get; }
        DateTime? StartTime { get; }
        TimeSpan Duration { get; }
        TimeSpan PlayedDuration { get; }
        TimeSpan RemainingDuration { get; }
        bool IsPauseOnStart { get; }
        bool IsPauseOnEnd { get; }
        bool IsTimeDelay { get; }
        SequenceMeta Meta { get; set; }
        bool HasError { get; }
        string ErrorText { get; }
    }

    public interface IPlaybackQueue : INotifyPropertyChanged
    {
        /// <summary>
        /// A ReadOnlyObservableCollection lets views watch items being added and removed while
        /// blocking changes made through this property.
        /// </summary>
        ReadOnlyObservableCollection<IPlaybackItem> Items { get; }
        TimeSpan Duration { get; }
    }
}

/*
 * An editable, observable playlist of sequences that keeps each sequence's meta data, position and
 * start offset, and its own total Duration, in step with the collection. Meta comes from the
 * injected provider whenever sequences are added, replaced or reset. The playlist listens to each
 * meta object, so a later duration change retimes every sequence. CopyFrom and CopyTo move the
 * settings between this object and the shared IPlaylist model, choosing the animation or musical
 * mapping of PlaybackOrder by the shared playlist's type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using ZenriVel.DotNetShared.Shows;
using ZenriVel.Tray.Sequences;
using ZenriVel.Tray.Shows;
using SharedPlaylist = ZenriVel.DotNetShared.Shows.Playlist;

namespace ZenriVel.Tray.Shows
{
    public class Playlist : ObservableObject, IEquatable<Playlist>
    {
        private readonly PlaylistType _type;
        private readonly ISequenceMetaProvider _sequenceMetaProvider;
        private string _name;
        private readonly ObservableCollection<Sequence> _sequences;
        private bool _lightsOffAtEnd;
        private TimeSpan _delay;
        private bool _shuffleAllowsBackToBack;
        private bool _shuffleWithReplacement;
        private PlaybackOrder _playbackOrder;
        private string _cleanupSequenceFilepath;
        private TimeSpan _duration;

        /// <summary>
        /// The string fields are set before any property setter runs, so notifications never see
        /// null. The collection handler is attached only after the initial items are in place, so
        /// RefreshMetaInformation is what loads meta and timing for them. New playlists start with
        /// LightsOffAtEnd true and Sequential order.
        /// </summary>
        public Playlist(ISequenceMetaProvider sequenceMetaProvider, PlaylistType type, string name, IEnumerable<Sequence> sequences)
        {
            _name = string.Empty;
            _cleanupSequenceFilepath = string.Empty;
            _duration = TimeSpan.Zero;
            _sequenceMetaProvider = sequenceMetaProvider;
            _type = type;
            Name = name;
            _sequences = new ObservableCollection<Sequence>(sequences);
            LightsOffAtEnd = true;
            PlaybackOrder = PlaybackOrder.Sequential;
            Sequences.CollectionChanged += OnSequenceCollectionChanged;
            this.RefreshMetaInformation();
        }

        public Playlist(ISequenceMetaProvider sequenceMetaProvider, PlaylistType type, string name)
            : this(sequenceMetaProvider, type, name, Enumerable.Empty<Sequence>())
        {
        }

        /// <summary>
        /// Builds new Sequence objects from the file paths only. Meta, index and start time are
        /// fetched and computed again for the copy instead of being taken from the original. Type
        /// and the meta provider are taken over as they are.
        /// </summary>
        public Playlist(Playlist other)
        {
            _name = string.Empty;
            _cleanupSequenceFilepath = string.Empty;
            _duration = TimeSpan.Zero;
            _sequenceMetaProvider = other._sequenceMetaProvider;
            _type = other.Type;
            Name = other.Name;
            _sequences = new ObservableCollection<Sequence>(other.Sequences.Select(x => new Sequence(x.Filepath)));
            LightsOffAtEnd = other.LightsOffAtEnd;
            Delay = other.Delay;
            ShuffleAllowsBackToBack = other.ShuffleAllowsBackToBack;
            ShuffleWithReplacement = other.ShuffleWithReplacement;
            PlaybackOrder = other.PlaybackOrder;
            CleanupSequenceFilepath = other.CleanupSequenceFilepath;
            Sequences.CollectionChanged += OnSequenceCollectionChanged;
            this.RefreshMetaInformation();
        }

        public PlaylistType Type => _type;

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        public ObservableCollection<Sequence> Sequences => _sequences;

        public bool LightsOffAtEnd
        {
            get => _lightsOffAtEnd;
            set => SetProperty(ref _lightsOffAtEnd, value);
        }

        /// <summary>
        /// Delay between sequences in a playlist.
        /// </summary>
        public TimeSpan Delay
        {
            get => _delay;
            set => SetProperty(ref _delay, value);
        }

        public bool ShuffleAllowsBackToBack
        {
            get => _shuffleAllowsBackToBack;
            set => SetProperty(ref _shuffleAllowsBackToBack, value);
        }

        public bool ShuffleWithReplacement
        {
            get => _shuffleWithReplacement;
            set => SetProperty(ref _shuffleWithReplacement, value);
        }

        public PlaybackOrder PlaybackOrder
        {
            get => _playbackOrder;
            set => SetProperty(ref _playbackOrder, value);
        }

        public string CleanupSequenceFilepath
        {
            get => _cleanupSequenceFilepath;
            set => SetProperty(ref _cleanupSequenceFilepath, value);
        }

        /// <summary>
        /// Derived from Type, which is readonly and so cannot change after construction.
        /// </summary>
        public bool AreMusicalSequencesAllowed => Type == PlaylistType.Musical;

        public TimeSpan Duration
        {
            get => _duration;
            // Only UpdateSequenceTiming writes Duration.
            private set => SetProperty(ref _duration, value);
        }

        /// <summary>
        /// Clear raises a Reset, and each Add raises an Add event, so meta is fetched file by file
        /// and timing is recomputed after every add. An unmapped animation or musical value throws
        /// InvalidOperationException after the sequences have already been replaced.
        /// </summary>
        public void CopyFrom(IPlaylist playlist)
        {
            Sequences.Clear();
            foreach (string filepath in playlist.Filenames)
            {
                Sequences.Add(new Sequence(filepath));
            }

            CleanupSequenceFilepath = playlist.Cleanup;
            Delay = playlist.Delay;
            LightsOffAtEnd = playlist.LightsOffAtEnd;
            PlaybackOrder = (playlist.PlaylistType == SharedPlaylist.PLAYLIST_TYPE.ANIMATION)
                ? playlist.AnimationType.ToPlaybackOrder()
                : playlist.MusicalType.ToPlaybackOrder();
            ShuffleAllowsBackToBack = playlist.ShuffleAllowsBackToBack;
            ShuffleWithReplacement = playlist.ShuffleWithReplacement;
        }

        public void CopyTo(IPlaylist playlist)
        {
            playlist.Filenames.Clear();
            playlist.Filenames.AddRange(Sequences.Select(x => x.Filepath));
            playlist.Cleanup = CleanupSequenceFilepath;
            playlist.Delay = Delay;
            playlist.LightsOffAtEnd = LightsOffAtEnd;
            // A Concurrent order written to a musical playlist, or Shuffle written to an animation
            // playlist, throws from the extension method. By then Filenames, Cleanup, Delay and
            // LightsOffAtEnd have already been written.
            if (playlist.PlaylistType == SharedPlaylist.PLAYLIST_TYPE.ANIMATION)
            {
                playlist.AnimationType = PlaybackOrder.ToAnimationType();
            }
            else
            {
                playlist.MusicalType = PlaybackOrder.ToMusicalType();
            }

            playlist.ShuffleAllowsBackToBack = ShuffleAllowsBackToBack;
            playlist.ShuffleWithReplacement = ShuffleWithReplacement;
        }

        /// <summary>
        /// Refetches meta for every current sequence and then recomputes indices, start times and
        /// Duration.
        /// </summary>
        public void RefreshMetaInformation()
        {
            UpdateMetaInformation(Sequences);
            UpdateSequenceTiming();
        }

        /// <summary>
        /// Compares Type, the sequences in order using Sequence's own equality, and the playback
        /// settings. Name and Duration take no part, so two playlists that differ only in name are
        /// equal.
        /// </summary>
        public bool Equals(Playlist? other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            return Equals(Type, other.Type) && Sequences.SequenceEqual(other.Sequences) && Equals(LightsOffAtEnd, other.LightsOffAtEnd) && Equals(Delay, other.Delay) && Equals(ShuffleAllowsBackToBack, other.ShuffleAllowsBackToBack) && Equals(ShuffleWithReplacement, other.ShuffleWithReplacement) && Equals(PlaybackOrder, other.PlaybackOrder) && Equals(CleanupSequenceFilepath, other.CleanupSequenceFilepath);
        }

        public override bool Equals(object? obj)
        {
            return Equals(obj as Playlist);
        }

        /// <summary>
        /// Uses only the sequence count, which equal playlists share, so the hash agrees with
        /// Equals. Because Sequences is mutable, the hash changes whenever items are added or
        /// removed.
        /// </summary>
        public override int GetHashCode()
        {
            return Sequences.Count.GetHashCode();
        }

        private void OnSequenceCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            // A Reset carries no item list, so meta is refetched for whatever the collection holds
            // now, which is nothing right after Clear.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                UpdateMetaInformation(Sequences);
            }
            else if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace)
            {
                if (e.NewItems != null)
                {
                    UpdateMetaInformation(e.NewItems.OfType<Sequence>());
                }
            }

            // Runs for every action, including Remove and Move.
            UpdateSequenceTiming();
        }

        private void UpdateMetaInformation(IEnumerable<Sequence> sequences)
        {
            foreach (Sequence sequence in sequences)
            {
                // Each sequence takes whatever meta object the provider returns for its path,
                // replacing any earlier one.
                sequence.Meta = _sequenceMetaProvider.GetSequenceMeta(sequence.Filepath);
                // Meta values arrive later on the UI dispatcher (and again when the file changes),
                // so timing is redone whenever a duration changes.
                sequence.Meta.PropertyChanged -= OnMetaPropertyChanged;
                sequence.Meta.PropertyChanged += OnMetaPropertyChanged;
            }
        }

        /// <summary>
        /// Only a Duration change affects timing. Changes to other meta properties are ignored.
        /// </summary>
        private void OnMetaPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(SequenceMeta.Duration))
            {
                UpdateSequenceTiming();
            }
        }

        /// <summary>
        /// Walks the sequences in collection order, numbering them from 1 and giving each the sum
        /// of the earlier durations as its start. For example, durations of 30s, 45s and 20s give
        /// indices 1, 2 and 3, starts of 0s, 30s and 75s, and a Duration of 95s. An empty playlist
        /// gets a Duration of zero.
        /// </summary>
        private void UpdateSequenceTiming()
        {
            var sequenceIndex = 1;
            var startTime = TimeSpan.Zero;
            foreach (Sequence sequence in Sequences)
            {
                sequence.PlaylistIndex = sequenceIndex;
                sequence.PlaylistStartTime = startTime;
                startTime += sequence.Meta.Duration;
                sequenceIndex++;
            }

            Duration = startTime;
        }
    }
}

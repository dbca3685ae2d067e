namespace ZenriVel.Tray.Shows
{
    #region Using Directives

    using System;
    using System.Linq;

    using CommunityToolkit.Mvvm.ComponentModel;
    using InteractiveGroupExtensions;
    using ZenriVel.Tray.Sequences;

    #endregion

    /// <summary>
    ///     Defines the <see cref="TriggeredSequences" />
    /// </summary>
    public sealed class TriggeredSequences : ObservableObject, IEquatable<TriggeredSequences>
    {
        #region Fields

        /// <summary>
        ///     Defines the playlist
        /// </summary>
        private readonly Playlist playlist;

        /// <summary>
        ///     Defines the trigger
        /// </summary>
        private readonly Trigger trigger;

        #endregion

        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="TriggeredSequences" /> class.
        /// </summary>
        /// <param name="sequenceMetaProvider">The sequenceMetaProvider<see cref="ISequenceMetaProvider" /></param>
        /// <param name="type">The type<see cref="InteractiveGroupType" /></param>
        public TriggeredSequences(
            ISequenceMetaProvider sequenceMetaProvider,
            InteractiveGroupType type)
        {
            // The group type only chooses the playlist type. The trigger starts at its defaults:
            // network 0, unit 1, input 1.
            this.playlist = new(
                sequenceMetaProvider,
                type.GetPlaylistType(),
                ZenriVel.UI.Properties.Resources.SequencesTitle);
            this.trigger = new();
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="TriggeredSequences" /> class.
        /// </summary>
        /// <param name="other">The other<see cref="TriggeredSequences" /></param>
        public TriggeredSequences(TriggeredSequences other)
        {
            // The copy builds new Playlist and Trigger objects from the other's. Edits to the
            // copy's trigger do not reach the original's trigger.
            this.playlist = new(other.playlist);
            this.trigger = new(other.trigger);
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="TriggeredSequences" /> class.
        /// </summary>
        /// <param name="sequenceMetaProvider">The sequenceMetaProvider<see cref="ISequenceMetaProvider" /></param>
        /// <param name="type">The type<see cref="InteractiveGroupType" /></param>
        /// <param name="other">The other<see cref="ZenriVel.DotNetShared.Shows.TriggeredSequences" /></param>
        public TriggeredSequences(
            ISequenceMetaProvider sequenceMetaProvider,
            InteractiveGroupType type,
            ZenriVel.DotNetShared.Shows.TriggeredSequences other)
        {
            this.playlist = new(
                sequenceMetaProvider,
                type.GetPlaylistType(),
                ZenriVel.UI.Properties.Resources.SequencesTitle,
                other.Sequences.Select(x => new Sequence(x)));
            // The trigger's name is copied as the shared trigger reports it.
            this.trigger = new(other.Trigger);
        }

        #endregion

        #region Properties

        /// <summary>
        ///     Gets the Playlist
        /// </summary>
        public Playlist Playlist =>
            this.playlist;

        /// <summary>
        ///     Gets the Trigger
        /// </summary>
        public Trigger Trigger =>
            this.trigger;

        #endregion

        #region Methods

        /// <summary>
        ///     The Equals
        /// </summary>
        /// <param name="other">The other<see cref="TriggeredSequences" /></param>
        /// <returns>The <see cref="bool" /></returns>
        public bool Equals(TriggeredSequences? other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }

            if (ReferenceEquals(this, other)) return true;

            // Equality goes through Trigger.Equals and Playlist's Equals. Both objects are
            // mutable, so equality and the hash code change as they are edited. Instances held as
            // dictionary keys or set members should not be edited.
            return Equals(this.trigger, other.trigger)
                && Equals(this.playlist, other.playlist);
        }

        /// <summary>
        ///     The Equals
        /// </summary>
        /// <param name="obj">The obj<see cref="object" /></param>
        /// <returns>The <see cref="bool" /></returns>
        public override bool Equals(object? obj) =>
            this.Equals(obj as TriggeredSequences);

        /// <summary>
        ///     The GetHashCode
        /// </summary>
        /// <returns>The <see cref="int" /></returns>
        public override int GetHashCode() =>
            this.Playlist.GetHashCode() ^ this.Trigger.GetHashCode();

        #endregion
    }
}

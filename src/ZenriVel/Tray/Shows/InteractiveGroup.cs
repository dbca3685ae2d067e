using System.Collections.ObjectModel;
using System.Diagnostics;
using CommunityToolkit.Mvvm.ComponentModel;
using InteractiveGroupExtensions;
using ZenriVel.Tray.Sequences;
using ZenriVel.UI.Properties;

namespace ZenriVel.Tray.Shows
{
    /// <summary>
    /// A group's type is fixed at construction. Name, the end-of-show lights setting and the
    /// trigger list can be edited, and all of them count toward equality.
    /// </summary>
    [DebuggerDisplay("{Name}-{Type}")]
    public sealed class InteractiveGroup : ObservableObject, IEquatable<InteractiveGroup>
    {
        private readonly InteractiveGroupType _type;

        private readonly ISequenceMetaProvider _sequenceMetaProvider;

        private string _name = string.Empty;

        private readonly ObservableCollection<TriggeredSequences> _triggers = new();

        private bool _lightsOffAtEnd;

        /// <summary>
        /// Initializes a new instance of the <see cref="InteractiveGroup" /> class.
        /// </summary>
        /// <param name="sequenceMetaProvider">The sequence meta provider.</param>
        /// <param name="type">The type.</param>
        public InteractiveGroup(ISequenceMetaProvider sequenceMetaProvider, InteractiveGroupType type)
        {
            _sequenceMetaProvider = sequenceMetaProvider;
            _type = type;
            Name = _type.GetTitle();
            // A new group always starts with one empty trigger entry.
            TriggeredSequences.Add(CreateTriggeredSequences());
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InteractiveGroup" /> class.
        /// </summary>
        /// <param name="other">The other.</param>
        public InteractiveGroup(InteractiveGroup other)
        {
            _sequenceMetaProvider = other._sequenceMetaProvider;
            _type = other._type;
            Name = other.Name;
            LightsOffAtEnd = other.LightsOffAtEnd;
            // Each trigger entry is rebuilt through its copy constructor, so the copy gets its own
            // collection and editing it does not change the source's list.
            _triggers = new ObservableCollection<TriggeredSequences>(other.TriggeredSequences.Select(x => new TriggeredSequences(x)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InteractiveGroup" /> class.
        /// </summary>
        /// <param name="sequenceMetaProvider">The sequence meta provider.</param>
        /// <param name="other">The other.</param>
        public InteractiveGroup(ISequenceMetaProvider sequenceMetaProvider, DotNetShared.Shows.InteractiveGroup other)
        {
            _sequenceMetaProvider = sequenceMetaProvider;
            // An unrecognised type name is read as Jukebox.
            _type = other.TypeName.ParseGroupType();
            Name = other.Name;
            LightsOffAtEnd = other.LightsOffAtEnd;
            _triggers = new ObservableCollection<TriggeredSequences>(other.TriggeredSequences.Select(x => new TriggeredSequences(sequenceMetaProvider, _type, x)));
        }

        /// <summary>
        /// Gets the type.
        /// </summary>
        public InteractiveGroupType Type => _type;

        /// <summary>
        /// Gets the sequence meta provider.
        /// </summary>
        public ISequenceMetaProvider SequenceMetaProvider => _sequenceMetaProvider;

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        /// <summary>
        /// Gets the triggers.
        /// </summary>
        public ObservableCollection<TriggeredSequences> TriggeredSequences => _triggers;

        /// <summary>
        /// Gets or sets a value indicating whether the lights are turned off at the end.
        /// </summary>
        public bool LightsOffAtEnd
        {
            get => _lightsOffAtEnd;
            set => SetProperty(ref _lightsOffAtEnd, value);
        }

        /// <summary>
        /// Creates the trigger.
        /// </summary>
        /// <returns>TriggeredSequences.</returns>
        public TriggeredSequences CreateTriggeredSequences() => new(SequenceMetaProvider, Type);

        /// <summary>
        /// Converts to legacy.
        /// </summary>
        /// <returns>DotNetShared.Shows.InteractiveGroup.</returns>
        public DotNetShared.Shows.InteractiveGroup AsLegacyGroup()
        {
            // The legacy format has no type field. The type is carried by the Independent and
            // Interruptible flags: Jukebox sets false/false, Soundboard sets false/true and
            // MagicToy sets true/true.
            var legacyGroup = new DotNetShared.Shows.InteractiveGroup();

            if (Type == InteractiveGroupType.Jukebox)
            {
                legacyGroup.Independent = false;
                legacyGroup.Interruptible = false;
            }
            else if (Type == InteractiveGroupType.Soundboard)
            {
                legacyGroup.Independent = false;
                legacyGroup.Interruptible = true;
            }
            else if (Type == InteractiveGroupType.MagicToy)
            {
                legacyGroup.Independent = true;
                legacyGroup.Interruptible = true;
            }

            legacyGroup.Name = Name;
            legacyGroup.LightsOffAtEnd = LightsOffAtEnd;
            legacyGroup.ClearTriggeredSequences();

            foreach (var t in TriggeredSequences)
            {
                // Only the trigger's network, unit, input and name, plus the file path of each
                // sequence, reach the legacy format. Other playlist data is dropped.
                var oldTrigger = new DotNetShared.Shows.TriggeredSequences(new DotNetShared.Shows.Trigger(t.Trigger.Network, t.Trigger.UnitId, t.Trigger.InputNumber, t.Trigger.Name),
                    t.Playlist.Sequences.Select(s => s.Filepath));

                legacyGroup.AddTriggeredSequences(oldTrigger);
            }

            return legacyGroup;
        }

        /// <summary>
        /// Equals compares the trigger entries item by item, so only their count is hashed.
        /// </summary>
        public override int GetHashCode() => Type.GetHashCode() ^ Name.GetHashCode() ^ TriggeredSequences.Count.GetHashCode() ^ LightsOffAtEnd.GetHashCode();

        public override bool Equals(object obj) => Equals(obj as InteractiveGroup);

        public bool Equals(InteractiveGroup other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Trigger order matters: the same triggers in a different order are not equal.
            return Equals(Type, other.Type)
                && string.Equals(Name, other.Name)
                && Equals(LightsOffAtEnd, other.LightsOffAtEnd)
                && TriggeredSequences.SequenceEqual(other.TriggeredSequences);
        }
    }
}

/*
 * Models an E1.31 output that covers an inclusive range of DMX universes over IP. New instances
 * start on port 5568. Range edits rebuild the description and raise a change notice for the
 * derived count, and the start universe also drives the sort key. Equality and cloning use the
 * base IP fields plus the range.
 */
using static ZenriVel.UI.Properties.Resources;

namespace ZenriVel.Tray.Networks;

public sealed class E131Network : IPNetwork, IDmxNetwork, IEquatable<E131Network>
{
    public static readonly int DefaultPort = 5568;
    private int _startDmxUniverse;
    private int _endDmxUniverse;

    public E131Network()
    {
        // Only the parameterless constructor sets this port. The copy constructor takes the port
        // from the source through the base.
        Port = DefaultPort;
    }

    public E131Network(E131Network copy) : base(copy)
    {
        StartDmxUniverse = copy.StartDmxUniverse;
        EndDmxUniverse = copy.EndDmxUniverse;
    }

    public int StartDmxUniverse
    {
        get => _startDmxUniverse;
        set
        {
            if (SetProperty(ref _startDmxUniverse, value))
            {
                UpdateDesc();
                // The 70000 offset groups DMX networks and orders them by start universe.
                SortCode = 70000 + _startDmxUniverse;
                OnPropertyChanged(nameof(DmxUniverseCount));
            }
        }
    }

    public int EndDmxUniverse
    {
        get => _endDmxUniverse;
        set
        {
            if (SetProperty(ref _endDmxUniverse, value))
            {
                UpdateDesc();
                OnPropertyChanged(nameof(DmxUniverseCount));
            }
        }
    }

    /// <summary>
    /// With start 1 and end 10 this gives 10 universes.
    /// </summary>
    public int DmxUniverseCount => EndDmxUniverse - StartDmxUniverse + 1;

    public override int GetHashCode() => base.GetHashCode();

    public override bool Equals(object? obj) => Equals(obj as E131Network);

    public bool Equals(E131Network? obj)
    {
        if (obj is null)
        {
            return false;
        }

        return base.Equals(obj) &&
               StartDmxUniverse == obj.StartDmxUniverse &&
               EndDmxUniverse == obj.EndDmxUniverse;
    }

    public override NetworkBase DeepClone() => new E131Network(this);

    /// <summary>
    /// A single-universe or inverted range shows only the start. Otherwise it shows "start-end".
    /// </summary>
    private void UpdateDesc() => UINetworkDescription = DmxUniverseCount <= 1
            ? $"{P2P}: {StartDmxUniverse}"
            : $"{P2P}: {StartDmxUniverse}-{EndDmxUniverse}";
}

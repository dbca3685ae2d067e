/*
 * Models an Art-Net output that covers a range of DMX universes over an IP network, and adds a
 * zero-based adjustment flag. Changing either end of the range rebuilds the UI description and
 * raises a change notice for the derived universe count. The start universe also sets the sort
 * key. Equality, copying and DeepClone all use the base IP fields plus the three values held here.
 */
using static ZenriVel.UI.Properties.Resources;

namespace ZenriVel.Tray.Networks;

public sealed class ArtNetNetwork : IPNetwork, IEquatable<ArtNetNetwork>, IDmxNetwork
{
    private bool _useZeroBasedUniverseAdjustment;
    private int _startDmxUniverse;
    private int _endDmxUniverse;

    public ArtNetNetwork()
    {
    }

    /// <summary>
    /// The values are copied through the property setters, so the description and sort key are
    /// rebuilt for the clone the same way a user edit would rebuild them.
    /// </summary>
    public ArtNetNetwork(ArtNetNetwork copy) : base(copy)
    {
        UseZeroBasedUniverseAdjustment = copy.UseZeroBasedUniverseAdjustment;
        StartDmxUniverse = copy.StartDmxUniverse;
        EndDmxUniverse = copy.EndDmxUniverse;
    }

    public bool UseZeroBasedUniverseAdjustment
    {
        get => _useZeroBasedUniverseAdjustment;
        set => SetProperty(ref _useZeroBasedUniverseAdjustment, value);
    }

    public int StartDmxUniverse
    {
        get => _startDmxUniverse;
        set
        {
            // The follow-up work runs only when SetProperty returns true, which is the only signal
            // of a change this code uses.
            if (SetProperty(ref _startDmxUniverse, value))
            {
                UpdateDesc();
                // Sorts by start universe, e.g. universe 5 gives 70005.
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
    /// The range is inclusive: start 3 and end 7 give 7 - 3 + 1 = 5. If end is below start, the
    /// count falls to zero or below.
    /// </summary>
    public int DmxUniverseCount => EndDmxUniverse - StartDmxUniverse + 1;

    /// <summary>
    /// The hash uses only base state. Objects this Equals calls equal also pass base.Equals, so
    /// they share the hash.
    /// </summary>
    public override int GetHashCode() => base.GetHashCode();

    public override bool Equals(object? obj) => Equals(obj as ArtNetNetwork);

    public bool Equals(ArtNetNetwork? obj)
    {
        if (obj is null)
        {
            return false;
        }

        return base.Equals(obj) &&
               UseZeroBasedUniverseAdjustment == obj.UseZeroBasedUniverseAdjustment &&
               StartDmxUniverse == obj.StartDmxUniverse &&
               EndDmxUniverse == obj.EndDmxUniverse;
    }

    public override NetworkBase DeepClone() => new ArtNetNetwork(this);

    /// <summary>
    /// A count of 1 or less shows only the start, for example universe 4. Wider ranges show
    /// "start-end".
    /// </summary>
    private void UpdateDesc() => UINetworkDescription = DmxUniverseCount <= 1
            ? $"{P2P}: {StartDmxUniverse}"
            : $"{P2P}: {StartDmxUniverse}-{EndDmxUniverse}";
}

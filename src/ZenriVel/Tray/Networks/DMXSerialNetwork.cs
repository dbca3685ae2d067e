/*
 * Models a DMX output sent through a serial adapter, covering exactly one universe. Setting the
 * start universe rebuilds the description, sets the sort key and raises a change notice for the
 * end universe that mirrors it. The adapter name and protocol are plain notifying values, and the
 * protocol picks the connection text.
 */
using ZenriVel.DotNetShared;
using ZenriVel.UI.Properties;
using static ZenriVel.UI.Properties.Resources;

namespace ZenriVel.Tray.Networks;

public sealed class DMXSerialNetwork : SerialNetwork, IEquatable<DMXSerialNetwork>, IDmxNetwork
{
    private int _startDmxUniverse;
    private string _adapter;
    private DmxAdapterProtocol _adapterProtocol;

    public DMXSerialNetwork()
    {
        // Adapter starts from the WhichDmx resource text, so the field is never left unset.
        _adapter = WhichDmx;
    }

    public DMXSerialNetwork(DMXSerialNetwork copy) : base(copy)
    {
        _adapter = WhichDmx;
        StartDmxUniverse = copy.StartDmxUniverse;
        Adapter = copy.Adapter;
        AdapterProtocol = copy.AdapterProtocol;
    }

    public int StartDmxUniverse
    {
        get => _startDmxUniverse;
        set
        {
            if (SetProperty(ref _startDmxUniverse, value))
            {
                UpdateDesc();
                SortCode = 70000 + _startDmxUniverse;
                // EndDmxUniverse is derived from the start, so its listeners are told here as
                // well.
                OnPropertyChanged(nameof(EndDmxUniverse));
            }
        }
    }

    /// <summary>
    /// A serial network always spans a single universe, so DmxUniverseCount is always 1.
    /// </summary>
    public int EndDmxUniverse => StartDmxUniverse;

    public int DmxUniverseCount => EndDmxUniverse - StartDmxUniverse + 1;

    public string Adapter
    {
        get => _adapter;
        set => SetProperty(ref _adapter, value);
    }

    public DmxAdapterProtocol AdapterProtocol
    {
        get => _adapterProtocol;
        set => SetProperty(ref _adapterProtocol, value);
    }

    /// <summary>
    /// Any protocol other than Raw or EnttecPro gives an empty connection description.
    /// </summary>
    public override string ConnectionDesc => AdapterProtocol switch
    {
        DmxAdapterProtocol.Raw => Resources.RawDmxDesc,
        DmxAdapterProtocol.EnttecPro => Resources.EnttecProDmxDesc,
        _ => string.Empty,
    };

    public override int GetHashCode() => base.GetHashCode();

    public override bool Equals(object? obj) => Equals(obj as DMXSerialNetwork);

    public bool Equals(DMXSerialNetwork? obj)
    {
        if (obj is null)
        {
            return false;
        }

        // The adapter is compared by its string, so the same adapter written with different text
        // counts as a different network.
        return base.Equals(obj) &&
               Adapter == obj.Adapter &&
               AdapterProtocol == obj.AdapterProtocol &&
               StartDmxUniverse == obj.StartDmxUniverse;
    }

    public override NetworkBase DeepClone() => new DMXSerialNetwork(this);

    private void UpdateDesc() => UINetworkDescription = $"{Resources.DmxUniverse}: {StartDmxUniverse}";
}

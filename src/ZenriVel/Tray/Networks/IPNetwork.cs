/*
 * Holds the IP address, address type and port shared by IP-based networks. Each one is a
 * change-notifying property, copied in the copy constructor and included in equality. The
 * connection text shows the address only for unicast.
 */
using ZenriVel.DotNetShared;

namespace ZenriVel.Tray.Networks;

public abstract class IPNetwork : NetworkBase, IEquatable<IPNetwork>
{
    public static readonly string DefaultIPAddress = NetworkPreferences.DefaultIPAddress;
    public static readonly int DefaultE131Port = 5568;
    public static readonly int DefaultArtNetPort = 6454;

    /// <summary>
    /// Defaults are the preference address, unicast and port 1024. Subclasses may override them, as
    /// E131Network does with its port.
    /// </summary>
    private string _ipAddress = NetworkPreferences.DefaultIPAddress;
    private IPAddressType _ipAddressType = IPAddressType.Unicast;
    private int _port = 1024;

    protected IPNetwork()
    {
    }

    protected IPNetwork(IPNetwork copy) : base(copy)
    {
        IPAddress = copy.IPAddress;
        IPAddressType = copy.IPAddressType;
        Port = copy.Port;
    }

    public string IPAddress
    {
        get => _ipAddress;
        set => SetProperty(ref _ipAddress, value);
    }

    public IPAddressType IPAddressType
    {
        get => _ipAddressType;
        set => SetProperty(ref _ipAddressType, value);
    }

    public int Port
    {
        get => _port;
        set => SetProperty(ref _port, value);
    }

    public override int GetHashCode() => base.GetHashCode();

    /// <summary>
    /// For a non-unicast type the enum name is shown instead of the address, because the address is
    /// not what identifies the target.
    /// </summary>
    public override string ConnectionDesc => IPAddressType != IPAddressType.Unicast ? IPAddressType.ToString() : IPAddress;

    public bool Equals(IPNetwork? obj)
    {
        if (obj is null)
        {
            return false;
        }

        // base.Equals here goes to NetworkBase, so the full comparison chain is network base
        // fields, then IP fields, then the subclass fields.
        return base.Equals(obj) &&
               IPAddress == obj.IPAddress &&
               IPAddressType == obj.IPAddressType &&
               Port == obj.Port;
    }
}

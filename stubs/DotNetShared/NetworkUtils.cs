// Stand-in for the maker's network helpers (ZenriVel.DotNetShared.NetworkUtils), built on the
// BCL. The interface list is the host's view of this machine; it offers only the loopback
// range 127.0.0.1/30, so the controller scan never leaves this machine.
using System.Net;
using System.Net.NetworkInformation;

namespace ZenriVel.DotNetShared;

public static class NetworkUtils
{
    public sealed class InterfaceInfo
    {
        public InterfaceInfo(IPAddress ipAddress, IPAddress mask, IPAddress[] gateways, NetworkInterfaceType interfaceType, string description)
        {
            IPAddress = ipAddress;
            Mask = mask;
            Gateways = gateways;
            InterfaceType = interfaceType;
            Description = description;
        }

        public IPAddress IPAddress { get; }
        public IPAddress Mask { get; }
        public IPAddress[] Gateways { get; }
        public NetworkInterfaceType InterfaceType { get; }
        public string Description { get; }
    }

    public sealed class IPAddressComparer : IComparer<IPAddress>
    {
        public int Compare(IPAddress? x, IPAddress? y) => x is null || y is null ? Comparer<object?>.Default.Compare(x, y) : IPAddressCompare(x, y);
    }

    /// <summary>True when a TCP or UDP listener holds the port on this machine.</summary>
    public static bool IsPortInUse(int port)
    {
        var properties = IPGlobalProperties.GetIPGlobalProperties();
        return properties.GetActiveTcpListeners().Any(e => e.Port == port) ||
               properties.GetActiveUdpListeners().Any(e => e.Port == port);
    }

    public static IEnumerable<InterfaceInfo> GetAllIpAddressesOnLocalMachine()
    {
        yield return new InterfaceInfo(IPAddress.Loopback, IPAddress.Parse("255.255.255.252"), Array.Empty<IPAddress>(),
            NetworkInterfaceType.Loopback, "Loopback");
    }

    /// <summary>Orders addresses byte by byte; a shorter address sorts first.</summary>
    public static int IPAddressCompare(IPAddress a, IPAddress b)
    {
        var x = a.GetAddressBytes();
        var y = b.GetAddressBytes();
        if (x.Length != y.Length)
            return x.Length.CompareTo(y.Length);
        for (var i = 0; i < x.Length; i++)
        {
            if (x[i] != y[i])
                return x[i].CompareTo(y[i]);
        }

        return 0;
    }
}

// Replacement for the maker's network preference table (ZenriVel.DotNetShared): the LOR
// networks and DMX universes, held in memory and kept in the registry stand-in under
// HKEY_CURRENT_USER\Software\ZenriVel\Networks.
using System.Collections.Concurrent;
using Microsoft.Win32;
using ZenriVel.Tray.Networks;

namespace ZenriVel.DotNetShared;

/// <summary>Values fit in a nibble, as the memory-card header stores them.</summary>
public enum LORNetworkSpeed
{
    Invalid,
    Speed57600,
    Speed115200,
    Speed500000,
    Speed1000000,
    Speed2000000
}

public enum DmxTransport
{
    Serial,
    E131,
    ArtNet
}

public enum DmxAdapterProtocol
{
    Raw,
    Enttec3,
    EnttecPro = Enttec3,
    OpenDmx,
    Pro
}

public enum LORDeviceType
{
    None,
    Pro,
    Generic_DMX,
    LOR_DEVICE_UNKNOWN
}

public enum ChannelEffectEnum
{
    Intensity,
    Twinkle,
    Shimmer
}

/// <summary>Running state that the outputs report for a network.</summary>
public abstract class NetworkPrefBase
{
    private bool isRunning;
    private bool isRunningChanged;

    public bool IsRunning
    {
        get => isRunning;
        internal set
        {
            if (isRunning != value)
                isRunningChanged = true;
            isRunning = value;
        }
    }

    public bool GetAndResetIsRunningChanged()
    {
        var changed = isRunningChanged;
        isRunningChanged = false;
        return changed;
    }
}

public sealed class NetworkPrefLOR : NetworkPrefBase
{
    internal NetworkPrefLOR()
    {
        Comment = string.Empty;
        Name = string.Empty;
    }

    /// <summary>The name is the slot's ("Regular", "Aux A"...); the comment is the user's name for the network.</summary>
    public NetworkPrefLOR(string name, int port, LORNetworkSpeed speed, bool enhanced, string comment)
    {
        Comment = comment;
        PortNumber = port;
        SpeedCode = speed;
        Enhanced = enhanced;
        Name = name;
        IsDefined = true;
    }

    public string Comment { get; }
    public int PortNumber { get; }
    public LORNetworkSpeed SpeedCode { get; }
    public bool Enhanced { get; }
    public string Name { get; }
    public bool IsDefined { get; }
    public bool OldMCP { get; internal set; }
    public string PortString => "COM" + PortNumber;
    public string SpeedString => NetworkPreferences.ToSpeedDesc(SpeedCode);
    public string EnhancedString => Enhanced ? "Enhanced" : string.Empty;
}

public sealed class NetworkPrefDMX : NetworkPrefBase
{
    public NetworkPrefDMX(int universe, DmxTransport transport, string adapter, DmxAdapterProtocol adapterProtocol,
        IPAddressType ipType, string ipAddress, int port, bool adjustArtNetUniv, string comment)
    {
        Universe = universe;
        Transport = transport;
        Adapter = adapter;
        AdapterProtocol = adapterProtocol;
        IPType = ipType;
        IPAddress = ipAddress;
        Port = port;
        AdjustArtNetUniv = adjustArtNetUniv;
        Comment = comment;
    }

    public int Universe { get; }
    public DmxTransport Transport { get; }
    public string Adapter { get; }
    public DmxAdapterProtocol AdapterProtocol { get; }
    public IPAddressType IPType { get; }
    public string IPAddress { get; }
    public int Port { get; }
    public bool AdjustArtNetUniv { get; }
    public string Comment { get; }

    public string ProtocolString => Transport switch
    {
        DmxTransport.Serial => $"{AdapterProtocol} {Adapter}",
        DmxTransport.E131 => $"E1.31 {IPAddress}:{Port}",
        _ => $"Art-Net {IPAddress}:{Port}"
    };

    internal NetworkPrefDMX ForUniverse(int universe) =>
        new(universe, Transport, Adapter, AdapterProtocol, IPType, IPAddress, Port, AdjustArtNetUniv, Comment);
}

public sealed class NetworkPreferences : IDisposable
{
    public const string KeyName = LORRegistry.RootKey + @"\Networks";
    public const int DefaultCommListenerPort = 8837;

    /// <summary>The default address for new IP networks is this machine.</summary>
    public static readonly string DefaultIPAddress = "127.0.0.1";

    public static NetworkPreferences Instance { get; } = new();

    private readonly NetworkPrefLOR?[] lorNetworks = new NetworkPrefLOR?[16];
    // The 2-second status poll reads the table while the editor writes it.
    private readonly ConcurrentDictionary<int, NetworkPrefDMX> dmxNetworks = new();
    private readonly RegistryMonitor monitor = new(RegistryHive.CurrentUser, KeyName);
    private int commListenerPort = DefaultCommListenerPort;
    private bool oldMcp;
    private bool saving;

    private NetworkPreferences()
    {
        monitor.RegChanged += OnRegChanged;
        monitor.Start();
    }

    public event EventHandler? OnRegistryUpdated;

    public int TotalLorNetworks => lorNetworks.Length;

    /// <summary>The highest defined LOR network number, or -1.</summary>
    public int MaxDefinedLorNetowrk => Array.FindLastIndex(lorNetworks, n => n is { IsDefined: true });

    public bool RegistryHasBeenRead { get; private set; }

    public bool IsDirty { get; private set; }

    public int CommListenerPort
    {
        get => commListenerPort;
        set
        {
            if (commListenerPort != value)
            {
                commListenerPort = value;
                IsDirty = true;
            }
        }
    }

    public IEnumerable<string> DmxAdapters =>
        dmxNetworks.Values.Where(d => d.Transport == DmxTransport.Serial && !string.IsNullOrEmpty(d.Adapter)).Select(d => d.Adapter).Distinct().ToList();

    public static string ToSpeedDesc(LORNetworkSpeed speed) => speed switch
    {
        LORNetworkSpeed.Speed57600 => "57.6K",
        LORNetworkSpeed.Speed115200 => "115.2K",
        LORNetworkSpeed.Speed500000 => "500K",
        LORNetworkSpeed.Speed1000000 => "1M",
        LORNetworkSpeed.Speed2000000 => "2M",
        _ => "Invalid"
    };

    public static int GetBaudRate(LORNetworkSpeed speed) => speed switch
    {
        LORNetworkSpeed.Speed57600 => 57600,
        LORNetworkSpeed.Speed115200 => 115200,
        LORNetworkSpeed.Speed500000 => 500000,
        LORNetworkSpeed.Speed1000000 => 1000000,
        LORNetworkSpeed.Speed2000000 => 2000000,
        _ => 0
    };

    /// <summary>Number of the network with this name; 255 when none has it.</summary>
    public static byte GetLorNetNumber(string name)
    {
        for (var n = 0; n < Instance.TotalLorNetworks; n++)
        {
            if (Instance.GetLorNetName(n).Equals(name.Trim(), StringComparison.OrdinalIgnoreCase))
                return (byte)n;
        }

        return byte.MaxValue;
    }

    /// <summary>Network 0 is "Regular", then "Aux A", "Aux B" and so on.</summary>
    public string GetLorNetName(int network) => network == 0 ? "Regular" : $"Aux {(char)('A' + network - 1)}";

    public NetworkPrefLOR? GetLorNetworkInfo(int network)
    {
        if (network < 0 || network >= lorNetworks.Length)
            return null;
        return lorNetworks[network] ?? new NetworkPrefLOR { OldMCP = oldMcp };
    }

    public NetworkPrefDMX? GetDmxNetworkInfo(int universe) => dmxNetworks.GetValueOrDefault(universe);

    public IEnumerable<NetworkPrefDMX> GetDefinedDmxNetworks() => dmxNetworks.Values.OrderBy(d => d.Universe).ToList();

    public void UpdateLorNetworkInfo(int network, NetworkPrefLOR info)
    {
        info.OldMCP = oldMcp;
        lorNetworks[network] = info;
        IsDirty = true;
    }

    /// <summary>Writes one entry per universe, starting at the entry's own universe.</summary>
    public void UpdateDmxNetworkInfo(NetworkPrefDMX info, int count)
    {
        for (var universe = info.Universe; universe < info.Universe + count; universe++)
            dmxNetworks[universe] = universe == info.Universe ? info : info.ForUniverse(universe);
        IsDirty = true;
    }

    public void ClearLorNetworkInfo(int from, int to)
    {
        for (var n = Math.Max(from, 0); n <= to && n < lorNetworks.Length; n++)
            lorNetworks[n] = null;
        IsDirty = true;
    }

    public void ClearDmxNetworkInfo(int from, int to)
    {
        for (var universe = from; universe <= to; universe++)
            dmxNetworks.TryRemove(universe, out _);
        IsDirty = true;
    }

    public void UpdateOldMCP(bool value)
    {
        oldMcp = value;
        foreach (var network in lorNetworks.OfType<NetworkPrefLOR>())
            network.OldMCP = value;
        IsDirty = true;
    }

    public void ReadRegistry()
    {
        using var root = Registry.CurrentUser.OpenSubKey(KeyName);
        commListenerPort = root?.GetValue("CommListenerPort") is int port ? port : DefaultCommListenerPort;
        oldMcp = root?.GetValue("OldMCP") is int old && old != 0;
        Array.Clear(lorNetworks);
        dmxNetworks.Clear();
        foreach (var name in root?.GetSubKeyNames() ?? Array.Empty<string>())
        {
            using var key = root!.OpenSubKey(name)!;
            string Text(string value) => key.GetValue(value)?.ToString() ?? string.Empty;
            int Number(string value) => key.GetValue(value) is int i ? i : 0;
            if (name.StartsWith("LOR", StringComparison.Ordinal) && int.TryParse(name[3..], out var network) && network < lorNetworks.Length)
            {
                lorNetworks[network] = new NetworkPrefLOR(Text("Name"), Number("Port"),
                    Enum.Parse<LORNetworkSpeed>(Text("Speed")), Number("Enhanced") != 0, Text("Comment")) { OldMCP = oldMcp };
            }
            else if (name.StartsWith("DMX", StringComparison.Ordinal) && int.TryParse(name[3..], out var universe))
            {
                dmxNetworks[universe] = new NetworkPrefDMX(universe, Enum.Parse<DmxTransport>(Text("Transport")), Text("Adapter"),
                    Enum.Parse<DmxAdapterProtocol>(Text("AdapterProtocol")), Enum.Parse<IPAddressType>(Text("IPType")),
                    Text("IPAddress"), Number("Port"), Number("AdjustArtNetUniv") != 0, Text("Comment"));
            }
        }

        RegistryHasBeenRead = true;
        IsDirty = false;
        monitor.Start();
    }

    /// <summary>Writes the whole table, then raises OnRegistryUpdated once.</summary>
    public void SaveToRegistry()
    {
        saving = true;
        try
        {
            Registry.CurrentUser.DeleteSubKeyTree(KeyName, false);
            using var root = Registry.CurrentUser.CreateSubKey(KeyName);
            root.SetValue("CommListenerPort", commListenerPort);
            root.SetValue("OldMCP", oldMcp ? 1 : 0);
            for (var n = 0; n < lorNetworks.Length; n++)
            {
                if (lorNetworks[n] is not { IsDefined: true } lor)
                    continue;
                using var key = root.CreateSubKey("LOR" + n);
                key.SetValue("Comment", lor.Comment);
                key.SetValue("Port", lor.PortNumber);
                key.SetValue("Speed", lor.SpeedCode.ToString());
                key.SetValue("Enhanced", lor.Enhanced ? 1 : 0);
                key.SetValue("Name", lor.Name);
            }

            foreach (var dmx in dmxNetworks.Values)
            {
                using var key = root.CreateSubKey("DMX" + dmx.Universe);
                key.SetValue("Transport", dmx.Transport.ToString());
                key.SetValue("Adapter", dmx.Adapter);
                key.SetValue("AdapterProtocol", dmx.AdapterProtocol.ToString());
                key.SetValue("IPType", dmx.IPType.ToString());
                key.SetValue("IPAddress", dmx.IPAddress);
                key.SetValue("Port", dmx.Port);
                key.SetValue("AdjustArtNetUniv", dmx.AdjustArtNetUniv ? 1 : 0);
                key.SetValue("Comment", dmx.Comment);
            }

            IsDirty = false;
        }
        finally
        {
            saving = false;
        }

        OnRegistryUpdated?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Another program changed the networks: read them again.</summary>
    private void OnRegChanged(object? sender, EventArgs e)
    {
        if (saving)
            return;
        ReadRegistry();
        OnRegistryUpdated?.Invoke(this, EventArgs.Empty);
    }

    public void Dispose() => monitor.Stop();
}

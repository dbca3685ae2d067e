/*
 * Pairs a DMX adapter protocol value with its display name. Equality and hashing look only at the
 * protocol, so the name does not affect comparisons.
 */
using System.Diagnostics;
using ZenriVel.DotNetShared;

namespace ZenriVel.Tray.Networks;

[DebuggerDisplay("{Name}")]
public sealed class DmxAdapterProtocolInfo
{
    private readonly DmxAdapterProtocol _protocol;
    private readonly string _name;

    public DmxAdapterProtocolInfo(DmxAdapterProtocol protocol, string name)
    {
        _protocol = protocol;
        _name = name;
    }

    public DmxAdapterProtocol Protocol => _protocol;

    public string Name => _name;

    /// <summary>
    /// A null or non-matching object yields a null protocol on the right, so the comparison returns
    /// false.
    /// </summary>
    public override bool Equals(object? obj) => Protocol == (obj as DmxAdapterProtocolInfo)?.Protocol;

    public override int GetHashCode() => Protocol.GetHashCode();
}

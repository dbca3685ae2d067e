/*
 * Pairs an adapter id with a display name. Identity and hashing rest on the id alone.
 */
using System.Diagnostics;

namespace ZenriVel.Tray.Networks;

[DebuggerDisplay("{Name}")]
public sealed class DmxAdapterInfo
{
    private readonly string _id;
    private readonly string _name;

    public DmxAdapterInfo(string id, string name)
    {
        _id = id;
        _name = name;
    }

    public string AdapterId => _id;

    public string Name => _name;

    /// <summary>
    /// Two entries with the same id but different names count as equal.
    /// </summary>
    public override bool Equals(object? obj) => AdapterId == (obj as DmxAdapterInfo)?.AdapterId;

    public override int GetHashCode() => AdapterId.GetHashCode();
}

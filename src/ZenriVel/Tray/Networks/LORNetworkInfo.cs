/*
 * Describes a LOR network choice by number and name, with flags for whether it is in use and
 * whether it is the current selection. Availability is worked out once from those flags, and
 * identity rests on the number alone.
 */
using System.Diagnostics;

namespace ZenriVel.Tray.Networks;

[DebuggerDisplay("{Name}")]
public sealed class LORNetworkInfo
{
    private readonly int _number;
    private readonly string _name;
    private readonly bool _inUse;
    private readonly bool _isCurrent;
    private readonly bool _isAvailable;

    public LORNetworkInfo(int number, string name, bool inUse, bool isCurrent)
    {
        _number = number;
        _name = name;
        _inUse = inUse;
        _isCurrent = isCurrent;
        // A network in use elsewhere is still available if it is the current one. In use and not
        // current gives false, and every other mix gives true.
        _isAvailable = _isCurrent || _inUse == false;
    }

    public int Number => _number;

    public string Name => _name;

    public bool InUse => _inUse;

    public bool IsCurrent => _isCurrent;

    public bool IsAvailable => _isAvailable;

    public override bool Equals(object? obj) => Number == (obj as LORNetworkInfo)?.Number;

    public override int GetHashCode() => Number.GetHashCode();
}

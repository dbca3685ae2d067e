using System;
using System.Collections.Generic;

namespace ZenriVel.Tray.ShowControl;

/// <summary>
/// Arguments for Override Changed Event.
/// </summary>
/// <param name="changedOverrides">List of changed scheduled overrides.</param>
public sealed class ScheduledShowOverrideChangedEventArgs(IEnumerable<ScheduledShowOverride> changedOverrides) : EventArgs
{
    /// <summary>
    /// Gets the overrides.
    /// </summary>
    public IEnumerable<ScheduledShowOverride> Overrides => changedOverrides;
}

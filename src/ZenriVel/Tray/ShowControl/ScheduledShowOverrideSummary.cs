/*
 * Holds a scheduled show's id, name and override type as one immutable record with value equality.
 */
using System;

namespace ZenriVel.Tray.ShowControl
{
    public record ScheduledShowOverrideSummary(Guid Id, string Name, OverrideType Type);
}

/*
 * Immutable value record that groups an identified, named override of a given type with its
 * sequences.
 */
using System;
using System.Collections.Generic;

namespace ZenriVel.Tray.ShowControl;

public record ScheduledShowOverride(Guid Id, string Name, OverrideType Type, IEnumerable<OverrideSequence> Sequences)
{
}

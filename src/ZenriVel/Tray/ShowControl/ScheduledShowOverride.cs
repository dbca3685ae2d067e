using System;
using System.Collections.Generic;
using LORPlayerLib.PlaybackControl;
using LORPlayerLib.Scheduling;
using LORSequencerLib;
using LORSequencerLib.Models;

namespace ZenriVel.Tray.ShowControl;

/// <summary>
/// Record equality compares the Sequences reference itself, not the sequences it holds.
/// </summary>
public record ScheduledShowOverride(Guid Id, string Name, OverrideType Type, IEnumerable<OverrideSequence> Sequences)
{
}

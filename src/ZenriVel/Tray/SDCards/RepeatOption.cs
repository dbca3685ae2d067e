namespace ZenriVel.Tray.SDCards;

/// <summary>
/// A simple record pairing an <see cref="SDScheduleType"/> with its display text.
/// </summary>
public record RepeatOption(SDScheduleType ScheduleType, string Text);

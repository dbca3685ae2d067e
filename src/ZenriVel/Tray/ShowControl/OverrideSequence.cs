using System;

namespace ZenriVel.Tray.ShowControl;

/// <summary>
/// Represents an override sequence - used to over-ride normal playback with special sequence (such as time, emergency etc).
/// </summary>
/// <param name="Id">Unique identifier for the sequence.</param>
/// <param name="Name">Name of sequence.</param>
/// <param name="Filepath">Sequence filepath.</param>
/// <param name="LightsOffAtEnd">Flag to turn lights off when sequence ends.</param>
/// <param name="RunTimes">How many times you want to run the whole sequence.</param>
/// <param name="RepeatTimes">How many times to repeat this sequence.</param>
/// <param name="MarkIn">Optional start point for sequence.</param>
/// <param name="MarkOut">Optional end point for sequence.</param>
public record OverrideSequence(Guid Id, string Name, string Filepath, bool LightsOffAtEnd = true, int RunTimes = 1, int RepeatTimes = 1, TimeSpan? MarkIn = null, TimeSpan? MarkOut = null);

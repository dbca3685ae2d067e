/*
 * Options for when the video window appears, from always to only during certain playback.
 */
namespace ZenriVel.Tray;

public enum VideoWindowVisibility
{
  Always,
  WhenPlayerActive,
  DuringShows,
  DuringVideoShows,
  DuringVideoSequences
}

/*
 * Marks whether show processing has finished or is still running.
 */
namespace ZenriVel.Tray.Shows;

public enum ProcessStatus
{
  Done,
  Processing
}

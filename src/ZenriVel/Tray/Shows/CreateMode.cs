/*
 * Modes of show handling: listing, editing, backing up or packaging shows.
 */
namespace ZenriVel.Tray.Shows;

public enum CreateMode
{
  ListShows,
  EditShow,
  Backup,
  Packaging
}

/*
 * Names a sync role: none, leader or follower.
 */
namespace ZenriVel.Tray.ShowControl;

public enum SyncMode
  {
  None,
  Leader,
  Follower
  }

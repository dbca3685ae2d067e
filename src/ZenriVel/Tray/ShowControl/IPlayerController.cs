namespace ZenriVel.Tray.ShowControl;

/// <summary>
/// The player as the REST API serves it; the route prefix /iplayercontroller is this name.
/// </summary>
public interface IPlayerController
{
}

/*
 * Mobile cloud link states; Disabled is the zero default.
 */
namespace ZenriVel.Tray.MobileComm
{
    public enum CloudStatus
    {
        Disabled,
        Disconnected,
        ConnectedAlone,
        Paired
    }
}

/*
 * Three communication states; Pending is the default zero value.
 */
using ZenriVel.DotNetShared;
using ZenriVel.FTDI;
using ZenriVel.PlayerLib;
using ZenriVel.PlayerLib.Comm;

namespace ZenriVel.Tray.Networks
{
    public enum CommunicationStatus
    {
        Pending,
        Ready,
        Error
    }
}

/*
 * Classifies an IP address; Multicast is the zero default.
 */
using ZenriVel.DotNetShared;
using ZenriVel.Tray.ControllerSetup;

namespace ZenriVel.Tray.Networks
{
    public enum IPAddressType
    {
        Multicast,
        Unicast,
        LoopBack,
    }
}

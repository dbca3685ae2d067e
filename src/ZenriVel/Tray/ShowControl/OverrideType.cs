/*
 * Two override modes with fixed values, 0 and 1.
 */
using ZenriVel.PlayerLib;

namespace ZenriVel.Tray.ShowControl
{
    public enum OverrideType
    {
        PlayNext = 0,
        PlayImmediately = 1
    }
}

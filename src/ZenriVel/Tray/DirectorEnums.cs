/*
 * Enumerations for director kinds and generations, and for SD card port protocols, show file
 * roles, play types, schedules and behaviour between shows.
 */
using ZenriVel.DotNetShared.Shows;
using ZenriVel.PlayerLib;
using ZenriVel.Tray.Networks;
using ZenriVel.Tray.Shows;
using System;
using ZenriVel.DotNetShared;

namespace ZenriVel.Tray
{
    public enum DirectorKind
    {
        Mini,
        Mp3
    }

    public enum DirectorGen
    {
        /// <summary>
        /// The values are explicit and skip 2, so G1, G3 and G4 cast to 1, 3 and 4.
        /// </summary>
        G1 = 1,
        G3 = 3,
        G4 = 4
    }
}

namespace ZenriVel.Tray.SDCards
{
    public enum PortProtocol
    {
        None,
        LOR,
        ELOR,
        DMX,
        Link
    }
    #region SDCard Version 2 enums

    public enum SDShowFileType
    {
        Main = 1,
        /// <summary>
        /// Start and Filler follow Main = 1, so they become 2 and 3.
        /// </summary>
        Start,
        Filler
    }

    public enum SDPlayType
    {
        SDShowNoneOrInvalid,
        SDShowAlways,
        SDShowSchedule,
        SDShowTrigOpen,
        SDShowTrigClosed
    }

    public enum SDScheduleType
    {
        SDNoneOrInvalid,
        SDContinuous,
        SDOnetime,
        SDEvery60,
        SDEvery30,
        SDEvery15,
        SDEvery10,
        /// <summary>
        /// SDRoundrobin jumps to 10 after SDEvery10, which is 6. Casting 7, 8 or 9 gives an unnamed
        /// value.
        /// </summary>
        SDRoundrobin = 10
    }

    public enum SDBetweenShows
    {
        SDBetweenNoneOrInvalid,
        SDBetweenOn,
        SDBetweenOff,
        SDBetweenFiller
    }
    #endregion

}

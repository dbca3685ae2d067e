/*
 * Enumerations for interactive group kinds, playlist kinds, playback order and result severity,
 * each with explicit integer values from zero.
 */
namespace ZenriVel.Tray.Shows;

public enum InteractiveGroupType
{
    Jukebox = 0,
    Soundboard = 1,
    MagicToy = 2
}

public enum PlaylistType
{
    Animation = 0,
    Musical = 1
}

public enum PlaybackOrder
{
    Unspecified = 0,
    Sequential = 1,
    Concurrent = 2,
    Shuffle = 3
}

public enum ResultSeverity
{
    Info = 0,
    Warning = 1,
    Error = 2
}

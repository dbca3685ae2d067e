// Stand-in for the media player (host device): it opens no window and plays no media; it only
// keeps the window mode the settings choose.
using ZenriVel.DotNetShared;

namespace ZenriVel.PlayerLib;

public sealed class MediaPlayer : ILorMediaPlayer
{
    public bool IsWindowFullScreen { get; set; }
}

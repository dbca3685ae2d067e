// Replacement for the maker's player event hub (ZenriVel.PlayerLib): triggers reach the player
// and playback positions reach the timecode sender through it.
using ZenriVel.DotNetShared.Shows;
using ZenriVel.PlayerLib.Comm;
using ZenriVel.PlayerLib.Timecode;

namespace ZenriVel.PlayerLib;

public interface IPlayerEvents
{
    event EventHandler<TimecodeStatus>? SendTimecode;
    void RaiseTriggerEvent(Trigger trigger);
}

public sealed class PlayerEvents : IPlayerEvents
{
    public PlayerEvents(OutputLOR outputLor)
    {
        OutputLOR = outputLor;
    }

    /// <summary>The LOR output whose controller inputs raise triggers.</summary>
    public OutputLOR OutputLOR { get; }

    public event EventHandler<TimecodeStatus>? SendTimecode;

    public event EventHandler<Trigger>? TriggerReceived;

    public void RaiseTriggerEvent(Trigger trigger) => TriggerReceived?.Invoke(this, trigger);

    internal void OnSendTimecode(TimecodeStatus status) => SendTimecode?.Invoke(this, status);
}

/*
 * Declares an async, plugin-based player controller contract and the action object its
 * StartPlayerAsync accepts. An action carries a name, a music-bed-only flag and two Task<bool>
 * delegates, one for stopping and one for starting.
 */
using ZenriVel.DotNetShared.Files.Interfaces;
using ZenriVel.Player.Player.Cue;
using ZenriVel.Preview;
using ZenriVel.Tray.Log;
using ZenriVel.Tray.Plugin;
using ZenriVel.Tray.Sequence;
using ZenriVel.UI.Threading;
using Microsoft.Extensions.Logging;

namespace ZenriVel.Tray.ShowControl;

public interface IShowPlayerController : ITrayPlugin
{
    Task StartPlayerAsync(IEnqueueShowAction action);
    /// <summary>
    /// stopOption defaults to StopOptions.StopNow.
    /// </summary>
    Task StopPlayer(StopOptions stopOption = StopOptions.StopNow);
    Task StopPlayer(StopOptions stopOption, CueSequenceBase targetSequence);
    Task IterateStatusCue(bool stopForCue = false);
    Task JumpToCue(Cue cue, bool playAsPreview, bool onlyStopForCuesIfPlaying = true);
    Task SyncPlayer();
    void StartHeartbeat();
    Task StopHeartbeat();
    void UpdatePauseState();
    void UpdateStopState();
    Task UpdateMusicBed();
    Task UpdateLiveCueTimeAsync(Cue cue, TimeSpan duration);
}

/// <summary>
/// Init-only properties fix an action once it is built; its two delegates are only stored here and
/// are not invoked.
/// </summary>
public class EnqueuedShowAction : IEnqueueShowAction
{
    public string ActionName { get; init; }
    public Func<Task<bool>> StopIfStoppable { get; init; }
    public Func<Task<bool>> StartPlayer { get; init; }
    public bool MusicBedOnly { get; init; }
}

public interface IEnqueueShowAction
{
    string ActionName { get; }
    Func<Task<bool>> StopIfStoppable { get; }
    Func<Task<bool>> StartPlayer { get; }
    bool MusicBedOnly { get; }
}

// Replacement for the maker's playback-file pre-check (ZenriVel.PlayerLib): the stand-in player
// needs no compiled playback file, so the check reads the sequence itself.
using ZenriVel.DotNetShared;
using ZenriVel.Sequence;

namespace ZenriVel.PlayerLib;

public sealed class PlaybackFilePreCheckResult
{
    public int ErrorCount { get; init; }
    public string AllErrors { get; init; } = string.Empty;
    public bool CreatePlaybackRequired { get; init; }
    public string CreateReason { get; init; } = string.Empty;
    public int WarningCount { get; init; }
    public string AllWarnings { get; init; } = string.Empty;
}

public static class PlaybackFileFactory
{
    public static PlaybackFilePreCheckResult PreCheckShowPlaybackFile(string filepath)
    {
        var result = new LORResult();
        var info = new SequenceInfo(filepath, result);
        var empty = !result.HasErrors && info.TotalCentiseconds <= 0;
        return new PlaybackFilePreCheckResult
        {
            ErrorCount = result.HasErrors ? 1 : 0,
            AllErrors = result.AllErrors,
            WarningCount = empty ? 1 : 0,
            AllWarnings = empty ? "The sequence has no length." : string.Empty
        };
    }
}

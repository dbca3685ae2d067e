/*
 * Event data carrying the current list of recent sequence paths.
 */
namespace ZenriVel.Tray.Sequences;

public sealed class RecentSequencesChangedEventArgs : EventArgs
{
    public RecentSequencesChangedEventArgs(IEnumerable<string> recentSequences)
    {
        RecentSequences = recentSequences;
    }

    public IEnumerable<string> RecentSequences { get; }
}

/*
 * Holds the recent-sequence list. Callers read it as an enumerable, replace it with a collection,
 * and hear about changes through the event.
 */
using System;
using System.Collections.Generic;

namespace ZenriVel.Tray.Sequences
{
    public interface ISequencerSettings
    {
        IEnumerable<string> GetRecentSequences();
        void SetRecentSequences(ICollection<string> recentSequences);
        event EventHandler<RecentSequencesChangedEventArgs> RecentSequencesChanged;
    }
}

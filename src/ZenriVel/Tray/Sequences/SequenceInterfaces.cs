/*
 * Sequence contracts: a disposable watcher that raises an event when a file changes, a lookup from
 * a file path to sequence metadata, and the recent-sequence collection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;

namespace ZenriVel.Tray.Sequences
{
    public interface ISequenceWatcher : IDisposable
    {
        Task WatchFilesAsync(IEnumerable<string> sequenceFilepaths, CancellationToken cancellationToken);
        event EventHandler<SequenceFileChangedEventArgs> SequenceFileChanged;        
    }

    public interface ISequenceMetaProvider
    {
        SequenceMeta GetSequenceMeta(string filepath);
    }
    
    public interface ISequencesController
    {
        ObservableCollection<RecentSequenceEntry> RecentSequences { get; }
    }
}

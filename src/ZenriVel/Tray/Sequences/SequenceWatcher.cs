/*
 * Keeps an MD5 hash for each sequence file it tracks and raises SequenceFileChanged when a file's
 * freshly computed hash differs from the stored one. WatchFilesAsync records a silent baseline
 * hash for each path and starts one FileSystemWatcher per containing directory, whose events then
 * rehash files and notify. A repeating timer rehashes every tracked file and retries directories
 * whose watcher failed, which WatchDistinctDirectory and FileChanged_Error place on a shared
 * queue. The concurrent collections are shared between the caller's thread, watcher callbacks and
 * the timer callback.
 */
using System.Collections.Concurrent;
using System.Security.Cryptography;

using ZenriVel.DotNetShared;

using Microsoft.Extensions.Logging;

namespace ZenriVel.Tray.Sequences;

/// <summary>
/// Watches local sequence files and tracks their state, sending events as they are changes outside the app.
/// </summary>
public sealed class SequenceWatcher : ISequenceWatcher, IDisposable
{
    private readonly ILogger logger;
    /// <summary>
    /// Maps a file path to its last seen MD5 hash; having a key here is what makes a file tracked.
    /// </summary>
    private readonly ConcurrentDictionary<string, byte[]> trackedFiles;
    /// <summary>
    /// One watcher per directory, keyed by directory path; Dispose releases them all.
    /// </summary>
    private readonly ConcurrentDictionary<string, FileSystemWatcher> trackedDirectories;
    /// <summary>
    /// Directories waiting for another attempt at watcher setup; only Timer_Elapsed drains it.
    /// </summary>
    private readonly ConcurrentQueue<string> filepathsToWatch;
    private readonly System.Timers.Timer timer;
    private static readonly TimeSpan FileCheckInterval = TimeSpan.FromMinutes(30);
    /// <summary>
    /// Backing delegate for the custom SequenceFileChanged accessors.
    /// </summary>
    private EventHandler<SequenceFileChangedEventArgs>? filesChanged;

    public SequenceWatcher(ILogger logger)
    {
        this.trackedFiles = new ConcurrentDictionary<string, byte[]>();
        this.trackedDirectories = new ConcurrentDictionary<string, FileSystemWatcher>();
        this.filepathsToWatch = new ConcurrentQueue<string>();
        this.logger = logger;
        this.timer = new System.Timers.Timer(FileCheckInterval.TotalMilliseconds) { AutoReset = true, Enabled = true };
        this.timer.Elapsed += this.Timer_Elapsed;
        this.timer.Start();
    }

    /// <summary>
    /// Add or updates the sequence filepaths this model will be monitoring for changes.
    /// </summary>
    public async Task WatchFilesAsync(IEnumerable<string> sequenceFilepaths, CancellationToken cancellationToken)
    {
        foreach (var filepath in sequenceFilepaths)
        {
            try
            {
                // GetDirectoryName returns null for a root path; such a file is still hashed but
                // gets no directory watcher.
                var directory = Path.GetDirectoryName(filepath);
                if (directory != null)
                {
                    this.WatchDistinctDirectory(directory);
                }

                // If the file isn't already tracked for changes, read its last modified at and hash it for track it.
                if (this.trackedFiles.ContainsKey(filepath))
                {
                    // Already tracked paths keep their stored hash, so repeating a call with the
                    // same list neither resets hashes nor raises events.
                    continue;
                }

                // The first hash is a baseline, so no event is raised here.
                _ = await TrackHashOfFileAndPublishChangesAsync(filepath, sendChangeNotification: false, cancellationToken);
            }
            catch (Exception ex)
            {
                // A failure on one path is logged and the loop moves on to the next path.
                this.logger?.LogWarning(ex, Strings.Warning_FailedToWatchSequences);
            }
        }
    }

    /// <summary>
    /// Returns true when it stored a new or changed hash, and false for non-sequence files,
    /// unreadable files or an unchanged hash; an event is raised only if sendChangeNotification is
    /// set.
    /// </summary>
    private async Task<bool> TrackHashOfFileAndPublishChangesAsync(string filepath, bool sendChangeNotification, CancellationToken cancellationToken)
    {
        if (!FileUtils.IsSequenceFile(filepath))
        {
            return false;
        }

        var hash = await this.Md5HashFileSafeAsync(filepath, cancellationToken);
        if (hash == null)
        {
            return false;
        }

        var lastKnownHash = this.trackedFiles.GetValueOrDefault(filepath);

        // A watcher Created or Changed event for any sequence file in a watched directory reaches
        // this branch, so the file becomes tracked and a notification is sent.
        if (lastKnownHash == null)
        {
            this.trackedFiles[filepath] = hash;
            if (sendChangeNotification)
            {
                this.filesChanged?.Invoke(this, new SequenceFileChangedEventArgs(filepath));
            }

            return true;
        }

        // Byte comparison of the digests: an edited file yields a different hash, which is stored
        // and announced; a save with identical content yields no event.
        if (!hash.SequenceEqual(lastKnownHash))
        {
            this.trackedFiles[filepath] = hash;
            if (sendChangeNotification)
            {
                this.filesChanged?.Invoke(this, new SequenceFileChangedEventArgs(filepath));
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Removes the file path(s) this model is tracking changes for.
    /// </summary>
    public void UnwatchFiles(IEnumerable<string> sequenceFilepaths)
    {
        foreach (var filepath in sequenceFilepaths)
        {
            // Only the hash is dropped; the directory watcher stays, so later Created or Changed
            // events can start tracking the file again.
            _ = this.trackedFiles.TryRemove(filepath, out _);
        }
    }

    /// <summary>
    /// Invoked when a file this model is monitoring changes for is changed.
    /// </summary>
    public event EventHandler<SequenceFileChangedEventArgs>? SequenceFileChanged
    {
        add => this.filesChanged += value;

        remove => this.filesChanged -= value;
    }

    private void WatchDistinctDirectory(string directory)
    {
        // The ContainsKey check is a fast path; TryAdd below decides races between concurrent
        // callers, and the loser disposes its unused watcher.
        if (!Directory.Exists(directory) || this.trackedDirectories.ContainsKey(directory))
        {
            return;
        }

        var watcher = new FileSystemWatcher();
        if (this.trackedDirectories.TryAdd(directory, watcher))
        {
            try
            {
                watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite;
                watcher.IncludeSubdirectories = false;
                // Setting Path or enabling events can throw, for example if the directory
                // disappeared after the Exists check; the catch below handles that.
                watcher.Path = directory;
                watcher.Changed += this.FileChanged_Changed;
                watcher.Created += this.FileChanged_Created;
                watcher.Deleted += this.FileChanged_Deleted;
                watcher.Renamed += this.FileChanged_Renamed;
                watcher.Error += this.FileChanged_Error;
                watcher.EnableRaisingEvents = true;
            }
            catch (Exception ex)
            {
                // A failed directory is dropped and queued, as in FileChanged_Error, so the timer
                // retries it.
                if (this.trackedDirectories.TryRemove(directory, out _))
                {
                    this.filepathsToWatch.Enqueue(directory);
                }

                watcher.Dispose();
                this.logger?.LogWarning(ex, Strings.Warning_FailedToWatchForSequenceFileChangesAtDirectory, directory);
            }
        }
        else
        {
            watcher.Dispose();
        }
    }

    /// <summary>
    /// Created and Changed share the same rehash with notification, so an event is raised only when
    /// the content hash actually differs.
    /// </summary>
    private async void FileChanged_Created(object sender, FileSystemEventArgs e)
    {
        await this.TrackHashOfFileAndPublishChangesAsync(e.FullPath, true, CancellationToken.None);
    }

    private async void FileChanged_Changed(object sender, FileSystemEventArgs e)
    {
        await this.TrackHashOfFileAndPublishChangesAsync(e.FullPath, true, CancellationToken.None);
    }

    private void FileChanged_Deleted(object sender, FileSystemEventArgs e)
    {
        // If the file reappears, Created sees no stored hash and treats it as new, raising an
        // event.
        this.UnwatchFiles(new[] { e.FullPath });
    }

    private async void FileChanged_Renamed(object sender, RenamedEventArgs e)
    {
        // For a tracked file renamed to another sequence name, the hash moves to the new key with
        // no rehash and no event; for example, a.seq renamed to b.seq keeps a.seq's hash under
        // b.seq.
        if (FileUtils.IsSequenceFile(e.FullPath) && this.trackedFiles.TryRemove(e.OldFullPath, out var oldFileHash))
        {
            // The old sequence name was tracked, so track the new name with the same hash.
            _ = this.trackedFiles.TryAdd(e.FullPath, oldFileHash);
            return;
        }

        // Arriving here with a sequence-file old name returns without changes, and any entry for
        // the old path stays.
        if (FileUtils.IsSequenceFile(e.OldFullPath))
        {
            return;
        }

        // When the old name was not a sequence file, only an already tracked new path is rehashed,
        // which notifies if the content differs.
        if (this.trackedFiles.ContainsKey(e.FullPath))
        {
            await this.TrackHashOfFileAndPublishChangesAsync(e.FullPath, true, CancellationToken.None);
        }
    }

    /// <summary>
    /// Returns null instead of throwing when the file is missing or cannot be read, so callers
    /// treat it as no change and a later event or timer pass tries again.
    /// </summary>
    private async Task<byte[]?> Md5HashFileSafeAsync(string filepath, CancellationToken cancellationToken)
    {
        if (!File.Exists(filepath))
        {
            return null;
        }

        try
        {
            using MD5 md5 = MD5.Create();
            using FileStream stream = File.OpenRead(filepath);

            return await md5.ComputeHashAsync(stream, cancellationToken);
        }
        catch (Exception ex)
        {
            this.logger?.LogWarning(ex, Strings.Warning_FailedToCalculateFileHash, filepath);
            return null;
        }
    }

    private void FileChanged_Error(object sender, ErrorEventArgs e)
    {
        if (sender is FileSystemWatcher watcher)
        {
            // TryRemove makes sure the directory is queued at most once, even if errors repeat.
            if (this.trackedDirectories.TryRemove(watcher.Path, out var _))
            {
                this.filepathsToWatch.Enqueue(watcher.Path);
            }

            var ex = e.GetException();

            this.logger?.LogWarning(ex, Strings.Warning_FileChangeTrackingError, watcher.Path, ex.Message);

            try
            {
                // Errors while disposing are ignored so that this handler does not throw.
                watcher.Dispose();
            }
            catch (Exception)
            {
            }
        }
    }

    private async void Timer_Elapsed(object? sender, System.Timers.ElapsedEventArgs e)
    {
        // The timer is paused during the pass and restarted at the end, so the next pass starts a
        // full interval after this one finishes.
        this.timer.Stop();
        await this.VerifyFileHashesAsync(CancellationToken.None);

        // The loop is limited to the count at the start, so directories that fail again and are
        // re-queued during it wait for the next tick.
        for (var i = this.filepathsToWatch.Count; i > 0 && this.filepathsToWatch.Count > 0; i--)
        {
            if (this.filepathsToWatch.TryDequeue(out var path))
            {
                try
                {
                    this.WatchDistinctDirectory(path);
                }
                catch (Exception ex)
                {
                    this.logger?.LogWarning(ex, Strings.Warning_FailedToStartWhatchingSequenceFilesAtPath, path);
                }
            }
        }

        this.timer.Start();
    }

    private async Task VerifyFileHashesAsync(CancellationToken cancellationToken)
    {
        // Keys returns a snapshot, so paths added or removed during the awaits don't disturb the
        // loop; a deleted file hashes to null and keeps its old entry.
        foreach (var filepath in this.trackedFiles.Keys)
        {
            _ = await this.TrackHashOfFileAndPublishChangesAsync(filepath, sendChangeNotification: true, cancellationToken);
        }
    }

    /// <summary>
    /// Release any ephemeral memory.
    /// </summary>
    public void Dispose()
    {
        try
        {
            // The timer is disposed first so that no new pass starts while the watchers are being
            // released.
            this.timer.Dispose();
            var watchers = this.trackedDirectories.Values.ToArray();
            this.trackedDirectories.Clear();

            foreach (var item in watchers)
            {
                item.Dispose();
            }
        }
        catch (Exception)
        {
        }
    }
}

// Stand-in for the maker's sequence engine (ZenriVel.PlayerLib.Player): it drives no hardware
// and plays no sound. It keeps a real queue of the requested or scheduled sequences, advances
// their positions on a timer, applies the transport and level commands and reports its status.
using ZenriVel.DotNetShared;
using ZenriVel.DotNetShared.Activation;
using ZenriVel.DotNetShared.Shows;
using ZenriVel.PlayerLib.Timecode;

namespace ZenriVel.PlayerLib;

public interface IPlayer
{
    event EventHandler<SequencePlayerStatusUpdatedEventArgs>? StatusUpdated;
    event EventHandler<ShowEventArgs>? ShowEnded;
    IPlayerShow? ActiveShow { get; }
    void PlayShow(string filepath, ScheduleType scheduleType, DateTime? startTime, DateTime? endTime, StopOption endStopOption);
    void Play(IEnumerable<PlayOptions> items);
    void Interrupt(IEnumerable<PlayOptions> items, bool playingStartsNext);
    void Add(IEnumerable<PlayOptions> items, QueueLocation location);
    void Remove(IEnumerable<Guid> ids);
    void Move(IEnumerable<Guid> ids, QueueLocation location);
    void Copy(IEnumerable<Guid> ids, QueueLocation location);
    void Clear();
    void Stop(StopOption option);
    void Pause(StopOption option);
    void Resume();
    void Next();
    void Previous();
    void Loop();
    void Unloop();
    void SetShowEndTime(DateTime? endTime);
    void SetVolume(int percent);
    void Mute();
    void Unmute();
    void SetDimming(int percent);
    void RepeatMusical();
    void PlayNext(Guid id);
    void ResetQueue(Guid[] ids);
}

public sealed class Player : IPlayer, IDisposable
{
    private static readonly TimeSpan Tick = TimeSpan.FromMilliseconds(100);
    private readonly object sync = new();
    private readonly PlayerEvents playerEvents;
    private readonly Timer timer;
    private readonly LinkedList<PlayerItem> queue = new();
    private readonly List<PlayerItem> history = new();
    private PlayerItem? current;
    private PlayerShow? show;
    private PlaybackState state = PlaybackState.Stopped;
    private StopOption? pendingStop;
    private bool looping;
    private bool muted;
    private int volume = 50;
    private int dimming = 100;
    private DateTime lastTick = DateTime.UtcNow;
    private int ticksSinceStatus;
    private TimeSpan lastPosition;

    public Player(ILORActivation activation, PlayerEvents playerEvents, ILorMediaPlayer mediaPlayer)
    {
        this.playerEvents = playerEvents;
        playerEvents.TriggerReceived += OnTrigger;
        timer = new Timer(_ => OnTick(), null, Tick, Tick);
    }

    public event EventHandler<SequencePlayerStatusUpdatedEventArgs>? StatusUpdated;
    public event EventHandler<ShowEventArgs>? ShowEnded;

    public IPlayerShow? ActiveShow
    {
        get { lock (sync) return show?.Snapshot(); }
    }

    private static IEnumerable<PlayerItem> Build(IEnumerable<PlayOptions> items) => items.Select(o => new PlayerItem(o)).ToList();

    /// <summary>Starts a show now, or at its start time; a running show and its sequences stop at once.</summary>
    public void PlayShow(string filepath, ScheduleType scheduleType, DateTime? startTime, DateTime? endTime, StopOption endStopOption)
    {
        var newShow = new PlayerShow(filepath, scheduleType, startTime, endTime, endStopOption);
        Change(() =>
        {
            if (show != null)
                ApplyStop(StopOption.Immediately);
            show = newShow;
            PlayerLog.Instance.Add(nameof(Player), $"Show {newShow.Name} loaded");
            if (newShow.HasError)
                PlayerLog.Instance.Add(nameof(Player), newShow.ErrorText, Microsoft.Extensions.Logging.LogLevel.Error);
            StartShowIfDue(DateTime.Now);
        });
    }

    public void Play(IEnumerable<PlayOptions> items)
    {
        var built = Build(items);
        Change(() =>
        {
            queue.Clear();
            current = null;
            foreach (var item in built)
                queue.AddLast(item);
            state = PlaybackState.Playing;
            Advance();
        });
    }

    public void Interrupt(IEnumerable<PlayOptions> items, bool playingStartsNext)
    {
        var built = Build(items).ToList();
        Change(() =>
        {
            if (current != null)
            {
                if (playingStartsNext)
                    queue.AddFirst(current);
                else
                    history.Add(current);
                current = null;
            }

            for (var i = built.Count - 1; i >= 0; i--)
                queue.AddFirst(built[i]);
            if (show != null)
                show.IsInterrupted = true;
            state = PlaybackState.Playing;
            Advance();
        });
    }

    public void Add(IEnumerable<PlayOptions> items, QueueLocation location)
    {
        var built = Build(items).ToList();
        Change(() =>
        {
            Insert(built, location);
            if (current == null && state != PlaybackState.Paused)
            {
                state = PlaybackState.Playing;
                Advance();
            }
        });
    }

    private void Insert(IReadOnlyList<PlayerItem> items, QueueLocation location)
    {
        if (location == QueueLocation.End)
        {
            foreach (var item in items)
                queue.AddLast(item);
        }
        else
        {
            for (var i = items.Count - 1; i >= 0; i--)
                queue.AddFirst(items[i]);
        }
    }

    public void Remove(IEnumerable<Guid> ids)
    {
        var set = ids.ToHashSet();
        Change(() =>
        {
            foreach (var item in queue.Where(i => set.Contains(i.Id)).ToList())
                queue.Remove(item);
            if (current != null && set.Contains(current.Id))
                Finish(skip: true);
        });
    }

    public void Move(IEnumerable<Guid> ids, QueueLocation location)
    {
        var order = ids.ToList();
        Change(() =>
        {
            var moved = order.Select(id => queue.FirstOrDefault(i => i.Id == id)).OfType<PlayerItem>().ToList();
            moved.ForEach(i => queue.Remove(i));
            Insert(moved, location);
        });
    }

    public void Copy(IEnumerable<Guid> ids, QueueLocation location)
    {
        var order = ids.ToList();
        Change(() =>
        {
            var all = (current != null ? new[] { current } : Array.Empty<PlayerItem>()).Concat(queue).ToList();
            Insert(order.Select(id => all.FirstOrDefault(i => i.Id == id)?.Copy()).OfType<PlayerItem>().ToList(), location);
        });
    }

    public void Clear() => Change(() => queue.Clear());

    public void Stop(StopOption option) => Change(() => ApplyStop(option));

    private void ApplyStop(StopOption option)
    {
        pendingStop = null;
        if (option == StopOption.AfterCurrentSequence && current != null)
        {
            pendingStop = option;
            return;
        }

        queue.Clear();
        if (current != null)
            history.Add(current);
        current = null;
        if (option != StopOption.Immediately && show is { IsShuttingDown: false, HasStarted: true })
        {
            BeginShutdown();
            state = PlaybackState.Playing;
            Advance();
            return;
        }

        EndShow();
        state = PlaybackState.Stopped;
    }

    public void Pause(StopOption option) => Change(() =>
    {
        if (current == null)
            return;
        state = option == StopOption.AfterCurrentSequence ? PlaybackState.Pausing : PlaybackState.Paused;
        if (show != null)
            show.IsPaused = state == PlaybackState.Paused;
    });

    public void Resume() => Change(() =>
    {
        if (state is not (PlaybackState.Paused or PlaybackState.Pausing))
            return;
        state = PlaybackState.Playing;
        if (show != null)
            show.IsPaused = false;
        if (current == null)
            Advance();
    });

    public void Next() => Change(() =>
    {
        if (current != null)
            Finish(skip: true);
    });

    /// <summary>Within the current sequence's first 3 seconds goes back one; later, or with none before it, restarts the current sequence.</summary>
    public void Previous() => Change(() =>
    {
        if (current != null && (current.PlaybackPosition > TimeSpan.FromSeconds(3) || history.Count == 0))
        {
            current.PlaybackPosition = TimeSpan.Zero;
            current.UtcStartTime = DateTime.UtcNow;
            return;
        }

        if (history.Count == 0)
            return;
        var previous = history[^1];
        history.RemoveAt(history.Count - 1);
        if (current != null)
            queue.AddFirst(current.Copy());
        queue.AddFirst(previous.Copy());
        current = null;
        state = PlaybackState.Playing;
        Advance();
    });

    public void Loop() => Change(() => looping = true);

    public void Unloop() => Change(() => looping = false);

    public void SetShowEndTime(DateTime? endTime) => Change(() =>
    {
        if (show != null)
            show.EndTime = endTime;
    });

    public void SetVolume(int percent) => Change(() => volume = MathUtils.Clamp(percent, 0, 100));

    public void Mute() => Change(() => muted = true);

    public void Unmute() => Change(() => muted = false);

    public void SetDimming(int percent) => Change(() => dimming = MathUtils.Clamp(percent, 0, 100));

    public void RepeatMusical() => Change(() =>
    {
        foreach (var item in show?.MusicalItems ?? new List<PlayerItem>())
            queue.AddLast(item.Copy());
    });

    public void PlayNext(Guid id) => Change(() =>
    {
        var item = show?.MusicalItems.FirstOrDefault(i => i.Id == id);
        if (item != null)
            queue.AddFirst(item.Copy());
    });

    public void ResetQueue(Guid[] ids) => Change(() =>
    {
        queue.Clear();
        foreach (var id in ids)
        {
            var item = show?.MusicalItems.FirstOrDefault(i => i.Id == id);
            if (item != null)
                queue.AddLast(item.Copy());
        }
    });

    private void Change(Action change)
    {
        lock (sync)
            change();
        RaiseStatus();
    }

    /// <summary>Makes the next queued sequence current, refilling the queue from the show.</summary>
    private void Advance()
    {
        if (current != null)
            return;
        if (queue.Count == 0 && show is { HasStarted: true })
            RefillFromShow();
        if (queue.Count == 0)
        {
            state = PlaybackState.Stopped;
            return;
        }

        current = queue.First!.Value;
        queue.RemoveFirst();
        current.PlaybackPosition = TimeSpan.Zero;
        current.UtcStartTime = DateTime.UtcNow;
        PlayerLog.Instance.Add(nameof(Player), $"Playing {current.Name}");
    }

    /// <summary>
    /// The main playlists repeat until the show's end time; a show without an end time plays
    /// them once. Then the shutdown playlist plays and the show ends.
    /// </summary>
    private void RefillFromShow()
    {
        var running = show!;
        if (!running.IsShuttingDown && running.Main.Count > 0 && running.EndTime is { } end && DateTime.Now < end)
        {
            running.Main.ForEach(i => queue.AddLast(i.Copy()));
            return;
        }

        if (!running.IsShuttingDown)
        {
            BeginShutdown();
            if (queue.Count > 0)
                return;
        }

        EndShow();
    }

    private void BeginShutdown()
    {
        show!.IsShuttingDown = true;
        show.Shutdown.ForEach(i => queue.AddLast(i.Copy()));
    }

    private void EndShow()
    {
        if (show == null)
            return;
        var ended = show;
        ended.IsStopped = true;
        show = null;
        PlayerLog.Instance.Add(nameof(Player), $"Show {ended.Name} ended");
        ThreadPool.QueueUserWorkItem(_ => ShowEnded?.Invoke(this, new ShowEventArgs(ended)));
    }

    private void StartShowIfDue(DateTime now)
    {
        if (show is not { HasStarted: false } waiting || (waiting.StartTime is { } start && now < start))
            return;
        if (waiting.StartupType == ShowStartupType.Trigger && waiting.StartupTrigger != null)
        {
            waiting.IsWaitingForStartTrigger = true;
            return;
        }

        StartShow(waiting);
    }

    private void StartShow(PlayerShow starting)
    {
        starting.HasStarted = true;
        starting.IsWaitingForStartTrigger = false;
        starting.StartTime ??= DateTime.Now;
        starting.Startup.ForEach(i => queue.AddLast(i.Copy()));
        starting.Main.ForEach(i => queue.AddLast(i.Copy()));
        PlayerLog.Instance.Add(nameof(Player), $"Show {starting.Name} started");
        if (current == null)
        {
            state = PlaybackState.Playing;
            Advance();
        }
    }

    /// <summary>The current sequence has ended or is skipped.</summary>
    private void Finish(bool skip)
    {
        var done = current!;
        if (!skip && looping)
        {
            done.PlaybackPosition = TimeSpan.Zero;
            done.UtcStartTime = DateTime.UtcNow;
            return;
        }

        if (!skip && done.RepeatsLeft > 1)
        {
            done.RepeatsLeft--;
            done.PlaybackPosition = TimeSpan.Zero;
            return;
        }

        history.Add(done);
        current = null;
        if (pendingStop is { } stop)
        {
            ApplyStop(stop == StopOption.AfterCurrentSequence ? StopOption.NormalStop : stop);
            return;
        }

        if (state == PlaybackState.Pausing)
        {
            state = PlaybackState.Paused;
            if (show != null)
                show.IsPaused = true;
            return;
        }

        Advance();
    }

    private void OnTick()
    {
        bool report;
        lock (sync)
        {
            var now = DateTime.UtcNow;
            var elapsed = now - lastTick;
            lastTick = now;
            StartShowIfDue(DateTime.Now);
            if (show is { HasStarted: true, IsShuttingDown: false, EndTime: { } end } && DateTime.Now >= end && pendingStop == null)
                ApplyStop(show.EndStopOption);
            if (current != null && state is PlaybackState.Playing or PlaybackState.Pausing)
            {
                current.PlaybackPosition += elapsed;
                if (current.PlaybackPosition >= current.PlaybackDuration)
                    Finish(skip: false);
            }

            report = current != null || ++ticksSinceStatus >= 10;
            if (report)
                ticksSinceStatus = 0;
            // While no sequence plays the count is 0 and the last position is kept.
            if (current != null)
                lastPosition = current.PlaybackPosition;
            var playing = current != null && state is PlaybackState.Playing or PlaybackState.Pausing;
            playerEvents.OnSendTimecode(new TimecodeStatus(playing ? 1 : 0, lastPosition));
        }

        if (report)
            RaiseStatus();
    }

    private void OnTrigger(object? sender, Trigger trigger)
    {
        Change(() =>
        {
            PlayerLog.Instance.Add(nameof(Player), $"Trigger {trigger.Network}:{trigger.UnitId:X2} input {trigger.InputNumber}");
            if (show is { IsWaitingForStartTrigger: true, StartupTrigger: { } start } && Same(start, trigger))
            {
                StartShow(show);
                return;
            }

            foreach (var group in show?.Groups ?? new List<InteractiveGroup>())
            {
                var match = group.TriggeredSequences.FirstOrDefault(t => Same(t.Trigger, trigger));
                if (match == null)
                    continue;
                var items = match.Sequences.Select(f => new PlayerItem(new PlayOptions(f) { LightsOffAtEnd = group.LightsOffAtEnd })).ToList();
                if (group.Interruptible && current != null)
                {
                    queue.AddFirst(current);
                    current = null;
                }

                Insert(items, QueueLocation.Next);
                state = PlaybackState.Playing;
                Advance();
                return;
            }
        });
    }

    private static bool Same(Trigger a, Trigger b) => a.Network == b.Network && a.UnitId == b.UnitId && a.InputNumber == b.InputNumber;

    private void RaiseStatus()
    {
        // Raised under the lock, so updates built on two threads arrive in the order they were built.
        lock (sync)
        {
            StatusUpdated?.Invoke(this, new SequencePlayerStatusUpdatedEventArgs
            {
                VolumePercentage = volume,
                IsMuted = muted,
                DimmingPercentage = dimming,
                IsLooping = looping,
                PlaybackState = state,
                PendingStopOption = pendingStop,
                ActiveShow = show?.Snapshot(),
                NowPlaying = current != null ? new IPlayerItem[] { current.Snapshot() } : Array.Empty<IPlayerItem>(),
                QueuedToPlay = queue.Select(i => (IPlayerItem)i.Snapshot()).ToList()
            });
        }
    }

    public void Dispose()
    {
        timer.Dispose();
        playerEvents.TriggerReceived -= OnTrigger;
    }
}

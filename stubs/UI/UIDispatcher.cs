// Stand-in for the maker's UI-thread dispatcher (ZenriVel.UI.Threading): one background
// thread runs the queued actions in order, as the tray's UI thread would.
using System.Collections.Concurrent;

namespace ZenriVel.UI.Threading;

public enum UIDispatcherPriority
{
    Immediate,
    Normal,
    Low,
    Render
}

public static class UIDispatcher
{
    private static readonly BlockingCollection<Action> Queue = new();
    private static readonly Thread Worker = StartWorker();

    private static Thread StartWorker()
    {
        var thread = new Thread(() =>
        {
            foreach (var action in Queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine($"UI dispatcher action failed: {e}");
                }
            }
        }) { IsBackground = true, Name = "UIDispatcher" };
        thread.Start();
        return thread;
    }

    public static bool IsDispatcherThread => Thread.CurrentThread == Worker;

    public static void QueueAction(Action action, UIDispatcherPriority priority = UIDispatcherPriority.Normal)
    {
        Queue.Add(action);
    }

    /// <summary>Completes after the action has run; from the dispatcher thread it runs at once.</summary>
    public static Task QueueActionAsync(Action action, UIDispatcherPriority priority = UIDispatcherPriority.Normal)
    {
        var done = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        void Run()
        {
            try
            {
                action();
                done.SetResult();
            }
            catch (Exception e)
            {
                done.SetException(e);
            }
        }

        if (IsDispatcherThread)
            Run();
        else
            Queue.Add(Run);
        return done.Task;
    }
}

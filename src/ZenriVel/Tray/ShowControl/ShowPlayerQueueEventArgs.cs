using System;
using System.Collections.Generic;

namespace ZenriVel.Tray.ShowControl;

/// <summary>
/// Show Player Queue EventArgs.
/// </summary>
/// <param name="queueItems">Queue Items.</param>
public sealed class ShowPlayerQueueEventArgs(IEnumerable<IPlaybackItem> queueItems) : EventArgs
{
    /// <summary>
    /// Gets the queue items.
    /// </summary>
    /// <value>The queue items.</value>
    public List<IPlaybackItem> QueueItems { get; } = new(queueItems);
}

/*
 * Event data carrying a Show and its ProcessStatus, both fixed at construction and exposed
 * read-only.
 */
using System;

namespace ZenriVel.Tray.Shows;

public class EventArgsProcessingShow : EventArgs
{
    private readonly Show _show;
    private readonly ProcessStatus _status;
    public EventArgsProcessingShow(Show show, ProcessStatus status)
    {
        _show = show;
        _status = status;
    }

    public Show Show { get { return _show; } }

    public ProcessStatus Status { get { return _status; } }
}

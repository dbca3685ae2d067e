/*
 * Stores scheduled show overrides. AddOrUpdate takes one override, Remove takes a batch of ids,
 * and GetAll lists them; additions, updates and removals each raise their own event.
 */
using System;
using System.Collections.Generic;

namespace ZenriVel.Tray.ShowControl
{
    public interface IScheduleShowOverrideRepository
    {
        void AddOrUpdate(ScheduledShowOverride showOverride);
        void Remove(IEnumerable<Guid> overrideIds);
        IEnumerable<ScheduledShowOverride> GetAll();
        event EventHandler<ScheduledShowOverrideChangedEventArgs> Added;
        event EventHandler<ScheduledShowOverrideChangedEventArgs> Updated;
        event EventHandler<ScheduledShowOverrideChangedEventArgs> Removed;
    }
}

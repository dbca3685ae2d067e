namespace ZenriVel.Tray.Shows;

/// <summary>
/// Shows on disk and in the schedule: create, import, save and remove them, and the features the
/// activation allows.
/// </summary>
public interface IShowsController
{
    bool AreCalendarSchedulesAllowed { get; }
    bool AreBackgroundPlaylistsAllowed { get; }
    bool AreAnimationPlaylistsAllowed { get; }
    bool AreMusicalPlaylistsAllowed { get; }
    bool AreStartupPlaylistsAllowed { get; }
    bool AreShutdownPlaylistsAllowed { get; }
    bool AreInteractiveGroupsAllowed { get; }
    bool AreOnDemandShowsAllowed { get; }

    event EventHandler<ShowsEventArgs>? ShowsAdded;
    event EventHandler<ShowsEventArgs>? ShowsUpdated;
    event EventHandler<ShowsEventArgs>? ShowsRemoved;

    Show CreateDefaultShow();
    List<Show> GetShows();
    Show? ImportShow(string filepath);
    void RemoveShow(Show show);
    void SaveShow(Show show);
}

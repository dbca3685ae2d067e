namespace ZenriVel.Tray.Shows
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    using ZenriVel.DotNetShared.Shows;
    using ZenriVel.Tray.Sequences;
    using Microsoft.Extensions.Logging;

    #endregion

    /// <summary>
    ///     Defines the <see cref="ShowsController" />
    /// </summary>
    public sealed class ShowsController : IShowsController
    {
        #region Fields

        /// <summary>
        ///     Defines the logger
        /// </summary>
        private readonly ILogger logger;

        /// <summary>
        ///     Defines the bootstrapController
        /// </summary>
        private readonly IBootstrapController bootstrapController;

        /// <summary>
        ///     Defines the shows
        /// </summary>
        private readonly Dictionary<Guid, Show> shows;

        #endregion

        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="ShowsController" /> class.
        /// </summary>
        /// <param name="logger">The logger<see cref="ILogger" /></param>
        /// <param name="bootstrapController">The bootstrapController<see cref="IBootstrapController" /></param>
        public ShowsController(ILogger logger, IBootstrapController bootstrapController)
        {
            // Both fields must be set before LoadScheduledShows runs, because loading reads the
            // schedule repository, the sequence meta provider and the logger through them.
            this.logger = logger;
            this.bootstrapController = bootstrapController;
            // Shows that fail to load are dropped instead of failing construction. ToDictionary
            // throws ArgumentException if two scheduled shows share an Id.
            this.shows =
                this.LoadScheduledShows().ToDictionary(s => s.Id);
        }

        #endregion

        #region Properties

        /// <summary>
        ///     Gets a value indicating whether calendar schedules are allowed
        /// </summary>
        public bool AreCalendarSchedulesAllowed => true;

        /// <summary>
        ///     Gets a value indicating whether background playlists are allowed
        /// </summary>
        public bool AreBackgroundPlaylistsAllowed =>
            this.BootstrapController.LORActivation.SupportsShowBackgroundSequences;

        /// <summary>
        ///     Gets a value indicating whether animation playlists are allowed
        /// </summary>
        public bool AreAnimationPlaylistsAllowed => true;

        /// <summary>
        ///     Gets a value indicating whether musical playlists are allowed
        /// </summary>
        public bool AreMusicalPlaylistsAllowed => true;

        /// <summary>
        ///     Gets a value indicating whether startup playlists are allowed
        /// </summary>
        public bool AreStartupPlaylistsAllowed =>
            this.BootstrapController.LORActivation.SupportsShowStartSequences;

        /// <summary>
        ///     Gets a value indicating whether shutdown playlists are allowed
        /// </summary>
        public bool AreShutdownPlaylistsAllowed =>
            this.BootstrapController.LORActivation.SupportsShowEndSequences;

        /// <summary>
        ///     Gets a value indicating whether interactive groups are allowed
        /// </summary>
        public bool AreInteractiveGroupsAllowed =>
            this.BootstrapController.LORActivation.SupportsShowInteractiveGroups;

        /// <summary>
        ///     Gets a value indicating whether on-demand shows are allowed
        /// </summary>
        public bool AreOnDemandShowsAllowed =>
            this.BootstrapController.LORActivation.SupportsShowOnDemand;

        /// <summary>
        ///     Gets the BootstrapController
        /// </summary>
        private IBootstrapController BootstrapController =>
            this.bootstrapController;

        /// <summary>
        ///     Gets the Logger
        /// </summary>
        private ILogger Logger =>
            this.logger;

        #endregion

        #region Events

        /// <summary>
        ///     Defines the ShowsAdded
        /// </summary>
        public event EventHandler<ShowsEventArgs>? ShowsAdded;

        /// <summary>
        ///     Defines the ShowsUpdated
        /// </summary>
        public event EventHandler<ShowsEventArgs>? ShowsUpdated;

        /// <summary>
        ///     Defines the ShowsRemoved
        /// </summary>
        public event EventHandler<ShowsEventArgs>? ShowsRemoved;

        #endregion

        #region Methods

        /// <summary>
        ///     The CreateDefaultShow
        /// </summary>
        /// <returns>The <see cref="Show" /></returns>
        public Show CreateDefaultShow() =>
            new Show(this.BootstrapController.SequenceMetaProvider);

        /// <summary>
        ///     The GetShows
        /// </summary>
        /// <returns>The <see cref="List{Show}" /></returns>
        public List<Show> GetShows() =>
            this.shows.Values.ToList();

        /// <summary>
        ///     The ImportShow
        /// </summary>
        /// <param name="filepath">The filepath<see cref="string" /></param>
        /// <returns>The <see cref="Show" /></returns>
        public Show? ImportShow(string filepath)
        {
            // LoadShow logs and returns null when the file cannot be read, so a failed import
            // returns null and leaves the collection unchanged.
            var show = this.LoadShow(filepath);
            if (show != null)
            {
                // Dictionary.Add throws ArgumentException when a show with the same Id is already
                // held.
                this.shows.Add(show.Id, show);
            }

            return show;
        }

        /// <summary>
        ///     The RemoveShow
        /// </summary>
        /// <param name="show">The show<see cref="Show" /></param>
        public void RemoveShow(Show show)
        {
            // This check comes before any side effect, so a show without a path changes neither
            // the schedule nor the collection.
            if (show.Filepath is null)
            {
                throw new InvalidOperationException("Filepath is null");
            }

            try
            {
                // The schedule entry is removed before the file. If either step throws, the error
                // is logged and rethrown, and the show stays in the collection with no
                // ShowsRemoved event.
                this.GetScheduleRepository()
                    .RemoveShows(new[] { show.Id });
                // A missing file is not an error, and the show is still removed.
                if (System.IO.File.Exists(show.Filepath))
                {
                    System.IO.File.Delete(show.Filepath);
                }
            }
            catch (Exception error)
            {
                this.Logger
                    ?.LogError(
                        error,
                        "Error deleting show file {Filepath}",
                        show.Filepath);
                throw;
            }

            this.Logger?.LogInformation(
                "Show file {Filepath} deleted",
                show.Filepath);
            this.shows.Remove(show.Id);
            this.ShowsRemoved?.Invoke(this, new ShowsEventArgs(new[] { show }));
        }

        /// <summary>
        ///     The SaveShow
        /// </summary>
        /// <param name="show">The show<see cref="Show" /></param>
        public void SaveShow(Show show)
        {
            // Null and empty paths are both rejected before anything is written.
            if (string.IsNullOrEmpty(show.Filepath))
            {
                throw new InvalidOperationException(
                    "Attempting to save show that does not have a file path.");
            }

            // The file is written first. If writing throws, the schedule, the collection and the
            // events are left as they were.
            this.SaveV2Show(show);
            this.WatchSequences(show);
            this.GetScheduleRepository()
                .AddOrUpdateShow(show.AsScheduledShow());
            // TryAdd tells a new show from a resave by Id. A new Id raises ShowsAdded and a known
            // Id raises ShowsUpdated.
            if (this.shows.TryAdd(show.Id, show))
            {
                this.Logger?.LogInformation(
                    "Show file {Filepath} created",
                    show.Filepath);
                this.ShowsAdded?.Invoke(
                    this,
                    new ShowsEventArgs(new[] { show }));
            }
            else
            {
                // This replaces the stored instance, so a different object with the same Id
                // becomes the one GetShows returns.
                this.shows[show.Id] = show;
                this.Logger?.LogInformation(
                    "Show file {Filepath} updated",
                    show.Filepath);
                this.ShowsUpdated?.Invoke(
                    this,
                    new ShowsEventArgs(new[] { show }));
            }
        }

        /// <summary>
        ///     The SaveV2Show
        /// </summary>
        /// <param name="show">The show<see cref="Show" /></param>
        private void SaveV2Show(Show show)
        {
            try
            {
                // The file is written from the shared model: state is copied into a fresh
                // instance, and that instance writes itself to the path.
                var newShow = new ZenriVel.DotNetShared.Shows.Show();
                show.CopyTo(newShow);
                newShow.ToFile(show.Filepath);
            }
            catch (Exception error)
            {
                this.Logger?.LogError(
                    error,
                    "Error saving show file {Filepath}",
                    show.Filepath);
                throw;
            }
        }

        /// <summary>
        ///     The LoadShow
        /// </summary>
        /// <param name="filepath">The filepath<see cref="string" /></param>
        /// <param name="scheduledShow">The scheduledShow<see cref="ScheduledShow?" /></param>
        /// <returns>The <see cref="Show?" /></returns>
        private Show? LoadShow(string filepath,
            ScheduledShow? scheduledShow = null)
        {
            try
            {
                var show = scheduledShow == null
                    ? new Show(this.BootstrapController.SequenceMetaProvider) { Filepath = filepath }
                    : new Show(
                        this.BootstrapController.SequenceMetaProvider,
                        scheduledShow);
                // A path with no file behind it is not an error. The show is returned with only
                // what came from the schedule entry or the path.
                if (!System.IO.File.Exists(filepath))
                {
                    return show;
                }

                var v2Show = ZenriVel.DotNetShared.Shows.Show.FromFile(filepath);
                show.CopyFrom(v2Show);
                return show;
            }
            catch (Exception error)
            {
                this.Logger?.LogError(
                    error,
                    "Error loading show file {Filepath}",
                    filepath);
                // The error is swallowed here, and callers treat null as a show to skip.
                return null;
            }
        }

        /// <summary>
        ///     The LoadScheduledShows
        /// </summary>
        /// <returns>The <see cref="List{Show}" /></returns>
        private List<Show> LoadScheduledShows()
        {
            var shows = new List<Show>();

            foreach (var scheduledShow in this.GetScheduleRepository()
                .GetScheduledShows())
            {
                var show = this.LoadShow(
                    scheduledShow.Show.Filepath,
                    scheduledShow);
                if (show != null)
                {
                    shows.Add(show);
                    // Sequence files are watched only for shows that loaded.
                    this.WatchSequences(show);
                }
            }

            return shows;
        }

        /// <summary>
        ///     The GetScheduleRepository
        /// </summary>
        /// <returns>The <see cref="IScheduleRepository" /></returns>
        private IScheduleRepository GetScheduleRepository() =>
            this.BootstrapController.ScheduleRepository;

        /// <summary>
        ///     The GetSequenceMetaProvider
        /// </summary>
        /// <returns>The <see cref="ISequenceMetaProvider" /></returns>
        private ISequenceMetaProvider GetSequenceMetaProvider() => this.BootstrapController.SequenceMetaProvider;

        /// <summary>
        ///     The WatchSequences
        /// </summary>
        /// <param name="show">The show<see cref="Show" /></param>
        private void WatchSequences(Show show)
        {
            // Watching is started with CancellationToken.None, so nothing in this class cancels
            // it.
            this.BootstrapController.SequenceWatcher.WatchFilesAsync(
                show.GetAllSequences()
                    .Select(s => s.Filepath),
                CancellationToken.None);
        }

        #endregion
    }
}

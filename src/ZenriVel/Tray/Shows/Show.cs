/*
 * Models an editable show: an identity, a file path that yields a display name, a schedule, five
 * playlists and interactive groups, all raising change notifications. A show is either created
 * fresh with a new Guid or rebuilt from a ScheduledShow. Its playlists and startup settings move
 * to and from an IShow through CopyFrom and CopyTo. AsScheduledShow turns the identity and
 * schedule back into the shared form, and equality compares every section while hashing uses only
 * Id.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using CommunityToolkit.Mvvm.ComponentModel;
using ZenriVel.DotNetShared.Shows;
using ZenriVel.Tray.Sequences;
using ZenriVel.UI.Properties;

namespace ZenriVel.Tray.Shows;

[DebuggerDisplay("{Name}-{Filepath}")]
public sealed partial class Show : ObservableObject, IEquatable<Show>
{
    /// <summary>
    /// Shared with every playlist and interactive group this show creates, so they all resolve
    /// sequence metadata the same way.
    /// </summary>
    private readonly ISequenceMetaProvider _sequenceMetaProvider;
    private string? _filepath;
    private string? _name;
    [ObservableProperty] private bool _isActive;

    /// <summary>
    /// All setup happens here; the public constructors only choose the Id and the initial schedule
    /// entries.
    /// </summary>
    private Show(Guid showId, ISequenceMetaProvider sequenceMetaProvider,
        IEnumerable<ShowScheduleEntry> scheduleEntries)
    {
        // Starts as a default Trigger so CopyTo can read StartupTrigger's members even when
        // CopyFrom never replaced it.
        _startupTrigger = new Trigger();
        _sequenceMetaProvider = sequenceMetaProvider;
        Id = showId;
        ScheduleEntries = new ObservableCollection<ShowScheduleEntry>(scheduleEntries);

        // Each section gets a playlist type and a localized title; Startup, Shutdown and Musical
        // are musical, while Animation and Background are animation playlists.
        Startup = new Playlist(_sequenceMetaProvider, PlaylistType.Musical, Resources.ShowSection_Startup);
        Shutdown = new Playlist(_sequenceMetaProvider, PlaylistType.Musical, Resources.ShowSection_Shutdown);
        Animation = new Playlist(_sequenceMetaProvider, PlaylistType.Animation, Resources.ShowSection_Animation);
        Musical = new Playlist(_sequenceMetaProvider, PlaylistType.Musical, Resources.ShowSection_Musical);
        Background = new Playlist(_sequenceMetaProvider, PlaylistType.Animation, Resources.ShowSection_Background);
        InteractiveGroups = new ObservableCollection<InteractiveGroup>(Enumerable.Empty<InteractiveGroup>());
        // Keeps HasScheduleEntries notifications in step with adds, removes and resets of the
        // collection.
        ScheduleEntries.CollectionChanged += ScheduleEntries_CollectionChanged;
    }

    public Show(ISequenceMetaProvider sequenceMetaProvider)
        : this(Guid.NewGuid(), sequenceMetaProvider, Enumerable.Empty<ShowScheduleEntry>())
    {
    }

    /// <summary>
    /// Keeps the scheduled show's Id and wraps each shared schedule entry. Filepath is set through
    /// the property so Name is derived too.
    /// </summary>
    public Show(ISequenceMetaProvider sequenceMetaProvider, ScheduledShow scheduledShow)
        : this(scheduledShow.Show.Id, sequenceMetaProvider, scheduledShow.ScheduleEntries.Select(e => new ShowScheduleEntry(e)))
    {
        Filepath = scheduledShow.Show.Filepath;
        IsActive = scheduledShow.IsActive;
    }

    public Guid Id { get; }

    public string? Filepath
    {
        get => _filepath;
        set
        {
            // Name is recomputed only when the path actually changes; for example
            // "C:\shows\Winter.show" gives "Winter", and a null path clears Name.
            if (SetProperty(ref _filepath, value)) Name = value is not null ? Path.GetFileNameWithoutExtension(value) : null;
        }
    }

    public string? Name
    {
        get => _name;
        // Private so Name can only change through Filepath.
        private set => SetProperty(ref _name, value);
    }

    public ObservableCollection<ShowScheduleEntry> ScheduleEntries { get; }

    public bool HasScheduleEntries => ScheduleEntries.Count > 0;

    public Playlist Startup { get; }

    public Playlist Shutdown { get; }

    public Playlist Animation { get; }

    public Playlist Musical { get; }

    public Playlist Background { get; }

    public ObservableCollection<InteractiveGroup> InteractiveGroups { get; }

    public InteractiveGroup CreateInteractiveGroup(InteractiveGroupType type)
    {
        return new InteractiveGroup(_sequenceMetaProvider, type);
    }

    /// <summary>
    /// Order is Background, Startup, Animation, Musical, interactive, then Shutdown, and duplicates
    /// across sections are kept.
    /// </summary>
    public IEnumerable<Sequence> GetAllSequences()
    {
        var lst = new List<Sequence>();

        lst.AddRange(Background.Sequences);
        lst.AddRange(Startup.Sequences);
        lst.AddRange(Animation.Sequences);
        lst.AddRange(Musical.Sequences);
        // Each triggered sequence in every group contributes all the sequences of its playlist.
        lst.AddRange(InteractiveGroups.SelectMany(g => g.TriggeredSequences).Select(ts => ts.Playlist)
            .SelectMany(p => p.Sequences));
        lst.AddRange(Shutdown.Sequences);
        return lst;
    }

    #region equality

    public override bool Equals(object? obj)
    {
        return Equals(obj as Show);
    }

    public bool Equals(Show? other)
    {
        if (other is null) return false;
        if (ReferenceEquals(this, other)) return true;
        if (Id != other.Id) return false;
        // Filepath compares case-insensitively with null treated as empty, so a null path equals
        // "". Schedule entries and interactive groups must match in order.
        return (Filepath ?? string.Empty).Equals(other.Filepath ?? string.Empty,
                   StringComparison.OrdinalIgnoreCase) &&
               ScheduleEntries.SequenceEqual(other.ScheduleEntries) &&
               Equals(Startup, other.Startup) &&
               Equals(Animation, other.Animation) &&
               Equals(Musical, other.Musical) &&
               Equals(Shutdown, other.Shutdown) &&
               Equals(Background, other.Background) &&
               InteractiveGroups.SequenceEqual(other.InteractiveGroups) &&
               Equals(StartupType, other.StartupType) &&
               Equals(StartupTrigger, other.StartupTrigger) &&
               Equals(PreloadSequences, other.PreloadSequences)
            ;
    }

    #endregion

    #region clone

    /// <summary>
    /// Animation is filled from the source's Main section and interactive groups are rebuilt from
    /// the source's groups. StartupTrigger is replaced only when the source has one, otherwise the
    /// current trigger stays.
    /// </summary>
    public void CopyFrom(IShow srcShow)
    {
        Startup.CopyFrom(srcShow.Startup);
        Background.CopyFrom(srcShow.Background);
        Animation.CopyFrom(srcShow.Main);
        Musical.CopyFrom(srcShow.Musical);
        srcShow.InteractiveGroups.Select(l => new InteractiveGroup(_sequenceMetaProvider, l)).CopyTo(
            InteractiveGroups);
        Shutdown.CopyFrom(srcShow.Shutdown);
        PreloadSequences = srcShow.PreloadSequences;
        if (srcShow.StartupTrigger is not null) StartupTrigger = new Trigger(srcShow.StartupTrigger);
        StartupType = srcShow.StartupType;
    }

    /// <summary>
    /// Mirror of CopyFrom; the startup trigger is always written as a new shared Trigger built from
    /// its network, unit, input number and name.
    /// </summary>
    public void CopyTo(IShow destShow)
    {
        Startup.CopyTo(destShow.Startup);
        Background.CopyTo(destShow.Background);
        Animation.CopyTo(destShow.Main);
        Musical.CopyTo(destShow.Musical);
        InteractiveGroups.Select(x => x.AsLegacyGroup()).CopyTo(destShow.InteractiveGroups);
        Shutdown.CopyTo(destShow.Shutdown);
        destShow.PreloadSequences = PreloadSequences;
        destShow.StartupTrigger = new ZenriVel.DotNetShared.Shows.Trigger(StartupTrigger.Network,
            StartupTrigger.UnitId, StartupTrigger.InputNumber, StartupTrigger.Name);
        destShow.StartupType = StartupType;
    }

    public ScheduledShow AsScheduledShow()
    {
        // A null name or path becomes an empty string. The summary is stamped with the current
        // local time, and schedule dates keep only their date part. An end of 24:00 becomes
        // TimeOnly.MaxValue, the shared entry's end of day.
        return new ScheduledShow(new ShowInfo(Id, Name ?? string.Empty, Filepath ?? string.Empty), IsActive,
            DateTime.Now, ScheduleEntries.Select(s => new ZenriVel.DotNetShared.Shows.ScheduleEntry(s.Id,
                s.StartDate is null ? null : DateOnly.FromDateTime(s.StartDate.Value),
                s.EndDate is null ? null : DateOnly.FromDateTime(s.EndDate.Value),
                TimeOnly.FromTimeSpan(s.StartTime),
                s.EndTime == ShowScheduleEntry.MaxTime ? TimeOnly.MaxValue : TimeOnly.FromTimeSpan(s.EndTime),
                s.DaysOfWeek.ToHashSet())));
    }

    #endregion

    /// <summary>
    /// Hashes only Id, which is consistent with Equals because equal shows must have equal Ids.
    /// </summary>
    public override int GetHashCode()
    {
        return Id.GetHashCode();
    }

    private void ScheduleEntries_CollectionChanged(object? sender,
        System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        OnPropertyChanged(nameof(HasScheduleEntries));
    }

    #region BackgroundShow

    /// <summary>
    /// The startup type, trigger and preload flag take part in equality and are copied both ways by
    /// CopyFrom and CopyTo.
    /// </summary>
    [ObservableProperty] private ShowStartupType _startupType;

    [ObservableProperty] private Trigger _startupTrigger;

    [ObservableProperty] private bool _preloadSequences;

    #endregion
}

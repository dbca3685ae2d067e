using ZenriVel.UI.Properties;

using CommunityToolkit.Mvvm.ComponentModel;

using System;

namespace ZenriVel.Tray.ShowControl;

/// <summary>
/// The playback list item of cues in a cue show
/// </summary>
public partial class CueListItem : ObservableObject
{
    /// <summary>
    /// Changing the number also raises Title's change notice, since Title is built from it.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Title))]
    private int number;

    [ObservableProperty]
    private bool isSelected;

    /// <summary>
    /// A non-null play item means the cue is playing, so IsPlaying is re-notified whenever it
    /// changes.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsPlaying))]
    private IPlaybackItem? playItem;

    public CueListItem(Cue cue)
    {
        // Assigned through the property so the notes and repeat values are derived from the start.
        Cue = cue;
    }

    /// <summary>
    /// Indicates if the queue item represents a playing cue
    /// </summary>
    public bool IsPlaying => PlayItem != null;

    /// <summary>
    /// The display title for the item
    /// </summary>
    public string Title => string.Format(Resources.CueItemTitle, Number, Cue.Name);

    private Cue cue;

    /// <summary>
    /// The cue to play
    /// </summary>
    public Cue Cue
    {
        get => cue;
        set
        {
            // Derived values are recomputed only when a different cue is assigned. A RepeatTimes
            // of 3 gives "x3", while zero or less hides the repeat.
            if (SetProperty(ref cue, value))
            {
                HasNotes = !string.IsNullOrWhiteSpace(cue.Notes);
                Repeat = cue.RepeatTimes > 0 ? $"x{cue.RepeatTimes}" : null;
                ShowRepeat = Repeat != null;
                OnPropertyChanged(nameof(Cue));
                OnPropertyChanged(nameof(Title));
            }
        }
    }

    [ObservableProperty]
    private string? repeat;

    [ObservableProperty]
    private bool showRepeat;

    private TimeSpan duration;

    /// <summary>
    /// The total playback duration of the cue
    /// </summary>
    public TimeSpan Duration
    {
        get => duration;
        set
        {
            // The field starts at TimeSpan.Zero, so assigning zero leaves DurationString empty.
            if (SetProperty(ref duration, value))
            {
                DurationString = "🕰" + TimeUtilities.FormatDuration(duration, System.Globalization.CultureInfo.CurrentUICulture);
            }
        }
    }

    [ObservableProperty]
    private string durationString = string.Empty;

    [ObservableProperty]
    private bool hasNotes;
}

/*
 * Wraps a player item as an observable object, copying its state into properties that raise change
 * notifications. The constructor fixes both identifiers and the sequence metadata, then calls
 * Sync. A caller can call Sync again with a newer player item to refresh the name, timing, pause
 * settings, error and initialization progress. Filepath, MediaFilepath and Meta notify on change
 * but are left out of JSON serialization.
 */
using System.Diagnostics;
using System.Text.Json.Serialization;
using CommunityToolkit.Mvvm.ComponentModel;

using ZenriVel.PlayerLib;
using ZenriVel.Tray.Sequences;

namespace ZenriVel.Tray.ShowControl;

[DebuggerDisplay("{" + nameof( Name ) + "}-{" + nameof( Id ) + "}" )]
internal sealed partial class PlaybackItem : ObservableObject, IPlaybackItem
  {
  public PlaybackItem(
    IPlayerItem playInfo,
    SequenceMeta meta,
    DateTime now )
    {
    ItemId = playInfo.ItemId;
    Id = playInfo.Id;

    // Sync never touches meta, so this is the only place it is set apart from the Meta setter.
    this.meta = meta;

    Sync( playInfo, now );
    }

  public Guid Id { get; }
  public Guid ItemId { get; }

  [JsonIgnore]
  public string Filepath { get { return filepath; } set { SetProperty( ref filepath, value ); } }
  
  [JsonIgnore]
  public string MediaFilepath { get { return mediaFilepath; } set { SetProperty( ref mediaFilepath, value ); } }

  [JsonIgnore]
  public SequenceMeta Meta { get { return meta; } set { SetProperty( ref meta, value ); } }

  public void Sync( IPlayerItem playInfo, DateTime now )
    {
    Name = playInfo.Name;
    // A start time of DateTime.MinValue marks an item not yet started, and the current time is
    // shown instead. It is tested before ToLocalTime, which moves MinValue east of UTC.
    StartTime = playInfo.UtcStartTime != DateTime.MinValue ? playInfo.UtcStartTime.ToLocalTime() : now;
    Duration = playInfo.PlaybackDuration;
    PlayedDuration = playInfo.PlaybackPosition;

    // The remaining time is worked out here rather than read from the player: a 3:00 duration with
    // 1:15 played gives 1:45, and it goes negative if the position passes the duration.
    RemainingDuration = Duration - PlayedDuration;

    SequenceSource = playInfo.Source;
    // A null Filepath from the player becomes an empty string, while MediaFilepath is copied
    // without that substitution.
    Filepath = playInfo.Filepath ?? String.Empty;
    MediaFilepath = playInfo.MediaFilepath;

    HasMediaFile = playInfo.HasMediaFile;

    // Any pause mode other than None counts as pausing, so only a yes or no is kept.
    IsPauseOnStart = playInfo.StartPauseMode != ZenriVel.PlayerLib.PauseMode.None;
    IsPauseOnEnd = playInfo.EndPauseMode != ZenriVel.PlayerLib.PauseMode.None;

    // Time delay items are recognised by their type, IPlayerTimeDelay, and not by a flag.
    IsTimeDelay = playInfo is IPlayerTimeDelay;

    HasError = playInfo.HasError;
    ErrorText = playInfo.ErrorText;

    IsInitialized = playInfo.IsInitialized;
    InitializePercentComplete = playInfo.InitializePercentComplete;
    }

  /// <summary>
  /// The toolkit turns each ObservableProperty field into a property such as Name or StartTime that
  /// raises change events, and Sync assigns through those properties.
  /// </summary>
  [ObservableProperty]
  private string name = String.Empty;

  [ObservableProperty]
  private bool hasMediaFile;

  [ObservableProperty]
  private PlaySource sequenceSource;

  [ObservableProperty]
  private DateTime? startTime;

  [ObservableProperty]
  private TimeSpan duration;

  [ObservableProperty]
  private TimeSpan playedDuration;

  [ObservableProperty]
  private TimeSpan remainingDuration;

  [ObservableProperty]
  private bool isPauseOnStart;

  [ObservableProperty]
  private bool isPauseOnEnd;

  [ObservableProperty]
  private bool isTimeDelay;

  [ObservableProperty]
  private bool hasError;
  [ObservableProperty]
  private string errorText;
	  
  private string filepath = String.Empty;
  private string mediaFilepath;
  private SequenceMeta meta;

  [ObservableProperty]
  private bool isInitialized;

  [ObservableProperty]
  private int initializePercentComplete;
  }

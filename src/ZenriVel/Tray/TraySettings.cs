using ZenriVel.DotNetShared;
using ZenriVel.PlayerLib.Timecode;

namespace ZenriVel.Tray;

/// <summary>
/// Represents the setting which need to be persisted between runs.
/// </summary>
public class TraySettings
{
  /// <summary>
  /// Ensures that DisplayNumber is not too large.
  /// </summary>
  public const int MaxDisplayNumber = 9;

  #region Events

  /// <summary>
  /// Event fired when the allow mobile is changed.
  /// </summary>
  public event EventHandler? AllowMobileAccessChanged;

  /// <summary>
  /// Event fired when osc setting changed.
  /// </summary>
  public event EventHandler? OscSettingChanged;

  /// <summary>
  /// Event fired when a REST API setting changed.
  /// </summary>
  public event EventHandler? RestApiSettingsChanged;

  #endregion Events

  #region Not Stored

  /// <summary>
  /// Most recent show on demand item.
  /// </summary>
  public string? LastShowOnDemand
  {
    get; set;
  }

  /// <summary>
  /// Return the last cue file directory
  /// </summary>
  public string? LastCueFileDirectory
  {
    get; set;
  }

  /// <summary>
  /// The cue show file loaded last, loaded again at start.
  /// </summary>
  public string? LastCueFile
  {
    get; set;
  }

  /// <summary>
  /// Name of the theme last used
  /// </summary>
  public string? ThemeName
  {
    get; set;
  }

  /// <summary>
  /// Id of the test console preview dialog.
  /// </summary>
  public string? TestConsolePreviewId
  {
    get; set;
  }

  /// <summary>
  /// Video playback settings.
  /// </summary>
  public VideoPlaybackOptions? VideoPlaybackOptions
  {
    get; set;
  }

  public string? LastPlayerMode { get; set; }

  /// <summary>
  /// Audio volume, clamped between 0 and 100.
  /// </summary>
  public int AudioVolume
  {
    // Out-of-range values are pinned rather than rejected: 150 is stored as 100, and -5 as 0.
    get => audioVolume; set => audioVolume = MathUtils.Clamp(value, 0, 100);
  }

  /// <summary>
  /// Dimmer setting for setup dialog.
  /// </summary>
  public int MasterDimmer
  {
    get => masterDimmer; set => masterDimmer = MathUtils.Clamp(value, 0, 100);
  }

  #endregion Not Stored

  #region Stored Settings

  /// <summary>
  /// Flag indicating whether access from mobile devices is enabled.
  /// </summary>
  public bool AllowMobileAccess
  {
    // The event fires only on a real change, after the field is updated, so handlers read the new
    // value. Assigning the current value does nothing.
    get => allowMobileAccess; set
    {
      if (allowMobileAccess != value)
      {
        allowMobileAccess = value;
        AllowMobileAccessChanged?.Invoke(this, EventArgs.Empty);
      }
    }
  }

  public DirectorKind DirectorKind { get => directorKind; set => directorKind = value; }

  public DirectorGen DirectorGen { get => directorGen; set => directorGen = value; }

  /// <summary>
  /// The setter stores the caller's list as given; the constructor starts it empty.
  /// </summary>
  public List<int> DirectorPorts { get => directorPorts; set => directorPorts = value; }

  /// <summary>
  /// A folder that stands in for the memory-card drive where no removable drive exists.
  /// </summary>
  public string? SDCardFolder { get; set; }

  #endregion Stored Settings

  #region Private

  /// <summary>
  /// 1 to 9.
  /// </summary>
  private int displayNumber;
  private int audioVolume;
  private int masterDimmer;
  private bool allowMobileAccess;
  private bool oscEnabled;
  private string? oscIpAddress;
  private int oscPort;
  private bool restApiEnabled;
  private int restApiPort;
  private DirectorKind directorKind;
  private DirectorGen directorGen;
  private List<int> directorPorts;

  #endregion Private

  /// <summary>
  /// Ctor.
  /// </summary>
  public TraySettings()
  {
    // These defaults sit inside the ranges the setters clamp to. OscPort has no range check.
    displayNumber = 1;
    audioVolume = 50;
    masterDimmer = 100;
    oscPort = 8000;
    restApiPort = 8080;
    directorGen = DirectorGen.G4;
    directorPorts = new();
  }

  /// <summary>
  /// Clamped to 1..MaxDisplayNumber, so 0 becomes 1 and 12 becomes 9.
  /// </summary>
  public int DisplayNumber { get => displayNumber; set => displayNumber = MathUtils.Clamp(value, 1, MaxDisplayNumber); }

  /// <summary>
  /// Get/sets whether the OSC receiver in enabled.
  /// </summary>
  public bool OscEnabled
  {
    get => oscEnabled;
    set
    {
      // The enabled flag, address and port all raise OscSettingChanged, so one handler covers all
      // three. Each raises it only when its value differs.
      if (oscEnabled != value)
      {
        oscEnabled = value;
        OscSettingChanged?.Invoke(this, EventArgs.Empty);
      }
    }
  }

  /// <summary>
  /// OSC IP address.
  /// </summary>
  public string? OscIpAddress
  {
    get => oscIpAddress;
    set
    {
      // Strings are compared by value, and going from null to null raises no event.
      if (oscIpAddress != value)
      {
        oscIpAddress = value;
        OscSettingChanged?.Invoke(this, EventArgs.Empty);
      }
    }
  }

  /// <summary>
  /// OSC IP port.
  /// </summary>
  public int OscPort
  {
    get => oscPort;
    set
    {
      if (oscPort != value)
      {
        oscPort = value;
        OscSettingChanged?.Invoke(this, EventArgs.Empty);
      }
    }
  }

  /// <summary>
  /// Get/sets whether the REST API server is enabled.
  /// </summary>
  public bool RestApiEnabled
  {
    get => restApiEnabled;
    set
    {
      if (restApiEnabled != value)
      {
        restApiEnabled = value;
        RestApiSettingsChanged?.Invoke(this, EventArgs.Empty);
      }
    }
  }

  /// <summary>
  /// REST API port.
  /// </summary>
  public int RestApiPort
  {
    get => restApiPort;
    set
    {
      if (restApiPort != value)
      {
        restApiPort = value;
        RestApiSettingsChanged?.Invoke(this, EventArgs.Empty);
      }
    }
  }

  #region Timecode sync

  public FrameRate SyncLeaderFrameRate { get; set; } = FrameRate.Fps30;
  public bool SyncLeaderArtNetEnabled { get; set; }
  public string? SyncLeaderArtNetIpAddress { get; set; }
  public bool SyncLeaderLtcEnabled { get; set; }
  public string? SyncLeaderLtcDevice { get; set; }
  public FrameRate SyncFollowerFrameRate { get; set; } = FrameRate.Fps30;
  public bool SyncFollowerArtNetEnabled { get; set; }
  public string? SyncFollowerArtNetIpAddress { get; set; }
  public bool SyncFollowerLtcEnabled { get; set; }
  public string? SyncFollowerLtcDevice { get; set; }
  public int SyncFollowTimeOut { get; set; } = 5;

  #endregion Timecode sync
}

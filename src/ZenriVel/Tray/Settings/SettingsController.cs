/*
 * Exposes the tray application's settings to the UI by reading and writing through the bootstrap
 * controller's tray settings, network preferences, activation and path services. Most properties
 * are plain pass-throughs and raise no change notifications; only the two message fields are
 * observable. Changing the video playback option immediately updates the media player's
 * full-screen flag, which the constructor also syncs from the stored value. Setter changes to tray
 * settings are written to storage only when Save is called.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ZenriVel.DotNetShared;
using ZenriVel.DotNetShared.Activation;
using Microsoft.Extensions.Logging;

namespace ZenriVel.Tray.Settings;

public sealed partial class SettingsController : ObservableObject, ISettingsController
{
    private readonly ILogger _Logger;
    private readonly IBootstrapController _BootstrapController;

    [ObservableProperty]
    private string _CommListenerPortMessage;
    [ObservableProperty]
    private string _OscErrorMessage;

    public SettingsController(IBootstrapController bootstrapController)
    {
        // LogFactory may be null, leaving _Logger null, which is why every log call uses the
        // null-conditional operator.
        _Logger = LogUtils.Instance.LogFactory?.CreateLogger<SettingsController>();
        _BootstrapController = bootstrapController;
        // Brings the player in line with the saved option at startup, the same rule the
        // VideoPlaybackOption setter applies on each change.
        _BootstrapController.MediaPlayer.IsWindowFullScreen =
            _BootstrapController.TraySettings.Settings.VideoPlaybackOptions == VideoPlaybackOptions.FullScreen;
    }

    public bool SupportsVideo => _BootstrapController.LORActivation.SupportsVideo;
    public bool SupportsFullScreenVideo => _BootstrapController.LORActivation.SupportsFullScreenVideo;
    public int CommListenerPort
    {
        get => _BootstrapController.NetworkPreferences.CommListenerPort;
        set => _BootstrapController.NetworkPreferences.CommListenerPort = value;
    }

    public int CommListenerPortDefault => NetworkPreferences.DefaultCommListenerPort;

    public bool OldMCP
    {
        // Reads the entry at index 0; if none exists the null-conditional yields null, and the
        // comparison with true makes the result false.
        get => _BootstrapController.NetworkPreferences.GetLorNetworkInfo(0)?.OldMCP == true;
        set => _BootstrapController.NetworkPreferences.UpdateOldMCP(value);
    }

    public bool OscEnabled
    {
        get => _BootstrapController.TraySettings.Settings.OscEnabled;
        set => _BootstrapController.TraySettings.Settings.OscEnabled = value;
    }
    public string OscIpAddress
    {
        get => _BootstrapController.TraySettings.Settings.OscIpAddress;
        set => _BootstrapController.TraySettings.Settings.OscIpAddress = value;
    }
    public int OscPort
    {
        get => _BootstrapController.TraySettings.Settings.OscPort;
        set => _BootstrapController.TraySettings.Settings.OscPort = value;
    }
    public int DisplayNumber
    {
        get => _BootstrapController.TraySettings.Settings.DisplayNumber;
        set => _BootstrapController.TraySettings.Settings.DisplayNumber = value;
    }

    public ILORActivation RALLEREXActivation => _BootstrapController.LORActivation;

    /// <summary>
    /// The folder properties return an empty string when the path service has no directory for the
    /// given id.
    /// </summary>
    public string SequenceFolder => _BootstrapController.LORPath.GetDirectory(PathIds.SequenceProfile) ?? string.Empty;
    public string MediaFolder => _BootstrapController.LORPath.GetDirectory(PathIds.Media) ?? string.Empty;
    public string CommonDataFolder => _BootstrapController.LORPath.GetDirectory(PathIds.CommonData) ?? string.Empty;

    public VideoPlaybackOptions VideoPlaybackOption
    {
        get => _BootstrapController.TraySettings.Settings.VideoPlaybackOptions;
        set
        {
            _BootstrapController.TraySettings.Settings.VideoPlaybackOptions = value;
            // Recomputed from the stored setting just written, so only the FullScreen option turns
            // full-screen on.
            _BootstrapController.MediaPlayer.IsWindowFullScreen =
                _BootstrapController.TraySettings.Settings.VideoPlaybackOptions == VideoPlaybackOptions.FullScreen;
        }
    }

    public string ThemeName
    {
        get => _BootstrapController.TraySettings.Settings.ThemeName;
        set => _BootstrapController.TraySettings.Settings.ThemeName = value;
    }

    public void Save()
    {
        try
        {
            _BootstrapController.TraySettings.Save();
            _Logger?.LogInformation("Saved settings");
        }
        catch (Exception ex)
        {
            // Errors are logged and swallowed, so callers get no sign that saving failed.
            _Logger?.LogError("Failed to save settings: {Exception}", ex);
        }
    }
}

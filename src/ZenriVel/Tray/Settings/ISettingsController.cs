using System.ComponentModel;
using ZenriVel.DotNetShared;
using ZenriVel.DotNetShared.Activation;

namespace ZenriVel.Tray.Settings {
	/// <summary>
	/// Settings contract for the tray program. Because it extends INotifyPropertyChanged,
	/// implementers expose a PropertyChanged event that bindings can observe. Only some members
	/// have setters. SupportsVideo and SupportsFullScreenVideo are described as depending on the
	/// current theme, so they may change when ThemeName does. CommListenerPortDefault is kept
	/// separate from CommListenerPort, so the configured port can be compared with or reset to the
	/// default.
	/// </summary>
	public interface ISettingsController : INotifyPropertyChanged {
		/// <summary>
		/// Flags that the current theme supports video information display
		/// </summary>
		bool SupportsVideo { get; }
		/// <summary>
		/// Flags that the current theme supports a full screen mode
		/// </summary>
		bool SupportsFullScreenVideo { get; }
		/// <summary>
		/// TCP port used for remote communication to the tray
		/// </summary>
		int CommListenerPort { get; set; }
		/// <summary>
		/// Flag value for whether to use the old RALLEREX MCP protocol for tray comms
		/// </summary>
		bool OldMCP { get; set; }
		/// <summary>
		/// Default value for the tray comm port
		/// </summary>
		int CommListenerPortDefault { get; }
		/// <summary>
		/// Playback option for how video is shown
		/// </summary>
		VideoPlaybackOptions VideoPlaybackOption { get; set; }
		/// <summary>
		/// Folder used for looking for sequences
		/// </summary>
		string SequenceFolder { get; }
		/// <summary>
		/// Folder used for looking for media (audio and video) files
		/// </summary>
		string MediaFolder { get; }
		/// <summary>
		/// Get a common data folder for logs and such
		/// </summary>
		string CommonDataFolder { get; }
		/// <summary>
		/// Name of theme used in Tray UI
		/// </summary>
		string ThemeName { get; set; }
		/// <summary>
		/// OSC Remote is supported
		/// </summary>
		bool OscEnabled { get; set; }
		/// <summary>
		/// IP address of your computer running the tray program
		/// </summary>
		string OscIpAddress { get; set; }
		/// <summary>
		/// Port setting for OSC remote access.
		/// </summary>
		int OscPort { get; set; }
		/// <summary>
		/// Error message used to display the OSC Network Access error
		/// </summary>
		string OscErrorMessage { get; set; }
		/// <summary>
		/// Error message displayed when a TCP port is blocked.
		/// </summary>
		string CommListenerPortMessage { get; set; }
		/// <summary>
		/// Window display number. Used for video playback.
		/// </summary>
		int DisplayNumber { get; set; }
		/// <summary>
		/// Gets an object containing common activation properties
		/// </summary>
		ILORActivation RALLEREXActivation { get; }
		/// <summary>
		/// Saves your changes
		/// </summary>
		void Save ();
	}
}

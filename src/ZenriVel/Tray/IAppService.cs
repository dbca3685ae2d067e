/*
 * Declares the application services that the tray code reaches through one interface. These are
 * launching companion tools, opening files, folders, help and links, exposing product and settings
 * objects, online registration and activation, importing and exporting network settings, listing
 * serial ports, auto-launch, shell commands and MP3 conversion. Most actions return a Task, and
 * the settings objects are read-only properties.
 */
using ZenriVel.DotNetShared;
using ZenriVel.DotNetShared.OS.Interfaces;
using ZenriVel.DotNetShared.Online.ActivationInet;

namespace ZenriVel.Tray;

public interface IAppService
  {
  Task StartSequencerAsync( SequencerCmdLineArgs cmdLineArgs );
  Task StartSuperstarAsync();
  Task StartHardwareUtilityAsync();
  Task StartPixCon16ConfigAsync();
  Task StartServoDogUtilityAsync();

  Task EditFileAsync( string filepath );
  Task OpenFileLocationAsync( string filepath );
  Task ShowHelpAsync();

  bool AutoLaunch { get; }
  string ProductName { get; }
  string Copyright { get; }

  ILORActivation LORActivation { get; }
  ILORPath LORPath { get; }
  ISystemInfo SystemInfo { get; }
  ISequencerSettings SequencerSettings { get; }
  IPostInstall PostInstall { get; }
  IHighResTimer HighResTimer { get; }
  ISettings LORSettings { get; }

  void OpenUri( string uri );

  Task ImportNetworkSettingsAsync();
  Task ExportNetworkSettingsAsync();

  Task ExploreFolderAsync( string folderPath );

  void ChangeLORFolder();

  /// <summary>
  /// The token lets the caller cancel the online registration while it is in progress.
  /// </summary>
  Task< RegistrationResult > RegisterOnline(
    string name,
    string key,
    Version productVersion,
    CancellationToken token );

  void ActivateLOR( string authToken, string userName, string licenseKey );

  /// <summary>
  /// Progress arrives as int values through the IProgress, and the token can stop the load.
  /// </summary>
  Task LoadMasterDataAsync( IProgress< int > progress, CancellationToken cancellationToken );

  void SaveNetworkPreferences();

  List< SerialPortInfo > GetSystemSerialPorts();
  List< SerialPortInfo > GetFTDISerialPorts();

  void SetAutoLaunch( bool value );

  string RunShellCommand( IShellCommandInfo commandInfo );

  /// <summary>
  /// When the caller leaves out desiredBitRate, it is 128000.
  /// </summary>
  void ConvertToMp3( string sourcePath, string destinationPath, int desiredBitRate = 128000 );
  }

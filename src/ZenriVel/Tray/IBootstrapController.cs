/*
 * Root contract of the tray application: a single object that exposes every feature controller
 * together with the shared services they rely on. These services include the media player,
 * sequence watcher and metadata provider, activation, paths, outputs, network preferences,
 * schedule and override repositories, the show scheduler, the sequence player, logs, web links,
 * previews and the tray settings store. Each member is a getter only, so consumers can read these
 * objects through this interface but cannot replace them.
 */
using ZenriVel.DotNetShared;
using ZenriVel.DotNetShared.Activation;
using ZenriVel.DotNetShared.Online;
using ZenriVel.DotNetShared.Shows;
using ZenriVel.Preview;
using ZenriVel.Tray.License;
using ZenriVel.Tray.SDCards;
using ZenriVel.Tray.Settings;
using ZenriVel.Tray.Shows;
using ZenriVel.Tray.TestConsole;
using System.Collections.Generic;

using PlayerLib = ZenriVel.PlayerLib;
using PlayerLibComm = ZenriVel.PlayerLib.Comm;
using ZenriVel.PlayerLib;
using ZenriVel.PlayerLib.Comm;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Debug;
using ZenriVel.FTDI;
using ZenriVel.Tray.Networks;
using ZenriVel.Tray.ControllerSetup;
using ByteSizeLib;
using ZenriVel.Tray.MobileComm;
using ZenriVel.Tray.ShowControl;
using ZenriVel.Tray.Sequences;

namespace ZenriVel.Tray
{
    public interface IBootstrapController
    {
        TestConsoleController TestConsoleController { get; }
        SequencesController SequencesController { get; }
        NetworksController NetworksController { get; }
        ShowsController ShowsController { get; }
        ShowPlayerController ShowPlayerController { get; }
        SettingsController SettingsController { get; }
        LicenseController LicenseController { get; }

        string VersionString { get; }
        ILorMediaPlayer MediaPlayer { get; }
        ISequencerSettings SequencerSettings { get; }
        ISequenceWatcher SequenceWatcher { get; }
        ISequenceMetaProvider SequenceMetaProvider { get; }
        ILORActivation LORActivation { get; }
        Outputs Outputs { get; }
        NetworkPreferences NetworkPreferences { get; }
        ILORPath LORPath { get; }
        IScheduleRepository ScheduleRepository { get; }
        IShowScheduler ShowScheduler { get; }
        IPlayer SequencePlayer { get; }
        PlayerLog PlayerLog { get; }
        CommLog CommunicationLog { get; }
        LOROnlineLinks WebLinks { get; }
        PreviewCollection Previews { get; }
        JsonSettingsManager<TraySettings> TraySettings { get; }
        IScheduleShowOverrideRepository OverrideSequencesRepository { get; }
        /// <summary>
        /// This returns a List rather than a read-only view, so any caller can add or remove
        /// entries in whatever list the implementation holds. INetworksController and
        /// ISDCardsController expose a property with the same name and type.
        /// </summary>
        List<LORSerialPortSpeedInfo> LORSerialPortSpeeds { get; }
        MobileCloudController MobileCloudController { get; }
        TimecodeController TimecodeController { get; }
    }
}

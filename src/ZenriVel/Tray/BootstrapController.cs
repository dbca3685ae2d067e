/*
 * Builds, wires and later tears down the tray program's long-lived objects. CreateAsync first
 * loads online data, master data, shell commands, network preferences and output threads. It then
 * runs the private constructor, which starts the comm port listener and creates the shared player
 * pieces and the UI controllers in a fixed order, reporting a rising percentage to the progress
 * sink. Each controller receives this object and reaches the others through its properties, many
 * of which return process-wide singletons. Activation and registry events restart the comm
 * listener, and an OSC listener maps four show player addresses to calls queued on the UI
 * dispatcher.
 */
using Microsoft.Extensions.Logging;
using Rug.Osc.Core;
using ZenriVel.Tray.ControllerSetup;
using ZenriVel.DotNetShared;
using ZenriVel.DotNetShared.Activation;
using ZenriVel.DotNetShared.Online;
using ZenriVel.DotNetShared.Shows;
using ZenriVel.UI.Threading;
using ZenriVel.PlayerLib;
using ZenriVel.PlayerLib.Comm;
using ZenriVel.Sequence;
using ZenriVel.Tray.License;
using ZenriVel.Tray.MobileComm;
using ZenriVel.Tray.Networks;
using ZenriVel.Tray.Sequences;
using ZenriVel.Tray.SDCards;
using ZenriVel.Tray.Settings;
using ZenriVel.Tray.ShowControl;
using ZenriVel.Tray.Shows;
using ZenriVel.Tray.TestConsole;
using ZenriVel.UI;
using ZenriVel.UI.Properties;
using ZenriVel.Preview;
using System.Net;
using System.Net.Sockets;

namespace ZenriVel.Tray;

/// <summary>
/// Manages all of the objects that make up the program
/// </summary>
public sealed class BootstrapController : IBootstrapController, IAsyncDisposable
{
    #region Private Fields

    /// <summary>
    /// Owned by this class and replaced on every start of the comm listener; StartCommListener
    /// disposes the previous source before making a new one, and DisposeAsync disposes the last
    /// one.
    /// </summary>
    private CancellationTokenSource? _commListenerCancel;
    private readonly string _versionString;
    /// <summary>
    /// Null when no comm listener is running; StopCommListener sets it back to null after the
    /// listener reports it is no longer active.
    /// </summary>
    private Listener? _portListener;

    /// <summary>
    /// Set only at the end of DisposeAsync, after every teardown step has run.
    /// </summary>
    private bool _isDisposed;
    private OscListener? _oscListener;
    private readonly ILogger _logger;
    /// <summary>
    /// A single instance shared by the sequence player, the timecode, REST API and OSC controllers,
    /// so events raised through it reach all of them.
    /// </summary>
    private readonly PlayerEvents _playerEvents;

    private readonly ZenriVel.DotNetShared.ILorMediaPlayer _mediaPlayer;
   
    private readonly ISequencerSettings _sequencerSettings;
    private readonly IScheduleShowOverrideRepository _overrideSequenceRepository;
    private readonly IScheduleRepository _scheduleRepository;
    private readonly IShowScheduler _showScheduler;
    private readonly IPlayer _sequencePlayer;
    private readonly ISequenceMetaProvider _sequenceMetaProvider;
    private readonly ISequenceWatcher _sequenceWatcher;
    private readonly TestConsoleController _testConsoleController;
    private readonly SequencesController _sequencesController;
    private readonly NetworksController _networksController;
    private readonly ShowsController _showsController;
    private readonly ShowPlayerController _showPlayerController;
    private readonly SettingsController _settingsController;
    private readonly LicenseController _licenseController;
    private readonly SDCardsController _sdcardController;
    private readonly ControllerSetupController _setupController;
    private readonly JsonSettingsManager<TraySettings> _traySettings;
    private readonly MobileCloudController _mobileCloudController;
    private readonly RestApiController _restApiController;
    private readonly TimecodeController _timecodeController;
    private readonly OscController _oscController;

    public string VersionString => _versionString;

    /// <summary>
    /// Built once during construction; LORSerialPortSpeeds hands out this same list instance rather
    /// than a copy.
    /// </summary>
    private readonly List<LORSerialPortSpeedInfo> _lorSerialPortSpeed;

    #endregion
    /// <summary>
    /// Private, so outside this class only CreateAsync builds an instance, after the data it
    /// depends on has been loaded. Fields are assigned in dependency order: a controller given this
    /// object sees null through any property whose field is still unassigned.
    /// </summary>
    private BootstrapController(ILogger logger, JsonSettingsManager<TraySettings> traySettings, ZenriVel.DotNetShared.ILorMediaPlayer mediaPlayer,
         string versionString, IProgress<BootstrapProgress> progress)
    {

        _logger = logger;
        _mediaPlayer = mediaPlayer;
        _versionString = versionString;
        _traySettings = traySettings;

        // Percentages continue from where DownloadDataAsync stopped at 50 and climb to 95 as each
        // part is created.
        progress.Report(new BootstrapProgress
        {
            Message = Resources.BootstrapProgress_StartCommListener,
            CompletedPercentage = 52
        });

        // Started before SettingsController is built so its result can go straight into that
        // controller's initializer; null means no message for the user.
        var listenerPortMessage = StartCommListener();
       
        progress.Report(new BootstrapProgress
        {
            Message = Resources.BootstrapProgress_SettingsController,
            CompletedPercentage = 58
        });


        this._settingsController = new SettingsController(this) {CommListenerPortMessage = listenerPortMessage};

        progress.Report(new BootstrapProgress
        {
            Message = Resources.BootstrapProgress_SequencerSettings,
            CompletedPercentage = 60
        });

        // The watcher must be assigned first because the SequenceMetaProvider below reads it
        // through the SequenceWatcher property, which returns this field.
        _sequenceWatcher = new SequenceWatcher(LogUtils.Instance.LogFactory?.CreateLogger<SequenceWatcher>());
        _sequencerSettings = new SequencerSettings(LogUtils.Instance.LogFactory?.CreateLogger<SequencerSettings>());


        _sequenceMetaProvider = new SequenceMetaProvider(LogUtils.Instance.LogFactory?.CreateLogger<SequenceMetaProvider>(), LORPath, SequenceWatcher);

        progress.Report(new BootstrapProgress
        {
            Message = Resources.BootstrapProgress_ScheduleSettings,
            CompletedPercentage = 62
        });


        // Assigned before the scheduler, which reads it back through the ScheduleRepository
        // property.
        _scheduleRepository = new LocalFileScheduleRepository(PlayerLog, LORPath);

        // Outputs.OutputLOR is the output this event hub is built on; the same instance is later
        // passed to the timecode, REST API and OSC controllers.
        _playerEvents = new PlayerEvents(Outputs.OutputLOR);
        _sequencePlayer = new Player(LORActivation, _playerEvents, MediaPlayer);

        // Depends on SequencePlayer and ScheduleRepository, both assigned just above, so this line
        // cannot move earlier.
        _showScheduler = new ShowScheduler(PlayerLog, LORActivation, SequencePlayer, ScheduleRepository);

        progress.Report(new BootstrapProgress
        {
            Message = Resources.BootstrapProgress_TestConsoleController,
            CompletedPercentage = 65
        });

        // From here on every controller is given this bootstrap object rather than individual
        // services.
        _testConsoleController = new TestConsoleController(LogUtils.Instance.LogFactory?.CreateLogger<TestConsoleController>(), this);

        _setupController =
            new ControllerSetupController(LogUtils.Instance.LogFactory?.CreateLogger<ControllerSetupController>(), this);

        progress.Report(new BootstrapProgress
        {
            Message = Resources.BootstrapProgress_NetworksController,
            CompletedPercentage = 70
        });

        _networksController =
            new NetworksController(LogUtils.Instance.LogFactory?.CreateLogger<NetworksController>(), this);

        progress.Report(new BootstrapProgress
        {
            Message = Resources.BootstrapProgress_SequencesController,
            CompletedPercentage = 75
        });


        _sequencesController = new SequencesController(LogUtils.Instance.LogFactory?.CreateLogger<SequencesController>(), this);

        progress.Report(new BootstrapProgress
        {
            Message = Resources.BootstrapProgress_ShowsController,
            CompletedPercentage = 80
        });

        _showsController = new ShowsController(LogUtils.Instance.LogFactory?.CreateLogger<ShowsController>(), this);


        progress.Report(new BootstrapProgress
        {
            Message = Resources.BootstrapProgress_ShowPlayerController,
            CompletedPercentage = 85
        });

        // The override repository and the timecode controller are assigned just ahead of the
        // ShowPlayerController, which receives this bootstrap object and restores the player mode.
        _overrideSequenceRepository =
            new ScheduledShowOverridesRepository(LogUtils.Instance.LogFactory?.CreateLogger<ScheduledShowOverridesRepository>());
        // Uses TraySettings.Settings, Outputs and the shared player events, all available by this
        // point.
        _timecodeController = new TimecodeController(TraySettings.Settings, PlayerLog, Outputs, _playerEvents);
        _showPlayerController = new ShowPlayerController(LogUtils.Instance.LogFactory?.CreateLogger<ShowPlayerController>(), this);

        progress.Report(new BootstrapProgress
        {
            Message = Resources.BootstrapProgress_LicenseController,
            CompletedPercentage = 90
        });

        _licenseController = new LicenseController(LogUtils.Instance.LogFactory?.CreateLogger<LicenseController>(), this);
        // This 95 percent report reuses the license message and is shown while the SD card
        // controller is created.
        progress.Report(new BootstrapProgress
        {
            Message = Resources.BootstrapProgress_LicenseController,
            CompletedPercentage = 95
        });
        _sdcardController = new SDCardsController(LogUtils.Instance.LogFactory?.CreateLogger<SDCardsController>(), this);

       

        // Built after the controllers because it only depends on the speed enum and resource
        // strings.
        _lorSerialPortSpeed = BuildLorSerialPortSpeedList();

        _mobileCloudController = new MobileCloudController(LogUtils.Instance.LogFactory?.CreateLogger<MobileCloudController>(), this);
        // Receives the shared player events in addition to this object.
        _restApiController = new RestApiController(LogUtils.Instance.LogFactory?.CreateLogger<RestApiController>(), this, _playerEvents);

        // OscController starts the listener when OSC is enabled and restarts it on every OSC
        // setting change.
        _oscController = new OscController(LogUtils.Instance.LogFactory?.CreateLogger<OscController>(), this, _playerEvents);

        // Starts the preview watcher; DisposeAsync calls DisposeWatcher on the same collection.
        Previews.CreateWatcher();
        // Event subscriptions come last so no handler can fire against a half-built controller.
        // DisposeAsync removes the same two handlers.
        NetworkPreferences.OnRegistryUpdated += NetworkPreferences_OnRegistryUpdated;
        LORActivation.ActivationUpdate += LORActivation_ActivationUpdate;
    }

    public ZenriVel.DotNetShared.ILorMediaPlayer MediaPlayer => _mediaPlayer;

    public ISequencerSettings SequencerSettings => _sequencerSettings;

    /// <summary>
    /// MasterData, LORActivation, Outputs, NetworkPreferences, LORPath and the other
    /// Instance-backed properties return process-wide singletons, not objects owned by this
    /// controller, although DisposeAsync disposes some of them.
    /// </summary>
    public MasterData MasterData => MasterData.Instance;

    public ILORActivation LORActivation => ZenriVel.DotNetShared.Activation.LORActivation.Instance;

    public Outputs Outputs => Outputs.Instance;
    public NetworkPreferences NetworkPreferences => NetworkPreferences.Instance;
    public ILORPath LORPath => ZenriVel.DotNetShared.LORPath.Instance;

    public IScheduleShowOverrideRepository OverrideSequencesRepository => _overrideSequenceRepository;
    public IScheduleRepository ScheduleRepository => _scheduleRepository;
    public IShowScheduler ShowScheduler => _showScheduler;
    public IPlayer SequencePlayer => _sequencePlayer;

    public ISequenceMetaProvider SequenceMetaProvider => _sequenceMetaProvider;

    public ISequenceWatcher SequenceWatcher => _sequenceWatcher;
    public PlayerLog PlayerLog => PlayerLog.Instance;
    public CommLog CommunicationLog => CommLog.Instance;
    public LOROnlineLinks WebLinks => ZenriVel.DotNetShared.Online.LOROnlineLinks.Instance;
    public PreviewCollection Previews => PreviewCollection.Instance;

    public ShellCommands ShellCommands => ShellCommands.Instance;
    public TestConsoleController TestConsoleController => _testConsoleController;
    public SequencesController SequencesController => _sequencesController;
    public NetworksController NetworksController => _networksController;
    public ShowsController ShowsController => _showsController;
    public ShowPlayerController ShowPlayerController => _showPlayerController;
    public SettingsController SettingsController => _settingsController;
    public LicenseController LicenseController => _licenseController;
    public SDCardsController SDCardsController => _sdcardController;
    public ControllerSetupController SetupController => _setupController;
    public JsonSettingsManager<TraySettings> TraySettings => _traySettings;
    public MobileCloudController MobileCloudController => _mobileCloudController;
    public TimecodeController TimecodeController => _timecodeController;

    /// <summary>
    /// Holds one entry per network speed except Invalid, in the order Enum.GetValues returns them.
    /// </summary>
    public List<LORSerialPortSpeedInfo> LORSerialPortSpeeds => _lorSerialPortSpeed;

    /// <summary>
    /// Asynchronously creates the <see cref="BootstrapController"/>.
    /// </summary>
    /// <returns>An instance of the <see cref="BootstrapController"/> class.</returns>
    public static async Task<BootstrapController> CreateAsync(CancellationToken cancellationToken,
        JsonSettingsManager<TraySettings> traySettings,
        ZenriVel.DotNetShared.ILorMediaPlayer mediaPlayer,
        string versionString,
        IProgress<BootstrapProgress> progress)
    {
        // LogFactory may be null, so this logger can be null; the class therefore calls it with ?.
        // throughout.
        var logger = LogUtils.Instance.LogFactory?.CreateLogger<BootstrapController>();
        // Data loading finishes before construction, so the constructor's later progress values
        // always follow the download and master data values.
        await DownloadDataAsync(cancellationToken, logger, progress).ConfigureAwait(false);

        return new BootstrapController(logger, traySettings, mediaPlayer, versionString, progress);
    }

    /// <summary>
    /// Builds the serial port speed choices for the UI. Each enum value other than Invalid gets its
    /// description from NetworkPreferences.ToSpeedDesc. 57600 gets the Slowest resource text
    /// appended after a space, and 2000000 gets the Fastest text.
    /// </summary>
    private static List<LORSerialPortSpeedInfo> BuildLorSerialPortSpeedList()
    {

        var lorSerialPortSpeed = new List<LORSerialPortSpeedInfo>();

        foreach (var speed in Enum.GetValues<LORNetworkSpeed>())
        {
            // Invalid is a sentinel value and never becomes a selectable speed.
            if (speed == LORNetworkSpeed.Invalid)
                continue;

            var description = NetworkPreferences.ToSpeedDesc(speed);

            if (speed == LORNetworkSpeed.Speed57600)
                description += " " + Resources.Slowest;
            else if (speed == LORNetworkSpeed.Speed2000000)
                description += " " + Resources.Fastest;

            lorSerialPortSpeed.Add(new LORSerialPortSpeedInfo(speed,description));
        }
        
        return lorSerialPortSpeed;
    }

    /// <summary>
    /// Runs two independent stages. A failed online download is logged and skipped, and master data
    /// loading still runs. Cancellation is checked between the stages, so a cancel requested by
    /// then throws out of CreateAsync before any controller exists.
    /// </summary>
    private static async Task DownloadDataAsync(CancellationToken cancellationToken, ILogger logger,
        IProgress<BootstrapProgress> progress)
    {

        try
        {
            progress.Report(new BootstrapProgress
            {
                Message = Resources.BootstrapProgress_DownloadData,
                CompletedPercentage = 5
            });

            // Both downloads run concurrently; if either fails, the catch below logs it and
            // startup continues without that data.
            await Task.WhenAll(LORConfig.DownloadDataAsync(),
                    ZenriVel.DotNetShared.Online.LOROnlineLinks.Instance.DownloadDataAsync())
                .ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            LogUtils.Instance.SendErrorToLOR(logger, ex, "This occurred when downloading online data.");
        }

        cancellationToken.ThrowIfCancellationRequested();

        try
        {
            // Maps master data progress into the 20 to 40 band with integer division: p = 0 gives
            // 20, p = 50 gives 30, p = 7 gives 21 and p = 100 gives 40, just below the 42 reported
            // next.
            var masterDataProgress = new Progress<int>(p => progress.Report(new BootstrapProgress
            {
                Message = Resources.BootstrapProgress_MasterDataLoad,
                CompletedPercentage = 20 + p / 5
            }));
            // A cancellation during this load surfaces as an exception that the catch below logs
            // like any other failure, and construction then goes ahead.
            await MasterData.Instance.LoadAsync(masterDataProgress, cancellationToken);

            progress.Report(new BootstrapProgress
            {
                Message = Resources.BootstrapProgress_ShellCommandsLoad,
                CompletedPercentage = 42
            });

            ShellCommands.Instance.Load();

            // Guarded so the registry is read only if nothing has read it yet, and the output
            // threads below are created only if Outputs is not already initialized.
            if (!NetworkPreferences.Instance.RegistryHasBeenRead)
            {
                progress.Report(new BootstrapProgress
                {
                    Message = Resources.BootstrapProgress_NetworksLoad,
                    CompletedPercentage = 45
                });

                NetworkPreferences.Instance.ReadRegistry();
            }

            if (!Outputs.Instance.IsInitialized)
            {
                progress.Report(new BootstrapProgress
                {
                    Message = Resources.BootstrapProgress_NetworkOutputsLoad,
                    CompletedPercentage = 50
                });

                Outputs.Instance.CreateOutputThreads();
            }
        }
        catch (Exception ex)
        {
            // Any failure in this block skips the remaining steps after it, and the app continues
            // starting with whatever was loaded.
            LogUtils.Instance.SendErrorToLOR(logger, ex, "Failed to get master data. This app may not work without it.");
        }
    }

    /// <summary>
    /// Returns a message for the settings UI only when the port could not be bound, which shows up
    /// as a SocketException. Any other exception is logged to the comm log and still returns null,
    /// as does a successful start.
    /// </summary>
    private string? StartCommListener()
    {
        string? message = null;

        try
        {
            // Disposes the token source from any earlier start before replacing it, so only one
            // source is held at a time.
            _commListenerCancel?.Dispose();
            _commListenerCancel = new CancellationTokenSource();

            _portListener = new Listener(_commListenerCancel, 10);
        }
        catch (SocketException ex)
        {
            // The user message names the configured comm port; the logged text adds firewall
            // advice that is not shown to the user.
            var userMessage = $"We were unable to start a listener on port {NetworkPreferences.CommListenerPort}. This means you will not be able to discover any LOR Debug-Enabled Controllers on your network. ";
            var logMessage = userMessage + $"Please allow in your firewall or put another program like LOR Connect into port listing (uncheck that option). ";
            CommunicationLog.Add(LoggingCategory.Comm,logMessage,ZenriVel.DotNetShared.Log.Level.Error, ex);
            message = userMessage;
        }
        catch (Exception ex)
        {
            CommunicationLog.Add(LoggingCategory.Exception, "FAILURE starting comm listener", ZenriVel.DotNetShared.Log.Level.Error, ex);
        }

        return message;
    }

    /// <summary>
    /// Returns at once when no listener exists. Otherwise it cancels the token, then blocks the
    /// calling thread, checking Active every 100 ms, and only returns once the listener reports it
    /// has stopped.
    /// </summary>
    private void StopCommListener()
    {
        if (_portListener == null)
            return;

        _commListenerCancel?.Cancel();

        while (_portListener.Active)
        {
            Thread.Sleep(100);
        }

        // Clearing the field makes a second call a no-op. The token source is not disposed here;
        // the next StartCommListener or DisposeAsync does that.
        _portListener = null;
        
        _logger?.LogInformation("CommListener was canceled successfully/");
   }

    /// <summary>
    /// Stop must finish before start, or the new listener would try to bind while the old one may
    /// still hold the port. The fresh result replaces the settings message, so a successful restart
    /// clears an earlier error.
    /// </summary>
    private void RestartCommListener(string restartMessage)
    {
        CommunicationLog.Add(LoggingCategory.Comm, $"Restarting listener because {restartMessage}", Log.Level.Debug);

        StopCommListener();

        _settingsController.CommListenerPortMessage = StartCommListener();
    }

    /// <summary>
    /// Subscribed at the end of the constructor and removed in DisposeAsync, like the registry
    /// handler below.
    /// </summary>
    private void LORActivation_ActivationUpdate(object? sender, EventArgs e)
    {
        RestartCommListener("Activation happened");
    }

    private void NetworkPreferences_OnRegistryUpdated(object? sender, EventArgs e)
    {
        RestartCommListener("Registry was updated");
    }

    #region OSC Server

    /// <summary>
    /// Rebuilds the OSC listener from the current tray settings. Any previous listener and error
    /// message are cleared first, so with OSC disabled this only leaves no listener running. With
    /// OSC enabled, an empty IP, an unparsable IP or a port in use each set an error message and
    /// return before any socket is opened.
    /// </summary>
    private void StartOscListener()
    {
        _settingsController.OscErrorMessage = null;

        StopOscListener();

        if (TraySettings.Settings.OscEnabled)
        {
            if (string.IsNullOrEmpty(TraySettings.Settings.OscIpAddress))
            {
                _settingsController.OscErrorMessage = "you need to enter an IP Address to listen on if OSC is enabled.";
                return;
            }

            if (!IPAddress.TryParse(TraySettings.Settings.OscIpAddress, out var ipAddr))
            {
                _settingsController.OscErrorMessage = "IP Address is not valid.";
                return;
            }

            if (NetworkUtils.IsPortInUse(TraySettings.Settings.OscPort))
            {
                _settingsController.OscErrorMessage = "That Port is already in use.";
                return;
            }

            // A failure after validation stops whatever part of the listener was built and is
            // logged, but leaves OscErrorMessage empty.
            try
            {
                _oscListener = new OscListener(ipAddr, TraySettings.Settings.OscPort);

                // Handlers are attached only after Connect succeeds; a Connect failure goes to the
                // catch with no handlers registered.
                _oscListener.Connect();

                // Each address maps to one handler below; any other address raises UnknownAddress,
                // which is only logged.
                _oscListener.Attach("/showplayer/stop", OscMessageStop);
                _oscListener.Attach("/showplayer/play/cue/index", OscMessagePlayCue);
                _oscListener.Attach("/showplayer/volume", OscMessageSetVolume);
                _oscListener.Attach("/showplayer/grandmaster_dimmer", OscMessageSetDimmer);

                _oscListener.UnknownAddress += OscListenerOnUnknownAddress;
            }
            catch (Exception ex)
            {
                StopOscListener();

                _logger?.LogError(ex, $"Unable to bind to {ipAddr} on port {TraySettings.Settings.OscPort}");
            }
        }
    }

    /// <summary>
    /// Close and Dispose failures are logged rather than thrown, and the finally block clears the
    /// field in every case so a later start always begins from no listener.
    /// </summary>
    private void StopOscListener()
    {
        if (_oscListener == null)
            return;

        try
        {
            _oscListener.Close();
            _oscListener.Dispose();

        }
        catch (Exception e)
        {
            _logger?.LogError(e, "Unable to stop OSC listener thread.");

        }
        finally
        {
            _oscListener = null;
        }
    }

    /// <summary>
    /// The message's arguments are ignored; any packet sent to the stop address requests a normal
    /// stop.
    /// </summary>
    private void OscMessageStop(OscMessage message)
    {
        // The stop is queued on the UI dispatcher at immediate priority instead of being called
        // from this handler directly; the other OSC handlers queue their work the same way.
        UIDispatcher.QueueAction(() => ShowPlayerController.Stop(StopOption.NormalStop), UIDispatcherPriority.Immediate);
    }

    /// <summary>
    /// Plays the cue at a zero-based index taken from the first argument. It does nothing when
    /// there is no argument, the packet has an error, or the player is not in Live mode.
    /// </summary>
    private void OscMessagePlayCue(OscMessage message)
    {
        if (message.Count <= 0 || message.Error != OscPacketError.None ||
            ShowPlayerController.Status.PlayerMode != PlayerMode.Live)
            return;

        try
        {
            // A first argument that cannot be converted to an int throws here and is logged as a
            // warning by the catch below.
            var index = Convert.ToInt32(message[0]);

            // Indexes outside the current cue list, such as -1 or a value equal to its count, are
            // ignored without a log entry.
            if (index < 0 || index >= ShowPlayerController.Status.CueList.Count)
                return;

            // The cue is looked up now, when the message arrives, and that cue object is what the
            // queued action plays.
            var cue = ShowPlayerController.Status.CueList[index];

            UIDispatcher.QueueAction(() => ShowPlayerController.PlayCue(cue),
                UIDispatcherPriority.Immediate);
        }
        catch (Exception e)
        {
            _logger?.LogWarning(e, "Failed to read OSC cue index.");
        }
    }

    /// <summary>
    /// Expects one float from 0.0 to 1.0 and scales it to a whole percentage for the show player.
    /// </summary>
    private void OscMessageSetVolume(OscMessage message)
    {
        if (message.Count <= 0 || message.Error != OscPacketError.None)
            return;

        try
        {
            var volume = Convert.ToSingle(message[0]); // 0.0 - 1.0

            // Scaling example: 0.75 becomes 75, while 1.2 becomes 120 and -0.1 becomes -10, both
            // of which the range check below rejects.
            var volume100 = Convert.ToInt32(volume * 100);

            if (volume100 < 0 || volume100 > 100)
                return;

            UIDispatcher.QueueAction(() => ShowPlayerController.SetVolume(volume100),
                UIDispatcherPriority.Immediate);
        }
        catch (Exception e)
        {
            _logger?.LogWarning(e, $"Failed to read OSC volume value.");            
        }
    }

    /// <summary>
    /// Called for any address not attached in StartOscListener; the message is logged with its
    /// address and otherwise dropped.
    /// </summary>
    private void OscListenerOnUnknownAddress(object? sender, UnknownAddressEventArgs e)
    {
        _logger?.LogWarning($"Invalid OSC message received: {e.Address}");
    }

    /// <summary>
    /// Same checks and scaling as the volume handler: a first argument of 0.4 sets dimming to 40,
    /// and results outside 0 to 100 are dropped.
    /// </summary>
    private void OscMessageSetDimmer(OscMessage message)
    {
        if (message.Count <= 0 || message.Error != OscPacketError.None)
            return;

        try
        {
            var dimmer = Convert.ToSingle(message[0]); // 0.0 - 1.0

            var dimmer100 = Convert.ToInt32(dimmer * 100);

            if (dimmer100 < 0 || dimmer100 > 100)
                return;

            UIDispatcher.QueueAction(() => ShowPlayerController.SetDimming(dimmer100),
                UIDispatcherPriority.Immediate);
        }
        catch (Exception e)
        {
            _logger?.LogWarning(e, $"Failed to read OSC dimmer value.");
        }
    }

    /// <summary>
    /// Restarts the OSC listener from scratch, since StartOscListener always stops the current one
    /// first.
    /// </summary>
    private void OnOscSettingChanged(object? sender, EventArgs e)
    {
        StartOscListener();
    }
    #endregion

    #region Dispose


    /// <summary>
    /// Tears down in a fixed order. Async cloud and REST controllers go first, then the event
    /// handlers are removed so no comm listener restart can start mid-teardown. OSC, timecode,
    /// player and network parts follow, then the comm listener, outputs and watchers. Pending
    /// network preferences are saved last.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        // A call after a completed disposal returns at once.
        if (_isDisposed)
            return;

        await MobileCloudController.DisposeAsync();
        await _restApiController.DisposeAsync();

        NetworkPreferences.OnRegistryUpdated -= NetworkPreferences_OnRegistryUpdated;
        LORActivation.ActivationUpdate -= LORActivation_ActivationUpdate;

        _oscController.Dispose();
        StopOscListener();
        _timecodeController.Dispose();

        ShowPlayerController.Dispose();
        // The scheduler and sequence player are typed as interfaces, so they are disposed only if
        // the concrete object implements IDisposable.
        if (ShowScheduler is IDisposable schedulerDispose)
            schedulerDispose.Dispose();
        NetworksController.Dispose();

        NetworkPreferences.Instance.Dispose();

        // Blocks until the comm listener reports it is inactive; its token source is disposed only
        // after that.
        StopCommListener();
        
        _commListenerCancel?.Dispose();

        if (SequencePlayer is IDisposable playerDispose) 
            playerDispose.Dispose();

        // Outputs and NetworkPreferences are shared singletons, so disposing them here affects
        // every other user of those instances in the process.
        Outputs.Instance.Dispose();

        SequenceWatcher.Dispose();

        Previews.DisposeWatcher();

        // The registry is written only when the preferences have unsaved changes.
        if(NetworkPreferences.IsDirty)
            NetworkPreferences.SaveToRegistry();

        _isDisposed = true;
    }
    #endregion

}

/*
 * Keeps a SignalR hub connection to a cloud service so that remote mobile clients can watch and
 * drive the tray's show player, test console and network status. ConnectToCloudAsync builds the
 * connection, registers one "ConnectResponse" handler and pairs using the license holder, the
 * license key and the display number. If pairing fails, a 2-second watcher timer retries until a
 * "ConnectResult" arrives, mobile access is turned off or the connection is disposed. Incoming
 * messages are routed by type: pairing messages move CloudStatus between Disconnected,
 * ConnectedAlone and Paired, and "Command" messages are parsed as JSON and answered through
 * "UpdateToCloud" with the caller's token. Status is pushed back only while Paired and only for a
 * token that asked to listen: network changes are sent at once, while player changes set a flag
 * that a 500 ms timer polls.
 */
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Text.Json;
using System.Timers;
using ZenriVel.DotNetShared.Online;
using ZenriVel.Tray.Networks;
using ZenriVel.Tray.ShowControl;
using ZenriVel.Tray.TestConsole;
using ZenriVel.UI.Threading;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Logging;

namespace ZenriVel.Tray.MobileComm;

[SuppressMessage("ReSharper", "AccessToModifiedClosure")]
public sealed class MobileCloudController : IAsyncDisposable
{
    /// <summary>
    /// Stays null when the config or its CloudUrl is missing, and then ConnectToCloudAsync gives up
    /// before building a connection.
    /// </summary>
    private readonly string? _cloudUrl;
    /// <summary>
    /// Set to null by DisposeConnectionAsync, so handlers copy it to a local before awaiting on it.
    /// </summary>
    private HubConnection? _connection;
    /// <summary>
    /// Registration returned by On for "ConnectResponse"; disposing it detaches the message handler
    /// from the hub connection.
    /// </summary>
    private IDisposable? _subscription;
    private readonly ILogger? _logger;
    public IBootstrapController BootstrapController { get; }
    /// <summary>
    /// Polls _playerStatusChanged every 500 ms; BindToStatusChanged turns it on and off together
    /// with the player subscriptions.
    /// </summary>
    private readonly System.Timers.Timer _timer;
    /// <summary>
    /// Retries pairing every 2 s after a failed pair or a dropped connection;
    /// UpdateConnectionAsync, DisposeConnectionAsync and the watcher itself turn it off.
    /// </summary>
    private readonly System.Timers.Timer _connectionWatcher;
    /// <summary>
    /// Set for the length of a pair attempt so that a watcher tick arriving meanwhile skips instead
    /// of starting a second attempt.
    /// </summary>
    private bool _pairing;
    /// <summary>
    /// Token of the cloud caller that asked for network updates; null stops network pushes.
    /// </summary>
    private string? _networkStatusToken;
    /// <summary>
    /// Token of the cloud caller that asked for player updates; null stops player pushes, even when
    /// the flag is set.
    /// </summary>
    private string? _playerStatusToken;
    /// <summary>
    /// Holds 0 or 1 as an int so it can be set from change handlers and cleared from the timer
    /// thread with Interlocked.
    /// </summary>
    private int _playerStatusChanged;
    /// <summary>
    /// Makes DisposeAsync run its teardown once; later calls return at once.
    /// </summary>
    private bool _disposing;
    private CloudStatus _cloudStatus;

    public MobileCloudController(ILogger logger, IBootstrapController bootstrapController)
    {
        _logger = logger;
        BootstrapController = bootstrapController;
        // LoadConfig may return null, and the null-conditional then leaves _cloudUrl null.
        var lorConfig = LORConfig.LoadConfig();
        _cloudUrl = lorConfig?.CloudUrl;
        // Both timers start disabled, and neither runs until pairing, binding or a closed
        // connection enables it.
        _timer = new System.Timers.Timer
        {
            Interval = 500D,
            Enabled = false,
            AutoReset = true
        };
        _timer.Elapsed += OnTimerOnElapsed;

        _connectionWatcher = new System.Timers.Timer()
        {
            Interval = 2000,
            Enabled = false,
            AutoReset = true
        };
        _connectionWatcher.Elapsed += ConnectionWatcherOnElapsed;
        // Subscribed for the object's lifetime; pushes are gated inside the handler by status and
        // token, and DisposeAsync removes the subscription.
        BootstrapController.NetworksController.NetworkStatusChanged += NetworksControllerOnNetworkStatusChanged;
    }

    public CloudStatus CloudStatus
    {
        get=>_cloudStatus;
        private set
        {
            // Fires CloudStatusChanged only on a real change, so ToggleCloudConnectionEnabledAsync
            // and ConnectToCloudAsync both setting Disconnected raise one event.
            if (_cloudStatus != value)
            {
                _logger?.LogInformation("Cloud Status Changed: " + value);
                _cloudStatus = value;
                CloudStatusChanged?.Invoke(this, value);
            }
        }
    }

    /// <summary>
    /// Does nothing in demo mode; otherwise flips AllowMobileAccess and then connects, or tears
    /// down and stops every push.
    /// </summary>
    public async Task ToggleCloudConnectionEnabledAsync()
    {
        if (BootstrapController.LORActivation.DemoMode)
            return;
        // The setting is flipped before the try, so a failure while connecting or disconnecting
        // keeps the new value and only logs the error.
        BootstrapController.TraySettings.Settings.AllowMobileAccess = !BootstrapController.TraySettings.Settings.AllowMobileAccess;
        try
        {
            if (BootstrapController.TraySettings.Settings.AllowMobileAccess)
            {
                CloudStatus = CloudStatus.Disconnected;
                await ConnectToCloudAsync();
            }
            else
            {
                CloudStatus = CloudStatus.Disabled;
                await DisposeConnectionAsync();
                // Clearing both tokens and unbinding stops pushes and disables the player timer,
                // ready for the next enable.
                _networkStatusToken = null;
                _playerStatusToken = null;
                BindToStatusChanged(false);
            }
        }
        catch (Exception e)
        {
            _logger?.LogError(e,"Error while trying to update mobile settings");
        }
    }

    public event EventHandler<CloudStatus>? CloudStatusChanged;

    public async Task ConnectToCloudAsync()
    {
        _logger?.LogInformation("attempting to start cloud connection...");
        // Status is reset even when the checks below abort, so a missing URL or license still
        // reads as Disconnected.
        CloudStatus = CloudStatus.Disconnected;
        if (BootstrapController.LORActivation.DemoMode || _cloudUrl == null || string.IsNullOrEmpty(BootstrapController.LORActivation.LicenseHolder) || string.IsNullOrEmpty(BootstrapController.LORActivation.LicenseKey))
        {
            _logger?.LogInformation("Either cloud URL is unknown, or no license file is present, or no license key is entered in licensing screen, So cloud connection is offline");
            return;
        }
        _connection = new HubConnectionBuilder().WithUrl(_cloudUrl).ConfigureLogging(logging =>
        {
            logging.AddDebug();
        }).Build();
        // OnConnectionClosed decides between starting the reconnect watcher and tearing the
        // connection down.
        _connection.Closed += OnConnectionClosed;
        // Every cloud message arrives through this one method as (type, token, message) and is
        // routed by type in HandleConnectResponse.
        _subscription = _connection.On<string, string, string>("ConnectResponse", OnConnectResponse);
        var paired = await PairToCloudAsync();
        if (!paired)
            _connectionWatcher.Enabled = true; //we tried, but failed to pair so start up a watcher to keep trying
    }

    /// <summary>
    /// Returns true once the optional start and the "Pair" call both complete without an exception,
    /// and false when there is no connection. CloudStatus is not changed here; it moves when the
    /// cloud later sends ConnectResult, PairRequest or Paired.
    /// </summary>
    private async Task<bool> PairToCloudAsync()
    {
        var result = false;
        var connection = _connection;
        if (connection != null)
        {
            try
            {
                // Set inside the try so that the finally clears it on success and on failure
                // alike.
                _pairing = true;
                // A connection left started by a failed Pair is reused on the next try.
                if (connection.State == HubConnectionState.Disconnected)
                    await connection.StartAsync();
                _logger?.LogInformation("Cloud Connection established, pairing...");
                await connection.InvokeAsync("Pair", BootstrapController.LORActivation.LicenseHolder, BootstrapController.LORActivation.LicenseKey, BootstrapController.TraySettings.Settings.DisplayNumber.ToString(), "");
                result = true;
            }
            catch (Exception e)
            {
                _logger?.LogWarning(e, "Pair to cloud failed, will try again later");
            }
            finally
            {
                _pairing = false;
            }
        }

        return result;
    }

    /// <summary>
    /// Runs on a timer thread as async void; PairToCloudAsync catches its own exceptions. The
    /// watcher turns itself off once mobile access is disabled or demo mode is on.
    /// </summary>
    private async void ConnectionWatcherOnElapsed(object? sender, ElapsedEventArgs e)
    {
        if (!BootstrapController.TraySettings.Settings.AllowMobileAccess || BootstrapController.LORActivation.DemoMode)
        {
            _connectionWatcher.Enabled = false;
        }
        else
        {
            if (_pairing)
                return;
            _logger?.LogInformation("Attempting to re-establish cloud connection...");
            await PairToCloudAsync();
        }
    }
    /// <summary>
    /// Reads and clears the flag in one atomic step, so a burst of changes between ticks becomes a
    /// single push. For example, ten PropertyChanged events within 500 ms leave the flag at 1, and
    /// the next tick sends one update. A flag cleared while the controller is not Paired or has no
    /// token is dropped.
    /// </summary>
    private async void OnTimerOnElapsed(object? sender, ElapsedEventArgs e)
    {
        var connection = _connection;
        if (connection != null)
        {
            // The token is copied before the awaits, so a concurrent reset cannot change where
            // this update goes.
            var token = _playerStatusToken;
            var newStatus = Interlocked.Exchange(ref _playerStatusChanged, 0) == 1;
            if (newStatus && CloudStatus == CloudStatus.Paired && token != null)
            {
                ResponseMessage? response = null;
                // The status objects are read on the UI dispatcher; the send itself happens after
                // the dispatcher call returns.
                await UIDispatcher.QueueActionAsync(() => response = MakePlayerStatusResponse(BootstrapController.ShowPlayerController.Status), UIDispatcherPriority.Normal);
                try
                {
                    if (response != null)
                        await connection.InvokeAsync("UpdateToCloud", token, JsonSerializer.Serialize(response));
                }
                catch (Exception ex)
                {
                    _logger?.LogWarning(ex, "Player status push to cloud failed");
                }
            }
        }
    }

    #region CloudRequested Command Handlers
    /// <summary>
    /// Handles "ConnectResult": an empty token means Disconnected, and any other token means
    /// ConnectedAlone. In both cases the cloud has answered, so the retry watcher stops.
    /// </summary>
    private async Task UpdateConnectionAsync(string token, string message)
    {
        _logger?.LogInformation("Incoming request from cloud: " + message);
        if (string.IsNullOrEmpty(token))
            await SetCloudStatusAsync(CloudStatus.Disconnected);
        else
            await SetCloudStatusAsync(CloudStatus.ConnectedAlone);
        _connectionWatcher.Enabled = false;
    }

    /// <summary>
    /// Expects JSON with Type, Command and an object-valued Request; a missing property throws and
    /// is logged below. Example:
    /// {"Type":"ShowPlayer","Command":"UpdatePlayerStatus","Request":{"ListenForChanges":true}}
    /// stores the token, binds to player changes and replies with a PlayerStatus snapshot.
    /// </summary>
    private async Task IncomingRequestAsync(string token, string message)
    {
        try
        {
            // requestObj points into this document, and the document stays alive until the method
            // ends, after every awaited handler has finished using it.
            using var doc = JsonDocument.Parse(message);
            var msg = doc.RootElement;
            var type = msg.GetProperty("Type").GetString();
            var requestCommand = msg.GetProperty("Command").GetString();
            var requestObj = msg.GetProperty("Request");

            if (type != null && requestCommand != null && requestObj.ValueKind == JsonValueKind.Object)
            {
                ResponseMessage? responseObject = null;
                // An unknown type or command leaves responseObject null, so no reply is sent.
                switch (type)
                {
                    case "ShowTestConsole":
                        if (requestCommand == "ShowTestConsole")
                            responseObject = MakeGetCommandListResponse();
                        break;
                    case "TestConsole":
                        // The test console controller runs the command on the UI dispatcher, and
                        // its return value becomes the reply.
                        await UIDispatcher.QueueActionAsync(() => responseObject = BootstrapController.TestConsoleController.RunCommand(requestCommand, requestObj), UIDispatcherPriority.Normal);
                        break;
                    case "ShowPlayer":
                        if (requestCommand == "UpdatePlayerStatus")
                        {
                            var sendUpdates = requestObj.GetProperty("ListenForChanges").GetBoolean();
                            // ListenForChanges false clears the token and unbinds, which stops the
                            // polling timer.
                            _playerStatusToken = sendUpdates ? token : null;
                            await UIDispatcher.QueueActionAsync(() =>
                            {
                                BindToStatusChanged(sendUpdates);
                                responseObject = MakePlayerStatusResponse(BootstrapController.ShowPlayerController.Status);
                            }, UIDispatcherPriority.Normal);
                        }
                        else
                            await UIDispatcher.QueueActionAsync(() => responseObject = BootstrapController.ShowPlayerController.RunCommand(requestCommand, requestObj), UIDispatcherPriority.Normal);
                        break;
                    case "Networks":
                        if (requestCommand == "UpdateNetworkStatus")
                        {
                            var updateNetworks = requestObj.GetProperty("ListenForChanges").GetBoolean();
                            // No binding is needed here because the network event is subscribed in
                            // the constructor; this token alone switches network pushes on or off.
                            _networkStatusToken = updateNetworks ? token : null;
                            await UIDispatcher.QueueActionAsync(() => responseObject = BuildNetworksResponse(BootstrapController.NetworksController.GetNetworks()), UIDispatcherPriority.Normal);
                        }
                        break;
                }
                var connection = _connection;
                if (connection != null && responseObject != null)
                    await connection.InvokeAsync("UpdateToCloud", token, JsonSerializer.Serialize(responseObject)).ConfigureAwait(false);
            }
        }
        catch (Exception e)
        {
            _logger?.LogError(e, "Error parsing request from cloud: {message}", message);
        }
    }
#endregion

#region Raises
    /// <summary>
    /// Marshals the status change onto the UI dispatcher, so CloudStatusChanged handlers run there
    /// on these paths.
    /// </summary>
    private async Task SetCloudStatusAsync(CloudStatus newStatus)
    {
        await UIDispatcher.QueueActionAsync(() => CloudStatus = newStatus, UIDispatcherPriority.Normal);
    }

    /// <summary>
    /// While mobile access is on and the connection has not been discarded, the state becomes
    /// Disconnected and the watcher reconnects. Otherwise the state becomes Disabled and the
    /// connection is disposed.
    /// </summary>
    private async Task OnConnectionClosed(Exception? error)
    {
        _logger?.LogInformation("Cloud connection terminated");
        if (BootstrapController.TraySettings.Settings.AllowMobileAccess && _connection != null)
        {
            CloudStatus = CloudStatus.Disconnected;
            // The watcher's PairToCloudAsync restarts this same HubConnection, because its state
            // is Disconnected once it has closed.
            _connectionWatcher.Enabled = true;  //let's spin on the de-orbit burn if we broke connection
        }
        else
        {
            CloudStatus = CloudStatus.Disabled;
            await DisposeConnectionAsync();
        }
    }
    #endregion

    /// <summary>
    /// One row per network in the NetworkStatus reply, built by BuildNetworksResponse.
    /// </summary>
    public record CloudNetStat(string Description, string Connection, CommunicationStatus StatusCode, string StatusText);
    
    #region Pairing
    /// <summary>
    /// Bridges the hub callback to the Task-based router; HandleConnectResponse catches its own
    /// exceptions, so none escapes this async void.
    /// </summary>
    private async void OnConnectResponse(string type, string token, string message)
    {
        await HandleConnectResponse(type, token, message);
    }

    private async Task HandleConnectResponse(string type, string token, string message)
    {
        try
        {
            switch (type)
            {
                case "ConnectResult":
                    await UpdateConnectionAsync(token, message);
                    break;
                case "Command":
                    await IncomingRequestAsync(token, message);
                    break;
                // A pair request is acknowledged to the requesting token with an empty payload
                // before the controller marks itself Paired.
                case "PairRequest":
                    await PairSuccessAsync(token);
                    break;
                case "Paired":
                    await SetPairedAsync();
                    break;
                case "Unpaired":
                    await RemovePairingAsync();
                    break;
                // Ping needs no action or reply.
                case "Ping":
                    break;
                default:
                    _logger?.LogWarning("Got unknown connect response from cloud: {type}", type);
                    break;
            }
        }
        catch (Exception e)
        {
            _logger?.LogError(e, "Error parsing response from cloud: {message}", type);
        }
    }

    /// <summary>
    /// If the acknowledgement throws, the status is not set to Paired and HandleConnectResponse
    /// logs the error.
    /// </summary>
    private async Task PairSuccessAsync(string token)
    {
        var connection = _connection;
        if (connection != null)
            await connection.InvokeAsync("UpdateToCloud", token, string.Empty);
        await SetCloudStatusAsync(CloudStatus.Paired);
    }

    private async Task SetPairedAsync()
    {
        await SetCloudStatusAsync(CloudStatus.Paired);
    }

    /// <summary>
    /// Drops every listener and returns to ConnectedAlone; the hub connection itself stays open.
    /// </summary>
    private async Task RemovePairingAsync()
    {
        _networkStatusToken = null;
        _playerStatusToken = null;
        BindToStatusChanged(false);
        await SetCloudStatusAsync(CloudStatus.ConnectedAlone);
    }

    /// <summary>
    /// _connection is cleared before the await, so concurrent handlers see null instead of a
    /// connection that is being disposed, and OnConnectionClosed takes its Disabled branch.
    /// </summary>
    private async Task DisposeConnectionAsync()
    {
        _subscription?.Dispose();
        _subscription = null;
        _connectionWatcher.Enabled = false;
        var connection = _connection;
        if (connection != null)
        {
            _connection = null;
            await connection.DisposeAsync().ConfigureAwait(false);
            _logger?.LogInformation("Cloud connection closed");
        }
    }

    /// <summary>
    /// Unhooks every event first, so no timer tick, network change or player change reaches a
    /// disposed connection.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        if (_disposing)
            return;
        _disposing = true;

        // Besides removing the player subscriptions, this disables _timer before the timer is
        // disposed.
        BindToStatusChanged(false);
        _timer.Elapsed -= OnTimerOnElapsed;
        _connectionWatcher.Elapsed -= ConnectionWatcherOnElapsed;
        BootstrapController.NetworksController.NetworkStatusChanged -= NetworksControllerOnNetworkStatusChanged;
        _subscription?.Dispose();
        _subscription = null;
        _timer.Dispose();
        _connectionWatcher.Dispose();
        if (_connection != null)
        {
            // Detaching Closed first keeps OnConnectionClosed from running its reconnect or
            // dispose logic during this teardown.
            _connection.Closed -= OnConnectionClosed;
            await _connection.DisposeAsync();
            _connection = null; //we do this last as there is an async method above that can cause an error in this instance otherwise
            await Task.Delay(100);
        }
    }
    #endregion

    #region Binding Status

    /// <summary>
    /// Sends the network list from the event straight to the listening token, without the timer,
    /// but only while Paired; a failed send is logged and not retried.
    /// </summary>
    private async void NetworksControllerOnNetworkStatusChanged(object? sender, NetworkStatusChangedEventArgs e)
    {
        var connection = _connection;
        if (connection != null)
        {
            if (CloudStatus == CloudStatus.Paired && _networkStatusToken != null)
            {
                var response = JsonSerializer.Serialize(BuildNetworksResponse(e.Networks));
                try
                {
                    await connection.InvokeAsync("UpdateToCloud", _networkStatusToken, response).ConfigureAwait(false); //let's not link the UI thread for this
                }
                catch (Exception ex)
                {
                    _logger?.LogWarning(ex, "Network status push to cloud failed");
                }
            }
        }
    }

    /// <summary>
    /// Attaches or detaches the same two handlers on the status object, on both show events and on
    /// the four collections, then enables the poll timer to match.
    /// </summary>
    private void BindToStatusChanged(bool isBound)
    {
        if (isBound)
        {
            BootstrapController.ShowPlayerController.Status.PropertyChanged += StatusOnPropertyChanged;
            BootstrapController.ShowPlayerController.Status.ScheduledShow.PropertyChanged += StatusOnPropertyChanged;
            BootstrapController.ShowPlayerController.Status.OnDemandShow.PropertyChanged += StatusOnPropertyChanged;
            ((INotifyCollectionChanged)BootstrapController.ShowPlayerController.Status.UpcomingShows).CollectionChanged += PlayerCollectionChanged;
            ((INotifyCollectionChanged)BootstrapController.ShowPlayerController.Status.PlayingQueue.Items).CollectionChanged += PlayerCollectionChanged;
            ((INotifyCollectionChanged)BootstrapController.ShowPlayerController.Status.UpcomingQueue.Items).CollectionChanged += PlayerCollectionChanged;
            BootstrapController.ShowPlayerController.Status.CueList.CollectionChanged += PlayerCollectionChanged;
        }
        else
        {
            BootstrapController.ShowPlayerController.Status.PropertyChanged -= StatusOnPropertyChanged;
            BootstrapController.ShowPlayerController.Status.ScheduledShow.PropertyChanged -= StatusOnPropertyChanged;
            BootstrapController.ShowPlayerController.Status.OnDemandShow.PropertyChanged -= StatusOnPropertyChanged;
            ((INotifyCollectionChanged)BootstrapController.ShowPlayerController.Status.UpcomingShows).CollectionChanged -= PlayerCollectionChanged;
            ((INotifyCollectionChanged)BootstrapController.ShowPlayerController.Status.PlayingQueue.Items).CollectionChanged -= PlayerCollectionChanged;
            ((INotifyCollectionChanged)BootstrapController.ShowPlayerController.Status.UpcomingQueue.Items).CollectionChanged -= PlayerCollectionChanged;
            BootstrapController.ShowPlayerController.Status.CueList.CollectionChanged -= PlayerCollectionChanged;
        }

        _timer.Enabled = isBound;
    }

    /// <summary>
    /// Any number of calls before the next tick collapse into a single pending push.
    /// </summary>
    private void PlayerChanged()
    {
        Interlocked.Exchange(ref _playerStatusChanged, 1);
    }

    private void PlayerCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        PlayerChanged();
    }

    private void StatusOnPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        PlayerChanged();
    }

    /// <summary>
    /// Sorts networks by SortCode before mapping them to rows. Select is deferred, so the networks
    /// are read when the response is enumerated during serialization.
    /// </summary>
    internal static ResponseMessage BuildNetworksResponse(List<NetworkBase> networks)
    {
        return new ResponseMessage("NetworkStatus", "Command")
        {
            Response =
            {
                Data =
                {
                    { "Networks", networks.OrderBy(n=>n.SortCode).Select(n=>new CloudNetStat(n.UINetworkDescription, n.ConnectionDesc, n.Status.CommunicationStatus, n.Status.CommunicationErrorText)) },
                }
            }
        };
    }


    /// <summary>
    /// Reply to "ShowTestConsole", carrying the app version and the license feature level and its
    /// name.
    /// </summary>
    private ResponseMessage MakeGetCommandListResponse() 
    {
       return new ResponseMessage("GetCommandList", "Command")
        {
            Response =
            { 
                Data =
                {
                    {"AppVersion", BootstrapController.VersionString },
                    {"FeatureLevel", BootstrapController.LORActivation.FeatureLevel },
                    {"FeatureLevelName", BootstrapController.LORActivation.FeatureLevelName },
                }
            }
        };
    }

    /// <summary>
    /// Both callers build this inside a UI dispatcher call; OverrideSequences is read from the
    /// repository at the same moment.
    /// </summary>
    private ResponseMessage MakePlayerStatusResponse(IShowPlayerStatus status)
    {
        return new ResponseMessage("PlayerStatus", "Command")
        {
            Response =
            {
                Data =
                {
                    { "PlayerMode", status.PlayerMode},
                    { "PlaybackState", status.PlaybackState },
                    { "OnDemandShowActive", status.OnDemandShowActive },
                    { "IsPaused", status.IsPaused },
                    { "IsStopped", status.IsStopped },
                    { "IsLooping", status.IsLooping },
                    { "IsMuted", status.IsMuted },
                    { "VolumeLevel", status.VolumeLevel },
                    { "DimmingLevel", status.DimmingLevel },
                    { "PendingStopOption", status.PendingStopOption },
                    { "UpcomingShows", status.UpcomingShows },
                    { "PlayingQueue", status.PlayingQueue },
                    { "UpcomingQueue", status.UpcomingQueue },
                    { "CueList", status.CueList },
                    { "ScheduledShow", status.ScheduledShow },
                    { "OnDemandShow", status.OnDemandShow },
                    { "OverrideSequences", BootstrapController.OverrideSequencesRepository.GetAll() },
                }
            }
        };
    }

    #endregion

}

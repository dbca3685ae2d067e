/*
 * Keeps an in-memory cache of the configured output networks, keyed by network Id, and keeps it in
 * step with the stored network preferences as networks are saved or removed, raising added,
 * updated and removed events for each change. LOR networks are loaded one per defined network
 * number, while DMX preferences, stored one universe per entry, are merged into serial, E131 and
 * Art-Net networks. A repeating two-second timer asks the outputs for a status check, and the
 * status-updated handler, queued onto the UI dispatcher, reads each cached network's running flag
 * from the preferences, sets its status text and recomputes the overall status. The communication
 * log is mirrored into an observable collection through the same dispatcher. It also lists the
 * serial ports, LOR network numbers, FTDI DMX adapters and protocols that editors can offer, and
 * builds default networks with proposed numbers.
 */
using System.Collections.ObjectModel;
using System.Management;
using System.Runtime.Versioning;
using Microsoft.Extensions.Logging;
using System.Timers;
using ZenriVel.DotNetShared;
using ZenriVel.FTDI;
using ZenriVel.PlayerLib.Comm;
using ZenriVel.UI.Properties;
using ZenriVel.UI.Threading;
using Timer = System.Timers.Timer;

namespace ZenriVel.Tray.Networks
{
    /// <summary>
    /// Dispose detaches the handlers from Outputs and the communication log and stops and disposes
    /// the polling timer.
    /// </summary>
    public sealed class NetworksController : INetworksController, IDisposable
    {
        /// <summary>
        /// Set by the first Dispose call and checked so that later calls do nothing.
        /// </summary>
        private bool disposedValue;
        /// <summary>
        /// Highest COM port number GetSerialPorts lists; every port from 1 up to this value is
        /// offered, whether or not it was discovered.
        /// </summary>
        public const int MaxCommPort = 16;

        /// <summary>
        /// Drives status polling. ReloadNetworks stops it for the rebuild and starts it again at
        /// the end.
        /// </summary>
        private readonly Timer _checkPendingStatusTimer;

        private readonly ILogger? _logger;
        private readonly IBootstrapController _bootstrapController;
        /// <summary>
        /// Networks by Id. GetNetworks, the status handler, the number proposals and the in-use
        /// checks for serial ports all read this cache, not the preferences, so it has to match
        /// what was last saved.
        /// </summary>
        private readonly Dictionary<Guid, NetworkBase> _cachedNetworks;
        /// <summary>
        /// Backing value for OverallStatus. It starts as Ready before any status check has run.
        /// </summary>
        private CommunicationStatus _overallStatus;
        /// <summary>
        /// Mirror of the communication log. After construction it is changed only by actions queued
        /// on the UI dispatcher.
        /// </summary>
        private readonly ObservableCollection<LogItem> _logProxy;

        public NetworksController(ILogger? logger, IBootstrapController bootstrapController)
        {
            _cachedNetworks = new Dictionary<Guid, NetworkBase>();
            _overallStatus = CommunicationStatus.Ready;
            _logProxy = new ObservableCollection<LogItem>();
            _logger = logger;
            _bootstrapController = bootstrapController;

            Outputs.NetworksStatusUpdated += OnNetworksStatusUpdated;

            // Load log
            foreach (var entry in CommunicationLog.Messages)
            {
                // Existing messages are copied directly here, before MessageAdded is subscribed
                // below, so only later messages arrive through the dispatcher.
                LogItems.Add(new LogItem(entry));
            }

            CommunicationLog.MessageAdded += CommunicationLogMessageAdded;
            CommunicationLog.MessagesCleared += CommunicationLogMessagesCleared;

            // Created disabled and must exist before ReloadNetworks runs below, because
            // ReloadNetworks stops it and is what first starts it. AutoReset makes it fire every
            // 2000 ms from then on.
            _checkPendingStatusTimer = new Timer(2000)
            {
                AutoReset = true,
                Enabled = false
            };
            _checkPendingStatusTimer.Elapsed += OnCheckPendingStatusTimerElapsed;

            ReloadNetworks();

        }

        private ILogger? LoggerProxy => _logger;

        private IBootstrapController BootstrapController => _bootstrapController;

        /// <summary>
        /// These proxies resolve through the bootstrap controller on every access instead of being
        /// captured once in the constructor.
        /// </summary>
        private NetworkPreferences NetworkPreferences => this.BootstrapController.NetworkPreferences;

        private DotNetShared.Activation.ILORActivation LOREdition => this.BootstrapController.LORActivation;

        private Outputs Outputs => this.BootstrapController.Outputs;

        private CommLog CommunicationLog => this.BootstrapController.CommunicationLog;

        public int NetworkCacheCount => _cachedNetworks.Count;

        /// <summary>
        /// OverallStatusChanged is raised only when the value actually differs, so a status check
        /// that assigns the same value again stays silent.
        /// </summary>
        public CommunicationStatus OverallStatus
        {
            get => _overallStatus;
            private set
            {
                if (_overallStatus != value)
                {
                    _overallStatus = value;
                    OverallStatusChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Fired when network(s) have been added that were previously not defined.
        /// </summary>
        public event EventHandler<NetworksEventArgs>? NetworksAdded;

        /// <summary>
        /// Fired when one or more network preferences have been updated.
        /// </summary>
        public event EventHandler<NetworksEventArgs>? NetworksUpdated;

        /// <summary>
        /// Fired when one or more networks had their preferences removed.
        /// </summary>
        public event EventHandler<NetworksEventArgs>? NetworksRemoved;

        /// <summary>
        /// Fired when the overall status of all networks change.
        /// </summary>
        public event EventHandler? OverallStatusChanged;

        /// <summary>
        /// Fired when one or more networks report a new status change.
        /// </summary>
        public event EventHandler<NetworkStatusChangedEventArgs>? NetworkStatusChanged;

        /// <summary>
        /// When this is false, LoadNetworks skips every DMX preference, so only LOR networks get
        /// cached.
        /// </summary>
        public bool AreDmxNetworksAllowed => LOREdition.SupportsNonLorNetworks;

        /// <summary>
        /// Inclusive upper bound: GetAvailableLORNetworks and LoadNetworks both loop up to and
        /// including this number.
        /// </summary>
        public int MaxLORNetwork => LOREdition.MaxLorNetwork;

        public int MaxLORUnitId => LOREdition.MaxLorUnit;

        public bool IsLOREnhancedAllowed => LOREdition.SupportsIntensityFiles;

        /// <summary>
        /// Falls back to an empty string when the web links have no URL for this page.
        /// </summary>
        public string LORNetworkSpeedsUrl =>
            this.BootstrapController.WebLinks.GetUrl(LorWebDownloadPage.LORNetworkSpeeds) ?? string.Empty;

        public ObservableCollection<LogItem> LogItems => _logProxy;

        public List<LORSerialPortSpeedInfo> LORSerialPortSpeeds => this.BootstrapController.LORSerialPortSpeeds;


        /// <summary>
        /// Clears the shared log only. The LogItems mirror is emptied later, when the log's
        /// MessagesCleared event queues CommunicationLogMessagesCleared.
        /// </summary>
        public void ClearLog()
        {
            CommunicationLog.Clear();
        }

        /// <summary>
        /// Rebuilds the cache from the preferences. It raises one NetworksRemoved for every
        /// previously cached network and then one NetworksAdded for everything loaded, even when
        /// both sets hold the same networks. Either event is skipped when its set is empty.
        /// </summary>
        public void ReloadNetworks()
        {
            _checkPendingStatusTimer.Stop();

            // Clear the cache
            if (_cachedNetworks.Count > 0)
            {
                var args = new NetworksEventArgs(_cachedNetworks.Values);
                _cachedNetworks.Clear();
                NetworksRemoved?.Invoke(this, args);
            }

            var updatedNetworks = LoadNetworks();
            if (updatedNetworks.Count > 0)
            {
                foreach (var network in updatedNetworks)
                {
                    // The indexer is used rather than Add, so a repeated Id from LoadNetworks
                    // overwrites the earlier entry instead of throwing.
                    _cachedNetworks[network.Id] = network;
                }

                NetworksAdded?.Invoke(this, new NetworksEventArgs(updatedNetworks));
            }

            _checkPendingStatusTimer.Start();
        }

        /// <summary>
        /// Gets the all log as a spreadsheet-friendly formatted string.
        /// </summary>
        /// <returns>The log.</returns>
        public string GetFormattedLogText()
        {
            return CommunicationLog.GetSpreadSheetString();
        }


        /// <summary>
        /// Returns one entry per number from 0 through MaxLORNetwork, which is MaxLORNetwork + 1
        /// entries; for example, a limit of 3 gives 0, 1, 2 and 3. In-use is read from the
        /// preferences, and isMyNetwork marks the number passed in by the caller.
        /// </summary>
        public List<LORNetworkInfo> GetAvailableLORNetworks(int? existingNetworkNumber = null)
        {
            var result = new List<LORNetworkInfo>();
            for (var lorNetworkNumber = 0; lorNetworkNumber <= MaxLORNetwork; lorNetworkNumber++)
            {
                var comment = NetworkPreferences.GetLorNetName(lorNetworkNumber);
                var isInUse = NetworkPreferences.GetLorNetworkInfo(lorNetworkNumber)?.IsDefined ?? false;
                var isMyNetwork = lorNetworkNumber == existingNetworkNumber;
                result.Add(new LORNetworkInfo(lorNetworkNumber, comment, isInUse, isMyNetwork));
            }

            return result;
        }


        public List<SerialPortInfo> GetSerialPorts(int? existingPortNumber = null)
        {
            // A port counts as in use when any cached serial network already holds that port
            // number.
            var usedSerialPorts = GetNetworks().OfType<SerialNetwork>();
            var fromRegistry = GetSerialPortsFromRegistry();
            var fromRegistryTwo = GetSerialPortsFromRegistryTwo();
            // The first query's results come first in this sequence. When both queries report a
            // port, FirstOrDefault picks the entry whose speed was derived from MaximumBaudRate.
            var discoveredPorts = fromRegistry.Concat(fromRegistryTwo);

            var result = new List<SerialPortInfo>();
            for (var portNumber = 1; portNumber <= MaxCommPort; portNumber++)
            {
                var isInUse = usedSerialPorts.Any(n => n.PortNumber == portNumber);
                var isMyNetwork = portNumber == existingPortNumber;

                var discoveredInfo = discoveredPorts.FirstOrDefault(p => p.PortNumber == portNumber);
                if (discoveredInfo != null)
                {
                    result.Add(new SerialPortInfo(discoveredInfo.PortNumber, discoveredInfo.Name, discoveredInfo.MaxSpeed,
                        true, isInUse, isMyNetwork));
                }
                else
                {
                    // Undiscovered ports are still offered with a default name such as LOR_USB7,
                    // the 1000000 speed and discovered set to false.
                    result.Add(new SerialPortInfo(portNumber, "LOR_USB" + portNumber, LORNetworkSpeed.Speed1000000, false, isInUse, isMyNetwork));
                }
            }

            return result;
        }

        public List<DmxAdapterInfo> GetSerialDmxAdapters()
        {
            var discoveredFtdiAdapters = GetSerialDmxFTDIPorts();
            // Saved adapters carry only an id, so that id serves as both the adapter id and its
            // display name.
            var savedFtdiAdapters = NetworkPreferences.DmxAdapters.Select(x => new DmxAdapterInfo(x, x));
            // OrderBy is stable, so for the same AdapterId a discovered adapter sorts ahead of the
            // saved one. Whether Distinct then collapses the two depends on how DmxAdapterInfo
            // defines equality.
            return discoveredFtdiAdapters.Concat(savedFtdiAdapters)
                .OrderBy(x => x.AdapterId)
                .Distinct()
                .ToList();
        }

        /// <summary>
        /// Only Raw and Enttec3 are offered. ConvertAdapterProtocol turns stored OpenDmx and Pro
        /// values into Enttec3 on load, so those two never need a choice here.
        /// </summary>
        public List<DmxAdapterProtocolInfo> GetSerialDmxProtocols()
        {
            return new List<DmxAdapterProtocolInfo>
            {
                new DmxAdapterProtocolInfo(DmxAdapterProtocol.Raw, Resources.RawDmxDesc),
                new DmxAdapterProtocolInfo(DmxAdapterProtocol.Enttec3, Resources.EnttecProDmxDesc)
            };
        }

        #region Network Factory Functions

        /// <summary>
        /// Proposes a one-universe network that starts just past the highest DMX universe already
        /// cached, with unicast addressing at the default IP address and the default Art-Net port,
        /// and zero-based universe adjustment turned on.
        /// </summary>
        public ArtNetNetwork CreateDefaultArtNetNetwork()
        {
            var universeProposal = GetProposedDmxNetworkNumber();
            var defaultArtNetNetwork = new ArtNetNetwork()
            {
                IPAddressType = IPAddressType.Unicast,
                IPAddress = IPNetwork.DefaultIPAddress,
                Port = IPNetwork.DefaultArtNetPort,
                StartDmxUniverse = universeProposal,
                EndDmxUniverse = universeProposal,
                UseZeroBasedUniverseAdjustment = true,
            };

            return defaultArtNetNetwork;
        }

        /// <summary>
        /// Only the start universe is set here, and everything else keeps DMXSerialNetwork's
        /// defaults. SaveNetwork always writes a serial DMX network as a single universe.
        /// </summary>
        public DMXSerialNetwork CreateDefaultDMXSerialNetwork()
        {
            var universeProposal = GetProposedDmxNetworkNumber();
            var defaultSerialDmxNetwork = new DMXSerialNetwork
            {
                StartDmxUniverse = universeProposal,
            };

            return defaultSerialDmxNetwork;
        }

        /// <summary>
        /// Same proposal as the Art-Net default, but with the E131 default port and no universe
        /// adjustment setting.
        /// </summary>
        public E131Network CreateDefaultE131Network()
        {
            var universeProposal = GetProposedDmxNetworkNumber();
            var defaultE131Network = new E131Network()
            {
                IPAddressType = IPAddressType.Unicast,
                IPAddress = IPNetwork.DefaultIPAddress,
                Port = IPNetwork.DefaultE131Port,
                StartDmxUniverse = universeProposal,
                EndDmxUniverse = universeProposal,
            };

            return defaultE131Network;
        }


        /// <summary>
        /// Takes the lowest LOR network number not yet in use and starts at the 57600 speed.
        /// </summary>
        public LORSerialNetwork CreateDefaultLORSerialNetwork()
        {
            var networkProposal = GetProposedLorNetworkNumber();
            var defaultSerialNetwork = new LORSerialNetwork()
            {
                NetworkNumber = networkProposal,
                Speed = LORNetworkSpeed.Speed57600
            };

            return defaultSerialNetwork;
        }


        #endregion

        /// <summary>
        /// Returns a new list, so callers can iterate it even if the cache changes afterwards.
        /// </summary>
        public List<NetworkBase> GetNetworks()
        {
            return _cachedNetworks.Values.ToList();
        }

        /// <summary>
        /// Only a network whose Id is cached is removed. For an unknown Id, RemoveNetworkPreference
        /// returns false, and nothing is cleared, saved, logged or raised. Preferences are cleared
        /// from the cached copy's numbers, then written to the registry, and NetworksRemoved
        /// carries the instance that was passed in.
        /// </summary>
        public void RemoveNetworks(NetworkBase network)
        {
            if (!RemoveNetworkPreference(network))
            {
                return;
            }

            if (!_cachedNetworks.Remove(network.Id))
            {
                return; // was not there...
            }

            NetworkPreferences.SaveToRegistry(); // write to reg

            LoggerProxy?.LogInformation("Network removed: {type}-{description}", network.GetType().Name, network.UINetworkDescription);

            NetworksRemoved?.Invoke(this, new NetworksEventArgs(new[] { network }));
        }

        /// <summary>
        /// Saves by clearing and then writing. The cached copy's preference range is cleared first,
        /// so moving an E131 network from universes 1–3 to 4–6 frees 1–3 before 4–6 is written. A
        /// network whose Id is not yet cached skips the clearing. Whether the Id was already cached
        /// decides between NetworksAdded and NetworksUpdated.
        /// </summary>
        public void SaveNetwork(NetworkBase network)
        {
            // A false result only means the Id is new; the save goes on either way.
            RemoveNetworkPreference(network);

            // Now add it back...

            switch (network)
            {
                case LORSerialNetwork lorSerialNetwork:
                    NetworkPreferences.UpdateLorNetworkInfo(lorSerialNetwork.NetworkNumber, GetLorPreference(lorSerialNetwork));
                    break;
                case DMXSerialNetwork dmxSerialNetwork:
                    // A serial DMX network is always written as one universe.
                    NetworkPreferences.UpdateDmxNetworkInfo(GetDmxPreferences(dmxSerialNetwork), 1);
                    break;
                case E131Network e131Network:
                    // E131 and Art-Net pass a preference built from their start universe together
                    // with their DmxUniverseCount.
                    NetworkPreferences.UpdateDmxNetworkInfo(GetDmxPreferences(e131Network), e131Network.DmxUniverseCount);
                    break;
                case ArtNetNetwork artNetnetwork:
                    NetworkPreferences.UpdateDmxNetworkInfo(GetDmxPreferences(artNetnetwork), artNetnetwork.DmxUniverseCount);
                    break;
                default:
                    // Any other NetworkBase subtype throws here. If its Id was cached, its old
                    // preference range has already been cleared by this point.
                    throw new InvalidOperationException("Unsupported network type");
            }

            NetworkPreferences.SaveToRegistry();

            // TryAdd fails only when the Id is already cached, so the else branch is the update
            // path, and it replaces the cached instance with the one passed in.
            if (_cachedNetworks.TryAdd(network.Id, network))
            {
                LoggerProxy?.LogInformation("Network added: {type}-{description}", network.GetType().Name, network.UINetworkDescription);

                NetworksAdded?.Invoke(this, new NetworksEventArgs(new[] { network }));
            }
            else
            {
                // Update in place
                _cachedNetworks[network.Id] = network;

                LoggerProxy?.LogInformation("Network updated: {type}-{description}", network.GetType().Name, network.UINetworkDescription);

                NetworksUpdated?.Invoke(this, new NetworksEventArgs(new[] { network }));
            }

        }

        #region Private Methods

        /// <summary>
        /// Clears the preferences of the cached network with the same Id, not those of the
        /// argument, so the old numbers are freed even after an editor has changed them. Both
        /// arguments of each Clear call form a first-and-last range; LOR and serial DMX networks
        /// clear a single number. Returns false, without touching the preferences, when the Id is
        /// not cached.
        /// </summary>
        private bool RemoveNetworkPreference(NetworkBase netToRemove)
        {
            if (!_cachedNetworks.TryGetValue(netToRemove.Id, out var existingNetwork))
            {
                return false; // not found to remove...
            }

            switch (existingNetwork)
            {
                case LORSerialNetwork lorSerialNetwork:
                    NetworkPreferences.ClearLorNetworkInfo(lorSerialNetwork.NetworkNumber, lorSerialNetwork.NetworkNumber);
                    break;
                case DMXSerialNetwork dmxSerialNetwork:
                    NetworkPreferences.ClearDmxNetworkInfo(dmxSerialNetwork.StartDmxUniverse, dmxSerialNetwork.StartDmxUniverse);
                    break;
                case E131Network e131Network:
                    NetworkPreferences.ClearDmxNetworkInfo(e131Network.StartDmxUniverse, e131Network.EndDmxUniverse);
                    break;
                case ArtNetNetwork artNetnetwork:
                    NetworkPreferences.ClearDmxNetworkInfo(artNetnetwork.StartDmxUniverse, artNetnetwork.EndDmxUniverse);
                    break;
                default:
                    throw new InvalidOperationException("Unsupported network type");
            }

            return true;
        }

        /// <summary>
        /// Output order: LOR networks in ascending number, then serial DMX, E131 and Art-Net
        /// networks.
        /// </summary>
        private List<NetworkBase> LoadNetworks()
        {
            var result = new List<NetworkBase>();

            // Bounded by both the highest defined network and the edition limit. For example,
            // preferences defined up to 10 with a limit of 4 load only networks 0 through 4.
            var maxLorNet = Math.Min(NetworkPreferences.MaxDefinedLorNetowrk, MaxLORNetwork);
            for (var lorNetNum = 0; lorNetNum <= maxLorNet; lorNetNum++)
            {
                var lorNetPref = NetworkPreferences.GetLorNetworkInfo(lorNetNum);

                // The property pattern is false for a null preference as well as for one that is
                // not defined, so both are skipped.
                if (lorNetPref is not { IsDefined: true })
                {
                    continue; // skip the not defined ones for this run...
                }

                result.Add(ConvertPreferenceToNetwork(lorNetPref, lorNetNum));
            }

            if (AreDmxNetworksAllowed)
            {
                // ToArray enumerates the defined DMX preferences once, and the three transport
                // filters below then run over that array.
                var dmxPreferences = NetworkPreferences.GetDefinedDmxNetworks().ToArray();

                var serialDmxUniverses = dmxPreferences.Where(x => x.Transport == DmxTransport.Serial);
                result.AddRange(ConvertPreferencesToSerialDmxNetworks(serialDmxUniverses));

                var e131Universes = dmxPreferences.Where(x => x.Transport == DmxTransport.E131);
                result.AddRange(ConvertPreferencesToE131Networks(e131Universes));

                var artNetUniverses = dmxPreferences.Where(x => x.Transport == DmxTransport.ArtNet);
                result.AddRange(ConvertPreferencesToArtNetNetworks(artNetUniverses));
            }

            return result;
        }

        /// <summary>
        /// The network number comes from the caller's loop index, because the preference itself
        /// does not carry it here.
        /// </summary>
        private static LORSerialNetwork ConvertPreferenceToNetwork(NetworkPrefLOR lorNetworkPref, int lorNetNum)
        {
            var newNet = new LORSerialNetwork
            {
                NetworkNumber = lorNetNum,
                Name = lorNetworkPref.Comment ?? string.Empty,
                PortNumber = lorNetworkPref.PortNumber,
                Speed = lorNetworkPref.SpeedCode,
                IsEnhanced = lorNetworkPref.Enhanced,
            };

            return newNet;
        }


        /// <summary>
        /// Each serial DMX preference becomes its own one-universe network, with no merging as for
        /// E131 and Art-Net. The iterator is lazy, so nothing is built until AddRange enumerates
        /// it.
        /// </summary>
        private static IEnumerable<DMXSerialNetwork> ConvertPreferencesToSerialDmxNetworks(IEnumerable<NetworkPrefDMX> serialDmxNetworks)
        {
            foreach (var networkPrefDmx in serialDmxNetworks)
            {
                var network = new DMXSerialNetwork()
                {
                    Adapter = networkPrefDmx.Adapter ?? string.Empty,
                    AdapterProtocol = ConvertAdapterProtocol(networkPrefDmx.AdapterProtocol),
                    StartDmxUniverse = networkPrefDmx.Universe,
                    Name = networkPrefDmx.Comment ?? string.Empty,
                };

                yield return network;
            }
        }

        /// <summary>
        /// Applied only when serial DMX preferences are loaded. Saving writes whatever protocol the
        /// network holds, so a converted network is stored back as Enttec3.
        /// </summary>
        private static DmxAdapterProtocol ConvertAdapterProtocol(DmxAdapterProtocol protocol)
        {
            return protocol switch
            {
                DmxAdapterProtocol.OpenDmx => DmxAdapterProtocol.Enttec3,  // OpenDmx -> Enttec3
                DmxAdapterProtocol.Pro => DmxAdapterProtocol.Enttec3,      // Pro -> Enttec3
                _ => protocol
            };
        }


        /// <summary>
        /// Sorts the universes and merges runs into networks. Consecutive universes that share
        /// port, address type and, for unicast, the exact IP address form one network. For example,
        /// unicast universes 1, 2 and 3 on the same address plus universe 5 produce networks 1–3
        /// and 5–5.
        /// </summary>
        private static IEnumerable<E131Network> ConvertPreferencesToE131Networks(IEnumerable<NetworkPrefDMX> e131Networks)
        {
            var orderedE131Networks = e131Networks.OrderBy(x => x.Universe);
            E131Network? network = null;
            foreach (var networkPrefDmx in orderedE131Networks)
            {
                // An entry with a blank IP address is dropped. If the next universe follows the
                // dropped one, it is no longer contiguous and starts a new network, so 1, blank 2,
                // 3 gives 1–1 and 3–3.
                if (string.IsNullOrWhiteSpace(networkPrefDmx.IPAddress))
                {
                    continue;
                }

                var ipType = networkPrefDmx.IPType;
                // Because && binds tighter than ||, the IP address is compared only for unicast.
                // Multicast universes on different addresses still merge if they are contiguous
                // and share port and type.
                var startNewNetwork = network == null ||
                                      networkPrefDmx.Universe != network.EndDmxUniverse + 1 ||
                                      networkPrefDmx.Port != network.Port ||
                                      network.IPAddressType != ipType ||
                                      ipType == IPAddressType.Unicast && !networkPrefDmx.IPAddress.Equals(network.IPAddress, StringComparison.Ordinal);

                if (startNewNetwork) // non-contiguous or something changed...
                {
                    if (network != null)
                    {
                        yield return network;
                    }

                    // Name, IP address, type and port come from the first universe of a run; later
                    // universes only extend EndDmxUniverse.
                    network = new E131Network()
                    {
                        Name = networkPrefDmx.Comment ?? string.Empty,
                        StartDmxUniverse = networkPrefDmx.Universe,
                        EndDmxUniverse = networkPrefDmx.Universe,
                        IPAddress = networkPrefDmx.IPAddress,
                        IPAddressType = networkPrefDmx.IPType,
                        Port = networkPrefDmx.Port
                    };
                }
                else // add to existing network
                {
                    network!.EndDmxUniverse = networkPrefDmx.Universe;
                }
            }

            // Emits the last run, which the loop never yields because no later entry starts a new
            // network after it.
            if (network != null)
            {
                yield return network;
            }
        }

        /// <summary>
        /// Merges the same way as the E131 version and also takes AdjustArtNetUniv from the first
        /// universe of the run. That flag is not compared, so a later universe with a different
        /// flag still merges.
        /// </summary>
        private static IEnumerable<ArtNetNetwork> ConvertPreferencesToArtNetNetworks(IEnumerable<NetworkPrefDMX> artNetNetworks)
        {
            var orderedArtNetNetworks = artNetNetworks.OrderBy(x => x.Universe);
            ArtNetNetwork? network = null;
            foreach (var networkPrefDmx in orderedArtNetNetworks)
            {
                if (string.IsNullOrWhiteSpace(networkPrefDmx.IPAddress))
                {
                    continue;
                }

                var ipType = networkPrefDmx.IPType;
                var startNewNetwork = network == null ||
                                      networkPrefDmx.Universe != network.EndDmxUniverse + 1 ||
                                      networkPrefDmx.Port != network.Port ||
                                      network.IPAddressType != ipType ||
                                      ipType == IPAddressType.Unicast && !networkPrefDmx.IPAddress.Equals(network.IPAddress, StringComparison.Ordinal);

                if (startNewNetwork) // non-contiguous or something changed...
                {
                    if (network != null)
                    {
                        yield return network;
                    }

                    network = new ArtNetNetwork()
                    {
                        Name = networkPrefDmx.Comment ?? string.Empty,
                        StartDmxUniverse = networkPrefDmx.Universe,
                        EndDmxUniverse = networkPrefDmx.Universe,
                        IPAddress = networkPrefDmx.IPAddress,
                        IPAddressType = networkPrefDmx.IPType,
                        Port = networkPrefDmx.Port,
                        UseZeroBasedUniverseAdjustment = networkPrefDmx.AdjustArtNetUniv
                    };
                }
                else // add to existing network
                {
                    network!.EndDmxUniverse = networkPrefDmx.Universe;
                }
            }

            if (network != null)
            {
                yield return network;
            }
        }

        /// <summary>
        /// Keeps the unit comment already stored for this network number and passes the network's
        /// Name as the final argument.
        /// </summary>
        private NetworkPrefLOR GetLorPreference(LORSerialNetwork lorNetwork)
        {
            var unitComment = NetworkPreferences.GetLorNetName(lorNetwork.NetworkNumber);
            return new NetworkPrefLOR(unitComment, lorNetwork.PortNumber, lorNetwork.Speed, lorNetwork.IsEnhanced, lorNetwork.Name);
        }

        /// <summary>
        /// A serial network has no IP settings, so multicast, an empty address, port 0 and no
        /// Art-Net adjustment are written. Only the start universe, adapter, protocol and name come
        /// from the network.
        /// </summary>
        private static NetworkPrefDMX GetDmxPreferences(DMXSerialNetwork network)
        {
            return new NetworkPrefDMX(network.StartDmxUniverse,
                DmxTransport.Serial,
                network.Adapter,
                network.AdapterProtocol,
                IPAddressType.Multicast, string.Empty, 0, false, network.Name);
        }

        /// <summary>
        /// IP transports have no serial adapter, so the adapter is written as empty and the
        /// protocol as Raw.
        /// </summary>
        private static NetworkPrefDMX GetDmxPreferences(E131Network network)
        {
            return new NetworkPrefDMX(network.StartDmxUniverse,
                DmxTransport.E131, string.Empty, DmxAdapterProtocol.Raw, network.IPAddressType,
                network.IPAddress, network.Port, false, network.Name);
        }

        private static NetworkPrefDMX GetDmxPreferences(ArtNetNetwork network)
        {
            return new NetworkPrefDMX(network.StartDmxUniverse,
                DmxTransport.ArtNet, string.Empty, DmxAdapterProtocol.Raw, network.IPAddressType,
                network.IPAddress, network.Port, network.UseZeroBasedUniverseAdjustment, network.Name);
        }

        /// <summary>
        /// Returns 1 when no DMX network is cached; otherwise it returns one past the highest end
        /// universe. For example, networks ending at 3 and 7 give 8, and gaps below the maximum are
        /// not reused.
        /// </summary>
        private int GetProposedDmxNetworkNumber()
        {
            var dmxNetworks = GetNetworks().OfType<IDmxNetwork>();
            if (!dmxNetworks.Any())
            {
                return 1;
            }
            return dmxNetworks.Max(n => n.EndDmxUniverse) + 1;
        }

        private int GetProposedLorNetworkNumber()
        {
            // Returns the lowest unused number from GetAvailableLORNetworks. If every number is in
            // use, Min has no element and throws InvalidOperationException.
            return GetAvailableLORNetworks().Where(x => !x.InUse).Min(x => x.Number);
        }

        /// <summary>
        /// Queries WMI's Win32_SerialPort class for ports whose caption starts with "USB Serial
        /// Port " and keeps each port's reported maximum baud rate. Any exception is logged.
        /// </summary>
        [SupportedOSPlatform("windows7.0")]
        private List<SerialPortInfo> GetSerialPortsFromRegistry()
        {
            var result = new List<SerialPortInfo>();

            try
            {
                using var manObj = new ManagementObjectSearcher(
                    "SELECT Caption, DeviceID, Name, DriverVersion, Description, MaximumBaudRate FROM Win32_SerialPort WHERE Caption LIKE 'USB Serial Port %';");
                
                foreach (var queryObj in manObj.Get().OfType<ManagementObject>())
                {
                    // Any failure here is caught below and yields an empty list.
                    var name = queryObj["Caption"] as string;
                    var maxBaudRate = Convert.ToInt32(queryObj["MaximumBaudRate"]);
                    // A rate from 1 to 115200 maps to Speed115200, and anything else, including 0
                    // from a null value through Convert.ToInt32, maps to Speed1000000. For
                    // example, 115200 gives Speed115200 and 921600 gives Speed1000000.
                    var maxSpeed = maxBaudRate > 0 && maxBaudRate <= 115200 ? LORNetworkSpeed.Speed115200 : LORNetworkSpeed.Speed1000000;

                    if (!string.IsNullOrWhiteSpace(name))
                    {
                        // The prefix is swapped for "COM" before parsing. "USB Serial Port (COM5)"
                        // becomes "COM(COM5)", which yields port 5 named "LOR_USB5 (COM)".
                        var portInfo = ExtractSerialPortNameAndNumber(name.Replace("USB Serial Port ", "COM"), maxSpeed);
                        if (portInfo != null)
                        {
                            result.Add(portInfo);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LoggerProxy?.LogError(e, $"{nameof(GetSerialPortsFromRegistry)} caught an exception performing a management object search");
            }

            return result;
        }

        /// <summary>
        /// A broader WMI query that matches any caption containing "USB Serial", parses it
        /// unchanged and always assigns the 1000000 speed. "USB Serial Port (COM5)" yields port 5
        /// named "LOR_USB5 (USB Serial Port)".
        /// </summary>
        [SupportedOSPlatform("windows7.0")]
        private List<SerialPortInfo> GetSerialPortsFromRegistryTwo()
        {
            var result = new List<SerialPortInfo>();

            try
            {
                using var manObj = new ManagementObjectSearcher("SELECT Caption FROM Win32_SerialPort WHERE Caption LIKE '%USB Serial%';");
                
                foreach (var queryObj in manObj.Get().OfType<ManagementObject>())
                {
                    var portInfo = ExtractSerialPortNameAndNumber(queryObj["Caption"] as string, LORNetworkSpeed.Speed1000000);
                    if (portInfo != null)
                    {
                        result.Add(portInfo);
                    }
                }
            }
            catch (Exception e)
            {
                LoggerProxy?.LogError(e, $"{nameof(GetSerialPortsFromRegistryTwo)} caught an exception performing a management object search");
            }

            return result;
        }

        /// <summary>
        /// Reads the FTDI device count, sizes the node array to that count and fills it. A non-OK
        /// count status logs a warning and returns an empty list. Any exception is logged, and
        /// whatever adapters were gathered by then are returned.
        /// </summary>
        [SupportedOSPlatform("windows7.0")]
        private List<DmxAdapterInfo> GetSerialDmxFTDIPorts()
        {
            var adapterInfos = new List<DmxAdapterInfo>();
            try
            {
                var ftdiLibrary = new FTDI.FTDI();
                uint devcount = 0;
                var status = ftdiLibrary.GetNumberOfDevices(ref devcount);
                if (status != FTDI.FTDI.FT_STATUS.FT_OK)
                {
                    LoggerProxy?.LogWarning($"{nameof(GetSerialDmxFTDIPorts)} failed to get number of devices status: {{status}}", status.ToString());
                    return new List<DmxAdapterInfo>();
                }

                var ftdiDeviceList = new FTDI.FTDI.FT_DEVICE_INFO_NODE[devcount];
                ftdiLibrary.GetDeviceList(ftdiDeviceList);

                foreach (var device in ftdiDeviceList)
                {
                    // Devices with a blank serial number cannot be addressed and are skipped. An
                    // empty description falls back to the serial number as the shown name.
                    var serialNumber = device.SerialNumber.Trim();
                    if (string.IsNullOrEmpty(serialNumber))
                    {
                        continue;
                    }

                    var adapterName = device.Description;
                    if (string.IsNullOrEmpty(adapterName))
                    {
                        adapterName = serialNumber;
                    }

                    adapterInfos.Add(new DmxAdapterInfo(serialNumber, adapterName));
                }
            }
            catch (Exception e)
            {
                LoggerProxy?.LogError(e, $"{nameof(GetSerialDmxFTDIPorts)} caught an exception getting the FTDI information");
            }

            return adapterInfos;
        }

        /// <summary>
        /// Reads the port from the text inside the last parentheses and uses everything before the
        /// opening parenthesis as the display name. Returns null for null or empty text, for
        /// missing parentheses, or when the part after the first three characters is not a number.
        /// </summary>
        private static SerialPortInfo? ExtractSerialPortNameAndNumber(string? text, LORNetworkSpeed speed = LORNetworkSpeed.Speed1000000)
        {
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }

            var portOpenIndex = text.LastIndexOf("(", StringComparison.OrdinalIgnoreCase);
            var portClosedIndex = text.LastIndexOf(')');
            var length = portClosedIndex - portOpenIndex - 1;
            // A length below 4 is rejected because at least three prefix characters and one digit
            // are needed, as in "COM5".
            if (portOpenIndex < 0 || portClosedIndex < 0 || length < 4)
            {
                return null;
            }

            var portDescription = text.Substring(portOpenIndex + 1, length);
            var comName = text.Substring(0, portOpenIndex);
            // The range [3..] drops the first three characters, so "COM12" gives 12, while "COMX"
            // fails to parse and returns null.
            if (!int.TryParse(portDescription[3..], out var portNumber))
            {
                return null; // Not a number
            }

            // Discovered is true, and in-use and mine are false here. GetSerialPorts rebuilds the
            // entry with the real flags.
            return new SerialPortInfo(portNumber, $"LOR_USB{portNumber} ({comName.Trim()})", speed, true, false, false);
        }

        #endregion // Private Methods

        private void CommunicationLogMessageAdded(object? sender, CommLog.Entry entry)
        {
            // The add is queued on the UI dispatcher rather than done inline, so LogItems changes
            // only there, in queued order.
            UIDispatcher.QueueAction(() =>
            {
                LogItems.Add(new LogItem(entry));
            }, UIDispatcherPriority.Normal);
        }

        private void CommunicationLogMessagesCleared(object? sender, EventArgs e)
        {
            // Clearing is queued the same way, so an add queued earlier still runs before this
            // clear.
            UIDispatcher.QueueAction(() =>
            {
                LogItems.Clear();
            }, UIDispatcherPriority.Normal);
        }

        /// <summary>
        /// Runs on the UI dispatcher. For each cached network it reads the running state from the
        /// preferences and updates the status of networks that were still Pending or whose running
        /// state changed. It then sets OverallStatus and raises NetworkStatusChanged with the full
        /// list and the updated subset. If no network was updated, neither the overall status nor
        /// the event changes.
        /// </summary>
        private void OnNetworksStatusUpdated(object? sender, EventArgs e)
        {
            UIDispatcher.QueueAction(() =>
            {
                var updatedNetworks = new List<NetworkBase>();
                var allRunning = true;

                foreach (var network in _cachedNetworks)
                {
                    // Read before the status is rewritten below, so a network still Pending from
                    // its creation is always reported on its first check.
                    var wasPending = network.Value.Status.CommunicationStatus == CommunicationStatus.Pending;

                    switch (network.Value)
                    {
                        case LORSerialNetwork lorSerialNetwork:
                            {
                                var status = NetworkPreferences.GetLorNetworkInfo(lorSerialNetwork.NetworkNumber);
                                if (status == null)
                                {
                                    // A network with no LOR preference is skipped and does not
                                    // count toward allRunning.
                                    continue;
                                }

                                var isRunning = status.IsRunning;
                                // allRunning is accumulated over every network that has a status,
                                // including those not reported below. For example, one stopped but
                                // unchanged network still makes the overall status Error.
                                allRunning &= isRunning;

                                // The changed flag is read and reset for every network that has a
                                // status, even one skipped below, so each flip is reported only
                                // once.
                                var isRunningChanged = status.GetAndResetIsRunningChanged();
                                if (!wasPending && !isRunningChanged)
                                {
                                    continue;
                                }

                                updatedNetworks.Add(lorSerialNetwork);
                                network.Value.Status.CommunicationStatus =
                                    isRunning ? CommunicationStatus.Ready : CommunicationStatus.Error;
                                network.Value.Status.CommunicationErrorText =
                                    isRunning ? Resources.NetworkStatusConnected : Resources.NetworkStatusVerifyConnector;
                                break;
                            }
                        case IDmxNetwork dmxNetwork:
                            {
                                // DMX status is looked up by the network's start universe, whether
                                // the network spans one universe or several.
                                var status = NetworkPreferences.GetDmxNetworkInfo(dmxNetwork.StartDmxUniverse);
                                if (status == null)
                                {
                                    continue;
                                }

                                var isRunning = status.IsRunning;
                                allRunning &= isRunning;

                                var isRunningChanged = status.GetAndResetIsRunningChanged();
                                if (!wasPending && !isRunningChanged)
                                {
                                    continue;
                                }

                                updatedNetworks.Add(network.Value);
                                network.Value.Status.CommunicationStatus =
                                    isRunning ? CommunicationStatus.Ready : CommunicationStatus.Error;
                                // IP-based networks tell the user to check the IP settings, and
                                // serial ones to check the connector.
                                if (network.Value is IPNetwork)
                                {
                                    network.Value.Status.CommunicationErrorText =
                                        isRunning ? Resources.NetworkStatusConnected : Resources.NetworkStatusVerifyIP;
                                }
                                else
                                {
                                    network.Value.Status.CommunicationErrorText =
                                        isRunning ? Resources.NetworkStatusConnected : Resources.NetworkStatusVerifyConnector;
                                }
                                break;
                            }
                        // A cached network that is neither LOR serial nor DMX is ignored and does
                        // not affect allRunning.
                        default:
                            break;
                    }
                }

                if (updatedNetworks.Any())
                {
                    OverallStatus = allRunning ? CommunicationStatus.Ready : CommunicationStatus.Error;
                    NetworkStatusChanged?.Invoke(this, new NetworkStatusChangedEventArgs(OverallStatus, GetNetworks(), updatedNetworks));
                }
            }, UIDispatcherPriority.Normal);
        }

        /// <summary>
        /// Runs on a timer thread every two seconds. This method updates no state itself; the
        /// resulting status changes reach this class through the NetworksStatusUpdated handler,
        /// which queues its work on the UI dispatcher.
        /// </summary>
        private async void OnCheckPendingStatusTimerElapsed(object? sender, ElapsedEventArgs e)
        {
            await Outputs.UpdateNetworkStatusAsync();
        }

        /// <inheritdoc />
        public void Dispose()
        {
            // A second Dispose does nothing.
            if (disposedValue)
            {
                return;
            }
            // The handlers are detached first, and then the timer is stopped, unhooked and
            // disposed, before the guard flag is set.
            Outputs.NetworksStatusUpdated -= OnNetworksStatusUpdated;
            CommunicationLog.MessageAdded -= CommunicationLogMessageAdded;
            CommunicationLog.MessagesCleared -= CommunicationLogMessagesCleared;
            _checkPendingStatusTimer.Stop();
            _checkPendingStatusTimer.Elapsed -= OnCheckPendingStatusTimerElapsed;
            _checkPendingStatusTimer.Dispose();
            disposedValue = true;
        }
    }
}

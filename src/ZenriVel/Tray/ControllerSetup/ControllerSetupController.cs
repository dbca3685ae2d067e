/*
 * Lists the machine's IP interfaces, tracks which one is selected, and pings every host on the
 * selected subnet. UpdateNetworkInterfaces rebuilds the collection and subscribes to each item's
 * Selected event, whose handler sets SelectedNetwork and raises SelectedNetworkChanged.
 * ScanNetworkAsync reads that selection, derives the first and last host addresses from address
 * and mask, enumerates them through IpRange, and pings them concurrently through PingIpAsync.
 * Responders, with any HTML page title found over HTTP, are appended to the caller's
 * NetworkScanResult, and setup problems are reported through its ErrorMessage.
 */
using ZenriVel.DotNetShared;
using ZenriVel.Tray;
using Microsoft.Extensions.Logging;
using System.Collections.ObjectModel;
using System.Net;
using System.Net.NetworkInformation;

namespace ZenriVel.Tray.ControllerSetup
{

    public class ControllerSetupController : IControllerSetupController
    {


        private readonly ILogger? _logger;
        private readonly IBootstrapController _bootstrapController;
        /// <summary>
        /// The same instance is exposed by NetworkInterfaces, so it is cleared and refilled rather
        /// than replaced.
        /// </summary>
        private readonly ObservableCollection<NetworkInterfaceInfo> _networkInterfaces;
        private NetworkInterfaceInfo? _selectedNetwork;
        private ControllerSetupMode _setupMode;


        /// <summary>
        /// Fills NetworkInterfaces straight away, so the list is populated and SelectedNetwork is
        /// null once construction ends.
        /// </summary>
        public ControllerSetupController(ILogger logger, IBootstrapController bootstrapController)
        {
            _logger = logger;
            _bootstrapController = bootstrapController;
            _networkInterfaces = new();
            UpdateNetworkInterfaces();
        }

        public event EventHandler<ControllerSetupMode>? ModeChanged;

        public event EventHandler<NetworkInterfaceInfo>? SelectedNetworkChanged;

        public ObservableCollection<NetworkInterfaceInfo> NetworkInterfaces => _networkInterfaces;

        public NetworkInterfaceInfo? SelectedNetwork
        {
            get => _selectedNetwork;
            // Only Iface_Selected and UpdateNetworkInterfaces set this; handlers fire only on an
            // actual change and can receive null when a selection is cleared.
            private set
            {
                if (_selectedNetwork != value)
                {
                    _selectedNetwork = value;
                    SelectedNetworkChanged?.Invoke(this, value!);
                }
            }
        }

        /// <summary>
        /// ModeChanged fires only when the value differs, so setting the same mode twice raises
        /// nothing.
        /// </summary>
        public ControllerSetupMode SetupMode
        {
            get => _setupMode;
            set
            {
                if (_setupMode != value)
                {
                    _setupMode = value;
                    ModeChanged?.Invoke(this, value);
                }
            }
        }

        /// <summary>
        /// timeOut is passed to each ping as its timeout in milliseconds; found hosts are appended
        /// to scanResult.Items, which is not cleared first.
        /// </summary>
        public async Task ScanNetworkAsync(int timeOut, NetworkScanResult scanResult)
        {
            // Copied to a local so a selection change during the awaits does not alter which
            // interface is used.
            NetworkInterfaceInfo? iface = _selectedNetwork;
            if (iface is null)
            {
                scanResult.ErrorMessage = "Cannot start network scan no interface selected.";
                return;
            }

            _logger?.LogInformation($"Scanning network for IP Address {iface.IPAddress} with mask {iface.Mask}");
            byte[] maskBytes = iface.Mask.GetAddressBytes();
            byte[] ipBytes = iface.IPAddress.GetAddressBytes();
            // Mismatched byte lengths stop the scan, since the per-byte masking below needs both
            // arrays aligned.
            if (maskBytes.Length != ipBytes.Length)
            {
                scanResult.ErrorMessage = "IPv6 Addresses are not currently supported. " + iface.Mask;
                return;
            }

            int length = ipBytes.Length;
            byte[] reversedMask = new byte[length];
            for (int index = 0; index < length; ++index)
                reversedMask[index] = (byte)~maskBytes[index];

            byte[] firstAddr = new byte[length];
            for (int index = 0; index < length; ++index)
                firstAddr[index] = (byte)(ipBytes[index] & maskBytes[index]);
            firstAddr[firstAddr.Length - 1] |= 1;

            byte[] lastAddr = new byte[length];
            for (int index = 0; index < length; ++index)
                lastAddr[index] = (byte)(ipBytes[index] | reversedMask[index]);
            lastAddr[lastAddr.Length - 1] &= 254;

            // Host count from the low three bytes of the inverted mask, minus one: a /24 gives 255
            // - 1 = 254, matching .1 to .254; a /22 gives 1022, while a /21 gives 2046 and is
            // refused below.
            int ippCount = (reversedMask[reversedMask.Length - 3] << 16 | reversedMask[reversedMask.Length - 2] << 8 | reversedMask[reversedMask.Length - 1]) - 1;
            _logger?.LogInformation($"Network Scan {ippCount} ips {string.Join('.', firstAddr)} to {string.Join('.', lastAddr)}");
            if (ippCount <= 0)
            {
                scanResult.ErrorMessage = "Network Scan No ips to scan";
            }
            else
            {
                if (ippCount > 1024)
                    scanResult.ErrorMessage = $"Cannot do scan more than 1024 ips requested {ippCount} scan operation aborted!";
                else
                {
                    // Every ping is started before any is awaited, so up to 1024 run at once.
                    List<Task<ScanResultItem>> scanTasks = new();
                    foreach (IPAddress ipAddress in IpRange(firstAddr, lastAddr))
                    {
                        // The machine's own address and its gateways are not pinged.
                        if (!ipAddress.Equals(iface.IPAddress) && !iface.Gateways.Any(gateway => gateway.Equals(ipAddress)))
                            scanTasks.Add(PingIpAsync(ipAddress, timeOut));
                    }
                    // PingIpAsync turns ping and download errors into a false result, and Result
                    // below reads tasks that have already completed.
                    await Task.WhenAll(scanTasks);
                    // Responders are added in address order, since the tasks were listed in
                    // IpRange order.
                    foreach (Task<ScanResultItem> task in scanTasks)
                    {
                        if (task.Result.ResponseReceived)
                            scanResult.Items.Add(task.Result);
                    }
                }
            }
        }

        public void UpdateNetworkInterfaces()
        {
            // Detaches the old items first so a discarded item can no longer change the selection.
            foreach (var iface in NetworkInterfaces)
            {
                iface.Selected -= Iface_Selected;
            }
            _networkInterfaces.Clear();
            foreach (NetworkUtils.InterfaceInfo interfaceInfo in NetworkUtils.GetAllIpAddressesOnLocalMachine())
            {
                var item = new NetworkInterfaceInfo(interfaceInfo.IPAddress, interfaceInfo.Mask, interfaceInfo.Gateways, interfaceInfo.InterfaceType, interfaceInfo.Description);
                _networkInterfaces.Add(item);
                item.Selected += Iface_Selected;
            }
            // The rebuilt list starts with no selection; handlers are told only if one existed.
            SelectedNetwork = null;
        }

        private void Iface_Selected(object? sender, EventArgs e)
        {
            // A sender that is not a NetworkInterfaceInfo clears the selection.
            SelectedNetwork = sender as NetworkInterfaceInfo;
        }

        private static async Task<ScanResultItem> PingIpAsync(IPAddress address, int timeout)
        {
            string hostName = string.Empty;
            bool responseReceived = false;
            PingReply pingReply;
            using (Ping pingSender = new())
            {
                try
                {
                    pingReply = await pingSender.SendPingAsync(address, timeout).ConfigureAwait(false);
                    responseReceived = pingReply.Status == IPStatus.Success;

                    if (responseReceived)
                    {
                        string url = "http://" + address?.ToString();
                        string webPage = await ZenriVel.DotNetShared.Online.OnlineClient.Instance.DownloadStringAsync(url);
                        // Finds the opening tag, its closing '>', then '</title', and HTML-decodes
                        // the text between: <title>A &amp; B</title> gives the name A & B.
                        int startIndex = webPage.IndexOf("<title", StringComparison.OrdinalIgnoreCase);
                        if (startIndex > 0)
                        {
                            int tagEndIndex = webPage.IndexOf(">", startIndex, StringComparison.OrdinalIgnoreCase);
                            if (tagEndIndex > 0)
                            {
                                int endIndex = webPage.IndexOf("</title", tagEndIndex, StringComparison.OrdinalIgnoreCase);
                                // If '</title' is missing, endIndex is -1, count is negative and
                                // hostName stays empty.
                                int count = endIndex - tagEndIndex - 1;
                                if (count > 0)
                                {
                                    string titleString = webPage.Substring(tagEndIndex + 1, count);
                                    hostName = WebUtility.HtmlDecode(titleString);
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // A host that answered the ping but whose page failed to load is also reported
                    // as not responding.
                    responseReceived = false;
                }
            }

            return new ScanResultItem(address, hostName, responseReceived);
        }

        /// <summary>
        /// Only the last two bytes are varied. The low byte starts at the first address in the
        /// first third-octet block, ends at the last address in the last one, and spans 0 to 255
        /// in between.
        /// </summary>
        private static IEnumerable<IPAddress> IpRange(byte[] firstAddress, byte[] lastAddress)
        {
            // Addresses shorter than four bytes or of unequal length produce an empty sequence.
            if (firstAddress.Length == lastAddress.Length && firstAddress.Length >= 4)
            {
                byte[] currentAddress = new byte[firstAddress.Length];
                firstAddress.CopyTo(currentAddress, 0);
                int firstHigh = firstAddress[firstAddress.Length - 2];
                int lastHigh = lastAddress[lastAddress.Length - 2];
                int firstLow = firstAddress[firstAddress.Length - 1];
                int lastLow = lastAddress[lastAddress.Length - 1];
                for (int high = firstHigh; high <= lastHigh; high++)
                {
                    currentAddress[currentAddress.Length - 2] = (byte)high;
                    for (int low = high == firstHigh ? firstLow : 0; low <= (high == lastHigh ? lastLow : 255); low++)
                    {
                        currentAddress[currentAddress.Length - 1] = (byte)low;
                        yield return new IPAddress(currentAddress);
                    }
                }
            }
        }

    }
}

using ZenriVel.DotNetShared;
using System.Collections.Concurrent;
using System.Net;

namespace ZenriVel.Tray.ControllerSetup
{
    /// <summary>
    /// Scan Result Item
    /// </summary>
    public class ScanResultItem : IComparable<ScanResultItem>
    {
        #region Fields

        // IP Address of the controller
        private readonly IPAddress ipaddress;

        // Name of the controller
        private readonly string title;

        // Ready for communication, activated etc
        private readonly bool responseReceived;

        #endregion Fields

        /// <summary>
        /// Creates a new scan result item
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <param name="title"></param>
        /// <param name="responseReceived"></param>
        public ScanResultItem(IPAddress ipAddress, string title, bool responseReceived)
        {
            // These values are set once here, and the class offers no way to change them later.
            this.ipaddress=ipAddress;
            this.title = title;
            this.responseReceived = responseReceived;
        }


        /// <summary>
        /// IP Address of the controller
        /// </summary>
        public IPAddress IPAddress => this.ipaddress;


        /// <summary>
        /// Name of the Controller
        /// </summary>
        public string Title => this.title;

        /// <summary>
        /// Did it respond?
        /// </summary>
        public bool ResponseReceived => this.responseReceived;

        #region IComparable<ScanResultItem> Members

        /// <summary>
        /// Compares the IpAddresses
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public int CompareTo(ScanResultItem? other)
        {
            // A null other counts as greater, so a real item always sorts ahead of null.
            if (other == null)
            {
                return -1;
            }

            return NetworkUtils.IPAddressCompare(this.IPAddress, other.IPAddress);
        }

        #endregion IComparable<ScanResultItem> Members
    }

    /// <summary>
    /// The network scan results
    /// </summary>
    public class NetworkScanResult
    {
        /// <summary>
        /// All resulting items
        /// </summary>
        public ConcurrentBag<ScanResultItem> Items { get => this.items; }
        #region Fields

        // Results from scanning the network
        private readonly ConcurrentBag<ScanResultItem> items;

        // Error messages if needed
        private string errorMessage;

        #endregion Fields

        /// <summary>
        /// Sorted Items
        /// </summary>
        public IEnumerable<ScanResultItem> SortedItems => this.Items.OrderBy(item => item.IPAddress, new NetworkUtils.IPAddressComparer());

        /// <summary>
        /// Error message
        /// </summary>
        public string ErrorMessage { get => this.errorMessage; set => this.errorMessage = value; }

        /// <summary>
        /// Creates a scan result
        /// </summary>
        public NetworkScanResult()
        {
            // A ConcurrentBag lets several threads add results at once without locking, but it
            // keeps no order. SortedItems sorts a snapshot afresh on each enumeration, so every
            // read pays for a full sort.
            items = new ConcurrentBag<ScanResultItem>();
            // This starts as an empty string rather than null. The setter accepts any value,
            // including null.
            errorMessage = string.Empty;
        }
    }
}

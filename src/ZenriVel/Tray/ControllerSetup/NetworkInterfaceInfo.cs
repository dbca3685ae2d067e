using System.ComponentModel;
using System.Net.NetworkInformation;
using System.Net;

namespace ZenriVel.Tray.ControllerSetup
{
    /// <summary>
    /// Network Interface Info for UI display
    /// </summary>
    public class NetworkInterfaceInfo
    {
        #region Fields

        // Is Selected / Checked Box bol value
        private bool isSelected;

        // The IP address of this interface
        private readonly IPAddress ipAddress;

        // The network mask of this interface
        private readonly IPAddress mask;

        // The list of gateways configured for this interface
        private readonly IPAddress[] gateways;

        // The type of the interface
        private readonly NetworkInterfaceType interfaceType;

        // The description of the interface
        private readonly string description;

        // Update for UI events if anything subscribes
        private EventHandler? selectedChanged;
        #endregion

        /// <summary>
        /// Create a network interface
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <param name="mask"></param>
        /// <param name="gateways"></param>
        /// <param name="interfaceType"></param>
        /// <param name="description"></param>
        public NetworkInterfaceInfo(

            IPAddress ipAddress,
            IPAddress mask,
            IPAddress[] gateways,
            NetworkInterfaceType interfaceType,
            string description)
        {
            // Arguments are stored as given, with no null checks. The gateways array is kept by
            // reference, so later changes to its elements show through Gateways.
            this.ipAddress = ipAddress;
            this.mask = mask;
            this.gateways = gateways;
            this.interfaceType = interfaceType;
            this.description = description;
        }

        /// <summary>
        /// Notifies event subscribers of state changes
        /// </summary>
        public event EventHandler Selected
        {
            add
            {
                // Lock-free subscribe builds a combined delegate from a snapshot and publishes it
                // only if no other thread changed the field meanwhile. Otherwise it retries with
                // the newer value, so concurrent adds are never lost.
                EventHandler? current = this.selectedChanged;
                EventHandler? previous;
                do
                {
                    previous = current;
                    EventHandler? combined = (EventHandler?)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref this.selectedChanged, combined, previous);
                }
                while (current != previous);
            }
            remove
            {
                // This uses the same compare-and-swap retry as add. Removing a handler that was
                // never added leaves the list as it is and exits after one pass.
                EventHandler? current = this.selectedChanged;
                EventHandler? previous;
                do
                {
                    previous = current;
                    EventHandler? reduced = (EventHandler?)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref this.selectedChanged, reduced, previous);
                }
                while (current != previous);
            }
        }

        /// <summary>
        /// Is selected?
        /// </summary>
        public bool IsSelected
        {
            get => this.isSelected;
            set
            {
                // Assigning the current value again raises nothing.
                if (this.isSelected != value)
                {
                    this.isSelected = value;
                    // Only a change to true notifies. Deselecting is silent, so subscribers hear
                    // of selections but not clears.
                    if (this.isSelected)
                    {
                        // The field is read once here, so a handler removed on another thread
                        // cannot cause a null call.
                        this.selectedChanged?.Invoke(this, EventArgs.Empty);
                    }
                }
            }
        }
        /// <summary>
        /// IP Address of Interface
        /// </summary>
        public IPAddress IPAddress => this.ipAddress;

        /// <summary>
        /// Mask
        /// </summary>
        public IPAddress Mask => this.mask;

        /// <summary>
        /// IP Addresess of Gateways on the interface
        /// </summary>
        public IPAddress[] Gateways => this.gateways;

        /// <summary>
        /// Type, Ethernet, Wifi, etc
        /// </summary>
        public NetworkInterfaceType InterfaceType => this.interfaceType;

        /// <summary>
        /// The description.
        /// </summary>
        public string Description => this.description;
    }
}

/*
 * Carries a snapshot of networks to event handlers, built once in the constructor and read through
 * the Networks property.
 */
using System;
using System.Collections.Generic;

namespace ZenriVel.Tray.Networks
{
    public sealed class NetworksEventArgs : EventArgs
    {
        private readonly List<NetworkBase> networks;

        public NetworksEventArgs(IEnumerable<NetworkBase> networks)
        {
            // Copying means later changes to the caller's sequence don't reach handlers; a null
            // sequence throws ArgumentNullException.
            this.networks = new List<NetworkBase>(networks);
        }

        public List<NetworkBase> Networks => this.networks;
    }
}

/*
 * Contract for managing lighting networks. The controller reports limits and permissions, keeps a
 * log, and lists serial ports, DMX adapters and protocols. It builds default LOR serial, DMX
 * serial, E1.31 and Art-Net networks, and saves, removes or reloads the configured set. Changes
 * are reported through the added, updated, removed and status-changed events, and OverallStatus
 * gives a single CommunicationStatus. IDmxNetwork describes a network that spans a range of DMX
 * universes.
 */
using ZenriVel.DotNetShared;
using ZenriVel.FTDI;
using ZenriVel.PlayerLib;
using ZenriVel.PlayerLib.Comm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ZenriVel.Tray.Networks
{
    public interface IDmxNetwork
    {
        int StartDmxUniverse { get; }
        int EndDmxUniverse { get; }
        int DmxUniverseCount { get; }
    }

    public interface INetworksController
    {
        event EventHandler<NetworksEventArgs> NetworksAdded;
        event EventHandler<NetworksEventArgs> NetworksUpdated;
        event EventHandler<NetworksEventArgs> NetworksRemoved;
        event EventHandler<NetworkStatusChangedEventArgs> NetworkStatusChanged;

        bool AreDmxNetworksAllowed { get; }
        int MaxLORNetwork { get; }
        int MaxLORUnitId { get; }
        bool IsLOREnhancedAllowed { get; }
        string LORNetworkSpeedsUrl { get; }
        int NetworkCacheCount { get; }
        CommunicationStatus OverallStatus { get; }
        ObservableCollection<LogItem> LogItems { get; }
        List<LORSerialPortSpeedInfo> LORSerialPortSpeeds { get; }

        void ClearLog();
        string GetFormattedLogText();
        /// <summary>
        /// Both lookups take an optional number that defaults to null, so a call without it is the
        /// same as passing null.
        /// </summary>
        List<LORNetworkInfo> GetAvailableLORNetworks(int? existingNetworkNumber = null);
        List<SerialPortInfo> GetSerialPorts(int? existingPortNumber = null);
        List<DmxAdapterInfo> GetSerialDmxAdapters();
        List<DmxAdapterProtocolInfo> GetSerialDmxProtocols();
        LORSerialNetwork CreateDefaultLORSerialNetwork();
        DMXSerialNetwork CreateDefaultDMXSerialNetwork();
        E131Network CreateDefaultE131Network();
        ArtNetNetwork CreateDefaultArtNetNetwork();
        List<NetworkBase> GetNetworks();
        void SaveNetwork(NetworkBase network);
        void RemoveNetworks(NetworkBase network);
        void ReloadNetworks();
    }
}

/*
 * Contract for the controller setup screen, which is either in menu mode or network-scan mode. It
 * exposes local network interfaces, the current mode and selected network with change events for
 * both, and an asynchronous scan that takes a timeout and a result object.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using ZenriVel.Tray.Networks;

namespace ZenriVel.Tray.ControllerSetup
{
    public enum ControllerSetupMode
    {
        Menu,
        NetworkScan
    }

    public interface IControllerSetupController
    {
        ObservableCollection<NetworkInterfaceInfo> NetworkInterfaces { get; }
        ControllerSetupMode SetupMode { get; set; }
        NetworkInterfaceInfo SelectedNetwork { get; }
        void UpdateNetworkInterfaces();
        event EventHandler<ControllerSetupMode> ModeChanged;
        event EventHandler<NetworkInterfaceInfo> SelectedNetworkChanged;
        Task ScanNetworkAsync(int timeOut, NetworkScanResult scanResult);
    }
}

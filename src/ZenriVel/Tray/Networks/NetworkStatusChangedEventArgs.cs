/*
 * Carries a network status change: the overall status, the full network list and the list of
 * networks that changed. The lists are the references passed in, not copies.
 */
namespace ZenriVel.Tray.Networks;

public sealed class NetworkStatusChangedEventArgs : EventArgs
{
    private readonly CommunicationStatus _overallStatus;
    private readonly List<NetworkBase> _allNetworks;
    private readonly List<NetworkBase> _changedNetworks;

    public NetworkStatusChangedEventArgs(CommunicationStatus overallStatus, List<NetworkBase> allNetworks, List<NetworkBase> changedNetworks)
    {
        _overallStatus = overallStatus;
        _allNetworks = allNetworks;
        _changedNetworks = changedNetworks;
    }

    public CommunicationStatus OverallStatus => _overallStatus;

    public List<NetworkBase> Networks => _allNetworks;

    public List<NetworkBase> ChangedNetworks => _changedNetworks;
}

/*
 * Holds a communication status and its message text as observable properties, both starting at the
 * pending state; the setters raise change notifications only when the new value differs.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace ZenriVel.Tray.Networks;

public sealed class NetworkStatus : ObservableObject
{
    private CommunicationStatus _communicationStatus;

    private string _communicationErrorText;

    public NetworkStatus()
    {
        // Set first so the field is non-null before the property setter compares against it.
        _communicationErrorText = string.Empty;

        CommunicationStatus = CommunicationStatus.Pending;
        CommunicationErrorText = UI.Properties.Resources.CommunicationStatus_Pending;
    }

    public CommunicationStatus CommunicationStatus
    {
        get => _communicationStatus;
        set => base.SetProperty(ref _communicationStatus, value);
    }

    public string CommunicationErrorText
    {
        get => _communicationErrorText;
        internal set => base.SetProperty(ref _communicationErrorText, value);
    }
}

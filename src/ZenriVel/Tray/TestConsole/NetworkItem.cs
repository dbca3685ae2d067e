using ZenriVel.DotNetShared;
using ZenriVel.DotNetShared.Activation;

namespace ZenriVel.Tray.TestConsole;

/// <summary>
/// Item for network list.
/// </summary>
public class NetworkItem
{
  private readonly string description;
  private readonly LORDeviceType deviceType;
  private readonly int networkNumber;

  /// <summary>
  /// Ctor.
  /// </summary>
  /// <param name="description">Item display string</param>
  /// <param name="deviceType">Type of network</param>
  /// <param name="networkNumber">The network number</param>
  public NetworkItem(string description, LORDeviceType deviceType, int networkNumber)
  {
    this.description = description;
    this.deviceType = deviceType;
    this.networkNumber = networkNumber;
  }

  #region Properties

  /// <summary>
  /// Description string.
  /// </summary>
  public string Description => description;

  /// <summary>
  /// The device type.
  /// </summary>
  public LORDeviceType DeviceType => deviceType;

  /// <summary>
  /// Network number.
  /// </summary>
  public int NetworkNumber => networkNumber;

  #endregion Properties

  /// <summary>
  /// Return a list of all of the defined networks.
  /// </summary>
  /// <returns>List of all of the networks.</returns>
  public static IEnumerable<NetworkItem> GetNetworks()
  {
    // This runs lazily: preferences are read when the result is enumerated, and again on each
    // enumeration. LOR networks come first, in slot order.
    for (int i = 0; i < NetworkPreferences.Instance.TotalLorNetworks; i++)
    {
      NetworkPrefLOR definedNetwork = NetworkPreferences.Instance.GetLorNetworkInfo(i);
      // Undefined slots are skipped but still advance i, so the network numbers can have gaps.
      if (definedNetwork is not null && definedNetwork.IsDefined)
      {
        var description = $"{definedNetwork.Name} ({definedNetwork.PortString} @ {definedNetwork.SpeedString} {definedNetwork.EnhancedString}".TrimEnd() + ")";
        // For LOR entries the network number is the slot index, while DMX entries use the
        // universe. Numbers may repeat across the two kinds, and DeviceType tells them apart.
        yield return new NetworkItem(description, LORDeviceType.Pro, i);
      }
    }

    if (LORActivation.Instance.SupportsNonLorNetworks)
    {
      foreach (var definedNetwork in NetworkPreferences.Instance.GetDefinedDmxNetworks())
      {
        var description = $"Universe {definedNetwork.Universe} ({definedNetwork.ProtocolString})";
        yield return new NetworkItem(description, LORDeviceType.Generic_DMX, definedNetwork.Universe);
      }
    }
  }
}

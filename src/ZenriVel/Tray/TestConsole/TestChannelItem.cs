using System.ComponentModel;
using ZenriVel.DotNetShared;

namespace ZenriVel.Tray.TestConsole;

/// <summary>
/// Item in the channel list.
/// </summary>
public class TestChannelItem : INotifyPropertyChanged
{
  private readonly int channelNumber;
  private string name;
  private int intensity;
  private int maxIntensity;

  public TestChannelItem(int channelNumber)
  {
    this.name = string.Empty;
    this.maxIntensity = 100;
    this.channelNumber = channelNumber;
  }

  #region Properties

  /// <summary>
  /// Channel number.
  /// </summary>
  public int ChannelNumber => channelNumber;

  /// <summary>
  /// MC/TC name
  /// </summary>
  public string Name
  {
    get => name;
    set
    {
      if (!name.Equals(value, StringComparison.Ordinal))
      {
        name = value;
        OnPropertyChanged(nameof(Name));
      }
    }
  }

  /// <summary>
  /// Value of dimmer from 0 to MaxIntensity
  /// </summary>
  public int Intensity
  {
    get => intensity;
    set
    {
      // Clamping happens before the comparison, so a value that clamps to the current intensity
      // raises no event.
      value = MathUtils.Clamp(value, 0, MaxIntensity);
      if (value != intensity)
      {
        intensity = value;
        OnPropertyChanged(nameof(Intensity));
      }
    }
  }

  /// <summary>
  /// Get/set the max intensity value.
  /// </summary>
  public int MaxIntensity
  {
    get => maxIntensity;
    set
    {
      if (value != maxIntensity)
      {
        // Intensity keeps its share of the range: 50 of 100 moved to a max of 255 gives 127.5,
        // which Convert.ToInt32 rounds to even, 128.
        double currentPercent = ((double)intensity) / maxIntensity;
        maxIntensity = value;
        OnPropertyChanged(nameof(MaxIntensity));
        // This goes through the property after maxIntensity changes, so the clamp uses the new
        // maximum and Intensity is notified after MaxIntensity.
        Intensity = Convert.ToInt32(maxIntensity * currentPercent);
      }
    }
  }

  #endregion Properties

  #region INotifyPropertyChanged imp

  /// <summary>
  /// Event fired when a property value changed.
  /// </summary>
  public event PropertyChangedEventHandler? PropertyChanged;

  #endregion INotifyPropertyChanged imp

  /// <summary>
  /// Change the Name part to something else.
  /// </summary>
  /// <param name="prefix">The new prefix to use.</param>
  public void UpdateName(string prefix)
  {
    // Prefix "Ch" on channel 5 gives "Ch5".
    Name = $"{prefix}{ChannelNumber}";
  }

  protected void OnPropertyChanged(
    [System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
  {
    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
  }
}

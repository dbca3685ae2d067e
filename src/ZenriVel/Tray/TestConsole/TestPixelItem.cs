/*
 * Models one RGB pixel in the test console. A zero-based pixel number becomes a one-based pixel
 * label and three one-based channel numbers. Each colour holds a name and an intensity, and
 * PropertyChanged is raised only when a stored value actually changes. The colour offsets are
 * static and shared, so changing one shifts the channels of every pixel at once. Channel
 * properties never raise notifications, and names are not rebuilt when offsets change, so
 * UpdateName must be called again afterwards.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using ZenriVel.DotNetShared;

namespace ZenriVel.Tray.TestConsole;

public class TestPixelItem : INotifyPropertyChanged
{
    private readonly int _channelOffset;

    private readonly int _pixel;

    private string _nameR = string.Empty;

    private string _nameG = string.Empty;

    private string _nameB = string.Empty;

    private int _intensityR;

    private int _intensityG;

    private int _intensityB;

    /// <summary>
    /// The default offsets 0, 1 and 2 keep R, G and B in that order, so pixel 0 gets channels 1, 2
    /// and 3.
    /// </summary>
    private static int _offsetR = 0;

    private static int _offsetG = 1;

    private static int _offsetB = 2;

    public TestPixelItem(int pixelNumber)
    {
        _pixel = pixelNumber + 1;
        // Each pixel spans three channels, numbered from 1: pixel 0 starts at channel 1, and pixel
        // 2 starts at 2 * 3 + 1 = 7.
        _channelOffset = ((pixelNumber * 3) + 1);
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    public int PixelNumber => _pixel;

    public int ChannelR => _channelOffset + OffsetR;

    public int ChannelG => _channelOffset + OffsetG;

    public int ChannelB => _channelOffset + OffsetB;

    public string NameR
    {
        get => _nameR;
        set
        {
            // The comparison is ordinal, so a notification fires only when the text differs
            // exactly, case included.
            if (!_nameR.Equals(value, StringComparison.Ordinal))
            {
                _nameR = value;
                OnPropertyChanged();
            }
        }
    }

    public string NameG
    {
        get => _nameG;
        set
        {
            if (!_nameG.Equals(value, StringComparison.Ordinal))
            {
                _nameG = value;
                OnPropertyChanged();
            }
        }
    }

    public string NameB
    {
        get => _nameB;
        set
        {
            if (!_nameB.Equals(value, StringComparison.Ordinal))
            {
                _nameB = value;
                OnPropertyChanged();
            }
        }
    }

    public int IntensityR
    {
        get => _intensityR;
        set
        {
            // The value is passed through MathUtils.Clamp with bounds 0 and MaxIntensity, and that
            // result is what gets compared and stored. A notification fires only when the stored
            // result changes.
            if (MathUtils.Clamp(value, 0, MaxIntensity) != _intensityR)
            {
                _intensityR = MathUtils.Clamp(value, 0, MaxIntensity);
                OnPropertyChanged();
            }
        }
    }

    public int IntensityG
    {
        get => _intensityG;
        set
        {
            if (MathUtils.Clamp(value, 0, MaxIntensity) != _intensityG)
            {
                _intensityG = MathUtils.Clamp(value, 0, MaxIntensity);
                OnPropertyChanged();
            }
        }
    }

    public int IntensityB
    {
        get => _intensityB;
        set
        {
            if (MathUtils.Clamp(value, 0, MaxIntensity) != _intensityB)
            {
                _intensityB = MathUtils.Clamp(value, 0, MaxIntensity);
                OnPropertyChanged();
            }
        }
    }

    public static int MaxIntensity => 100;

    public static int OffsetR
    {
        get => _offsetR;
        set => _offsetR = value;
    }

    public static int OffsetG
    {
        get => _offsetG;
        set => _offsetG = value;
    }

    public static int OffsetB
    {
        get => _offsetB;
        set => _offsetB = value;
    }

    /// <summary>
    /// Names embed the current channel numbers. For example, prefix "P" on pixel 0 with default
    /// offsets gives "P - 1", "P - 2" and "P - 3".
    /// </summary>
    public void UpdateName(string prefix)
    {
        NameR = $"{prefix} - {ChannelR}";
        NameG = $"{prefix} - {ChannelG}";
        NameB = $"{prefix} - {ChannelB}";
    }

    /// <summary>
    /// CallerMemberName supplies the calling property's name, which is why the setters call this
    /// without arguments.
    /// </summary>
    protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}

/*
 * A selectable preview entry for the test console. It has a name and colour index fixed at
 * construction, plus an IsSelected flag that notifies only when its value really changes.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ZenriVel.Tray.TestConsole;

public class TestPreviewItem : INotifyPropertyChanged
{
    /// <summary>
    /// These are three distinct negative constants, set apart from any zero or positive value.
    /// </summary>
    public const int TestAllOn = -1;

    public const int TestAllOff = -2;

    public const int TestCycle = -3;

    private bool _isSelected;

    public TestPreviewItem(string name, int colorIndex)
    {
        Name = name;
        ColorIndex = colorIndex;
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    public string Name { get; }

    public int ColorIndex { get; }

    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            if (_isSelected != value)
            {
                _isSelected = value;
                OnPropertyChanged();
            }
        }
    }

    protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}

/*
 * Contract for a test console controller: observable collections of networks, props, tests and
 * previews with selected items, a preview id, and operations to run a test, drive or turn off one
 * channel, and stop testing.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using ZenriVel.DotNetShared;
using ZenriVel.Preview;

namespace ZenriVel.Tray.TestConsole;

public interface ITestConsoleController
{
    event PropertyChangedEventHandler PropertyChanged;

    int TestIntensity { get; set; }
    ObservableCollection<NetworkItem> NetworkList { get; } 
    ObservableCollection<PropClass> PropList { get; } 
    ObservableCollection<TestPreviewItem> TestList { get; }
    ObservableCollection<PreviewClass> PreviewList { get; }
    
    PreviewClass? SelectedPreview { get; set; }
    PropClass? SelectedProp { get; set; }
    string TestConsolePreviewId { get; set; }

    void RunTest(TestPreviewItem test);
    /// <summary>
    /// A channel is addressed by device type, network, unit id and circuit; the byte intensity
    /// limits values to 0 through 255.
    /// </summary>
    void SetIntensity(LORDeviceType deviceType, int network, byte unitId, int circuit, byte intensity, ChannelEffectEnum effect);
    void ChannelOff(LORDeviceType deviceType, int network, byte unitId, int circuit);
    void StopTesting();

}

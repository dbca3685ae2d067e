using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Timers;
using Timer = System.Timers.Timer;
using ZenriVel.DotNetShared;
using ZenriVel.DotNetShared.NameIdCollection;
using ZenriVel.Preview;
using ZenriVel.PlayerLib.Comm;
using ZenriVel.Tray.MobileComm;
using ZenriVel.UI;
using ZenriVel.UI.Properties;
using ZenriVel.UI.Threading;
using Microsoft.Extensions.Logging;
using JetBrains.Annotations;

namespace ZenriVel.Tray.TestConsole;

public sealed class TestConsoleController : ITestConsoleController, INotifyPropertyChanged
{
    private readonly Timer m_chaseTimer;
    private readonly ILogger m_logger;
    private readonly IBootstrapController m_bootstrapController;
    private int m_lastColorIndex;
    private int m_maxChaseChannels;
    public event PropertyChangedEventHandler? PropertyChanged;
    private readonly ObservableCollection<PreviewClass> m_previewList;
    private readonly ObservableCollection<NetworkItem> m_networkList;
    private readonly ObservableCollection<PropClass> m_propList = [];
    private readonly ObservableCollection<TestPreviewItem> m_testList = [];
    private PreviewClass? m_previewClass;
    private PropClass? m_propClass;
    private byte m_intensity;
    /// <summary>
    /// Constructor
    /// </summary>
    public TestConsoleController(ILogger logger, IBootstrapController bootstrapController)
    {
        m_logger = logger;
        m_bootstrapController = bootstrapController;
        m_bootstrapController.NetworkPreferences.OnRegistryUpdated += NetworkPreferencesOnOnRegistryUpdated;

        m_networkList = new ObservableCollection<NetworkItem>(NetworkItem.GetNetworks());
        m_previewList = [];
        ReloadPreviews();

        m_chaseTimer = new Timer(750) {
            AutoReset = true,
            Enabled = true
        };

        m_chaseTimer.Elapsed += M_chaseTimer_Elapsed;

        m_bootstrapController.Previews.CollectionUpdated += Previews_CollectionUpdated;
    }

    /// <summary>
    /// List of previews
    /// </summary>
    public ObservableCollection<PreviewClass> PreviewList => m_previewList;

    /// <summary>
    /// All networks (and dmx subnets)
    /// </summary>
    public ObservableCollection<NetworkItem> NetworkList => m_networkList;

    /// <summary>
    /// Props associated with a preview
    /// </summary>
    public ObservableCollection<PropClass> PropList => m_propList;

    /// <summary>
    /// Test items that can be run on a specified prop/group
    /// </summary>
    public ObservableCollection<TestPreviewItem> TestList => m_testList;

    /// <summary>
    /// The active preview
    /// </summary>
    public PreviewClass? SelectedPreview
    {
        get => m_previewClass;
        set
        {
            //not changed, done
            if (m_previewClass == value) return;
            m_previewClass = value;

            m_propList.Clear();

            if (m_previewClass != null)
            {
                foreach (var item in m_previewClass.MasterProps)
                {
                    m_propList.Add(item);
                }
            }

            NotifyPropertyChanged();
        }
    }

    /// <summary>
    /// The active prop or group
    /// </summary>
    public PropClass? SelectedProp
    {
        get => m_propClass;
        set
        {
            //not changed, done
            if (m_propClass == value) return;

            //save off the currently selected test
            var currentTest = m_testList.FirstOrDefault(t => t.IsSelected);
            // Remembers the colour index of the running test, with -1 when none is selected, so
            // the same kind of test can carry on over to the newly selected prop.
            var lastTest = currentTest?.ColorIndex ?? -1;

            // The old items are unhooked before the list is cleared so that discarded items can no
            // longer trigger RunTest.
            foreach (var item in m_testList)
            {
                item.PropertyChanged -= TestItem_PropertyChanged;
            }

            m_propClass = value;
            m_testList.Clear();

            // A prop with an unknown device type, or no prop at all, gets an empty test list.
            // Nothing is selected and no test runs.
            if (m_propClass != null && m_propClass.DeviceType != LORDeviceType.LOR_DEVICE_UNKNOWN)
            {
                switch (m_propClass.StringType)
                {
                    case PropStringType.Traditional:
                        // A single-colour traditional prop only gets On and Off. A multi-colour
                        // traditional prop that is neither Single nor Full gets no tests at all.
                        if (m_propClass.TraditionalType == PropTraditionalType.Single || m_propClass.TraditionalColorList.Count == 1)
                        {
                            m_testList.Add(new TestPreviewItem(Resources.On, Constants.ColorIndexCustom));
                            m_testList.Add(new TestPreviewItem(Resources.Off, Constants.ColorIndexOff));
                        }
                        else if (m_propClass.TraditionalType == PropTraditionalType.Full)
                        {
                            m_testList.Add(new TestPreviewItem(Resources.AllOn, Constants.ColorIndexCustom));

                            for (var x = 0; x < m_propClass.TraditionalColorList.Count; x++)
                            {
                                // The list position doubles as the colour index, which
                                // SetCircuitColor uses as the channel index within each node.
                                m_testList.Add(new TestPreviewItem(m_propClass.TraditionalColorList[x].Name, x));
                            }

                            m_testList.Add(new TestPreviewItem(Resources.TestColorCycle, Constants.ColorIndexSpecialCycle));
                            m_testList.Add(new TestPreviewItem(Resources.AllOff, Constants.ColorIndexOff));
                        }
                        break;

                    case PropStringType.RGB:
                        m_testList.Add(new TestPreviewItem(Resources.AllOn, Constants.ColorIndexCustom));
                        m_testList.Add(new TestPreviewItem(Resources.Red, m_propClass.OffsetR));
                        m_testList.Add(new TestPreviewItem(Resources.Green, m_propClass.OffsetG));
                        m_testList.Add(new TestPreviewItem(Resources.Blue, m_propClass.OffsetB));
                        m_testList.Add(new TestPreviewItem(Resources.TestColorCycle, Constants.ColorIndexSpecialCycle));
                        m_testList.Add(new TestPreviewItem(Resources.AllOff, Constants.ColorIndexOff));
                        break;

                    case PropStringType.RGBW:
                    case PropStringType.MinusOne:
                        m_testList.Add(new TestPreviewItem(Resources.AllOnWhite, Constants.ColorIndexCustom));
                        m_testList.Add(new TestPreviewItem(Resources.Red, m_propClass.OffsetR));
                        m_testList.Add(new TestPreviewItem(Resources.Green, m_propClass.OffsetG));
                        m_testList.Add(new TestPreviewItem(Resources.Blue, m_propClass.OffsetB));
                        // White is fixed at index 3 rather than taken from a prop offset.
                        m_testList.Add(new TestPreviewItem(Resources.White, 3));
                        m_testList.Add(new TestPreviewItem(Resources.TestColorCycle, Constants.ColorIndexSpecialCycle));
                        m_testList.Add(new TestPreviewItem(Resources.AllOff, Constants.ColorIndexOff));
                        break;
                }

                // Items are hooked only after the whole list is built, so the selection below is
                // the first change that fires TestItem_PropertyChanged and starts a test.
                foreach (var item in m_testList)
                {
                    item.PropertyChanged += TestItem_PropertyChanged;
                }

                //see if the previous selected test is in the list, if so continue the test
                var foundTest = m_testList.FirstOrDefault(t => t.ColorIndex == lastTest);

                if (foundTest == null)
                {
                    //otherwise just run the first available test
                    if (m_testList.Count > 0)
                    {
                        // Setting IsSelected raises the item's change event, which runs the test
                        // straight away through TestItem_PropertyChanged.
                        m_testList[0].IsSelected = true;
                    }
                }
                else
                {
                    foundTest.IsSelected = true;
                }
            }

            NotifyPropertyChanged();
        }
    }

    /// <summary>
    /// Override the channel value
    /// </summary>
    public int TestIntensity
    {
        get => m_intensity;
        set
        {
            //clamp values
            var newValue = MathUtils.Clamp(value, 0, 100);

            //not changed, done
            if (newValue == m_intensity) return;

            //set value
            m_intensity = (byte)newValue;

            //run the current test
            RunCurrentTest();

            NotifyPropertyChanged();
        }
    }

    /// <summary>
    /// The id of the preview to show on the test console by default.
    /// </summary>
    public string TestConsolePreviewId
    {
        get => m_bootstrapController.TraySettings.Settings.TestConsolePreviewId;
        set => m_bootstrapController.TraySettings.Settings.TestConsolePreviewId = value;
    }

    /// <summary>
    /// Run a test based on the selected item.  Test -1 is "All On", Test -2 is "Off", otherwise
    /// it just runs all the channels for a given color index
    /// </summary>
    /// <param name="test"></param>
    public void RunTest(TestPreviewItem? test)
    {
        //stop the chase so nothing else messes with the test
        m_chaseTimer.Stop();
        m_maxChaseChannels = 0;

        //turn off any running tests
        Outputs.Instance.LightsOff();

        // Remembered so that a later intensity change can rerun the same test through
        // RunCurrentTest; Off and a stop are remembered as Off, which reruns nothing.
        m_lastColorIndex = test?.ColorIndex ?? Constants.ColorIndexOff;

        //not a valid prop to test, done
        if (m_propClass == null || test is null || test.ColorIndex == Constants.ColorIndexOff) return;

        //only run single test (a custom test where all the channels are set to the same value)
        if (test.ColorIndex >= 0)
        {
            SetCircuitColor(test.ColorIndex);
        }
        else if(test.ColorIndex == Constants.ColorIndexSpecialCycle)
        {
            // run the cycle
            m_lastColorIndex = 0; // this will cause it to roll over to the next color on start.
            m_maxChaseChannels = m_propClass.ChannelsPerNode;
            // A prop with no channels per node would make the chase modulo divide by zero, so the
            // timer is only started when there is at least one channel.
            if (m_maxChaseChannels > 0)
            {
                SetCircuitColor(0);
                m_chaseTimer.Start();
            }
        }
        else if (test.ColorIndex == Constants.ColorIndexCustom)
        {
            //set prop to the current desired color
            SetPropColor();
        }
    }

    /// <summary>
    /// Set the intensity of a channel at a given location
    /// </summary>
    public void SetIntensity(LORDeviceType deviceType, int network, byte unitId, int circuit, byte intensity, ChannelEffectEnum effect)
    {
        Outputs.Instance.SetIntensity(deviceType, network, unitId, circuit, intensity, effect);
    }

    /// <summary>
    /// Turn a specific channel off
    /// </summary>
    public void ChannelOff(LORDeviceType deviceType, int network, byte unitId, int circuit)
    {
        Outputs.Instance.SetIntensity(deviceType, network, unitId, circuit);
    }

    /// <summary>
    /// Completely stop all tests that are running.
    /// </summary>
    public void StopTesting()
    {
        // A null test stops the chase and turns the lights off, then returns before anything new
        // is lit.
        RunTest(null);
    }

    /// <summary>
    /// Processes a IPC message for the test tool
    /// </summary>
    /// <param name="command">The message sent, below are valid commands</param>
    /// <param name="data">The data payload for the message</param>
    internal ResponseMessage? RunCommand(string command, JsonElement data)
    {
        ResponseMessage? responseMessage = null;
        
        switch (command)
        {
            case Constants.TestConsoleCommandGetPreviews :
                
                //send ipc message with previews
                responseMessage = new ResponseMessage(Constants.TestConsoleResponsePreviewList, command);
                responseMessage.Response.Data.Add(Constants.TestConsoleDataPreviews, PreviewList.Select(p => p.AsIdName).OrderBy(p => p.Name));
                responseMessage.Response.Data.Add(Constants.TestConsoleDataCurrentPreview, SelectedPreview?.Id);
                break;

            case Constants.TestConsoleCommandGetAllPreviewProps:

                //find the id
                var previewId = data.TryGetProperty(Constants.TestConsoleCommandPropId, out var previewIdValue) ? previewIdValue.GetString() : null;

                //find the preview by id
                SetActivePreview(previewId);

                //init response
                responseMessage = new ResponseMessage(Constants.TestConsoleResponseCurrentPreviewProps, command);

                //verify preview found, if not return nothing
                if (SelectedPreview == null)
                {
                    responseMessage.Response.Code = HttpStatusCode.BadRequest;
                    break;
                }
                
                //loop through each prop group
                foreach (var grp in PropList.GroupBy(p => p.StringType).OrderBy(g => g.Key))
                {
                    responseMessage.Response.Data.Add(grp.Key.ToString(), grp.OrderBy(p => p.Name).Select(p => p.AsIdName));
                }
                break;

            case Constants.TestConsoleCommandGetPropInfo:

                //init response
                responseMessage = new ResponseMessage(Constants.TestConsoleResponseGetPropInfo, command);

                //make sure a valid preview is selected
                if (SelectedPreview == null)
                {
                    responseMessage.Response.Code = HttpStatusCode.BadRequest;
                    break;
                }
                
                //get new prop id
                var newId = data.TryGetProperty(Constants.TestConsoleCommandPropId, out var newIdValue) ? newIdValue.GetString() : null;

                //find prop in current prop collection
                SelectedProp = SelectedPreview.Props.FindById(newId);

                //make sure we found it
                if (SelectedProp == null)
                {
                    responseMessage.Response.Code = HttpStatusCode.BadRequest;
                    break;
                }

                //add all the needed information
                responseMessage.Response.Data.Add(Constants.TestConsoleDataPropName, SelectedProp.Name);
                responseMessage.Response.Data.Add(Constants.TestConsoleDataPropType, SelectedProp.StringType);
                responseMessage.Response.Data.Add(Constants.TestConsoleDataPropStartChannel, SelectedProp.ChannelInfo.StartChannelDescription);
                responseMessage.Response.Data.Add(Constants.TestConsoleDataPropCircuitCount, SelectedProp.TotalChannels);
                responseMessage.Response.Data.Add(Constants.TestConsoleDataPropNodeCount, SelectedProp.NodeCount);
                responseMessage.Response.Data.Add(Constants.TestConsoleDataTestList, TestList);
                break;

            case Constants.TestConsoleCommandRunTest:
                
                //unselect all items
                foreach (var item in TestList)
                {
                    item.IsSelected = false;
                }

                //get the color index passed in
                var colorIndex = data.GetProperty(Constants.TestConsoleDataTestColorIndex).GetInt32();
                
                //find the test by color index
                var selectedTest = TestList.FirstOrDefault(t => t.ColorIndex == colorIndex);

                //run test
                if (selectedTest != null)
                {
                    selectedTest.IsSelected = true;
                }
                
                break;
            
            case Constants.TestConsoleCommandSetIntensity:
                TestIntensity = data.GetProperty(Constants.TestConsoleDataTestIntensity).GetInt32();
                break;
            
            case Constants.TestConsoleCommandClearProp:
                SelectedProp = null;
                break;
        }

        // Only the list and prop-info commands build a response. The other commands return null.
        return responseMessage;
    }

    /// <summary>
    /// If new preview is found, set the active preview
    /// </summary>
    /// <param name="previewId"></param>
    private void SetActivePreview(string? previewId)
    {
        SelectedPreview = PreviewList.FirstOrDefault(p => p.Id == previewId);
    }

    /// <summary>
    /// Fire NotifyPropertyChanged
    /// </summary>
    [NotifyPropertyChangedInvocator]
    private void NotifyPropertyChanged([CallerMemberName] string? name = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    /// <summary>
    /// Run a test over the prop
    /// </summary>
    private void RunCurrentTest()
    {
        // Off and cycle are skipped here. Off leaves nothing lit, and the cycle picks up the new
        // intensity on its next chase tick because SetCircuitColor reads the current intensity.
        if (m_lastColorIndex == Constants.ColorIndexCustom)
        {
            SetPropColor();
        }
        else if(m_lastColorIndex >= 0)
        {
            SetCircuitColor(m_lastColorIndex);
        }
    }

    /// <summary>
    /// Send channels bits to the controller to turn on a prop for testing
    /// </summary>
    private void SetPropColor()
    {
        var prop = m_propClass;

        //prop is empty, done
        if (prop == null) return;

        //lock the nodes so thread don't stomp eachother
        lock (prop.NodeList)
        {
            foreach (var node in prop.NodeList)
            {
                foreach (var channel in node.Channels)
                {
                    // Uses full level 100 shaped by the prop's dimming curve at the current
                    // intensity. For a colour-cycle test the same value is applied to one channel
                    // index on every node.
                    var adjusted = prop.ApplyDimmingCurve(100, m_intensity);
                    Outputs.Instance.SetIntensity(channel, adjusted);
                }
            }
        }
    }

    /// <summary>
    /// Send channels bits to the controller to turn on the prop for channel index
    /// </summary>
    /// <param name="index"></param>
    private void SetCircuitColor(int index)
    {
        var prop = m_propClass;

        //avoid silly indexes, return they are done
        if (index < 0 || prop == null) return;

        //lock the nodes so thread don't stomp eachother
        lock (prop.NodeList)
        {
            foreach (var node in prop.NodeList)
            {
                //node doesn't have this many channels, just test what it can
                if (index >= node.Channels.Length) continue;

                var adjusted = prop.ApplyDimmingCurve(100, m_intensity);
                Outputs.Instance.SetIntensity(node.Channels[index], adjusted);
            }
        }
    }

    private void ReloadNetworks()
    {
        m_networkList.Clear();

        foreach (var n in NetworkItem.GetNetworks())
        {
            m_networkList.Add(n);
        }
    }

    private void ReloadPreviews()
    {
        // The selection is kept by id, because the preview objects are replaced on reload; with
        // none, the default preview is taken. Clearing it first empties the prop list while the
        // preview list is rebuilt.
        var currentPreview = SelectedPreview?.Id ?? TestConsolePreviewId;
        SelectedPreview = null;

        m_previewList.Clear();
        foreach (var p in m_bootstrapController.Previews.OrderBy(p => p.Name))
        {
            m_previewList.Add(p);
        }
        
        // Restores the previous preview only if a preview with that id still exists. Otherwise the
        // selection stays empty.
        SetActivePreview(currentPreview);
    }

    /// <summary>
    /// If the test is changed, rerun the current test
    /// </summary>
    private void TestItem_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        //we only care about a test item that is "selected"
        if (sender is not TestPreviewItem testItem || !testItem.IsSelected) return;

        // run the test item
        RunTest(testItem);
    }
    
    private void NetworkPreferencesOnOnRegistryUpdated(object? sender, EventArgs e)
    {
        // Registry updates can arrive off the UI thread, so the bound network list is rebuilt on
        // the UI dispatcher.
        UIDispatcher.QueueAction(ReloadNetworks);
    }

    private void M_chaseTimer_Elapsed(object? sender, ElapsedEventArgs e)
    {
        // Read into a local once so the check and the modulo use the same value, since RunTest can
        // reset the field to 0 from another thread while the timer callback runs.
        var maxChannels= m_maxChaseChannels;
        // RunTest sets the count to 0 before any other test starts, so a tick that lands after
        // that stops the timer here instead of dividing by zero in the modulo.
        if(maxChannels <= 0 || m_propClass == null)
        {
            m_chaseTimer.Stop();
            return;
        }

        // Steps one channel per tick and wraps at the node's channel count. With 3 channels per
        // node and the last tested channel 2, the next is (2+1) % 3 = 0, so the cycle runs 0, 1,
        // 2, 0, and so on every 750 ms.
        var curChannel = (m_lastColorIndex + 1) % maxChannels;

        Outputs.Instance.LightsOff();
        SetCircuitColor(curChannel);

        m_lastColorIndex = curChannel;
    }

    private void Previews_CollectionUpdated(object? sender, EventArgs e)
    {
        //apply it visually on update thread
        UIDispatcher.QueueAction(ReloadPreviews);
    }
}

/*
 * Wraps one serial hardware network, exposing its fixed settings as read-only properties, a
 * bindable IncludeInScan flag that raises PropertyChanged, and a background heartbeat loop.
 * StartHeartBeats cancels any earlier loop and starts SendHeartbeats with a fresh token, and the
 * loop sends a heartbeat every 2 seconds while the port is open. StopHeartBeatsAsync cancels,
 * waits for the loop to end, then disposes the token source. The standalone methods pass sequence
 * commands for one unit to Serial.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using ZenriVel.DotNetShared;
using ZenriVel.PlayerLib.Comm;

namespace ZenriVel.Tray.ControllerSetup;

public class HarwareNetwork : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;
    /// <summary>
    /// Starts as a completed task, so StopHeartBeatsAsync can be awaited even if heartbeats were
    /// never started.
    /// </summary>
    public Task HeartbeatTask { get; private set; } = Task.CompletedTask;
    private static readonly TimeSpan CommStatusRefreshInterval = TimeSpan.FromMilliseconds(2000);
    
    private CancellationTokenSource? heartbeatCts;
    private bool includeInScan;

    internal HarwareNetwork(string name, bool inUse, bool isEnhanced, LORNetworkSpeed maxSpeed, byte portNumber)
    {
        this.InUse = inUse;
        this.IsEnhanced = isEnhanced;
        this.FullName = name;
        this.MaxSpeed = maxSpeed;
        this.PortId = new ComPortId(portNumber);
        this.Serial = new LORSerialBase();
    }
        
    public bool IncludeInScan
    {
        get => this.includeInScan;
        set => SetField(ref this.includeInScan, value);
    }
    

    public bool InUse { get; }
    public bool IsEnhanced { get; }
    public string FullName { get; }
    public string PortName => this.PortId.UnqualifiedName;
    public LORNetworkSpeed MaxSpeed { get; }
    public ComPortId PortId { get; }
    public LORSerialBase Serial { get; }
    public int ScanProgress { get; set; }
    public void StartHeartBeats()
    {
        // Cancelling first ends any loop still running, so two loops never send heartbeats at
        // once; the old loop is not awaited here.
        this.heartbeatCts?.Cancel();   
        this.heartbeatCts = new CancellationTokenSource();
        this.HeartbeatTask = SendHeartbeats(this.heartbeatCts.Token);
    }
    
    public void StopHeartBeats()
    {
        this.heartbeatCts?.Cancel();
    }
    public async Task StopHeartBeatsAsync()
    {
        StopHeartBeats();
        // This does not throw on cancellation because SendHeartbeats catches every exception.
        await this.HeartbeatTask.ConfigureAwait(false);
        this.heartbeatCts?.Dispose();
        this.heartbeatCts = null;
    }
    
    public void StandaloneStart(byte unitId)
    {
        Standalone(unitId, SequenceCommands.cSeqStart, 1);
    }
    
    public void StandaloneStop(byte unitId)
    {
        Standalone(unitId, SequenceCommands.cSeqStop, 1);
    }
    
    public void StandaloneClear(byte unitId)
    {
        Standalone(unitId, SequenceCommands.cSeqOnBoot, 1);
    }
    
    public void StandaloneTriggerPowerOn(byte unitId)
    {
        // Each trigger method sends the same command four times in a row, with no delay between
        // sends.
        for (int i = 0; i < 4; i++)
        {
            Standalone(unitId, SequenceCommands.cSeqOnBoot, 2); // 2 is ON BOOT mode
        }    
    }
    public void StandaloneTriggerInputNormOpen(byte unitId)
    {
        for (int i = 0; i < 4; i++)
        {
            Standalone(unitId, SequenceCommands.cSeqOnBoot, 253); // 253 is norm open mode
        }
    }
    
    public void StandaloneTriggerInputNormClosed(byte unitId)
    {
        for (int i = 0; i < 4; i++)
        {
            Standalone(unitId, SequenceCommands.cSeqOnBoot, 254); // 254 is Norm Closed mode
        }
    }
    
    internal void Standalone(byte unitId, SequenceCommands command, byte seqData)
    {
        this.Serial.Standalone(unitId, (byte)command, seqData);
    }
    
    internal void StandaloneData(byte unitId, byte seqData)
    {
        // The command byte is always the download-data command; only the data byte varies.
        this.Serial.StandaloneData(unitId, (byte)SequenceCommands.cSeqDownLoadData, seqData);
    }

    private async Task SendHeartbeats(CancellationToken token)
    {
        try
        {
            // Both conditions are checked before each send, so closing the port also ends the loop
            // within one interval.
            while (this.Serial.IsOpen && !token.IsCancellationRequested)
            {
                this.Serial.SendHeartBeat();
                // Cancelling the token makes the delay throw, and the catch below turns that into
                // normal completion.
                await Task.Delay(CommStatusRefreshInterval, token);
            }
            
        }
        catch (Exception)
        {
            //don't care
        }   
    }
    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    protected bool SetField<T>(ref T field, T value,[CallerMemberName] string? propertyName = null)
    {
        // An equal value returns false without raising PropertyChanged, so setting IncludeInScan
        // to its current value notifies no listeners.
        if(EqualityComparer<T>.Default.Equals(field,value))
            return false;
        field = value;
        OnPropertyChanged(propertyName);
        return true;
    }
}

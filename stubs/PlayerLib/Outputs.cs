// Stand-in for the maker's output threads (ZenriVel.PlayerLib.Comm): the LOR and DMX output
// hardware. It sends nothing to any network or port; it holds the last intensity of each
// channel and reports a network running when its port or address is configured.
using System.Collections.Concurrent;
using System.Net;
using ZenriVel.DotNetShared;
using ZenriVel.PlayerLib.Timecode;

namespace ZenriVel.PlayerLib.Comm;

public interface IOutputs
{
    OutputDMX? OutputDMX { get; }
}

public sealed class OutputLOR
{
}

public sealed class OutputDMX
{
    public TimecodeMode TimecodeMode { get; private set; }
    public IPAddress? TimecodeAddress { get; private set; }

    /// <summary>The last Art-Net timecode handed to the output; nothing is sent.</summary>
    public Timecode.Timecode? LastSentTimecode { get; private set; }

    public event EventHandler<Timecode.Timecode>? TimecodeReceived;

    public void SetTimecodeMode(TimecodeMode mode, IPAddress? address)
    {
        TimecodeMode = mode;
        TimecodeAddress = address;
    }

    public void SendTimecode(Timecode.Timecode timecode)
    {
        if (TimecodeMode == TimecodeMode.Leader)
            LastSentTimecode = timecode;
    }

    /// <summary>A timecode packet arrived from the network.</summary>
    public void OnTimecodeReceived(Timecode.Timecode timecode)
    {
        if (TimecodeMode == TimecodeMode.Follower)
            TimecodeReceived?.Invoke(this, timecode);
    }
}

public sealed class Outputs : IOutputs, IDisposable
{
    public static Outputs Instance { get; } = new();

    private readonly ConcurrentDictionary<ChannelStruct, byte> intensities = new();

    public bool IsInitialized { get; private set; }
    public OutputLOR OutputLOR { get; } = new();
    public OutputDMX? OutputDMX { get; } = new();

    public event EventHandler? NetworksStatusUpdated;

    public void CreateOutputThreads() => IsInitialized = true;

    public byte GetIntensity(ChannelStruct channel) => intensities.GetValueOrDefault(channel);

    public void SetIntensity(ChannelStruct channel, byte intensity)
    {
        if (intensity == 0)
            intensities.TryRemove(channel, out _);
        else
            intensities[channel] = intensity;
    }

    public void SetIntensity(LORDeviceType deviceType, int network, byte unitId, int circuit, byte intensity, ChannelEffectEnum effect = ChannelEffectEnum.Intensity) =>
        SetIntensity(new ChannelStruct(deviceType, network, unitId, circuit), intensity);

    public void SetIntensity(LORDeviceType deviceType, int network, byte unitId, int circuit) =>
        SetIntensity(new ChannelStruct(deviceType, network, unitId, circuit), 0);

    public void LightsOff() => intensities.Clear();

    /// <summary>A LOR network runs when it has a port; a DMX universe when its adapter or address is set.</summary>
    public Task UpdateNetworkStatusAsync()
    {
        var preferences = NetworkPreferences.Instance;
        for (var n = 0; n < preferences.TotalLorNetworks; n++)
        {
            if (preferences.GetLorNetworkInfo(n) is { IsDefined: true } lor)
                lor.IsRunning = lor.PortNumber > 0;
        }

        foreach (var dmx in preferences.GetDefinedDmxNetworks())
        {
            dmx.IsRunning = dmx.Transport == DmxTransport.Serial
                ? !string.IsNullOrEmpty(dmx.Adapter)
                : IPAddress.TryParse(dmx.IPAddress, out _);
        }

        NetworksStatusUpdated?.Invoke(this, EventArgs.Empty);
        return Task.CompletedTask;
    }

    public void Dispose() => LightsOff();
}

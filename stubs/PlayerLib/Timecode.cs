// Replacement for the maker's timecode library (ZenriVel.PlayerLib.Timecode): timecode
// arithmetic, the send and receive state and the sync settings. The LTC audio device is a host
// and its stand-in opens no device; Art-Net timecode goes to the Outputs stand-in, which sends
// nothing to any network.
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.Logging;
using ZenriVel.PlayerLib.Comm;

namespace ZenriVel.PlayerLib.Timecode;

public enum TimecodeMode
{
    None,
    Leader,
    Follower
}

public enum FrameRate
{
    Fps24 = 24,
    Fps25 = 25,
    Fps30 = 30
}

/// <summary>A position counted in whole frames at a frame rate.</summary>
public sealed record Timecode(long TotalFrames, FrameRate Rate)
{
    private int Fps => (int)Rate;

    public int Hours => (int)(TotalFrames / Fps / 3600);
    public int Minutes => (int)(TotalFrames / Fps / 60 % 60);
    public int Seconds => (int)(TotalFrames / Fps % 60);
    public int Frames => (int)(TotalFrames % Fps);

    public static Timecode FromTime(int hours, int minutes, int seconds, int frames, FrameRate rate) =>
        new((((long)hours * 60 + minutes) * 60 + seconds) * (int)rate + frames, rate);

    public static Timecode FromTimeSpan(TimeSpan time, FrameRate rate) =>
        new((long)Math.Floor(time.TotalSeconds * (int)rate), rate);

    public Timecode AddFrames(long frames) => this with { TotalFrames = TotalFrames + frames };

    public override string ToString() => $"{Hours:00}:{Minutes:00}:{Seconds:00}:{Frames:00}";
}

/// <summary>How many sequences play and the furthest position among them.</summary>
public sealed record TimecodeStatus(int PlayCount, TimeSpan MaxTimecode);

public sealed class TimecodeState
{
    public TimecodeMode CurrentMode { get; set; }
    public bool AutoIncrement { get; set; }
    public Timecode CurrentTransmitTimecode { get; set; } = new(0, FrameRate.Fps30);

    /// <summary>A jump the sender takes at its next frame.</summary>
    public Timecode? NextTransmitTimecode { get; set; }

    public Timecode? ReceivedTimecode { get; private set; }
    public DateTime LastReceivedUtc { get; private set; }

    public void SetReceivedTimecode(Timecode timecode)
    {
        ReceivedTimecode = timecode;
        LastReceivedUtc = DateTime.UtcNow;
    }

    /// <summary>The timecode to send for the next frame.</summary>
    public Timecode NextFrame()
    {
        if (NextTransmitTimecode is { } next)
        {
            NextTransmitTimecode = null;
            CurrentTransmitTimecode = next;
        }
        else if (AutoIncrement)
        {
            CurrentTransmitTimecode = CurrentTransmitTimecode.AddFrames(1);
        }

        return CurrentTransmitTimecode;
    }
}

public sealed class TimecodeSettings : ObservableObject
{
    private FrameRate leaderFrameRate = FrameRate.Fps30;
    private bool leaderArtNetEnabled;
    private string? leaderArtNetIpAddress;
    private bool leaderLtcEnabled;
    private string? leaderLtcDevice;
    private FrameRate followerFrameRate = FrameRate.Fps30;
    private bool followerArtNetEnabled;
    private string? followerArtNetIpAddress;
    private bool followerLtcEnabled;
    private string? followerLtcDevice;
    private int followerTimeOut;

    public FrameRate LeaderFrameRate { get => leaderFrameRate; set => SetProperty(ref leaderFrameRate, value); }
    public bool LeaderArtNetEnabled { get => leaderArtNetEnabled; set => SetProperty(ref leaderArtNetEnabled, value); }
    public string? LeaderArtNetIpAddress { get => leaderArtNetIpAddress; set => SetProperty(ref leaderArtNetIpAddress, value); }
    public bool LeaderLtcEnabled { get => leaderLtcEnabled; set => SetProperty(ref leaderLtcEnabled, value); }
    public string? LeaderLtcDevice { get => leaderLtcDevice; set => SetProperty(ref leaderLtcDevice, value); }
    public FrameRate FollowerFrameRate { get => followerFrameRate; set => SetProperty(ref followerFrameRate, value); }
    public bool FollowerArtNetEnabled { get => followerArtNetEnabled; set => SetProperty(ref followerArtNetEnabled, value); }
    public string? FollowerArtNetIpAddress { get => followerArtNetIpAddress; set => SetProperty(ref followerArtNetIpAddress, value); }
    public bool FollowerLtcEnabled { get => followerLtcEnabled; set => SetProperty(ref followerLtcEnabled, value); }
    public string? FollowerLtcDevice { get => followerLtcDevice; set => SetProperty(ref followerLtcDevice, value); }

    /// <summary>Seconds without received timecode before following stops.</summary>
    public int FollowerTimeOut { get => followerTimeOut; set => SetProperty(ref followerTimeOut, value); }
}

/// <summary>Stand-in for the LTC audio device (host): there are no audio devices.</summary>
public sealed class LtcAudio : IDisposable
{
    private readonly ILogger logger;

    public LtcAudio(TimecodeState state, ILogger logger)
    {
        this.logger = logger;
    }

    public int GetInputDeviceIndex(string? name) => -1;

    public int GetOutputDeviceIndex(string? name) => -1;

    public void InitReceiveMode(int deviceIndex, FrameRate rate) => logger.LogWarning("No LTC audio device {Index}", deviceIndex);

    public void InitTransmitMode(int deviceIndex, Timecode start) => logger.LogWarning("No LTC audio device {Index}", deviceIndex);

    public void Start()
    {
    }

    public void CloseStream()
    {
    }

    public void Dispose()
    {
    }
}

/// <summary>Hands one Art-Net timecode per frame to the DMX output.</summary>
public sealed class ArtNetTransmitter : IDisposable
{
    private readonly IOutputs outputs;
    private readonly TimecodeState state;
    private readonly ILogger logger;
    private Timer? timer;

    public ArtNetTransmitter(IOutputs outputs, TimecodeState state, ILogger logger)
    {
        this.outputs = outputs;
        this.state = state;
        this.logger = logger;
    }

    public void Start(FrameRate rate)
    {
        Stop();
        var period = TimeSpan.FromSeconds(1.0 / (int)rate);
        timer = new Timer(_ => outputs.OutputDMX?.SendTimecode(state.NextFrame()), null, period, period);
        logger.LogInformation("Art-Net timecode started at {Rate}", rate);
    }

    public void Stop()
    {
        timer?.Dispose();
        timer = null;
    }

    public void Dispose() => Stop();
}

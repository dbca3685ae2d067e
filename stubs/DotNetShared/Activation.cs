// Stand-in for the maker's licence and activation service (ZenriVel.DotNetShared.Activation):
// it always reports the unactivated demo state. Nothing in the program changes it; only a
// test's own call to SetForTest does.
namespace ZenriVel.DotNetShared.Activation;

public interface ILORActivation
{
    bool IsActivated { get; }
    bool DemoMode { get; }
    string? LicenseHolder { get; }
    string? LicenseKey { get; }
    int FeatureLevel { get; }
    string FeatureLevelName { get; }
    bool SupportsShowBackgroundSequences { get; }
    bool SupportsShowStartSequences { get; }
    bool SupportsShowEndSequences { get; }
    bool SupportsShowInteractiveGroups { get; }
    bool SupportsShowOnDemand { get; }
    bool SupportsNonLorNetworks { get; }
    bool SupportsIntensityFiles { get; }
    bool SupportsVideo { get; }
    bool SupportsFullScreenVideo { get; }
    int MaxLorNetwork { get; }
    int MaxLorUnit { get; }
    event EventHandler ActivationUpdate;
}

public sealed class LORActivation : ILORActivation
{
    public static LORActivation Instance { get; } = new();

    private LORActivation()
    {
    }

    public bool IsActivated { get; private set; }
    public bool DemoMode { get; private set; } = true;
    public string? LicenseHolder { get; private set; }
    public string? LicenseKey { get; private set; }
    public int FeatureLevel { get; private set; }
    public string FeatureLevelName { get; private set; } = "Demo";
    public bool SupportsShowBackgroundSequences { get; private set; }
    public bool SupportsShowStartSequences { get; private set; }
    public bool SupportsShowEndSequences { get; private set; }
    public bool SupportsShowInteractiveGroups { get; private set; }
    public bool SupportsShowOnDemand { get; private set; }
    public bool SupportsNonLorNetworks { get; private set; }
    public bool SupportsIntensityFiles { get; private set; }
    public bool SupportsVideo { get; private set; }
    public bool SupportsFullScreenVideo { get; private set; }
    public int MaxLorNetwork { get; private set; }
    public int MaxLorUnit { get; private set; } = 1;

    public event EventHandler? ActivationUpdate;

    /// <summary>For tests only: puts the stand-in in an activated state, or back in demo mode.</summary>
    internal void SetForTest(bool activated, string? holder = null, string? key = null)
    {
        IsActivated = activated;
        DemoMode = !activated;
        LicenseHolder = activated ? holder : null;
        LicenseKey = activated ? key : null;
        FeatureLevel = activated ? 3 : 0;
        FeatureLevelName = activated ? "Test" : "Demo";
        SupportsShowBackgroundSequences = SupportsShowStartSequences = SupportsShowEndSequences = activated;
        SupportsShowInteractiveGroups = SupportsShowOnDemand = SupportsNonLorNetworks = activated;
        SupportsIntensityFiles = SupportsVideo = SupportsFullScreenVideo = activated;
        MaxLorNetwork = activated ? 15 : 0;
        MaxLorUnit = activated ? 240 : 1;
        ActivationUpdate?.Invoke(this, EventArgs.Empty);
    }
}

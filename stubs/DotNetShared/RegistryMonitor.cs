// Stand-in for the maker's registry watcher and key names (ZenriVel.DotNetShared): RegChanged
// is raised when the watched key, or a key below it, changes in the registry stand-in.
using Microsoft.Win32;

namespace ZenriVel.DotNetShared;

public enum RegChangeNotifyFilter
{
    Key = 1,
    Attribute = 2,
    Value = 4,
    Security = 8
}

public static class LORRegistry
{
    public const string RootKey = @"Software\ZenriVel";

    /// <summary>Key of a sequence editor preference, below HKEY_CURRENT_USER.</summary>
    public static string SEKeyName(string name) => $@"{RootKey}\Sequencer\{name}";
}

public sealed class RegistryMonitor
{
    private readonly string key;

    public RegistryMonitor(RegistryHive hive, string name)
    {
        key = "HKEY_CURRENT_USER\\" + name;
    }

    public RegChangeNotifyFilter RegChangeNotifyFilter { get; set; } = RegChangeNotifyFilter.Value;

    public event EventHandler? RegChanged;

    public void Start()
    {
        RegistryStore.Changed -= OnChanged;
        RegistryStore.Changed += OnChanged;
    }

    public void Stop() => RegistryStore.Changed -= OnChanged;

    private void OnChanged(string path)
    {
        if (path.Equals(key, StringComparison.OrdinalIgnoreCase) || path.StartsWith(key + "\\", StringComparison.OrdinalIgnoreCase))
            RegChanged?.Invoke(this, EventArgs.Empty);
    }
}

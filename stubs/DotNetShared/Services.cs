// Replacements for the maker's reference data, shell command map and install check
// (ZenriVel.DotNetShared): they read local files in the data folder and the registry stand-in.
using System.Text.Json;
using Microsoft.Win32;

namespace ZenriVel.DotNetShared;

public sealed class MasterData
{
    public static MasterData Instance { get; } = new();

    public Dictionary<string, JsonElement> Items { get; private set; } = new();

    /// <summary>Reads masterdata.json from the data folder, if there is one.</summary>
    public async Task LoadAsync(IProgress<int> progress, CancellationToken cancellationToken)
    {
        progress.Report(0);
        var filepath = Path.Combine(LORPath.Instance.DataFolder, "masterdata.json");
        if (File.Exists(filepath))
        {
            await using var stream = File.OpenRead(filepath);
            Items = await JsonSerializer.DeserializeAsync<Dictionary<string, JsonElement>>(stream, cancellationToken: cancellationToken) ?? new();
        }

        progress.Report(100);
    }
}

public sealed class ShellCommands
{
    public static ShellCommands Instance { get; } = new();

    public Dictionary<string, string> Commands { get; private set; } = new();

    /// <summary>Reads shellcommands.json (name to command line) from the data folder.</summary>
    public void Load()
    {
        var filepath = Path.Combine(LORPath.Instance.DataFolder, "shellcommands.json");
        Commands = File.Exists(filepath)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(filepath)) ?? new()
            : new();
    }
}

public static class PostInstall
{
    private const string InstallKey = LORRegistry.RootKey + @"\Install";

    /// <summary>
    /// True when the install entry in the registry names the current data folder; with update
    /// set, a missing or stale entry is written first.
    /// </summary>
    public static bool VerifyRegistryUpToDate(bool update)
    {
        using var key = Registry.CurrentUser.OpenSubKey(InstallKey);
        if (key?.GetValue("DataFolder") as string == LORPath.Instance.DataFolder)
            return true;
        if (!update)
            return false;
        using var created = Registry.CurrentUser.CreateSubKey(InstallKey);
        created.SetValue("DataFolder", LORPath.Instance.DataFolder);
        return true;
    }
}

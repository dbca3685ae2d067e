// Replacement for the maker's online services (ZenriVel.DotNetShared.Online): the cloud URL
// and web links come from online.json in the data folder instead of the maker's servers.
// OnlineClient fetches a page over HTTP; the program only asks it for controllers found by the
// network scan, which stays on this machine.
using System.Text.Json;

namespace ZenriVel.DotNetShared.Online;

public sealed class OnlineConfig
{
    public string? CloudUrl { get; set; }
    public Dictionary<string, string> Links { get; set; } = new();

    internal static string Filepath => Path.Combine(LORPath.Instance.DataFolder, "online.json");

    internal static OnlineConfig? Read() =>
        File.Exists(Filepath) ? JsonSerializer.Deserialize<OnlineConfig>(File.ReadAllText(Filepath)) : null;
}

public static class LORConfig
{
    private static OnlineConfig? config;

    public static Task DownloadDataAsync()
    {
        config = OnlineConfig.Read();
        return Task.CompletedTask;
    }

    public static OnlineConfig? LoadConfig() => config ?? OnlineConfig.Read();
}

public sealed class LOROnlineLinks
{
    public static LOROnlineLinks Instance { get; } = new();

    private Dictionary<string, string> links = new();

    public Task DownloadDataAsync()
    {
        links = OnlineConfig.Read()?.Links ?? new Dictionary<string, string>();
        return Task.CompletedTask;
    }

    public string? GetUrl(LorWebDownloadPage page) => GetUrl(page.ToString());

    public string? GetUrl(string key) => links.GetValueOrDefault(key);
}

public sealed class OnlineClient
{
    public static OnlineClient Instance { get; } = new();

    private readonly HttpClient client = new() { Timeout = TimeSpan.FromSeconds(5) };

    public Task<string> DownloadStringAsync(string url) => client.GetStringAsync(url);
}

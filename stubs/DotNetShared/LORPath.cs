// Replacement for the maker's path service (ZenriVel.DotNetShared.LORPath): every folder lies
// under one data folder, taken from the ZENRIVEL_TRAY_DATA environment variable or else
// ~/.local/share/ZenriVelTray.
namespace ZenriVel.DotNetShared;

public enum PathIds
{
    AppData,
    CommonData,
    LogsFolder,
    Media,
    SequenceProfile,
    Sequences,
    SongLibraryPath
}

public interface ILORPath
{
    string? GetDirectory(PathIds id);
    string GetDirectoryOrDefault(PathIds id);
    string ResolveFilePath(string filepath, PathIds id);
    string MakeRelative(string filepath, PathIds id);
}

public sealed class LORPath : ILORPath
{
    public const string DataFolderVariable = "ZENRIVEL_TRAY_DATA";

    public static LORPath Instance { get; } = new();

    private LORPath()
    {
        DataFolder = Environment.GetEnvironmentVariable(DataFolderVariable) is { Length: > 0 } folder
            ? folder
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ZenriVelTray");
    }

    /// <summary>The root of all settings and data.</summary>
    public string DataFolder { get; set; }

    public string? GetDirectory(PathIds id) => id switch
    {
        PathIds.LogsFolder => Path.Combine(DataFolder, "Logs"),
        PathIds.Media or PathIds.SongLibraryPath => Path.Combine(DataFolder, "Media"),
        PathIds.Sequences or PathIds.SequenceProfile => Path.Combine(DataFolder, "Sequences"),
        _ => DataFolder
    };

    public string GetDirectoryOrDefault(PathIds id) => GetDirectory(id) ?? DataFolder;

    public string ResolveFilePath(string filepath, PathIds id)
    {
        if (string.IsNullOrEmpty(filepath) || Path.IsPathRooted(filepath))
            return filepath;
        return Path.GetFullPath(Path.Combine(GetDirectoryOrDefault(id), filepath));
    }

    public string MakeRelative(string filepath, PathIds id)
    {
        if (string.IsNullOrEmpty(filepath))
            return filepath;
        var relative = Path.GetRelativePath(GetDirectoryOrDefault(id), filepath);
        return relative.StartsWith("..", StringComparison.Ordinal) || Path.IsPathRooted(relative) ? filepath : relative;
    }
}

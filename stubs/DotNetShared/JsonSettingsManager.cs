// Replacement for the maker's JSON settings store (ZenriVel.DotNetShared.JsonSettingsManager):
// the settings live in "<type name>.json" in the data folder.
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ZenriVel.DotNetShared;

public sealed class JsonSettingsManager<T> where T : class, new()
{
    private static readonly JsonSerializerOptions Options = new()
    {
        WriteIndented = true,
        Converters = { new JsonStringEnumConverter() }
    };

    private T? settings;

    public string Filepath => Path.Combine(LORPath.Instance.DataFolder, typeof(T).Name + ".json");

    /// <summary>Read from the file on first use; a missing file gives the defaults.</summary>
    public T Settings => settings ??= Load();

    private T Load()
    {
        if (!File.Exists(Filepath))
            return new T();
        return JsonSerializer.Deserialize<T>(File.ReadAllText(Filepath), Options) ?? new T();
    }

    public void Save()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Filepath)!);
        File.WriteAllText(Filepath, JsonSerializer.Serialize(Settings, Options));
    }
}

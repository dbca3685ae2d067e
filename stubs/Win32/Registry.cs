// Stand-in for the Windows registry (host): Registry and RegistryKey over one JSON file,
// registry.json in the data folder. Writes made here are announced at once; edits of the file by
// another program are noticed by a poll once a second and announced on the UI thread.
using System.Text.Json;
using ZenriVel.DotNetShared;
using ZenriVel.UI.Threading;

namespace Microsoft.Win32;

public static class Registry
{
    public static RegistryKey CurrentUser { get; } = new("HKEY_CURRENT_USER");
}

public sealed class RegistryKey : IDisposable
{
    internal RegistryKey(string path)
    {
        Path = path;
    }

    internal string Path { get; }

    private string Child(string name) => Path + "\\" + name.Trim('\\');

    public RegistryKey? OpenSubKey(string name) =>
        RegistryStore.KeyExists(Child(name)) ? new RegistryKey(Child(name)) : null;

    public RegistryKey CreateSubKey(string name)
    {
        RegistryStore.CreateKey(Child(name));
        return new RegistryKey(Child(name));
    }

    public string[] GetValueNames() => RegistryStore.Values(Path).Keys.ToArray();

    public string[] GetSubKeyNames() => RegistryStore.SubKeyNames(Path);

    public object? GetValue(string name) => RegistryStore.Values(Path).GetValueOrDefault(name);

    public void SetValue(string name, object value) => RegistryStore.SetValue(Path, name, value);

    public void DeleteValue(string name, bool throwOnMissingValue)
    {
        if (!RegistryStore.DeleteValue(Path, name) && throwOnMissingValue)
            throw new ArgumentException($"No value named {name}.");
    }

    public void DeleteSubKeyTree(string name, bool throwOnMissingSubKey) => RegistryStore.DeleteTree(Child(name));

    public void Dispose()
    {
    }
}

/// <summary>The file behind the registry stand-in; value data are strings or 32-bit integers.</summary>
internal static class RegistryStore
{
    private static readonly object Sync = new();
    private static Dictionary<string, Dictionary<string, object>> keys = new(StringComparer.OrdinalIgnoreCase);
    private static string loadedStamp = string.Empty;
    private static readonly HashSet<string> pending = new(StringComparer.OrdinalIgnoreCase);
    private static readonly Timer Poll = new(_ => CheckFile(), null, 1000, 1000);

    /// <summary>Raised with the path of each key whose values changed.</summary>
    public static event Action<string>? Changed;

    private static string FilePath => System.IO.Path.Combine(LORPath.Instance.DataFolder, "registry.json");

    private static string Stamp()
    {
        var info = new FileInfo(FilePath);
        return info.Exists ? $"{FilePath}|{info.LastWriteTimeUtc.Ticks}|{info.Length}" : FilePath;
    }

    /// <summary>
    /// Reloads when the file changed since it was last read or written here; the keys another
    /// program changed wait for the poll to announce them, whoever read them first.
    /// </summary>
    private static void Refresh()
    {
        var stamp = Stamp();
        if (stamp == loadedStamp)
            return;
        var old = keys;
        keys = new Dictionary<string, Dictionary<string, object>>(StringComparer.OrdinalIgnoreCase);
        if (File.Exists(FilePath))
        {
            var data = JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, JsonElement>>>(File.ReadAllText(FilePath)) ?? new();
            foreach (var (key, values) in data)
            {
                keys[key] = values.ToDictionary(v => v.Key,
                    v => v.Value.ValueKind == JsonValueKind.Number ? (object)v.Value.GetInt32() : v.Value.ToString(),
                    StringComparer.OrdinalIgnoreCase);
            }
        }

        // A first load, or another data folder, is no edit of the registry; edits still waiting
        // belong to the folder left behind.
        if (loadedStamp.Split('|')[0] != FilePath)
            pending.Clear();
        else
            pending.UnionWith(old.Keys.Union(keys.Keys, StringComparer.OrdinalIgnoreCase)
                .Where(k => !Same(old.GetValueOrDefault(k), keys.GetValueOrDefault(k))));
        loadedStamp = stamp;
    }

    private static bool Same(Dictionary<string, object>? a, Dictionary<string, object>? b) =>
        (a?.Count ?? 0) == (b?.Count ?? 0) && (a ?? new()).All(v => b != null && b.TryGetValue(v.Key, out var o) && Equals(o, v.Value));

    private static void Write()
    {
        Directory.CreateDirectory(LORPath.Instance.DataFolder);
        File.WriteAllText(FilePath, JsonSerializer.Serialize(keys, new JsonSerializerOptions { WriteIndented = true }));
        loadedStamp = Stamp();
    }

    private static void CheckFile()
    {
        List<string> changed;
        lock (Sync)
        {
            try
            {
                Refresh();
            }
            catch (Exception)
            {
                return;
            }

            changed = pending.ToList();
            pending.Clear();
        }

        // Announced on the UI thread, as the program's own commands run there.
        if (changed.Count > 0)
            UIDispatcher.QueueAction(() => changed.ForEach(k => Changed?.Invoke(k)));
    }

    private static T Locked<T>(Func<T> read)
    {
        lock (Sync)
        {
            Refresh();
            return read();
        }
    }

    private static void Change(string path, Func<bool> change)
    {
        bool changed;
        lock (Sync)
        {
            Refresh();
            changed = change();
            if (changed)
                Write();
        }

        if (changed)
            Changed?.Invoke(path);
    }

    public static bool KeyExists(string path) => Locked(() => keys.Keys.Any(k => k.Equals(path, StringComparison.OrdinalIgnoreCase) || k.StartsWith(path + "\\", StringComparison.OrdinalIgnoreCase)));

    public static Dictionary<string, object> Values(string path) => Locked(() => new Dictionary<string, object>(keys.GetValueOrDefault(path) ?? new(), StringComparer.OrdinalIgnoreCase));

    public static string[] SubKeyNames(string path) => Locked(() => keys.Keys
        .Where(k => k.StartsWith(path + "\\", StringComparison.OrdinalIgnoreCase))
        .Select(k => k[(path.Length + 1)..].Split('\\')[0])
        .Distinct(StringComparer.OrdinalIgnoreCase).ToArray());

    public static void CreateKey(string path) => Change(path, () => keys.TryAdd(path, new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)));

    public static void SetValue(string path, string name, object value) => Change(path, () =>
    {
        var stored = value is int ? value : value.ToString() ?? string.Empty;
        if (!keys.TryGetValue(path, out var values))
            keys[path] = values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        if (values.TryGetValue(name, out var old) && Equals(old, stored))
            return false;
        values[name] = stored;
        return true;
    });

    public static bool DeleteValue(string path, string name)
    {
        var found = false;
        Change(path, () =>
        {
            if (!keys.TryGetValue(path, out var values) || !values.ContainsKey(name))
                return false;
            // Rebuilt, not Remove: the next new value would take the freed place, and the values
            // must stay listed in the order they were made, as the registry lists them.
            keys[path] = new Dictionary<string, object>(values.Where(v => !v.Key.Equals(name, StringComparison.OrdinalIgnoreCase)), StringComparer.OrdinalIgnoreCase);
            return found = true;
        });
        return found;
    }

    public static void DeleteTree(string path) => Change(path, () => keys.Keys
        .Where(k => k.Equals(path, StringComparison.OrdinalIgnoreCase) || k.StartsWith(path + "\\", StringComparison.OrdinalIgnoreCase))
        .ToList().Count(k => keys.Remove(k)) > 0);
}

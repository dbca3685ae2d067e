// Replacement for the maker's preview library (ZenriVel.Preview): previews are read from plain
// XML files of their own form (see README) in the Previews folder of the data folder, and
// reloaded when those files change.
using System.Collections;
using System.Xml.Linq;
using ZenriVel.DotNetShared;
using ZenriVel.DotNetShared.NameIdCollection;

namespace ZenriVel.Preview;

public enum PropStringType
{
    Traditional,
    RGB,
    RGBW,
    MinusOne
}

public enum PropTraditionalType
{
    Single,
    Full
}

public sealed record PropColor(string Name);

public sealed class ChannelInfo
{
    public ChannelInfo(string startChannelDescription)
    {
        StartChannelDescription = startChannelDescription;
    }

    public string StartChannelDescription { get; }
}

public sealed class PropNode
{
    public PropNode(ChannelStruct[] channels)
    {
        Channels = channels;
    }

    public ChannelStruct[] Channels { get; }
}

public sealed class PropNodeItem
{
    public PropNodeItem(PropNode propNode)
    {
        PropNode = propNode;
    }

    public PropNode PropNode { get; }
    public ChannelStruct[] Channels => PropNode.Channels;
}

public abstract class PropOrGroupBase
{
    public abstract IEnumerable<PropClass> PropList { get; }
}

/// <summary>
/// A prop: its nodes take consecutive circuits from its start circuit, ChannelsPerNode at a
/// time. RGB nodes are red, green, blue; RGBW adds white; a traditional prop has one channel per
/// colour.
/// </summary>
public sealed class PropClass : PropOrGroupBase
{
    public PropClass(string id, string name, PropStringType stringType, LORDeviceType deviceType, int network, byte unit,
        int startCircuit, int nodeCount, PropTraditionalType traditionalType, IReadOnlyList<PropColor> colors, string dimmingCurve)
    {
        Id = id;
        Name = name;
        StringType = stringType;
        DeviceType = deviceType;
        TraditionalType = traditionalType;
        TraditionalColorList = colors;
        DimmingCurve = dimmingCurve;
        NodeCount = nodeCount;
        ChannelsPerNode = stringType switch
        {
            PropStringType.RGB => 3,
            PropStringType.RGBW or PropStringType.MinusOne => 4,
            _ => traditionalType == PropTraditionalType.Full ? Math.Max(colors.Count, 1) : 1
        };
        NodeList = Enumerable.Range(0, nodeCount).Select(n => new PropNodeItem(new PropNode(Enumerable.Range(0, ChannelsPerNode)
            .Select(c => new ChannelStruct(deviceType, network, unit, startCircuit + n * ChannelsPerNode + c)).ToArray()))).ToList();
        var unitText = deviceType == LORDeviceType.Generic_DMX ? $"DMX {network}" : $"{NetworkPreferences.Instance.GetLorNetName(network)} {unit:X2}";
        ChannelInfo = new ChannelInfo($"{unitText}/{startCircuit}");
    }

    public string Id { get; }
    public string Name { get; }
    public IdName AsIdName => new(Id, Name);
    public PropStringType StringType { get; }
    public LORDeviceType DeviceType { get; }
    public PropTraditionalType TraditionalType { get; }
    public IReadOnlyList<PropColor> TraditionalColorList { get; }
    public string DimmingCurve { get; }
    public int NodeCount { get; }
    public int ChannelsPerNode { get; }
    public int TotalChannels => NodeCount * ChannelsPerNode;
    public bool IsRgbPixels => StringType != PropStringType.Traditional && NodeCount > 1;
    public int OffsetR => 0;
    public int OffsetG => 1;
    public int OffsetB => 2;
    public ChannelInfo ChannelInfo { get; }
    public List<PropNodeItem> NodeList { get; }
    public string StringTypeShortDescription => StringType.ToString();
    public string StringDescription => $"{StringType}, {NodeCount} node(s) of {ChannelsPerNode} channel(s)";
    public override IEnumerable<PropClass> PropList => new[] { this };

    /// <summary>
    /// The output level, 0 to 100, of a channel at the given level and intensity (both 0 to
    /// 100): linear, or "Square" for a curve that is gentler at low intensities.
    /// </summary>
    public byte ApplyDimmingCurve(int level, byte intensity)
    {
        var value = Math.Clamp(level, 0, 100) * Math.Clamp((int)intensity, 0, 100) / 100.0;
        if (DimmingCurve.Equals("Square", StringComparison.OrdinalIgnoreCase))
            value = value * value / 100.0;
        return (byte)Math.Round(value);
    }
}

public sealed class PropGroup : PropOrGroupBase
{
    private readonly List<PropClass> props;

    public PropGroup(string id, string name, IEnumerable<PropClass> props)
    {
        Id = id;
        Name = name;
        this.props = props.ToList();
    }

    public string Id { get; }
    public string Name { get; }
    public int NodeCount => props.Sum(p => p.NodeCount);
    public int TotalChannels => props.Sum(p => p.TotalChannels);
    public override IEnumerable<PropClass> PropList => props;
}

public sealed class PropCollection : List<PropClass>
{
    public PropCollection(IEnumerable<PropClass> props) : base(props)
    {
    }

    public PropClass? FindById(string? id) => this.FirstOrDefault(p => p.Id == id);
}

public sealed class PreviewClass
{
    public PreviewClass(string id, string name, IEnumerable<PropClass> props, IEnumerable<PropGroup> groups)
    {
        Id = id;
        Name = name;
        Props = new PropCollection(props);
        Groups = groups.ToList();
    }

    public string Id { get; }
    public string Name { get; }
    public IdName AsIdName => new(Id, Name);
    public PropCollection Props { get; }
    public List<PropGroup> Groups { get; }
    public IEnumerable<PropClass> MasterProps => Props;

    /// <summary>
    /// &lt;preview id name&gt; with &lt;prop id name stringType deviceType network unit
    /// startCircuit nodes traditionalType colors dimmingCurve/&gt; and &lt;group id name&gt;
    /// elements holding &lt;member id/&gt;.
    /// </summary>
    public static PreviewClass Load(string filepath)
    {
        var root = XDocument.Load(filepath).Root!;
        var props = root.Elements("prop").Select(p => new PropClass(
            (string)p.Attribute("id")!,
            (string?)p.Attribute("name") ?? string.Empty,
            Enum.Parse<PropStringType>((string?)p.Attribute("stringType") ?? nameof(PropStringType.Traditional)),
            Enum.Parse<LORDeviceType>((string?)p.Attribute("deviceType") ?? nameof(LORDeviceType.Pro)),
            (int?)p.Attribute("network") ?? 0,
            (byte)((int?)p.Attribute("unit") ?? 1),
            (int?)p.Attribute("startCircuit") ?? 1,
            (int?)p.Attribute("nodes") ?? 1,
            Enum.Parse<PropTraditionalType>((string?)p.Attribute("traditionalType") ?? nameof(PropTraditionalType.Single)),
            ((string?)p.Attribute("colors") ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Select(c => new PropColor(c)).ToList(),
            (string?)p.Attribute("dimmingCurve") ?? "Linear")).ToList();
        var groups = root.Elements("group").Select(g => new PropGroup((string)g.Attribute("id")!, (string?)g.Attribute("name") ?? string.Empty,
            g.Elements("member").Select(m => props.FirstOrDefault(p => p.Id == (string?)m.Attribute("id"))).OfType<PropClass>()));
        return new PreviewClass((string)root.Attribute("id")!, (string?)root.Attribute("name") ?? Path.GetFileNameWithoutExtension(filepath), props, groups);
    }
}

public sealed class PreviewCollection : IEnumerable<PreviewClass>
{
    public static PreviewCollection Instance { get; } = new();

    private readonly object sync = new();
    private List<PreviewClass>? previews;
    private string? loadedFolder;
    private FileSystemWatcher? watcher;

    public event EventHandler? CollectionUpdated;

    public string Folder => Path.Combine(LORPath.Instance.DataFolder, "Previews");

    private List<PreviewClass> Load()
    {
        var loaded = new List<PreviewClass>();
        if (Directory.Exists(Folder))
        {
            foreach (var file in Directory.GetFiles(Folder, "*.xml").Order())
            {
                try
                {
                    loaded.Add(PreviewClass.Load(file));
                }
                catch (Exception e)
                {
                    LogUtils.Instance.SendErrorToLOR(null, e, "Cannot read preview " + file);
                }
            }
        }

        return loaded;
    }

    public void Reload()
    {
        var folder = Folder;
        var loaded = Load();
        lock (sync)
            (previews, loadedFolder) = (loaded, folder);
        CollectionUpdated?.Invoke(this, EventArgs.Empty);
    }

    public IEnumerator<PreviewClass> GetEnumerator()
    {
        lock (sync)
        {
            if (previews == null || loadedFolder != Folder)
                (previews, loadedFolder) = (Load(), Folder);
            return previews.ToList().GetEnumerator();
        }
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    public void CreateWatcher()
    {
        DisposeWatcher();
        Directory.CreateDirectory(Folder);
        watcher = new FileSystemWatcher(Folder, "*.xml") { NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite };
        watcher.Changed += (_, _) => Reload();
        watcher.Created += (_, _) => Reload();
        watcher.Deleted += (_, _) => Reload();
        watcher.Renamed += (_, _) => Reload();
        watcher.EnableRaisingEvents = true;
    }

    public void DisposeWatcher()
    {
        watcher?.Dispose();
        watcher = null;
    }
}

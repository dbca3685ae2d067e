// Replacement for the maker's shared show model (ZenriVel.DotNetShared.Shows). A show file is
// a plain XML form of its own (see README): <show> with <playlist section="..."> lists of
// <sequence file="..."/>, <interactiveGroup> elements and an optional <startupTrigger>.
using System.Xml.Linq;

namespace ZenriVel.DotNetShared.Shows;

public enum ShowStartupType
{
    Disabled,
    Standard,
    Trigger
}

public interface IPlaylist
{
    Playlist.PLAYLIST_TYPE PlaylistType { get; }
    List<string> Filenames { get; }
    string Cleanup { get; set; }
    TimeSpan Delay { get; set; }
    bool LightsOffAtEnd { get; set; }
    Playlist.ANIMATION_TYPE AnimationType { get; set; }
    Playlist.MUSICAL_TYPE MusicalType { get; set; }
    bool ShuffleAllowsBackToBack { get; set; }
    bool ShuffleWithReplacement { get; set; }
}

public sealed class Playlist : IPlaylist
{
    public enum PLAYLIST_TYPE
    {
        ANIMATION,
        MUSICAL
    }

    public enum ANIMATION_TYPE
    {
        SHOW_DEFINED,
        CONCURRENT,
        SEQUENTIAL
    }

    public enum MUSICAL_TYPE
    {
        SHOW_DEFINED,
        SEQUENTIAL,
        SHUFFLE
    }

    public Playlist(PLAYLIST_TYPE playlistType)
    {
        PlaylistType = playlistType;
    }

    public PLAYLIST_TYPE PlaylistType { get; }
    public List<string> Filenames { get; } = new();
    public string Cleanup { get; set; } = string.Empty;
    public TimeSpan Delay { get; set; }
    public bool LightsOffAtEnd { get; set; } = true;
    public ANIMATION_TYPE AnimationType { get; set; } = ANIMATION_TYPE.SEQUENTIAL;
    public MUSICAL_TYPE MusicalType { get; set; } = MUSICAL_TYPE.SEQUENTIAL;
    public bool ShuffleAllowsBackToBack { get; set; }
    public bool ShuffleWithReplacement { get; set; }

    internal XElement ToXml(string section) => new("playlist",
        new XAttribute("section", section),
        new XAttribute("cleanup", Cleanup),
        new XAttribute("delayMs", (long)Delay.TotalMilliseconds),
        new XAttribute("lightsOffAtEnd", LightsOffAtEnd),
        new XAttribute("animationType", AnimationType),
        new XAttribute("musicalType", MusicalType),
        new XAttribute("shuffleAllowsBackToBack", ShuffleAllowsBackToBack),
        new XAttribute("shuffleWithReplacement", ShuffleWithReplacement),
        Filenames.Select(f => new XElement("sequence", new XAttribute("file", f))));

    internal void ReadXml(XElement element)
    {
        Filenames.AddRange(element.Elements("sequence").Select(s => (string)s.Attribute("file")!));
        Cleanup = (string?)element.Attribute("cleanup") ?? string.Empty;
        Delay = TimeSpan.FromMilliseconds((long?)element.Attribute("delayMs") ?? 0);
        LightsOffAtEnd = (bool?)element.Attribute("lightsOffAtEnd") ?? true;
        AnimationType = Enum.Parse<ANIMATION_TYPE>((string?)element.Attribute("animationType") ?? nameof(ANIMATION_TYPE.SEQUENTIAL));
        MusicalType = Enum.Parse<MUSICAL_TYPE>((string?)element.Attribute("musicalType") ?? nameof(MUSICAL_TYPE.SEQUENTIAL));
        ShuffleAllowsBackToBack = (bool?)element.Attribute("shuffleAllowsBackToBack") ?? false;
        ShuffleWithReplacement = (bool?)element.Attribute("shuffleWithReplacement") ?? false;
    }
}

public sealed class Trigger
{
    public Trigger(byte network, byte unitId, short inputNumber, string? name)
    {
        Network = network;
        UnitId = unitId;
        InputNumber = inputNumber;
        Name = name;
    }

    public byte Network { get; }
    public byte UnitId { get; }
    public short InputNumber { get; }
    public string? Name { get; }

    public static string BuildDefaultTriggerName(byte network, byte unitId, short inputNumber) =>
        $"{NetworkPreferences.Instance.GetLorNetName(network)} unit {unitId:X2} input {inputNumber}";

    internal XElement ToXml(string name) => new(name,
        new XAttribute("network", Network), new XAttribute("unit", UnitId), new XAttribute("input", InputNumber),
        new XAttribute("name", Name ?? string.Empty));

    internal static Trigger FromXml(XElement element) => new((byte)(int)element.Attribute("network")!,
        (byte)(int)element.Attribute("unit")!, (short)(int)element.Attribute("input")!,
        (string?)element.Attribute("name") is { Length: > 0 } name ? name : null);
}

public sealed class TriggeredSequences
{
    public TriggeredSequences(Trigger trigger, IEnumerable<string> sequences)
    {
        Trigger = trigger;
        Sequences = sequences.ToList();
    }

    public Trigger Trigger { get; }
    public IEnumerable<string> Sequences { get; }
}

/// <summary>The file form has no type field: Independent and Interruptible carry the type.</summary>
public sealed class InteractiveGroup
{
    private readonly List<TriggeredSequences> triggeredSequences = new();

    public string Name { get; set; } = string.Empty;
    public bool LightsOffAtEnd { get; set; }
    public bool Independent { get; set; }
    public bool Interruptible { get; set; }
    public IEnumerable<TriggeredSequences> TriggeredSequences => triggeredSequences;

    public string TypeName => Independent && Interruptible ? "Magic Toy" : Interruptible ? "Soundboard" : "Jukebox";

    public void ClearTriggeredSequences() => triggeredSequences.Clear();

    public void AddTriggeredSequences(TriggeredSequences sequences) => triggeredSequences.Add(sequences);
}

public interface IShow
{
    IPlaylist Startup { get; }
    IPlaylist Main { get; }
    IPlaylist Musical { get; }
    IPlaylist Background { get; }
    IPlaylist Shutdown { get; }
    ICollection<InteractiveGroup> InteractiveGroups { get; }
    bool PreloadSequences { get; set; }
    Trigger? StartupTrigger { get; set; }
    ShowStartupType StartupType { get; set; }
}

public sealed class Show : IShow
{
    public IPlaylist Startup { get; } = new Playlist(Playlist.PLAYLIST_TYPE.MUSICAL);
    public IPlaylist Main { get; } = new Playlist(Playlist.PLAYLIST_TYPE.ANIMATION);
    public IPlaylist Musical { get; } = new Playlist(Playlist.PLAYLIST_TYPE.MUSICAL);
    public IPlaylist Background { get; } = new Playlist(Playlist.PLAYLIST_TYPE.ANIMATION);
    public IPlaylist Shutdown { get; } = new Playlist(Playlist.PLAYLIST_TYPE.MUSICAL);
    public ICollection<InteractiveGroup> InteractiveGroups { get; } = new List<InteractiveGroup>();
    public bool PreloadSequences { get; set; }
    public Trigger? StartupTrigger { get; set; }
    public ShowStartupType StartupType { get; set; } = ShowStartupType.Standard;

    private IEnumerable<(string Section, IPlaylist Playlist)> Sections() => new[]
    {
        ("Startup", Startup), ("Main", Main), ("Musical", Musical), ("Background", Background), ("Shutdown", Shutdown)
    };

    public void ToFile(string filepath)
    {
        var root = new XElement("show",
            new XAttribute("preloadSequences", PreloadSequences),
            new XAttribute("startupType", StartupType),
            StartupTrigger?.ToXml("startupTrigger"),
            Sections().Select(s => ((Playlist)s.Playlist).ToXml(s.Section)),
            InteractiveGroups.Select(g => new XElement("interactiveGroup",
                new XAttribute("name", g.Name),
                new XAttribute("lightsOffAtEnd", g.LightsOffAtEnd),
                new XAttribute("independent", g.Independent),
                new XAttribute("interruptible", g.Interruptible),
                g.TriggeredSequences.Select(t =>
                {
                    var element = t.Trigger.ToXml("triggeredSequences");
                    element.Add(t.Sequences.Select(f => new XElement("sequence", new XAttribute("file", f))));
                    return element;
                }))));
        new XDocument(root).Save(filepath);
    }

    public static Show FromFile(string filepath)
    {
        var root = XDocument.Load(filepath).Root ?? throw new FormatException("Empty show file.");
        if (root.Name != "show")
            throw new FormatException($"Root element is <{root.Name}>, not <show>.");
        var show = new Show
        {
            PreloadSequences = (bool?)root.Attribute("preloadSequences") ?? false,
            StartupType = Enum.Parse<ShowStartupType>((string?)root.Attribute("startupType") ?? nameof(ShowStartupType.Standard)),
            StartupTrigger = root.Element("startupTrigger") is { } trigger ? Trigger.FromXml(trigger) : null
        };
        foreach (var (section, playlist) in show.Sections())
        {
            if (root.Elements("playlist").FirstOrDefault(p => (string?)p.Attribute("section") == section) is { } element)
                ((Playlist)playlist).ReadXml(element);
        }

        foreach (var element in root.Elements("interactiveGroup"))
        {
            var group = new InteractiveGroup
            {
                Name = (string?)element.Attribute("name") ?? string.Empty,
                LightsOffAtEnd = (bool?)element.Attribute("lightsOffAtEnd") ?? false,
                Independent = (bool?)element.Attribute("independent") ?? false,
                Interruptible = (bool?)element.Attribute("interruptible") ?? false
            };
            foreach (var triggered in element.Elements("triggeredSequences"))
                group.AddTriggeredSequences(new TriggeredSequences(Trigger.FromXml(triggered),
                    triggered.Elements("sequence").Select(s => (string)s.Attribute("file")!)));
            show.InteractiveGroups.Add(group);
        }

        return show;
    }
}

/*
 * Holds one cue's settings as an immutable object and moves it to and from the attributes of a
 * single XML element. Every value is set at construction through init accessors, and Clone copies
 * them all under the same Id. FromXml reads each attribute through EncodedNameReader, and WriteXml
 * writes the same set through EncodedNameWriter, so both sides apply XmlConvert.EncodeLocalName to
 * the same names. The file path is made relative on write and resolved on read. The three optional
 * times are stored as whole milliseconds, and an empty attribute means no value.
 */
using ZenriVel.DotNetShared;

using System.Xml;

namespace ZenriVel.Tray.ShowControl;

public class Cue
{
    /// <summary>
    /// _id is the only field with no init accessor, so only a constructor sets it, and it alone
    /// decides GetHashCode.
    /// </summary>
    private readonly Guid _id;
    private readonly string _name;
    private readonly bool _isActive;
    private readonly string _notes;
    private readonly string _filepath;
    private readonly bool _lightsOffAtEnd;
    private readonly int _repeatTimes;
    private readonly TimeSpan? _markIn;
    private readonly TimeSpan? _markOut;
    private readonly TimeSpan? _timeCode;
    private readonly bool _autoFollow;

    /// <summary>
    /// Strings start empty rather than null and the cue gets a new random Id; the flags,
    /// RepeatTimes and the times keep their defaults (false, 0, null) unless an initializer sets
    /// them.
    /// </summary>
    public Cue()
    {
        _name = string.Empty;
        _notes = string.Empty;
        _filepath = string.Empty;
        _id = Guid.NewGuid();
    }

    /// <summary>
    /// Clone and FromXml use this to keep an existing identity instead of creating a new one.
    /// </summary>
    public Cue(Guid id) 
    {
        _name = string.Empty;
        _notes = string.Empty;
        _filepath = string.Empty;
        _id = id;
    }

    public Guid Id => _id;
    public string Name 
    { 
        get => _name; 
        init => _name = value; 
    }
    public bool IsActive 
    { 
        get => _isActive; 
        init => _isActive = value; 
    }
    public string Notes 
    { 
        get => _notes; 
        init => _notes = value;
    }
    public string Filepath 
    { 
        get => _filepath; 
        init => _filepath = value; 
    }
    public bool LightsOffAtEnd 
    { 
        get => _lightsOffAtEnd; 
        init => _lightsOffAtEnd = value; 
    }
    public int RepeatTimes 
    { 
        get => _repeatTimes; 
        init => _repeatTimes = value; 
    }
    public TimeSpan? MarkIn 
    { 
        get => _markIn; 
        init => _markIn = value; 
    }
    public TimeSpan? MarkOut 
    { 
        get => _markOut; 
        init => _markOut = value; 
    }
    public TimeSpan? TimeCode 
    { 
        get => _timeCode; 
        init =>  _timeCode = value; 
    }
    public bool AutoFollow 
    { 
        get => _autoFollow; 
        init => _autoFollow = value; 
    }

    /// <summary>
    /// Hashes by Id alone, so a clone, or a cue read back from XML with the same Id, hashes the
    /// same whatever its other values are.
    /// </summary>
    public override int GetHashCode() => Id.GetHashCode();

    public Cue Clone()
    {
        // The Id constructor keeps the identity, and all ten init properties are copied across;
        // strings are immutable, so sharing them is enough.
        return new Cue(Id)
        {
            Name = Name,
            Notes = Notes,
            Filepath = Filepath,
            IsActive = IsActive,
            LightsOffAtEnd = LightsOffAtEnd,
            AutoFollow = AutoFollow,
            RepeatTimes = RepeatTimes,
            MarkIn = MarkIn,
            MarkOut = MarkOut,
            TimeCode = TimeCode
        };
    }

    internal static Cue FromXml(XmlReader xml)
    {
        var reader = new EncodedNameReader(xml);
        // Skips declarations, comments and whitespace to reach the content node, so GetAttribute
        // reads that element's attributes.
        reader.MoveToContent();

        // An absent id attribute is passed on as an empty string before XmlConvert.ToGuid parses
        // it.
        return new Cue(XmlConvert.ToGuid(reader.GetAttribute("c29be61c-ce79-4436-a281-f665cf88eb1f") ?? string.Empty))
        {
            // Text attributes fall back to empty strings when absent, and the other attributes
            // fall back to fixed strings before XmlConvert parses them. The three times go through
            // MsToNullableTimeSpan, so an absent or empty attribute gives null.
            Name = reader.GetAttribute("3070a755-e112-4eed-bb27-d62c23d1d2c6") ?? string.Empty,
            Notes = reader.GetAttribute("6fc908e7-b183-4bcb-acd3-cb744477b253") ?? string.Empty,
            Filepath = LORPath.Instance.ResolveFilePath(reader.GetAttribute("d9d33d28-ba96-4ac0-8e81-1b55faf49b1e") ?? string.Empty, PathIds.Sequences),
            IsActive = XmlConvert.ToBoolean(reader.GetAttribute("5bd7bcef-59ee-4113-b9f4-aee7f9b80b0f") ?? "6e22608b-6645-4ab8-9cb5-d38d41c0423e"),
            LightsOffAtEnd = XmlConvert.ToBoolean(reader.GetAttribute("e496fd26-b5e0-4426-b0e2-723e5bf1e363") ?? "6e22608b-6645-4ab8-9cb5-d38d41c0423e"),
            AutoFollow = XmlConvert.ToBoolean(reader.GetAttribute("f77720b8-ec4a-433a-93f2-8c9c0d83b939") ?? "b9413777-108a-44c4-abd0-0b708b6f9908"),
            RepeatTimes = XmlConvert.ToInt32(reader.GetAttribute("336e161f-fa66-42f2-ba80-451bf96cf721") ?? "b9413777-108a-44c4-abd0-0b708b6f9908"),
            MarkIn = MsToNullableTimeSpan(reader.GetAttribute("2e1bc3ee-8953-4f76-ac50-8f3f730fa7c0")),
            MarkOut = MsToNullableTimeSpan(reader.GetAttribute("197556da-3d04-45af-93f2-0a2c343949be")),
            TimeCode = MsToNullableTimeSpan(reader.GetAttribute("28f62663-b147-45b6-8755-d55891e7c31d"))
        };
    }

    internal void WriteXml(XmlWriter xml)
    {
        // Every attribute is written on each call, including empty ones for unset times, which
        // FromXml turns back into null.
        var writer = new EncodedNameWriter(xml);
        writer.WriteAttributeString("c29be61c-ce79-4436-a281-f665cf88eb1f", XmlConvert.ToString(Id));
        writer.WriteAttributeString("3070a755-e112-4eed-bb27-d62c23d1d2c6", Name);
        writer.WriteAttributeString("6fc908e7-b183-4bcb-acd3-cb744477b253", Notes);
        // The path is stored through MakeRelative with PathIds.Sequences, the counterpart of the
        // ResolveFilePath call in FromXml.
        writer.WriteAttributeString("d9d33d28-ba96-4ac0-8e81-1b55faf49b1e", LORPath.Instance.MakeRelative(Filepath, PathIds.Sequences));
        writer.WriteAttributeString("5bd7bcef-59ee-4113-b9f4-aee7f9b80b0f", XmlConvert.ToString(IsActive));
        writer.WriteAttributeString("e496fd26-b5e0-4426-b0e2-723e5bf1e363", XmlConvert.ToString(LightsOffAtEnd));
        writer.WriteAttributeString("f77720b8-ec4a-433a-93f2-8c9c0d83b939", XmlConvert.ToString(AutoFollow));
        writer.WriteAttributeString("336e161f-fa66-42f2-ba80-451bf96cf721", XmlConvert.ToString(RepeatTimes));
        writer.WriteAttributeString("2e1bc3ee-8953-4f76-ac50-8f3f730fa7c0", NullableTimeSpanToMs(MarkIn));
        writer.WriteAttributeString("197556da-3d04-45af-93f2-0a2c343949be", NullableTimeSpanToMs(MarkOut));
        writer.WriteAttributeString("28f62663-b147-45b6-8755-d55891e7c31d", NullableTimeSpanToMs(TimeCode));
    }

    /// <summary>
    /// Writes a time as whole milliseconds in text, for example 1.5 seconds gives "1500"; null
    /// gives an empty string.
    /// </summary>
    private static string NullableTimeSpanToMs(TimeSpan? value)
    {
        if (!value.HasValue)
            return string.Empty;

        // Convert.ToInt32 rounds TotalMilliseconds to the nearest integer, with halves going to
        // even, so sub-millisecond parts are lost. Spans longer than Int32.MaxValue milliseconds,
        // about 24.8 days, throw OverflowException.
        return XmlConvert.ToString(Convert.ToInt32(value.Value.TotalMilliseconds));
    }

    private static TimeSpan? MsToNullableTimeSpan(string? value)
    {
        // Reverses NullableTimeSpanToMs: "1500" gives 1.5 seconds, while null or empty gives null;
        // other text that is not an integer is rejected by XmlConvert.ToInt32.
        if (string.IsNullOrEmpty(value))
            return null;

        return TimeSpan.FromMilliseconds(XmlConvert.ToInt32(value));
    }
}

/// <summary>
/// The attribute names are hidden strings, and some begin with a digit, which no XML name may,
/// so they go into the file in XmlConvert's encoded form.
/// </summary>
file sealed class EncodedNameReader(XmlReader reader)
{
    public XmlNodeType MoveToContent() => reader.MoveToContent();

    public string? GetAttribute(string name) => reader.GetAttribute(XmlConvert.EncodeLocalName(name));
}

/// <summary>
/// Mirrors EncodedNameReader for writing, so a name written here is found by the reader under the
/// same encoded form.
/// </summary>
file sealed class EncodedNameWriter(XmlWriter writer)
{
    public void WriteAttributeString(string name, string value) =>
        writer.WriteAttributeString(XmlConvert.EncodeLocalName(name), value);
}

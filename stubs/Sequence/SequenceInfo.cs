// Replacement for the maker's sequence file reader (ZenriVel.Sequence). It reads a plain XML
// form of its own (see README):
//   <sequence saveFileVersion="14" totalCentiseconds="4500" musicFilename="song.mp3" preview="Yard"/>
// A sequence without musicFilename is an animation. Read problems go into the LORResult.
using System.Xml.Linq;
using ZenriVel.DotNetShared;
using ZenriVel.DotNetShared.NameIdCollection;

namespace ZenriVel.Sequence;

public interface ISequenceInfo
{
    long TotalCentiseconds { get; }
    object? Preview { get; }
    bool IsAnimation { get; }
    string MediaFile { get; }
    LORResult Result { get; }
}

public class SequenceInfo : ISequenceInfo
{
    public SequenceInfo(string filepath, LORResult result)
    {
        Result = result;
        try
        {
            var root = XDocument.Load(filepath).Root!;
            if (root.Name != "sequence")
                throw new FormatException($"Root element is <{root.Name}>, not <sequence>.");
            TotalCentiseconds = long.Parse((string?)root.Attribute("totalCentiseconds") ?? "0");
            MediaFile = (string?)root.Attribute("musicFilename") ?? string.Empty;
            var preview = (string?)root.Attribute("preview");
            if (!string.IsNullOrEmpty(preview))
                Preview = new SharedObjectBase(preview, preview);
        }
        catch (Exception e)
        {
            result.AddError($"{Path.GetFileName(filepath)}: {e.Message}");
        }
    }

    public long TotalCentiseconds { get; }
    public object? Preview { get; }
    public bool IsAnimation => string.IsNullOrEmpty(MediaFile);
    public string MediaFile { get; } = string.Empty;
    public LORResult Result { get; }
}

/// <summary>Older sequence files (saveFileVersion below 14) share the same form.</summary>
public sealed class LegacySequenceInfo : SequenceInfo
{
    public LegacySequenceInfo(string filepath, LORResult result) : base(filepath, result)
    {
    }
}

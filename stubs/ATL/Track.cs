// Replacement for the audio tag library ATL (not served): reads the pictures embedded in an
// MP3 file's ID3v2 tag (APIC frames); a file without any gives an empty list.
using System.Text;

namespace ATL;

public sealed class PictureInfo
{
    public PictureInfo(byte[] pictureData)
    {
        PictureData = pictureData;
    }

    public byte[] PictureData { get; }
}

public sealed class Track
{
    /// <summary>
    /// Unlike ATL, which reads pictures from the tags of many audio formats, this stub reads only
    /// an ID3v2 tag at the very start of the file and only its APIC frames, so other files give no
    /// pictures.
    /// </summary>
    public Track(string path, IProgress<float>? progress = null, bool load = true)
    {
        using var stream = File.OpenRead(path);
        var header = new byte[10];
        if (stream.Read(header, 0, 10) != 10 || Encoding.ASCII.GetString(header, 0, 3) != "ID3")
            return;
        var version = header[3];
        var tag = new byte[Synchsafe(header, 6)];
        var length = stream.Read(tag, 0, tag.Length);
        var position = 0;
        while (position + 10 <= length && tag[position] != 0)
        {
            var id = Encoding.ASCII.GetString(tag, position, 4);
            var size = version >= 4 ? Synchsafe(tag, position + 4) : (tag[position + 4] << 24) | (tag[position + 5] << 16) | (tag[position + 6] << 8) | tag[position + 7];
            var start = position + 10;
            if (size <= 0 || start + size > length)
                break;
            if (id == "APIC")
                EmbeddedPictures.Add(new PictureInfo(ReadPicture(tag.AsSpan(start, size))));
            position = start + size;
        }
    }

    public List<PictureInfo> EmbeddedPictures { get; } = new();

    private static int Synchsafe(byte[] data, int offset) =>
        (data[offset] << 21) | (data[offset + 1] << 14) | (data[offset + 2] << 7) | data[offset + 3];

    /// <summary>APIC: encoding byte, MIME type, picture type byte, description, picture data.</summary>
    private static byte[] ReadPicture(ReadOnlySpan<byte> frame)
    {
        var encoding = frame[0];
        var index = frame[1..].IndexOf((byte)0) + 2;
        index++;
        if (encoding is 1 or 2)
        {
            while (index + 1 < frame.Length && (frame[index] != 0 || frame[index + 1] != 0))
                index += 2;
            index += 2;
        }
        else
        {
            index += frame[index..].IndexOf((byte)0) + 1;
        }

        return frame[Math.Min(index, frame.Length)..].ToArray();
    }
}

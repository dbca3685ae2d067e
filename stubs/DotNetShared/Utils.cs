// Replacement for the maker's small helpers (ZenriVel.DotNetShared): clamping, collection,
// BCD/nibble and file-type helpers.
namespace ZenriVel.DotNetShared
{
    public enum LorWebDownloadPage
    {
        LORNetworkSpeeds
    }

    public static class MathUtils
    {
        public static int Clamp(int value, int min, int max) => Math.Min(Math.Max(value, min), max);
    }

    public static class ByteExtensions
    {
        public static byte NibbleLower(this byte value) => (byte)(value & 0x0f);

        public static byte NibbleUpper(this byte value) => (byte)(value >> 4);

        public static int BcdToInt(this byte value) => (value >> 4) * 10 + (value & 0x0f);

        public static byte ByteToBcd(this int value) => (byte)((value / 10 % 10) << 4 | value % 10);
    }

    public enum SequenceFileGeneration
    {
        Unknown,
        New,
        Legacy,
        Fseq2
    }

    public static class FileUtils
    {
        private static readonly string[] VideoExtensions = { ".mp4", ".avi", ".wmv", ".mov", ".mkv", ".mpg", ".mpeg" };

        public static bool IsSequenceFile(string filepath) =>
            Path.GetExtension(filepath).ToLowerInvariant() is ".lms" or ".las" or ".loredit" or ".fseq";

        public static bool IsVideoFile(this string? filepath) =>
            !string.IsNullOrEmpty(filepath) && VideoExtensions.Contains(Path.GetExtension(filepath).ToLowerInvariant());

        /// <summary>
        /// An FSEQ header gives Fseq2; an XML sequence whose saveFileVersion is below 14 is Legacy;
        /// anything else is read as New, so a broken file reports its errors when it is read.
        /// </summary>
        public static SequenceFileGeneration GetSequenceFileGeneration(string filepath)
        {
            using var stream = File.OpenRead(filepath);
            var head = new byte[4];
            if (stream.Read(head, 0, head.Length) == 4 && head[0] == 'P' && head[1] == 'S' && head[2] == 'E' && head[3] == 'Q')
                return SequenceFileGeneration.Fseq2;
            stream.Position = 0;
            try
            {
                using var reader = System.Xml.XmlReader.Create(stream);
                reader.MoveToContent();
                return int.TryParse(reader.GetAttribute("saveFileVersion"), out var version) && version < 14
                    ? SequenceFileGeneration.Legacy
                    : SequenceFileGeneration.New;
            }
            catch (System.Xml.XmlException)
            {
                return SequenceFileGeneration.New;
            }
        }
    }
}

namespace ZenriVel
{
    /// <summary>Collection helpers of the maker's library, visible in all of its namespaces.</summary>
    public static class CollectionExtensions
    {
        /// <summary>Index of the first item that matches, or -1.</summary>
        public static int IndexOf<T>(this IEnumerable<T> items, Func<T, bool> match)
        {
            var index = 0;
            foreach (var item in items)
            {
                if (match(item))
                    return index;
                index++;
            }

            return -1;
        }

        /// <summary>Replaces the target's content with the items.</summary>
        public static void CopyTo<T>(this IEnumerable<T> items, ICollection<T> target)
        {
            var copy = items.ToList();
            target.Clear();
            foreach (var item in copy)
                target.Add(item);
        }
    }
}

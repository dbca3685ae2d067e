/*
 * Captures a sequence file's full path, file name without extension, containing folder and last
 * write time once at construction, together with its metadata, as a read-only record.
 */
namespace ZenriVel.Tray.Sequences;

public class RecentSequenceEntry
{
    private readonly string _FullPath;
    private readonly string _ShortName;
    private readonly string _FolderName;
    private readonly DateTime _LastModifiedLocalTime;
    private readonly SequenceMeta _Meta;

    public RecentSequenceEntry(string fullPath, SequenceMeta meta)
    {
        _FullPath = fullPath;
        _ShortName = Path.GetFileNameWithoutExtension(fullPath);
        // GetDirectoryName can return null, for example for a root path, and the coalesce turns
        // that into an empty string.
        _FolderName = Path.GetDirectoryName(fullPath) ?? string.Empty;
        // The file time is read once here and not refreshed, so later edits to the file are not
        // reflected.
        _LastModifiedLocalTime = File.GetLastWriteTime(fullPath);
        _Meta = meta;
    }

    public string FullPath => _FullPath;
    public string ShortName => _ShortName;
    public string FolderName => _FolderName;
    public DateTime LastModifiedLocalTime => _LastModifiedLocalTime;
    public SequenceMeta Meta => _Meta;
}

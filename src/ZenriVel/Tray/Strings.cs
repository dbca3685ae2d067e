/*
 * Keeps fixed texts in one place: three error sentences about the OSC listen address and its port,
 * then five warnings whose braced names are placeholders that the logger fills from its arguments
 * in order.
 */
namespace ZenriVel.Tray;

/// <summary>
/// The tray's own message texts; the warnings are log message templates.
/// </summary>
public static class Strings
{
    public const string ErrorEmptyOscAddress = "You need to enter an IP address to listen on if OSC is enabled.";
    public const string ErrorInvalidOscAddress = "The IP address is not valid.";
    public const string ErrorPortIsAlreadyInUse = "That port is already in use.";
    /// <summary>
    /// The only warning with no placeholder, so it needs no argument.
    /// </summary>
    public const string Warning_FailedToWatchSequences = "Failed to watch sequence files.";
    public const string Warning_FailedToWatchForSequenceFileChangesAtDirectory = "Failed to watch for sequence file changes at {Directory}.";
    public const string Warning_FailedToCalculateFileHash = "Failed to calculate the hash of {Filepath}.";
    public const string Warning_FileChangeTrackingError = "File change tracking failed at {Directory}: {Message}";
    public const string Warning_FailedToStartWhatchingSequenceFilesAtPath = "Failed to start watching sequence files at {Path}.";
}

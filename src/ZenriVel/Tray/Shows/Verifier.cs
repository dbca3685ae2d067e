/*
 * Runs a queue of checks against one Show and collects what they report. PerformChecks queues four
 * checks and then runs them one at a time. Each check receives the Verifier, so it can queue
 * further checks through AddChecker or EnqueueCheck and report findings through AddResult.
 * EnqueueCheck refuses a check equal to one already queued or done, so equal checks run once per
 * Verifier. Warning and error results are also raised through ResultAdded as they arrive, on the
 * thread running PerformChecks.
 */
using Activation;
using CheckCore;
using OldMcp;
using PostInstall;
using ShowContent;

namespace ZenriVel.Tray.Shows;

public class Verifier
{
    /// <summary>
    /// Pending checks in first-in first-out order; together with _checksDone it spots duplicates by
    /// the checks' own equality.
    /// </summary>
    private readonly Queue<ShowCheckBase> _checks = new();
    private readonly HashSet<ShowCheckBase> _checksDone = new();
    private readonly Show _show;
    private readonly List<VResult> _results = new();

    public const int MSG_NUM_NO_ERRORS_OR_WARNINGS = 1;
    public const int MSG_NUM_VERIFICATION_CANCELLED = 2;
    public const int MSG_NUM_LOR_NOT_INSTALLED = 3;
    public const int MSG_NUM_NO_APP_PATH_REG_ENTRY = 4;
    public const int MSG_NUM_NO_APP_PATH = 5;
    public const int MSG_NUM_VERIFIER_NOT_RUNNING_FROM_APP_PATH = 6;
    public const int MSG_NUM_NO_APP_FILE = 7;
    public const int MSG_NUM_LOR_NOT_LICENSED = 8;
    public const int MSG_NUM_NO_WMP = 9;
    public const int MSG_NUM_NO_USER_DATA_PATH_REG_ENTRY = 10;
    public const int MSG_NUM_NO_USER_DATA_PATH = 11;
    public const int MSG_NUM_NO_NON_MEDIA_PATH_REG_ENTRY = 12;
    public const int MSG_NUM_NO_NON_MEDIA_PATH = 13;
    public const int MSG_NUM_NO_MEDIA_PATH_REG_ENTRY = 14;
    public const int MSG_NUM_NO_MEDIA_PATH = 15;
    public const int MSG_NUM_APP_FILE_UNEXPECTED_VERSION = 16;
    public const int MSG_NUM_NO_WEEKLY_SCHEDULE_FILE = 17;
    public const int MSG_NUM_NO_YEARLY_SCHEDULE_FILE = 18;
    public const int MSG_NUM_CAL_SCHED_UNSUPPORTED = 19;
    public const int MSG_NUM_NO_SHOW_SCHEDULED = 20;
    public const int MSG_NUM_NO_SHOW_FILE = 21;
    public const int MSG_NUM_CANNOT_LOAD_SHOW_FILE = 22;
    public const int MSG_NUM_NO_SEQUENCE_FILE = 23;
    public const int MSG_NUM_CANNOT_LOAD_SEQUENCE = 24;
    public const int MSG_NUM_SHOW_HAS_NO_SEQUENCES = 25;
    public const int MSG_NUM_NO_MEDIA_FILE = 26;
    public const int MSG_NUM_SEQUENCE_CHANNEL_CONFLICT = 27;
    public const int MSG_NUM_CHANNEL_COMPLETELY_OFF = 28;
    public const int MSG_NUM_SEQUENCE_COMPLETELY_OFF = 29;
    public const int MSG_NUM_CHANNEL_MISSING_SETTINGS = 30;
    public const int MSG_NUM_CHANNEL_USES_UNDEFINED_NETWORK = 31;
    public const int MSG_NUM_CHANNEL_LENGTH_CONFLICT = 32;
    public const int MSG_NUM_MUSICAL_SEQ_IN_NONAUDIO_SECTION = 33;
    public const int MSG_NUM_UNSUPPORTED_SUBSEQUENCE = 34;
    public const int MSG_UNSUPPORTED_BACKGROUND_SEQS = 35;
    public const int MSG_UNSUPPORTED_STARTUP_SEQUENCES = 36;
    public const int MSG_UNSUPPORTED_SHUTDOWN_SEQUENCES = 37;
    public const int MSG_UNSUPPORTED_TRIGGERS = 38;
    public const int MSG_NUM_TOO_MANY_TRACKS = 39;
    public const int MSG_NUM_SHELL_COMMANDS_UNSUPPORTED = 40;
    public const int MSG_NUM_NO_SHELL_COMMAND_MAP = 41;
    public const int MSG_NUM_SHELL_COMMAND_NOT_SET = 42;
    public const int MSG_NUM_INTERSEQUENCE_CONFLICT = 43;
    public const int MSG_NUM_OLD_MCP_ENABLED = 44;
    public const int MSG_NUM_SEQUENCE_BLOB_CHANNEL_CONFLICT = 45;
    public const int MSG_NUM_BLOB_CHANNEL_CONFLICT = 46;
    public const int MSG_NUM_INTERSEQUENCE_BLOBBER_CONFLICT = 47;
    public const int MSG_NUM_INTERSEQUENCE_CHANNEL_BLOBBER_CONFLICT = 48;
    public const int MSG_NUM_BLOBBER_USES_UNDEFINED_NETWORK = 49;
    public const int MSG_NUM_UNSUPPORTED_INTENSITY_BLOBS = 50;
    public const int MSG_TRIGGER_NETWORK_UNDEFINED = 53;
    public const int MSG_TRIGGER_NETWORK_ENHANCED = 54;
    public const int MSG_PLAYBACK_CHECK_ERROR = 55;
    public const int MSG_PLAYBACK_CHECK_WARNING = 56;
    public const int MSG_PLAYBACK_FILE_REFRESH = 57;

    /// <summary>
    /// Raised only for Warning and Error results; results of other severities are stored without
    /// notice.
    /// </summary>
    public event EventHandler<VResult>? ResultAdded;

    public Verifier(Show show)
    {
        _show = show;
    }

    /// <summary>
    /// Counts distinct finished checks; after a cancel this is lower than the number queued.
    /// </summary>
    public int ChecksPerformed => _checksDone.Count;

    public void PerformChecks(IProgress<int> progress, CancellationToken cancellationToken)
    {
        EnqueueCheck(new ActivationCheck());
        EnqueueCheck(new PostInstallCheck());
        EnqueueCheck(new OldMcpCheck());
        EnqueueCheck(new ShowContentCheck(_show));
        // Cancellation is tested only between checks, so a running check finishes and the rest of
        // the queue is left unrun.
        while (_checks.Count > 0
               && !cancellationToken.IsCancellationRequested)
        {
            var check = _checks.Dequeue();
            check.Check(this);
            _checksDone.Add(check);

            // Reports the percentage of known checks that are finished, recomputed each pass
            // because checks can add more. With 1 done and 3 waiting it reports 25; if that check
            // had queued two more, it would report 1*100/6 = 16, so progress can go down. The
            // denominator is at least 1 because the check just run is in _checksDone.
            progress.Report(_checksDone.Count * 100 / (_checksDone.Count + _checks.Count));
        }
    }

    internal void EnqueueCheck(ShowCheckBase check)
    {
        // Both collections are searched, so a check equal to one already run is dropped rather
        // than rerun, even after it has left the queue.
        if (!_checks.Contains(check) && !_checksDone.Contains(check))
            _checks.Enqueue(check);
    }

    internal void AddChecker(ShowCheckBase check) => EnqueueCheck(check);

    internal void AddResult(VResult? result)
    {
        // A check may pass null when it has nothing to report; that is ignored and nothing is
        // stored or raised.
        if (result is null)
            return;

        _results.Add(result);
        if (result.Severity is ResultSeverity.Warning or ResultSeverity.Error)
            ResultAdded?.Invoke(this, result);
    }
}

/*
 * Checks one show sequence: first that its file exists on disk, then runs a playback-file
 * pre-check on it and reports at most one result, picked in priority order of errors, a required
 * rebuild, then warnings. Each result's details begin with a [SEQUENCE] line holding the file
 * path, and a clean pre-check adds nothing.
 */
using System.IO;
using System.Text;
using ZenriVel.DotNetShared;
using ZenriVel.PlayerLib;
using ZenriVel.Tray.Models;

namespace ZenriVel.Tray.Shows;

internal class VCheckSequenceFileExists : VCheckBase
{
    public VCheckSequenceFileExists(Sequence sequence) : base(CheckIdPrefix.CIDP_SEQUENCE_FILE_EXISTS, sequence.Filepath)
    {
        Sequence = sequence;
    }

    public Sequence Sequence { get; }

    public override string Description => $"Sequence file existence: {Sequence.Filepath}";

    public override void Check(Verifier verifier)
    {
        // A missing file returns early, so the pre-check is never asked about a path that isn't
        // there.
        if (!File.Exists(Sequence.Filepath))
        {
            var details = new StringBuilder();
            details.AppendLine($"[SEQUENCE]: {Sequence.Filepath}");
            var result = new VResult(ResultSeverity.Error, CheckId.Code.CIDB_SEQUENCE_FILE_NOT_FOUND)
            {
                Summary = "Sequence file does not exist",
                Details = details.ToString()
            };
            verifier.AddResult(result);
            return;
        }

        // Verify sequence playback file
        PlaybackFilePreCheckResult check = verifier.PlaybackFileService.PreCheckPlaybackFile(PlaybackFileOptions.ForShow(Sequence.Filepath));

        // Errors take priority over everything else: a pre-check with one error and two warnings
        // produces only this error result.
        if (check.ErrorCount > 0)
        {
            StringBuilder details = new StringBuilder();
            details.AppendLine($"[SEQUENCE]: {Sequence.Filepath}");
            details.AppendLine($"[ERROR]: {check.AllErrors}");
            VResult result = new VResult(ResultSeverity.Error, CheckId.Code.CIDB_PLAYBACK_PRECHECK_FAILED)
            {
                Summary = "Error while checking playback file",
                Details = details.ToString()
            };
            verifier.AddResult(result);
            return;
        }

        // A required rebuild is reported as a warning, not an error, and it hides any warnings the
        // pre-check also found.
        if (check.IsCreateRequired)
        {
            StringBuilder details = new StringBuilder();
            details.AppendLine($"[SEQUENCE]: {Sequence.Filepath}");
            details.AppendLine($"[REASON]: {check.CreateReason}");
            VResult result = new VResult(ResultSeverity.Warning, CheckId.Code.CIDB_PLAYBACK_PRECHECK_UPDATED)
            {
                Summary = "Playback file will be refreshed",
                Details = details.ToString()
            };
            verifier.AddResult(result);
            return;
        }

        // Reached only with zero errors and no rebuild required; if WarningCount is also zero, the
        // method ends without adding a result.
        if (check.WarningCount > 0)
        {
            StringBuilder details = new StringBuilder();
            details.AppendLine($"[SEQUENCE]: {Sequence.Filepath}");
            details.AppendLine($"[WARNING]: {check.AllWarnings}");
            VResult result = new VResult(ResultSeverity.Warning, CheckId.Code.CIDB_PLAYBACK_PRECHECK_WARNING)
            {
                Summary = "Warning while checking playback file",
                Details = details.ToString()
            };
            verifier.AddResult(result);
            return;
        }
    }
}

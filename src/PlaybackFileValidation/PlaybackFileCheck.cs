/*
 * Checks one sequence's playback file and reports the outcome to a Verifier. It first confirms the
 * file exists on disk, then runs a playback-file pre-check and turns the outcome into at most one
 * result. The checks run in a fixed order, and the method returns after the first one that adds a
 * result, so a missing file or pre-check errors hide any refresh or warning findings. Each result
 * carries a severity, a message number, a summary and details whose first line names the file
 * path.
 */
using ZenriVel.PlayerLib;
using ZenriVel.Tray.Shows;
using Ncy3vDLLjwyQvguCMA14;
using System.IO;
using System.Text;

namespace PlaybackFileValidation
{
    internal class PlaybackFileCheck : ShowCheck
    {
        private readonly Sequence sequence;

        public Sequence GetSequence()
        {
            return sequence;
        }

        /// <summary>
        /// The description is a looked-up text followed by the sequence's file path.
        /// </summary>
        public override string Description => MlsRuuLRL9dtERIoqTKV.TextLookup.AVILR4vmWGF(-443397066 ^ -443388922) + sequence.Filepath;

        public override void Check(Verifier verifier)
        {
            if (!File.Exists(sequence.Filepath))
            {
                StringBuilder details = new StringBuilder();
                details.AppendLine(MlsRuuLRL9dtERIoqTKV.TextLookup.AVILR4vmWGF(unchecked(-820481774 + -665636688) ^ -1486112096) + sequence.Filepath);
                VResult result = new(ResultSeverity.Error, Verifier.MSG_NUM_NO_SEQUENCE_FILE) { Summary = MlsRuuLRL9dtERIoqTKV.TextLookup.AVILR4vmWGF(-699710655 ^ -699702489), Details = details.ToString() };
                verifier.AddResult(result);
                return;
            }

            // The pre-check runs only once the file is known to exist, with options built for show
            // playback from the same path.
            var preCheck = PlaybackFileService.PreCheckPlaybackFile(PlaybackFileOptions.ForShow(sequence.Filepath));

            if (preCheck.ErrorCount > 0)
            {
                StringBuilder details = new StringBuilder();
                details.AppendLine(MlsRuuLRL9dtERIoqTKV.TextLookup.AVILR4vmWGF(~-539227590 ^ 539225767) + sequence.Filepath);
                details.AppendLine(MlsRuuLRL9dtERIoqTKV.TextLookup.AVILR4vmWGF(unchecked(-1270511429 + 578965962) ^ -691551971) + preCheck.AllErrors);
                VResult result = new(ResultSeverity.Error, Verifier.MSG_PLAYBACK_CHECK_ERROR) { Summary = MlsRuuLRL9dtERIoqTKV.TextLookup.AVILR4vmWGF(-2081573385 >> 6 ^ -32532875), Details = details.ToString() };

                verifier.AddResult(result);
                return;
            }

            // This is reached only with zero pre-check errors. A required re-create becomes a
            // Warning with the pre-check's stated reason, and the method returns before the
            // warning count is examined.
            if (preCheck.IsCreateRequired)
            {
                StringBuilder details = new StringBuilder();
                details.AppendLine(MlsRuuLRL9dtERIoqTKV.TextLookup.AVILR4vmWGF(14131993 ^ 14137467) + sequence.Filepath);
                details.AppendLine(MlsRuuLRL9dtERIoqTKV.TextLookup.AVILR4vmWGF(1649489247 << 6 ^ -1806862550) + preCheck.CreateReason);
                VResult result = new(ResultSeverity.Warning, Verifier.MSG_PLAYBACK_FILE_REFRESH) { Summary = MlsRuuLRL9dtERIoqTKV.TextLookup.AVILR4vmWGF(362153153 ^ 362161603), Details = details.ToString() };

                verifier.AddResult(result);
                return;
            }

            // This is the last case: warnings with no errors and no re-create needed. When no
            // branch matches, no result is added at all.
            if (preCheck.WarningCount > 0)
            {
                StringBuilder details = new StringBuilder();
                details.AppendLine(MlsRuuLRL9dtERIoqTKV.TextLookup.AVILR4vmWGF(639138741 ^ 639131863) + sequence.Filepath);
                details.AppendLine(MlsRuuLRL9dtERIoqTKV.TextLookup.AVILR4vmWGF(-147678910 ^ -147671034) + preCheck.AllWarnings);
                VResult result = new(ResultSeverity.Warning, Verifier.MSG_PLAYBACK_CHECK_WARNING) { Summary = MlsRuuLRL9dtERIoqTKV.TextLookup.AVILR4vmWGF(356584911 ^ 356592785), Details = details.ToString() };

                verifier.AddResult(result);
            }
        }
    }
}

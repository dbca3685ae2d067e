/*
 * Defines five verification checks that each report problems by adding Error or Warning VResult
 * entries, each with a message number, to a Verifier from their Check method. Two of them also
 * queue further checks with verifier.AddChecker. The show content check queues a SequenceFileCheck
 * for each sequence whose metadata reads cleanly. The post-install check queues FileVersionCheck
 * entries for launcher sequence files once its registry test passes. Summary holds a short
 * message, while Details lists the paths, playlist type or network name behind it, and the checks
 * keep no state between runs beyond what they were constructed with.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ZenriVel.DotNetShared;
using ZenriVel.DotNetShared.Activation;
using ZenriVel.Tray.Shows;
using CheckCore;
using SequenceFile;
using ShowFileChecks;
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace Activation
{
    //
    // License.
    //
    class ActivationCheck : ShowCheckBase
    {
        /// <summary>
        /// Passes null as the second base argument, unlike the sequence-based checks, which pass a
        /// file path, since this check is not tied to any file.
        /// </summary>
        public ActivationCheck() : base(CheckIDPrefix.CIDP_LICENSE, null)
        {
        }

        public override string Description => "License Verification";

        public override void Check(Verifier verifier)
        {
            // Only the not-activated case produces a result; an activated application adds nothing
            // to the verifier.
            if (!LORActivation.Instance.IsActivated)
            {
                VResult result = new(ResultSeverity.Error, 8)
                {
                    Summary = "The application is not activated!"
                };
                verifier.AddResult(result);
            }
        }
    }
}

namespace ShowContent
{
    //
    // Startup Playlist
    //
    class ShowContentCheck : ShowCheckBase
    {
        /// <summary>
        /// The show whose five playlists are walked; it also supplies the file path given to the
        /// base class and the name used in Description.
        /// </summary>
        private readonly Show _show;
        /// <summary>
        /// The show must be non-null, because its Filepath is read in the base constructor call
        /// before the body runs.
        /// </summary>
        public ShowContentCheck(Show show) : base(CheckIDPrefix.CIDP_LOAD_SHOW_FILE, show.Filepath)
        {
            _show = show;
        }

        public Show GetShow() => _show;

        /// <summary>
        /// A null show name falls back to an empty string, giving just "Startup Playlist: ".
        /// </summary>
        public override string Description => "Startup Playlist: " + (GetShow().Name ?? string.Empty);
        /// <summary>
        /// Playlists are checked in a fixed order, and the bool says whether media is required:
        /// true for Startup, Musical and Shutdown, false for Background and Animation.
        /// </summary>
        public override void Check(Verifier verifier)
        {
            // Check background media sequences.
            //
            CheckPlaylistSequences(verifier, GetShow().Background, false, "Background");

            // Start media sequences
            //
            CheckPlaylistSequences(verifier, GetShow().Startup, true, "Startup");

            // Animation sequences
            //
            CheckPlaylistSequences(verifier, GetShow().Animation, false, "Animation");

            // Musical playlist sequences
            //
            CheckPlaylistSequences(verifier, GetShow().Musical, true, "Musical");

            // Stop media sequences
            //
            CheckPlaylistSequences(verifier, GetShow().Shutdown, true, "Shutdown");
        }

        /// <summary>
        /// Checks every listed sequence first, then the optional cleanup sequence, which is stored
        /// only as a path.
        /// </summary>
        private static void CheckPlaylistSequences(Verifier verifier, Playlist playlist, bool mediaRequired, string playlistType)
        {
            foreach (var sequence in playlist.Sequences)
            {
                CheckSingleSequence(verifier, sequence, playlistType, mediaRequired);
            }
            if (!string.IsNullOrEmpty(playlist.CleanupSequenceFilepath))
            {
                // Wraps the cleanup path in a Sequence so it passes through the same checks as the
                // listed sequences, with the same playlist type and media rule.
                Sequence seq = new(playlist.CleanupSequenceFilepath);
                CheckSingleSequence(verifier, seq, playlistType, mediaRequired);
            }
        }

        /// <summary>
        /// Steps run in order: read errors end the check; otherwise a playback check is queued, and
        /// then either the media file is tested or the animation flag is checked, depending on
        /// mediaRequired.
        /// </summary>
        private static void CheckSingleSequence(Verifier verifier, Sequence sequence, string playlistType, bool mediaRequired)
        {
            // A non-empty ReadErrors means the metadata could not be read, so one Error is
            // reported and no playback check is queued, because the later steps depend on Meta.
            if (!string.IsNullOrEmpty(sequence.Meta.ReadErrors))
            {
                // Error on read of this file.
                //
                StringBuilder errorsReported = new();
                errorsReported.AppendLine("  Sequence Used: " + sequence.Filepath);
                errorsReported.AppendLine("  Playlist Type: " + playlistType);
                errorsReported.AppendLine("  Errors: " + sequence.Meta.ReadErrors);
                VResult result = new(ResultSeverity.Error, Verifier.MSG_NUM_CANNOT_LOAD_SEQUENCE)
                {
                    Summary = "Sequence read error!",
                    Details = errorsReported.ToString()
                };
                verifier.AddResult(result);
                return;
            }

            // Queued on the verifier rather than run here, so the playback checks for this file
            // are reported as their own check.
            verifier.AddChecker(new SequenceFileCheck(sequence));

            // Now checks that the media file for this sequence is present from meta - only needed if media playlist
            //
            if (mediaRequired)
            {
                // An empty media path skips the existence test, so a media sequence with no media
                // recorded produces no result from this step.
                if (!string.IsNullOrEmpty(sequence.Meta.MediaFilepath))
                {
                    if (!File.Exists(sequence.Meta.MediaFilepath))
                    {
                        StringBuilder errorsReported = new();
                        errorsReported.AppendLine("  Sequence Used: " + sequence.Filepath);
                        errorsReported.AppendLine("  Media File: " + sequence.Meta.MediaFilepath);
                        errorsReported.AppendLine("  Playlist Type: " + playlistType);
                        VResult result = new(ResultSeverity.Error, Verifier.MSG_NUM_NO_MEDIA_FILE)
                        {
                            Summary = "Media file missing!",
                            Details = errorsReported.ToString()
                        };
                        verifier.AddResult(result);
                        return;
                    }
                }
            }
            else if (!sequence.Meta.IsAnimation)
            {
                // No media required - warning about setting animation flag.
                //
                StringBuilder errorsReported = new();
                errorsReported.AppendLine("  Sequence Used: " + sequence.Filepath);
                errorsReported.AppendLine("  Playlist Type: " + playlistType);
                VResult result = new(ResultSeverity.Warning, Verifier.MSG_NUM_MUSICAL_SEQ_IN_NONAUDIO_SECTION)
                {
                    Summary = "Sequence not animation.",
                    Details = errorsReported.ToString()
                };
                verifier.AddResult(result);
            }
        }
    }
}

namespace OldMcp
{
    //
    // Old MCP
    //
    class OldMcpCheck : ShowCheckBase
    {
        public OldMcpCheck() : base(CheckIDPrefix.CIDP_OLD_MCP, null)
        {
        }

        public override string Description => "MCP Check";
        public override void Check(Verifier verifier)
        {
            // Walks network indices from 0 to TotalLorNetworks minus one, asking the preferences
            // singleton for each network's info.
            for (int np = 0; np < NetworkPreferences.Instance.TotalLorNetworks; np++)
            {
                NetworkPrefLOR? info = NetworkPreferences.Instance.GetLorNetworkInfo(np);
                // Null info and undefined networks are skipped; each defined network with OldMCP
                // set adds its own Warning, so two such networks give two results.
                if (info != null && info.IsDefined && info.OldMCP)
                {
                    VResult result = new(ResultSeverity.Warning, Verifier.MSG_NUM_OLD_MCP_ENABLED)
                    {
                        Summary = "MCP is set to old version.",
                        Details = info.Name
                    };
                    verifier.AddResult(result);
                }
            }
        }
    }
}

namespace PostInstall
{
    //
    // Launcher
    //
    class PostInstallCheck : ShowCheckBase
    {
        public PostInstallCheck() : base(CheckIDPrefix.CIDP_POST_INSTALL, null)
        {
        }

        public override string Description => "Launcher files are setup correctly";
        public override void Check(Verifier verifier)
        {
            // The registry test comes first; if it fails, a single Error is reported and none of
            // the file version checks are queued.
            if (!ZenriVel.DotNetShared.PostInstall.VerifyRegistryUpToDate(true))
            {
                VResult result = new(ResultSeverity.Error, Verifier.MSG_NUM_LOR_NOT_INSTALLED)
                {
                    Summary = "Registry may be out of date - run Setup.exe again to update?"
                };
                verifier.AddResult(result);
                return;
            }

            // Queues one FileVersionCheck per launcher sequence file; these entries leave
            // ExpectedVersion at whatever FileVersionCheck uses by default.
            verifier.AddChecker(new FileVersionCheck("WinEvent.lsq"));
            verifier.AddChecker(new FileVersionCheck("WinMidi.lsq"));
            verifier.AddChecker(new FileVersionCheck("WinAnyCD.lsq"));
            verifier.AddChecker(new FileVersionCheck("WinRandomCD.lsq"));
            verifier.AddChecker(new FileVersionCheck("WinRandomDirectory.lsq"));

            // Some entries set ExpectedVersion explicitly, all to the same string, while the
            // others keep the default.
            verifier.AddChecker(new FileVersionCheck("LorCaptureFpp_FPPMulti_First1MinuteOnly_AllOptionsOff.lsq") { ExpectedVersion = "EXPECTED_VERSION" });
            verifier.AddChecker(new FileVersionCheck("LorDownload_FPPMulti_AllOptionsOff.lsq") { ExpectedVersion = "EXPECTED_VERSION" });
            verifier.AddChecker(new FileVersionCheck("WinMidi_DontPassConfigUnit.lsq") { ExpectedVersion = "EXPECTED_VERSION" });
            verifier.AddChecker(new FileVersionCheck("WinMidi_DontPressAnyKey.lsq"));
            verifier.AddChecker(new FileVersionCheck("WinMidi_DontPressAnyKey_DontPassConfigUnit.lsq"));
            verifier.AddChecker(new FileVersionCheck("WinMidi_DontPressEscape.lsq"));
            verifier.AddChecker(new FileVersionCheck("WinMidi_DontPressEscape_DontPassConfigUnit.lsq"));
            verifier.AddChecker(new FileVersionCheck("WinMidi_DontPressEscape_DontPressAnyKey.lsq"));
            verifier.AddChecker(new FileVersionCheck("WinMidi_DontPressEscape_DontPressAnyKey_DontPassConfigUnit.lsq"));
            verifier.AddChecker(new FileVersionCheck("WinMidi_First10MinuteOnly_AllOptionsOff.lsq"));
            verifier.AddChecker(new FileVersionCheck("WinMidi_First10MinuteOnly_AllOptionsOff_DontPassConfigUnit.lsq"));
            verifier.AddChecker(new FileVersionCheck("WinMidi_First10MinuteOnly_AllOptionsOff_DontPressAnyKey.lsq") { ExpectedVersion = "EXPECTED_VERSION" });
            verifier.AddChecker(new FileVersionCheck("WinMidi_First10MinuteOnly_AllOptionsOff_DontPressAnyKey_DontPassConfigUnit.lsq") { ExpectedVersion = "EXPECTED_VERSION" });
        }
    }
}

namespace SequenceFile
{
    //
    // Player
    //
    class SequenceFileCheck : ShowCheckBase
    {
        /// <summary>
        /// The sequence under test; its path is also passed to the base class and shown in
        /// Description.
        /// </summary>
        private readonly Sequence _sequence;
        public SequenceFileCheck(Sequence sequence) : base(CheckIDPrefix.CIDP_SEQUENCE_FILE_EXISTS, sequence.Filepath)
        {
            _sequence = sequence;
        }

        public Sequence GetSequence() => _sequence;
        public override string Description => "Sequence Playback: " + GetSequence().Filepath;

        public override void Check(Verifier verifier)
        {
            // A missing file ends the check with one Error, and the playback pre-check is not
            // attempted.
            if (!File.Exists(GetSequence().Filepath))
            {
                StringBuilder errorsReported = new();
                errorsReported.AppendLine("Specified sequence does not exist: " + GetSequence().Filepath);
                VResult result = new(ResultSeverity.Error, Verifier.MSG_NUM_NO_SEQUENCE_FILE)
                {
                    Summary = "Sequence not found.",
                    Details = errorsReported.ToString()
                };
                verifier.AddResult(result);
                return;
            }

            // Pre-check results are tested in priority order: errors, then regeneration needed,
            // then warnings. Only the first matching case is reported, because each earlier branch
            // returns.
            var preCheck = ZenriVel.PlayerLib.PlaybackFileFactory.PreCheckShowPlaybackFile(GetSequence().Filepath);
            if (preCheck.ErrorCount > 0)
            {
                StringBuilder errorsReported = new();
                errorsReported.AppendLine("Playback error for sequence: " + GetSequence().Filepath);
                errorsReported.AppendLine("Error: " + preCheck.AllErrors);
                VResult result = new(ResultSeverity.Error, Verifier.MSG_PLAYBACK_CHECK_ERROR)
                {
                    Summary = "Playback pre-check error.",
                    Details = errorsReported.ToString()
                };
                verifier.AddResult(result);
                return;
            }

            // Regeneration hides pre-check warnings; for example, a file with two warnings that
            // also needs regeneration yields only this Warning.
            if (preCheck.CreatePlaybackRequired)
            {
                StringBuilder errorsReported = new();
                errorsReported.AppendLine("Sequence requires regeneration for playback: " + GetSequence().Filepath);
                errorsReported.AppendLine("Reason: " + preCheck.CreateReason);
                VResult result = new(ResultSeverity.Warning, Verifier.MSG_PLAYBACK_FILE_REFRESH)
                {
                    Summary = "Order change regeneration required.",
                    Details = errorsReported.ToString()
                };
                verifier.AddResult(result);
                return;
            }

            // Reached only when the file exists, the pre-check found no errors and no regeneration
            // is required.
            if (preCheck.WarningCount > 0)
            {
                StringBuilder errorsReported = new();
                errorsReported.AppendLine("Playback warning for sequence: " + GetSequence().Filepath);
                errorsReported.AppendLine("Warning: " + preCheck.AllWarnings);
                VResult result = new(ResultSeverity.Warning, Verifier.MSG_PLAYBACK_CHECK_WARNING)
                {
                    Summary = "Playback pre-check warning.",
                    Details = errorsReported.ToString()
                };
                verifier.AddResult(result);
            }
        }
    }
}

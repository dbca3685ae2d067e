using ZenriVel.DotNetShared;
using ZenriVel.DotNetShared.NameIdCollection;
using ZenriVel.DotNetShared.Shows;
using ZenriVel.Preview;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;

namespace ZenriVel.Tray.Shows
{
    /// <summary>
    /// Loads a show file and performs all non-hardware dependant checks on it.
    /// </summary>
    internal class VCheckLoadShowFile : VCheckBase
    {
        const int MinutesPerDay = (24 * 60);

        private enum QueueType
        {
            Main,
            Background
        };

        private record PreviewEntry(string PreviewId, QueueType QueueType, string Filename, string Section);
        private readonly List<PreviewEntry> previewIds = [];
        /// <summary>
        /// Remembers the last timecode reserved for each file. A file listed again at the same
        /// timecode is skipped, so it does not report an overlap with itself.
        /// </summary>
        private readonly Dictionary<string,TimeSpan> timecodeByFilepath = [];
        /// <summary>
        /// Each slot holds the filepath that reserved that minute of the day, or null if the minute
        /// is free. The array is never cleared, so reservations carry over between runs of Check on
        /// the same instance.
        /// </summary>
        private readonly string[] timecodeFileUsage = new string[MinutesPerDay];

        public VCheckLoadShowFile(Show show) : base(CheckIdPrefix.CIDP_LOAD_SHOW_FILE, show.Name)
        {
            Show = show;
        }

        public Show Show { get; }

        public override string Description => "Load show file: " + (Show.Name ?? "<unnamed>");

        public override void Check(Verifier verifier)
        {
            // Only previewIds is reset here. The timecode maps keep their entries from any earlier
            // call.
            previewIds.Clear();
            QueueType queuePass1;
            string[] ids;

            // Disabled and Standard startup are always allowed. Any other startup type needs the
            // same license capability as interactive groups.
            if (Show.StartupType != ShowStartupType.Disabled && Show.StartupType != ShowStartupType.Standard && verifier.LORActivation.SupportsShowInteractiveGroups == false)
            {
                verifier.AddResult(new VResult(ResultSeverity.Error, 38)
                {
                    Summary = "Startup Options",
                    Details = "Not supported at this license level: " + Show.StartupType.ToString()
                });
            }

            // The sunrise and sunset rule only fires when at least one schedule entry uses
            // relative times at its start or end and no latitude or longitude is set.
            if (Show.ScheduleEntries.Any(s => s.StartTimeType == ScheduleTimeType.RelativeSunrise || s.StartTimeType == ScheduleTimeType.RelativeSunset || s.EndTimeType == ScheduleTimeType.RelativeSunrise || s.EndTimeType == ScheduleTimeType.RelativeSunset) && !verifier.HasGeoLocation)
            {
                verifier.AddResult(new VResult(ResultSeverity.Error, 63)
                {
                    Summary = "Schedule",
                    Details = "'Relative to Sunrise' and 'Relative to Sunset' require entries for Latitude and Longitude in Settings > Misc"
                });
            }


            // The first three playlists allow media. Animation and background pass false, so every
            // non-animation sequence in them draws the "musical file" warning.
            AddPlaylistChecks(verifier, Show.Startup, true, "startup", QueueType.Main);
            AddPlaylistChecks(verifier, Show.Musical, true, "main", QueueType.Main);
            AddPlaylistChecks(verifier, Show.Shutdown, true, "shutdown", QueueType.Main);

            if (Show.InteractiveGroups.Count > 0)
            {
                if (verifier.LORActivation.SupportsShowInteractiveGroups)
                {
                    foreach (InteractiveGroup interactiveGroup in Show.InteractiveGroups)
                    {
                        // Magic Toy sequences are not supposed to have media. Can lead to false errors,
                        // so lets just turn it off for magic toy.
                        bool surpressAudioWarnings = interactiveGroup.Type != InteractiveGroupType.MagicToy;
                        foreach (TriggeredSequences trigger in interactiveGroup.TriggeredSequences)
                        {
                            AddPlaylistChecks(verifier, trigger.Playlist, surpressAudioWarnings, "interactive", QueueType.Main);
                        }
                    }
                }
                else
                {
                    verifier.AddResult(new VResult(ResultSeverity.Error, 38)
                    {
                        Summary = "Interactive Groups",
                        Details = string.Join(Environment.NewLine, Show.InteractiveGroups.Select(ig => ig.Name))
                    });
                }
            }

            // A concurrent animation playlist runs alongside the main queue. It is treated as
            // background, which skips its timecode check and requires it to have a preview of its
            // own.
            queuePass1 = Show.Animation.PlaybackOrder switch
            {
                PlaybackOrder.Concurrent => QueueType.Background,
                _ => QueueType.Main
            };

            AddPlaylistChecks(verifier, Show.Animation, false, "animation", queuePass1);

            if (Show.Background.Sequences.Count > 0)
            {
                // Background sequences need a special license.
                if (verifier.LORActivation.SupportsShowBackgroundSequences)
                {
                    AddPlaylistChecks(verifier, Show.Background, false, "background", QueueType.Background);
                }
                else
                {
                    verifier.AddResult(new VResult(ResultSeverity.Error, 35));
                }
            }


            // Make a unique list of all preview ids.
            ids = previewIds.Select(p => p.PreviewId).Where(id => !string.IsNullOrEmpty(id)).Distinct().ToArray();


            // Now check each unique id...
            foreach (string id in ids)
            {
                PreviewClass preview = PreviewCollections.Previews.FindById(id);
                if (preview != null)
                {
                    // Previews that cannot be found by id are silently skipped here and in the
                    // conflict loop below.
                    foreach (PropWarnings prob in preview.GetPropWarnings(true, verifier.LORActivation))
                    {
                        if (prob.Warnings.Count > 0)
                        {
                            verifier.AddResult(new VResult(ResultSeverity.Warning, 58)
                            {
                                Summary = "Preview: " + preview.Name + ", Prop: " + prob.Prop.Name,
                                Details = string.Join(Environment.NewLine, prob.Warnings)
                            });
                        }
                    }
                }
            }

            // Background sequences all need their own dedicated preview, because they each get their own exclusive renderer.
            // We need to test for that here.
            foreach (PreviewEntry backgroundone in previewIds.Where(p => !string.IsNullOrEmpty(p.PreviewId) && p.QueueType == QueueType.Background ).ToArray())
            {
                // Get the background sequence preview. 
                PreviewClass preview = PreviewCollections.Previews.FindById(backgroundone.PreviewId);
                if (preview != null)
                {
                    // When background sequences run, each one must have its own preview. They may not share any channels
                    // because the player  loads each one in its own context. So we should get the list of channels for this
                    // preview, and then see if any other preview also contains those same channels after the background
                    // sequences are in effect.
                    HashSet<ChannelStruct> myset = new HashSet<ChannelStruct>(preview.GetPhysicalChannels());

                    // Now see which of the previews for all the sequences we're playing also have
                    // theses channels.
                    foreach (string id in ids)
                    {
                        // Skip the background sequence's own preview.
                        if (id == backgroundone.PreviewId)
                            continue;

                        // Find it..
                        PreviewClass preview2 = PreviewCollections.Previews.FindById(id);
                        if (preview2 != null)
                            {
                            // Get its list of physical channels in the preview
                            HashSet<ChannelStruct> preview2chan = new HashSet<ChannelStruct>(preview2.GetPhysicalChannels());

                            // Remove all  of the ones that are not also in the background sequence preview.
                            preview2chan.IntersectWith(myset);

                            // If us and preview 2 have at least one channel in common, we have a problem.
                            if (preview2chan.Count > 0)
                            {
                                StringBuilder sb = new StringBuilder();

                                sb.AppendLine("[SEQUENCE]: " + backgroundone.Filename);
                                sb.AppendLine("[SECTION]: " + backgroundone.Section);
                                sb.AppendLine("[PREVIEW]: " + preview.Name);
                                sb.AppendLine("[CHANNEL]: " + preview2chan.First().ToString());
                                sb.AppendLine("[CONFLICTING PREVIEW]: " + preview2.Name);

                                VResult conflict = new VResult(ResultSeverity.Error, 43)
                                {
                                    Summary = "Channel in background sequence preview conflicts with a preview for another sequence.",
                                    Details = sb.ToString()
                                };

                                verifier.AddResult(conflict);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Helper to add one entire playlist, including its cleanup sequence.
        /// </summary>
        private void AddPlaylistChecks(Verifier verifier, Playlist playlist, bool musicalAllowed, string section, QueueType queueType)
        {
            foreach (var sequence in playlist.Sequences)
            {
                CheckSequence(verifier, sequence, section, musicalAllowed, queueType);
            }
            // A cleanup sequence is rebuilt from its path alone. It is checked under the same
            // section, media rule and queue as its playlist.
            if (playlist.CleanupSequence != null && !string.IsNullOrEmpty(playlist.CleanupSequence.Filepath))
            {
                // Its Meta comes from whatever this constructor loads. If Meta is null,
                // CheckSequence skips it.
                Sequence cleanup = new(playlist.CleanupSequence.Filepath);
                CheckSequence(verifier, cleanup, section, musicalAllowed, queueType);
            }
        }


        /// <summary>
        /// Common sequence check logic used for the main sequences and the cleanup sequences.
        /// </summary>
        private void CheckSequence(Verifier verifier, Sequence sequence, string section, bool musicalAllowed, VCheckLoadShowFile.QueueType queueType)
        {
            // Skip null entries.
            if (sequence.Meta == null)
                return;

            // A sequence with read errors gets only this error. The file-existence, media,
            // timecode and preview checks are all skipped for it.
            if (!string.IsNullOrEmpty(sequence.Meta.ReadErrors))
            {
                StringBuilder sb = new();
                sb.AppendLine("[SEQUENCE]: " + sequence.Filepath);
                sb.AppendLine("[SECTION]: " + section);
                sb.AppendLine("[ERROR]: " + sequence.Meta.ReadErrors);

                VResult result = new(ResultSeverity.Error, 24)
                {
                    Summary = "Cannot load sequence file",
                    Details = sb.ToString()
                };

                verifier.AddResult(result);
                return;
            }

            // File existence is queued as a separate check rather than tested inline.
            verifier.AddCheck(new VCheckSequenceFileExists(sequence));

            // Check the media file exists.
            if (musicalAllowed)
            {
                // If there is no media file, nothing to do.  But if there is, check if its a media playlist it is,
                // which we don't check, then check for one media file, if its an audio file. Note that audio might
                // be in a media file or it might not. All songs can have optional Dynamic Media specified, and
                // that's where media playlist stuff is and that's not checked here.  Here we just want to check
                // IF the .mp3 exists, which is what this code does.
                if (!string.IsNullOrEmpty(sequence.Meta.MediaFilepath))
                {
                    if (!File.Exists(sequence.Meta.MediaFilepath))
                    {
                        StringBuilder sb = new();
                        sb.AppendLine("[SEQUENCE]: " + sequence.Filepath);
                        sb.AppendLine("[MEDIA]: " + sequence.Meta.MediaFilepath);
                        sb.AppendLine("[SECTION]: " + section);

                        VResult noMedia = new VResult(ResultSeverity.Error, 26)
                        {
                            Summary = "Media file does not exist",
                            Details = sb.ToString()
                        };

                        verifier.AddResult(noMedia);
                    }
                }
            }
            else
            {
                // Check for a media file where none should be.
                if (!sequence.Meta.IsAnimation) // an fseq show by nature has no audio.  Do not need to check them.
                {
                    StringBuilder details = new();
                    details.AppendLine("[SEQUENCE]: " + sequence.Filepath);
                    details.AppendLine("[SECTION]: " + section);

                    VResult mediaWhereNot = new(ResultSeverity.Warning, 33)
                    {
                        Summary = "Musical file used in non-audio section of show",
                        Details = details.ToString()
                    };

                    verifier.AddResult(mediaWhereNot);
                }
            }


            // Check timecode overlap.
            // We need to walk all of the time code and then make sure we have it reserved.
            if (verifier.CheckTimeCodes && queueType == QueueType.Main) // Do not check time code for any sequences but musical ones.
            {
                // A zero or negative timecode counts as unset. Only values from zero up to but not
                // including 24 hours are placed on the minute map.
                if (sequence.Timecode <= TimeSpan.Zero)
                {
                    StringBuilder details = new();
                    details.AppendLine("[SEQUENCE]: " + sequence.Filepath);
                    details.AppendLine("[SECTION]: " + section);

                    VResult noTimecodes = new(ResultSeverity.Warning, 60)
                    {
                        Summary = "Time code not set",
                        Details = details.ToString()
                    };

                    verifier.AddResult(noTimecodes);
                }
                else if (sequence.Timecode.TotalMinutes >= MinutesPerDay)
                {
                    StringBuilder details = new();
                    details.AppendLine("[SEQUENCE]: " + sequence.Filepath);
                    details.AppendLine("[SECTION]: " + section);

                    VResult badTimecodes = new(ResultSeverity.Warning, 61)
                    {
                        Summary = "Time code is invalid",
                        Details = details.ToString()
                    };

                    verifier.AddResult(badTimecodes);
                }
                else
                {
                    // Check if we've already recorded the timecode for this one.
                    if (!timecodeByFilepath.TryGetValue(sequence.Filepath, out TimeSpan prevTimecode) || sequence.Timecode != prevTimecode)
                    {
                        //
                        // Calculate timecode start and end times to the nearest one-minute mark.. Now they schedule at one-minute
                        // granularity.
                        //

                        // record the times it occupies
                        int tcStart = (int)sequence.Timecode.TotalMinutes;
                        // Minutes are truncated, so the span is inclusive at both ends. A timecode
                        // of 10 minutes 30 seconds with a 2-minute duration ends at 12.5 minutes,
                        // so it reserves minutes 10, 11 and 12.
                        int tcEnd = (int)(sequence.Timecode + sequence.Meta.Duration).TotalMinutes;
                        // The first out-of-range or occupied minute reports once and stops the
                        // loop. Minutes already reserved before that point stay claimed by this
                        // file.
                        for (int i = tcStart; i <= tcEnd; i++)
                        {
                            // Check for out of bounds entries
                            if (i < 0 || i >= timecodeFileUsage.Length)
                            {
                                StringBuilder sb = new();
                                sb.AppendLine("[SEQUENCE]: " + sequence.Filepath);
                                sb.AppendLine("[SECTION]: " + section);

                                VResult beyond = new(ResultSeverity.Error, 61)
                                {
                                    Summary = "Time code for sequence extends beyond 24-hour limit",
                                    Details = sb.ToString()
                                };

                                verifier.AddResult(beyond);
                                break;
                            }

                            // If something else is already stored in that minute, we have an overlap problem.
                            if (timecodeFileUsage[i] != null)
                            {
                                StringBuilder sb = new();
                                sb.AppendLine("[SEQUENCE]: " + sequence.Filepath);
                                sb.AppendLine("[SECTION]: " + section);
                                sb.AppendLine("[CONFLICTING SEQUENCE]: " + timecodeFileUsage[i]);

                                VResult overlap = new(ResultSeverity.Error, 62)
                                {
                                    Summary = "Time code overlap",
                                    Details = sb.ToString()
                                };

                                verifier.AddResult(overlap);
                                break;
                            }

                            timecodeFileUsage[i] = sequence.Filepath;
                        }

                        // Record value for next time seen, in case same sequence file is referenced multiple
                        // times and spot seen is not only spot scheduled.
                        timecodeByFilepath[sequence.Filepath] = sequence.Timecode;
                    }
                }
            }

            // Now add the previewId to the preview list, and if this is a background
            // sequence, if this preview Id is already in use, we have a problem, so
            // do the test before adding the preview to the list.
            if (sequence.Meta.SequenceGeneration != SequenceFileGeneration.Fseq2)
                return; // no preview id to worry about

            string previewId = sequence.Meta.PreviewId;


            // Background files need their own preview.
            if (queueType == QueueType.Background)
            {
                // Preview ids are recorded in the order the sections are walked: startup, main,
                // shutdown, interactive, animation, then background. A background sequence
                // therefore conflicts with any earlier sequence that uses the same preview,
                // including another background one.
                PreviewEntry conflict = previewIds.FirstOrDefault(p => p.PreviewId == previewId);

                // PreviewEntry is a record, so default is null. Any match found here counts as a
                // conflict.
                if (conflict != default)
                {
                    // This preview clashes with another sequence's preview. We need to issue an error.
                    StringBuilder sb = new();
                    sb.AppendLine("[SEQUENCE]: " + sequence.Filepath);
                    sb.AppendLine("[SECTION]: " + section);
                    sb.AppendLine("[CONFLICTING SEQUENCE]: " + conflict.Filename);

                    VResult result = new VResult(ResultSeverity.Error, 59)
                    {
                        Summary = "Background sequences must have a unique preview",
                        Details = sb.ToString()
                    };

                    verifier.AddResult(result);
                    // The conflicting background entry is not added, so the later channel-overlap
                    // pass never sees it.
                    return;
                }
            }

            previewIds.Add(new PreviewEntry(previewId, queueType, sequence.Name, section));
        }
    }
}

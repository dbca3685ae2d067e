/*
 * Holds the observable display state for one sequence file: duration, preview name, media path and
 * name, existence flags, thumbnail and read errors. Both constructors start with empty strings and
 * both existence flags true, and the full constructor then calls Update. Update passes all of its
 * property writes to UIDispatcher.QueueAction at normal priority, so the new values may not be
 * visible yet when Update returns.
 */
using System;
using System.IO;

using CommunityToolkit.Mvvm.ComponentModel;

using ZenriVel.DotNetShared.NameIdCollection;
using ZenriVel.Sequence;
using ZenriVel.UI.Threading;

namespace ZenriVel.Tray.Sequences
{
    [ObservableObject]
    public sealed partial class SequenceMeta
    {
        private readonly string filepath;

        public SequenceMeta(string filepath)
        {
            PreviewName = string.Empty;
            MediaFilepath = string.Empty;
            MediaFileName = string.Empty;

            // Starting both flags as true keeps MediaFileMissing false until the first Update sets
            // the real values.
            FileExists = true;
            MediaFileExists = true;

            this.filepath = filepath;
        }

        public SequenceMeta(string filepath, ISequenceInfo sequenceInfo, string mediaFilepath, byte[] thumbnail)
        {
            PreviewName = string.Empty;
            MediaFilepath = string.Empty;
            MediaFileName = string.Empty;

            FileExists = true;
            MediaFileExists = true;

            this.filepath = filepath;

            Update(sequenceInfo, mediaFilepath, thumbnail);
        }

        [ObservableProperty]
        private TimeSpan duration;

        [ObservableProperty]
        private string previewName;

        [ObservableProperty]
        private string mediaFilepath;

        [ObservableProperty]
        private string mediaFileName;

        /// <summary>
        /// MediaFileMissing is computed from this field and MediaFileExists, so a change to either
        /// must raise its notification too.
        /// </summary>
        [NotifyPropertyChangedFor(nameof(MediaFileMissing))]
        [ObservableProperty]
        private bool isAnimation;

        [ObservableProperty]
        private bool fileExists;

        [NotifyPropertyChangedFor(nameof(MediaFileMissing))]
        [ObservableProperty]
        private bool mediaFileExists;

        [ObservableProperty]
        private byte[] thumbnail;

        [ObservableProperty]
        private string readErrors;

        public string Filepath => filepath;

        /// <summary>
        /// A missing media file counts only for non-animation sequences: an absent file with
        /// IsAnimation true gives false.
        /// </summary>
        public bool MediaFileMissing => !MediaFileExists && !IsAnimation;

        public void Update(ISequenceInfo sequenceInfo, string newMediaFilepath, byte[] newThumbnail)
        {
            UIDispatcher.QueueAction(() =>
            {
                // The sequence file's existence is checked again on every update.
                FileExists = File.Exists(Filepath);

                if (sequenceInfo != null)
                {
                    // Converts centiseconds to milliseconds, e.g. 1234 cs becomes 12340 ms, or
                    // 12.34 seconds.
                    Duration = TimeSpan.FromMilliseconds(sequenceInfo.TotalCentiseconds * 10);
                    PreviewName = ((SharedObjectBase)sequenceInfo.Preview)?.Name ?? string.Empty;
                    IsAnimation = sequenceInfo.IsAnimation;

                    ReadErrors = sequenceInfo.Result.AllErrors;

                    MediaFilepath = newMediaFilepath ?? string.Empty;
                    // A null path has already become empty here, and File.Exists returns false for
                    // an empty string.
                    MediaFileExists = File.Exists(MediaFilepath);
                    // An empty media path clears MediaFileName.
                    if (!string.IsNullOrEmpty(MediaFilepath))
                    {
                        MediaFileName = Path.GetFileNameWithoutExtension(MediaFilepath);
                    }
                    else
                    {
                        MediaFileName = string.Empty;
                    }
                }
                else
                {
                    // Without sequence info every field is reset, and since IsAnimation becomes
                    // false, MediaFileMissing turns true.
                    Duration = TimeSpan.Zero;
                    PreviewName = string.Empty;
                    IsAnimation = false;
                    ReadErrors = string.Empty;

                    MediaFilepath = string.Empty;
                    MediaFileName = string.Empty;
                    MediaFileExists = false;
                }

                // The thumbnail is replaced in both branches, even with null.
                Thumbnail = newThumbnail;
            }, UIDispatcherPriority.Normal);
        }
    }
}

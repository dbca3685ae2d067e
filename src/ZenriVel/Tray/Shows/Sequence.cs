/*
 * Wraps one sequence file as an observable object whose identity is its file path. The constructor
 * takes the name and metadata from that path, and callers set the observable playlist index and
 * start time. Equals and GetHashCode both compare the path ordinally and ignore case, so the type
 * works in sets and dictionaries.
 */
using ZenriVel.Tray.Sequences;
using System;
using System.Diagnostics;
using System.IO;
using System.Text.Json;

namespace ZenriVel.Tray.Shows
{
    [DebuggerDisplay("{Filepath}")]
    public sealed partial class Sequence : CommunityToolkit.Mvvm.ComponentModel.ObservableObject, IEquatable<Sequence>
    {
        /// <summary>
        /// Fixed at construction and used as the identity key.
        /// </summary>
        private readonly string _FilePath;
        private readonly string _Name;
        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        private TimeSpan _PlaylistStartTime;

        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        private int _PlaylistIndex;

        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        private SequenceMeta _Meta;

        public Sequence(string filepath)
        {
            _FilePath = filepath;
            // For example, "C:\Shows\Intro.fseq" gives "Intro".
            _Name = Path.GetFileNameWithoutExtension(filepath);
            _Meta = new SequenceMeta(filepath);
        }

        private object _Tag;

        /// <summary>Gets or sets the tag.</summary>
        /// <value>The tag.</value>
        public object Tag
        {
            get => _Tag;
            set => _Tag = value;
        }

        /// <summary>Gets the song filename.</summary>
        /// <value>The song filename.</value>
        public string Filepath { get => _FilePath; }

        /// <summary>Gets the name of the song.</summary>
        /// <value>The name of the song.</value>
        public string Name { get => _Name; }

        public bool Equals(Sequence other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // For example, "C:\Show\a.fseq" matches "c:\show\A.FSEQ".
            return Filepath.Equals(other.Filepath, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj) => Equals(obj as Sequence);

        /// <summary>
        /// Uses the same comparer as Equals, so equal instances always hash alike.
        /// </summary>
        public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(_FilePath);
    }
}

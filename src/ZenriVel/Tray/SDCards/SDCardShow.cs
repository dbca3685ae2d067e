using CommunityToolkit.Mvvm.ComponentModel;
using ZenriVel.UI.Properties;
using System.IO;

namespace ZenriVel.Tray.SDCards
{
    /// <summary>
    /// Represents a show available on a SD card.
    /// </summary>
    public partial class SDCardShow : ObservableObject
    {
        #region Member Variables
        private string mFilepath;
        private bool mExists;
        private readonly int mNumber;
        private readonly string mFilename;
        private readonly string mName;

        [ObservableProperty]
        private bool _isSelected;

        [ObservableProperty]
        private string _description = string.Empty;
        #endregion Member Variables

        #region Constructor
        /// <summary>
        /// Instantiate a new copy of <seealso cref="SDCardShow"/>
        /// </summary>
        /// <param name="number">The show number associated with this show.</param>
        public SDCardShow(int number)
        {
            mNumber = number;
            // The number is not checked, so -1 gives "show-1.lms".
            mFilename = $"show{number}.lms";
            mName = string.Format(Resources.SDCardShowName, number);
        }
        #endregion Constructor

        #region Public Properties
        /// <summary>
        /// Gets the number associated with this show.
        /// </summary>
        public int Number
        {
            get { return mNumber; }
        }
        /// <summary>
        /// Gets the default filename associated with this show.
        /// </summary>
        public string Filename
        {
            get { return mFilename; }
        }
        /// <summary>
        /// Gets the formatted name to represent the show.
        /// </summary>
        public string Name
        {
            get { return mName; }
        }
        /// <summary>
        /// Gets the full path to the show on the SD card.
        /// </summary>
        public string Filepath
        {
            get { return mFilepath; }
            // SetProperty raises change notification only when the value actually differs.
            private set { SetProperty(ref mFilepath, value); }
        }
        /// <summary>
        /// Gets if the show file exists on the SD card.
        /// </summary>
        public bool Exists
        {
            get { return mExists; }
            private set { SetProperty(ref mExists, value); }
        }
        #endregion Public Properties

        #region Public Methods
        /// <summary>
        /// Update the show information.
        /// </summary>
        /// <param name="path">The path to the data on the SD card.</param>
        internal void RefreshFileStatus(string path)
        {
            // A null or empty path leaves Filepath null instead of combining, since Path.Combine
            // throws on null. For example, "E:\" with show 3 gives "E:\show3.lms".
            Filepath = string.IsNullOrEmpty(path) ? null : Path.Combine(path, Filename);

            // Both values are reset first, so a removed card or a deleted file never keeps the
            // state from an earlier refresh.
            Exists = false;
            Description = string.Empty;

            if (!string.IsNullOrEmpty(Filepath))
            {
                var fi = new FileInfo(Filepath);
                // FileInfo.Exists is also false when the path names a directory.
                Exists = fi.Exists;

                // if it exists, set the description
                if (Exists)
                {
                    // LastWriteTime is in local time.
                    Description = string.Format(Resources.LastModifiedDate, fi.LastWriteTime);
                }
            }
        }
        #endregion Public Methods
    }
}

/*
 * Describes one sequence file by directory, file name and combined full path, built either from
 * separate parts with an index or by splitting a full path.
 */
namespace ZenriVel.Tray.SDCards
{
    public class SDSequenceFile
    {
        private readonly string filepath;
        private readonly int originalFileIndex;
        private readonly string filename;
        private readonly string fileDirectory;

        public SDSequenceFile(int fileIndex, string name, string path)
        {
            this.originalFileIndex = fileIndex;
            this.filename = name;
            this.fileDirectory = path;
            // Reads the fields set just above, so this must stay after them.
            this.filepath = System.IO.Path.Combine(FileDirectory, Filename);
        }
        
        public SDSequenceFile(string filepath)
        {
            this.filepath = filepath;
            // GetDirectoryName returns null for a root path, so the directory becomes empty; for
            // example "shows/a.seq" gives "shows" and "a.seq". Here the index is left at 0.
            this.fileDirectory = System.IO.Path.GetDirectoryName(filepath)??string.Empty;
            this.filename = System.IO.Path.GetFileName(filepath);
        }

        public string Filepath => this.filepath;
        public int OriginalFileIndex => this.originalFileIndex;
        public string Filename => this.filename;

        public string FileDirectory => this.fileDirectory;
    }
}

namespace ZenriVel.Tray.MobileComm
{
    /// <summary>
    /// One reply, keyed by the category and command it answers. The body is created once here and
    /// is always non-null.
    /// </summary>
    public class ResponseMessage
    {

        private readonly string CategoryN;
        private readonly string CommandN;
        private readonly ResponseItem ContentN;

        /// <summary>
        /// Category and command are stored exactly as given; neither is checked for null or empty.
        /// </summary>
        public ResponseMessage(string category, string command)
        {
            ContentN = new();
            CategoryN = category;
            CommandN = command;
        }

        public string Category => CategoryN;

        public string Command => CommandN;

        public ResponseItem Response => ContentN;

    }
}

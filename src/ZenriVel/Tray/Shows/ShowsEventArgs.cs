/*
 * Event arguments carrying shows, copied into a new list when constructed.
 */
namespace ZenriVel.Tray.Shows
{
    public sealed class ShowsEventArgs : EventArgs
    {
        private readonly List<Show> _shows;

        public ShowsEventArgs(IEnumerable<Show> shows)
        {
            _shows = new List<Show>(shows);
        }

        public List<Show> Shows => _shows;
    }
}

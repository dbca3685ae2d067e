/*
 * Pairs a category and command name with a fresh ResponseItem created per message; the names are
 * fixed at construction while the item's code and data stay mutable.
 */
namespace ZenriVel.Tray.MobileComm
{
    public class ResponseMessage
    {

        private readonly string _category;
        private readonly string _command;
        private readonly ResponseItem _response;

        public ResponseMessage(string category, string command)
        {
            _response = new();
            _category = category;
            _command = command;
        }

        public string Category => _category;

        public string Command => _command;

        public ResponseItem Response => _response;

    }
}

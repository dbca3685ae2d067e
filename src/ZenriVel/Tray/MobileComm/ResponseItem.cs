/*
 * Holds a response status, OK unless changed, and a keyed data payload.
 */
using System.Net;

namespace ZenriVel.Tray.MobileComm
{

    public class ResponseItem
    {


        public HttpStatusCode Code { get; set; } = HttpStatusCode.OK;

        public Dictionary<string, object> Data { get; } = new(1);

    }
}

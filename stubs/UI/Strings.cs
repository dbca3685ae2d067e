// Stand-in for the maker's UI strings (ZenriVel.UI.Strings).
namespace ZenriVel.UI;

public static class Strings
{
    public const string Tray_Rest_API_Server_Listening = "REST API server listening on port ";
}

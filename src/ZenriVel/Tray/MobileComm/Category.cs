/*
 * Fixed category name strings, each value matching its constant's name.
 */
namespace ZenriVel.Tray.MobileComm;

public class Category
{
    public const string General = "General";

    public const string Test = "Test";

    public const string Player = "Player";

    public const string Network = "Network";
}

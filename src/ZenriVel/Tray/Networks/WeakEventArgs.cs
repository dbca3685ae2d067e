namespace ZenriVel.Tray.Networks
{
}

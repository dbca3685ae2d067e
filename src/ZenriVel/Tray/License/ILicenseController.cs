/*
 * Gives license screens a store URL, a logger and the activation service.
 */
using ZenriVel.DotNetShared.Activation;

namespace ZenriVel.Tray.License
{
    public interface ILicenseController
    {
        string LORStoreUrl { get; }
        Microsoft.Extensions.Logging.ILogger Logger { get; }
        ILORActivation LORActivation { get; }
    }
}

/*
 * Exposes licensing data: the activation object, read from the bootstrap controller on each
 * access, and a store link looked up once at construction under the getRallerex key.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ZenriVel.DotNetShared.Activation;
using Microsoft.Extensions.Logging;

namespace ZenriVel.Tray.License
{

    public class LicenseController : ObservableObject, ILicenseController
    {

        private readonly IBootstrapController _bootstrapController;
        private readonly ILogger _logger;
        private readonly string _rallerexStoreUrl = "";

        public LicenseController(ILogger logger, IBootstrapController bootstrapController)
        {
            _logger = logger;
            _bootstrapController = bootstrapController;
            // A missing link becomes an empty string, so LORStoreUrl never returns null.
            _rallerexStoreUrl = BootstrapController.WebLinks.GetUrl("getRallerex") ?? string.Empty;
        }

        private IBootstrapController BootstrapController => _bootstrapController;

        public ILogger Logger => _logger;

        public ILORActivation LORActivation => BootstrapController.LORActivation;

        public string LORStoreUrl => _rallerexStoreUrl;

    }
}

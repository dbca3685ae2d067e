using CommunityToolkit.Mvvm.ComponentModel;
using ZenriVel.DotNetShared.Activation;
using Microsoft.Extensions.Logging;

namespace ZenriVel.Tray.License
{

    /// <summary>
    /// Exposes activation state and the store link, both taken from the bootstrap controller.
    /// </summary>
    public class LicenseController : ObservableObject, ILicenseController
    {

        private readonly IBootstrapController BootstrapControllerH;
        private readonly ILogger LoggerN;
        private readonly string RALLEREXStoreUrlV = "";

        public LicenseController(ILogger logger, IBootstrapController bootstrapController)
        {
            LoggerN = logger;
            BootstrapControllerH = bootstrapController;
            // The link is read once here, so later changes to the web links are not seen. A
            // missing link becomes an empty string.
            RALLEREXStoreUrlV = BootstrapController.WebLinks.GetUrl("getRallerex") ?? string.Empty;
        }

        private IBootstrapController BootstrapController => BootstrapControllerH;

        public ILogger Logger => LoggerN;

        public ILORActivation LORActivation => BootstrapController.LORActivation;

        public string LORStoreUrl => RALLEREXStoreUrlV;

    }
}

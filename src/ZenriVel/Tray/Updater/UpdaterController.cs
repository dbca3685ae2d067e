using Microsoft.Extensions.Logging;

namespace ZenriVel.Tray.Updater;

/// <summary>
/// Implements checking for updates.
/// </summary>
public sealed class UpdaterController
{
  private readonly ILogger<UpdaterController> logger;
  private readonly IBootstrapController bootstrapController;

  /// <summary>
  /// Ctor.
  /// </summary>
  /// <param name="logger">Logger.</param>
  /// <param name="bootstrapController">Bootstrap.</param>
  public UpdaterController(
    ILogger<UpdaterController> logger,
    IBootstrapController bootstrapController)
  {
    // Both dependencies are stored as given, without null checks. They are reached only through
    // the private Logger and BootstrapController properties.
    this.logger = logger;
    this.bootstrapController = bootstrapController;
  }

  #region Properties

  /// <summary>
  /// Exposes the logger.
  /// </summary>
  private ILogger<UpdaterController> Logger => logger;

  /// <summary>
  /// Exposes the getter.
  /// </summary>
  private IBootstrapController BootstrapController => bootstrapController;

  #endregion Properties
}

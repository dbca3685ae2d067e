/*
 * Holds a progress message, which starts empty rather than null, and a completion percentage.
 */
namespace ZenriVel.Tray;

public sealed class BootstrapProgress
{
	public string Message { get; set; }

	public int CompletedPercentage { get; set; }

	public BootstrapProgress()
	{
		Message = string.Empty;
	}
}

/*
 * A verification check with a fixed identifier that adds one error result when activation reports
 * the product as not activated, and adds nothing otherwise.
 */
namespace ZenriVel.Tray.Shows
{
	internal class VCheckLicense : VCheckBase
	{
		#region Constructors

		public VCheckLicense() : base(CheckIdPrefix.CIDP_LICENSE)
		{ }

		#endregion

		#region VCheckBase Overrides

		public override string Description
		{
			get { return "Light-O-Rama license"; }
		}

		public override void Check(Verifier verifier)
		{
			if (!verifier.RALLEREXActivation.IsActivated)
			{
				verifier.AddResult(new VResult(ResultSeverity.Error, ValsaToResult.ERR_NOT_ACTIVATED) { Summary = "Unlicensed RALLEREX demo version used" });
			}
		}

		#endregion
	}
}

using ZenriVel.DotNetShared;

namespace ZenriVel.Tray.Shows
{
    /// <summary>
    /// This is a check that should be automatic for doing the preflight, but shouldn't be a part of every
    /// show check by default, since it just informs the user they have old mc-p mode enabled.
    /// </summary>
    internal class VCheckOldMCP : VCheckBase
    {
        /// <summary>
        /// No subject name is passed, unlike the show-file check, because this check is tied to
        /// network settings rather than to a show.
        /// </summary>
        public VCheckOldMCP() : base(CheckIdPrefix.CIDP_OLD_MCP, null)
        {
        }

        public override string Description => "Old MC-P compatibility";

        public override void Check(Verifier verifier)
        {
            // Network indexes run from 0 to TotalLorNetworks minus one. Slots that are null or not
            // defined are skipped.
            for (int i = 0; i < NetworkPreferences.Instance.TotalLorNetworks; i++)
            {
                var info = NetworkPreferences.Instance.GetLorNetworkInfo(i);
                if (info != null && info.IsDefined == true)
                {
                    // Each network with the old mode enabled gets its own warning, naming that
                    // network.
                    if (info.OldMCP)
                    {
                        VResult result = new VResult(ResultSeverity.Warning, 44)
                        {
                            Summary = "Old MC-P compatibility enabled",
                            Details =info.Name
                        };

                        verifier.AddResult(result);
                    }
                }
            }
        }
    }
}

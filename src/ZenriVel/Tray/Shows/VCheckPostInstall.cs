/*
 * Verifies the installed application after setup. When the app service reports the post-install
 * step as incomplete, it records a single error result and stops. Otherwise it adds a
 * file-existence check to the verifier for each expected executable and library, and adds no
 * result of its own.
 */
namespace ZenriVel.Tray.Shows;

internal class VCheckPostInstall : VCheckBase
{
    /// <summary>
    /// Checks Light-O-Rama installation after it has run.
    /// </summary>
    public VCheckPostInstall() : base(CheckIdPrefix.CIDP_POST_INSTALL, null)
    {
    }

    public override string Description => "Light-O-Rama installation";

    public override void Check(Verifier verifier)
    {
        // The early return matters: the file checks below are added only once installation is
        // complete, so an incomplete install yields one error rather than one result per missing
        // file.
        if (!verifier.AppService.PostInstall.IsInstalled)
        {
            var result = new VResult(ResultSeverity.Error, CheckId.Code.CIDB_POST_INSTALL_INCOMPLETE)
            {
                Summary = "Light-O-Rama is not fully installed"
            };
            verifier.AddResult(result);
            return;
        }

        verifier.AddCheck(new VCheckAppFileExists("ServoDogUtility.exe"));
        verifier.AddCheck(new VCheckAppFileExists("LORSequencer.exe"));
        verifier.AddCheck(new VCheckAppFileExists("SSEdit.exe"));
        verifier.AddCheck(new VCheckAppFileExists("ValsaTo.Windows.exe"));

        // From here on, a few entries also set ExpectedVersion on the check; the others, like the
        // executables above, leave it unset.
        verifier.AddCheck(new VCheckAppFileExists("AdjMmsEng.dll") { ExpectedVersion = "9.2.3.1" });
        verifier.AddCheck(new VCheckAppFileExists("amp3dj.ocx") { ExpectedVersion = "6.1.1.0" });
        verifier.AddCheck(new VCheckAppFileExists("Asoedmms.ocx") { ExpectedVersion = "3.1.1.0" });
        verifier.AddCheck(new VCheckAppFileExists("DigitalIOX.ocx"));
        verifier.AddCheck(new VCheckAppFileExists("FTDIWrap.dll"));
        verifier.AddCheck(new VCheckAppFileExists("LComm.ocx"));
        verifier.AddCheck(new VCheckAppFileExists("LORActivation.dll"));
        verifier.AddCheck(new VCheckAppFileExists("LORChannelIO.ocx"));
        verifier.AddCheck(new VCheckAppFileExists("LORCommonUtils.dll"));
        verifier.AddCheck(new VCheckAppFileExists("LORSequence.dll"));
        verifier.AddCheck(new VCheckAppFileExists("LORXywrap.dll"));
        verifier.AddCheck(new VCheckAppFileExists("vbCOMHelp.dll"));
        verifier.AddCheck(new VCheckAppFileExists("VBCCR11.OCX") { ExpectedVersion = "1.1.0.25" });
        verifier.AddCheck(new VCheckAppFileExists("xerces-c_2_6.dll") { ExpectedVersion = "2.5.0.0" });
    }
}

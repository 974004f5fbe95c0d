/*
 * Switches the open project to another EPANET version: it loads version data into this report
 * builder, runs two upgrade steps against it, then confirms and saves.
 */
using System;
using PCSWMM;
using PCSWMM.EPANET;

internal class EpanetVersionSwitcher : ReportBuilder
{
    internal EpanetVersionSwitcher()
	{

    }

    public bool SwitchVersion(VEPANET targetVersion)
    {
        FormMain formMain = AppContext.MainForm;
        try
        {
            PCSWMM.EPANET.VEPANET vEPANETVersion;
            // Without a main form or project, the current version counts as EPANET2_2.
            if (formMain == null || formMain.ProjectFile == null)
            {
                vEPANETVersion = VEPANET.EPANET2_2;
            }
            else
            {
                vEPANETVersion = formMain.ProjectFile.EpanetVersion;
            }
            if (vEPANETVersion == targetVersion)
            {
                return true;
            }
            this.TopMargin(EngineWrapper.GetVersionCode(vEPANETVersion));
            this.Title(EngineWrapper.GetVersionName(targetVersion));
            // Both upgrade steps test this target code, so it must be set before they run.
            this.LeftMargin(EngineWrapper.GetVersionCode(targetVersion));
            (new LegacyOptionsUpgrade(this)).Execute();
            (new DdaDefaultStep(this)).Execute();
            return this.ConfirmAndSave();
        }
        catch (Exception ex)
        {
            // Any failure is shown in an error dialog and reported as false.
            AppHelpers.ShowErrorDialog(ex, null);
        }
        return false;
    }
}

/*
 * Points a calibration run at the project's own output file, and leaves the project's files in
 * place when asked to delete or move them.
 */
using PCSWMM.LyrProp;
using System;
using System.Windows.Forms;

internal class CustomNode : RunFiles
{
    internal CustomNode(CalibrationRun run) : base(run, 0)
    {
        this.ResetOutputPath();
    }

    protected override string ComputeOutputPath()
    {
        return AppContext.MainForm.ProjectFiles.OutputFilePath;
    }

    internal override void DeleteFiles()
    {
    }

    internal override void MoveOutputFile()
    {
    }
}

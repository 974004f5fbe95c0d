/// <summary>
/// Gives one calibration run a set of input, report and output file paths, moves that run's output
/// file into a second folder, and loads it to look up time series. The constructor builds all three
/// paths from the run's label and the id. MoveOutputFile then moves the output and repoints
/// OutputPath at the new location. LoadProjectFile reads the file at OutputPath, and FindTimeSeries
/// searches what was loaded. Each step relies on OutputPath as left by the step before it.
/// </summary>
internal class RunFiles
{
  private int id;
  private string reportPath;
  private string inputPath;
  private string outputPath;
  private PCSWMM.FileType projectFile;
  private CalibrationRun run;

  internal int Id
  {
    get { return this.id; }
    private set { this.id = value; }
  }

  internal string ReportPath
  {
    get { return this.reportPath; }
    private set { this.reportPath = value; }
  }

  internal string InputPath
  {
    get { return this.inputPath; }
    private set { this.inputPath = value; }
  }

  internal string OutputPath
  {
    get { return this.outputPath; }
    private set { this.outputPath = value; }
  }

  internal PCSWMM.FileType ProjectFile
  {
    get { return this.projectFile; }
    private set { this.projectFile = value; }
  }

  /// <summary>
  /// True only once LoadProjectFile has succeeded and the loaded file carries a function list.
  /// </summary>
  public bool HasFunctions() => this.ProjectFile != null && this.ProjectFile.Fns != null;

  internal RunFiles(CalibrationRun calibrationRun, int runId)
  {
    this.run = calibrationRun;
    this.Id = runId;
    this.BuildPaths();
  }

  private void BuildPaths()
  {
    FormMain formMain = AppContext.MainForm;
    // For example, label "A" and id 3 give the suffix "[A,3]", so the three paths end in
    // "[A,3].out", "[A,3].rpt" and "[A,3].inp" and share the same folder and prefix strings.
    string suffix = "[" + this.run.Label + "," + this.Id.ToString() + "]";
    this.OutputPath = formMain.gclass1_0.string_104 + formMain.gclass1_0.string_124 + (suffix + ".out");
    this.ReportPath = formMain.gclass1_0.string_104 + formMain.gclass1_0.string_124 + (suffix + ".rpt");
    this.InputPath = formMain.gclass1_0.string_104 + formMain.gclass1_0.string_124 + (suffix + ".inp");
  }

  internal void ResetOutputPath() => this.OutputPath = this.ComputeOutputPath();

  protected virtual string ComputeOutputPath()
  {
    FormMain formMain = AppContext.MainForm;
    // Keeps only the file name of the current output path and places it under string_106, the same
    // folder that MoveOutputFile moves the output into.
    return formMain.gclass1_0.string_106 + System.IO.Path.GetFileName(this.OutputPath);
  }

  internal virtual void DeleteFiles()
  {
    try
    {
      System.IO.File.Delete(this.InputPath);
      System.IO.File.Delete(this.ReportPath);
      // Any IO failure here is swallowed, so cleanup never stops the caller; a missing ".chi" file
      // beside the input is simply skipped.
      string path = System.IO.Path.ChangeExtension(this.InputPath, ".chi");
      if (System.IO.File.Exists(path))
        System.IO.File.Delete(path);
    }
    catch
    {
    }
  }

  internal void LoadProjectFile()
  {
    // When the output is missing or fails to load, ProjectFile keeps its previous value, which may
    // be null.
    if (!System.IO.File.Exists(this.OutputPath))
      return;
    PCSWMM.FileType fileType = PCSWMM.FileType.FromPath(this.OutputPath);
    if (!fileType.LoadContents(false))
      return;
    this.ProjectFile = fileType;
  }

  internal virtual void MoveOutputFile()
  {
    string reportPath;
    string outputPath;

    FormMain formMain = AppContext.MainForm;
    outputPath = this.OutputPath;
    reportPath = this.ReportPath;
    // With no output file, the message names the missing file. If a report exists, the user may
    // choose to have its text written to the main form's log.
    if (!System.IO.File.Exists(outputPath))
    {
      string message = string.Format(Localizer2.GetLocalizedString("1905"), (object) System.IO.Path.GetFileName(outputPath));
      if (System.IO.File.Exists(reportPath))
      {
        message += Localizer2.GetLocalizedString("6271");
        if (FormMessage.ShowTextWithKindAndIcon(message, MessageButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) == PCSWMM.Utility.DlgResult.Yes)
          formMain.WriteLogMessage(AppHelpers.ReadTextFile(reportPath), System.IO.Path.GetFileName(reportPath));
      }
      else
        FormMessage.ShowTextWithIcon(message, System.Windows.Forms.MessageBoxIcon.Hand);
    }
    else
    {
      string targetPath = formMain.gclass1_0.string_106 + System.IO.Path.GetFileName(outputPath);
      // File.Move does not overwrite an existing file, so any file already at the target is
      // deleted first.
      if (System.IO.File.Exists(targetPath))
        System.IO.File.Delete(targetPath);
      try
      {
        System.IO.File.Move(outputPath, targetPath);
      }
      catch (System.Exception ex)
      {
        AppHelpers.ShowErrorDialog(ex, "Failed moving '" + outputPath + "' to '" + targetPath + "'.");
      }
      this.OutputPath = targetPath;
    }
  }

  internal PCSWMM.TimeSeriesType FindTimeSeries(GraphPropertiesState graphState)
  {
    PCSWMM.TimeSeriesType series = null;
    if (this.ProjectFile == null)
      return (PCSWMM.TimeSeriesType) null;
    PCSWMM.FunctionType function;
    // A series that was not yet loaded is returned only when EnsureLoaded succeeds and the series
    // then reports itself as loaded; otherwise the method returns null.
    if (this.ProjectFile.TryGetFunction(graphState.Category, graphState.TypeName, graphState.Units, out function) && function.TryGetLocation(graphState.Location, out series) && !series.IsLoaded && (!series.EnsureLoaded() || !series.IsLoaded))
      return (PCSWMM.TimeSeriesType) null;
    return series;
  }
}

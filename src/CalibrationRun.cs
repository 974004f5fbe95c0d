using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using PCSWMM;

internal class CalibrationRun
{
    internal const string PatternSuffix = " Pattern";
    private CalibrationManager manager;
    private TreeNode node;
    private List<RunFiles> runFiles;
    private RunFiles customRun;
    private string patternName;
    private RunFiles upperRun;
    private RunFiles lowerRun;
    private TimeSeriesType upperSeries;
    private TimeSeriesType lowerSeries;
    private TimeSeriesType baseSeries;
    internal float Percent;
    private float fraction;

    internal TreeNode Node
    {
      get { return this.node; }
      private set { this.node = value; }
    }

    internal string NodeText
    {
      get { return this.Node.Text; }
    }

    internal string PatternName
    {
      get { return this.patternName; }
      private set { this.patternName = value; }
    }

    internal string Label
    {
      get { return this.PatternName + "," + this.Node.Text; }
    }

    internal CalibrationRun(CalibrationManager manager, TreeNode node)
    {
      this.manager = manager;
      this.PatternName = node.Level != 2 ? node.Parent.Text : (node is LayerNode || node is RemovalNode ? node.Parent.Text : node.Parent.Text + CalibrationRun.PatternSuffix);
      this.Node = node;
      this.CreateRunFiles();
    }

    private void CreateRunFiles()
    {
      int num = this.manager.RealizationSize;
      
      this.runFiles = new List<RunFiles>();
      this.runFiles.Add(new RunFiles(this, -100));
      if (num == 8)
        this.runFiles.Add(new RunFiles(this, -75));
      if (num >= 4)
        this.runFiles.Add(new RunFiles(this, -50));
      if (num == 8)
        this.runFiles.Add(new RunFiles(this, -25));
      this.customRun = new CustomNode(this);
      this.runFiles.Add(customRun);
      if (num == 8)
        this.runFiles.Add(new RunFiles(this, 25));
      if (num >= 4)
        this.runFiles.Add(new RunFiles(this, 50));
      if (num == 8)
        this.runFiles.Add(new RunFiles(this, 75));
      this.runFiles.Add(new RunFiles(this, 100));
    }

    public override string ToString()
    {
      return this.Label;
    }

    internal void ResetPoints()
    {
      foreach (RunFiles run in this.runFiles)
        run.DeleteFiles();
    }

    internal void LoadPoints()
    {
      foreach (RunFiles run in this.runFiles)
        run.LoadProjectFile();
    }

    internal void SavePoints()
    {
      foreach (RunFiles run in this.runFiles)
        run.MoveOutputFile();
    }

    internal void ApplyAdjustment(TimeSeriesType series, float[] values)
    {
      for (int index = 0; index < series.Value.Length; ++index)
        series.Value[index] = this.AdjustValue(values[index], index);
    }

    internal float AdjustValue(float value, int index)
    {
      if (this.upperSeries != null && this.lowerSeries != null)
      {
        float num = this.lowerSeries.Value[index] + (this.upperSeries.Value[index] - this.lowerSeries.Value[index]) * this.fraction;
        if (this.lowerRun.Id < 0.0)
        {
          num -= this.upperSeries.Value[index];
          if (this.upperRun.Id < 0.0)
            num = num + this.upperSeries.Value[index] - this.baseSeries.Value[index];
        }
        else
        {
          num -= this.lowerSeries.Value[index];
          if (this.lowerRun.Id > 0.0)
            num = num + this.lowerSeries.Value[index] - this.baseSeries.Value[index];
        }
        value += num;
        return value;
      }
      return value;
    }

    internal void Evaluate(float percent, GraphPropertiesState graphState, System.Action progress, TimeSeriesType series, out bool bracketed, out bool interpolated)
    {
      interpolated = false;
      bracketed = false;
      this.Percent = percent;
      this.FindBracketingRuns();
      if (this.upperRun == null || this.lowerRun == null)
        return;
      if (this.upperRun.ProjectFile != null && this.lowerRun.ProjectFile != null)
      {
        bracketed = true;
        if (!this.LoadBaseSeries(graphState, progress) || this.baseSeries == null || (this.baseSeries.Value == null || series == null) || series.Value == null || this.baseSeries.Value.Length != series.Value.Length)
          return;
        this.upperSeries = this.upperRun.FindTimeSeries(graphState);
        progress();
        this.lowerSeries = this.lowerRun.FindTimeSeries(graphState);
        progress();
        if (this.upperSeries != null && this.lowerSeries != null && (this.upperSeries.Value != null && this.lowerSeries.Value != null) && this.upperSeries.Value.Length == this.lowerSeries.Value.Length && this.upperSeries.Value.Length == series.Value.Length)
        {
          if (this.lowerSeries.Value.Length != series.Value.Length)
            return;
          interpolated = true;
          this.fraction = (float) (((double) this.Percent * 100.0 - (double) this.lowerRun.Id) / ((double) this.upperRun.Id - (double) this.lowerRun.Id));
        }
        else
          interpolated = false;
      }
    }

    private bool LoadBaseSeries(GraphPropertiesState graphState, System.Action progress)
    {
      RunFiles run = this.FindCustomRun();
      this.baseSeries = run == null ? null : run.FindTimeSeries(graphState);
      progress();
      return this.baseSeries != null;
    }

    private RunFiles FindCustomRun()
    {
      for (int index = 0; index < this.runFiles.Count; ++index)
      {
        if (this.runFiles[index] is CustomNode)
          return this.runFiles[index];
      }
      return null;
    }

    private void FindBracketingRuns()
    {
      double num = this.Percent * 100f;
      this.upperRun = this.lowerRun = null;
      for (int index = 1; index < this.runFiles.Count; ++index)
      {
        if ((this.runFiles[index - 1].Id <= num && num < (double) this.runFiles[index].Id || this.runFiles[index - 1].Id < num && num <= (double) this.runFiles[index].Id) && (this.upperRun = this.runFiles[index]) != null)
        {
          this.lowerRun = this.runFiles[index - 1];
          break;
        }
      }
    }

    internal bool AllPointsResolved()
    {
      for (int index = 0; index < this.runFiles.Count; ++index)
      {
        if (!(this.runFiles[index] is CustomNode) && !this.WriteRunInput(this.runFiles[index].InputPath, (double) this.runFiles[index].Id))
          return false;
      }
      return true;
    }

    private bool WriteRunInput(string inputPath, double magnitude)
    {
      ShapeEdit2 edit = null;
      FormMain instance = AppContext.MainForm;
      TProject previousProject = instance.GetProject();
      try
      {
        UncertaintyAdjuster adjuster = new UncertaintyAdjuster(this.Node, magnitude);
        if (adjuster.SelectedNode() == null)
        {
          FormMessage.ShowText(Localizer2.GetLocalizedString("6280") + this.Node.Text);
          return false;
        }
        TProject project = this.CloneProject();
        if (project == null)
          return false;
        if (this.manager.isDirty)
          this.manager.ApplyNamesToProject(project);
        instance.SetProjectAndNotifyLayers(project);
        adjuster.Apply(project, out edit);
        new SwmmInputWriter(project, instance.Workspace.SwmmVersion).ShouldSkipLine(inputPath);
        if (instance.Workspace.SwmmVersion != SwmmVersions.SwmmVersion.SWMM5_2_4)
        {
          string settingsPath = Path.ChangeExtension(inputPath, ".chi");
          StreamWriter streamWriter = new StreamWriter(settingsPath, false, AppHelpers.DefaultEncoding());
          streamWriter.WriteLine("#PCSWMM project file");
          streamWriter.WriteLine("#Please do not edit");
          streamWriter.Close();
          new IniFile(settingsPath).WriteString("General", "SWMM5 Version", SwmmVersions.GetVersionName(instance.Workspace.SwmmVersion));
        }
        return true;
      }
      catch (System.Exception ex)
      {
        AppHelpers.ShowErrorDialog(ex, null);
        return false;
      }
      finally
      {
        instance.SetProjectAndNotifyLayers(previousProject);
        if (edit != null)
          edit.Apply();
      }
    }

    private TProject CloneProject()
    {
      FormMain instance = AppContext.MainForm;
      Dictionary<string, TObject> dictionary = instance.GetProject().Lists[22];
      try
      {
        instance.GetProject().Lists[22] = new Dictionary<string, TObject>();
        var project = (TProject)instance.GetProject().Clone();
        project.Lists[22] = dictionary;
        return project;
      }
      finally
      {
        instance.GetProject().Lists[22] = dictionary;
      }
    }

    internal bool HasMissingSeries()
    {
      for (int index = 0; index < this.runFiles.Count; ++index)
      {
        if (this.runFiles[index].ProjectFile == null)
          return true;
      }
      return false;
    }

    internal bool HasLoadedSeries()
    {
      int num = 0;
      for (int index = 0; index < this.runFiles.Count; ++index)
      {
        if (this.runFiles[index].ProjectFile == null)
          return false;
        ++num;
      }
      return num > 0;
    }

    internal void AddPointsToProject(List<int> indices)
    {
      FormMain instance = AppContext.MainForm;
      for (int index = 0; index < this.runFiles.Count; ++index)
      {
        if (!(this.runFiles[index] is CustomNode))
        {
          indices.Add(instance.Workspace.Scenarios.Count);
          instance.Workspace.Scenarios.Add(new ProjectScenario(this.runFiles[index].InputPath, false));
        }
      }
    }

    internal string GetPercentSummary()
    {
      string str = "Percent:";
      for (int index = 0; index < this.runFiles.Count; ++index)
        str = str + "\t" + this.runFiles[index].Id.ToString();
      return str;
    }

    internal void WriteAttribute(IniFile iniFile, ref int counter)
    {
      if (this.HasMissingSeries())
        return;
      iniFile.WriteString("Attributes", counter.ToString(), this.Label);
      counter = counter + 1;
    }

    internal bool CheckInputFiles()
    {
      for (int index = 0; index < this.runFiles.Count; ++index)
      {
        this.runFiles[index].ResetOutputPath();
        if (!File.Exists(this.runFiles[index].OutputPath))
          return false;
      }
      return this.runFiles.Count > 0;
    }

    internal TimeSeriesType GetSeries(GraphPropertiesState graphState, int index)
    {
      return index >= 0 && index < this.runFiles.Count ? this.runFiles[index].FindTimeSeries(graphState) : null;
    }

    internal void CopyPercents(ref float[] percents, int start)
    {
      for (int index = 0; index < this.runFiles.Count; ++index)
        percents[start++] = this.runFiles[index].Id;
    }

    internal void FillLocations(GraphPropertiesState graphState, FunctionType function)
    {
      function.Locations.Clear();
      TimeSeriesType timeSeriesType1 = this.runFiles[this.runFiles.Count - 1].FindTimeSeries(graphState);
      TimeSeriesType timeSeriesType2 = this.customRun.FindTimeSeries(graphState);
      TimeSeriesType timeSeriesType3 = this.runFiles[0].FindTimeSeries(graphState);
      TimeSeriesType[] timeSeriesTypeArray = new TimeSeriesType[3]
      {
        timeSeriesType1,
        timeSeriesType2,
        timeSeriesType3
      };
      function.Locations.AddRange((IEnumerable<TimeSeriesType>) timeSeriesTypeArray);
    }
}

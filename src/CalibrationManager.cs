internal class CalibrationManager
{
  internal const string AttributesKey = "Attributes";
  private const string RealizationSizeKey = "Realization Size";
  private FormMain formMain;
  internal System.Collections.Generic.List<CalibrationRun> runs;
  private int realizationSize;
  internal bool isDirty;
  internal int activeIndex;
  private System.Collections.Generic.Dictionary<string, string> selectedSubcatchments;
  private System.Collections.Generic.Dictionary<string, string> selectedNodes;
  private System.Collections.Generic.Dictionary<string, string> selectedLinks;
  private System.Collections.Generic.Dictionary<string, int> seriesTypeIndex;
  private System.Collections.Generic.Dictionary<string, PCSWMM.TimeSeriesType>[] seriesByType;
  private bool hasSelectedNames;
  private System.Collections.Generic.List<System.Windows.Forms.TreeNode> filteredNodes;
  private System.Collections.Generic.List<System.Windows.Forms.TreeNode> sourceNodes;

  internal int RealizationSize
  {
    get { return this.realizationSize; }
    private set { this.realizationSize = value; }
  }

  internal bool HasSelectedNames
  {
    get { return this.hasSelectedNames; }
    private set { this.hasSelectedNames = value; }
  }

  internal CalibrationManager()
  {
    this.formMain = AppContext.MainForm;
    this.RealizationSize = 2;
    this.isDirty = false;
    this.selectedSubcatchments = new System.Collections.Generic.Dictionary<string, string>((System.Collections.Generic.IEqualityComparer<string>) System.StringComparer.InvariantCultureIgnoreCase);
    this.selectedNodes = new System.Collections.Generic.Dictionary<string, string>((System.Collections.Generic.IEqualityComparer<string>) System.StringComparer.InvariantCultureIgnoreCase);
    this.selectedLinks = new System.Collections.Generic.Dictionary<string, string>((System.Collections.Generic.IEqualityComparer<string>) System.StringComparer.InvariantCultureIgnoreCase);
  }

  internal void ProcessRuns()
  {
    this.isDirty = false;
    try
    {
      AppHelpers.ShowWaitCursor();
      this.formMain.SetProgressBar(Localizer2.GetLocalizedString("6267"), this.runs.Count);
      for (int index = 0; index < this.runs.Count; ++index)
      {
        this.runs[index].LoadPoints();
        this.formMain.Step(index + 1);
      }
      this.formMain.CloseBar();
    }
    finally
    {
      AppHelpers.ResetCursor();
    }
  }

  private CalibrationRun AddRun(System.Windows.Forms.TreeNode treeNode)
  {
    CalibrationRun run = new CalibrationRun(this, treeNode);
    this.runs.Add(run);
    return run;
  }

  internal void ApplyNamesToProject(PCSWMM.TProject project)
  {
    if (project == null)
      return;
    project.ReportAllSub = false;
    project.SubNames.Clear();
    foreach (string current in this.selectedSubcatchments.Keys)
      project.SubNames.Add(current);
    project.ReportAllNodes = false;
    project.NodeNames.Clear();
    foreach (string current in this.selectedNodes.Keys)
      project.NodeNames.Add(current);
    project.ReportAllLinks = false;
    project.LinkNames.Clear();
    foreach (string current in this.selectedLinks.Keys)
      project.LinkNames.Add(current);
  }

  internal void LoadSourceTree(ProjectTreeView projectTree)
  {
    int num = 0;
    this.seriesTypeIndex = new System.Collections.Generic.Dictionary<string, int>((System.Collections.Generic.IEqualityComparer<string>) System.StringComparer.InvariantCultureIgnoreCase);
    foreach (System.Windows.Forms.TreeNode current1 in projectTree.Nodes)
    {
      foreach (System.Windows.Forms.TreeNode current2 in current1.Nodes)
      {
        foreach (System.Windows.Forms.TreeNode current3 in current2.Nodes)
        {
          if (!this.seriesTypeIndex.ContainsKey(current3.Text))
          {
            this.seriesTypeIndex.Add(current3.Text, num);
            ++num;
          }
        }
      }
    }
    System.Windows.Forms.TreeNode node = projectTree.Nodes[0];
    this.sourceNodes = new System.Collections.Generic.List<System.Windows.Forms.TreeNode>();
    foreach (System.Windows.Forms.TreeNode current in node.Nodes)
      this.sourceNodes.Add(current);
  }

  internal void FilterTree()
  {
    try
    {
      this.HasSelectedNames = false;
      this.selectedSubcatchments.Clear();
      this.selectedNodes.Clear();
      this.selectedLinks.Clear();
      this.CollectSeries();
      PCSWMM.FileType actFile = this.formMain.GetContext().GetSelectedFile();
      if (actFile.subNames == null)
        actFile.LoadObjectNames();
      this.filteredNodes = new System.Collections.Generic.List<System.Windows.Forms.TreeNode>();
      foreach (System.Windows.Forms.TreeNode treeNode1 in this.sourceNodes)
      {
        System.Windows.Forms.TreeNode treeNode2 = this.CloneNode(treeNode1);
        System.Collections.Generic.List<string> strList = actFile.GetObjectNames(treeNode1.Text);
        if (strList != null)
        {
          foreach (System.Windows.Forms.TreeNode current1 in treeNode1.Nodes)
          {
            if (this.seriesTypeIndex.ContainsKey(current1.Text))
            {
              int num1;
              this.seriesTypeIndex.TryGetValue(current1.Text, out num1);
              if (this.seriesByType[num1] != null && this.seriesByType[num1].Count != 0)
              {
                System.Windows.Forms.TreeNode treeNode3 = this.CloneNode(current1);
                for (int index = 0; index < strList.Count; ++index)
                {
                  string key1 = strList[index];
                  string key2 = key1 + " (obs)";
                  string key3 = key1 + "(obs)";
                  if (this.seriesByType[num1].ContainsKey(key1) || this.seriesByType[num1].ContainsKey(key2) || this.seriesByType[num1].ContainsKey(key3))
                  {
                    System.Windows.Forms.TreeNode node = new System.Windows.Forms.TreeNode();
                    node.Text = strList[index];
                    node.ImageKey = "Unselected";
                    node.SelectedImageKey = "Unselected";
                    node.Tag = (object) strList[index];
                    if (strList == actFile.subNames)
                    {
                      if (!this.selectedSubcatchments.ContainsKey(key1))
                        this.selectedSubcatchments.Add(key1, key1);
                    }
                    else if (strList == actFile.nodeNames)
                    {
                      if (!this.selectedNodes.ContainsKey(key1))
                        this.selectedNodes.Add(key1, key1);
                    }
                    else if (strList == actFile.linkNames && !this.selectedLinks.ContainsKey(key1))
                      this.selectedLinks.Add(key1, key1);
                    treeNode3.Nodes.Add(node);
                  }
                }
                if (treeNode3.Nodes.Count > 0)
                {
                  if (treeNode3.ImageKey == "Expanded")
                    treeNode3.Expand();
                  treeNode2.Nodes.Add(treeNode3);
                }
              }
            }
          }
          if (treeNode2.Nodes.Count > 0)
          {
            if (treeNode2.ImageKey == "Expanded")
              treeNode2.Expand();
            this.filteredNodes.Add(treeNode2);
          }
        }
      }
      this.HasSelectedNames = this.selectedSubcatchments.Count > 0 || this.selectedNodes.Count > 0 || this.selectedLinks.Count > 0;
    }
    catch (System.Exception ex)
    {
      AppHelpers.ShowErrorDialog(ex, (string) null);
    }
  }

  private System.Windows.Forms.TreeNode CloneNode(System.Windows.Forms.TreeNode treeNode)
  {
    return new System.Windows.Forms.TreeNode()
    {
      Text = treeNode.Text,
      ImageKey = treeNode.ImageKey,
      SelectedImageKey = treeNode.SelectedImageKey,
      Tag = treeNode.Tag
    };
  }

  private void CollectSeries()
  {
    this.seriesByType = new System.Collections.Generic.Dictionary<string, PCSWMM.TimeSeriesType>[this.seriesTypeIndex.Count];
    int index1 = 0;
    for (; index1 < this.seriesByType.Length; ++index1)
      this.seriesByType[index1] = new System.Collections.Generic.Dictionary<string, PCSWMM.TimeSeriesType>((System.Collections.Generic.IEqualityComparer<string>) System.StringComparer.InvariantCultureIgnoreCase);
    int index2 = 0;
    for (; index2 < this.formMain.GetContext().list_0.Count; ++index2)
    {
      PCSWMM.FileType file = this.formMain.GetContext().list_0[index2];
      if (this.formMain.Graph.method_171(file))
      {
        for (int index3 = 0; index3 < file.Fns.Count; ++index3)
        {
          PCSWMM.FunctionType fn = file.Fns[index3];
          string key;
          if (string.IsNullOrEmpty(fn.DataUnits))
            key = fn.Type;
          else
            key = fn.Type + " (" + fn.DataUnits + ")";
          if (this.seriesTypeIndex.ContainsKey(key))
          {
            int num;
            this.seriesTypeIndex.TryGetValue(key, out num);
            for (int index4 = 0; index4 < fn.Locations.Count; ++index4)
            {
              PCSWMM.TimeSeriesType ts = fn.Locations[index4];
              if (!this.seriesByType[num].ContainsKey(ts.ID))
                this.seriesByType[num].Add(ts.ID, ts);
            }
          }
        }
      }
    }
  }

  internal PCSWMM.TimeSeriesType GetSeries(string seriesType, string location)
  {
    PCSWMM.TimeSeriesType ts = (PCSWMM.TimeSeriesType) null;
    try
    {
      if (this.seriesTypeIndex != null && this.seriesTypeIndex.ContainsKey(seriesType))
      {
        int num1;
        this.seriesTypeIndex.TryGetValue(seriesType, out num1);
        if (this.seriesByType != null && this.seriesByType[num1] != null)
        {
          string key1 = location + " (obs)";
          string key2 = location + "(obs)";
          if (this.seriesByType[num1].ContainsKey(location))
          {
            this.seriesByType[num1].TryGetValue(location, out ts);
            if (!ts.IsLoaded)
              ts.EnsureLoaded();
          }
          else if (this.seriesByType[num1].ContainsKey(key1))
          {
            this.seriesByType[num1].TryGetValue(key1, out ts);
            if (!ts.IsLoaded)
              ts.EnsureLoaded();
          }
          else if (this.seriesByType[num1].ContainsKey(key2))
          {
            this.seriesByType[num1].TryGetValue(key2, out ts);
            if (!ts.IsLoaded)
              ts.EnsureLoaded();
          }
        }
      }
    }
    catch (System.Exception ex)
    {
      AppHelpers.ShowErrorDialog(ex, (string) null);
      ts = (PCSWMM.TimeSeriesType) null;
    }
    if (ts != null)
    {
      ts = ts.Clone();
      ts.ID = FormSensitivity.GetDataFolder();
    }
    return ts;
  }

  internal void PopulateTree(System.Windows.Forms.TreeNode treeNode, bool filtered)
  {
    treeNode.Nodes.Clear();
    if (filtered)
    {
      for (int index = 0; index < this.filteredNodes.Count; ++index)
        treeNode.Nodes.Add(this.filteredNodes[index]);
      treeNode.ExpandAll();
    }
    else
    {
      for (int index = 0; index < this.sourceNodes.Count; ++index)
        treeNode.Nodes.Add(this.sourceNodes[index]);
    }
    if (treeNode.Nodes.Count == 0)
    {
      treeNode.ImageKey = "Empty";
      treeNode.SelectedImageKey = "Empty";
    }
    else
    {
      treeNode.ImageKey = "File";
      treeNode.SelectedImageKey = "File";
    }
  }

  internal bool LoadRunsFromLog(System.Windows.Forms.TreeView treeView)
  {
    this.runs = new System.Collections.Generic.List<CalibrationRun>();
    IniFile iniFile = new IniFile(this.formMain.gclass1_0.string_106 + "SRTCLOG.txt");
    System.Collections.Generic.List<string> stringList = iniFile.ReadSectionLines(AttributesKey, 327670L);
    if (stringList != null && stringList.Count != 0)
    {
      this.RealizationSize = AppHelpers.ToIntOrZero(iniFile.ReadSetting("General", RealizationSizeKey, "2"));
      char[] chArray = new char[1]{ ',' };
      int index1 = 0;
      string[] parts;
      System.Windows.Forms.TreeNode treeNode;
      while (index1 < stringList.Count)
      {
        int num = stringList[index1].IndexOf('=');
        if (num > 0)
        {
          parts = stringList[index1].Substring(num + 1).Split(chArray, System.StringSplitOptions.RemoveEmptyEntries);
          if (this.FindNode(treeView, parts, out treeNode) && !this.AddRun(treeNode).CheckInputFiles())
            return false;
        }
        ++index1;
      }
      return this.runs.Count > 0;
    }
    return false;
  }

  private bool FindNode(System.Windows.Forms.TreeView treeView, string[] parts, out System.Windows.Forms.TreeNode treeNode)
  {
    treeNode = (System.Windows.Forms.TreeNode) null;
    if (parts != null && parts.Length == 2)
    {
      string strB = parts[0];
      if (strB.EndsWith(" Pattern"))
        strB = strB.Substring(0, strB.Length - " Pattern".Length);
      foreach (System.Windows.Forms.TreeNode current1 in treeView.Nodes)
      {
        foreach (System.Windows.Forms.TreeNode current2 in current1.Nodes)
        {
          if (current2.Nodes.Count == 0)
          {
            if (current2.Text == parts[1] && current1.Text == strB)
            {
              treeNode = current2;
              return true;
            }
          }
          else if (strB == current2.Text)
          {
            foreach (System.Windows.Forms.TreeNode current3 in current2.Nodes)
            {
              if (current3.Text == parts[1])
              {
                treeNode = current3;
                return true;
              }
            }
          }
        }
      }
      return treeNode != null;
    }
    return false;
  }

  internal System.Collections.Generic.List<int> GetRunIds()
  {
    System.Collections.Generic.List<int> intList = new System.Collections.Generic.List<int>();
    for (int index = 0; index < this.runs.Count; ++index)
      this.runs[index].AddPointsToProject(intList);
    return intList;
  }

  internal void CreateRuns(System.Collections.Generic.List<System.Windows.Forms.TreeNode> treeNodes, int size)
  {
    this.RealizationSize = size;
    this.runs = new System.Collections.Generic.List<CalibrationRun>();
    try
    {
      AppHelpers.ShowWaitCursor();
      this.formMain.SetProgressBar(Localizer2.GetLocalizedString("6268"), treeNodes.Count);
      for (int index = 0; index < treeNodes.Count; ++index)
      {
        if (!this.AddRun(treeNodes[index]).AllPointsResolved())
          break;
        this.formMain.Step(index + 1);
      }
    }
    finally
    {
      this.formMain.CloseBar();
      AppHelpers.ResetCursor();
    }
  }

  internal void RefreshRuns()
  {
    try
    {
      AppHelpers.ShowWaitCursor();
      this.formMain.SetProgressBar(Localizer2.GetLocalizedString("6267"), this.runs.Count);
      for (int index = 0; index < this.runs.Count; ++index)
      {
        this.runs[index].SavePoints();
        this.runs[index].ResetPoints();
        this.runs[index].LoadPoints();
        this.formMain.Step(index + 1);
      }
    }
    finally
    {
      this.formMain.CloseBar();
      AppHelpers.ResetCursor();
    }
  }

  internal void SaveLog()
  {
    string path = this.formMain.gclass1_0.string_106 + "SRTCLOG.txt";
    System.IO.StreamWriter streamWriter = new System.IO.StreamWriter(path, false, AppHelpers.DefaultEncoding());
    streamWriter.WriteLine("#PCSWMM calibration log file");
    streamWriter.WriteLine("#Please do not edit");
    streamWriter.Close();
    IniFile iniFile = new IniFile(path);
    iniFile.WriteSetting("General", RealizationSizeKey, this.RealizationSize.ToString());
    int attributeIndex = 0;
    for (int index = 0; index < this.runs.Count; ++index)
      this.runs[index].WriteAttribute(iniFile, ref attributeIndex);
  }

  internal void AdjustSeries(PCSWMM.TimeSeriesType series)
  {
    float value;
    for (int index = 0; index < series.Value.Length; ++index)
    {
      value = series.Value[index];
      for (int itemIndex = 0; itemIndex < this.runs.Count; ++itemIndex)
        value = this.runs[itemIndex].AdjustValue(value, index);
      series.Value[index] = value;
    }
    series.IsLoaded = true;
  }
}

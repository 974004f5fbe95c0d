/*
 * Derives pollutant load time series for chosen subcatchments and links by multiplying a flow
 * series by a pollutant concentration series at each time step, scaled by a factor for the flow
 * units. Items come from three menu commands: one loads map selections and two add every project
 * subcatchment or link. Settings round-trip as text: ParseSetting reads the Pollutants= line, and
 * WriteDefinition writes the section with its item lists. AppendResults runs the derivation from
 * the owner's input file into its output file, building one output function per pollutant for each
 * item group, and reports problems under a heading.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.Enums;

/// <summary>
/// Owns three NCommand objects created in the constructor; Dispose releases them.
/// </summary>
internal class PollutantLoadingDerive : DeriveBase, IDisposable
{
  /// <summary>
  /// ParseSetting and WriteDefinition share this prefix, so both directions of the round trip use
  /// the same key.
  /// </summary>
  private const string CSTR_Pollutants = "Pollutants=";
  /// <summary>
  /// Pollutant names as written in settings; subcatchment lookups add a suffix to each name.
  /// </summary>
  internal List<string> Pollutants;
  private NCommand delineateCommand;
  private NCommand addSubcatchmentsCommand;
  private NCommand addLinksCommand;

  internal PollutantLoadingDerive(DeriveSettings owner) : base(owner)
  {
      this.Pollutants = new List<string>();
      this.DeriveKind = DeriveType.PollutantLoading;
      this.delineateCommand = new NCommand();
      // The map-selection command starts a new group in the parent menu.
      this.delineateCommand.Properties.BeginGroup = true;
      this.delineateCommand.Click += new CommandEventHandler(this.PollutantLoad_Click);
      this.addSubcatchmentsCommand = new NCommand();
      this.addSubcatchmentsCommand.Click += new CommandEventHandler(this.AddSubcatchments_Click);
      this.addLinksCommand = new NCommand();
      this.addLinksCommand.Click += new CommandEventHandler(this.AddLinks_Click);
  }

  /// <summary>
  /// Other lines are ignored. "Pollutants=TSS,,BOD" adds TSS and BOD; names are appended, so
  /// repeated lines accumulate and duplicates are kept.
  /// </summary>
  internal override void ParseSetting(string line)
  {
    if (!line.StartsWith(CSTR_Pollutants))
        return;
    char[] separator = new char[1]{ ',' };
    line = line.Substring(CSTR_Pollutants.Length);
    string[] strArray = line.Split(separator, StringSplitOptions.RemoveEmptyEntries);
    if (strArray.Length == 0)
      return;
    this.Pollutants.AddRange(strArray);
  }

  /// <summary>
  /// Nothing is written when there are no items, so pollutants alone are not saved. Otherwise the
  /// output reads "[PollutantLoading]", "CreateAfterRun=True", "Pollutants=TSS,BOD", then a
  /// "[PollutantLoading Subcatchments]" block and a "[PollutantLoading Links]" block for each list
  /// that is not empty.
  /// </summary>
  internal override void WriteDefinition(StringBuilder output)
  {
    string str = "[{0}]\r\n";
    string format = "[{0} {1}]\r\n";
    string format1 = "{0}{1}\r\n";
    if (this.GetItemCount() == 0)
      return;
    string text = this.DeriveKind.ToString();
    output.AppendFormat(str, text);
    output.AppendFormat(format1, "CreateAfterRun=", this.CreateAfterRun);
    output.AppendFormat(format1, CSTR_Pollutants, this.GetPollutantList());
    if (this.SubcatchmentItems.Count > 0)
    {
      output.AppendFormat(format, text, "Subcatchments");
      this.AppendItems(output, this.SubcatchmentItems);
      output.AppendLine();
    }
    if (this.LinkItems.Count <= 0)
      return;
    output.AppendFormat(format, text, "Links");
    this.AppendItems(output, this.LinkItems);
    output.AppendLine();
  }

  /// <summary>
  /// Only the disposing path touches the commands.
  /// </summary>
  protected virtual void DisposeCommands(bool disposing)
  {
    if (!disposing)
      return;
    this.delineateCommand.Dispose();
    this.addSubcatchmentsCommand.Dispose();
    this.addLinksCommand.Dispose();
  }

  public void Dispose()
  {
      this.DisposeCommands(true);

      GC.SuppressFinalize(this);
  }

  /// <summary>
  /// The inverse of ParseSetting: joins names with commas and no spaces; an empty list gives "".
  /// </summary>
  internal string GetPollutantList()
  {
    StringBuilder stringBuilder = new StringBuilder();
    for (int index = 0; index < this.Pollutants.Count; ++index)
    {
      if (index == 0)
        stringBuilder.Append(this.Pollutants[index]);
      else
        stringBuilder.Append("," + this.Pollutants[index]);
    }
    return stringBuilder.ToString();
  }

  /// <summary>
  /// Captions are looked up on each call, so calling this again picks up the current localized
  /// text.
  /// </summary>
  internal override void RefreshCaptions()
  {
    this.delineateCommand.Properties.Text = Localizer2.GetLocalizedString("8445");
    this.addSubcatchmentsCommand.Properties.Text = AppHelpers.TitleCaseWords(Localizer2.GetLocalizedString("4151"));
    this.addLinksCommand.Properties.Text = AppHelpers.TitleCaseWords(Localizer2.GetLocalizedString("4150"));
  }

  private void AddSubcatchments_Click(object sender, CommandEventArgs e) => this.AddMissingSubcatchments();

  private void AddLinks_Click(object sender, CommandEventArgs e) => this.AddMissingLinks();

  /// <summary>
  /// Loads map selections from list 3 and lists 8–12 through LoadFromLayer. If any layer had a
  /// selection and a parent view exists, that view is refreshed and marked dirty; otherwise a
  /// localized hint built from two menu labels is shown.
  /// </summary>
  private void PollutantLoad_Click(object sender, CommandEventArgs e)
  {
    bool flag1 = false;
    bool loaded;
    this.LoadFromLayer(3, out loaded);
    if (loaded)
      flag1 = true;
    for (int listIndex = 8; listIndex <= 12; ++listIndex)
    {
      this.LoadFromLayer(listIndex, out loaded);
      if (loaded)
        flag1 = true;
    }
    if (flag1 && this.Owner.parentDerive != null)
    {
        this.Owner.parentDerive.ShowSelectedLocations();
        this.Owner.parentDerive.SetDirty(true);
    }
    else
    {
      string messageText = string.Format(Localizer2.GetLocalizedString("4784"), AppConstants.OpenMenuLabel.ToLower() + "/" + AppConstants.PrintMenuTitle.ToLower());
      FormMessage.ShowTextWithIcon(messageText, MessageBoxIcon.Hand);
    }
  }

  internal override void AddCommands(NCommand parentCommand) => parentCommand.Commands.AddRange(new NCommand[3]
  {
    this.delineateCommand,
    this.addSubcatchmentsCommand,
    this.addLinksCommand
  });

  /// <summary>
  /// Errors and skipped cases collect in messages. The finally block writes them under a heading
  /// with OriginalLabel only when there are any, so a run without problems adds nothing to output.
  /// </summary>
  internal override void AppendResults(StringBuilder output)
  {
    PCSWMM.FileType outputFile;
    PCSWMM.FileType inputFile;
    StringBuilder messages = new StringBuilder();
    if (this.GetItemCount() == 0)
      return;
    try
    {
      // The early return still runs the finally block, so this zero-pollutant note is reported.
      if (this.Pollutants.Count == 0)
      {
        messages.AppendLine("\t" + Localizer2.GetLocalizedString("6357") + " 0");
        return;
      }
      inputFile = this.Owner.InputFile();
      if (inputFile == null)
      {
        messages.AppendLine("\t" + string.Format(Localizer2.GetLocalizedString("1905"), this.Owner.Title()));
      }
      else
      {
        outputFile = this.Owner.OutputFile();
        // A missing output file ends the run without any message.
        if (outputFile == null)
          return;
        // Clears the previous run's outputs before DeriveLoads adds new ones.
        this.ResetDerivedFunctions();
        if (this.SubcatchmentItems.Count > 0)
        {
          // Subcatchment loads pair a rate series with each pollutant name plus a suffix; link
          // loads below use a different category, a different flow name and the bare pollutant
          // name.
          string flowName = GigaChart.RateLabel();
          for (int index = 0; index < this.Pollutants.Count; ++index)
            this.DeriveLoads(this.SubcatchmentItems, AppConstants.OpenMenuLabel, flowName, this.Pollutants[index] + AppConstants.DefaultDirectoryLabel, inputFile, outputFile, messages);
        }
        if (this.LinkItems.Count <= 0)
          return;
        for (int index = 0; index < this.Pollutants.Count; ++index)
          this.DeriveLoads(this.LinkItems, AppConstants.PrintMenuTitle, AppConstants.AddLabel, this.Pollutants[index], inputFile, outputFile, messages);
      }
    }
    catch (Exception ex)
    {
      messages.AppendLine(AppHelpers.GetExceptionDetails(ex));
    }
    finally
    {
      if (messages.Length > 0)
      {
        output.AppendLine(string.Format(Localizer2.GetLocalizedString("882"), this.OriginalLabel));
        output.AppendLine(messages.ToString());
      }
    }
  }

  /// <summary>
  /// Finds the flow and pollutant functions by category in sourceFile and writes their product at
  /// each step into an output function in targetFile, then removes output locations that are not
  /// among items. A missing function ends the call with a message. For each item, a missing
  /// location adds a message, while a series of the wrong length is skipped without one.
  /// </summary>
  private void DeriveLoads(
    List<LocationEntry> items,
    string category,
    string flowName,
    string pollutantName,
    PCSWMM.FileType sourceFile,
    PCSWMM.FileType targetFile,
    StringBuilder messages)
  {
    string format = Localizer2.GetLocalizedString("5255");
    PCSWMM.FunctionType flowFunction;
    if (!sourceFile.TryFindFunction(category, flowName, out flowFunction))
    {
      messages.AppendLine("\t" + string.Format(Localizer2.GetLocalizedString("6209"), flowName));
    }
    else
    {
      this.PrepareFunction(flowFunction, items);
      PCSWMM.FunctionType pollutantFunction;
      if (!sourceFile.TryFindFunction(category, pollutantName, out pollutantFunction))
      {
        messages.AppendLine("\t" + string.Format(Localizer2.GetLocalizedString("6209"), pollutantName));
      }
      else
      {
        this.PrepareFunction(pollutantFunction, items);
        string outputUnits;
        float conversionFactor = this.GetFlowConversion(flowFunction.DataUnits, pollutantFunction.DataUnits, out outputUnits);
        // The output name is cut at the first space; for example, "TSS conc" becomes "TSS".
        int length = pollutantName.IndexOf(' ');
        if (length > 0)
          pollutantName = pollutantName.Substring(0, length);
        PCSWMM.FunctionType outputFunction = targetFile.GetOrAddFunctionByCategory(category, pollutantName);
        outputFunction.DataUnits = outputUnits;
        // Remembers the user's selection before locations are rewritten; ApplySelection restores
        // it below.
        this.BuildSelectionMap(outputFunction);
        // Output series point to the source's time array instead of holding copies.
        targetFile.TimeArray = sourceFile.TimeArray;
        Dictionary<string, int> dictionary = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
        for (int index = 0; index < items.Count; ++index)
        {
          // Every requested ID is recorded, including those skipped below, so their existing
          // outputs survive the removal pass.
          if (!dictionary.ContainsKey(items[index].Id))
            dictionary.Add(items[index].Id, index);
          TimeSeriesType timeSeriesType;
          if (!flowFunction.TryGetLocation(items[index].Id, out timeSeriesType))
          {
            messages.AppendLine("\t" + string.Format(format, items[index].Id, sourceFile.Name, flowFunction.Type));
          }
          else if (timeSeriesType.Time != null && timeSeriesType.Value != null && timeSeriesType.Time.Length == sourceFile.NumPoints)
          {
            TimeSeriesType locationByID;
            if (!pollutantFunction.TryGetLocation(items[index].Id, out locationByID))
            {
              messages.AppendLine("\t" + string.Format(format, items[index].Id, sourceFile.Name, pollutantFunction.Type));
            }
            else if (locationByID.Time != null && locationByID.Value != null && locationByID.Time.Length == sourceFile.NumPoints)
            {
              TimeSeriesType timeSeriesType1 = outputFunction.GetOrAddLocation(items[index].Id);
              // An existing value array of the right length is reused; otherwise a new one is
              // allocated.
              if (timeSeriesType1.Value == null || timeSeriesType1.Value.Length != sourceFile.NumPoints)
                timeSeriesType1.Value = new float[sourceFile.NumPoints];
              timeSeriesType1.Time = targetFile.TimeArray;
              // Load at each step = flow × concentration × factor; for example, 2 cfs × 5 mg/L ×
              // 28.3168 gives 283.17 in the mg/s units set above.
              for (int index2 = 0; index2 < timeSeriesType1.Value.Length; ++index2)
                timeSeriesType1.Value[index2] = timeSeriesType.Value[index2] * locationByID.Value[index2] * conversionFactor;

              timeSeriesType1.IsLoaded = true;
              targetFile.HasChanged = true;
            }
          }
        }
        // Drops outputs for IDs that are no longer requested; stepping back re-checks the entry
        // shifted into this slot.
        for (int index = 0; index < outputFunction.Locations.Count; ++index)
        {
          if (!dictionary.ContainsKey(outputFunction.Locations[index].ID))
          {
            outputFunction.Locations.RemoveAt(index);
            --index;
          }
        }
        this.ApplySelection(outputFunction);
        // Relies on ResetDerivedFunctions having run first; SyncTreeSelection later shows these
        // functions in the tree.
        this.DerivedFunctions.Add(outputFunction);
      }
    }
  }

  /// <summary>
  /// Builds the load units from the part of the concentration units before "/", plus "/s" ("mg/L"
  /// becomes "mg/s"; units without "/" get "/s" added to the whole string). It returns a factor
  /// that converts the flow unit to litres per second, for example 1 cfs = 28.3168 L/s and 1 gpm ≈
  /// 0.0631 L/s. Unrecognised flow units keep a factor of 1.
  /// </summary>
  private float GetFlowConversion(string flowUnits, string concentrationUnits, out string loadUnits)
  {
    float conversionFactor = 1f;
    loadUnits = concentrationUnits;
    int length = loadUnits.IndexOf('/');
    if (length > 0)
      loadUnits = loadUnits.Substring(0, length);
    loadUnits += "/s";
    // Only the flow units are lowercased before matching against the lowercase labels below.
    flowUnits = flowUnits.ToLower();
    if (flowUnits == FieldCatalog.GetCubicMetersPerSecondLabel())
      conversionFactor = 1000f;
    else if (flowUnits == "ml/d" || flowUnits == "mld")
      conversionFactor = 11.574074f;
    else if (flowUnits == "cms" || flowUnits == "m3/s")
      conversionFactor = 1000f;
    else if (flowUnits == "lps" || flowUnits == "l/s")
      conversionFactor = 1f;
    else if (flowUnits == "gpm")
      conversionFactor = 0.06309017f;
    else if (flowUnits == "mgd")
      conversionFactor = 43.81262f;
    else if (flowUnits == "cfs")
      conversionFactor = 28.3168f;
    return conversionFactor;
  }
}

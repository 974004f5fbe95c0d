/*
 * Runs a set of subcatchment runoff models over a SWMM project's simulation period and writes
 * their combined outlet inflows as a SWMM5 Interface text file, which the project reads through a
 * USE INFLOWS line. TryPrepareRun must run first: it resets the error log and subcatchment list,
 * builds the compute-step and report-step time arrays from the project options, loads one model
 * per shape of the host's layer and makes sure the project's Interface lines name the output file.
 * Export then steps every model through the compute times, fills the results table, scales and
 * resamples runoff to the report times, saves a binary function file and writes the text file with
 * one summed series per outlet node. Finish writes the log, shows the errors or a completion
 * message and deletes the report and output files. LogError gathers errors into one log instead of
 * stopping at the first, and callers check HasErrors.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using PCSWMM;
using TatukGIS.NDK;

/// <summary>Processes the ARM project and outputs inflows to a SWMM project's .txt file through the Interface feature</summary>
public class ArmInterfaceExporter
{
    /// <summary>
    /// Set by LogError and cleared by ResetState; TryPrepareRun returns false when it is set after
    /// loading the subcatchments.
    /// </summary>
    private bool hasErrors;
    /// <summary>
    /// Number of LogError calls since the last ResetState; GetErrorSummary puts it in the summary
    /// heading.
    /// </summary>
    private int errorCount;
    /// <summary>
    /// Created by ResetState, so LogError, GetErrorSummary and Finish all need TryPrepareRun (or
    /// another ResetState call) to have run first.
    /// </summary>
    private StringBuilder errorLog;
    /// <summary>
    /// Null until TryPrepareRun or SetSingleSubcatchment runs. Its order fixes the order of the
    /// runoff series, which MapLocationIds depends on when it pairs each series with an outlet node
    /// by index.
    /// </summary>
    private List<SubcatchmentModel> subcatchments;
    /// <summary>
    /// Collects status messages through WriteStatus; Export clears it before each run and passes it
    /// to ReportWriter.
    /// </summary>
    private ReportWarnings warnings;
    /// <summary>
    /// Length of reportTimes, set together with it in BuildReportTimes; WriteInterfaceFile loops
    /// this many report steps.
    /// </summary>
    private int reportStepCount;
    private double computeStepSeconds;
    private double computeStepMinutes;
    private double computeStepHours;
    private double reportStepSeconds;
    /// <summary>
    /// One entry per compute step from the simulation start; the models are stepped over these
    /// times and the runoff series are first built on them.
    /// </summary>
    protected DateTime[] computeTimes;
    /// <summary>
    /// One entry per report step from the same start; every series written to the Interface file is
    /// resampled onto this array.
    /// </summary>
    private DateTime[] reportTimes;
    private TProject project;
    private ProjectFile interfaceSettings;
    private ILayerPainter host;
    /// <summary>
    /// Passed into the model steps through SimulationClock; Export loads its monthly factors from
    /// the project and ComputeRunoffSeries sets its month before each compute step.
    /// </summary>
    private InfiltrationModel simulationClock;

    /// <returns>True if there is an error, false if there is no error.</returns>
    internal bool HasErrors()
    {
      return this.hasErrors;
    }

    private void SetHasErrors(bool value)
    {
      this.hasErrors = value;
    }

    internal int ReportStepCount()
    {
      return this.reportStepCount;
    }

    private void SetReportStepCount(int value)
    {
      this.reportStepCount = value;
    }

    /// <summary>The time step (in seconds) of the computation time array.</summary>
    internal double ComputeStepSeconds()
    {
      return this.computeStepSeconds;
    }

    private void SetComputeStepSeconds(double value)
    {
      this.computeStepSeconds = value;
    }

    /// <summary>The time step (in minutes) of the computation time array.</summary>
    internal double ComputeStepMinutes()
    {
      return this.computeStepMinutes;
    }

    private void SetComputeStepMinutes(double value)
    {
      this.computeStepMinutes = value;
    }

    /// <summary>The time step (in hours) of the computation time array.</summary>
    internal double ComputeStepHours()
    {
      return this.computeStepHours;
    }

    private void SetComputeStepHours(double value)
    {
      this.computeStepHours = value;
    }

    /// <summary>The reporting time step for the ARM project.</summary>
    internal double ReportStepSeconds()
    {
      return this.reportStepSeconds;
    }

    private void SetReportStepSeconds(double value)
    {
      this.reportStepSeconds = value;
    }

    internal TProject Project()
    {
      return this.project;
    }

    internal ProjectFile InterfaceSettings()
    {
      return this.interfaceSettings;
    }

    private void SetInterfaceSettings(ProjectFile projectFile)
    {
      this.interfaceSettings = projectFile;
    }

    internal ILayerPainter Host()
    {
      return this.host;
    }

    /// <summary>Factors on the infiltration rates; no setting changes them, so both stay 1.</summary>
    internal sealed class InfiltrationAdjustments
    {
      internal double conductivityFactor = 1.0;
      internal double dryingFactor = 1.0;
    }

    private readonly InfiltrationAdjustments adjustments = new InfiltrationAdjustments();

    internal InfiltrationAdjustments GetAdjustments()
    {
      return this.adjustments;
    }

    /// <summary>The exporter writes shape values through its host.</summary>
    internal ArmInterfaceExporter GetLayerAccess()
    {
      return this;
    }

    internal void SetFieldValue(TGIS_Shape shape, FieldCatalog.FieldDefinition field, object value)
    {
      // Forwards the write to the host painter, which owns the layer the shape belongs to.
      this.host.ApplyShapeValue(shape, field, value);
    }

    private void SetHost(ILayerPainter layerPainter)
    {
      this.host = layerPainter;
    }

    internal InfiltrationModel SimulationClock()
    {
      return this.simulationClock;
    }

    private void SetSimulationClock(InfiltrationModel model)
    {
      this.simulationClock = model;
    }

    /// <summary>
    /// The warnings object keeps a reference back to this exporter. No subcatchments or time arrays
    /// exist yet, so TryPrepareRun (or SetSingleSubcatchment with SetTimes and the step setters)
    /// must be called before Export.
    /// </summary>
    internal ArmInterfaceExporter(ILayerPainter layerPainter, TProject swmmProject, ProjectFile projectFile)
    {
      this.SetHost(layerPainter);
      this.SetProjects(swmmProject, projectFile);
      this.warnings = new ReportWarnings(this);
      this.SetSimulationClock(new InfiltrationModel());
    }

    /// <summary>Sets the SWMM project and ARM project</summary>
    internal void SetProjects(TProject swmmProject, ProjectFile projectFile)
    {
      // Only stores the references; nothing is read from either project until a run is prepared.
      this.project = swmmProject;
      this.SetInterfaceSettings(projectFile);
    }

    /// <summary>Runs the ARM project and outputs inflows to the SWMM project as an Interface file</summary>
    public void Export()
    {
      try
      {
        // An empty or missing list means no model was loaded (TryPrepareRun returns true with no
        // subcatchments in that case), so any Interface line that points at the ARM file is
        // removed instead of writing a file.
        if (this.subcatchments != null && this.subcatchments.Count != 0)
        {
          this.warnings.Reset();
          // Monthly factors must be loaded before BuildInterfaceFile, because ComputeRunoffSeries
          // sets the clock's month at every compute step.
          this.SimulationClock().InitializeMonthlyFactors(this.project);
          FileType armFile = this.BuildInterfaceFile();
          this.Host().OpenSubcatchmentFile();
          List<string> stringList = new List<string>();
          // Fns[0] is the runoff function, because CreateInterfaceFile adds it before the optional
          // infiltration and rainfall functions. The list is filled with the node IDs in the same
          // order as the locations of the returned function.
          FunctionType functionType = this.MapLocationIds(armFile.Fns[0], stringList);
          this.WriteInterfaceFile(functionType, stringList);
          // The project's Interface lines may have been edited by EnsureInflowReference; the
          // changed flag is set to false after the file is written.
          this.project.SetHasChanged(false);
          new ReportWriter(this).WriteFullReport(this.warnings);
        }
        else
          ArmInterfaceExporter.RemoveInflowReferences(this.project, this.InterfaceSettings());
      }
      catch (Exception ex)
      {
        AppHelpers.ShowErrorDialog(ex, null);
      }
    }

    /// <summary>Outputs the log file</summary>
    public void Finish()
    {
      try
      {
        // Depends on errorLog created by ResetState; an exception here, as anywhere in the block,
        // is shown in a dialog, and the host is still refreshed by the finally block.
        new ReportWriter(this).WriteReport(this.warnings, this.errorLog.ToString());
        this.ShowResult();
        // Both files are deleted once the report has been written and the result shown; each is
        // deleted only if it exists.
        if (File.Exists(this.InterfaceSettings().ReportFilePath))
          File.Delete(this.InterfaceSettings().ReportFilePath);
        if (File.Exists(this.InterfaceSettings().OutputFilePath))
          File.Delete(this.InterfaceSettings().OutputFilePath);
      }
      catch (Exception ex)
      {
        AppHelpers.ShowErrorDialog(ex, null);
      }
      finally
      {
        this.Host().Refresh();
      }
    }

    private FunctionType MapLocationIds(FunctionType function, List<string> nodeIds)
    {
      // Location index i gets the outlet node of subcatchment i. This holds because
      // ComputeRunoffSeries adds one series per subcatchment in list order and resampling replaces
      // them in place.
      for (int index = 0; index < function.Locations.Count; ++index)
        function.Locations[index].ID = this.subcatchments[index].GetOutletNode();
      // Several subcatchments can drain to the same node; after merging there is one location per
      // distinct node ID, and nodeIds is rebuilt from those IDs so its order matches the
      // locations.
      FunctionType functionType = this.MergeDuplicateLocations(function);
      nodeIds.Clear();
      for (int index = 0; index < functionType.Locations.Count; ++index)
        nodeIds.Add(functionType.Locations[index].ID);
      return functionType;
    }

    private FunctionType CreateRunoffFunction()
    {
      return new FunctionType()
      {
        Category = AppConstants.OpenMenuLabel,
        Type = GigaChart.RateLabel(),
        DataUnits = this.project?.GetUnitSystemName()
      };
    }

    private FunctionType CreateInfiltrationFunction()
    {
      return new FunctionType()
      {
        Category = AppConstants.OpenMenuLabel,
        Type = AppConstants.ToolsLabel,
        DataUnits = this.project.UnitSystem == FieldCatalog.TUnitSystem.SI ? Localizer2.GetLocalizedString("2783") : Localizer2.GetLocalizedString("6367")
      };
    }

    private FunctionType MergeDuplicateLocations(FunctionType function)
    {
      bool hasDuplicates = false;
      // Compares IDs without regard to case, so "J1" and "j1" count as the same node; the first
      // spelling met is the one kept.
      Dictionary<string, int> seenIds = new Dictionary<string, int>((IEqualityComparer<string>) StringComparer.InvariantCultureIgnoreCase);
      for (int key = 0; key < function.Locations.Count; ++key)
      {
        TimeSeriesType location = function.Locations[key];
        if (seenIds.ContainsKey(location.ID))
          hasDuplicates = true;
        else
          seenIds.Add(location.ID, key);
      }
      // With no repeated ID the input function is returned as is, so the caller gets the same
      // object.
      if (!hasDuplicates)
        return function;
      string[] array = new string[seenIds.Count];
      int index1 = 0;
      foreach (string str in (IEnumerable<string>) seenIds.Keys)
      {
        array[index1] = str;
        ++index1;
      }
      List<int>[] intListArray = new List<int>[seenIds.Count];
      // For each distinct ID, collects the indexes of all input locations whose ID matches it,
      // ignoring case and surrounding spaces.
      for (int index2 = 0; index2 < array.Length; ++index2)
      {
        intListArray[index2] = new List<int>();
        for (int index3 = 0; index3 < function.Locations.Count; ++index3)
        {
          TimeSeriesType location = function.Locations[index3];
          if (AppHelpers.EqualsIgnoreCaseTrimmed(location.ID, array[index2]))
            intListArray[index2].Add(index3);
        }
      }
      FunctionType functionType1 = new FunctionType()
      {
        Category = function.Category,
        DataUnits = function.DataUnits,
        Type = function.Type
      };
      // Builds a zero series on reportTimes for each distinct ID and adds the matching inputs into
      // it step by step. For example, outlets J1, J2, j1 give a J1 series equal to location 0 plus
      // location 2, and a J2 series equal to location 1. The sum stops at the shorter of the two
      // arrays, so inputs should already be on report times.
      for (int index4 = 0; index4 < array.Length; ++index4)
      {
        TimeSeriesType orAddTimeSeriesType = this.AddZeroSeries(array[index4], functionType1, this.reportTimes);
        for (int index5 = 0; index5 < intListArray[index4].Count; ++index5)
        {
          TimeSeriesType loc2 = function.Locations[intListArray[index4][index5]];
          for (int index6 = 0; index6 < orAddTimeSeriesType.Time.Length && index6 < loc2.Value.Length; ++index6)
            orAddTimeSeriesType.Value[index6] += loc2.Value[index6];
        }
      }
      return functionType1;
    }

    private TimeSeriesType AddZeroSeries(string id, FunctionType function, DateTime[] times)
    {
      // Time holds the same array as times, not a copy, so every series built from one array
      // shares it.
      TimeSeriesType classASeries = new TimeSeriesType()
      {
        ID = id,
        Fn = function,
        IsLoaded = true,
        Time = times,
        Value = new float[times.Length]
      };
      this.ClearValues(classASeries);
      // The series is added to the function as a side effect, as well as being returned.
      function.Locations.Add(classASeries);
      return classASeries;
    }

    private void ClearValues(TimeSeriesType series)
    {
      for (int index = 0; index < series.Value.Length; ++index)
        series.Value[index] = 0.0f;
    }

    private void PrepareHydrographs(List<DimensionlessUnitHydrograph> hydrographs)
    {
      // Called once all compute steps have been applied, for the subcatchments whose HasOutflow
      // returned true.
      for (int index = 0; index < hydrographs.Count; ++index)
        hydrographs[index].PrepareStep();
    }

    private FileType CreateInterfaceFile(FunctionType function)
    {
      // Starts from the file at ArmFilePath and marks it unchanged before adding functions. The
      // runoff function is added first, which Export relies on when it reads Fns[0].
      FileType classAfileType = FileType.FromPath(this.InterfaceSettings().ArmFilePath);
      classAfileType.HasChanged = false;
      classAfileType.Format = FileFormat.Swmm5;
      classAfileType.AddFunction(function);
      classAfileType.TimeArray = this.reportTimes;
      FunctionType output1 = this.CollectInfiltrationSeries();
      // The infiltration and rainfall functions are added only when at least one subcatchment
      // supplied such a series; the collectors return null otherwise.
      if (output1 != null)
        classAfileType.AddFunction(output1);
      FunctionType output2 = this.CollectRainfallSeries();
      if (output2 != null)
        classAfileType.AddFunction(output2);
      // The binary file is saved before Export writes the text Interface file.
      BinaryFileStore.SaveFile(classAfileType);
      return classAfileType;
    }

    private FunctionType CollectInfiltrationSeries()
    {
      FunctionType functionType = this.CreateInfiltrationFunction();
      // Infiltration series are resampled with linear interpolation, the same way as runoff.
      for (int index = 0; index < this.subcatchments.Count; ++index)
      {
        if (this.subcatchments[index].infiltrationSeries != null)
          functionType.AddLocation(this.ResampleSeries(this.subcatchments[index].infiltrationSeries, true));
      }
      return functionType.Locations.Count != 0 ? functionType : null;
    }

    internal TimeSeriesType ResampleSeries(TimeSeriesType series, bool interpolate)
    {
      // When the two steps are equal and the lengths already match, the series is returned without
      // cloning, so the caller may get the very same object.
      if (this.ReportStepSeconds() == this.ComputeStepSeconds() && series.Time.Length == this.reportTimes.Length)
        return series;
      TimeSeriesType classAseries1 = series.Clone();
      int startIndex = 0;
      float[] values = new float[this.reportTimes.Length];
      // startIndex carries across calls because reportTimes is ascending, so each search starts
      // where the last bracket was found instead of at the start of the series.
      for (int index = 0; index < values.Length; ++index)
        values[index] = this.InterpolateAt(series, this.reportTimes[index], interpolate, ref startIndex);
      classAseries1.Time = this.reportTimes;
      classAseries1.Value = values;
      classAseries1.IsLoaded = true;
      return classAseries1;
    }

    private float InterpolateAt(TimeSeriesType series, DateTime time, bool interpolate, ref int startIndex)
    {
      // Times at or before the first point take the first value, and times at or after the last
      // point take the last value, so the result never runs past the ends of the series.
      if (time <= series.Time[0])
        return series.Value[0];
      if (time >= series.Time[series.Time.Length - 1])
        return series.Value[series.Time.Length - 1];
      float value = 0.0f;
      // Looks for the pair of points with Time[index-1] < time <= Time[index]. For example, points
      // at 0 s and 600 s holding 2 and 4, sampled at 300 s, give a fraction of 0.5 and a value of
      // 3 with interpolation, or 2 without it.
      for (int index = startIndex; index < series.Time.Length; ++index)
      {
        if (index > 0 && series.Time[index - 1] < time && time <= series.Time[index])
        {
          startIndex = index;
          if (time == series.Time[index])
          {
            value = series.Value[index];
            break;
          }
          if (interpolate)
          {
            double totalSeconds1 = (time - series.Time[index - 1]).TotalSeconds;
            double totalSeconds2 = (series.Time[index] - series.Time[index - 1]).TotalSeconds;
            float fraction = (float) (totalSeconds1 / totalSeconds2);
            value = series.Value[index - 1] + (series.Value[index] - series.Value[index - 1]) * fraction;
            break;
          }
          // Without interpolation the value of the earlier point is held until the next point.
          value = series.Value[index - 1];
          break;
        }
      }
      // Stays 0 if no bracketing pair is found from startIndex onward.
      return value;
    }

    private FunctionType CollectRainfallSeries()
    {
      FunctionType embedFunctionType = this.CreateInflowFunction();
      for (int index = 0; index < this.subcatchments.Count; ++index)
      {
        // Direct subcatchments and those without a rainfall series are skipped. A series whose ID
        // is already present is added only once, so subcatchments that share one gage series give
        // one location. Rainfall is resampled by holding the earlier value, not by interpolating.
        if (!(this.subcatchments[index] is DirectSubcatchment) && this.subcatchments[index].rainfallSeries != null && !embedFunctionType.HasLocation(this.subcatchments[index].rainfallSeries.ID))
          embedFunctionType.AddLocation(this.ResampleSeries(this.subcatchments[index].rainfallSeries, false));
      }
      return embedFunctionType.Locations.Count != 0 ? embedFunctionType : null;
    }

    internal FunctionType CreateInflowFunction()
    {
      // The unit label is picked by the project's unit system: one localized string for SI and
      // another for any other system.
      bool isSI = this.project.UnitSystem == FieldCatalog.TUnitSystem.SI;
      return new FunctionType()
      {
        Category = AppConstants.OpenMenuLabel,
        Type = Localizer2.GetLocalizedString("2179"),
        DataUnits = isSI ? Localizer2.GetLocalizedString("2783") : Localizer2.GetLocalizedString("6367")
      };
    }

    private FileType BuildInterfaceFile()
    {
      // Runs the full model computation first; CreateInterfaceFile then adds the other series and
      // saves the binary file.
      FunctionType arm = this.ComputeRunoffSeries();
      return this.CreateInterfaceFile(arm);
    }

    /// <summary>The conversion from the ARM calculations to the function type.</summary>
    public FunctionType ComputeRunoffSeries()
    {
      // The progress counter is sized by the number of compute steps, since it advances once per
      // step in the time loop below.
      int length1 = this.computeTimes.Length;
      FunctionType functionType1 = this.CreateRunoffFunction();
      List<DimensionlessUnitHydrograph> notVectorList = new List<DimensionlessUnitHydrograph>();
      ProgressCounter orDisableProgress = new ProgressCounter(Localizer2.GetLocalizedString("3594"), length1, false);
      foreach (SubcatchmentModel subcatchment in this.subcatchments)
      {
        // Subcatchments whose HasOutflow returns true are collected for PrepareHydrographs, which
        // runs after all steps have been applied.
        if (subcatchment.HasOutflow())
          notVectorList.Add((DimensionlessUnitHydrograph) subcatchment);
        // Each subcatchment gets a zero runoff series on computeTimes, named after it, and the
        // same object is stored on the subcatchment so its steps write straight into the
        // function's location.
        TimeSeriesType timeSeriesType = this.AddZeroSeries(subcatchment.GetName(), functionType1, this.computeTimes);
        subcatchment.runoffSeries = timeSeriesType;
        subcatchment.AllocateSeries(this.computeTimes);
      }
      // Time is the outer loop and subcatchments the inner one, so every model advances through
      // step i, under the month set for that time, before any model moves to step i+1.
      for (int index = 0; index < this.computeTimes.Length; ++index)
      {
        this.SimulationClock().SetMonth(this.computeTimes[index]);
        foreach (SubcatchmentModel subcatchment in this.subcatchments)
          subcatchment.ApplyStep(index);
        orDisableProgress.Increment(0);
      }
      this.PrepareHydrographs(notVectorList);
      orDisableProgress.Finish();
      // The results table is computed from the compute-step series before flow-unit scaling and
      // resampling. Changing this order would change the values written to the layer.
      this.ComputeResultsTable();
      this.ApplyFlowUnitFactor();
      for (int index = 0; index < functionType1.Locations.Count; ++index)
        functionType1.Locations[index] = this.ResampleSeries(functionType1.Locations[index], true);
      return functionType1;
    }

    /// <summary>Calculates the results in the ARM table</summary>
    private void ComputeResultsTable()
    {
      FunctionDisplayInfo functionTable = new FunctionDisplayInfo();
      List<PCSWMM.LyrProp.TField> lyrField = this.GetResultFields();
      FunctionType functionType = this.CreateRunoffFunction();
      // The flow-unit label comes from index 3 of the lower-case labels for SI projects and from
      // index 0 otherwise, including when there is no project.
      if (this.project != null && this.project.UnitSystem == FieldCatalog.TUnitSystem.SI)
        functionType.DataUnits = FieldCatalog.FlowUnitLabelsLower[3];
      else
        functionType.DataUnits = FieldCatalog.FlowUnitLabelsLower[0];
      foreach (SubcatchmentModel subcatchment in this.subcatchments)
        functionType.Locations.Add(subcatchment.runoffSeries);
      ProgressCounter orDisableProgress = new ProgressCounter(string.Format(Localizer2.GetLocalizedString("3556"), (object) ArmLayerController.savedLayerName), functionType.Locations.Count, false);
      // Row 9 of the filled table is read for each subcatchment below, one column per subcatchment
      // in list order.
      ObjFunction.ComputeSeries(functionTable, functionType, true);
      for (int index = 0; index < this.subcatchments.Count; ++index)
      {
        this.subcatchments[index].WriteResults(lyrField, functionTable.values[9, index]);
        orDisableProgress.Increment(0);
      }
      orDisableProgress.Finish();
    }

    /// <summary>Find the rainfall distribution associated with the raingage (location) and subcatchment</summary>
    internal bool TryGetRaingageSeries(string subcatchmentName, string gageName, out RainfallWindow rainfall)
    {
      rainfall = default(RainfallWindow);
      try
      {
        // A missing gage is logged with both names and ends the lookup; rainfall stays at its
        // default.
        TRaingage orByName = this.project.FindRaingage(gageName);
        if (orByName == null)
        {
          this.LogError(string.Format(Localizer2.GetLocalizedString("3561"), (object) gageName, (object) subcatchmentName));
          return false;
        }
        TimeSeriesType timeSeriesType;
        if (!this.TryGetGageRainfall(orByName, out timeSeriesType))
          return false;
        // The gage series is turned into an intensity series before being wrapped with the gage
        // and the host's opacity.
        TimeSeriesType intensity = this.ToIntensitySeries(timeSeriesType);
        rainfall = new RainfallWindow(orByName, intensity, this.Host().GetOpacity());
        return true;
      }
      catch (Exception ex)
      {
        // Exceptions are shown in a dialog and the method then returns false, like any other
        // failed lookup.
        AppHelpers.ShowErrorDialog(ex, null);
      }
      return false;
    }

    /// <summary>Converts the timeSeriesType to an intensity type time series</summary>
    private TimeSeriesType ToIntensitySeries(TimeSeriesType series)
    {
      FunctionType functionType1 = new FunctionType()
      {
        Type = GigaChart.DefaultFileLabel(),
        IsRainfall = true
      };
      // The units are "mm/hr" for SI projects and "in/hr" for any other system.
      if (this.project.UnitSystem == FieldCatalog.TUnitSystem.SI)
        functionType1.DataUnits = "mm/hr";
      else
        functionType1.DataUnits = "in/hr";
      TimeSeriesType timeSeriesType1 = this.CreateRainfallSeries(this.computeTimes);
      TimeSeriesType timeSeriesType0 = series.Clone();
      // The input is cloned and the clone is accumulated against an empty series on computeTimes;
      // the clone is what is returned.
      GigaChart.AccumulateRainfallSeries(timeSeriesType0, 0, timeSeriesType1, functionType1, false);
      return timeSeriesType0;
    }

    /// <summary>Gets the rainfall data for a raingage and converts units</summary>
    private bool TryGetGageRainfall(TRaingage gage, out TimeSeriesType series)
    {
      series = null;
      try
      {
        TimeSeriesType gageSeries;
        if (!this.TryReadGageData(gage, out gageSeries))
          return false;
        // When the gage's format field matches the third rain-format keyword, the series is
        // converted to increments, and a true result from that conversion is logged as an error
        // naming the series and the gage.
        if (AppHelpers.EqualsIgnoreCaseTrimmed(gage.Data[5], FieldCatalog.RainFormatKeywords[2]) && gageSeries.ConvertCumulativeToIncremental())
          this.LogError(string.Format(Localizer2.GetLocalizedString("3570"), (object) gageSeries.ID, (object) gage.ID));
        // Every format except the first keyword is converted from volume to rate.
        if (!AppHelpers.EqualsIgnoreCaseTrimmed(gage.Data[5], FieldCatalog.RainFormatKeywords[0]))
          gageSeries.VolumeToRate();
        // At least two time points are required; a shorter or missing series is logged and
        // rejected.
        if (gageSeries.Time != null && gageSeries.Time.Length >= 2)
        {
          series = gageSeries;
          return true;
        }
        this.LogError(string.Format(Localizer2.GetLocalizedString("1947"), (object) gageSeries.ID));
        return false;
      }
      catch (Exception ex)
      {
        AppHelpers.ShowErrorDialog(ex, null);
      }
      return false;
    }

    /// <summary>Gets the rainfall data for a raingage</summary>
    private bool TryReadGageData(TRaingage gage, out TimeSeriesType series)
    {
      series = new TimeSeriesType();
      // The simulation start is passed to LoadFromTTimeseries when the data come from a named
      // project time series.
      DateTime start = this.project.Options.GetSimulationStart(true);
      TTimeseries ttimeseries;
      // When the gage's data-source field matches the first source kind, the series named in
      // Data[10] is looked up in the project; otherwise the gage is asked for its own series. If
      // neither gives a series, an error is logged with the subcatchment field caption.
      if (AppHelpers.EqualsIgnoreCaseTrimmed(gage.Data[8], TRaingage.RaingageDataSource[0]))
      {
        string Value = gage.Data[10];
        ttimeseries = this.project.FindTimeseries(Value);
        if (ttimeseries == null)
        {
          this.LogError(string.Format(Localizer2.GetLocalizedString("3396"), (object) Value));
          return false;
        }
        ttimeseries.LoadIfNeeded();
        series.ID = ttimeseries.ID;
        series.LoadFromTTimeseries(ttimeseries, start);
      }
      else if (gage.TryGetTimeSeries(out series))
      {
        // Only series taken from the gage itself go through the unit conversion; series loaded
        // from a named project time series are not converted.
        this.ConvertRainfallUnits(series, gage);
      }
      else
      {
        FieldCatalog.FieldDefinition subject = FieldCatalog.GetSubcatchmentFields()[5];
        this.LogError(subject.CaptionText + " (" + gage.ID + "): " + string.Format(Localizer2.GetLocalizedString("3396"), (object) gage.Data[13]));
        return false;
      }
      return true;
    }

    private void ConvertRainfallUnits(TimeSeriesType series, TRaingage gage)
    {
      // The gage's unit field is compared in lower case against "in" and "mm" only.
      string lower = gage.Data[14].ToLower();
      float factor;
      // Converts only when the data units differ from the project system. For example, 0.5 in on
      // an SI project becomes 12.7 mm, and 12.7 mm on a non-SI project becomes 0.5 in. Any other
      // unit text leaves the values untouched.
      if (this.project.UnitSystem == FieldCatalog.TUnitSystem.SI)
      {
        if (!(lower == "in"))
          return;
        factor = 25.4f;
      }
      else
      {
        if (!(lower == "mm"))
          return;
        factor = 1f / 25.4f;
      }
      for (int index = 0; index < series.Value.Length; ++index)
        series.Value[index] *= factor;
    }

    /// <summary>Gets the result fields of the subcatchment layer</summary>
    private List<PCSWMM.LyrProp.TField> GetResultFields()
    {
      // The result fields come from the host's subcatchment layer, filtered by the runoff option
      // groups.
      return LayerFieldConfig.GetFieldsByGroups(this.Host().GetSubcatchmentLayer(), RunoffOptions.TotalDefinitions());
    }

    private void ApplyFlowUnitFactor()
    {
      if (this.project == null)
        return;
      // With a factor of exactly 1 nothing is scaled; otherwise every subcatchment gets the same
      // factor through ScaleSeries.
      float factor = this.project.GetFlowUnitFactor();
      if ((double) factor == 1.0)
        return;
      this.subcatchments.ForEach((Action<SubcatchmentModel>) (impl =>
      {
        impl.ScaleSeries(factor);
      }));
    }

    /// <summary>Builds the time arrays, loads the subcatchments and checks the Interface file reference before a run</summary>
    internal bool TryPrepareRun(out bool cancelled)
    {
      cancelled = false;
      try
      {
        // Clears the error state and the subcatchment list, so a repeated call starts a new run
        // instead of adding to the last one.
        this.ResetState();
        if (!this.TryBuildTimeArrays())
          return false;
        this.LoadSubcatchments();
        if (this.HasErrors())
          return false;
        // With no subcatchments the host still saves its subcatchment file and the old report file
        // is deleted. True is returned, and Export then removes the ARM Interface line.
        if (this.subcatchments.Count == 0)
        {
          this.Host().SaveSubcatchmentFile();
          this.DeleteReportFile();
          return true;
        }
        // Only a declined prompt sets cancelled, so callers can tell a user cancel from a failed
        // check, which leaves cancelled false.
        if (!this.ConfirmLongTimeStep())
        {
          cancelled = true;
          return false;
        }
        // A non-empty project list at index 26 is logged as an error and stops the run.
        if (this.project.Lists[26].Count > 0)
        {
          this.LogError(Localizer2.GetLocalizedString("3592"));
          return false;
        }
        // Returns false when the user declines to replace another inflow file, and false for a
        // null project.
        if (!this.EnsureInflowReference())
          return false;
        return true;
      }
      catch (Exception ex)
      {
        AppHelpers.ShowErrorDialog(ex, null);
      }
      return false;
    }

    internal static void RemoveInflowReferences(TProject swmmProject, ProjectFile projectFile)
    {
      // Does nothing for a null project or when the main form uses the Epanet engine.
      if (AppContext.MainForm.IsEpanetEngine() || swmmProject == null)
        return;
      string arm_filename = ArmInterfaceExporter.GetInterfaceFileName(projectFile);
      // Walks the list backwards so that RemoveAt does not shift entries that are still to be
      // checked.
      for (int index1 = swmmProject.IfaceFiles.Count - 1; index1 >= 0; --index1)
      {
        string s = swmmProject.IfaceFiles[index1];
        string input1 = s.Trim();
        if (input1.StartsWith("USE ", StringComparison.InvariantCultureIgnoreCase))
        {
          // Substring(3) drops "USE" and Substring(7) drops "INFLOWS", each followed by a trim.
          // The last step removes the first and last characters, the quotes BuildInflowLine
          // writes. For example, USE INFLOWS "dir\Name.arm.txt" gives dir\Name.arm.txt.
          string input2 = input1.Substring(3);
          string input3 = input2.Trim();
          if (input3.StartsWith("INFLOWS ", StringComparison.InvariantCultureIgnoreCase))
          {
            string input4 = input3.Substring(7);
            string input5 = input4.Trim();
            string input6 = input5.Substring(1, input5.Length - 2);
            // Matches by file-name ending, ignoring case, so a line naming the ARM file in any
            // directory is removed; all such lines are removed, not just the first.
            if (input6.EndsWith(arm_filename, StringComparison.InvariantCultureIgnoreCase))
              swmmProject.IfaceFiles.RemoveAt(index1);
          }
        }
      }
    }

    /// <summary>Makes sure the project's Interface files use the ARM inflow file, asking the user before replacing another inflow file.</summary>
    internal bool EnsureInflowReference()
    {
      if (this.project == null)
        return false;
      bool flag = false;
      string strA = ArmInterfaceExporter.GetInterfaceFilePath(this.InterfaceSettings());
      // A second accepted file: a line naming ProjectName + "_Desbordes.txt" in the base directory
      // is replaced without asking the user.
      string strB = Path.Combine(this.InterfaceSettings().BaseDirectory, this.InterfaceSettings().ProjectName + "_Desbordes.txt");
      // Scans from the end and acts only on the last USE INFLOWS line found; the loop breaks after
      // that line whether or not it was changed.
      for (int index = this.project.IfaceFiles.Count - 1; index >= 0; --index)
      {
        string s = this.project.IfaceFiles[index];
        string input1 = s.Trim();
        if (input1.StartsWith("USE ", StringComparison.InvariantCultureIgnoreCase))
        {
          string input2 = input1.Substring(3);
          string input3 = input2.Trim();
          if (input3.StartsWith("INFLOWS ", StringComparison.InvariantCultureIgnoreCase))
          {
            flag = true;
            string input4 = input3.Substring(7);
            string input5 = input4.Trim();
            string s1 = input5.Substring(1, input5.Length - 2);
            // The path is compared exactly, with case and directory, to the full ARM path. A match
            // leaves the line as it is; any other path is replaced, after confirmation unless it
            // is the second accepted file.
            if (s1 != strA)
            {
              if (s1 != strB && !this.ConfirmSwitchInterfaceFile())
                return false;
              this.project.IfaceFiles[index] = this.BuildInflowLine();
              this.project.SetHasChanged(false);
              break;
            }
            break;
          }
        }
      }
      // When no USE INFLOWS line exists, one for the ARM file is appended.
      if (!flag)
      {
        this.project.IfaceFiles.Add(this.BuildInflowLine());
        this.project.SetHasChanged(false);
      }
      return true;
    }

    /// <summary>Prompts the user to switch the ARM project's filename</summary>
    private bool ConfirmSwitchInterfaceFile()
    {
      TaskDialog oformMessage0 = new TaskDialog(AppContext.MainForm);
      string str = Localizer2.GetLocalizedString("9723");
      oformMessage0.AddButtonWithDetail(1, null, Localizer2.GetLocalizedString("604"), str);
      str = Localizer2.GetLocalizedString("9724");
      oformMessage0.AddButtonWithDetail(2, null, Localizer2.GetLocalizedString("32"), str);
      string Message = Localizer2.GetLocalizedString("9725") + "<br/><br/>" + Localizer2.GetLocalizedString("9728");
      oformMessage0.ConfigureDialogWithDetails(Localizer2.GetLocalizedString("9726"), Localizer2.GetLocalizedString("9727"), Message, 0, 2);
      // Only the first button, with its detail text, counts as agreement; closing the dialog any
      // other way returns false.
      return oformMessage0.ShowDialog() == 1;
    }

    /// <summary>Returns the Interface file line that uses the ARM inflows</summary>
    private string BuildInflowLine()
    {
      string str = ArmInterfaceExporter.GetInterfaceFilePath(this.InterfaceSettings());
      // The quoted form is what RemoveInflowReferences and EnsureInflowReference strip when they
      // read the line back.
      return string.Format("USE INFLOWS \"{0}\"", (object) str);
    }

    internal static string GetInterfaceFilePath(ProjectFile projectFile)
    {
      // A null project file gives a null path instead of an exception.
      if (projectFile == null)
        return (string) null;
      return Path.Combine(projectFile.BaseDirectory, ArmInterfaceExporter.GetInterfaceFileName(projectFile));
    }

    private static string GetInterfaceFileName(ProjectFile projectFile)
    {
      return projectFile.ProjectName + ".arm.txt";
    }

    /// <summary>Writes the ARM inflows to an Interface file</summary>
    private void WriteInterfaceFile(FunctionType function, List<string> nodeIds)
    {
      // FileMode.Create replaces any earlier file at the ARM path.
      StreamWriter output1 = AppHelpers.CreateStreamWriter(new FileStream(ArmInterfaceExporter.GetInterfaceFilePath(this.InterfaceSettings()), FileMode.Create, FileAccess.Write));
      StringBuilder output2 = new StringBuilder();
      // The header follows the SWMM5 Interface text layout: title line, comment line, report step
      // in seconds, one FLOW constituent with its units, the node count, one node ID per line,
      // then the column heading.
      output2.AppendLine("SWMM5 Interface File");
      output2.AppendLine("Inflow created for ARM subcatchments.");
      output2.AppendLine(string.Format("{0}  - reporting time step in sec", (object) this.ReportStepSeconds()));
      output2.AppendLine("1    - number of constituents as listed below:");
      output2.AppendLine("FLOW " + this.project.GetUnitSystemText());
      output2.AppendLine(string.Format("{0}    - number of nodes as listed below:", (object) nodeIds.Count));
      for (int index = 0; index < nodeIds.Count; ++index)
        output2.AppendLine(nodeIds[index]);
      output2.AppendLine("Node             Year Mon Day Hr  Min Sec FLOW ");
      output1.Write(output2.ToString());
      int count = nodeIds.Count;
      output2 = new StringBuilder();
      int stepCount = this.ReportStepCount();
      ProgressCounter progressCounter = new ProgressCounter(Localizer2.GetLocalizedString("3595"), stepCount, false);
      // The progress bar advances about once per 1 percent of steps. With 97 steps progressStep is 0, so
      // it advances on every step after the first.
      int progressStep = stepCount / 100;
      int sinceStep = 0;
      for (int index1 = 0; index1 < this.ReportStepCount(); ++index1)
      {
        DateTime dateTime = this.reportTimes[index1];
        // Location index2 of the merged function belongs to nodeIds[index2], because both come
        // from the same function in MapLocationIds. Each series must hold at least ReportStepCount
        // values, which resampling to reportTimes gives.
        for (int index2 = 0; index2 < count; ++index2)
        {
          TimeSeriesType location = function.Locations[index2];
          // Each row holds the node ID padded to 16 characters, the date and time fields, and the
          // flow rounded to 6 decimals. InvariantCulture makes the decimal separator a point
          // whatever the machine's culture.
          output2.AppendLine(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} {1}  {2}", (object) AppHelpers.PadWithSpaces(16, nodeIds[index2]), (object) dateTime.ToString("yyyy MM  dd  HH  mm  ss"), (object) Math.Round((double) location.Value[index1], 6)));
        }
        // Text is written out once the buffer passes 10,000,000 characters, so the buffer does not
        // hold the whole file at once; the rest is written after the loop.
        if (output2.Length > 10000000)
        {
          output1.Write(output2.ToString());
          output2.Length = 0;
          output2 = new StringBuilder();
        }
        ++sinceStep;
        if (sinceStep > progressStep)
        {
          sinceStep = 0;
          progressCounter.Increment(0);
        }
      }
      progressCounter.Finish();
      if (output2.Length > 0)
      {
        output1.Write(output2.ToString());
        output2.Length = 0;
      }
      output1.Close();
    }

    private bool ConfirmLongTimeStep()
    {
      double durationHours = this.project.GetDurationHours();
      // GetDurationHours gives hours; a run of 120 hours or more triggers the confirmation prompt.
      double scaledDuration = durationHours;
      // Runs shorter than 120 hours continue without a prompt.
      if (scaledDuration >= 120.0)
      {
        TaskDialog oformMessage0 = new TaskDialog(AppContext.MainForm);
        string continueText = Localizer2.GetLocalizedString("8484");
        oformMessage0.AddButtonWithDetail(1, PCSWMM.Properties.Resources.greenCheckMark48, continueText, (string) null);
        string cancelText = Localizer2.GetLocalizedString("740");
        oformMessage0.AddButtonWithDetail(2, PCSWMM.Properties.Resources.cancel48, cancelText, (string) null);
        string instruction = Localizer2.GetLocalizedString("9730");
        // The message shows the duration rounded to whole hours between localized text.
        string Message = Localizer2.GetLocalizedString("1238") + AppConstants.WordSpacing() + Math.Round(scaledDuration).ToString() + AppConstants.WordSpacing() + Localizer2.GetLocalizedString("4296");
        oformMessage0.ConfigureDialogWithDetails(Localizer2.GetLocalizedString("1182") + AppConstants.ColonSeparator() + this.InterfaceSettings().ProjectName, instruction, Message, 0, 2);
        // Only the first (continue) button lets the run go on; anything else returns false, which
        // TryPrepareRun reports as a cancel.
        if (oformMessage0.ShowDialog() != 1)
          return false;
      }
      return true;
    }

    /// <summary>Deletes the ARM log file</summary>
    private void DeleteReportFile()
    {
      // The log file path is derived from the project's report path by GetReportFilePath.
      string str = ArmInterfaceExporter.GetReportFilePath(this.InterfaceSettings().ReportFilePath);
      if (!File.Exists(str))
        return;
      File.Delete(str);
    }

    internal static string GetReportFilePath(string reportPath)
    {
      int length = reportPath.Length;
      // Drops the last four characters, the extension with its dot in a three-letter case, and
      // appends ".arm.rpt"; for example "Run.rpt" becomes "Run.arm.rpt".
      return reportPath.Substring(0, length - 4) + ".arm.rpt";
    }

    /// <summary>Sets the error boolean to false and creates objects</summary>
    private void ResetState()
    {
      this.SetHasErrors(false);
      this.errorLog = new StringBuilder();
      this.errorCount = 0;
      // The list object is kept and cleared when it already exists.
      if (this.subcatchments == null)
      {
        this.subcatchments = new List<SubcatchmentModel>();
      }
      else
      {
        this.subcatchments.Clear();
      }
    }

    /// <summary>Checks that the start date/time is older than the end date/time and converts the time step strings into number of seconds</summary>
    private bool TryBuildTimeArrays()
    {
      DateTime dateTime2;
      DateTime dateTime1;
      if (!this.TryGetSimulationPeriod(out dateTime2, out dateTime1))
        return false;
      if (!this.TryReadTimeSteps())
        return false;
      TimeSpan span = dateTime1 - dateTime2;
      // Both counts are floor(span / step) + 1, so both arrays start at the simulation start and
      // include it. For example, a 6-hour span (21600 s) with a 300 s compute step gives 73
      // compute times, and with a 900 s report step gives 25 report times. When the span is not a
      // whole number of steps, the last time falls before the end.
      this.BuildComputeTimes((int) (span.TotalSeconds / this.ComputeStepSeconds()) + 1, dateTime2);
      this.BuildReportTimes((int) (span.TotalSeconds / this.ReportStepSeconds()) + 1, dateTime2);
      return true;
    }

    /// <summary>Creates the time array for the SWMM project</summary>
    private void BuildComputeTimes(int count, DateTime start)
    {
      this.computeTimes = new DateTime[count];
      DateTime dateTime = start;
      for (int index = 0; index < count; ++index)
      {
        this.computeTimes[index] = dateTime;
        // Each time is the previous one plus the step, so the arrays are evenly spaced from start.
        dateTime = dateTime.AddSeconds(this.ComputeStepSeconds());
      }
    }

    /// <summary>Creates the time array for the ARM project</summary>
    private void BuildReportTimes(int count, DateTime start)
    {
      // The count is stored as ReportStepCount together with the array, so the two stay the same
      // length.
      this.SetReportStepCount(count);
      this.reportTimes = new DateTime[count];
      DateTime dateTime = start;
      for (int index = 0; index < count; ++index)
      {
        this.reportTimes[index] = dateTime;
        dateTime = dateTime.AddSeconds(this.ReportStepSeconds());
      }
    }

    /// <summary>Gets the SWMM Start Date</summary>
    private bool TryGetSimulationPeriod(out DateTime start, out DateTime end)
    {
      start = end = DateTime.Now;
      // The start comes from option fields 3 and 4, joined with a space and parsed with the main
      // form's date-time format.
      string Text = this.project.Options.Data[3] + " " + this.project.Options.Data[4];
      if (!AppHelpers.TryParseDateTimeWithFormat(Text, AppContext.MainForm.dateTimeFormat, ref start))
      {
        this.LogError(string.Format(Localizer2.GetLocalizedString("3571"), (object) Text));
        return false;
      }
      end = DateTime.Now;
      // The end is read the same way from option fields 7 and 8.
      Text = this.project.Options.Data[7] + " " + this.project.Options.Data[8];
      if (!AppHelpers.TryParseDateTimeWithFormat(Text, AppContext.MainForm.dateTimeFormat, ref end))
      {
        this.LogError(string.Format(Localizer2.GetLocalizedString("3573"), (object) Text));
        return false;
      }
      // The end must be strictly after the start; an equal or earlier end is logged with the same
      // message as an unparseable end.
      if (!(end <= start))
        return true;
      this.LogError(string.Format(Localizer2.GetLocalizedString("3573"), (object) Text));
      return false;
    }

    /// <summary>Converts the time step string values into numbers (time is seconds)</summary>
    private bool TryReadTimeSteps()
    {
      string computeStepText = this.project.Options.Data[13];
      int result1;
      int result2;
      int result3;
      if (!AppHelpers.TryParseDms(computeStepText, out result1, out result2, out result3))
      {
        this.LogError(string.Format(Localizer2.GetLocalizedString("3575"), (object) computeStepText));
        return false;
      }
      // Hours, minutes and seconds become seconds, so "00:05:00" gives 300. SetComputeStep also
      // updates the minute and hour values from this result.
      this.SetComputeStep((double) (result1 * 60 * 60 + result2 * 60 + result3));
      // A compute step of zero or less is rejected, since TryBuildTimeArrays divides the
      // simulation span by it.
      if (this.ComputeStepSeconds() <= 0.0)
      {
        this.LogError(string.Format(Localizer2.GetLocalizedString("3575"), (object) computeStepText));
        return false;
      }
      string reportStepText = this.project.Options.Data[12];
      if (!AppHelpers.TryParseDms(reportStepText, out result1, out result2, out result3))
      {
        this.LogError(string.Format(Localizer2.GetLocalizedString("9608"), (object) Localizer2.GetLocalizedString("1435")) + AppConstants.ColonSeparator() + reportStepText);
        return false;
      }
      // The report step is stored through SetReportStepSeconds and is not checked for being
      // positive.
      this.SetReportStepSeconds((double) (result1 * 60 * 60 + result2 * 60 + result3));
      return true;
    }

    /// <summary>Sets the lists for the ARM project</summary>
    internal void SetSingleSubcatchment(SubcatchmentModel subcatchment)
    {
      // Replaces the list with a new one holding only this model, so Export can run without
      // TryPrepareRun loading the layer.
      this.subcatchments = new List<SubcatchmentModel>();
      this.subcatchments.Add(subcatchment);
    }

    /// <summary>Sets the time arrays</summary>
    internal void SetTimes(int count, DateTime start)
    {
      // Both arrays get the same count and start but advance by their own step, so the compute and
      // report steps must be set before this call.
      this.BuildComputeTimes(count, start);
      this.BuildReportTimes(count, start);
    }

    /// <summary>Loads the shapefile and creates the objects from each element, thus checking for errors</summary>
    private void LoadSubcatchments()
    {
      // One dictionary, keyed without regard to case, is shared by every shape, so each model's
      // validation can reuse a rainfall window that another shape added.
      Dictionary<string, RainfallWindow> windows = new Dictionary<string, RainfallWindow>((IEqualityComparer<string>) StringComparer.InvariantCultureIgnoreCase);
      TGIS_LayerVector gisVectorLayer;
      if (!this.Host().TryGetLayer(out gisVectorLayer))
      {
        this.LogError(Localizer2.GetLocalizedString("3580"));
      }
      else
      {
        // Every shape of the layer is visited by ID; each is made editable before its model is
        // created, and shapes whose model fails are left out of the list.
        List<long> uids = AppHelpers.GetAllShapeIds(gisVectorLayer);
        for (int shpIndex = 0; shpIndex < uids.Count; ++shpIndex)
        {
          TGIS_Shape shape = gisVectorLayer.GetShape(uids[shpIndex]);
          shape = shape.MakeEditable();
          SubcatchmentModel arm_elem;
          if (this.TryCreateSubcatchment(shape, windows, out arm_elem))
            this.subcatchments.Add(arm_elem);
        }
      }
    }

    /// <summary>Creates an ARM element (SubcatchmentModel object)</summary>
    private bool TryCreateSubcatchment(TGIS_Shape shape, Dictionary<string, RainfallWindow> rainfallByGage, out SubcatchmentModel subcatchment)
    {
      string str = AppHelpers.GetShapeFieldString(shape, "RunoffType");
      subcatchment = (SubcatchmentModel) null;
      int result;
      // The runoff type read from the shape's field may be rewritten by TryFindRunoffMethod
      // through ref; the rewritten text is what appears in the error message.
      if (ArmLayerController.TryFindRunoffMethod(ref str, false, out result))
        subcatchment = SubcatchmentModel.Create(result, shape, this);
      // An unknown type is logged here; a failed ValidateInputs returns false without a log entry
      // from this method.
      if (subcatchment == null)
        this.LogError(string.Format(Localizer2.GetLocalizedString("707"), (object) str));
      else if (subcatchment.ValidateInputs(rainfallByGage))
        return true;
      return false;
    }

    /// <summary>Creates a zeroed time series used to hold ARM calculations</summary>
    internal TimeSeriesType CreateRainfallSeries(DateTime[] times)
    {
      TimeSeriesType timeSeriesType = new TimeSeriesType();
      // A new float array starts at zero, and Time holds the caller's array itself.
      timeSeriesType.Value = new float[times.Length];
      timeSeriesType.Time = times;
      return timeSeriesType;
    }

    internal void SetComputeStep(double seconds)
    {
      this.SetComputeStepSeconds(seconds);
      // Minutes and hours are derived from the seconds value, so 300 s gives 5 minutes and about
      // 0.0833 hours; all three stay consistent only when set through this method.
      this.SetComputeStepMinutes(this.ComputeStepSeconds() / 60.0);
      this.SetComputeStepHours(this.ComputeStepSeconds() / 60.0 / 60.0);
    }

    /// <summary>Sets the reporting time step in seconds (ARM project)</summary>
    internal void SetReportStep(double seconds)
    {
      this.SetReportStepSeconds(seconds);
    }

    /// <summary>Adds a message to the log of the error message and sets the error boolean</summary>
    internal void LogError(string message)
    {
      // Each message is prefixed with "ERROR: " on its own line, and the flag and count are
      // updated so that TryPrepareRun and ShowResult see the failure.
      this.errorLog.AppendLine("ERROR: " + message);
      this.SetHasErrors(true);
      ++this.errorCount;
    }

    /// <summary>Shows the errors or a completion message</summary>
    internal void ShowResult()
    {
      // With errors, the summary is written to the main form's log; otherwise a completion message
      // with the project name is shown.
      if (this.HasErrors())
        AppContext.MainForm.WriteLogMessage(this.GetErrorSummary(), AppConstants.ApplicationTitle);
      else
        FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("3559"), Localizer2.GetLocalizedString("3560") + this.InterfaceSettings().ProjectName, MessageBoxIcon.Hand);
    }

    internal string GetErrorSummary()
    {
      // Returns null when there are no errors; otherwise a localized heading with the error count,
      // a blank line and the full log.
      return this.HasErrors() ? string.Format(Localizer2.GetLocalizedString("3558"), (object) this.errorCount) + "\r\n\r\n" + this.errorLog.ToString() : (string) null;
    }

    internal void WriteStatus(string message)
    {
      // Goes to the warnings object that Export later passes to ReportWriter, not to the error
      // log.
      this.warnings.AddMessage(message);
    }

    internal List<SubcatchmentModel> GetSubcatchmentsOfType<T>()
    {
      List<SubcatchmentModel> subcatchmentList = new List<SubcatchmentModel>();
      for (int index = 0; index < this.subcatchments.Count; ++index)
      {
        // Tests each model's runtime type, so subclasses of T are included, and keeps the order of
        // the main list.
        if ((object) this.subcatchments[index] is T)
          subcatchmentList.Add(this.subcatchments[index]);
      }
      return subcatchmentList;
    }
}

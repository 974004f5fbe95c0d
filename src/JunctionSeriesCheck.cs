/*
 * Measures how many junctions in a list fall below a threshold on one time-series function read
 * from a file, and what share of total demand those junctions carry. Run drives the work:
 * CollectSeries loads the function and maps each junction ID to its series. FindFlaggedJunctions
 * then evaluates each series through a one-location copy of the function, and the two ratios are
 * computed last. Errors collect in a shared StringBuilder that HasErrors and GetReportText read,
 * and DeleteTempFiles removes the files whose paths come from gclass1_0.
 */
using PCSWMM;
using PCSWMM.EPANET;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

internal class JunctionSeriesCheck : ProjectScenario
{
    private string title = null;

    private double flaggedRatio;

    private double impactRatio;

    private List<TJunc> junctions;

    private double totalDemand;

    private double threshold;

    private StringBuilder errors;

    private FunctionType modelFunction;

    private List<TimeSeriesType> series;

    private double[] seriesValues;

    private List<string> flaggedIds;

    private string label;

    internal string Title
    {
        get
        {
            return title;
        }
        set
        {
            title = value;
        }
    }

    internal double FlaggedRatio
    {
        get
        {
            return flaggedRatio;
        }
        set
        {
            flaggedRatio = value;
        }
    }

    internal double ImpactRatio
    {
        get
        {
            return impactRatio;
        }
        set
        {
            impactRatio = value;
        }
    }

    internal string Label
    {
        get
        {
            return label;
        }
        set
        {
            label = value;
        }
    }

    internal JunctionSeriesCheck(string name, List<TJunc> junctionList, double demandTotal, double flagThreshold)
        : base(name, false)
    {
        junctions = junctionList;
        totalDemand = demandTotal;
        threshold = flagThreshold;
        // Copies the main form's vepanet_0 reference onto this scenario's gclass1_0.
        gclass1_0.vepanet_0 = AppContext.MainForm.gclass1_0.vepanet_0;
    }

    /// <summary>
    /// Returns false when collection fails or any exception occurs, with an error dialog in the
    /// exception case. For example, 3 flagged out of 40 junctions gives FlaggedRatio 0.075, and
    /// flagged demand 12 out of 200 gives ImpactRatio 0.06.
    /// </summary>
    internal bool Run()
    {
        try
        {
            // The errors builder is replaced on each Run, so HasErrors reflects only the latest
            // run and returns false before the first one.
            errors = new StringBuilder();
            if (!CollectSeries())
            {
                return false;
            }
            FindFlaggedJunctions();
            FlaggedRatio = Math.Round((double)flaggedIds.Count * 1.0 / (double)junctions.Count, 3);
            ImpactRatio = Math.Round(SumFlaggedDemand() / totalDemand, 3);
            return true;
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
            return false;
        }
    }

    /// <summary>
    /// Each junction missing from the function's index adds an error and makes the result false.
    /// The remaining junctions are still collected, so one missing ID fails Run even when the
    /// others match.
    /// </summary>
    private bool CollectSeries()
    {
        string value = string.Format(Localizer2.GetLocalizedString("2129"), ModelConstants.ProjectKeyAlt());
        modelFunction = LoadModelFunction();
        if (modelFunction == null)
        {
            AddError(value);
            return false;
        }
        Dictionary<string, int> index = modelFunction.BuildIdIndex();
        series = new List<TimeSeriesType>();
        bool result = true;
        for (int i = 0; i < junctions.Count; i++)
        {
            if (!index.ContainsKey(junctions[i].ID))
            {
                AddError(junctions[i].ID + AppConstants.ColonSeparator() + value);
                result = false;
                continue;
            }
            index.TryGetValue(junctions[i].ID, out var value2);
            TimeSeriesType item = modelFunction.Locations[value2];
            series.Add(item);
        }
        return result;
    }

    /// <summary>
    /// Records an error and returns null when the file is missing. A failed lookup also returns
    /// null but without its own message, and CollectSeries then records the generic one. The
    /// function's data is loaded only if it is not loaded already.
    /// </summary>
    private FunctionType LoadModelFunction()
    {
        if (!File.Exists(gclass1_0.string_110))
        {
            AddError(string.Format(Localizer2.GetLocalizedString("5801"), gclass1_0.string_110));
            return null;
        }
        FileType fileType = FileType.FromPath(gclass1_0.string_110);
        fileType.LoadContents(false);
        FunctionType result;
        bool flag = fileType.TryFindFunction(AppConstants.SaveMenuLabel, ModelConstants.ProjectKeyAlt(), out result);
        if (flag)
        {
            if (!result.Loaded)
            {
                result.Load(result.Index);
            }
            return result;
        }
        return null;
    }

    private void AddError(string message)
    {
        errors.AppendLine(message);
    }

    internal bool HasErrors()
    {
        return errors != null && errors.Length > 0;
    }

    internal string GetReportText()
    {
        return Localizer2.GetLocalizedString("1944") + AppConstants.ColonSeparator() + Title + "\r\n" + errors.ToString() + "\r\n";
    }

    /// <summary>
    /// Reuses one template function, putting each series into its single location before computing,
    /// and takes info.values[1, 0] as that series' result. A series whose computation fails is
    /// neither flagged nor given a value, so its seriesValues entry stays 0.
    /// </summary>
    private void FindFlaggedJunctions()
    {
        FunctionDisplayInfo info = new FunctionDisplayInfo();
        FunctionType functionType = CreateTemplateFunction();
        flaggedIds = new List<string>();
        seriesValues = new double[series.Count];
        for (int i = 0; i < series.Count; i++)
        {
            functionType.Locations[0] = series[i];
            if (ObjFunction.ComputeSeries(info, functionType, true))
            {
                double num = info.values[1, 0];
                seriesValues[i] = num;
                // The comparison is strictly below the threshold, so a value equal to it is not
                // flagged.
                if (num < threshold)
                {
                    flaggedIds.Add(series[i].ID);
                }
            }
        }
    }

    /// <summary>
    /// Copies only the category, type and data units. The null entry reserves slot 0 for
    /// FindFlaggedJunctions to fill.
    /// </summary>
    private FunctionType CreateTemplateFunction()
    {
        FunctionType functionType = new FunctionType();
        functionType.Category = modelFunction.Category;
        functionType.Type = modelFunction.Type;
        functionType.DataUnits = modelFunction.DataUnits;
        functionType.Locations.Add(null);
        return functionType;
    }

    /// <summary>
    /// Looks up each flagged ID in project list 0 and adds up field 6 of each entry, parsed with
    /// ParseDoubleOrZero.
    /// </summary>
    private double SumFlaggedDemand()
    {
        TBaseProject project = AppContext.MainForm.GetEpanetProject();
        double num = 0.0;
        foreach (string item in flaggedIds)
        {
            TObject tObject;
            project.Lists[0].TryGetValue(item, out tObject);
            double num2 = AppHelpers.ParseDoubleOrZero(tObject.Data[6]);
            num += num2;
        }
        return num;
    }

    /// <summary>
    /// Each of the three files is deleted only if it exists.
    /// </summary>
    internal void DeleteTempFiles()
    {
        if (File.Exists(gclass1_0.string_108))
        {
            File.Delete(gclass1_0.string_108);
        }
        if (File.Exists(gclass1_0.string_110))
        {
            File.Delete(gclass1_0.string_110);
        }
        if (File.Exists(gclass1_0.string_111))
        {
            File.Delete(gclass1_0.string_111);
        }
    }
}

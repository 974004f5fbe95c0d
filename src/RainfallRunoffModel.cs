/*
 * Turns one subcatchment's shape fields into a runoff hydrograph from a rainfall series and a
 * soil-dependent runoff coefficient curve. ValidateInputs reads the fields in a fixed order. The
 * version comes first, since isRevised picks the soil table and the rainfall set. Then come time
 * of concentration, area, rainfall and hydrograph fattening. On the first ApplyStep call,
 * ComputeRunoff turns each rainfall value into a flow through the soil curve, an impervious
 * adjustment and the area, and may then add extra volume spread around the peak until a target
 * depth is met. Later steps only copy values out of that stored series, so step 0 must come first.
 */
using System;
using System.Collections.Generic;
using PCSWMM;
using TatukGIS.NDK;

internal class RainfallRunoffModel : SubcatchmentModel
{
    /// <summary>
    /// Raw version text from the shape; ReadVersion derives isRevised from it.
    /// </summary>
    private string version;

    private string fatteningType;

    private string soilType;

    private string watershed;

    private string returnPeriod;

    /// <summary>
    /// True when the version matches the second YearVersions entry. It selects the revised soil
    /// tables, the 2017 rainfall set and the watershed-to-station mapping.
    /// </summary>
    private bool isRevised;

    /// <summary>
    /// ComputeRunoff reads these values one step at a time as the rainfall input to the soil curve.
    /// </summary>
    private TimeSeriesType rainfall;

    /// <summary>
    /// The whole runoff series, built once when ApplyStep gets step 0 and read by every later step.
    /// </summary>
    private TimeSeriesType runoff;

    /// <summary>
    /// Whole minutes taken from the storage field, expected in 5–30; it is also passed to the
    /// rainfall loader.
    /// </summary>
    private int timeOfConcentration;

    private float areaAcres;

    /// <summary>
    /// Position of the fattening type in RunoffOptions.RunoffModes. 0 adds nothing, 1 reads the
    /// depth from a field, 2 computes it by curve number, and -1 marks an unknown type.
    /// ComputeFatteningDepth can lower 2 to 0.
    /// </summary>
    private int fatteningIndex;

    /// <summary>
    /// Target depth for fattening; ApplyFattening divides it by 12 and multiplies by areaAcres to
    /// get the target volume.
    /// </summary>
    private float fatteningDepth;

    /// <summary>
    /// Chosen from the legacy or revised table pair by soil type, and left as it was when the type
    /// matches no entry.
    /// </summary>
    private SoilCurve soilCurve;

    internal RainfallRunoffModel(TGIS_Shape shape, ArmInterfaceExporter exporter) : base(shape, exporter)
    {
    }

    internal override string GetLabel()
    {
        string spacing = " ";
        // Builds one fixed-width report row. The columns are name 20, area 6, impervious percent 8
        // (a fraction of 0.5 prints as 50), time of concentration 22, version 8, watershed 36,
        // return period 13 and soil type 10, then the fattening type unpadded.
        return ReportWriter.PadToWidth(this.GetName(), 20) + spacing + ReportWriter.PadToWidth(this.areaAcres.ToString(), 6) + spacing + ReportWriter.PadToWidth((this.GetImperviousFraction() * 100.0).ToString(), 8) + spacing + ReportWriter.PadToWidth(this.timeOfConcentration.ToString(), 22) + spacing + ReportWriter.PadToWidth(this.version, 8) + spacing + ReportWriter.PadToWidth(this.watershed, 36) + spacing + ReportWriter.PadToWidth(this.returnPeriod, 13) + spacing + ReportWriter.PadToWidth(this.soilType, 10) + spacing + this.fatteningType;
    }

    /// <summary>
    /// Builds a model with no shape or exporter: revised soil table 3, 8 minutes, 3 acres, half
    /// impervious, and 50-year 2017 rainfall for the named watershed.
    /// </summary>
    internal static RainfallRunoffModel CreateDefault()
    {
        // isRevised must be true before LoadRainfall so that the watershed name is mapped to a
        // station code.
        RainfallRunoffModel model = new RainfallRunoffModel(null, null) { isRevised = true };
        model.SetRevisedSoilCurve(3);
        // Set before LoadRainfall, which passes it to the rainfall loader.
        model.timeOfConcentration = 8;
        model.areaAcres = 3f;
        // The impervious factor is written through AppHelpers.SetPrivatePropertyValue on the
        // SubcatchmentModel type rather than by direct assignment.
        AppHelpers.SetPrivatePropertyValue(model, "ImpervFactor", typeof(SubcatchmentModel), 0.5);
        model.LoadRainfall("2017 Rainfall", "50y", "Conejo Creek");
        return model;
    }

    internal override bool ValidateInputs(Dictionary<string, RainfallWindow> rainfallWindows)
    {
        // The base result is the one returned; the reads below only log errors and never change
        // it.
        bool valid = base.ValidateInputs(rainfallWindows);
        // The version must be read before soil type and rainfall, since both branch on isRevised.
        this.ReadVersion();
        this.ReadSoilType();
        // InitializeStorage sets the time of concentration, which ReadRainfall later passes to the
        // loader.
        this.InitializeStorage();
        if (this.exporter.Project().UnitSystem == FieldCatalog.TUnitSystem.SI)
        {
            // In SI projects, GetArea is divided by 0.404686 before it is stored, so 2 becomes
            // about 4.942; otherwise it is stored as is.
            this.areaAcres = (float)(this.GetArea() / 0.404686);
        }
        else
        {
            this.areaAcres = (float)this.GetArea();
        }
        this.ReadRainfall();
        // Fattening comes last; its curve-number branch reads only shape fields.
        this.ReadFattening();
        return valid;
    }

    internal override void InitializeStorage()
    {
        base.InitializeStorage();
        // If the integer form differs from the stored value, the value had a fraction and an error
        // is logged, but the integer is still used.
        this.timeOfConcentration = AppHelpers.ToIntOrZero(this.GetStorage());
        if (this.timeOfConcentration != this.GetStorage())
        {
            this.exporter.LogError(this.BuildLogPrefix() + "Time of concentration should be integer type: " + this.GetStorage().ToString());
        }
        // 5 and 30 are both accepted; an out-of-range value is logged but kept.
        if (this.timeOfConcentration < 5 || this.timeOfConcentration > 30)
        {
            this.exporter.LogError(this.BuildLogPrefix() + "Time of concentration should be between 5 and 30 minutes: " + this.GetStorage().ToString());
        }
    }

    private void ReadFattening()
    {
        this.fatteningType = AppHelpers.GetShapeFieldString(this.GetShape(), RunoffOptions.FieldDefinitions()[23].GetFieldName());
        this.fatteningIndex = IndexOfOption(RunoffOptions.RunoffModes, this.fatteningType);
        // An unknown type is logged and stops here, leaving fatteningIndex at -1, which
        // ApplyFattening treats as no fattening.
        if (this.fatteningIndex < 0)
        {
            this.exporter.LogError(this.BuildLogPrefix() + "Invalid hydrograph fattening type: " + this.fatteningType);
            return;
        }
        // Type 0 needs no depth.
        if (this.fatteningIndex > 0)
        {
            this.ReadFatteningDepth();
        }
    }

    private void ReadFatteningDepth()
    {
        // Type 2 derives the depth from curve number and rainfall; type 1 takes the value entered
        // in field 24.
        if (this.fatteningIndex == 2)
        {
            this.ComputeFatteningDepth();
        }
        else if (this.fatteningIndex == 1)
        {
            this.fatteningDepth = AppHelpers.ToFloatOrZero(this.GetShape().GetField(RunoffOptions.FieldDefinitions()[24].GetFieldName()));
        }
        // This check follows ComputeFatteningDepth, which sets fatteningIndex to 0 when rainfall
        // gives no excess, so that case is not logged. A curve number of zero or less keeps type 2
        // with depth 0 and is logged.
        if (this.fatteningIndex > 0 && this.fatteningDepth <= 0f)
        {
            this.exporter.LogError(this.BuildLogPrefix() + "Invalid hydrograph fattening runoff depth: " + this.fatteningDepth.ToString());
        }
    }

    private void ComputeFatteningDepth()
    {
        float curveNumber = AppHelpers.ToFloatOrZero(this.GetShape().GetField(RunoffOptions.FieldDefinitions()[5].GetFieldName()));
        float rainfallDepth = AppHelpers.ToFloatOrZero(this.GetShape().GetField(RunoffOptions.FieldDefinitions()[25].GetFieldName()));
        // Curve-number runoff: S = 1000/CN - 10 and Q = (P - 0.2S)^2 / (P + 0.8S). Example: CN 80
        // and P 3 give S 2.5 and Q 1.25. The result is written back into the depth field. A CN of
        // zero or less gives no depth, and P at or below 0.2S gives a Q of zero, so nothing is
        // fattened.
        if (!(curveNumber > 0f))
        {
            this.fatteningDepth = 0f;
            return;
        }
        float retention = 1000f / curveNumber - 10f;
        float excess = rainfallDepth - 0.2f * retention;
        // Lowering the index to 0 turns fattening off for this shape in ApplyFattening.
        if (!(excess > 0f))
            this.fatteningIndex = 0;
        this.fatteningDepth = excess > 0f ? excess * excess / (rainfallDepth + 0.8f * retention) : 0f;
        string fieldName = RunoffOptions.FieldDefinitions()[24].GetFieldName();
        // Writes the computed depth into field 24, the same field type 1 reads; with no excess the
        // value written is 0. A curve number of zero or less returns above without writing.
        PCSWMM.Scripts.PyValidate.SetField(this.GetShape(), fieldName, this.fatteningDepth);
    }

    /// <summary>
    /// Same lookup as ReadFattening, but for any shape and without logging; it returns -1 for an
    /// unknown type.
    /// </summary>
    internal static int ReadFatteningIndex(TGIS_Shape shape)
    {
        string type = AppHelpers.GetShapeFieldString(shape, RunoffOptions.FieldDefinitions()[23].GetFieldName());
        return IndexOfOption(RunoffOptions.RunoffModes, type);
    }

    private void ReadVersion()
    {
        this.version = AppHelpers.GetShapeFieldString(this.GetShape(), RunoffOptions.FieldDefinitions()[20].GetFieldName());
        if (IndexOfOption(RunoffOptions.YearVersions, this.version) < 0)
        {
            // An unknown version is logged and then read as legacy, since the index test below is
            // then false.
            this.exporter.LogError(this.BuildLogPrefix() + "Invalid verion: " + this.version);
        }
        this.isRevised = IndexOfOption(RunoffOptions.YearVersions, this.version) == 1;
    }

    private void ReadRainfall()
    {
        this.returnPeriod = AppHelpers.GetShapeFieldString(this.GetShape(), RunoffOptions.FieldDefinitions()[15].GetFieldName());
        // An unknown return period is only logged; the text is still used to build the period
        // name.
        if (IndexOfOption(RunoffOptions.ReturnPeriods, this.returnPeriod) < 0)
        {
            this.exporter.LogError(this.BuildLogPrefix() + "Invalid return period: " + this.returnPeriod);
        }
        string rainfallName;
        if (this.isRevised)
        {
            rainfallName = "2017 Rainfall";
        }
        else
        {
            rainfallName = "2010 Rainfall";
        }
        this.watershed = AppHelpers.GetShapeFieldString(this.GetShape(), RunoffOptions.FieldDefinitions()[21].GetFieldName());
        // The period gets a y suffix, so 50 becomes 50y, the same form CreateDefault uses.
        this.LoadRainfall(rainfallName, this.returnPeriod + "y", this.watershed);
    }

    private void LoadRainfall(string rainfallName, string period, string location)
    {
        TimeSeriesType series;
        if (this.isRevised)
        {
            // In the revised set, the watershed name is swapped for the station code at the same
            // position. A name that is not found, or whose position is past the end of
            // StationCodes, is passed on unchanged.
            int index = IndexOfOption(RunoffOptions.WatershedNames, location);
            if (index >= 0 && index < RunoffOptions.StationCodes.Length)
            {
                location = RunoffOptions.StationCodes[index];
            }
        }
        RainfallLoader loader = new RainfallLoader();
        series = loader.GetRainSeries(rainfallName, period, location, this.timeOfConcentration);
        // A failed load is logged and leaves any earlier rainfall in place.
        if (series == null)
        {
            this.exporter.LogError(this.BuildLogPrefix() + "Invalid rainfall: " + location);
            return;
        }
        this.rainfall = series;
    }

    /// <summary>
    /// Turns cumulative depths into rates, in place. Before the window is reached, each value is
    /// the single-step increase times 60; from the window on, it is the mean increase over the last
    /// window steps times 60. With cumulative 0, 0.1, 0.25, 0.45 and window 2, the result is 0, 6,
    /// 7.5, 10.5.
    /// </summary>
    internal static void ConvertToIntensity(TimeSeriesType series, int window)
    {
        // The copy keeps the cumulative values, since series.Value is overwritten as the loop
        // goes.
        float[] cumulative = new float[series.Value.Length];
        Array.Copy(series.Value, cumulative, cumulative.Length);
        series.Value[0] = 0f;
        // Zeroing the copy's first entry makes step 1 measure from zero rather than from the
        // stored first value.
        cumulative[0] = 0f;
        for (int i = 1; i < series.Value.Length; i++)
        {
            if (i < window)
            {
                series.Value[i] = (cumulative[i] - cumulative[i - 1]) * 60f;
            }
            else
            {
                series.Value[i] = (cumulative[i] - cumulative[i - window]) / window * 60f;
            }
        }
    }

    private void ReadSoilType()
    {
        this.soilType = AppHelpers.GetShapeFieldString(this.GetShape(), RunoffOptions.FieldDefinitions()[22].GetFieldName());
        int index;
        // The table set follows isRevised, so ReadVersion must have run first.
        if (this.isRevised)
        {
            index = IndexOfOption(RunoffOptions.RevisedZoneKeys, this.soilType);
            this.SetRevisedSoilCurve(index);
        }
        else
        {
            index = IndexOfOption(RunoffOptions.LegacyZoneKeys, this.soilType);
            this.SetLegacySoilCurve(index);
        }
        // An unmatched type gives -1; the Set methods then return without changing soilCurve, and
        // the error is logged here.
        if (index < 0 || index > 6)
        {
            this.exporter.LogError(this.BuildLogPrefix() + "Invalid soil type: " + this.soilType);
        }
    }

    /// <summary>
    /// Legacy tables 0–6 each pair a rainfall breakpoint array with a coefficient array; any other
    /// index leaves soilCurve untouched.
    /// </summary>
    private void SetLegacySoilCurve(int index)
    {
        float[] rainfallValues;
        float[] coefficients;
        switch (index)
        {
            case 0:
                rainfallValues = LegacyRainfall0;
                coefficients = LegacyCoefficient0;
                break;
            case 1:
                rainfallValues = LegacyRainfall1;
                coefficients = LegacyCoefficient1;
                break;
            case 2:
                rainfallValues = LegacyRainfall2;
                coefficients = LegacyCoefficient2;
                break;
            case 3:
                rainfallValues = LegacyRainfall3;
                coefficients = LegacyCoefficient3;
                break;
            case 4:
                rainfallValues = LegacyRainfall4;
                coefficients = LegacyCoefficient4;
                break;
            case 5:
                rainfallValues = LegacyRainfall5;
                coefficients = LegacyCoefficient5;
                break;
            case 6:
                rainfallValues = LegacyRainfall6;
                coefficients = LegacyCoefficient6;
                break;
            default:
                return;
        }
        this.soilCurve = new SoilCurve(rainfallValues, coefficients);
    }

    /// <summary>
    /// Same selection as SetLegacySoilCurve, but from the revised tables.
    /// </summary>
    private void SetRevisedSoilCurve(int index)
    {
        float[] rainfallValues;
        float[] coefficients;
        switch (index)
        {
            case 0:
                rainfallValues = RevisedRainfall0;
                coefficients = RevisedCoefficient0;
                break;
            case 1:
                rainfallValues = RevisedRainfall1;
                coefficients = RevisedCoefficient1;
                break;
            case 2:
                rainfallValues = RevisedRainfall2;
                coefficients = RevisedCoefficient2;
                break;
            case 3:
                rainfallValues = RevisedRainfall3;
                coefficients = RevisedCoefficient3;
                break;
            case 4:
                rainfallValues = RevisedRainfall4;
                coefficients = RevisedCoefficient4;
                break;
            case 5:
                rainfallValues = RevisedRainfall5;
                coefficients = RevisedCoefficient5;
                break;
            case 6:
                rainfallValues = RevisedRainfall6;
                coefficients = RevisedCoefficient6;
                break;
            default:
                return;
        }
        this.soilCurve = new SoilCurve(rainfallValues, coefficients);
    }

    /// <summary>
    /// Returns the first position whose option matches value by AppHelpers.EqualsIgnoreCaseTrimmed,
    /// or -1 when none does; callers treat -1 as invalid.
    /// </summary>
    internal static int IndexOfOption(string[] options, string value)
    {
        for (int i = 0; i < options.Length; i++)
        {
            if (AppHelpers.EqualsIgnoreCaseTrimmed(options[i], value))
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Step 0 builds the whole series; each step, including 0, then copies its value into
    /// runoffSeries. Calling a later step first would read a runoff series that is not yet built.
    /// </summary>
    internal override void ApplyStep(int step)
    {
        if (step == 0)
        {
            this.runoff = this.ComputeRunoff();
        }
        this.runoffSeries.Value[step] = this.runoff.Value[step];
    }

    private TimeSeriesType ComputeRunoff()
    {
        TimeSeriesType flow = new TimeSeriesType();
        flow.ResizeData(this.rainfall.Time.Length);
        Array.Copy(this.rainfall.Time, flow.Time, flow.Time.Length);
        // rainfallSeries is taken from rainfall before any conversion. It is the series
        // ConvertUnitsToMetric may scale below, and the one GetTotalVolume reads.
        this.rainfallSeries = this.rainfall.Clone();
        this.rainfallSeries.ID = this.GetName();
        for (int i = 0; i < this.rainfall.Time.Length; i++)
        {
            float intensity = this.rainfall.Value[i];
            // The soil curve maps this step's rainfall value to a runoff coefficient.
            float coefficient = this.soilCurve.Evaluate(intensity);
            coefficient = this.AdjustForImpervious(coefficient);
            flow.Value[i] = this.ComputeFlow(coefficient, intensity);
        }
        // Fattening works on the flow before the first value is zeroed and before unit conversion,
        // so its volume test uses the unconverted numbers.
        this.ApplyFattening(flow);
        GigaChart.AccumulateRainfallSeries(flow, 0, this.runoffSeries, this.runoffSeries.Fn, false);
        // The first flow value is forced to 0 after fattening and after the GigaChart call.
        flow.Value[0] = 0f;
        ConvertUnitsToMetric(flow, this.rainfallSeries);
        return flow;
    }

    /// <summary>
    /// Acts only when a main form exists and its project uses SI. Flow values are then divided by
    /// 35.3147 and rainfall values multiplied by 25.4; otherwise both stay as they are. A null
    /// rainfall series is skipped.
    /// </summary>
    internal static void ConvertUnitsToMetric(TimeSeriesType flow, TimeSeriesType rainfallValues)
    {
        FormMain mainForm = AppContext.MainForm;
        if (mainForm != null && mainForm.GetProject().UnitSystem == FieldCatalog.TUnitSystem.SI)
        {
            for (int i = 0; i < flow.Value.Length; i++)
            {
                flow.Value[i] /= 35.3147f;
            }
            if (rainfallValues != null)
            {
                for (int i = 0; i < rainfallValues.Value.Length; i++)
                {
                    rainfallValues.Value[i] *= 25.4f;
                }
            }
        }
    }

    protected override double GetTotalVolume()
    {
        // Resamples the rainfall series through the exporter and returns the entry
        // ComputePeakFromSeries picks; the result is based on rainfall, not flow.
        return ComputePeakFromSeries(this.exporter.ResampleSeries(this.rainfallSeries, false));
    }

    /// <summary>
    /// Wraps the series as the only location of a function labelled mm/hr, lets
    /// ObjFunction.ComputeSeries fill the display info, and returns entry [9, 0] of its values
    /// table.
    /// </summary>
    internal static double ComputePeakFromSeries(TimeSeriesType series)
    {
        FunctionType function = new FunctionType();
        function.Type = GigaChart.DefaultFileLabel();
        function.DataUnits = "mm/hr";
        function.Locations.Add(series);
        FunctionDisplayInfo info = new FunctionDisplayInfo();
        ObjFunction.ComputeSeries(info, function, true);
        return info.values[9, 0];
    }

    /// <summary>
    /// Blends 0.95 for the impervious share with the soil coefficient for the rest. With half
    /// impervious and a coefficient of 0.4, the result is 0.95 × 0.5 + 0.5 × 0.4 = 0.675.
    /// </summary>
    private float AdjustForImpervious(float coefficient)
    {
        return (float)(0.95 * this.GetImperviousFraction() + (1.0 - this.GetImperviousFraction()) * coefficient);
    }

    /// <summary>
    /// Coefficient times rainfall value times area times 1.0083; 0.675, 2 and 3 acres give about
    /// 4.08.
    /// </summary>
    private float ComputeFlow(float coefficient, float intensity)
    {
        return coefficient * intensity * this.areaAcres * 1.0083f;
    }

    /// <summary>
    /// Adds flow until the series volume reaches fatteningDepth / 12 × areaAcres, so 1.25 over 3
    /// acres gives 0.3125. Types below 1, including -1, and a series already at or above the target
    /// are left alone.
    /// </summary>
    private void ApplyFattening(TimeSeriesType flow)
    {
        if (this.fatteningIndex < 1)
        {
            return;
        }
        int iteration = 0;
        float targetVolume = this.fatteningDepth / 12f * this.areaAcres;
        // Additions stay separate from flow until the loop ends, so each DistributeFattening pass
        // reshapes them against the unchanged flow.
        float[] additions = AppHelpers.RepeatToArray<float>(0f, flow.Value.Length);
        float volume = this.ComputeVolume(flow, additions);
        if (targetVolume <= volume)
        {
            return;
        }
        float peak;
        DateTime peakTime;
        this.FindPeak(flow, out peak, out peakTime);
        // The peak's offset in minutes from the first time is the centre of the weighting.
        double peakMinutes = (peakTime - flow.Time[0]).TotalMinutes;
        // The scale starts at zero and moves by a tenth of the deficit each pass, so an overshoot
        // is pulled back. The loop is capped at 500 passes.
        float scale = 0f;
        float deficit = targetVolume - volume;
        while (!(Math.Abs(deficit) < 0.001) && iteration < 500)
        {
            scale += deficit / 10f;
            additions = this.DistributeFattening(additions, flow, scale, peak, peakMinutes);
            volume = this.ComputeVolume(flow, additions);
            deficit = targetVolume - volume;
            iteration++;
        }
        // Only the last additions are applied; after 500 passes they are applied even if the
        // deficit is still 0.001 or more.
        for (int i = 0; i < additions.Length; i++)
        {
            flow.Value[i] += additions[i];
        }
    }

    /// <summary>
    /// Overwrites additions from index 1 on, while index 0 stays zero. Each value is scale × (1 −
    /// flow / peak) × w², with w = 1 / (1 + minutes from peak / 100). A point 50 minutes from the
    /// peak gets w² ≈ 0.444, and the peak itself gets nothing, since flow equals peak there.
    /// </summary>
    private float[] DistributeFattening(float[] additions, TimeSeriesType flow, float scale, float peak, double peakMinutes)
    {
        for (int i = 1; i < flow.Value.Length; i++)
        {
            double minutes = (flow.Time[i] - flow.Time[0]).TotalMinutes;
            double weight = 1.0 / (1.0 + Math.Abs(minutes - peakMinutes) / 100.0);
            float factor = (float)weight;
            additions[i] = scale * (1f - flow.Value[i] / peak) * factor * factor;
        }
        return additions;
    }

    /// <summary>
    /// Scans for the largest flow value; on ties the earliest index wins because the test is
    /// strict.
    /// </summary>
    private void FindPeak(TimeSeriesType flow, out float peak, out DateTime peakTime)
    {
        int peakIndex = 0;
        float maximum = flow.Value[0];
        for (int i = 1; i < flow.Value.Length; i++)
        {
            if (flow.Value[i] > maximum)
            {
                maximum = flow.Value[i];
                peakIndex = i;
            }
        }
        peak = flow.Value[peakIndex];
        peakTime = flow.Time[peakIndex];
    }

    /// <summary>
    /// Sums (flow + addition) × 60 over every value but the last and divides by 43560. Flows 1, 2,
    /// 3 with no additions give 180 / 43560 ≈ 0.00413.
    /// </summary>
    private float ComputeVolume(TimeSeriesType flow, float[] additions)
    {
        float volume = 0f;
        for (int i = 1; i < flow.Value.Length; i++)
        {
            volume += (flow.Value[i - 1] + additions[i - 1]) * 60f;
        }
        volume /= 43560f;
        return volume;
    }

    /// <summary>
    /// Legacy soil tables, one pair per soil index 0–6. Each pair holds rainfall breakpoints in
    /// rising order and the coefficients at the same positions, and is handed to SoilCurve.
    /// </summary>
    private static float[] LegacyRainfall0 = new float[] { 0f, 0.3f, 0.5f, 0.75f, 1f, 1.25f, 1.5f, 1.75f, 2f, 2.5f, 3f, 4f, 5f, 6f };

    private static float[] LegacyCoefficient0 = new float[] { 0f, 0.001f, 0.4f, 0.6f, 0.7f, 0.765f, 0.8f, 0.828f, 0.85f, 0.88f, 0.9f, 0.925f, 0.94f, 0.95f };

    private static float[] LegacyRainfall1 = new float[] { 0f, 0.4f, 0.75f, 1f, 1.25f, 1.5f, 2f, 2.5f, 3f, 3.5f, 4f, 5f, 6f, 7f };

    private static float[] LegacyCoefficient1 = new float[] { 0f, 0f, 0.45f, 0.591f, 0.663f, 0.709f, 0.762f, 0.8f, 0.829f, 0.85f, 0.868f, 0.89f, 0.903f, 0.91f };

    private static float[] LegacyRainfall2 = new float[] { 0f, 0.5f, 0.75f, 1f, 1.25f, 1.5f, 1.75f, 2f, 2.5f, 3f, 3.5f, 4f, 5f, 7f };

    private static float[] LegacyCoefficient2 = new float[] { 0f, 0f, 0.332f, 0.502f, 0.59f, 0.645f, 0.677f, 0.704f, 0.746f, 0.777f, 0.8f, 0.816f, 0.84f, 0.856f };

    private static float[] LegacyRainfall3 = new float[] { 0f, 0.65f, 0.75f, 1f, 1.5f, 2f, 2.5f, 3f, 3.5f, 4f, 4.5f, 5f, 5.5f, 6.5f };

    private static float[] LegacyCoefficient3 = new float[] { 0f, 0f, 0.14f, 0.36f, 0.57f, 0.647f, 0.692f, 0.727f, 0.752f, 0.77f, 0.785f, 0.795f, 0.802f, 0.809f };

    private static float[] LegacyRainfall4 = new float[] { 0f, 0.8f, 1f, 1.2f, 1.45f, 1.69f, 2.05f, 2.5f, 3f, 3.63f, 4.3f, 5f, 6f, 7f };

    private static float[] LegacyCoefficient4 = new float[] { 0f, 0f, 0.27f, 0.4f, 0.5f, 0.55f, 0.6f, 0.63f, 0.672f, 0.7f, 0.72f, 0.732f, 0.744f, 0.75f };

    private static float[] LegacyRainfall5 = new float[] { 0f, 0.925f, 1f, 1.1f, 1.2f, 1.425f, 1.725f, 2.05f, 2.4f, 3f, 3.8f, 4.7f, 5.6f, 7f };

    private static float[] LegacyCoefficient5 = new float[] { 0f, 0.001f, 0.17f, 0.25f, 0.31f, 0.37f, 0.42f, 0.46f, 0.49f, 0.53f, 0.57f, 0.6f, 0.62f, 0.643f };

    private static float[] LegacyRainfall6 = new float[] { 0f, 1.85f, 2f, 2.27f, 2.65f, 3f, 3.34f, 3.9f, 4.5f, 5f, 5.6f, 6f, 6.6f, 7f };

    private static float[] LegacyCoefficient6 = new float[] { 0f, 0.001f, 0.09f, 0.2f, 0.3f, 0.36f, 0.4f, 0.45f, 0.49f, 0.515f, 0.54f, 0.56f, 0.58f, 0.593f };

    /// <summary>
    /// Revised soil tables, chosen by SetRevisedSoilCurve in the same way as the legacy pairs.
    /// </summary>
    private static float[] RevisedRainfall0 = new float[] { 0f, 0.3f, 0.5f, 0.75f, 1f, 1.25f, 1.5f, 1.75f, 2f, 2.5f, 3f, 4f, 5f, 7f };

    private static float[] RevisedCoefficient0 = new float[] { 0f, 0.001f, 0.2308f, 0.3461f, 0.4038f, 0.4413f, 0.4615f, 0.4777f, 0.4904f, 0.5077f, 0.5192f, 0.5336f, 0.5423f, 0.55f };

    private static float[] RevisedRainfall1 = new float[] { 0f, 0.4f, 0.75f, 1f, 1.25f, 1.5f, 2f, 2.5f, 3f, 3.5f, 4f, 5f, 6f, 7f };

    private static float[] RevisedCoefficient1 = new float[] { 0f, 0.001f, 0.2596f, 0.3409f, 0.3825f, 0.409f, 0.4396f, 0.4615f, 0.4782f, 0.4904f, 0.5007f, 0.5134f, 0.5209f, 0.525f };

    private static float[] RevisedRainfall2 = new float[] { 0f, 0.5f, 0.75f, 1f, 1.25f, 1.5f, 1.75f, 2f, 2.5f, 3f, 3.5f, 4f, 5f, 7f };

    private static float[] RevisedCoefficient2 = new float[] { 0f, 0.001f, 0.1915f, 0.2896f, 0.3404f, 0.3721f, 0.3905f, 0.4061f, 0.4304f, 0.4482f, 0.4615f, 0.4707f, 0.4846f, 0.4938f };

    private static float[] RevisedRainfall3 = new float[] { 0f, 0.65f, 0.75f, 1f, 1.5f, 2f, 2.5f, 3f, 3.5f, 4f, 4.5f, 5f, 5.5f, 7f };

    private static float[] RevisedCoefficient3 = new float[] { 0f, 0.001f, 0.0808f, 0.2077f, 0.3288f, 0.3732f, 0.3992f, 0.4194f, 0.4338f, 0.4442f, 0.4529f, 0.4586f, 0.4627f, 0.4668f };

    private static float[] RevisedRainfall4 = new float[] { 0f, 0.8f, 1f, 1.2f, 1.45f, 1.69f, 2.05f, 2.5f, 3f, 3.63f, 4.3f, 5f, 6f, 7f };

    private static float[] RevisedCoefficient4 = new float[] { 0f, 0.001f, 0.1558f, 0.2308f, 0.2884f, 0.3173f, 0.3461f, 0.3634f, 0.3877f, 0.4038f, 0.4154f, 0.4223f, 0.4292f, 0.4327f };

    private static float[] RevisedRainfall5 = new float[] { 0f, 0.925f, 1f, 1.1f, 1.2f, 1.425f, 1.725f, 2.05f, 2.4f, 3f, 3.8f, 4.7f, 5.6f, 7f };

    private static float[] RevisedCoefficient5 = new float[] { 0f, 0.001f, 0.0883f, 0.1299f, 0.1611f, 0.1922f, 0.2182f, 0.239f, 0.2546f, 0.2754f, 0.2961f, 0.3117f, 0.3221f, 0.3341f };

    private static float[] RevisedRainfall6 = new float[] { 0f, 1.85f, 2f, 2.27f, 2.65f, 3f, 3.34f, 3.9f, 4.5f, 5f, 5.6f, 6f, 6.6f, 7f };

    private static float[] RevisedCoefficient6 = new float[] { 0f, 0.001f, 0.0468f, 0.1039f, 0.1559f, 0.187f, 0.2078f, 0.2338f, 0.2546f, 0.2676f, 0.2806f, 0.2909f, 0.3013f, 0.3081f };
}

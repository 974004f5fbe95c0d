/*
 * Holds one subcatchment read from a GIS shape, along with the shared steps of its runoff
 * calculation. Create picks a subclass from a method code, and the constructor reads area, width,
 * slope, imperviousness, curve number and infiltration method from shape fields. ValidateInputs
 * logs bad inputs and resolves the rain gauge. Subclasses then fill runoffSeries through ApplyStep
 * and the other virtual hooks. WriteResults writes volumes, depth, peak flow and runoff
 * coefficient back to the shape. Every step reaches the project and the error log through the
 * shared exporter.
 */
using System;
using System.Collections.Generic;
using TatukGIS.NDK;
using PCSWMM;
using LyrProp = PCSWMM.LyrProp;

internal class SubcatchmentModel {
	private TatukGIS.NDK.TGIS_Shape shape;
	private string name;
	private string outletNode;
	private double area;
	private double width;
	private double slope;
	private double imperviousFraction;
	/// <summary>
	/// Filled by subclasses and read by WritePeakFlow, so it must be set before WriteResults.
	/// </summary>
	internal PCSWMM.TimeSeriesType runoffSeries;
	internal PCSWMM.TimeSeriesType infiltrationSeries;
	internal PCSWMM.TimeSeriesType rainfallSeries;
	private RainfallWindow rainGage;
	protected InfiltrationModel infiltrationModel;
	private double conductance;
	private double curveNumber;
	private double storage;
	/// <summary>
	/// Integer value of the project's UnitSystem, or 0 when there is no project; passed to
	/// InfiltrationModel.GetTableValue.
	/// </summary>
	private int unitSystemCode;
	internal ArmInterfaceExporter exporter;
	// Older name of exporter used by the hydrograph classes.
	internal ArmInterfaceExporter gclass181_0 => exporter;
	// Name of exporter used by the infiltration models.
	internal ArmInterfaceExporter project => exporter;
	/// <summary>
	/// Index found from the method name on the shape; a value of 2 makes ValidateInputs resolve a
	/// conductance.
	/// </summary>
	private int infiltrationMethod;

	internal TatukGIS.NDK.TGIS_Shape GetShape() {
		return this.shape;
	}

	private void SetShape(TatukGIS.NDK.TGIS_Shape value) {
		this.shape = value;
	}

	internal string GetName() {
		return this.name;
	}

	private void SetName(string value) {
		this.name = value;
	}

	internal string GetOutletNode() {
		return this.outletNode;
	}

	private void SetOutletNode(string value) {
		this.outletNode = value;
	}

	internal double GetArea() {
		return this.area;
	}

	private void SetArea(double value) {
		this.area = value;
	}

	internal double GetWidth() {
		return this.width;
	}

	private void SetWidth(double value) {
		this.width = value;
	}

	internal double GetSlope() {
		return this.slope;
	}

	private void SetSlope(double value) {
		this.slope = value;
	}

	internal double GetImperviousFraction() {
		return this.imperviousFraction;
	}

	private void SetImperviousFraction(double value) {
		this.imperviousFraction = value;
	}

	internal RainfallWindow GetRainGage() {
		return this.rainGage;
	}

	private void SetRainGage(RainfallWindow value) {
		this.rainGage = value;
	}

	internal double GetConductance() {
		return this.conductance;
	}

	private void SetConductance(double value) {
		this.conductance = value;
	}

	internal double GetCurveNumber() {
		return this.curveNumber;
	}

	private void SetCurveNumber(double value) {
		this.curveNumber = value;
	}

	internal double GetStorage() {
		return this.storage;
	}

	internal void SetStorage(double value) {
		this.storage = value;
	}

	public int GetUnitSystemCode() {
		return this.unitSystemCode;
	}

	private void SetUnitSystemCode(int value) {
		this.unitSystemCode = value;
	}

	/// <summary>
	/// A null shape leaves every input at zero and names the model unitTest; ApplyDefaults can then
	/// fill test values.
	/// </summary>
	public SubcatchmentModel(TatukGIS.NDK.TGIS_Shape shape, ArmInterfaceExporter exporter) {
		this.exporter = exporter;
		if (exporter != null && exporter.Project() != null) {
			this.SetUnitSystemCode((int)exporter.Project().UnitSystem);
		} else {
			this.SetUnitSystemCode(0);
		}
		if (shape != null) {
			this.LoadFromShape(shape);
		} else {
			this.SetName("unitTest");
		}
	}

	/// <summary>
	/// Maps a method code to a subclass: -999 is peak flow, 0 is plain, and 1 is a user-entered or
	/// dimensionless unit hydrograph depending on the shape. Codes 2 through 9 select the other
	/// types, and any other code returns null.
	/// </summary>
	internal static SubcatchmentModel Create(int method, TatukGIS.NDK.TGIS_Shape shape, ArmInterfaceExporter exporter) {
		if (method == -999) {
			return new PeakFlowSubcatchment(shape, exporter);
		}
		if (method == 0) {
			return new PlainSubcatchment(shape, exporter);
		}
		if (method == 1) {
			if (DimensionlessUnitHydrograph.IsUserEntered(shape)) {
				return new UnitHydrographModel(shape, exporter);
			}
			return new DimensionlessUnitHydrograph(shape, exporter);
		} else {
			if (method == 3) {
				return new SubcatchmentHydrograph(shape, exporter);
			}
			if (method == 4) {
				return new RoutedSubcatchment(shape, exporter);
			}
			if (method == 5) {
				return new RunoffHydrograph(shape, exporter);
			}
			if (method == 2) {
				return new UnitHydrographCurve(shape, exporter);
			}
			if (method == 6) {
				return new DirectSubcatchment(shape, exporter);
			}
			if (method == 7) {
				return new RainfallRunoffModel(shape, exporter);
			}
			if (method == 8) {
				return new CurveOptions(shape, exporter);
			}
			if (method == 9) {
				return new ConvolutionSubcatchment(shape, exporter);
			}
			return null;
		}
	}

	/// <summary>
	/// Only six types get a name from UnitHydrographMethods; other types fall back to one localized
	/// string.
	/// </summary>
	protected virtual string GetTypeLabel() {
		if (this is PlainSubcatchment) {
			return RunoffOptions.UnitHydrographMethods[0];
		}
		if (this is DimensionlessUnitHydrograph) {
			return RunoffOptions.UnitHydrographMethods[1];
		}
		if (this is UnitHydrographCurve) {
			return RunoffOptions.UnitHydrographMethods[2];
		}
		if (this is SubcatchmentHydrograph) {
			return RunoffOptions.UnitHydrographMethods[3];
		}
		if (this is RoutedSubcatchment) {
			return RunoffOptions.UnitHydrographMethods[4];
		}
		if (this is RunoffHydrograph) {
			return RunoffOptions.UnitHydrographMethods[5];
		}
		return Localizer2.GetLocalizedString("274");
	}

	private void LoadFromShape(TatukGIS.NDK.TGIS_Shape shape) {
		this.SetShape(shape);
		this.SetName((shape != null) ? ShapeExtensions.GetName(shape) : null);
		this.SetOutletNode(AppHelpers.GetShapeFieldString(shape, "Outlet"));
		this.SetArea(Convert.ToDouble(AppHelpers.GetShapeFieldString(shape, "Area")));
		string fieldName = FieldCatalog.GetFields()[9].Name;
		this.SetWidth(Convert.ToDouble(AppHelpers.GetShapeFieldString(shape, fieldName)));
		fieldName = FieldCatalog.GetFields()[51].Name;
		this.SetSlope(Convert.ToDouble(AppHelpers.GetShapeFieldString(shape, fieldName)));
		double impervious = Convert.ToDouble(AppHelpers.GetShapeFieldString(shape, "Imperv"));
		impervious /= 100.0;
		this.SetImperviousFraction(impervious);
		fieldName = RunoffOptions.FieldDefinitions()[5].GetFieldName();
		this.SetCurveNumber(Convert.ToDouble(shape.GetField(fieldName)));
		string methodName = AppHelpers.GetShapeFieldString(shape, RunoffOptions.FieldDefinitions()[2].GetFieldName());
		this.infiltrationMethod = InfiltrationModel.FindMethodIndex(methodName);
	}

	internal virtual void ApplyStep(int step) {
	}

	/// <summary>
	/// Storage is the concentration time from the shape; a non-positive value is logged but still
	/// kept.
	/// </summary>
	internal virtual void InitializeStorage() {
		this.SetStorage(RunoffTypeValues.ComputeConcentrationTime(this.GetShape(), this));
		if (this.GetStorage() <= 0.0) {
			FieldCatalog.FieldDefinition field = RunoffOptions.FieldDefinitions()[1];
			this.exporter?.LogError(this.BuildLogPrefix() + string.Format(Localizer2.GetLocalizedString("3682"), field.Caption, this.GetStorage(), AppConstants.DisplayLabels()[0], this.GetName()));
		}
	}

	/// <summary>
	/// Multiplies runoff in place and does nothing when no series is allocated.
	/// </summary>
	internal void ScaleSeries(float multiplier) {
		if (this.runoffSeries != null && this.runoffSeries.Value != null) {
			for (int i = 0; i < this.runoffSeries.Value.Length; i++) {
				TimeSeriesType series = this.runoffSeries;
				series.Value[i] *= multiplier;
			}
		}
	}

	internal virtual string GetLabel() {
		return this.GetName();
	}

	protected virtual string FormatStorage() {
		return Math.Round(this.GetStorage(), 2).ToString();
	}

	/// <summary>
	/// Prefix built from the first display label, word spacing, name and colon, used on logged
	/// messages.
	/// </summary>
	internal string BuildLogPrefix() {
		return AppConstants.DisplayLabels()[0] + AppConstants.WordSpacing() + this.GetName() + AppConstants.ColonSeparator();
	}

	/// <summary>
	/// Logged problems do not stop validation; only a rain gauge that cannot be resolved returns
	/// false. RainfallRunoffModel skips the width check and, like CurveOptions, stops after the
	/// geometry checks. DirectSubcatchment stops before the rain gauge. Conductance is resolved
	/// only for infiltration method 2 and is otherwise zero.
	/// </summary>
	internal virtual bool ValidateInputs(Dictionary<string, RainfallWindow> rainGages) {
		bool isRainfallRunoff = this is RainfallRunoffModel;
		bool isCurveOptions = this is CurveOptions;
		if (this.exporter.Project().FindNodeById(this.GetOutletNode()) == null) {
			this.exporter.LogError(string.Format(Localizer2.GetLocalizedString("3581"), this.GetOutletNode(), this.GetName()));
		}
		if (this.GetArea() <= 0.0) {
			this.exporter.LogError(string.Format(Localizer2.GetLocalizedString("3582"), this.GetArea(), this.GetName()));
		}
		if (!isRainfallRunoff) {
			// Width must lie in (0, 100].
			if (this.GetWidth() <= 0.0 || this.GetWidth() > 100.0) {
				this.exporter.LogError(string.Format(Localizer2.GetLocalizedString("3584"), this.GetWidth(), this.GetName()));
			}
		}
		if (this.GetSlope() <= 0.0) {
			this.exporter.LogError(string.Format(Localizer2.GetLocalizedString("3585"), this.GetSlope(), this.GetName()));
		}
		if (isRainfallRunoff || isCurveOptions) {
			return true;
		}
		if (this.infiltrationMethod == 2) {
			this.SetConductance(InfiltrationValues.ResolveValue(this.GetShape(), this));
		} else {
			this.SetConductance(0.0);
		}
		if (this is DirectSubcatchment) {
			return true;
		}
		if (!this.ResolveRainGage(rainGages)) {
			return false;
		}
		// The gauge series is cloned and given this subcatchment's name as its ID.
		this.rainfallSeries = this.GetRainGage().GetSeries().Clone();
		this.rainfallSeries.ID = this.GetName();
		return true;
	}

	/// <summary>
	/// Both checks log the field caption and value and return false for zero or negative input.
	/// </summary>
	internal bool CheckConductance() {
		if (this.GetConductance() <= 0.0) {
			FieldCatalog.FieldDefinition field = RunoffOptions.FieldDefinitions()[4];
			this.exporter.LogError(this.BuildLogPrefix() + string.Format(Localizer2.GetLocalizedString("8456"), field.Caption, this.GetConductance()));
			return false;
		}
		return true;
	}

	internal bool CheckCurveNumber() {
		if (this.GetCurveNumber() <= 0.0) {
			FieldCatalog.FieldDefinition field = RunoffOptions.FieldDefinitions()[5];
			this.exporter.LogError(this.BuildLogPrefix() + string.Format(Localizer2.GetLocalizedString("8456"), field.Caption, this.GetCurveNumber()));
			return false;
		}
		return true;
	}

	/// <summary>
	/// The dictionary caches gauges by name across subcatchments. A miss asks the exporter and
	/// stores the result, so later subcatchments on the same gauge reuse it; a failed lookup adds
	/// nothing.
	/// </summary>
	private bool ResolveRainGage(Dictionary<string, RainfallWindow> rainGages) {
		RainfallWindow window;
		string gageName = AppHelpers.GetShapeFieldString(this.GetShape(), "RainGage");
		if (rainGages.ContainsKey(gageName)) {
			rainGages.TryGetValue(gageName, out window);
		} else {
			if (!this.exporter.TryGetRaingageSeries(this.GetName(), gageName, out window)) {
				return false;
			}
			rainGages.Add(gageName, window);
		}
		this.SetRainGage(window);
		return true;
	}

	/// <summary>
	/// Fixed inputs for running without a shape; OnDefaultsApplied lets subclasses finish their own
	/// setup.
	/// </summary>
	internal void ApplyDefaults(RainfallWindow window) {
		this.SetRainGage(window);
		this.SetArea(1.2511);
		this.SetSlope(83.407);
		this.SetWidth(0.5);
		this.SetImperviousFraction(0.25);
		this.OnDefaultsApplied();
	}

	internal virtual void OnDefaultsApplied() {
	}

	public override string ToString() {
		return this.GetLabel();
	}

	/// <summary>
	/// Skipped when there is no shape. Every result field is reset to "0" first, so earlier values
	/// are cleared. The volume step writes depth before the coefficient reads it, and subclass
	/// attributes follow. Expression fields run last, so they see the fresh values.
	/// </summary>
	internal void WriteResults(List<LyrProp.TField> expressionFields, double volume) {
		if (this.GetShape() == null) {
			return;
		}
		string[] fieldNames = RunoffSettings.GetFieldNames();
		for (int i = 0; i < fieldNames.Length; i++) {
			this.GetShape().SetField(fieldNames[i], "0");
		}
		if (this.exporter.Project().UnitSystem == FieldCatalog.TUnitSystem.SI) {
			this.WriteVolumesMetric(volume);
		} else {
			this.WriteVolumesImperial(volume);
		}
		this.WritePeakFlow();
		this.WriteAttributes(this.GetShape());
		if (expressionFields != null && expressionFields.Count > 0) {
			ShapeExtensions.ApplyExpressionFields(this.GetShape(), expressionFields);
		}
	}

	private void WritePeakFlow() {
		// Min and max are refreshed before the peak is read; the peak is scaled by the project's
		// flow unit factor and rounded to three places.
		this.runoffSeries.UpdateMinMax();
		double peak = this.runoffSeries.MaxValue * this.exporter.Project().GetFlowUnitFactor();
		string fieldName = RunoffOptions.TotalDefinitions()[4].Name;
		this.GetShape().SetField(fieldName, Math.Round(peak, 3));
	}

	/// <summary>
	/// Coefficient = depth ÷ the total from GetTotalVolume; depth 1.2 and total 3 give 0.4. The
	/// total itself is stored unrounded.
	/// </summary>
	private void WriteRunoffCoefficient(double depth) {
		double total = this.GetTotalVolume();
		string fieldName = RunoffOptions.TotalDefinitions()[0].Name;
		this.GetShape().SetField(fieldName, total);
		double coefficient = depth / total;
		fieldName = RunoffOptions.TotalDefinitions()[5].Name;
		this.GetShape().SetField(fieldName, Math.Round(coefficient, 3));
	}

	/// <summary>
	/// Reads back the six total fields written by WriteResults, so it reflects a run only after
	/// that call. The name is padded to 20 characters and each value to 11.
	/// </summary>
	internal string FormatSummaryRow() {
		string separator = " ";
		return ReportWriter.PadToWidth(this.GetName(), 20) + separator + ReportWriter.PadToWidth(this.GetFieldText(RunoffOptions.TotalDefinitions()[0].Name), 11) + separator + ReportWriter.PadToWidth(this.GetFieldText(RunoffOptions.TotalDefinitions()[1].Name), 11) + separator + ReportWriter.PadToWidth(this.GetFieldText(RunoffOptions.TotalDefinitions()[2].Name), 11) + separator + ReportWriter.PadToWidth(this.GetFieldText(RunoffOptions.TotalDefinitions()[3].Name), 11) + separator + ReportWriter.PadToWidth(this.GetFieldText(RunoffOptions.TotalDefinitions()[4].Name), 11) + separator + ReportWriter.PadToWidth(this.GetFieldText(RunoffOptions.TotalDefinitions()[5].Name), 11);
	}

	private string GetFieldText(string fieldName) {
		return AppHelpers.GetShapeFieldString(this.GetShape(), fieldName);
	}

	/// <summary>
	/// Index selects a TotalDefinitions entry, whose shape field is read as a number.
	/// </summary>
	internal double GetNumericField(int index) {
		string fieldName = RunoffOptions.TotalDefinitions()[index].Name;
		return AppHelpers.GetShapeFieldDouble(this.GetShape(), fieldName);
	}

	private void WriteVolumesImperial(double volume) {
		// Example: volume 1,000,000 stores 7.48052 (× 7.48052 ÷ 1,000,000). Depth = volume × 12 ÷
		// (area ÷ 2.2956E-05).
		double gallons = volume * 7.48052 / 1000000.0;
		string fieldName = RunoffOptions.TotalDefinitions()[3].Name;
		this.GetShape().SetField(fieldName, Math.Round(gallons, 3));
		double depth = volume * 12.0 / (this.GetArea() / 2.2956E-05);
		fieldName = RunoffOptions.TotalDefinitions()[2].Name;
		this.GetShape().SetField(fieldName, Math.Round(depth, 3));
		this.WriteRunoffCoefficient(depth);
	}

	/// <summary>
	/// Defaults to the rain gauge scale, which becomes the denominator of the runoff coefficient.
	/// </summary>
	protected virtual double GetTotalVolume() {
		return this.GetRainGage().GetScale();
	}

	private void WriteVolumesMetric(double volume) {
		// Example: volume 5000 over area 2 stores 5, and depth = 5000 ÷ 2 ÷ 10 = 250.
		double thousands = volume / 1000.0;
		string fieldName = RunoffOptions.TotalDefinitions()[3].Name;
		this.GetShape().SetField(fieldName, Math.Round(thousands, 3));
		double depth = volume / this.GetArea() / 10.0;
		fieldName = RunoffOptions.TotalDefinitions()[2].Name;
		this.GetShape().SetField(fieldName, Math.Round(depth, 3));
		this.WriteRunoffCoefficient(depth);
	}

	/// <summary>
	/// Hook for subclass-specific result fields, called by WriteResults after the peak flow.
	/// </summary>
	protected virtual void WriteAttributes(TatukGIS.NDK.TGIS_Shape shape) {
	}

	/// <summary>
	/// Receives the run's time steps; InfiltrationSubcatchment allocates its infiltration series
	/// here.
	/// </summary>
	internal virtual void AllocateSeries(DateTime[] timeArray) {
	}

	internal virtual bool UsesRouting() {
		return false;
	}

	internal virtual bool HasOutflow() {
		return false;
	}

	internal virtual void PrepareStep() {
	}

	internal virtual double GetRetentionDepth() {
		return 0.0;
	}
}

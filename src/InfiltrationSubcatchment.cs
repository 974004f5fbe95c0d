/*
 * Adds depression storage and infiltration losses to a subcatchment. ValidateInputs creates the
 * infiltration model from the shape and sizes the impervious and pervious depression capacities.
 * ConsumeCapacity and ComputeInfiltrationExcess then turn a rainfall rate into an excess rate step
 * by step, filling those capacities first. Meanwhile infiltration is recorded into
 * infiltrationSeries and totalled for WriteAttributes. The stored volumes persist across calls, so
 * steps must be fed in order, and AllocateSeries must precede the first infiltration call.
 */
using System;
using System.Collections.Generic;
using TatukGIS.NDK;
using PCSWMM;

internal class InfiltrationSubcatchment : SubcatchmentModel {
	private double perviousCapacity;
	private double imperviousCapacity;
	private double storedVolume;
	private double perviousStoredVolume;
	private double infiltrationVolume;

	public InfiltrationSubcatchment(TatukGIS.NDK.TGIS_Shape shape, ArmInterfaceExporter exporter) : base(shape, exporter) {
	}

	/// <summary>
	/// Curve-number retention is S = 1000/CN − 10, or 25400/CN − 254 in SI, and the method returns
	/// 0.2·S. For example, CN 80 gives S = 2.5 and a result of 0.5. A non-positive CN is logged and
	/// yields 0.
	/// </summary>
	internal override double GetRetentionDepth() {
		if (!this.CheckCurveNumber()) {
			return 0.0;
		}
		double retention;
		if (this.exporter.Project().UnitSystem == FieldCatalog.TUnitSystem.SI) {
			retention = 25400.0 / this.GetCurveNumber() - 254.0;
		} else {
			retention = 1000.0 / this.GetCurveNumber() - 10.0;
		}
		return 0.2 * retention;
	}

	internal override bool ValidateInputs(Dictionary<string, RainfallWindow> rainGages) {
		bool result = base.ValidateInputs(rainGages);
		this.CreateInfiltrationModel();
		this.ComputeDepressionStorage();
		return result;
	}

	private void ComputeDepressionStorage() {
		string fieldName = FieldCatalog.GetFields()[14].GetFieldName();
		double perviousDepth = Convert.ToDouble(this.GetShape().GetField(fieldName));
		// Capacity = depth × area share ÷ table value 1 × area ÷ table value 2, using the unit
		// system in use.
		this.perviousCapacity = perviousDepth * (1.0 - this.GetImperviousFraction()) / InfiltrationModel.GetTableValue(1, this.GetUnitSystemCode()) * this.GetArea() / InfiltrationModel.GetTableValue(2, this.GetUnitSystemCode());
		fieldName = FieldCatalog.GetFields()[13].GetFieldName();
		double imperviousDepth = Convert.ToDouble(this.GetShape().GetField(fieldName));
		this.imperviousCapacity = imperviousDepth * this.GetImperviousFraction() / InfiltrationModel.GetTableValue(1, this.GetUnitSystemCode()) * this.GetArea() / InfiltrationModel.GetTableValue(2, this.GetUnitSystemCode());
	}

	private void CreateInfiltrationModel() {
		this.infiltrationModel = InfiltrationModel.Create(this.GetShape(), this);
	}

	protected double ConsumeCapacity(double rate, int step) {
		// Once the stored volume reaches capacity, the rate passes through unchanged.
		if (this.storedVolume < this.imperviousCapacity) {
			rate /= InfiltrationModel.GetTableValue(0, this.GetUnitSystemCode());
			double imperviousArea = this.GetArea() * this.GetImperviousFraction() / InfiltrationModel.GetTableValue(2, this.GetUnitSystemCode());
			this.storedVolume += rate * this.exporter.ComputeStepSeconds() * imperviousArea;
			if (this.storedVolume <= this.imperviousCapacity) {
				rate = 0.0;
			} else {
				// Only the volume above capacity leaves as runoff this step. For example, capacity
				// 10 and stored 13 give an excess of 3, converted back to a rate.
				rate = (this.storedVolume - this.imperviousCapacity) / imperviousArea / this.exporter.ComputeStepSeconds();
			}
			rate *= InfiltrationModel.GetTableValue(0, this.GetUnitSystemCode());
		}
		return rate;
	}

	protected double ComputeInfiltrationExcess(double rate, int step) {
		// With no model or no pervious area, the rate is returned unconverted and nothing is
		// recorded.
		if (this.infiltrationModel == null) {
			return rate;
		}
		double perviousFraction = 1.0 - this.GetImperviousFraction();
		if (perviousFraction <= 0.0) {
			return rate;
		}
		rate /= this.infiltrationModel.GetTableValueForModel(0);
		double initialValue = 0.0;
		double infiltration = this.infiltrationModel.ComputeRate(this.exporter.ComputeStepSeconds(), rate, initialValue);
		this.RecordInfiltration(infiltration, step);
		// Other models fill pervious depression storage with rate minus infiltration until it
		// overflows. The initial-constant and exponential models, or an already overflowing store,
		// simply subtract infiltration, floored at zero.
		if (!(this.perviousStoredVolume > this.perviousCapacity) && !(this.infiltrationModel is InitialConstantRateModel) && !(this.infiltrationModel is ExponentialInfiltration)) {
			double perviousArea = this.GetArea() * perviousFraction / this.infiltrationModel.GetTableValueForModel(2);
			this.perviousStoredVolume += (rate - infiltration) * this.exporter.ComputeStepSeconds() * perviousArea;
			if (this.perviousStoredVolume <= this.perviousCapacity) {
				rate = 0.0;
			} else {
				rate = (this.perviousStoredVolume - this.perviousCapacity) / perviousArea / this.exporter.ComputeStepSeconds();
			}
		} else {
			rate = Math.Max(rate - infiltration, 0.0);
		}
		rate *= this.infiltrationModel.GetTableValueForModel(0);
		return rate;
	}

	private void RecordInfiltration(double rate, int step) {
		// Values are stored one step later, and steps past the series end are dropped. The rate is
		// rounded to five decimals and weighted by the pervious fraction before being added to the
		// volume.
		step++;
		if (step >= this.infiltrationSeries.Value.Length) {
			return;
		}
		rate = Math.Round(rate * this.infiltrationModel.GetTableValueForModel(0), 5) * (1.0 - this.GetImperviousFraction());
		this.infiltrationSeries.Value[step] = (float)rate;
		this.infiltrationVolume += rate * this.exporter.ComputeStepHours();
	}

	/// <summary>
	/// Must run before infiltration is recorded, since RecordInfiltration writes into this series;
	/// the volume total restarts at zero.
	/// </summary>
	internal override void AllocateSeries(DateTime[] timeArray) {
		this.infiltrationSeries = new PCSWMM.TimeSeriesType {
			ID = this.GetName(),
			IsLoaded = true,
			Time = timeArray,
			Value = new float[timeArray.Length]
		};
		this.infiltrationVolume = 0.0;
	}

	protected override void WriteAttributes(TatukGIS.NDK.TGIS_Shape shape) {
		string fieldName = RunoffOptions.TotalDefinitions()[1].Name;
		this.GetShape().SetField(fieldName, Math.Round(this.infiltrationVolume, 3));
	}
}

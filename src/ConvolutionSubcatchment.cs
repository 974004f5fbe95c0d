/*
 * Computes a subcatchment's runoff by convolution. Each rainfall step is split into impervious and
 * pervious excess by the inherited storage and infiltration methods. Each excess step is spread
 * over later steps by a unit response built from that area share and the storage time. The summed
 * series is copied into runoffSeries one step at a time. ValidateInputs must run first because it
 * sets the storage and the time factor.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using TatukGIS.NDK;
using PCSWMM;

internal class ConvolutionSubcatchment : InfiltrationSubcatchment {
	private PCSWMM.TimeSeriesType convolvedSeries;
	private float timeFactor;

	public ConvolutionSubcatchment(TatukGIS.NDK.TGIS_Shape shape, ArmInterfaceExporter exporter) : base(shape, exporter) {
	}

	internal override string GetLabel() {
		double displayArea;
		if (this.exporter.Project().UnitSystem == FieldCatalog.TUnitSystem.SI) {
			// In SI the area is multiplied by 0.404686 before display. The row pads name, area,
			// impervious percent and storage to 20, 8, 8 and 22 characters.
			displayArea = this.GetArea() * 0.404686;
		} else {
			displayArea = this.GetArea();
		}
		string separator = " ";
		return ReportWriter.PadToWidth(this.GetName(), 20) + separator + ReportWriter.PadToWidth(displayArea.ToString(), 8) + separator + ReportWriter.PadToWidth((this.GetImperviousFraction() * 100.0).ToString(), 8) + separator + ReportWriter.PadToWidth(this.FormatStorage(), 22);
	}

	internal override bool ValidateInputs(Dictionary<string, RainfallWindow> rainGages) {
		bool result = base.ValidateInputs(rainGages);
		this.InitializeStorage();
		this.timeFactor = 360f;
		return result;
	}

	internal override void ApplyStep(int step) {
		if (step == 0) {
			// The whole series is convolved once at step 0, so stepping must begin at 0.
			this.convolvedSeries = this.ConvolveRunoff();
		}
		this.runoffSeries.Value[step] = this.convolvedSeries.Value[step];
	}

	private PCSWMM.TimeSeriesType ConvolveRunoff() {
		PCSWMM.TimeSeriesType rainfall = this.GetRainGage().GetSeries();
		PCSWMM.TimeSeriesType result = new PCSWMM.TimeSeriesType();
		result.ResizeData(rainfall.Time.Length);
		Array.Copy(rainfall.Time, result.Time, result.Time.Length);
		double subArea = this.GetArea() * this.GetImperviousFraction();
		float[] imperviousResponse = this.BuildUnitResponse(subArea);
		subArea = this.GetArea() - subArea;
		float[] perviousResponse = this.BuildUnitResponse(subArea);
		int responseIndex;
		int stepCount = result.Time.Length;
		int imperviousLength = imperviousResponse.Length;
		int perviousLength = perviousResponse.Length;
		float[] imperviousExcess = null;
		float[] perviousExcess = null;
		imperviousExcess = new float[stepCount];
		perviousExcess = new float[stepCount];
		// Both excess methods keep running storage, so they are called once per step, in order.
		for (int i = 0; i < stepCount; i++) {
			imperviousExcess[i] = (float)this.ConsumeCapacity(rainfall.Value[i], i);
			perviousExcess[i] = (float)this.ComputeInfiltrationExcess(rainfall.Value[i], i);
		}
		for (int j = 0; j < result.Time.Length; j++) {
			responseIndex = 0;
			// Excess at step j feeds steps j+1 through j+length, truncated at the series end, with
			// each part divided by timeFactor.
			for (int k = j; k < j + imperviousLength; k++) {
				if (k + 1 >= stepCount) {
					break;
				}
				result.Value[k + 1] += imperviousExcess[j] * imperviousResponse[responseIndex] / this.timeFactor;
				responseIndex++;
			}
			responseIndex = 0;
			for (int l = j; l < j + perviousLength; l++) {
				if (l + 1 >= stepCount) {
					break;
				}
				result.Value[l + 1] += perviousExcess[j] * perviousResponse[responseIndex] / this.timeFactor;
				responseIndex++;
			}
		}
		return result;
	}

	/// <summary>
	/// Splits volume into equal parts, one per whole step in the storage time, plus any positive
	/// remainder. Example: volume 10, storage 32 and 5-minute steps give 6 parts of 1.5625 (sum
	/// 9.375) and a remainder of 0.625.
	/// </summary>
	private float[] BuildUnitResponse(double volume) {
		double rate = volume / this.GetStorage();
		int count = (int)(this.GetStorage() / (double)this.exporter.ComputeStepMinutes());
		List<float> response = new List<float>();
		for (int i = 0; i < count; i++) {
			response.Add((float)(rate * (double)this.exporter.ComputeStepMinutes()));
		}
		float remainder = (float)(volume - (double)response.Sum());
		if (remainder > 0f) {
			response.Add(remainder);
		}
		return response.ToArray();
	}
}

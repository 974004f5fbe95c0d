using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Text;
using TatukGIS.NDK;

/// Matches the shapes of a source layer with the locations of a time series function
internal class LayerSeriesMatcher {
	/// Layer reference
	internal TGIS_LayerVector _layer;
	/// Function type of time series reference
	internal PCSWMM.FunctionType SourceFunction;
	/// Assumes all time series are rainfall
	internal bool RainfallMode;
	/// Only valid where test called
	internal List<GageEntry> Matches;

	/// Constructor
	internal LayerSeriesMatcher() {
		this.Matches = new List<GageEntry>();
	}

	/// Check and update file binding
	/// <param name="dlg">Dialog reference (for newly determined function type)</param>
	/// <returns>true, if binding is well defined</returns>
	internal bool TryMatch(BiasSettings dlg) {
		PCSWMM.FunctionType fType;
		PCSWMM.TimeSeriesType tsType;
		string msgLocNF = null;
		string msgShpNF = null;
		string msgLocDup = null;
		int n, k, index;
		GageEntry pfb;

		StringBuilder sbLocTest = new StringBuilder();
		StringBuilder sbReport = new StringBuilder();
		Dictionary<string, int> tsLocations = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);

		// Test dialog
		fType = dlg.TargetFunction;
		if(fType == null) {
			return false;
		}
		TGIS_LayerVector layer;
		if(!dlg.ResolveTargetLayer(out layer, out string field)) {
			return false;
		}
		_layer = layer;
		SourceFunction = fType;
		RainfallMode = fType.IsRainfall;
		// Matches is reused by callers after a call, so it is cleared, not replaced, whenever
		// dialog validation succeeds. If validation fails early, the previous results remain.
		if(Matches == null) {
			Matches = new List<GageEntry>();
		} else {
			Matches.Clear();
		}

		// Validate layer
		if(_layer.DefaultShapeType != TGIS_ShapeType.Point) {
			FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("6452"), MessageBoxIcon.Hand);
			return false;
		}

		// In rainfall mode with bias applied, only intensity data in mm/hr is accepted.
		if(RainfallMode && dlg.BiasApplied && fType.DataUnits != "mm/hr") {
			FormMessage.ShowTextWithIcon(string.Format("{0} is not supported ({1}).", fType.DataUnits, fType.TSFile.Name) + "\r\nOnly intensity rainfall in mm/hr is supported.", MessageBoxIcon.Hand);
			return false;
		}

		// Time series location dictionary
		for(n = 0; n < fType.Locations.Count; n++) {
			tsType = fType.Locations[n];
			// A duplicate series ID keeps the first index and only adds a line to the problem
			// text. That line later fails the whole match.
			if(tsLocations.ContainsKey(tsType.ID)) {
				if(msgLocDup == null) msgLocDup = "    " + Localizer2.GetLocalizedString("5235");
				sbLocTest.AppendLine(string.Format(msgLocDup, tsType.ID));
			} else {
				tsLocations.Add(tsType.ID, n);
			}
		}

		// Check source layer
		List<long> uids = AppHelpers.GetAllShapeIds(_layer);
		for(k = 0; k < uids.Count; k++) {
			// Get shape
			TGIS_Shape shp = _layer.GetShape(uids[k]);
			shp = shp.MakeEditable();

			// Get reference value
			string locid = AppHelpers.GetShapeFieldString(shp, field);
			// Shapes with no value go to the problem text and get no entry in Matches. So the "not
			// found" count below covers only shapes that have a value.
			if(string.IsNullOrEmpty(locid)) {
				if(msgShpNF == null) {
					msgShpNF = "    " + Localizer2.GetLocalizedString("8125");
				}
				sbLocTest.AppendLine(string.Format(msgShpNF, _layer.Name) + string.Format("  UID={0}", shp.Uid));
			} else {
				// Store binding results
				pfb = new GageEntry();
				pfb.Label = locid;
				pfb.ShapeUid = shp.Uid;

				if(tsLocations.ContainsKey(locid)) {
					tsLocations.TryGetValue(locid, out index);
					pfb.LocationIndex = index;
				} else {
					if(msgLocNF == null) msgLocNF = Localizer2.GetLocalizedString("3396");
					pfb.ErrorMessage = string.Format(msgLocNF, locid);
				}
				Matches.Add(pfb);
			}
		}

		// Test # of entries in source layer that are not found in time series
		StringBuilder sbTSInfo = new StringBuilder();
		int cntLocNotFound = 0;
		for(n = 0; n < Matches.Count; n++) {
			// A negative index is read as "no series for this label". This relies on GageEntry
			// starting LocationIndex below zero, because only matched entries set it.
			if(Matches[n].LocationIndex < 0) {
				cntLocNotFound++;
				sbTSInfo.Append("\r\n       " + Matches[n].Label);
			}
		}
		if(sbTSInfo.Length > 0) {
			// The denominator is the count of all shapes, including those skipped for having no
			// value. So the two numbers can describe different sets.
			sbReport.AppendLine(string.Format(" Entities in {2} layer but not found in time series ({0}/{1})", cntLocNotFound, uids.Count, _layer.Caption) + sbTSInfo.ToString());
			sbTSInfo.Length = 0;
		}

		// Test # of entries in time series that are not found in shape layer
		int nTSLocCount = tsLocations.Count;
		foreach(GageEntry rec in Matches) {
			// Every label with a series was added to the dictionary, so after this loop the keys
			// left are series with no shape. The dictionary is case-insensitive, so labels
			// differing only in case count as one match.
			if(tsLocations.ContainsKey(rec.Label)) {
				tsLocations.Remove(rec.Label);
			}
		}
		foreach(string tsKey in tsLocations.Keys) {
			sbTSInfo.Append("\r\n       " + tsKey);
		}
		if(sbTSInfo.Length > 0) {
			sbReport.AppendLine(string.Format(" Time series not found in {2} layer ({0}/{1})", tsLocations.Count, nTSLocCount, _layer.Caption) + sbTSInfo.ToString());
			sbTSInfo.Length = 0;
		}

		// Report testing problems
		if(sbLocTest.Length > 0) {
			sbTSInfo.Length = 0;
			sbTSInfo.AppendLine("Invalid source layer: " + _layer.Caption);
			sbTSInfo.AppendLine();
			AppContext.MainForm.WriteLogMessage(sbTSInfo.ToString() + sbLocTest.ToString(), AppConstants.ApplicationTitle);
			return false;
		} else {
			if(sbReport.Length > 0) {
				AppContext.MainForm.WriteLogMessage(sbReport.ToString(), Localizer2.GetLocalizedString("8165"));
				sbReport.Length = 0;
			}
		}
		return true;
	}
}

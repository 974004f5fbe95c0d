/*
 * Resizes selected circular conduits from simulation results and carries the changes through the
 * network in three stages that must run in order. StartSizing records the options, loads the
 * selected conduits and their end nodes into name-keyed models, and loads the link and node result
 * series. ApplyResults sizes each conduit from peak flow and head slope with Manning's full-pipe
 * formula, keeps selected diameters from shrinking downstream, optionally holds crowns and moves
 * node inverts, and counts the changed items. CommitChanges writes the changed values back to the
 * conduit and node layers and refreshes the views.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PCSWMM;
using PCSWMM.LyrProp;
using TatukGIS.NDK;

internal class PipeSizingRun
{
	/// <summary>
	/// Number of dirty conduits, counted in ApplyResults; nothing resets it, so a second
	/// ApplyResults call adds to the earlier count.
	/// </summary>
	internal int ChangedLinkCount
	{
		get
		{
			return this.changedLinkCount;
		}
		private set
		{
			this.changedLinkCount = value;
		}
	}

	/// <summary>
	/// Same for node models, counted while ApplyResults fills NodeStates.
	/// </summary>
	internal int ChangedNodeCount
	{
		get
		{
			return this.changedNodeCount;
		}
		private set
		{
			this.changedNodeCount = value;
		}
	}

	/// <summary>
	/// Both dictionaries ignore case, so IDs that differ only in letter case share one entry; the
	/// localized title is reused as the caption of the prompts in ConfirmNodeFields.
	/// </summary>
	internal PipeSizingRun()
	{
		this.nodeModels = new Dictionary<string, NodeModel>(StringComparer.InvariantCultureIgnoreCase);
		this.conduitModels = new Dictionary<string, ConduitModel>(StringComparer.InvariantCultureIgnoreCase);
		this.formMain = AppContext.MainForm;
		this.title = Localizer2.GetLocalizedString("6767");
	}

	/// <summary>
	/// Must run before ApplyResults, whose steps read the options, models, results file and Manning
	/// factor stored here. LoadNodes relies on the conduit list that LoadConduits has just filled.
	/// </summary>
	public void StartSizing(List<long> shapeIds, double minimumDiameter, bool matchCrowns, bool adjustInverts, bool keepRimElevations)
	{
		this.minimumDiameter = minimumDiameter;
		this.matchCrowns = matchCrowns;
		this.adjustInverts = adjustInverts;
		this.keepRimElevations = keepRimElevations;
		this.conduitLayer = (TGIS_LayerVector)this.formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[5]);
		this.LoadConduits(shapeIds);
		this.LoadNodes();
		FileType fileType;
		fileType = this.formMain.GetContext().GetSelectedFile();
		FileType results;
		results = fileType;
		// Only two result functions are loaded, matched by category and type: the link series that
		// TryGetPeakFlowAndSlope reads as flow and the node series it reads as heads. With no
		// selected file, resultsFile stays null and every conduit later takes the else branch of
		// SizeConduit's canSize test.
		if (results != null)
		{
			for (int i = 0; i < results.Fns.Count; i++)
			{
				FunctionType functionType = results.Fns[i];
				if (functionType.CategoryIs(AppConstants.PrintMenuTitle) && functionType.TypeIs(AppConstants.AddLabel))
				{
					functionType.Load(i);
				}
				else
				{
					if (functionType.CategoryIs(AppConstants.SaveMenuLabel) && functionType.TypeIs(AppConstants.MessageTitleText))
					{
						functionType.Load(i);
					}
				}
			}
		}
		this.resultsFile = results;
		bool isMetric = this.formMain.GetProject().UnitSystem == FieldCatalog.TUnitSystem.SI;
		// 0.312 and 0.464 are the Manning full-pipe constants k for SI and US units in D = (Qn /
		// (k√S))^(3/8); lengthUnits is only placed into formatted descriptions.
		if (isMetric)
		{
			this.manningFactor = 0.312;
			this.lengthUnits = AppConstants.ApplyLabel;
		}
		else
		{
			this.manningFactor = 0.464;
			this.lengthUnits = AppConstants.CancelLabel;
		}
	}

	/// <summary>
	/// Propagation must follow SizeConduit so it compares the new diameters, and PreserveCrowns
	/// must follow propagation because it offsets by the gap between original and final diameter.
	/// AdjustNodeInverts may add neighbouring conduits to ConduitShapes, so the dirty count runs
	/// afterwards and includes them.
	/// </summary>
	internal void ApplyResults()
	{
		this.formMain.GetProject()?.ConnectNetwork();
		ProgressCounter progress = new ProgressCounter(Localizer2.GetLocalizedString("6767") + "...", this.ConduitShapes.Count, false);
		for (int i = 0; i < this.ConduitShapes.Count; i++)
		{
			progress.Increment(0);
			this.SizeConduit(this.ConduitShapes[i]);
		}
		progress.Finish();
		this.PropagateDiameters();
		bool shouldMatchCrowns = this.matchCrowns;
		if (shouldMatchCrowns)
		{
			this.PreserveCrowns();
		}
		bool shouldAdjustInverts = this.adjustInverts;
		if (shouldAdjustInverts)
		{
			this.AdjustNodeInverts();
		}
		else
		{
			this.CheckNodeOffsets();
		}
		for (int i = 0; i < this.ConduitShapes.Count; i++)
		{
			bool isDirty = this.ConduitShapes[i].IsDirty2();
			if (isDirty)
			{
				int value = this.ChangedLinkCount;
				this.ChangedLinkCount = value + 1;
			}
		}
		// NodeStates is a snapshot of nodeModels in dictionary order; WriteNodes writes from it,
		// so CommitChanges depends on this step having run.
		this.NodeStates = new NodeModel[this.nodeModels.Count];
		int index = 0;
		foreach (KeyValuePair<string, NodeModel> keyValuePair in this.nodeModels)
		{
			this.NodeStates[index] = keyValuePair.Value;
			bool nodeDirty = this.NodeStates[index].IsDirty2();
			if (nodeDirty)
			{
				int value = this.ChangedNodeCount;
				this.ChangedNodeCount = value + 1;
			}
			index++;
		}
	}

	/// <summary>
	/// Computes a diameter only when the cross-section reads Circular and a results file was
	/// loaded. With peak flow Q, slope S and roughness n it solves D = (Qn / (k√S))^(3/8). Example,
	/// SI: Q = 0.1, n = 0.013, S = 0.01 gives 0.0013 / 0.0312 = 0.0417, raised to 0.375 is about
	/// 0.304, then replaced by the first listed size above it.
	/// </summary>
	private void SizeConduit(ConduitModel conduit)
	{
		bool isMissing = conduit == null;
		if (!isMissing)
		{
			bool raisedToMinimum = false;
			bool isMetric = this.formMain.GetProject().UnitSystem == FieldCatalog.TUnitSystem.SI;
			float[] sizes;
			if (isMetric)
			{
				sizes = FormPipeSizing.MetricDiameters;
			}
			else
			{
				sizes = FormPipeSizing.ImperialDiameters;
			}
			double diameter = conduit.OriginalDiameter2();
			bool canSize = AppHelpers.EqualsIgnoreCaseTrimmed(conduit.XSection(), "Circular") && this.resultsFile != null;
			if (canSize)
			{
				string name = conduit.Name();
				double flow = 0.0;
				double slope = 0.0;
				bool found = this.TryGetPeakFlowAndSlope(name, ref flow, ref slope);
				if (found)
				{
					conduit.SetSlope(flow);
					conduit.SetLength(slope);
					double roughness = conduit.Roughness2();
					// A zero or negative slope skips the formula: the existing diameter is kept,
					// raised only to the minimum.
					bool hasSlope = slope > 0.0;
					if (hasSlope)
					{
						double size = this.manningFactor * Math.Sqrt(slope);
						size = flow * roughness / size;
						// The quotient is zero only when flow or roughness is zero; the diameter
						// then stays at its original value, raised to the minimum in the zero-flow
						// and zero-roughness branches.
						bool hasSize = size != 0.0;
						if (hasSize)
						{
							size = Math.Pow(size, 0.375);
							// Takes the first entry, in list order, that exceeds the computed
							// size; if none exceeds it the computed value is kept, then rounded to
							// three decimals.
							for (int i = 0; i < sizes.Length; i++)
							{
								bool fits = size < sizes[i];
								if (fits)
								{
									size = sizes[i];
									break;
								}
							}
							diameter = Math.Round(size, 3);
							// The minimum is applied after catalogue rounding, so it can yield a
							// diameter that is not in the size list.
							bool belowMinimum = diameter < this.minimumDiameter;
							if (belowMinimum)
							{
								diameter = this.minimumDiameter;
								raisedToMinimum = true;
							}
							bool useMinimumMessage = raisedToMinimum;
							if (useMinimumMessage)
							{
								conduit.SetDescription(Localizer2.GetLocalizedString("6769"));
							}
							else
							{
								conduit.SetDescription(Localizer2.GetLocalizedString("6776"));
							}
						}
						else
						{
							bool noFlow = flow == 0.0;
							if (noFlow)
							{
								bool belowMinimum = diameter < this.minimumDiameter;
								if (belowMinimum)
								{
									diameter = this.minimumDiameter;
									conduit.SetDescription(Localizer2.GetLocalizedString("6769"));
								}
								else
								{
									conduit.SetDescription(Localizer2.GetLocalizedString("6777"));
								}
							}
							else
							{
								bool noRoughness = roughness == 0.0;
								if (noRoughness)
								{
									bool belowMinimum = diameter < this.minimumDiameter;
									if (belowMinimum)
									{
										diameter = this.minimumDiameter;
										conduit.SetDescription(Localizer2.GetLocalizedString("6769"));
									}
									else
									{
										conduit.SetDescription(Localizer2.GetLocalizedString("6778"));
									}
								}
								else
								{
									conduit.SetDescription(Localizer2.GetLocalizedString("6779"));
								}
							}
						}
					}
					else
					{
						bool belowMinimum = diameter < this.minimumDiameter;
						if (belowMinimum)
						{
							diameter = this.minimumDiameter;
							conduit.SetDescription(Localizer2.GetLocalizedString("6769"));
						}
						else
						{
							conduit.SetDescription(Localizer2.GetLocalizedString("6780"));
						}
					}
					// Every branch where results were found reaches this call, so the diameter,
					// even when unchanged, is passed to SetDiameter.
					conduit.SetDiameter(diameter);
				}
				else
				{
					// No usable results for this conduit: only the description changes and the
					// diameter is left alone.
					conduit.SetDescription(Localizer2.GetLocalizedString("6781"));
				}
			}
			else
			{
				conduit.SetDescription(Localizer2.GetLocalizedString("6782"));
			}
		}
	}

	/// <summary>
	/// Returns the peak flow and the head slope at the time of that peak. Slope is (inlet head −
	/// outlet head) / length at the peak index, e.g. heads 101.2 and 100.7 over length 50 give
	/// 0.01. Returns false when the link, any of the three series or their values are missing, the
	/// peak index is past a head series, or the length parses to zero.
	/// </summary>
	private bool TryGetPeakFlowAndSlope(string linkId, ref double peakFlow, ref double slope)
	{
		string convertedUnits = "";
		float factor = 0f;
		TLink link = this.formMain.GetProject().FindLinkInAnyList(linkId);
		bool linkMissing = link == null;
		bool result;
		if (linkMissing)
		{
			result = false;
		}
		else
		{
			TimeSeriesType linkFlows = this.GetTimeSeries(linkId, AppConstants.PrintMenuTitle, AppConstants.AddLabel);
			TimeSeriesType inletHeads = this.GetTimeSeries(link.Node1, AppConstants.SaveMenuLabel, AppConstants.MessageTitleText);
			TimeSeriesType outletHeads = this.GetTimeSeries(link.Node2, AppConstants.SaveMenuLabel, AppConstants.MessageTitleText);
			bool haveSeries = linkFlows != null && inletHeads != null && outletHeads != null;
			if (haveSeries)
			{
				bool haveValues = linkFlows.Value != null && inletHeads.Value != null && outletHeads.Value != null;
				if (haveValues)
				{
					// Keeps the first index holding the largest flow; equal later values do not
					// move it.
					double peak = -1.0;
					int peakIndex = 0;
					for (int i = 1; i < linkFlows.Value.Length; i++)
					{
						double flow = linkFlows.Value[i];
						bool isHigher = flow > peak;
						if (isHigher)
						{
							peak = flow;
							peakIndex = i;
						}
					}
					string units = this.GetDataUnits(AppConstants.PrintMenuTitle, AppConstants.AddLabel);
					bool metricUnits = AppHelpers.IsMetricUnit(units);
					// Metric units in a US project go through ConvertUnit first and are then
					// treated as non-metric, so the gpm and mgd checks below see the converted
					// units.
					if (metricUnits)
					{
						bool projectIsUS = this.formMain.GetProject().UnitSystem == FieldCatalog.TUnitSystem.US;
						if (projectIsUS)
						{
							AppHelpers.ConvertUnit(units, ref convertedUnits, ref factor);
							peak *= factor;
							units = convertedUnits;
							metricUnits = false;
						}
						bool litresPerSecond = AppHelpers.EqualsIgnoreCaseTrimmed(units, "l/s") || AppHelpers.EqualsIgnoreCaseTrimmed(units, "lps");
						if (litresPerSecond)
						{
							// One cubic metre is 1000 litres, so l/s becomes m³/s; megalitres per
							// day are spread over 86,400 seconds and then divided by 1000, e.g.
							// 8.64 ML/d gives 100 L/s, then 0.1 m³/s.
							peak /= 1000.0;
						}
						else
						{
							bool megalitresPerDay = AppHelpers.EqualsIgnoreCaseTrimmed(units, "mld") || AppHelpers.EqualsIgnoreCaseTrimmed(units, "ml/d");
							if (megalitresPerDay)
							{
								peak = peak * 1000000.0 / 24.0 / 60.0 / 60.0 / 1000.0;
							}
						}
					}
					if (!metricUnits)
					{
						bool projectIsSI = this.formMain.GetProject().UnitSystem == FieldCatalog.TUnitSystem.SI;
						if (projectIsSI)
						{
							AppHelpers.ConvertUnit(units, ref convertedUnits, ref factor);
							peak *= factor;
							units = convertedUnits;
						}
						bool gallonsPerMinute = AppHelpers.EqualsIgnoreCaseTrimmed(units, "gpm");
						if (gallonsPerMinute)
						{
							// 7.48051945 US gallons make one cubic foot, so gpm becomes ft³/s, and
							// mgd uses 86,400 seconds per day the same way; 1 mgd is about 1.547
							// ft³/s.
							peak = peak / 7.48051945 / 60.0;
						}
						else
						{
							bool millionGallonsPerDay = AppHelpers.EqualsIgnoreCaseTrimmed(units, "mgd");
							if (millionGallonsPerDay)
							{
								peak = peak * 1000000.0 / 24.0 / 60.0 / 60.0 / 7.48051945;
							}
						}
					}
					// peakFlow is written before the index and length checks, so a false return
					// can still leave it changed; SizeConduit only reads it on true.
					peakFlow = Math.Round(peak, 6);
					// Head series may be shorter than the flow series; an index past either one
					// gives false rather than an exception.
					bool indexInRange = peakIndex < inletHeads.Value.Length && peakIndex < outletHeads.Value.Length;
					if (indexInRange)
					{
						double length = AppHelpers.ParseDoubleOrZero(link.Data[5]);
						bool noLength = length == 0.0;
						if (noLength)
						{
							result = false;
						}
						else
						{
							double inletHead = inletHeads.Value[peakIndex];
							double outletHead = outletHeads.Value[peakIndex];
							slope = Math.Round((inletHead - outletHead) / length, 6);
							result = true;
						}
					}
					else
					{
						result = false;
					}
				}
				else
				{
					result = false;
				}
			}
			else
			{
				result = false;
			}
		}
		return result;
	}

	/// <summary>
	/// Returns null when there is no results file or no matching function; a found series that is
	/// not yet loaded is loaded before it is returned.
	/// </summary>
	private TimeSeriesType GetTimeSeries(string locationId, string category, string dataType)
	{
		TimeSeriesType timeSeriesType = null;
		bool noFile = this.resultsFile == null;
		TimeSeriesType result;
		if (noFile)
		{
			result = timeSeriesType;
		}
		else
		{
			FunctionType functionType;
			bool needsLoading = this.resultsFile.TryFindFunction(category, dataType, out functionType) && functionType.TryGetLocation(locationId, out timeSeriesType) && !timeSeriesType.IsLoaded;
			if (needsLoading)
			{
				timeSeriesType.EnsureLoaded();
			}
			result = timeSeriesType;
		}
		return result;
	}

	/// <summary>
	/// Returns the empty string when there is no results file or no matching function.
	/// </summary>
	private string GetDataUnits(string category, string dataType)
	{
		string result = "";
		FunctionType functionType;
		if (this.resultsFile != null && this.resultsFile.TryFindFunction(category, dataType, out functionType))
		{
			result = functionType.DataUnits;
		}
		return result;
	}

	/// <summary>
	/// Keeps each conduit's crown height by shifting both end offsets by original minus new
	/// diameter, always starting from the original offsets. Example: 0.30 growing to 0.45 gives
	/// −0.15, so an inlet offset of 0.50 becomes 0.35 and the crown stays at 0.80.
	/// </summary>
	private void PreserveCrowns()
	{
		ProgressCounter progress = new ProgressCounter(Localizer2.GetLocalizedString("6785"), this.ConduitShapes.Count, false);
		for (int i = 0; i < this.ConduitShapes.Count; i++)
		{
			ConduitModel conduit = this.ConduitShapes[i];
			bool exists = conduit != null;
			if (exists)
			{
				double originalDiameter = conduit.OriginalDiameter2();
				double newDiameter = conduit.Diameter2();
				double value = originalDiameter - newDiameter;
				bool changed = value != 0.0;
				if (changed)
				{
					double offset = conduit.OriginalInletOffset2();
					offset = Math.Round(offset + value, 3);
					conduit.SetInletOffset(offset);
					offset = conduit.OriginalOutletOffset2();
					offset = Math.Round(offset + value, 3);
					conduit.SetOutletOffset(offset);
				}
				progress.Increment(0);
			}
		}
		progress.Finish();
	}

	/// <summary>
	/// Shapes missing from the layer are skipped. The list keeps every loaded conduit in selection
	/// order, while the dictionary lets later steps find a conduit from a link ID; a repeated name
	/// replaces only the dictionary entry.
	/// </summary>
	private void LoadConduits(List<long> shapeIds)
	{
		this.ConduitShapes = new List<ConduitModel>();
		for (int i = 0; i < shapeIds.Count; i++)
		{
			TGIS_Shape shape = this.conduitLayer.GetShape(shapeIds[i]);
			bool exists = shape != null;
			if (exists)
			{
				ConduitModel conduit = new ConduitModel(shape);
				this.ConduitShapes.Add(conduit);
				this.conduitModels[conduit.Name()] = conduit;
			}
		}
	}

	/// <summary>
	/// Registers each distinct inlet and outlet node of the loaded conduits once; an ID the project
	/// cannot resolve is left out, so later node steps never visit it.
	/// </summary>
	private void LoadNodes()
	{
		for (int i = 0; i < this.ConduitShapes.Count; i++)
		{
			ConduitModel conduit = this.ConduitShapes[i];
			bool exists = conduit != null;
			if (exists)
			{
				string inletId = conduit.InletNode();
				bool isNew = !this.nodeModels.ContainsKey(inletId);
				if (isNew)
				{
					TNode tnode = this.formMain.GetProject().GetNodeById(inletId);
					bool found = tnode != null;
					if (found)
					{
						this.nodeModels.Add(inletId, new NodeModel(tnode));
					}
				}
				inletId = conduit.OutletNode();
				bool isNewOutlet = !this.nodeModels.ContainsKey(inletId);
				if (isNewOutlet)
				{
					TNode tnode = this.formMain.GetProject().GetNodeById(inletId);
					bool found = tnode != null;
					if (found)
					{
						this.nodeModels.Add(inletId, new NodeModel(tnode));
					}
				}
			}
		}
	}

	/// <summary>
	/// Runs when inverts are not adjusted: for each loaded node, finds the lowest offset among
	/// attached links whose ObjType is 8. A positive lowest means every such offset is positive; a
	/// negative one names that link and its value; exactly zero leaves the description untouched.
	/// </summary>
	private void CheckNodeOffsets()
	{
		string format = Localizer2.GetLocalizedString("6786");
		string aboveMessage = Localizer2.GetLocalizedString("6787");
		ProgressCounter progress = new ProgressCounter(Localizer2.GetLocalizedString("6788"), this.nodeModels.Count, false);
		foreach (KeyValuePair<string, NodeModel> keyValuePair in this.nodeModels)
		{
			NodeModel value = keyValuePair.Value;
			TNode tn = value.Node();
			// Any real offset below 10000 replaces this start value; a node with no such link
			// keeps it and so counts as positive.
			double lowest = 10000.0;
			string lowestLink = null;
			for (int i = 0; i < tn.Links.Count; i++)
			{
				TLink tlink = tn.Links[i];
				bool notConduit = tlink.ObjType != 8;
				if (!notConduit)
				{
					double offset;
					// Links ending at the node contribute their outlet offset, others their inlet
					// offset; loaded conduits give the model value, which may already be changed,
					// and other links the raw value from their data array.
					bool entersNode = AppHelpers.EqualsIgnoreCaseTrimmed(tlink.Node2, tn.ID);
					if (entersNode)
					{
						ConduitModel conduit;
						bool known = this.conduitModels.TryGetValue(tlink.ID, out conduit);
						if (known)
						{
							offset = conduit.OutletOffset2();
						}
						else
						{
							offset = AppHelpers.ParseDoubleOrZero(tlink.Data[8]);
						}
					}
					else
					{
						ConduitModel conduit;
						bool known = this.conduitModels.TryGetValue(tlink.ID, out conduit);
						if (known)
						{
							offset = conduit.InletOffset2();
						}
						else
						{
							offset = AppHelpers.ParseDoubleOrZero(tlink.Data[7]);
						}
					}
					bool notLower = offset >= lowest;
					if (!notLower)
					{
						lowest = offset;
						lowestLink = tlink.ID;
					}
				}
			}
			bool isAbove = lowest > 0.0;
			if (isAbove)
			{
				value.SetDescription(aboveMessage);
			}
			else
			{
				bool isBelow = lowest < 0.0;
				if (isBelow)
				{
					value.SetDescription(string.Format(format, lowestLink, lowest, this.lengthUnits));
				}
			}
			progress.Increment(0);
		}
		progress.Finish();
	}

	/// <summary>
	/// Runs when inverts are adjusted: moves each node's invert by the lowest attached offset so
	/// that offset becomes zero, then updates depth or rim and shifts the attached offsets by the
	/// same amount. Example: invert 100.00 with offsets 0.40 and 0.15 gives invert 100.15 and
	/// offsets 0.25 and 0.00; with rims kept and rim 102.00 the depth becomes 1.85.
	/// </summary>
	private void AdjustNodeInverts()
	{
		ProgressCounter progress = new ProgressCounter(Localizer2.GetLocalizedString("6430"), this.nodeModels.Count, false);
		bool hasValidConduits = this.formMain.HasValidConduits();
		foreach (KeyValuePair<string, NodeModel> keyValuePair in this.nodeModels)
		{
			NodeModel value = keyValuePair.Value;
			TNode tn = value.Node();
			double lowest = 10000.0;
			for (int i = 0; i < tn.Links.Count; i++)
			{
				TLink tlink = tn.Links[i];
				bool notConduit = tlink.ObjType != 8;
				if (!notConduit)
				{
					double offset;
					bool entersNode = AppHelpers.EqualsIgnoreCaseTrimmed(tlink.Node2, tn.ID);
					if (entersNode)
					{
						ConduitModel conduit;
						bool known = this.conduitModels.TryGetValue(tlink.ID, out conduit);
						if (known)
						{
							offset = conduit.OutletOffset2();
						}
						else
						{
							offset = AppHelpers.ParseDoubleOrZero(tlink.Data[8]);
						}
					}
					else
					{
						ConduitModel conduit;
						bool known = this.conduitModels.TryGetValue(tlink.ID, out conduit);
						if (known)
						{
							offset = conduit.InletOffset2();
						}
						else
						{
							offset = AppHelpers.ParseDoubleOrZero(tlink.Data[7]);
						}
					}
					// When HasValidConduits is false, offsets are read as elevations and turned
					// into heights above the original invert, e.g. 100.15 at invert 100.00 gives
					// 0.15; in that mode the offsets are not rewritten below.
					bool offsetsAreElevations = !hasValidConduits;
					if (offsetsAreElevations)
					{
						double invert = value.OriginalInvertElevation2();
						offset = Math.Round(offset - invert, 4);
					}
					bool isLower = offset < lowest;
					if (isLower)
					{
						lowest = offset;
					}
				}
			}
			bool needsShift = lowest != 0.0;
			if (needsShift)
			{
				double invert = value.OriginalInvertElevation2();
				// newInvert keeps the unrounded sum, and the depth or rim below is computed from
				// it rather than from the rounded stored invert.
				double newInvert = invert + lowest;
				invert = Math.Round(invert + lowest, 3);
				value.SetInvertElevation(invert);
				bool keepRims = this.keepRimElevations;
				if (keepRims)
				{
					// Nodes whose ObjType is 5 keep their depth and rim unchanged.
					bool notOutfall = tn.ObjType != 5;
					if (notOutfall)
					{
						double rim = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(tn.GetShape(), "RimElev"));
						invert = Math.Round(rim - newInvert, 3);
						value.SetDepth(invert);
					}
				}
				else
				{
					bool notOutfall = tn.ObjType != 5;
					if (notOutfall)
					{
						invert = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(tn.GetShape(), "Depth"));
						double rim = Math.Round(newInvert + invert, 3);
						value.SetRimElevation(rim);
					}
				}
				bool shiftOffsets = hasValidConduits;
				if (shiftOffsets)
				{
					for (int i = 0; i < tn.Links.Count; i++)
					{
						TLink tlink = tn.Links[i];
						bool notConduit = tlink.ObjType != 8;
						if (!notConduit)
						{
							// Attached conduits outside the selection are loaded as models first
							// so their offsets can be shifted and written back with the rest.
							bool unknown = !this.conduitModels.ContainsKey(tlink.ID);
							if (unknown)
							{
								this.AddAdjacentConduit(tlink, tn.ID);
							}
							ConduitModel conduit;
							this.conduitModels.TryGetValue(tlink.ID, out conduit);
							bool entersNode = AppHelpers.EqualsIgnoreCaseTrimmed(tlink.Node2, tn.ID);
							if (entersNode)
							{
								double newOffset = Math.Round(conduit.OutletOffset2() - lowest, 3);
								conduit.SetOutletOffset(newOffset);
							}
							else
							{
								double newOffset = Math.Round(conduit.InletOffset2() - lowest, 3);
								conduit.SetInletOffset(newOffset);
							}
						}
					}
				}
			}
			progress.Increment(0);
		}
		progress.Finish();
	}

	/// <summary>
	/// Builds a model for a neighbouring conduit whose offset moves with a shifted node, records in
	/// its description which end touches the node, and adds it to both the list and the dictionary.
	/// Nothing is added when the link or its shape is missing.
	/// </summary>
	private void AddAdjacentConduit(TLink link, string nodeId)
	{
		TGIS_Shape shape;
		bool hasLink = link != null;
		if (hasLink)
		{
			shape = link.GetLinkShape();
		}
		else
		{
			shape = null;
		}
		bool noShape = shape == null;
		if (!noShape)
		{
			ConduitModel conduit = new ConduitModel(shape);
			bool entersNode = AppHelpers.EqualsIgnoreCaseTrimmed(link.Node2, nodeId);
			if (entersNode)
			{
				conduit.SetDescription(string.Format(Localizer2.GetLocalizedString("6789"), nodeId));
			}
			else
			{
				conduit.SetDescription(string.Format(Localizer2.GetLocalizedString("6790"), nodeId));
			}
			this.ConduitShapes.Add(conduit);
			this.conduitModels[conduit.Name()] = conduit;
		}
	}

	/// <summary>
	/// Walks downstream in passes from nodes with no inflow among the selection, so that no
	/// selected circular conduit is smaller than the largest one upstream of it. Each pass gathers
	/// the links leaving the current nodes, raises any too-small conduit to the diameter carried
	/// in, and hands the larger of the two to the downstream node. Revisiting a node already on the
	/// path ends that branch, so the walk stops once a pass yields no new nodes.
	/// </summary>
	private void PropagateDiameters()
	{
		List<NodeCandidate> startNodes = this.GetStartNodes();
		StringBuilder log = new StringBuilder();
		int pass = 1;
		Dictionary<string, int> reportedLoops = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
		List<NodeCandidate> nextNodes = new List<NodeCandidate>();
		List<ConduitCandidate> conduits = new List<ConduitCandidate>();
		for (int i = 0; i < startNodes.Count; i++)
		{
			startNodes[i].UpstreamPath = startNodes[i].NodeId;
		}
		while (startNodes.Count != 0)
		{
			int stepSize = startNodes.Count;
			this.formMain.SetProgressBar(string.Format(Localizer2.GetLocalizedString("6793"), pass), stepSize);
			// Steps the progress bar about every hundredth of the items; under 100 items this is
			// zero and every item steps.
			stepSize /= 100;
			int counter = 0;
			conduits.Clear();
			for (int i = 0; i < startNodes.Count; i++)
			{
				for (int j = 0; j < startNodes[i].Node.Links.Count; j++)
				{
					TLink tlink = startNodes[i].Node.Links[j];
					bool leavesNode = AppHelpers.EqualsIgnoreCaseTrimmed(tlink.Node1, startNodes[i].Node.ID);
					// Links are followed only from their first node; a link whose ObjType is 8
					// passes only if it is selected and its data reads Circular, while other links
					// pass unresized and carry the upstream diameter onward.
					if (leavesNode)
					{
						bool unselectedConduit = tlink.ObjType == 8 && !this.conduitModels.ContainsKey(tlink.ID);
						if (!unselectedConduit)
						{
							bool sizable = tlink.ObjType != 8 || AppHelpers.EqualsIgnoreCaseTrimmed(tlink.Data[16], "Circular");
							if (sizable)
							{
								ConduitCandidate candidate = new ConduitCandidate(tlink);
								ConduitModel conduit;
								if (candidate.IsCircular && this.conduitModels.TryGetValue(tlink.ID, out conduit))
								{
									candidate.CurrentDiameter = conduit.Diameter2();
								}
								// A start node carries MaxDiameter 0 and no ParentLink, so its
								// first conduits set the carried diameter to their own.
								candidate.RequiredDiameter = startNodes[i].MaxDiameter;
								candidate.GoverningLink = startNodes[i].ParentLink;
								candidate.PathNodes = startNodes[i].UpstreamPath;
								conduits.Add(candidate);
							}
						}
					}
				}
				counter++;
				bool reportStep = counter > stepSize;
				if (reportStep)
				{
					counter = 0;
					this.formMain.Step(i);
				}
			}
			this.formMain.CloseBar();
			stepSize = conduits.Count;
			this.formMain.SetProgressBar(string.Format(Localizer2.GetLocalizedString("6794"), pass), stepSize);
			stepSize /= 100;
			counter = 0;
			nextNodes.Clear();
			for (int k = 0; k < conduits.Count; k++)
			{
				bool isCircular = conduits[k].IsCircular;
				if (isCircular)
				{
					// Carried 0.45 from link A meeting a 0.375 conduit raises it to 0.45 and names
					// A; a 0.60 conduit instead carries 0.60 onward with itself as governing link;
					// equal sizes change nothing.
					bool tooSmall = conduits[k].CurrentDiameter < conduits[k].RequiredDiameter;
					if (tooSmall)
					{
						ConduitModel conduit;
						bool known = this.conduitModels.TryGetValue(conduits[k].Link.ID, out conduit);
						if (known)
						{
							conduit.SetDiameter(conduits[k].RequiredDiameter);
							conduit.SetDescription(string.Format(Localizer2.GetLocalizedString("6784"), conduits[k].GoverningLink, conduits[k].RequiredDiameter, this.lengthUnits));
						}
					}
					else
					{
						bool larger = conduits[k].CurrentDiameter > conduits[k].RequiredDiameter;
						if (larger)
						{
							conduits[k].RequiredDiameter = conduits[k].CurrentDiameter;
							conduits[k].GoverningLink = conduits[k].Link.ID;
						}
					}
				}
				// A link whose two ends are the same node is logged and not followed.
				bool selfLoop = AppHelpers.EqualsIgnoreCaseTrimmed(conduits[k].Link.Node1, conduits[k].Link.Node2);
				if (selfLoop)
				{
					log.AppendLine(string.Format(Localizer2.GetLocalizedString("6429"), conduits[k].Link.ID, conduits[k].Link.Node1));
				}
				else
				{
					TNode tnode = this.formMain.GetProject().GetNodeById(conduits[k].Link.Node2);
					bool nodeMissing = tnode == null;
					if (nodeMissing)
					{
						log.AppendLine(string.Format(Localizer2.GetLocalizedString("6795"), conduits[k].Link.Node2));
					}
					else
					{
						// PathNodes is a comma-space list of IDs; wrapping both sides in ", "
						// matches whole IDs only, so B does not match BB. Example: path "A, B, C"
						// reaching B gives position 3, Substring(3) of the unwrapped path is "B,
						// C" and the loop text is "B, C, B", logged once.
						bool alreadyVisited = (", " + conduits[k].PathNodes + ", ").Contains(", " + tnode.ID + ", ");
						if (alreadyVisited)
						{
							int position = (", " + conduits[k].PathNodes + ", ").IndexOf(", " + tnode.ID + ", ", StringComparison.Ordinal);
							string loop = conduits[k].PathNodes.Substring(position) + ", " + tnode.ID;
							bool notReported = !reportedLoops.ContainsKey(loop);
							if (notReported)
							{
								reportedLoops.Add(loop, position);
								log.AppendLine(string.Format(Localizer2.GetLocalizedString("6796"), tnode.ID, loop));
							}
						}
						else
						{
							NodeCandidate next = new NodeCandidate(tnode);
							next.ParentLink = conduits[k].GoverningLink;
							next.MaxDiameter = conduits[k].RequiredDiameter;
							next.UpstreamPath = conduits[k].PathNodes + ", " + tnode.ID;
							// A node reached by several links is kept once per pass; a larger
							// incoming diameter replaces its MaxDiameter and ParentLink, while its
							// UpstreamPath stays the one stored first.
							int j;
							for (j = 0; j < nextNodes.Count; j++)
							{
								bool sameNode = AppHelpers.EqualsIgnoreCaseTrimmed(nextNodes[j].NodeId, tnode.ID);
								if (sameNode)
								{
									break;
								}
							}
							bool largerThanExisting = j < nextNodes.Count && next.MaxDiameter > nextNodes[j].MaxDiameter;
							if (largerThanExisting)
							{
								nextNodes[j].MaxDiameter = next.MaxDiameter;
								nextNodes[j].ParentLink = next.ParentLink;
							}
							bool notListed = j >= nextNodes.Count;
							if (notListed)
							{
								nextNodes.Add(next);
							}
						}
						counter++;
						bool reportStep = counter > stepSize;
						if (reportStep)
						{
							counter = 0;
							this.formMain.Step(k);
						}
					}
				}
			}
			this.formMain.CloseBar();
			// startNodes and nextNodes now share one list; the next pass clears it only after
			// copying what it needs into conduits, so that order must hold.
			startNodes = nextNodes;
			pass++;
		}
		string messages = log.ToString();
		bool hasMessages = !string.IsNullOrEmpty(messages);
		if (hasMessages)
		{
			this.formMain.WriteLogMessage(messages, AppConstants.ApplicationTitle);
		}
	}

	/// <summary>
	/// Roots are loaded nodes with no entering link that is either of an ObjType other than 8 or a
	/// selected conduit. Only project lists 0 to 36 that IsNodeList accepts are searched.
	/// </summary>
	private List<NodeCandidate> GetStartNodes()
	{
		List<NodeCandidate> startNodes = new List<NodeCandidate>();
		for (int i = 0; i < 37; i++)
		{
			bool isNodeList = this.formMain.GetProject().IsNodeList(i);
			if (isNodeList)
			{
				foreach (KeyValuePair<string, TObject> keyValuePair in this.formMain.GetProject().Lists[i])
				{
					TNode tnode = (TNode)keyValuePair.Value;
					bool selected = this.nodeModels.ContainsKey(tnode.ID);
					if (selected)
					{
						bool hasInflowLink = false;
						for (int j = 0; j < tnode.Links.Count; j++)
						{
							TLink tlink = tnode.Links[j];
							bool entersNode = (tlink.ObjType != 8 || this.conduitModels.ContainsKey(tlink.ID)) && AppHelpers.EqualsIgnoreCaseTrimmed(tnode.ID, tlink.Node2);
							if (entersNode)
							{
								hasInflowLink = true;
								break;
							}
						}
						bool isStart = !hasInflowLink;
						if (isStart)
						{
							startNodes.Add(new NodeCandidate(tnode));
						}
					}
				}
			}
		}
		return startNodes;
	}

	/// <summary>
	/// If inverts were adjusted, node fields are confirmed first and a cancel returns before
	/// anything is written; nodes are written before conduits, then slopes are recomputed and views
	/// refreshed.
	/// </summary>
	internal void CommitChanges()
	{
		bool shouldAdjustInverts = this.adjustInverts;
		if (shouldAdjustInverts)
		{
			bool cancelled = !this.ConfirmNodeFields();
			if (cancelled)
			{
				return;
			}
			this.WriteNodes();
		}
		this.WriteConduits();
		this.formMain.ComputeAllSlopes();
		this.formMain.HydraulicPanel.ResetLayout();
		this.formMain.HydraulicPanel.RefreshProfilePanel();
		this.formMain.RefreshAttributesAsync();
		this.formMain.GetProject()?.SetHasChanged(false);
		this.formMain.RefreshStatusSafe(true);
	}

	/// <summary>
	/// Prompts once per distinct node ObjType, using the layer name at ObjType − 3; the Depth or
	/// RimElev choice uses the same ShowNotes and index test as WriteNodes. Returns false as soon
	/// as any prompt is cancelled.
	/// </summary>
	private bool ConfirmNodeFields()
	{
		Dictionary<int, int> checkedTypes = new Dictionary<int, int>();
		using (Dictionary<string, NodeModel>.ValueCollection.Enumerator enumerator = this.nodeModels.Values.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				NodeModel node = enumerator.Current;
				bool newType = !checkedTypes.ContainsKey(node.Node().ObjType);
				if (newType)
				{
					checkedTypes.Add(node.Node().ObjType, 0);
					int index = node.Node().ObjType - 3;
					TGIS_LayerVector layer = (TGIS_LayerVector)this.formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[index]);
					string fieldName;
					bool useDepth = this.formMain.ShowNotes && index != 2;
					if (useDepth)
					{
						fieldName = "Depth";
					}
					else
					{
						fieldName = "RimElev";
					}
					bool cancelled = this.formMain.PromptExpressionFields(this.title, layer, new string[]
					{
						"InvertElev",
						fieldName
					}, this.formMain);
					if (cancelled)
					{
						return false;
					}
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Writes diameter and both offsets of each dirty conduit to its shape; the field list is
	/// fetched once from the first dirty shape's layer and passed only with the last attribute
	/// call. Conduits whose shape is not found are skipped.
	/// </summary>
	private void WriteConduits()
	{
		TGIS_LayerVector layer = null;
		List<TField> fields = null;
		List<string> fieldNames = new List<string>();
		for (int i = 0; i < this.ConduitShapes.Count; i++)
		{
			ConduitModel conduit = this.ConduitShapes[i];
			bool isDirty = conduit.IsDirty2();
			if (isDirty)
			{
				TGIS_Shape shape = this.formMain.FindShape(5, conduit.Name());
				bool found = shape != null;
				if (found)
				{
					shape = shape.MakeEditable();
					bool firstShape = fields == null;
					if (firstShape)
					{
						layer = (shape.Layer as TGIS_LayerVector);
						fieldNames.Add("Geom1");
						fieldNames.Add("InOffset");
						fieldNames.Add("OutOffset");
						fields = LayerFieldConfig.GetFieldsByNames(shape.Layer, fieldNames.ToArray());
					}
					this.formMain.SetShapeAttribute(shape, "Geom1", conduit.Diameter2(), false, null, false);
					this.formMain.SetShapeAttribute(shape, "InOffset", conduit.InletOffset2(), false, null, false);
					this.formMain.SetShapeAttribute(shape, "OutOffset", conduit.OutletOffset2(), false, fields, false);
					this.formMain.HydraulicPanel.UpdateLinkShape(shape, false);
				}
			}
		}
		this.formMain.TryAddExpressionFields(layer, fieldNames);
	}

	/// <summary>
	/// Writes the invert and either Depth or RimElev for each dirty node in NodeStates. With rims
	/// kept, rim is invert plus the depth AdjustNodeInverts set; otherwise the stored rim is used;
	/// Depth is written as rim minus invert rounded to three decimals.
	/// </summary>
	private void WriteNodes()
	{
		for (int i = 0; i < this.NodeStates.Length; i++)
		{
			NodeModel node = this.NodeStates[i];
			bool isDirty = node.IsDirty2();
			if (isDirty)
			{
				TGIS_Shape shape = this.formMain.gclass27_0.method_61(node.Name());
				bool found = shape != null;
				if (found)
				{
					shape = shape.MakeEditable();
					int index = this.formMain.GetLayerNameIndex(shape.Layer.Name);
					double invert = node.InvertElevation2();
					double rim;
					bool keepRims = this.keepRimElevations;
					if (keepRims)
					{
						rim = invert + node.Depth2();
					}
					else
					{
						rim = node.RimElevation2();
					}
					string fieldName;
					string value;
					bool useDepth = this.formMain.ShowNotes && index != 2;
					if (useDepth)
					{
						fieldName = "Depth";
						double depth = rim - invert;
						value = string.Empty + Math.Round(depth, 3).ToString();
					}
					else
					{
						fieldName = "RimElev";
						value = string.Empty + Math.Round(rim, 3).ToString();
					}
					this.formMain.SetShapeAttribute(shape, "InvertElev", node.InvertElevation2(), false, LayerFieldConfig.GetFieldsByAttribute(shape.Layer, "InvertElev"), false);
					this.formMain.SetShapeAttribute(shape, fieldName, value, true, LayerFieldConfig.GetFieldsByAttribute(shape.Layer, fieldName), false);
					this.formMain.HydraulicPanel.UpdateNodeShape(shape, false);
				}
			}
		}
	}

	/// <summary>
	/// Lower bound SizeConduit raises diameters to whenever results exist for the conduit.
	/// </summary>
	private double minimumDiameter;

	private bool matchCrowns;

	private bool adjustInverts;

	private bool keepRimElevations;

	private FormMain formMain;

	/// <summary>
	/// Loaded end nodes keyed by ID; GetStartNodes and the invert steps only consider nodes present
	/// here.
	/// </summary>
	private Dictionary<string, NodeModel> nodeModels;

	/// <summary>
	/// Same models as ConduitShapes keyed by name; membership here is what counts as selected
	/// during propagation and the start-node search.
	/// </summary>
	private Dictionary<string, ConduitModel> conduitModels;

	private TGIS_LayerVector conduitLayer;

	/// <summary>
	/// Null when no file is selected, which stops sizing for every conduit.
	/// </summary>
	private FileType resultsFile;

	/// <summary>
	/// k in the Manning diameter formula, set per unit system in StartSizing.
	/// </summary>
	private double manningFactor;

	private string lengthUnits;

	private string title;

	private int changedLinkCount;

	private int changedNodeCount;

	/// <summary>
	/// Grows beyond the selection when AddAdjacentConduit adds neighbours; WriteConduits writes
	/// from it.
	/// </summary>
	internal List<ConduitModel> ConduitShapes;

	/// <summary>
	/// Built at the end of ApplyResults and null until then.
	/// </summary>
	internal NodeModel[] NodeStates;
}

/*
 * Builds one time series for each shape of a named layer by adding up the series of shapes in
 * linked layers that intersect it, then saves the results as a timeseries file and adds it to the
 * graph. ExportSeries drives the work: it picks and checks the shapes, asks GetConversion whether
 * to scale values, gathers the linked names and signs, and calls SumSeries or SumScaledSeries.
 * When statistics are requested, ApplyStatistics writes computed values into each shape's flow
 * fields. Problems are collected in a shared log that is written once at the end.
 */
using PCSWMM;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using TatukGIS.NDK;

internal class ShapeSeriesBuilder
{
    internal ShapeSeriesBuilder(string layerName)
	{
		this.layerName = layerName;
		this.formMain = AppContext.MainForm;
		this.meshBuilder = this.formMain.GetMeshBuilder();
    }

	/// <summary>
	/// Returns true once the file and layer are saved. Any failure or exception returns false, with
	/// details appended to the log.
	/// </summary>
	internal bool ExportSeries(string functionName, bool selectedOnly, bool twoDimensionalOnly)
	{
		// The per-shape state is bundled into a struct so that ApplyStatistics can update it by
		// ref, including clearing IsDirty.
		ShapeSeriesBuilder.ExportState state = default(ShapeSeriesBuilder.ExportState);
		this.log = new StringBuilder();
		state.Solver = new FunctionDisplayInfo();
		bool result;
		bool csChanged = false;
		// The viewer's coordinate system and extent are saved before CheckLayerCoordinateSystems
		// can change them. They are restored in finally only when csChanged is true.
		TGIS_CSCoordinateSystem savedCoordinateSystem = this.formMain.Viewer.CS;
		TGIS_Extent savedExtent = this.formMain.Viewer.VisibleExtent;
		try
		{
			AppHelpers.ShowWaitCursor();
			TGIS_LayerVector targetLayer = (TGIS_LayerVector)this.formMain.Viewer.Get(AppConstants.ObjectTypeNames[5]);
			TGIS_LayerVector sourceLayer;
			List<long> uids;
			bool noShapes = !this.TryGetSourceShapes(selectedOnly, out sourceLayer, out uids);
			if (noShapes)
			{
				result = false;
			}
			else
			{
				FunctionType sourceFunction = null;
				bool noFunction = !this.meshBuilder.TryFindFunction(AppConstants.PrintMenuTitle, functionName, true, null, out sourceFunction);
				if (noFunction)
				{
					result = false;
				}
				else
				{
					this.formMain.CheckLayerCoordinateSystems(sourceLayer, new List<TGIS_Layer>
					{
						targetLayer
					}, out csChanged);
					// The factor index is built only when scaling is in use, and SumScaledSeries
					// is only called in that case.
					Dictionary<string, int> factorIndex = null;
					bool useFactor;
					float factor;
					FunctionType factorFunction;
					string units;
					this.GetConversion(sourceFunction, out useFactor, out factor, out factorFunction, out units);
					if (useFactor)
					{
						factorIndex = factorFunction.BuildIdIndex();
					}
					state.TargetFunction = new FunctionType();
					state.TargetFunction.Category = sourceFunction.Category;
					state.TargetFunction.DataUnits = units;
					state.TargetFunction.Type = sourceFunction.Type;
					this.computeStatistics = AppHelpers.EqualsIgnoreCaseTrimmed(functionName, AppConstants.AddLabel);
					Dictionary<string, int> sourceIndex = sourceFunction.BuildIdIndex();
					// The first location's times become the time axis for every output series, and
					// its value count is the length each summed result must match.
					TimeSeriesType firstSeries = sourceFunction.Locations[0];
					bool notLoaded = !firstSeries.IsLoaded;
					if (notLoaded)
					{
						firstSeries.EnsureLoaded();
					}
					bool hasData = firstSeries.Time != null && firstSeries.Value != null && firstSeries.Value.Length != 0 && firstSeries.Time.Length == firstSeries.Value.Length;
					if (hasData)
					{
						int count = firstSeries.Value.Length;
						PCSWMM.FileType fileType = this.meshBuilder.GetSeriesFile(sourceLayer);
						// Every output series is given a reference to this one copied array rather
						// than its own copy.
						fileType.TimeArray = new DateTime[count];
						Array.Copy(firstSeries.Time, fileType.TimeArray, count);
						FunctionType outputFunction = fileType.GetOrAddFunction("General", sourceFunction.Type, units);
						// Clearing the locations makes a repeat export replace the earlier results
						// instead of adding to them.
						outputFunction.Locations.Clear();
						this.formMain.SetProgressBar(string.Format(Localizer2.GetLocalizedString("1948"), sourceFunction.Type), uids.Count);
						// For example, 250 shapes give a step of 2, so the bar moves on every
						// third shape that has links. With fewer than 100 shapes the step is 0,
						// and the bar moves on every such shape.
						int progressStep = uids.Count / 100;
						int progressCounter = 0;
						for (int i = 0; i < uids.Count; i++)
						{
							state.Shape = sourceLayer.GetShape(uids[i]);
							state.Shape = state.Shape.MakeEditable();
							string shapeName = ShapeExtensions.GetName(state.Shape);
							List<string> linkedNames;
							List<bool> linkedDirections;
							this.FindLinkedSeries(state.Shape, sourceIndex, sourceFunction, this.log, twoDimensionalOnly, out linkedNames, out linkedDirections);
							bool hasLinks = linkedNames.Count > 0;
							if (hasLinks)
							{
								float[] values;
								if (useFactor)
								{
									values = this.SumScaledSeries(sourceFunction, sourceIndex, factorFunction, factorIndex, factor, linkedNames, linkedDirections);
								}
								else
								{
									values = this.SumSeries(sourceFunction, sourceIndex, linkedNames, linkedDirections);
								}
								// If statistics were requested but are not written (values were
								// invalid or the computation failed), IsDirty stays true and the
								// shape's flow fields are zeroed instead of keeping old numbers.
								state.IsDirty = this.computeStatistics;
								// SumScaledSeries returns null when a linked name has no factor
								// series, and any result with a different length is also skipped.
								bool validValues = values != null && values.Length == count;
								if (validValues)
								{
									state.TimeSeries = outputFunction.GetOrAddLocation(shapeName);
									state.TimeSeries.Time = fileType.TimeArray;
									state.TimeSeries.Value = values;
									state.TimeSeries.IsLoaded = true;
									if (this.computeStatistics)
									{
										ShapeSeriesBuilder.ApplyStatistics(ref state);
									}
								}
								if (state.IsDirty)
								{
									this.ClearFlowFields(state.Shape);
								}
								progressCounter++;
								bool stepReached = progressCounter > progressStep;
								if (stepReached)
								{
									progressCounter = 0;
									this.formMain.SetRange(i, 1);
								}
							}
						}
						outputFunction.Loaded = true;
						this.formMain.CloseBar();
						// The series file is saved and shown only when it holds at least one
						// function, but the layer is saved either way. The return still runs the
						// finally block.
						bool hasFunctions = fileType.Fns.Count > 0;
						if (hasFunctions)
						{
							fileType.Format = FileFormat.FileTimeseries;
							BinaryFileStore.SaveFile(fileType);
							fileType.HasChanged = false;
							fileType.MapLayer = sourceLayer;
							this.formMain.Graph.AddFile(this.formMain.Graph.CurrentGroup, fileType, true);
							this.formMain.Graph.RefreshView(true);
						}
						ProjectFile.SaveLayerSafely(sourceLayer);
						return true;
					}
					// This point is reached only when the first series has no usable times and
					// values.
					FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("1947"), firstSeries.ID), MessageBoxIcon.Hand);
					result = false;
				}
			}
		}
		catch (Exception ex)
		{
			this.log.AppendLine(AppHelpers.GetExceptionDetails(ex));
			result = false;
		}
		finally
		{
			if (csChanged)
			{
				this.formMain.SetCoordinateSystem(savedCoordinateSystem);
				this.formMain.Viewer.VisibleExtent = savedExtent;
			}
			AppHelpers.ResetCursor();
			bool hasLog = this.log.Length > 0;
			if (hasLog)
			{
				// HasUniqueNames may already have written and cleared the log, so this runs only
				// for messages added after that.
				this.formMain.WriteLogMessage(this.log.ToString(), AppConstants.ApplicationTitle);
			}
			this.formMain.RefreshAttributesAsync();
		}
		return result;
	}

    /// <summary>
    /// Logs why no shapes are available (no layer name, layer not found, or no matching shapes) and
    /// returns false. Otherwise the result depends on every shape having a unique, non-empty name.
    /// </summary>
    private bool TryGetSourceShapes(bool selectedOnly, out TGIS_LayerVector layer, out List<long> uids)
	{
		uids = null;
		layer = null;
        bool noLayerName = string.IsNullOrEmpty(this.layerName);
		bool result;
		if (noLayerName)
		{
			this.log.AppendLine(string.Format(Localizer2.GetLocalizedString("1986"), Localizer2.GetLocalizedString("788")));
			result = false;
		}
		else
		{
			string message;
			bool layerMissing = !this.meshBuilder.TryGetLayer(this.layerName, out layer, out message);
			if (layerMissing)
			{
				this.log.AppendLine(string.Format(Localizer2.GetLocalizedString("5453"), Localizer2.GetLocalizedString("788")));
				bool hasMessage = !string.IsNullOrEmpty(message);
				if (hasMessage)
				{
					this.log.AppendLine(message);
				}
				result = false;
			}
			else
			{
				if (selectedOnly)
				{
					uids = AppHelpers.GetSelectedShapeIds(layer);
				}
				else
				{
					uids = AppHelpers.GetAllShapeIds(layer);
				}
				bool isEmpty = uids.Count == 0;
				if (isEmpty)
				{
					this.log.AppendLine(string.Format(Localizer2.GetLocalizedString("1883"), this.layerName));
					result = false;
				}
				else
				{
					result = this.HasUniqueNames(layer, uids);
				}
			}
		}

        return result;
    }

    private bool HasUniqueNames(TGIS_LayerVector layer, List<long> uids)
	{
        // Names are compared ignoring case, so shapes named "A" and "a" count as duplicates. With
        // three shapes named "A", "a" and "B", the dictionary holds 2 entries against 3 uids, and
        // the check fails.
        Dictionary<string, int> names = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
		for (int i = 0; i < uids.Count; i++)
		{
			TGIS_Shape shape = layer.GetShape(uids[i]);
			shape = shape.MakeEditable();
			string name = ShapeExtensions.GetName(shape);
			bool noName = string.IsNullOrEmpty(name);
			if (noName)
			{
				this.log.AppendLine(string.Format(Localizer2.GetLocalizedString("1952"), shape.Uid));
			}
			else
			{
				bool duplicate = names.ContainsKey(name);
				if (duplicate)
				{
					this.log.AppendLine(string.Format(Localizer2.GetLocalizedString("1953"), name, shape.Uid));
				}
				else
				{
					names.Add(name, i);
				}
			}
		}
		bool hasProblems = names.Count != uids.Count;
		bool result;
		if (hasProblems)
		{
			// The log is written and emptied here so that the finally block of ExportSeries does
			// not repeat these messages.
			this.formMain.WriteLogMessage(this.log.ToString(), AppConstants.ApplicationTitle);
			this.log.Length = 0;
			result = false;
		}
		else
		{
			result = true;
		}

        return result;
    }

    private void ClearFlowFields(TGIS_Shape shape)
	{
		// These are the same four flow fields that ApplyStatistics fills.
		shape.SetField(MeshBuilder.FlowFields()[1].FieldName, 0);
		shape.SetField(MeshBuilder.FlowFields()[2].FieldName, 0);
		shape.SetField(MeshBuilder.FlowFields()[3].FieldName, 0);
		shape.SetField(MeshBuilder.FlowFields()[4].FieldName, 0);
	}

    /// <summary>
    /// In two-dimensional mode, only the layer at index 5 is searched, and only its shapes with a
    /// 2D tag count. Otherwise layers 5 through 9 are searched with no tag filter.
    /// </summary>
    private void FindLinkedSeries(TGIS_Shape shape, Dictionary<string, int> seriesIndex, FunctionType function, StringBuilder messages, bool twoDimensionalOnly, out List<string> names, out List<bool> directions)
	{
		names = new List<string>();
		directions = new List<bool>();
		if (twoDimensionalOnly)
		{
			this.CollectLinkedSeries(AppConstants.ObjectTypeNames[5], shape, seriesIndex, function, messages, true, names, directions);
		}
		else
		{
			for (int i = 5; i <= 9; i++)
			{
				this.CollectLinkedSeries(AppConstants.ObjectTypeNames[i], shape, seriesIndex, function, messages, false, names, directions);
			}
		}
		bool noneFound = names.Count == 0;
		if (noneFound)
		{
			string suffix = " (Uid=" + shape.Uid.ToString() + ").";
			messages.AppendLine(Localizer2.GetLocalizedString("1954") + suffix);
		}
	}

    private void CollectLinkedSeries(string layerName, TGIS_Shape shape, Dictionary<string, int> seriesIndex, FunctionType function, StringBuilder messages, bool twoDimensionalOnly, List<string> names, List<bool> directions)
	{
		string suffix = " (Uid=" + shape.Uid.ToString() + ").";
		try
		{
			TGIS_LayerVector layer = (TGIS_LayerVector)this.formMain.Viewer.Get(layerName);
			// The extent search only finds candidates: all matching uids are gathered first, and
			// each shape is then fetched by uid and checked with an exact Intersect test.
			TGIS_Shape candidate = layer.FindFirst(shape.Extent);
			List<long> candidateUids = new List<long>();
			while (candidate != null)
			{
				candidateUids.Add(candidate.Uid);
				candidate = layer.FindNext();
			}
   			EdgeSnapper snapper = new EdgeSnapper(shape);
			for (int i = 0; i < candidateUids.Count; i++)
			{
				candidate = layer.GetShape(candidateUids[i]);
				candidate = candidate.MakeEditable();
				bool eligible = !twoDimensionalOnly || ShapeExtensions.IsAny2DTag(candidate);

				if (eligible && candidate.Intersect(shape))
				{
					string candidateName = ShapeExtensions.GetName(candidate);
					bool hasSeries = seriesIndex.ContainsKey(candidateName);
					if (hasSeries)
					{
						int index;
						seriesIndex.TryGetValue(candidateName, out index);
						TimeSeriesType timeSeriesType = function.Locations[index];
						bool notLoaded = !timeSeriesType.IsLoaded;
						if (notLoaded)
						{
							timeSeriesType.EnsureLoaded();
						}
						bool valid = timeSeriesType.Time != null && timeSeriesType.Value != null && timeSeriesType.Value.Length != 0 && timeSeriesType.Time.Length == timeSeriesType.Value.Length;
						if (valid)
						{
							names.Add(candidateName);
							// The snapper's answer sets the sign: true adds this series in the
							// sums and false subtracts it.
							directions.Add(snapper.IsSnappable(candidate));
						}
						else
						{
							messages.AppendLine(string.Format(Localizer2.GetLocalizedString("1947"), timeSeriesType.ID));
						}
					}
				}
			}
        }
        catch (Exception ex)
		{
			// An exception stops the search in this layer only. FindLinkedSeries still calls the
			// remaining layers.
			messages.AppendLine(ex.Message + suffix);
		}
	}

    /// <summary>
    /// The result has as many values as the first linked series, and each value is a signed sum.
    /// For example, A = [1, 2] added and B = [0.5, 0.5] subtracted gives [0.5, 1.5]. Each linked
    /// series needs at least that many values.
    /// </summary>
    private float[] SumSeries(FunctionType function, Dictionary<string, int> seriesIndex, List<string> names, List<bool> directions)
	{
        int index;
		seriesIndex.TryGetValue(names[0], out index);
		TimeSeriesType timeSeriesType = function.Locations[index];
		float[] array = new float[timeSeriesType.Value.Length];
		for (int i = 0; i < array.Length; i++)
		{
			float sum = 0f;
			for (int j = 0; j < names.Count; j++)
			{
				seriesIndex.TryGetValue(names[j], out index);
				timeSeriesType = function.Locations[index];
				bool positive = directions[j];
				if (positive)
				{
					sum += timeSeriesType.Value[i];
				}
				else
				{
					sum -= timeSeriesType.Value[i];
				}
			}
			array[i] = sum;
		}

        return array;
    }

    /// <summary>
    /// Each term is the series value times the matching factor-series value times factor. For
    /// example, 2 × 3 × 1000 adds 6000. One linked name with no factor series makes the whole
    /// result null.
    /// </summary>
    private float[] SumScaledSeries(FunctionType function, Dictionary<string, int> seriesIndex, FunctionType factorFunction, Dictionary<string, int> factorIndex, float factor, List<string> names, List<bool> directions)
	{
		int index;
		seriesIndex.TryGetValue(names[0], out index);
		TimeSeriesType timeSeriesType = function.Locations[index];
		float[] array = new float[timeSeriesType.Value.Length];
		for (int i = 0; i < array.Length; i++)
		{
			float sum = 0f;
			for (int j = 0; j < names.Count; j++)
			{
				seriesIndex.TryGetValue(names[j], out index);
				timeSeriesType = function.Locations[index];
				if (!factorIndex.TryGetValue(names[j], out index))
				{
					return null;
				}
				TimeSeriesType factorSeries = factorFunction.Locations[index];
				if (!factorSeries.IsLoaded)
				{
					factorSeries.EnsureLoaded();
				}
				bool positive = directions[j];
				if (positive)
				{
					sum += timeSeriesType.Value[i] * factorSeries.Value[i] * factor;
				}
				else
				{
					sum -= timeSeriesType.Value[i] * factorSeries.Value[i] * factor;
				}
			}
			array[i] = sum;
		}
		return array;
	}

    private void GetConversion(FunctionType function, out bool useFactor, out float factor, out FunctionType factorFunction, out string units)
	{
		// Scaling is requested for every function type except AddLabel, and it is used only if an
		// AddLabel function exists and its units match one of six labels.
		useFactor = !AppHelpers.EqualsIgnoreCaseTrimmed(function.Type, AppConstants.AddLabel);
		factor = 1f;
		factorFunction = null;
		units = function.DataUnits;
		try
		{
			if (useFactor)
			{
				bool noFactorFunction = !this.meshBuilder.TryFindFunction(AppConstants.PrintMenuTitle, AppConstants.AddLabel, true, null, out factorFunction);
				if (noFactorFunction)
				{
					useFactor = false;
				}
				else
				{
					// The units become the text before the first '/' plus "/s", so "a/b" becomes
					// "a/s". Units without '/' make Substring throw, and the catch turns scaling
					// off while units keep their original value.
					int slash = units.IndexOf('/');
					units = units.Substring(0, slash) + "/s";
					string a = factorFunction.DataUnits.Trim();
					bool isFirst = a == FieldCatalog.GetFlowUnitLabel("6362", 0);
					if (isFirst)
					{
						factor = 28.3168f;
					}
					else
					{
						bool isSecond = a == FieldCatalog.GetFlowUnitLabel("6363", 1);
						if (isSecond)
						{
							factor = 0.06309017f;
						}
						else
						{
							bool isThird = a == FieldCatalog.GetFlowUnitLabel("6364", 2);
							if (isThird)
							{
								factor = 43.812614f;
							}
							else
							{
								bool isFourth = a == FieldCatalog.GetFlowUnitLabel("8010", 3);
								if (isFourth)
								{
									factor = 1000f;
								}
								else
								{
									bool isFifth = a == FieldCatalog.GetFlowUnitLabel("6365", 4);
									if (isFifth)
									{
										factor = 1f;
									}
									else
									{
										bool isSixth = a == FieldCatalog.GetFlowUnitLabel("6366", 5);
										if (isSixth)
										{
											factor = 11.574074f;
										}
										else
										{
											// Units that match none of the six labels turn scaling
											// off, but the rewritten units are kept.
											useFactor = false;
										}
									}
								}
							}
						}
					}
				}
			}
		}
		catch
		{
			useFactor = false;
		}
	}

    private static void ApplyStatistics(ref ShapeSeriesBuilder.ExportState state)
    {
        // The target function holds only this shape's series, so the computed values describe just
        // that shape.
        state.TargetFunction.Locations.Clear();
        state.TargetFunction.Locations.Add(state.TimeSeries);
        bool computed = ObjFunction.ComputeSeries(state.Solver, state.TargetFunction, true);
        if (computed)
        {
            // Rows 0, 1, 2 and 9 of the first result column go into flow fields 1 to 4. Clearing
            // IsDirty through the ref parameter stops the caller from zeroing them afterwards.
            state.Shape.SetField(MeshBuilder.FlowFields()[1].FieldName, state.Solver.values[0, 0]);
            state.Shape.SetField(MeshBuilder.FlowFields()[2].FieldName, state.Solver.values[1, 0]);
            state.Shape.SetField(MeshBuilder.FlowFields()[3].FieldName, state.Solver.values[2, 0]);
            state.Shape.SetField(MeshBuilder.FlowFields()[4].FieldName, state.Solver.values[9, 0]);
            state.IsDirty = false;
        }
    }

    private FormMain formMain;

    private MeshBuilder meshBuilder;

    private string layerName;

    /// <summary>
    /// This is set again on each ExportSeries call, from whether the function name matches
    /// AddLabel.
    /// </summary>
    private bool computeStatistics;

    /// <summary>
    /// A new log is created on each ExportSeries call, and the helper methods append their messages
    /// to it.
    /// </summary>
    private StringBuilder log;

    [StructLayout(LayoutKind.Auto)]
	private struct ExportState
	{
		public FunctionType TargetFunction;

        public TimeSeriesType TimeSeries;

        public FunctionDisplayInfo Solver;

        public TGIS_Shape Shape;

        public bool IsDirty;
    }
}

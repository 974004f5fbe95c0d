/*
 * Imports results produced for a two-dimensional cell mesh back onto the map and into time-series
 * files, and builds several derived layers from them. Most entry points first resolve the cell
 * layer through TryGetCellLayer and stop quietly when it is unavailable. ImportTimeSeries maps
 * each cell to its junction through the JunName field. It copies or offsets that junction's head
 * series as the cell's depth, then derives volume from the cell Area and hands the pollutant work
 * to ImportPollutantSeries, which needs the volume function. Riskmap and contour creation are
 * dialog driven. Long loops report progress through the main form's bar and collect problems in a
 * log that is written once at the end.
 */
using PCSWMM;
using PCSWMM.Scripts;
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using TatukGIS.NDK;
using LyrProp = PCSWMM.LyrProp;

internal partial class MeshBuilder
{
	/// <summary>
	/// Connects 1D links to mesh junctions. Only an endpoint that lacks a node is snapped, and only
	/// when a cell lies under it. The snapped endpoint moves to the junction shape's centroid. The
	/// link geometry is rewritten only if at least one end changed. Any exception is written to the
	/// tool's log instead of being raised.
	/// </summary>
	private void AssignLinkNodes()
	{
		Dictionary<string, int> links1D = this.createMeshTool.Links1D;
		try
		{
			if (links1D == null)
			{
				return;
			}
			// An empty shared dictionary is filled in place from project list 10 with the links
			// whose Data[4] is "2D", so later calls reuse the same set.
			if (links1D.Count == 0)
			{
				foreach (TObject item in this.mainForm.GetProject().Lists[10].Values)
				{
					TLink link = (TLink)item;
					if (link.Data[4] == "2D")
					{
						links1D.Add(link.ID, link.ObjType);
					}
				}
			}
			if (links1D.Count != 0)
			{
				TGIS_LayerVector cellLayer;
				if (this.TryGetCellLayer(out cellLayer))
				{
					ProgressCounter progress = new ProgressCounter(Localizer2.GetLocalizedString("1913"), links1D.Count, false);
					foreach (KeyValuePair<string, int> entry in links1D)
					{
						progress.Increment(0);
						TLink foundLink = this.mainForm.GetProject().FindLink(entry.Value, entry.Key);
						TGIS_Shape shape = (foundLink != null) ? foundLink.GetLinkShape() : null;
						if (shape != null && foundLink != null)
						{
							int lastIndex = shape.GetNumPoints() - 1;
							// A shape needs at least two points to have separate start and end
							// vertices. A single-point shape gives lastIndex 0 and is skipped.
							if (lastIndex > 0)
							{
								bool changed = false;
								TGIS_Point startPoint = shape.GetPoint(0, 0);
								TGIS_Point endPoint = shape.GetPoint(0, lastIndex);
								string junctionName;
								if (foundLink.HasNoNode1() && this.TrySnapToCell(cellLayer, ref startPoint, out junctionName))
								{
									foundLink.Node1 = junctionName;
									shape.SetField("InletNode", junctionName);
									changed = true;
								}
								if (foundLink.HasNoNode2() && this.TrySnapToCell(cellLayer, ref endPoint, out junctionName))
								{
									foundLink.Node2 = junctionName;
									shape.SetField("OutletNode", junctionName);
									changed = true;
								}
								if (changed)
								{
									foundLink.UpdateShapeGeometry(shape, startPoint, endPoint);
								}
							}
						}
					}
					progress.Finish();
				}
			}
		}
		catch (Exception ex)
		{
			this.createMeshTool.Log(AppHelpers.GetExceptionDetails(ex));
		}
	}

	/// <summary>
	/// Succeeds in two steps. A cell must be found at the point, and its JunName value must resolve
	/// through shapeLookup (key 1) to a shape. The point then moves to that shape's centroid. On
	/// either failure the point is left unchanged. junctionName may still hold the field value read
	/// before the second lookup failed.
	/// </summary>
	private bool TrySnapToCell(TGIS_LayerVector cellLayer, ref TGIS_Point point, out string junctionName)
	{
		junctionName = string.Empty;
		TGIS_Shape shape = AppHelpers.FindShapeAtPoint(cellLayer, point);
		if (shape == null)
		{
			return false;
		}
		shape = shape.MakeEditable();
		junctionName = AppHelpers.GetShapeFieldString(shape, "JunName");
		shape = this.mainForm.shapeLookup.FindShape(1, junctionName);
		if (shape == null)
		{
			return false;
		}
		TGIS_Point centroid = shape.Centroid();
		point.X = centroid.X;
		point.Y = centroid.Y;
		return true;
	}

	internal void RunContourTool()
	{
		this.CreateContours();
		this.mainForm.RefreshViewer();
	}

	/// <summary>
	/// Nothing runs unless the dialog returns OK. The chosen options are copied into the contour
	/// job, and the intervals are set before Run. Errors are shown in a dialog, not rethrown.
	/// </summary>
	internal void CreateContours()
	{
		try
		{
			FormContours formContours = new FormContours(this.mainForm);
			DialogResult dialogResult = formContours.ShowDialog();
			formContours.Dispose();
			if (dialogResult != DialogResult.OK)
			{
				return;
			}
			Py2DCreateContours createContours = new Py2DCreateContours
			{
				ContourLayer = formContours.GetContourName(),
				SplitMultiPartShapes = formContours.IsSplitChecked(),
				UseIntermediateDEM = formContours.IsUseDem(),
				BasedOnAttribute = formContours.GetFieldKey()
			};
			createContours.SetIntervals(formContours.GetIntervals());
			createContours.Run();
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Rebuilds the chosen polygon layer from scratch as a riskmap, adding one zone per analysis
	/// step. The finally block always refreshes the gallery, writes any log text under the dialog's
	/// caption and restores the view snapshot. This happens even on the early returns after the
	/// dialog has been shown.
	/// </summary>
	internal void CreateRiskmapLayer()
	{
		StringBuilder log = new StringBuilder();
		string caption = null;
		FormRiskmap formRiskmap = null;
		ViewStateSnapshot snapshot = new ViewStateSnapshot();
		List<TGIS_Layer> layers = new List<TGIS_Layer>();
		try
		{
			formRiskmap = new FormRiskmap(this.mainForm);
			caption = formRiskmap.Text;
			DialogResult dialogResult = formRiskmap.ShowDialog();
			formRiskmap.Dispose();
			if (dialogResult != DialogResult.OK)
			{
				return;
			}
			TGIS_LayerVector riskLayer = (TGIS_LayerVector)this.mainForm.viewerWnd.Get(formRiskmap.RiskmapName);
			if (riskLayer != null)
			{
				// Only polygon layers can hold the merged cell areas; any other layer type ends
				// the command without changes.
				if (riskLayer.DefaultShapeType != TGIS_ShapeType.Polygon)
				{
					return;
				}
				TGIS_LayerVector cellLayer;
				if (!this.TryGetCellLayer(out cellLayer))
				{
					return;
				}
				layers.Add(cellLayer);
				if (!snapshot.ActivateLayerList(riskLayer, layers))
				{
					return;
				}
				if (!this.mainForm.LayerSynchronizer.HasField(riskLayer, "Name"))
				{
					// The Name and Descript fields are needed because every added shape sets them,
					// and the legend sections filter on Name.
					riskLayer.AddField("Name", TGIS_FieldType.String, 55, 0);
				}
				if (!this.mainForm.LayerSynchronizer.HasField(riskLayer, "Descript"))
				{
					riskLayer.AddField("Descript", TGIS_FieldType.String, 255, 0);
				}
				// Every existing shape and every legend section are removed first, so rerunning
				// the command replaces the previous zones instead of adding duplicates.
				List<long> shapeIds = AppHelpers.GetAllShapeIds(riskLayer);
				for (int i = 0; i < shapeIds.Count; i++)
				{
					riskLayer.Delete(shapeIds[i]);
				}
				riskLayer.ParamsList.Clear();
				riskLayer.Transparency = 70;
				// The steps are processed in list order, and a failure in one step is logged
				// inside AddRiskmapArea without stopping the remaining steps.
				for (int i = 0; i < this.mainForm.projectFile.analysisSteps.Count; i++)
				{
					this.AddRiskmapArea(riskLayer, cellLayer, this.mainForm.projectFile.analysisSteps[i], formRiskmap.IsSplit, log);
				}
				this.mainForm.RefreshViewer();
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		finally
		{
			this.mainForm.layerCtrl.LayerTree.RefreshGallery();
			string logText = log.ToString();
			if (!string.IsNullOrEmpty(logText))
			{
				this.mainForm.WriteLogMessage(logText, caption);
			}
			snapshot.RestoreView();
		}
	}

	/// <summary>
	/// This selects the cells matching the step's query (its SQL column, Filter) and merges them
	/// into one shape. A step with no matching cells, or no merged result, is logged and skipped,
	/// and the other steps continue.
	/// </summary>
	private void AddRiskmapArea(TGIS_LayerVector riskLayer, TGIS_LayerVector cellLayer, AnalysisStep step, bool splitParts, StringBuilder log)
	{
		string text = string.Format(Localizer2.GetLocalizedString("1946"), step.ZoneName, step.Filter);
		try
		{
			List<long> shapeIds = VectorLayerExtensions.GetShapeIdsByExpression(cellLayer, step.Filter);
			if (shapeIds.Count == 0)
			{
				log.AppendLine(Localizer2.GetLocalizedString("6781") + " " + text + ":" + Localizer2.GetLocalizedString("1943"));
			}
			else
			{
				TGIS_Shape combined;
				// The quad tree is disposed before the combined shape is used, so only the
				// returned shape outlives this block.
				using (ShapeQuadTree quadTree = new ShapeQuadTree(cellLayer, shapeIds, text))
				{
					combined = quadTree.CombineShapes(0);
				}
				if (combined == null)
				{
					log.AppendLine(Localizer2.GetLocalizedString("6781") + " " + text + ":" + Localizer2.GetLocalizedString("1943"));
				}
				else
				{
					this.AddRiskmapShapes(riskLayer, step, splitParts, combined);
					// The legend section is keyed by an expression on the Name field. For example,
					// zone "High" gives the section Name = 'High', which matches the Name value
					// that AddRiskmapShapes writes on that zone's shapes.
					TGIS_ParamsSectionVector section = VectorLayerExtensions.GetOrCreateParamsSection(riskLayer, string.Format("{0} = '{1}'", "Name", step.ZoneName));
					section.Legend = step.ZoneName;
					section.Area.Color = ConversionExtensions.ToTatukColor(step.FillColor);
					section.Area.ShowLegend = true;
					section.Area.OutlineWidth = 2;
					section.Area.OutlineColor = TatukGIS.NDK.TGIS_Color.Black;
					this.mainForm.CloseBar();
				}
			}
		}
		catch (Exception ex)
		{
			log.AppendLine(Localizer2.GetLocalizedString("1944") + text + ":\r\n" + AppHelpers.GetExceptionDetails(ex));
		}
	}

	/// <summary>
	/// Copies the parts of the merged source into the riskmap layer. With splitParts, each part
	/// becomes its own polygon; otherwise all parts go into one multipart polygon. Parts with fewer
	/// than 3 points are dropped in both modes. Every created shape gets the step's zone name and
	/// filter text.
	/// </summary>
	private void AddRiskmapShapes(TGIS_LayerVector riskLayer, AnalysisStep step, bool splitParts, TGIS_Shape source)
	{
		if (source == null)
		{
			return;
		}
		int numParts = source.GetNumParts();
		if (splitParts)
		{
			for (int i = 0; i < numParts; i++)
			{
				int partSize = source.GetPartSize(i);
				if (partSize >= 3)
				{
					TGIS_Shape shape = riskLayer.CreateShape(TGIS_ShapeType.Polygon);
					// If the plain CreateShape call returns null, a second attempt passes the
					// layer's default dimension explicitly.
					if (shape == null)
					{
						shape = riskLayer.CreateShape(TGIS_ShapeType.Polygon, riskLayer.DefaultDimension);
					}
					shape = shape.MakeEditable();
					// The extent stays locked while points are appended and is released by Unlock
					// once the part is complete. The shape is then made editable again before its
					// fields are set.
					shape.Lock(TGIS_Lock.Extent);
					shape.Reset();
					shape.AddPart();
					for (int j = 0; j < partSize; j++)
					{
						TGIS_Point point = source.GetPoint(i, j);
						shape.AddPoint(point);
					}
					shape.Unlock();
					shape = shape.MakeEditable();
					shape.SetField("Name", step.ZoneName);
					shape.SetField("Descript", step.Filter);
				}
			}
			return;
		}
		TGIS_Shape merged = riskLayer.CreateShape(TGIS_ShapeType.Polygon);
		if (merged == null)
		{
			merged = riskLayer.CreateShape(TGIS_ShapeType.Polygon, riskLayer.DefaultDimension);
		}
		merged = merged.MakeEditable();
		merged.Lock(TGIS_Lock.Extent);
		merged.Reset();
		// A source with parts of 4, 2 and 5 points yields a shape with two parts here, because the
		// 2-point part fails the size test.
		for (int i = 0; i < numParts; i++)
		{
			int partSize = source.GetPartSize(i);
			if (partSize >= 3)
			{
				merged.AddPart();
				for (int j = 0; j < partSize; j++)
				{
					TGIS_Point point = source.GetPoint(i, j);
					merged.AddPoint(point);
				}
			}
		}
		merged.Unlock();
		merged = merged.MakeEditable();
		merged.SetField("Name", step.ZoneName);
		merged.SetField("Descript", step.Filter);
	}

	/// <summary>
	/// Appends to result the Uid of each cell whose effective resolution falls below a minimum. It
	/// checks the selected cells or the whole layer. The list is added to and never cleared.
	/// </summary>
	internal void FindUndersizedCells(TGIS_LayerVector layer, bool selectedOnly, List<long> result)
	{
		List<long> shapeIds;
		if (selectedOnly)
		{
			shapeIds = AppHelpers.GetSelectedShapeIds(layer);
		}
		else
		{
			shapeIds = AppHelpers.GetAllShapeIds(layer);
		}
		string units = this.mainForm.GetUnitsForCs(layer.CS);
		double minimum;
		// The minimum depends only on whether the layer's units string contains the label: 5.0
		// when it does, 2.0 otherwise.
		if (units.Contains(AppConstants.CancelLabel))
		{
			minimum = 5.0;
		}
		else
		{
			minimum = 2.0;
		}
		double resolution = 0.0;
		for (int i = 0; i < shapeIds.Count; i++)
		{
			TGIS_Shape shape = layer.GetShape(shapeIds[i]);
			shape = shape.MakeEditable();
			string typeName = AppHelpers.GetShapeFieldString(shape, MeshBuilder.SampleFields()[0].Name);
			int meshType = this.ClassifyName(typeName);
			// A type name that does not classify into a known mesh type gets default field values
			// written to the shape. It is then treated as type 0.
			if (meshType >= MeshBuilder.MeshTypes().Length)
			{
				this.SetDefaultFieldValues(shape, units);
				meshType = 0;
			}
			if (meshType == 0 || meshType == 3)
			{
				double value = AppHelpers.ToDoubleOrZero(shape.GetField("Resolution"));
				resolution = 0.866 * value;
			}
			else if (meshType == 1)
			{
				double value = Convert.ToDouble(shape.GetField("Resolution"));
				resolution = value;
			}
			else if (meshType == 2)
			{
				double value = Convert.ToDouble(shape.GetField("Resolution"));
				resolution = value;
			}
			if (resolution < minimum)
			{
				result.Add(shape.Uid);
			}
		}
	}

	/// <summary>
	/// Builds the mesh result time-series file. It writes depth and volume series per cell from the
	/// junction head results, cell series from Cells, and pollutant series when the project has
	/// pollutants. It then saves the file and loads it into the graph. Graph auto-refresh is
	/// switched off during the import and restored in finally, together with the cursor and the
	/// log.
	/// </summary>
	private void ImportTimeSeries()
	{
		// options travels by ref into AddFirstSeries and AddSecondSeries. Its Mode field is also
		// used as the loop index throughout this method.
		MeshBuilder.ImportOptions options = default(MeshBuilder.ImportOptions);
		options.Owner = this;
		StringBuilder log = new StringBuilder();
		bool graphWasActive = false;
		bool includeDirection = true;
		options.FallbackFunction = null;
		try
		{
			AppHelpers.ShowWaitCursor();
			if (graphWasActive = this.mainForm.Graph.IsAutoRefresh())
			{
				this.mainForm.Graph.SetAutoRefresh(false);
			}
			TGIS_LayerVector cellLayer;
			if (this.TryGetCellLayer(out cellLayer))
			{
				List<long> shapeIds = AppHelpers.GetAllShapeIds(cellLayer);
				if (shapeIds != null && shapeIds.Count != 0)
				{
					FunctionType headFunction;
					if (!this.TryFindFunction(AppConstants.SaveMenuLabel, AppConstants.ConnectionLabel, true, null, out headFunction))
					{
						return;
					}
					FunctionType flowFunction;
					if (!headFunction.TSFile.TryFindFunction(AppConstants.SaveMenuLabel, AppConstants.EditLabel, out flowFunction))
					{
						return;
					}
					// Location IDs are matched case-insensitively. A duplicate ID makes Add throw,
					// and the outer catch turns that into an error dialog.
					Dictionary<string, int> indexById = new Dictionary<string, int>(StringComparer.CurrentCultureIgnoreCase);
					options.Mode = 0;
					while (options.Mode < headFunction.Locations.Count)
					{
						TimeSeriesType location = headFunction.Locations[options.Mode];
						indexById.Add(location.ID, options.Mode);
						options.Mode++;
					}
					TimeSeriesType source = headFunction.Locations[0];
					// The first location's time axis is the one shared by every series written.
					// Its value and time arrays must be non-empty and equal in length, or the
					// import stops with a message naming that location.
					if (source.Time != null && source.Value != null && source.Value.Length != 0 && source.Time.Length == source.Value.Length)
					{
						int valueCount = source.Value.Length;
						options.Format = this.GetOrCreateFileType(cellLayer);
						options.Format.Fns.Clear();
						// All series created below share this single TimeArray reference instead
						// of each holding its own copy.
						options.Format.TimeArray = new DateTime[valueCount];
						Array.Copy(source.Time, options.Format.TimeArray, valueCount);
						options.Format.MapLayer = cellLayer;
						FunctionType volumeFunction = null;
						if (indexById.Count > 0)
						{
							this.LoadPendingShapes(null);
							FunctionType depthFunction = options.Format.GetOrAddFunction("General", headFunction.Type, headFunction.DataUnits);
							depthFunction.Locations.Clear();
							volumeFunction = options.Format.GetOrAddFunction("General", flowFunction.Type, flowFunction.DataUnits);
							volumeFunction.Locations.Clear();
							this.mainForm.SetProgressBar(string.Format(Localizer2.GetLocalizedString("1948"), headFunction.Type), shapeIds.Count);
							// Progress is pushed roughly once per hundredth of the work. For 250
							// shapes, updateStep is 2 and the bar moves on every third matched
							// cell. For fewer than 100 shapes, updateStep is 0 and the bar moves
							// on every match.
							int updateStep = shapeIds.Count / 100;
							int sinceUpdate = 0;
							options.Mode = 0;
							while (options.Mode < shapeIds.Count)
							{
								TGIS_Shape shape = cellLayer.GetShape(shapeIds[options.Mode]);
								shape = shape.MakeEditable();
								string shapeName = ShapeExtensions.GetName(shape);
								string junctionName = AppHelpers.GetShapeFieldString(shape, "JunName");
								if (!indexById.ContainsKey(junctionName))
								{
									log.AppendLine(string.Format(Localizer2.GetLocalizedString("1949"), new object[]
									{
										headFunction.Category,
										headFunction.Type,
										junctionName,
										shapeName,
										shape.Uid
									}));
								}
								else
								{
									int index;
									indexById.TryGetValue(junctionName, out index);
									// Removing the matched junction means each junction's series
									// feeds at most one cell. A second cell naming the same
									// junction is logged as unmatched.
									indexById.Remove(junctionName);
									source = headFunction.Locations[index];
									TimeSeriesType depthSeries = new TimeSeriesType();
									depthSeries.ID = shapeName;
									depthSeries.Fn = depthFunction;
									depthFunction.Locations.Add(depthSeries);
									depthSeries.Time = options.Format.TimeArray;
									// Without a cached record, the depth series shares the head
									// series' value array. With one, a new array is built so the
									// source stays untouched.
									depthSeries.Value = source.Value;
									depthSeries.IsLoaded = true;
									if (this.itemCache.ContainsKey(junctionName))
									{
										MeshBuilder.JunctionRecord record;
										this.itemCache.TryGetValue(junctionName, out record);
										double elevation = AppHelpers.ToDoubleOrZero(shape.GetField("Elevation"));
										// Adds record.Width minus the cell elevation to each value
										// and clamps negatives to 0. With Width 101.5 and
										// Elevation 100, the offset is 1.5, so 2.0 becomes 3.5 and
										// -3.0 becomes -1.5 and then 0.
										float offset = (float)(record.Width - elevation);
										depthSeries.Value = new float[source.Value.Length];
										for (index = 0; index < depthSeries.Value.Length; index++)
										{
											depthSeries.Value[index] = source.Value[index] + offset;
											if (depthSeries.Value[index] < 0f)
											{
												depthSeries.Value[index] = 0f;
											}
										}
									}
									float area = AppHelpers.ToFloatOrZero(shape.GetField("Area"));
									TimeSeriesType volumeSeries = new TimeSeriesType();
									volumeSeries.ID = shapeName;
									volumeSeries.Fn = volumeFunction;
									volumeFunction.Locations.Add(volumeSeries);
									volumeSeries.Time = options.Format.TimeArray;
									volumeSeries.Value = new float[depthSeries.Value.Length];
									// Volume is depth times cell area. A missing or non-positive
									// area leaves every volume value at the array's default of 0.
									if (area > 0f)
									{
										for (index = 0; index < depthSeries.Value.Length; index++)
										{
											volumeSeries.Value[index] = depthSeries.Value[index] * area;
										}
									}
									volumeSeries.IsLoaded = true;
									sinceUpdate++;
									if (sinceUpdate > updateStep)
									{
										sinceUpdate = 0;
										this.mainForm.SetRange(options.Mode, 1);
									}
								}
								options.Mode++;
							}
							depthFunction.Loaded = true;
							volumeFunction.Loaded = true;
							this.mainForm.CloseBar();
						}
						if (this.Cells.Count > 0)
						{
							string seriesType = Localizer2.GetLocalizedName("906");
							if (this.mainForm.GetProject().UnitSystem == FieldCatalog.TUnitSystem.SI)
							{
								options.FunctionKind = options.Format.GetOrAddFunction("General", seriesType, Localizer2.GetLocalizedString("1950"));
							}
							else
							{
								options.FunctionKind = options.Format.GetOrAddFunction("General", seriesType, Localizer2.GetLocalizedString("1951"));
							}
							options.FunctionKind.Locations.Clear();
							if (includeDirection)
							{
								options.FallbackFunction = options.Format.GetOrAddFunction("General", Localizer2.GetLocalizedName("3878"), "rad");
								options.FallbackFunction.Locations.Clear();
							}
							this.mainForm.SetProgressBar(string.Format(Localizer2.GetLocalizedString("1948"), seriesType), this.Cells.Count);
							int updateStep = this.Cells.Count / 100;
							int sinceUpdate = 0;
							options.Mode = 0;
							while (options.Mode < this.Cells.Count)
							{
								// Only cells whose XCoordinates length equals the shared time
								// count are written. The others are logged with their name and
								// key.
								if (this.Cells[options.Mode].XCoordinates != null && this.Cells[options.Mode].XCoordinates.Length == valueCount)
								{
									this.AddFirstSeries(ref options);
									if (includeDirection)
									{
										this.AddSecondSeries(ref options);
									}
									sinceUpdate++;
									if (sinceUpdate > updateStep)
									{
										sinceUpdate = 0;
										this.mainForm.SetRange(options.Mode, 1);
									}
								}
								else
								{
									log.AppendLine(string.Format(Localizer2.GetLocalizedString("1949"), new object[]
									{
										cellLayer.Name,
										options.FunctionKind.Type,
										string.Empty,
										this.Cells[options.Mode].Name,
										this.Cells[options.Mode].Key
									}));
								}
								options.Mode++;
							}
							options.FunctionKind.Loaded = true;
							if (includeDirection)
							{
								options.FallbackFunction.Loaded = true;
							}
							this.mainForm.CloseBar();
						}
						// Pollutant series come after the volume function is built, because
						// pollutant mass is derived from the volume series.
						if (this.mainForm.GetProject().Lists[26].Count > 0)
						{
							this.ImportPollutantSeries(options.Format, cellLayer, shapeIds, volumeFunction, log);
						}
						// The file is saved and shown only if at least one function was added. The
						// graph then loads it into the active panel.
						if (options.Format.Fns.Count > 0)
						{
							options.Format.Format = FileFormat.FileTimeseries;
							BinaryFileStore.SaveFile(options.Format);
							options.Format.HasChanged = false;
							this.mainForm.Graph.LoadFile(this.mainForm.Graph.activePanel, options.Format, true);
							this.mainForm.Graph.RefreshGraph(true);
						}
					}
					else
					{
						FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("1947"), source.ID), MessageBoxIcon.Hand);
					}
				}
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		finally
		{
			AppHelpers.ResetCursor();
			if (graphWasActive)
			{
				this.mainForm.Graph.SetAutoRefresh(true);
			}
			string logText = log.ToString();
			if (!string.IsNullOrEmpty(logText))
			{
				this.mainForm.WriteLogMessage(logText, AppConstants.ApplicationTitle);
			}
		}
	}

	/// <summary>
	/// Applies the same junction offset and zero clamp as the depth import to a single value. The
	/// value is returned unchanged when the cache is null or has no entry for the junction.
	/// </summary>
	internal float AdjustForJunctionElevation(string junctionName, double elevation, float value)
	{
		if (this.itemCache != null && this.itemCache.ContainsKey(junctionName))
		{
			MeshBuilder.JunctionRecord record;
			this.itemCache.TryGetValue(junctionName, out record);
			float offset = (float)(record.Width - elevation);
			value += offset;
			if (value < 0f)
			{
				value = 0f;
			}
		}
		return value;
	}

	/// <summary>
	/// For each pollutant, writes a concentration series per matched cell and, when volume is
	/// available, a mass series. It also collects statistics into a shapes-by-fields matrix that is
	/// written back to the cell attributes at the end. Cells without a matched series keep 0 in
	/// every column.
	/// </summary>
	private void ImportPollutantSeries(FileType fileType, TGIS_LayerVector cellLayer, List<long> shapeIds, FunctionType volumeFunction, StringBuilder log)
	{
		if (shapeIds.Count == 0)
		{
			return;
		}
		this.BuildFieldDefinitions(true);
		if (this.resultFields == null || this.resultFields.Length == 0)
		{
			return;
		}
		// Each pollutant uses four consecutive columns: two concentration statistics, then two
		// mass statistics. The column index is pollutantIndex * 4 plus 0 to 3.
		double[,] results = new double[shapeIds.Count, this.resultFields.Length];
		string[] fieldNames = new string[this.resultFields.Length];
		for (int i = 0; i < this.resultFields.Length; i++)
		{
			fieldNames[i] = this.resultFields[i].Name;
		}
		FunctionType massFunction = null;
		float factor = 1f;
		FunctionDisplayInfo statistics = new FunctionDisplayInfo();
		// Single-slot probe functions hold one series at a time, so ComputeSeries computes
		// statistics for just that cell.
		FunctionType concentrationProbe = new FunctionType();
		concentrationProbe.Locations.Add(null);
		FunctionType massProbe = new FunctionType();
		massProbe.Locations.Add(null);
		int pollutantIndex = -1;
		Dictionary<string, int> indexById = new Dictionary<string, int>(StringComparer.CurrentCultureIgnoreCase);
		foreach (TObject pollutant in this.mainForm.GetProject().Lists[26].Values)
		{
			// The index advances for every pollutant in the list, including those with no results,
			// so the columns stay aligned with the list order.
			pollutantIndex++;
			FunctionType concentrationFunction;
			if (this.TryFindFunction(AppConstants.SaveMenuLabel, pollutant.ID, true, log, out concentrationFunction))
			{
				concentrationProbe.Type = concentrationFunction.Type;
				concentrationProbe.Category = concentrationFunction.Category;
				concentrationProbe.DataUnits = concentrationFunction.DataUnits;
				indexById.Clear();
				for (int j = 0; j < concentrationFunction.Locations.Count; j++)
				{
					TimeSeriesType location = concentrationFunction.Locations[j];
					indexById.Add(location.ID, j);
				}
				if (indexById.Count > 0)
				{
					TimeSeriesType source = concentrationFunction.Locations[0];
					if (source.Time != null && source.Value != null && source.Value.Length != 0 && source.Time.Length == source.Value.Length)
					{
						if (volumeFunction != null)
						{
							// The mass unit drops the last two characters of the concentration
							// unit; for example "mg/L" becomes "mg". A unit string shorter than
							// two characters makes Substring throw.
							string massUnits = concentrationFunction.DataUnits.Substring(0, concentrationFunction.DataUnits.Length - 2);
							massFunction = fileType.GetOrAddFunction("General", concentrationFunction.Type, massUnits);
							massFunction.Locations.Clear();
							massProbe.Type = massFunction.Type;
							massProbe.Category = massFunction.Category;
							massProbe.DataUnits = massFunction.DataUnits;
							// The factor depends on which volume unit label matches. An
							// unrecognized unit logs a message and nulls volumeFunction for this
							// call, so later pollutants also get no mass series.
							if (volumeFunction.UnitsAre(FieldCatalog.GetVolumeUnitLabel(true)))
							{
								factor = 1000f;
							}
							else if (volumeFunction.UnitsAre(FieldCatalog.GetVolumeUnitLabel(false)))
							{
								factor = 28.3168f;
							}
							else
							{
								log.AppendLine("Invalid Volume data units: " + volumeFunction.DataUnits + "\r\n\tPollutant mass time series not created.");
								massFunction = null;
								volumeFunction = null;
							}
						}
						FunctionType concentrationTarget = fileType.GetOrAddFunction("General", concentrationFunction.Type, concentrationFunction.DataUnits);
						concentrationTarget.Locations.Clear();
						this.mainForm.SetProgressBar(string.Format(Localizer2.GetLocalizedString("1948"), concentrationFunction.Type), shapeIds.Count);
						int updateStep = shapeIds.Count / 100;
						int sinceUpdate = 0;
						for (int j = 0; j < shapeIds.Count; j++)
						{
							TGIS_Shape shape = cellLayer.GetShape(shapeIds[j]);
							shape = shape.MakeEditable();
							string shapeName = ShapeExtensions.GetName(shape);
							string junctionName = AppHelpers.GetShapeFieldString(shape, "JunName");
							if (!indexById.ContainsKey(junctionName))
							{
								log.AppendLine(string.Format(Localizer2.GetLocalizedString("1949"), new object[]
								{
									concentrationFunction.Category,
									concentrationFunction.Type,
									junctionName,
									shapeName,
									shape.Uid
								}));
							}
							else
							{
								int index;
								indexById.TryGetValue(junctionName, out index);
								indexById.Remove(junctionName);
								source = concentrationFunction.Locations[index];
								TimeSeriesType series = new TimeSeriesType();
								series.ID = shapeName;
								series.Fn = concentrationTarget;
								concentrationTarget.Locations.Add(series);
								series.Time = fileType.TimeArray;
								series.Value = source.Value;
								series.IsLoaded = true;
								concentrationProbe.Locations[0] = series;
								if (ObjFunction.ComputeSeries(statistics, concentrationProbe, true))
								{
									results[j, pollutantIndex * 4] = statistics.values[0, 0];
									results[j, pollutantIndex * 4 + 1] = statistics.values[2, 0];
								}
								// Mass is concentration times volume times the factor. The volume
								// series is found by the cell's shape name, which ImportTimeSeries
								// used as the volume series ID.
								if (volumeFunction != null && massFunction != null)
								{
									TimeSeriesType volumeSeries;
									if (volumeFunction.TryGetLocation(shapeName, out volumeSeries))
									{
										series = new TimeSeriesType();
										series.ID = shapeName;
										series.Fn = massFunction;
										massFunction.Locations.Add(series);
										series.Time = fileType.TimeArray;
										series.Value = new float[source.Value.Length];
										for (index = 0; index < series.Value.Length; index++)
										{
											series.Value[index] = source.Value[index] * volumeSeries.Value[index] * factor;
										}
										series.IsLoaded = true;
										massProbe.Locations[0] = series;
										if (ObjFunction.ComputeSeries(statistics, massProbe, true))
										{
											results[j, pollutantIndex * 4 + 2] = statistics.values[0, 0];
											results[j, pollutantIndex * 4 + 3] = statistics.values[2, 0];
										}
									}
									else
									{
										log.AppendLine(string.Format(Localizer2.GetLocalizedString("1949"), new object[]
										{
											volumeFunction.Category,
											volumeFunction.Type,
											shapeName,
											shapeName,
											shape.Uid
										}));
									}
								}
								sinceUpdate++;
								if (sinceUpdate > updateStep)
								{
									sinceUpdate = 0;
									this.mainForm.SetRange(j, 1);
								}
							}
						}
						concentrationTarget.Loaded = true;
						if (massFunction != null)
						{
							massFunction.Loaded = true;
						}
						this.mainForm.CloseBar();
					}
					else
					{
						log.AppendLine(string.Format(Localizer2.GetLocalizedString("1947"), source.ID));
					}
				}
			}
		}
		// The last field goes through SetShapeAttribute when the layer has matching field
		// settings. Every other field, and the last one when there are no settings, is set
		// directly.
		List<LyrProp.TField> fieldsToApply = LayerFieldConfig.GetFieldsByNames(cellLayer, fieldNames);
		for (int j = 0; j < shapeIds.Count; j++)
		{
			TGIS_Shape shape = cellLayer.GetShape(shapeIds[j]);
			shape = shape.MakeEditable();
			for (int i = 0; i < fieldNames.Length; i++)
			{
				if (i == fieldNames.Length - 1 && fieldsToApply.Count > 0)
				{
					this.mainForm.SetShapeAttribute(shape, fieldNames[i], results[j, i], false, fieldsToApply, false);
				}
				else
				{
					shape.SetField(fieldNames[i], results[j, i]);
				}
			}
		}
	}

	/// <summary>
	/// Finds the scenario time-series file for the layer's path in the current context. If it is
	/// not there, creates it and registers it, so repeated calls return the same instance.
	/// </summary>
	internal FileType GetOrCreateFileType(TGIS_LayerVector layer)
	{
		string path = this.mainForm.projectFile.GetScenarioTsbPath(layer.Path);
		FileType fileType = this.mainForm.GetContext().FindFile(path);
		if (fileType == null)
		{
			fileType = FileType.Create(path);
			this.mainForm.GetContext().Files.Add(fileType);
		}
		return fileType;
	}

	/// <summary>
	/// Only looks up the file at the layer's settings path and never creates one. It returns null
	/// when there is no cell layer or no file is registered under that path.
	/// </summary>
	internal FileType GetSelectedFileType()
	{
		FileType result = null;
		TGIS_LayerVector cellLayer;
		if (this.TryGetCellLayer(out cellLayer))
		{
			string path = this.GetSettingsFilePath(cellLayer);
			result = this.mainForm.GetContext().FindFile(path);
		}
		return result;
	}

	internal void OpenLineTimeseriesForm()
	{
		FormLineTimeseries form = new FormLineTimeseries();
		form.ShowDialog();
	}

	/// <summary>
	/// Returns true only when the tool is enabled and the named layer exists with the flow fields
	/// checked for arc shapes. An exception, such as a failed cast, is returned as text in error
	/// rather than raised. The other false paths leave error null.
	/// </summary>
	internal bool TryGetFlowLayer(string layerName, out TGIS_LayerVector layer, out string error)
	{
		error = null;
		layer = null;
		if (!this.IsEnabled)
		{
			return false;
		}
		try
		{
			TGIS_LayerVector found = null;
			found = (TGIS_LayerVector)this.mainForm.viewerWnd.Get(layerName);
			if (!MeshBuilder.EnsureLayerFields(found, TGIS_ShapeType.Arc, MeshBuilder.FlowFields(), Localizer2.GetLocalizedString("1728")))
			{
				return false;
			}
			layer = found;
			return layer != null;
		}
		catch (Exception ex)
		{
			error = AppHelpers.GetExceptionDetails(ex);
		}
		return false;
	}

	/// <summary>
	/// Same pattern as TryGetFlowLayer, but for the node layer with point shapes and the head field
	/// set.
	/// </summary>
	internal bool TryGetNodeLayer(out TGIS_LayerVector layer, out string error)
	{
		error = null;
		layer = null;
		if (!this.IsEnabled)
		{
			return false;
		}
		try
		{
			TGIS_LayerVector found = null;
			found = (TGIS_LayerVector)this.mainForm.viewerWnd.Get(this.NodeLayerName);
			if (!MeshBuilder.EnsureLayerFields(found, TGIS_ShapeType.Point, MeshBuilder.HeadFields(), Localizer2.GetLocalizedString("5351")))
			{
				return false;
			}
			layer = found;
			return layer != null;
		}
		catch (Exception ex)
		{
			error = AppHelpers.GetExceptionDetails(ex);
		}
		return false;
	}

	/// <summary>
	/// Returns true whenever the layer exists, supports the shape type and fields are given, even
	/// if nothing had to be added. The layer is saved only when at least one field was actually
	/// created.
	/// </summary>
	internal static bool AddMissingFields(TGIS_LayerVector layer, TGIS_ShapeType shapeType, FieldCatalog.FieldDefinition[] fields)
	{
		if (layer != null && VectorLayerExtensions.SupportsShapeType(layer, shapeType) && fields != null)
		{
			bool added = false;
			for (int i = 0; i < fields.Length; i++)
			{
				string fieldName = fields[i].Name;
				if (layer.FindFieldInternal(fieldName) < 0)
				{
					layer.AddField(fieldName, fields[i].FieldType, fields[i].Width, fields[i].Decimals);
					added = true;
				}
			}
			if (added)
			{
				ProjectFile.SaveLayerSafely(layer);
			}
			return true;
		}
		return false;
	}
}

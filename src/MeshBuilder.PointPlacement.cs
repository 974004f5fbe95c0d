/*
 * Builds and maintains the point and link layers used when coupling 1D nodes to a 2D mesh.
 * SyncJunctions first calls LoadPendingShapes to fill itemCache with every named node tagged
 * Connect2D, then finds the 2D cell under each node. For each node it either draws a short conduit
 * to the junction named in that cell's JunName field, or hands the cell's junction over to the
 * node through ReconnectNodes. The remaining methods style layers, fill the property grid for a
 * shape, delete shapes inside a ring, and lay sample points at a fixed spacing along lines clipped
 * to a polygon.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using PCSWMM;
using PCSWMM.LyrProp;
using TatukGIS.NDK;
using TatukGIS.NDK.WinForms;

internal partial class MeshBuilder
{
	/// <summary>
	/// Does nothing for a null layer; otherwise styles the markers, adds every field from
	/// ReadOnlyFields in order, and saves the layer once at the end.
	/// </summary>
	internal static void InitializeLayer(TGIS_LayerVector layer, Color color)
	{
		if (layer != null)
		{
			ApplyMarkerStyle(layer, color);
			FieldCatalog.FieldDefinition[] fields = ReadOnlyFields();
			int index = 0;
			while (true)
			{
				if (index < fields.Length)
				{
					FieldCatalog.FieldDefinition field = fields[index];
					layer.AddField(field.FieldName, field.FieldType, field.Width, field.Decimals);
					index++;
					continue;
				}
				// Saving comes after the loop, so the saved schema already holds all the added
				// fields.
				ProjectFile.SaveLayerSafely(layer);
				break;
			}
		}
	}

	/// <summary>
	/// The marker colour is converted from the WinForms Color to the TatukGIS colour type; a layer
	/// without Params is left unstyled.
	/// </summary>
	internal static void ApplyMarkerStyle(TGIS_LayerVector layer, Color color)
	{
		if (layer?.Params != null)
		{
			layer.Params.Marker.Size = 80;
			layer.Params.Marker.Color = ConversionExtensions.ToTatukColor(color);
			layer.Params.Marker.Style = TGIS_MarkerStyle.Circle;
		}
	}

	/// <summary>
	/// The line style is applied only when PromptNewLayer returns true. The name is returned
	/// whenever the out parameter holds a layer, even if the prompt returned false.
	/// </summary>
	internal string GetBoundaryLayerName()
	{
		if (PromptNewLayer((TGIS_ShapeType)ShapeTypeCode, "DS boundary condition", Localizer2.GetLocalizedString("1910"), out TGIS_LayerVector boundaryLayer, true))
		{
			ApplyLineStyle(boundaryLayer);
		}
		// Returns null when no layer came back.
		return boundaryLayer?.Name;
	}

	/// <summary>
	/// Sets a solid dark red line with no outline; a null layer or one without Params is skipped.
	/// </summary>
	internal static void ApplyLineStyle(TGIS_LayerVector layer)
	{
		if (layer?.Params != null)
		{
			layer.Params.Line.Color = TGIS_Color.FromRGB(128, 0, 0);
			layer.Params.Line.Width = 30;
			layer.Params.Line.OutlineWidth = 0;
			layer.Params.Line.Style = TGIS_PenStyle.Solid;
		}
	}

	/// <summary>
	/// With createConduits true, each tagged node gets a two-point conduit to the cell's junction.
	/// With it false, the cell's junction is replaced by the tagged node and the cell's JunName is
	/// repointed to it. Both modes rely on itemCache as filled by LoadPendingShapes just before.
	/// </summary>
	internal void SyncJunctions(bool createConduits)
	{
		StringBuilder log = new StringBuilder();
		ViewStateSnapshot snapshot = new ViewStateSnapshot();
		List<TGIS_Layer> layers = new List<TGIS_Layer>();
		try
		{
			bool hasConduits = mainForm.HasValidConduits();
			LoadPendingShapes(layers);
			// An empty cache means no node carries the Connect2D tag, so the user is told and
			// nothing is edited.
			if (itemCache.Count == 0)
			{
				FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("8506"), Connect2DTagFilter), MessageBoxIcon.Hand);
				return;
			}
			if (!TryGetCellLayer(out TGIS_LayerVector cellLayer))
			{
				return;
			}
			layers.Add(cellLayer);
			// The conduit layer is looked up in both modes because ActivateLayerList takes it
			// along with the collected node and cell layers.
			TGIS_LayerVector conduitLayer = (TGIS_LayerVector)mainForm.GIS.Get(AppConstants.ObjectTypeNames[7]);
			// Edit history is reset here and again in the finally block, so the bulk edits never
			// enter undo history.
			mainForm.EditHistory.Reset();
			if (!snapshot.ActivateLayerList(conduitLayer, layers))
			{
				return;
			}
			// Only the keys are checked. They hold the UID of each cell already claimed by a node,
			// so in reconnect mode a second node in the same cell is logged and skipped rather
			// than taking the same junction twice.
			Dictionary<long, int> visited = new Dictionary<long, int>();
			int processed = itemCache.Count;
			if (createConduits)
			{
				mainForm.SetProgressBar(Localizer2.GetLocalizedString("1912"), processed);
			}
			else
			{
				mainForm.SetProgressBar(Localizer2.GetLocalizedString("1913"), processed);
			}
			// The count first served as the progress bar maximum; from here it counts only records
			// that were fully handled.
			processed = 0;
			int index = 0;
			foreach (KeyValuePair<string, JunctionRecord> item in itemCache)
			{
				JunctionRecord record = item.Value;
				index++;
				// A zero tolerance means the node's first point must fall inside a cell; nodes
				// outside the mesh are skipped silently.
				TGIS_Shape shape = cellLayer.Locate(record.Location, 0.0, false);
				if (shape == null)
				{
					continue;
				}
				TGIS_Shape editableCell = shape.MakeEditable();
				if (!createConduits)
				{
					if (visited.ContainsKey(shape.Uid))
					{
						string cellName = ShapeExtensions.GetName(editableCell);
						log.AppendLine(string.Format(Localizer2.GetLocalizedString("8408"), cellName));
						continue;
					}
					visited.Add(shape.Uid, 8);
				}
				// The cell stores the name of its junction, which is then looked up among the
				// shapes of object type 1.
				string junctionName = AppHelpers.GetShapeFieldString(editableCell, "JunName");
				shape = mainForm.LayerSync.FindShapeInLayer(1, junctionName);
				if (shape == null)
				{
					log.AppendLine(string.Format(Localizer2.GetLocalizedString("1914"), junctionName));
					continue;
				}
				shape = shape.MakeEditable();
				if (createConduits)
				{
					// Label must be set before CreateConduitShape, which writes it as the outlet
					// node.
					record.Label = junctionName;
					record.LinkedPoint = shape.GetPoint(0, 0);
					TGIS_Shape conduit = CreateConduitShape(conduitLayer, record);
					mainForm.LayerSync.ProcessNewShape(conduit, true, log, null);
					// The offset starts as the larger of the node's RimElev (held in Depth) and
					// the junction's InvertElev. When valid conduits exist, the node's InvertElev
					// (held in Width) is subtracted. Example: rim 12, junction invert 10, node
					// invert 8 gives 12, minus 8 equals 4.
					double offset = AppHelpers.ToDoubleOrZero(shape.GetField("InvertElev"));
					offset = Math.Max(record.Depth, offset);
					if (hasConduits)
					{
						offset -= record.Width;
					}
					ApplyChannelFields(conduit, offset, record.Name);
					// Only records loaded from object types 1 and 3 carry the SurchDepth field
					// list, so only those get DefaultDepth written.
					if (record.Index == 1 || record.Index == 3)
					{
						shape = mainForm.LayerSync.FindShapeInLayer(record.Index, record.Name);
						mainForm.SetShapeAttribute(shape, "SurchDepth", DefaultDepth, true, record.Fields, false);
					}
				}
				else
				{
					// The cell's junction is passed as the old node and the tagged node's name as
					// the new one. The cell is then pointed at the new name.
					ReconnectNodes(junctionName, item.Key, hasConduits, log);
					editableCell.SetField("JunName", item.Key);
				}
				processed++;
				mainForm.Step(index);
			}
			mainForm.CloseBar();
			// The refresh, extent recalculation and modified flag are skipped when nothing was
			// processed.
			if (processed > 0)
			{
				if (createConduits)
				{
					conduitLayer.RecalcExtent();
				}
				mainForm.RefreshViewer();
				mainForm.RefreshStatusSafe(true);
				mainForm.GetProject().SetModified(true);
			}
			if (createConduits)
			{
				FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("1915"), processed), MessageBoxIcon.Asterisk);
			}
		}
		catch (Exception ex)
		{
			// Exceptions are logged rather than rethrown, so the finally block and the log output
			// below still run.
			log.AppendLine(AppHelpers.GetExceptionDetails(ex));
		}
		finally
		{
			mainForm.layerCtrl.LayerTree.RefreshGallery();
			mainForm.EditHistory.Reset();
			if (!createConduits)
			{
				mainForm.RefreshAttributesAsync();
			}
			// The view saved by ActivateLayerList is restored even after an exception.
			snapshot.RestoreView();
		}
		// This is reached only when the try block did not return early, so failures from the loop
		// or an exception reach the user here.
		if (log.Length > 0)
		{
			mainForm.WriteLogMessage(log.ToString(), AppConstants.ApplicationTitle);
		}
	}

	/// <summary>
	/// Writes the conduit's fixed section settings. InOffset is rounded to three decimals, and
	/// Width comes from GetTotalInflow for the inlet node.
	/// </summary>
	private void ApplyChannelFields(TGIS_Shape shape, double offset, string nodeName)
	{
		shape.SetField("InOffset", Math.Round(offset, 3));
		shape.SetField("Width", GetTotalInflow(nodeName));
		shape.SetField("Type", "BOTTOM");
		shape.SetField("XSection", "RECT_CLOSED");
		shape.SetField("Height", 30.0);
		shape.SetField("TAG", "2D");
	}

	/// <summary>
	/// The first CreateShape call leaves out the dimension; if it yields null, it is retried with
	/// the layer's default dimension.
	/// </summary>
	private TGIS_Shape CreateConduitShape(TGIS_LayerVector layer, JunctionRecord record)
	{
		TGIS_Shape shape = layer.CreateShape((TGIS_ShapeType)ShapeTypeCode);
		if (shape == null)
		{
			shape = layer.CreateShape((TGIS_ShapeType)ShapeTypeCode, layer.DefaultDimension);
		}
		shape = shape.MakeEditable();
		// The extent is locked while the geometry is rebuilt as one part from the node location to
		// the linked junction point.
		shape.Lock(TGIS_Lock.Extent);
		shape.Reset();
		shape.AddPart();
		shape.AddPoint(record.Location);
		shape.AddPoint(record.LinkedPoint);
		shape.Unlock();
		// The inlet is the tagged node and the outlet is the junction stored in Label.
		shape.SetField("InletNode", record.Name);
		shape.SetField("OutletNode", record.Label);
		return shape;
	}

	/// <summary>
	/// Rebuilds itemCache from object types 1 to 4, in that order. Each layer is also appended to
	/// the caller's list when one is passed.
	/// </summary>
	internal void LoadPendingShapes(List<TGIS_Layer> layers)
	{
		if (itemCache == null)
		{
			// Names are compared case-insensitively, so nodes that differ only in case count as
			// one entry.
			itemCache = new Dictionary<string, JunctionRecord>(StringComparer.InvariantCultureIgnoreCase);
		}
		else
		{
			itemCache.Clear();
		}
		for (int i = 1; i <= 4; i++)
		{
			TGIS_LayerVector layer = (TGIS_LayerVector)mainForm.GIS.Get(AppConstants.ObjectTypeNames[i]);
			layers?.Add(layer);
			// SurchDepth field settings are fetched only for object types 1 and 3; other records
			// keep a null field list.
			List<TField> fields = ((i == 1 || i == 3) ? LayerFieldConfig.GetFieldsByAttribute(layer, "SurchDepth") : null);
			for (TGIS_Shape shape = layer.FindFirst(TGIS_Utils.GisWholeWorld(), "Tag='Connect2D'"); shape != null; shape = layer.FindNext())
			{
				shape = shape.MakeEditable();
				shape.Lock(TGIS_Lock.Projection);
				TGIS_Point point = shape.GetPoint(0, 0);
				shape.Unlock();
				string name = ShapeExtensions.GetName(shape);
				// The first shape seen with a given name wins, including across layers. Shapes
				// with an empty name are ignored.
				if (!itemCache.ContainsKey(name) && !string.IsNullOrEmpty(name))
				{
					JunctionRecord record = new JunctionRecord(name, point);
					// Width holds the node's InvertElev and Depth its RimElev; SyncJunctions reads
					// them under these names.
					record.Width = AppHelpers.ToDoubleOrZero(shape.GetField("InvertElev"));
					record.Depth = AppHelpers.ToDoubleOrZero(shape.GetField("RimElev"));
					record.Index = i;
					record.Fields = fields;
					itemCache.Add(name, record);
				}
			}
		}
	}

	/// <summary>
	/// Moves every link of oldNode onto newNode, moves the matching vertex of each link, then
	/// deletes oldNode's shape and node entry. Any missing shape or node is logged and stops the
	/// whole operation before any change.
	/// </summary>
	private void ReconnectNodes(string oldNode, string newNode, bool adjustOffsets, StringBuilder log)
	{
		// The check is an exact, case-sensitive string comparison.
		if (newNode == oldNode)
		{
			return;
		}
		TGIS_Shape oldShape = mainForm.LayerSync.FindShapeInLayer(1, oldNode);
		PCSWMM.TNode oldJunction = mainForm.GetProject().FindNodeOfType(4, oldNode);
		if (oldShape == null || oldJunction == null)
		{
			log.AppendLine(string.Format(Localizer2.GetLocalizedString("1914"), oldNode));
			return;
		}
		oldShape = oldShape.MakeEditable();
		TGIS_Point oldPoint = oldShape.GetPoint(0, 0);
		double oldInvert = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(oldShape, "InvertElev"));
		TGIS_Shape newShape = mainForm.LayerSync.FindShapeInAnyLayer(newNode);
		PCSWMM.TNode newJunction = mainForm.GetProject().FindNodeById(newNode);
		if (newShape == null || newJunction == null)
		{
			log.AppendLine(string.Format(Localizer2.GetLocalizedString("1881"), newNode));
			return;
		}
		newShape = newShape.MakeEditable();
		TGIS_Point newPoint = newShape.GetPoint(0, 0);
		double newInvert = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(newShape, "InvertElev"));
		// If the new node lies higher, its invert is lowered to the old invert. When adjustOffsets
		// is set, each existing link end on the new node is raised by the difference so its
		// absolute height stays put. Example: old 10, new 12 turns InOffset 0 into 2.
		if (newInvert > oldInvert)
		{
			if (adjustOffsets)
			{
				for (int i = 0; i < newJunction.Links.Count; i++)
				{
					PCSWMM.TLink link = newJunction.Links[i];
					// Links of object type 9 keep their offsets. Outlet offsets are changed only
					// for object type 8.
					if (link.ObjType == 9)
					{
						continue;
					}
					TGIS_Shape linkShape = mainForm.LayerSync.FindShapeInLayerByMode(link.ID);
					if (linkShape == null)
					{
						log.AppendLine(string.Format(Localizer2.GetLocalizedString("2861"), link.ID));
					}
					else if (AppHelpers.EqualsIgnoreCaseTrimmed(link.Node1, newNode))
					{
						double inOffset = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(linkShape, "InOffset"));
						inOffset = Math.Round(inOffset + newInvert - oldInvert, 3);
						mainForm.SetShapeAttribute(linkShape, "InOffset", inOffset, true, LayerFieldConfig.GetFieldsByAttribute(linkShape.Layer, "InOffset"), false);
					}
					else if (AppHelpers.EqualsIgnoreCaseTrimmed(link.Node2, newNode) && link.ObjType == 8)
					{
						double outOffset = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(linkShape, "OutOffset"));
						outOffset = Math.Round(outOffset + newInvert - oldInvert, 3);
						mainForm.SetShapeAttribute(linkShape, "OutOffset", outOffset, true, LayerFieldConfig.GetFieldsByAttribute(linkShape.Layer, "OutOffset"), false);
					}
				}
			}
			// From here newInvert equals the old invert whenever the new node was higher, so the
			// shifts in the next loop come to zero in that case.
			newInvert = Math.Round(oldInvert, 3);
			newShape.SetField("InvertElev", newInvert);
		}
		// Each link of the old junction is rewired to the new node. With adjustOffsets, the
		// offsets are moved by oldInvert minus newInvert. Example: old 10, new 8 turns InOffset 1
		// into 3, keeping that end at 11.
		int linkIndex = 0;
		List<TGIS_Point> points = new List<TGIS_Point>();
		while (linkIndex < oldJunction.Links.Count)
		{
			PCSWMM.TLink link = oldJunction.Links[linkIndex];
			TGIS_Shape linkShape = mainForm.LayerSync.FindShapeInLayerByMode(link.ID);
			if (linkShape == null)
			{
				log.AppendLine(string.Format(Localizer2.GetLocalizedString("2861"), link.ID));
			}
			else
			{
				// The Node1 test comes first, so a link whose two ends both name oldNode has only
				// its inlet rewired.
				if (AppHelpers.EqualsIgnoreCaseTrimmed(link.Node1, oldNode))
				{
					if (adjustOffsets && link.ObjType != 9)
					{
						double inOffset = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(linkShape, "InOffset"));
						inOffset = Math.Round(inOffset + oldInvert - newInvert, 3);
						mainForm.SetShapeAttribute(linkShape, "InOffset", inOffset, true, LayerFieldConfig.GetFieldsByAttribute(linkShape.Layer, "InOffset"), false);
					}
					link.Node1 = newNode;
					linkShape.SetField("InletNode", newNode);
				}
				else if (AppHelpers.EqualsIgnoreCaseTrimmed(link.Node2, oldNode))
				{
					if (adjustOffsets && link.ObjType == 8)
					{
						double outOffset = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(linkShape, "OutOffset"));
						outOffset = Math.Round(outOffset + oldInvert - newInvert, 3);
						mainForm.SetShapeAttribute(linkShape, "OutOffset", outOffset, true, LayerFieldConfig.GetFieldsByAttribute(linkShape.Layer, "OutOffset"), false);
					}
					link.Node2 = newNode;
					linkShape.SetField("OutletNode", newNode);
				}
				// A vertex counts as the old node's position if it lies within a tenth of the link
				// length of the old point. Example: a 50 m link matches vertices closer than 5 m.
				double snapDistance = linkShape.Length() / 10.0;
				points.Clear();
				int numPoints = linkShape.GetNumPoints();
				for (int j = 0; j < numPoints; j++)
				{
					points.Add(linkShape.GetPoint(0, j));
				}
				int k;
				// Finds the first vertex inside snapDistance. If none is found, the geometry stays
				// unchanged and only the node names change.
				for (k = 0; k < points.Count && TGIS_Utils.GisPoint2Point(points[k], oldPoint) >= snapDistance; k++)
				{
				}
				if (k < points.Count)
				{
					// The shape is rebuilt as a single part with the found vertex swapped for the
					// new node's point.
					points[k] = newPoint;
					linkShape.Lock(TGIS_Lock.Extent);
					linkShape.Reset();
					linkShape.AddPart();
					for (k = 0; k < points.Count; k++)
					{
						linkShape.AddPoint(points[k]);
					}
					linkShape.Unlock();
				}
			}
			linkIndex++;
		}
		// Deletion happens last because the old point was needed for vertex matching above.
		oldShape.Layer.Delete(oldShape.Uid);
		RemoveNodeEntry(oldNode);
	}

	/// <summary>
	/// Returns the sum of Data[5] over the node's object type 8 links that pass IsValidCurveType,
	/// rounded to two decimals. It returns 10 when the node is missing or the sum is not positive.
	/// </summary>
	private double GetTotalInflow(string nodeName)
	{
		double result = 10.0;
		PCSWMM.TNode node = mainForm.GetProject().FindNodeById(nodeName);
		if (node != null)
		{
			double total = 0.0;
			for (int i = 0; i < node.Links.Count; i++)
			{
				PCSWMM.TLink link = node.Links[i];
				if (link.ObjType == 8 && link.IsValidCurveType())
				{
					total += AppHelpers.ParseDoubleOrZero(link.Data[5]);
				}
			}
			if (total > 0.0)
			{
				result = Math.Round(total, 2);
			}
		}
		return result;
	}

	/// <summary>
	/// Fills customProperty with grid items for the fields of NodeFields, then those of gclass38_9,
	/// then any remaining layer fields, and makes it the current property set.
	/// </summary>
	internal void AddCustomProperties(TGIS_Shape shape, CustomProperty customProperty)
	{
		// The category starts as DeepIndentText and may be replaced by ResolveCategory from the
		// layer's configuration.
		string category = AppConstants.DeepIndentText;
		TGIS_LayerVector layer = shape.Layer;
		Dictionary<string, int> fieldIndex = LayerUtils.GetFieldIndexMap(layer);
		int unitIndex = (int)mainForm.GetProject().UnitSystem;
		LayerFieldConfig config = VectorLayerExtensions.GetOrCreateLayerWrapper(layer);
		config.BuildCategoryIndex();
		config.ResolveCategory(ref category);
		int i;
		for (i = 0; i < NodeFields().Length; i++)
		{
			FieldCatalog.FieldDefinition field = NodeFields()[i];
			string fieldName = field.FieldName;
			// Missing fields are added to the layer. Present ones are taken out of fieldIndex so
			// that only fields not yet shown are passed on at the end.
			if (!fieldIndex.ContainsKey(fieldName))
			{
				layer.AddField(fieldName, field.FieldType, field.Width, field.Decimals);
				mainForm.RefreshStatusSafe(false);
			}
			else
			{
				fieldIndex.Remove(fieldName);
			}
			string value = AppHelpers.GetShapeFieldString(shape, fieldName);
			Type type = field.GetValueType();
			bool readOnly = field.IsReadOnly();
			bool isExpression = false;
			int style;
			// Expression fields are always shown read-only, as double values, with edit style 1,
			// whatever the field definition says.
			if (config.IsExpressionField(fieldName))
			{
				readOnly = true;
				style = 1;
				type = typeof(double);
				isExpression = true;
			}
			else
			{
				style = (int)field.EditStyle;
			}
			// The unit system value picks the unit suffix added to the caption and description.
			// The loop index sets the item's order.
			CustomPropertyItem item = new CustomPropertyItem(field.Caption + field.UnitSuffixes[unitIndex], fieldName, type, category, field.Description + field.UnitSuffixes[unitIndex], value, readOnly, null, null, style, i);
			if (isExpression)
			{
				item.IsExpression = isExpression;
			}
			customProperty.Properties.Add(item);
		}
		Type floatType = typeof(float);
		// Every item in this second group is typed as float, whatever the field's own type.
		if (mainForm.GetMeshBuilder().gclass38_9 != null)
		{
			for (i = 0; i < mainForm.GetMeshBuilder().gclass38_9.Length; i++)
			{
				FieldCatalog.FieldDefinition field = mainForm.GetMeshBuilder().gclass38_9[i];
				string fieldName = field.FieldName;
				if (!fieldIndex.ContainsKey(fieldName))
				{
					ProjectLayerSync.EnsureField(layer, fieldName, field.FieldType, field.Width, field.Decimals);
					mainForm.RefreshStatusSafe(false);
				}
				else
				{
					fieldIndex.Remove(fieldName);
				}
				string value = AppHelpers.GetShapeFieldString(shape, fieldName);
				bool readOnly = field.IsReadOnly();
				int style = (int)field.EditStyle;
				CustomPropertyItem item = new CustomPropertyItem(field.Caption + field.UnitSuffixes[unitIndex], fieldName, floatType, category, field.Description + field.UnitSuffixes[unitIndex], value, readOnly, null, null, style, i);
				customProperty.Properties.Add(item);
			}
		}
		// fieldIndex now holds only layer fields that neither loop handled.
		mainForm.MapPanel.AddExtraProperties(customProperty, shape, fieldIndex);
		LayerFieldConfig.AddPropertiesTo(ProjectLayerSync.GetFieldInfos(layer, fieldIndex), shape, customProperty);
		AppContext.CurrentProperties = customProperty;
	}

	/// <summary>
	/// Despite its name, this deletes the shapes whose first vertex lies inside the ring.
	/// Candidates come from the ring's extent.
	/// </summary>
	private void DeleteShapesOutside(TGIS_LayerVector layer, ShapeRing ring)
	{
		List<long> toDelete = new List<long>();
		List<long> candidates = new List<long>();
		// UIDs are gathered first, and deletion waits until all tests are done, so the layer is
		// not changed while it is being enumerated.
		for (TGIS_Shape shape = layer.FindFirst(ring.Extent()); shape != null; shape = layer.FindNext())
		{
			candidates.Add(shape.Uid);
		}
		mainForm.ShowRadarProgress(Localizer2.GetLocalizedString("1884"), candidates.Count);
		int counter = 0;
		// The progress bar is updated roughly once per hundredth of the work. Example: 250
		// candidates give step 2, an update on every third shape; under 100 give step 0, an update
		// on every shape.
		int step = candidates.Count / 100;
		counter = 0;
		for (int i = 0; i < candidates.Count; i++)
		{
			TGIS_Shape shape = layer.GetShape(candidates[i]);
			if (ring.IsPointInside(shape.GetPoint(0, 0)))
			{
				toDelete.Add(shape.Uid);
			}
			counter++;
			if (counter > step)
			{
				counter = 0;
				mainForm.SetRadarProgressValue(i);
			}
		}
		for (int j = 0; j < toDelete.Count; j++)
		{
			layer.Delete(toDelete[j]);
		}
		mainForm.HideRadarProgress();
	}

	/// <summary>
	/// Works in two passes. The first feeds each line, or each part of a multi-part line, to
	/// CollectPointsAlongLine, which writes into a temporary layer. The second reads each two-point
	/// shape in that layer and places points at the given resolution inside the polygon. When a
	/// raster is given, each point's elevation is sampled from it.
	/// </summary>
	private void PlaceSamplePoints(TGIS_LayerVector pointLayer, TGIS_LayerVector lineLayer, List<long> lineIds, TGIS_ShapePolygon polygon, double resolution, double tolerance, TGIS_LayerPixel dem, string style)
	{
		if (pointLayer == null || lineLayer == null)
		{
			return;
		}
		TGIS_LayerVector tempLayer = null;
		StringBuilder log = new StringBuilder();
		try
		{
			// Any existing layer called tmp is removed first so the name is free. The new layer
			// shares the point layer's coordinate system.
			tempLayer = new TGIS_LayerVector();
			string tempName = "tmp";
			mainForm.RemoveLayerIfPresent(tempName);
			tempLayer.Name = tempName;
			tempLayer.CS = pointLayer.CS;
			tempLayer.AddField("JunName", TGIS_FieldType.String, 32, 0);
			mainForm.AddLayerWithRefresh(tempLayer, false);
			// The layer is fetched again by name after it is added, and later settings go to that
			// returned instance.
			tempLayer = (TGIS_LayerVector)mainForm.GIS.Get(tempName);
			tempLayer.DefaultShapeType = (TGIS_ShapeType)ShapeTypeCode;
			tempLayer.Params.Labels.Field = "GIS_UID";
			List<TGIS_Point> points = new List<TGIS_Point>();
			Dictionary<long, int> visited = new Dictionary<long, int>();
			string progressText = Localizer2.GetLocalizedString("8400");
			mainForm.ShowRadarProgress(progressText, lineIds.Count);
			for (int i = 0; i < lineIds.Count; i++)
			{
				mainForm.SetRadarProgressValue(i + 1);
				TGIS_Shape shape = lineLayer.GetShape(lineIds[i]);
				shape = shape.MakeEditable();
				// The value is twice the diagonal of the combined extent of the polygon and the
				// line.
				double diagonal = GetExtentDiagonal(polygon, shape);
				int numParts = shape.GetNumParts();
				if (numParts > 1)
				{
					for (int j = 0; j < numParts; j++)
					{
						points.Clear();
						int partSize = shape.GetPartSize(j);
						for (int k = 0; k < partSize; k++)
						{
							points.Add(shape.GetPoint(j, k));
						}
						CollectPointsAlongLine(polygon, tempLayer, points, shape, tolerance, diagonal, visited, log);
					}
					continue;
				}
				points.Clear();
				int numPoints = shape.GetNumPoints();
				for (int l = 0; l < numPoints; l++)
				{
					points.Add(shape.GetPoint(0, l));
				}
				CollectPointsAlongLine(polygon, tempLayer, points, shape, tolerance, diagonal, visited, log);
			}
			mainForm.HideRadarProgress();
			// Nothing is placed if the first pass produced no temporary shapes.
			List<long> tempIds = AppHelpers.GetAllShapeIds(tempLayer);
			if (tempIds.Count == 0)
			{
				return;
			}
			mainForm.ShowRadarProgress(progressText, tempIds.Count);
			for (int m = 0; m < tempIds.Count; m++)
			{
				mainForm.SetRadarProgressValue(m + 1);
				TGIS_Shape shape = tempLayer.GetShape(tempIds[m]);
				shape = shape.MakeEditable();
				// JunName on a temporary shape holds the UID of its source line, which is used to
				// find where the two cross.
				int lineId = AppHelpers.ToIntOrZero(shape.GetField("JunName"));
				TGIS_PointList crossings = lineLayer.GetShape(lineId).GetCrossings(shape);
				TGIS_Point crossing;
				// With no crossing list, points run from the shape's first point to its second.
				// With more than one crossing, or none in the list, the shape is skipped.
				if (crossings == null || crossings.Count != 1)
				{
					if (crossings == null)
					{
						crossing = shape.GetPoint(0, 0);
						TGIS_Point endPoint = shape.GetPoint(0, 1);
						PlacePointsAlongLine(crossing, endPoint, pointLayer, dem, polygon, resolution, style);
					}
					continue;
				}
				// With one crossing, points are first laid from the crossing toward the first
				// point. The loop below then continues toward the second point.
				crossing = crossings[0];
				TGIS_Point current = shape.GetPoint(0, 0);
				PlacePointsAlongLine(crossing, current, pointLayer, dem, polygon, resolution, style);
				current.X = crossing.X;
				current.Y = crossing.Y;
				TGIS_Point target = shape.GetPoint(0, 1);
				double length = TGIS_Utils.GisPoint2Point(current, target);
				// The position is advanced before placing, so the first point here lies one
				// resolution past the crossing, which the previous call already placed.
				double stepX = (target.X - current.X) * resolution / length;
				double stepY = (target.Y - current.Y) * resolution / length;
				// The count is the whole number of resolution steps in the length, plus one.
				int steps = (int)(length / resolution);
				steps++;
				for (int n = 0; n < steps; n++)
				{
					current.X += stepX;
					current.Y += stepY;
					TGIS_Shape pointShape;
					if (TGIS_Utils.GisIsPointInsidePolygon(current, polygon))
					{
						pointShape = AppHelpers.CreatePointShape(pointLayer, current);
						pointShape.SetField("Style", style);
						pointShape.SetField("Resolution", resolution);
						if (dem != null)
						{
							double elevation = SampleRasterOrDefault(dem, current, 0.0);
							pointShape.SetField("Elevation", elevation);
						}
					}
					else if (TGIS_Utils.GisPoint2Point(current, crossing) >= length)
					{
						break;
					}
				}
			}
			mainForm.HideRadarProgress();
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
		finally
		{
			// The transect exclusion polygon is cleared and the temporary layer deleted on every
			// exit, including the early return and exceptions.
			TransectManager2.TransectNode.ExclusionPolygon = null;
			if (tempLayer != null)
			{
				mainForm.DeleteLayerByName(tempLayer.Name);
				mainForm.layerCtrl.LayerTree.RefreshGallery();
			}
		}
	}

	/// <summary>
	/// Walks from start toward end in steps of resolution and creates a point wherever the position
	/// is inside the polygon. Example: length 10 and resolution 3 give 4 steps, at 0, 3, 6 and 9
	/// from start.
	/// </summary>
	private void PlacePointsAlongLine(TGIS_Point start, TGIS_Point end, TGIS_LayerVector pointLayer, TGIS_LayerPixel dem, TGIS_ShapePolygon polygon, double resolution, string style)
	{
		TGIS_Point point = default(TGIS_Point);
		point.X = start.X;
		point.Y = start.Y;
		double length = TGIS_Utils.GisPoint2Point(end, point);
		// The step vector points from end to start, so it is subtracted below to move toward end.
		double stepX = (point.X - end.X) * resolution / length;
		double stepY = (point.Y - end.Y) * resolution / length;
		int steps = (int)(length / resolution);
		steps++;
		for (int i = 0; i < steps; i++)
		{
			TGIS_Shape pointShape;
			// Points outside the polygon are skipped. The walk stops early only once it is outside
			// and at least the full length from start.
			if (TGIS_Utils.GisIsPointInsidePolygon(point, polygon))
			{
				pointShape = AppHelpers.CreatePointShape(pointLayer, point);
				pointShape.SetField("Style", style);
				pointShape.SetField("Resolution", resolution);
				if (dem != null)
				{
					double elevation = SampleRasterOrDefault(dem, point, 0.0);
					pointShape.SetField("Elevation", elevation);
				}
			}
			else if (TGIS_Utils.GisPoint2Point(point, start) >= length)
			{
				break;
			}
			point.X -= stepX;
			point.Y -= stepY;
		}
	}

	/// <summary>
	/// Example: a combined extent from (0,0) to (30,40) has a diagonal of 50, so 100 is returned.
	/// </summary>
	private double GetExtentDiagonal(TGIS_Shape first, TGIS_Shape second)
	{
		TGIS_Extent extent = first.Extent;
		extent = TGIS_Utils.GisMaxExtent(extent, second.Extent);
		TGIS_Point p = new TGIS_Point(extent.XMax, extent.YMax);
		TGIS_Point p2 = new TGIS_Point(extent.XMin, extent.YMin);
		return TGIS_Utils.GisPoint2Point(p, p2) * 2.0;
	}

	/// <summary>
	/// Replaces the shape's geometry with one segment along start to end, stretched by length times
	/// factor at each end. Example: (0,0) to (10,0) with factor 0.5 becomes (-5,0) to (15,0).
	/// </summary>
	internal static void ExtendLineShape(TGIS_Shape shape, TGIS_Point start, TGIS_Point end, double factor)
	{
		TGIS_Point p = default(TGIS_Point);
		TGIS_Point p2 = default(TGIS_Point);
		double length = TGIS_Utils.GisPoint2Point(start, end);
		// The extension is divided by the length again below, so the result is a unit-direction
		// offset of this size.
		double extension = length * factor;
		double x = start.X - (end.X - start.X) * extension / length;
		double y = start.Y - (end.Y - start.Y) * extension / length;
		p = new TGIS_Point(x, y);
		x = end.X + (end.X - start.X) * extension / length;
		y = end.Y + (end.Y - start.Y) * extension / length;
		p2 = new TGIS_Point(x, y);
		shape.Reset();
		shape.Lock(TGIS_Lock.Extent);
		shape.AddPart();
		shape.AddPoint(p);
		shape.AddPoint(p2);
		shape.Unlock();
	}
}

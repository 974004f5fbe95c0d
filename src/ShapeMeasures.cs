/*
 * Keeps stored measurements of map shapes in line with the hydraulic model. It moves node shapes
 * and drags the matching end vertex of every connected link shape, reattaches one end of a link to
 * another node, and writes formatted Area and Length attributes. ConfigureMapUnits sets the
 * MapDimension factors and digits that FormatArea and FormatLength read, so it has to run before
 * them whenever the unit setup changes. Other methods rewrite link offset attributes by adding or
 * subtracting each node's Data[7] value, and set matching default captions and values. Three
 * localized messages are cached in static fields until ResetCache clears them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using TatukGIS.NDK;
using PCSWMM;
using LyrProp = PCSWMM.LyrProp;

/// <summary>
/// Stateless apart from the three cached message strings; every method reaches the application
/// through AppContext.MainForm.
/// </summary>
public class ShapeMeasures
{

	/// <summary>
	/// Null means not fetched yet; filled lazily by NodeNotFoundMessage and cleared by ResetCache.
	/// </summary>
	private static string nodeNotFoundMessage;

	private static string sameNodeMessage;

	private static string linkNotFoundMessage;

	/// <summary>
	/// Starts every cache empty, so the first getter call loads its string.
	/// </summary>
	static ShapeMeasures()
	{
		ResetCache();
	}

	/// <summary>
	/// After this call, each message getter fetches its text again from Localizer2 on first use.
	/// </summary>
	public static void ResetCache()
	{
		nodeNotFoundMessage = null;
		sameNodeMessage = null;
		linkNotFoundMessage = null;
	}

	/// <summary>
	/// Fetches string "3652" once and reuses it, so callers pay the lookup only after a reset.
	/// </summary>
	private static string NodeNotFoundMessage()
	{
		if (nodeNotFoundMessage == null)
		{
			nodeNotFoundMessage = Localizer2.GetLocalizedString("3652");
		}
		return nodeNotFoundMessage;
	}

	private static string SameNodeMessage()
	{
		if (sameNodeMessage == null)
		{
			sameNodeMessage = Localizer2.GetLocalizedString("3653");
		}
		return sameNodeMessage;
	}

	private static string LinkNotFoundMessage()
	{
		if (linkNotFoundMessage == null)
		{
			linkNotFoundMessage = Localizer2.GetLocalizedString("3654");
		}
		return linkNotFoundMessage;
	}

	/// <summary>
	/// Builds an equality expression and reports whether any shape matches. A null layer gives
	/// false. A null value is treated as empty, and single quotes are doubled, so O'Neil becomes
	/// 'O''Neil'.
	/// </summary>
	internal static bool HasMatchingRecord(TGIS_LayerVector layer, string fieldName, string fieldValue)
	{
		if (layer == null)
		{
			return false;
		}
		string text = fieldName + " = '" + (fieldValue ?? "").Replace("'", "''") + "'";
		List<long> list = VectorLayerExtensions.GetShapeIdsByExpression(layer, text);
		return list != null && list.Count > 0;
	}

	/// <summary>
	/// Parses valueText; on failure it returns false and the shape is untouched. On success it
	/// takes the shape's centroid, replaces one coordinate in viewer space, and rebuilds the shape
	/// as a single one-point part. Example: axis 1, text "120.5", centroid (100,200) gives
	/// (120.5,200). Any axis other than 1 sets Y.
	/// </summary>
	internal static bool SetNodeCoordinate(TGIS_Shape shape, TBaseNode node, int axis, string valueText)
	{
		TGIS_Point point = new TGIS_Point();
		FormMain mainForm = AppContext.MainForm;
		if (AppHelpers.TryParseDouble(valueText, out var result))
		{
			point = shape.Centroid();
			// The value typed by the user is in the viewer's coordinate system, so the centroid is
			// brought into that system first. This is skipped when the systems match or when the
			// shape is locked at Projection level or higher.
			if (!((TGIS_Layer)shape.Layer).CS.Equals(mainForm.tgis_ViewerWnd_0.CS) && shape.LockLevel < TGIS_Lock.Projection)
			{
				point = ((TGIS_Layer)shape.Layer).CS.FromCS(mainForm.tgis_ViewerWnd_0.CS, point);
			}
			if (axis == 1)
			{
				point.X = result;
			}
			else
			{
				point.Y = result;
			}
			// Converts back under the same condition, so the stored point stays in the layer's own
			// system.
			if (!((TGIS_Layer)shape.Layer).CS.Equals(mainForm.tgis_ViewerWnd_0.CS) && shape.LockLevel < TGIS_Lock.Projection)
			{
				point = ((TGIS_Layer)shape.Layer).CS.ToCS(mainForm.tgis_ViewerWnd_0.CS, point);
			}
			// Reset drops the old geometry so the shape ends up holding exactly the new point.
			shape.Reset();
			shape.Lock(TGIS_Lock.Extent);
			shape.AddPart();
			shape.AddPoint(point);
			shape.Unlock();
			// Runs after the node shape is rebuilt because the link ends are taken from the node's
			// position once it has been synced from that shape.
			UpdateConnectedLinks(node, shape);
			mainForm.RefreshViewer();
			return true;
		}
		return false;
	}

	/// <summary>
	/// Copies the shape position into the node, then for each link on the node fetches its shape,
	/// copies the points of part 0, moves one end onto the node and rewrites them as one part.
	/// Links whose shape is not found are skipped. Lengths are recomputed only when the settings
	/// flag is set.
	/// </summary>
	internal static void UpdateConnectedLinks(TBaseNode node, TGIS_Shape shape)
	{
		FormMain formMain = AppContext.MainForm;
		if (node != null && shape != null)
		{
			node.SyncPositionFromShape(shape);
			TGIS_Point pNodePt = new TGIS_Point(node.X, node.Y);
			if (node.Links.Count == 0)
			{
				return;
			}
			foreach (TLink item in node.Links)
			{
				int linkType = item.GetTypeIndex();
				TGIS_Shape tGIS_Shape = formMain.FindShape(linkType, item.ID);
				if (tGIS_Shape != null)
				{
					int numPoints = tGIS_Shape.GetNumPoints();
					TGIS_Point[] array = new TGIS_Point[numPoints];
					for (int i = 0; i < numPoints; i++)
					{
						array[i] = tGIS_Shape.GetPoint(0, i);
					}
					// The end is chosen by name: when the link's Node2 matches the node ID
					// (trimmed, case-insensitive), the last vertex moves; otherwise the first
					// does. Example: three points with the node as Node2 means array[2] is
					// replaced.
					if (AppHelpers.EqualsIgnoreCaseTrimmed(item.Node2, node.ID))
					{
						array[numPoints - 1] = pNodePt;
					}
					else
					{
						array[0] = pNodePt;
					}
					// The edits are made to the object returned by MakeEditable, which is why the
					// variable is reassigned before locking.
					tGIS_Shape = tGIS_Shape.MakeEditable();
					tGIS_Shape.Lock(TGIS_Lock.Extent);
					tGIS_Shape.Reset();
					tGIS_Shape.AddPart();
					for (int i = 0; i < numPoints; i++)
					{
						tGIS_Shape.AddPoint(array[i]);
					}
					tGIS_Shape.Unlock();
					if (formMain.GetSettingsFlag())
					{
						UpdateShapeLength(tGIS_Shape, null);
					}
				}
			}
		}
	}

	/// <summary>
	/// Reattaches one end of a link to nodeId. linkEnd 1 means Node1 and the first vertex; any
	/// other value means Node2 and the last vertex. It returns false with errorMessage set when the
	/// node or link is not found, or when the target is already the link's other end. Otherwise it
	/// updates the link record and the project's node bookkeeping, then snaps the chosen vertex to
	/// the new node's centroid.
	/// </summary>
	public static bool ReconnectLink(TGIS_Shape shape, int linkType, string linkId, int linkEnd, string nodeId, out string errorMessage)
	{
		FormMain formMain = AppContext.MainForm;
		TBaseProject tbaseProject = formMain.GetActiveProject();
		errorMessage = null;
		TBaseNode tbaseNode = tbaseProject.FindNodeInAnyList(nodeId);
		if (tbaseNode == null)
		{
			errorMessage = NodeNotFoundMessage() + nodeId;
			return false;
		}
		TLink tLink = tbaseProject.FindLink(linkType, linkId);
		if (tLink == null)
		{
			errorMessage = LinkNotFoundMessage() + nodeId;
			return false;
		}
		// Prevents both ends of a link from referring to the same node.
		if (linkEnd == 1 && AppHelpers.EqualsIgnoreCaseTrimmed(nodeId, tLink.Node2) || linkEnd == 2 && AppHelpers.EqualsIgnoreCaseTrimmed(nodeId, tLink.Node1))
		{
			errorMessage = SameNodeMessage();
			return false;
		}
		// Holds the node that was at this end before, so SetLinkNodes receives both the previous
		// node and the new one.
		TBaseNode tbaseNode2;
		if (linkEnd == 1)
		{
			tbaseNode2 = tbaseProject.FindNodeInAnyList(tLink.Node1);
			tLink.Node1 = nodeId;
		}
		else
		{
			tbaseNode2 = tbaseProject.FindNodeInAnyList(tLink.Node2);
			tLink.Node2 = nodeId;
		}
		tbaseProject.SetLinkNodes(tLink, tbaseNode2, tbaseNode);
		// The link already refers to the new node at this point, so returning false here leaves
		// that change in place.
		TGIS_Shape tGIS_Shape = tbaseNode?.GetShape();
		if (tGIS_Shape == null)
		{
			errorMessage = NodeNotFoundMessage() + nodeId;
			return false;
		}
		TGIS_Point tGIS_Point = tGIS_Shape.Centroid();
		int numPoints = shape.GetNumPoints();
		TGIS_Point[] array = new TGIS_Point[numPoints];
		for (int i = 0; i < numPoints; i++)
		{
			array[i] = shape.GetPoint(0, i);
		}
		// A shape with fewer than two points gets a fresh two-element array. Only the chosen end
		// receives the centroid, and the other element keeps its array default.
		if (array.Length < 2)
		{
			array = new TGIS_Point[2];
		}
		if (linkEnd == 1)
		{
			array[0] = tGIS_Point;
		}
		else
		{
			array[array.Length - 1] = tGIS_Point;
		}
		shape.Lock(TGIS_Lock.Extent);
		shape.Reset();
		shape.AddPart();
		for (int i = 0; i < array.Length; i++)
		{
			// Adds a new point built from the copied X and Y values rather than adding the array
			// element itself.
			double pointX = array[i].X;
			double pointY = array[i].Y;
			shape.AddPoint(new TGIS_Point(pointX, pointY));
		}
		shape.Unlock();
		// Length is recomputed only when the settings flag is set and the link type is the one
		// RecalculateLengths also handles: index 3 under the EPANET engine, 8 otherwise.
		bool flag = false;
		if (formMain.GetSettingsFlag())
		{
			if (formMain.IsEpanetEngine())
			{
				flag = linkType == 3;
			}
			else
			{
				flag = linkType == 8;
			}
		}
		if (flag)
		{
			UpdateShapeLength(shape, null);
		}
		return true;
	}

	/// <summary>
	/// Writes the formatted area to the "Area" attribute. This happens only for the layer with name
	/// index 0 or a layer the runoff settings treat as a subcatchment layer, and only when a
	/// project is loaded. The field list is looked up when it is not supplied. Any exception is
	/// shown in an error dialog instead of propagating.
	/// </summary>
	internal static void UpdateShapeArea(TGIS_Shape shape, List<LyrProp.TField> fields = null)
	{
		FormMain mainForm = AppContext.MainForm;
		TProject proj = mainForm.GetProject();
		try
		{
			if (proj == null || shape == null || (mainForm.GetLayerNameIndex(shape.Layer.Name) != 0 && !mainForm.GetRunoffSettings().IsSubcatchmentLayer(shape.Layer)))
			{
				return;
			}
			shape = shape.MakeEditable();
			if (fields == null)
			{
				fields = LayerFieldConfig.GetFieldsByAttribute(shape.Layer, "Area");
			}
			string value = FormatArea(shape);
			mainForm.SetShapeAttribute(shape, "Area", value, true, fields, false);
			mainForm.RefreshStatusSafe(true);
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Returns "" when there is no active project or no shape. Planar areas are scaled by AreaUCF.
	/// Geographic areas get the fixed square-metre-to-acre factor (US) or square-metre-to-hectare
	/// factor (SI). Example: geographic, SI, 25000 gives 2.5. The result has 4 decimals, or 6 when
	/// the map units are const_2 and the area is planar.
	/// </summary>
	internal static string FormatArea(TGIS_Shape shape)
	{
		FormMain formMain = AppContext.MainForm;
		TBaseProject tbaseProject = formMain.GetActiveProject();
		if (tbaseProject == null || shape == null)
		{
			return "";
		}
		double totalArea = AppHelpers.GetShapeArea(shape, out var isGeo);
		int digits = 4;
		if (tbaseProject.MapDimension.Units == FieldCatalog.MapUnitKind.const_2 && !isGeo)
		{
			digits = 6;
		}
		if (tbaseProject.UnitSystem == FieldCatalog.TUnitSystem.usUS)
		{
			totalArea = ((!isGeo) ? (totalArea * tbaseProject.MapDimension.AreaUCF) : (totalArea * 0.000247105));
		}
		else
		{
			totalArea = ((!isGeo) ? (totalArea * tbaseProject.MapDimension.AreaUCF) : (totalArea * 0.0001));
		}
		// Rounding happens before formatting, so the text never shows more than the chosen number
		// of digits. ToString uses the current culture.
		return Math.Round(totalArea, digits).ToString() ?? "";
	}

	/// <summary>
	/// Under the EPANET engine, control passes to UpdateEpanetPipeLength. Otherwise only shapes on
	/// the layer with name index 5 are handled. A shape tagged "2D" or "2D OUT" is left alone while
	/// the mesh builder flag is set. After Length is written, slope is appended unless the length
	/// text is exactly "0".
	/// </summary>
	public static void UpdateShapeLength(TGIS_Shape shape, StringBuilder log = null)
	{
		FormMain formMain = AppContext.MainForm;
		try
		{
			if (formMain.IsEpanetEngine())
			{
				UpdateEpanetPipeLength(shape);
				return;
			}
			if (shape != null && formMain.GetLayerNameIndex(shape.Layer.Name) == 5)
			{
				shape = shape.MakeEditable();
				if (formMain.GetMeshBuilder().bool_4)
				{
					string tAG = AppHelpers.GetShapeFieldString(shape, "TAG");
					if (tAG == "2D" || tAG == "2D OUT")
					{
						return;
					}
				}
				string value = FormatLength(shape);
				formMain.SetShapeAttribute(shape, "Length", value, true, LayerFieldConfig.GetFieldsByAttribute(shape.Layer, "Length"), false);
				if (value != "0")
				{
					formMain.AppendShapeSlope(shape, log);
				}
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Handles only the object group with index 3 and writes Length without any slope step.
	/// </summary>
	private static void UpdateEpanetPipeLength(TGIS_Shape shape)
	{
		if (shape != null && ModelConstants.GetObjectGroupIndex(shape.Layer.Name) == 3)
		{
			shape = shape.MakeEditable();
			string value = FormatLength(shape);
			AppContext.MainForm.SetShapeAttribute(shape, "Length", value, true, LayerFieldConfig.GetFieldsByAttribute(shape.Layer, "Length"), false);
		}
	}

	/// <summary>
	/// Returns an empty string without a project or shape. US geographic lengths are multiplied by
	/// 3.28084, SI geographic lengths stay as measured, and planar lengths use LengthUCF. Example:
	/// geographic 100 in US becomes 328.084. The result has 3 decimals, or 6 for planar const_2 map
	/// units.
	/// </summary>
	internal static string FormatLength(TGIS_Shape shape)
	{
		FormMain formMain = AppContext.MainForm;
		TBaseProject tbaseProject = formMain.GetActiveProject();
		if (tbaseProject == null)
		{
			return string.Empty;
		}
		if (shape == null)
		{
			return string.Empty;
		}
		double totalLength = AppHelpers.GetShapeLength(shape, out var isGeo);
		int digits = 3;
		if (tbaseProject.MapDimension.Units == FieldCatalog.MapUnitKind.const_2 && !isGeo)
		{
			digits = 6;
		}
		if (tbaseProject.UnitSystem == FieldCatalog.TUnitSystem.usUS)
		{
			if (isGeo)
			{
				totalLength *= 3.28084; // unit: ft
			}
			else
			{
				totalLength *= tbaseProject.MapDimension.LengthUCF;
			}
		}
		else if (!isGeo)
		{
			totalLength *= tbaseProject.MapDimension.LengthUCF;
		}
		return Math.Round(totalLength, digits).ToString() ?? "";
	}

	/// <summary>
	/// Resets LengthUCF to 1. US sets AreaUCF to 2.2956E-05; map units const_1 or const_2 instead
	/// get 3.28084 and 0.000247105. SI sets AreaUCF to 0.0001; map units const_0 instead get 0.3048
	/// and 9.2903E-06. Other unit systems keep their previous AreaUCF. Without a project or
	/// MapDimension, nothing happens.
	/// </summary>
	public static void ConfigureMapUnits()
	{
		FormMain formMain = AppContext.MainForm;
		TBaseProject tbaseProject = formMain.GetActiveProject();
		try
		{
			if (tbaseProject != null && tbaseProject.MapDimension != null)
			{
				tbaseProject.MapDimension.LengthUCF = 1.0;
				if (tbaseProject.UnitSystem == FieldCatalog.TUnitSystem.usUS)
				{
					tbaseProject.MapDimension.AreaUCF = 2.2956E-05;
					if (tbaseProject.MapDimension.Units == FieldCatalog.MapUnitKind.const_1 || tbaseProject.MapDimension.Units == FieldCatalog.MapUnitKind.const_2)
					{
						tbaseProject.MapDimension.LengthUCF = 3.28084;
						tbaseProject.MapDimension.AreaUCF = 0.000247105;
					}
				}
				else if (tbaseProject.UnitSystem == FieldCatalog.TUnitSystem.SI)
				{
					tbaseProject.MapDimension.AreaUCF = 0.0001;
					if (tbaseProject.MapDimension.Units == FieldCatalog.MapUnitKind.const_0)
					{
						tbaseProject.MapDimension.LengthUCF = 0.3048;
						tbaseProject.MapDimension.AreaUCF = 9.2903E-06;
					}
				}
				// Digits is 3, or 6 for const_2 map units. These are the same digit choices
				// FormatLength makes.
				tbaseProject.MapDimension.Digits = 3;
				if (tbaseProject.MapDimension.Units == FieldCatalog.MapUnitKind.const_2)
				{
					tbaseProject.MapDimension.Digits = 6;
					if (formMain.TryGetLayersExtent(out var mapExtent, false, false))
					{
						// Scales XperDeg by the cosine of the extent's middle latitude. Example:
						// YMin 40 and YMax 50 give cos 45°, about 0.707. If no extent is
						// available, YperDeg keeps its old value.
						tbaseProject.MapDimension.YperDeg = tbaseProject.MapDimension.XperDeg * Math.Cos(AppHelpers.DegreesToRadians(mapExtent.YMin + mapExtent.YMax) / 2.0);
					}
				}
				return;
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Areas are recalculated only under the SWMM engine, and lengths always. The panels,
	/// attributes and status are refreshed only after both passes finish. An exception stops the
	/// rest and is shown in a dialog.
	/// </summary>
	public static void RecalculateAllMeasures()
	{
		FormMain formMain = AppContext.MainForm;
		try
		{
			if (formMain.IsSwmmEngine())
			{
				RecalculateAreas();
			}
			RecalculateLengths();
			formMain.HydraulicPanel.RefreshAllGroups();
			formMain.RefreshAttributesAsync();
			formMain.RefreshStatusSafe(true);
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Processes the layer named by ObjectTypeNames[0], plus a second layer when the runoff
	/// settings return one.
	/// </summary>
	private static void RecalculateAreas()
	{
		FormMain mainForm = AppContext.MainForm;
		if (mainForm.GetProject() == null)
		{
			return;
		}
		TGIS_LayerVector tgis_LayerVector = (TGIS_LayerVector)mainForm.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[0]);
		RecalculateLayerAreas(tgis_LayerVector);
		if (mainForm.GetRunoffSettings().imethod_10(out tgis_LayerVector))
		{
			RecalculateLayerAreas(tgis_LayerVector);
		}
	}

	/// <summary>
	/// Writes a fresh formatted Area to every shape of the layer while advancing a progress
	/// counter. An empty layer returns before the counter is created. The field list is looked up
	/// once and reused for each shape.
	/// </summary>
	private static void RecalculateLayerAreas(TGIS_LayerVector layer)
	{
		TGIS_Shape tGIS_Shape = null;
		string value = null;
		List<long> list = AppHelpers.GetAllShapeIds(layer);
		if (layer == null || list.Count == 0)
		{
			return;
		}
		FormMain formMain = AppContext.MainForm;
		List<LyrProp.TField> list2 = LayerFieldConfig.GetFieldsByAttribute(layer, "Area");
		ProgressCounter progress = new ProgressCounter(Localizer2.GetLocalizedString("3655"), list.Count, false);
		for (int i = 0; i < list.Count; i++)
		{
			progress.Increment(0);
			tGIS_Shape = layer.GetShape(list[i]);
			tGIS_Shape = tGIS_Shape.MakeEditable();
			value = FormatArea(tGIS_Shape);
			formMain.SetShapeAttribute(tGIS_Shape, "Area", value, true, list2, false);
		}
		progress.Finish();
	}

	/// <summary>
	/// Picks the link layer for the active engine (group 3 under EPANET, type 5 otherwise) and
	/// rewrites Length on every shape in it. Tagged 2D shapes are skipped only under SWMM with the
	/// mesh builder flag set. The progress total comes from the project's object list, not from the
	/// shape count, and skipped shapes do not advance it.
	/// </summary>
	private static void RecalculateLengths()
	{
		FormMain formMain = AppContext.MainForm;
		TGIS_LayerVector layer;
		TGIS_Shape shape;
		string value = null;
		List<LyrProp.TField> technicalFieldsList = null;
		TBaseProject proj = formMain.GetActiveProject();
		int typeNumber;
		string layerName;
		if (formMain.IsEpanetEngine())
		{
			typeNumber = 3;
			layerName = ModelConstants.ObjectGroupNames[3];
		}
		else
		{
			typeNumber = 8;
			layerName = AppConstants.ObjectTypeNames[5];
		}
		layer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(layerName);
		if (layer != null && proj != null)
		{
			ProgressCounter progress = new ProgressCounter(Localizer2.GetLocalizedString("3656"), proj.Lists[typeNumber].Count, false);
			technicalFieldsList = LayerFieldConfig.GetFieldsByAttribute(layer, "Length");
			List<long> list = AppHelpers.GetAllShapeIds(layer);
			for (int i = 0; i < list.Count; i++)
			{
				shape = layer.GetShape(list[i]);
				shape = shape.MakeEditable();
				if (formMain.GetMeshBuilder().bool_4 && formMain.IsSwmmEngine())
				{
					string text = AppHelpers.GetShapeFieldString(shape, "TAG");
					if (text == "2D" || text == "2D OUT")
					{
						continue;
					}
				}
				value = FormatLength(shape);
				formMain.SetShapeAttribute(shape, "Length", value, true, technicalFieldsList, false);
				progress.Increment(0);
			}
			progress.Finish();
			// Slopes are computed once for the whole project after all lengths are in place,
			// rather than per shape as UpdateShapeLength does.
			if (formMain.IsSwmmEngine())
			{
				formMain.ComputeAllSlopes();
			}
		}
	}

	/// <summary>
	/// With no nodes there is nothing to convert. Otherwise the result of HasValidConduits decides
	/// the direction: false adds node values to the offsets, true subtracts them.
	/// </summary>
	public static void RefreshOffsets()
	{
		FormMain formMain = AppContext.MainForm;
		if (formMain.GetProject().CountNodes() <= 0)
		{
			return;
		}
		if (!formMain.HasValidConduits())
		{
			ConvertOffsetsToElevations();
		}
		else
		{
			ConvertOffsetsToDepths();
		}
	}

	/// <summary>
	/// Sets captions and descriptions for conduit fields 7 and 8, orifice and weir field 9 and
	/// outlet field 5. It also sets those same positions in DefProp rows 8, 10, 11 and 12. The
	/// HasValidConduits-false branch uses one set of strings and the default "*"; the other branch
	/// uses another set and "0". It returns when no project is loaded.
	/// </summary>
	public static void ConfigureDefaultProperties()
	{
		string value = "*";
		FormMain formMain = AppContext.MainForm;
		TProject proj = formMain.GetProject();
		if (proj == null)
		{
			return;
		}
		FieldCatalog.FieldDefinition[] option;
		if (!formMain.HasValidConduits())
		{
			option = FieldCatalog.ConduitFields();
			option[7].CaptionText = Localizer2.GetLocalizedString("3657");
			option[8].CaptionText = Localizer2.GetLocalizedString("3658");
			option[7].WithDescriptionText(Localizer2.GetLocalizedString("3659"));
			option[8].WithDescriptionText(Localizer2.GetLocalizedString("3660"));
			FieldCatalog.FieldDefinition[] options = FieldCatalog.OrificeFields();
			options[9].CaptionText = Localizer2.GetLocalizedString("3657");
			options[9].WithDescriptionText(Localizer2.GetLocalizedString("3661"));
			FieldCatalog.FieldDefinition[] options2 = FieldCatalog.WeirFields();
			options2[9].CaptionText = Localizer2.GetLocalizedString("3657");
			options2[9].WithDescriptionText(Localizer2.GetLocalizedString("3662"));
			FieldCatalog.FieldDefinition[] options3 = FieldCatalog.OutletFields();
			options3[5].CaptionText = Localizer2.GetLocalizedString("3657");
			options3[5].WithDescriptionText(Localizer2.GetLocalizedString("3663"));
			proj.DefProp[8].Data[7] = value;
			proj.DefProp[8].Data[8] = value;
			proj.DefProp[10].Data[9] = value;
			proj.DefProp[11].Data[9] = value;
			proj.DefProp[12].Data[5] = value;
			return;
		}
		option = FieldCatalog.ConduitFields();
		option[7].CaptionText = Localizer2.GetLocalizedString("3063");
		option[8].CaptionText = Localizer2.GetLocalizedString("3064");
		option[7].WithDescriptionText(Localizer2.GetLocalizedString("3664"));
		option[8].WithDescriptionText(Localizer2.GetLocalizedString("3665"));
		FieldCatalog.FieldDefinition[] options4 = FieldCatalog.OrificeFields();
		options4[9].CaptionText = Localizer2.GetLocalizedString("3063");
		options4[9].WithDescriptionText(Localizer2.GetLocalizedString("3666"));
		FieldCatalog.FieldDefinition[] options5 = FieldCatalog.WeirFields();
		options5[9].CaptionText = Localizer2.GetLocalizedString("3063");
		options5[9].WithDescriptionText(Localizer2.GetLocalizedString("3667"));
		FieldCatalog.FieldDefinition[] options6 = FieldCatalog.OutletFields();
		options6[5].CaptionText = Localizer2.GetLocalizedString("3063");
		options6[5].WithDescriptionText(Localizer2.GetLocalizedString("3668"));
		// Both branches write the same five DefProp slots, and only the stored value differs.
		value = "0";
		proj.DefProp[8].Data[7] = value;
		proj.DefProp[8].Data[8] = value;
		proj.DefProp[10].Data[9] = value;
		proj.DefProp[11].Data[9] = value;
		proj.DefProp[12].Data[5] = value;
	}

	/// <summary>
	/// Walks the layers named by ObjectTypeNames 5, 7, 8 and 9 and turns each offset into node
	/// value plus offset using the node named in the shape. Only layer 5 also has OutOffset, which
	/// is converted against OutletNode. A missing layer is skipped.
	/// </summary>
	private static void ConvertOffsetsToElevations()
	{
		TGIS_LayerVector tgis_LayerVector;
		TGIS_Shape tGIS_Shape;
		string offset;
		List<LyrProp.TField> technicalFieldsList;
		FormMain formMain = AppContext.MainForm;
		string value = "InOffset";
		tgis_LayerVector = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[5]);
		if (tgis_LayerVector != null)
		{
			technicalFieldsList = LayerFieldConfig.GetFieldsByNames(tgis_LayerVector, new string[] { value, "OutOffset" });
			// Searching within the whole-world extent visits every shape; FindNext continues that
			// same search until it returns null.
			tGIS_Shape = tgis_LayerVector.FindFirst(TGIS_Utils.GisWholeWorld());
			while (tGIS_Shape != null)
			{
				tGIS_Shape = tGIS_Shape.MakeEditable();
				string inletNode = AppHelpers.GetShapeFieldString(tGIS_Shape, "InletNode");
				offset = AppHelpers.GetShapeFieldString(tGIS_Shape, value);
				offset = DepthToElevation(inletNode, offset);
				// InOffset is written with a null field list and OutOffset with the looked-up
				// list, so the two calls use different SetShapeAttribute arguments on the same
				// shape.
				formMain.SetShapeAttribute(tGIS_Shape, value, offset, true, null, false);
				string outletNode = AppHelpers.GetShapeFieldString(tGIS_Shape, "OutletNode");
				offset = AppHelpers.GetShapeFieldString(tGIS_Shape, "OutOffset");
				offset = DepthToElevation(outletNode, offset);
				formMain.SetShapeAttribute(tGIS_Shape, "OutOffset", offset, false, technicalFieldsList, false);
				tGIS_Shape = tgis_LayerVector.FindNext();
			}
		}
		tgis_LayerVector = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[7]);
		if (tgis_LayerVector != null)
		{
			technicalFieldsList = LayerFieldConfig.GetFieldsByAttribute(tgis_LayerVector, value);
			tGIS_Shape = tgis_LayerVector.FindFirst(TGIS_Utils.GisWholeWorld());
			while (tGIS_Shape != null)
			{
				tGIS_Shape = tGIS_Shape.MakeEditable();
				string inletNode3 = AppHelpers.GetShapeFieldString(tGIS_Shape, "InletNode");
				offset = AppHelpers.GetShapeFieldString(tGIS_Shape, value);
				offset = DepthToElevation(inletNode3, offset);
				formMain.SetShapeAttribute(tGIS_Shape, value, offset, true, technicalFieldsList, false);
				tGIS_Shape = tgis_LayerVector.FindNext();
			}
		}
		tgis_LayerVector = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[8]);
		if (tgis_LayerVector != null)
		{
			technicalFieldsList = LayerFieldConfig.GetFieldsByAttribute(tgis_LayerVector, value);
			tGIS_Shape = tgis_LayerVector.FindFirst(TGIS_Utils.GisWholeWorld());
			while (tGIS_Shape != null)
			{
				tGIS_Shape = tGIS_Shape.MakeEditable();
				string inletNode4 = AppHelpers.GetShapeFieldString(tGIS_Shape, "InletNode");
				offset = AppHelpers.GetShapeFieldString(tGIS_Shape, value);
				offset = DepthToElevation(inletNode4, offset);
				formMain.SetShapeAttribute(tGIS_Shape, value, offset, true, technicalFieldsList, false);
				tGIS_Shape = tgis_LayerVector.FindNext();
			}
		}
		tgis_LayerVector = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[9]);
		if (tgis_LayerVector == null)
		{
			return;
		}
		technicalFieldsList = LayerFieldConfig.GetFieldsByAttribute(tgis_LayerVector, value);
		tGIS_Shape = tgis_LayerVector.FindFirst(TGIS_Utils.GisWholeWorld());
		while (tGIS_Shape != null)
		{
			tGIS_Shape = tGIS_Shape.MakeEditable();
			string inletNode5 = AppHelpers.GetShapeFieldString(tGIS_Shape, "InletNode");
			offset = AppHelpers.GetShapeFieldString(tGIS_Shape, value);
			offset = DepthToElevation(inletNode5, offset);
			formMain.SetShapeAttribute(tGIS_Shape, value, offset, true, technicalFieldsList, false);
			tGIS_Shape = tgis_LayerVector.FindNext();
		}
	}

	/// <summary>
	/// Returns the offset plus the node's Data[7], both parsed with ParseDoubleOrZero. Example: "2"
	/// with node value "100" gives "102". When the node is not found, the original text is returned
	/// unchanged.
	/// </summary>
	private static string DepthToElevation(string nodeId, string offsetText)
	{
		TNode tNode;
		string result = offsetText;
		TProject project = AppContext.MainForm.GetProject();
		double minLinkOffset = AppHelpers.ParseDoubleOrZero(offsetText);
		tNode = project.FindNodeById(nodeId);
		if (tNode != null)
		{
			minLinkOffset += AppHelpers.ParseDoubleOrZero(tNode.Data[7]);
			result = minLinkOffset.ToString() ?? "";
		}
		return result;
	}

	/// <summary>
	/// Mirror of ConvertOffsetsToElevations over the same four layers and fields, using
	/// ElevationToDepth for each value.
	/// </summary>
	private static void ConvertOffsetsToDepths()
	{
		TGIS_LayerVector tgis_LayerVector;
		TGIS_Shape tGIS_Shape;
		string offset;
		List<LyrProp.TField> technicalFieldsList;
		FormMain formMain = AppContext.MainForm;
		string value = "InOffset";
		tgis_LayerVector = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[5]);
		if (tgis_LayerVector != null)
		{
			technicalFieldsList = LayerFieldConfig.GetFieldsByNames(tgis_LayerVector, new string[] { value, "OutOffset" });
			tGIS_Shape = tgis_LayerVector.FindFirst(TGIS_Utils.GisWholeWorld());
			while (tGIS_Shape != null)
			{
				tGIS_Shape = tGIS_Shape.MakeEditable();
				string inletNode = AppHelpers.GetShapeFieldString(tGIS_Shape, "InletNode");
				offset = AppHelpers.GetShapeFieldString(tGIS_Shape, value);
				offset = ElevationToDepth(inletNode, offset);
				formMain.SetShapeAttribute(tGIS_Shape, value, offset, true, null, false);
				string outletNode = AppHelpers.GetShapeFieldString(tGIS_Shape, "OutletNode");
				offset = AppHelpers.GetShapeFieldString(tGIS_Shape, "OutOffset");
				offset = ElevationToDepth(outletNode, offset);
				formMain.SetShapeAttribute(tGIS_Shape, "OutOffset", offset, false, technicalFieldsList, false);
				tGIS_Shape = tgis_LayerVector.FindNext();
			}
		}
		tgis_LayerVector = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[7]);
		if (tgis_LayerVector != null)
		{
			technicalFieldsList = LayerFieldConfig.GetFieldsByAttribute(tgis_LayerVector, value);
			tGIS_Shape = tgis_LayerVector.FindFirst(TGIS_Utils.GisWholeWorld());
			while (tGIS_Shape != null)
			{
				tGIS_Shape = tGIS_Shape.MakeEditable();
				string inletNode3 = AppHelpers.GetShapeFieldString(tGIS_Shape, "InletNode");
				offset = AppHelpers.GetShapeFieldString(tGIS_Shape, value);
				offset = ElevationToDepth(inletNode3, offset);
				formMain.SetShapeAttribute(tGIS_Shape, value, offset, true, technicalFieldsList, false);
				tGIS_Shape = tgis_LayerVector.FindNext();
			}
		}
		tgis_LayerVector = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[8]);
		if (tgis_LayerVector != null)
		{
			technicalFieldsList = LayerFieldConfig.GetFieldsByAttribute(tgis_LayerVector, value);
			tGIS_Shape = tgis_LayerVector.FindFirst(TGIS_Utils.GisWholeWorld());
			while (tGIS_Shape != null)
			{
				tGIS_Shape = tGIS_Shape.MakeEditable();
				string inletNode4 = AppHelpers.GetShapeFieldString(tGIS_Shape, "InletNode");
				offset = AppHelpers.GetShapeFieldString(tGIS_Shape, value);
				offset = ElevationToDepth(inletNode4, offset);
				formMain.SetShapeAttribute(tGIS_Shape, value, offset, true, technicalFieldsList, false);
				tGIS_Shape = tgis_LayerVector.FindNext();
			}
		}
		tgis_LayerVector = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[9]);
		if (tgis_LayerVector == null)
		{
			return;
		}
		technicalFieldsList = LayerFieldConfig.GetFieldsByAttribute(tgis_LayerVector, value);
		tGIS_Shape = tgis_LayerVector.FindFirst(TGIS_Utils.GisWholeWorld());
		while (tGIS_Shape != null)
		{
			tGIS_Shape = tGIS_Shape.MakeEditable();
			string inletNode5 = AppHelpers.GetShapeFieldString(tGIS_Shape, "InletNode");
			offset = AppHelpers.GetShapeFieldString(tGIS_Shape, value);
			offset = ElevationToDepth(inletNode5, offset);
			formMain.SetShapeAttribute(tGIS_Shape, value, offset, true, technicalFieldsList, false);
			tGIS_Shape = tgis_LayerVector.FindNext();
		}
	}

	/// <summary>
	/// Subtracts the node's Data[7] from the offset, rounds to 3 decimals and clamps at zero.
	/// Example: "101.25" with node value "100" gives "1.25", and "99" gives "0". When the node is
	/// not found, the text is returned unchanged.
	/// </summary>
	private static string ElevationToDepth(string nodeId, string offsetText)
	{
		TNode tNode;
		string result = offsetText;
		TProject project = AppContext.MainForm.GetProject();
		double minLinkOffset = AppHelpers.ParseDoubleOrZero(offsetText);
		tNode = project.FindNodeById(nodeId);
		if (tNode != null)
		{
			minLinkOffset = Math.Round(minLinkOffset - AppHelpers.ParseDoubleOrZero(tNode.Data[7]), 3);
			if (minLinkOffset < 0.0)
			{
				minLinkOffset = 0.0;
			}
			result = minLinkOffset.ToString() ?? "";
		}
		return result;
	}
}

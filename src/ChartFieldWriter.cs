using System;
using System.Collections.Generic;
using PCSWMM;
using TatukGIS.NDK;

/// <summary>
/// Layer fields and shapes of the model: adding the catalogued fields a layer lacks, finding which
/// catalogue a field belongs to (the node inflow fields shown in the inflow chart, the seepage
/// fields of storage units, the parameters of an infiltration model), adding the model layers to
/// the map and writing model objects (their shapes and fields) to them. Field names are the layer's
/// attribute names; captions are the names shown to the user. The main form keeps one instance
/// for its layers (FormMain.LayerSynchronizer).
/// </summary>
internal class ChartFieldWriter
{
	private readonly FormMain mainForm;

	/// <summary>Whether a link shape was written since the last RedrawAfterLinkRewrites.</summary>
	internal bool linksRewritten;

	internal ChartFieldWriter(FormMain mainForm)
	{
		this.mainForm = mainForm;
	}

	/// <summary>The main form's writer (a new one when the main form has none yet).</summary>
	internal static ChartFieldWriter GetInstance()
	{
		FormMain mainForm = AppContext.MainForm;
		if (mainForm == null)
		{
			return new ChartFieldWriter(null);
		}
		if (mainForm.LayerSynchronizer == null)
		{
			mainForm.LayerSynchronizer = new ChartFieldWriter(mainForm);
		}
		return mainForm.LayerSynchronizer;
	}

	/// <summary>The message for a model object that was not found (kind 8: a node, 9: a link).</summary>
	internal static string GetNotFoundMessage(int kind, string name, string extra)
	{
		switch (kind)
		{
		case 8:
			return Localizer2.GetLocalizedString("3652") + name + extra;
		case 9:
			return Localizer2.GetLocalizedString("3654") + name + extra;
		default:
			return string.Format(Localizer2.GetLocalizedString("3671"), name, extra);
		}
	}

	/// <summary>
	/// A groundwater value (index into TSubcatch.GWData) as written to its numeric layer field:
	/// the missing value "*" (or nothing) becomes -99, the value NormalizeFieldValue reads back as
	/// missing. The aquifer and node names (0, 1) are text and stay as they are.
	/// </summary>
	internal static string FormatValue(string value, int index)
	{
		if (index >= 2 && (string.IsNullOrEmpty(value) || value == "*"))
		{
			return "-99";
		}
		return value ?? string.Empty;
	}

	/// <summary>Writes the link's line (inlet node, bends, outlet node) and node names to its shape.</summary>
	internal void WriteLink(TGIS_Shape shape, TLink link)
	{
		if (shape == null || link == null)
		{
			return;
		}
		shape = shape.MakeEditable();
		TBaseProject project = mainForm?.GetActiveProject();
		TBaseNode node1 = project?.FindNodeInAnyList(link.Node1);
		TBaseNode node2 = project?.FindNodeInAnyList(link.Node2);
		if (node1 != null && node2 != null)
		{
			link.UpdateShapeGeometry(shape, new TGIS_Point(node1.X, node1.Y), new TGIS_Point(node2.X, node2.Y));
		}
		else
		{
			List<TGIS_Point> points = link.GetPoints();
			if (points.Count > 1)
			{
				AppHelpers.SetShapePoints(shape, points.ToArray());
			}
		}
		link.SaveToShape(shape);
	}

	/// <summary>Rewrites a link's shape after its ends or bends moved.</summary>
	internal void RewriteLink(TGIS_Shape shape, TLink link)
	{
		if (shape == null || link == null)
		{
			return;
		}
		WriteLink(shape, link);
		linksRewritten = true;
	}

	/// <summary>Redraws the map after links were rewritten.</summary>
	internal void RedrawAfterLinkRewrites()
	{
		linksRewritten = false;
		mainForm.RefreshViewer();
	}

	/// <summary>
	/// Adds a shape for the model object to its layer and writes the object's fields to it
	/// (fields: the layer fields to write, all when null).
	/// </summary>
	internal void AddObjectShape(TGIS_LayerVector layer, int objType, TObject obj, List<PCSWMM.LyrProp.TField> fields)
	{
		if (layer == null || obj == null)
		{
			return;
		}
		if (obj is TNode node)
		{
			mainForm.LayerSync.UpdateNodeShape(layer, node, fields);
			return;
		}
		if (obj is PCSWMM.EPANET.TNode2 node2)
		{
			mainForm.LayerSync.UpdateEpanetNodeShape(layer, node2);
			return;
		}
		TGIS_Shape shape = null;
		if (obj is TLink link)
		{
			shape = link.CreateLinkShape(layer);
		}
		else if (obj is TSubcatch subcatch)
		{
			shape = subcatch.CreateShape(layer);
		}
		else if (obj is TBaseNode baseNode)
		{
			shape = baseNode.CreateShape(layer);
		}
		if (shape == null)
		{
			return;
		}
		shape = shape.MakeEditable();
		mainForm.LayerSync.ApplyShapeProperties(shape, fields);
		obj.WriteShapeFields(shape, fields);
		int index = mainForm.IsEpanetEngine() ? objType : objType - 3;
		mainForm.shapeNameIndexes[index].Register(shape, obj.ID);
	}

	internal void AddEntity(TGIS_LayerVector layer, int objType, TObject obj, List<PCSWMM.LyrProp.TField> fields)
	{
		AddObjectShape(layer, objType, obj, fields);
	}

	internal void WriteObject(TGIS_LayerVector layer, int objType, TObject obj, List<PCSWMM.LyrProp.TField> fields)
	{
		AddObjectShape(layer, objType, obj, fields);
	}

	/// <summary>Adds to the map the model layers of the project (input file path) that it does not show yet.</summary>
	internal void AddMissingModelLayers(string inputFilePath)
	{
		string[] layerNames = mainForm.GetLayerNames();
		for (int i = 0; i < layerNames.Length; i++)
		{
			if (mainForm.tgis_ViewerWnd_0.Get(layerNames[i]) != null)
			{
				continue;
			}
			if (mainForm.IsEpanetEngine())
			{
				AddEpanetLayer(i);
			}
			else
			{
				AddSwmmLayer(i);
			}
		}
	}

	/// <summary>Adds to the map the layer of a SWMM object type (layer index 0 to 9), filled from the model.</summary>
	internal void AddSwmmLayer(int layerIndex)
	{
		FieldCatalog.FieldDefinition[] fields = ProjectLayerSync.GetFieldDefinitions(layerIndex);
		PcswmmVectorLayer layer;
		switch (layerIndex)
		{
		case 0:
			layer = new SubcatchLayer(fields);
			break;
		case 1:
		case 2:
		case 3:
			layer = new NodeLayer(fields, layerIndex + 3, layerIndex);
			break;
		case 4:
			layer = new InfiltrationLayer(fields, layerIndex + 3, layerIndex);
			break;
		case 5:
		case 6:
		case 7:
		case 8:
		case 9:
			layer = new LinkLayer2(fields, layerIndex + 3, layerIndex);
			break;
		default:
			return;
		}
		mainForm.tgis_ViewerWnd_0.Add(layer);
	}

	/// <summary>Adds to the map the layer of an EPANET object group (0 to 2 nodes, 3 to 5 links), filled from the model.</summary>
	internal void AddEpanetLayer(int layerIndex)
	{
		FieldCatalog.FieldDefinition[] fields = ProjectLayerSync.GetFieldDefinitions(layerIndex);
		PcswmmVectorLayer layer;
		if (layerIndex >= 0 && layerIndex <= 2)
		{
			layer = new CurveLayer(fields, layerIndex);
		}
		else if (layerIndex >= 3 && layerIndex <= 5)
		{
			layer = new LinkLayer(fields, layerIndex);
		}
		else
		{
			return;
		}
		mainForm.tgis_ViewerWnd_0.Add(layer);
	}

	/// <summary>Adds to the subcatchment layer the runoff result fields it lacks.</summary>
	internal void AddRunoffResultFields(TGIS_LayerVector layer)
	{
		AddMissingFields(layer, RunoffReportFormat.GetFieldDefinitions());
	}

	/// <summary>Whether the layer has a field of that name.</summary>
	internal bool HasField(TGIS_LayerVector layer, string fieldName)
	{
		return layer != null && layer.FindField(fieldName) >= 0;
	}

	internal bool LayerHasField(TGIS_LayerVector layer, string fieldName)
	{
		return HasField(layer, fieldName);
	}

	/// <summary>Adds to the layer each of the fields it does not have yet.</summary>
	internal void AddMissingFields(TGIS_LayerVector layer, FieldCatalog.FieldDefinition[] fields)
	{
		if (layer != null && fields != null)
		{
			AddLackingFields(layer, LayerUtils.GetFieldIndexMap(layer), fields);
		}
	}

	/// <summary>Whether the subcatchment field is a parameter of the infiltration model (its index in FieldCatalog.INFILTRATION_METHODS).</summary>
	internal static bool IsInfiltrationParameter(int infiltrationModel, string fieldName)
	{
		FieldCatalog.FieldDefinition[] fields = FieldCatalog.GetSubcatchmentFields();
		foreach (int index in IndexSetHelper.GetInfiltrationModelFields(infiltrationModel))
		{
			if (string.Equals(fields[index].ShortName, fieldName, StringComparison.OrdinalIgnoreCase))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>Adds to the layer each of the fields it does not have yet (fieldIndexes: the layer's field names).</summary>
	internal static void AddLackingFields(TGIS_LayerVector layer, Dictionary<string, int> fieldIndexes, FieldCatalog.FieldDefinition[] fields)
	{
		foreach (FieldCatalog.FieldDefinition field in fields)
		{
			if (field == null)
			{
				continue;
			}
			string name = field.GetShapeFieldName();
			if (string.IsNullOrEmpty(name) || fieldIndexes.ContainsKey(name))
			{
				continue;
			}
			layer.AddField(name, field.LayerFieldType, field.FieldWidth, field.FieldDecimals);
			fieldIndexes[name] = fieldIndexes.Count;
		}
	}

	internal static void AddFields(TGIS_LayerVector layer, Dictionary<string, int> fieldIndexes, FieldCatalog.FieldDefinition[] fields)
	{
		AddLackingFields(layer, fieldIndexes, fields);
	}

	internal static void ExportVectorLayerToXML(TGIS_LayerVector layer, Dictionary<string, int> fieldIndexes, FieldCatalog.FieldDefinition[] fields)
	{
		AddLackingFields(layer, fieldIndexes, fields);
	}

	internal void AddFields(TGIS_LayerVector layer, FieldCatalog.FieldDefinition[] fields)
	{
		AddMissingFields(layer, fields);
	}

	/// <summary>Whether the layer field is one of the node inflow fields.</summary>
	internal static bool IsInflowField(string fieldName)
	{
		return FindByName(FieldCatalog.GetNodeInflowFields(), fieldName) >= 0;
	}

	/// <summary>The node inflow field with this caption.</summary>
	internal static bool FindInflowCaption(string caption, out int index)
	{
		index = FindByCaption(FieldCatalog.GetNodeInflowFields(), caption);
		return index >= 0;
	}

	/// <summary>The storage seepage field with this layer field name.</summary>
	internal static bool FindSeepageField(string fieldName, out int index)
	{
		index = FindByName(FieldCatalog.GetSeepageLossFields(), fieldName);
		return index >= 0;
	}

	/// <summary>The storage seepage field with this caption.</summary>
	internal static bool FindSeepageCaption(string caption, out int index)
	{
		index = FindByCaption(FieldCatalog.GetSeepageLossFields(), caption);
		return index >= 0;
	}

	private static int FindByName(FieldCatalog.FieldDefinition[] fields, string fieldName)
	{
		for (int i = 0; i < fields.Length; i++)
		{
			if (string.Equals(fields[i].GetShapeFieldName(), fieldName, StringComparison.OrdinalIgnoreCase))
			{
				return i;
			}
		}
		return -1;
	}

	private static int FindByCaption(FieldCatalog.FieldDefinition[] fields, string caption)
	{
		for (int i = 0; i < fields.Length; i++)
		{
			if (fields[i].CaptionText == caption)
			{
				return i;
			}
		}
		return -1;
	}
}

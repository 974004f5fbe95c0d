/*
 * Maps model nodes to point shapes and keeps inflow, RDII and treatment attributes in step in both
 * directions. BuildInflowIndexes splits the node inflow field catalogue into three offset maps.
 * FillCustomValues passes these maps with value arrays to SetDataFields to fill a shape from a
 * node, and ApplyFieldChange uses the same maps to route an edited field back to the node.
 * Treatment columns are matched through a static, lazily built name map and through the TE_
 * prefix. The field set depends on the object type, with extra columns for types 4 and 2.
 */
using System;
using System.Collections.Generic;
using PCSWMM;

internal class NodeLayer : TypedSwmmLayer
{
	/// <summary>
	/// Each of the three maps is case-insensitive and stores a field's offset within its own group,
	/// not its catalogue position.
	/// </summary>
	internal Dictionary<string, int> DirectInflowIndex;

	internal Dictionary<string, int> DryWeatherInflowIndex;

	internal Dictionary<string, int> RdiiInflowIndex;

	/// <summary>
	/// Shared by all node layers, this maps a model treatment name to a layer field name; it is
	/// built on first use and cleared by ResetTreatmentNameMap.
	/// </summary>
	private static Dictionary<string, string> treatmentFieldNames;

	internal static void ResetTreatmentNameMap()
	{
		treatmentFieldNames = null;
	}

	internal NodeLayer(FieldCatalog.FieldDefinition[] fieldDefinitions, int listIndex, int objectType)
		: base(fieldDefinitions, listIndex, objectType)
	{
		base.SupportedShapes = TatukGIS.NDK.TGIS_ShapeType.Point;
		base.DefaultShapeType = TatukGIS.NDK.TGIS_ShapeType.Point;
	}

	protected override void FillCustomValues(TatukGIS.NDK.TGIS_Shape shape, TObject obj, TatukGIS.NDK.TGIS_FieldList fields)
	{
		base.FillCustomValues(shape, obj, fields);
		if (obj is TNode)
		{
			TNode node = (TNode)obj;
			// RimElev is written straight onto the shape rather than into the fields list.
			MainForm.SetShapeAttribute(shape, "RimElev", node.GetRimElevation());
			SetFieldValue("Inflows", node.HasInflows() ? "YES" : "NO", fields);
			// The treatment flag column name comes from entry 6 of FieldCatalog.GetJunctionFields.
			string treatmentField = FieldCatalog.GetJunctionFields()[6].ShortName;
			SetFieldValue(treatmentField, (node.Treatment.Count > 0) ? "YES" : "NO", fields);
			SetDataFields(fields, DirectInflowIndex, GetDirectInflowValues(node));
			SetDataFields(fields, DryWeatherInflowIndex, GetDryWeatherInflowValues(node));
			SetDataFields(fields, RdiiInflowIndex, GetRdiiValues(node));
			FillTreatmentValues(node, fields);
		}
	}

	private void FillTreatmentValues(TNode node, TatukGIS.NDK.TGIS_FieldList fields)
	{
		if (node.Treatment.Count != 0)
		{
			// The map is built only once a node with at least one treatment entry is filled.
			if (treatmentFieldNames == null)
			{
				treatmentFieldNames = BuildTreatmentNameMap();
			}
			foreach (KeyValuePair<string, string> item in node.Treatment)
			{
				// Treatment entries whose name has no matching column are skipped.
				if (treatmentFieldNames.ContainsKey(item.Key))
				{
					treatmentFieldNames.TryGetValue(item.Key, out var value);
					SetFieldValue(value, item.Value, fields);
				}
			}
		}
	}

	private Dictionary<string, string> BuildTreatmentNameMap()
	{
		Dictionary<string, string> treatmentColumns = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		for (int i = 0; i < MainForm.gclass27_0.gclass38_2.Length; i++)
		{
			FieldCatalog.FieldDefinition definition = MainForm.gclass27_0.gclass38_2[i];
			// Add throws if two definitions share a ModelObjectName, ignoring case.
			treatmentColumns.Add(definition.ModelObjectName, definition.GetLayerFieldName());
		}
		return treatmentColumns;
	}

	private string[] GetDirectInflowValues(TNode node)
	{
		// Without a FLOW entry the values are 0, two blanks and 1; with one, Data positions 5, 6,
		// 1 and 4 are taken in that order.
		string[] values = new string[4] { "0", "", "", "1" };
		if (node.DXInflow.ContainsKey("FLOW"))
		{
			node.DXInflow.TryGetValue("FLOW", out var value);
			values[0] = value.Data[5];
			values[1] = value.Data[6];
			values[2] = value.Data[1];
			values[3] = value.Data[4];
		}
		return values;
	}

	private string[] GetDryWeatherInflowValues(TNode node)
	{
		// The defaults are 0 and four blanks; a FLOW entry supplies Data positions 1 through 5.
		string[] values = new string[5] { "0", "", "", "", "" };
		if (node.DWInflow.ContainsKey("FLOW"))
		{
			node.DWInflow.TryGetValue("FLOW", out var value);
			values[0] = value.Data[1];
			values[1] = value.Data[2];
			values[2] = value.Data[3];
			values[3] = value.Data[4];
			values[4] = value.Data[5];
		}
		return values;
	}

	private string[] GetRdiiValues(TNode node)
	{
		return new string[2]
		{
			node.IIGroup,
			node.IIArea.ToString()
		};
	}

	protected override void AddBaseFields()
	{
		base.AddBaseFields();
		AddFieldDefinitions(FieldCatalog.GetNodeInflowFields());
		AddFieldDefinitions(MainForm.gclass27_0.gclass38_2);
		// Seepage-loss columns are added only for object type 4.
		if (GetObjectType() == 4)
		{
			AddFieldDefinitions(FieldCatalog.GetSeepageLossFields());
		}
	}

	protected override void AddSpecificFields()
	{
		base.AddSpecificFields();
		if (MainForm.ModelBridge.ExportOptions.IsEnabled)
		{
			AddFieldDefinitions(EventAnalysis2.GetColumnDefinitions());
		}
		AddFieldDefinitions(HydraulicFields.GetDefinitions());
		if (GetObjectType() == 4)
		{
			AddFieldDefinitions(StorageReportFormat.GetFieldDefinitions());
		}
		if (GetObjectType() == 2)
		{
			AddFieldDefinitions(SwmmReportImporter.GetRunoffColumns());
			AddFieldDefinitions(MainForm.gclass27_0.gclass38_1);
		}
	}

	internal override void ApplyFieldChange(TatukGIS.NDK.TGIS_ShapeFieldChangeEventArgs args)
	{
		base.ApplyFieldChange(args);
		TatukGIS.NDK.TGIS_FieldInfo fieldInfo = FieldInfo(args.Id);
		// Checks run in order and only the first match is handled, so a TE_ field is reached only
		// if no inflow map claims its name.
		if (DirectInflowIndex.ContainsKey(fieldInfo.Name))
		{
			UpdateDirectInflow(args.Shape, fieldInfo.Name);
		}
		else if (DryWeatherInflowIndex.ContainsKey(fieldInfo.Name))
		{
			UpdateDryWeatherInflow(args.Shape, fieldInfo.Name);
		}
		else if (RdiiInflowIndex.ContainsKey(fieldInfo.Name))
		{
			UpdateRdiiInflow(args.Shape, fieldInfo.Name);
		}
		else if (fieldInfo.Name.StartsWith("TE_"))
		{
			UpdateTreatment(args.Shape, fieldInfo.Name);
		}
		else if (fieldInfo.Name == "X")
		{
			if (FindObject(args.Shape) is TNode node)
			{
				node.X = AppHelpers.ToDoubleOrZero(args.Shape.GetField("X"));
			}
		}
		else if (fieldInfo.Name == "Y" && FindObject(args.Shape) is TNode node2)
		{
			node2.Y = AppHelpers.ToDoubleOrZero(args.Shape.GetField("Y"));
		}
	}

	internal override bool IsDefinedField(string fieldName)
	{
		if (DirectInflowIndex.ContainsKey(fieldName))
		{
			return true;
		}
		if (DryWeatherInflowIndex.ContainsKey(fieldName))
		{
			return true;
		}
		if (RdiiInflowIndex.ContainsKey(fieldName))
		{
			return true;
		}
		// Any name starting with TE_ (matched case-sensitively) counts as defined, whether or not
		// a treatment column by that name exists.
		if (fieldName.StartsWith("TE_"))
		{
			return true;
		}
		return base.IsDefinedField(fieldName);
	}

	private void UpdateDirectInflow(TatukGIS.NDK.TGIS_Shape shape, string fieldName)
	{
		DirectInflowIndex.TryGetValue(fieldName, out var _);
		if (FindObject(shape) is TNode node)
		{
			// The node rereads its inflow data from the whole shape, so which direct-inflow field
			// changed does not matter here.
			node.ReadInflowFields(shape);
		}
	}

	private void UpdateDryWeatherInflow(TatukGIS.NDK.TGIS_Shape shape, string fieldName)
	{
		DryWeatherInflowIndex.TryGetValue(fieldName, out var _);
		if (FindObject(shape) is TNode node)
		{
			node.ReadInflowFields(shape);
		}
	}

	private void UpdateRdiiInflow(TatukGIS.NDK.TGIS_Shape shape, string fieldName)
	{
		RdiiInflowIndex.TryGetValue(fieldName, out var value);
		if (FindObject(shape) is TNode node)
		{
			// Offset 0 is the group text and any other offset is the numeric area; for example,
			// catalogue position 10 has offset 1 and sets IIArea.
			if (value == 0)
			{
				node.IIGroup = AppHelpers.GetShapeFieldString(shape, fieldName);
			}
			else
			{
				node.IIArea = AppHelpers.ToDoubleOrZero(shape.GetField(fieldName));
			}
			node.ReadInflowFields(shape);
		}
	}

	private void UpdateTreatment(TatukGIS.NDK.TGIS_Shape shape, string fieldName)
	{
		for (int i = 0; i < MainForm.gclass27_0.gclass38_2.Length; i++)
		{
			FieldCatalog.FieldDefinition definition = MainForm.gclass27_0.gclass38_2[i];
			// Skips a definition whose layer field name differs (trimmed, ignoring case) or a
			// shape with no node; the first match updates the node and ends the scan.
			if (!AppHelpers.EqualsIgnoreCaseTrimmed(definition.GetLayerFieldName(), fieldName) || !(FindObject(shape) is TNode node))
			{
				continue;
			}
			node.SetTreatment(definition.ModelObjectName, AppHelpers.GetShapeFieldString(shape, fieldName));
			node.WriteTreatmentFlag(shape);
			break;
		}
	}

	protected override void InitializeFieldIndexes()
	{
		base.InitializeFieldIndexes();
		BuildInflowIndexes();
	}

	private void BuildInflowIndexes()
	{
		DirectInflowIndex = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
		DryWeatherInflowIndex = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
		RdiiInflowIndex = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
		// Catalogue positions 0-3 go to direct inflow, 4-8 to dry weather (offset i-4) and 9
		// onward to RDII (offset i-9); for example, position 6 becomes dry-weather offset 2.
		for (int i = 0; i < FieldCatalog.GetNodeInflowFields().Length; i++)
		{
			string fieldName = FieldCatalog.GetNodeInflowFields()[i].GetLayerFieldName();
			if (i < 4)
			{
				DirectInflowIndex.Add(fieldName, i);
			}
			else if (i < 9)
			{
				DryWeatherInflowIndex.Add(fieldName, i - 4);
			}
			else
			{
				RdiiInflowIndex.Add(fieldName, i - 9);
			}
		}
	}
}

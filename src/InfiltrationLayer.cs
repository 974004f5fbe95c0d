/*
 * Extends the node layer with seepage-loss columns and optional polygon geometry.
 * InfiltrationIndex is rebuilt after the inherited indexes and maps each seepage-loss layer field
 * name to a position. That position is used both to copy node.InfilData into a shape's fields and
 * to write an edited field back into InfilData. Nodes flagged as polygons get polygon shapes, and
 * SaveShapeToNode pushes an edited polygon's position back into the model node and its links.
 */
using System;
using System.Collections.Generic;
using PCSWMM;

internal class InfiltrationLayer : NodeLayer
{
	/// <summary>
	/// Case-insensitive map from a layer field name to its position in GetSeepageLossFields, used
	/// as the index into node.InfilData.
	/// </summary>
	internal Dictionary<string, int> InfiltrationIndex;

	internal InfiltrationLayer(FieldCatalog.FieldDefinition[] fieldDefinitions, int listIndex, int objectType)
		: base(fieldDefinitions, listIndex, objectType)
	{
		// Polygons are allowed only when IsSwmmVersionAtLeast returns true; otherwise the layer
		// stays point-only.
		SetPolygonShapeTypes(AppContext.MainForm.IsSwmmVersionAtLeast());
		FormMain.ApplyGreenMarkerAreaStyle(base.Params);
	}

	internal void SaveShapeToNode(TatukGIS.NDK.TGIS_Shape shape)
	{
		if (shape is TatukGIS.NDK.TGIS_ShapePolygon)
		{
			string name = ShapeExtensions.GetName(shape);
			FormMain formMain = AppContext.MainForm;
			// Nothing happens if there is no project or no node with the shape's name in list 7.
			TNode node = formMain.GetProject()?.GetNodeInList(7, name);
			if (node != null)
			{
				node.SyncPositionFromShape(shape);
				// Every connected link is realigned after the node moves, so the link ends follow
				// it.
				for (int i = 0; i < node.Links.Count; i++)
				{
					node.Links[i].AlignToNodes();
				}
				formMain.RefreshViewer();
			}
		}
	}

	internal void SetPolygonShapeTypes(bool usePolygons)
	{
		if (usePolygons)
		{
			base.SupportedShapes = TatukGIS.NDK.TGIS_ShapeType.Point | TatukGIS.NDK.TGIS_ShapeType.Polygon;
			base.DefaultShapeType = TatukGIS.NDK.TGIS_ShapeType.Point | TatukGIS.NDK.TGIS_ShapeType.Polygon;
		}
		else
		{
			base.SupportedShapes = TatukGIS.NDK.TGIS_ShapeType.Point;
			base.DefaultShapeType = TatukGIS.NDK.TGIS_ShapeType.Point;
		}
	}

	protected override void FillCustomValues(TatukGIS.NDK.TGIS_Shape shape, TObject obj, TatukGIS.NDK.TGIS_FieldList fields)
	{
		base.FillCustomValues(shape, obj, fields);
		if (obj is TNode node)
		{
			SetDataFields(fields, InfiltrationIndex, node.InfilData);
		}
	}

	internal override void ApplyFieldChange(TatukGIS.NDK.TGIS_ShapeFieldChangeEventArgs args)
	{
		base.ApplyFieldChange(args);
		TatukGIS.NDK.TGIS_FieldInfo fieldInfo = FieldInfo(args.Id);
		if (InfiltrationIndex.ContainsKey(fieldInfo.Name))
		{
			UpdateInfiltrationValue(args.Shape, fieldInfo.Name);
		}
	}

	internal override bool IsDefinedField(string fieldName)
	{
		if (InfiltrationIndex.ContainsKey(fieldName))
		{
			return true;
		}
		return base.IsDefinedField(fieldName);
	}

	private void UpdateInfiltrationValue(TatukGIS.NDK.TGIS_Shape shape, string fieldName)
	{
		// Only reached after ContainsKey has succeeded, so the position looked up here is valid.
		InfiltrationIndex.TryGetValue(fieldName, out var value);
		if (FindObject(shape) is TNode node)
		{
			node.InfilData[value] = AppHelpers.GetShapeFieldString(shape, fieldName);
		}
	}

	protected override void InitializeFieldIndexes()
	{
		base.InitializeFieldIndexes();
		BuildInfiltrationIndex();
	}

	private void BuildInfiltrationIndex()
	{
		InfiltrationIndex = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
		for (int i = 0; i < FieldCatalog.GetSeepageLossFields().Length; i++)
		{
			// Dictionary.Add throws if two seepage-loss fields share a layer name, ignoring case.
			InfiltrationIndex.Add(FieldCatalog.GetSeepageLossFields()[i].GetLayerFieldName(), i);
		}
	}

	protected override TatukGIS.NDK.TGIS_Shape CreatePointShape(TObject obj)
	{
		if (obj is TNode node && node.IsPolygon)
		{
			TatukGIS.NDK.TGIS_Shape shape = new TatukGIS.NDK.TGIS_ShapePolygon();
			node.WriteGeometry(shape);
			return shape;
		}
		return base.CreatePointShape(obj);
	}
}

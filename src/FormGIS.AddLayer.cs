/*
 * Builds a polygon vector layer from the rows of a SQLite query. LoadTable buffers the reader into
 * a DataTable, and AddShapesFromTable later turns each row's Geo_Data blob into a polygon and
 * copies the row's other columns into that shape's fields. The caption and name depend on whether
 * the field array passed in is the one MeshBuilder.NodeFields returns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using TatukGIS.NDK;

internal class SubcatchmentLayer : PcswmmVectorLayer
{
	/// <summary>
	/// Set only by LoadTable; while it is null or empty, AddShapesFromTable adds nothing.
	/// </summary>
	private DataTable table;

	internal SubcatchmentLayer(FieldCatalog.FieldDefinition[] fields, ProjectFile project)
		: base(fields, -1, -1, project)
	{
		// Arrays compare by reference here, so any other array, even one with equal contents,
		// takes the ARM branch.
		if (fields == MeshBuilder.NodeFields())
		{
			base.Name = (base.Path = (base.Caption = "2D cells"));
		}
		else
		{
			base.Name = (base.Path = "ARM Subcatchments");
			base.Caption = ArmLayerController.savedLayerName;
		}
		base.SupportedShapes = TGIS_ShapeType.Polygon;
		base.DefaultShapeType = TGIS_ShapeType.Polygon;
	}

	protected override void AddSpecificFields()
	{
		base.AddSpecificFields();
		AddFieldDefinitions(MainForm.GetMeshBuilder().gclass38_9);
	}

	protected override void AddShapesFromTable(Dictionary<string, int> firstIndexMap, Dictionary<string, int> secondIndexMap)
	{
		if (table == null || table.Rows.Count == 0)
		{
			return;
		}
		if (!TryGetGeometryColumn(out var geometryColumn))
		{
			return;
		}
		ProgressCounter progress = new ProgressCounter(string.Format(Localizer2.GetLocalizedString("2643"), base.Name), table.Rows.Count, false);
		for (int i = 0; i < table.Rows.Count; i++)
		{
			// Field copying and progress happen only for rows where AddShape returns a shape.
			cursorUdf[0].currShape = AddShape(CreatePolygon(table.Rows[i].ItemArray[geometryColumn]));
			if (cursorUdf[0].currShape != null)
			{
				SetShapeFields(cursorUdf[0].currShape, i, geometryColumn, secondIndexMap, firstIndexMap);
				progress.Increment(1);
			}
		}
		progress.Finish();
	}

	private void SetShapeFields(TGIS_Shape shape, int rowIndex, int geometryColumn, Dictionary<string, int> firstIndexMap, Dictionary<string, int> secondIndexMap)
	{
		TGIS_FieldList fieldList = CopyFieldValues();
		AppHelpers.SetPrivateFieldValue(shape, "mappedFields", typeof(TGIS_Shape), fieldList);
		// Every column except the geometry column is copied, by its column name, into the shape's
		// field list.
		for (int i = 0; i < table.Columns.Count; i++)
		{
			if (i != geometryColumn)
			{
				SetFieldValue(table.Columns[i].ColumnName, table.Rows[rowIndex].ItemArray[i], fieldList);
			}
		}
		string name = ((shape != null) ? ShapeExtensions.GetName(shape) : null);
		SetFieldValuesFor(name, firstIndexMap, secondIndexMap, fieldList);
	}

	private TGIS_Shape CreatePolygon(object value)
	{
		if (value is byte[] data)
		{
			List<TGIS_Point>[] rings = ReadRings(data);
			TGIS_ShapePolygon polygon = new TGIS_ShapePolygon(null, null, false, -1L, null, TGIS_DimensionType.XYZ);
			AppHelpers.SetShapeParts(polygon, rings);
			return polygon;
		}
		return null;
	}

	/// <summary>
	/// The blob is a sequence of rings, each an Int32 point count followed by that many X,Y double
	/// pairs in BinaryReader's little-endian order. For example, 52 bytes hold one ring: a count of
	/// 3 and then 3×16 bytes of coordinates. A blob that ends partway through a ring throws
	/// EndOfStreamException.
	/// </summary>
	private List<TGIS_Point>[] ReadRings(byte[] data)
	{
		List<List<TGIS_Point>> list = new List<List<TGIS_Point>>();
		using (MemoryStream memoryStream = new MemoryStream(data))
		{
			using (BinaryReader binaryReader = new BinaryReader(memoryStream))
			{
				while (binaryReader.BaseStream.Position < binaryReader.BaseStream.Length)
				{
					int num = binaryReader.ReadInt32();
					List<TGIS_Point> ring = new List<TGIS_Point>();
					for (int i = 0; i < num; i++)
					{
						double x = binaryReader.ReadDouble();
						double y = binaryReader.ReadDouble();
						TGIS_Point item = new TGIS_Point(x, y);
						ring.Add(item);
					}
					list.Add(ring);
				}
			}
		}
		return list.ToArray();
	}

	private bool TryGetGeometryColumn(out int columnIndex)
	{
		int i;
		// Finds the first column named exactly Geo_Data, compared case-sensitively.
		for (i = 0; i < table.Columns.Count && table.Columns[i].ColumnName != "Geo_Data"; i++)
		{
		}
		if (i == table.Columns.Count)
		{
			columnIndex = -1;
			return false;
		}
		columnIndex = i;
		return true;
	}

	internal void LoadTable(SQLiteDataReader reader)
	{
		// Replaces any earlier table, so each call discards the previous rows.
		table = new DataTable();
		table.Load(reader);
	}
}

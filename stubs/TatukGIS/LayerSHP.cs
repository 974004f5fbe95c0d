// Stand-in for the TatukGIS engine (TatukGIS.NDK): the shapefile layer. Opening reads the shapes
// (parts and points) and the attribute fields of the .shp/.shx/.dbf files; importing into it and
// saving write them. Reading and writing are handed on to NetTopologySuite.IO.Esri.Shapefile.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO.Esri;
using NetTopologySuite.IO.Esri.Dbf;
using NetTopologySuite.IO.Esri.Dbf.Fields;
using NetTopologySuite.IO.Esri.Shapefiles.Readers;
using NetTopologySuite.IO.Esri.Shapefiles.Writers;

namespace TatukGIS.NDK
{
	/// <summary>
	/// Opening clears the layer and reads the file through NetTopologySuite, skipping invalid
	/// shapes. The file's shape type becomes the default, every field but GIS_UID is added, and
	/// each record becomes a shape with its parts and values; the layer then recalculates its
	/// extent and is marked unmodified. Importing sets the default type from the argument or
	/// source, then saves. Saving writes only when Path is set: names are cut to ten characters and
	/// suffixed until unique ("Elevation_1", "Elevation_2" become "Elevation_", "Elevation1"), a
	/// fieldless layer gets GIS_UID, and only shapes of the file's type, or one-point shapes in a
	/// point file, are written.
	/// </summary>
	public class TGIS_LayerSHP : TGIS_LayerVector
	{
		/// <summary>
		/// A shapefile holds one shape type: once its default type is set, it supports that one, and
		/// MultiPatch, the type (number 16) the program asks its 2D line layers for.
		/// </summary>
		public override TGIS_ShapeType SupportedShapes
		{
			get { return DefaultShapeType == TGIS_ShapeType.Unknown ? base.SupportedShapes : DefaultShapeType | (base.SupportedShapes & TGIS_ShapeType.MultiPatch); }
			set { base.SupportedShapes = value; }
		}

		protected override void setUp()
		{
			if (string.IsNullOrEmpty(Path) || !File.Exists(Path))
			{
				return;
			}
			Clear();
			using (ShapefileReader reader = Shapefile.OpenRead(Path, new ShapefileReaderOptions { GeometryBuilderMode = GeometryBuilderMode.IgnoreInvalidShapes }))
			{
				TGIS_ShapeType type = ToShapeType(reader.ShapeType);
				DefaultShapeType = type;
				foreach (DbfField field in reader.Fields)
				{
					// The writer's placeholder for a layer with no fields: the engine's own id, no field.
					if (string.Equals(field.Name, "GIS_UID", StringComparison.OrdinalIgnoreCase))
					{
						continue;
					}
					AddField(field.Name, ToFieldType(field), field.Length, field.NumericScale);
				}
				while (reader.Read())
				{
					TGIS_Shape shape = CreateShape(type);
					TGIS_Shape read = NtsGeometry.ToShape(reader.Geometry);
					if (read != null)
					{
						shape.parts.AddRange(read.parts);
					}
					foreach (DbfField field in reader.Fields)
					{
						shape.values[field.Name] = field.Value;
					}
				}
			}
			RecalcExtent();
			FIsModified = false;
		}

		public override void ImportLayerEx(TGIS_LayerVector source, TGIS_Extent extent, TGIS_ShapeType type, string scope, TGIS_Shape shape, string de9im, bool truncated)
		{
			base.ImportLayerEx(source, extent, type, scope, shape, de9im, truncated);
			if (type != TGIS_ShapeType.Unknown)
			{
				DefaultShapeType = type;
			}
			else if (DefaultShapeType == TGIS_ShapeType.Unknown && source != null)
			{
				DefaultShapeType = source.DefaultShapeType;
			}
			SaveData();
		}

		/// <summary>Writes the shapes of the layer's kind and the fields to the files at Path.</summary>
		public override void SaveData()
		{
			if (!string.IsNullOrEmpty(Path))
			{
				Write();
			}
			base.SaveData();
		}

		private void Write()
		{
			TGIS_ShapeType type = DefaultShapeType;
			if (type == TGIS_ShapeType.Unknown && Items.Count > 0)
			{
				type = Items[0].ShapeType;
			}
			ShapeType fileType = ToFileType(type);
			List<DbfField> dbfFields = new List<DbfField>();
			List<string> names = new List<string>();
			HashSet<string> used = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			foreach (TGIS_FieldInfo info in Fields)
			{
				if (info.Deleted)
				{
					continue;
				}
				string name = info.Name.Length > 10 ? info.Name.Substring(0, 10) : info.Name;
				for (int i = 1; !used.Add(name); i++)
				{
					string suffix = i.ToString(CultureInfo.InvariantCulture);
					name = (info.Name.Length > 10 - suffix.Length ? info.Name.Substring(0, 10 - suffix.Length) : info.Name) + suffix;
				}
				dbfFields.Add(ToDbfField(name, info));
				names.Add(info.Name);
			}
			if (dbfFields.Count == 0)
			{
				dbfFields.Add(new DbfNumericInt64Field("GIS_UID"));
				names.Add("GIS_UID");
			}
			using (ShapefileWriter writer = Shapefile.OpenWrite(Path, new ShapefileWriterOptions(fileType, dbfFields.ToArray())))
			{
				foreach (TGIS_Shape item in Items)
				{
					// A multipoint of one point (as the program makes its point shapes) is a point record.
					if (item.IsDeleted || (ToFileType(item.ShapeType) != fileType && !(fileType == ShapeType.Point && item.GetNumPoints() == 1)))
					{
						continue;
					}
					writer.Geometry = NtsGeometry.ToGeometry(item, false);
					for (int i = 0; i < dbfFields.Count; i++)
					{
						SetValue(dbfFields[i], item.GetField(names[i]));
					}
					writer.Write();
				}
			}
		}

		private static DbfField ToDbfField(string name, TGIS_FieldInfo info)
		{
			switch (info.FieldType)
			{
				case TGIS_FieldType.Number:
				case TGIS_FieldType.Float:
					int decimals = Math.Max(0, Math.Min(info.Decimal, 15));
					int width = Math.Min(Math.Max(info.Width, decimals + 3), 19);
					return new DbfNumericDoubleField(name, width, decimals);
				case TGIS_FieldType.Boolean:
					return new DbfLogicalField(name);
				case TGIS_FieldType.Date:
					return new DbfDateField(name);
				default:
					return new DbfCharacterField(name, Math.Max(1, Math.Min(info.Width, 254)));
			}
		}

		private static void SetValue(DbfField field, object value)
		{
			bool none = value == null || value is DBNull || (value is string text && text.Length == 0 && !(field is DbfCharacterField));
			if (field is DbfNumericDoubleField number)
			{
				double parsed;
				number.NumericValue = !none && double.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out parsed) ? parsed : (double?)null;
			}
			else if (field is DbfNumericInt64Field integer)
			{
				integer.NumericValue = none ? (long?)null : Convert.ToInt64(value, CultureInfo.InvariantCulture);
			}
			else if (field is DbfLogicalField logical)
			{
				logical.LogicalValue = none ? (bool?)null : Convert.ToBoolean(value, CultureInfo.InvariantCulture);
			}
			else if (field is DbfDateField date)
			{
				date.DateValue = none ? (DateTime?)null : Convert.ToDateTime(value, CultureInfo.InvariantCulture);
			}
			else
			{
				((DbfCharacterField)field).StringValue = none ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
			}
		}

		private static TGIS_FieldType ToFieldType(DbfField field)
		{
			switch (field.FieldType)
			{
				case DbfType.Numeric: return TGIS_FieldType.Number;
				case DbfType.Float: return TGIS_FieldType.Float;
				case DbfType.Logical: return TGIS_FieldType.Boolean;
				case DbfType.Date: return TGIS_FieldType.Date;
				default: return TGIS_FieldType.String;
			}
		}

		private static TGIS_ShapeType ToShapeType(ShapeType type)
		{
			switch (type)
			{
				case ShapeType.Point: case ShapeType.PointM: case ShapeType.PointZM: return TGIS_ShapeType.Point;
				case ShapeType.MultiPoint: case ShapeType.MultiPointM: case ShapeType.MultiPointZM: return TGIS_ShapeType.MultiPoint;
				case ShapeType.PolyLine: case ShapeType.PolyLineM: case ShapeType.PolyLineZM: return TGIS_ShapeType.Arc;
				case ShapeType.Polygon: case ShapeType.PolygonM: case ShapeType.PolygonZM: return TGIS_ShapeType.Polygon;
				default: return TGIS_ShapeType.Unknown;
			}
		}

		/// <summary>The file's kind for a kind of shape (the layer's kind may hold several flags).</summary>
		private static ShapeType ToFileType(TGIS_ShapeType type)
		{
			if ((type & TGIS_ShapeType.Polygon) != 0)
			{
				return ShapeType.Polygon;
			}
			if ((type & TGIS_ShapeType.Arc) != 0)
			{
				return ShapeType.PolyLine;
			}
			if ((type & TGIS_ShapeType.MultiPoint) != 0)
			{
				return ShapeType.MultiPoint;
			}
			return ShapeType.Point;
		}
	}
}

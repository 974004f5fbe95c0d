// Stand-in for the TatukGIS engine (TatukGIS.NDK): points, extents, colours, point lists and the
// enumerations. Only what the program calls.
using System;
using System.Collections;
using System.Collections.Generic;

namespace TatukGIS.NDK
{
	public struct TGIS_Point
	{
		public double X;
		public double Y;

		public TGIS_Point(double x, double y)
		{
			X = x;
			Y = y;
		}

		public override string ToString()
		{
			return X + " " + Y;
		}
	}

	public struct TGIS_Point3D
	{
		public double X;
		public double Y;
		public double Z;
		public double M;

		public TGIS_Point3D(double x, double y, double z)
		{
			X = x;
			Y = y;
			Z = z;
			M = 0.0;
		}

		public TGIS_Point3D(double x, double y, double z, double m)
		{
			X = x;
			Y = y;
			Z = z;
			M = m;
		}
	}

	public struct TGIS_Extent
	{
		public double XMin;
		public double YMin;
		public double XMax;
		public double YMax;

		public TGIS_Extent(double xmin, double ymin, double xmax, double ymax)
		{
			XMin = xmin;
			YMin = ymin;
			XMax = xmax;
			YMax = ymax;
		}

		public override string ToString()
		{
			return XMin + " " + YMin + " " + XMax + " " + YMax;
		}
	}

	public struct TGIS_Extent3D
	{
		public double XMin;
		public double YMin;
		public double ZMin;
		public double MMin;
		public double XMax;
		public double YMax;
		public double ZMax;
		public double MMax;
	}

	/// <summary>A colour kept as one ARGB number.</summary>
	public struct TGIS_Color
	{
		public uint ARGB;

		public byte A => (byte)(ARGB >> 24);
		public byte R => (byte)(ARGB >> 16);
		public byte G => (byte)(ARGB >> 8);
		public byte B => (byte)ARGB;

		public static TGIS_Color FromARGB(uint argb)
		{
			return new TGIS_Color { ARGB = argb };
		}

		public static TGIS_Color FromARGB(int a, int r, int g, int b)
		{
			return FromARGB(((uint)(byte)a << 24) | ((uint)(byte)r << 16) | ((uint)(byte)g << 8) | (byte)b);
		}

		public static TGIS_Color FromRGB(int r, int g, int b)
		{
			return FromARGB(255, r, g, b);
		}

		public static TGIS_Color FromRGB(uint rgb)
		{
			return FromARGB(0xFF000000u | rgb);
		}

		public static TGIS_Color Black => FromRGB(0, 0, 0);
		public static TGIS_Color White => FromRGB(255, 255, 255);
		public static TGIS_Color Red => FromRGB(255, 0, 0);
		public static TGIS_Color Lime => FromRGB(0, 255, 0);
		public static TGIS_Color Green => FromRGB(0, 128, 0);
		public static TGIS_Color Blue => FromRGB(0, 0, 255);
		public static TGIS_Color Yellow => FromRGB(255, 255, 0);
		public static TGIS_Color Fuchsia => FromRGB(255, 0, 255);
		public static TGIS_Color Gray => FromRGB(128, 128, 128);
		public static TGIS_Color Silver => FromRGB(192, 192, 192);
		public static TGIS_Color Maroon => FromRGB(128, 0, 0);
		public static TGIS_Color Navy => FromRGB(0, 0, 128);
		public static TGIS_Color Olive => FromRGB(128, 128, 0);
		public static TGIS_Color Purple => FromRGB(128, 0, 128);
		public static TGIS_Color Teal => FromRGB(0, 128, 128);
		public static TGIS_Color None => FromARGB(0u);
		/// <summary>Marks a colour taken from the render settings.</summary>
		public static TGIS_Color RenderColor => FromARGB(0x00FFFFFEu);

		public static bool operator ==(TGIS_Color a, TGIS_Color b)
		{
			return a.ARGB == b.ARGB;
		}

		public static bool operator !=(TGIS_Color a, TGIS_Color b)
		{
			return a.ARGB != b.ARGB;
		}

		public override bool Equals(object obj)
		{
			return obj is TGIS_Color c && c.ARGB == ARGB;
		}

		public override int GetHashCode()
		{
			return (int)ARGB;
		}
	}

	/// <summary>A list of points, as returned by crossing searches.</summary>
	public class TGIS_PointList : TatukGIS.RTL.TObjectList<object>
	{
		public new TGIS_Point this[int index]
		{
			get { return (TGIS_Point)base[index]; }
			set { base[index] = value; }
		}

		public new TGIS_Point get_Items(int index)
		{
			return (TGIS_Point)this[index];
		}
	}

	public enum TGIS_BrushStyle
	{
		Solid,
		Clear,
		Horizontal,
		Vertical,
		FDiagonal,
		BDiagonal,
		Cross,
		DiagCross,
		gisBrushStyleClear = Clear,
		gisBrushStyleSolid = Solid
	}

	public enum TGIS_ChartStyle
	{
		Bar,
		Pie,
		gisChartBars = Bar
	}

	public enum TGIS_ContourGeneratorMode
	{
		Lines,
		LinesClosed,
		Polygons,
		SinglePolygons
	}

	public enum TGIS_DimensionType
	{
		XY,
		XYZ,
		XYM,
		XYZM
	}

	public enum TGIS_EditorMode
	{
		Edit,
		Grab
	}

	public enum TGIS_EditorSnapType
	{
		None,
		Shape,
		LayerSnap,
		ExternalSnap
	}

	public enum TGIS_FieldType
	{
		String,
		Number,
		Float,
		Boolean,
		Date,
		gisFieldTypeBoolean = Boolean,
		gisFieldTypeDate = Date,
		gisFieldTypeFloat = Float,
		gisFieldTypeNumber = Number
	}

	public enum TGIS_FileType
	{
		Any,
		Vector,
		LayerProject,
		Writable
	}

	[Flags]
	public enum TGIS_FontStyle
	{
		Regular = 0,
		Bold = 1,
		Italic = 2,
		Underline = 4,
		StrikeOut = 8
	}

	public enum TGIS_LabelAlignment
	{
		Center,
		Follow,
		LeftJustify,
		RightJustify,
		Single
	}

	public enum TGIS_LabelLocationType
	{
		Center
	}

	[Flags]
	public enum TGIS_LabelPosition
	{
		None = 0,
		UpLeft = 1,
		UpCenter = 2,
		UpRight = 4,
		MiddleLeft = 8,
		MiddleCenter = 16,
		MiddleRight = 32,
		DownLeft = 64,
		DownCenter = 128,
		DownRight = 256,
		Undefined = 2048
	}

	public enum TGIS_LineCap
	{
		Flat,
		Round,
		Square
	}

	public enum TGIS_LineJoin
	{
		Bevel,
		Miter,
		Round
	}

	public enum TGIS_Lock
	{
		None,
		Internal,
		Extent,
		Projection
	}

	public enum TGIS_MarkerStyle
	{
		Box,
		Circle,
		Cross,
		DiagCross,
		TriangleUp,
		TriangleDown,
		TriangleLeft,
		TriangleRight
	}

	public enum TGIS_MultiUser
	{
		Default
	}

	public enum TGIS_PenStyle
	{
		Solid,
		Dash,
		Dot,
		DashDot,
		DashDotDot,
		Clear,
		gisPenStyleClear = Clear,
		gisPenStyleSolid = Solid
	}

	public enum TGIS_PointCloudAssignment
	{
		ElevationMainZZtolerance,
		ElevationMinMaxZ,
		ElevationPercentZIntervals,
		IntensityPointCloudPoints,
		Lanes,
		LidarPointCloudClassification,
		LidarPointCloudPoints,
		LidarPointCloudReturnNumber,
		LidarPointCloudScanAngle
	}

	public enum TGIS_PolynomialOrder
	{
		First
	}

	[Flags]
	public enum TGIS_ShapeType
	{
		Unknown = 0,
		Point = 1,
		MultiPoint = 2,
		Arc = 4,
		Polygon = 8,
		MultiPatch = 16,
		Complex = 32,
		Null = 64,
		Region = 128
	}

	public enum TGIS_TopologyCombineType
	{
		Difference,
		Intersection,
		Union
	}

	public enum TGIS_VectorToGridCoordinate
	{
		None
	}

	public enum TGIS_ViewerMode
	{
		Select,
		Drag,
		Zoom,
		ZoomEx,
		Edit,
		Digitize,
		Pan,
		UserDefined
	}

	public enum TGIS_WindingRule
	{
		None
	}
}

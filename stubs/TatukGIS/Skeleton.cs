// Stand-in for the TatukGIS engine: temporary skeleton.
using System;
namespace TatukGIS.NDK
{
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

	public enum TGIS_ShapeType
	{
		Unknown,
		Point,
		MultiPoint,
		Arc,
		Polygon,
		MultiPatch,
		Complex,
		Null,
		Region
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

	public class TGIS_LayerVector
	{
	}

	public class TGIS_Shape
	{
	}

	public struct TGIS_Point
	{
	}

	public class TGIS_Layer
	{
	}

	public class TGIS_Utils
	{
	}

	public struct TGIS_Extent
	{
	}

	public class TGIS_LayerPixel
	{
	}

	public class TGIS_ShapeArc
	{
	}

	public class TGIS_ShapePolygon
	{
	}

	public struct TGIS_Color
	{
	}

	public class TGIS_CSCoordinateSystem
	{
	}

	public class TGIS_FieldInfo
	{
	}

	public class TGIS_ParamsSectionVector
	{
	}

	public class TGIS_Topology
	{
	}

	public class TGIS_ParamsFeature
	{
	}

	public interface IGIS_Viewer
	{
	}

	public class TGIS_RendererAbstract
	{
	}

	public class TGIS_CSUnknownCoordinateSystem
	{
	}

	public class TGIS_CSProjectedCoordinateSystem
	{
	}

	public class TGIS_CSGeographicCoordinateSystem
	{
	}

	public class TGIS_PointList
	{
	}

	public class TGIS_Bitmap
	{
	}

	public class TGIS_LayerCompoundVector
	{
	}

	public class TGIS_FieldList
	{
	}

	public struct TGIS_Point3D
	{
	}

	public class TGIS_ShapePoint
	{
	}

	public class TGIS_LayerWebTiles
	{
	}

	public class TGIS_LayerSqlGpkgSqlite
	{
	}

	public class TGIS_LayerSHP
	{
	}

	public class TGIS_CSFactory
	{
	}

	public class TGIS_Font
	{
	}

	public class TGIS_LayerAbstract
	{
	}

	public class TGIS_CSAbstract
	{
	}

	public class TGIS_Tokenizer
	{
	}

	public delegate void TGIS_LayerEvent(object sender, TGIS_LayerEventArgs e);

	public class TGIS_Pen
	{
	}

	public class TGIS_ParamsSectionPixel
	{
	}

	public class TGIS_LayerKML
	{
	}

	public class TGIS_LayerWFS
	{
	}

	public class TGIS_LayerFGDB
	{
	}

	public class TGIS_LayerDelaunay
	{
	}

	public class TGIS_LayerDXF
	{
	}

	public class TGIS_ShapeFieldChangeEventArgs
	{
	}

	public class TGIS_LayerVectorEnumerator
	{
	}

	public class TGIS_CSUnits
	{
	}

	public class TGIS_VectorToGridAbstract
	{
	}

	public class TGIS_SemivarianceAbstract
	{
	}

	public class TGIS_SelectedShapeList
	{
	}

	public class TGIS_LayerWMTS
	{
	}

	public class TGIS_LayerInfo
	{
	}

	public class TGIS_LayerFLT
	{
	}

	public class TGIS_CSProjectedCoordinateSystemList
	{
	}

	public class TGIS_PixelItem
	{
	}

	public class TGIS_LayerEventArgs
	{
	}

	public class TGIS_LayerAbstractList
	{
	}

	public class TGIS_FileWCS
	{
	}

	public class TGIS_ContourGenerator
	{
	}

	public class TGIS_CSGeographicCoordinateSystemList
	{
	}

	public class TGIS_FileWFS
	{
	}

	public class TGIS_Editor
	{
	}

	public class TGIS_DemOperation
	{
	}

	public class TGIS_ConfigIni
	{
	}

	public class TGIS_BusyEventArgs
	{
	}

	public class TGIS_WFSFeature
	{
	}

	public class TGIS_TransformPolynomial
	{
	}

	public class TGIS_ShapeMultiPoint
	{
	}

	public class TGIS_ShapeEventArgs
	{
	}

	public class TGIS_PixelFilterAbstract
	{
	}

	public class TGIS_PixelExportManager
	{
	}

	public class TGIS_ParamsSection
	{
	}

	public class TGIS_PaintEventArgs
	{
	}

	public delegate void TGIS_PaintEvent(object sender, TGIS_PaintEventArgs e);

	public class TGIS_LayerXYZ
	{
	}

	public class TGIS_LayerWMS
	{
	}

	public class TGIS_LayerWCS
	{
	}

	public class TGIS_LayerPixelSubFormat
	{
	}

	public class TGIS_Config
	{
	}

	public class TGIS_CSUnitsList
	{
	}

	public delegate void TGIS_BusyEvent(object sender, TGIS_BusyEventArgs e);

	public interface IGIS_ViewerParent
	{
	}

	public class TGIS_Viewer
	{
	}

	public class TGIS_SymbolList
	{
	}

	public class TGIS_SymbolAbstract
	{
	}

	public delegate void TGIS_ShapeEvent(object sender, TGIS_ShapeEventArgs e);

	public class TGIS_RendererEventArgs
	{
	}

	public delegate void TGIS_RendererEvent(object sender, TGIS_RendererEventArgs e);

	public class TGIS_RendererContext
	{
	}

	public class TGIS_PointCloudToGrid
	{
	}

	public class TGIS_ParamsRender
	{
	}

	public class TGIS_ParamsMarker
	{
	}

	public class TGIS_ParamsList
	{
	}

	public class TGIS_ParamsAbstract
	{
	}

	public class TGIS_MemoryStream
	{
	}

	public class TGIS_LayerVoronoi
	{
	}

	public class TGIS_LayerTIFF
	{
	}

	public class TGIS_LayerSqlPgdbAdo
	{
	}

	public class TGIS_LayerSqlOgisAdo
	{
	}

	public class TGIS_LayerSqlGmAdo
	{
	}

	public class TGIS_LayerSqlAdo
	{
	}

	public class TGIS_LayerLAS
	{
	}

	public class TGIS_LayerJPG
	{
	}

	public class TGIS_LayerGRD
	{
	}

	public class TGIS_LayerADF
	{
	}

	public class TGIS_InterpolationSplines
	{
	}

	public class TGIS_InterpolationKriging
	{
	}

	public class TGIS_InterpolationIDW
	{
	}

	public class TGIS_GridToPolygon
	{
	}

	public class TGIS_GaussianHeatmap
	{
	}

	public class TGIS_FileWMS
	{
	}

	public class TGIS_FileFGDB
	{
	}

	public class TGIS_Brush
	{
	}

	public class TGIS_BaseObjectDisposable
	{
	}

	public class TGIS_XMLDocument
	{
	}

	public class TGIS_WebUtils
	{
	}

	public class TGIS_ViewerRef
	{
	}

	public class TGIS_Transform
	{
	}

	public class TGIS_SymbolFont
	{
	}

	public class TGIS_ShapeMultiPatch
	{
	}

	public class TGIS_ShapeList
	{
	}

	public class TGIS_ShapeComplex
	{
	}

	public class TGIS_ShapeAbstract
	{
	}

	public class TGIS_SemivarianceSpherical
	{
	}

	public class TGIS_SemivariancePowerLaw
	{
	}

	public class TGIS_SemivarianceLinear
	{
	}

	public class TGIS_SemivarianceGaussian
	{
	}

	public class TGIS_SemivarianceExponential
	{
	}

	public class TGIS_SemivarianceCircular
	{
	}

	public class TGIS_PixelFilterYpMean
	{
	}

	public class TGIS_PixelFilterWeightedMedian
	{
	}

	public class TGIS_PixelFilterWeightedMean
	{
	}

	public class TGIS_PixelFilterSum
	{
	}

	public class TGIS_PixelFilterMinority
	{
	}

	public class TGIS_PixelFilterMinimum
	{
	}

	public class TGIS_PixelFilterMedian
	{
	}

	public class TGIS_PixelFilterMaximum
	{
	}

	public class TGIS_PixelFilterMajority
	{
	}

	public class TGIS_PixelFilterHarmonicMean
	{
	}

	public class TGIS_PixelFilterGeometricMean
	{
	}

	public class TGIS_PixelFilterContraHarmonicMean
	{
	}

	public class TGIS_PixelFilterArithmeticMean
	{
	}

	public class TGIS_PixelFilterAlphaTrimmedMean
	{
	}

	public class TGIS_PixelFilter
	{
	}

	public class TGIS_ObjectDisposable
	{
	}

	public class TGIS_Object
	{
	}

	public class TGIS_LicenseManager
	{
	}

	public class TGIS_LayerVectorUDF
	{
	}

	public class TGIS_LayerVectorSqlAbstract
	{
	}

	public class TGIS_LayerSqlAbstract
	{
	}

	public class TGIS_LayerPixelLock
	{
	}

	public class TGIS_LayerPNG
	{
	}

	public class TGIS_LayerMIF
	{
	}

	public class TGIS_LayerJSON
	{
	}

	public class TGIS_LayerGDAL
	{
	}

	public class TGIS_LayerDWG
	{
	}

	public class TGIS_LayerDGN
	{
	}

	public class TGIS_LayerBMP
	{
	}

	public class TGIS_HttpResponse
	{
	}

	public delegate void TGIS_HelpEvent(object sender, EventArgs e);

	public class TGIS_FilePixel
	{
	}

	public struct TGIS_Extent3D
	{
	}

	public class TGIS_EditorStyle
	{
	}

	public class TGIS_EditorSnapPointEventArgs
	{
	}

	public delegate void TGIS_EditorSnapPointEvent(object sender, TGIS_EditorSnapPointEventArgs e);

	public class TGIS_DemOperationTPI
	{
	}

	public class TGIS_DemOperationRoughness
	{
	}

	public class TGIS_DemOperationAspect
	{
	}

	public class TGIS_DemGenerator
	{
	}
}
namespace TatukGIS.NDK.WinForms { public class TGIS_ViewerWnd : System.Windows.Forms.UserControl, TatukGIS.NDK.IGIS_Viewer {} public class TGIS_ViewerBmp {} public class TGIS_RendererWinForms : TatukGIS.NDK.TGIS_RendererAbstract {} public class TGIS_ControlLegend : System.Windows.Forms.UserControl {} public class TGIS_ControlLegendForm {} public class TGIS_ControlCSSystem : System.ComponentModel.Component {} public class TGIS_ViewerWndHelper {} }
namespace TatukGIS.NDK.Common { public class TGIS_ViewerBmp {} }
namespace TatukGIS.NDK.SharpDX { public class TGIS_RendererSharpDX : TatukGIS.NDK.TGIS_RendererAbstract {} }
namespace TatukGIS.RTL { public static class __Global {} public class TStringList {} public class TObjectList<T> {} }
namespace TatukGIS.RTL.XML { public interface IXMLNode {} public interface IXMLDocument {} }
namespace TatukGIS.Formats { internal class Placeholder {} }
namespace TatukGIS.Libraries { internal class Placeholder {} }
namespace TatukGIS.Runtime { internal class Placeholder {} }
namespace TatukGIS.VIEWER { internal class Placeholder {} }
namespace TatukGIS.Viewer.Forms { internal class Placeholder {} }
namespace TatukGIS.Viewer.GUI { internal class Placeholder {} }

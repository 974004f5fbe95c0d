/*
 * Gathers LandXML element and attribute names as string constants. They are the same strings
 * LandXmlImporter compares, case-sensitively, as it walks the file. Changing a constant affects
 * only code that refers to it by name.
 */
using TatukGIS.NDK;

internal class LandXmlTags
{
    internal const string LandXmlRootName = "LandXML";

    internal const string NameAttribute = "name";

    internal const string DescAttribute = "desc";

    internal const string UnitsElement = "Units";

    internal const string MetricElement = "Metric";

    internal const string ImperialElement = "Imperial";

    internal const string AreaUnitAttribute = "areaUnit";

    internal const string LinearUnitAttribute = "linearUnit";

    /// <summary>
    /// The importer reads no volume, temperature, pressure or flow unit; only area, linear and
    /// diameter units set conversion factors.
    /// </summary>
    internal const string VolumeUnitAttribute = "volumeUnit";

    internal const string TemperatureUnitAttribute = "temperatureUnit";

    internal const string PressureUnitAttribute = "pressureUnit";

    internal const string DiameterUnitAttribute = "diameterUnit";

    internal const string FlowUnitAttribute = "flowUnit";

    internal const string ParcelsElement = "Parcels";

    internal const string ParcelElement = "Parcel";

    internal const string CenterElement = "Center";

    internal const string CoordGeomElement = "CoordGeom";

    internal const string IrregularLineElement = "IrregularLine";

    internal const string StartElement = "Start";

    internal const string EndElement = "End";

    internal const string PntList2DElement = "PntList2D";

    /// <summary>
    /// Each Line inside a parcel is read as one Start-End segment.
    /// </summary>
    internal const string LineElement = "Line";

    internal const string AreaAttribute = "area";

    internal const string PipeNetworksElement = "PipeNetworks";

    internal const string PipeNetworkElement = "PipeNetwork";

    internal const string StructsElement = "Structs";

    internal const string StructElement = "Struct";

    /// <summary>
    /// Either of these inside a Struct marks the structure as an inlet or outlet.
    /// </summary>
    internal const string OutletStructElement = "OutletStruct";

    internal const string InletStructElement = "InletStruct";

    internal const string ElevRimAttribute = "elevRim";

    internal const string ElevSumpAttribute = "elevSump";

    internal const string InvertElement = "Invert";

    internal const string RefPipeAttribute = "refPipe";

    /// <summary>
    /// The flowDir values "in" and "out" drive pipe orientation and decide which offset field
    /// receives the elevation.
    /// </summary>
    internal const string FlowDirAttribute = "flowDir";

    internal const string ElevAttribute = "elev";

    internal const string ConnectionElement = "Connection";

    internal const string PipesElement = "Pipes";

    internal const string PipeElement = "Pipe";

    internal const string RefStartAttribute = "refStart";

    internal const string RefEndAttribute = "refEnd";

    internal const string LengthAttribute = "length";

    /// <summary>
    /// slope is stored unconverted, and its sign decides which invert should be the higher one.
    /// </summary>
    internal const string SlopeAttribute = "slope";

    internal const string CircPipeElement = "CircPipe";

    internal const string RectPipeElement = "RectPipe";

    internal const string ElliPipeElement = "ElliPipe";

    internal const string ChannelElement = "Channel";

    internal const string HeightAttribute = "height";

    internal const string WidthBottomAttribute = "widthBottom";

    internal const string WidthTopAttribute = "widthTop";

    internal const string DiameterAttribute = "diameter";

    internal const string WidthAttribute = "width";

    internal const string ManningsAttribute = "mannings";

    internal const string SpanAttribute = "span";

    internal const string PipeFlowElement = "PipeFlow";

    internal const string FlowInAttribute = "flowIn";

    /// <summary>
    /// The importer matches elements by qualified Name, not by this namespace.
    /// </summary>
    internal const string LandXmlNamespaceUri = "http://www.landxml.org/schema/LandXML-1.0";
}

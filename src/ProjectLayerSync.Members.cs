/*
 * Gives the layer sync extra internal names for its field tables and shape lookups, each a
 * one-line property or method that forwards to a member declared elsewhere in the class. No alias
 * holds state of its own: a property reads and writes the same array as its target. Assigning
 * through any name therefore replaces what every other name sharing that target returns. The
 * forwarding methods pass their arguments through unchanged, including the default null for the
 * optional field list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.LyrProp;
using PCSWMM.Properties;
using TatukGIS.NDK;

/// <summary>
/// Other names under which the layer sync's parts are reached.
/// </summary>
public partial class ProjectLayerSync
{
	/// <summary>
	/// gclass38_0, SubcatchFields, SubcatchmentFields and Definitions all resolve to
	/// FieldDefinitions; Definitions alone has no setter, so through it the array can only be read.
	/// </summary>
	internal FieldCatalog.FieldDefinition[] gclass38_0 { get { return FieldDefinitions; } set { FieldDefinitions = value; } }
	/// <summary>
	/// gclass38_1, LidUsageFields and LidFieldDefinitions all share PollutantLoadDefinitions, so a
	/// set through any one of them is seen by the other two.
	/// </summary>
	internal FieldCatalog.FieldDefinition[] gclass38_1 { get { return PollutantLoadDefinitions; } set { PollutantLoadDefinitions = value; } }
	/// <summary>
	/// gclass38_2, NodeFields, ExtraNodeFields and CustomFieldDefinitions all share
	/// TreatmentDefinitions.
	/// </summary>
	internal FieldCatalog.FieldDefinition[] gclass38_2 { get { return TreatmentDefinitions; } set { TreatmentDefinitions = value; } }
	internal string[] string_16 { get { return PollutantLoadNames; } set { PollutantLoadNames = value; } }
	/// <summary>
	/// Unlike its neighbours this is a two-dimensional array; the setter swaps the whole array
	/// reference rather than copying rows.
	/// </summary>
	internal string[,] string_18 { get { return PollutantLoadUnits; } set { PollutantLoadUnits = value; } }
	internal string[] string_19 { get { return PendingFieldNames; } set { PendingFieldNames = value; } }
	internal string[] string_20 { get { return PendingFieldLabels; } set { PendingFieldLabels = value; } }

	/// <summary>
	/// Each lookup hands back whatever its named finder returns, with no extra checks or caching
	/// added here.
	/// </summary>
	internal TatukGIS.NDK.TGIS_Shape method_55(string objectId) { return FindSubcatchShape(objectId); }
	internal TatukGIS.NDK.TGIS_Shape method_60(int layerIndex, string objectId) { return FindShapeInLayer(layerIndex, objectId); }
	internal TatukGIS.NDK.TGIS_Shape method_61(string objectId) { return FindShapeInAnyLayer(objectId); }
	internal TatukGIS.NDK.TGIS_Shape method_62(int layerIndex, string objectId) { return FindShapeByIndex(layerIndex, objectId); }
	internal TatukGIS.NDK.TGIS_Shape method_63(string objectId) { return FindShapeInLinkLayers(objectId); }
	internal TatukGIS.NDK.TGIS_Shape method_64(string objectId) { return FindShapeInLayerByMode(objectId); }
	internal bool method_0(string prefix, string objectName) { return RemoveFieldFromLayer(prefix, objectName); }
	/// <summary>
	/// The optional fields list defaults to null and is forwarded as given, so leaving it out
	/// behaves exactly like calling CreateLink with null.
	/// </summary>
	internal TLink method_6(TatukGIS.NDK.TGIS_Shape shape, int objectType, bool overwrite, StringBuilder log, List<TField> fields = null) { return CreateLink(shape, objectType, overwrite, log, fields); }
	internal TBaseNode method_10(TatukGIS.NDK.TGIS_Shape shape, int objectType, bool skipIndex, bool overwrite) { return CreateNode(shape, objectType, skipIndex, overwrite); }
	internal void method_13(TatukGIS.NDK.TGIS_Shape shape, bool overwrite, StringBuilder log, List<TField> fields = null) { ProcessNewShape(shape, overwrite, log, fields); }
	internal TSubcatch method_14(TatukGIS.NDK.TGIS_Shape shape, bool overwrite) { return CreateSubcatchmentShape(shape, overwrite); }
	/// <summary>
	/// The out value is filled by ResolveLayerTarget and passed straight back to the caller.
	/// </summary>
	internal bool method_47(TatukGIS.NDK.TGIS_LayerVector layer, string objectId, out string layerName) { return ResolveLayerTarget(layer, objectId, out layerName); }
	internal FieldCatalog.FieldDefinition method_57(string name) { return FindInitialBuildupDefinition(name); }
	internal FieldCatalog.FieldDefinition method_58(string name) { return FindLandUseDefinition(name); }

	internal FieldCatalog.FieldDefinition[] LidUsageFields { get { return PollutantLoadDefinitions; } set { PollutantLoadDefinitions = value; } }
	internal FieldCatalog.FieldDefinition[] LidFieldDefinitions { get { return PollutantLoadDefinitions; } set { PollutantLoadDefinitions = value; } }

	// The subcatchment fields: the base catalog, then the LU_ and IB_ entries.
	internal FieldCatalog.FieldDefinition[] SubcatchFields { get { return FieldDefinitions; } set { FieldDefinitions = value; } }
	internal FieldCatalog.FieldDefinition[] SubcatchmentFields { get { return FieldDefinitions; } set { FieldDefinitions = value; } }
	// The TE_ (treatment) fields, one per item of list 26, that node layers carry.
	internal FieldCatalog.FieldDefinition[] NodeFields { get { return TreatmentDefinitions; } set { TreatmentDefinitions = value; } }
	internal FieldCatalog.FieldDefinition[] ExtraNodeFields { get { return TreatmentDefinitions; } set { TreatmentDefinitions = value; } }
	internal FieldCatalog.FieldDefinition[] CustomFieldDefinitions { get { return TreatmentDefinitions; } set { TreatmentDefinitions = value; } }
	internal FieldCatalog.FieldDefinition[] Definitions { get { return FieldDefinitions; } }
}

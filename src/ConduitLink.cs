/*
 * Describes one link in a profile view and fills its elevations, offsets, depth and flags from a
 * GIS shape and its two end nodes. SetShape is the entry point: ReadCommonFields sets identity,
 * Priority and label data, then one of two readers, chosen by IsEpanetEngine, fills the geometry.
 * Priority, the layer-name index, decides which fields are read and drives HasParts, HasPoints,
 * IsClosed and GetCaption. Two LineSeries hold a ground profile built by LoadGroundProfile and a
 * sampled profile kept by TrySampleProfile through an ArcPointFilter.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using PCSWMM;
using PCSWMM.Profile;
using TatukGIS.NDK;

public partial class ConduitLink : LabelLayout
{
	public string InletNode;

	public string OutletNode;

	public float Length;

	public float Depth;

	public float InletOffset;

	public float OutletOffset;

	public float InletElevation;

	public float OutletElevation;

	public string Comment;

	public bool Is2D;

	public bool IsIrregular;

	public bool IsStreet;

	public double Slope;

	public bool IsRectangular;

	/// <summary>
	/// Filled from the transect only for IRREGULAR conduits; ResetGeometry zeroes both heights
	/// before each shape is read.
	/// </summary>
	public float LeftOverbankHeight;

	public float RightOverbankHeight;

	/// <summary>
	/// Allocated together with SecondValues by SetIndex; ClearValues drops both arrays and resets
	/// both Has flags.
	/// </summary>
	public float[] FirstValues;

	public float[] SecondValues;

	public bool HasFirstValues;

	public bool HasSecondValues;

	public bool IsCustomXsection;

	public float Geom2;

	/// <summary>
	/// Loaded by LoadGroundProfile, which ReadConduit calls for each conduit it reads.
	/// </summary>
	internal LineSeries GroundProfile;

	/// <summary>
	/// Holds the filtered samples that TrySampleProfile loads when at least two points pass.
	/// </summary>
	internal LineSeries SampledProfile;

	/// <summary>
	/// Taken from the shape in ResetGeometry and again by the readers; CopyFrom copies it through
	/// SetExtent.
	/// </summary>
	private TGIS_Extent extent;

	public bool IsIrregularOrStreet()
	{
		if (!IsIrregular)
		{
			return IsStreet;
		}
		return true;
	}

	internal TGIS_Extent GetExtent()
	{
		return extent;
	}

	private void SetExtent(TGIS_Extent value)
	{
		extent = value;
	}

	public ConduitLink()
	{
		GroundProfile = new LineSeries(this);
		SampledProfile = new LineSeries(this);
	}

	public override string ToString()
	{
		return Caption;
	}

	/// <summary>
	/// Copies field by field, including label fields from the base class, and does nothing when
	/// other is null. FirstValues, SecondValues and their flags are not copied, and both profiles
	/// are copied into this link's own LineSeries objects.
	/// </summary>
	public void CopyFrom(ConduitLink other)
	{
		if (other != null)
		{
			Caption = other.Caption;
			ShapeId = other.ShapeId;
			FontName = other.FontName;
			InletNode = other.InletNode;
			OutletNode = other.OutletNode;
			Length = other.Length;
			Depth = other.Depth;
			InletOffset = other.InletOffset;
			OutletOffset = other.OutletOffset;
			InletElevation = other.InletElevation;
			OutletElevation = other.OutletElevation;
			Comment = other.Comment;
			Priority = other.Priority;
			Tooltip = other.Tooltip;
			IsIrregular = other.IsIrregular;
			IsStreet = other.IsStreet;
			Slope = other.Slope;
			IsRectangular = other.IsRectangular;
			LeftOverbankHeight = other.LeftOverbankHeight;
			RightOverbankHeight = other.RightOverbankHeight;
			IsCustomXsection = other.IsCustomXsection;
			Geom2 = other.Geom2;
			Is2D = other.Is2D;
			GroundProfile.CopyFrom(other.GroundProfile);
			SampledProfile.CopyFrom(other.SampledProfile);
			SetExtent(other.GetExtent());
			Index = other.Index;
		}
	}

	/// <summary>
	/// Zeroes the geometry values and cross-section flags and takes the shape's extent, so values
	/// from a previous shape do not carry over into the engine readers.
	/// </summary>
	protected void ResetGeometry(TGIS_Shape shape)
	{
		LeftOverbankHeight = 0f;
		RightOverbankHeight = 0f;
		Length = 0f;
		InletOffset = 0f;
		OutletOffset = 0f;
		Depth = 0f;
		Slope = 0.0;
		IsIrregular = false;
		IsStreet = false;
		IsCustomXsection = false;
		IsRectangular = false;
		SetExtent(shape.Extent);
	}

	/// <summary>
	/// Fills identity and label fields: FontName takes the layer name and Priority its index from
	/// GetLayerNameIndex, which the later readers branch on. Index starts at 0, becomes the
	/// profile's LinkLabelStyle when a label field other than NONE is set, and then a per-shape
	/// value when LinkLabelStyleField parses.
	/// </summary>
	private void ReadCommonFields(TGIS_Shape shape)
	{
		FormMain formMain = AppContext.MainForm;
		// The profile may be null, in which case no tooltip is built and Index stays 0.
		ProfileProperties profileProperties = (formMain.HydraulicPanel.method_0()?.GetProfile());
		FontName = shape.Layer.Name;
		Priority = formMain.GetLayerNameIndex(FontName);
		ShapeId = shape.Uid;
		Caption = ShapeExtensions.GetName(shape);
		InletNode = AppHelpers.GetShapeFieldString(shape, "InletNode");
		OutletNode = AppHelpers.GetShapeFieldString(shape, "OutletNode");
		ResetGeometry(shape);
		Index = 0;
		if (profileProperties != null && !string.IsNullOrEmpty(profileProperties.LinkLabelField) && !AppHelpers.EqualsIgnoreCaseTrimmed(profileProperties.LinkLabelField, "NONE"))
		{
			Tooltip = BuildLabelText(shape, profileProperties.LinkLabelField);
			Index = profileProperties.LinkLabelStyle;
			if (!string.IsNullOrEmpty(profileProperties.LinkLabelStyleField) && ProfileRenderer.TryParseLabelIndex(AppHelpers.GetShapeFieldString(shape, profileProperties.LinkLabelStyleField), out var labelIndex))
			{
				Index = labelIndex;
			}
		}
	}

	/// <summary>
	/// These Priority tests use different indices for each engine, so one link answers differently
	/// depending on IsEpanetEngine.
	/// </summary>
	internal virtual bool HasParts()
	{
		if (AppContext.MainForm.IsEpanetEngine())
		{
			return false;
		}
		return Priority == 9;
	}

	internal virtual bool HasPoints()
	{
		if (AppContext.MainForm.IsEpanetEngine())
		{
			return Priority == 4;
		}
		return Priority == 6;
	}

	internal virtual bool IsClosed()
	{
		if (AppContext.MainForm.IsEpanetEngine())
		{
			return Priority == 3;
		}
		return Priority == 5;
	}

	/// <summary>
	/// Priority indexes a different label list for each engine; a Priority past the end of that
	/// list throws.
	/// </summary>
	internal virtual string GetCaption()
	{
		if (AppContext.MainForm.IsEpanetEngine())
		{
			return ModelConstants.InletLabelList()[Priority];
		}
		return AppConstants.DisplayLabels()[Priority];
	}

	/// <summary>
	/// Order matters: ReadCommonFields sets Priority and the node names that both engine readers
	/// depend on.
	/// </summary>
	internal virtual void SetShape(TGIS_Shape shape)
	{
		ReadCommonFields(shape);
		if (AppContext.MainForm.IsEpanetEngine())
		{
			ReadEpanetLink(shape);
		}
		else
		{
			ReadSwmmLink(shape);
		}
	}

	/// <summary>
	/// Finds each end node by name through method_61 and reads the elevation field named by
	/// GetElevationLabel for that node's layer; unparsable values become 0, and both offsets are
	/// zero because the ends sit on the node elevations.
	/// </summary>
	private void ReadNodeElevations()
	{
		FormMain formMain = AppContext.MainForm;
		InletOffset = 0f;
		OutletOffset = 0f;
		TGIS_Shape nodeShape = formMain.gclass27_0.method_61(InletNode);
		string name = ModelConstants.GetElevationLabel(formMain.GetLayerNameIndex(nodeShape?.Layer?.Name));
		InletElevation = AppHelpers.ParseFloatOrZero(AppHelpers.GetShapeFieldString(nodeShape, name));
		nodeShape = formMain.gclass27_0.method_61(OutletNode);
		name = ModelConstants.GetElevationLabel(formMain.GetLayerNameIndex(nodeShape?.Layer?.Name));
		OutletElevation = AppHelpers.ParseFloatOrZero(AppHelpers.GetShapeFieldString(nodeShape, name));
	}

	/// <summary>
	/// HasValidConduits selects how InOffset and OutOffset are read: as offsets above the node
	/// invert, or as absolute elevations. The outlet end is read here only for Priority 5;
	/// Priorities 7, 8 and 9 set it through AlignOutletWithInlet instead.
	/// </summary>
	private void ReadOffsets(TGIS_Shape shape)
	{
		if (AppContext.MainForm.HasValidConduits())
		{
			ReadInletOffset(shape);
			if (Priority == 5)
			{
				ReadOutletOffset(shape);
			}
			return;
		}
		ReadInletElevation(shape);
		if (Priority == 5)
		{
			ReadOutletElevation(shape);
		}
	}

	/// <summary>
	/// Levels the link: the outlet gets the inlet elevation, and its offset is measured from the
	/// outlet node's invert. Example: an inlet at 102.5 over an outlet invert of 100 gives
	/// OutletOffset 2.5.
	/// </summary>
	private void AlignOutletWithInlet()
	{
		float outletInvert = AppHelpers.ParseFloatOrZero(AppHelpers.GetShapeFieldString(AppContext.MainForm.gclass27_0.method_61(OutletNode), "InvertElev"));
		OutletElevation = InletElevation;
		OutletOffset = InletElevation - outletInvert;
	}

	/// <summary>
	/// InOffset is read as an absolute elevation and clamped to the node invert: 98 over an invert
	/// of 100 becomes 100 with offset 0, while 103 gives offset 3.
	/// </summary>
	private void ReadInletElevation(TGIS_Shape shape)
	{
		InletElevation = AppHelpers.ParseFloatOrZero(AppHelpers.GetShapeFieldString(shape, "InOffset"));
		float inletInvert = AppHelpers.ParseFloatOrZero(AppHelpers.GetShapeFieldString(AppContext.MainForm.gclass27_0.method_61(InletNode), "InvertElev"));
		if (InletElevation < inletInvert)
		{
			InletElevation = inletInvert;
			InletOffset = 0f;
		}
		else
		{
			InletOffset = InletElevation - inletInvert;
		}
	}

	/// <summary>
	/// Same clamping as ReadInletElevation, applied to OutOffset and the outlet node's invert.
	/// </summary>
	private void ReadOutletElevation(TGIS_Shape shape)
	{
		OutletElevation = AppHelpers.ParseFloatOrZero(AppHelpers.GetShapeFieldString(shape, "OutOffset"));
		float outletInvert = AppHelpers.ParseFloatOrZero(AppHelpers.GetShapeFieldString(AppContext.MainForm.gclass27_0.method_61(OutletNode), "InvertElev"));
		if (OutletElevation < outletInvert)
		{
			OutletElevation = outletInvert;
			OutletOffset = 0f;
		}
		else
		{
			OutletOffset = OutletElevation - outletInvert;
		}
	}

	/// <summary>
	/// InOffset is read as an offset here; negative values become 0 and the elevation is invert
	/// plus offset, so -1 over an invert of 100 gives elevation 100.
	/// </summary>
	private void ReadInletOffset(TGIS_Shape shape)
	{
		InletOffset = AppHelpers.ParseFloatOrZero(AppHelpers.GetShapeFieldString(shape, "InOffset"));
		float inletInvert = AppHelpers.ParseFloatOrZero(AppHelpers.GetShapeFieldString(AppContext.MainForm.gclass27_0.method_61(InletNode), "InvertElev"));
		if (InletOffset < 0f)
		{
			InletOffset = 0f;
		}
		InletElevation = inletInvert + InletOffset;
	}

	/// <summary>
	/// Outlet counterpart of ReadInletOffset, using OutOffset and the outlet node's invert.
	/// </summary>
	private void ReadOutletOffset(TGIS_Shape shape)
	{
		OutletOffset = AppHelpers.ParseFloatOrZero(AppHelpers.GetShapeFieldString(shape, "OutOffset"));
		float outletInvert = AppHelpers.ParseFloatOrZero(AppHelpers.GetShapeFieldString(AppContext.MainForm.gclass27_0.method_61(OutletNode), "InvertElev"));
		if (OutletOffset < 0f)
		{
			OutletOffset = 0f;
		}
		OutletElevation = outletInvert + OutletOffset;
	}

	/// <summary>
	/// Both ends take their node elevations; Priority 3 reads diameter and length, Priority 5 only
	/// the diameter, and any other Priority keeps the zero Depth and Length left by ResetGeometry.
	/// </summary>
	private void ReadEpanetLink(TGIS_Shape shape)
	{
		ReadNodeElevations();
		SetExtent(shape.Extent);
		switch (Priority)
		{
		case 3:
			Depth = ToModelUnits(AppHelpers.ParseFloatOrZero(AppHelpers.GetShapeFieldString(shape, "Diameter")));
			Length = AppHelpers.ParseFloatOrZero(AppHelpers.GetShapeFieldString(shape, "Length"));
			break;
		case 5:
			Depth = ToModelUnits(AppHelpers.ParseFloatOrZero(AppHelpers.GetShapeFieldString(shape, "Diameter")));
			break;
		}
	}

	/// <summary>
	/// Divides by 12 when HasTimeBasedUnits is true and by 1000 otherwise, so 300 becomes 25 or
	/// 0.3.
	/// </summary>
	private float ToModelUnits(float diameter)
	{
		if (AppContext.MainForm.GetEpanetProject().HasTimeBasedUnits())
		{
			diameter /= 12f;
		}
		else
		{
			diameter /= 1000f;
		}
		return diameter;
	}

	/// <summary>
	/// Inverse of ToModelUnits: a Depth of 0.25 returns 3 or 250.
	/// </summary>
	internal float GetDiameterInInputUnits()
	{
		if (AppContext.MainForm.GetEpanetProject().HasTimeBasedUnits())
		{
			return Depth * 12f;
		}
		return Depth * 1000f;
	}

	/// <summary>
	/// Offsets are read first for every Priority. Then Priority 8 levels the outlet and takes
	/// Height as a rectangular depth, 9 only levels the outlet, 7 levels it and reads orifice
	/// fields, and 5 reads full conduit data.
	/// </summary>
	private void ReadSwmmLink(TGIS_Shape shape)
	{
		ReadOffsets(shape);
		switch (Priority)
		{
		case 8:
			AlignOutletWithInlet();
			Depth = AppHelpers.ParseFloatOrZero(AppHelpers.GetShapeFieldString(shape, "Height"));
			IsRectangular = true;
			break;
		// Although listed before cases 9 and 7, the default case applies only to values not
		// matched elsewhere; among those, only Priority 5 does any work.
		default:
			if (Priority == 5)
			{
				ReadConduit(shape);
			}
			break;
		case 9:
			AlignOutletWithInlet();
			break;
		case 7:
			AlignOutletWithInlet();
			ReadOrifice(shape);
			break;
		}
	}

	/// <summary>
	/// Depth depends on the XSection keyword: IRREGULAR takes the transect depth and overbank
	/// heights, STREET the street's maximum transect depth, and the keyword from GetShapeKeyword(9)
	/// keeps Geom1 and Geom2 as read. Any other keyword takes Geom1 after
	/// FormXsect.SubtractSedimentDepth has adjusted it using Geom2 and the unit system.
	/// </summary>
	private void ReadConduit(TGIS_Shape shape)
	{
		FormMain formMain = AppContext.MainForm;
		Length = AppHelpers.ParseFloatOrZero(AppHelpers.GetShapeFieldString(shape, "Length"));
		string xsectype = AppHelpers.GetShapeFieldString(shape, "XSection");
		IsIrregular = false;
		IsStreet = false;
		IsCustomXsection = false;
		SetExtent(shape.Extent);
		if (AppHelpers.EqualsIgnoreCaseTrimmed(xsectype, "IRREGULAR"))
		{
			Depth = ProfileTracer.GetShapeTransectDepth(formMain.GetProject(), shape);
			IsIrregular = true;
			TTransect tTransect = formMain.GetProject().LookupTransect(AppHelpers.GetShapeFieldString(shape, "Transect"));
			if (tTransect != null)
			{
				// The overbank heights are recomputed on the transect before they are copied.
				tTransect.UpdateOverbankHeights();
				LeftOverbankHeight = (float)tTransect.LeftOverbankHeight;
				RightOverbankHeight = (float)tTransect.RightOverbankHeight;
			}
		}
		else if (AppHelpers.EqualsIgnoreCaseTrimmed(xsectype, "STREET"))
		{
			IsStreet = true;
			TStreet tStreet = formMain.GetProject().FindStreet(AppHelpers.GetShapeFieldString(shape, "STREET"));
			// When no street matches the name, Depth stays at the zero set by ResetGeometry.
			if (tStreet != null)
			{
				Depth = (float)tStreet.GetTransectMaxDepth();
			}
		}
		else if (AppHelpers.EqualsIgnoreCaseTrimmed(xsectype, FormXsect.GetShapeKeyword(9)))
		{
			IsCustomXsection = true;
			Depth = AppHelpers.ParseFloatOrZero(AppHelpers.GetShapeFieldString(shape, "Geom1"));
			Geom2 = AppHelpers.ParseFloatOrZero(AppHelpers.GetShapeFieldString(shape, "Geom2"));
		}
		else
		{
			double geom1 = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(shape, "Geom1"));
			double geom2 = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(shape, "Geom2"));
			FormXsect.SubtractSedimentDepth(xsectype, geom2, formMain.GetProject().UnitSystem, ref geom1);
			Depth = (float)geom1;
		}
		// Only RECT_CLOSED and RECT_OPEN count as rectangular, compared through
		// EqualsIgnoreCaseTrimmed.
		if (AppHelpers.EqualsIgnoreCaseTrimmed(xsectype, "RECT_CLOSED") || AppHelpers.EqualsIgnoreCaseTrimmed(xsectype, "RECT_OPEN"))
		{
			IsRectangular = true;
		}
		else
		{
			IsRectangular = false;
		}
		Slope = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(shape, "Slope"));
		// Is2D is set only when the mesh builder's bool_4 is true and the shape carries a 2D tag.
		if (formMain.GetMeshBuilder().bool_4 && ShapeExtensions.IsAny2DTag(shape))
		{
			Is2D = true;
		}
		// Uses the default DemArcProfile path with no pixel layer.
		LoadGroundProfile(shape);
	}

	/// <summary>
	/// Depth is 0 when Type matches the second entry of OrificeTypeKeywords and Height otherwise;
	/// the link is rectangular when XSection matches the second entry of OrificeShapeKeywords.
	/// </summary>
	private void ReadOrifice(TGIS_Shape shape)
	{
		if (AppHelpers.EqualsIgnoreCaseTrimmed(AppHelpers.GetShapeFieldString(shape, "Type"), FieldCatalog.OrificeTypeKeywords[1]))
		{
			Depth = 0f;
		}
		else
		{
			Depth = AppHelpers.ParseFloatOrZero(AppHelpers.GetShapeFieldString(shape, "Height"));
		}
		if (AppHelpers.EqualsIgnoreCaseTrimmed(AppHelpers.GetShapeFieldString(shape, "XSection"), FieldCatalog.OrificeShapeKeywords[1]))
		{
			IsRectangular = true;
		}
		else
		{
			IsRectangular = false;
		}
	}

	internal void ClearValues()
	{
		FirstValues = null;
		HasFirstValues = false;
		SecondValues = null;
		HasSecondValues = false;
	}

	/// <summary>
	/// Replaces both arrays with new ones of count entries, discarding any earlier values; a
	/// negative count throws.
	/// </summary>
	internal virtual void SetIndex(long count)
	{
		FirstValues = new float[count];
		SecondValues = new float[count];
	}

	/// <summary>
	/// Looks the shape up by layer name and uid first, then by Caption through method_64, updating
	/// ShapeId when that fallback succeeds. If both lookups fail, an error message is shown and
	/// false is returned; otherwise the shape comes back from MakeEditable.
	/// </summary>
	internal virtual bool TryGetShape(out TGIS_Shape shape)
	{
		FormMain formMain = AppContext.MainForm;
		// A layer that exists but is not a vector layer makes this cast throw.
		TGIS_LayerVector layer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(FontName);
		shape = null;
		if (layer != null)
		{
			shape = layer.GetShape(ShapeId);
		}
		if (shape == null)
		{
			shape = formMain.gclass27_0.method_64(Caption);
			if (shape != null)
			{
				ShapeId = shape.Uid;
			}
			else
			{
				FormMessage.ShowTextWithCaptionAndIcon(string.Format(Localizer2.GetLocalizedString("5893"), formMain.GetShortNameAt(Priority), Caption, FontName), AppConstants.WaitCaption, MessageBoxIcon.Hand);
				return false;
			}
		}
		shape = shape.MakeEditable();
		return true;
	}

	/// <summary>
	/// Reads the depth from the live shape rather than from Depth: Diameter converted by
	/// ToModelUnits when IsEpanetEngine is true, otherwise raw Geom1 without the sediment
	/// adjustment ReadConduit applies.
	/// </summary>
	internal float GetGeometryDepth()
	{
		float result;
		if (AppContext.MainForm.IsEpanetEngine())
		{
			result = ToModelUnits(ReadFieldValue("Diameter"));
		}
		else
		{
			result = ReadFieldValue("Geom1");
		}
		return result;
	}

	/// <summary>
	/// Returns 0 when the layer or shape is not found; otherwise the result is whatever
	/// AppHelpers.TryParseFloat leaves in its out parameter.
	/// </summary>
	internal float ReadFieldValue(string fieldName)
	{
		float value = 0f;
		TGIS_LayerVector layer = (TGIS_LayerVector)AppContext.MainForm.tgis_ViewerWnd_0.Get(FontName);
		TGIS_Shape shape = null;
		if (layer != null)
		{
			shape = layer.GetShape(ShapeId);
		}
		if (shape != null)
		{
			AppHelpers.TryParseFloat(AppHelpers.GetShapeFieldString(shape, fieldName), out value);
		}
		return value;
	}

	/// <summary>
	/// Samples the arc at the given spacing and keeps only the stations whose point passes filter,
	/// using the filter's value as the elevation. SampledProfile is loaded only when at least two
	/// stations survive, and the result is then its own validity. Example: 10 stations with 1
	/// passing returns false and leaves SampledProfile unchanged.
	/// </summary>
	internal bool TrySampleProfile(NodeDelaunayBuilder builder, TGIS_ShapeArc arc, double spacing, ArcPointFilter filter)
	{
		if (builder == null)
		{
			return false;
		}
		ProfileLine profile = new ProfileLine(arc, spacing, null, true);
		profile.Refresh();
		List<double> keptDistances = new List<double>();
		List<double> keptElevations = new List<double>();
		for (int i = 0; i < profile.distances.Count; i++)
		{
			TGIS_Point point = arc.GetPointOnLine(profile.distances[i], 0.0);
			if (filter(point, out var value))
			{
				keptDistances.Add(profile.distances[i]);
				keptElevations.Add(value);
			}
		}
		if (keptDistances.Count > 1)
		{
			profile.distances = keptDistances;
			profile.elevations = keptElevations;
			SampledProfile.Load(profile);
			return SampledProfile.GetIsValid();
		}
		return false;
	}

	/// <summary>
	/// With useDemProfile the profile is a DemArcProfile over the arc; otherwise a ProfileLine is
	/// sampled at the pixel layer's cell width, or at a spacing of 1.0 when no layer is given.
	/// </summary>
	internal void LoadGroundProfile(TGIS_Shape shape, TGIS_LayerPixel pixelLayer = null, bool useDemProfile = true)
	{
		ProfileLine profile;
		if (useDemProfile)
		{
			profile = new DemArcProfile(shape.AsArc(), pixelLayer);
		}
		else
		{
			double cellWidth = 1.0;
			if (pixelLayer != null)
			{
				cellWidth = VectorLayerExtensions.GetPixelCellWidth(pixelLayer);
			}
			profile = new ProfileLine(shape.AsArc(), cellWidth, pixelLayer, false);
		}
		GroundProfile.Load(profile);
	}

	/// <summary>
	/// Decides whether a sampled point is kept and supplies, through value, the elevation that
	/// TrySampleProfile stores for it.
	/// </summary>
	public delegate bool ArcPointFilter(TGIS_Point point, out double value);
}

using System;
using TatukGIS.NDK;

/// <summary>
/// Catalog of the stormwater model's object kinds and their fields: for each kind (subcatchment,
/// junction, outfall, divider, storage unit, conduit, pump, orifice, weir, outlet, pollutant) the
/// field list at the index of the object's Data array, as the input reader and writer use it, plus
/// the keyword lists of the input file and the default data. The lists are built on first use in
/// the current language and dropped by ClearFieldLists.
/// </summary>
public static partial class FieldCatalog
{
	/// <summary>
	/// How the property grid edits a field. Headings are the default (0); 3 and 4 are the combo
	/// editors. esEAResult marks the result columns of an event analysis.
	/// </summary>
	public enum TEditStyle
	{
		esHeading,
		esReadOnly,
		esEdit,
		esComboList,
		esComboEdit,
		esButton,
		esEAResult
	}

	/// <summary>
	/// Unit system of a project; its value indexes the unit suffixes of a field (US first).
	/// </summary>
	public enum TUnitSystem
	{
		usUS,
		SI,
		US = usUS,
		usSI = SI
	}

	/// <summary>
	/// Units of the map coordinates, in the order of the MAP section's UNITS keyword (FEET, METERS,
	/// DEGREES, NONE). Callers use several names for each value.
	/// </summary>
	public enum MapUnitKind
	{
		const_0,
		const_1,
		const_2,
		const_3,
		Feet = const_0,
		Foot = const_0,
		Meters = const_1,
		Meter = const_1,
		Degrees = const_2,
		DegreeDecimal = const_2,
		Centimeters = const_2,
		None = const_3,
		Undefined = const_3,
		Unknown = const_3,
		Millimeters = const_3
	}

	/// <summary>The unit systems under the name some callers give them.</summary>
	public static class GEnum1
	{
		public const TUnitSystem US = TUnitSystem.usUS;

		public const TUnitSystem SI = TUnitSystem.SI;
	}

	private static FieldDefinition[] subcatchFields;

	private static FieldDefinition[] junctionFields;

	private static FieldDefinition[] outfallFields;

	private static FieldDefinition[] dividerFields;

	private static FieldDefinition[] storageFields;

	private static FieldDefinition[] storageInfilFields;

	private static FieldDefinition[] inflowFields;

	private static FieldDefinition[] conduitFields;

	private static FieldDefinition[] pumpFields;

	private static FieldDefinition[] orificeFields;

	private static FieldDefinition[] weirFields;

	private static FieldDefinition[] outletFields;

	private static FieldDefinition[] pollutantFields;

	private static FieldDefinition[] nodeGroupHeaders;

	private static FieldDefinition rimElevationField;

	private static FieldDefinition infilModelField;

	private static FieldDefinition tagFieldDefinition;

	/// <summary>
	/// Drops the lists built so far, so that the next use builds them in the current language.
	/// </summary>
	public static void ClearFieldLists()
	{
		subcatchFields = null;
		junctionFields = null;
		outfallFields = null;
		dividerFields = null;
		storageFields = null;
		storageInfilFields = null;
		inflowFields = null;
		conduitFields = null;
		pumpFields = null;
		orificeFields = null;
		weirFields = null;
		outletFields = null;
		pollutantFields = null;
		nodeGroupHeaders = null;
		rimElevationField = null;
		infilModelField = null;
		tagFieldDefinition = null;
	}

	/// <summary>Sets each field's position in its list (FieldDefinition.Position).</summary>
	public static void NumberFields(FieldDefinition[] fields)
	{
		for (int i = 0; i < fields.Length; i++)
		{
			if (fields[i] != null)
			{
				fields[i].Position = i;
			}
		}
	}

	public static void Register(FieldDefinition[] fields)
	{
		NumberFields(fields);
	}

	public static void RegisterFields(FieldDefinition[] fields)
	{
		NumberFields(fields);
	}

	private static string L(string key)
	{
		return Localizer2.GetLocalizedString(key);
	}

	private static FieldDefinition Field(string caption, string name, TEditStyle style, TGIS_FieldType fieldType)
	{
		return new FieldDefinition(caption, name, style, fieldType);
	}

	private static FieldDefinition Text(string caption, string name, TEditStyle style = TEditStyle.esEdit)
	{
		return new FieldDefinition(caption, name, style, TGIS_FieldType.String);
	}

	private static FieldDefinition Real(string caption, string name, bool analysed = true)
	{
		return new FieldDefinition(caption, name, TEditStyle.esEdit, TGIS_FieldType.Float, analysed).WithDigits(6);
	}

	/// <summary>A real field in feet or metres.</summary>
	private static FieldDefinition Length(string caption, string name)
	{
		return Real(caption, name).WithUnitSuffixes(AppConstants.QuestionCaption, AppConstants.WarningCaption);
	}

	private static FieldDefinition Choice(string caption, string name)
	{
		return new FieldDefinition(caption, name, TEditStyle.esComboList, TGIS_FieldType.String);
	}

	private static FieldDefinition Button(string caption, string name, Type editor = null)
	{
		return new FieldDefinition(caption, name, TEditStyle.esButton, TGIS_FieldType.String) { EditorType = editor };
	}

	private static FieldDefinition Name()
	{
		return Text(L("119"), "Name");
	}

	private static FieldDefinition Description()
	{
		return new FieldDefinition(GetDescriptionCaption(), "Descript", TEditStyle.esButton, TGIS_FieldType.String, 255).WithDescriptionText(L("2921"));
	}

	private static FieldDefinition Tag()
	{
		return new FieldDefinition(L("2881"), "Tag", TEditStyle.esEdit, TGIS_FieldType.String, 255).WithDescriptionText(L("2922"));
	}

	/// <summary>Fields 0 to 4 of objects drawn as points or areas: name, X, Y, description, tag.</summary>
	private static FieldDefinition[] PointCommon()
	{
		return new FieldDefinition[5]
		{
			Name(),
			Real(L("269"), "X", false),
			Real(L("270"), "Y", false),
			Description(),
			Tag()
		};
	}

	/// <summary>Fields 0 to 4 of links: name, inlet node, outlet node, description, tag.</summary>
	private static FieldDefinition[] LinkCommon()
	{
		return new FieldDefinition[5]
		{
			Name(),
			Text(L("383"), "InletNode"),
			Text(L("385"), "OutletNode"),
			Description(),
			Tag()
		};
	}

	/// <summary>Fields 0 to 7 of nodes: the point fields, inflows, treatment and invert elevation.</summary>
	private static FieldDefinition[] NodeCommon()
	{
		FieldDefinition[] common = PointCommon();
		return new FieldDefinition[8]
		{
			common[0],
			common[1],
			common[2],
			common[3],
			common[4],
			Field(GetInflowsCaption(), "Inflows", TEditStyle.esButton, TGIS_FieldType.String),
			Field(GetTreatmentCaption(), "Treatment", TEditStyle.esButton, TGIS_FieldType.String),
			Length("Invert Elevation", "InvertElev")
		};
	}

	/// <summary>
	/// Joins the common fields and the kind's own ones, numbers them, and gives the fields without
	/// a description their caption as one (some callers format the description).
	/// </summary>
	private static FieldDefinition[] Build(FieldDefinition[] head, params FieldDefinition[] rest)
	{
		FieldDefinition[] fields = new FieldDefinition[head.Length + rest.Length];
		head.CopyTo(fields, 0);
		rest.CopyTo(fields, head.Length);
		return Finish(fields);
	}

	private static FieldDefinition[] Finish(FieldDefinition[] fields)
	{
		NumberFields(fields);
		foreach (FieldDefinition field in fields)
		{
			if (field.DescriptionText == null)
			{
				field.DescriptionText = field.CaptionText;
			}
		}
		return fields;
	}

	// Captions that callers compare with a field's caption to pick its editor.

	/// <summary>Caption of the description fields (a text editor).</summary>
	public static string GetDescriptionCaption()
	{
		return L("1811");
	}

	/// <summary>Caption of a time series field edited as text.</summary>
	public static string GetTimeSeriesCaption()
	{
		return L("299");
	}

	/// <summary>Caption of a node's inflows field.</summary>
	public static string GetInflowsCaption()
	{
		return "Inflows";
	}

	/// <summary>Caption of a node's treatment field.</summary>
	public static string GetTreatmentCaption()
	{
		return "Treatment";
	}

	/// <summary>Caption of the storage curve field.</summary>
	public static string GetStorageCurveCaption()
	{
		return "Storage Curve";
	}

	/// <summary>Caption of the tidal, diversion and rating curve fields.</summary>
	public static string GetCurveNameCaption()
	{
		return "Curve Name";
	}

	/// <summary>Caption of a conduit's shape curve field.</summary>
	public static string GetShapeCurveCaption()
	{
		return "Shape Curve";
	}

	/// <summary>Caption of the type fields whose value governs which fields apply.</summary>
	public static string GetTypeCaption()
	{
		return L("1158");
	}

	public static string GetButtonCaption()
	{
		return GetDescriptionCaption();
	}

	public static string GetCurveCaption()
	{
		return GetCurveNameCaption();
	}

	public static string GetSeriesCaption()
	{
		return L("299");
	}

	public static string GetFileCaption()
	{
		return "File";
	}

	public static string GetColorCaption()
	{
		return "Color";
	}

	/// <summary>Close button text, and the base of the power buttons (x², x³).</summary>
	public static string GetLetterX()
	{
		return "x";
	}

	public static string GetSquaredText()
	{
		return SquaredSymbol();
	}

	public static string GetCubedText()
	{
		return CubedSymbol();
	}

	/// <summary>Heading of a subcatchment's land use coverage fields (LU_ prefix).</summary>
	public static string GetLandUseHeading()
	{
		return LandUseCategory();
	}

	/// <summary>Heading of a subcatchment's initial buildup fields (IB_ prefix).</summary>
	public static string GetInitialBuildupHeading()
	{
		return InitialBuildupCategory();
	}

	/// <summary>Description of a land use coverage field; {0} is the land use.</summary>
	public static string GetLandUseDescriptionFormat()
	{
		return "Percent of the subcatchment area covered by land use {0}";
	}

	/// <summary>Description of an initial buildup field; {0} is the pollutant.</summary>
	public static string GetInitialBuildupDescriptionFormat()
	{
		return "Initial buildup of pollutant {0}";
	}

	/// <summary>Units of initial buildup, US and SI.</summary>
	public static string GetBuildupUnitsUS()
	{
		return " (lbs/ac)";
	}

	public static string GetBuildupUnitsSI()
	{
		return " (kg/ha)";
	}

	/// <summary>Units of the pollutant load fields, US and SI.</summary>
	public static string GetLidDrainUnitsUS()
	{
		return " (%)";
	}

	public static string GetLidDrainUnitsSI()
	{
		return " (%)";
	}

	/// <summary>Arguments of the progress text shown while time series are read.</summary>
	public static object[] GetReadingSeriesProgressArgs()
	{
		return new object[1] { L("299") };
	}

	public static string GetShapeTypeCaption()
	{
		return "Storage Shape";
	}

	/// <summary>Subcatchment fields, at the index of TSubcatch.Data (0 to 23), infiltration (25 to 33) and groundwater (35 to 50).</summary>
	public static FieldDefinition[] GetSubcatchmentFields()
	{
		if (subcatchFields == null)
		{
			subcatchFields = Build(PointCommon(),
				Text("Rain Gage", "RainGage", TEditStyle.esComboEdit),
				Text(L("384"), "Outlet", TEditStyle.esComboEdit),
				Real(L("1827"), "Area").WithUnitSuffixes(" (ac)", " (ha)"),
				Length("Width", "Width"),
				Real("% Slope", "Slope"),
				Real("% Impervious", "Imperv"),
				Real("N-Impervious", "NImperv"),
				Real("N-Pervious", "NPerv"),
				Real("Dstore-Impervious", "DSImperv").WithUnitSuffixes(" (in)", " (mm)"),
				Real("Dstore-Pervious", "DSPerv").WithUnitSuffixes(" (in)", " (mm)"),
				Real("% Zero-Impervious", "ZeroImperv"),
				Choice("Subarea Routing", "RouteTo"),
				Real("Percent Routed", "PctRouted"),
				Real("Curb Length", "CurbLength"),
				Button(L("5046"), "NPervPat", typeof(ButtonEditor2)),
				Button(L("249"), "DStorePat", typeof(ButtonEditor2)),
				Button("Infiltration Pattern", "InfilPat", typeof(ButtonEditor2)),
				Text("Snow Pack", "SnowPack", TEditStyle.esComboEdit),
				Field("LID Controls", "LIDs", TEditStyle.esReadOnly, TGIS_FieldType.Number),
				new FieldDefinition("LID List", "LIDList", TEditStyle.esReadOnly, TGIS_FieldType.String, 254),
				Real("Max. Infil. Rate", "MaxRate").WithUnitSuffixes(" (in/hr)", " (mm/hr)"),
				Real("Min. Infil. Rate", "MinRate").WithUnitSuffixes(" (in/hr)", " (mm/hr)"),
				Real("Decay Constant", "Decay").WithUnitSuffixes(" (1/hr)", " (1/hr)"),
				Real("Drying Time", "DryTime").WithUnitSuffixes(" (days)", " (days)"),
				Real("Max. Infiltration Volume", "MaxInfil").WithUnitSuffixes(" (in)", " (mm)"),
				Real("Suction Head", "Suction").WithUnitSuffixes(" (in)", " (mm)"),
				Real("Conductivity", "Conductiv").WithUnitSuffixes(" (in/hr)", " (mm/hr)"),
				Real("Initial Deficit", "InitDef"),
				Real("Curve Number", "CurveNum"),
				Field("Infiltration Parameters", "InfilParam", TEditStyle.esReadOnly, TGIS_FieldType.String),
				Text("Aquifer", "Aquifer", TEditStyle.esComboEdit),
				Text("Receiving Node", "GWNode", TEditStyle.esComboEdit),
				Length("Surface Elevation", "SurfElev"),
				Real("A1", "A1"),
				Real("B1", "B1"),
				Real("A2", "A2"),
				Real("B2", "B2"),
				Real("A3", "A3"),
				Length("Surface Water Depth", "SWDepth"),
				Length("Threshold Water Table Elevation", "ThreshElev"),
				Length("Aquifer Bottom Elevation", "AqBotElev"),
				Length("Water Table Elevation", "WTElev"),
				Real("Unsaturated Zone Moisture", "UZMoist"),
				Button("Lateral Flow Equation", "LFEquation"),
				Button("Deep Flow Equation", "DFEquation"),
				Choice("Groundwater", "GrndWater"),
				Field(L("1340"), "Length", TEditStyle.esReadOnly, TGIS_FieldType.Float).WithUnitSuffixes(AppConstants.QuestionCaption, AppConstants.WarningCaption));
		}
		return subcatchFields;
	}

	public static FieldDefinition[] SubcatchmentFields()
	{
		return GetSubcatchmentFields();
	}

	public static FieldDefinition[] SubcatchFields()
	{
		return GetSubcatchmentFields();
	}

	public static FieldDefinition[] GetSubcatchFields()
	{
		return GetSubcatchmentFields();
	}

	public static FieldDefinition[] GetFields()
	{
		return GetSubcatchmentFields();
	}

	public static FieldDefinition[] AllFields()
	{
		return GetSubcatchmentFields();
	}

	/// <summary>Infiltration model of a subcatchment, kept in a field of its own.</summary>
	public static FieldDefinition InfiltrationModelField
	{
		get
		{
			if (infilModelField == null)
			{
				infilModelField = Choice("Infiltration Model", "InfilModel");
			}
			return infilModelField;
		}
	}

	public static FieldDefinition InfilModelField => InfiltrationModelField;

	/// <summary>Junction fields, at the index of the node's Data (12 entries).</summary>
	public static FieldDefinition[] GetJunctionFields()
	{
		if (junctionFields == null)
		{
			junctionFields = Build(NodeCommon(),
				Length(L("1788"), "Depth"),
				Length("Initial Depth", "InitDepth"),
				Length("Surcharge Depth", "SurchDepth"),
				Real("Ponded Area", "PondedArea").WithUnitSuffixes(" (ft" + SquaredSymbol() + ")", " (m" + SquaredSymbol() + ")"));
		}
		return junctionFields;
	}

	public static FieldDefinition[] JunctionFields()
	{
		return GetJunctionFields();
	}

	public static FieldDefinition[] NodeFields()
	{
		return GetJunctionFields();
	}

	public static FieldDefinition[] GetNodeFields()
	{
		return GetJunctionFields();
	}

	/// <summary>Outfall fields, at the index of the node's Data (15 entries).</summary>
	public static FieldDefinition[] OutfallFields()
	{
		if (outfallFields == null)
		{
			outfallFields = Build(NodeCommon(),
				Choice("Tide Gate", "FlapGate"),
				Text("Route To", "RouteTo", TEditStyle.esComboEdit),
				Choice(GetTypeCaption(), "Type"),
				Length("Fixed Stage", "FixedStage"),
				Button(GetCurveNameCaption(), "TidalCurve"),
				// A field apart from the node's inflow series (GetNodeInflowFields()[2], "TimeSeries") on the same layer.
				Button(L("299"), "StageTS"),
				Text("Stage Data", "StageData"));
		}
		return outfallFields;
	}

	public static FieldDefinition[] GetOutfallFields()
	{
		return OutfallFields();
	}

	/// <summary>Flow divider fields, at the index of the node's Data (19 entries).</summary>
	public static FieldDefinition[] GetDividerFields()
	{
		if (dividerFields == null)
		{
			dividerFields = Build(NodeCommon(),
				Length(L("1788"), "Depth"),
				Length("Initial Depth", "InitDepth"),
				Length("Surcharge Depth", "SurchDepth"),
				Real("Ponded Area", "PondedArea").WithUnitSuffixes(" (ft" + SquaredSymbol() + ")", " (m" + SquaredSymbol() + ")"),
				Text("Diverted Link", "DivLink", TEditStyle.esComboEdit),
				Choice(GetTypeCaption(), "Type"),
				Real("Cutoff Flow", "CutoffFlow"),
				Button(GetCurveNameCaption(), "DivCurve"),
				Real("Min. Flow", "MinFlow"),
				Length("Max. Depth", "WeirDepth"),
				Real("Coefficient", "WeirCoeff"));
		}
		return dividerFields;
	}

	/// <summary>Storage unit fields, at the index of the node's Data (23 entries).</summary>
	public static FieldDefinition[] GetStorageUnitFields()
	{
		if (storageFields == null)
		{
			storageFields = Build(NodeCommon(),
				Length(L("1788"), "Depth"),
				Length("Initial Depth", "InitDepth"),
				Length("Surcharge Depth", "SurchDepth"),
				Real("Ponded Area", "PondedArea").WithUnitSuffixes(" (ft" + SquaredSymbol() + ")", " (m" + SquaredSymbol() + ")"),
				Real("Evaporation Factor", "EvapFactor"),
				Real("Seepage Rate", "SeepRate").WithUnitSuffixes(" (in/hr)", " (mm/hr)"),
				Choice(GetShapeTypeCaption(), "ShapeCurve"),
				Real("Coefficient", "Coeff"),
				Real("Exponent", "Exponent"),
				Real("Constant", "Constant"),
				Button(GetStorageCurveCaption(), "CurveName"),
				Length("Major Axis Length", "MajorAxis"),
				Length("Minor Axis Length", "MinorAxis"),
				Real("Side Slope", "SideSlope"),
				Length("Height", "Height"));
		}
		return storageFields;
	}

	public static FieldDefinition[] GetStorageFields()
	{
		return GetStorageUnitFields();
	}

	public static FieldDefinition[] StorageFields()
	{
		return GetStorageUnitFields();
	}

	public static FieldDefinition[] GetStandardFields()
	{
		return GetStorageUnitFields();
	}

	/// <summary>Seepage loss of a storage unit (its InfilData): suction head, conductivity, initial deficit.</summary>
	public static FieldDefinition[] GetSeepageLossFields()
	{
		if (storageInfilFields == null)
		{
			string[] captions = GetSeepageLossCaptions();
			storageInfilFields = new FieldDefinition[3]
			{
				Real(captions[0], "SuctHead").WithUnitSuffixes(" (in)", " (mm)").WithDescriptionText(GetSurchargeDescriptions()[0]),
				Real(captions[1], "Conduct").WithUnitSuffixes(" (in/hr)", " (mm/hr)").WithDescriptionText(GetSurchargeDescriptions()[1]),
				Real(captions[2], "InitDefic").WithDescriptionText(GetSurchargeDescriptions()[2])
			};
			Finish(storageInfilFields);
		}
		return storageInfilFields;
	}

	public static FieldDefinition[] GetStorageInfilFields()
	{
		return GetSeepageLossFields();
	}

	public static FieldDefinition[] GetSurchargeFields()
	{
		return GetSeepageLossFields();
	}

	public static FieldDefinition[] StorageExtraFields()
	{
		return GetSeepageLossFields();
	}

	/// <summary>Captions of the seepage loss fields.</summary>
	public static string[] GetSeepageLossCaptions()
	{
		return new string[3] { "Suction Head", "Conductivity", "Initial Deficit" };
	}

	/// <summary>Descriptions of the seepage loss fields; the second has a place for the units.</summary>
	public static string[] GetSurchargeDescriptions()
	{
		return new string[3] { "Soil capillary suction head", "Soil saturated hydraulic conductivity {0}", "Initial soil moisture deficit (fraction)" };
	}

	public static string GetSurchargeHeading()
	{
		return "Seepage Loss";
	}

	public static string StorageExtraCategory()
	{
		return GetSurchargeHeading();
	}

	/// <summary>
	/// Inflow fields of a node: direct inflow baseline, baseline pattern, time series and scale
	/// factor (0 to 3), dry weather flow average and its four patterns (4 to 8), RDII unit
	/// hydrograph and sewershed area (9, 10).
	/// </summary>
	public static FieldDefinition[] GetNodeInflowFields()
	{
		if (inflowFields == null)
		{
			inflowFields = new FieldDefinition[11]
			{
				Real(L("2967"), "BaseFlow"),
				Text("Baseline Pattern", "BasePat", TEditStyle.esComboEdit),
				Text(L("299"), "TimeSeries", TEditStyle.esComboEdit),
				Real("Scale Factor", "SFactor"),
				Real("Average Value", "DWF"),
				Text("Monthly Pattern", "MonthPat", TEditStyle.esComboEdit),
				Text("Daily Pattern", "DailyPat", TEditStyle.esComboEdit),
				Text("Hourly Pattern", "HourlyPat", TEditStyle.esComboEdit),
				Text("Weekend Pattern", "WkEndPat", TEditStyle.esComboEdit),
				Text("Unit Hydrograph", "UnitHyd", TEditStyle.esComboEdit),
				Real("Sewershed Area", "IIArea").WithUnitSuffixes(" (ac)", " (ha)")
			};
			Finish(inflowFields);
		}
		return inflowFields;
	}

	public static FieldDefinition[] InflowFields()
	{
		return GetNodeInflowFields();
	}

	public static FieldDefinition[] GetInflowFields()
	{
		return GetNodeInflowFields();
	}

	public static FieldDefinition[] NodeInflowFields()
	{
		return GetNodeInflowFields();
	}

	/// <summary>Headings of the node groups; entry 5 heads the inflow fields.</summary>
	public static FieldDefinition[] NodeGroupHeaders()
	{
		if (nodeGroupHeaders == null)
		{
			nodeGroupHeaders = new FieldDefinition[6]
			{
				new FieldDefinition("Junction", TEditStyle.esHeading, TGIS_FieldType.String),
				new FieldDefinition("Outfall", TEditStyle.esHeading, TGIS_FieldType.String),
				new FieldDefinition("Divider", TEditStyle.esHeading, TGIS_FieldType.String),
				new FieldDefinition("Storage", TEditStyle.esHeading, TGIS_FieldType.String),
				new FieldDefinition("Treatment", TEditStyle.esHeading, TGIS_FieldType.String),
				new FieldDefinition(GetInflowsCaption(), TEditStyle.esHeading, TGIS_FieldType.String)
			};
		}
		return nodeGroupHeaders;
	}

	/// <summary>Rim elevation of a node: invert elevation plus maximum depth, kept on the layer only.</summary>
	public static FieldDefinition GetRimElevationDefinition()
	{
		if (rimElevationField == null)
		{
			rimElevationField = new FieldDefinition("Rim Elevation", "RimElev", TEditStyle.esReadOnly, TGIS_FieldType.Float).WithUnitSuffixes(AppConstants.QuestionCaption, AppConstants.WarningCaption)
				.WithDescriptionText("Elevation of the rim of the {0}: its invert elevation plus its maximum depth");
		}
		return rimElevationField;
	}

	public static FieldDefinition RimElevationField()
	{
		return GetRimElevationDefinition();
	}

	public static FieldDefinition GetRimElevationField()
	{
		return GetRimElevationDefinition();
	}

	/// <summary>Ponded area of a node; its description has a place for the kind of node.</summary>
	public static FieldDefinition PondedAreaField()
	{
		FieldDefinition field = GetJunctionFields()[11];
		return new FieldDefinition(field.CaptionText, field.ShortName, field.Style, field.LayerFieldType)
			.WithUnitSuffixes(field.Suffixes[0], field.Suffixes[1])
			.WithDescriptionText("Area subject to surface ponding once the water depth exceeds the maximum depth of the {0}");
	}

	/// <summary>Conduit fields, at the index of the link's Data (29 entries).</summary>
	public static FieldDefinition[] ConduitFields()
	{
		if (conduitFields == null)
		{
			conduitFields = Build(LinkCommon(),
				Length(L("1340"), "Length"),
				Real(L("1856"), "Roughness"),
				Length("Inlet Offset", "InOffset"),
				Length("Outlet Offset", "OutOffset"),
				Real("Initial Flow", "InitFlow"),
				Real("Maximum Flow", "MaxFlow"),
				Real("Entry Loss Coeff.", "EntryLoss"),
				Real("Exit Loss Coeff.", "ExitLoss"),
				Real("Avg. Loss Coeff.", "AvgLoss"),
				Real(L("466"), "Seepage").WithUnitSuffixes(" (in/hr)", " (mm/hr)"),
				Choice("Flap Gate", "FlapGate"),
				Choice("Cross-Section", "XSection"),
				Length("Max. Depth", "Geom1"),
				Length("Geom2", "Geom2"),
				Real("Geom3", "Geom3"),
				Real("Geom4", "Geom4"),
				Field("Barrels", "Barrels", TEditStyle.esEdit, TGIS_FieldType.Number),
				Text("Transect", "Transect", TEditStyle.esComboEdit),
				Button(GetShapeCurveCaption(), "ShapeCurve"),
				Button("Culvert Code", "Culvert"),
				Choice("Inlet", "Inlet"),
				Text("Street", "Street", TEditStyle.esComboEdit),
				Choice("Dummy", "Dummy"),
				Field("Slope", "Slope", TEditStyle.esReadOnly, TGIS_FieldType.Float).WithDigits(5));
			conduitFields[9].WithDescriptionText("Initial flow in the conduit ({0})");
			conduitFields[10].WithDescriptionText("Maximum flow allowed in the conduit ({0})");
		}
		return conduitFields;
	}

	public static FieldDefinition[] GetConduitFields()
	{
		return ConduitFields();
	}

	public static FieldDefinition[] GetFieldDefinitions()
	{
		return ConduitFields();
	}

	/// <summary>Pump fields, at the index of the link's Data (9 entries).</summary>
	public static FieldDefinition[] PumpFields()
	{
		if (pumpFields == null)
		{
			pumpFields = Build(LinkCommon(),
				Button(L("3059"), "PumpCurve"),
				Choice(L("3093"), "InitStatus"),
				Length("Startup Depth", "StartDepth"),
				Length("Shutoff Depth", "ShutDepth"));
		}
		return pumpFields;
	}

	public static FieldDefinition[] GetPumpFields()
	{
		return PumpFields();
	}

	/// <summary>Orifice fields, at the index of the link's Data (13 entries).</summary>
	public static FieldDefinition[] OrificeFields()
	{
		if (orificeFields == null)
		{
			orificeFields = Build(LinkCommon(),
				Choice(GetTypeCaption(), "Type"),
				Choice("Shape", "XSection"),
				Length("Height", "Height"),
				Length("Width", "Width"),
				Length("Inlet Offset", "InOffset"),
				Real("Discharge Coeff.", "DischCoeff"),
				Choice("Flap Gate", "FlapGate"),
				Real("Time to Open/Close", "OpenTime").WithUnitSuffixes(" (hrs)", " (hrs)"));
		}
		return orificeFields;
	}

	public static FieldDefinition[] GetOrificeFields()
	{
		return OrificeFields();
	}

	/// <summary>Weir fields, at the index of the link's Data (18 entries).</summary>
	public static FieldDefinition[] WeirFields()
	{
		if (weirFields == null)
		{
			weirFields = Build(LinkCommon(),
				Choice(GetTypeCaption(), "Type"),
				Length("Height", "Height"),
				Length("Length", "WeirLength"),
				Real("Side Slope", "SideSlope"),
				Length("Inlet Offset", "InOffset"),
				Real("Discharge Coeff.", "DischCoeff"),
				Choice("Flap Gate", "FlapGate"),
				Field("End Contractions", "EndContr", TEditStyle.esEdit, TGIS_FieldType.Number),
				Real("End Coeff.", "EndCoeff"),
				Choice("Can Surcharge", "Surcharge"),
				Button(GetCurveNameCaption(), "CoeffCurve"),
				Length("Road Width", "RoadWidth"),
				Choice("Road Surface", "RoadSurf"));
		}
		return weirFields;
	}

	public static FieldDefinition[] GetWeirFields()
	{
		return WeirFields();
	}

	/// <summary>Weir fields, as the scripting objects edit them.</summary>
	public static FieldDefinition[] ScriptEditSource()
	{
		return WeirFields();
	}

	/// <summary>Outlet fields, at the index of the link's Data (11 entries).</summary>
	public static FieldDefinition[] OutletFields()
	{
		if (outletFields == null)
		{
			outletFields = Build(LinkCommon(),
				Length("Inlet Offset", "InOffset"),
				Choice("Flap Gate", "FlapGate"),
				Choice("Rating Curve", "CurveType"),
				Real("Functional Coeff.", "Coeff"),
				Real("Functional Exponent", "Exponent"),
				Button(GetCurveNameCaption(), "RatingCurv"));
		}
		return outletFields;
	}

	public static FieldDefinition[] GetOutletFields()
	{
		return OutletFields();
	}

	/// <summary>Field names of each link kind; their lengths size the link's Data.</summary>
	public static string[] ConduitFieldNames => FieldNames(ConduitFields());

	public static string[] PumpFieldNames => FieldNames(PumpFields());

	public static string[] OrificeFieldNames => FieldNames(OrificeFields());

	public static string[] WeirFieldNames => FieldNames(WeirFields());

	public static string[] OutletFieldNames => FieldNames(OutletFields());

	private static string[] FieldNames(FieldDefinition[] fields)
	{
		string[] names = new string[fields.Length];
		for (int i = 0; i < fields.Length; i++)
		{
			names[i] = fields[i].ShortName;
		}
		return names;
	}

	/// <summary>
	/// Pollutant fields, at the index of TPollutant.Data: name, units, rain, groundwater, RDII, dry
	/// weather and initial concentrations, decay, snow only, co-pollutant and its fraction.
	/// </summary>
	public static FieldDefinition[] PollutantFields()
	{
		if (pollutantFields == null)
		{
			pollutantFields = new FieldDefinition[11]
			{
				Name(),
				Choice("Units", "Units"),
				Real("Rain Concen.", "CRain"),
				Real("GW Concen.", "CGW"),
				Real("I&I Concen.", "CRDII"),
				Real("DWF Concen.", "CDWF"),
				Real("Init. Concen.", "CInit"),
				Real("Decay Coeff.", "Decay").WithUnitSuffixes(" (1/days)", " (1/days)"),
				Choice("Snow Only", "SnowOnly"),
				Text("Co-Pollutant", "CoPollut", TEditStyle.esComboEdit),
				Real("Co-Fraction", "CoFrac")
			};
			Finish(pollutantFields);
		}
		return pollutantFields;
	}

	public static FieldDefinition[] GetPollutantFields()
	{
		return PollutantFields();
	}

	/// <summary>Descriptions of the pollutant fields, index for index with PollutantFields.</summary>
	public static string[] GetPollutantDescriptions()
	{
		FieldDefinition[] fields = PollutantFields();
		string[] descriptions = new string[fields.Length];
		for (int i = 0; i < fields.Length; i++)
		{
			descriptions[i] = fields[i].DescriptionText ?? fields[i].CaptionText;
		}
		return descriptions;
	}

	/// <summary>Name, X, Y, description and tag, the fields every object has.</summary>
	public static FieldDefinition[] GetCommonFields()
	{
		return PointCommon();
	}

	/// <summary>The tag field, which every object layer carries.</summary>
	public static FieldDefinition TagFieldDefinition
	{
		get
		{
			if (tagFieldDefinition == null)
			{
				tagFieldDefinition = Tag();
			}
			return tagFieldDefinition;
		}
	}

	/// <summary>Group headings of the layer attributes.</summary>
	public static string AquiferCategory()
	{
		return "  Aquifer";
	}

	public static string LandUseCategory()
	{
		return "  Land Uses";
	}

	public static string InitialBuildupCategory()
	{
		return "  Initial Buildup";
	}
}

using System;
using TatukGIS.NDK;

/// <summary>
/// Catalog of the stormwater model's object kinds and their fields: for each kind (subcatchment,
/// junction, outfall, divider, storage unit, conduit, pump, orifice, weir, outlet, pollutant) the
/// field list at the index of the object's Data array, as the input reader and writer use it, plus
/// the keyword lists of the input file and the default data. The lists are built on first use in
/// the current language and dropped by smethod_29.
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
		public const TUnitSystem const_0 = TUnitSystem.usUS;

		public const TUnitSystem const_1 = TUnitSystem.SI;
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
	public static void smethod_29()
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

	/// <summary>Sets each field's position in its list (FieldDefinition.int_2).</summary>
	public static void smethod_10(FieldDefinition[] fields)
	{
		for (int i = 0; i < fields.Length; i++)
		{
			if (fields[i] != null)
			{
				fields[i].int_2 = i;
			}
		}
	}

	public static void Register(FieldDefinition[] fields)
	{
		smethod_10(fields);
	}

	public static void RegisterFields(FieldDefinition[] fields)
	{
		smethod_10(fields);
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
		return new FieldDefinition(caption, name, TEditStyle.esEdit, TGIS_FieldType.Float, analysed).method_17(6);
	}

	/// <summary>A real field in feet or metres.</summary>
	private static FieldDefinition Length(string caption, string name)
	{
		return Real(caption, name).method_12(AppConstants.QuestionCaption, AppConstants.WarningCaption);
	}

	private static FieldDefinition Choice(string caption, string name)
	{
		return new FieldDefinition(caption, name, TEditStyle.esComboList, TGIS_FieldType.String);
	}

	private static FieldDefinition Button(string caption, string name, Type editor = null)
	{
		return new FieldDefinition(caption, name, TEditStyle.esButton, TGIS_FieldType.String) { type_0 = editor };
	}

	private static FieldDefinition Name()
	{
		return Text(L("119"), "Name");
	}

	private static FieldDefinition Description()
	{
		return new FieldDefinition(smethod_16(), "Descript", TEditStyle.esButton, TGIS_FieldType.String, 255).method_9(L("2921"));
	}

	private static FieldDefinition Tag()
	{
		return new FieldDefinition(L("2881"), "Tag", TEditStyle.esEdit, TGIS_FieldType.String, 255).method_9(L("2922"));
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
			Field(smethod_19(), "Inflows", TEditStyle.esButton, TGIS_FieldType.String),
			Field(smethod_20(), "Treatment", TEditStyle.esButton, TGIS_FieldType.String),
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
		smethod_10(fields);
		foreach (FieldDefinition field in fields)
		{
			if (field.string_4 == null)
			{
				field.string_4 = field.string_0;
			}
		}
		return fields;
	}

	// Captions that callers compare with a field's caption to pick its editor.

	/// <summary>Caption of the description fields (a text editor).</summary>
	public static string smethod_16()
	{
		return L("1811");
	}

	/// <summary>Caption of a time series field edited as text.</summary>
	public static string smethod_28()
	{
		return L("299");
	}

	/// <summary>Caption of a node's inflows field.</summary>
	public static string smethod_19()
	{
		return "Inflows";
	}

	/// <summary>Caption of a node's treatment field.</summary>
	public static string smethod_20()
	{
		return "Treatment";
	}

	/// <summary>Caption of the storage curve field.</summary>
	public static string smethod_22()
	{
		return "Storage Curve";
	}

	/// <summary>Caption of the tidal, diversion and rating curve fields.</summary>
	public static string smethod_23()
	{
		return "Curve Name";
	}

	/// <summary>Caption of a conduit's shape curve field.</summary>
	public static string smethod_24()
	{
		return "Shape Curve";
	}

	/// <summary>Caption of the type fields whose value governs which fields apply.</summary>
	public static string smethod_26()
	{
		return L("1158");
	}

	public static string GetButtonCaption()
	{
		return smethod_16();
	}

	public static string GetCurveCaption()
	{
		return smethod_23();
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
	public static string smethod_3()
	{
		return "x";
	}

	public static string smethod_4()
	{
		return SquaredSymbol();
	}

	public static string smethod_5()
	{
		return CubedSymbol();
	}

	/// <summary>Heading of a subcatchment's land use coverage fields (LU_ prefix).</summary>
	public static string smethod_7()
	{
		return LandUseCategory();
	}

	/// <summary>Heading of a subcatchment's initial buildup fields (IB_ prefix).</summary>
	public static string smethod_8()
	{
		return InitialBuildupCategory();
	}

	/// <summary>Description of a land use coverage field; {0} is the land use.</summary>
	public static string smethod_9()
	{
		return "Percent of the subcatchment area covered by land use {0}";
	}

	/// <summary>Description of an initial buildup field; {0} is the pollutant.</summary>
	public static string smethod_11()
	{
		return "Initial buildup of pollutant {0}";
	}

	/// <summary>Units of initial buildup, US and SI.</summary>
	public static string smethod_12()
	{
		return " (lbs/ac)";
	}

	public static string smethod_13()
	{
		return " (kg/ha)";
	}

	/// <summary>Units of the LID drain fields, US and SI.</summary>
	public static string smethod_14()
	{
		return " (%)";
	}

	public static string smethod_15()
	{
		return " (%)";
	}

	/// <summary>Arguments of the progress text shown while time series are read.</summary>
	public static object[] smethod_62()
	{
		return new object[1] { L("299") };
	}

	public static string GetShapeTypeCaption()
	{
		return "Storage Shape";
	}

	/// <summary>Subcatchment fields, at the index of TSubcatch.Data (0 to 23), infiltration (25 to 33) and groundwater (35 to 50).</summary>
	public static FieldDefinition[] smethod_30()
	{
		if (subcatchFields == null)
		{
			subcatchFields = Build(PointCommon(),
				Text("Rain Gage", "RainGage", TEditStyle.esComboEdit),
				Text(L("384"), "Outlet", TEditStyle.esComboEdit),
				Real(L("1827"), "Area").method_12(" (ac)", " (ha)"),
				Length("Width", "Width"),
				Real("% Slope", "Slope"),
				Real("% Impervious", "Imperv"),
				Real("N-Impervious", "NImperv"),
				Real("N-Pervious", "NPerv"),
				Real("Dstore-Impervious", "DSImperv").method_12(" (in)", " (mm)"),
				Real("Dstore-Pervious", "DSPerv").method_12(" (in)", " (mm)"),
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
				Real("Max. Infil. Rate", "MaxRate").method_12(" (in/hr)", " (mm/hr)"),
				Real("Min. Infil. Rate", "MinRate").method_12(" (in/hr)", " (mm/hr)"),
				Real("Decay Constant", "Decay").method_12(" (1/hr)", " (1/hr)"),
				Real("Drying Time", "DryTime").method_12(" (days)", " (days)"),
				Real("Max. Infiltration Volume", "MaxInfil").method_12(" (in)", " (mm)"),
				Real("Suction Head", "Suction").method_12(" (in)", " (mm)"),
				Real("Conductivity", "Conductiv").method_12(" (in/hr)", " (mm/hr)"),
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
				Field(L("1340"), "Length", TEditStyle.esReadOnly, TGIS_FieldType.Float).method_12(AppConstants.QuestionCaption, AppConstants.WarningCaption));
		}
		return subcatchFields;
	}

	public static FieldDefinition[] SubcatchmentFields()
	{
		return smethod_30();
	}

	public static FieldDefinition[] SubcatchFields()
	{
		return smethod_30();
	}

	public static FieldDefinition[] GetSubcatchFields()
	{
		return smethod_30();
	}

	public static FieldDefinition[] GetFields()
	{
		return smethod_30();
	}

	public static FieldDefinition[] AllFields()
	{
		return smethod_30();
	}

	/// <summary>Infiltration model of a subcatchment, kept in a field of its own.</summary>
	public static FieldDefinition gclass38_1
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

	public static FieldDefinition InfilModelField => gclass38_1;

	/// <summary>Junction fields, at the index of the node's Data (12 entries).</summary>
	public static FieldDefinition[] smethod_35()
	{
		if (junctionFields == null)
		{
			junctionFields = Build(NodeCommon(),
				Length(L("1788"), "Depth"),
				Length("Initial Depth", "InitDepth"),
				Length("Surcharge Depth", "SurchDepth"),
				Real("Ponded Area", "PondedArea").method_12(" (ft" + SquaredSymbol() + ")", " (m" + SquaredSymbol() + ")"));
		}
		return junctionFields;
	}

	public static FieldDefinition[] JunctionFields()
	{
		return smethod_35();
	}

	public static FieldDefinition[] NodeFields()
	{
		return smethod_35();
	}

	public static FieldDefinition[] GetNodeFields()
	{
		return smethod_35();
	}

	/// <summary>Outfall fields, at the index of the node's Data (15 entries).</summary>
	public static FieldDefinition[] smethod_38()
	{
		if (outfallFields == null)
		{
			outfallFields = Build(NodeCommon(),
				Choice("Tide Gate", "FlapGate"),
				Text("Route To", "RouteTo", TEditStyle.esComboEdit),
				Choice(smethod_26(), "Type"),
				Length("Fixed Stage", "FixedStage"),
				Button(smethod_23(), "TidalCurve"),
				// A field apart from the node's inflow series (smethod_32()[2], "TimeSeries") on the same layer.
				Button(L("299"), "StageTS"),
				Text("Stage Data", "StageData"));
		}
		return outfallFields;
	}

	public static FieldDefinition[] GetOutfallFields()
	{
		return smethod_38();
	}

	/// <summary>Flow divider fields, at the index of the node's Data (19 entries).</summary>
	public static FieldDefinition[] smethod_40()
	{
		if (dividerFields == null)
		{
			dividerFields = Build(NodeCommon(),
				Length(L("1788"), "Depth"),
				Length("Initial Depth", "InitDepth"),
				Length("Surcharge Depth", "SurchDepth"),
				Real("Ponded Area", "PondedArea").method_12(" (ft" + SquaredSymbol() + ")", " (m" + SquaredSymbol() + ")"),
				Text("Diverted Link", "DivLink", TEditStyle.esComboEdit),
				Choice(smethod_26(), "Type"),
				Real("Cutoff Flow", "CutoffFlow"),
				Button(smethod_23(), "DivCurve"),
				Real("Min. Flow", "MinFlow"),
				Length("Max. Depth", "WeirDepth"),
				Real("Coefficient", "WeirCoeff"));
		}
		return dividerFields;
	}

	/// <summary>Storage unit fields, at the index of the node's Data (23 entries).</summary>
	public static FieldDefinition[] smethod_42()
	{
		if (storageFields == null)
		{
			storageFields = Build(NodeCommon(),
				Length(L("1788"), "Depth"),
				Length("Initial Depth", "InitDepth"),
				Length("Surcharge Depth", "SurchDepth"),
				Real("Ponded Area", "PondedArea").method_12(" (ft" + SquaredSymbol() + ")", " (m" + SquaredSymbol() + ")"),
				Real("Evaporation Factor", "EvapFactor"),
				Real("Seepage Rate", "SeepRate").method_12(" (in/hr)", " (mm/hr)"),
				Choice(GetShapeTypeCaption(), "ShapeCurve"),
				Real("Coefficient", "Coeff"),
				Real("Exponent", "Exponent"),
				Real("Constant", "Constant"),
				Button(smethod_22(), "CurveName"),
				Length("Major Axis Length", "MajorAxis"),
				Length("Minor Axis Length", "MinorAxis"),
				Real("Side Slope", "SideSlope"),
				Length("Height", "Height"));
		}
		return storageFields;
	}

	public static FieldDefinition[] GetStorageFields()
	{
		return smethod_42();
	}

	public static FieldDefinition[] StorageFields()
	{
		return smethod_42();
	}

	public static FieldDefinition[] GetStandardFields()
	{
		return smethod_42();
	}

	/// <summary>Seepage loss of a storage unit (its InfilData): suction head, conductivity, initial deficit.</summary>
	public static FieldDefinition[] smethod_44()
	{
		if (storageInfilFields == null)
		{
			string[] captions = smethod_45();
			storageInfilFields = new FieldDefinition[3]
			{
				Real(captions[0], "SuctHead").method_12(" (in)", " (mm)").method_9(GetSurchargeDescriptions()[0]),
				Real(captions[1], "Conduct").method_12(" (in/hr)", " (mm/hr)").method_9(GetSurchargeDescriptions()[1]),
				Real(captions[2], "InitDefic").method_9(GetSurchargeDescriptions()[2])
			};
			Finish(storageInfilFields);
		}
		return storageInfilFields;
	}

	public static FieldDefinition[] GetStorageInfilFields()
	{
		return smethod_44();
	}

	public static FieldDefinition[] GetSurchargeFields()
	{
		return smethod_44();
	}

	public static FieldDefinition[] StorageExtraFields()
	{
		return smethod_44();
	}

	/// <summary>Captions of the seepage loss fields.</summary>
	public static string[] smethod_45()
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
	public static FieldDefinition[] smethod_32()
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
				Real("Sewershed Area", "IIArea").method_12(" (ac)", " (ha)")
			};
			Finish(inflowFields);
		}
		return inflowFields;
	}

	public static FieldDefinition[] InflowFields()
	{
		return smethod_32();
	}

	public static FieldDefinition[] GetInflowFields()
	{
		return smethod_32();
	}

	public static FieldDefinition[] NodeInflowFields()
	{
		return smethod_32();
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
				new FieldDefinition(smethod_19(), TEditStyle.esHeading, TGIS_FieldType.String)
			};
		}
		return nodeGroupHeaders;
	}

	/// <summary>Rim elevation of a node: invert elevation plus maximum depth, kept on the layer only.</summary>
	public static FieldDefinition smethod_34()
	{
		if (rimElevationField == null)
		{
			rimElevationField = new FieldDefinition("Rim Elevation", "RimElev", TEditStyle.esReadOnly, TGIS_FieldType.Float).method_12(AppConstants.QuestionCaption, AppConstants.WarningCaption)
				.method_9("Elevation of the rim of the {0}: its invert elevation plus its maximum depth");
		}
		return rimElevationField;
	}

	public static FieldDefinition RimElevationField()
	{
		return smethod_34();
	}

	public static FieldDefinition GetRimElevationField()
	{
		return smethod_34();
	}

	/// <summary>Ponded area of a node; its description has a place for the kind of node.</summary>
	public static FieldDefinition PondedAreaField()
	{
		FieldDefinition field = smethod_35()[11];
		return new FieldDefinition(field.string_0, field.string_1, field.teditStyle_0, field.tgis_FieldType_0)
			.method_12(field.string_5[0], field.string_5[1])
			.method_9("Area subject to surface ponding once the water depth exceeds the maximum depth of the {0}");
	}

	/// <summary>Conduit fields, at the index of the link's Data (29 entries).</summary>
	public static FieldDefinition[] smethod_47()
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
				Real(L("466"), "Seepage").method_12(" (in/hr)", " (mm/hr)"),
				Choice("Flap Gate", "FlapGate"),
				Choice("Cross-Section", "XSection"),
				Length("Max. Depth", "Geom1"),
				Length("Geom2", "Geom2"),
				Real("Geom3", "Geom3"),
				Real("Geom4", "Geom4"),
				Field("Barrels", "Barrels", TEditStyle.esEdit, TGIS_FieldType.Number),
				Text("Transect", "Transect", TEditStyle.esComboEdit),
				Button(smethod_24(), "ShapeCurve"),
				Button("Culvert Code", "Culvert"),
				Choice("Inlet", "Inlet"),
				Text("Street", "Street", TEditStyle.esComboEdit),
				Choice("Dummy", "Dummy"),
				Field("Slope", "Slope", TEditStyle.esReadOnly, TGIS_FieldType.Float).method_17(5));
			conduitFields[9].method_9("Initial flow in the conduit ({0})");
			conduitFields[10].method_9("Maximum flow allowed in the conduit ({0})");
		}
		return conduitFields;
	}

	public static FieldDefinition[] GetConduitFields()
	{
		return smethod_47();
	}

	public static FieldDefinition[] GetFieldDefinitions()
	{
		return smethod_47();
	}

	/// <summary>Pump fields, at the index of the link's Data (9 entries).</summary>
	public static FieldDefinition[] smethod_49()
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
		return smethod_49();
	}

	/// <summary>Orifice fields, at the index of the link's Data (13 entries).</summary>
	public static FieldDefinition[] smethod_51()
	{
		if (orificeFields == null)
		{
			orificeFields = Build(LinkCommon(),
				Choice(smethod_26(), "Type"),
				Choice("Shape", "XSection"),
				Length("Height", "Height"),
				Length("Width", "Width"),
				Length("Inlet Offset", "InOffset"),
				Real("Discharge Coeff.", "DischCoeff"),
				Choice("Flap Gate", "FlapGate"),
				Real("Time to Open/Close", "OpenTime").method_12(" (hrs)", " (hrs)"));
		}
		return orificeFields;
	}

	public static FieldDefinition[] GetOrificeFields()
	{
		return smethod_51();
	}

	/// <summary>Weir fields, at the index of the link's Data (18 entries).</summary>
	public static FieldDefinition[] smethod_53()
	{
		if (weirFields == null)
		{
			weirFields = Build(LinkCommon(),
				Choice(smethod_26(), "Type"),
				Length("Height", "Height"),
				Length("Length", "WeirLength"),
				Real("Side Slope", "SideSlope"),
				Length("Inlet Offset", "InOffset"),
				Real("Discharge Coeff.", "DischCoeff"),
				Choice("Flap Gate", "FlapGate"),
				Field("End Contractions", "EndContr", TEditStyle.esEdit, TGIS_FieldType.Number),
				Real("End Coeff.", "EndCoeff"),
				Choice("Can Surcharge", "Surcharge"),
				Button(smethod_23(), "CoeffCurve"),
				Length("Road Width", "RoadWidth"),
				Choice("Road Surface", "RoadSurf"));
		}
		return weirFields;
	}

	public static FieldDefinition[] GetWeirFields()
	{
		return smethod_53();
	}

	/// <summary>Weir fields, as the scripting objects edit them.</summary>
	public static FieldDefinition[] ScriptEditSource()
	{
		return smethod_53();
	}

	/// <summary>Outlet fields, at the index of the link's Data (11 entries).</summary>
	public static FieldDefinition[] smethod_55()
	{
		if (outletFields == null)
		{
			outletFields = Build(LinkCommon(),
				Length("Inlet Offset", "InOffset"),
				Choice("Flap Gate", "FlapGate"),
				Choice("Rating Curve", "CurveType"),
				Real("Functional Coeff.", "Coeff"),
				Real("Functional Exponent", "Exponent"),
				Button(smethod_23(), "RatingCurv"));
		}
		return outletFields;
	}

	public static FieldDefinition[] GetOutletFields()
	{
		return smethod_55();
	}

	/// <summary>Field names of each link kind; their lengths size the link's Data.</summary>
	public static string[] ConduitFieldNames => FieldNames(smethod_47());

	public static string[] PumpFieldNames => FieldNames(smethod_49());

	public static string[] OrificeFieldNames => FieldNames(smethod_51());

	public static string[] WeirFieldNames => FieldNames(smethod_53());

	public static string[] OutletFieldNames => FieldNames(smethod_55());

	private static string[] FieldNames(FieldDefinition[] fields)
	{
		string[] names = new string[fields.Length];
		for (int i = 0; i < fields.Length; i++)
		{
			names[i] = fields[i].string_1;
		}
		return names;
	}

	/// <summary>
	/// Pollutant fields, at the index of TPollutant.Data: name, units, rain, groundwater, RDII, dry
	/// weather and initial concentrations, decay, snow only, co-pollutant and its fraction.
	/// </summary>
	public static FieldDefinition[] smethod_57()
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
				Real("Decay Coeff.", "Decay").method_12(" (1/days)", " (1/days)"),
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
		return smethod_57();
	}

	/// <summary>Descriptions of the pollutant fields, index for index with smethod_57.</summary>
	public static string[] smethod_58()
	{
		FieldDefinition[] fields = smethod_57();
		string[] descriptions = new string[fields.Length];
		for (int i = 0; i < fields.Length; i++)
		{
			descriptions[i] = fields[i].string_4 ?? fields[i].string_0;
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

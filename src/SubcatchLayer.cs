/*
 * Extends the typed SWMM layer for subcatchment polygons, moving data both ways between shape
 * attributes and subcatchment objects. FillCustomValues writes the centroid back to the object as
 * X and Y and fills the infiltration, groundwater, erosion, loading, land-use, LID and
 * seasonal-pattern attributes. ApplyFieldChange routes an edited attribute back to the matching
 * object member. InitializeFieldIndexes must run first, because both directions read the
 * InfilIndex and GwDataIndex maps it builds. The pollutant and land-use name maps are static and
 * built on first use until ClearCaches2 resets them.
 */
using PCSWMM.LyrProp;
using PCSWMM.Utility;
using System;
using System.Collections.Generic;
using TatukGIS.NDK;

internal class SubcatchLayer : TypedSwmmLayer
{
	/// <summary>
	/// Layer field name to position in InfilData, case-insensitive: catalog entries 25 through 33
	/// map to positions 0 through 8.
	/// </summary>
	internal Dictionary<string, int> InfilIndex;

	/// <summary>
	/// Catalog entries 35 through 47 map to GWData positions 0 through 12.
	/// </summary>
	internal Dictionary<string, int> GwDataIndex;

	/// <summary>
	/// Erosion label field name to position in ErosionLabels.defaultValues.
	/// </summary>
	internal Dictionary<string, int> CustomIndex;

	/// <summary>
	/// Pollutant name to loading field name. It is static, so all subcatchment layers share it.
	/// </summary>
	private static Dictionary<string, string> pollutantFieldNames;

	private static Dictionary<string, string> landUseFieldNames;

	/// <summary>
	/// The X field, found in AddObjectFields. Its FracDigits sets the centroid rounding, and a null
	/// value leaves the coordinates unrounded.
	/// </summary>
	private TField xField;

	internal static void ClearCaches2()
	{
		landUseFieldNames = null;
		pollutantFieldNames = null;
	}

	/// <summary>
	/// List index 3 and object type 0, which TypedSwmmLayer maps to subcatchment fields.
	/// </summary>
	internal SubcatchLayer(FieldCatalog.FieldDefinition[] fields) : base(fields, 3, 0)
	{
		SupportedShapes = TGIS_ShapeType.Polygon;
		DefaultShapeType = TGIS_ShapeType.Polygon;
	}

	internal override void AddObjectFields()
	{
		base.AddObjectFields();
		xField = TField.FindField(this, "X");
	}

	protected override void AddBaseFields()
	{
		base.AddBaseFields();
		AddFieldDefinitions(MainForm.GetErosionLabels().GetFields().ToArray());
		AddFieldDefinitions(SeasonalPatterns.Patterns());
	}

	protected override void AddSpecificFields()
	{
		base.AddSpecificFields();
		if (MainForm.ModelBridge.ExportOptions.IsEnabled)
		{
			AddFieldDefinitions(EventAnalysis2.GetColumnDefinitions());
		}
		AddFieldDefinitions(RunoffReportFormat.GetFieldDefinitions());
		AddFieldDefinitions(GroundwaterFields.GetDefinitions());
		if (MainForm.gclass27_0 != null)
		{
			AddFieldDefinitions(MainForm.gclass27_0.gclass38_1);
		}
	}

	protected override void FillCustomValues(TGIS_Shape shape, PCSWMM.TObject item, TGIS_FieldList values)
	{
		base.FillCustomValues(shape, item, values);
		PCSWMM.TSubcatch tsubcatch = item as PCSWMM.TSubcatch;
		if (tsubcatch != null)
		{
			// The centroid is written into the object as well as into the attribute values, so the
			// model coordinates follow the polygon. With 2 fraction digits, 123.4567 becomes
			// 123.46.
			TGIS_Point point = shape.Centroid();
			if (xField != null)
			{
				tsubcatch.X = Math.Round(point.X, xField.FracDigits);
				tsubcatch.Y = Math.Round(point.Y, xField.FracDigits);
			}
			else
			{
				tsubcatch.X = point.X;
				tsubcatch.Y = point.Y;
			}
			SetFieldValue("X", tsubcatch.X, values);
			SetFieldValue("Y", tsubcatch.Y, values);
			SetDataFields(values, InfilIndex, tsubcatch.InfilData);
			SetDataFields(values, GwDataIndex, tsubcatch.GWData);
			// Erosion fields here receive the default values, not data from the subcatchment.
			SetDataFields(values, CustomIndex, ErosionLabels.defaultValues);
			// Equation fields are left untouched when the object holds none.
			if (tsubcatch.GwLatFlowEqn != null)
			{
				SetFieldValue("LFEquation", tsubcatch.GwLatFlowEqn, values);
			}
			if (tsubcatch.GwDeepFlowEqn != null)
			{
				SetFieldValue("DFEquation", tsubcatch.GwDeepFlowEqn, values);
			}
			SetFieldValue("GrndWater", tsubcatch.HasGroundWater ? "YES" : "NO", values);
			SetFieldValue(FieldCatalog.InfiltrationModelField.ShortName, tsubcatch.InfilModel, values);
			tsubcatch.WriteLengthField(shape);
			SetLoadings(tsubcatch, values);
			SetLandUses(tsubcatch, values);
			// Catalog entry 24 receives the LID IDs joined into one string, and entry 23 receives
			// the number of LIDs.
			string attributeName = FieldCatalog.GetSubcatchmentFields()[24].GetLayerFieldName();
			SetFieldValue(attributeName, PCSWMM.TSubcatch.JoinLidIds(tsubcatch.LIDs), values);
			attributeName = FieldCatalog.GetSubcatchmentFields()[23].GetLayerFieldName();
			SetFieldValue(attributeName, tsubcatch.LIDs.Count, values);
			SetSeasonPatterns(tsubcatch, values);
		}
	}

	private void SetSeasonPatterns(PCSWMM.TSubcatch subcatch, TGIS_FieldList values)
	{
		// Pattern slot i goes to the i-th seasonal pattern field. Empty slots keep whatever the
		// value list already holds.
		for (int i = 0; i < subcatch.SeasonPatts.Length; i++)
		{
			if (!string.IsNullOrEmpty(subcatch.SeasonPatts[i]))
			{
				SetFieldValue(SeasonalPatterns.Patterns()[i].ShortName, subcatch.SeasonPatts[i], values);
			}
		}
	}

	private void SetLoadings(PCSWMM.TSubcatch subcatch, TGIS_FieldList values)
	{
		// When the subcatchment has no loadings, nothing is set and no cache is built.
		if (subcatch.Loadings == null || subcatch.Loadings.Count == 0)
		{
			return;
		}
		if (pollutantFieldNames == null)
		{
			pollutantFieldNames = BuildPollutantFieldNames();
		}
		foreach (PCSWMM.TSubcatch.TLoadings next in subcatch.Loadings)
		{
			// Loadings whose pollutant has no matching field are skipped.
			if (pollutantFieldNames.ContainsKey(next.PollutName))
			{
				string attributeName;
				pollutantFieldNames.TryGetValue(next.PollutName, out attributeName);
				SetFieldValue(attributeName, next.Loadings, values);
			}
		}
	}

	private Dictionary<string, string> BuildPollutantFieldNames()
	{
		Dictionary<string, string> dictionary = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		// Pollutant fields start right after the block BuildLandUseFieldNames reads, at the
		// subcatchment field count plus the item count of project list 27. For example, 60 fields
		// and 3 items put pollutants at entry 63 onward. A repeated ModelObjectName would make Add
		// throw.
		for (int i = FieldCatalog.GetSubcatchmentFields().Length + MainForm.imethod_0().Lists[27].Count; i < MainForm.gclass27_0.gclass38_0.Length; i++)
		{
			FieldCatalog.FieldDefinition definition = MainForm.gclass27_0.gclass38_0[i];
			dictionary.Add(definition.ModelObjectName, definition.GetLayerFieldName());
		}
		return dictionary;
	}

	private void SetLandUses(PCSWMM.TSubcatch subcatch, TGIS_FieldList values)
	{
		if (subcatch.LandUses == null || subcatch.LandUses.Count == 0)
		{
			return;
		}
		if (landUseFieldNames == null)
		{
			landUseFieldNames = BuildLandUseFieldNames();
		}
		foreach (PCSWMM.TSubcatch.TCoverage next in subcatch.LandUses)
		{
			if (landUseFieldNames.ContainsKey(next.landuseName))
			{
				string attributeName;
				landUseFieldNames.TryGetValue(next.landuseName, out attributeName);
				SetFieldValue(attributeName, next.Percent, values);
			}
		}
	}

	private Dictionary<string, string> BuildLandUseFieldNames()
	{
		Dictionary<string, string> dictionary = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		// Reads the extended catalog from the end of the subcatchment fields up to that end plus
		// the count of project list 27. With 60 fields and 3 items, that is entries 60, 61 and 62.
		int[] array = new int[]
		{
			FieldCatalog.GetSubcatchmentFields().Length + MainForm.imethod_0().Lists[27].Count,
			FieldCatalog.GetSubcatchmentFields().Length
		};
		int i = array[1];
		int end = array[0];
		while (i < end)
		{
			FieldCatalog.FieldDefinition definition = MainForm.gclass27_0.gclass38_0[i];
			dictionary.Add(definition.ModelObjectName, definition.GetLayerFieldName());
			i++;
		}
		return dictionary;
	}

	internal override void ApplyFieldChange(TGIS_ShapeFieldChangeEventArgs e)
	{
		base.ApplyFieldChange(e);
		TGIS_FieldInfo tGIS_FieldInfo = this.FieldInfo(e.Id);
		// Checks run in this order and the first match wins, so a name found in InfilIndex never
		// reaches the later tests.
		if (InfilIndex.ContainsKey(tGIS_FieldInfo.Name))
		{
			ApplyInfilField(e.Shape, tGIS_FieldInfo.Name);
			return;
		}
		if (GwDataIndex.ContainsKey(tGIS_FieldInfo.Name))
		{
			ApplyGwDataField(e.Shape, tGIS_FieldInfo.Name);
			return;
		}
		if (AppHelpers.EqualsIgnoreCaseTrimmed(tGIS_FieldInfo.Name, FieldCatalog.GetSubcatchmentFields()[50].GetLayerFieldName()))
		{
			ApplyGroundWaterFlag(e.Shape, tGIS_FieldInfo.Name);
			return;
		}
		if (AppHelpers.EqualsIgnoreCaseTrimmed(tGIS_FieldInfo.Name, FieldCatalog.GetSubcatchmentFields()[48].GetLayerFieldName()))
		{
			ApplyFlowEquation(e.Shape, tGIS_FieldInfo.Name, true);
			return;
		}
		if (AppHelpers.EqualsIgnoreCaseTrimmed(tGIS_FieldInfo.Name, FieldCatalog.GetSubcatchmentFields()[49].GetLayerFieldName()))
		{
			ApplyFlowEquation(e.Shape, tGIS_FieldInfo.Name, false);
			return;
		}
		// Loading and land-use fields are recognized only by their IB_ and LU_ prefixes, tested
		// with StartsWith.
		if (tGIS_FieldInfo.Name.StartsWith("IB_"))
		{
			ApplyLoadingField(e.Shape, tGIS_FieldInfo.Name);
			return;
		}
		if (tGIS_FieldInfo.Name.StartsWith("LU_"))
		{
			ApplyLandUseField(e.Shape, tGIS_FieldInfo.Name);
		}
	}

	internal override bool IsDefinedField(string fieldName)
	{
		if (string.IsNullOrEmpty(fieldName))
		{
			return false;
		}
		if (InfilIndex.ContainsKey(fieldName))
		{
			return true;
		}
		if (GwDataIndex.ContainsKey(fieldName))
		{
			return true;
		}
		if (AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, FieldCatalog.GetSubcatchmentFields()[48].GetLayerFieldName()))
		{
			return true;
		}
		if (AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, FieldCatalog.GetSubcatchmentFields()[49].GetLayerFieldName()))
		{
			return true;
		}
		if (fieldName.StartsWith("IB_"))
		{
			return true;
		}
		if (fieldName.StartsWith("LU_"))
		{
			return true;
		}
		// Seasonal pattern fields count as defined only when the configured SWMM version passes
		// IsVersion52.
		if (SwmmVersions.IsVersion52(MainForm.gclass1_0.swmmVersion) && SeasonalPatterns.TryFindPattern(fieldName, out _))
		{
			return true;
		}
		return base.IsDefinedField(fieldName);
	}

	private void ApplyLandUseField(TGIS_Shape shape, string fieldName)
	{
		FieldCatalog.FieldDefinition definition = null;
		// Searches the extended catalog past the subcatchment fields for the definition whose
		// layer name matches. Its caption, not the field name, is passed as the land-use name. A
		// match with no subcatchment behind the shape keeps searching.
		for (int i = FieldCatalog.GetSubcatchmentFields().Length; i < MainForm.gclass27_0.gclass38_0.Length; i++)
		{
			FieldCatalog.FieldDefinition candidate = MainForm.gclass27_0.gclass38_0[i];
			if (AppHelpers.EqualsIgnoreCaseTrimmed(candidate.GetLayerFieldName(), fieldName))
			{
				definition = candidate;
				PCSWMM.TObject tObject = FindObject(shape);
				PCSWMM.TSubcatch tsubcatch = tObject as PCSWMM.TSubcatch;
				if (tsubcatch != null)
				{
					tsubcatch.SetLandUse(definition.CaptionText, shape.GetField(fieldName));
					return;
				}
			}
		}
	}

	private void ApplyLoadingField(TGIS_Shape shape, string fieldName)
	{
		FieldCatalog.FieldDefinition definition = null;
		// Same search as ApplyLandUseField, except that the caption goes to SetLoading as the
		// pollutant.
		for (int i = FieldCatalog.GetSubcatchmentFields().Length; i < MainForm.gclass27_0.gclass38_0.Length; i++)
		{
			FieldCatalog.FieldDefinition candidate = MainForm.gclass27_0.gclass38_0[i];
			if (AppHelpers.EqualsIgnoreCaseTrimmed(candidate.GetLayerFieldName(), fieldName))
			{
				definition = candidate;
				PCSWMM.TObject tObject = FindObject(shape);
				PCSWMM.TSubcatch tsubcatch = tObject as PCSWMM.TSubcatch;
				if (tsubcatch != null)
				{
					tsubcatch.SetLoading(definition.CaptionText, shape.GetField(fieldName));
					return;
				}
			}
		}
	}

	private void ApplyFlowEquation(TGIS_Shape shape, string fieldName, bool lateral)
	{
		PCSWMM.TObject tObject = FindObject(shape);
		PCSWMM.TSubcatch tsubcatch = tObject as PCSWMM.TSubcatch;
		if (tsubcatch != null)
		{
			if (lateral)
			{
				tsubcatch.GwLatFlowEqn = AppHelpers.GetShapeFieldString(shape, fieldName);
			}
			else
			{
				tsubcatch.GwDeepFlowEqn = AppHelpers.GetShapeFieldString(shape, fieldName);
			}
		}
	}

	private void ApplyGroundWaterFlag(TGIS_Shape shape, string fieldName)
	{
		PCSWMM.TObject tObject = FindObject(shape);
		PCSWMM.TSubcatch tsubcatch = tObject as PCSWMM.TSubcatch;
		if (tsubcatch != null)
		{
			string text = AppHelpers.GetShapeFieldString(shape, fieldName);
			// Only text equal to YES under EqualsIgnoreCaseTrimmed turns groundwater on; anything
			// else turns it off.
			tsubcatch.HasGroundWater = AppHelpers.EqualsIgnoreCaseTrimmed(text, "YES");
		}
	}

	private void ApplyGwDataField(TGIS_Shape shape, string fieldName)
	{
		int index;
		// ApplyFieldChange calls this only after GwDataIndex.ContainsKey succeeds, so the index
		// found here is a real position.
		GwDataIndex.TryGetValue(fieldName, out index);
		PCSWMM.TObject tObject = FindObject(shape);
		PCSWMM.TSubcatch tsubcatch = tObject as PCSWMM.TSubcatch;
		if (tsubcatch != null)
		{
			tsubcatch.GWData[index] = AppHelpers.GetShapeFieldString(shape, fieldName);
		}
	}

	private void ApplyInfilField(TGIS_Shape shape, string fieldName)
	{
		int index;
		InfilIndex.TryGetValue(fieldName, out index);
		PCSWMM.TObject tObject = FindObject(shape);
		PCSWMM.TSubcatch tsubcatch = tObject as PCSWMM.TSubcatch;
		if (tsubcatch != null)
		{
			tsubcatch.InfilData[index] = AppHelpers.GetShapeFieldString(shape, fieldName);
		}
	}

	protected override void InitializeFieldIndexes()
	{
		// All three maps are rebuilt on every call, replacing the earlier ones.
		base.InitializeFieldIndexes();
		BuildInfilIndex();
		BuildGwDataIndex();
		BuildCustomIndex();
	}

	private void BuildGwDataIndex()
	{
		GwDataIndex = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
		for (int i = 35; i < 48; i++)
		{
			GwDataIndex.Add(FieldCatalog.GetSubcatchmentFields()[i].GetLayerFieldName(), i - 35);
		}
	}

	private void BuildInfilIndex()
	{
		InfilIndex = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
		for (int i = 25; i <= 33; i++)
		{
			InfilIndex.Add(FieldCatalog.GetSubcatchmentFields()[i].GetLayerFieldName(), i - 25);
		}
	}

	private void BuildCustomIndex()
	{
		CustomIndex = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
		List<FieldCatalog.FieldDefinition> list = MainForm.GetErosionLabels().GetFields();
		for (int i = 0; i < list.Count; i++)
		{
			// Definitions beyond the length of ErosionLabels.defaultValues get no index, keeping
			// SetDataFields within that array.
			if (i >= ErosionLabels.defaultValues.Length)
			{
				continue;
			}
			CustomIndex.Add(list[i].GetLayerFieldName(), i);
		}
	}
}

/*
 * Extends the typed SWMM layer for link objects with inlet-usage attributes, control-rule flags
 * and a computed slope. When a shape attribute changes, ApplyFieldChange pushes inlet and outlet
 * node names and inlet data into the matching link object. It also keeps elliptical and arch size
 * codes and dimensions consistent with each other. AddObjectFields caches node inverts that
 * FillCustomValues uses through ComputeSlope, and OnSetupComplete empties that cache. A static
 * cache of control-rule object IDs is shared by all instances until ClearCtrlRuleIds resets it.
 */
using PCSWMM.LyrProp;
using PCSWMM.Utility;
using System;
using System.Collections.Generic;
using TatukGIS.NDK;

internal class LinkLayer2 : TypedSwmmLayer
{
	/// <summary>
	/// Maps inlet property layer field names, case-insensitively, to their position in
	/// FormInletUsage.GetInletProperties(). It is built only for object type 5, which
	/// TypedSwmmLayer maps to conduit fields, and stays null otherwise.
	/// </summary>
	internal Dictionary<string, int> InletUsageIndex;

	/// <summary>
	/// Static, so one lazily loaded set of control-rule object IDs serves every link layer until
	/// ClearCtrlRuleIds sets it to null.
	/// </summary>
	private static Dictionary<string, int> ctrlRuleIds;

	/// <summary>
	/// Fixed at construction: true only for a project-backed layer when MainForm reports valid
	/// conduits. It chooses the drop formula in ComputeSlope.
	/// </summary>
	private bool offsetsAreDepths;

	/// <summary>
	/// Rounding digits for the slope: 5 by default, replaced by the Slope field's FracDigits in
	/// AddObjectFields.
	/// </summary>
	private int slopeDigits;

	/// <summary>
	/// Node ID to invert, case-insensitive. It is filled in AddObjectFields and emptied in
	/// OnSetupComplete, after which ComputeSlope finds no nodes and returns 0.
	/// </summary>
	private Dictionary<string, double> nodeInverts;

	/// <summary>
	/// Re-entry guard: while it is set, nested calls run only base.ApplyFieldChange. If the
	/// SetField calls below raise further field-change events, they do not run this syncing again.
	/// </summary>
	private bool isUpdating;

	internal static void ClearCtrlRuleIds() => ctrlRuleIds = null;

	internal LinkLayer2(FieldCatalog.FieldDefinition[] fields, int listIndex, int objectType) : base(fields, listIndex, objectType)
	{
		slopeDigits = 5;
		SupportedShapes = TGIS_ShapeType.Arc;
		DefaultShapeType = TGIS_ShapeType.Arc;
		offsetsAreDepths = GetIsProjectBacked() && MainForm.HasValidConduits();
	}

	internal override void ApplyFieldChange(TGIS_ShapeFieldChangeEventArgs e)
	{
		base.ApplyFieldChange(e);
		if (isUpdating)
		{
			return;
		}
		try
		{
			isUpdating = true;
			TGIS_FieldInfo fieldInfo;
			fieldInfo = this.FieldInfo(e.Id);
			if (AppHelpers.EqualsIgnoreCaseTrimmed(fieldInfo.Name, "InletNode"))
			{
				PCSWMM.TObject tObject = FindObject(e.Shape);
				PCSWMM.TLink tLink = tObject as PCSWMM.TLink;
				if (tLink != null)
				{
					tLink.Node1 = AppHelpers.GetShapeFieldString(e.Shape, fieldInfo.Name);
				}
			}
			else if (AppHelpers.EqualsIgnoreCaseTrimmed(fieldInfo.Name, "OutletNode"))
			{
				PCSWMM.TObject tObject2 = FindObject(e.Shape);
				PCSWMM.TLink tLink2 = tObject2 as PCSWMM.TLink;
				if (tLink2 != null)
				{
					tLink2.Node2 = AppHelpers.GetShapeFieldString(e.Shape, fieldInfo.Name);
				}
			}
			if (GetObjectType() == 5)
			{
				if (InletUsageIndex != null && InletUsageIndex.ContainsKey(fieldInfo.Name))
				{
					int index;
					InletUsageIndex.TryGetValue(fieldInfo.Name, out index);
					PCSWMM.TObject tObject3 = FindObject(e.Shape);
					PCSWMM.TLink tLink3 = tObject3 as PCSWMM.TLink;
					if (tLink3 != null)
					{
						tLink3.SetInletField(e.Shape.GetField(fieldInfo.Name), index);
						// Only inlet properties at positions 0 and 1 force a viewer refresh.
						if (index == 0 || index == 1)
						{
							MainForm.RefreshViewer();
						}
					}
				}
				else if (ProjectLayerSync.TryFindFieldIndex(FieldCatalog.ConduitFields(), fieldInfo.Name, out int fieldIndex))
				{
					// A change at conduit catalog index 17 or 18 recomputes the size code in Geom3
					// from Geom1 and Geom2. Index 19 goes the other way, below.
					if (fieldIndex == 17 || fieldIndex == 18)
					{
						int shapeCode = FormXsect.FindShapeIndex(AppHelpers.GetShapeFieldString(e.Shape, "XSection"));
						double dimension1;
						double dimension2;
						int sizeCode;
						// Shape codes 11 and 12 use the elliptical size table, with 12 reading
						// Geom1 and Geom2 in swapped order, and 13 uses the arch table. Any other
						// shape leaves the fields untouched.
						if (shapeCode == 11 || shapeCode == 12)
						{
							if (shapeCode == 11)
							{
								dimension1 = AppHelpers.GetShapeFieldDouble(e.Shape, "Geom1");
								dimension2 = AppHelpers.GetShapeFieldDouble(e.Shape, "Geom2");
							}
							else
							{
								dimension1 = AppHelpers.GetShapeFieldDouble(e.Shape, "Geom2");
								dimension2 = AppHelpers.GetShapeFieldDouble(e.Shape, "Geom1");
							}
							// Geom3 stores the table index plus one, so a match at table index 0
							// is written as 1.
							sizeCode = FormXsect.FindEllipticalSize(dimension1, dimension2, MainForm.imethod_0().UnitSystem) + 1;
						}
						else if (shapeCode == 13)
						{
							dimension1 = AppHelpers.GetShapeFieldDouble(e.Shape, "Geom1");
							dimension2 = AppHelpers.GetShapeFieldDouble(e.Shape, "Geom2");
							sizeCode = FormXsect.FindArchSize(dimension1, dimension2, MainForm.imethod_0().UnitSystem) + 1;
						}
						else
						{
							return;
						}
						if (sizeCode != AppHelpers.ToIntOrZero(AppHelpers.GetShapeFieldString(e.Shape, "Geom3")))
						{
							e.Shape.SetField("Geom3", sizeCode);
						}
					}
					else if (fieldIndex == 19)
					{
						int shapeCode = FormXsect.FindShapeIndex(AppHelpers.GetShapeFieldString(e.Shape, "XSection"));
						if (shapeCode == 11 || shapeCode == 12)
						{
							// Turns the one-based Geom3 back into a table index: Geom3 "3" gives
							// index 2, while a Geom3 of 0 gives -1, which the bounds check
							// rejects.
							int sizeIndex = AppHelpers.ToIntOrZero(AppHelpers.GetShapeFieldString(e.Shape, "Geom3")) - 1;
							if (sizeIndex >= 0 && sizeIndex < FormXsect.ellipticalSizes.Length)
							{
								FormXsect.GStruct0 size = FormXsect.ellipticalSizes[sizeIndex];
								// For code 11, Geom1 is the rise and Geom2 the span. Code 12 swaps
								// them, matching the read order above.
								if (shapeCode == 11)
								{
									e.Shape.SetField("Geom1", size.GetRise(MainForm.imethod_0().UnitSystem));
									e.Shape.SetField("Geom2", size.GetSpan(MainForm.imethod_0().UnitSystem));
								}
								else
								{
									e.Shape.SetField("Geom1", size.GetSpan(MainForm.imethod_0().UnitSystem));
									e.Shape.SetField("Geom2", size.GetRise(MainForm.imethod_0().UnitSystem));
								}
							}
						}
						else if (shapeCode == 13)
						{
							int sizeIndex = AppHelpers.ToIntOrZero(AppHelpers.GetShapeFieldString(e.Shape, "Geom3")) - 1;
							if (sizeIndex >= 0 && sizeIndex < FormXsect.archSizes.Length)
							{
								FormXsect.GStruct0 size = FormXsect.archSizes[sizeIndex];
								e.Shape.SetField("Geom1", size.GetRise(MainForm.imethod_0().UnitSystem));
								e.Shape.SetField("Geom2", size.GetSpan(MainForm.imethod_0().UnitSystem));
							}
						}
					}
				}
			}
		}
		finally
		{
			// Cleared in finally, so an exception or the early return for other shapes does not
			// leave syncing disabled.
			isUpdating = false;
		}
	}

	internal override bool IsDefinedField(string fieldName)
	{
		if (GetObjectType() == 5)
		{
			if (InletUsageIndex != null && InletUsageIndex.ContainsKey(fieldName))
			{
				return true;
			}
		}
		return base.IsDefinedField(fieldName);
	}

	protected override void OnFieldValuesBuilt(TGIS_FieldList values)
	{
		base.OnFieldValuesBuilt(values);
		// Every new value list starts with CtrlRules set to NO. FillCustomValues changes it to YES
		// for items found in the control-rule cache.
		int rulesField = FindFieldInternal("CtrlRules");
		if (rulesField >= 0)
		{
			values.set_Items(rulesField, "NO");
		}
		if (ctrlRuleIds == null)
		{
			ctrlRuleIds = GetProject().GetControlRuleObjects();
		}
	}

	protected override void FillCustomValues(TGIS_Shape shape, PCSWMM.TObject item, TGIS_FieldList values)
	{
		base.FillCustomValues(shape, item, values);
		if (ctrlRuleIds != null && ctrlRuleIds.ContainsKey(item.ID))
		{
			SetFieldValue("CtrlRules", "YES", values);
		}
		if (GetIsProjectBacked() && GetObjectType() == 5)
		{
			PCSWMM.TLink tLink = item as PCSWMM.TLink;
			if (tLink != null)
			{
				double value = ComputeSlope(tLink);
				SetFieldValue("Slope", value, values);
				// A link without an inlet still gets every inlet field, filled from
				// FormInletUsage.DefaultValues.
				if (tLink.Inlet == null)
				{
					SetDataFields(values, InletUsageIndex, FormInletUsage.DefaultValues);
				}
				else
				{
					SetDataFields(values, InletUsageIndex, tLink.Inlet.Data);
				}
				SetFieldValue("Inlet", tLink.Inlet != null ? "YES" : "NO", values);
			}
		}
	}

	internal override void AddObjectFields()
	{
		base.AddObjectFields();
		if (GetIsProjectBacked() && GetObjectType() == 5)
		{
			TField tField = TField.FindField(this, "Slope");
			if (tField != null)
			{
				slopeDigits = tField.FracDigits;
			}
			nodeInverts = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
			// Collects inverts from project lists 4 through 7 by parsing Data[7] of each object.
			// When an ID appears in more than one list, the first one read is kept.
			for (int i = 4; i <= 7; i++)
			{
				foreach (PCSWMM.TObject value in GetProject().Lists[i].Values)
				{
					if (!nodeInverts.ContainsKey(value.ID))
					{
						nodeInverts.Add(value.ID, AppHelpers.ParseDoubleOrZero(value.Data[7]));
					}
				}
			}
		}
	}

	protected override void OnSetupComplete()
	{
		if (nodeInverts != null)
		{
			nodeInverts.Clear();
		}
	}

	private double ComputeSlope(PCSWMM.TLink link)
	{
		// Returns 0 when either end node has no cached invert or when the length is zero.
		if (!TryGetNodeInvert(link.Node1, out double inletInvert))
		{
			return 0.0;
		}
		if (!TryGetNodeInvert(link.Node2, out double outletInvert))
		{
			return 0.0;
		}
		double inletOffset = AppHelpers.ParseDoubleOrZero(link.Data[7]);
		double outletOffset = AppHelpers.ParseDoubleOrZero(link.Data[8]);
		double length = AppHelpers.ParseDoubleOrZero(link.Data[5]);
		if (length == 0.0)
		{
			return 0.0;
		}
		double drop;
		// Example with offsetsAreDepths: inlet invert 10 and offset 0.5, with outlet invert 9 and
		// offset 0.5, give a drop of 1. Otherwise only the two offsets are subtracted.
		if (offsetsAreDepths)
		{
			drop = inletInvert + inletOffset - (outletInvert + outletOffset);
		}
		else
		{
			drop = inletOffset - outletOffset;
		}
		// Length is treated as the sloped distance, so the horizontal run is sqrt(length² −
		// drop²). With length 100 and drop 1 that is about 99.995, giving slope 0.0100005, rounded
		// to 0.01 at 5 digits. A drop at least as long as the link returns -999.
		double runSquared = length * length - drop * drop;
		if (runSquared <= 0.0)
		{
			return -999.0;
		}
		return Math.Round(drop / Math.Sqrt(runSquared), slopeDigits);
	}

	private bool TryGetNodeInvert(string nodeId, out double invert)
	{
		invert = 0.0;
		if (nodeInverts.ContainsKey(nodeId))
		{
			nodeInverts.TryGetValue(nodeId, out invert);
			return true;
		}
		return false;
	}

	protected override void AddSpecificFields()
	{
		base.AddSpecificFields();
		// Event-analysis columns are added only when export options are enabled. Conduits (type 5)
		// and pumps (type 6) each get their own extra report columns.
		if (MainForm.ModelBridge.ExportOptions.IsEnabled)
		{
			AddFieldDefinitions(EventAnalysis2.GetColumnDefinitions());
		}
		AddFieldDefinitions(SwmmReportImporter.GetColumnsForSection(GetObjectType()));
		AddFieldDefinitions(MainForm.gclass27_0.gclass38_1);
		if (GetObjectType() == 5)
		{
			AddFieldDefinitions(SwmmReportImporter.GetLinkFlowColumns());
			AddFieldDefinitions(FlowRegimeFields.GetDefinitions());
			AddFieldDefinitions(SpreadFields.GetDefinitions());
		}
		if (GetObjectType() == 6)
		{
			AddFieldDefinitions(SwmmReportImporter.GetPumpColumns());
		}
	}

	protected override void AddBaseFields()
	{
		base.AddBaseFields();
		if (GetObjectType() == 5)
		{
			AddFieldDefinitions(FormInletUsage.GetInletProperties());
		}
	}

	protected override void InitializeFieldIndexes()
	{
		base.InitializeFieldIndexes();
		if (GetObjectType() == 5)
		{
			InletUsageIndex = BuildInletUsageIndex();
		}
	}

	internal static Dictionary<string, int> BuildInletUsageIndex()
	{
		// Keys are case-insensitive, and two properties with the same layer field name would make
		// Add throw.
		Dictionary<string, int> propertyIndexes = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
		for (int i = 0; i < FormInletUsage.GetInletProperties().Length; i++)
		{
			string key = FormInletUsage.GetInletProperties()[i].GetLayerFieldName();
			propertyIndexes.Add(key, i);
		}
		return propertyIndexes;
	}
}

/*
 * Specializes the curve layer for links: arc shapes, link result columns, and InletNode or
 * OutletNode edits written back to the link's Node1 or Node2. Two static caches, shared by every
 * LinkLayer, record which link IDs appear in control rules or simple rules. They are filled lazily
 * when field values are built and stay until ResetCaches clears them.
 */
using System.Collections.Generic;
using PCSWMM;

internal class LinkLayer : CurveLayer
{
	private static Dictionary<string, int> controlRuleLinks;

	private static Dictionary<string, int> simpleRuleLinks;

	internal static void ResetCaches()
	{
		simpleRuleLinks = null;
		controlRuleLinks = null;
	}

	internal LinkLayer(FieldCatalog.FieldDefinition[] fieldDefinitions, int listIndex)
		: base(fieldDefinitions, listIndex)
	{
		base.SupportedShapes = TatukGIS.NDK.TGIS_ShapeType.Arc;
		base.DefaultShapeType = TatukGIS.NDK.TGIS_ShapeType.Arc;
	}

	internal override void ApplyFieldChange(TatukGIS.NDK.TGIS_ShapeFieldChangeEventArgs args)
	{
		base.ApplyFieldChange(args);
		TatukGIS.NDK.TGIS_FieldInfo fieldInfo = FieldInfo(args.Id);
		if (AppHelpers.EqualsIgnoreCaseTrimmed(fieldInfo.Name, "InletNode"))
		{
			TLink link = FindObject(args.Shape) as TLink;
			if (link != null)
			{
				link.Node1 = AppHelpers.GetShapeFieldString(args.Shape, fieldInfo.Name);
			}
		}
		else
		{
			// Field names other than InletNode and OutletNode need no handling beyond the base
			// call.
			if (!AppHelpers.EqualsIgnoreCaseTrimmed(fieldInfo.Name, "OutletNode"))
			{
				return;
			}
			TLink link2 = FindObject(args.Shape) as TLink;
			if (link2 != null)
			{
				link2.Node2 = AppHelpers.GetShapeFieldString(args.Shape, fieldInfo.Name);
			}
		}
	}

	protected override void OnFieldValuesBuilt(TatukGIS.NDK.TGIS_FieldList fields)
	{
		base.OnFieldValuesBuilt(fields);
		// Both flags default to NO here; FillCustomValues only ever writes YES.
		SetFlagToNo("CtrlRules", fields);
		SetFlagToNo("SimpleRule", fields);
		if (controlRuleLinks == null)
		{
			controlRuleLinks = GetProject().GetControlRuleObjects();
		}
		if (simpleRuleLinks == null)
		{
			// If the project is not a TProject2, the simple-rule cache stays null and SimpleRule
			// is never set to YES.
			PCSWMM.EPANET.TProject2 project = GetProject() as PCSWMM.EPANET.TProject2;
			if (project != null)
			{
				simpleRuleLinks = project.MapNodeIds();
			}
		}
	}

	private void SetFlagToNo(string fieldName, TatukGIS.NDK.TGIS_FieldList fields)
	{
		int index = FindFieldInternal(fieldName);
		// A layer without the named field is left unchanged.
		if (index >= 0)
		{
			fields[index] = "NO";
		}
	}

	protected override void FillCustomValues(TatukGIS.NDK.TGIS_Shape shape, TObject obj, TatukGIS.NDK.TGIS_FieldList fields)
	{
		base.FillCustomValues(shape, obj, fields);
		if (controlRuleLinks != null && controlRuleLinks.ContainsKey(obj.ID))
		{
			SetFieldValue("CtrlRules", "YES", fields);
		}
		if (simpleRuleLinks != null && simpleRuleLinks.ContainsKey(obj.ID))
		{
			SetFieldValue("SimpleRule", "YES", fields);
		}
	}

	protected override void AddSpecificFields()
	{
		// There is no base call here, so the node result columns CurveLayer would add are replaced
		// by link result columns.
		AddFieldDefinitions(PcswmmResultUpdater.GetLinkColumns());
		FieldCatalog.FieldDefinition[] fieldSpecs = LayerFieldWriter.SelectFieldSpecs(GetObjectType());
		AddFieldDefinitions(fieldSpecs);
	}
}

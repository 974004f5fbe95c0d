/*
 * Flags map shapes whose name matches a node id in the current project. Matching shapes get "YES"
 * in their SimpleRule field and the rest get "NO". Expression fields are then recomputed for every
 * shape on every listed layer. It also provides the lazily built field definition that attaches
 * ShapeValueEditor to that field.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

internal class SimpleRuleManager
{
	internal const string SimpleRuleName = "SimpleRule";

	private static FieldCatalog.FieldDefinition ruleInfo;

	private FormMain formMain;

	/// <summary>
	/// Built once and cached in a static field; SetRuleInfo can replace or clear it.
	/// </summary>
	internal static FieldCatalog.FieldDefinition GetRuleInfo()
	{
		if (ruleInfo == null)
		{
			ruleInfo = new FieldCatalog.FieldDefinition(ProjectControl.KeySimpleControls, "SimpleRule", FieldCatalog.TEditStyle.esButton, TatukGIS.NDK.TGIS_FieldType.String);
			ruleInfo.FieldWidth = 8;
			ruleInfo.EditorType = typeof(ShapeValueEditor);
			ruleInfo.WithDescriptionText(Localizer2.GetLocalizedString("10123"));
		}
		return ruleInfo;
	}

	internal static void SetRuleInfo(FieldCatalog.FieldDefinition info)
	{
		ruleInfo = info;
	}

	private SimpleRuleManager()
	{
		formMain = AppContext.MainForm;
	}

	private List<string> GetLayerNames()
	{
		return formMain.MapPanel.method_140();
	}

	internal static void ApplyRule()
	{
		SimpleRuleManager manager = new SimpleRuleManager();
		Dictionary<string, int> names = manager.formMain.GetEpanetProject().MapNodeIds();
		// Without node ids, no layer is touched and the status is not refreshed.
		if (names.Count == 0)
		{
			return;
		}
		foreach (string layerName in manager.GetLayerNames())
		{
			manager.UpdateLayer(layerName, names);
		}
		manager.formMain.RefreshStatusSafe(false);
	}

	private void UpdateLayer(string layerName, Dictionary<string, int> names)
	{
		TatukGIS.NDK.TGIS_LayerVector layer = (TatukGIS.NDK.TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(layerName);
		if (layer == null)
		{
			return;
		}
		List<PCSWMM.LyrProp.TField> fields = LayerFieldConfig.GetFieldsByAttribute(layer, "SimpleRule");
		List<long> uids = AppHelpers.GetAllShapeIds(layer);
		for (int i = 0; i < uids.Count; i++)
		{
			TatukGIS.NDK.TGIS_Shape shape = layer.GetShape(uids[i]);
			shape = shape.MakeEditable();
			string name = ShapeExtensions.GetName(shape);
			// Each matched name is removed, so across all layers only the first shape with a given
			// name gets "YES" and later duplicates get "NO".
			if (names.ContainsKey(name))
			{
				shape.SetField("SimpleRule", "YES");
				names.Remove(name);
			}
			else
			{
				shape.SetField("SimpleRule", "NO");
			}
			ShapeExtensions.ApplyExpressionFields(shape, fields);
		}
	}
}

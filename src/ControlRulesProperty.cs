/*
 * Sets the CtrlRules field of every shape to YES or NO, depending on whether the shape's name is a
 * key among the active project's control rule objects. It goes over each layer name that
 * MapPanel.method_140 returns, and re-applies expression fields after each write. It also keeps
 * one static field definition for the CtrlRules column, created on first request and replaceable
 * through SetControlRulesItem. FieldPickerEditor reads that definition's ShortName.
 */
using System;
using System.Collections.Generic;
using PCSWMM;
using TatukGIS.NDK;

internal class ControlRulesProperty
{
	// Methods
	private ControlRulesProperty()
	{
		formMain = AppContext.MainForm;
	}

	internal static void UpdateControlRuleFlags()
	{
		// The instance exists only to capture the main form for UpdateLayerFlags.
		var instance = new ControlRulesProperty();
        var list = instance.formMain.MapPanel.method_140();
        var dictionary = instance.formMain.GetActiveProject().GetControlRuleObjects();
		foreach (string vlayerName in list)
		{
			instance.UpdateLayerFlags(vlayerName, dictionary);
		}
	}

	private void UpdateLayerFlags(string layerName, Dictionary<string, int> ruleTargets)
	{
		TGIS_LayerVector tgis_LayerVector = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(layerName);
		// A layer that Get does not find, or that has no CtrlRules field, is left untouched.
		if (tgis_LayerVector == null || tgis_LayerVector.FindFieldInternal(ControlRulesFieldName) < 0)
		{
			return;
		}
        List<PCSWMM.LyrProp.TField> list = LayerFieldConfig.GetFieldsByAttribute(tgis_LayerVector, ControlRulesFieldName);
        List<long> list2 = AppHelpers.GetAllShapeIds(tgis_LayerVector);
        for (int i = 0; i < list2.Count; i++)
        {
            var tgis_Shape = tgis_LayerVector.GetShape(list2[i]);
            // The shape returned by MakeEditable replaces the fetched one, and both the flag write
            // and the expression update go to it.
            tgis_Shape = tgis_Shape.MakeEditable();
            var text = ShapeExtensions.GetName(tgis_Shape);
            // Only the dictionary's keys matter here, and the int values are ignored.
            if (ruleTargets.ContainsKey(text))
            {
                tgis_Shape.SetField(ControlRulesFieldName, "YES");
            }
            else
            {
                tgis_Shape.SetField(ControlRulesFieldName, "NO");
            }
            // The expression fields looked up for the CtrlRules attribute are re-applied after
            // every write.
            ShapeExtensions.ApplyExpressionFields(tgis_Shape, list);
        }
	}

	// Fields
    internal const string ControlRulesFieldName = "CtrlRules";

	internal static FieldCatalog.FieldDefinition GetControlRulesItem()
	{
		// This is built once and reused on later calls unless SetControlRulesItem has already
		// supplied a definition. Its editor type is FieldPickerEditor, which opens the picker
		// dialog from the property grid.
		if (controlRulesItem == null)
		{

            controlRulesItem = new FieldCatalog.FieldDefinition(AppHelpers.TitleCaseWords(Localizer2.GetLocalizedString("1467")), "CtrlRules", FieldCatalog.TEditStyle.esButton,0);
			controlRulesItem.FieldWidth = 8;
            controlRulesItem.EditorType = typeof(FieldPickerEditor);
            controlRulesItem.WithDescriptionText(Localizer2.GetLocalizedString("9850"));
		}
		return controlRulesItem;
	}

	internal static void SetControlRulesItem(FieldCatalog.FieldDefinition item)
	{
		controlRulesItem = item;
	}

	private FormMain formMain;

	private static FieldCatalog.FieldDefinition controlRulesItem;
}

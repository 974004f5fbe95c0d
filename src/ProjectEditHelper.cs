/*
 * Supports editing of an EPANET-style project whose objects live in GIS layers. It tells whether
 * an input file holds network sections, and it builds flow-unit and engine-version context menus
 * wired to main-form handlers. It writes attribute values to one shape or to a batch of shapes:
 * each value is first checked, through the model validator for model fields or the layer's lookup
 * field for other fields, then stored through the main form, and then panels, grid and viewer are
 * refreshed. It also checks whether a curve is referenced by tank, pump or valve records. Nearly
 * every method reaches shared UI state through AppContext.MainForm, so the main form must exist
 * before they are called.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.EPANET;
using TatukGIS.NDK;

internal class ProjectEditHelper
{
    private static string currentFilePath = (string) null;

    public static string GetCurrentFilePath() => ProjectEditHelper.currentFilePath;

    /// <summary>
    /// Reads the file line by line and decides on the first section header that settles it. A
    /// header starting with [RESERVOIRS] or [PIPES] (case-sensitive) gives true. A trimmed header
    /// equal to [RAINGAGES] or [OUTFALLS] in any case gives false. Other headers are passed over;
    /// for example, [TITLE], [JUNCTIONS], [PIPES] returns true at [PIPES].
    /// </summary>
    internal static bool IsNetworkSectionFile(string path)
    {
        string line;
        try
        {
            using (StreamReader streamReader = new StreamReader((Stream) new FileStream(path, FileMode.Open, FileAccess.Read), AppHelpers.DefaultEncoding()))
            {
                while (!streamReader.EndOfStream)
                {
                    line = streamReader.ReadLine();
                    if (line != null)
                        line = line.Trim();
                    if (!string.IsNullOrEmpty(line) && line.StartsWith("["))
                    {
                        if (line.StartsWith("[RESERVOIRS]") || line.StartsWith("[PIPES]"))
                            return true;
                        if (line.ToUpper() == "[RAINGAGES]")
                            return false;
                        if (line.ToUpper() == "[OUTFALLS]")
                            return false;
                    }
                }
            }
        }
        catch
        {
        }
        // Reached when no header decided the question, or when opening or reading the file threw,
        // since the empty catch swallows that failure.
        return false;
    }

    /// <summary>
    /// Adds one command per flow-unit name, and every command shares the same main-form click
    /// handler.
    /// </summary>
    internal static TimedContextMenu CreateMenuCommands()
    {
        TimedContextMenu menu = new TimedContextMenu();
        for (int index = 0; index < ModelConstants.FlowUnitNames.Length; ++index)
        {
            NCommand command = new NCommand();
            command.Properties.Text = ModelConstants.FlowUnitNames[index];
            // Starts a separator group at the sixth name, so the menu splits into the first five
            // names and the rest.
            if (index == 5)
                command.Properties.BeginGroup = true;
            command.Click += new CommandEventHandler(AppContext.MainForm.OnCfsMenuCommand);
            menu.Commands.Add((NCommandItem) command);
        }
        return menu;
    }

    /// <summary>
    /// Builds one command per engine version name, all wired to the same handler, with no grouping.
    /// </summary>
    internal static TimedContextMenu CreateToolbarCommands()
    {
        TimedContextMenu menu = new TimedContextMenu();
        for (int index = 0; index < EngineWrapper.VersionNames.Length; ++index)
        {
            NCommand command = new NCommand();
            command.Properties.Text = EngineWrapper.VersionNames[index];
            command.Click += new CommandEventHandler(AppContext.MainForm.OnVersionMenuCommand);
            menu.Commands.Add((NCommandItem) command);
        }
        return menu;
    }

    /// <summary>
    /// Returns false for a null shape, or when checking or storing fails. The error is shown in a
    /// dialog when showMessageBox is set and otherwise appended to the message log. Because value
    /// is passed by ref, the validator, the lookup check or the main form may rewrite it, and the
    /// caller gets back the text that was actually stored.
    /// </summary>
    internal static bool SetShapeAttribute(
      TGIS_Shape shape,
      string fieldName,
      ref string value,
      bool refreshAll,
      bool refreshAttributes,
      bool showMessageBox)
    {
        if (shape == null)
            return false;
        TGIS_LayerVector layer = (TGIS_LayerVector) shape.Layer;
        bool flag2 = false;
        FormMain mainForm = AppContext.MainForm;
        MessageBoxIcon messageBoxIcon = MessageBoxIcon.Hand;
        int index = AppContext.MainForm.GetLayerNameIndex(layer.Name);
        List<PCSWMM.LyrProp.TField> lyrProp = LayerFieldConfig.GetFieldsByAttribute(layer, fieldName);
        TGIS_Shape tgisShapeEditable = (TGIS_Shape) shape.MakeEditable();
        // Layers outside the valid model types skip every step below and are handled entirely by
        // ApplyShapeFieldValue.
        if (!AppContext.MainForm.IsValidLayerType(index))
            return AppContext.MainForm.ApplyShapeFieldValue(layer, tgisShapeEditable, fieldName, ref value, refreshAll, ref flag2, showMessageBox);
        string nodeId;
        // On the junction layer (index 0), the column at position 8 of the junction column list is
        // overwritten with the count of the matching junction's demands. The input text is
        // discarded there, and nodeId is captured in both branches.
        if (index == 0 && AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, ModelConstants.JunctionColumnList()[8].ShortName))
        {
            TJunc tjunc = AppContext.MainForm.GetEpanetProject().FindJunction(nodeId = ShapeExtensions.GetName(tgisShapeEditable));
            if (tjunc != null)
                value = string.Empty + (object) tjunc.Demands.Count;
        }
        else
            nodeId = ShapeExtensions.GetName(tgisShapeEditable);
        bool hasColumn = ModelConstants.GetColumnDictionary(index).ContainsKey(fieldName);
        ShapeAttributeValidator validator = new ShapeAttributeValidator(mainForm, ((TGIS_Layer) layer).Name);
        int iLineID;
        // A model field goes through two steps: ValidateAttribute may normalise value, and
        // SetAttributeValue stores it in the model. The shape attribute is written only after both
        // succeed, so a rejected value reaches neither the model nor the shape.
        if (ProjectLayerSync.TryFindFieldIndex(ProjectLayerSync.GetFieldDefinitions(index), fieldName, out iLineID))
        {
            if (!validator.ValidateAttribute(index, nodeId, fieldName, iLineID, ref value, hasColumn))
            {
                if (showMessageBox)
                    FormMessage.ShowTextWithIcon(validator.lastError, messageBoxIcon);
                else
                    FormMain.AppendMessage(validator.lastError);
                return false;
            }
            if (!validator.SetAttributeValue(index, nodeId, tgisShapeEditable, iLineID, value))
            {
                if (showMessageBox)
                    FormMessage.ShowTextWithIcon(validator.lastError, messageBoxIcon);
                else
                    FormMain.AppendMessage(validator.lastError);
                return false;
            }
            value = AppContext.MainForm.SetShapeAttribute(tgisShapeEditable, fieldName, value, false, lyrProp, false);
        }
        else
        {
            // A field that is not a model field is checked only when the layer defines it as a
            // lookup field, and that check can rewrite value.
            PCSWMM.LyrProp.TField tfield = PCSWMM.LyrProp.TField.FindField(layer, fieldName);
            string error;
            if (tfield != null && !tfield.ValidateLookup(ref value, out error))
            {
                if (showMessageBox)
                    FormMessage.ShowTextWithIcon(error, messageBoxIcon);
                else
                    FormMain.AppendMessage(error);
                return false;
            }
            value = AppContext.MainForm.SetShapeAttribute(tgisShapeEditable, fieldName, value, false, lyrProp, true);
        }
        if (refreshAttributes)
            mainForm.attrCtrl.RefreshShownValues();
        // Point and arc layers update the hydraulic panel. A Name change passes nodeId, the name
        // read before the write, together with the new value so the panel can rename the item.
        if (layer.DefaultShapeType == TGIS_ShapeType.Point)
        {
            if (AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "Name"))
                mainForm.HydraulicPanel.RenameNodeOrProfile(nodeId, value);
            else
                mainForm.HydraulicPanel.RefreshShapeAttributes(tgisShapeEditable);
        }
        else if (layer.DefaultShapeType == TGIS_ShapeType.Arc)
        {
            if (AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "Name"))
                mainForm.HydraulicPanel.RenameConduitOrProfile(nodeId, value);
            else
                mainForm.HydraulicPanel.RefreshLinkShape(tgisShapeEditable);
        }
        // With refreshAll, each field in lyrProp is read back from the shape into its grid cell,
        // followed by an async attribute refresh. When lyrProp is empty, nothing is refreshed
        // here.
        if (refreshAll)
        {
            if (lyrProp.Count > 0)
            {
                for (int index1 = 0; index1 < lyrProp.Count; ++index1)
                {
                    string name = lyrProp[index1].Name;
                    mainForm.GIStable.SetCellValueForShape(tgisShapeEditable, name, AppHelpers.GetShapeFieldString(tgisShapeEditable, name));
                }
                mainForm.RefreshAttributesAsync();
            }
        }
        else if (!refreshAll)
        {
            // If the grid shows this layer, several related fields reapply the grid state, while a
            // single field updates only its own cell.
            if (mainForm.GIStable.IsLayerNamed(((TGIS_Layer) layer).Name))
            {
                if (lyrProp.Count > 0)
                    mainForm.ApplyStableState();
                else
                    mainForm.GIStable.SetCellValueForShape(tgisShapeEditable, fieldName, value);
            }
            else if (mainForm.GIStable.IsInletTable() && index == 0 && ModelConstants.IsPumpOrValveCurve(fieldName))
            {
                mainForm.gclass27_0.ApplyNodeValues(tgisShapeEditable, 0);
                mainForm.ApplyStableStateAt(13);
            }
        }
        // Coordinate and connection fields change geometry or topology and need a full viewer
        // redraw; other fields only re-evaluate the field's expression.
        if (AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "X") || AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "Y") || (AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "InletNode") || AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "OutletNode")))
            mainForm.RefreshViewer();
        else
            mainForm.AddFieldExpression(layer, fieldName);
        return true;
    }

    /// <summary>
    /// Returns false when the layer is null or when shapeIds is null or empty. Any exception is
    /// shown in an error dialog and also yields false.
    /// </summary>
    internal static bool SetShapeAttributeBatch(
      TGIS_LayerVector layer,
      List<long> shapeIds,
      string fieldName,
      ref string value)
    {
        if (layer == null)
            return false;
        try
        {
            if (shapeIds != null)
            {
                if (shapeIds.Count != 0)
                {
                    FormMain mainForm = AppContext.MainForm;
                    MessageBoxIcon messageBoxIcon = MessageBoxIcon.Hand;
                    int index1 = mainForm.GetLayerNameIndex(((TGIS_Layer) layer).Name);
                    int index2 = index1;
                    List<PCSWMM.LyrProp.TField> lyrProp = LayerFieldConfig.GetFieldsByAttribute(layer, fieldName);
                    // Computed once, because the inlet-table curve refresh depends only on the
                    // layer and field, not on the individual shape.
                    bool flag1 = mainForm.GIStable.IsInletTable() && index1 == 0 && ModelConstants.IsPumpOrValveCurve(fieldName);
                    int iLineID = -1;
                    bool isColumn = ModelConstants.GetColumnDictionary(index1).ContainsKey(fieldName);
                    bool isModelField = ProjectLayerSync.TryFindFieldIndex(ProjectLayerSync.GetFieldDefinitions(index1), fieldName, out iLineID);
                    ShapeAttributeValidator validator = new ShapeAttributeValidator(mainForm, ((TGIS_Layer) layer).Name);
                    // For model fields, the validator runs once against the first id's shape,
                    // which must exist. Its name drives ValidateAttribute and SetAttributeValue,
                    // and the possibly rewritten value is what the loop below writes.
                    if (isModelField)
                    {
                        TGIS_Shape shape = (TGIS_Shape) layer.GetShape(shapeIds[0]);
                        if (shape == null)
                            return false;
                        TGIS_Shape tgisShapeEditable = (TGIS_Shape) shape.MakeEditable();
                        string nodeId = ShapeExtensions.GetName(tgisShapeEditable);
                        if (!validator.ValidateAttribute(index1, nodeId, fieldName, iLineID, ref value, isColumn))
                        {
                            FormMessage.ShowTextWithIcon(validator.lastError, messageBoxIcon);
                            return false;
                        }
                        else if (!validator.SetAttributeValue(index2, nodeId, tgisShapeEditable, iLineID, value))
                        {
                            FormMessage.ShowTextWithIcon(validator.lastError, messageBoxIcon);
                            return false;
                        }
                    }
                    else
                    {
                        PCSWMM.LyrProp.TField tfield = PCSWMM.LyrProp.TField.FindField(layer, fieldName);
                        string error;
                        if (tfield != null && !tfield.ValidateLookup(ref value, out error))
                        {
                            FormMessage.ShowTextWithIcon(error, messageBoxIcon);
                            return false;
                        }
                    }
                    // The counter is sized to shapeIds.Count, but it advances only for ids whose
                    // shape is found.
                    ProgressCounter progress = new ProgressCounter(string.Format(Localizer2.GetLocalizedString("709"), (object) fieldName), shapeIds.Count, false);
                    for (int index3 = 0; index3 < shapeIds.Count; ++index3)
                    {
                        TGIS_Shape shape = (TGIS_Shape) layer.GetShape(shapeIds[index3]);
                        if (shape != null)
                        {
                            TGIS_Shape tgisShapeEditable = (TGIS_Shape) shape.MakeEditable();
                            // Each existing shape gets the same value, and ids with no shape are
                            // skipped silently.
                            mainForm.SetShapeAttribute(tgisShapeEditable, fieldName, value, false, lyrProp, false);
                            progress.Increment(0);
                            if (flag1)
                                mainForm.gclass27_0.ApplyNodeValues(tgisShapeEditable, 0);
                        }
                    }
                    if (lyrProp.Count > 0 && mainForm.attrCtrl.IsShowingSelectionOf(layer))
                        mainForm.attrCtrl.ShowSelectedShapes(layer, false);
                    mainForm.AddFieldExpression(layer, fieldName);
                    progress.Finish();
                    if (flag1)
                        mainForm.ApplyStableStateAt(13);
                    else
                        mainForm.RefreshStableView();
                    // After a model-field change, hydraulic panel groups are refreshed for
                    // extended layer types or reset for enabled ones; other layers leave the panel
                    // untouched.
                    if (isModelField)
                    {
                        if (mainForm.IsLayerTypeExtended(index1))
                            mainForm.HydraulicPanel.RefreshAllGroups();
                        else if (mainForm.IsLayerTypeEnabled(index1))
                            mainForm.HydraulicPanel.ResetAllGroups();
                    }
                    return true;
                }
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        return false;
    }

    /// <summary>
    /// Maps the curve type to the layer and column that can reference it: type 0 uses group 2 with
    /// tank column 11, types 1 and 2 use group 4 with pump columns 5 and 10, and type 3 uses group
    /// 5 with valve column 8. Any other type, or a null curve, gives false. For example, a type 1
    /// curve with ID "C1" counts as in use when HasMatchingRecord finds "C1" in that pump field.
    /// </summary>
    internal static bool IsCurveInUse(TCurve curve)
    {
        if (curve == null)
            return false;
        switch (curve.GetCurveTypeIndex())
        {
            case 0:
                if (ShapeMeasures.HasMatchingRecord(ProjectEditHelper.GetViewerLayer(2), ModelConstants.TankColumnList()[11].GetLayerFieldName(), curve.ID))
                    return true;
                break;
            case 1:
                if (ShapeMeasures.HasMatchingRecord(ProjectEditHelper.GetViewerLayer(4), ModelConstants.PumpColumnList()[5].GetLayerFieldName(), curve.ID))
                    return true;
                break;
            case 2:
                if (ShapeMeasures.HasMatchingRecord(ProjectEditHelper.GetViewerLayer(4), ModelConstants.PumpColumnList()[10].GetLayerFieldName(), curve.ID))
                    return true;
                break;
            case 3:
                if (ShapeMeasures.HasMatchingRecord(ProjectEditHelper.GetViewerLayer(5), ModelConstants.ValveColumnList()[8].GetLayerFieldName(), curve.ID))
                    return true;
                break;
        }
        return false;
    }

    internal static TGIS_LayerVector GetViewerLayer(int groupIndex)
    {
        // Finds the viewer layer by its group name and casts it to a vector layer.
        return (TGIS_LayerVector) AppContext.MainForm.tgis_ViewerWnd_0.Get(ModelConstants.ObjectGroupNames[groupIndex]);
    }

    /// <summary>
    /// Returns true at the first object in list listIndex whose Data[dataIndex] matches value,
    /// ignoring case and surrounding whitespace; an empty list gives false.
    /// </summary>
    internal static bool ContainsFieldValue(TProject2 project, int listIndex, int dataIndex, string value)
    {
        foreach (TObject tobject in project.Lists[listIndex].Values)
        {
            if (AppHelpers.EqualsIgnoreCaseTrimmed(tobject.Data[dataIndex], value))
                return true;
        }
        return false;
    }
}

/*
 * Applies a single attribute edit to a map shape and opens the modal tool dialogs started from the
 * main form. UpdateShapeField routes an edit by engine and layer index. EPANET edits go to
 * ProjectEditHelper or to the generic ApplyShapeFieldValue. SWMM object layers run a
 * field-specific check before SetShapeAttribute writes the value, and other layers fall back to
 * the generic path. Both paths take the value by reference, so the caller gets back the stored
 * text, and showMessages picks a message box or AppendMessage for errors. Most dialog helpers
 * check a precondition, show a form modally, dispose it and pass exceptions to ShowErrorDialog,
 * while ApplyLanguage switches the UI language and re-localises every panel through
 * ApplyLanguageFont.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Packaging;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.Properties;
using PCSWMM.Utility;
using TatukGIS.NDK;
using TatukGIS.NDK.WinForms;
using LyrProp = PCSWMM.LyrProp;

public partial class FormMain : Form, IProjectProvider, IPanelHost, IProgressBar
{
    /// <summary>
    /// Returns true once fieldName on shape has been written. It returns false when shape is null,
    /// when a link-geometry field is edited on a shape with any 2D tag, or when a check rejects the
    /// value. value is passed by reference because checks and SetShapeAttribute can rewrite it, and
    /// the caller receives the text that was stored. fromTable means the edit came from GIStable,
    /// so the edited cell is not written back but dependent cells are. refreshAttributes asks
    /// attrCtrl to redraw.
    /// </summary>
    internal bool UpdateShapeField(TGIS_Shape shape, string fieldName, ref string value, bool fromTable, bool refreshAttributes, bool showMessages = true)
    {
        // Only ApplyShapeFieldValue can set this, so it has to start as false.
        bool hasDependents = false;
        if (shape == null)
        {
            return false;
        }
        TGIS_LayerVector layer = shape.Layer;
        // Layer index among the project's named layers. The branches below compare it with fixed
        // indices (0, 4 and 5) and with the length of AppConstants.ObjectTypeNames.
        int layerType = GetLayerNameIndex(layer.Name);
        // Both EPANET branches return here, so EPANET edits never reach the SWMM checks below.
        // Valid layer types go through ProjectEditHelper and any other layer takes the generic
        // path.
        if (IsEpanetEngine())
        {
            if (IsValidLayerType(layerType))
            {
                return ProjectEditHelper.SetShapeAttribute(shape, fieldName, ref value, fromTable, refreshAttributes, showMessages);
            }
            return ApplyShapeFieldValue(layer, shape, fieldName, ref value, fromTable, ref hasDependents, showMessages);
        }
        // Every later read and write in this method uses the instance MakeEditable returns.
        shape = shape.MakeEditable();
        // This refusal shows no message, unlike every validation failure further down.
        if (IsLinkGeometryField(layerType, fieldName) && ShapeExtensions.IsAny2DTag(shape))
        {
            return false;
        }
        // Only the SWMM engine with a layer index inside the object-type table takes this branch.
        // Anything else takes the generic path at the end of the method.
        if (layerType < AppConstants.ObjectTypeNames.Length && IsSwmmEngine())
        {
            bool refreshViewer = false;
            // Each failing check below stores its text in validator.lastError. The text is then
            // shown or appended, and the method returns false before anything is written.
            ShapeAttributeValidator validator = new ShapeAttributeValidator(this, layer.Name);
            // Fields that LayerFieldConfig returns for this field name. Later branches can add to
            // list. After the write, a non-empty list makes table edits copy each listed field
            // into GIStable, and makes other edits reapply the whole table state.
            List<LyrProp.TField> list = LayerFieldConfig.GetFieldsByAttribute(layer, fieldName);
            // Layer index offset by 3, as SetAttributeValue expects. For example, layer index 5
            // gives object type 8, which the rename step further down checks.
            int objectType = layerType + 3;
            // Read before any write, so in the rename calls below name is still the old name and
            // value is the new one.
            string name = ShapeExtensions.GetName(shape);
            int fieldIndex;
            // Seasonal-pattern fields on layer 0 are handled entirely by SeasonalPatterns and
            // return early. They skip slope, viewer and prompt handling. The table cell is set
            // only when the edit did not come from the table.
            if (layerType == 0 && SeasonalPatterns.TryFindPattern(fieldName, out fieldIndex))
            {
                bool patternSet = SeasonalPatterns.SetPatternValue(shape, name, fieldName, fieldIndex, value, list);
                if (patternSet && !fromTable && GIStable.IsLayerNamed(layer.Name))
                {
                    GIStable.SetCellValueForShape(shape, fieldName, value);
                }
                return patternSet;
            }
            // For the field at index 23 of GetSubcatchmentFields, the typed text is replaced by
            // the LIDs count of the project object with this name. For example, three LIDs store
            // "3". If the lookup finds no object, the typed value is kept.
            if (IsSwmmEngine() && layerType == 0 && AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, FieldCatalog.GetSubcatchmentFields()[23].ShortName))
            {
                TSubcatch subcatch = GetProject().LookupSubcatch(name);
                if (subcatch != null)
                {
                    value = string.Empty + subcatch.LIDs.Count;
                }
            }
            // True when FormImport lists fieldName as an ID field of this layer. Such fields get
            // ValidateTextAttribute in the inflow and index 35–49 branches, and ValidateAttribute
            // receives the flag.
            bool isImported = FormImport.GetIdFields(layer).ContainsKey(fieldName);
            // After an inflow field is written, the shape's Inflows column is read back and copied
            // to the table for edits made outside it.
            if (IsLayerTypeEnabled(layerType) && ChartFieldWriter.IsInflowField(fieldName))
            {
                if (isImported && !ShapeAttributeValidator.ValidateTextAttribute(name, fieldName, value, ref validator.lastError))
                {
                    if (showMessages)
                    {
                        FormMessage.ShowTextWithIcon(validator.lastError, MessageBoxIcon.Hand);
                    }
                    else
                    {
                        AppendMessage(validator.lastError);
                    }
                    return false;
                }
                // SetShapeAttribute returns the stored text, which replaces value so that the
                // caller sees what was actually saved.
                value = SetShapeAttribute(shape, fieldName, value, false, list, true);
                if (!fromTable && GIStable.IsLayerNamed(layer.Name))
                {
                    string inflows = AppHelpers.GetShapeFieldString(shape, "Inflows");
                    GIStable.SetCellValueForShape(shape, "Inflows", inflows);
                }
            }
            else if ((layerType == 4) && ChartFieldWriter.FindSeepageField(fieldName, out fieldIndex))
            {
                // Seepage fields on layer 4 are checked as numbers, using their index in the
                // seepage field set, before the write.
                if (!validator.ValidateNumericValue(name, fieldIndex, value))
                {
                    if (showMessages)
                    {
                        FormMessage.ShowTextWithIcon(validator.lastError, MessageBoxIcon.Hand);
                    }
                    else
                    {
                        AppendMessage(validator.lastError);
                    }
                    return false;
                }
                value = SetShapeAttribute(shape, fieldName, value, false, list, true);
            }
            else
            {
                // ValidateErosionValue can rewrite value and returns its error through message. If
                // the stored value is "no" while erosion labels are enabled, a SubcatchSummary
                // holding the name and the current Outlet is passed to RecordDisabledSubcatch.
                if ((layerType == 0) && AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "Erosion"))
                {
                    if (!GetErosionLabels().ValidateErosionValue(ref value, name, out var message))
                    {
                        if (showMessages)
                        {
                            FormMessage.ShowTextWithIcon(message, MessageBoxIcon.Hand);
                        }
                        else
                        {
                            AppendMessage(message);
                        }
                        return false;
                    }
                    value = SetShapeAttribute(shape, fieldName, value, false, list, true);
                    if (GetErosionLabels().enabled && AppHelpers.EqualsIgnoreCaseTrimmed(value, "no"))
                    {
                        SubcatchSummary summary = new SubcatchSummary(GetErosionLabels())
                        {
                            Name = name,
                            Label = AppHelpers.GetShapeFieldString(shape, "Outlet")
                        };
                        GetErosionLabels().RecordDisabledSubcatch(summary);
                    }
                }
                else if (IsSwmmEngine() && (layerType == 5) && AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "InletName") && GetProject().RequiresSWMM52())
                {
                    // InletName on layer 5 is checked here only when the project RequiresSWMM52.
                    // Otherwise the field falls through to the indexed lookup in the next branch.
                    if (!validator.ValidateConduitValue(name, value))
                    {
                        if (showMessages)
                        {
                            FormMessage.ShowTextWithIcon(validator.lastError, MessageBoxIcon.Hand);
                        }
                        else
                        {
                            AppendMessage(validator.lastError);
                        }
                        return false;
                    }
                    value = SetShapeAttribute(shape, fieldName, value, false, list, true);
                }
                else if (ProjectLayerSync.TryFindFieldIndex(ProjectLayerSync.GetFieldDefinitions(layerType), fieldName, out fieldIndex))
                {
                    // Layer 0 indices 35 to 49 get only the imported-ID text check. Every other
                    // indexed field must pass ValidateAttribute and then SetAttributeValue before
                    // the shape is written.
                    if ((layerType == 0) && fieldIndex >= 35 && fieldIndex <= 49)
                    {
                        if (isImported && !ShapeAttributeValidator.ValidateTextAttribute(name, fieldName, value, ref validator.lastError))
                        {
                            if (showMessages)
                            {
                                FormMessage.ShowTextWithIcon(validator.lastError, MessageBoxIcon.Hand);
                            }
                            else
                            {
                                AppendMessage(validator.lastError);
                            }
                            return false;
                        }
                        value = SetShapeAttribute(shape, fieldName, value, false, list, true);
                    }
                    else
                    {
                        // ValidateAttribute can rewrite value by reference, so SetAttributeValue
                        // and SetShapeAttribute both receive the rewritten text.
                        if (!validator.ValidateAttribute(layerType, name, fieldName, fieldIndex, ref value, isImported))
                        {
                            if (showMessages)
                            {
                                FormMessage.ShowTextWithIcon(validator.lastError, MessageBoxIcon.Hand);
                            }
                            else
                            {
                                AppendMessage(validator.lastError);
                            }
                            return false;
                        }
                        if (!validator.SetAttributeValue(objectType, name, shape, fieldIndex, value))
                        {
                            if (showMessages)
                            {
                                FormMessage.ShowTextWithIcon(validator.lastError, MessageBoxIcon.Hand);
                            }
                            else
                            {
                                AppendMessage(validator.lastError);
                            }
                            return false;
                        }
                        value = SetShapeAttribute(shape, fieldName, value, false, list, true);
                        // On layer 5, index 17 or 18 adds field 19 to list, and index 19 adds
                        // fields 17 and 18. Editing any one of the three therefore copies the
                        // other linked values into the table afterwards.
                        if (IsSwmmEngine() && layerType == 5)
                        {
                            switch (fieldIndex)
                            {
                                case 17:
                                case 18:
                                    {
                                        LyrProp.TField item7 = new LyrProp.TField(FieldCatalog.ConduitFields()[19]);
                                        list.Add(item7);
                                        break;
                                    }
                                case 19:
                                    {
                                        LyrProp.TField item5 = new LyrProp.TField(FieldCatalog.ConduitFields()[17]);
                                        list.Add(item5);
                                        LyrProp.TField item6 = new LyrProp.TField(FieldCatalog.ConduitFields()[18]);
                                        list.Add(item6);
                                        break;
                                    }
                            }
                        }
                    }
                }
                else
                {
                    // Fields with no index in the layer's definitions are checked against their
                    // lookup list only when a field definition exists. A field with no definition
                    // is written without a check.
                    LyrProp.TField tField = LyrProp.TField.FindField(layer, fieldName);
                    if (tField != null && !tField.ValidateLookup(ref value, out var fieldError))
                    {
                        if (showMessages)
                        {
                            FormMessage.ShowTextWithIcon(fieldError, MessageBoxIcon.Hand);
                        }
                        else
                        {
                            AppendMessage(fieldError);
                        }
                        return false;
                    }
                    value = SetShapeAttribute(shape, fieldName, value, false, list, true);
                }
                // Columns that ExportOptions uses notify it of the changed shape. For table edits
                // the row is then reloaded from the shape.
                if (ModelBridge.ExportOptions.IsColumnName(layerType, fieldName))
                {
                    ModelBridge.ExportOptions.OnShapeChanged(shape);
                    if (fromTable)
                    {
                        GIStable.RefreshRowFromShape(shape);
                    }
                }
                // On layer 5, node, offset or length edits recompute the slope of this link. On
                // other enabled layers, an InvertElev edit recomputes link slopes for this name.
                if (layerType == 5)
                {
                    if (AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "OutletNode") || AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "InletNode") || AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "InOffset") || AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "OutOffset") || AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "Length"))
                    {
                        AppendShapeSlope(shape, null);
                    }
                }
                else if (IsLayerTypeEnabled(layerType) && AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "InvertElev"))
                {
                    ComputeLinkSlopes(name);
                }
                if (refreshAttributes)
                {
                    attrCtrl.RefreshShownValues();
                }
                // Point layers and arc layers keep HydraulicPanel in step. A Name edit renames the
                // old name to value, and any other edit refreshes that shape's entry.
                if (VectorLayerExtensions.HasDefaultPointType(layer))
                {
                    if (AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "Name"))
                    {
                        HydraulicPanel.RenameNodeOrProfile(name, value);
                    }
                    else
                    {
                        HydraulicPanel.RefreshShapeAttributes(shape);
                    }
                }
                else if (layer.DefaultShapeType == TGIS_ShapeType.Arc)
                {
                    if (AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "Name"))
                    {
                        HydraulicPanel.RenameConduitOrProfile(name, value);
                        if (IsSwmmEngine() && objectType == 8)
                        {
                            // Only layer 5 (object type 8) links also rename their entry in
                            // GetTransectManager.
                            GetTransectManager()?.method_63(name, value);
                        }
                    }
                    else
                    {
                        HydraulicPanel.RefreshLinkShape(shape);
                    }
                }
            }
            // For table edits, each field in list is copied cell by cell from the shape into the
            // table, then the attribute view refreshes. With an empty list nothing extra is
            // copied.
            if (fromTable)
            {
                if (list.Count > 0)
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        string dependentName = list[i].Name;
                        GIStable.SetCellValueForShape(shape, dependentName, AppHelpers.GetShapeFieldString(shape, dependentName));
                    }
                    RefreshAttributesAsync();
                }
            }
            else if (!fromTable)
            {
                // For edits made outside the table: when the extra tab is selected, only inlet
                // properties reapply table state 36. When the table shows this layer, a non-empty
                // list reapplies the whole state, and otherwise only the edited cell is set.
                if (GIStable.IsExtraTabSelected())
                {
                    if (FormInletUsage.IsInletProperty(fieldName))
                    {
                        ApplyStableStateAt(36);
                    }
                }
                else if (GIStable.IsLayerNamed(layer.Name))
                {
                    if (list.Count > 0)
                    {
                        ApplyStableState();
                    }
                    else
                    {
                        GIStable.SetCellValueForShape(shape, fieldName, value);
                    }
                }
            }
            // An Outlet change on layer 0 calls RebuildOutletSubcatchments on gclass34_0 and
            // forces a viewer refresh. X, Y and link node edits also refresh the viewer. Any other
            // field goes to AddFieldExpression instead.
            if (layerType == 0 && IsSwmmEngine() && AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "Outlet"))
            {
                refreshViewer = true;
                gclass34_0.RebuildOutletSubcatchments();
            }
            if (AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "X") || AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "Y") || AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "InletNode") || AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "OutletNode") || refreshViewer)
            {
                RefreshViewer();
            }
            else
            {
                AddFieldExpression(layer, fieldName);
            }
            // The value is read back from the shape, so the prompt runs only when "no" was
            // actually stored. On Yes, gclass27_0 clears the related fields. On No they stay, and
            // the edit still counts as successful.
            if (layer.DefaultShapeType == TGIS_ShapeType.Polygon)
            {
                if (AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "GrndWater") && AppHelpers.EqualsIgnoreCaseTrimmed(AppHelpers.GetShapeFieldString(shape, fieldName), "no"))
                {
                    DlgResult dlgResult = FormMessage.ShowTextWithKindAndIcon(Localizer2.GetLocalizedString("708"), MessageButtons.YesNo, MessageBoxIcon.Question);
                    if (dlgResult == DlgResult.Yes)
                    {
                        gclass27_0.ClearLidFields(shape, true);
                    }
                }
            }
            else if (IsSwmmEngine() && layerType == 5 && AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "Inlet") && AppHelpers.EqualsIgnoreCaseTrimmed(AppHelpers.GetShapeFieldString(shape, fieldName), "no"))
            {
                DlgResult dlgResult2 = FormMessage.ShowTextWithKindAndIcon(Localizer2.GetLocalizedString("10632"), MessageButtons.YesNo, MessageBoxIcon.Question);
                if (dlgResult2 == DlgResult.Yes)
                {
                    gclass27_0.ClearInletUsageFields(shape, true);
                }
            }
            // Returned even when the user declines one of the clearing prompts above.
            return true;
        }
        // Non-SWMM engines, and SWMM layers beyond the object-type table, end here.
        return ApplyShapeFieldValue(layer, shape, fieldName, ref value, fromTable, ref hasDependents, showMessages);
    }

    /// <summary>
    /// Generic edit path. Each check runs in turn, the field's own rules, then GetMeshBuilder, then
    /// GetRunoffSettings, and the first failure reports its message and returns false with the shape left
    /// unchanged. hasDependents is only ever set to true here, never reset, so the caller must
    /// initialise it.
    /// </summary>
    internal bool ApplyShapeFieldValue(TGIS_LayerVector layer, TGIS_Shape shape, string fieldName, ref string value, bool fromTable, ref bool hasDependents, bool showMessages = true)
    {
        // A found field's lookup check can rewrite value before the other checks see it. With no
        // field definition this check is skipped.
        LyrProp.TField tField = LyrProp.TField.FindField(layer, fieldName);
        if (tField != null && !tField.ValidateLookup(ref value, out var text))
        {
            if (showMessages)
            {
                FormMessage.ShowTextWithIcon(text, MessageBoxIcon.Hand);
            }
            else
            {
                AppendMessage(text);
            }
            return false;
        }
        // method_253 signals rejection only through text. A null text means the value is accepted,
        // possibly rewritten.
        GetMeshBuilder().method_253(layer, fieldName, ref value, out text);
        if (text != null)
        {
            if (showMessages)
            {
                FormMessage.ShowTextWithIcon(text, MessageBoxIcon.Hand);
            }
            else
            {
                AppendMessage(text);
            }
            return false;
        }
        if (!GetRunoffSettings().ValidateFieldValue(shape, fieldName, ref value, out text))
        {
            if (showMessages)
            {
                FormMessage.ShowTextWithIcon(text, MessageBoxIcon.Hand);
            }
            else
            {
                AppendMessage(text);
            }
            return false;
        }
        // On layers for which method_16 or method_17 holds, a new Name must be non-empty and must
        // not already exist in that layer's transect state. The transect is renamed before the
        // shape is written, so the shape still holds the old name here.
        if (GetTransectManager().method_16(layer) || GetTransectManager().method_17(layer))
        {
            if (AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "Name"))
            {
                if (string.IsNullOrEmpty(value))
                {
                    text = Localizer2.GetLocalizedString("5710");
                    if (showMessages)
                    {
                        FormMessage.ShowTextWithIcon(text, MessageBoxIcon.Hand);
                    }
                    else
                    {
                        AppendMessage(text);
                    }
                    return false;
                }
                TransectManager transects = GetTransectManager().GetTransectStateForLayer(layer.Name);
                if (transects.TryGetTransect(value, out ChannelSection _))
                {
                    text = Localizer2.GetLocalizedString("5711");
                    if (showMessages)
                    {
                        FormMessage.ShowTextWithIcon(text, MessageBoxIcon.Hand);
                    }
                    else
                    {
                        AppendMessage(text);
                    }
                    return false;
                }
                string oldName = AppHelpers.GetShapeFieldString(shape, fieldName);
                transects.RenameTransect(oldName, value);
            }
        }
        // Subcatchment layers also store the value in GetRunoffSettings. X, Y or Outlet redraw the
        // viewer, and a RunoffType change is normalised on the shape afterwards.
        if (GetRunoffSettings().IsSubcatchmentLayer(layer))
        {
            GetRunoffSettings().SetFieldValue(shape, fieldName, value);
            if (AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "X") || AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "Y") || AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "Outlet"))
            {
                RefreshViewer();
            }
            if (AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "RunoffType"))
            {
                GetRunoffSettings().NormalizeRunoffType(shape);
            }
        }
        List<LyrProp.TField> list = LayerFieldConfig.GetFieldsByAttribute(layer, fieldName);
        // obj is the stored value. For edits made outside the table it is copied into the table
        // cell, and when it is not null its text replaces value.
        object obj = SetShapeAttribute(shape, fieldName, value, false, list, false);
        if (!fromTable && GIStable.IsLayerNamed(layer.Name))
        {
            GIStable.SetCellValueForShape(shape, fieldName, obj);
        }
        if (obj != null)
        {
            value = obj.ToString();
        }
        // Tells the caller that LayerFieldConfig listed other fields for this one.
        if (list != null && list.Count > 0)
        {
            hasDependents = true;
        }
        // Table-originated edits notify GetMeshBuilder after the write has been made.
        if (fromTable)
        {
            GetMeshBuilder().OnLayerFieldChanged(layer, fieldName);
        }
        return true;
    }

    /// <summary>
    /// Any exception, including one from the form's constructor, goes to ShowErrorDialog.
    /// </summary>
    private void ShowAreaWeightingDialog()
    {
        try
        {
            FormAreaWeighting formAreaWeighting = new FormAreaWeighting(this);
            formAreaWeighting.ShowDialog();
            formAreaWeighting.Dispose();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Needs CanEditNetwork. The finally block refreshes the layer gallery even when that check
    /// returns early or the dialog throws.
    /// </summary>
    private void ShowCreateMajorDialog()
    {
        try
        {
            if (!CanEditNetwork())
            {
                return;
            }
            FormCreateMajor formCreateMajor = new FormCreateMajor(this);
            formCreateMajor.ShowDialog();
            formCreateMajor.Dispose();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        finally
        {
            layerCtrl.gclass283_0.RefreshGallery();
        }
    }

    /// <summary>
    /// The dialog opens only when EnsureEditableLayer(false) succeeds.
    /// </summary>
    private void ShowGroundwaterDialog()
    {
        try
        {
            if (!EnsureEditableLayer(false))
            {
                return;
            }
            FormGroundwater formGroundwater = new FormGroundwater(this);
            formGroundwater.ShowDialog();
            formGroundwater.Dispose();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Opens the dialog only when HasEditableTarget holds. Otherwise it returns with no message.
    /// </summary>
    private void ShowAutoConnectDialog()
    {
        try
        {
            if (HasEditableTarget())
            {
                FormAutoConnect formAutoConnect = new FormAutoConnect(this);
                formAutoConnect.ShowDialog();
                formAutoConnect.Dispose();
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Same gate as the auto-connect dialog, and the layer gallery is refreshed afterwards in every
    /// case.
    /// </summary>
    private void ShowSimplifyDialog()
    {
        try
        {
            if (HasEditableTarget())
            {
                FormSimplify formSimplify = new FormSimplify(this);
                formSimplify.ShowDialog();
                formSimplify.Dispose();
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        finally
        {
            layerCtrl.gclass283_0.RefreshGallery();
        }
    }

    /// <summary>
    /// The current layer must be a vector layer whose default shape type is Polygon. Otherwise
    /// localized message 710 is shown and the method returns, and the finally block still refreshes
    /// the gallery.
    /// </summary>
    private void ShowVoronoiDialog()
    {
        try
        {
            TGIS_LayerVector polygonLayer = null;
            if (GetCurrentLayer() != null && GetCurrentLayer() is TGIS_LayerVector)
            {
                polygonLayer = (TGIS_LayerVector)GetCurrentLayer();
                if (polygonLayer.DefaultShapeType != TGIS_ShapeType.Polygon)
                {
                    polygonLayer = null;
                }
            }
            if (polygonLayer == null)
            {
                FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("710"), MessageBoxIcon.Hand);
                return;
            }
            FormVoronoi formVoronoi = new FormVoronoi(this);
            formVoronoi.ShowDialog();
            formVoronoi.Dispose();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        finally
        {
            layerCtrl.gclass283_0.RefreshGallery();
        }
    }

    internal void ShowSensitivityDialog()
    {
        try
        {
            // If either GetRealtimeRunManager state is set, the call is handed to GetRealtimeRunManager().method_40 instead
            // of opening the dialog.
            if (!GetRealtimeRunManager().method_0() && !GetRealtimeRunManager().method_1())
            {
                // Checks run in order: SWMM engine, a loaded project and gclass1_0, then a
                // selected file, then unsaved changes. Declining the save prompt or a failed
                // SaveProject cancels without opening the dialog.
                if (!IsSwmmEngine() || GetProject() == null || gclass1_0 == null)
                {
                    FormMessage.ShowTextWithIcon(KeyStore.FirstKey, MessageBoxIcon.Hand);
                    return;
                }
                if (GetContext().GetSelectedFile() == null)
                {
                    FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("711"), MessageBoxIcon.Hand);
                    return;
                }
                if (HasUnsavedChanges())
                {
                    DlgResult dlgResult = FormMessage.ShowTextWithKindAndIcon(Localizer2.GetLocalizedString("637"), MessageButtons.YesNo, MessageBoxIcon.Question);
                    if (dlgResult != DlgResult.Yes)
                    {
                        return;
                    }
                    if (!SaveProject())
                    {
                        return;
                    }
                }
                FormSensitivity formSensitivity = new FormSensitivity(this);
                formSensitivity.ShowDialog();
                formSensitivity.Dispose();
                // The event group list and event grid are rebuilt after the dialog closes.
                Graph.EventsManager.RebuildGroupList();
                Graph.EventsManager.RefreshEventGrid();
            }
            else
            {
                GetRealtimeRunManager().ShowHelp();
            }
        }
        catch (Exception ex)
        {
            // Failures here are written only to the console, and no dialog is shown.
            Console.Write(ex.ToString());
        }
    }

    /// <summary>
    /// Throws if System.IO.Packaging cannot build a part URI from the file name or open a package
    /// at path. Package.Open with only a path opens or creates the file for read and write, so a
    /// missing file is created, then closed and deleted.
    /// </summary>
    private void ValidatePackagePath(string path)
    {
        PackUriHelper.CreatePartUri(new Uri(Path.GetFileName(path), UriKind.Relative));
        Package package = Package.Open(path);
        package.Close();
        File.Delete(path);
    }

    /// <summary>
    /// Tests packaging in the temp directory. A trailing backslash is added when missing, so a
    /// directory "X" gives "X\test.zip". An existing test file is deleted first so that
    /// Package.Open creates a new one. Any exception shows localized messages 713 and 714 and
    /// returns false.
    /// </summary>
    private bool CanWriteTestZip()
    {
        try
        {
            string text = AppHelpers.GetTempDirectory();
            if (!text.EndsWith("\\"))
            {
                text += "\\";
            }
            text += "test.zip";
            if (File.Exists(text))
            {
                File.Delete(text);
            }
            ValidatePackagePath(text);
        }
        catch (Exception ex)
        {
            Console.Write(ex.Message + "\r\n\r\n");
            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("713") + "\r\n\r\n" + Localizer2.GetLocalizedString("714"), MessageBoxIcon.Hand);
            return false;
        }
        return true;
    }

    /// <summary>
    /// The graph tab is activated before the export call runs.
    /// </summary>
    internal void ActivateGraphView()
    {
        draggableTab3.Activate();
        Graph.ExportImage();
    }

    internal void ActivateGraphSummary()
    {
        draggableTab3.Activate();
        Graph.ExportData(false);
    }

    /// <summary>
    /// The hydraulic tab is activated before its selected layer is exported.
    /// </summary>
    internal void ActivateHydraulicView()
    {
        draggableTab2.Activate();
        HydraulicPanel.ExportSelectedLayer();
    }

    /// <summary>
    /// The documentation tab is activated before the package export.
    /// </summary>
    internal void ActivateDocumentView()
    {
        draggableTab5.Activate();
        Documentation.ExportPackage();
    }

    /// <summary>
    /// Checks, in order, that packaging works in the temp directory, that unsaved changes are saved
    /// after the user agrees, and that gclass1_0 exists. The form is declared outside the try so
    /// the finally block disposes it even when ShowDialog throws.
    /// </summary>
    internal void ShowPackageProjectDialog()
    {
        FormPackageProject formPackageProject = null;
        try
        {
            if (!CanWriteTestZip())
            {
                return;
            }
            if (HasUnsavedChanges())
            {
                if (FormMessage.ShowTextWithKindCaption(Localizer2.GetLocalizedString("715"), MessageCaption(), MessageButtons.YesNo, MessageBoxIcon.Question) != DlgResult.Yes)
                {
                    return;
                }
                if (!SaveProject())
                {
                    return;
                }
            }
            if (gclass1_0 == null)
            {
                return;
            }
            formPackageProject = new FormPackageProject(this);
            formPackageProject.ShowDialog();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        finally
        {
            formPackageProject?.Dispose();
        }
    }

    /// <summary>
    /// The index changes before RestoreVisibleExtent runs, so that call sees the new position.
    /// </summary>
    internal void DecrementBusyDepth()
    {
        ExtentHistoryIndex--;
        RestoreVisibleExtent();
    }

    /// <summary>
    /// Mirror of DecrementBusyDepth, moving the index forward by one.
    /// </summary>
    internal void IncrementBusyDepth()
    {
        ExtentHistoryIndex++;
        RestoreVisibleExtent();
    }

    /// <summary>
    /// When the current vector layer must be saved, No cancels and known layer names are refused
    /// with message 665. Otherwise layer properties open first, and then the reprojection dialog
    /// opens. Layers that need no save go straight to the dialog.
    /// </summary>
    internal void ShowReprojectDialog()
    {
        try
        {
            if (GetCurrentLayer() is TGIS_LayerVector vectorLayer && vectorLayer.MustSave())
            {
                DlgResult dlgResult = FormMessage.ShowTextWithKindAndIcon(string.Format(Localizer2.GetLocalizedString("716"), vectorLayer.Name), MessageButtons.YesNo, MessageBoxIcon.Question);
                if (dlgResult == DlgResult.No)
                {
                    return;
                }
                if (IsKnownLayerName(vectorLayer.Name))
                {
                    FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("665"), MessageBoxIcon.Hand);
                    return;
                }
                OpenLayerProperties();
            }
            FormReproject formReproject = new FormReproject(this);
            formReproject.ShowDialog();
            formReproject.Dispose();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Records the POI fill state, map readiness and note visibility before the dialog, and
    /// afterwards refreshes only what changed. The chosen language is read before Dispose and
    /// applied last, so the refreshes above run in the old language.
    /// </summary>
    internal void ShowPreferences(bool firstOption, bool secondOption, bool thirdOption)
    {
        try
        {
            ShowRightDock();
            bool poiWasVisible = MapPanel.method_12().Filled2;
            bool mapWasReady = IsMapReady;
            bool notesWereShown = ShowNotes;
            FormPrefers formPrefers = new FormPrefers(this)
            {
                bool_5 = firstOption,
                bool_6 = secondOption,
                bool_7 = thirdOption,
                Owner = this
            };
            formPrefers.ShowDialog();
            Localizer2.Languages language = formPrefers.selectedLanguage;
            formPrefers.Dispose();
            if (poiWasVisible != MapPanel.method_12().Filled2)
            {
                UpdatePoiLayerState();
            }
            if (formPrefers.tagColumnChanged)
            {
                RefreshViewer();
            }
            if (mapWasReady != IsMapReady || notesWereShown != ShowNotes)
            {
                RefreshStableView();
                RefreshAttributesAsync();
            }
            ApplyLanguage(language);
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Does nothing when the language is unchanged. For Chinese, a default encoding other than code
    /// page 936 shows a task dialog where button 1 opens help and cancels and any choice but 0
    /// cancels. Korean uses the same check in ConfirmKoreanEncoding.
    /// </summary>
    internal void ApplyLanguage(Localizer2.Languages language)
    {
        if (language != Localizer2.GetLanguage())
        {
            if (language == Localizer2.Languages.Chinese)
            {
                Encoding @default = Encoding.Default;
                if (@default.CodePage != 936)
                {
                    TaskDialog taskDialog = new TaskDialog(this);
                    taskDialog.AddButtonWithDetail(0, null, Resources.strContinue, Resources.strContinueDesc);
                    taskDialog.AddButtonWithDetail(1, null, Resources.strHelp, Resources.strHelpDesc);
                    taskDialog.ConfigureDialogWithDetails(string.Format("{0} ({1})", @default.EncodingName, @default.CodePage), Resources.strTitle, "", (TaskDialogButtons)2, 1);
                    int choice = taskDialog.ShowDialog();
                    if (choice == 1)
                    {
                        AppHelpers.OpenFileInBackground("https://www.vendor.example/PCSWMMredirect.aspx?item=Chinese" + Help.GetHashParameter());
                        return;
                    }
                    if (choice != 0)
                    {
                        return;
                    }
                }
            }
            else if (language == Localizer2.Languages.Korean && !ConfirmKoreanEncoding())
            {
                return;
            }
            // ToggleMeasureMode(true) is called when the measure command is checked, before the
            // language switch.
            if (MapPanel.ncommand_37.Checked)
            {
                ToggleMeasureMode(true);
            }
            // The language must be set before InitializeResources so that resources load in the
            // new language.
            Localizer2.SetLanguage(language);
            InitializeResources(true);
            TGIS_CSCoordinateSystem cS = tgis_ViewerWnd_0.CS;
            // A coordinate system with an empty Description has its DescriptionEx reset, and the
            // CS status is redrawn.
            if (cS != null && string.IsNullOrEmpty(((TGIS_CSAbstract)cS).Description))
            {
                ((TGIS_CSAbstract)cS).DescriptionEx = null;
                UpdateCsStatus();
            }
            Help.LoadLicense();
            ApplyLanguageFont();
            // HelpCaption is read after SetLanguage, so its key can differ from before. Each
            // dictionary gains that key set to true when it is absent, and existing keys are left
            // unchanged.
            if (gclass1_0 != null && gclass1_0.SelectedNames != null && !gclass1_0.SelectedNames.ContainsKey(HelpCaption()))
            {
                gclass1_0.SelectedNames.Add(HelpCaption(), true);
            }
            if (GetVisibilityByName() != null && !GetVisibilityByName().ContainsKey(HelpCaption()))
            {
                GetVisibilityByName().Add(HelpCaption(), true);
            }
            if (GetFlagsByName() != null && !GetFlagsByName().ContainsKey(HelpCaption()))
            {
                GetFlagsByName().Add(HelpCaption(), true);
            }
            // Saves properties of every vector layer. For SWMM layers with a LayerFieldConfig, the
            // EA_Func lookup list is replaced with the current ExportOptions function names. A
            // null name array leaves the list unchanged.
            for (int i = 0; i < tgis_ViewerWnd_0.Items.Count; i++)
            {
                if (tgis_ViewerWnd_0.Items[i] is TGIS_LayerVector layer)
                {
                    ProjectFile.SaveLayerProperties(layer, true);
                }
                if (IsSwmmEngine() && tgis_ViewerWnd_0.Items[i] is PcswmmVectorLayer pcswmmLayer)
                {
                    LayerFieldConfig fieldConfig = pcswmmLayer.UserObject as LayerFieldConfig;
                    if (fieldConfig != null)
                    {
                        string[] functions = ModelBridge.ExportOptions.GetFunctionNames(pcswmmLayer);
                        if (functions != null)
                        {
                            LyrProp.TField tField = fieldConfig.GetFieldFromDictionary("EA_Func");
                            if (tField != null)
                            {
                                tField.Lookups.Clear();
                                tField.Lookups.AddRange(functions);
                            }
                        }
                    }
                }
            }
            DetailsPanel.SetPendingRefresh(true);
            DefaultPythonInterpreter.GetInstance().BuildCaption();
            if (GetEngine() == ReportSection.Value5)
            {
                UpdateTitle(AppConstants.ConfirmDialogCaption);
            }
            // For any language other than value 0, localized texts warm up on a background task
            // that is not awaited.
            if ((int)Localizer2.GetLanguage() != 0)
            {
                Task.Run(() => GClass19.WarmUpLocalizedTexts());
            }
            Refresh();
        }
    }

    /// <summary>
    /// Returns true when the default encoding is code page 949 or the user picks button 0. Button 1
    /// opens a help page and returns false, as does any other choice.
    /// </summary>
    private bool ConfirmKoreanEncoding()
    {
        Encoding @default = Encoding.Default;
        if (@default.CodePage != 949)
        {
            TaskDialog taskDialog = new TaskDialog(this);
            taskDialog.AddButtonWithDetail(0, null, Resources.strKrContinue, Resources.strKrContinueDesc);
            taskDialog.AddButtonWithDetail(1, null, Resources.strKrHelp, Resources.strKrHelpDesc);
            taskDialog.ConfigureDialogWithDetails(string.Format("{0} ({1})", @default.EncodingName, @default.CodePage), Resources.strKrTitle, "", (TaskDialogButtons)2, 1);
            int choice = taskDialog.ShowDialog();
            if (choice == 1)
            {
                AppHelpers.OpenFileInBackground("https://www.vendor.example/PCSWMMredirect.aspx?item=Korean" + Help.GetHashParameter());
                return false;
            }
            if (choice != 0)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Re-applies localized labels to the two command groups, then refreshes the status bar items
    /// and the CS tooltip.
    /// </summary>
    private void RefreshCommandTexts()
    {
        gclass84_0.Commands[0].Properties.Text = ImperialLengthLabel;
        gclass84_0.Commands[1].Properties.Text = ImperialAreaLabel;
        UpdateAutoLengthButton();
        gclass84_1.Commands[0].Properties.Text = ModeTextOn;
        gclass84_1.Commands[1].Properties.Text = ModeTextOff;
        UpdateStatusText();
        MeasureStatusLabels();
        UpdateCsStatus();
        UpdateRealtimeStatus();
        UpdateVersionTooltip();
        csStatusButton.Tooltip.ContentText = string.Format("<b>{0}</b><br/><br/>", Localizer2.GetLocalizedString("488")) + Localizer2.GetLocalizedString("489");
        UpdateRunStatus(true);
    }

    /// <summary>
    /// Prefers the font's OriginalFontName and falls back to Name when it is null or empty.
    /// </summary>
    internal string GetFontName()
    {
        string text = Font.OriginalFontName;
        if (string.IsNullOrEmpty(text))
        {
            text = Font.Name;
        }
        return text;
    }

    /// <summary>
    /// Chinese uses Localizer2.GetUiFont and every other language uses the system default font. The
    /// font goes to floating forms and the main controls, then each panel re-applies its localized
    /// text and the table reloads.
    /// </summary>
    private void ApplyLanguageFont()
    {
        if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
        {
            Font = Localizer2.GetUiFont();
        }
        else
        {
            Font = SystemFonts.DefaultFont;
        }
        List<FormFloating> list = GetFloatingForms();
        for (int i = 0; i < list.Count; i++)
        {
            list[i].Font = Font;
        }
        ProjectCtrl.Font = Font;
        layerCtrl.Font = Font;
        ((Control)layerCtrl.gclass283_0).Font = Font;
        layerCtrl.gclass283_0.RefreshGallery();
        UpdateItemSizes();
        ApplyThemeFont();
        SetMapUnits(FormCS.GetMapUnits(tgis_ViewerWnd_0.CS, genum0_0), false);
        RefreshTooltips();
        RefreshCommandTexts();
        layerCtrl.ApplyLocalizedText();
        gclass27_0.RebuildFieldDefinitions();
        ProjectCtrl.ApplyLocalizedText();
        // Non-SWMM, non-EPANET sessions refresh the layer gallery a second time. Model sessions
        // refresh the project gallery and layer captions instead.
        if (!IsSwmmEngine() && !IsEpanetEngine())
        {
            layerCtrl.gclass283_0.RefreshGallery();
        }
        else
        {
            ProjectCtrl.RefreshGallery();
            RefreshLayerCaptions();
        }
        attrCtrl.OnLanguageOrUnitsChanged();
        NotesPanel.ApplyCommandText();
        GIStable.ReloadView(true);
        MapPanel.RebuildParameterLists();
        MapPanel.RefreshLocalizedUi(true);
        DetailsPanel.ApplyLocalizedText();
        RightStatus.ApplyLocalizedText();
        Graph.RefreshChartUi(true);
        HydraulicPanel.RefreshCaptions(true);
        Documentation.RefreshCommands(true);
        scriptsForm.RefreshStrings();
        BackstageView.ResetPanels();
        RefreshToolsCommand();
        FormMain_Resize(null, null);
        ModelBridge.ExportOptions.RefreshFunctionNames();
        RefreshAttributesAsync();
        ReloadLayerSettings();
        // With the table tab visible, the current layer's table is reloaded when the grid shows
        // that layer, and otherwise the last table id is reloaded. A hidden table is only flagged
        // as synchronised.
        if (draggableTab4.Visible)
        {
            if (GetCurrentLayer() != null && GIStable.IsLayerNamed(GetCurrentLayer().Name))
            {
                GIStable.RefreshLayerAsync(GetCurrentLayer());
            }
            else
            {
                GIStable.LoadTable(GIStable.currentTableId);
            }
        }
        else
        {
            GIStable.isSynchronized = true;
        }
        // Floating forms repaint last, after the table and panels hold the new text.
        for (int j = 0; j < list.Count; j++)
        {
            list[j].RefreshPane();
            list[j].Refresh();
        }
        RefreshCurrentView();
    }

    /// <summary>
    /// The POI layer is found by its fixed name. Outside SWMM and EPANET, or when that layer is
    /// missing, nothing changes. When Filled2 is set, ConfirmProjectionChange must succeed before
    /// the layer is activated and selected in the gallery, and RemoveCurrentLayer(false) is called.
    /// When Filled2 is clear, the layer is only deactivated.
    /// </summary>
    internal void UpdatePoiLayerState()
    {
        TGIS_LayerVector poiLayer = (TGIS_LayerVector)tgis_ViewerWnd_0.Get("__PCSWMM_POI_Layer__");
        if ((!IsSwmmEngine() && !IsEpanetEngine()) || poiLayer == null)
        {
            return;
        }
        if (MapPanel.method_12().Filled2 && !ConfirmProjectionChange(null, false, this))
        {
            return;
        }
        if (MapPanel.method_12().Filled2)
        {
            poiLayer.Active = true;
            layerCtrl.gclass283_0.SelectLayer(poiLayer);
            layerCtrl.gclass283_0.RemoveCurrentLayer(false);
        }
        else if (poiLayer != null)
        {
            poiLayer.Active = false;
        }
    }

    internal void ShowErrorNotice()
    {
        FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("717"), MessageBoxIcon.Hand);
    }

    /// <summary>
    /// Returns message 717 and message 718 joined by an HTML double line break, for use in
    /// HTML-capable text.
    /// </summary>
    internal static string BuildErrorNoticeHtml()
    {
        return Localizer2.GetLocalizedString("717") + "<br/><br/>" + Localizer2.GetLocalizedString("718");
    }

    /// <summary>
    /// When method_0 on GetRealtimeRunManager holds, help is shown instead of the dialog. Otherwise
    /// CanEditNetwork must hold.
    /// </summary>
    internal void ShowSetDirectionDialog()
    {
        try
        {
            if (GetRealtimeRunManager().method_0())
            {
                GetRealtimeRunManager().ShowHelp();
            }
            else
            {
                if (!CanEditNetwork())
                {
                    return;
                }
                FormSetDirection formSetDirection = new FormSetDirection(this);
                formSetDirection.ShowDialog();
                formSetDirection.Dispose();
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Same gate as ShowSetDirectionDialog. The layer gallery is refreshed in every case.
    /// </summary>
    internal void ShowRemoveDeadendsDialog()
    {
        try
        {
            if (GetRealtimeRunManager().method_0())
            {
                GetRealtimeRunManager().ShowHelp();
            }
            else
            {
                if (!CanEditNetwork())
                {
                    return;
                }
                FormRemoveDeadends formRemoveDeadends = new FormRemoveDeadends(this);
                formRemoveDeadends.ShowDialog();
                formRemoveDeadends.Dispose();
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        finally
        {
            layerCtrl.gclass283_0.RefreshGallery();
        }
    }

    /// <summary>
    /// Besides CanEditNetwork, HasResults must be true. If either check fails, the method returns
    /// without a message.
    /// </summary>
    internal void Show2DSetupDialog()
    {
        try
        {
            if (GetRealtimeRunManager().method_0())
            {
                GetRealtimeRunManager().ShowHelp();
            }
            else
            {
                if (!CanEditNetwork() || !HasResults)
                {
                    return;
                }
                ShowRightDock();
                Form2DSetup form2DSetup = new Form2DSetup(this);
                form2DSetup.ShowDialog();
                form2DSetup.Dispose();
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// ReportRequested is read before Dispose. ExportOptions.Execute runs only after the dialog has
    /// closed.
    /// </summary>
    internal void ShowEventsAnalysisDialog()
    {
        try
        {
            if (GetRealtimeRunManager().method_0())
            {
                GetRealtimeRunManager().ShowHelp();
                return;
            }
            if (!CanEditNetwork())
            {
                return;
            }
            ShowRightDock();
            FormEventsAnalysis formEventsAnalysis = new FormEventsAnalysis();
            formEventsAnalysis.ShowDialog();
            bool reportRequested = formEventsAnalysis.ReportRequested;
            formEventsAnalysis.Dispose();
            if (reportRequested)
            {
                ModelBridge.ExportOptions.Execute();
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }
}

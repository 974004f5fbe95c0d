/*
 * Copies the shapes of the layer returned by MapPanel.method_243 into the current vector layer,
 * converting geometry, reprojecting coordinates and renaming as needed. Paste calls Prepare, which
 * reads the target's kind and checks the first source shape's type, asking before any conversion.
 * Each shape then goes through PasteShape or PasteAsPoints under a viewer lock. Both paths share
 * ResolveDuplicateName, whose dialog answers set flags and offsets that every later shape uses.
 * Renames caused by separator characters collect in renameLog, which RefreshAfterPaste writes out
 * once.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.Windows.Forms;
using TatukGIS.NDK;
using TatukGIS.NDK.WinForms;
using Nevron.UI.WinForm.Controls;
using PCSWMM.Utility;
using PCSWMM.LyrProp;
using System.Drawing;

internal class ShapePaster
{
    private FormMain formMain;

    private PCSWMM.TBaseProject project;

    /// <summary>
    /// Stays null unless the current layer is a vector layer, and Prepare refuses to paste while it
    /// is null.
    /// </summary>
    private TGIS_LayerVector targetLayer;

    private TGIS_LayerVector sourceLayer;

    /// <summary>
    /// Read once in the constructor. Only the first shape's type is checked against the target.
    /// </summary>
    private List<long> sourceShapeIds;

    private StringBuilder renameLog;

    private List<PCSWMM.LyrProp.TField> fields;

    private LayerFieldConfig fieldConfig;

    private bool isModelLayer;

    private bool isTypeEnabled;

    private bool isTypeExtended;

    private bool isFirstSwmmLayer;

    private int layerIndex;

    private int typeIndex;

    private Dictionary<string, string> fieldMap;

    /// <summary>
    /// yesToAll and noToAll are set from the duplicate dialog and never reset, so one answer holds
    /// for every later shape handled by this instance.
    /// </summary>
    private bool yesToAll;

    private bool noToAll;

    /// <summary>
    /// Offsets from the last duplicate dialog, already in target layer units, and added only to
    /// shapes that get a new name.
    /// </summary>
    private double offsetX;

    private double offsetY;

    /// <summary>
    /// True when the runoff settings report the target as a subcatchment layer. Such shapes are
    /// named and registered through those settings.
    /// </summary>
    private bool isOtherLayer;

    private bool needsReprojection;

    private List<long> pastedUids;

    /// <summary>
    /// Set by ConfirmPolygonsAsPoints: one centroid for each polygon instead of one point for each
    /// vertex.
    /// </summary>
    private bool useCentroids;

    /// <summary>
    /// Captures the target, the source and the shape ids now, so a later paste works on them as
    /// they were at construction.
    /// </summary>
    internal ShapePaster()
    {
        formMain = AppContext.MainForm;
        project = formMain.GetActiveProject();
        renameLog = new StringBuilder();
        TGIS_LayerVector currentLayer = formMain.GetCurrentLayer() as TGIS_LayerVector;
        if (currentLayer != null)
        {
            targetLayer = currentLayer;
        }
        sourceLayer = formMain.MapPanel.method_243();
        sourceShapeIds = AppHelpers.GetAllShapeIds(sourceLayer);
        isFirstSwmmLayer = false;
        isTypeExtended = false;
        isTypeEnabled = false;
        yesToAll = false;
        noToAll = false;
        useCentroids = false;
        offsetY = 0.0;
        offsetX = 0.0;
    }

    /// <summary>
    /// Prepare must succeed first, and it also decides whether shapes become points. A Cancel in
    /// the duplicate dialog stops the loop and keeps the shapes already pasted. The refresh runs
    /// only if a shape was pasted, but default names and the selection report always run once
    /// Prepare has passed.
    /// </summary>
    internal void Paste()
    {
        int i;
        TatukGIS.NDK.TGIS_Shape shape;
        bool wasEmpty;

        if (!Prepare(out bool asPoints))
        {
            return;
        }
        // Read before pasting, because the gallery refresh depends on whether the layer had no
        // shapes before.
        wasEmpty = VectorLayerExtensions.IsEmptyLayer(targetLayer);
        ProgressCounter progress = new ProgressCounter((Localizer2.GetLocalizedString("689") + "..."), sourceShapeIds.Count, false);
        bool pastedAny = false;
        fields = LayerFieldConfig.GetCachedFields(targetLayer);
        fieldConfig = VectorLayerExtensions.GetOrCreateLayerWrapper(targetLayer);
        TGIS_CSCoordinateSystem cs = sourceLayer.CS;
        needsReprojection = !cs.IsSame(targetLayer.CS);
        ViewerLock viewerLock = new ViewerLock(targetLayer.Viewer.Ref);
        try
        {
            pastedUids = new List<long>();
            for (i = 0; i < sourceShapeIds.Count; i++)
            {
                shape = sourceLayer.GetShape(sourceShapeIds[i]);
                if (shape != null)
                {
                    if (asPoints)
                    {
                        if (!PasteAsPoints(shape))
                        {
                            break;
                        }
                    }
                    else if (!PasteShape(shape))
                    {
                        break;
                    }
                    pastedAny = true;
                    progress.Increment(0);
                }
            }
        }
        finally
        {
            // Released even when a paste throws.
            viewerLock.ReleaseLock();
        }
        if (pastedAny)
        {
            RefreshAfterPaste(wasEmpty);
        }
        VectorLayerExtensions.AssignDefaultNames(targetLayer);
        VectorLayerExtensions.ReportSelectionResult(targetLayer, pastedUids);
        progress.Finish();
    }

    /// <summary>
    /// Turns one line or polygon into point shapes, one for each vertex or only its centroid. Only
    /// the first point may keep the source name: with four vertices and a Yes answer, the first
    /// point keeps the name and the other three get new ids. Dialog offsets are not applied here.
    /// Returns false only on Cancel.
    /// </summary>
    private bool PasteAsPoints(TatukGIS.NDK.TGIS_Shape sourceShape)
    {
        List<TGIS_Point> points;
        if (useCentroids)
        {
            points = new List<TGIS_Point>
            {
                sourceShape.Centroid()
            };
        }
        else
        {
            points = AppHelpers.GetShapePoints(sourceShape);
        }
        string sourceName = ShapeExtensions.GetName(sourceShape);
        string validName = this.GetValidName(sourceName);
        // The duplicate check runs once for each shape, not once for each point.
        PCSWMM.Utility.DlgResult answer = this.ResolveDuplicateName(sourceName);
        if (answer == PCSWMM.Utility.DlgResult.Cancel)
        {
            return false;
        }
        for (int i = 0; i < points.Count; i++)
        {
            TGIS_Point point = points[i];
            if (this.needsReprojection)
            {
                point = this.targetLayer.CS.FromCS(this.sourceLayer.CS, point);
            }
            TGIS_Shape shape;
            // Yes keeps the source name for the first point, corrected if it has separators. Later
            // points, No or No to all give the point a freshly generated name.
            if (i == 0 && !this.noToAll && answer != PCSWMM.Utility.DlgResult.No)
            {
                shape = this.CreatePointCopy(sourceShape, point);
                if (validName != sourceName)
                {
                    this.formMain.SetShapeAttribute(shape, "Name", validName, false, null, false);
                }
            }
            else
            {
                shape = this.CreatePointCopy(sourceShape, point);
                this.AssignNewName(shape);
            }
            this.FixFieldValues(shape);
            // Project defaults and the type step run only when the layer's type is enabled.
            if (this.isTypeEnabled)
            {
                this.ApplyTargetDefaults(shape, sourceShape);
                this.formMain.gclass27_0.method_10(shape, this.typeIndex, false, false);
            }
            ShapeExtensions.ApplyExpressionFields(shape, this.fields);
        }
        return true;
    }

    /// <summary>
    /// Makes a selected point shape and refreshes it from the field configuration when one exists.
    /// The source attributes are copied last, so the copied name is in place before any rename.
    /// </summary>
    private TatukGIS.NDK.TGIS_Shape CreatePointCopy(TatukGIS.NDK.TGIS_Shape sourceShape, TGIS_Point point)
    {
        TatukGIS.NDK.TGIS_Shape shape = AppHelpers.CreatePointShape(targetLayer, point);
        ShapeExtensions.Select(shape);
        fieldConfig?.RefreshShape(shape, fields);
        VectorLayerExtensions.CopyShapeAttributes(targetLayer, sourceShape, shape);
        return shape;
    }

    /// <summary>
    /// Any answer except No or Cancel keeps the source position and name, corrected by
    /// GetValidName. No, or any shape after No to all, is moved by the dialog offsets and given a
    /// new id. With offsets of 5 and -5, every point moves +5 in X and -5 in Y. Returns false only
    /// on Cancel.
    /// </summary>
    private bool PasteShape(TatukGIS.NDK.TGIS_Shape sourceShape)
    {
        PCSWMM.Utility.DlgResult dlgResult;

        string sourceName = ShapeExtensions.GetName(sourceShape);
        dlgResult = ResolveDuplicateName(sourceName);
        if (dlgResult == PCSWMM.Utility.DlgResult.Cancel)
        {
            return false;
        }
        TatukGIS.NDK.TGIS_Shape shape;
        if (!noToAll && dlgResult != PCSWMM.Utility.DlgResult.No)
        {
            shape = CopyShape(targetLayer, sourceShape, 0.0, 0.0);
            string validName = GetValidName(sourceName);
            if (validName != sourceName)
            {
                formMain.SetShapeAttribute(shape, "Name", validName, false, null, false);
            }
        }
        else
        {
            shape = CopyShape(targetLayer, sourceShape, offsetX, offsetY);
            AssignNewName(shape);
        }
        FixFieldValues(shape);
        // Model layers get project defaults, then method_6 for extended types or method_13
        // otherwise. Subcatchment layers register with the runoff settings instead.
        if (isModelLayer)
        {
            ApplyTargetDefaults(shape, sourceShape);
            if (isTypeExtended)
            {
                formMain.gclass27_0.method_6(shape, typeIndex, false, renameLog, null);
            }
            else
            {
                formMain.gclass27_0.method_13(shape, false, renameLog, null);
            }
        }
        else if (isOtherLayer)
        {
            formMain.GetRunoffSettings().AddShape(shape, false, fields);
        }
        ShapeExtensions.ApplyExpressionFields(shape, fields);
        pastedUids.Add(shape.Uid);
        return true;
    }

    /// <summary>
    /// With Yes to all, an existing object of that name is deleted without asking. With No to all,
    /// nothing is deleted and Yes comes back. Otherwise the dialog appears only when the name
    /// exists: Yes or Yes to all deletes the existing object so the copy can take its name, and No
    /// keeps it. Returns Yes when no dialog was shown.
    /// </summary>
    private PCSWMM.Utility.DlgResult ResolveDuplicateName(string shapeName)
    {
        PCSWMM.Utility.DlgResult result = DlgResult.Yes;
        bool nameExists = false;
        // On model layers method_47's out value replaces this, and that value is what DeleteObject
        // receives.
        string name = targetLayer.Name;
        if (yesToAll)
        {
            if (isModelLayer && formMain.gclass27_0.method_47(targetLayer, shapeName, out name))
            {
                nameExists = true;
            }
            else if (isOtherLayer && formMain.GetRunoffSettings().IdExists(shapeName))
            {
                nameExists = true;
            }
        }
        else if ((isModelLayer && formMain.gclass27_0.method_47(targetLayer, shapeName, out name) && !yesToAll && !noToAll) || (isOtherLayer && formMain.GetRunoffSettings().IdExists(shapeName) && !yesToAll && !noToAll))
        {
            result = AskDuplicate(targetLayer, shapeName);
            ApplyDialogChoice(result);
            if (result == DlgResult.Yes || result == DlgResult.Yes2All)
            {
                nameExists = true;
            }
        }
        if (nameExists)
        {
            if (isOtherLayer)
            {
                formMain.GetRunoffSettings().RemoveId(shapeName);
            }
            else
            {
                formMain.gclass27_0.DeleteObject(name, shapeName, false);
            }
        }
        return result;
    }

    /// <summary>
    /// The gallery is refreshed only for a layer that had no shapes before. The rename log is
    /// written last, and only if something was renamed.
    /// </summary>
    private void RefreshAfterPaste(bool wasEmpty)
    {
        targetLayer.RecalcExtent();
        if (formMain.GetMeshBuilder().method_270(targetLayer.Name))
        {
            formMain.GetMeshBuilder().InitializeLayer(targetLayer);
        }
        if (wasEmpty)
        {
            formMain.layerCtrl.gclass283_0.RefreshGallery();
        }
        formMain.RefreshAttributesAsync();
        formMain.ApplyStableState();
        formMain.tgis_ViewerWnd_0.RecalcExtent();
        formMain.RefreshViewer();
        formMain.RefreshStatusSafe(isModelLayer);
        formMain.MapPanel.RefreshCommandStatesFromForm();
        if (renameLog.Length > 0)
        {
            formMain.WriteLogMessage(renameLog.ToString(), AppConstants.ApplicationTitle);
        }
    }

    /// <summary>
    /// The first matching kind supplies the id: enabled type, extended type, the layer at index 0
    /// under the SWMM engine, then subcatchment layers. Any other layer keeps the name copied from
    /// its source.
    /// </summary>
    private void AssignNewName(TatukGIS.NDK.TGIS_Shape shape)
    {
        string newName;
        if (isTypeEnabled)
        {
            newName = project.NewId(typeIndex, false);
        }
        else if (isTypeExtended)
        {
            newName = project.GenerateId(typeIndex, false);
        }
        else if (isFirstSwmmLayer)
        {
            newName = project.NewSubcatchId(false);
        }
        else
        {
            if (!isOtherLayer)
            {
                return;
            }
            newName = formMain.GetRunoffSettings().GenerateId();
        }
        formMain.SetShapeAttribute(shape, "Name", newName, false, null, false);
    }

    /// <summary>
    /// Replaces a name only on model or subcatchment layers and only when it contains separator
    /// characters. The id comes from the enabled type, the extended type, the runoff settings, or
    /// else NewSubcatchId. Each replacement is logged.
    /// </summary>
    private string GetValidName(string name)
    {
        if (isModelLayer || isOtherLayer)
        {
            if (AppHelpers.ContainsSeparatorChars(name))
            {
                string originalName = name;
                if (isTypeEnabled)
                {
                    name = project.NewId(typeIndex, false);
                }
                else if (isTypeExtended)
                {
                    name = project.GenerateId(typeIndex, false);
                }
                else if (isOtherLayer)
                {
                    name = formMain.GetRunoffSettings().GenerateId();
                }
                else
                {
                    name = project.NewSubcatchId(false);
                }
                renameLog.AppendLine(string.Format(Localizer2.GetLocalizedString("373"), new object[]
                {
                    "Name",
                    originalName,
                    "Name",
                    name
                }));
            }
        }
        return name;
    }

    /// <summary>
    /// Only the two all-answers change state. Cancel returns true, and every other answer returns
    /// false.
    /// </summary>
    private bool ApplyDialogChoice(PCSWMM.Utility.DlgResult dlgResult)
    {
        if (dlgResult == DlgResult.Yes2All)
        {
            yesToAll = true;
        }
        else
        {
            if (dlgResult == DlgResult.No2All)
            {
                noToAll = true;
                return false;
            }
            if (dlgResult == DlgResult.Cancel)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Layer info must be read before the type check and before any shape is pasted, because its
    /// flags steer naming and duplicate checks. Clearing the selection leaves only the pasted
    /// shapes selected.
    /// </summary>
    private bool Prepare(out bool pasteAsPoints)
    {
        pasteAsPoints = false;
        if (formMain.MapPanel.method_242() && targetLayer != null)
        {
            if (sourceShapeIds != null && sourceShapeIds.Count != 0)
            {
                ReadLayerInfo();
                targetLayer.DeselectAll();
                return CheckShapeTypes(ref pasteAsPoints);
            }
            return false;
        }
        return false;
    }

    /// <summary>
    /// Lines into a polygon layer and polygons into a line layer become shapes of the layer's
    /// default type once the user agrees. Lines or polygons into a point layer become points. Any
    /// other mismatch is refused, unless the target's default type is Point; then the copy is made
    /// as that default type.
    /// </summary>
    private bool CheckShapeTypes(ref bool pasteAsPoints)
    {
        TatukGIS.NDK.TGIS_Shape firstShape = sourceLayer.GetShape(sourceShapeIds[0]);
        TGIS_ShapeType shapeType = firstShape.ShapeType;
        if (VectorLayerExtensions.SupportsShapeType(targetLayer, shapeType))
        {
            TakeSourceStructure();
            return true;
        }
        TGIS_ShapeType shapeType2 = firstShape.ShapeType;
        TGIS_ShapeType defaultShapeType = targetLayer.DefaultShapeType;
        if (shapeType2 == TGIS_ShapeType.Arc && defaultShapeType == TGIS_ShapeType.Polygon)
        {
            if (!ConfirmLinesAsPolygons())
            {
                return false;
            }
        }
        else if (shapeType2 == TGIS_ShapeType.Polygon && defaultShapeType == TGIS_ShapeType.Arc)
        {
            if (!ConfirmPolygonsAsLines())
            {
                return false;
            }
        }
        else if (shapeType2 == TGIS_ShapeType.Arc && defaultShapeType == TGIS_ShapeType.Point)
        {
            if (!ConfirmLinesAsPoints())
            {
                return false;
            }
            pasteAsPoints = true;
        }
        else if (shapeType2 == TGIS_ShapeType.Polygon && defaultShapeType == TGIS_ShapeType.Point)
        {
            if (!ConfirmPolygonsAsPoints())
            {
                return false;
            }
            pasteAsPoints = true;
        }
        else if (shapeType2 != defaultShapeType && defaultShapeType != TGIS_ShapeType.Point)
        {
            string bullet = "      • ";
            string message = string.Format(Localizer2.GetLocalizedString("694"), GetShapeTypeText(firstShape.ShapeType), GetShapeTypeText(targetLayer.DefaultShapeType).ToLower());
            message = message + "\r\n\r\n" + Localizer2.GetLocalizedString("10029") + "\r\n" + bullet + Localizer2.GetLocalizedString("10030") + "\r\n" + bullet + Localizer2.GetLocalizedString("10031") + "\r\n" + bullet + Localizer2.GetLocalizedString("10032") + "\r\n" + bullet + Localizer2.GetLocalizedString("10033");
            FormMessage.ShowTextWithKindCaption(message, Localizer2.GetLocalizedString("695"), MessageButtons.const_0, MessageBoxIcon.Hand);
            return false;
        }
        TakeSourceStructure();
        return true;
    }

    /// <summary>
    /// A target without visible fields takes the source's field structure, so attributes can be
    /// copied, whether or not the shapes are converted.
    /// </summary>
    private void TakeSourceStructure()
    {
        if (!VectorLayerExtensions.HasVisibleFields(targetLayer))
        {
            targetLayer.ImportStructure(sourceLayer);
        }
    }

    /// <summary>
    /// Joins a name for each flag present with " | ". Point and MultiPoint share one string, and a
    /// type with none of these flags gets the generic text.
    /// </summary>
    private string GetShapeTypeText(TGIS_ShapeType shapeType)
    {
        string result = Localizer2.GetLocalizedString("500");
        List<string> typeNames = new List<string>();
        if (VectorLayerExtensions.HasShapeTypeFlags(shapeType, TGIS_ShapeType.Point))
        {
            typeNames.Add(Localizer2.GetLocalizedString("684"));
        }
        if (VectorLayerExtensions.HasShapeTypeFlags(shapeType, TGIS_ShapeType.Arc))
        {
            typeNames.Add(Localizer2.GetLocalizedString("683"));
        }
        if (VectorLayerExtensions.HasShapeTypeFlags(shapeType, TGIS_ShapeType.Polygon))
        {
            typeNames.Add(Localizer2.GetLocalizedString("685"));
        }
        if (VectorLayerExtensions.HasShapeTypeFlags(shapeType, TGIS_ShapeType.MultiPoint))
        {
            typeNames.Add(Localizer2.GetLocalizedString("684"));
        }
        if (VectorLayerExtensions.HasShapeTypeFlags(shapeType, TGIS_ShapeType.MultiPatch))
        {
            typeNames.Add("MultiPatch");
        }
        if (VectorLayerExtensions.HasShapeTypeFlags(shapeType, TGIS_ShapeType.Complex))
        {
            typeNames.Add("Complex");
        }
        if (typeNames.Count > 0)
        {
            result = string.Join(" | ", typeNames);
        }
        return result;
    }

    /// <summary>
    /// The type flags, the SWMM first-layer flag and fieldMap are set only for model layers.
    /// </summary>
    private void ReadLayerInfo()
    {
        layerIndex = formMain.GetLayerNameIndex(targetLayer.Name);
        isModelLayer = formMain.IsValidLayerType(layerIndex);
        typeIndex = formMain.AdjustTypeIndex(layerIndex);
        isOtherLayer = formMain.GetRunoffSettings().IsSubcatchmentLayer(targetLayer);
        if (isModelLayer)
        {
            isTypeEnabled = formMain.IsLayerTypeEnabled(layerIndex);
            isTypeExtended = formMain.IsLayerTypeExtended(layerIndex);
            isFirstSwmmLayer = (formMain.IsSwmmEngine() && layerIndex == 0);
            fieldMap = FormImport.GetIdFields(targetLayer);
        }
    }

    /// <summary>
    /// Gives the pasted shape the target kind's project defaults where its source has no value:
    /// the layer sync copies the defaults and then reads every field of the shape over them.
    /// </summary>
    private void ApplyTargetDefaults(TatukGIS.NDK.TGIS_Shape shape, TatukGIS.NDK.TGIS_Shape sourceShape)
    {
        FieldCatalog.FieldDefinition[] definitions = ProjectLayerSync.GetFieldDefinitions(layerIndex);
        if (definitions != null)
        {
            LayerImportItem.ApplyDefaults(shape, ShapeExtensions.GetName(shape), definitions, typeIndex, project.DefProp[typeIndex].Data, renameLog, sourceShape);
        }
    }

    /// <summary>
    /// Replaces separator characters with underscores in each mapped field, writes the value back
    /// and logs it. Does nothing for non-model layers, where fieldMap stays null.
    /// </summary>
    private void FixFieldValues(TatukGIS.NDK.TGIS_Shape shape)
    {
        if (fieldMap != null)
        {
            foreach (KeyValuePair<string, string> mapping in fieldMap)
            {
                string value = AppHelpers.GetShapeFieldString(shape, mapping.Key);
                if (AppHelpers.ContainsSeparatorChars(value))
                {
                    string cleaned = AppHelpers.ReplaceSeparatorsWithUnderscore(value);
                    formMain.SetShapeAttribute(shape, mapping.Key, cleaned, false, null, false);
                    renameLog.AppendLine(string.Format(Localizer2.GetLocalizedString("373"), new object[]
                    {
                        mapping.Key,
                        value,
                        mapping.Key,
                        cleaned
                    }));
                }
            }
        }
    }

    /// <summary>
    /// Both offset boxes are read and replace the stored offsets, whatever the answer was.
    /// </summary>
    private PCSWMM.Utility.DlgResult AskDuplicate(TGIS_LayerVector layer, string shapeName)
    {
        FormPasteSWMMShape formPasteSWMMShape = new FormPasteSWMMShape(layer, shapeName);
        _ = formPasteSWMMShape.ShowDialog();
        PCSWMM.Utility.DlgResult dlgResult = formPasteSWMMShape.answer;
        offsetX = PixelsToMapDistance(formPasteSWMMShape.txtOffsetX.Text);
        offsetY = PixelsToMapDistance(formPasteSWMMShape.txtOffsetY.Text);
        formPasteSWMMShape.Dispose();
        return dlgResult;
    }

    /// <summary>
    /// Maps screen points (100, 100) and one moved back by the pixel count on both axes, then takes
    /// their X distance. For "20", (100, 100) and (80, 80) map 2.5 units apart, giving 2.5. The
    /// fraction is cut, so "12.7" counts as 12, and the input's sign is kept.
    /// </summary>
    private double PixelsToMapDistance(string pixelText)
    {
        double offset = AppHelpers.ParseDoubleOrZero(pixelText);
        bool isNegative = offset < 0.0;
        Point point = new Point(100, 100);
        TGIS_Point origin = formMain.tgis_ViewerWnd_0.ScreenToMap(point);
        point = new Point(100 - (int)offset, 100 - (int)offset);
        TGIS_Point shifted = formMain.tgis_ViewerWnd_0.ScreenToMap(point);
        // Converts both points, so the offset is in the same target units as the reprojected
        // points it is added to.
        if (!formMain.tgis_ViewerWnd_0.CS.IsSame(targetLayer.CS))
        {
            origin = targetLayer.CS.FromCS(formMain.tgis_ViewerWnd_0.CS, origin);
            shifted = targetLayer.CS.FromCS(formMain.tgis_ViewerWnd_0.CS, shifted);
        }
        offset = Math.Abs(shifted.X - origin.X);
        if (isNegative)
        {
            return -offset;
        }
        return offset;
    }

    /// <summary>
    /// Uses the source's type when the layer supports it, or else the layer's default type. Each
    /// point is reprojected and then shifted by dx and dy. Attributes are copied after the field
    /// refresh.
    /// </summary>
    private TatukGIS.NDK.TGIS_Shape CopyShape(TGIS_LayerVector layer, TatukGIS.NDK.TGIS_Shape sourceShape, double dx, double dy)
    {
        sourceShape.Lock(TGIS_Lock.Extent);
        TatukGIS.NDK.TGIS_Shape shape;
        if (VectorLayerExtensions.SupportsShapeType(layer, sourceShape.ShapeType))
        {
            shape = layer.CreateShape(sourceShape.ShapeType, layer.DefaultDimension);
        }
        else
        {
            shape = layer.CreateShape(layer.DefaultShapeType, layer.DefaultDimension);
        }
        shape.Lock(TGIS_Lock.Extent);
        int numParts = sourceShape.GetNumParts();
        for (int partIndex = 0; partIndex < numParts; partIndex++)
        {
            shape.AddPart();
            int partSize = sourceShape.GetPartSize(partIndex);
            for (int pointIndex = 0; pointIndex < partSize; pointIndex++)
            {
                TGIS_Point point = sourceShape.GetPoint(partIndex, pointIndex);
                if (needsReprojection)
                {
                    point = layer.CS.FromCS(sourceLayer.CS, point);
                }
                point = new TGIS_Point(point.X + dx, point.Y + dy);
                shape.AddPoint(point);
            }
        }
        shape.Unlock();
        sourceShape.Unlock();
        ShapeExtensions.Select(shape);
        fieldConfig?.RefreshShape(shape, fields);
        VectorLayerExtensions.CopyShapeAttributes(layer, sourceShape, shape);
        return shape;
    }

    /// <summary>
    /// True only when the first button is chosen. The same holds for the two dialogs that follow.
    /// </summary>
    private bool ConfirmPolygonsAsLines()
    {
        TaskDialog dialog = new TaskDialog(formMain);
        dialog.AddButtonWithDetail(0, PCSWMM.Properties.Resources.paste48, Localizer2.GetLocalizedString("691"), Localizer2.GetLocalizedString("692"));
        dialog.AddButtonWithDetail(1, PCSWMM.Properties.Resources.cancel48, Localizer2.GetLocalizedString("32"), Localizer2.GetLocalizedString("688"));
        dialog.ConfigureDialogWithDetails(Localizer2.GetLocalizedString("689"), Localizer2.GetLocalizedString("693"), string.Empty, TaskDialogButtons.Cancel, 1);
        return dialog.ShowDialog() == 0;
    }

    private bool ConfirmLinesAsPolygons()
    {
        TaskDialog dialog = new TaskDialog(formMain);
        dialog.AddButtonWithDetail(0, PCSWMM.Properties.Resources.paste48, Localizer2.GetLocalizedString("686"), Localizer2.GetLocalizedString("687"));
        dialog.AddButtonWithDetail(1, PCSWMM.Properties.Resources.cancel48, Localizer2.GetLocalizedString("32"), Localizer2.GetLocalizedString("688"));
        dialog.ConfigureDialogWithDetails(Localizer2.GetLocalizedString("689"), Localizer2.GetLocalizedString("690"), string.Empty, TaskDialogButtons.Cancel, 1);
        return dialog.ShowDialog() == 0;
    }

    private bool ConfirmLinesAsPoints()
    {
        TaskDialog dialog = new TaskDialog(formMain);
        dialog.AddButtonWithDetail(0, PCSWMM.Properties.Resources.paste48, Localizer2.GetLocalizedString("9995"), Localizer2.GetLocalizedString("9996"));
        dialog.AddButtonWithDetail(1, PCSWMM.Properties.Resources.cancel48, Localizer2.GetLocalizedString("32"), Localizer2.GetLocalizedString("688"));
        dialog.ConfigureDialogWithDetails(Localizer2.GetLocalizedString("689"), Localizer2.GetLocalizedString("9997"), string.Empty, TaskDialogButtons.Cancel, 1);
        return dialog.ShowDialog() == 0;
    }

    /// <summary>
    /// Button 0 pastes vertex points, button 1 centroids, and button 2 cancels; useCentroids is set
    /// from the answer.
    /// </summary>
    private bool ConfirmPolygonsAsPoints()
    {
        TaskDialog dialog = new TaskDialog(formMain);
        dialog.AddButtonWithDetail(0, PCSWMM.Properties.Resources.paste48, Localizer2.GetLocalizedString("10340"), Localizer2.GetLocalizedString("9998"));
        dialog.AddButtonWithDetail(1, PCSWMM.Properties.Resources.paste48, Localizer2.GetLocalizedString("10341"), Localizer2.GetLocalizedString("10342"));
        dialog.AddButtonWithDetail(2, PCSWMM.Properties.Resources.cancel48, Localizer2.GetLocalizedString("32"), Localizer2.GetLocalizedString("688"));
        dialog.ConfigureDialogWithDetails(Localizer2.GetLocalizedString("689"), Localizer2.GetLocalizedString("9999"), string.Empty, TaskDialogButtons.Cancel, 2);
        int choice = dialog.ShowDialog();
        useCentroids = (choice == 1);
        return choice == 0 || choice == 1;
    }
}

/*
 * Clips or splits the polygons of a chosen polygon layer using the union of the shapes the user
 * has selected, and shows a live colour preview before anything is changed. CreateForSelection
 * captures the current selection. Load fills the layer list, restores the last choices and builds
 * the preview. Changing either choice rebuilds or restyles the preview, and the Clip button
 * applies the split or clip, then deletes the shapes marked for removal. The methods share
 * selectionLayer, selectedShapeIds, topology, previewLayer and shapesToDelete, and closing the
 * dialog saves the choices and removes the preview layer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;

using TatukGIS.NDK;
using TatukGIS.NDK.WinForms;

using System.Drawing;

public class FormClipPolygon : HelpAwareForm
{
    /// <summary>
    /// Static, so the last layer name and mode survive between openings of the dialog; both are
    /// written in FormClosing and read in Load.
    /// </summary>
    private static string lastClipLayerName;
    private static int lastKeepIndex;
    /// <summary>
    /// Indexes of keepOptions in cmbKeep; the methods below compare SelectedIndex against the same
    /// numbers written as literals.
    /// </summary>
    private const int KeepSplit = 0;
    private const int KeepInside = 1;
    private const int KeepOutside = 2;
    private FormMain formMain;
    private TGIS_LayerVector selectionLayer;
    /// <summary>
    /// GetClipPolygon reads entry 0, so this list is expected to hold at least one id when the clip
    /// polygon is built.
    /// </summary>
    private List<long> selectedShapeIds;
    private TGIS_Topology topology;
    /// <summary>
    /// Set in btnClip_Click before ClipShapes runs, and read by ClipShape to decide whether clipped
    /// shapes get their area recomputed.
    /// </summary>
    private bool recalculateAreas;
    /// <summary>
    /// Created on the first UpdatePreviewStyle call, refilled by RefreshPreview and deleted from
    /// the viewer in RemovePreview.
    /// </summary>
    private TGIS_LayerVector previewLayer;
    /// <summary>
    /// Filled by ClipShape and consumed by DeleteMarkedShapes, so no shape is deleted until every
    /// candidate has been processed.
    /// </summary>
    private List<long> shapesToDelete;
    private IContainer components;
    private ItemGridControl cmbKeep;
    private Label lblKeep;
    private ComboBoxWithDefaultText cmbClipLyr;
    private Label lblTitle;
    private Label lblNotes;
    private Label lblClipLyr;
    private NButton btnClip;
    private NButton btnCancel;
    /// <summary>
    /// The order here fixes the meaning of each cmbKeep index: 0 split, 1 keep inside, 2 keep
    /// outside.
    /// </summary>
    private string[] keepOptions = new string[3]
    {
    Localizer2.GetLocalizedString("9134"),
    Localizer2.GetLocalizedString("9124"),
    Localizer2.GetLocalizedString("9125")
    };

    public FormClipPolygon()
    {
        this.HelpTopic = 62;
        
        this.InitializeComponent();

        // The theme delegate is built once and kept in DelegateCache, so every instance passes the
        // same Action.
        AppHelpers.ConfigureDialog((Form)this, this.btnClip, this.btnCancel, (Action<Form>)(DelegateCache.Handler ?? (DelegateCache.Handler = new Action<Form>(FormMain.ApplyButtonTheme))));
        this.ApplyLocalization();
        // Places both labels so each ends 6 px before its combo, using the smaller left edge for
        // both. With the designer values: 168-6-56=106 and 168-6-81=81, so both labels start at
        // 81. ApplyLocalization runs first so the auto-sized widths reflect the localized text.
        int num = this.cmbClipLyr.Location.X - 6 - this.lblClipLyr.Width;
        int x = this.cmbKeep.Location.X - 6 - this.lblKeep.Width;
        if (num > x)
            num = x;
        AppHelpers.AlignControlsLeft(new Control[2] { this.lblKeep, this.lblClipLyr }, num, false);
        // The combo handlers are not attached here; Load attaches them only after the default
        // selections are set.
        this.Load += new EventHandler(this.FormClipPolygon_Load);
        this.FormClosing += new FormClosingEventHandler(this.FormClipPolygon_FormClosing);
        this.btnClip.Click += new EventHandler(this.btnClip_Click);
    }

    private void cmbKeep_SelectedIndexChanged(object sender, EventArgs e) => this.UpdatePreviewStyle();

    /// <summary>
    /// The preview is rebuilt only if it already exists; on the first call UpdatePreviewStyle
    /// creates the layer and fills it itself.
    /// </summary>
    private void cmbClipLyr_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (this.previewLayer != null)
            this.RefreshPreview();
        this.UpdatePreviewStyle();
    }

    private void ApplyLocalization()
    {
        // Also assigns formMain, which Load and every later method depend on, so this must run
        // before the form loads.
        this.Owner = (Form)(this.formMain = AppContext.MainForm);

        this.Text = this.lblTitle.Text = Localizer2.GetLocalizedString("9135");
        this.lblNotes.Text = Localizer2.GetLocalizedString("9136");
        this.lblClipLyr.Text = Localizer2.GetLocalizedString("9128") + AppConstants.ColonSeparator();
        this.lblKeep.Text = Localizer2.GetLocalizedString("4178") + AppConstants.ColonSeparator();
        this.btnClip.Text = Localizer2.GetLocalizedString("9131");
        this.btnCancel.Text = Localizer2.GetLocalizedString("3");

        if (Localizer2.GetLanguage() != Localizer2.Languages.Chinese)
            return;
        this.lblTitle.Font = new Font(this.Font.Name, this.Font.Size, FontStyle.Bold);
    }

    private void FormClipPolygon_Load(object sender, EventArgs e)
    {
        NUIManager.ApplyPalette((Control)this);
        this.BackColor = NUIManager.Palette.Control;

        for (int index = 0; index < this.formMain.tgis_ViewerWnd_0.Items.Count; ++index)
        {
            TGIS_Layer tgisLayer = (TGIS_Layer)this.formMain.tgis_ViewerWnd_0.Items[index];
            // Only layers with a path and TagInternal 0 are offered, and of those only vector
            // layers whose default shape type is polygon.
            if (tgisLayer.TagInternal == 0 && !string.IsNullOrEmpty(tgisLayer.Path))
            {
                TGIS_LayerVector tgisLayerVector = tgisLayer as TGIS_LayerVector;
                if (tgisLayerVector != null && tgisLayerVector.DefaultShapeType == TGIS_ShapeType.Polygon)
                    this.cmbClipLyr.AddVectorLayer(tgisLayerVector);
            }
        }
        // Created before any preview or clip work, because all intersection, difference and union
        // calls go through this instance.
        this.topology = new TGIS_Topology();
        this.cmbKeep.items.AddTexts(this.keepOptions);
        // Falls back to the first layer when the remembered name is missing or the dialog opens
        // for the first time.
        this.cmbClipLyr.SelectMatchingItem(FormClipPolygon.lastClipLayerName);
        if (this.cmbClipLyr.SelectedIndex < 0 && this.cmbClipLyr.Items.Count > 0)
            this.cmbClipLyr.SelectedIndex = 0;
        this.cmbKeep.SelectedIndex(FormClipPolygon.lastKeepIndex);
        // Handlers are attached after the defaults are restored so those assignments do not fire
        // them. The explicit call then builds and styles the preview exactly once.
        this.cmbClipLyr.SelectedIndexChanged += new EventHandler(this.cmbClipLyr_SelectedIndexChanged);
        this.cmbKeep.SelectedIndexChanged(new EventHandler(this.cmbKeep_SelectedIndexChanged));
        this.cmbClipLyr_SelectedIndexChanged((object)null, (EventArgs)null);
    }

    private void FormClipPolygon_FormClosing(object sender, FormClosingEventArgs e)
    {
        FormClipPolygon.lastClipLayerName = this.cmbClipLyr.Text;
        FormClipPolygon.lastKeepIndex = this.cmbKeep.SelectedIndex();
        // Removing the preview here also reactivates the selection layer that RefreshPreview hid.
        this.RemovePreview();
    }

    /// <summary>
    /// Returns null after showing a message when there is no usable selection; otherwise the new
    /// form carries the selection layer and ids.
    /// </summary>
    internal static Form CreateForSelection()
    {
        TGIS_LayerVector ngisLayerVector;
        List<long> ilist;
        if (FormClipDEM.TryGetSelection(out ngisLayerVector, out ilist))
            return new FormClipPolygon()
            {
                selectionLayer = ngisLayerVector,
                selectedShapeIds = ilist
            };
        FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("9132") + "\r\n\r\n" + Localizer2.GetLocalizedString("9133"), MessageBoxIcon.Hand);
        return (Form)null;
    }

    private void btnClip_Click(object sender, EventArgs e)
    {
        if (!this.ValidateInputs())
            return;
        bool state = false;

        // The coordinate system check may switch the viewer's system. When it reports that through
        // state, the finally block restores the saved system and visible extent.
        TGIS_CSCoordinateSystem cs = this.formMain.tgis_ViewerWnd_0.CS;

        TGIS_Extent visibleExtent = this.formMain.tgis_ViewerWnd_0.VisibleExtent;
        List<TGIS_Layer> checkedLayers = new List<TGIS_Layer>();
        
        checkedLayers.Add((TGIS_Layer)this.selectionLayer);
        try
        {
            TGIS_LayerVector ngisLayerVector = (TGIS_LayerVector)this.formMain.tgis_ViewerWnd_0.Get(this.cmbClipLyr.Text);
            if (!this.formMain.CheckLayerCoordinateSystems(ngisLayerVector, checkedLayers, out state))
                return;

            this.Enabled = false;

            // Areas are recomputed for the first known layer under the SWMM engine, or for a layer
            // the runoff settings treat as subcatchments.
            this.recalculateAreas = (this.formMain.IsSwmmEngine() && this.formMain.GetLayerNameIndex(ngisLayerVector.Name) == 0) || this.formMain.GetRunoffSettings().IsSubcatchmentLayer(ngisLayerVector);
            if (this.recalculateAreas)
            {
                bool flag;
                this.formMain.ConfirmLayerUpdate(ngisLayerVector, false, out flag);
            }

            bool someFlag = this.formMain.IsSwmmEngine() && this.formMain.IsKnownLayerName(ngisLayerVector.Name);

            // Mode 0 splits shapes along the clip boundary; modes 1 and 2 clip them. Any other
            // index leaves without changes, but the finally block still runs.
            switch (this.cmbKeep.SelectedIndex())
            {
                case 0:
                    this.SplitByBoundary();
                    break;

                case 1:
                case 2:
                    this.ClipShapes();
                    break;

                default:
                    return;
            }

            // Runs after either mode. Split mode never assigns shapesToDelete, so it deletes
            // nothing here unless an earlier clip attempt already filled the list.
            this.DeleteMarkedShapes();
            this.formMain.RefreshViewer();

            this.formMain.RefreshStatusSafe(someFlag);
            this.formMain.RefreshStableView();

            this.formMain.layerCtrl.gclass283_0.RefreshLayerLabel(ngisLayerVector);
            // The finally block re-enables the form as well, which covers early returns and
            // exceptions; on an error the dialog stays open.
            this.Enabled = true;
            this.Close();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        finally
        {
            if (state)
            {
                this.formMain.SetCoordinateSystem(cs);
                this.formMain.tgis_ViewerWnd_0.VisibleExtent = visibleExtent;
            }
            this.Enabled = true;
        }
    }

    private void DeleteMarkedShapes()
    {
        if (this.shapesToDelete == null || this.shapesToDelete.Count == 0)
            return;
        TGIS_LayerVector tgisLayerVector = this.GetTargetLayer();
        this.formMain.DeleteShapesSafe(tgisLayerVector, this.shapesToDelete);
    }

    /// <summary>
    /// Keep inside scans every shape, because shapes outside the clip polygon must be deleted. Keep
    /// outside scans only shapes found in the polygon's extent, since shapes beyond it stay
    /// unchanged.
    /// </summary>
    private void ClipShapes()
    {
        TGIS_Shape tgisShape = this.GetClipPolygon();
        TGIS_ShapePolygon tgisShapePolygon = tgisShape.AsPolygon();
        TGIS_LayerVector ngisLayerVector = this.GetTargetLayer();

        List<long> longList;
        if (this.cmbKeep.SelectedIndex() == 1)
        {
            longList = AppHelpers.GetAllShapeIds(ngisLayerVector);
        }
        else
        {
            longList = VectorLayerExtensions.GetShapeIdsInExtent(ngisLayerVector, tgisShapePolygon.Extent);
        }
        if (longList == null || longList.Count == 0)
            return;
        bool isSelectionLayer = ngisLayerVector == this.selectionLayer;
        // When the target is the selection layer, the selected shapes are skipped so the clip
        // polygon's own sources are not clipped. Dictionary.Add throws on a duplicate id.
        Dictionary<long, int> selectedIds = new Dictionary<long, int>();
        if (isSelectionLayer)
        {
            for (int index = 0; index < this.selectedShapeIds.Count; ++index)
                selectedIds.Add(this.selectedShapeIds[index], index);
        }
        this.shapesToDelete = new List<long>();
        for (int index = 0; index < longList.Count; ++index)
        {
            if (!isSelectionLayer || !selectedIds.ContainsKey(longList[index]))
            {
                tgisShape = ngisLayerVector.GetShape(longList[index]);
                tgisShape = tgisShape.MakeEditable();
                this.ClipShape(tgisShapePolygon, tgisShape);
            }
        }
    }

    /// <summary>
    /// No overlap: keep inside marks the shape for deletion and keep outside leaves it alone. With
    /// overlap, keep inside uses the intersection and keep outside replaces it with the difference.
    /// A null difference means the shape lay wholly inside, so it is marked for deletion.
    /// </summary>
    private void ClipShape(TGIS_ShapePolygon clipPolygon, TGIS_Shape shape)
    {
        TGIS_Shape clipped = this.topology.Combine((TGIS_Shape)clipPolygon, shape, TGIS_TopologyCombineType.Intersection);
        if (clipped == null)
        {
            if (this.cmbKeep.SelectedIndex() == 1)
                this.shapesToDelete.Add(shape.Uid);
        }
        else
        {
            if (this.cmbKeep.SelectedIndex() == 2)
            {
                clipped = this.topology.Combine(shape, (TGIS_Shape)clipPolygon, TGIS_TopologyCombineType.Difference);
                if (clipped == null)
                    this.shapesToDelete.Add(shape.Uid);
            }
            if (clipped == null)
                return;
            // The original shape keeps its uid and attributes; only its geometry is replaced.
            shape.CopyGeometry(clipped);
            if (this.recalculateAreas && this.formMain.GetSettingsFlag())
                ShapeMeasures.UpdateShapeArea(shape, null);
        }
    }

    /// <summary>
    /// Each part of the clip polygon becomes the points of one arc, and shapes are split along each
    /// part in turn. A polygon with an outer ring and a hole therefore triggers two split runs.
    /// </summary>
    private void SplitByBoundary()
    {
        TGIS_LayerVector ngisLayerVector = this.GetTargetLayer();
        TGIS_ShapeArc tgisShapeArc = new TGIS_ShapeArc();
        foreach (List<TGIS_Point> p in AppHelpers.GetShapeParts(this.GetClipPolygon()))
        {
            AppHelpers.SetShapePoints(tgisShapeArc, p.ToArray());
            this.SplitShapesByArc(ngisLayerVector, tgisShapeArc);
        }
    }

    /// <summary>
    /// Returns null instead of throwing when the combo text names no layer the viewer can return.
    /// </summary>
    private TGIS_LayerVector GetTargetLayer()
    {
        TGIS_LayerVector ngisLayerVector = (TGIS_LayerVector)null;
        try
        { 
            ngisLayerVector = (TGIS_LayerVector)this.formMain.tgis_ViewerWnd_0.Get(this.cmbClipLyr.Text);
        }
        catch
        {
        }
        return ngisLayerVector;
    }

    private void SplitShapesByArc(
        TGIS_LayerVector layer,
        TGIS_ShapeArc arc)
    {
        // Only shapes whose extent search matches the arc's extent are handed to the split task;
        // with none found the task is not created.
        List<long> ids = VectorLayerExtensions.GetShapeIdsInExtent(layer, arc.Extent);
        if (ids == null || ids.Count == 0)
            return;

        ArcSplitTask arcSplitTask = new ArcSplitTask(layer, ids, arc);

        arcSplitTask.Run();
    }

    /// <summary>
    /// Unions the selected shapes in list order, so three ids give union(union(s0, s1), s2).
    /// FixShape then repairs the result before use.
    /// </summary>
    private TGIS_Shape GetClipPolygon()
    {
        TGIS_Shape clipShape = this.selectionLayer.GetShape(this.selectedShapeIds[0]);
        for (int index = 1; index < this.selectedShapeIds.Count; ++index)
        {
            TGIS_Shape nextShape = this.selectionLayer.GetShape(this.selectedShapeIds[index]);
            clipShape = this.topology.Combine(clipShape, nextShape, TGIS_TopologyCombineType.Union);
        }
        return this.topology.FixShape(clipShape, true);
    }

    /// <summary>
    /// Both messages insert the label text with its suffix stripped. The layer is checked first,
    /// and focus moves to the combo that failed.
    /// </summary>
    private bool ValidateInputs()
    {
        if (VectorLayerExtensions.FindLayerByName(this.formMain.tgis_ViewerWnd_0, this.cmbClipLyr.Text) == null)
        {
            FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("1719"), (object)AppHelpers.StripUnitSuffix(this.lblClipLyr.Text)), MessageBoxIcon.Hand);
            this.cmbClipLyr.Focus();
            return false;
        }
        if (this.cmbKeep.SelectedIndex() >= 0)
            return true;

        FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("4830"), (object)AppHelpers.StripUnitSuffix(this.lblKeep.Text)), MessageBoxIcon.Hand);
        this.cmbKeep.Focus();
        return false;
    }

    /// <summary>
    /// Collects all ids before deleting so the layer is not modified while its ids are being
    /// gathered.
    /// </summary>
    private void ClearPreview()
    {
        List<long> longList = AppHelpers.GetAllShapeIds(this.previewLayer);
        for (int index = 0; index < longList.Count; ++index)
            this.previewLayer.Delete(longList[index]);
    }

    /// <summary>
    /// Exceptions are only written to the console, so a failed restyle leaves the dialog usable.
    /// </summary>
    private void UpdatePreviewStyle()
    {
        try
        {
            if (this.previewLayer == null)
            {
                this.previewLayer = this.formMain.CreateVectorLayer(this.selectionLayer.CS, TGIS_ShapeType.Polygon, null);
                this.previewLayer.IgnoreShapeParams = true;
                // The Type field tags each preview polygon: 1 for the part inside the clip
                // polygon, 2 for the part outside it. The style sections query this field.
                this.previewLayer.AddField("Type", TGIS_FieldType.Number, (short)5, (short)0);
                this.RefreshPreview();
            }
            // Styles are reset on every call, so switching modes never leaves an earlier section
            // behind.
            this.previewLayer.ParamsList.ClearAndSetDefaults();
            if (this.cmbKeep.SelectedIndex() == 0)
                this.previewLayer.Params.Area.Color = ConversionExtensions.ToTatukColor(this.formMain.okColor);
            else if (this.cmbKeep.SelectedIndex() == 2)
                this.AddPreviewSections();
            else if (this.cmbKeep.SelectedIndex() == 1)
                this.AddPreviewSections();
            this.formMain.RefreshViewer();
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
        }
    }

    /// <summary>
    /// Adds a second section, then binds section 0 to Type=1 and section 1 to Type=2. The okColor
    /// goes to the part the chosen mode keeps and errorColor to the part it removes.
    /// </summary>
    private void AddPreviewSections()
    {
        this.previewLayer.ParamsList.Add();
        TGIS_ParamsSectionVector typeOneSection = (TGIS_ParamsSectionVector)this.previewLayer.ParamsList[0];
        TGIS_ParamsSectionVector typeTwoSection = (TGIS_ParamsSectionVector)this.previewLayer.ParamsList[1];
        typeOneSection.Query = string.Format("{0}={1}", (object)"Type", (object)1);
        typeTwoSection.Query = string.Format("{0}={1}", (object)"Type", (object)2);
        if (this.cmbKeep.SelectedIndex() == 1)
        {
            typeOneSection.Area.Color = ConversionExtensions.ToTatukColor(this.formMain.okColor);
            typeTwoSection.Area.Color = ConversionExtensions.ToTatukColor(this.formMain.errorColor);
        }
        else
        {
            typeOneSection.Area.Color = ConversionExtensions.ToTatukColor(this.formMain.errorColor);
            typeTwoSection.Area.Color = ConversionExtensions.ToTatukColor(this.formMain.okColor);
        }
    }

    /// <summary>
    /// Unlike ClipShapes, the preview covers every shape of the target layer, including the
    /// selected shapes when they share that layer. Each early return still resets the cursor and
    /// restores the coordinate system in finally.
    /// </summary>
    private void RefreshPreview()
    {
        bool state = false;

        TGIS_CSCoordinateSystem cs = this.formMain.tgis_ViewerWnd_0.CS;

        TGIS_Extent visibleExtent = this.formMain.tgis_ViewerWnd_0.VisibleExtent;
        List<TGIS_Layer> checkedLayers = new List<TGIS_Layer>();
        checkedLayers.Add((TGIS_Layer)this.selectionLayer);

        try
        {
            AppHelpers.ShowWaitCursor();
            if (this.previewLayer == null)
                return;
            this.ClearPreview();
            TGIS_LayerVector ngisLayerVector = this.GetTargetLayer();

            if (ngisLayerVector == null)
                return;
            List<long> longList = AppHelpers.GetAllShapeIds(ngisLayerVector);
            if (longList.Count == 0)
                return;

            if (!this.formMain.CheckLayerCoordinateSystems(ngisLayerVector, checkedLayers, out state))
                return;

            ((TGIS_Layer)this.selectionLayer).Active = false;

            TGIS_Shape tgisShape = this.GetClipPolygon();
            TGIS_ShapePolygon tgisShapePolygon = tgisShape.AsPolygon();

            for (int index = 0; index < longList.Count; ++index)
            {
                tgisShape = ngisLayerVector.GetShape(longList[index]);
                tgisShape = tgisShape.MakeEditable();
                this.AddPreviewShape(tgisShapePolygon, tgisShape);
            }

            ((TGIS_Layer)this.previewLayer).RecalcExtent();
        }
        finally
        {
            if (state)
            {
                this.formMain.SetCoordinateSystem(cs);
                this.formMain.tgis_ViewerWnd_0.VisibleExtent = visibleExtent;
            }
            
            AppHelpers.ResetCursor();
        }
    }

    /// <summary>
    /// A shape with no overlap is copied whole as Type 2. An overlapping shape adds its
    /// intersection as Type 1 and, if anything remains, its difference as Type 2.
    /// </summary>
    private void AddPreviewShape(TGIS_ShapePolygon clipPolygon, TGIS_Shape shape)
    {
        if (shape == null)
            return;
        TGIS_Shape intersection = this.topology.Combine((TGIS_Shape)clipPolygon, shape, TGIS_TopologyCombineType.Intersection);
        if (intersection == null)
        {
            this.previewLayer.AddShape(shape).SetField("Type", (object)2);
        }
        else
        {
            this.previewLayer.AddShape(intersection).SetField("Type", (object)1);
            TGIS_Shape tgisShape = this.topology.Combine(shape, (TGIS_Shape)clipPolygon, TGIS_TopologyCombineType.Difference);
            if (tgisShape == null)
                return;
            this.previewLayer.AddShape(tgisShape).SetField("Type", (object)2);
        }
    }

    /// <summary>
    /// Does nothing if the preview was never created, so the selection layer's visibility is left
    /// untouched in that case.
    /// </summary>
    private void RemovePreview()
    {
        if (this.previewLayer == null)
            return;
        this.selectionLayer.Active = true;
        this.formMain.DeleteLayerByName(this.previewLayer.Name);
        this.formMain.RefreshViewer();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && this.components != null)
            this.components.Dispose();
        base.Dispose(disposing);
    }

    /// <summary>
    /// The title and label texts set here are replaced by ApplyLocalization when the form is
    /// constructed.
    /// </summary>
    private void InitializeComponent()
    {
        this.cmbKeep = new ItemGridControl();
        this.lblKeep = new Label();
        this.cmbClipLyr = new ComboBoxWithDefaultText();
        this.lblTitle = new Label();
        this.lblNotes = new Label();
        this.lblClipLyr = new Label();
        this.btnClip = new NButton();
        this.btnCancel = new NButton();
        this.SuspendLayout();
        this.cmbKeep.IsHighlighted(false);
        this.cmbKeep.HighlightColor(Color.White);
        this.cmbKeep.Caption(null);
        this.cmbKeep.PopupWidth(224);
        this.cmbKeep.IsActive(true);
        this.cmbKeep.Location = new Point(168, 111);
        this.cmbKeep.Name = nameof(cmbKeep);
        this.cmbKeep.Size = new Size(224, 21);
        this.cmbKeep.TabIndex = 2;
        this.lblKeep.AutoSize = true;
        this.lblKeep.Location = new Point(63, 114);
        this.lblKeep.Name = nameof(lblKeep);
        this.lblKeep.Size = new Size(81, 13);
        this.lblKeep.TabIndex = 50;
        this.lblKeep.Text = "Buffer distance:";
        this.cmbClipLyr.DefaultText = (string)null;
        this.cmbClipLyr.Location = new Point(168, 79);
        this.cmbClipLyr.Name = nameof(cmbClipLyr);
        this.cmbClipLyr.Size = new Size(224, 21);
        this.cmbClipLyr.TabIndex = 1;
        this.lblTitle.AutoSize = true;
        this.lblTitle.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, (byte)0);
        this.lblTitle.Location = new Point(25, 19);
        this.lblTitle.Name = nameof(lblTitle);
        this.lblTitle.Size = new Size(41, 13);
        this.lblTitle.TabIndex = 49;
        this.lblTitle.Text = "Buffer";
        this.lblNotes.AutoSize = true;
        this.lblNotes.Location = new Point(25, 40);
        this.lblNotes.Name = nameof(lblNotes);
        this.lblNotes.Size = new Size(0, 13);
        this.lblNotes.TabIndex = 48;
        this.lblClipLyr.AutoSize = true;
        this.lblClipLyr.Location = new Point(63, 82);
        this.lblClipLyr.Name = nameof(lblClipLyr);
        this.lblClipLyr.Size = new Size(56, 13);
        this.lblClipLyr.TabIndex = 47;
        this.lblClipLyr.Text = "DEM layer";
        this.btnClip.Location = new Point(404, 152);
        this.btnClip.Name = nameof(btnClip);
        this.btnClip.Size = new Size(75, 23);
        this.btnClip.TabIndex = 8;
        this.btnClip.Text = "Analyze...";
        this.btnCancel.DialogResult = DialogResult.Cancel;
        this.btnCancel.Location = new Point(485, 152);
        this.btnCancel.Name = nameof(btnCancel);
        this.btnCancel.Size = new Size(75, 23);
        this.btnCancel.TabIndex = 9;
        this.btnCancel.Text = "&Cancel";
        this.AutoScaleDimensions = new SizeF(6f, 13f);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.ClientSize = new Size(572, 187);
        this.Controls.Add((Control)this.cmbKeep);
        this.Controls.Add((Control)this.lblKeep);
        this.Controls.Add((Control)this.cmbClipLyr);
        this.Controls.Add((Control)this.lblTitle);
        this.Controls.Add((Control)this.lblNotes);
        this.Controls.Add((Control)this.lblClipLyr);
        this.Controls.Add((Control)this.btnClip);
        this.Controls.Add((Control)this.btnCancel);
        this.Name = nameof(FormClipPolygon);
        this.Text = "FormClip";
        this.ResumeLayout(false);
        this.PerformLayout();
    }

    /// <summary>
    /// Holds the button-theme delegate on first use so later dialogs reuse it.
    /// </summary>
    private static class DelegateCache
    {
        public static Action<Form> Handler;
    }
}

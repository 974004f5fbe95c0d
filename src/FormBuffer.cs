/*
 * Dialog that buffers the selected shapes of the current vector layer by a typed distance and
 * writes the results into a chosen polygon layer. CreateDialog builds the form and runs
 * Initialize, which captures the selection and fills a temporary preview layer with one polygon
 * per selected shape; each entry records its preview shape's uid alongside the source parts. Each
 * edit of the distance reruns UpdatePreview, which regenerates the buffers from those parts and
 * overwrites the matching preview shapes. The Buffer button buffers the original source shapes
 * again, adds them to the target layer, and applies naming, outlet and rain gage assignment when
 * the target needs it. Closing stores the chosen layer and distance in static fields and deletes
 * the preview layer.
 */
using Nevron.UI.WinForm.Controls;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using PCSWMM.Properties;
using TatukGIS.NDK;

public class FormBuffer: HelpAwareForm
{
        /// <summary>
        /// Main window, assigned in ApplyLocalizedText during construction; Initialize, Load and
        /// every handler depend on it being set.
        /// </summary>
        private FormMain formMain;

        /// <summary>
        /// Layer whose selected shapes are buffered; set by Initialize from the main form's current
        /// vector layer.
        /// </summary>
        private TGIS_LayerVector sourceLayer;

        /// <summary>
        /// Static, so the last chosen target layer and distance survive between dialog instances
        /// for the life of the process; written in FormClosing even when the dialog is cancelled.
        /// </summary>
        private static string lastPolygonLayer = null;

        /// <summary>
        /// Starts as 5 and is copied into the distance box on Load.
        /// </summary>
        private static string lastDistance = "5";

        /// <summary>
        /// Selection IDs captured once in Initialize; the Buffer click re-reads each source shape
        /// by these IDs, so later selection changes in the viewer are not picked up.
        /// </summary>
        private List<long> selectedShapeIds;

        /// <summary>
        /// Temporary polygon layer drawn in the viewer for the live preview; deleted by
        /// RemovePreviewLayer.
        /// </summary>
        private TGIS_LayerVector previewLayer;

        /// <summary>
        /// One entry per selected ID, in the same order, each holding the source parts and the uid
        /// of its preview shape.
        /// </summary>
        private BufferSourceEntry[] bufferEntries;

        /// <summary>
        /// Shared buffering engine used both for the preview and for the final shapes.
        /// </summary>
        private TGIS_Topology topology;

        private System.ComponentModel.IContainer components;

        private Nevron.UI.WinForm.Controls.NTextBox txtDistance;

        private Label lblDistance;

        private StyledToolbar barPolygon;

        private NCommand optionsPopupCommand;

        private ComboBoxWithDefaultText cmbPolygon;

        private Label lblTitle;

        private Label lblNotes;

        private Label lblPolygon;

        private NButton btnBuffer;

        private NButton btnCancel;

        private Label lblUnits;

        public FormBuffer()
        {
            this.HelpTopic = 58;
            this.InitializeComponent();
            LayoutHelpers.AlignRightOf(this.barPolygon, this.cmbPolygon);
            AppHelpers.ConfigureDialog(this, this.btnBuffer, this.btnCancel, delegate(Form form)
            {
                FormMain.ApplyButtonTheme(form);
            });
            this.ApplyLocalizedText();
            // Aligns both labels to the smaller of the two left positions that would leave a
            // 6-pixel gap before each input; e.g. with inputs at x 195 and label widths 56 and 81,
            // the candidates are 133 and 108, and 108 is used.
            int num = this.cmbPolygon.Location.X - 6 - this.lblPolygon.Width;
            int num2 = this.txtDistance.Location.X - 6 - this.lblDistance.Width;
            if (num > num2)
            {
                num = num2;
            }
            AppHelpers.AlignControlsLeft(new Control[]
            {
                this.lblPolygon,
                this.lblDistance
            }, num, false);
            this.btnBuffer.Click += new EventHandler(this.btnBuffer_Click);
            this.Load += new EventHandler(this.FormBuffer_Load);
            this.FormClosing += new FormClosingEventHandler(this.FormBuffer_FormClosing);
            // Keystrokes in the distance box go through the shared numeric filter.
            this.txtDistance.KeyPress += delegate(object sender, KeyPressEventArgs e)
            {
                AppHelpers.HandleNumericKeyPress(sender, e);
            };
            this.optionsPopupCommand.Click += new CommandEventHandler(this.optionsPopupCommand_Click);
            this.txtDistance.TextChanged += new EventHandler(this.txtDistance_TextChanged);
        }

        private void ApplyLocalizedText()
        {
            // Sets formMain as well as the owner; this must run before anything else touches
            // formMain.
            this.Owner = this.formMain = AppContext.MainForm;
            this.Text = (this.lblTitle.Text = Localizer2.GetLocalizedString("9118"));
            this.lblNotes.Text = Localizer2.GetLocalizedString("9119");
            this.lblPolygon.Text = Localizer2.GetLocalizedString("9120") + AppConstants.ColonSeparator();
            this.lblDistance.Text = Localizer2.GetLocalizedString("9121") + AppConstants.ColonSeparator();
            this.lblUnits.Text = string.Empty;
            this.btnBuffer.Text = this.lblTitle.Text;
            this.btnCancel.Text = Localizer2.GetLocalizedString("3");
            // Replaces the designer's icon with the new-project image and sets the command's text
            // and tooltip.
            this.optionsPopupCommand.Properties.ImageInfo.Image = Resources._16_newProject;
            this.optionsPopupCommand.Properties.Text = Localizer2.GetLocalizedString("220");
            this.optionsPopupCommand.Properties.TooltipText = Localizer2.GetLocalizedString("9122");
            if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
            {
                this.lblTitle.Font = new Font(this.Font.Name, this.Font.Size, FontStyle.Bold);
            }
        }

        private void FormBuffer_Load(object sender, EventArgs e)
        {
            Nevron.UI.WinForm.Controls.NUIManager.ApplyPalette(this);
            this.BackColor = Nevron.UI.WinForm.Controls.NUIManager.Palette.Control;
            // Only vector layers with a non-empty path and a Polygon default shape type are
            // offered as targets.
            for (int i = 0; i < this.formMain.tgis_ViewerWnd_0.Items.Count; i++)
            {
                TGIS_Layer layer = (TGIS_Layer)this.formMain.tgis_ViewerWnd_0.Items[i];
                if (layer is TGIS_LayerVector && !string.IsNullOrEmpty(layer.Path))
                {
                    TGIS_LayerVector vectorLayer = (TGIS_LayerVector)layer;
                    if (vectorLayer.DefaultShapeType == TGIS_ShapeType.Polygon)
                    {
                        this.cmbPolygon.AddVectorLayer(vectorLayer);
                    }
                }
            }
            // Restores the previous session's choices; assigning the distance text raises
            // TextChanged, which draws the first preview.
            this.cmbPolygon.SelectMatchingItem(FormBuffer.lastPolygonLayer);
            this.txtDistance.Text = FormBuffer.lastDistance;
        }

        private void FormBuffer_FormClosing(object sender, FormClosingEventArgs e)
        {
            FormBuffer.lastPolygonLayer = this.cmbPolygon.Text;
            FormBuffer.lastDistance = this.txtDistance.Text;
            // Runs on every close, including after a successful buffer, so the preview layer is
            // removed however the dialog closes.
            this.RemovePreviewLayer();
        }

        private void optionsPopupCommand_Click(object sender, CommandEventArgs e)
        {
            // Creates a new layer named after the source layer, adds it to the list and selects
            // it, then copies the source layer's field structure into it so attributes can be
            // copied onto the buffers later.
            string text = string.Format("{0} buffer ", this.sourceLayer.Name);
            string layerName = this.formMain.AddNewPatchLayer(text);
            if (!string.IsNullOrEmpty(layerName))
            {
                this.cmbPolygon.Items.Add(layerName);
                this.cmbPolygon.SelectedIndex = this.cmbPolygon.Items.Count - 1;
                TGIS_LayerVector layer = (TGIS_LayerVector)this.formMain.tgis_ViewerWnd_0.Get(layerName);
                if (layer != null)
                {
                    layer.ImportStructure(this.sourceLayer);
                }
            }
        }

        /// <summary>
        /// Validates input, then buffers each captured source shape and adds the result to the
        /// target layer. flag2 marks a SWMM-engine target whose layer name index is 0 and flag3 a
        /// runoff subcatchment layer; either one triggers the naming, outlet and rain gage steps.
        /// </summary>
        private void btnBuffer_Click(object sender, EventArgs e)
        {
            if (!this.ValidateInput())
            {
                return;
            }
            string text = null;
            string text2;
            bool flag = false;
            TGIS_LayerVector layer = (TGIS_LayerVector)this.formMain.tgis_ViewerWnd_0.Get(this.cmbPolygon.Text);
            double distance = AppHelpers.ParseDoubleOrZero(this.txtDistance.Text);
            bool flag2 = this.formMain.IsSwmmEngine() && this.formMain.GetLayerNameIndex(layer.Name) == 0;
            LayerFieldConfig fieldConfig = VectorLayerExtensions.GetOrCreateLayerWrapper(layer);
            List<PCSWMM.LyrProp.TField> fields = LayerFieldConfig.GetCachedFields(layer);
            bool flag3 = this.formMain.GetRunoffSettings().IsSubcatchmentLayer(layer);
            List<PCSWMM.LyrProp.TField> rainGageFields = null;
            if (flag2 || flag3)
            {
                bool flag4;
                // Both special targets go through ConfirmLayerUpdate and have their rain gage
                // fields collected before any shape is added.
                this.formMain.ConfirmLayerUpdate(layer, false, out flag4);
                rainGageFields = LayerFieldConfig.GetFieldsByAttribute(layer, "RainGage");
            }
            // The viewer's coordinate system and extent are saved so finally can restore them if
            // the coordinate system check reports a change through flag.
            TGIS_CSCoordinateSystem cS = this.formMain.tgis_ViewerWnd_0.CS;
            TGIS_Extent visibleExtent = this.formMain.tgis_ViewerWnd_0.VisibleExtent;
            List<TGIS_Layer> layersToCheck = new List<TGIS_Layer>();
            layersToCheck.Add(this.sourceLayer);
            try
            {
                // Returning here still runs finally, which re-enables the form and unlocks the
                // viewer if it is locked.
                if (!this.formMain.CheckLayerCoordinateSystems(layer, layersToCheck, out flag))
                {
                    return;
                }
                this.Enabled = false;
                this.formMain.tgis_ViewerWnd_0.Lock();
                // Clearing both selections first leaves only the newly added buffers selected
                // afterwards.
                this.sourceLayer.DeselectAll();
                layer.DeselectAll();
                for (int i = 0; i < this.selectedShapeIds.Count; i++)
                {
                    TGIS_Shape shape = this.sourceLayer.GetShape(this.selectedShapeIds[i]);
                    TGIS_Shape sourceShape = shape.MakeEditable();
                    // Buffers are built from the original source shapes, not from the preview
                    // geometry; a null buffer is skipped and no shape is added for it.
                    shape = this.topology.MakeBuffer(sourceShape, distance);
                    if (shape != null)
                    {
                        // The shape returned by AddShape, not the one passed in, is the one that
                        // receives fields, attributes and names below.
                        shape = layer.AddShape(shape);
                        ShapeExtensions.Select(shape);
                        fieldConfig.RefreshShape(shape, fields);
                        VectorLayerExtensions.CopyShapeAttributes(layer, sourceShape, shape);
                        if (flag2 | flag3)
                        {
                            if (i == 0)
                            {
                                // The rain gage name is looked up only at index 0 and reused for
                                // every later shape.
                                text = this.formMain.FindRainGageName(sourceShape);
                            }
                            if (flag2)
                            {
                                text2 = (shape != null) ? ShapeExtensions.GetName(shape) : null;
                                // A copied name that is already a subcatchment ID in the project
                                // is cleared rather than duplicated.
                                if (!string.IsNullOrEmpty(text2) && this.formMain.GetProject().IsSubcatchIdUsed(text2))
                                {
                                    shape.SetField("Name", string.Empty);
                                }
                                this.formMain.gclass27_0.method_14(shape, true);
                            }
                            else if (flag3)
                            {
                                // Subcatchment-layer shapes get a freshly generated ID as their
                                // name before being registered with the runoff settings.
                                text2 = this.formMain.GetRunoffSettings().GenerateId();
                                shape.SetField("Name", (object)text2);
                                this.formMain.GetRunoffSettings().AddShape(shape, true, null);
                            }
                            this.formMain.AssignOutlet(shape, null);
                            this.formMain.AssignRainGage(shape, text, rainGageFields);
                        }
                    }
                }
                this.formMain.RefreshViewer();
                this.formMain.RefreshStatusSafe(flag2);
                this.formMain.RefreshStableView();
                this.formMain.layerCtrl.gclass283_0.RefreshLayerLabel(layer);
                // The form is re-enabled before closing; the target layer becomes current only
                // after Close.
                this.Enabled = true;
                this.Close();
                this.formMain.SetCurrentLayer(layer);
                this.formMain.RefreshAttributesAsync();
            }
            catch (Exception ex)
            {
                // A failure raised before Close is reported here and leaves the dialog open.
                AppHelpers.ShowErrorDialog(ex, null);
            }
            finally
            {
                if (flag)
                {
                    this.formMain.SetCoordinateSystem(cS);
                    this.formMain.tgis_ViewerWnd_0.VisibleExtent = visibleExtent;
                }
                this.Enabled = true;
                if (this.formMain.tgis_ViewerWnd_0.IsLocked)
                {
                    this.formMain.tgis_ViewerWnd_0.Unlock();
                }
            }
        }

        /// <summary>
        /// Returns false, after showing a message and focusing the offending control, when the
        /// target layer name does not resolve or the distance is zero or less for a non-polygon
        /// source; e.g. 0 on an Arc layer is rejected, while 0 or -2 on a Polygon layer passes.
        /// </summary>
        private bool ValidateInput()
        {
            if ((TGIS_LayerVector)this.formMain.tgis_ViewerWnd_0.Get(this.cmbPolygon.Text) == null)
            {
                FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("710"), MessageBoxIcon.Hand);
                this.cmbPolygon.Focus();
                return false;
            }
            if (AppHelpers.ParseDoubleOrZero(this.txtDistance.Text) <= 0.0 && this.sourceLayer.DefaultShapeType != TGIS_ShapeType.Polygon)
            {
                FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("1719"), AppHelpers.StripUnitSuffix(this.lblDistance.Text)), MessageBoxIcon.Hand);
                this.txtDistance.Focus();
                return false;
            }
            return true;
        }

        private void txtDistance_TextChanged(object sender, EventArgs e)
        {
            this.UpdatePreview();
        }

        /// <summary>
        /// Returns null after disposing the form when Initialize fails, so callers must check for
        /// null before showing it.
        /// </summary>
        internal static Form CreateDialog()
        {
            FormBuffer form = new FormBuffer();
            if (!form.Initialize())
            {
                form.Dispose();
                form = null;
            }
            return form;
        }

        /// <summary>
        /// Returns true only when a vector layer is available and at least one shape is selected;
        /// exceptions are swallowed and treated as failure.
        /// </summary>
        private bool Initialize()
        {
            try
            {
                if (this.formMain.TryGetVectorLayer(out this.sourceLayer))
                {
                    this.selectedShapeIds = AppHelpers.GetSelectedShapeIds(this.sourceLayer);
                    this.lblUnits.Text = this.formMain.GetUnitsForCs(this.sourceLayer.CS);
                    // The preview layer uses the source layer's coordinate system and the Polygon
                    // type regardless of the source's own shape type.
                    this.previewLayer = this.formMain.CreateVectorLayer(this.sourceLayer.CS, TGIS_ShapeType.Polygon, null);
                    this.StylePreviewLayer();
                    this.topology = new TGIS_Topology();
                    AppHelpers.ParseDoubleOrZero(FormBuffer.lastDistance);
                    if (this.selectedShapeIds.Count > 0)
                    {
                        this.bufferEntries = new BufferSourceEntry[this.selectedShapeIds.Count];
                        int num = 0;
                        while (num < this.selectedShapeIds.Count)
                        {
                            // Each selection is first copied into a polygon and added to the
                            // preview layer; the parts are then set again on the stored shape,
                            // whose uid links the entry to it.
                            TGIS_Shape shape = this.sourceLayer.GetShape(this.selectedShapeIds[num]);
                            shape = shape.MakeEditable();
                            List<TGIS_Point>[] array = AppHelpers.GetShapeParts(shape);
                            shape = this.CreatePolygon(array);
                            shape = this.previewLayer.AddShape(shape);
                            shape = shape.MakeEditable();
                            AppHelpers.SetShapeParts(shape, array);
                            this.bufferEntries[num] = new BufferSourceEntry(shape);
                            // The entry's parts are replaced with the array read from the source
                            // shape, which is what UpdatePreview rebuilds from.
                            this.bufferEntries[num].sourceParts = array;
                            num++;
                        }
                        return true;
                    }
                }
            }
            catch
            {
            }
            // The no-selection message appears only when no IDs were captured; other failures
            // return false silently.
            if (this.selectedShapeIds == null || this.selectedShapeIds.Count == 0)
            {
                FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("9123"), MessageBoxIcon.Hand);
            }
            this.RemovePreviewLayer();
            return false;
        }

        /// <summary>
        /// Draws preview buffers as dashed outlines with no fill, in the viewer's selection color.
        /// </summary>
        private void StylePreviewLayer()
        {
            if (this.previewLayer == null)
            {
                return;
            }
            this.previewLayer.Params.Area.Pattern = TGIS_BrushStyle.Clear;
            this.previewLayer.Params.Area.OutlineStyle = TGIS_PenStyle.Dash;
            this.previewLayer.Params.Area.OutlineColor = ConversionExtensions.ToTatukColor(this.formMain.tgis_ViewerWnd_0.SelectionColor);
            this.previewLayer.Params.Area.OutlineWidth = 30;
        }

        private TGIS_Shape CreatePolygon(List<TGIS_Point>[] parts)
        {
            TGIS_ShapePolygon polygon = new TGIS_ShapePolygon();
            AppHelpers.SetShapeParts(polygon, parts);
            return polygon;
        }

        /// <summary>
        /// For each entry, rebuilds a shape of the source layer's default type from the stored
        /// parts, buffers it by the current distance, and writes the result's parts onto the
        /// preview shape found by uid; a null buffer writes null parts. The extent is recalculated
        /// before the viewer refresh.
        /// </summary>
        private void UpdatePreview()
        {
            if (this.previewLayer == null)
            {
                return;
            }
            try
            {
                AppHelpers.ShowWaitCursor();
                double distance = AppHelpers.ParseDoubleOrZero(this.txtDistance.Text);
                for (int i = 0; i < this.bufferEntries.Length; i++)
                {
                    TGIS_Shape sourceShape = this.bufferEntries[i].BuildShape(this.sourceLayer.DefaultShapeType);
                    if (sourceShape != null)
                    {
                        // The projection lock is held only around the buffer call and released
                        // right after it.
                        sourceShape.Lock(TGIS_Lock.Projection);
                        TGIS_Shape shape = this.topology.MakeBuffer(sourceShape, distance);
                        sourceShape.Unlock();
                        List<TGIS_Point>[] array;
                        if (shape != null)
                        {
                            array = AppHelpers.GetShapeParts(shape);
                        }
                        else
                        {
                            array = null;
                        }
                        sourceShape = this.previewLayer.GetShape(this.bufferEntries[i].sourceShapeUid);
                        AppHelpers.SetShapeParts(sourceShape, array);
                    }
                }
                this.previewLayer.RecalcExtent();
                this.formMain.RefreshViewer();
            }
            catch (Exception ex)
            {
                AppHelpers.ShowErrorDialog(ex, null);
            }
            finally
            {
                AppHelpers.ResetCursor();
            }
        }

        /// <summary>
        /// Deletes the preview layer by name from the main window; called on close and when
        /// Initialize fails.
        /// </summary>
        private void RemovePreviewLayer()
        {
            if (this.previewLayer != null)
            {
                this.formMain.DeleteLayerByName(this.previewLayer.Name);
                this.formMain.RefreshViewer();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout; most texts set here are replaced by ApplyLocalizedText during
        /// construction.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblDistance = new System.Windows.Forms.Label();
            this.barPolygon = new StyledToolbar();
            this.optionsPopupCommand = new Nevron.UI.WinForm.Controls.NCommand();
            this.lblTitle = new System.Windows.Forms.Label();
            this.lblNotes = new System.Windows.Forms.Label();
            this.lblPolygon = new System.Windows.Forms.Label();
            this.btnBuffer = new Nevron.UI.WinForm.Controls.NButton();
            this.btnCancel = new Nevron.UI.WinForm.Controls.NButton();
            this.lblUnits = new System.Windows.Forms.Label();
            this.txtDistance = new Nevron.UI.WinForm.Controls.NTextBox();
            this.cmbPolygon = new ComboBoxWithDefaultText();
            this.SuspendLayout();
            // 
            // lblDistance
            // 
            this.lblDistance.AutoSize = true;
            this.lblDistance.Location = new System.Drawing.Point(63, 113);
            this.lblDistance.Name = "lblDistance";
            this.lblDistance.Size = new System.Drawing.Size(81, 13);
            this.lblDistance.TabIndex = 39;
            this.lblDistance.Text = "Buffer distance:";
            // 
            // barPolygon
            // 
            this.barPolygon.Commands.AddRange(new Nevron.UI.WinForm.Controls.NCommand[] {
            this.optionsPopupCommand});
            this.barPolygon.HasGripper = false;
            this.barPolygon.Location = new System.Drawing.Point(382, 78);
            this.barPolygon.Name = "barPolygon";
            this.barPolygon.Size = new System.Drawing.Size(26, 26);
            this.barPolygon.Tag = "";
            // 
            // optionsPopupCommand
            // 
            this.optionsPopupCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources._16_openProject;
            // 
            // lblTitle
            // 
            this.lblTitle.AutoSize = true;
            this.lblTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTitle.Location = new System.Drawing.Point(25, 19);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new System.Drawing.Size(41, 13);
            this.lblTitle.TabIndex = 38;
            this.lblTitle.Text = "Buffer";
            // 
            // lblNotes
            // 
            this.lblNotes.AutoSize = true;
            this.lblNotes.Location = new System.Drawing.Point(25, 40);
            this.lblNotes.Name = "lblNotes";
            this.lblNotes.Size = new System.Drawing.Size(0, 13);
            this.lblNotes.TabIndex = 37;
            // 
            // lblPolygon
            // 
            this.lblPolygon.AutoSize = true;
            this.lblPolygon.Location = new System.Drawing.Point(63, 80);
            this.lblPolygon.Name = "lblPolygon";
            this.lblPolygon.Size = new System.Drawing.Size(56, 13);
            this.lblPolygon.TabIndex = 34;
            this.lblPolygon.Text = "DEM layer";
            // 
            // btnBuffer
            // 
            this.btnBuffer.Location = new System.Drawing.Point(309, 159);
            this.btnBuffer.Name = "btnBuffer";
            this.btnBuffer.Size = new System.Drawing.Size(75, 23);
            this.btnBuffer.TabIndex = 8;
            this.btnBuffer.Text = "Analyze...";
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(390, 159);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 9;
            this.btnCancel.Text = "&Cancel";
            // 
            // lblUnits
            // 
            this.lblUnits.AutoSize = true;
            this.lblUnits.Location = new System.Drawing.Point(311, 113);
            this.lblUnits.Name = "lblUnits";
            this.lblUnits.Size = new System.Drawing.Size(75, 13);
            this.lblUnits.TabIndex = 41;
            this.lblUnits.Text = "Slope attribute";
            // 
            // txtDistance
            // 
            this.txtDistance.Location = new System.Drawing.Point(195, 111);
            this.txtDistance.Name = "txtDistance";
            this.txtDistance.Size = new System.Drawing.Size(110, 18);
            this.txtDistance.TabIndex = 3;
            // 
            // cmbPolygon
            // 
            this.cmbPolygon.DefaultText = null;
            this.cmbPolygon.Location = new System.Drawing.Point(195, 79);
            this.cmbPolygon.Name = "cmbPolygon";
            this.cmbPolygon.Size = new System.Drawing.Size(181, 21);
            this.cmbPolygon.TabIndex = 1;
            // 
            // FormBuffer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(477, 194);
            this.Controls.Add(this.lblUnits);
            this.Controls.Add(this.txtDistance);
            this.Controls.Add(this.lblDistance);
            this.Controls.Add(this.barPolygon);
            this.Controls.Add(this.cmbPolygon);
            this.Controls.Add(this.lblTitle);
            this.Controls.Add(this.lblNotes);
            this.Controls.Add(this.lblPolygon);
            this.Controls.Add(this.btnBuffer);
            this.Controls.Add(this.btnCancel);
            this.Name = "FormBuffer";
            this.Text = "FormBuffer";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
}

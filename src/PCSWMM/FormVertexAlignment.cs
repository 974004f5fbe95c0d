/*
 * Snaps vertices of shapes in a chosen target layer onto lines, taken either from the measurement
 * layer or from a chosen line layer. For each line, AlignVertices builds a buffer polygon of the
 * tolerance width, adds it to a temporary overlay layer, finds the target shapes related to that
 * buffer and hands each one to AlignShapeVertices. AlignShapeVertices moves each vertex inside the
 * buffer to a point on the line. A preview run records the moved vertex pairs in two index-matched
 * lists that BufferLayer_PaintLayer draws, and leaves the shapes as they are; Apply takes the same
 * path and rewrites the shapes. Option values are kept in static fields between openings, and the
 * overlay layer is deleted when the form closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using TatukGIS.NDK;
using Nevron.UI.WinForm.Controls;

namespace PCSWMM
{
    public class FormVertexAlignment : HelpAwareForm
    {
        /// <summary>
        /// Main form whose viewer, layers and project this dialog reads and edits.
        /// </summary>
        private FormMain formMain;
        /// <summary>
        /// Scratch polygon layer that shows the buffers of the last run. It is created in the
        /// constructor, emptied at the start of each run and when preview is turned off, and
        /// deleted by name in FormClosing.
        /// </summary>
        private TGIS_LayerVector bufferLayer;
        /// <summary>
        /// Static, so the options chosen in one opening are restored by FormVertexAlignment_Load
        /// the next time the dialog is created; these fields are written only in FormClosing.
        /// </summary>
        private static bool savedUseMeasureLine;
        private static string savedLineLayerName;
        private static bool savedSelectedOnly;
        /// <summary>
        /// Zero until first use; Load replaces any value of zero or less with
        /// GetDefaultTolerance().
        /// </summary>
        private static int savedTolerance;
        private static bool savedPreview;
        /// <summary>
        /// Vertex positions before alignment. Entry i pairs with entry i of alignedPoints because
        /// AlignShapeVertices adds to both lists together, and BufferLayer_PaintLayer relies on
        /// that pairing.
        /// </summary>
        private List<TGIS_Point> originalPoints;
        private List<TGIS_Point> alignedPoints;
        /// <summary>
        /// Index of the target layer's name from GetLayerNameIndex, cached per run so
        /// AlignShapeVertices can choose which follow-on update to make.
        /// </summary>
        private int layerIndex;
        /// <summary>
        /// Active project captured at the start of each run and used to find the nodes tied to
        /// moved shapes.
        /// </summary>
        private TBaseProject project;

        private IContainer components;
        private Label lblTitle;
        private Label lblNote;
        private Label lblOption;
        private Label lblUnit;
        private SkinnedUpDown numTolerance;
        private ItemGridControl cmbLineLayer;
        private StyledToolbar barLayer;
        private NCommand optionsPopupCommand;
        private NButton btnClose;
        private NCheckBox chkSelectedOnly;
        private NButton btnApply;
        private NRadioButton optMeasureLine;
        private NRadioButton optLayer;
        private Label label1;
        private NCheckBox chkPreview;
        private NCommand pageCommandOne;
        private Label label2;
        private LayerGalleryPanel2 cmbDstLayer;

        public FormVertexAlignment(FormMain mainForm)
        {
            formMain = mainForm;

            HelpTopic = 53;

            this.InitializeComponent();

            // Language strings
            lblOption.Text = Localizer2.GetLocalizedString("7220");
            btnClose.Text = Localizer2.GetLocalizedString("168");
            chkSelectedOnly.Text = Localizer2.GetLocalizedString("7221");  // "Selected lines only"
            btnApply.Text = Localizer2.GetLocalizedString("31");
            optMeasureLine.Text = Localizer2.GetLocalizedString("7222");  // "measure line"
            optLayer.Text = Localizer2.GetLocalizedString("7223");  // "line layer"
            label1.Text = Localizer2.GetLocalizedString("7171") + AppConstants.ColonSeparator();
            chkPreview.Text = Localizer2.GetLocalizedString("7224");
            label2.Text = Localizer2.GetLocalizedString("4653") + AppConstants.ColonSeparator();

            // Create buffer layer
            CreateBufferLayer();

            // Created here so the paint and preview handlers never see null lists, even before the
            // first run.
            originalPoints = new List<TGIS_Point>();
            alignedPoints = new List<TGIS_Point>();

            // The owner for this form is the top-level form of the map viewer.
            if (formMain.tgis_ViewerWnd_0.TopLevelControl is Form)
            {
                this.Owner = (Form)formMain.tgis_ViewerWnd_0.TopLevelControl;
            }
            else
            {
                this.Owner = (Form)formMain;
            }

            AppHelpers.ConfigureDialog(this, btnApply, btnClose, new Action<System.Windows.Forms.Form>(FormMain.ApplyButtonTheme));

            if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
            {
                // Language-specific font.
                lblTitle.Font = new Font(this.Font.Name, this.Font.Size, FontStyle.Bold);
            }

            // Language-specific text.
            this.Text = Localizer2.GetLocalizedString("818");
            lblTitle.Text = this.Text;
            lblNote.Text = Localizer2.GetLocalizedString("7225");
            optionsPopupCommand.Properties.TooltipText = Localizer2.GetLocalizedString("7226");
            pageCommandOne.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_newProject;
            pageCommandOne.Properties.TooltipText = Localizer2.GetLocalizedString("7227");

            // Add event handler
            this.Load += new EventHandler(FormVertexAlignment_Load);
            this.FormClosing += new FormClosingEventHandler(FormVertexAlignment_FormClosing);
            optLayer.CheckedChanged += new EventHandler(this.optLayer_CheckedChanged);
            this.btnClose.Click += new EventHandler(btnClose_Click);
            this.btnApply.Click += new EventHandler(btnApply_Click);
            this.chkPreview.CheckedChanged += new EventHandler(chkPreview_CheckedChanged);
            this.optionsPopupCommand.Click += new CommandEventHandler(optionsPopupCommand_Click);
            this.pageCommandOne.Click += new CommandEventHandler(pageCommandOne_Click);

            // The range is set before Load assigns the saved value, and GetDefaultTolerance clamps
            // to this Maximum, so a default can never exceed 1000.
            numTolerance.Minimum = 1;
            numTolerance.Maximum = 1000;
            numTolerance.ValueChanged += new EventHandler(numTolerance_ValueChanged);
            // Subscribed after CreateBufferLayer, which must run first so that bufferLayer is not
            // null here; the handler paints the overlay whenever that layer is drawn.
            this.bufferLayer.PaintLayerEvent += new TGIS_LayerEvent(this.BufferLayer_PaintLayer);
            chkSelectedOnly.CheckedChanged += new EventHandler(this.chkSelectedOnly_CheckedChanged);
            cmbLineLayer.SelectedIndexChanged(new EventHandler(cmbLineLayer_SelectedIndexChanged));
            cmbDstLayer.SelectedIndexChanged(new EventHandler(cmbDstLayer_SelectedIndexChanged));

            int position;
            // With the designer layout, label2 ends at 25 + 48 = 73, so the position is 79, which
            // equals cmbDstLayer's X and leaves it in place. A longer localized label moves the
            // combo right and shrinks it so its right edge still lines up with cmbLineLayer's (111
            // + 219 = 330).
            position = label2.Bounds.Right + 6;
            if (position > cmbDstLayer.Location.X)
            {
                cmbDstLayer.Location = new Point(position, cmbDstLayer.Location.Y);
                cmbDstLayer.Width = cmbLineLayer.Bounds.Right - position;
            }

            // Adjust width of form to contain Note
            position = lblNote.Bounds.Right + 12;
            // Example: if the note ends at 500, the position is 512, so the client width grows
            // from 421 to 512. Close is then moved to 512 - 12 - 75 = 425 and Apply to 425 - 6 -
            // 75 = 344.
            if (position > this.ClientSize.Width)
            {
                this.ClientSize = new Size(position, this.ClientSize.Height);
                position = position - 12 - btnClose.Width;
                btnClose.Location = new Point(position, btnClose.Location.Y);
                position = position - 6 - btnApply.Width;
                btnApply.Location = new Point(position, btnApply.Location.Y);
            }

            LayoutHelpers.AlignRightOf(barLayer, cmbLineLayer);
        }

        private void CreateBufferLayer()
        {
            string text;

            text = "_buffer_";
            // Partly transparent, blue hatched polygons keep the target shapes underneath visible.
            this.bufferLayer = new TGIS_LayerVector() { Name = text, TagInternal = 1, Transparency = 60 };
            this.bufferLayer.Params.Area.Color = TGIS_Color.Blue;
            this.bufferLayer.Params.Area.Pattern = TGIS_BrushStyle.FDiagonal;
            this.bufferLayer.Params.Area.OutlineColor = ConversionExtensions.ToTatukColor(NUIManager.Palette.Border);
            this.bufferLayer.Params.Area.OutlineStyle = TGIS_PenStyle.Solid;

            formMain.AddLayerWithRefresh(this.bufferLayer, false);
            this.bufferLayer.DefaultShapeType = TGIS_ShapeType.Polygon;
        }

        /// <summary>
        /// Saves the options to the static fields, then removes the overlay layer and repaints the
        /// map so that no buffers or preview marks remain after the dialog is gone.
        /// </summary>
        private void FormVertexAlignment_FormClosing(System.Object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            // Save settings for next time
            savedUseMeasureLine = optMeasureLine.Checked;
            savedLineLayerName = cmbLineLayer.Text;
            savedSelectedOnly = chkSelectedOnly.Checked;
            savedTolerance = (int)numTolerance.Value;
            savedPreview = chkPreview.Checked;

            Owner = null;
            formMain.DeleteLayerByName(this.bufferLayer.Name);
            ViewerExtensions.InvalidateMapSafe(formMain.tgis_ViewerWnd_0);
        }

        /// <summary>
        /// Restores the saved options and fills both layer lists. Only vector layers whose default
        /// shape type is Arc are offered as line layers. If preview was left on, a preview run is
        /// made at once.
        /// </summary>
        private void FormVertexAlignment_Load(System.Object sender, System.EventArgs e)
        {
            NUIManager.ApplyPalette(this);
            BackColor = NUIManager.Palette.Control;
            AppHelpers.ResizeCheckAndRadioButtons(this);

            if (savedTolerance <= 0)
            {
                // Use a pixel distance of 10 pixels for the default tolerance.
                savedTolerance = GetDefaultTolerance();
            }

            this.lblUnit.Text = formMain.GetUnitsText();

            // When ncommand_21 on the map panel is checked, measure-line mode is chosen regardless
            // of the saved option.
            if (formMain.MapPanel.ncommand_21.Checked)
            {
                savedUseMeasureLine = true;  // Use line mode.
            }

            optMeasureLine.Checked = FormVertexAlignment.savedUseMeasureLine;
            optLayer.Checked = !FormVertexAlignment.savedUseMeasureLine;
            chkSelectedOnly.Checked = savedSelectedOnly;
            numTolerance.Value = savedTolerance;
            chkPreview.Checked = savedPreview;

            // Called directly so the enabled state of the controls matches the restored mode, even
            // if setting Checked raised no change event.
            optLayer_CheckedChanged(null, null);

            int i;
            for (i = 0; i < formMain.tgis_ViewerWnd_0.Items.Count; i++)
            {
                TGIS_LayerVector layer;
                layer = formMain.tgis_ViewerWnd_0.Items[i] as TGIS_LayerVector;
                if (layer != null)
                {
                    if (layer.DefaultShapeType == TGIS_ShapeType.Arc)
                    {
                        cmbLineLayer.LoadLayer(layer);
                    }
                }
            }

            cmbLineLayer.DisplayText(savedLineLayerName);  // Must call after loading the items

            FormSelect.PopulateLayerList(cmbDstLayer, false);

            if (chkPreview.Checked)
            {
                AlignVertices(true);
            }
        }

        /// <summary>
        /// Lets other code switch the dialog to measure-line mode.
        /// </summary>
        internal void SelectMeasureLine()
        {
            optMeasureLine.Checked = true;
        }

        /// <summary>
        /// Converts a 10-pixel horizontal screen span into whole map units. Example: if screen X 10
        /// and 20 map to 500.0 and 537.8, the result is 37. A span of 0.4 becomes 1, and a span of
        /// 2500 is cut to 1000.
        /// </summary>
        private int GetDefaultTolerance()
        {
            Point screenPoint;
            TGIS_Point mapPoint;
            int distance;

            screenPoint = new Point(10, 10);
            mapPoint = formMain.tgis_ViewerWnd_0.ScreenToMap(screenPoint);
            screenPoint = new Point(20, 10);
            // Truncation to int turns a span under one unit into 0, which the check below raises
            // to 1.
            distance = (int)(formMain.tgis_ViewerWnd_0.ScreenToMap(screenPoint).X - mapPoint.X);

            if (distance < 1)
            {
                distance = 1;
            }

            if ((decimal)distance > numTolerance.Maximum)
            {
                distance = (int)numTolerance.Maximum;
            }

            return distance;
        }

        /// <summary>
        /// Runs one alignment pass and returns true only when a line layer, a distinct target layer
        /// and at least one line were found and every line was processed. With previewOnly true,
        /// validation failures return false without a message and shapes are left unchanged, but
        /// buffers and moved-point pairs are still recorded for the overlay. Any exception is shown
        /// in an error dialog and yields false.
        /// </summary>
        private bool AlignVertices(bool previewOnly)
        {
            TGIS_LayerVector lineLayer;
            TGIS_LayerVector targetLayer;
            TGIS_Shape shape;
            TGIS_Shape line;
            TGIS_Shape buffer;
            TGIS_Topology topology;
            double distance;
            List<long> lineIds;
            List<long> shapeIds;
            int i;
            int j;
            string text;

            // Message for a missing or empty measurement line, used in two of the checks below.
            text = Localizer2.GetLocalizedString("7228");

            try
            {
                // The tolerance is in map units (the units shown in lblUnit) and is used as the
                // buffer distance.
                distance = (double)numTolerance.Value;

                lineLayer = null;

                if (optMeasureLine.Checked)
                {
                    lineLayer = formMain.GetOrCreateMeasureLayer(false);  // Get the measurement line layer
                }
                else
                {
                    // If nothing is selected, lineLayer stays null and is reported below as a
                    // missing layer.
                    if (cmbLineLayer.SelectedIndex() >= 0)
                    {
                        lineLayer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(cmbLineLayer.Text);
                    }
                }

                if (lineLayer == null)
                {
                    if (previewOnly == false)
                    {
                        cmbLineLayer.Focus();

                        if (optMeasureLine.Checked)
                        {
                            FormMessage.ShowTextWithCaptionAndIcon(text, this.Text, System.Windows.Forms.MessageBoxIcon.Error);
                        }
                        else
                        {
                            FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("972"), this.Text, System.Windows.Forms.MessageBoxIcon.Error);
                        }
                    }
                    return false;
                }

                // A target layer is required; if none is chosen, the else branch at the end
                // reports it.
                if (cmbDstLayer.SelectedIndex() >= 0)
                {
                    targetLayer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(cmbDstLayer.Text);
                    // The same layer cannot be both the source of the lines and the target of the
                    // alignment.
                    if (targetLayer.Name == lineLayer.Name)
                    {
                        if (previewOnly == false)
                        {
                            cmbDstLayer.Focus();
                            FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("7229"), this.Text, System.Windows.Forms.MessageBoxIcon.Error);
                        }
                        return false;
                    }

                    if (chkSelectedOnly.Checked)
                    {
                        lineIds = AppHelpers.GetSelectedShapeIds(lineLayer);  // Selected lines
                    }
                    else
                    {
                        lineIds = AppHelpers.GetAllShapeIds(lineLayer);  // All lines
                    }

                    // An empty selection, or a line layer with no shapes, stops the run before any
                    // overlay content is cleared.
                    if (lineIds.Count == 0)
                    {
                        if (previewOnly == false)
                        {
                            cmbLineLayer.Focus();

                            if (optMeasureLine.Checked)
                            {
                                FormMessage.ShowTextWithCaptionAndIcon(text, this.Text, System.Windows.Forms.MessageBoxIcon.Error);
                            }
                            else
                            {
                                FormMessage.ShowTextWithCaptionAndIcon(string.Format(Localizer2.GetLocalizedString("1883"), lineLayer.Name) + "\r\n\r\n" + Localizer2.GetLocalizedString("7229"), this.Text, System.Windows.Forms.MessageBoxIcon.Error);
                            }
                        }
                        return false;
                    }

                    // From here on the run commits: old buffers and point pairs are discarded so
                    // the overlay shows only this run.
                    topology = new TGIS_Topology();
                    this.bufferLayer.RevertAll(); // Clear old shapes
                    originalPoints.Clear();
                    alignedPoints.Clear();

                    this.layerIndex = formMain.GetLayerNameIndex(targetLayer.Name);
                    this.project = formMain.GetActiveProject();

                    List<LyrProp.TField> fields;
                    // Area fields are fetched only when IsSwmmEngine() is true and the target is
                    // layer index 0; otherwise null is passed on.
                    if (formMain.IsSwmmEngine() && this.layerIndex == 0)
                    {
                        fields = LayerFieldConfig.GetFieldsByAttribute(targetLayer, "Area");
                    }
                    else
                    {
                        fields = null;
                    }
                    bool updateMeasures;
                    updateMeasures = formMain.IsSwmmEngine() && this.layerIndex == 0;
                    // A subcatchment layer, as judged by the runoff settings, also has its
                    // measures updated even when the condition above is false.
                    if (formMain.GetRunoffSettings().IsSubcatchmentLayer(targetLayer))
                    {
                        updateMeasures = true;
                    }

                    for (i = 0; i < lineIds.Count; i++)   // For each line
                    {
                        shape = lineLayer.GetShape(lineIds[i]);
                        // The editable copy of the line is buffered and is also passed on as the
                        // line that vertices snap to.
                        line = shape.MakeEditable();
                        buffer = topology.MakeBuffer(line, distance);
                        if (buffer != null)
                        {
                            this.bufferLayer.AddShape(buffer);
                            // Target shapes are found by FindRelatedShapes using the buffer as the
                            // search geometry; each one is made editable and aligned in turn.
                            shapeIds = VectorLayerExtensions.FindRelatedShapes(targetLayer, buffer, SearchScope.Value2, null);
                            for (j = 0; j < shapeIds.Count; j++)
                            {
                                shape = targetLayer.GetShape(shapeIds[j]);
                                shape = shape.MakeEditable();
                                AlignShapeVertices(shape, line, (TGIS_ShapePolygon)buffer, previewOnly, updateMeasures, fields);
                            }

                            buffer = null;
                            // The extent is recalculated after each buffer is added so the overlay
                            // layer redraws over its full area.
                            this.bufferLayer.RecalcExtent();
                        }
                    }

                    // Both preview and apply runs refresh the viewer, so the overlay and any moved
                    // shapes are repainted.
                    formMain.RefreshViewer();
                    formMain.RefreshAttributesAsync();

                    return true;
                }
                else
                {
                    if (previewOnly == false)
                    {
                        cmbDstLayer.Focus();
                        FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("972"), this.Text, System.Windows.Forms.MessageBoxIcon.Error);
                    }
                    return false;
                }
            }
            catch (Exception e)
            {
                AppHelpers.ShowErrorDialog(e, null);
            }

            return false;
        }

        /// <summary>
        /// Copies the shape's vertices part by part, replacing each vertex inside the buffer with
        /// the point on the line that GetDistanceOnLine and GetPointOnLine give for it. Each vertex
        /// that actually changes is recorded in originalPoints and alignedPoints. The shape is
        /// rebuilt and the dependent model data updated only when something moved and the run is
        /// not a preview.
        /// </summary>
        private void AlignShapeVertices(TGIS_Shape shape, TGIS_Shape line, TGIS_ShapePolygon buffer, bool previewOnly, bool updateMeasures, List<LyrProp.TField> fields)
        {
            int numParts;
            int partSize;
            int part;
            int index;

            List<TGIS_Point>[] parts;
            bool moved = false;
            TGIS_Point point;
            TGIS_Point linePoint;
            int linePart;
            int lineSegment;
            double offset;
            double position;
            TGIS_ShapeArc arc;

            // GetDistanceOnLine and GetPointOnLine are arc methods, so a line that is not an arc
            // is converted with AsArc.
            if (line is TGIS_ShapeArc)
            {
                arc = (TGIS_ShapeArc)line;
            }
            else
            {
                arc = line.AsArc();
            }

            numParts = shape.GetNumParts();
            parts = new List<TGIS_Point>[numParts];
            for (part = 0; part < numParts; part++)
            {
                parts[part] = new List<TGIS_Point>();
                partSize = shape.GetPartSize(part);
                for (index = 0; index < partSize; index++)
                {
                    point = shape.GetPoint(part, index);
                    // Vertices outside the buffer, that is, farther from the line than the
                    // tolerance, are kept unchanged.
                    if (TGIS_Utils.GisIsPointInsidePolygon(point, buffer))
                    {
                        // Extend the vertex to the line.
                        linePart = 2;
                        lineSegment = 0;
                        // offset, together with linePart and lineSegment, seeds the ref arguments.
                        // The returned value is a distance along the arc, which GetPointOnLine
                        // turns back into a point.
                        offset = shape.Distance(point, 0);
                        position = arc.GetDistanceOnLine(point, ref linePart, ref lineSegment, ref offset);
                        linePoint = arc.GetPointOnLine(position, 0);
                        // This is an exact comparison: a vertex that already sits on the computed
                        // point is not recorded, so it neither counts as moved nor gets a preview
                        // mark. Example: a vertex at (100, 50) whose line point is (100, 48) is
                        // recorded and replaced by (100, 48).
                        if (linePoint.X != point.X || linePoint.Y != point.Y)
                        {
                            originalPoints.Add(point);
                            moved = true;
                            point = linePoint;
                            alignedPoints.Add(point);
                        }
                    }
                    parts[part].Add(point);
                }
            }

            // Rebuilding from the collected lists keeps the part count and vertex order, so only
            // the moved coordinates differ. The extent lock is held while the points are re-added
            // and is released by Unlock.
            if (moved && previewOnly == false)
            {
                shape.Reset();
                shape.Lock(TGIS_Lock.Extent);
                for (part = 0; part < numParts; part++)
                {
                    shape.AddPart();
                    for (index = 0; index < parts[part].Count; index++)
                    {
                        shape.AddPoint(parts[part][index]);
                    }
                }
                shape.Unlock();

                // The follow-on update depends on the target layer's type: connected links when
                // IsLayerTypeEnabled, inlet and outlet nodes when IsLayerTypeExtended, and
                // otherwise area when measures are to be updated.
                if (formMain.IsLayerTypeEnabled(this.layerIndex))
                {
                    // The node is looked up by the shape's name, and its connected links are
                    // updated to match the new shape.
                    ShapeMeasures.UpdateConnectedLinks(this.project.FindNodeInAnyList(ShapeExtensions.GetName(shape)), shape);
                }
                else if (formMain.IsLayerTypeExtended(this.layerIndex))
                {
                    // Update inlet position
                    TBaseNode inletNode;
                    TBaseNode outletNode;
                    inletNode = this.project.FindNodeInAnyList(AppHelpers.GetShapeFieldString(shape, "InletNode"));
                    if (inletNode != null)
                    {
                        // The inlet node goes to the first vertex of part 0. When the layer's
                        // coordinate system differs from the viewer's and the shape's lock level
                        // is below Projection, the point is first passed through the layer CS's
                        // FromCS with the viewer CS.
                        point = shape.GetPoint(0, 0);
                        if (!((TGIS_Layer)shape.Layer).CS.Equals(formMain.tgis_ViewerWnd_0.CS) && shape.LockLevel < TGIS_Lock.Projection)
                        {
                            point = ((TGIS_Layer)(shape.Layer)).CS.FromCS(formMain.tgis_ViewerWnd_0.CS, point);
                        }
                        inletNode.MoveTo(point);
                    }

                    // Update outlet position
                    outletNode = this.project.FindNodeInAnyList(AppHelpers.GetShapeFieldString(shape, "OutletNode"));
                    if (outletNode != null)
                    {
                        // The outlet takes the vertex at index GetNumPoints() - 1 of part 0, which
                        // is the last vertex of a single-part shape.
                        partSize = shape.GetNumPoints();
                        point = shape.GetPoint(0, partSize - 1);
                        if (!((TGIS_Layer)shape.Layer).CS.Equals(formMain.tgis_ViewerWnd_0.CS) && shape.LockLevel < TGIS_Lock.Projection)
                        {
                            point = ((TGIS_Layer)(shape.Layer)).CS.FromCS(formMain.tgis_ViewerWnd_0.CS, point);
                        }
                        outletNode.MoveTo(point);
                    }

                    // Length is recomputed only when GetSettingsFlag() is set and the layer index
                    // satisfies IsKindFiveIndex.
                    if (formMain.GetSettingsFlag() && formMain.IsKindFiveIndex(this.layerIndex))
                    {
                        ShapeMeasures.UpdateShapeLength(shape, null);
                    }
                }
                else if (updateMeasures && formMain.GetSettingsFlag())
                {
                    // Area is recomputed with the fields found in AlignVertices, which are null
                    // unless the target is layer index 0 under IsSwmmEngine().
                    ShapeMeasures.UpdateShapeArea(shape, fields);
                }
            }
        }

        /// <summary>
        /// Turning preview on runs a preview pass at once; turning it off discards the buffers and
        /// point pairs so the overlay shows nothing.
        /// </summary>
        private void chkPreview_CheckedChanged(System.Object sender, System.EventArgs e)
        {
            if (chkPreview.Checked)
            {
                AlignVertices(true);
            }
            else
            {
                this.originalPoints.Clear();
                this.alignedPoints.Clear();
                this.bufferLayer.RevertAll(); // To clear old shapes
                formMain.RefreshViewer();
            }
        }

        /// <summary>
        /// This handler and the next two keep a live preview in step with the tolerance, the line
        /// layer and the selected-only option; with preview off they do nothing.
        /// </summary>
        private void numTolerance_ValueChanged(System.Object sender, System.EventArgs e)
        {
            if (chkPreview.Checked)
            {
                AlignVertices(true);
            }
        }

        private void cmbLineLayer_SelectedIndexChanged(System.Object sender, System.EventArgs e)
        {
            if (chkPreview.Checked)
            {
                AlignVertices(true);
            }
        }

        private void chkSelectedOnly_CheckedChanged(System.Object sender, System.EventArgs e)
        {
            if (chkPreview.Checked)
            {
                AlignVertices(true);
            }
        }

        /// <summary>
        /// Lets the user pick an Arc layer file through Form2DSetup.ChooseLayerFile, which is given
        /// the line-layer combo to update.
        /// </summary>
        private void optionsPopupCommand_Click(object sender, CommandEventArgs e)
        {
            string message;
            string note;

            message = Localizer2.GetLocalizedString("7230");
            note = Localizer2.GetLocalizedString("7231");

            Form2DSetup.ChooseLayerFile(TGIS_ShapeType.Arc, message, note, cmbLineLayer);
        }

        /// <summary>
        /// Creates a new Arc layer with the default name "line" and styles it solid blue. It is
        /// then made the chosen line layer by adding its name to the combo and selecting index
        /// method_2() - 1.
        /// </summary>
        private void pageCommandOne_Click(object sender, CommandEventArgs e)
        {
            TGIS_ShapeType shapeType;
            TGIS_LayerVector newLayer;
            string layerName;

            shapeType = TGIS_ShapeType.Arc;
            layerName = "line";

            if (MeshBuilder.PromptNewLayer(shapeType, layerName, Localizer2.GetLocalizedString("7232"), out newLayer, true))
            {
                newLayer.Params.Line.Color = TGIS_Color.Blue;
                newLayer.Params.Line.OutlineWidth = 0;
                newLayer.Params.Line.Style = TGIS_PenStyle.Solid;
                cmbLineLayer.items.AddText(newLayer.Name);
                cmbLineLayer.SelectedIndex(cmbLineLayer.items.method_2() - 1);
            }
        }

        /// <summary>
        /// Runs a real alignment; the status refresh happens only after a successful run.
        /// </summary>
        private void btnApply_Click(object sender, EventArgs e)
        {
            if (AlignVertices(false) == false)
            {
                return;
            }

            formMain.RefreshStatusSafe(false);
        }

        private void btnClose_Click(System.Object sender, System.EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// The line-layer combo, its two toolbar commands and the selected-only box are usable only
        /// in line-layer mode. In measure-line mode with ncommand_21 unchecked,
        /// MapPanel.ApplyFirstStyle is called.
        /// </summary>
        private void optLayer_CheckedChanged(object sender, EventArgs e)
        {
            cmbLineLayer.Enabled = optLayer.Checked;
            optionsPopupCommand.Enabled = pageCommandOne.Enabled = optLayer.Checked;
            chkSelectedOnly.Enabled = optLayer.Checked;

            if (optMeasureLine.Checked == true && formMain.MapPanel.ncommand_21.Checked == false)
            {
                formMain.MapPanel.ApplyFirstStyle();
            }
        }

        /// <summary>
        /// Makes the chosen target the viewer's current layer; a cleared selection (index below
        /// zero) does nothing. Errors are shown in a dialog rather than thrown out of the event.
        /// </summary>
        private void cmbDstLayer_SelectedIndexChanged(System.Object sender, System.EventArgs e)
        {
            try
            {
                if (this.cmbDstLayer.SelectedIndex() < 0)
                {
                    return;
                }

                TGIS_LayerVector targetLayer;
                targetLayer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(this.cmbDstLayer.Text);
                formMain.SetCurrentLayer(targetLayer);
                formMain.ApplyStableState();
                formMain.RefreshAttributesAsync();
            }
            catch (Exception e2)
            {
                AppHelpers.ShowErrorDialog(e2, null);
            }
        }

        /// <summary>
        /// Draws the overlay layer's own shapes first. Then, while preview is on, it marks each
        /// moved vertex inside the visible extent with a dashed line from its original to its
        /// aligned position, a red square at the original position and a blue one at the aligned
        /// position. Exceptions are written to the console instead of propagating out of the paint
        /// event.
        /// </summary>
        private void BufferLayer_PaintLayer(System.Object sender, TatukGIS.NDK.TGIS_LayerEventArgs e)
        {
            TGIS_Extent extent;
            Rectangle fromRectangle;
            TGIS_RendererAbstract renderer;
            Point toPoint;
            Point fromPoint;
            int i;
            Rectangle toRectangle;

            try
            {
                ((TGIS_LayerVector)e.Layer).Draw();
                if (this.chkPreview.Checked)
                {
                    renderer = e.Layer.Renderer as TGIS_RendererAbstract;
                    if (renderer != null)
                    {
                        renderer.CanvasPen.Color = ConversionExtensions.ToTatukColor(NUIManager.Palette.Border);
                        renderer.CanvasBrush.Style = TGIS_BrushStyle.Solid;

                        extent = formMain.tgis_ViewerWnd_0.VisibleExtent;
                        for (i = 0; i < this.alignedPoints.Count; i++)
                        {
                            // Check if this point is inside the map extent
                            if (TGIS_Utils.GisIsPointInsideExtent(this.alignedPoints[i], extent))
                            {
                                toPoint = formMain.tgis_ViewerWnd_0.MapToScreen(this.alignedPoints[i]);
                                // Uses the same index i as alignedPoints, since the two lists are
                                // filled in pairs.
                                fromPoint = formMain.tgis_ViewerWnd_0.MapToScreen(this.originalPoints[i]);

                                renderer.CanvasBrush.Color = TGIS_Color.Red;
                                renderer.CanvasPen.Style = TGIS_PenStyle.Dash;
                                renderer.CanvasDrawLine(toPoint.X, toPoint.Y, fromPoint.X, fromPoint.Y);

                                // Draw a square for "From vertex"
                                fromRectangle = new Rectangle(fromPoint.X - 4, fromPoint.Y - 4, 8, 8);
                                renderer.CanvasDrawRectangle(fromRectangle);

                                // Draw a square for "To vertex"
                                renderer.CanvasBrush.Color = TGIS_Color.Blue;
                                renderer.CanvasPen.Style = TGIS_PenStyle.Solid;
                                // The offset of 4 centres the 8-pixel square on the screen point;
                                // for example, (200, 150) gives a square from (196, 146) to (204,
                                // 154).
                                toRectangle = new Rectangle(toPoint.X - 4, toPoint.Y - 4, 8, 8);
                                renderer.CanvasDrawRectangle(toRectangle);
                            }
                        }
                    }
                }
            }
            catch (Exception e2)
            {
                Console.Write(e2.Message);
            }
        }

        /// <summary>
        /// Releases the designer components; removal of the overlay layer is handled separately in
        /// FormClosing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. The placeholder texts set here are replaced with localized strings in
        /// the constructor, which may also widen the form and move the buttons afterwards.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblTitle = new Label();
            this.lblNote = new Label();
            this.lblOption = new Label();
            this.lblUnit = new Label();
            this.numTolerance = new SkinnedUpDown();
            this.barLayer = new StyledToolbar();
            this.optionsPopupCommand = new NCommand();
            this.pageCommandOne = new NCommand();
            this.btnClose = new NButton();
            this.chkSelectedOnly = new NCheckBox();
            this.btnApply = new NButton();
            this.optMeasureLine = new NRadioButton();
            this.optLayer = new NRadioButton();
            this.label1 = new Label();
            this.chkPreview = new NCheckBox();
            this.cmbLineLayer = new ItemGridControl();
            this.label2 = new Label();
            this.cmbDstLayer = new LayerGalleryPanel2();
            ((ISupportInitialize)(this.numTolerance)).BeginInit();
            this.SuspendLayout();
            // 
            // lblTitle
            // 
            this.lblTitle.AutoSize = true;
            this.lblTitle.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.lblTitle.Location = new Point(25, 19);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new Size(77, 13);
            this.lblTitle.TabIndex = 71;
            this.lblTitle.Text = "place holder";
            // 
            // lblNote
            // 
            this.lblNote.AutoSize = true;
            this.lblNote.Location = new Point(25, 39);
            this.lblNote.Name = "lblNote";
            this.lblNote.Size = new Size(65, 13);
            this.lblNote.TabIndex = 70;
            this.lblNote.Text = "place holder";
            // 
            // lblOption
            // 
            this.lblOption.AutoSize = true;
            this.lblOption.Location = new Point(25, 91);
            this.lblOption.Name = "lblOption";
            this.lblOption.Size = new Size(45, 13);
            this.lblOption.TabIndex = 72;
            this.lblOption.Text = "Align to:";
            // 
            // lblUnit
            // 
            this.lblUnit.AutoSize = true;
            this.lblUnit.Location = new Point(172, 219);
            this.lblUnit.Name = "lblUnit";
            this.lblUnit.Size = new Size(65, 13);
            this.lblUnit.TabIndex = 73;
            this.lblUnit.Text = "place holder";
            // 
            // numTolerance
            // 
            this.numTolerance.Location = new Point(111, 217);
            this.numTolerance.Name = "numTolerance";
            this.numTolerance.Size = new Size(55, 20);
            this.numTolerance.TabIndex = 7;
            // 
            // barLayer
            // 
            this.barLayer.Commands.AddRange(new NCommand[] { this.optionsPopupCommand, this.pageCommandOne });
            this.barLayer.HasGripper = false;
            this.barLayer.Location = new Point(336, 157);
            this.barLayer.Name = "barLayer";
            this.barLayer.Size = new Size(48, 26);
            this.barLayer.Tag = "";
            // 
            // optionsPopupCommand
            // 
            this.optionsPopupCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_openProject;
            // 
            // btnClose
            // 
            this.btnClose.DialogResult = DialogResult.Cancel;
            this.btnClose.Location = new Point(334, 255);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new Size(75, 23);
            this.btnClose.TabIndex = 11;
            this.btnClose.Text = "&Close";
            // 
            // chkSelectedOnly
            // 
            this.chkSelectedOnly.ButtonProperties.BorderOffset = 2;
            this.chkSelectedOnly.Location = new Point(111, 186);
            this.chkSelectedOnly.Name = "chkSelectedOnly";
            this.chkSelectedOnly.Size = new Size(105, 17);
            this.chkSelectedOnly.TabIndex = 6;
            this.chkSelectedOnly.Text = "Selected lines only";
            // 
            // btnApply
            // 
            this.btnApply.Location = new Point(253, 255);
            this.btnApply.Name = "btnApply";
            this.btnApply.Size = new Size(75, 23);
            this.btnApply.TabIndex = 9;
            this.btnApply.Text = "Apply";
            // 
            // optMeasureLine
            // 
            this.optMeasureLine.ButtonProperties.BorderOffset = 2;
            this.optMeasureLine.Location = new Point(69, 114);
            this.optMeasureLine.Name = "optMeasureLine";
            this.optMeasureLine.Size = new Size(104, 17);
            this.optMeasureLine.TabIndex = 2;
            this.optMeasureLine.Text = "measure line";
            // 
            // optLayer
            // 
            this.optLayer.ButtonProperties.BorderOffset = 2;
            this.optLayer.Location = new Point(69, 137);
            this.optLayer.Name = "optLayer";
            this.optLayer.Size = new Size(104, 17);
            this.optLayer.TabIndex = 3;
            this.optLayer.Text = "line layer";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(25, 219);
            this.label1.Name = "label1";
            this.label1.Size = new Size(58, 13);
            this.label1.TabIndex = 84;
            this.label1.Text = "Tolerance:";
            // 
            // chkPreview
            // 
            this.chkPreview.ButtonProperties.BorderOffset = 2;
            this.chkPreview.Location = new Point(28, 241);
            this.chkPreview.Name = "chkPreview";
            this.chkPreview.Size = new Size(105, 17);
            this.chkPreview.TabIndex = 8;
            this.chkPreview.Text = "Preview";
            // 
            // cmbLineLayer
            // 
            this.cmbLineLayer.Caption(null);
            this.cmbLineLayer.Location = new Point(111, 160);
            this.cmbLineLayer.Name = "cmbLineLayer";
            this.cmbLineLayer.Size = new Size(219, 20);
            this.cmbLineLayer.TabIndex = 5;
            this.cmbLineLayer.Text = "nComboBox1";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(25, 67);
            this.label2.Name = "label2";
            this.label2.Size = new Size(48, 13);
            this.label2.TabIndex = 87;
            this.label2.Text = "Apply to:";
            // 
            // cmbDstLayer
            // 
            this.cmbDstLayer.Location = new Point(79, 65);
            this.cmbDstLayer.Name = "cmbDstLayer";
            this.cmbDstLayer.Size = new Size(249, 20);
            this.cmbDstLayer.TabIndex = 1;
            this.cmbDstLayer.Text = "";
            // 
            // FormVertexAlignment
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(421, 290);
            this.Controls.Add(this.cmbDstLayer);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.chkPreview);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.optLayer);
            this.Controls.Add(this.optMeasureLine);
            this.Controls.Add(this.btnApply);
            this.Controls.Add(this.chkSelectedOnly);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.cmbLineLayer);
            this.Controls.Add(this.barLayer);
            this.Controls.Add(this.lblTitle);
            this.Controls.Add(this.lblNote);
            this.Controls.Add(this.lblOption);
            this.Controls.Add(this.lblUnit);
            this.Controls.Add(this.numTolerance);
            this.Name = "FormVertexAlignment";
            ((ISupportInitialize)(this.numTolerance)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}

/*
 * Lets the user define a rectangular grid over the map and create it as a point, line or polygon
 * layer. The extent, rows, columns and cell sizes can be typed into text boxes, or the extent can
 * be set by dragging a rectangle on the viewer while the toolbar toggle is checked. Text changes
 * recompute the dependent fields and then go through RefreshPreview, which copies the boxes into
 * the shared GridOverlayPainter and stores it in Viewer.Tag before redrawing. Load swaps the main
 * form's viewer mouse handlers for this form's, and FormClosing swaps them back, restores the
 * viewer mode and saves the values. Create validates the input, asks before building grids above a
 * million cells, and builds the layer through the main form.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using TatukGIS.NDK;
using TatukGIS.NDK.WinForms;
using Nevron.UI.WinForm.Controls;
using PCSWMM.Properties;

namespace PCSWMM
{
    public class FormCreateGrid : HelpAwareForm
    {
        private FormMain formMain;
        /// <summary>
        /// Captured in the constructor before anything changes it; restored on close and when the
        /// drag toggle is switched off.
        /// </summary>
        private TGIS_ViewerMode previousViewerMode;
        private StyledToolbar toolbar;
        private NCommand optionsPopupCommand;
        /// <summary>
        /// Set only once Load has hooked the viewer's mouse events, so FormClosing unhooks them
        /// only if they were actually swapped in.
        /// </summary>
        private bool handlersAttached;
        /// <summary>
        /// Map and screen positions where a drag began; the screen point anchors the rubber band
        /// and the map point becomes one corner of the extent.
        /// </summary>
        private TGIS_Point dragStartMapPoint;
        private Point dragStartScreenPoint;
        /// <summary>
        /// isMouseDown marks a press that may become a drag; isDragging is set by the first move
        /// after that press and is what MouseUp checks before rewriting the extent.
        /// </summary>
        private bool isMouseDown;
        private bool isDragging;
        /// <summary>
        /// Guards the text-box handlers. While one handler writes a dependent box, the other box's
        /// handler returns early, so a rows edit does not bounce back through the height box.
        /// </summary>
        private bool isUpdating;
        /// <summary>
        /// Shared singleton that both draws the preview and holds the persisted settings that
        /// LoadSettings reads when the form opens.
        /// </summary>
        private GridOverlayPainter grid;
        /// <summary>
        /// Rounding precision for computed cell sizes and dragged coordinates: 6 when map units are
        /// degrees, otherwise 3.
        /// </summary>
        private int decimalPlaces;
        /// <summary>
        /// Non-null only when EnsureViewerExtent had to create a measure layer to give an empty
        /// viewer an extent; that layer is deleted on close.
        /// </summary>
        private TGIS_LayerVector tempLayer;
        private IContainer components;
        private NGroupBox grpFilter;
        private Label lblMaxY;
        private CaptionTextBox txtMaxX;
        private Label lblMinY;
        private CaptionTextBox txtMinX;
        private Label lblMaxX;
        private CaptionTextBox txtMaxY;
        private Label lblMinX;
        private CaptionTextBox txtMinY;
        private NGroupBox nGroupBox1;
        private Label lblHeight;
        private CaptionTextBox txtHeight;
        private Label lblCols;
        private CaptionTextBox txtCols;
        private Label lblWidth;
        private CaptionTextBox txtWidth;
        private Label lblRows;
        private CaptionTextBox txtRows;
        private NButton btnCreate;
        private NButton btnCancel;
        private Label lblLayerType;
        private ComboBoxWithDefaultText cmbLayerType;
        /// <summary>
        /// Combo indexes match the order of layerTypeNames: 0 gives points, 1 gives lines (Arc) and
        /// 2 gives polygon cells.
        /// </summary>
        internal const int FirstLayerTypeIndex = 0;
        internal const int SecondLayerTypeIndex = 1;
        internal const int ThirdLayerTypeIndex = 2;
        /// <summary>
        /// The order here fixes the meaning of SelectedIndex that is stored in grid.Mode and read
        /// by GetShapeType and CreateGridLayer.
        /// </summary>
        private string[] layerTypeNames = new string[] { Localizer2.GetLocalizedString("869"), Localizer2.GetLocalizedString("868"), Localizer2.GetLocalizedString("867") };

        /// <summary>
        /// The order matters. The combo items must exist before LoadSettings sets SelectedIndex,
        /// and LoadSettings runs before attachEventHandlers, so filling the boxes does not fire the
        /// recomputing TextChanged handlers. A degenerate saved grid is replaced by the visible
        /// extent split 10 by 10.
        /// </summary>
        public FormCreateGrid(FormMain mainForm)
        {
            this.HelpTopic = 167;
            this.formMain = mainForm;
            this.previousViewerMode = mainForm.Viewer.Mode;
            InitializeComponent();
            this.setText();
            AppHelpers.ConfigureDialog(this, this.btnCreate, this.btnCancel, new System.Action<System.Windows.Forms.Form>(FormMain.HandleDialogForm));
            this.CreateToolbar();
            Form topLevelControl = this.formMain.Viewer.TopLevelControl as Form;
            this.Owner = topLevelControl != null ? topLevelControl : this.formMain;
            this.EnsureViewerExtent();
            this.grid = GridOverlayPainter.Instance;
            if (this.grid.IsDegenerate())
                this.ResetGridToVisibleExtent();
            this.cmbLayerType.Items.AddRange(this.layerTypeNames);
            this.LoadSettings(this.grid);
            this.attachEventHandlers();
            this.RefreshPreview();
            // Moves the combo right if the localized label would reach it. For example, with a gap
            // of 6 and a label ending at 130, the combo moves from x 122 to 136; a label ending at
            // 70 leaves it at 122.
            int num = this.lblLayerType.Bounds.Right + LayoutHelpers.ControlGap;
            if (num <= this.cmbLayerType.Location.X)
                return;
            this.cmbLayerType.Location = new Point(num, this.cmbLayerType.Location.Y);
        }

        /// <summary>
        /// Builds the single-command toolbar that toggles drag mode and places it in the
        /// bottom-right corner of the extent group, 6 pixels in from each edge.
        /// </summary>
        private void CreateToolbar()
        {
            this.toolbar = new StyledToolbar();
            this.toolbar.ImageSize = AppHelpers.ScaleDimensions(24, 24);
            this.optionsPopupCommand = new NCommand();
            this.optionsPopupCommand.Properties.ImageInfo.Image = (Image)Resources.scaleLayer;
            this.optionsPopupCommand.Click += new CommandEventHandler(this.optionsPopupCommand_Click);
            this.optionsPopupCommand.Properties.Text = Localizer2.GetLocalizedString("93");
            this.optionsPopupCommand.Properties.TooltipText = Localizer2.GetLocalizedString("94");
            this.toolbar.Commands.Add(this.optionsPopupCommand);
            this.grpFilter.Controls.Add((Control)this.toolbar);
            this.toolbar.Location = new Point(this.grpFilter.Width - 6 - this.toolbar.Width, this.grpFilter.Height - 6 - this.toolbar.Height);
        }

        /// <summary>
        /// Fallback used when the saved grid is degenerate: the current view split into 10 columns
        /// and 10 rows.
        /// </summary>
        private void ResetGridToVisibleExtent()
        {
            this.grid.Extent = this.formMain.Viewer.VisibleExtent;
            this.grid.Columns = 10;
            this.grid.Rows = 10;
        }

        /// <summary>
        /// Replaces the designer placeholder texts with localized ones, including the unit name in
        /// the cell size labels.
        /// </summary>
        protected override void setText()
        {
            string s = Localizer2.GetLocalizedString("4732") + " {0}";
            string s2 = Localizer2.GetLocalizedString("4733") + " {0}";
            string Text1 = Localizer2.GetLocalizedString("2150");
            string Text2 = Localizer2.GetLocalizedString("2146");
            this.grpFilter.Text = Localizer2.GetLocalizedString("84");
            this.lblMaxY.Text = string.Format(s, Text2);
            this.lblMinY.Text = string.Format(s2, Text2);
            this.lblMaxX.Text = string.Format(s, Text1);
            this.lblMinX.Text = string.Format(s2, Text1);
            this.nGroupBox1.Text = Localizer2.GetLocalizedString("89");
            this.lblCols.Text = Localizer2.GetLocalizedString("8636") + AppConstants.ColonSeparator();
            this.lblRows.Text = Localizer2.GetLocalizedString("91");
            this.btnCreate.Text = Localizer2.GetLocalizedString("92");
            this.btnCancel.Text = Localizer2.GetLocalizedString("3");
            this.lblLayerType.Text = Localizer2.GetLocalizedString("10058") + AppConstants.ColonSeparator();
            string str = this.formMain.GetUnitsText();
            this.lblWidth.Text = string.Format(Localizer2.GetLocalizedString("1159") + " ({0}):", str);
            this.lblHeight.Text = string.Format(Localizer2.GetLocalizedString("3103") + " ({0}):", str);
            this.Text = Localizer2.GetLocalizedString("97");
            // Widens the Create button to the left so its right edge stays put. For example, text
            // needing 140 pixels on a 113-pixel button moves Left by 27 and sets Width to 140.
            int num = AppHelpers.GetControlTextWidth(this.btnCreate);
            if (num <= this.btnCreate.Width)
                return;
            this.btnCreate.Left -= num - this.btnCreate.Width;
            this.btnCreate.Width = num;
        }

        protected override void attachEventHandlers()
        {
            this.Load += new EventHandler(this.FormCreateGrid_Load);
            this.btnCreate.Click += new EventHandler(this.btnCreate_Click);
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            this.FormClosing += new FormClosingEventHandler(this.FormCreateGrid_FormClosing);
            this.txtMaxY.KeyPress += new KeyPressEventHandler(AppHelpers.HandleNumericKeyPress);
            this.txtMaxX.KeyPress += new KeyPressEventHandler(AppHelpers.HandleNumericKeyPress);
            this.txtMinY.KeyPress += new KeyPressEventHandler(AppHelpers.HandleNumericKeyPress);
            this.txtMinX.KeyPress += new KeyPressEventHandler(AppHelpers.HandleNumericKeyPress);
            this.txtRows.KeyPress += new KeyPressEventHandler(AppHelpers.HandleIntegerKeyPress);
            this.txtCols.KeyPress += new KeyPressEventHandler(AppHelpers.HandleIntegerKeyPress);
            this.txtWidth.KeyPress += new KeyPressEventHandler(AppHelpers.HandleDecimalKeyPress);
            this.txtHeight.KeyPress += new KeyPressEventHandler(AppHelpers.HandleDecimalKeyPress);
            this.txtRows.TextChanged += new EventHandler(this.txtRows_TextChanged);
            this.txtCols.TextChanged += new EventHandler(this.txtCols_TextChanged);
            this.txtWidth.TextChanged += new EventHandler(this.txtWidth_TextChanged);
            this.txtHeight.TextChanged += new EventHandler(this.txtHeight_TextChanged);
            // Both Y boxes share one handler, and both X boxes share another, because either bound
            // changes the span that the cell size is derived from.
            this.txtMaxY.TextChanged += new EventHandler(this.txtMinY_TextChanged);
            this.txtMinY.TextChanged += new EventHandler(this.txtMinY_TextChanged);
            this.txtMaxX.TextChanged += new EventHandler(this.txtMinX_TextChanged);
            this.txtMinX.TextChanged += new EventHandler(this.txtMinX_TextChanged);
            this.cmbLayerType.SelectedIndexChanged += new EventHandler(this.cmbLayerType_SelectedIndexChanged);
        }

        private void cmbLayerType_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.RefreshPreview();
        }

        /// <summary>
        /// Undoes what Load and the drag mode changed: it unhooks this form's viewer handlers,
        /// re-hooks the main form's, restores the viewer mode, clears the overlay from Viewer.Tag,
        /// and then saves the typed values into the shared grid so they come back next time.
        /// </summary>
        private void FormCreateGrid_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (this.handlersAttached)
            {
                this.formMain.Viewer.MouseDown -= new System.Windows.Forms.MouseEventHandler(this.Viewer_MouseDown);
                this.formMain.Viewer.MouseMove -= new System.Windows.Forms.MouseEventHandler(this.Viewer_MouseMove);
                this.formMain.Viewer.MouseUp -= new System.Windows.Forms.MouseEventHandler(this.Viewer_MouseUp);
                this.formMain.Viewer.VisibleExtentChangeEvent -= new EventHandler(this.Viewer_VisibleExtentChanged);
                this.formMain.Viewer.MouseUp += new System.Windows.Forms.MouseEventHandler(this.formMain.tgis_ViewerWnd_0_MouseUp);
                this.formMain.Viewer.MouseMove += new System.Windows.Forms.MouseEventHandler(this.formMain.Viewer_MouseMove);
                this.formMain.Viewer.MouseDown += new System.Windows.Forms.MouseEventHandler(this.formMain.tgis_ViewerWnd_0_MouseDown);
                this.formMain.CustomMouseHandlersActive = false;
            }
            this.formMain.DeleteSelectedShapes(true);
            this.formMain.Viewer.Mode = this.previousViewerMode;
            this.formMain.Viewer.Tag = (object)null;
            this.formMain.Viewer.Refresh();
            this.SaveSettings();
            if (this.tempLayer == null)
                return;
            this.formMain.DeleteLayerByName((this.tempLayer).Name);
        }

        /// <summary>
        /// Copies every text box into the shared grid; text that does not parse becomes 0, which
        /// btnCreate_Click then rejects. Called on each preview refresh as well as on create and
        /// close.
        /// </summary>
        private void SaveSettings()
        {
            this.grid.Mode = this.cmbLayerType.SelectedIndex;
            this.grid.Columns = AppHelpers.ToIntOrZero(this.txtCols.Text);
            this.grid.Rows = AppHelpers.ToIntOrZero(this.txtRows.Text);
            this.grid.CellWidth = AppHelpers.ParseDoubleOrZero(this.txtWidth.Text);
            this.grid.CellHeight = AppHelpers.ParseDoubleOrZero(this.txtHeight.Text);
            this.grid.Extent.XMax = AppHelpers.ParseDoubleOrZero(this.txtMaxX.Text);
            this.grid.Extent.XMin = AppHelpers.ParseDoubleOrZero(this.txtMinX.Text);
            this.grid.Extent.YMax = AppHelpers.ParseDoubleOrZero(this.txtMaxY.Text);
            this.grid.Extent.YMin = AppHelpers.ParseDoubleOrZero(this.txtMinY.Text);
        }

        /// <summary>
        /// Fills the boxes from the saved grid and derives the cell sizes from the extent. For
        /// example, X from 0 to 1000 with 3 columns gives a width of 333.333 in projected units, or
        /// six decimals in degrees. This runs before the handlers are attached.
        /// </summary>
        private void LoadSettings(GridOverlayPainter settings)
        {
            this.cmbLayerType.SelectedIndex = settings.Mode;
            this.txtMinY.Text = settings.Extent.YMin.ToString();
            this.txtMaxY.Text = settings.Extent.YMax.ToString();
            this.txtMinX.Text = settings.Extent.XMin.ToString();
            this.txtMaxX.Text = settings.Extent.XMax.ToString();
            this.txtRows.Text = settings.Rows.ToString();
            this.txtCols.Text = settings.Columns.ToString();

            double d1 = (settings.Extent.XMax - settings.Extent.XMin) / (double) settings.Columns;
            if (this.formMain.MapUnits == FieldCatalog.MapUnitKind.Degrees)
            {
                this.decimalPlaces = 6;
            }
            else
            {
                this.decimalPlaces = 3;
            }
            double d2 = Math.Round(d1, this.decimalPlaces);
            this.txtWidth.Text = d2.ToString();
            double a = (settings.Extent.YMax - settings.Extent.YMin) / (double) settings.Rows;
            double d3 = Math.Round(a, this.decimalPlaces);
            this.txtHeight.Text = d3.ToString();
        }

        /// <summary>
        /// Replaces the main form's viewer mouse handlers with this form's for as long as the
        /// dialog is open, and also watches for extent changes.
        /// </summary>
        private void FormCreateGrid_Load(object sender, EventArgs e)
        {
            NUIManager.ApplyPalette((Control) this);
            this.BackColor = NUIManager.Palette.Control;
            this.formMain.Viewer.MouseUp -= new System.Windows.Forms.MouseEventHandler(this.formMain.tgis_ViewerWnd_0_MouseUp);
            this.formMain.Viewer.MouseMove -= new System.Windows.Forms.MouseEventHandler(this.formMain.Viewer_MouseMove);
            this.formMain.Viewer.MouseDown -= new System.Windows.Forms.MouseEventHandler(this.formMain.tgis_ViewerWnd_0_MouseDown);
            this.formMain.CustomMouseHandlersActive = true;
            this.formMain.Viewer.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Viewer_MouseDown);
            this.formMain.Viewer.MouseMove += new System.Windows.Forms.MouseEventHandler(this.Viewer_MouseMove);
            this.formMain.Viewer.MouseUp += new System.Windows.Forms.MouseEventHandler(this.Viewer_MouseUp);
            this.formMain.Viewer.VisibleExtentChangeEvent += new EventHandler(this.Viewer_VisibleExtentChanged);
            this.handlersAttached = true;
        }

        /// <summary>
        /// Puts the grid back as the viewer's overlay after any extent change, such as one made
        /// after a rubber band was drawn.
        /// </summary>
        private void Viewer_VisibleExtentChanged(object sender, EventArgs e)
        {
            this.formMain.Viewer.Tag = (object)this.grid;
        }

        /// <summary>
        /// Toggles drag mode. When checked, the viewer goes into Edit mode and drags on it set the
        /// extent; when unchecked, the previous mode returns. Either way the selected shapes are
        /// cleared.
        /// </summary>
        private void optionsPopupCommand_Click(object sender, CommandEventArgs e)
        {
            this.optionsPopupCommand.Checked = !this.optionsPopupCommand.Checked;
            if (this.optionsPopupCommand.Checked)
                this.formMain.Viewer.Mode = TGIS_ViewerMode.Edit;
            else
                this.formMain.Viewer.Mode = this.previousViewerMode;
            this.formMain.DeleteSelectedShapes(true);
        }

        /// <summary>
        /// Presses are ignored unless drag mode is on; a press only records the start and does not
        /// yet count as a drag.
        /// </summary>
        private void Viewer_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (!this.optionsPopupCommand.Checked)
                return;
            this.dragStartScreenPoint = new Point(e.X, e.Y);
            this.dragStartMapPoint = this.formMain.Viewer.ScreenToMap(this.dragStartScreenPoint);
            this.isMouseDown = true;
            this.isDragging = false;
        }

        /// <summary>
        /// Any move after a press counts as a drag. The rubber band replaces the grid in Viewer.Tag
        /// and is redrawn from the start point to the cursor.
        /// </summary>
        private void Viewer_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (!this.optionsPopupCommand.Checked)
                return;
            if (this.isMouseDown)
            {
                this.isDragging = true;
                this.formMain.Viewer.Tag = (object)RubberBandPainter.Instance;
                RubberBandPainter.Instance.Start = this.dragStartScreenPoint;
                RubberBandPainter.Instance.End = e.Location;
                this.formMain.Viewer.Refresh();
            }
        }

        private void Viewer_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Cleared before the drag-mode check, so a press followed by switching the toggle off
            // does not leave a stale pressed state.
            this.isMouseDown = false;
            if (!this.optionsPopupCommand.Checked)
                return;
            if (this.isDragging)
            {
                this.formMain.DeleteSelectedShapes(true);
                this.isDragging = false;
                this.formMain.Viewer.Refresh();
                TGIS_Point point = this.formMain.Viewer.ScreenToMap(new Point(e.X, e.Y));
                // Map coordinates are rounded to decimalPlaces, so degree extents keep six
                // decimals.
                int decimals = this.decimalPlaces;
                // Each axis is ordered separately, so the rectangle is right whichever way it was
                // dragged. For example, from (10, 50) to (4, 20) gives MinX 4, MaxX 10, MinY 20
                // and MaxY 50.
                if (point.Y > this.dragStartMapPoint.Y)
                {
                    this.txtMaxY.Text = Math.Round(point.Y, decimals).ToString() ?? "";
                    this.txtMinY.Text = Math.Round(this.dragStartMapPoint.Y, decimals).ToString() ?? "";
                }
                else
                {
                    this.txtMaxY.Text = Math.Round(this.dragStartMapPoint.Y, decimals).ToString() ?? "";
                    this.txtMinY.Text = Math.Round(point.Y, decimals).ToString() ?? "";
                }
                if (point.X > this.dragStartMapPoint.X)
                {
                    this.txtMaxX.Text = Math.Round(point.X, decimals).ToString() ?? "";
                    this.txtMinX.Text = Math.Round(this.dragStartMapPoint.X, decimals).ToString() ?? "";
                }
                else
                {
                    this.txtMaxX.Text = Math.Round(this.dragStartMapPoint.X, decimals).ToString() ?? "";
                    this.txtMinX.Text = Math.Round(point.X, decimals).ToString() ?? "";
                }
                // Each box written above has already refreshed the cell size through the extent
                // handlers; this final call redraws with the complete extent.
                this.RefreshPreview();
            }
        }

        /// <summary>
        /// Derives the row count from the typed cell height, truncated toward zero. For example, a
        /// Y span of 100 with height 15 gives 6 rows. Heights of 0 or below, and text that does not
        /// parse, change nothing.
        /// </summary>
        private void txtHeight_TextChanged(object sender, EventArgs e)
        {
            if (this.isUpdating)
                return;
            double d1 = AppHelpers.ParseDoubleOrZero(this.txtMaxY.Text);
            double d2 = AppHelpers.ParseDoubleOrZero(this.txtMinY.Text);
            double d3 = AppHelpers.ParseDoubleOrZero(this.txtHeight.Text);
            if (d3 <= 0.0)
                return;
            // The rows box is written under isUpdating, so txtRows_TextChanged does not recompute
            // the height that was just typed.
            int num = (int) ((d1 - d2) / d3);
            this.isUpdating = true;
            this.txtRows.Text = num.ToString();
            this.isUpdating = false;
            this.RefreshPreview();
        }

        /// <summary>
        /// Same as the height handler but for columns. For example, an X span of 1000 with width
        /// 300 gives 3 columns.
        /// </summary>
        private void txtWidth_TextChanged(object sender, EventArgs e)
        {
            if (this.isUpdating)
                return;
            double d1 = AppHelpers.ParseDoubleOrZero(this.txtMaxX.Text);
            double d2 = AppHelpers.ParseDoubleOrZero(this.txtMinX.Text);
            double d3 = AppHelpers.ParseDoubleOrZero(this.txtWidth.Text);
            if (d3 <= 0.0)
                return;
            int num = (int) ((d1 - d2) / d3);
            this.isUpdating = true;
            this.txtCols.Text = num.ToString();
            this.isUpdating = false;
            this.RefreshPreview();
        }

        private void txtCols_TextChanged(object sender, EventArgs e)
        {
            if (this.isUpdating)
                return;
            this.UpdateCellWidth();
        }

        /// <summary>
        /// Recomputes the cell width as the X span divided by the column count, rounded to
        /// decimalPlaces. Nothing changes while the column box holds 0 or less, or text that does
        /// not parse. Extent edits reach here directly, without the isUpdating check.
        /// </summary>
        private void UpdateCellWidth()
        {
            double a1 = AppHelpers.ParseDoubleOrZero(this.txtMaxX.Text);
            double a2 = AppHelpers.ParseDoubleOrZero(this.txtMinX.Text);
            int b = AppHelpers.ToIntOrZero(this.txtCols.Text);
            if (b <= 0)
                return;
            double a3 = Math.Round((a1 - a2) / (double) b, this.decimalPlaces);
            this.isUpdating = true;
            this.txtWidth.Text = a3.ToString();
            this.isUpdating = false;
            this.RefreshPreview();
        }

        private void txtRows_TextChanged(object sender, EventArgs e)
        {
            if (this.isUpdating)
                return;
            this.UpdateCellHeight();
        }

        /// <summary>
        /// Counterpart of UpdateCellWidth for rows and the Y span.
        /// </summary>
        private void UpdateCellHeight()
        {
            double a1 = AppHelpers.ParseDoubleOrZero(this.txtMaxY.Text);
            double a2 = AppHelpers.ParseDoubleOrZero(this.txtMinY.Text);
            int b = AppHelpers.ToIntOrZero(this.txtRows.Text);
            if (b <= 0)
                return;
            double a3 = Math.Round((a1 - a2) / (double) b, this.decimalPlaces);
            this.isUpdating = true;
            this.txtHeight.Text = a3.ToString();
            this.isUpdating = false;
            this.RefreshPreview();
        }

        private void txtMinX_TextChanged(object sender, EventArgs e)
        {
            this.UpdateCellWidth();
        }

        private void txtMinY_TextChanged(object sender, EventArgs e)
        {
            this.UpdateCellHeight();
        }

        /// <summary>
        /// Skipped while a dependent box is being written. When rows or columns are below 1, the
        /// viewer is only refreshed, without the grid overlay being set; otherwise the boxes are
        /// saved into the grid, which is then drawn.
        /// </summary>
        private void RefreshPreview()
        {
            if (this.isUpdating)
                return;
            this.formMain.Viewer.Refresh();
            int num1 = AppHelpers.ToIntOrZero(this.txtCols.Text);
            int num2 = AppHelpers.ToIntOrZero(this.txtRows.Text);
            if (num1 < 1 || num2 < 1)
                return;
            this.SaveSettings();
            this.ZoomToGrid(this.formMain.Viewer);
            this.formMain.Viewer.Tag = (object)this.grid;
            this.formMain.Viewer.Refresh();
        }

        /// <summary>
        /// Acts only when the form created a temporary measure layer. It widens the view around the
        /// grid by a tenth of its width, at least 1 unit: a 500-wide grid gets 50 and a 5-wide grid
        /// gets 1.
        /// </summary>
        private void ZoomToGrid(TGIS_ViewerWnd viewer)
        {
            if (this.tempLayer == null)
                return;
            TGIS_Extent tgisExtent = FormMain.ExpandExtent(this.grid.Extent, Math.Max(1.0, (this.grid.Extent.XMax - this.grid.Extent.XMin) / 10.0));
            this.tempLayer.Extent = tgisExtent;
            viewer.VisibleExtent = tgisExtent;
        }

        /// <summary>
        /// An empty viewer first gets a 0 to 100 square extent. If XMax still reads 0 afterwards, a
        /// measure layer is created and given a visible extent instead, and it is kept so it can be
        /// deleted on close.
        /// </summary>
        private void EnsureViewerExtent()
        {
            if (!this.formMain.Viewer.IsEmpty)
                return;
            this.formMain.Viewer.VisibleExtent = new TGIS_Extent(0.0, 0.0, 100.0, 100.0);
            if (this.formMain.Viewer.VisibleExtent.XMax != 0.0)
                return;
            this.tempLayer = this.formMain.GetOrCreateMeasureLayer(true);
            if (this.tempLayer == null)
                return;
            VectorLayerExtensions.EnsureVisibleExtent(this.tempLayer);
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Checks run in order: rows, columns, height, width. The first failing check focuses and
        /// selects its box, shows a message and leaves the form open. Any exception is shown in an
        /// error dialog without closing.
        /// </summary>
        private void btnCreate_Click(object sender, EventArgs e)
        {
            try
            {
                this.SaveSettings();
                if (this.grid.Rows <= 0)
                {
                    this.txtRows.Focus();
                    this.txtRows.SelectAll();
                    FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("98"), MessageBoxIcon.Hand);
                }
                else if (this.grid.Columns <= 0)
                {
                    this.txtCols.Focus();
                    this.txtCols.SelectAll();
                    FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("98"), MessageBoxIcon.Hand);
                }
                else if (this.grid.CellHeight <= 0.0)
                {
                    this.txtHeight.Focus();
                    this.txtHeight.SelectAll();
                    FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("99"), this.txtHeight.Text) + Localizer2.GetLocalizedString("100"), MessageBoxIcon.Hand);
                }
                else if (this.grid.CellWidth <= 0.0)
                {
                    this.txtWidth.Focus();
                    this.txtWidth.SelectAll();
                    FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("99"), this.txtWidth.Text) + Localizer2.GetLocalizedString("100"), MessageBoxIcon.Hand);
                }
                else
                {
                    // A missing layer type falls back to index 0 (points) before the cell count
                    // and shape type are worked out.
                    if (this.cmbLayerType.SelectedIndex < 0)
                        this.cmbLayerType.SelectedIndex = 0;
                    if (!this.ConfirmLargeGrid())
                        return;
                    if (!this.CreateGridLayer())
                        return;
                    this.Close();
                }
            }
            catch (Exception ex)
            {
                AppHelpers.ShowErrorDialog(ex, (string) null);
            }
        }

        /// <summary>
        /// Returns true straight away for up to 1,000,000 cells, where the count depends on the
        /// layer type. Above that, it shows a task dialog with button 2 as the default and proceeds
        /// only if button 1 is chosen.
        /// </summary>
        private bool ConfirmLargeGrid()
        {
            int totalCellCount = this.grid.GetCellCount(this.cmbLayerType.SelectedIndex);
            if (totalCellCount <= 1000000)
                return true;
            TaskDialog taskDialog = new TaskDialog((Form) this);
            string str1 = Localizer2.GetLocalizedString("10059");
            taskDialog.AddCommandButton(1, null, Localizer2.GetLocalizedString("604"), str1);
            string str2 = Localizer2.GetLocalizedString("10060");
            taskDialog.AddCommandButton(2, null, Localizer2.GetLocalizedString("32"), str2);
            string str3 = this.GetLargeGridMessage(totalCellCount);
            string str4 = string.Format(Localizer2.GetLocalizedString("10061"), (object) this.GetLayerTypeName());
            taskDialog.ShowTaskDialog(this.Text, str4, str3, TaskDialogButtons.None, 2);
            return taskDialog.GetSelectedButton() == 1;
        }

        /// <summary>
        /// The count is formatted with group separators, for example 2500000 becomes 2,500,000 in
        /// an English culture. An extra paragraph is added when FilledOptionEnabled is off.
        /// </summary>
        private string GetLargeGridMessage(int cellCount)
        {
            string q = string.Format(Localizer2.GetLocalizedString("10062"), (object) cellCount.ToString("N0"), (object) this.GetLayerTypeName());
            if (!FormMain.FilledOptionEnabled)
                q = q + AppConstants.WordSpacing() + "<br/><br/>" + Localizer2.GetLocalizedString("10063");
            return q;
        }

        /// <summary>
        /// Lowercased name for the selected type: index 0, index 1, or any other value, including
        /// -1.
        /// </summary>
        private string GetLayerTypeName() => (this.cmbLayerType.SelectedIndex == 0 ? Localizer2.GetLocalizedString("684") : (this.cmbLayerType.SelectedIndex == 1 ? Localizer2.GetLocalizedString("683") : Localizer2.GetLocalizedString("685"))).ToLower();

        /// <summary>
        /// Returns false, so the dialog stays open, if the new layer dialog is declined or the
        /// import or the lookup fails. The layer is fetched back from the viewer by name after the
        /// import, and the shapes are added to that instance. The view zooms to the new layer only
        /// if the viewer was empty beforehand.
        /// </summary>
        private bool CreateGridLayer()
        {
            bool flag = this.formMain.Viewer.IsEmpty;
            TGIS_LayerVector layer = new TGIS_LayerVector();
            if (!FormNewLayer.CreateLayer(layer, "Grid " + this.cmbLayerType.Text))
                return false;
            TGIS_ShapeType shapeType = this.GetShapeType();
            layer.DefaultShapeType = shapeType;
            if (!this.formMain.ImportLayerFile(layer, (layer).Path, shapeType, true, true))
                return false;
            layer = (TGIS_LayerVector)this.formMain.Viewer.Get((layer).Name);
            if (layer == null)
                return false;
            if (this.cmbLayerType.SelectedIndex == 2)
                this.grid.BuildCellShapes(layer);
            else if (this.cmbLayerType.SelectedIndex == 1)
                this.grid.AddGridLines(layer);
            else if (this.cmbLayerType.SelectedIndex == 0)
                this.grid.AddGridPoints(layer);
            // The import above wrote the layer empty, so it is written again with its shapes.
            ProjectFile.SaveLayerSafely(layer);
            if (flag)
                this.formMain.Viewer.VisibleExtent = (layer).Extent;
            this.formMain.RefreshViewer();
            this.formMain.RefreshStatusSafe(false);
            return true;
        }

        /// <summary>
        /// Index 1 gives lines and 0 gives points; any other index, including -1, gives polygons.
        /// </summary>
        private TGIS_ShapeType GetShapeType()
        {
            if (this.cmbLayerType.SelectedIndex == 1)
                return TGIS_ShapeType.Arc;
            return this.cmbLayerType.SelectedIndex == 0 ? TGIS_ShapeType.Point : TGIS_ShapeType.Polygon;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
                this.components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout; most of the texts set here are replaced by setText, and the toolbar is
        /// added later by CreateToolbar.
        /// </summary>
        private void InitializeComponent()
        {
            this.grpFilter = new NGroupBox();
            this.lblMaxY = new Label();
            this.txtMaxX = new CaptionTextBox();
            this.lblMinY = new Label();
            this.txtMinX = new CaptionTextBox();
            this.lblMaxX = new Label();
            this.txtMaxY = new CaptionTextBox();
            this.lblMinX = new Label();
            this.txtMinY = new CaptionTextBox();
            this.nGroupBox1 = new NGroupBox();
            this.lblHeight = new Label();
            this.txtHeight = new CaptionTextBox();
            this.lblCols = new Label();
            this.txtCols = new CaptionTextBox();
            this.lblWidth = new Label();
            this.txtWidth = new CaptionTextBox();
            this.lblRows = new Label();
            this.txtRows = new CaptionTextBox();
            this.btnCreate = new NButton();
            this.btnCancel = new NButton();
            this.lblLayerType = new Label();
            this.cmbLayerType = new ComboBoxWithDefaultText();
            this.grpFilter.SuspendLayout();
            this.nGroupBox1.SuspendLayout();
            this.SuspendLayout();
            this.grpFilter.Controls.Add((Control)this.lblMaxY);
            this.grpFilter.Controls.Add((Control)this.txtMaxX);
            this.grpFilter.Controls.Add((Control)this.lblMinY);
            this.grpFilter.Controls.Add((Control)this.txtMinX);
            this.grpFilter.Controls.Add((Control)this.lblMaxX);
            this.grpFilter.Controls.Add((Control)this.txtMaxY);
            this.grpFilter.Controls.Add((Control)this.lblMinX);
            this.grpFilter.Controls.Add((Control)this.txtMinY);
            this.grpFilter.FlatStyle = FlatStyle.System;
            this.grpFilter.ImageIndex = 0;
            this.grpFilter.Location = new Point(12, 49);
            this.grpFilter.Name = "grpFilter";
            this.grpFilter.Size = new Size(471, 123);
            this.grpFilter.TabIndex = 1;
            this.grpFilter.TabStop = false;
            this.grpFilter.Text = "Extent";
            this.lblMaxY.AutoSize = true;
            this.lblMaxY.Location = new Point(245, 56);
            this.lblMaxY.Name = "lblMaxY";
            this.lblMaxY.Size = new Size(100, 13);
            this.lblMaxY.TabIndex = 79;
            this.lblMaxY.Text = "Maximum longitude:";
            this.txtMaxX.Caption = null;
            this.txtMaxX.SetPasteFilterEnabled(false);
            this.txtMaxX.Location = new Point(110, 54);
            this.txtMaxX.Name = "txtMaxX";
            this.txtMaxX.Size = new Size(98, 18);
            this.txtMaxX.TabIndex = 2;
            this.lblMinY.AutoSize = true;
            this.lblMinY.Location = new Point(245, 28);
            this.lblMinY.Name = "lblMinY";
            this.lblMinY.Size = new Size(97, 13);
            this.lblMinY.TabIndex = 77;
            this.lblMinY.Text = "Minimum longitude:";
            this.txtMinX.Caption = null;
            this.txtMinX.SetPasteFilterEnabled(false);
            this.txtMinX.Location = new Point(110, 26);
            this.txtMinX.Name = "txtMinX";
            this.txtMinX.Size = new Size(98, 18);
            this.txtMinX.TabIndex = 1;
            this.lblMaxX.AutoSize = true;
            this.lblMaxX.Location = new Point(6, 56);
            this.lblMaxX.Name = "lblMaxX";
            this.lblMaxX.Size = new Size(91, 13);
            this.lblMaxX.TabIndex = 75;
            this.lblMaxX.Text = "Maximum latitude:";
            this.txtMaxY.Caption = null;
            this.txtMaxY.SetPasteFilterEnabled(false);
            this.txtMaxY.Location = new Point(355, 54);
            this.txtMaxY.Name = "txtMaxY";
            this.txtMaxY.Size = new Size(98, 18);
            this.txtMaxY.TabIndex = 4;
            this.lblMinX.AutoSize = true;
            this.lblMinX.Location = new Point(6, 28);
            this.lblMinX.Name = "lblMinX";
            this.lblMinX.Size = new Size(88, 13);
            this.lblMinX.TabIndex = 73;
            this.lblMinX.Text = "Minimum latitude:";
            this.txtMinY.Caption = null;
            this.txtMinY.SetPasteFilterEnabled(false);
            this.txtMinY.Location = new Point(355, 26);
            this.txtMinY.Name = "txtMinY";
            this.txtMinY.Size = new Size(98, 18);
            this.txtMinY.TabIndex = 3;
            this.nGroupBox1.Controls.Add((Control)this.lblHeight);
            this.nGroupBox1.Controls.Add((Control)this.txtHeight);
            this.nGroupBox1.Controls.Add((Control)this.lblCols);
            this.nGroupBox1.Controls.Add((Control)this.txtCols);
            this.nGroupBox1.Controls.Add((Control)this.lblWidth);
            this.nGroupBox1.Controls.Add((Control)this.txtWidth);
            this.nGroupBox1.Controls.Add((Control)this.lblRows);
            this.nGroupBox1.Controls.Add((Control)this.txtRows);
            this.nGroupBox1.FlatStyle = FlatStyle.System;
            this.nGroupBox1.ImageIndex = 0;
            this.nGroupBox1.Location = new Point(12, 178);
            this.nGroupBox1.Name = "nGroupBox1";
            this.nGroupBox1.Size = new Size(471, 88);
            this.nGroupBox1.TabIndex = 5;
            this.nGroupBox1.TabStop = false;
            this.nGroupBox1.Text = "Grid size";
            this.lblHeight.AutoSize = true;
            this.lblHeight.Location = new Point(245, 28);
            this.lblHeight.Name = "lblHeight";
            this.lblHeight.Size = new Size(65, 13);
            this.lblHeight.TabIndex = 79;
            this.lblHeight.Text = "place holder";
            this.txtHeight.Caption = null;
            this.txtHeight.SetPasteFilterEnabled(false);
            this.txtHeight.Location = new Point(355, 26);
            this.txtHeight.Name = "txtHeight";
            this.txtHeight.Size = new Size(98, 18);
            this.txtHeight.TabIndex = 8;
            this.lblCols.AutoSize = true;
            this.lblCols.Location = new Point(6, 56);
            this.lblCols.Name = "lblCols";
            this.lblCols.Size = new Size(50, 13);
            this.lblCols.TabIndex = 77;
            this.lblCols.Text = "Columns:";
            this.txtCols.Caption = null;
            this.txtCols.SetPasteFilterEnabled(false);
            this.txtCols.Location = new Point(110, 54);
            this.txtCols.Name = "txtCols";
            this.txtCols.Size = new Size(98, 18);
            this.txtCols.TabIndex = 7;
            this.lblWidth.AutoSize = true;
            this.lblWidth.Location = new Point(245, 56);
            this.lblWidth.Name = "lblWidth";
            this.lblWidth.Size = new Size(65, 13);
            this.lblWidth.TabIndex = 75;
            this.lblWidth.Text = "place holder";
            this.txtWidth.Caption = null;
            this.txtWidth.SetPasteFilterEnabled(false);
            this.txtWidth.Location = new Point(355, 54);
            this.txtWidth.Name = "txtWidth";
            this.txtWidth.Size = new Size(98, 18);
            this.txtWidth.TabIndex = 9;
            this.lblRows.AutoSize = true;
            this.lblRows.Location = new Point(6, 28);
            this.lblRows.Name = "lblRows";
            this.lblRows.Size = new Size(37, 13);
            this.lblRows.TabIndex = 73;
            this.lblRows.Text = "Rows:";
            this.txtRows.Caption = null;
            this.txtRows.SetPasteFilterEnabled(false);
            this.txtRows.Location = new Point(110, 26);
            this.txtRows.Name = "txtRows";
            this.txtRows.Size = new Size(98, 18);
            this.txtRows.TabIndex = 6;
            this.btnCreate.Location = new Point(289, 272);
            this.btnCreate.Name = "btnCreate";
            this.btnCreate.Size = new Size(113, 23);
            this.btnCreate.TabIndex = 11;
            this.btnCreate.Text = "Create grid layer";
            this.btnCreate.UseVisualStyleBackColor = false;
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(408, 272);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.TabIndex = 12;
            this.btnCancel.Text = "&Cancel";
            this.btnCancel.UseVisualStyleBackColor = false;
            this.lblLayerType.AutoSize = true;
            this.lblLayerType.Location = new Point(18, 20);
            this.lblLayerType.Name = "lblLayerType";
            this.lblLayerType.Size = new Size(37, 13);
            this.lblLayerType.TabIndex = 81;
            this.lblLayerType.Text = "Rows:";
            this.cmbLayerType.DefaultText = (string)null;
            this.cmbLayerType.ListProperties.CheckBoxDataMember = "";
            this.cmbLayerType.ListProperties.DataSource = (object)null;
            this.cmbLayerType.ListProperties.DisplayMember = "";
            this.cmbLayerType.Location = new Point(122, 18);
            this.cmbLayerType.Name = "cmbLayerType";
            this.cmbLayerType.Size = new Size(98, 21);
            this.cmbLayerType.TabIndex = 0;
            this.AutoScaleDimensions = new SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(495, 307);
            this.Controls.Add((Control)this.lblLayerType);
            this.Controls.Add((Control)this.cmbLayerType);
            this.Controls.Add((Control)this.btnCreate);
            this.Controls.Add((Control)this.btnCancel);
            this.Controls.Add((Control)this.nGroupBox1);
            this.Controls.Add((Control)this.grpFilter);
            this.Name = nameof(FormCreateGrid);
            this.grpFilter.ResumeLayout(false);
            this.grpFilter.PerformLayout();
            this.nGroupBox1.ResumeLayout(false);
            this.nGroupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}

/*
 * Samples a DEM grid layer at each feature of a chosen vector layer and compares the values with,
 * or writes them into, a numeric attribute. The user picks a DEM, a layer, an attribute and an
 * offset. The first Analyze click calls computeElevations(false) to fill a five-column results
 * grid keyed by shape id, and a second click writes that grid's DEM column back through
 * applyElevations. Apply instead calls computeElevations(true), which writes values directly and
 * then closes the dialog. Grid selections are mirrored onto the map, and the last choices are kept
 * in static fields for the next time the dialog opens.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

using Nevron.UI;
using Nevron.UI.WinForm.Controls;

using PCSWMM.Utility;

using TatukGIS.NDK;

namespace PCSWMM
{
    public class FormDEMelev : HelpAwareForm
    {
        /// <summary>
        /// These static fields outlive each dialog instance for the rest of the process:
        /// FormDEMelev_FormClosing saves the combo and offset text into them, and restoreState puts
        /// them back when the next dialog loads.
        /// </summary>
        private static string previousDem = null;       // previous DEM
        private static string previousPoints = null;    // previous points
        private static string previousElevAttr = null;  // previous elevation
        /// <summary>
        /// Starts as "0" so that the first dialog shows a zero offset, which ParseDoubleOrZero
        /// turns into 0.0.
        /// </summary>
        private static string previousOffset = "0";

        private const int STATUS_UNKNOWN = 0;
        private const int STATUS_WORKING = 1;
        private const int STATUS_COMPLETE = 2;
        private const int STATUS_CANCELLED = 3;
        private const int STATUS_INVALID = 4;
        /// <summary>
        /// Set by the caller before the form loads. When it is not empty, restoreState shows this
        /// layer in place of the remembered one, and ticks "selected only" if that layer has a
        /// selection.
        /// </summary>
        internal string PreferredPointLayer = null;
        internal string PreferredElevAttr = null;        // Preselected attribute
        /// <summary>
        /// Set by computeElevations from IsKnownLayerName. It picks the "updated" rather than the
        /// "values" wording for the results label, the report and the post-apply message.
        /// </summary>
        private bool surfaceRimElevChecked = false;
        /// <summary>
        /// Raised by grid_SelectedIndexChanged and cleared by syncSelection. Map syncing therefore
        /// waits until the mouse or key action that changed the selection has finished, and then
        /// runs once.
        /// </summary>
        private bool selectionIsSynched = false;
        private FormMain formMain;
        /// <summary>
        /// Resolved again from cmbPoints in each syncSelection call, before shapeFromGridItem reads
        /// it.
        /// </summary>
        private TGIS_LayerVector pointsLayer = null;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private Panel pnlMain;
        private Label lblTitle;
        private Label lblNote;
        private NCheckBox chkSelectedOnly;
        private ItemGridControl cmbDEM;
        private Label lblDEM;
        private NButton btnReport;
        private NButton btnCopy;
        private Panel pnlResults;
        private NListView grid;
        private NCheckBox chkCenterSelection;
        private Label lblResults;
        private NButton btnCancel;
        private NButton btnAnalyze;
        private ItemGridControl cmbElevAttr;
        private Label lblElevAttr;
        private StyledToolbar barDEM;
        private NCommand optionsPopupCommand;
        private ItemGridControl cmbPoints;
        private Label lblPoints;
        private NButton btnApply;
        private CaptionTextBox txtOffset;
        private Label lblOffset;

        public FormDEMelev(FormMain mainForm)
        {
            #region Set up form

            // Index of the help page that HelpAwareForm opens for this dialog.
            this.HelpTopic = 77;

            // Required for Windows Form Designer support
            InitializeComponent();

            // Set our text strings (translate)
            this.setText();

            // Misc
            this.formMain = mainForm;
            // For Chinese the title font is rebuilt as bold from the form's own font name and
            // size.
            this.Owner = (Form)mainForm;
			if ( Localizer2.GetLanguage() == Localizer2.Languages.Chinese ) {
				Font fontBold = new Font( Font.Name, Font.Size, FontStyle.Bold );
                lblTitle.Font = fontBold;
            }
			// Registers Analyze and Cancel as the dialog's accept and cancel buttons. The client
			// area is then cut to 12 px past the Cancel button's right and bottom edges, hiding
			// the results panel, which the designer places further right.
			AppHelpers.ConfigureDialog( this, this.btnAnalyze, this.btnCancel, FormMain.CloseDialog );
            this.ClientSize = new Size( this.btnCancel.Bounds.Right + 12, this.btnCancel.Bounds.Bottom + 12 );

            this.attachEventHandlers();

            #endregion
        }
		/// <summary>
		/// Set up the text strings for translation
		/// </summary>
		protected override void setText()
		{
			this.lblPoints.Text = Localizer2.GetLocalizedString( "6626" ); // point layer
			this.lblElevAttr.Text = Localizer2.GetLocalizedString( "6627" ); // DEM elevation attribute
			this.lblDEM.Text = Localizer2.GetLocalizedString( "1708" ) + AppConstants.ColonSeparator(); // DEM layer

			this.btnReport.Text = Localizer2.GetLocalizedString( "1360" ); 
			this.btnCopy.Text = Localizer2.GetLocalizedString( "451" ); 
			this.lblResults.Text = Localizer2.GetLocalizedString( "990" );
            this.btnCancel.Text = Localizer2.GetLocalizedString( "3" );
			this.btnAnalyze.Text = Localizer2.GetLocalizedString( "6406" );
            this.btnApply.Text = Localizer2.GetLocalizedString( "31" );
            
			this.Text = this.lblTitle.Text = Localizer2.GetLocalizedString( "10245" ); // Set DEM elevation

			this.chkSelectedOnly.Text = Localizer2.GetLocalizedString( "1782" );
			this.chkCenterSelection.Text = Localizer2.GetLocalizedString( "1287" ); // Center selection

            this.lblOffset.Text = Localizer2.GetLocalizedString("8317") + AppConstants.ColonSeparator(); // Adjustment
			this.lblNote.Text = Localizer2.GetLocalizedString( "6621" );

			this.optionsPopupCommand.Properties.Text = Localizer2.GetLocalizedString( "218" );
            this.optionsPopupCommand.Properties.TooltipText = Localizer2.GetLocalizedString("1748");
        }
		/// <summary>
		/// Attach event handlers
		/// </summary>
		protected override void attachEventHandlers()
		{
			// Each event is wired once, from the constructor. The Load handler runs the palette,
			// the combo filling and the state restore.
			this.Load += new EventHandler( this.FormDEMelev_Load );

            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
			this.btnAnalyze.Click += new System.EventHandler( this.btnAnalyze_Click );
			this.btnCopy.Click += new EventHandler( this.btnCopy_Click );
			this.btnReport.Click += new EventHandler( this.btnReport_Click );
			this.optionsPopupCommand.Click += new CommandEventHandler( this.optionsPopupCommand_Click );

			this.chkCenterSelection.CheckedChanged += new EventHandler( this.chkCenterSelection_CheckedChanged );

			this.grid.MouseUp += new MouseEventHandler( this.grid_MouseUp );
			this.grid.KeyUp += new KeyEventHandler( this.grid_KeyUp );
            this.grid.SelectedIndexChanged += new System.EventHandler(this.grid_SelectedIndexChanged);
            // Only numeric keystrokes reach the offset box, so computeElevations can parse it with
            // ParseDoubleOrZero.
            this.txtOffset.KeyPress += new KeyPressEventHandler( AppHelpers.HandleNumericKeyPress );

            this.FormClosing += new FormClosingEventHandler( this.FormDEMelev_FormClosing );

            this.btnApply.Click += new EventHandler(this.btnApply_Click);

            // Choosing a point layer refills the attribute combo with that layer's numeric fields,
            // with the RimElev exception enabled.
            this.cmbPoints.SelectedIndexChanged( new EventHandler( cmbPoints_SelectedIndexChanged ) );
        }

        private void FormDEMelev_FormClosing( object sender, FormClosingEventArgs e )
        {
            // The text of each combo is stored, not its index, so the choice is found again by
            // name even if the layer list has changed since.
            previousDem = this.cmbDEM.Text;
            previousPoints = this.cmbPoints.Text;
            previousElevAttr = this.cmbElevAttr.Text;
            previousOffset = this.txtOffset.Text;
        }

        private void FormDEMelev_Load( object sender, EventArgs e )
        {
            // Apply Nevron Control Palette Settings
            NUIManager.ApplyPalette(this);
            this.BackColor = NUIManager.Palette.Control;

            // The combos must be filled before restoreState runs, because DisplayText and
            // SelectedIndex work on items that already exist.
            this.addFormDefaults();
            this.restoreState();
            this.addReportColumns();

			AppHelpers.StyleListView( this.grid );
            // The dialog opens in input mode: the results panel and its Copy and Report buttons
            // stay hidden until an analysis succeeds.
            this.pnlResults.Visible = false;
            this.btnCopy.Visible = false;
            this.btnReport.Visible = false;

			AppHelpers.ResizeCheckAndRadioButtons( this.pnlMain );
			AppHelpers.ResizeCheckAndRadioButtons( this.pnlResults );


            // "Selected only" can only be used when the main form reports an editable layer.
            // computeElevations honours the checkbox only while it is enabled.
            this.chkSelectedOnly.Enabled = this.formMain.IsLayerEditable( );

            return;
        }

        private void addReportColumns()
		{
			string str;
			// Five headers in this order: feature label, original value, DEM value, difference,
			// note. computeElevations fills its sub-items in the same order and later renames
			// columns 1–3.
			string[] array = new string[ 5 ] {
				Localizer2.GetLocalizedString( "6622" ), Localizer2.GetLocalizedString( "6623" ),
				Localizer2.GetLocalizedString( "6624" ), Localizer2.GetLocalizedString( "6625" ),
				Localizer2.GetLocalizedString("240") };

			for ( int i = 0; i < array.Length; ++i ) {
				str = array[ i ];

				this.grid.Columns.Add( "col" + i.ToString( ), str );
				// The label (0) and note (4) columns sort as strings, and the three numeric
				// columns sort numerically.
				if ( i == 0 || i == 4 )
					this.grid.ExtendedColumns.Add( new NHeaderColumnExtendedInfo( this.grid.Columns[ i ],
						ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter,
						ImageTextRelation.Beside, null, new NPadding( 4, 2, 2, 4 ), true, SortMode.String, true ) );
				else
					this.grid.ExtendedColumns.Add( new NHeaderColumnExtendedInfo( this.grid.Columns[ i ],
						ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter,
						ImageTextRelation.Beside, null, new NPadding( 4, 2, 2, 4 ), true, SortMode.Numeric, true ) );
			}
		}

		/// <summary>
		/// Add form defaults
		/// </summary>
		private void addFormDefaults()
		{
			// Walks every layer in the map viewer. Grid layers go to the DEM combo by name, and
			// vector layers with a default point type go to the point combo.
			for ( int i = 0; i < this.formMain.viewerWnd.Items.Count; ++i ) {
				TGIS_Layer layer = this.formMain.viewerWnd.Items[ i ];
				 // Skip database/DSN layers as we can't do a full path search
                if (string.IsNullOrEmpty(layer.Path))
                    continue;

                if (TransectManager2.IsGridLayer(layer))
                    this.cmbDEM.items.AddText(layer.Name);
                else if (layer is TatukGIS.NDK.TGIS_LayerVector)
                {
                    TGIS_LayerVector lyrVctr = (TGIS_LayerVector)layer;
                    // Vector layers that fail this check do not appear in the point combo.
                    if (VectorLayerExtensions.HasDefaultPointType(lyrVctr))
                        this.cmbPoints.LoadLayer(lyrVctr);
                }
			}

			return;
		}
        /// <summary>
        /// Restore the previous selections if available
        /// </summary>
        private void restoreState()
        {
            // The remembered values are applied first, so PreferredPointLayer below can override
            // the point layer.
            txtOffset.Text = previousOffset;
            this.cmbDEM.DisplayText(previousDem);
            this.cmbPoints.DisplayText(previousPoints);
            this.cmbElevAttr.DisplayText(previousElevAttr);

            if (!string.IsNullOrEmpty(this.PreferredPointLayer))
            {
                this.cmbPoints.DisplayText(this.PreferredPointLayer);
                TGIS_LayerVector wshl = this.formMain.viewerWnd.Get(this.PreferredPointLayer) as TGIS_LayerVector;
                if (wshl != null && AppHelpers.HasSelectedShapes(wshl))
                    this.chkSelectedOnly.Checked = true;
            }

            // If no remembered DEM matched, the first DEM in the list is selected so that an
            // analysis has a grid to use.
            if (this.cmbDEM.items.GetCount() > 0 && this.cmbDEM.SelectedIndex() < 0)
                this.cmbDEM.SelectedIndex(0);

            if (this.cmbElevAttr.items.GetCount() > 0 && PreferredElevAttr != null)
            {
                int i;
                // Looks up PreferredElevAttr by case-insensitive, trimmed text. For example, with
                // items [Elevation, RimElev] and the preference " rimelev ", the loop stops at i =
                // 1. With no match, i ends at the item count and falls back to 0.
                for (i = 0; i < this.cmbElevAttr.items.GetCount(); ++i)
                {
                    if (AppHelpers.EqualsIgnoreCaseTrimmed(this.cmbElevAttr.items.GetItem(i).GetText(), this.PreferredElevAttr))
                        break;
                }

                if (i >= this.cmbElevAttr.items.GetCount())
                    i = 0;

                this.cmbElevAttr.SelectedIndex(i);
            }
        }

        private void cmbPoints_SelectedIndexChanged( object sender, EventArgs e )
        {
            FillAttributeCombo( this.cmbPoints.Text, this.cmbElevAttr, true, true);
        }

        /// <summary>
        /// Populate the 'Elevation Property / Drainage Area Property' combo box
        /// with the available shapefile fields
        /// </summary>
        /// <param name="vstrLayerName"></param>
        /// <param name="cmb"></param>
        internal static void FillAttributeCombo( string vstrLayerName, ItemGridControl cmb, bool onlyDoubles, bool excludeResults = false)
        {
            FormMain formMain = AppContext.MainForm;
            cmb.items.Clear();
            try
            {
                TGIS_LayerVector l = (TGIS_LayerVector)formMain.viewerWnd.Get(vstrLayerName);
                // An unknown layer name leaves the combo empty.
                if (l == null)
                    return;

                Dictionary<string, string> names = formMain.GetVisibleFieldMap(l);
                LayerFieldConfig flds = VectorLayerExtensions.GetOrCreateLayerWrapper(l);
                foreach (KeyValuePair<string, string> kvp in names)
                {
                    if ( onlyDoubles)
                    {
                        // With onlyDoubles, a field is skipped when it can't be found, when it is
                        // a results field, or when it is an expression field. The one exception:
                        // with excludeResults set, an expression field named "RimElev" is kept.
                        PCSWMM.LyrProp.TField fld = flds.FindFieldAny(kvp.Value);
                        if (fld != null && fld.IsExpression && (!excludeResults || fld.Name != "RimElev")
                            || (fld == null || fld.IsResults))
                            continue;
                    }

                    // Each item keeps its ColumnInfo2 (field name plus display key).
                    // FormSelect.GetSelectedAttributeName later reads the field name back from the
                    // selected item.
                    ColumnInfo2 at = new( kvp.Value, kvp.Key, TGIS_FieldType.Float, 3);
                    ListItem listItem = new( at);
                    listItem.SetText( at.caption );
                    cmb.items.AddItem( listItem );
                }

                if (cmb.items.GetCount() > 0)
                    cmb.SelectedIndex(0);
                else
                    cmb.SelectedIndex(-1);
            }
            catch (Exception ex)
            {
                // Any failure while reading the layer, including a failed cast when the layer is
                // not a vector layer, ends in an error dialog and leaves whatever items were
                // already added.
                AppHelpers.ShowErrorDialog( ex, null );
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void btnAnalyze_Click( object sender, EventArgs e )
        {
            try
            {
                AppHelpers.ShowWaitCursor();

                // The button text acts as the mode flag. After a successful analysis it is set to
                // AppConstants.ErrorDialogTitle, so a click with that text writes the grid values
                // instead of analysing again.
                if ( this.btnAnalyze.Text == AppConstants.ErrorDialogTitle ) {
                    // Values are written only when the shape editor is neither open nor busy.
                    // Otherwise the editor is closed and the user has to click again.
                    if (!formMain.GetShapeEditor().IsOpen() && !formMain.GetShapeEditor().IsBusy())
                    {
                        applyElevations();
                        this.btnAnalyze.Enabled = false;
                        // After applying, Analyze is disabled and Cancel is relabelled, leaving
                        // closing the dialog as the next step.
                        this.btnCancel.Text = AppConstants.WarningDialogTitle;
                    }
                    else
                        formMain.GetShapeEditor().CloseEditor();
                }
                else {  // Analyze selected surface
                    // Validation failures and errors have already been reported inside
                    // computeElevations, so a false result just leaves the input panel in place.
                    if (!this.computeElevations(false))
                        return;

					this.pnlResults.BringToFront();
					this.pnlResults.Location = AppHelpers.ScalePoint(15, 10);
					// Lays out Report, Analyze and Cancel left to right with 6 px gaps, then sizes
					// the client area 12 px past Cancel.
					int x = btnReport.Bounds.Right + 6;
					this.btnAnalyze.Location = new Point(x, this.btnReport.Location.Y);
					x = btnAnalyze.Bounds.Right + 6;
					this.btnCancel.Location = new Point(x, this.btnReport.Location.Y);
					this.ClientSize = new Size( this.btnCancel.Bounds.Right + 12, this.btnCancel.Bounds.Bottom + 12 );
 
                    this.pnlResults.Visible = true;
                    this.btnCopy.Visible = true;
                    this.btnReport.Visible = true;
                    this.pnlMain.Visible = false;
                    this.Refresh( );

                    this.btnAnalyze.Text = AppConstants.ErrorDialogTitle;
					// Centres the resized dialog in the primary screen's working area. For
					// example, a 1920-wide area and an 800-wide form give x = (1920 − 800) / 2 =
					// 560.
					x = (Screen.PrimaryScreen.WorkingArea.Width - this.Width) / 2;
					int y = ( Screen.PrimaryScreen.WorkingArea.Height - this.Height) / 2;
					this.Location = new Point(x, y);

                    if (this.grid.Items.Count > 0)
                    {
                        if (this.surfaceRimElevChecked)
                            this.lblResults.Text = string.Format(Localizer2.GetLocalizedString("6628"), this.grid.Items.Count, this.cmbElevAttr.Text); // {0:n0} {1} updated
                        else
                            this.lblResults.Text = string.Format(Localizer2.GetLocalizedString("6629"), this.grid.Items.Count, this.cmbElevAttr.Text); // {0:n0} {1} values
                    }
                    else
                    {
                        // No rows means no sampled features, so there is nothing to apply. Analyze
                        // is disabled and only closing remains.
                        this.lblResults.Text = null;
                        this.btnCancel.Text = AppConstants.WarningDialogTitle;
                        this.btnAnalyze.Enabled = false;
                    }
                }
            }
            catch (Exception x)
            {
                FormMessage.ShowTextWithCaptionAndIcon( x.Message, this.Text, MessageBoxIcon.Hand );
            }
            finally
            {
                AppHelpers.ResetCursor();
            }
        }

        private void btnCopy_Click(object sender, System.EventArgs e)
        {
            int x, y;
            StringBuilder sb = new();
            string str = null;

            // An open shape editor is closed, and nothing is copied on this click.
            if (formMain.GetShapeEditor().IsOpen())
            {
                formMain.GetShapeEditor().CloseEditor();
                return;
            }
           
            // Builds tab-separated text: one header line of the column captions, then one line per
            // row with every sub-item, so it pastes as a table into a spreadsheet.
            for (x = 0; x < this.grid.Columns.Count; x++)
            {
                if (x == 0)
                    str = this.grid.Columns[x].Text;
                else
                    str = str + '\t' + this.grid.Columns[x].Text;
            }
            sb.AppendLine(str);

            for (x = 0; x < this.grid.Items.Count; x++)
            {
                for (y = 0; y < this.grid.Items[x].SubItems.Count; y++)
                {
                    if (y == 0)
                        str = this.grid.Items[x].SubItems[y].Text;
                    else
                        str = str + '\t' + this.grid.Items[x].SubItems[y].Text;
                }
                sb.AppendLine(str);
            }

            str = sb.ToString();

            Clipboard.SetText(str);

            this.grid.Focus();
        }

        private void btnReport_Click(object sender, System.EventArgs e)
        {
            if (formMain.GetShapeEditor().IsOpen())
            {
                formMain.GetShapeEditor().CloseEditor();
                return;
            }

            // The grid regains focus afterwards, so keyboard selection and map syncing keep
            // working.
            this.report();

            this.grid.Focus();
        }

        private void optionsPopupCommand_Click( object sender, CommandEventArgs e )
        {
            // A browsed grid file is added as a new DEM entry and selected as the last item, which
            // may hold a path rather than a layer name.
            if ( FormFloodTransect.BrowseDemLayer( out string str ) ) {
                this.cmbDEM.items.AddText( str );
                this.cmbDEM.SelectedIndex( this.cmbDEM.items.GetCount() - 1);
            }
        }

        private void chkCenterSelection_CheckedChanged( object sender, EventArgs e )
        {
            // Turn on center selection if the checkbox is checked
            if ( this.chkCenterSelection.Checked ) {
                // Checking the box zooms the map at once. From then on syncSelection passes the
                // box state to ShapeSelection to centre on selected rows.
                this.formMain.ZoomToLayers( true );
            }

            this.grid.Focus();
        }

        // In order to sync selection (grid and map) it's needed to specify which event to be handled (grid_KeyUp or grid_MouseUp)
        private void grid_MouseUp(object sender, MouseEventArgs e)
        {
            // Sync the selection between map and grid when the grid selection has changed
            if (this.selectionIsSynched)
                this.syncSelection();
        }

        private void grid_KeyUp(object sender, KeyEventArgs e)
        {
            // Sync the selection between map and grid when the grid selection has changed
            if (this.selectionIsSynched)
                this.syncSelection();
        }

        private void grid_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            this.selectionIsSynched = true;
        }

        /// <summary>
        /// Row tags hold the shape id stored by computeElevations. pointsLayer must already be set,
        /// which syncSelection does before ProcessSelectedShapes calls this method.
        /// </summary>
        private TGIS_Shape shapeFromGridItem(ListViewItem item)
        {
            long oid = (long)item.Tag;
            return pointsLayer.GetShape(oid);
        }

        private void syncSelection()
        {
            // Clearing the flag first means repeated mouse-up or key-up events don't sync again
            // until the grid selection changes.
            this.selectionIsSynched = false;
            this.pointsLayer = (TGIS_LayerVector)this.formMain.viewerWnd.Get(this.cmbPoints.Text);
            ShapeSelection selection = new(this.grid, this.chkCenterSelection.Checked, false, null);
            selection.ProcessSelectedShapes(shapeFromGridItem, this.pointsLayer, null);
            this.Refresh();
        }

        /// <summary>
        /// View the results as a report
        /// </summary>
        private void report()
        {
            string str;
            int x, y;
            StringBuilder stringBuilder = new();

            try
            {
                stringBuilder.AppendLine(AppHelpers.BuildCopyrightLine(this.Text, this.formMain.appInfo.ProductName));

                if (this.surfaceRimElevChecked)
                    str = string.Format(Localizer2.GetLocalizedString("6632"), this.grid.Items.Count, this.cmbElevAttr.Text); // {0:n0} {1} updated
                else
                    str = string.Format(Localizer2.GetLocalizedString("6633"), this.grid.Items.Count, this.cmbElevAttr.Text); // {0:n0} {1} values;

                stringBuilder.AppendLine(str);
                stringBuilder.AppendLine();

                if (this.grid.Items.Count > 0)
                {
                    str = "";

                    for (x = 0; x < this.grid.Columns.Count; x++)
                    {
                        if (x == 0)
                            str = this.grid.Columns[x].Text;
                        else
                            str = str + '\t' + this.grid.Columns[x].Text;
                    }
                    stringBuilder.AppendLine(str);

                    for (x = 0; x < this.grid.Items.Count; x++)
                    {
                        // The row loop reads as many sub-items as there are columns. Every row
                        // added by computeElevations has one sub-item per column (five).
                        str = AppHelpers.PadWithSpaces(10, this.grid.Items[x].SubItems[0].Text);
                        for (y = 1; y < this.grid.Columns.Count; y++)
                            str = str + '\t' + AppHelpers.PadWithSpaces(10, this.grid.Items[x].SubItems[y].Text);
                        stringBuilder.AppendLine(str);
                    }
                }

                string t = stringBuilder.ToString();

                // The report goes to the main form's log under the "assign elevations" title, not
                // to a file.
                this.formMain.WriteLogMessage(t, Localizer2.GetLocalizedString("6634")); // Assign Elevations to Selected Objects
            }
            catch (Exception e)
            {
                AppHelpers.ShowErrorDialog( e, null );
            }
        }

        /// <summary>
        /// Assign the elevations to the selected links/nodes
        /// </summary>
        private void applyElevations()
        {
            TGIS_Shape shpEdited;
            string hashkey;
            long shpIndex;

            // Writes each grid row's DEM column (sub-item 2) into the chosen field. For a "no
            // data" row that column holds the original value, so the field ends with the same
            // value as before.
            string fldName = FormSelect.GetSelectedAttributeName(this.cmbElevAttr);
            TGIS_LayerVector featureLayer = ( TGIS_LayerVector ) this.formMain.viewerWnd.Get( this.cmbPoints.Text );
            int intLayerIndex = this.formMain.GetLayerNameIndex( featureLayer.Name );
            // Whether this layer type is enabled decides the status refresh mode, and whether
            // slopes are recomputed after InvertElev changes.
            bool invertElev = this.formMain.IsLayerTypeEnabled( intLayerIndex );

            // Cache our list of fields in the dialog for speed when editing
            List<PCSWMM.LyrProp.TField> fields = LayerFieldConfig.GetFieldsByAttribute(featureLayer, fldName);

            for ( int i = 0; i < this.grid.Items.Count; i++ ) {
                shpIndex = (long)this.grid.Items[ i ].Tag;
                shpEdited = featureLayer.GetShape( shpIndex );
                // GetShape returns the stored shape; MakeEditable gives the copy the attribute
                // write is made on.
                shpEdited = shpEdited.MakeEditable();
                hashkey = this.grid.Items[ i ].SubItems[ 2 ].Text;
                formMain.SetShapeAttribute(shpEdited, fldName, hashkey, false, fields, false);
            }

            // Called once after all rows are written, not once per shape.
            formMain.AddFieldExpression( featureLayer, fldName);
            if ( invertElev ) {
                this.formMain.RefreshStatusSafe( true);

                if (AppHelpers.EqualsIgnoreCaseTrimmed(fldName, "InvertElev"))
                    this.formMain.ComputeAllSlopes( );
            }
            else
                this.formMain.RefreshStatusSafe( false );

            // Map and attribute views are refreshed last, after every value has been set.
            this.formMain.RefreshStableView();
            this.formMain.RefreshAttributesAsync( );
        }

        /// <summary>
        /// Compare the surface elevations to the selected target features
        /// </summary>
        private bool computeElevations(bool setSurfaceValues)
        {
            try {

                // Check DEM
                if (!formMain.GetTransectManager().TryGetGridLayer(this.cmbDEM.Text, out TGIS_LayerPixel highResolutionElevations))
                {
                    FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("6635"), this.Text, MessageBoxIcon.Hand); // Select an elevation grid file
                    this.cmbDEM.Focus();
                    return false;
                }

                // Check feature layer
                TGIS_LayerVector featureLayer = null;
				// A missing or non-vector layer name is swallowed here and reported as "select a
				// point layer" just below.
				if (!string.IsNullOrEmpty(this.cmbPoints.Text))
					try { featureLayer = (TGIS_LayerVector)this.formMain.viewerWnd.Get(this.cmbPoints.Text); } catch { }

                if ( featureLayer == null ) {
                    FormMessage.ShowTextWithCaptionAndIcon( Localizer2.GetLocalizedString( "6636" ), this.Text, MessageBoxIcon.Hand ); // Select a point layer
                    this.cmbPoints.Focus( );
                    return false;
                }

                if ( string.IsNullOrEmpty( this.cmbElevAttr.Text ) ) {
                    FormMessage.ShowTextWithCaptionAndIcon( Localizer2.GetLocalizedString( "6637" ), this.Text, MessageBoxIcon.Hand ); // Select an attribute for the DEM elevations
                    this.cmbElevAttr.Focus( );
                    return false;
                }

                // Determine attribute and where it should go
                double elevationOffset = AppHelpers.ParseDoubleOrZero(this.txtOffset.Text);
                string fldName = FormSelect.GetSelectedAttributeName(this.cmbElevAttr);
                LyrProp.TField fld = LyrProp.TField.FindField(featureLayer, fldName);
                // A formula-driven RimElev on a known SWMM layer first needs the user's consent.
                // Only button 0 continues; any other choice, or a failed ApplyRimElevMode, aborts
                // the run.
                if (this.formMain.IsSwmmEngine() && this.formMain.IsKnownLayerName(featureLayer.Name)
                    && fldName == "RimElev" && fld.IsExpression)
                {
                    LyrProp.TField fldDepth = LyrProp.TField.FindField(featureLayer, "Depth");

                    string k1 = Localizer2.GetLocalizedString("8758"); // {0} is already defined by a formula.\r\n\r\nDo you want to use the DEM {1} elevation values instead?
                    string k2 = Localizer2.GetLocalizedString("8759"); // {0} is already defined by a formula.\r\n\r\nDo you want to use the DEM - {1} elevation values instead?
                    string k3 = Localizer2.GetLocalizedString("8760"); // Save DEM Elevation
                    k3 = string.Format(k3, fld.LongName);

                    TaskDialog taskDialog = new( this.formMain );
                    taskDialog.AddCommandButton(0, PCSWMM.Properties.Resources.greenCheckMark48, Localizer2.GetLocalizedString("604"), string.Format(k1, fld.LongName, fld.LongName));
                    taskDialog.AddCommandButton(1, PCSWMM.Properties.Resources.cancel48, Localizer2.GetLocalizedString("32"), string.Format(k2, fld.LongName, fldDepth.LongName));
                    taskDialog.Display(null, k3, string.Format(Localizer2.GetLocalizedString("6560"), featureLayer.Caption), TaskDialogButtons.None, 0);
                    if (taskDialog.GetSelectedIndex() != 0)
                        return false;

                    if (!FormReplace.ApplyRimElevMode( LevelKind.Option1 ))
                        return false;
                    this.formMain.RefreshAttributesAsync( );
                }

                List<LyrProp.TField> fields = LayerFieldConfig.GetFieldsByAttribute(featureLayer, fldName); // Cache our list of fields in the dialog for speed when editing

                // Determine units
                string units;
                // Units come from the field when it is found, and otherwise from a constant chosen
                // by the project's unit system. Non-empty units are wrapped in brackets, so "m"
                // becomes " (m)".
                if (fld != null)
                    units = fld.Units;
                else if (this.formMain.GetProject().UnitSystem == FieldCatalog.TUnitSystem.SI )
                    units = AppConstants.ApplyLabel;
                else
                    units = AppConstants.CancelLabel;
                if ( !string.IsNullOrEmpty( units ) )
                    units = string.Format( " ({0})", units );

                //Format the listview column headers to name the assigned attribute
                // First column: "Original {0}" Elevation
                string k5 = Localizer2.GetLocalizedString( "9191" );
                // Columns 1 and 2 are rebuilt from their format strings on each call. Column 3
                // keeps its current caption and has the units appended to it.
                this.grid.Columns[ 1 ].Text = string.Format( k5, this.cmbElevAttr.Text) + units;

                // Second column: "DEM {0}" Elevation
                string k6 = Localizer2.GetLocalizedString( "9192" );
                this.grid.Columns[ 2 ].Text = string.Format( k6, this.cmbElevAttr.Text ) + units;

                // Third column: Offset
                this.grid.Columns[ 3 ].Text += units;

                this.surfaceRimElevChecked = this.formMain.IsKnownLayerName(featureLayer.Name);

                List<long> shapes;
                // The selected shapes are used only while "selected only" is both enabled and
                // checked; otherwise every shape in the layer is processed.
                if (this.chkSelectedOnly.Enabled && this.chkSelectedOnly.Checked )
                    shapes = AppHelpers.GetSelectedShapeIds(featureLayer);
                else
                    shapes = AppHelpers.GetAllShapeIds(featureLayer);

                // Select an attribute for identifying nodes because we can't base this solely on the layer type
                string attribute;
				// Finds a field to label each shape in the grid and the log. The return value is
				// ignored, so attribute may be left unset, and whatever it holds is passed to
				// GetShapeLabel.
				AppHelpers.TryGetNameField( featureLayer, out attribute);

                int cntrUpdateShapes = 0;
                StringBuilder sb = new();

                // Set up our header
                if ( setSurfaceValues ) {
                    // The log header covers every column except the last (note) column, because
                    // the log lines have only four fields.
                    string header = "";
                    for ( int i = 0; i < this.grid.Columns.Count - 1; ++i ) {
                        if ( i == 0 )
                            header = this.grid.Columns[ i ].Text;
                        else
                            header = header + '\t' + this.grid.Columns[ i ].Text;
                    }
                    sb.AppendLine( header );
                }

                // Old rows are removed before sampling, so the grid only shows this run's shapes.
                this.grid.Items.Clear( );

                // We need to use TatukGIS TGIS_Layer methods to handle projected layers
                TGIS_Point point;
                double elevation;

                ProgressCounter surfaceProgress = new(Localizer2.GetLocalizedString("6638"), shapes.Count, false); // gathering elevation values

                for ( int j = 0; j < shapes.Count; j++ ) {
                    TGIS_Shape shape = featureLayer.GetShape( shapes[ j ] );
                    shape = shape.MakeEditable( );

                    // Get point (vertex) to use as our center location
                    if ( shape.ShapeType == TGIS_ShapeType.Polygon)
                        point = shape.GetPoint( 0, 0 );
                    else
                        point = shape.Centroid( );

                    // A shape whose location gives no pixel value is skipped completely, with no
                    // grid row and no update. The progress counter still advances, so it reaches
                    // shapes.Count.
                    if (VectorLayerExtensions.TryGetPixelValue(highResolutionElevations, point, out elevation))
                    {
                        // Compare the feature's DEM elevation to its current elevation
                        string attrbValue = AppHelpers.GetShapeLabel( shape, attribute );
                        double elevationComputed = Math.Round( elevation, 3 );
                        elevationComputed = elevationComputed + elevationOffset;
                        // Original elevation attribute value
                        string elevationAttrbValue = AppHelpers.GetShapeFieldString( shape, fldName );
                        double currentElevationDEM = Convert.ToDouble( elevationAttrbValue );

                        if ( setSurfaceValues ) {
                            // Values equal to −float.MaxValue are never written. Anything above it
                            // is written, logged with the difference from the old value, and
                            // counted.
                            if ( elevationComputed > -3.4028234663852886e38) {
                                this.formMain.SetShapeAttribute(shape, fldName, elevationComputed, true, fields, false);
                                // Worked example: DEM 101.735 against a stored 100.2 gives a
                                // difference of Math.Round(1.535, 3) = 1.535.
                                double elevationDiff = Math.Round(elevationComputed - currentElevationDEM, 3);
                                string logLine = attrbValue + '\t' + elevationAttrbValue + '\t' + elevationComputed.ToString() + '\t' + elevationDiff.ToString();
                                sb.AppendLine( logLine );
                                ++cntrUpdateShapes;
                            }
                        }
                        else {
                            // Add our report data to the report
                            ListViewItem item = new ( attrbValue );
                            item.SubItems.Add( elevationAttrbValue );
                            // For a −float.MaxValue sample the row repeats the original value in
                            // the DEM column and shows difference 0 with the "no data" note.
                            // applyElevations then writes back an unchanged value.
                            if ( elevationComputed == -3.4028234663852886e38) {
                                item.SubItems.Add(elevationAttrbValue);
                                item.SubItems.Add( "0" );
                                item.SubItems.Add( Localizer2.GetLocalizedString( "6639" ) ); // No data
                            }
                            else {
                                item.SubItems.Add( elevationComputed.ToString( ) );
                                double elevationDiff = Math.Round( elevationComputed - currentElevationDEM, 3 );
                                item.SubItems.Add(elevationDiff.ToString());
                                item.SubItems.Add( "" );
                            }
                            // Store the shape ID as item's Tag
                            item.Tag = shapes[ j ];

                            // Add the row of report data to our grid
                            this.grid.Items.Add( item );
                        }
                    }
                    surfaceProgress.Increment( 0 );
                }

                surfaceProgress.Finish( );

                // The expression, the dialog and the log step run only when at least one shape was
                // written.
                if ( setSurfaceValues && cntrUpdateShapes > 0) {
                    this.formMain.AddFieldExpression( featureLayer, fldName);

                    // Give user a choice to review changes here or not
                    string msgText;
                    if (this.surfaceRimElevChecked)
                        msgText = string.Format(Localizer2.GetLocalizedString("6632"), cntrUpdateShapes, this.cmbElevAttr.Text); // {0:n0} {1} updated
                    else
                        msgText = string.Format(Localizer2.GetLocalizedString("6633"), cntrUpdateShapes, this.cmbElevAttr.Text); // {0:n0} {1} values

                    FormMessage fmMssg = new FormMessage( msgText, this.Text, MessageButtons.YesNo, MessageBoxIcon.Asterisk);
                    fmMssg.SetImage( PCSWMM.Properties.Resources.information );
                    fmMssg.SetYesText( Localizer2.GetLocalizedString( "66" ) );
                    fmMssg.SetCancelText( Localizer2.GetLocalizedString( "1291" ), true );
                    fmMssg.ShowDialog();
                    PCSWMM.Utility.DlgResult dr = FormMessage.LastResult;
                    fmMssg.Dispose();
                    // A No result appends the per-shape lines to the summary and sends it to the
                    // log; other results discard the lines.
                    if (dr == DlgResult.No)
                    {
                        msgText = msgText + "\r\n\r\n" + sb.ToString();
                        this.formMain.WriteLogMessage(msgText, Localizer2.GetLocalizedString("6634")); // Assign Elevations to Selected Objects
                    }
                    sb.Length = 0;

                    // Slopes are recomputed only for InvertElev, and only when that layer type is
                    // enabled.
                    if (AppHelpers.EqualsIgnoreCaseTrimmed(fldName, "InvertElev"))
                    {
                        int intLyrIndx = this.formMain.GetLayerNameIndex(featureLayer.Name);
                        bool isInvert = this.formMain.IsLayerTypeEnabled(intLyrIndx);
                        if (isInvert)
                            this.formMain.ComputeAllSlopes();
                    }
                }

                return true;
            }
            catch ( Exception e ) {
                AppHelpers.ShowErrorDialog( e, null );
            }

            // Reached only after an exception, which has already been shown to the user.
            return false;
        }

        private void btnApply_Click(object sender, EventArgs e)
        {
            // An open or busy shape editor is closed instead, and the user applies again
            // afterwards.
            if (!this.formMain.GetShapeEditor().IsOpen() && !this.formMain.GetShapeEditor().IsBusy())
            {
                try
                {
                    AppHelpers.ShowWaitCursor();

                    // On failure the return still runs the finally block, but skips Close, so the
                    // dialog stays open for the user to correct the inputs.
                    if (!this.computeElevations(true))
						return;

					this.formMain.RefreshStatusSafe(true);
					this.formMain.RefreshStableView();
					this.formMain.RefreshAttributesAsync();
				}
				finally
				{
					AppHelpers.ResetCursor();
				}
				Close();
			}
            else
                this.formMain.GetShapeEditor().CloseEditor();
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Releases designer-created components before the base form is disposed.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if ( disposing && this.components != null )
                this.components.Dispose( );

            base.Dispose( disposing );
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.pnlMain = new System.Windows.Forms.Panel();
            this.txtOffset = new CaptionTextBox();
            this.lblOffset = new System.Windows.Forms.Label();
            this.cmbPoints = new ItemGridControl();
            this.lblPoints = new System.Windows.Forms.Label();
            this.barDEM = new StyledToolbar();
            this.optionsPopupCommand = new Nevron.UI.WinForm.Controls.NCommand();
            this.cmbElevAttr = new ItemGridControl();
            this.lblElevAttr = new System.Windows.Forms.Label();
            this.lblTitle = new System.Windows.Forms.Label();
            this.lblNote = new System.Windows.Forms.Label();
            this.chkSelectedOnly = new Nevron.UI.WinForm.Controls.NCheckBox();
            this.cmbDEM = new ItemGridControl();
            this.lblDEM = new System.Windows.Forms.Label();
            this.btnReport = new Nevron.UI.WinForm.Controls.NButton();
            this.btnCopy = new Nevron.UI.WinForm.Controls.NButton();
            this.pnlResults = new System.Windows.Forms.Panel();
            this.grid = new Nevron.UI.WinForm.Controls.NListView();
            this.chkCenterSelection = new Nevron.UI.WinForm.Controls.NCheckBox();
            this.lblResults = new System.Windows.Forms.Label();
            this.btnCancel = new Nevron.UI.WinForm.Controls.NButton();
            this.btnAnalyze = new Nevron.UI.WinForm.Controls.NButton();
            this.btnApply = new Nevron.UI.WinForm.Controls.NButton();
            this.pnlMain.SuspendLayout();
            this.pnlResults.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlMain
            // 
            this.pnlMain.Controls.Add(this.txtOffset);
            this.pnlMain.Controls.Add(this.lblOffset);
            this.pnlMain.Controls.Add(this.cmbPoints);
            this.pnlMain.Controls.Add(this.lblPoints);
            this.pnlMain.Controls.Add(this.barDEM);
            this.pnlMain.Controls.Add(this.cmbElevAttr);
            this.pnlMain.Controls.Add(this.lblElevAttr);
            this.pnlMain.Controls.Add(this.lblTitle);
            this.pnlMain.Controls.Add(this.lblNote);
            this.pnlMain.Controls.Add(this.chkSelectedOnly);
            this.pnlMain.Controls.Add(this.cmbDEM);
            this.pnlMain.Controls.Add(this.lblDEM);
            this.pnlMain.Location = new System.Drawing.Point(0, 0);
            this.pnlMain.Name = "pnlMain";
            this.pnlMain.Size = new System.Drawing.Size(472, 219);
            this.pnlMain.TabIndex = 76;
            // 
            // txtOffset
            // 
            this.txtOffset.Caption = null;
            this.txtOffset.SetPasteFilterEnabled(false);
            this.txtOffset.Location = new System.Drawing.Point(168, 152);
            this.txtOffset.Name = "txtOffset";
            this.txtOffset.Size = new System.Drawing.Size(140, 19);
            this.txtOffset.TabIndex = 5;
            // 
            // lblOffset
            // 
            this.lblOffset.AutoSize = true;
            this.lblOffset.Location = new System.Drawing.Point(25, 154);
            this.lblOffset.Name = "lblOffset";
            this.lblOffset.Size = new System.Drawing.Size(35, 13);
            this.lblOffset.TabIndex = 43;
            this.lblOffset.Text = "Offset";
            // 
            // cmbPoints
            // 
            this.cmbPoints.IsHighlighted(false);
            this.cmbPoints.HighlightColor(System.Drawing.Color.White);
            this.cmbPoints.Caption(null);
            this.cmbPoints.PopupWidth(208);
            this.cmbPoints.IsActive(true);
            this.cmbPoints.Location = new System.Drawing.Point(168, 102);
            this.cmbPoints.Name = "cmbPoints";
            this.cmbPoints.Size = new System.Drawing.Size(208, 19);
            this.cmbPoints.TabIndex = 2;
            // 
            // lblPoints
            // 
            this.lblPoints.AutoSize = true;
            this.lblPoints.Location = new System.Drawing.Point(25, 104);
            this.lblPoints.Name = "lblPoints";
            this.lblPoints.Size = new System.Drawing.Size(59, 13);
            this.lblPoints.TabIndex = 40;
            this.lblPoints.Text = "Point layer:";
            // 
            // barDEM
            // 
            this.barDEM.BackgroundType = Nevron.UI.WinForm.Controls.BackgroundType.SheetMetal;
            this.barDEM.Commands.AddRange(new Nevron.UI.WinForm.Controls.NCommand[] {
            this.optionsPopupCommand});
            this.barDEM.HasGripper = false;
            this.barDEM.Location = new System.Drawing.Point(382, 74);
            this.barDEM.Name = "barDEM";
            this.barDEM.Size = new System.Drawing.Size(26, 26);
            this.barDEM.Tag = "";
            // 
            // optionsPopupCommand
            // 
            this.optionsPopupCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_openProject;
            // 
            // cmbElevAttr
            // 
            this.cmbElevAttr.IsHighlighted(false);
            this.cmbElevAttr.HighlightColor(System.Drawing.Color.White);
            this.cmbElevAttr.Caption(null);
            this.cmbElevAttr.PopupWidth(140);
            this.cmbElevAttr.IsActive(true);
            this.cmbElevAttr.Location = new System.Drawing.Point(168, 127);
            this.cmbElevAttr.Name = "cmbElevAttr";
            this.cmbElevAttr.Size = new System.Drawing.Size(140, 19);
            this.cmbElevAttr.TabIndex = 3;
            // 
            // lblElevAttr
            // 
            this.lblElevAttr.AutoSize = true;
            this.lblElevAttr.Location = new System.Drawing.Point(25, 129);
            this.lblElevAttr.Name = "lblElevAttr";
            this.lblElevAttr.Size = new System.Drawing.Size(121, 13);
            this.lblElevAttr.TabIndex = 38;
            this.lblElevAttr.Text = "DEM elevation attribute:";
            // 
            // lblTitle
            // 
            this.lblTitle.AutoSize = true;
            this.lblTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTitle.Location = new System.Drawing.Point(25, 19);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new System.Drawing.Size(113, 13);
            this.lblTitle.TabIndex = 18;
            this.lblTitle.Text = "Set DEM elevation";
            // 
            // lblNote
            // 
            this.lblNote.AutoSize = true;
            this.lblNote.Location = new System.Drawing.Point(25, 39);
            this.lblNote.Name = "lblNote";
            this.lblNote.Size = new System.Drawing.Size(0, 13);
            this.lblNote.TabIndex = 17;
            // 
            // chkSelectedOnly
            // 
            this.chkSelectedOnly.ButtonProperties.BorderOffset = 2;
            this.chkSelectedOnly.Location = new System.Drawing.Point(28, 182);
            this.chkSelectedOnly.Name = "chkSelectedOnly";
            this.chkSelectedOnly.Size = new System.Drawing.Size(180, 17);
            this.chkSelectedOnly.TabIndex = 6;
            this.chkSelectedOnly.Text = "Selected entities only";
            // 
            // cmbDEM
            // 
            this.cmbDEM.IsHighlighted(false);
            this.cmbDEM.HighlightColor(System.Drawing.Color.White);
            this.cmbDEM.Caption(null);
            this.cmbDEM.PopupWidth(208);
            this.cmbDEM.IsActive(true);
            this.cmbDEM.Location = new System.Drawing.Point(168, 77);
            this.cmbDEM.Name = "cmbDEM";
            this.cmbDEM.Size = new System.Drawing.Size(208, 19);
            this.cmbDEM.TabIndex = 1;
            // 
            // lblDEM
            // 
            this.lblDEM.AutoSize = true;
            this.lblDEM.Location = new System.Drawing.Point(25, 79);
            this.lblDEM.Name = "lblDEM";
            this.lblDEM.Size = new System.Drawing.Size(59, 13);
            this.lblDEM.TabIndex = 36;
            this.lblDEM.Text = "DEM layer:";
            // 
            // btnReport
            // 
            this.btnReport.Location = new System.Drawing.Point(573, 416);
            this.btnReport.Name = "btnReport";
            this.btnReport.Size = new System.Drawing.Size(75, 23);
            this.btnReport.TabIndex = 5;
            this.btnReport.Text = "&Report";
            // 
            // btnCopy
            // 
            this.btnCopy.Location = new System.Drawing.Point(492, 416);
            this.btnCopy.Name = "btnCopy";
            this.btnCopy.Size = new System.Drawing.Size(75, 23);
            this.btnCopy.TabIndex = 4;
            this.btnCopy.Text = "Copy";
            // 
            // pnlResults
            // 
            this.pnlResults.Controls.Add(this.grid);
            this.pnlResults.Controls.Add(this.chkCenterSelection);
            this.pnlResults.Controls.Add(this.lblResults);
            this.pnlResults.Location = new System.Drawing.Point(510, 2);
            this.pnlResults.Name = "pnlResults";
            this.pnlResults.Size = new System.Drawing.Size(800, 395);
            this.pnlResults.TabIndex = 75;
            // 
            // grid
            // 
            this.grid.AlternateRowColorBackColor = System.Drawing.Color.Empty;
            this.grid.AlternateRows = true;
            this.grid.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(245)))), ((int)(((byte)(245)))), ((int)(((byte)(245)))));
            this.grid.ForeColor = System.Drawing.Color.Red;
            this.grid.FullRowSelect = true;
            this.grid.GridLines = true;
            this.grid.HeaderHeight = 32;
            this.grid.HideSelection = false;
            this.grid.Location = new System.Drawing.Point(1, 36);
            this.grid.Name = "grid";
            this.grid.Size = new System.Drawing.Size(797, 357);
            this.grid.TabIndex = 2;
            this.grid.UseCompatibleStateImageBehavior = false;
            this.grid.View = System.Windows.Forms.View.Details;
            // 
            // chkCenterSelection
            // 
            this.chkCenterSelection.ButtonProperties.BorderOffset = 2;
            this.chkCenterSelection.Location = new System.Drawing.Point(693, 9);
            this.chkCenterSelection.Name = "chkCenterSelection";
            this.chkCenterSelection.Size = new System.Drawing.Size(107, 17);
            this.chkCenterSelection.TabIndex = 1;
            this.chkCenterSelection.Text = "Center selection";
            // 
            // lblResults
            // 
            this.lblResults.AutoSize = true;
            this.lblResults.Location = new System.Drawing.Point(3, 2);
            this.lblResults.Name = "lblResults";
            this.lblResults.Size = new System.Drawing.Size(29, 13);
            this.lblResults.TabIndex = 53;
            this.lblResults.Text = "label";
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(382, 225);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 9;
            this.btnCancel.Text = "&Cancel";
            // 
            // btnAnalyze
            // 
            this.btnAnalyze.Location = new System.Drawing.Point(301, 225);
            this.btnAnalyze.Name = "btnAnalyze";
            this.btnAnalyze.Size = new System.Drawing.Size(75, 23);
            this.btnAnalyze.TabIndex = 8;
            this.btnAnalyze.Text = "&Analyze...";
            // 
            // btnApply
            // 
            this.btnApply.Location = new System.Drawing.Point(220, 225);
            this.btnApply.Name = "btnApply";
            this.btnApply.Size = new System.Drawing.Size(75, 23);
            this.btnApply.TabIndex = 7;
            this.btnApply.Text = "Apply";
            // 
            // FormDEMelev
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1332, 466);
            this.Controls.Add(this.btnApply);
            this.Controls.Add(this.pnlMain);
            this.Controls.Add(this.btnReport);
            this.Controls.Add(this.btnCopy);
            this.Controls.Add(this.pnlResults);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnAnalyze);
            this.Name = "FormDEMelev";
            this.Text = "Set DEM Elevation";
            this.pnlMain.ResumeLayout(false);
            this.pnlMain.PerformLayout();
            this.pnlResults.ResumeLayout(false);
            this.pnlResults.PerformLayout();
            this.ResumeLayout(false);

		}
		#endregion
	}
}

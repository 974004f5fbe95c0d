/*
 * Collects the inputs for a watershed delineation run: a DEM raster, an optional burn-in stream
 * (arc) layer, an optional pour point layer and a drainage-area threshold. All of them are written
 * into one static WatershedDelineator that every instance of the form shares. The constructor
 * localizes the texts, adds the extra toolbar commands and sizes the dialog. Load fills the three
 * pickers from the main viewer's layers and restores earlier choices from the shared settings.
 * Delineate checks the DEM and the threshold, stores the layer names and sets projectionChanged to
 * true only on that path before closing, so after the dialog closes the flag tells a confirmed run
 * from any other way out.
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
    public class FormDelineation : HelpAwareForm
    {
        /// <summary>
        /// Static, so it outlives each dialog; it is created lazily in Load, and later openings
        /// reuse whatever an earlier session left in it.
        /// </summary>
        private static WatershedDelineator delineator;

        FormMain formMain;
        NCommand optionsPopupCommand;
        NCommand pageCommandOne;
        NCommand pageCommandTwo;

        IContainer components;

        // DEM
        CaptionTextBox txtThreshold;
        Label lblThreshold;
        StyledToolbar barDEM;        
        NCommand pageCommandThree;

        // Stream
        ItemGridControl cmbStream;
        Label lblStream;
        Label lblTitle;
        Label lblNote;
        ItemGridControl cmbDEM;
        Label lblDEM;
        NButton btnCancel;
        NButton btnDelineate;
        StyledToolbar barStream;
        NCommand editShapeCommand;
        Label lblUnits;
        NButton btnDelete;
        PictureBox picBox;
        StyledToolbar barPourLyr;
        NCommand flagCommand;
        ItemGridControl cmbPourLyr;
        Label lblPourLyr;

        /// <summary>
        /// Returns the shared static settings; it stays null until the first Load of any instance
        /// has run.
        /// </summary>
        internal WatershedDelineator CurrentSettings
        {
            get { return delineator; }
        }

        /// <summary>
        /// Built once per instance and reused in labels, tooltips and the file dialog titles below.
        /// </summary>
        string bufName = Localizer2.GetLocalizedString("8849");
        string strPP = Localizer2.GetLocalizedString("9003");

        public FormDelineation()
        {
            HelpTopic = 94;
            InitializeComponent();
            LayoutHelpers.AlignRightOf(this.barDEM, this.cmbDEM);
            LayoutHelpers.AlignRightOf(this.barStream, this.cmbStream);
            LayoutHelpers.AlignRightOf(this.barPourLyr, this.cmbPourLyr);
            formMain = AppContext.MainForm;

            this.lblTitle.Text = this.Text = Localizer2.GetLocalizedString("8850");
            this.lblNote.Text = Localizer2.GetLocalizedString("8851");

            this.lblDEM.Text = Localizer2.GetLocalizedString("1708") + AppConstants.ColonSeparator();
            this.lblThreshold.Text = Localizer2.GetLocalizedString("8964") + AppConstants.ColonSeparator();

            // A UnitSystem of 0 selects the first units label; any other value, or no open
            // project, selects the second.
            var project = formMain.GetProject();
            if (project != null && project.UnitSystem == 0)
                lblUnits.Text = Localizer2.GetLocalizedString("7995");
            else
                lblUnits.Text = Localizer2.GetLocalizedString("7996");
                        
            this.lblStream.Text = string.Format(Localizer2.GetLocalizedString("6560"), bufName) + AppConstants.ColonSeparator();
            this.btnDelineate.Text = Localizer2.GetLocalizedString("8856");
            this.btnDelete.Text = Localizer2.GetLocalizedString("8857");
            this.btnCancel.Text = Localizer2.GetLocalizedString("3");

            cmbStream.Caption(Localizer2.GetLocalizedString("1730"));
            lblPourLyr.Text = strPP + AppConstants.ColonSeparator();
            cmbPourLyr.Caption(cmbStream.Caption());

            //widen ?
            int w = AppHelpers.MeasureTextWidth(btnDelineate.Text, btnDelineate.Font) + 8;
            // Widens Delineate to fit its localized text plus 8 px and keeps a 6 px gap to Cancel;
            // e.g. text 170 px wide gives w = 178 > 155, so X becomes 598 - 178 - 6 = 414.
            if (w > btnDelineate.Width)
            {
                btnDelineate.Width = w;
                btnDelineate.Location = new Point(btnCancel.Location.X - w - 6, btnCancel.Location.Y);
            }

            //load delin image
            picBox.BackgroundImage = Properties.Resources.Delineation;
            picBox.BackgroundImageLayout = ImageLayout.Center;

            AppHelpers.ConfigureDialog(this, btnDelineate, btnCancel, delegate (Form f) { FormMain.ApplyButtonTheme(f); });

            if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
                lblTitle.Font = new Font(this.Font.Name, this.Font.Size, FontStyle.Bold);

            // TooltipHeading is turned off on each command, so the bold first line of every
            // tooltip comes from this format, followed by the body string.
            const string tipFormat = "<b>{0}</b><br/><br/>";

            // remove stream layer
            optionsPopupCommand = new NCommand();
            // The designer put only editShapeCommand on barStream, so this remove command and the
            // stream widths command below follow it in that order.
            barStream.Commands.Add(optionsPopupCommand);
            optionsPopupCommand.Properties.Text = Localizer2.GetLocalizedString("243");
            optionsPopupCommand.Properties.TooltipHeading = false;
            optionsPopupCommand.Properties.ImageInfo.Image = Properties.Resources._16_remove;
            optionsPopupCommand.Properties.TooltipText = string.Format(tipFormat, optionsPopupCommand.Properties.Text) + Localizer2.GetLocalizedString("8858");
            optionsPopupCommand.Click += new CommandEventHandler(optionsPopupCommand_Click);

            // open stream layer
            editShapeCommand.Properties.Text = Localizer2.GetLocalizedString("218");
            editShapeCommand.Properties.TooltipHeading = false;
            editShapeCommand.Properties.TooltipText = string.Format(tipFormat, editShapeCommand.Properties.Text) + Localizer2.GetLocalizedString("8859");
            editShapeCommand.Click += new CommandEventHandler(editShapeCommand_Click);

            // stream widths
            pageCommandOne = new NCommand();
            barStream.Commands.Add(pageCommandOne);
            pageCommandOne.Properties.Text = Localizer2.GetLocalizedString("9053");
            pageCommandOne.Properties.TooltipHeading = false;
            pageCommandOne.Properties.ImageInfo.Image = Properties.Resources._16_options;
            pageCommandOne.Properties.TooltipText = string.Format(tipFormat, pageCommandOne.Properties.Text) + Localizer2.GetLocalizedString("9054");
            pageCommandOne.Click += new CommandEventHandler(pageCommandOne_Click);

            // remove pour point layer
            pageCommandTwo = new NCommand();
            // The same pattern for barPourLyr: the designer added flagCommand, and the remove
            // command is appended after it.
            barPourLyr.Commands.Add(pageCommandTwo);
            pageCommandTwo.Properties.Text = Localizer2.GetLocalizedString("243");
            pageCommandTwo.Properties.TooltipHeading = false;
            pageCommandTwo.Properties.ImageInfo.Image = Properties.Resources._16_remove;
            pageCommandTwo.Properties.TooltipText = string.Format(tipFormat, pageCommandTwo.Properties.Text) + Localizer2.GetLocalizedString("9055");
            pageCommandTwo.Click += new CommandEventHandler(pageCommandTwo_Click);

            // open pour point layer
            flagCommand.Properties.Text = editShapeCommand.Properties.Text;
            // Reuses the caption assigned to editShapeCommand above, so this must stay after that
            // assignment.
            flagCommand.Properties.TooltipHeading = false;
            flagCommand.Click += new CommandEventHandler(flagCommand_Click);
            flagCommand.Properties.TooltipText = string.Format(tipFormat, flagCommand.Properties.Text) + Localizer2.GetLocalizedString("9056");

            // open DEM layer
            pageCommandThree.Properties.Text = editShapeCommand.Properties.Text;
            // Also copies editShapeCommand's caption, with the same ordering need.
            pageCommandThree.Properties.TooltipHeading = false;
            pageCommandThree.Properties.TooltipText = string.Format(tipFormat, pageCommandThree.Properties.Text) + Localizer2.GetLocalizedString("1748");
            pageCommandThree.Click += new CommandEventHandler(pageCommandThree_Click);

            // Only filters keystrokes; the text is turned into a number later by ParseDoubleOrZero
            // in btnDelineate_Click.
            txtThreshold.KeyPress += new KeyPressEventHandler(AppHelpers.HandleDecimalKeyPress);
            btnDelineate.Click += new EventHandler(btnDelineate_Click);
            btnCancel.Click += new EventHandler(btnCancel_Click);
            // The pickers are filled in Load rather than here, so the viewer's layers are read
            // when the dialog is shown.
            Load += new EventHandler(FormDelineation_Load);
            btnDelete.Click += new EventHandler(btnDelete_Click);

            // fit the form around its content
            w = btnCancel.Bounds.Right + 12;
            // Replaces the designer's 954x298 client size with Cancel's right and bottom edges
            // plus a 12 px margin; with the unscaled designer values (598, 200, 75x23) that gives
            // 685x235.
            ClientSize = new Size(w, btnCancel.Bounds.Bottom + 12);
            // If the note label reaches past that width, the form grows to the note's right edge
            // plus the picture's left margin, and Cancel and Delineate are moved so they stay
            // anchored to the new right edge.
            w = lblNote.Bounds.Right + picBox.Location.X;
            if (w > ClientSize.Width)
            {
                ClientSize = new Size(w, ClientSize.Height);
                w = w - 12 - btnCancel.Width;
                btnCancel.Location = new Point(w, btnCancel.Location.Y);
                w = w - 6 - btnDelineate.Width;
                btnDelineate.Location = new Point(w, btnDelineate.Location.Y);
            }

            // Delete is made at least as wide as its text plus scaled padding and as the picture,
            // but it never shrinks below its designer width.
            w = AppHelpers.MeasureTextWidth(btnDelete.Text, btnDelete.Font) + AppHelpers.ScaleHorizontal(10);
            if (w < picBox.Width)
                w = picBox.Width;
            if (w > btnDelete.Width)
                btnDelete.Width = w;
        }

        private void FormDelineation_Load(object sender, EventArgs e)
        {
            //UI
            NUIManager.ApplyPalette(this);
            this.BackColor = NUIManager.Palette.Control;
            AppHelpers.ResizeCheckAndRadioButtons(this);

            TGIS_Layer tgis_Layer;
            int i;

            //first add all rasters to cmbDEM
            Dictionary<string, int> Interp2DTypes = WatershedDelineator.GetLayerOrder();

            // Sorts each viewer layer into a picker. Grid layers go to the DEM list unless their
            // name is a key of GetLayerOrder. Non-empty arc vectors go to the stream list, and
            // non-empty vectors whose type has the point flag go to the pour point list. Any other
            // layer is ignored.
            for (i = 0; i < formMain.tgis_ViewerWnd_0.Items.Count; i++)
            {
                tgis_Layer = (TGIS_Layer)formMain.tgis_ViewerWnd_0.Items[i];
                // Layers with an empty or null Path are skipped entirely, whatever their type.
                if (string.IsNullOrEmpty(tgis_Layer.Path) == false) //not TGrid
                {
                    if (TransectManager2.IsGridLayer(tgis_Layer))
                    {
                        if (Interp2DTypes.ContainsKey(tgis_Layer.Name))
                            continue;

                        else cmbDEM.items.AddText(tgis_Layer.Name);
                    }
                    else
                    {
                        TGIS_LayerVector vector = tgis_Layer as TGIS_LayerVector;
                        if (vector != null)
                        {
                            if (vector.DefaultShapeType == TGIS_ShapeType.Arc)
                            {
                                if (!VectorLayerExtensions.IsEmptyLayer(vector))
                                    cmbStream.LoadLayer(vector);
                            }

                            else if (VectorLayerExtensions.HasShapeTypeFlags(vector.DefaultShapeType, TGIS_ShapeType.Point))
                                if (!VectorLayerExtensions.IsEmptyLayer(vector))
                                    cmbPourLyr.LoadLayer(vector);
                        }
                    }
                }
            }

            //default values
            if (delineator == null)
            {
                // Happens only on the first Load in the process, which sets the default threshold
                // of 10; later openings keep the last stored values.
                delineator = new WatershedDelineator();
                delineator.drainageAreaThreshold = 10; //threshold
            }

            // Cleared here so that closing by Cancel or the window frame leaves the flag false;
            // only a successful Delineate sets it again.
            this.CurrentSettings.projectionChanged = false;
            // Shows the stored threshold, so a value accepted in an earlier session reappears.
            this.txtThreshold.Text = this.CurrentSettings.drainageAreaThreshold.ToString();
            cmbDEM.SelectedIndexChanged(new EventHandler(cmbDEM_SelectedIndexChanged));

            // if input session, use previous size
            double size = this.CurrentSettings.burnDistance;
            // burnDistance is saved before the DEM is selected and restored afterwards when
            // positive, so a recomputation by the handler attached just above cannot overwrite a
            // value kept from an earlier session. A null demLayer passes a null name, and
            // SelectLayer then falls back to the first entry.
            SelectLayer(cmbDEM, this.CurrentSettings.demLayer != null ? this.CurrentSettings.demLayer.Name : null);
            if (size > 0) this.CurrentSettings.burnDistance = size;

            // Only names are stored for these layers, so they are shown again by text rather than
            // by layer object.
            if (!string.IsNullOrEmpty(this.CurrentSettings.userChannelsLayerName))
                cmbStream.DisplayText(this.CurrentSettings.userChannelsLayerName);

            if (!string.IsNullOrEmpty(this.CurrentSettings.userPointsLayerName))
                cmbPourLyr.DisplayText(this.CurrentSettings.userPointsLayerName);
        }

        /// <summary>
        /// Shows the named item. When items.method_2() is positive and nothing ended up selected (a
        /// missing or null name), it selects index 0 instead.
        /// </summary>
        internal static void SelectLayer(ItemGridControl control, string layerName)
        {
            control.DisplayText(layerName);
            if (control.items.method_2() > 0 && control.SelectedIndex() < 0)
                control.SelectedIndex(0);
        }

        private void cmbDEM_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A cleared selection leaves burnDistance untouched.
            if (cmbDEM.SelectedIndex() < 0)
                return;

            TGIS_LayerPixel raster = (TGIS_LayerPixel)formMain.tgis_ViewerWnd_0.Get(cmbDEM.Text);
            if (raster != null)
            {
                // Sets the burn distance to the DEM's cell width: an extent from XMin 1000 to XMax
                // 6000 with a BitWidth of 2500 gives 2.
                this.CurrentSettings.burnDistance = (raster.Extent.XMax - raster.Extent.XMin) / raster.BitWidth;
            }
        }

        private void pageCommandThree_Click(object sender, CommandEventArgs e)
        {
            string sPath;
            // The picker gains the chosen path only when the browse call returns true.
            if (FormFloodTransect.BrowseDemLayer(out sPath))
              cmbDEM.AddItem(sPath);
        }

        // add pour point layer from file
        private void flagCommand_Click(object sender, CommandEventArgs e)
        {
            // ChooseLayerFile is asked for point layers and fills cmbPourLyr;
            // editShapeCommand_Click below does the same for arcs and cmbStream.
            string title = string.Format(Localizer2.GetLocalizedString("8860"), strPP);
            string filter = string.Format(Localizer2.GetLocalizedString("6036"), strPP);

            Form2DSetup.ChooseLayerFile(TGIS_ShapeType.Point, title, filter, cmbPourLyr);            
        }

        // set burn-in layer
        private void editShapeCommand_Click(object sender, CommandEventArgs e)
        {
            string title = string.Format(Localizer2.GetLocalizedString("8860"), this.bufName);
            string filter = string.Format(Localizer2.GetLocalizedString("6036"), this.bufName);

            Form2DSetup.ChooseLayerFile(TGIS_ShapeType.Arc, title, filter, cmbStream);
        }

        //remove burn in stream
        private void optionsPopupCommand_Click(object sender, CommandEventArgs e)
        {
            // With no selection, btnDelineate_Click stores a null stream layer name.
            cmbStream.SelectedIndex(-1);
        }

        // set stream widths
        private void pageCommandOne_Click(object sender, CommandEventArgs e)
        {
            try
            {
                FormStreamWidth formStreamWidth = new FormStreamWidth();
                {
                    // Hands over the shared settings object itself, so any change the width dialog
                    // makes there is what the next delineation uses.
                    formStreamWidth.WidthSettings = this.CurrentSettings; 
                    formStreamWidth.Owner = this;
                    formStreamWidth.Text = this.Text;
                }
                formStreamWidth.ShowDialog();

                formStreamWidth.Dispose();
            }
            catch (Exception ex)
            {
                // Any failure while building or showing the width dialog is reported in an error
                // dialog, and this form stays open.
                AppHelpers.ShowErrorDialog(ex, null);
            }
        }

        //remove pourpt
        private void pageCommandTwo_Click(object sender, CommandEventArgs e)
        {
            // With no selection, btnDelineate_Click stores a null pour point layer name.
            cmbPourLyr.SelectedIndex(-1);
        }

        //delineate
        private void btnDelineate_Click(object sender, EventArgs e)
        {
            try
            {
                // Cleared first so that every early return below leaves the run unconfirmed.
                this.CurrentSettings.projectionChanged = false;
                TGIS_LayerPixel DEM;
                // The DEM picker's text has to resolve to a grid layer; otherwise the user is
                // told, the picker gets focus and the dialog stays open.
                if (!this.formMain.GetTransectManager().TryGetGridLayer(cmbDEM.Text, out DEM))
                {
                    FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("6635"), this.Text, MessageBoxIcon.Hand);
                    cmbDEM.Focus();
                    return;
                }
                this.CurrentSettings.demLayer = DEM;

                // Text that cannot be parsed becomes 0, so it is rejected by the same check as
                // zero and negative values.
                this.CurrentSettings.drainageAreaThreshold = AppHelpers.ParseDoubleOrZero(this.txtThreshold.Text);
                if (this.CurrentSettings.drainageAreaThreshold <= 0)
                {
                    FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("4684"), this.Text, MessageBoxIcon.Hand);
                    this.txtThreshold.Focus();
                    this.txtThreshold.SelectAll();
                    return;
                }

                if (cmbStream.SelectedIndex() >= 0)
                {
                    this.CurrentSettings.userChannelsLayerName = cmbStream.Text;
                    // Falls back to the DEM cell width, as in cmbDEM_SelectedIndexChanged, only
                    // when no positive distance is stored yet.
                    if (this.CurrentSettings.burnDistance <= 0) //only default once
                        this.CurrentSettings.burnDistance = (DEM.Extent.XMax - DEM.Extent.XMin) / DEM.BitWidth;
                }
                else
                    this.CurrentSettings.userChannelsLayerName = null;


                if (cmbPourLyr.SelectedIndex() >= 0)
                    this.CurrentSettings.userPointsLayerName = cmbPourLyr.Text;
                else
                    this.CurrentSettings.userPointsLayerName = null;

                // Set only after every check has passed, right before closing.
                this.CurrentSettings.projectionChanged = true;
                Close();
            }
            catch (Exception ex)
            {
                // An exception leaves projectionChanged false, because it was cleared at the
                // start, and the dialog stays open.
                AppHelpers.ShowErrorDialog(ex, null);
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void btnDelete_Click(object sender, EventArgs e)
        {
            // Works on the shared settings and leaves the dialog open; the true argument is passed
            // as it stands.
            CurrentSettings.RebuildNetwork(true);
        }

        protected override void Dispose(bool disposing)
        {
            // components is never assigned in this class, so only the base disposal does any work
            // unless it is set.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The designer layout; the constructor afterwards replaces every caption with localized
        /// text and recomputes the client size and button positions.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblThreshold = new System.Windows.Forms.Label();
            this.barDEM = new StyledToolbar();
            this.pageCommandThree = new Nevron.UI.WinForm.Controls.NCommand();
            this.lblStream = new System.Windows.Forms.Label();
            this.lblTitle = new System.Windows.Forms.Label();
            this.lblNote = new System.Windows.Forms.Label();
            this.lblDEM = new System.Windows.Forms.Label();
            this.btnCancel = new Nevron.UI.WinForm.Controls.NButton();
            this.btnDelineate = new Nevron.UI.WinForm.Controls.NButton();
            this.barStream = new StyledToolbar();
            this.editShapeCommand = new Nevron.UI.WinForm.Controls.NCommand();
            this.lblUnits = new System.Windows.Forms.Label();
            this.btnDelete = new Nevron.UI.WinForm.Controls.NButton();
            this.picBox = new System.Windows.Forms.PictureBox();
            this.barPourLyr = new StyledToolbar();
            this.flagCommand = new Nevron.UI.WinForm.Controls.NCommand();
            this.lblPourLyr = new System.Windows.Forms.Label();
            this.cmbPourLyr = new ItemGridControl();
            this.txtThreshold = new CaptionTextBox();
            this.cmbStream = new ItemGridControl();
            this.cmbDEM = new ItemGridControl();
            ((System.ComponentModel.ISupportInitialize)(this.picBox)).BeginInit();
            this.SuspendLayout();
            // 
            // lblThreshold
            // 
            this.lblThreshold.AutoSize = true;
            this.lblThreshold.Location = new System.Drawing.Point(215, 158);
            this.lblThreshold.Name = "lblThreshold";
            this.lblThreshold.Size = new System.Drawing.Size(89, 13);
            this.lblThreshold.TabIndex = 50;
            this.lblThreshold.Text = "Stream threshold:";
            // 
            // barDEM
            // 
            this.barDEM.Commands.AddRange(new Nevron.UI.WinForm.Controls.NCommand[] {
            this.pageCommandThree});
            this.barDEM.HasGripper = false;
            this.barDEM.Location = new System.Drawing.Point(598, 72);
            this.barDEM.Name = "barDEM";
            this.barDEM.Size = new System.Drawing.Size(26, 26);
            this.barDEM.Tag = "";
            // 
            // pageCommandThree
            // 
            this.pageCommandThree.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources._16_openProject;
            // 
            // lblStream
            // 
            this.lblStream.AutoSize = true;
            this.lblStream.Location = new System.Drawing.Point(215, 105);
            this.lblStream.Name = "lblStream";
            this.lblStream.Size = new System.Drawing.Size(102, 13);
            this.lblStream.TabIndex = 49;
            this.lblStream.Text = "Burn-in stream layer:";
            // 
            // lblTitle
            // 
            this.lblTitle.AutoSize = true;
            this.lblTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTitle.Location = new System.Drawing.Point(215, 18);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new System.Drawing.Size(113, 13);
            this.lblTitle.TabIndex = 47;
            this.lblTitle.Text = "Set DEM elevation";
            // 
            // lblNote
            // 
            this.lblNote.AutoSize = true;
            this.lblNote.Location = new System.Drawing.Point(215, 38);
            this.lblNote.Name = "lblNote";
            this.lblNote.Size = new System.Drawing.Size(33, 13);
            this.lblNote.TabIndex = 46;
            this.lblNote.Text = "notes";
            // 
            // lblDEM
            // 
            this.lblDEM.AutoSize = true;
            this.lblDEM.Location = new System.Drawing.Point(215, 78);
            this.lblDEM.Name = "lblDEM";
            this.lblDEM.Size = new System.Drawing.Size(59, 13);
            this.lblDEM.TabIndex = 48;
            this.lblDEM.Text = "DEM layer:";
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(598, 200);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 19;
            this.btnCancel.Text = "&Cancel";
            // 
            // btnDelineate
            // 
            this.btnDelineate.Location = new System.Drawing.Point(437, 200);
            this.btnDelineate.Name = "btnDelineate";
            this.btnDelineate.Size = new System.Drawing.Size(155, 23);
            this.btnDelineate.TabIndex = 18;
            this.btnDelineate.Text = "&Analyze...";
            // 
            // barStream
            // 
            this.barStream.Commands.AddRange(new Nevron.UI.WinForm.Controls.NCommand[] {
            this.editShapeCommand});
            this.barStream.HasGripper = false;
            this.barStream.Location = new System.Drawing.Point(598, 99);
            this.barStream.Name = "barStream";
            this.barStream.Size = new System.Drawing.Size(26, 26);
            this.barStream.Tag = "";
            // 
            // editShapeCommand
            // 
            this.editShapeCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources._16_openProject;
            // 
            // lblUnits
            // 
            this.lblUnits.AutoSize = true;
            this.lblUnits.Location = new System.Drawing.Point(474, 158);
            this.lblUnits.Name = "lblUnits";
            this.lblUnits.Size = new System.Drawing.Size(36, 13);
            this.lblUnits.TabIndex = 57;
            this.lblUnits.Text = "ha/ac";
            // 
            // btnDelete
            // 
            this.btnDelete.Location = new System.Drawing.Point(18, 201);
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new System.Drawing.Size(155, 23);
            this.btnDelete.TabIndex = 17;
            this.btnDelete.Text = "Delete";
            // 
            // picBox
            // 
            this.picBox.Location = new System.Drawing.Point(18, 18);
            this.picBox.Name = "picBox";
            this.picBox.Size = new System.Drawing.Size(183, 164);
            this.picBox.TabIndex = 70;
            this.picBox.TabStop = false;
            // 
            // barPourLyr
            // 
            this.barPourLyr.Commands.AddRange(new Nevron.UI.WinForm.Controls.NCommand[] {
            this.flagCommand});
            this.barPourLyr.HasGripper = false;
            this.barPourLyr.Location = new System.Drawing.Point(598, 126);
            this.barPourLyr.Name = "barPourLyr";
            this.barPourLyr.Size = new System.Drawing.Size(26, 26);
            this.barPourLyr.Tag = "";
            // 
            // flagCommand
            // 
            this.flagCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources._16_openProject;
            // 
            // lblPourLyr
            // 
            this.lblPourLyr.AutoSize = true;
            this.lblPourLyr.Location = new System.Drawing.Point(215, 132);
            this.lblPourLyr.Name = "lblPourLyr";
            this.lblPourLyr.Size = new System.Drawing.Size(82, 13);
            this.lblPourLyr.TabIndex = 75;
            this.lblPourLyr.Text = "pour point layer:";
            // 
            // cmbPourLyr
            // 
            this.cmbPourLyr.IsHighlighted(false);
            this.cmbPourLyr.HighlightColor(System.Drawing.Color.White);
            this.cmbPourLyr.Caption(null);
            this.cmbPourLyr.PopupWidth(208);
            this.cmbPourLyr.IsActive(true);
            this.cmbPourLyr.Location = new System.Drawing.Point(384, 129);
            this.cmbPourLyr.Name = "cmbPourLyr";
            this.cmbPourLyr.Size = new System.Drawing.Size(208, 21);
            this.cmbPourLyr.TabIndex = 3;
            // 
            // txtThreshold
            // 
            this.txtThreshold.Caption = null;
            this.txtThreshold.SetPasteFilterEnabled(false);
            this.txtThreshold.Location = new System.Drawing.Point(384, 156);
            this.txtThreshold.Name = "txtThreshold";
            this.txtThreshold.Size = new System.Drawing.Size(84, 18);
            this.txtThreshold.TabIndex = 4;
            // 
            // cmbStream
            // 
            this.cmbStream.IsHighlighted(false);
            this.cmbStream.HighlightColor(System.Drawing.Color.White);
            this.cmbStream.Caption(null);
            this.cmbStream.PopupWidth(208);
            this.cmbStream.IsActive(true);
            this.cmbStream.Location = new System.Drawing.Point(384, 102);
            this.cmbStream.Name = "cmbStream";
            this.cmbStream.Size = new System.Drawing.Size(208, 21);
            this.cmbStream.TabIndex = 2;
            // 
            // cmbDEM
            // 
            this.cmbDEM.IsHighlighted(false);
            this.cmbDEM.HighlightColor(System.Drawing.Color.White);
            this.cmbDEM.Caption(null);
            this.cmbDEM.PopupWidth(208);
            this.cmbDEM.IsActive(true);
            this.cmbDEM.Location = new System.Drawing.Point(384, 75);
            this.cmbDEM.Name = "cmbDEM";
            this.cmbDEM.Size = new System.Drawing.Size(208, 21);
            this.cmbDEM.TabIndex = 1;
            // 
            // FormDelineation
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(954, 298);
            this.Controls.Add(this.barPourLyr);
            this.Controls.Add(this.cmbPourLyr);
            this.Controls.Add(this.lblPourLyr);
            this.Controls.Add(this.picBox);
            this.Controls.Add(this.btnDelete);
            this.Controls.Add(this.lblUnits);
            this.Controls.Add(this.barStream);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnDelineate);
            this.Controls.Add(this.txtThreshold);
            this.Controls.Add(this.lblThreshold);
            this.Controls.Add(this.barDEM);
            this.Controls.Add(this.cmbStream);
            this.Controls.Add(this.lblStream);
            this.Controls.Add(this.lblTitle);
            this.Controls.Add(this.lblNote);
            this.Controls.Add(this.cmbDEM);
            this.Controls.Add(this.lblDEM);
            this.Name = "FormDelineation";
            this.Text = "FormDelineation";
            ((System.ComponentModel.ISupportInitialize)(this.picBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}

/*
 * Converts a DEM grid layer from the map viewer into polygons written to a chosen polygon layer,
 * with values stored in a selected attribute of that layer. On Load, the form fills the DEM and
 * polygon combos from the viewer's layers and then restores the previous choices, which
 * FormClosing saves into static fields so they carry over between instances of the dialog. Picking
 * a polygon layer refills the attribute combo, and picking a DEM shows its height range. Create
 * validates the input, takes a view snapshot, can empty the target layer, and runs
 * TGIS_GridToPolygon, whose progress goes to the main form's progress bar through onBusyEvent.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using TatukGIS.NDK;
using PCSWMM;

public partial class FormDEM2Polygons : HelpAwareForm
{
    #region Fields

    /// <summary>
    /// Static, so these values last for the life of the process; the initializers are only the
    /// defaults used the first time the dialog opens.
    /// </summary>
    private static bool lastDeleteExisting = true;
    private static bool lastIgnoreNoData = true;
    private static bool lastSplit = true;
    private static string lastDEM;
    private static string lastPolygonsLayer;
    private static string lastTolerance = "0.1";
    private static int lastElevIndex;
    private FormMain formMain;
    /// <summary>
    /// Highest progress position passed on so far during the current conversion; onBusyEvent resets
    /// it when an event reports position 0.
    /// </summary>
    private long m_fastPos;

    #endregion Fields

    #region Constructors

    /// <summary>
    /// InitializeComponent must run before setText and attachEventHandlers, because both of them
    /// use the designer-created controls.
    /// </summary>
    public FormDEM2Polygons()
    {
        HelpTopic = 262;
        InitializeComponent();
        setText();
        attachEventHandlers();

        // A second command, built in code rather than in the designer, is added to the polygon
        // toolbar and creates a new polygon layer through toolstripNewPolygons_Click.
        Nevron.UI.WinForm.Controls.NCommand command = new Nevron.UI.WinForm.Controls.NCommand();
        command.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_newProject;
        command.Properties.Text = Localizer2.GetLocalizedString("220");
        command.Properties.TooltipText = Localizer2.GetLocalizedString("10587");
        command.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(toolstripNewPolygons_Click);
        barPolygon.Commands.Add(command);

        // Runs after setText, so the window caption matches the localized title.
        Text = lblTitle.Text;
        formMain = AppContext.MainForm;
        Owner = formMain;

        LayoutHelpers.AlignRightOf(barDEM, cmbDEM);
        LayoutHelpers.AlignRightOf(barPolygon, cmbPolygonsLyr);

        AppHelpers.ConfigureDialog(this, btnCreate, btnCancel, new Action<Form>(FormMain.ApplyButtonTheme));
        if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
        {
            lblTitle.Font = new System.Drawing.Font(Font.Name, Font.Size, System.Drawing.FontStyle.Bold);
        }
        LayoutHelpers.FitClientToButton(btnCancel, this);
    }

    #endregion Constructors 

    #region Event handlers

            /// <summary>
            /// If the new-layer prompt succeeds, the layer gets the default Elevation field, and
            /// its name is appended to the polygon combo and selected.
            /// </summary>
            private void toolstripNewPolygons_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
            {
                string alias = "Polygons";
                TGIS_LayerVector layerPolygons;
                if (MeshBuilder.PromptNewLayer(TGIS_ShapeType.Polygon, alias, AppHelpers.StripUnitSuffix(lblPolygons.Text), out layerPolygons, true) == true)
                {
                    addDefaultAttributes(layerPolygons);
                    cmbPolygonsLyr.items.AddText(layerPolygons.Name);
                    cmbPolygonsLyr.SelectedIndex(cmbPolygonsLyr.items.method_2() - 1);
                }
            }
            /// <summary>
            /// The numeric Elevation field (width 20, 5 decimals) is added only when
            /// FindFieldInternal returns a negative index, so a layer that already has it is left
            /// without a duplicate field.
            /// </summary>
            private void addDefaultAttributes(TGIS_LayerVector layerPolygons)
            {
                string elevation = "Elevation";
                if (layerPolygons.FindFieldInternal(elevation) < 0)
                {
                    layerPolygons.AddField(elevation, TGIS_FieldType.Number, 20, 5);
                }
                layerPolygons.UserObject = null;
            }
            /// <summary>
            /// Set GUI text after the GUI appears.
            /// </summary>
            protected override void setText()
            {
                lblPolygons.Text = Localizer2.GetLocalizedString("7233"); // Output to:
                lblTitle.Text = Localizer2.GetLocalizedString("10725"); // points to DEM
                lblNote.Text = Localizer2.GetLocalizedString("10726");
                lblDEMLayer.Text = Localizer2.GetLocalizedString("6683") + AppConstants.ColonSeparator(); // Layer
                lblElev.Text = Localizer2.GetLocalizedString("108") + AppConstants.ColonSeparator(); // Elevation
                lblTolerance.Text = Localizer2.GetLocalizedString("4040") + AppConstants.ColonSeparator(); // Save as:
                chkDeleteExistingPolygons.Text = Localizer2.GetLocalizedString("10727");
                btnCreate.Text = Localizer2.GetLocalizedString("598"); // Analyze...
                btnCancel.Text = Localizer2.GetLocalizedString("32"); // Cancel
                pageCommandOne.Properties.Text = Localizer2.GetLocalizedString("218");
                pageCommandOne.Properties.TooltipText = Localizer2.GetLocalizedString("10586");
                optionsPopupCommand.Properties.Text = pageCommandOne.Properties.Text;
                optionsPopupCommand.Properties.TooltipText = Localizer2.GetLocalizedString("6682");
                chkSplit.Text = Localizer2.GetLocalizedString("1795");
                chkIgoreNoData.Text = Localizer2.GetLocalizedString("10728");

                // Clears the designer placeholder numbers; cmbDEM_SelectedIndexChanged fills them
                // in once a DEM layer is chosen.
                lblMinValue.Text = lblMaxValue.Text = string.Empty;
                lblMax.Text = Localizer2.GetLocalizedString("5305") + AppConstants.ColonSeparator();
                // Chinese takes its Min label from a separate string; other languages title-case a
                // shared string.
                if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
                {
                    lblMin.Text = Localizer2.GetLocalizedString("4733") + AppConstants.ColonSeparator();
                }
                else
                {
                    lblMin.Text = AppHelpers.TitleCaseWords(Localizer2.GetLocalizedString("4337")) + AppConstants.ColonSeparator();
                }
            }
            /// <summary>
            /// Attach event handlers.
            /// </summary>
            protected override void attachEventHandlers()
            {
                this.Load += new EventHandler(FormDEM2Polygons_Load);
                this.FormClosing += new FormClosingEventHandler(FormDEM2Polygons_FormClosing);
                optionsPopupCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(toolstripNewDEM_Click);
                pageCommandOne.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(pageCommandOne_Click);
                btnCreate.Click += new EventHandler(btnCreate_Click);
                cmbPolygonsLyr.SelectedIndexChanged(new EventHandler(cmbPointsLyr_SelectedIndexChanged));
                cmbDEM.SelectedIndexChanged(new EventHandler(cmbDEM_SelectedIndexChanged));
                // Restricts typing in the tolerance box to decimal input, which
                // createPolygonFromRaster later parses.
                txtTolerance.KeyPress += AppHelpers.HandleDecimalKeyPress;
            }

            /// <summary>
            /// Shows the selected DEM's height range. A layer whose MaxHeight is below its
            /// MinHeight is treated as not yet measured and is recalculated first. Any exception,
            /// such as the cast failing for a name that is not a pixel layer, is swallowed and the
            /// labels keep their previous text.
            /// </summary>
            private void cmbDEM_SelectedIndexChanged(object sender, EventArgs e)
            {
                try
                {
                    TGIS_LayerPixel layer = (TGIS_LayerPixel)formMain.tgis_ViewerWnd_0.Get(cmbDEM.Text);
                    if (layer != null)
                    {
                        if (layer.MaxHeight < layer.MinHeight)
                        {
                            layer.Recalculate();
                        }
                        lblMinValue.Text = layer.MinHeight.ToString();
                        lblMaxValue.Text = layer.MaxHeight.ToString();
                    }
                }
                catch
                {
                }
            }
            /// <summary>
            /// Click a button to add a new DEM.
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="e"></param>
            void toolstripNewDEM_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
            {
                string newDEM;
                // Only a confirmed browse adds the returned layer name to the DEM combo and
                // selects it; a cancelled browse leaves the list unchanged.
                if (FormFloodTransect.BrowseDemLayer(out newDEM) == true)
                {
                    cmbDEM.items.AddText(newDEM);
                    cmbDEM.SelectedIndex(cmbDEM.items.method_2() - 1);
                }
            }
            /// <summary>
            /// Click a button to choose or add a polygon layer.
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="e"></param>
            private void pageCommandOne_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
            {
                string title = Localizer2.GetLocalizedString("10759");
                string prompt = Localizer2.GetLocalizedString("10760");
                // The polygon combo is passed in so the layer chooser can update it directly.
                Form2DSetup.ChooseLayerFile(TGIS_ShapeType.Polygon, title, prompt, cmbPolygonsLyr);
            }
            /// <summary>
            /// Save the dialog settings at closing.
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="e"></param>
            private void FormDEM2Polygons_FormClosing(object sender, FormClosingEventArgs e)
            {
                // Runs on every close, Cancel included, so the next dialog reopens with whatever
                // was last shown here.
                lastDEM = cmbDEM.Text;
                lastPolygonsLayer = cmbPolygonsLyr.Text;
                lastElevIndex = cmbElev.SelectedIndex();
                lastDeleteExisting = chkDeleteExistingPolygons.Checked;
                lastIgnoreNoData = chkIgoreNoData.Checked;
                lastSplit = chkSplit.Checked;
                lastTolerance = this.txtTolerance.Text;
            }
            /// <summary>
            /// Load list of layers when the GUI is created
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="e"></param>
            private void FormDEM2Polygons_Load(object sender, EventArgs e)
            {
                // The palette is applied before the lists are filled so the form's colours are set
                // before it is shown.
                Nevron.UI.WinForm.Controls.NUIManager.ApplyPalette(this);
                this.BackColor = Nevron.UI.WinForm.Controls.NUIManager.Palette.Control;

                TGIS_Layer layer;
                // Layers with no path, and names the main form reports as known, are skipped.
                // Vector layers whose default shape type is Polygon go to the polygon list, and
                // grid layers go to the DEM list. Because of the else-if, a vector layer is never
                // offered as a DEM.
                for (int i = 0; i < formMain.tgis_ViewerWnd_0.Items.Count; ++i)
                {
                    layer = (TGIS_Layer)formMain.tgis_ViewerWnd_0.Items[i];
                    if (string.IsNullOrEmpty(layer.Path))
                    {
                        continue;
                    }
                    if (formMain.IsKnownLayerName(layer.Name))
                    {
                        continue;
                    }

                    // polygon layer
                    TGIS_LayerVector vlayer = layer as TGIS_LayerVector;
                    if (vlayer != null)
                    {
                        if (vlayer.DefaultShapeType == TGIS_ShapeType.Polygon)
                        {
                            cmbPolygonsLyr.items.AddText(vlayer.Name);
                        }
                    }
                    // grid layer
                    else if (TransectManager2.IsGridLayer(layer))
                    {
                        cmbDEM.items.AddText(layer.Name);
                    }
                }

                // Settings are restored only after both lists are filled, so the saved layer names
                // can be matched against their entries.
                loadLastSavedSetting();
                AppHelpers.ResizeCheckAndRadioButtons(this);
            }

            private void loadLastSavedSetting()
            {
                FormDelineation.SelectLayer(cmbDEM, lastDEM);
                cmbPolygonsLyr.DisplayText(lastPolygonsLayer);
                cmbElev.SelectedIndex(lastElevIndex);
                chkDeleteExistingPolygons.Checked = lastDeleteExisting;
                chkIgoreNoData.Checked = lastIgnoreNoData;
                chkSplit.Checked = lastSplit;
                this.txtTolerance.Text = lastTolerance;

                // If the saved polygon layer name gave no selection, the first polygon layer is
                // selected instead.
                if (cmbPolygonsLyr.SelectedIndex() < 0)
                {
                    cmbPolygonsLyr.SelectedIndex(0);
                }
            }
            /// <summary>
            /// Load list of layer's attributes
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="e"></param>
            private void cmbPointsLyr_SelectedIndexChanged(object sender, EventArgs e)
            {
                // A negative index means nothing is selected, so the attribute list is left as it
                // is.
                if (cmbPolygonsLyr.SelectedIndex() < 0) return;
                FormDEMelev.FillAttributeCombo(cmbPolygonsLyr.Text, cmbElev, true, false);
            }
            #endregion Event handlers 

    #region Methods

            /// <summary>
            /// Checks the DEM, the polygon layer and the attribute in on-screen order. At the first
            /// empty one it shows that control's label text as a message, moves focus there and
            /// returns false, so only one problem is reported per click.
            /// </summary>
            private bool checkInput()
            {

                if (cmbDEM.SelectedIndex() < 0)
                {
                    FormMessage.ShowTextWithIcon(AppHelpers.FormatTitle(lblDEMLayer.Text), MessageBoxIcon.Hand);
                    cmbDEM.Focus();
                    return false;
                }

                if (cmbPolygonsLyr.SelectedIndex() < 0)
                {
                    FormMessage.ShowTextWithIcon(AppHelpers.FormatTitle(lblPolygons.Text), MessageBoxIcon.Hand);
                    cmbPolygonsLyr.Focus();
                    return false;
                }

                if (cmbElev.SelectedIndex() < 0)
                {
                    FormMessage.ShowTextWithIcon(AppHelpers.FormatTitle(lblElev.Text), MessageBoxIcon.Hand);
                    cmbElev.Focus();
                    return false;
                }

                return true;
            }
            /// <summary>
            /// Generate a list of polygons.
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="e"></param> 
            private void btnCreate_Click(object sender, EventArgs e)
            {
                // check Input
                if (checkInput() == false) return;

                // Created before the try so the finally block always calls RestoreView, including
                // on the early return when ActivateLayerList fails.
                ViewStateSnapshot provincialAdmin = new ViewStateSnapshot();
                try
                {
                    // The whole form is disabled while the conversion runs, but the Cancel button
                    // is kept enabled.
                    Enabled = false;
                    btnCancel.Enabled = true;

                    TGIS_LayerPixel rasterLayer = (TGIS_LayerPixel)formMain.tgis_ViewerWnd_0.Get(cmbDEM.Text);

                    List<TGIS_Layer> correctLayerList = new List<TGIS_Layer>();
                    correctLayerList.Add(rasterLayer);

                    TGIS_LayerVector polygonLayer = null;
                    if (cmbPolygonsLyr.SelectedIndex() >= 0)
                    {
                        polygonLayer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(cmbPolygonsLyr.Text);
                        // check
                        if (provincialAdmin.ActivateLayerList(polygonLayer, correctLayerList) == false)
                        {
                            return;
                        }

                        // When this box is checked, every shape in the target layer is deleted
                        // before the new polygons are generated.
                        if (chkDeleteExistingPolygons.Checked == true)
                        {
                            List<long> selectShapeIDList = AppHelpers.GetAllShapeIds(polygonLayer);
                            formMain.DeleteShapesSafe(polygonLayer, selectShapeIDList);
                        }
                    }

                    createPolygonFromRaster(rasterLayer, polygonLayer);

                    // The dialog closes only on success. After an exception the error is shown,
                    // the form stays open, and the finally block enables it again.
                    Enabled = true;
                    Close();
                }
                catch (Exception ex)
                {
                    AppHelpers.ShowErrorDialog(ex, null);
                }
                finally
                {
                    this.Enabled = true;
                    provincialAdmin.RestoreView();
                }
            }

            /// <summary>
            /// The converter takes its tolerance from the text box and its split and no-data
            /// options from the check boxes. cmbElev.Text is passed to Generate as the attribute
            /// name. Afterwards the whole map is redrawn, and CloseBar pairs with the
            /// SetProgressBar call made in onBusyEvent.
            /// </summary>
            private void createPolygonFromRaster(TGIS_LayerPixel rasterLayer, TGIS_LayerVector newPolygonLayer)
            {
                TGIS_GridToPolygon converter = new TGIS_GridToPolygon();
                converter.Tolerance = AppHelpers.ParseFloatOrZero(txtTolerance.Text);
                converter.SplitShapes = chkSplit.Checked;
                converter.IgnoreNoData = chkIgoreNoData.Checked;
                converter.BusyEvent += new TGIS_BusyEvent(onBusyEvent);
                converter.Generate(rasterLayer, newPolygonLayer, cmbElev.Text);

                formMain.tgis_ViewerWnd_0.InvalidateWholeMap();
                formMain.CloseBar();
            }
            /// <summary>
            /// Busyevent gives the current status of polygon conversion
            /// </summary>
            /// <param name="sender"></param> 
            /// <param name="e"></param>
            private void onBusyEvent(object sender, TGIS_BusyEventArgs e)
            {
                // A position of -1 only calls Step(0). Position 0 starts a new run: it resets
                // m_fastPos and sets up the progress bar with EndPos, cast to int, as its size.
                // After that, a position is passed to SetRange only when it is greater than the
                // last one. For events 0, 5, 5, 3, 12, SetRange is called for 5 and 12 only; 0 is
                // skipped because it is not greater than the reset value.
                long Proc = e.Pos;
                if (Proc != -1)
                {
                    if (Proc == 0)
                    {
                        m_fastPos = 0;
                        formMain.SetProgressBar(Localizer2.GetLocalizedString("10101") + "...", (int)e.EndPos);
                    }
                    if (e.Pos > m_fastPos) //small optimization
                    {
                        m_fastPos = e.Pos;
                        formMain.SetRange((int)e.Pos, 1);
                    }
                }
                else
                {
                    formMain.Step(0);
                }
            }
            #endregion Methods 
}

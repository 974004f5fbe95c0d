/*
 * Lets the user write a raster expression over the viewer's pixel layers and checks it while they
 * type. On Run it evaluates the expression into a new FLT or GRD file and adds that file to the
 * map. The constructor builds the controls, wires the handlers, loads the saved favorite
 * expressions and restores the last session's settings from static fields, which SaveOptions
 * refills when the form closes. Each edit restarts a stopwatch, and Application_Idle parses the
 * text once it passes the delay; TextChanged separately marks quoted layer names the evaluator
 * does not know. RefreshLayerLists rebuilds the layer gallery and the snap and mask lists when
 * activation finds a changed layer count, and after every successful run.
 */
using Nevron.GraphicsCore;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using PCSWMM.GISUtils;
using PCSWMM.Properties;
using PCSWMM.Scripts;
using PCSWMM.Utility;
using ScintillaNET;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using TatukGIS.NDK;

public class FormRasterCalculator : HelpAwareForm
{
    /// <summary>
    /// The static last* fields keep the dialog's settings across instances for the life of the
    /// process. SaveOptions writes them while the form closes, and LoadOptions reads them back at
    /// the end of the constructor.
    /// </summary>
    private static string lastOutputPath;

    private static string lastSnapLayer;

    private static string lastMaskLayer;

    private static string lastExpression;

    private static bool lastSelectedMaskOnly;

    /// <summary>
    /// SnapOnly is restored through SetSnapping by clicking the SetA command, and GetSnapMode maps
    /// that state back to SnapOnly, so the value round-trips between sessions.
    /// </summary>
    private static SnapModes lastSnapMode = SnapModes.SnapOnly;

    /// <summary>
    /// Text form of the buffer distance. btnRun parses it with ParseDoubleOrZero into
    /// evaluator.CellSize, so text that does not parse becomes 0.
    /// </summary>
    private static string lastDistance = "0";

    /// <summary>
    /// Quiet period after the last edit before the idle handler re-parses. For example, if typing
    /// stops at t=0, the first idle event after 250 ms parses once, and the Reset there keeps later
    /// idle events from parsing again.
    /// </summary>
    private const double ValidationDelayMs = 250d;

    /// <summary>
    /// Saved expressions in load order. The Tag of each lstFavorites item holds one of these
    /// objects, and OnFavoriteSaved and the delete handler update both collections.
    /// </summary>
    private readonly List<RasterExpression2> favorites;

    private SeparatedGalleryPanel filesGallery;

    private SeparatedGalleryPanel functionsGallery;

    private SeparatedGalleryPanel neighborhoodGallery;

    private SeparatedGalleryPanel zonalGallery;

    private Scintilla scintilla;

    /// <summary>
    /// Built in the constructor rather than in InitializeComponent. GetSnapMode reads which of its
    /// commands is checked, and cmbSnap_SelectedIndexChanged enables it only when a real snap
    /// raster is chosen.
    /// </summary>
    private SetOperationCommands barSnap;

    /// <summary>
    /// Viewer item count at the last refresh. RefreshLayersIfChanged compares against it and skips
    /// rebuilding when the count matches, so a layer swapped for another without changing the count
    /// is not noticed there.
    /// </summary>
    private int layerCount;

    private IContainer components = null;

    private NButton btnRun;

    private NButton btnClose;

    private System.Windows.Forms.Label lblExprValid;

    private System.Windows.Forms.Label lblTitle;

    private System.Windows.Forms.Label lblNotes;

    private System.Windows.Forms.Label lblExpression;

    private StyledToolbar barExpression;

    private NCommand optionsPopupCommand;

    private NCommand pageCommandOne;

    private ThemedListBox lstFavorites;

    private System.Windows.Forms.Label lblFavorites;

    private StyledToolbar barFavorites;

    private NCommand pageCommandTwo;

    private NCommand pageCommandThree;

    private NCommand editShapeCommand;

    private System.Windows.Forms.Label lblSnap;

    private ItemGridControl cmbSnap;

    private NUIPanel pnlExpression;

    private CaptionTextBox txtOutput;

    private StyledToolbar barOutput;

    private NCommand flagCommand;

    private System.Windows.Forms.Label lblOutput;

    private ItemGridControl cmbMask;

    private NCheckBox chkSelectedMaskOnly;

    private System.Windows.Forms.Label lblMasking;

    private System.Windows.Forms.Label lblUnits;

    private NTextBox txtDistance;

    private System.Windows.Forms.Label lblDistance;

    private NCheckBox chkMask;

    /// <summary>
    /// Hosted inside functionsPopup. It holds the files, functions, neighborhood and zonal pages
    /// that CreateGalleries fills.
    /// </summary>
    private readonly Control4 tabControl = new Control4 { Dock = DockStyle.Fill };

    /// <summary>
    /// One evaluator serves the whole dialog. RefreshLayerLists loads its pixel layers, which are
    /// used for highlighting and parsing, and btnRun sets its snap and mask settings before the
    /// final parse.
    /// </summary>
    private readonly ScriptExpressionEvaluator evaluator = new ScriptExpressionEvaluator();

    /// <summary>
    /// TextChanged restarts it and the idle handler resets it. While reset it is stopped at zero,
    /// so the idle check stays false until the next edit.
    /// </summary>
    private readonly Stopwatch validationStopwatch = new Stopwatch();

    private readonly LabelPopupDecorator decorator = new LabelPopupDecorator();

    /// <summary>
    /// Created once and reused each time Insert is clicked. Its Tag holds the NPopup showing it, so
    /// the gallery click handler can close that popup after inserting.
    /// </summary>
    private readonly MyPopup functionsPopup = new MyPopup { Size = AppHelpers.ScaleDimensions(288, 480), BackColor = NUIManager.Palette.Control };

    public FormRasterCalculator()
    {
        HelpTopic = 235;
        InitializeComponent();

        // Created after InitializeComponent because the alignment below needs cmbSnap already
        // placed.
        barSnap = new SetOperationCommands();
        barSnap.BackgroundType = BackgroundType.Transparent;
        barSnap.HasGripper = false;
        barSnap.Location = new Point(442, 95);
        barSnap.Name = "barSnap";
        barSnap.Size = new Size(70, 26);
        barSnap.Tag = String.Empty;
        Controls.Add(barSnap);

        LayoutHelpers.AlignRightOf(this.barSnap, cmbSnap);

        // Drives the delayed validation. FormClosing unhooks it; Application.Idle is a static
        // event, so a handler left attached would keep the closed form referenced and keep
        // running.
        Application.Idle += Application_Idle;

        // Set before InitControls and CreateGalleries, because both cast Owner to FormMain.
        // Without it the editor color would be skipped and RefreshLayerLists would leave the snap
        // and mask lists empty.
        Owner = AppContext.MainForm;
        AppHelpers.ConfigureDialog(this, btnRun, btnClose, FormMain.RegisterChildForm);

        if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
        {
            lblTitle.Font = new System.Drawing.Font(Font.Name, Font.Size, FontStyle.Bold);
        }

        AppHelpers.ResizeCheckAndRadioButtons(this);
        LayoutHelpers.FitClientToButton(btnClose, this);
        this.BackColor = NUIManager.Palette.Control;
        NUIManager.ApplyPalette(this);
        this.FormBorderStyle = FormBorderStyle.Sizable;
        // setText also sizes the distance row and hooks Shown, where AlignLayout places the
        // selected-masks check box once real sizes are known.
        setText();
        // InitControls must run first so that scintilla exists. CreateGalleries fills cmbSnap and
        // cmbMask through RefreshLayerLists, and LoadOptions needs those lists filled before it
        // can select remembered items.
        this.InitControls();
        this.CreateGalleries();
        this.lstFavorites.SelectedIndexChanged += new EventHandler(this.lstFavorites_SelectedIndexChanged);
        this.cmbMask.SelectedIndexChanged(new EventHandler(this.cmbMask_SelectedIndexChanged));
        this.txtDistance.KeyPress += AppHelpers.HandleNumericKeyPress;
        this.cmbSnap.SelectedIndexChanged(new EventHandler(this.cmbSnap_SelectedIndexChanged));
        // Calling the handlers once with null arguments syncs the enabled states to the starting
        // selection, which is the placeholder at index 0, so the snap and mask controls start
        // disabled.
        cmbMask_SelectedIndexChanged(null, null);
        cmbSnap_SelectedIndexChanged(null, null);
        this.Activated += new EventHandler(this.FormRasterCalculator_Activated);

        flagCommand.Click += flagCommand_Click;
        this.favorites = new List<RasterExpression2>();
        // RefreshFavoritesList selects the first favorite when any exist, which fires the handler
        // hooked above and loads that expression. LoadOptions runs last so the remembered settings
        // are applied after every list is filled.
        RasterExpression.LoadSavedExpressions(this.favorites);
        this.RefreshFavoritesList();
        this.LoadOptions();
    }

    /// <summary>
    /// Applies the localized captions. Each command tooltip is built as a bold heading repeating
    /// the command text, then a blank line, then the localized description.
    /// </summary>
    protected override void setText()
    {
        lblTitle.Text = this.Text = Localizer2.GetLocalizedString("10161");
        lblNotes.Text = Localizer2.GetLocalizedString("10162");
        this.lblOutput.Text = Localizer2.GetLocalizedString("9129") + AppConstants.ColonSeparator();
        this.lblSnap.Text = Localizer2.GetLocalizedString("10148") + AppConstants.ColonSeparator();
        this.lblMasking.Text = Localizer2.GetLocalizedString("10163") + AppConstants.ColonSeparator();
        lblExpression.Text = Localizer2.GetLocalizedString("8595");
        this.lblExprValid.Text = null;
        this.lblFavorites.Text = Localizer2.GetLocalizedString("5166") + AppConstants.ColonSeparator();
        this.pageCommandTwo.Properties.Text = Localizer2.GetLocalizedString("37");
        this.pageCommandTwo.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", this.pageCommandTwo.Properties.Text) + Localizer2.GetLocalizedString("96");
        this.pageCommandThree.Properties.Text = Localizer2.GetLocalizedString("111");
        this.pageCommandThree.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", this.pageCommandThree.Properties.Text) + Localizer2.GetLocalizedString("2098");
        this.editShapeCommand.Properties.Text = Localizer2.GetLocalizedString("35");
        this.editShapeCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", this.editShapeCommand.Properties.Text) + Localizer2.GetLocalizedString("6376");
        this.optionsPopupCommand.Properties.Text = Localizer2.GetLocalizedString("1971");
        this.pageCommandOne.Properties.Text = Localizer2.GetLocalizedString("243");
        this.optionsPopupCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", this.optionsPopupCommand.Properties.Text) + Localizer2.GetLocalizedString("8076");
        this.pageCommandOne.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", this.pageCommandOne.Properties.Text) + Localizer2.GetLocalizedString("2767");
        this.btnRun.Text = Localizer2.GetLocalizedString("8102");
        this.btnClose.Text = Localizer2.GetLocalizedString("199");
        this.flagCommand.Properties.Text = Localizer2.GetLocalizedString("218");
        this.flagCommand.Properties.TooltipText = Localizer2.GetLocalizedString("9130");
        this.lblDistance.Text = Localizer2.GetLocalizedString("9121") + AppConstants.ColonSeparator();
        this.lblUnits.Text = string.Empty;
        // English uses a literal caption; other languages use the localized string.
        if (Localizer2.GetLanguage() == Localizer2.Languages.English)
        {
            this.chkSelectedMaskOnly.Text = "Selected masks only";
        }
        else
        {
            this.chkSelectedMaskOnly.Text = Localizer2.GetLocalizedString("8");
        }
        // Check boxes are resized after their captions change, since their widths depend on the
        // text.
        AppHelpers.ResizeCheckAndRadioButtons(this);

        // Reflows the distance row after the label text changes: the box sits right at the label's
        // right edge and the units label one ControlGap past the box.
        this.txtDistance.Location = new Point(this.lblDistance.Bounds.Right, this.txtDistance.Location.Y);
        this.lblUnits.Location = new Point(this.txtDistance.Bounds.Right + LayoutHelpers.ControlGap, this.lblDistance.Location.Y);

        this.Shown += FormRasterCalculator_Shown;
    }

    private void FormRasterCalculator_Shown(object sender, EventArgs e)
    {
        AlignLayout();
    }

    /// <summary>
    /// Right-aligns the check box with cmbMask unless that would overlap the units label. For
    /// example, with cmbMask's right edge at 476 and a width of 104, x is 372; if lblUnits ends at
    /// 390, x becomes 390.
    /// </summary>
    private void AlignLayout()
    {
        this.chkSelectedMaskOnly.Location = new Point(Math.Max(this.lblUnits.Bounds.Right, this.cmbMask.Bounds.Right - this.chkSelectedMaskOnly.Width), this.chkSelectedMaskOnly.Location.Y);
    }

    /// <summary>
    /// SelectComboBoxItem falls back to the placeholder when a remembered layer name is no longer
    /// in the list. SetSnapping applies the mode by clicking the matching command.
    /// </summary>
    private void LoadOptions()
    {
        this.txtDistance.Text = lastDistance;
        this.txtOutput.Text = lastOutputPath;
        this.SelectComboBoxItem(this.cmbSnap, lastSnapLayer);
        this.SelectComboBoxItem(this.cmbMask, lastMaskLayer);
        this.scintilla.Text = lastExpression;
        this.chkSelectedMaskOnly.Checked = lastSelectedMaskOnly;
        this.SetSnapping(lastSnapMode);
    }

    private void cmbSnap_SelectedIndexChanged(object sender, EventArgs e)
    {
        // Index 0 is the placeholder added by RefreshLayerLists, so the snap-mode buttons are
        // enabled only when an actual raster is chosen.
        this.barSnap.SetCommandsEnabled(this.cmbSnap.SelectedIndex() > 0);
    }

    private void cmbMask_SelectedIndexChanged(object sender, EventArgs e)
    {
        FormMain formMain = AppContext.MainForm;
        // The same placeholder rule enables the distance, units and selected-only controls only
        // when a real mask layer is selected.
        bool enabled = this.cmbMask.SelectedIndex() > 0;
        this.lblUnits.Enabled = this.chkSelectedMaskOnly.Enabled = this.txtDistance.Enabled = this.lblDistance.Enabled = enabled;
        if (this.cmbMask.SelectedIndex() > 0)
        {
            // The units shown next to the distance come from the mask layer's coordinate system.
            // If the name does not resolve to a vector layer, the units text is left as it was.
            TGIS_LayerVector maskLayer = formMain.Viewer.Get(this.cmbMask.Text) as TGIS_LayerVector;
            if (maskLayer != null)
            {
                this.lblUnits.Text = formMain.GetUnitsForCs(maskLayer.CS);
                this.AlignLayout();
            }
        }
    }

    /// <summary>
    /// Returns the names of viewer layers that have a file path and are pixel layers, in viewer
    /// order. It feeds the files gallery.
    /// </summary>
    internal static List<string> GetPixelLayerNames()
    {
        List<string> names = new List<string>();
        foreach (TGIS_Layer layer in LayerUtils.GetViewerLayers(AppContext.MainForm.Viewer, false))
        {
            if (!string.IsNullOrEmpty(layer.Path) && layer.IsPixel())
            {
                names.Add(layer.Name);
            }
        }
        return names;
    }

    private void InitControls()
    {
        // The editor uses a monospaced font and fills pnlExpression. Its TextChanged hook drives
        // both the unknown-layer highlighting and the validation stopwatch.
        this.scintilla = RasterFunctionEditor.CreateEditor("Courier New");
        this.scintilla.Dock = DockStyle.Fill;
        FormMain formMain = this.Owner as FormMain;
        if (formMain != null)
        {
            this.scintilla.BackColor = formMain.EditorBackColor;
        }
        this.scintilla.ForeColor = NUIManager.Palette.ControlText;
        this.scintilla.BorderStyle = System.Windows.Forms.BorderStyle.None;
        this.scintilla.HScrollBar = false;
        this.scintilla.TextChanged += new EventHandler(this.scintilla_TextChanged);
        this.pnlExpression.Controls.Add(this.scintilla);
        // The decorator is anchored to the editor with rounded corners, and FormClosing disposes
        // it.
        this.decorator.AnchorControl = this.scintilla;
        this.decorator.StrokeInfo.Rounding = 6;
    }

    private void CreateGalleries()
    {
        // Places each command bar just above the right edge of the control it serves.
        LayoutHelpers.AlignAboveRight(this.barFavorites, this.lstFavorites);
        LayoutHelpers.AlignAboveRight(this.barExpression, this.pnlExpression);
        this.functionsPopup.HideTitleBar();
        this.functionsPopup.Controls.Add(this.tabControl);
        this.tabControl.Font = this.Font;
        NTabPage filesPage = new NTabPage();
        filesPage.Text = Localizer2.GetLocalizedString("7944");
        NTabPage functionsPage = new NTabPage();
        functionsPage.Text = Localizer2.GetLocalizedString("1070");
        NTabPage neighborhoodPage = new NTabPage();
        neighborhoodPage.Text = Localizer2.GetLocalizedString("4043");
        NTabPage zonalPage = new NTabPage();
        zonalPage.Text = Localizer2.GetLocalizedString("3787");
        // CreateFilesGallery also runs the first RefreshLayerLists, which fills the snap and mask
        // lists and loads the evaluator's pixel layers.
        filesPage.Controls.Add(this.CreateFilesGallery());
        functionsPage.Controls.Add(CreateFunctionsGallery());
        neighborhoodPage.Controls.Add(CreateNeighborhoodGallery());
        zonalPage.Controls.Add(CreateZonalGallery());
        this.tabControl.TabPages.Add(filesPage);
        this.tabControl.TabPages.Add(functionsPage);
        this.tabControl.TabPages.Add(neighborhoodPage);
        this.tabControl.TabPages.Add(zonalPage);
    }

    /// <summary>
    /// Rebuilds the list from favorites with each item's Tag pointing at its expression, then
    /// reselects by label text. Because the reselection is in finally, it still runs after an error
    /// has been shown.
    /// </summary>
    private void RefreshFavoritesList()
    {
        string text = null;
        try
        {
            if (this.lstFavorites.SelectedIndex >= 0)
            {
                text = this.lstFavorites.Items[this.lstFavorites.SelectedIndex].Text;
            }
            this.lstFavorites.Items.Clear();
            foreach (RasterExpression2 expression in this.favorites)
            {
                NListBoxItem item = new NListBoxItem() { Text = expression.GetLabel(), Tag = expression };
                this.lstFavorites.Items.Add(item);
            }
        }
        catch (Exception e)
        {
            AppHelpers.ShowErrorDialog(e, null);
        }
        finally
        {
            // For example, if "Slope" was selected at index 2 and still exists, it is selected
            // again; if it is gone, index 0 is selected, and an empty list leaves nothing
            // selected.
            if (text != null)
            {
                for (int i = 0; i < this.lstFavorites.Items.Count; i++)
                {
                    if (this.lstFavorites.Items[i].Text == text)
                    {
                        this.lstFavorites.SelectedIndex = i;
                        break;
                    }
                }
            }
            if (this.lstFavorites.SelectedIndex < 0 && this.lstFavorites.Items.Count > 0)
            {
                this.lstFavorites.SelectedIndex = 0;
            }
        }
    }

    private void FormRasterCalculator_Activated(object sender, EventArgs e)
    {
        // Activation is the cheap check for layers that were added or removed in the main window
        // while this dialog was inactive.
        RefreshLayersIfChanged();
    }

    private void RefreshLayersIfChanged()
    {
        // Any exception from the check or from the refresh is swallowed, so activation never
        // raises an error dialog and the lists stay as they were.
        try
        {
            if (this.layerCount != AppContext.MainForm.Viewer.Items.Count)
            {
                this.RefreshLayerLists();
            }
        }
        catch
        {
        }
    }

    private void RefreshLayerLists()
    {
        // The count is recorded before rebuilding, so the next activation skips the refresh unless
        // the viewer changes again.
        this.layerCount = AppContext.MainForm.Viewer.Items.Count;
        this.filesGallery.Items.Clear();
        foreach (string layerName in FormRasterCalculator.GetPixelLayerNames())
        {
            NGalleryItem item = new NGalleryItem();
            item.Label.Text = layerName;
            item.Label.Tag = layerName;
            // The information image is drawn over the right end of each row. The right text margin
            // equal to the image width keeps the name out from under it, and CreateInsertHandler
            // treats that area as the metadata button.
            item.Label.Image = Resources.information;
            item.Label.ImageTextRelation = ImageTextRelation.Overlay;
            item.Label.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            item.Label.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            int width = item.Label.ImageSize.Width;
            item.Label.TextMargins = new NPadding(0, 0, 0, width);
            this.filesGallery.Items.Add(item);
        }
        FormMain formMain = this.Owner as FormMain;
        if (formMain != null)
        {
            // The current selections are captured before the lists are cleared so they can be
            // reselected; an empty display falls back to the placeholder caption.
            string text = this.cmbSnap.DisplayText();
            string maskLayer = this.cmbMask.DisplayText();
            if (string.IsNullOrEmpty(maskLayer))
            {
                maskLayer = FormMain.InfoCaption();
            }
            if (string.IsNullOrEmpty(text))
            {
                text = FormMain.InfoCaption();
            }
            this.cmbMask.items.Clear();
            this.cmbSnap.items.Clear();
            // Index 0 of both lists is always the placeholder, which the other handlers treat as
            // meaning no layer chosen.
            this.cmbMask.items.Add(FormMain.InfoCaption());
            this.cmbSnap.items.Add(FormMain.InfoCaption());
            foreach (TGIS_Layer layer in formMain.Viewer.Items)
            {
                // Only layers with a file path are listed. Vector layers that support polygon or
                // multipatch shapes become mask candidates, and pixel layers become snap
                // candidates.
                if (!string.IsNullOrEmpty(layer.Path))
                {
                    TGIS_LayerVector vectorLayer = layer as TGIS_LayerVector;
                    if (vectorLayer != null)
                    {
                        if (VectorLayerExtensions.SupportsShapeType(vectorLayer, TGIS_ShapeType.MultiPatch) || VectorLayerExtensions.SupportsShapeType(vectorLayer, TGIS_ShapeType.Polygon))
                        {
                            this.cmbMask.items.Add(vectorLayer.Name);
                        }
                    }
                    else
                    {
                        TGIS_LayerPixel pixelLayer = layer as TGIS_LayerPixel;
                        if (pixelLayer != null)
                        {
                            this.cmbSnap.items.Add(pixelLayer.Name);
                        }
                    }
                }
            }
            this.SelectComboBoxItem(this.cmbMask, maskLayer);
            this.SelectComboBoxItem(this.cmbSnap, text);
            // Reloads the evaluator's pixel layers so that highlighting and parsing see the
            // current set of rasters.
            this.evaluator.LoadPixelLayers(formMain);
        }
    }

    /// <summary>
    /// When the text matches no item, including null, the selection falls back to the placeholder
    /// at index 0, so a list that has items is never left unselected.
    /// </summary>
    private void SelectComboBoxItem(ItemGridControl comboBox, string text)
    {
        comboBox.DisplayText(text);
        if (comboBox.SelectedIndex() < 0)
        {
            comboBox.SelectedIndex(0);
        }
    }

    /// <summary>
    /// Skips equal text so that reselecting a favorite does not fire TextChanged, which would
    /// restart validation and the highlighting pass.
    /// </summary>
    private void SetScintillaText(string text)
    {
        if (this.scintilla.Text.Equals(text))
        {
            return;
        }
        this.scintilla.Clear();
        this.scintilla.Text = text;
    }

    /// <summary>
    /// Returns null only when the popup cannot be activated, and otherwise the editor's
    /// SelectedName, or an empty string if the owner is not a FormMain. The caller treats null as
    /// "nothing shown".
    /// </summary>
    private string ShowFavoriteEditor(bool rename)
    {
        if (!MyPopup.CanActivate())
        {
            return null;
        }
        RasterExpression2 selected = null;
        string result = string.Empty;
        if (this.lstFavorites.SelectedIndex >= 0)
        {
            RasterExpression2 expression = this.lstFavorites.Items[this.lstFavorites.SelectedIndex].Tag as RasterExpression2;
            if (expression != null)
            {
                selected = expression;
            }
        }
        FormMain formMain = this.Owner as FormMain;
        if (formMain != null)
        {
            using (NPopup npopup = formMain.CreatePopup(this))
            {
                // In add mode the editor is seeded with the current expression and its Saved event
                // goes to OnFavoriteSaved. In rename mode nothing is hooked, and only the returned
                // name is used.
                RasterExpression favoriteEditor = new RasterExpression(this.scintilla.Text, rename);
                favoriteEditor.LoadPopup(npopup, selected);
                if (!rename)
                {
                    favoriteEditor.add_Saved(this.OnFavoriteSaved);
                }
                this.barFavorites.Tag = npopup;
                // Lines the popup up under whichever toolbar button opened it, the rename button
                // or the add button, with a 2-pixel upward overlap.
                int offsetX;
                if (rename)
                {
                    offsetX = this.pageCommandThree.VisualState.Bounds.Left;
                }
                else
                {
                    offsetX = this.pageCommandTwo.VisualState.Bounds.Left;
                }
                npopup.PlacementTarget = barFavorites;
                npopup.PlacementInfo.Offset = new NPoint(offsetX, -2);
                npopup.HostedControl = favoriteEditor;
                npopup.Size = new NSize(favoriteEditor.Size.Width, favoriteEditor.Size.Height);
                npopup.AcceptKey = Keys.None;
                npopup.Display();
                MyPopup.lastClickTime = DateTime.Now;
                // The name is read after Display returns and before the editor is disposed.
                // barFavorites.Tag holds the popup only while this runs.
                result = favoriteEditor.SelectedName;
                favoriteEditor.Dispose();
            }
        }
        this.barFavorites.Tag = null;
        return result;
    }

    /// <summary>
    /// A relative path is resolved against the project's base directory, or against the current
    /// directory via GetFullPath when there is no project. The result is written back to txtOutput;
    /// empty or rooted paths come back unchanged.
    /// </summary>
    private string ResolveOutputPath(string path)
    {
        if (!String.IsNullOrEmpty(path) && !Path.IsPathRooted(path))
        {
            CaptionTextBox textBox_ = this.txtOutput;
            // For example, with a base directory of D:\Work, "out.flt" becomes "D:\Work\out.flt".
            // btnRun resolves before it changes the current directory, so GetFullPath uses the
            // caller's directory.
            string fullPath = AppContext.MainForm.Project != null ? Path.Combine(AppContext.MainForm.Project.BaseDirectory, path) : Path.GetFullPath(path);
            path = fullPath;
            textBox_.Text = fullPath;
        }
        return path;
    }

    private void scintilla_TextChanged(object sender, EventArgs e)
    {
        // Restarting marks a new edit, so Application_Idle parses only after 250 ms without
        // further changes.
        validationStopwatch.Restart();
        scintilla.IndicatorCurrent = 8;
        // The indicator is cleared over the whole text before the quoted layer references are
        // rescanned.
        scintilla.IndicatorClearRange(0, scintilla.Text.Length);
        // Matches the shortest double-quoted run, optionally followed by @ and digits. For
        // example, in "dem"@2 + 1 the whole of "dem"@2 is one match, and if it is unknown the mark
        // covers the suffix too.
        foreach (System.Text.RegularExpressions.Match item in Regex.Matches(scintilla.Text, "\\\".+?\\\"(?:@\\d+)?"))
        {
            int closingQuote = item.Value.IndexOf('"', 1);
            // A run whose first inner character is itself a quote gives closingQuote 1 and is
            // skipped.
            if (closingQuote > 1)
            {
                string layerName = item.Value.Substring(1, closingQuote - 1);
                int at = layerName.IndexOf('@');
                // An '@' inside the quotes cuts the name, so "dem@1" is looked up as "dem". An '@'
                // at position 0 keeps the whole name.
                if (at > 0)
                {
                    layerName = layerName.Substring(0, at);
                }
                // The lookup is an exact, case-sensitive name comparison against the pixel layers
                // the evaluator last loaded.
                if (!this.evaluator.PixelLayers.Any((TGIS_LayerPixel pixelLayer) => layerName.Equals(pixelLayer.Name)))
                {
                    scintilla.IndicatorFillRange(item.Index, item.Length);
                }
            }
        }
    }

    private void FormRasterCalculator_FormClosing(object sender, FormClosingEventArgs e)
    {
        // Settings are saved before the Idle handler is removed, so the next instance's
        // LoadOptions sees this session's values.
        SaveOptions();
        decorator.Dispose();
        Application.Idle -= new EventHandler(this.Application_Idle);
    }

    private void SaveOptions()
    {
        FormRasterCalculator.lastOutputPath = this.txtOutput.Text;
        FormRasterCalculator.lastSnapLayer = this.cmbSnap.Text;
        FormRasterCalculator.lastSnapMode = this.GetSnapMode();
        FormRasterCalculator.lastMaskLayer = this.cmbMask.Text;
        FormRasterCalculator.lastDistance = this.txtDistance.Text;
        FormRasterCalculator.lastExpression = this.scintilla.Text;
        FormRasterCalculator.lastSelectedMaskOnly = this.chkSelectedMaskOnly.Checked;
    }

    private void Application_Idle(object sender, EventArgs e)
    {
        // Fires once per pause in typing: Reset stops the stopwatch, so it stays at zero until
        // TextChanged restarts it.
        if (this.validationStopwatch.ElapsedMilliseconds > ValidationDelayMs)
        {
            string value = this.scintilla.Text;
            string message;
            // The text is passed by ref, and any rewritten form is discarded here. The label shows
            // the parser's message on failure and is cleared on success.
            RasterExpression2 expression = this.evaluator.ParseExpression(ref value, out message);
            this.lblExprValid.Text = ((expression == null) ? message : string.Empty);
            this.validationStopwatch.Reset();
        }
    }

    private void lstFavorites_SelectedIndexChanged(object sender, EventArgs e)
    {
        // Loads the chosen favorite into the editor and focuses it. The finally block runs even on
        // the early return, so clearing the selection also disables rename and delete.
        try
        {
            if (this.lstFavorites.SelectedIndex < 0)
            {
                return;
            }
            RasterExpression2 expression = this.lstFavorites.Items[this.lstFavorites.SelectedIndex].Tag as RasterExpression2;
            if (expression != null)
            {
                this.SetScintillaText(expression.GetExpression());
            }
            this.scintilla.Focus();
        }
        catch (Exception value)
        {
            AppHelpers.ShowErrorDialog(value, null);
        }
        finally
        {
            bool enabled = false;
            if (this.lstFavorites.SelectedIndex >= 0 && this.lstFavorites.SelectedIndex < this.lstFavorites.Items.Count && this.lstFavorites.Items[this.lstFavorites.SelectedIndex].Tag is RasterExpression2)
            {
                enabled = true;
            }
            // Rename and delete are enabled only while a selected item carries a
            // RasterExpression2.
            this.pageCommandThree.Enabled = (this.editShapeCommand.Enabled = enabled);
        }
    }

    /// <summary>
    /// Receives the editor's Saved event in add mode. A saved expression whose label matches an
    /// existing item replaces that item's Tag and selects it; otherwise a new item is appended,
    /// selected and added to favorites.
    /// </summary>
    private void OnFavoriteSaved(object sender, EventArgs e)
    {
        PayloadEventArgs eventArgs = e as PayloadEventArgs;
        if (eventArgs != null && eventArgs.Expression != null)
        {
            for (int i = 0; i < this.lstFavorites.Items.Count; i++)
            {
                if (this.lstFavorites.Items[i].Tag is RasterExpression2 && this.lstFavorites.Items[i].Text == eventArgs.Expression.GetLabel())
                {
                    this.lstFavorites.Items[i].Tag = eventArgs.Expression;
                    // Selecting fires lstFavorites_SelectedIndexChanged, which loads the
                    // expression into the editor and updates the command states.
                    this.lstFavorites.SelectedIndex = i;
                    return;
                }
            }
            NListBoxItem item = new NListBoxItem() { Text = eventArgs.Expression.GetLabel(), Tag = eventArgs.Expression };
            this.lstFavorites.Items.Add(item);
            this.lstFavorites.SelectedIndex = this.lstFavorites.Items.Count - 1;
            this.favorites.Add(eventArgs.Expression);
        }
    }

    private void pageCommandTwo_Click(object sender, CommandEventArgs e)
    {
        try
        {
            // An empty editor has nothing to save, so the add popup is not shown.
            if (string.IsNullOrEmpty(this.scintilla.Text))
            {
                return;
            }
            this.ShowFavoriteEditor(false);
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Renames the selected favorite. A null result means the popup never opened, and a name equal
    /// to the old one ignoring case and surrounding spaces changes nothing; for example, "slope "
    /// against "Slope" returns early.
    /// </summary>
    private void pageCommandThree_Click(object sender, CommandEventArgs e)
    {
        try
        {
            if (this.lstFavorites.SelectedIndex < 0)
            {
                this.pageCommandThree.Enabled = false;
                return;
            }
            string oldName = this.lstFavorites.Items[this.lstFavorites.SelectedIndex].Text;
            string newName = this.ShowFavoriteEditor(true);
            if (newName != null)
            {
                if (AppHelpers.EqualsIgnoreCaseTrimmed(newName, oldName))
                {
                    return;
                }
                newName = newName.Trim();
                // The list label and the expression object are changed only after RenameExpression
                // reports success, so the display never runs ahead of the stored favorites.
                if (!string.IsNullOrEmpty(newName) && RasterExpression.RenameExpression(oldName, newName))
                {
                    this.lstFavorites.Items[this.lstFavorites.SelectedIndex].Text = newName;
                    RasterExpression2 expression = this.lstFavorites.Items[this.lstFavorites.SelectedIndex].Tag as RasterExpression2;
                    if (expression != null)
                    {
                        expression.Rename(newName);
                    }
                    this.lstFavorites.Refresh();
                }
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Deletes the selected favorite after a yes/no confirmation. The index is captured before the
    /// dialog, and both collections change only when DeleteExpression succeeds.
    /// </summary>
    private void editShapeCommand_Click(object sender, CommandEventArgs e)
    {
        try
        {
            if (this.lstFavorites.SelectedIndex < 0)
            {
                this.editShapeCommand.Enabled = false;
            }
            else
            {
                int selectedIndex = this.lstFavorites.SelectedIndex;
                string name = this.lstFavorites.Items[selectedIndex].Text;
                if (FormMessage.ShowTextWithKindAndIcon(string.Format(Localizer2.GetLocalizedString("1303"), name), MessageButtons.YesNo, MessageBoxIcon.Question) == DlgResult.Yes)
                {
                    if (RasterExpression.DeleteExpression(name))
                    {
                        // Only the first favorite whose label matches is removed, and the list
                        // item is removed by its saved index.
                        for (int i = 0; i < this.favorites.Count; i++)
                        {
                            if (this.favorites[i].GetLabel().Equals(name))
                            {
                                this.favorites.RemoveAt(i);
                                break;
                            }
                        }
                        this.lstFavorites.Items.RemoveAt(selectedIndex);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Builds the click handler shared by all four galleries. It formats the clicked item's
    /// Label.Tag with insertFormat and inserts the result into the editor; when the flag is set, a
    /// click on the row's right-hand icon shows the layer's details instead.
    /// </summary>
    private MouseEventHandler CreateInsertHandler(string insertFormat, bool insertWithParens)
    {
        return delegate (object sender, MouseEventArgs e)
        {
            NPoint location = new NPoint(e.Location);
            SeparatedGalleryPanel gallerypanel = sender as SeparatedGalleryPanel;
            if (gallerypanel != null)
            {
                NGalleryItem nGalleryItem = gallerypanel.ItemFromPoint(location);
                if (nGalleryItem != null)
                {
                    // The hit box is the icon plus label padding, placed at the right end of an
                    // item row.
                    NRectangle nrectangle = new NRectangle(NPoint.Empty, nGalleryItem.Label.ImageSize);
                    nrectangle.Width += nGalleryItem.Label.Padding.Width;
                    nrectangle.Height += nGalleryItem.Label.Padding.Height;
                    nrectangle.X = this.filesGallery.ItemSize.Width - nrectangle.Width;
                    // The click is mapped into row-local coordinates: X is clamped inside the row,
                    // and Y is reduced modulo the item height. For example, with 22-pixel rows a
                    // click at y=50 becomes 6.
                    location.X = Math.Min(location.X, this.filesGallery.ItemSize.Width - 1);
                    location.Y %= gallerypanel.ItemSize.Height;
                    // Only the files gallery passes true, so only layer rows show details; every
                    // other click inserts.
                    if (insertWithParens && nrectangle.Contains(location))
                    {
                        FormMessage.ShowTextWithIcon(this.GetItemMetaData(nGalleryItem), MessageBoxIcon.Asterisk);
                        return;
                    }
                    // The hosting popup is closed before inserting, so focus can return to the
                    // editor.
                    NPopup nPopup_ = this.functionsPopup.Tag as NPopup;
                    if (nPopup_ != null)
                    {
                        nPopup_.Close();
                    }
                    string inserted = string.Format(insertFormat, nGalleryItem.Label.Tag);
                    // The start of the selection, whichever of caret and anchor is smaller, is the
                    // base for the new caret position, because ReplaceSelection puts the text
                    // there.
                    int val = Math.Min(this.scintilla.CurrentPosition, this.scintilla.AnchorPosition);
                    if (this.scintilla.AnchorPosition != this.scintilla.CurrentPosition)
                    {
                        this.scintilla.ReplaceSelection(inserted);
                    }
                    else
                    {
                        this.scintilla.InsertText(this.scintilla.CurrentPosition, inserted);
                    }
                    int caretOffset = inserted.Length;
                    bool showCallTip = false;
                    // For call formats the caret is placed between the parentheses. For example,
                    // "{0}()" with Mask inserts "Mask()", six characters, so the caret lands at
                    // start+5 and the call tip opens; " {0} " with + leaves the caret after the
                    // trailing space.
                    if (insertFormat.EndsWith(")"))
                    {
                        caretOffset--;
                        showCallTip = true;
                    }
                    this.scintilla.CurrentPosition = val + caretOffset;
                    this.scintilla.AnchorPosition = this.scintilla.CurrentPosition;
                    this.scintilla.Focus();
                    if (showCallTip)
                    {
                        RasterFunctionEditor.ShowCallTip(this.scintilla);
                    }
                }
            }
        };
    }

    /// <summary>
    /// Shows the shared functionsPopup just under barExpression. The size allows for the shadow
    /// offset plus 20 extra pixels of height.
    /// </summary>
    private void optionsPopupCommand_Click(object sender, CommandEventArgs e)
    {
        try
        {
            if (!MyPopup.CanActivate())
            {
                return;
            }
            using (NPopup npopup = AppContext.MainForm.CreatePopup(this))
            {
                npopup.PlacementTarget = barExpression;
                npopup.PlacementInfo.Offset = new NPoint() { X = 2, Y = -2 };
                npopup.HostedControl = functionsPopup;
                npopup.Rounding = PopupRounding.None;
                npopup.Size = new NSize() { Width = functionsPopup.Size.Width + npopup.ShadowOffset.X, Height = functionsPopup.Size.Height + npopup.ShadowOffset.Y + 20 };
                // Both tags point at the live popup, so the gallery click handler can close it;
                // barExpression.Tag is cleared once Display returns.
                functionsPopup.Tag = npopup;
                barExpression.Tag = npopup;
                npopup.Display();
                MyPopup.lastClickTime = DateTime.Now;
            }
            this.barExpression.Tag = null;
        }
        catch (Exception e2)
        {
            AppHelpers.ShowErrorDialog(e2, null);
        }
    }

    private void pageCommandOne_Click(object sender, CommandEventArgs e)
    {
        // The call tip is cancelled as well, since one left open from the last function insert
        // would describe text that is gone.
        this.scintilla.ClearAll();
        if (this.scintilla.CallTipActive)
        {
            this.scintilla.CallTipCancel();
        }
        this.scintilla.Focus();
    }

    /// <summary>
    /// Builds the details text for a layer row: file name, grid size, extent, corner coordinates,
    /// cell size, value range and NoData. It returns an empty string when the tag is not a name or
    /// the layer is not a pixel layer.
    /// </summary>
    private string GetItemMetaData(NGalleryItem galleryItem)
    {
        StringBuilder stringBuilder = new StringBuilder();
        string layerName = galleryItem.Label.Tag as string;
        if (layerName != null)
        {
            FormMain formMain = this.Owner as FormMain;
            if (formMain != null)
            {
                TGIS_LayerPixel pixelLayer = VectorLayerExtensions.FindLayerByName(formMain.Viewer, layerName) as TGIS_LayerPixel;
                if (pixelLayer != null)
                {
                    string units = formMain.GetUnitsForCs(pixelLayer.CS);
                    string sentence;
                    if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
                    {
                        sentence = Localizer2.GetLocalizedString("4733") + AppConstants.WordSpacing();
                    }
                    else
                    {
                        sentence = AppHelpers.TitleCaseWords(Localizer2.GetLocalizedString("4337"));
                    }
                    string sentence2 = Localizer2.GetLocalizedString("5305");
                    FloatGrid grid = new FloatGrid();
                    // Thousands separators with at most two decimals; for example, 12345.678
                    // prints as "12,345.68".
                    string format = "#,##0.##";
                    // The grid is loaded from the layer to get the column and row counts, the
                    // extent and the cell sizes; the units come from the layer's coordinate
                    // system.
                    grid.LoadFromLayer(pixelLayer);
                    TGIS_Extent extent = grid.Extent();
                    stringBuilder.AppendLine(Localizer2.GetLocalizedString("7944") + ": " + pixelLayer.Name);
                    stringBuilder.AppendLine(Localizer2.GetLocalizedString("4276") + ": " + System.IO.Path.GetFileName(pixelLayer.Path));
                    stringBuilder.AppendLine(Localizer2.GetLocalizedString("8636") + ": " + grid.Columns().ToString(format));
                    stringBuilder.AppendLine(AppHelpers.TitleCaseWords(Localizer2.GetLocalizedString("917")) + ": " + grid.Rows().ToString(format));
                    stringBuilder.AppendLine();
                    stringBuilder.AppendLine(Localizer2.GetLocalizedString("1159") + ": " + ExtentExtensions.Width(extent).ToString(format) + " " + units);
                    stringBuilder.AppendLine(Localizer2.GetLocalizedString("3103") + ": " + ExtentExtensions.Height(extent).ToString(format) + " " + units);
                    stringBuilder.AppendLine(sentence + " X: " + extent.XMin.ToString(format) + " " + units);
                    stringBuilder.AppendLine(sentence + " Y: " + extent.YMin.ToString(format) + " " + units);
                    stringBuilder.AppendLine(sentence2 + " X: " + extent.XMax.ToString(format) + " " + units);
                    stringBuilder.AppendLine(sentence2 + " Y: " + extent.YMax.ToString(format) + " " + units);
                    string sentence3 = Localizer2.GetLocalizedString("10165");
                    stringBuilder.AppendLine(string.Format("{0} W: {1} {2}", sentence3, grid.CellWidth(), units));
                    stringBuilder.AppendLine(string.Format("{0} H: {1} {2}", sentence3, grid.CellHeight(), units));
                    stringBuilder.AppendLine();
                    // When the stored maximum is below the minimum, Recalculate is called before
                    // the range is printed.
                    if (pixelLayer.MaxHeight < pixelLayer.MinHeight)
                    {
                        pixelLayer.Recalculate();
                    }
                    stringBuilder.AppendLine(sentence + ": " + pixelLayer.MinHeight.ToString(format));
                    stringBuilder.AppendLine(sentence2 + ": " + pixelLayer.MaxHeight.ToString(format));
                    stringBuilder.AppendLine(string.Format("{0}: {1}", Localizer2.GetLocalizedString("3754"), pixelLayer.NoDataValue));
                }
            }
        }
        return stringBuilder.ToString();
    }

    private void flagCommand_Click(object sender, CommandEventArgs e)
    {
        // Opens the save dialog that writes the chosen path into txtOutput, using the output
        // label's text without its trailing suffix as the caption.
        FormPoints2DEM.ShowSaveDialog(this.txtOutput, AppHelpers.StripUnitSuffix(this.lblOutput.Text), null, null);
    }

    /// <summary>
    /// Validates the expression and the output path, applies the snap and mask settings, and
    /// evaluates the expression into a raster. It writes that raster as FLT or GRD, puts it back in
    /// the map where any old layer of the same name was, and restores the user's shape selection.
    /// </summary>
    private void btnRun_Click(object sender, EventArgs e)
    {
        string expressionText = this.scintilla.Text;
        string message;
        // The first parse checks the expression before any UI is disabled, so a bad expression
        // only shows the message and returns focus to the editor.
        if (this.evaluator.ParseExpression(ref expressionText, out message) == null)
        {
            FormMessage.ShowTextWithIcon(message, MessageBoxIcon.Hand);
            this.scintilla.Focus();
            return;
        }
        // The text is read again because ParseExpression takes it by ref; the second parse below
        // then starts from the raw editor text.
        expressionText = this.scintilla.Text;
        this.ResolveOutputPath(this.txtOutput.Text);
        if (!FormPoints2DEM.ValidateDemPath(this.txtOutput))
        {
            return;
        }
        this.btnRun.Enabled = false;
        this.scintilla.Enabled = false;
        base.UseWaitCursor = true;
        // The current directory is switched to the script folder for the evaluation and restored
        // in finally, whatever the outcome.
        string currentDirectory = Environment.CurrentDirectory;
        try
        {
            string path = this.ResolveOutputPath(this.txtOutput.Text);
            Environment.CurrentDirectory = ScriptBase.ScriptFolder;
            FormMain formMain = this.Owner as FormMain;
            if (formMain != null)
            {
                TGIS_LayerPixel snapLayer = null;
                // Snapping applies only when a real raster is chosen; otherwise the evaluator is
                // reset to no layer and SnapModes.None, so settings from an earlier run are not
                // reused.
                if (this.cmbSnap.SelectedIndex() > 0)
                {
                    snapLayer = formMain.Viewer.Get(this.cmbSnap.Text) as TGIS_LayerPixel;
                }
                if (snapLayer != null)
                {
                    this.evaluator.SnapLayer = snapLayer;
                    this.evaluator.SnapMode = this.GetSnapMode();
                }
                else
                {
                    this.evaluator.SnapLayer = null;
                    this.evaluator.SnapMode = SnapModes.None;
                }
                TGIS_LayerVector selectionLayer = null;
                List<long> list = null;
                // The selection on the current vector layer is captured now because adding the
                // output layer below changes the map; it is reapplied after the add.
                TGIS_LayerVector currentLayer = formMain.GetCurrentLayer() as TGIS_LayerVector;
                if (currentLayer != null)
                {
                    list = AppHelpers.GetSelectedShapeIds(currentLayer);
                    selectionLayer = currentLayer;
                }
                TGIS_LayerVector maskLayer = null;
                if (this.cmbMask.SelectedIndex() > 0)
                {
                    maskLayer = formMain.Viewer.Get(this.cmbMask.Text) as TGIS_LayerVector;
                }
                this.evaluator.MaskLayer = maskLayer;
                this.evaluator.ApplyMask = this.chkSelectedMaskOnly.Checked;
                // The buffer distance is passed as CellSize; text that does not parse becomes 0.
                this.evaluator.CellSize = AppHelpers.ParseDoubleOrZero(this.txtDistance.Text);
                // Parsing again after the snap and mask settings are set lets the evaluator use
                // them. ValidateScript and BuildMaskLayer then run only when the parse succeeds,
                // and any failure message is shown below.
                RasterExpression2 expression = this.evaluator.ParseExpression(ref expressionText, out message);
                TGIS_LayerPixel resultLayer = null;
                int extentMode = 0;
                string extentLayerName = null;
                if (expression != null && this.evaluator.ValidateScript(expressionText, out message))
                {
                    resultLayer = this.evaluator.BuildMaskLayer(expression, out message, out extentMode, out extentLayerName);
                }
                if (resultLayer == null)
                {
                    FormMessage.ShowTextWithIcon(message, MessageBoxIcon.Hand);
                }
                else
                {
                    string extension = Path.GetExtension(path);
                    TGIS_LayerPixel outputLayer = null;
                    // The output type follows the extension, compared with case and surrounding
                    // spaces ignored, so ".FLT " counts as FLT; any other extension is rejected
                    // with a message.
                    if (AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".flt"))
                    {
                        outputLayer = new TGIS_LayerFLT
                        {
                            Name = Path.GetFileNameWithoutExtension(path)
                        };
                    }
                    else if (AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".grd"))
                    {
                        outputLayer = new TGIS_LayerGRD
                        {
                            Name = Path.GetFileNameWithoutExtension(path)
                        };
                    }
                    if (outputLayer == null)
                    {
                        FormMessage.ShowText("Invalid file format.\r\n" + path);
                    }
                    else
                    {
                        // The new layer copies the result's coordinate system, extent and pixel
                        // dimensions before the pixels are imported, then takes the resolved path.
                        outputLayer.Build(null, resultLayer.CS, resultLayer.Extent, resultLayer.BitWidth, resultLayer.BitHeight);
                        outputLayer.ImportLayer(resultLayer, resultLayer.Extent);
                        outputLayer.Path = path;
                        int layerIndex;
                        // An existing layer of the same name has its properties saved to path.ini
                        // and its position recorded before it is deleted. Only when there was none
                        // and extentMode is 1 are the extent layer's properties copied to that
                        // file instead.
                        bool hasProperties = this.RemoveExistingLayer(outputLayer.Name, path, out layerIndex);
                        if (!hasProperties && extentMode == 1)
                        {
                            TGIS_Layer extentLayer = formMain.Viewer.Get(extentLayerName) as TGIS_Layer;
                            if (extentLayer != null)
                            {
                                hasProperties = true;
                                string iniPath = path + ".ini";
                                ProjectFile.WriteLayerPropertiesFile(extentLayer, iniPath);
                            }
                        }
                        new PixelRaster(outputLayer, false, 0).SaveLayer(!hasProperties);
                        formMain.AddLayerFromPath(path, true);
                        // A replaced layer returns to its old index; a new one goes after the
                        // active pixel layer.
                        if (layerIndex >= 0)
                        {
                            formMain.MoveLayerToIndex(outputLayer.Name, layerIndex);
                        }
                        else
                        {
                            formMain.MoveLayerAfter(outputLayer.Name, ViewerExtensions.GetActivePixelLayerName(formMain.Viewer));
                        }
                        // The selection is reapplied only if shapes were actually selected when
                        // the run started.
                        if (list != null && list.Count > 0)
                        {
                            formMain.SetCurrentLayer(selectionLayer);
                            VectorLayerExtensions.SetShapesSelected(selectionLayer, list, true);
                            formMain.RefreshAttributesAsync();
                        }
                        formMain.RefreshViewer();
                        formMain.SaveAll();
                        // Adding the output may replace a layer without changing the viewer's layer
                        // count, so this always reloads the galleries and combo lists to include it.
                        this.RefreshLayerLists();
                    }
                }
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        finally
        {
            Environment.CurrentDirectory = currentDirectory;
            AppContext.MainForm.CloseBar();
        }
        // These run after the try block because the catch handles every exception; the early
        // returns above happen before the UI was disabled.
        base.UseWaitCursor = false;
        this.scintilla.Enabled = true;
        this.btnRun.Enabled = true;
    }

    /// <summary>
    /// Returns true and the old index when a layer with this name existed; its properties are
    /// written to path.ini before deletion so the new file can reuse them. Otherwise it returns
    /// false with index -1, and an empty name always returns false.
    /// </summary>
    private bool RemoveExistingLayer(string layerName, string path, out int layerIndex)
    {
        layerIndex = -1;
        FormMain mainForm = AppContext.MainForm;
        if (string.IsNullOrEmpty(layerName))
        {
            return false;
        }
        TGIS_Layer existingLayer = mainForm.Viewer.Get(layerName) as TGIS_Layer;
        if (existingLayer != null)
        {
            string text = path + ".ini";
            ProjectFile.WriteLayerPropertiesFile(existingLayer, text);
            layerIndex = ViewerExtensions.FindLayerIndex(mainForm.Viewer, layerName);
            mainForm.DeleteLayerByName(layerName);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Intersection is checked before Union; when neither command is checked, SnapOnly is returned.
    /// </summary>
    private SnapModes GetSnapMode()
    {
        if (barSnap.GetIntersectionCommand().Checked)
        {
            return SnapModes.Intersection;
        }
        if (barSnap.GetUnionCommand().Checked)
        {
            return SnapModes.Union;
        }
        return SnapModes.SnapOnly;
    }

    /// <summary>
    /// Applies a mode by clicking its command, so the bar's own handling updates the checked
    /// states; any mode other than Intersection or Union falls to SetA.
    /// </summary>
    private void SetSnapping(SnapModes snapMode)
    {
        if (snapMode == SnapModes.Intersection)
        {
            barSnap.GetIntersectionCommand().PerformClick();
            return;
        }
        if (snapMode == SnapModes.Union)
        {
            barSnap.GetUnionCommand().PerformClick();
            return;
        }
        barSnap.GetSetACommand().PerformClick();
    }

    private void btnClose_Click(object sender, EventArgs e)
    {
        // Close is ignored while a run has btnRun disabled.
        if (!this.btnRun.Enabled)
        {
            return;
        }
        base.Close();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Designer-style layout and handler wiring for the buttons, toolbar commands and FormClosing.
    /// setText later replaces most of the literal captions set here.
    /// </summary>
    private void InitializeComponent()
    {
        this.btnRun = new NButton();
        this.btnClose = new NButton();
        this.lblExprValid = new System.Windows.Forms.Label();
        this.lblTitle = new System.Windows.Forms.Label();
        this.lblNotes = new System.Windows.Forms.Label();
        this.lblExpression = new System.Windows.Forms.Label();
        this.barExpression = new StyledToolbar();
        this.optionsPopupCommand = new NCommand();
        this.pageCommandOne = new NCommand();
        this.lstFavorites = new ThemedListBox();
        this.lblFavorites = new System.Windows.Forms.Label();
        this.barFavorites = new StyledToolbar();
        this.pageCommandTwo = new NCommand();
        this.pageCommandThree = new NCommand();
        this.editShapeCommand = new NCommand();
        this.cmbSnap = new ItemGridControl();
        this.lblSnap = new System.Windows.Forms.Label();
        this.pnlExpression = new NUIPanel();
        this.txtOutput = new CaptionTextBox();
        this.barOutput = new StyledToolbar();
        this.flagCommand = new NCommand();
        this.lblOutput = new System.Windows.Forms.Label();
        this.cmbMask = new ItemGridControl();
        this.chkSelectedMaskOnly = new NCheckBox();
        this.lblMasking = new System.Windows.Forms.Label();
        this.lblUnits = new System.Windows.Forms.Label();
        this.txtDistance = new NTextBox();
        this.lblDistance = new System.Windows.Forms.Label();
        this.chkMask = new NCheckBox();
        this.SuspendLayout();
        // 
        // btnRun
        // 
        this.btnRun.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        this.btnRun.Location = new Point(542, 543);
        this.btnRun.Name = "btnRun";
        this.btnRun.Size = new Size(75, 25);
        this.btnRun.TabIndex = 11;
        this.btnRun.Text = "Run";
        this.btnRun.TextImageRelation = TextImageRelation.TextBeforeImage;
        this.btnRun.UseVisualStyleBackColor = true;
        this.btnRun.Click += new EventHandler(this.btnRun_Click);
        // 
        // btnClose
        // 
        this.btnClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        this.btnClose.Location = new Point(623, 543);
        this.btnClose.Name = "btnClose";
        this.btnClose.Size = new Size(75, 25);
        this.btnClose.TabIndex = 12;
        this.btnClose.Text = "Close";
        this.btnClose.TextImageRelation = TextImageRelation.TextBeforeImage;
        this.btnClose.UseVisualStyleBackColor = true;
        this.btnClose.Click += new EventHandler(this.btnClose_Click);
        // 
        // lblExprValid
        // 
        this.lblExprValid.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        this.lblExprValid.AutoSize = true;
        this.lblExprValid.Location = new Point(298, 201);
        this.lblExprValid.Name = "lblExprValid";
        this.lblExprValid.Size = new Size(61, 13);
        this.lblExprValid.TabIndex = 8;
        this.lblExprValid.Text = "lblExprValid";
        this.lblExprValid.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        // 
        // lblTitle
        // 
        this.lblTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, (byte)0);
        this.lblTitle.Location = new Point(22, 19);
        this.lblTitle.Name = "lblTitle";
        this.lblTitle.Size = new Size(804, 13);
        this.lblTitle.TabIndex = 51;
        this.lblTitle.Text = "lblTitle";
        // 
        // lblNotes
        // 
        this.lblNotes.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        this.lblNotes.Location = new Point(22, 39);
        this.lblNotes.Name = "lblNotes";
        this.lblNotes.Size = new Size(676, 26);
        this.lblNotes.TabIndex = 50;
        this.lblNotes.Text = "lblNotes";
        // 
        // lblExpression
        // 
        this.lblExpression.AutoSize = true;
        this.lblExpression.Location = new Point(231, 201);
        this.lblExpression.Name = "lblExpression";
        this.lblExpression.Size = new Size(61, 13);
        this.lblExpression.TabIndex = 53;
        this.lblExpression.Text = "Expression:";
        this.lblExpression.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        // 
        // barExpression
        // 
        this.barExpression.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        this.barExpression.BackgroundType = BackgroundType.Transparent;
        this.barExpression.Commands.AddRange(new NCommand[] { this.optionsPopupCommand, this.pageCommandOne });
        this.barExpression.HasGripper = false;
        this.barExpression.Location = new Point(611, 188);
        this.barExpression.Name = "barExpression";
        this.barExpression.Size = new Size(87, 26);
        this.barExpression.Text = "tToolbar1";
        // 
        // optionsPopupCommand
        // 
        this.optionsPopupCommand.Properties.Style = CommandStyle.Text;
        this.optionsPopupCommand.Properties.Text = "Insert";
        this.optionsPopupCommand.Properties.TooltipHeading = false;
        this.optionsPopupCommand.Click += new CommandEventHandler(this.optionsPopupCommand_Click);
        // 
        // pageCommandOne
        // 
        this.pageCommandOne.Properties.Style = CommandStyle.Text;
        this.pageCommandOne.Properties.Text = "Clear";
        this.pageCommandOne.Properties.TooltipHeading = false;
        this.pageCommandOne.Click += new CommandEventHandler(this.pageCommandOne_Click);
        // 
        // lstFavorites
        // 
        this.lstFavorites.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
        this.lstFavorites.CheckBoxDataMember = "";
        this.lstFavorites.IntegralHeight = false;
        this.lstFavorites.Location = new Point(22, 217);
        this.lstFavorites.Name = "lstFavorites";
        this.lstFavorites.Size = new Size(188, 320);
        this.lstFavorites.TabIndex = 69;
        // 
        // lblFavorites
        // 
        this.lblFavorites.AutoSize = true;
        this.lblFavorites.Location = new Point(19, 201);
        this.lblFavorites.Name = "lblFavorites";
        this.lblFavorites.Size = new Size(53, 13);
        this.lblFavorites.TabIndex = 68;
        this.lblFavorites.Text = "Favorites:";
        this.lblFavorites.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        // 
        // barFavorites
        // 
        this.barFavorites.BackgroundType = BackgroundType.Transparent;
        this.barFavorites.Commands.AddRange(new NCommand[] { this.pageCommandTwo, this.pageCommandThree, this.editShapeCommand });
        this.barFavorites.HasGripper = false;
        this.barFavorites.Location = new Point(140, 188);
        this.barFavorites.Name = "barFavorites";
        this.barFavorites.Size = new Size(70, 26);
        this.barFavorites.Tag = "";
        // 
        // pageCommandTwo
        // 
        this.pageCommandTwo.Properties.ImageInfo.Image = Resources._16_addShape;
        this.pageCommandTwo.Properties.TooltipHeading = false;
        this.pageCommandTwo.Click += new CommandEventHandler(this.pageCommandTwo_Click);
        // 
        // pageCommandThree
        // 
        this.pageCommandThree.Properties.ImageInfo.Image = Resources.renameProject16;
        this.pageCommandThree.Properties.TooltipHeading = false;
        this.pageCommandThree.Click += new CommandEventHandler(this.pageCommandThree_Click);
        // 
        // editShapeCommand
        // 
        this.editShapeCommand.Properties.ImageInfo.Image = Resources._16_deleteShape;
        this.editShapeCommand.Properties.TooltipHeading = false;
        this.editShapeCommand.Click += new CommandEventHandler(this.editShapeCommand_Click);
        // 
        // cmbSnap
        // 
        this.cmbSnap.IsHighlighted(false);
        this.cmbSnap.HighlightColor(Color.White);
        this.cmbSnap.Caption(null);
        this.cmbSnap.PopupWidth(306);
        this.cmbSnap.IsActive(true);
        this.cmbSnap.Location = new Point(170, 98);
        this.cmbSnap.Name = "cmbSnap";
        this.cmbSnap.Size = new Size(306, 21);
        this.cmbSnap.TabIndex = 57;
        // 
        // lblSnap
        // 
        this.lblSnap.AutoSize = true;
        this.lblSnap.Location = new Point(22, 100);
        this.lblSnap.Name = "lblSnap";
        this.lblSnap.Size = new Size(42, 13);
        this.lblSnap.TabIndex = 56;
        this.lblSnap.Text = "lblSnap";
        this.lblSnap.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        // 
        // pnlExpression
        // 
        this.pnlExpression.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        this.pnlExpression.Location = new Point(234, 217);
        this.pnlExpression.Name = "pnlExpression";
        this.pnlExpression.Size = new Size(464, 320);
        this.pnlExpression.TabIndex = 75;
        this.pnlExpression.Text = "nuiPanel1";
        this.pnlExpression.UseCustomScrollBars = true;
        // 
        // txtOutput
        // 
        this.txtOutput.Caption = null;
        this.txtOutput.SetPasteFilterEnabled(false);
        this.txtOutput.Location = new Point(170, 68);
        this.txtOutput.Name = "txtOutput";
        this.txtOutput.Size = new Size(500, 21);
        this.txtOutput.TabIndex = 77;
        // 
        // barOutput
        // 
        this.barOutput.BackgroundType = BackgroundType.Transparent;
        this.barOutput.Commands.AddRange(new NCommand[] { this.flagCommand });
        this.barOutput.HasGripper = false;
        this.barOutput.Location = new Point(673, 65);
        this.barOutput.Name = "barOutput";
        this.barOutput.Size = new Size(26, 26);
        this.barOutput.Tag = "";
        // 
        // flagCommand
        // 
        this.flagCommand.Properties.ImageInfo.Image = Resources._16_openProject;
        // 
        // lblOutput
        // 
        this.lblOutput.AutoSize = true;
        this.lblOutput.Location = new Point(22, 70);
        this.lblOutput.Name = "lblOutput";
        this.lblOutput.Size = new Size(49, 13);
        this.lblOutput.TabIndex = 78;
        this.lblOutput.Text = "lblOutput";
        this.lblOutput.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        // 
        // cmbMask
        // 
        this.cmbMask.IsHighlighted(false);
        this.cmbMask.HighlightColor(Color.White);
        this.cmbMask.Caption(null);
        this.cmbMask.PopupWidth(306);
        this.cmbMask.IsActive(true);
        this.cmbMask.Location = new Point(170, 128);
        this.cmbMask.Name = "cmbMask";
        this.cmbMask.Size = new Size(306, 21);
        this.cmbMask.TabIndex = 80;
        // 
        // chkSelectedMaskOnly
        // 
        this.chkSelectedMaskOnly.ButtonProperties.BorderOffset = 2;
        this.chkSelectedMaskOnly.Location = new Point(376, 156);
        this.chkSelectedMaskOnly.Name = "chkSelectedMaskOnly";
        this.chkSelectedMaskOnly.Size = new Size(104, 21);
        this.chkSelectedMaskOnly.TabIndex = 82;
        this.chkSelectedMaskOnly.Text = "Selected only";
        // 
        // lblMasking
        // 
        this.lblMasking.AutoSize = true;
        this.lblMasking.Location = new Point(22, 130);
        this.lblMasking.Name = "lblMasking";
        this.lblMasking.Size = new Size(57, 13);
        this.lblMasking.TabIndex = 81;
        this.lblMasking.Text = "lblMasking";
        this.lblMasking.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        // 
        // lblUnits
        // 
        this.lblUnits.AutoSize = true;
        this.lblUnits.Location = new Point(497, 159);
        this.lblUnits.Name = "lblUnits";
        this.lblUnits.Size = new Size(75, 13);
        this.lblUnits.TabIndex = 85;
        this.lblUnits.Text = "Slope attribute";
        // 
        // txtDistance
        // 
        this.txtDistance.Location = new Point(301, 158);
        this.txtDistance.Name = "txtDistance";
        this.txtDistance.Size = new Size(68, 18);
        this.txtDistance.TabIndex = 83;
        // 
        // lblDistance
        // 
        this.lblDistance.AutoSize = true;
        this.lblDistance.Location = new Point(166, 159);
        this.lblDistance.Name = "lblDistance";
        this.lblDistance.Size = new Size(81, 13);
        this.lblDistance.TabIndex = 84;
        this.lblDistance.Text = "Buffer distance:";
        // 
        // chkMask
        // 
        this.chkMask.ButtonProperties.BorderOffset = 2;
        this.chkMask.Location = new Point(332, 158);
        this.chkMask.Name = "chkMask";
        this.chkMask.Size = new Size(104, 24);
        this.chkMask.TabIndex = 82;
        this.chkMask.Text = "Selected only";
        // 
        // FormRasterCalculator
        // 
        this.AutoScaleDimensions = new SizeF(6f, 13f);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.ClientSize = new Size(748, 580);
        this.Controls.Add(this.lblUnits);
        this.Controls.Add(this.txtDistance);
        this.Controls.Add(this.lblDistance);
        this.Controls.Add(this.cmbMask);
        this.Controls.Add(this.chkSelectedMaskOnly);
        this.Controls.Add(this.lblMasking);
        this.Controls.Add(this.txtOutput);
        this.Controls.Add(this.cmbSnap);
        this.Controls.Add(this.lblSnap);
        this.Controls.Add(this.barOutput);
        this.Controls.Add(this.lblOutput);
        this.Controls.Add(this.lblExprValid);
        this.Controls.Add(this.lblExpression);
        this.Controls.Add(this.lblTitle);
        this.Controls.Add(this.lblNotes);
        this.Controls.Add(this.lblFavorites);
        this.Controls.Add(this.barFavorites);
        this.Controls.Add(this.lstFavorites);
        this.Controls.Add(this.barExpression);
        this.Controls.Add(this.pnlExpression);
        this.Controls.Add(this.btnRun);
        this.Controls.Add(this.btnClose);
        this.MinimumSize = new Size(768, 408);
        this.Name = "FormRasterCalculator";
        this.ShowInTaskbar = true;
        this.SizeGripStyle = SizeGripStyle.Show;
        this.Text = "Raster Calculator";
        this.FormClosing += new FormClosingEventHandler(this.FormRasterCalculator_FormClosing);
        this.ResumeLayout(false);
        this.PerformLayout();
    }

    /// <summary>
    /// The tag equals the text, so CreateInsertHandler inserts exactly what the row shows,
    /// formatted by its gallery's pattern.
    /// </summary>
    private TableGalleryItem AddGalleryItem(SeparatedGalleryPanel gallery, string text)
    {
        TableGalleryItem item = new TableGalleryItem();
        item.Label.Tag = text;
        item.Label.Text = text;
        item.Label.Style.FontInfo = new NThemeFontInfo() { Name = this.Font.Name, Size = this.Font.Size, Style = FontStyleEx.Regular };
        gallery.Items.Add(item);
        return item;
    }

    /// <summary>
    /// Builds a single-selection vertical gallery with 268-pixel rows and a height scaled from 22,
    /// filled with the editor background color. The click handler passed in is its only action.
    /// </summary>
    internal static SeparatedGalleryPanel CreateGallery(MouseEventHandler mouseClickHandler)
    {
        SeparatedGalleryPanel gallery = new SeparatedGalleryPanel()
        {
            ItemSize = new NSize() { Width = 268, Height = AppHelpers.ScaleVertical(22) },
            SelectionMode = GalleryPanelSelectionMode.Single,
            ItemLayout = GalleryPanelLayout.Vertical
        };
        gallery.Dock = DockStyle.Fill;
        gallery.ShowFocusRect = false;
        gallery.ShadowInfo.Draw = false;
        gallery.FillInfo.FillStyle = Nevron.UI.WinForm.Controls.FillStyle.Solid;
        gallery.FillInfo.Color = AppContext.MainForm.EditorBackColor;
        gallery.MouseClick += mouseClickHandler;
        return gallery;
    }

    private SeparatedGalleryPanel CreateFilesGallery()
    {
        // Layer names are inserted wrapped in double quotes, the same form the TextChanged scan
        // checks against the known pixel layers.
        this.filesGallery = CreateGallery(this.CreateInsertHandler("\"{0}\"", true));
        this.RefreshLayerLists();
        return this.filesGallery;
    }

    private SeparatedGalleryPanel CreateFunctionsGallery()
    {
        // Operators are inserted with a space on each side. Separator lines mark where the
        // comparison operators begin and where NoData begins; firstComparison is the count after
        // the arithmetic operators, for example 4 if there are four of them.
        this.functionsGallery = CreateGallery(this.CreateInsertHandler(" {0} ", false));
        foreach (string op in ScriptExpressionEvaluator.ArithmeticOperators)
        {
            this.AddGalleryItem(this.functionsGallery, op);
        }
        int firstComparison = this.functionsGallery.Items.Count;
        foreach (string op in ScriptExpressionEvaluator.ComparisonOperators)
        {
            this.AddGalleryItem(this.functionsGallery, op);
        }
        ((TableGalleryItem)this.functionsGallery.Items[firstComparison]).ShowTopLine = true;
        foreach (string op in ScriptExpressionEvaluator.LogicalOperators)
        {
            this.AddGalleryItem(this.functionsGallery, op);
        }
        this.AddGalleryItem(this.functionsGallery, "NoData").ShowTopLine = true;
        return this.functionsGallery;
    }

    private SeparatedGalleryPanel CreateNeighborhoodGallery()
    {
        // Entries insert as a name with empty parentheses, and the caret is placed between them.
        // Mask and IsNull come first, then the keys of MathFunctionMap with a separator before the
        // first key and before "All".
        this.neighborhoodGallery = CreateGallery(this.CreateInsertHandler("{0}()", false));
        this.AddGalleryItem(this.neighborhoodGallery, "Mask");
        this.AddGalleryItem(this.neighborhoodGallery, "IsNull");
        int firstFunction = this.neighborhoodGallery.Items.Count;
        TableGalleryItem item;
        foreach (string name in ScriptExpressionEvaluator.MathFunctionMap.Keys)
        {
            item = this.AddGalleryItem(this.neighborhoodGallery, name);
            if (name == "All")
            {
                item.ShowTopLine = true;
            }
        }
        item = (TableGalleryItem)this.neighborhoodGallery.Items[firstFunction];
        item.ShowTopLine = true;
        return this.neighborhoodGallery;
    }

    private NGalleryPanel CreateZonalGallery()
    {
        // Entries insert as calls with the caret inside the parentheses. The names are the keys of
        // FilterTypeMap, with a separator before "Amean".
        this.zonalGallery = CreateGallery(this.CreateInsertHandler("{0}()", false));
        foreach (string name in ScriptExpressionEvaluator.FilterTypeMap.Keys)
        {
            TableGalleryItem item = this.AddGalleryItem(this.zonalGallery, name);
            if (name == "Amean")
            {
                item.ShowTopLine = true;
            }
        }
        return this.zonalGallery;
    }
}

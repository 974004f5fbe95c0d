/*
 * Implements a two-step dialog that computes a surcharge elevation for each node of the current
 * layer and can then write it to a chosen attribute. FieldNames must be assigned before the form
 * loads, because Load fills the attribute picker from it. The first Analyze click runs
 * AnalyzeNodes, which fills the grid and swaps pnlMain for pnlResults. The same button then writes
 * column 6 of every row back to the node shapes through ApplySurchargeElevations. Copy, Report and
 * grid selection all read the grid rows, so they only have content after analysis.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Text;

using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using PCSWMM;
using TatukGIS.NDK;

using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using LyrProp = PCSWMM.LyrProp;

#endregion

public class FormSetSurchargeEl : HelpAwareForm
{
    #region Constants

    /// <summary>
    /// Positions of the seven results-grid columns, in columnHeaders order. AnalyzeNodes fills
    /// cells by literal index: 1 holds the node invert, 3 and 4 the chosen conduit's offset and
    /// GetSectionWidth value, 5 the current value of the chosen attribute, and 6 the computed
    /// elevation.
    /// </summary>
    private const int NodeColumn = 0;
    private const int SurchargeColumn = 1;
    private const int LinkColumn = 2;
    private const int InOffsetColumn = 3;
    private const int OutOffsetColumn = 4;
    private const int DepthColumn = 5;
    private const int RimColumn = 6;

    #endregion

    #region Private Fields

    /// <summary>
    /// Header block for the report, formatted with unitLabel in ShowReport. It is chosen there when
    /// HasValidConduits returns true; badConduitOffsets is used otherwise.
    /// </summary>
    private readonly string noConnectingLinks = Localizer2.GetLocalizedString("7075") + Localizer2.GetLocalizedString("7076") + Localizer2.GetLocalizedString("7077") + "----------------------------------------------------------------------------------------";
    private readonly string badConduitOffsets = Localizer2.GetLocalizedString("7078") + Localizer2.GetLocalizedString("7076") + Localizer2.GetLocalizedString("7079") + "----------------------------------------------------------------------------------------";
    /// <summary>
    /// Shown in the link column for a node that has no conduit shapes, so its elevation stays at
    /// invert plus depth.
    /// </summary>
    private readonly string SurchargeElev = Localizer2.GetLocalizedString("7080");
    /// <summary>
    /// Shown in the link column when conduits exist but every crown lies above invert plus depth.
    /// </summary>
    private readonly string noInfo = Localizer2.GetLocalizedString("7081");
    private readonly string noInfoMsg = Localizer2.GetLocalizedString("7082");
    /// <summary>
    /// Seven headers. Entries other than 0 and 2 are format strings that receive unitLabel in Load.
    /// The constructor may rewrite entry 3 of this instance's array.
    /// </summary>
    private readonly string[] columnHeaders = new string[] {
			Localizer2.GetLocalizedString("6399"),
			Localizer2.GetLocalizedString("7083"),
			Localizer2.GetLocalizedString("7084"),
			Localizer2.GetLocalizedString("7085"),
			Localizer2.GetLocalizedString("7086"),
			Localizer2.GetLocalizedString("7087"),
			Localizer2.GetLocalizedString("7088")};

    private FormMain formMain;

    /// <summary>
    /// Current layer of the main form, captured in Load. It is used for selection, list lookup and
    /// the attribute write.
    /// </summary>
    private TatukGIS.NDK.TGIS_LayerVector layer;

    internal string[] FieldNames;

    /// <summary>
    /// Set by AnalyzeNodes when any row lacks a controlling conduit; ShowReport then appends
    /// noInfoMsg.
    /// </summary>
    private bool hasMissingInfo;

    private string unitLabel;

    /// <summary>
    /// Set on every grid selection change and cleared by SyncSelection. A burst of change events
    /// from one click or key press therefore causes only one map sync.
    /// </summary>
    private bool selectionChanged;

    private IContainer components;
    private NButton btnCancel;
    private NButton btnAnalyze;
    private NCheckBox chkSelectedOnly;
    private Label label3;
    private Label lblNote;
    private ItemGridControl cmbSurchargeElField;
    private Label lblRim;
    private NButton btnReport;
    private NButton btnCopy;
    private Panel pnlResults;
    private NCheckBox chkCenterSelection;
    private Label lblResults;
    private TimedContextMenu contextMenu;
    private NCommand optionsPopupCommand;
    private NListView grid;
    private Panel pnlMain;

    #endregion

    #region Constructors

    public FormSetSurchargeEl(FormMain mainForm)
    {
        HelpTopic = 87;
        InitializeComponent();
        btnCancel.Text = Localizer2.GetLocalizedString("3");
        btnAnalyze.Text = Localizer2.GetLocalizedString("6406");
        chkSelectedOnly.Text = Localizer2.GetLocalizedString("1782");
        label3.Text = Localizer2.GetLocalizedString("7089");
        lblRim.Text = Localizer2.GetLocalizedString("7090");
        btnReport.Text = Localizer2.GetLocalizedString("1360");
        btnCopy.Text = Localizer2.GetLocalizedString("451");
        chkCenterSelection.Text = Localizer2.GetLocalizedString("1287");
        lblResults.Text = string.Empty;
        optionsPopupCommand.Properties.Text = Localizer2.GetLocalizedString("13");
        Text = Localizer2.GetLocalizedString("7091");
        // text refers to the same array as columnHeaders, not a copy, so the Replace below changes
        // the header that Load later uses.
        string[] text = columnHeaders;
        if (!mainForm.HasValidConduits())
        {
            text[3] = text[3].Replace(AppConstants.TitleLabel, AppConstants.HeaderLabel);
        }
        formMain = mainForm;
        base.Owner = mainForm;
        FormMain.PrepareDialog(this);
        if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
        {
            label3.Font = new Font(Font.Name, Font.Size, FontStyle.Bold);
        }
        // Pushes the attribute picker right when the localized label would overlap it, keeping the
        // picker's right edge fixed. Example: label at X 25 and 160 wide gives 195; with the
        // picker at 179 it moves 16 to 195 and narrows from 140 to 124.
        int offset = AppHelpers.MeasureTextWidth(lblRim.Text, lblRim.Font) + 10 + lblRim.Location.X;
        if (offset > cmbSurchargeElField.Location.X)
        {
            offset -= cmbSurchargeElField.Location.X;
            cmbSurchargeElField.Location = new Point(cmbSurchargeElField.Location.X + offset, cmbSurchargeElField.Location.Y);
            cmbSurchargeElField.Width -= offset;
        }
    }

    #endregion

    #region Private Methods

    private void FormSetSurchargeEl_Load(object sender, EventArgs e)
    {
        NUIManager.ApplyPalette(this);
        base.BackColor = NUIManager.Palette.Control;
        lblNote.Text = Localizer2.GetLocalizedString("7092");
        // Widens the dialog to fit the localized note plus a 12-pixel margin. Cancel is then
        // right-aligned 12 pixels from the edge and Analyze sits 6 pixels to its left.
        int width = lblNote.Bounds.Right + 12;
        if (width > ClientSize.Width)
        {
            pnlMain.Width = width;
            ClientSize = new Size(width, ClientSize.Height);
            width = width - 12 - btnCancel.Width;
            btnCancel.Location = new Point(width, btnCancel.Location.Y);
            width = width - 6 - btnAnalyze.Width;
            btnAnalyze.Location = new Point(width, btnAnalyze.Location.Y);
        }
        layer = (TatukGIS.NDK.TGIS_LayerVector)formMain.GetCurrentLayer();
        // Selected-only is offered, and turned on by default, only when the layer has a selection.
        if (AppHelpers.HasSelectedShapes(layer))
        {
            chkSelectedOnly.Enabled = true;
            chkSelectedOnly.Checked = true;
        }
        else
        {
            chkSelectedOnly.Enabled = false;
        }
        // Preselects the attribute named SurchargeEl, ignoring case and surrounding spaces, and
        // falls back to the first field.
        cmbSurchargeElField.items.AddRange(FieldNames);
        for (int i = 0; i < FieldNames.Length; i++)
        {
            if (AppHelpers.EqualsIgnoreCaseTrimmed("SurchargeEl", FieldNames[i]))
            {
                cmbSurchargeElField.SelectedIndex(i);
                break;
            }
        }
        if (cmbSurchargeElField.SelectedIndex() < 0)
        {
            cmbSurchargeElField.SelectedIndex(0);
        }
        if (formMain.GetProject().UnitSystem == FieldCatalog.TUnitSystem.SI)
        {
            unitLabel = "m";
        }
        else
        {
            unitLabel = "ft";
        }
        // The node and link columns hold IDs, so they keep their header text unformatted and sort
        // alphabetically. Every other column gets the unit in its header and sorts as double.
        for (int j = 0; j < columnHeaders.Length; j++)
        {
            string value = (j == 0 || j == 2)
                ? this.columnHeaders[j]
                : string.Format(columnHeaders[j], (object)unitLabel);
            grid.Columns.Add("col" + j, value);

            if (j == 0 || j == 2)
            {
                grid.ExtendedColumns.Add(new NHeaderColumnExtendedInfo(grid.Columns[j],
                    ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter,
                    ContentAlignment.MiddleCenter, ImageTextRelation.ImageBeforeText,
                    null, new NPadding(4, 2, 2, 4), true, SortMode.Alphabetic, true));
            }
            else
            {
                grid.ExtendedColumns.Add(new NHeaderColumnExtendedInfo(grid.Columns[j],
                    ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter,
                    ContentAlignment.MiddleCenter, ImageTextRelation.ImageBeforeText,
                    null, new NPadding(4, 2, 2, 4), true, SortMode.NumericDouble, true));
            }
        }

        AppHelpers.StyleListView(grid);
        grid.HeaderHeight = 50;
        // The link column is 220 wide to fit IDs and the longer message texts; all others are 75.
        for (int k = 0; k < grid.Columns.Count; k++)
        {
            if (k == 2)
            {
                grid.Columns[k].Width = 220;
                continue;
            }
            grid.Columns[k].Width = 75;
        }
        // Results controls stay hidden until the first analysis replaces the input panel.
        pnlResults.Visible = false;
        btnCopy.Visible = false;
        btnReport.Visible = false;
        AppHelpers.ResizeCheckAndRadioButtons(pnlMain);
        AppHelpers.ResizeCheckAndRadioButtons(pnlResults);
    }

    private void btnCancel_Click(object sender, EventArgs e)
    {
        Close();
    }

    /// <summary>
    /// Handles both steps of the dialog. After analysis the button text is set to
    /// AppConstants.ErrorDialogTitle, so a text match means the second press. That press applies
    /// the values, but only when no simulation is running or busy. The button is then disabled so
    /// the write happens once.
    /// </summary>
    private void btnAnalyze_Click(object sender, EventArgs e)
    {
        if (btnAnalyze.Text == AppConstants.ErrorDialogTitle)
        {
            if (!formMain.GetSimulationRunner().IsRunning() && !formMain.GetSimulationRunner().IsBusy())
            {
                ApplySurchargeElevations();
                btnAnalyze.Enabled = false;
                btnCancel.Text = AppConstants.WarningDialogTitle;
                return;
            }
            formMain.GetSimulationRunner().ShowBusyMessage();
            return;
        }
        else
        {
            try
            {
                AppHelpers.ShowWaitCursor();
                // An empty attribute name stops here with a message and focus on the picker;
                // nothing is analyzed.
                if (string.IsNullOrEmpty(cmbSurchargeElField.Text))
                {
                    FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("7093"), MessageBoxIcon.Hand);
                    cmbSurchargeElField.Focus();
                }
                else
                {
                    // Layout switches even when AnalyzeNodes returns early with a message. In that
                    // case the grid is shown empty and the label reports zero rows.
                    AnalyzeNodes();
                    pnlResults.BringToFront();
                    pnlResults.Location = AppHelpers.ScalePoint(15, 10);
                    // Lines up Report, Analyze and Cancel left to right with 6-pixel gaps. The
                    // client area is sized to Cancel's bounds plus a 12-pixel margin, and the form
                    // is centred in the primary screen's working area.
                    int left = btnReport.Bounds.Right + 6;
                    btnAnalyze.Location = new Point(left, btnReport.Location.Y);
                    left = btnAnalyze.Bounds.Right + 6;
                    btnCancel.Location = new Point(left, btnReport.Location.Y);
                    ClientSize = new Size(btnCancel.Bounds.Right + 12, btnCancel.Bounds.Bottom + 12);
                    pnlResults.Visible = true;
                    btnCopy.Visible = true;
                    btnReport.Visible = true;
                    pnlMain.Visible = false;
                    Refresh();
                    btnAnalyze.Text = AppConstants.ErrorDialogTitle;
                    int width = (Screen.PrimaryScreen.WorkingArea.Width - Width) / 2;
                    int height = (Screen.PrimaryScreen.WorkingArea.Height - Height) / 2;
                    Location = new Point(width, height);
                    lblResults.Text = string.Format(Localizer2.GetLocalizedString("7094"), grid.Items.Count);
                }
            }
            finally
            {
                // In finally so the wait cursor is removed even when analysis throws.
                AppHelpers.ResetCursor();
            }
        }
    }

    /// <summary>
    /// Builds a case-insensitive set of names of the selected shapes, so ContainsKey in
    /// AnalyzeNodes matches node IDs regardless of case. It returns an empty dictionary when there
    /// is no layer or selected-only is off.
    /// </summary>
    private Dictionary<string, string> GetSelectedNodeNames()
    {
        Dictionary<string, string> dictionary = new Dictionary<string, string>(
            StringComparer.InvariantCultureIgnoreCase);
        if (layer != null && chkSelectedOnly.Checked)
        {
            List<long> list = AppHelpers.GetSelectedShapeIds(layer);
            for (int i = 0; i < list.Count; i++)
            {
                string name;
                TatukGIS.NDK.TGIS_Shape shape = layer.GetShape(list[i]).MakeEditable();
                if (shape == null)
                {
                    name = null;
                }
                else
                {
                    name = ShapeExtensions.GetName(shape);
                }
                string key = name;
                try
                {
                    // A repeated name or a null name makes Add throw. The exception is caught and
                    // written to the console, so repeats are kept once and a null name is left
                    // out.
                    dictionary.Add(key, key);
                }
                catch (Exception ex)
                {
                    Console.Write(ex.Message);
                }
            }
            return dictionary;
        }
        return dictionary;
    }

    /// <summary>
    /// Appends one grid row per included node that has a shape. A node's starting value is invert
    /// plus depth. It is lowered to the crown of any connected type-8 link whose crown does not
    /// exceed the current value. The result is the lowest such crown, and on a tie the later link
    /// wins because of &lt;=. Example, with offsets added to the invert: invert 100 and depth 5
    /// give 105. Link A with offset 0 and section 1.2 gives 101.2 and is taken. Link B with offset
    /// 0.5 and section 0.9 gives 101.4 and is not.
    /// </summary>
    private void AnalyzeNodes()
    {
        bool offsetsAreElevations = formMain.HasValidConduits();
        // Brings the project model up to date with the map before node lists and links are read.
        formMain.modelSync.Synchronize();
        // The project list is found at the layer's name index plus 3. A missing list stops with a
        // message naming the layer, and index 5 is rejected with its own message.
        int listIndex = formMain.GetLayerNameIndex(layer.Name) + 3;
        if (!formMain.GetProject().HasList(listIndex))
        {
            FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("7095"), layer.Name), MessageBoxIcon.Hand);
            return;
        }
        if (listIndex == 5)
        {
            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("7096"), MessageBoxIcon.Hand);
            return;
        }
        Dictionary<string, string> dictionary = null;
        if (chkSelectedOnly.Checked)
        {
            dictionary = GetSelectedNodeNames();
        }
        hasMissingInfo = false;
        // Sized by the whole list, but incremented only for rows actually added.
        ProgressCounter progress = new ProgressCounter(string.Format(Localizer2.GetLocalizedString("7097"), this.layer.Name), formMain.GetProject().Lists[listIndex].Count, false);
        foreach (System.Collections.Generic.KeyValuePair<string, PCSWMM.TObject> current in formMain.GetProject().Lists[listIndex])
        {
            TNode node = (TNode)current.Value;
            if (!chkSelectedOnly.Checked || dictionary.ContainsKey(node.ID))
            {
                TatukGIS.NDK.TGIS_Shape nodeShape = node.GetShape();
                // Nodes without a shape produce no row, so they are neither reported nor written.
                if (nodeShape != null)
                {
                    nodeShape = nodeShape.MakeEditable();
                    double invertElev = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(nodeShape, "InvertElev"));
                    double depth = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(nodeShape, "Depth"));
                    double surchargeElev = invertElev + depth;
                    string linkId = "";
                    double linkOffset = 0.0;
                    double linkHeight = 0.0;
                    bool found = false;
                    bool hasConduits = false;
                    for (int i = 0; i < node.Links.Count; i++)
                    {
                        TLink link = node.Links[i];
                        if (link.ObjType == 8)
                        {
                            TatukGIS.NDK.TGIS_Shape linkShape = formMain.shapeIndex.FindLinkShape(link.ID);
                            if (linkShape != null)
                            {
                                linkShape = linkShape.MakeEditable();
                                double offset = 0.0;
                                hasConduits = true;
                                double height = ShapeExtensions.GetSectionWidth(linkShape);
                                // Uses InOffset when the node is the link's first end and
                                // OutOffset when it is the second. A link that matches neither end
                                // keeps offset 0.
                                if (AppHelpers.EqualsIgnoreCaseTrimmed(link.Node1, node.ID))
                                {
                                    offset = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(linkShape, "InOffset"));
                                }
                                else if (AppHelpers.EqualsIgnoreCaseTrimmed(link.Node2, node.ID))
                                {
                                    offset = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(linkShape, "OutOffset"));
                                }
                                double crownElev;
                                // When HasValidConduits returns true, the offset is added to the
                                // node invert. Otherwise it is taken as an absolute elevation.
                                if (offsetsAreElevations)
                                {
                                    crownElev = invertElev + offset + height;
                                }
                                else
                                {
                                    crownElev = offset + height;
                                }
                                if (crownElev <= surchargeElev)
                                {
                                    linkId = link.ID;
                                    linkOffset = offset;
                                    linkHeight = height;
                                    surchargeElev = crownElev;
                                    found = true;
                                }
                            }
                        }
                    }
                    // Rounded to three decimals before display and before being written back, e.g.
                    // 101.23456 becomes 101.235.
                    surchargeElev = Math.Round(surchargeElev, 3);
                    ListViewItem listViewItem = new ListViewItem(node.ID);
                    // Creates all six empty sub-items first so the assignments below can index
                    // columns 1 to 6 directly.
                    for (int j = 1; j < columnHeaders.Length; j++)
                    {
                        listViewItem.SubItems.Add("");
                    }
                    listViewItem.SubItems[1].Text = invertElev.ToString();
                    listViewItem.SubItems[5].Text = AppHelpers.GetShapeFieldString(nodeShape, cmbSurchargeElField.Text);
                    listViewItem.SubItems[6].Text = surchargeElev.ToString();
                    if (found)
                    {
                        listViewItem.SubItems[2].Text = linkId;
                        listViewItem.SubItems[3].Text = linkOffset.ToString();
                        listViewItem.SubItems[4].Text = linkHeight.ToString();
                    }
                    else
                    {
                        // With no controlling conduit, column 6 keeps invert plus depth. The link
                        // cell shows which case applied, and the row is flagged for the report
                        // note.
                        if (hasConduits)
                        {
                            listViewItem.SubItems[2].Text = this.noInfo;
                        }
                        else
                        {
                            listViewItem.SubItems[2].Text = this.SurchargeElev;
                        }
                        hasMissingInfo = true;
                    }
                    grid.Items.Add(listViewItem);
                    progress.Increment(0);
                }
            }
        }
        progress.Finish();
    }

    /// <summary>
    /// Writes the column 6 text of every grid row into the chosen attribute of the matching node
    /// shape. That includes rows that kept invert plus depth. Nodes whose shape can no longer be
    /// found are collected, one line each, and logged once after the map and attribute views are
    /// refreshed.
    /// </summary>
    private void ApplySurchargeElevations()
    {
        TatukGIS.NDK.TGIS_Shape shape;
        // The picker is on the hidden input panel after analysis, so this is the same attribute
        // that column 5 was read from.
        string fieldName = cmbSurchargeElField.Text;
        System.Collections.Generic.List<LyrProp.TField> fields = LayerFieldConfig.GetFieldsByAttribute(this.layer, fieldName);
        StringBuilder stringBuilder = new StringBuilder();
        ProgressCounter progress = new ProgressCounter(string.Format(Localizer2.GetLocalizedString("7098"), fieldName), grid.Items.Count, false);
        for (int i = 0; i < grid.Items.Count; i++)
        {
            string nodeId = grid.Items[i].SubItems[0].Text;
            shape = formMain.shapeIndex.FindNodeShape(nodeId);
            if (shape == null)
            {
                stringBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("1998"), nodeId));
            }
            else
            {
                string value = grid.Items[i].SubItems[6].Text;
                shape = shape.MakeEditable();
                formMain.SetShapeAttribute(shape, fieldName, value, false, fields, false);
                progress.Increment(0);
            }
        }
        formMain.AddFieldExpression(this.layer, fieldName);
        progress.Finish();
        formMain.RefreshStatusSafe(false);
        formMain.RefreshStableView();
        formMain.RefreshAttributesAsync();
        string log = stringBuilder.ToString();
        if (!string.IsNullOrEmpty(log))
        {
            formMain.WriteLogMessage(log, AppConstants.ApplicationTitle);
        }
    }

    private void chkCenterSelection_CheckedChanged(object sender, EventArgs e)
    {
        if (chkCenterSelection.Checked)
        {
            formMain.ZoomToLayers(true);
        }
        grid.Focus();
    }

    private void btnCopy_Click(object sender, EventArgs e)
    {
        // Copying is refused while a simulation runs.
        if (formMain.GetSimulationRunner().IsRunning())
        {
            formMain.GetSimulationRunner().ShowBusyMessage();
            return;
        }
        // Builds tab-separated text: one header line from the column captions, then one line per
        // row with every column. The text variable is reused for each line.
        StringBuilder stringBuilder = new StringBuilder();
        string text = null;
        for (int i = 0; i < grid.Columns.Count; i++)
        {
            if (i == 0)
            {
                text = grid.Columns[i].Text;
            }
            else
            {
                text = text + "\t" + grid.Columns[i].Text;
            }
        }
        stringBuilder.AppendLine(text);
        for (int i = 0; i < grid.Items.Count; i++)
        {
            for (int j = 0; j < grid.Columns.Count; j++)
            {
                if (j == 0)
                {
                    text = grid.Items[i].SubItems[j].Text;
                }
                else
                {
                    text = text + "\t" + grid.Items[i].SubItems[j].Text;
                }
            }
            stringBuilder.AppendLine(text);
        }
        text = stringBuilder.ToString();
        Clipboard.SetText(text);
        grid.Focus();
    }

    private void btnReport_Click(object sender, EventArgs e)
    {
        if (formMain.GetSimulationRunner().IsRunning())
        {
            formMain.GetSimulationRunner().ShowBusyMessage();
            return;
        }
        ShowReport();
        grid.Focus();
    }

    /// <summary>
    /// Syncs the map selection after a mouse gesture changed the grid selection, then opens the
    /// context menu on a right click. Exceptions are only written to the console.
    /// </summary>
    private void grid_MouseUp(object sender, MouseEventArgs e)
    {
        try
        {
            if (selectionChanged)
            {
                SyncSelection();
            }
            if (e != null && e.Button == MouseButtons.Right)
            {
                contextMenu.Show(sender, Cursor.Position);
            }
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
        }
    }

    private void grid_KeyUp(object sender, KeyEventArgs e)
    {
        if (selectionChanged)
        {
            SyncSelection();
        }
    }

    private void grid_SelectedIndexChanged(object sender, EventArgs e)
    {
        selectionChanged = true;
    }

    private void SyncSelection()
    {
        selectionChanged = false;
        // Rebuilds the map selection from the selected grid rows, centring on it when Center
        // selection is checked.
        ShapeSelection selection = new ShapeSelection(grid, chkCenterSelection.Checked, false, null);
        selection.ProcessSelectedShapes(new Func<ListViewItem, TatukGIS.NDK.TGIS_Shape>(selection.GetShapeByItem), null, null);
    }

    /// <summary>
    /// Produces a fixed-width, tab-separated text report of the grid rows and shows it read-only
    /// and modally. An empty grid gives empty text, which ends in a message instead of the editor.
    /// </summary>
    private void ShowReport()
    {
        StringBuilder stringBuilder = new StringBuilder();
        if (grid.Items.Count > 0)
        {
            stringBuilder.AppendLine(AppHelpers.BuildCopyrightLine(Localizer2.GetLocalizedString("7099"), formMain.projectInfo.ProjectName));
            stringBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("7100"), grid.Items.Count));
            string text = string.Empty;
            if (formMain.HasValidConduits())
            {
                text = string.Format(noConnectingLinks, unitLabel);
            }
            else
            {
                text = string.Format(badConduitOffsets, this.unitLabel);
            }
            stringBuilder.AppendLine(text);
            for (int i = 0; i < grid.Items.Count; i++)
            {
                text = grid.Items[i].SubItems[2].Text;
                // A space after the first character marks the link cell as one of the message
                // texts rather than an ID. It is padded to 30 and the offset and size columns are
                // replaced by blanks.
                if (text.IndexOf(' ') > 0)
                {
                    text = AppHelpers.PadWithSpaces(30, text) + "\t" + AppHelpers.PadWithSpaces(10, " ") + "\t";
                }
                else
                {
                    text = AppHelpers.PadWithSpaces(10, text) + "\t" + AppHelpers.PadWithSpaces(10, grid.Items[i].SubItems[3].Text) + "\t" + AppHelpers.PadWithSpaces(10, grid.Items[i].SubItems[4].Text) + "\t";
                }
                // Each line holds the node ID, column 1, the link part and column 5; the computed
                // value in column 6 is not part of it.
                text = AppHelpers.PadWithSpaces(10, grid.Items[i].SubItems[0].Text) + "\t" + AppHelpers.PadWithSpaces(10, grid.Items[i].SubItems[1].Text) + "\t" + text + grid.Items[i].SubItems[5].Text;
                stringBuilder.AppendLine(text);
            }
            if (hasMissingInfo)
            {
                stringBuilder.AppendLine(noInfoMsg);
            }
        }
        string report = stringBuilder.ToString();
        if (report == null || report == "")
        {
            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("7101"), MessageBoxIcon.Hand);
            return;
        }
        FormTextEditor formTextEditor = new FormTextEditor(formMain, true, this.Text);
        formTextEditor.IsEditable = false;
        formTextEditor.SetText(report);
        formTextEditor.ShowDialog();
    }

    /// <summary>
    /// Select All from the context menu or Ctrl+A. It marks every row selected, then syncs the map
    /// once through the same flag that the mouse and key handlers use.
    /// </summary>
    private void optionsPopupCommand_Click(object sender, CommandEventArgs e)
    {
        for (int i = 0; i < grid.Items.Count; i++)
        {
            grid.Items[i].Selected = true;
        }
        grid.Refresh();
        if (selectionChanged)
        {
            SyncSelection();
        }
        grid.Focus();
    }

    /// <summary>
    /// Releases the Ctrl+A shortcut and the owner link, and disposes the context menu.
    /// </summary>
    private void FormSetSurchargeEl_FormClosing(object sender, FormClosingEventArgs e)
    {
        optionsPopupCommand.Properties.Shortcut = null;
        base.Owner = null;
        AppHelpers.DisposeContextMenu(contextMenu);
    }

    #endregion

    #region Windows Form Designer generated code

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Designer layout. pnlMain holds the inputs and pnlResults holds the grid, but pnlResults
    /// starts to the right of the 466-wide client area until btnAnalyze_Click moves and shows it.
    /// Most texts set here are replaced by localized ones in the constructor or Load.
    /// </summary>
    private void InitializeComponent()
    {
        btnCancel = new NButton();
        btnAnalyze = new NButton();
        chkSelectedOnly = new NCheckBox();
        label3 = new Label();
        lblNote = new Label();
        cmbSurchargeElField = new ItemGridControl();
        lblRim = new Label();
        btnReport = new NButton();
        btnCopy = new NButton();
        pnlResults = new Panel();
        grid = new NListView();
        chkCenterSelection = new NCheckBox();
        lblResults = new Label();
        contextMenu = new TimedContextMenu();
        optionsPopupCommand = new NCommand();
        pnlMain = new Panel();
        pnlResults.SuspendLayout();
        pnlMain.SuspendLayout();
        SuspendLayout();
        //
        // btnCancel
        //
        btnCancel.DialogResult = DialogResult.Cancel;
        btnCancel.Location = new Point(372, 146);
        btnCancel.Name = "btnCancel";
        btnCancel.Size = new Size(75, 23);
        btnCancel.TabIndex = 8;
        btnCancel.Text = "&Cancel";
        btnCancel.Click += new EventHandler(btnCancel_Click);
        //
        // btnAnalyze
        //
        btnAnalyze.Location = new Point(291, 146);
        btnAnalyze.Name = "btnAnalyze";
        btnAnalyze.Size = new Size(75, 23);
        btnAnalyze.TabIndex = 7;
        btnAnalyze.Text = "&Analyze...";
        btnAnalyze.Click += new EventHandler(btnAnalyze_Click);
        //
        // chkSelectedOnly
        //
        chkSelectedOnly.ButtonProperties.BorderOffset = 2;
        chkSelectedOnly.Location = new Point(28, 123);
        chkSelectedOnly.Name = "chkSelectedOnly";
        chkSelectedOnly.Size = new Size(180, 17);
        chkSelectedOnly.TabIndex = 2;
        chkSelectedOnly.Text = "Selected entities only";
        //
        // label3
        //
        label3.AutoSize = true;
        label3.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, (byte)0);
        label3.Location = new Point(25, 19);
        label3.Name = "label3";
        label3.Size = new Size(200, 13);
        label3.TabIndex = 39;
        label3.Text = "Compute pipe surcharge elevation";
        //
        // lblNote
        //
        lblNote.AutoSize = true;
        lblNote.Location = new Point(25, 39);
        lblNote.Name = "lblNote";
        lblNote.Size = new Size(0, 13);
        lblNote.TabIndex = 38;
        //
        // cmbSurchargeElField
        //
        cmbSurchargeElField.Location = new Point(179, 88);
        cmbSurchargeElField.Name = "cmbSurchargeElField";
        cmbSurchargeElField.Size = new Size(140, 19);
        cmbSurchargeElField.TabIndex = 1;
        //
        // lblRim
        //
        lblRim.AutoSize = true;
        lblRim.Location = new Point(25, 90);
        lblRim.Name = "lblRim";
        lblRim.Size = new Size(143, 13);
        lblRim.TabIndex = 45;
        lblRim.Text = "Surcharge elevation attribute";
        //
        // btnReport
        //
        btnReport.Location = new Point(467, 416);
        btnReport.Name = "btnReport";
        btnReport.Size = new Size(75, 23);
        btnReport.TabIndex = 6;
        btnReport.Text = "&Report";
        btnReport.Click += new EventHandler(btnReport_Click);
        //
        // btnCopy
        //
        btnCopy.Location = new Point(386, 416);
        btnCopy.Name = "btnCopy";
        btnCopy.Size = new Size(75, 23);
        btnCopy.TabIndex = 5;
        btnCopy.Text = "Copy";
        btnCopy.Click += new EventHandler(btnCopy_Click);
        //
        // pnlResults
        //
        pnlResults.Controls.Add(grid);
        pnlResults.Controls.Add(chkCenterSelection);
        pnlResults.Controls.Add(lblResults);
        pnlResults.Location = new Point(548, 19);
        pnlResults.Name = "pnlResults";
        pnlResults.Size = new Size(692, 395);
        pnlResults.TabIndex = 64;
        //
        // grid
        //
        grid.AlternateRowColorBackColor = Color.Empty;
        grid.AlternateRows = true;
        grid.BackColor = Color.FromArgb(245, 245, 245);
        grid.ForeColor = Color.Red;
        grid.FullRowSelect = true;
        grid.GridLines = true;
        grid.HeaderHeight = 32;
        grid.Location = new Point(1, 34);
        grid.Name = "grid";
        grid.Size = new Size(689, 359);
        grid.TabIndex = 4;
        grid.UseCompatibleStateImageBehavior = false;
        grid.View = View.Details;
        grid.SelectedIndexChanged += new EventHandler(grid_SelectedIndexChanged);
        grid.MouseUp += new MouseEventHandler(grid_MouseUp);
        grid.KeyUp += new KeyEventHandler(grid_KeyUp);
        //
        // chkCenterSelection
        //
        chkCenterSelection.ButtonProperties.BorderOffset = 2;
        chkCenterSelection.Location = new Point(585, 9);
        chkCenterSelection.Name = "chkCenterSelection";
        chkCenterSelection.Size = new Size(107, 24);
        chkCenterSelection.TabIndex = 3;
        chkCenterSelection.Text = "Center selection";
        chkCenterSelection.CheckedChanged += new EventHandler(chkCenterSelection_CheckedChanged);
        //
        // lblResults
        //
        lblResults.AutoSize = true;
        lblResults.Location = new Point(5, 5);
        lblResults.Name = "lblResults";
        lblResults.Size = new Size(29, 13);
        lblResults.TabIndex = 53;
        lblResults.Text = "label";
        //
        // contextMenu
        //
        contextMenu.Commands.AddRange(new NCommand[] { optionsPopupCommand });
        contextMenu.MenuOptions.ColumnOnLeft = false;
        //
        // optionsPopupCommand
        //
        optionsPopupCommand.Properties.Shortcut = new NShortcut(Keys.A, Nevron.UI.WinForm.Controls.ModifierKeys.Control);
        optionsPopupCommand.Properties.Text = "Select All";
        optionsPopupCommand.Click += new CommandEventHandler(optionsPopupCommand_Click);
        //
        // pnlMain
        //
        pnlMain.Controls.Add(label3);
        pnlMain.Controls.Add(lblNote);
        pnlMain.Controls.Add(chkSelectedOnly);
        pnlMain.Controls.Add(lblRim);
        pnlMain.Controls.Add(cmbSurchargeElField);
        pnlMain.Location = new Point(0, 0);
        pnlMain.Name = "pnlMain";
        pnlMain.Size = new Size(449, 152);
        pnlMain.TabIndex = 67;
        //
        // FormSetSurchargeEl
        //
        AcceptButton = btnAnalyze;
        AutoScaleDimensions = new SizeF(6f, 13f);
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = btnCancel;
        ClientSize = new Size(466, 185);
        Controls.Add(btnCancel);
        Controls.Add(btnAnalyze);
        Controls.Add(pnlMain);
        Controls.Add(btnReport);
        Controls.Add(btnCopy);
        Controls.Add(pnlResults);
        FormBorderStyle = FormBorderStyle.Fixed3D;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "FormSetSurchargeEl";
        ShowIcon = false;
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterScreen;
        Text = "Set Surcharge Elev.";
        Load += new EventHandler(FormSetSurchargeEl_Load);
        FormClosing += new FormClosingEventHandler(FormSetSurchargeEl_FormClosing);
        pnlResults.ResumeLayout(false);
        pnlResults.PerformLayout();
        pnlMain.ResumeLayout(false);
        pnlMain.PerformLayout();
        ResumeLayout(false);
    }

    #endregion
}

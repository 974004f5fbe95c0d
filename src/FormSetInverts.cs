/*
 * A dialog computes new invert values for nodes and writes them to the node shapes' InvertElev
 * field in two steps. The first Analyze press collects target nodes from the chosen layers and
 * fills the grid by one of two methods. One interpolates along link lengths between the nearest
 * upstream and downstream nodes that already have a nonzero Data[7] value; the other takes the
 * lowest end value of the node's ObjType 8 links minus a drop. ShowResults then swaps panels and
 * relabels the button, so the next press applies the grid's computed column to the shapes. Copy
 * and Report export the grid, and grid selection is mirrored onto the map.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using PCSWMM;
using Nevron.UI.WinForm.Controls;
using Nevron.UI;
using TatukGIS.NDK;

public partial class FormSetInverts : HelpAwareForm
{
    /// <summary>
    /// Grid column indexes by role in the length-weighted layout; ColumnLowestInvert (5) is the
    /// new-value column of the lowest-elevation layout.
    /// </summary>
    private const int ColumnName = 0;

    private const int ColumnType = 1;

    private const int ColumnExistingInvert = 6;

    private const int ColumnNewInvert = 7;

    private const int ColumnComment = 8;

    private const int ColumnUpstreamInvert = 2;

    private const int ColumnDownstreamInvert = 4;

    private const int ColumnLowestInvert = 5;

    private FormMain formMain;

    /// <summary>
    /// Maps a link ID to the LinkPair under which the search first reached it; the pair's
    /// SecondLink is the link it came from, so walking pairs back rebuilds a path. Cleared before
    /// each search.
    /// </summary>
    private Dictionary<string, LinkPair> linkParents;

    /// <summary>
    /// Node IDs already given a row in the length-weighted pass, with their rounded value.
    /// ComputeLengthWeighted skips these, so a node filled as part of an earlier path is not
    /// computed twice.
    /// </summary>
    private Dictionary<string, double> computedInverts;

    /// <summary>
    /// Deduplicated node IDs collected for this run; values are always 0.0 and only the keys are
    /// read. AddInterpolatedRows writes rows only for nodes in this set.
    /// </summary>
    private Dictionary<string, double> targetNodes;

    /// <summary>
    /// Units text chosen from the project's unit system in Load. It is shown beside the drop box
    /// and fills the {0} slot of column and report headers.
    /// </summary>
    private string unitsLabel;

    /// <summary>
    /// Names of shapes picked while 'selected only' is on, rebuilt by CollectNodes. When non-empty,
    /// the link searches first try links whose far end is another selected node.
    /// </summary>
    private Dictionary<string, int> selectedNodes;

    /// <summary>
    /// Set when the grid selection changes and cleared by SelectShapesFromGrid, so the map is
    /// synced once per mouse or key release rather than once per index change.
    /// </summary>
    private bool selectionChanged;

    private IContainer components;

    private Label label3;

    private Label timeLabel;

    private NCheckBox chkSelectedOnly;

    private NButton btnCancel;

    private NButton btnAnalyze;

    private NRadioButton optAllLayers;

    private NRadioButton optCurrLayer;

    private NButton btnReport;

    private NButton btnCopy;

    private Panel pnlResults;

    private NCheckBox chkCenterSelection;

    private Label lblResults;

    private NCommand optionsPopupCommand;

    private NListView grid;

    private NRadioButton optLengthWeighted;

    private NRadioButton optLowestEl;

    private Label label1;

    private Panel panel1;

    private Label label2;

    private Panel panel2;

    private NRadioButton optMissing;

    private NRadioButton optAllNodes;

    private Label label4;

    private Label lblUnits;

    private CaptionTextBox txtDrop;

    private Panel pnlMain;

    private NCheckBox chkIgnoreZero;

    private NCheckBox chkShowProfile;

    private TimedContextMenu contextMenu;

    /// <summary>
    /// Report header templates; WriteReport fills their {0} with unitsLabel.
    /// </summary>
    private readonly string lengthWeightedReportHeader = Localizer2.GetLocalizedString("6970") + Localizer2.GetLocalizedString("6971") + Localizer2.GetLocalizedString("6972") + "-----------------------------------------------------------------------------------------------------------------------------------------";

    private readonly string lowestElReportHeader = Localizer2.GetLocalizedString("6973") + Localizer2.GetLocalizedString("6974") + "--------------------------------------------------------------------------------------------------------";

    /// <summary>
    /// Nine length-weighted headers. Indexes 0, 1 and 8 are used as they are; the rest are format
    /// strings filled with unitsLabel. Column 6 holds the existing value and column 7 the new one.
    /// </summary>
    private readonly string[] lengthWeightedColumns = new string[9]
    {
        Localizer2.GetLocalizedString("6399"),
        Localizer2.GetLocalizedString("6400"),
        Localizer2.GetLocalizedString("6975"),
        Localizer2.GetLocalizedString("6976"),
        Localizer2.GetLocalizedString("6977"),
        Localizer2.GetLocalizedString("6978"),
        Localizer2.GetLocalizedString("6401"),
        Localizer2.GetLocalizedString("6402"),
        Localizer2.GetLocalizedString("6724")
    };

    /// <summary>
    /// Six lowest-elevation headers. Indexes 4 and 5 take unitsLabel, and column 5 holds the value
    /// that gets applied.
    /// </summary>
    private readonly string[] lowestElColumns = new string[6]
    {
        Localizer2.GetLocalizedString("6399"),
        Localizer2.GetLocalizedString("6400"),
        Localizer2.GetLocalizedString("6980"),
        Localizer2.GetLocalizedString("6981"),
        Localizer2.GetLocalizedString("6401"),
        Localizer2.GetLocalizedString("6402")
    };

    /// <summary>
    /// Localizes the controls, sizes the dialog to fit pnlMain plus the button row, and creates the
    /// case-insensitive dictionaries.
    /// </summary>
    public FormSetInverts(FormMain mainForm)
    {
        HelpTopic = 82;
        InitializeComponent();
        label3.Text = Localizer2.GetLocalizedString("6982");
        timeLabel.Text = Localizer2.GetLocalizedString("6983");
        chkSelectedOnly.Text = Localizer2.GetLocalizedString("6718");
        btnCancel.Text = Localizer2.GetLocalizedString("3");
        btnAnalyze.Text = Localizer2.GetLocalizedString("6406");
        optAllLayers.Text = Localizer2.GetLocalizedString("6984");
        optCurrLayer.Text = Localizer2.GetLocalizedString("6985");
        btnReport.Text = Localizer2.GetLocalizedString("1291");
        btnCopy.Text = Localizer2.GetLocalizedString("451");
        chkShowProfile.Text = Localizer2.GetLocalizedString("654");
        chkCenterSelection.Text = Localizer2.GetLocalizedString("1287");
        lblResults.Text = string.Empty;
        optionsPopupCommand.Properties.Text = Localizer2.GetLocalizedString("13");
        optLengthWeighted.Text = Localizer2.GetLocalizedString("6986");
        optLowestEl.Text = Localizer2.GetLocalizedString("6987");
        label1.Text = Localizer2.GetLocalizedString("4653") + AppConstants.ColonSeparator();
        label2.Text = Localizer2.GetLocalizedString("6541");
        optMissing.Text = Localizer2.GetLocalizedString("6988");
        optAllNodes.Text = Localizer2.GetLocalizedString("6989");
        label4.Text = Localizer2.GetLocalizedString("6990");
        chkIgnoreZero.Text = Localizer2.GetLocalizedString("6991");
        Text = Localizer2.GetLocalizedString("6992");
        formMain = mainForm;
        Owner = mainForm;
        // Leaves 12 pixels above and below the Analyze button, which sits under pnlMain.
        int height = pnlMain.Bounds.Bottom + 12 + btnAnalyze.Height + 12;
        ClientSize = new Size(pnlMain.Bounds.Right + 12, height);
        chkShowProfile.CheckedChanged += chkShowProfile_CheckedChanged;
        FormMain.ApplyButtonTheme(this);
        if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
        {
            label3.Font = new Font(Font.Name, Font.Size, FontStyle.Bold);
        }
        linkParents = new Dictionary<string, LinkPair>(StringComparer.InvariantCultureIgnoreCase);
        computedInverts = new Dictionary<string, double>(StringComparer.InvariantCultureIgnoreCase);
        targetNodes = new Dictionary<string, double>(StringComparer.InvariantCultureIgnoreCase);
        // If the localized drop label ends past the text box, the box and its units label are
        // shifted right, 6 pixels apart, so they do not overlap.
        int x = label4.Bounds.Right + 6;
        if (x > txtDrop.Location.X)
        {
            txtDrop.Location = new Point(x, txtDrop.Location.Y);
            x = x + txtDrop.Width + 6;
            lblUnits.Location = new Point(x, lblUnits.Location.Y);
        }
    }

    /// <summary>
    /// Decides which 'apply to' option is available. The current-layer option is offered only for a
    /// non-pixel layer whose name index plus 3 is a project node list, the same +3 offset
    /// GetNodeTypeLabel uses; otherwise 'all layers' is forced. 'Selected only' starts checked when
    /// that layer has a selection.
    /// </summary>
    private void FormSetInverts_Load(object sender, EventArgs e)
    {
        TGIS_LayerVector layer = null;
        bool canUseCurrentLayer = true;
        bool hasSelection = false;
        pnlResults.Visible = false;
        btnCopy.Visible = false;
        btnReport.Visible = false;
        NUIManager.ApplyPalette(this);
        BackColor = NUIManager.Palette.Control;
        txtDrop.KeyPress += new KeyPressEventHandler(AppHelpers.HandleDecimalKeyPress);
        if (formMain.GetCurrentLayer() != null && !(formMain.GetCurrentLayer() is TGIS_LayerPixel))
        {
            layer = (TGIS_LayerVector)formMain.GetCurrentLayer();
            int index = formMain.GetLayerNameIndex(layer.Name);
            canUseCurrentLayer = formMain.GetProject().IsNodeList(index + 3);
            hasSelection = AppHelpers.HasSelectedShapes(layer);
        }
        else
        {
            canUseCurrentLayer = false;
        }
        if (!canUseCurrentLayer)
        {
            optAllLayers.Checked = true;
            optCurrLayer.Enabled = false;
        }
        else if (layer != null)
        {
            optCurrLayer.Checked = true;
            optCurrLayer.Text += $" ({layer.Name})";
            chkSelectedOnly.Checked = hasSelection;
        }
        if (formMain.GetProject().UnitSystem == FieldCatalog.TUnitSystem.SI)
        {
            unitsLabel = AppConstants.ApplyLabel;
        }
        else
        {
            unitsLabel = AppConstants.CancelLabel;
        }
        lblUnits.Text = unitsLabel;
        txtDrop.Text = "0";
        AppHelpers.ResizeCheckAndRadioButtons(pnlMain);
        AppHelpers.ResizeCheckAndRadioButtons(pnlResults);
        AppHelpers.ResizeCheckAndRadioButtons(panel1);
        AppHelpers.ResizeCheckAndRadioButtons(panel2);
        // Widens the form, panel and buttons when the length-weighted option, after resizing for
        // its localized text, would reach past the client area plus a 12-pixel margin.
        int overflow = optLengthWeighted.Location.X + optLengthWeighted.Width + 12 - ClientSize.Width;
        if (overflow > 0)
        {
            Width += overflow;
            pnlMain.Width += overflow;
            btnAnalyze.Location = new Point(btnAnalyze.Location.X + overflow, btnAnalyze.Location.Y);
            btnCancel.Location = new Point(btnCancel.Location.X + overflow, btnCancel.Location.Y);
        }
    }

    private void btnCancel_Click(object sender, EventArgs e)
    {
        Close();
    }

    /// <summary>
    /// Serves two steps. Before results exist, it collects nodes, validates the drop, fills the
    /// grid and shows it. ShowResults then sets the button text to AppConstants.ErrorDialogTitle,
    /// which routes the next press to applying the grid values.
    /// </summary>
    private void btnAnalyze_Click(object sender, EventArgs e)
    {
        List<int> layerIndexes;
        if (btnAnalyze.Text == AppConstants.ErrorDialogTitle)
        {
            // When either run-manager check returns true, ShowHelp runs instead of applying. After
            // applying, Analyze is disabled and Cancel is relabeled, so values are written once.
            if (!formMain.GetRealtimeRunManager().method_0() && !formMain.GetRealtimeRunManager().method_1())
            {
                layerIndexes = new List<int>();
                // PrepareLayerFields fills layerIndexes with the layer types present in the grid.
                // It returns false to abort when a layer prompt returns true.
                if (!PrepareLayerFields(layerIndexes))
                {
                    return;
                }
                ApplyInverts(layerIndexes);
                btnAnalyze.Enabled = false;
                btnCancel.Text = AppConstants.WarningDialogTitle;
            }
            else
            {
                formMain.GetRealtimeRunManager().ShowHelp();
            }
            return;
        }
        List<string> nodes = CollectNodes();
        if (nodes.Count == 0)
        {
            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("6993"), MessageBoxIcon.Asterisk);
            return;
        }
        if (!TryGetDrop(out var drop))
        {
            return;
        }
        try
        {
            AppHelpers.ShowWaitCursor();
            formMain.gclass34_0.PrepareProject();
            if (optLengthWeighted.Checked)
            {
                AddLengthWeightedColumns();
                ComputeLengthWeighted(nodes);
            }
            else
            {
                AddLowestElevationColumns();
                ComputeLowestElevation(nodes, drop);
            }
            AppHelpers.StyleListView(grid);
            ResizeColumns();
            ShowResults();
        }
        finally
        {
            AppHelpers.ResetCursor();
        }
    }

    /// <summary>
    /// Only the length-weighted grid gets fixed widths: every column but the last is 80 pixels and
    /// the last takes the rest. For a 920-pixel grid with 9 columns, the last gets 920 - 8*80 =
    /// 280.
    /// </summary>
    private void ResizeColumns()
    {
        if (optLengthWeighted.Checked)
        {
            int width = 80;
            int i;
            for (i = 0; i < grid.Columns.Count - 1; i++)
            {
                grid.Columns[i].Width = width;
            }
            grid.Columns[i].Width = grid.Width - width * (grid.Columns.Count - 1);
        }
    }

    /// <summary>
    /// Only the lowest-elevation method uses a drop; the other method returns true with 0. When
    /// HasValidConduits returns true, an error is shown and the run stops. The drop must be 0 or
    /// more; text that fails to convert becomes -1 and so gets the same error.
    /// </summary>
    private bool TryGetDrop(out double drop)
    {
        drop = 0.0;
        if (optLowestEl.Checked)
        {
            if (formMain.HasValidConduits())
            {
                FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("6994") + "\r\n\r\n" + Localizer2.GetLocalizedString("6995"), MessageBoxIcon.Hand);
                return false;
            }
            try
            {
                drop = Convert.ToDouble(txtDrop.Text);
            }
            catch
            {
                drop = -1.0;
            }
            if (drop < 0.0)
            {
                FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("6996") + "\r\n\r\n" + Localizer2.GetLocalizedString("100"), MessageBoxIcon.Hand);
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Switches to the results view. It moves pnlResults to the top left, lines up Report, Analyze
    /// and Cancel in a row, refits the client area to the buttons, hides pnlMain and centers the
    /// form on the primary screen's working area. The button relabel here is what btnAnalyze_Click
    /// tests to choose the apply step.
    /// </summary>
    private void ShowResults()
    {
        pnlResults.BringToFront();
        pnlResults.Location = AppHelpers.ScalePoint(15, 10);
        int x = btnReport.Bounds.Right + 6;
        btnAnalyze.Location = new Point(x, btnReport.Location.Y);
        x = btnAnalyze.Bounds.Right + 6;
        btnCancel.Location = new Point(x, btnReport.Location.Y);
        ClientSize = new Size(btnCancel.Bounds.Right + 12, btnCancel.Bounds.Bottom + 12);
        pnlResults.Visible = true;
        btnCopy.Visible = true;
        btnReport.Visible = true;
        pnlMain.Visible = false;
        Refresh();
        btnAnalyze.Text = AppConstants.ErrorDialogTitle;
        x = (Screen.PrimaryScreen.WorkingArea.Width - Width) / 2;
        int y = (Screen.PrimaryScreen.WorkingArea.Height - Height) / 2;
        Location = new Point(x, y);
        UpdateResultsLabel();
    }

    /// <summary>
    /// Shows how many rows have a computed value. With none, it explains why (no nodes, or a
    /// method-specific reason), disables Analyze and relabels Cancel, since there is nothing to
    /// apply.
    /// </summary>
    private void UpdateResultsLabel()
    {
        int count = CountComputedRows();
        if (count > 0)
        {
            lblResults.Text = string.Format(Localizer2.GetLocalizedString("6997"), count);
            return;
        }
        if (grid.Items.Count == 0)
        {
            lblResults.Text = Localizer2.GetLocalizedString("6993");
        }
        else if (optLengthWeighted.Checked)
        {
            lblResults.Text = Localizer2.GetLocalizedString("6998");
        }
        else
        {
            lblResults.Text = Localizer2.GetLocalizedString("6999");
        }
        btnAnalyze.Enabled = false;
        btnCancel.Text = AppConstants.WarningDialogTitle;
    }

    /// <summary>
    /// Counts rows with non-empty text in the computed column: index 7 for length-weighted rows, 5
    /// for lowest-elevation rows. Rows made by CreateEmptyRow leave column 7 empty and are not
    /// counted.
    /// </summary>
    private int CountComputedRows()
    {
        int count = 0;
        int index = ((!optLengthWeighted.Checked) ? 5 : 7);
        for (int i = 0; i < grid.Items.Count; i++)
        {
            if (!string.IsNullOrEmpty(grid.Items[i].SubItems[index].Text))
            {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// Adds the six lowest-elevation columns; headers from index 4 on are formatted with
    /// unitsLabel. Columns 0, 1 and 3 get sort mode 1, and columns 2, 4 and 5 get sort mode 3.
    /// </summary>
    private void AddLowestElevationColumns()
    {
        for (int i = 0; i < lowestElColumns.Length; i++)
        {
            string header = ((i < 4) ? lowestElColumns[i] : string.Format(lowestElColumns[i], unitsLabel));
            grid.Columns.Add("col" + i, header);
            if (i < 4 && i != 2)
            {
                grid.ExtendedColumns.Add(new NHeaderColumnExtendedInfo(grid.Columns[i], ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, (ImageTextRelation)2, null, new NPadding(4, 2, 2, 4), true, (SortMode)1, true));
            }
            else
            {
                grid.ExtendedColumns.Add(new NHeaderColumnExtendedInfo(grid.Columns[i], ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, (ImageTextRelation)2, null, new NPadding(4, 2, 2, 4), true, (SortMode)3, true));
            }
        }
    }

    /// <summary>
    /// Adds the nine length-weighted columns. Name, type and comment (0, 1, 8) keep their text and
    /// use sort mode 1; the others are formatted with unitsLabel and use sort mode 3.
    /// </summary>
    private void AddLengthWeightedColumns()
    {
        for (int i = 0; i < lengthWeightedColumns.Length; i++)
        {
            string header = ((i == 0 || i == 1 || i == 8) ? lengthWeightedColumns[i] : string.Format(lengthWeightedColumns[i], unitsLabel));
            grid.Columns.Add("col" + i, header);
            if (i != 0 && i != 1 && i != 8)
            {
                grid.ExtendedColumns.Add(new NHeaderColumnExtendedInfo(grid.Columns[i], ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, (ImageTextRelation)2, null, new NPadding(4, 2, 2, 4), true, (SortMode)3, true));
            }
            else
            {
                grid.ExtendedColumns.Add(new NHeaderColumnExtendedInfo(grid.Columns[i], ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, (ImageTextRelation)2, null, new NPadding(4, 2, 2, 4), true, (SortMode)1, true));
            }
        }
    }

    /// <summary>
    /// Builds the list of node names from all node layers (type indexes 1 to 4) or from the current
    /// layer, rebuilding selectedNodes along the way. The list may hold duplicates, such as a name
    /// found on two layers; targetNodes is rebuilt from it without duplicates. If neither layer
    /// option is checked, an empty list is returned and targetNodes is left as it was.
    /// </summary>
    private List<string> CollectNodes()
    {
        List<string> nodeIds = new List<string>();
        selectedNodes = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
        if (optAllLayers.Checked)
        {
            for (int i = 1; i <= 4; i++)
            {
                TGIS_LayerVector layer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[i]);
                AddLayerNodes(nodeIds, layer);
            }
        }
        else if (optCurrLayer.Checked)
        {
            TGIS_LayerVector currentLayer = (TGIS_LayerVector)formMain.GetCurrentLayer();
            AddLayerNodes(nodeIds, currentLayer);
        }
        else
        {
            return nodeIds;
        }
        targetNodes.Clear();
        for (int j = 0; j < nodeIds.Count; j++)
        {
            if (!targetNodes.ContainsKey(nodeIds[j]))
            {
                targetNodes.Add(nodeIds[j], 0.0);
            }
        }
        return nodeIds;
    }

    /// <summary>
    /// Walks either all shapes or only the selected shapes of one layer. With 'all nodes', every
    /// shape's name is added; with 'missing', only shapes whose InvertElev field parses to 0 or
    /// fails to parse. When 'selected only' is on, each named shape is recorded in selectedNodes,
    /// added or not.
    /// </summary>
    private void AddLayerNodes(List<string> nodeIds, TGIS_LayerVector layer)
    {
        if (layer == null || nodeIds == null)
        {
            return;
        }
        List<long> shapeIds = ((!chkSelectedOnly.Checked) ? AppHelpers.GetAllShapeIds(layer) : AppHelpers.GetSelectedShapeIds(layer));
        for (int i = 0; i < shapeIds.Count; i++)
        {
            TGIS_Shape shape = layer.GetShape(shapeIds[i]);
            shape = shape.MakeEditable();
            string nodeName = ((shape != null) ? ShapeExtensions.GetName(shape) : null);
            if (chkSelectedOnly.Checked && !string.IsNullOrEmpty(nodeName))
            {
                selectedNodes[nodeName] = i;
            }
            if (optAllNodes.Checked)
            {
                nodeIds.Add(nodeName);
                continue;
            }
            if (optMissing.Checked && AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(shape, "InvertElev")) == 0.0)
            {
                nodeIds.Add(nodeName);
            }
        }
    }

    /// <summary>
    /// Breadth-first search from one link for the nearest node with a nonzero Data[7] value. With
    /// towardNode1 it moves against link direction through Node1 ends, otherwise along it through
    /// Node2 ends. Each node reached is marked in visited to stop cycles. Otherwise the node's
    /// onward links are queued as (next link, link that reached it) pairs, and the shared queue is
    /// drained by recursive calls. The returned pair's FirstLink ends at the found node.
    /// </summary>
    private LinkPair FindNodeWithInvert(TLink link, bool towardNode1, Queue<LinkPair> queue, Dictionary<string, int> visited)
    {
        if (link == null)
        {
            return null;
        }
        LinkPair value;
        TNode tNode = ((!towardNode1) ? formMain.GetProject().GetNodeById(link.Node2) : formMain.GetProject().GetNodeById(link.Node1));
        if (tNode == null)
        {
            return null;
        }
        if (visited.ContainsKey(tNode.ID))
        {
            return null;
        }
        visited.Add(tNode.ID, 8);
        // The starting link has no linkParents entry, since callers clear the map first, so a
        // value at its own far node yields null. The callers' one-link searches handle that case
        // beforehand.
        if (AppHelpers.ParseDoubleOrZero(tNode.Data[7]) != 0.0)
        {
            linkParents.TryGetValue(link.ID, out value);
            return value;
        }
        for (int i = 0; i < tNode.Links.Count; i++)
        {
            TLink tLink = tNode.Links[i];
            // Skips the link just walked and links pointing back the way the search came. For
            // example, when moving toward Node1, links whose Node1 is this node lead downstream
            // and are skipped.
            if (tLink == link || (towardNode1 && AppHelpers.EqualsIgnoreCaseTrimmed(tLink.Node1, tNode.ID)) || (!towardNode1 && AppHelpers.EqualsIgnoreCaseTrimmed(tLink.Node2, tNode.ID)))
            {
                continue;
            }
            value = new LinkPair(tLink, link);
            queue.Enqueue(value);
            try
            {
                // Only the first discovery of a link is kept, so the rebuilt path follows the
                // earliest route found.
                if (!linkParents.ContainsKey(tLink.ID))
                {
                    linkParents.Add(tLink.ID, value);
                }
            }
            catch
            {
            }
        }
        while (queue.Count > 0)
        {
            value = queue.Dequeue();
            value = FindNodeWithInvert(value.FirstLink, towardNode1, queue, visited);
            if (value != null)
            {
                return value;
            }
        }
        return null;
    }

    /// <summary>
    /// Clears computedInverts and interpolates each target node in list order. A node already
    /// filled as an interior point of an earlier path is skipped, and unknown names are logged as
    /// one message at the end. An exception shows an error dialog and ends the pass, leaving rows
    /// added so far.
    /// </summary>
    private void ComputeLengthWeighted(List<string> nodeIds)
    {
        computedInverts.Clear();
        StringBuilder stringBuilder = new StringBuilder();
        try
        {
            ProgressCounter progress = new ProgressCounter(Localizer2.GetLocalizedString("7000"), nodeIds.Count, false);
            for (int i = 0; i < nodeIds.Count; i++)
            {
                progress.Increment(0);
                if (!computedInverts.ContainsKey(nodeIds[i]))
                {
                    TNode node = formMain.GetProject().GetNodeById(nodeIds[i]);
                    if (node == null)
                    {
                        stringBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("1998"), nodeIds[i]));
                    }
                    else
                    {
                        InterpolateNode(node);
                    }
                }
            }
            progress.Finish();
            string log = stringBuilder.ToString();
            if (!string.IsNullOrEmpty(log))
            {
                formMain.WriteLogMessage(log, AppConstants.ApplicationTitle);
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Builds a link path from the nearest valued node upstream, through this node, to the nearest
    /// valued node downstream, then fills rows for every target node on it. If either side has no
    /// valued node, or the path has fewer than two links, a blank row is added with a comment in
    /// column 8; CountComputedRows and ApplyInverts skip such rows.
    /// </summary>
    private void InterpolateNode(TNode node)
    {
        bool found;
        List<TLink> path = GetIncomingPath(node, out found);
        if (!found)
        {
            ListViewItem listViewItem = CreateEmptyRow(node.ID);
            listViewItem.SubItems[8].Text = Localizer2.GetLocalizedString("7001");
            grid.Items.Add(listViewItem);
            return;
        }
        // The downstream links are appended after the upstream ones, so path stays ordered from
        // upstream to downstream.
        found = AppendOutgoingPath(node, path);
        if (!found)
        {
            ListViewItem listViewItem2 = CreateEmptyRow(node.ID);
            listViewItem2.SubItems[8].Text = Localizer2.GetLocalizedString("7002");
            grid.Items.Add(listViewItem2);
            return;
        }
        if (path.Count < 2)
        {
            ListViewItem listViewItem3 = CreateEmptyRow(node.ID);
            listViewItem3.SubItems[8].Text = Localizer2.GetLocalizedString("7003");
            grid.Items.Add(listViewItem3);
            return;
        }
        AddInterpolatedRows(path);
    }

    /// <summary>
    /// Interpolates linearly by cumulative link length between the Data[7] values of path[0].Node1
    /// and the last link's Node2. Each interior node path[i].Node2 lies at the summed length of
    /// links 0..i. For example, lengths 40 and 60 (total 100) between values 100 and 98 give the
    /// middle node 100 - 2*40/100 = 99.2. Only nodes in targetNodes get rows, each once.
    /// </summary>
    private void AddInterpolatedRows(List<TLink> path)
    {
        List<double> lengths = GetLinkLengths(path, out var totalLength);
        double upstreamInvert = GetNodeInvert(path[0].Node1);
        double downstreamInvert = GetNodeInvert(path[path.Count - 1].Node2);
        double distance = 0.0;
        for (int i = 0; i < path.Count - 1; i++)
        {
            distance += lengths[i];
            string nodeId = path[i].Node2;
            if (!targetNodes.ContainsKey(nodeId))
            {
                continue;
            }
            // A total length of 0 (all lengths missing) gives no basis for interpolation, so the
            // node gets a row with a blank invert.
            if (totalLength == 0.0)
            {
                if (!computedInverts.ContainsKey(nodeId))
                {
                    computedInverts.Add(nodeId, 0.0);
                    grid.Items.Add(CreateEmptyRow(nodeId));
                }
                continue;
            }
            double invert = upstreamInvert - (upstreamInvert - downstreamInvert) * distance / totalLength;
            invert = Math.Round(invert, 3);
            if (!computedInverts.ContainsKey(nodeId))
            {
                computedInverts.Add(nodeId, invert);
                // Row columns are: name, type, upstream value, distance from upstream, downstream
                // value, distance to downstream, a literal 0, the new value and an empty comment.
                ListViewItem listViewItem = new ListViewItem(nodeId);
                listViewItem.SubItems.Add(GetNodeTypeLabel(nodeId));
                listViewItem.SubItems.Add(Math.Round(upstreamInvert, 3).ToString());
                listViewItem.SubItems.Add(Math.Round(distance, 3).ToString());
                listViewItem.SubItems.Add(Math.Round(downstreamInvert, 3).ToString());
                listViewItem.SubItems.Add(Math.Round(totalLength - distance, 3).ToString());
                listViewItem.SubItems.Add("0");
                listViewItem.SubItems.Add(invert.ToString());
                listViewItem.SubItems.Add("");
                grid.Items.Add(listViewItem);
            }
        }
    }

    /// <summary>
    /// Reads each link's length from Data[5], treating missing or unparseable text as 0, and
    /// returns the lengths in path order with their sum.
    /// </summary>
    private List<double> GetLinkLengths(List<TLink> links, out double totalLength)
    {
        totalLength = 0.0;
        List<double> lengths = new List<double>();
        for (int i = 0; i < links.Count; i++)
        {
            double length = AppHelpers.ParseDoubleOrZero(links[i].Data[5]);
            totalLength += length;
            lengths.Add(length);
        }
        return lengths;
    }

    /// <summary>
    /// First tries a single link leaving the node whose Node2 already has a value. Otherwise it
    /// runs the downstream search for each ObjType 8 link leaving the node. The pair chain found
    /// leads from the far valued link back to the starting link, so a stack reverses it before
    /// appending. Returns false when no leaving link reaches a valued node.
    /// </summary>
    private bool AppendOutgoingPath(TNode node, List<TLink> path)
    {
        TLink tLink = FindOutgoingLink(node);
        if (tLink != null)
        {
            path.Add(tLink);
            return true;
        }
        for (int i = 0; i < node.Links.Count; i++)
        {
            tLink = node.Links[i];
            if (tLink.ObjType != 8 || !AppHelpers.EqualsIgnoreCaseTrimmed(node.ID, tLink.Node1))
            {
                continue;
            }
            Queue<LinkPair> queue = new Queue<LinkPair>();
            // Seeding visited with the node itself stops the search from walking back through it.
            Dictionary<string, int> visited = new Dictionary<string, int>
            {
                { node.ID, i }
            };
            linkParents.Clear();
            LinkPair pair = FindNodeWithInvert(tLink, false, queue, visited);
            if (pair == null)
            {
                continue;
            }
            Stack stack = new Stack();
            stack.Push(pair.FirstLink);
            // Each pair's SecondLink is the link before it. The chain ends at the starting link,
            // whose parent lookup fails and sets pair to null.
            while (pair != null && pair.SecondLink != null)
            {
                stack.Push(pair.SecondLink);
                linkParents.TryGetValue(pair.SecondLink.ID, out pair);
            }
            while (stack.Count > 0)
            {
                path.Add((TLink)stack.Pop());
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// When a selection exists, prefers a link to another selected node, so paths among selected
    /// nodes are tried first; otherwise falls back to any link leaving the node.
    /// </summary>
    private TLink FindOutgoingLink(TNode node)
    {
        UpstreamLinkSearch search = new UpstreamLinkSearch();
        search.AnchorNode = node;
        search.owner = this;
        if (selectedNodes.Count > 0)
        {
            TLink tLink = search.FindLinkWithInvert(search.IsSelectedUpstreamLink);
            if (tLink != null)
            {
                return tLink;
            }
        }
        return search.FindLinkWithInvert(search.IsUpstreamLink);
    }

    /// <summary>
    /// Mirror of AppendOutgoingPath on the upstream side, returning a new list. The chain walked
    /// from the found pair starts at the link touching the valued node and ends at the link into
    /// this node. That is already upstream-to-downstream order, so no reversal is needed; found is
    /// set only when a path was built.
    /// </summary>
    private List<TLink> GetIncomingPath(TNode node, out bool found)
    {
        List<TLink> path = new List<TLink>();
        TLink tLink = FindIncomingLink(node);
        found = false;
        if (tLink != null)
        {
            path.Add(tLink);
            found = true;
            return path;
        }
        for (int i = 0; i < node.Links.Count; i++)
        {
            tLink = node.Links[i];
            if (tLink.ObjType != 8 || !AppHelpers.EqualsIgnoreCaseTrimmed(node.ID, tLink.Node2))
            {
                continue;
            }
            Queue<LinkPair> queue = new Queue<LinkPair>();
            Dictionary<string, int> visited = new Dictionary<string, int>
            {
                { node.ID, i }
            };
            linkParents.Clear();
            LinkPair pair = FindNodeWithInvert(tLink, true, queue, visited);
            if (pair == null)
            {
                continue;
            }
            path.Add(pair.FirstLink);
            while (pair != null)
            {
                if (pair.SecondLink == null)
                {
                    break;
                }
                path.Add(pair.SecondLink);
                linkParents.TryGetValue(pair.SecondLink.ID, out pair);
            }
            found = true;
            break;
        }
        return path;
    }

    /// <summary>
    /// Same preference order as FindOutgoingLink, applied to links ending at the node.
    /// </summary>
    private TLink FindIncomingLink(TNode node)
    {
        DownstreamLinkSearch search = new DownstreamLinkSearch();
        search.AnchorNode = node;
        search.owner = this;
        if (selectedNodes.Count > 0)
        {
            TLink tLink = search.FindLinkWithInvert(search.IsSelectedDownstreamLink);
            if (tLink != null)
            {
                return tLink;
            }
        }
        return search.FindLinkWithInvert(search.IsDownstreamLink);
    }

    /// <summary>
    /// Makes a nine-column row holding only the name, type label and existing Data[7] value. Column
    /// 7 stays empty, and column 8 is left for the caller's comment.
    /// </summary>
    private ListViewItem CreateEmptyRow(string nodeId)
    {
        ListViewItem listViewItem = new ListViewItem(nodeId);
        for (int i = 1; i < lengthWeightedColumns.Length; i++)
        {
            listViewItem.SubItems.Add("");
        }
        listViewItem.SubItems[1].Text = GetNodeTypeLabel(nodeId);
        listViewItem.SubItems[6].Text = GetNodeInvert(nodeId).ToString();
        return listViewItem;
    }

    /// <summary>
    /// When checked, shows the profile for the current grid selection, then returns focus to the
    /// grid.
    /// </summary>
    private void chkShowProfile_CheckedChanged(object sender, EventArgs e)
    {
        if (chkShowProfile.Checked)
        {
            ShowProfile();
        }
        grid.Focus();
    }

    private void chkCenterSelection_CheckedChanged(object sender, EventArgs e)
    {
        if (chkCenterSelection.Checked)
        {
            formMain.ZoomToLayers(true);
        }
        grid.Focus();
    }

    /// <summary>
    /// Copies the grid to the clipboard as tab-separated text: a header line, then one line per
    /// row. When the run manager's check returns true, ShowHelp runs instead.
    /// </summary>
    private void btnCopy_Click(object sender, EventArgs e)
    {
        StringBuilder stringBuilder = new StringBuilder();
        string line = null;
        if (formMain.GetRealtimeRunManager().method_0())
        {
            formMain.GetRealtimeRunManager().ShowHelp();
            return;
        }
        for (int i = 0; i < grid.Columns.Count; i++)
        {
            if (i == 0)
            {
                line = grid.Columns[i].Text;
            }
            else
            {
                line = line + "\t" + grid.Columns[i].Text;
            }
        }
        stringBuilder.AppendLine(line);
        for (int j = 0; j < grid.Items.Count; j++)
        {
            for (int k = 0; k < grid.Columns.Count; k++)
            {
                if (k == 0)
                {
                    line = grid.Items[j].SubItems[k].Text;
                }
                else
                {
                    line = line + "\t" + grid.Items[j].SubItems[k].Text;
                }
            }
            stringBuilder.AppendLine(line);
        }
        line = stringBuilder.ToString();
        Clipboard.SetText(line);
        grid.Focus();
    }

    private void btnReport_Click(object sender, EventArgs e)
    {
        if (formMain.GetRealtimeRunManager().method_0())
        {
            formMain.GetRealtimeRunManager().ShowHelp();
            return;
        }
        WriteReport();
        grid.Focus();
    }

    /// <summary>
    /// Syncs the map selection when the mouse is released after the grid selection changed, then
    /// opens the context menu on a right click. Exceptions are written to the console, not shown.
    /// </summary>
    private void grid_MouseUp(object sender, MouseEventArgs e)
    {
        try
        {
            if (selectionChanged)
            {
                SelectShapesFromGrid();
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
            SelectShapesFromGrid();
        }
    }

    private void grid_SelectedIndexChanged(object sender, EventArgs e)
    {
        selectionChanged = true;
    }

    /// <summary>
    /// Finds the map shape for a row by turning the row's type label into a layer index for
    /// FindShapeForItem.
    /// </summary>
    private TGIS_Shape GetNodeShape(ListViewItem item)
    {
        string typeLabel = item.SubItems[1].Text;
        int layerIdx = formMain.FindTypeIndexByName(typeLabel);
        return formMain.FindShapeForItem(layerIdx, item);
    }

    /// <summary>
    /// Clears the flag first, so later events do nothing until the selection changes again.
    /// Centering and profile display follow the two check boxes.
    /// </summary>
    private void SelectShapesFromGrid()
    {
        selectionChanged = false;
        ShapeSelection selection = new ShapeSelection(grid, chkCenterSelection.Checked, chkShowProfile.Checked, ShowProfile);
        selection.ProcessSelectedShapes(GetNodeShape, null, null);
    }

    private void ShowProfile()
    {
        ShapeSelection selection = new ShapeSelection(grid, false, false, null);
        selection.SelectNode();
    }

    /// <summary>
    /// Returns 0 both for unknown nodes and for empty or unparseable values, so a stored 0 and a
    /// missing value look the same to callers.
    /// </summary>
    private double GetNodeInvert(string nodeId)
    {
        double result = 0.0;
        TNode tNode = formMain.GetProject().GetNodeById(nodeId);
        if (tNode == null)
        {
            return result;
        }
        return AppHelpers.ParseDoubleOrZero(tNode.Data[7]);
    }

    /// <summary>
    /// Checks the project's node lists at indexes 4 to 7 and returns the display label of the first
    /// one containing the ID, or an empty string.
    /// </summary>
    private string GetNodeTypeLabel(string nodeId)
    {
        string result = "";
        for (int i = 1; i <= 4; i++)
        {
            if (formMain.GetProject().Lists[i + 3].ContainsKey(nodeId))
            {
                return AppConstants.DisplayLabels()[i];
            }
        }
        return result;
    }

    /// <summary>
    /// Inverse of GetNodeTypeLabel: maps a display label back to its type index 1 to 4, or -1 when
    /// no label matches.
    /// </summary>
    internal static int LayerIndexOf(string typeLabel)
    {
        for (int i = 1; i <= 4; i++)
        {
            if (typeLabel == AppConstants.DisplayLabels()[i])
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Visits each layer type present in the grid once, skipping labels that map to -1, and calls
    /// PromptExpressionFields about InvertElev. A true return aborts with false before layerIndexes
    /// is filled.
    /// </summary>
    private bool PrepareLayerFields(List<int> layerIndexes)
    {
        Dictionary<int, int> seen = new Dictionary<int, int>();
        for (int i = 0; i < grid.Items.Count; i++)
        {
            int index = LayerIndexOf(grid.Items[i].SubItems[1].Text);
            if (seen.ContainsKey(index) || index < 0)
            {
                continue;
            }
            seen.Add(index, 0);
            TGIS_LayerVector layer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[index]);
            if (formMain.PromptExpressionFields(Text, layer, new string[1] { "InvertElev" }, this))
            {
                return false;
            }
        }
        foreach (int key in seen.Keys)
        {
            layerIndexes.Add(key);
        }
        return true;
    }

    /// <summary>
    /// Writes the computed column (7 or 5, as in CountComputedRows) to each node shape's InvertElev
    /// field, using the first non-empty value per node name. For each written node it refreshes the
    /// hydraulic panel when method_128 returns true, and recomputes link slopes for that node.
    /// Afterwards TryAddExpressionFields runs per layer until one returns true. The views are then
    /// refreshed and unknown names logged.
    /// </summary>
    private void ApplyInverts(List<int> layerIndexes)
    {
        Dictionary<string, string> inverts = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
        StringBuilder stringBuilder = new StringBuilder();
        int column = ((!optLengthWeighted.Checked) ? 5 : 7);
        for (int i = 0; i < grid.Items.Count; i++)
        {
            string nodeName = grid.Items[i].SubItems[0].Text;
            string invert = grid.Items[i].SubItems[column].Text;
            if (!string.IsNullOrEmpty(invert) && !inverts.ContainsKey(nodeName))
            {
                inverts.Add(nodeName, invert);
            }
        }
        // With no values to write, a message is shown and nothing is changed.
        if (inverts.Count == 0)
        {
            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("7004"), MessageBoxIcon.Hand);
            return;
        }
        ProgressCounter progress = new ProgressCounter(Localizer2.GetLocalizedString("7005"), inverts.Count, false);
        foreach (KeyValuePair<string, string> item in inverts)
        {
            progress.Increment(0);
            TGIS_Shape shape = formMain.gclass27_0.method_61(item.Key);
            if (shape == null)
            {
                stringBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("1998"), item.Key));
                continue;
            }
            string value = item.Value;
            shape = shape.MakeEditable();
            formMain.SetShapeAttribute(shape, "InvertElev", value, true, LayerFieldConfig.GetFieldsByAttribute(shape.Layer, "InvertElev"), false);
            if (formMain.HydraulicPanel.method_128(item.Key))
            {
                formMain.HydraulicPanel.RefreshShapeAttributes(shape);
            }
            formMain.ComputeLinkSlopes(item.Key);
        }
        List<string> fieldNames = new List<string>();
        fieldNames.Add("InvertElev");
        for (int j = 0; j < layerIndexes.Count; j++)
        {
            TGIS_LayerVector layer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[layerIndexes[j]]);
            if (formMain.TryAddExpressionFields(layer, fieldNames))
            {
                break;
            }
        }
        progress.Finish();
        formMain.RefreshStatusSafe(true);
        formMain.RefreshStableView();
        formMain.RefreshAttributesAsync();
        string log = stringBuilder.ToString();
        if (!string.IsNullOrEmpty(log))
        {
            formMain.WriteLogMessage(log, AppConstants.ApplicationTitle);
        }
    }

    /// <summary>
    /// Writes the grid to the log under a title line and the first line of lblResults. It uses the
    /// active method's header with unitsLabel inserted; every column but the last is padded to
    /// width 10 and tab separated. With an empty grid, an empty message is still written.
    /// </summary>
    private void WriteReport()
    {
        StringBuilder stringBuilder = new StringBuilder();
        string line;
        if (grid.Items.Count > 0)
        {
            stringBuilder.AppendLine(AppHelpers.BuildCopyrightLine(Localizer2.GetLocalizedString("7006"), formMain.gclass1_0.string_124));
            line = lblResults.Text;
            // Keeps only the text before the first line break; a break at index 0 is treated as
            // not found.
            int index = line.IndexOf("\r\n");
            if (index > 0)
            {
                line = line.Substring(0, index);
            }
            stringBuilder.AppendLine(line);
            stringBuilder.AppendLine();
            if (optLengthWeighted.Checked)
            {
                stringBuilder.AppendLine(string.Format(lengthWeightedReportHeader, unitsLabel));
                for (int i = 0; i < grid.Items.Count; i++)
                {
                    ListViewItem row = grid.Items[i];
                    line = AppHelpers.PadWithSpaces(10, row.SubItems[0].Text) + "\t" + AppHelpers.PadWithSpaces(10, row.SubItems[1].Text) + "\t" + AppHelpers.PadWithSpaces(10, row.SubItems[2].Text) + "\t" + AppHelpers.PadWithSpaces(10, row.SubItems[3].Text) + "\t" + AppHelpers.PadWithSpaces(10, row.SubItems[4].Text) + "\t" + AppHelpers.PadWithSpaces(10, row.SubItems[5].Text) + "\t" + AppHelpers.PadWithSpaces(10, row.SubItems[6].Text) + "\t" + AppHelpers.PadWithSpaces(10, row.SubItems[7].Text) + "\t" + row.SubItems[8].Text;
                    stringBuilder.AppendLine(line);
                }
            }
            else
            {
                stringBuilder.AppendLine(string.Format(lowestElReportHeader, unitsLabel));
                for (int j = 0; j < grid.Items.Count; j++)
                {
                    ListViewItem row = grid.Items[j];
                    line = AppHelpers.PadWithSpaces(10, row.SubItems[0].Text) + "\t" + AppHelpers.PadWithSpaces(10, row.SubItems[1].Text) + "\t" + AppHelpers.PadWithSpaces(10, row.SubItems[2].Text) + "\t" + AppHelpers.PadWithSpaces(10, row.SubItems[3].Text) + "\t" + AppHelpers.PadWithSpaces(10, row.SubItems[4].Text) + "\t" + row.SubItems[5].Text;
                    stringBuilder.AppendLine(line);
                }
            }
        }
        line = stringBuilder.ToString();
        formMain.WriteLogMessage(line, Text);
    }

    /// <summary>
    /// Select All (also bound to Ctrl+A): marks every row selected, then syncs the map if the
    /// selection flag is set.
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
            SelectShapesFromGrid();
        }
        grid.Focus();
    }

    /// <summary>
    /// Drops the Ctrl+A shortcut and the owner link, and disposes the context menu as the dialog
    /// closes.
    /// </summary>
    private void FormSetInverts_FormClosing(object sender, FormClosingEventArgs e)
    {
        optionsPopupCommand.Properties.Shortcut = null;
        Owner = null;
        AppHelpers.DisposeContextMenu(contextMenu);
    }

    /// <summary>
    /// For each node, scans its ObjType 8 links and keeps the lowest value, optionally skipping
    /// zeros. Where the node is the link's Node1 it reads Data[7]; where it is Node2, Data[8]. The
    /// row gets that lowest value minus the drop: values 95.25 and 94.75 with a drop of 0.25 give
    /// 94.5. Nodes not in the project, or with no link end at them, are logged and get no row.
    /// </summary>
    private void ComputeLowestElevation(List<string> nodeIds, double drop)
    {
        StringBuilder stringBuilder = new StringBuilder();
        try
        {
            AppHelpers.ShowWaitCursor();
            ProgressCounter progress = new ProgressCounter(Localizer2.GetLocalizedString("7007"), nodeIds.Count, false);
            for (int i = 0; i < nodeIds.Count; i++)
            {
                progress.Increment(0);
                int conduitCount = 0;
                bool connected = false;
                string lowestLinkId = null;
                // 1E+25 marks "no value taken". It is reset to 0 below, so a node whose values
                // were all skipped as zeros gets 0 minus the drop.
                double lowest = 1E+25;
                TNode tNode = formMain.GetProject().GetNodeById(nodeIds[i]);
                if (tNode == null)
                {
                    stringBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("1998"), nodeIds[i]));
                    continue;
                }
                for (int j = 0; j < tNode.Links.Count; j++)
                {
                    TLink tLink = tNode.Links[j];
                    if (tLink.ObjType != 8)
                    {
                        continue;
                    }
                    // Counts every ObjType 8 link listed on the node, including links whose ends
                    // do not match it; those are logged below.
                    conduitCount++;
                    if (AppHelpers.EqualsIgnoreCaseTrimmed(tLink.Node1, tNode.ID))
                    {
                        connected = true;
                        double elevation = AppHelpers.ParseDoubleOrZero(tLink.Data[7]);
                        if ((!chkIgnoreZero.Checked || elevation != 0.0) && elevation < lowest)
                        {
                            lowest = elevation;
                            lowestLinkId = tLink.ID;
                        }
                    }
                    else if (AppHelpers.EqualsIgnoreCaseTrimmed(tLink.Node2, tNode.ID))
                    {
                        connected = true;
                        double elevation = AppHelpers.ParseDoubleOrZero(tLink.Data[8]);
                        if ((!chkIgnoreZero.Checked || elevation != 0.0) && elevation < lowest)
                        {
                            lowest = elevation;
                            lowestLinkId = tLink.ID;
                        }
                    }
                    else
                    {
                        stringBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("7008"), nodeIds[i], tLink.ID));
                    }
                }
                if (!connected)
                {
                    stringBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("7009"), nodeIds[i]));
                    continue;
                }
                if (lowest == 1E+25)
                {
                    lowest = 0.0;
                }
                lowest -= drop;
                // Row columns are: name, type, link count, ID of the link that gave the lowest
                // value (null if none), the node's existing Data[7] text and the new value.
                ListViewItem listViewItem = new ListViewItem(nodeIds[i]);
                listViewItem.SubItems.Add(GetNodeTypeLabel(nodeIds[i]));
                listViewItem.SubItems.Add(conduitCount.ToString());
                listViewItem.SubItems.Add(lowestLinkId);
                listViewItem.SubItems.Add(tNode.Data[7]);
                listViewItem.SubItems.Add(lowest.ToString());
                grid.Items.Add(listViewItem);
            }
            progress.Finish();
        }
        finally
        {
            AppHelpers.ResetCursor();
        }
    }

    /// <summary>
    /// Choosing length-weighted interpolation forces 'missing' and disables 'all nodes', so it only
    /// runs on nodes without a value.
    /// </summary>
    private void optLengthWeighted_CheckedChanged(object sender, EventArgs e)
    {
        if (optLengthWeighted.Checked)
        {
            optMissing.Checked = true;
            optAllNodes.Enabled = false;
        }
        else
        {
            optAllNodes.Enabled = true;
        }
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
    /// Builds all controls with placeholder texts, which the constructor replaces with localized
    /// strings. pnlResults starts off to the right until ShowResults moves it.
    /// </summary>
    private void InitializeComponent()
    {
        label3 = new Label();
        timeLabel = new Label();
        chkSelectedOnly = new NCheckBox();
        btnCancel = new NButton();
        btnAnalyze = new NButton();
        optAllLayers = new NRadioButton();
        optCurrLayer = new NRadioButton();
        btnReport = new NButton();
        btnCopy = new NButton();
        pnlResults = new Panel();
        grid = new NListView();
        chkCenterSelection = new NCheckBox();
        lblResults = new Label();
        contextMenu = new TimedContextMenu();
        optionsPopupCommand = new NCommand();
        optLengthWeighted = new NRadioButton();
        optLowestEl = new NRadioButton();
        label1 = new Label();
        panel1 = new Panel();
        label2 = new Label();
        panel2 = new Panel();
        optMissing = new NRadioButton();
        optAllNodes = new NRadioButton();
        label4 = new Label();
        lblUnits = new Label();
        txtDrop = new CaptionTextBox();
        pnlMain = new Panel();
        chkIgnoreZero = new NCheckBox();
        chkShowProfile = new NCheckBox();
        pnlResults.SuspendLayout();
        panel1.SuspendLayout();
        panel2.SuspendLayout();
        pnlMain.SuspendLayout();
        SuspendLayout();
        label3.AutoSize = true;
        label3.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, (byte)0);
        label3.Location = new Point(25, 29);
        label3.Name = "label3";
        label3.Size = new Size(186, 13);
        label3.TabIndex = 0;
        label3.Text = "Compute node invert elevations";
        timeLabel.AutoSize = true;
        timeLabel.Location = new Point(25, 49);
        timeLabel.Name = "lbl";
        timeLabel.Size = new Size(222, 13);
        timeLabel.TabIndex = 1;
        timeLabel.Text = "Determine node Invert Elevation attributes by:";
        chkSelectedOnly.ButtonProperties.BorderOffset = 2;
        chkSelectedOnly.Location = new Point(28, 300);
        chkSelectedOnly.Name = "chkSelectedOnly";
        chkSelectedOnly.Size = new Size(244, 17);
        chkSelectedOnly.TabIndex = 10;
        chkSelectedOnly.Text = "Selected nodes only";
        btnCancel.DialogResult = DialogResult.Cancel;
        btnCancel.Location = new Point(447, 324);
        btnCancel.Name = "btnCancel";
        btnCancel.Size = new Size(75, 23);
        btnCancel.TabIndex = 12;
        btnCancel.Text = "&Cancel";
        btnCancel.Click += btnCancel_Click;
        btnAnalyze.Location = new Point(366, 324);
        btnAnalyze.Name = "btnAnalyze";
        btnAnalyze.Size = new Size(75, 23);
        btnAnalyze.TabIndex = 11;
        btnAnalyze.Text = "&Analyze...";
        btnAnalyze.Click += btnAnalyze_Click;
        optAllLayers.ButtonProperties.BorderOffset = 2;
        optAllLayers.Checked = true;
        optAllLayers.Location = new Point(4, 3);
        optAllLayers.Name = "optAllLayers";
        optAllLayers.Size = new Size(244, 17);
        optAllLayers.TabIndex = 5;
        optAllLayers.TabStop = true;
        optAllLayers.Text = "All SWMM5 node layers";
        optCurrLayer.ButtonProperties.BorderOffset = 2;
        optCurrLayer.Location = new Point(4, 23);
        optCurrLayer.Name = "optCurrLayer";
        optCurrLayer.Size = new Size(262, 17);
        optCurrLayer.TabIndex = 6;
        optCurrLayer.Text = "Current layer";
        btnReport.Location = new Point(701, 555);
        btnReport.Name = "btnReport";
        btnReport.Size = new Size(75, 23);
        btnReport.TabIndex = 10;
        btnReport.Text = "Report";
        btnReport.Click += btnReport_Click;
        btnCopy.Location = new Point(620, 555);
        btnCopy.Name = "btnCopy";
        btnCopy.Size = new Size(75, 23);
        btnCopy.TabIndex = 9;
        btnCopy.Text = "Copy";
        btnCopy.Click += btnCopy_Click;
        pnlResults.Controls.Add(chkShowProfile);
        pnlResults.Controls.Add(grid);
        pnlResults.Controls.Add(chkCenterSelection);
        pnlResults.Controls.Add(lblResults);
        pnlResults.Location = new Point(578, 19);
        pnlResults.Name = "pnlResults";
        pnlResults.Size = new Size(923, 539);
        pnlResults.TabIndex = 64;
        grid.AlternateRowColorBackColor = Color.Empty;
        grid.AlternateRows = true;
        grid.BackColor = Color.FromArgb(245, 245, 245);
        grid.ForeColor = Color.Red;
        grid.FullRowSelect = true;
        grid.GridLines = true;
        grid.HeaderHeight = 32;
        grid.Location = new Point(3, 38);
        grid.Name = "grid";
        grid.Size = new Size(920, 501);
        grid.TabIndex = 2;
        grid.UseCompatibleStateImageBehavior = false;
        grid.View = View.Details;
        grid.SelectedIndexChanged += grid_SelectedIndexChanged;
        grid.KeyUp += grid_KeyUp;
        grid.MouseUp += grid_MouseUp;
        chkCenterSelection.ButtonProperties.BorderOffset = 2;
        chkCenterSelection.Location = new Point(813, 20);
        chkCenterSelection.Name = "chkCenterSelection";
        chkCenterSelection.Size = new Size(107, 17);
        chkCenterSelection.TabIndex = 1;
        chkCenterSelection.Text = "Center selection";
        chkCenterSelection.CheckedChanged += chkCenterSelection_CheckedChanged;
        lblResults.AutoSize = true;
        lblResults.Location = new Point(3, 2);
        lblResults.Name = "lblResults";
        lblResults.Size = new Size(29, 13);
        lblResults.TabIndex = 53;
        lblResults.Text = "label";
        contextMenu.Commands.AddRange(new NCommand[1] { optionsPopupCommand });
        contextMenu.MenuOptions.ColumnOnLeft = false;
        optionsPopupCommand.Properties.Shortcut = new NShortcut(Keys.A, Keys.Control);
        optionsPopupCommand.Properties.Text = "Select All";
        optionsPopupCommand.Click += optionsPopupCommand_Click;
        optLengthWeighted.ButtonProperties.BorderOffset = 2;
        optLengthWeighted.Location = new Point(69, 69);
        optLengthWeighted.Name = "optLengthWeighted";
        optLengthWeighted.Size = new Size(503, 20);
        optLengthWeighted.TabIndex = 1;
        optLengthWeighted.Text = "Conduit length-weighted interpolation between existing node Invert El. attributes";
        optLengthWeighted.CheckedChanged += optLengthWeighted_CheckedChanged;
        optLowestEl.ButtonProperties.BorderOffset = 2;
        optLowestEl.Checked = true;
        optLowestEl.Location = new Point(69, 89);
        optLowestEl.Name = "optLowestEl";
        optLowestEl.Size = new Size(453, 17);
        optLowestEl.TabIndex = 2;
        optLowestEl.TabStop = true;
        optLowestEl.Text = "Lowest connected conduit elevation";
        label1.AutoSize = true;
        label1.Location = new Point(25, 153);
        label1.Name = "label1";
        label1.Size = new Size(48, 13);
        label1.TabIndex = 69;
        label1.Text = "Apply to:";
        panel1.Controls.Add(optAllLayers);
        panel1.Controls.Add(optCurrLayer);
        panel1.Location = new Point(65, 173);
        panel1.Name = "panel1";
        panel1.Size = new Size(269, 49);
        panel1.TabIndex = 5;
        label2.AutoSize = true;
        label2.Location = new Point(25, 225);
        label2.Name = "label2";
        label2.Size = new Size(90, 13);
        label2.TabIndex = 71;
        label2.Text = "Limit operation to:";
        panel2.Controls.Add(optMissing);
        panel2.Controls.Add(optAllNodes);
        panel2.Location = new Point(65, 245);
        panel2.Name = "panel2";
        panel2.Size = new Size(269, 49);
        panel2.TabIndex = 7;
        optMissing.ButtonProperties.BorderOffset = 2;
        optMissing.Checked = true;
        optMissing.Location = new Point(4, 3);
        optMissing.Name = "optMissing";
        optMissing.Size = new Size(244, 17);
        optMissing.TabIndex = 8;
        optMissing.TabStop = true;
        optMissing.Text = "Update nodes with missing invert data";
        optAllNodes.ButtonProperties.BorderOffset = 2;
        optAllNodes.Location = new Point(4, 23);
        optAllNodes.Name = "optAllNodes";
        optAllNodes.Size = new Size(244, 17);
        optAllNodes.TabIndex = 9;
        optAllNodes.Text = "Update all nodes";
        label4.AutoSize = true;
        label4.Location = new Point(110, 109);
        label4.Name = "label4";
        label4.Size = new Size(80, 13);
        label4.TabIndex = 75;
        label4.Text = "Additional drop:";
        lblUnits.AutoSize = true;
        lblUnits.Location = new Point(247, 109);
        lblUnits.Name = "lblUnits";
        lblUnits.Size = new Size(21, 13);
        lblUnits.TabIndex = 74;
        lblUnits.Text = "{0}";
        txtDrop.Caption = null;
        txtDrop.SetPasteFilterEnabled(false);
        txtDrop.Location = new Point(195, 108);
        txtDrop.Name = "txtDrop";
        txtDrop.Size = new Size(52, 18);
        txtDrop.TabIndex = 3;
        pnlMain.Controls.Add(chkIgnoreZero);
        pnlMain.Controls.Add(label3);
        pnlMain.Controls.Add(label4);
        pnlMain.Controls.Add(panel1);
        pnlMain.Controls.Add(lblUnits);
        pnlMain.Controls.Add(timeLabel);
        pnlMain.Controls.Add(txtDrop);
        pnlMain.Controls.Add(optLengthWeighted);
        pnlMain.Controls.Add(label2);
        pnlMain.Controls.Add(optLowestEl);
        pnlMain.Controls.Add(panel2);
        pnlMain.Controls.Add(chkSelectedOnly);
        pnlMain.Controls.Add(label1);
        pnlMain.Location = new Point(0, 0);
        pnlMain.Name = "pnlMain";
        pnlMain.Size = new Size(532, 318);
        pnlMain.TabIndex = 76;
        chkIgnoreZero.ButtonProperties.BorderOffset = 2;
        chkIgnoreZero.Location = new Point(113, 132);
        chkIgnoreZero.Name = "chkIgnoreZero";
        chkIgnoreZero.Size = new Size(168, 17);
        chkIgnoreZero.TabIndex = 4;
        chkIgnoreZero.Text = "Ignore zeros";
        chkShowProfile.ButtonProperties.BorderOffset = 2;
        chkShowProfile.Location = new Point(813, 1);
        chkShowProfile.Name = "chkShowProfile";
        chkShowProfile.Size = new Size(112, 17);
        chkShowProfile.TabIndex = 74;
        chkShowProfile.Text = "Show profile";
        AutoScaleDimensions = new SizeF(6f, 13f);
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = btnCancel;
        ClientSize = new Size(1514, 590);
        Controls.Add(btnCancel);
        Controls.Add(btnAnalyze);
        Controls.Add(pnlMain);
        Controls.Add(btnReport);
        Controls.Add(btnCopy);
        Controls.Add(pnlResults);
        Name = "FormSetInverts";
        Text = "Set Invert";
        FormClosing += FormSetInverts_FormClosing;
        Load += FormSetInverts_Load;
        pnlResults.ResumeLayout(false);
        pnlResults.PerformLayout();
        panel1.ResumeLayout(false);
        panel2.ResumeLayout(false);
        pnlMain.ResumeLayout(false);
        pnlMain.PerformLayout();
        ResumeLayout(false);
    }
}

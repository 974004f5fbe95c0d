/*
 * Runs a two-stage pipe sizing dialog over the conduit layer of the main form's map viewer. The
 * options panel collects a minimum diameter from a list that depends on the unit system, whether
 * crown or invert elevations are preserved, whether node inverts and rims are adjusted, and
 * whether only selected conduits are processed. Analyzing passes those choices to a PipeSizingRun,
 * rebuilds and fills the conduit and node grids from its results, and swaps the options panel for
 * the results panel. The results can then be copied, reported, mirrored as a map selection, or
 * committed with Apply, which first checks the realtime run manager and a field prompt.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using TatukGIS.NDK;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;

/// <summary>
/// Dialog that starts on pnlMain and, after a successful analysis, shows only pnlResults.
/// </summary>
public class FormPipeSizing : HelpAwareForm
{
    /// <summary>
    /// Main form that supplies the map viewer, the project unit system, the slope unit, and the
    /// realtime run manager checks used before Copy, Report and Apply.
    /// </summary>
    private FormMain formMain;

    /// <summary>
    /// Length unit label chosen in Load from the project unit system. It is substituted into grid
    /// headers and shown beside the diameter box.
    /// </summary>
    private string lengthUnit;

    /// <summary>
    /// Slope unit text read in Load. It is used only for conduit header 5.
    /// </summary>
    private string slopeUnit;

    /// <summary>
    /// Conduit layer looked up once in Load. It supplies the selected or all shape ids for
    /// analysis.
    /// </summary>
    private TGIS_LayerVector conduitLayer;

    /// <summary>
    /// Holds the last analysis. The grids read ConduitShapes and NodeStates from it, and Apply
    /// commits it.
    /// </summary>
    private PipeSizingRun sizingRun = new PipeSizingRun();

    /// <summary>
    /// Set on any grid selection change and cleared by SyncMapSelection, so the map is updated once
    /// per mouse or key release instead of once per index change.
    /// </summary>
    private bool selectionChanged;

    /// <summary>
    /// Index 2 picks the third size: 1 in the imperial list or 0.3 in the metric list. Load and
    /// btnOK_Click use the literal 2 for the same default.
    /// </summary>
    private const int DefaultMinDiameterIndex = 2;

    /// <summary>
    /// Twenty-one ascending sizes in project length units. Each is listed as its ToString text, and
    /// btnOK_Click parses that text back.
    /// </summary>
    internal static readonly float[] ImperialDiameters = new float[]
    {
        0.667f, 0.833f, 1f, 1.25f, 1.5f, 1.75f, 2f, 2.25f, 2.5f, 3f,
        3.5f, 4f, 4.5f, 5f, 5.5f, 6f, 6.5f, 7f, 8f, 9f,
        10f
    };

    /// <summary>
    /// Metric counterpart of ImperialDiameters, with the same count of 21 entries.
    /// </summary>
    internal static readonly float[] MetricDiameters = new float[]
    {
        0.2f, 0.25f, 0.3f, 0.375f, 0.45f, 0.525f, 0.6f, 0.675f, 0.75f, 0.9f,
        1.05f, 1.2f, 1.35f, 1.5f, 1.65f, 1.8f, 1.95f, 2.1f, 2.4f, 2.75f,
        3.05f
    };

    internal const int FirstColumn = 0;

    internal const int SecondColumn = 1;

    internal const int ThirdColumn = 2;

    internal const int FourthColumn = 3;

    internal const int FifthColumn = 4;

    internal const int SixthColumn = 5;

    internal const int SeventhColumn = 6;

    internal const int EighthColumn = 7;

    internal const int NinthColumn = 8;

    internal const int TenthColumn = 9;

    internal const int ExtraColumnIndex = 10;

    /// <summary>
    /// Eleven headers, one for each conduit grid column. BuildConduitColumns fills {0} with a unit,
    /// and header 4 repeats it as a ratio. The array is static and shared by every instance, and
    /// the constructor edits entries 6 to 9 in place.
    /// </summary>
    private static readonly string[] ConduitColumnHeaders = new string[11]
    {
        Localizer2.GetLocalizedString("119"), Localizer2.GetLocalizedString("8363"), Localizer2.GetLocalizedString("8364"), Localizer2.GetLocalizedString("8365"), Localizer2.GetLocalizedString("1453") + " ({0}/{0})", Localizer2.GetLocalizedString("8366"), Localizer2.GetLocalizedString("6393"), Localizer2.GetLocalizedString("6394"), Localizer2.GetLocalizedString("6396"), Localizer2.GetLocalizedString("6397"),
        Localizer2.GetLocalizedString("6553")
    };

    internal const int FirstDataColumn = 1;

    internal const int SecondDataColumn = 2;

    internal const int ThirdDataColumn = 2;

    /// <summary>
    /// Node headers used when node adjustment is checked: name, original invert, new invert, then a
    /// pair that FillNodeGrid fills with depths or with rim elevations.
    /// </summary>
    private static readonly string[] AdjustedNodeColumnHeaders = new string[5]
    {
        Localizer2.GetLocalizedString("119"), Localizer2.GetLocalizedString("6401"), Localizer2.GetLocalizedString("6402"), Localizer2.GetLocalizedString("6945"), Localizer2.GetLocalizedString("6405")
    };

    /// <summary>
    /// Node headers used without adjustment: name, original invert, and a column that FillNodeGrid
    /// fills with the node description.
    /// </summary>
    private static readonly string[] NodeColumnHeaders = new string[3]
    {
        Localizer2.GetLocalizedString("119"), Localizer2.GetLocalizedString("6401"), Localizer2.GetLocalizedString("6570")
    };

    private const int NodeThirdColumn = 3;

    private const int NodeThirdColumnAlt = 3;

    private const int NodeFourthColumn = 4;

    private const int NodeFourthColumnAlt = 4;

    private IContainer components;

    private NButton btnOK;

    private NButton btnCancel;

    private Label label1;

    private CaptionTextBox lblLabel;

    private NCheckBox chkAdjustNode;

    private NCheckBox chkKeepRim;

    private Label label8;

    private NCheckBox chkSelectOnly;

    private ItemGridControl cmbMinDia;

    private Label lblUnit;

    private Label label2;

    private NRadioButton optPreserveObvert;

    private NRadioButton optPreserveInvert;

    private Panel pnlResults;

    private NCheckBox chkCenterSelection;

    private Label lblSummary;

    private NButton btnReport;

    private NButton btnApply;

    private Control4 tabResults;

    private NTabPage ntpConduits;

    private NTabPage ntpNodes;

    private NButton btnCopy;

    private NButton btnClose;

    private NCommand optionsPopupCommand;

    private NListView gridNodes;

    private NListView gridConduits;

    private Panel pnlMain;

    private TimedContextMenu contextMenu;

    /// <summary>
    /// Localizes every caption after InitializeComponent, because the designer sets fixed texts
    /// that would otherwise remain.
    /// </summary>
    public FormPipeSizing(FormMain mainForm)
    {
        HelpTopic = 68;
        formMain = mainForm;
        Owner = mainForm;
        InitializeComponent();
        btnOK.Text = Localizer2.GetLocalizedString("6799") + "...";
        btnCancel.Text = Localizer2.GetLocalizedString("32");
        label1.Text = Localizer2.GetLocalizedString("6768");
        chkAdjustNode.Text = Localizer2.GetLocalizedString("6410");
        chkKeepRim.Text = Localizer2.GetLocalizedString("6411");
        label8.Text = Localizer2.GetLocalizedString("6769");
        chkSelectOnly.Text = Localizer2.GetLocalizedString("6407");
        lblUnit.Text = AppConstants.CancelLabel;
        label2.Text = Localizer2.GetLocalizedString("6770");
        optPreserveObvert.Text = Localizer2.GetLocalizedString("6771");
        optPreserveInvert.Text = Localizer2.GetLocalizedString("5931");
        chkCenterSelection.Text = Localizer2.GetLocalizedString("1287");
        lblSummary.Text = Localizer2.GetLocalizedString("321") + AppConstants.ColonSeparator();
        btnReport.Text = Localizer2.GetLocalizedString("1360");
        btnApply.Text = Localizer2.GetLocalizedString("1080");
        ntpNodes.Text = Localizer2.GetLocalizedString("276");
        ntpConduits.Text = Localizer2.GetLocalizedString("6418");
        btnCopy.Text = Localizer2.GetLocalizedString("451");
        btnClose.Text = Localizer2.GetLocalizedString("3");
        optionsPopupCommand.Properties.Text = Localizer2.GetLocalizedString("13");
        Text = Localizer2.GetLocalizedString("6767");
        FormMain.ApplyButtonTheme(this);
        if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
        {
            label1.Font = new System.Drawing.Font(Font.Name, Font.Size, System.Drawing.FontStyle.Bold);
        }

        // Without valid conduits, replaces the TitleLabel text with HeaderLabel in headers 6 to 9.
        // The array is static, so this edit persists for forms opened later.
        if (!mainForm.HasValidConduits())
        {
            string[] headers = ConduitColumnHeaders;
            for (int i = 6; i <= 9; i++)
            {
                headers[i] = headers[i].Replace(AppConstants.TitleLabel, AppConstants.HeaderLabel);
            }
        }

        // The designer size holds both panels side by side. This shrinks the client area to the
        // options panel, with a 12-pixel margin past the Cancel button.
        ClientSize = new System.Drawing.Size(btnCancel.Bounds.Right + 12, btnCancel.Bounds.Bottom + 12);
    }

    /// <summary>
    /// Looks up the conduit layer, configures the options panel for the unit system, and prepares
    /// the project. Any exception is shown in an error dialog instead of stopping the load.
    /// </summary>
    private void FormPipeSizing_Load(object sender, EventArgs e)
    {
        try
        {
            NUIManager.ApplyPalette(this);
            this.BackColor = NUIManager.Palette.Control;
            conduitLayer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[5]);
            // Selected-only mode is offered, and checked by default, only when the conduit layer
            // already has a selection.
            if (AppHelpers.HasSelectedShapes(conduitLayer))
            {
                chkSelectOnly.Enabled = true;
                chkSelectOnly.Checked = true;
            }
            else
            {
                chkSelectOnly.Enabled = false;
            }

            string notes = Localizer2.GetLocalizedString("6772") + "\r\n\r\n" + Localizer2.GetLocalizedString("6773");

            lblLabel.Text = notes;
            lblLabel.BackColor = NUIManager.Palette.Control;
            float[] diameters;
            // SI projects use the metric list and the ApplyLabel unit. Any other unit system uses
            // the imperial list.
            if (formMain.GetProject().UnitSystem == FieldCatalog.TUnitSystem.SI)
            {
                diameters = MetricDiameters;
                lengthUnit = AppConstants.ApplyLabel;
            }
            else
            {
                diameters = ImperialDiameters;
                lengthUnit = AppConstants.CancelLabel;
            }

            // Starts disabled because chkAdjustNode starts unchecked. chkAdjustNode_CheckedChanged
            // enables it later.
            chkKeepRim.Enabled = false;
            lblUnit.Text = lengthUnit;
            for (int i = 0; i < diameters.Length; i++)
            {
                cmbMinDia.items.AddText(diameters[i].ToString());
            }

            // Default minimum diameter, for example 1 in imperial or 0.3 in metric.
            cmbMinDia.SelectedIndex(2);
            slopeUnit = formMain.HydraulicPanel.method_138();
            formMain.gclass34_0.PrepareProject();
            // Hidden until btnOK_Click has results to show.
            pnlResults.Visible = false;
            tabResults.CloseTabOnMiddleClick = false;
            AppHelpers.ResizeCheckAndRadioButtons(pnlMain);
            AppHelpers.ResizeCheckAndRadioButtons(pnlResults);
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Runs the sizing, fills both result grids, writes the summary, and switches the form to the
    /// results panel. The finally block resets the cursor on every path, including the early
    /// return.
    /// </summary>
    private void btnOK_Click(object sender, EventArgs e)
    {
        // text takes the changed link count; text2 takes the link count and the node count.
        string text = Localizer2.GetLocalizedString("6765");
        string text2 = Localizer2.GetLocalizedString("6766");
        try
        {
            // Both pages are re-added on every run, so the conduit page comes first and is
            // selected.
            tabResults.TabPages.Clear();
            tabResults.TabPages.Add(ntpConduits);
            tabResults.TabPages.Add(ntpNodes);
            gridConduits.Dock = DockStyle.Fill;
            gridNodes.Dock = DockStyle.Fill;
            tabResults.SelectedTab = ntpConduits;
            List<long> conduitIds;
            // Uses the selection only while the checkbox is enabled, which Load ties to the layer
            // having selected shapes.
            if (chkSelectOnly.Enabled && chkSelectOnly.Checked)
            {
                conduitIds = AppHelpers.GetSelectedShapeIds(conduitLayer);
            }
            else
            {
                conduitIds = AppHelpers.GetAllShapeIds(conduitLayer);
            }

            // With no conduits, shows a message and returns before any grid is touched, so results
            // from an earlier run stay as they were.
            if (conduitIds.Count == 0)
            {
                FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("6928"), MessageBoxIcon.Hand);
                return;
            }

            AppHelpers.ShowWaitCursor();
            // If nothing is selected, falls back to the default index so that the text parsed next
            // is a listed size.
            if (cmbMinDia.SelectedIndex() < 0)
            {
                cmbMinDia.SelectedIndex(2);
            }

            double diam = AppHelpers.ParseDoubleOrZero(cmbMinDia.Text);

            // Node adjustment counts only while its checkbox is enabled, so preserving invert
            // always passes false here.
            sizingRun.StartSizing(conduitIds, diam, optPreserveObvert.Checked, chkAdjustNode.Enabled && chkAdjustNode.Checked, chkKeepRim.Checked);

            sizingRun.ApplyResults();

            // Columns are built first because building clears the items and sets the column count
            // that the fill methods pad rows against.
            BuildConduitColumns();
            BuildNodeColumns();
            FillConduitGrid();
            FillNodeGrid();

            // No changes disables Apply. Links alone use text. Any node change, even with zero
            // links, uses text2: for example, 0 links and 2 nodes format text2 with 0 and 2.
            if (sizingRun.ChangedLinkCount == 0 && sizingRun.ChangedNodeCount == 0)
            {
                lblSummary.Text = Localizer2.GetLocalizedString("6775");
                btnApply.Enabled = false;
                btnClose.Text = AppConstants.WarningDialogTitle;
            }
            else if (sizingRun.ChangedLinkCount > 0 && sizingRun.ChangedNodeCount == 0)
            {
                lblSummary.Text = string.Format(text, sizingRun.ChangedLinkCount);
            }
            else
            {
                lblSummary.Text = string.Format(text2, sizingRun.ChangedLinkCount, sizingRun.ChangedNodeCount);
            }

            // Moves the results panel from its designer position to the top left, then fits the
            // form around it.
            pnlResults.Location = AppHelpers.ScalePoint(10, 10);
            ClientSize = new System.Drawing.Size(pnlResults.Bounds.Right + 12, pnlResults.Bounds.Bottom + 12);
            CancelButton = btnClose;
            pnlResults.Visible = true;
            pnlMain.Visible = false;
            Refresh();
            // Centers on the primary screen working area. For example, a width of 1920 and a form
            // width of 1000 give left = 460.
            int left = (Screen.PrimaryScreen.WorkingArea.Width - Width) / 2;
            int top = (Screen.PrimaryScreen.WorkingArea.Height - Height) / 2;
            Location = new System.Drawing.Point(left, top);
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
    /// Adds one row per non-null conduit in sizingRun.ConduitShapes, then sizes the columns. It
    /// does not clear existing rows, so BuildConduitColumns must run first.
    /// </summary>
    private void FillConduitGrid()
    {
        string shortFormat = "#0.###";
        string longFormat = "#0.######";
        
        for (int i = 0; i < sizingRun.ConduitShapes.Count; i++)
        {
            try
            {
                ConduitModel conduit = sizingRun.ConduitShapes[i];
                if (conduit != null)
                {
                    ListViewItem listViewItem = new ListViewItem(conduit.Name());

                    // Pads the row to 11 cells so that indexes 1 to 10 below can be assigned.
                    for (int j = 1; j < ConduitColumnHeaders.Length; j++)
                    {
                        listViewItem.SubItems.Add("");
                    }

                    listViewItem.SubItems[1].Text = conduit.OriginalDiameter2().ToString(shortFormat);
                    listViewItem.SubItems[2].Text = conduit.Diameter2().ToString(shortFormat);
                    listViewItem.SubItems[3].Text = conduit.PercentChangeText();
                    // Length and slope are written only for modified conduits. Other rows leave
                    // cells 4 and 5 blank.
                    if (conduit.Modified2())
                    {
                        listViewItem.SubItems[5].Text = conduit.Slope2().ToString(longFormat);
                        listViewItem.SubItems[4].Text = conduit.Length2().ToString(longFormat);
                    }

                    listViewItem.SubItems[6].Text = conduit.OriginalInletOffset2().ToString(shortFormat);
                    listViewItem.SubItems[7].Text = conduit.InletOffset2().ToString(shortFormat);
                    listViewItem.SubItems[8].Text = conduit.OriginalOutletOffset2().ToString(shortFormat);
                    listViewItem.SubItems[9].Text = conduit.OutletOffset2().ToString(shortFormat);
                    if (conduit.Description() != null)
                    {
                        listViewItem.SubItems[10].Text = conduit.Description();
                    }

                    gridConduits.Items.Add(listViewItem);
                }
            }
            catch (Exception ex)
            {
                Console.Write(ex.ToString());
            }
        }

        AppHelpers.StyleListView(gridConduits);
        gridConduits.HeaderHeight = 50;
        int lastColumnWidth = 232;
        // Width left after a 100-pixel name column, a 232-pixel last column and 18 more pixels,
        // split across the nine middle columns. For example, a width of 961 gives (961 − 350) / 9
        // = 67.
        int columnWidth = (gridConduits.Width - 18 - 100 - 232) / (gridConduits.Columns.Count - 2);
        gridConduits.Columns[0].Width = 100;
        for (int k = 1; k < gridConduits.Columns.Count - 1; k++)
        {
            gridConduits.Columns[k].Width = columnWidth;
        }

        gridConduits.Columns[10].Width = lastColumnWidth;
    }

    /// <summary>
    /// Recreates the 11 conduit columns with unit-substituted headers. The name and description
    /// columns sort as text, and the value columns sort numerically.
    /// </summary>
    private void BuildConduitColumns()
    {
        gridConduits.Items.Clear();
        gridConduits.Columns.Clear();
        string header;
        for (int i = 0; i < ConduitColumnHeaders.Length; i++)
        {
            // Columns 0 and 10 take no unit. Column 5 takes the slope unit, and all others take
            // the length unit.
            if (i == 0 || i == 10)
            {
                header = ConduitColumnHeaders[i];
            }
            else if (i == 5)
            {
                header = string.Format(ConduitColumnHeaders[i], slopeUnit);
            }
            else
            {
                header = string.Format(ConduitColumnHeaders[i], lengthUnit);
            }

            gridConduits.Columns.Add("col" + i, header);
            if (i == 0 || i == 10)
            {
                gridConduits.ExtendedColumns.Add(new NHeaderColumnExtendedInfo(gridConduits.Columns[i], System.Drawing.ContentAlignment.MiddleCenter, System.Drawing.ContentAlignment.MiddleCenter, System.Drawing.ContentAlignment.MiddleCenter, ImageTextRelation.Overlay, null, new NPadding(4, 2, 2, 4), true, SortMode.Automatic, true));
            }
            else
            {
                gridConduits.ExtendedColumns.Add(new NHeaderColumnExtendedInfo(gridConduits.Columns[i], System.Drawing.ContentAlignment.MiddleCenter, System.Drawing.ContentAlignment.MiddleCenter, System.Drawing.ContentAlignment.MiddleCenter, ImageTextRelation.Overlay, null, new NPadding(4, 2, 2, 4), true, SortMode.Numeric, true));
            }
        }
    }

    /// <summary>
    /// Chooses five or three node columns from chkAdjustNode.Checked and formats their headers.
    /// FillNodeGrid relies on the same checkbox state to place its values.
    /// </summary>
    private void BuildNodeColumns()
    {
        string[] headers;
        bool adjusted;
        if (chkAdjustNode.Checked)
        {
            headers = AdjustedNodeColumnHeaders;
            adjusted = true;
        }
        else
        {
            headers = NodeColumnHeaders;
            adjusted = false;
        }
        gridNodes.Items.Clear();
        gridNodes.Columns.Clear();
        for (int i = 0; i < headers.Length; i++)
        {
            string header;
            // Without adjustment, column 2 is the description, so it keeps its raw header and
            // sorts as text. With adjustment, columns 1 to 4 all get the length unit.
            if (i != 0 && (adjusted || i != 2))
            {
                header = string.Format(headers[i], lengthUnit);
            }
            else
            {
                header = headers[i];
            }

            gridNodes.Columns.Add("col" + i, header);
            if (i == 0 || (!adjusted && i == 2))
            {
                gridNodes.ExtendedColumns.Add(new NHeaderColumnExtendedInfo(gridNodes.Columns[i], System.Drawing.ContentAlignment.MiddleCenter, System.Drawing.ContentAlignment.MiddleCenter, System.Drawing.ContentAlignment.MiddleCenter, ImageTextRelation.Overlay, null, new NPadding(4, 2, 2, 4), true, SortMode.Automatic, false));
            }
            else
            {
                gridNodes.ExtendedColumns.Add(new NHeaderColumnExtendedInfo(gridNodes.Columns[i], System.Drawing.ContentAlignment.MiddleCenter, System.Drawing.ContentAlignment.MiddleCenter, System.Drawing.ContentAlignment.MiddleCenter, ImageTextRelation.Overlay, null, new NPadding(4, 2, 2, 4), true, SortMode.Numeric, false));
            }
        }
        // When rims are not kept, columns 3 and 4 are relabeled, because FillNodeGrid then puts
        // rim elevations there instead of depths.
        if (!chkKeepRim.Checked & adjusted)
        {
            gridNodes.Columns[3].Text = string.Format(Localizer2.GetLocalizedString("6419"), lengthUnit);
            gridNodes.Columns[4].Text = string.Format(Localizer2.GetLocalizedString("6420"), lengthUnit);
        }
    }

    /// <summary>
    /// Adds one row per non-null entry of sizingRun.NodeStates, laid out to match the columns
    /// BuildNodeColumns just created.
    /// </summary>
    private void FillNodeGrid()
    {
        bool @checked = chkAdjustNode.Checked;
        string valueFormat = "#0.###";
        for (int i = 0; i < sizingRun.NodeStates.Length; i++)
        {
            NodeModel node = sizingRun.NodeStates[i];
            if (node != null)
            {
                ListViewItem listViewItem = new ListViewItem(node.Name());
                // Pads to the current column count: five cells with adjustment or three without,
                // so that index 4 exists only when it is written.
                for (int j = 1; j < gridNodes.Columns.Count; j++)
                {
                    listViewItem.SubItems.Add("");
                }

                listViewItem.SubItems[1].Text = node.OriginalInvertElevation2().ToString(valueFormat);
                if (@checked)
                {
                    listViewItem.SubItems[2].Text = node.InvertElevation2().ToString(valueFormat);
                    // Keeping rims shows the old and new depth, except for nodes whose ObjType is
                    // 5, whose cells stay blank. Otherwise the old and new rim elevations are
                    // shown.
                    if (chkKeepRim.Checked)
                    {
                        if (node.Node().ObjType != 5)
                        {
                            listViewItem.SubItems[3].Text = node.OriginalDepth2().ToString(valueFormat);
                            listViewItem.SubItems[4].Text = node.Depth2().ToString(valueFormat);
                        }
                    }
                    else
                    {
                        listViewItem.SubItems[3].Text = node.OriginalRimElevation2().ToString(valueFormat);
                        listViewItem.SubItems[4].Text = node.RimElevation2().ToString(valueFormat);
                    }
                }
                // Only the three-column layout has a description column at index 2.
                if (!@checked && node.Description() != null)
                {
                    listViewItem.SubItems[2].Text = node.Description();
                }

                gridNodes.Items.Add(listViewItem);
            }
        }

        AppHelpers.StyleListView(gridNodes);
        // In the three-column layout, fixes column 1 at 130 and gives the difference to the
        // description column. For example, a width of 300 becomes 130 and adds 170 to column 2.
        if (!chkAdjustNode.Checked)
        {
            int extraWidth = gridNodes.Columns[1].Width;
            extraWidth -= 130;
            gridNodes.Columns[1].Width = 130;
            gridNodes.Columns[2].Width += extraWidth;
        }
    }

    /// <summary>
    /// Keeping rims only matters when nodes are adjusted.
    /// </summary>
    private void chkAdjustNode_CheckedChanged(object sender, EventArgs e)
    {
        chkKeepRim.Enabled = chkAdjustNode.Checked;
    }

    /// <summary>
    /// Preserving invert disables node adjustment, and with it the rim option. Switching back
    /// restores the rim option only if adjustment is still checked.
    /// </summary>
    private void optPreserveInvert_CheckedChanged(object sender, EventArgs e)
    {
        chkAdjustNode.Enabled = !optPreserveInvert.Checked;
        chkKeepRim.Enabled = chkAdjustNode.Enabled && chkAdjustNode.Checked;
    }

    /// <summary>
    /// Copies the visible grid to the clipboard as tab-separated text, with a header line followed
    /// by one line per row. It does nothing but show help while the realtime run manager's method_0
    /// returns true.
    /// </summary>
    private void btnCopy_Click(object sender, EventArgs e)
    {
        NListView gridResults;
        StringBuilder stringBuilder = new StringBuilder();
        string textValue = string.Empty;
        if (formMain.GetRealtimeRunManager().method_0())
        {
            formMain.GetRealtimeRunManager().ShowHelp();
            return;
        }

        if (tabResults.SelectedTab == ntpConduits)
        {
            gridResults = gridConduits;
        }
        else
        {
            gridResults = gridNodes;
        }

        // Joins the column headers with tabs. The first one starts a new line value.
        for (int i = 0; i < gridResults.Columns.Count; i++)
        {
            if (i == 0)
            {
                textValue = gridResults.Columns[i].Text;
            }
            else
            {
                textValue += "\t" + gridResults.Columns[i].Text;
            }
        }

        stringBuilder.AppendLine(textValue);
        // Each row is rebuilt from its cells in the same way. An empty grid yields only the header
        // line.
        for (int i = 0; i < gridResults.Items.Count; i++)
        {
            for (int i2 = 0; i2 < gridResults.Items[i].SubItems.Count; i2++)
            {
                if (i2 == 0)
                {
                    textValue = gridResults.Items[i].SubItems[i2].Text;
                }
                else
                {
                    textValue += "\t" + gridResults.Items[i].SubItems[i2].Text;
                }
            }

            stringBuilder.AppendLine(textValue);
        }

        textValue = stringBuilder.ToString();
        Clipboard.SetText(textValue);
        gridResults.Focus();
    }

    /// <summary>
    /// Builds a plain-text report of both grids and shows it in a modal text editor. The same
    /// realtime check as Copy applies.
    /// </summary>
    private void btnReport_Click(object sender, EventArgs e)
    {
        string line;
        StringBuilder stringBuilder = new StringBuilder();
        int[] columnWidths;
        // Fixed width for the first column of both tables.
        int x = 12;
        if (formMain.GetRealtimeRunManager().method_0())
        {
            formMain.GetRealtimeRunManager().ShowHelp();
            return;
        }

        stringBuilder.AppendLine(AppHelpers.BuildCopyrightLine(Text, formMain.gclass1_0.string_124));
        stringBuilder.AppendLine(Localizer2.GetLocalizedString("6791"));
        line = string.Empty;
        columnWidths = new int[gridConduits.Columns.Count];
        for (int i = 0; i < gridConduits.Columns.Count; i++)
        {
            if (i == 0)
            {
                line = AppHelpers.PadWithSpaces(x, gridConduits.Columns[i].Text);
            }
            else
            {
                line = line + "\t" + gridConduits.Columns[i].Text;
            }

            // Each column's width is its header length, so each cell is padded to the width of the
            // header above it.
            columnWidths[i] = gridConduits.Columns[i].Text.Length;
        }

        // The name column uses the fixed width instead of its header length, which matches the
        // padded header.
        columnWidths[0] = x;
        stringBuilder.AppendLine(line);
        for (int i = 0; i < gridConduits.Items.Count; i++)
        {
            line = string.Empty;
            for (int i2 = 0; i2 < gridConduits.Items[i].SubItems.Count; i2++)
            {
                if (i2 == 0)
                {
                    line = AppHelpers.PadWithSpaces(columnWidths[i2], gridConduits.Items[i].SubItems[i2].Text);
                }
                else
                {
                    line = line + "\t" + AppHelpers.PadWithSpaces(columnWidths[i2], gridConduits.Items[i].SubItems[i2].Text);
                }
            }

            stringBuilder.AppendLine(line);
        }

        // The node section title depends on whether node adjustment was checked.
        if (chkAdjustNode.Checked)
        {
            stringBuilder.AppendLine(Localizer2.GetLocalizedString("6414"));
        }
        else
        {
            stringBuilder.AppendLine(Localizer2.GetLocalizedString("6792"));
        }

        line = string.Empty;
        columnWidths = new int[gridNodes.Columns.Count];
        for (int i = 0; i < gridNodes.Columns.Count; i++)
        {
            if (i == 0)
            {
                line = AppHelpers.PadWithSpaces(x, gridNodes.Columns[i].Text);
            }
            else
            {
                line = line + "\t" + gridNodes.Columns[i].Text;
            }

            columnWidths[i] = gridNodes.Columns[i].Text.Length;
        }

        columnWidths[0] = x;
        stringBuilder.AppendLine(line);
        for (int i = 0; i < gridNodes.Items.Count; i++)
        {
            line = string.Empty;
            for (int i2 = 0; i2 < gridNodes.Items[i].SubItems.Count; i2++)
            {
                if (i2 == 0)
                {
                    line = AppHelpers.PadWithSpaces(columnWidths[i2], gridNodes.Items[i].SubItems[i2].Text);
                }
                else
                {
                    line = line + "\t" + AppHelpers.PadWithSpaces(columnWidths[i2], gridNodes.Items[i].SubItems[i2].Text);
                }
            }

            stringBuilder.AppendLine(line);
        }

        FormTextEditor formTextEditor = new FormTextEditor(this, true, Text) { showActionButton = false };
        formTextEditor.SetEditorText(stringBuilder.ToString());
        formTextEditor.ShowDialog();
    }

    /// <summary>
    /// Shared by both grids. It applies any pending selection to the map, then opens the Select All
    /// menu on a right click. Exceptions go to the console.
    /// </summary>
    private void gridNodes_MouseUp(object sender, MouseEventArgs e)
    {
        try
        {
            if (selectionChanged)
            {
                SyncMapSelection();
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

    /// <summary>
    /// Shared by both grids. A keyboard selection is mirrored to the map once the key is released.
    /// </summary>
    private void gridNodes_KeyUp(object sender, KeyEventArgs e)
    {
        if (selectionChanged)
        {
            SyncMapSelection();
        }
    }

    /// <summary>
    /// Only marks the selection as dirty. The actual map update waits for the mouse or key release.
    /// </summary>
    private void gridNodes_SelectedIndexChanged(object sender, EventArgs e)
    {
        selectionChanged = true;
    }

    /// <summary>
    /// Clears the flag first, then selects and optionally centers the map shapes for the selected
    /// rows of the visible grid.
    /// </summary>
    private void SyncMapSelection()
    {
        selectionChanged = false;
        if (tabResults.SelectedTab == ntpConduits)
        {
            // Conduit rows resolve to shapes by list item in layer 5, which is the ObjectTypeNames
            // entry Load uses for the conduit layer.
            ShapeSelection conduitSelection = new ShapeSelection(gridConduits, chkCenterSelection.Checked, false, null) { LayerIndex = 5 };
            conduitSelection.ProcessSelectedShapes(new Func<ListViewItem, TGIS_Shape>(conduitSelection.GetShapeByItem), null, null);
            return;
        }

        // Node rows resolve to shapes by their name cell.
        ShapeSelection selection = new ShapeSelection(gridNodes, chkCenterSelection.Checked, false, null);
        selection.ProcessSelectedShapes(new Func<ListViewItem, TGIS_Shape>(selection.GetShapeByName), null, null);
    }

    /// <summary>
    /// Select All (Ctrl+A in the designer) for the visible grid. Selecting the rows raises
    /// SelectedIndexChanged, so the map is then synced once.
    /// </summary>
    private void optionsPopupCommand_Click(object sender, CommandEventArgs e)
    {
        NListView gridResults;
        if (tabResults.SelectedTab == ntpConduits)
        {
            gridResults = gridConduits;
        }
        else
        {
            gridResults = gridNodes;
        }

        for (int i = 0; i < gridResults.Items.Count; i++)
        {
            gridResults.Items[i].Selected = true;
        }

        gridResults.Refresh();
        if (selectionChanged)
        {
            SyncMapSelection();
        }

        gridResults.Focus();
    }

    /// <summary>
    /// Turning centering on zooms the map. Turning it off does nothing.
    /// </summary>
    private void chkCenterSelection_CheckedChanged(object sender, EventArgs e)
    {
        if (chkCenterSelection.Checked)
        {
            formMain.ZoomToLayers(true);
        }
    }

    /// <summary>
    /// Commits the sizing only when neither realtime run manager check returns true. Otherwise it
    /// shows help.
    /// </summary>
    private void btnApply_Click(object sender, EventArgs e)
    {
        if (!formMain.GetRealtimeRunManager().method_0() && !formMain.GetRealtimeRunManager().method_1())
        {
            // Passes the conduit layer and its Geom1, InOffset and OutOffset fields. A true result
            // stops the method before CommitChanges.
            if (formMain.PromptExpressionFields(Text, (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[5]), new string[3] { "Geom1", "InOffset", "OutOffset" }, this))
            {
                return;
            }

            // After committing, Apply is disabled and Close is relabeled, the same as when the
            // analysis finds no changes.
            sizingRun.CommitChanges();
            btnApply.Enabled = false;
            btnClose.Text = AppConstants.WarningDialogTitle;
            return;
        }

        formMain.GetRealtimeRunManager().ShowHelp();
    }

    /// <summary>
    /// Clears the shortcut and the owner link, and disposes the context menu when the dialog
    /// closes.
    /// </summary>
    private void FormPipeSizing_FormClosing(object sender, FormClosingEventArgs e)
    {
        optionsPopupCommand.Properties.Shortcut = null;
        Owner = null;
        AppHelpers.DisposeContextMenu(contextMenu);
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
    /// Creates both panels. pnlResults sits to the right at first, and btnOK_Click moves it. Both
    /// grids share one set of selection, key and mouse handlers, and the constructor localizes the
    /// texts set here.
    /// </summary>
    private void InitializeComponent()
    {
        btnOK = new Nevron.UI.WinForm.Controls.NButton();
        btnCancel = new Nevron.UI.WinForm.Controls.NButton();
        label1 = new System.Windows.Forms.Label();
        lblLabel = new CaptionTextBox();
        chkAdjustNode = new Nevron.UI.WinForm.Controls.NCheckBox();
        chkKeepRim = new Nevron.UI.WinForm.Controls.NCheckBox();
        label8 = new System.Windows.Forms.Label();
        chkSelectOnly = new Nevron.UI.WinForm.Controls.NCheckBox();
        cmbMinDia = new ItemGridControl();
        lblUnit = new System.Windows.Forms.Label();
        label2 = new System.Windows.Forms.Label();
        optPreserveObvert = new Nevron.UI.WinForm.Controls.NRadioButton();
        optPreserveInvert = new Nevron.UI.WinForm.Controls.NRadioButton();
        pnlResults = new System.Windows.Forms.Panel();
        chkCenterSelection = new Nevron.UI.WinForm.Controls.NCheckBox();
        lblSummary = new System.Windows.Forms.Label();
        btnReport = new Nevron.UI.WinForm.Controls.NButton();
        btnApply = new Nevron.UI.WinForm.Controls.NButton();
        tabResults = new Control4();
        ntpConduits = new Nevron.UI.WinForm.Controls.NTabPage();
        gridConduits = new Nevron.UI.WinForm.Controls.NListView();
        ntpNodes = new Nevron.UI.WinForm.Controls.NTabPage();
        gridNodes = new Nevron.UI.WinForm.Controls.NListView();
        btnCopy = new Nevron.UI.WinForm.Controls.NButton();
        btnClose = new Nevron.UI.WinForm.Controls.NButton();
        contextMenu = new TimedContextMenu();
        optionsPopupCommand = new Nevron.UI.WinForm.Controls.NCommand();
        pnlMain = new System.Windows.Forms.Panel();
        pnlResults.SuspendLayout();
        tabResults.SuspendLayout();
        ntpConduits.SuspendLayout();
        ntpNodes.SuspendLayout();
        pnlMain.SuspendLayout();
        SuspendLayout();
        btnOK.Location = new System.Drawing.Point(360, 312);
        btnOK.Name = "btnOK";
        btnOK.Size = new System.Drawing.Size(75, 23);
        btnOK.TabIndex = 7;
        btnOK.Text = "Analyze...";
        btnOK.Click += new System.EventHandler(btnOK_Click);
        btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        btnCancel.Location = new System.Drawing.Point(442, 312);
        btnCancel.Name = "btnCancel";
        btnCancel.Size = new System.Drawing.Size(75, 23);
        btnCancel.TabIndex = 8;
        btnCancel.Text = "Cancel";
        label1.AutoSize = true;
        label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
        label1.Location = new System.Drawing.Point(25, 19);
        label1.Name = "label1";
        label1.Size = new System.Drawing.Size(110, 13);
        label1.TabIndex = 3;
        label1.Text = "Compute pipe size";
        lblLabel.Border.Style = Nevron.UI.BorderStyle3D.Sunken;
        lblLabel.Location = new System.Drawing.Point(28, 35);
        lblLabel.Multiline = true;
        lblLabel.Name = "lblLabel";
        lblLabel.ReadOnly = true;
        lblLabel.Size = new System.Drawing.Size(475, 105);
        lblLabel.TabIndex = 4;
        lblLabel.TabStop = false;
        chkAdjustNode.ButtonProperties.BorderOffset = 2;
        chkAdjustNode.Location = new System.Drawing.Point(28, 241);
        chkAdjustNode.Name = "chkAdjustNode";
        chkAdjustNode.Size = new System.Drawing.Size(489, 18);
        chkAdjustNode.TabIndex = 4;
        chkAdjustNode.Text = "Adjust node invert elevations to match lowest connected conduit";
        chkAdjustNode.CheckedChanged += new System.EventHandler(chkAdjustNode_CheckedChanged);
        chkKeepRim.ButtonProperties.BorderOffset = 2;
        chkKeepRim.Checked = true;
        chkKeepRim.CheckState = System.Windows.Forms.CheckState.Checked;
        chkKeepRim.Location = new System.Drawing.Point(69, 265);
        chkKeepRim.Name = "chkKeepRim";
        chkKeepRim.Size = new System.Drawing.Size(448, 16);
        chkKeepRim.TabIndex = 5;
        chkKeepRim.Text = "Preserve node rim elevations";
        label8.AutoSize = true;
        label8.Location = new System.Drawing.Point(25, 152);
        label8.Name = "label8";
        label8.Size = new System.Drawing.Size(91, 13);
        label8.TabIndex = 43;
        label8.Text = "Minimum diameter";
        chkSelectOnly.ButtonProperties.BorderOffset = 2;
        chkSelectOnly.Location = new System.Drawing.Point(28, 287);
        chkSelectOnly.Name = "chkSelectOnly";
        chkSelectOnly.Size = new System.Drawing.Size(241, 19);
        chkSelectOnly.TabIndex = 6;
        chkSelectOnly.Text = "Selected conduits only";
        cmbMinDia.IsHighlighted(false);
        cmbMinDia.HighlightColor(System.Drawing.Color.White);
        cmbMinDia.Caption(null);
        cmbMinDia.PopupWidth(69);
        cmbMinDia.IsActive(true);
        cmbMinDia.Location = new System.Drawing.Point(122, 150);
        cmbMinDia.Name = "cmbMinDia";
        cmbMinDia.Size = new System.Drawing.Size(69, 20);
        cmbMinDia.TabIndex = 1;
        lblUnit.AutoSize = true;
        lblUnit.Location = new System.Drawing.Point(197, 152);
        lblUnit.Name = "lblUnit";
        lblUnit.Size = new System.Drawing.Size(13, 13);
        lblUnit.TabIndex = 51;
        lblUnit.Text = "ft";
        label2.AutoSize = true;
        label2.Location = new System.Drawing.Point(25, 178);
        label2.Name = "label2";
        label2.Size = new System.Drawing.Size(147, 13);
        label2.TabIndex = 52;
        label2.Text = "When resizing, preserve pipe:";
        optPreserveObvert.ButtonProperties.BorderOffset = 2;
        optPreserveObvert.Checked = true;
        optPreserveObvert.Location = new System.Drawing.Point(69, 197);
        optPreserveObvert.Name = "optPreserveObvert";
        optPreserveObvert.Size = new System.Drawing.Size(174, 17);
        optPreserveObvert.TabIndex = 2;
        optPreserveObvert.TabStop = true;
        optPreserveObvert.Text = "Crown elevation";
        optPreserveInvert.ButtonProperties.BorderOffset = 2;
        optPreserveInvert.Location = new System.Drawing.Point(69, 218);
        optPreserveInvert.Name = "optPreserveInvert";
        optPreserveInvert.Size = new System.Drawing.Size(174, 17);
        optPreserveInvert.TabIndex = 3;
        optPreserveInvert.Text = "Invert elevation";
        optPreserveInvert.CheckedChanged += new System.EventHandler(optPreserveInvert_CheckedChanged);
        pnlResults.Controls.Add(chkCenterSelection);
        pnlResults.Controls.Add(lblSummary);
        pnlResults.Controls.Add(btnReport);
        pnlResults.Controls.Add(btnApply);
        pnlResults.Controls.Add(tabResults);
        pnlResults.Controls.Add(btnCopy);
        pnlResults.Controls.Add(btnClose);
        pnlResults.Location = new System.Drawing.Point(558, 12);
        pnlResults.Name = "pnlResults";
        pnlResults.Size = new System.Drawing.Size(975, 515);
        pnlResults.TabIndex = 55;
        chkCenterSelection.ButtonProperties.BorderOffset = 2;
        chkCenterSelection.Location = new System.Drawing.Point(868, 22);
        chkCenterSelection.Name = "chkCenterSelection";
        chkCenterSelection.Size = new System.Drawing.Size(107, 17);
        chkCenterSelection.TabIndex = 3;
        chkCenterSelection.Text = "Center selection";
        chkCenterSelection.CheckedChanged += new System.EventHandler(chkCenterSelection_CheckedChanged);
        lblSummary.AutoSize = true;
        lblSummary.Location = new System.Drawing.Point(3, 0);
        lblSummary.Name = "lblSummary";
        lblSummary.Size = new System.Drawing.Size(53, 13);
        lblSummary.TabIndex = 77;
        lblSummary.Text = "Summary:";
        btnReport.Location = new System.Drawing.Point(734, 489);
        btnReport.Name = "btnReport";
        btnReport.Size = new System.Drawing.Size(75, 23);
        btnReport.TabIndex = 6;
        btnReport.Text = "&Report";
        btnReport.Click += new System.EventHandler(btnReport_Click);
        btnApply.Location = new System.Drawing.Point(815, 489);
        btnApply.Name = "btnApply";
        btnApply.Size = new System.Drawing.Size(75, 23);
        btnApply.TabIndex = 7;
        btnApply.Text = "&Apply";
        btnApply.Click += new System.EventHandler(btnApply_Click);
        tabResults.Controls.Add(ntpNodes);
        tabResults.Controls.Add(ntpConduits);
        tabResults.Location = new System.Drawing.Point(2, 24);
        tabResults.Name = "ntc";
        tabResults.Padding = new System.Windows.Forms.Padding(4, 29, 4, 4);
        tabResults.Selectable = true;
        tabResults.SelectedIndex = 1;
        tabResults.Size = new System.Drawing.Size(969, 459);
        tabResults.TabFitMode = Nevron.UI.WinForm.Controls.TabFitMode.ScrollControls;
        tabResults.TabIndex = 0;
        ntpConduits.Controls.Add(gridConduits);
        ntpConduits.Location = new System.Drawing.Point(4, 29);
        ntpConduits.Name = "ntpConduits";
        ntpConduits.Size = new System.Drawing.Size(961, 426);
        ntpConduits.TabIndex = 2;
        ntpConduits.Text = "Conduits";
        gridConduits.AlternateRowColorBackColor = System.Drawing.Color.Empty;
        gridConduits.AlternateRows = true;
        gridConduits.BackColor = System.Drawing.Color.FromArgb(245, 245, 245);
        gridConduits.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
        gridConduits.FullRowSelect = true;
        gridConduits.GridLines = true;
        gridConduits.HeaderHeight = 32;
        gridConduits.Location = new System.Drawing.Point(3, 2);
        gridConduits.Name = "gridConduits";
        gridConduits.Size = new System.Drawing.Size(144, 124);
        gridConduits.TabIndex = 4;
        gridConduits.UseCompatibleStateImageBehavior = false;
        gridConduits.View = System.Windows.Forms.View.Details;
        gridConduits.SelectedIndexChanged += new System.EventHandler(gridNodes_SelectedIndexChanged);
        gridConduits.KeyUp += new System.Windows.Forms.KeyEventHandler(gridNodes_KeyUp);
        gridConduits.MouseUp += new System.Windows.Forms.MouseEventHandler(gridNodes_MouseUp);
        ntpNodes.Controls.Add(gridNodes);
        ntpNodes.Location = new System.Drawing.Point(4, 29);
        ntpNodes.Name = "ntpNodes";
        ntpNodes.Size = new System.Drawing.Size(961, 426);
        ntpNodes.TabIndex = 1;
        ntpNodes.Text = "Nodes";
        gridNodes.AlternateRowColorBackColor = System.Drawing.Color.Empty;
        gridNodes.AlternateRows = true;
        gridNodes.BackColor = System.Drawing.Color.FromArgb(245, 245, 245);
        gridNodes.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
        gridNodes.FullRowSelect = true;
        gridNodes.GridLines = true;
        gridNodes.HeaderHeight = 32;
        gridNodes.Location = new System.Drawing.Point(22, 25);
        gridNodes.Name = "gridNodes";
        gridNodes.Size = new System.Drawing.Size(144, 124);
        gridNodes.TabIndex = 4;
        gridNodes.UseCompatibleStateImageBehavior = false;
        gridNodes.View = System.Windows.Forms.View.Details;
        gridNodes.SelectedIndexChanged += new System.EventHandler(gridNodes_SelectedIndexChanged);
        gridNodes.KeyUp += new System.Windows.Forms.KeyEventHandler(gridNodes_KeyUp);
        gridNodes.MouseUp += new System.Windows.Forms.MouseEventHandler(gridNodes_MouseUp);
        btnCopy.Location = new System.Drawing.Point(653, 489);
        btnCopy.Name = "btnCopy";
        btnCopy.Size = new System.Drawing.Size(75, 23);
        btnCopy.TabIndex = 5;
        btnCopy.Text = "Copy";
        btnCopy.Click += new System.EventHandler(btnCopy_Click);
        btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        btnClose.Location = new System.Drawing.Point(896, 489);
        btnClose.Name = "btnClose";
        btnClose.Size = new System.Drawing.Size(75, 23);
        btnClose.TabIndex = 8;
        btnClose.Text = "&Cancel";
        contextMenu.Commands.AddRange(new Nevron.UI.WinForm.Controls.NCommand[1] { optionsPopupCommand });
        contextMenu.MenuOptions.ColumnOnLeft = false;
        optionsPopupCommand.Properties.Shortcut = new Nevron.UI.WinForm.Controls.NShortcut(System.Windows.Forms.Keys.A, Nevron.UI.WinForm.Controls.ShortcutModifierKeys.Control);
        optionsPopupCommand.Properties.Text = "Select All";
        optionsPopupCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(optionsPopupCommand_Click);
        pnlMain.Controls.Add(btnCancel);
        pnlMain.Controls.Add(btnOK);
        pnlMain.Controls.Add(label1);
        pnlMain.Controls.Add(lblLabel);
        pnlMain.Controls.Add(chkAdjustNode);
        pnlMain.Controls.Add(chkKeepRim);
        pnlMain.Controls.Add(optPreserveInvert);
        pnlMain.Controls.Add(label8);
        pnlMain.Controls.Add(optPreserveObvert);
        pnlMain.Controls.Add(chkSelectOnly);
        pnlMain.Controls.Add(label2);
        pnlMain.Controls.Add(cmbMinDia);
        pnlMain.Controls.Add(lblUnit);
        pnlMain.Location = new System.Drawing.Point(0, 0);
        pnlMain.Name = "pnlMain";
        pnlMain.Size = new System.Drawing.Size(531, 343);
        pnlMain.TabIndex = 78;
        AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
        AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        CancelButton = btnCancel;
        ClientSize = new System.Drawing.Size(1545, 573);
        Controls.Add(pnlMain);
        Controls.Add(pnlResults);
        FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "FormPipeSizing";
        ShowIcon = false;
        ShowInTaskbar = false;
        StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
        Text = "Pipe Sizing";
        FormClosing += new System.Windows.Forms.FormClosingEventHandler(FormPipeSizing_FormClosing);
        Load += new System.EventHandler(FormPipeSizing_Load);
        pnlResults.ResumeLayout(false);
        pnlResults.PerformLayout();
        tabResults.ResumeLayout(false);
        ntpConduits.ResumeLayout(false);
        ntpNodes.ResumeLayout(false);
        pnlMain.ResumeLayout(false);
        pnlMain.PerformLayout();
        ResumeLayout(false);
    }
}

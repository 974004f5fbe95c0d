/*
 * Builds a second, offset copy of a drainage network on the map. For each chosen node it creates a
 * shifted node, can join that node back to the original through an outlet or a short conduit, and
 * copies each attached conduit as a shifted street or irregular-section conduit between the new
 * nodes. btnOK_Click checks the inputs, then Convert gathers the nodes and calls CreateSplitJunc
 * once per node, which calls the Create helpers. The dictionaries m_colOldConduitIDsToNew,
 * m_colSplitNodes and m_colInletConduitLinkedToNewNode are shared across those calls: a conduit is
 * copied when its first end node is processed and only rewired when its second end node is. Every
 * step appends a line to m_sb, which is shown as a read-only report at the end.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using TatukGIS.NDK;
using TatukGIS.NDK.WinForms;
using Utility = PCSWMM.Utility;

/// <summary>
/// Dialog whose settings drive one conversion run: street cross-section, pixel offset, inlet
/// control option, selection scope and subcatchment reconnection. Once btnOK_Click has run Convert,
/// the form closes.
/// </summary>
public class FormCreateMajor : HelpAwareForm
{
    #region Member Variables

    /// <summary>
    /// Owning main form; it supplies the project, viewer, shape registry and the SetShapeAttribute
    /// call used for most edits.
    /// </summary>
    FormMain formMain;
    /// <summary>
    /// Report text built during Convert; created once per form instance and shown only when
    /// non-empty.
    /// </summary>
    StringBuilder m_sb;

    /// <summary>
    /// Viewer used to look up layers and to convert the pixel offsets into map units.
    /// </summary>
    private TGIS_ViewerWnd m_viewer = null;
    /// <summary>
    /// Layers are fetched again at the start of Convert, so they match the viewer at the moment the
    /// run starts.
    /// </summary>
    TGIS_LayerVector m_layerConduit;
    TGIS_LayerVector m_layerJunc;
    TGIS_LayerVector m_layerOutlet;
    TGIS_LayerVector m_layerDivider;
    TGIS_LayerVector m_layerStorage;
    TGIS_LayerVector m_layerSub;
    /// <summary>
    /// Extra layer from GetLayerHost; it may be null, and CheckSub scans it alongside m_layerSub.
    /// </summary>
    TGIS_LayerVector m_layer;

    /// <summary>
    /// Names of the selected conduits, compared case-insensitively; filled only in select-only mode
    /// and read by CanAddNodeToMap and CreateSplitJunc.
    /// </summary>
    Dictionary<string, string> m_colSelectedShapes;
    /// <summary>
    /// Maps an original conduit ID to its copy while only one end of the copy is attached. The
    /// entry is removed when the second end node rewires it, so any entries left after the loop are
    /// half-attached copies.
    /// </summary>
    Dictionary<string, string> m_colOldConduitIDsToNew;
    /// <summary>
    /// IDs of every link this run created: outlets, divider conduits and conduit copies.
    /// CreateSplitJunc skips them when walking a node's links, and a non-empty set triggers a
    /// status refresh after Convert.
    /// </summary>
    Dictionary<string, string> m_colInletConduitLinkedToNewNode;
    /// <summary>
    /// Original conduit ID mapped to the new node name at the end where it was first copied. It is
    /// never trimmed during a run, so each conduit is copied at most once.
    /// </summary>
    Dictionary<string, string> m_colSplitNodes;

    /// <summary>
    /// Map-unit shift from GetOffsetInWorldUnit and the depth of the chosen cross-section; both are
    /// set before the node loop and read by every Create helper.
    /// </summary>
    double m_shiftX, m_shiftY, m_streetDepth;

    /// <summary>
    /// Taken from HasValidConduits. When false, the offsets this form writes also include the
    /// invert elevation.
    /// </summary>
    bool m_bFlowRouting;
    /// <summary>
    /// Set when the engine version is at least 52002.0. It switches between street/inlet objects
    /// and transects, and makes the divider option create a plain node instead of a divider.
    /// </summary>
    bool m_bEPA52;

    /// <summary>
    /// Static, so the last offsets typed survive between openings of the dialog within the process;
    /// they are saved in FormCreateMajor_FormClosing and restored in Load.
    /// </summary>
    private static string m_strOffsetX = "5";
    private static string m_strOffsetY = "-5";
    /// <summary>
    /// Value written to the TAG field of the shapes this form creates.
    /// </summary>
    internal static string MajorSystemTag = "Major_System";

    private IContainer components;
    private NButton btnCancel;
    private NButton btnOK;
    private ComboBoxWithDefaultText cmbStreet;
    private Label lblStreet;
    private Label label5;
    private Label label8;
    private CaptionTextBox txtOffsetX;
    private Label lblPixelsX;
    private NCheckBox chkSelectOnly;
    private NButton btnEditStreet;
    private Label lblSpec;
    private NCheckBox chkConnectSubToMajor;
    private Label label1;
    private NRadioButton optNone;
    private NRadioButton optOutlet;
    private NRadioButton optDivider;
    private NButton btnProp;
    private Panel panel1;
    private Label lblY;
    private CaptionTextBox txtOffsetY;
    private Label lblPixelsY;
    private Label lblX;
    private ComboBoxWithDefaultText cmbInlets;
    private NButton btnEditInlet;

    #endregion

    #region Public Methods

    /// <summary>
    /// Sets the labels and whether the inlet controls are shown according to the engine version,
    /// then lays out the form around the measured text of lblSpec. The order matters: lblSpec's
    /// height must be set before panel1 is moved beneath it, and panel1 must be placed before the
    /// buttons and ClientSize, which are positioned from its bottom.
    /// </summary>
    public FormCreateMajor(FormMain m)
    {
        HelpTopic = 64;
        InitializeComponent();

        // Engine version 52002.0 or later, with a loaded map frame, takes the street/inlet path.
        // Otherwise the inlet combo and its edit button stay hidden for the life of the form.
        if (m.m_pMapFrameData != null && SwmmVersions.GetEngineVersion(m.m_pMapFrameData.m_swmm) >= 52002.0)
        {
            m_bEPA52 = true;
            lblStreet.Text = Localizer2.GetLocalizedString("4425") + AppConstants.ColonSeparator();
            optDivider.Text = Localizer2.GetLocalizedString("10792");
        }
        else
        {
            m_bEPA52 = false;
            lblStreet.Text = Localizer2.GetLocalizedString("1476") + AppConstants.ColonSeparator();
            optDivider.Text = Localizer2.GetLocalizedString("6599");
            cmbInlets.Visible = false;
            btnEditInlet.Visible = false;
        }

        btnCancel.Text = Localizer2.GetLocalizedString("3");
        btnOK.Text = Localizer2.GetLocalizedString("4");
        label5.Text = Localizer2.GetLocalizedString("6595");
        label8.Text = Localizer2.GetLocalizedString("8317") + AppConstants.ColonSeparator();

        lblPixelsX.Text = lblPixelsY.Text = Localizer2.GetLocalizedString("991").ToLower();

        lblX.Text = Localizer2.GetLocalizedString("2150");
        lblY.Text = Localizer2.GetLocalizedString("2146");

        chkSelectOnly.Text = Localizer2.GetLocalizedString("6407");

        label1.Text = Localizer2.GetLocalizedString("6597");
        optNone.Text = Localizer2.GetLocalizedString("202");
        optOutlet.Text = Localizer2.GetLocalizedString("6598");
        btnProp.Text = Localizer2.GetLocalizedString("2716") + "...";

        Text = Localizer2.GetLocalizedString("6600");
        chkConnectSubToMajor.Text = Localizer2.GetLocalizedString("6596");

        this.formMain = m;
        this.Owner = m;
        m_viewer = m.m_viewer;
        m_sb = new StringBuilder();

        FormMain.FormCommonInit(this);

        if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
            label5.Font = new Font(this.Font.Name, this.Font.Size, FontStyle.Bold);

        lblSpec.Text = Localizer2.GetLocalizedString("6593");
        m_bFlowRouting = m.HasValidConduits();
        // Case-insensitive, so selected names match link IDs regardless of case.
        m_colSelectedShapes = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
        AppHelpers.PlaceControlAfter(label8, txtOffsetX, lblPixelsX);
        AppHelpers.PlaceControlAfter(label8, txtOffsetY, lblPixelsY);

        // Measures the wrapped text at the label's fixed width and adds 12 px of padding; for
        // example, text 120 px tall gives a 132 px label, and panel1 starts at its bottom.
        int h = (int)AppHelpers.SharedGraphics().MeasureString(lblSpec.Text, lblSpec.Font, lblSpec.Width).Height + 12;
        lblSpec.Height = h;
        panel1.Location = new Point(panel1.Location.X, lblSpec.Bounds.Bottom);

        // Buttons sit 8 px below the panel, and the client area leaves a 12 px margin around the
        // Cancel button.
        h = panel1.Bounds.Bottom + 8;
        btnProp.Location = new Point(btnProp.Location.X, h);
        btnOK.Location = new Point(btnOK.Location.X, h);
        btnCancel.Location = new Point(btnCancel.Location.X, h);
        ClientSize = new Size(btnCancel.Bounds.Right + 12, btnCancel.Bounds.Bottom + 12);

        // The Properties button is only ever widened to fit its localized text, never shrunk.
        int w = AppHelpers.GetControlTextWidth(btnProp);
        if (w > btnProp.Width)
            btnProp.Width = w;
    }
    #endregion

    /// <summary>
    /// Wires numeric-only key filtering, restores the last offsets, fills the street list and picks
    /// defaults from the project before the user can act.
    /// </summary>
    private void FormCreateMajor_Load(object sender, EventArgs e)
    {
        NUIManager.ApplyPalette(this);
        BackColor = NUIManager.Palette.Control;
        txtOffsetX.KeyPress += new KeyPressEventHandler(AppHelpers.HandleNumericKeyPress);
        txtOffsetY.KeyPress += new KeyPressEventHandler(AppHelpers.HandleNumericKeyPress);
        txtOffsetX.Text = m_strOffsetX;
        txtOffsetY.Text = m_strOffsetY;

        FillStreetCbo();
        m_layerConduit = (TGIS_LayerVector)m_viewer.Get(AppConstants.ObjectTypeNames[5]);
        // Select-only starts enabled and checked only when conduits are already selected;
        // otherwise it is disabled and every node is processed.
        bool b = AppHelpers.HasSelectedShapes(m_layerConduit);
        chkSelectOnly.Enabled = b;
        chkSelectOnly.Checked = b;

        // The project routing option chooses the default inlet control. RouteModelValues[1], or
        // the newer engine, selects the divider; RouteModelValues[2] selects the outlet; any other
        // value selects none.
        string strIc = formMain.GetProject().Options.Data[2];
        if (AppHelpers.EqualsIgnoreCaseTrimmed(strIc, FieldCatalog.RouteModelValues[1]) || m_bEPA52)
            optDivider.Checked = true;
        else if (AppHelpers.EqualsIgnoreCaseTrimmed(strIc, FieldCatalog.RouteModelValues[2]))
            optOutlet.Checked = true;
        else
            optNone.Checked = true;
        // Buttons are resized after their texts are final, so the inlet combo can be placed from
        // optDivider's right edge.
        AppHelpers.ResizeCheckAndRadioButtons(panel1);

        // set the cmbInlets position based on optDivider
        cmbInlets.Left = optDivider.Right + LayoutHelpers.ButtonMargin;
        btnEditInlet.Left = cmbInlets.Right + LayoutHelpers.ControlGap;

        // The divider handler is attached here rather than in InitializeComponent, and only for
        // the newer engine. Calling it once brings the inlet controls in line with the default
        // option.
        if (m_bEPA52)
        {
            optDivider.CheckedChanged += new EventHandler(optDivider_CheckedChanged);
            btnEditInlet.Click += new EventHandler(btnEditInlet_Click);
            FillInletCbo(cmbInlets, formMain.GetProject());
            optDivider_CheckedChanged(null, null);
        }

        // Hooked here so that closing by any route, Cancel included, saves the offset texts.
        FormClosing += new FormClosingEventHandler(FormCreateMajor_FormClosing);
    }

    /// <summary>
    /// Reloads the combo with the project's inlet IDs for the STREET shape code and selects the
    /// first one; if there are none, the combo is left empty.
    /// </summary>
    private static void FillInletCbo(ComboBoxWithDefaultText cbo, TProject tProj)
    {
        cbo.Items.Clear();
        List<string> list = tProj.GetInletIds(TLink.ParseShapeCode("STREET"));
        if (list.Count > 0)
        {
            cbo.AddItems(list.ToArray());
            cbo.SelectedIndex = 0;
        }
    }

    private void btnEditInlet_Click(object sender, EventArgs e)
    {
        EditInletItem(cmbInlets);
    }

    /// <summary>
    /// Static and based on AppContext.MainForm, so other dialogs can reuse it. The inlet dialog
    /// opens on the current inlet; on OK its returned ID is kept, otherwise the current one stays.
    /// The list is rebuilt whenever the ID is non-empty, so inlets added in the dialog appear.
    /// </summary>
    internal static void EditInletItem(ComboBoxWithDefaultText cbo)
    {
        string id = cbo.Text.Trim();
        FormInlet frm = new FormInlet(AppContext.MainForm);
        frm.selectedInletList = id;
        frm.Text = Localizer2.GetLocalizedString("10793");
        frm.ShowOkHint(Localizer2.GetLocalizedString("1341"));
        if (frm.ShowDialog() == DialogResult.OK)
            id = frm.selectedInletList;
        frm.Dispose();

        if (!string.IsNullOrEmpty(id))
        {
            FillInletCbo(cbo, AppContext.MainForm.GetProject());
            cbo.SelectMatchingItem(id);
        }
    }

    /// <summary>
    /// The inlet choice applies only to the divider option, so its controls follow optDivider.
    /// </summary>
    private void optDivider_CheckedChanged(object sender, EventArgs e)
    {
        cmbInlets.Enabled = btnEditInlet.Enabled = optDivider.Checked;
    }

    private void FormCreateMajor_FormClosing(object sender, FormClosingEventArgs e)
    {
        m_strOffsetX = txtOffsetX.Text;
        m_strOffsetY = txtOffsetY.Text;
    }

    private void btnCancel_Click(object sender, EventArgs e)
    {
        this.Close();
    }

    /// <summary>
    /// Checks run in order and the method returns at the first failure, leaving the form open:
    /// pending map edit, street or transect choice, the HasConduitWithZeroArea prompt, then the
    /// inlet or routing option. Only when all pass does Convert run, after which the form always
    /// closes.
    /// </summary>
    private void btnOK_Click(object sender, System.EventArgs e)
    {
        // An active or pending map edit is finished instead of converting; the user has to press
        // OK again to start the conversion.
        if (formMain.GetEditTool().IsActive() || formMain.GetEditTool().IsPending())
        {
            formMain.GetEditTool().Finish();
            return;
        }

        // With an empty choice, the newer engine always shows one message; the older path's
        // message depends on whether any transects exist.
        if (String.IsNullOrEmpty(cmbStreet.Text))
        {
            if (m_bEPA52)
            {
                FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("10723"), MessageBoxIcon.Error);
                cmbStreet.Focus();
                return;
            }
            if (cmbStreet.Items.Count > 0)
            {
                FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("6601"), MessageBoxIcon.Error);
                cmbStreet.Focus();
                return;
            }
            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("6602"), MessageBoxIcon.Error);
            return;
        }

        // Both paths end with a transect t, so streets and transects yield a depth in the same
        // way.
        TTransect t;
        if (m_bEPA52)
        {
            TStreet street = formMain.GetProject().FindStreet(cmbStreet.Text);
            if (street == null)
            {
                FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("10723"), MessageBoxIcon.Error);
                cmbStreet.Focus();
                return;
            }
            t = street.ToTransect();
        }
        else
        {
            t = formMain.GetProject().FindTransect(cmbStreet.Text);
            if (t == null)
            {
                FormMessage.ShowTextWithIcon(
                    string.Format(Localizer2.GetLocalizedString("6603"), cmbStreet.Text),
                    MessageBoxIcon.Error);
                cmbStreet.Focus();
                return;
            }
        }

        // Stored for the Create helpers: it becomes the new nodes' Depth, part of their RimElev,
        // and the floor for SurchDepth on processed nodes.
        m_streetDepth = t.CalculateRoundedDepth();
        // The prompt appears only when HasConduitWithZeroArea finds a match; answering No cancels
        // the run.
        if (HasConduitWithZeroArea() &&
            FormMessage.ShowTextWithKindAndIcon(Localizer2.GetLocalizedString("6604"),
            MessageButtons.YesNo, MessageBoxIcon.Question) == Utility.DlgResult.No)
        {
            return;
        }

        // Divider and outlet each need a matching project routing value. The older engine asks
        // before switching, writes the new value into Options.Data[2], and stops on Cancel.
        string sr = formMain.GetProject().Options.Data[2];
        if (optDivider.Checked)
        {
            // The newer engine needs no routing switch, but the chosen inlet must exist in the
            // project.
            if (m_bEPA52)
            {
                if (formMain.GetProject().FindInlet(cmbInlets.Text) == null)
                {
                    FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("10794"), MessageBoxIcon.Error);
                    cmbInlets.Focus();
                    return;
                }
            }
            else if (!AppHelpers.EqualsIgnoreCaseTrimmed(sr, FieldCatalog.RouteModelValues[1]))
            {
                Utility.DlgResult rslt = FormMessage.ShowTextWithKindAndIcon(Localizer2.GetLocalizedString("6605"),
                    MessageButtons.OKCancel, MessageBoxIcon.Question);
                if (rslt != Utility.DlgResult.OK)
                    return;
                formMain.GetProject().Options.Data[2] = FieldCatalog.RouteModelValues[1];
            }
        }
        else if (optOutlet.Checked)
        {
            if (!AppHelpers.EqualsIgnoreCaseTrimmed(sr, FieldCatalog.RouteModelValues[2]))
            {
                Utility.DlgResult rslt = FormMessage.ShowTextWithKindAndIcon(Localizer2.GetLocalizedString("6606"),
                 MessageButtons.OKCancel, MessageBoxIcon.Question);
                if (rslt != Utility.DlgResult.OK)
                    return;
                formMain.GetProject().Options.Data[2] = FieldCatalog.RouteModelValues[2];
            }
        }

        Convert();
        // Links were added, so the main form's status is refreshed.
        if (m_colInletConduitLinkedToNewNode.Count > 0)
            formMain.RefreshStatusSafe(true);

        this.Close();
    }

    /// <summary>
    /// Scans the links of Lists[12] whose two end nodes both have ObjType 4. It returns true at the
    /// first link where Node1's Data[7] equals Node2's Data[7] plus Data[8], with unparsable values
    /// read as 0; for example, 12.5 against 10 + 2.5 matches. The comparison is exact equality on
    /// doubles.
    /// </summary>
    private bool HasConduitWithZeroArea()
    {
        foreach (TObject zL in formMain.GetProject().Lists[12].Values)
        {
            TLink l = (TLink)zL;
            TNode n1 = formMain.GetProject().FindNodeById(l.Node1);
            TNode n2 = formMain.GetProject().FindNodeById(l.Node2);
            if (n1 != null && n2 != null && n1.ObjType == 4 && n2.ObjType == 4)
            {
                double d1 = AppHelpers.ParseDoubleOrZero(n1.Data[7]);
                double d2 = AppHelpers.ParseDoubleOrZero(n2.Data[7]);
                double d3 = AppHelpers.ParseDoubleOrZero(n2.Data[8]);
                if (d1 == d2 + d3)
                    return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Creates the shared dictionaries anew, so no state from an earlier call carries over, and
    /// fetches all six layers. If any layer is missing, nothing is edited and only an error is
    /// shown.
    /// </summary>
    private void Convert()
    {
        m_colOldConduitIDsToNew = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
        m_colInletConduitLinkedToNewNode = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
        m_colSplitNodes = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
        m_layerConduit = (TGIS_LayerVector)m_viewer.Get(AppConstants.ObjectTypeNames[5]);
        m_layerOutlet = (TGIS_LayerVector)m_viewer.Get(AppConstants.ObjectTypeNames[9]);
        m_layerJunc = (TGIS_LayerVector)m_viewer.Get(AppConstants.ObjectTypeNames[1]);
        m_layerStorage = (TGIS_LayerVector)m_viewer.Get(AppConstants.ObjectTypeNames[4]);
        m_layerSub = (TGIS_LayerVector)m_viewer.Get(AppConstants.ObjectTypeNames[0]);
        m_layerDivider = (TGIS_LayerVector)m_viewer.Get(AppConstants.ObjectTypeNames[3]);

        if (m_layerJunc != null && m_layerConduit != null && m_layerOutlet != null &&
            m_layerStorage != null && m_layerSub != null && m_layerDivider != null)
        {
            // The extra layer can come back null; CheckSub returns early for a null layer.
            formMain.GetLayerHost().GetExtraLayer(out m_layer);

            // Pixel offsets are converted once, at the current zoom, and reused for every new
            // shape.
            m_shiftX = GetOffsetInWorldUnit(txtOffsetX.Text);
            m_shiftY = GetOffsetInWorldUnit(txtOffsetY.Text);
            // Layer states and node depths are refreshed first, because CreateSplitJunc reads
            // Depth and InvertElev from the node shapes.
            formMain.RefreshAllLayerStates();
            formMain.m_doCommand.UpdateNodeDepth();

            List<TNode> lvnodes = new List<TNode>();
            // Select-only collects the distinct InletNode and OutletNode names of the selected
            // conduits, then looks each up in Lists[4] and then Lists[7]. Names found in neither
            // are dropped.
            if (chkSelectOnly.Checked)
            {
                // add nodes that are connecting to the selected conduits only
                Dictionary<string, string> dn = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
                m_colSelectedShapes.Clear();
                List<long> l = AppHelpers.GetSelectedShapeIds(m_layerConduit);
                for (int i = 0; i < l.Count; i++)
                {
                    TGIS_Shape s = m_layerConduit.GetShape(l[i]).MakeEditable();
                    string s1 = ShapeExtensions.GetName(s);
                    m_colSelectedShapes.Add(s1, s1);

                    s1 = AppHelpers.GetShapeFieldString(s, "InletNode");
                    if (!dn.ContainsKey(s1))
                        dn.Add(s1, s1);
                    s1 = AppHelpers.GetShapeFieldString(s, "OutletNode");
                    if (!dn.ContainsKey(s1))
                        dn.Add(s1, s1);
                }
                foreach (KeyValuePair<string, string> p in dn)
                {
                    TObject o;
                    formMain.GetProject().Lists[4].TryGetValue(p.Key, out o);
                    if (o == null)
                        formMain.GetProject().Lists[7].TryGetValue(p.Key, out o);
                    if (o != null)
                        lvnodes.Add((TNode)o);
                }
            }
            else // add all nodes
            {
                // Otherwise every node in both lists is processed.
                foreach (KeyValuePair<string, TObject> p in formMain.GetProject().Lists[4])
                    lvnodes.Add((TNode)p.Value);
                foreach (KeyValuePair<string, TObject> p in formMain.GetProject().Lists[7])
                    lvnodes.Add((TNode)p.Value);
            }

            // No nodes to process: nothing is changed and no report is shown.
            if (lvnodes.Count == 0)
            {
                FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("6608"), MessageBoxIcon.Error);
                return;
            }

            // The viewer stays locked for the whole edit; the finally block releases it and
            // restores the cursor even if a step throws.
            ViewerLock viewerLock = new ViewerLock(formMain.m_viewer);
            try
            {
                AppHelpers.ShowWaitCursor();
                formMain.ResetViewer();
                int cnt = lvnodes.Count;
                formMain.SetProgressBar(Localizer2.GetLocalizedString("6595") + "...", cnt);
                // The progress bar steps about every 1% of the work. For example, 250 nodes give
                // cnt = 2, so Step runs when j reaches 3, that is every third node; with fewer
                // than 100 nodes cnt is 0 and it steps on every node.
                cnt /= 100;
                int i1;
                int j = 0;
                for (i1 = 0; i1 < lvnodes.Count; i1++)
                {
                    CreateSplitJunc(lvnodes[i1]);
                    j++;
                    if (j > cnt)
                    {
                        j = 0;
                        formMain.Step(i1);
                    }
                }
                formMain.CloseBar();

                // Copies still listed in m_colOldConduitIDsToNew have only one end attached.
                // ModifyCapturNodes snaps some of them to their outlet node and removes those
                // entries.
                ModifyCapturNodes(m_colOldConduitIDsToNew);
                // Derived values are recomputed after the new shapes exist: layer states, node
                // depths, slopes and attributes.
                formMain.RefreshAllLayerStates();
                formMain.m_doCommand.UpdateNodeDepth();
                formMain.ComputeAllSlopes();
                formMain.RefreshAttributesAsync();
                FormMajorProperties.ApplyLayerStyle(m_bEPA52);
                ViewerExtensions.InvalidateMapSafe(m_viewer);
            }
            finally
            {
                AppHelpers.ResetCursor();
                viewerLock.ReleaseLock();
            }

            // The report opens only when something was logged. Copy IDs still left in the
            // dictionary are appended tab-separated after a heading string.
            string s2 = m_sb.ToString();
            if (!String.IsNullOrEmpty(s2))
            {
                if (m_colOldConduitIDsToNew.Count > 0)
                {
                    string s3 = Localizer2.GetLocalizedString("6610");
                    foreach (KeyValuePair<string, string> p in m_colOldConduitIDsToNew)
                        s3 += p.Value + "\t";
                    s2 += s3;
                }

                FormTextEditor f = new FormTextEditor(this, true, this.Text);
                f.SetText(AppHelpers.BuildCopyrightLine(f.Text, formMain.m_pMapFrameData.m_strExtraNotes) + s2);
                f.m_bEditable = false;
                f.ShowDialog();
                f.Dispose();
            }
        }
        else
        {
            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("6607"), MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// Converts a pixel count into map units at screen point (100,100). For "5", the point moves to
    /// (95,95) and the result is the X distance between the two mapped points. For "-5", it moves
    /// to (105,105) and the distance is negated. Fractions are truncated, so "2.7" acts as 2, and
    /// unparsable text gives 0.
    /// </summary>
    private double GetOffsetInWorldUnit(string strValue)
    {
        Point p = new Point(100, 100);
        double d = AppHelpers.ParseDoubleOrZero(strValue);
        bool bNeg = d < 0;
        int i = (int)d;
        TGIS_Point po = m_viewer.ScreenToMap(p);
        p = new Point(100 - i, 100 - i);
        // Only the X distance is measured, so the Y offset uses the same horizontal scale.
        d = Math.Abs(po.X - m_viewer.ScreenToMap(p).X);
        if (bNeg)
            return -d;
        else
            return d;
    }

    /// <summary>
    /// Each value is a copy's conduit ID, looked up with FindShape(8, ...). When the copy's
    /// OutletNode shape is on the layer for which GetLayerNameIndex returns 2, the copy's last
    /// vertex is replaced by that node's centroid and the entry is removed. Keys go into del first,
    /// because a dictionary cannot be changed while it is being enumerated.
    /// </summary>
    private void ModifyCapturNodes(Dictionary<string, string> linksWithNewInletNodenames)
    {
        List<string> del = new List<string>();
        if (linksWithNewInletNodenames == null)
            return;
        foreach (KeyValuePair<string, string> p in linksWithNewInletNodenames)
        {
            TGIS_Shape s = formMain.m_existingShapeIDs.FindShape(8, p.Value);
            if (s != null)
            {
                s = s.MakeEditable();
                string s1 = AppHelpers.GetShapeFieldString(s, "OutletNode");
                TGIS_Shape s2 = formMain.m_existingShapeIDs.FindNodeShape(s1);
                if (s2 != null)
                {
                    s2 = s2.MakeEditable();
                    if (formMain.GetLayerNameIndex(s2.Layer.Name) == 2)
                    {
                        // All vertices but the last are kept, then the centroid is appended; for
                        // example, a 4-vertex line keeps 3 and now ends on the node.
                        int nCnt = s.GetNumPoints();
                        List<TGIS_Point> l = new List<TGIS_Point>();
                        int j = 0;
                        for (; j < nCnt - 1; j++)
                            l.Add(s.GetPoint(0, j));
                        l.Add(s2.Centroid());
                        s.Lock(TGIS_Lock.Extent);
                        s.Reset();
                        s.AddPart();
                        for (j = 0; j < l.Count; j++)
                            s.AddPoint(l[j]);
                        s.Unlock();
                        del.Add(p.Key);
                    }
                }
            }
        }

        for (int j = 0; j < del.Count; j++)
            linksWithNewInletNodenames.Remove(del[j]);
    }

    /// <summary>
    /// True when the link's Node2 resolves to a node of ObjType 5; a null link or an unknown node
    /// gives false.
    /// </summary>
    private bool IsOutfallConduit(TLink l)
    {
        bool b = false;
        if (l == null)
            return b;
        TNode n = formMain.GetProject().FindNodeById(l.Node2);
        if (n != null && n.ObjType == 5)
            b = true;
        return b;
    }

    /// <summary>
    /// A node is processed only if at least one of its links has ObjType 8, fails IsValidCurveType,
    /// lies in the selection when select-only is on, and is not IsOutfallConduit. A node whose
    /// qualifying links all pass IsValidCurveType is therefore skipped silently.
    /// </summary>
    private bool CanAddNodeToMap(TNode n)
    {
        bool b = false;
        if (n == null)
            return b;

        for (int i = 0; i < n.Links.Count; i++)
        {
            TLink link = n.Links[i];
            if (link.ObjType == 8 && link.IsValidCurveType() == false &&
                (chkSelectOnly.Checked == false || m_colSelectedShapes.ContainsKey(link.ID)) &&
                IsOutfallConduit(link) == false)
            {
                b = true;
                break;
            }
        }

        return b;
    }

    /// <summary>
    /// Per-node step. Nodes failing CanAddNodeToMap are skipped silently, and nodes without a map
    /// shape are logged and skipped. Unless optNone is checked, a new node is made and linked back
    /// to the original. With optNone, strNewNode stays null and the copies keep the original nodes
    /// as their ends.
    /// </summary>
    private void CreateSplitJunc(TNode n)
    {
        string strNewNode = null;
        if (CanAddNodeToMap(n) == false)
            return;

        TGIS_Shape nodeShape = n.GetShape();
        if (nodeShape == null)
        {
            if (n.ObjType == 7)
                m_sb.AppendLine(string.Format(Localizer2.GetLocalizedString("2874"), AppConstants.DisplayLabels()[4], n.ID));
            else
                m_sb.AppendLine(string.Format(Localizer2.GetLocalizedString("1914"), n.ID));
            return;
        }

        nodeShape = nodeShape.MakeEditable();

        if (optNone.Checked == false)
        {
            // Only ObjType 4 nodes are raised. For example, a SurchDepth of 0.1 with a street
            // depth of 0.3 becomes 0.3, and Data[10] is kept in step with the field.
            if (n.ObjType == 4 && AppHelpers.ToDoubleOrZero(nodeShape.GetField("SurchDepth")) < m_streetDepth)
            {
                formMain.SetShapeAttribute(nodeShape, "SurchDepth", m_streetDepth.ToString(), true,
                    LayerFieldConfig.GetFieldsByAttribute(nodeShape.Layer, "SurchDepth"), false);
                n.Data[10] = m_streetDepth.ToString();
            }

            if (optDivider.Checked == true)
            {
                // The newer engine's divider option creates a plain node with no link back to the
                // original; the inlet settings go on the conduit copies instead.
                if (m_bEPA52)
                    strNewNode = CreateMajorNode(n, nodeShape);
                else
                {
                    strNewNode = CreateDivider(n, nodeShape);
                    CreateDividerConduit(n, nodeShape, strNewNode);
                }
            }
            else
            {
                // Outlet option: a new node plus an outlet from it to the original node.
                strNewNode = CreateMajorNode(n, nodeShape);
                CreateOutlet(n, nodeShape, strNewNode);
            }
        }

        // Walks a snapshot, so the index loop stays stable if registering new shapes adds to
        // n.Links.
        List<TLink> ls = new List<TLink>();
        for (int i = 0; i < n.Links.Count; i++)
        {
            ls.Add(n.Links[i]);
        }

        for (int i = 0; i < ls.Count; i++)
        {
            TLink lk = ls[i];
            // Links created during this run are not copied again.
            if (m_colInletConduitLinkedToNewNode.ContainsKey(lk.ID))
                continue;
            if (lk.ObjType == 8 &&
                (chkSelectOnly.Checked == false || m_colSelectedShapes.ContainsKey(lk.ID)) &&
                 IsOutfallConduit(lk) == false)
            {
                // Links that pass IsValidCurveType are logged and left uncopied.
                if (lk.IsValidCurveType())
                    m_sb.AppendLine(String.Format(Localizer2.GetLocalizedString("8493"), lk.ID, lk.Data[16]));
                else
                {
                    // Second visit: the copy already exists, so its end at this node is rewired to
                    // this node's new node and given an offset. The entry is then removed, so the
                    // copy no longer counts as half-attached.
                    if (m_colOldConduitIDsToNew.ContainsKey(lk.ID))
                    {
                        string s;
                        m_colOldConduitIDsToNew.TryGetValue(lk.ID, out s);
                        // new conduit is grabbed for modification
                        TLink o = formMain.GetProject().FindLink(8, s);
                        TGIS_Shape s1 = o != null ? o.GetLinkShape() : null;
                        if (s1 != null && o != null)
                        {
                            if (AppHelpers.EqualsIgnoreCaseTrimmed(n.ID, lk.Node2))
                            {
                                double d;
                                // Without optNone, the offset is 0, or the new node's invert
                                // (Data[7], e.g. 102.5) when m_bFlowRouting is false. With
                                // optNone, it is this node's Depth, plus its InvertElev when
                                // m_bFlowRouting is false; for example, 2.5 + 100 = 102.5.
                                if (!optNone.Checked)
                                {
                                    s1.SetField("OutletNode", strNewNode);
                                    o.Node2 = strNewNode;
                                    d = 0;
                                    if (!m_bFlowRouting)
                                    {
                                        double d2 = AppHelpers.ParseDoubleOrZero(formMain.GetProject().FindNodeById(strNewNode).Data[7]);
                                        d = d + d2;
                                    }
                                }
                                else
                                {
                                    d = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(nodeShape, "Depth"));
                                    if (!m_bFlowRouting)
                                    {
                                        double d2 = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(nodeShape, "InvertElev"));
                                        d = d + d2;
                                    }
                                }
                                // Rounded to 3 decimals and written to both the shape and Data[8],
                                // which mirrors OutOffset here.
                                d = Math.Round(d, 3);
                                s1.SetField("OutOffset", d);
                                o.Data[8] = d.ToString();
                            }
                            else if (AppHelpers.EqualsIgnoreCaseTrimmed(n.ID, lk.Node1))
                            {
                                double d;
                                if (!optNone.Checked)
                                {
                                    s1.SetField("InletNode", strNewNode);
                                    o.Node1 = strNewNode;
                                    d = 0;
                                    if (!m_bFlowRouting)
                                    {
                                        double d2 = AppHelpers.ParseDoubleOrZero(formMain.GetProject().FindNodeById(strNewNode).Data[7]);
                                        d = d + d2;
                                    }
                                    // On the older engine's divider path, the divider's Link field
                                    // is set to the name of the copy leaving it.
                                    if (optDivider.Checked && !m_bEPA52)
                                    {
                                        TGIS_Shape s2 = formMain.m_existingShapeIDs.FindNodeShape(strNewNode);
                                        s2 = s2.MakeEditable();
                                        formMain.SetShapeAttribute(s2, "Link", s,
                                            true, LayerFieldConfig.GetFieldsByAttribute(s2.Layer, "Link"), false);
                                    }
                                }
                                else
                                {
                                    d = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(nodeShape, "Depth"));
                                    if (!m_bFlowRouting)
                                    {
                                        double d2 = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(nodeShape, "InvertElev"));
                                        d = d + d2;
                                    }
                                }
                                // Data[7] mirrors InOffset for this link.
                                d = Math.Round(d, 3);
                                s1.SetField("InOffset", d);
                                o.Data[7] = d.ToString();
                            }
                            else
                                m_sb.AppendLine(String.Format(Localizer2.GetLocalizedString("8494"), lk.ID, n.ID));

                            m_colOldConduitIDsToNew.Remove(lk.ID);
                        }
                        else
                            m_sb.AppendLine(string.Format(Localizer2.GetLocalizedString("6611"), s));
                    }
                    else if (!m_colSplitNodes.ContainsKey(lk.ID))
                        CreateNewConduit(n, nodeShape, strNewNode, lk);
                }
            }
        }
    }

    /// <summary>
    /// Clears result fields on a new shape according to its layer index. Index 5 uses the node
    /// inflow columns with column 1 blanked, and also zeroes the link flow, flow-regime and spread
    /// fields. Indexes 1, 3 and 4 use the hydraulic fields with column 3 blanked. Any other layer
    /// is left unchanged.
    /// </summary>
    private void ResetResultFields(TGIS_Shape snOrig, bool bStorage)
    {
        if (snOrig == null)
            return;
        int nType = formMain.GetLayerNameIndex(snOrig.Layer.Name);
        FieldCatalog.FieldDefinition[] arrayf;
        int iOther, j;
        string s;
        if (nType == 5)
        {
            arrayf = SwmmReportImporter.GetNodeInflowColumns();
            iOther = 1;
        }
        else if (nType == 1 || nType == 4 || nType == 3)
        {
            arrayf = HydraulicFields.GetDefinitions();
            iOther = 3;
        }
        else
            return;

        snOrig = snOrig.MakeEditable();
        for (j = 0; j < arrayf.Length; j++)
        {
            s = arrayf[j].GetLabel();
            // The iOther column gets an empty string; every other column gets "0".
            if (j == iOther)
                formMain.SetShapeAttribute(snOrig, s, "", false, null, false);
            else
                formMain.SetShapeAttribute(snOrig, s, "0", false, null, false);
        }

        // Storage nodes also get their storage report fields zeroed.
        if (bStorage)
        {
            arrayf = StorageReportFormat.GetFieldDefinitions();
            for (j = 0; j < arrayf.Length; j++)
            {
                s = arrayf[j].GetLabel();
                formMain.SetShapeAttribute(snOrig, s, "0", false, null, false);
            }
        }

        if (nType == 5)
        {
            arrayf = SwmmReportImporter.GetLinkFlowColumns();
            for (j = 0; j < arrayf.Length; j++)
            {
                s = arrayf[j].GetLabel();
                formMain.SetShapeAttribute(snOrig, s, "0", false, null, false);
            }

            FlowRegimeFields.ApplyZeroValues(snOrig, formMain);
            SpreadFields.ApplyZeroValues(snOrig, formMain);
        }
        // Auto expressions are applied again after the resets, so computed fields reflect the
        // zeroed values.
        ShapeExtensions.ApplyAutoExpressions(snOrig);
    }

    /// <summary>
    /// True when the transect comment contains either of two localized strings, ignoring case; an
    /// empty or null comment gives false.
    /// </summary>
    public static bool IsStreetTransect(TTransect t)
    {
        bool b = false;
        string s = t.Comment;
        if (string.IsNullOrEmpty(s))
            return false;
        if (s.IndexOf(Localizer2.GetLocalizedString("4430"), StringComparison.InvariantCultureIgnoreCase) >= 0)
            b = true;
        else if (s.IndexOf(Localizer2.GetLocalizedString("4429"), StringComparison.InvariantCultureIgnoreCase) >= 0)
            b = true;
        return b;
    }

    /// <summary>
    /// With at least 3 Y values, returns the min and max widened by the range on each side. For
    /// example, {2, 0, 1} gives a max of 2 and a min of 0, then 4 and -2. With fewer values, dMax
    /// and dMin are left unchanged.
    /// </summary>
    public static void GetTransectBounds(TTransect t, ref double dMax, ref double dMin)
    {
        if (t != null && t.Ydata.Count >= 3)
        {
            dMax = dMin = AppHelpers.ToFloatOrZero(t.Ydata[0]);
            for (int i = 1; i < t.Ydata.Count; i++)
            {
                double d = t.Ydata[i];
                if (d > dMax)
                    dMax = d;
                if (d < dMin)
                    dMin = d;
            }
            double dH = dMax - dMin;
            dMax += dH;
            dMin -= dH;
        }
    }

    /// <summary>
    /// The newer engine lists project list 35, the older one list 24. The first item is selected,
    /// so cmbStreet.Text is non-empty whenever any item exists.
    /// </summary>
    private void FillStreetCbo()
    {
        int nIdx;
        if (m_bEPA52)
            nIdx = 35;
        else
            nIdx = 24;
        cmbStreet.Items.Clear();
        foreach (TObject d in formMain.GetProject().Lists[nIdx].Values)
            cmbStreet.Items.Add(d.ID);
        if (cmbStreet.Items.Count > 0)
            cmbStreet.SelectedIndex = 0;
    }

    /// <summary>
    /// Appends "-S" and then counts up until the ID is free among nodes; for example, "J1" gives
    /// "J1-S", then "J1-S1", "J1-S2".
    /// </summary>
    private string GetNewNodeName(string strOldNodeName)
    {
        string strNew = strOldNodeName + "-S";
        int nCnt = 1;
        string strTest = strNew;
        while (formMain.GetProject().NodeIdExists(strTest))
        {
            strTest = strNew + nCnt.ToString();
            nCnt++;
        }
        return strTest;
    }

    /// <summary>
    /// Same suffix scheme as GetNewNodeName, but checked with IsIdUsedAnywhere, a wider test than
    /// node IDs alone.
    /// </summary>
    private string GetNewLinkName(string strOldNodeName)
    {
        string strNew = strOldNodeName + "-S";
        int nCnt = 1;
        string strTest = strNew;
        while (formMain.GetProject().IsIdUsedAnywhere(strTest))
        {
            strTest = strNew + nCnt.ToString();
            nCnt++;
        }
        return strTest;
    }

    /// <summary>
    /// Uses the suffix "-IC" and checks only Lists[12]; CreateOutlet passes a node ID, so "J1"
    /// gives "J1-IC", then "J1-IC1".
    /// </summary>
    private string GetNewOutletName(string strConduitID)
    {
        string strNew = strConduitID + "-" + "IC";
        int nCnt = 1;
        string strTest = strNew;
        while (formMain.GetProject().Lists[12].ContainsKey(strTest))
        {
            strTest = strNew + nCnt.ToString();
            nCnt++;
        }
        return strTest;
    }

    /// <summary>
    /// The newer engine edits streets through FormXsect; the older one edits transects.
    /// </summary>
    private void btnEditStreet_Click(object sender, EventArgs e)
    {
        if (m_bEPA52)
        {
            FormXsect.EditXSect(cmbStreet, true);
            return;
        }
        EditTransect();
    }

    /// <summary>
    /// The list is reloaded only when the dialog returns a different ID; it is always reloaded from
    /// Lists[24] and the returned ID is selected.
    /// </summary>
    private void EditTransect()
    {
        string strID = cmbStreet.Text;
        FormTransect frm = new FormTransect(AppContext.MainForm, true, Localizer2.GetLocalizedString("6612"),
            Localizer2.GetLocalizedString("4425"));
        frm.flagSettingKey = strID;
        if (frm.ShowDialog() == DialogResult.OK)
            strID = frm.flagSettingKey;
        frm.Dispose();
        if (!AppHelpers.EqualsIgnoreCaseTrimmed(strID, cmbStreet.Text))
        {
            cmbStreet.Items.Clear();
            foreach (object o in formMain.GetProject().Lists[24].Values)
                cmbStreet.Items.Add(((TTransect)o).ID);
            cmbStreet.SelectMatchingItem(strID);
        }
    }

    /// <summary>
    /// Creates the shifted node on the junction layer for ObjType 4 and on the storage layer
    /// otherwise. Its Depth is the street depth, its InvertElev is the original node's Depth plus
    /// InvertElev, and its RimElev adds the street depth on top.
    /// </summary>
    private string CreateMajorNode(TNode n, TGIS_Shape snOrig)
    {
        double d1;
        TGIS_Shape s;
        bool bJunc = n.ObjType == 4;

        TGIS_Point p = snOrig.Centroid();
        if (bJunc)
            s = m_layerJunc.CreateShape(TGIS_ShapeType.Point);
        else
            s = m_layerStorage.CreateShape(TGIS_ShapeType.Point);
        // Geometry is built between Lock and Unlock: clear, start one part, add one point at the
        // original centroid plus the shift.
        s.Lock(TGIS_Lock.Extent);
        s.Reset();
        s.AddPart();
        s.AddPoint(new TGIS_Point(p.X + m_shiftX, p.Y + m_shiftY));
        s.Unlock();
        ShapeExtensions.Select(s);

        // Name is set before RegisterShape so the shape registers under the new ID;
        // FindNodeById(str) below relies on that registration and has no null check.
        string str = GetNewNodeName(n.ID);
        formMain.SetShapeAttribute(s, "Name", str, false, null, false);
        formMain.m_existingShapeIDs.RegisterShape(s, true, null, null);
        formMain.SetShapeAttribute(s, "TAG", MajorSystemTag, false, null, false);
        formMain.SetShapeAttribute(s, "Depth", m_streetDepth, false, null, false);

        // For example, a Depth of 2.5 and an InvertElev of 100 give an invert of 102.5, and with a
        // street depth of 0.3 a rim of 102.8. The project node's Data[7] gets the same invert
        // string.
        double d3 = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(snOrig, "Depth"));
        d1 = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(snOrig, "InvertElev"));
        string s1 = Math.Round(d3 + d1, 3).ToString() ?? "";
        formMain.SetShapeAttribute(s, "InvertElev", s1, false, null, false);
        formMain.GetProject().FindNodeById(str).Data[7] = s1;
        s1 = Math.Round(d3 + d1 + m_streetDepth, 3).ToString() ?? "";
        s.SetField("RimElev", s1);
        // Nodes on the storage layer also have their storage report fields reset.
        ResetResultFields(s, !bJunc);

        if (bJunc)
            m_sb.AppendLine(string.Format(Localizer2.GetLocalizedString("6613"), str, n.ID));
        else
            m_sb.AppendLine(string.Format(Localizer2.GetLocalizedString("6614"), str, n.ID));
        // Subcatchments draining to the original node may be redirected to the new one.
        CheckConnectSubToMajor(n.ID, str);
        return str;
    }

    /// <summary>
    /// Same steps as CreateMajorNode, but the node goes on the divider layer and storage fields are
    /// never reset.
    /// </summary>
    private string CreateDivider(TNode n, TGIS_Shape snOrig)
    {
        double d1;
        TGIS_Shape s;

        TGIS_Point p = snOrig.Centroid();
        s = m_layerDivider.CreateShape(TGIS_ShapeType.Point);
        s.Lock(TGIS_Lock.Extent);
        s.Reset();
        s.AddPart();
        s.AddPoint(new TGIS_Point(p.X + m_shiftX, p.Y + m_shiftY));
        s.Unlock();
        ShapeExtensions.Select(s);

        string str = GetNewNodeName(n.ID);
        formMain.SetShapeAttribute(s, "Name", str, false, null, false);
        formMain.m_existingShapeIDs.RegisterShape(s, true, null, null);
        formMain.SetShapeAttribute(s, "TAG", MajorSystemTag, false, null, false);
        formMain.SetShapeAttribute(s, "Depth", m_streetDepth, false, null, false);

        double d3 = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(snOrig, "Depth"));
        d1 = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(snOrig, "InvertElev"));
        string s1 = Math.Round(d3 + d1, 3).ToString() ?? "";
        formMain.SetShapeAttribute(s, "InvertElev", s1, false, null, false);
        formMain.GetProject().FindNodeById(str).Data[7] = s1;
        s1 = Math.Round(d3 + d1 + m_streetDepth, 3).ToString() ?? "";
        s.SetField("RimElev", s1);
        ResetResultFields(s, false);

        m_sb.AppendLine(string.Format(Localizer2.GetLocalizedString("6615"), str, n.ID));
        CheckConnectSubToMajor(n.ID, str);
        return str;
    }

    /// <summary>
    /// Draws a two-vertex outlet from the new node's position to the original node's centroid, with
    /// InletNode set to the new node and OutletNode to the original. When m_bFlowRouting is false,
    /// InOffset and Data[5] take the new node's invert.
    /// </summary>
    private void CreateOutlet(TNode n, TGIS_Shape snOrig, string strInlet)
    {
        TGIS_Shape sq = m_layerOutlet.CreateShape(TGIS_ShapeType.Arc);
        sq.Lock(TGIS_Lock.Extent);
        sq.Reset();
        sq.AddPart();
        TGIS_Point p = snOrig.Centroid();
        sq.AddPoint(new TGIS_Point(p.X + m_shiftX, p.Y + m_shiftY));
        sq.AddPoint(p);
        sq.Unlock();
        ShapeExtensions.Select(sq);

        string str = GetNewOutletName(n.ID);
        sq.SetField("Name", str);
        formMain.SetShapeAttribute(sq, "TAG", MajorSystemTag, false, null, false);
        sq.SetField("InletNode", strInlet);
        sq.SetField("OutletNode", n.ID);
        formMain.m_existingShapeIDs.RegisterShape(sq, true, null, null);
        // Recorded so CreateSplitJunc does not treat the outlet as a conduit to copy.
        m_colInletConduitLinkedToNewNode.Add(str, str);

        if (m_bFlowRouting == false)
        {
            TLink l = formMain.GetProject().FindAnyLink(str);
            if (l != null)
            {
                string s = Math.Round(AppHelpers.ParseDoubleOrZero(formMain.GetProject().FindNodeById(l.Node1).Data[7]), 3).ToString() ?? "";
                sq.SetField("InOffset", s);
                l.Data[5] = s;
            }
        }

        ShapeExtensions.ApplyAutoExpressions(sq);
        m_sb.AppendLine(string.Format(Localizer2.GetLocalizedString("6616"), str, strInlet, n.ID));
    }

    /// <summary>
    /// Same layout as CreateOutlet but on the conduit layer, with fixed section values: XSection
    /// "DUMMY", Length 1, Geom1 0.1. When m_bFlowRouting is false, InOffset and Data[7] take the
    /// new node's invert.
    /// </summary>
    private void CreateDividerConduit(TNode n, TGIS_Shape snOrig, string strInlet)
    {
        TGIS_Shape sq = m_layerConduit.CreateShape(TGIS_ShapeType.Arc);
        sq.Lock(TGIS_Lock.Extent);
        sq.Reset();
        sq.AddPart();
        TGIS_Point p = snOrig.Centroid();
        sq.AddPoint(new TGIS_Point(p.X + m_shiftX, p.Y + m_shiftY));
        sq.AddPoint(p);
        sq.Unlock();
        ShapeExtensions.Select(sq);

        string str = GetNewLinkName(n.ID);
        sq.SetField("Name", str);
        sq.SetField("InletNode", strInlet);
        sq.SetField("OutletNode", n.ID);
        formMain.m_existingShapeIDs.RegisterShape(sq, true, m_sb, null);
        m_colInletConduitLinkedToNewNode.Add(str, str);
        sq.SetField("XSection", "DUMMY");
        sq.SetField("Length", "1");
        sq.SetField("Geom1", "0.1");
        formMain.SetShapeAttribute(sq, "TAG", MajorSystemTag, false, null, false);

        if (m_bFlowRouting == false)
        {
            TLink l = formMain.GetProject().FindAnyLink(str);
            if (l != null)
            {
                string s = Math.Round(AppHelpers.ParseDoubleOrZero(formMain.GetProject().FindNodeById(l.Node1).Data[7]), 3).ToString() ?? "";
                sq.SetField("InOffset", s);
                l.Data[7] = s;
            }
        }
        ShapeExtensions.ApplyAutoExpressions(sq);
        m_sb.AppendLine(string.Format(Localizer2.GetLocalizedString("6617"), str, strInlet, n.ID));
    }

    /// <summary>
    /// Copies conduit l as a shifted line, records it in m_colSplitNodes,
    /// m_colInletConduitLinkedToNewNode and m_colOldConduitIDsToNew, and attaches only the end at
    /// node n. The other end is attached when CreateSplitJunc processes the other node.
    /// </summary>
    private void CreateNewConduit(TNode n, TGIS_Shape snOrig, string strNewNode, TLink l)
    {
        TGIS_Shape sqOld;
        if (l != null)
            sqOld = l.GetLinkShape();
        else
            sqOld = null;
        if (sqOld == null)
        {
            m_sb.AppendLine(string.Format(Localizer2.GetLocalizedString("6611"), l.ID));
            return;
        }

        // Guards against copying the same conduit twice.
        if (m_colSplitNodes.ContainsKey(l.ID))
            return;

        m_colSplitNodes.Add(l.ID, strNewNode);

        TGIS_Shape sq = m_layerConduit.CreateShape(TGIS_ShapeType.Arc);
        sq.Lock(TGIS_Lock.Extent);
        sq.Reset();
        sq.AddPart();
        int j, nCnt;
        // Every vertex is shifted. With optNone, the original first and last vertices are also
        // kept at the ends, so a line A→B becomes A, A', B', B and still joins the original nodes.
        for (nCnt = sqOld.GetNumPoints(), j = 0; j < nCnt; j++)
        {
            TGIS_Point p = sqOld.GetPoint(0, j);
            if (optNone.Checked && j == 0)
                sq.AddPoint(p);
            sq.AddPoint(new TGIS_Point(p.X + m_shiftX, p.Y + m_shiftY));
            if (optNone.Checked && j == nCnt - 1)
                sq.AddPoint(p);
        }
        sq.Unlock();
        ShapeExtensions.Select(sq);

        string str = GetNewLinkName(l.ID);
        formMain.SetShapeAttribute(sq, "Name", str, false, null, false);
        // Both ends are first copied from the original; the end at n is then replaced below.
        string s = AppHelpers.GetShapeFieldString(sqOld, "InletNode");
        formMain.SetShapeAttribute(sq, "InletNode", s, false, null, false);
        s = AppHelpers.GetShapeFieldString(sqOld, "OutletNode");
        formMain.SetShapeAttribute(sq, "OutletNode", s, false, null, false);
        formMain.m_existingShapeIDs.RegisterShape(sq, true, m_sb, null);
        m_colInletConduitLinkedToNewNode.Add(str, str);

        m_colOldConduitIDsToNew.Add(l.ID, str);

        formMain.SetShapeAttribute(sq, "TAG", MajorSystemTag, false, null, false);
        formMain.SetShapeAttribute(sq, "Length", AppHelpers.GetShapeFieldString(sqOld, "Length"), false, null, false);

        // The end at n gets the new node; with optNone, both ends are reset to the original link's
        // nodes.
        if (AppHelpers.EqualsIgnoreCaseTrimmed(n.ID, l.Node2))
        {
            if (!optNone.Checked)
                sq.SetField("OutletNode", strNewNode);
            else
            {
                sq.SetField("InletNode", l.Node1);
                sq.SetField("OutletNode", l.Node2);
            }
        }
        else if (AppHelpers.EqualsIgnoreCaseTrimmed(n.ID, l.Node1))
        {
            if (!optNone.Checked)
            {
                sq.SetField("InletNode", strNewNode);
                // On the older engine's divider path, the divider's Link field names the copy
                // leaving it.
                if (optDivider.Checked && !m_bEPA52)
                {
                    TGIS_Shape s2 = formMain.m_existingShapeIDs.FindNodeShape(strNewNode);
                    formMain.SetShapeAttribute(s2, "Link", str, true, null, false);
                }
            }
            else
            {
                sq.SetField("InletNode", l.Node1);
                sq.SetField("OutletNode", l.Node2);
            }
        }
        else
            m_sb.AppendLine(string.Format(Localizer2.GetLocalizedString("8494"), l.ID, n.ID));

        // The newer engine uses the STREET section with the chosen street and, for the divider
        // option, marks an inlet and sets CapturNode to the original Node2. The older engine uses
        // an IRREGULAR section with the chosen transect.
        if (m_bEPA52)
        {
            formMain.SetShapeAttribute(sq, "XSection", "STREET", false, null, false);
            formMain.SetShapeAttribute(sq, "STREET", cmbStreet.Text, false, null, false);
            if (optDivider.Checked)
            {
                formMain.SetShapeAttribute(sq, "Inlet", "YES", false, null, false);
                formMain.SetShapeAttribute(sq, "InletName", cmbInlets.Text, false, null, false);
                formMain.SetShapeAttribute(sq, "CapturNode", l.Node2, false, null, false);
            }
        }
        else
        {
            formMain.SetShapeAttribute(sq, "XSection", "IRREGULAR", false, null, false);
            formMain.SetShapeAttribute(sq, "Transect", cmbStreet.Text, false, null, false);
        }
        // Geometry values are zeroed, since the cross-section comes from the street or transect.
        formMain.SetShapeAttribute(sq, "Geom1", "0", false, null, false);
        formMain.SetShapeAttribute(sq, "Geom2", "0", false, null, false);
        formMain.SetShapeAttribute(sq, "Geom3", "0", false, null, false);
        formMain.SetShapeAttribute(sq, "Geom4", "0", false, null, false);

        // Without optNone, when m_bFlowRouting is false, only the offset at n's end is set, to
        // Depth plus InvertElev; otherwise both offsets are 0. The second visit in CreateSplitJunc
        // later overwrites the other end's offset.
        if (!optNone.Checked)
        {
            if (m_bFlowRouting == false)
            {
                double d3 = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(snOrig, "Depth"));
                double d1 = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(snOrig, "InvertElev"));
                double d2 = d3 + d1;
                d2 = Math.Round(d2, 3);
                if (AppHelpers.EqualsIgnoreCaseTrimmed(n.ID, l.Node2))
                    sq.SetField("OutOffset", d2);
                else if (AppHelpers.EqualsIgnoreCaseTrimmed(n.ID, l.Node1))
                    sq.SetField("InOffset", d2);
            }
            else
            {
                formMain.SetShapeAttribute(sq, "InOffset", "0", false, null, false);
                formMain.SetShapeAttribute(sq, "OutOffset", "0", false, null, false);
            }
        }
        else
        {
            double d3 = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(snOrig, "Depth"));
            if (m_bFlowRouting == false)
            {
                double d1 = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(snOrig, "InvertElev"));
                d3 = d3 + d1;
            }
            d3 = Math.Round(d3, 3);
            if (AppHelpers.EqualsIgnoreCaseTrimmed(n.ID, l.Node2))
                sq.SetField("OutOffset", d3);
            else if (AppHelpers.EqualsIgnoreCaseTrimmed(n.ID, l.Node1))
                sq.SetField("InOffset", d3);
        }

        ResetResultFields(sq, false);
        m_sb.AppendLine(string.Format(Localizer2.GetLocalizedString("6618"), str, l.ID));
    }

    /// <summary>
    /// Runs only when the checkbox is both enabled and checked; optNone disables it.
    /// </summary>
    private void CheckConnectSubToMajor(string strOldID, string strNewID)
    {
        if (chkConnectSubToMajor.Enabled && chkConnectSubToMajor.Checked)
        {
            CheckSub(m_layerSub, strOldID, strNewID);
            CheckSub(m_layer, strOldID, strNewID);
        }
    }

    /// <summary>
    /// Scans every shape in the layer's full extent. Any shape whose Outlet matches the old ID,
    /// ignoring case and surrounding spaces, is pointed at the new ID, and the change is logged.
    /// </summary>
    private void CheckSub(TGIS_LayerVector l, string strOldID, string strNewID)
    {
        if (l == null)
            return;
        for (TGIS_Shape s = l.FindFirst(TGIS_Utils.GisWholeWorld()); s != null; s = l.FindNext())
        {
            s = s.MakeEditable();
            string s1 = AppHelpers.GetShapeFieldString(s, "Outlet");
            if (AppHelpers.EqualsIgnoreCaseTrimmed(s1, strOldID))
            {
                formMain.SetShapeAttribute(s, "Outlet", strNewID, true,
                    LayerFieldConfig.GetFieldsByAttribute(l, "Outlet"), false);
                s1 = ShapeExtensions.GetName(s);
                m_sb.AppendLine(string.Format(Localizer2.GetLocalizedString("6619"), s1,
                    strOldID, strNewID));
            }
        }
    }

    #region Event handlers

    /// <summary>
    /// Subcatchment reconnection needs a new node, which optNone never creates.
    /// </summary>
    private void optNone_CheckedChanged(object sender, EventArgs e)
    {
        chkConnectSubToMajor.Enabled = !optNone.Checked;
    }

    /// <summary>
    /// Errors from the properties dialog are shown to the user rather than thrown.
    /// </summary>
    private void btnProp_Click(object sender, EventArgs e)
    {
        try
        {
            FormMajorProperties frm = new FormMajorProperties(formMain, m_bEPA52);
            frm.ShowDialog();
            frm.Dispose();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    #endregion

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Designer layout; the constructor later replaces the texts with localized strings and moves
    /// panel1 and the buttons.
    /// </summary>
    private void InitializeComponent()
    {
        ComponentResourceManager resources = new ComponentResourceManager(typeof(FormCreateMajor));
        this.btnCancel = new NButton();
        this.btnOK = new NButton();
        this.cmbStreet = new ComboBoxWithDefaultText();
        this.lblStreet = new Label();
        this.label5 = new Label();
        this.label8 = new Label();
        this.txtOffsetX = new CaptionTextBox();
        this.lblPixelsX = new Label();
        this.chkSelectOnly = new NCheckBox();
        this.btnEditStreet = new NButton();
        this.lblSpec = new Label();
        this.chkConnectSubToMajor = new NCheckBox();
        this.label1 = new Label();
        this.optNone = new NRadioButton();
        this.optOutlet = new NRadioButton();
        this.optDivider = new NRadioButton();
        this.btnProp = new NButton();
        this.panel1 = new Panel();
        this.btnEditInlet = new NButton();
        this.cmbInlets = new ComboBoxWithDefaultText();
        this.lblY = new Label();
        this.txtOffsetY = new CaptionTextBox();
        this.lblPixelsY = new Label();
        this.lblX = new Label();
        this.panel1.SuspendLayout();
        this.SuspendLayout();
        // 
        // btnCancel
        // 
        this.btnCancel.DialogResult = DialogResult.Cancel;
        this.btnCancel.Location = new Point(426, 464);
        this.btnCancel.Name = "btnCancel";
        this.btnCancel.Size = new Size(75, 23);
        this.btnCancel.TabIndex = 12;
        this.btnCancel.Text = "&Cancel";
        this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
        // 
        // btnOK
        // 
        this.btnOK.Location = new Point(345, 464);
        this.btnOK.Name = "btnOK";
        this.btnOK.Size = new Size(75, 23);
        this.btnOK.TabIndex = 11;
        this.btnOK.Text = "&OK";
        this.btnOK.Click += new EventHandler(this.btnOK_Click);
        // 
        // cmbStreet
        // 
        this.cmbStreet.DefaultText = null;
        this.cmbStreet.ListProperties.CheckBoxDataMember = "";
        this.cmbStreet.ListProperties.DataSource = null;
        this.cmbStreet.ListProperties.DisplayMember = "";
        this.cmbStreet.Location = new Point(16, 19);
        this.cmbStreet.Name = "cmbStreet";
        this.cmbStreet.SetDropDownOffset(0);
        this.cmbStreet.Size = new Size(206, 20);
        this.cmbStreet.TabIndex = 1;
        // 
        // lblStreet
        // 
        this.lblStreet.AutoSize = true;
        this.lblStreet.Location = new Point(13, 3);
        this.lblStreet.Name = "lblStreet";
        this.lblStreet.Size = new Size(38, 13);
        this.lblStreet.TabIndex = 46;
        this.lblStreet.Text = "Street:";
        // 
        // label5
        // 
        this.label5.AutoSize = true;
        this.label5.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
        this.label5.Location = new Point(25, 19);
        this.label5.Name = "label5";
        this.label5.Size = new Size(120, 13);
        this.label5.TabIndex = 41;
        this.label5.Text = "Create major system";
        // 
        // label8
        // 
        this.label8.AutoSize = true;
        this.label8.Location = new Point(275, 21);
        this.label8.Name = "label8";
        this.label8.Size = new Size(38, 13);
        this.label8.TabIndex = 42;
        this.label8.Text = "Offset:";
        // 
        // txtOffsetX
        // 
        this.txtOffsetX.Caption = null;
        this.txtOffsetX.SetPasteFilterEnabled(false);
        this.txtOffsetX.Location = new Point(354, 19);
        this.txtOffsetX.Name = "txtOffsetX";
        this.txtOffsetX.Size = new Size(45, 18);
        this.txtOffsetX.TabIndex = 2;
        this.txtOffsetX.TextAlign = HorizontalAlignment.Right;
        // 
        // lblPixelsX
        // 
        this.lblPixelsX.AutoSize = true;
        this.lblPixelsX.Location = new Point(405, 21);
        this.lblPixelsX.Name = "lblPixelsX";
        this.lblPixelsX.Size = new Size(33, 13);
        this.lblPixelsX.TabIndex = 43;
        this.lblPixelsX.Text = "pixels";
        // 
        // chkSelectOnly
        // 
        this.chkSelectOnly.ButtonProperties.BorderOffset = 2;
        this.chkSelectOnly.Location = new Point(16, 160);
        this.chkSelectOnly.Name = "chkSelectOnly";
        this.chkSelectOnly.Size = new Size(293, 16);
        this.chkSelectOnly.TabIndex = 8;
        this.chkSelectOnly.Text = "Selected conduits only";
        // 
        // btnEditStreet
        // 
        this.btnEditStreet.Image = ((Image)(resources.GetObject("btnEditStreet.Image")));
        this.btnEditStreet.Location = new Point(228, 17);
        this.btnEditStreet.Name = "btnEditStreet";
        this.btnEditStreet.Size = new Size(24, 24);
        this.btnEditStreet.TabIndex = 2;
        this.btnEditStreet.UseVisualStyleBackColor = false;
        this.btnEditStreet.Click += new EventHandler(this.btnEditStreet_Click);
        // 
        // lblSpec
        // 
        this.lblSpec.Location = new Point(25, 38);
        this.lblSpec.Name = "lblSpec";
        this.lblSpec.Size = new Size(462, 252);
        this.lblSpec.TabIndex = 50;
        // 
        // chkConnectSubToMajor
        // 
        this.chkConnectSubToMajor.ButtonProperties.BorderOffset = 2;
        this.chkConnectSubToMajor.Checked = true;
        this.chkConnectSubToMajor.CheckState = CheckState.Checked;
        this.chkConnectSubToMajor.Location = new Point(16, 135);
        this.chkConnectSubToMajor.Name = "chkConnectSubToMajor";
        this.chkConnectSubToMajor.Size = new Size(368, 19);
        this.chkConnectSubToMajor.TabIndex = 7;
        this.chkConnectSubToMajor.Text = "Connect subcatchments to the major system nodes";
        // 
        // label1
        // 
        this.label1.AutoSize = true;
        this.label1.Location = new Point(13, 50);
        this.label1.Name = "label1";
        this.label1.Size = new Size(65, 13);
        this.label1.TabIndex = 54;
        this.label1.Text = "Inlet control:";
        // 
        // optNone
        // 
        this.optNone.ButtonProperties.BorderOffset = 2;
        this.optNone.Location = new Point(57, 66);
        this.optNone.Name = "optNone";
        this.optNone.Size = new Size(141, 17);
        this.optNone.TabIndex = 4;
        this.optNone.Text = "None";
        this.optNone.CheckedChanged += new EventHandler(this.optNone_CheckedChanged);
        // 
        // optOutlet
        // 
        this.optOutlet.ButtonProperties.BorderOffset = 2;
        this.optOutlet.Location = new Point(57, 112);
        this.optOutlet.Name = "optOutlet";
        this.optOutlet.Size = new Size(294, 17);
        this.optOutlet.TabIndex = 6;
        this.optOutlet.Text = "Outlet (dynamic wave routing)";
        // 
        // optDivider
        // 
        this.optDivider.ButtonProperties.BorderOffset = 2;
        this.optDivider.Location = new Point(57, 89);
        this.optDivider.Name = "optDivider";
        this.optDivider.Size = new Size(294, 17);
        this.optDivider.TabIndex = 5;
        this.optDivider.Text = "Flow divider (kinematic wave routing)";
        // 
        // btnProp
        // 
        this.btnProp.Location = new Point(29, 464);
        this.btnProp.Name = "btnProp";
        this.btnProp.Size = new Size(75, 23);
        this.btnProp.TabIndex = 9;
        this.btnProp.Text = "Properties...";
        this.btnProp.Click += new EventHandler(this.btnProp_Click);
        // 
        // panel1
        // 
        this.panel1.Controls.Add(this.btnEditInlet);
        this.panel1.Controls.Add(this.cmbInlets);
        this.panel1.Controls.Add(this.lblY);
        this.panel1.Controls.Add(this.txtOffsetY);
        this.panel1.Controls.Add(this.lblPixelsY);
        this.panel1.Controls.Add(this.lblX);
        this.panel1.Controls.Add(this.optDivider);
        this.panel1.Controls.Add(this.optOutlet);
        this.panel1.Controls.Add(this.optNone);
        this.panel1.Controls.Add(this.label1);
        this.panel1.Controls.Add(this.chkConnectSubToMajor);
        this.panel1.Controls.Add(this.btnEditStreet);
        this.panel1.Controls.Add(this.chkSelectOnly);
        this.panel1.Controls.Add(this.cmbStreet);
        this.panel1.Controls.Add(this.lblStreet);
        this.panel1.Controls.Add(this.label8);
        this.panel1.Controls.Add(this.txtOffsetX);
        this.panel1.Controls.Add(this.lblPixelsX);
        this.panel1.Location = new Point(12, 275);
        this.panel1.Name = "panel1";
        this.panel1.Size = new Size(482, 183);
        this.panel1.TabIndex = 55;
        // 
        // btnEditInlet
        // 
        this.btnEditInlet.Image = ((Image)(resources.GetObject("btnEditInlet.Image")));
        this.btnEditInlet.Location = new Point(405, 86);
        this.btnEditInlet.Name = "btnEditInlet";
        this.btnEditInlet.Size = new Size(24, 24);
        this.btnEditInlet.TabIndex = 60;
        this.btnEditInlet.UseVisualStyleBackColor = false;
        // 
        // cmbInlets
        // 
        this.cmbInlets.DefaultText = null;
        this.cmbInlets.ListProperties.CheckBoxDataMember = "";
        this.cmbInlets.ListProperties.DataSource = null;
        this.cmbInlets.ListProperties.DisplayMember = "";
        this.cmbInlets.Location = new Point(287, 88);
        this.cmbInlets.Name = "cmbInlets";
        this.cmbInlets.SetDropDownOffset(0);
        this.cmbInlets.Size = new Size(112, 20);
        this.cmbInlets.TabIndex = 59;
        // 
        // lblY
        // 
        this.lblY.AutoSize = true;
        this.lblY.Location = new Point(328, 47);
        this.lblY.Name = "lblY";
        this.lblY.Size = new Size(14, 13);
        this.lblY.TabIndex = 58;
        this.lblY.Text = "X";
        // 
        // txtOffsetY
        // 
        this.txtOffsetY.Caption = null;
        this.txtOffsetY.SetPasteFilterEnabled(false);
        this.txtOffsetY.Location = new Point(354, 45);
        this.txtOffsetY.Name = "txtOffsetY";
        this.txtOffsetY.Size = new Size(45, 18);
        this.txtOffsetY.TabIndex = 3;
        this.txtOffsetY.TextAlign = HorizontalAlignment.Right;
        // 
        // lblPixelsY
        // 
        this.lblPixelsY.AutoSize = true;
        this.lblPixelsY.Location = new Point(405, 47);
        this.lblPixelsY.Name = "lblPixelsY";
        this.lblPixelsY.Size = new Size(33, 13);
        this.lblPixelsY.TabIndex = 57;
        this.lblPixelsY.Text = "pixels";
        // 
        // lblX
        // 
        this.lblX.AutoSize = true;
        this.lblX.Location = new Point(328, 21);
        this.lblX.Name = "lblX";
        this.lblX.Size = new Size(14, 13);
        this.lblX.TabIndex = 55;
        this.lblX.Text = "X";
        // 
        // FormCreateMajor
        // 
        this.AutoScaleDimensions = new SizeF(6F, 13F);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.CancelButton = this.btnCancel;
        this.ClientSize = new Size(513, 499);
        this.Controls.Add(this.panel1);
        this.Controls.Add(this.btnProp);
        this.Controls.Add(this.label5);
        this.Controls.Add(this.btnCancel);
        this.Controls.Add(this.btnOK);
        this.Controls.Add(this.lblSpec);
        this.Name = "FormCreateMajor";
        this.Text = "Dual Drainage Creator";
        this.Load += new EventHandler(this.FormCreateMajor_Load);
        this.panel1.ResumeLayout(false);
        this.panel1.PerformLayout();
        this.ResumeLayout(false);
        this.PerformLayout();
    }
}

/*
 * Runs a two-page dialog for connecting to an OGC web service (WMS, WFS, WMTS or WCS), browsing
 * its layers and picking some to open. The first page holds a server URL list kept in the
 * registry, plus the service type, version, credentials, referer and proxy. The Connect button
 * either uses the chosen type or probes the URL for one. WMS capabilities arrive through an
 * asynchronous download whose completion handler fills the tree; the other kinds fill it at once
 * through an ITreeBuilder, with AddChildNodes expanding layers lazily. Open stores the selected
 * INamed tags in selectedLayers and closes the form. Static helpers add a layer to the main map,
 * and static fields carry the last choices over to the next opening.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using PCSWMM.Exceptions;
using Nevron.UI.WinForm.Controls;

using TatukGIS.NDK;

public class FormWS : HelpAwareForm
{
    /// <summary>
    /// Registry key whose values hold the saved server URLs. SaveServers writes them as values
    /// named "0", "1", … in list order.
    /// </summary>
    private const string ServersRegistryKey = "WMS servers";
    /// <summary>
    /// Static, so it outlives the form: FormWS_FormClosing stores the server text here and
    /// LoadServers restores it on the next opening.
    /// </summary>
    private static string lastServer;
    /// <summary>
    /// These values match the positions in ServiceTypeNames, so DetectServiceKind can take
    /// cmbServiceType.SelectedIndex() directly as the kind. Index 0 ("Auto") means the kind must be
    /// probed.
    /// </summary>
    private const int ServiceKindAuto = 0;
    internal const int ServiceKindWms = 1;
    internal const int ServiceKindWfs = 2;
    internal const int ServiceKindWmts = 3;
    internal const int ServiceKindWcs = 4;
    internal const int MaxRecentServers = 8;
    private const int selectedIndex = 0;
    /// <summary>
    /// Static like lastServer: these are saved on closing and reapplied by setText, so the next
    /// dialog opens with the same service type and version.
    /// </summary>
    private static int lastServiceTypeIndex = 0;
    private static int lastVersionIndex = 0;
    private FormMain formMain;
    /// <summary>
    /// Null until the first Connect. For WMS it holds the WmsRequest whose download fills it in
    /// later; otherwise it holds the WFS, WMTS or WCS service object. FormWS_FormClosing and
    /// btnOpen_Click read it.
    /// </summary>
    private ITreeBuilder activeService;
    /// <summary>
    /// One of the ServiceKind values 1 to 4. It is set by DetectServiceKind and read by Connect,
    /// ShowLayersPage and btnOpen_Click.
    /// </summary>
    private int serviceKind;
    /// <summary>
    /// Filled by btnOpen_Click just before the form closes. It holds the tags of the selected tree
    /// nodes that implement INamed.
    /// </summary>
    internal List<INamed> selectedLayers;
    /// <summary>
    /// Static and shared by all instances. setText overwrites entry 0 with its localized text
    /// before adding the array to the service-type list.
    /// </summary>
    internal static string[] ServiceTypeNames = new string[] { "Auto", "WMS", "WFS", "WMTS", "WCS" };
    /// <summary>
    /// Entry 0 is a localized choice that Connect treats as "no explicit version": it sets the
    /// endpoint Version to null. The other entries are passed through as the version text.
    /// </summary>
    private string[] versionNames = new string[] { Localizer2.GetLocalizedString("462"), "1.0.0", "1.1.0", "1.1.1", "1.3.0", "2.0.0" };

    private IContainer components;
    private Label lblLayers;
    private Label lblInfo;
    internal ItemGridControl cmbServers;
    private Label lblServer;
    private StyledToolbar barCommands;
    private NCommand optionsPopupCommand;
    private NCommand pageCommandOne;
    private NCommand pageCommandTwo;
    private NButton btnOpen;
    private NButton btnCancel;
    private MultiSelectTreeView layerTree;
    private NRichTextBox abstractBox;
    private ImageList layerIcons;
    private PictureBox pictureBox1;
    private MultiSelectTreeView infoTree;
    private Panel panel1;
    private Panel panel2;
    private NGroupBox grpConnection;
    private NTextBox txtUser;
    private Label lblUserName;
    internal ItemGridControl cmbServiceType;
    private Label lblServiceType;
    private NButton btnConnect;
    private NTextBox txtProxy;
    private Label lblProxy;
    private NTextBox txtReferer;
    private Label lblReferer;
    private NTextBox txtPassword;
    private Label lblPassword;
    private NButton btnBack;
    private NButton btnClose;
    private Panel pnlWMTS;
    private NGroupBox grpWMTSOptions;
    internal ItemGridControl cmbTileMatrixSet;
    internal ItemGridControl cmbFormat;
    private NCheckBox chkInvertAxis;
    private Label lblTileMatrixSet;
    private Label lblFormat;
    internal ItemGridControl cmbVersion;
    private Label lblVersion;
    private NCheckBox chkIgnoreAxis;

    /// <summary>
    /// Returns whatever service the last Connect set up, or null if the user never connected.
    /// </summary>
    internal ITreeBuilder ActiveService()
    {
        return activeService;
    }

    /// <summary>
    /// Order matters here: the controls must exist before setText and attachEventHandlers touch
    /// them. The layout fixes come after localization, because they depend on the translated label
    /// widths.
    /// </summary>
    public FormWS(FormMain mainForm)
    {
        HelpTopic = 247;
        Owner = mainForm;
        formMain = mainForm;
        InitializeComponent();
        setText();
        FormMain.InitializeFormStyle(this);
        NUIManager.ApplyPalette(this);
        BackColor = NUIManager.Palette.Control;
        attachEventHandlers();
        LayoutHelpers.AlignRightOf(barCommands, cmbServers);
        // Open stays disabled until layerTree_AfterSelect finds a node that can be opened.
        btnOpen.Enabled = false;
        // The designer places panel2 beside panel1 (x = 676). Moving it onto panel1 lets the two
        // pages swap in the same place.
        panel2.Location = panel1.Location;
        // Each panel is sized to end 12 pixels past its bottom-right button. With the designer
        // values, btnClose at (550, 264) and 75×23 gives 625+12 by 287+12, so panel1 becomes
        // 637×299.
        panel1.Size = new Size(btnClose.Right + 12, btnClose.Bottom + 12);
        panel2.Size = new Size(btnCancel.Right + 12, btnCancel.Bottom + 12);
        // Starts on the connection page. This also shrinks ClientSize from its designer size to
        // panel1.Size.
        ShowConnectionPage();
        // A translated server label may end past the combo's left edge. In that case the combo
        // keeps its right edge (136+393 = 529) and starts 6 pixels after the label. A 60-pixel
        // label at x = 88 gives left = 154 and width = 529 − 154 = 375. The service-type combo
        // moves to the same left edge.
        int left = lblServer.Bounds.Right + 6;
        if (left > cmbServers.Location.X)
        {
            cmbServers.Width = cmbServers.Bounds.Right - left;
            cmbServers.Location = new Point(left, cmbServers.Location.Y);
            cmbServiceType.Location = new Point(left, cmbServiceType.Location.Y);
        }
    }

    /// <summary>
    /// Applies all localized captions and lays out the labels that depend on them. It also fills
    /// the service-type and version lists and restores the previous selections.
    /// </summary>
    protected override void setText()
    {
        lblServer.Text = Localizer2.GetLocalizedString("3261") + AppConstants.ColonSeparator();
        lblServiceType.Text = AppHelpers.CapitalizeFirstLetter(Localizer2.GetLocalizedString("201")) + AppConstants.ColonSeparator();
        // Right-aligns the service-type label with the server label, so both end at the same x
        // whatever their translated lengths.
        lblServiceType.Location = new Point(lblServer.Right - lblServiceType.Width, lblServiceType.Location.Y);
        lblVersion.Text = Localizer2.GetLocalizedString("1693") + AppConstants.ColonSeparator();
        lblUserName.Text = Localizer2.GetLocalizedString("6182");
        lblPassword.Text = Localizer2.GetLocalizedString("6183");
        lblReferer.Text = Localizer2.GetLocalizedString("10438");
        lblProxy.Text = Localizer2.GetLocalizedString("10439");
        btnConnect.Text = Localizer2.GetLocalizedString("10293");
        grpConnection.Text = string.Format("{0} ({1})", btnConnect.Text, Localizer2.GetLocalizedString("1730"));
        btnClose.Text = Localizer2.GetLocalizedString("199");
        lblLayers.Text = Localizer2.GetLocalizedString("8208");
        lblInfo.Text = Localizer2.GetLocalizedString("8209");
        btnBack.Text = Localizer2.GetLocalizedString("311");
        btnOpen.Text = Localizer2.GetLocalizedString("218");
        btnCancel.Text = Localizer2.GetLocalizedString("199");
        Text = Localizer2.GetLocalizedString("8211");
        grpWMTSOptions.Text = Localizer2.GetLocalizedString("215");
        lblFormat.Text = Localizer2.GetLocalizedString("1066") + AppConstants.ColonSeparator();
        chkInvertAxis.Text = Localizer2.GetLocalizedString("10440");
        chkIgnoreAxis.Text = Localizer2.GetLocalizedString("10441");
        // The options panel is placed exactly over infoTree, so ShowLayersPage can show one or the
        // other in the same spot.
        pnlWMTS.Location = infoTree.Location;
        AppHelpers.ResizeCheckAndRadioButtons(grpWMTSOptions);
        optionsPopupCommand.Properties.Text = Localizer2.GetLocalizedString("37");
        optionsPopupCommand.Properties.TooltipText = Localizer2.GetLocalizedString("8212");
        pageCommandOne.Properties.Text = Localizer2.GetLocalizedString("599");
        pageCommandOne.Properties.TooltipText = Localizer2.GetLocalizedString("8213");
        pageCommandTwo.Properties.Text = Localizer2.GetLocalizedString("244");
        pageCommandTwo.Properties.TooltipText = Localizer2.GetLocalizedString("8214");
        // Replaces the "Auto" entry in the shared static array with its localized text before the
        // list is filled.
        ServiceTypeNames[0] = Localizer2.GetLocalizedString("7426");
        // AddRange appends to the lists, and the saved indices are then selected from them.
        cmbServiceType.items.AddRange(ServiceTypeNames);
        cmbServiceType.SelectedIndex(lastServiceTypeIndex);
        cmbVersion.items.AddRange(versionNames);
        cmbVersion.SelectedIndex(lastVersionIndex);
    }
    /// <summary>
    /// Wires the runtime handlers. btnOpen and btnCancel get theirs in InitializeComponent.
    /// </summary>
    protected override void attachEventHandlers()
    {
        Shown += FormWS_Shown;
        FormClosing += FormWS_FormClosing;
        layerTree.AfterSelect += layerTree_AfterSelect;
        layerTree.BeforeExpand += layerTree_BeforeExpand;
        // Enables multi-select after the designer has set it to false, so several layers can be
        // opened at once.
        layerTree.SetMultiSelect(true);
        optionsPopupCommand.Click += optionsPopupCommand_Click;
        pageCommandOne.Click += pageCommandOne_Click;
        pageCommandTwo.Click += pageCommandTwo_Click;
        btnConnect.Click += btnConnect_Click;
        btnBack.Click += btnBack_Click;
        // The connection page's Close button shares btnCancel_Click, which simply closes the form.
        btnClose.Click += btnCancel_Click;
        cmbServers.SelectedIndexChanged(new EventHandler(cmbServers_SelectedIndexChanged));
    }
    /// <summary>
    /// Edit and delete make sense only when an existing list entry is selected, so both follow the
    /// selection.
    /// </summary>
    private void cmbServers_SelectedIndexChanged(object sender, EventArgs e)
    {
        pageCommandOne.Enabled = cmbServers.SelectedIndex() >= 0;
        pageCommandTwo.Enabled = pageCommandOne.Enabled;
    }
    /// <summary>
    /// Validates the inputs, connects, and for a service exposing WmtsLayerOptions copies its lists
    /// and axis flags into the options controls. The finally block always re-enables the toolbar
    /// commands that ClearResults turned off, even when Connect throws.
    /// </summary>
    private void btnConnect_Click(object sender, EventArgs e)
    {
        try
        {
            if (cmbServers.SelectedIndex() < 0)
            {
                optionsPopupCommand.Enabled = true;
                cmbServers.Focus();
                FormMessage.ShowTextWithIcon(AppHelpers.FormatTitle(lblServer.Text), MessageBoxIcon.Hand);
                return;
            }
            // Both a valid type selection and a successful kind detection are needed. Otherwise
            // the code falls through to the warning below.
            if (cmbServiceType.SelectedIndex() >= 0 && DetectServiceKind())
            {
                Connect();
                // For WMS, Connect returns as soon as the download starts, so activeService is the
                // pending request at this point.
                WmtsLayerOptions options = activeService as WmtsLayerOptions;
                if (options != null)
                {
                    options.FillLayerList(cmbFormat);
                    options.FillStyleList(cmbTileMatrixSet);
                    chkIgnoreAxis.Checked = options.AxisOrderIgnored;
                    chkInvertAxis.Checked = options.AxisOrderReversed;
                }
                return;
            }
            cmbServiceType.Focus();
            string text = AppHelpers.FormatTitle(lblServiceType.Text);
            // When detection in Auto mode is what failed, an extra localized message is put before
            // the usual one.
            if (cmbServiceType.SelectedIndex() == 0)
            {
                text = Localizer2.GetLocalizedString("10442") + "\r\n\r\n" + text;
            }
            FormMessage.ShowTextWithIcon(text, MessageBoxIcon.Hand);
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        finally
        {
            optionsPopupCommand.Enabled = true;
            // Edit and delete return only when a server is selected, matching
            // cmbServers_SelectedIndexChanged.
            pageCommandOne.Enabled = cmbServers.SelectedIndex() >= 0;
            pageCommandTwo.Enabled = pageCommandOne.Enabled;
        }
    }

    /// <summary>
    /// Returns true and sets serviceKind when the kind is known. An explicit choice is taken as is.
    /// For Auto, the URL is tried as WMS, then WCS, then WFS, then WMTS, and the first reader that
    /// loads with no error and at least one layer, coverage or format wins. Any exception, or no
    /// match, returns false and leaves serviceKind unchanged.
    /// </summary>
    private bool DetectServiceKind()
    {
        if (cmbServiceType.SelectedIndex() == 0)
        {
            try
            {
                // Each probe gets TimeOut = 2000, which keeps Auto detection on an unreachable
                // server short.
                TGIS_FileWMS tGIS_FileWMS = new TGIS_FileWMS(null, null)
                {
                    TimeOut = 2000
                };
                tGIS_FileWMS.Load(cmbServers.Text, null);
                if (string.IsNullOrEmpty(tGIS_FileWMS.Error) && tGIS_FileWMS.AllLayers.Count > 0)
                {
                    serviceKind = ServiceKindWms;
                    return true;
                }
                TGIS_FileWCS tGIS_FileWCS = new TGIS_FileWCS(null, null)
                {
                    TimeOut = 2000
                };
                tGIS_FileWCS.Load(cmbServers.Text, null);
                if (string.IsNullOrEmpty(tGIS_FileWCS.Error) && tGIS_FileWCS.AllCoverages.Count > 0)
                {
                    serviceKind = ServiceKindWcs;
                    return true;
                }
                TGIS_FileWFS tGIS_FileWFS = new TGIS_FileWFS(null, null)
                {
                    TimeOut = 2000
                };
                tGIS_FileWFS.Load(cmbServers.Text);
                if (string.IsNullOrEmpty(tGIS_FileWFS.Error) && tGIS_FileWFS.DataFormats.Count > 0)
                {
                    serviceKind = ServiceKindWfs;
                    return true;
                }
                CapabilitiesParser parser = new CapabilitiesParser();
                parser.Load(cmbServers.Text);
                if (string.IsNullOrEmpty(parser.GetErrorMessage()) && parser.GetLayers().Count > 0)
                {
                    serviceKind = ServiceKindWmts;
                    return true;
                }
            }
            catch
            {
            }
            return false;
        }
        // Maps index 1 to 4 straight onto the ServiceKind constants.
        serviceKind = cmbServiceType.SelectedIndex();
        return true;
    }
    /// <summary>
    /// Clears earlier results and builds the service for serviceKind. WMS leaves here after
    /// starting the asynchronous download, and OnDownloadCompleted later fills the tree. The other
    /// kinds get the version, credentials, referer and proxy set on their endpoint, fill layerTree
    /// at once, and switch pages or report no layers.
    /// </summary>
    private void Connect()
    {
        ClearResults();
        switch (serviceKind)
        {
            case 1:
                StartCapabilitiesDownload();
                return;
            case 2:
                activeService = new WfsService(cmbServers.Text);
                break;
            case 3:
                activeService = new WmtsService(cmbServers.Text);
                break;
            case 4:
                activeService = new WcsService(cmbServers.Text);
                break;
        }
        // Index 0 is the localized default entry, so Version is set to null. Any other index sends
        // its text, for example "1.3.0".
        if (cmbVersion.SelectedIndex() > 0)
        {
            activeService.GetEndpoint().Version = cmbVersion.Text;
        }
        else
        {
            activeService.GetEndpoint().Version = null;
        }
        activeService.GetEndpoint().User = txtUser.Text;
        activeService.GetEndpoint().Password = txtPassword.Text;
        activeService.GetEndpoint().Referer = txtReferer.Text;
        activeService.GetEndpoint().ProxyUrl = txtProxy.Text;
        // Passes AddChildNodes as the callback so nodes can be expanded lazily, the same way
        // layerTree_BeforeExpand does it.
        activeService.Populate(layerTree, new Action<TreeNode>(AddChildNodes));
        ShowLayersOrError();
    }
    /// <summary>
    /// An empty tree after Populate is reported as a message, and the dialog stays on the
    /// connection page.
    /// </summary>
    private void ShowLayersOrError()
    {
        try
        {
            if (layerTree.Nodes.Count > 0)
            {
                ShowLayersPage();
            }
            else
            {
                FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("829"), MessageBoxIcon.Hand);
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }
    /// <summary>
    /// Disables the server-list commands while a connection is in progress. btnConnect_Click and
    /// OnDownloadCompleted turn them back on in their finally blocks.
    /// </summary>
    private void ClearResults()
    {
        optionsPopupCommand.Enabled = false;
        pageCommandOne.Enabled = false;
        pageCommandTwo.Enabled = false;
        layerTree.Nodes.Clear();
        infoTree.Nodes.Clear();
        abstractBox.Text = null;
    }
    /// <summary>
    /// Resizes the client area to the visible panel, because both pages share the same origin.
    /// </summary>
    private void ShowConnectionPage()
    {
        panel1.Visible = true;
        panel2.Visible = false;
        ClientSize = panel1.Size;
    }
    /// <summary>
    /// Swaps to the layers page. For WMS it shows infoTree; for the other kinds it shows the
    /// options panel in the same place. The label of the second options combo depends on the kind,
    /// because btnOpen_Click reads that combo as TileMatrixSet for kind 3 and as Crs for kinds 2
    /// and 4.
    /// </summary>
    private void ShowLayersPage()
    {
        panel1.Visible = false;
        panel2.Visible = true;
        ClientSize = panel2.Size;
        switch (serviceKind)
        {
            case 1:
                infoTree.Visible = true;
                pnlWMTS.Visible = false;
                break;
            case 2:
                infoTree.Visible = false;
                pnlWMTS.Visible = true;
                lblTileMatrixSet.Text = Localizer2.GetLocalizedString("488") + AppConstants.ColonSeparator();
                break;
            case 3:
                infoTree.Visible = false;
                pnlWMTS.Visible = true;
                lblTileMatrixSet.Text = Localizer2.GetLocalizedString("10443");
                break;
            case 4:
                infoTree.Visible = false;
                pnlWMTS.Visible = true;
                lblTileMatrixSet.Text = Localizer2.GetLocalizedString("488") + AppConstants.ColonSeparator();
                break;
        }
        // Right-aligns both labels so they end ButtonMargin pixels before the format combo.
        lblFormat.Location = new Point(cmbFormat.Location.X - LayoutHelpers.ButtonMargin - lblFormat.Width, lblFormat.Location.Y);
        lblTileMatrixSet.Location = new Point(cmbFormat.Location.X - LayoutHelpers.ButtonMargin - lblTileMatrixSet.Width, lblTileMatrixSet.Location.Y);
        // A translated label too wide to fit would start at a negative x. It is then split at its
        // first space into two lines and centered vertically on its combo.
        if (lblTileMatrixSet.Location.X < 0)
        {
            string text = lblTileMatrixSet.Text;
            int position = text.IndexOf(' ');
            if (position > 0)
            {
                text = text.Substring(0, position) + "\r\n" + text.Substring(position + 1);
                lblTileMatrixSet.Text = text;
                // Centers the taller two-line label on the combo. For a combo at y = 46 and 21
                // high with a 26-high label: 46 − (26 − 21) / 2 = 46 − 2 = 44, with integer
                // division.
                position = cmbTileMatrixSet.Location.Y - (lblTileMatrixSet.Height - cmbTileMatrixSet.Height) / 2;
                lblTileMatrixSet.Location = new Point(cmbFormat.Location.X - LayoutHelpers.ButtonMargin - lblTileMatrixSet.Width, position);
            }
        }
    }
    /// <summary>
    /// Saves the server text and both list indices in the static fields for the next opening. It
    /// then calls Build on the service when IsEmpty reports true, and closes the progress bar and
    /// cursor state on the main form.
    /// </summary>
    private void FormWS_FormClosing(object sender, FormClosingEventArgs e)
    {
        lastServer = cmbServers.Text;
        lastServiceTypeIndex = cmbServiceType.SelectedIndex();
        lastVersionIndex = cmbVersion.SelectedIndex();
        if (activeService != null && activeService.IsEmpty())
        {
            activeService.Build();
            formMain.CloseBar();
            AppHelpers.ResetCursor();
        }
    }
    /// <summary>
    /// Refresh paints the dialog first, so it is visible while the server list is read from the
    /// registry.
    /// </summary>
    private void FormWS_Shown(object sender, EventArgs e)
    {
        try
        {
            Refresh();
            LoadServers();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }
    /// <summary>
    /// Fills the server list from the registry and skips empty values. If nothing is stored, it
    /// adds two built-in URLs. It then shows the last used server; when that text matches no entry
    /// the selection stays at −1, and edit and delete stay disabled.
    /// </summary>
    private void LoadServers()
    {
        string[] array = AppHelpers.ListRegistryValueNames(null, ServersRegistryKey);
        if (array != null)
        {
            for (int i = 0; i < array.Length; i++)
            {
                string text = AppHelpers.ReadRegistryString(null, ServersRegistryKey, array[i], "");
                if (!string.IsNullOrEmpty(text))
                {
                    cmbServers.items.Add(text);
                }
            }
        }
        if (cmbServers.items.GetCount() == 0)
        {
            cmbServers.items.Add("http://terraservice.net/ogccapabilities.ashx");
            cmbServers.items.Add("http://mesonet.agron.iastate.edu/cgi-bin/wms/nexrad/n0r.cgi");
        }
        cmbServers.DisplayText(lastServer);
        if (cmbServers.SelectedIndex() < 0)
        {
            pageCommandTwo.Enabled = false;
            pageCommandOne.Enabled = false;
        }
    }
    /// <summary>
    /// Removes the selected server and saves the list, then keeps the selection at the same
    /// position or the one before it. With 3 entries, removing index 2 leaves 2 and selects index
    /// 1. Removing the only entry drops i to −1, which clears the selection.
    /// </summary>
    private void pageCommandTwo_Click(object sender, CommandEventArgs e)
    {
        int i = cmbServers.SelectedIndex();
        if (i >= 0 && i < cmbServers.items.GetCount())
        {
            cmbServers.items.RemoveAt(i);
            SaveServers();
            if (i >= cmbServers.items.GetCount())
            {
                i--;
            }
            cmbServers.SelectedIndex(i);
            cmbServers.Refresh();
        }
    }
    /// <summary>
    /// Edits the selected URL in a dialog. Nothing changes when the new text equals the old one
    /// after trimming and ignoring case.
    /// </summary>
    private void pageCommandOne_Click(object sender, CommandEventArgs e)
    {
        if (cmbServers.SelectedIndex() < 0)
        {
            return;
        }
        FormAddEdit formAddEdit = new FormAddEdit(formMain, cmbServers.Text)
        {
            Text = Localizer2.GetLocalizedString("8215")
        };
        if (formAddEdit.ShowDialog() == DialogResult.OK)
        {
            string serverUrl = formAddEdit.EnteredUrl;
            if (cmbServers.SelectedIndex() >= 0 && !AppHelpers.EqualsIgnoreCaseTrimmed(cmbServers.Text, serverUrl))
            {
                // If the edited URL already exists elsewhere in the list, the edited entry is
                // dropped instead of being renamed, so the list holds no duplicate.
                if (cmbServers.items.Contains(serverUrl))
                {
                    cmbServers.items.RemoveAt(cmbServers.SelectedIndex());
                }
                else
                {
                    cmbServers.items.GetItem(cmbServers.SelectedIndex()).SetText(serverUrl);
                    cmbServers.SelectedIndex(-1);
                }
                SaveServers();
                // After the list is saved, the entry whose text exactly matches the new URL is
                // selected again.
                int j = 0;
                while (j < cmbServers.items.GetCount())
                {
                    if (cmbServers.items.GetItem(j).GetText() == serverUrl)
                    {
                        cmbServers.SelectedIndex(j);
                        break;
                    }
                    j++;
                }
                cmbServers.Refresh();
            }
        }
    }
    /// <summary>
    /// Adds a new URL from the dialog unless the list already holds it, then shows it in either
    /// case.
    /// </summary>
    private void optionsPopupCommand_Click(object sender, CommandEventArgs e)
    {
        FormAddEdit formAddEdit = new FormAddEdit(formMain, null)
        {
            Text = Localizer2.GetLocalizedString("8216")
        };
        if (formAddEdit.ShowDialog() == DialogResult.OK)
        {
            string serverUrl = formAddEdit.EnteredUrl;
            if (!cmbServers.items.Contains(serverUrl))
            {
                cmbServers.items.Add(serverUrl);
                SaveServers();
            }
            cmbServers.DisplayText(serverUrl);
        }
    }
    /// <summary>
    /// Sets up and starts the asynchronous WMS capabilities download. The request is stored both as
    /// activeService and in the download parameters under "ServerDescriptor", so
    /// OnDownloadCompleted can find it from the task alone. Failures while setting up are shown in
    /// an error dialog.
    /// </summary>
    private void StartCapabilitiesDownload()
    {
        try
        {
            WmsRequest request = new WmsRequest(cmbServers.Text);
            request.retriever = new DownloadTask(this);
            request.retriever.SetRequest(new DownloadSource(new Uri(request.displayName)));
            request.retriever.GetRequest().GetParameters()["ServerDescriptor"] = request;
            request.retriever.SetDestination(CreateTempFileName());
            // TimeSpan(0, 0, 1, 1, 0) is 0 days, 0 hours, 1 minute, 1 second and 0 ms, which is 61
            // seconds.
            request.retriever.SetTimeout(new TimeSpan(0, 0, 1, 1, 0));
            request.retriever.AddProgressHandler(new LegendSelectionChangedHandler(OnDownloadProgress));
            request.retriever.AddDoneHandler(new LegendValueChangedHandler(OnDownloadCompleted));
            // This must be set before Start3, because the completion handler calls
            // activeService.Populate.
            activeService = request;
            // The number of progress-bar steps is the timeout divided by the progress interval. A
            // 1-second interval would give 61 steps.
            int steps = (int)(request.retriever.GetTimeout().TotalSeconds / request.retriever.GetProgressInterval().TotalSeconds);
            formMain.SetProgressBar(string.Format(Localizer2.GetLocalizedString("8217"), cmbServiceType.Text), steps);
            Cursor.Current = Cursors.WaitCursor;
            request.retriever.Start3();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }
    /// <summary>
    /// Builds a unique path in the temp folder: "WMS" plus a 32-hex-digit GUID (format "N" has no
    /// dashes). A separator is added only if the temp path lacks one. Any exception returns null.
    /// </summary>
    private string CreateTempFileName()
    {
        try
        {
            string text = "WMS" + Guid.NewGuid().ToString("N");
            string tempPath = Path.GetTempPath();
            if (!tempPath.EndsWith("\\"))
            {
                tempPath += "\\";
            }
            tempPath += text;
            return tempPath;
        }
        catch (Exception)
        {
        }
        return null;
    }
    /// <summary>
    /// Rewrites the whole stored list. Deleting the key first removes values left over from a
    /// longer previous list, and the rest are written as "0", "1", … in display order.
    /// </summary>
    private void SaveServers()
    {
        AppHelpers.DeleteRegistryKey(null, ServersRegistryKey);
        for (int i = 0; i < cmbServers.items.GetCount(); i++)
        {
            AppHelpers.WriteRegistryString(null, ServersRegistryKey, i.ToString(), cmbServers.items.GetItem(i).GetText());
        }
    }
    /// <summary>
    /// When a node expands, each of its children gets its own children loaded, so the next level
    /// down shows expand marks without loading the whole tree at once.
    /// </summary>
    private void layerTree_BeforeExpand(object sender, TreeViewCancelEventArgs e)
    {
        foreach (TreeNode treeNode in e.Node.Nodes)
        {
            AddChildNodes(treeNode);
        }
    }
    /// <summary>
    /// Adds one level of child layers under a node tagged with a CapabilityLayer. A node that
    /// already has children is skipped, so expanding it again creates no duplicates, and nodes with
    /// other tags are left as they are.
    /// </summary>
    private void AddChildNodes(TreeNode parentNode)
    {
        if (parentNode.Nodes.Count > 0)
        {
            return;
        }
        CapabilityLayer layer = parentNode.Tag as CapabilityLayer;
        if (layer != null)
        {
            foreach (CapabilityLayer childLayer in layer.GetChildLayers())
            {
                TreeNode treeNode = new TreeNode();
                treeNode.Text = childLayer.GetTitle();
                treeNode.Tag = childLayer;
                // Layers with an empty Name get image 0, or 1 when selected. Named layers get
                // image 2 in both states, and ShowLayerInfo enables Open only for named layers.
                if (childLayer.Name.Equals(string.Empty))
                {
                    treeNode.ImageIndex = 0;
                    treeNode.SelectedImageIndex = 1;
                }
                else
                {
                    treeNode.ImageIndex = 2;
                    treeNode.SelectedImageIndex = 2;
                }
                parentNode.Nodes.Add(treeNode);
            }
        }
    }
    /// <summary>
    /// Resets Open, the info tree and the abstract, then dispatches on the node's Tag type; the
    /// first match wins. Any other tag leaves the panes empty and Open disabled.
    /// </summary>
    private void layerTree_AfterSelect(object sender, TreeViewEventArgs e)
    {
        btnOpen.Enabled = false;
        infoTree.Nodes.Clear();
        abstractBox.Clear();
        CapabilityLayer layer = e.Node.Tag as CapabilityLayer;
        if (layer != null)
        {
            ShowLayerInfo(layer);
            return;
        }
        TileSetNode tileSetNode = e.Node.Tag as TileSetNode;
        if (tileSetNode != null)
        {
            ShowTileSetInfo(tileSetNode);
            return;
        }
        CoverageNode coverageNode = e.Node.Tag as CoverageNode;
        if (coverageNode != null)
        {
            ShowCoverageInfo(coverageNode);
            return;
        }
        FeatureNode featureNode = e.Node.Tag as FeatureNode;
        if (featureNode != null)
        {
            ShowFeatureInfo(featureNode);
        }
    }
    /// <summary>
    /// Feature, coverage and tile-set nodes always enable Open once their details are written into
    /// the abstract box.
    /// </summary>
    private void ShowFeatureInfo(FeatureNode featureNode)
    {
        featureNode.ShowInRichTextBox(abstractBox);
        btnOpen.Enabled = true;
    }
    private void ShowCoverageInfo(CoverageNode coverageNode)
    {
        coverageNode.ShowDetails(abstractBox);
        btnOpen.Enabled = true;
    }
    private void ShowTileSetInfo(TileSetNode tileSetNode)
    {
        tileSetNode.ShowDetails(abstractBox);
        btnOpen.Enabled = true;
    }
    /// <summary>
    /// Fills the abstract box and infoTree for a capabilities layer. The root layer shows the
    /// document's service metadata; any other layer shows its own properties. Open is enabled only
    /// for a non-root layer with a Name.
    /// </summary>
    private void ShowLayerInfo(CapabilityLayer layer)
    {
        if (layer == null)
        {
            abstractBox.Text = Localizer2.GetLocalizedString("8218");
            return;
        }
        TreeNode treeNode;
        if (!layer.HasParent())
        {
            CapabilitiesDocument document = layer.GetDocument();
            abstractBox.Text = (document.GetSource().GetAbstract().Equals(string.Empty) ? Localizer2.GetLocalizedString("8219") : document.GetSource().GetAbstract());
        }
        else
        {
            abstractBox.Text = (layer.GetAbstract().Equals(string.Empty) ? Localizer2.GetLocalizedString("8219") : layer.GetAbstract());
            if (!string.IsNullOrEmpty(layer.Name))
            {
                btnOpen.Enabled = true;
            }
        }
        // BeginUpdate and EndUpdate batch the many node additions so the tree redraws once.
        infoTree.BeginUpdate();
        if (!layer.HasParent())
        {
            LayerMetadata metadata = layer.GetDocument().GetSource();
            infoTree.Nodes.Add(Localizer2.GetLocalizedString("8221") + (metadata.GetName().Equals(string.Empty) ? "none" : metadata.GetName()));
            infoTree.Nodes.Add(Localizer2.GetLocalizedString("8223") + (metadata.GetTitle().Equals(string.Empty) ? "none" : metadata.GetTitle()));
            infoTree.Nodes.Add(metadata.GetOnlineResource().Equals(string.Empty) ? Localizer2.GetLocalizedString("8224") : Localizer2.GetLocalizedString("8225") + metadata.GetOnlineResource());
            infoTree.Nodes.Add(Localizer2.GetLocalizedString("8227") + (metadata.GetVersion().Equals(string.Empty) ? "none" : metadata.GetVersion()));
            infoTree.Nodes.Add(metadata.GetUpdateSequence().Equals(string.Empty) ? Localizer2.GetLocalizedString("8228") : Localizer2.GetLocalizedString("8229") + metadata.GetUpdateSequence());
            infoTree.Nodes.Add(Localizer2.GetLocalizedString("8230") + metadata.GetMaxWidth());
            infoTree.Nodes.Add(Localizer2.GetLocalizedString("8231") + metadata.GetMaxHeight());
            // Fees and access constraints shorter than 40 characters are shown inline after a
            // colon. Longer text goes into a child node under the heading.
            if (metadata.GetFees().Equals(string.Empty))
            {
                infoTree.Nodes.Add(Localizer2.GetLocalizedString("8232"));
            }
            else if (metadata.GetFees().Length < 40)
            {
                infoTree.Nodes.Add(Localizer2.GetLocalizedString("8234") + AppConstants.ColonSeparator() + metadata.GetFees());
            }
            else
            {
                treeNode = infoTree.Nodes.Add(Localizer2.GetLocalizedString("8234"));
                treeNode.Nodes.Add(metadata.GetFees());
            }
            if (metadata.GetAccessConstraints().Equals(string.Empty))
            {
                infoTree.Nodes.Add(Localizer2.GetLocalizedString("8235"));
            }
            else if (metadata.GetAccessConstraints().Length < 40)
            {
                infoTree.Nodes.Add(Localizer2.GetLocalizedString("8237") + AppConstants.ColonSeparator() + metadata.GetAccessConstraints());
            }
            else
            {
                treeNode = infoTree.Nodes.Add(Localizer2.GetLocalizedString("8237"));
                treeNode.Nodes.Add(metadata.GetAccessConstraints());
            }
            if (metadata.GetKeywords().Length != 0)
            {
                treeNode = new TreeNode();
                treeNode.Text = Localizer2.GetLocalizedString("8238");
                infoTree.Nodes.Add(treeNode);
                string[] keywords = metadata.GetKeywords();
                if (keywords.Length < 1)
                {
                    treeNode.Text += Localizer2.GetLocalizedString("8239");
                }
                else
                {
                    for (int i = 0; i < keywords.Length; i++)
                    {
                        treeNode.Nodes.Add(keywords[i]);
                    }
                }
            }
            // Each non-empty contact field becomes a child of this node. If none is present, the
            // heading text is replaced by a single localized message.
            treeNode = infoTree.Nodes.Add(Localizer2.GetLocalizedString("8240"));
            if (metadata.GetContactPerson().Length > 0)
            {
                treeNode.Nodes.Add(Localizer2.GetLocalizedString("8241") + metadata.GetContactPerson() + (metadata.GetContactPosition().Equals(string.Empty) ? "" : "(" + metadata.GetContactPosition() + ")"));
            }
            if (metadata.GetContactOrganization().Length > 0)
            {
                treeNode.Nodes.Add(Localizer2.GetLocalizedString("8242") + metadata.GetContactOrganization());
            }
            if (metadata.GetAddressType().Length > 0)
            {
                treeNode.Nodes.Add(Localizer2.GetLocalizedString("8243") + metadata.GetAddressType());
            }
            if (metadata.GetAddress().Length > 0)
            {
                treeNode.Nodes.Add(Localizer2.GetLocalizedString("8244") + metadata.GetAddress());
            }
            if (metadata.GetCity().Length > 0)
            {
                treeNode.Nodes.Add(Localizer2.GetLocalizedString("5494") + "..." + metadata.GetCity());
            }
            if (metadata.GetStateOrProvince().Length > 0)
            {
                treeNode.Nodes.Add(Localizer2.GetLocalizedString("8246") + metadata.GetStateOrProvince());
            }
            if (metadata.GetPostCode().Length > 0)
            {
                treeNode.Nodes.Add(Localizer2.GetLocalizedString("8247") + metadata.GetPostCode());
            }
            if (metadata.GetCountry().Length > 0)
            {
                treeNode.Nodes.Add(Localizer2.GetLocalizedString("8248") + metadata.GetCountry());
            }
            if (metadata.GetPhone().Length > 0)
            {
                treeNode.Nodes.Add(Localizer2.GetLocalizedString("8249") + metadata.GetPhone());
            }
            if (metadata.GetFax().Length > 0)
            {
                treeNode.Nodes.Add(Localizer2.GetLocalizedString("8250") + metadata.GetFax());
            }
            if (metadata.GetEmail().Length > 0)
            {
                treeNode.Nodes.Add(Localizer2.GetLocalizedString("8251") + metadata.GetEmail());
            }
            if (treeNode.Nodes.Count == 0)
            {
                treeNode.Text = Localizer2.GetLocalizedString("8252");
            }
        }
        else
        {
            // The layer branch gives each list its own heading node. Each child line holds one
            // entry, and an empty list gets the shared empty-list suffix appended to its heading.
            infoTree.Nodes.Add(Localizer2.GetLocalizedString("8254") + (layer.Name.Equals(string.Empty) ? "none" : layer.Name));
            infoTree.Nodes.Add(Localizer2.GetLocalizedString("8256") + (layer.GetTitle().Equals(string.Empty) ? "none" : layer.GetTitle()));
            infoTree.Nodes.Add(Localizer2.GetLocalizedString("8257") + layer.GetQueryable().ToString());
            treeNode = new TreeNode(Localizer2.GetLocalizedString("8258"));
            infoTree.Nodes.Add(treeNode);
            if (layer.GetAttribution().IsEmpty())
            {
                treeNode.Text += Localizer2.GetLocalizedString("8239");
            }
            else
            {
                treeNode.Nodes.Add(layer.GetAttribution().Title);
                treeNode.Nodes.Add(Localizer2.GetLocalizedString("8259") + layer.GetAttribution().Url);
                treeNode.Nodes.Add(Localizer2.GetLocalizedString("8260") + layer.GetAttribution().Logo.Link.Url);
            }
            treeNode = new TreeNode(Localizer2.GetLocalizedString("8261"));
            infoTree.Nodes.Add(treeNode);
            if (layer.GetScaleHint().IsEmpty())
            {
                treeNode.Text += Localizer2.GetLocalizedString("8239");
            }
            else
            {
                treeNode.Text = treeNode.Text + Localizer2.GetLocalizedString("8262") + layer.GetScaleHint().Minimum.ToString() + Localizer2.GetLocalizedString("8263") + layer.GetScaleHint().Maximum.ToString();
            }
            treeNode = new TreeNode();
            treeNode.Text = Localizer2.GetLocalizedString("8264");
            infoTree.Nodes.Add(treeNode);
            string[] keywords = layer.GetKeywords();
            if (keywords.Length < 1)
            {
                treeNode.Text += Localizer2.GetLocalizedString("8239");
            }
            else
            {
                for (int i = 0; i < keywords.Length; i++)
                {
                    treeNode.Nodes.Add(keywords[i]);
                }
            }
            treeNode = new TreeNode(Localizer2.GetLocalizedString("8265"));
            infoTree.Nodes.Add(treeNode);
            CapabilityLayer.LayerStyle[] styles = layer.GetStyles();
            if (styles.Length < 1)
            {
                treeNode.Text += Localizer2.GetLocalizedString("8239");
            }
            else
            {
                for (int i = 0; i < styles.Length; i++)
                {
                    treeNode.Nodes.Add(styles[i].ToString());
                }
            }
            treeNode = new TreeNode(Localizer2.GetLocalizedString("8266"));
            infoTree.Nodes.Add(treeNode);
            CapabilityLayer.CrsEntry[] crsEntries = layer.GetCrsEntries();
            if (crsEntries.Length < 1)
            {
                treeNode.Text += Localizer2.GetLocalizedString("8239");
            }
            else
            {
                for (int i = 0; i < crsEntries.Length; i++)
                {
                    treeNode.Nodes.Add(crsEntries[i].ToString());
                }
            }
            treeNode = new TreeNode(Localizer2.GetLocalizedString("8267"));
            infoTree.Nodes.Add(treeNode);
            CapabilityLayer.LegendEntry[] legends = layer.GetLegends();
            if (legends.Length < 1)
            {
                treeNode.Text += Localizer2.GetLocalizedString("8239");
            }
            else
            {
                for (int i = 0; i < legends.Length; i++)
                {
                    treeNode.Nodes.Add(legends[i].ToString());
                }
            }
            treeNode = new TreeNode(Localizer2.GetLocalizedString("8268"));
            infoTree.Nodes.Add(treeNode);
            string[] dataUrls = layer.GetDataUrls();
            if (dataUrls.Length < 1)
            {
                treeNode.Text += Localizer2.GetLocalizedString("8239");
            }
            else
            {
                for (int i = 0; i < dataUrls.Length; i++)
                {
                    treeNode.Nodes.Add(dataUrls[i]);
                }
            }
            treeNode = new TreeNode(Localizer2.GetLocalizedString("8269"));
            infoTree.Nodes.Add(treeNode);
            CapabilityLayer.AuthorityEntry[] authorities = layer.GetAuthorities();
            if (authorities.Length < 1)
            {
                treeNode.Text += Localizer2.GetLocalizedString("8239");
            }
            else
            {
                for (int i = 0; i < authorities.Length; i++)
                {
                    CapabilityLayer.AuthorityEntry authority = authorities[i];
                    treeNode.Nodes.Add(Localizer2.GetLocalizedString("22") + authority.Name + Localizer2.GetLocalizedString("8271") + authority.Url);
                }
            }
            treeNode = new TreeNode(Localizer2.GetLocalizedString("8272"));
            infoTree.Nodes.Add(treeNode);
            CapabilityLayer.ContactEntry[] contacts = layer.GetContacts();
            if (contacts.Length < 1)
            {
                treeNode.Text += Localizer2.GetLocalizedString("8239");
            }
            else
            {
                for (int i = 0; i < contacts.Length; i++)
                {
                    CapabilityLayer.ContactEntry contact = contacts[i];
                    treeNode.Nodes.Add(contact.Name + Localizer2.GetLocalizedString("8273") + contact.Value);
                }
            }
            treeNode = new TreeNode(Localizer2.GetLocalizedString("8274"));
            infoTree.Nodes.Add(treeNode);
            CapabilityLayer.EnvelopeEntry[] envelopes = layer.GetEnvelopes();
            if (envelopes.Length < 1)
            {
                treeNode.Text += Localizer2.GetLocalizedString("8239");
            }
            else
            {
                for (int i = 0; i < envelopes.Length; i++)
                {
                    CapabilityLayer.EnvelopeEntry entry = envelopes[i];
                    treeNode.Nodes.Add(Localizer2.GetLocalizedString("1158") + AppConstants.ColonSeparator() + entry.Crs + Localizer2.GetLocalizedString("8276") + entry.Envelope.Format + Localizer2.GetLocalizedString("8277") + entry.Envelope.Url);
                }
            }
            treeNode = new TreeNode(Localizer2.GetLocalizedString("8278"));
            infoTree.Nodes.Add(treeNode);
            CapabilityLayer.Envelope[] metadataUrls = layer.GetMetadataUrls();
            if (metadataUrls.Length < 1)
            {
                treeNode.Text += Localizer2.GetLocalizedString("8239");
            }
            else
            {
                for (int i = 0; i < metadataUrls.Length; i++)
                {
                    CapabilityLayer.Envelope link = metadataUrls[i];
                    treeNode.Nodes.Add(Localizer2.GetLocalizedString("1066") + AppConstants.ColonSeparator() + link.Format + Localizer2.GetLocalizedString("8271") + link.Url);
                }
            }
            treeNode = new TreeNode(Localizer2.GetLocalizedString("8280"));
            infoTree.Nodes.Add(treeNode);
            CapabilityLayer.Envelope[] dataLinks = layer.GetDataLinks();
            if (dataLinks.Length < 1)
            {
                treeNode.Text += Localizer2.GetLocalizedString("8239");
            }
            else
            {
                for (int i = 0; i < dataLinks.Length; i++)
                {
                    CapabilityLayer.Envelope link = dataLinks[i];
                    treeNode.Nodes.Add(Localizer2.GetLocalizedString("1066") + AppConstants.ColonSeparator() + link.Format + Localizer2.GetLocalizedString("8271") + link.Url);
                }
            }
            treeNode = new TreeNode(Localizer2.GetLocalizedString("8281"));
            infoTree.Nodes.Add(treeNode);
            treeNode.Nodes.Add(Localizer2.GetLocalizedString("8282") + (layer.IsOpaque() ? Localizer2.GetLocalizedString("578") : Localizer2.GetLocalizedString("580")));
            treeNode.Nodes.Add(Localizer2.GetLocalizedString("8283") + (layer.HasNoSubsets() ? Localizer2.GetLocalizedString("578") : Localizer2.GetLocalizedString("580")));
            treeNode.Nodes.Add(Localizer2.GetLocalizedString("8284") + (layer.IsTransparent() ? Localizer2.GetLocalizedString("578") : Localizer2.GetLocalizedString("580")));
            TreeNodeCollection nodes = treeNode.Nodes;
            string cascadedLabel = Localizer2.GetLocalizedString("8285");
            string cascadedValue;
            // A cascade count, fixed width or fixed height of 0 or less shows the same localized
            // text used for false flags above. A positive value is shown as its number.
            if (layer.GetCascadeCount() <= 0)
            {
                cascadedValue = Localizer2.GetLocalizedString("580");
            }
            else
            {
                int num = layer.GetCascadeCount();
                cascadedValue = num.ToString();
            }
            nodes.Add(cascadedLabel + cascadedValue);
            TreeNodeCollection widthNodes = treeNode.Nodes;
            string widthLabel = Localizer2.GetLocalizedString("8286");
            string widthValue;
            if (layer.GetFixedWidth() <= 0)
            {
                widthValue = Localizer2.GetLocalizedString("580");
            }
            else
            {
                int num = layer.GetFixedWidth();
                widthValue = num.ToString();
            }
            widthNodes.Add(widthLabel + widthValue);
            TreeNodeCollection heightNodes = treeNode.Nodes;
            string heightLabel = Localizer2.GetLocalizedString("8287");
            string heightValue;
            if (layer.GetFixedHeight() <= 0)
            {
                heightValue = Localizer2.GetLocalizedString("580");
            }
            else
            {
                int num = layer.GetFixedHeight();
                heightValue = num.ToString();
            }
            heightNodes.Add(heightLabel + heightValue);
            treeNode = new TreeNode(Localizer2.GetLocalizedString("8288"));
            infoTree.Nodes.Add(treeNode);
            CapabilityLayer.SubLayerInfo[] subLayers = layer.GetSubLayers();
            if (subLayers.Length < 1)
            {
                treeNode.Text += Localizer2.GetLocalizedString("8239");
            }
            else
            {
                for (int i = 0; i < subLayers.Length; i++)
                {
                    CapabilityLayer.SubLayerInfo subLayer = subLayers[i];
                    // A sub-layer is labeled by its title, or by its name when the title is empty.
                    // Its abstract, name, metadata link, legend and data link are each listed,
                    // with a placeholder when absent.
                    string subLayerText = (subLayer.Title.Length > 0) ? subLayer.Title : subLayer.Name;
                    TreeNode subLayerNode = treeNode.Nodes.Add(subLayerText);
                    if (subLayer.Abstract.Length > 0)
                    {
                        subLayerNode.Nodes.Add(Localizer2.GetLocalizedString("1811") + AppConstants.ColonSeparator() + subLayer.Abstract);
                    }
                    else
                    {
                        subLayerNode.Nodes.Add(Localizer2.GetLocalizedString("8290"));
                    }
                    if (subLayer.Name.Length > 0)
                    {
                        subLayerNode.Nodes.Add(Localizer2.GetLocalizedString("22") + subLayer.Name);
                    }
                    else
                    {
                        subLayerNode.Nodes.Add(Localizer2.GetLocalizedString("22") + " none");
                    }
                    if (!subLayer.MetadataLink.IsEmpty())
                    {
                        subLayerNode.Nodes.Add(Localizer2.GetLocalizedString("8292") + subLayer.MetadataLink.Url);
                        subLayerNode.Nodes.Add(Localizer2.GetLocalizedString("8293") + subLayer.MetadataLink.Format);
                    }
                    else
                    {
                        subLayerNode.Nodes.Add(Localizer2.GetLocalizedString("8292") + " none");
                    }
                    if (!subLayer.Legend.IsEmpty())
                    {
                        subLayerNode.Nodes.Add(Localizer2.GetLocalizedString("8295") + subLayer.Legend.Link.Url);
                        subLayerNode.Nodes.Add(Localizer2.GetLocalizedString("8296") + subLayer.Legend.Link.Format);
                        subLayerNode.Nodes.Add(Localizer2.GetLocalizedString("8297") + subLayer.Legend.Width.ToString());
                        subLayerNode.Nodes.Add(Localizer2.GetLocalizedString("8298") + subLayer.Legend.Height.ToString());
                    }
                    else
                    {
                        subLayerNode.Nodes.Add(Localizer2.GetLocalizedString("8295") + " none");
                    }
                    if (!subLayer.DataLink.IsEmpty())
                    {
                        subLayerNode.Nodes.Add(Localizer2.GetLocalizedString("8300") + subLayer.DataLink.Url);
                        subLayerNode.Nodes.Add(Localizer2.GetLocalizedString("8301") + subLayer.DataLink.Format);
                    }
                    else
                    {
                        subLayerNode.Nodes.Add(Localizer2.GetLocalizedString("8300") + " none");
                    }
                }
            }
        }
        infoTree.EndUpdate();
    }
    /// <summary>
    /// Advances the main progress bar by the reported tick count. DoEvents keeps the dialog
    /// responsive while the download runs.
    /// </summary>
    private void OnDownloadProgress(object sender, SelectionEventArgs e)
    {
        formMain.Step(e.GetTickCount());
        Application.DoEvents();
    }
    /// <summary>
    /// Handles the end of the WMS download. It recovers the request from the task, parses the
    /// capabilities or builds an error message, fills the tree from activeService, and either
    /// switches pages or reports. A null text means no message is shown. The finally block
    /// re-enables the server commands; exceptions are not caught here.
    /// </summary>
    private void OnDownloadCompleted(object sender, DownloadCompletedEventArgs e)
    {
        try
        {
            string text = null;
            string caption = Text;
            DownloadTask task = sender as DownloadTask;
            WmsRequest request = task.GetRequest().GetParameters()["ServerDescriptor"] as WmsRequest;
            if (e.GetStatus() == DownloadCompletedEventArgs.DownloadStatus.Success)
            {
                // Content starting with application/vnd.ogc.wms_xml, or equal to text/xml or
                // text/html, is parsed as capabilities. The two OGC service-exception types are
                // read with WmsException and their message is shown. Any other type is reported by
                // name.
                if (!e.GetContentType().StartsWith("application/vnd.ogc.wms_xml") && !e.GetContentType().Equals("text/xml") && !e.GetContentType().Equals("text/html"))
                {
                    if (!e.GetContentType().Equals("application/vnd.ogc.se_xml") && !e.GetContentType().Equals("application/vnd.ogc.se+xml"))
                    {
                        text = Localizer2.GetLocalizedString("8306") + e.GetContentType() + "." + Environment.NewLine + Localizer2.GetLocalizedString("8307");
                    }
                    else
                    {
                        text = Localizer2.GetLocalizedString("8304") + Environment.NewLine;
                        WmsException ex = new WmsException(e.GetFilePath());
                        text += ex.Message;
                        caption = Localizer2.GetLocalizedString("8305");
                        DeleteFile(e.GetFilePath());
                    }
                }
                else
                {
                    try
                    {
                        // On success the request gets the parsed document, and its display name
                        // becomes the document's own URI.
                        request.capabilities = new CapabilitiesDocument(e.GetFilePath());
                        request.displayName = request.capabilities.GetUri().ToString();
                    }
                    catch (Exception)
                    {
                        text = Localizer2.GetLocalizedString("8303");
                    }
                }
                request.retriever = null;
                DeleteFile(e.GetFilePath());
            }
            else if (e.GetStatus() == DownloadCompletedEventArgs.DownloadStatus.Cancelled)
            {
                text = Localizer2.GetLocalizedString("8308");
                caption = Localizer2.GetLocalizedString("8309");
            }
            else
            {
                text = Localizer2.GetLocalizedString("8310") + e.GetMessage();
                caption = Localizer2.GetLocalizedString("8311");
                // The failure caption is a format string. With an explicit service type it gets
                // the type name; with Auto it gets the server URL.
                if (cmbServiceType.SelectedIndex() > 0)
                {
                    caption = string.Format(caption, cmbServiceType.Text);
                }
                else
                {
                    caption = string.Format(caption, cmbServers.Text);
                }
            }
            task.Dispose();
            // This runs for every outcome, so a failed download still calls Populate on the
            // pending request before the node count is checked.
            activeService.Populate(layerTree, new Action<TreeNode>(AddChildNodes));
            if (layerTree.Nodes.Count > 0)
            {
                ShowLayersPage();
            }
            else
            {
                // An empty tree replaces any earlier message text while keeping the caption
                // already chosen.
                text = Localizer2.GetLocalizedString("829");
            }
            if (text != null)
            {
                FormMessage.ShowTextWithCaptionAndIcon(text, caption, MessageBoxIcon.Hand);
            }
            formMain.CloseBar();
            Cursor.Current = Cursors.Default;
        }
        finally
        {
            optionsPopupCommand.Enabled = true;
            pageCommandOne.Enabled = cmbServers.SelectedIndex() >= 0;
            pageCommandTwo.Enabled = pageCommandOne.Enabled;
        }
    }
    /// <summary>
    /// Any exception from the delete is ignored.
    /// </summary>
    private void DeleteFile(string path)
    {
        try
        {
            File.Delete(path);
        }
        catch
        {
        }
    }
    /// <summary>
    /// Requires at least one selected node with an INamed tag and stores the list in
    /// selectedLayers. When the options panel is showing, it copies the format, the second combo
    /// value and the axis flags into the service's WmtsLayerOptions before closing. The wait cursor
    /// is reset in every case.
    /// </summary>
    private void btnOpen_Click(object sender, EventArgs e)
    {
        try
        {
            AppHelpers.ShowWaitCursor();
            List<INamed> list = GetSelectedLayers();
            if (list.Count == 0)
            {
                FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("972"), MessageBoxIcon.Hand);
            }
            else
            {
                selectedLayers = list;
                if (pnlWMTS.Visible)
                {
                    WmtsLayerOptions options = activeService as WmtsLayerOptions;
                    if (options != null)
                    {
                        options.ImageFormat = cmbFormat.Text;
                        // The same combo means different things: the tile matrix set for kind 3,
                        // and the CRS for kinds 2 and 4, as its label set in ShowLayersPage shows.
                        if (serviceKind == 3)
                        {
                            options.TileMatrixSet = cmbTileMatrixSet.Text;
                        }
                        else if (serviceKind == 4 || serviceKind == 2)
                        {
                            options.Crs = cmbTileMatrixSet.Text;
                        }
                        options.AxisOrderReversed = chkInvertAxis.Checked;
                        options.AxisOrderIgnored = chkIgnoreAxis.Checked;
                    }
                }
                Close();
            }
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
    /// Only selected nodes whose Tag implements INamed are collected. The order follows
    /// GetSelectedNodes.
    /// </summary>
    private List<INamed> GetSelectedLayers()
    {
        List<INamed> list = new List<INamed>();
        foreach (object item in layerTree.GetSelectedNodes())
        {
            TreeNode treeNode = item as TreeNode;
            if (treeNode != null)
            {
                INamed named = treeNode.Tag as INamed;
                if (named != null)
                {
                    list.Add(named);
                }
            }
        }
        return list;
    }
    /// <summary>
    /// Opens a layer on the main map unless the map already has one with that name. wasEmpty is
    /// read before opening, so ShowLayerOnMap can tell whether this was the first layer.
    /// </summary>
    internal static void AddServerLayer(string source, string layerName, string caption)
    {
        try
        {
            FormMain mainForm = AppContext.MainForm;
            bool wasEmpty = mainForm.mapViewer.IsEmpty;
            if (mainForm.mapViewer.Get(layerName) != null)
            {
                FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("228"), caption), MessageBoxIcon.Hand);
            }
            else
            {
                ExternalLayerParser.OpenLayer(source, layerName, caption);
                FormWS.ShowLayerOnMap(wasEmpty, layerName);
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }
    /// <summary>
    /// Finds the newly opened layer by name and refreshes the project or layer window. It may zoom
    /// to the layer, registers it, redraws, saves a thumbnail and records it as a recent layer. A
    /// missing layer is reported with its name.
    /// </summary>
    internal static void ShowLayerOnMap(bool wasEmpty, string layerName)
    {
        FormMain mainForm = AppContext.MainForm;
        TGIS_Layer tGIS_Layer = VectorLayerExtensions.FindLayerByName(mainForm.mapViewer, layerName);
        if (tGIS_Layer != null)
        {
            if (mainForm.projectWindow != null)
            {
                mainForm.projectWindow.RefreshMapLayers();
            }
            else if (mainForm.layerWindow != null && mainForm.layerWindow.IsOpen())
            {
                mainForm.layerWindow.RefreshLayers();
            }
            mainForm.mapViewer.Reposition();
            // The view moves to the layer's extent when the current extent is empty, or when the
            // map was empty before and the two extents do not overlap enough.
            if (CoordinateHelper.IsEmptyExtent(mainForm.mapViewer.VisibleExtent) || (wasEmpty && !mainForm.ExtentsOverlapSignificantly(mainForm.mapViewer.VisibleExtent, tGIS_Layer.Extent)))
            {
                mainForm.mapViewer.VisibleExtent = tGIS_Layer.Extent;
            }
            if (mainForm.IsSwmmEngine())
            {
                mainForm.RegisterLayerAdded(tGIS_Layer, false);
            }
            else
            {
                mainForm.layerCtrl.layerList.Reload();
            }
            mainForm.RefreshViewer();
            FormWS.SaveThumbnail(tGIS_Layer);
            string text = ExternalLayerParser.CreateLayerKey(tGIS_Layer);
            mainForm.AddRecentLayer(text);
            if (mainForm.projectWindow != null)
            {
                mainForm.projectWindow.AddLayerReference(text);
            }
        }
        else
        {
            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("8313") + layerName, MessageBoxIcon.Hand);
        }
    }
    /// <summary>
    /// Backslashes in the caption become dots so the file lands directly in the thumbnails folder.
    /// For example, the caption "a\b" gives "a.b.thm" there.
    /// </summary>
    internal static string GetThumbnailPath(string caption)
    {
        string text = LayerThumbnails.GetSharedInstance().GetFolderPath();
        if (caption.Contains("\\"))
        {
            caption = caption.Replace("\\", ".");
        }
        return Path.Combine(text, caption + ".thm");
    }
    /// <summary>
    /// A failed capture or save is only written to the console, so it never stops the layer from
    /// being added.
    /// </summary>
    private static void SaveThumbnail(TGIS_Layer layer)
    {
        try
        {
            LayerThumbnails thumbnails = new LayerThumbnails();
            Image image = thumbnails.CaptureLayerImage(layer);
            if (image != null)
            {
                string text = FormWS.GetThumbnailPath(layer.Caption);
                image.Save(text);
            }
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
        }
    }
    private void btnCancel_Click(object sender, EventArgs e)
    {
        Close();
    }
    private void btnBack_Click(object sender, EventArgs e)
    {
        ShowConnectionPage();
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
    /// Designer-built control tree. The constructor later moves panel2 onto panel1 and resizes both
    /// panels, and ShowConnectionPage replaces the 1188×550 client size set here.
    /// </summary>
    private void InitializeComponent()
    {
        components = new Container();
        ComponentResourceManager resources = new ComponentResourceManager(typeof(FormWS));
        layerTree = new MultiSelectTreeView();
        layerIcons = new ImageList(components);
        lblLayers = new Label();
        infoTree = new MultiSelectTreeView();
        lblInfo = new Label();
        cmbServers = new ItemGridControl();
        lblServer = new Label();
        barCommands = new StyledToolbar();
        optionsPopupCommand = new NCommand();
        pageCommandOne = new NCommand();
        pageCommandTwo = new NCommand();
        btnOpen = new NButton();
        btnCancel = new NButton();
        abstractBox = new NRichTextBox();
        pictureBox1 = new PictureBox();
        panel1 = new Panel();
        cmbVersion = new ItemGridControl();
        lblVersion = new Label();
        btnClose = new NButton();
        btnConnect = new NButton();
        grpConnection = new NGroupBox();
        txtProxy = new NTextBox();
        lblProxy = new Label();
        txtReferer = new NTextBox();
        lblReferer = new Label();
        txtPassword = new NTextBox();
        lblPassword = new Label();
        txtUser = new NTextBox();
        lblUserName = new Label();
        cmbServiceType = new ItemGridControl();
        lblServiceType = new Label();
        panel2 = new Panel();
        pnlWMTS = new Panel();
        grpWMTSOptions = new NGroupBox();
        chkIgnoreAxis = new NCheckBox();
        cmbTileMatrixSet = new ItemGridControl();
        cmbFormat = new ItemGridControl();
        chkInvertAxis = new NCheckBox();
        lblTileMatrixSet = new Label();
        lblFormat = new Label();
        btnBack = new NButton();
        ((ISupportInitialize)pictureBox1).BeginInit();
        panel1.SuspendLayout();
        grpConnection.SuspendLayout();
        panel2.SuspendLayout();
        pnlWMTS.SuspendLayout();
        grpWMTSOptions.SuspendLayout();
        SuspendLayout();
        // 
        // layerTree
        // 
        layerTree.BorderStyle = BorderStyle.None;
        layerTree.HideSelection = false;
        layerTree.ImageIndex = 0;
        layerTree.ImageList = layerIcons;
        layerTree.LineColor = Color.FromArgb(127, 127, 127);
        layerTree.Location = new Point(15, 28);
        layerTree.SetMultiSelect(false);
        layerTree.Name = "layerTree";
        layerTree.SelectedImageIndex = 0;
        layerTree.SetSelectedNodes((ArrayList)resources.GetObject("layerTree.SelectedNodes"));
        layerTree.ShowLines = false;
        layerTree.Size = new Size(344, 373);
        layerTree.TabIndex = 12;
        // 
        // layerIcons
        // 
        layerIcons.ImageStream = (ImageListStreamer)resources.GetObject("layerIcons.ImageStream");
        layerIcons.TransparentColor = Color.Transparent;
        layerIcons.Images.SetKeyName(0, "");
        layerIcons.Images.SetKeyName(1, "");
        layerIcons.Images.SetKeyName(2, "6020-layer.png");
        layerIcons.Images.SetKeyName(3, "");
        // 
        // lblLayers
        // 
        lblLayers.AutoSize = true;
        lblLayers.Location = new Point(12, 12);
        lblLayers.Name = "lblLayers";
        lblLayers.Size = new Size(83, 13);
        lblLayers.TabIndex = 94;
        lblLayers.Text = "Available layers:";
        // 
        // infoTree
        // 
        infoTree.BorderStyle = BorderStyle.None;
        infoTree.HideSelection = false;
        infoTree.LineColor = Color.FromArgb(127, 127, 127);
        infoTree.Location = new Point(368, 140);
        infoTree.SetMultiSelect(false);
        infoTree.Name = "infoTree";
        infoTree.SetSelectedNodes((ArrayList)resources.GetObject("infoTree.SelectedNodes"));
        infoTree.Size = new Size(284, 262);
        infoTree.TabIndex = 14;
        // 
        // lblInfo
        // 
        lblInfo.AutoSize = true;
        lblInfo.Location = new Point(365, 12);
        lblInfo.Name = "lblInfo";
        lblInfo.Size = new Size(28, 13);
        lblInfo.TabIndex = 97;
        lblInfo.Text = "Info:";
        // 
        // cmbServers
        // 
        cmbServers.IsHighlighted(false);
        cmbServers.HighlightColor(Color.White);
        cmbServers.Caption(null);
        cmbServers.PopupWidth(393);
        cmbServers.IsActive(true);
        cmbServers.Location = new Point(136, 34);
        cmbServers.Name = "cmbServers";
        cmbServers.Size = new Size(393, 21);
        cmbServers.TabIndex = 1;
        // 
        // lblServer
        // 
        lblServer.AutoSize = true;
        lblServer.Location = new Point(88, 37);
        lblServer.Name = "lblServer";
        lblServer.Size = new Size(32, 13);
        lblServer.TabIndex = 100;
        lblServer.Text = "URL:";
        // 
        // barCommands
        // 
        barCommands.BackgroundType = BackgroundType.Transparent;
        barCommands.Commands.AddRange(new NCommand[] { optionsPopupCommand, pageCommandOne, pageCommandTwo });
        barCommands.HasGripper = false;
        barCommands.Location = new Point(535, 31);
        barCommands.Name = "barCommands";
        barCommands.Size = new Size(70, 26);
        // 
        // optionsPopupCommand
        // 
        optionsPopupCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_addShape;
        optionsPopupCommand.Properties.TooltipText = "";
        // 
        // pageCommandOne
        // 
        pageCommandOne.Properties.ImageInfo.Image = PCSWMM.Properties.Resources.edit16;
        pageCommandOne.Properties.TooltipText = "";
        // 
        // pageCommandTwo
        // 
        pageCommandTwo.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_deleteShape;
        // 
        // btnOpen
        // 
        btnOpen.Location = new Point(496, 407);
        btnOpen.Name = "btnOpen";
        btnOpen.Size = new Size(75, 23);
        btnOpen.TabIndex = 16;
        btnOpen.Text = "Open";
        btnOpen.UseVisualStyleBackColor = false;
        btnOpen.Click += new EventHandler(btnOpen_Click);
        // 
        // btnCancel
        // 
        btnCancel.DialogResult = DialogResult.Cancel;
        btnCancel.Location = new Point(577, 407);
        btnCancel.Name = "btnCancel";
        btnCancel.Size = new Size(75, 23);
        btnCancel.TabIndex = 17;
        btnCancel.Text = "Close";
        btnCancel.UseVisualStyleBackColor = false;
        btnCancel.Click += new EventHandler(btnCancel_Click);
        // 
        // abstractBox
        // 
        abstractBox.Location = new Point(368, 28);
        abstractBox.Name = "abstractBox";
        abstractBox.ReadOnly = true;
        abstractBox.Size = new Size(284, 101);
        abstractBox.TabIndex = 13;
        // 
        // pictureBox1
        // 
        pictureBox1.Image = PCSWMM.Properties.Resources.world48;
        pictureBox1.Location = new Point(13, 18);
        pictureBox1.Name = "pictureBox1";
        pictureBox1.Size = new Size(48, 48);
        pictureBox1.TabIndex = 102;
        pictureBox1.TabStop = false;
        // 
        // panel1
        // 
        panel1.Controls.Add(cmbVersion);
        panel1.Controls.Add(lblVersion);
        panel1.Controls.Add(btnClose);
        panel1.Controls.Add(btnConnect);
        panel1.Controls.Add(grpConnection);
        panel1.Controls.Add(cmbServiceType);
        panel1.Controls.Add(lblServiceType);
        panel1.Controls.Add(pictureBox1);
        panel1.Controls.Add(lblServer);
        panel1.Controls.Add(cmbServers);
        panel1.Controls.Add(barCommands);
        panel1.Location = new Point(0, 0);
        panel1.Name = "panel1";
        panel1.Size = new Size(628, 290);
        panel1.TabIndex = 1;
        // 
        // cmbVersion
        // 
        cmbVersion.IsHighlighted(false);
        cmbVersion.HighlightColor(Color.White);
        cmbVersion.Caption(null);
        cmbVersion.PopupWidth(118);
        cmbVersion.IsActive(true);
        cmbVersion.Location = new Point(411, 75);
        cmbVersion.Name = "cmbVersion";
        cmbVersion.Size = new Size(118, 21);
        cmbVersion.TabIndex = 3;
        // 
        // lblVersion
        // 
        lblVersion.AutoSize = true;
        lblVersion.Location = new Point(349, 78);
        lblVersion.Name = "lblVersion";
        lblVersion.Size = new Size(41, 13);
        lblVersion.TabIndex = 107;
        lblVersion.Text = "version";
        // 
        // btnClose
        // 
        btnClose.DialogResult = DialogResult.Cancel;
        btnClose.Location = new Point(550, 264);
        btnClose.Name = "btnClose";
        btnClose.Size = new Size(75, 23);
        btnClose.TabIndex = 10;
        btnClose.Text = "Close";
        btnClose.UseVisualStyleBackColor = false;
        // 
        // btnConnect
        // 
        btnConnect.Location = new Point(441, 264);
        btnConnect.Name = "btnConnect";
        btnConnect.Size = new Size(103, 23);
        btnConnect.TabIndex = 9;
        btnConnect.Text = "Connect";
        btnConnect.UseVisualStyleBackColor = false;
        // 
        // grpConnection
        // 
        grpConnection.Controls.Add(txtProxy);
        grpConnection.Controls.Add(lblProxy);
        grpConnection.Controls.Add(txtReferer);
        grpConnection.Controls.Add(lblReferer);
        grpConnection.Controls.Add(txtPassword);
        grpConnection.Controls.Add(lblPassword);
        grpConnection.Controls.Add(txtUser);
        grpConnection.Controls.Add(lblUserName);
        grpConnection.Location = new Point(44, 119);
        grpConnection.Name = "grpConnection";
        grpConnection.Size = new Size(500, 132);
        grpConnection.Style = GroupBoxStyle.Standard;
        grpConnection.TabIndex = 4;
        grpConnection.TabStop = false;
        grpConnection.Text = "Connection";
        // 
        // txtProxy
        // 
        txtProxy.Location = new Point(92, 98);
        txtProxy.Name = "txtProxy";
        txtProxy.Size = new Size(393, 18);
        txtProxy.TabIndex = 8;
        // 
        // lblProxy
        // 
        lblProxy.AutoSize = true;
        lblProxy.Location = new Point(14, 101);
        lblProxy.Name = "lblProxy";
        lblProxy.Size = new Size(36, 13);
        lblProxy.TabIndex = 111;
        lblProxy.Text = "Proxy:";
        // 
        // txtReferer
        // 
        txtReferer.Location = new Point(92, 72);
        txtReferer.Name = "txtReferer";
        txtReferer.Size = new Size(150, 18);
        txtReferer.TabIndex = 7;
        // 
        // lblReferer
        // 
        lblReferer.AutoSize = true;
        lblReferer.Location = new Point(14, 75);
        lblReferer.Name = "lblReferer";
        lblReferer.Size = new Size(42, 13);
        lblReferer.TabIndex = 109;
        lblReferer.Text = "Referer";
        // 
        // txtPassword
        // 
        txtPassword.Location = new Point(92, 47);
        txtPassword.Name = "txtPassword";
        txtPassword.Size = new Size(150, 18);
        txtPassword.TabIndex = 6;
        // 
        // lblPassword
        // 
        lblPassword.AutoSize = true;
        lblPassword.Location = new Point(14, 49);
        lblPassword.Name = "lblPassword";
        lblPassword.Size = new Size(53, 13);
        lblPassword.TabIndex = 107;
        lblPassword.Text = "Password";
        // 
        // txtUser
        // 
        txtUser.Location = new Point(92, 21);
        txtUser.Name = "txtUser";
        txtUser.Size = new Size(150, 18);
        txtUser.TabIndex = 5;
        // 
        // lblUserName
        // 
        lblUserName.AutoSize = true;
        lblUserName.Location = new Point(14, 24);
        lblUserName.Name = "lblUserName";
        lblUserName.Size = new Size(63, 13);
        lblUserName.TabIndex = 105;
        lblUserName.Text = "User Name:";
        // 
        // cmbServiceType
        // 
        cmbServiceType.IsHighlighted(false);
        cmbServiceType.HighlightColor(Color.White);
        cmbServiceType.Caption(null);
        cmbServiceType.PopupWidth(150);
        cmbServiceType.IsActive(true);
        cmbServiceType.Location = new Point(136, 75);
        cmbServiceType.Name = "cmbServiceType";
        cmbServiceType.Size = new Size(150, 21);
        cmbServiceType.TabIndex = 2;
        // 
        // lblServiceType
        // 
        lblServiceType.AutoSize = true;
        lblServiceType.Location = new Point(48, 78);
        lblServiceType.Name = "lblServiceType";
        lblServiceType.Size = new Size(72, 13);
        lblServiceType.TabIndex = 104;
        lblServiceType.Text = "Web Service:";
        // 
        // panel2
        // 
        panel2.Controls.Add(pnlWMTS);
        panel2.Controls.Add(btnBack);
        panel2.Controls.Add(lblLayers);
        panel2.Controls.Add(btnOpen);
        panel2.Controls.Add(btnCancel);
        panel2.Controls.Add(abstractBox);
        panel2.Controls.Add(layerTree);
        panel2.Controls.Add(infoTree);
        panel2.Controls.Add(lblInfo);
        panel2.Location = new Point(676, 0);
        panel2.Name = "panel2";
        panel2.Size = new Size(654, 433);
        panel2.TabIndex = 10;
        // 
        // pnlWMTS
        // 
        pnlWMTS.Controls.Add(grpWMTSOptions);
        pnlWMTS.Location = new Point(2, 70);
        pnlWMTS.Margin = new Padding(2);
        pnlWMTS.Name = "pnlWMTS";
        pnlWMTS.Size = new Size(284, 262);
        pnlWMTS.TabIndex = 14;
        // 
        // grpWMTSOptions
        // 
        grpWMTSOptions.Controls.Add(chkIgnoreAxis);
        grpWMTSOptions.Controls.Add(cmbTileMatrixSet);
        grpWMTSOptions.Controls.Add(cmbFormat);
        grpWMTSOptions.Controls.Add(chkInvertAxis);
        grpWMTSOptions.Controls.Add(lblTileMatrixSet);
        grpWMTSOptions.Controls.Add(lblFormat);
        grpWMTSOptions.Location = new Point(0, 0);
        grpWMTSOptions.Name = "grpWMTSOptions";
        grpWMTSOptions.Size = new Size(284, 262);
        grpWMTSOptions.Style = GroupBoxStyle.Standard;
        grpWMTSOptions.TabIndex = 15;
        grpWMTSOptions.TabStop = false;
        grpWMTSOptions.Text = "Connection";
        // 
        // chkIgnoreAxis
        // 
        chkIgnoreAxis.AutoSize = true;
        chkIgnoreAxis.ButtonProperties.BorderOffset = 2;
        chkIgnoreAxis.Location = new Point(39, 103);
        chkIgnoreAxis.Margin = new Padding(3, 0, 3, 0);
        chkIgnoreAxis.Name = "chkIgnoreAxis";
        chkIgnoreAxis.Size = new Size(129, 17);
        chkIgnoreAxis.TabIndex = 19;
        chkIgnoreAxis.Text = "Ignore asix orientation";
        // 
        // cmbTileMatrixSet
        // 
        cmbTileMatrixSet.IsHighlighted(false);
        cmbTileMatrixSet.HighlightColor(Color.White);
        cmbTileMatrixSet.Caption(null);
        cmbTileMatrixSet.PopupWidth(138);
        cmbTileMatrixSet.IsActive(true);
        cmbTileMatrixSet.Location = new Point(132, 46);
        cmbTileMatrixSet.Name = "cmbTileMatrixSet";
        cmbTileMatrixSet.Size = new Size(138, 21);
        cmbTileMatrixSet.TabIndex = 17;
        // 
        // cmbFormat
        // 
        cmbFormat.IsHighlighted(false);
        cmbFormat.HighlightColor(Color.White);
        cmbFormat.Caption(null);
        cmbFormat.PopupWidth(138);
        cmbFormat.IsActive(true);
        cmbFormat.Location = new Point(132, 19);
        cmbFormat.Name = "cmbFormat";
        cmbFormat.Size = new Size(138, 21);
        cmbFormat.TabIndex = 16;
        // 
        // chkInvertAxis
        // 
        chkInvertAxis.AutoSize = true;
        chkInvertAxis.ButtonProperties.BorderOffset = 2;
        chkInvertAxis.Location = new Point(38, 82);
        chkInvertAxis.Margin = new Padding(3, 0, 3, 0);
        chkInvertAxis.Name = "chkInvertAxis";
        chkInvertAxis.Size = new Size(126, 17);
        chkInvertAxis.TabIndex = 18;
        chkInvertAxis.Text = "Invert asix orientation";
        // 
        // lblTileMatrixSet
        // 
        lblTileMatrixSet.AutoSize = true;
        lblTileMatrixSet.Location = new Point(6, 49);
        lblTileMatrixSet.Name = "lblTileMatrixSet";
        lblTileMatrixSet.Size = new Size(71, 13);
        lblTileMatrixSet.TabIndex = 107;
        lblTileMatrixSet.Text = "Tile matrix set";
        // 
        // lblFormat
        // 
        lblFormat.AutoSize = true;
        lblFormat.Location = new Point(36, 22);
        lblFormat.Name = "lblFormat";
        lblFormat.Size = new Size(42, 13);
        lblFormat.TabIndex = 105;
        lblFormat.Text = "Format:";
        // 
        // btnBack
        // 
        btnBack.Location = new Point(415, 408);
        btnBack.Name = "btnBack";
        btnBack.Size = new Size(75, 23);
        btnBack.TabIndex = 15;
        btnBack.Text = "Back";
        btnBack.UseVisualStyleBackColor = false;
        // 
        // FormWS
        // 
        AutoScaleDimensions = new SizeF(6f, 13f);
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = btnCancel;
        ClientSize = new Size(1188, 550);
        Controls.Add(panel2);
        Controls.Add(panel1);
        Name = "FormWS";
        ((ISupportInitialize)pictureBox1).EndInit();
        panel1.ResumeLayout(false);
        panel1.PerformLayout();
        grpConnection.ResumeLayout(false);
        grpConnection.PerformLayout();
        panel2.ResumeLayout(false);
        panel2.PerformLayout();
        pnlWMTS.ResumeLayout(false);
        grpWMTSOptions.ResumeLayout(false);
        grpWMTSOptions.PerformLayout();
        ResumeLayout(false);
    }
}

/*
 * Imports radar data through a two-step dialog from one of three sources: a repository tree of
 * station and product folders, a plain folder (optionally tar or gz archives filtered by product),
 * or a HAS order number fetched from an FTP host. The first page picks the source, and Next swaps
 * that source's panel and the import-mode options into place and resizes the form. Import checks
 * the inputs, stores the selection in fields, then starts a BackgroundWorker whose DoWork reads
 * the controls and calls the matching radarDataManager method. While it runs, the Import button's
 * text doubles as the state flag, so a second click requests cancellation; completion restores the
 * text and reloads the project file table.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using PCSWMM.Utility;

#pragma warning disable IDE0003 // Remove qualification

public class FormImportRadarFiles : Form
{
    /// <summary>
    /// Pixel offset used for label2's top; the same constant is also used as btnNext's tab index.
    /// </summary>
    private const int Spacing = 10;

    private FormMain formMain;

    /// <summary>
    /// Case-insensitive map from a display key "&lt;col 1&gt; &lt;col 2&gt; (&lt;CODE&gt;)" to the
    /// upper-cased code, built from FormOptions.string_9 in Load; LoadRepositoryTree keeps only
    /// subfolders whose name equals one of these keys.
    /// </summary>
    private Dictionary<string, string> radarStations;

    /// <summary>
    /// Product Code to product Name; the Names are the subfolder names looked for under each
    /// station folder.
    /// </summary>
    private Dictionary<string, string> productFolders;

    /// <summary>
    /// Acts as a case-insensitive set of importExtensions (values are empty) and is handed to
    /// ImportSelectedFolders.
    /// </summary>
    private Dictionary<string, string> fileExtensions;

    /// <summary>
    /// Checked product nodes gathered by ValidateRepositorySelection; each node's Tag holds its
    /// folder path. DoWork reads it on the worker thread.
    /// </summary>
    private List<TreeNode> selectedNodes;

    /// <summary>
    /// Product code to its index in lstProducts, rebuilt on each folder import that uses tar or gz
    /// archives.
    /// </summary>
    private Dictionary<string, int> selectedProducts;

    /// <summary>
    /// Panel now shown as the dialog's page; set to pnlFirstPage in Load and replaced by
    /// SwapControls. btnNext stacks the import options below it.
    /// </summary>
    private Panel currentPanel;

    private IContainer components;

    private Label label2;

    private CaptionTextBox txtLocation;

    private NButton btnBrowse;

    private NRadioButton optImportMissing;

    private NRadioButton optOverwriteExisting;

    private NRadioButton optReplaceAll;

    private NButton btnImport;

    private NButton btnCancel;

    private MultiSelectTreeView treeFolders;

    private Label lblDst;

    private CaptionTextBox txtDst;

    private Panel pnlFirstPage;

    private NRadioButton optRepository;

    private NRadioButton optHAS;

    private NRadioButton optFolder;

    private Panel pnlFolder;

    private Label label1;

    private CaptionTextBox txtFolder;

    private NButton btnBrowseFolder;

    private Panel pnlHAS;

    private Label label3;

    private CaptionTextBox txtHAS;

    private Panel pnlRepository;

    private NButton btnNext;

    private NCheckBox chkIncludeSubfolder;

    private NRichTextLabel lblInvertory;

    private BackgroundWorker backgroundWorker;

    private Label lblMsg;

    private Label label4;

    private CaptionTextBox txtFTP;

    private NCheckBox chkDebug;

    private NCheckBox chkTar;

    private Label lblSelect;

    private NListView lstProducts;

    private NCheckBox chkAll;

    private NCheckBox chkGz;

    /// <summary>
    /// btnImport_Click compares the button text with stopText and importText to choose between
    /// stopping and starting; any other text makes a click do nothing.
    /// </summary>
    private readonly string stopText = Localizer2.GetLocalizedName("7366");

    private readonly string importText = Localizer2.GetLocalizedName("7367");

    private readonly string[] importExtensions = new string[4]
    {
            ".dbf",
            ".shp",
            ".shx",
            ".txt"
    };

    public FormImportRadarFiles(FormMain mainForm)
    {
        selectedProducts = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
        // Owner is set before the controls are built so the dialog belongs to the main form from
        // the start.
        base.Owner = mainForm;
        formMain = mainForm;
        InitializeComponent();
        label2.Text = Localizer2.GetLocalizedString("7368");
        btnBrowse.Text = Localizer2.GetLocalizedString("19");
        optImportMissing.Text = Localizer2.GetLocalizedString("7369");
        optReplaceAll.Text = Localizer2.GetLocalizedString("7371");
        btnImport.Text = Localizer2.GetLocalizedName("7367");
        btnCancel.Text = Localizer2.GetLocalizedString("168");
        lblDst.Text = Localizer2.GetLocalizedString("7372");
        chkDebug.Text = Localizer2.GetLocalizedString("7373");
        optRepository.Text = Localizer2.GetLocalizedString("7374");
        optHAS.Text = Localizer2.GetLocalizedString("7375");
        optFolder.Text = Localizer2.GetLocalizedString("7376");
        label1.Text = Localizer2.GetLocalizedString("4982") + AppConstants.ColonSeparator();
        btnBrowseFolder.Text = Localizer2.GetLocalizedString("19");
        label4.Text = Localizer2.GetLocalizedString("7378");
        label3.Text = Localizer2.GetLocalizedString("7379");
        btnNext.Text = Localizer2.GetLocalizedString("7380");
        chkTar.Text = Localizer2.GetLocalizedString("7381");
        chkGz.Text = Localizer2.GetLocalizedString("10965");
        lblSelect.Text = Localizer2.GetLocalizedString("7382");
        Text = Localizer2.GetLocalizedString("7383");
        optOverwriteExisting.Text = Localizer2.GetLocalizedString("7370");
        chkIncludeSubfolder.Text = Localizer2.GetLocalizedString("7377");
        lblMsg.Text = string.Empty;
        // Shrinks the designer's 1337x555 client area to end 12px past btnCancel, so only the
        // first page shows; the other panels start outside the visible area until btnNext moves
        // them in.
        ClientSize = new Size(btnCancel.Bounds.Right + 12, btnCancel.Bounds.Bottom + 12);
        chkAll.Text = Localizer2.GetLocalizedString("2048");
        chkAll.CheckedChanged += chkAll_CheckedChanged;
        FormMain.ApplyButtonTheme(this);
        // If the localized HAS label is wide enough that its right edge plus 6px passes txtHAS,
        // both HAS text boxes move right to that x so they don't overlap the label.
        int textLeft = label3.Bounds.Right + 6;
        if (textLeft > txtHAS.Location.X)
        {
            AppHelpers.AlignControlsLeft(new Control[2]
            {
                txtHAS,
                txtFTP
            }, textLeft, false);
        }
    }
    private void chkAll_CheckedChanged(object sender, EventArgs e)
    {
        // Copies the All box's state to every product item.
        for (int i = 0; i < lstProducts.Items.Count; i++)
        {
            lstProducts.Items[i].Checked = chkAll.Checked;
        }
    }

    private void FormImportRadarFiles_Load(object sender, EventArgs e)
    {
        try
        {
            NUIManager.ApplyPalette(this);
            BackColor = NUIManager.Palette.Control;
            // Shows the manager's output root as the read-only destination.
            txtDst.Text = formMain.radarDataManager.OutputRootFolder;
            txtDst.BackColor = NUIManager.Palette.Control;
            AppHelpers.ResizeCheckAndRadioButtons(this);
            AppHelpers.ResizeCheckAndRadioButtons(pnlFirstPage);
            AppHelpers.ResizeCheckAndRadioButtons(pnlFolder);
            currentPanel = pnlFirstPage;
            lstProducts.Items.Clear();
            lstProducts.Columns.Clear();
            lstProducts.Columns.Add(Localizer2.GetLocalizedString("5437"));
            // Makes the single column nearly as wide as the list, 5px narrower.
            lstProducts.Columns[0].Width = lstProducts.Width - 5;
            int index = 0;
            while (index < RadarDataManager.GetRadarProducts().Length)
            {
                lstProducts.Items.Add(RadarDataManager.GetRadarProducts()[index].Name);
                // Only the first product and those after index 3 start checked; items 1 to 3 start
                // unchecked.
                if (index == 0 || index > 3)
                {
                    lstProducts.Items[index].Checked = true;
                }
                index++;
            }
            chkTar.Checked = false;
            chkTar.CheckedChanged += chkTar_CheckedChanged;
            // Calls the handler once directly so the product list, All box and its label start
            // disabled, since both archive boxes are unchecked; chkGz's handler would have the
            // same effect.
            chkTar_CheckedChanged(null, null);
            chkGz.Checked = false;
            chkGz.CheckedChanged += chkGz_CheckedChanged;
            fileExtensions = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            index = 0;
            while (index < importExtensions.Length)
            {
                fileExtensions.Add(importExtensions[index], "");
                index++;
            }
            radarStations = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            // FormOptions.string_9 is read as a two-dimensional table, one row per station, using
            // columns 0 to 2.
            int length = FormOptions.string_9.GetLength(0);
            index = 0;
            while (index < length)
            {
                string key;
                string value = FormOptions.string_9[index, 0].ToUpper();
                key = FormOptions.string_9[index, 1] + " " + FormOptions.string_9[index, 2] + " (" + value + ")";
                // Add throws on a duplicate key, which would land in the catch below and skip the
                // remaining setup steps.
                radarStations.Add(key, value);
                index++;
            }
            productFolders = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            index = 0;
            while (index < RadarDataManager.GetRadarProducts().Length)
            {
                productFolders.Add(RadarDataManager.GetRadarProducts()[index].Code, RadarDataManager.GetRadarProducts()[index].Name);
                index++;
            }
            // Hides the second-page controls until btnNext shows the ones that apply to the chosen
            // source.
            optImportMissing.Visible = false;
            optOverwriteExisting.Visible = false;
            optReplaceAll.Visible = false;
            pnlRepository.Visible = false;
            pnlHAS.Visible = false;
            pnlFolder.Visible = false;
            btnImport.Visible = false;
            txtFTP.Text = "ftp.ncei.noaa.gov";
        }
        catch (Exception ex)
        {
            // Exceptions are only written to the console; the dialog still opens.
            Console.Write(ex.ToString());
        }
    }

    private void chkGz_CheckedChanged(object sender, EventArgs e)
    {
        Label label = lblSelect;
        // The product list and its All box are only usable when either archive option is checked.
        bool flag = (lstProducts.Enabled = (chkAll.Enabled = chkGz.Checked || chkTar.Checked));
        label.Enabled = flag;
    }

    private void chkTar_CheckedChanged(object sender, EventArgs e)
    {
        Label label = lblSelect;
        bool flag = (lstProducts.Enabled = (chkAll.Enabled = chkGz.Checked || chkTar.Checked));
        label.Enabled = flag;
    }

    private void btnBrowse_Click(object sender, EventArgs e)
    {
        // Remembers the chosen repository folder in path slot 32; setting txtLocation's text also
        // triggers a tree reload.
        if (formMain.GetPOIStore().SelectFile(label2.Text, txtLocation, formMain.locationPaths.GetPath(32), this, null))
        {
            formMain.locationPaths.SetPath(32, txtLocation.Text);
        }
    }

    private void txtLocation_TextChanged(object sender, EventArgs e)
    {
        // Fires on every text change, so a path typed by hand is reloaded at each edit and partial
        // paths can show the missing-folder message.
        LoadRepositoryTree();
    }

    private void treeFolders_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
    {
        // Keeps the two-level checks consistent. Clicking a station copies its state to all its
        // products; checking a product checks its station, and unchecking the last checked product
        // unchecks the station. Example: a station with two products, both unchecked in turn, ends
        // unchecked after the second click.
        TreeNode node = e.Node;
        if (node.Level == 0)
        {
            foreach (TreeNode node2 in node.Nodes)
            {
                node2.Checked = node.Checked;
            }
            return;
        }
        if (node.Level != 1)
        {
            return;
        }
        if (node.Checked)
        {
            node.Parent.Checked = true;
        }
        bool noneChecked = true;
        foreach (TreeNode node3 in node.Parent.Nodes)
        {
            if (node3.Checked)
            {
                noneChecked = false;
                break;
            }
        }
        if (noneChecked)
        {
            node.Parent.Checked = false;
        }
    }

    private void LoadRepositoryTree()
    {
        // Cleared first so an invalid path leaves an empty tree, which ValidateRepositorySelection
        // rejects.
        treeFolders.Nodes.Clear();
        string folder = txtLocation.Text;
        string[] directories;
        if (!Directory.Exists(folder))
        {
            FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("986"), folder), MessageBoxIcon.Hand);
            return;
        }
        // Refuses the import destination as a source folder.
        if (AppHelpers.EqualsIgnoreCaseTrimmed(folder, formMain.radarDataManager.OutputRootFolder))
        {
            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("7384"), MessageBoxIcon.Hand);
            return;
        }
        directories = Directory.GetDirectories(folder);
        for (int i = 0; i < directories.Length; i++)
        {
            string fileName = Path.GetFileName(directories[i]);
            if (!radarStations.ContainsKey(fileName))
            {
                continue;
            }
            TreeNode treeNode = new TreeNode(fileName);
            foreach (string value in productFolders.Values)
            {
                // For each known product name, probes "<station folder>\<product name>" and adds a
                // child only if that folder exists.
                folder = directories[i] + "\\" + value;
                if (Directory.Exists(folder))
                {
                    TreeNode treeNode2 = new TreeNode(value);
                    // The full folder path is kept in Tag for the import step.
                    treeNode2.Tag = folder;
                    treeNode.Nodes.Add(treeNode2);
                }
            }
            // Stations with no product folders are left out of the tree.
            if (treeNode.Nodes.Count > 0)
            {
                treeFolders.Nodes.Add(treeNode);
            }
        }
        if (treeFolders.Nodes.Count == 0)
        {
            FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("7385"), txtLocation.Text), MessageBoxIcon.Hand);
        }
        else
        {
            treeFolders.ExpandAll();
        }
    }

    private void btnCancel_Click(object sender, EventArgs e)
    {
        Close();
    }

    private void btnImport_Click(object sender, EventArgs e)
    {
        if (btnImport.Text == stopText)
        {
            // Cancellation is requested on both the manager and the worker; DoWork never reads
            // CancellationPending, so the stop itself depends on the manager honoring
            // RequestCancel.
            formMain.radarDataManager.RequestCancel();
            formMain.ShowRadarWait(Localizer2.GetLocalizedString("7386"));
            backgroundWorker.CancelAsync();
            return;
        }
        if (!(btnImport.Text == importText))
        {
            return;
        }
        formMain.Focus();
        if (optRepository.Checked)
        {
            if (!ValidateRepositorySelection())
            {
                return;
            }
            // The button text switches to stopText only after the worker has started, so the next
            // click becomes a stop request.
            backgroundWorker.RunWorkerAsync();
            btnImport.Text = stopText;
        }
        else if (optFolder.Checked)
        {
            if (string.IsNullOrEmpty(txtFolder.Text))
            {
                FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("190"), MessageBoxIcon.Hand);
                txtFolder.Focus();
                return;
            }
            if (!Directory.Exists(txtFolder.Text))
            {
                FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("986"), txtFolder.Text), MessageBoxIcon.Hand);
                txtFolder.Focus();
                return;
            }
            // A product filter is only built for archive imports; the index i matches
            // GetRadarProducts because Load filled lstProducts in that same order.
            if (chkTar.Checked || chkGz.Checked)
            {
                selectedProducts.Clear();
                for (int i = 0; i < lstProducts.Items.Count; i++)
                {
                    if (lstProducts.Items[i].Checked)
                    {
                        // Add throws if two products share a code, since the dictionary ignores
                        // case.
                        selectedProducts.Add(RadarDataManager.GetRadarProducts()[i].Code, i);
                    }
                }
                if (selectedProducts.Count == 0)
                {
                    FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("5435"), MessageBoxIcon.Hand);
                    return;
                }
            }
            backgroundWorker.RunWorkerAsync();
            btnImport.Text = stopText;
        }
        else if (optHAS.Checked)
        {
            // Only emptiness is checked for the order number; the FTP host text is passed on as
            // typed.
            if (string.IsNullOrEmpty(txtHAS.Text))
            {
                FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("7387"), MessageBoxIcon.Hand);
                txtHAS.Focus();
            }
            else
            {
                backgroundWorker.RunWorkerAsync();
                btnImport.Text = stopText;
            }
        }
    }

    private bool ValidateRepositorySelection()
    {
        if (treeFolders.Nodes.Count == 0)
        {
            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("7388"), MessageBoxIcon.Hand);
            return false;
        }
        selectedNodes = new List<TreeNode>();
        // Only checked product nodes count; a station's own check box is never read here.
        foreach (TreeNode node in treeFolders.Nodes)
        {
            foreach (TreeNode node2 in node.Nodes)
            {
                if (node2.Checked)
                {
                    selectedNodes.Add(node2);
                }
            }
        }
        if (selectedNodes.Count == 0)
        {
            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("7389"), MessageBoxIcon.Hand);
            return false;
        }
        // Overwrite and replace-all each ask for confirmation, and answering No cancels the
        // import.
        if (optOverwriteExisting.Checked && FormMessage.ShowTextWithKindAndIcon(Localizer2.GetLocalizedString("7390") + Localizer2.GetLocalizedString("7391"), MessageButtons.YesNo, MessageBoxIcon.Question) == DlgResult.No)
        {
            return false;
        }
        if (optReplaceAll.Checked && FormMessage.ShowTextWithKindAndIcon(Localizer2.GetLocalizedString("7392") + Localizer2.GetLocalizedString("7391"), MessageButtons.YesNo, MessageBoxIcon.Question) == DlgResult.No)
        {
            return false;
        }
        return true;
    }

    private void SwapControls(Control hiddenControl, Control shownControl)
    {
        // Swaps the two controls' positions so the shown one takes the hidden one's place.
        // Example: pnlFolder (725,20) and pnlFirstPage (24,40) trade places, so pnlFolder appears
        // at (24,40); btnImport likewise takes btnNext's spot at (328,154).
        Point location = hiddenControl.Location;
        hiddenControl.Location = shownControl.Location;
        shownControl.Location = location;
        if (shownControl is Panel panel)
        {
            currentPanel = panel;
        }
        hiddenControl.Visible = false;
        shownControl.Visible = true;
    }

    private void btnNext_Click(object sender, EventArgs e)
    {
        // currentPanel is null only until Load has run.
        if (currentPanel == null)
        {
            return;
        }
        // The Next/Import swap happens first and is undone below if no source option is checked.
        SwapControls(btnNext, btnImport);
        if (optRepository.Checked)
        {
            SwapControls(pnlFirstPage, pnlRepository);
            txtLocation.Focus();
        }
        else if (optFolder.Checked)
        {
            SwapControls(pnlFirstPage, pnlFolder);
            txtFolder.Focus();
        }
        else
        {
            if (!optHAS.Checked)
            {
                SwapControls(btnNext, btnImport);
                return;
            }
            SwapControls(pnlFirstPage, pnlHAS);
            txtHAS.Focus();
            if (formMain.radarDataManager.StationId == "KCMH")
            {
                txtFTP.Text = "ftp.ncei.noaa.gov";
            }
        }
        // Stacks the options below the current panel with 10px gaps. Example with 21px radio
        // buttons and pnlRepository at y=40, height 193: options at 243, 274 and 305, then the
        // buttons at 336.
        optImportMissing.Visible = true;
        optOverwriteExisting.Visible = true;
        optReplaceAll.Visible = true;
        int x = currentPanel.Location.X;
        int y = currentPanel.Location.Y;
        y = y + currentPanel.Height + 10;
        optImportMissing.Location = new Point(x, y);
        y = y + optImportMissing.Height + 10;
        optOverwriteExisting.Location = new Point(x, y);
        if (optRepository.Checked)
        {
            y = y + optOverwriteExisting.Height + 10;
            optReplaceAll.Location = new Point(x, y);
        }
        else
        {
            // Replace-all applies only to repository imports, so for other sources it is unchecked
            // and hidden.
            optReplaceAll.Checked = false;
            optReplaceAll.Visible = false;
        }
        // The button row's step reuses optOverwriteExisting's height as the last row's height.
        y = y + optOverwriteExisting.Height + 10;
        btnImport.Location = new Point(btnImport.Location.X, y);
        btnCancel.Location = new Point(btnCancel.Location.X, y);
        lblMsg.Location = new Point(lblMsg.Location.X, y);
        // Height - ClientSize.Height is the border and title size, so the client area ends 20px
        // below the Cancel button.
        Height = y + btnCancel.Height + 20 + Height - ClientSize.Height;
    }

    private void btnBrowseFolder_Click(object sender, EventArgs e)
    {
        // Remembers the chosen source folder in path slot 31.
        if (formMain.GetPOIStore().SelectFile(label1.Text, txtFolder, formMain.locationPaths.GetPath(31), this, null))
        {
            formMain.locationPaths.SetPath(31, txtFolder.Text);
        }
    }

    private void lblInvertory_Click(object sender, EventArgs e)
    {
        // Opens the data-inventory help page without blocking the dialog.
        AppHelpers.OpenFileInBackground("https://www.vendor.example/PCSWMMredirect.aspx?item=NEXRAD");
    }

    private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
    {
        // Runs on the worker thread but reads the controls' Checked and Text values directly. When
        // both archive boxes are checked, gz wins; the last argument is true for gz and false for
        // tar.
        if (optFolder.Checked)
        {
            if (chkGz.Checked)
            {
                formMain.radarDataManager.ImportRadarFiles(selectedProducts, txtFolder.Text, optOverwriteExisting.Checked, chkIncludeSubfolder.Checked, true);
            }
            else if (chkTar.Checked)
            {
                formMain.radarDataManager.ImportRadarFiles(selectedProducts, txtFolder.Text, optOverwriteExisting.Checked, chkIncludeSubfolder.Checked, false);
            }
            else
            {
                formMain.radarDataManager.ImportRadarFolder(txtFolder.Text, optOverwriteExisting.Checked, chkIncludeSubfolder.Checked, chkDebug.Checked);
            }
        }
        else
        {
            if (optHAS.Checked)
            {
                formMain.radarDataManager.DownloadHasProducts(txtHAS.Text, txtFTP.Text, optOverwriteExisting.Checked, chkDebug.Checked);
                return;
            }
            if (optRepository.Checked)
            {
                // Only the repository import receives this form, the extension set and the checked
                // nodes; replace-all and import-missing flags come from the radio buttons.
                formMain.radarDataManager.ImportSelectedFolders(this, fileExtensions, selectedNodes, txtLocation.Text, optReplaceAll.Checked, optImportMissing.Checked);
            }
        }
    }

    /// <summary>
    /// Runs on the UI thread after DoWork ends, whether finished, cancelled or failed; the wait
    /// display is hidden for every source, matching where it was shown on Stop.
    /// </summary>
    private void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
        // Restores importText so the next click starts a new import.
        btnImport.Text = importText;
        formMain.HideRadarWait();
        // The file table is reloaded whether the run finished, was cancelled or failed.
        formMain.ProjectCtrl.FillFileTable(formMain.radarDataManager.LoadTable(), true);
    }

    private void FormImportRadarFiles_FormClosing(object sender, FormClosingEventArgs e)
    {
        // Closing during a run asks first. Yes requests cancellation and lets the form close
        // without waiting for the worker; No keeps the dialog open.
        if (backgroundWorker.IsBusy)
        {
            if (FormMessage.ShowTextWithKindAndIcon(Localizer2.GetLocalizedString("7393"), MessageButtons.YesNo, MessageBoxIcon.Question) == DlgResult.Yes)
            {
                formMain.radarDataManager.RequestCancel();
                backgroundWorker.CancelAsync();
            }
            else
            {
                e.Cancel = true;
            }
        }
    }

    public void SetStatusMessage(string message)
    {
        // Invoke runs the update on the UI thread and blocks the calling worker thread until the
        // label is set.
        if (InvokeRequired)
        {
            StatusUpdateHandler method = UpdateStatusLabel;
            Invoke(method, message);
        }
        else
        {
            UpdateStatusLabel(message);
        }
    }

    private void UpdateStatusLabel(string message)
    {
        lblMsg.Text = message;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        ComponentResourceManager resources = new ComponentResourceManager(typeof(FormImportRadarFiles));
        label2 = new Label();
        txtLocation = new CaptionTextBox();
        btnBrowse = new NButton();
        optImportMissing = new NRadioButton();
        optOverwriteExisting = new NRadioButton();
        optReplaceAll = new NRadioButton();
        btnImport = new NButton();
        btnCancel = new NButton();
        treeFolders = new MultiSelectTreeView();
        lblDst = new Label();
        txtDst = new CaptionTextBox();
        pnlFirstPage = new Panel();
        chkDebug = new NCheckBox();
        optRepository = new NRadioButton();
        optHAS = new NRadioButton();
        optFolder = new NRadioButton();
        pnlFolder = new Panel();
        chkAll = new NCheckBox();
        lblSelect = new Label();
        lstProducts = new NListView();
        chkTar = new NCheckBox();
        chkIncludeSubfolder = new NCheckBox();
        label1 = new Label();
        txtFolder = new CaptionTextBox();
        btnBrowseFolder = new NButton();
        pnlHAS = new Panel();
        label4 = new Label();
        txtFTP = new CaptionTextBox();
        lblInvertory = new NRichTextLabel();
        label3 = new Label();
        txtHAS = new CaptionTextBox();
        pnlRepository = new Panel();
        btnNext = new NButton();
        backgroundWorker = new BackgroundWorker();
        lblMsg = new Label();
        chkGz = new NCheckBox();
        pnlFirstPage.SuspendLayout();
        pnlFolder.SuspendLayout();
        pnlHAS.SuspendLayout();
        ((ISupportInitialize)lblInvertory).BeginInit();
        pnlRepository.SuspendLayout();
        SuspendLayout();
        // 
        // label2
        // 
        label2.AutoSize = true;
        label2.Location = new Point(9, Spacing);
        label2.Name = "label2";
        label2.Size = new Size(134, 13);
        label2.TabIndex = 64;
        label2.Text = "Import from data repository:";
        // 
        // txtLocation
        // 
        txtLocation.Caption = null;
        txtLocation.SetPasteFilterEnabled(false);
        txtLocation.Location = new Point(12, 26);
        txtLocation.Name = "txtLocation";
        txtLocation.Size = new Size(350, 18);
        txtLocation.TabIndex = 1;
        txtLocation.TextChanged += txtLocation_TextChanged;
        // 
        // btnBrowse
        // 
        btnBrowse.Location = new Point(371, 24);
        btnBrowse.Name = "btnBrowse";
        btnBrowse.Size = new Size(75, 23);
        btnBrowse.TabIndex = 2;
        btnBrowse.Text = "&Browse...";
        btnBrowse.UseVisualStyleBackColor = false;
        btnBrowse.Click += btnBrowse_Click;
        // 
        // optImportMissing
        // 
        optImportMissing.ButtonProperties.BorderOffset = 2;
        optImportMissing.Checked = true;
        optImportMissing.Location = new Point(24, 255);
        optImportMissing.Name = "optImportMissing";
        optImportMissing.Size = new Size(178, 21);
        optImportMissing.TabIndex = 5;
        optImportMissing.TabStop = true;
        optImportMissing.Text = "Import missing data only";
        // 
        // optOverwriteExisting
        // 
        optOverwriteExisting.ButtonProperties.BorderOffset = 2;
        optOverwriteExisting.Location = new Point(24, 282);
        optOverwriteExisting.Name = "optOverwriteExisting";
        optOverwriteExisting.Size = new Size(178, 21);
        optOverwriteExisting.TabIndex = 6;
        optOverwriteExisting.Text = "Overwrite existing data";
        // 
        // optReplaceAll
        // 
        optReplaceAll.ButtonProperties.BorderOffset = 2;
        optReplaceAll.Location = new Point(24, 309);
        optReplaceAll.Name = "optReplaceAll";
        optReplaceAll.Size = new Size(178, 21);
        optReplaceAll.TabIndex = 7;
        optReplaceAll.Text = "Replace all data";
        // 
        // btnImport
        // 
        btnImport.Location = new Point(24, 500);
        btnImport.Name = "btnImport";
        btnImport.Size = new Size(75, 23);
        btnImport.TabIndex = 11;
        btnImport.Text = "&Import";
        btnImport.UseVisualStyleBackColor = false;
        btnImport.Click += btnImport_Click;
        // 
        // btnCancel
        // 
        btnCancel.DialogResult = DialogResult.Cancel;
        btnCancel.Location = new Point(409, 154);
        btnCancel.Name = "btnCancel";
        btnCancel.Size = new Size(75, 23);
        btnCancel.TabIndex = 12;
        btnCancel.Text = "&Close";
        btnCancel.UseVisualStyleBackColor = false;
        btnCancel.Click += btnCancel_Click;
        // 
        // treeFolders
        // 
        treeFolders.BorderStyle = BorderStyle.None;
        treeFolders.CheckBoxes = true;
        treeFolders.LineColor = Color.FromArgb(127, 127, 127);
        treeFolders.Location = new Point(12, 53);
        treeFolders.SetMultiSelect(false);
        treeFolders.Name = "ntv";
        treeFolders.Size = new Size(434, 137);
        treeFolders.TabIndex = 3;
        treeFolders.NodeMouseClick += treeFolders_NodeMouseClick;
        // 
        // lblDst
        // 
        lblDst.AutoSize = true;
        lblDst.Location = new Point(21, 20);
        lblDst.Name = "lblDst";
        lblDst.Size = new Size(54, 13);
        lblDst.TabIndex = 113;
        lblDst.Text = "Import to: ";
        // 
        // txtDst
        // 
        txtDst.Border.Style = BorderStyle3D.Flat;
        txtDst.Caption = null;
        txtDst.SetPasteFilterEnabled(false);
        txtDst.Location = new Point(72, 20);
        txtDst.Name = "txtDst";
        txtDst.ReadOnly = true;
        txtDst.Size = new Size(386, 14);
        txtDst.TabIndex = 4;
        txtDst.TabStop = false;
        // 
        // pnlFirstPage
        // 
        pnlFirstPage.Controls.Add(chkDebug);
        pnlFirstPage.Controls.Add(optRepository);
        pnlFirstPage.Controls.Add(optHAS);
        pnlFirstPage.Controls.Add(optFolder);
        pnlFirstPage.Location = new Point(24, 40);
        pnlFirstPage.Name = "pnlFirstPage";
        pnlFirstPage.Size = new Size(460, 106);
        pnlFirstPage.TabIndex = 114;
        // 
        // chkDebug
        // 
        chkDebug.ButtonProperties.BorderOffset = 2;
        chkDebug.Location = new Point(33, 84);
        chkDebug.Name = "chkDebug";
        chkDebug.Size = new Size(172, 19);
        chkDebug.TabIndex = 115;
        chkDebug.Text = "Debug";
        // 
        // optRepository
        // 
        optRepository.ButtonProperties.BorderOffset = 2;
        optRepository.Checked = true;
        optRepository.Location = new Point(33, 6);
        optRepository.Name = "optRepository";
        optRepository.Size = new Size(215, 20);
        optRepository.TabIndex = 1;
        optRepository.TabStop = true;
        optRepository.Text = "From PCSWMM data repository";
        optRepository.UseVisualStyleBackColor = true;
        // 
        // optHAS
        // 
        optHAS.ButtonProperties.BorderOffset = 2;
        optHAS.Location = new Point(33, 58);
        optHAS.Name = "optHAS";
        optHAS.Size = new Size(215, 20);
        optHAS.TabIndex = 3;
        optHAS.Text = "From NEXRAD HAS request";
        optHAS.UseVisualStyleBackColor = true;
        // 
        // optFolder
        // 
        optFolder.ButtonProperties.BorderOffset = 2;
        optFolder.Location = new Point(33, 32);
        optFolder.Name = "optFolder";
        optFolder.Size = new Size(152, 20);
        optFolder.TabIndex = 2;
        optFolder.Text = "From folder";
        optFolder.UseVisualStyleBackColor = true;
        // 
        // pnlFolder
        // 
        pnlFolder.Controls.Add(chkGz);
        pnlFolder.Controls.Add(chkAll);
        pnlFolder.Controls.Add(lblSelect);
        pnlFolder.Controls.Add(lstProducts);
        pnlFolder.Controls.Add(chkTar);
        pnlFolder.Controls.Add(chkIncludeSubfolder);
        pnlFolder.Controls.Add(label1);
        pnlFolder.Controls.Add(txtFolder);
        pnlFolder.Controls.Add(btnBrowseFolder);
        pnlFolder.Location = new Point(725, 20);
        pnlFolder.Name = "pnlFolder";
        pnlFolder.Size = new Size(460, 387);
        pnlFolder.TabIndex = 115;
        // 
        // chkAll
        // 
        chkAll.ButtonProperties.BorderOffset = 2;
        chkAll.Location = new Point(37, 358);
        chkAll.Name = "chkAll";
        chkAll.Size = new Size(172, 17);
        chkAll.TabIndex = 118;
        chkAll.Text = "All";
        // 
        // lblSelect
        // 
        lblSelect.AutoSize = true;
        lblSelect.Location = new Point(34, 141);
        lblSelect.Name = "lblSelect";
        lblSelect.Size = new Size(106, 13);
        lblSelect.TabIndex = 117;
        lblSelect.Text = "Select radar product:";
        // 
        // lstProducts
        // 
        lstProducts.AlternateRowColorBackColor = Color.Empty;
        lstProducts.BackColor = Color.FromArgb(245, 245, 245);
        lstProducts.CheckBoxes = true;
        lstProducts.ForeColor = Color.FromArgb(0, 0, 0);
        lstProducts.HideSelection = false;
        lstProducts.Location = new Point(37, 157);
        lstProducts.Name = "lstProducts";
        lstProducts.Size = new Size(384, 195);
        lstProducts.TabIndex = 116;
        lstProducts.UseCompatibleStateImageBehavior = false;
        lstProducts.View = View.Details;
        // 
        // chkTar
        // 
        chkTar.ButtonProperties.BorderOffset = 2;
        chkTar.Location = new Point(12, 95);
        chkTar.Name = "chkTar";
        chkTar.Size = new Size(172, 17);
        chkTar.TabIndex = 4;
        chkTar.Text = "Import from tar files";
        // 
        // chkIncludeSubfolder
        // 
        chkIncludeSubfolder.ButtonProperties.BorderOffset = 2;
        chkIncludeSubfolder.Location = new Point(12, 72);
        chkIncludeSubfolder.Name = "chkIncludeSubfolder";
        chkIncludeSubfolder.Size = new Size(172, 17);
        chkIncludeSubfolder.TabIndex = 3;
        chkIncludeSubfolder.Text = "Include sub folders";
        // 
        // label1
        // 
        label1.AutoSize = true;
        label1.Location = new Point(9, 14);
        label1.Name = "label1";
        label1.Size = new Size(51, 13);
        label1.TabIndex = 114;
        label1.Text = "Location:";
        // 
        // txtFolder
        // 
        txtFolder.Caption = null;
        txtFolder.SetPasteFilterEnabled(false);
        txtFolder.Location = new Point(12, 34);
        txtFolder.Name = "txtFolder";
        txtFolder.Size = new Size(350, 18);
        txtFolder.TabIndex = 1;
        // 
        // btnBrowseFolder
        // 
        btnBrowseFolder.Location = new Point(371, 32);
        btnBrowseFolder.Name = "btnBrowseFolder";
        btnBrowseFolder.Size = new Size(75, 23);
        btnBrowseFolder.TabIndex = 2;
        btnBrowseFolder.Text = "&Browse...";
        btnBrowseFolder.UseVisualStyleBackColor = false;
        btnBrowseFolder.Click += btnBrowseFolder_Click;
        // 
        // pnlHAS
        // 
        pnlHAS.Controls.Add(label4);
        pnlHAS.Controls.Add(txtFTP);
        pnlHAS.Controls.Add(lblInvertory);
        pnlHAS.Controls.Add(label3);
        pnlHAS.Controls.Add(txtHAS);
        pnlHAS.Location = new Point(244, 208);
        pnlHAS.Name = "pnlHAS";
        pnlHAS.Size = new Size(460, 104);
        pnlHAS.TabIndex = 116;
        // 
        // label4
        // 
        label4.AutoSize = true;
        label4.Location = new Point(9, 46);
        label4.Name = "label4";
        label4.Size = new Size(62, 13);
        label4.TabIndex = 118;
        label4.Text = "FTP server:";
        // 
        // txtFTP
        // 
        txtFTP.Caption = null;
        txtFTP.SetPasteFilterEnabled(false);
        txtFTP.Location = new Point(115, 45);
        txtFTP.Name = "txtFTP";
        txtFTP.Size = new Size(138, 18);
        txtFTP.TabIndex = 117;
        // 
        // lblInvertory
        // 
        lblInvertory.FillInfo.Draw = false;
        lblInvertory.Location = new Point(12, 69);
        lblInvertory.Name = "lblInvertory";
        lblInvertory.ShadowInfo.Draw = false;
        lblInvertory.Size = new Size(191, 23);
        lblInvertory.StrokeInfo.Draw = false;
        lblInvertory.TabIndex = 2;
        lblInvertory.TabStop = false;
        lblInvertory.Text = "<a href=\"blank\">NEXRAD Data Inventory Search</a>";
        lblInvertory.Click += lblInvertory_Click;
        // 
        // label3
        // 
        label3.AutoSize = true;
        label3.Location = new Point(9, 17);
        label3.Name = "label3";
        label3.Size = new Size(97, 13);
        label3.TabIndex = 116;
        label3.Text = "HAS order number:";
        // 
        // txtHAS
        // 
        txtHAS.Caption = null;
        txtHAS.SetPasteFilterEnabled(false);
        txtHAS.Location = new Point(115, 16);
        txtHAS.Name = "txtHAS";
        txtHAS.Size = new Size(138, 18);
        txtHAS.TabIndex = 1;
        // 
        // pnlRepository
        // 
        pnlRepository.Controls.Add(label2);
        pnlRepository.Controls.Add(btnBrowse);
        pnlRepository.Controls.Add(txtLocation);
        pnlRepository.Controls.Add(treeFolders);
        pnlRepository.Location = new Point(244, 336);
        pnlRepository.Name = "pnlRepository";
        pnlRepository.Size = new Size(460, 193);
        pnlRepository.TabIndex = 117;
        // 
        // btnNext
        // 
        btnNext.Location = new Point(328, 154);
        btnNext.Name = "btnNext";
        btnNext.Size = new Size(75, 23);
        btnNext.TabIndex = Spacing;
        btnNext.Text = "&Next";
        btnNext.UseVisualStyleBackColor = false;
        btnNext.Click += btnNext_Click;
        // 
        // backgroundWorker
        // 
        backgroundWorker.WorkerSupportsCancellation = true;
        backgroundWorker.DoWork += backgroundWorker_DoWork;
        backgroundWorker.RunWorkerCompleted += backgroundWorker_RunWorkerCompleted;
        // 
        // lblMsg
        // 
        lblMsg.AutoSize = true;
        lblMsg.Location = new Point(24, 333);
        lblMsg.Name = "lblMsg";
        lblMsg.Size = new Size(49, 13);
        lblMsg.TabIndex = 116;
        lblMsg.Text = "message";
        // 
        // chkGz
        // 
        chkGz.ButtonProperties.BorderOffset = 2;
        chkGz.Location = new Point(12, 118);
        chkGz.Name = "chkGz";
        chkGz.Size = new Size(172, 17);
        chkGz.TabIndex = 5;
        chkGz.Text = "Import from gz files";
        // 
        // FormImportRadarFiles
        // 
        AutoScaleDimensions = new SizeF(6f, 13f);
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = btnCancel;
        ClientSize = new Size(1337, 555);
        Controls.Add(optImportMissing);
        Controls.Add(lblMsg);
        Controls.Add(optOverwriteExisting);
        Controls.Add(btnNext);
        Controls.Add(optReplaceAll);
        Controls.Add(pnlRepository);
        Controls.Add(pnlHAS);
        Controls.Add(pnlFolder);
        Controls.Add(pnlFirstPage);
        Controls.Add(txtDst);
        Controls.Add(lblDst);
        Controls.Add(btnCancel);
        Controls.Add(btnImport);
        FormBorderStyle = FormBorderStyle.Fixed3D;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "FormImportRadarFiles";
        ShowIcon = false;
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterScreen;
        Text = "Import Radar Files";
        FormClosing += FormImportRadarFiles_FormClosing;
        Load += FormImportRadarFiles_Load;
        pnlFirstPage.ResumeLayout(false);
        pnlFolder.ResumeLayout(false);
        pnlFolder.PerformLayout();
        pnlHAS.ResumeLayout(false);
        pnlHAS.PerformLayout();
        ((ISupportInitialize)lblInvertory).EndInit();
        pnlRepository.ResumeLayout(false);
        pnlRepository.PerformLayout();
        ResumeLayout(false);
        PerformLayout();
    }

    /// <summary>
    /// Signature used by SetStatusMessage to marshal UpdateStatusLabel through Invoke.
    /// </summary>
    private delegate void StatusUpdateHandler(string message);
}

/*
 * Shows a popup of recently opened map layers, read from the "Recent Layers" registry values, as
 * thumbnail galleries on four tabs (All, Raster, Vector, Project), and opens, removes or creates
 * layers through the main form. The entries list holds every LayerEntry. Each tab keeps an
 * ascending list of entry indices, and each gallery item's label Tag holds its entry index, so
 * item i of a gallery matches position i of that tab's list. The constructor builds the controls
 * with isLoading set. RefreshLayers must then fill entries, the lists and the galleries, and start
 * a background worker that appends project layers and loads thumbnails. The worker pushes the
 * first visible thumbnails through Invoke and applies the rest when it completes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Nevron.GraphicsCore;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using PCSWMM.Utility;

#pragma warning disable 162, 219, 414, 649, 1591, 1690, 1718

public partial class FormOpenLayer : MyPopup
{
    /// <summary>
    /// Main form that owns the project layer list gclass1_0.list_1, the remembered tab index and
    /// the map viewer; most toolbar actions are handed to it.
    /// </summary>
    private FormMain formMain;
    /// <summary>
    /// True from construction until RefreshLayers finishes. While it is set,
    /// tabControl_SelectedTabChanged does nothing, so choosing the start tab in the constructor
    /// neither saves the tab index nor touches galleries that have no items yet.
    /// </summary>
    private bool isLoading;
    /// <summary>
    /// Every listed layer. The index lists and gallery item tags point into it by position, so
    /// removing from it requires ShiftIndices on each list.
    /// </summary>
    private List<LayerEntry> entries;
    /// <summary>
    /// Entry indices shown on the All tab, kept ascending; position i here is item i in allGallery.
    /// The three lists below follow the same rule for their tabs.
    /// </summary>
    private List<int> allIndices;
    /// <summary>
    /// Entries whose IsVector is false after Refresh.
    /// </summary>
    private List<int> rasterIndices;
    private List<int> vectorIndices;
    /// <summary>
    /// Entries whose Source is in the main form's project layer list, plus those appended by
    /// AddProjectLayers.
    /// </summary>
    private List<int> projectIndices;
    /// <summary>
    /// Loads thumbnails off the UI thread once RefreshLayers has built the lists; its results are
    /// applied in thumbnailWorker_RunWorkerCompleted.
    /// </summary>
    private BackgroundWorker thumbnailWorker;
    /// <summary>
    /// Icon shared by all instances, filled lazily by RasterLayerIcon; vectorIcon below works the
    /// same way for VectorLayerIcon.
    /// </summary>
    private static Image rasterIcon;
    private static Image vectorIcon;
    private NGalleryPanel projectGallery;
    private NGalleryPanel allGallery;
    private NGalleryPanel vectorGallery;
    private NGalleryPanel rasterGallery;
    private StyledToolbar toolbar;
    private NCommand pageCommandTwo;
    private NCommand pageCommandThree;
    private NCommand editShapeCommand;
    private NCommand flagCommand;
    private NCommand zoomInCommand;
    private NCommand zoomOutCommand;
    private NCommand fitCommand;
    private NCommand clearSelectionCommand;
    private NCommand selectAllCommand;
    private IContainer components;
    private NButton btnOpenLayer;
    private Control4 tabControl;
    private NTabPage ntpProject;
    private NTabPage ntpAll;
    private NTabPage ntpVector;
    private NTabPage ntpRaster;
    private Label lblWait;
    private NButton btnClose;

    /// <summary>
    /// Returns the shared raster icon. It clones the icon from resources on first use, or again
    /// when the cached copy no longer reports a usable size, for example after it was disposed.
    /// </summary>
    internal static Image RasterLayerIcon()
    {
        if (!IsImageValid(rasterIcon))
        {
            rasterIcon = (Image)global::PCSWMM.Properties.Resources.RasterLayer.Clone();
        }
        return rasterIcon;
    }

    internal static Image VectorLayerIcon()
    {
        if (!IsImageValid(vectorIcon))
        {
            vectorIcon = (Image)global::PCSWMM.Properties.Resources.VectorLayer.Clone();
        }
        return vectorIcon;
    }

    /// <summary>
    /// Treats null, a zero width or height, and any exception while reading the size as invalid.
    /// Reading the size of a disposed GDI+ Image throws, so a disposed icon counts as invalid here.
    /// </summary>
    internal static bool IsImageValid(Image image)
    {
        try
        {
            if (image == null)
                return false;
            return image.Width != 0 && image.Height != 0;
        }
        catch
        {
        }
        return false;
    }

    /// <summary>
    /// Order matters here. isLoading is set before the tab selection below raises
    /// SelectedTabChanged. OnPopupShown sets btnOpenLayer.Text before CreateToolbar copies it. The
    /// galleries exist before any tab is selected. The list itself is filled later by
    /// RefreshLayers.
    /// </summary>
    public FormOpenLayer(FormMain owner)
    {
        isLoading = true;
        HelpIndex = 204;
        formMain = owner;
        InitializeComponent();
        OnPopupShown();
        // The designer hides this button; it is made visible only here.
        btnOpenLayer.Visible = true;
        CreateToolbar();
        NUIManager.ApplyPalette(this);
        BackColor = NUIManager.Palette.Control;
        // Replaces the designer order, so tab indices 0 to 3 are All, Raster, Vector and Project;
        // this is the range lastOpenLayerTab is checked against below.
        tabControl.TabPages.Clear();
        this.tabControl.TabPages.AddRange(new NTabPage[4] { this.ntpAll, this.ntpRaster, this.ntpVector, this.ntpProject });
        this.tabControl.SelectedTabChanged += this.tabControl_SelectedTabChanged;
        this.tabControl.SetRendererFlag(true);
        this.allGallery = this.CreateGalleryPanel(this.ntpAll);
        this.vectorGallery = this.CreateGalleryPanel(this.ntpVector);
        this.rasterGallery = this.CreateGalleryPanel(this.ntpRaster);
        this.projectGallery = this.CreateGalleryPanel(this.ntpProject);
        // Start tab: the tab saved on the last visit when it is 0 to 3, else Project when the
        // project has layers, else All. For example, a saved 3 reopens Project, and a saved -1
        // with two project layers also selects Project.
        if (formMain != null && formMain.lastOpenLayerTab >= 0 && formMain.lastOpenLayerTab < this.tabControl.TabPages.Count)
        {
            this.tabControl.SelectedIndex = formMain.lastOpenLayerTab;
        }
        else if (formMain != null && formMain.gclass1_0 != null && formMain.gclass1_0.list_1 != null && formMain.gclass1_0.list_1.Count > 0)
        {
            this.tabControl.SelectedTab = this.ntpProject;
        }
        else
        {
            this.tabControl.SelectedTab = this.ntpAll;
        }
        SizeChanged += FormOpenLayer_SizeChanged;
        // The worker is only set up here; RefreshLayers starts it once the entry lists exist.
        thumbnailWorker = new BackgroundWorker();
        thumbnailWorker.WorkerSupportsCancellation = true;
        thumbnailWorker.DoWork += thumbnailWorker_DoWork;
        thumbnailWorker.RunWorkerCompleted += thumbnailWorker_RunWorkerCompleted;
        // Only for Chinese, every toolbar tooltip is passed through TaskDialog.WrapWithFont.
        if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
        {
            for (int j = 0; j < toolbar.Commands.Count; j++)
            {
                toolbar.Commands[j].Properties.TooltipText = TaskDialog.WrapWithFont(toolbar.Commands[j].Properties.TooltipText);
            }
        }
        if (AppContext.MainForm != null)
        {
            FormMain.ApplyButtonTheme(this);
        }
    }

    /// <summary>
    /// Replaces the designer's default texts with localized strings; the constructor calls it
    /// before building the toolbar.
    /// </summary>
    protected override void OnPopupShown()
    {
        btnOpenLayer.Text = Localizer2.GetLocalizedString("218");
        Title = Localizer2.GetLocalizedString("7938");
        ntpProject.Text = Localizer2.GetLocalizedString("5630");
        ntpProject.ToolTipText = Localizer2.GetLocalizedString("7939");
        ntpAll.Text = Localizer2.GetLocalizedString("7940");
        ntpAll.ToolTipText = Localizer2.GetLocalizedString("7941");
        ntpVector.Text = Localizer2.GetLocalizedString("7942");
        ntpVector.ToolTipText = Localizer2.GetLocalizedString("7943");
        ntpRaster.Text = Localizer2.GetLocalizedString("7944");
        ntpRaster.ToolTipText = Localizer2.GetLocalizedString("7945");
        lblWait.Text = Localizer2.GetLocalizedString("7946");
        btnClose.Text = Localizer2.GetLocalizedString("168");
    }

    /// <summary>
    /// Adds commands in this order: a drop-down of new-layer commands, open files, file
    /// geodatabase, web service and remove. The toolbar is placed after all commands are added, so
    /// its final width right-aligns it with the tab control.
    /// </summary>
    private void CreateToolbar()
    {
        toolbar = new StyledToolbar();
        Controls.Add(toolbar);
        pageCommandTwo = new NCommand();
        pageCommandTwo.Properties.MenuOptions.Shadow = false;
        pageCommandTwo.Properties.Text = Localizer2.GetLocalizedString("220");
        pageCommandTwo.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources._16_addShape;
        pageCommandTwo.Properties.TooltipHeading = false;
        pageCommandTwo.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", this.pageCommandTwo.Properties.Text) + Localizer2.GetLocalizedString("8657");
        pageCommandTwo.Properties.DropDownBehavior = DropDownBehavior.DropDown;
        pageCommandTwo.Properties.ShowArrowStyle = ShowArrowStyle.Always;
        toolbar.Commands.Add(pageCommandTwo);
        CreateNewLayerCommands();
        pageCommandThree = new NCommand();
        pageCommandThree.Properties.MenuOptions.Shadow = false;
        pageCommandThree.Properties.Text = Localizer2.GetLocalizedString("218");
        pageCommandThree.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources._16_openProject;
        pageCommandThree.Properties.TooltipHeading = false;
        pageCommandThree.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", this.pageCommandThree.Properties.Text) + Localizer2.GetLocalizedString("8659");
        pageCommandThree.Click += this.pageCommandThree_Click;
        toolbar.Commands.Add(pageCommandThree);
        CreateFileGdbCommand();
        flagCommand = new NCommand();
        flagCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources._16_world;
        flagCommand.Properties.TooltipHeading = false;
        flagCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", Localizer2.GetLocalizedString("201")) + Localizer2.GetLocalizedString("8211");
        flagCommand.Click += this.flagCommand_Click;
        toolbar.Commands.Add(flagCommand);
        editShapeCommand = new NCommand();
        editShapeCommand.Properties.Text = Localizer2.GetLocalizedString("244");
        editShapeCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources._16_remove;
        editShapeCommand.Properties.TooltipHeading = false;
        editShapeCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", this.editShapeCommand.Properties.Text) + Localizer2.GetLocalizedString("8662");
        editShapeCommand.Click += this.editShapeCommand_Click;
        toolbar.Commands.Add(editShapeCommand);
        // The right edge sits 2 pixels past the tab control's right edge and 2 pixels above its
        // top, so the toolbar overlaps the tab strip.
        this.toolbar.Location = new Point(this.tabControl.Bounds.Right - this.toolbar.Width + 2, this.tabControl.Location.Y - 2);
        this.toolbar.BringToFront();
    }

    private NCommand CreateGeoPackageCommand()
    {
        NCommand nvCmdProv = new NCommand();
        nvCmdProv.Properties.Text = this.btnOpenLayer.Text;
        nvCmdProv.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources.geopkg16;
        nvCmdProv.Properties.TooltipHeading = false;
        nvCmdProv.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", nvCmdProv.Properties.Text) + Localizer2.GetLocalizedString("10160") + AppConstants.SentenceEnd();
        nvCmdProv.Click += this.GeoPackageCommand_Click;
        return nvCmdProv;
    }

    private void GeoPackageCommand_Click(object sender, CommandEventArgs e)
    {
        try
        {
            this.ClosePopup();
            new GpkgLayerImporter(null).BrowseAndImport();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Fills the drop-down of pageCommandTwo with commands that close the popup and create a
    /// polygon, point or patch layer, or open the grid form. The grid command starts a separate
    /// group.
    /// </summary>
    private void CreateNewLayerCommands()
    {
        zoomInCommand = new NCommand();
        string text = Localizer2.GetLocalizedString("6626");
        // Drops the last character of each localized text, when it has one.
        text = text.Substring(0, Math.Max(text.Length - 1, 0));
        zoomInCommand.Properties.Text = text;
        zoomInCommand.Click += new CommandEventHandler(zoomInCommand_Click);
        pageCommandTwo.Commands.Add(zoomInCommand);
        zoomOutCommand = new NCommand();
        text = Localizer2.GetLocalizedString("2216");
        text = text.Substring(0, Math.Max(text.Length - 1, 0));
        zoomOutCommand.Properties.Text = text;
        zoomOutCommand.Click += new CommandEventHandler(zoomOutCommand_Click);
        pageCommandTwo.Commands.Add(zoomOutCommand);
        fitCommand = new NCommand();
        text = Localizer2.GetLocalizedString("7233");
        text = text.Substring(0, Math.Max(text.Length - 1, 0));
        fitCommand.Properties.Text = text;
        fitCommand.Click += new CommandEventHandler(fitCommand_Click);
        pageCommandTwo.Commands.Add(fitCommand);
        clearSelectionCommand = new NCommand();
        clearSelectionCommand.Properties.BeginGroup = true;
        // The "..." shows that this command opens another window, FormCreateGrid.
        clearSelectionCommand.Properties.Text = Localizer2.GetLocalizedString("6015") + "...";
        clearSelectionCommand.Click += new CommandEventHandler(clearSelectionCommand_Click);
        pageCommandTwo.Commands.Add(clearSelectionCommand);
    }

    /// <summary>
    /// Adds a command with a grayscale icon that closes the popup and asks the main form to open a
    /// file geodatabase folder. Its text is copied from btnOpenLayer, so OnPopupShown must have run
    /// first.
    /// </summary>
    private void CreateFileGdbCommand()
    {
        selectAllCommand = new NCommand();
        selectAllCommand.Properties.Text = this.btnOpenLayer.Text;
        selectAllCommand.Properties.ImageInfo.Image = AppHelpers.ToGrayscaleBitmap(global::PCSWMM.Properties.Resources.openFGDB16);
        selectAllCommand.Properties.TooltipHeading = false;
        selectAllCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", this.selectAllCommand.Properties.Text) + Localizer2.GetLocalizedString("9559") + AppConstants.SentenceEnd();
        selectAllCommand.Click += this.selectAllCommand_Click;
        toolbar.Commands.Add(selectAllCommand);
    }

    /// <summary>
    /// Closes the popup first, then lets the main form run its own file open flow.
    /// </summary>
    private void pageCommandThree_Click(object sender, CommandEventArgs e)
    {
        this.ClosePopup();
        string msg;
        formMain.OpenLayerFiles(out msg);
    }

    /// <summary>
    /// Errors from opening the folder are shown in a dialog after the popup has already closed.
    /// </summary>
    private void selectAllCommand_Click(object sender, CommandEventArgs e)
    {
        try
        {
            ClosePopup();
            formMain.OpenGdbFolder();
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
    }

    /// <summary>
    /// Enter opens the selected layers of the active tab, as the Open button does.
    /// </summary>
    protected override void OnEnterPressed()
    {
        btnOpenLayer_Click(null, null);
    }

    /// <summary>
    /// Runs on the UI thread. DoWork catches its own exceptions and then leaves Result unset, so
    /// the cast gives null and nothing is applied. A disposed form is skipped because its galleries
    /// are gone.
    /// </summary>
    private void thumbnailWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
        if (IsDisposed) return;
        try
        {
            Dictionary<int, int> dictionary;
            if ((dictionary = (e.Result as Dictionary<int, int>)) != null)
            {
                // The same entry can appear on several tabs, so every gallery is updated, not just
                // the visible one.
                ApplyThumbnails(allGallery, dictionary);
                ApplyThumbnails(vectorGallery, dictionary);
                ApplyThumbnails(rasterGallery, dictionary);
                ApplyThumbnails(projectGallery, dictionary);
                Refresh();
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Walks every item of one gallery and reads the entry index from its label Tag. It sets the
    /// image and image size when that entry has a thumbnail and its index is a key in loaded; only
    /// the keys of loaded are checked.
    /// </summary>
    private void ApplyThumbnails(NGalleryPanel galleryPanel, Dictionary<int, int> loaded)
    {
        int num = 0;
        while (num < ((CollectionBase)galleryPanel.Items).Count)
        {
            NLabelElement label = galleryPanel.Items[num].Label;
            int index;
            object tag;
            if ((tag = ((NUIFrameworkElement)label).Tag) is int)
            {
                index = (int)tag;
                if (this.entries[index].Thumbnail != null && loaded.ContainsKey(index))
                {
                    ((NImageAndTextItem)label).Image = this.entries[index].Thumbnail;
                    ((NImageAndTextItem)label).ImageSize = new NSize(this.entries[index].Thumbnail.Width, this.entries[index].Thumbnail.Height);
                }
            }
            num++;
        }
    }

    /// <summary>
    /// Runs on the worker thread. It appends unlisted project layers, loads the thumbnail cache,
    /// loads the first items of the active tab, then every other entry not yet loaded. It saves the
    /// cache only when it changed and returns the indices that got thumbnails as the worker result.
    /// </summary>
    private void thumbnailWorker_DoWork(object sender, DoWorkEventArgs e)
    {
        int index;
        Dictionary<int, int> dictionary;
        ThumbnailCache progressDialog;
        dictionary = new Dictionary<int, int>();
        progressDialog = ThumbnailCache.CreateLayerCache();
        try
        {
            int countBefore = entries.Count;
            // Changes entries and the index lists on this thread before the galleries show them.
            AddProjectLayers();
            // Appended entries need gallery items too, and galleries belong to the UI thread.
            if (entries.Count != countBefore)
                this.Invoke(new MethodInvoker(this.PopulateGalleries));
            progressDialog.Load();
            LoadVisibleThumbnails(progressDialog, dictionary);
            // Entries already loaded, including those from LoadVisibleThumbnails, are skipped by
            // the IsLoaded check. The loop stops once the form is disposed.
            for (index = 0; index < entries.Count; index++)
            {
                if (IsDisposed) break;
                if (!entries[index].IsLoaded && this.entries[index].TryLoadThumbnail(progressDialog))
                    dictionary.Add(index, index);
            }
            if (progressDialog.IsDirty())
            {
                progressDialog.Save();
            }
            e.Result = dictionary;
        }
        catch (Exception ex)
        {
            // Errors break into an attached debugger and are written to the console; e.Result then
            // stays null.
            if (Debugger.IsAttached) Debugger.Break();
            Console.Write(ex.ToString());
        }
    }

    /// <summary>
    /// Gives priority to the tab in view. Positions 0 to 28 of its index list, at most 29 items,
    /// are loaded, and each is shown at once by invoking UpdateThumbnail on the UI thread. The key
    /// is the entry index and the value its position in that tab. Any exception silently ends this
    /// pass, and thumbnailWorker_DoWork still tries the entries that are not loaded.
    /// </summary>
    private void LoadVisibleThumbnails(ThumbnailCache cache, Dictionary<int, int> loaded)
    {
        try
        {
            ThumbnailUpdater updater = new ThumbnailUpdater(this.UpdateThumbnail);
            NGalleryPanel ngalleryPanel;
            List<int> list;
            ngalleryPanel = this.GetActiveGallery(out list);
            for (int num = 0; num < list.Count; num++)
            {
                if (num > 28)
                    break;
                if (entries[list[num]].TryLoadThumbnail(cache))
                {
                    loaded.Add(list[num], num);
                    this.Invoke(updater, new object[2] { ngalleryPanel, list[num] });
                }
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Appends each path of the project layer list that no entry has as Source; with no project or
    /// no list it does nothing. Each new entry gets a group key that no existing entry uses.
    /// </summary>
    private void AddProjectLayers()
    {
        if (this.formMain.gclass1_0 != null && this.formMain.gclass1_0.list_1 != null)
        {
            Dictionary<string, string> dictionary;
            string str;
            dictionary = GetExistingKeys();
            for (int defaultIndex = 0; defaultIndex < this.formMain.gclass1_0.list_1.Count; defaultIndex++)
            {
                if (!ContainsPath(formMain.gclass1_0.list_1[defaultIndex]))
                {
                    str = GetUniqueKey(dictionary);
                    // Added to the set at once, so the next path in the same loop gets a different
                    // key.
                    dictionary.Add(str, str);
                    AddProjectLayer(formMain.gclass1_0.list_1[defaultIndex], str);
                }
            }
        }
    }

    /// <summary>
    /// Returns the smallest positive integer, as invariant digits, that is not already a key. For
    /// keys "1", "2" and "4" it tries "1" and "2", then returns "3". checked makes an overflow
    /// throw instead of wrap.
    /// </summary>
    private string GetUniqueKey(Dictionary<string, string> keys)
    {
        int count = 1;
        string str = count.ToString(CultureInfo.InvariantCulture);
        while (keys.ContainsKey(str))
        {
            checked { ++count; }
            str = count.ToString(CultureInfo.InvariantCulture);
        }
        return str;
    }

    /// <summary>
    /// Collects the distinct Group of every entry; only the keys matter to GetUniqueKey.
    /// </summary>
    private Dictionary<string, string> GetExistingKeys()
    {
        Dictionary<string, string> keys = new Dictionary<string, string>();
        for (int index = 0; index < entries.Count; index++)
        {
            if (!keys.ContainsKey(entries[index].Group))
                keys.Add(entries[index].Group, string.Empty);
        }
        return keys;
    }

    /// <summary>
    /// Compares Source with path as exact, case-sensitive strings.
    /// </summary>
    private bool ContainsPath(string path)
    {
        for (int defaultIndex = 0; defaultIndex < entries.Count; ++defaultIndex)
        {
            if (entries[defaultIndex].Source == path)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Refreshes the recent-layer data of the new entry, appends it to entries, and adds its index
    /// to All, to Vector or Raster, and to Project. Appending the largest index keeps every index
    /// list ascending, which ShiftIndices needs.
    /// </summary>
    private void AddProjectLayer(string path, string key)
    {
        LayerEntry fileListItem = new LayerEntry(key, path);
        fileListItem.UpdateRecent();
        int count = this.entries.Count;
        this.entries.Add(fileListItem);
        this.AddToCategories(fileListItem, count);
        this.projectIndices.Add(count);
    }

    /// <summary>
    /// Finds the item of one gallery whose Tag equals the entry index and shows that entry's
    /// thumbnail. Only the image is set here; ApplyThumbnails sets the image size when the worker
    /// completes. Errors are ignored.
    /// </summary>
    private void UpdateThumbnail(NGalleryPanel galleryPanel, int entryIndex)
    {
        try
        {
            for (int defaultIndex = 0; defaultIndex < galleryPanel.Items.Count; defaultIndex++)
            {
                if ((int)galleryPanel.Items[defaultIndex].Label.Tag == entryIndex)
                {
                    galleryPanel.Items[defaultIndex].Label.Image = this.entries[entryIndex].Thumbnail;
                    galleryPanel.Refresh();
                    break;
                }
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Builds a gallery that fills the tab page, with 150 by 160 item cells, vertical flow, toggled
    /// multiple selection and the main form's color_3 as background. For tab page "ntpAll" the
    /// panel is named "lyrAll". A double-click opens the selection, and selection changes enable or
    /// disable the remove command.
    /// </summary>
    private NGalleryPanel CreateGalleryPanel(NTabPage tabPage)
    {
        NGalleryPanel nvGalleryPanel;
        nvGalleryPanel = new NGalleryPanel();
        nvGalleryPanel.Name = tabPage.Name.Replace("ntp", "lyr");
        nvGalleryPanel.Dock = DockStyle.Fill;
        nvGalleryPanel.ItemLayout = GalleryPanelLayout.VerticalFlow;
        nvGalleryPanel.SelectionMode = GalleryPanelSelectionMode.MultipleSelectionToggle;
        nvGalleryPanel.EnableElementTooltips = true;
        nvGalleryPanel.UseCustomScrollbars = true;
        nvGalleryPanel.VScrollVisibility = ScrollVisibility.VisibleIfNeeded;
        nvGalleryPanel.ItemSize = new NSize(150, 160);
        nvGalleryPanel.ShowFocusRect = false;

        NGalleryPanel nvGalleryPanel1 = nvGalleryPanel;
        nvGalleryPanel1.ShadowInfo.Draw = false;
        tabPage.Controls.Add(nvGalleryPanel1);
        nvGalleryPanel1.StrokeInfo.Draw = false;
        nvGalleryPanel1.FillInfo.FillStyle = FillStyle.ColorFill;
        nvGalleryPanel1.FillInfo.Color = formMain.color_3;
        nvGalleryPanel1.MouseDoubleClick += new MouseEventHandler(GalleryPanel_MouseDoubleClick);
        nvGalleryPanel1.ItemSelectionChanged += new NGalleryItemSelectionChangedEventHandler(GalleryPanel_ItemSelectionChanged);
        return nvGalleryPanel1;
    }

    private void GalleryPanel_MouseDoubleClick(object sender, MouseEventArgs e)
    {
        this.btnOpenLayer_Click(null, null);
    }

    /// <summary>
    /// The remove command is enabled only while the gallery has at least one selected item.
    /// </summary>
    private void GalleryPanel_ItemSelectionChanged(object sender, NGalleryItemSelectionChangedEventArgs e)
    {
        NGalleryPanel nvGalleryPanel = (NGalleryPanel)sender;
        this.editShapeCommand.Enabled = nvGalleryPanel.SelectedItems != null && nvGalleryPanel.SelectedItems.Length != 0;
    }

    /// <summary>
    /// Deletes the first value under "Recent Layers" whose string matches path, ignoring case and
    /// surrounding spaces; later matches stay. Nothing happens when there are no values.
    /// </summary>
    internal static void RemoveRecentLayer(string path)
    {
        string[] valueNames = AppHelpers.ListRegistryValueNames(null, "Recent Layers");
        if (valueNames == null)
            return;
        for (int defaultIndex = 0; defaultIndex < valueNames.Length; ++defaultIndex)
        {
            if (AppHelpers.EqualsIgnoreCaseTrimmed(AppHelpers.ReadRegistryString(null, "Recent Layers", valueNames[defaultIndex], ""), path))
            {
                AppHelpers.DeleteRegistryValue(null, "Recent Layers", valueNames[defaultIndex]);
                return;
            }
        }
    }

    /// <summary>
    /// Removes one entry and keeps the four tabs consistent. Each index list that holds the entry
    /// loses that position in the list and in its gallery, then ShiftIndices lowers every larger
    /// index by one. On Project the path also leaves the main form's project layer list.
    /// SaveToRecent runs on the entry before it is removed.
    /// </summary>
    private void RemoveEntry(int entryIndex)
    {
        int index1;
        string source = entries[entryIndex].Source;
        entries[entryIndex].SaveToRecent();
        entries.RemoveAt(entryIndex);
        if (allIndices.Contains(entryIndex))
        {
            index1 = allIndices.IndexOf(entryIndex);
            allIndices.RemoveAt(index1);
            allGallery.Items.RemoveAt(index1);
        }
        ShiftIndices(entryIndex, allIndices, allGallery);
        if (vectorIndices.Contains(entryIndex))
        {
            index1 = vectorIndices.IndexOf(entryIndex);
            vectorIndices.RemoveAt(index1);
            vectorGallery.Items.RemoveAt(index1);
        }
        ShiftIndices(entryIndex, vectorIndices, vectorGallery);
        if (rasterIndices.Contains(entryIndex))
        {
            index1 = rasterIndices.IndexOf(entryIndex);
            rasterIndices.RemoveAt(index1);
            rasterGallery.Items.RemoveAt(index1);
        }
        ShiftIndices(entryIndex, rasterIndices, rasterGallery);
        if (projectIndices.Contains(entryIndex))
        {
            index1 = projectIndices.IndexOf(entryIndex);
            projectIndices.RemoveAt(index1);
            projectGallery.Items.RemoveAt(index1);
            formMain.gclass1_0.list_1.Remove(source);
        }
        ShiftIndices(entryIndex, projectIndices, projectGallery);
    }

    /// <summary>
    /// Needs indices in ascending order. From the first value above removedIndex to the end, each
    /// value and the Tag of the item at the same gallery position are lowered by one. Example:
    /// Vector holds 0, 2, 5, 7 and entry 5 is removed. RemoveEntry leaves 0, 2, 7, and this turns 7
    /// into 6 to match the shorter entries list.
    /// </summary>
    private void ShiftIndices(int removedIndex, List<int> indices, NGalleryPanel galleryPanel)
    {
        int defaultIndex;
        int index = -1;
        for (defaultIndex = 0; defaultIndex < indices.Count; ++defaultIndex)
        {
            if (indices[defaultIndex] > removedIndex)
            {
                index = defaultIndex;
                break;
            }
        }
        if (index < 0)
            return;
        defaultIndex = index;
        while (defaultIndex < indices.Count)
        {
            indices[defaultIndex] = indices[defaultIndex] - 1;
            galleryPanel.Items[defaultIndex].Label.Tag = indices[defaultIndex];
            defaultIndex = defaultIndex + 1;
        }
    }

    /// <summary>
    /// Keeps the buttons 5 pixels above the bottom, the wait label a scaled 5 pixels below their
    /// top, and the tab control ending 6 pixels above them. Example: a client height of 600 and a
    /// 23-pixel button give y = 572; with the tab control at Y 29, its height becomes 537.
    /// </summary>
    private void FormOpenLayer_SizeChanged(object sender, EventArgs e)
    {
        try
        {
            int y = checked(ClientSize.Height - 5 - btnClose.Height);
            btnOpenLayer.Location = new Point(btnOpenLayer.Location.X, y);
            btnClose.Location = new Point(btnClose.Location.X, y);
            y += AppHelpers.ScaleVertical(5);
            lblWait.Location = new Point(this.tabControl.Location.X, y);
            tabControl.Height = btnClose.Location.Y - 6 - tabControl.Location.Y;
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Fills the popup. It rebuilds entries from the registry, sorts them into the index lists,
    /// builds the four galleries, clears isLoading, applies the current tab and starts the
    /// thumbnail worker. Errors go to the console, and formMain.CloseBar is called.
    /// </summary>
    internal void RefreshLayers()
    {
        try
        {
            tabControl.SendToBack();
            Refresh();
            entries = new List<LayerEntry>();
            List<LayerEntry> fileListItemList = ReadRecentLayers();
            AddEntries(fileListItemList);
            BuildCategoryLists();
            PopulateGalleries();
            lblWait.Visible = false;
            isLoading = false;
            // Called by hand because the tab was chosen while isLoading blocked the handler; this
            // saves the tab index, focuses the tab's gallery and clears its selection.
            tabControl_SelectedTabChanged(null, null);
            tabControl.BackColor = formMain.color_3;
            Refresh();
            // The worker reads entries and the index lists built above, so it starts only after
            // them.
            thumbnailWorker.RunWorkerAsync();
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
            formMain.CloseBar();
        }
    }

    /// <summary>
    /// Rebuilds the four index lists from entries in ascending order. Every entry goes to All and
    /// to Vector or Raster, and also to Project when its Source is in the project layer list.
    /// </summary>
    private void BuildCategoryLists()
    {
        allIndices = new List<int>();
        rasterIndices = new List<int>();
        vectorIndices = new List<int>();
        projectIndices = new List<int>();
        for (int defaultIndex = 0; defaultIndex < entries.Count; ++defaultIndex)
        {
            AddToCategories(entries[defaultIndex], defaultIndex);
            if (IsProjectLayer(entries[defaultIndex].Source))
                projectIndices.Add(defaultIndex);
        }
    }

    /// <summary>
    /// Refresh runs before IsVector is read, so the category follows the entry's refreshed state;
    /// any entry that is not vector goes to Raster.
    /// </summary>
    private void AddToCategories(LayerEntry entry, int entryIndex)
    {
        entry.Refresh();
        allIndices.Add(entryIndex);
        if (entry.IsVector)
            vectorIndices.Add(entryIndex);
        else
            rasterIndices.Add(entryIndex);
    }

    /// <summary>
    /// Calls MarkRemoteIfUnknownPrefix on each entry read, passing the list of fixed drives, then
    /// appends the entry to entries in registry order.
    /// </summary>
    private void AddEntries(List<LayerEntry> recentEntries)
    {
        List<string> extensions;
        extensions = AppHelpers.GetFixedDrives();
        for (int defaultIndex = 0; defaultIndex < recentEntries.Count; ++defaultIndex)
        {
            recentEntries[defaultIndex].MarkRemoteIfUnknownPrefix(extensions);
            if (recentEntries[defaultIndex].Source.Contains("<---->"))
            {
                entries.Add(recentEntries[defaultIndex]);
            }
            else if (recentEntries[defaultIndex].IsRemote)
            {
                entries.Add(recentEntries[defaultIndex]);
            }
            else
            {
                entries.Add(recentEntries[defaultIndex]);
            }
        }
    }

    /// <summary>
    /// False when the project or its layer list is null; otherwise requires an exact match in that
    /// list.
    /// </summary>
    private bool IsProjectLayer(string path)
    {
        return this.formMain.gclass1_0 != null && this.formMain.gclass1_0.list_1 != null && this.formMain.gclass1_0.list_1.IndexOf(path) >= 0;
    }

    /// <summary>
    /// Builds one entry per value under "Recent Layers" from the value name and its string, with ""
    /// passed to ReadRegistryString as the default. When no names are returned, the list is empty.
    /// </summary>
    private List<LayerEntry> ReadRecentLayers()
    {
        List<LayerEntry> list = new List<LayerEntry>();
        string[] strArray = AppHelpers.ListRegistryValueNames(null, "Recent Layers");
        if (strArray != null)
        {
            string str;
            int index = 0;
            while (index < strArray.Length)
            {
                str = AppHelpers.ReadRegistryString(null, "Recent Layers", strArray[index], "");
                list.Add(new LayerEntry(strArray[index], str));
                ++index;
            }
        }
        return list;
    }

    /// <summary>
    /// Saves the tab index on the main form, so the next popup opens there. It also focuses the
    /// tab's gallery, clears its selection and disables remove to match.
    /// </summary>
    private void tabControl_SelectedTabChanged(object sender, EventArgs e)
    {
        if (isLoading) return;
        this.formMain.lastOpenLayerTab = this.tabControl.SelectedIndex;
        NGalleryPanel nvGalleryPanel;
        List<int> list;
        nvGalleryPanel = this.GetActiveGallery(out list);
        this.ActiveControl = nvGalleryPanel;
        nvGalleryPanel.DeselectAll();
        this.editShapeCommand.Enabled = false;
    }

    /// <summary>
    /// Opens the selected layers of the active tab and closes the popup; without a selection
    /// nothing happens. Sources containing "&lt;----&gt;" are passed on only when
    /// ExternalLayerParser accepts them; other sources must exist as files. Missing files are
    /// gathered into one log message.
    /// </summary>
    private void btnOpenLayer_Click(object sender, EventArgs e)
    {
        int index1;
        NGalleryPanel nvGalleryPanel;
        nvGalleryPanel = this.GetActiveGallery(out _);
        if (nvGalleryPanel.SelectedItems != null && nvGalleryPanel.SelectedItems.Length != 0)
        {
            StringBuilder stringBuilder = new StringBuilder();
            List<string> stringList;
            ExternalLayerParser parser;
            stringList = new List<string>();
            parser = new ExternalLayerParser();
            for (index1 = 0; index1 < nvGalleryPanel.SelectedItems.Length; ++index1)
            {
                // The Tag is the entry index that PopulateGallery stored.
                int index2 = (int)nvGalleryPanel.SelectedItems[index1].Label.Tag;
                string prefix = entries[index2].Source;
                if (prefix.Contains("<---->"))
                {
                    if (parser.TryParse(prefix))
                    {
                        stringList.Add(entries[index2].Source);
                    }
                }
                else if (!File.Exists(prefix))
                {
                    stringBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("7949"), prefix));
                    // A missing path leaves the project layer list only when the Project tab is
                    // active.
                    if (this.tabControl.SelectedTab == this.ntpProject)
                        this.formMain.gclass1_0.list_1.Remove(prefix);
                    this.entries[index2].SaveToRecent();
                }
                else
                {
                    stringList.Add(entries[index2].Source);
                }
            }
            // The popup closes and the main form repaints before the layers are added; the list is
            // passed even when it is empty.
            ClosePopup();
            formMain.Refresh();
            formMain.AddLayers(stringList, true);
            string msg;
            msg = stringBuilder.ToString();
            if (!string.IsNullOrEmpty(msg))
                formMain.WriteLogMessage(msg, AppConstants.ApplicationTitle);
        }
    }

    /// <summary>
    /// Maps the selected tab to its gallery and index list. Any tab other than All, Project or
    /// Raster, including no selection, yields the Vector pair.
    /// </summary>
    private NGalleryPanel GetActiveGallery(out List<int> indices)
    {
        NGalleryPanel nvGalleryPanel;
        if ((object)this.tabControl.SelectedTab == (object)this.ntpAll)
        {
            nvGalleryPanel = this.allGallery;
            indices = this.allIndices;
        }
        else if ((object)this.tabControl.SelectedTab == (object)this.ntpProject)
        {
            nvGalleryPanel = this.projectGallery;
            indices = this.projectIndices;
        }
        else if ((object)this.tabControl.SelectedTab == (object)this.ntpRaster)
        {
            nvGalleryPanel = this.rasterGallery;
            indices = this.rasterIndices;
        }
        else
        {
            nvGalleryPanel = this.vectorGallery;
            indices = this.vectorIndices;
        }
        return nvGalleryPanel;
    }

    /// <summary>
    /// Sizes a gallery from the screen space around the toolbar. y starts as the Y of
    /// PointToScreen(toolbarControl.Location), and num2 is the working-area height below that point
    /// minus the toolbar height. The ratio is 10/12 when the smaller space exceeds a third of the
    /// larger, else 0.75. y becomes the larger space, scaled by the ratio if it exceeds
    /// control.Height. The result is y, raised to 420 if smaller, unless y equals control.Height.
    /// Example: 100 above, 700 below, control 400: 0.75 applies, giving 525.
    /// </summary>
    internal static int CalculateGalleryHeight(StyledToolbar toolbarControl, Control control)
    {
        int result = control.Height;
        try
        {
            int y = toolbarControl.PointToScreen(toolbarControl.Location).Y;
            int num2 = Screen.PrimaryScreen.WorkingArea.Height - y - toolbarControl.Height;
            double num3 = 0.75;
            if (num2 < y && num2 > y / 3)
            {
                num3 = 10.0 / 12.0;
            }
            else if (y < num2 && y > num2 / 3)
            {
                num3 = 10.0 / 12.0;
            }
            if (y < num2)
                y = num2;
            if (y > control.Height)
                y = (int)((double)y * num3);
            int num4 = checked(y - control.Height);
            if (num4 != 0)
            {
                result = checked(control.Height + num4);
                if (result < 420)
                    result = 420;
            }
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
        }
        return result;
    }

    /// <summary>
    /// Rebuilds all four galleries from the current index lists; the worker invokes this after
    /// appending project layers.
    /// </summary>
    private void PopulateGalleries()
    {
        PopulateGallery(this.allGallery, this.allIndices);
        PopulateGallery(this.vectorGallery, this.vectorIndices);
        PopulateGallery(this.rasterGallery, this.rasterIndices);
        PopulateGallery(this.projectGallery, this.projectIndices);
        Refresh();
    }

    /// <summary>
    /// Adds one item per index in list order, so item position equals position in indices; each
    /// label Tag holds the entry index that other methods read back. Selection is cleared, and a
    /// positive previous vertical scroll amount is restored. With no entries at all the gallery is
    /// left as it was. Errors go to the console.
    /// </summary>
    private void PopulateGallery(NGalleryPanel galleryPanel, List<int> indices)
    {
        try
        {
            int index1;
            int index2;
            int height = galleryPanel.ScrollAmount.Height;
            galleryPanel.SelectionMode = GalleryPanelSelectionMode.MultipleSelectionToggle;
            galleryPanel.DeselectAll();
            if (this.entries.Count > 0)
            {
                galleryPanel.Suspend();
                galleryPanel.SuspendLayout();
                galleryPanel.Items.Clear();
                for (index1 = 0; index1 < indices.Count; ++index1)
                {
                    index2 = indices[index1];
                    NGalleryItem nvGalleryItem = new NGalleryItem();
                    NLabelElement label = nvGalleryItem.Label;
                    ((NUINode)label).Suspend();
                    Image image = this.entries[index2].Thumbnail;
                    label.ImageSize = new NSize(image.Width, image.Height);
                    label.Image = image;
                    label.ContentAlign = ContentAlignment.MiddleCenter;
                    label.TreatAsOneEntity = false;
                    label.ImageAlign = ContentAlignment.TopCenter;
                    label.TextAlign = ContentAlignment.BottomCenter;
                    label.ImageTextRelation = ImageTextRelation.TextOnBottom;
                    label.Text = TaskDialog.WrapWithFont(entries[index2].Label);
                    label.TooltipText = this.entries[index2].Tooltip;
                    ((NUIFrameworkElement)label).Tag = index2;
                    ((NUINode)label).Resume(false);
                    ((NVisualElement)label).Animatable = false;
                    galleryPanel.Items.Add(nvGalleryItem);
                }
                galleryPanel.Visible = true;
                if (height > 0)
                    galleryPanel.ScrollAmount = new NSize(0, height);
                galleryPanel.ResumeLayout();
                galleryPanel.Resume(true);
                galleryPanel.Refresh();
            }
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
        }
    }

    /// <summary>
    /// Releases every entry's thumbnail, then disposes the form; any exception is swallowed.
    /// </summary>
    internal override void ReleasePopup()
    {
        try
        {
            for (int index = 0; index < entries.Count; index++)
                entries[index].ReleaseThumbnail();
            base.Dispose();
        }
        catch
        {
        }
    }

    private void btnClose_Click(object sender, EventArgs e)
    {
        ClosePopup();
    }

    /// <summary>
    /// Closes the popup and has the main form add a new polygon layer named "Layer".
    /// </summary>
    private void zoomInCommand_Click(object sender, CommandEventArgs e)
    {
        ClosePopup();
        this.formMain.AddNewPolygonLayer("Layer");
    }

    /// <summary>
    /// Closes the popup and has the main form add a new point layer named "Layer".
    /// </summary>
    private void zoomOutCommand_Click(object sender, CommandEventArgs e)
    {
        ClosePopup();
        this.formMain.AddNewPointLayer("Layer");
    }

    /// <summary>
    /// Closes the popup and has the main form add a new patch layer named "Layer".
    /// </summary>
    private void fitCommand_Click(object sender, CommandEventArgs e)
    {
        ClosePopup();
        this.formMain.AddNewPatchLayer("Layer");
    }

    /// <summary>
    /// Closes the popup and shows the grid creation form without waiting for it.
    /// </summary>
    private void clearSelectionCommand_Click(object sender, CommandEventArgs e)
    {
        ClosePopup();
        PCSWMM.FormCreateGrid formCreateGrid = new PCSWMM.FormCreateGrid(this.formMain);
        formCreateGrid.Show();
    }

    /// <summary>
    /// Removes every selected item of the active tab. Items are visited from last to first, so
    /// removing an item and its gallery entry does not move the items still to be visited. Errors
    /// are ignored.
    /// </summary>
    private void editShapeCommand_Click(object sender, CommandEventArgs e)
    {
        try
        {
            int index1;
            int index2;
            NGalleryPanel nvGalleryPanel;
            nvGalleryPanel = this.GetActiveGallery(out _);
            if (nvGalleryPanel.SelectedItems != null && nvGalleryPanel.SelectedItems.Length != 0)
            {
                for (index1 = nvGalleryPanel.Items.Count - 1; index1 >= 0; index1 += -1)
                {
                    if (nvGalleryPanel.Items[index1].Selected)
                    {
                        index2 = (int)nvGalleryPanel.Items[index1].Label.Tag;
                        this.RemoveEntry(index2);
                    }
                }
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Closes the popup and shows FormWS modally. It reads the selected layers and active service
    /// before disposing the form, processes pending window messages, then adds the layers. Errors
    /// are shown in a dialog.
    /// </summary>
    private void flagCommand_Click(object sender, CommandEventArgs e)
    {
        try
        {
            ClosePopup();
            FormWS formWS = new FormWS(formMain);
            formWS.ShowDialog();
            List<INamed> namedList = formWS.selectedLayers;
            ITreeBuilder source = formWS.ActiveService();
            formWS.Dispose();
            Application.DoEvents();
            AddServiceLayers(source, namedList);
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Adds each named layer through builder while the map viewer is locked; finally releases the
    /// lock even when an error is thrown. A null or empty list does nothing.
    /// </summary>
    private void AddServiceLayers(ITreeBuilder builder, List<INamed> layers)
    {
        if (layers == null || layers.Count == 0)
            return;
        ViewerLock viewerLock = new ViewerLock(this.formMain.tgis_ViewerWnd_0);
        try
        {
            foreach (INamed named in layers)
            {
                // A layer with no name gets an error message instead of being added.
                if (named != null && !string.IsNullOrEmpty(named.Name))
                {
                    // A layer whose name is already on the map is replaced only when the user
                    // answers Yes; any other answer skips it.
                    if (this.formMain.tgis_ViewerWnd_0.Get(named.Name) != null)
                    {
                        if (FormMessage.ShowTextWithKindAndIcon(Localizer2.GetLocalizedString("8312"), MessageButtons.YesNo, MessageBoxIcon.Question) != DlgResult.Yes)
                            continue;
                        this.formMain.DeleteLayerByName(named.Name);
                    }
                    // With no builder, a confirmed replacement still deletes the old layer but
                    // adds nothing.
                    if (builder != null)
                        builder.AddNamed(named);
                }
                else
                    FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("972"), MessageBoxIcon.Hand);
            }
        }
        finally
        {
            viewerLock.ReleaseLock();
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

    #region Windows Form Designer generated code
    /// <summary>
    /// Designer layout. The constructor reorders these tab pages and shows btnOpenLayer, and
    /// OnPopupShown replaces these texts.
    /// </summary>
    private void InitializeComponent()
    {
        this.btnOpenLayer = new NButton();
        this.tabControl = new Control4();
        this.ntpProject = new NTabPage();
        this.ntpAll = new NTabPage();
        this.ntpVector = new NTabPage();
        this.ntpRaster = new NTabPage();
        this.lblWait = new Label();
        this.btnClose = new NButton();
        this.tabControl.SuspendLayout();
        this.SuspendLayout();
        // 
        // btnOpenLayer
        // 
        this.btnOpenLayer.Location = new Point(324, 553);
        this.btnOpenLayer.Name = "btnOpenLayer";
        this.btnOpenLayer.Size = new Size(80, 23);
        this.btnOpenLayer.TabIndex = 6;
        this.btnOpenLayer.Text = "Open";
        this.btnOpenLayer.Visible = false;
        this.btnOpenLayer.Click += new EventHandler(this.btnOpenLayer_Click);
        // 
        // tabControl
        // 
        this.tabControl.CloseTabOnMiddleClick = false;
        this.tabControl.Controls.Add(this.ntpProject);
        this.tabControl.Controls.Add(this.ntpAll);
        this.tabControl.Controls.Add(this.ntpVector);
        this.tabControl.Controls.Add(this.ntpRaster);
        this.tabControl.HasArrows = false;
        this.tabControl.Location = new Point(4, 29);
        this.tabControl.Name = "ntc";
        this.tabControl.Padding = new Padding(4, 29, 4, 4);
        this.tabControl.Selectable = true;
        this.tabControl.SelectedIndex = 0;
        this.tabControl.ShowFocusRect = false;
        this.tabControl.Size = new Size(481, 518);
        this.tabControl.TabCurveWidth = 0;
        this.tabControl.TabFitMode = TabFitMode.None;
        this.tabControl.TabIndex = 4;
        // 
        // ntpProject
        // 
        this.ntpProject.Location = new Point(4, 29);
        this.ntpProject.Name = "ntpProject";
        this.ntpProject.Size = new Size(473, 485);
        this.ntpProject.TabIndex = 4;
        this.ntpProject.Text = "Project";
        this.ntpProject.ToolTipText = "Recently opened project layers";
        // 
        // ntpAll
        // 
        this.ntpAll.Location = new Point(4, 29);
        this.ntpAll.Name = "ntpAll";
        this.ntpAll.Size = new Size(473, 485);
        this.ntpAll.TabIndex = 1;
        this.ntpAll.Text = "  All  ";
        this.ntpAll.ToolTipText = "All recently opened layers";
        // 
        // ntpVector
        // 
        this.ntpVector.Location = new Point(4, 29);
        this.ntpVector.Name = "ntpVector";
        this.ntpVector.Size = new Size(473, 485);
        this.ntpVector.TabIndex = 3;
        this.ntpVector.Text = "Vector";
        this.ntpVector.ToolTipText = "Recently opened vector layers";
        // 
        // ntpRaster
        // 
        this.ntpRaster.Location = new Point(4, 29);
        this.ntpRaster.Name = "ntpRaster";
        this.ntpRaster.Size = new Size(473, 485);
        this.ntpRaster.TabIndex = 2;
        this.ntpRaster.Text = "Raster";
        this.ntpRaster.ToolTipText = "Recently opened raster layers";
        // 
        // lblWait
        // 
        this.lblWait.AutoSize = true;
        this.lblWait.BackColor = Color.Transparent;
        this.lblWait.ForeColor = Color.Black;
        this.lblWait.Location = new Point(3, 558);
        this.lblWait.Name = "lblWait";
        this.lblWait.Size = new Size(106, 13);
        this.lblWait.TabIndex = 32;
        this.lblWait.Text = "Populating layer list...";
        // 
        // btnClose
        // 
        this.btnClose.DialogResult = DialogResult.Cancel;
        this.btnClose.Location = new Point(410, 553);
        this.btnClose.Name = "btnClose";
        this.btnClose.Size = new Size(75, 23);
        this.btnClose.TabIndex = 7;
        this.btnClose.Text = "&Close";
        this.btnClose.UseVisualStyleBackColor = false;
        this.btnClose.Click += new EventHandler(this.btnClose_Click);
        // 
        // FormOpenLayer
        // 
        this.AutoScaleDimensions = new SizeF(6f, 13f);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.Controls.Add(this.btnClose);
        this.Controls.Add(this.tabControl);
        this.Controls.Add(this.lblWait);
        this.Controls.Add(this.btnOpenLayer);
        this.Name = "FormOpenLayer";
        this.Size = new Size(494, 620);
        this.Controls.SetChildIndex(this.btnOpenLayer, 0);
        this.Controls.SetChildIndex(this.lblWait, 0);
        this.Controls.SetChildIndex(this.tabControl, 0);
        this.Controls.SetChildIndex(this.btnClose, 0);
        this.tabControl.ResumeLayout(false);
        this.ResumeLayout(false);
        this.PerformLayout();
    }
    #endregion

    /// <summary>
    /// Matches UpdateThumbnail, so the worker can pass it to Control.Invoke and change the gallery
    /// on the UI thread.
    /// </summary>
    private delegate void ThumbnailUpdater(NGalleryPanel galleryPanel, int entryIndex);
}

/*
 * Runs the favorites popup for a data-source picker. Row 0 holds the object from
 * GIStable.GetViewModel(), and the stored favorite pages follow it; the user can add, edit,
 * delete, reorder, import and save them. Every change goes through formMain.ModelBridge or the
 * DataSourceManager, after which the popup is resized or closed and the GIS table is refreshed or
 * its editor reset. Row 0 is pinned: GetFavoriteList puts the view model there, and the move,
 * drag, edit, delete and selection code all keep it in place. The constructor must build the
 * toolbar and context commands before OnPopupShown, because that method writes their texts.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.Properties;
using PCSWMM.Utility;

internal class FavoriteGalleryManager : BaseFavoriteManager
{
    private FormMain formMain;
    private DataSourceManager dataSourceManager;

    NCommand editCommand;
    NCommand menuCommand;
    NCommand defaultsCommand;
    NCommand importCommand;

    /// <summary>
    /// Picker that receives the page chosen in OnFavoriteSelected.
    /// </summary>
    DataSourcePicker dataSourcePicker;
    NCommand contextEditCommand;
    NCommand contextDeleteCommand;
    NCommand moveTopCommand;
    NCommand moveUpCommand;
    NCommand moveDownCommand;
    NCommand moveBottomCommand;
    /// <summary>
    /// Sizes the popup with scaled values, builds the commands, hooks drag and right-click on the
    /// gallery and wires the shared context menu. CreateToolbarCommands and CreateContextMenu run
    /// before OnPopupShown because that method sets text on every command they create and would hit
    /// null fields otherwise.
    /// </summary>
    internal FavoriteGalleryManager(DataSourcePicker picker)
    : base(null)
    {
        HelpIndex = 215;
        this.dataSourcePicker = picker;
        this.formMain = AppContext.MainForm;
        Width = AppHelpers.ScaleVertical(388);
        // The FavoriteStore is the manager used later by edit, import and defaults.
        this.dataSourceManager = this.formMain.ModelBridge.FavoriteStore;
        SetRowHeight(AppHelpers.ScaleVertical(32));
        CreateToolbarCommands();
        CreateContextMenu();
        OnPopupShown();
        this.galleryPanel.SetDragIndex(0);
        // A drag-and-drop reorder reaches Gallery_ItemMoved, which re-pins row 0 and saves the new
        // order.
        this.galleryPanel.AddItemMovedHandler(new GalleryDragPanel.ItemMovedHandler(this.Gallery_ItemMoved));
        this.galleryPanel.MouseUp += new MouseEventHandler(this.Gallery_MouseUp);
    }
    /// <summary>
    /// Builds the six right-click commands and installs them in formMain.gclass84_6, replacing
    /// whatever that menu held. The edit entry shares editCommand_Click with the toolbar button;
    /// texts are set later in OnPopupShown and enabled states in UpdateCommandStates.
    /// </summary>
    private void CreateContextMenu()
    {
        this.contextEditCommand = new Nevron.UI.WinForm.Controls.NCommand();
        this.contextEditCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.editCommand_Click);

        this.contextDeleteCommand = new Nevron.UI.WinForm.Controls.NCommand();
        this.contextDeleteCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.contextDeleteCommand_Click);

        this.moveTopCommand = new Nevron.UI.WinForm.Controls.NCommand();
        // Starts a new group so the four move commands sit apart from edit and delete.
        this.moveTopCommand.Properties.BeginGroup = true;
        this.moveTopCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.moveTopCommand_Click);

        this.moveUpCommand = new Nevron.UI.WinForm.Controls.NCommand();
        this.moveUpCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.moveUpCommand_Click);

        this.moveDownCommand = new Nevron.UI.WinForm.Controls.NCommand();
        this.moveDownCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.moveDownCommand_Click);

        this.moveBottomCommand = new Nevron.UI.WinForm.Controls.NCommand();
        this.moveBottomCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.moveBottomCommand_Click);


        this.formMain.gclass84_6.Commands.Clear();
        this.formMain.gclass84_6.Commands.AddRange(new Nevron.UI.WinForm.Controls.NCommand[] {
            this.contextEditCommand,
            this.contextDeleteCommand,
            this.moveTopCommand,
            moveUpCommand,
            moveDownCommand,
            moveBottomCommand
        });
    }
    /// <summary>
    /// Moves the single selected favorite to index 1, the highest slot below the pinned row 0. The
    /// item is removed, deselected, reinserted and reselected. The control's order is then written
    /// back through LoadFavoritesFromControl and the table editor is reset; the other move handlers
    /// follow the same pattern.
    /// </summary>
    private void moveTopCommand_Click(object sender, CommandEventArgs e)
    {
        try
        {
            int selectedIndex;
            var g = GetSingleSelectedItem(out selectedIndex);

            // Index 1 is already the top; index 0 and no selection (index -1) also stop here.
            if (g != null && selectedIndex > 1)
            {

                this.galleryPanel.Items.RemoveAt(selectedIndex);
                TableGalleryItem.Deselect(g);
                this.galleryPanel.Items.Insert(1, g);
                g.Selected = true;
                formMain.ModelBridge.LoadFavoritesFromControl(this.galleryPanel);
                formMain.GIStable.ResetEditor();
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }
    /// <summary>
    /// Swaps the selected favorite with the one above it, so index 4 goes to 3. Index 1 stays put,
    /// so nothing can climb into row 0.
    /// </summary>
    private void moveUpCommand_Click(object sender, CommandEventArgs e)
    {
        try
        {

            int selectedIndex;
            var g = GetSingleSelectedItem(out selectedIndex);

            if (g != null && selectedIndex > 1)
            {

                this.galleryPanel.Items.RemoveAt(selectedIndex);
                TableGalleryItem.Deselect(g);
                // Decrementing after RemoveAt(4) and inserting at 3 places the item just before
                // its former upper neighbour.
                selectedIndex--;
                this.galleryPanel.Items.Insert(selectedIndex, g);
                g.Selected = true;
                formMain.ModelBridge.LoadFavoritesFromControl(this.galleryPanel);
                formMain.GIStable.ResetEditor();
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }
    /// <summary>
    /// Moves the selected favorite one slot down. After RemoveAt(i) the old neighbour at i+1 shifts
    /// to i, so inserting at i+1 puts the item right after it; with 5 items and i = 2 the item ends
    /// at index 3.
    /// </summary>
    private void moveDownCommand_Click(object sender, CommandEventArgs e)
    {
        try
        {

            int selectedIndex;
            var g = GetSingleSelectedItem(out selectedIndex);

            // The last index (Count - 1) cannot move further down.
            if (g != null && selectedIndex < this.galleryPanel.Items.Count - 1)
            {

                this.galleryPanel.Items.RemoveAt(selectedIndex);
                TableGalleryItem.Deselect(g);
                selectedIndex++;
                this.galleryPanel.Items.Insert(selectedIndex, g);
                g.Selected = true;
                formMain.ModelBridge.LoadFavoritesFromControl(this.galleryPanel);
                formMain.GIStable.ResetEditor();
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }
    /// <summary>
    /// Appends the selected favorite at the end of the gallery. Only a null selection is checked
    /// here; UpdateCommandStates disables this command when the item is already last or is row 0.
    /// </summary>
    private void moveBottomCommand_Click(object sender, CommandEventArgs e)
    {
        try
        {
            int selectedIndex;
            var g = GetSingleSelectedItem(out selectedIndex);

            if (g != null)
            {

                this.galleryPanel.Items.RemoveAt(selectedIndex);
                TableGalleryItem.Deselect(g);
                this.galleryPanel.Items.Add(g);
                g.Selected = true;
                formMain.ModelBridge.LoadFavoritesFromControl(this.galleryPanel);
                formMain.GIStable.ResetEditor();
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }
    /// <summary>
    /// Returns the item and its index only when exactly one item is selected; otherwise it returns
    /// null with index -1, which every move handler treats as nothing to do.
    /// </summary>
    private NGalleryItem GetSingleSelectedItem(out int index)
    {
        index = -1;
        NGalleryItem result = null;
        if (this.galleryPanel.SelectedItems != null && this.galleryPanel.SelectedItems.Length == 1)
        {
            result = this.galleryPanel.SelectedItems[0];
            index = result.Index;
        }
        return result;
    }
    private void contextDeleteCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
    {
        DeleteSelectedFavorites();
    }
    /// <summary>
    /// Opens the shared context menu at the cursor; e.Location is in gallery coordinates, so it is
    /// converted to screen coordinates first.
    /// </summary>
    private void Gallery_MouseUp(object sender, MouseEventArgs e)
    {
        if (e.Button == MouseButtons.Right)
        {
            this.formMain.gclass84_6.Show(this.galleryPanel.PointToScreen(e.Location));
        }
    }
    /// <summary>
    /// Runs after a drag reorder. If the drop put an item at index 0, the item is moved to index 1
    /// so the pinned row stays first; in either case the new order is written to the model and the
    /// editor is reset.
    /// </summary>
    private void Gallery_ItemMoved(object sender, GalleryItemEventArgs e)
    {
        try
        {
            if (e.Item.Index == 0)
            {

                var g = e.Item;

                this.galleryPanel.Items.RemoveAt(0);
                TableGalleryItem.Deselect(g);
                this.galleryPanel.Items.Insert(1, g);
                g.Selected = true;


            }

            formMain.ModelBridge.LoadFavoritesFromControl(this.galleryPanel);

            formMain.GIStable.ResetEditor();

        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }
    /// <summary>
    /// Sets localized texts and tooltips on the popup and on all commands. Tooltips show the
    /// command text in bold, two line breaks, then a localized description, since TooltipHeading is
    /// turned off. The context edit and delete entries copy the toolbar texts, so those texts must
    /// be set first.
    /// </summary>
    protected override void OnPopupShown()
    {
        Title = Localizer2.GetLocalizedString("9526");

        btnSelect.Text = Localizer2.GetLocalizedString("31");

        AddCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", AddCommand.Properties.Text) + Localizer2.GetLocalizedString("9527");
        DeleteCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", DeleteCommand.Properties.Text) + Localizer2.GetLocalizedString("9528");

        editCommand.Properties.Text = Localizer2.GetLocalizedString("599");
        editCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", editCommand.Properties.Text) + Localizer2.GetLocalizedString("9529");
        menuCommand.Properties.Text = Localizer2.GetLocalizedString("1619");
        defaultsCommand.Properties.Text = Localizer2.GetLocalizedString("884");
        defaultsCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", defaultsCommand.Properties.Text) + Localizer2.GetLocalizedString("9530");


        string importText = Localizer2.GetLocalizedString("442");

        // The menu text gets an ellipsis appended; the tooltip heading uses the bare text.
        importCommand.Properties.Text = importText + "...";
        importCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", importText) + Localizer2.GetLocalizedString("9531");

        contextEditCommand.Properties.Text = editCommand.Properties.Text;
        contextDeleteCommand.Properties.Text = DeleteCommand.Properties.Text;
        moveTopCommand.Properties.Text = Localizer2.GetLocalizedString("1639");

        moveUpCommand.Properties.Text = Localizer2.GetLocalizedString("1397");
        moveDownCommand.Properties.Text = Localizer2.GetLocalizedString("1398");
        moveBottomCommand.Properties.Text = Localizer2.GetLocalizedString("1640");

    }
    /// <summary>
    /// Reapplies the base button labels first and then this class's own command texts.
    /// </summary>
    internal void RefreshContent()
    {
        ApplyButtonLabels();
        OnPopupShown();
    }
    /// <summary>
    /// Rebuilds barCommands with the inherited add and delete commands, an edit button, and a
    /// drop-down from GISTable.CreateMenuCommand restyled as a toolbar button. That drop-down holds
    /// the defaults and import entries.
    /// </summary>
    private void CreateToolbarCommands()
    {

        barCommands.Commands.Clear();
        barCommands.Commands.Add(AddCommand);
        barCommands.Commands.Add(DeleteCommand);

        editCommand = new NCommand();

        editCommand.Properties.TooltipHeading = false;
        editCommand.Properties.ImageInfo.Image = Resources.edit16;
        editCommand.Click += new CommandEventHandler(editCommand_Click);
        barCommands.Commands.Add(editCommand);

        menuCommand = GISTable.CreateMenuCommand();
        menuCommand.Properties.Style = CommandStyle.ToolBarButton;
        barCommands.Commands.Add(menuCommand);

        defaultsCommand = new NCommand();
        defaultsCommand.Properties.TooltipHeading = false;
        defaultsCommand.Properties.ImageInfo.Image = Resources.defaults;
        defaultsCommand.Click += new CommandEventHandler(defaultsCommand_Click);
        menuCommand.Commands.Add(defaultsCommand);
        importCommand = new NCommand();
        importCommand.Properties.BeginGroup = true;
        importCommand.Properties.TooltipHeading = false;
        importCommand.Properties.ImageInfo.Image = Resources._16_import;
        importCommand.Click += new CommandEventHandler(importCommand_Click);
        menuCommand.Commands.Add(importCommand);
    }
    /// <summary>
    /// Extends the base enable logic. Edit needs exactly one selected item that is not row 0; when
    /// row 0 is that item, delete is disabled too. Move top and up need index &gt; 1, and move down
    /// and bottom need index &lt; Count - 1. With 5 items and index 1 selected, top and up are off
    /// while down and bottom stay on.
    /// </summary>
    protected override void UpdateCommandStates()
    {
        base.UpdateCommandStates();
        editCommand.Enabled = (galleryPanel.SelectedItems != null && galleryPanel.SelectedItems.Length == 1);
        // Items[0] is safe here because an enabled edit means one item is selected, so the list is
        // not empty.
        if (editCommand.Enabled && galleryPanel.Items[0].Selected)
        {
            editCommand.Enabled = (DeleteCommand.Enabled = false);
        }
        contextDeleteCommand.Enabled = DeleteCommand.Enabled;


        contextEditCommand.Enabled = editCommand.Enabled;

        // All four move commands start from the edit state, so they are off for no selection, a
        // multiple selection or row 0.
        moveBottomCommand.Enabled = moveDownCommand.Enabled = moveTopCommand.Enabled = moveUpCommand.Enabled = editCommand.Enabled;

        if (moveBottomCommand.Enabled)
        {
            int index = galleryPanel.SelectedItems[0].Index;
            moveTopCommand.Enabled = moveUpCommand.Enabled = index > 1;
            moveDownCommand.Enabled = moveBottomCommand.Enabled = index < galleryPanel.Items.Count - 1;
        }
    }
    /// <summary>
    /// Opens the new-page editor, which yields null when cancelled. The page goes to
    /// ModelBridge.method_21 by ref; only when that call returns true is the popup refreshed and
    /// the possibly replaced page selected.
    /// </summary>
    protected override void AddFavorite()
    {
        try
        {
            FavoritePage page = ShowNewPageEditor();
            if (formMain.ModelBridge.method_21(ref page))
            {
                RefreshAfterChange();
                SelectFavorite(page);
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }
    /// <summary>
    /// Returns the editor's DataSource only if the dialog was accepted, otherwise null; the editor
    /// is disposed in both cases.
    /// </summary>
    private FavoritePage ShowNewPageEditor()
    {
        FavoritePage result;
        DataSourceTableEditor dataSourceTableEditor = new DataSourceTableEditor();
        dataSourceTableEditor.ShowDialog();
        if (dataSourceTableEditor.IsAccepted())
        {
            result = dataSourceTableEditor.DataSource;
        }
        else
        {
            result = null;
        }
        dataSourceTableEditor.Dispose();
        return result;
    }
    /// <summary>
    /// Asks before deleting the selected stored pages; row 0 is never included. An empty selection
    /// just disables delete. A single page gets a question naming its title, while several pages
    /// get a question with their count, for example 3. Only a Yes answer removes them through
    /// ModelBridge.RemoveFavorites and refreshes.
    /// </summary>
    internal override void DeleteSelectedFavorites()
    {
        try
        {
            List<FavoritePage> selectedPages = GetSelectedPages();
            if (selectedPages.Count == 0)
            {
                DeleteCommand.Enabled = false;
                return;
            }
            string question;
            if (selectedPages.Count == 1)
            {
                question = string.Format(Localizer2.GetLocalizedString("1303"), selectedPages[0].Title);
            }
            else
            {
                question = string.Format(Localizer2.GetLocalizedString("9532"), selectedPages.Count);
            }
            if (FormMessage.ShowTextWithKindCaption(question, DeleteCommand.Properties.Text, MessageButtons.YesNo, MessageBoxIcon.Question) != DlgResult.Yes)
            {
                return;
            }
            formMain.ModelBridge.RemoveFavorites(selectedPages);
            RefreshAfterChange();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }
    /// <summary>
    /// Shared tail of add, delete and import: fit the popup to the new content, close it, and have
    /// the layer table and formMain.gclass1_0 refresh.
    /// </summary>
    private void RefreshAfterChange()
    {
        ResizeToFitContent();
        Close();
        formMain.GIStable.RefreshLayerTable();
        formMain.gclass1_0.RequestRefresh();
    }
    /// <summary>
    /// Starts at index 1 so the pinned row 0 is never returned for deletion; items whose label Tag
    /// is null are skipped.
    /// </summary>
    private List<FavoritePage> GetSelectedPages()
    {
        List<FavoritePage> pages = new List<FavoritePage>();
        for (int i = 1; i < this.galleryPanel.Items.Count; i++)
        {
            if (this.galleryPanel.Items[i].Selected)
            {
                FavoritePage page = (FavoritePage)this.galleryPanel.Items[i].Label.Tag;
                if (page != null)
                {
                    pages.Add(page);
                }
            }
        }
        return pages;
    }
    /// <summary>
    /// Edits the one selected page in DataSourceTableEditor. The title and colour are captured
    /// before the dialog so that changes can be detected after it closes. Selecting the row 0 view
    /// model, or anything other than exactly one item, only disables the command.
    /// </summary>
    private void editCommand_Click(object sender, CommandEventArgs e)
    {
        try
        {
            if (this.galleryPanel.SelectedItems != null && this.galleryPanel.SelectedItems.Length == 1)
            {
                NGalleryItem nGalleryItem = this.galleryPanel.SelectedItems[0];
                FavoritePage page = (FavoritePage)nGalleryItem.Label.Tag;
                // Reference comparison with the row 0 view model.
                if (page == (object)formMain.GIStable.GetViewModel())
                {
                    this.editCommand.Enabled = false;
                }
                else
                {
                    string title = page.Title;
                    DataSourceTableEditor dataSourceTableEditor = new DataSourceTableEditor();
                    System.Drawing.Color color = page.Color;
                    dataSourceTableEditor.DataSource = page;
                    dataSourceTableEditor.ShowDialog();
                    dataSourceTableEditor.Dispose();
                    bool renamed = false;
                    // TryRename receives the old title; when it returns true the layer table is
                    // rebuilt and the item text update below is skipped.
                    if (this.dataSourceManager.TryRename(page, title))
                    {
                        renamed = true;
                        formMain.GIStable.RefreshLayerTable();
                    }
                    if (!renamed)
                    {
                        SetItemText(nGalleryItem, page);
                        // A colour change needs a full layer table refresh; otherwise resetting
                        // the editor is enough.
                        if (!AppHelpers.SameArgbColor(color, page.Color))
                        {
                            formMain.GIStable.RefreshLayerTable();
                        }
                        else
                        {
                            formMain.GIStable.ResetEditor();
                        }
                    }
                    ResizeToFitContent();
                    Close();
                    this.SelectFavorite(page);
                    formMain.GIStable.RefreshIfCurrent(page);
                    return;
                }
            }
            this.editCommand.Enabled = false;
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }
    /// <summary>
    /// Clears the selection, then selects the first item whose label Tag is this exact object; if
    /// none matches, nothing stays selected.
    /// </summary>
    private void SelectFavorite(BaseFavorite favorite)
    {
        this.galleryPanel.DeselectAll();
        for (int i = 0; i < this.galleryPanel.Items.Count; i++)
        {
            if (this.galleryPanel.Items[i].Label.Tag == (object)favorite)
            {
                this.galleryPanel.Items[i].Selected = true;
                return;
            }
        }
    }
    /// <summary>
    /// Takes the base favorites, adds those copied from ModelBridge, and inserts the view model at
    /// index 0; this creates the pinned row that the rest of the class protects.
    /// </summary>
    protected override List<BaseFavorite> GetFavoriteList()
    {
        List<BaseFavorite> favorites = base.GetFavoriteList();
        formMain.ModelBridge.CopyFavoritesTo(favorites);
        favorites.Insert(0, (BaseFavorite)formMain.GIStable.GetViewModel());
        return favorites;
    }
    /// <summary>
    /// Sets the panel to the computed size and grows the parent by 4 pixels each way while keeping
    /// its right edge and Y fixed. For example, Right 1000 and width 400 give parent X 596 and
    /// width 404.
    /// </summary>
    internal override void ResizeToFitContent()
    {
        var width = CalculateWidth();
        var height = CalculateHeight();
        var control = this.Parent;
        if (control != null)
        {
            control.Bounds = new Rectangle(control.Bounds.Right - width - 4, control.Location.Y, width + 4, height + 4);
        }

        Size = new Size(width, height);
    }
    /// <summary>
    /// The width fits the longest description plus a scaled 68-pixel margin, clamped to the scaled
    /// range 268..800. At scale 1, a 150-pixel text gives 218, which is raised to 268; a 900-pixel
    /// text gives 968, which is cut to 800.
    /// </summary>
    private int CalculateWidth()
    {
        var text = this.formMain.ModelBridge.GetLongestDescription();
        var minWidth = AppHelpers.ScaleHorizontal(268);
        var maxWidth = AppHelpers.ScaleHorizontal(800);
        var width = AppHelpers.MeasureTextWidth(text, this.galleryPanel.Font) + AppHelpers.ScaleHorizontal(68);

        return Math.Min(maxWidth, Math.Max(minWidth, width));
    }
    /// <summary>
    /// The height covers the gallery's top offset, two rows beyond the favorite count, 18 pixels
    /// and the select button, clamped to 180..800 without scaling. With Y 30, 5 favorites, 32-pixel
    /// rows and a 25-pixel button: 30 + 7*32 + 18 + 25 = 297.
    /// </summary>
    private int CalculateHeight()
    {
        int rowCount = formMain.ModelBridge.FavoriteCount() + 2;
        int minHeight = 180;

        Point location = this.galleryPanel.Location;
        int height = location.Y + rowCount * GetRowHeight() + 18 + this.btnSelect.Height;

        return Math.Min(800, Math.Max(minHeight, height));
    }
    /// <summary>
    /// Picking a FavoritePage hands it to the picker and closes the popup; any other favorite type
    /// is ignored.
    /// </summary>
    internal override void OnFavoriteSelected(BaseFavorite favorite)
    {
        FavoritePage page = favorite as FavoritePage;
        if (page != null)
        {
            dataSourcePicker.SelectAndNotify(page);
            ClosePopup();
        }
    }
    private void importCommand_Click(object sender, CommandEventArgs e)
    {
        try
        {
            ImportFromFile();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }
    /// <summary>
    /// Cancelling the dialog stops here. A file that yields no pages shows an error naming the file
    /// without its extension; otherwise the pages are imported and the popup is refreshed.
    /// </summary>
    private void ImportFromFile()
    {
        string path = ChooseImportFile();

        if (path == null)
        {
            return;
        }
        List<FavoritePage> pages = this.ReadPagesFrom(path);
        if (pages != null && pages.Count != 0)
        {
            this.dataSourceManager.ImportPages(pages);
            this.RefreshAfterChange();
            return;
        }
        FormMessage.ShowTextWithCaptionAndIcon(string.Format(Localizer2.GetLocalizedString("9533"), Path.GetFileNameWithoutExtension(path)), this.Title, MessageBoxIcon.Hand);
    }
    /// <summary>
    /// Returns the chosen path, or null on cancel. The initial folder is read from locationPaths
    /// slot 40, and the chosen file's folder is stored back in the same slot, so the next import
    /// starts there. The dialog is disposed in finally even if showing it throws.
    /// </summary>
    private string ChooseImportFile()
    {
        OpenFileDialog openFileDialog = new OpenFileDialog();
        string result;
        try
        {
            openFileDialog.Filter = Localizer2.GetLocalizedString("2094");
            openFileDialog.Title = Localizer2.GetLocalizedString("9531");
            openFileDialog.InitialDirectory = this.formMain.locationPaths.GetPath(40);
            if (openFileDialog.ShowDialog() != DialogResult.OK)
            {
                result = null;
            }
            else
            {
                string fileName = openFileDialog.FileName;
                this.formMain.locationPaths.SetPath(40, Path.GetDirectoryName(fileName));
                result = fileName;
            }
        }
        finally
        {
            openFileDialog.Dispose();
        }
        return result;
    }
    /// <summary>
    /// If a .db file sits next to the chosen path, pages are read from the stored record of a
    /// ProjectFile opened on that path; otherwise the .chi file with the same base name is loaded.
    /// Both fill a dictionary keyed by int, so the result holds one page per key, in the
    /// dictionary's enumeration order.
    /// </summary>
    private List<FavoritePage> ReadPagesFrom(string path)
    {
        Dictionary<int, FavoritePage> favoritesById = new Dictionary<int, FavoritePage>();
        if (File.Exists(Path.ChangeExtension(path, ".db")))
        {
            new ProjectFile(path, false).ReadStoredRecord(stream => this.dataSourceManager.ReadPages(stream, favoritesById));
        }
        else
        {
            string chiPath = Path.ChangeExtension(path, ".chi");
            this.dataSourceManager.LoadPagesFrom(chiPath, favoritesById);
        }
        return favoritesById.Values.Select((FavoritePage page) => page).ToList<FavoritePage>();
    }
    /// <summary>
    /// Saves the current pages through the data source manager; failures go to the error dialog.
    /// </summary>
    private void defaultsCommand_Click(object sender, CommandEventArgs e)
    {
        try
        {
            dataSourceManager.SavePages();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }
}

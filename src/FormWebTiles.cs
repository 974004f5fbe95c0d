/*
 * A dialog for editing a collection of web tile layers, handed in through Tiles and handed back
 * through Tiles and IsAccepted. The caller must assign Tiles before the form loads, because Load
 * copies its entries into m_UpdatedList and fills the gallery from that working dictionary.
 * Selecting exactly one gallery item shows that tile's text in txtContent. ApplyContentChanges
 * parses edited text back into the tile before any selection change, add, open, paste or OK. The
 * toolbar commands and drag moves change list membership or order, and each sets m_IsLayerUpdated.
 * On OK, Tiles is rebuilt in gallery display order, but only if something changed.
 */
using Nevron.UI.WinForm.Controls;
using PCSWMM.Utility;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

public class FormWebTiles : HelpAwareForm
{
    #region --> Private Variables

    /// <summary>
    /// Taken from AppContext.MainForm in the constructor; it becomes the dialog's Owner and
    /// supplies the gallery fill color on load.
    /// </summary>
    private FormMain m_MainForm;
    ///<summary>
    ///This control will serve as a container for the ToolStrip commands.
    ///</summary>
    private StyledToolbar m_ToolStripController;

    /// <summary>
    /// Add a new web tile layer
    /// </summary>
    private NCommand m_AddCommand;

    /// <summary>
    /// Open web tile layers from a file
    /// </summary>
    private NCommand m_OpenCommand;

    /// <summary>
    /// Holds the commands that change the display order
    /// </summary>
    private NCommand m_MoveCommand;

    /// <summary>
    /// Move web tile layer to the top of the display order
    /// </summary>
    private NCommand m_MoveToTopCommand;

    /// <summary>
    /// Move web tile layer up in display order
    /// </summary>
    private NCommand m_MoveUpCommand;

    /// <summary>
    /// Move web tile layer down in display order
    /// </summary>
    private NCommand m_MoveDownCommand;

    /// <summary>
    /// Move web tile layer to the bottom of the display order
    /// </summary>
    private NCommand m_MoveToBottomCommand;

    /// <summary>
    /// Copy to clipboard
    /// </summary>
    private NCommand m_CopyCommand;
    /// <summary>
    /// Paste is enabled when a selection change finds text on the clipboard, or right after a
    /// successful copy.
    /// </summary>
    private NCommand m_PasteCommand;

    /// <summary>
    /// Remove
    /// </summary>
    private NCommand m_RemoveCommand;
    /// <summary>
    /// Caller-supplied map of layer name to tile. It is read once on load and is cleared and
    /// refilled on OK only when m_IsLayerUpdated is true.
    /// </summary>
    internal Dictionary<string, WebTileLayerInfo> Tiles;
    /// <summary>
    /// Working dictionary keyed case-insensitively by layer name; its enumeration order is what
    /// FillList shows. It holds the same tile instances as Tiles, so field edits made here reach
    /// those instances.
    /// </summary>
    private Dictionary<string, WebTileLayerInfo> m_UpdatedList;

    /// <summary>
    /// Stores which tile is presently being modified.
    /// </summary>
    private WebTileLayerInfo m_CurrentTile;
    /// <summary>
    /// Set by any change to membership, order or tile fields; it is the only gate for rebuilding
    /// Tiles and setting m_IsAccepted in btnOK_Click.
    /// </summary>
    private bool m_IsLayerUpdated;
    /// <summary>
    /// Set by every TextChanged on txtContent, including programmatic ones. The selection handler
    /// therefore clears it after loading text, so only user typing is left pending for
    /// ApplyContentChanges.
    /// </summary>
    private bool m_IsCurrentLayerUpdated;
    /// <summary>
    /// Becomes true only in btnOK_Click, and only when there were changes to write back.
    /// </summary>
    private bool m_IsAccepted;
    #endregion

    #region --> Constructor

    /// <summary>
    /// The order matters: CreateToolbar needs lstWebTiles from InitializeComponent for its
    /// alignment, and ApplyLocalizedText writes text into the commands that CreateToolbar creates.
    /// </summary>
    public FormWebTiles()
    {
        this.HelpTopic = 96;
        this.InitializeComponent();
        this.CreateToolbar();
        this.ApplyLocalizedText();
        this.m_IsAccepted = false;
        this.m_MainForm = AppContext.MainForm;
        this.Owner = this.m_MainForm;
        AppHelpers.ConfigureDialog(this, null, this.btnCancel, new Action<System.Windows.Forms.Form>(FormMain.ApplyButtonTheme));
        this.Load += new System.EventHandler(this.FormWebTiles_Load);
        this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
        this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FormWebTiles_KeyDown);
        // KeyPreview routes Ctrl+C and Ctrl+V to FormWebTiles_KeyDown before the focused child
        // control handles them.
        this.KeyPreview = true;
    }

    #endregion

    #region --> Public Methods

    /// <summary>
    /// Returns false after Cancel, and also after OK when nothing was changed, because Tiles is
    /// left as it was in both cases.
    /// </summary>
    internal bool IsAccepted()
    {
        return this.m_IsAccepted;
    }

    #endregion

    #region --> Private Methods

    /// <summary>
    /// The shortcuts are skipped while txtContent has focus, so normal text copy and paste still
    /// work there. The handlers are called with null sender and args, which they never read.
    /// </summary>
    private void FormWebTiles_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
    {
        if (!this.txtContent.Focused)
        {
            if (e.Control && e.KeyCode == System.Windows.Forms.Keys.C)
            {
                this.CopyCommand_Click(null, null);
            }
            else
            {
                if (e.Control && e.KeyCode == System.Windows.Forms.Keys.V)
                {
                    this.PasteCommand_Click(null, null);
                }
            }
        }
    }

    /// <summary>
    /// Pending text edits are committed first, so typing followed directly by OK still counts as a
    /// change.
    /// </summary>
    void btnOK_Click(object sender, EventArgs e)
    {
        this.ApplyContentChanges();
        if (this.m_IsLayerUpdated)
        {
            // Clearing and re-adding in gallery index order makes Tiles follow the display order,
            // including drag and toolbar moves that exist only in the gallery.
            this.Tiles.Clear();
            for (int i = 0; i < this.lstWebTiles.Items.Count; i++)
            {
                WebTileLayerInfo tile = (WebTileLayerInfo)this.lstWebTiles.Items[i].Label.Tag;
                // A name already added in this loop would make Add throw; the tile is renamed in
                // place to a unique key before it is added.
                if (Tiles.ContainsKey(tile.LayerName))
                {
                    tile.LayerName = LayerControl.MakeUniqueKey(this.Tiles, tile.LayerName);
                }
                this.Tiles.Add(tile.LayerName, tile);
            }
            this.m_IsAccepted = true;
        }
    }

    #region --> FormLoad

    /// <summary>
    /// Styles the gallery, wires its events, copies Tiles into the working dictionary and shows it;
    /// this is the first point where Tiles is read.
    /// </summary>
    private void FormWebTiles_Load(object sender, System.EventArgs e)
    {
        NUIManager.ApplyPalette(this);
        this.BackColor = NUIManager.Palette.Control;

        this.lstWebTiles.FillInfo.Draw = true;
        this.lstWebTiles.FillInfo.FillStyle = FillStyle.SolidColor;
        this.lstWebTiles.FillInfo.Color = this.m_MainForm.color_3;
        this.lstWebTiles.ItemLayout = GalleryPanelLayout.Vetical;
        this.lstWebTiles.ShowFocusRect = false;
        this.lstWebTiles.SelectionMode = GalleryPanelSelectionMode.MultipleExtended;
        this.lstWebTiles.ItemSelectionChanged += new NGalleryItemSelectionChangedEventHandler(lstWebTiles_ItemSelectionChanged);

        // Rows span the full list width; their height is the font height plus 12, so a 13 pixel
        // font gives 25 pixel rows.
        this.lstWebTiles.ItemSize = new Nevron.GraphicsCore.NSize(this.lstWebTiles.Width, this.lstWebTiles.Font.Height + 12);

        this.lstWebTiles.AddItemMovedHandler(new GalleryDragPanel.ItemMovedHandler(this.OnItemMoved));

        // Because the comparer ignores case, two Tiles keys that differ only in case would collide
        // and Add would throw here.
        this.m_UpdatedList = new Dictionary<string, WebTileLayerInfo>(StringComparer.InvariantCultureIgnoreCase);
        foreach (KeyValuePair<string, WebTileLayerInfo> item in this.Tiles)
        {
            this.m_UpdatedList.Add(item.Key, item.Value);
        }

        this.FillList();

        // Cleared after FillList so that loading the list does not count as an edit.
        this.m_IsLayerUpdated = false;

        // Hooked only at the end of Load, after the initial setup is done.
        this.txtContent.TextChanged += new System.EventHandler(this.txtContent_TextChanged);
    }

    /// <summary>
    /// A drag reorder changes only the gallery; btnOK_Click picks up the new order from the item
    /// indexes.
    /// </summary>
    private void OnItemMoved(object sender, GalleryItemEventArgs e)
    {
        this.m_IsLayerUpdated = true;
    }

    private void txtContent_TextChanged(object sender, EventArgs e)
    {
        this.m_IsCurrentLayerUpdated = true;
    }

    /// <summary>
    /// Rebuilds every item from m_UpdatedList's enumeration order, so the gallery's current order
    /// and selection are discarded. A manual reorder followed by open, paste or remove shows the
    /// dictionary order again.
    /// </summary>
    private void FillList()
    {
        this.lstWebTiles.Items.Clear();
        foreach (WebTileLayerInfo item in this.m_UpdatedList.Values)
        {
            var i = this.CreateItem(item);
            this.lstWebTiles.Items.Add(i);
        }
    }

    /// <summary>
    /// The tile object is stored in Label.Tag. btnOK_Click, GetSelectedTiles and UpdateItemText all
    /// cast or compare that Tag, so every item must be built here.
    /// </summary>
    private NGalleryItem CreateItem(WebTileLayerInfo tile)
    {
        NGalleryItem item = new NGalleryItem();
        item.Label.Text = tile.Caption;
        item.Label.Tag = tile;
        item.Label.Image = PCSWMM.Properties.Resources._16_world;
        return item;
    }

    #endregion

    #region --> Update Content

    /// <summary>
    /// Commits edits to the previously shown tile while m_CurrentTile still points at it, then
    /// loads the new selection into the editor and updates command states.
    /// </summary>
    private void lstWebTiles_ItemSelectionChanged(object sender, NGalleryItemSelectionChangedEventArgs e)
    {
        NGalleryItem[] items = this.lstWebTiles.SelectedItems;
        bool isSingle = false;
        int theItemIndex = -1;
        this.ApplyContentChanges();
        this.m_CurrentTile = null;
        try
        {
            // The clipboard is checked on every selection change, because its contents can change
            // while the dialog is open.
            this.m_PasteCommand.Enabled = AppHelpers.ClipboardHasText();

            if (items != null && items.Length > 0)
            {
                this.m_RemoveCommand.Enabled = true;
                this.m_CopyCommand.Enabled = true;

                if (items.Length == 1)
                {
                    // With exactly one item selected, the editor shows the tile's Source followed
                    // by its opacity and description lines, which is the text ApplyContentChanges
                    // parses back.
                    this.m_CurrentTile = (WebTileLayerInfo)items[0].Label.Tag;
                    this.txtContent.Text = this.m_CurrentTile.Source
                        + this.m_CurrentTile.ToOpacityLine()
                        + this.m_CurrentTile.ToDescriptionLine();
                    this.txtContent.ReadOnly = false;
                    isSingle = true;
                    theItemIndex = items[0].Index;
                }
                else
                {
                    // With several items selected, a localized message replaces the content and
                    // the box becomes read-only, so no single tile can receive the edits.
                    this.txtContent.Text = Localizer2.GetLocalizedString("7800");
                    this.txtContent.ReadOnly = true;
                }
            }
            else
            {
                this.m_RemoveCommand.Enabled = false;
                this.m_CopyCommand.Enabled = false;
                this.txtContent.Text = string.Empty;
                this.txtContent.ReadOnly = true;
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        finally
        {
            // Setting txtContent.Text above fires TextChanged, so the flag is cleared here to undo
            // that.
            this.m_IsCurrentLayerUpdated = false;
            // Moving needs exactly one selection with room to move. With 3 items and index 0
            // selected, top and up are off and down and bottom are on; with index 2 it is the
            // reverse.
            this.m_MoveToTopCommand.Enabled = this.m_MoveUpCommand.Enabled = isSingle && theItemIndex > 0;
            this.m_MoveDownCommand.Enabled = this.m_MoveToBottomCommand.Enabled = isSingle && theItemIndex < this.lstWebTiles.Items.Count - 1;
        }
    }

    #endregion

    #region --> CreateToolbar

    /// <summary>
    /// Builds the toolbar with Add and Open as top-level commands 0 and 1 (ApplyLocalizedText
    /// addresses them by those indexes), then Move as a drop-down, then Copy, Paste and Remove.
    /// </summary>
    private void CreateToolbar()
    {
        this.m_ToolStripController = new StyledToolbar();
        this.m_ToolStripController.DefaultCommandStyle = CommandStyle.ImageAndText;
        this.Controls.Add(this.m_ToolStripController);

        // Add Command
        this.m_AddCommand = new NCommand();
        this.m_AddCommand.Properties.TooltipHeading = false;
        this.m_AddCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_addShape;
        this.m_AddCommand.Click += new CommandEventHandler(this.AddCommand_Click);
        this.m_ToolStripController.Commands.Add(this.m_AddCommand);

        // Open
        this.m_OpenCommand = new NCommand();
        this.m_OpenCommand.Properties.TooltipHeading = false;
        this.m_OpenCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_openProject;
        this.m_OpenCommand.Click += new CommandEventHandler(this.OpenCommand_Click);
        this.m_ToolStripController.Commands.Add(this.m_OpenCommand);

        // Move
        this.m_MoveCommand = new NCommand();
        this.m_MoveCommand.Properties.TooltipHeading = false;
        this.m_MoveCommand.Properties.MenuOptions.Shadow = false;
        this.m_MoveCommand.Properties.ShowArrowStyle = ShowArrowStyle.RenderArrow;
        this.m_MoveCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources.move_up_down16;
        this.m_ToolStripController.Commands.Add(this.m_MoveCommand);

        // Move To Top
        this.m_MoveToTopCommand = new NCommand();
        this.m_MoveToTopCommand.Click += new CommandEventHandler(this.MoveToTopCommand_Click);
        this.m_MoveCommand.Commands.Add(this.m_MoveToTopCommand);

        // Move Up
        this.m_MoveUpCommand = new NCommand();
        this.m_MoveUpCommand.Properties.BeginGroup = true;
        this.m_MoveUpCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources.moveUp16;
        this.m_MoveUpCommand.Click += new CommandEventHandler(this.MoveUpCommand_Click);
        this.m_MoveCommand.Commands.Add(this.m_MoveUpCommand);

        // Move Down
        this.m_MoveDownCommand = new NCommand();
        this.m_MoveDownCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources.moveDown16;
        this.m_MoveDownCommand.Click += new CommandEventHandler(this.MoveDownCommand_Click);
        this.m_MoveCommand.Commands.Add(this.m_MoveDownCommand);

        // Move To Bottom
        this.m_MoveToBottomCommand = new NCommand();
        this.m_MoveToBottomCommand.Properties.BeginGroup = true;
        this.m_MoveToBottomCommand.Click += new CommandEventHandler(this.MoveToBottomCommand_Click);
        this.m_MoveCommand.Commands.Add(this.m_MoveToBottomCommand);

        // Copy
        this.m_CopyCommand = new NCommand();
        this.m_CopyCommand.Properties.TooltipHeading = false;
        this.m_CopyCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_copy;
        this.m_CopyCommand.Click += new CommandEventHandler(this.CopyCommand_Click);
        this.m_ToolStripController.Commands.Add(this.m_CopyCommand);

        // Paste
        this.m_PasteCommand = new NCommand();
        this.m_PasteCommand.Properties.TooltipHeading = false;
        this.m_PasteCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_paste;
        this.m_PasteCommand.Click += new CommandEventHandler(this.PasteCommand_Click);
        this.m_ToolStripController.Commands.Add(this.m_PasteCommand);

        // Remove
        this.m_RemoveCommand = new NCommand();
        this.m_RemoveCommand.Properties.TooltipHeading = false;
        this.m_RemoveCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_deleteShape;
        this.m_RemoveCommand.Click += new CommandEventHandler(this.RemoveCommand_Click);
        this.m_ToolStripController.Commands.Add(this.m_RemoveCommand);

        // Places the toolbar above the gallery, aligned to its right edge.
        LayoutHelpers.AlignAboveRight(this.m_ToolStripController, this.lstWebTiles);
    }

    /// <summary>
    /// Commits pending edits, then creates a tile named uniquely against m_UpdatedList from the
    /// base "webtiles". It adds the tile to the end of both the dictionary and the gallery and
    /// leaves it as the only selected item.
    /// </summary>
    private void AddCommand_Click(object sender, CommandEventArgs e)
    {
        try
        {
            this.ApplyContentChanges();
            this.m_CurrentTile = new WebTileLayerInfo();
            this.m_CurrentTile.LayerName = LayerControl.MakeUniqueKey(this.m_UpdatedList, "webtiles");
            // BuildSource gives the new tile its initial Source before it is shown.
            this.m_CurrentTile.BuildSource();
            this.m_UpdatedList.Add(this.m_CurrentTile.LayerName, this.m_CurrentTile);
            this.m_IsLayerUpdated = true;
            NGalleryItem i = this.CreateItem(this.m_CurrentTile);
            this.lstWebTiles.Items.Add(i);
            this.lstWebTiles.DeselectAllButOne(i);
            i.Selected = true;
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Runs only when a tile is shown and its text was edited. It parses txtContent into a fresh
    /// tile, so a line removed from the text also clears that value rather than keeping the old
    /// one.
    /// </summary>
    private void ApplyContentChanges()
    {
        if (this.m_CurrentTile != null && this.m_IsCurrentLayerUpdated)
        {
            // The flag is cleared before parsing, so calling this again without new typing does
            // nothing.
            this.m_IsCurrentLayerUpdated = false;
            WebTileLayerInfo tmp = new WebTileLayerInfo();
            foreach (string item in this.txtContent.Lines)
            {
                string a = item;

                if (string.IsNullOrEmpty(a) == false)
                {
                    a = a.Trim();

                    // Blank lines, and lines shorter than 3 characters after trimming such as
                    // "ab", are never passed to ParseLine.
                    if (a.Length >= 3)
                    {
                        tmp.ParseLine(a);
                    }
                }
            }

            // If the source is unchanged, only the description and opacity are compared and
            // copied. A changed source replaces the source, description and opacity, and refreshes the list
            // caption when it differs.
            if (this.m_CurrentTile.Source == tmp.Source)
            {
                if (this.m_CurrentTile.Description != tmp.Description)
                {
                    this.m_CurrentTile.Description = tmp.Description;
                    this.m_IsLayerUpdated = true;
                }
                if (this.m_CurrentTile.Opacity != tmp.Opacity)
                {
                    this.m_CurrentTile.Opacity = tmp.Opacity;
                    this.m_IsLayerUpdated = true;
                }
            }
            else
            {
                this.m_CurrentTile.Source = tmp.Source;
                this.m_CurrentTile.Description = tmp.Description;
                this.m_CurrentTile.Opacity = tmp.Opacity;

                // The gallery label is refreshed only on this path, when the Source has changed.
                if (this.m_CurrentTile.Caption != tmp.Caption)
                {
                    this.m_CurrentTile.Caption = tmp.Caption;
                    this.UpdateItemText(this.m_CurrentTile);
                }
                this.m_IsLayerUpdated = true;
            }
        }
    }

    /// <summary>
    /// Finds the first item whose Tag is this exact instance (a reference comparison) and sets its
    /// label from Caption.
    /// </summary>
    private void UpdateItemText(WebTileLayerInfo theLayer)
    {
        for (int i = 0; i < this.lstWebTiles.Items.Count; i++)
        {
            var item = this.lstWebTiles.Items[i];
            if (item.Label.Tag == theLayer)
            {
                item.Label.Text = theLayer.Caption;
                break;
            }
        }
    }

    /// <summary>
    /// Commits pending edits, asks for a file, and merges its lines into m_UpdatedList through
    /// ParseTileLines before rebuilding the list.
    /// </summary>
    private void OpenCommand_Click(object sender, CommandEventArgs e)
    {
        OpenFileDialog dialog = new OpenFileDialog();
        try
        {
            this.ApplyContentChanges();
            // The filter is the localized description followed by "; *.ini".
            dialog.Filter = Localizer2.GetLocalizedString("8358") + "; *.ini";
            dialog.FilterIndex = 2;
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                LayerControl.ParseTileLines(System.IO.File.ReadAllLines(dialog.FileName), this.m_UpdatedList);
                this.FillList();
                this.m_IsLayerUpdated = true;
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        finally
        {
            // Disposed in finally, so the dialog is released after cancel, success or an error.
            dialog.Dispose();
            dialog = null;
        }
    }

    /// <summary>
    /// Writes the selected tiles, in display order, to the clipboard as tile file text; with
    /// nothing selected it clears the clipboard.
    /// </summary>
    private void CopyCommand_Click(object sender, CommandEventArgs e)
    {
        try
        {
            var items = this.GetSelectedTiles();

            if (items != null && items.Count > 0)
            {
                System.Windows.Forms.Clipboard.SetText(LayerControl.BuildTileFileText(items));
                this.m_PasteCommand.Enabled = true;
            }
            else
            {
                System.Windows.Forms.Clipboard.Clear();
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Commits pending edits, then merges the clipboard text into m_UpdatedList in the same way as
    /// opening a file.
    /// </summary>
    private void PasteCommand_Click(object sender, CommandEventArgs e)
    {
        try
        {
            this.ApplyContentChanges();
            string clipboardText = System.Windows.Forms.Clipboard.GetText();
            if (string.IsNullOrEmpty(clipboardText))
            {
                return;
            }
            // Lines are split only on CRLF and empty entries are dropped, so text separated by a
            // bare LF stays in one entry.
            LayerControl.ParseTileLines(clipboardText.Split(new string[]
            {
                "\r\n"
            }, StringSplitOptions.RemoveEmptyEntries), this.m_UpdatedList);
            this.FillList();
            this.m_IsLayerUpdated = true;
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Asks for confirmation using the single-item or the count-based question, then removes each
    /// selected tile from m_UpdatedList by its LayerName.
    /// </summary>
    private void RemoveCommand_Click(object sender, CommandEventArgs e)
    {
        try
        {
            var items = this.GetSelectedTiles();
            if (items != null && items.Count > 0)
            {
                string question;
                if (items.Count == 1)
                {
                    question = string.Format(Localizer2.GetLocalizedString("1303"), items[0].Caption);
                }
                else
                {
                    question = string.Format(Localizer2.GetLocalizedString("6804"), items.Count);
                }
                if (FormMessage.ShowTextWithKindAndIcon(question, MessageButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) != PCSWMM.Utility.DlgResult.Yes)
                {
                    return;
                }
                this.m_IsLayerUpdated = true;
                for (int i = 0; i < items.Count; i++)
                {
                    this.m_UpdatedList.Remove(items[i].LayerName);
                }
                this.FillList();
                // FillList leaves nothing selected, so the selection handler is called directly to
                // clear the editor and disable the commands that need a selection. It ignores the
                // null args.
                this.lstWebTiles_ItemSelectionChanged(this.lstWebTiles, null);
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Walks every item instead of SelectedItems, so the result follows display order. It returns
    /// an empty list, never null, when nothing is selected.
    /// </summary>
    private List<WebTileLayerInfo> GetSelectedTiles()
    {
        List<WebTileLayerInfo> selected = new System.Collections.Generic.List<WebTileLayerInfo>();
        for (int i = 0; i < this.lstWebTiles.Items.Count; i++)
        {
            NGalleryItem item = this.lstWebTiles.Items[i];
            if (item.Selected)
            {
                WebTileLayerInfo tile = (WebTileLayerInfo)item.Label.Tag;
                selected.Add(tile);
            }
        }
        return selected;
    }

    #endregion

    #region --> ApplyLocalizedText

    /// <summary>
    /// Sets all visible text. Each tooltip is built from the command's text in bold, two line
    /// breaks and a localized description, so Properties.Text must be set before its tooltip.
    /// </summary>
    private void ApplyLocalizedText()
    {
        this.Text = Localizer2.GetLocalizedString("9245");
        this.lblWebTiles.Text = Localizer2.GetLocalizedString("9246") + AppConstants.ColonSeparator();
        this.lblContent.Text = Localizer2.GetLocalizedString("8630") + AppConstants.ColonSeparator();
        this.btnOK.Text = Localizer2.GetLocalizedString("66");
        this.btnCancel.Text = Localizer2.GetLocalizedString("32");
        this.m_ToolStripController.Commands[0].Properties.Text = Localizer2.GetLocalizedString("37"); // Add
        this.m_ToolStripController.Commands[1].Properties.Text = Localizer2.GetLocalizedString("218"); // Open
        this.m_CopyCommand.Properties.Text = Localizer2.GetLocalizedString("451");
        this.m_PasteCommand.Properties.Text = Localizer2.GetLocalizedString("993");
        this.m_RemoveCommand.Properties.Text = Localizer2.GetLocalizedString("35");
        this.m_MoveCommand.Properties.Text = Localizer2.GetLocalizedString("5659"); // Move
        this.m_MoveToTopCommand.Properties.Text = Localizer2.GetLocalizedString("1639"); // Move to top
        this.m_MoveUpCommand.Properties.Text = Localizer2.GetLocalizedString("1397");
        this.m_MoveDownCommand.Properties.Text = Localizer2.GetLocalizedString("1398");
        this.m_MoveToBottomCommand.Properties.Text = Localizer2.GetLocalizedString("1640");
        this.lblMore.Text = Localizer2.GetLocalizedString("9247") + "...";

        // This method runs once from the constructor, so the link handler is attached once.
        this.lblMore.LinkClicked += new LinkLabelLinkClickedEventHandler(this.lblMore_LinkClicked);


        this.m_ToolStripController.Commands[0].Properties.TooltipText // Add
            = string.Format("<b>{0}</b><br/><br/>", this.m_ToolStripController.Commands[0].Properties.Text) + Localizer2.GetLocalizedString("9248");
        this.m_ToolStripController.Commands[1].Properties.TooltipText // Open 
            = string.Format("<b>{0}</b><br/><br/>", this.m_ToolStripController.Commands[1].Properties.Text) + Localizer2.GetLocalizedString("9249");
        this.m_MoveCommand.Properties.TooltipText // Move 
            = string.Format("<b>{0}</b><br/><br/>", this.m_MoveCommand.Properties.Text) + Localizer2.GetLocalizedString("9250");
        this.m_CopyCommand.Properties.TooltipText // Copy 
            = string.Format("<b>{0}</b><br/><br/>", this.m_CopyCommand.Properties.Text) + Localizer2.GetLocalizedString("9251");
        this.m_PasteCommand.Properties.TooltipText // Paste 
            = string.Format("<b>{0}</b><br/><br/>", this.m_PasteCommand.Properties.Text) + Localizer2.GetLocalizedString("9252");
        this.m_RemoveCommand.Properties.TooltipText // Remove 
            = string.Format("<b>{0}</b><br/><br/>", this.m_RemoveCommand.Properties.Text) + Localizer2.GetLocalizedString("9253");

    }

    #endregion

    #region --> lblMore_LinkClicked

    private void lblMore_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
        LayerControl.OpenWebTilesHelp();
    }

    #endregion

    #region --> Position

    /// <summary>
    /// Each move handler follows the same steps: get the single selection, clear the selection,
    /// remove and reinsert the item, select only it again and mark the list changed.
    /// </summary>
    private void MoveToTopCommand_Click(object sender, CommandEventArgs e)
    {
        try
        {
            NGalleryItem item = this.GetSingleSelectedItem();
            if (item == null)
            {
                return;
            }
            if (item.Index > 0)
            {
                this.lstWebTiles.DeselectAllButOne(null);
                this.lstWebTiles.Items.RemoveAt(item.Index);
                this.lstWebTiles.Items.Insert(0, item);
                this.lstWebTiles.DeselectAllButOne(item);
                item.Selected = true;
                this.m_IsLayerUpdated = true;
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    private void MoveUpCommand_Click(object sender, CommandEventArgs e)
    {
        try
        {
            NGalleryItem item = this.GetSingleSelectedItem();
            if (item == null)
            {
                return;
            }
            // Example: with index 2 selected, the item is removed and reinserted at index 1.
            int index = item.Index;
            if (index > 0)
            {
                this.lstWebTiles.DeselectAllButOne(null);
                this.lstWebTiles.Items.RemoveAt(index);
                index--;
                this.lstWebTiles.Items.Insert(index, item);
                this.lstWebTiles.DeselectAllButOne(item);
                item.Selected = true;
                this.m_IsLayerUpdated = true;
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    private void MoveDownCommand_Click(object sender, CommandEventArgs e)
    {
        try
        {
            NGalleryItem item = this.GetSingleSelectedItem();
            if (item == null)
            {
                return;
            }
            int index = item.Index;
            if (index < this.lstWebTiles.Items.Count - 1)
            {
                this.lstWebTiles.DeselectAllButOne(null);
                this.lstWebTiles.Items.RemoveAt(index);
                index++;
                // Example: with 3 items and index 1 selected, removal leaves 2 items; the target
                // index 2 is not below the count of 2, so the item is appended instead of
                // inserted.
                if (index >= this.lstWebTiles.Items.Count)
                {
                    this.lstWebTiles.Items.Add(item);
                }
                else
                {
                    this.lstWebTiles.Items.Insert(index, item);
                }
                this.lstWebTiles.DeselectAllButOne(item);
                item.Selected = true;
                this.m_IsLayerUpdated = true;
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    private void MoveToBottomCommand_Click(object sender, CommandEventArgs e)
    {
        try
        {
            NGalleryItem item = this.GetSingleSelectedItem();
            if (item == null)
            {
                return;
            }
            if (item.Index < this.lstWebTiles.Items.Count - 1)
            {
                this.lstWebTiles.DeselectAllButOne(null);
                this.lstWebTiles.Items.RemoveAt(item.Index);
                this.lstWebTiles.Items.Add(item);
                this.lstWebTiles.DeselectAllButOne(item);
                item.Selected = true;
                this.m_IsLayerUpdated = true;
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Returns null unless exactly one item is selected, which makes every move command a no-op for
    /// multiple or empty selections.
    /// </summary>
    private NGalleryItem GetSingleSelectedItem()
    {
        NGalleryItem[] selectedItems = this.lstWebTiles.SelectedItems;
        if (selectedItems != null && selectedItems.Length == 1)
        {
            return selectedItems[0];
        }
        return null;
    }

    #endregion

    #endregion

    #region Designer code

    private System.ComponentModel.IContainer components = null;
    private System.Windows.Forms.Label lblContent;
    private Nevron.UI.WinForm.Controls.NTextBox txtContent;
    private System.Windows.Forms.Label lblWebTiles;
    private GalleryDragPanel lstWebTiles;
    private Nevron.UI.WinForm.Controls.NButton btnCancel;
    private Nevron.UI.WinForm.Controls.NButton btnOK;
    private System.Windows.Forms.LinkLabel lblMore;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        // Only the designer container is disposed here; the toolbar and the designer controls are
        // in Controls and are disposed with the form by base.Dispose.
        if (disposing && (components != null)) {
      components.Dispose();
    }
    base.Dispose(disposing);
  }

  #region Windows Form Designer generated code

  /// <summary>
  /// Required method for Designer support - do not modify
  /// the contents of this method with the code editor.
  /// </summary>
  private void InitializeComponent()
    {
        this.lblContent = new System.Windows.Forms.Label();
        this.txtContent = new Nevron.UI.WinForm.Controls.NTextBox();
        this.lblWebTiles = new System.Windows.Forms.Label();
        this.lstWebTiles = new GalleryDragPanel();
        this.btnCancel = new Nevron.UI.WinForm.Controls.NButton();
        this.btnOK = new Nevron.UI.WinForm.Controls.NButton();
        this.lblMore = new System.Windows.Forms.LinkLabel();
        ((System.ComponentModel.ISupportInitialize)(this.lstWebTiles)).BeginInit();
        this.SuspendLayout();
        // 
        // lblContent
        // 
        this.lblContent.AutoSize = true;
        this.lblContent.Location = new System.Drawing.Point(305, 12);
        this.lblContent.Name = "lblContent";
        this.lblContent.Size = new System.Drawing.Size(58, 13);
        this.lblContent.TabIndex = 42;
        this.lblContent.Text = "Expression";
        // 
        // txtContent
        // 
        this.txtContent.Location = new System.Drawing.Point(308, 28);
        this.txtContent.Multiline = true;
        this.txtContent.Name = "txtContent";
        this.txtContent.Size = new System.Drawing.Size(460, 368);
        this.txtContent.TabIndex = 2;
        // 
        // lblWebTiles
        // 
        this.lblWebTiles.AutoSize = true;
        this.lblWebTiles.Location = new System.Drawing.Point(12, 12);
        this.lblWebTiles.Name = "lblWebTiles";
        this.lblWebTiles.Size = new System.Drawing.Size(54, 13);
        this.lblWebTiles.TabIndex = 40;
        this.lblWebTiles.Text = "Attributes:";
        // 
        // lstWebTiles
        // 
        this.lstWebTiles.FillInfo.Draw = false;
        this.lstWebTiles.FillInfo.FillStyle = Nevron.UI.WinForm.Controls.FillStyle.SolidColor;
        this.lstWebTiles.ItemLayout = Nevron.UI.WinForm.Controls.GalleryPanelLayout.Vetical;
        this.lstWebTiles.Location = new System.Drawing.Point(15, 28);
        this.lstWebTiles.Name = "lstWebTiles";
        this.lstWebTiles.ShadowInfo.Draw = false;
        this.lstWebTiles.ShowFocusRect = false;
        this.lstWebTiles.Size = new System.Drawing.Size(287, 368);
        this.lstWebTiles.TabIndex = 1;
        // 
        // btnCancel
        // 
        this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.btnCancel.Location = new System.Drawing.Point(693, 402);
        this.btnCancel.Name = "btnCancel";
        this.btnCancel.Size = new System.Drawing.Size(75, 23);
        this.btnCancel.TabIndex = 9;
        this.btnCancel.Text = "&Cancel";
        // 
        // btnOK
        // 
        this.btnOK.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.btnOK.Location = new System.Drawing.Point(612, 402);
        this.btnOK.Name = "btnOK";
        this.btnOK.Size = new System.Drawing.Size(75, 23);
        this.btnOK.TabIndex = 8;
        this.btnOK.Text = "OK";
        // 
        // lblMore
        // 
        this.lblMore.AutoSize = true;
        this.lblMore.Location = new System.Drawing.Point(12, 406);
        this.lblMore.Name = "lblMore";
        this.lblMore.Size = new System.Drawing.Size(55, 13);
        this.lblMore.TabIndex = 131;
        this.lblMore.TabStop = true;
        this.lblMore.Text = "linkLabel1";
        // 
        // FormWebTiles
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(780, 437);
        this.Controls.Add(this.lblMore);
        this.Controls.Add(this.btnOK);
        this.Controls.Add(this.lblContent);
        this.Controls.Add(this.txtContent);
        this.Controls.Add(this.lblWebTiles);
        this.Controls.Add(this.lstWebTiles);
        this.Controls.Add(this.btnCancel);
        this.Name = "FormWebTiles";
        this.Text = "FormWebTiles";
        ((System.ComponentModel.ISupportInitialize)(this.lstWebTiles)).EndInit();
        this.ResumeLayout(false);
        this.PerformLayout();

    }

    #endregion
        #endregion // End Designer code
    }

/*
 * Shows the saved label favorites as a gallery inside a popup, with a toolbar to add, rename and
 * delete entries and buttons to apply the chosen favorite or close. The gallery items and
 * ctrl.items are kept at matching indexes, and each gallery item's label Tag holds its
 * FavoriteEntry. Renames and deletes also update the static LabelFavoritesControl.Favorites
 * dictionary, which is keyed by entry name, and then tell ctrl that favorites changed.
 * RebuildItems must be called to fill the gallery from ctrl.items. Select passes the single
 * selected name to ctrl.DisplayText and closes the hosted popup.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using System.ComponentModel;

using Nevron.GraphicsCore;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using PCSWMM.Properties; //  For the toolbar button image resource names
using System.Web;

public class LabelFavoriteManager : MyPopup
{
    /// <summary>
    /// Height in pixels of one gallery row; it sets the item height and the visible-row count in
    /// the resize handler.
    /// </summary>
    private int _ItemSize;

    /// <summary>
    /// Owning control; it supplies the item list, the selected index and the popup close calls.
    /// </summary>
    internal LabelFavoritesControl ctrl;

    NGalleryPanel _Galley; public NGalleryPanel GetGalleryPanel() { return _Galley; }

    /// <summary>
    /// The toolbar command wired to _Add_Click.
    /// </summary>
    NCommand editShapeCommand;
    /// <summary>
    /// The rename command, wired to _Edit_Click.
    /// </summary>
    NCommand pageCommandTwo;
     /// <summary>
     /// The delete command, wired to _Remove_Click.
     /// </summary>
     NCommand pageCommandThree;
     private System.ComponentModel.IContainer components;
     StyledToolbar barCommands;

     NButton btnSelect;
     NButton btnClose;

    public int GetRowHeight()
    {
        return _ItemSize;
    }

    public void SetRowHeight(int value)
    {
        _ItemSize = value;
    }

    public LabelFavoriteManager(LabelFavoritesControl main)
    {
        this.HelpIndex = 190;
        this.SetStyle(ControlStyles.UserPaint, true);
        this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
        this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
        this.UpdateStyles();

        this.ctrl = main;
        // Must run before the lines below, because it creates barCommands, editShapeCommand and
        // both buttons that they configure.
        InitializeComponent_1();
        this.Title = Localizer2.GetLocalizedString("8584");

        this.btnSelect.Text = Localizer2.GetLocalizedString("1285");
        btnClose.Text = Localizer2.GetLocalizedString("168");

        FormMain.ApplyButtonTheme(this);

        // Add Button
        editShapeCommand.Properties.Style = CommandStyle.ImageAndText;
        editShapeCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_addShape;
        editShapeCommand.Properties.Text = Localizer2.GetLocalizedString("37");
        editShapeCommand.Properties.TooltipHeading = false;
        editShapeCommand.Properties.TooltipText = 
            string.Format("<b>{0}</b><br/><br/>", editShapeCommand.Properties.Text) + 
            Localizer2.GetLocalizedString("8585");
        editShapeCommand.Click += new CommandEventHandler(_Add_Click);
        
        // Edit Button
        pageCommandTwo = new NCommand();
        pageCommandTwo.Properties.Style = CommandStyle.ImageAndText;
        pageCommandTwo.Properties.ImageInfo.Image = PCSWMM.Properties.Resources.renameProject16;
        pageCommandTwo.Properties.Text = Localizer2.GetLocalizedString("599");
        pageCommandTwo.Properties.TooltipText = 
            string.Format("<b>{0}</b><br/><br/>", pageCommandTwo.Properties.Text) + 
            Localizer2.GetLocalizedString("8586");
        pageCommandTwo.Properties.TooltipHeading = false;
        pageCommandTwo.Click += new CommandEventHandler(_Edit_Click);
        
        // Delete Button
       pageCommandThree = new NCommand();
       pageCommandThree.Properties.Style = CommandStyle.ImageAndText;
       pageCommandThree.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_deleteShape;
       pageCommandThree.Properties.Text = Localizer2.GetLocalizedString("35");
       pageCommandThree.Properties.TooltipText = 
           string.Format("<b>{0}</b><br/><br/>", pageCommandThree.Properties.Text) + 
           Localizer2.GetLocalizedString("8587");
       pageCommandThree.Properties.TooltipHeading = false;
       pageCommandThree.Click += new CommandEventHandler(_Remove_Click);


        // barCommands already holds editShapeCommand from the designer code, so the toolbar ends
        // up with add, edit and delete in that order.
        this.barCommands.Commands.Add(pageCommandTwo);
        this.barCommands.Commands.Add(pageCommandThree);


        _Galley = new NGalleryPanel();
        this.Controls.Add(_Galley);

        // The gallery starts just below the toolbar and stops 6 px above the close button. Its
        // right edge lines up with the close button's right edge.
        this._Galley.Location = new System.Drawing.Point(6, this.barCommands.Bounds.Bottom);
        this._Galley.Size = new System.Drawing.Size(
            this.btnClose.Bounds.Right - 6,
            this.btnClose.Location.Y - 6 - this._Galley.Location.Y);
        this._Galley.SelectionMode = GalleryPanelSelectionMode.MultipleFlat;
        this._Galley.ShadowInfo.Draw = false;
        this._Galley.ShowFocusRect = false;
        this._Galley.ItemLayout = GalleryPanelLayout.VerticalFlow;
        this._Galley.FillInfo.Draw = false;
        this._Galley.BackColor = AppContext.MainForm.color_3;

        this._Galley.ItemSelectionChanged += new NGalleryItemSelectionChangedEventHandler(_Galley_ItemSelectionChanged);
        this._Galley.MouseDoubleClick += _Galley_MouseDoubleClick;
        this.Resize += LabelFavoriteManager_Resize;
        // Events
        this.btnSelect.Click += SelectButton_Click;
        this.btnClose.Click += CloseButton_Click;

        // Row height is scaled for the display, so the 28 px base grows on high-DPI screens.
        SetRowHeight(AppHelpers.ScaleVertical(28)); // The default height of an entry in the list

        this.barCommands.TabStop = false;

        Nevron.UI.WinForm.Controls.NUIManager.ApplyPalette(this);
        this.BackColor = Nevron.UI.WinForm.Controls.NUIManager.Palette.Control;

        // Makes the popup end 9 px below the close button.
        this.Height = this.btnClose.Bounds.Bottom + 9;
    }


    /// <summary>
    /// Keeps the close button 9 px from the right edge, measured against ctrl's width when a ctrl
    /// is set. It then places Select 6 px to its left and widens the gallery to match.
    /// </summary>
    private void LabelFavoriteManager_Resize(object sender, EventArgs e)
    {
        if (ctrl != null)
        {
            this.btnClose.Location = new Point(ctrl.Width - 9 - this.btnClose.Width, this.btnClose.Location.Y);
        }
        else
        {
            this.btnClose.Location = new Point(this.Width - 9 - this.btnClose.Width, this.btnClose.Location.Y);
        }

        this.btnSelect.Location = new System.Drawing.Point(this.btnClose.Location.X - 6 - this.btnSelect.Width, this.btnSelect.Location.Y);

        this._Galley.Width = this.btnClose.Bounds.Right - this._Galley.Location.X;

        int vWidth = _Galley.Width - 2;
        // Counts how many whole rows fit. For example, a 280 px gallery with 28 px rows fits 10;
        // with 11 items, each row is narrowed by 18 px to leave room for the scroll bar.
        int maxVisibleItemCount = this._Galley.Height / this._ItemSize;
        if (_Galley.Items.Count > maxVisibleItemCount)
        {
            vWidth -= 18;
        }
        _Galley.ItemSize = new NSize(vWidth, this._ItemSize);

        // Re-aligns the toolbar with the gallery's new width.
        LayoutHelpers.AlignAboveRight(barCommands, _Galley);
    }


    private void _Add_Click(object sender, CommandEventArgs e)
    {
        // Adding is done by the owning control rather than by this popup.
        ctrl.EditSelectedFavorite();
    }
    /// <summary>
    /// Renames the one selected entry. The Favorites key is moved to the new name, the lists are
    /// rebuilt, and the renamed entry is selected again.
    /// </summary>
    private void _Edit_Click(object sender, CommandEventArgs e)
    {
        try
        {
            if (_Galley.SelectedItems != null && _Galley.SelectedItems.Length == 1)
            {
                FavoriteEntry lf = (FavoriteEntry)_Galley.SelectedItems[0].Label.Tag;

                FormInput fi = new FormInput(AppContext.MainForm, this.Title, Localizer2.GetLocalizedString("2072"));
                fi.string_0 = lf.Name;
                fi.bool_1 = true;
                fi.bool_2 = false;
                DialogResult result = fi.ShowDialog();
                string newText = fi.string_0;
                fi.Dispose();
                if (result == DialogResult.OK)
                {
                    // A change in case or surrounding spaces alone counts as unchanged, so nothing
                    // is renamed.
                    if (!AppHelpers.EqualsIgnoreCaseTrimmed(newText, lf.Name)) // Modified text?
                    {
                        // Another favorite already has the new name. Answering Yes drops that
                        // favorite so the renamed one replaces it; answering No leaves everything
                        // untouched.
                        if ( LabelFavoritesControl.Favorites.ContainsKey(newText) )
                        {
                            PCSWMM.Utility.DlgResult arrButtons = FormMessage.ShowTextWithKindCaption(
                                string.Format(Localizer2.GetLocalizedString("1302"),
                                    newText), 
                                this.Title, MessageButtons.YesNo, MessageBoxIcon.Question);

                            if (arrButtons == PCSWMM.Utility.DlgResult.Yes)
                            {
                                // Remove it
                                LabelFavoritesControl.Favorites.Remove(newText);
                            }
                            else
                            {
                                return;
                            }

                        }

                        // The dictionary is keyed by name, so the entry is removed under its old
                        // name and added back under the new one.
                        LabelFavoritesControl.Favorites.Remove(lf.Name);
                        lf.Name = newText;
                        LabelFavoritesControl.Favorites.Add(lf.Name, lf);

                        ctrl.MarkFavoritesDirty();
                        ctrl.RefreshFavoriteItems();

                        this.RebuildItems();

                        // RebuildItems created new gallery items, so the renamed entry is found
                        // again by name to reselect it.
                        for (int i = 0; i < _Galley.Items.Count; ++i)
                        {
                            lf = (FavoriteEntry)_Galley.Items[i].Label.Tag;
                            if (lf.Name == newText)
                            {
                                _Galley.Items[i].Selected = true;
                                break;
                            }
                        }

                    }
                }
            }
            else
            {
                // With no selection or more than one, renaming does not apply, so the command is
                // turned off.
                pageCommandTwo.Enabled = false;

            }
        }
        catch (System.Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }
   
   
    /// <summary>
    /// Deletes every selected entry from the gallery, from ctrl.items and, when present, from
    /// Favorites.
    /// </summary>
    private void _Remove_Click(object sender, CommandEventArgs e)
    {
        try
        {
            bool anyModified = false;
            // Walks backwards so that RemoveAt does not shift items that have not been checked
            // yet. The same index is removed from both lists, which relies on their order
            // matching.
            for (int i = _Galley.Items.Count - 1; i >= 0; --i)
            {
                if (_Galley.Items[i].Selected)
                {
                    FavoriteEntry mark = (FavoriteEntry)_Galley.Items[i].Label.Tag;
                    if (LabelFavoritesControl.Favorites.ContainsKey(mark.Name))
                    {
                        LabelFavoritesControl.Favorites.Remove(mark.Name);
                        anyModified = true;
                    }
                    _Galley.Items.RemoveAt(i);
                    ctrl.items.RemoveAt(i);
                }
            }

            // The removed entry may have been the selected one, so the selection is cleared even
            // when nothing was deleted.
            ctrl.SelectedIndex(-1); // Clear it in any case

            // Only a change to Favorites marks the data dirty; an item missing from the dictionary
            // is just taken off the lists.
            if (anyModified)
            {
                ctrl.MarkFavoritesDirty();
            }
        }
        catch (System.Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }


    /// <summary>
    /// Updates the UI highlighting the current selection matching which mark is selected on the UI form
    /// </summary>
    internal void SelectCurrentFavorite()
    {
        // An index that is out of range, including -1, clears the highlight instead of selecting.
        if (ctrl.SelectedIndex() >= 0 && ctrl.SelectedIndex() < _Galley.Items.Count)
        {
            this._Galley.Items[ctrl.SelectedIndex()].Selected = true;
        }
        else
        {
            this._Galley.DeselectAll();
        }
    }


    /// <summary>
    /// Rebuilds the UI's list from the control's items
    /// </summary>
    internal void RebuildItems()
    {
        this._Galley.Items.Clear();
        // Builds one gallery item for each entry in ctrl.items, in the same order, so the indexes
        // of the two lists line up.
        for ( int i = 0; i < ctrl.items.method_2(); ++i)
        {
            FavoriteEntry lf = (FavoriteEntry)ctrl.items.method_10(i).Value;

            NGalleryItem gi;
            CreateItem(lf, out gi);

            this._Galley.Items.Add(gi);
        }

        // Resizes the popup to end 9 px right of and below the close button.
        this.Size = new Size(btnClose.Bounds.Right + 9, btnClose.Bounds.Bottom + 9);

        // The old selection went away with the cleared items, so the toolbar and Select are
        // re-enabled or disabled to match.
        UpdateCommandStates();

    }

    private void CreateItem(FavoriteEntry lf, out NGalleryItem item)
    {
        item = new NGalleryItem();
        NLabelElement itemLabel = item.Label;
        itemLabel.ContentAlign = ContentAlignment.MiddleCenter;
        itemLabel.TreatAsOneEntity = false;
        itemLabel.ImageAlign = ContentAlignment.MiddleLeft;
        itemLabel.TextAlign = ContentAlignment.MiddleLeft;
        itemLabel.Text = this.FormatItemText(lf);

        // Every handler reads the entry back from this Tag by casting it.
        itemLabel.Tag = lf;
    }

    /// <summary>
    /// Builds a row label from the name and description. Each is cut with an ellipsis to the
    /// gallery width less 2 px and HTML-encoded, so characters such as "&lt;" in a name or tag are
    /// not read as markup.
    /// </summary>
    private string FormatItemText(FavoriteEntry entry)
    {
        int vWidth = _Galley.Width - 2;

        System.Drawing.Graphics gfx = Graphics.FromHwnd(this.Handle);

        string t1 = HttpUtility.HtmlEncode(AppHelpers.TruncateWithEllipsis(entry.Name, vWidth, _Galley.Font));


        string t2 = entry.GetDescription();
        // An empty or null description is passed on unchanged.
        if (!string.IsNullOrEmpty(t2))
        {
            t2 = HttpUtility.HtmlEncode(AppHelpers.TruncateWithEllipsis(t2, vWidth, _Galley.Font));
        }

        return toolsBrowser.FormatToolLabel(t1, t2);
    }

    /// <summary>
    /// Update the specified item in the list
    /// </summary>
    /// <param name="index"></param>
    /// <param name="entry"></param>
    private void UpdateItem(int index, FavoriteEntry entry)
    {
        NGalleryItem item = _Galley.Items[index];
        NLabelElement itemLabel = item.Label;
        itemLabel.Text = this.FormatItemText(entry);
        itemLabel.Tag = entry;

        ctrl.items.method_10(index).Value = entry;
        _Galley.Refresh();

        _Galley.Items[index].Selected = true;
    }

    /// <summary>
    /// Updates the entry whose name matches (ignoring case and outer spaces) or appends a new one.
    /// Either way the matching index in ctrl.items is kept in step and the entry ends up selected.
    /// </summary>
    internal void AddOrSelectFavorite(FavoriteEntry entry)
    {
        for (int i = 0; i < _Galley.Items.Count; ++i)
        {
            FavoriteEntry existing = (FavoriteEntry)(_Galley.Items[i].Label).Tag;
            if ( AppHelpers.EqualsIgnoreCaseTrimmed(existing.Name, entry.Name)) // Matching names?
            {
                this.UpdateItem(i, entry);
                return;
            }
        }

        // Not found. Add it to the list.

        NGalleryItem item;
        this.CreateItem(entry, out item);
        _Galley.Items.Add(item);

        ///////////////////////////////////////////////////////////////////////////////
        // Add to the list

        ListItem listItem = new ListItem(entry);
        listItem.SetText(entry.Name);

        // Added after the gallery item so both lists grow at the same index.
        ctrl.items.AddItem(listItem);
        item.Selected = true;
    }

    /// <summary>
    /// Only a single selected entry can be applied. Its name is sent to ctrl and the popup closes
    /// with true; otherwise Select is turned off.
    /// </summary>
    private void SelectButton_Click(object sender, EventArgs e)
    {
        try
        {
            if (_Galley.SelectedItems != null)
            {
                if (_Galley.SelectedItems.Length == 1)
                {
                    FavoriteEntry lf = (FavoriteEntry)_Galley.SelectedItems[0].Label.Tag;
                    ctrl.DisplayText(lf.Name);

                    ctrl.CloseHostedPopup(true);
                    return;
                }
            }
            {
                btnSelect.Enabled = false;
            }
        }
        catch (System.Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    private void CloseButton_Click(object sender, EventArgs e)
    {
        ctrl.CloseHostedPopup(false);
    }

    private void _Galley_MouseDoubleClick(object sender, MouseEventArgs e)
    {
        // A double-click acts like pressing Select; the handler does not use its arguments.
        SelectButton_Click(null, null);
    }

    private void _Galley_ItemSelectionChanged(object sender, NGalleryItemSelectionChangedEventArgs e)
    {
        UpdateCommandStates();

    }


    /// <summary>
    /// Ctrl+A selects every gallery item. 256 is WM_KEYDOWN and 65 is the virtual-key code for A,
    /// and the modifier test must be exactly Control, so Ctrl+Shift+A does not match. The message
    /// still goes to the base class afterwards.
    /// </summary>
    protected override bool ProcessKeyPreview(ref Message message)
    {
        // Select all? (control-a)
        if ( (int)message.WParam == 65 && message.Msg == 256 && ModifierKeys == Keys.Control ) // control-a
        {
            for (int i = 0; i < _Galley.Items.Count; ++i)
            {
                _Galley.Items[i].Selected = true;
            }
        }

        return base.ProcessKeyPreview(ref message);
    }

    internal bool IsCloseFocused()
    {
        return this.ActiveControl == btnClose;
    }

    /// <summary>
    /// Delete needs at least one selected item; rename and Select need exactly one.
    /// </summary>
    private void UpdateCommandStates() // Update galleryItems dependent items
    {
        pageCommandThree.Enabled = _Galley.SelectedItems != null && _Galley.SelectedItems.Length > 0;
        pageCommandTwo.Enabled = btnSelect.Enabled = _Galley.SelectedItems != null && _Galley.SelectedItems.Length == 1;
    }

    internal bool GetAddEnabled()
    {
        return editShapeCommand.Enabled;
    }

    internal void SetAddEnabled(bool value)
    {
        editShapeCommand.Enabled = value;
    }

    #region Component Designer generated code
    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent_1()
    {
        // The image and "Add" text given to editShapeCommand here, and the button captions, are
        // replaced by the constructor with localized text.
        this.barCommands = new StyledToolbar();
        this.editShapeCommand = new Nevron.UI.WinForm.Controls.NCommand();
        this.btnSelect = new Nevron.UI.WinForm.Controls.NButton();
        this.btnClose = new Nevron.UI.WinForm.Controls.NButton();
        this.SuspendLayout();
        // 
        // barCommands
        // 
        this.barCommands.BackgroundType = Nevron.UI.WinForm.Controls.BackgroundType.Transparent;
        this.barCommands.Commands.AddRange(new Nevron.UI.WinForm.Controls.NCommand[] {
            this.editShapeCommand});
        this.barCommands.HasGripper = false;
        this.barCommands.Location = new System.Drawing.Point(3, 27);
        this.barCommands.Name = "barCommands";
        this.barCommands.Size = new System.Drawing.Size(26, 26);
        this.barCommands.Text = "nToolbar1";
        // 
        // editShapeCommand
        // 
        this.editShapeCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._32_newProject;
        this.editShapeCommand.Properties.Style = Nevron.UI.WinForm.Controls.CommandStyle.ImageAndText;
        this.editShapeCommand.Properties.Text = "Add";
        // 
        // btnSelect
        // 
        this.btnSelect.Location = new System.Drawing.Point(173, 316);
        this.btnSelect.Name = "btnSelect";
        this.btnSelect.Size = new System.Drawing.Size(75, 23);
        this.btnSelect.TabIndex = 41;
        this.btnSelect.Text = "View";
        // 
        // btnClose
        // 
        this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.btnClose.Location = new System.Drawing.Point(254, 316);
        this.btnClose.Name = "btnClose";
        this.btnClose.Size = new System.Drawing.Size(75, 23);
        this.btnClose.TabIndex = 43;
        this.btnClose.Text = "&Close";
        this.btnClose.UseVisualStyleBackColor = false;
        // 
        // LabelFavoriteManager
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.Controls.Add(this.barCommands);
        this.Controls.Add(this.btnSelect);
        this.Controls.Add(this.btnClose);
        this.Name = "LabelFavoriteManager";
        this.Size = new System.Drawing.Size(518, 418);
        this.Controls.SetChildIndex(this.btnClose, 0);
        this.Controls.SetChildIndex(this.btnSelect, 0);
        this.Controls.SetChildIndex(this.barCommands, 0);
        this.ResumeLayout(false);
        this.PerformLayout();
    }
    #endregion

    /// <summary>
    /// Disposes the components container when disposing and it exists, then lets the base class
    /// release the rest.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }
}

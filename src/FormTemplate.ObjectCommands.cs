/*
 * Handles the page, mode and object commands of FormTemplate. Page entries are reordered in the
 * galPages gallery and, depending on the filter, in the fileItems list. The form switches between
 * select and pan modes, changes the stacking order of objects in gclass213_0.Controls, and
 * duplicates, deletes, copies and exports them. It also opens the compass and icon pickers from
 * split toolbar buttons. The three static page-move methods receive the gallery, list, filter
 * combo and a save callback as arguments, and the instance click handlers pass in the form's own
 * fields. Many methods wrap their work in a try/catch that shows any exception through
 * AppHelpers.ShowErrorDialog.
 */
using Nevron.GraphicsCore;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using PCSWMM.Print;
using PCSWMM.Scripts;
using PCSWMM.Utility;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using PCSWMM;

public partial class FormTemplate
{
    /// <summary>
    /// Moves the single selected gallery item one slot up and mirrors the move in items or through
    /// saveOrder, depending on the filter. It returns without change when zero or several items are
    /// selected or the item is already first. The item stays selected afterwards, so repeated calls
    /// keep moving the same entry.
    /// </summary>
    internal static void MovePageUp(List<IFileItem> items, NGalleryPanel gallery, ComboBoxWithDefaultText filterCombo, Action<NGalleryPanel> saveOrder)
    {
        try
        {
            if (gallery.SelectedItems == null || gallery.SelectedItems.Length != 1)
            {
                return;
            }
            NGalleryItem galleryItem = gallery.SelectedItems[0];
            int index = galleryItem.Index;
            // oldIndex keeps the position before the move, because index is decremented below and
            // the list swap needs the original slot.
            int oldIndex = index;
            if (index <= 0)
            {
                return;
            }
            // The item is removed and reinserted rather than swapped. TableGalleryItem.Deselect
            // runs on it between the two steps, and DeselectAllButOne plus Selected = true then
            // leave it as the only selection.
            gallery.Items.RemoveAt(index);
            index--;
            TableGalleryItem.Deselect(galleryItem);
            gallery.Items.Insert(index, galleryItem);
            gallery.DeselectAllButOne(galleryItem);
            galleryItem.Selected = true;
            // Scrolls up when the moved item's top edge is above the scroll offset. Example: with
            // 100-pixel items and the item now at index 3, its top is 300, so a ScrollAmount of
            // 400 becomes 300.
            int height = gallery.ItemSize.Height * index;
            if (height < gallery.ScrollAmount.Height)
            {
                gallery.ScrollAmount = new NSize(0, height);
            }
            // Scrolls down when the bottom edge falls past the visible height. Example: at index 3
            // the bottom is 400; with a scroll of 100 and a 250-pixel panel, 400 - 100 = 300
            // exceeds 250, so the scroll becomes 150.
            height = (index + 1) * gallery.ItemSize.Height;
            if (height - gallery.ScrollAmount.Height > gallery.Height)
            {
                gallery.ScrollAmount = new NSize(0, height - gallery.Height);
            }
            // Under filter index 0, gallery positions are used directly as positions in items, so
            // both lists are kept in the same order by swapping the entries at oldIndex and
            // oldIndex - 1. Under filter index 1, the new gallery order goes to saveOrder instead.
            // Any other filter index changes only the gallery.
            if (filterCombo.SelectedIndex == 0)
            {
                IFileItem value = items[oldIndex];
                items[oldIndex] = items[oldIndex - 1];
                items[oldIndex - 1] = value;
            }
            else if (filterCombo.SelectedIndex == 1)
            {
                saveOrder(gallery);
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Passes the form's page list, gallery, filter combo and SaveGalleryOrder to the static mover.
    /// </summary>
    private void PageDownCommand_Click(object sender, CommandEventArgs e)
    {
        FormTemplate.MovePageDown(this.fileItems, this.galPages, this.cmbFilter, SaveGalleryOrder);
    }

    /// <summary>
    /// Moves the selected item one slot down, mirroring MovePageUp. Nothing happens unless exactly
    /// one item is selected and it is not the last.
    /// </summary>
    internal static void MovePageDown(List<IFileItem> items, NGalleryPanel gallery, ComboBoxWithDefaultText filterCombo, Action<NGalleryPanel> saveOrder)
    {
        try
        {
            if (gallery.SelectedItems == null || gallery.SelectedItems.Length != 1)
            {
                return;
            }
            NGalleryItem galleryItem = gallery.SelectedItems[0];
            int index = galleryItem.Index;
            int oldIndex = index;
            if (index >= gallery.Items.Count - 1)
            {
                return;
            }
            gallery.Items.RemoveAt(index);
            index++;
            TableGalleryItem.Deselect(galleryItem);
            // After the removal the collection is one shorter, so the incremented index can equal
            // its Count, and Add appends at that same end position. Example: with 5 items and
            // index 3 moving, Count becomes 4 and index becomes 4, so the item is appended as the
            // fifth.
            if (index > gallery.Items.Count - 1)
            {
                gallery.Items.Add(galleryItem);
            }
            else
            {
                gallery.Items.Insert(index, galleryItem);
            }
            gallery.DeselectAllButOne(galleryItem);
            galleryItem.Selected = true;
            // Checks the bottom edge first here, since moving down is what can push the item past
            // the visible area, then checks the top edge.
            int height = (index + 1) * gallery.ItemSize.Height;
            if (height - gallery.ScrollAmount.Height > gallery.Height)
            {
                gallery.ScrollAmount = new NSize(0, height - gallery.Height);
            }
            height = gallery.ItemSize.Height * index;
            if (height < gallery.ScrollAmount.Height)
            {
                gallery.ScrollAmount = new NSize(0, height);
            }
            // Swaps the entries at oldIndex and oldIndex + 1 under filter index 0 to match the
            // gallery move. Under filter index 1 the gallery order is saved through the callback.
            if (filterCombo.SelectedIndex == 0)
            {
                IFileItem value = items[oldIndex];
                items[oldIndex] = items[oldIndex + 1];
                items[oldIndex + 1] = value;
            }
            else if (filterCombo.SelectedIndex == 1)
            {
                saveOrder(gallery);
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    private void PageToEndCommand_Click(object sender, CommandEventArgs e)
    {
        FormTemplate.MovePageToEnd(this.fileItems, this.galPages, this.cmbFilter, SaveGalleryOrder);
    }

    /// <summary>
    /// Moves the single selected item to the last gallery position. Under filter index 0 the
    /// matching entry in items is moved to its end as well.
    /// </summary>
    internal static void MovePageToEnd(List<IFileItem> items, NGalleryPanel gallery, ComboBoxWithDefaultText filterCombo, Action<NGalleryPanel> saveOrder)
    {
        try
        {
            if (gallery.SelectedItems == null || gallery.SelectedItems.Length != 1)
            {
                return;
            }
            NGalleryItem galleryItem = gallery.SelectedItems[0];
            int index = galleryItem.Index;
            int oldIndex = index;
            if (index >= gallery.Items.Count - 1)
            {
                return;
            }
            gallery.Items.RemoveAt(index);
            TableGalleryItem.Deselect(galleryItem);
            gallery.Items.Add(galleryItem);
            gallery.DeselectAllButOne(galleryItem);
            galleryItem.Selected = true;
            // Scrolls to the bottom. Example: 10 items of 100 pixels in a 350-pixel panel give
            // 1000 - 350 = 650. When all items fit, the result is zero or negative and the scroll
            // is left unchanged.
            int scroll = gallery.Items.Count * gallery.ItemSize.Height - gallery.Height;
            if (scroll > 0)
            {
                gallery.ScrollAmount = new NSize(0, scroll);
            }
            if (filterCombo.SelectedIndex == 0)
            {
                IFileItem value = items[oldIndex];
                // Remove then Add puts the entry last while every other entry keeps its relative
                // order, as in the gallery.
                items.RemoveAt(oldIndex);
                items.Add(value);
            }
            else if (filterCombo.SelectedIndex == 1)
            {
                saveOrder(gallery);
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    private void ZoomCommand_Click(object sender, CommandEventArgs e)
    {
        ShowZoomPopup();
    }

    /// <summary>
    /// Full extent runs RefreshCanvas, which resets the gcontrol9_0 view.
    /// </summary>
    private void FullExtentCommand_Click(object sender, CommandEventArgs e)
    {
        RefreshCanvas();
    }

    /// <summary>
    /// Resets the gcontrol9_0 view and asks gclass213_0 to refresh its layout. The null check lets
    /// this run before gclass213_0 is set.
    /// </summary>
    internal void RefreshCanvas()
    {
        gcontrol9_0.ResetView();
        if (gclass213_0 != null)
        {
            gclass213_0.RefreshLayout();
        }
    }

    private void SelectModeCommand_Click(object sender, CommandEventArgs e)
    {
        this.SetSelectMode();
    }

    private void EditModeCommand_Click(object sender, CommandEventArgs e)
    {
        this.SetPanMode();
    }

    /// <summary>
    /// Unchecks every tool command, restores the default cursor, stops any drag in gcontrol9_0, and
    /// checks EditModeCommand while unchecking SelectModeCommand. gcontrol9_0.Mode is left as it
    /// is.
    /// </summary>
    internal void SetPanMode()
    {
        for (int i = 0; i < this.toolCommands.Count; i++)
        {
            this.toolCommands[i].Checked = false;
        }
        SetCanvasCursor(System.Windows.Forms.Cursors.Default);
        this.gcontrol9_0.IsDragging = false;
        this.EditModeCommand.Checked = true;
        this.SelectModeCommand.Checked = false;
        this.gcontrol9_0.Invalidate();
    }

    /// <summary>
    /// Performs the same reset as SetPanMode but checks SelectModeCommand and also sets
    /// gcontrol9_0.Mode to ViewMode2.None.
    /// </summary>
    public void SetSelectMode()
    {
        for (int i = 0; i < this.toolCommands.Count; i++)
        {
            this.toolCommands[i].Checked = false;
        }
        SetCanvasCursor(System.Windows.Forms.Cursors.Default);
        this.gcontrol9_0.IsDragging = false;
        this.SelectModeCommand.Checked = true;
        this.EditModeCommand.Checked = false;
        this.gcontrol9_0.Mode = ImageViewer.ViewMode2.None;
        this.gcontrol9_0.Invalidate();
    }

    private void propGrid_PropertyValueChanged(object sender, System.Windows.Forms.PropertyValueChangedEventArgs e)
    {
        try
        {
            // MarkDirty runs before the selection check, so every property edit counts as a
            // change, including edits made on several objects at once.
            if (this.gclass213_0 != null)
            {
                this.gclass213_0.MarkDirty();
            }
            object[] selectedObjects = this.propGrid.SelectedObjects;
            if (selectedObjects == null || selectedObjects.Length != 1)
            {
                return;
            }
            // The single selected object is cast to TPrintObject; a grid holding another type
            // throws here and the catch shows the error.
            PCSWMM.Print.TPrintObject printObject = (PCSWMM.Print.TPrintObject)selectedObjects[0];
            // The frame style read before DetectFrameStyle is compared with its return value, and
            // the grid is refreshed only when the two differ.
            PCSWMM.Enums.TFrameStyle frameStyle = printObject.FrameStyle;
            if (printObject.DetectFrameStyle() != frameStyle)
            {
                this.propGrid.Refresh();
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Sets SavePageCommand.Enabled and refreshes fileToolbar so the change shows at once.
    /// </summary>
    public void SetDeleteEnabled(bool enabled)
    {
        this.SavePageCommand.Enabled = enabled;
        this.fileToolbar.Refresh();
    }

    /// <summary>
    /// Copies the list box selection onto the IsSelected flag of the TPrintObject held in each
    /// item's Tag.
    /// </summary>
    private void listBox_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            // Returns at once while isBusy is set, so selection changes during that time do not
            // reach the objects.
            if (this.isBusy)
            {
                return;
            }
            // With no selection, the grid is cleared through both SelectedObject and
            // SelectedObjects.
            if (this.gclass202_0.SelectedItems.Count == 0)
            {
                this.propGrid.SelectedObject = null;
                this.propGrid.SelectedObjects = null;
                this.propGrid.Refresh();
            }
            else
            {
                bool scaleSelected = false;
                for (int i = 0; i < this.gclass202_0.Items.Count; i++)
                {
                    NListBoxItem listItem = this.gclass202_0.Items[i];
                    if (listItem.Tag != null && listItem.Tag is PCSWMM.Print.TPrintObject)
                    {
                        PCSWMM.Print.TPrintObject printObject = (PCSWMM.Print.TPrintObject)listItem.Tag;
                        if (this.gclass202_0.GetSelected(i))
                        {
                            // A page object cannot be selected together with others. If it is
                            // selected while more than one item is selected, it is unselected in
                            // both the object and the list. Example: a page plus two shapes leaves
                            // just the two shapes selected.
                            if (printObject.IsPage && this.gclass202_0.SelectedItems.Count > 1)
                            {
                                printObject.IsSelected = false;
                                this.gclass202_0.SetSelected(i, false);
                            }
                            else
                            {
                                printObject.IsSelected = true;
                                // scaleSelected records whether any selected object is a TScale,
                                // so that UpdateMapNames runs only in that case.
                                if (printObject is PCSWMM.Print.TScale)
                                {
                                    scaleSelected = true;
                                }
                            }
                        }
                        else
                        {
                            printObject.IsSelected = false;
                        }
                    }
                }
                // GetSelectedOrSelf, the property update and the repaint run only after every flag
                // has been set.
                this.gclass213_0.GetSelectedOrSelf();
                this.UpdateProperties(false);
                if (scaleSelected)
                {
                    this.UpdateMapNames();
                }
                this.gcontrol9_0.Refresh();
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    private void ObjectUpCommand_Click(object sender, CommandEventArgs e)
    {
        SendBackward();
    }

    /// <summary>
    /// Moves the single selected object one position toward index 0 of gclass213_0.Controls. With
    /// several objects selected nothing moves, but command states are still updated; a null
    /// selection returns before that.
    /// </summary>
    private void SendBackward()
    {
        try
        {
            List<PCSWMM.Print.TPrintObject> selected = this.gclass213_0.GetSelectedObjects();
            if (selected == null)
            {
                return;
            }
            if (selected.Count == 1)
            {
                int childIndex = this.gclass213_0.Controls.GetChildIndex(selected[0]);
                // At index 0 the decrement gives -1 and the move is skipped.
                childIndex--;
                if (childIndex >= 0)
                {
                    this.gclass213_0.Controls.SetChildIndex(selected[0], childIndex);
                    // After a reorder, the object list is rebuilt, the page image in gcontrol9_0
                    // is invalidated and gclass213_0 is marked dirty, so the list, the canvas and
                    // the save state all follow the new order.
                    this.RebuildObjectList();
                    this.gcontrol9_0.InvalidatePageImage();
                    this.gclass213_0.MarkDirty();
                }
            }
            this.UpdateCommandStates();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    private void ObjectDownCommand_Click(object sender, CommandEventArgs e)
    {
        BringForward();
    }

    /// <summary>
    /// Moves the single selected object one position toward the end of gclass213_0.Controls. The
    /// index check skips the last object: with 4 controls, index 3 becomes 4, which is not below 4.
    /// </summary>
    private void BringForward()
    {
        try
        {
            List<PCSWMM.Print.TPrintObject> selected = this.gclass213_0.GetSelectedObjects();
            if (selected == null)
            {
                return;
            }
            if (selected.Count == 1)
            {
                int childIndex = this.gclass213_0.Controls.GetChildIndex(selected[0]);
                childIndex++;
                if (childIndex < this.gclass213_0.Controls.Count)
                {
                    this.gclass213_0.Controls.SetChildIndex(selected[0], childIndex);
                    this.RebuildObjectList();
                    this.gcontrol9_0.InvalidatePageImage();
                    this.gclass213_0.MarkDirty();
                }
            }
            this.UpdateCommandStates();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    private void ObjectToFrontCommand_Click(object sender, CommandEventArgs e)
    {
        RaiseSelectedToFront();
    }

    /// <summary>
    /// Calls BringToFront on the single selected object unless it is already at child index 0, the
    /// position BringToFront gives a Windows Forms control.
    /// </summary>
    private void RaiseSelectedToFront()
    {
        try
        {
            List<PCSWMM.Print.TPrintObject> selected = this.gclass213_0.GetSelectedObjects();
            if (selected == null)
            {
                return;
            }
            if (selected.Count == 1 && this.gclass213_0.Controls.GetChildIndex(selected[0]) > 0)
            {
                selected[0].BringToFront();
                this.RebuildObjectList();
                this.gcontrol9_0.InvalidatePageImage();
                this.gcontrol9_0.Refresh();
                this.gclass213_0.MarkDirty();
            }
            this.UpdateCommandStates();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    private void ObjectToBackCommand_Click(object sender, CommandEventArgs e)
    {
        LowerSelectedToBack();
    }

    /// <summary>
    /// Calls SendToBack on the single selected object unless it already has the highest child
    /// index.
    /// </summary>
    private void LowerSelectedToBack()
    {
        try
        {
            List<PCSWMM.Print.TPrintObject> selected = this.gclass213_0.GetSelectedObjects();
            if (selected == null)
            {
                return;
            }
            if (selected.Count == 1 && this.gclass213_0.Controls.GetChildIndex(selected[0]) < this.gclass213_0.Controls.Count - 1)
            {
                selected[0].SendToBack();
                this.RebuildObjectList();
                this.gcontrol9_0.InvalidatePageImage();
                this.gcontrol9_0.Invalidate();
                this.gclass213_0.MarkDirty();
            }
            this.UpdateCommandStates();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Duplicates the current selection as a plain duplicate, not as a paste.
    /// </summary>
    private void DuplicateObjectCommand_Click(object sender, CommandEventArgs e)
    {
        List<PCSWMM.Print.TPrintObject> selected = this.gclass213_0.GetSelectedObjects();
        this.DuplicateObjects(selected, false);
    }

    internal void DuplicateObjects(List<PCSWMM.Print.TPrintObject> objects, bool fromPaste)
    {
        try
        {
            // resumeRefresh records whether refresh was running on entry. The finally block
            // resumes it only in that case, so a caller that had already paused refresh keeps it
            // paused.
            bool resumeRefresh = !this.gcontrol9_0.IsRefreshPaused;
            if (objects == null)
            {
                return;
            }
            List<PCSWMM.Print.TPrintObject> copies = new List<PCSWMM.Print.TPrintObject>();
            if (objects.Count <= 0)
            {
                return;
            }
            try
            {
                this.gcontrol9_0.SuspendRefresh();
                for (int i = 0; i < objects.Count; i++)
                {
                    // gclass213_0 itself may be in the list; it is never copied, only unselected.
                    if (objects[i] == this.gclass213_0)
                    {
                        objects[i].IsSelected = false;
                        continue;
                    }
                    // Objects flagged IsOnlyOne are always skipped by a plain duplicate. For a
                    // paste, they are skipped only when gclass213_0 already holds a control of the
                    // same type.
                    if (objects[i].IsOnlyOne && (!fromPaste || (fromPaste && this.gclass213_0.ContainsControlOfType(this.gclass213_0, objects[i].GetType()))))
                    {
                        objects[i].IsSelected = false;
                        continue;
                    }
                    // A null clone is skipped, and its source keeps its selection.
                    PCSWMM.Print.TPrintObject copy = objects[i].CloneFor(this.gclass213_0, true);
                    if (copy == null)
                    {
                        continue;
                    }
                    objects[i].IsSelected = false;
                    copy.IsSelected = true;
                    // A duplicate is always nudged. A pasted copy is nudged only when a control
                    // with the source's name already exists, otherwise it keeps the source's
                    // position.
                    if (!fromPaste || this.gclass213_0.HasControlNamed(objects[i].Name))
                    {
                        copy.Nudge();
                    }
                    // The name is made unique within gclass213_0 before the copy is added to its
                    // Controls.
                    copy.Name = PCSWMM.Print.TPrintObject.GetUniqueName(copy.Name, this.gclass213_0);
                    copy.Canvas = this.gcontrol9_0;
                    this.gclass213_0.Controls.Add(copy);
                    copy.BringToFront();
                    this.gclass213_0.MarkDirty();
                    copies.Add(copy);
                }
                if (copies.Count > 0)
                {
                    // Once all copies are added, their combined bounds are moved as one block so
                    // that they fit the page rectangle, which starts at 0,0 and has the size of
                    // gclass213_0.RealSize.
                    RectangleF pageBounds = new RectangleF(0f, 0f, this.gclass213_0.RealSize.Width, this.gclass213_0.RealSize.Height);
                    RectangleF bounds = RectangleF.Empty;
                    for (int i = 0; i < copies.Count; i++)
                    {
                        PCSWMM.Print.TPrintObject copy = copies[i];
                        RectangleF copyBounds = new RectangleF(copy.RealLocation.X, copy.RealLocation.Y, copy.RealSize.Width, copy.RealSize.Height);
                        if (bounds.IsEmpty)
                        {
                            bounds = copyBounds;
                        }
                        else
                        {
                            bounds = RectangleF.Union(copyBounds, bounds);
                        }
                    }
                    RectangleF originalBounds = bounds;
                    // Right and bottom overflow are corrected before the zero checks, so a block
                    // larger than the page ends at 0. Example: with a page width of 800, a block
                    // at X 750 with width 100 has Right 850, so X becomes 700; a block 900 wide
                    // would get X -100 and then 0.
                    if (bounds.Right > pageBounds.Right)
                    {
                        bounds.X = pageBounds.Right - bounds.Width;
                    }
                    if (bounds.X < 0f)
                    {
                        bounds.X = 0f;
                    }
                    if (bounds.Bottom > pageBounds.Bottom)
                    {
                        bounds.Y = pageBounds.Bottom - bounds.Height;
                    }
                    if (bounds.Y < 0f)
                    {
                        bounds.Y = 0f;
                    }
                    // Only when the block moved is each copy shifted by the same offset, rounded
                    // to two decimals, and then checked on its own.
                    if (originalBounds != bounds)
                    {
                        float offsetX = bounds.X - originalBounds.X;
                        float offsetY = bounds.Y - originalBounds.Y;
                        for (int i = 0; i < copies.Count; i++)
                        {
                            PCSWMM.Print.TPrintObject copy = copies[i];
                            copy.SetRealLoc = new FloatPoint((float)Math.Round(copy.RealLocation.X + offsetX, 2), (float)Math.Round(copy.RealLocation.Y + offsetY, 2));
                            originalBounds = new RectangleF(copy.RealLocation.X, copy.RealLocation.Y, copy.RealSize.Width, copy.RealSize.Height);
                            bounds = originalBounds;
                            if (bounds.Right > pageBounds.Right)
                            {
                                bounds.X = pageBounds.Right - bounds.Width;
                            }
                            // A copy wider than the page gets X 0 and is trimmed to the page
                            // width. One that fits but still starts left of 0 gets X equal to the
                            // page width minus its width. The same rules apply vertically with
                            // heights.
                            if (bounds.X < 0f)
                            {
                                if (bounds.Width > pageBounds.Width)
                                {
                                    bounds.X = 0f;
                                    bounds.Width = pageBounds.Width;
                                }
                                else
                                {
                                    bounds.X = pageBounds.Width - bounds.Width;
                                }
                            }
                            if (bounds.Bottom > pageBounds.Bottom)
                            {
                                bounds.Y = pageBounds.Bottom - bounds.Height;
                            }
                            if (bounds.Y < 0f)
                            {
                                if (bounds.Height > pageBounds.Height)
                                {
                                    bounds.Y = 0f;
                                    bounds.Height = pageBounds.Height;
                                }
                                else
                                {
                                    bounds.Y = pageBounds.Height - bounds.Height;
                                }
                            }
                            // Location and size are written back only when the per-copy check
                            // changed them; UpdateBounds runs for every shifted copy either way.
                            if (originalBounds != bounds)
                            {
                                copy.SetRealLoc = new FloatPoint((float)Math.Round(bounds.X, 2), (float)Math.Round(bounds.Y, 2));
                                copy.SetRealSize = new FloatSize(bounds.Width, bounds.Height);
                            }
                            copy.UpdateBounds();
                        }
                    }
                }
            }
            finally
            {
                // Runs even when the copy loop throws, so refresh, selection and command states
                // are restored before the outer catch shows the error.
                if (resumeRefresh)
                {
                    this.gcontrol9_0.ResumeRefresh();
                }
                this.gclass213_0.GetSelectedOrSelf();
                this.RefreshSelection();
                this.UpdateCommandStates();
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    private void DeleteObjectCommand_Click(object sender, CommandEventArgs e)
    {
        this.DeleteSelectedObjects(false);
    }

    /// <summary>
    /// Removes every selected object except gclass213_0, after a Yes/No confirmation unless
    /// skipConfirmation is true. It then renumbers sequence markers and refreshes the map legend
    /// where needed.
    /// </summary>
    private void DeleteSelectedObjects(bool skipConfirmation)
    {
        try
        {
            List<PCSWMM.Print.TPrintObject> selected = this.gclass213_0.GetSelectedObjects();
            if (selected == null)
            {
                return;
            }
            MapLegend legend = null;
            bool sequenceRemoved = false;
            bool iconRemoved = false;
            if (selected.Count <= 0)
            {
                return;
            }
            if (!skipConfirmation)
            {
                // The localized message is formatted with the number of selected objects; any
                // answer other than Yes returns before anything is removed.
                PCSWMM.Utility.DlgResult dlgResult = FormMessage.ShowTextWithKindAndIcon(string.Format(Localizer2.GetLocalizedString("5667"), selected.Count), MessageButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question);
                if (dlgResult != PCSWMM.Utility.DlgResult.Yes)
                {
                    return;
                }
            }
            try
            {
                this.gcontrol9_0.SuspendRefresh();
                for (int i = 0; i < selected.Count; i++)
                {
                    // gclass213_0 can appear in the selection but is never removed.
                    if (selected[i] != gclass213_0)
                    {
                        if (selected[i] is SequenceMarker)
                        {
                            sequenceRemoved = true;
                            SequenceMarker removedMarker = (SequenceMarker)selected[i];
                            // Renumbers the markers still on the page to close the gap. Selected
                            // markers not yet removed are renumbered too, so later passes compare
                            // against the same numbering.
                            for (int j = 0; j < this.gclass213_0.Controls.Count; j++)
                            {
                                SequenceMarker marker = this.gclass213_0.Controls[j] as SequenceMarker;
                                if (marker != null && marker.Sequence > removedMarker.Sequence)
                                {
                                    marker.Sequence--;
                                }
                            }
                        }
                        else if (selected[i] is IconItem)
                        {
                            iconRemoved = true;
                        }
                        // The object is removed from its own parent's Controls and disposed, so it
                        // must not be used after this point.
                        selected[i].Parent.Controls.Remove(selected[i]);
                        selected[i].Dispose();
                    }
                }
                // Looks for the first MapLegend in gclass213_0.Controls; k ends equal to Count
                // when there is none.
                if (iconRemoved || sequenceRemoved)
                {
                    int k;
                    for (k = 0; k < this.gclass213_0.Controls.Count; k++)
                    {
                        if (this.gclass213_0.Controls[k] is MapLegend)
                        {
                            break;
                        }
                    }
                    if (k < this.gclass213_0.Controls.Count)
                    {
                        legend = (MapLegend)this.gclass213_0.Controls[k];
                        // The legend is refreshed at most once: for removed icons when it includes
                        // icons, otherwise for removed markers when it includes sequences.
                        if (iconRemoved && legend.IncludeIcon)
                        {
                            legend.RequestRefresh();
                        }
                        else if (sequenceRemoved && legend.IncludeSequence)
                        {
                            legend.RequestRefresh();
                        }
                    }
                }
            }
            finally
            {
                // Runs even when a removal throws. The selection falls back to gclass213_0, the
                // list is rebuilt, and refresh is resumed without the check DuplicateObjects
                // makes.
                this.gclass213_0.MarkDirty();
                this.gclass213_0.ClearSelection();
                this.SelectObject(this.gclass213_0);
                this.RebuildObjectList();
                this.gcontrol9_0.ResumeRefresh();
                this.UpdateCommandStates();
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    private void CopyCommand_Click(object sender, CommandEventArgs e)
    {
        // Renders gcontrol9_0 at 300 dpi, crops the result to the children bounds of gclass213_0
        // measured at the same 300 dpi, and puts the crop on the clipboard. SyncPageGallery runs
        // whether or not an image came back.
        Image image = this.gcontrol9_0.CreatePrintImage(300f);
        this.SyncPageGallery();
        if (image != null)
        {
            DpiScale scale = new DpiScale(300f, 300f);
            RectangleF rectangleF = this.gclass213_0.GetChildrenBounds(scale);
            Rectangle rectangle = System.Drawing.Rectangle.Round(rectangleF);
            // The rounded rectangle is widened so it covers every partial pixel of the float
            // bounds. Example: X 10.6 rounds to 11, which lies right of 10.6, so X becomes 10 and
            // Width grows by 1. A Right of 50.4 with a rounded Right of 50 gains one more pixel of
            // width.
            if (rectangle.X > rectangleF.X)
            {
                rectangle.X--;
                rectangle.Width++;
            }
            if (rectangle.Y > rectangleF.Y)
            {
                rectangle.Y--;
                rectangle.Height++;
            }
            if (rectangle.Right < rectangleF.Right)
            {
                rectangle.Width++;
            }
            if (rectangle.Bottom < rectangleF.Bottom)
            {
                rectangle.Height++;
            }
            Bitmap bitmap = new Bitmap(rectangle.Width, rectangle.Height);
            // The cropped bitmap gets the same 300 dpi resolution as the render it is cut from.
            bitmap.SetResolution(scale.DpiX(), scale.DpiY());
            System.Drawing.Graphics.FromImage(bitmap).DrawImage(image, new Rectangle(0, 0, rectangle.Width, rectangle.Height), rectangle, GraphicsUnit.Pixel);
            image.Dispose();
            image = bitmap;
            // The clipboard receives the cropped bitmap, which is then disposed, and PasteCommand
            // is disabled afterwards.
            System.Windows.Forms.Clipboard.SetImage(image);
            image.Dispose();
            this.PasteCommand.Enabled = false;
        }
    }

    /// <summary>
    /// Asks for a file name, stores its folder back under the same path slot it read from, then
    /// renders at 300 dpi and saves the whole image to that file.
    /// </summary>
    private void ExportCommand_Click(object sender, CommandEventArgs e)
    {
        SaveFileDialog saveFileDialog = new SaveFileDialog();
        try
        {
            saveFileDialog.Filter = AppHelpers.GetApplicationTitle();
            saveFileDialog.Title = Localizer2.GetLocalizedString("5668");
            saveFileDialog.InitialDirectory = this.mainForm.locationPaths.GetPath(11);
            saveFileDialog.FilterIndex = 4;
            if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                this.mainForm.locationPaths.SetPath(11, Path.GetDirectoryName(saveFileDialog.FileName));
                Image image = this.gcontrol9_0.CreatePrintImage(300f);
                this.SyncPageGallery();
                if (image != null)
                {
                    image.Save(saveFileDialog.FileName);
                    image.Dispose();
                    image = null;
                }
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        finally
        {
            // The dialog is disposed in finally, so this also happens after a cancel or an error.
            saveFileDialog.Dispose();
            saveFileDialog = null;
        }
    }

    /// <summary>
    /// Adds the current template name to the front of the recent files list when it is missing.
    /// Only under filter index 1, and only for a newly added name, it also inserts a gallery item
    /// for the matching file at the top and selects it.
    /// </summary>
    private void SyncPageGallery()
    {
        bool alreadyListed;
        UpdateRecentList(this.gclass213_0.GetTemplateName(), this.mainForm.GetRecentFiles(), out alreadyListed);
        if (this.cmbFilter.SelectedIndex != 1 || alreadyListed)
        {
            return;
        }
        for (int i = 0; i < this.fileItems.Count; i++)
        {
            // Names are compared ignoring case and surrounding spaces; the first match is used and
            // the loop stops.
            if (AppHelpers.EqualsIgnoreCaseTrimmed(this.gclass213_0.GetTemplateName(), this.fileItems[i].Name))
            {
                NGalleryItem galleryItem = CreateGalleryItem(this.fileItems[i].Icon, this.fileItems[i].Name, ConfigureGalleryLabel);
                // Add on an empty gallery and Insert at 0 on a filled one both place the item
                // first.
                if (this.galPages.Items.Count == 0)
                {
                    this.galPages.Items.Add(galleryItem);
                }
                else
                {
                    this.galPages.Items.Insert(0, galleryItem);
                }
                this.galPages.DeselectAllButOne(galleryItem);
                galleryItem.Selected = true;
                break;
            }
        }
    }

    /// <summary>
    /// found starts as true, so a null or empty name or a null list reports found and adds nothing.
    /// Otherwise the name is looked up with a case-insensitive trimmed comparison and inserted at
    /// the front when absent. Example: for the list "A", "B", the name " b " is found, while "C"
    /// gives "C", "A", "B" with found set to false.
    /// </summary>
    internal static void UpdateRecentList(string name, List<string> recentList, out bool found)
    {
        found = true;
        try
        {
            if (!string.IsNullOrEmpty(name) && recentList != null)
            {
                found = false;
                for (int i = 0; i < recentList.Count; i++)
                {
                    if (AppHelpers.EqualsIgnoreCaseTrimmed(name, recentList[i]))
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    if (recentList.Count > 0)
                    {
                        recentList.Insert(0, name);
                    }
                    else
                    {
                        recentList.Add(name);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Splits a click on the compass button by mouse position: the rightmost ArrowWidth pixels open
    /// the icon picker, and the rest runs the tool command.
    /// </summary>
    private void CompassCommand_Click(object sender, CommandEventArgs e)
    {
        try
        {
            // The mouse position is converted to modeToolbar client coordinates to match the
            // button's VisualState bounds. Example: a right edge of 200 and an ArrowWidth of 12
            // give an arrowStart of 188, so x = 190 opens the picker.
            Point point = this.modeToolbar.PointToClient(System.Windows.Forms.Control.MousePosition);
            int x = point.X;
            int arrowStart = this.CompassCommand.VisualState.Bounds.Right - StyledToolbar.ArrowWidth;
            if (x < arrowStart)
            {
                this.OnToolCommandClick(this.CompassCommand, e);
            }
            else if (x >= arrowStart)
            {
                this.ShowIconPicker(this.CompassCommand.VisualState.Bounds.X, this.CompassCommand);
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Shows FormCompassSelector in a popup placed on modeToolbar, preselected with the compass
    /// icon stored on the command.
    /// </summary>
    private void ShowIconPicker(int offsetX, NCommand command)
    {
        NPopup popup = new NPopup();
        System.Windows.Forms.Cursor cursor;
        IconEntry icon = null;
        CompassObject compass = null;
        // The compass is reached through the command's Tag, which holds a Cursor whose own Tag
        // holds the CompassObject. Without that chain, icon stays null and any later selection
        // changes nothing.
        if (command.Properties.Tag != null && command.Properties.Tag is System.Windows.Forms.Cursor)
        {
            cursor = (System.Windows.Forms.Cursor)command.Properties.Tag;
            if (cursor.Tag is CompassObject)
            {
                compass = (CompassObject)cursor.Tag;
                if (compass != null)
                {
                    icon = compass.SelectedIcon;
                }
            }
        }
        FormCompassSelector selector = new FormCompassSelector(null, popup, icon);
        selector.TopLevel = false;
        popup.PlacementTarget = this.modeToolbar;
        popup.PlacementInfo.Offset = new NPoint(offsetX, -2);
        popup.HostedControl = selector;
        popup.Owner = this;
        // The popup is sized from the selector: two pixels narrower and four pixels taller.
        popup.Size = new NSize(selector.Size.Width - 2, selector.Size.Height + 4);
        NPopupAnimationInfo animationInfo = popup.AnimationInfo;
        animationInfo.FadeIn = false;
        animationInfo.FadeOut = false;
        popup.AnimationInfo = animationInfo;
        popup.Padding = new NPadding(0);
        popup.TopMost = false;
        popup.ActivateOnDisplay = true;
        popup.Display();
        // SelectionMade is read as soon as Display returns; without a selection nothing changes.
        if (!selector.SelectionMade)
        {
            return;
        }
        icon = selector.compassSelected;
        // The choice is applied only when a compass was found and the chosen icon has a picture.
        if (compass != null && icon.Picture != null)
        {
            Image image = icon.Picture;
            cursor = CreateObjectCursor(null, image, 10, 10);
            compass.SelectedIcon = icon;
            // The static defaultCompass also receives the chosen icon, so it is shared across
            // FormTemplate instances.
            FormTemplate.defaultCompass = icon;
            cursor.Tag = compass;
            // The old toolbar image is disposed before it is replaced. The new one is a separate
            // Bitmap copy, so disposing it later leaves icon.Picture intact.
            if (command.Properties.ImageInfo.Image != null)
            {
                command.Properties.ImageInfo.Image.Dispose();
                command.Properties.ImageInfo.Image = null;
            }
            command.Properties.ImageInfo.Image = new Bitmap(image);
            this.modeToolbar.Refresh();
            // The new cursor carries the compass in its Tag, which keeps the chain intact for the
            // next call, and then the command's tool click runs with a null event argument.
            command.Properties.Tag = cursor;
            this.OnToolCommandClick(command, null);
        }
    }

    /// <summary>
    /// Uses the same split as the compass button: the left part runs the grid tool, and the arrow
    /// part calls ShowIconSelector with false.
    /// </summary>
    private void GridCommand_Click(object sender, CommandEventArgs e)
    {
        try
        {
            Point point = this.modeToolbar.PointToClient(System.Windows.Forms.Control.MousePosition);
            int x = point.X;
            int arrowStart = this.GridCommand.VisualState.Bounds.Right - StyledToolbar.ArrowWidth;
            if (x < arrowStart)
            {
                this.OnToolCommandClick(this.GridCommand, e);
            }
            else if (x >= arrowStart)
            {
                this.ShowIconSelector(this.GridCommand.VisualState.Bounds.X, false, this.GridCommand);
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Uses the same split for the sequence button, passing true to ShowIconSelector.
    /// </summary>
    private void SequenceCommand_Click(object sender, CommandEventArgs e)
    {
        try
        {
            Point point = this.modeToolbar.PointToClient(System.Windows.Forms.Control.MousePosition);
            int x = point.X;
            int arrowStart = this.SequenceCommand.VisualState.Bounds.Right - StyledToolbar.ArrowWidth;
            if (x < arrowStart)
            {
                this.OnToolCommandClick(this.SequenceCommand, e);
            }
            else if (x >= arrowStart)
            {
                this.ShowIconSelector(this.SequenceCommand.VisualState.Bounds.X, true, this.SequenceCommand);
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }
}

/*
 * Manages the template editor's page gallery and the selection of print objects on the current
 * page. Gallery actions (select, rename, save, delete) go through gclass213_0, and the matching
 * entries in fileItems and in the main form's recent-file list are updated by name. Object
 * selection goes from SelectObject or DeselectObject into UpdateProperties. UpdateProperties fills
 * the property grid, can rebuild the object list in gclass202_0, and finishes with
 * UpdateCommandStates, which enables the toolbar and menu commands. Zoom popup handling, cursor
 * building and panel sizing complete the form's behaviour.
 */
using Nevron.GraphicsCore;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using PCSWMM.Print;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

public partial class FormTemplate : Form, INamedLayer
	{
    /// <summary>
    /// Renames the selected gallery page. The old label text is captured first because it is needed
    /// afterwards to find the matching fileItems and recent-file entries. The label is then set to
    /// the name read back from gclass213_0 rather than the typed name, so the gallery shows what
    /// was actually stored.
    /// </summary>
    private void RenamePageCommand_Click(object sender, CommandEventArgs e)
    {
      try
      {
        NGalleryItem item;
        string newName;
        // Returns without renaming when nothing suitable is selected, the prompt is cancelled, or
        // the new name equals the current one.
        if (!this.TryGetSelectedPage(out item, out newName))
          return;
        string oldName = ((NImageAndTextItem) item.Label).Text;
        if (!this.gclass213_0.RenameTemplate(newName))
          return;
        string savedName = this.gclass213_0.GetTemplateName();
        ((NImageAndTextItem) item.Label).Text = savedName;
        ((Control) this.galPages).Update();
        ((Control) this.galPages).Refresh();
        this.SetTitle(savedName);
        // Only the first fileItems entry whose Name matches the old name exactly (case-sensitive)
        // gets a new path: the pages folder, then the saved name, then ".tpl". For example, "Site
        // A" becomes the pages folder followed by "Site A.tpl".
        int fileIndex = 0;
        while (fileIndex < this.fileItems.Count)
        {
          if (this.fileItems[fileIndex].Name == oldName)
          {
            this.fileItems[fileIndex].SetFilePath(PrintPage.GetPagesFolder() + savedName + ".tpl");
            break;
          }
          ++fileIndex;
        }
        // Unlike the fileItems search, this match ignores case and surrounding spaces, and only
        // the first matching recent entry is replaced with the bare saved name.
        for (int recentIndex = 0; recentIndex < this.mainForm.GetRecentFiles().Count; ++recentIndex)
        {
          if (AppHelpers.EqualsIgnoreCaseTrimmed(this.mainForm.GetRecentFiles()[recentIndex], oldName))
          {
            this.mainForm.GetRecentFiles()[recentIndex] = savedName;
            break;
          }
        }
      }
      catch (Exception ex)
      {
        AppHelpers.ShowErrorDialog(ex, (string) null);
      }
    }

    /// <summary>
    /// The item is taken only when exactly one gallery item is selected. With zero or several
    /// selected, a message is shown and false is returned. True means the user confirmed a name
    /// that differs from the current label.
    /// </summary>
    private bool TryGetSelectedPage(out NGalleryItem item, out string newName)
    {
      item = (NGalleryItem) null;
      newName = (string) null;
      string caption = Localizer2.GetLocalizedString("5685");
      if (this.galPages.SelectedItems != null && this.galPages.SelectedItems.Length == 1)
        item = this.galPages.SelectedItems[0];
      if (item != null && item.Index >= 0)
      {
        string currentName = ((NImageAndTextItem) item.Label).Text;
        if (!this.gclass213_0.PromptNewTemplateName(out newName, currentName, true, caption, Localizer2.GetLocalizedString("2072")))
          return false;
        // Names that differ only in case or surrounding spaces count as unchanged: current "Plan"
        // and input " plan " compare equal, so false is returned and no rename happens.
        return !AppHelpers.EqualsIgnoreCaseTrimmed(newName, currentName);
      }
      FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("5686"), caption, MessageBoxIcon.Hand);
      return false;
    }

    /// <summary>
    /// A template with no name yet is saved through SaveTemplate(false). Otherwise gclass213_0
    /// saves itself and the gallery is resynced.
    /// </summary>
    private void SavePageCommand_Click(object sender, CommandEventArgs e)
    {
      if (string.IsNullOrEmpty(this.gclass213_0.GetTemplateName()))
      {
        this.SaveTemplate(false);
        return;
      }
      this.gclass213_0.SaveTemplate();
      this.SyncPageGallery();
    }

    /// <summary>
    /// Linear search by exact, case-sensitive label text. Returns the first matching index, or -1
    /// when nothing matches or the gallery is empty.
    /// </summary>
    internal int FindPageIndex(string name)
    {
      int result = -1;
      for (int index = 0; index < this.galPages.Items.Count; ++index)
      {
        if (this.galPages.Items[index].Label.Text == name)
        {
          result = index;
          break;
        }
      }
      return result;
    }

    /// <summary>
    /// Replaces the item at pageIndex with a fresh one that keeps the label text but takes its
    /// thumbnail from gclass213_0.GetThumbnail(). Indexes outside the gallery are ignored.
    /// </summary>
    internal void RefreshPageItem(int pageIndex)
    {
      if (pageIndex < 0 || pageIndex >= this.galPages.Items.Count)
        return;
      NGalleryItem oldItem = this.galPages.Items[pageIndex];
      int index = oldItem.Index;
      // The scroll offset is saved here and restored after the swap, so the gallery keeps its
      // scroll position while the item is replaced.
      NSize scrollAmount = this.galPages.ScrollAmount;
      this.galPages.SuspendLayout();
      NGalleryItem newItem = FormTemplate.CreateGalleryItem(this.gclass213_0.GetThumbnail(), oldItem.Label.Text, new Action<NLabelElement>(FormTemplate.ConfigureGalleryLabel));
      // Removing and inserting at the same index leaves every other page where it was; the new
      // item is then selected.
      this.galPages.Items.RemoveAt(index);
      this.galPages.Items.Insert(index, newItem);
      this.galPages.ResumeLayout();
      this.galPages.Items[index].Selected = true;
      this.galPages.ScrollAmount = scrollAmount;
      // The fileItems entry with the same exact name takes the new thumbnail as its icon, so the
      // file list matches the gallery.
      int fileIndex = 0;
      while (fileIndex < this.fileItems.Count)
      {
        if (this.fileItems[fileIndex].Name == newItem.Label.Text)
        {
          this.fileItems[fileIndex].Icon = newItem.Label.Image;
          break;
        }
        ++fileIndex;
      }
    }

    /// <summary>
    /// Passes the current template name and the two callbacks to the shared delete routine, then
    /// resizes the remaining page items.
    /// </summary>
    private void DeletePageCommand_Click(object sender, CommandEventArgs e)
    {
      FormTemplate.DeleteGalleryItem(this.galPages, this.gclass213_0.GetTemplateName(), new Func<string, bool>(this.ConfirmRemovePage), new Action<NGalleryItem>(this.SelectPage));
      this.ResizePageItems();
    }

    /// <summary>
    /// Deletes the single selected gallery item, but only if its label equals currentName (ignoring
    /// case and spaces), so only the loaded page can be deleted. The removePage callback does the
    /// actual removal and must return true before the item leaves the gallery. The selectPage
    /// callback then receives the item that takes its place.
    /// </summary>
    internal static void DeleteGalleryItem(
      NGalleryPanel gallery,
      string currentName,
      Func<string, bool> removePage,
      Action<NGalleryItem> selectPage)
    {
      try
      {
        string name = (string) null;
        int index = -1;
        if (gallery.SelectedItems != null && gallery.SelectedItems.Length == 1)
        {
          index = gallery.SelectedItems[0].Index;
          name = gallery.SelectedItems[0].Label.Text;
        }
        if (index < 0 || !AppHelpers.EqualsIgnoreCaseTrimmed(name, currentName))
          return;
        string caption = Localizer2.GetLocalizedString("10034");
        // The prompt reads as the capitalised caption followed by the quoted page name and a
        // question mark. Because of short-circuit evaluation, removePage runs only after the user
        // answers Yes.
        if (FormMessage.ShowTextWithKindCaption(AppHelpers.CapitalizeFirstLetter(caption) + string.Format(" \"{0}\"?", (object) name), caption, MessageButtons.YesNo, MessageBoxIcon.Question) != PCSWMM.Utility.DlgResult.Yes || !removePage(name))
          return;
        gallery.Items.RemoveAt(index);
        // Selection moves to the item now at the same index, or to the previous one if the last
        // item was removed. For example, deleting index 4 of 5 items leaves 4 items, so index
        // becomes 3. If the gallery is now empty, index becomes -1 and nothing is selected.
        if (index >= gallery.Items.Count)
          --index;
        if (index < 0 || index >= gallery.Items.Count)
          return;
        gallery.Items[index].Selected = true;
        selectPage(gallery.Items[index]);
      }
      catch (Exception ex)
      {
        AppHelpers.ShowErrorDialog(ex, (string) null);
      }
    }

    /// <summary>
    /// Serves as the removePage callback. It deletes the current template through gclass213_0, and
    /// only if that succeeds does it drop the first exact-name fileItems entry and the first
    /// matching recent file. Returning false keeps the gallery item in place.
    /// </summary>
    private bool ConfirmRemovePage(string name)
    {
      if (this.gclass213_0.DeleteTemplate())
      {
        for (int index = 0; index < this.fileItems.Count; ++index)
        {
          if (name == this.fileItems[index].Name)
          {
            this.fileItems.RemoveAt(index);
            break;
          }
        }
        for (int index = 0; index < this.mainForm.GetRecentFiles().Count; ++index)
        {
          if (AppHelpers.EqualsIgnoreCaseTrimmed(name, this.mainForm.GetRecentFiles()[index]))
          {
            this.mainForm.GetRecentFiles().RemoveAt(index);
            break;
          }
        }
        return true;
      }
      return false;
    }

    /// <summary>
    /// Builds a gallery item with the image above the text. Label updates are suspended while
    /// properties are set and resumed at the end. configureLabel runs before the text is assigned,
    /// so callers can adjust the alignment. The image size comes from FormTemplate.Counter and
    /// FormTemplate.FilterColumnWidth.
    /// </summary>
    internal static NGalleryItem CreateGalleryItem(
      Image image,
      string text,
      Action<NLabelElement> configureLabel)
    {
      NGalleryItem galleryItem = new NGalleryItem();
      NLabelElement label = galleryItem.Label;
      label.Suspend();
      label.ImageSize = new NSize(FormTemplate.Counter, FormTemplate.FilterColumnWidth);
      label.Image = image;
      label.ImageTextRelation = ImageTextRelation.ImageAboveText;
      configureLabel(label);
      label.Text = text;
      label.Animatable = false;
      label.Resume(false);
      return galleryItem;
    }

    /// <summary>
    /// Serves as the configureLabel callback for page thumbnails: centres the content, with the
    /// image at the top and the text at the bottom.
    /// </summary>
    internal static void ConfigureGalleryLabel(NLabelElement label)
    {
      label.ContentAlign = ContentAlignment.MiddleCenter;
      label.TreatAsOneEntity = false;
      label.ImageAlign = ContentAlignment.TopCenter;
      label.TextAlign = ContentAlignment.BottomCenter;
    }

    /// <summary>
    /// After loading the clicked page, the form's active control is set to gcontrol9_0, so focus
    /// leaves the gallery.
    /// </summary>
    private void galPages_ItemClick(object sender, NGalleryItemEventArgs e)
    {
      this.SelectPage(e.Item);
      this.ActiveControl = (Control) this.gcontrol9_0;
    }

    /// <summary>
    /// Loads the template named by the item's label, unless it is already loaded and has no unsaved
    /// changes. The form is disabled and a wait cursor is shown meanwhile. The finally block
    /// restores both, even on the early return.
    /// </summary>
    private void SelectPage(NGalleryItem item)
    {
      if (item == null)
        return;
      try
      {
        this.Enabled = false;
        AppHelpers.ShowWaitCursor();
        string name = item.Label.Text;
        if (AppHelpers.EqualsIgnoreCaseTrimmed(name, this.gclass213_0.GetTemplateName()) && !this.gclass213_0.GetIsDirty())
          return;
        this.gclass213_0.LoadTemplate(item.Label.Text);
        string templateName = this.gclass213_0.GetTemplateName();
        this.SetTitle(templateName);
        name = (string) null;
        NGalleryItem selectedItem = (NGalleryItem) null;
        if (this.galPages.SelectedItems != null && this.galPages.SelectedItems.Length == 1)
        {
          selectedItem = this.galPages.SelectedItems[0];
          if (selectedItem.Index > 0)
            name = selectedItem.Label.Text;
        }
        // Brings the gallery selection into line with the name gclass213_0 reports after loading.
        // If the selected label differs, the first item with a matching label is found and all
        // others are deselected. If no label matches, item is null when passed to
        // DeselectAllButOne.
        if (!AppHelpers.EqualsIgnoreCaseTrimmed(name, this.gclass213_0.GetTemplateName()))
        {
          item = (NGalleryItem) null;
          for (int index = 0; index < this.galPages.Items.Count; ++index)
          {
            if (AppHelpers.EqualsIgnoreCaseTrimmed(this.galPages.Items[index].Label.Text, this.gclass213_0.GetTemplateName()))
            {
              item = this.galPages.Items[index];
              break;
            }
          }
          this.galPages.DeselectAllButOne(item);
          if (item != null)
            item.Selected = true;
        }
        this.UpdateCommandStates();
      }
      finally
      {
        this.Enabled = true;
        AppHelpers.ResetCursor();
      }
    }

    /// <summary>
    /// Starts a new page with the given layout, but only if gclass213_0.ConfirmClose returns true;
    /// otherwise nothing changes. The page object itself is then selected, and the object list and
    /// command states are rebuilt.
    /// </summary>
    internal void CreatePage(int layout, string title)
    {
      try
      {
        if (!this.gclass213_0.ConfirmClose())
          return;
        this.Enabled = false;
        AppHelpers.ShowWaitCursor();
        this.SetTitle(title);
        NewPage.ApplyPageLayout(layout, this.gclass213_0);
        this.SelectObject((TPrintObject) this.gclass213_0);
        this.RebuildObjectList();
        this.UpdateCommandStates();
      }
      catch (Exception ex)
      {
        AppHelpers.ShowErrorDialog(ex, (string) null);
      }
      finally
      {
        this.Enabled = true;
        AppHelpers.ResetCursor();
      }
    }

    /// <summary>
    /// Loads a page from any file, then calls SetTemplateName(null). If GetTemplateName then
    /// returns null or empty, SavePageCommand_Click saves through SaveTemplate(false) instead of
    /// saving in place. The title uses the name read back after clearing.
    /// </summary>
    internal void OpenPage(string fileName)
    {
      try
      {
        if (!this.gclass213_0.ConfirmClose())
          return;
        this.Enabled = false;
        AppHelpers.ShowWaitCursor();
        this.gclass213_0.LoadFromFile(fileName);
        this.gclass213_0.SetTemplateName((string) null);
        this.SetTitle(this.gclass213_0.GetTemplateName());
        this.SelectObject((TPrintObject) this.gclass213_0);
        this.RebuildObjectList();
        this.UpdateCommandStates();
      }
      catch (Exception ex)
      {
        AppHelpers.ShowErrorDialog(ex, (string) null);
      }
      finally
      {
        this.Enabled = true;
        AppHelpers.ResetCursor();
      }
    }

    /// <summary>
    /// Applies a click selection. With Ctrl held, clicking a selected object removes it from the
    /// selection, and clicking an unselected one adds it. Without Ctrl, the selection is replaced.
    /// Clicking the sole selected object again does nothing in either mode. Selecting a page first
    /// clears the existing selection.
    /// </summary>
    public void SelectObject(TPrintObject printObject)
    {
      if (printObject == null)
      {
        this.gclass213_0.ClearSelection();
      }
      else
      {
        // Only Ctrl on its own counts. Ctrl+Shift gives Control|Shift, which is not equal to
        // Control, so it takes the plain-click branch.
        bool ctrlDown = Control.ModifierKeys == Keys.Control;
        if (printObject is PrintPage)
          this.gclass213_0.ClearSelection();
        if (ctrlDown)
        {
          if (this.gclass213_0.GetSelectedObjects().Count == 1 && this.gclass213_0.GetSelectedObjects()[0] == printObject)
            return;
          for (int index = 0; index < this.gclass213_0.GetSelectedObjects().Count; ++index)
          {
            if (this.gclass213_0.GetSelectedObjects()[index] == printObject)
            {
              this.gclass213_0.GetSelectedObjects()[index].IsSelected = false;
              this.gclass213_0.GetSelectedObjects().RemoveAt(index);
              this.UpdateProperties(true);
              return;
            }
          }
        }
        else
        {
          if (this.gclass213_0.GetSelectedObjects().Count == 1 && this.gclass213_0.GetSelectedObjects()[0] == printObject)
            return;
          this.gclass213_0.ClearSelection();
        }
        printObject.IsSelected = true;
        this.gclass213_0.AddToSelection(printObject);
        this.UpdateProperties(true);
        // The shared map-name list is refreshed only when a TScale or MapLegend is selected; for
        // other types the method returns without it.
        if (printObject is TScale)
          this.UpdateMapNames();
        else
        {
          if (!(printObject is MapLegend))
            return;
          this.UpdateMapNames();
        }
      }
    }

    /// <summary>
    /// Removes the object from gclass213_0's selection, clears its flag, then refreshes the
    /// property grid and the object list.
    /// </summary>
    public void DeselectObject(TPrintObject printObject)
    {
      this.gclass213_0.RemoveFromSelection(printObject);
      printObject.IsSelected = false;
      this.UpdateProperties(true);
    }

    public void RefreshSelection()
    {
      this.UpdateProperties(true);
      this.gcontrol9_0.Refresh();
    }

    /// <summary>
    /// A single selected object goes to SelectedObject, with its name as the header. Zero or
    /// several objects go to SelectedObjects, with a localized count header, so an empty selection
    /// shows a count of 0. When rebuildList is true, the object list is rebuilt from the IsSelected
    /// flags. Command states are refreshed last so they see the new selection.
    /// </summary>
    private void UpdateProperties(bool rebuildList)
    {
      List<TPrintObject> tprintObjectList = this.gclass213_0.GetSelectedObjects();
      if (tprintObjectList == null)
        return;
      if (tprintObjectList.Count == 1)
      {
        TPrintObject tprintObject = (TPrintObject) null;
        this.propGrid.SelectedObject = (object) tprintObjectList[0];
        if (tprintObjectList[0] != null)
          tprintObject = tprintObjectList[0];
        if (tprintObject != null)
          this.titleAttributes.HeaderText = tprintObject.GetObjectName();
        else
          this.titleAttributes.HeaderText = Localizer2.GetLocalizedString("2716");
      }
      else
      {
        PropertyTabGrid propGrid = this.propGrid;
        TPrintObject[] selected = tprintObjectList.ToArray();
        propGrid.SelectedObjects = (object[]) selected;
        this.titleAttributes.HeaderText = string.Format(Localizer2.GetLocalizedString("5688"), (object) tprintObjectList.Count);
      }
      if (rebuildList)
        this.RebuildObjectList();
      this.propGrid.ExpandAllGridItems();
      this.propGrid.SyncScrollBarState();
      this.UpdateCommandStates();
    }

    /// <summary>
    /// Recomputes which commands are enabled. The move commands need exactly one non-null selected
    /// object. With several selected, isPage and isOnlyOne stay false, so delete and duplicate are
    /// enabled for any non-empty multi-selection. Each menu command and its toolbar command always
    /// receive the same value.
    /// </summary>
    public void UpdateCommandStates()
    {
      bool isPage = false;
      bool isOnlyOne = false;
      bool canMoveForward = false;
      bool canMoveBack = false;
      bool pageSelected = false;
      List<TPrintObject> selectedObjects = this.gclass213_0.GetSelectedObjects();
      if (selectedObjects == null)
        return;
      if (selectedObjects.Count == 1 && selectedObjects[0] != null)
      {
        TPrintObject printObject = selectedObjects[0];
        // Forward and back commands depend on z-order: canMoveForward is set when the object is not at
        // child index 0, and canMoveBack when it is not at the last index.
        isPage = printObject.IsPage;
        isOnlyOne = printObject.IsOnlyOne;
        if (!isPage)
        {
          Control parent = printObject.Parent;
          int childIndex = parent.Controls.GetChildIndex((Control) printObject);
          if (childIndex > 0)
            canMoveForward = true;
          if (childIndex < parent.Controls.Count - 1)
            canMoveBack = true;
        }
      }
      if (this.gclass213_0 != null)
        this.SavePageCommand.Enabled = this.gclass213_0.GetIsDirty();
      else
        this.SavePageCommand.Enabled = false;
      this.MenuDeleteCommand.Enabled = this.DeleteObjectCommand.Enabled = !isPage && selectedObjects.Count > 0;
      this.MenuDuplicateCommand.Enabled = this.DuplicateObjectCommand.Enabled = !isPage && !isOnlyOne && selectedObjects.Count > 0;
      this.MenuToBackCommand.Enabled = this.ObjectToBackCommand.Enabled = canMoveBack;
      this.MenuDownCommand.Enabled = this.ObjectDownCommand.Enabled = canMoveBack;
      this.MenuToFrontCommand.Enabled = this.ObjectToFrontCommand.Enabled = canMoveForward;
      this.MenuUpCommand.Enabled = this.ObjectUpCommand.Enabled = canMoveForward;
      // The rename and delete page commands need exactly one gallery item selected with a
      // non-negative index.
      if (this.galPages.SelectedItems != null && this.galPages.SelectedItems.Length == 1)
        pageSelected = this.galPages.SelectedItems[0].Index >= 0;
      this.DeletePageCommand.Enabled = pageSelected;
      this.RenamePageCommand.Enabled = pageSelected;
      this.CutCommand.Enabled = this.CopyEditCommand.Enabled = this.DeleteCommand.Enabled = this.gclass213_0.CanCopySelection();
      this.PasteCommand.Enabled = AppHelpers.ClipboardHasText();
    }

    /// <summary>
    /// Gathers the Name of each PrintableMap directly in gclass213_0.Controls into the static
    /// TPrintObject.mapNames, which all print objects share. Nested controls are not searched.
    /// </summary>
    private void UpdateMapNames()
    {
      List<string> currentMapNames = new List<string>();
      for (int index = 0; index < this.gclass213_0.Controls.Count; ++index)
      {
        if (this.gclass213_0.Controls[index] is PrintableMap control)
          currentMapNames.Add(control.Name);
      }
      TPrintObject.mapNames = currentMapNames.ToArray();
    }

    /// <summary>
    /// Copies the keys of the main form's map favorites into the static TPrintObject.savedMapNames.
    /// </summary>
    private void UpdateSavedMapNames()
    {
      List<string> savedNames = new List<string>();
      foreach (string key in this.mainForm.GetMapFavorites().Keys)
        savedNames.Add(key);
      TPrintObject.savedMapNames = savedNames.ToArray();
    }

    /// <summary>
    /// Rebuilds gclass202_0 from gclass213_0's TPrintObject children in control order, then appends
    /// gclass213_0 itself as the last entry. Each entry's Tag holds its object. isBusy is true
    /// while items and selections are added and is reset before the refresh.
    /// </summary>
    public void RebuildObjectList()
    {
      this.isBusy = true;
      this.gclass202_0.Items.Clear();
      foreach (object control in this.gclass213_0.Controls)
      {
        if (control is TPrintObject)
        {
          TPrintObject tprintObject = (TPrintObject) control;
          NListBoxItem nlistBoxItem = new NListBoxItem();
          nlistBoxItem.Text = tprintObject.Name;
          nlistBoxItem.Tag = (object) tprintObject;
          this.gclass202_0.Items.Add(nlistBoxItem);
          if (tprintObject.IsSelected)
            this.gclass202_0.SelectedItems.Add(nlistBoxItem);
        }
      }
      NListBoxItem pageListItem = new NListBoxItem();
      pageListItem.Text = this.gclass213_0.Name;
      pageListItem.Tag = (object) this.gclass213_0;
      this.gclass202_0.Items.Add(pageListItem);
      // The page entry is selected only when the page is flagged as selected and no child entry is
      // already selected.
      if (this.gclass213_0.IsSelected && this.gclass202_0.SelectedItems.Count == 0)
        this.gclass202_0.SelectedItems.Add(pageListItem);
      this.isBusy = false;
      this.gclass202_0.Refresh();
    }

    /// <summary>
    /// Renames the first entry whose text exactly matches oldName; nothing happens if none matches.
    /// </summary>
    public void RenameListItem(string oldName, string newName)
    {
      int index = 0;
      while (index < this.gclass202_0.Items.Count)
      {
        if (this.gclass202_0.Items[index].Text == oldName)
        {
          this.gclass202_0.Items[index].Text = newName;
          this.gclass202_0.Refresh();
          break;
        }
        ++index;
      }
    }

    /// <summary>
    /// Sets the page panel's background to gclass213_0's margin colour, then redraws gcontrol9_0.
    /// </summary>
    public void ApplyPageBackground()
    {
      if (this.gclass213_0 == null)
        return;
      this.pnlPage.BackColor = this.gclass213_0.GetMarginColor();
      this.gcontrol9_0.Refresh();
    }

    /// <summary>
    /// Sets the cursor on gcontrol9_0 and raises it to the top of its parent's z-order.
    /// </summary>
    public void SetCanvasCursor(Cursor cursor)
    {
      this.gcontrol9_0.Cursor = cursor;
      this.gcontrol9_0.BringToFront();
    }

    /// <summary>
    /// A mouse-up on pnlPage selects gclass213_0 as the page object. This replaces the current
    /// selection unless Ctrl is held.
    /// </summary>
    private void pnlPage_MouseUp(object sender, MouseEventArgs e)
    {
      this.SelectObject((TPrintObject) this.gclass213_0);
      this.gcontrol9_0.Refresh();
    }

    /// <summary>
    /// Reuses the Zoom window stored on gcontrol9_0. A new one is created only when none exists or
    /// the old one is disposed, so OnZoomChanged is attached once per window. The range and current
    /// level are reset on every display.
    /// </summary>
    private void ShowZoomPopup()
    {
      try
      {
        Zoom zoom = this.gcontrol9_0.ZoomWindow;
        if (zoom == null || zoom.IsDisposed)
        {
          zoom = new Zoom();
          zoom.barZoom.TrackBarElement.LargeChange = 10;
          zoom.barZoom.TrackBarElement.SmallChange = 5;
          zoom.barZoom.TrackBarElement.ValueChanged += new EventHandler(this.OnZoomChanged);
          this.gcontrol9_0.ZoomWindow = zoom;
        }
        zoom.SetRange(this.gcontrol9_0.MaxZoom, this.gcontrol9_0.MinZoom, new Func<float, int>(this.ToPercent));
        zoom.SetZoomLevel(this.gcontrol9_0.Zoom);
        NPopup popup = new NPopup()
        {
          PlacementTarget = (Control) this.modeToolbar
        };
        // The popup is offset horizontally to the left edge of ZoomCommand's bounds and lifted 2
        // pixels.
        popup.PlacementInfo.Offset = new NPoint(this.ZoomCommand.VisualState.Bounds.Left, -2);
        popup.HostedControl = (Control) zoom;
        popup.Owner = (Form) this;
        // Fades are switched off by changing a copy of AnimationInfo and assigning it back.
        NPopupAnimationInfo animationInfo = popup.AnimationInfo;
        animationInfo.FadeIn = false;
        animationInfo.FadeOut = false;
        popup.AnimationInfo = animationInfo;
        popup.TopMost = false;
        // The popup is 4 pixels wider and taller than the zoom control it hosts.
        System.Drawing.Size size = zoom.Size;
        int width = size.Width + 4;
        size = zoom.Size;
        int height = size.Height + 4;
        popup.Size = new NSize(width, height);
        popup.Display();
      }
      catch (Exception ex)
      {
        AppHelpers.ShowErrorDialog(ex, (string) null);
      }
    }

    /// <summary>
    /// Turns a zoom factor into a rounded percent: 0.333 gives 33.3, which rounds to 33, and 1.5
    /// gives 150.
    /// </summary>
    private int ToPercent(float zoomFactor) => (int) Math.Round((double) (zoomFactor * 100f));

    /// <summary>
    /// The trackbar holds a percent, which is divided by 100 to get a factor: 150 becomes 1.5
    /// before centred zooming.
    /// </summary>
    private void OnZoomChanged(object sender, EventArgs e) => this.gcontrol9_0.ZoomCentered(((NTrackBarElement) sender).Value / 100f);

    /// <summary>
    /// Builds a 32×32 cursor from a preview and a crosshair through the hotspot. Horizontal and
    /// vertical line shapes are previewed as a line through the centre at row or column 16. Any
    /// other shape draws the image to the right of and below the hotspot.
    /// </summary>
    internal static Cursor CreateObjectCursor(
      TPrintObject printObject,
      Image image,
      int hotspotX,
      int hotspotY)
    {
      Bitmap bitmap = new Bitmap(32, 32);
      Graphics graphics = Graphics.FromImage((Image) bitmap);
      Pen pen = new Pen(Color.Black, 1f);
      if (printObject != null && printObject.ShapeType == PCSWMM.Enums.TShape.HorizontalLine)
      {
        pen.Width = (float) (printObject.Border.Width / 10);
        graphics.DrawLine(pen, hotspotX + 1, 16, bitmap.Width - hotspotX - 1, 16);
      }
      else if (printObject != null && printObject.ShapeType == PCSWMM.Enums.TShape.VerticalLine)
      {
        pen.Width = (float) (printObject.Border.Width / 10);
        graphics.DrawLine(pen, 16, hotspotY + 1, 16, bitmap.Height - hotspotY - 1);
      }
      else
        graphics.DrawImage(image, new Rectangle(hotspotX + 1, hotspotY, bitmap.Width - hotspotX - 1, bitmap.Height - hotspotY - 1));
      // The crosshair arms run from 5 to twice the hotspot minus 5. With a hotspot of (16, 16),
      // both lines span from 5 to 27.
      graphics.DrawLine(pen, new Point(hotspotX, 5), new Point(hotspotX, hotspotY * 2 - 5));
      graphics.DrawLine(pen, new Point(5, hotspotY), new Point(hotspotX * 2 - 5, hotspotY));
      // The bitmap becomes an icon whose info is read back, given the hotspot, and marked as a
      // cursor with fIcon false. CreateIconIndirect then makes the handle the Cursor wraps.
      IntPtr hicon = bitmap.GetHicon();
      NativeMethods.IconInfoData iconInfo = new NativeMethods.IconInfoData();
      NativeMethods.GetIconInfo(hicon, ref iconInfo);
      iconInfo.xHotspot = hotspotX;
      iconInfo.yHotspot = hotspotY;
      iconInfo.fIcon = false;
      IntPtr cursorHandle = NativeMethods.CreateIconIndirect(ref iconInfo);
      return new Cursor(cursorHandle);
    }
  /// <summary>
  /// Keeps pnlMain's width at the client width minus the left panel, both splitters and the
  /// attributes panel's minimum width. For example, 1200 - 200 - 4 - 4 - 250 = 742.
  /// </summary>
  private void spltLeft_SplitterMoved(object sender, SplitterEventArgs e) => this.pnlMain.Width = this.ClientSize.Width - this.pnlLeft.Width - this.spltLeft.Width - this.spltRight.Width - this.pnlAttributes.MinimumSize.Width;

  protected override void Dispose(bool disposing)
  {
    if (disposing && this.components != null)
      this.components.Dispose();
    base.Dispose(disposing);
  }
}

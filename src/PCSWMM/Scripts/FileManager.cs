/*
 * Shows a filterable, reorderable list of file items in a gallery and keeps it in step with a host
 * that loads, saves and creates the items. LoadFiles must be called first: it stores the
 * IFileManagerParent and the full item list, which every later action reads. The filter combo
 * decides which subset the gallery shows, and each gallery item carries its IFileItem in Label.Tag
 * so it can be mapped back to the model. Selecting an item saves the previous LastFileItem through
 * the host before loading the new one. Menu actions and drags then edit the gallery, the full list
 * and the host's project list.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Nevron.UI;

namespace PCSWMM.Scripts
{
    /// <summary>
    /// Panel that pairs a filter combo above a gallery of file items, plus a right-click menu of
    /// edit commands for the single selected item.
    /// </summary>
    public class FileManager : Nevron.UI.WinForm.Controls.NUIPanel
    {
        #region Members
        /// <summary>
        /// Full, unfiltered item list in its saved order; the gallery may show only a subset of it.
        /// Null until LoadFiles runs.
        /// </summary>
        private List<IFileItem> fileItems;
        private Nevron.UI.WinForm.Controls.NDecorator pnlFilter;
        private ComboBoxWithDefaultText cmbFilter;
        private GalleryDragPanel galFiles;
        private Nevron.UI.WinForm.Controls.NCommand mnuDuplicate;
        private Nevron.UI.WinForm.Controls.NCommand mnuArrangeFile;
        private Nevron.UI.WinForm.Controls.NCommand mnuMoveFileTop;
        private Nevron.UI.WinForm.Controls.NCommand mnuMoveFileUp;
        private Nevron.UI.WinForm.Controls.NCommand mnuMoveFileDown;
        private Nevron.UI.WinForm.Controls.NCommand mnuMoveFileBottom;
        private Nevron.UI.WinForm.Controls.NCommand mnuRename;
        private Nevron.UI.WinForm.Controls.NCommand mnuDelete;
        private Nevron.UI.WinForm.Controls.NCommand mnuHide;
        /// <summary>
        /// Right-click menu holding Duplicate, the arrange submenu, Rename, Delete and Hide.
        /// </summary>
        private TimedContextMenu m_contextMenu;
        /// <summary>
        /// Host that loads, saves, creates and lists items; null until LoadFiles, so most actions
        /// need LoadFiles to run first.
        /// </summary>
        private IFileManagerParent parentHost;
        /// <summary>
        /// True while LoadFilters rebuilds the combo, so the selection and text handlers return
        /// early instead of rebuilding the gallery.
        /// </summary>
        private bool loadFilter;
        /// <summary>
        /// Delays the refresh after typing in the filter box; see filter_TextChanged.
        /// </summary>
        private Timer tmrFilter;
        #endregion

        #region Properties
        /// <summary>
        /// Item currently loaded in the host. Comparisons against gallery tags are by reference,
        /// and null means nothing is loaded.
        /// </summary>
        internal IFileItem LastFileItem { get; private set; }

        /// <summary>
        /// Filter text. Setting it selects the combo entry whose text matches exactly, or, when
        /// none matches, types the text in as a free filter.
        /// </summary>
        internal string Filter
        {
            get
            {
                return cmbFilter.Text;
            }
            set
            {
                // Yields -1 when no entry has this exact text, which clears the selection and
                // leads to the free-text branch below.
                int index = getSelectedIndex(value);

                if (index != cmbFilter.SelectedIndex)
                {
                    cmbFilter.SelectedIndex = index;
                }

                // When no entry matched, the index change alone does not refresh the list, so the
                // text is set and the handler is called by hand.
                if (cmbFilter.SelectedIndex < 0)
                {
                    cmbFilter.Text = value;
                    cmbFilter_SelectedIndexChanged(null,null);
                }
            }
        }
        /// <summary>
        /// Linear, case-sensitive search of the combo entries; returns the first matching index or
        /// -1.
        /// </summary>
        private int getSelectedIndex(string value)
        {
            for (int i = 0; i < cmbFilter.Items.Count; i++)
            {
                if (cmbFilter.Items[i].Text==value)
                {
                    return i;
                }
            }
            return -1;
        }

        internal string NewTitle { get; set; }

        internal string NewName { get; set; }
        
        internal string DuplicateTitle  { get; set; }
        
        internal string RenameTitle { get; set; }
        
        /// <summary>
        /// Counts the items shown in the gallery, which under a filter can be fewer than the full
        /// list.
        /// </summary>
        internal int NumItems
        {
            get
            {
                return galFiles.Items.Count;
            }
        }

        /// <summary>
        /// False before LoadFiles has supplied a host; otherwise reports whether the host has
        /// unsaved changes.
        /// </summary>
        internal bool CanSave
        {
            get
            {
                if (parentHost != null) return parentHost.HasChanged;
                return false;
            }
        }
        #endregion

        #region Events
        public delegate void DeletedEventHandler(object sender, FileItemDeletedEventsArgs e);
        public event DeletedEventHandler Deleted;
        /// <summary>
        /// Raised by Delete with the name the item had before it was removed.
        /// </summary>
        protected virtual void OnDeleted(string itemDeleted)
        {
            if (Deleted != null)
                Deleted(this, new FileItemDeletedEventsArgs(itemDeleted));
        }

        public delegate void UpdateNameEventHandler(object sender, FileItemNameChangedEventsArgs e);
        public event UpdateNameEventHandler NameChanged;
        /// <summary>
        /// Raised by Rename once the item's name and label have changed.
        /// </summary>
        protected virtual void OnNameChanged(string oldName, string newName)
        {
            if (NameChanged != null)
                NameChanged(this, new FileItemNameChangedEventsArgs(oldName, newName));
        }
        #endregion
        #region Inits
        /// <summary>
        /// Builds the controls and menu. The filter entries and all event handlers are only set up
        /// when AppContext.MainForm exists, so without it clicks, resizing and filter changes have
        /// no effect.
        /// </summary>
        public FileManager()
        {
            InitializeComponents();

            InitContextMenu();

            galFiles.FillInfo.FillStyle = Nevron.UI.WinForm.Controls.FillStyle.OfficeBackground;
            galFiles.ShowFocusRect = false;
            // Colour, filter entries and handlers all depend on the main form.
            if (AppContext.MainForm != null) 
            {
                galFiles.FillInfo.Color = AppContext.MainForm.color_3;

                FormTemplate.InitializeFilterCombo(cmbFilter, null);

                AttachEventHandler();

                cmbFilter.DropDownItems = 20;
            }
        }

        /// <summary>
        /// HIdes the filter options.
        /// </summary>
        public void HideFilter()
        {
            // Returns to the all-items view first, so that hiding the combo cannot leave the list
            // stuck under a filter no one can see.
            cmbFilter.SelectedIndex = 0;
            pnlFilter.Visible = false;
            // Moves the gallery up into the space the filter panel took, then stretches it to the
            // panel's full height.
            galFiles.Location = new System.Drawing.Point(galFiles.Location.X,0);
            fileManager_SizeChanged(null, null);
            // Hide only works with filter index 1, which can no longer be chosen, so the command
            // is removed.
            m_contextMenu.Commands.Remove(mnuHide);
        }

        public void LoadFilters(Dictionary<string, int> tags)
        {
            // Blocks the selection handlers while the entries are cleared and refilled. The Filter
            // setter below therefore restores the text without rebuilding the gallery.
            loadFilter = true;
            try
            {
                // Saves the current text so the same filter can be picked again after the entries
                // are rebuilt.
                string filter = cmbFilter.Text;

                cmbFilter.Items.Clear();
                FormTemplate.InitializeFilterCombo(cmbFilter, null);

                // Tag names are appended after the base entries in alphabetical order; the counts
                // in the dictionary are not used.
                if (tags != null && tags.Count > 0)
                {
                    List<String> keys = getSortedTags(tags);
                    cmbFilter.AddItems(keys.ToArray());
                }

                // When the old text is no longer an entry, it stays as free text.
                Filter = filter;
            }
            finally
            {
                loadFilter = false;
            }
        }
        /// <summary>
        /// Copies the keys and sorts them with the default string comparer, so that LoadFilters
        /// lists tags alphabetically.
        /// </summary>
        private List<String> getSortedTags(Dictionary<string, int> tags)
        {
            List<String> keys = new List<String>(tags.Keys);
            keys.Sort();
            return keys;
        }
        private void AttachEventHandler()
        {
            cmbFilter.SelectedIndexChanged += new EventHandler(cmbFilter_SelectedIndexChanged);

            this.SizeChanged += new EventHandler(fileManager_SizeChanged);

            galFiles.ItemClick += new Nevron.UI.WinForm.Controls.NGalleryItemEventHandler(galFiles_ItemClick);

            galFiles.ItemSelectionChanged += new Nevron.UI.WinForm.Controls.NGalleryItemSelectionChangedEventHandler(galFiles_ItemSelectionChanged);

            galFiles.AddItemMovedHandler(new GalleryDragPanel.ItemMovedHandler(galFiles_AfterDrag));
            galFiles.MouseUp += new MouseEventHandler(galFiles_MouseUp);
        }
      

        #endregion
        #region Context Menu

        void galFiles_MouseUp(object sender, MouseEventArgs e)
        {
            // Rename, Delete, Duplicate, Arrange and Hide all act on one item, so they are enabled
            // only when exactly one item is selected.
            bool canEditSelection = galFiles.SelectedItems != null && galFiles.SelectedItems.Length == 1;
            // Hide removes an item from the project view, so it is also limited to filter index 1.
            mnuHide.Enabled = cmbFilter.SelectedIndex == 1 && canEditSelection;
            mnuDuplicate.Enabled = mnuArrangeFile.Enabled = canEditSelection;
            mnuRename.Enabled = mnuDelete.Enabled = canEditSelection;

            // Menu states are updated on every mouse-up, but the menu itself only opens for the
            // right button.
            if (e.Button == MouseButtons.Right)
            {
                m_contextMenu.Show(Control.MousePosition);
            }
        }
        #endregion

        #region Event Handler

        /// <summary>
        /// Persists the new order after a drag; any failure is shown in an error dialog instead of
        /// being thrown.
        /// </summary>
        private void galFiles_AfterDrag(object sender, GalleryItemEventArgs e)
        {
            try
            {
                saveOrder();
            }
            catch (Exception ex)
            {
                AppHelpers.ShowErrorDialog(ex, null);
            }
        }
        /// <summary>
        /// Index 0 shows the full list, so its new order is copied back into fileItems. Index 1
        /// hands the gallery to the host as the project order. The order of any other filtered view
        /// is not kept.
        /// </summary>
        private void saveOrder()
        {
            int index = cmbFilter.SelectedIndex;
            // Free text leaves the index at -1, so a drag in that view changes nothing that is
            // stored.
            if (index == 0)
            {
                saveOrderForAll();
            }
            else if (index == 1)
            {
                parentHost.UpdateProjectList(galFiles);
            }
        }

        /// <summary>
        /// Rebuilds fileItems from the gallery order by reading each item's Label.Tag. The list is
        /// cleared in place, so the object GetAllFiles returns sees the new order.
        /// </summary>
        private void saveOrderForAll()
        {
            // Only valid when the gallery holds every item, which is the index-0 case chosen in
            // saveOrder.
            fileItems.Clear();
            for (int i = 0; i < galFiles.Items.Count; i++)
            {
                IFileItem fileItem = (IFileItem)galFiles.Items[i].Label.Tag;
                fileItems.Add(fileItem);
            }
        }


        /// <summary>
        /// Returns the stored list itself; callers see later reorders and deletions.
        /// </summary>
        internal List<IFileItem> GetAllFiles()
        {
            return fileItems;
        }

        //save last selected project
        private void galFiles_ItemSelectionChanged(object sender, Nevron.UI.WinForm.Controls.NGalleryItemSelectionChangedEventArgs e)
        {
            if (e != null && e.Item != null && e.Item.Selected)
            {
                loadItem(e.Item);
            }
        }
        private void galFiles_ItemClick(object sender, Nevron.UI.WinForm.Controls.NGalleryItemEventArgs e)
        {
            loadItem(e.Item);
        }
        /// <summary>
        /// Shared by the click and selection handlers. A null item or a tag that is not an
        /// IFileItem reaches loadFileItem as null and is ignored.
        /// </summary>
        private void loadItem(Nevron.UI.WinForm.Controls.NGalleryItem item)
        {
            try
            {
                loadFileItem(item == null ? null : item.Label.Tag as IFileItem);
            }
            catch (Exception ex)
            {
                AppHelpers.ShowErrorDialog(ex, null);
            }
        }
        /// <summary>
        /// Switches the host to a new item: it saves the previous one, records and loads the new
        /// one, and then makes the gallery selection agree.
        /// </summary>
        private void loadFileItem(IFileItem temp)
        {
            if (temp != null)
            {
                try
                {
                    // Clicking the item that is already loaded does nothing, so it is neither
                    // saved nor loaded again.
                    if (temp != LastFileItem)
                    {
                        // Saves the outgoing item, which is null on the first load, with the
                        // prompt flag set. The result is not checked, so the switch goes ahead
                        // either way.
                        parentHost.Save(LastFileItem, null, true);

                        LastFileItem = temp;

                        parentHost.LoadFile(temp);

                        IFileItem selectedProject = null;
                        // The selection only counts when exactly one item is selected.
                        if (galFiles.SelectedItems != null && galFiles.SelectedItems.Length == 1)
                        {
                            selectedProject = galFiles.SelectedItems[0].Label.Tag as IFileItem;
                        }

                        // When the selection does not point at the newly loaded item, for example
                        // after createNew, the gallery is moved onto it.
                        if (selectedProject != LastFileItem)
                        {
                            selectLastScript();
                        }

                        UpdateMenu();

                    }
                }
                catch (Exception ex)
                {
                    AppHelpers.ShowErrorDialog(ex, null);
                }
            }
        }
        /// <summary>
        /// Finds the gallery item whose tag is LastFileItem by reference and makes it the only
        /// selected item.
        /// </summary>
        private void selectLastScript()
        {
            Nevron.UI.WinForm.Controls.NGalleryItem item = null;
            for (int i = 0; i < galFiles.Items.Count; i++)
            {
                if (galFiles.Items[i].Label.Tag == LastFileItem)
                {
                    item = galFiles.Items[i];
                    break;
                }
            }

            // Runs even when no item was found, in which case null is passed.
            galFiles.DeselectAllButOne(item);

            if (item != null) item.Selected = true;
        }
        #endregion

        #region UI Control

        /// <summary>
        /// Lays the controls out only after the sizes from InitializeComponents are in effect.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            this.pnlFilter.Location = new System.Drawing.Point(pnlFilter.Location.X, 0);

            // The gallery starts one pixel above the panel's bottom edge. With the 36-pixel panel
            // at y 0 it starts at 35, and on the 538-pixel panel it gets 538 - 35 = 503 pixels.
            this.galFiles.Location = new System.Drawing.Point(galFiles.Location.X, pnlFilter.Location.Y + pnlFilter.Height -1);
            this.galFiles.Height = Height - galFiles.Location.Y;

            UpdateMenu();

        }
        /// <summary>
        /// Keeps the gallery filling the space below its top edge when the panel is resized.
        /// </summary>
        private void fileManager_SizeChanged(object sender, EventArgs e)
        {
            galFiles.Height = Height - galFiles.Location.Y;
        }
        private void InitializeComponents()
        {
            this.pnlFilter = new Nevron.UI.WinForm.Controls.NDecorator();
            this.cmbFilter = new ComboBoxWithDefaultText();
            this.galFiles = new GalleryDragPanel();
            this.SuspendLayout();
            this.pnlFilter.BeginInit();
            this.pnlFilter.SuspendLayout();
            this.galFiles.BeginInit();
            this.SuspendLayout();
            // 
            // pnlFilter
            // 
            this.pnlFilter.Controls.Add(this.cmbFilter);
            this.pnlFilter.Location = new System.Drawing.Point(-1, 35);
            this.pnlFilter.Name = "pnlFilter";
            this.pnlFilter.Size = new System.Drawing.Size(186, 36);
            this.pnlFilter.TabIndex = 3;
            this.pnlFilter.Text = string.Empty;
            // 
            // cmbFilter
            // 
            this.cmbFilter.Editable = true;
            this.cmbFilter.DefaultText = null;
            this.cmbFilter.ListProperties.ColumnWidth = 130;
            this.cmbFilter.Location = new System.Drawing.Point(7, 7);
            this.cmbFilter.Name = "cmbFilter";
            this.cmbFilter.Size = new System.Drawing.Size(172, 22);
            this.cmbFilter.TabIndex = 3;
            this.cmbFilter.EditControl.TextChanged += new System.EventHandler(this.filter_TextChanged);

            this.galFiles.FillInfo.FillStyle = Nevron.UI.WinForm.Controls.FillStyle.OfficeBackground;
            this.galFiles.Location = new System.Drawing.Point(-1, 70);
            this.galFiles.Name = "galFiles";
            this.galFiles.ShadowInfo.Draw = false;
            this.galFiles.Size = new System.Drawing.Size(186, 467);
            this.galFiles.TabIndex = 10;
            this.galFiles.Text = string.Empty;

            this.Controls.Add(this.pnlFilter);
            this.Controls.Add(this.galFiles);
            this.FillInfo.FillStyle = Nevron.UI.WinForm.Controls.FillStyle.OfficeBackground;
            this.Location = new System.Drawing.Point(-1, -1);
            this.Size = new System.Drawing.Size(186, 538);
            this.Text = string.Empty;
            this.UseCustomScrollBars = true;
            this.ResumeLayout(false);
            this.pnlFilter.EndInit();
            this.pnlFilter.ResumeLayout(false);
            this.pnlFilter.PerformLayout();
            this.galFiles.EndInit();

            tmrFilter = new Timer();
            // Fires one second after it is started.
            tmrFilter.Interval = 1 * 1000;
            tmrFilter.Tick += new EventHandler(tmrFilter_Tick);

        }

        /// <summary>
        /// Runs the deferred filter once: the timer is stopped so it does not repeat, then the list
        /// is rebuilt and the current item is selected again.
        /// </summary>
        private void tmrFilter_Tick(object sender, EventArgs e)
        {
            tmrFilter.Stop();
            refreshList();
            selectCurrentScript();
        }

        /// <summary>
        /// Defers the rebuild while the user types in the filter box, and does nothing while
        /// LoadFilters is running.
        /// </summary>
        private void filter_TextChanged(object sender, EventArgs e)
        {
            if (this.loadFilter) return;

            // A running timer is not restarted, so the refresh happens one second after the first
            // keystroke of a burst, not after the last one.
            if (!this.tmrFilter.Enabled)
            {
                this.tmrFilter.Start();
            }
        }


        #endregion

        #region header menu items
        /// <summary>
        /// Builds the context menu. The four move commands sit in the arrange submenu and start
        /// disabled; they are only enabled when the submenu opens.
        /// </summary>
        private void InitContextMenu()
        {
            m_contextMenu = new TimedContextMenu();

            mnuDuplicate = new Nevron.UI.WinForm.Controls.NCommand();
            mnuDuplicate.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(cmdDuplicate_Click);
            mnuDuplicate.Properties.TooltipHeading = false;
            mnuDuplicate.Properties.Text = StringTable.GetLocalizedString("4608");
            m_contextMenu.Commands.Add(mnuDuplicate);

            // Parent of the move commands; its Popup handler sets their enabled state each time
            // the submenu opens.
            mnuArrangeFile = new DefaultSizeCommand();
            mnuArrangeFile.Properties.TooltipHeading = false;
            mnuArrangeFile.Properties.Text = StringTable.GetLocalizedString("5659");
            mnuArrangeFile.Popup += new Nevron.UI.WinForm.Controls.CommandEventHandler(cmdArrangeFile_Popup);
            m_contextMenu.Commands.Add(mnuArrangeFile);

            // Each move command only forwards to the matching Move method.
            mnuMoveFileTop = new Nevron.UI.WinForm.Controls.NCommand();
            mnuMoveFileTop.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(cmdMoveFileTop_Click);
            mnuMoveFileTop.Enabled = false;
            mnuMoveFileTop.Properties.Text = StringTable.GetLocalizedString("1639");
            mnuArrangeFile.Commands.Add(mnuMoveFileTop);

            mnuMoveFileUp = new Nevron.UI.WinForm.Controls.NCommand();
            mnuMoveFileUp.Properties.BeginGroup = true;
            mnuMoveFileUp.Properties.ImageInfo.Image = Properties.Resources.moveUp16;
            mnuMoveFileUp.Properties.Text = StringTable.GetLocalizedString("1397");
            mnuMoveFileUp.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(cmdMoveFileUp_Click);
            mnuMoveFileUp.Enabled = false;
            mnuArrangeFile.Commands.Add(mnuMoveFileUp);

            mnuMoveFileDown = new Nevron.UI.WinForm.Controls.NCommand();
            mnuMoveFileDown.Properties.ImageInfo.Image = Properties.Resources.moveDown16;
            mnuMoveFileDown.Properties.Text = StringTable.GetLocalizedString("1398");
            mnuMoveFileDown.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(cmdMoveFileDown_Click);
            mnuMoveFileDown.Enabled = false;
            mnuArrangeFile.Commands.Add(mnuMoveFileDown);

            mnuMoveFileBottom = new Nevron.UI.WinForm.Controls.NCommand();
            mnuMoveFileBottom.Properties.BeginGroup = true;
            mnuMoveFileBottom.Properties.Text = StringTable.GetLocalizedString("1640");
            mnuMoveFileBottom.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(cmdMoveFileBottom_Click);
            mnuMoveFileBottom.Enabled = false;
            mnuArrangeFile.Commands.Add(mnuMoveFileBottom);

            mnuRename = new Nevron.UI.WinForm.Controls.NCommand();
            mnuRename.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(cmdRename_Click);
            mnuRename.Properties.TooltipHeading = false;
            mnuRename.Properties.Text = StringTable.GetLocalizedString("111");
            m_contextMenu.Commands.Add(mnuRename);

            mnuDelete = new Nevron.UI.WinForm.Controls.NCommand();
            mnuDelete.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(cmdDelete_Click);
            mnuDelete.Properties.TooltipHeading = false;
            mnuDelete.Properties.Text = StringTable.GetLocalizedString("35");
            m_contextMenu.Commands.Add(mnuDelete);

            mnuHide = new Nevron.UI.WinForm.Controls.NCommand();
            mnuHide.Properties.BeginGroup = true;
            mnuHide.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(mnuHide_Click);
            mnuHide.Properties.Text = StringTable.GetLocalizedString("9841");
            m_contextMenu.Commands.Add(mnuHide);
        }
        /// <summary>
        /// CanMove sets the enabled state of the four move commands itself; the out values are only
        /// needed by its signature.
        /// </summary>
        private void cmdArrangeFile_Popup(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
        {
            bool canMovePageUp = false;
            bool canMovePageDown = false;
            CanMove(out canMovePageUp, out canMovePageDown);
        }
        private void cmdDuplicate_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
        {
            Duplicate();
        }
        /// <summary>
        /// Takes the single selected item out of the gallery and then out of the host's project
        /// list. The item stays in fileItems, and a neighbour is selected and loaded in its place.
        /// </summary>
        private void mnuHide_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
        {
            try
            {
                Nevron.UI.WinForm.Controls.NGalleryItem selectedItem = null;
                int index = -1;
                if (galFiles.SelectedItems != null && galFiles.SelectedItems.Length == 1)
                {
                    // Nothing happens unless exactly one item is selected.
                    index = galFiles.SelectedItems[0].Index;

                    //remove the file
                    galFiles.Items.RemoveAt(index);

                    //Reset the last selected item to null
                    this.LastFileItem = null;

                    // After the last item is removed, its index points past the end, so the
                    // previous item is used. With three items and index 2 removed, two remain and
                    // index 1 is selected.
                    if(index >= galFiles.Items.Count)
                    {
                        index--;
                    }
                    // When the only item was removed, the index is now -1 and nothing is selected.
                    // loadItem then gets null and loads nothing.
                    if(index >=0 && index < galFiles.Items.Count)
                    {
                        galFiles.Items[index].Selected = true;
                        selectedItem = galFiles.Items[index];
                    }
                    loadItem(selectedItem);

                    // The host rebuilds the project list from the items that remain in the
                    // gallery.
                    parentHost.UpdateProjectList(galFiles);
                }
            }
            catch(Exception ex)
            {
                AppHelpers.ShowErrorDialog(ex, null);
            }
        }
        #endregion

        #region New
        
        /// <summary>
        /// Duplicates the loaded script.
        /// </summary>
        internal void Duplicate()
        {
            // Nothing happens unless an item is loaded. The gallery insert is left to
            // FormTemplate.TryAddTemplate, which calls back into getNewItemForDuplicate for the
            // copy and into the host for the project list.
            try
            {
                if (LastFileItem == null) return;


                // The label callback gives the copy the same middle-left alignment that setLabel
                // gives to other items.
                FormTemplate.TryAddTemplate(galFiles,fileItems, DuplicateTitle, LastFileItem.Name, new Action<string, string>(parentHost.UpdateProjectListForDuplicate), (label) =>
                {
                    label.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
                    label.ContentAlign = System.Drawing.ContentAlignment.MiddleLeft;
                }, new Func<string, IFileItem>(getNewItemForDuplicate));

            }
            catch (Exception ex)
            {
                AppHelpers.ShowErrorDialog(ex, null);
            }
        }
        /// <summary>
        /// Saves the current item, asks for a name that fileExists rejects when it is taken, then
        /// creates the item. If a control is given, it gets the focus back afterwards.
        /// </summary>
        internal void New(Control focusedControl)
        {
            try
            {
                // Saves the item before the dialog opens, so unsaved edits are handled even if the
                // user then cancels.
                parentHost.Save(LastFileItem, NewTitle, true);

                string input;

                // Cancelling the name prompt ends the action without creating anything.
                if (!PrintPage.PromptAndValidateName(out input, string.Empty, false, NewTitle, NewName, new Func<string, bool>(fileExists)))
                {
                    return;
                }


                createNew(input);

                if (focusedControl != null)
                {
                    focusedControl.Focus();
                }
            }
            catch(Exception ex)
            {
                AppHelpers.ShowErrorDialog(ex, null);
            }
        }

        /// <summary>
        /// The new item goes first in both the full list and the gallery, whatever filter is
        /// active, and is then selected and loaded.
        /// </summary>
        private void createNew(string name)
        {
            IFileItem newItem = parentHost.CreateOne(name);

            // fileItems and the gallery both get the item at index 0, which keeps their order
            // aligned in the all-items view.
            fileItems.Insert(0, newItem);
            
            Nevron.UI.WinForm.Controls.NGalleryItem item = getItem(newItem);
            galFiles.Items.Insert(0, item);
            galFiles.DeselectAllButOne(item);
            item.Selected = true;
            loadFileItem(newItem);
        }
        /// <summary>
        /// Callback for Duplicate: saves the current item and prompts with its name as the default.
        /// Returns null on cancel, otherwise the copy the host made under the new name.
        /// </summary>
        private IFileItem getNewItemForDuplicate(string title)
        {
            parentHost.Save(LastFileItem, title, true);

            string input;

            // This is the only place the first argument is the current item's name, so the prompt
            // starts from it.
            if (!PrintPage.PromptAndValidateName(out input, LastFileItem.Name, false, title, StringTable.GetLocalizedString("2072"), new Func<string, bool>(fileExists)))
            {
                return null;
            }

            return parentHost.CreateCopy(LastFileItem, input);
        }

        /// <summary>
        /// Tells whether a name is taken. In the all-items view the shown labels are compared,
        /// ignoring case and surrounding spaces, so "Run " and "run" clash. Other views ask the
        /// host.
        /// </summary>
        private bool fileExists(string name)
        {
            // At index 0 the gallery is built from the full list, so its labels can be checked
            // directly.
            if (cmbFilter.SelectedIndex == 0)
            {
                for(int i=0;i < galFiles.Items.Count;i++)
                {
                    if(AppHelpers.EqualsIgnoreCaseTrimmed(galFiles.Items[i].Label.Text, name))
                    {
                        return true;
                    }
                }
                return false;
            }
            else
            {
                // A filtered view may not show every item, so the host is asked instead.
                return parentHost.FileExists(name);
            }
        }

        private void cmdMoveFileTop_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
        {
            MoveTop();
        }
        /// <summary>
        /// The four move methods pass the full list, the gallery, the combo and the host's
        /// project-list update to FormTemplate, which moves the single selected item.
        /// </summary>
        internal void MoveTop()
        {
            FormTemplate.MoveSelectedPageToTop(fileItems, galFiles, cmbFilter, new Action<Nevron.UI.WinForm.Controls.NGalleryPanel>(parentHost.UpdateProjectList));
        }
        private void cmdMoveFileUp_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
        {
            MoveUp();
        }
        internal void MoveUp()
        {
            FormTemplate.MovePageUp(fileItems, galFiles, cmbFilter, new Action<Nevron.UI.WinForm.Controls.NGalleryPanel>(parentHost.UpdateProjectList));
        }
        private void cmdMoveFileDown_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
        {
            MoveDown();
        }
        internal void MoveDown()
        {
            FormTemplate.MovePageDown(fileItems, galFiles, cmbFilter, new Action<Nevron.UI.WinForm.Controls.NGalleryPanel>(parentHost.UpdateProjectList));
        }
        private void cmdMoveFileBottom_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
        {
            MoveBottom();
        }
        internal void MoveBottom()
        {
            FormTemplate.MovePageToEnd(fileItems, galFiles, cmbFilter, new Action<Nevron.UI.WinForm.Controls.NGalleryPanel>(parentHost.UpdateProjectList));
        }

        #endregion

        #region Rename

        private void cmdRename_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
        {
            Rename();
        }
        
        /// <summary>
        /// Renames the loaded item after saving it. It stops when no item is loaded, when save or
        /// the prompt is declined, or when the name is unchanged. On success it updates the label,
        /// raises NameChanged and reloads the item.
        /// </summary>
        internal void Rename()
        {
            try
            {
                if (LastFileItem == null) return;

                string oldName = LastFileItem.Name;

                string newName = getNewNameForRename();
                // Null means the save was declined or the prompt was cancelled. The equality test
                // is case-sensitive, so a change in case alone still goes ahead.
                if (newName == null || newName == oldName) return;

                // The item's new path comes from ScriptBase.GetScriptPath; the label and event
                // only change when the item reports success.
                if (LastFileItem.Rename(ScriptBase.GetScriptPath(newName), newName))
                {
                    refreshItemInList(LastFileItem);
                    OnNameChanged(oldName, newName);
                    parentHost.LoadFile(LastFileItem);
                    UpdateMenu();
                }
            }
            catch (Exception ex)
            {
                AppHelpers.ShowErrorDialog(ex,null);
            }
        }

        private void refreshItemInList(IFileItem lastScript)
        {
            for (int i = 0; i < galFiles.Items.Count; i++)
            {
                if (galFiles.Items[i].Label.Tag == lastScript)
                {
                    galFiles.Items[i].Label.Text = lastScript.Name;
                    this.galFiles.Update();
                    this.galFiles.Refresh();
                    break;
                }
            }

        }
        /// <summary>
        /// Returns the validated new name, or null when nothing is loaded, the save returns false,
        /// or the prompt is cancelled.
        /// </summary>
        private string getNewNameForRename()
        {
            if (LastFileItem != null && parentHost.Save(LastFileItem, RenameTitle, true))
            {
                string docName = StringTable.GetLocalizedString("2072");
                // docName is read as an argument before the out parameter overwrites it, so the
                // prompt gets the localized text in the same position where New passes NewName.
                if (!PrintPage.PromptAndValidateName(out docName, LastFileItem.Name, true, RenameTitle, docName, new Func<string, bool>(fileExists)))
                {
                    return null;
                }
                return docName;
            }

            return null;
        }
        #endregion

        #region Delete
        
        /// <summary>
        /// Saves the loaded item with the prompt flag cleared.
        /// </summary>
        internal void Save()
        {
            parentHost.Save(LastFileItem, null, false);
        }
        /// <summary>
        /// Returns true when there is nothing to save, otherwise the host's save result. Any
        /// exception gives false, and the menu is updated in every case.
        /// </summary>
        internal bool SaveChanges(bool askForSave)
        {
            try
            {
                if (parentHost.HasChanged)
                {
                    return parentHost.Save(LastFileItem, null, askForSave);
                }
                return true;
            }
            catch
            {
                // Failures are reported to the caller as false instead of being thrown.
                return false;
            }
            finally
            {
                UpdateMenu();
            }
        }

        private void cmdDelete_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
        {
            Delete();
        }
        /// <summary>
        /// Delete is only offered while the gallery has keyboard focus.
        /// </summary>
        internal bool CanDelete()
        {
            return galFiles.Focused;
        }
        /// <summary>
        /// Deletes the loaded item through FormTemplate.DeleteGalleryItem, with deleteOne removing
        /// the file and loadItem choosing what comes next.
        /// </summary>
        internal void Delete()
        {
            try
            {
                if (LastFileItem == null) return;


                // The count and the name are taken before the call; a smaller count afterwards is
                // how success is detected.
                int cnt = galFiles.Items.Count;
                string scriptName = LastFileItem.Name;

                FormTemplate.DeleteGalleryItem(galFiles, scriptName, new Func<string, bool>(deleteOne), new Action<Nevron.UI.WinForm.Controls.NGalleryItem>(loadItem));

                // Only when an item really left the gallery is the loaded item cleared and Deleted
                // raised with the name saved earlier.
                if (galFiles.Items.Count < cnt)
                {
                    LastFileItem = null;
                    UpdateMenu();
                    OnDeleted(scriptName);
                }
            }
            catch (Exception ex)
            {
                AppHelpers.ShowErrorDialog(ex, null);
            }
        }

        /// <summary>
        /// Deletes only when the requested name is the loaded item's name and the item's Delete
        /// succeeds. It then removes the first entry in fileItems with that name.
        /// </summary>
        private bool deleteOne(string name)
        {
            if (LastFileItem != null && LastFileItem.Name == name && LastFileItem.Delete())
            {
                int index;
                // The list entry is matched by name, not by reference.
                for (index = 0; index < fileItems.Count; index++)
                {
                    if (name == fileItems[index].Name)
                    {
                        break;
                    }
                }
                // Still returns true when no entry with that name is in the list.
                if (index < fileItems.Count) fileItems.RemoveAt(index);
                return true;
            }
            return false;
        }
        #endregion

        #region File Selector Methods
        /// <summary>
        /// Rebuilds the gallery for the chosen filter and keeps the current item selected. It
        /// returns early while LoadFilters runs.
        /// </summary>
        private void cmbFilter_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // The check sits inside the try, so it also covers the direct call from the Filter
                // setter.
                if (this.loadFilter) return;

                refreshList();
                selectCurrentScript();

                // Setting the start to the old selection length places the caret at the end when
                // the whole text was selected. For example, a 4-character entry selected as 0..4
                // leaves the caret at 4, and the selection is then cleared.
                cmbFilter.EditControl.SelectionStart = cmbFilter.EditControl.SelectionLength;
                cmbFilter.EditControl.SelectionLength = 0;
            }
            catch (Exception ex)
            {
                AppHelpers.ShowErrorDialog(ex,null);
            }
        }

        /// <summary>
        /// Works out whether the single selected item can move. Index 0 cannot move up, and the
        /// last index cannot move down. With three items, index 2 gives up true and down false. The
        /// four move commands are enabled to match.
        /// </summary>
        internal void CanMove(out bool canMovePageUp, out bool canMovePageDown)
        {
            canMovePageUp = false;
            canMovePageDown = false;
            if (galFiles.SelectedItems != null && galFiles.SelectedItems.Length == 1)
            {
                int index = galFiles.SelectedItems[0].Index;
                canMovePageUp = index > 0;
                // With no single selection both values stay false, which disables every move
                // command.
                canMovePageDown = index < galFiles.Items.Count - 1;
            }
            mnuMoveFileTop.Enabled =  mnuMoveFileUp.Enabled = canMovePageUp;
            mnuMoveFileDown.Enabled = mnuMoveFileBottom.Enabled = canMovePageDown;
        }
        #endregion
        #region Methods
        /// <summary>
        /// Selects LastFileItem again after the gallery has been rebuilt and scrolls it into view.
        /// When the filter hid it, the loaded item is cleared and the host loads null.
        /// </summary>
        private void selectCurrentScript()
        {
            if (LastFileItem != null)
            {
                int index;
                for (index = 0; index < galFiles.Items.Count; index++)
                {
                    if (LastFileItem == galFiles.Items[index].Label.Tag)
                    {
                        break;
                    }
                }
                // The search stops at the first reference match; when the loop runs out, the index
                // equals the item count.
                if (index < galFiles.Items.Count)
                {
                    galFiles.DeselectAllButOne(galFiles.Items[index]);
                    galFiles.Items[index].Selected = true;
                }
                
                // The loaded item is not in the current view, so the host is cleared to match.
                if(index >= galFiles.Items.Count)
                {
                    LastFileItem = null;
                    parentHost.LoadFile(null);
                }
                // The item's top edge. When it lies above the current scroll offset, the view
                // scrolls up to it.
                int y = galFiles.ItemSize.Height * index;
                if (y < galFiles.ScrollAmount.Height)
                    galFiles.ScrollAmount = new Nevron.GraphicsCore.NSize(0, y);
                // The item's bottom edge. With 20-pixel items, index 10 ends at 220; in a
                // 100-pixel gallery scrolled to 0 it is out of view, so the offset becomes 120.
                // When nothing was found, this runs for the slot just past the last item.
                y = (index + 1) * galFiles.ItemSize.Height;
                if (y - galFiles.ScrollAmount.Height > galFiles.Height)
                    galFiles.ScrollAmount = new Nevron.GraphicsCore.NSize(0, y - galFiles.Height);
            }
        }

        /// <summary>
        /// Must be called before any other action. It stores the host, takes its list, builds the
        /// gallery for the current filter and sizes each row to the gallery width minus 4 by the
        /// host's item height.
        /// </summary>
        internal void LoadFiles(IFileManagerParent parent)
        {
            parentHost = parent;
            // The host's list becomes fileItems and is edited in place by reorders, inserts and
            // deletions.
            fileItems = parent.GetFileList();
            refreshList();
            FormTemplate.ConfigureGallery(galFiles);
            // Item width and height are fixed here; a later resize does not change the row width.
            this.galFiles.ItemSize = new Nevron.GraphicsCore.NSize(this.galFiles.Width - 4, parentHost.ItemHeight);
            this.galFiles.ItemLayout = Nevron.UI.WinForm.Controls.GalleryPanelLayout.List;
        }

        /// <summary>
        /// Restores the saved selection. It selects the item with the given name when it is shown
        /// and falls back to the first item; an empty gallery is left as is.
        /// </summary>
        internal void LoadSettings(string lastSelectedItem)
        {
            if (galFiles.Items.Count > 0)
            {
                galFiles.DeselectAllButOne(null);
                if (lastSelectedItem != null)
                {
                    if (!SelectScript(lastSelectedItem))
                    {
                        galFiles.Items[0].Selected = true;
                    }
                }
                else
                {
                    galFiles.Items[0].Selected = true;
                }
            }
        }

        /// <summary>
        /// Selects the first shown item whose name equals the given one (case-sensitive) and
        /// scrolls it into view. When there is no match, selection is cleared and LastFileItem is
        /// set to null. Returns whether a match was found.
        /// </summary>
        internal bool SelectScript(string scriptName)
        {
            Nevron.UI.WinForm.Controls.NGalleryItem item = null;
            for (int i = 0; i < galFiles.Items.Count; i++)
            {
                IFileItem script = galFiles.Items[i].Label.Tag as IFileItem;
                // Items whose tag is not an IFileItem are skipped.
                if (script != null && script.Name == scriptName)
                {
                    item = galFiles.Items[i];
                    galFiles.EnsureVisible(item);
                    break;
                }
            }
            galFiles.DeselectAllButOne(item);

            if (item != null)
            {
                item.Selected = true;
            }
            else
            {
                // Nothing is loaded from here; only the record of the current item is cleared.
                LastFileItem = null;
            }

            return item != null;
        }
        /// <summary>
        /// Picks the gallery contents from the filter state. Index 0 shows all items and index 1
        /// shows the host's project list. Other entries filter by tag. Free text filters by name,
        /// and any failure is shown in a dialog.
        /// </summary>
        private void refreshList()
        {
            try
            {
                if (cmbFilter.SelectedIndex == 0)
                {
                    // Index 0 shows the full list.
                    refreshList(fileItems);
                }
                else if (cmbFilter.SelectedIndex == 1 && AppContext.MainForm.HasOpenProject())
                {
                    // The host builds the project subset from the full list.
                    refreshList(parentHost.GetProjectList(fileItems));
                }
                else if (cmbFilter.SelectedIndex >= 1)
                {
                    // Also used for index 1 when no project is open, in which case the combo text
                    // is tried as a tag.
                    refreshList(getFilteredItemsByTag(fileItems, cmbFilter.Text));
                }
                else if (string.IsNullOrEmpty(cmbFilter.Text))
                {
                    // An empty free-text box shows everything.
                    refreshList(fileItems);
                }
                else if (cmbFilter.Text.Length > 1)
                {
                    // Only text of two or more characters filters by name; a single typed
                    // character leaves the gallery as it was.
                    refreshList(getFilteredItems(fileItems, cmbFilter.Text));
                }
            }
            catch(Exception ex)
            {
                AppHelpers.ShowErrorDialog(ex,null);
            }
        }
        /// <summary>
        /// Only ScriptFile items can carry tags; all other item types are left out of a tag view.
        /// </summary>
        private List<IFileItem> getFilteredItemsByTag(List<IFileItem> fileItems, string tag)
        {
            List<IFileItem> list = new List<IFileItem>();
            
            foreach (IFileItem iPipelineItem in fileItems)
            {
                ScriptFile scriptFile = iPipelineItem as ScriptFile;
                if (scriptFile != null && scriptFile.HasTag(tag))
                {
                    list.Add(iPipelineItem);
                }
            }
            return list;
        }
        /// <summary>
        /// Case-insensitive substring match, so "ab" matches "Tab Script". Items with a null name
        /// never match.
        /// </summary>
        private List<IFileItem> getFilteredItems(List<IFileItem> fileItems, string filter)
        {
            List<IFileItem> list = new List<IFileItem>();
            
            foreach (IFileItem templateItem in fileItems)
            {
                if (templateItem.Name != null && templateItem.Name.IndexOf(filter,StringComparison.OrdinalIgnoreCase)>=0)
                {
                    list.Add(templateItem);
                }
            }
            return list;
        }
        /// <summary>
        /// The gallery is cleared first, so a null list leaves it empty. Items are added in the
        /// list's order.
        /// </summary>
        private void refreshList(List<IFileItem> templates)
        {
            galFiles.Items.Clear();
            // An empty or null list shows no items.
            if (templates == null) return;
            
            for (int i = 0; i < templates.Count; i++)
            {
                Nevron.UI.WinForm.Controls.NGalleryItem item = getItem(templates[i]);
                galFiles.Items.Add(item);
            }
        }
        /// <summary>
        /// Creates a gallery row for an item and stores the item in Label.Tag. Every lookup in this
        /// class that goes from a row back to its item reads that tag.
        /// </summary>
        private Nevron.UI.WinForm.Controls.NGalleryItem getItem(IFileItem template)
        {
            Nevron.UI.WinForm.Controls.NGalleryItem item = FormTemplate.CreateGalleryItem(null, template.Name, new Action<Nevron.UI.NLabelElement>(setLabel));
            // Tag holds the same object as the list, which lets the reference comparisons against
            // LastFileItem succeed.
            item.Label.Tag = template;
            return item;
        }
        /// <summary>
        /// Gives every row middle-left text and content alignment.
        /// </summary>
        private void setLabel(Nevron.UI.NLabelElement label)
        {
            label.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            label.ContentAlign = System.Drawing.ContentAlignment.MiddleLeft;
        }
        #endregion

        #region Implementations

        /// <summary>
        /// Updates the file manager buttons/menu menus.
        /// </summary>
        internal void UpdateMenu()
        {

        }

        internal void EnableSave()
        {

        }
        internal void SetFocusControl(Control control)
        {

        }

        #endregion
    }
}

/*
 * Manages the page-template gallery of a print-layout form and sets up the form when it loads. The
 * load handler fills shared print values and the graph, profile and printer name lists, builds the
 * template and object toolbars, the move drop-downs and a right-click menu, then lays out the
 * panels. The gallery is filled from fileItems in stored order, or in the order of the main form's
 * recent-files list, depending on the filter combo. The move-to-top helper keeps fileItems or the
 * recent-files list in step with the gallery's new order. The static helpers sort scripts newest
 * first and pull out those named in an order file.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Windows.Forms;
using Nevron.GraphicsCore;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.Print;
using PCSWMM.Properties;
using PCSWMM.Scripts;

public partial class FormTemplate : Form, INamedLayer
{
  /// <summary>
  /// Sorts the list in place, newest LastModified first, by comparing each slot with every later
  /// one and swapping whenever the later entry is newer. Equal timestamps are not swapped when
  /// compared directly, but the order among equal entries can still change. Example: dates 1, 3, 2
  /// become 3, 1, 2 after the first pass and 3, 2, 1 after the second. Lists of zero or one entry
  /// are left untouched.
  /// </summary>
  private static void SortByLastModified(List<ScriptFile> scripts)
  {
    if (scripts.Count > 1)
    {
      for (int index1 = 0; index1 < scripts.Count - 1; ++index1)
      {
        for (int index2 = index1 + 1; index2 < scripts.Count; ++index2)
        {
          if (scripts[index1].LastModified < scripts[index2].LastModified)
          {
            ScriptFile scriptFile = scripts[index2];
            scripts[index2] = scripts[index1];
            scripts[index1] = scriptFile;
          }
        }
      }
    }
  }

  /// <summary>
  /// Builds a list of scripts in the order their names appear, one per line, in the order file.
  /// Each matched script is removed from the passed-in list, so the caller is left holding only the
  /// scripts the file did not mention. A missing path, an empty path or an absent file gives an
  /// empty list and leaves scripts unchanged.
  /// </summary>
  private static List<IFileItem> ExtractOrderedItems(
    string orderFilePath,
    List<ScriptFile> scripts)
  {
    List<IFileItem> list = new List<IFileItem>();
    if (!string.IsNullOrEmpty(orderFilePath) && File.Exists(orderFilePath))
    {
      foreach (string name in AppHelpers.ReadTextLines(orderFilePath))
      {
        // Blank lines are skipped. A name that appears twice only matches once, because the first
        // match removes the script from the list.
        if (!string.IsNullOrEmpty(name))
        {
          int index;
          // Linear search with an exact, case-sensitive name comparison. It stops at the first
          // script with that name, and index == scripts.Count means no match.
          for (index = 0; index < scripts.Count && !(scripts[index].Name == name); ++index)
            ;
          if (index < scripts.Count)
          {
            list.Add((IFileItem) scripts[index]);
            scripts.RemoveAt(index);
          }
        }
      }
    }
    return list;
  }

  /// <summary>
  /// Adds a backslash to the pages folder only when it lacks one, so a folder with or without a
  /// trailing separator both end in the same order.txt file.
  /// </summary>
  private string GetOrderFilePath()
  {
    string path = PrintPage.GetPagesFolder();
    if (!path.EndsWith("\\"))
      path += "\\";
    return path + "order.txt";
  }

  /// <summary>
  /// Rebuilds the gallery from scratch and then reselects selectedName if one is given. Any
  /// exception, including one from selection, is shown in an error dialog rather than thrown.
  /// </summary>
  private void RefreshPageGallery(string selectedName = null)
  {
    galPages.Items.Clear();
    try
    {
      // Filter index 0 shows every entry of fileItems in stored order, so gallery positions match
      // fileItems indexes one to one. MoveSelectedPageToTop relies on this.
      if (cmbFilter.SelectedIndex == 0)
      {
        for (int index = 0; index < fileItems.Count; ++index)
        {
          NGalleryItem ngalleryItem = CreateGalleryItem(fileItems[index].Icon, fileItems[index].Name, new Action<NLabelElement>(ConfigureGalleryLabel));
          galPages.Items.Add(ngalleryItem);
        }
      }
      else
      {
        // Any other filter walks the recent-files names in order and shows the first fileItems
        // entry whose name matches, ignoring case and surrounding spaces. Recent names with no
        // matching item are dropped. A name listed twice in recent files appears twice in the
        // gallery.
        List<IFileItem> fileItemList = new List<IFileItem>();
        for (int index1 = 0; index1 < mainForm.GetRecentFiles().Count; ++index1)
        {
          string recentName = mainForm.GetRecentFiles()[index1];
          int itemIndex;
          for (itemIndex = 0; itemIndex < fileItems.Count && !AppHelpers.EqualsIgnoreCaseTrimmed(recentName, fileItems[itemIndex].Name); ++itemIndex)
            ;
          if (itemIndex < fileItems.Count)
            fileItemList.Add(fileItems[itemIndex]);
        }
        for (int index = 0; index < fileItemList.Count; ++index)
        {
          NGalleryItem ngalleryItem = CreateGalleryItem(fileItemList[index].Icon, fileItemList[index].Name, new Action<NLabelElement>(ConfigureGalleryLabel));
          galPages.Items.Add(ngalleryItem);
        }
      }
      if (selectedName == null)
        return;
      SelectGalleryItem(selectedName);
    }
    catch (Exception ex)
    {
      AppHelpers.ShowErrorDialog(ex, null);
    }
  }

  private void pageCanvas_MouseEnter(object sender, EventArgs e)
  {
    this.ActiveControl = (Control) gcontrol9_0;
  }

  /// <summary>
  /// Gives the gallery keyboard focus on mouse entry without changing which pages look selected. It
  /// records whether the first item was selected and whether anything was, before focus moves.
  /// </summary>
  private void galPages_MouseEnter(object sender, EventArgs e)
  {
    bool firstWasSelected = false;
    NGalleryItem selectedItem = (NGalleryItem) null;
    if (galPages.Items.Count > 0)
    {
      firstWasSelected = galPages.Items[0].Selected;
      for (int index = 0; index < galPages.Items.Count; ++index)
      {
        if (galPages.Items[index].Selected)
        {
          selectedItem = galPages.Items[index];
          break;
        }
      }
    }
    this.ActiveControl = (Control) galPages;
    // When nothing was selected before, everything is cleared again after focusing, so the gallery
    // does not show a selection the user never made.
    if (selectedItem == null)
      galPages.DeselectAllButOne((NGalleryItem) null);
    // If focusing or the clearing call flipped the first item's Selected flag, it is set back to
    // the state recorded on entry.
    if (galPages.Items.Count <= 0 || galPages.Items[0].Selected == firstWasSelected)
      return;
    galPages.Items[0].Selected = firstWasSelected;
  }

  /// <summary>
  /// Fits item width to the gallery, less 2 pixels on each side. When the items' total height, each
  /// item plus a 2-pixel gap, exceeds the gallery height, the width shrinks further by the form
  /// margin plus control gap to leave room beside the list. Example: 10 items of height 40 need 420
  /// pixels, which is more than a 400-pixel gallery, so the narrower width is used.
  /// </summary>
  private void ResizePageItems()
  {
    int width = galPages.Width - 2 - 2;
    if (galPages.Items.Count * (galPages.ItemSize.Height + 2) > galPages.Height)
      width = width - LayoutHelpers.FormMargin - LayoutHelpers.ControlGap;
    galPages.ItemSize = new NSize(width, galPages.ItemSize.Height);
  }

  private void pageCanvas_MouseUp(object sender, MouseEventArgs e)
  {
    if (e.Button != MouseButtons.Right)
      return;
    // gclass84_0 is the TimedContextMenu created in FormTemplate_Load. It opens at the current
    // screen cursor position rather than at the event's control-relative coordinates.
    this.gclass84_0.Show(Control.MousePosition);
  }

  /// <summary>
  /// Form setup. Any exception stops the remaining setup at the point where it happens and is only
  /// written to the console, so the form still opens, possibly only partly built.
  /// </summary>
  private void FormTemplate_Load(object sender, EventArgs e)
  {
    try
    {
      string path = (string) null;
      // Picks one source file path by precedence. The SWMM engine's path comes first, then the
      // radar manager's output path when it has a shape file, then gclass1_0.string_107 when
      // gclass1_0.bool_7 is set.
      if (mainForm.IsSwmmEngine() && mainForm.gclass1_0 != null)
        path = mainForm.gclass1_0.string_108;
      else if (mainForm.radarDataManager != null && mainForm.radarDataManager.HasShapeFile())
        path = mainForm.radarDataManager.OutputPath;
      else if (mainForm.gclass1_0 != null && mainForm.gclass1_0.bool_7)
        path = mainForm.gclass1_0.string_107;
      // Slots 0 to 3 of TPrintObject.values get the file's base name, folder, full file name and
      // last write time. The time is added only if the file exists. With no path, these slots keep
      // whatever they held before.
      if (!string.IsNullOrEmpty(path))
      {
        TPrintObject.values[0] = Path.GetFileNameWithoutExtension(path);
        TPrintObject.values[1] = Path.GetDirectoryName(path);
        TPrintObject.values[2] = Path.GetFileName(path);
        if (File.Exists(path))
        {
          FileInfo fileInfo = new FileInfo(path);
          TPrintObject.values[3] = fileInfo.LastWriteTime.ToString();
        }
      }
      // Slot 4 always gets the application version. Slot 5 is written only under the SWMM engine,
      // so otherwise it keeps its previous value.
      TPrintObject.values[4] = "PCSWMM " + FormWelcome.GetFileVersion();
      if (mainForm.IsSwmmEngine() && mainForm.gclass1_0 != null)
        TPrintObject.values[5] = "SWMM" + SwmmVersions.GetName(mainForm.gclass1_0.tswmm_0);
      // Both the print DPI and the screen DPI are set from this window's horizontal DPI.
      Graphics graphics = Graphics.FromHwnd(this.Handle);
      TPrintObject.SetDpi(graphics.DpiX);
      TPrintObject.SetScreenDpi(graphics.DpiX);
      NUIManager.ApplyPalette((Control) this);
      this.BackColor = NUIManager.Palette.Control;
      this.pnlMain.BackColor = NUIManager.Palette.ControlDark;
      this.pnlAttributes.BackColor = NUIManager.Palette.Control;
      AppHelpers.SetDocCommentLines(this.propGrid, 4);
      // Places the filter combo 6 pixels right of its label and stretches it to 8 pixels short of
      // the left panel's edge.
      int left = this.lblFilter.Location.X + this.lblFilter.Width + 6;
      this.cmbFilter.Location = new Point(left, this.cmbFilter.Location.Y);
      this.cmbFilter.Width = this.pnlLeft.Width - left - 8;
      // Template toolbar: new, save-as-template, a move drop-down, rename, save and delete, each
      // with a bold localized heading followed by a description in the tooltip.
      this.gclass113_6 = new StyledToolbar();
      this.gclass113_6.ImageSize = AppHelpers.ScaleDimensions(24, 24);
      this.gclass113_6.Location = new Point(0, 0);
      this.pnlTplToolbar.Controls.Add((Control) this.gclass113_6);
      this.NewPageCommand = new NCommand();
      this.NewPageCommand.Properties.ImageInfo.Image = (Image) Resources.newProject24;
      this.NewPageCommand.Click += new CommandEventHandler(this.NewPageCommand_Click);
      this.NewPageCommand.Properties.TooltipHeading = false;
      this.NewPageCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", (object) Localizer2.GetLocalizedString("220")) + Localizer2.GetLocalizedString("5657");
      this.gclass113_6.Commands.Add(this.NewPageCommand);
      this.SaveAsTemplateCommand = new NCommand();
      this.SaveAsTemplateCommand.Properties.ImageInfo.Image = (Image) Resources.copy24;
      this.SaveAsTemplateCommand.Click += new CommandEventHandler(this.SaveAsTemplateCommand_Click);
      this.SaveAsTemplateCommand.Properties.TooltipHeading = false;
      this.SaveAsTemplateCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", (object) Localizer2.GetLocalizedString("4608")) + Localizer2.GetLocalizedString("5658");
      this.gclass113_6.Commands.Add(this.SaveAsTemplateCommand);
      // The move button always drops down. Its four entries start disabled and are enabled each
      // time the menu opens, by PageMoveCommand_Popup.
      this.PageMoveCommand = new NCommand();
      this.PageMoveCommand.Properties.MenuOptions.Shadow = false;
      this.PageMoveCommand.Properties.ImageInfo.Image = (Image) Resources.move_up_down24;
      this.PageMoveCommand.Properties.DropDownBehavior = DropDownBehavior.AlwaysDropDown;
      this.PageMoveCommand.Properties.ShowArrowStyle = ShowArrowStyle.OnlyWhenIsDropDown;
      this.PageMoveCommand.Properties.TooltipHeading = false;
      this.PageMoveCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", (object) Localizer2.GetLocalizedString("5659")) + Localizer2.GetLocalizedString("5660");
      this.PageMoveCommand.Popup += new CommandEventHandler(this.PageMoveCommand_Popup);
      this.gclass113_6.Commands.Add(this.PageMoveCommand);
      this.PageToTopCommand = new NCommand();
      this.PageToTopCommand.Click += new CommandEventHandler(this.PageToTopCommand_Click);
      this.PageToTopCommand.Enabled = false;
      this.PageToTopCommand.Properties.Text = Localizer2.GetLocalizedString("1639");
      this.PageMoveCommand.Commands.Add(this.PageToTopCommand);
      this.PageUpCommand = new NCommand();
      this.PageUpCommand.Properties.BeginGroup = true;
      this.PageUpCommand.Properties.ImageInfo.Image = (Image) Resources.moveUp16;
      this.PageUpCommand.Properties.Text = Localizer2.GetLocalizedString("1397");
      this.PageUpCommand.Click += new CommandEventHandler(this.PageUpCommand_Click);
      this.PageUpCommand.Enabled = false;
      this.PageMoveCommand.Commands.Add(this.PageUpCommand);
      this.PageDownCommand = new NCommand();
      this.PageDownCommand.Properties.ImageInfo.Image = (Image) Resources.moveDown16;
      this.PageDownCommand.Properties.Text = Localizer2.GetLocalizedString("1398");
      this.PageDownCommand.Click += new CommandEventHandler(this.PageDownCommand_Click);
      this.PageDownCommand.Enabled = false;
      this.PageMoveCommand.Commands.Add(this.PageDownCommand);
      this.PageToEndCommand = new NCommand();
      this.PageToEndCommand.Properties.BeginGroup = true;
      this.PageToEndCommand.Properties.Text = Localizer2.GetLocalizedString("1640");
      this.PageToEndCommand.Click += new CommandEventHandler(this.PageToEndCommand_Click);
      this.PageToEndCommand.Enabled = false;
      this.PageMoveCommand.Commands.Add(this.PageToEndCommand);
      this.RenamePageCommand = new NCommand();
      this.RenamePageCommand.Properties.ImageInfo.Image = (Image) Resources.renameProject24;
      this.RenamePageCommand.Click += new CommandEventHandler(this.RenamePageCommand_Click);
      this.RenamePageCommand.Properties.TooltipHeading = false;
      this.RenamePageCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", (object) Localizer2.GetLocalizedString("111")) + Localizer2.GetLocalizedString("5661");
      this.gclass113_6.Commands.Add(this.RenamePageCommand);
      this.SavePageCommand = new NCommand();
      this.SavePageCommand.Properties.ImageInfo.Image = (Image) Resources.save24;
      this.SavePageCommand.Click += new CommandEventHandler(this.SavePageCommand_Click);
      this.SavePageCommand.Properties.TooltipHeading = false;
      this.SavePageCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", (object) Localizer2.GetLocalizedString("1163")) + Localizer2.GetLocalizedString("5662");
      this.gclass113_6.Commands.Add(this.SavePageCommand);
      this.DeletePageCommand = new NCommand();
      this.DeletePageCommand.Properties.ImageInfo.Image = (Image) Resources.deleteShape24;
      this.DeletePageCommand.Click += new CommandEventHandler(this.DeletePageCommand_Click);
      this.DeletePageCommand.Properties.TooltipHeading = false;
      this.DeletePageCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", (object) Localizer2.GetLocalizedString("35")) + Localizer2.GetLocalizedString("5663");
      this.gclass113_6.Commands.Add(this.DeletePageCommand);
      // The graph name list holds the units label first, when the graph has plottable data,
      // followed by each favorite graph key.
      List<string> stringList = new List<string>();
      if (mainForm.Graph.HasPlottableData())
        stringList.Add(GigaChart.UnitsLabel());
      if (mainForm != null && mainForm.GetGraphFavorites() != null)
      {
        foreach (string key in mainForm.GetGraphFavorites().Keys)
          stringList.Add(key);
        TPrintObject.graphNames = stringList.ToArray();
        // Profile names are rebuilt only when favorites exist and there is an active project. The
        // reserved profile name comes first when any profile links exist, followed by the
        // project's own profile names. Otherwise profileNames keeps its earlier value.
        TBaseProject tbaseProject = mainForm.GetActiveProject();
        if (tbaseProject != null)
        {
          stringList.Clear();
          if (mainForm.HydraulicPanel.HasAnyProfileLinks())
            stringList.Add(ProfileView.GetReservedName());
          if (tbaseProject.Profiles != null && tbaseProject.Profiles.Count > 0)
            stringList.AddRange((IEnumerable<string>) tbaseProject.GetProfileNames());
          TPrintObject.profileNames = stringList.ToArray();
        }
      }
      else
        TPrintObject.graphNames = stringList.ToArray();
      // The same list is reused for the names of the installed printers.
      stringList.Clear();
      foreach (string printer in PrinterSettings.InstalledPrinters)
        stringList.Add(printer);
      TPrintObject.printerNames = stringList.ToArray();
      // Object toolbar: duplicate, a move drop-down with front, up, down and back entries, and
      // delete. All start disabled.
      this.gclass113_7 = new StyledToolbar();
      this.gclass113_7.ImageSize = AppHelpers.ScaleDimensions(24, 24);
      this.pnlObjToolbar.Controls.Add((Control) this.gclass113_7);
      this.gclass113_7.Location = new Point(0, 0);
      this.DuplicateObjectCommand = new NCommand();
      this.DuplicateObjectCommand.Properties.ImageInfo.Image = (Image) Resources.copy24;
      this.DuplicateObjectCommand.Click += new CommandEventHandler(this.DuplicateObjectCommand_Click);
      this.DuplicateObjectCommand.Properties.TooltipHeading = false;
      this.DuplicateObjectCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", (object) Localizer2.GetLocalizedString("4608")) + Localizer2.GetLocalizedString("5664");
      this.DuplicateObjectCommand.Enabled = false;
      this.gclass113_7.Commands.Add(this.DuplicateObjectCommand);
      this.ObjectMoveCommand = new NCommand();
      this.ObjectMoveCommand.Properties.MenuOptions.Shadow = false;
      this.ObjectMoveCommand.Properties.ImageInfo.Image = (Image) Resources.move_up_down24;
      this.ObjectMoveCommand.Properties.DropDownBehavior = DropDownBehavior.AlwaysDropDown;
      this.ObjectMoveCommand.Properties.ShowArrowStyle = ShowArrowStyle.OnlyWhenIsDropDown;
      this.ObjectMoveCommand.Properties.TooltipHeading = false;
      this.ObjectMoveCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", (object) Localizer2.GetLocalizedString("5659")) + Localizer2.GetLocalizedString("5665");
      this.gclass113_7.Commands.Add(this.ObjectMoveCommand);
      this.DeleteObjectCommand = new NCommand();
      this.DeleteObjectCommand.Properties.ImageInfo.Image = (Image) Resources.deleteShape24;
      this.DeleteObjectCommand.Click += new CommandEventHandler(this.DeleteObjectCommand_Click);
      this.DeleteObjectCommand.Properties.TooltipHeading = false;
      this.DeleteObjectCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", (object) Localizer2.GetLocalizedString("35")) + Localizer2.GetLocalizedString("5666");
      this.DeleteObjectCommand.Enabled = false;
      this.gclass113_7.Commands.Add(this.DeleteObjectCommand);
      this.ObjectToFrontCommand = new NCommand();
      this.ObjectToFrontCommand.Click += new CommandEventHandler(this.ObjectToFrontCommand_Click);
      this.ObjectToFrontCommand.Enabled = false;
      this.ObjectToFrontCommand.Properties.Text = Localizer2.GetLocalizedString("1639");
      this.ObjectMoveCommand.Commands.Add(this.ObjectToFrontCommand);
      this.ObjectUpCommand = new NCommand();
      this.ObjectUpCommand.Properties.BeginGroup = true;
      this.ObjectUpCommand.Properties.ImageInfo.Image = (Image) Resources.moveUp16;
      this.ObjectUpCommand.Properties.Text = Localizer2.GetLocalizedString("1397");
      this.ObjectUpCommand.Click += new CommandEventHandler(this.ObjectUpCommand_Click);
      this.ObjectUpCommand.Enabled = false;
      this.ObjectMoveCommand.Commands.Add(this.ObjectUpCommand);
      this.ObjectDownCommand = new NCommand();
      this.ObjectDownCommand.Properties.ImageInfo.Image = (Image) Resources.moveDown16;
      this.ObjectDownCommand.Properties.Text = Localizer2.GetLocalizedString("1398");
      this.ObjectDownCommand.Click += new CommandEventHandler(this.ObjectDownCommand_Click);
      this.ObjectDownCommand.Enabled = false;
      this.ObjectMoveCommand.Commands.Add(this.ObjectDownCommand);
      this.ObjectToBackCommand = new NCommand();
      this.ObjectToBackCommand.Properties.BeginGroup = true;
      this.ObjectToBackCommand.Properties.Text = Localizer2.GetLocalizedString("1640");
      this.ObjectToBackCommand.Click += new CommandEventHandler(this.ObjectToBackCommand_Click);
      this.ObjectToBackCommand.Enabled = false;
      this.ObjectMoveCommand.Commands.Add(this.ObjectToBackCommand);
      // The right-click menu reuses the object toolbar's click handlers, so a menu entry and its
      // toolbar counterpart run the same code. These entries also start disabled.
      this.gclass84_0 = new TimedContextMenu();
      this.MenuDeleteCommand = new NCommand();
      this.MenuDeleteCommand.Properties.ImageInfo.Image = (Image) Resources._16_deleteShape;
      this.MenuDeleteCommand.Properties.Text = Localizer2.GetLocalizedString("35");
      this.MenuDeleteCommand.Click += new CommandEventHandler(this.DeleteObjectCommand_Click);
      this.MenuDeleteCommand.Enabled = false;
      this.gclass84_0.Commands.Add((NCommand) this.MenuDeleteCommand);
      this.MenuDuplicateCommand = new NCommand();
      this.MenuDuplicateCommand.Properties.ImageInfo.Image = (Image) Resources._16_copy;
      this.MenuDuplicateCommand.Properties.Text = Localizer2.GetLocalizedString("4608");
      this.MenuDuplicateCommand.Click += new CommandEventHandler(this.DuplicateObjectCommand_Click);
      this.MenuDuplicateCommand.Enabled = false;
      this.gclass84_0.Commands.Add((NCommand) this.MenuDuplicateCommand);
      this.MenuToFrontCommand = new NCommand();
      this.MenuToFrontCommand.Click += new CommandEventHandler(this.ObjectToFrontCommand_Click);
      this.MenuToFrontCommand.Enabled = false;
      this.MenuToFrontCommand.Properties.BeginGroup = true;
      this.MenuToFrontCommand.Properties.Text = Localizer2.GetLocalizedString("1639");
      this.gclass84_0.Commands.Add((NCommand) this.MenuToFrontCommand);
      this.MenuUpCommand = new NCommand();
      this.MenuUpCommand.Properties.ImageInfo.Image = (Image) Resources.moveUp16;
      this.MenuUpCommand.Properties.Text = Localizer2.GetLocalizedString("1397");
      this.MenuUpCommand.Click += new CommandEventHandler(this.ObjectUpCommand_Click);
      this.MenuUpCommand.Enabled = false;
      this.gclass84_0.Commands.Add((NCommand) this.MenuUpCommand);
      this.MenuDownCommand = new NCommand();
      this.MenuDownCommand.Properties.ImageInfo.Image = (Image) Resources.moveDown16;
      this.MenuDownCommand.Properties.Text = Localizer2.GetLocalizedString("1398");
      this.MenuDownCommand.Properties.BeginGroup = true;
      this.MenuDownCommand.Click += new CommandEventHandler(this.ObjectDownCommand_Click);
      this.MenuDownCommand.Enabled = false;
      this.gclass84_0.Commands.Add((NCommand) this.MenuDownCommand);
      this.MenuToBackCommand = new NCommand();
      this.MenuToBackCommand.Properties.Text = Localizer2.GetLocalizedString("1640");
      this.MenuToBackCommand.Click += new CommandEventHandler(this.ObjectToBackCommand_Click);
      this.MenuToBackCommand.Enabled = false;
      this.gclass84_0.Commands.Add((NCommand) this.MenuToBackCommand);
      // A multi-select list box placed just under the object toolbar, overlapping it by 1 pixel
      // and 1 pixel wider on each side of the panel. Its selection changes are handled by
      // listBox_SelectedIndexChanged.
      this.gclass202_0 = new ThemedListBox();
      this.pnlObjects.Controls.Add((Control) this.gclass202_0);
      this.gclass202_0.Location = new Point(-1, this.pnlObjToolbar.Location.Y + this.pnlObjToolbar.Height - 1);
      this.gclass202_0.IntegralHeight = false;
      this.gclass202_0.Size = new Size(this.pnlObjects.Width + 2, this.pnlObjects.Height - this.gclass202_0.Location.Y);
      this.gclass202_0.SelectionMode = SelectionMode.MultiExtended;
      this.gclass202_0.ColumnOnLeft = false;
      this.gclass202_0.SelectedIndexChanged += new EventHandler(this.listBox_SelectedIndexChanged);
      this.propGrid.PropertyValueChanged += new PropertyValueChangedEventHandler(this.propGrid_PropertyValueChanged);
      this.propGrid.Width = this.gclass202_0.Width;
      // Stacks the left panel from the top down: template toolbar, then the filter panel, then the
      // gallery overlapping the filter by 1 pixel and filling the rest of the panel's height. The
      // toolbar heights are set again afterwards and the list box is moved to follow the object
      // toolbar's final height.
      this.pnlTplToolbar.Height = this.gclass113_6.Height + 1;
      this.pnlFilter.Location = new Point(this.pnlFilter.Location.X, this.pnlTplToolbar.Location.Y + this.pnlTplToolbar.Height);
      this.galPages.Location = new Point(this.galPages.Location.X, this.pnlFilter.Location.Y + this.pnlFilter.Height - 1);
      this.galPages.Height = this.pnlLeft.Height - this.galPages.Location.Y;
      this.pnlTplToolbar.Height = this.gclass113_6.Height + 2;
      this.pnlObjToolbar.Height = this.gclass113_7.Height + 2;
      this.pnlToolbar.Height = this.fileToolbar.Height + this.fileToolbar.Location.Y * 2;
      this.gclass202_0.Location = new Point(this.gclass202_0.Location.X, this.pnlObjToolbar.Location.Y + this.pnlObjToolbar.Height - 1);
      // Runs the resize handler directly so sizes that depend on the form's size are applied once
      // before the form is shown.
      this.FormTemplate_Resize((object) null, (EventArgs) null);
      // A mouse press on any of the five toolbars ends text editing on the canvas, so a pending
      // edit is finished before the command runs.
      this.modeToolbar.MouseDown += new MouseEventHandler(this.toolbar_MouseDown);
      this.fileToolbar.MouseDown += new MouseEventHandler(this.toolbar_MouseDown);
      this.gclass113_7.MouseDown += new MouseEventHandler(this.toolbar_MouseDown);
      this.printToolbar.MouseDown += new MouseEventHandler(this.toolbar_MouseDown);
      this.gclass113_6.MouseDown += new MouseEventHandler(this.toolbar_MouseDown);
      TPrintObject.RefreshCategories();
      this.UpdateSavedMapNames();
    }
    catch (Exception ex)
    {
      Console.Write(ex.ToString());
    }
  }

  /// <summary>
  /// Leaving the canvas ends any text editing in progress, so typed text is finished rather than
  /// left open.
  /// </summary>
  private void pageCanvas_Leave(object sender, EventArgs e)
  {
    if (!this.gcontrol9_0.IsTextEditing)
      return;
    this.gcontrol9_0.EndTextEdit();
  }

  private void toolbar_MouseDown(object sender, MouseEventArgs e)
  {
    // Null check guards toolbar presses that arrive before gcontrol9_0 exists.
    if (this.gcontrol9_0 == null || !this.gcontrol9_0.IsTextEditing)
      return;
    this.gcontrol9_0.EndTextEdit();
  }

  /// <summary>
  /// Recomputes which page move entries are enabled each time the drop-down opens. Moving needs
  /// exactly one selected page. Up and top need an index above 0, and down and end need an index
  /// below the last. Example: with 3 pages and index 2 selected, only top and up are enabled.
  /// </summary>
  private void PageMoveCommand_Popup(object sender, CommandEventArgs e)
  {
    bool canMoveUp = false;
    bool canMoveDown = false;
    if (this.galPages.SelectedItems != null && this.galPages.SelectedItems.Length == 1)
    {
      int index = this.galPages.SelectedItems[0].Index;
      canMoveUp = index > 0;
      canMoveDown = index < this.galPages.Items.Count - 1;
    }
    this.PageToTopCommand.Enabled = this.PageUpCommand.Enabled = canMoveUp;
    this.PageDownCommand.Enabled = this.PageToEndCommand.Enabled = canMoveDown;
  }

  private void PageToTopCommand_Click(object sender, CommandEventArgs e)
  {
    MoveSelectedPageToTop(this.fileItems, this.galPages, this.cmbFilter, new Action<NGalleryPanel>(this.SaveGalleryOrder));
  }

  /// <summary>
  /// Moves the single selected gallery page to position 0, keeps it the only selected item and
  /// scrolls the gallery back to the top. It does nothing when the selection is not exactly one
  /// page or the page is already first. Errors are shown in a dialog.
  /// </summary>
  internal static void MoveSelectedPageToTop(
    List<IFileItem> items,
    NGalleryPanel gallery,
    ComboBoxWithDefaultText filter,
    Action<NGalleryPanel> saveOrder)
  {
    try
    {
      if (gallery.SelectedItems == null || gallery.SelectedItems.Length != 1)
        return;
      NGalleryItem selectedItem = gallery.SelectedItems[0];
      int oldIndex = selectedItem.Index;
      int originalIndex = oldIndex;
      if (oldIndex <= 0)
        return;
      gallery.Items.RemoveAt(oldIndex);
      // The item is deselected before it is inserted at the top, and selection is restored after
      // DeselectAllButOne, leaving exactly this one page selected.
      TableGalleryItem.Deselect(selectedItem);
      gallery.Items.Insert(0, selectedItem);
      gallery.DeselectAllButOne(selectedItem);
      selectedItem.Selected = true;
      ((NScrollableUIElementHost) gallery).ScrollAmount = new NSize(0, 0);
      // With the all-files filter, gallery index equals fileItems index, so the same item is moved
      // to the front of fileItems using its original index. Example: moving index 3 removes
      // fileItems[3] and inserts it at 0.
      if (filter.SelectedIndex == 0)
      {
        IFileItem ifileItem = items[originalIndex];
        items.RemoveAt(originalIndex);
        items.Insert(0, ifileItem);
      }
      else
      {
        // With the recent filter, the gallery's new order is written back through saveOrder. Any
        // other filter index changes only the gallery.
        if (filter.SelectedIndex != 1)
          return;
        saveOrder(gallery);
      }
    }
    catch (Exception ex)
    {
      AppHelpers.ShowErrorDialog(ex, null);
    }
  }

  /// <summary>
  /// Passes this form's file list, gallery, filter combo and save callback to the static MovePageUp
  /// helper.
  /// </summary>
  private void PageUpCommand_Click(object sender, CommandEventArgs e)
  {
    FormTemplate.MovePageUp(this.fileItems, this.galPages, this.cmbFilter, new Action<NGalleryPanel>(this.SaveGalleryOrder));
  }

  /// <summary>
  /// Replaces the main form's recent-files list with the gallery labels in display order. After a
  /// move under the recent filter, the next refresh then shows the same order.
  /// </summary>
  private void SaveGalleryOrder(NGalleryPanel gallery)
  {
    this.mainForm.GetRecentFiles().Clear();
    for (int index = 0; index < gallery.Items.Count; ++index)
      this.mainForm.GetRecentFiles().Add(((NImageAndTextItem) gallery.Items[index].Label).Text);
  }
}

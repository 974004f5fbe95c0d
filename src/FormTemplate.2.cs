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
  /// Orders newest first by swapping whenever a later entry is newer than the current one. The sort
  /// is not stable, so scripts with equal LastModified may swap places. With 0 or 1 entries nothing
  /// moves.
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
  /// Returns the scripts named in the order file, in file order. It also removes each match from
  /// scripts, so the caller is left with only the unlisted ones. A missing or empty path yields an
  /// empty list and leaves scripts untouched.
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
        // Blank lines in the order file are skipped.
        if (!string.IsNullOrEmpty(name))
        {
          int index;
          // Names match exactly and case-sensitively, and only the first match is taken. A name
          // that appears twice in the file matches once, because the first hit is removed from
          // scripts.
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
  /// Builds the path with exactly one separator. For example, "C:\\Pages" and "C:\\Pages\\" both
  /// give "C:\\Pages\\order.txt".
  /// </summary>
  private string GetOrderFilePath()
  {
    string path = PrintPage.GetPagesFolder();
    if (!path.EndsWith("\\"))
      path += "\\";
    return path + "order.txt";
  }

  /// <summary>
  /// Rebuilds the gallery from scratch. When selectedName is given, that item is selected again
  /// afterwards. Any failure is shown to the user instead of being thrown.
  /// </summary>
  private void RefreshPageGallery(string selectedName = null)
  {
    galPages.Items.Clear();
    try
    {
      // Filter index 0 lists every template in fileItems order. Gallery positions then line up
      // with fileItems indexes, and MoveSelectedPageToTop depends on that.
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
        // Any other filter follows the order of the recent-files list. Names are matched ignoring
        // case and surrounding spaces, and names with no template are dropped. A name repeated in
        // the recent list shows up twice.
        List<IFileItem> fileItemList = new List<IFileItem>();
        for (int index1 = 0; index1 < mainForm.GetRecentFiles().Count; ++index1)
        {
          string recentName = mainForm.GetRecentFiles()[index1];
          int index2;
          for (index2 = 0; index2 < fileItems.Count && !AppHelpers.EqualsIgnoreCaseTrimmed(recentName, fileItems[index2].Name); ++index2)
            ;
          if (index2 < fileItems.Count)
            fileItemList.Add(fileItems[index2]);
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

  private void gcontrol9_0_MouseEnter(object sender, EventArgs e)
  {
    this.ActiveControl = (Control) gcontrol9_0;
  }

  /// <summary>
  /// Taking focus on mouse enter can change the selection. This records whether the first item was
  /// selected and whether anything was selected, so both can be put back afterwards.
  /// </summary>
  private void galPages_MouseEnter(object sender, EventArgs e)
  {
    bool flag = false;
    NGalleryItem ngalleryItem = (NGalleryItem) null;
    if (galPages.Items.Count > 0)
    {
      flag = galPages.Items[0].Selected;
      for (int index = 0; index < galPages.Items.Count; ++index)
      {
        if (galPages.Items[index].Selected)
        {
          ngalleryItem = galPages.Items[index];
          break;
        }
      }
    }
    this.ActiveControl = (Control) galPages;
    // If nothing was selected before focus moved, every item is deselected again.
    if (ngalleryItem == null)
      galPages.DeselectAllButOne((NGalleryItem) null);
    // Puts back the first item's earlier selected state, but only when focus changed it.
    if (galPages.Items.Count <= 0 || galPages.Items[0].Selected == flag)
      return;
    galPages.Items[0].Selected = flag;
  }

  /// <summary>
  /// Sets each item to the gallery width minus a 2 px border on each side. When the items are
  /// taller than the panel, room for the scrollbar is also taken off. For example, width 200 with
  /// 10 items of height 28 gives 10 × 30 = 300, which is more than a height of 290, so the width
  /// becomes 196 - FormMargin - ControlGap.
  /// </summary>
  private void ResizePageItems()
  {
    int width = galPages.Width - 2 - 2;
    if (galPages.Items.Count * (galPages.ItemSize.Height + 2) > galPages.Height)
      width = width - LayoutHelpers.FormMargin - LayoutHelpers.ControlGap;
    galPages.ItemSize = new NSize(width, galPages.ItemSize.Height);
  }

  private void gcontrol9_0_MouseUp(object sender, MouseEventArgs e)
  {
    if (e.Button != MouseButtons.Right)
      return;
    // Only a right click opens the context menu, placed at the cursor's screen position.
    this.gclass84_0.Show(Control.MousePosition);
  }

  /// <summary>
  /// Fills the shared TPrintObject values used in page text, builds both toolbars and the context
  /// menu, and lays out the panels. Exceptions are only written to the console, so a failure part
  /// way through leaves the form partly built with no message.
  /// </summary>
  private void FormTemplate_Load(object sender, EventArgs e)
  {
    try
    {
      string path = (string) null;
      // The project path is taken from the first source that applies, in this order. If none
      // applies, values 0 to 3 keep whatever they held before.
      if (mainForm.IsSwmmEngine() && mainForm.gclass1_0 != null)
        path = mainForm.gclass1_0.string_108;
      else if (mainForm.gclass309_0 != null && mainForm.gclass309_0.method_8())
        path = mainForm.gclass309_0.OutputPath;
      else if (mainForm.gclass1_0 != null && mainForm.gclass1_0.bool_7)
        path = mainForm.gclass1_0.string_107;
      if (!string.IsNullOrEmpty(path))
      {
        TPrintObject.values[0] = Path.GetFileNameWithoutExtension(path);
        TPrintObject.values[1] = Path.GetDirectoryName(path);
        TPrintObject.values[2] = Path.GetFileName(path);
        // The last-write time is set only for a file that exists. Otherwise value 3 keeps its
        // earlier contents.
        if (File.Exists(path))
        {
          FileInfo fileInfo = new FileInfo(path);
          TPrintObject.values[3] = fileInfo.LastWriteTime.ToString();
        }
      }
      TPrintObject.values[4] = "PCSWMM " + FormWelcome.GetFileVersion();
      if (mainForm.IsSwmmEngine() && mainForm.gclass1_0 != null)
        TPrintObject.values[5] = "SWMM" + SwmmVersions.GetName(mainForm.gclass1_0.tswmm_0);
      Graphics graphics = Graphics.FromHwnd(this.Handle);
      // Both the print DPI and the screen DPI are taken from the horizontal screen DPI. The
      // vertical DPI is not used.
      TPrintObject.SetDpi(graphics.DpiX);
      TPrintObject.SetScreenDpi(graphics.DpiX);
      NUIManager.ApplyPalette((Control) this);
      this.BackColor = NUIManager.Palette.Control;
      this.pnlMain.BackColor = NUIManager.Palette.ControlDark;
      this.pnlAttributes.BackColor = NUIManager.Palette.Control;
      AppHelpers.SetDocCommentLines(this.propGrid, 4);
      // Places the filter combo 6 px after its label and stretches it to 8 px short of the left
      // panel's edge.
      int num = this.lblFilter.Location.X + this.lblFilter.Width + 6;
      this.cmbFilter.Location = new Point(num, this.cmbFilter.Location.Y);
      this.cmbFilter.Width = this.pnlLeft.Width - num - 8;
      this.gclass113_6 = new StyledToolbar();
      this.gclass113_6.ImageSize = AppHelpers.ScaleDimensions(24, 24);
      this.gclass113_6.Location = new Point(0, 0);
      this.pnlTplToolbar.Controls.Add((Control) this.gclass113_6);
      this.SpareCommand18 = new NCommand();
      this.SpareCommand18.Properties.ImageInfo.Image = (Image) Resources.newProject24;
      this.SpareCommand18.Click += new CommandEventHandler(this.SpareCommand18_Click);
      this.SpareCommand18.Properties.TooltipHeading = false;
      this.SpareCommand18.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", (object) Localizer2.GetLocalizedString("220")) + Localizer2.GetLocalizedString("5657");
      this.gclass113_6.Commands.Add(this.SpareCommand18);
      this.SpareCommand19 = new NCommand();
      this.SpareCommand19.Properties.ImageInfo.Image = (Image) Resources.copy24;
      this.SpareCommand19.Click += new CommandEventHandler(this.SaveAsTemplateCommand_Click);
      this.SpareCommand19.Properties.TooltipHeading = false;
      this.SpareCommand19.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", (object) Localizer2.GetLocalizedString("4608")) + Localizer2.GetLocalizedString("5658");
      this.gclass113_6.Commands.Add(this.SpareCommand19);
      this.SpareCommand20 = new NCommand();
      this.SpareCommand20.Properties.MenuOptions.Shadow = false;
      this.SpareCommand20.Properties.ImageInfo.Image = (Image) Resources.move_up_down24;
      this.SpareCommand20.Properties.DropDownBehavior = DropDownBehavior.AlwaysDropDown;
      this.SpareCommand20.Properties.ShowArrowStyle = ShowArrowStyle.OnlyWhenIsDropDown;
      this.SpareCommand20.Properties.TooltipHeading = false;
      this.SpareCommand20.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", (object) Localizer2.GetLocalizedString("5659")) + Localizer2.GetLocalizedString("5660");
      this.SpareCommand20.Popup += new CommandEventHandler(this.ncommand_20_Popup);
      this.gclass113_6.Commands.Add(this.SpareCommand20);
      this.SpareCommand24 = new NCommand();
      this.SpareCommand24.Click += new CommandEventHandler(this.ncommand_24_Click);
      this.SpareCommand24.Enabled = false;
      this.SpareCommand24.Properties.Text = Localizer2.GetLocalizedString("1639");
      this.SpareCommand20.Commands.Add(this.SpareCommand24);
      this.SpareCommand25 = new NCommand();
      this.SpareCommand25.Properties.BeginGroup = true;
      this.SpareCommand25.Properties.ImageInfo.Image = (Image) Resources.moveUp16;
      this.SpareCommand25.Properties.Text = Localizer2.GetLocalizedString("1397");
      this.SpareCommand25.Click += new CommandEventHandler(this.ncommand_25_Click);
      this.SpareCommand25.Enabled = false;
      this.SpareCommand20.Commands.Add(this.SpareCommand25);
      this.SpareCommand26 = new NCommand();
      this.SpareCommand26.Properties.ImageInfo.Image = (Image) Resources.moveDown16;
      this.SpareCommand26.Properties.Text = Localizer2.GetLocalizedString("1398");
      this.SpareCommand26.Click += new CommandEventHandler(this.ncommand_26_Click);
      this.SpareCommand26.Enabled = false;
      this.SpareCommand20.Commands.Add(this.SpareCommand26);
      this.SpareCommand27 = new NCommand();
      this.SpareCommand27.Properties.BeginGroup = true;
      this.SpareCommand27.Properties.Text = Localizer2.GetLocalizedString("1640");
      this.SpareCommand27.Click += new CommandEventHandler(this.ncommand_27_Click);
      this.SpareCommand27.Enabled = false;
      this.SpareCommand20.Commands.Add(this.SpareCommand27);
      this.SpareCommand21 = new NCommand();
      this.SpareCommand21.Properties.ImageInfo.Image = (Image) Resources.renameProject24;
      this.SpareCommand21.Click += new CommandEventHandler(this.SpareCommand21_Click);
      this.SpareCommand21.Properties.TooltipHeading = false;
      this.SpareCommand21.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", (object) Localizer2.GetLocalizedString("111")) + Localizer2.GetLocalizedString("5661");
      this.gclass113_6.Commands.Add(this.SpareCommand21);
      this.SpareCommand22 = new NCommand();
      this.SpareCommand22.Properties.ImageInfo.Image = (Image) Resources.save24;
      this.SpareCommand22.Click += new CommandEventHandler(this.SpareCommand22_Click);
      this.SpareCommand22.Properties.TooltipHeading = false;
      this.SpareCommand22.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", (object) Localizer2.GetLocalizedString("1163")) + Localizer2.GetLocalizedString("5662");
      this.gclass113_6.Commands.Add(this.SpareCommand22);
      this.SpareCommand23 = new NCommand();
      this.SpareCommand23.Properties.ImageInfo.Image = (Image) Resources.deleteShape24;
      this.SpareCommand23.Click += new CommandEventHandler(this.SpareCommand23_Click);
      this.SpareCommand23.Properties.TooltipHeading = false;
      this.SpareCommand23.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", (object) Localizer2.GetLocalizedString("35")) + Localizer2.GetLocalizedString("5663");
      this.gclass113_6.Commands.Add(this.SpareCommand23);
      List<string> stringList = new List<string>();
      if (mainForm.Graph.HasPlottableData())
        stringList.Add(GigaChart.UnitsLabel());
      // Graph names are the units label, when there is plottable data, followed by each key of
      // method_26. Profile names are set only when a project is active, so otherwise they keep
      // their earlier value.
      if (mainForm != null && mainForm.method_26() != null)
      {
        foreach (string key in mainForm.method_26().Keys)
          stringList.Add(key);
        TPrintObject.graphNames = stringList.ToArray();
        TBaseProject tbaseProject = mainForm.GetActiveProject();
        if (tbaseProject != null)
        {
          stringList.Clear();
          if (mainForm.HydraulicPanel.HasAnyProfileLinks())
            stringList.Add(ProfileView.GetReservedName());
          if (tbaseProject.Profiles != null && tbaseProject.Profiles.Count > 0)
            stringList.AddRange((IEnumerable<string>) tbaseProject.method_25());
          TPrintObject.profileNames = stringList.ToArray();
        }
      }
      else
        TPrintObject.graphNames = stringList.ToArray();
      // The list is reused for the installed printers, in the order the system reports them.
      stringList.Clear();
      foreach (string printer in PrinterSettings.InstalledPrinters)
        stringList.Add(printer);
      TPrintObject.printerNames = stringList.ToArray();
      this.gclass113_7 = new StyledToolbar();
      this.gclass113_7.ImageSize = AppHelpers.ScaleDimensions(24, 24);
      this.pnlObjToolbar.Controls.Add((Control) this.gclass113_7);
      this.gclass113_7.Location = new Point(0, 0);
      this.SpareCommand29 = new NCommand();
      this.SpareCommand29.Properties.ImageInfo.Image = (Image) Resources.copy24;
      this.SpareCommand29.Click += new CommandEventHandler(this.ncommand_36_Click);
      this.SpareCommand29.Properties.TooltipHeading = false;
      this.SpareCommand29.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", (object) Localizer2.GetLocalizedString("4608")) + Localizer2.GetLocalizedString("5664");
      this.SpareCommand29.Enabled = false;
      this.gclass113_7.Commands.Add(this.SpareCommand29);
      this.SpareCommand30 = new NCommand();
      this.SpareCommand30.Properties.MenuOptions.Shadow = false;
      this.SpareCommand30.Properties.ImageInfo.Image = (Image) Resources.move_up_down24;
      this.SpareCommand30.Properties.DropDownBehavior = DropDownBehavior.AlwaysDropDown;
      this.SpareCommand30.Properties.ShowArrowStyle = ShowArrowStyle.OnlyWhenIsDropDown;
      this.SpareCommand30.Properties.TooltipHeading = false;
      this.SpareCommand30.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", (object) Localizer2.GetLocalizedString("5659")) + Localizer2.GetLocalizedString("5665");
      this.gclass113_7.Commands.Add(this.SpareCommand30);
      this.SpareCommand28 = new NCommand();
      this.SpareCommand28.Properties.ImageInfo.Image = (Image) Resources.deleteShape24;
      this.SpareCommand28.Click += new CommandEventHandler(this.ncommand_35_Click);
      this.SpareCommand28.Properties.TooltipHeading = false;
      this.SpareCommand28.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", (object) Localizer2.GetLocalizedString("35")) + Localizer2.GetLocalizedString("5666");
      this.SpareCommand28.Enabled = false;
      this.gclass113_7.Commands.Add(this.SpareCommand28);
      this.SpareCommand33 = new NCommand();
      this.SpareCommand33.Click += new CommandEventHandler(this.ncommand_37_Click);
      this.SpareCommand33.Enabled = false;
      this.SpareCommand33.Properties.Text = Localizer2.GetLocalizedString("1639");
      this.SpareCommand30.Commands.Add(this.SpareCommand33);
      this.SpareCommand31 = new NCommand();
      this.SpareCommand31.Properties.BeginGroup = true;
      this.SpareCommand31.Properties.ImageInfo.Image = (Image) Resources.moveUp16;
      this.SpareCommand31.Properties.Text = Localizer2.GetLocalizedString("1397");
      this.SpareCommand31.Click += new CommandEventHandler(this.ncommand_38_Click);
      this.SpareCommand31.Enabled = false;
      this.SpareCommand30.Commands.Add(this.SpareCommand31);
      this.SpareCommand32 = new NCommand();
      this.SpareCommand32.Properties.ImageInfo.Image = (Image) Resources.moveDown16;
      this.SpareCommand32.Properties.Text = Localizer2.GetLocalizedString("1398");
      this.SpareCommand32.Click += new CommandEventHandler(this.ncommand_39_Click);
      this.SpareCommand32.Enabled = false;
      this.SpareCommand30.Commands.Add(this.SpareCommand32);
      this.SpareCommand34 = new NCommand();
      this.SpareCommand34.Properties.BeginGroup = true;
      this.SpareCommand34.Properties.Text = Localizer2.GetLocalizedString("1640");
      this.SpareCommand34.Click += new CommandEventHandler(this.ncommand_40_Click);
      this.SpareCommand34.Enabled = false;
      this.SpareCommand30.Commands.Add(this.SpareCommand34);
      // The context-menu commands share their click handlers with the object toolbar commands, so
      // both routes act the same way.
      this.gclass84_0 = new TimedContextMenu();
      this.SpareCommand35 = new NCommand();
      this.SpareCommand35.Properties.ImageInfo.Image = (Image) Resources._16_deleteShape;
      this.SpareCommand35.Properties.Text = Localizer2.GetLocalizedString("35");
      this.SpareCommand35.Click += new CommandEventHandler(this.ncommand_35_Click);
      this.SpareCommand35.Enabled = false;
      this.gclass84_0.Commands.Add((NCommand) this.SpareCommand35);
      this.SpareCommand36 = new NCommand();
      this.SpareCommand36.Properties.ImageInfo.Image = (Image) Resources._16_copy;
      this.SpareCommand36.Properties.Text = Localizer2.GetLocalizedString("4608");
      this.SpareCommand36.Click += new CommandEventHandler(this.ncommand_36_Click);
      this.SpareCommand36.Enabled = false;
      this.gclass84_0.Commands.Add((NCommand) this.SpareCommand36);
      this.SpareCommand37 = new NCommand();
      this.SpareCommand37.Click += new CommandEventHandler(this.ncommand_37_Click);
      this.SpareCommand37.Enabled = false;
      this.SpareCommand37.Properties.BeginGroup = true;
      this.SpareCommand37.Properties.Text = Localizer2.GetLocalizedString("1639");
      this.gclass84_0.Commands.Add((NCommand) this.SpareCommand37);
      this.SpareCommand38 = new NCommand();
      this.SpareCommand38.Properties.ImageInfo.Image = (Image) Resources.moveUp16;
      this.SpareCommand38.Properties.Text = Localizer2.GetLocalizedString("1397");
      this.SpareCommand38.Click += new CommandEventHandler(this.ncommand_38_Click);
      this.SpareCommand38.Enabled = false;
      this.gclass84_0.Commands.Add((NCommand) this.SpareCommand38);
      this.SpareCommand39 = new NCommand();
      this.SpareCommand39.Properties.ImageInfo.Image = (Image) Resources.moveDown16;
      this.SpareCommand39.Properties.Text = Localizer2.GetLocalizedString("1398");
      this.SpareCommand39.Properties.BeginGroup = true;
      this.SpareCommand39.Click += new CommandEventHandler(this.ncommand_39_Click);
      this.SpareCommand39.Enabled = false;
      this.gclass84_0.Commands.Add((NCommand) this.SpareCommand39);
      this.SpareCommand40 = new NCommand();
      this.SpareCommand40.Properties.Text = Localizer2.GetLocalizedString("1640");
      this.SpareCommand40.Click += new CommandEventHandler(this.ncommand_40_Click);
      this.SpareCommand40.Enabled = false;
      this.gclass84_0.Commands.Add((NCommand) this.SpareCommand40);
      this.gclass202_0 = new ThemedListBox();
      this.pnlObjects.Controls.Add((Control) this.gclass202_0);
      this.gclass202_0.Location = new Point(-1, this.pnlObjToolbar.Location.Y + this.pnlObjToolbar.Height - 1);
      this.gclass202_0.IntegralHeight = false;
      this.gclass202_0.Size = new Size(this.pnlObjects.Width + 2, this.pnlObjects.Height - this.gclass202_0.Location.Y);
      this.gclass202_0.SelectionMode = SelectionMode.MultiExtended;
      this.gclass202_0.ColumnOnLeft = false;
      this.gclass202_0.SelectedIndexChanged += new EventHandler(this.gclass202_0_SelectedIndexChanged);
      this.propGrid.PropertyValueChanged += new PropertyValueChangedEventHandler(this.propGrid_PropertyValueChanged);
      this.propGrid.Width = this.gclass202_0.Width;
      // The final toolbar height is set again further down to Height + 2. This earlier value only
      // affects the filter and gallery positions computed right after it.
      this.pnlTplToolbar.Height = this.gclass113_6.Height + 1;
      this.pnlFilter.Location = new Point(this.pnlFilter.Location.X, this.pnlTplToolbar.Location.Y + this.pnlTplToolbar.Height);
      this.galPages.Location = new Point(this.galPages.Location.X, this.pnlFilter.Location.Y + this.pnlFilter.Height - 1);
      this.galPages.Height = this.pnlLeft.Height - this.galPages.Location.Y;
      this.pnlTplToolbar.Height = this.gclass113_6.Height + 2;
      this.pnlObjToolbar.Height = this.gclass113_7.Height + 2;
      this.pnlToolbar.Height = this.gclass113_1.Height + this.gclass113_1.Location.Y * 2;
      // Repositioned here because the object toolbar height has just changed.
      this.gclass202_0.Location = new Point(this.gclass202_0.Location.X, this.pnlObjToolbar.Location.Y + this.pnlObjToolbar.Height - 1);
      // Runs the resize logic once with null arguments so sizes are right before the first real
      // resize.
      this.FormTemplate_Resize((object) null, (EventArgs) null);
      // A mouse down on any toolbar ends an in-place text edit first, so that command acts on the
      // committed text.
      this.gclass113_2.MouseDown += new MouseEventHandler(this.gclass113_6_MouseDown);
      this.gclass113_1.MouseDown += new MouseEventHandler(this.gclass113_6_MouseDown);
      this.gclass113_7.MouseDown += new MouseEventHandler(this.gclass113_6_MouseDown);
      this.gclass113_0.MouseDown += new MouseEventHandler(this.gclass113_6_MouseDown);
      this.gclass113_6.MouseDown += new MouseEventHandler(this.gclass113_6_MouseDown);
      TPrintObject.RefreshCategories();
      this.UpdateSavedMapNames();
    }
    catch (Exception ex)
    {
      Console.Write(ex.ToString());
    }
  }

  private void gcontrol9_0_Leave(object sender, EventArgs e)
  {
    if (!this.gcontrol9_0.IsTextEditing)
      return;
    this.gcontrol9_0.EndTextEdit();
  }

  private void gclass113_6_MouseDown(object sender, MouseEventArgs e)
  {
    if (this.gcontrol9_0 == null || !this.gcontrol9_0.IsTextEditing)
      return;
    this.gcontrol9_0.EndTextEdit();
  }

  /// <summary>
  /// Reorder items are enabled only for exactly one selected page. Top and Up need it not to be
  /// first; Down and Bottom need it not to be last.
  /// </summary>
  private void ncommand_20_Popup(object sender, CommandEventArgs e)
  {
    bool flag1 = false;
    bool flag2 = false;
    if (this.galPages.SelectedItems != null && this.galPages.SelectedItems.Length == 1)
    {
      int index = this.galPages.SelectedItems[0].Index;
      flag1 = index > 0;
      flag2 = index < this.galPages.Items.Count - 1;
    }
    this.SpareCommand24.Enabled = this.SpareCommand25.Enabled = flag1;
    this.SpareCommand26.Enabled = this.SpareCommand27.Enabled = flag2;
  }

  private void ncommand_24_Click(object sender, CommandEventArgs e)
  {
    MoveSelectedPageToTop(this.fileItems, this.galPages, this.cmbFilter, new Action<NGalleryPanel>(this.SaveGalleryOrder));
  }

  /// <summary>
  /// Moves the single selected gallery item to position 0 and keeps the matching data in step. More
  /// than one selection, no selection, or an item already at the top does nothing.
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
      int index1 = selectedItem.Index;
      // The original index is kept here because the gallery is changed before fileItems is
      // updated.
      int index2 = index1;
      if (index1 <= 0)
        return;
      gallery.Items.RemoveAt(index1);
      // The item is deselected before it is re-inserted, and selection is then set only on it.
      TableGalleryItem.Deselect(selectedItem);
      gallery.Items.Insert(0, selectedItem);
      gallery.DeselectAllButOne(selectedItem);
      selectedItem.Selected = true;
      ((NScrollableUIElementHost) gallery).ScrollAmount = new NSize(0, 0);
      // Under filter 0, gallery indexes equal fileItems indexes, so the same move is applied to
      // fileItems.
      if (filter.SelectedIndex == 0)
      {
        IFileItem ifileItem = items[index2];
        items.RemoveAt(index2);
        items.Insert(0, ifileItem);
      }
      else
      {
        // Under filter 1, the recent list is rebuilt from the new gallery order. Any other filter
        // value only changes the on-screen order.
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

  private void ncommand_25_Click(object sender, CommandEventArgs e)
  {
    FormTemplate.MovePageUp(this.fileItems, this.galPages, this.cmbFilter, new Action<NGalleryPanel>(this.SaveGalleryOrder));
  }

  /// <summary>
  /// Replaces the whole recent-files list with the gallery labels in their current order. Recent
  /// entries that are not shown in the gallery are lost.
  /// </summary>
  private void SaveGalleryOrder(NGalleryPanel gallery)
  {
    this.mainForm.GetRecentFiles().Clear();
    for (int index = 0; index < gallery.Items.Count; ++index)
      this.mainForm.GetRecentFiles().Add(((NImageAndTextItem) gallery.Items[index].Label).Text);
  }
}

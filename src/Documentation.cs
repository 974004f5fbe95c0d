/*
 * Hosts a toolbar above a POIControl panel, plus a DocumentList that either sits docked on the
 * left of this control or is moved into an external host control. The file menu creates, opens,
 * saves, packages and closes the notes file that formMain tracks through GetNotes and SetNotes.
 * The add, remove, edit and web-services commands change formMain's POI collection and then
 * refresh the panel through ApplyFilter. Edits raise hasUnsavedChanges through MarkDirty, and the
 * new, open, package and close paths first call ConfirmSaveChanges so pending changes can be saved
 * or the action abandoned. A static helper also reads GPS coordinates from JPEG metadata.
 */
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

public class Documentation : UserControl, ITabHost, IListHost
{
    /// <summary>
    /// Tab that shows this control; UpdateIconSize asks its gcontrol11_0 whether the toolbar icon
    /// size already matches the export mode.
    /// </summary>
    private DraggableTab tab;
	
	/// <summary>
	/// The movable list. It starts as the DocumentList built in the constructor and has no parent
	/// until DockList or HostList places it.
	/// </summary>
	private Control listControl;
	
	/// <summary>
	/// External container that receives the list when HostList runs; HostList does nothing while
	/// this is null.
	/// </summary>
	private Control hostControl;
	
	/// <summary>
	/// True after DockList and false after HostList. LayoutControls reads it to decide whether to
	/// leave room for the list on the left.
	/// </summary>
	private bool listDocked;

	/// <summary>
	/// Registry value name under the "Documentation" key that keeps the Show PDF toggle between
	/// sessions.
	/// </summary>
	private const string ShowPdfValueName = "Show PDF";

	/// <summary>
	/// The four filter strings below are fetched lazily by their getters and reset to null by
	/// ClearCachedStrings.
	/// </summary>
	private static string pdfFilter;
	
	private static string databaseFilter;
	
	private static string packageFilter;

    private static string documentationFilter;

    /// <summary>
    /// Main form that owns the POI collection, the notes path, stored folder paths and project
    /// state; taken from AppContext.MainForm when the control is built.
    /// </summary>
    private FormMain formMain;
	
	private NCommand fileMenuCommand;
	
	private NCommand editCommand;
	
	private NCommand newProjectCommand;
	
	private NCommand openProjectCommand;
	
	private NCommand saveProjectAsCommand;
	
	private NCommand packageProjectCommand;
	
	private NCommand showPdfCommand;
	
	private NCommand closeProjectCommand;
	
	internal bool isReady;
	
	/// <summary>
	/// Set by MarkDirty and cleared after a save, a close or a successful ConfirmSaveChanges save;
	/// ConfirmSaveChanges prompts only while it is true.
	/// </summary>
	public bool hasUnsavedChanges;
	
	private DocumentList documentList;
	
	/// <summary>
	/// lastWidth and lastHeight hold the size seen by the last full UpdateIconSize pass, so
	/// repeated calls at the same size can return early.
	/// </summary>
	private int lastWidth;
	
	private int lastHeight;

	public DraggableTab Tab
	{
		get
		{
			return this.tab;
		}
		set
		{
			this.tab = value;
		}
	}

	/// <summary>
	/// Exposes listControl for the tab and list host interfaces; replacing it changes what DockList
	/// and HostList move, but documentList, which they also style, is not replaced.
	/// </summary>
	public Control List
	{
		get
		{
			return this.listControl;
		}
		set
		{
			this.listControl = value;
		}
	}

	public Control Host
	{
		get
		{
			return this.hostControl;
		}
		set
		{
			this.hostControl = value;
		}
	}

	/// <summary>
	/// Reports whether the list is currently placed inside this control rather than in the host.
	/// </summary>
	internal bool IsListDocked()
	{
		return this.listDocked;
	}

	/// <summary>
	/// Moves the list into this control and lets LayoutControls position it by hand. hidePanel is
	/// run only when this control sits directly in the main form, so a floating window leaves the
	/// external panel alone. The list is detached from any previous parent first, because a control
	/// can have only one parent. Dock is cleared so the Location and Height set by LayoutControls
	/// take effect. Returns right after hidePanel when there is no list, leaving listDocked
	/// unchanged.
	/// </summary>
	public void DockList(Action hidePanel, int width)
	{
		if (this.TopLevelControl == this.formMain && hidePanel != null)
		{
			hidePanel();
		}
		if (this.listControl == null)
		{
			return;
		}
		this.listDocked = true;
		if (this.listControl.Parent != this)
		{
			if (this.listControl.Parent != null)
			{
				this.listControl.Parent.Controls.Remove(this.listControl);
			}
			this.listControl.Dock = DockStyle.None;
			base.Controls.Add(this.listControl);
		}
		this.listControl.Width = width;
		// Docked style: light header with the divider shown; HostList applies the opposite pair.
		this.documentList.GetPanelHeader().UseDarkBackground = false;
		this.documentList.SetDividerVisible(true);
		this.documentList.BringToFront();
		// poiControl is raised after the list so it ends on top of the z-order.
		this.poiControl.BringToFront();
		this.LayoutControls();
	}

	/// <summary>
	/// Moves the list into hostControl and fills it. showPanel runs even when nothing can be moved;
	/// the move itself needs both the list and the host. SyncHostLayout is called only when the
	/// list actually changes parent, and LayoutControls then stretches poiControl over the space
	/// the list freed.
	/// </summary>
	public void HostList(Action showPanel)
	{
		if (showPanel != null)
		{
			showPanel();
		}
		if (this.listControl != null && this.hostControl != null)
		{
			this.listDocked = false;
			if (this.listControl.Parent != this.hostControl)
			{
				if (this.listControl.Parent != null)
				{
					this.listControl.Parent.Controls.Remove(this.listControl);
				}
				this.hostControl.Controls.Add(this.listControl);
				this.listControl.Dock = DockStyle.Fill;
				this.formMain.ProjectCtrl.SyncHostLayout();
			}
			this.listControl.BringToFront();
			this.documentList.GetPanelHeader().UseDarkBackground = true;
			this.documentList.SetDividerVisible(false);
			this.LayoutControls();
		}
	}

	/// <summary>
	/// The static constructor starts every cached filter at null, so the first getter call loads
	/// the text.
	/// </summary>
	static Documentation()
	{
		Documentation.ClearCachedStrings();
	}

	/// <summary>
	/// Clears the cached dialog filters so each getter fetches its localized string again on its
	/// next call.
	/// </summary>
	public static void ClearCachedStrings()
	{
		Documentation.pdfFilter = null;
		Documentation.databaseFilter = null;
		Documentation.packageFilter = null;
		Documentation.documentationFilter = null;
	}

	/// <summary>
	/// Lazy getter: the first call stores the localized string and later calls return the stored
	/// copy until ClearCachedStrings runs. The three getters below follow the same pattern.
	/// </summary>
	private static string GetPdfFilter()
	{
		if (Documentation.pdfFilter == null)
		{
			Documentation.pdfFilter = Localizer2.GetLocalizedString("7731");
        }
		return Documentation.pdfFilter;
	}

	private static string GetDatabaseFilter()
	{
		if (Documentation.databaseFilter == null)
		{
			Documentation.databaseFilter = Localizer2.GetLocalizedString("7732");
		}
		return Documentation.databaseFilter;
	}

	private static string GetPackageFilter()
	{
		if (Documentation.packageFilter == null)
		{
			Documentation.packageFilter = Localizer2.GetLocalizedString("7733");
        }
		return Documentation.packageFilter;
	}

	private static string GetDocumentationFilter()
	{
		if (Documentation.documentationFilter == null)
		{
			Documentation.documentationFilter = Localizer2.GetLocalizedString("7734");
        }
		return Documentation.documentationFilter;
	}

	/// <summary>
	/// The list toggle is backed by the edit command's checked state, which editCommand_Click and
	/// AddPoi also change.
	/// </summary>
	public bool GetListToggleChecked()
	{
		return this.editCommand.Checked;
	}

	public void SetListToggleChecked(bool value)
	{
		this.editCommand.Checked = value;
	}

	internal DocumentList GetDocumentList()
	{
		return this.documentList;
	}

    private IContainer components;

    private StyledToolbar barCommands;

    private NCommand webServicesCommand;

    private NCommand addCommand;

    private NCommand removeCommand;

    private POIControl poiControl;

    private ToolbarDecorator toolbarDecorator;

    /// <summary>
    /// The order of setup matters. InitializeComponent creates barCommands, addCommand,
    /// removeCommand, webServicesCommand and poiControl before their handlers are attached.
    /// BuildCommands needs those commands to exist. documentList must be created before
    /// RefreshCommands, which calls its LocalizeControls. The list is not added to Controls here;
    /// DockList or HostList does that later.
    /// </summary>
    public Documentation()
	{
        this.formMain = AppContext.MainForm;
        this.InitializeComponent();
        this.addCommand.Click += new CommandEventHandler(this.addCommand_Click);
        this.removeCommand.Click += new CommandEventHandler(this.removeCommand_Click);
        this.webServicesCommand.Click += new CommandEventHandler(this.webServicesCommand_Click);
        base.Resize += new EventHandler(this.Documentation_Resize);
        NUIManager.ApplyPalette(this);
        this.BackColor = NUIManager.Palette.Control;
        this.BuildCommands();
        this.documentList = new DocumentList();
        this.listControl = this.documentList;
        this.documentList.SetPoiControl(this.poiControl);
        this.poiControl.BringToFront();
        this.RefreshCommands(false);
    }

	/// <summary>
	/// Applies localized text and HTML-formatted tooltips to every command. Each tooltip is a bold
	/// heading, two line breaks and a body string, wrapped by TaskDialog.WrapWithFont. Menu items
	/// that open a dialog get "..." appended. With refresh true it also relabels and refilters the
	/// POI panel and lays it out again. Mnemonic underlines are added last because they depend on
	/// the final texts.
	/// </summary>
	internal void RefreshCommands(bool refresh)
	{
		this.webServicesCommand.Properties.Text = Localizer2.GetLocalizedString("201");
		this.addCommand.Properties.TooltipText = TaskDialog.WrapWithFont(Localizer2.GetLocalizedString("7735"));
		this.removeCommand.Properties.TooltipText = TaskDialog.WrapWithFont(Localizer2.GetLocalizedString("7736"));
		this.documentList.LocalizeControls();
		this.fileMenuCommand.Properties.Text = Localizer2.GetLocalizedString("1619");
		this.fileMenuCommand.Properties.TooltipText = TaskDialog.WrapWithFont(string.Format("<b>{0}</b><br/><br/>", this.fileMenuCommand.Properties.Text) + Localizer2.GetLocalizedString("7742"));
		this.editCommand.Properties.Text = Localizer2.GetLocalizedString("599");
		this.addCommand.Properties.Text = Localizer2.GetLocalizedString("37");
		this.removeCommand.Properties.Text = Localizer2.GetLocalizedString("244");
		this.newProjectCommand.Properties.Text = Localizer2.GetLocalizedString("7744") + "...";
		this.openProjectCommand.Properties.Text = Localizer2.GetLocalizedString("7745") + "...";
		this.saveProjectAsCommand.Properties.Text = Localizer2.GetLocalizedString("7746") + "...";
		this.packageProjectCommand.Properties.Text = Localizer2.GetLocalizedString("2830") + "...";
		this.showPdfCommand.Properties.Text = Localizer2.GetLocalizedString("7748");
		this.closeProjectCommand.Properties.Text = Localizer2.GetLocalizedString("7749");
		this.editCommand.Properties.TooltipText = TaskDialog.WrapWithFont(string.Format("<b>{0}</b><br/><br/>", Localizer2.GetLocalizedString("2246")) + Localizer2.GetLocalizedString("7750"));
		this.addCommand.Properties.TooltipText = TaskDialog.WrapWithFont(string.Format("<b>{0}</b><br/><br/>", Localizer2.GetLocalizedString("24")) + Localizer2.GetLocalizedString("7753"));
		this.removeCommand.Properties.TooltipText = TaskDialog.WrapWithFont(string.Format("<b>{0}</b><br/><br/>", Localizer2.GetLocalizedString("7754")) + Localizer2.GetLocalizedString("7755"));
		this.webServicesCommand.Properties.TooltipText = TaskDialog.WrapWithFont(string.Format("<b>{0}</b><br/><br/>", this.webServicesCommand.Properties.Text) + Localizer2.GetLocalizedString("7760"));
		// Skipped when there is no main form, in which case the default toolbar font stays.
		if (this.formMain != null)
		{

            this.fileMenuCommand.Properties.MenuOptions.Font = this.formMain.Font;
			this.barCommands.Font = this.formMain.Font;
		}
		if (refresh)
		{
			this.documentList.LocalizeControls();
			this.poiControl.RefreshLabels();
			this.poiControl.ApplyFilter();
			this.poiControl.ReadSelection();
			this.LayoutControls();
		}
		AppHelpers.AddMnemonicUnderlines(this.fileMenuCommand);
	}

	/// <summary>
	/// Lays out again on every resize; any exception is written to the console so a failed layout
	/// never escapes the resize event.
	/// </summary>
	private void Documentation_Resize(object sender, EventArgs e)
	{
		try
		{
			this.LayoutControls();
		}
		catch (Exception ee)
		{
			Console.Write(ee.ToString());
        }
    }

	/// <summary>
	/// Positions the list and poiControl by hand under the toolbar. Worked example with a 28-pixel
	/// toolbar, a 900x500 client area and a docked list 200 wide: the list goes to (-1, 28) with
	/// height 473 and right edge 199, toolbarHeight drops to 27, and poiControl goes to (204, 27)
	/// with size 697x474. When the list is not docked, poiControl goes to (-1, 28) with size
	/// 902x473, one pixel wider than the client on each side.
	/// </summary>
	private void LayoutControls()
	{
		try
		{
			if (this.documentList != null)
			{
				int width = this.barCommands.Width;
				int toolbarHeight = this.barCommands.Height;
				// The decorator relays its toolbars only when its height no longer matches the
				// toolbar's height, for example after an icon size change.
				if (this.toolbarDecorator.Height != toolbarHeight)
				{
					this.toolbarDecorator.LayoutToolbars();
				}
				if (this.listDocked)
				{
					this.documentList.Location = new Point(-1, toolbarHeight);
					this.documentList.Height = base.ClientSize.Height - toolbarHeight + 1;
					// The one-pixel overlaps (x = -1, height + 1, top - 1) push the panels' edge
					// lines outside the visible client area.
					toolbarHeight--;
				}
				// This assignment replaces the toolbar width read earlier; width now holds the x
				// position where poiControl starts.
				if (this.listDocked)
				{
					width = this.documentList.Bounds.Right + 5;
				}
				else
				{
					width = -1;
				}
				this.poiControl.Location = new Point(width, toolbarHeight);
				this.poiControl.Size = new Size(base.ClientSize.Width + 1 - width, base.ClientSize.Height - toolbarHeight + 1);
				// A linked view, when one is set, is redrawn so it follows the new layout.
				if (this.GetDocumentList().linkedView != null)
				{
					this.GetDocumentList().linkedView.Refresh();
				}
			}
		}
		catch (Exception value)
		{
			Console.Write(value);
		}
	}

	/// <summary>
	/// Records an edit: sets the unsaved flag, enables the project Save command, then calls
	/// formMain.SaveAll.
	/// </summary>
	internal void MarkDirty()
	{
		this.hasUnsavedChanges = true;
		this.formMain.ProjectCtrl.EnableSaveSafe();
		this.formMain.SaveAll();
	}

	/// <summary>
	/// Returns false only when the dialog result is 2, which callers treat as abandoning their
	/// action. Result 0 writes the POI file to the current notes path, clears the flag and
	/// refreshes the view. Any other result, including 1, goes ahead without saving. With no
	/// unsaved changes no dialog is shown and the result is true.
	/// </summary>
	private bool ConfirmSaveChanges()
	{
		if (this.hasUnsavedChanges)
		{
			TaskDialog taskDialog = new TaskDialog(this.formMain);
			taskDialog.AddButtonWithDetail(0, PCSWMM.Properties.Resources.save48, Localizer2.GetLocalizedString("7737"), Localizer2.GetLocalizedString("7738"));
			taskDialog.AddButtonWithDetail(1, PCSWMM.Properties.Resources.cancel48, Localizer2.GetLocalizedString("7739"), Localizer2.GetLocalizedString("7740"));
			taskDialog.ConfigureDialogWithDetails(Localizer2.GetLocalizedString("7737"), Localizer2.GetLocalizedString("7741"), null, TaskDialogButtons.Cancel, 0);
			int choice = taskDialog.ShowDialog();
			if (choice == 0)
			{
				PoiLayerManager.SavePoiFile(this.formMain.GetNotes(), false, null, null, null);
				this.hasUnsavedChanges = false;
				this.formMain.RefreshCurrentView();
			}
			else if (choice == 2)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Delegates to poiControl.SaveLayout.
	/// </summary>
	public void ResetPoiView()
	{
		this.poiControl.SaveLayout();
	}

	/// <summary>
	/// Builds the toolbar and the file menu in code. It clears the commands the designer placed on
	/// barCommands and adds them back in order after the file and edit commands. BeginGroup inserts
	/// separators before add, Save As, close and web services. The toolbar is moved into
	/// toolbarDecorator with Dock cleared and placed at (0,0), so the decorator controls its
	/// position. Small icons are applied last, after every command exists.
	/// </summary>
	private void BuildCommands()
	{
		this.barCommands.Commands.Clear();
		this.barCommands.Dock = DockStyle.None;
		this.barCommands.Location = new Point(0, 0);
		this.toolbarDecorator.Controls.Add(this.barCommands);
		this.barCommands.ImageTextRelation = ImageTextRelation.ImageBeforeText;
		this.fileMenuCommand = new NCommand();
		this.fileMenuCommand.Properties.MenuOptions.Shadow = false;
		this.fileMenuCommand.Properties.TooltipHeading = false;
		this.fileMenuCommand.Properties.ShowArrowStyle = ShowArrowStyle.DownArrow;
		this.fileMenuCommand.Properties.DropDownBehavior = DropDownBehavior.Button;
		this.fileMenuCommand.Properties.Style = CommandStyle.Text;
		this.editCommand = new NCommand();
		this.editCommand.Properties.Style = CommandStyle.Text;
		this.editCommand.Click += this.editCommand_Click;
		this.addCommand.Properties.BeginGroup = true;
		this.newProjectCommand = new NCommand();
		this.newProjectCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_newProject;
		this.newProjectCommand.Properties.Style = CommandStyle.ImageAndText;
		this.newProjectCommand.Click += this.newProjectCommand_Click;
		this.openProjectCommand = new NCommand();
		this.openProjectCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_openProject;
		this.openProjectCommand.Properties.Style = CommandStyle.ImageAndText;
		this.openProjectCommand.Click += this.openProjectCommand_Click;
		this.saveProjectAsCommand = new NCommand();
		this.saveProjectAsCommand.Properties.BeginGroup = true;
		this.saveProjectAsCommand.Click += this.saveProjectAsCommand_Click;
		this.packageProjectCommand = new NCommand();
		this.packageProjectCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_package;
		this.packageProjectCommand.Click += this.packageProjectCommand_Click;
		this.showPdfCommand = new NCommand();
		this.showPdfCommand.Properties.Style = CommandStyle.Image;
		this.showPdfCommand.Click += this.showPdfCommand_Click;
		// Show PDF starts checked from the registry and defaults to true when no value is stored.
		this.showPdfCommand.Checked = AppHelpers.ReadRegistryBool(null, "Documentation", ShowPdfValueName, true);
		this.closeProjectCommand = new NCommand();
		this.closeProjectCommand.Properties.BeginGroup = true;
		this.closeProjectCommand.Click += this.closeProjectCommand_Click;
		ListBoxExtensions.AddCommands(this.fileMenuCommand.Commands, new NCommand[]
		{
			this.newProjectCommand,
			this.openProjectCommand,
			this.saveProjectAsCommand,
			this.packageProjectCommand,
			this.showPdfCommand,this.closeProjectCommand
        });
		this.webServicesCommand.Properties.BeginGroup = true;
		ListBoxExtensions.AddCommands(this.barCommands.Commands, new NCommand[]
		{
			this.fileMenuCommand,
			this.editCommand,
			this.addCommand,
			this.removeCommand,this.webServicesCommand
        });
		this.editCommand.Properties.TooltipHeading = false;
		this.addCommand.Properties.TooltipHeading = false;
		this.removeCommand.Properties.TooltipHeading = false;
		this.webServicesCommand.Properties.TooltipHeading = false;
		this.UseSmallIcons();
	}

	/// <summary>
	/// Opens the file menu as if its toolbar button had been clicked.
	/// </summary>
	public void ShowMenu()
	{
		AppHelpers.ClickToolbarCommand(this.fileMenuCommand);
	}

	/// <summary>
	/// Flips the Show PDF setting and saves it at once. The details view is redrawn only when the
	/// focused POI comes from a file whose extension is .pdf, so other entries keep their current
	/// view. Errors are shown in an error dialog.
	/// </summary>
	private void showPdfCommand_Click(object sender, CommandEventArgs e)
	{
		try
		{
			this.showPdfCommand.Checked = !this.showPdfCommand.Checked;
			AppHelpers.WriteRegistryObject(null, "Documentation", ShowPdfValueName, this.showPdfCommand.Checked);
			PoiEntry selectedItem = this.poiControl.GetFocusedPoi();
			if (selectedItem != null)
			{
				if (selectedItem.Source == PoiEntry.PoiSource.File)
				{
					if (AppHelpers.EqualsIgnoreCaseTrimmed(Path.GetExtension(selectedItem.FilePath), ".pdf"))
					{
						this.poiControl.ShowDetails(selectedItem);
					}
				}
			}
		}
		catch (Exception value)
		{
			AppHelpers.ShowErrorDialog(value, null);
		}
	}

	public bool IsShowPdfChecked()
	{
		return this.showPdfCommand.Checked;
	}

	private void packageProjectCommand_Click(object sender, CommandEventArgs e)
	{
		this.ExportPackage();
	}

	/// <summary>
	/// Writes the current project as a package file. Pending changes are settled and PromptSaveRtf
	/// runs before the save dialog opens. The dialog starts in the notes file's folder, or in the
	/// stored location path 41 when there is no notes file. OverwritePrompt is off because an
	/// existing target is confirmed with a separate Yes/No message, and any answer other than Yes
	/// stops the export. After a successful export its folder is stored back under path 41.
	/// </summary>
	internal void ExportPackage()
	{
		SaveFileDialog saveFileDialog = null;
		try
		{
			if (this.ConfirmSaveChanges())
			{
				this.poiControl.PromptSaveRtf();
				string startFolder = this.formMain.GetNotes();
				if (!string.IsNullOrEmpty(startFolder) && File.Exists(startFolder))
				{
					startFolder = Path.GetDirectoryName(startFolder);
				}
				else
				{
					startFolder = this.formMain.locationPaths.GetPath(41);
				}
				saveFileDialog = new SaveFileDialog
				{
					InitialDirectory = startFolder,
					Filter = Documentation.GetPackageFilter(),
					OverwritePrompt = false,
					Title = Localizer2.GetLocalizedString("2830")
				};
				if (saveFileDialog.ShowDialog() == DialogResult.OK)
				{
					startFolder = saveFileDialog.FileName;
					if (File.Exists(startFolder))
					{
						if (FormMessage.ShowTextWithKindAndIcon(FormVideoSetup.FormatOverwriteQuestion(startFolder), MessageButtons.YesNo, MessageBoxIcon.Question) != PCSWMM.Utility.DlgResult.Yes)
						{
							return;
						}
					}
					new ProjectPackager(this.formMain, startFolder).SavePackage(startFolder);
					this.formMain.locationPaths.SetPath(41, Path.GetDirectoryName(startFolder));
				}
			}
		}
		catch (Exception value)
		{
			AppHelpers.ShowErrorDialog(value, null);
		}
		finally
		{
			// The dialog is disposed on every path, including the early return and errors.
			if (saveFileDialog != null)
			{
				saveFileDialog.Dispose();
				saveFileDialog = null;
			}
		}
	}

    /// <summary>
    /// Flips edit mode, then re-reads the POI selection.
    /// </summary>
    private void editCommand_Click(object sender, CommandEventArgs e)
    {
        this.editCommand.Checked = !this.editCommand.Checked;
        this.poiControl.ReadSelection();
    }

    /// <summary>
    /// Reapplies the palette to this control and its children, then uses ControlDark as the
    /// background where the constructor uses Control. Failures go only to the console.
    /// </summary>
    public void ApplyTheme()
    {
        try
        {
            NUIManager.ApplyPalette(this);
            this.poiControl.ApplyTheme();
            this.BackColor = NUIManager.Palette.ControlDark;
            this.documentList.ApplyTheme();
        }
        catch (Exception value)
        {
            Console.Write(value.ToString());
        }
    }

    /// <summary>
    /// Swaps toolbar icons between 32 and 16 pixels to match the export mode. It returns early when
    /// the size is unchanged and the tab reports the toolbar already matches the mode. In Alternate
    /// mode large icons are applied unless the image width is already 32; in any other mode small
    /// icons are applied unless it is already 16. The layout is then redone because the toolbar
    /// height can change.
    /// </summary>
    internal void UpdateIconSize(FormMain.ExportMode mode)
    {
        if (this.Width == this.lastWidth && this.Height == this.lastHeight && this.tab.gcontrol11_0.IsToolbarIconSize(this.barCommands, mode))
        {
            return;
        }
        this.lastHeight = this.Height;
        this.lastWidth = this.Width;
        if (mode == FormMain.ExportMode.Alternate)
        {
            if (this.barCommands.ImageSize.Width != 32)
            {
                this.UseLargeIcons();
            }
        }
        else if (this.barCommands.ImageSize.Width != 16)
        {
            this.UseSmallIcons();
        }
        this.LayoutControls();
    }

    /// <summary>
    /// Large mode uses image-and-text style with 32-pixel images for every toolbar command. The
    /// layout is suspended so the decorator rearranges only once.
    /// </summary>
    private void UseLargeIcons()
    {
        this.toolbarDecorator.SuspendLayout();
        ControlExtensions.ApplyLargeImageSize(this.barCommands);
        for (int i = 0; i < this.barCommands.Commands.Count; i++)
        {
            this.barCommands.Commands[i].Properties.Style = CommandStyle.ImageAndText;
        }
        this.fileMenuCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources.menu32;
        this.webServicesCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._32_world;
        this.addCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._32_addShape;
        this.removeCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._32_remove;
        this.editCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources.edit32;
        this.toolbarDecorator.ResumeLayout();
    }

    /// <summary>
    /// Small mode sets every toolbar command to text-only style while still assigning the 16-pixel
    /// images.
    /// </summary>
    private void UseSmallIcons()
    {
        this.toolbarDecorator.SuspendLayout();
        this.barCommands.ImageSize = new Size(16, 16);
        for (int i = 0; i < this.barCommands.Commands.Count; i++)
        {
            this.barCommands.Commands[i].Properties.Style = CommandStyle.Text;
        }
        this.fileMenuCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources.menu16;
        this.webServicesCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_world;
        this.addCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_addShape;
        this.removeCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_remove;
        this.editCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources.edit16;
        this.toolbarDecorator.ResumeLayout();
    }

    /// <summary>
    /// Re-runs the POI panel filter so changes made to formMain's POI collection show up.
    /// </summary>
    internal void RefreshPois()
    {
        this.poiControl.ApplyFilter();
    }

    /// <summary>
    /// Enables the project and POI commands when any of four conditions holds: a SWMM engine with a
    /// project, gclass1_0 present with bool_7 set, a radar shape file, or an EPANET engine with a
    /// project. Remove also needs a deletable selection in the panel. The package and Show PDF
    /// commands are not changed here.
    /// </summary>
    internal void UpdateCommandStates()
    {
        bool enabled;
        if (this.formMain.IsSwmmEngine() && this.formMain.GetProject() != null)
        {
            enabled = true;
        }
        else if (this.formMain.gclass1_0 != null && this.formMain.gclass1_0.bool_7)
        {
            enabled = true;
        }
        else if (this.formMain.radarDataManager.HasShapeFile())
        {
            enabled = true;
        }
        else if (this.formMain.IsEpanetEngine() && this.formMain.GetEpanetProject() != null)
        {
            enabled = true;
        }
        else
        {
            enabled = false;
        }
        this.newProjectCommand.Enabled = enabled;
        this.saveProjectAsCommand.Enabled = enabled;
        this.openProjectCommand.Enabled = enabled;
        this.closeProjectCommand.Enabled = enabled;
        this.webServicesCommand.Enabled = enabled;
        this.addCommand.Enabled = enabled;
        this.removeCommand.Enabled = (enabled && this.poiControl.HasDeletableSelection());
    }

    /// <summary>
    /// Shows the FormFlickr dialog. On OK, gclass35_0.RemoveDeletedPois runs first, then each
    /// returned photo becomes a PoiEntry that is added to formMain's POIs and placed by
    /// coordinates. The panel then refilters and selects its last row, and the command states and
    /// viewer are refreshed.
    /// </summary>
    private void webServicesCommand_Click(object sender, CommandEventArgs e)
    {
        try
        {
            FormFlickr formFlickr = new FormFlickr(this.formMain);
            DialogResult dialogResult = formFlickr.ShowDialog();
            formFlickr.Dispose();
            if (dialogResult == DialogResult.OK)
            {
                this.formMain.gclass35_0.RemoveDeletedPois();
                for (int i = 0; i < formFlickr.Photos.Count; i++)
                {
                    PoiEntry poi = new PoiEntry(formFlickr.Photos[i]);
                    this.formMain.GetPOIs().Add(poi);
                    this.formMain.gclass35_0.PlaceCoordinatePoi(poi);
                }
                this.poiControl.ApplyFilter();
                this.poiControl.SelectLastRow();
                this.UpdateCommandStates();
                this.formMain.RefreshViewer();
            }
            formFlickr = null;
        }
        catch (Exception value)
        {
            AppHelpers.ShowErrorDialog(value, null);
        }
    }

    /// <summary>
    /// When the realtime run manager's method_0 returns true, help is shown and nothing is deleted.
    /// Deletion is detected by comparing the POI count before and after: going from 10 to 8 marks
    /// the project dirty and refilters, while an unchanged count leaves the flag alone.
    /// </summary>
    private void removeCommand_Click(object sender, CommandEventArgs e)
    {
        if (this.formMain.GetRealtimeRunManager().method_0())
        {
            this.formMain.GetRealtimeRunManager().ShowHelp();
            return;
        }
        int count = this.formMain.GetPOIs().Count;
        this.poiControl.DeleteSelectedPois();
        if (count > this.formMain.GetPOIs().Count)
        {
            this.MarkDirty();
            this.poiControl.ApplyFilter();
        }
        this.UpdateCommandStates();
    }

    /// <summary>
    /// Offers to create or open a project, with Open as the default button. Success is judged
    /// afterwards by whether the notes file exists, not by the dialog result. Cancelling, or a
    /// create or open that fails, therefore returns false.
    /// </summary>
    internal bool EnsureProjectOpen()
    {
        try
        {
            TaskDialog dialog = new TaskDialog(formMain);
            int indexNew = 0;
            int indexOpen = 1;
            dialog.ConfigureDialogWithDetails(Localizer2.GetLocalizedString("478"), Localizer2.GetLocalizedString("7761"), Localizer2.GetLocalizedString("7762"), Nevron.UI.WinForm.Controls.TaskDialogButtons.Cancel, indexOpen);

            dialog.AddButtonWithDetail(indexNew, PCSWMM.Properties.Resources.new48, Localizer2.GetLocalizedString("7763"), Localizer2.GetLocalizedString("7764"));
            dialog.AddButtonWithDetail(indexOpen, PCSWMM.Properties.Resources.OpenProject, Localizer2.GetLocalizedString("7765"), Localizer2.GetLocalizedString("7766"));
            int res = dialog.ShowDialog();

            if (res == indexNew)
            {
                newProjectCommand_Click(null, null);
            }
            else if (res == indexOpen)
            {
                openProjectCommand_Click(null, null);
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }

        if (string.IsNullOrEmpty(this.formMain.GetNotes()) || !File.Exists(this.formMain.GetNotes()))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Adds one POI through FormAddPOI. It uses the same realtime guard as remove and asks for a
    /// project when no notes file exists. It continues only if poiControl agrees to discard pending
    /// edits. The form gets a fresh PoiEntry and may hand back another one; only an OK result with
    /// a non-null poi is added. The form is disposed in finally on every path.
    /// </summary>
    private void addCommand_Click(object sender, CommandEventArgs e)
    {
        PoiEntry poi;
        FormAddPOI formAddPOI = null;
        try
        {
            if (this.formMain.GetRealtimeRunManager().method_0())
            {
                this.formMain.GetRealtimeRunManager().ShowHelp();
                return;
            }
            if (string.IsNullOrEmpty(this.formMain.GetNotes()) || !File.Exists(this.formMain.GetNotes()))
            {
                if (!this.EnsureProjectOpen())
                {
                    return;
                }
            }
            if (this.poiControl.ConfirmDiscardChanges())
            {
                formAddPOI = new FormAddPOI(this.formMain);
                poi = new PoiEntry();
                formAddPOI.poi = poi;
                if (formAddPOI.ShowDialog() == DialogResult.OK && formAddPOI.poi != null)
                {
                    poi = formAddPOI.poi;
                    AddPoi(poi);
                }
            }
        }
        catch (Exception value)
        {
            AppHelpers.ShowErrorDialog(value, null);
        }
        finally
        {
            if (formAddPOI != null)
            {
                formAddPOI.Dispose();
            }
            formAddPOI = null;
        }
    }

    /// <summary>
    /// Shared add path for the dialog and file-drop cases. HasCoordinate is reset before
    /// ReadCoordinates so the flag reflects only this read. A POI whose FilePath matches an
    /// existing entry under EqualsIgnoreCaseTrimmed is rejected with a message and nothing is
    /// added. An accepted POI is placed on the map only when it has coordinates, marks the project
    /// dirty, switches edit mode on and becomes the selected last row.
    /// </summary>
    private void AddPoi(PoiEntry poi)
    {
        poi.HasCoordinate = false;
        poi.DateReceived = DateTime.Now;
        poi.ReadCoordinates();
        this.documentList.AddSelectedTypeTag(poi);
        for (int i = 0; i < this.formMain.GetPOIs().Count; i++)
        {
            if (AppHelpers.EqualsIgnoreCaseTrimmed(this.formMain.GetPOIs()[i].FilePath, poi.FilePath))
            {
                FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("7767"), MessageBoxIcon.Asterisk);
                return;
            }
        }
        this.formMain.GetPOIs().Add(poi);
        if (poi.HasCoordinate)
        {
            this.formMain.gclass35_0.PlaceCoordinatePoi(poi);
        }
        this.MarkDirty();
        this.documentList.RefreshTypeList();
        this.poiControl.ApplyFilter();
        this.editCommand.Checked = true;
        this.poiControl.SelectLastRow();
        this.UpdateCommandStates();
    }

    /// <summary>
    /// Reads a position from a JPEG's metadata into a RangePair, with latitude in Start and
    /// longitude in End. Each value comes from the GPS directory as three rationals, or from an XMP
    /// text fallback when the GPS query returns null. IsSet marks each half that was read. Any
    /// exception is written to the console and the fields filled so far are returned, so a missing
    /// or unreadable file yields the default pair.
    /// </summary>
    public static RangePair ReadGpsCoordinates(string fileName)
    {
        RangePair result = default(RangePair);
        try
        {
            using (Stream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                System.Windows.Media.Imaging.BitmapMetadata bitmapMetadata = (System.Windows.Media.Imaging.BitmapMetadata)new System.Windows.Media.Imaging.JpegBitmapDecoder(stream, System.Windows.Media.Imaging.BitmapCreateOptions.None, System.Windows.Media.Imaging.BitmapCacheOption.None).Frames[0].Metadata;
                string queryPrefix = "";
                // For the "jpg" format every GPS directory query gets the "/app1" prefix; the XMP
                // fallback queries never use it.
                if (bitmapMetadata.Format == "jpg")
                {
                    queryPrefix = "/app1";
                }
                ulong[] latitude = (ulong[])bitmapMetadata.GetQuery(queryPrefix + "/ifd/gps/{ulong=2}");
                ulong[] longitude = (ulong[])bitmapMetadata.GetQuery(queryPrefix + "/ifd/gps/{ulong=4}");
                if (latitude != null)
                {
                    if (Documentation.TryReadGpsAngle(ref result.Start, latitude))
                    {
                        // GPS tag 1 holds the latitude letter: "S" gives Value1 and any other
                        // letter gives Value0.
                        if (bitmapMetadata.GetQuery(queryPrefix + "/ifd/gps/{ulong=1}").ToString() == "S")
                        {
                            result.Start.Hemisphere = PageOrientation.Value1;
                        }
                        else
                        {
                            result.Start.Hemisphere = PageOrientation.Value0;
                        }
                        result.Start.IsSet = true;
                    }
                }
                else
                {
                    // XMP fallback text is read as "deg,min,sec" followed by a final letter.
                    // Example: "51,30,15.5N" gives 51 degrees, 30 minutes, 15.5 seconds and
                    // Value0. A minute part such as "30.25" makes Convert.ToInt32 throw, which
                    // ends the whole read in the catch.
                    string latitudeText = null;
                    if (bitmapMetadata.ContainsQuery("/ifd/xmp/exif:GPSLatitude"))
                    {
                        latitudeText = (string)bitmapMetadata.GetQuery("/ifd/xmp/exif:GPSLatitude");
                    }
                    if (latitudeText != null)
                    {
                        result.Start.Degrees = Convert.ToInt32(latitudeText.Split(new char[]
                        {
                            ','
                        })[0]);
                        result.Start.Minutes = Convert.ToInt32(latitudeText.Split(new char[]
                        {
                            ','
                        })[1]);
                        result.Start.Seconds = Convert.ToDouble(latitudeText.Split(new char[]
                        {
                            ','
                        })[2].Substring(0, latitudeText.Split(new char[]
                        {
                            ','
                        })[2].Length - 1));
                        if (latitudeText.EndsWith("S"))
                        {
                            result.Start.Hemisphere = PageOrientation.Value1;
                        }
                        else
                        {
                            result.Start.Hemisphere = PageOrientation.Value0;
                        }
                        result.Start.IsSet = true;
                    }
                }
                if (longitude != null)
                {
                    if (Documentation.TryReadGpsAngle(ref result.End, longitude))
                    {
                        // GPS tag 3 holds the longitude letter: "E" gives Value2 and any other
                        // letter gives Value3.
                        if (bitmapMetadata.GetQuery(queryPrefix + "/ifd/gps/{ulong=3}").ToString() == "E")
                        {
                            result.End.Hemisphere = PageOrientation.Value2;
                        }
                        else
                        {
                            result.End.Hemisphere = PageOrientation.Value3;
                        }
                        result.End.IsSet = true;
                    }
                }
                else
                {
                    string longitudeText = null;
                    if (bitmapMetadata.ContainsQuery("/ifd/xmp/exif:GPSLongitude"))
                    {
                        longitudeText = (string)bitmapMetadata.GetQuery("/ifd/xmp/exif:GPSLongitude");
                    }
                    if (longitudeText != null)
                    {
                        result.End.Degrees = Convert.ToInt32(longitudeText.Split(new char[]
                        {
                            ','
                        })[0]);
                        result.End.Minutes = Convert.ToInt32(longitudeText.Split(new char[]
                        {
                            ','
                        })[1]);
                        result.End.Seconds = Convert.ToDouble(longitudeText.Split(new char[]
                        {
                            ','
                        })[2].Substring(0, longitudeText.Split(new char[]
                        {
                            ','
                        })[2].Length - 1));
                        if (longitudeText.EndsWith("E"))
                        {
                            result.End.Hemisphere = PageOrientation.Value2;
                        }
                        else
                        {
                            result.End.Hemisphere = PageOrientation.Value3;
                        }
                        result.End.IsSet = true;
                    }
                }
            }
        }
        catch (Exception ee)
        {
            Console.Write(ee.ToString());
        }
        return result;
    }

    /// <summary>
    /// Turns three packed rationals into degrees, minutes and seconds and returns true. Each ulong
    /// is split into a numerator from its first four bytes and a denominator from its last four.
    /// Worked example: 51/1, 3025/100 and 0/1 give 51 degrees and 30 minutes, and the leftover 0.25
    /// minute becomes 15 seconds; adding 0/1 keeps seconds at 15. Any other array length returns
    /// false and leaves the angle unchanged.
    /// </summary>
    private static bool TryReadGpsAngle(ref Angle angle, ulong[] values)
    {
        try
        {
            if (values != null)
            {
                if (values.Length == 3)
                {
                    double seconds = 0.0;
                    byte[] bytes = BitConverter.GetBytes(values[0]);
                    uint numerator = BitConverter.ToUInt32(bytes, 0);
                    uint denominator = BitConverter.ToUInt32(bytes, 4);
                    double value = (double)numerator / (double)denominator;
                    int whole = (int)value;
                    angle.Degrees = whole;
                    byte[] bytes2 = BitConverter.GetBytes(values[1]);
                    numerator = BitConverter.ToUInt32(bytes2, 0);
                    denominator = BitConverter.ToUInt32(bytes2, 4);
                    value = (double)numerator / (double)denominator;
                    whole = (int)value;
                    angle.Minutes = whole;
                    // A fractional minute carries into seconds before the seconds rational is
                    // added, and the total is rounded to six decimals.
                    value -= (double)whole;
                    if (value > 0.0)
                    {
                        seconds = value * 60.0;
                    }
                    byte[] bytes3 = BitConverter.GetBytes(values[2]);
                    numerator = BitConverter.ToUInt32(bytes3, 0);
                    denominator = BitConverter.ToUInt32(bytes3, 4);
                    value = (double)numerator / (double)denominator;
                    seconds = Math.Round(seconds + value, 6);
                    angle.Seconds = seconds;
                    return true;
                }
            }
        }
        catch (Exception ee)
        {
            Console.Write(ee.ToString());
        }
        return false;
    }    
    /// <summary>
    /// Starts a new, empty notes file. Pending changes are settled and PromptSaveRtf runs first.
    /// The save dialog's overwrite check is off in favour of a separate Yes/No message. After
    /// confirmation the POI list is cleared, the folder is remembered under path 41, the notes path
    /// is set and saved, and the views are refreshed. The file is then created or truncated to
    /// empty.
    /// </summary>
    private void newProjectCommand_Click(object sender, CommandEventArgs e)
    {
        SaveFileDialog saveFileDialog = null;
        try
        {
            if (this.ConfirmSaveChanges())
            {
                this.poiControl.PromptSaveRtf();
                string startFolder = this.formMain.GetNotes();
                if (!string.IsNullOrEmpty(startFolder) && File.Exists(startFolder))
                {
                    startFolder = Path.GetDirectoryName(startFolder);
                }
                else
                {
                    startFolder = this.formMain.locationPaths.GetPath(41);
                }
                saveFileDialog = new SaveFileDialog
                {
                    InitialDirectory = startFolder,
                    Filter = Documentation.GetDatabaseFilter(),
                    OverwritePrompt = false,
                    Title = Localizer2.GetLocalizedString("7744")
                };
                if (saveFileDialog.ShowDialog() == DialogResult.OK)
                {
                    startFolder = saveFileDialog.FileName;
                    if (File.Exists(startFolder))
                    {
                        if (FormMessage.ShowTextWithKindAndIcon(FormVideoSetup.FormatOverwriteQuestion(startFolder), MessageButtons.YesNo, MessageBoxIcon.Question) != PCSWMM.Utility.DlgResult.Yes)
                        {
                            return;
                        }
                    }
                    this.formMain.GetPOIs().Clear();
                    this.formMain.locationPaths.SetPath(41, Path.GetDirectoryName(startFolder));
                    this.formMain.SetNotes(startFolder);
                    this.formMain.SaveAll();
                    this.RefreshAfterOpen();
                    File.CreateText(startFolder).Dispose();
                }
            }
        }
        catch (Exception value)
        {
            AppHelpers.ShowErrorDialog(value, null);
        }
        finally
        {
            if (saveFileDialog != null)
            {
                saveFileDialog.Dispose();
            }
            saveFileDialog = null;
        }
    }

    /// <summary>
    /// Saves the POIs to a newly chosen notes file. Unlike the other file commands it does not call
    /// ConfirmSaveChanges, and it writes the file itself with SavePoiFile before clearing the
    /// unsaved flag. Declining the overwrite question leaves the current notes path untouched.
    /// </summary>
    private void saveProjectAsCommand_Click(object sender, CommandEventArgs e)
    {
        SaveFileDialog saveFileDialog = null;
        try
        {
            this.poiControl.PromptSaveRtf();
            string startFolder = this.formMain.GetNotes();
            if (!string.IsNullOrEmpty(startFolder) && File.Exists(startFolder))
            {
                startFolder = Path.GetDirectoryName(startFolder);
            }
            else
            {
                startFolder = this.formMain.locationPaths.GetPath(41);
            }
            saveFileDialog = new SaveFileDialog
            {
                InitialDirectory = startFolder,
                Filter = Documentation.GetDatabaseFilter(),
                OverwritePrompt = false,
                Title = Localizer2.GetLocalizedString("7746")
            };
            if (saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                startFolder = saveFileDialog.FileName;
                if (File.Exists(startFolder))
                {
                    if (FormMessage.ShowTextWithKindAndIcon(FormVideoSetup.FormatOverwriteQuestion(startFolder), MessageButtons.YesNo, MessageBoxIcon.Question) != PCSWMM.Utility.DlgResult.Yes)
                    {
                        return;
                    }
                }
                this.formMain.locationPaths.SetPath(41, Path.GetDirectoryName(startFolder));
                this.formMain.SetNotes(startFolder);
                this.formMain.SaveAll();
                PoiLayerManager.SavePoiFile(startFolder, false, null, null, null);
                this.hasUnsavedChanges = false;
                this.formMain.RefreshCurrentView();
            }
        }
        catch (Exception value)
        {
            AppHelpers.ShowErrorDialog(value, null);
        }
        finally
        {
            if (saveFileDialog != null)
            {
                saveFileDialog.Dispose();
            }
            saveFileDialog = null;
        }
    }

    /// <summary>
    /// Settles pending changes, runs PromptSaveRtf and calls SaveAll, then clears the flag and
    /// empties the project state through CloseProject.
    /// </summary>
    private void closeProjectCommand_Click(object sender, CommandEventArgs e)
    {
        try
        {
            if (this.ConfirmSaveChanges())
            {
                this.poiControl.PromptSaveRtf();
                this.formMain.SaveAll();
                this.hasUnsavedChanges = false;
                this.CloseProject();
            }
        }
        catch (Exception value)
        {
            AppHelpers.ShowErrorDialog(value, null);
        }
    }

    /// <summary>
    /// Opens FormFixPOI on the folder of the focused POI's file. The project is marked dirty only
    /// when the form returns OK and reports documentsChanged; the same POI is then selected again
    /// after refiltering. With no focused POI a warning is shown only when showWarning is true. The
    /// realtime guard blocks editing the same way as add and remove.
    /// </summary>
    public void EditSelectedPoi(bool showWarning)
    {
        try
        {
            if (this.formMain.GetRealtimeRunManager().method_0())
            {
                this.formMain.GetRealtimeRunManager().ShowHelp();
            }
            else
            {
                PoiEntry poi = this.poiControl.GetFocusedPoi();
                if (poi != null)
                {
                    FormFixPOI formFixPOI = new FormFixPOI(this.formMain, Path.GetDirectoryName(poi.FilePath));
                    if (formFixPOI.ShowDialog() == DialogResult.OK && formFixPOI.documentsChanged)
                    {
                        this.MarkDirty();
                        this.poiControl.ApplyFilter();
                        this.poiControl.SelectPoi(poi);
                        this.UpdateCommandStates();
                    }
                }
                else if (showWarning)
                {
                    FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("7768"), MessageBoxIcon.Hand);
                }
            }
        }
        catch (Exception value)
        {
            AppHelpers.ShowErrorDialog(value, null);
        }
    }

    /// <summary>
    /// Opens a notes file or a package. The dialog allows names of files that do not exist, and the
    /// code then checks existence and reports a missing file with a formatted message. The combined
    /// filter joins four cached filter strings with "|". A ".doccatz" file is first unpacked into a
    /// folder the user confirms, and ImportPackage replaces startFolder with the path to load; a
    /// cancelled or failed import stops here. The POIs are then cleared and loaded from that path.
    /// </summary>
    private void openProjectCommand_Click(object sender, CommandEventArgs e)
    {
        OpenFileDialog openFileDialog = null;
        try
        {
            if (this.ConfirmSaveChanges())
            {
                this.poiControl.PromptSaveRtf();
                string startFolder = this.formMain.GetNotes();
                if (!string.IsNullOrEmpty(startFolder) && File.Exists(startFolder))
                {
                    startFolder = Path.GetDirectoryName(startFolder);
                }
                else
                {
                    startFolder = this.formMain.locationPaths.GetPath(41);
                }
                OpenFileDialog openFileDialog2 = new OpenFileDialog();
                openFileDialog2.InitialDirectory = startFolder;
                openFileDialog2.Filter = Documentation.GetDocumentationFilter() + "|" + Documentation.GetPdfFilter() + "|" + Documentation.GetDatabaseFilter() + "|" + Documentation.GetPackageFilter();
                openFileDialog2.Multiselect = false;
                openFileDialog2.CheckFileExists = false;
                openFileDialog2.Title = Localizer2.GetLocalizedString("7745");
                openFileDialog = openFileDialog2;
                if (openFileDialog.ShowDialog() == DialogResult.OK)
                {
                    startFolder = openFileDialog.FileName;
                    if (File.Exists(startFolder))
                    {
                        // The folder is remembered under path 41 as soon as the file is found,
                        // before any unpacking, so it is kept even when unpacking is cancelled.
                        this.formMain.locationPaths.SetPath(41, Path.GetDirectoryName(startFolder));
                        if (AppHelpers.EqualsIgnoreCaseTrimmed(Path.GetExtension(startFolder), ".doccatz"))
                        {
                            FormUnpackageProject formUnpackageProject = new FormUnpackageProject(this.formMain, true)
                            {
                                TargetFolder = Path.GetDirectoryName(startFolder)
                            };
                            DialogResult dialogResult = formUnpackageProject.ShowDialog();
                            string targetFolder = formUnpackageProject.TargetFolder;
                            formUnpackageProject.Dispose();
                            if (dialogResult != DialogResult.OK)
                            {
                                return;
                            }
                            ProjectPackager packager = new ProjectPackager(this.formMain, startFolder);
                            if (!packager.ImportPackage(targetFolder, startFolder, ref startFolder))
                            {
                                return;
                            }
                        }
                        this.formMain.GetPOIs().Clear();
                        this.formMain.SetNotes(startFolder);
                        PoiLayerManager.LoadPoiFile(startFolder);
                        this.formMain.SaveAll();
                        this.RefreshAfterOpen();
                    }
                    else
                    {
                        FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("535"), startFolder), MessageBoxIcon.Hand);
                    }
                }
            }
        }
        catch (Exception value)
        {
            AppHelpers.ShowErrorDialog(value, null);
        }
        finally
        {
            if (openFileDialog != null)
            {
                openFileDialog.Dispose();
            }
            openFileDialog = null;
        }
    }

    /// <summary>
    /// Brings the documentation tab forward if it is hidden, clears the first item's selection in
    /// the document list, filters POIs by the given entity and selects the first match.
    /// </summary>
    internal void SearchPois(string entity)
    {
        if (!this.formMain.draggableTab5.Visible)
        {
            this.formMain.draggableTab5.Activate();
        }
        this.GetDocumentList().DeselectFirstItem();
        this.poiControl.FilterByEntity(entity);
        this.poiControl.SelectFirstRow();
    }

    /// <summary>
    /// suspendRefresh is raised around RefreshTypeList and cleared before a single ApplyFilter
    /// updates the panel.
    /// </summary>
    public void RefreshAfterOpen()
    {
        this.poiControl.suspendRefresh = true;
        this.documentList.RefreshTypeList();
        this.poiControl.suspendRefresh = false;
        this.poiControl.ApplyFilter();
    }

    /// <summary>
    /// Empties the project: clears the notes path and the POI list, blanks the details view and
    /// rebuilds the type list and filter. It also clears the unsaved flag and resets suspendRefresh
    /// to false. Errors go only to the console.
    /// </summary>
    public void CloseProject()
    {
        try
        {
            this.formMain.SetNotes(null);
            this.formMain.GetPOIs().Clear();
            this.poiControl.ShowDetails(null);
            this.documentList.RefreshTypeList();
            this.poiControl.ApplyFilter();
            this.hasUnsavedChanges = false;
            this.poiControl.suspendRefresh = false;
        }
        catch (Exception value)
        {
            Console.Write(value);
        }
    }

    /// <summary>
    /// Adds a file as a POI, using the same realtime and project guards as the Add command. A null
    /// or empty path is ignored, but only after those guards have run. The entry is named after the
    /// file without its extension, so "C:\docs\report.pdf" becomes "report". Its media type is set
    /// before it goes through AddPoi's duplicate check.
    /// </summary>
    internal void AddPoiFromFile(string filePath)
    {
        if (this.formMain.GetRealtimeRunManager().method_0())
        {
            this.formMain.GetRealtimeRunManager().ShowHelp();
            return;
        }
        if (string.IsNullOrEmpty(this.formMain.GetNotes()) || !File.Exists(this.formMain.GetNotes()))
        {
            if (!this.EnsureProjectOpen())
            {
                return;
            }
        }
        if (!string.IsNullOrEmpty(filePath)) {
            if (this.poiControl.ConfirmDiscardChanges())
            {
                var poi = new PoiEntry()
                {
                    FilePath = filePath,
                    Source = PoiEntry.PoiSource.File,
                    Name = Path.GetFileNameWithoutExtension(filePath)
                };
                poi.UpdateMediaType();
                AddPoi(poi);
            }
        }
    }

    /// <summary>
    /// Disposes the designer component container, if any, before the base control.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && this.components != null)
        {
            this.components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Designer layout. BuildCommands later replaces several of these settings: it clears and
    /// re-adds the toolbar commands and moves the toolbar to (0,0). RefreshCommands later replaces
    /// the literal texts and tooltips with localized strings.
    /// </summary>
    private void InitializeComponent()
    {
        barCommands = new StyledToolbar();
        webServicesCommand = new NCommand();
        addCommand = new NCommand();
        removeCommand = new NCommand();
        toolbarDecorator = new ToolbarDecorator();
        poiControl = new POIControl();
        ((ISupportInitialize)toolbarDecorator).BeginInit();
        toolbarDecorator.SuspendLayout();
        SuspendLayout();
        // 
        // barCommands
        // 
        barCommands.BackgroundType = BackgroundType.ManualDoubleGradient;
        barCommands.Commands.AddRange(new NCommand[] { webServicesCommand, addCommand, removeCommand });
        barCommands.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
        barCommands.HasGripper = false;
        barCommands.Location = new Point(373, 3);
        barCommands.Name = "barCommands";
        barCommands.Size = new Size(150, 26);
        // 
        // webServicesCommand
        // 
        webServicesCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_world;
        webServicesCommand.Properties.Style = CommandStyle.ImageAndText;
        webServicesCommand.Properties.Text = "Web services";
        // 
        // addCommand
        // 
        addCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_addShape;
        addCommand.Properties.TooltipText = "Add new POI.";
        // 
        // removeCommand
        // 
        removeCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_remove;
        removeCommand.Properties.TooltipText = "Remove selected POI.";
        // 
        // toolbarDecorator
        // 
        toolbarDecorator.Controls.Add(barCommands);
        toolbarDecorator.Dock = DockStyle.Top;
        toolbarDecorator.FillInfo.FillStyle = FillStyle.Solid;
        toolbarDecorator.Location = new Point(0, 0);
        toolbarDecorator.Name = "toolbarDecorator";
        toolbarDecorator.SetRowCount(1);
        toolbarDecorator.Size = new Size(1048, 28);
        toolbarDecorator.StrokeInfo.Draw = false;
        toolbarDecorator.TabIndex = 10;
        toolbarDecorator.Text = "toolbarDecorator1";
        // 
        // poiControl
        // 
        poiControl.BackColor = Color.FromArgb(230, 230, 230);
        poiControl.ForeColor = Color.FromArgb(0, 0, 0);
        poiControl.Location = new Point(37, 57);
        poiControl.Name = "poiControl";
        poiControl.SetSelectionFilter(POIControl.SelectionFilter.All);
        poiControl.Size = new Size(921, 333);
        poiControl.TabIndex = 6;
        // 
        // Documentation
        // 
        AutoScaleDimensions = new SizeF(6F, 13F);
        AutoScaleMode = AutoScaleMode.Font;
        Controls.Add(toolbarDecorator);
        Controls.Add(poiControl);
        MinimumSize = new Size(500, 300);
        Name = "Documentation";
        Size = new Size(1048, 500);
        ((ISupportInitialize)toolbarDecorator).EndInit();
        toolbarDecorator.ResumeLayout(false);
        toolbarDecorator.PerformLayout();
        ResumeLayout(false);
    }
}

/*
 * Builds a popup that starts a print page either from a fixed set of built-in layouts or from .tpl
 * template files in a chosen folder, and manages those template files. The System tab is filled by
 * PopulateSystemGallery. The Custom tab lists the .tpl files of the breadcrumb's current folder
 * whenever IToggle.SetState runs, and each template can have a .thm thumbnail with the same base
 * name. Toolbar commands save the current print page as a template, rename or delete the selected
 * template together with its thumbnail, or pick another folder through LayerExporter; save and
 * delete reload the list through SetState, while rename updates the selected item in place. The
 * static lastFolder keeps the browsed folder between instances and is where GetTemplatePath
 * writes. Create or a double-click passes the chosen gallery index or file path to the
 * FormTemplate, and the static ApplyPageLayout builds page objects for layout indices 0 through
 * 11.
 */
using Nevron.GraphicsCore;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.Enums;
using PCSWMM.Print;
using PCSWMM.Properties;
using PCSWMM.Utility;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

/// <summary>
/// Implements IToggle so the breadcrumb can take this popup as its ToggleTarget; SetState is where
/// the Custom gallery is rebuilt.
/// </summary>
public class NewPage : MyPopup, IToggle
{
	/// <summary>
	/// Owner for the input dialogs and LayerExporter, and the receiver of CreatePage and OpenPage
	/// when the user confirms a choice.
	/// </summary>
	private FormTemplate formTemplate;

	/// <summary>
	/// Page whose contents the save-as-template command writes to a .tpl file.
	/// </summary>
	private PrintPage printPage;

	/// <summary>
	/// Shows the Custom tab's folder name and template count, or a plain localized title when no
	/// folder could be read.
	/// </summary>
	private Label timeLabel;

	private NCommand pageCommandTwo;

	private NCommand pageCommandThree;

	private NCommand editShapeCommand;

	private NCommand flagCommand;

	private IContainer components;

	private NGalleryPanel lstSystem;

	private NButton btnCancel;

	private NButton btnCreate;

	private Control4 tabControl;

	private NTabPage ntpSystem;

	private NTabPage ntpCustom;

	private NGalleryPanel lstCustom;

	private BreadCrumb breadCrumb;

	private StyledToolbar barCustom;

	/// <summary>
	/// Static, so the last folder shown survives closing and reopening the popup within the
	/// process; GetTemplatePath builds save and rename targets from it rather than asking the
	/// breadcrumb.
	/// </summary>
	private static string lastFolder;

	public NewPage(FormMain formMain, FormTemplate template, PrintPage page)
	{
		HelpIndex = 207;
		printPage = page;
		formTemplate = template;
		InitializeComponent_1();
		Font = formMain.Font;
		Title = Localizer2.GetLocalizedString("5690");
		btnCancel.Text = Localizer2.GetLocalizedString("32");
		btnCreate.Text = Localizer2.GetLocalizedString("598");
		// Pages are cleared and re-added so System is always the first tab and Custom the second.
		tabControl.TabPages.Clear();
		tabControl.TabPages.Add(ntpSystem);
		tabControl.TabPages.Add(ntpCustom);
		ntpSystem.Text = Localizer2.GetLocalizedString("5240");
		ntpCustom.Text = Localizer2.GetLocalizedString("110");
		timeLabel = new Label();
		timeLabel.AutoSize = true;
		ntpCustom.Controls.Add(timeLabel);
		// Places the label 6 pixels above the custom gallery; its Height is read right after
		// AutoSize is set and before any text is assigned.
		timeLabel.Location = new Point(lstCustom.Location.X, lstCustom.Location.Y - 6 - timeLabel.Height);
		// The four toolbar commands follow one pattern: localized text, a tooltip made of the
		// bolded text plus a localized description, an icon and a click handler, added to
		// barCustom in this order.
		pageCommandTwo = new NCommand();
		pageCommandTwo.Properties.Text = Localizer2.GetLocalizedString("37");
		pageCommandTwo.Properties.TooltipHeading = false;
		pageCommandTwo.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", pageCommandTwo.Properties.Text) + Localizer2.GetLocalizedString("8394");
		pageCommandTwo.Properties.ImageInfo.Image = Resources._16_addShape;
		pageCommandTwo.Click += pageCommandTwo_Click;
		barCustom.Commands.Add(pageCommandTwo);
		pageCommandThree = new NCommand();
		pageCommandThree.Properties.Text = Localizer2.GetLocalizedString("111");
		pageCommandThree.Properties.TooltipHeading = false;
		pageCommandThree.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", pageCommandThree.Properties.Text) + Localizer2.GetLocalizedString("8395");
		pageCommandThree.Properties.ImageInfo.Image = Resources.renameProject16;
		pageCommandThree.Click += pageCommandThree_Click;
		barCustom.Commands.Add(pageCommandThree);
		editShapeCommand = new NCommand();
		editShapeCommand.Properties.Text = Localizer2.GetLocalizedString("35");
		editShapeCommand.Properties.TooltipHeading = false;
		editShapeCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", editShapeCommand.Properties.Text) + Localizer2.GetLocalizedString("8396");
		editShapeCommand.Properties.ImageInfo.Image = Resources._16_deleteShape;
		editShapeCommand.Click += editShapeCommand_Click;
		barCustom.Commands.Add(editShapeCommand);
		flagCommand = new NCommand();
		flagCommand.Properties.Text = Localizer2.GetLocalizedString("890");
		flagCommand.Properties.TooltipHeading = false;
		flagCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", flagCommand.Properties.Text) + Localizer2.GetLocalizedString("8417");
		flagCommand.Properties.ImageInfo.Image = Resources._16_openProject;
		flagCommand.Click += flagCommand_Click;
		barCustom.Commands.Add(flagCommand);
		// Runs after all four commands are added, so the toolbar is aligned at its final width.
		LayoutHelpers.AlignAboveRight(barCustom, lstCustom);
		// Only the first instance in the process starts in the user's Personal folder; later ones
		// reopen the folder last listed.
		if (lastFolder == null)
		{
			lastFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
		}
		// The target is set before navigating, so the breadcrumb already knows this popup when the
		// first folder is opened.
		breadCrumb.ToggleTarget = this;
		breadCrumb.NavigateTo(lastFolder, false);



		lstCustom.ItemLayout = GalleryPanelLayout.GridRows;
		lstCustom.SelectionMode = GalleryPanelSelectionMode.One;
		lstCustom.EnableElementTooltips = true;
		lstCustom.UseCustomScrollbars = true;
		lstCustom.VScrollVisibility = ScrollVisibility.Auto;
		lstCustom.ShadowInfo.Draw = false;
		// Item cells are 150 by 158 before ScaleDimensions adapts them to the display.
		lstCustom.ItemSize = new NSize(AppHelpers.ScaleDimensions(150, 158));
		lstCustom.ShowFocusRect = false;
		// Selection changes re-evaluate which commands apply to the selected template.
		lstCustom.ItemSelectionChanged += lstCustom_ItemSelectionChanged;
		lstCustom.MouseDoubleClick += lstCustom_MouseDoubleClick;
		NUIManager.ApplyPalette(this);
		BackColor = NUIManager.Palette.Control;
		btnCreate.Renderer = new ButtonThemeRenderer(btnCreate);
		btnCancel.Renderer = new ButtonThemeRenderer(btnCancel);
		btnCancel.Click += btnCancel_Click;
		btnCreate.Click += btnCreate_Click;
		// Sizes the popup from the Cancel button's designer position, replacing the designer Size:
		// 538 + 80 + 11 = 629 wide and 551 + 23 + 9 = 583 high before any scaling.
		Width = btnCancel.Location.X + btnCancel.Width + 11;
		Height = btnCancel.Location.Y + btnCancel.Height + 9;
		lstSystem.MouseDoubleClick += lstSystem_MouseDoubleClick;
		// Subscribed after the size is set, so the two assignments above do not run the relayout
		// handler.
		SizeChanged += NewPage_SizeChanged;
		
	}

	private void NewPage_SizeChanged(object sender, EventArgs e)
	{
		// Keeps the buttons 9 pixels above the bottom edge; with a client height of 583 and a
		// 23-pixel button, buttonTop is 551, the designer position.
		int buttonTop = ClientSize.Height - 9 - btnCancel.Height;
		btnCancel.Location = new Point(btnCancel.Location.X, buttonTop);
		btnCreate.Location = new Point(btnCreate.Location.X, buttonTop);
		// Leaves a 6-pixel gap above the buttons: 551 - 6 - 24 gives 521, the designer height of
		// the tab control.
		tabControl.Height = buttonTop - 6 - tabControl.Location.Y;
		// Each gallery fills its tab page less 3 pixels at the bottom; with a 488-pixel page this
		// gives 484 for the system gallery (top 1) and 430 for the custom gallery (top 55).
		lstSystem.Height = ntpSystem.Height - 3 - lstSystem.Location.Y;
		lstCustom.Height = ntpCustom.Height - 3 - lstCustom.Location.Y;
	}

	private void flagCommand_Click(object sender, CommandEventArgs e)
	{
		try
		{
			// The breadcrumb's current folder is the starting point for the file dialog.
			string path = breadCrumb.GetCurrentPath();
			LayerExporter exporter = new LayerExporter();
            // A false return means the user cancelled, and nothing changes.
            if (exporter.SelectFile(null, null, path, formTemplate, null))
			{
				path = exporter.CurrentFile();
				// Navigates only when the chosen location differs, so choosing the folder already
				// shown neither reloads nor re-evaluates the commands.
				if (path != breadCrumb.GetCurrentPath())
				{
					breadCrumb.NavigateTo(path, false);
					UpdateCommandStates();
				}
			}
		}
		catch (Exception anyError)
		{
			// Any failure while choosing or navigating is shown to the user in an error dialog.
			AppHelpers.ShowErrorDialog(anyError, null);
		}
	}

	private string GetTemplatePath(string name)
	{
		// Adds a backslash only when missing, so "C:\Docs" and "C:\Docs\" with name "Plan" both
		// give "C:\Docs\Plan.tpl".
		string text = lastFolder;
		if (!text.EndsWith("\\"))
		{
			text += "\\";
		}
		return text + name + ".tpl";
	}

	private void pageCommandTwo_Click(object sender, CommandEventArgs e)
	{
		try
		{
			// Prompts for the new template's name; a cancelled dialog, or a name that is empty
			// after trimming, ends the handler without saving.
			FormInput formInput = new FormInput(formTemplate, pageCommandTwo.Properties.Text, Localizer2.GetLocalizedString("22"));
			formInput.bool_1 = true;
			if (formInput.ShowDialog() != DialogResult.OK)
			{
				return;
			}
			string templateName = formInput.string_0.Trim();
			if (string.IsNullOrEmpty(templateName))
			{
				return;
			}
			// Names that cannot be used in a file name are refused with a message built from the
			// name.
			if (AppHelpers.HasInvalidFileNameChars(templateName))
			{
				FormMessage.ShowTextWithIcon(string.Format(KeyStore.ThirdKey, templateName), MessageBoxIcon.Hand);
				return;
			}
			string templatePath = GetTemplatePath(templateName);
			// An existing template is replaced only after the user answers Yes to the overwrite
			// question.
			if (File.Exists(templatePath) && FormMessage.ShowTextWithKindAndIcon(FormVideoSetup.FormatOverwriteQuestion(templatePath), MessageButtons.YesNo, MessageBoxIcon.Question) != DlgResult.Yes)
			{
				return;
			}
			// After saving, the list is rebuilt through SetState so the new file and its count
			// appear, then the command states follow the new selection.
			printPage.SaveFile(templatePath);
			((IToggle)this).SetState(true);
			UpdateCommandStates();
		}
		catch (Exception anyError)
		{
			AppHelpers.ShowErrorDialog(anyError, null);
		}
	}

	private void pageCommandThree_Click(object sender, CommandEventArgs e)
	{
		int index = 0;
		FileStream[] array = null;
		StringBuilder errors = new StringBuilder();
		try
		{
			NGalleryItem selectedItem = null;
			// Rename and delete act only when exactly one template is selected; otherwise the
			// handler does nothing but still runs its finally block.
			if (lstCustom.SelectedItems != null && lstCustom.SelectedItems.Length == 1)
			{
				selectedItem = lstCustom.SelectedItems[0];
			}
			if (selectedItem != null && selectedItem.Index >= 0)
			{
				string text = selectedItem.Label.Text;
				FormInput formInput = new FormInput(AppContext.MainForm, pageCommandThree.Properties.Text, Localizer2.GetLocalizedString("2072"));
				formInput.bool_1 = true;
				formInput.string_0 = text;
				if (formInput.ShowDialog() != DialogResult.OK)
				{
					return;
				}
				string newName = formInput.string_0.Trim();
				if (string.IsNullOrEmpty(newName))
				{
					return;
				}
				// The comparison ignores case and surrounding spaces, so changing only the letter
				// case of a name ends here without renaming.
				if (AppHelpers.EqualsIgnoreCaseTrimmed(newName, text))
				{
					return;
				}
				string newPath = GetTemplatePath(newName);
				// An existing target is never overwritten; the user is told and the rename stops.
				if (File.Exists(newPath))
				{
					FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("2388"), newName + ".tpl"), MessageBoxIcon.Hand);
					return;
				}
				string newThumbnailPath = Path.ChangeExtension(newPath, ".thm");
				// sourceFiles and targetFiles stay index-aligned: entry 0 is the template, and
				// entry 1 the thumbnail only when a .thm file sits beside it.
				List<string> sourceFiles = new List<string>();
				List<string> targetFiles = new List<string>();
				string sourcePath = selectedItem.Label.Tag as string;
				sourceFiles.Add(sourcePath);
				targetFiles.Add(newPath);
				sourcePath = Path.ChangeExtension(sourcePath, ".thm");
				if (File.Exists(sourcePath))
				{
					sourceFiles.Add(sourcePath);
					targetFiles.Add(newThumbnailPath);
				}
				// One stream slot per file, filled by LockFiles so both files are held before
				// either is moved.
				array = new FileStream[sourceFiles.Count];
				// When Backstage.LockFiles returns true, the handler returns early and no file is
				// moved; the streams it opened are passed to smethod_23.
				if (Backstage.LockFiles(errors, sourceFiles, array))
				{
					Backstage.CloseStreams(array);
					return;
				}
				// Each stream is closed and cleared just before its own file is moved, so the
				// handle held on that file is released first and the finally block does not close
				// it again.
				for (index = 0; index < sourceFiles.Count; index++)
				{
					if (array[index] != null)
					{
						array[index].Close();
						array[index] = null;
					}
					File.Move(sourceFiles[index], targetFiles[index]);
				}
				// Cleared after every move succeeds; the finally block then has nothing to close.
				array = null;
				// The gallery item is updated in place, both its caption and the path stored in
				// its Tag, instead of reloading the folder.
				selectedItem.Label.Text = newName;
				selectedItem.Label.Tag = newPath;
				lstCustom.Refresh();
			}
		}
		catch (Exception ex)
		{
			// Failures are collected rather than shown in a dialog; the finally block sends them
			// to the main form's log.
			errors.AppendLine(AppHelpers.GetExceptionDetails(ex));
		}
		finally
		{
			// Releases any stream still open when an exception or early exit left the array set.
			if (array != null)
			{
				for (index = 0; index < array.Length; index++)
				{
					if (array[index] != null)
					{
						array[index].Close();
						array[index] = null;
					}
				}
			}
			string errorLog = errors.ToString();
			if (!string.IsNullOrEmpty(errorLog))
			{
				// The log entry is headed by the command's text, so it shows which action failed.
				AppContext.MainForm.WriteLogMessage(errorLog, pageCommandThree.Properties.Text);
			}
		}
	}

	private void editShapeCommand_Click(object sender, CommandEventArgs e)
	{
		int index = 0;
		FileStream[] array = null;
		StringBuilder errors = new StringBuilder();
		try
		{
			NGalleryItem selectedItem = null;
			if (lstCustom.SelectedItems != null && lstCustom.SelectedItems.Length == 1)
			{
				selectedItem = lstCustom.SelectedItems[0];
			}
			if (selectedItem != null && selectedItem.Index >= 0)
			{
				List<string> files = new List<string>();
				string path = selectedItem.Label.Tag as string;
				// Only files that still exist are collected, so a missing thumbnail or template is
				// skipped rather than failing the delete.
				if (File.Exists(path))
				{
					files.Add(path);
				}
				path = Path.ChangeExtension(path, ".thm");
				if (File.Exists(path))
				{
					files.Add(path);
				}
				// When neither file exists, nothing is asked or deleted.
				if (files.Count > 0)
				{
					if (FormMessage.ShowTextWithKindAndIcon(string.Format(Localizer2.GetLocalizedString("5687"), selectedItem.Label.Text), MessageButtons.YesNo, MessageBoxIcon.Question) != DlgResult.Yes)
					{
						return;
					}
					array = new FileStream[files.Count];
					// Both files are locked before deletion starts, as in the rename handler; a
					// true result ends the handler with nothing deleted.
					if (Backstage.LockFiles(errors, files, array))
					{
						Backstage.CloseStreams(array);
						return;
					}
					// Each stream is closed right before its file is deleted, releasing its handle
					// first.
					for (index = 0; index < files.Count; index++)
					{
						if (array[index] != null)
						{
							array[index].Close();
							array[index] = null;
						}
						File.Delete(files[index]);
					}
					array = null;
					((IToggle)this).SetState(true);
					UpdateCommandStates();
				}
			}
		}
		catch (Exception ex)
		{
			errors.AppendLine(AppHelpers.GetExceptionDetails(ex));
		}
		finally
		{
			if (array != null)
			{
				for (index = 0; index < array.Length; index++)
				{
					if (array[index] != null)
					{
						array[index].Close();
						array[index] = null;
					}
				}
			}
			string errorLog = errors.ToString();
			if (!string.IsNullOrEmpty(errorLog))
			{
				AppContext.MainForm.WriteLogMessage(errorLog, editShapeCommand.Properties.Text);
			}
		}
	}

	/// <summary>
	/// Rebuilds the System gallery from scratch; item i takes captions[i] and the image resource
	/// named resourceNames[i].
	/// </summary>
	internal void PopulateSystemGallery()
	{
		try
		{
			int i;
			NGalleryItem item;
			NLabelElement label;
			Image image;
			System.Resources.ResourceManager resourceManager = Resources.ResourceManager;
			lstSystem.ItemLayout = GalleryPanelLayout.GridRows;
			lstSystem.SelectionMode = GalleryPanelSelectionMode.One;
			lstSystem.EnableElementTooltips = true;
			lstSystem.UseCustomScrollbars = true;
			lstSystem.VScrollVisibility = ScrollVisibility.Auto;
			lstSystem.ShadowInfo.Draw = false;
			lstSystem.ItemSize = new NSize(AppHelpers.ScaleDimensions(150, 160));
			lstSystem.ShowFocusRect = false;
			lstSystem.SuspendLayout();
			lstSystem.Items.Clear();
			string text = Localizer2.GetLocalizedString("473");
            // Captions and resourceNames are paired by position, and the loop runs to
            // captions.Length, so the two arrays must keep the same length and order.
            string[] captions = new string[]
			{
				Localizer2.GetLocalizedString("1337"),
				Localizer2.GetLocalizedString("471") + " (1)",
				Localizer2.GetLocalizedString("475") + " (1)",
				text + " (1)",
				Localizer2.GetLocalizedString("475") + " (2)",
				text + " (2)",
				text + " (4)",
				text + " (6)",
				Localizer2.GetLocalizedString("5698"),
				Localizer2.GetLocalizedString("5699"),
				Localizer2.GetLocalizedString("5700"),
				Localizer2.GetLocalizedString("5701")
			};
			string[] resourceNames = new string[]
			{
				"Blank",
                "Map1",
                "Profile1",
                "Graph1",
                "Profile2",
                "Graph2",
                "Graph4",
                "Graph6",
                "MapProfile",
                "GraphMap",
                "Map11x17",
                "LargeMap"
			};
			for (i = 0; i < captions.Length; i++)
			{
				item = new NGalleryItem();
				label = item.Label;
				label.Suspend();
				// A resource missing from the resource manager yields null, and the item is then
				// shown with its caption only.
				image = (Image)resourceManager.GetObject(resourceNames[i]);
				if (image != null)
				{
					// The image keeps its own proportions, scaled for the display by
					// ScaleDimensions.
					label.ImageSize = new NSize(AppHelpers.ScaleDimensions(image.Width, image.Height));
					label.Image = image;
				}
				label.ContentAlign = ContentAlignment.MiddleCenter;
				label.TreatAsOneEntity = false;
				label.ImageAlign = ContentAlignment.TopCenter;
				label.TextAlign = ContentAlignment.BottomCenter;
				label.ImageTextRelation = ImageTextRelation.ImageAboveTextCentered;
				label.Text = captions[i];
				// The Tag holds the item's position, which is also its Index used as the type id
				// when a page is created.
				label.Tag = i;
				label.Resume(false);
				label.Animatable = false;
				lstSystem.Items.Add(item);
			}
			lstSystem.ResumeLayout();
			// The first entry starts selected and the gallery takes focus, so Create works
			// straight away.
			lstSystem.Items[0].Selected = true;
			ActiveControl = lstSystem;
		}
		catch (Exception ex)
		{
			// Errors here are only written to the console; the popup then opens with whatever
			// items were added.
			Console.Write(ex.ToString());
		}
	}

	private void btnCreate_Click(object sender, EventArgs e)
	{
		CreateSelectedPage();
	}

	/// <summary>
	/// Acts on the visible tab: on System it passes the selected item's index and caption to
	/// CreatePage, on Custom the selected template's path to OpenPage.
	/// </summary>
	private void CreateSelectedPage()
	{
		try
		{
			if (tabControl.SelectedTab == ntpSystem)
			{
				if (lstSystem.SelectedItems != null && lstSystem.SelectedItems.Length == 1)
				{
					NGalleryItem nGalleryItem = lstSystem.SelectedItems[0];
					// The index is the item's position in the gallery, from 0 to 11 in the order
					// PopulateSystemGallery adds them.
					int typeID = nGalleryItem.Index;
					string caption = nGalleryItem.Label.Text;
					// The index and caption are read before the popup closes, and the page is
					// created afterwards.
					ClosePopup();
					formTemplate.CreatePage(typeID, caption);
				}
			}
			else if (tabControl.SelectedTab == ntpCustom && lstCustom.SelectedItems != null && lstCustom.SelectedItems.Length == 1)
			{
				string pathName = lstCustom.SelectedItems[0].Label.Tag as string;
				ClosePopup();
				formTemplate.OpenPage(pathName);
			}
		}
		catch (Exception anyError)
		{
			AppHelpers.ShowErrorDialog(anyError, null);
		}
	}

	private void lstSystem_MouseDoubleClick(object sender, MouseEventArgs e)
	{
		CreateSelectedPage();
	}

	private void btnCancel_Click(object sender, EventArgs e)
	{
		ClosePopup();
	}

	/// <summary>
	/// Fills page with the objects for one built-in layout; the 0.2 gap is multiplied by 25.4 when
	/// the page uses SI units, giving 5.08.
	/// </summary>
	public static void ApplyPageLayout(int layoutIndex, PrintPage page)
	{
		float gap = 0.2f;
		FormMain mainForm = AppContext.MainForm;
		// Returns before the try block, so a null page or negative index leaves the canvas
		// untouched and the finally block does not run.
		if (page == null || layoutIndex < 0)
		{
			return;
		}
		try
		{
			// Refresh stays suspended while objects are added; the finally block resumes it
			// whatever happened.
			page.Canvas.SuspendRefresh();
			if (layoutIndex == 0)
			{
				// Index 0 only turns the page to landscape and adds no objects.
				page.SetLandscape(true);
			}
			else if (layoutIndex == 1)
			{
				page.CreateMapTemplate();
			}
			else if (layoutIndex == 2)
			{
				page.SetLandscape(true);
                ProfileObject profile = new ProfileObject(page, ProfileView.GetReservedName());
				profile.SetRealLoc = new FloatPoint(0f, 0f);
				// The single profile or graph in indices 2 and 3 covers the whole page from the
				// top-left corner.
				profile.SetRealSize = new FloatSize(page.RealSize.Width, page.RealSize.Height);
				// GetUniqueName keeps each new object's name distinct among the page's objects.
				profile.Name = TPrintObject.GetUniqueName(profile.Name, page);
				profile.Canvas = page.Canvas;
				profile.SetProfileSource(mainForm.HydraulicPanel.GetActivePanel());
				page.Controls.Add(profile);
			}
			else if (layoutIndex == 3)
			{
				page.SetLandscape(true);
                GraphObject graph = new GraphObject(page, GigaChart.UnitsLabel());
				graph.SetRealLoc = new FloatPoint(0f, 0f);
				graph.SetRealSize = new FloatSize(page.RealSize.Width, page.RealSize.Height);
				graph.Name = TPrintObject.GetUniqueName(graph.Name, page);
				graph.Canvas = page.Canvas;
				page.Controls.Add(graph);
			}
			else if (layoutIndex == 4)
			{
				page.SetLandscape(false);
				float width = page.RealSize.Width;
				float profileGap = gap;
				if (page.GetUnitSystem() == FieldCatalog.TUnitSystem.SI)
				{
					profileGap *= 25.4f;
				}
				// Two equal stacked halves with one gap between: an 11-unit-high page gives (11 -
				// 0.2) / 2 = 5.4 each, the second starting at 5.6.
				float profileHeight = (page.RealSize.Height - profileGap) / 2f;
                ProfileObject profile2 = new ProfileObject(page, ProfileView.GetReservedName());
				profile2.SetRealLoc = new FloatPoint(0f, 0f);
				profile2.SetRealSize = new FloatSize(width, profileHeight);
				profile2.Name = TPrintObject.GetUniqueName(profile2.Name, page);
				profile2.Canvas = page.Canvas;
				profile2.Border.Style = TBorderStyle.Solid;
				profile2.FontStyle.SetFontSize(TFontSize.Small);
				profile2.SetProfileSource(mainForm.HydraulicPanel.GetActivePanel());
				page.Controls.Add(profile2);
				profile2 = new ProfileObject(page, ProfileView.GetReservedName());
				profile2.SetRealLoc = new FloatPoint(0f, profileHeight + profileGap);
				profile2.SetRealSize = new FloatSize(width, profileHeight);
				profile2.Name = TPrintObject.GetUniqueName(profile2.Name, page);
				profile2.Canvas = page.Canvas;
				profile2.Border.Style = TBorderStyle.Solid;
				profile2.FontStyle.SetFontSize(TFontSize.Small);
				profile2.SetProfileSource(mainForm.HydraulicPanel.GetActivePanel());
				page.Controls.Add(profile2);
			}
			else if (layoutIndex == 5)
			{
				page.SetLandscape(false);
				float width2 = page.RealSize.Width;
				float graphGap = gap;
				if (page.GetUnitSystem() == FieldCatalog.TUnitSystem.SI)
				{
					graphGap *= 25.4f;
				}
				float graphHeight = (page.RealSize.Height - graphGap) / 2f;
                GraphObject graph2 = new GraphObject(page, GigaChart.UnitsLabel());
				graph2.SetRealLoc = new FloatPoint(0f, 0f);
				graph2.SetRealSize = new FloatSize(width2, graphHeight);
				graph2.Name = TPrintObject.GetUniqueName(graph2.Name, page);
				graph2.Canvas = page.Canvas;
				graph2.Border.Style = TBorderStyle.Solid;
				graph2.FontStyle.SetFontSize(TFontSize.Small);
				page.Controls.Add(graph2);
				graph2 = new GraphObject(page, GigaChart.UnitsLabel());
				graph2.SetRealLoc = new FloatPoint(0f, graphHeight + graphGap);
				graph2.SetRealSize = new FloatSize(width2, graphHeight);
				graph2.Name = TPrintObject.GetUniqueName(graph2.Name, page);
				graph2.Canvas = page.Canvas;
				graph2.Border.Style = TBorderStyle.Solid;
				graph2.FontStyle.SetFontSize(TFontSize.Small);
				page.Controls.Add(graph2);
			}
			else if (layoutIndex == 6)
			{
				page.SetLandscape(true);
				float columnGap;
				float rowGap = (columnGap = gap);
				if (page.GetUnitSystem() == FieldCatalog.TUnitSystem.SI)
				{
					columnGap = (rowGap *= 25.4f);
				}
				// Two-by-two grid, each size rounded to two decimals: an 11 by 8.5 landscape page
				// gives 5.4 by 4.15 cells, with columns at 0 and 5.6 and rows at 0 and 4.35.
				float cellWidth = (float)Math.Round((double)(page.RealSize.Width - columnGap) / 2.0, 2);
				float cellHeight = (float)Math.Round((double)(page.RealSize.Height - rowGap) / 2.0, 2);
				float cellTop = 0f;
				int rowCount = 2;
				int columnCount = 2;
				int rowLimit = rowCount;
				for (int i = 0; i < rowLimit; i++)
				{
					float cellLeft = 0f;
					for (int j = 0; j < columnCount; j++)
					{
                        GraphObject graph3 = new GraphObject(page, GigaChart.UnitsLabel());
						graph3.SetRealLoc = new FloatPoint(cellLeft, cellTop);
						graph3.SetRealSize = new FloatSize(cellWidth, cellHeight);
						graph3.Name = TPrintObject.GetUniqueName(graph3.Name, page);
						graph3.Canvas = page.Canvas;
						graph3.Border.Style = TBorderStyle.Solid;
						graph3.FontStyle.SetFontSize(TFontSize.Small);
						page.Controls.Add(graph3);
						// Positions are rounded after each step so rounding errors do not build up
						// across cells.
						cellLeft = (float)Math.Round(cellLeft + cellWidth + columnGap, 2);
					}
					cellTop = (float)Math.Round(cellTop + cellHeight + rowGap, 2);
				}
			}
			else if (layoutIndex == 7)
			{
				page.SetLandscape(false);
				float sixColumnGap;
				float sixRowGap = (sixColumnGap = gap);
				if (page.GetUnitSystem() == FieldCatalog.TUnitSystem.SI)
				{
					sixColumnGap = (sixRowGap *= 25.4f);
				}
				float sixCellWidth = (float)Math.Round((double)(page.RealSize.Width - sixColumnGap) / 2.0, 2);
				// Three rows share two gaps: an 11-unit height gives (11 - 0.4) / 3 = 3.53 after
				// rounding, with rows at 0, 3.73 and 7.46.
				float sixCellHeight = (float)Math.Round((double)((page.RealSize.Height - sixRowGap * 2f) / 3f), 2);
				float sixCellTop = 0f;
				int sixRowCount = 3;
				int sixColumnCount = 2;
				int sixRowLimit = sixRowCount;
                GraphObject graph4;
				for (int i = 0; i < sixRowLimit; i++)
				{
					float sixCellLeft = 0f;
					for (int j = 0; j < sixColumnCount; j++)
					{
						graph4 = new GraphObject(page, GigaChart.UnitsLabel());
						graph4.SetRealLoc = new FloatPoint(sixCellLeft, sixCellTop);
						graph4.SetRealSize = new FloatSize(sixCellWidth, sixCellHeight);
						graph4.Name = TPrintObject.GetUniqueName(graph4.Name, page);
						graph4.Canvas = page.Canvas;
						graph4.Border.Style = TBorderStyle.Solid;
						graph4.FontStyle.SetFontSize(TFontSize.Small);
						page.Controls.Add(graph4);
						sixCellLeft = (float)Math.Round(sixCellLeft + sixCellWidth + sixColumnGap, 2);
					}
					sixCellTop = (float)Math.Round(sixCellTop + sixCellHeight + sixRowGap, 2);
				}
			}
			else if (layoutIndex == 8)
			{
				page.SetLandscape(false);
				float width5 = page.RealSize.Width;
				float mapGap = gap;
				if (page.GetUnitSystem() == FieldCatalog.TUnitSystem.SI)
				{
					mapGap *= 25.4f;
				}
				float mapHeight = (page.RealSize.Height - mapGap) / 2f;
                // Index 8 puts a bordered map over a profile and index 9 a graph over a map, both
                // using the same half-page split as indices 4 and 5.
                PrintableMap map = new PrintableMap(page);
				map.SetRealLoc = new FloatPoint(0f, 0f);
				map.SetRealSize = new FloatSize(width5, mapHeight);
				map.Name = TPrintObject.GetUniqueName(map.Name, page);
				map.Canvas = page.Canvas;
				map.Border.Style = TBorderStyle.Solid;
				page.Controls.Add(map);
                ProfileObject profile3 = new ProfileObject(page, ProfileView.GetReservedName());
				profile3.SetRealLoc = new FloatPoint(0f, mapHeight + mapGap);
				profile3.SetRealSize = new FloatSize(width5, mapHeight);
				profile3.Name = TPrintObject.GetUniqueName(profile3.Name, page);
				profile3.Canvas = page.Canvas;
				profile3.Border.Style = TBorderStyle.Solid;
				profile3.FontStyle.SetFontSize(TFontSize.Small);
				profile3.SetProfileSource(mainForm.HydraulicPanel.GetActivePanel());
				page.Controls.Add(profile3);
			}
			else if (layoutIndex == 9)
			{
				page.SetLandscape(false);
				float width6 = page.RealSize.Width;
				float graphMapGap = gap;
				if (page.GetUnitSystem() == FieldCatalog.TUnitSystem.SI)
				{
					graphMapGap *= 25.4f;
				}
				float graphMapHeight = (page.RealSize.Height - graphMapGap) / 2f;
                GraphObject graph5 = new GraphObject(page, GigaChart.UnitsLabel());
				graph5.SetRealLoc = new FloatPoint(0f, 0f);
				graph5.SetRealSize = new FloatSize(width6, graphMapHeight);
				graph5.Name = TPrintObject.GetUniqueName(graph5.Name, page);
				graph5.Canvas = page.Canvas;
				graph5.Border.Style = TBorderStyle.Solid;
				graph5.FontStyle.SetFontSize(TFontSize.Small);
				page.Controls.Add(graph5);
                PrintableMap map2 = new PrintableMap(page);
				map2.SetRealLoc = new FloatPoint(0f, graphMapHeight + graphMapGap);
				map2.SetRealSize = new FloatSize(width6, graphMapHeight);
				map2.Name = TPrintObject.GetUniqueName(map2.Name, page);
				map2.Canvas = page.Canvas;
				map2.Border.Style = TBorderStyle.Solid;
				page.Controls.Add(map2);
			}
			else if (layoutIndex == 10)
			{
				// Index 10 loads a stored page description, then sets every graph on it to the
				// small font; index 11 loads its description without changes.
				StringReader stringReader = new StringReader(Resources.map11by17);
				page.LoadFromReader(stringReader);
				foreach (Control control in page.Controls)
				{
					if (control is GraphObject)
					{
						GraphObject graphObject = (GraphObject)control;
						graphObject.FontStyle.SetFontSize(TFontSize.Small);
					}
				}
			}
			else if (layoutIndex == 11)
			{
				StringReader stringReader2 = new StringReader(Resources.largemapstr);
				page.LoadFromReader(stringReader2);
			}
			// Every map on the page, including maps loaded from the stored descriptions, has its
			// extent and error message cleared.
			for (int k = 0; k < page.Controls.Count; k++)
			{
				if (page.Controls[k] is PrintableMap)
				{
					PrintableMap printableMap = (PrintableMap)page.Controls[k];
					printableMap.MapExtent = null;
					printableMap.SetErrorMessage(null);
				}
			}
		}
		catch (Exception anyError)
		{
			// An error is shown, but the finally block still restores the canvas.
			AppHelpers.ShowErrorDialog(anyError, null);
		}
		finally
		{
			// Runs for every index that passed the early check, including indices above 11 that
			// add no objects, so the page is always refitted and redrawn.
			page.ResizeToPaper();
			page.Canvas.ToggleSuspended();
			page.Canvas.ResumeRefresh();
			page.Canvas.ResetView();
			page.RefreshLayout();
			page.RunBackgroundRefresh();
		}
	}

	private void UpdateCommandStates()
	{
		// Does nothing until the commands exist; otherwise rename and delete are enabled only for
		// exactly one selected template, while save and folder selection stay available.
		if (editShapeCommand != null)
		{
			bool singleSelection = lstCustom.SelectedItems != null && lstCustom.SelectedItems.Length == 1;
			editShapeCommand.Enabled = singleSelection;
			pageCommandThree.Enabled = singleSelection;
		}
	}

	void IToggle.SetState(bool reload)
	{
		// Rebuilds the Custom gallery from the .tpl files in the breadcrumb's folder; the reload
		// argument is not used inside.
		string[] templates = null;
		string text = null;
		lstCustom.Items.Clear();
		string folderLabel = null;
		try
		{
			text = breadCrumb.GetCurrentPath();
			if (text != null)
			{
				int slashIndex = text.IndexOf('\\');
				// For "C:\Users\Docs" the first backslash is inside the path, so the label is
				// "Docs"; for "C:\" it is the last character, and a path not starting with two
				// backslashes is shown whole; a path starting with two backslashes uses its last
				// name.
				folderLabel = ((slashIndex <= 0 || slashIndex >= text.Length - 1) ? ((!text.StartsWith("\\\\")) ? text : Path.GetFileName(text)) : Path.GetFileName(text));
			}
			List<string> list = new List<string>();
			try
			{
				// A null or unreadable folder throws here; the message is shown and the list stays
				// empty, and the label then reports a count of 0.
				templates = Directory.GetFiles(text, "*.tpl");
				if (templates != null && templates.Length != 0)
				{
					list.AddRange(templates);
				}
			}
			catch (Exception ex)
			{
				FormMessage.ShowTextWithIcon(ex.Message, MessageBoxIcon.Hand);
			}
			// Sorted by full path, which within one folder orders templates by name.
			list.Sort();
			templates = list.ToArray();
			if (templates != null && templates.Length != 0)
			{
				int height = lstCustom.ScrollAmount.Height;
				AppHelpers.ScaleVertical(72);
				for (int i = 0; i < templates.Length; i++)
				{
					// The thumbnail is the .thm file beside the template; when it cannot be
					// loaded, the application icon is shown instead.
					Image image = PrintPage.LoadThumbnail(Path.ChangeExtension(templates[i], ".thm"));
					if (image == null)
					{
						image = Resources.logo_icon_72;
					}
					NGalleryItem nGalleryItem = FormTemplate.CreateGalleryItem(image, Path.GetFileNameWithoutExtension(templates[i]), FormTemplate.ConfigureGalleryLabel);
					// The Tag holds the full template path, which rename, delete and OpenPage read
					// back.
					nGalleryItem.Label.Tag = templates[i];
					lstCustom.Items.Add(nGalleryItem);
				}
				// Restores the vertical scroll step read before the items were added, with no
				// horizontal step.
				lstCustom.ScrollAmount = new NSize(0, height);
				lstCustom.Refresh();
				if (lstCustom.Items.Count > 0)
				{
					// The first template starts selected, and DeselectAllButOne ensures it is the
					// only selection.
					NGalleryItem nGalleryItem2 = lstCustom.Items[0];
					nGalleryItem2.Selected = true;
					lstCustom.DeselectAllButOne(nGalleryItem2);
				}
				Refresh();
			}
		}
		finally
		{
			// Runs even after an error, so the label always matches what was read: the folder name
			// and count, or the plain title.
			if (folderLabel != null && templates != null)
			{
				int labelWidth = AppHelpers.MeasureTextWidth(folderLabel, timeLabel.Font);
				int val = lstCustom.Width - 88 - barCustom.Width;
				if (labelWidth > val)
				{
					// Cuts the name in proportion to the space left: a 20-character name measuring
					// 200 pixels with 150 pixels available keeps 150 * 20 / 200 = 15 characters
					// plus "...".
					labelWidth = val * folderLabel.Length / labelWidth;
					folderLabel = folderLabel.Substring(0, labelWidth) + "...";
				}
				timeLabel.Text = string.Format(Localizer2.GetLocalizedString("8388"), folderLabel, templates.Length);
			}
			else
			{
				timeLabel.Text = Localizer2.GetLocalizedString("5690");
			}
			// Stores the folder just listed, so the next popup and GetTemplatePath use it.
			lastFolder = text;
			// Re-evaluates the command states for the new selection; the handler ignores its
			// arguments.
			lstCustom_ItemSelectionChanged(null, null);
		}
	}

	private void lstCustom_MouseDoubleClick(object sender, MouseEventArgs e)
	{
		CreateSelectedPage();
	}

	private void lstCustom_ItemSelectionChanged(object sender, NGalleryItemSelectionChangedEventArgs e)
	{
		UpdateCommandStates();
	}

	/// <summary>
	/// Disposes the designer container when present, then the base popup.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// Creates the child controls with their designer positions and sizes, which the constructor
	/// and NewPage_SizeChanged later adjust.
	/// </summary>
	private void InitializeComponent_1()
	{
		lstSystem = new NGalleryPanel();
		btnCancel = new NButton();
		btnCreate = new NButton();
		tabControl = new Control4();
		ntpSystem = new NTabPage();
		ntpCustom = new NTabPage();
		barCustom = new StyledToolbar();
		breadCrumb = new BreadCrumb();
		lstCustom = new NGalleryPanel();
		lstSystem.BeginInit();
		tabControl.SuspendLayout();
		ntpSystem.SuspendLayout();
		ntpCustom.SuspendLayout();
		lstCustom.BeginInit();
		SuspendLayout();

		// lstSystem
		lstSystem.Location = new Point(1, 1);
		lstSystem.Name = "lstSystem";
		lstSystem.ShadowInfo.Draw = false;
		lstSystem.Size = new Size(604, 484);
		lstSystem.TabIndex = 1;
		lstSystem.Text = "nGalleryPanel1";

		// btnCancel
		btnCancel.ImageAlign = ContentAlignment.MiddleLeft;
		btnCancel.Location = new Point(538, 551);
		btnCancel.Name = "btnCancel";
		btnCancel.Size = new Size(80, 23);
		btnCancel.TabIndex = 36;
		btnCancel.Text = "Cancel";

		// btnCreate
		btnCreate.Image = Resources._16_newProject;
		btnCreate.ImageAlign = ContentAlignment.MiddleLeft;
		btnCreate.Location = new Point(452, 551);
		btnCreate.Name = "btnCreate";
		btnCreate.Size = new Size(80, 23);
		btnCreate.TabIndex = 35;
		btnCreate.Text = "Create";

		// tabControl
		tabControl.CloseTabOnMiddleClick = false;
		tabControl.Controls.Add(ntpSystem);
		tabControl.Controls.Add(ntpCustom);
		tabControl.HasArrows = false;
		tabControl.Location = new Point(3, 24);
		tabControl.Name = "ntc";
		// The 29-pixel top padding matches the tab pages' top offset of 29.
		tabControl.Padding = new Padding(4, 29, 4, 4);
		tabControl.Selectable = true;
		tabControl.SelectedIndex = 0;
		tabControl.ShowFocusRect = false;
		tabControl.Size = new Size(615, 521);
		tabControl.TabCurveWidth = 0;
		tabControl.TabFitMode = TabFitMode.ByContent;
		tabControl.TabIndex = 37;

		// ntpSystem
		ntpSystem.Controls.Add(lstSystem);
		ntpSystem.Location = new Point(4, 29);
		ntpSystem.Name = "ntpSystem";
		ntpSystem.Size = new Size(607, 488);
		ntpSystem.TabIndex = 1;
		ntpSystem.Text = "System";

		// ntpCustom
		ntpCustom.Controls.Add(barCustom);
		ntpCustom.Controls.Add(breadCrumb);
		ntpCustom.Controls.Add(lstCustom);
		ntpCustom.Location = new Point(4, 29);
		ntpCustom.Name = "ntpCustom";
		ntpCustom.Size = new Size(607, 488);
		ntpCustom.TabIndex = 2;
		ntpCustom.Text = "Custom";

		// barCustom
		barCustom.HasGripper = false;
		barCustom.Location = new Point(584, 27);
		barCustom.Name = "barCustom";
		barCustom.Size = new Size(20, 20);
		barCustom.Text = "nToolbar1";

		// breadCrumb
		breadCrumb.BackColor = Color.White;
		breadCrumb.Location = new Point(1, 1);
		breadCrumb.Name = "breadCrumb";
		breadCrumb.Size = new Size(603, 22);
		breadCrumb.TabIndex = 39;

		// lstCustom
		lstCustom.Location = new Point(1, 55);
		lstCustom.Name = "lstCustom";
		lstCustom.ShadowInfo.Draw = false;
		lstCustom.Size = new Size(604, 430);
		lstCustom.TabIndex = 38;
		lstCustom.Text = "nGalleryPanel1";

		// NewPage
		AutoScaleDimensions = new SizeF(6f, 13f);
		AutoScaleMode = AutoScaleMode.Font;
		Controls.Add(tabControl);
		Controls.Add(btnCancel);
		Controls.Add(btnCreate);
		Name = "NewPage";
		// Replaced in the constructor by a size derived from the Cancel button's position.
		Size = new Size(1493, 636);

		// Each BeginInit and SuspendLayout above is closed here, after all children are added.
		lstSystem.EndInit();
		tabControl.ResumeLayout(false);
		ntpSystem.ResumeLayout(false);
		ntpCustom.ResumeLayout(false);
		ntpCustom.PerformLayout();
		lstCustom.EndInit();
		ResumeLayout(false);
	}
}

/*
 * Builds a settings panel with three stacked galleries: color themes, two built-in window layouts,
 * and user-saved ".layout" files from the app data directory, plus a small add/remove toolbar and
 * a skin selector for an external list control. The constructor creates and positions each gallery
 * under its header and wires the click handlers. IFlushable.Flush reloads the user files through
 * LoadLayoutFiles and re-stacks the controls only when the gallery heights no longer fit. Saving a
 * layout calls Flush itself so the new file shows at once; removing a layout deletes the file and
 * removes its gallery item directly.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Web;
using System.Windows.Forms;
using Nevron.GraphicsCore;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using PCSWMM.Properties;

public class Layout : UserControl, IFlushable
{
	private NGalleryPanel themeGallery;

	private NGalleryPanel defaultLayoutGallery;

	private NGalleryPanel userLayoutGallery;

	private StyledToolbar layoutToolbar;

	private NCommand addLayoutCommand;

	private NCommand removeLayoutCommand;

	/// <summary>
	/// Hex form of the palette's control-text color as it was when the gallery labels were last
	/// written; LoadLayoutFiles compares against it to detect a palette change.
	/// </summary>
	private string lastTextColor;

	/// <summary>
	/// Registry value name, under the "General" section, that stores the chosen skin's display
	/// name.
	/// </summary>
	private const string SkinKey = "Skin";

	private IContainer components;

	private Header headerDefault;

	private Header headerTheme;

	private Header headerUser;

	public Layout()
	{
		// Captured before any label is built, so it matches the color the labels start with.
		lastTextColor = AppHelpers.ColorToHex(NUIManager.Palette.ControlText);
		InitializeComponent();
		int themeItemWidth = AppHelpers.ScaleHorizontal(98);
		int width = AppHelpers.ScaleHorizontal(142);
		int themeItemHeight = AppHelpers.ScaleVertical(98);
		int height = AppHelpers.ScaleVertical(36);
		NGalleryItem nGalleryItem = null;
		Image[] images = new Image[6] { Resources.default72, Resources.blue72, Resources.olive72, Resources.gray72, Resources.aqua72, Resources.Windows8 };
		int x = headerTheme.Location.X;
		int top = headerTheme.Location.Y + headerTheme.Height + 6;
		themeGallery = Help.CreateGalleryPanel(x, top, headerTheme.Bounds.Right - x - 6, themeItemHeight);
		themeGallery.ItemLayout = GalleryPanelLayout.Grid;
		themeGallery.ItemSize = new NSize(themeItemWidth, themeItemHeight);
		for (int i = 0; i < AppConstants.WindowsVersionNames().Length; i++)
		{
			Backstage.AddGalleryItem(themeGallery, images[i], AppConstants.WindowsVersionNames()[i], AppConstants.DefaultColorSchemes[i]);
			// The item whose tag equals the current color scheme is remembered so it can start out
			// selected.
			if (themeGallery.Items[i].Label.Tag is ColorScheme && (ColorScheme)themeGallery.Items[i].Label.Tag == AppHelpers.colorScheme)
			{
				nGalleryItem = themeGallery.Items[i];
			}
			themeGallery.Items[i].Label.ContentAlign = ContentAlignment.MiddleCenter;
			themeGallery.Items[i].Label.TextAlign = ContentAlignment.MiddleCenter;
			themeGallery.Items[i].Label.ImageAlign = ContentAlignment.MiddleCenter;
			themeGallery.Items[i].Label.ImageTextRelation = ImageTextRelation.ImageOnTop;
			themeGallery.Items[i].Label.ImageTextSpacing = AppHelpers.ScaleHorizontal(18);
		}
		if (nGalleryItem == null)
		{
			// If no tag matches the current scheme, the second theme is selected instead.
			nGalleryItem = themeGallery.Items[1];
		}
		// Width is item count times item width plus 2; for example, 6 items 98 wide give 600
		// pixels. The three headers are then widened to match this width.
		themeGallery.Size = new Size(((System.Collections.CollectionBase)themeGallery.Items).Count * (themeGallery.ItemSize.Width + 2), themeItemHeight + 6);
		themeGallery.SelectionMode = GalleryPanelSelectionMode.SelectOnlyOne;
		themeGallery.DeselectAllButOne(nGalleryItem);
		nGalleryItem.Selected = true;
		themeGallery.ItemClick += themeGallery_ItemClick;
		Controls.Add(themeGallery);
		Header obj = headerTheme;
		headerUser.Width = (headerDefault.Width = themeGallery.Width);
		obj.Width = headerDefault.Width;
		// Each section is placed below the one above it with an 18-pixel gap, then its header's
		// height is added.
		top += themeGallery.Height + 18;
		headerDefault.Location = new Point(headerDefault.Location.X, top);
		top += headerDefault.Height;
		defaultLayoutGallery = Help.CreateGalleryPanel(x, top, themeGallery.Width, themeItemHeight);
		defaultLayoutGallery.ItemLayout = GalleryPanelLayout.Grid;
		defaultLayoutGallery.ItemSize = new NSize(width, themeItemHeight);
		// The tags 1 and 2 set here are what defaultLayoutGallery_ItemClick reads to pick the
		// layout.
		Backstage.AddGalleryItem(defaultLayoutGallery, Resources.default72, Localizer2.GetLocalizedString("2467"), 1);
		Backstage.AddGalleryItem(defaultLayoutGallery, Resources.dual139, Localizer2.GetLocalizedString("2468"), 2);
		for (int j = 0; j < ((System.Collections.CollectionBase)defaultLayoutGallery.Items).Count; j++)
		{
			defaultLayoutGallery.Items[j].Label.ContentAlign = ContentAlignment.MiddleCenter;
			defaultLayoutGallery.Items[j].Label.TextAlign = ContentAlignment.MiddleCenter;
			defaultLayoutGallery.Items[j].Label.ImageAlign = ContentAlignment.MiddleCenter;
			defaultLayoutGallery.Items[j].Label.ImageTextRelation = ImageTextRelation.ImageOnTop;
			defaultLayoutGallery.Items[j].Label.ImageTextSpacing = AppHelpers.ScaleHorizontal(18);
		}
		defaultLayoutGallery.Size = new Size(((System.Collections.CollectionBase)defaultLayoutGallery.Items).Count * (defaultLayoutGallery.ItemSize.Width + 2), themeItemHeight + 6);
		// No selection mode, so these items act as one-shot buttons rather than a persistent
		// choice.
		defaultLayoutGallery.SelectionMode = GalleryPanelSelectionMode.None;
		defaultLayoutGallery.ItemClick += defaultLayoutGallery_ItemClick;
		Controls.Add(defaultLayoutGallery);
		top += defaultLayoutGallery.Height + 18;
		headerUser.Location = new Point(headerUser.Location.X, top);
		top += headerUser.Height;
		layoutToolbar = new StyledToolbar();
		((NCommandParent)layoutToolbar).CommandLayout = CommandLayout.Horizontal;
		Controls.Add(layoutToolbar);
		addLayoutCommand = new NCommand();
		addLayoutCommand.Properties.Style = CommandStyle.ImageOnly;
		addLayoutCommand.Properties.ImageInfo.Image = Resources._16_addShape;
		addLayoutCommand.Properties.TooltipHeading = false;
		addLayoutCommand.Click += addLayoutCommand_Click;
		((NCommandParent)layoutToolbar).Commands.Add(addLayoutCommand);
		removeLayoutCommand = new NCommand();
		removeLayoutCommand.Properties.Style = CommandStyle.ImageOnly;
		removeLayoutCommand.Properties.ImageInfo.Image = Resources._16_remove;
		removeLayoutCommand.Properties.TooltipHeading = false;
		removeLayoutCommand.Click += removeLayoutCommand_Click;
		((NCommandParent)layoutToolbar).Commands.Add(removeLayoutCommand);
		userLayoutGallery = Help.CreateGalleryPanel(x, top, themeGallery.Width, height);
		userLayoutGallery.SelectionMode = GalleryPanelSelectionMode.SelectOnlyOne;
		// Items span the full gallery width, so user layouts show as a single column of rows.
		userLayoutGallery.ItemSize = new NSize(userLayoutGallery.Width, height);
		userLayoutGallery.MouseDoubleClick += userLayoutGallery_MouseDoubleClick;
		userLayoutGallery.ItemSelectionChanged += userLayoutGallery_ItemSelectionChanged;
		Controls.Add(userLayoutGallery);
		// Needs userLayoutGallery and headerUser already placed, because the toolbar is aligned to
		// both.
		PositionToolbar();
		layoutToolbar.BringToFront();
		ApplyLocalizedText();
	}

	/// <summary>
	/// Fills the skin list with a first entry from FormMain.InfoCaption() followed by each skin
	/// display name. It then selects the name stored in the registry, or that first entry if none
	/// is stored, and applies it. The selection handler is attached before ApplySkin runs.
	/// </summary>
	internal void ApplySkinMenu(ItemGridControl skinControl)
	{
		ListItem item = new ListItem(FormMain.InfoCaption());
		skinControl.items.AddItem(item);
		try
		{
			foreach (string key in GetSkinNames().Keys)
			{
				item = new ListItem(key);
				skinControl.items.AddItem(item);
			}
		}
		catch
		{
		}
		skinControl.ApplyText(AppHelpers.ReadRegistryString(null, "General", SkinKey, FormMain.InfoCaption()));
		skinControl.SelectedIndexChanged(SkinSelectionChanged);
		ApplySkin(((Control)skinControl).Text);
	}

	/// <summary>
	/// Maps each display name to the embedded skin resource name used by ApplySkin; both arrays
	/// must stay the same length and in the same order.
	/// </summary>
	private static Dictionary<string, string> GetSkinNames()
	{
		Dictionary<string, string> dictionary = new Dictionary<string, string>();
		string[] array = new string[5] { "Vista", "Office 2007 Black", "Office 2007 Blue", "Orange", "Mac OS" };
		string[] array2 = new string[5] { "Vista", "Office2007Black", "Office2007Blue", "Orange", "MacOS" };
		for (int i = 0; i < array2.Length; i++)
		{
			dictionary.Add(array[i], array2[i]);
		}
		return dictionary;
	}

	/// <summary>
	/// Index 0 is the InfoCaption entry, so choosing it, or a null sender, stores InfoCaption
	/// instead of a skin name.
	/// </summary>
	private void SkinSelectionChanged(object sender, EventArgs e)
	{
		string caption = FormMain.InfoCaption();
		ItemGridControl obj = sender as ItemGridControl;
		if (obj != null && obj.SelectedIndex() > 0)
		{
			caption = ((Control)obj).Text;
		}
		AppHelpers.WriteRegistryString(null, "General", SkinKey, caption);
		ApplySkin(caption);
	}

	/// <summary>
	/// Looks up the display name and loads the matching embedded skin from the Nevron skins
	/// assembly. An unknown name, a failed load, or any exception sets the skin to null.
	/// </summary>
	private void ApplySkin(string skinName)
	{
		try
		{
			Dictionary<string, string> dictionary = GetSkinNames();
			if (dictionary.ContainsKey(skinName))
			{
				// The lookup reuses skinName, so after this line it holds the resource name, not
				// the display name.
				dictionary.TryGetValue(skinName, out skinName);
				NSkinResource nSkinResource = new NSkinResource(SkinResourceType.EmbeddedResource, skinName);
				nSkinResource.AssemblyName = "Nevron.UI.WinForm.Skins";
				NSkin nSkin = new NSkin();
				if (nSkin.Load(nSkinResource))
				{
					NSkinManager.Instance.Skin = nSkin;
				}
				else
				{
					NSkinManager.Instance.Skin = null;
				}
			}
			else
			{
				NSkinManager.Instance.Skin = null;
			}
		}
		catch
		{
			NSkinManager.Instance.Skin = null;
		}
	}

	/// <summary>
	/// Rewrites every header, gallery label and toolbar text from the localizer. The theme labels
	/// use WindowsVersionNames directly instead of localizer ids.
	/// </summary>
	internal void ApplyLocalizedText()
	{
		headerTheme.Text = Localizer2.GetLocalizedString("2465");
		for (int i = 0; i < AppConstants.WindowsVersionNames().Length; i++)
		{
			themeGallery.Items[i].Label.Text = TaskDialog.WrapWithFont(AppConstants.WindowsVersionNames()[i]);
		}
		headerDefault.Text = Localizer2.GetLocalizedString("2466");
		defaultLayoutGallery.Items[0].Label.Text = TaskDialog.WrapWithFont(Localizer2.GetLocalizedString("2467"));
		defaultLayoutGallery.Items[1].Label.Text = TaskDialog.WrapWithFont(Localizer2.GetLocalizedString("2468"));
		headerUser.Text = Localizer2.GetLocalizedString("2469");
		addLayoutCommand.Properties.Text = Localizer2.GetLocalizedString("37");
		// Each tooltip is the command text in bold, a blank line, then a localized description.
		addLayoutCommand.Properties.TooltipText = $"<b>{addLayoutCommand.Properties.Text}</b><br/><br/>" + Localizer2.GetLocalizedString("2470");
		removeLayoutCommand.Properties.Text = Localizer2.GetLocalizedString("35");
		removeLayoutCommand.Properties.TooltipText = $"<b>{removeLayoutCommand.Properties.Text}</b><br/><br/>" + Localizer2.GetLocalizedString("2471");
	}

	void IFlushable.Flush()
	{
		LoadLayoutFiles();
		// Expected heights: the theme gallery is its item height plus 6. The user gallery is one
		// item height per file plus 3; for example, 3 files with 36-pixel items give 111.
		int themeHeight = themeGallery.ItemSize.Height + 6;
		int userHeight = userLayoutGallery.ItemSize.Height * ((System.Collections.CollectionBase)userLayoutGallery.Items).Count + 3;
		// The reposition pass is skipped only when the theme gallery's height equals its item
		// height plus 6 and the user gallery already has the height for the current file count.
		if (((Control)themeGallery).Height == themeHeight && userLayoutGallery.Height == userHeight)
		{
			return;
		}
		themeGallery.Height = (defaultLayoutGallery.Height = themeHeight);
		userLayoutGallery.Height = userHeight;
		// From here the sections are re-stacked with the same 18-pixel gaps as the constructor,
		// except that the theme gallery now sits directly at the header's bottom edge.
		themeHeight = headerTheme.Location.Y + headerTheme.Height;
		((Control)themeGallery).Location = new Point(((Control)themeGallery).Location.X, themeHeight);
		themeHeight += themeGallery.Height + 18;
		headerDefault.Location = new Point(headerDefault.Location.X, themeHeight);
		themeHeight += headerDefault.Height;
		((Control)defaultLayoutGallery).Location = new Point(((Control)defaultLayoutGallery).Location.X, themeHeight);
		themeHeight += defaultLayoutGallery.Height + 18;
		headerUser.Location = new Point(headerUser.Location.X, themeHeight);
		themeHeight += headerUser.Height;
		((Control)userLayoutGallery).Location = new Point(((Control)userLayoutGallery).Location.X, themeHeight);
		PositionToolbar();
	}

	/// <summary>
	/// Right-aligns the toolbar with the user gallery and puts its bottom 6 pixels above the user
	/// header's bottom. For example, a header at y 353 and 31 high has its bottom at 384, so a
	/// 24-high toolbar goes to y 354.
	/// </summary>
	private void PositionToolbar()
	{
		int toolbarY = headerUser.Bounds.Bottom - 6 - layoutToolbar.Height;
		layoutToolbar.Location = new Point(userLayoutGallery.Bounds.Right - layoutToolbar.Width, toolbarY);
	}

	/// <summary>
	/// Rebuilds the user gallery from the top-level "*.layout" files in the app data directory. A
	/// file is skipped when its base name is a key in FormMain.BuildFileIndexMap(). The item order
	/// comes from the sort below.
	/// </summary>
	protected void LoadLayoutFiles()
	{
		string[] files = Directory.GetFiles(AppHelpers.GetAppDataDirectory(), "*.layout", SearchOption.TopDirectoryOnly);
		// The palette is applied first, so the text color read next reflects the current theme.
		NUIManager.ApplyPalette(this);
		string text = AppHelpers.ColorToHex(NUIManager.Palette.ControlText);
		if (text != lastTextColor)
		{
			// The old and new hex colors go to ReplaceGalleryLabelText for all three galleries.
			// lastTextColor is updated only after all three, so each one gets the same old value.
			ProjectFile.ReplaceGalleryLabelText(defaultLayoutGallery, lastTextColor, text);
			ProjectFile.ReplaceGalleryLabelText(themeGallery, lastTextColor, text);
			ProjectFile.ReplaceGalleryLabelText(userLayoutGallery, lastTextColor, text);
			lastTextColor = text;
		}
		Dictionary<string, int> dictionary = FormMain.BuildFileIndexMap();
		List<string> list = new List<string>();
		for (int i = 0; i < files.Length; i++)
		{
			string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(files[i]);
			if (!dictionary.ContainsKey(fileNameWithoutExtension))
			{
				list.Add(files[i]);
			}
		}
		// Exchange sort by full path using string.CompareTo. Every file comes from the same
		// directory, so the order is effectively by file name.
		for (int j = 0; j < list.Count - 1; j++)
		{
			for (int k = j + 1; k < list.Count; k++)
			{
				if (list[j].CompareTo(list[k]) > 0)
				{
					string value = list[j];
					list[j] = list[k];
					list[k] = value;
				}
			}
		}
		((System.Collections.CollectionBase)userLayoutGallery.Items).Clear();
		for (int l = 0; l < list.Count; l++)
		{
			string label = Path.GetFileNameWithoutExtension(list[l]);
			// Encoded because labels are written as markup, so characters such as < or & in a file
			// name display as typed.
			label = HttpUtility.HtmlEncode(label);
			// The full path goes in the label tag, where the add, remove and double-click handlers
			// read it back.
			Backstage.AddGalleryItem(userLayoutGallery, null, TaskDialog.WrapWithFont(label), list[l]);
		}
		// Clearing and re-adding items may drop the selection, so the remove button state is
		// recalculated here.
		removeLayoutCommand.Enabled = userLayoutGallery.SelectedItems != null && userLayoutGallery.SelectedItems.Length != 0;
	}

	private void addLayoutCommand_Click(object sender, CommandEventArgs e)
	{
		FormInput formInput = null;
		try
		{
			FormMain formMain = AppContext.MainForm;
			// When method_0 on the realtime run manager returns true, help is shown and no layout
			// is saved.
			if (formMain.GetRealtimeRunManager().method_0())
			{
				formMain.GetRealtimeRunManager().ShowHelp();
				return;
			}
			Dictionary<string, int> dictionary = FormMain.BuildFileIndexMap();
			List<string> list = new List<string>();
			for (int i = 0; i < ((System.Collections.CollectionBase)userLayoutGallery.Items).Count; i++)
			{
				string item = (string)userLayoutGallery.Items[i].Label.Tag;
				list.Add(item);
			}
			List<string> list2 = new List<string>();
			for (int j = 0; j < list.Count; j++)
			{
				list2.Add(Path.GetFileNameWithoutExtension(list[j]));
			}
			formInput = new FormInput(formMain, Localizer2.GetLocalizedString("2472"), Localizer2.GetLocalizedString("2473"));
			// Existing layout names fill the combo box, so the user can pick one to overwrite.
			formInput.comboItems = list2;
			formInput.showCancel = true;
			formInput.useCombo = true;
			if (formInput.ShowDialog() != DialogResult.OK)
			{
				return;
			}
			string layoutName = formInput.ResultText;
			if (string.IsNullOrEmpty(layoutName))
			{
				FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("2474"), MessageBoxIcon.Hand);
				return;
			}
			layoutName = layoutName.Trim();
			// A name that is a key in the file index map is refused, which matches the names
			// LoadLayoutFiles excludes.
			if (dictionary.ContainsKey(layoutName))
			{
				FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("2475"), layoutName), MessageBoxIcon.Hand);
				return;
			}
			for (int k = 0; k < list.Count; k++)
			{
				// A name matching an existing layout, compared case-insensitively after trimming,
				// asks before overwriting; answering No cancels the save.
				if (AppHelpers.EqualsIgnoreCaseTrimmed(layoutName, Path.GetFileNameWithoutExtension(list[k])) && FormMessage.ShowTextWithKindAndIcon(string.Format(Localizer2.GetLocalizedString("2476"), layoutName), MessageButtons.YesNo, MessageBoxIcon.Question) == PCSWMM.Utility.DlgResult.No)
				{
					return;
				}
			}
			string layoutPath = AppHelpers.GetAppDataDirectory();
			// Adds a trailing backslash so the name is not joined straight onto the directory
			// name.
			if (!layoutPath.EndsWith("\\"))
			{
				layoutPath += "\\";
			}
			layoutPath = layoutPath + layoutName + ".layout";
			formMain.SaveLayoutState(layoutPath);
			((IFlushable)this).Flush();
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		finally
		{
			// The dialog is disposed in every exit path, including the early returns and errors.
			if (formInput != null)
			{
				((Form)formInput).Dispose();
			}
		}
	}

	private void removeLayoutCommand_Click(object sender, CommandEventArgs e)
	{
		try
		{
			// Acts only when exactly one item is selected and its tag holds a path string.
			if (userLayoutGallery.SelectedItems != null && userLayoutGallery.SelectedItems.Length == 1)
			{
				NGalleryItem nGalleryItem = userLayoutGallery.SelectedItems[0];
				if (nGalleryItem != null && nGalleryItem.Label != null && nGalleryItem.Label.Tag is string item)
				{
					// A file already gone is not an error; its gallery item is still removed.
					if (File.Exists(item))
					{
						File.Delete(item);
					}
					((System.Collections.CollectionBase)userLayoutGallery.Items).RemoveAt(nGalleryItem.Index);
					((Control)userLayoutGallery).Refresh();
				}
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	private void userLayoutGallery_ItemSelectionChanged(object sender, NGalleryItemSelectionChangedEventArgs e)
	{
		removeLayoutCommand.Enabled = userLayoutGallery.SelectedItems != null && userLayoutGallery.SelectedItems.Length != 0;
	}

	private void userLayoutGallery_MouseDoubleClick(object sender, MouseEventArgs e)
	{
		try
		{
			// Opens the selected layout file through the main form with the engine from GetEngine,
			// then refreshes the current view.
			if (userLayoutGallery.SelectedItems != null && userLayoutGallery.SelectedItems.Length == 1)
			{
				NGalleryItem nGalleryItem = userLayoutGallery.SelectedItems[0];
				if (nGalleryItem != null && nGalleryItem.Label != null && nGalleryItem.Label.Tag is string item)
				{
					FormMain formMain = AppContext.MainForm;
					formMain.ShowRightDock();
					ReportSection categorized = formMain.GetEngine();
					formMain.OpenProjectFile(item, categorized, true);
					formMain.RefreshCurrentView();
				}
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	private void defaultLayoutGallery_ItemClick(object sender, NGalleryItemEventArgs e)
	{
		NGalleryItem item = e.Item;
		if (item != null && item.Label != null && item.Label.Tag is int num)
		{
			// The item tagged 2 passes true and the item tagged 1 passes false.
			AppContext.MainForm.LayoutWindows(num == 2);
		}
	}

	private void themeGallery_ItemClick(object sender, NGalleryItemEventArgs e)
	{
		try
		{
			NGalleryItem item = e.Item;
			// After the scheme is applied, all views refresh and this panel takes the main form's
			// color_3 as its background. Then the file at the news path is deleted if it exists,
			// and Help.LoadLicense runs.
			if (item != null && item.Label != null && item.Label.Tag is ColorScheme colorScheme)
			{
				AppContext.MainForm.ApplyColorScheme(colorScheme);
				AppContext.MainForm.RefreshAllViews(true);
				BackColor = AppContext.MainForm.color_3;
				string path = Projects.GetNewsFilePath();
				if (File.Exists(path))
				{
					File.Delete(path);
				}
				Help.LoadLicense();
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// Designer setup for the three section headers. The constructor later moves headerDefault and
	/// headerUser and resizes all three, so only their X positions, fonts and colors take effect.
	/// </summary>
	private void InitializeComponent()
	{
		this.headerUser = new Header();
		this.headerDefault = new Header();
		this.headerTheme = new Header();
        this.SuspendLayout();
		this.headerUser.BackColor = System.Drawing.Color.Transparent;
		this.headerUser.Font = new System.Drawing.Font("Arial", 12f, System.Drawing.FontStyle.Bold);
		this.headerUser.ForeColor = System.Drawing.Color.FromArgb(98, 98, 98);
		this.headerUser.Location = new System.Drawing.Point(18, 353);
		this.headerUser.Margin = new System.Windows.Forms.Padding(5, 4, 5, 4);
		this.headerUser.Name = "headerUser";
		this.headerUser.Size = new System.Drawing.Size(378, 31);
		this.headerUser.TabIndex = 4;
		this.headerDefault.BackColor = System.Drawing.Color.Transparent;
		this.headerDefault.Font = new System.Drawing.Font("Arial", 12f, System.Drawing.FontStyle.Bold);
		this.headerDefault.ForeColor = System.Drawing.Color.FromArgb(98, 98, 98);
		this.headerDefault.Location = new System.Drawing.Point(18, 187);
		this.headerDefault.Margin = new System.Windows.Forms.Padding(5, 4, 5, 4);
		this.headerDefault.Name = "headerDefault";
		this.headerDefault.Size = new System.Drawing.Size(378, 31);
		this.headerDefault.TabIndex = 3;
		this.headerTheme.BackColor = System.Drawing.Color.Transparent;
		this.headerTheme.Font = new System.Drawing.Font("Arial", 12f, System.Drawing.FontStyle.Bold);
		this.headerTheme.ForeColor = System.Drawing.Color.FromArgb(98, 98, 98);
		this.headerTheme.Location = new System.Drawing.Point(18, 18);
		this.headerTheme.Margin = new System.Windows.Forms.Padding(5, 4, 5, 4);
		this.headerTheme.Name = "headerTheme";
		this.headerTheme.Size = new System.Drawing.Size(378, 31);
		this.headerTheme.TabIndex = 2;
		this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.Controls.Add(this.headerUser);
		this.Controls.Add(this.headerDefault);
		this.Controls.Add(this.headerTheme);
		this.Name = "Layout";
		this.Size = new System.Drawing.Size(1064, 537);
        this.ResumeLayout(false);
	}
}

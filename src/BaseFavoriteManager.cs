/*
 * Shows a popup list of saved favourites for an owning FavoriteControl and lets the user add,
 * rename, delete and pick one. The gallery items are rebuilt from the owner's item list in order,
 * so gallery index i and owner item i describe the same favourite, and every edit here updates
 * both lists and the owner's favorites map together. Each gallery item carries its BaseFavorite in
 * Label.Tag, which is how selection, rename and delete find the object behind a row.
 * UpdateCommandStates enables Delete for one or more selected rows, and Select and Rename for
 * exactly one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.Utility;

internal partial class BaseFavoriteManager : MyPopup, IViewHost
{
	/// <summary>
	/// Height of each gallery row in pixels. It is the divisor when Resize works out how many rows
	/// fit, so it must be set, and non-zero, before the first Resize.
	/// </summary>
	protected int RowHeight;

	protected ButtonStyle buttonStyle;

	private IFavoriteStore favoriteStore;

	/// <summary>
	/// Owner control that holds the favorites map and the item list kept index-aligned with
	/// galleryPanel.Items.
	/// </summary>
	internal FavoriteControl favoriteControl;

	protected GalleryDragPanel galleryPanel;

	protected NCommand RenameCommand;

	protected NCommand DeleteCommand;

	private IContainer managerComponents;

	protected StyledToolbar barCommands;

	protected NCommand AddCommand;

	protected NButton btnSelect;

	private NButton btnClose;

	/// <summary>
	/// Accessors for the host interface; SetCurrentSource only stores the store that GetStore later
	/// returns.
	/// </summary>
	public NGalleryPanel GetGallery()
	{
		return galleryPanel;
	}

	public int GetRowHeight()
	{
		return RowHeight;
	}

	public void SetRowHeight(int value)
	{
		RowHeight = value;
	}

	public ButtonStyle GetMode()
	{
		return buttonStyle;
	}

	public PopupListControl GetPanel()
	{
		return favoriteControl;
	}

	public IFavoriteStore GetStore()
	{
		return favoriteStore;
	}

	public void SetCurrentSource(IFavoriteStore store)
	{
		favoriteStore = store;
	}

	public BaseFavoriteManager(FavoriteControl owner)
	{
		// The order matters: InitializeManagerComponent creates the toolbar, AddCommand and
		// buttons that InitializeCommands and CreateGalleryPanel read. Resize is hooked only after
		// the gallery and RowHeight exist, because setting Height below raises Resize. With the
		// initial layout, Height becomes 316 + 23 + 9 = 348.
		favoriteControl = owner;
		SetStyle(ControlStyles.UserPaint, value: true);
		SetStyle(ControlStyles.AllPaintingInWmPaint, value: true);
		SetStyle(ControlStyles.OptimizedDoubleBuffer, value: true);
		UpdateStyles();
		InitializeManagerComponent();
		Title = null;
		FormMain.ApplyButtonTheme(this);
		InitializeCommands();
		CreateGalleryPanel();
		base.Resize += BaseFavoriteManager_Resize;
		btnSelect.Click += btnSelect_Click;
		btnClose.Click += btnClose_Click;
		NUIManager.ApplyPalette(this);
		base.BackColor = NUIManager.Palette.Control;
		base.Height = btnClose.Bounds.Bottom + 9;
		ApplyButtonLabels();
	}

	/// <summary>
	/// Sizes the popup to reach 9 pixels past the Close button on the right and bottom; Close
	/// applies the same size.
	/// </summary>
	internal virtual void ResizeToFitContent()
	{
		base.Size = new Size(btnClose.Bounds.Right + 9, btnClose.Bounds.Bottom + 9);
	}

	/// <summary>
	/// Runs last in the constructor and replaces the initial "Add" and "View" texts. An override
	/// runs before the derived constructor body does.
	/// </summary>
	protected virtual void ApplyButtonLabels()
	{
		btnSelect.Text = Localizer2.GetLocalizedString("1285");
		btnClose.Text = Localizer2.GetLocalizedString("168");
		AddCommand.Properties.Text = Localizer2.GetLocalizedString("37");
		DeleteCommand.Properties.Text = Localizer2.GetLocalizedString("35");
		RenameCommand.Properties.Text = Localizer2.GetLocalizedString("111");
	}

	private void CreateGalleryPanel()
	{
		galleryPanel = new GalleryDragPanel();
		base.Controls.Add(galleryPanel);
		// Starts under the toolbar (bottom 26 + 26 = 52) and stops 6 pixels above Close. With the
		// initial layout that is 329 - 6 = 323 wide and 316 - 6 - 52 = 258 high.
		galleryPanel.Location = new Point(6, barCommands.Bounds.Bottom);
		galleryPanel.Size = new Size(btnClose.Bounds.Right - 6, btnClose.Location.Y - 6 - galleryPanel.Location.Y);
		galleryPanel.SelectionMode = GalleryPanelSelectionMode.MultipleExtended;
		galleryPanel.ShadowInfo.Draw = false;
		galleryPanel.ShowFocusRect = false;
		galleryPanel.ItemLayout = GalleryPanelLayout.List;
		galleryPanel.FillInfo.Draw = false;
		galleryPanel.TabIndex = 1;
		galleryPanel.BackColor = AppContext.MainForm.color_3;
		galleryPanel.ItemSelectionChanged += galleryPanel_ItemSelectionChanged;
		galleryPanel.MouseDoubleClick += galleryPanel_MouseDoubleClick;
		RowHeight = AppHelpers.ScaleVertical(28);
	}

	private void InitializeCommands()
	{
		// AddCommand was already placed on barCommands by InitializeManagerComponent; Rename and
		// Delete are created here and appended after it.
		AddCommand.Properties.Style = CommandStyle.TextAndImage;
		AddCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_addShape;
		AddCommand.Properties.TooltipHeading = false;
		AddCommand.Click += AddCommand_Click;
		RenameCommand = new NCommand();
		RenameCommand.Properties.Style = CommandStyle.TextAndImage;
		RenameCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources.renameProject16;
		RenameCommand.Properties.TooltipHeading = false;
		RenameCommand.Click += RenameCommand_Click;
		barCommands.Commands.Add(RenameCommand);
		DeleteCommand = new NCommand();
		DeleteCommand.Properties.Style = CommandStyle.TextAndImage;
		DeleteCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_deleteShape;
		DeleteCommand.Properties.TooltipHeading = false;
		DeleteCommand.Click += DeleteCommand_Click;
		barCommands.Commands.Add(DeleteCommand);
		barCommands.TabStop = false;
	}

	private void BaseFavoriteManager_Resize(object sender, EventArgs e)
	{
		// Pins both buttons to the bottom-right corner, 9 pixels in. For a 446 x 418 popup, Close
		// lands at (362, 386) and Select at (281, 386).
		btnClose.Location = new Point(base.Width - 9 - btnClose.Width, base.Height - 9 - btnClose.Height);
		btnSelect.Location = new Point(btnClose.Location.X - 6 - btnSelect.Width, btnClose.Location.Y);
		galleryPanel.Width = btnClose.Bounds.Right - galleryPanel.Location.X;
		galleryPanel.Height = btnClose.Location.Y - 6 - galleryPanel.Location.Y;
		// When there are more items than fit, 18 pixels are kept back for the scrollbar. For
		// example, height 328 with RowHeight 28 gives 11 visible rows, so 12 items shrink the item
		// width from 429 to 411.
		int itemWidth = galleryPanel.Width - 2;
		int visibleRows = galleryPanel.Height / GetRowHeight();
		if (galleryPanel.Items.Count > visibleRows)
		{
			itemWidth -= 18;
		}
		galleryPanel.ItemSize = new Nevron.GraphicsCore.NSize(itemWidth, GetRowHeight());
		barCommands.Location = new Point(btnClose.Bounds.Right - barCommands.Width + 2, barCommands.Location.Y);
	}

	private void AddCommand_Click(object sender, CommandEventArgs e)
	{
		AddFavorite();
	}

	/// <summary>
	/// Shows an input dialog prefilled with the favourite's current name. It returns the entered
	/// text on OK, or null on any other result, and callers then do nothing.
	/// </summary>
	protected virtual string PromptForName(BaseFavorite favorite, bool isNew)
	{
		FormInput formInput = new FormInput(AppContext.MainForm, Title, Localizer2.GetLocalizedString("22"))
		{
			string_0 = favorite.Name,
			bool_1 = true,
			bool_2 = false
		};
		DialogResult dialogResult = formInput.ShowDialog();
		string enteredName = formInput.string_0;
		formInput.Dispose();
		if (dialogResult != DialogResult.OK)
		{
			return null;
		}
		return enteredName;
	}

	/// <summary>
	/// Takes the owner's active favourite and, if there is one and a name is entered, saves it
	/// under that name. Exceptions are shown in an error dialog rather than passed on.
	/// </summary>
	protected virtual void AddFavorite()
	{
		try
		{
			BaseFavorite baseFavorite = favoriteControl.GetActiveFavorite();
			if (baseFavorite != null)
			{
				string text = PromptForName(baseFavorite, isNew: true);
				if (text != null)
				{
					SaveFavorite(baseFavorite, text);
				}
			}
		}
		catch (Exception e)
		{
			AppHelpers.ShowErrorDialog(e, null);
		}
	}

	/// <summary>
	/// Returns false without changes if the favourite does not allow the name, or if the user
	/// declines to overwrite. When the name already exists and the overwrite goes ahead, the old
	/// entry is removed and handed to ReplaceFavorite before the new one is added. The gallery is
	/// updated even when the owner has no favorites map.
	/// </summary>
	internal bool SaveFavorite(BaseFavorite favorite, string name)
	{
		if (!favorite.AllowsGroup(name))
		{
			return false;
		}
		favorite.Name = name;
		if (favoriteControl.favorites != null)
		{
			if (favoriteControl.favorites.ContainsKey(name))
			{
				// The overwrite question is skipped for ImportLayersControl, PushFavoriteControl and
				// AreaWeightingFavoriteControl, so for those owners an existing favourite of the same
				// name is replaced without asking.
				if (!(favoriteControl is ImportLayersControl) && !(favoriteControl is PushFavoriteControl) && !(favoriteControl is AreaWeightingFavoriteControl) && FormMessage.ShowTextWithKindCaption(string.Format(Localizer2.GetLocalizedString("1302"), name), Title, MessageButtons.YesNo, MessageBoxIcon.Question) != DlgResult.Yes)
				{
					return false;
				}
				favoriteControl.favorites.Remove(name);
				favoriteControl.ReplaceFavorite(favorite);
			}
			favoriteControl.favorites.Add(favorite.Name, favorite);
		}
		AddOrUpdateItem(favorite);
		favoriteControl.InitializeControls();
		return true;
	}

	/// <summary>
	/// Works only when exactly one row is selected; otherwise it just disables Rename.
	/// </summary>
	private void RenameCommand_Click(object sender, CommandEventArgs e)
	{
		RenameSelectedFavorite();
	}

	internal virtual void RenameSelectedFavorite()
	{
		try
		{
			if (galleryPanel.SelectedItems != null && galleryPanel.SelectedItems.Length == 1)
			{
				BaseFavorite baseFavorite = (BaseFavorite)galleryPanel.SelectedItems[0].Label.Tag;
				string text = PromptForName(baseFavorite, isNew: false);
				if (text != null)
				{
					ApplyRename(baseFavorite, text);
				}
			}
			else
			{
				RenameCommand.Enabled = false;
			}
		}
		catch (Exception e)
		{
			AppHelpers.ShowErrorDialog(e, null);
		}
	}

	/// <summary>
	/// Does nothing if the new name is empty, equals the current name ignoring case and surrounding
	/// spaces, or is not allowed. Any other favourite already holding the new name is dropped
	/// first, so the Add below never meets the same key twice.
	/// </summary>
	internal void ApplyRename(BaseFavorite favorite, string name)
	{
		if (string.IsNullOrEmpty(name) || AppHelpers.EqualsIgnoreCaseTrimmed(name, favorite.Name) || !favorite.AllowsGroup(name))
		{
			return;
		}
		if (favoriteControl.favorites != null)
		{
			if (favoriteControl.favorites.ContainsKey(name))
			{
				favoriteControl.favorites.Remove(name);
			}
			favoriteControl.favorites.Remove(favorite.Name);
			favoriteControl.favorites.Add(name, favorite);
		}
		favorite.Rename(name);
		favoriteControl.InitializeControls();
		favoriteControl.RefreshFavorites();
		// Close rebuilds every gallery item from the owner, so the renamed favourite is then found
		// again by exact name and reselected.
		Close();
		int i;
		for (i = 0; i < galleryPanel.Items.Count && !(((BaseFavorite)galleryPanel.Items[i].Label.Tag).Name == name); i++)
		{
		}
		if (i != galleryPanel.Items.Count)
		{
			galleryPanel.Items[i].Selected = true;
		}
	}

	private void DeleteCommand_Click(object sender, CommandEventArgs e)
	{
		DeleteSelectedFavorites();
	}

	/// <summary>
	/// Walks backwards so that RemoveAt does not shift the indices of rows not yet visited. The
	/// same index is removed from the owner's items, which relies on the two lists being aligned.
	/// Owner controls are reinitialised only if at least one favourite was actually removed from
	/// the map.
	/// </summary>
	internal virtual void DeleteSelectedFavorites()
	{
		try
		{
			bool flag = false;
			for (int num = galleryPanel.Items.Count - 1; num >= 0; num--)
			{
				if (!galleryPanel.Items[num].Selected)
				{
					continue;
				}
				BaseFavorite baseFavorite = (BaseFavorite)galleryPanel.Items[num].Label.Tag;
				if (favoriteControl.favorites != null && favoriteControl.favorites.ContainsKey(baseFavorite.Name))
				{
					favoriteControl.favorites.Remove(baseFavorite.Name);
					baseFavorite.OnLoaded();
					flag = true;
				}
				galleryPanel.Items.RemoveAt(num);
				favoriteControl.items.RemoveAt(num);
			}
			favoriteControl.SelectedIndex(-1);
			// Once the owner's list is empty, its caption reverts to the title.
			if (favoriteControl.items.method_2() == 0)
			{
				favoriteControl.Caption(favoriteControl.GetTitle());
				favoriteControl.Refresh();
			}
			if (flag)
			{
				favoriteControl.InitializeControls();
			}
		}
		catch (Exception e)
		{
			AppHelpers.ShowErrorDialog(e, null);
		}
	}

	/// <summary>
	/// Mirrors the owner's selected index into the gallery; an index of -1 or out of range clears
	/// the gallery selection.
	/// </summary>
	internal void SyncSelectionFromOwner()
	{
		if (favoriteControl != null && favoriteControl.SelectedIndex() >= 0 && favoriteControl.SelectedIndex() < galleryPanel.Items.Count)
		{
			galleryPanel.Items[favoriteControl.SelectedIndex()].Selected = true;
		}
		else
		{
			galleryPanel.DeselectAll();
		}
	}

	/// <summary>
	/// Discards all gallery items and recreates them from GetFavoriteList in order, then resizes
	/// and refreshes command states.
	/// </summary>
	public void Close()
	{
		List<BaseFavorite> list = GetFavoriteList();
		galleryPanel.Items.Clear();
		for (int i = 0; i < list.Count; i++)
		{
			CreateGalleryItem(list[i], out var item);
			galleryPanel.Items.Add(item);
		}
		base.Size = new Size(btnClose.Bounds.Right + 9, btnClose.Bounds.Bottom + 9);
		UpdateCommandStates();
	}

	/// <summary>
	/// Reads each owner item's Value as a BaseFavorite in list order and returns an empty list when
	/// there is no owner. Overrides must keep that order, or index-based deletes and updates affect
	/// the wrong row.
	/// </summary>
	protected virtual List<BaseFavorite> GetFavoriteList()
	{
		List<BaseFavorite> list = new List<BaseFavorite>();
		if (favoriteControl != null)
		{
			for (int i = 0; i < favoriteControl.items.method_2(); i++)
			{
				BaseFavorite item = (BaseFavorite)favoriteControl.items.method_10(i).Value;
				list.Add(item);
			}
		}
		return list;
	}

	/// <summary>
	/// The favourite is stored in Label.Tag; every selection handler casts it back from there.
	/// </summary>
	private void CreateGalleryItem(BaseFavorite favorite, out NGalleryItem item)
	{
		item = new TableGalleryItem();
		NLabelElement label = item.Label;
		SetItemText(item, favorite);
		label.ContentAlign = ContentAlignment.MiddleCenter;
		label.TreatAsOneEntity = false;
		label.ImageAlign = ContentAlignment.MiddleLeft;
		label.TextAlign = ContentAlignment.MiddleLeft;
		label.Tag = favorite;
	}

	protected void SetItemText(NGalleryItem item, BaseFavorite favorite)
	{
		item.Label.Text = FormatItemText(favorite);
	}

	/// <summary>
	/// Name and details are cut with an ellipsis to the gallery width less 2 pixels, then
	/// HTML-encoded. The cut is therefore measured on the visible text, not on escaped entities.
	/// Details are only processed when present.
	/// </summary>
	private string FormatItemText(BaseFavorite favorite)
	{
		int maxWidth = galleryPanel.Width - 2;
		Graphics graphics = Graphics.FromHwnd(base.Handle);
		string text = favorite.GetDisplayName();
		text = System.Web.HttpUtility.HtmlEncode(AppHelpers.TruncateWithEllipsis(text, maxWidth, galleryPanel.Font));
		string details = favorite.GetDetails();
		if (!string.IsNullOrEmpty(details))
		{
			details = System.Web.HttpUtility.HtmlEncode(AppHelpers.TruncateWithEllipsis(details, maxWidth, galleryPanel.Font));
		}
		return toolsBrowser.FormatToolLabel(text, details);
	}

	/// <summary>
	/// Replaces the favourite at index in both the gallery and the owner's items, then selects that
	/// row.
	/// </summary>
	private void UpdateItem(int index, BaseFavorite favorite)
	{
		NLabelElement label = galleryPanel.Items[index].Label;
		label.Text = FormatItemText(favorite);
		label.Tag = favorite;
		favoriteControl.items.method_10(index).Value = favorite;
		galleryPanel.Refresh();
		galleryPanel.Items[index].Selected = true;
	}

	/// <summary>
	/// Matches an existing row by name, ignoring case and surrounding spaces. On no match, it
	/// appends to both lists, selects the new row and switches the owner's caption to its subtitle.
	/// On a match it updates that row in place.
	/// </summary>
	private void AddOrUpdateItem(BaseFavorite favorite)
	{
		int i;
		for (i = 0; i < galleryPanel.Items.Count && !AppHelpers.EqualsIgnoreCaseTrimmed(((BaseFavorite)galleryPanel.Items[i].Label.Tag).Name, favorite.Name); i++)
		{
		}
		if (i == galleryPanel.Items.Count)
		{
			CreateGalleryItem(favorite, out var item);
			galleryPanel.Items.Add(item);
			ListItem listItem = new ListItem(favorite);
			listItem.SetText(favorite.GetDisplayName());
			favoriteControl.items.AddItem(listItem);
			item.Selected = true;
			favoriteControl.Caption(favoriteControl.GetSubtitle());
			favoriteControl.Refresh();
		}
		else
		{
			UpdateItem(i, favorite);
		}
	}

	/// <summary>
	/// Needs exactly one selected row. It shows the favourite's name on the owner, closes the
	/// hosted popup with true, and then calls the OnFavoriteSelected hook. Double-click takes the
	/// same path.
	/// </summary>
	private void btnSelect_Click(object sender, EventArgs e)
	{
		NGalleryItem[] selectedItems = galleryPanel.SelectedItems;
		try
		{
			if (selectedItems != null && selectedItems.Length == 1)
			{
				BaseFavorite baseFavorite = (BaseFavorite)selectedItems[0].Label.Tag;
				if (favoriteControl != null)
				{
					favoriteControl.DisplayText(baseFavorite.GetDisplayName());
					favoriteControl.CloseHostedPopup(true);
				}
				OnFavoriteSelected(baseFavorite);
			}
			else
			{
				btnSelect.Enabled = false;
			}
		}
		catch (Exception e2)
		{
			AppHelpers.ShowErrorDialog(e2, null);
		}
	}

	internal virtual void OnFavoriteSelected(BaseFavorite favorite)
	{
	}

	/// <summary>
	/// Without an owner the popup closes itself; otherwise the owner closes it with false.
	/// </summary>
	private void btnClose_Click(object sender, EventArgs e)
	{
		if (favoriteControl == null)
		{
			ClosePopup();
		}
		else
		{
			favoriteControl.CloseHostedPopup(false);
		}
	}

	private void galleryPanel_MouseDoubleClick(object sender, MouseEventArgs e)
	{
		btnSelect_Click(null, null);
	}

	private void galleryPanel_ItemSelectionChanged(object sender, NGalleryItemSelectionChangedEventArgs e)
	{
		UpdateCommandStates();
	}

	protected override bool ProcessKeyPreview(ref Message msg)
	{
		// A key-down message (256, WM_KEYDOWN) for key code 65 (A) with only Ctrl held selects
		// every gallery row. The message is still passed on to the base class.
		if ((int)msg.WParam == 65 && msg.Msg == 256 && ModifierKeys == Keys.Control)
		{
			for (int i = 0; i < galleryPanel.Items.Count; i++)
			{
				galleryPanel.Items[i].Selected = true;
			}
		}
		return base.ProcessKeyPreview(ref msg);
	}

	internal bool IsCloseButtonActive()
	{
		return base.ActiveControl == btnClose;
	}

	protected virtual void UpdateCommandStates()
	{
		// Select and Rename share one value, enabled only for a single selection; Delete accepts
		// any non-empty selection.
		DeleteCommand.Enabled = galleryPanel.SelectedItems != null && galleryPanel.SelectedItems.Length != 0;
		btnSelect.Enabled = (RenameCommand.Enabled = galleryPanel.SelectedItems != null && galleryPanel.SelectedItems.Length == 1);
	}

	internal bool IsAddCommandEnabled()
	{
		return AddCommand.Enabled;
	}

	internal void SetAddCommandEnabled(bool enabled)
	{
		AddCommand.Enabled = enabled;
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && managerComponents != null)
		{
			managerComponents.Dispose();
		}
		base.Dispose(disposing);
	}

	private void InitializeManagerComponent()
	{
		barCommands = new StyledToolbar();
		AddCommand = new Nevron.UI.WinForm.Controls.NCommand();
		btnSelect = new Nevron.UI.WinForm.Controls.NButton();
		btnClose = new Nevron.UI.WinForm.Controls.NButton();
		// Lays out the toolbar and buttons at fixed positions that later layout code reads. The
		// SetChildIndex calls each move a control to the front, so barCommands ends up topmost.
		SuspendLayout();
		barCommands.BackgroundType = Nevron.UI.WinForm.Controls.BackgroundType.None;
		barCommands.Commands.AddRange(new Nevron.UI.WinForm.Controls.NCommand[1] { AddCommand });
		barCommands.HasGripper = false;
		barCommands.Location = new System.Drawing.Point(3, 26);
		barCommands.Name = "barCommands";
		barCommands.Size = new System.Drawing.Size(26, 26);
		barCommands.Text = "nToolbar1";
		AddCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._32_newProject;
		AddCommand.Properties.Style = Nevron.UI.WinForm.Controls.CommandStyle.TextAndImage;
		AddCommand.Properties.Text = "Add";
		btnSelect.Location = new System.Drawing.Point(173, 316);
		btnSelect.Name = "btnSelect";
		btnSelect.Size = new System.Drawing.Size(75, 23);
		btnSelect.TabIndex = 6;
		btnSelect.Text = "View";
		btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		btnClose.Location = new System.Drawing.Point(254, 316);
		btnClose.Name = "btnClose";
		btnClose.Size = new System.Drawing.Size(75, 23);
		btnClose.TabIndex = 7;
		btnClose.Text = "&Close";
		btnClose.UseVisualStyleBackColor = false;
		AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		Controls.Add(barCommands);
		Controls.Add(btnSelect);
		Controls.Add(btnClose);
		Name = "BaseFavoriteManager";
		Size = new System.Drawing.Size(446, 418);
		Controls.SetChildIndex(btnClose, 0);
		Controls.SetChildIndex(btnSelect, 0);
		Controls.SetChildIndex(barCommands, 0);
		ResumeLayout(false);
		PerformLayout();
	}
}

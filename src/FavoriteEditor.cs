/*
 * Provides a popup for editing one or more favorites: their name, group and share flag. The
 * constructor lays out the controls and hides the links list, group row or share box depending on
 * the host's mode and store. On load, FillLists fills the name and group combos from the host
 * panel's items and preselects values shared by every edited favorite. Save either runs
 * SaveFavorite, which validates and writes back through the host's store, or only records the
 * trimmed name. An OK close of the popup records the name the same way.
 */
using Nevron.UI.WinForm.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using PCSWMM;
using PCSWMM.User_Controls;
public class FavoriteEditor : MyPopup
{
	private NButton btnClose;

	private ThemedListBox lstLinks;

	private Label lblName;

	private NButton btnSave;

	private Label lblLinks;

	private Label lblGroup;

	private NCheckBox chkShare;

	private FormMain formMain;

	private IViewHost viewHost;

	/// <summary>
	/// Favorites being edited. One entry means single mode, where the name is editable and
	/// validated. More than one means batch mode, where only the group and share flag are applied.
	/// </summary>
	private List<BaseFavorite> favorites;

	private bool isNew;

	/// <summary>
	/// Set on load only when exactly one favorite is edited. It is passed to the store's Save so
	/// the store can compare the old and new names; in batch mode it stays null.
	/// </summary>
	private string originalName;

	/// <summary>
	/// Trimmed name captured by OnEnterPressed; callers read it through GetEnteredName after the
	/// popup closes.
	/// </summary>
	private string enteredName;

	private ComboBoxWithDefaultText cboName;

	private ComboBoxWithDefaultText cboGroup;

	private IContainer componentContainer;

	internal string GetEnteredName()
	{
		return enteredName;
	}

	private void SetEnteredName(string value)
	{
		enteredName = value;
	}

	/// <summary>
	/// createNew picks the title and the Save caption. saveOnClick picks whether Save runs
	/// SaveFavorite or only captures the name and closes.
	/// </summary>
	public FavoriteEditor(IViewHost host, List<BaseFavorite> favoriteList, bool createNew, bool saveOnClick = true)
	{
		favorites = favoriteList;
		viewHost = host;
		isNew = createNew;
		formMain = AppContext.MainForm;
		InitializeComponent_1();
		btnClose.Text = Localizer2.GetLocalizedString("168");
		lblName.Text = Localizer2.GetLocalizedString("22");
		btnSave.Text = Localizer2.GetLocalizedString("6314");
		lblLinks.Text = Localizer2.GetLocalizedString("7792");
		lblGroup.Text = Localizer2.GetLocalizedString("904") + AppConstants.ColonSeparator();
		FormMain.ApplyButtonTheme(this);
		// The combos are built here, after InitializeComponent_1, so they can be placed just below
		// their labels.
		cboName = new ComboBoxWithDefaultText();
		cboGroup = new ComboBoxWithDefaultText();
		cboName.DefaultText = null;
		cboName.Editable = true;
		cboName.ListProperties.DataSource = null;
		cboName.Location = new System.Drawing.Point(lblName.Location.X, lblName.Bounds.Bottom + 6);
		cboName.Size = AppHelpers.ScaleDimensions(264, 22);
		cboName.TabIndex = 1;
		cboGroup.Editable = true;
		cboGroup.ListProperties.DataSource = null;
		cboGroup.Location = new System.Drawing.Point(lblGroup.Location.X, lblGroup.Bounds.Bottom + 6);
		cboGroup.Size = cboName.Size;
		cboGroup.TabIndex = 2;
		cboGroup.DefaultText = Localizer2.GetLocalizedString("4332");
		Controls.Add(cboGroup);
		Controls.Add(cboName);
		chkShare.Text = Localizer2.GetLocalizedString("7793");
		Load += FavoriteEditor_Load;
		if (createNew)
		{
			Title = host.GetStore().GetName();
		}
		else
		{
			Title = host.GetStore().GetPath();
			btnSave.Text = Localizer2.GetLocalizedString("1163");
		}
		// Vertical position where the buttons go; it depends on which controls stay visible.
		int top;
		// The links list appears only in profile mode with a single favorite, whose entry is cast
		// to TProfileFavorite to read its links.
		if (host.GetMode() == ButtonStyle.profile && favoriteList.Count == 1)
		{
			string[] links = ((TProfileFavorite)(object)favoriteList[0]).GetLinks();
			if (links != null)
			{
				ThemedListBox listBox = lstLinks;
				object[] items = links;
				listBox.AddItems(items);
			}
			top = lstLinks.Bounds.Bottom;
		}
		else
		{
			top = chkShare.Bounds.Bottom + 2;
			lstLinks.Visible = false;
			lblLinks.Visible = false;
		}
		// The share box is shown only when the store's IsEmpty returns true.
		chkShare.Visible = host.GetStore().IsEmpty();
		if (!host.GetStore().IsValid())
		{
			Label label = lblGroup;
			bool flag = (cboGroup.Visible = false);
			label.Visible = flag;
			// With the group row hidden and neither the share box nor the links list visible, the
			// buttons move up under the name combo.
			if (!chkShare.Visible && !(host.GetMode() == ButtonStyle.profile && favoriteList.Count == 1))
			{
				top = cboName.Bounds.Bottom + 2;
			}
		}
		top += 6;
		btnClose.Location = new System.Drawing.Point(btnClose.Location.X, top);
		btnClose.Click += btnClose_Click;
		btnSave.Location = new System.Drawing.Point(btnSave.Location.X, top);
		if (saveOnClick)
		{
			btnSave.Click += btnSave_Click;
		}
		else
		{
			btnSave.Click += btnSave_Click_1;
		}
		// Form height is the button row plus a margin; for example, top 150 and button height 23
		// give 150 + 23 + 9 = 182.
		top = top + btnClose.Height + 9;
		Size = new System.Drawing.Size(btnClose.Bounds.Right + 9, top);
		AppHelpers.ResizeCheckAndRadioButtons(this);
		// Both combos are stretched to end at the Close button's right edge.
		cboGroup.Width = (cboName.Width = btnClose.Bounds.Right - cboGroup.Location.X);
	}

	/// <summary>
	/// Hooks the popup's Closing event so that an OK close records the name just as pressing Enter
	/// does.
	/// </summary>
	public override void SetPopup(NPopup npopup)
	{
		PopupClosingContext context = new PopupClosingContext();
		context.popup = npopup;
		context.editor = this;
		base.SetPopup(context.popup);
		context.popup.Closing += context.HandleClosing;
	}

	protected override void OnEnterPressed()
	{
		base.OnEnterPressed();
		SetEnteredName(cboName.Text.Trim());
	}

	private void FavoriteEditor_Load(object sender, EventArgs e)
	{
		// In single mode the current name is selected so typing replaces it, and originalName is
		// kept for the store's Save check. In batch mode the name box is disabled and shows a
		// placeholder.
		FillLists();
		if (favorites.Count == 1)
		{
			cboName.Text = favorites[0].Name;
			originalName = cboName.Text;
			cboName.Focus();
			cboName.EditControl.SelectAll();
		}
		else
		{
			cboName.Enabled = false;
			cboGroup.Focus();
			cboName.DefaultText = Localizer2.GetLocalizedString("7800");
		}
		BackColor = NUIManager.Palette.Control;
		NUIManager.ApplyPalette(this);
		Refresh();
		cboGroup.Refresh();
	}

	/// <summary>
	/// Collects the names of all BaseFavorite items on the host panel for cboName, and their
	/// distinct groups for cboGroup. Groups are compared ignoring case, and the help caption group
	/// is left out. Only the dictionary keys are used.
	/// </summary>
	private void FillLists()
	{
		int index = 0;
		List<string> names = new List<string>();
		Dictionary<string, int> groupFirstIndex = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
		for (index = 0; index < viewHost.GetPanel().items.method_2(); index++)
		{
			BaseFavorite fav = viewHost.GetPanel().items.method_10(index).object_0 as BaseFavorite;
			if (fav != null)
			{
				names.Add(fav.Name);
				if (fav != null)
				{
					List<string> groups = fav.Group.Groups;
					for (int i = 0; i < groups.Count; i++)
					{
						if (groups[i] != FormMain.HelpCaption() && !groupFirstIndex.ContainsKey(groups[i]))
						{
							groupFirstIndex.Add(groups[i], index);
						}
					}
				}
			}
		}
		NListBoxItem[] items = new NListBoxItem[names.Count];
		index = 0;
		while (index < items.Length)
		{
			items[index] = new NListBoxItem(names[index]);
			index++;
		}
		ComboBoxWithDefaultText nameCombo = cboName;
		nameCombo.Items.AddRange(items);
		if (groupFirstIndex.Count > 0)
		{
			foreach (string key in groupFirstIndex.Keys)
			{
				cboGroup.Items.Add(key);
			}
			// Preselects a group only if every edited favorite has the same GroupString; for
			// example, "A", "A", "B" sets the value to null so nothing is chosen.
			if (favorites.Count > 0)
			{
				string empty = favorites[0].Group.GroupString;
				index = 1;
				while (index < favorites.Count)
				{
					if (favorites[index].Group.GroupString != empty)
					{
						empty = null;
						break;
					}
					index++;
				}
				if (empty != FormMain.HelpCaption())
				{
					cboGroup.SelectMatchingItem(empty);
				}
				// If no list item was selected, the common group string is written straight into
				// the text.
				if (string.IsNullOrEmpty(cboGroup.Text))
				{
					cboGroup.Text = empty;
				}
			}
		}
		// The share box turns indeterminate when the favorites differ; otherwise it shows their
		// shared value.
		if (favorites.Count <= 0)
		{
			return;
		}
		bool isShared = favorites[0].IsShared;
		index = 1;
		while (index < favorites.Count)
		{
			if (favorites[index].IsShared != isShared)
			{
				break;
			}
			index++;
		}
		if (index < favorites.Count)
		{
			chkShare.CheckState = CheckState.Indeterminate;
		}
		else
		{
			chkShare.Checked = isShared;
		}
	}

	private void btnSave_Click(object sender, EventArgs e)
	{
		SaveFavorite();
	}

	/// <summary>
	/// The list collects favorites whose share flag changed. The finally block hands them to
	/// SharedFavoriteManager even after an early return or an exception, unless the store is
	/// formMain.MapPanel.
	/// </summary>
	internal void SaveFavorite()
	{
		List<BaseFavorite> list = new List<BaseFavorite>();
		try
		{
			string groupName = cboGroup.Text;
			if (!string.IsNullOrEmpty(groupName))
			{
				groupName = groupName.Trim();
				// A group equal to the help caption is rejected with a message, matching its
				// exclusion from the group list in FillLists.
				if (AppHelpers.EqualsIgnoreCaseTrimmed(groupName, FormMain.HelpCaption()))
				{
					FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("7801"), groupName), MessageBoxIcon.Hand);
					cboGroup.Focus();
					return;
				}
				// Tabs become spaces before the text is passed to SetGroupsFromText.
				if (groupName.IndexOf('\t') >= 0)
				{
					groupName = groupName.Replace('\t', ' ');
				}
			}
			string name = cboName.Text.Trim();
			if (favorites.Count == 1)
			{
				// ValidateName reassigns name and shows its own message; returning leaves the
				// popup open for correction.
				if (!ValidateName(out name))
				{
					return;
				}
				BaseFavorite baseFavorite = favorites[0];
				baseFavorite.Name = name;
				if (baseFavorite.IsShared != chkShare.Checked)
				{
					baseFavorite.IsShared = chkShare.Checked;
					list.Add(baseFavorite);
				}
				baseFavorite.Group.SetGroupsFromText(groupName);
				// New favorites get the licensee as creator, and Created and LastViewed share a
				// single DateTime.Now value.
				if (isNew)
				{
					baseFavorite.CreateBy = BaseFavorite.Licensee;
					baseFavorite.Created = (baseFavorite.LastViewed = DateTime.Now);
				}
				// If TryAdd fails, the method stops before the rename, delete and close calls.
				if (!viewHost.GetStore().TryAdd(baseFavorite))
				{
					return;
				}
			}
			else
			{
				for (int i = 0; i < favorites.Count; i++)
				{
					favorites[i].Group.SetGroupsFromText(groupName);
					// Indeterminate state leaves each favorite's share flag as it was.
					if (chkShare.CheckState != CheckState.Indeterminate && favorites[i].IsShared != chkShare.Checked)
					{
						favorites[i].IsShared = chkShare.Checked;
						list.Add(favorites[i]);
					}
				}
			}
			// In batch mode name is the trimmed text of the disabled name combo.
			viewHost.GetStore().Rename(name);
			viewHost.GetStore().Delete(groupName);
			viewHost.Close();
			formMain.RefreshStatusSafe(false);
			ClosePopup();
		}
		catch (Exception exception)
		{
			AppHelpers.ShowErrorDialog(exception, null);
		}
		finally
		{
			if (list.Count > 0 && (object)viewHost.GetStore() != (object)formMain.MapPanel)
			{
				SharedFavoriteManager.Instance().ToggleSharedList(list);
			}
		}
	}

	/// <summary>
	/// Checks in this order: empty, '=', ';', apostrophe, invalid file-name characters, and then
	/// the store's Save. The first failure shows a message and returns false. Save runs last, so it
	/// is reached only by names that pass every character check.
	/// </summary>
	private bool ValidateName(out string name)
	{
		name = cboName.Text.Trim();
		if (string.IsNullOrEmpty(name))
		{
			FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("6316"), MessageBoxIcon.Hand);
			cboName.Focus();
			return false;
		}
		if (name.IndexOf('=') >= 0)
		{
			FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("1659"), MessageBoxIcon.Hand);
			return false;
		}
		if (name.IndexOf(';') >= 0)
		{
			FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("1660"), MessageBoxIcon.Hand);
			return false;
		}
		if (name.IndexOf('\'') >= 0)
		{
			FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("7803"), MessageBoxIcon.Hand);
			return false;
		}
		if (AppHelpers.HasInvalidFileNameChars(name))
		{
			// The format string comes from KeyStore.ThirdKey, with the rejected name inserted.
			FormMessage.ShowTextWithIcon(string.Format(KeyStore.ThirdKey, name), MessageBoxIcon.Hand);
			return false;
		}
		if (!viewHost.GetStore().Save(originalName, name, isNew))
		{
			cboName.Focus();
			return false;
		}
		return true;
	}

	private void btnClose_Click(object sender, EventArgs e)
	{
		ClosePopup();
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && componentContainer != null)
		{
			componentContainer.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// Designer layout. The constructor later overrides button positions, the form size and the
	/// label texts.
	/// </summary>
	private new void InitializeComponent_1()
	{
		btnClose = new Nevron.UI.WinForm.Controls.NButton();
		lstLinks = new ThemedListBox();
		lblName = new System.Windows.Forms.Label();
		btnSave = new Nevron.UI.WinForm.Controls.NButton();
		lblLinks = new System.Windows.Forms.Label();
		lblGroup = new System.Windows.Forms.Label();
		chkShare = new Nevron.UI.WinForm.Controls.NCheckBox();
		SuspendLayout();
		btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		btnClose.Location = new System.Drawing.Point(246, 327);
		btnClose.Name = "btnClose";
		btnClose.Size = new System.Drawing.Size(75, 23);
		btnClose.TabIndex = 6;
		btnClose.Text = "&Close";
		btnClose.UseVisualStyleBackColor = false;
		lstLinks.CheckBoxDataMember = "";
		lstLinks.Location = new System.Drawing.Point(6, 157);
		lstLinks.Name = "lstLinks";
		lstLinks.Size = new System.Drawing.Size(315, 164);
		lstLinks.TabIndex = 4;
		lstLinks.TabStop = false;
		lblName.AutoSize = true;
		lblName.Location = new System.Drawing.Point(3, 29);
		lblName.Name = "lblName";
		lblName.Size = new System.Drawing.Size(38, 13);
		lblName.TabIndex = 57;
		lblName.Text = "Name:";
		btnSave.Location = new System.Drawing.Point(165, 327);
		btnSave.Name = "btnSave";
		btnSave.Size = new System.Drawing.Size(75, 23);
		btnSave.TabIndex = 5;
		btnSave.Text = "Store";
		lblLinks.AutoSize = true;
		lblLinks.Location = new System.Drawing.Point(3, 141);
		lblLinks.Name = "lblLinks";
		lblLinks.Size = new System.Drawing.Size(95, 13);
		lblLinks.TabIndex = 59;
		lblLinks.Text = "Links in the profile:";
		lblGroup.AutoSize = true;
		lblGroup.Location = new System.Drawing.Point(3, 72);
		lblGroup.Name = "lblGroup";
		lblGroup.Size = new System.Drawing.Size(39, 13);
		lblGroup.TabIndex = 107;
		lblGroup.Text = "Group:";
		chkShare.ButtonProperties.BorderOffset = 2;
		chkShare.Location = new System.Drawing.Point(4, 118);
		chkShare.Name = "chkShare";
		chkShare.Size = new System.Drawing.Size(154, 17);
		chkShare.TabIndex = 3;
		chkShare.Text = "place holder";
		AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		Controls.Add(chkShare);
		Controls.Add(lblGroup);
		Controls.Add(btnClose);
		Controls.Add(lstLinks);
		Controls.Add(lblName);
		Controls.Add(btnSave);
		Controls.Add(lblLinks);
		Name = "FavoriteEditor";
		Size = new System.Drawing.Size(329, 358);
		// Each call moves a control to index 0, so chkShare, moved last, ends up frontmost.
		Controls.SetChildIndex(lblLinks, 0);
		Controls.SetChildIndex(btnSave, 0);
		Controls.SetChildIndex(lblName, 0);
		Controls.SetChildIndex(lstLinks, 0);
		Controls.SetChildIndex(btnClose, 0);
		Controls.SetChildIndex(lblGroup, 0);
		Controls.SetChildIndex(chkShare, 0);
		ResumeLayout(false);
		PerformLayout();
	}

	/// <summary>
	/// Used when saveOnClick is false: it records the entered name without saving anything, then
	/// closes the popup.
	/// </summary>
	private void btnSave_Click_1(object sender, EventArgs e)
	{
		OnEnterPressed();
		ClosePopup();
	}

	/// <summary>
	/// Carries the popup and editor into the Closing handler. The handler never sets e.Cancel, so
	/// it never blocks closing.
	/// </summary>
	private sealed class PopupClosingContext
	{
		public NPopup popup;

		public FavoriteEditor editor;

		internal void HandleClosing(object sender, CancelEventArgs e)
		{
			// Only an OK close records the name; any other close leaves enteredName unchanged.
			if (popup.CloseResult == PopupCloseResult.OK)
			{
				editor.OnEnterPressed();
			}
		}
	}
}

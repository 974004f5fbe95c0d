/*
 * Runs a dialog for editing the active project's control rules, with a type and name filter, a
 * drag-reorderable list of rule names and a text editor that shows the same filtered rules as
 * text. When the dialog is first shown it loads the project's rule list into `rules` and fills the
 * type filter; the type and name handlers then rebuild the name list and call RefreshRules, which
 * rebuilds the list box and the editor text together. Editor text is parsed back into `rules` when
 * the editor loses focus, on Refresh or after opening a file, while delete, paste and drag act on
 * `rules` directly. Only OK writes `rules` back to the project, and only when `rulesChanged` is
 * set.
 */
using Nevron.UI.WinForm.Controls;
using PCSWMM.Properties;
using PCSWMM.Scripts;
using PCSWMM.Utility;
using ScintillaNET;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

public class FormControl : HelpAwareForm
{
	/// <summary>
	/// Set when the editor text changes outside a rebuild; Leave and Refresh use it to decide
	/// whether the text must be parsed back into `rules`.
	/// </summary>
	private bool textModified;

	/// <summary>
	/// Becomes true once `rules` has been edited, moved or replaced; OK pushes the list to the
	/// project only when this is set.
	/// </summary>
	private bool rulesChanged;

	/// <summary>
	/// Raised while FillNames or RefreshRules rebuild controls, so their own text and selection
	/// changes are not taken as user edits.
	/// </summary>
	private bool isUpdating;

	private DragReorderListBox lstRules;

	/// <summary>
	/// Rule list taken from the project in LoadRules and edited in place. When composite keywords
	/// are present they are kept at index 0 and possibly 1, ahead of the premise rules.
	/// </summary>
	private List<KeywordItem> rules;

	/// <summary>
	/// Static, so the bounds of the last closed dialog carry over to the next instance. They are
	/// restored on Load only when both dimensions exceed 200, which skips the zero default on first
	/// use.
	/// </summary>
	private static Size lastSize;

	private static Point lastLocation;

	/// <summary>
	/// Object type to preselect in the type filter. EPANET values start at 3 and SWMM values at 5;
	/// both map to combo index 1.
	/// </summary>
	internal int initialType;

	/// <summary>
	/// Name to preselect in the name filter, compared case-insensitively after trimming; no match
	/// leaves "all" selected.
	/// </summary>
	internal string initialName;

	private StyledToolbar toolbar;

	private bool okClicked;

	/// <summary>
	/// Reported by IsReadOnly; when true, OK skips the asynchronous attribute refresh.
	/// </summary>
	private readonly bool fromRdii;

	private RuleLexer ruleEditor;

	private IContainer components;

	private NButton btnCancel;

	private NButton btnOK;

	private NUIPanel txtContent;

	private Label lblList;

	private Label label1;

	private NCommand copyCommand;

	private NCommand pasteCommand;

	private NCommand deleteCommand;

	private Label lblType;

	private ItemGridControl cmbType;

	private Label lblName;

	private ItemGridControl cmbName;

	private NGroupBox grpFilter;

	private TimedContextMenu contextMenu;

	internal bool IsReadOnly()
	{
		return fromRdii;
	}

	/// <summary>
	/// InitializeComponent must run first, because CreateRulesList and CreateToolbar size and place
	/// themselves from grpFilter, lblList and txtContent.
	/// </summary>
	public FormControl(bool fromRDII = false)
	{
		fromRdii = fromRDII;
		if (AppContext.MainForm.IsEpanetEngine())
		{
			HelpTopic = 273;
		}
		else
		{
			HelpTopic = 134;
		}
		InitializeComponent();
		CreateRulesList();
		CreateToolbar();
		setText();
		base.Owner = AppContext.MainForm;
		rulesChanged = false;
		okClicked = false;
		FormMain.RegisterOpenForm(this);
		base.Shown += FormControl_Shown;
		base.FormClosing += FormControl_FormClosing;
		base.Resize += FormControl_Resize;
		base.Load += FormControl_Load;
		cmbType.SelectedIndexChanged(cmbType_SelectedIndexChanged);
		cmbName.SelectedIndexChanged(cmbName_SelectedIndexChanged);
		// Moves the name label left when its localized text would come within 6 pixels of the name
		// box.
		if (lblName.Bounds.Right + 6 > cmbName.Location.X)
		{
			lblName.Location = new Point(cmbName.Location.X - 6 - lblName.Width, lblName.Location.Y);
		}
		MinimumSize = new Size(518, 518);
		base.FormBorderStyle = FormBorderStyle.Sizable;
		KeyPreview = true;
		KeyUp += FormControl_KeyUp;
		CreateEditor();
	}

	private void FormControl_KeyUp(object sender, KeyEventArgs e)
	{
		// Requires Control alone, so Ctrl+Shift+C and similar combinations are ignored.
		bool controlPressed = Control.ModifierKeys == Keys.Control;
		try
		{
			// Delete, copy and paste act on the rule list only while the editor lacks focus, so
			// the editor keeps its usual editing keys.
			if (e.KeyCode == Keys.Delete)
			{
				if (!((Control)(object)ruleEditor).Focused)
				{
					deleteCommand_Click(deleteCommand, null);
				}
			}
			else if (e.KeyCode == Keys.C && controlPressed)
			{
				if (!((Control)(object)ruleEditor).Focused)
				{
					copyCommand_Click(copyCommand, null);
				}
			}
			else if (e.KeyCode == Keys.V && controlPressed)
			{
				if (!((Control)(object)ruleEditor).Focused)
				{
					pasteCommand_Click(pasteCommand, null);
				}
			}
			else if (e.KeyCode == Keys.A && controlPressed)
			{
				lstRules.SelectAll();
				ruleEditor.SelectAll();
			}
			else if (e.KeyData == Keys.Escape && ((Control)(object)ruleEditor).Focused)
			{
				e.Handled = true;
				Close();
			}
		}
		catch
		{
		}
	}

	protected override void setText()
	{
		((Control)(object)btnCancel).Text = Localizer2.GetLocalizedString("3");
		((Control)(object)btnOK).Text = Localizer2.GetLocalizedString("4");
		lblList.Text = Localizer2.GetLocalizedString("1467") + AppConstants.ColonSeparator();
		label1.Text = Localizer2.GetLocalizedString("474") + AppConstants.ColonSeparator();
		copyCommand.Properties.Text = Localizer2.GetLocalizedString("451");
		pasteCommand.Properties.Text = Localizer2.GetLocalizedString("993");
		deleteCommand.Properties.Text = Localizer2.GetLocalizedString("35");
		lblType.Text = Localizer2.GetLocalizedString("1158") + AppConstants.ColonSeparator();
		lblName.Text = Localizer2.GetLocalizedString("22");
		((Control)(object)grpFilter).Text = Localizer2.GetLocalizedString("3787");
		Text = Localizer2.GetLocalizedString("3788");
	}

	private void CreateRulesList()
	{
		lstRules = new DragReorderListBox();
		Controls.Add(lstRules);
		((Control)lstRules).Location = new Point(((Control)(object)grpFilter).Location.X, lblList.Bounds.Bottom + 3);
		((Control)lstRules).Name = "lstRules";
		lstRules.SelectedIndex = -1;
		((ListBox)lstRules).SelectionMode = SelectionMode.MultiExtended;
		((Control)lstRules).Size = new Size(((Control)(object)grpFilter).Width, ((Control)txtContent).Bounds.Bottom - ((Control)lstRules).Location.Y);
		((Control)lstRules).TabIndex = 3;
		((Control)lstRules).MouseUp += lstRules_MouseUp;
		((ListBox)lstRules).SelectedIndexChanged += lstRules_SelectedIndexChanged;
		lstRules.ItemHeight = LayoutHelpers.ButtonHeight;
		lstRules.IntegralHeight = false;
		lstRules.ItemMoved += lstRules_ItemMoved;
	}

	/// <summary>
	/// The drop position is resolved against `rules` through its neighbour in the list, because the
	/// list shows only a filtered subset. When the rule moves up, the item after the drop slot is
	/// used and the rule goes before it; when it moves down, the item before is used and the rule
	/// goes after it. Drops into the pinned composite rows are ignored.
	/// </summary>
	private void lstRules_ItemMoved(object sender, ItemMovedEventArgs e)
	{
		bool moved = false;
		try
		{
			if (e.Item?.Tag is KeywordItem rule)
			{
				if (e.NewIndex >= lstRules.PinnedCount)
				{
					if (e.NewIndex < e.OldIndex)
					{
						if (lstRules.Items[e.NewIndex + 1].Tag is KeywordItem next)
						{
							moved = MoveRule(rule, next, insertBefore: true);
						}
					}
					else if (e.NewIndex > e.OldIndex && lstRules.Items[e.NewIndex - 1].Tag is KeywordItem previous)
					{
						moved = MoveRule(rule, previous, insertBefore: false);
					}
					if (moved)
					{
						RefreshRules();
						rulesChanged = true;
					}
				}
			}
		}
		catch
		{
		}
	}

	/// <summary>
	/// Returns false when either rule is not found after the pinned rows. Removing the rule first
	/// shifts later entries down one place. Example: in [P0,P1,P2,P3], moving P0 before P2 removes
	/// it, giving [P1,P2,P3], lowers the target from 2 to 1 and yields [P1,P0,P2,P3]. Moving P0
	/// after P2 inserts at the unchanged index 2, which yields [P1,P2,P0,P3].
	/// </summary>
	private bool MoveRule(KeywordItem rule, KeywordItem target, bool insertBefore)
	{
		int ruleIndex = IndexOfRule(rule);
		int targetIndex = IndexOfRule(target);
		if (ruleIndex >= 0 && targetIndex >= 0)
		{
			rules.RemoveAt(ruleIndex);
			if (ruleIndex < targetIndex && insertBefore)
			{
				targetIndex--;
			}
			rules.Insert(targetIndex, rule);
			return true;
		}
		return false;
	}

	private void FormControl_Load(object sender, EventArgs e)
	{
		if (lastSize.Width > 200 && lastSize.Height > 200)
		{
			Location = lastLocation;
			Size = lastSize;
		}
		BackColor = NUIManager.Palette.Control;
		NUIManager.ApplyPalette(this);
	}

	private void FormControl_Resize(object sender, EventArgs e)
	{
		// Keeps the buttons 12 pixels from the bottom-right corner with a 6 pixel gap between
		// them. For an 810x489 client area and 75x23 buttons, Cancel lands at (723,454) and OK at
		// (642,454).
		int x = ClientSize.Width - 12 - ((Control)(object)btnCancel).Width;
		int y = ClientSize.Height - 12 - ((Control)(object)btnCancel).Height;
		((Control)(object)btnCancel).Location = new Point(x, y);
		x = x - ((Control)(object)btnOK).Width - 6;
		((Control)(object)btnOK).Location = new Point(x, y);
		// The list and the editor panel stretch down to 6 pixels above the buttons, and the
		// panel's right edge lines up with Cancel's.
		int height = y - 6 - ((Control)lstRules).Location.Y;
		((Control)lstRules).Height = height;
		height = y - 6 - ((Control)txtContent).Location.Y;
		int width = ((Control)(object)btnCancel).Location.X + ((Control)(object)btnCancel).Width - ((Control)txtContent).Location.X;
		((Control)txtContent).Size = new Size(width, height);
		PositionToolbar();
	}

	private void FormControl_FormClosing(object sender, FormClosingEventArgs e)
	{
		lastLocation = Location;
		lastSize = Size;
		Owner = null;
		AppHelpers.DisposeContextMenu(contextMenu);
		// Close was called directly, so the result has to be set here for the caller to see OK.
		if (okClicked)
		{
			DialogResult = DialogResult.OK;
		}
	}

	private void FormControl_Shown(object sender, EventArgs e)
	{
		try
		{
			// Paints the empty dialog before the slower load. LoadRules must run before the type
			// filter is filled, because the type handler reads `rules`.
			Refresh();
			ruleEditor.MultipleSelection = true;
			LoadRules();
			if (AppContext.MainForm.IsEpanetEngine())
			{
				FillEpanetTypes();
			}
			else
			{
				FillSwmmTypes();
			}
			SelectInitialName();
			ActiveControl = lstRules;
			// The load rebuilds the editor text, so any edit flag is cleared to start clean.
			textModified = false;
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	private void FillEpanetTypes()
	{
		cmbType.items.AddRange(new string[4]
		{
			Localizer2.GetLocalizedString("2048"),
			ModelConstants.OutletLabelList()[3],
			ModelConstants.OutletLabelList()[4],
			ModelConstants.OutletLabelList()[5]
		});
		if (initialType >= 3 && initialType < ModelConstants.ObjectGroupNames.Length)
		{
			// Example: initialType 4 selects index 2, which GetSelectedListIndex maps back to list
			// 4 (2 - 1 + 3).
			cmbType.SelectedIndex(initialType - 3 + 1);
		}
		else
		{
			cmbType.SelectedIndex(0);
		}
	}

	private void SelectInitialName()
	{
		int selectedIndex = 0;
		if (!string.IsNullOrEmpty(initialName))
		{
			for (int i = 0; i < cmbName.items.GetCount(); i++)
			{
				if (AppHelpers.EqualsIgnoreCaseTrimmed(cmbName.items.GetItem(i).GetText(), initialName))
				{
					selectedIndex = i;
					break;
				}
			}
		}
		cmbName.SelectedIndex(selectedIndex);
	}

	private void FillSwmmTypes()
	{
		cmbType.items.AddRange(new string[6]
		{
			Localizer2.GetLocalizedString("2048"),
			AppConstants.ToolbarLabels()[5],
			AppConstants.ToolbarLabels()[6],
			AppConstants.ToolbarLabels()[7],
			AppConstants.ToolbarLabels()[8],
			AppConstants.ToolbarLabels()[9]
		});
		if (initialType >= 5 && initialType < AppConstants.ObjectTypeNames.Length)
		{
			// Example: initialType 7 selects index 3, which GetSelectedListIndex maps to project
			// list 10 (3 - 1 + 8).
			cmbType.SelectedIndex(initialType - 5 + 1);
		}
		else
		{
			cmbType.SelectedIndex(0);
		}
	}

	private void LoadRules()
	{
		rules = AppContext.MainForm.GetActiveProject().GetRuleList(null, true);
	}

	private void btnCancel_Click(object sender, EventArgs e)
	{
		Close();
	}

	/// <summary>
	/// Without changes, OK only closes; FormClosing still reports OK to the caller.
	/// </summary>
	private void btnOK_Click(object sender, EventArgs e)
	{
		okClicked = true;
		if (rulesChanged)
		{
			FormMain mainForm = AppContext.MainForm;
			mainForm.GetActiveProject().SetRuleList(rules);
			mainForm.RefreshStatusSafe(true);
			ControlRulesProperty.UpdateControlRuleFlags();
			if (!IsReadOnly())
			{
				mainForm.RefreshAttributesAsync();
			}
		}
		Close();
	}

	/// <summary>
	/// For each selected rule, selects the first case-insensitive match of its display text in the
	/// editor. It records the earliest line that holds a match start and the latest line that holds
	/// a match end, then scrolls so that span sits in the middle.
	/// </summary>
	private void HighlightSelectedRules(ListBox.SelectedObjectCollection selectedItems)
	{
		int firstLine = -1;
		int lastLine = -1;
		ruleEditor.ClearSelections();
		if (selectedItems != null && selectedItems.Count != 0)
		{
			for (int i = 0; i < selectedItems.Count; i++)
			{
				if (!(selectedItems[i] is NListBoxItem listItem) || !(listItem.Tag is KeywordItem rule))
				{
					continue;
				}
				string ruleText = rule.DisplayText;
				int start = ((Control)(object)ruleEditor).Text.IndexOf(ruleText, StringComparison.InvariantCultureIgnoreCase);
				if (start < 0)
				{
					continue;
				}
				int end = start + rule.DisplayText.Length;
				ruleEditor.AddSelection(start, end);
				// A line holding a match start is checked before one holding a match end, so a
				// single-line match never sets lastLine.
				foreach (Line line in ruleEditor.Lines)
				{
					if (line.Position <= start && start <= line.EndPosition)
					{
						if (firstLine < 0 || firstLine > line.Index)
						{
							firstLine = line.Index;
						}
					}
					else if (line.Position <= end && end <= line.EndPosition)
					{
						if (lastLine < line.Index)
						{
							lastLine = line.Index;
						}
						break;
					}
				}
			}
			if (firstLine >= 0)
			{
				int offset = ruleEditor.LinesOnScreen;
				if (lastLine > firstLine)
				{
					offset = offset - lastLine + firstLine;
				}
				offset /= 2;
				ruleEditor.FirstVisibleLine = firstLine - offset;
			}
		}
	}

	private void lstRules_SelectedIndexChanged(object sender, EventArgs e)
	{
		HighlightSelectedRules(((ListBox)lstRules).SelectedItems);
	}

	private void ruleEditor_TextChanged(object sender, EventArgs e)
	{
		if (!isUpdating)
		{
			textModified = true;
		}
	}

	private void lstRules_MouseUp(object sender, MouseEventArgs e)
	{
		if (e.Button == MouseButtons.Right)
		{
			UpdateContextMenu();
			contextMenu.Show(sender, Cursor.Position);
		}
	}

	/// <summary>
	/// Copy and delete need a selection; paste needs text on the clipboard.
	/// </summary>
	private void UpdateContextMenu()
	{
		if (lstRules.SelectedIndex < 0 && ((ListBox)lstRules).SelectedItems.Count <= 0)
		{
			copyCommand.Enabled = false;
			deleteCommand.Enabled = false;
		}
		else
		{
			deleteCommand.Enabled = true;
			copyCommand.Enabled = true;
		}
		if (AppHelpers.ClipboardHasText())
		{
			pasteCommand.Enabled = true;
		}
		else
		{
			pasteCommand.Enabled = false;
		}
	}

	/// <summary>
	/// The prompt names the rule when one item is selected and gives the count otherwise. Only
	/// rules still found in `rules` are removed.
	/// </summary>
	private void deleteCommand_Click(object sender, CommandEventArgs e)
	{
		ListBox.SelectedObjectCollection selectedItems = ((ListBox)lstRules).SelectedItems;
		if (selectedItems == null || selectedItems.Count == 0)
		{
			return;
		}
		string message;
		if (selectedItems.Count == 1 && selectedItems[0] is NListBoxItem listItem)
		{
			message = string.Format(Localizer2.GetLocalizedString("1303"), listItem.Text);
		}
		else
		{
			message = string.Format(Localizer2.GetLocalizedString("2863"), selectedItems.Count);
		}
		if (FormMessage.ShowTextWithKindAndIcon(message, MessageButtons.YesNo, MessageBoxIcon.Question) == DlgResult.Yes)
		{
			List<KeywordItem> toRemove = new List<KeywordItem>();
			for (int i = 0; i < selectedItems.Count; i++)
			{
				if (selectedItems[i] is NListBoxItem item && item.Tag is KeywordItem rule && ContainsRule(rule))
				{
					toRemove.Add(rule);
				}
			}
			RemoveRules(toRemove);
			RefreshRules();
		}
	}

	private void copyCommand_Click(object sender, CommandEventArgs e)
	{
		ListBox.SelectedObjectCollection selectedItems = ((ListBox)lstRules).SelectedItems;
		if (selectedItems != null && selectedItems.Count > 0)
		{
			// Builds one display text per line, so the output can be parsed back by paste or by
			// the editor.
			StringBuilder stringBuilder = new StringBuilder();
			for (int i = 0; i < selectedItems.Count; i++)
			{
				if (selectedItems[i] is NListBoxItem listItem && listItem.Tag is KeywordItem rule)
				{
					stringBuilder.AppendLine(rule.DisplayText);
				}
			}
			if (stringBuilder.Length > 0)
			{
				Clipboard.SetText(stringBuilder.ToString());
			}
		}
	}

	private void pasteCommand_Click(object sender, CommandEventArgs e)
	{
		string text = Localizer2.GetLocalizedString("3799");
		string input;
		List<KeywordItem> pasted = new List<KeywordItem>();
		if (!AppHelpers.ClipboardHasText())
		{
			FormMessage.ShowTextWithIcon(text, MessageBoxIcon.Hand);
			return;
		}
		// Gives the parser the child names of the leading composites so pasted text can refer to
		// them.
		Dictionary<string, int> compositeMembers = GetCompositeMembers();
		input = Clipboard.GetText();
		// Nothing is pasted when parsing fails, yields no rules or reports any error.
		if (!PremiseRule.ParseRules(AppContext.MainForm.GetActiveProject(), input, pasted, null, true, out bool hasErrors, compositeMembers) || pasted.Count == 0 || hasErrors)
		{
			return;
		}
		bool replaceAll = false;
		bool added = false;
		for (int i = 0; i < pasted.Count; i++)
		{
			// A pasted rule that matches an existing one prompts for replacement. Yes replaces
			// this rule, Yes to all replaces the rest without asking, No skips it and Cancel
			// stops, keeping rules already added. A matching composite is skipped without asking.
			if (ContainsRule(pasted[i]))
			{
				if (pasted[i] is CompositeKeyword)
				{
					rulesChanged = true;
					continue;
				}
				if (!replaceAll)
				{
					DlgResult result = FormMessage.ShowTextWithKindAndIcon(string.Format(Localizer2.GetLocalizedString("3800"), pasted[i].Name), MessageButtons.YesYesToAllNoCancel, MessageBoxIcon.Question);
					if (result == DlgResult.Yes2All)
					{
						replaceAll = true;
					}
					else if (result == DlgResult.No)
					{
						continue;
					}
					else if (result == DlgResult.Cancel)
					{
						break;
					}
				}
				pasted[i].RemoveFrom(rules);
			}
			InsertRule(rules, pasted[i]);
			rulesChanged = true;
			added = true;
		}
		if (added)
		{
			FillNames();
			RefreshRules();
		}
	}

	/// <summary>
	/// Composites go to the front of the list and premise rules go to the end. When the first entry
	/// is a composite of lower Category, the new composite goes second. Example: with [C(category
	/// 0), P1], a category 1 composite gives [C0, C1, P1], while a category 0 composite added
	/// before a category 1 one goes to index 0.
	/// </summary>
	internal static void InsertRule(List<KeywordItem> ruleList, KeywordItem rule)
	{
		if (ruleList.Count > 0 && rule is CompositeKeyword composite)
		{
			if (ruleList[0] is CompositeKeyword first && first.Category < composite.Category)
			{
				ruleList.Insert(1, rule);
				return;
			}
			ruleList.Insert(0, rule);
			return;
		}
		ruleList.Add(rule);
	}

	/// <summary>
	/// Only positions 0 and 1 can hold composites. Each child name maps to the position of its
	/// composite, and a name present in both ends up with 1.
	/// </summary>
	private Dictionary<string, int> GetCompositeMembers()
	{
		int count = Math.Min(rules.Count, 2);
		Dictionary<string, int> dictionary = new Dictionary<string, int>();
		for (int i = 0; i < count; i++)
		{
			if (rules[i] is CompositeKeyword composite)
			{
				foreach (KeywordItem item in composite.Children)
				{
					dictionary[item.Name] = i;
				}
			}
		}
		return dictionary;
	}

	private void FormControl_KeyPress(object sender, KeyPressEventArgs e)
	{
		// Enter acts as OK except inside the editor, where it has to insert new lines.
		if (e.KeyChar == '\r' && base.ActiveControl != ruleEditor)
		{
			btnOK_Click(null, null);
		}
	}

	private void cmbName_SelectedIndexChanged(object sender, EventArgs e)
	{
		// FillNames changes the selection itself while isUpdating is set, and its caller refreshes
		// afterwards.
		if (!isUpdating)
		{
			RefreshRules();
		}
	}

	private void cmbType_SelectedIndexChanged(object sender, EventArgs e)
	{
		FillNames();
		RefreshRules();
	}

	/// <summary>
	/// Rebuilds the names as "all" plus every name referenced by the rules that fits the selected
	/// type. It then reselects "all" if that was chosen, or else looks up the previous text. When
	/// the previous name is gone, it falls back to "all".
	/// </summary>
	private void FillNames()
	{
		isUpdating = true;
		int selectedIndex = cmbName.SelectedIndex();
		string text = cmbName.Text;
		cmbName.items.Clear();
		cmbName.items.Add(Localizer2.GetLocalizedString("2048"));
		foreach (KeyValuePair<string, int> item in PCSWMM.TBaseProject.GetReferencedObjects(rules))
		{
			if (NameMatchesType(item.Key, item.Value))
			{
				cmbName.items.Add(item.Key);
			}
		}
		if (selectedIndex == 0)
		{
			cmbName.SelectedIndex(0);
		}
		else
		{
			cmbName.DisplayText(text);
		}
		if (cmbName.SelectedIndex() < 0)
		{
			cmbName.SelectedIndex(0);
		}
		isUpdating = false;
	}

	private bool NameMatchesType(string name, int listIndex)
	{
		if (AppContext.MainForm.IsEpanetEngine())
		{
			return EpanetNameMatches(name, listIndex);
		}
		return SwmmNameMatches(name, listIndex);
	}

	private bool EpanetNameMatches(string name, int listIndex)
	{
		FormMain formMain = AppContext.MainForm;
		// With "all" types chosen, the name is accepted if it exists in any of project lists 3 to
		// 5, whichever list the rule referred to.
		if (cmbType.SelectedIndex() == 0)
		{
			for (int i = 3; i <= 5; i++)
			{
				if (formMain.GetEpanetProject().Lists[i].ContainsKey(name))
				{
					return true;
				}
			}
		}
		else
		{
			int selectedList = GetSelectedListIndex();
			if (selectedList == listIndex)
			{
				return formMain.GetEpanetProject().Lists[selectedList].ContainsKey(name);
			}
		}
		return false;
	}

	/// <summary>
	/// Valid only when a specific type is chosen (index 1 or more); callers check for index 0
	/// first.
	/// </summary>
	private int GetSelectedListIndex()
	{
		if (AppContext.MainForm.IsEpanetEngine())
		{
			return cmbType.SelectedIndex() - 1 + 3;
		}
		return cmbType.SelectedIndex() - 1 + 8;
	}

	private bool SwmmNameMatches(string name, int listIndex)
	{
		FormMain formMain = AppContext.MainForm;
		if (cmbType.SelectedIndex() == 0)
		{
			// With "all" types chosen, only names referenced from lists 8 to 12 that still exist
			// there are accepted.
			if (listIndex >= 8 && listIndex <= 12 && formMain.GetProject().Lists[listIndex].ContainsKey(name))
			{
				return true;
			}
		}
		else
		{
			int selectedList = GetSelectedListIndex();
			if (selectedList == listIndex)
			{
				return formMain.GetProject().Lists[selectedList].ContainsKey(name);
			}
		}
		return false;
	}

	private void RefreshRules()
	{
		// The display text for the editor is collected while the list is rebuilt and assigned once
		// at the end, under isUpdating, so it does not mark the text as modified.
		RuleDrawState drawState = default(RuleDrawState);
		drawState.Form = this;
		isUpdating = true;
		try
		{
			lstRules.Items.Clear();
			RuleTextState textState = default(RuleTextState);
			textState.Builder = new StringBuilder();
			List<KeywordItem> list = GetFilteredRules();
			// Leading composites are pinned so they cannot be dragged. Example: [C0, C1, P1] pins
			// 2, and [C0, P1] pins 1.
			if (list.Count > 2 && list[1] is CompositeKeyword)
			{
				lstRules.PinnedCount = 2;
			}
			else if (list.Count > 1 && list[0] is CompositeKeyword)
			{
				lstRules.PinnedCount = 1;
			}
			else
			{
				lstRules.PinnedCount = 0;
			}
			for (int i = 0; i < list.Count; i++)
			{
				AddRuleItem(list[i], i, ref drawState, ref textState);
			}
			((Control)(object)ruleEditor).Text = textState.Builder.ToString();
			// Re-runs highlighting for the rebuilt list, which clears old editor selections.
			lstRules_SelectedIndexChanged(null, null);
		}
		catch (Exception ex)
		{
			((Control)(object)ruleEditor).Text = null;
			AppHelpers.ShowErrorDialog(ex, null);
		}
		finally
		{
			isUpdating = false;
			PadOperators();
		}
	}

	private List<KeywordItem> GetFilteredRules()
	{
		List<KeywordItem> list = new List<KeywordItem>();
		// Composites at positions 0 and 1 are shown whatever the filter is, ahead of the filtered
		// premise rules.
		if (rules.Count > 0 && rules[0] is CompositeKeyword)
		{
			list.Add(rules[0]);
		}
		if (rules.Count > 1 && rules[1] is CompositeKeyword)
		{
			list.Add(rules[1]);
		}
		List<PremiseRule> premiseRules;
		if (cmbType.SelectedIndex() == 0)
		{
			premiseRules = PremiseRule.FilterByType<PremiseRule>(rules, false, null);
		}
		else
		{
			premiseRules = GetRulesForSelection();
		}
		if (premiseRules.Count > 0)
		{
			list.AddRange(premiseRules);
		}
		return list;
	}

	private List<PremiseRule> GetRulesForSelection()
	{
		List<PremiseRule> list = new List<PremiseRule>();
		int listIndex = GetSelectedListIndex();
		string text = cmbName.Text;
		// Passes whether a specific name is chosen, the name text and the project list index to
		// each premise rule's TestValue.
		bool nameSelected = cmbName.SelectedIndex() > 0;
		foreach (KeywordItem item in rules)
		{
			if (item is PremiseRule premiseRule && item.TestValue(nameSelected, text, listIndex))
			{
				list.Add(premiseRule);
			}
		}
		return list;
	}

	private void ruleEditor_Leave(object sender, EventArgs e)
	{
		if (textModified)
		{
			ApplyEditorText();
		}
	}

	/// <summary>
	/// Operators are padded before the whole editor text is parsed. On a parse error, nothing
	/// changes and textModified stays set, so the next Leave or Refresh tries again. Empty text
	/// removes every rule currently listed, because the editor shows only the filtered rules.
	/// </summary>
	private void ApplyEditorText()
	{
		List<KeywordItem> list = new List<KeywordItem>();
		PadOperators();
		PremiseRule.ParseRules(AppContext.MainForm.GetActiveProject(), ((Control)(object)ruleEditor).Text, list, null, true, out bool hasErrors, null);
		if (hasErrors)
		{
			return;
		}
		if (list.Count == 0)
		{
			RemoveRules(GetListedRules());
		}
		else
		{
			MergeRules(list);
		}
		FillNames();
		RefreshRules();
		textModified = false;
	}

	/// <summary>
	/// Pads only the first comparison operator on each line with a space on each side, treating
	/// "&gt;=", "&lt;=", "==" and "&lt;&gt;" as one operator. Lines with no operator, or with one
	/// in column 0, are skipped. Example: "IF x&gt;=5" becomes "IF x &gt;= 5".
	/// </summary>
	private void PadOperators()
	{
		char[] operators = new char[3] { '>', '<', '=' };
		try
		{
			foreach (Line line in ruleEditor.Lines)
			{
				int index = line.Text.IndexOfAny(operators);
				if (index <= 0)
				{
					continue;
				}
				if (line.Text[index - 1] != ' ')
				{
					ruleEditor.InsertText(line.Position + index, " ");
					// Both inserted spaces are counted, so the index keeps pointing into the
					// updated line.
					index++;
				}
				index++;
				if (index < line.Length)
				{
					if (line.Text[index] == '>' || line.Text[index] == '=')
					{
						index++;
					}
					if (index < line.Length && line.Text[index] != ' ')
					{
						ruleEditor.InsertText(line.Position + index, " ");
					}
				}
			}
		}
		catch
		{
		}
	}

	/// <summary>
	/// `listed` holds the rules shown before the edit. Parsed rules that match one of them are
	/// updated in place and taken off `listed`. Matches of rules hidden by the filter go through
	/// the same replace prompt as paste, and unmatched rules are added. Rules left in `listed` were
	/// deleted from the text and are removed at the end, except after Cancel, which returns before
	/// that. Example: shown [R1, R2] with text holding R1 and a new R3 updates R1, adds R3 and
	/// removes R2.
	/// </summary>
	private void MergeRules(List<KeywordItem> parsed)
	{
		bool replaceAll = false;
		List<KeywordItem> listed = GetListedRules();
		for (int i = 0; i < parsed.Count; i++)
		{
			if (PremiseRule.ContainsDuplicate(listed, parsed[i]))
			{
				parsed[i].RemoveFrom(listed);
				if (parsed[i] is CompositeKeyword composite)
				{
					composite.RemoveFrom(rules);
					InsertRule(rules, composite);
					rulesChanged = true;
				}
				else if (parsed[i].Upsert(rules))
				{
					rulesChanged = true;
				}
				continue;
			}
			if (ContainsRule(parsed[i]))
			{
				if (!replaceAll)
				{
					switch (FormMessage.ShowTextWithKindAndIcon(string.Format(Localizer2.GetLocalizedString("3800"), parsed[i].Name), MessageButtons.YesYesToAllNoCancel, MessageBoxIcon.Question))
					{
					case DlgResult.Yes2All:
						replaceAll = true;
						break;
					case DlgResult.No:
						continue;
					case DlgResult.Cancel:
						return;
					}
				}
				parsed[i].RemoveFrom(rules);
			}
			InsertRule(rules, parsed[i]);
			rulesChanged = true;
		}
		RemoveRules(listed);
	}

	/// <summary>
	/// Matching is done by PremiseRule.ContainsDuplicate, so an equal rule can match without being
	/// the same instance.
	/// </summary>
	private bool ContainsRule(KeywordItem rule)
	{
		return PremiseRule.ContainsDuplicate(rules, rule);
	}

	private void RemoveRules(List<KeywordItem> list)
	{
		// An empty or null list changes nothing and leaves rulesChanged alone.
		if (list != null && list.Count > 0)
		{
			for (int i = 0; i < list.Count; i++)
			{
				list[i].RemoveFrom(rules);
			}
			rulesChanged = true;
		}
	}

	/// <summary>
	/// Gathers the tags of every row, including the pinned composites and the separator row.
	/// </summary>
	private List<KeywordItem> GetListedRules()
	{
		List<KeywordItem> list = new List<KeywordItem>();
		for (int i = 0; i < ((ListBox.ObjectCollection)lstRules.Items).Count; i++)
		{
			if (lstRules.Items[i].Tag is KeywordItem item)
			{
				list.Add(item);
			}
		}
		return list;
	}

	private void CreateToolbar()
	{
		toolbar = new StyledToolbar();
		NCommand refreshCommand = new NCommand();
		refreshCommand.Properties.ImageInfo.Image = Resources.refresh16;
		refreshCommand.Properties.Text = Localizer2.GetLocalizedString("198");
		refreshCommand.Properties.TooltipText = Localizer2.GetLocalizedString("9992");
		refreshCommand.Click += refreshCommand_Click;
		((NCommandParent)toolbar).Commands.Add(refreshCommand);
		NCommand openCommand = new NCommand();
		openCommand.Properties.ImageInfo.Image = Resources.OpenProject;
		openCommand.Properties.Text = Localizer2.GetLocalizedString("218");
		openCommand.Properties.TooltipText = Localizer2.GetLocalizedString("9993");
		((NCommandParent)toolbar).Commands.Add(openCommand);
		openCommand.Click += openCommand_Click;
		NCommand saveCommand = new NCommand();
		saveCommand.Properties.ImageInfo.Image = Resources._16_save;
		saveCommand.Properties.Text = Localizer2.GetLocalizedString("1163");
		saveCommand.Properties.TooltipText = Localizer2.GetLocalizedString("9994");
		saveCommand.Click += saveCommand_Click;
		((NCommandParent)toolbar).Commands.Add(saveCommand);
		((Control)txtContent).Parent.Controls.Add(toolbar);
		((Control)(object)toolbar).TabStop = false;
		PositionToolbar();
	}

	private void PositionToolbar()
	{
		((Control)(object)toolbar).Location = new Point(((Control)txtContent).Bounds.Right - ((Control)(object)toolbar).Width + 2, (((Control)txtContent).Location.Y - ((Control)(object)toolbar).Height) / 2);
	}

	private void refreshCommand_Click(object sender, CommandEventArgs e)
	{
		try
		{
			if (textModified)
			{
				ApplyEditorText();
			}
			else
			{
				RefreshRules();
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Loaded text replaces the editor content and is merged at once. Rules currently shown that
	/// are missing from the file are therefore removed, just as with a manual edit.
	/// </summary>
	private void openCommand_Click(object sender, CommandEventArgs e)
	{
		OpenFileDialog openFileDialog = new OpenFileDialog();
		try
		{
			openFileDialog.Filter = GetFileFilter();
			if (openFileDialog.ShowDialog() == DialogResult.OK)
			{
				((Control)(object)ruleEditor).Text = File.ReadAllText(openFileDialog.FileName);
				ApplyEditorText();
				((Control)(object)ruleEditor).Focus();
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		finally
		{
			openFileDialog.Dispose();
			openFileDialog = null;
		}
	}

	/// <summary>
	/// Saves the editor text as it stands, which is the filtered view including any edits not yet
	/// applied.
	/// </summary>
	private void saveCommand_Click(object sender, CommandEventArgs e)
	{
		SaveFileDialog saveFileDialog = new SaveFileDialog();
		try
		{
			saveFileDialog.Filter = GetFileFilter();
			if (saveFileDialog.ShowDialog() == DialogResult.OK)
			{
				File.WriteAllText(saveFileDialog.FileName, ((Control)(object)ruleEditor).Text);
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		finally
		{
			saveFileDialog.Dispose();
			saveFileDialog = null;
		}
	}

	private string GetFileFilter()
	{
		return Localizer2.GetLocalizedString("1467") + " (*.txt)|*.txt";
	}

	private void CreateEditor()
	{
		ruleEditor = new RuleLexer("Courier New");
		ScriptEditorHelper.ConfigForDebug(ruleEditor);
		((Control)(object)ruleEditor).Dock = DockStyle.Fill;
		((Control)(object)ruleEditor).ForeColor = NUIManager.Palette.ControlText;
		ruleEditor.BorderStyle = BorderStyle.None;
		ruleEditor.Margins[0].Width = LayoutHelpers.ControlGap;
		((Control)txtContent).Controls.Add(ruleEditor);
		((Control)(object)ruleEditor).TextChanged += ruleEditor_TextChanged;
		((Control)(object)ruleEditor).Leave += ruleEditor_Leave;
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
	/// Designer layout; Resize later sets the final button, list and panel geometry, and setText
	/// replaces these captions.
	/// </summary>
	private void InitializeComponent()
	{
		btnCancel = new NButton();
		btnOK = new NButton();
		txtContent = new NUIPanel();
		lblList = new Label();
		label1 = new Label();
		contextMenu = new TimedContextMenu();
		copyCommand = new NCommand();
		pasteCommand = new NCommand();
		deleteCommand = new NCommand();
		lblType = new Label();
		cmbType = new ItemGridControl();
		lblName = new Label();
		cmbName = new ItemGridControl();
		grpFilter = new NGroupBox();
		((Control)grpFilter).SuspendLayout();
		SuspendLayout();
		((Button)btnCancel).DialogResult = DialogResult.Cancel;
		((Control)btnCancel).Location = new Point(726, 454);
		((Control)btnCancel).Name = "btnCancel";
		((Control)btnCancel).Size = new Size(75, 23);
		((Control)btnCancel).TabIndex = 6;
		((Control)btnCancel).Text = "&Cancel";
		((Control)btnCancel).Click += btnCancel_Click;
		((Control)btnOK).Location = new Point(645, 454);
		((Control)btnOK).Name = "btnOK";
		((Control)btnOK).Size = new Size(75, 23);
		((Control)btnOK).TabIndex = 5;
		((Control)btnOK).Text = "&OK";
		((Control)btnOK).Click += btnOK_Click;
		((Control)txtContent).Location = new Point(211, 30);
		((Control)txtContent).Name = "txtContent";
		((Control)txtContent).Size = new Size(590, 418);
		((Control)txtContent).TabIndex = 4;
		lblList.AutoSize = true;
		lblList.Location = new Point(9, 85);
		lblList.Name = "lblList";
		lblList.Size = new Size(68, 13);
		lblList.TabIndex = 31;
		lblList.Text = "Control rules:";
		label1.AutoSize = true;
		label1.Location = new Point(208, 13);
		label1.Name = "label1";
		label1.Size = new Size(42, 13);
		label1.TabIndex = 32;
		label1.Text = "Details:";
		contextMenu.Commands.AddRange(new NCommand[3] { copyCommand, pasteCommand, deleteCommand });
		copyCommand.Properties.Text = "Copy";
		copyCommand.Click += copyCommand_Click;
		pasteCommand.Properties.Text = "Paste";
		pasteCommand.Click += pasteCommand_Click;
		deleteCommand.Properties.BeginGroup = true;
		deleteCommand.Properties.Text = "Delete";
		deleteCommand.Properties.TooltipText = "";
		deleteCommand.Click += deleteCommand_Click;
		lblType.AutoSize = true;
		lblType.Location = new Point(28, 26);
		lblType.Name = "lblType";
		lblType.Size = new Size(34, 13);
		lblType.TabIndex = 44;
		lblType.Text = "Type:";
		cmbType.IsHighlighted(false);
		cmbType.HighlightColor(Color.White);
		cmbType.Caption(null);
		cmbType.PopupWidth(98);
		cmbType.IsActive(true);
		cmbType.Location = new Point(68, 25);
		cmbType.Name = "cmbType";
		cmbType.Size = new Size(98, 19);
		cmbType.TabIndex = 1;
		lblName.AutoSize = true;
		lblName.Location = new Point(24, 51);
		lblName.Name = "lblName";
		lblName.Size = new Size(38, 13);
		lblName.TabIndex = 46;
		lblName.Text = "Name:";
		cmbName.IsHighlighted(false);
		cmbName.HighlightColor(Color.White);
		cmbName.Caption(null);
		cmbName.PopupWidth(98);
		cmbName.IsActive(true);
		cmbName.Location = new Point(68, 50);
		cmbName.Name = "cmbName";
		cmbName.Size = new Size(98, 19);
		cmbName.TabIndex = 2;
		((Control)grpFilter).Controls.Add(cmbType);
		((Control)grpFilter).Controls.Add(lblName);
		((Control)grpFilter).Controls.Add(lblType);
		((Control)grpFilter).Controls.Add(cmbName);
		((Control)grpFilter).Location = new Point(12, 4);
		((Control)grpFilter).Name = "grp";
		((Control)grpFilter).Size = new Size(190, 78);
		grpFilter.Style = GroupBoxStyle.WithoutBorder;
		((Control)grpFilter).TabIndex = 0;
		((GroupBox)grpFilter).TabStop = false;
		((Control)grpFilter).Text = "Filter";
		AutoScaleDimensions = new SizeF(6f, 13f);
		AutoScaleMode = AutoScaleMode.Font;
		base.CancelButton = btnCancel;
		base.ClientSize = new Size(810, 489);
		Controls.Add(grpFilter);
		Controls.Add(label1);
		Controls.Add(lblList);
		Controls.Add(btnCancel);
		Controls.Add(btnOK);
		Controls.Add(txtContent);
		KeyPreview = true;
		Name = "FormControl";
		Text = "Control Rules Editor";
		KeyPress += FormControl_KeyPress;
		((Control)grpFilter).ResumeLayout(false);
		((Control)grpFilter).PerformLayout();
		ResumeLayout(false);
		PerformLayout();
	}

	private int IndexOfRule(KeywordItem rule)
	{
		// Starts after the pinned rows so the fixed composites are never found and cannot be
		// moved.
		for (int i = lstRules.PinnedCount; i < rules.Count; i++)
		{
			if (rules[i] == rule)
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Every rule adds its display text to the editor buffer. The last pinned composite is shown as
	/// a separator row dividing the fixed entries from the draggable ones. The row's Tag holds the
	/// rule, and the list handlers rely on it.
	/// </summary>
	private void AddRuleItem(KeywordItem rule, int index, ref RuleDrawState drawState, ref RuleTextState textState)
	{
		if (rule == null)
		{
			return;
		}
		textState.Builder.AppendLine(rule.DisplayText);
		if (lstRules.PinnedCount > 0 && rule is CompositeKeyword && index == lstRules.PinnedCount - 1)
		{
			drawState.ListItem = new SeparatorListItem(true);
		}
		else
		{
			drawState.ListItem = new NListBoxItem(rule);
		}
		drawState.ListItem.Text = rule.Name;
		drawState.ListItem.Tag = rule;
		((ListBox.ObjectCollection)lstRules.Items).Add(drawState.ListItem);
	}

	/// <summary>
	/// Passed by reference through AddRuleItem to carry the row being built.
	/// </summary>
	private struct RuleDrawState
	{
		public FormControl Form;

		public NListBoxItem ListItem;
	}

	/// <summary>
	/// Collects the editor text while the list rows are added.
	/// </summary>
	private struct RuleTextState
	{
		public StringBuilder Builder;
	}
}

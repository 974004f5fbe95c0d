/*
 * Runs a three-tab dialog for finding, replacing and jumping to a line in the host's current
 * script editor. The Find and Replace tabs each have their own search box and option check boxes,
 * and change handlers mirror them in one direction only, from the control on the selected tab.
 * Search and replace histories, the match options and the last tab live in static fields, so they
 * carry over between instances. Find, Replace and Replace All each go through validateFindValue
 * first, which sets the editor's search flags and records the search text. When the user closes
 * the dialog it is hidden rather than disposed.
 */
using Nevron.UI.WinForm.Controls;
using Nevron.UI.WinForm.Docking;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace PCSWMM.Scripts
{
	public class FormFindReplace : HelpAwareForm
	{
		/// <summary>
		/// Index of the tab to reopen: 0 is Find, 1 is Replace, 2 is Go To. Written by saveLastTab
		/// and read by Show and loadPreviousSettings.
		/// </summary>
		internal static int LastTab;

		/// <summary>
		/// Most recent search first, with no duplicates; null until the first search passes
		/// validation.
		/// </summary>
		private static List<string> previousFindValues;

		private static List<string> previousReplaceValues;

		/// <summary>
		/// Copied from the Find tab's check box in formFindReplace_FormClosing and restored to both
		/// tabs by loadPreviousSettings.
		/// </summary>
		private static bool matchCase;

		private static bool matchWholeWord;

		/// <summary>
		/// Its CurrentEditor may be null, so every editor call here uses a null check or the ?.
		/// operator.
		/// </summary>
		private IScriptHost frmScript;

		private IContainer components;

		private Control4 tabControl;

		private NTabPage ntpFind;

		private NTabPage ntpReplace;

		private Label lblReplace;

		private Label lblFind2;

		private HighlightableButton btnFind1;

		private HighlightableButton btnClose1;

		private ComboBoxWithDefaultText cmbFind1;

		private Label lblFind1;

		private ComboBoxWithDefaultText cmbFind2;

		private ComboBoxWithDefaultText cmbReplace;

		private HighlightableButton btnFind2;

		private HighlightableButton btnReplace;

		private HighlightableButton btnReplaceAll;

		private HighlightableButton btnClose2;

		private NCheckBox chkMatchCase2;

		private NCheckBox chkMatchCase1;

		private NCheckBox chkMatchWholeWord1;

		private NCheckBox chkMatchWholeWord2;

		private NTabPage ntpGoto;

		private HighlightableButton btnGoto;

		private HighlightableButton btnClose3;

		private CaptionTextBox txtGoto;

		private Label lblGoto;

		/// <summary>
		/// Line count of the script, set by Show; valid Go To input runs from 1 to this value.
		/// </summary>
		internal int Lines
		{
			get;
			private set;
		}

		/// <summary>
		/// The host becomes the owner when it is a Form, otherwise the main window is. The controls
		/// must exist before the setup calls that follow can touch them.
		/// </summary>
		public FormFindReplace(IScriptHost frmScript)
		{
			HelpTopic = 234;
			this.frmScript = frmScript;
			Form form;
			if ((form = frmScript as Form) != null)
			{
				base.Owner = form;
			}
			else
			{
				base.Owner = AppContext.MainForm;
			}
			InitializeComponent();
			initializeControls();
			setText();
			attachEventHandlers();
		}

		protected override void setText()
		{
			// Computed once and reused for the Go To tab caption, the window title and the Go To
			// button.
			string gotoText = AppHelpers.TitleCaseWords(Localizer2.GetLocalizedString("10541"));
			((Control)ntpFind).Text = Localizer2.GetLocalizedString("2052");
			((Control)ntpReplace).Text = Localizer2.GetLocalizedString("1062");
			// The window title joins the three tab captions with slashes.
			Text = ((Control)ntpFind).Text + "/" + ((Control)ntpReplace).Text + "/" + gotoText;
			lblFind1.Text = (lblFind2.Text = ((Control)ntpFind).Text + AppConstants.ColonSeparator());
			lblReplace.Text = Localizer2.GetLocalizedString("10042") + AppConstants.ColonSeparator();
			((Control)btnFind1).Text = (((Control)btnFind2).Text = Localizer2.GetLocalizedString("10043"));
			((Control)btnClose1).Text = (((Control)btnClose2).Text = Localizer2.GetLocalizedString("199"));
			((Control)btnReplace).Text = ((Control)ntpReplace).Text;
			((Control)btnReplaceAll).Text = Localizer2.GetLocalizedString("8640");
			((Control)chkMatchCase1).Text = (((Control)chkMatchCase2).Text = Localizer2.GetLocalizedString("10044"));
			((Control)chkMatchWholeWord1).Text = (((Control)chkMatchWholeWord2).Text = Localizer2.GetLocalizedString("10045"));
			((Control)ntpGoto).Text = gotoText;
			((Control)btnGoto).Text = AppHelpers.CapitalizeFirstLetter(gotoText);
			((Control)btnClose3).Text = ((Control)btnClose2).Text;
			checkFrenchVersion();
		}

		/// <summary>
		/// Widens buttons whose localized caption does not fit and moves them left by the same
		/// amount, so their right edges stay put. For example, with neededWidth 95 and a 75-wide
		/// button, extraWidth is 20, so both Find buttons become 95 wide and shift 20 to the left.
		/// </summary>
		private void checkFrenchVersion()
		{
			int neededWidth = AppHelpers.MeasureTextWidth(((Control)btnFind1).Text, ((Control)btnFind1).Font) + LayoutHelpers.FormMargin;
			int extraWidth = neededWidth - ((Control)btnFind1).Width;
			if (extraWidth > 0)
			{
				((Control)btnFind1).Width = (((Control)btnFind2).Width = neededWidth);
				((Control)btnFind1).Location = new Point(((Control)btnFind1).Location.X - extraWidth, ((Control)btnFind1).Location.Y);
				((Control)btnFind2).Location = new Point(((Control)btnFind2).Location.X - extraWidth, ((Control)btnFind2).Location.Y);
			}
			// A wider Replace All also pushes Replace and the Replace tab's Find button left, so
			// the row does not overlap. That Find button may shift in both blocks.
			neededWidth = AppHelpers.MeasureTextWidth(((Control)btnReplaceAll).Text, ((Control)btnReplaceAll).Font) + LayoutHelpers.FormMargin;
			extraWidth = neededWidth - ((Control)btnReplaceAll).Width;
			if (extraWidth > 0)
			{
				((Control)btnReplaceAll).Width = neededWidth;
				((Control)btnReplaceAll).Location = new Point(((Control)btnReplaceAll).Location.X - extraWidth, ((Control)btnReplaceAll).Location.Y);
				((Control)btnReplace).Location = new Point(((Control)btnReplace).Location.X - extraWidth, ((Control)btnReplace).Location.Y);
				((Control)btnFind2).Location = new Point(((Control)btnFind2).Location.X - extraWidth, ((Control)btnFind2).Location.Y);
			}
		}

		protected override void attachEventHandlers()
		{
			((Control)btnFind1).Click += btnFind_Click;
			((Control)btnFind2).Click += btnFind_Click;
			((Control)btnReplace).Click += btnReplace_Click;
			((Control)btnReplaceAll).Click += btnReplaceAll_Click;
			((CheckBox)chkMatchCase1).CheckedChanged += chkMatchCase1_CheckedChanged;
			((CheckBox)chkMatchCase2).CheckedChanged += chkMatchCase2_CheckedChanged;
			((CheckBox)chkMatchWholeWord1).CheckedChanged += chkMatchWholeWord1_CheckedChanged;
			((CheckBox)chkMatchWholeWord2).CheckedChanged += chkMatchWholeWord2_CheckedChanged;
			((Control)cmbFind1).TextChanged += cmbFind1_TextChanged;
			// The mirror handler is attached to both the combo box and its edit control, so it
			// runs for changes raised by either.
			cmbFind1.EditControl.TextChanged += cmbFind1_TextChanged;
			((Control)cmbFind2).TextChanged += cmbFind2_TextChanged;
			cmbFind2.EditControl.TextChanged += cmbFind2_TextChanged;
			((Control)btnClose1).Click += btnClose_Click;
			((Control)btnClose2).Click += btnClose_Click;
			((Control)btnClose3).Click += btnClose_Click;
			((Control)txtGoto).TextChanged += delegate
			{
				int lineNumber = 0;
				if (!string.IsNullOrEmpty(((Control)txtGoto).Text))
				{
					lineNumber = AppHelpers.ToIntOrZero(((Control)txtGoto).Text);
				}
				if (lineNumber >= 1 && lineNumber <= Lines)
				{
					((Control)btnGoto).Enabled = true;
				}
				else
				{
					((Control)btnGoto).Enabled = false;
				}
			};
			((Control)txtGoto).KeyUp += delegate(object sender, KeyEventArgs e)
			{
				// Enter calls the click handler, which checks the range again on its own.
				if (e.KeyCode == Keys.Return)
				{
					btnGoto_Click(null, null);
				}
			};
			((Control)btnGoto).Click += btnGoto_Click;
			// KeyPreview makes the form's KeyPress see Enter and Escape before the focused control
			// does.
			base.FormClosing += formFindReplace_FormClosing;
			base.Load += formFindReplace_Load;
			base.Shown += formFindReplace_Shown;
			KeyPress += formFindReplace_KeyPress;
			base.KeyPreview = true;
		}

		private void btnGoto_Click(object sender, EventArgs e)
		{
			try
			{
				// Turns the 1-based input into a 0-based index, so "10" becomes 9. It is accepted
				// only from 0 to Lines-1, and the dialog closes before the caret moves.
				int lineIndex = AppHelpers.ToIntOrZero(((Control)txtGoto).Text) - 1;
				if (lineIndex >= 0 && lineIndex < Lines)
				{
					Close();
					frmScript.GotoLine(lineIndex);
				}
			}
			catch (Exception error)
			{
				AppHelpers.ShowErrorDialog(error, null);
			}
		}

		private void formFindReplace_KeyPress(object sender, KeyPressEventArgs e)
		{
			// When the active tab's find button already has focus, nothing happens here. Otherwise
			// a search runs and focus moves to that button.
			if (e.KeyChar == '\r')
			{
				HighlightableButton findButton = getActiveFindButton();
				if (!((Control)findButton).Focused)
				{
					btnFind_Click(null, null);
					((Control)findButton).Focus();
				}
			}
			else if (e.KeyChar == '\u001b')
			{
				hideForm();
			}
		}

		private void formFindReplace_Shown(object sender, EventArgs e)
		{
			// Any tab other than Find, including Go To, focuses the Replace tab's search box.
			if (tabControl.SelectedTab == ntpFind)
			{
				((Control)cmbFind1).Focus();
			}
			else
			{
				((Control)cmbFind2).Focus();
			}
		}

		private void btnReplaceAll_Click(object sender, EventArgs e)
		{
			try
			{
				string valueToFind;
				// History is saved only after validation passes, so empty search text or a missing
				// editor records nothing.
				if (validateFindValue(out valueToFind))
				{
					saveReplaceValue(((Control)cmbReplace).Text);
					frmScript.CurrentEditor?.ReplaceAll(valueToFind, ((Control)cmbReplace).Text);
				}
			}
			catch (Exception error)
			{
				AppHelpers.ShowErrorDialog(error, null);
			}
		}

		private void btnReplace_Click(object sender, EventArgs e)
		{
			try
			{
				string valueToFind;
				if (validateFindValue(out valueToFind))
				{
					saveReplaceValue(((Control)cmbReplace).Text);
					frmScript.CurrentEditor?.Replace(valueToFind, ((Control)cmbReplace).Text);
				}
			}
			catch (Exception error)
			{
				AppHelpers.ShowErrorDialog(error, null);
			}
		}

		/// <summary>
		/// The combo box gets the value only when the list takes it as new. Empty replacement text
		/// is recorded like any other value.
		/// </summary>
		private void saveReplaceValue(string valueToReplace)
		{
			if (previousReplaceValues == null)
			{
				previousReplaceValues = new List<string>();
			}
			if (addValueToList(valueToReplace, previousReplaceValues))
			{
				addValueToList(valueToReplace, cmbReplace);
			}
		}

		private void btnFind_Click(object sender, EventArgs e)
		{
			try
			{
				string valueToFind;
				if (validateFindValue(out valueToFind))
				{
					frmScript.CurrentEditor?.Find(valueToFind);
				}
			}
			catch (Exception error)
			{
				AppHelpers.ShowErrorDialog(error, null);
			}
		}

		/// <summary>
		/// Reads the search text and options from the selected tab's controls, and the Go To tab
		/// reads those of the Replace tab. It returns false for empty text or when there is no
		/// editor. For example, with history ["b","a"], searching "c" gives ["c","b","a"] and puts
		/// "c" at the top of both search combos, while searching "a" again changes nothing.
		/// </summary>
		private bool validateFindValue(out string valueToFind)
		{
			// These locals hide the static fields of the same names, so the stored options are
			// left unchanged here.
			bool matchCase;
			bool matchWholeWord;
			if (tabControl.SelectedTab == ntpFind)
			{
				valueToFind = ((Control)cmbFind1).Text;
				matchCase = ((CheckBox)chkMatchCase1).Checked;
				matchWholeWord = ((CheckBox)chkMatchWholeWord1).Checked;
			}
			else
			{
				valueToFind = ((Control)cmbFind2).Text;
				matchCase = ((CheckBox)chkMatchCase2).Checked;
				matchWholeWord = ((CheckBox)chkMatchWholeWord2).Checked;
			}
			if (!string.IsNullOrEmpty(valueToFind))
			{
				ScriptEditor currentEditor = frmScript.CurrentEditor;
				if (currentEditor != null)
				{
					currentEditor.SetSearchFlag(matchCase, matchWholeWord);
					previousFindValues = (previousFindValues ?? new List<string>());
					if (addValueToList(valueToFind, previousFindValues))
					{
						addValueToList(valueToFind, cmbFind1, cmbFind2);
					}
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Inserts at the top with no duplicate check; callers only call this after the list
		/// overload returns true.
		/// </summary>
		private void addValueToList(string valueToFind, ComboBoxWithDefaultText cmbFind1, ComboBoxWithDefaultText cmbFind2 = null)
		{
			cmbFind1.Items.Insert(0, (object)valueToFind);
			if (cmbFind2 != null)
			{
				cmbFind2.Items.Insert(0, (object)valueToFind);
			}
		}

		/// <summary>
		/// Returns true only when the value is newly inserted. Contains compares exactly, so "Foo"
		/// and "foo" are both kept.
		/// </summary>
		private bool addValueToList(string valueToFind, List<string> previousFindValues)
		{
			if (previousFindValues.Contains(valueToFind))
			{
				return false;
			}
			previousFindValues.Insert(0, valueToFind);
			return true;
		}

		/// <summary>
		/// Copies only when its own tab is selected. The copy then fires the other check box's
		/// handler, which does nothing because that tab is not selected, so the two never loop.
		/// </summary>
		private void chkMatchCase1_CheckedChanged(object sender, EventArgs e)
		{
			if (tabControl.SelectedTab == ntpFind)
			{
				((CheckBox)chkMatchCase2).Checked = ((CheckBox)chkMatchCase1).Checked;
			}
		}

		private void chkMatchCase2_CheckedChanged(object sender, EventArgs e)
		{
			if (tabControl.SelectedTab == ntpReplace)
			{
				((CheckBox)chkMatchCase1).Checked = ((CheckBox)chkMatchCase2).Checked;
			}
		}

		private void chkMatchWholeWord1_CheckedChanged(object sender, EventArgs e)
		{
			if (tabControl.SelectedTab == ntpFind)
			{
				((CheckBox)chkMatchWholeWord2).Checked = ((CheckBox)chkMatchWholeWord1).Checked;
			}
		}

		private void chkMatchWholeWord2_CheckedChanged(object sender, EventArgs e)
		{
			if (tabControl.SelectedTab == ntpReplace)
			{
				((CheckBox)chkMatchWholeWord1).Checked = ((CheckBox)chkMatchWholeWord2).Checked;
			}
		}

		/// <summary>
		/// Same one-way mirroring as the check boxes, applied to the two search texts.
		/// </summary>
		private void cmbFind1_TextChanged(object sender, EventArgs e)
		{
			if (tabControl.SelectedTab == ntpFind)
			{
				((Control)cmbFind2).Text = ((Control)cmbFind1).Text;
			}
		}

		private void cmbFind2_TextChanged(object sender, EventArgs e)
		{
			if (tabControl.SelectedTab == ntpReplace)
			{
				((Control)cmbFind1).Text = ((Control)cmbFind2).Text;
			}
		}

		private void btnClose_Click(object sender, EventArgs e)
		{
			hideForm();
		}

		/// <summary>
		/// Records the tab, hides the dialog and clears the editor's find/replace state.
		/// </summary>
		private void hideForm()
		{
			saveLastTab();
			Hide();
			frmScript.CurrentEditor?.ClearFindReplace();
		}

		/// <summary>
		/// A user close becomes a hide, and the close is cancelled so the instance can be reused;
		/// other close reasons go ahead. In both cases the Find tab's options are stored in the
		/// static fields.
		/// </summary>
		private void formFindReplace_FormClosing(object sender, FormClosingEventArgs e)
		{
			if (e.CloseReason == CloseReason.UserClosing)
			{
				hideForm();
				e.Cancel = true;
			}
			matchCase = ((CheckBox)chkMatchCase1).Checked;
			matchWholeWord = ((CheckBox)chkMatchWholeWord1).Checked;
			saveLastTab();
		}

		/// <summary>
		/// Any tab that is neither Replace nor Go To is stored as 0.
		/// </summary>
		private void saveLastTab()
		{
			if (tabControl.SelectedTab == ntpReplace)
			{
				LastTab = 1;
			}
			else if (tabControl.SelectedTab == ntpGoto)
			{
				LastTab = 2;
			}
			else
			{
				LastTab = 0;
			}
		}

		/// <summary>
		/// Applies the palette and check box sizing before restoring the saved settings.
		/// </summary>
		private void formFindReplace_Load(object sender, EventArgs e)
		{
			NUIManager.ApplyPalette(this);
			BackColor = NUIManager.Palette.Control;
			AppHelpers.ResizeCheckAndRadioButtons(ntpFind);
			AppHelpers.ResizeCheckAndRadioButtons(ntpReplace);
			loadPreviousSettings();
			((Control)cmbFind1).Focus();
		}

		/// <summary>
		/// Rebuilds the tab pages in a fixed order so that SelectedIndex matches the LastTab
		/// numbering. It then clears the placeholder texts and restores the options on both tabs.
		/// </summary>
		private void loadPreviousSettings()
		{
			((CollectionBase)tabControl.TabPages).Clear();
			tabControl.TabPages.Add(ntpFind);
			tabControl.TabPages.Add(ntpReplace);
			tabControl.TabPages.Add(ntpGoto);
			tabControl.SelectedIndex = LastTab;
			((Control)cmbFind1).Text = ((Control)cmbFind2).Text = (((Control)cmbReplace).Text = null);
			loadPreviousSettings(previousFindValues, cmbFind1, cmbFind2);
			loadPreviousSettings(previousReplaceValues, cmbReplace);
			((CheckBox)chkMatchCase1).Checked = (((CheckBox)chkMatchCase2).Checked = matchCase);
			((CheckBox)chkMatchWholeWord1).Checked = (((CheckBox)chkMatchWholeWord2).Checked = matchWholeWord);
		}

		/// <summary>
		/// Replaces the combo items with the history, most recent first, only when the history is
		/// non-empty. A null or empty history leaves the current items as they are.
		/// </summary>
		private void loadPreviousSettings(List<string> previousValues, ComboBoxWithDefaultText cmbFind1, ComboBoxWithDefaultText cmbFind2 = null)
		{
			if (previousValues != null && previousValues.Count != 0)
			{
				cmbFind1.Items.Clear();
				if (cmbFind2 != null)
				{
					cmbFind2.Items.Clear();
				}
				foreach (string previousValue in previousValues)
				{
					cmbFind1.Items.Add((object)previousValue);
					if (cmbFind2 != null)
					{
						cmbFind2.Items.Add((object)previousValue);
					}
				}
			}
		}

		/// <summary>
		/// A negative selectedTab means the value in LastTab is used. For example, Show(-1, 120, 7)
		/// with LastTab 2 selects Go To, sets Lines to 120 and selects the text "7". Null text
		/// becomes empty in the selected tab's search box.
		/// </summary>
		internal void Show(int selectedTab, int lines, int currentLine, string text = null)
		{
			loadPreviousSettings(previousFindValues, cmbFind1, cmbFind2);
			loadPreviousSettings(previousReplaceValues, cmbReplace);
			if (selectedTab < 0)
			{
				selectedTab = LastTab;
			}
			tabControl.SelectedIndex = selectedTab;
			((Control)tabControl).Refresh();
			// Lines is set before txtGoto's text, because changing that text runs the handler that
			// checks the Go To button against Lines.
			Lines = lines;
			lblGoto.Text = string.Format(Localizer2.GetLocalizedString("10542"), lines);
			((Control)txtGoto).Text = currentLine.ToString();
			if (selectedTab == 0)
			{
				((Control)cmbFind1).Text = (text ?? string.Empty);
				((Control)cmbFind1).Focus();
			}
			else if (selectedTab == 1)
			{
				((Control)cmbFind2).Text = (text ?? string.Empty);
				((Control)cmbFind2).Focus();
			}
			else if (selectedTab == 2)
			{
				((TextBoxBase)txtGoto).SelectAll();
				((Control)txtGoto).Focus();
			}
		}

		/// <summary>
		/// Disposes the component container only on an explicit dispose, then defers to the base
		/// form.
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
		/// Builds all controls at fixed positions. setText replaces these captions,
		/// loadPreviousSettings clears the placeholder combo texts, and Show sets txtGoto's text.
		/// </summary>
		private void InitializeComponent()
		{
			tabControl = new Control4();
			ntpFind = new NTabPage();
			chkMatchWholeWord1 = new NCheckBox();
			chkMatchCase1 = new NCheckBox();
			btnFind1 = new HighlightableButton();
			btnClose1 = new HighlightableButton();
			cmbFind1 = new ComboBoxWithDefaultText();
			lblFind1 = new Label();
			ntpReplace = new NTabPage();
			chkMatchWholeWord2 = new NCheckBox();
			chkMatchCase2 = new NCheckBox();
			cmbFind2 = new ComboBoxWithDefaultText();
			cmbReplace = new ComboBoxWithDefaultText();
			btnFind2 = new HighlightableButton();
			btnReplace = new HighlightableButton();
			btnReplaceAll = new HighlightableButton();
			btnClose2 = new HighlightableButton();
			lblReplace = new Label();
			lblFind2 = new Label();
			ntpGoto = new NTabPage();
			btnGoto = new HighlightableButton();
			btnClose3 = new HighlightableButton();
			txtGoto = new CaptionTextBox();
			lblGoto = new Label();
			((Control)tabControl).SuspendLayout();
			((Control)ntpFind).SuspendLayout();
			((Control)ntpReplace).SuspendLayout();
			((Control)ntpGoto).SuspendLayout();
			base.SuspendLayout();
			tabControl.CloseTabOnMiddleClick = false;
			((Control)tabControl).Controls.Add(ntpFind);
			((Control)tabControl).Controls.Add(ntpReplace);
			((Control)tabControl).Controls.Add(ntpGoto);
			tabControl.HasArrows = false;
			((Control)tabControl).Location = new Point(12, 12);
			((Control)tabControl).Name = "ntc";
			((Control)tabControl).Padding = new Padding(4, 29, 4, 4);
			tabControl.Selectable = true;
			tabControl.SelectedIndex = 2;
			tabControl.ShowFocusRect = false;
			((Control)tabControl).Size = new Size(500, 179);
			tabControl.TabCurveWidth = 0;
			tabControl.TabFitMode = TabFitMode.Scroll;
			((Control)tabControl).TabIndex = 0;
			((Control)ntpFind).Controls.Add(chkMatchWholeWord1);
			((Control)ntpFind).Controls.Add(chkMatchCase1);
			((Control)ntpFind).Controls.Add(btnFind1);
			((Control)ntpFind).Controls.Add(btnClose1);
			((Control)ntpFind).Controls.Add(cmbFind1);
			((Control)ntpFind).Controls.Add(lblFind1);
			((Control)ntpFind).Location = new Point(4, 29);
			((Control)ntpFind).Name = "ntpFind";
			((Control)ntpFind).Size = new Size(492, 146);
			((Control)ntpFind).TabIndex = 1;
			((Control)ntpFind).Text = "Find";
			((Control)chkMatchWholeWord1).AutoSize = true;
			chkMatchWholeWord1.ButtonProperties.BorderOffset = 2;
			((Control)chkMatchWholeWord1).Location = new Point(271, 91);
			((Control)chkMatchWholeWord1).Name = "chkMatchWholeWord1";
			((Control)chkMatchWholeWord1).Size = new Size(113, 17);
			((Control)chkMatchWholeWord1).TabIndex = 3;
			((Control)chkMatchWholeWord1).Text = "Match whole word";
			((Control)chkMatchCase1).AutoSize = true;
			chkMatchCase1.ButtonProperties.BorderOffset = 2;
			((Control)chkMatchCase1).Location = new Point(116, 91);
			((Control)chkMatchCase1).Name = "chkMatchCase1";
			((Control)chkMatchCase1).Size = new Size(82, 17);
			((Control)chkMatchCase1).TabIndex = 2;
			((Control)chkMatchCase1).Text = "Match case";
			((Control)btnFind1).Location = new Point(333, 120);
			((Control)btnFind1).Name = "btnFind1";
			((Control)btnFind1).Size = new Size(75, 23);
			((Control)btnFind1).TabIndex = 8;
			((Control)btnFind1).Text = "Find Next";
			((ButtonBase)btnFind1).UseVisualStyleBackColor = false;
			((Control)btnClose1).Location = new Point(414, 120);
			((Control)btnClose1).Name = "btnClose1";
			((Control)btnClose1).Size = new Size(75, 23);
			((Control)btnClose1).TabIndex = 9;
			((Control)btnClose1).Text = "Close";
			((ButtonBase)btnClose1).UseVisualStyleBackColor = false;
			cmbFind1.DefaultText = null;
			cmbFind1.ListProperties.CheckBoxDataMember = "";
			cmbFind1.ListProperties.DataSource = null;
			cmbFind1.ListProperties.DisplayMember = "";
			((Control)cmbFind1).Location = new Point(118, 23);
			((Control)cmbFind1).Name = "cmbFind1";
			((Control)cmbFind1).Size = new Size(349, 22);
			((Control)cmbFind1).TabIndex = 1;
			((Control)cmbFind1).Text = "tComboBox2";
			lblFind1.AutoSize = true;
			lblFind1.Location = new Point(16, 26);
			lblFind1.Name = "lblFind1";
			lblFind1.Size = new Size(30, 13);
			lblFind1.TabIndex = 8;
			lblFind1.Text = "Find:";
			((Control)ntpReplace).Controls.Add(chkMatchWholeWord2);
			((Control)ntpReplace).Controls.Add(chkMatchCase2);
			((Control)ntpReplace).Controls.Add(cmbFind2);
			((Control)ntpReplace).Controls.Add(cmbReplace);
			((Control)ntpReplace).Controls.Add(btnFind2);
			((Control)ntpReplace).Controls.Add(btnReplace);
			((Control)ntpReplace).Controls.Add(btnReplaceAll);
			((Control)ntpReplace).Controls.Add(btnClose2);
			((Control)ntpReplace).Controls.Add(lblReplace);
			((Control)ntpReplace).Controls.Add(lblFind2);
			((Control)ntpReplace).Location = new Point(4, 29);
			((Control)ntpReplace).Name = "ntpReplace";
			((Control)ntpReplace).Size = new Size(492, 146);
			((Control)ntpReplace).TabIndex = 2;
			((Control)ntpReplace).Text = "Replace";
			((Control)chkMatchWholeWord2).AutoSize = true;
			chkMatchWholeWord2.ButtonProperties.BorderOffset = 2;
			((Control)chkMatchWholeWord2).Location = new Point(271, 91);
			((Control)chkMatchWholeWord2).Name = "chkMatchWholeWord2";
			((Control)chkMatchWholeWord2).Size = new Size(113, 17);
			((Control)chkMatchWholeWord2).TabIndex = 5;
			((Control)chkMatchWholeWord2).Text = "Match whole word";
			((Control)chkMatchCase2).AutoSize = true;
			chkMatchCase2.ButtonProperties.BorderOffset = 2;
			((Control)chkMatchCase2).Location = new Point(116, 91);
			((Control)chkMatchCase2).Name = "chkMatchCase2";
			((Control)chkMatchCase2).Size = new Size(82, 17);
			((Control)chkMatchCase2).TabIndex = 3;
			((Control)chkMatchCase2).Text = "Match case";
			cmbFind2.DefaultText = null;
			cmbFind2.ListProperties.CheckBoxDataMember = "";
			cmbFind2.ListProperties.DataSource = null;
			cmbFind2.ListProperties.DisplayMember = "";
			((Control)cmbFind2).Location = new Point(118, 23);
			((Control)cmbFind2).Name = "cmbFind2";
			((Control)cmbFind2).Size = new Size(349, 22);
			((Control)cmbFind2).TabIndex = 1;
			((Control)cmbFind2).Text = "tComboBox2";
			cmbReplace.DefaultText = null;
			cmbReplace.ListProperties.CheckBoxDataMember = "";
			cmbReplace.ListProperties.DataSource = null;
			cmbReplace.ListProperties.DisplayMember = "";
			((Control)cmbReplace).Location = new Point(118, 57);
			((Control)cmbReplace).Name = "cmbReplace";
			((Control)cmbReplace).Size = new Size(349, 22);
			((Control)cmbReplace).TabIndex = 2;
			((Control)cmbReplace).Text = "tComboBox1";
			((Control)btnFind2).Location = new Point(171, 120);
			((Control)btnFind2).Name = "btnFind2";
			((Control)btnFind2).Size = new Size(75, 23);
			((Control)btnFind2).TabIndex = 6;
			((Control)btnFind2).Text = "Find Next";
			((ButtonBase)btnFind2).UseVisualStyleBackColor = false;
			((Control)btnReplace).Location = new Point(252, 120);
			((Control)btnReplace).Name = "btnReplace";
			((Control)btnReplace).Size = new Size(75, 23);
			((Control)btnReplace).TabIndex = 7;
			((Control)btnReplace).Text = "Replace";
			((ButtonBase)btnReplace).UseVisualStyleBackColor = false;
			((Control)btnReplaceAll).Location = new Point(333, 120);
			((Control)btnReplaceAll).Name = "btnReplaceAll";
			((Control)btnReplaceAll).Size = new Size(75, 23);
			((Control)btnReplaceAll).TabIndex = 8;
			((Control)btnReplaceAll).Text = "Replace All";
			((ButtonBase)btnReplaceAll).UseVisualStyleBackColor = false;
			((Control)btnClose2).Location = new Point(414, 120);
			((Control)btnClose2).Name = "btnClose2";
			((Control)btnClose2).Size = new Size(75, 23);
			((Control)btnClose2).TabIndex = 9;
			((Control)btnClose2).Text = "Close";
			((ButtonBase)btnClose2).UseVisualStyleBackColor = false;
			lblReplace.AutoSize = true;
			lblReplace.Location = new Point(16, 60);
			lblReplace.Name = "lblReplace";
			lblReplace.Size = new Size(72, 13);
			lblReplace.TabIndex = 1;
			lblReplace.Text = "Replace with:";
			lblFind2.AutoSize = true;
			lblFind2.Location = new Point(16, 26);
			lblFind2.Name = "lblFind2";
			lblFind2.Size = new Size(30, 13);
			lblFind2.TabIndex = 0;
			lblFind2.Text = "Find:";
			((Control)ntpGoto).Controls.Add(btnGoto);
			((Control)ntpGoto).Controls.Add(btnClose3);
			((Control)ntpGoto).Controls.Add(txtGoto);
			((Control)ntpGoto).Controls.Add(lblGoto);
			((Control)ntpGoto).Location = new Point(4, 29);
			((Control)ntpGoto).Name = "ntpGoto";
			((Control)ntpGoto).Size = new Size(492, 146);
			((Control)ntpGoto).TabIndex = 3;
			((Control)ntpGoto).Text = "Goto";
			((Control)btnGoto).Location = new Point(333, 120);
			((Control)btnGoto).Name = "btnGoto";
			((Control)btnGoto).Size = new Size(75, 23);
			((Control)btnGoto).TabIndex = 11;
			((Control)btnGoto).Text = "Find Next";
			((ButtonBase)btnGoto).UseVisualStyleBackColor = false;
			((Control)btnClose3).Location = new Point(414, 120);
			((Control)btnClose3).Name = "btnClose3";
			((Control)btnClose3).Size = new Size(75, 23);
			((Control)btnClose3).TabIndex = 13;
			((Control)btnClose3).Text = "Close";
			((ButtonBase)btnClose3).UseVisualStyleBackColor = false;
			txtGoto.Caption = null;
			txtGoto.SetPasteFilterEnabled(false);
			((Control)txtGoto).Location = new Point(19, 42);
			((Control)txtGoto).Name = "txtGoto";
			((Control)txtGoto).Size = new Size(268, 21);
			((Control)txtGoto).TabIndex = 10;
			((Control)txtGoto).Text = "tComboBox2";
			lblGoto.AutoSize = true;
			lblGoto.Location = new Point(16, 26);
			lblGoto.Name = "lblGoto";
			lblGoto.Size = new Size(30, 13);
			lblGoto.TabIndex = 12;
			lblGoto.Text = "Find:";
			base.AutoScaleDimensions = new SizeF(6f, 13f);
			base.AutoScaleMode = AutoScaleMode.Font;
			base.ClientSize = new Size(524, 203);
			base.Controls.Add(tabControl);
			base.Name = "FormFindReplace";
			Text = "FormFindReplace";
			((Control)tabControl).ResumeLayout(false);
			((Control)ntpFind).ResumeLayout(false);
			((Control)ntpFind).PerformLayout();
			((Control)ntpReplace).ResumeLayout(false);
			((Control)ntpReplace).PerformLayout();
			((Control)ntpGoto).ResumeLayout(false);
			((Control)ntpGoto).PerformLayout();
			base.ResumeLayout(false);
		}

		private void initializeControls()
		{
			// Applies the shared dialog setup and button theme before the three combo boxes are
			// made editable.
			AppHelpers.ConfigureDialog(this, null, null, FormMain.ApplyButtonTheme);
			cmbFind1.Editable = true;
			cmbFind2.Editable = true;
			cmbReplace.Editable = true;
		}

		/// <summary>
		/// Any tab other than Find, including Go To, returns the Replace tab's Find button.
		/// </summary>
		private HighlightableButton getActiveFindButton()
		{
			if (tabControl.SelectedTab != ntpFind)
			{
				return btnFind2;
			}
			return btnFind1;
		}
	}
}

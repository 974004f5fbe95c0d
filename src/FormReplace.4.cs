using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Nevron.GraphicsCore;
using Nevron.UI.WinForm.Controls;
using TatukGIS.NDK;

public partial class FormReplace : HelpAwareForm
{
	/// <summary>
	/// Routes one value to the setter for its object type. Some paths add follow-up work. With
	/// flags[0] false every value goes straight to SetShapeAttribute.
	/// </summary>
	private static void ApplyShapeChange(List<int> indexes, List<bool> flags, TGIS_Shape shape, string fieldName, string value, List<PCSWMM.LyrProp.TField> expressionFields, StringBuilder log, ref bool confirmed)
	{
		bool flag = flags[0];
		FormMain formMain = AppContext.MainForm;
		if (!flag)
		{
			formMain.SetShapeAttribute(shape, fieldName, value, false, expressionFields, false);
			return;
		}
		bool flag2 = flags[1];
		bool flag3 = flags[3];
		bool item = flags[4];
		bool item2 = flags[5];
		bool item3 = flags[7];
		bool item4 = flags[15];
		bool item5 = flags[17];
		int num = indexes[0];
		int item6 = indexes[2];
		if (flag3)
		{
			formMain.SetShapeAttribute(shape, fieldName, value, false, expressionFields, false);
		}
		else if (item4)
		{
			formMain.SetShapeAttribute(shape, fieldName, value, false, expressionFields, false);
			// Extra step when a "no" value is written on this path and the model flag allows it:
			// the shape is registered in a summary keyed by its name, with its Outlet field as the
			// label.
			if (!formMain.method_12().bool_1 || !AppHelpers.EqualsIgnoreCaseTrimmed(value, "no"))
			{
				return;
			}
			string uniqueKey = ShapeExtensions.GetName(shape);
			SubcatchSummary summary = new SubcatchSummary(formMain.method_12());
			summary.Name = uniqueKey;
			summary.Label = AppHelpers.GetShapeFieldString(shape, "Outlet");
			formMain.method_12().method_38(summary);
		}
		else if (flag2)
		{
			string text = ShapeExtensions.GetName(shape);
			if (item)
			{
				formMain.SetShapeAttribute(shape, fieldName, value, false, expressionFields, false);
			}
			else
			{
				formMain.SetShapeAttribute(shape, fieldName, value, false, expressionFields, false);
				if (item3)
				{
					if (num == 5)
					{
						formMain.AppendShapeSlope(shape, log);
					}
					else
					{
						formMain.ComputeLinkSlopes(text);
					}
				}
				else if (item2 && AppHelpers.EqualsIgnoreCaseTrimmed(AppHelpers.GetShapeFieldString(shape, fieldName), "no"))
				{
					// The question is asked once per run. After one Yes, later shapes on this path
					// go through without asking. After No, it is asked again for the next shape.
					if (!confirmed && FormMessage.ShowTextWithKindAndIcon(Localizer2.GetLocalizedString("708"), MessageButtons.YesNo, MessageBoxIcon.Question) == PCSWMM.Utility.DlgResult.Yes)
					{
						confirmed = true;
					}
					if (confirmed)
					{
						formMain.gclass27_0.method_69(shape, false);
					}
				}
			}
		}
		else if (item5)
		{
			string text2 = ShapeExtensions.GetName(shape);
			SeasonalPatterns.SetPatternValue(shape, text2, fieldName, item6, value, expressionFields);
		}
		else
		{
			formMain.SetShapeAttribute(shape, fieldName, value, false, expressionFields, false);
		}
	}

	private void ShowGridAsText()
	{
		StringBuilder stringBuilder = new StringBuilder();
		if (grid.Items.Count > 0)
		{
			stringBuilder.AppendLine(AppHelpers.BuildCopyrightLine(baseTitle, tgis_LayerVector_0.Caption));
			string text = null;
			for (int i = 0; i < grid.Columns.Count; i++)
			{
				// Header cells are padded to 10 characters and tab-separated.
				text = ((i != 0) ? (text + "\t" + AppHelpers.PadWithSpaces(10, grid.Columns[i].Text)) : AppHelpers.PadWithSpaces(10, grid.Columns[i].Text));
			}
			stringBuilder.AppendLine(text);
			stringBuilder.AppendLine("----------------------------------------------------------------------");
			for (int j = 0; j < grid.Items.Count; j++)
			{
				for (int k = 0; k < grid.Items[j].SubItems.Count; k++)
				{
					// Column 0 restarts the row text, so text carried over from the header or
					// previous row is dropped.
					text = ((k != 0) ? (text + "\t" + AppHelpers.PadWithSpaces(10, grid.Items[j].SubItems[k].Text)) : AppHelpers.PadWithSpaces(10, grid.Items[j].SubItems[0].Text));
				}
				stringBuilder.AppendLine(text);
			}
			if (stringBuilder.Length > 0)
			{
				FormTextEditor formTextEditor = new FormTextEditor(mainForm, true, Text)
				{
					showActionButton = false
				};
				formTextEditor.SetEditorText(stringBuilder.ToString());
				formTextEditor.ShowDialog();
			}
		}
	}

	/// <summary>
	/// A three-column grid is handled by CommitChanges instead of the per-entry update below.
	/// </summary>
	private void ApplyChanges()
	{
		if (grid.Columns.Count == 3)
		{
			CommitChanges();
			return;
		}
		ObjectEntry[] array = null;
		string text = FormSelect.GetSelectedAttributeName(cmbAttribute);
		if (btnApply.Tag is ObjectEntry[])
		{
			array = (ObjectEntry[])btnApply.Tag;
		}
		// The map viewer is locked during the bulk update and always released, even if an update
		// throws.
		ViewerLock viewerLock = new ViewerLock(mainForm.tgis_ViewerWnd_0);
		try
		{
			ApplyToLayer(array, selectionFlags, attributeIndexes, tgis_LayerVector_0, text);
		}
		finally
		{
			viewerLock.ReleaseLock();
		}
		ShowChangedCount(grid.Items.Count);
	}

	/// <summary>
	/// Applies each entry's Text to its shape. Failures are counted and logged instead of stopping
	/// the run. If no log is passed in, one is created here and written to the log window at the
	/// end. A caller-supplied log is left for the caller to report.
	/// </summary>
	internal static void ApplyToLayer(ObjectEntry[] entries, List<bool> flags, List<int> indexes, TGIS_LayerVector layer, string fieldName, StringBuilder log = null)
	{
		bool confirmed = false;
		FormMain fm = AppContext.MainForm;
		ShapeAttributeValidator sft = new ShapeAttributeValidator(fm, layer?.Name);
		bool item = flags[1];
		int item2 = indexes[1];
		int item3 = indexes[2];
		bool num = fm.method_11().method_3(layer);
		// Nothing is applied or refreshed for a null or empty entry list.
		if (entries == null || entries.Length == 0)
		{
			return;
		}
		List<PCSWMM.LyrProp.TField> expressionFields = LayerFieldConfig.GetFieldsByAttribute(layer, fieldName);
		bool flag = false;
		if (log == null)
		{
			log = new StringBuilder();
			flag = true;
		}
		int num2 = 0;
		List<long> list = new List<long>();
		for (int i = 0; i < entries.Length; i++)
		{
			ObjectEntry entry = entries[i];
			if (entries[i] == null)
			{
				continue;
			}
			// A non-empty Tag carries an error message recorded before this call; the entry counts
			// as a failure and is not applied.
			if (!string.IsNullOrEmpty(entry.Tag))
			{
				num2++;
				log.AppendLine(entry.Tag);
				continue;
			}
			TGIS_Shape shape = layer.GetShape(entry.Handle);
			if (shape == null)
			{
				num2++;
				log.AppendLine(string.Format(Localizer2.GetLocalizedString("2688"), entry.Key, layer.Caption, entry.Handle));
				continue;
			}
			// Edits go to the editable copy returned here. The original shape from GetShape is not
			// modified.
			shape = shape.MakeEditable();
			// Handles of every shape reached are collected, including ones that later fail
			// validation, for the bulk update below.
			list.Add(entry.Handle);
			if (item)
			{
				// The validator's error is cleared first, so a failure logs only its own message.
				sft.lastError = string.Empty;
				if (!sft.SetAttributeValue(item2, entry.Label, shape, item3, entry.Text))
				{
					num2++;
					log.AppendLine(sft.lastError);
					continue;
				}
			}
			else if (num)
			{
				fm.method_11().SetFieldValue(shape, fieldName, entry.Text);
			}
			ApplyShapeChange(indexes, flags, shape, fieldName, entry.Text, expressionFields, log, ref confirmed);
		}
		int num4 = fm.GetLayerNameIndex(layer.Name);
		if (fm.ModelBridge.class702_0.IsColumnName(num4, fieldName))
		{
			fm.ModelBridge.class702_0.RecalculateLayer(layer, list);
		}
		RefreshAfterChange(indexes, flags, layer, fieldName, expressionFields.Count > 0);
		// Changing X or Y moves features, so the viewer is unlocked, if needed, before redrawing.
		if (num && (AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "X") || AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "Y")))
		{
			if (fm.tgis_ViewerWnd_0.IsLocked)
			{
				fm.tgis_ViewerWnd_0.Unlock();
			}
			fm.RefreshViewer();
		}
		fm.AddFieldExpression(layer, fieldName);
		if (log.Length > 0 && flag)
		{
			// The summary reports failures out of the total entry count, nulls included.
			string text = string.Format(Localizer2.GetLocalizedString("1119"), num2, entries.Length);
			text = text + "\r\n\r\n" + log.ToString();
			fm.WriteLogMessage(text, AppConstants.ApplicationTitle);
			log.Length = 0;
		}
	}

	private void grid_MouseUp(object sender, MouseEventArgs e)
	{
		try
		{
			if (isClosing)
			{
				SyncSelection();
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}

	private void grid_KeyUp(object sender, KeyEventArgs e)
	{
		if (isClosing)
		{
			SyncSelection();
		}
	}

	/// <summary>
	/// Selection changes only set a flag. The sync runs once on the following mouse or key release
	/// instead of for every intermediate index change.
	/// </summary>
	private void grid_SelectedIndexChanged(object sender, EventArgs e)
	{
		isClosing = true;
	}

	private TGIS_Shape GetShapeFromItem(ListViewItem item)
	{
		long uid = (long)item.Tag;
		return tgis_LayerVector_0.GetShape(uid);
	}

	private void SyncSelection()
	{
		isClosing = false;
		new ShapeSelection(grid, chkCenterSelection.Checked, false, null).ProcessSelectedShapes(GetShapeFromItem, tgis_LayerVector_0, null);
	}

	private void chkCenterSelection_CheckedChanged(object sender, EventArgs e)
	{
		if (chkCenterSelection.Checked)
		{
			mainForm.ZoomToLayers(true);
		}
		grid.Focus();
	}

	private void txtExpression_MouseLeave(object sender, EventArgs e)
	{
		refreshTimer.Enabled = false;
		if (tooltip == null)
		{
			return;
		}
		try
		{
			tooltip.Heading.Text = null;
			tooltip.Content.Text = null;
			tooltip.Heading.Tag = null;
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}

	private void txtExpression_MouseEnter(object sender, EventArgs e)
	{
		refreshTimer.Enabled = true;
	}

	private void refreshTimer_Tick(object sender, EventArgs e)
	{
		try
		{
			if (Control.MouseButtons != MouseButtons.None)
			{
				return;
			}
			Point mousePosition = Control.MousePosition;
			mousePosition = txtExpression.PointToClient(mousePosition);
			int charIndexFromPosition = txtExpression.GetCharIndexFromPosition(mousePosition);
			string text = txtExpression.Text;
			PCSWMM.LyrProp.TField tField = null;
			if (charIndexFromPosition > 0)
			{
				int start = -1;
				int end = -1;
				// The field name is the text between '[' and ']' around the mouse. A space on
				// either side means the mouse is not inside a bracketed name.
				for (int i = charIndexFromPosition; i >= 0; i--)
				{
					if (text[i] == ' ')
					{
						break;
					}
					if (text[i] == '[')
					{
						start = i + 1;
						break;
					}
				}
				if (start >= 0)
				{
					for (int j = charIndexFromPosition; j < text.Length; j++)
					{
						if (text[j] == ' ')
						{
							break;
						}
						if (text[j] == ']')
						{
							end = j;
							break;
						}
					}
				}
				if (start >= 0 && end > start)
				{
					text = text.Substring(start, end - start);
					tField = PCSWMM.LyrProp.TField.smethod_0(tgis_LayerVector_0, text);
				}
			}
			if (tField == null)
			{
				if (tooltip.Heading.Text != null)
				{
					tooltip.RemoveTooltip();
					tooltip.Heading.Text = null;
					tooltip.Content.Text = null;
					tooltip.Heading.Tag = null;
				}
				return;
			}
			// Heading is "Long name [Name]", or "Name [Name]" when there is no long name. It also
			// acts as the cache key, so the tooltip is rebuilt only when the field under the mouse
			// changes.
			string str = ((!string.IsNullOrEmpty(tField.LongName)) ? string.Format("{0} [{1}]", tField.LongName, tField.Name) : string.Format("{0} [{0}]", tField.Name));
			if (tooltip.Heading.Text != str)
			{
				tooltip.Heading.Text = str;
				string text2 = tField.Description;
				if (!string.IsNullOrEmpty(tField.Units))
				{
					string text3 = "(" + tField.Units + ")";
					// Units are appended only if the description does not already end with them.
					if (!text2.EndsWith(text3))
					{
						text2 = text2 + " " + text3;
					}
				}
				tooltip.Content.Text = text2;
				if (text2 == null)
				{
					tooltip.Heading.Tag = null;
					tooltip.RemoveTooltip();
				}
				else
				{
					tooltip.SetTooltip(txtExpression);
				}
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}

	/// <summary>
	/// Finds the function call around the caret. argumentIndex is the number of commas between the
	/// call's opening parenthesis and the caret at the outer nesting level. nameStart and callEnd
	/// mark the span from the name to the matching ')'. Returns null when no call encloses the
	/// caret.
	/// </summary>
	private string GetFunctionName(bool atOpeningParenthesis, out int argumentIndex, out int nameStart, out int callEnd)
	{
		argumentIndex = -1;
		// Comma counters per nesting depth; a comma deeper than 87 levels stops the scan.
		int[] array = new int[88];
		string text = null;
		bool flag = false;
		string text2 = txtExpression.Text;
		// Scanning starts one character before the caret, so a comma just typed is not yet
		// counted.
		int num = txtExpression.SelectionStart - 1;
		nameStart = (callEnd = num);
		if (string.IsNullOrEmpty(text2))
		{
			return null;
		}
		if (num >= text2.Length)
		{
			num = text2.Length - 1;
		}
		// When '(' is being typed, the caret itself is the call's opening position, so no backward
		// scan is needed.
		if (atOpeningParenthesis)
		{
			flag = true;
			num = txtExpression.SelectionStart;
		}
		else
		{
			int num2 = 0;
			int num3 = 0;
			// Walks left. A ')' moves one level deeper and its '(' moves back out. Commas count
			// only at their own depth, so in "ROUND(MAX(a,b), |" array[0] ends as 1 and the inner
			// comma is ignored.
			for (int num4 = num; num4 >= 0; num4--)
			{
				if (text2[num4] == ',')
				{
					if (num3 >= 0 && num3 < array.Length)
					{
						array[num3]++;
						continue;
					}
					break;
				}
				if (text2[num4] == '(')
				{
					if (num2 == 0)
					{
						flag = true;
						num = num4;
						break;
					}
					num2--;
					num3--;
				}
				else if (text2[num4] == ')')
				{
					num2++;
					num3++;
				}
			}
		}
		if (flag)
		{
			int num5 = 0;
			// The name is the run of letters just before '('. Digits end it, so "LOG10(" yields no
			// letters.
			for (int num6 = num - 1; num6 >= 0; num6--)
			{
				if (!char.IsLetter(text2[num6]))
				{
					num5 = num6 + 1;
					break;
				}
			}
			if (num > num5)
			{
				nameStart = (callEnd = num5);
				text = text2.Substring(num5, num - num5);
			}
			else if (num == num5 && num5 >= 5)
			{
				string text3 = text2.Substring(num5 - 5, 5);
				if (text3.ToLower() == "log10")
				{
					nameStart = (callEnd = num5 - 5);
					text = text3;
				}
			}
			int num7 = 0;
			// Forward scan to the ')' that balances the call's '('. If none is found, callEnd
			// stays at nameStart.
			for (int num8 = num; num8 < text2.Length; num8++)
			{
				if (text2[num8] == '(')
				{
					num7++;
					continue;
				}
				if (text2[num8] == ')')
				{
					num7--;
					if (num7 == 0)
					{
						callEnd = num8;
						break;
					}
				}
			}
			// Only the outer-level count matters; deeper counts belong to nested calls.
			argumentIndex = array[0];
		}
		return text;
	}

	private void HideSuggestion()
	{
		suggestionPopup.HeaderLabel.Tag = null;
		suggestionPopup.HeaderLabel.Text = null;
		suggestionPopup.FooterLabel.Text = null;
		suggestionPopup.Visible = false;
		// -99 cannot equal any argumentIndex, so the next matching call always redraws.
		selectionAnchor = -99;
	}

	private bool ShowSuggestion(bool atOpeningParenthesis, bool nextArgument)
	{
		try
		{
			int argumentIndex;
			int nameStart;
			int callEnd;
			string text = GetFunctionName(atOpeningParenthesis, out argumentIndex, out nameStart, out callEnd);
			if (text == null)
			{
				HideSuggestion();
			}
			else
			{
				if (nextArgument)
				{
					argumentIndex++;
				}
				FunctionDescriptor[] array;
				if (isAggregateMode)
				{
					// Aggregate mode offers math functions, or the limited set when restricted or
					// editing is allowed. Otherwise only string functions apply.
					array = ((!isRestricted && !allowEditing) ? GetMathFunctions() : GetLimitedFunctions());
				}
				else
				{
					array = GetStringFunctions();
				}
				text = text.ToUpper();
				for (int i = 0; i < array.Length; i++)
				{
					if (!(text == array[i].UpperName))
					{
						continue;
					}
					int num = -1;
					object tag = suggestionPopup.HeaderLabel.Tag;
					if (tag is int)
					{
						num = (int)tag;
					}
					// Nothing changes while the same function and argument stay shown in a visible
					// popup.
					if (i != num || selectionAnchor != argumentIndex || !suggestionPopup.Visible)
					{
						suggestionPopup.HeaderLabel.Tag = i;
						// Same function but a different argument only rewrites the signature, so
						// the help text and layout are kept.
						if (i == num && selectionAnchor != argumentIndex && suggestionPopup.Visible)
						{
							selectionAnchor = argumentIndex;
							suggestionPopup.HeaderLabel.Text = array[i].BuildSignature(argumentIndex);
							suggestionPopup.Redraw();
						}
						else
						{
							// A new function, or a hidden popup, rebuilds everything and returns
							// focus to the editor, because showing the panel can take it away.
							selectionAnchor = argumentIndex;
							suggestionPopup.HeaderLabel.Text = array[i].BuildSignature(argumentIndex);
							suggestionPopup.FooterLabel.Text = array[i].BuildHelpHtml();
							ShowSuggestionPanel();
							txtExpression.Focus();
						}
					}
					return true;
				}
				HideSuggestion();
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		return false;
	}

	private void ShowSuggestionPanel()
	{
		SizeSuggestionPanel();
		suggestionPopup.Visible = true;
	}

	private void SizeSuggestionPanel()
	{
		NSize fitSize = new NSize(editorHost.Width - 12, 0);
		suggestionPopup.ApplyAnchoredBounds(fitSize);
		// If the signature is wider than the editor, the form's minimum width grows by the
		// difference. It is never shrunk back.
		int num = suggestionPopup.ContentWidth - txtExpression.Width + 12;
		if (num > 0)
		{
			MinimumSize = new System.Drawing.Size(MinimumSize.Width + num, MinimumSize.Height);
		}
	}

	private void txtExpression_KeyDown(object sender, KeyEventArgs e)
	{
		if (!e.Control || e.KeyCode != Keys.V)
		{
			return;
		}
		// Ctrl+V is swallowed when the clipboard holds no text, so only text pastes reach the rich
		// text box.
		if (!string.IsNullOrEmpty((string)Clipboard.GetData("Text")))
		{
			e.Handled = false;
		}
		else
		{
			e.Handled = true;
		}
	}

	private void txtExpression_KeyUp(object sender, KeyEventArgs e)
	{
		if (e.Modifiers != Keys.None)
		{
			return;
		}
		// Caret-moving keys and Backspace re-evaluate the function hint. Keys that can add or
		// remove a ';' or a line break recolor the text.
		if (e.KeyCode != Keys.Left && e.KeyCode != Keys.Right && e.KeyCode != Keys.Up && e.KeyCode != Keys.Down && e.KeyCode != Keys.Prior && e.KeyCode != Keys.Next && e.KeyCode != Keys.Back && e.KeyCode != Keys.Home && e.KeyCode != Keys.End)
		{
			// 186 is checked alongside OemSemicolon, so the ';' key is caught whether KeyCode or
			// KeyValue reports it.
			if (e.KeyCode == Keys.OemSemicolon || e.KeyValue == 186)
			{
				HighlightSemicolons();
			}
			else if (e.KeyCode == Keys.Return)
			{
				HighlightSemicolons();
			}
			else if (e.KeyCode == Keys.Delete)
			{
				HighlightSemicolons();
			}
		}
		else
		{
			ShowSuggestion(false, false);
			if (e.KeyCode == Keys.Back)
			{
				HighlightSemicolons();
			}
		}
	}

	private void HighlightSemicolons()
	{
		ColorStatements(txtExpression);
	}

	/// <summary>
	/// Colors each ';' through the end of its line green and everything else in the default text
	/// color. The caller's selection is restored afterwards.
	/// </summary>
	private static void ColorStatements(RichTextBox richTextBox)
	{
		if (richTextBox.ReadOnly)
		{
			return;
		}
		string text = richTextBox.Text;
		int selectionStart = richTextBox.SelectionStart;
		int selectionLength = richTextBox.SelectionLength;
		string value = "\n";
		int num = text.IndexOf(';');
		richTextBox.SelectionStart = 0;
		richTextBox.SelectionLength = text.Length;
		richTextBox.SelectionColor = NUIManager.Palette.ControlText;
		while (num >= 0)
		{
			int num2 = text.IndexOf(value, num + 1);
			// The last ';' with no following newline is colored to the end of the text.
			if (num2 < 0 && num < text.Length)
			{
				num2 = text.Length;
			}
			if (num2 <= num)
			{
				break;
			}
			richTextBox.SelectionStart = num;
			richTextBox.SelectionLength = num2 - num;
			richTextBox.SelectionColor = Color.Green;
			if (num2 >= text.Length)
			{
				break;
			}
			num = text.IndexOf(';', num2 + 1);
		}
		richTextBox.SelectionStart = selectionStart;
		richTextBox.SelectionLength = selectionLength;
	}

	private void txtExpression_KeyPress(object sender, KeyPressEventArgs e)
	{
		if (e.KeyChar == '(')
		{
			ShowSuggestion(true, false);
		}
		else if (e.KeyChar == ',')
		{
			ShowSuggestion(false, true);
		}
		else if (e.KeyChar == ')')
		{
			HideSuggestion();
		}
	}

	private void txtExpression_MouseClick(object sender, MouseEventArgs e)
	{
		ShowSuggestion(false, false);
	}

	private void txtExpression_TextChanged(object sender, EventArgs e)
	{
		// ignoreSelection suppresses all handling. isDirty is raised only below while the
		// favourites list is selected from code, so the selection handler writing the expression
		// back does not loop through here.
		if (ignoreSelection)
		{
			return;
		}
		cmbAttribute.method_15(false);
		lblWarning.Visible = false;
		lblWarning2.Visible = false;
		if (isDirty)
		{
			return;
		}
		string text = FormSelect.GetSelectedAttributeName(cmbAttribute);
		text = string.Format("[{0}]", text);
		string text2 = txtExpression.Text;
		int num;
		if (string.IsNullOrEmpty(text2))
		{
			num = -1;
		}
		else
		{
			// Finds the favourite whose expression equals the current text, so typing a
			// favourite's exact text selects it. Built-in entries are rebuilt with the current
			// attribute as "[name]".
			num = 0;
			while (num < lstFavorites.Items.Count)
			{
				NListBoxItem nListBoxItem = lstFavorites.Items[num];
				string text3;
				if (nListBoxItem.Text == baseTitle)
				{
					text3 = (isAggregateMode ? "1.0" : "\"replace text\"");
				}
				else if (nListBoxItem.Text == DefaultTitle)
				{
					text3 = $"REPLACE({text}, \"\", \"\")";
				}
				else if (nListBoxItem.Text == addOneFavorite)
				{
					text3 = text + " + 1.0";
				}
				else if (nListBoxItem.Text == subtractOneFavorite)
				{
					text3 = text + " - 1.0";
				}
				else if (nListBoxItem.Text == multiplyOneFavorite)
				{
					text3 = text + " * 1.0";
				}
				else if (nListBoxItem.Text == divideOneFavorite)
				{
					text3 = text + " / 1.0";
				}
				else if (nListBoxItem.Text == inverseWeightFavorite)
				{
					// Inverse weight is 1.0 divided by the feature count, for example 40 selected
					// features gives "1.0 / 40". Id lists are cached per layer index and filled on
					// first use.
					if (chkSelectedOnly.Enabled && chkSelectedOnly.Checked)
					{
						if (layerSelectedIds[cmbLayers.method_2()] == null)
						{
							layerSelectedIds[cmbLayers.method_2()] = AppHelpers.GetSelectedShapeIds(tgis_LayerVector_0);
						}
						text3 = "1.0 / " + layerSelectedIds[cmbLayers.method_2()].Count;
					}
					else
					{
						if (allFeatureIds[cmbLayers.method_2()] == null)
						{
							allFeatureIds[cmbLayers.method_2()] = AppHelpers.GetAllShapeIds(tgis_LayerVector_0);
						}
						text3 = "1.0 / " + allFeatureIds[cmbLayers.method_2()].Count;
					}
				}
				else if (nListBoxItem.Text == weightFavorite)
				{
					text3 = "1.0 * WEIGHT(" + text + ")";
				}
				else if (nListBoxItem.Text == roundFavorite)
				{
					text3 = "Round(" + text + ", 2)";
				}
				else
				{
					// Items that are not favourites can never match, so they are skipped.
					if (!(nListBoxItem.Tag is PCSWMM.User_Controls.TExpressionFavorite tExpressionFavorite))
					{
						num++;
						continue;
					}
					text3 = tExpressionFavorite.Expression;
				}
				if (text3 == text2)
				{
					break;
				}
				num++;
			}
			if (num >= lstFavorites.Items.Count)
			{
				num = -1;
			}
		}
		if (lstFavorites.SelectedIndex != num)
		{
			bool flag = true;
			PCSWMM.User_Controls.TExpressionFavorite tExpressionFavorite2 = null;
			if (num >= 0 && num < lstFavorites.Items.Count && lstFavorites.Items[num].Tag is PCSWMM.User_Controls.TExpressionFavorite tExpressionFavorite3)
			{
				tExpressionFavorite2 = tExpressionFavorite3;
			}
			// Favourites tied to one attribute are not auto-selected while a different attribute
			// is chosen.
			if (tExpressionFavorite2 != null && tExpressionFavorite2.SelectAttributeOnly)
			{
				string text4 = FormSelect.GetSelectedAttributeName(cmbAttribute);
				if (tExpressionFavorite2.Attribute != text4)
				{
					flag = false;
				}
			}
			if (flag)
			{
				isDirty = true;
				lstFavorites.SelectedIndex = num;
				isDirty = false;
			}
		}
		HideChangedIndicator();
	}

	private void btnClose_Click(object sender, EventArgs e)
	{
		Close();
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}
}

/*
 * Pushes an edited attribute value into the shapes of a vector layer, shows the result grid as
 * tab-separated text, and drives an expression editor with field tooltips, function-signature
 * hints and comment coloring. ApplyChanges either commits directly for a three-column grid or
 * hands the entries stored in btnApply.Tag to ApplyToLayer while the viewer is locked.
 * ApplyToLayer validates each entry, calls ApplyShapeChange for each usable shape, then
 * recalculates, refreshes and reports failures once. Key and mouse events in txtExpression call
 * ShowSuggestion, which asks GetFunctionName for the enclosing call and argument; the popup
 * header's Tag and selectionAnchor remember what is shown, so the popup is rebuilt only when the
 * function or argument changes.
 */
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
	/// Writes one value into one shape and picks the side effects from fixed positions in flags (0,
	/// 1, 3, 4, 5, 7, 15, 17) and indexes (0, 2). confirmed is passed by ref so that one Yes answer
	/// carries over to every later shape in the same ApplyToLayer loop.
	/// </summary>
	private static void ApplyShapeChange(List<int> indexes, List<bool> flags, TGIS_Shape shape, string fieldName, string value, List<PCSWMM.LyrProp.TField> expressionFields, StringBuilder log, ref bool confirmed)
	{
		bool isModelLayer = flags[0];
		FormMain formMain = AppContext.MainForm;
		if (!isModelLayer)
		{
			formMain.SetShapeAttribute(shape, fieldName, value, false, expressionFields, false);
			return;
		}
		bool isModelField = flags[1];
		bool isChartField = flags[3];
		bool isLidField = flags[4];
		bool isGroundwater = flags[5];
		bool affectsConnectivity = flags[7];
		bool isErosion = flags[15];
		bool isPattern = flags[17];
		int layerIndex = indexes[0];
		int fieldIndex = indexes[2];
		// The branches are tested in order and the first true flag wins, so a chart field never
		// reaches the erosion, model or pattern handling.
		if (isChartField)
		{
			formMain.SetShapeAttribute(shape, fieldName, value, false, expressionFields, false);
		}
		else if (isErosion)
		{
			formMain.SetShapeAttribute(shape, fieldName, value, false, expressionFields, false);
			// Only a value of "no" (ignoring case and surrounding spaces) while erosion labels are
			// enabled records the shape as a disabled subcatchment with its Outlet as label; any
			// other value stops after the write.
			if (!formMain.GetErosionLabels().enabled || !AppHelpers.EqualsIgnoreCaseTrimmed(value, "no"))
			{
				return;
			}
			string uniqueKey = ShapeExtensions.GetName(shape);
			SubcatchSummary summary = new SubcatchSummary(formMain.GetErosionLabels());
			summary.Name = uniqueKey;
			summary.Label = AppHelpers.GetShapeFieldString(shape, "Outlet");
			formMain.GetErosionLabels().RecordDisabledSubcatch(summary);
		}
		else if (isModelField)
		{
			string linkName = ShapeExtensions.GetName(shape);
			if (isLidField)
			{
				formMain.SetShapeAttribute(shape, fieldName, value, false, expressionFields, false);
			}
			else
			{
				formMain.SetShapeAttribute(shape, fieldName, value, false, expressionFields, false);
				if (affectsConnectivity)
				{
					// Layer index 5 appends slope text to the shared log; other layers recompute
					// slopes by the shape's name instead.
					if (layerIndex == 5)
					{
						formMain.AppendShapeSlope(shape, log);
					}
					else
					{
						formMain.ComputeLinkSlopes(linkName);
					}
				}
				else if (isGroundwater && AppHelpers.EqualsIgnoreCaseTrimmed(AppHelpers.GetShapeFieldString(shape, fieldName), "no"))
				{
					// The question is asked only while confirmed is false; after a Yes, every
					// later matching shape has its fields cleared without asking, while a No lets
					// the prompt reappear for the next matching shape.
					if (!confirmed && FormMessage.ShowTextWithKindAndIcon(Localizer2.GetLocalizedString("708"), MessageButtons.YesNo, MessageBoxIcon.Question) == PCSWMM.Utility.DlgResult.Yes)
					{
						confirmed = true;
					}
					if (confirmed)
					{
						formMain.gclass27_0.ClearLidFields(shape, false);
					}
				}
			}
		}
		else if (isPattern)
		{
			string shapeName = ShapeExtensions.GetName(shape);
			SeasonalPatterns.SetPatternValue(shape, shapeName, fieldName, fieldIndex, value, expressionFields);
		}
		else
		{
			formMain.SetShapeAttribute(shape, fieldName, value, false, expressionFields, false);
		}
	}

	/// <summary>
	/// Builds a text report with a title line, a header of column captions, a dashed rule and one
	/// line per grid row, each cell padded to 10 and joined by tabs. An empty grid shows nothing.
	/// </summary>
	private void ShowGridAsText()
	{
		StringBuilder report = new StringBuilder();
		if (grid.Items.Count > 0)
		{
			report.AppendLine(AppHelpers.BuildCopyrightLine(baseTitle, tgis_LayerVector_0.Caption));
			string line = null;
			for (int i = 0; i < grid.Columns.Count; i++)
			{
				// Column 0 starts a fresh line, which discards the text left over from the
				// previous line; later columns append after a tab.
				line = ((i != 0) ? (line + "\t" + AppHelpers.PadWithSpaces(10, grid.Columns[i].Text)) : AppHelpers.PadWithSpaces(10, grid.Columns[i].Text));
			}
			report.AppendLine(line);
			report.AppendLine("----------------------------------------------------------------------");
			for (int j = 0; j < grid.Items.Count; j++)
			{
				for (int k = 0; k < grid.Items[j].SubItems.Count; k++)
				{
					// The same reset happens per row: k == 0 restarts line from SubItems[0], so
					// rows never carry text from the header or earlier rows.
					line = ((k != 0) ? (line + "\t" + AppHelpers.PadWithSpaces(10, grid.Items[j].SubItems[k].Text)) : AppHelpers.PadWithSpaces(10, grid.Items[j].SubItems[0].Text));
				}
				report.AppendLine(line);
			}
			if (report.Length > 0)
			{
				// The editor is modal and has its action button hidden, so it only displays the
				// report.
				FormTextEditor formTextEditor = new FormTextEditor(mainForm, true, Text)
				{
					showActionButton = false
				};
				formTextEditor.SetEditorText(report.ToString());
				formTextEditor.ShowDialog();
			}
		}
	}

	/// <summary>
	/// A three-column grid is committed through CommitChanges alone. Otherwise the entries come
	/// from btnApply.Tag; if the Tag holds no ObjectEntry array, entries stays null and
	/// ApplyToLayer returns without changes.
	/// </summary>
	private void ApplyChanges()
	{
		if (grid.Columns.Count == 3)
		{
			CommitChanges();
			return;
		}
		ObjectEntry[] entries = null;
		string fieldName = FormSelect.GetSelectedAttributeName(cmbAttribute);
		if (btnApply.Tag is ObjectEntry[])
		{
			entries = (ObjectEntry[])btnApply.Tag;
		}
		// The finally block releases the viewer lock even when ApplyToLayer throws.
		ViewerLock viewerLock = new ViewerLock(mainForm.tgis_ViewerWnd_0);
		try
		{
			ApplyToLayer(entries, selectionFlags, attributeIndexes, tgis_LayerVector_0, fieldName);
		}
		finally
		{
			viewerLock.ReleaseLock();
		}
		// The count shown is the number of grid rows, not the number of shapes that were actually
		// changed.
		ShowChangedCount(grid.Items.Count);
	}

	/// <summary>
	/// Applies each entry's Text to its shape's field. When a caller passes its own log, failures
	/// are only appended to it and the caller reports them; when log is null a private one is made
	/// and summarized at the end.
	/// </summary>
	internal static void ApplyToLayer(ObjectEntry[] entries, List<bool> flags, List<int> indexes, TGIS_LayerVector layer, string fieldName, StringBuilder log = null)
	{
		bool confirmed = false;
		FormMain fm = AppContext.MainForm;
		ShapeAttributeValidator sft = new ShapeAttributeValidator(fm, layer?.Name);
		bool isModelField = flags[1];
		int typeIndex = indexes[1];
		int fieldIndex = indexes[2];
		bool isArmLayer = fm.GetRunoffSettings().IsSubcatchmentLayer(layer);
		if (entries == null || entries.Length == 0)
		{
			return;
		}
		List<PCSWMM.LyrProp.TField> expressionFields = LayerFieldConfig.GetFieldsByAttribute(layer, fieldName);
		bool ownsLog = false;
		if (log == null)
		{
			log = new StringBuilder();
			ownsLog = true;
		}
		int failedCount = 0;
		List<long> handles = new List<long>();
		for (int i = 0; i < entries.Length; i++)
		{
			ObjectEntry entry = entries[i];
			// Null entries are skipped without counting as failures.
			if (entries[i] == null)
			{
				continue;
			}
			// A non-empty Tag carries an error message prepared earlier; it is logged and counted,
			// and the shape is left untouched.
			if (!string.IsNullOrEmpty(entry.Tag))
			{
				failedCount++;
				log.AppendLine(entry.Tag);
				continue;
			}
			TGIS_Shape shape = layer.GetShape(entry.Handle);
			if (shape == null)
			{
				failedCount++;
				log.AppendLine(string.Format(Localizer2.GetLocalizedString("2688"), entry.Key, layer.Caption, entry.Handle));
				continue;
			}
			// The editable copy replaces the shape for every later write, and its handle is
			// recorded for the export recalculation, even if the validator then rejects the value.
			shape = shape.MakeEditable();
			handles.Add(entry.Handle);
			if (isModelField)
			{
				// lastError is cleared so a message from a previous entry is not logged again for
				// this one.
				sft.lastError = string.Empty;
				// A false result counts a failure and skips ApplyShapeChange, so no side effects
				// run for a rejected value.
				if (!sft.SetAttributeValue(typeIndex, entry.Label, shape, fieldIndex, entry.Text))
				{
					failedCount++;
					log.AppendLine(sft.lastError);
					continue;
				}
			}
			else if (isArmLayer)
			{
				// On a subcatchment layer the runoff settings receive the value first;
				// ApplyShapeChange still runs afterwards.
				fm.GetRunoffSettings().SetFieldValue(shape, fieldName, entry.Text);
			}
			ApplyShapeChange(indexes, flags, shape, fieldName, entry.Text, expressionFields, log, ref confirmed);
		}
		int layerIndex = fm.GetLayerNameIndex(layer.Name);
		// Export values are recalculated only for the handles collected above and only when the
		// field is an export column for this layer's index.
		if (fm.ModelBridge.ExportOptions.IsColumnName(layerIndex, fieldName))
		{
			fm.ModelBridge.ExportOptions.RecalculateLayer(layer, handles);
		}
		RefreshAfterChange(indexes, flags, layer, fieldName, expressionFields.Count > 0);
		// For X or Y on a subcatchment layer the viewer is unlocked if still locked and redrawn at
		// once, instead of waiting for the caller's lock release.
		if (isArmLayer && (AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "X") || AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "Y")))
		{
			if (fm.tgis_ViewerWnd_0.IsLocked)
			{
				fm.tgis_ViewerWnd_0.Unlock();
			}
			fm.RefreshViewer();
		}
		fm.AddFieldExpression(layer, fieldName);
		// The summary names failures against all entries, null ones included: with 10 entries of
		// which 2 carry a Tag, it reports 2 and 10. The log is then emptied.
		if (log.Length > 0 && ownsLog)
		{
			string message = string.Format(Localizer2.GetLocalizedString("1119"), failedCount, entries.Length);
			message = message + "\r\n\r\n" + log.ToString();
			fm.WriteLogMessage(message, AppConstants.ApplicationTitle);
			log.Length = 0;
		}
	}

	/// <summary>
	/// isClosing is raised by a selection change, so the selection is synced once, after the mouse
	/// button or key is released, and the flag is cleared in SyncSelection.
	/// </summary>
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

	private void grid_SelectedIndexChanged(object sender, EventArgs e)
	{
		isClosing = true;
	}

	/// <summary>
	/// The item's Tag must hold a boxed long shape uid; any other Tag makes the cast throw.
	/// </summary>
	private TGIS_Shape GetShapeFromItem(ListViewItem item)
	{
		long uid = (long)item.Tag;
		return tgis_LayerVector_0.GetShape(uid);
	}

	private void SyncSelection()
	{
		isClosing = false;
		// Clearing the flag first means a repeated mouse or key release does nothing until the
		// selection changes again.
		new ShapeSelection(grid, chkCenterSelection.Checked, false, null).ProcessSelectedShapes(GetShapeFromItem, tgis_LayerVector_0, null);
	}

	private void chkCenterSelection_CheckedChanged(object sender, EventArgs e)
	{
		if (chkCenterSelection.Checked)
		{
			mainForm.ZoomToLayers(true);
		}
		// Focus goes back to the grid so key and mouse events keep reaching the selection sync.
		grid.Focus();
	}

	/// <summary>
	/// Stops the hover timer and clears the tooltip text; nothing is cleared if the tooltip was
	/// never created.
	/// </summary>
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

	/// <summary>
	/// While no mouse button is held, finds the bracketed field name under the cursor and shows its
	/// description. Example: in "[Area] * 2" with the cursor on index 2, the backward scan finds
	/// '[' at 0 (start 1), the forward scan finds ']' at 5, and "Area" is looked up.
	/// </summary>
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
			string expression = txtExpression.Text;
			PCSWMM.LyrProp.TField tField = null;
			if (charIndexFromPosition > 0)
			{
				int start = -1;
				int end = -1;
				// A space in either direction stops the scan, so a name containing spaces is not
				// matched.
				for (int i = charIndexFromPosition; i >= 0; i--)
				{
					if (expression[i] == ' ')
					{
						break;
					}
					if (expression[i] == '[')
					{
						start = i + 1;
						break;
					}
				}
				if (start >= 0)
				{
					for (int j = charIndexFromPosition; j < expression.Length; j++)
					{
						if (expression[j] == ' ')
						{
							break;
						}
						if (expression[j] == ']')
						{
							end = j;
							break;
						}
					}
				}
				if (start >= 0 && end > start)
				{
					expression = expression.Substring(start, end - start);
					tField = PCSWMM.LyrProp.TField.FindField(tgis_LayerVector_0, expression);
				}
			}
			// With no field under the cursor, a shown tooltip is removed once; a null Heading.Text
			// marks that nothing is shown.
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
			string heading = ((!string.IsNullOrEmpty(tField.LongName)) ? string.Format("{0} [{1}]", tField.LongName, tField.Name) : string.Format("{0} [{0}]", tField.Name));
			// The tooltip is rebuilt only when the heading changes, so ticks over the same field
			// do no work.
			if (tooltip.Heading.Text != heading)
			{
				tooltip.Heading.Text = heading;
				string description = tField.Description;
				if (!string.IsNullOrEmpty(tField.Units))
				{
					string units = "(" + tField.Units + ")";
					// Units are appended unless already present: description "Width" with units
					// "m" becomes "Width (m)".
					if (!description.EndsWith(units))
					{
						description = description + " " + units;
					}
				}
				tooltip.Content.Text = description;
				if (description == null)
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
	/// Returns the name of the function whose call encloses the caret, the zero-based argument the
	/// caret is in, and the name start and closing parenthesis positions; null for empty text or
	/// when no name precedes the parenthesis.
	/// </summary>
	private string GetFunctionName(bool atOpeningParenthesis, out int argumentIndex, out int nameStart, out int callEnd)
	{
		argumentIndex = -1;
		// Commas are counted per nesting level while scanning backwards; only slot 0, the caret's
		// own level, gives the argument. For "MAX(a, f(b, c), " slot 0 counts 2 and slot 1 counts
		// 1, so the argument is 2. A comma nested deeper than the array ends the scan.
		int[] commaCounts = new int[88];
		string functionName = null;
		bool found = false;
		string expression = txtExpression.Text;
		int openPosition = txtExpression.SelectionStart - 1;
		nameStart = (callEnd = openPosition);
		if (string.IsNullOrEmpty(expression))
		{
			return null;
		}
		if (openPosition >= expression.Length)
		{
			openPosition = expression.Length - 1;
		}
		// Used from KeyPress before '(' is inserted, so the name ends right at the caret and the
		// argument stays 0.
		if (atOpeningParenthesis)
		{
			found = true;
			openPosition = txtExpression.SelectionStart;
		}
		else
		{
			int depth = 0;
			int countDepth = 0;
			for (int backPosition = openPosition; backPosition >= 0; backPosition--)
			{
				if (expression[backPosition] == ',')
				{
					if (countDepth >= 0 && countDepth < commaCounts.Length)
					{
						commaCounts[countDepth]++;
						continue;
					}
					break;
				}
				if (expression[backPosition] == '(')
				{
					if (depth == 0)
					{
						found = true;
						openPosition = backPosition;
						break;
					}
					depth--;
					countDepth--;
				}
				else if (expression[backPosition] == ')')
				{
					depth++;
					countDepth++;
				}
			}
		}
		if (found)
		{
			int nameStartIndex = 0;
			// The name is collected over letters only, so a digit ends it; "log10(" therefore
			// yields an empty name and is caught by the five-character check below.
			for (int namePosition = openPosition - 1; namePosition >= 0; namePosition--)
			{
				if (!char.IsLetter(expression[namePosition]))
				{
					nameStartIndex = namePosition + 1;
					break;
				}
			}
			if (openPosition > nameStartIndex)
			{
				nameStart = (callEnd = nameStartIndex);
				functionName = expression.Substring(nameStartIndex, openPosition - nameStartIndex);
			}
			else if (openPosition == nameStartIndex && nameStartIndex >= 5)
			{
				string prefix = expression.Substring(nameStartIndex - 5, 5);
				if (prefix.ToLower() == "log10")
				{
					nameStart = (callEnd = nameStartIndex - 5);
					functionName = prefix;
				}
			}
			int callDepth = 0;
			// The forward scan pairs parentheses from the opening one; when the call is never
			// closed, callEnd stays at the name start.
			for (int forwardPosition = openPosition; forwardPosition < expression.Length; forwardPosition++)
			{
				if (expression[forwardPosition] == '(')
				{
					callDepth++;
					continue;
				}
				if (expression[forwardPosition] == ')')
				{
					callDepth--;
					if (callDepth == 0)
					{
						callEnd = forwardPosition;
						break;
					}
				}
			}
			argumentIndex = commaCounts[0];
		}
		return functionName;
	}

	private void HideSuggestion()
	{
		suggestionPopup.HeaderLabel.Tag = null;
		suggestionPopup.HeaderLabel.Text = null;
		suggestionPopup.FooterLabel.Text = null;
		suggestionPopup.Visible = false;
		// -99 matches no argument index, so the next ShowSuggestion always redraws.
		selectionAnchor = -99;
	}

	/// <summary>
	/// Returns true only when the name matches a function in the list chosen by mode and
	/// permissions; exceptions are reported in a dialog and give false.
	/// </summary>
	private bool ShowSuggestion(bool atOpeningParenthesis, bool nextArgument)
	{
		try
		{
			int argumentIndex;
			int nameStart;
			int callEnd;
			string functionName = GetFunctionName(atOpeningParenthesis, out argumentIndex, out nameStart, out callEnd);
			if (functionName == null)
			{
				HideSuggestion();
			}
			else
			{
				if (nextArgument)
				{
					// Used from KeyPress before ',' is inserted, so the comma being typed is added
					// by hand.
					argumentIndex++;
				}
				FunctionDescriptor[] functions;
				if (isAggregateMode)
				{
					functions = ((!isRestricted && !allowEditing) ? GetMathFunctions() : GetLimitedFunctions());
				}
				else
				{
					functions = GetStringFunctions();
				}
				functionName = functionName.ToUpper();
				for (int i = 0; i < functions.Length; i++)
				{
					if (!(functionName == functions[i].UpperName))
					{
						continue;
					}
					int shownIndex = -1;
					object tag = suggestionPopup.HeaderLabel.Tag;
					if (tag is int)
					{
						shownIndex = (int)tag;
					}
					// Nothing is redrawn when the same function and argument are already visible.
					if (i != shownIndex || selectionAnchor != argumentIndex || !suggestionPopup.Visible)
					{
						suggestionPopup.HeaderLabel.Tag = i;
						// When only the argument moved, the header signature is redrawn and the
						// help footer is kept; otherwise the popup is fully rebuilt, sized, shown
						// and focus returns to the editor.
						if (i == shownIndex && selectionAnchor != argumentIndex && suggestionPopup.Visible)
						{
							selectionAnchor = argumentIndex;
							suggestionPopup.HeaderLabel.Text = functions[i].BuildSignature(argumentIndex);
							suggestionPopup.Redraw();
						}
						else
						{
							selectionAnchor = argumentIndex;
							suggestionPopup.HeaderLabel.Text = functions[i].BuildSignature(argumentIndex);
							suggestionPopup.FooterLabel.Text = functions[i].BuildHelpHtml();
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

	/// <summary>
	/// Fits the popup to the host width minus 12 and widens the form's minimum size by any
	/// overflow: content 500 wide in a 400-wide box gives 112 more. The minimum size never shrinks
	/// here.
	/// </summary>
	private void SizeSuggestionPanel()
	{
		NSize fitSize = new NSize(editorHost.Width - 12, 0);
		suggestionPopup.ApplyAnchoredBounds(fitSize);
		int extraWidth = suggestionPopup.ContentWidth - txtExpression.Width + 12;
		if (extraWidth > 0)
		{
			MinimumSize = new System.Drawing.Size(MinimumSize.Width + extraWidth, MinimumSize.Height);
		}
	}

	/// <summary>
	/// Ctrl+V is swallowed when the clipboard holds no non-empty text.
	/// </summary>
	private void txtExpression_KeyDown(object sender, KeyEventArgs e)
	{
		if (!e.Control || e.KeyCode != Keys.V)
		{
			return;
		}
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
		// Keys pressed with any modifier are ignored. Navigation keys and Backspace re-evaluate
		// the suggestion; semicolon, Enter, Delete and Backspace recolor comments.
		if (e.Modifiers != Keys.None)
		{
			return;
		}
		if (e.KeyCode != Keys.Left && e.KeyCode != Keys.Right && e.KeyCode != Keys.Up && e.KeyCode != Keys.Down && e.KeyCode != Keys.Prior && e.KeyCode != Keys.Next && e.KeyCode != Keys.Back && e.KeyCode != Keys.Home && e.KeyCode != Keys.End)
		{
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
	/// Resets all text to the palette color, then paints each run from a ';' up to the next newline
	/// green, and restores the caret and selection. Example: in "a+1 ;note\nb", ";note" turns
	/// green. Read-only boxes are left unchanged.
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
		int commentStart = text.IndexOf(';');
		richTextBox.SelectionStart = 0;
		richTextBox.SelectionLength = text.Length;
		richTextBox.SelectionColor = NUIManager.Palette.ControlText;
		while (commentStart >= 0)
		{
			int lineEnd = text.IndexOf(value, commentStart + 1);
			// A last comment with no newline after it runs to the end of the text.
			if (lineEnd < 0 && commentStart < text.Length)
			{
				lineEnd = text.Length;
			}
			if (lineEnd <= commentStart)
			{
				break;
			}
			richTextBox.SelectionStart = commentStart;
			richTextBox.SelectionLength = lineEnd - commentStart;
			richTextBox.SelectionColor = Color.Green;
			if (lineEnd >= text.Length)
			{
				break;
			}
			commentStart = text.IndexOf(';', lineEnd + 1);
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

	/// <summary>
	/// Selects the favorite whose expression, built for the current attribute, equals the typed
	/// text, or clears the selection when none matches or the text is empty. Built-in favorites are
	/// known by display text, others by a TExpressionFavorite tag; untagged items are skipped.
	/// </summary>
	private void txtExpression_TextChanged(object sender, EventArgs e)
	{
		if (ignoreSelection)
		{
			return;
		}
		cmbAttribute.SetEditable(false);
		lblWarning.Visible = false;
		lblWarning2.Visible = false;
		if (isDirty)
		{
			return;
		}
		string fieldReference = FormSelect.GetSelectedAttributeName(cmbAttribute);
		fieldReference = string.Format("[{0}]", fieldReference);
		string expression = txtExpression.Text;
		int favoriteIndex;
		if (string.IsNullOrEmpty(expression))
		{
			favoriteIndex = -1;
		}
		else
		{
			favoriteIndex = 0;
			while (favoriteIndex < lstFavorites.Items.Count)
			{
				NListBoxItem nListBoxItem = lstFavorites.Items[favoriteIndex];
				string favoriteExpression;
				if (nListBoxItem.Text == baseTitle)
				{
					favoriteExpression = (isAggregateMode ? "1.0" : "\"replace text\"");
				}
				else if (nListBoxItem.Text == DefaultTitle)
				{
					favoriteExpression = $"REPLACE({fieldReference}, \"\", \"\")";
				}
				else if (nListBoxItem.Text == addOneFavorite)
				{
					favoriteExpression = fieldReference + " + 1.0";
				}
				else if (nListBoxItem.Text == subtractOneFavorite)
				{
					favoriteExpression = fieldReference + " - 1.0";
				}
				else if (nListBoxItem.Text == multiplyOneFavorite)
				{
					favoriteExpression = fieldReference + " * 1.0";
				}
				else if (nListBoxItem.Text == divideOneFavorite)
				{
					favoriteExpression = fieldReference + " / 1.0";
				}
				else if (nListBoxItem.Text == inverseWeightFavorite)
				{
					if (chkSelectedOnly.Enabled && chkSelectedOnly.Checked)
					{
						// Shape ids are cached per layer combo index on first use, so the count
						// reflects the selection at that time: 4 cached ids give "1.0 / 4".
						if (layerSelectedIds[cmbLayers.SelectedIndex()] == null)
						{
							layerSelectedIds[cmbLayers.SelectedIndex()] = AppHelpers.GetSelectedShapeIds(tgis_LayerVector_0);
						}
						favoriteExpression = "1.0 / " + layerSelectedIds[cmbLayers.SelectedIndex()].Count;
					}
					else
					{
						if (allFeatureIds[cmbLayers.SelectedIndex()] == null)
						{
							allFeatureIds[cmbLayers.SelectedIndex()] = AppHelpers.GetAllShapeIds(tgis_LayerVector_0);
						}
						favoriteExpression = "1.0 / " + allFeatureIds[cmbLayers.SelectedIndex()].Count;
					}
				}
				else if (nListBoxItem.Text == weightFavorite)
				{
					favoriteExpression = "1.0 * WEIGHT(" + fieldReference + ")";
				}
				else if (nListBoxItem.Text == roundFavorite)
				{
					favoriteExpression = "Round(" + fieldReference + ", 2)";
				}
				else
				{
					if (!(nListBoxItem.Tag is PCSWMM.User_Controls.TExpressionFavorite tExpressionFavorite))
					{
						favoriteIndex++;
						continue;
					}
					favoriteExpression = tExpressionFavorite.Expression;
				}
				if (favoriteExpression == expression)
				{
					break;
				}
				favoriteIndex++;
			}
			if (favoriteIndex >= lstFavorites.Items.Count)
			{
				favoriteIndex = -1;
			}
		}
		if (lstFavorites.SelectedIndex != favoriteIndex)
		{
			bool flag = true;
			PCSWMM.User_Controls.TExpressionFavorite favorite = null;
			if (favoriteIndex >= 0 && favoriteIndex < lstFavorites.Items.Count && lstFavorites.Items[favoriteIndex].Tag is PCSWMM.User_Controls.TExpressionFavorite taggedFavorite)
			{
				favorite = taggedFavorite;
			}
			// A favorite bound to one attribute is not selected while a different attribute is
			// chosen.
			if (favorite != null && favorite.SelectAttributeOnly)
			{
				string attributeName = FormSelect.GetSelectedAttributeName(cmbAttribute);
				if (favorite.Attribute != attributeName)
				{
					flag = false;
				}
			}
			if (flag)
			{
				// isDirty stays raised while the list selection changes, so a TextChanged raised
				// meanwhile returns early instead of matching again.
				isDirty = true;
				lstFavorites.SelectedIndex = favoriteIndex;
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

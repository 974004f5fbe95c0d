/*
 * Bulk-edits one column of the grid handed to the constructor: the user picks an editable column,
 * an operation and a typed value, and Apply rewrites that column in either the rows selected when
 * the dialog loaded or every grid row. Each new value goes through formMain.GIStable.TryEditCell,
 * and the grid cell gets either the accepted text or its old value back. Load runs LoadAttributes,
 * whose column selection fires cmbAttribute_SelectedIndexChanged, which rebuilds the operator list
 * for the column type. The isUpdating flag stops UpdateSummary from rebuilding mid-way through
 * that. Three static fields carry the last column, value and selected-only choice from one dialog
 * instance to the next.
 */
using Nevron.UI.WinForm.Controls;
using PCSWMM.EPANET;
using PCSWMM.Properties;
using PCSWMM.Utility;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;

public class FormReplaceInTable : HelpAwareForm
{
	/// <summary>
	/// Written on closing and used by LoadAttributes only when the table reports no current column.
	/// </summary>
	private static string lastAttribute;

	/// <summary>
	/// Stored true only if the checkbox was enabled and checked; restored only when rows are
	/// selected again.
	/// </summary>
	private static bool lastSelectedOnly;

	private static string lastValue;

	private FormMain formMain;

	private string tableName;

	private System.Windows.Forms.DataGridView grid;

	/// <summary>
	/// While true, UpdateSummary does nothing, so repopulating the combos and checkbox does not
	/// rebuild the summary at each step.
	/// </summary>
	private bool isUpdating;

	private IContainer components;

	private NCheckBox chkSelectedOnly;

	private System.Windows.Forms.Label lblChanged;

	private System.Windows.Forms.PictureBox picChanged;

	private System.Windows.Forms.TextBox txtSummary;

	private NButton btnApply;

	private NGroupBox grpSummary;

	private NButton btnClose;

	private CaptionTextBox txtValue;

	private ItemGridControl cmbOperator;

	private ItemGridControl cmbAttribute;

	private System.Windows.Forms.Label lblOp;

	private System.Windows.Forms.Label lblAttr;

	private System.Windows.Forms.Label lblSrc;

	// The operators are told apart by their texts, so an absent text answers with its key.
	private readonly string opReplace = Localizer2.GetLocalizedName("1062");

	private readonly string opAdd = Localizer2.GetLocalizedName("37");

	private readonly string opSubtract = Localizer2.GetLocalizedName("1063");

	private readonly string opMultiply = Localizer2.GetLocalizedName("1064");

	private readonly string opDivide = Localizer2.GetLocalizedName("1065");

	private readonly string opFormat = Localizer2.GetLocalizedName("1066");

	private readonly string opRound = Localizer2.GetLocalizedName("1068");

	public FormReplaceInTable(FormMain mainForm, string layerName, System.Windows.Forms.DataGridView dataGridView)
	{
		HelpTopic = 169;
		InitializeComponent();
		lblAttr.Text = Localizer2.GetLocalizedString("1076");
		btnClose.Text = Localizer2.GetLocalizedString("168");
		grpSummary.Text = Localizer2.GetLocalizedString("321");
		btnApply.Text = Localizer2.GetLocalizedString("1080");
		lblOp.Text = Localizer2.GetLocalizedString("1075") + AppConstants.ColonSeparator();
		lblSrc.Text = string.Empty;
		chkSelectedOnly.Text = Localizer2.GetLocalizedString("8");
		base.AcceptButton = btnApply;
		base.CancelButton = btnClose;
		Text = opReplace + " - " + layerName;
		base.Owner = mainForm;
		formMain = mainForm;
		tableName = layerName;
		grid = dataGridView;
		FormMain.ApplyButtonTheme(this);
		AppHelpers.ResizeCheckAndRadioButtons(this);
		// Fits the form to the summary group plus a 12-pixel margin, replacing the designer's
		// 894x462 size.
		ClientSize = new System.Drawing.Size(grpSummary.Bounds.Right + 12, grpSummary.Bounds.Bottom + 12);
		cmbAttribute.SelectedIndexChanged(cmbAttribute_SelectedIndexChanged);
		txtValue.TextChanged += txtValue_TextChanged;
		btnApply.Click += btnApply_Click;
		cmbOperator.SelectedIndexChanged(cmbOperator_SelectedIndexChanged);
		base.FormClosing += FormReplaceInTable_FormClosing;
	}

	/// <summary>
	/// Saves the current choices into the static fields so the next instance of the dialog opens
	/// with them.
	/// </summary>
	private void FormReplaceInTable_FormClosing(object sender, FormClosingEventArgs e)
	{
		lastAttribute = cmbAttribute.Text;
		lastSelectedOnly = chkSelectedOnly.Enabled && chkSelectedOnly.Checked;
		lastValue = txtValue.Text;
	}

	private void FormReplaceInTable_Load(object sender, System.EventArgs e)
	{
		NUIManager.ApplyPalette(this);
		BackColor = NUIManager.Palette.Control;
		BackColor = NUIManager.Palette.Control;
		txtSummary.BackColor = NUIManager.Palette.Control;
		txtSummary.ForeColor = NUIManager.Palette.ControlText;
		chkSelectedOnly.CheckedChanged += chkSelectedOnly_CheckedChanged;
		LoadAttributes();
		// Called directly so lblSrc gets its caption for the first operator, and the summary is
		// built even if no index change fired with updates enabled.
		cmbOperator_SelectedIndexChanged(null, null);
	}

	private void LoadAttributes()
	{
		// Left true until the column is chosen; the early return on a null grid leaves it set.
		isUpdating = true;
		HideChangedInfo();
		cmbAttribute.items.Clear();
		if (grid == null)
		{
			return;
		}
		// Snapshot of the selection at load time, kept in the checkbox Tag and read later by
		// btnApply_Click and UpdateSummary.
		List<int> selectedRows = formMain.GIStable.GetSelectedRowIndexes();
		chkSelectedOnly.Enabled = ((selectedRows.Count > 0) ? true : false);
		chkSelectedOnly.Checked = (selectedRows.Count > 0 && lastSelectedOnly);
		chkSelectedOnly.Tag = selectedRows;
		txtValue.Text = lastValue;
		foreach (DataGridViewColumn column in grid.Columns)
		{
			// Offers only writable columns whose header differs from GISTable.GetDefaultName().
			if (!(column.HeaderText == GISTable.GetDefaultName()) && !column.ReadOnly)
			{
				cmbAttribute.items.AddText(column.Name);
			}
		}
		string attribute = formMain.GIStable.GetCurrentColumnName();
		if (string.IsNullOrEmpty(attribute))
		{
			attribute = lastAttribute;
		}
		if (!string.IsNullOrEmpty(attribute))
		{
			for (int index = 0; index < cmbAttribute.items.method_2(); index++)
			{
				if (AppHelpers.EqualsIgnoreCaseTrimmed(attribute, cmbAttribute.items.method_10(index).GetText()))
				{
					cmbAttribute.SelectedIndex(index);
					break;
				}
			}
		}
		// Cleared before the index-0 fallbacks so those selections run their handlers with summary
		// rebuilding enabled.
		isUpdating = false;
		if (cmbAttribute.SelectedIndex() < 0)
		{
			cmbAttribute.SelectedIndex(0);
		}
		if (cmbOperator.SelectedIndex() < 0)
		{
			cmbOperator.SelectedIndex(0);
		}
	}

	private void btnApply_Click(object sender, System.EventArgs e)
	{
		RoundingContext context = default(RoundingContext);
		context.Form = this;
		StringBuilder errors = new StringBuilder();
		try
		{
			// If either check on the realtime run manager is true, its help is shown and nothing
			// is edited.
			if (formMain.GetRealtimeRunManager().method_0() || formMain.GetRealtimeRunManager().method_1())
			{
				formMain.GetRealtimeRunManager().ShowHelp();
				return;
			}
			// A visible lblChanged means an apply just ran with no input changed since; the user
			// must answer Yes to repeat it.
			if (lblChanged.Visible && FormMessage.ShowTextWithKindAndIcon(Localizer2.GetLocalizedString("1105"), MessageButtons.YesNo, MessageBoxIcon.Question) == DlgResult.No)
			{
				return;
			}
			string text;
			// Format needs non-empty text that contains '#' and no separator characters before any
			// row is touched.
			if (cmbOperator.Text == opFormat)
			{
				text = txtValue.Text;
				if (string.IsNullOrEmpty(text))
				{
					FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("1112"), text), MessageBoxIcon.Hand);
					txtValue.Focus();
					return;
				}
				if (text.IndexOf("#") < 0)
				{
					FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("1112"), text), MessageBoxIcon.Hand);
					txtValue.Focus();
					return;
				}
				if (AppHelpers.ContainsSeparatorChars(text))
				{
					string arg = string.Format(Localizer2.GetLocalizedString("7869"), text);
					FormMessage.ShowTextWithIcon(arg, MessageBoxIcon.Hand);
					return;
				}
			}
			string attributeName = cmbAttribute.Text;
			List<int> rowIndexes;
			if (chkSelectedOnly.Enabled && chkSelectedOnly.Checked)
			{
				rowIndexes = (List<int>)chkSelectedOnly.Tag;
			}
			else
			{
				rowIndexes = GetAllRowIndexes();
			}
			// An empty column name or an empty row list ends the click silently.
			if (string.IsNullOrEmpty(attributeName) || rowIndexes.Count < 1)
			{
				return;
			}
			int columnIndex = -1;
			DataGridViewColumn column = grid.Columns[attributeName];
			columnIndex = column.Index;
			double operand = 0.0;
			// Typed-value checks run only for int, double and float columns. For Round the value
			// must be a whole number from 0 to 9: out of range or unparsable falls to the outer
			// catch and message 1112. Other operators need a double, or show message 1111.
			if (IsNumericColumn(column))
			{
				try
				{
					if (cmbOperator.Text == opRound)
					{
						int digits = Convert.ToInt32(txtValue.Text);
						if (digits < 0 || digits > 9)
						{
							throw new Exception();
						}
					}
					else
					{
						try
						{
							operand = Convert.ToDouble(txtValue.Text);
						}
						catch
						{
							FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("1111"), attributeName, txtValue.Text), MessageBoxIcon.Hand);
							txtValue.SelectAll();
							txtValue.Focus();
							return;
						}
					}
				}
				catch (Exception ex)
				{
					errors.AppendLine(ex.Message);
					FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("1112"), txtValue.Text), MessageBoxIcon.Hand);
					txtValue.SelectAll();
					txtValue.Focus();
					return;
				}
			}
			// Only Round uses this; other operators take precision from the rounding context.
			int roundDigits = 3;
			if (cmbOperator.Text == opRound)
			{
				roundDigits = Convert.ToInt32(txtValue.Text);
			}
			bool isStringColumn = IsStringColumn();
			int idColumnIndex = -1;
			// The ID column is looked up by GISTable.GetTableName(); when absent, no object is
			// resolved per row.
			column = grid.Columns[GISTable.GetTableName()];
			if (column != null)
			{
				idColumnIndex = column.Index;
			}
			int failedCount = 0;
			string newValue = "";
			double cellValue = 0.0;
			context.DecimalPlaces = 2;
			text = txtValue.Text;
			UpdateDecimalPlaces(text, ref context);
			// Collects the texts TryEditCell accepted, used afterwards to spot written zeros.
			List<string> writtenValues = new List<string>();
			for (int i = 0; i < rowIndexes.Count; i++)
			{
				object oldValue = GetCellValue(rowIndexes[i], columnIndex);
				if (isStringColumn)
				{
					// Replace writes the typed text as is; Format replaces every '#' with the old
					// value, so "J-#" on a cell holding 12 writes "J-12".
					newValue = ((!(cmbOperator.Text == opReplace)) ? ((text.IndexOf("#") < 0) ? text : text.Replace("#", oldValue?.ToString())) : text);
				}
				else
				{
					// Replace on a numeric column never parses the old cell, so an unreadable cell
					// is not counted as a failure there.
					if (cmbOperator.Text != opReplace)
					{
						try
						{
							cellValue = Convert.ToDouble(oldValue);
						}
						catch
						{
							errors.AppendLine(string.Format(Localizer2.GetLocalizedString("1111"), attributeName, oldValue));
							failedCount++;
							continue;
						}
					}
					double result;
					if (cmbOperator.Text == opRound)
					{
						// Round uses only the typed digit count, not the cell's precision.
						result = Math.Round(cellValue, roundDigits);
					}
					else
					{
						// Rounding precision follows the cell's own text or the typed value,
						// whichever has more decimals. For example, "12.345"
						// gives 3 places, Divide raises that to 5, and the result is capped at 15
						// because Math.Round accepts no more.
						UpdateDecimalPlaces(grid.Rows[rowIndexes[i]].Cells[columnIndex].Value?.ToString(), ref context);
						// The cell is the left operand of Subtract and Divide: cell 10 with typed
						// 4 gives 6 and 2.5.
						if (cmbOperator.Text == opAdd)
						{
							result = operand + cellValue;
						}
						else if (cmbOperator.Text == opSubtract)
						{
							result = cellValue - operand;
						}
						else if (cmbOperator.Text == opMultiply)
						{
							result = operand * cellValue;
						}
						else if (cmbOperator.Text == opDivide)
						{
							result = cellValue / operand;
						}
						else
						{
							// Replace on a numeric column writes the typed number, rounded to the
							// cell's precision or its own, whichever is finer.
							result = operand;
						}
						result = Math.Round(result, context.DecimalPlaces);
					}
					newValue = result.ToString() ?? "";
				}
				// TryEditCell takes newValue by ref, so the text stored in the grid and in
				// writtenValues is whatever the edit left there.
				if (idColumnIndex >= 0)
				{
					string objectId = grid.Rows[rowIndexes[i]].Cells[idColumnIndex].Value.ToString();
					formMain.GIStable.ResolveActiveObject(objectId);
				}
				formMain.GIStable.SetContextObject(oldValue);
				if (!formMain.GIStable.TryEditCell(rowIndexes[i], columnIndex, ref newValue, false, out var errorMsg))
				{
					if (!string.IsNullOrEmpty(errorMsg))
					{
						errors.AppendLine(errorMsg);
					}
					// A rejected row gets its old value back; a cell that was null comes back as
					// an empty string.
					grid.Rows[rowIndexes[i]].Cells[columnIndex].Value = oldValue;
					failedCount++;
				}
				else
				{
					grid.Rows[rowIndexes[i]].Cells[columnIndex].Value = newValue;
					writtenValues.Add(newValue);
				}
			}
			// Failures are reported as a count out of all attempted rows; Yes logs that line with
			// every collected error message.
			if (failedCount > 0)
			{
				text = string.Format(Localizer2.GetLocalizedString("1119"), failedCount, rowIndexes.Count);
				string message = text + "\r\n\r\n" + Localizer2.GetLocalizedString("1120");
				if (FormMessage.ShowTextWithKindAndIcon(message, MessageButtons.YesNo, MessageBoxIcon.Question) == DlgResult.Yes)
				{
					text = text + "\r\n\r\n" + errors.ToString();
					formMain.WriteLogMessage(text, AppConstants.ApplicationTitle);
				}
			}
			if (formMain.GetActiveProject() != null)
			{
				formMain.GetActiveProject().SetHasChanged(false);
			}
			formMain.RefreshStatusSafe(true);
			// Rows skipped for unparsable values count as failed, so they are left out of the
			// changed count.
			ShowChangedCount(rowIndexes.Count - failedCount);
			// For the EPANET engine on table id 13, a written value of exactly "0" in a value-type
			// column removes zero demands from the junctions of every targeted row, not only the
			// rows that were written.
			if (formMain.IsEpanetEngine() && formMain.GIStable.currentTableId == 13)
			{
				formMain.RefreshAttributesAsync();
				if (grid.Columns[columnIndex].ValueType.IsValueType && writtenValues.Any((string value) => value == "0"))
				{
					RemoveZeroDemandsForRows(rowIndexes);
					formMain.ApplyStableStateAt(formMain.GIStable.currentTableId);
				}
			}
		}
		catch (Exception error)
		{
			AppHelpers.ShowErrorDialog(error, null);
		}
	}

	private void RemoveZeroDemandsForRows(List<int> rows)
	{
		foreach (TJunc item in formMain.GIStable.GetJunctionsForDemands(rows))
		{
			item.RemoveZeroDemands();
		}
	}

	/// <summary>
	/// Counts digits after the first '.', only when it is not the first character, then raises
	/// results below 2 by one. Null or "7" gives 1, ".5" gives 1, "3.1" gives 2, "2.50" gives 2 and
	/// "1.234" gives 3.
	/// </summary>
	private int CountDecimals(string value)
	{
		int decimals = 0;
		try
		{
			if (value != null)
			{
				int pointIndex = value.IndexOf('.');
				if (pointIndex > 0)
				{
					decimals = value.Length - pointIndex - 1;
				}
			}
		}
		catch
		{
		}
		if (decimals < 2)
		{
			decimals++;
		}
		return decimals;
	}

	/// <summary>
	/// Returns an empty string for a null cell, so Format substitutes nothing for '#' and numeric
	/// parsing fails.
	/// </summary>
	private object GetCellValue(int rowIndex, int columnIndex)
	{
		if (grid.Rows[rowIndex].Cells[columnIndex].Value == null)
		{
			return string.Empty;
		}
		return grid.Rows[rowIndex].Cells[columnIndex].Value;
	}

	private List<int> GetAllRowIndexes()
	{
		List<int> list = new List<int>();
		for (int i = 0; i < grid.Rows.Count; i++)
		{
			list.Add(i);
		}
		return list;
	}

	/// <summary>
	/// UpdateSummary checks isUpdating itself as well, so this guard only skips the call.
	/// </summary>
	private void chkSelectedOnly_CheckedChanged(object sender, System.EventArgs e)
	{
		if (!isUpdating)
		{
			UpdateSummary();
		}
	}

	/// <summary>
	/// Round relabels the value box with text 1121; every other operator uses text 109 plus a
	/// colon.
	/// </summary>
	private void cmbOperator_SelectedIndexChanged(object sender, System.EventArgs e)
	{
		try
		{
			if (cmbOperator.SelectedIndex() < 0)
			{
				return;
			}
			if (cmbOperator.Text == opRound)
			{
				lblSrc.Text = Localizer2.GetLocalizedString("1121");
			}
			else
			{
				lblSrc.Text = Localizer2.GetLocalizedString("109") + AppConstants.ColonSeparator();
			}
			if (!isUpdating)
			{
				UpdateSummary();
			}
		}
		catch (Exception error)
		{
			AppHelpers.ShowErrorDialog(error, null);
		}
	}

	/// <summary>
	/// Saves the caller's isUpdating and the current operator text. It then refills the operators
	/// for the new column type and reselects the previous operator by text if it is still offered,
	/// else the first. Going from a numeric column on Divide to a string column lands on Replace.
	/// In the finally block, UpdateSummary does nothing when the saved flag was true.
	/// </summary>
	private void cmbAttribute_SelectedIndexChanged(object sender, System.EventArgs e)
	{
		bool flag = isUpdating;
		string text = cmbOperator.Text;
		try
		{
			isUpdating = true;
			if (IsStringColumn())
			{
				cmbOperator.items.Clear();
				// The ID column, matched by GISTable.GetTableName(), is offered only Format.
				if (cmbAttribute.Text == GISTable.GetTableName())
				{
					cmbOperator.items.AddText(opFormat);
				}
				else
				{
					cmbOperator.items.AddText(opReplace);
					cmbOperator.items.AddText(opFormat);
				}
				cmbOperator.SelectedIndex(0);
			}
			else
			{
				cmbOperator.items.Clear();
				cmbOperator.items.AddText(opReplace);
				cmbOperator.items.AddText(opAdd);
				cmbOperator.items.AddText(opSubtract);
				cmbOperator.items.AddText(opMultiply);
				cmbOperator.items.AddText(opDivide);
				cmbOperator.items.AddText(opRound);
				cmbOperator.SelectedIndex(0);
			}
			if (!string.IsNullOrEmpty(text))
			{
				for (int num = 0; num < cmbOperator.items.method_2(); num++)
				{
					if (AppHelpers.EqualsIgnoreCaseTrimmed(text, cmbOperator.items.method_10(num).GetText()))
					{
						cmbOperator.SelectedIndex(num);
						break;
					}
				}
			}
			if (cmbOperator.SelectedIndex() < 0)
			{
				cmbOperator.SelectedIndex(0);
			}
			// Only a change the user made clears the changed-count display; nested updates leave
			// it as it is.
			if (!flag)
			{
				HideChangedInfo();
			}
		}
		catch (Exception error)
		{
			AppHelpers.ShowErrorDialog(error, null);
		}
		finally
		{
			isUpdating = flag;
			UpdateSummary();
		}
	}

	/// <summary>
	/// Only an exact string ValueType counts. An empty name, an unknown column or any other type
	/// returns false, which gives the numeric operator list.
	/// </summary>
	private bool IsStringColumn()
	{
		if (string.IsNullOrEmpty(cmbAttribute.Text))
		{
			return false;
		}
		DataGridViewColumn dataGridViewColumn = grid.Columns[cmbAttribute.Text];
		if (dataGridViewColumn == null)
		{
			return false;
		}
		return dataGridViewColumn.ValueType == typeof(string);
	}

	/// <summary>
	/// Only int, double and float count, so typed-value checks at Apply run just for these types.
	/// </summary>
	private bool IsNumericColumn(DataGridViewColumn column)
	{
		if (column == null)
		{
			return false;
		}
		if (column.ValueType == typeof(int))
		{
			return true;
		}
		if (column.ValueType == typeof(double))
		{
			return true;
		}
		if (column.ValueType == typeof(float))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Replaces the summary with the check image and a count text: one text for zero or fewer rows,
	/// one for a single row and a formatted one for more. The visible label is what makes Apply ask
	/// before repeating.
	/// </summary>
	private void ShowChangedCount(int count)
	{
		picChanged.Visible = true;
		lblChanged.Visible = true;
		txtSummary.Visible = false;
		string text;
		if (count <= 0)
		{
			text = Localizer2.GetLocalizedString("1102");
		}
		else if (count == 1)
		{
			text = Localizer2.GetLocalizedString("1103");
		}
		else
		{
			text = string.Format(Localizer2.GetLocalizedString("1104"), count);
		}
		lblChanged.Text = text;
	}

	/// <summary>
	/// Called whenever the summary is rebuilt, so any change to the inputs clears the changed state
	/// and the repeat confirmation.
	/// </summary>
	private void HideChangedInfo()
	{
		picChanged.Visible = false;
		lblChanged.Visible = false;
		txtSummary.Visible = true;
	}

	/// <summary>
	/// Starts from template 1089 and replaces it per operator, except Round, which appends 1095 to
	/// it. For Chinese, Subtract, Multiply and Divide use a different word order, and a missing
	/// sentence end is added. The row-count phrase is appended, or put in front with a comma for
	/// Chinese, and uses the Tag snapshot or the grid row count.
	/// </summary>
	private void UpdateSummary()
	{
		if (isUpdating)
		{
			return;
		}
		HideChangedInfo();
		if (!string.IsNullOrEmpty(cmbAttribute.Text))
		{
			string text = Localizer2.GetLocalizedString("108");
			string typedValue = txtValue.Text;
			txtSummary.Text = string.Format(Localizer2.GetLocalizedString("1089"), cmbOperator.Text, cmbAttribute.Text);
			if (cmbOperator.Text == opReplace)
			{
				txtSummary.Text = string.Format(Localizer2.GetLocalizedString("1090"), cmbOperator.Text, cmbAttribute.Text, typedValue);
			}
			else if (cmbOperator.Text == opAdd)
			{
				txtSummary.Text = string.Format(Localizer2.GetLocalizedString("1091"), cmbOperator.Text, cmbAttribute.Text, typedValue);
			}
			else if (cmbOperator.Text == opSubtract)
			{
				if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
				{
					txtSummary.Text = string.Format(Localizer2.GetLocalizedString("1092"), string.Empty, cmbAttribute.Text, string.Empty) + cmbOperator.Text + typedValue;
				}
				else
				{
					txtSummary.Text = string.Format(Localizer2.GetLocalizedString("1092"), cmbOperator.Text, cmbAttribute.Text, typedValue);
				}
			}
			else if (cmbOperator.Text == opMultiply || cmbOperator.Text == opDivide)
			{
				if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
				{
					txtSummary.Text = cmbAttribute.Text + text + cmbOperator.Text + Resources.byCN + typedValue + AppConstants.SentenceEnd();
				}
				else
				{
					txtSummary.Text = string.Format(Localizer2.GetLocalizedString("1093"), cmbOperator.Text, cmbAttribute.Text, typedValue);
				}
			}
			else if (cmbOperator.Text == opFormat)
			{
				txtSummary.Text = string.Format(Localizer2.GetLocalizedString("1090"), cmbOperator.Text, cmbAttribute.Text, typedValue);
			}
			else if (cmbOperator.Text == opRound)
			{
				txtSummary.Text += string.Format(Localizer2.GetLocalizedString("1095"), typedValue);
			}
			if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese && txtSummary.Text[txtSummary.Text.Length - 1] != AppConstants.SentenceEnd()[0])
			{
				txtSummary.Text += AppConstants.SentenceEnd();
			}
			int count;
			if (chkSelectedOnly.Enabled && chkSelectedOnly.Checked)
			{
				count = ((List<int>)chkSelectedOnly.Tag).Count;
				if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
				{
					txtSummary.Text = string.Format(Localizer2.GetLocalizedString("1096"), count, tableName) + AppConstants.CommaSeparator() + txtSummary.Text;
				}
				else
				{
					txtSummary.Text += string.Format(Localizer2.GetLocalizedString("1096"), count, tableName);
				}
			}
			else
			{
				count = grid.Rows.Count;
				if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
				{
					txtSummary.Text = string.Format(Localizer2.GetLocalizedString("1097"), count, tableName) + AppConstants.CommaSeparator() + txtSummary.Text;
				}
				else
				{
					txtSummary.Text += string.Format(Localizer2.GetLocalizedString("1097"), count, tableName);
				}
			}
			if (cmbOperator.Text == opFormat)
			{
				txtSummary.Text += Localizer2.GetLocalizedString("1099");
			}
		}
	}

	private void txtValue_TextChanged(object sender, System.EventArgs e)
	{
		UpdateSummary();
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
	/// Designer layout; the constructor later resizes the form to fit the summary group.
	/// </summary>
	private void InitializeComponent()
	{
		chkSelectedOnly = new NCheckBox();
		lblChanged = new System.Windows.Forms.Label();
		picChanged = new System.Windows.Forms.PictureBox();
		txtSummary = new System.Windows.Forms.TextBox();
		btnApply = new NButton();
		grpSummary = new NGroupBox();
		btnClose = new NButton();
		txtValue = new CaptionTextBox();
		lblOp = new System.Windows.Forms.Label();
		lblAttr = new System.Windows.Forms.Label();
		lblSrc = new System.Windows.Forms.Label();
		cmbOperator = new ItemGridControl();
		cmbAttribute = new ItemGridControl();
		((ISupportInitialize)picChanged).BeginInit();
		grpSummary.SuspendLayout();
		SuspendLayout();
		chkSelectedOnly.ButtonProperties.BorderOffset = 2;
		chkSelectedOnly.Location = new System.Drawing.Point(118, 43);
		chkSelectedOnly.Name = "chkSelectedOnly";
		chkSelectedOnly.Size = new System.Drawing.Size(173, 17);
		chkSelectedOnly.TabIndex = 2;
		chkSelectedOnly.Text = "Selected only";
		lblChanged.AutoSize = true;
		lblChanged.Location = new System.Drawing.Point(70, 45);
		lblChanged.Name = "lblChanged";
		lblChanged.Size = new System.Drawing.Size(10, 13);
		lblChanged.TabIndex = 13;
		lblChanged.Text = ":";
		picChanged.BackgroundImage = Resources.greenCheckMark48;
		picChanged.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
		picChanged.Location = new System.Drawing.Point(16, 33);
		picChanged.Name = "picChanged";
		picChanged.Size = new System.Drawing.Size(39, 39);
		picChanged.TabIndex = 12;
		picChanged.TabStop = false;
		txtSummary.BackColor = System.Drawing.SystemColors.Control;
		txtSummary.BorderStyle = System.Windows.Forms.BorderStyle.None;
		txtSummary.Location = new System.Drawing.Point(7, 17);
		txtSummary.Multiline = true;
		txtSummary.Name = "txtSummary";
		txtSummary.ReadOnly = true;
		txtSummary.Size = new System.Drawing.Size(378, 74);
		txtSummary.TabIndex = 1;
		txtSummary.TabStop = false;
		btnApply.Location = new System.Drawing.Point(348, 17);
		btnApply.Name = "btnApply";
		btnApply.Size = new System.Drawing.Size(75, 23);
		btnApply.TabIndex = 8;
		btnApply.Text = "&Apply";
		grpSummary.Controls.Add(lblChanged);
		grpSummary.Controls.Add(picChanged);
		grpSummary.Controls.Add(txtSummary);
		grpSummary.ImageIndex = 0;
		grpSummary.Location = new System.Drawing.Point(25, 138);
		grpSummary.Name = "grpSummary";
		grpSummary.Size = new System.Drawing.Size(398, 103);
		grpSummary.Style = default(GroupBoxStyle);
		grpSummary.TabIndex = 7;
		grpSummary.TabStop = false;
		grpSummary.Text = "Summary";
		btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		btnClose.Location = new System.Drawing.Point(348, 46);
		btnClose.Name = "btnClose";
		btnClose.Size = new System.Drawing.Size(75, 23);
		btnClose.TabIndex = 9;
		btnClose.Text = "&Close";
		txtValue.Location = new System.Drawing.Point(118, 112);
		txtValue.Name = "txtValue";
		txtValue.Size = new System.Drawing.Size(163, 18);
		txtValue.TabIndex = 6;
		lblOp.AutoSize = true;
		lblOp.Location = new System.Drawing.Point(26, 85);
		lblOp.Name = "lblOp";
		lblOp.Size = new System.Drawing.Size(56, 13);
		lblOp.TabIndex = 34;
		lblOp.Text = "Operation:";
		lblAttr.AutoSize = true;
		lblAttr.Location = new System.Drawing.Point(26, 19);
		lblAttr.Name = "lblAttr";
		lblAttr.Size = new System.Drawing.Size(69, 13);
		lblAttr.TabIndex = 32;
		lblAttr.Text = "Edit attribute:";
		lblSrc.AutoSize = true;
		lblSrc.Location = new System.Drawing.Point(26, 115);
		lblSrc.Name = "lblSrc";
		lblSrc.Size = new System.Drawing.Size(85, 13);
		lblSrc.TabIndex = 51;
		lblSrc.Text = "Source attribute:";
		cmbOperator.IsHighlighted(false);
		cmbOperator.HighlightColor(System.Drawing.Color.White);
		cmbOperator.Caption(null);
		cmbOperator.PopupWidth(163);
		cmbOperator.IsActive(true);
		cmbOperator.Location = new System.Drawing.Point(118, 82);
		cmbOperator.Name = "cmbOperator";
		cmbOperator.Size = new System.Drawing.Size(163, 21);
		cmbOperator.TabIndex = 3;
		cmbAttribute.IsHighlighted(false);
		cmbAttribute.HighlightColor(System.Drawing.Color.White);
		cmbAttribute.Caption(null);
		cmbAttribute.PopupWidth(224);
		cmbAttribute.IsActive(true);
		cmbAttribute.Location = new System.Drawing.Point(118, 17);
		cmbAttribute.Name = "cmbAttribute";
		cmbAttribute.Size = new System.Drawing.Size(224, 21);
		cmbAttribute.TabIndex = 1;
		AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		ClientSize = new System.Drawing.Size(894, 462);
		Controls.Add(lblSrc);
		Controls.Add(chkSelectedOnly);
		Controls.Add(btnApply);
		Controls.Add(grpSummary);
		Controls.Add(btnClose);
		Controls.Add(txtValue);
		Controls.Add(cmbOperator);
		Controls.Add(cmbAttribute);
		Controls.Add(lblOp);
		Controls.Add(lblAttr);
		FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
		MaximizeBox = false;
		MinimizeBox = false;
		Name = "FormReplaceInTable";
		ShowIcon = false;
		ShowInTaskbar = false;
		StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
		Text = "FormReplaceInTable";
		Load += FormReplaceInTable_Load;
		((ISupportInitialize)picChanged).EndInit();
		grpSummary.ResumeLayout(false);
		grpSummary.PerformLayout();
		ResumeLayout(false);
		PerformLayout();
	}

	/// <summary>
	/// Overwrites, rather than accumulates, the precision on each call, so each row depends only on
	/// its own cell text and the typed value. A cell "100" with typed "0.5" gives max(1, 2) = 2,
	/// and Divide makes it 4.
	/// </summary>
	private void UpdateDecimalPlaces(string value, ref RoundingContext context)
	{
		int num = Math.Max(CountDecimals(value), CountDecimals(txtValue.Text));
		if (cmbOperator.Text == opDivide)
		{
			num += 2;
		}
		context.DecimalPlaces = Math.Min(num, 15);
	}

	/// <summary>
	/// Carries the rounding precision between btnApply_Click and UpdateDecimalPlaces; being a
	/// struct, it is passed by ref so the caller sees the update.
	/// </summary>
	private struct RoundingContext
	{
		public FormReplaceInTable Form;

		public int DecimalPlaces;
	}
}

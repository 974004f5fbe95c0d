/*
 * Drives a five-column grid used to create one scenario input file per row: name, title, color,
 * status and a hidden source object. SetupGrid runs first, then AddRow once per item.
 * ValidateInputs or TryReadFolder stores the target folder, and ExecuteRows then opens each file
 * through the main form and registers or updates a matching scenario. Titles are the prefix box
 * text plus text taken from the row's object, and they are rebuilt whenever the prefix changes.
 * The status cell shows the localized "exists" text when folder + name + ".inp" is already on
 * disk.
 */
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.Utility;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

internal class ScenarioGridBinder
{
	/// <summary>
	/// Column order of the grid; the literal indices used throughout the class follow these
	/// positions.
	/// </summary>
	private const int ColName = 0;

	private const int ColTitle = 1;

	private const int ColColor = 2;

	private const int ColStatus = 3;

	private const int ColObject = 4;

	private CaptionTextBox folderBox;

	private CaptionTextBox prefixBox;

	private ScrollableDataGridView grid;

	/// <summary>
	/// Assigned only by ValidateInputs and TryReadFolder, always ending in a directory separator.
	/// AddRow and the name-edit check use whatever value it holds at that moment.
	/// </summary>
	private string folder;

	private readonly string existsText;

	private readonly FormMain formMain;

	internal ScenarioGridBinder(CaptionTextBox folderTextBox, CaptionTextBox prefixTextBox, ScrollableDataGridView dataGrid)
	{
		formMain = AppContext.MainForm;
		folderBox = folderTextBox;
		prefixBox = prefixTextBox;
		grid = dataGrid;
		existsText = Localizer2.GetLocalizedString("8421");
		prefixTextBox.TextChanged += prefixBox_TextChanged;
	}

	private void prefixBox_TextChanged(object sender, EventArgs e)
	{
		RefreshTitles();
	}

	internal void SetupGrid()
	{
		AppHelpers.StyleGridWithHeader(grid, 28);
		grid.ScrollBars = ScrollBars.Both;
		grid.RowHeadersVisible = false;
		grid.ReadOnly = false;
		string header = Localizer2.GetLocalizedString("8419");
		// The two ScenarioProperties columns added next land at indices 1 and 2, so this name
		// column is 0.
		grid.Columns.Add("col" + grid.Columns.Count, header);
		ScenarioProperties.AddTextColumn(grid);
		ScenarioProperties.AddButtonColumn(grid);
		header = Localizer2.GetLocalizedString("5586");
		if (Localizer2.GetLanguage() == Localizer2.Languages.English)
		{
			header += "s";
		}
		grid.Columns.Add("col" + grid.Columns.Count, header);
		AddObjectColumn();
		grid.Update();
		header = Localizer2.GetLocalizedString("8421");
		// Widths worked example: a 600-pixel grid with a status text measuring 92 gives status 100
		// and color 50. That leaves 600-100-50-18 = 432, split as title 172 (432*2/5) and name 259
		// (432*3/5).
		int num = AppHelpers.MeasureTextWidth(header, grid.Font) + 8;
		grid.Columns[3].Width = num;
		grid.Columns[2].Width = 50;
		num = grid.Width - num - 50 - 18;
		grid.Columns[1].Width = num * 2 / 5;
		grid.Columns[0].Width = num * 3 / 5;
		grid.CellContentClick += grid_CellContentClick;
		grid.CellEndEdit += grid_CellEndEdit;
		grid.Columns[3].ReadOnly = true;
		grid.Columns[3].DefaultCellStyle.BackColor = NUIManager.Palette.Control;
	}

	private void AddObjectColumn()
	{
		grid.Columns.Add("colObject", "Object");
		// Hidden column holding the string, TimeSeriesType or StormEvent that BuildTitle and
		// TryPrepareRow read back.
		grid.Columns[4].Visible = false;
	}

	private void grid_CellContentClick(object sender, DataGridViewCellEventArgs e)
	{
		try
		{
			FormDesignStormScenario.HandleColorCellClick(grid, e);
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}

	internal Color GetRowColor(int row)
	{
		return (Color)grid.Rows[row].Cells[2].Value;
	}

	internal string GetRowName(int row)
	{
		return grid.Rows[row].Cells[0].Value.ToString();
	}

	internal object GetRowObject(int row)
	{
		return grid.Rows[row].Cells[4].Value;
	}

	private Color GetDefaultColor(int index)
	{
		// Wraps around the palette. With 10 default colors, index 12 yields entry 2.
		index %= AppHelpers.DefaultColors().Length;
		return AppHelpers.DefaultColors()[index];
	}

	private void grid_CellEndEdit(object sender, DataGridViewCellEventArgs e)
	{
		try
		{
			// Only edits of the name column re-check for an existing file; header-row events
			// (RowIndex -1) are ignored.
			if (e.ColumnIndex != 0 || e.RowIndex < 0)
			{
				return;
			}
			if (File.Exists(folder + grid.Rows[e.RowIndex].Cells[0].Value?.ToString() + ".inp"))
			{
				grid.Rows[e.RowIndex].Cells[3].Value = existsText;
			}
			else
			{
				grid.Rows[e.RowIndex].Cells[3].Value = null;
			}
		}
		catch (Exception ex)
		{
			// Any exception during the check is shown in the status cell instead of propagating.
			grid.Rows[e.RowIndex].Cells[3].Value = ex.Message;
		}
	}

	internal void AddRow(string name, object item)
	{
		object[] array = new object[grid.Columns.Count];
		array[0] = name;
		array[1] = BuildTitle(item);
		if (File.Exists(folder + name + ".inp"))
		{
			array[3] = existsText;
		}
		else
		{
			array[3] = null;
		}
		// The row count before the add is used, so the nth row gets the nth palette color,
		// wrapping.
		array[2] = GetDefaultColor(grid.Rows.Count);
		array[4] = item;
		grid.Rows.Add(array);
	}

	private string BuildTitle(object item)
	{
		string text;
		if (item is string)
		{
			text = (string)item;
		}
		else if (item is TimeSeriesType)
		{
			TimeSeriesType timeSeriesType = (TimeSeriesType)item;
			text = timeSeriesType.ID;
		}
		else if (item is DisaggregationEngine.StormEvent)
		{
			DisaggregationEngine.StormEvent stormEvent = (DisaggregationEngine.StormEvent)item;
			// Dots replace colons in the time, so the title has no colon characters.
			text = stormEvent.StartTime.ToString("yyyy.MM.dd HH.mm");
		}
		else
		{
			text = string.Empty;
		}
		// Leading spaces of the prefix are dropped. An unrecognized object type yields the prefix
		// alone.
		return prefixBox.Text.TrimStart() + text;
	}

	private void RefreshTitles()
	{
		for (int i = 0; i < grid.Rows.Count; i++)
		{
			grid.Rows[i].Cells[1].Value = BuildTitle(grid.Rows[i].Cells[4].Value);
		}
	}

	internal bool ValidateInputs()
	{
		folder = folderBox.Text;
		// For example, a folder of "C:\runs" becomes "C:\runs\". An empty folder box is not
		// rejected here, unlike TryReadFolder.
		if (!folder.EndsWith(Path.DirectorySeparatorChar.ToString()))
		{
			folder += Path.DirectorySeparatorChar;
		}
		if (!ValidateColumn(0))
		{
			return false;
		}
		if (!ValidateColumn(1))
		{
			return false;
		}
		return true;
	}

	private bool ValidateColumn(int column)
	{
		// Case-insensitive, so "Storm" and "storm" count as duplicates. The first empty or
		// repeated cell is selected and validation stops there.
		Dictionary<string, int> dictionary = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
		int i;
		for (i = 0; i < grid.Rows.Count; i++)
		{
			string text = grid.Rows[i].Cells[column].Value?.ToString();
			if (string.IsNullOrEmpty(text))
			{
				FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("73"), MessageBoxIcon.Hand);
				grid.Rows[i].Cells[column].Selected = true;
				return false;
			}
			if (dictionary.ContainsKey(text))
			{
				FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("4942"), MessageBoxIcon.Hand);
				grid.Rows[i].Cells[column].Selected = true;
				return false;
			}
			dictionary.Add(text, i);
		}
		return true;
	}

	internal bool TryReadFolder()
	{
		folder = folderBox.Text;
		if (string.IsNullOrEmpty(folder))
		{
			return false;
		}
		if (!folder.EndsWith(Path.DirectorySeparatorChar.ToString()))
		{
			folder += Path.DirectorySeparatorChar;
		}
		return true;
	}

	internal void ExecuteRows(List<string> createdFiles, StringBuilder log, object owner, Action<string> onCreated = null)
	{
		// Stays 0 unless the owner is a FormEventScenario, in which case each row gets its own day
		// count.
		double num = 0.0;
		for (int i = 0; i < grid.Rows.Count; i++)
		{
			string text = folder + grid.Rows[i].Cells[0].Value.ToString() + ".inp";
			// Rows whose source object cannot be prepared are skipped without creating a file.
			if (!TryPrepareRow(owner, i, log, out var stormEvent))
			{
				continue;
			}
			FormEventScenario formEventScenario = owner as FormEventScenario;
			if (formEventScenario != null)
			{
				num = formEventScenario.ComputeDays(i);
			}
			if (formMain.OpenProjectFile(text, stormEvent, num, copyAll: false, replaceNotes: false, null, log))
			{
				createdFiles.Add(text);
				// Only files that OpenProjectFile reports as created are recorded, given the row's
				// title and color, and passed to onCreated.
				UpdateScenario(text, grid.Rows[i].Cells[1].Value.ToString(), GetRowColor(i));
				onCreated?.Invoke(text);
			}
		}
	}

	private bool TryPrepareRow(object owner, int row, StringBuilder log, out DisaggregationEngine.StormEvent stormEvent)
	{
		stormEvent = null;
		TimeSeriesType timeSeriesType = grid.Rows[row].Cells[4].Value as TimeSeriesType;
		// A time series is only usable with a FormDesignStormScenario owner; with any other owner
		// the row fails.
		if (timeSeriesType != null)
		{
			FormDesignStormScenario formDesignStormScenario = owner as FormDesignStormScenario;
			if (formDesignStormScenario != null)
			{
				return formDesignStormScenario.TryAddTimeSeries(timeSeriesType, log, out stormEvent);
			}
		}
		else
		{
			DisaggregationEngine.StormEvent rowEvent = grid.Rows[row].Cells[4].Value as DisaggregationEngine.StormEvent;
			if (rowEvent != null)
			{
				stormEvent = rowEvent;
				return true;
			}
			string text = grid.Rows[row].Cells[4].Value as string;
			if (text != null)
			{
				// A string row sets this project option and returns true with a null storm event.
				formMain.GetEpanetProject().Options.Data[14] = text;
				return true;
			}
		}
		return false;
	}

	private void UpdateScenario(string path, string title, Color color)
	{
		int i;
		// Linear search for a scenario whose input path matches after trimming and ignoring case.
		// The loop stops at the first match or at the list end.
		for (i = 0; i < formMain.gclass1_0.Scenarios.Count && !AppHelpers.EqualsIgnoreCaseTrimmed(formMain.gclass1_0.Scenarios[i].InputPath, path); i++)
		{
		}
		if (i < formMain.gclass1_0.Scenarios.Count)
		{
			formMain.gclass1_0.Scenarios[i].DisplayName = title;
			formMain.gclass1_0.Scenarios[i].ChangeTabColor(color);
		}
		else
		{
			// No matching scenario exists, so a new one is created for the path and appended.
			ProjectScenario scenario = new ProjectScenario(path, true);
			scenario.DisplayName = title;
			scenario.ChangeTabColor(color);
			formMain.gclass1_0.Scenarios.Add(scenario);
		}
	}
}

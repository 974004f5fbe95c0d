/*
 * Holds the IDF plot settings of one GraphFavorite (label, show flag, five option flags, selected
 * row ids, an optional source and a list of storm periods) and stores them as numbered "Location"
 * entries, either in the INI section "Saved IDF Plots" or as project records of type 22. Each
 * value is the owner's name, then '=', then a kind prefix: "2," settings, "3," ids, "4," source,
 * "5," period. ParseEntries reads such lines back, finds or creates the owning favorite, and
 * ParseEntry dispatches on the prefix. Further members sync the selected ids with a grid's
 * checkbox column and compare two settings.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

internal class IdfPlotSettings
{
	/// <summary>
	/// Starts with empty id and period lists and every flag false; Label and Source stay null until
	/// parsed or assigned.
	/// </summary>
	internal IdfPlotSettings(GraphFavorite owner)
	{
		this.owner = owner;
		this.Periods = new List<DisaggregationEngine.StormEvent>();
		this.SelectedIds = new List<int>();
		this.ShowPlots = false;
		this.OptionFlag1 = false;
		this.OptionFlag2 = false;
		this.OptionFlag3 = false;
		this.OptionFlag4 = false;
		this.OptionFlag5 = false;
	}

	/// <summary>
	/// The shared ref counter gives each entry the next "Location" key. For example, from 5, with
	/// two ids, a source and two periods shown, the keys are Location5 through Location9 and index
	/// ends at 10.
	/// </summary>
	internal void SaveToReportWriter(IniFile iniFile, ref int index)
	{
		this.WriteSettingsToIni(iniFile, ref index);
		this.WriteSelectedIdsToIni(iniFile, ref index);
		this.WritePeriodsToIni(iniFile, ref index);
	}

	internal void SaveToProjectWriter(ProjectFile projectFile, ref int index)
	{
		this.WriteSettingsToProject(projectFile, ref index);
		this.WriteSelectedIdsToProject(projectFile, ref index);
		this.WritePeriodsToProject(projectFile, ref index);
	}

	/// <summary>
	/// Writes the label and six booleans tab-separated after "=2,". ParseSettings accepts only
	/// exactly these seven fields.
	/// </summary>
	private void WriteSettingsToIni(IniFile iniFile, ref int index)
	{
		string value = string.Concat(new string[]
		{
			this.owner.Name,
			"=2,",
			this.Label,
			"\t",
			this.ShowPlots.ToString(),
			"\t",
			this.OptionFlag1.ToString(),
			"\t",
			this.OptionFlag2.ToString(),
			"\t",
			this.OptionFlag3.ToString(),
			"\t",
			this.OptionFlag4.ToString(),
			"\t",
			this.OptionFlag5.ToString()
		});
		iniFile.WriteValue("Saved IDF Plots", "Location" + index.ToString(), value);
		int num = index;
		index = num + 1;
	}

	/// <summary>
	/// Builds the same value as the INI version so that either store parses identically.
	/// </summary>
	private void WriteSettingsToProject(ProjectFile projectFile, ref int index)
	{
		string value = string.Concat(new string[]
		{
			this.owner.Name,
			"=2,",
			this.Label,
			"\t",
			this.ShowPlots.ToString(),
			"\t",
			this.OptionFlag1.ToString(),
			"\t",
			this.OptionFlag2.ToString(),
			"\t",
			this.OptionFlag3.ToString(),
			"\t",
			this.OptionFlag4.ToString(),
			"\t",
			this.OptionFlag5.ToString()
		});
		projectFile.AddRecord(22, "Location" + index.ToString(), value);
		int num = index;
		index = num + 1;
	}

	/// <summary>
	/// No id record is written when the list is empty, and the counter is not advanced.
	/// </summary>
	private void WriteSelectedIdsToIni(IniFile iniFile, ref int index)
	{
		if (this.SelectedIds.Count <= 0)
		{
			return;
		}
		string value = this.owner.Name + "=3," + this.JoinSelectedIds();
		iniFile.WriteValue("Saved IDF Plots", "Location" + index.ToString(), value);
		int num = index;
		index = num + 1;
	}

	private void WriteSelectedIdsToProject(ProjectFile projectFile, ref int index)
	{
		if (this.SelectedIds.Count <= 0)
		{
			return;
		}
		string value = this.owner.Name + "=3," + this.JoinSelectedIds();
		projectFile.AddRecord(22, "Location" + index.ToString(), value);
		int num = index;
		index = num + 1;
	}

	/// <summary>
	/// Gives ids joined by tabs, e.g. 4, 9, 12 becomes "4\t9\t12"; an empty list gives an empty
	/// string.
	/// </summary>
	private string JoinSelectedIds()
	{
		string text = string.Empty;
		for (int i = 0; i < this.SelectedIds.Count; i++)
		{
			if (i == 0)
			{
				text += this.SelectedIds[i].ToString();
			}
			else
			{
				text = text + "\t" + this.SelectedIds[i].ToString();
			}
		}
		return text;
	}

	/// <summary>
	/// Source and periods are written only when plots are shown and at least one period exists, so
	/// a source alone is never saved.
	/// </summary>
	private void WritePeriodsToIni(IniFile iniFile, ref int index)
	{
		if (!this.ShowPlots)
		{
			return;
		}
		if (this.Periods.Count == 0)
		{
			return;
		}
		if (this.Source != null)
		{
			string value = this.owner.Name + "=4," + this.Source.ToString();
			iniFile.WriteValue("Saved IDF Plots", "Location" + index.ToString(), value);
			int num = index;
			index = num + 1;
		}
		for (int i = 0; i < this.Periods.Count; i++)
		{
			string value2 = this.owner.Name + "=5," + this.FormatPeriod(this.Periods[i]);
			iniFile.WriteValue("Saved IDF Plots", "Location" + index.ToString(), value2);
			int num = index;
			index = num + 1;
		}
	}

	private void WritePeriodsToProject(ProjectFile projectFile, ref int index)
	{
		if (!this.ShowPlots)
		{
			return;
		}
		if (this.Periods.Count == 0)
		{
			return;
		}
		if (this.Source != null)
		{
			string value = this.owner.Name + "=4," + this.Source.ToString();
			projectFile.AddRecord(22, "Location" + index.ToString(), value);
			int num = index;
			index = num + 1;
		}
		for (int i = 0; i < this.Periods.Count; i++)
		{
			string value2 = this.owner.Name + "=5," + this.FormatPeriod(this.Periods[i]);
			projectFile.AddRecord(22, "Location" + index.ToString(), value2);
			int num = index;
			index = num + 1;
		}
	}

	/// <summary>
	/// Start and end are OLE Automation date doubles and the colour is a signed ARGB int, separated
	/// by tabs for ParsePeriod.
	/// </summary>
	private string FormatPeriod(DisaggregationEngine.StormEvent period)
	{
		return period.StartTime.ToOADate().ToString() + "\t" + period.EndTime.ToOADate().ToString() + "\t" + period.DisplayColor.ToArgb().ToString();
	}

	/// <summary>
	/// Each line is expected as key=name=kind,payload. The first '=' drops the key, the second
	/// splits off the favorite name; lines missing either, or with an empty key or name, are
	/// skipped.
	/// </summary>
	internal static void ParseEntries(List<string> lines, Dictionary<string, GraphFavorite> favorites, bool isShared)
	{
		for (int i = 0; i < lines.Count; i++)
		{
			int num = lines[i].IndexOf('=');
			if (num > 0)
			{
				string name;
				string text = lines[i].Substring(num + 1);
				num = text.IndexOf('=');
				if (num > 0)
				{
					name = text.Substring(0, num);
					text = text.Substring(num + 1);
					GraphFavorite favorite;
					if (favorites.ContainsKey(name))
					{
						favorites.TryGetValue(name, out favorite);
					}
					else
					{
						// An unknown name gets a new favorite flagged shared as requested, at
						// stage Value3, owning a fresh settings object, so later lines for that
						// name reach the same settings.
						favorite = new GraphFavorite(name);
						favorite.IsShared = isShared;
						favorite.Stage = ProcessStage.Value3;
						favorite.PlotGroup = new IdfPlotSettings(favorite);
						favorites.Add(name, favorite);
					}
					IdfPlotSettings settings = favorite.PlotGroup;
					// An existing favorite with no plot group ignores the entry.
					if (settings != null)
					{
						settings.ParseEntry(text);
					}
				}
			}
		}
	}

	/// <summary>
	/// Needs a two-character prefix plus at least one payload character, so "3," with nothing after
	/// it is ignored. Unknown prefixes are dropped silently.
	/// </summary>
	private void ParseEntry(string entry)
	{
		if (string.IsNullOrEmpty(entry))
		{
			return;
		}
		if (entry.Length < 3)
		{
			return;
		}
		string text = entry.Substring(0, 2);
		entry = entry.Substring(2);
		string text2 = text;
		if (text2 != null)
		{
			if (!(text2 == "1,"))
			{
				if (!(text2 == "2,"))
				{
					if (!(text2 == "3,"))
					{
						if (!(text2 == "4,"))
						{
							if (!(text2 == "5,"))
							{
								return;
							}
							this.ParsePeriod(entry);
							return;
						}
						else
						{
							this.ParseSource(entry);
						}
					}
					else
					{
						this.ParseSelectedIds(entry);
						return;
					}
				}
				else
				{
					this.ParseSettings(entry);
				}
				return;
			}
			// The "1," prefix sets series names on the owning favorite instead of on these
			// settings.
			IdfPlotSettings.ParseSeriesNames(this.owner, entry);
		}
	}

	private void ParseSettings(string entry)
	{
		char[] separator = new char[]
		{
			'\t'
		};
		string[] array = entry.Split(separator);
		// Any other field count, for example from a label containing a tab, leaves every setting
		// unchanged.
		if (array.Length != 7)
		{
			return;
		}
		this.Label = array[0];
		this.ShowPlots = AppHelpers.ToBoolOrFalse(array[1]);
		this.OptionFlag1 = AppHelpers.ToBoolOrFalse(array[2]);
		this.OptionFlag2 = AppHelpers.ToBoolOrFalse(array[3]);
		this.OptionFlag3 = AppHelpers.ToBoolOrFalse(array[4]);
		this.OptionFlag4 = AppHelpers.ToBoolOrFalse(array[5]);
		this.OptionFlag5 = AppHelpers.ToBoolOrFalse(array[6]);
	}

	/// <summary>
	/// Appends without clearing, so several "3," records add up. Each field is converted with
	/// ToIntOrZero.
	/// </summary>
	private void ParseSelectedIds(string entry)
	{
		char[] separator = new char[]
		{
			'\t'
		};
		string[] array = entry.Split(separator);
		for (int i = 0; i < array.Length; i++)
		{
			this.SelectedIds.Add(AppHelpers.ToIntOrZero(array[i]));
		}
	}

	private void ParseSource(string entry)
	{
		char[] separator = new char[]
		{
			'/'
		};
		// Needs exactly four '/'-separated parts (project, dataset, variable, units); otherwise
		// Source keeps its previous value.
		string[] array = entry.Split(separator);
		if (array.Length != 4)
		{
			return;
		}
		this.Source = new ScatterSource
		{
			Project = array[0],
			Dataset = array[1],
			Variable = array[2],
			Units = array[3]
		};
	}

	private void ParsePeriod(string entry)
	{
		char[] separator = new char[]
		{
			'\t'
		};
		string[] array = entry.Split(separator);
		if (array.Length != 3)
		{
			return;
		}
		DisaggregationEngine.StormEvent item = new DisaggregationEngine.StormEvent
		{
			StartTime = DateTime.FromOADate(AppHelpers.ParseDoubleOrZero(array[0])),
			EndTime = DateTime.FromOADate(AppHelpers.ParseDoubleOrZero(array[1]))
		};
		// Duration is not stored, so it is rebuilt from end minus start, e.g. 1.0 and 1.25 give
		// six hours.
		item.Duration = item.EndTime - item.StartTime;
		item.DisplayColor = Color.FromArgb(AppHelpers.ToIntOrZero(array[2]));
		this.Periods.Add(item);
	}

	private static void ParseSeriesNames(GraphFavorite favorite, string entry)
	{
		char[] separator = new char[]
		{
			'\t'
		};
		string[] array = entry.Split(separator);
		// One field sets only the X name, two set X and Y, and any other count changes nothing.
		if (array.Length == 1)
		{
			favorite.SeriesXName = array[0];
			return;
		}
		if (array.Length == 2)
		{
			favorite.SeriesXName = array[0];
			favorite.SeriesYName = array[1];
		}
	}

	/// <summary>
	/// Column 2 is read as the checkbox and column 0 as the id; a grid with two or fewer columns
	/// leaves the list cleared.
	/// </summary>
	internal void ReadSelectedFromGrid(ScrollableDataGridView grid)
	{
		this.SelectedIds.Clear();
		if (grid.Columns.Count > 2)
		{
			for (int i = 0; i < grid.Rows.Count; i++)
			{
				if (AppHelpers.ToBoolOrFalse(grid.Rows[i].Cells[2].Value))
				{
					this.SelectedIds.Add(AppHelpers.ToIntOrZero(grid.Rows[i].Cells[0].Value));
				}
			}
		}
	}

	internal void WriteSelectedToGrid(ScrollableDataGridView grid)
	{
		if (grid.Columns.Count <= 2)
		{
			return;
		}
		// With no saved ids the checkboxes are left as they are instead of being unchecked.
		if (this.SelectedIds.Count <= 0)
		{
			return;
		}
		Dictionary<int, int> dictionary = this.BuildSelectedIdMap();
		for (int i = 0; i < grid.Rows.Count; i++)
		{
			// Every row is set checked or unchecked by whether its column-0 id is in the saved
			// set.
			int key = AppHelpers.ToIntOrZero(grid.Rows[i].Cells[0].Value);
			grid.Rows[i].Cells[2].Value = dictionary.ContainsKey(key);
		}
	}

	/// <summary>
	/// Serves as a set for lookups; duplicate ids keep the index of their first occurrence, and
	/// only the keys are used.
	/// </summary>
	private Dictionary<int, int> BuildSelectedIdMap()
	{
		Dictionary<int, int> dictionary = new Dictionary<int, int>();
		for (int i = 0; i < this.SelectedIds.Count; i++)
		{
			if (!dictionary.ContainsKey(this.SelectedIds[i]))
			{
				dictionary.Add(this.SelectedIds[i], i);
			}
		}
		return dictionary;
	}

	/// <summary>
	/// Keyed by each period's range text; a later period with the same text is dropped.
	/// </summary>
	internal Dictionary<string, DisaggregationEngine.StormEvent> BuildPeriodMap()
	{
		Dictionary<string, DisaggregationEngine.StormEvent> dictionary = new Dictionary<string, DisaggregationEngine.StormEvent>();
		for (int i = 0; i < this.Periods.Count; i++)
		{
			string key = this.Periods[i].GetRangeText();
			if (!dictionary.ContainsKey(key))
			{
				dictionary.Add(key, this.Periods[i]);
			}
		}
		return dictionary;
	}

	/// <summary>
	/// Label and flags must be equal and ids must match in the same order. The source is compared
	/// by its text, and periods by range keys regardless of order.
	/// </summary>
	internal bool IsEquivalentTo(IdfPlotSettings other)
	{
		return !(this.Label != other.Label) && this.SelectedIdsMatch(other) && this.FlagsMatch(other) && this.SourceMatches(other) && this.PeriodsMatch(other);
	}

	private bool SourceMatches(IdfPlotSettings other)
	{
		return (this.Source == null && other.Source == null) || (this.Source != null && other.Source != null && this.Source.ToString() == other.Source.ToString());
	}

	private bool FlagsMatch(IdfPlotSettings other)
	{
		return this.ShowPlots == other.ShowPlots && this.OptionFlag1 == other.OptionFlag1 && this.OptionFlag2 == other.OptionFlag2 && this.OptionFlag3 == other.OptionFlag3 && this.OptionFlag4 == other.OptionFlag4 && this.OptionFlag5 == other.OptionFlag5;
	}

	private bool SelectedIdsMatch(IdfPlotSettings other)
	{
		if (this.SelectedIds.Count != other.SelectedIds.Count)
		{
			return false;
		}
		for (int i = 0; i < this.SelectedIds.Count; i++)
		{
			if (this.SelectedIds[i] != other.SelectedIds[i])
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Removes this side's keys from the other's map; it matches when nothing is left, e.g. {A,B}
	/// against {B,A} empties and returns true.
	/// </summary>
	private bool PeriodsMatch(IdfPlotSettings other)
	{
		if (this.Periods.Count != other.Periods.Count)
		{
			return false;
		}
		Dictionary<string, DisaggregationEngine.StormEvent> dictionary = this.BuildPeriodMap();
		Dictionary<string, DisaggregationEngine.StormEvent> dictionary2 = other.BuildPeriodMap();
		foreach (string key in dictionary.Keys)
		{
			dictionary2.Remove(key);
		}
		return dictionary2.Count == 0;
	}

	/// <summary>
	/// The favorite whose Name begins every written value and which receives parsed series names.
	/// </summary>
	private GraphFavorite owner;

	internal string Label;

	internal List<int> SelectedIds;

	internal bool ShowPlots;

	internal bool OptionFlag1;

	internal ScatterSource Source;

	internal List<DisaggregationEngine.StormEvent> Periods;

	internal bool OptionFlag2;

	internal bool OptionFlag3;

	internal bool OptionFlag4;

	internal bool OptionFlag5;
}

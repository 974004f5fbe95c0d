/*
 * Holds one saved chart configuration whose series, legend labels and colors are colon-separated
 * strings with positional segments. MatchesFilter checks that every non-empty series expression
 * names at least one known field. IsDuplicateOf compares all chart settings but not the name or
 * the excluded flag. GetDetails lists the series for display.
 */
using PCSWMM;
using System;
using System.Collections.Generic;
using System.Text;
using TatukGIS.NDK;

internal class ChartFavorite : BaseFavorite
{
	public TGIS_ChartStyle ChartStyle;

	public int Size;

	public string MaxY;

	public string ChartSeries;

	public string LegendLabels;

	public string Colors;

	public bool ScenarioMode;

	public string ScenarioField;

	/// <summary>
	/// Marks built-in favorites so the controller skips them when saving.
	/// </summary>
	private bool excluded;

	internal bool IsExcluded()
	{
		return excluded;
	}

	internal void SetExcluded(bool value)
	{
		excluded = value;
	}

	internal ChartFavorite(string name)
		: base(name)
	{
		ChartStyle = default(TGIS_ChartStyle);
		// Default chart size for new and loaded favorites until a size attribute overrides it.
		Size = 500;
		ScenarioMode = false;
	}

	public override string ToString()
	{
		return Name + "\r\n" + ChartSeries;
	}

	/// <summary>
	/// A null index accepts everything. Otherwise one non-empty segment without a known field
	/// rejects the favorite, and a null series or one made only of empty segments also returns
	/// false. For example, "::Imperv:100-Imperv::" matches when the index holds Imperv.
	/// </summary>
	internal override bool MatchesFilter(Dictionary<string, int> fieldIndex)
	{
		if (fieldIndex == null)
		{
			return true;
		}
		string[] array = ChartSeries?.Split(':');
		if (array != null)
		{
			bool result = false;
			for (int i = 0; i < array.Length; i++)
			{
				if (!string.IsNullOrEmpty(array[i]))
				{
					if (!ReferencesKnownField(array[i], fieldIndex))
					{
						return false;
					}
					result = true;
				}
			}
			return result;
		}
		return false;
	}

	private bool ReferencesKnownField(string expression, Dictionary<string, int> fieldIndex)
	{
		// Splits on arithmetic operators, parentheses and spaces, so "(100-ZeroImperv)/100*Imperv"
		// yields 100, ZeroImperv, 100 and Imperv. Numeric tokens simply fail the lookup, and the
		// first known token returns true.
		char[] array = new char[7] { '+', '-', '*', '/', '(', ')', ' ' };
		foreach (string key in expression.Split(array, StringSplitOptions.RemoveEmptyEntries))
		{
			if (fieldIndex.ContainsKey(key))
			{
				return true;
			}
		}
		return false;
	}

	internal override bool IsDuplicateOf(BaseFavorite favorite)
	{
		ChartFavorite other = favorite as ChartFavorite;
		if (other == null)
		{
			return false;
		}
		if (ChartStyle != other.ChartStyle)
		{
			return false;
		}
		if (Size != other.Size)
		{
			return false;
		}
		if (ScenarioMode != other.ScenarioMode)
		{
			return false;
		}
		// String fields use ordinal equality, so null and empty strings count as different.
		if (ChartSeries != other.ChartSeries)
		{
			return false;
		}
		if (LegendLabels != other.LegendLabels)
		{
			return false;
		}
		if (Colors != other.Colors)
		{
			return false;
		}
		if (MaxY != other.MaxY)
		{
			return false;
		}
		if (ScenarioField != other.ScenarioField)
		{
			return false;
		}
		return true;
	}

	internal override string GetDetails()
	{
		StringBuilder stringBuilder = new StringBuilder();
		// Empty segments are dropped, so "::A:B::" gives "A, B".
		string[] array = ChartSeries?.Split(new char[1] { ':' }, StringSplitOptions.RemoveEmptyEntries);
		if (array != null)
		{
			for (int i = 0; i < array.Length; i++)
			{
				if (stringBuilder.Length == 0)
				{
					stringBuilder.Append(array[i]);
				}
				else
				{
					stringBuilder.Append(", " + array[i]);
				}
			}
		}
		return stringBuilder.ToString();
	}
}

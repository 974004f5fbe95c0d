using System;
using System.Collections.Generic;
using System.Globalization;
using Gigasoft.ProEssentials;
using Gigasoft.ProEssentials.Enums;
using PCSWMM;
using TatukGIS.NDK;

// Form of the program's own, written from its callers: the rain gage editor, the rain gage
// fields and defaults, and the rain interval and rainfall graph helpers.
public class FormRaingage : ProjectObjectEditorForm
{
	/// <summary>Default values of a new rain gage, by index of TRaingage.Data.</summary>
	internal static readonly string[] DefaultGageData = new string[15]
	{
		"", "", "", "", "", "INTENSITY", "1:00", "1.0", "TIMESERIES", "", "", "", "", "", "IN"
	};

	/// <summary>Rain intervals offered for a rain gage or a design storm.</summary>
	internal static readonly string[] RainIntervals = new string[]
	{
		"0:01", "0:05", "0:10", "0:15", "0:30", "1:00", "2:00", "6:00", "12:00", "24:00"
	};

	/// <summary>A grid column of the rain gage table.</summary>
	internal class Field
	{
		internal string name;
	}

	private static FieldCatalog.FieldDefinition[] fields;

	public FormRaingage(FormMain mainForm, bool selectMode)
		: base(mainForm, 2, selectMode, null, "Rain Gages", null)
	{
	}

	/// <summary>ID of the gage selected when the form opens.</summary>
	internal string SelectedGageId
	{
		get { return this.SelectedId; }
		set { this.SelectedId = value; }
	}

	protected override TObject NewItem(string id)
	{
		return new TRaingage();
	}

	protected override IList<KeyValuePair<int, string>> GetRows(TObject item)
	{
		List<KeyValuePair<int, string>> rows = new List<KeyValuePair<int, string>>();
		FieldCatalog.FieldDefinition[] definitions = FormRaingage.GetGageFields();
		for (int i = 3; i < definitions.Length && i < item.Data.Length; i++)
		{
			if (definitions[i].Style != FieldCatalog.TEditStyle.esHeading)
			{
				rows.Add(new KeyValuePair<int, string>(i, definitions[i].CaptionText));
			}
		}
		return rows;
	}

	/// <summary>Only the fields of numbers (the snow catch factor) are refused other text.</summary>
	protected override bool IsNumber(int rowIndex, int columnIndex)
	{
		return FormRaingage.GetGageFields()[(int)this.grid.Rows[rowIndex].Tag].LayerFieldType == TGIS_FieldType.Float;
	}

	/// <summary>
	/// Clears the cached field definitions so they are built again (after a language change).
	/// </summary>
	internal static void ClearFields()
	{
		FormRaingage.fields = null;
	}

	/// <summary>
	/// The rain gage fields, by index of TRaingage.Data: name, X, Y, description and tag, then
	/// format, interval, snow catch factor, data source, time series, file, station and units.
	/// </summary>
	internal static FieldCatalog.FieldDefinition[] GetGageFields()
	{
		if (FormRaingage.fields == null)
		{
			List<FieldCatalog.FieldDefinition> list = new List<FieldCatalog.FieldDefinition>(FieldCatalog.GetCommonFields());
			list.Add(new FieldCatalog.FieldDefinition("Rain Format", "Format", FieldCatalog.TEditStyle.esComboList, TGIS_FieldType.String));
			list.Add(new FieldCatalog.FieldDefinition("Time Interval", "Interval", FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.String));
			list.Add(new FieldCatalog.FieldDefinition("Snow Catch Factor", "SCF", FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.Float));
			list.Add(new FieldCatalog.FieldDefinition("Data Source", "Source", FieldCatalog.TEditStyle.esComboList, TGIS_FieldType.String));
			list.Add(new FieldCatalog.FieldDefinition("TIME SERIES", FieldCatalog.TEditStyle.esHeading, TGIS_FieldType.String));
			list.Add(new FieldCatalog.FieldDefinition("Series Name", "TimeSeries", FieldCatalog.TEditStyle.esComboEdit, TGIS_FieldType.String));
			list.Add(new FieldCatalog.FieldDefinition("DATA FILE", FieldCatalog.TEditStyle.esHeading, TGIS_FieldType.String));
			list.Add(new FieldCatalog.FieldDefinition("File Name", "FileName", FieldCatalog.TEditStyle.esButton, TGIS_FieldType.String));
			list.Add(new FieldCatalog.FieldDefinition("Station ID", "Station", FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.String));
			list.Add(new FieldCatalog.FieldDefinition("Rain Units", "Units", FieldCatalog.TEditStyle.esComboList, TGIS_FieldType.String));
			FormRaingage.fields = list.ToArray();
		}
		return FormRaingage.fields;
	}

	/// <summary>The columns of the rain gage table, named by their captions.</summary>
	internal static Field[] GetFields()
	{
		FieldCatalog.FieldDefinition[] definitions = FormRaingage.GetGageFields();
		Field[] result = new Field[definitions.Length];
		for (int i = 0; i < definitions.Length; i++)
		{
			result[i] = new Field { name = definitions[i].CaptionText };
		}
		return result;
	}

	/// <summary>Caption of the rain format field.</summary>
	internal static string GetFormatCaption()
	{
		return FormRaingage.GetGageFields()[TRaingage.RAIN_FORMAT_INDEX].CaptionText;
	}

	/// <summary>Caption of the data source field.</summary>
	internal static string GetSourceCaption()
	{
		return FormRaingage.GetGageFields()[TRaingage.DATA_SRC_INDEX].CaptionText;
	}

	/// <summary>Caption of the rain units field.</summary>
	internal static string GetUnitsCaption()
	{
		return FormRaingage.GetGageFields()[TRaingage.RAIN_UNITS_INDEX].CaptionText;
	}

	internal static string GetFormatColumnName()
	{
		return FormRaingage.GetFormatCaption();
	}

	internal static string GetSourceColumnName()
	{
		return FormRaingage.GetSourceCaption();
	}

	internal static string GetUnitsColumnName()
	{
		return FormRaingage.GetUnitsCaption();
	}

	/// <summary>Rain depth unit of the project: in or mm.</summary>
	internal static string GetRainDepthUnit()
	{
		TProject project = AppContext.MainForm.GetProject();
		return project != null && project.UnitSystem == FieldCatalog.TUnitSystem.SI ? "mm" : "in";
	}

	/// <summary>A number of minutes as a time of day text, H:MM (90 gives 1:30).</summary>
	internal static string MinutesToTimeText(int minutes)
	{
		return (minutes / 60).ToString(CultureInfo.InvariantCulture) + ":" + (minutes % 60).ToString("00", CultureInfo.InvariantCulture);
	}

	internal static string FormatMinutes(int minutes)
	{
		return FormRaingage.MinutesToTimeText(minutes);
	}

	/// <summary>Titles of a rainfall graph.</summary>
	internal static void SetGraphTitles(Pesgo graph, string title, string seriesId)
	{
		graph.PeString.MainTitle = title;
		graph.PeString.SubTitle = seriesId;
		graph.PeString.YAxisLabel = FormRaingage.GetRainDepthUnit();
	}

	/// <summary>Plots rainfall values against their times (hours), as steps or as a line.</summary>
	internal static void PlotRainfall(Pesgo graph, bool stepGraph, double[] times, float[] values)
	{
		int count = Math.Min(times.Length, values.Length);
		graph.PeData.Subsets = 1;
		graph.PeData.Points = count;
		graph.PeData.UsingXDataii = true;
		for (int i = 0; i < count; i++)
		{
			graph.PeData.Xii[0, i] = times[i];
			graph.PeData.Y[0, i] = values[i];
		}
		graph.PePlot.Method = stepGraph ? SGraphPlottingMethod.Step : SGraphPlottingMethod.Line;
		graph.PeFunction.ReinitializeResetImage();
	}

	/// <summary>True when a subcatchment of the project takes its rain from the gage.</summary>
	internal static bool IsGageUsed(TProject project, TObject raingage)
	{
		foreach (KeyValuePair<string, TObject> entry in project.Lists[3])
		{
			if (AppHelpers.EqualsIgnoreCaseTrimmed(entry.Value.Data[5], raingage.ID))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>The gage's rain interval in minutes (H:MM or decimal hours); 0 when unreadable.</summary>
	internal static int GetIntervalMinutes(TObject raingage)
	{
		string interval = raingage.Data[TRaingage.RAIN_INTERVAL_INDEX];
		if (string.IsNullOrEmpty(interval))
		{
			return 0;
		}
		int colon = interval.IndexOf(':');
		if (colon >= 0)
		{
			int hours = AppHelpers.ToIntOrZero(interval.Substring(0, colon));
			int minutes = AppHelpers.ToIntOrZero(interval.Substring(colon + 1));
			return hours * 60 + minutes;
		}
		return (int)Math.Round(AppHelpers.ParseDoubleOrZero(interval) * 60.0);
	}
}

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
	internal static readonly string[] string_8 = new string[15]
	{
		"", "", "", "", "", "INTENSITY", "1:00", "1.0", "TIMESERIES", "", "", "", "", "", "IN"
	};

	/// <summary>Rain intervals offered for a rain gage or a design storm.</summary>
	internal static readonly string[] string_3 = new string[]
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
	internal string string_11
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
		FieldCatalog.FieldDefinition[] definitions = FormRaingage.smethod_7();
		for (int i = 3; i < definitions.Length && i < item.Data.Length; i++)
		{
			if (definitions[i].teditStyle_0 != FieldCatalog.TEditStyle.esHeading)
			{
				rows.Add(new KeyValuePair<int, string>(i, definitions[i].string_0));
			}
		}
		return rows;
	}

	/// <summary>Only the fields of numbers (the snow catch factor) are refused other text.</summary>
	protected override bool IsNumber(int rowIndex, int columnIndex)
	{
		return FormRaingage.smethod_7()[(int)this.grid.Rows[rowIndex].Tag].tgis_FieldType_0 == TGIS_FieldType.Float;
	}

	/// <summary>
	/// Clears the cached field definitions so they are built again (after a language change).
	/// </summary>
	internal static void smethod_2()
	{
		FormRaingage.fields = null;
	}

	/// <summary>
	/// The rain gage fields, by index of TRaingage.Data: name, X, Y, description and tag, then
	/// format, interval, snow catch factor, data source, time series, file, station and units.
	/// </summary>
	internal static FieldCatalog.FieldDefinition[] smethod_7()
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
		FieldCatalog.FieldDefinition[] definitions = FormRaingage.smethod_7();
		Field[] result = new Field[definitions.Length];
		for (int i = 0; i < definitions.Length; i++)
		{
			result[i] = new Field { name = definitions[i].string_0 };
		}
		return result;
	}

	/// <summary>Caption of the rain format field.</summary>
	internal static string smethod_3()
	{
		return FormRaingage.smethod_7()[TRaingage.RAIN_FORMAT_INDEX].string_0;
	}

	/// <summary>Caption of the data source field.</summary>
	internal static string smethod_5()
	{
		return FormRaingage.smethod_7()[TRaingage.DATA_SRC_INDEX].string_0;
	}

	/// <summary>Caption of the rain units field.</summary>
	internal static string smethod_6()
	{
		return FormRaingage.smethod_7()[TRaingage.RAIN_UNITS_INDEX].string_0;
	}

	internal static string GetFormatColumnName()
	{
		return FormRaingage.smethod_3();
	}

	internal static string GetSourceColumnName()
	{
		return FormRaingage.smethod_5();
	}

	internal static string GetUnitsColumnName()
	{
		return FormRaingage.smethod_6();
	}

	/// <summary>Rain depth unit of the project: in or mm.</summary>
	internal static string smethod_9()
	{
		TProject project = AppContext.MainForm.GetProject();
		return project != null && project.UnitSystem == FieldCatalog.TUnitSystem.SI ? "mm" : "in";
	}

	/// <summary>A number of minutes as a time of day text, H:MM (90 gives 1:30).</summary>
	internal static string smethod_10(int minutes)
	{
		return (minutes / 60).ToString(CultureInfo.InvariantCulture) + ":" + (minutes % 60).ToString("00", CultureInfo.InvariantCulture);
	}

	internal static string FormatMinutes(int minutes)
	{
		return FormRaingage.smethod_10(minutes);
	}

	/// <summary>Titles of a rainfall graph.</summary>
	internal static void smethod_11(Pesgo graph, string title, string seriesId)
	{
		graph.PeString.MainTitle = title;
		graph.PeString.SubTitle = seriesId;
		graph.PeString.YAxisLabel = FormRaingage.smethod_9();
	}

	/// <summary>Plots rainfall values against their times (hours), as steps or as a line.</summary>
	internal static void smethod_12(Pesgo graph, bool stepGraph, double[] times, float[] values)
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
	internal static bool smethod_13(TProject project, TObject raingage)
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
	internal static int smethod_14(TObject raingage)
	{
		string text = raingage.Data[TRaingage.RAIN_INTERVAL_INDEX];
		if (string.IsNullOrEmpty(text))
		{
			return 0;
		}
		int colon = text.IndexOf(':');
		if (colon >= 0)
		{
			int hours = AppHelpers.ToIntOrZero(text.Substring(0, colon));
			int minutes = AppHelpers.ToIntOrZero(text.Substring(colon + 1));
			return hours * 60 + minutes;
		}
		return (int)Math.Round(AppHelpers.ParseDoubleOrZero(text) * 60.0);
	}
}

/*
 * Imports a SWMM5 text time-series file into the target file's functions and locations. Import
 * first reads a fixed header: a title line, a positive count, the variable count, a flow-units
 * line, one line per constituent, the location count and the location IDs. It skips one line, then
 * reads data lines in round-robin order, one line per location on each pass, into one DataTable
 * per location. After the whole file is read it adds one function per variable, and StoreSeries
 * copies each table column into a series under the matching function and location.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;
using PCSWMM;

internal class SwmmTimeSeriesFile
{
	internal SwmmTimeSeriesFile(string filePath, FileType file)
	{
		this.filePath = filePath;
		this.targetFile = file;
	}

	/// <summary>
	/// Returns false when a header check fails, after reportError has been called, or when an
	/// exception is shown in the error dialog; errors on data lines are only reported and do not
	/// stop the import.
	/// </summary>
	internal bool Import(Action<string> errorHandler)
	{
		this.reader = null;
		int j;
		FormMain formMain = AppContext.MainForm;
		try
		{
			this.reportError = errorHandler;
			this.reader = new StreamReader(this.filePath, Encoding.Default);
			if (!this.ReadHeader())
			{
				return false;
			}
			// The line after the location IDs is skipped without any check.
			this.ReadLine();
			this.CreateTables();
			// Each pass reads one line per location in locationIds order, so the file must list
			// the locations in that order at every time step; a rejected line is still consumed
			// and its row is dropped.
			while (!this.reader.EndOfStream)
			{
				for (j = 0; j < this.tables.Length; j++)
				{
					this.ReadDataLine(this.tables[j], this.locationIds[j]);
				}
			}
			// Functions are added in functionNames order with flow first, and StoreSeries depends
			// on this when it maps table column k to Fns[k - 1].
			for (j = 0; j < this.functionCount; j++)
			{
				this.targetFile.GetOrAddFunction(Localizer2.GetLocalizedString("276"), this.functionNames[j], this.functionUnits[j]);
			}
			this.StoreSeries();
			return true;
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
			return false;
		}
		finally
		{
			if (this.reader != null)
			{
				this.reader.Close();
			}
			if (formMain != null)
			{
				formMain.CloseBar();
			}
		}
	}

	private void StoreSeries()
	{
		List<DateTime> list = new List<DateTime>();
		List<float> list2 = new List<float>();
		for (int i = 0; i < this.tables.Length; i++)
		{
			DataTable dataTable = this.tables[i];
			list.Clear();
			for (int j = 0; j < dataTable.Rows.Count; j++)
			{
				list.Add((DateTime)dataTable.Rows[j].ItemArray[0]);
			}
			// Column 0 holds the times; each later column holds one variable.
			for (int k = 1; k < dataTable.Columns.Count; k++)
			{
				list2.Clear();
				for (int l = 0; l < dataTable.Rows.Count; l++)
				{
					list2.Add(Convert.ToSingle(dataTable.Rows[l].ItemArray[k]));
				}
				FunctionType functionType = this.targetFile.Fns[k - 1];
				TimeSeriesType timeSeriesType;
				// An existing location gets the new points wrapped in a separate series and merged
				// through AddSeries; otherwise a new location receives them directly.
				if (functionType.TryGetLocation(this.locationIds[i], out timeSeriesType))
				{
					TimeSeriesType timeSeriesType2 = new TimeSeriesType();
					timeSeriesType2.SetData(list, list2, false);
					timeSeriesType.AddSeries(timeSeriesType2, true);
				}
				else
				{
					timeSeriesType = functionType.GetOrAddLocation(this.locationIds[i]);
					timeSeriesType.SetData(list, list2, false);
				}
			}
		}
	}

	private void ReadDataLine(DataTable table, string locationId)
	{
		if (this.reader.EndOfStream)
		{
			return;
		}
		// A data line holds the location ID, year, month, day, hour, minute, one field not read
		// here, and then one value per variable; with 3 variables that is 10 fields, and indexes 7
		// to 9 go to columns 1 to 3.
		int num = 7 + this.functionCount;
		string text = this.ReadLine();
		string[] array = text.Split(this.separators, StringSplitOptions.RemoveEmptyEntries);
		if (array.Length != num)
		{
			this.reportError(string.Format(Localizer2.GetLocalizedString("6344"), this.lineNumber, text));
			return;
		}
		// The ID must match the expected location exactly, including case.
		if (!(array[0] == locationId))
		{
			this.reportError(string.Format("Invalid location ID at line {0} ({2} required): \r\n{1}\r\n", this.lineNumber, text, locationId));
			return;
		}
		try
		{
			int year = Convert.ToInt32(array[1]);
			int month = Convert.ToInt32(array[2]);
			int day = Convert.ToInt32(array[3]);
			int hour = Convert.ToInt32(array[4]);
			int minute = Convert.ToInt32(array[5]);
			// Seconds are always zero; a bad number or an out-of-range date throws and is reported
			// as an invalid time, which drops the row.
			DateTime value = new DateTime(year, month, day, hour, minute, 0);
			DataRow dataRow = table.NewRow();
			dataRow[0] = value;
			for (int i = 7; i < array.Length; i++)
			{
				dataRow[i - 6] = Convert.ToDouble(array[i], CultureInfo.InvariantCulture);
			}
			table.Rows.Add(dataRow);
		}
		catch
		{
			this.reportError(string.Format("Invalid time at line {0}: \r\n{1}\r\n", this.lineNumber, text));
		}
	}

	private void CreateTables()
	{
		this.tables = new DataTable[this.locationCount];
		for (int i = 0; i < this.tables.Length; i++)
		{
			DataTable dataTable = new DataTable();
			// Columns are only ever read by index, so their names carry no meaning.
			dataTable.Columns.Add("col", typeof(DateTime));
			for (int j = 0; j < this.functionCount; j++)
			{
				dataTable.Columns.Add("Col" + j.ToString(), typeof(double));
			}
			this.tables[i] = dataTable;
		}
	}

	private bool ReadHeader()
	{
		if (!this.ReadFileHeader())
		{
			return false;
		}
		if (!this.ReadVariableCount())
		{
			return false;
		}
		if (!this.ReadFlowUnits())
		{
			return false;
		}
		if (!this.ReadConstituentUnits())
		{
			return false;
		}
		if (!this.ReadLocationCount())
		{
			return false;
		}
		if (!this.ReadLocationIds())
		{
			return false;
		}
		return true;
	}

	private string ReadLine()
	{
		// lineNumber counts every line read, so error messages carry the 1-based number of the
		// line just read.
		this.lineNumber++;
		return this.reader.ReadLine();
	}

	private bool ReadLocationIds()
	{
		for (int i = 0; i < this.locationCount; i++)
		{
			string item = this.ReadLine();
			this.locationIds.Add(item.Trim());
		}
		return true;
	}

	private bool ReadLocationCount()
	{
		string text = this.ReadLine();
		string[] array = text.Split(this.separators, StringSplitOptions.RemoveEmptyEntries);
		if (array.Length == 0)
		{
			this.reportError(this.invalidFormatMessage + "\r\n\r\n" + text);
			return false;
		}
		try
		{
			this.locationCount = Convert.ToInt32(array[0]);
		}
		catch
		{
			this.locationCount = 0;
		}
		if (this.locationCount <= 0)
		{
			this.reportError(this.invalidFormatMessage + "\r\n\r\n" + text);
			return false;
		}
		return true;
	}

	private bool ReadConstituentUnits()
	{
		// The loop starts at 1 because the flow variable already fills the first slot, so
		// functionCount - 1 lines are read, each a name and a unit that must appear in
		// FieldCatalog.ConcentrationUnits.
		for (int i = 1; i < this.functionCount; i++)
		{
			string text = this.ReadLine();
			string[] array = text.Split(this.separators, StringSplitOptions.RemoveEmptyEntries);
			if (array.Length != 2)
			{
				this.reportError(this.invalidFormatMessage + "\r\n\r\n" + text);
				return false;
			}
			string text2 = array[1];
			int num = 0;
			while (num < FieldCatalog.ConcentrationUnits.Length && !(text2 == FieldCatalog.ConcentrationUnits[num]))
			{
				num++;
			}
			if (num >= FieldCatalog.ConcentrationUnits.Length)
			{
				this.reportError(this.invalidFormatMessage + "\r\n\r\n" + text);
				return false;
			}
			this.functionNames.Add(array[0]);
			this.functionUnits.Add(text2);
		}
		return true;
	}

	private bool ReadFlowUnits()
	{
		string text = this.ReadLine();
		string[] array = text.Split(this.separators, StringSplitOptions.RemoveEmptyEntries);
		if (array.Length != 2)
		{
			this.reportError(this.invalidFormatMessage + "\r\n\r\n" + text);
			return false;
		}
		if (!AppHelpers.EqualsIgnoreCaseTrimmed(array[0], "Flow"))
		{
			this.reportError(this.invalidFormatMessage + "\r\n\r\n" + text);
			return false;
		}
		string item = array[1];
		int num = 0;
		while (num < FieldCatalog.FlowUnitKeywords.Length && !(item == FieldCatalog.FlowUnitKeywords[num]))
		{
			num++;
		}
		if (num >= FieldCatalog.FlowUnitKeywords.Length)
		{
			this.reportError(this.invalidFormatMessage + "\r\n\r\n" + text);
			return false;
		}
		// The matched keyword is replaced by the FlowUnits entry at the same index, which treats
		// the two arrays as parallel.
		item = FieldCatalog.FlowUnits[num];
		this.functionNames.Add(Localizer2.GetLocalizedString("905"));
		this.functionUnits.Add(item);
		return true;
	}

	private bool ReadVariableCount()
	{
		string text = this.ReadLine();
		string[] array = text.Split(this.separators, StringSplitOptions.RemoveEmptyEntries);
		if (array.Length == 0)
		{
			this.reportError(this.invalidFormatMessage + "\r\n\r\n" + Localizer2.GetLocalizedString("6357") + text);
			return false;
		}
		try
		{
			this.functionCount = Convert.ToInt32(array[0]);
		}
		catch
		{
			this.functionCount = 0;
		}
		if (this.functionCount <= 0)
		{
			this.reportError(this.invalidFormatMessage + "\r\n\r\n" + Localizer2.GetLocalizedString("6357") + array[0]);
			return false;
		}
		return true;
	}

	private bool ReadFileHeader()
	{
		string text = this.ReadLine();
		// The first line must begin with "SWMM5" followed by a space; the second line is skipped,
		// and the third must begin with a positive integer, which is checked but not kept.
		if (!text.StartsWith("SWMM5 "))
		{
			this.reportError(this.invalidFormatMessage);
			return false;
		}
		this.ReadLine();
		text = this.ReadLine();
		string[] array = text.Split(this.separators, StringSplitOptions.RemoveEmptyEntries);
		if (array.Length == 0)
		{
			this.reportError(this.invalidFormatMessage + "\r\n\r\n" + Localizer2.GetLocalizedString("6356") + text);
			return false;
		}
		int num;
		try
		{
			num = Convert.ToInt32(array[0]);
		}
		catch
		{
			num = 0;
		}
		if (num <= 0)
		{
			this.reportError(this.invalidFormatMessage + "\r\n\r\n" + Localizer2.GetLocalizedString("6356") + array[0]);
			return false;
		}
		return true;
	}

	private string filePath;

	private FileType targetFile;

	private int functionCount;

	private int locationCount;

	/// <summary>
	/// Tabs and spaces both separate fields, and runs of them collapse because empty entries are
	/// removed.
	/// </summary>
	private char[] separators = new char[]
	{
		'\t',
		' '
	};

	private string invalidFormatMessage = Localizer2.GetLocalizedString("6355");

	private List<string> functionNames = new List<string>();

	private List<string> functionUnits = new List<string>();

	private List<string> locationIds = new List<string>();

	private Action<string> reportError;

	private DataTable[] tables;

	private StreamReader reader;

	private int lineNumber;
}

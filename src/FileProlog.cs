/*
 * Parses the header of a binary result file: magic, version, counts, units, quality option, report
 * timing, node and link names, and item indexes. It then supplies the pieces that BinaryFileLoader
 * uses to build a file object. These are the flow-unit labels, the function and location lists,
 * the report time axis, the pollutant records and the output factors at the file's end. ReadHeader
 * must succeed first, since every other member relies on the counts, names and headerSize it sets.
 */
using System;
using System.Collections.Generic;
using System.IO;

internal class FileProlog
{
	private const int FileVersion = 20012;

	private const int IdLength = 32;

	private int statisticsFlag;

	private int qualityOption;

	private int nodeCount;

	private int linkCount;

	private int traceNodeIndex;

	private int headerSize;

	private int flowUnits;

	private int reportStart;

	private int reportStep;

	private string chemicalName;

	private string chemicalUnits;

	private string objectName;

	internal List<string> NodeNames;

	internal List<string> LinkNames;

	private Dictionary<string, int> itemIndexes;

	private int pollutantCount;

	private int itemCount;

	internal ValueRecord[] Pollutants;

	private float reportingFactor;

	internal float[] OutputFactors;

	public string GetObjectName()
	{
		return objectName;
	}

	private void SetObjectName(string name)
	{
		objectName = name;
	}

	internal int GetHeaderSize()
	{
		return headerSize;
	}

	internal bool IsFlowRateUnits()
	{
		return flowUnits > 4;
	}

	internal int GetNodeCount()
	{
		return nodeCount;
	}

	internal int GetLinkCount()
	{
		return linkCount;
	}

	internal int GetPollutantCount()
	{
		return pollutantCount;
	}

	private void SetPollutantCount(int count)
	{
		pollutantCount = count;
	}

	internal int GetItemCount()
	{
		return itemCount;
	}

	private void SetItemCount(int count)
	{
		itemCount = count;
	}

	internal float GetReportingFactor()
	{
		return reportingFactor;
	}

	private void SetReportingFactor(float factor)
	{
		reportingFactor = factor;
	}

	internal FileProlog()
	{
	}

	/// <summary>
	/// Returns the first function of the category whose type starts with the trace label, loading
	/// it on request; it returns null for a null file or one not built by LoadFileHeader.
	/// </summary>
	internal PCSWMM.FunctionType FindFunction(PCSWMM.FileType file, string category, bool load)
	{
		PCSWMM.FunctionType result = null;
		if (file != null && file.Format == FileFormat.const_13)
		{
			for (int i = 0; i < file.Fns.Count; i++)
			{
				if (file.Fns[i].CategoryIs(category) && file.Fns[i].Type.StartsWith(AppConstants.LastRunMessage, StringComparison.InvariantCultureIgnoreCase))
				{
					result = file.Fns[i];
					if (!result.Loaded && load)
					{
						result.Load(i);
					}
					break;
				}
			}
		}
		return result;
	}

	internal bool ReadHeader(BinaryReader reader)
	{
		reader.BaseStream.Seek(0L, SeekOrigin.Begin);
		if (reader.ReadInt32() != 516114521)
		{
			return false;
		}
		if (reader.ReadInt32() != FileVersion)
		{
			return false;
		}
		nodeCount = reader.ReadInt32();
		SetItemCount(reader.ReadInt32());
		linkCount = reader.ReadInt32();
		SetPollutantCount(reader.ReadInt32());
		reader.ReadInt32();
		qualityOption = reader.ReadInt32();
		traceNodeIndex = reader.ReadInt32();
		// Stored 1-based; -1 after the decrement means no trace node.
		traceNodeIndex--;
		flowUnits = reader.ReadInt32();
		reader.ReadInt32();
		statisticsFlag = reader.ReadInt32();
		reportStart = reader.ReadInt32();
		reportStep = reader.ReadInt32();
		reader.ReadInt32();
		reader.BaseStream.Seek(760L, SeekOrigin.Current);
		chemicalName = ReadId(reader, IdLength);
		chemicalUnits = ReadId(reader, IdLength);
		// Offset of the first result block. Example: 10 nodes, 5 links, 2 items and 1 pollutant
		// give 884 + 360 + 260 + 16 + 28 + 4 = 1552.
		headerSize = 884 + 36 * nodeCount + 52 * linkCount + 8 * GetItemCount() + 28 * GetPollutantCount() + 4;
		NodeNames = ReadNameList(reader, GetNodeCount());
		LinkNames = ReadNameList(reader, GetLinkCount());
		for (int i = 0; i < GetLinkCount(); i++)
		{
			reader.ReadInt32();
			reader.ReadInt32();
			reader.ReadInt32();
		}
		int[] indexes = new int[GetItemCount()];
		for (int j = 0; j < GetItemCount(); j++)
		{
			int index = reader.ReadInt32();
			indexes[j] = index - 1;
		}
		itemIndexes = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
		for (int k = 0; k < GetItemCount(); k++)
		{
			// Only items whose float is positive get an entry, keyed by node name. Two such items
			// on the same node would make Add throw.
			if (reader.ReadSingle() > 0f)
			{
				itemIndexes.Add(NodeNames[indexes[k]], k);
			}
		}
		return HasValidStatisticsFlag();
	}

	/// <summary>
	/// Codes 0 through 9 map to labels; any other code yields an empty string.
	/// </summary>
	internal string GetFlowUnitsName()
	{
		string result = string.Empty;
		switch (flowUnits)
		{
		case 0:
			result = FieldCatalog.GetFlowUnitLabel("6362", 0);
			break;
		case 1:
			result = FieldCatalog.GetFlowUnitLabel("6363", 1);
			break;
		case 2:
			result = FieldCatalog.GetFlowUnitLabel("6364", 2);
			break;
		case 3:
			result = FieldCatalog.GetUnitLabel("9236", ModelConstants.FlowUnitLabels[3]);
			break;
		case 4:
			result = FieldCatalog.GetUnitLabel("9237", ModelConstants.FlowUnitLabels[4]);
			break;
		case 5:
			result = FieldCatalog.GetFlowUnitLabel("6365", 4);
			break;
		case 6:
			result = FieldCatalog.GetUnitLabel("9238", ModelConstants.FlowUnitLabels[6]);
			break;
		case 7:
			result = FieldCatalog.GetFlowUnitLabel("6366", 5);
			break;
		case 8:
			result = FieldCatalog.GetUnitLabel("9220", ModelConstants.FlowUnitLabels[8]);
			break;
		case 9:
			result = FieldCatalog.GetUnitLabel("9221", ModelConstants.FlowUnitLabels[9]);
			break;
		}
		return result;
	}

	internal string GetUnitDescription()
	{
		if (IsFlowRateUnits())
		{
			return AppConstants.ApplyLabel;
		}
		return AppConstants.ExportLabel;
	}

	/// <summary>
	/// Appends exactly one label for quality options 0 to 3 and none for other values.
	/// BinaryFileLoader's index arithmetic counts on that one entry.
	/// </summary>
	internal void AddRuleLabels(List<string> types, List<string> units, List<string> names)
	{
		switch (qualityOption)
		{
		case 0:
			types.Add(AppConstants.ShutdownMessage);
			units.Add(string.Empty);
			break;
		case 1:
			types.Add(chemicalName);
			units.Add(chemicalUnits);
			break;
		case 2:
			types.Add(Localizer2.GetLocalizedString("9241"));
			units.Add(Localizer2.GetLocalizedString("4296"));
			break;
		case 3:
			// An out-of-range trace index keeps the previous object name, which is null at first,
			// so the label is the prefix alone.
			if (traceNodeIndex >= 0 && traceNodeIndex < names.Count)
			{
				SetObjectName(names[traceNodeIndex]);
			}
			types.Add(AppConstants.LastRunMessage + GetObjectName());
			units.Add(AppConstants.StartupMessage);
			break;
		}
	}

	private bool HasValidStatisticsFlag()
	{
		if (statisticsFlag >= 0 && statisticsFlag <= 4)
		{
			return true;
		}
		return false;
	}

	internal List<string> ReadNameList(BinaryReader reader, int count)
	{
		List<string> list = new List<string>();
		int i = 0;
		string item;
		for (; i < count; i++)
		{
			item = ReadId(reader, IdLength);
			list.Add(item);
		}
		return list;
	}

	/// <summary>
	/// Reads a fixed-length field and trims NUL padding from both ends.
	/// </summary>
	private string ReadId(BinaryReader reader, int length)
	{
		string text = PCSWMM.FileType.ReadStringOfLength(reader, length);
		if (text != null)
		{
			text = text.Trim(new char[1]);
		}
		return text;
	}

	/// <summary>
	/// Builds evenly spaced times from the project start. Example: reportStart 3600 and reportStep
	/// 900 give start+1h, start+1h15m and so on, with matching OLE dates in TimeOA.
	/// </summary>
	internal void BuildTimeSeries(PCSWMM.FileType file, int periodCount)
	{
		file.TimeArray = new DateTime[periodCount];
		file.TimeOA = new double[periodCount];
		DateTime time = ProjectFile.GetStartDateTime(FindProject(file.FilePath));
		time = time.AddSeconds(reportStart);
		for (int i = 0; i < periodCount; i++)
		{
			file.TimeArray[i] = time;
			file.TimeOA[i] = time.ToOADate();
			time = time.AddSeconds(reportStep);
		}
	}

	/// <summary>
	/// Prefers the open project when its output path matches, ignoring case and surrounding spaces.
	/// Otherwise it loads start settings from a sibling ".chi" file, or returns null if none
	/// exists.
	/// </summary>
	private ProjectFile FindProject(string path)
	{
		if (AppContext.MainForm.gclass1_0 != null && AppHelpers.EqualsIgnoreCaseTrimmed(AppContext.MainForm.gclass1_0.OutputFilePath, path))
		{
			return AppContext.MainForm.gclass1_0;
		}
		path = Path.ChangeExtension(path, ".chi");
		if (File.Exists(path))
		{
			ProjectFile project = new ProjectFile();
			project.IniFilePath = path;
			project.InitStartingDateTime(null);
			return project;
		}
		return null;
	}

	/// <summary>
	/// units must have at least as many entries as types, since both are read by the same index.
	/// </summary>
	internal void AddFunctions(PCSWMM.FileType file, string category, List<string> types, List<string> units, List<string> names)
	{
		for (int i = 0; i < types.Count; i++)
		{
			PCSWMM.FunctionType functionType = new PCSWMM.FunctionType();
			functionType.Category = category;
			functionType.Type = types[i];
			functionType.DataUnits = units[i];
			functionType.TSFile = file;
			file.Fns.Add(functionType);
			AddLocations(functionType, names);
		}
	}

	private void AddLocations(PCSWMM.FunctionType functionType, List<string> names)
	{
		for (int i = 0; i < names.Count; i++)
		{
			PCSWMM.TimeSeriesType timeSeriesType = new PCSWMM.TimeSeriesType();
			timeSeriesType.ID = names[i];
			timeSeriesType.Fn = functionType;
			functionType.Locations.Add(timeSeriesType);
		}
	}

	internal void AddDefaultFunction(PCSWMM.FileType file, string units)
	{
		List<string> list = new List<string>();
		list.Add(AppConstants.InvalidDataMessage);
		list.Add(AppConstants.UnsavedChangesMessage);
		// The item index map lets this function find its values itself rather than through a fixed
		// block offset.
		PCSWMM.FunctionType functionType = new NetFlowSplitter(itemIndexes);
		functionType.Category = AppConstants.ErrorMessageHeader;
		functionType.Type = AppConstants.AddLabel;
		functionType.DataUnits = units;
		functionType.TSFile = file;
		file.Fns.Add(functionType);
		AddLocations(functionType, list);
	}

	internal void ReadPollutants(BinaryReader reader)
	{
		// Pollutant records are the last part of the header, followed only by the 4-byte reporting
		// factor that ends it.
		int position = GetHeaderSize() - 28 * GetPollutantCount() - 4;
		reader.BaseStream.Seek(position, SeekOrigin.Begin);
		Pollutants = new ValueRecord[GetPollutantCount()];
		for (int index = 0; index < GetPollutantCount(); index++)
		{
			ValueRecord record = new ValueRecord();
			int linkIndex = reader.ReadInt32();
			// Link indexes in the file are 1-based.
			record.Label = LinkNames[linkIndex - 1];
			for (int i = 0; i < record.Values.Length; i++)
			{
				record.Values[i] = reader.ReadSingle();
			}
			Pollutants[index] = record;
		}
		SetReportingFactor(reader.ReadSingle());
	}

	/// <summary>
	/// Only the first three factors are compared; the fourth is ignored.
	/// </summary>
	internal bool HasNonZeroFactors()
	{
		float max = OutputFactors[0];
		for (int i = 1; i < 3; i++)
		{
			if (OutputFactors[i] > max)
			{
				max = OutputFactors[i];
			}
		}
		return max != 0f;
	}

	internal void ReadOutputFactors(BinaryReader reader)
	{
		OutputFactors = new float[4];
		// The four floats sit 28 bytes from the end, just before the 12-byte trailer.
		reader.BaseStream.Seek(-28L, SeekOrigin.End);
		for (int i = 0; i < OutputFactors.Length; i++)
		{
			OutputFactors[i] = reader.ReadSingle();
		}
		float divisor;
		// The units test ignores case, so "UG" also selects the larger divisor.
		if (chemicalUnits != null && chemicalUnits.ToLower().IndexOf("ug") >= 0)
		{
			divisor = 4.1666668E+07f;
		}
		else
		{
			divisor = 41666.668f;
		}
		for (int j = 0; j < OutputFactors.Length; j++)
		{
			OutputFactors[j] /= divisor;
		}
	}
}

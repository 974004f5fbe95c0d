/*
 * Gathers event records for one map shape and computes its exceedance count and return value.
 * Apply writes those results back to the shape's EA_Exceed and EA_Return fields. The constructor
 * reads Uid, Name and the EA_Thresh threshold from the shape. Records arrive through AddRecord,
 * and Apply needs the static computeReturn delegate assigned first. ExportRow and
 * ComputeInterpolatedRow format the records as report rows. The interpolated row reads values at
 * each Interval between its Lower and Upper curve points.
 */
using System;
using System.Collections.Generic;
using TatukGIS.NDK;
using PCSWMM;
using LyrProp = PCSWMM.LyrProp;

internal class ShapeEvent
{
	internal TimeSeriesType seriesType;

	internal List<FunctionDisplayInfo> records;

	/// <summary>
	/// Shared by all instances; ComputeExceedance calls it with this shape, the exceeding records
	/// and a count that is always 0.
	/// </summary>
	internal static Func<ShapeEvent, List<FunctionDisplayInfo>, int, double> computeReturn;

	internal long Uid { get; private set; }

	internal string Name { get; private set; }

	internal string Label { get; private set; }

	internal float EaThreshold { get; private set; }

	internal int ExceedCount { get; private set; }

	internal double ReturnValue { get; private set; }

	internal TGIS_Shape Shape { get; private set; }

	public DisaggregationEngine.StormEvent ParentSeries { get; internal set; }

	internal string GetSeriesName()
	{
		if (seriesType != null && seriesType.Fn != null)
		{
			return seriesType.Fn.Name;
		}
		return Label;
	}

	internal ShapeEvent(TGIS_Shape shape, string label)
	{
		Uid = shape.Uid;
		Label = label;
		Name = AppHelpers.GetShapeFieldString(shape, "Name");
		EaThreshold = AppHelpers.ToFloatOrZero(shape.GetField("EA_Thresh"));
		Shape = shape;
		records = new List<FunctionDisplayInfo>();
	}

	/// <summary>
	/// Units come from the first record; the secondary unit (index 9) exists only when unitIndex is
	/// at least 9. With no records all outputs stay empty.
	/// </summary>
	internal void GetFirstRecordLabels(out string primaryUnit, out string secondaryUnit, out bool hasSecondary)
	{
		primaryUnit = string.Empty;
		secondaryUnit = string.Empty;
		hasSecondary = false;
		if (records != null && records.Count > 0)
		{
			primaryUnit = string.Format(" ({0})", records[0].unitLabels[0]);
			if (records[0].unitIndex >= 9)
			{
				hasSecondary = true;
				secondaryUnit = string.Format(" ({0})", records[0].unitLabels[9]);
			}
		}
	}

	public override string ToString()
	{
		return Name;
	}

	internal void Apply()
	{
		// The fields are looked up so the expression fields can be recomputed after the new values
		// are set.
		List<LyrProp.TField> olfields_Events = LayerFieldConfig.GetFieldsByNames(Shape.Layer, new string[] { "EA_Exceed", "EA_Return" });
		ComputeExceedance(records);
		Shape.SetField("EA_Exceed", ExceedCount);
		Shape.SetField("EA_Return", ReturnValue);
		ShapeExtensions.ApplyExpressionFields(Shape, olfields_Events);
	}

	internal void AddRecord(FunctionDisplayInfo record)
	{
		records.Add(record);
	}

	internal void ClearRecords()
	{
		records.Clear();
	}

	internal void ExportRow(ResultSheet sheet)
	{
		if (records == null)
		{
			return;
		}
		List<string> list = new List<string>();
		list.Add(Name);
		// A shape or layer that is null yields a null entry, which string.Join writes as an empty
		// cell.
		list.Add(Shape?.Layer?.Name);
		list.Add(GetSeriesName());
		for (int i = 0; i < records.Count; i++)
		{
			DateTime created_Date;
			list.Add(GetValueAt(i, out created_Date).ToString());
		}
		sheet.AppendLine(string.Join("\t", list));
	}

	internal double GetValueAt(int index, out DateTime date)
	{
		date = records[index].startDate;
		return records[index].values[0, 0];
	}

	internal void ComputeInterpolatedRow(List<string> row, List<Interval> intervals, bool includeSecondary)
	{
		row.Clear();
		row.Add(Name);
		row.Add(EaThreshold.ToString());
		row.Add(ExceedCount.ToString());
		row.Add(ReturnValue.ToString());
		// Column 0 is the primary value and column 9 the secondary, matching the unit labels from
		// GetFirstRecordLabels.
		row.Add(GetMaxValue(0));
		if (includeSecondary)
		{
			row.Add(GetMaxValue(9));
		}
		for (int i = 0; i < intervals.Count; i++)
		{
			double num;
			double num2;
			// With no lower point, interpolation starts from position 0 and value 0. Example:
			// upper position 10, value 5, rounded value 4 gives 4·5/10 = 2.
			if (intervals[i].Lower == null)
			{
				num = 0.0;
				num2 = 0.0;
			}
			else
			{
				num = intervals[i].Lower.position;
				num2 = records[intervals[i].Lower.Index].values[0, 0];
			}
			double upperPosition = intervals[i].Upper.position;
			double num3 = records[intervals[i].Upper.Index].values[0, 0];
			// Linear interpolation. Example: lower position 2, value 3; upper position 6, value
			// 11; rounded value 4 gives 3 + 2·8/4 = 7.
			double num4 = num2 + (intervals[i].RoundedValue - num) * (num3 - num2) / (upperPosition - num);
			row.Add(Math.Round(num4, 3).ToString());
		}
	}

	private string GetMaxValue(int column)
	{
		// Needs at least one record; the first record's unitIndex decides whether the column
		// exists at all.
		if (column > records[0].unitIndex)
		{
			return FormMain.NotAvailableText;
		}
		double num = records[0].values[column, 0];
		for (int i = 1; i < records.Count; i++)
		{
			if (records[i].values[column, 0] > num)
			{
				num = records[i].values[column, 0];
			}
		}
		return num.ToString();
	}

	private void ComputeExceedance(List<FunctionDisplayInfo> source)
	{
		List<FunctionDisplayInfo> list = new List<FunctionDisplayInfo>();
		int num = 0;
		int num2 = 0;
		for (int i = 0; i < source.Count; i++)
		{
			// A record counts as an exceedance when its row-3 value is positive; ExceedCount
			// equals the number of such records.
			if (source[i].values[3, 0] > 0.0)
			{
				num2++;
				list.Add(source[i]);
			}
		}
		ReturnValue = computeReturn(this, list, num);
		ExceedCount = num2;
	}
}

/*
 * Holds a piecewise x–y curve, supplied as arrays or read from a text table resource. Both
 * constructors resample the curve onto a grid with 0.01 spacing by linear interpolation, plus the
 * exact last point. Evaluate then returns the y of the grid point at or below x, without
 * interpolating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PCSWMM.Properties;

internal class SoilCurve
{
	private float[] xValues;

	private float[] yValues;

	public SoilCurve(float[] xs, float[] ys)
	{
		xValues = xs;
		yValues = ys;
		Resample();
	}

	public SoilCurve(int tableIndex)
	{
		LoadTable(tableIndex);
		Resample();
	}

	private void LoadTable(int tableIndex)
	{
		char[] separator = new char[2] { '\r', '\n' };
		string[] lines = Resources.ic_table.Split(separator, StringSplitOptions.RemoveEmptyEntries);
		string prefix = tableIndex + ",";
		// Each table takes an x row and then a y row, so the search starts near row (index-1)*2
		// and scans forward for the prefix.
		int index = Math.Max(0, (tableIndex - 1) * 2);
		while (index < lines.Length && !lines[index].StartsWith(prefix))
		{
			index++;
		}
		if (index >= lines.Length)
		{
			return;
		}
		// The y row is assumed to be the line right after the matched x row.
		xValues = ParseRow(lines[index].Substring(prefix.Length));
		index++;
		yValues = ParseRow(lines[index].Substring(prefix.Length));
	}

	private float[] ParseRow(string row)
	{
		char[] separator = new char[1] { ',' };
		string[] parts = row.Split(separator);
		// The first comma-separated field after the prefix is skipped, so the array holds one
		// fewer value than the row has fields.
		float[] values = new float[parts.Length - 1];
		for (int i = 1; i < parts.Length; i++)
		{
			values[i - 1] = AppHelpers.ParseFloatOrZero(parts[i]);
		}
		return values;
	}

	private void Resample()
	{
		float increment = 0.01f;
		float lastX = xValues[xValues.Length - 1];
		List<float> xs = new List<float>();
		List<float> ys = new List<float>();
		int segment = 0;
		// Grid points accumulate in float, and the exact last x is appended afterwards.
		for (float x = 0f; x < lastX; x += increment)
		{
			FindSegment(x, ref segment);
			// Interpolates between breakpoints segment-1 and segment, taking y directly at
			// breakpoints or segment 0. Example: x 0,1 and y 0,10 give 2.5 at x=0.25.
			float y = ((segment > 0 && !(xValues[segment] == x)) ? (yValues[segment - 1] + (x - xValues[segment - 1]) * (yValues[segment] - yValues[segment - 1]) / (xValues[segment] - xValues[segment - 1])) : yValues[segment]);
			xs.Add(x);
			ys.Add(y);
		}
		xs.Add(lastX);
		ys.Add(yValues[yValues.Length - 1]);
		xValues = xs.ToArray();
		yValues = ys.ToArray();
	}

	private void FindSegment(float x, ref int segment)
	{
		// The search resumes from the previous segment because grid x only increases.
		for (int i = segment; i < xValues.Length; i++)
		{
			if (x == xValues[i] || (i > 0 && xValues[i - 1] < x && !(x > xValues[i])))
			{
				segment = i;
				break;
			}
		}
	}

	internal float Evaluate(float x)
	{
		float result = 0f;
		int last = xValues.Length - 1;
		// Any x at or beyond the last grid point returns the last y.
		if (x >= xValues[last])
		{
			return yValues[last];
		}
		int i;
		// This is a step lookup on the grid. An x below the first grid point leaves the result at
		// 0.
		for (i = 0; i < last; i++)
		{
			if (x >= xValues[i] && !(x >= xValues[i + 1]))
			{
				break;
			}
		}
		if (i < last)
		{
			result = yValues[i];
		}
		return result;
	}
}

/*
 * Holds a cross-section as station and elevation lists, along with bank positions, channel width,
 * midpoint and water line, and draws it on a ProEssentials graph as annotations. An instance is
 * built from a TTransect, which applies the elevation offset and station factor, or built empty by
 * id and then filled with SetData. ApplyTransect later reads bank stations and the factor against
 * the stations already held, and it is the only method that sets the bank indices.
 * ComputeElevationRange must run before CenterOnLowestPoint and SetWaterDepth, because both read
 * MinElevation. The bank indices then split the points into overbank and channel segments, each
 * drawn in its own color.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Gigasoft.ProEssentials;
using PCSWMM;

public class TransectGeometry
{
	/// <summary>
	/// Annotation type written for every point by WriteAnnotations.
	/// </summary>
	private const int PointAnnotationType = 6;

	/// <summary>
	/// Annotation type for every point after the first of a segment in AddSeriesToGraph.
	/// </summary>
	private const int LineContinueAnnotationType = 45;

	internal string Id;

	internal List<double> Stations;

	internal List<double> Elevations;

	/// <summary>
	/// Maximum minus minimum elevation, set by ComputeElevationRange.
	/// </summary>
	internal double ElevationRange;

	internal double MinElevation;

	/// <summary>
	/// A bank index of 0 means no bank for drawing purposes; the constructor never sets either
	/// index.
	/// </summary>
	internal int LeftBankIndex;

	internal double LeftBankStation;

	internal int RightBankIndex;

	internal double RightBankStation;

	internal double BankMidpoint;

	internal double ChannelWidth;

	internal double LeftWaterStation;

	internal double RightWaterStation;

	internal double WaterDepth;

	/// <summary>
	/// Station multiplier read from the transect data; a zero or negative value becomes 1.
	/// </summary>
	internal double UnitFactor;

	public TransectGeometry(TTransect transect)
	{
		Id = transect.ID;
		Stations = new List<double>();
		Elevations = new List<double>();
		Stations.AddRange(transect.Xdata);
		// Data[6] is an offset added to every elevation. Data[3], Data[4] and Data[5] are read
		// below as the left bank station, right bank station and station factor.
		double elevationOffset = AppHelpers.ParseDoubleOrZero(transect.Data[6]);
		for (int i = 0; i < transect.Ydata.Count; i++)
		{
			double elevation = transect.Ydata[i];
			if (elevationOffset != 0.0)
			{
				elevation += elevationOffset;
			}
			Elevations.Add(elevation);
		}
		ComputeElevationRange();
		int leftIndex = 0;
		int rightIndex = 0;
		// A zero left bank keeps index 0, and so does a station with no exact match. Matching is
		// done against raw stations, before scaling.
		double leftStation = Convert.ToDouble(transect.Data[3]);
		if (leftStation != 0.0)
		{
			for (int i = 0; i < Stations.Count; i++)
			{
				if (Stations[i] == leftStation)
				{
					leftIndex = i;
					break;
				}
			}
		}
		double rightStation = Convert.ToDouble(transect.Data[4]);
		// A zero right bank means the last point.
		if (rightStation == 0.0)
		{
			rightIndex = Stations.Count - 1;
		}
		else
		{
			for (int i = 0; i < Stations.Count; i++)
			{
				if (Stations[i] == rightStation)
				{
					rightIndex = i;
					break;
				}
			}
		}
		double factor = AppHelpers.ParseDoubleOrZero(transect.Data[5]);
		if (factor <= 0.0)
		{
			factor = 1.0;
		}
		if (factor != 1.0)
		{
			for (int i = 0; i < Stations.Count; i++)
			{
				Stations[i] *= factor;
			}
		}
		UnitFactor = factor;
		// With no stations, the bank and width fields stay at their defaults.
		if (Stations.Count > 0)
		{
			RightBankStation = Stations[rightIndex];
			LeftBankStation = Stations[leftIndex];
			ChannelWidth = Math.Round(rightStation - leftStation, 6);
			// For example, a left bank at 10 and a width of 20 give a midpoint of 20, which
			// CenterOnLowestPoint may then replace.
			BankMidpoint = Math.Round(LeftBankStation + ChannelWidth / 2.0, 6);
			CenterOnLowestPoint(leftIndex, rightIndex);
		}
	}

	public TransectGeometry(string id)
	{
		Id = id;
		Stations = new List<double>();
		Elevations = new List<double>();
	}

	/// <summary>
	/// Stations are rounded to 3 decimals, matching the rounding ApplyTransect compares with. A
	/// null list leaves both lists empty and the range unchanged, and bank fields are not touched.
	/// </summary>
	internal void SetData(List<double> stations, List<double> elevations)
	{
		Stations = new List<double>();
		Elevations = new List<double>();
		if (stations != null && elevations != null)
		{
			for (int i = 0; i < stations.Count; i++)
			{
				Stations.Add(Math.Round(stations[i], 3));
			}
			for (int i = 0; i < elevations.Count; i++)
			{
				Elevations.Add(elevations[i]);
			}
			ComputeElevationRange();
		}
	}

	/// <summary>
	/// Null or empty elevations leave ElevationRange and MinElevation unchanged. For example,
	/// elevations 5, 2 and 7 give a range of 5 and a minimum of 2.
	/// </summary>
	internal void ComputeElevationRange()
	{
		if (Elevations == null || Elevations.Count < 1)
		{
			return;
		}
		double minimum = Elevations[0];
		double maximum = Elevations[0];
		for (int i = 0; i < Elevations.Count; i++)
		{
			if (Elevations[i] < minimum)
			{
				minimum = Elevations[i];
			}
			if (Elevations[i] > maximum)
			{
				maximum = Elevations[i];
			}
		}
		ElevationRange = maximum - minimum;
		MinElevation = minimum;
	}

	public void ApplyTransect(TTransect transect)
	{
		if (transect == null)
		{
			return;
		}
		double factor = AppHelpers.ParseDoubleOrZero(transect.Data[5]);
		if (factor <= 0.0)
		{
			factor = 1.0;
		}
		UnitFactor = factor;
		int leftIndex = 0;
		int rightIndex = 0;
		// Bank stations are scaled by the factor and rounded to 3 decimals before being compared
		// exactly with stations rounded the same way.
		double leftStation = Math.Round(Convert.ToDouble(transect.Data[3]) * factor, 3);
		if (leftStation != 0.0)
		{
			for (int i = 0; i < Stations.Count; i++)
			{
				if (Math.Round(Stations[i], 3) == leftStation)
				{
					leftIndex = i;
					break;
				}
			}
		}
		double rightStation = Math.Round(Convert.ToDouble(transect.Data[4]) * factor, 3);
		if (rightStation == 0.0)
		{
			rightIndex = Stations.Count - 1;
			// RightBankIndex 0 marks that no right bank is drawn, even though the last point
			// bounds the lowest-point search.
			RightBankIndex = 0;
		}
		else
		{
			// The search runs downward and stops above leftIndex, so it finds the last matching
			// station. No match leaves rightIndex at 0 and RightBankIndex unchanged.
			for (int i = Stations.Count - 1; i > leftIndex; i--)
			{
				if (Math.Round(Stations[i], 3) == rightStation)
				{
					rightIndex = i;
					RightBankIndex = i;
					break;
				}
			}
		}
		if (Stations.Count > 0)
		{
			LeftBankIndex = leftIndex;
			RightBankStation = Stations[rightIndex];
			LeftBankStation = Stations[leftIndex];
			ChannelWidth = Math.Round(rightStation - leftStation, 6);
			BankMidpoint = Math.Round(LeftBankStation + ChannelWidth / 2.0, 6);
			CenterOnLowestPoint(leftIndex, rightIndex);
		}
	}

	/// <summary>
	/// Moves BankMidpoint to the lowest ground between the banks. The first search excludes
	/// rightIndex and the second excludes leftIndex. With lowest points at stations 12 and 18 the
	/// midpoint becomes 15. If the overall minimum lies outside the banks, the midpoint stays as it
	/// was.
	/// </summary>
	private void CenterOnLowestPoint(int leftIndex, int rightIndex)
	{
		int firstLowest = -1;
		int lastLowest = -1;
		for (int i = leftIndex; i < rightIndex; i++)
		{
			if (Elevations[i] == MinElevation)
			{
				firstLowest = i;
				break;
			}
		}
		for (int i = rightIndex; i > leftIndex; i--)
		{
			if (Elevations[i] == MinElevation)
			{
				lastLowest = i;
				break;
			}
		}
		if (firstLowest >= 0 && lastLowest >= 0)
		{
			if (firstLowest == lastLowest)
			{
				BankMidpoint = Stations[firstLowest];
			}
			else
			{
				BankMidpoint = Math.Round((Stations[firstLowest] + Stations[lastLowest]) / 2.0, 6);
			}
		}
	}

	public void SetWaterDepth(double depth)
	{
		// A zero or negative depth clears WaterDepth but leaves both water stations as they were.
		if (depth <= 0.0)
		{
			WaterDepth = 0.0;
			return;
		}
		WaterDepth = depth;
		double waterLevel = depth + MinElevation;
		// The left edge is the first point from the left at the water level, or the first falling
		// segment that crosses it, found by linear interpolation. For a level of 3 between (10, 5)
		// and (20, 1), the shift is (3-1)*10/4 = 5, so the edge is at 15.
		for (int i = 0; i < Stations.Count - 1; i++)
		{
			if (waterLevel == Elevations[i])
			{
				LeftWaterStation = Stations[i];
				break;
			}
			if (waterLevel < Elevations[i] && waterLevel > Elevations[i + 1])
			{
				double run = Stations[i + 1] - Stations[i];
				double rise = Elevations[i] - Elevations[i + 1];
				double shift = (waterLevel - Elevations[i + 1]) * run / rise;
				LeftWaterStation = Stations[i + 1] - shift;
				break;
			}
		}
		// The right edge is found the same way from the right, using rising segments. If nothing
		// crosses the level, the previous value stays.
		for (int i = Elevations.Count - 1; i > 0; i--)
		{
			if (waterLevel == Elevations[i])
			{
				RightWaterStation = Stations[i];
				return;
			}
			if (waterLevel > Elevations[i - 1] && waterLevel < Elevations[i])
			{
				double rise = Elevations[i] - Elevations[i - 1];
				double run = Stations[i] - Stations[i - 1];
				double shift = (waterLevel - Elevations[i - 1]) * run / rise;
				RightWaterStation = Stations[i - 1] + shift;
				return;
			}
		}
	}

	/// <summary>
	/// Writes the points as line annotations from annotationIndex on, shifted by offset. Each
	/// segment (left overbank, channel, right overbank) starts with startType. Each bank point is
	/// written twice so adjacent segments join, and annotationIndex ends one past the last point
	/// written.
	/// </summary>
	internal void AddSeriesToGraph(Pesgo graph, int startType, float offset, ref int annotationIndex)
	{
		Color overbankColor = Color.FromArgb(153, 51, 0);
		Color channelColor = Color.FromArgb(51, 102, 204);
		if (LeftBankIndex > 0)
		{
			for (int i = 0; i <= LeftBankIndex; i++)
			{
				SetAnnotation(graph, annotationIndex, Stations[i] + offset, Elevations[i], i == 0 ? startType : LineContinueAnnotationType, overbankColor);
				annotationIndex++;
			}
		}
		int channelStart = LeftBankIndex > 0 ? LeftBankIndex : 0;
		int channelEnd = (RightBankIndex > 0 && RightBankIndex > LeftBankIndex) ? RightBankIndex + 1 : Stations.Count;
		for (int i = channelStart; i < channelEnd; i++)
		{
			SetAnnotation(graph, annotationIndex, Stations[i] + offset, Elevations[i], i == channelStart ? startType : LineContinueAnnotationType, channelColor);
			annotationIndex++;
		}
		if (RightBankIndex > 0 && RightBankIndex > LeftBankIndex)
		{
			for (int i = RightBankIndex; i < Stations.Count; i++)
			{
				SetAnnotation(graph, annotationIndex, Stations[i] + offset, Elevations[i], i == RightBankIndex ? startType : LineContinueAnnotationType, overbankColor);
				annotationIndex++;
			}
		}
	}

	/// <summary>
	/// Writes each point once as a marker on axis 0. Points left of the left bank and right of the
	/// right bank use the overbank color, and points between use the channel color. Bank points are
	/// red only when the right bank lies after the left. A graph exception is written to the
	/// console and stops the remaining points.
	/// </summary>
	internal virtual void WriteAnnotations(Pesgo graph, ref int annotationIndex)
	{
		Color overbankColor = Color.FromArgb(153, 51, 0);
		Color channelColor = Color.FromArgb(51, 102, 204);
		try
		{
			int index = 0;
			if (LeftBankIndex >= 0)
			{
				for (; index < LeftBankIndex; index++)
				{
					SetAxisAnnotation(graph, annotationIndex, index, overbankColor);
					annotationIndex++;
				}
				if (RightBankIndex > LeftBankIndex)
				{
					SetAxisAnnotation(graph, annotationIndex, LeftBankIndex, Color.Red);
					annotationIndex++;
					index++;
				}
			}
			int channelEnd = Elevations.Count;
			if (RightBankIndex > 0)
			{
				channelEnd = RightBankIndex;
			}
			for (; index < channelEnd; index++)
			{
				SetAxisAnnotation(graph, annotationIndex, index, channelColor);
				annotationIndex++;
			}
			if (RightBankIndex > 0 && RightBankIndex > LeftBankIndex)
			{
				SetAxisAnnotation(graph, annotationIndex, RightBankIndex, Color.Red);
				annotationIndex++;
				for (index = RightBankIndex + 1; index < Elevations.Count; index++)
				{
					SetAxisAnnotation(graph, annotationIndex, index, overbankColor);
					annotationIndex++;
				}
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}

	private void SetAxisAnnotation(Pesgo graph, int annotationIndex, int pointIndex, Color color)
	{
		// Stations are not offset here, unlike in AddSeriesToGraph.
		graph.PeAnnotation.Graph.Axis[annotationIndex] = 0;
		SetAnnotation(graph, annotationIndex, Stations[pointIndex], Elevations[pointIndex], PointAnnotationType, color);
	}

	private static void SetAnnotation(Pesgo graph, int annotationIndex, double x, double y, int type, Color color)
	{
		graph.PeAnnotation.Graph.X[annotationIndex] = x;
		graph.PeAnnotation.Graph.Y[annotationIndex] = y;
		graph.PeAnnotation.Graph.Type[annotationIndex] = type;
		graph.PeAnnotation.Graph.Color[annotationIndex] = color;
		// Text is cleared for every annotation, so no earlier label remains at that index.
		graph.PeAnnotation.Graph.Text[annotationIndex] = "";
	}
}

/*
 * Builds the annotation layer of the chart control: the list item for the main title, playback and
 * forecast marker pairs, shaded difference regions between two series, limit lines and the
 * statistics tables placed on the plot. Redraw is the central path. It clears all annotations and
 * sets annotationCount to -1, then each helper appends its points by pre-incrementing that shared
 * counter, so every new annotation takes the next free slot. Marker pairs sit 1E+07 beyond the
 * axis's manual Y limits, and helpers set Graph.PeGrid.WorkingAxis before reading
 * ManualMinY/ManualMaxY so those limits belong to the axis being annotated. Playback markers are
 * appended last, starting from hiddenAnnotationStart.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;
using Gigasoft.ProEssentials;
using Gigasoft.ProEssentials.Enums;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.Utility;

public partial class GigaChart : UserControl, IProjectProvider, IListHost, IFavoriteStore
{
	/// <summary>
	/// Takes the first function type matching the selected TypeName and Units, then its location
	/// whose ID equals the selected Location. Returns null if either search fails, otherwise an
	/// item labelled "ID Name".
	/// </summary>
	internal ListItem CreateMainTitleItem()
	{
		ListItem result = null;
		FunctionType functionType = null;
		for (int i = 0; i < functionTypes.Count; i++)
		{
			if (functionTypes[i].TypeIs(gclass69_0.Properties.TypeName) && functionTypes[i].UnitsAre(gclass69_0.Properties.Units))
			{
				functionType = functionTypes[i];
				break;
			}
		}
		if (functionType == null)
		{
			return result;
		}
		TimeSeriesType timeSeriesType = null;
		for (int j = 0; j < functionType.Locations.Count; j++)
		{
			if (functionType.Locations[j].ID == gclass69_0.Properties.Location)
			{
				timeSeriesType = functionType.Locations[j];
				break;
			}
		}
		if (timeSeriesType == null)
		{
			return result;
		}
		ListItem item = new ListItem(timeSeriesType);
		item.SetText(string.Format("{0} {1}", timeSeriesType.ID, functionType.Name));
		return item;
	}

	private void ReportError(Exception exception, int code)
	{
		// Codes above 200 get a localized prefix formatted with the code, followed by a blank
		// line. For example, code 150 shows only the exception details, while code 404 shows the
		// prefix first.
		string message = ((code <= 200) ? string.Empty : (string.Format(Localizer2.GetLocalizedString("5123"), code) + "\r\n\r\n"));
		message += AppHelpers.GetExceptionDetails(exception);
		ShowErrorMessage(message);
	}

	/// <summary>
	/// Writes two red points per function axis at MarkerX, starting after hiddenAnnotationStart.
	/// index returns the last slot written, or hiddenAnnotationStart unchanged when nothing is
	/// added, and callers copy it back into annotationCount.
	/// </summary>
	internal void AddHideShowAnnotations(out int index)
	{
		index = hiddenAnnotationStart;
		// Draws only when playback is in Show mode, playing is active, and one of the two engine
		// checks passes.
		if (gclass69_0.Properties.Playback != FormGraphProperties.HideShowType.Show || !isPlaying || (!mainForm.IsSwmmEngine() && !mainForm.IsEpanetEngine()))
		{
			return;
		}
		// A zero MarkerX means no position has been set yet, so it is read from the hydraulic
		// panel.
		if (MarkerX == 0.0)
		{
			MarkerX = mainForm.HydraulicPanel.method_133();
		}
		// Written as !(x > 0) so that NaN also exits, along with zero and negative values.
		if (!(MarkerX > 0.0))
		{
			return;
		}
		for (int i = 0; i < functionTypes.Count; i++)
		{
			// WorkingAxis must be set first so that ManualMaxY and ManualMinY below are this
			// axis's limits.
			Graph.PeGrid.WorkingAxis = i;
			index++;
			Graph.PeAnnotation.Graph.Axis[index] = i;
			Graph.PeAnnotation.Graph.X[index] = MarkerX;
			// The two points share MarkerX but sit 1E+07 above the manual maximum and below the
			// manual minimum, outside the visible Y range.
			Graph.PeAnnotation.Graph.Y[index] = Graph.PeGrid.Configure.ManualMaxY + 1E+07;
			Graph.PeAnnotation.Graph.Type[index] = 88;
			Graph.PeAnnotation.Graph.Text[index] = "";
			Graph.PeAnnotation.Graph.Color[index] = Color.Red;
			index++;
			Graph.PeAnnotation.Graph.Axis[index] = i;
			Graph.PeAnnotation.Graph.X[index] = MarkerX;
			Graph.PeAnnotation.Graph.Y[index] = Graph.PeGrid.Configure.ManualMinY - 1E+07;
			Graph.PeAnnotation.Graph.Type[index] = 45;
			Graph.PeAnnotation.Graph.Text[index] = "";
			Graph.PeAnnotation.Graph.Color[index] = Color.Red;
		}
		Graph.Refresh();
	}

	/// <summary>
	/// Adds a pair of green points at the forecast date of the radar data's time-series file, on
	/// the first rainfall axis. Returns without drawing if there is no radar manager, no shape
	/// file, no rainfall type, or no matching location.
	/// </summary>
	internal void AddForecastMarkers()
	{
		if (mainForm.radarDataManager == null || !mainForm.radarDataManager.HasShapeFile())
		{
			return;
		}
		string filePath = mainForm.radarDataManager.PrimaryTimeseriesLink.FilePath;
		int i;
		// The loop body is empty: i stops at the first rainfall function type, or at Count when
		// there is none.
		for (i = 0; i < functionTypes.Count && !functionTypes[i].IsRainfall; i++)
		{
		}
		if (i >= functionTypes.Count)
		{
			return;
		}
		List<TimeSeriesType> locations = functionTypes[i].Locations;
		if (locations == null)
		{
			return;
		}
		bool found = false;
		FileType tSFile = null;
		// For SQL databases, a location matches when its file path equals the radar link's path
		// (case-insensitive, trimmed) and its format is const_5. Otherwise, any location with a
		// realtime database file matches. The first match breaks the loop, so tSFile holds that
		// file.
		for (int j = 0; j < locations.Count; j++)
		{
			tSFile = locations[j].Fn.TSFile;
			if (mainForm.radarDataManager.DatabaseKind == RadarDataManager.DatabaseType.SQL)
			{
				if (AppHelpers.EqualsIgnoreCaseTrimmed(tSFile.FilePath, filePath) && tSFile.Format == FileFormat.const_5)
				{
					found = true;
				}
			}
			else if (tSFile.IsRealtimeDB)
			{
				found = true;
			}
			if (found)
			{
				break;
			}
		}
		if (found)
		{
			DateTime forecastDate = tSFile.ForecastDate;
			// Forecast dates in years before the current year draw nothing.
			if (forecastDate.Year >= DateTime.Now.Year)
			{
				// Slots come from the shared annotationCount. WorkingAxis is set to the rainfall
				// axis so the ±1E+07 offsets use that axis's range.
				int slot = ++annotationCount;
				Graph.PeGrid.WorkingAxis = i;
				Graph.PeAnnotation.Graph.Axis[slot] = i;
				Graph.PeAnnotation.Graph.X[slot] = forecastDate.ToOADate();
				Graph.PeAnnotation.Graph.Y[slot] = Graph.PeGrid.Configure.ManualMaxY + 1E+07;
				Graph.PeAnnotation.Graph.Type[slot] = 38;
				Graph.PeAnnotation.Graph.Text[slot] = "";
				Graph.PeAnnotation.Graph.Color[slot] = Color.Green;
				slot = ++annotationCount;
				Graph.PeAnnotation.Graph.Axis[slot] = i;
				Graph.PeAnnotation.Graph.X[slot] = forecastDate.ToOADate();
				Graph.PeAnnotation.Graph.Y[slot] = Graph.PeGrid.Configure.ManualMinY - 1E+07;
				Graph.PeAnnotation.Graph.Type[slot] = 45;
				Graph.PeAnnotation.Graph.Text[slot] = "";
				Graph.PeAnnotation.Graph.Color[slot] = Color.Green;
			}
		}
	}

	/// <summary>
	/// Shades the area between seriesA and seriesB on the storage tab. It draws a red polygon where
	/// B rises above A, then a fill-coloured polygon where A exceeds B, then a run of points along
	/// seriesB. Both series are read at the same indices, so seriesB needs at least as many points
	/// as seriesA.
	/// </summary>
	internal void AddDifferenceAnnotations(int axis, TimeSeriesType seriesA, TimeSeriesType seriesB)
	{
		if (axis < 0)
		{
			return;
		}
		Color fillColor = Color.FromArgb(50, 0, 178, 235);
		Color lineColor = Color.FromArgb(50, 58, 104, 154);
		// These display flags are set even when the tab check below returns early.
		Graph.PeAnnotation.InFront = false;
		Graph.PeAnnotation.Show = true;
		Graph.PeAnnotation.Graph.Show = true;
		if (control4_0.SelectedTab != ntpStorage || seriesA.NumPoints <= 1)
		{
			return;
		}
		int pixelAxis = axis;
		// The first and last points of seriesA are converted to pixel positions (Gx, Gy) to find
		// how many pixels wide the series is drawn.
		double x = seriesA.Time[0].ToOADate();
		double y = seriesA.Value[0];
		int Gx = 0;
		int Gy = 0;
		Graph.PeFunction.ConvPixelToGraph(ref pixelAxis, ref Gx, ref Gy, ref x, ref y, false, false, true);
		Point startPixel = new Point(Gx, Gy);
		int i = seriesA.Time.Length - 1;
		x = seriesA.Time[i].ToOADate();
		y = seriesA.Value[i];
		Gx = 0;
		Gy = 0;
		Graph.PeFunction.ConvPixelToGraph(ref pixelAxis, ref Gx, ref Gy, ref x, ref y, false, false, true);
		Point endPixel = new Point(Gx, Gy);
		// A zero or negative pixel width draws nothing, which also keeps the step division below
		// from dividing by zero.
		if (endPixel.X <= startPixel.X)
		{
			return;
		}
		// step is points per pixel, using integer division. For example, 1000 points over 250
		// pixels gives 4, so only every fourth index plus the last is emitted. Fewer points than
		// pixels gives 0 or 1, and every point is kept.
		int step = seriesA.Time.Length / (endPixel.X - startPixel.X);
		int slot;
		// The loop body is empty: i stops at the first index where seriesB exceeds seriesA.
		for (i = 0; i < seriesB.Value.Length && i < seriesA.Value.Length && seriesB.Value[i] <= seriesA.Value[i]; i++)
		{
		}
		// The red polygon exists only if such an index was found. Stepping back one point lets its
		// outline start before the crossing.
		if (i < seriesB.Value.Length && i < seriesA.Value.Length)
		{
			if (i > 0)
			{
				i--;
			}
			// The outline opens with a type-74 point, continues with type-75 points, and closes
			// with a type-76 point at seriesB[startIndex].
			slot = ++annotationCount;
			Graph.PeAnnotation.Graph.Axis[slot] = axis;
			Graph.PeAnnotation.Graph.X[slot] = seriesA.Time[i].ToOADate();
			Graph.PeAnnotation.Graph.Y[slot] = seriesA.Value[i];
			Graph.PeAnnotation.Graph.Type[slot] = 74;
			Graph.PeAnnotation.Graph.Text[slot] = "";
			Graph.PeAnnotation.Graph.Color[slot] = Color.Red;
			int startIndex = i;
			// The forward pass traces the lower of the two series. Where A is above B the point is
			// pulled down to B, otherwise A itself is used, so the area enclosed with the return
			// along B is where B exceeds A.
			while (i < seriesA.Value.Length)
			{
				if (step <= 1 || i == seriesA.Value.Length - 1 || i % step == 0)
				{
					slot = ++annotationCount;
					Graph.PeAnnotation.Graph.Axis[slot] = axis;
					if (seriesA.Value[i] > seriesB.Value[i])
					{
						// If A was below B at the previous index, the segments cross between i-1
						// and i. That crossing is emitted first, and a fresh slot is taken for the
						// point at i.
						if (i > 0 && seriesA.Value[i - 1] < seriesB.Value[i - 1])
						{
							// This is the intersection of two lines. With times 0 and 1, A going
							// from 0 to 2 and B flat at 1: slopeA = 2, interceptA = 2 - 2*1 = 0,
							// slopeB = 0, so x = (1 - 0 - 0) / (2 - 0) = 0.5 and y = 1.
							double slopeA = (seriesA.Value[i] - seriesA.Value[i - 1]) / (seriesA.Time[i].ToOADate() - seriesA.Time[i - 1].ToOADate());
							double interceptA = seriesA.Value[i] - slopeA * seriesA.Time[i].ToOADate();
							double slopeB = (seriesB.Value[i] - seriesB.Value[i - 1]) / (seriesB.Time[i].ToOADate() - seriesB.Time[i - 1].ToOADate());
							x = (seriesB.Value[i] - slopeB * seriesB.Time[i].ToOADate() - interceptA) / (slopeA - slopeB);
							y = slopeA * x + interceptA;
							Graph.PeAnnotation.Graph.X[slot] = x;
							Graph.PeAnnotation.Graph.Y[slot] = y;
							Graph.PeAnnotation.Graph.Type[slot] = 75;
							Graph.PeAnnotation.Graph.Text[slot] = "";
							Graph.PeAnnotation.Graph.Color[slot] = Color.Red;
							slot = ++annotationCount;
							Graph.PeAnnotation.Graph.Axis[slot] = axis;
						}
						// If A drops below B at the next index, the point is placed at that
						// upcoming crossing instead of at B[i].
						if (i + 1 < seriesA.Value.Length && seriesA.Value[i + 1] < seriesB.Value[i + 1])
						{
							double slopeA = (seriesA.Value[i] - seriesA.Value[i + 1]) / (seriesA.Time[i].ToOADate() - seriesA.Time[i + 1].ToOADate());
							double interceptA = seriesA.Value[i] - slopeA * seriesA.Time[i].ToOADate();
							double slopeB = (seriesB.Value[i] - seriesB.Value[i + 1]) / (seriesB.Time[i].ToOADate() - seriesB.Time[i + 1].ToOADate());
							x = (seriesB.Value[i] - slopeB * seriesB.Time[i].ToOADate() - interceptA) / (slopeA - slopeB);
							y = slopeA * x + interceptA;
						}
						else
						{
							y = seriesB.Value[i];
							x = seriesA.Time[i].ToOADate();
						}
					}
					else
					{
						y = seriesA.Value[i];
						x = seriesA.Time[i].ToOADate();
					}
					Graph.PeAnnotation.Graph.X[slot] = x;
					Graph.PeAnnotation.Graph.Y[slot] = y;
					Graph.PeAnnotation.Graph.Type[slot] = 75;
					Graph.PeAnnotation.Graph.Text[slot] = "";
					Graph.PeAnnotation.Graph.Color[slot] = Color.Red;
				}
				i++;
			}
			// The backward pass runs along seriesB down to just after startIndex, with the same
			// thinning, so the outline returns on B.
			for (i = seriesB.Value.Length - 1; i > startIndex; i--)
			{
				if (!(step > 1) || i == seriesB.Value.Length - 1 || i % step == 0)
				{
					slot = ++annotationCount;
					Graph.PeAnnotation.Graph.Axis[slot] = axis;
					x = seriesB.Time[i].ToOADate();
					y = seriesB.Value[i];
					Graph.PeAnnotation.Graph.X[slot] = x;
					Graph.PeAnnotation.Graph.Y[slot] = y;
					Graph.PeAnnotation.Graph.Type[slot] = 75;
					Graph.PeAnnotation.Graph.Text[slot] = "";
					Graph.PeAnnotation.Graph.Color[slot] = Color.Red;
				}
			}
			slot = ++annotationCount;
			Graph.PeAnnotation.Graph.Axis[slot] = axis;
			Graph.PeAnnotation.Graph.X[slot] = seriesB.Time[startIndex].ToOADate();
			Graph.PeAnnotation.Graph.Y[slot] = seriesB.Value[startIndex];
			Graph.PeAnnotation.Graph.Type[slot] = 76;
			Graph.PeAnnotation.Graph.Text[slot] = "";
			Graph.PeAnnotation.Graph.Color[slot] = Color.Red;
		}
		// The second polygon starts at A[0] in the translucent fill colour and uses the same point
		// types as the red one.
		slot = ++annotationCount;
		Graph.PeAnnotation.Graph.Axis[slot] = axis;
		Graph.PeAnnotation.Graph.X[slot] = seriesA.Time[0].ToOADate();
		Graph.PeAnnotation.Graph.Y[slot] = seriesA.Value[0];
		Graph.PeAnnotation.Graph.Type[slot] = 74;
		Graph.PeAnnotation.Graph.Text[slot] = "";
		Graph.PeAnnotation.Graph.Color[slot] = fillColor;
		// This mirrors the red pass: it traces the higher of the two series, clamping to B where A
		// is below it and inserting crossings. The enclosed area is therefore where A exceeds B.
		for (i = 1; i < seriesA.NumPoints; i++)
		{
			if (step <= 1 || i == seriesA.NumPoints - 1 || i % step == 0)
			{
				slot = ++annotationCount;
				Graph.PeAnnotation.Graph.Axis[slot] = axis;
				if (seriesA.Value[i] < seriesB.Value[i])
				{
					if (i > 1 && seriesA.Value[i - 1] > seriesB.Value[i - 1])
					{
						double slopeA = (seriesA.Value[i] - seriesA.Value[i - 1]) / (seriesA.Time[i].ToOADate() - seriesA.Time[i - 1].ToOADate());
						double interceptA = seriesA.Value[i] - slopeA * seriesA.Time[i].ToOADate();
						double slopeB = (seriesB.Value[i] - seriesB.Value[i - 1]) / (seriesB.Time[i].ToOADate() - seriesB.Time[i - 1].ToOADate());
						x = (seriesB.Value[i] - slopeB * seriesB.Time[i].ToOADate() - interceptA) / (slopeA - slopeB);
						y = slopeA * x + interceptA;
						Graph.PeAnnotation.Graph.X[slot] = x;
						Graph.PeAnnotation.Graph.Y[slot] = y;
						Graph.PeAnnotation.Graph.Type[slot] = 75;
						Graph.PeAnnotation.Graph.Text[slot] = "";
						Graph.PeAnnotation.Graph.Color[slot] = Color.Red;
						slot = ++annotationCount;
						Graph.PeAnnotation.Graph.Axis[slot] = axis;
					}
					if (i + 1 < seriesA.Value.Length && seriesA.Value[i + 1] > seriesB.Value[i + 1])
					{
						double slopeA = (seriesA.Value[i] - seriesA.Value[i + 1]) / (seriesA.Time[i].ToOADate() - seriesA.Time[i + 1].ToOADate());
						double interceptA = seriesA.Value[i] - slopeA * seriesA.Time[i].ToOADate();
						double slopeB = (seriesB.Value[i] - seriesB.Value[i + 1]) / (seriesB.Time[i].ToOADate() - seriesB.Time[i + 1].ToOADate());
						x = (seriesB.Value[i] - slopeB * seriesB.Time[i].ToOADate() - interceptA) / (slopeA - slopeB);
						y = slopeA * x + interceptA;
					}
					else
					{
						y = seriesB.Value[i];
						x = seriesA.Time[i].ToOADate();
					}
				}
				else
				{
					y = seriesA.Value[i];
					x = seriesA.Time[i].ToOADate();
				}
				Graph.PeAnnotation.Graph.X[slot] = x;
				Graph.PeAnnotation.Graph.Y[slot] = y;
				Graph.PeAnnotation.Graph.Type[slot] = 75;
				Graph.PeAnnotation.Graph.Text[slot] = "";
				Graph.PeAnnotation.Graph.Color[slot] = fillColor;
			}
		}
		// The return run along seriesB is bounded by seriesA's length and stops before index 0,
		// which the closing point supplies.
		for (i = seriesA.Time.Length - 1; i > 0; i--)
		{
			if (!(step > 1) || i == seriesA.Value.Length - 1 || i % step == 0)
			{
				slot = ++annotationCount;
				Graph.PeAnnotation.Graph.Axis[slot] = axis;
				x = seriesB.Time[i].ToOADate();
				y = seriesB.Value[i];
				Graph.PeAnnotation.Graph.X[slot] = x;
				Graph.PeAnnotation.Graph.Y[slot] = y;
				Graph.PeAnnotation.Graph.Type[slot] = 75;
				Graph.PeAnnotation.Graph.Text[slot] = "";
				Graph.PeAnnotation.Graph.Color[slot] = fillColor;
			}
		}
		slot = ++annotationCount;
		Graph.PeAnnotation.Graph.Axis[slot] = axis;
		Graph.PeAnnotation.Graph.X[slot] = seriesB.Time[0].ToOADate();
		Graph.PeAnnotation.Graph.Y[slot] = seriesB.Value[0];
		Graph.PeAnnotation.Graph.Type[slot] = 76;
		Graph.PeAnnotation.Graph.Text[slot] = "";
		Graph.PeAnnotation.Graph.Color[slot] = fillColor;
		// This is a separate run along seriesB in lineColor: a type-87 point at the start, then
		// type-45 points thinned by step.
		slot = ++annotationCount;
		Graph.PeAnnotation.Graph.Axis[slot] = axis;
		Graph.PeAnnotation.Graph.X[slot] = seriesB.Time[0].ToOADate();
		Graph.PeAnnotation.Graph.Y[slot] = seriesB.Value[0];
		Graph.PeAnnotation.Graph.Type[slot] = 87;
		Graph.PeAnnotation.Graph.Color[slot] = lineColor;
		Graph.PeAnnotation.Graph.Text[slot] = "";
		for (i = 1; i < seriesB.Time.Length; i++)
		{
			if (!(step > 1) || i == seriesB.Value.Length - 1 || i % step == 0)
			{
				slot = ++annotationCount;
				Graph.PeAnnotation.Graph.Axis[slot] = axis;
				Graph.PeAnnotation.Graph.X[slot] = seriesB.Time[i].ToOADate();
				Graph.PeAnnotation.Graph.Y[slot] = seriesB.Value[i];
				Graph.PeAnnotation.Graph.Type[slot] = 45;
				Graph.PeAnnotation.Graph.Color[slot] = lineColor;
				Graph.PeAnnotation.Graph.Text[slot] = "";
			}
		}
		// Playback markers are appended after all shading, and hiddenAnnotationStart records where
		// they begin.
		if (gclass69_0.Properties.Playback == FormGraphProperties.HideShowType.Show && isPlaying)
		{
			hiddenAnnotationStart = annotationCount;
			AddHideShowAnnotations(out var index);
			annotationCount = index;
		}
		UpdateSelectionAnnotation(data.GetGrid(), false);
		Graph.Refresh();
	}

	/// <summary>
	/// Adds horizontal lines for the style's RangeMin (red, "Exceedance") and RangeMax (blue,
	/// "Deficit") on the function's axis. lineIndex is the caller's line-annotation counter and is
	/// pre-incremented for each line added.
	/// </summary>
	private void AddLimitLines(int functionIndex, ref int lineIndex)
	{
		int axis = functionIndex;
		FunctionGraph functionGraph = gclass69_0.GetGraphStyle(functionTypes[functionIndex].Type, functionTypes[functionIndex].DataUnits);
		double exceedance = functionGraph.RangeMin;
		double deficit = functionGraph.RangeMax;
		// Zero means unset, so a limit of exactly 0 is never drawn.
		if (exceedance == 0.0 && deficit == 0.0)
		{
			return;
		}
		Graph.PeGrid.WorkingAxis = axis;
		// A line is added only when it lies strictly inside the axis's manual range. With a range
		// of 0 to 10, a limit of 10 is skipped and 9.5 is drawn.
		if (exceedance != 0.0 && Graph.PeGrid.Configure.ManualMaxY > exceedance && Graph.PeGrid.Configure.ManualMinY < exceedance)
		{
			lineIndex++;
			Graph.PeAnnotation.Line.YAxis[lineIndex] = exceedance;
			Graph.PeAnnotation.Line.YAxisType[lineIndex] = LineAnnotationType.ThinSolid;
			Graph.PeAnnotation.Line.YAxisColor[lineIndex] = Color.Red;
			Graph.PeAnnotation.Line.YAxisText[lineIndex] = "|rExceedance";
			Graph.PeAnnotation.Line.YAxisAxis[lineIndex] = axis;
		}
		if (deficit != 0.0 && Graph.PeGrid.Configure.ManualMaxY > deficit && Graph.PeGrid.Configure.ManualMinY < deficit)
		{
			lineIndex++;
			Graph.PeAnnotation.Line.YAxis[lineIndex] = deficit;
			Graph.PeAnnotation.Line.YAxisType[lineIndex] = LineAnnotationType.ThinSolid;
			Graph.PeAnnotation.Line.YAxisColor[lineIndex] = Color.Blue;
			Graph.PeAnnotation.Line.YAxisText[lineIndex] = "|rDeficit";
			Graph.PeAnnotation.Line.YAxisAxis[lineIndex] = axis;
		}
	}

	/// <summary>
	/// Rebuilds every annotation in a fixed order: event ranges, the primary range, forecast
	/// markers, playback markers, then the error and objective tables.
	/// </summary>
	internal void Redraw(bool relocate)
	{
		try
		{
			Graph.ImageDirty = true;
			ClearGraphAnnotations(Graph);
			// Set to -1 so the first pre-increment writes slot 0.
			annotationCount = -1;
			ClearTableAnnotations(Graph);
			// On the data tab, the treatment panel refreshes first, and numbering resumes at the
			// selectionIndex saved by the previous redraw.
			if (control4_0.SelectedTab == dataTab)
			{
				treatmentPanel.RefreshChart(null);
				annotationCount = selectionIndex;
			}
			if (HasEvents)
			{
				// If events exist but none are selected, the selection is refreshed before the
				// active events are read.
				if (EventsManager.EventCount() > 0 && EventsManager.selectedEvents.Count == 0)
				{
					EventsManager.UpdateSelectedEvents();
				}
				List<DisaggregationEngine.StormEvent> activeEvents = EventsManager.GetActiveEvents();
				// More than 100 active events prompts the user. Yes toggles the events filter and
				// skips the rest of this redraw. Any other answer continues with no events drawn.
				if (activeEvents.Count > 100)
				{
					FormMessage formMessage = new FormMessage(global::EventsManager.NoGroupLabel(), null, MessageButtons.YesNo, MessageBoxIcon.Asterisk);
					formMessage.SetYesText(Localizer2.GetLocalizedString("5124"));
					formMessage.SetCancelText(Localizer2.GetLocalizedString("2848"), true);
					formMessage.ShowDialog();
					DlgResult dialogResult = FormMessage.LastResult;
					formMessage.Dispose();
					if (dialogResult == DlgResult.Yes)
					{
						ToggleEventsFilter();
						return;
					}
				}
				else
				{
					foreach (DisaggregationEngine.StormEvent item in activeEvents)
					{
						AddSeriesAnnotations(item, EventColor);
					}
				}
			}
			Graph.PeAnnotation.InFront = false;
			// Records the last slot used before the primary range annotations are added.
			selectionIndex = annotationCount;
			AddSeriesAnnotations(gclass65_0, GetPrimaryColor());
			AddForecastMarkers();
			if (gclass69_0.Properties.Playback == FormGraphProperties.HideShowType.Show)
			{
				if (isPlaying)
				{
					hiddenAnnotationStart = annotationCount;
					AddHideShowAnnotations(out var index);
					annotationCount = index;
				}
			}
			// Reset before table placement, which updates ScaleMin and ScaleMax by reference.
			ScaleMin = 0.0;
			ScaleMax = 0.0;
			if (GetIsDeriveEnabled())
			{
				DrawErrorTable(relocate);
			}
			if (ForceRedraw)
			{
				DrawObjectiveTable(relocate, ref annotationCount);
			}
			UpdateSelectionAnnotation(data.GetGrid(), false);
			Graph.Refresh();
		}
		catch (Exception ex)
		{
			// Exceptions are only written to the console, and any annotations added before the
			// failure remain.
			Console.Write(ex.ToString());
		}
	}

	/// <summary>
	/// Builds the error-function table, with a header row followed by one row per label and its
	/// values, and places it at the axis of the selected function.
	/// </summary>
	private void DrawErrorTable(bool relocate)
	{
		Pesgo pesgo = Graph;
		// Skips charts smaller than 400x200 pixels or with more than 256 time series.
		if (((Control)pesgo).Width < 400 || ((Control)pesgo).Height < 200 || timeSeriesTypes.Count > 256)
		{
			return;
		}
		ChartLabels[] labels = errFn.GetErrFnItems(pesgo, functionTypes, gclass65_0, GetSelectedTreeNode(), false, true);
		if (labels == null || labels.Length == 0)
		{
			return;
		}
		List<string>[] rows = new List<string>[labels.Length + 1];
		rows[0] = FormSensitivity.BuildReportHeaders();
		for (int i = 0; i < labels.Length; i++)
		{
			rows[i + 1] = new List<string> { labels[i].label };
			for (int j = 0; j < labels[i].values.Length; j++)
			{
				string valueText = labels[i].values[j].ToString();
				// A value of -999999 is shown as "N/A". Otherwise the first column is turned into
				// a label by GetErrorLabel.
				if (valueText == "-999999")
				{
					valueText = "N/A";
				}
				else if (j == 0)
				{
					valueText = ErrFunction.GetErrorLabel(AppHelpers.ToFloatOrZero(labels[i].values[j]));
				}
				rows[i + 1].Add(valueText);
			}
		}
		int functionIndex;
		// Finds the axis of the selected TypeName and Units. If nothing matches, the table is not
		// placed.
		for (functionIndex = 0; functionIndex < functionTypes.Count; functionIndex++)
		{
			if (functionTypes[functionIndex].TypeIs(gclass69_0.Properties.TypeName) && functionTypes[functionIndex].UnitsAre(gclass69_0.Properties.Units))
			{
				break;
			}
		}
		if (functionIndex < functionTypes.Count)
		{
			GraphLabelPlacer.Place(pesgo, rows, relocate, true, ref annotationCount, functionIndex, ref ScaleMin, ref ScaleMax, ScaleFactor);
		}
	}

	/// <summary>
	/// Builds the objective-function table and places it. annotationIndex is passed by reference so
	/// the placer continues the caller's slot numbering.
	/// </summary>
	internal void DrawObjectiveTable(bool relocate, ref int annotationIndex)
	{
		Pesgo pesgo = Graph;
		if (((Control)pesgo).Width < 400 || ((Control)pesgo).Height < 200 || timeSeriesTypes.Count > 256)
		{
			return;
		}
		if (!objFn.TryFindFunction(Graph, functionTypes, gclass65_0, false, false, out var functionType, out _, out var flag))
		{
			return;
		}
		FunctionDisplayInfo info = new FunctionDisplayInfo();
		objFn.FillInputs(info, true);
		ObjFunction.ComputeSeries(info, functionType, flag);
		int locations = info.locationCount;
		int i;
		// The table has a header row plus one row per location. The header starts with a localized
		// title, followed by unitIndex column labels.
		List<string>[] rows = new List<string>[locations + 1];
		rows[0] = new List<string> { Localizer2.GetLocalizedString("5091") };
		for (i = 0; i < info.unitIndex; i++)
		{
			rows[0].Add(info.GetLabel(i));
		}
		for (i = 0; i < locations; i++)
		{
			rows[i + 1] = new List<string>();
			// Row names come from the first locationCount entries of functionType.Locations.
			TimeSeriesType loc = functionType.Locations[i];
			rows[i + 1].Add(loc.ID);
			for (int j = 0; j < info.unitIndex; j++)
			{
				string valueText = info.values[j, i].ToString();
				if (valueText == "-999999")
				{
					valueText = "N/A";
				}
				rows[i + 1].Add(valueText);
			}
		}
		// When lowerLimit is zero, removes from every row each column after the fourth whose
		// header contains the localized text for key 5126. Walking from the end keeps the indices
		// of columns not yet visited valid.
		if (info.lowerLimit == 0f)
		{
			i = rows[0].Count - 1;
			while (i > 3)
			{
				if (rows[0][i].IndexOf(Localizer2.GetLocalizedString("5126"), StringComparison.InvariantCultureIgnoreCase) >= 0)
				{
					rows[0].RemoveAt(i);
					for (int j = 0; j < locations; j++)
					{
						rows[j + 1].RemoveAt(i);
					}
				}
				i--;
			}
		}
		// Same removal for upperLimit, matching the localized text for key 5127.
		if (info.upperLimit == 0f)
		{
			i = rows[0].Count - 1;
			while (i > 3)
			{
				if (rows[0][i].IndexOf(Localizer2.GetLocalizedString("5127"), StringComparison.InvariantCultureIgnoreCase) >= 0)
				{
					rows[0].RemoveAt(i);
					for (int j = 0; j < locations; j++)
					{
						rows[j + 1].RemoveAt(i);
					}
				}
				i--;
			}
		}
		// Finds the axis of the selected TypeName and Units. If nothing matches, the table is not
		// placed.
		for (i = 0; i < functionTypes.Count; i++)
		{
			if (functionTypes[i].TypeIs(gclass69_0.Properties.TypeName) && functionTypes[i].UnitsAre(gclass69_0.Properties.Units))
			{
				break;
			}
		}
		if (i < functionTypes.Count)
		{
			GraphLabelPlacer.Place(pesgo, rows, relocate, true, ref annotationIndex, i, ref ScaleMin, ref ScaleMax, ScaleFactor);
		}
	}

	/// <summary>
	/// Redraws without relocating the tables, and shows any exception that reaches here in a
	/// dialog.
	/// </summary>
	internal void RedrawSafe()
	{
		try
		{
			Redraw(false);
		}
		catch (Exception exception)
		{
			AppHelpers.ShowErrorDialog(exception, null);
		}
	}

	/// <summary>
	/// Adds the annotations for one time range across all function axes, continuing annotationCount
	/// by reference.
	/// </summary>
	private void AddSeriesAnnotations(TimeRange range, Color color)
	{
		AddRangeAnnotations(Graph, ref annotationCount, functionTypes.Count, range, color, true, false);
	}

	/// <summary>
	/// Returns the value lying offset/height of the way from ManualMinY to ManualMaxY. The offset
	/// is 20 pixels, or half the axis height when that is less. For example, min 0, max 100 and
	/// height 200 give 0 + 100*20/200 = 10, while a height of 30 uses an offset of 15 and gives 50.
	/// </summary>
	private static double GetYAtPixelOffset(Pesgo graph)
	{
		int offset = 20;
		Rectangle rectAxis = graph.PeFunction.GetRectAxis();
		double manualMaxY = graph.PeGrid.Configure.ManualMaxY;
		double manualMinY = graph.PeGrid.Configure.ManualMinY;
		if (20 > rectAxis.Height / 2)
		{
			offset = rectAxis.Height / 2;
		}
		return manualMinY + (manualMaxY - manualMinY) * (double)offset / (double)rectAxis.Height;
	}
}

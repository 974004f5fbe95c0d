/*
 * Estimates how fast and in which direction a pattern moves across a set of gauges, using the
 * timing of their value series. The constructor scales gauge coordinates and allocates the result
 * arrays. Analyze then loads each gauge's series and cross-correlates every pair of selected
 * gauges to get a signed time lag. It solves each three-gauge triangle for a direction and speed,
 * averages the resulting vectors (optionally filtering by standard deviation) and writes a details
 * text file and a statistics file. The steps share state through fields: lags feeds the triangle
 * step, and triangles feeds the output step, so they must run in that order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using PCSWMM;
using TatukGIS.NDK;

/// <summary>
/// The lags array is allocated once in the constructor, so any cell ComputeLag never writes stays
/// zero.
/// </summary>
internal class GaugeVelocityCalculator
{
	/// <summary>
	/// One triangle's velocity. GaugeA, GaugeB and GaugeC are indices into gauges with A &lt; B
	/// &lt; C. Only vectors whose speed magnitude is above 0.2 are kept by WriteResults.
	/// </summary>
	internal class VelocityVector
	{
		internal int GaugeA;

		internal int GaugeB;

		internal int GaugeC;

		/// <summary>
		/// Set first by the 0.2 speed threshold, then rewritten by the standard-deviation filter
		/// when that runs; printed in the table's last column.
		/// </summary>
		internal bool IsIncluded;

		internal double CentroidX;

		internal double CentroidY;

		/// <summary>
		/// U and V are cos and sin of DirectionRad times Speed; a negative Speed flips both.
		/// </summary>
		internal double U;

		internal double V;

		internal double Speed;

		internal double DirectionRad;

		/// <summary>
		/// Compass bearing from ToCompassDegrees, rounded to one decimal.
		/// </summary>
		internal double DirectionDeg;
	}

	/// <summary>
	/// X and Y are divided by 1000 in place by the constructor before any distance is taken; Values
	/// is filled by LoadGaugeValues.
	/// </summary>
	internal struct GaugeRecord
	{
		internal long GaugeNumber;

		internal string Id;

		internal string Name;

		internal double Y;

		internal double X;

		internal bool IsFlagged;

		/// <summary>
		/// Only selected gauges get pair lags, so any triangle with an unselected gauge keeps zero
		/// lags and a zero speed.
		/// </summary>
		internal bool IsSelected;

		internal float[] Values;
	}

	/// <summary>
	/// A Speed of exactly 0 marks a triangle with no usable result. Direction is an Atan angle in
	/// radians, known only up to a half turn; the sign of Speed settles which way.
	/// </summary>
	internal struct TriangleResult
	{
		internal double Speed;

		internal double Direction;

		internal double CentroidX;

		internal double CentroidY;
	}

	/// <summary>
	/// First is always less than Second, the same index order in which lags is written and read.
	/// </summary>
	internal struct GaugePair
	{
		internal int First;

		internal int Second;

		internal double Distance;
	}

	private GaugeVelocityCalculator.GaugeRecord[] gauges;

	private FileType fileType;

	/// <summary>
	/// Compass bearing of the mean vector; once the details file is written it holds the opposite
	/// ("from") bearing instead.
	/// </summary>
	internal double AverageDirection;

	/// <summary>
	/// Absolute mean speed rounded to two places; after the details file is written it holds the
	/// knot value printed there.
	/// </summary>
	internal double AverageSpeed;

	private int gaugeCount;

	/// <summary>
	/// Indexed [i, j, k] with i &lt; j &lt; k; other cells are never written. The array grows as
	/// the cube of the gauge count.
	/// </summary>
	private GaugeVelocityCalculator.TriangleResult[,,] triangles;

	/// <summary>
	/// Signed lag for each selected pair at [First, Second]; zero means the pair was unselected or
	/// its correlation was too weak.
	/// </summary>
	private double[,] lags;

	/// <summary>
	/// All selected pairs, ordered nearest first.
	/// </summary>
	private GaugeVelocityCalculator.GaugePair[] pairs;

	private RadarDataManager radarManager;

	private int seriesLength;

	/// <summary>
	/// Collects degenerate-triangle notes and exception messages; printed in the details file when
	/// not empty.
	/// </summary>
	private StringBuilder messages;

	private DateTime startTime;

	/// <summary>
	/// records is the same array stored in gauges, so the scaling below also changes the caller's
	/// array.
	/// </summary>
	internal GaugeVelocityCalculator(RadarDataManager manager, GaugeVelocityCalculator.GaugeRecord[] records)
	{
		radarManager = manager;
		gauges = records;
		gaugeCount = records.Length;
		ScaleAndCheckExtent(records);
		// For 20 gauges this is 8000 entries.
		triangles = new GaugeVelocityCalculator.TriangleResult[gaugeCount, gaugeCount, gaugeCount];
		lags = new double[gaugeCount, gaugeCount];
	}

	/// <summary>
	/// Divides every coordinate by 1000 and measures the bounding box of the scaled points. If the
	/// box spans less than 1.0 on either axis a message is shown, but construction goes on.
	/// Example: X from 1000 to 1500 scales to 1.0 to 1.5, a width of 0.5, so the message appears.
	/// </summary>
	private void ScaleAndCheckExtent(GaugeVelocityCalculator.GaugeRecord[] records)
	{
		double minX = records[0].X;
		double minY = records[0].Y;
		double maxY = 0.0;
		double maxX = 0f;
		double height;
		for (int i = 0; i < records.Length; i++)
		{
			records[i].X /= 1000.0;
			records[i].Y /= 1000.0;
			if (records[i].Y < minY)
			{
				minY = records[i].Y;
			}
			if (records[i].X < minX)
			{
				minX = records[i].X;
			}
			if (records[i].X > maxX)
			{
				maxX = records[i].X;
			}
			if (records[i].Y > maxY)
			{
				maxY = records[i].Y;
			}
		}
		double width = maxX - minX;
		height = maxY - minY;
		if (width < 1.0 || height < 1.0)
		{
			FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("7520"), MessageBoxIcon.Asterisk);
		}
	}

	/// <summary>
	/// Runs the whole pipeline. Any exception stops the remaining steps; its message is appended to
	/// messages and nothing is rethrown. fileName is the base for both output file names.
	/// </summary>
	internal void Analyze(FileType file, string fileName, DateTime time)
	{
		fileType = file;
		startTime = time;
		try
		{
			messages = new StringBuilder();
			LoadGaugeValues();
			// Read from gauge 0, so its series must already have been loaded.
			seriesLength = gauges[0].Values.Length;
			ComputePairLags();
			ComputeTriangles();
			WriteResults(fileName);
		}
		catch (Exception ex)
		{
			messages.AppendLine(ex.Message);
		}
	}

	/// <summary>
	/// For each gauge, takes the first location in the file's first function whose ID matches after
	/// trimming and ignoring case, and copies its values into a new float array. A gauge with no
	/// match keeps whatever Values it already had.
	/// </summary>
	private void LoadGaugeValues()
	{
		FunctionType function = fileType.Fns[0];
		for (int i = 0; i < gauges.Length; i++)
		{
			string id = gauges[i].Id;
			TimeSeriesType location = null;
			for (int j = 0; j < function.Locations.Count; j++)
			{
				if (AppHelpers.EqualsIgnoreCaseTrimmed(function.Locations[j].ID, id))
				{
					location = function.Locations[j];
					break;
				}
			}
			if (location == null)
			{
				continue;
			}
			gauges[i].Values = new float[location.Value.Length];
			for (int j = 0; j < location.Value.Length; j++)
			{
				gauges[i].Values[j] = location.Value[j];
			}
		}
	}

	/// <summary>
	/// Builds every pair of selected gauges with its distance, orders the pairs nearest first, and
	/// computes a lag for each pair.
	/// </summary>
	private void ComputePairLags()
	{
		List<GaugeVelocityCalculator.GaugePair> candidates = new List<GaugeVelocityCalculator.GaugePair>();
		for (int i = 0; i < gaugeCount; i++)
		{
			if (!gauges[i].IsSelected)
			{
				continue;
			}
			for (int j = i + 1; j < gaugeCount; j++)
			{
				if (gauges[j].IsSelected)
				{
					GaugeVelocityCalculator.GaugePair item = default(GaugeVelocityCalculator.GaugePair);
					item.First = i;
					item.Second = j;
					item.Distance = Distance(new TGIS_Point(gauges[i].X, gauges[i].Y), new TGIS_Point(gauges[j].X, gauges[j].Y));
					candidates.Add(item);
				}
			}
		}
		// Selection sort by distance. Each pass takes the shortest unused candidate, and because
		// of <= ties go to the later one. For example, distances 3, 1, 2 come out as 1, 2, 3.
		bool[] used = new bool[candidates.Count];
		pairs = new GaugeVelocityCalculator.GaugePair[candidates.Count];
		for (int i = 0; i < candidates.Count; i++)
		{
			int nearest = -1;
			for (int j = 0; j < candidates.Count; j++)
			{
				if (!used[j])
				{
					if (nearest == -1)
					{
						nearest = j;
					}
					if (candidates[j].Distance <= candidates[nearest].Distance)
					{
						nearest = j;
					}
				}
			}
			pairs[i].First = candidates[nearest].First;
			pairs[i].Second = candidates[nearest].Second;
			pairs[i].Distance = candidates[nearest].Distance;
			used[nearest] = true;
		}
		for (int i = 0; i < pairs.Length; i++)
		{
			ComputeLag(i);
		}
	}

	/// <summary>
	/// Straight-line distance in the scaled coordinate units.
	/// </summary>
	private double Distance(TGIS_Point from, TGIS_Point to)
	{
		double dx = to.X - from.X;
		double dy = to.Y - from.Y;
		return Math.Sqrt(Math.Pow(dx, 2.0) + Math.Pow(dy, 2.0));
	}

	/// <summary>
	/// Cross-correlates the two series over 2*maxLag+1 shifts and stores the best shift as a signed
	/// lag in lags[First, Second]. For example, maxLag = 3 gives 7 entries with shifts 3, 2, 1, 0,
	/// 1, 2, 3. The roles swap at the centre index, so the lower half delays one gauge and the upper half
	/// delays the other.
	/// </summary>
	private void ComputeLag(int pairIndex)
	{
		// Truncated. For example, 100 values with a fraction of 0.2 give maxLag 20, so 41 shifts
		// are tried.
		int maxLag = (int)((double)seriesLength * radarManager.MaxLagFraction);
		// Before the centre index, the First gauge's series is read shifted later against the
		// Second's; from the centre on, the roles are swapped.
		int lead = pairs[pairIndex].Second;
		int lagged = pairs[pairIndex].First;
		// Time of the zero-shift index; subtracting it later turns an index into a signed lag.
		double centerTime = maxLag * radarManager.AnimationHourCount;
		double[] correlations = new double[2 * maxLag + 1];
		for (int i = 0; i < correlations.Length; i++)
		{
			if (i == maxLag)
			{
				int swap = lead;
				lead = lagged;
				lagged = swap;
			}
			int shift = Math.Abs(i - maxLag);
			double sum = 0.0;
			int count = gauges[lead].Values.Length;
			for (int j = 0; j < count - shift; j++)
			{
				sum += (double)gauges[lead].Values[j];
			}
			// Both means cover only the overlapping window, which shrinks by one value per step of
			// shift.
			double meanLead = sum / (double)(count - shift);
			sum = 0.0;
			for (int j = shift; j < count; j++)
			{
				sum += (double)gauges[lagged].Values[j];
			}
			double meanLagged = sum / (double)(count - shift);
			double covariance = 0.0;
			for (int j = 0; j < count - shift; j++)
			{
				covariance += ((double)gauges[lead].Values[j] - meanLead) * ((double)gauges[lagged].Values[j + shift] - meanLagged);
			}
			double zero = 0.0;
			double varianceLagged = 0f;
			double varianceLead = zero;
			for (int j = 0; j < count - shift; j++)
			{
				varianceLead += ((double)gauges[lead].Values[j] - meanLead) * ((double)gauges[lead].Values[j] - meanLead);
			}
			for (int j = 0; j < count - shift; j++)
			{
				varianceLagged += ((double)gauges[lagged].Values[j + shift] - meanLagged) * ((double)gauges[lagged].Values[j + shift] - meanLagged);
			}
			double denominator = Math.Sqrt(varianceLead * varianceLagged);
			// A flat window gives 0/0, which is forced to a correlation of 0.
			if (denominator == 0.0 && covariance == 0.0)
			{
				correlations[i] = 0.0;
			}
			else
			{
				correlations[i] = covariance / denominator;
			}
		}
		// Strict > means the first of several equal maxima wins.
		int best = 0;
		for (int i = 0; i < correlations.Length; i++)
		{
			if (correlations[i] > correlations[best])
			{
				best = i;
			}
		}
		// A weak best correlation returns here and leaves the lag at zero, which ComputeTriangle
		// treats as no lag.
		if (!(correlations[best] > radarManager.DeviationRange))
		{
			return;
		}
		double lagTime = (double)best * radarManager.AnimationHourCount;
		if (lagTime == centerTime)
		{
			// A true zero lag would be skipped by ComputeTriangle, so ±0.1 is stored instead. The
			// sign comes from whichever neighbouring shift correlates better; with maxLag 0 it is
			// always -0.1.
			if (maxLag > 0 && correlations[best + 1] > correlations[best - 1])
			{
				lagTime = 0.1;
			}
			else
			{
				lagTime = -0.1;
			}
			lags[pairs[pairIndex].First, pairs[pairIndex].Second] = lagTime;
		}
		else
		{
			// Example: maxLag 3 and AnimationHourCount 0.25 give centerTime 0.75. Best index 5
			// stores 1.25 - 0.75 = 0.5, and best index 1 stores -0.5.
			lagTime = Math.Round(lagTime, 2);
			lags[pairs[pairIndex].First, pairs[pairIndex].Second] = lagTime - centerTime;
		}
	}

	/// <summary>
	/// Visits every triple i &lt; j &lt; k of all gauges, selected or not.
	/// </summary>
	private void ComputeTriangles()
	{
		for (int i = 0; i < gaugeCount; i++)
		{
			for (int j = i + 1; j < gaugeCount; j++)
			{
				for (int k = j + 1; k < gaugeCount; k++)
				{
					ComputeTriangle(i, j, k);
				}
			}
		}
	}

	/// <summary>
	/// Finds the direction along which the projected separations of gauges 1-2 and 2-3 are in the
	/// same ratio as their lags, so both pairs imply the same speed, then averages the two speeds.
	/// </summary>
	private void ComputeTriangle(int first, int second, int third)
	{
		double x1 = gauges[first].X;
		double y1 = gauges[first].Y;
		double x2 = gauges[second].X;
		double y2 = gauges[second].Y;
		double x3 = gauges[third].X;
		double y3 = gauges[third].Y;
		// Negated stored lags. A zero in either pair zeroes the whole triangle.
		double lag12 = -lags[first, second];
		double lag23 = -lags[second, third];
		if (lag12 != 0.0 && lag23 != 0.0)
		{
			double ratio = lag12 / lag23;
			double numerator = x2 - x1 + ratio * x2 - ratio * x3;
			double denominator = ratio * y3 - ratio * y2 + y1 - y2;
			// Zero to nine places, for example, when all three gauges share the same Y, because y1
			// - y2 and y3 - y2 are then both 0. Such a triangle is reported in messages and
			// zeroed.
			if (Math.Round(denominator, 9) == 0.0)
			{
				string text = Localizer2.GetLocalizedString("7521");
				text += string.Format(Localizer2.GetLocalizedString("7522"), gauges[first].Id, gauges[second].Id, gauges[third].Id);
				text += Localizer2.GetLocalizedString("7523");
				messages.AppendLine(text);
				triangles[first, second, third].Speed = 0.0;
				triangles[first, second, third].Direction = 0.0;
				triangles[first, second, third].CentroidX = 0.0;
				triangles[first, second, third].CentroidY = 0.0;
				return;
			}
			// Atan returns only -π/2 to π/2; the sign of the speed later decides the way along
			// that line.
			double angle = Math.Atan(numerator / denominator);
			double distance12 = x1 * Math.Cos(angle) + y1 * Math.Sin(angle) - x2 * Math.Cos(angle) - y2 * Math.Sin(angle);
			double distance23 = x2 * Math.Cos(angle) + y2 * Math.Sin(angle) - x3 * Math.Cos(angle) - y3 * Math.Sin(angle);
			// Example: gauges (0,0), (1,0), (0,1) with both negated lags 1 give ratio 1, numerator
			// 2, denominator 1, angle ≈ 1.107, and both projected distances ≈ -0.447. The stored
			// speed is therefore ≈ -26.8.
			double speed12 = distance12 / lag12;
			double speed23 = distance23 / lag23;
			double speed = (speed12 + speed23) / 2.0;
			// Scaled by 60; the output labels this value km/hr.
			triangles[first, second, third].Speed = speed * 60.0;
			triangles[first, second, third].Direction = angle;
			triangles[first, second, third].CentroidX = (gauges[first].X + gauges[second].X + gauges[third].X) / 3.0;
			triangles[first, second, third].CentroidY = (gauges[first].Y + gauges[second].Y + gauges[third].Y) / 3.0;
		}
		else
		{
			triangles[first, second, third].Speed = 0.0;
			triangles[first, second, third].Direction = 0.0;
			triangles[first, second, third].CentroidX = 0.0;
			triangles[first, second, third].CentroidY = 0.0;
		}
	}

	/// <summary>
	/// Turns triangle results into vectors and averages them. It writes both files only when the
	/// mean speed is nonzero; otherwise it only calls StripVelocityVectorLines on an existing
	/// details file.
	/// </summary>
	private void WriteResults(string fileName)
	{
		int created = 0;
		int withinDeviation = 0;
		DateTime fileDate = DateTime.Now;
		// fileDate stays at the current time unless TryParseLocalFileDate replaces it.
		RadarDataManager.TryParseLocalFileDate(fileName, ref fileDate);
		string statisticsFile = Path.GetDirectoryName(fileName) + "\\" + Path.GetFileNameWithoutExtension(fileName) + ".str";
		// For "run.dat" the outputs are "run.str" in the same folder and "run.dat_details.txt".
		fileName += "_details.txt";
		double stdV = 0.0;
		double varianceU = 0f;
		double varianceV = 0f;
		double stdU = 0f;
		double sumSquaresU = stdV;
		double zeroSum = 0.0;
		double sumCentroidX = 0f;
		double sumCentroidY = 0f;
		double sumU = 0f;
		double sumV = zeroSum;
		List<GaugeVelocityCalculator.VelocityVector> list = new List<GaugeVelocityCalculator.VelocityVector>();
		for (int i = 0; i < gaugeCount; i++)
		{
			for (int j = i + 1; j < gaugeCount; j++)
			{
				for (int k = j + 1; k < gaugeCount; k++)
				{
					if (!(triangles[i, j, k].Speed == 0.0))
					{
						GaugeVelocityCalculator.VelocityVector item = new GaugeVelocityCalculator.VelocityVector();
						item.GaugeA = i;
						item.GaugeB = j;
						item.GaugeC = k;
						item.CentroidX = triangles[i, j, k].CentroidX;
						item.CentroidY = triangles[i, j, k].CentroidY;
						item.Speed = triangles[i, j, k].Speed;
						item.DirectionRad = triangles[i, j, k].Direction;
						item.DirectionDeg = ToCompassDegrees(item.DirectionRad, item.Speed);
						item.U = Math.Cos(triangles[i, j, k].Direction) * item.Speed;
						item.V = Math.Sin(triangles[i, j, k].Direction) * item.Speed;
						// Vectors at or below 0.2 in magnitude are never added, so created counts
						// only the kept vectors.
						if (Math.Abs(item.Speed) <= 0.2)
						{
							item.IsIncluded = false;
						}
						else
						{
							item.IsIncluded = true;
						}
						if (item.IsIncluded)
						{
							list.Add(item);
							sumCentroidX += item.CentroidX;
							sumCentroidY += item.CentroidY;
							sumU += item.U;
							sumV += item.V;
							created++;
						}
					}
				}
			}
		}
		if (list.Count > 0)
		{
			double meanU = sumU / (double)list.Count;
			double meanV = sumV / (double)list.Count;
			// Atan loses the quadrant, and dividing meanV by sin(direction) recovers a signed
			// magnitude. Example: meanU -3 and meanV -4 give direction ≈ 0.927, sin 0.8 and speed
			// -5; the negative speed makes ToCompassDegrees add 180.
			double direction = Math.Atan(meanV / meanU);
			double speed = meanV / Math.Sin(direction);
			if (radarManager.UseStandardDeviation && list.Count > 1)
			{
				// meanU * sumU equals n times meanU squared, so the variance below is the
				// population form: sum of squares over n minus the squared mean.
				double squaredMeanU = meanU * sumU;
				double squaredMeanV = meanV * sumV;
				double zero = 0.0;
				double sumSquaresV = 0f;
				sumSquaresU = zero;
				for (int i = 0; i < list.Count; i++)
				{
					sumSquaresU += list[i].U * list[i].U;
					sumSquaresV += list[i].V * list[i].V;
				}
				varianceU = (sumSquaresU - squaredMeanU) / (double)list.Count;
				varianceV = (sumSquaresV - squaredMeanV) / (double)list.Count;
				stdU = Math.Sqrt(varianceU);
				stdV = Math.Sqrt(varianceV);
				double resetValue = 0.0;
				// The sums are cleared so they can be refilled from the kept vectors only.
				sumCentroidY = 0f;
				sumU = 0f;
				sumV = 0f;
				sumCentroidX = resetValue;
				int included = 0;
				for (int i = 0; i < list.Count; i++)
				{
					list[i].IsIncluded = false;
					// A vector is kept only if both of its components lie strictly within the
					// configured number of standard deviations of their means. The means are then
					// recomputed from the kept vectors only.
					if (Math.Abs(list[i].U - meanU) < stdU * radarManager.DeviationRange2 && Math.Abs(list[i].V - meanV) < stdV * radarManager.DeviationRange2)
					{
						included++;
						list[i].IsIncluded = true;
						sumCentroidX += list[i].CentroidX;
						sumCentroidY += list[i].CentroidY;
						sumU += list[i].U;
						sumV += list[i].V;
						withinDeviation++;
					}
				}
				if (included > 0)
				{
					meanU = sumU / (double)included;
					meanV = sumV / (double)included;
					direction = Math.Atan(meanV / meanU);
					speed = meanV / Math.Sin(direction);
				}
			}
			// The plain average is used when the deviation filter is off, there is only one
			// vector, or no vector passes the filter.
			AverageDirection = ToCompassDegrees(direction, speed);
			AverageSpeed = Math.Abs(Math.Round(speed, 2));
			if (AverageSpeed > 0.0)
			{
				if (File.Exists(fileName))
				{
					radarManager.StripVelocityVectorLines(fileName);
				}
				// Append mode keeps the earlier content of the details file after
				// StripVelocityVectorLines has run on it.
				StreamWriter streamWriter = new StreamWriter(new FileStream(fileName, FileMode.Append, FileAccess.Write));
				streamWriter.WriteLine(string.Format(Localizer2.GetLocalizedString("7524"), fileDate.ToLocalTime(), radarManager.DataDestination, radarManager.AnimateProduct));
				streamWriter.WriteLine($"                   Avg. Speed {AverageSpeed} km/h    Avg. Direction {AverageDirection} deg                    ");
				// Divides by 1.852 to turn km/h into knots. Adding 180 turns the toward bearing
				// into a from bearing, so 90 becomes 270.
				AverageSpeed /= 1.852;
				AverageSpeed = Math.Round(AverageSpeed, 2);
				AverageDirection = (AverageDirection + 180.0) % 360.0;
				streamWriter.WriteLine($"                   AVG SPEED {AverageSpeed} KTS    AVG DIRECTION (FROM) {AverageDirection} DEG                    ");
				streamWriter.WriteLine($"\r\n\r\nTime span of {radarManager.IntervalHours} hours was used when calculating velocities.");
				streamWriter.WriteLine($"The Maximum Lag Fraction was {radarManager.MaxLagFraction}.");
				streamWriter.WriteLine($"The Minimum Rcoef was {radarManager.DeviationRange}.");
				streamWriter.WriteLine($"Total {created} velocities were created.");
				if (radarManager.UseStandardDeviation)
				{
					streamWriter.WriteLine("Standard deviation was used when calculating average velocity.");
					streamWriter.WriteLine($"Total {withinDeviation} velocities were within {radarManager.DeviationRange2} standard deviation(s) of the mean.");
				}
				streamWriter.WriteLine($"\r\n\r\nMean components: \r\n\tu = {Math.Round(meanU, 2)} km/hr   \r\n\tv = {Math.Round(meanV, 2)} km/hr\r\n");
				// The variance and deviation values stay 0 when the filter is off or only one
				// vector was kept.
				streamWriter.WriteLine($"Variance: \r\n\ts2(u) = {Math.Round(varianceU, 2)}    \r\n\ts2(v) = {Math.Round(varianceV, 2)} \r\n");
				streamWriter.WriteLine($"Standard Deviation: \r\n\ts(u) = {Math.Round(stdU, 2)}    \r\n\ts(v) = {Math.Round(stdV, 2)}");
				string line = messages.ToString();
				if (!string.IsNullOrEmpty(line))
				{
					streamWriter.WriteLine(Localizer2.GetLocalizedString("7525"));
					streamWriter.WriteLine(line);
				}
				streamWriter.WriteLine("\r\n\r\nComponent velocity vectors");
				streamWriter.WriteLine("-----------------------------------------------------------------------------------------------------------------------------------------");
				streamWriter.WriteLine("ID  \tGauge1          \tGauge2          \tGauge3          \tSpeed (km/hr)\tDirection (rad)\tDirection (deg)\tIncluded");
				streamWriter.WriteLine("-----------------------------------------------------------------------------------------------------------------------------------------");
				StringBuilder rows = new StringBuilder();
				for (int i = 0; i < list.Count; i++)
				{
					line = AppHelpers.PadWithSpaces(4, (i + 1).ToString() ?? "") + "\t" + AppHelpers.PadWithSpaces(16, gauges[list[i].GaugeA].Id) + "\t" + AppHelpers.PadWithSpaces(16, gauges[list[i].GaugeB].Id) + "\t" + AppHelpers.PadWithSpaces(16, gauges[list[i].GaugeC].Id) + "\t" + AppHelpers.PadWithSpaces(13, Math.Round(list[i].Speed, 2).ToString()) + "\t" + AppHelpers.PadWithSpaces(15, Math.Round(list[i].DirectionRad, 2).ToString()) + "\t" + AppHelpers.PadWithSpaces(15, list[i].DirectionDeg.ToString()) + "\t" + list[i].IsIncluded;
					rows.AppendLine(line);
				}
				streamWriter.WriteLine(rows.ToString());
				streamWriter.Close();
				// FileMode.Create replaces any earlier statistics file on every run.
				streamWriter = new StreamWriter(new FileStream(statisticsFile, FileMode.Create, FileAccess.Write));
				WriteGaugeData(streamWriter);
				streamWriter.WriteLine("\r\n\"Statistics\"\r\n");
				streamWriter.WriteLine(string.Format(Localizer2.GetLocalizedString("7526"), created));
				streamWriter.WriteLine(string.Format(Localizer2.GetLocalizedString("7527"), withinDeviation));
				streamWriter.WriteLine(string.Format(Localizer2.GetLocalizedString("7528"), radarManager.DeviationRange2));
				// Recomputed from direction and speed, so this is the toward bearing, not the
				// flipped AverageDirection.
				streamWriter.WriteLine(string.Format(Localizer2.GetLocalizedString("7529"), ToCompassDegrees(direction, speed)));
				streamWriter.WriteLine(string.Format(Localizer2.GetLocalizedString("7530"), Math.Round(Math.Abs(speed), 1)));
				streamWriter.WriteLine(string.Format(Localizer2.GetLocalizedString("7531"), Math.Round(Math.Abs(meanU), 1)));
				streamWriter.WriteLine(string.Format(Localizer2.GetLocalizedString("7532"), Math.Round(Math.Abs(meanV), 1)));
				streamWriter.WriteLine(string.Format(Localizer2.GetLocalizedString("7533"), Math.Round(varianceU, 1)));
				streamWriter.WriteLine(string.Format(Localizer2.GetLocalizedString("7534"), Math.Round(varianceV, 1)));
				streamWriter.WriteLine(string.Format(Localizer2.GetLocalizedString("7535"), Math.Round(stdU, 1)));
				streamWriter.WriteLine(string.Format(Localizer2.GetLocalizedString("7536"), Math.Round(stdV, 1)));
				streamWriter.Close();
			}
			else if (File.Exists(fileName))
			{
				radarManager.StripVelocityVectorLines(fileName);
			}
		}
		else if (File.Exists(fileName))
		{
			radarManager.StripVelocityVectorLines(fileName);
		}
	}

	/// <summary>
	/// Writes a header, then comma-separated rows: gauge numbers, names, and one row per time step.
	/// Every column but the last is padded to 20 characters with a trailing comma. Last comes the
	/// lag of every pair i &lt; j, where unselected pairs show 0.
	/// </summary>
	private void WriteGaugeData(StreamWriter writer)
	{
		int width = 20;
		StringBuilder output = new StringBuilder();
		writer.WriteLine(string.Format(Localizer2.GetLocalizedString("7537"), startTime.ToLocalTime()));
		writer.WriteLine(string.Format(Localizer2.GetLocalizedString("7538"), radarManager.AnimationHourCount));
		writer.WriteLine(string.Format(Localizer2.GetLocalizedString("7539"), gaugeCount));
		writer.WriteLine();
		string text = "";
		for (int i = 0; i < gauges.Length; i++)
		{
			text = ((i >= gauges.Length - 1) ? (text + gauges[i].GaugeNumber) : (text + AppHelpers.PadWithSpaces(width, gauges[i].GaugeNumber + ",")));
		}
		output.AppendLine(text);
		text = "";
		for (int i = 0; i < gauges.Length; i++)
		{
			text = ((i >= gauges.Length - 1) ? (text + gauges[i].Name) : (text + AppHelpers.PadWithSpaces(width, gauges[i].Name + ",")));
		}
		output.AppendLine(text);
		// The number of rows comes from gauge 0's series.
		int valueCount = gauges[0].Values.Length;
		for (int i = 0; i < valueCount; i++)
		{
			text = "";
			for (int j = 0; j < gauges.Length; j++)
			{
				text = ((j >= gauges.Length - 1) ? (text + gauges[j].Values[i]) : (text + AppHelpers.PadWithSpaces(width, gauges[j].Values[i] + ",")));
			}
			output.AppendLine(text);
		}
		output.AppendLine(Localizer2.GetLocalizedString("7540"));
		output.AppendLine();
		output.AppendLine(Localizer2.GetLocalizedString("7541"));
		for (int i = 0; i < gaugeCount; i++)
		{
			int other = i + 1;
			while (other < gaugeCount)
			{
				text = AppHelpers.PadWithSpaces(16, gauges[i].GaugeNumber + ",") + AppHelpers.PadWithSpaces(16, gauges[other].GaugeNumber + ",") + lags[i, other];
				output.AppendLine(text);
				other++;
			}
		}
		writer.WriteLine(output.ToString());
	}

	/// <summary>
	/// Turns a math angle (counterclockwise from east) plus the sign of a speed into a compass
	/// bearing (clockwise from north).
	/// </summary>
	private double ToCompassDegrees(double angle, double speed)
	{
		double degrees = angle * 180.0 / Math.PI;
		// A negative speed adds 180 to point the other way. A non-positive angle with a
		// non-negative speed gets 360 added so it becomes positive.
		double result = ((!(angle > 0.0)) ? ((!(speed < 0.0)) ? (360.0 + degrees) : (180.0 + degrees)) : ((!(speed < 0.0)) ? degrees : (180.0 + degrees)));
		// 450 minus the angle converts the reference. Angle 0 with a positive speed gives 360,
		// which becomes 90 (east). Angle 0.927 with speed -5 gives 233.1, which becomes 216.9.
		result = 360.0 - result + 90.0;
		if (result > 360.0)
		{
			result -= 360.0;
		}
		result = Math.Round(result, 1);
		return result;
	}
}

/*
 * Turns one radial sweep into polygon GridCells and files them into importer.ShapeBins by level
 * index, then runs the given action. SetVariable must be called before ProcessSweeps, and
 * ProcessSweeps reads spatialFilter and ShapeBins from the importer. Each gate becomes a
 * quadrilateral built from the ground ranges of gate edges and the azimuth edges halfway to the
 * neighbouring radials. These points are projected from an Albers plane centred on the record's
 * location to WGS84.
 */
using System;
using System.Collections.Generic;

internal class NetcdfSweepWriter : INameProvider
{
	private Logger logger;

	private ucar.nc2.dt.RadialDatasetSweep.RadialVariable radialVariable;

	private IBinaryRecord record;

	/// <summary>
	/// Stays -999 until a sweep is processed; afterwards it holds the last sweep's mean elevation.
	/// </summary>
	private double meanElevation = -999.0;

	/// <summary>
	/// Only read when runs of gates are merged; a level index outside this one-entry table leaves
	/// the value unchanged.
	/// </summary>
	private double[] levelValues = new double[1] { -200.0 };

	public NetcdfSweepWriter(IBinaryRecord binaryRecord)
	{
		record = binaryRecord;
		logger = new Logger();
	}

	public void SetVariable(ucar.nc2.dt.RadialDatasetSweep.RadialVariable variable)
	{
		radialVariable = variable;
	}

	public void Load(IAction action)
	{
		ProcessSweeps(action, null);
	}

	public void ProcessSweeps(IAction action, RadarImporter importer)
	{
		try
		{
			bool mergeRuns = false;
			string units = "N/A";
			double missingValue = double.NegativeInfinity;
			ProjectionHelper projection = new ProjectionHelper();
			projection.Configure(record);
			// Both bounds start at 0 and are then clamped into the valid sweep range, so only one
			// sweep is processed.
			int firstSweep = 0;
			int lastSweep = 0;
			if (firstSweep >= radialVariable.getNumSweeps())
			{
				firstSweep = radialVariable.getNumSweeps() - 1;
			}
			if (lastSweep < 0)
			{
				lastSweep = 0;
			}
			if (lastSweep < firstSweep)
			{
				lastSweep = firstSweep;
			}
			if (lastSweep >= radialVariable.getNumSweeps())
			{
				lastSweep = radialVariable.getNumSweeps() - 1;
			}
			FileRecord filter = importer.spatialFilter;
			int sweepIndex;
			for (sweepIndex = firstSweep; sweepIndex < lastSweep + 1; sweepIndex++)
			{
				ucar.nc2.dt.RadialDatasetSweep.Sweep sweep = radialVariable.getSweep(sweepIndex);
				float sweepElevation = sweep.getMeanElevation();
				int radialCount = sweep.getRadialNumber();
				sweep.getBeamWidth();
				int gateCount = sweep.getGateNumber();
				sweep.getGateSize();
				double rangeToFirstGate = sweep.getRangeToFirstGate();
				// Corner cache indexed [radial edge, gate edge]. A corner computed by one radial
				// as its end edge is reused unchanged by the next radial as its start edge, so
				// neighbouring cells share identical points.
				PointPair[,] corners = new PointPair[radialCount + 1, gateCount + 1];
				meanElevation = sweepElevation;
				double gateSize = sweep.getGateSize();
				double[] ranges = new double[sweep.getGateNumber() + 1];
				double elevationAngle = sweep.getElevation(0);
				for (int j = 1; j < radialCount; j++)
				{
					if (elevationAngle != sweep.getElevation(j))
					{
						elevationAngle = sweep.getElevation(j);
					}
				}
				// The per-radial scan above is overwritten here; the sweep's mean elevation is
				// used, or 0 for the named precipitation-rate variable.
				elevationAngle = sweepElevation;
				if (sweep.getsweepVar().getFullNameEscaped().Equals("DigitalInstantaneousPrecipitationRate"))
				{
					elevationAngle = 0.0;
				}
				// Scales slant distances to ground distances. For example, a 250 m gate at 0°
				// stays 250 m.
				gateSize *= Math.Cos(ToRadians(elevationAngle));
				// ranges[k] is the near edge of gate k. With a first-gate centre of 2125 and gate
				// size 250 at 0°, ranges[0] is 2000 and ranges[1] is 2250.
				ranges[0] = rangeToFirstGate * Math.Cos(ToRadians(elevationAngle)) - gateSize / 2.0;
				int k;
				for (k = 1; k < ranges.Length; k++)
				{
					ranges[k] = ranges[k - 1] + gateSize;
				}
				// Only the first edge is replaced when it falls below zero; later edges keep their
				// computed values.
				if (ranges[0] < 0.0)
				{
					ranges[0] = 1.0;
				}
				int firstGate = 0;
				int lastGate = sweep.getGateNumber();
				double[] coordinates = new double[2];
				double startAngle = 0.0;
				double endAngle = 0.0;
				List<PointPair> nearEdge = new List<PointPair>();
				List<PointPair> farEdge = new List<PointPair>();
				List<PointPair> ring = new List<PointPair>();
				// These hold the last accepted azimuth spacing and stand in when a neighbour's
				// spacing is implausible. They start at the beam width for the first and last
				// radials.
				double previousWidth = sweep.getBeamWidth();
				double nextWidth = sweep.getBeamWidth();
				double minValue = double.PositiveInfinity;
				double maxValue = double.NegativeInfinity;
				for (int radial = 0; radial < radialCount; radial++)
				{
					AppContext.MainForm?.imethod_16(radial + 3);
					float azimuth = sweep.getAzimuth(radial);
					float elevation = sweep.getElevation(radial);
					float[] data = sweep.readData(radial);
					try
					{
						double previousAzimuth;
						if (radial == 0)
						{
							previousAzimuth = azimuth - previousWidth;
						}
						else
						{
							previousAzimuth = sweep.getAzimuth(radial - 1);
						}
						double nextAzimuth;
						if (radial == radialCount - 1)
						{
							nextAzimuth = azimuth + nextWidth;
						}
						else
						{
							nextAzimuth = sweep.getAzimuth(radial + 1);
						}
						if (double.IsNaN(nextAzimuth) || double.IsNaN(previousAzimuth))
						{
							continue;
						}
						// Handles wrap past north. For example, previous 359.5, current 0.5 and
						// next 1.5 become 360.5 and 361.5, giving spans of 1 on each side.
						if (azimuth < previousAzimuth)
						{
							azimuth += 360f;
							nextAzimuth += 360.0;
						}
						if (nextAzimuth < azimuth)
						{
							nextAzimuth += 360.0;
						}
						double previousSpan = Math.Abs(azimuth - previousAzimuth);
						double nextSpan = Math.Abs(nextAzimuth - azimuth);
						// A span over twice the beam width, such as across a data gap, is replaced
						// by the last accepted span; otherwise it becomes the new fallback.
						if (previousSpan > 2f * sweep.getBeamWidth())
						{
							previousSpan = previousWidth;
						}
						else
						{
							previousWidth = previousSpan;
						}
						if (nextSpan > 2f * sweep.getBeamWidth())
						{
							nextSpan = nextWidth;
						}
						else
						{
							nextWidth = nextSpan;
						}
						// The bin edges lie halfway to each neighbour. In the example above, the
						// edges are 360.0 and 361.0.
						startAngle = azimuth - previousSpan / 2.0;
						endAngle = azimuth + nextSpan / 2.0;
						if (endAngle == 0.5 && startAngle > -0.5)
						{
							startAngle = -0.5;
						}
						// Edges that fall exactly on a multiple of 90° are nudged by 1e-5 so that
						// no edge lies exactly on an axis.
						if (startAngle % 90.0 == 0.0)
						{
							startAngle += 1E-05;
						}
						if (endAngle % 90.0 == 0.0)
						{
							endAngle += 1E-05;
						}
						startAngle = ToRadians(startAngle);
						endAngle = ToRadians(endAngle);
						double startSin = Math.Sin(startAngle);
						double startCos = Math.Cos(startAngle);
						double endSin = Math.Sin(endAngle);
						double endCos = Math.Cos(endAngle);
						double elevationSin = Math.Sin(ToRadians(elevation));
						double elevationCos = Math.Cos(ToRadians(elevation));
						for (int gate = firstGate; gate < lastGate; gate++)
						{
							// Skips NaN values and any value at or below -250 without drawing a
							// cell.
							double value = ((!float.IsNaN(data[gate])) ? data[gate] : double.NaN);
							if (double.IsNaN(value) || !(value > -250.0))
							{
								continue;
							}
							if (value == missingValue)
							{
								value = 800.0;
							}
							else if (units == "m/s")
							{
								value *= 1.9438445;
							}
							int level = GetLevelIndex(value);
							// The minimum and maximum ignore the 800 sentinel.
							if (value != 800.0 && value > maxValue)
							{
								maxValue = value;
							}
							if (value != 800.0 && value < minValue)
							{
								minValue = value;
							}
							nearEdge.Clear();
							farEdge.Clear();
							ring.Clear();
							bool merged = false;
							int nextLevel = level;
							int startGate = gate;
							// One pass builds the cell for a single gate. With mergeRuns, the loop
							// advances gate while the next gate has the same level, so one polygon
							// spans the whole run.
							while (true)
							{
								if (gate < lastGate)
								{
									// Each corner is projected from polar position (range·sin,
									// range·cos) to lon/lat only once and then cached.
									if (corners[radial, gate] == null)
									{
										double east = ranges[gate] * startSin;
										double north = ranges[gate] * startCos;
										coordinates = projection.ToWgs84Coordinates(east, north);
										corners[radial, gate] = new PointPair(coordinates[0], coordinates[1]);
									}
									if (!merged)
									{
										nearEdge.Add(corners[radial, gate]);
									}
									if (corners[radial, gate + 1] == null)
									{
										double east = (ranges[gate] + gateSize) * startSin;
										double north = (ranges[gate] + gateSize) * startCos;
										coordinates = projection.ToWgs84Coordinates(east, north);
										corners[radial, gate + 1] = new PointPair(coordinates[0], coordinates[1]);
									}
									nearEdge.Add(corners[radial, gate + 1]);
									if (corners[radial + 1, gate] == null)
									{
										double east = ranges[gate] * endSin;
										double north = ranges[gate] * endCos;
										coordinates = projection.ToWgs84Coordinates(east, north);
										corners[radial + 1, gate] = new PointPair(coordinates[0], coordinates[1]);
									}
									if (!merged)
									{
										farEdge.Add(corners[radial + 1, gate]);
									}
									if (corners[radial + 1, gate + 1] == null)
									{
										double east = (ranges[gate] + gateSize) * endSin;
										double north = (ranges[gate] + gateSize) * endCos;
										coordinates = projection.ToWgs84Coordinates(east, north);
										corners[radial + 1, gate + 1] = new PointPair(coordinates[0], coordinates[1]);
									}
									farEdge.Add(corners[radial + 1, gate + 1]);
									if (mergeRuns && gate + 1 != lastGate)
									{
										double nextValue = data[gate + 1];
										if (units.Equals("m/s"))
										{
											nextValue *= 1.9438445;
										}
										nextLevel = GetLevelIndex(nextValue);
										if (nextLevel == level)
										{
											gate++;
											merged = true;
										}
										try
										{
											if (level >= 0 && level < levelValues.Length)
											{
												value = levelValues[level];
											}
										}
										catch (Exception ex)
										{
											Console.Write(ex.Message);
										}
										if (nextLevel == level)
										{
											continue;
										}
									}
								}
								// The ring runs along the start edge outward, back along the end
								// edge inward, and closes on the first point. An unmerged gate
								// gives 5 points.
								for (int n = 0; n < nearEdge.Count; n++)
								{
									ring.Add(nearEdge[n]);
								}
								for (int index = farEdge.Count - 1; index >= 0; index--)
								{
									ring.Add(farEdge[index]);
								}
								ring.Add(nearEdge[0]);
								PointPair[] failedPoints = null;
								try
								{
									GridCell cell = null;
									// Converts ground range in metres to nautical miles and
									// divides by cos(elevation) to get slant range.
									double rangeNm = ranges[startGate] * 0.000539957 / Math.Cos(ToRadians(elevation));
									// Beam height in nautical miles is converted to metres.
									// ReadStep() is divided by feet per metre and added.
									double altitude = (Math.Pow(rangeNm, 2.0) * Math.Pow(elevationCos, 2.0) / 9168.66 + rangeNm * elevationSin) * 6076.115 * 0.3048 + record.ReadStep() / 3.28083989501312;
									if (ring.Count > 3)
									{
										cell = new GridCell(ring);
										// Level indexes past the last bin are folded into bin 0.
										if (level >= importer.ShapeBins.Length)
										{
											level = 0;
										}
										cell.LevelIndex = level;
										cell.Value = value;
										cell.Azimuth = azimuth;
										cell.StartRange = ranges[startGate];
										cell.EndRange = ranges[gate + 1];
										cell.Altitude = altitude;
										// With an extent set, only accepted cells are kept;
										// otherwise every cell is kept.
										if (filter != null && filter.IsExtentSet())
										{
											if (filter.Accepts(cell))
											{
												importer.ShapeBins[level].Add(cell);
											}
										}
										else
										{
											importer.ShapeBins[level].Add(cell);
										}
									}
									nearEdge.Clear();
									farEdge.Clear();
									ring.Clear();
									failedPoints = null;
								}
								catch (Exception ex2)
								{
									Console.Write(ex2.Message);
									logger.Write("================================================================");
									for (int index = 0; index < failedPoints.Length; index++)
									{
										logger.Write(failedPoints[index].ToString());
									}
									logger.Write("================================================================");
									return;
								}
								break;
							}
						}
					}
					catch (Exception ex3)
					{
						// A failure on one radial is logged and the next radial is processed.
						Console.Write("LEVEL2 DECODE EXCEPTION: RADIAL NUMBER=" + radial + "  AZIMUTH=" + azimuth + ex3.Message);
					}
				}
			}
			// Runs only after every radial has been attempted; an outer failure is logged and
			// rethrown instead.
			action.Execute();
		}
		catch (Exception ex4)
		{
			Console.Write(ex4.Message);
			throw;
		}
	}

	private double ToRadians(double degrees)
	{
		degrees *= Math.PI / 180.0;
		return degrees;
	}

	public double GetMeanElevation()
	{
		return meanElevation;
	}

	public string GetVariableName()
	{
		return radialVariable.getName().ToUpper();
	}

	public string[] GetNames()
	{
		return null;
	}

	/// <summary>
	/// Maps a value to a bin index by variable name. Values below -900 or NaN give -1.
	/// </summary>
	private int GetLevelIndex(double value)
	{
		bool markSpecial = true;
		if (!(value < -900.0) && !double.IsNaN(value))
		{
			// For Reflectivity with kind other than 31 or 32, value v gives v/5+1 (42→9), values
			// below 0 give 0 and values above 75 give 15. With kind 31 or 32, v gives (v+28)/4+1
			// (0→8). For Velocity, -5→7, 5→9, values below -60 give 1, values above 60 give 15,
			// and 100 gives 16. For other variables, 12→3, values above 30 give 6, and 100 gives
			// 7.
			int result = ((!radialVariable.getName().Contains("Reflectivity")) ? ((!radialVariable.getName().Contains("Velocity")) ? ((!(value == 100.0)) ? ((!(value > 30.0)) ? ((int)(value / 6.0) + 1) : 6) : (markSpecial ? 7 : 0)) : ((!(value == 100.0)) ? ((value < -60.0) ? 1 : ((value > 60.0) ? 15 : ((!(value <= 0.0)) ? ((int)((value + 60.0) / 10.0) + 3) : ((int)((value + 60.0) / 10.0) + 2)))) : (markSpecial ? 16 : 0))) : ((record.ReadKind() != 31 && record.ReadKind() != 32) ? ((!(value > 75.0)) ? ((!(value < 0.0)) ? ((int)(value / 5.0) + 1) : 0) : 15) : ((!(value > 28.0)) ? ((int)((value + 28.0) / 4.0) + 1) : 15)));
			return result;
		}
		return -1;
	}
}

/*
 * Holds a channel cross-section as parallel station (Xdata) and elevation (Ydata) lists, with
 * string settings in Data, and edits that profile: collinear-point removal, resampling with
 * smoothing, trimming to banks, mirroring and encroachment walls. When Original is set it holds
 * the unencroached profile. ApplyEncroachments rebuilds Xdata/Ydata from it, plotting and flipping
 * read or change it, and TrimToBanks keeps it in step. Data[3] and Data[4] are parsed as left and
 * right bank stations, and most methods only act on a bank that is above zero and exactly equal to
 * a station. A small adapter class at the end hands chart annotation to a profile line.
 */
using Gigasoft.ProEssentials;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using TatukGIS.NDK;

namespace PCSWMM
{
    [Serializable]
    public class TTransect : TObject
    {
        public string Comment;

        /// <summary>
        /// Stations, index-aligned with Ydata; every method here assumes both lists have the same
        /// length.
        /// </summary>
        public List<double> Xdata;

        public List<double> Ydata;

        /// <summary>
        /// Elevation range of the profile, written by UpdateMaxDepth.
        /// </summary>
        public double MaxDepth;

        /// <summary>
        /// Lowest elevation subtracted from the highest elevation at the left bank station, written
        /// by UpdateOverbankHeights; 0 when no station matches the bank.
        /// </summary>
        public double LeftOverbankHeight;

        public double RightOverbankHeight;

        public object Tag;

        /// <summary>
        /// Station of the left encroachment wall used by ApplyEncroachments; 0 together with a zero
        /// RightEncroach means no encroachment.
        /// </summary>
        public double LeftEncroach;

        public double RightEncroach;

        /// <summary>
        /// Unencroached profile that ApplyEncroachments rebuilds Xdata/Ydata from; null when no
        /// encroachment copy is kept.
        /// </summary>
        public TTransect Original;

        /// <summary>
        /// Six counters; HasUncertainData reports true as soon as any one of them is positive.
        /// </summary>
        public int[] UncertainData;

        public TTransect()
        {
            // Data is sized to eight slots before the defaults are copied into it, so later index
            // reads up to Data[7] are in range.
            ObjType = 24;
            ID = string.Empty;
            Xdata = new List<double>();
            Ydata = new List<double>();
            Data = new string[8];
            Comment = string.Empty;
            AppHelpers.CopyStringArray(FieldCatalog.TransectDefaults, Data);
            LeftOverbankHeight = 0.0;
            RightOverbankHeight = 0.0;
            LeftEncroach = 0.0;
            RightEncroach = 0.0;
            UncertainData = new int[6];
        }

        /// <summary>
        /// Settings are written into Data before simplifying, because RemoveCollinearPoints reads
        /// Data[3] and Data[4] as bank stations that it must keep.
        /// </summary>
        internal TTransect(ChannelSection section) : this()
        {
            ID = section.SectionId;
            Comment = section.Comment;
            Xdata.AddRange(section.Stations);
            Ydata.AddRange(section.Elevations);
            Data[3] = section.LeftRoughness.ToString();
            Data[4] = section.RightRoughness.ToString();
            Data[0] = section.StationTolerance.ToString();
            Data[2] = section.PointTolerance.ToString();
            Data[1] = section.ElevationTolerance.ToString();
            SimplifyWithDefaultTolerance();
        }

        /// <summary>
        /// Does nothing if either argument is null. Otherwise Xdata and Ydata are replaced by the
        /// lists the section returns, instead of being added to the existing lists.
        /// </summary>
        internal void LoadFromShape(TGIS_Shape shape, TGIS_LayerPixel layer)
        {
            if (layer == null || shape == null)
            {
                return;
            }
            ChannelSection section = new ChannelSection(shape);
            section.UpdateLayer(layer);
            Xdata = section.Stations;
            Ydata = section.Elevations;
        }

        /// <summary>
        /// A null array and an array of zeros or negatives both give false.
        /// </summary>
        public bool HasUncertainData()
        {
            bool result;
            if (UncertainData != null)
            {
                for (int i = 0; i < UncertainData.Length; i++)
                {
                    if (UncertainData[i] > 0)
                    {
                        return true;
                    }
                }
                result = false;
            }
            else
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// 0.001 is the largest slope difference at which a point still counts as lying on the line
        /// through its neighbours.
        /// </summary>
        public void SimplifyWithDefaultTolerance()
        {
            RemoveCollinearPoints(0.001);
        }

        /// <summary>
        /// Inserts extra points on steep segments and then smooths the interior once. The spacing
        /// is factor × elevation range ÷ station span: factor 5, range 2 and span 100 give a step
        /// of 0.1. Fewer than four points, or a step that is zero or negative (flat profile, or
        /// last station not past the first), leaves the profile unchanged.
        /// </summary>
        public void ResampleWithSmoothing(double factor)
        {
            int passes = 1;
            if (Xdata == null)
            {
                return;
            }
            if (Xdata.Count < 4)
            {
                return;
            }
            double minY;
            double maxY;
            GetDepthRange(out minY, out maxY);
            double step = factor * (maxY - minY) / (Xdata[Xdata.Count - 1] - Xdata[0]);
            if (step <= 0.0)
            {
                return;
            }
            List<TGIS_Point> list = new List<TGIS_Point>();
            for (int i = 0; i < Xdata.Count; i++)
            {
                TGIS_Point current = new TGIS_Point(Xdata[i], Ydata[i]);
                if (i > 0)
                {
                    TGIS_Point previous = list[list.Count - 1];
                    double rise = Math.Abs(previous.Y - current.Y);
                    // Only segments whose rise exceeds 1.25 steps get new points, so a rise just
                    // over one step is not split into a tiny remainder.
                    if (rise > step * 1.25)
                    {
                        // Points are spaced by step in elevation and kept strictly inside the
                        // segment. X is linearly interpolated: from (0,0) to (10,1) with step
                        // 0.25, offsets 0.25, 0.5 and 0.75 give x = 2.5, 5 and 7.5.
                        for (double offset = step; offset < rise; offset += step)
                        {
                            double x;
                            double y;
                            if (previous.Y < current.Y)
                            {
                                y = previous.Y + offset;
                                // A vertical segment has no x change to interpolate, so inserted
                                // points keep its station.
                                if (previous.X == current.X)
                                {
                                    x = current.X;
                                }
                                else
                                {
                                    x = previous.X + (current.X - previous.X) * offset / (current.Y - previous.Y);
                                }
                            }
                            else
                            {
                                y = previous.Y - offset;
                                if (previous.X == current.X)
                                {
                                    x = current.X;
                                }
                                else
                                {
                                    x = previous.X + (current.X - previous.X) * offset / (previous.Y - current.Y);
                                }
                            }
                            list.Add(new TGIS_Point(x, y));
                        }
                    }
                }
                list.Add(current);
            }
            for (int j = 0; j < passes; j++)
            {
                // The snapshot is read while the list is written, so each new point comes from
                // unsmoothed neighbours and not from points already moved in this pass.
                TGIS_Point[] array = list.ToArray();
                for (int k = 2; k < list.Count; k++)
                {
                    TGIS_Point first = array[k - 2];
                    TGIS_Point second = array[k - 1];
                    TGIS_Point midpoint1 = new TGIS_Point((first.X + second.X) / 2.0, (first.Y + second.Y) / 2.0);
                    first = array[k - 1];
                    second = array[k];
                    TGIS_Point midpoint2 = new TGIS_Point((first.X + second.X) / 2.0, (first.Y + second.Y) / 2.0);
                    // The average of the two neighbouring segment midpoints equals (p[k-2] +
                    // 2·p[k-1] + p[k]) / 4. Elevations 0, 4, 0 turn the middle into 2. The first
                    // and last points never change.
                    list[k - 1] = new TGIS_Point((midpoint1.X + midpoint2.X) / 2.0, (midpoint1.Y + midpoint2.Y) / 2.0);
                }
            }
            // The existing lists are cleared and refilled rather than replaced.
            Xdata.Clear();
            Ydata.Clear();
            for (int l = 0; l < list.Count; l++)
            {
                Xdata.Add(list[l].X);
                Ydata.Add(list[l].Y);
            }
        }

        /// <summary>
        /// Empty or null Ydata gives 0 for both outputs.
        /// </summary>
        internal void GetDepthRange(out double minY, out double maxY)
        {
            if (Ydata == null || Ydata.Count == 0)
            {
                minY = 0.0;
                maxY = 0.0;
                return;
            }
            minY = (maxY = Ydata[0]);
            for (int i = 1; i < Ydata.Count; i++)
            {
                if (Ydata[i] > maxY)
                {
                    maxY = Ydata[i];
                }
                if (Ydata[i] < minY)
                {
                    minY = Ydata[i];
                }
            }
        }

        /// <summary>
        /// Each interior point is tested against the last kept point (anchor) and its next
        /// neighbour. It is dropped when the slope from the anchor equals the slope to the next
        /// point within tolerance. For (0,0),(1,1),(2,2),(3,0): point 1 has slopes 1 and 1 and is
        /// dropped. Point 2 has slope 1 from the anchor at 0 but −2 onward, so it is kept and
        /// becomes the anchor. The first and last points are never examined.
        /// </summary>
        public void RemoveCollinearPoints(double tolerance)
        {
            try
            {
                List<double> xValues = new List<double>();
                List<double> yValues = new List<double>();
                List<int> removeIndices = new List<int>();
                xValues.AddRange(Xdata);
                yValues.AddRange(Ydata);
                // A bank of zero or below counts as unset. A set bank matches only a station
                // exactly equal to it, and that point is always kept and becomes the new anchor.
                double leftBank = AppHelpers.ParseDoubleOrZero(Data[3]);
                bool hasLeftBank = leftBank > 0.0;
                double rightBank = AppHelpers.ParseDoubleOrZero(Data[4]);
                bool hasRightBank = rightBank > 0.0;
                int anchor = 0;
                for (int i = 1; i < xValues.Count - 1; i++)
                {
                    if (hasLeftBank && leftBank == xValues[i])
                    {
                        anchor = i;
                    }
                    else if (hasRightBank && rightBank == xValues[i])
                    {
                        anchor = i;
                    }
                    else
                    {
                        double slopeBefore = (yValues[i] - yValues[anchor]) / (xValues[i] - xValues[anchor]);
                        double slopeAfter = (yValues[i + 1] - yValues[i]) / (xValues[i + 1] - xValues[i]);
                        if (Math.Abs(slopeBefore - slopeAfter) <= tolerance)
                        {
                            // Indices are put at the front, so removal runs from the highest index
                            // down and earlier indices stay valid as items are removed.
                            removeIndices.Insert(0, i);
                        }
                        else
                        {
                            anchor = i;
                        }
                    }
                }
                for (int j = 0; j < removeIndices.Count; j++)
                {
                    Xdata.RemoveAt(removeIndices[j]);
                    Ydata.RemoveAt(removeIndices[j]);
                }
            }
            catch (Exception ex)
            {
                // Errors are shown in a dialog instead of being thrown to the caller.
                AppHelpers.ShowErrorDialog(ex, null);
            }
        }

        /// <summary>
        /// Copies ID, Comment, encroachments, Data, points and uncertainty counters, and clones
        /// Original recursively. MaxDepth, the overbank heights and Tag keep the values the
        /// constructor gives. Elevations are copied only when there is at least one station.
        /// UncertainData must be non-null and no longer than six entries for CopyTo to succeed.
        /// </summary>
        public override TObject Clone()
        {
            TTransect copy = new TTransect
            {
                ID = ID,
                Comment = Comment,
                LeftEncroach = LeftEncroach,
                RightEncroach = RightEncroach
            };
            AppHelpers.CopyStringArray(Data, copy.Data);
            if (Xdata != null && Xdata.Count > 0)
            {
                copy.Xdata.AddRange(Xdata);
                copy.Ydata.AddRange(Ydata);
            }
            UncertainData.CopyTo(copy.UncertainData, 0);
            if (Original != null)
            {
                copy.Original = (TTransect)Original.Clone();
            }
            return copy;
        }

        /// <summary>
        /// Elevation range rounded to three decimals; fewer than two points give 0. The ±1e10
        /// starting values are replaced by the first elevation.
        /// </summary>
        public double CalculateRoundedDepth()
        {
            int count = Ydata.Count;
            if (count < 2)
            {
                return 0.0;
            }
            double max = -1E+10;
            double min = 1E+10;
            for (int i = 0; i < count; i++)
            {
                double value = Ydata[i];
                if (value < min)
                {
                    min = value;
                }
                if (value > max)
                {
                    max = value;
                }
            }
            max = max - min;
            return Math.Round(max, 3);
        }

        /// <summary>
        /// Returns factor × elevation range, for example 0.5 × 4 = 2. A factor of zero or below, or
        /// no elevations, gives 0.
        /// </summary>
        internal double GetScaledDepthRange(double factor)
        {
            double result = 0.0;
            if (factor > 0.0 && Ydata.Count > 0)
            {
                double min = Ydata[0];
                double max = Ydata[0];
                for (int i = 1; i < Ydata.Count; i++)
                {
                    if (Ydata[i] < min)
                    {
                        min = Ydata[i];
                    }
                    if (Ydata[i] > max)
                    {
                        max = Ydata[i];
                    }
                }
                result = factor * (max - min);
            }
            return result;
        }

        internal void GetPlotPoints(out List<float> xValues, out List<float> yValues)
        {
            xValues = new List<float>();
            yValues = new List<float>();
            // While a network is loaded and an unencroached copy exists, the plot shows Original
            // instead of the encroached profile.
            if (FormMain.IsNetworkLoaded && Original != null)
            {
                for (int i = 0; i < Original.Xdata.Count; i++)
                {
                    xValues.Add((float)Original.Xdata[i]);
                    yValues.Add((float)Original.Ydata[i]);
                }
                return;
            }
            for (int j = 0; j < Xdata.Count; j++)
            {
                xValues.Add((float)Xdata[j]);
                yValues.Add((float)Ydata[j]);
            }
        }

        /// <summary>
        /// Each overbank height is the highest elevation found at the bank station minus the lowest
        /// elevation in the profile. Both the banks and the stations are rounded to two decimals
        /// before the exact comparison. With a lowest elevation of 10.0 and points at station 5.0
        /// with elevations 11.0 and 12.5, a left bank of 5.004 gives a height of 2.5.
        /// </summary>
        public void UpdateOverbankHeights()
        {
            double minY = 1E+10;
            for (int i = 0; i < Ydata.Count; i++)
            {
                double value = Ydata[i];
                if (value < minY)
                {
                    minY = value;
                }
            }
            LeftOverbankHeight = 0.0;
            RightOverbankHeight = 0.0;
            double leftBank = Math.Round(AppHelpers.ParseDoubleOrZero(Data[3]), 2);
            double rightBank = Math.Round(AppHelpers.ParseDoubleOrZero(Data[4]), 2);
            // The start value is the negated single-precision maximum. If the value is unchanged
            // after the loop, no station matched, and the height stays 0.
            double leftStart = -3.4028234663852886E+38;
            double rightStart = -3.4028234663852886E+38;
            double leftTop = leftStart;
            double rightTop = rightStart;
            for (int j = 0; j < Xdata.Count; j++)
            {
                double station = Math.Round(Xdata[j], 2);
                // Taking the maximum handles several points at the same station, such as the
                // ground and top points of an encroachment wall.
                if (leftBank != 0.0 && station == leftBank && Ydata[j] > leftTop)
                {
                    leftTop = Ydata[j];
                }
                if (rightBank != 0.0 && rightBank == station && Ydata[j] > rightTop)
                {
                    rightTop = Ydata[j];
                }
            }
            if (leftTop != leftStart)
            {
                LeftOverbankHeight = Math.Round(leftTop - minY, 2);
            }
            if (rightTop != rightStart)
            {
                RightOverbankHeight = Math.Round(rightTop - minY, 2);
            }
        }

        /// <summary>
        /// Valid only when the left bank (Data[3]) is above zero, the given station is not greater
        /// than it, and the bank exactly equals one of the given stations. Each failure has its own
        /// localized message, shown only when showMessage is true.
        /// </summary>
        public bool ValidateLeftBank(double station, List<double> stations, bool showMessage)
        {
            bool result;
            double bank;
            if ((bank = AppHelpers.ParseDoubleOrZero(Data[3])) <= 0.0)
            {
                if (showMessage)
                {
                    FormMessage.ShowTextWithIcon(StringTable.GetLocalizedString("3255"), MessageBoxIcon.Hand);
                }
                result = false;
            }
            else if (station > bank)
            {
                if (showMessage)
                {
                    FormMessage.ShowTextWithIcon(StringTable.GetLocalizedString("3256"), MessageBoxIcon.Hand);
                }
                result = false;
            }
            else
            {
                int i = 0;
                while (i < stations.Count)
                {
                    if (stations[i] == bank)
                    {
                        break;
                    }
                    i++;
                }
                if (i >= stations.Count)
                {
                    if (showMessage)
                    {
                        FormMessage.ShowTextWithIcon(StringTable.GetLocalizedString("3257"), MessageBoxIcon.Hand);
                    }
                    result = false;
                }
                else
                {
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Mirror of ValidateLeftBank for Data[4]: the given station must be at or beyond the bank,
        /// and the bank must be one of the stations.
        /// </summary>
        public bool ValidateRightBank(double station, List<double> stations, bool showMessage)
        {
            bool result;
            double bank;
            if ((bank = AppHelpers.ParseDoubleOrZero(Data[4])) <= 0.0)
            {
                if (showMessage)
                {
                    FormMessage.ShowTextWithIcon(StringTable.GetLocalizedString("3258"), MessageBoxIcon.Hand);
                }
                result = false;
            }
            else if (station < bank)
            {
                if (showMessage)
                {
                    FormMessage.ShowTextWithIcon(StringTable.GetLocalizedString("3259"), MessageBoxIcon.Hand);
                }
                result = false;
            }
            else
            {
                int i = 0;
                while (i < stations.Count)
                {
                    if (stations[i] == bank)
                    {
                        break;
                    }
                    i++;
                }
                if (i >= stations.Count)
                {
                    if (showMessage)
                    {
                        FormMessage.ShowTextWithIcon(StringTable.GetLocalizedString("3260"), MessageBoxIcon.Hand);
                    }
                    result = false;
                }
                else
                {
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Rebuilds Xdata/Ydata from Original. Points outside the encroachments are raised to the
        /// highest elevation (maxY), and a vertical wall from maxY down to ground is drawn at each
        /// encroachment station. Without Original nothing changes; with both encroachments at zero
        /// the original points are copied unchanged.
        /// </summary>
        public void ApplyEncroachments()
        {
            if (Original == null)
            {
                return;
            }
            Xdata.Clear();
            Ydata.Clear();
            if (LeftEncroach == 0.0 && RightEncroach == 0.0)
            {
                Xdata.AddRange(Original.Xdata);
                Ydata.AddRange(Original.Ydata);
                return;
            }
            int leftIndex = 0;
            int rightIndex = Original.Xdata.Count;
            double leftBank = AppHelpers.ParseDoubleOrZero(Data[3]);
            double maxY = Original.Ydata[0];
            for (int j = 0; j < Original.Ydata.Count; j++)
            {
                if (Original.Ydata[j] > maxY)
                {
                    maxY = Original.Ydata[j];
                }
            }
            // A left encroachment is applied only when it is positive and does not pass the left
            // bank. Otherwise only the first original point is kept before the middle copy.
            if (LeftEncroach > 0.0 && LeftEncroach <= leftBank)
            {
                // Finds the segment [X[j-1], X[j]) that holds the encroachment. If none is found
                // among the segments scanned, leftIndex stays 0.
                for (int j = 1; j < Original.Xdata.Count - 1; j++)
                {
                    if (LeftEncroach >= Original.Xdata[j - 1] && LeftEncroach < Original.Xdata[j])
                    {
                        leftIndex = j - 1;
                        break;
                    }
                }
                for (int j = 0; j <= leftIndex; j++)
                {
                    Xdata.Add(Original.Xdata[j]);
                    Ydata.Add(maxY);
                }
                // Strictly inside the segment, the wall goes from maxY down to the interpolated
                // ground. From X 10→20 and Y 5→3, an encroachment at 12 gives 5 − 2·2/10 = 4.6.
                if (LeftEncroach > Original.Xdata[leftIndex])
                {
                    Xdata.Add(LeftEncroach);
                    Ydata.Add(maxY);
                    double elevation = Original.Ydata[leftIndex] - (LeftEncroach - Original.Xdata[leftIndex]) * (Original.Ydata[leftIndex] - Original.Ydata[leftIndex + 1]) / (Original.Xdata[leftIndex + 1] - Original.Xdata[leftIndex]);
                    elevation = Math.Round(elevation, 3);
                    Xdata.Add(LeftEncroach);
                    Ydata.Add(elevation);
                }
                else
                {
                    // The encroachment sits on the point itself. That point was already raised to
                    // maxY above, so this adds the ground end of the wall.
                    Xdata.Add(LeftEncroach);
                    Ydata.Add(Original.Ydata[leftIndex]);
                }
            }
            else
            {
                Xdata.Add(Original.Xdata[leftIndex]);
                Ydata.Add(Original.Ydata[leftIndex]);
            }
            double rightBank = AppHelpers.ParseDoubleOrZero(Data[4]);
            // A right encroachment is applied only when it lies past the left one and at or beyond
            // the right bank. A right bank that is unset (zero) lets any such value qualify.
            if (RightEncroach > LeftEncroach && RightEncroach >= rightBank)
            {
                for (int j = leftIndex + 1; j < Original.Xdata.Count; j++)
                {
                    // The right search uses the half-open segment (X[j-1], X[j]], so rightIndex is
                    // the first point at or past the encroachment. If it is not found, rightIndex
                    // stays at Count and no right wall is drawn.
                    if (RightEncroach > Original.Xdata[j - 1] && RightEncroach <= Original.Xdata[j])
                    {
                        rightIndex = j;
                        break;
                    }
                }
            }
            for (int j = leftIndex + 1; j < rightIndex; j++)
            {
                Xdata.Add(Original.Xdata[j]);
                Ydata.Add(Original.Ydata[j]);
            }
            if (rightIndex < Original.Xdata.Count)
            {
                if (RightEncroach < Original.Xdata[rightIndex])
                {
                    // Ground is interpolated on the segment before rightIndex, and then the wall
                    // rises to maxY.
                    double elevation = Original.Ydata[rightIndex - 1] - (RightEncroach - Original.Xdata[rightIndex - 1]) * (Original.Ydata[rightIndex - 1] - Original.Ydata[rightIndex]) / (Original.Xdata[rightIndex] - Original.Xdata[rightIndex - 1]);
                    elevation = Math.Round(elevation, 3);
                    Xdata.Add(RightEncroach);
                    Ydata.Add(elevation);
                    Xdata.Add(RightEncroach);
                    Ydata.Add(maxY);
                }
                else
                {
                    Xdata.Add(RightEncroach);
                    Ydata.Add(Original.Ydata[rightIndex]);
                    Xdata.Add(RightEncroach);
                    Ydata.Add(maxY);
                    // The point coincides with the encroachment and has been used as the wall's
                    // ground end, so it is skipped in the raised tail.
                    rightIndex++;
                }
                for (int j = rightIndex; j < Original.Xdata.Count; j++)
                {
                    Xdata.Add(Original.Xdata[j]);
                    Ydata.Add(maxY);
                }
            }
        }

        /// <summary>
        /// Keeps only the points from the first station equal to the left bank through the last
        /// station equal to the right bank. Both matches are exact and must be in that order. When
        /// either is missing the profile is left as is.
        /// </summary>
        internal void TrimToBanks()
        {
            int start = -1;
            int end = -1;
            double leftBank = AppHelpers.ParseDoubleOrZero(Data[3]);
            for (int i = 0; i < Xdata.Count; i++)
            {
                if (Xdata[i] == leftBank)
                {
                    start = i;
                    break;
                }
            }
            double rightBank = AppHelpers.ParseDoubleOrZero(Data[4]);
            // Searching back from the end, and stopping before start, keeps end after start.
            for (int i = Xdata.Count - 1; i > start; i--)
            {
                if (Xdata[i] == rightBank)
                {
                    end = i;
                    break;
                }
            }
            if (start >= 0 && end > start)
            {
                List<double> xValues = new List<double>();
                List<double> yValues = new List<double>();
                for (int i = start; i <= end; i++)
                {
                    xValues.Add(Xdata[i]);
                    yValues.Add(Ydata[i]);
                }
                Xdata.Clear();
                Ydata.Clear();
                Xdata = xValues;
                Ydata = yValues;
                // Original receives copies of the trimmed values, so it does not share the new
                // lists with this transect.
                if (Original != null)
                {
                    Original.Xdata.Clear();
                    Original.Xdata.AddRange(xValues);
                    Original.Ydata.Clear();
                    Original.Ydata.AddRange(yValues);
                }
            }
        }

        /// <summary>
        /// Mirrors the profile by reversing point order and setting each station to last station −
        /// station, rounded to six decimals. Stations 2, 5, 10 become 0, 5, 8. When Original
        /// exists, only Original's points are mirrored, and the current points can be rebuilt from
        /// it with ApplyEncroachments. Fewer than two points leaves everything unchanged.
        /// </summary>
        internal void FlipOrientation()
        {
            TTransect source;
            if (Original != null)
            {
                source = Original;
            }
            else
            {
                source = this;
            }
            if (source.Xdata == null || source.Xdata.Count < 2)
            {
                return;
            }
            double length = source.Xdata[source.Xdata.Count - 1];
            List<double> stations = new List<double>();
            List<double> elevations = new List<double>();
            for (int i = source.Xdata.Count - 1; i >= 0; i--)
            {
                stations.Add(Math.Round(length - source.Xdata[i], 6));
                elevations.Add(source.Ydata[i]);
            }
            source.Xdata.Clear();
            source.Ydata.Clear();
            source.Xdata = stations;
            source.Ydata = elevations;
            // The first two settings trade places along with the sides.
            string text = Data[0];
            Data[0] = Data[1];
            Data[1] = text;
            double leftBank = AppHelpers.ParseDoubleOrZero(Data[3]);
            double rightBank = AppHelpers.ParseDoubleOrZero(Data[4]);
            // The banks trade slots after mirroring, so the new left bank comes from the old right
            // bank. A bank that isn't set (zero or below) is not mirrored and moves to the other
            // slot unset.
            if (rightBank > 0.0)
            {
                rightBank = Math.Round(length - rightBank, 6);
            }
            Data[3] = rightBank.ToString();
            if (leftBank > 0.0)
            {
                leftBank = Math.Round(length - leftBank, 6);
            }
            Data[4] = leftBank.ToString();
            // Encroachments are mirrored and swapped like the banks. With a last station of 100,
            // left 10 and right 70 become left 30 and right 90. The new values are written into
            // Original's Comment.
            if (Original != null)
            {
                leftBank = LeftEncroach;
                rightBank = RightEncroach;
                if (rightBank > 0.0)
                {
                    rightBank = Math.Round(length - rightBank, 6);
                }
                LeftEncroach = rightBank;
                if (leftBank > 0.0)
                {
                    leftBank = Math.Round(length - leftBank, 6);
                }
                RightEncroach = leftBank;
                source.Comment = string.Format("[LE: {0}][RE: {1}]", LeftEncroach, RightEncroach);
            }
        }

        /// <summary>
        /// Sets the elevation range only for three or more points with some relief; otherwise
        /// MaxDepth stays 0.
        /// </summary>
        internal void UpdateMaxDepth()
        {
            MaxDepth = 0.0;
            if (Ydata.Count < 3)
            {
                return;
            }
            double max = Ydata[0];
            double min = Ydata[0];
            for (int i = 1; i < Ydata.Count; i++)
            {
                if (Ydata[i] < min)
                {
                    min = Ydata[i];
                }
                if (Ydata[i] > max)
                {
                    max = Ydata[i];
                }
            }
            if (max > min)
            {
                MaxDepth = max - min;
            }
        }

        /// <summary>
        /// Swaps the lists only when stations go down somewhere while elevations never do, treating
        /// the data as entered with the columns swapped.
        /// </summary>
        internal void EnsureXAscending()
        {
            if (!IsNonDecreasing(Xdata) && IsNonDecreasing(Ydata))
            {
                SwapAxes();
            }
        }

        private void SwapAxes()
        {
            List<double> xdata = Xdata;
            Xdata = Ydata;
            Ydata = xdata;
        }

        /// <summary>
        /// Equal neighbours are allowed, and zero or one value counts as non-decreasing.
        /// </summary>
        private bool IsNonDecreasing(List<double> values)
        {
            bool result = true;
            int count = values.Count;
            if (count > 1)
            {
                double previous = values[0];
                int i = 1;
                while (i < count)
                {
                    if (values[i] < previous)
                    {
                        result = false;
                        break;
                    }
                    previous = values[i];
                    i++;
                }
            }
            return result;
        }

        /// <summary>
        /// Each point becomes one "station&lt;TAB&gt;elevation" line. Values are rounded to three
        /// decimals, or to six for a geographic ArcTransect. Windows Forms clipboard calls need an
        /// STA thread.
        /// </summary>
        internal void CopyToClipboard()
        {
            int decimals = 3;
            ArcTransect arcTransect = this as ArcTransect;
            if (arcTransect != null && arcTransect.GetIsGeographic())
            {
                decimals = 6;
            }
            StringBuilder stringBuilder = new StringBuilder();
            for (int i = 0; i < Xdata.Count; i++)
            {
                stringBuilder.AppendLine(Math.Round(Xdata[i], decimals).ToString() + "\t" + Math.Round(Ydata[i], decimals).ToString());
            }
            Clipboard.SetText(stringBuilder.ToString());
        }

        /// <summary>
        /// The geometry object comes from the overridable CreateSeriesShell, so subclasses can
        /// supply their own type. yValues must be at least as long as xValues. The elevation range
        /// is computed after all points are added and before the transect is applied.
        /// </summary>
        internal TransectGeometry BuildSeries(float[] xValues, float[] yValues)
        {
            TransectGeometry geometry = CreateSeriesShell();
            for (int i = 0; i < xValues.Length; i++)
            {
                geometry.Stations.Add(xValues[i]);
                geometry.Elevations.Add(yValues[i]);
            }
            geometry.ComputeElevationRange();
            geometry.ApplyTransect(this);
            return geometry;
        }

        internal virtual TransectGeometry CreateSeriesShell()
        {
            return new TransectGeometry(ID);
        }

        /// <summary>
        /// Builds a street only when Comment splits into exactly six comma-separated fields;
        /// otherwise it returns null. Fields 1 to 5 are read as "name=number" by TryParseField, and
        /// a field that fails to parse leaves its target slot unchanged.
        /// </summary>
        internal TStreet ConvertToStreet()
        {
            TTransect.ParsedValue parsed;
            parsed.Number = 0.0;
            bool isTwoSided = false;
            TStreet street = null;
            string[] fields = Comment?.Split(new char[]
            {
                ','
            });
            if (fields != null && fields.Length == 6)
            {
                street = new TStreet();
                street.ID = ID;
                // A first field equal to localized string 4430 sets street type "2", and the
                // number from field 1 is then halved.
                if (fields[0] == StringTable.GetLocalizedString("4430"))
                {
                    street.Data[0] = "2";
                    isTwoSided = true;
                }
                else
                {
                    street.Data[0] = "1";
                }
                string text;
                if (TTransect.TryParseField(fields[1], out text, ref parsed))
                {
                    if (isTwoSided)
                    {
                        parsed.Number /= 2.0;
                        text = parsed.Number.ToString();
                    }
                    street.Data[1] = text;
                }
                street.Data[4] = Data[2];
                street.Data[9] = Data[0];
                // Fields 3 to 5 are read only when field 2 parses, because field 5 is measured
                // against field 2's number.
                if (TTransect.TryParseField(fields[2], out text, ref parsed))
                {
                    double baseValue = parsed.Number;
                    street.Data[2] = text;
                    if (TTransect.TryParseField(fields[3], out text, ref parsed))
                    {
                        parsed.Number *= 100.0;
                        street.Data[3] = parsed.Number.ToString();
                    }
                    if (TTransect.TryParseField(fields[4], out text, ref parsed))
                    {
                        // The unscaled field 4 value is kept for the division below; only the
                        // stored copy is multiplied by 100.
                        double slope = parsed.Number;
                        parsed.Number *= 100.0;
                        street.Data[8] = parsed.Number.ToString();
                        // When field 5 exceeds field 2, the result is (field 5 − field 2) ÷ field
                        // 4. For example, 0.25, 0.15 and 0.02 give 5.
                        if (TTransect.TryParseField(fields[5], out text, ref parsed) && parsed.Number > baseValue)
                        {
                            parsed.Number = (parsed.Number - baseValue) / slope;
                            street.Data[7] = parsed.Number.ToString();
                        }
                    }
                }
            }
            return street;
        }

        /// <summary>
        /// Needs exactly one '='. After trimming, it takes the leading run of digits and dots on
        /// the right side, so "W = 12.5 ft" gives "12.5". A leading sign or letter gives no digits
        /// and false, and any exception also yields false.
        /// </summary>
        private static bool TryParseField(string text, out string numberText, ref TTransect.ParsedValue value)
        {
            numberText = null;
            try
            {
                string[] array = text?.Split(new char[]
                {
                    '='
                });
                if (array != null && array.Length == 2)
                {
                    text = array[1].Trim();
                    int i;
                    for (i = 0; i < text.Length; i++)
                    {
                        if (!char.IsDigit(text[i]) && text[i] != '.')
                        {
                            break;
                        }
                    }
                    if (i > 0)
                    {
                        numberText = text.Substring(0, i);
                        return AppHelpers.TryParseDouble(numberText, out value.Number);
                    }
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Holds the number shared between TryParseField calls, passed by ref so each successful
        /// parse overwrites it.
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        private struct ParsedValue
        {
            public double Number;
        }
    }
}

/// <summary>
/// Chart geometry whose annotations are drawn by the ProfileLine it wraps.
/// </summary>
internal class TransectChartAdapter : TransectGeometry
{
    private ProfileLine profileLine;

    internal TransectChartAdapter(string id, ProfileLine profileLine) : base(id)
    {
        this.profileLine = profileLine;
    }

    internal override void WriteAnnotations(Pesgo pesgo, ref int index)
    {
        // The index is passed by ref, so the profile line continues the caller's annotation
        // numbering and returns the next free position.
        profileLine.AnnotateGraph(pesgo, ref index);
    }
}

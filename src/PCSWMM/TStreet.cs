/*
 * Describes a street cross-section as ten option strings in Data, and turns them into depth values
 * and a transect. The constructor fills Data from the street editor defaults. CalculateMaxDepth
 * stores a closed-form depth in MaxDepth. GetTransectMaxDepth instead builds a transect with
 * ToTransect and reads the depth the transect computes. BuildDataString and SetDataField share one
 * field order, in which Data[0], the sides value, comes seventh.
 */
namespace PCSWMM
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;

    [Serializable]
    public class TStreet : TEntity
    {
        public string Comment;

        public TStreet()
        {
            this.ObjType = 0x23;
            this.ID = string.Empty;
            this.Data = new string[10];
            this.UncertainData = new int[9];
            this.Comment = string.Empty;
            AppHelpers.CopyStringArray(FormStreetEditor.DefaultValues, this.Data);
        }

        /// <summary>
        /// UncertainData is copied element by element into the array the new street's constructor
        /// created.
        /// </summary>
        public override TObject Clone()
        {
            TStreet copy = new TStreet();
            copy.ID = this.ID;
            copy.Comment = this.Comment;
            AppHelpers.CopyStringArray(this.Data, copy.Data);
            this.UncertainData.CopyTo(copy.UncertainData, 0);
            return copy;
        }

        /// <summary>
        /// Leaves MaxDepth unchanged when any of the seven fields fails to parse. Slopes are
        /// percentages. Example: curb 0.5, depression 0.25, backing width 10 at 2% gives 0.5 + 0.25
        /// + 0.2 = 0.95. Crown width 20 at 2% gives 0.25 + 0.4 = 0.65. MaxDepth becomes "0.95".
        /// </summary>
        internal void CalculateMaxDepth()
        {
            double gutterDepression;
            double curbHeight;
            if (((AppHelpers.TryParseDouble(this.Data[2], out curbHeight) && AppHelpers.TryParseDouble(this.Data[5], out gutterDepression)) && (AppHelpers.TryParseDouble(this.Data[1], out double crownWidth) && AppHelpers.TryParseDouble(this.Data[6], out double gutterWidth))) && ((AppHelpers.TryParseDouble(this.Data[7], out double backingWidth) && AppHelpers.TryParseDouble(this.Data[3], out double crossSlope)) && AppHelpers.TryParseDouble(this.Data[8], out double backingSlope)))
            {
                double backingDepth = (gutterDepression + curbHeight) + ((backingWidth * backingSlope) / 100.0);
                double crownDepth = gutterDepression + ((crownWidth * crossSlope) / 100.0);
                this.MaxDepth = Math.Round(Math.Max(backingDepth, crownDepth), 3).ToString();
            }
        }

        /// <summary>
        /// Builds station and elevation points with the curb bottom at elevation 0. The points run:
        /// back of the backing, top of curb, curb bottom, end of gutter, crown. Then comes either
        /// one closing point (sides 1, six points) or a mirror of the first side (any other sides
        /// value, nine points). Fields that fail to parse count as 0.
        /// </summary>
        internal TTransect ToTransect()
        {
            TTransect transect = new TTransect();
            int pointCount;
            int sides = AppHelpers.ToIntOrZero(this.Data[0]);
            double crownWidth = AppHelpers.ParseDoubleOrZero(this.Data[1]);
            double curbHeight = AppHelpers.ParseDoubleOrZero(this.Data[2]);
            double crossSlope = AppHelpers.ParseDoubleOrZero(this.Data[3]) / 100.0;
            double gutterDepression = AppHelpers.ParseDoubleOrZero(this.Data[5]);
            double gutterWidth = AppHelpers.ParseDoubleOrZero(this.Data[6]);
            double backingWidth = AppHelpers.ParseDoubleOrZero(this.Data[7]);
            double backingSlope = AppHelpers.ParseDoubleOrZero(this.Data[8]) / 100.0;
            if (sides == 1)
            {
                pointCount = 6;
            }
            else
            {
                pointCount = 9;
            }
            double[] stations = new double[pointCount];
            double[] elevations = new double[pointCount];
            // The cross slope applies only beyond the gutter, so the crown sits crossSlope *
            // (crownWidth - gutterWidth) above the gutter depression. For example, crown 20,
            // gutter 2 and slope 2% put the crown 0.36 above it. The backing top is raised to the
            // crown height if it is lower.
            double roadWidth = crownWidth - gutterWidth;
            double curbTop = curbHeight + gutterDepression;
            double backingTop = backingSlope * backingWidth;
            backingTop += curbTop;
            double crownHeight = gutterDepression + (crossSlope * roadWidth);
            backingTop = Math.Max(backingTop, crownHeight);
            stations[0] = 0.0;
            elevations[0] = backingTop;
            stations[1] = backingWidth;
            elevations[1] = curbTop;
            stations[2] = backingWidth;
            elevations[2] = 0.0;
            stations[3] = backingWidth + gutterWidth;
            elevations[3] = gutterDepression;
            stations[4] = backingWidth + crownWidth;
            elevations[4] = crownHeight;
            if (sides == 1)
            {
                // A half street closes with a vertical wall at the crown, rising to the backing
                // height.
                stations[5] = stations[4];
                elevations[5] = backingTop;
            }
            else
            {
                // The far side repeats the near side in reverse: road, gutter, curb wall, backing.
                stations[5] = stations[4] + roadWidth;
                elevations[5] = gutterDepression;
                stations[6] = stations[5] + gutterWidth;
                elevations[6] = 0.0;
                stations[7] = stations[6];
                elevations[7] = curbTop;
                stations[8] = stations[7] + backingWidth;
                elevations[8] = backingTop;
            }
            transect.Xdata.AddRange(stations);
            transect.Ydata.AddRange(elevations);
            transect.ID = this.ID;
            return transect;
        }

        /// <summary>
        /// Writes fields 1 to 6, then Data[0], then 7 to 9, each preceded by the separator, so the
        /// result starts with one. This is the order SetDataField numbers from 1.
        /// </summary>
        internal string BuildDataString(char separator)
        {
            string text = string.Empty;
            for (int i = 1; i < 7; i++)
            {
                text = text + separator.ToString() + SwmmInputWriter.PadField(8, this.Data[i], 0, 0);
            }
            text = text + separator.ToString() + SwmmInputWriter.PadField(8, this.Data[0], 0, 0);
            for (int j = 7; j < 10; j++)
            {
                text = text + separator.ToString() + SwmmInputWriter.PadField(8, this.Data[j], 0, 0);
            }
            return text;
        }

        /// <summary>
        /// Maps a field number in that written order to a Data slot: 1 to 6 map to the same slots,
        /// 7 to Data[0], and 8 to 10 to Data[7] to Data[9]. Any other number leaves Data unchanged
        /// and returns false.
        /// </summary>
        internal bool SetDataField(int field, string value)
        {
            bool result = false;
            int index = -1;
            switch (field)
            {
                case 1:
                    index = 1;
                    break;

                case 2:
                    index = 2;
                    break;

                case 3:
                    index = 3;
                    break;

                case 4:
                    index = 4;
                    break;

                case 5:
                    index = 5;
                    break;

                case 6:
                    index = 6;
                    break;

                case 7:
                    index = 0;
                    break;

                case 8:
                    index = 7;
                    break;

                case 9:
                    index = 8;
                    break;

                case 10:
                    index = 9;
                    break;
            }
            if (index >= 0)
            {
                this.Data[index] = value;
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Builds a new transect on every call. The result comes from the transect's own
        /// UpdateMaxDepth, not from this street's MaxDepth string.
        /// </summary>
        internal double GetTransectMaxDepth()
        {
            TTransect transect = this.ToTransect();
            transect.UpdateMaxDepth();
            return transect.MaxDepth;
        }

        /// <summary>
        /// Set only by CalculateMaxDepth, and null until that succeeds.
        /// </summary>
        internal string MaxDepth { get; private set; }

        internal bool IsHalfStreet
        {
            get
            {
                // Exact string comparison, so "1.0" or " 1" is not a half street here, although
                // ToTransect parses such text as one side.
                return (this.Data[0] == "1");
            }
        }
    }
}

/*
 * Holds the parameters of a curve of the form Coefficient / (t + Offset)^Exponent, where t is the
 * duration in minutes, or in hours when the hourly flag is set. Evaluate and SampleCurve compute
 * the curve, and WriteCells writes its rounded values across the standard durations. ReadFromRow
 * loads the parameters back from a grid row. Intercept is stored and formatted but is not used in
 * either calculation.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

internal class PowerCurveFit {
   internal double Year;
   internal double Coefficient;
   internal double Offset;
   internal double Exponent;
   internal double Intercept;
   internal Color Color;
   internal int Ordinal;

   public override string ToString() {
      return string.Format("{0} year", this.Year);
   }

   internal string ToDetailString() {
      return string.Format(
         "{0} year={1}\t{2}\t{3}\t{4}",
         new object[] { this.Year, this.Coefficient, this.Offset, this.Exponent, this.Intercept }
      );
   }

   internal string ToShortString() {
      return string.Format("{0} year={1}\t{2}\t{3}", new object[] {
         this.Year,
         this.Coefficient,
         this.Offset,
         this.Exponent
      });
   }

   internal string ToSummaryString() {
      return string.Format("{0} year={1}\t{2}", this.Year, this.Coefficient, this.Exponent);
   }

   internal void WriteCells(DataGridViewRow row, int startColumn, bool hourly) {
      for (int i = 0; i < FormEventDurationAnalysis.DurationMinutes.Length; i++) {
         row.Cells[startColumn + i].Value =
            Math.Round(this.Evaluate(hourly, (double)FormEventDurationAnalysis.DurationMinutes[i]), 3);
      }
   }

   /// <summary>
   /// For example, with a coefficient of 100, an offset of 0 and an exponent of 0.5, an hourly
   /// 240-minute duration becomes 4 hours. 4^0.5 is 2, so the result is 50.
   /// </summary>
   internal double Evaluate(bool hourly, double duration) {
      double num;
      if (hourly) {
         num = this.Coefficient / Math.Pow(duration / 60 + this.Offset, this.Exponent);
      } else {
         num = this.Coefficient / Math.Pow(duration + this.Offset, this.Exponent);
      }
      return num;
   }

   /// <summary>
   /// Reads the four parameters from the columns after FixedColumnCount, with unreadable cells read
   /// as 0. For the AC kind, Offset is not read and keeps its current value.
   /// </summary>
   internal void ReadFromRow(DataGridViewRow row, IdfCurve curve) {
      this.Coefficient = AppHelpers.ToDoubleOrZero(row.Cells[curve.FixedColumnCount].Value);
      if (curve.Kind != PCSWMM.Enums.IDFType.AC) {
         this.Offset = AppHelpers.ToDoubleOrZero(row.Cells[curve.FixedColumnCount + 1].Value);
      }
      this.Exponent = AppHelpers.ToDoubleOrZero(row.Cells[curve.FixedColumnCount + 2].Value);
      this.Intercept = AppHelpers.ToDoubleOrZero(row.Cells[curve.FixedColumnCount + 3].Value);
   }

   internal void SetYear(object value) {
      this.Year = AppHelpers.ToDoubleOrZero(value);
   }

   /// <summary>
   /// Repeats the Evaluate formula for every standard duration. Unless intensities are requested,
   /// each result is turned into a depth by multiplying by the duration over 60. For example, an
   /// intensity of 50 over 240 minutes becomes 200.
   /// </summary>
   internal double[] SampleCurve(bool asIntensity, bool hourly) {
      double[] array = Array.ConvertAll(FormEventDurationAnalysis.DurationMinutes, minutes => (double)minutes);
      double[] array2 = new double[array.Length];

      for (int i = 0; i < array2.Length; i++) {
         double num;
         if (hourly) {
            num = this.Coefficient / Math.Pow(array[i] / 60 + this.Offset, this.Exponent);
         } else {
            num = this.Coefficient / Math.Pow(array[i] + this.Offset, this.Exponent);
         }

         if (!asIntensity) {
            num = num * array[i] / 60;
         }
         array2[i] = num;
      }
      return array2;
   }
}

/*
 * Holds one return period's observed values, one per duration, together with the power-curve
 * parameters fitted to them. Fit passes the values to a parameter search and stores the first four
 * results, rounded, on the curve. WriteToGrid runs Fit first if the curve still has a zero
 * coefficient and a zero exponent. It then writes the year, the values and the parameters into one
 * grid row. GetAdjustedValues lines the values up with the standard durations and fills any
 * duration without a value from the fitted curve.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

internal class CurveSeries {
   internal PowerCurveFit Curve;
   internal List<double> Values;
   private IdfCurve owner;

   internal CurveSeries(IdfCurve curve) {
      this.owner = curve;
      this.Curve = new PowerCurveFit();
      this.Values = new List<double>();
   }

   public override string ToString() {
      return string.Format("{0} year", this.Curve.Year);
   }

   /// <summary>
   /// Does nothing when there are no values. Without a search supplied, it builds one from the
   /// owner's calculation input. The owner's UseAbc flag picks the full or the simple search. The
   /// curve changes only when the search returns at least four numbers, and each is rounded to
   /// three decimals. Otherwise the previous parameters stay.
   /// </summary>
   internal void Fit(CurveParameterSearch search = null) {
      if (this.Values.Count == 0) {
         return;
      }
      if (search == null) {
         search = new CurveParameterSearch(this.owner.CreateCalculationInput());
      }
      double[] array;
      if (this.owner.UseAbc) {
         array = search.SearchParameters(this.BuildFitInput(), this.owner.IsHourly);
      } else {
         array = search.SearchParametersSimple(this.BuildFitInput(), this.owner.IsHourly);
      }

      if (array != null && array.Length > 3) {
         this.Curve.Coefficient = Math.Round(array[0], 3);
         this.Curve.Offset = Math.Round(array[1], 3);
         this.Curve.Exponent = Math.Round(array[2], 3);
         this.Curve.Intercept = Math.Round(array[3], 3);
      }
   }

   /// <summary>
   /// When the owner needs the hour suffix, each value is scaled by 60 divided by the owner's
   /// duration at the same index. For example, 12 over a 30-minute duration becomes 24. Otherwise
   /// the values are copied unchanged.
   /// </summary>
   private double[] BuildFitInput() {
      double[] array = new double[this.Values.Count];
      bool flag = this.owner.NeedsHourSuffix;

      for (int i = 0; i < array.Length; i++) {
         if (flag) {
            array[i] = this.Values[i] * 60 / this.owner.Durations[i];
         } else {
            array[i] = this.Values[i];
         }
      }
      return array;
   }

   internal string FormatValues() {
      if (this.Values.Count == 0) {
         return string.Empty;
      }
      string text = string.Format("{0} year=", this.Curve.Year) + this.Values[0].ToString();
      for (int i = 1; i < this.Values.Count; i++) {
         text = text + "\t" + this.Values[i].ToString();
      }
      return text;
   }

   /// <summary>
   /// Columns 0 to 2 take the year, the colour and a true flag. Values fill columns 3 up to
   /// FixedColumnCount, stopping early when they run out. The four parameters go in the columns
   /// that follow.
   /// </summary>
   internal void WriteToGrid(DataGridView grid, int rowIndex) {
      if (this.Curve.Coefficient == 0 && this.Curve.Exponent == 0) {
         this.Fit(null);
      }
      grid.Rows[rowIndex].Cells[0].Value = this.Curve.Year;
      grid.Rows[rowIndex].Cells[1].Value = this.Curve.Color;
      grid.Rows[rowIndex].Cells[2].Value = true;
      grid.Rows[rowIndex].Cells[this.owner.FixedColumnCount].Value = this.Curve.Coefficient;
      grid.Rows[rowIndex].Cells[this.owner.FixedColumnCount + 1].Value = this.Curve.Offset;
      grid.Rows[rowIndex].Cells[this.owner.FixedColumnCount + 2].Value = this.Curve.Exponent;
      grid.Rows[rowIndex].Cells[this.owner.FixedColumnCount + 3].Value = this.Curve.Intercept;
      int num = 0;
      for (int i = 3; i < this.owner.FixedColumnCount; i++) {
         if (num >= this.Values.Count) {
            break;
         }
         grid.Rows[rowIndex].Cells[i].Value = Math.Round(this.Values[num], 3);
         num++;
      }
   }

   /// <summary>
   /// Standard durations that have a stored value use it directly as an intensity, or as the value
   /// times the duration over 60. For example, 40 at 30 minutes becomes 20. Durations with no
   /// stored value take the curve's result times the duration over 60.
   /// </summary>
   internal double[] GetAdjustedValues(IdfCurve curve, bool asIntensity) {
      double[] array = Array.ConvertAll(FormEventDurationAnalysis.DurationMinutes, minutes => (double)minutes);
      int[] array2 = this.MapDurationIndices(curve, array);
      double[] array3 = new double[array2.Length];
      for (int i = 0; i < array2.Length; i++) {
         if (array2[i] < 0) {
            double num = this.Curve.Evaluate(curve.IsHourly, array[i]);
            array3[i] = num * array[i] / 60;
         } else if (asIntensity) {
            array3[i] = this.Values[array2[i]];
         } else {
            array3[i] = this.Values[array2[i]] * array[i] / 60;
         }
      }
      return array3;
   }

   /// <summary>
   /// Durations not found in the owner's index map to -1, which GetAdjustedValues treats as
   /// missing.
   /// </summary>
   private int[] MapDurationIndices(IdfCurve curve, double[] durations) {
      Dictionary<double, int> dictionary = curve.BuildDurationIndex();
      int[] array = new int[durations.Length];
      for (int i = 0; i < durations.Length; i++) {
         if (dictionary.ContainsKey(durations[i])) {
            dictionary.TryGetValue(durations[i], out int num);
            array[i] = num;
         } else {
            array[i] = -1;
         }
      }
      return array;
   }
}

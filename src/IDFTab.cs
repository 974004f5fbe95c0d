using System.Windows.Forms;

namespace PCSWMM
{
  /// <summary>
  /// The IDF tab of the chart: rainfall events of a series rated against an IDF curve.
  /// </summary>
  internal partial class IDFTab : UserControl
  {
    /// <summary>
    /// The IDF curve the events are rated against.
    /// </summary>
    internal IdfCurve Curve { get; set; }

    /// <summary>
    /// The return period of a curve's subset label ("{0} y", maybe followed by " (fitted)"): the
    /// text before the first space, as the curve rows hold it in their first cell.
    /// </summary>
    internal static string GetReturnPeriodText(string label)
    {
      if (string.IsNullOrEmpty(label))
      {
        return label;
      }
      int index = label.IndexOf(' ');
      return index > 0 ? label.Substring(0, index) : label;
    }
  }
}

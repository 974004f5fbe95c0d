/*
 * Wraps one WFS feature as a named, sortable tree item, and writes the feature's title, default
 * SRS and WGS84 bounding box into a rich text box.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

using TatukGIS.NDK;

[DebuggerDisplay("Name = {Name}")]
internal class CoverageNode : INamed, IComparable
{
  private TGIS_WFSFeature feature;

  public string Name => this.feature?.Name;

  internal CoverageNode(TGIS_WFSFeature feature)
  {
    this.feature = feature;
  }

  internal void ShowDetails(Nevron.UI.WinForm.Controls.NRichTextBox textBox)
  {
    textBox.Text = (Localizer2.GetLocalizedString("22") + this.feature.Title + "\r\n" + Localizer2.GetLocalizedString("488") + AppConstants.ColonSeparator() + this.feature.DefaultSRS + "\r\n" + Localizer2.GetLocalizedString("84") + AppConstants.ColonSeparator() + this.feature.WGS84BBox.ToString());
  }

  public int CompareTo(object target)
  {
    CoverageNode other = target as CoverageNode;
    // A null or non-CoverageNode target sorts after this node (-1); names compare with
    // string.Compare, where a null name sorts first.
    return other != null ? string.Compare(this.Name, other.Name) : -1;
  }
}

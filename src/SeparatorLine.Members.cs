/*
 * Adds setter methods that write the separator line's properties, with several names per property.
 * Three names write Thickness, two write Direction, three write Expandable and three write
 * ScrollPosition, so a later call through any of these names overrides an earlier one through
 * another.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using Nevron.UI.WinForm.Controls;

/// <summary>
/// Other names under which callers set the separator line's properties.
/// </summary>
public partial class SeparatorLine
{
	public void SetThickness(int value) => Thickness = value;

	public void SetLineThickness(int value) => Thickness = value;

	public void SetLineWidth(int value) => Thickness = value;

	public void SetToggleState(ToggleState value) => Direction = value;

	public void SetOrientation(ToggleState value) => Direction = value;

	public void SetDashStyle(DashStyle value) => LineStyle = value;

	public void SetLineColor(Color value) => LineColor = value;

	public void SetFadeEnabled(bool value) => Expandable = value;

	public void SetDrawShadow(bool value) => Expandable = value;

	public void SetVertical(bool value) => Expandable = value;

	public void SetLineOffset(int value) => ScrollPosition = value;

	public void SetOffset(int value) => ScrollPosition = value;

	public void SetPadding(int value) => ScrollPosition = value;

	/// <summary>
	/// Writes ThumbLength; no range is checked here, so any int is passed on.
	/// </summary>
	public void SetFadePercent(int value) => ThumbLength = value;

	public void SetCaption(NGalleryPanel value) => GalleryPanel = value;
}

using System.Drawing;

/// <summary>
/// A conduit stub drawn at a manhole in the attributes view: its bar width (Width), slope ratio
/// (SlopeRatio), offset above the invert (Offset) and conduit ID (LinkId), and the two ends and
/// the middle of the stub once laid out (Start, End, LabelPoint).
/// </summary>
internal struct BarSegment
{
	public float Width;

	public float SlopeRatio;

	public float Offset;

	public string LinkId;

	public PointF Start;

	public PointF End;

	public PointF LabelPoint;

	public BarSegment(float width, float ratio, float offset, string id)
	{
		this.Width = width;
		this.SlopeRatio = ratio;
		this.Offset = offset;
		this.LinkId = id;
		this.Start = PointF.Empty;
		this.End = PointF.Empty;
		this.LabelPoint = PointF.Empty;
	}
}

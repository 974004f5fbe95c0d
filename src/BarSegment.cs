using System.Drawing;

/// <summary>
/// A conduit stub drawn at a manhole in the attributes view: its bar width (float_0), slope ratio
/// (float_1), offset above the invert (float_2) and conduit ID (string_0), and the two ends and
/// the middle of the stub once laid out (pointF_0, pointF_1, pointF_2).
/// </summary>
internal struct BarSegment
{
	public float float_0;

	public float float_1;

	public float float_2;

	public string string_0;

	public PointF pointF_0;

	public PointF pointF_1;

	public PointF pointF_2;

	public BarSegment(float width, float ratio, float offset, string id)
	{
		this.float_0 = width;
		this.float_1 = ratio;
		this.float_2 = offset;
		this.string_0 = id;
		this.pointF_0 = PointF.Empty;
		this.pointF_1 = PointF.Empty;
		this.pointF_2 = PointF.Empty;
	}
}

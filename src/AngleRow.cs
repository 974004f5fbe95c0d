/// <summary>One row of the drop table of FormSetDrop: bend angle in degrees (0 to 180, Angle) and its two drop values.</summary>
internal class AngleRow
{
	public double Angle;

	public double Drop;

	public double Loss;
}

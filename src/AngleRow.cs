/// <summary>One row of the drop table of FormSetDrop: bend angle in degrees (0 to 180, double_0) and its two drop values.</summary>
internal class AngleRow
{
	public double double_0;

	public double double_1;

	public double double_2;
}

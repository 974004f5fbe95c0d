/// <summary>
/// Three separately allocated double arrays; a default Matrix3 has all rows null.
/// </summary>
internal struct Matrix3
{
	public double[] Row0;

	public double[] Row1;

	public double[] Row2;
}

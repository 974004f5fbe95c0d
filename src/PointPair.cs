/// <summary>
/// Holds two double values and formats them as "first, second".
/// </summary>
public class PointPair
{
	public double First;

	public double Second;

	public PointPair(double first, double second)
	{
		First = first;
		Second = second;
	}

	public override string ToString()
	{
		return First.ToString() + ", " + Second.ToString();
	}
}

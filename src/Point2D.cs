/// <summary>
/// Mutable double-precision point; its default value is X = 0, Y = 0.
/// </summary>
public struct Point2D
{
	public double X;

	public double Y;
}

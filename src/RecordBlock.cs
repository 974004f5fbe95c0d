/// <summary>
/// Struct of title, count, weight, 64-bit offset and a Point2D array defaulting to null.
/// </summary>
public struct RecordBlock
{
	public string Title;

	public int Count;

	public double Weight;

	public long Offset;

	public Point2D[] Points;
}

/// <summary>
/// Read-only string ID plus MoveTo taking double x and y coordinates.
/// </summary>
internal interface IPositioned
{
	string ID { get; }

	void MoveTo(double x, double y);
}

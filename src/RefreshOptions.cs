/// <summary>
/// How far back a time series refresh reads again: with UseOverlap, OverlapHours (plus two)
/// hours before the last stored value.
/// </summary>
internal class RefreshOptions
{
	internal bool UseOverlap;

	internal double OverlapHours;
}

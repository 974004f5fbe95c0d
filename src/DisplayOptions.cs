/// <summary>
/// The display option of the map that the map settings switch on or off.
/// </summary>
internal class DisplayOptions
{
	internal bool IsEnabled;
}

public partial class RealtimeRunManager
{
	// Tells the user that a real-time run is under way.
	internal void Activate() { ShowHelp(); }
}

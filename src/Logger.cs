/// <summary>
/// Write accepts a message and discards it; nothing is stored.
/// </summary>
public class Logger
{
	internal void Write(string message)
	{
	}
}

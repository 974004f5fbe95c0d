/// <summary>
/// Single-method contract: Flush takes no arguments and returns nothing.
/// </summary>
public interface IFlushable
{
	void Flush();
}

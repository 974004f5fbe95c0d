/// <summary>
/// Single-method command contract: Execute takes no arguments and returns nothing.
/// </summary>
public interface IAction
{
	void Execute();
}

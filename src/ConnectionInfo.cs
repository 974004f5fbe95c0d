/// <summary>
/// Mutable struct grouping connection settings; strings default to null and integers to zero.
/// </summary>
public struct ConnectionInfo
{
	public int Port;

	public string Host;

	public string User;

	public int Timeout;

	public string Database;

	public int Retries;

	public string Driver;
}

/// <summary>
/// Minimal contract for an object exposing a readable and writable string ID.
/// </summary>
internal interface IIdentified
{
	string ID { get; set; }
}

/// <summary>
/// Read-only name contract; implementers expose Name without a setter.
/// </summary>
internal interface INamed
{
	string Name { get; }
}

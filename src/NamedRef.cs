/*
 * Struct combining a name, an integer index and an AreaPart value.
 */
using System;

public struct NamedRef
{
	public string Name;

	public int Index;

	public AreaPart Part;
}

/// <summary>
/// Object type codes of the project model: the value of TObject.ObjType and the index of the
/// object's list in the project's Lists. Nodes and links follow the order of
/// AppConstants.ObjectTypeNames, so ObjType - Junction + 1 gives the display index of a node.
/// </summary>
public static class ObjectType
{
	public const int Subcatch = 3;

	public const int Junction = 4;

	public const int Outfall = 5;

	public const int Divider = 6;

	public const int Storage = 7;

	public const int Conduit = 8;

	public const int Orifice = 10;

	/// <summary>A pump curve: curves are 14 plus their kind's place in FormCurve.CurveKindNames.</summary>
	public const int PumpCurve = 16;

	public const int Pollutant = 26;

	public const int LID = 32;
}

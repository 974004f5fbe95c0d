public partial class NodeElevationData
{
	/// <summary>
	/// Name gets and sets Caption, so a change through either is seen by both.
	/// </summary>
	internal string Name { get { return Caption; } set { Caption = value; } }
}

/// <summary>
/// Other names under which the profile node's parts are reached.
/// </summary>
public partial class NodeElevationData
{
	internal string string_0 { get { return Caption; } set { Caption = value; } }
}

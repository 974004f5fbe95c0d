/*
 * Holds the settings for a line tool and moves them to and from project storage by key. A new
 * instance starts with fixed defaults. Load reads every field through a caller-supplied lookup,
 * and Save writes each field as a text record under the same key. The key strings are what link
 * saved records back to fields, so renaming one means values saved under the old name are no
 * longer read.
 */
using System;

internal class LineToolOptions
{
	private const string StraighteningKey = "Straigtening";

	private const string FlowLinesKey = "Flow Lines";

	private const string SmoothFlowPathKey = "Smooth Flow Path";

	private const string SpaceFactorKey = "Space Factor";

	private const string StraighteningDistanceKey = "Straigtening2";

	private const string OutputToLayerKey = "Output To Layer";

	private const string JoinLinesKey = "Join Lines";

	internal int FlowLines;

	internal int Straightening;

	internal bool SmoothFlowPath;

	internal double SpaceFactor;

	internal int StraighteningDistance;

	internal bool JoinLines;

	internal bool OutputToLayer;

	internal LineToolOptions()
	{
		FlowLines = 4;
		Straightening = 5;
		SmoothFlowPath = true;
		SpaceFactor = 2.0;
		StraighteningDistance = 8;
		OutputToLayer = false;
		JoinLines = false;
	}

	internal void Load(Func<string, string, string> getValue)
	{
		// Each lookup passes the string form of the matching constructor default as its second
		// argument. The converted result is stored without any range check.
		FlowLines = AppHelpers.ToIntOrZero(getValue(FlowLinesKey, "4"));
		Straightening = AppHelpers.ToIntOrZero(getValue(StraighteningKey, "5"));
		SmoothFlowPath = AppHelpers.ToBoolOrFalse(getValue(SmoothFlowPathKey, "true"));
		SpaceFactor = AppHelpers.ParseDoubleOrZero(getValue(SpaceFactorKey, "2"));
		StraighteningDistance = AppHelpers.ToIntOrZero(getValue(StraighteningDistanceKey, "8"));
		OutputToLayer = AppHelpers.ToBoolOrFalse(getValue(OutputToLayerKey, "false"));
		JoinLines = AppHelpers.ToBoolOrFalse(getValue(JoinLinesKey, "false"));
	}

	internal void Save(ProjectFile project, int section)
	{
		// Values are written with ToString, so the bool fields are saved as True or False, and
		// SpaceFactor is written in the current culture's number format.
		project.AddRecord(section, StraighteningKey, Straightening.ToString());
		project.AddRecord(section, FlowLinesKey, FlowLines.ToString());
		project.AddRecord(section, SmoothFlowPathKey, SmoothFlowPath.ToString());
		project.AddRecord(section, SpaceFactorKey, SpaceFactor.ToString());
		project.AddRecord(section, StraighteningDistanceKey, StraighteningDistance.ToString());
		project.AddRecord(section, OutputToLayerKey, OutputToLayer.ToString());
		project.AddRecord(section, JoinLinesKey, JoinLines.ToString());
	}
}

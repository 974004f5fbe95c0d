using System.Collections.Generic;
using PCSWMM;
using PCSWMM.Profile;
using TatukGIS.NDK;

/// <summary>
/// Other names under which callers reach the profile tracer.
/// </summary>
public partial class ProfileTracer
{
	internal void Reset() => ResetState();

	public static float GetIrregularMaxDepth(TProject project, TGIS_Shape shape) => GetShapeTransectDepth(project, shape);
}

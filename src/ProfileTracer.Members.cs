using System.Collections.Generic;
using PCSWMM;
using PCSWMM.Profile;
using TatukGIS.NDK;

/// <summary>
/// Other names under which callers reach the profile tracer.
/// </summary>
public partial class ProfileTracer
{
	public bool method_5(string objectIds, string objectTypes, int parallelMode, string material) => TraceProfile(objectIds, objectTypes, parallelMode, material);

	internal string method_8() => GetMessages();

	internal bool method_9(string profileName, bool isBatch, List<ProfileObject> profileObjects) => LoadFavoriteProfile(profileName, isBatch, profileObjects);

	internal bool method_10(string[] linkIds, bool isBatch, List<ProfileObject> profileObjects, ProfileProperties profileProperties) => LoadLinkIds(linkIds, isBatch, profileObjects, profileProperties);

	internal void Reset() => ResetState();

	internal void method_16(NodeElevationData node, Dictionary<string, ConduitLink> conduitLookup) => AddConnectedConduits(node, conduitLookup);

	internal bool method_19(TGIS_Shape shape, ConduitLink conduit) => LoadConduit(shape, conduit);

	internal bool method_21(TGIS_Shape shape, NodeElevationData node, bool IgnoreDuplicateNameError) => LoadNode(shape, node, IgnoreDuplicateNameError);

	internal void method_24() => PrepareProject();

	internal void method_25() => RebuildOutletSubcatchments();

	public static float smethod_1(TProject project, TGIS_Shape shape) => GetShapeTransectDepth(project, shape);

	public static float GetIrregularMaxDepth(TProject project, TGIS_Shape shape) => GetShapeTransectDepth(project, shape);
}

/*
 * Pairs the start and end vertex of one parcel boundary segment.
 */
using PCSWMM;

internal class SegmentPair
{
	internal Vertex StartVertex;

	internal Vertex EndVertex;

	public SegmentPair(Vertex start, Vertex end)
	{
		StartVertex = start;
		EndVertex = end;
	}
}

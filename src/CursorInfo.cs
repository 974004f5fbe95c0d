/*
 * Internal struct pairing an integer Point position with a float scale factor.
 */
using System.Drawing;
using TatukGIS.NDK;

internal struct CursorInfo
{
	internal Point Position;

	internal float Scale;
}

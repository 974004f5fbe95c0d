/*
 * Holds one shape together with fragments queued for it. AddPending unions each fragment into a
 * single pending shape. Flush unions the pending shape into the held shape, passes the result
 * through the shared topology's FixShape, and copies that geometry into the held shape object.
 * Overlap tests go to ShapeExtensions.TryMergeShapes.
 */
using System.Drawing;
using System.Linq;
using System.Runtime.Versioning;
using System.Windows.Forms;
using TatukGIS.NDK;

internal class ShapePiece
{
	internal ShapePiece(TGIS_Shape source)
	{
		this.shape = source;
		this.pending = null;
	}

	internal bool OverlapsWith(ShapePiece other, out TGIS_Shape merged)
	{
		double num;
		return ShapeExtensions.TryMergeShapes(this.shape, other.shape, out merged, out num, false);
	}

	internal bool TryOverlap(TGIS_Shape other, out double score)
	{
		TGIS_Shape tgis_Shape;
		return ShapeExtensions.TryMergeShapes(this.shape, other, out tgis_Shape, out score, false);
	}

	internal void Flush(FormDebug debugForm)
	{
		// With nothing pending, the shape and debug view are left untouched.
		if (this.pending == null)
		{
			return;
		}
		TGIS_Shape tgis_Shape = this.shape.Union(this.pending, true);
		tgis_Shape = AppHelpers.SharedTopology().FixShape(tgis_Shape, true);
		this.shape.CopyGeometry(tgis_Shape);
		if (debugForm != null)
		{
			debugForm.AddColoredShape(this.shape, Color.Blue);
		}
	}

	internal void AddPending(TGIS_Shape fragment)
	{
		if (this.pending == null)
		{
			this.pending = fragment;
			return;
		}
		this.pending = this.pending.Union(fragment, true);
	}

	private TGIS_Shape shape;

	private TGIS_Shape pending;
}

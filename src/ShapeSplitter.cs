/*
 * Hands the area of one source shape over to neighbouring shapes. The constructor loads each
 * neighbour by uid and wraps it as a ShapePiece, skipping any neighbour that splitArc cuts into
 * more than one part once unioned with the source. Finish splits the source along arcs built where
 * pairs of pieces overlap, then gives each leftover fragment to the piece it overlaps best. Only
 * if every fragment finds a piece are the pieces flushed and the source uid reported through the
 * callback; otherwise done stays false and the unplaced fragments stay in remaining.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.Versioning;
using System.Windows.Forms;
using TatukGIS.NDK;

internal class ShapeSplitter
{
	internal ShapeSplitter(TGIS_Shape sourceShape, TGIS_ShapeArc splitArc, List<long> neighbourUids, FormDebug debug)
	{
		this.uid = sourceShape.Uid;
		this.shape = sourceShape;
		this.debugForm = debug;
		this.layer = sourceShape.Layer;
		this.remaining = new List<TGIS_Shape>();
		this.remaining.Add(sourceShape);
		this.pieces = new List<ShapePiece>();
		for (int i = 0; i < neighbourUids.Count; i++)
		{
			TGIS_Shape tgis_Shape = this.layer.GetShape(neighbourUids[i]);
			tgis_Shape = tgis_Shape.MakeEditable();
			if (!this.IsSplitByArc(splitArc, tgis_Shape))
			{
				this.pieces.Add(new ShapePiece(tgis_Shape));
				if (debug != null)
				{
					debug.AddColoredShape(tgis_Shape, Color.Green);
				}
			}
		}
	}

	private bool IsSplitByArc(TGIS_ShapeArc splitArc, TGIS_Shape neighbour)
	{
		// A null arc never excludes a neighbour.
		if (splitArc == null)
		{
			return false;
		}
		neighbour = neighbour.Union(this.shape, true);
		IList list = AppHelpers.SharedTopology().SplitByArc(neighbour, splitArc);
		return list != null && list.Count > 1;
	}

	internal void Finish(Action<long> onDone)
	{
		this.SplitOverlaps();
		this.AssignRemaining();
		if (this.remaining.Count == 0)
		{
			this.Complete(onDone);
		}
	}

	private void SplitOverlaps()
	{
		// Each unordered pair of pieces is tested once.
		for (int i = 0; i < this.pieces.Count - 1; i++)
		{
			for (int j = i + 1; j < this.pieces.Count; j++)
			{
				TGIS_Shape tgis_Shape;
				if (this.pieces[i].OverlapsWith(this.pieces[j], out tgis_Shape))
				{
					TGIS_ShapeArc tgis_ShapeArc;
					TGIS_Point tgis_Point;
					// When TryBuildArc yields an arc and point from the merged pair and the
					// source, the remaining part nearest that point is split along the arc.
					if (ArcSplitCandidate.TryBuildArc(tgis_Shape, this.shape, out tgis_ShapeArc, out tgis_Point))
					{
						this.SplitAlongArc(tgis_ShapeArc, tgis_Point);
					}
				}
			}
		}
	}

	private void SplitAlongArc(TGIS_ShapeArc arc, TGIS_Point point)
	{
		TGIS_Shape tgis_Shape;
		if (!this.TakeNearestIntersecting(arc, point, out tgis_Shape))
		{
			return;
		}
		// The split shape was already taken out of remaining, so only the parts kept below go back
		// in, or the whole shape when the split yields no parts.
		IList list = AppHelpers.SharedTopology().SplitByArc(tgis_Shape, arc, true);
		if (list == null || list.Count == 0)
		{
			this.remaining.Add(tgis_Shape);
			return;
		}
		List<TGIS_Shape> list2 = new List<TGIS_Shape>();
		List<TGIS_Shape> list3 = new List<TGIS_Shape>();
		foreach (object obj in list)
		{
			TGIS_Shape tgis_Shape2 = obj as TGIS_Shape;
			// Parts with an area below Tolerance are dropped.
			if (tgis_Shape2 != null && !(tgis_Shape2.Area() < Tolerance))
			{
				// Parts that touch a piece become targets. The rest are merged into those targets
				// or added to them.
				if (this.OverlapsAnyPiece(tgis_Shape2))
				{
					list3.Add(tgis_Shape2);
				}
				else
				{
					list2.Add(tgis_Shape2);
				}
			}
		}
		this.MergeFragments(list3, list2);
		this.remaining.AddRange(list3);
	}

	private bool OverlapsAnyPiece(TGIS_Shape candidate)
	{
		for (int i = 0; i < this.pieces.Count; i++)
		{
			double num;
			if (this.pieces[i].TryOverlap(candidate, out num))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Each fragment is unioned into the first target that TryMergeShapes accepts and is then
	/// cleared. An unmatched fragment is appended to targets, so later fragments can merge with it.
	/// With no fragments, targets is unchanged.
	/// </summary>
	private void MergeFragments(List<TGIS_Shape> targets, List<TGIS_Shape> fragments)
	{
		if (fragments.Count == 0)
		{
			return;
		}
		for (int i = 0; i < fragments.Count; i++)
		{
			for (int num = 0; num < targets.Count; num++)
			{
				TGIS_Shape tgis_Shape;
				double num2;
				if (ShapeExtensions.TryMergeShapes(fragments[i], targets[num], out tgis_Shape, out num2, false))
				{
					targets[num] = targets[num].Union(fragments[i]);
					fragments[i] = null;
					break;
				}
			}
			if (fragments[i] != null)
			{
				targets.Add(fragments[i]);
			}
		}
	}

	private bool TakeNearestIntersecting(TGIS_ShapeArc arc, TGIS_Point point, out TGIS_Shape nearest)
	{
		int i = -1;
		// The best distance starts at the arc's length, so only shapes that intersect the arc and
		// lie closer to the point than that qualify. The nearest one is removed from remaining and
		// returned.
		double num = ((TGIS_Shape)arc).Length();
		nearest = null;
		for (int j = 0; j < this.remaining.Count; j++)
		{
			TGIS_Shape tgis_Shape = this.remaining[j].Intersection(arc, true);
			if (tgis_Shape != null)
			{
				double num2 = tgis_Shape.Distance(point, num);
				if (num2 < num)
				{
					i = j;
					num = num2;
				}
			}
		}
		if (i >= 0)
		{
			nearest = this.remaining[i];
			this.remaining.RemoveAt(i);
			return true;
		}
		return false;
	}

	private void AssignRemaining()
	{
		// Takes fragments from the front. The first fragment no piece accepts ends the loop and
		// stays in remaining, so Finish then skips Complete.
		while (this.remaining.Count > 0)
		{
			TGIS_Shape tgis_Shape = this.remaining[0];
			if (!this.AssignToBestPiece(tgis_Shape))
			{
				if (this.debugForm != null)
				{
					this.debugForm.AddColoredShape(tgis_Shape, Color.Yellow);
				}
				return;
			}
			this.remaining.RemoveAt(0);
		}
	}

	/// <summary>
	/// Picks the piece with the highest score. A score of zero or less never counts, and on a tie
	/// the earlier piece is kept.
	/// </summary>
	private bool AssignToBestPiece(TGIS_Shape fragment)
	{
		double num = 0.0;
		int num2 = -1;
		for (int i = 0; i < this.pieces.Count; i++)
		{
			double num3;
			if (this.pieces[i].TryOverlap(fragment, out num3) && num3 > num)
			{
				num = num3;
				num2 = i;
			}
		}
		if (num2 >= 0)
		{
			this.pieces[num2].AddPending(fragment);
			return true;
		}
		return false;
	}

	private void Complete(Action<long> onDone)
	{
		// Pieces are flushed before onDone, so their geometry is final when the callback runs.
		foreach (ShapePiece piece in this.pieces)
		{
			piece.Flush(this.debugForm);
		}
		onDone.Invoke(this.uid);
		this.SetDone(true);
	}

	internal bool GetDone()
	{
		return this.done;
	}

	private void SetDone(bool value)
	{
		this.done = value;
	}

	/// <summary>
	/// Minimum area a split part must have to be kept.
	/// </summary>
	internal const double Tolerance = 0.0001;

	private FormDebug debugForm;

	private TGIS_LayerVector layer;

	private long uid;

	private TGIS_Shape shape;

	private List<ShapePiece> pieces;

	private List<TGIS_Shape> remaining;

	private bool done;
}

/*
 * Holds one section of a drawn profile: its base and top polylines, plus the limits and value used
 * for a node. It computes the section's capped and floored value for a time step. It builds a fill
 * outline between this section's origin and the next section's target point. It also appends its
 * point arrays to shared lists or mirrors them horizontally.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

public partial class ProfileSection
{
	public int ItemIndex;

	public int LinkIndex;

	public float OriginX;

	public float Width;

	public float MaxValue;

	public float TargetY;

	public float OriginY;

	public float LimitA;

	public float LimitB;

	public float Height;

	public float MinA;

	public float MinB;

	public float MinOffset;

	public float MaxOffset;

	public float Spacing;

	public double Distance;

	public double Length;

	public double Slope;

	public PointF[] BasePoints;

	public PointF[] TopPoints;

	public PointF[] IntersectionPoints;

	public float PreviousValue;

	public float Value;

	public bool IsBelowMax()
	{
		return Value < MaxValue;
	}

	internal void AppendBasePoints(List<PointF> target)
	{
		AppendPoints(BasePoints, target);
	}

	internal void AppendTopPoints(List<PointF> target)
	{
		AppendPoints(TopPoints, target);
	}

	/// <summary>
	/// The first point is skipped when it equals the target's last point, so consecutive sections
	/// join without a duplicate vertex.
	/// </summary>
	private void AppendPoints(PointF[] points, List<PointF> target)
	{
		if (points == null || points.Length < 1)
		{
			return;
		}
		int start = 0;
		if (target.Count > 0)
		{
			PointF lastPoint = target[target.Count - 1];
			if (lastPoint.X == points[0].X && lastPoint.Y == points[0].Y)
			{
				start = 1;
			}
		}
		while (start < points.Length)
		{
			target.Add(points[start]);
			start++;
		}
	}

	internal bool IsLinkedValid(List<ConduitLink> links)
	{
		int index = LinkIndex;
		if (0 <= index && index < links.Count && links[index].vmethod_0() && TopPoints != null)
		{
			return true;
		}
		return false;
	}

	internal bool IsIndexValid(List<NodeElevationData> nodes)
	{
		int index = ItemIndex;
		return 0 <= index && index < nodes.Count && nodes[index].IsLabelHidden();
	}

	/// <summary>
	/// The result is the section's own Value, the node's depth or flow at timeIndex when the node
	/// has series data, or MaxValue otherwise. Unless the node's IsLabelHidden is true, the result
	/// is then capped at LimitA or LimitB; for example, 3.2 with LimitA 2.5 gives 2.5.
	/// </summary>
	internal float ComputeValue(List<NodeElevationData> nodes, int timeIndex, bool useLimitA, bool useFlows, bool useOwnValue)
	{
		NodeElevationData node = nodes[ItemIndex];
		float result;
		if (useOwnValue)
		{
			result = Value;
		}
		else
		{
			float[] array = ((!useFlows) ? node.Depths : node.Flows);
			if (node.Depths != null && node.HasSeries)
			{
				result = array[timeIndex];
			}
			else
			{
				result = MaxValue;
			}
		}
		if (node.IsLabelHidden())
		{
			return result;
		}
		if (useLimitA)
		{
			if (result > LimitA)
			{
				result = LimitA;
			}
		}
		else if (result > LimitB)
		{
			result = LimitB;
		}
		return result;
	}

	/// <summary>
	/// ItemIndex must be a valid index into nodes. After the upper cap, the value is raised to MinA
	/// or MinB; for example, 0.1 with MinB 0.3 gives 0.3.
	/// </summary>
	internal float ComputeClampedValue(List<NodeElevationData> nodes, int timeIndex, bool useLimitA, bool useFlows)
	{
		float value = ComputeValue(nodes, timeIndex, useLimitA, useFlows, useOwnValue: false);
		if (nodes[ItemIndex].IsLabelHidden())
		{
			return value;
		}
		if (useLimitA)
		{
			if (value < MinA)
			{
				value = MinA;
			}
		}
		else if (value < MinB)
		{
			value = MinB;
		}
		return value;
	}

	/// <summary>
	/// Follows the straight line from (OriginX, OriginY) to the next section's (OriginX, TargetY),
	/// and takes the base point instead wherever its Y is greater. Example: on a line from (0,10)
	/// to (100,30), a base point at (50,25) beats the line value of 20 and keeps 25.
	/// IntersectionPoints stays null unless some base point won and at least three points result;
	/// an exception also leaves it null.
	/// </summary>
	internal void ComputeFillRegion(ProfileSection next)
	{
		List<PointF> list = new List<PointF>();
		bool flag = false;
		ProfileSection current = this;
		double tolerance = 0.01;
		PointF[] array = current.BasePoints;
		IntersectionPoints = null;
		if (array == null)
		{
			return;
		}
		try
		{
			float slope = (next.TargetY - current.OriginY) / (next.OriginX - current.OriginX);
			PointF item;
			// An end base point replaces the line's end point only if it is within 0.01 in X and
			// has a greater Y.
			if (Math.Abs(array[0].X - current.OriginX) < tolerance && array[0].Y > current.OriginY)
			{
				item = new PointF(current.OriginX, array[0].Y);
				flag = true;
			}
			else
			{
				item = new PointF(current.OriginX, current.OriginY);
			}
			list.Add(item);
			for (int i = 1; i < array.Length - 1; i++)
			{
				// Only interior base points strictly between the two origins' X values are used.
				if (array[i].X > current.OriginX && array[i].X < next.OriginX)
				{
					float lineY = slope * (array[i].X - current.OriginX) + current.OriginY;
					if (array[i].Y > lineY)
					{
						item = new PointF(array[i].X, array[i].Y);
						flag = true;
					}
					else
					{
						item = new PointF(array[i].X, lineY);
					}
					list.Add(item);
				}
			}
			int last = array.Length - 1;
			item = array[last];
			if (Math.Abs(item.X - next.OriginX) < tolerance && item.Y > next.TargetY)
			{
				item = new PointF(next.OriginX, item.Y);
				flag = true;
			}
			else
			{
				item = new PointF(next.OriginX, next.TargetY);
			}
			list.Add(item);
			if (flag && list.Count > 2)
			{
				IntersectionPoints = list.ToArray();
			}
		}
		catch
		{
		}
	}

	internal void DrawBase(Graphics graphics, Pen pen)
	{
		// DrawLines needs at least two points.
		if (BasePoints != null && BasePoints.Length > 1)
		{
			graphics.DrawLines(pen, BasePoints);
		}
	}

	internal void OffsetBasePoints(float offset)
	{
		BasePoints = MirrorPoints(BasePoints, offset);
	}

	internal void OffsetTopPoints(float offset)
	{
		TopPoints = MirrorPoints(TopPoints, offset);
	}

	/// <summary>
	/// Reflects each X about the last point as offset + lastX - X, writing into the input array,
	/// and then reverses the order. Example: offset 0 and X values 0, 4, 10 give 10, 6, 0, which
	/// after reversing become 0, 6, 10.
	/// </summary>
	private PointF[] MirrorPoints(PointF[] points, float offset)
	{
		if (points != null && points.Length >= 1)
		{
			List<PointF> list = new List<PointF>();
			float x = points[points.Length - 1].X;
			for (int i = 0; i < points.Length; i++)
			{
				points[i].X = offset + x - points[i].X;
				list.Add(points[i]);
			}
			list.Reverse();
			return list.ToArray();
		}
		return points;
	}
}

/*
 * Builds one connected polyline across consecutive profile sections and draws it with the shared
 * linePen. Wide nodes are widened by half of Host.axisMax on each side. Vertical steps join each
 * section's Value to its computed start and end values. The nested classes and structs carry the
 * Graphics, pen, layer or point list that line callbacks use.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using TatukGIS.NDK;

using System.Runtime.InteropServices;

public partial class ProfileRenderer {
	private void DrawEdges(bool useOwnValue, ref DrawContext context) {
		// With axisMax 10, halfWidth is 5, so a wide node at OriginX 100 spans 95 to 105.
		float halfWidth = Host.axisMax / 2f;
		int i = 0;
		ProfileSection section;
		ProfileSection nextSection = null;
		NodeElevationData nextNode = null;
		PointF startPoint;
		PointF endPoint;
		float x;
		float top;
		List<PointF> points = new List<PointF>();
		for (; i < PointCount - 1; i++) {
			section = gclass91_0[i];
			nextSection = gclass91_0[i + 1];
			NodeElevationData node = Nodes[section.ItemIndex];
			nextNode = Nodes[nextSection.ItemIndex];
			float startValue = section.ComputeValue(Nodes, context.Level, false, false, useOwnValue);
			x = section.OriginX;
			top = section.Value;
			if (node.CanAdjustElevation(GetProfile().ShowWideNodes)) {
				points.Add(new PointF(x - halfWidth, top));
				points.Add(new PointF(x + halfWidth, top));
				x += halfWidth;
			}
			// A start value below the section's Value gets a vertical step down from Value;
			// otherwise it is clamped to Value, so the line leaves from the section itself.
			if (startValue < top) {
				points.Add(new PointF(x, top));
			} else {
				startValue = top;
			}
			startPoint = new PointF(x, startValue);
			points.Add(startPoint);
			float nextX = nextSection.OriginX;
			if (nextNode.CanAdjustElevation(GetProfile().ShowWideNodes)) {
				nextX -= halfWidth;
			}
			float endValue = nextSection.ComputeValue(Nodes, context.Level, true, false, useOwnValue);
			endPoint = new PointF(nextX, endValue);
			// Linked sections get their points from AppendSegmentPoints. Otherwise the line either
			// runs straight to the next Value or reaches endValue first and then steps to Value.
			if (section.IsLinkedValid(Conduits)) {
				AppendSegmentPoints(points, i, startPoint, endPoint);
			} else if (endValue > nextSection.Value) {
				points.Add(new PointF(nextX, nextSection.Value));
			} else {
				points.Add(endPoint);
				points.Add(new PointF(nextX, nextSection.Value));
			}
		}
		// After the loop, i is PointCount - 1, the last section, and its right half is closed
		// here. With fewer than two sections the loop never runs and nextNode stays null.
		if (nextNode != null && nextNode.CanAdjustElevation(GetProfile().ShowWideNodes)) {
			x = gclass91_0[i].OriginX;
			top = gclass91_0[i].Value;
			points.Add(new PointF(x + halfWidth, top));
		}
		if (points.Count > 1) {
			context.Graphics.DrawLines(linePen, points.ToArray());
		}
	}

	private sealed class LineDrawer {
		public Graphics Graphics;

		public Pen Pen;

		internal void DrawLine(PointF start, PointF end) {
			Graphics.DrawLine(Pen, start, end);
		}
	}

	private sealed class PlainLineDrawer {
		public Graphics Graphics;

		internal void DrawPlainLine(PointF start, PointF end) {
			Graphics.DrawLine(ProfileRenderer.linePen, start, end);
		}
	}

	private sealed class DrawState {
		public List<TGIS_Point> Points;

		public ProfileRenderer Renderer;

		public TGIS_LayerVector Layer;

		internal void DrawHGLLine(PointF start, PointF end) {
			// The Points list is reused, so each call clears it and passes exactly two points.
			Points.Clear();
			Points.Add(new TGIS_Point(start.X, start.Y));
			Points.Add(new TGIS_Point(end.X, end.Y));
			if (Renderer.GetProfile().UseHGLThickLine) {
				Renderer.DrawPolyline(Layer, Points, Color.Blue, -2, TGIS_PenStyle.Solid, Localizer2.GetLocalizedString("5978"));
				return;
			}
			Renderer.DrawPolyline(Layer, Points, Color.Blue, -1, TGIS_PenStyle.Solid, Localizer2.GetLocalizedString("5978"));
		}
	}

	[StructLayout(LayoutKind.Auto)]
	private struct PathState {
		public ProfileRenderer Owner;

		public List<PointF> Points;
	}
	[StructLayout(LayoutKind.Auto)]
	private struct CurveRequest {
		public ProfileRenderer Owner;

		public int Index;

		public bool Reverse;

		public List<PointF> Points;
	}
	[StructLayout(LayoutKind.Auto)]
	private struct DrawContext {
		public ProfileRenderer Owner;

		public int Level;

		public Graphics Graphics;
	}
}

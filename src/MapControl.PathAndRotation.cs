/*
 * Lets the user lay a chain of network links along a path drawn on the map, and rotate or
 * reposition a selection. BeginPathEdit starts from a named node and walks upstream and downstream
 * through unbranched links. It builds one drag handle per node and stores the design lengths in
 * editState. UpdatePathHandles snaps the cursor onto the loaded path and spreads the handles along
 * it in proportion to those lengths. FinishPathEdit commits only once every handle is snapped. For
 * rotation, the code draws a centre and an arm handle, saves the arm's screen position, and the
 * mouse handlers hit-test against it to move the centre or turn the angle.
 */
using PCSWMM.Properties;
using Nevron.UI.WinForm.Controls;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using TatukGIS.NDK;
using TatukGIS.NDK.WinForms;

public partial class MapControl : UserControl, ITabHost, IListHost, IFavoriteStore, IMessageFilter, IGraphicsPainter, INamedLayer
{
	/// <summary>
	/// Returns the point of path closest to point, testing each segment in turn. The foot of the
	/// perpendicular is found from distances alone: along = (toStart² + L² − toEnd²) / 2L is its
	/// distance from the segment start. Before the start, the start vertex wins (position 0); past
	/// the end, the end vertex wins (position 2); otherwise the projected point wins (position 1).
	/// E.g. segment (0,0)-(10,0) and point (4,3): toStart 5, toEnd √45, along (25+100−45)/20 = 4,
	/// giving (4,0) at distance 3. A null path returns point unchanged with distance
	/// double.MaxValue.
	/// </summary>
	private TGIS_Point FindNearestPointOnPath(TGIS_Point[] path, TGIS_Point point, out int nextIndex, out int segmentIndex, out double distance, out int position)
	{
		position = 0;
		segmentIndex = 0;
		nextIndex = 0;
		distance = double.MaxValue;
		if (path == null)
		{
			return point;
		}
		// A one-vertex path never enters the loop, so path[0] comes back with distance still
		// double.MaxValue. A zero-length segment makes along 0/0 = NaN, which fails every
		// comparison, so it is never chosen.
		TGIS_Point nearest = path[0];
		for (int i = 1; i < path.Length; i++)
		{
			double segmentLength = TGIS_Utils.GisPoint2Point(path[i - 1], path[i]);
			double toEnd = TGIS_Utils.GisPoint2Point(path[i], point);
			double toStart = TGIS_Utils.GisPoint2Point(path[i - 1], point);
			double along = (toStart * toStart + segmentLength * segmentLength - toEnd * toEnd) / (2.0 * segmentLength);
			if (along < 0.0)
			{
				along = toStart;
				if (along < distance)
				{
					// For a start-vertex hit, segmentIndex is that vertex's own index (i − 1).
					nextIndex = i;
					segmentIndex = i - 1;
					nearest.X = path[i - 1].X;
					nearest.Y = path[i - 1].Y;
					distance = along;
					position = 0;
				}
			}
			else if (along > segmentLength)
			{
				along = toEnd;
				if (along < distance)
				{
					// nextIndex points past the matched vertex, except at the final vertex, where
					// it stays on it.
					if (i < path.Length - 1)
					{
						nextIndex = i + 1;
					}
					else
					{
						nextIndex = i;
					}
					segmentIndex = i;
					nearest.X = path[i].X;
					nearest.Y = path[i].Y;
					distance = along;
					position = 2;
				}
			}
			else
			{
				TGIS_Point projected = default(TGIS_Point);
				projected.X = path[i - 1].X + (path[i].X - path[i - 1].X) * along / segmentLength;
				projected.Y = path[i - 1].Y + (path[i].Y - path[i - 1].Y) * along / segmentLength;
				along = TGIS_Utils.GisPoint2Point(projected, point);
				if (along < distance)
				{
					// For an interior hit, segmentIndex is the segment's end vertex;
					// UpdatePathHandles relies on this when it measures from vertex segmentIndex −
					// 1.
					nextIndex = i;
					segmentIndex = i;
					nearest.X = projected.X;
					nearest.Y = projected.Y;
					distance = along;
					position = 1;
				}
			}
		}
		return nearest;
	}

	/// <summary>
	/// Snaps the handles to the final cursor position and refuses to commit, with a message, while
	/// any handle is unsnapped. After a successful CommitPath, the target shape's GeoRef field is
	/// set to FooterLabel, the marker BeginPathEdit checks before re-editing and stops its walk at.
	/// The status refresh runs whether or not the commit succeeded.
	/// </summary>
	internal bool FinishPathEdit(TGIS_Point point)
	{
		UpdatePathHandles(point);
		for (int i = 0; i < dragHandles.Count; i++)
		{
			if (!dragHandles[i].IsSnapped)
			{
				FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("2370"), MessageBoxIcon.Hand);
				return false;
			}
		}
		bool committed = CommitPath();
		if (committed)
		{
			mainForm.SetShapeAttribute(editState.TargetShape, "GeoRef", AppConstants.FooterLabel, false, null, false);
			mainForm.RefreshAttributesAsync();
		}
		mainForm.RefreshStatusSafe(true);
		return committed;
	}

	/// <summary>
	/// Builds the chain around the node named by the target shape and returns true only when at
	/// least one link was found. Nodes and links are gathered upstream first (inserted at the
	/// front), then downstream (appended). Both lists therefore run from the Node1 end of the chain
	/// to the Node2 end, and links[i] joins nodes[i] to nodes[i+1]. A failed lookup shows a
	/// not-found message and returns false; exceptions go to the error dialog and also give false.
	/// </summary>
	private bool BeginPathEdit()
	{
		List<PCSWMM.TBaseNode> nodes = new List<PCSWMM.TBaseNode>();
		List<PCSWMM.TLink> links = new List<PCSWMM.TLink>();
		PCSWMM.TBaseProject project = mainForm.GetActiveProject();
		try
		{
			// A target already marked with FooterLabel asks for confirmation. Any answer but
			// button 1 abandons the edit; otherwise the marker is replaced by NoteLabel before the
			// walk.
			if (AppHelpers.EqualsIgnoreCaseTrimmed(AppHelpers.GetShapeFieldString(editState.TargetShape, "GeoRef"), AppConstants.FooterLabel))
			{
				TaskDialog dialog = new TaskDialog(mainForm);
				dialog.AddButtonWithDetail(1, Resources.greenCheckMark48, Localizer2.GetLocalizedString("2165"), Localizer2.GetLocalizedString("2371"));
				dialog.AddButtonWithDetail(2, Resources.cancel48, Localizer2.GetLocalizedString("32"), Localizer2.GetLocalizedString("2372"));
				dialog.ConfigureDialogWithDetails(Localizer2.GetLocalizedString("2165"), Localizer2.GetLocalizedString("2373"), null, default(TaskDialogButtons), 2);
				int result = dialog.ShowDialog();
				if (result != 1)
				{
					return false;
				}
				editState.TargetShape.SetField("GeoRef", AppConstants.NoteLabel);
				mainForm.RefreshAttributesAsync();
			}
			dragHandles.Clear();
			mainForm.gclass34_0.PrepareProject();
			string name = AppHelpers.GetShapeFieldString(editState.TargetShape, "Name");
			// A missing active project is reported the same way as a missing node.
			PCSWMM.TBaseNode node = project?.FindNodeInAnyList(name);
			if (node == null)
			{
				FormMessage.ShowTextWithIcon(ChartFieldWriter.GetNotFoundMessage(8, name, string.Empty), MessageBoxIcon.Hand);
				return false;
			}
			PCSWMM.TLink link;
			TGIS_Shape shape;
			// Upstream walk. It stops at a node whose shape carries the FooterLabel marker, where
			// FindSingleLink finds no unique upstream link, or where the next node is already
			// listed, which prevents endless loops.
			while (true)
			{
				nodes.Insert(0, node);
				shape = node.GetShape();
				if (shape == null)
				{
					FormMessage.ShowTextWithIcon(ChartFieldWriter.GetNotFoundMessage(8, node.ID, string.Empty), MessageBoxIcon.Hand);
					return false;
				}
				if (AppHelpers.EqualsIgnoreCaseTrimmed(AppHelpers.GetShapeFieldString(shape, "GeoRef"), AppConstants.FooterLabel))
				{
					break;
				}
				FindSingleLink(node, false, out link);
				if (link == null)
				{
					break;
				}
				if (nodes.Exists(n => AppHelpers.EqualsIgnoreCaseTrimmed(n.ID, link.Node1)))
				{
					break;
				}
				links.Insert(0, link);
				node = project.FindNodeInAnyList(link.Node1);
				if (node == null)
				{
					FormMessage.ShowTextWithIcon(ChartFieldWriter.GetNotFoundMessage(8, link.Node1, string.Empty), MessageBoxIcon.Hand);
					return false;
				}
			}
			// upstreamCount is the number of links above the starting node, which is also that
			// node's index in nodes and later in dragHandles.
			int upstreamCount = links.Count;
			// The starting node is now the last entry, so the downstream walk continues from it.
			node = nodes[nodes.Count - 1];
			while (true)
			{
				FindSingleLink(node, true, out link);
				if (link == null)
				{
					break;
				}
				if (nodes.Exists(n => AppHelpers.EqualsIgnoreCaseTrimmed(n.ID, link.Node2)))
				{
					break;
				}
				links.Add(link);
				node = project.FindNodeInAnyList(link.Node2);
				if (node == null)
				{
					FormMessage.ShowTextWithIcon(ChartFieldWriter.GetNotFoundMessage(8, link.Node2, string.Empty), MessageBoxIcon.Hand);
					return false;
				}
				nodes.Add(node);
				shape = node.GetShape();
				if (shape == null)
				{
					FormMessage.ShowTextWithIcon(ChartFieldWriter.GetNotFoundMessage(8, node.ID, string.Empty), MessageBoxIcon.Hand);
					return false;
				}
				if (AppHelpers.EqualsIgnoreCaseTrimmed(AppHelpers.GetShapeFieldString(shape, "GeoRef"), AppConstants.FooterLabel))
				{
					break;
				}
			}
			// One handle per link is created at its upstream node, carrying the link's Length
			// field as Distance, and all link shapes are merged into pathShape. Angle receives the
			// length above the starting node and Scale the total. With lengths 100 and 50 above
			// and 30 below: upstreamCount 2, Angle 150, Scale 180.
			if (links.Count != 0 && links.Count == nodes.Count - 1)
			{
				node = nodes[0];
				double totalLength = 0.0;
				TGIS_Shape pathShape = null;
				editState.Angle = 0.0;
				editState.PartIndex = upstreamCount;
				EditTarget target;
				for (int i = 0; i < links.Count; i++)
				{
					// Recorded before link i is added, so Angle sums only the links upstream of
					// the starting node.
					if (i == upstreamCount)
					{
						editState.Angle = totalLength;
					}
					shape = node.GetShape();
					link = links[i];
					target = new EditTarget(node.ID)
					{
						StartPoint = shape.GetPoint(0, 0)
					};
					if (shape.ShapeType == TGIS_ShapeType.Point)
					{
						target.StartPoint = shape.Centroid();
					}
					shape = link?.GetLinkShape();
					if (pathShape == null)
					{
						pathShape = shape.MakeEditable();
					}
					else
					{
						pathShape = pathShape.Union(shape.MakeEditable(), true);
					}
					target.Description = link.ID;
					target.Distance = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(shape, "Length"));
					dragHandles.Add(target);
					node = nodes[i + 1];
					totalLength += target.Distance;
				}
				// When the starting node is last, the loop never reached i == upstreamCount, so
				// the full length is assigned here.
				if (upstreamCount == links.Count)
				{
					editState.Angle = totalLength;
				}
				editState.Scale = totalLength;
				shape = mainForm.gclass27_0.method_61(node.ID);
				if (shape.ShapeType == TGIS_ShapeType.Point)
				{
					editState.SecondPoint = shape.Centroid();
				}
				else
				{
					editState.SecondPoint = shape.GetPoint(0, 0);
				}
				// A closing handle for the last node gives one handle per node, so PartIndex
				// (upstreamCount) indexes the starting node's handle.
				target = new EditTarget(node.ID)
				{
					StartPoint = editState.SecondPoint
				};
				dragHandles.Add(target);
				editState.FirstPoint = dragHandles[0].StartPoint;
				dragHandles[editState.PartIndex].IsDirty = true;
				LoadPointsFromShape(pathShape);
				editState.TargetUid = 88L;
				return true;
			}
			// Only a lone node gets a message here: one text for a node with no links at all,
			// another for a node whose links do not form a single chain.
			if (nodes.Count == 1)
			{
				if (node.Links.Count == 0)
				{
					FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("6896") + AppConstants.ColonSeparator() + node.ID, MessageBoxIcon.Hand);
				}
				else
				{
					FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("2374"), MessageBoxIcon.Hand);
				}
			}
			return false;
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		return false;
	}

	/// <summary>
	/// Finds the one link leaving node in the requested direction, or null where the chain
	/// branches. With downstream true, links ending at node form the opposite side. Several are
	/// accepted if they all start at the same node, but a second distinct neighbour yields null.
	/// Links starting at node are candidates and must all end at the same node. When a parallel
	/// candidate appears and the one held passes TryGetLinkInfo, the newer candidate replaces it.
	/// Upstream mirrors this with Node1 and Node2 swapped. Links touching neither end are ignored.
	/// </summary>
	private void FindSingleLink(PCSWMM.TBaseNode node, bool downstream, out PCSWMM.TLink link)
	{
		link = null;
		PCSWMM.TLink oppositeLink = null;
		for (int i = 0; i < node.Links.Count; i++)
		{
			PCSWMM.TLink candidate = node.Links[i];
			if (downstream)
			{
				if (AppHelpers.EqualsIgnoreCaseTrimmed(candidate.Node2, node.ID))
				{
					if (oppositeLink == null)
					{
						oppositeLink = candidate;
						continue;
					}
					if (AppHelpers.EqualsIgnoreCaseTrimmed(candidate.Node1, oppositeLink.Node1))
					{
						continue;
					}
					link = null;
					return;
				}
				if (!AppHelpers.EqualsIgnoreCaseTrimmed(candidate.Node1, node.ID))
				{
					continue;
				}
			}
			else
			{
				if (AppHelpers.EqualsIgnoreCaseTrimmed(candidate.Node1, node.ID))
				{
					if (oppositeLink == null)
					{
						oppositeLink = candidate;
						continue;
					}
					if (AppHelpers.EqualsIgnoreCaseTrimmed(candidate.Node2, oppositeLink.Node2))
					{
						continue;
					}
					link = null;
					return;
				}
				if (!AppHelpers.EqualsIgnoreCaseTrimmed(candidate.Node2, node.ID))
				{
					continue;
				}
			}
			if (link == null)
			{
				link = candidate;
				continue;
			}
			bool sameEnd = downstream
				? AppHelpers.EqualsIgnoreCaseTrimmed(candidate.Node2, link.Node2)
				: AppHelpers.EqualsIgnoreCaseTrimmed(candidate.Node1, link.Node1);
			if (!sameEnd)
			{
				link = null;
				return;
			}
			// TryGetLinkInfo also stores the held link in editState.LinkMap, even though its
			// output is discarded here.
			if (TryGetLinkInfo(link, out var _))
			{
				link = candidate;
			}
		}
	}

	/// <summary>
	/// Succeeds only for a link shape of exactly four vertices whose first and last segments are
	/// equal within the tolerance (1E-05 for map unit kind const_2, 0.01 otherwise). On success it
	/// builds a LinkInfo from the first vertex and the last segment and stores it in LinkMap under
	/// the link ID, replacing any earlier entry. Any exception is swallowed and reported as false.
	/// </summary>
	private bool TryGetLinkInfo(PCSWMM.TLink link, out LinkInfo linkInfo)
	{
		double tolerance = ((mainForm.genum0_0 != FieldCatalog.MapUnitKind.const_2) ? 0.01 : 1E-05);
		linkInfo = null;
		try
		{
			TGIS_Shape shape = link.GetLinkShape();
			shape = shape.MakeEditable();
			if (shape.GetNumPoints() == 4)
			{
				TGIS_Point first = shape.GetPoint(0, 0);
				TGIS_Point start = first;
				TGIS_Point end = shape.GetPoint(0, 1);
				double firstLength = TGIS_Utils.GisPoint2Point(end, start);
				start = shape.GetPoint(0, 2);
				end = shape.GetPoint(0, 3);
				double secondLength = TGIS_Utils.GisPoint2Point(end, start);
				if (Math.Abs(firstLength - secondLength) < tolerance)
				{
					// If the layer CS differs from the viewer CS and the lock level is below
					// Internal, the last two vertices go through the layer CS's FromCS with the
					// viewer CS and the last segment is re-measured. The first vertex is not
					// converted.
					if (!((TGIS_Layer)shape.Layer).CS.Equals(GIS.CS) && shape.LockLevel < TGIS_Lock.Internal)
					{
						start = ((TGIS_Layer)shape.Layer).CS.FromCS(GIS.CS, start);
						end = ((TGIS_Layer)shape.Layer).CS.FromCS(GIS.CS, end);
						secondLength = TGIS_Utils.GisPoint2Point(end, start);
					}
					if (editState.LinkMap.ContainsKey(link.ID))
					{
						editState.LinkMap.Remove(link.ID);
					}
					linkInfo = CreateLinkInfo(first, end, start, link, secondLength);
					editState.LinkMap.Add(link.ID, linkInfo);
					return true;
				}
			}
		}
		catch
		{
		}
		return false;
	}

	/// <summary>
	/// Here end is the link's fourth vertex and start its third. If end lies above first,
	/// IsSelected requires start to be right of end; otherwise start must be left of it. E.g. first
	/// (0,0), start (5,10), end (0,10) gives true.
	/// </summary>
	private LinkInfo CreateLinkInfo(TGIS_Point first, TGIS_Point end, TGIS_Point start, PCSWMM.TLink link, double length)
	{
		LinkInfo info = new LinkInfo
		{
			Link = link,
			Length = length
		};
		if (end.Y > first.Y)
		{
			if (start.X > end.X)
			{
				info.IsSelected = true;
			}
		}
		else if (start.X < end.X)
		{
			info.IsSelected = true;
		}
		return info;
	}

	/// <summary>
	/// Path-editing mouse moves go straight to the general map move handler.
	/// </summary>
	internal void HandlePathMouseMove(TGIS_Point point)
	{
		OnMouseMoveMap(point);
	}

	/// <summary>
	/// Moves every drag handle for a cursor position. The cursor is snapped onto editState.Points,
	/// whose Offsets hold the cumulative distance to each vertex, and the PartIndex handle follows
	/// it. Handles above it are spread over the path before the cursor, and handles below it over
	/// the path after it, each group scaled to fit. The first and last handles are pinned to
	/// ThirdPoint and FourthPoint. Nothing happens while Points or Offsets is null.
	/// </summary>
	private void UpdatePathHandles(TGIS_Point point)
	{
		if (editState.Points == null || editState.Offsets == null)
		{
			return;
		}
		point = FindNearestPointOnPath(editState.Points, point, out var nextIndex, out var segmentIndex, out var _, out var position);
		double offset;
		// Cursor distance along the path: for an interior hit, the offset of the segment's start
		// vertex plus the distance from it; for a vertex hit, that vertex's offset.
		if (position == 1)
		{
			offset = editState.Offsets[segmentIndex - 1];
			offset += TGIS_Utils.GisPoint2Point(editState.Points[segmentIndex - 1], point);
		}
		else
		{
			offset = editState.Offsets[segmentIndex];
		}
		double cursorOffset = offset;
		// With the cursor at the very start there is no room for handles above it, so they are
		// parked at the cursor, unsnapped. Handle 0 is re-pinned just below.
		if (offset == 0.0 && editState.PartIndex > 0)
		{
			for (int i = 0; i <= editState.PartIndex; i++)
			{
				dragHandles[i].EndPoint = point;
				dragHandles[i].IsSnapped = false;
			}
		}
		int last = dragHandles.Count - 1;
		dragHandles[0].EndPoint = editState.ThirdPoint;
		dragHandles[0].IsSnapped = true;
		dragHandles[0].StartIndex = 1;
		dragHandles[last].EndPoint = editState.FourthPoint;
		dragHandles[last].IsSnapped = true;
		// ratio is the design length above divided by the drawn length to the cursor. Each
		// upstream handle sits at its cumulative design distance divided by ratio. E.g. Angle 150
		// (lengths 100 and 50) with the cursor 300 along gives ratio 0.5, so handle 1 lands at 200
		// and handle 2 at 300.
		if (editState.PartIndex > 0 && offset > 0.0)
		{
			double ratio = editState.Angle / offset;
			offset = dragHandles[0].Distance;
			for (int j = 1; j <= editState.PartIndex; j++)
			{
				EditTarget handle = dragHandles[j];
				double distance = offset / ratio;
				PlaceHandleAtDistance(handle, distance);
				offset += handle.Distance;
			}
		}
		EditTarget cursorHandle = dragHandles[editState.PartIndex];
		cursorHandle.EndPoint = point;
		cursorHandle.StartIndex = nextIndex;
		cursorHandle.EndIndex = segmentIndex;
		// Tolerance minus the cursor offset is taken as the drawn length left for the downstream
		// handles.
		double remaining = editState.Tolerance - cursorOffset;
		if (editState.PartIndex >= dragHandles.Count - 1)
		{
			return;
		}
		// A remaining length of exactly zero parks all later handles at the cursor, unsnapped, so
		// FinishPathEdit will refuse to commit.
		if (remaining == 0.0)
		{
			for (int k = editState.PartIndex + 1; k < dragHandles.Count; k++)
			{
				dragHandles[k].EndPoint = point;
				dragHandles[k].IsSnapped = false;
			}
			return;
		}
		// Builds the path from the cursor onward: the cursor, then the following vertices, with
		// offsets rebased to 0. For an interior hit on the segment ending at vertex s, the copy
		// starts at s; for a vertex hit, at s + 1. E.g. 5 vertices and an interior hit with s = 2
		// gives cursor, v2, v3, v4.
		int count = editState.Points.Length - segmentIndex;
		if (position == 1)
		{
			count++;
		}
		TGIS_Point[] remainingPoints = new TGIS_Point[count];
		double[] remainingOffsets = new double[count];
		remainingPoints[0] = point;
		remainingOffsets[0] = 0.0;
		for (int l = 1; l < remainingPoints.Length; l++)
		{
			int index = segmentIndex + l;
			if (position == 1)
			{
				index--;
			}
			remainingOffsets[l] = editState.Offsets[index] - cursorOffset;
			remainingPoints[l].X = editState.Points[index].X;
			remainingPoints[l].Y = editState.Points[index].Y;
		}
		// PlaceHandleAtDistance reads editState.Points and Offsets, so the tail path is swapped in
		// here and restored in finally even if placement throws.
		TGIS_Point[] savedPoints = editState.Points;
		double[] savedOffsets = editState.Offsets;
		try
		{
			editState.Points = remainingPoints;
			editState.Offsets = remainingOffsets;
			// Same proportional placement, using the design length below the starting node (Scale
			// − Angle) against the remaining drawn length.
			double ratio = (editState.Scale - editState.Angle) / remaining;
			int m = editState.PartIndex + 1;
			remaining = dragHandles[m - 1].Distance;
			EditTarget handle;
			for (; m < dragHandles.Count - 1; m++)
			{
				handle = dragHandles[m];
				double distance = remaining / ratio;
				PlaceHandleAtDistance(handle, distance);
				remaining += handle.Distance;
			}
			last = dragHandles.Count - 1;
			handle = dragHandles[last];
			handle.EndPoint = editState.FourthPoint;
			handle.IsSnapped = true;
			handle.StartIndex = (handle.EndIndex = remainingPoints.Length);
			// The tail is shorter by exactly the vertices dropped in front, so adding that
			// difference maps tail indices back to the full path. Tail index 1 becomes s
			// (interior) or s + 1 (vertex), and the last handle's index becomes Points.Length.
			int shift = savedOffsets.Length - remainingOffsets.Length;
			for (m = editState.PartIndex + 1; m < dragHandles.Count; m++)
			{
				handle = dragHandles[m];
				handle.StartIndex += shift;
				handle.EndIndex += shift;
			}
		}
		finally
		{
			editState.Points = savedPoints;
			editState.Offsets = savedOffsets;
		}
	}

	/// <summary>
	/// Puts a handle at a distance along editState.Points by scanning the cumulative Offsets. An
	/// exact vertex match snaps to that vertex, with StartIndex one past it. A distance strictly
	/// between two offsets is interpolated on that segment, with both indices set to its end
	/// vertex. E.g. Offsets 0, 10, 25 and distance 15 fall 5/15 of the way from vertex 1 to 2. A
	/// distance of 0, or beyond the last offset, leaves the handle unsnapped.
	/// </summary>
	private void PlaceHandleAtDistance(EditTarget handle, double distance)
	{
		int index = 1;
		for (; index < editState.Points.Length; index++)
		{
			if (distance == editState.Offsets[index])
			{
				handle.EndPoint = editState.Points[index];
				handle.IsSnapped = true;
				handle.StartIndex = index + 1;
				handle.EndIndex = index;
				break;
			}
			if (distance > editState.Offsets[index - 1] && !(distance >= editState.Offsets[index]))
			{
				distance -= editState.Offsets[index - 1];
				double x = editState.Points[index - 1].X + distance * (editState.Points[index].X - editState.Points[index - 1].X) / (editState.Offsets[index] - editState.Offsets[index - 1]);
				double y = editState.Points[index - 1].Y + distance * (editState.Points[index].Y - editState.Points[index - 1].Y) / (editState.Offsets[index] - editState.Offsets[index - 1]);
				handle.EndPoint = new TGIS_Point(x, y);
				handle.IsSnapped = true;
				handle.StartIndex = index;
				handle.EndIndex = index;
				break;
			}
		}
		if (index >= editState.Points.Length)
		{
			handle.IsSnapped = false;
		}
	}

	/// <summary>
	/// Draws only when the map is unlocked and the reference point is visible. It draws a 16 px
	/// disc at the reference point and an arm a quarter of the smaller viewer dimension long,
	/// turned by editState.Distance about it. Then come a 32 px disc at the arm end, a tick across
	/// the centre, and the outlines of what will be rotated.
	/// </summary>
	private void DrawRotationHandles(System.Drawing.Graphics graphics)
	{
		if (!GIS.IsLocked && TGIS_Utils.GisIsPointInsideExtent(editState.ReferencePoint, GIS.VisibleExtent))
		{
			System.Drawing.Color white = System.Drawing.Color.White;
			white = System.Drawing.Color.FromArgb(200, white.R, white.G, white.B);
			System.Drawing.SolidBrush solidBrush = new System.Drawing.SolidBrush(white);
			System.Drawing.Pen pen = new System.Drawing.Pen(System.Drawing.Color.Black);
			int handleLength = GIS.Width / 4;
			if (handleLength > GIS.Height / 4)
			{
				handleLength = GIS.Height / 4;
			}
			System.Drawing.Point point = GIS.MapToScreen(editState.ReferencePoint);
			System.Drawing.Rectangle rect = new System.Drawing.Rectangle(point.X - 8, point.Y - 8, 16, 16);
			graphics.FillEllipse(solidBrush, rect);
			graphics.DrawEllipse(pen, rect);
			System.Drawing.Point handlePoint = new System.Drawing.Point(point.X + handleLength, point.Y);
			// The arm end is rotated in map coordinates and converted back, then kept in
			// ScreenPoint for HandleRotateMouseDown to hit-test.
			TGIS_Point rotated = GIS.ScreenToMap(handlePoint);
			rotated = ShapeExtensions.RotatePoint(rotated, editState.Distance, editState.ReferencePoint);
			handlePoint = GIS.MapToScreen(rotated);
			// tailPoint continues the arm through the centre to 16 px beyond it on the far side.
			System.Drawing.Point tailPoint = new System.Drawing.Point(handlePoint.X - (handlePoint.X - point.X) * (handleLength + 16) / handleLength, handlePoint.Y - (handlePoint.Y - point.Y) * (handleLength + 16) / handleLength);
			editState.ScreenPoint = handlePoint;
			System.Drawing.Point tipPoint = new System.Drawing.Point(handlePoint.X - (handlePoint.X - tailPoint.X) * 16 / handleLength, handlePoint.Y - (handlePoint.Y - point.Y) * 16 / handleLength);
			graphics.DrawLine(pen, tailPoint, tipPoint);
			rect = new System.Drawing.Rectangle(handlePoint.X - 16, handlePoint.Y - 16, 32, 32);
			graphics.FillEllipse(solidBrush, rect);
			graphics.DrawEllipse(pen, rect);
			// DrawArrowTick makes its own pen and does not use these.
			solidBrush.Dispose();
			pen.Dispose();
			DrawArrowTick(tailPoint, handlePoint, point, graphics);
			// Candidate part outlines take precedence over the selected shapes.
			if (editState.HasCandidates)
			{
				DrawPartOutlines(graphics);
			}
			else
			{
				DrawSelectedShapes(graphics);
			}
		}
	}

	/// <summary>
	/// Draws a dashed outline of each selected shape in TargetLayer, rotated by Distance when
	/// non-zero, reading vertices with part index 0. Point shapes are skipped, and a shape is drawn
	/// only if a vertex lies strictly inside the viewer. A single-vertex result becomes an 8 px
	/// circle. Any exception is written to the console and ends drawing.
	/// </summary>
	private void DrawSelectedShapes(System.Drawing.Graphics graphics)
	{
		System.Drawing.Pen pen = new System.Drawing.Pen(System.Drawing.Color.Black)
		{
			DashStyle = System.Drawing.Drawing2D.DashStyle.Dash
		};
		try
		{
			if (editState.SelectedUids != null)
			{
				for (int i = 0; i < editState.SelectedUids.Count; i++)
				{
					TGIS_Shape shape = editState.TargetLayer.GetShape(editState.SelectedUids[i]);
					shape = shape.MakeEditable();
					if (shape is TGIS_ShapePoint)
					{
						continue;
					}
					int numPoints = shape.GetNumPoints();
					System.Drawing.Point[] array = new System.Drawing.Point[numPoints];
					bool flag = false;
					for (int j = 0; j < numPoints; j++)
					{
						TGIS_Point tGIS_Point = shape.GetPoint(0, j);
						if (editState.Distance != 0.0)
						{
							tGIS_Point = ShapeExtensions.RotatePoint(tGIS_Point, editState.Distance, editState.ReferencePoint);
						}
						array[j] = GIS.MapToScreen(tGIS_Point);
						if (!flag && array[j].X > 0 && array[j].X < GIS.Width && array[j].Y > 0 && array[j].Y < GIS.Height)
						{
							flag = true;
						}
					}
					if (flag)
					{
						if (array.Length == 1)
						{
							System.Drawing.Rectangle rect = new System.Drawing.Rectangle(array[0].X - 4, array[0].Y - 4, 8, 8);
							graphics.DrawEllipse(pen, rect);
							continue;
						}
						System.Drawing.Point point = array[0];
						for (int k = 1; k < numPoints; k++)
						{
							System.Drawing.Point point2 = array[k];
							graphics.DrawLine(pen, point, point2);
							point = point2;
						}
					}
				}
				return;
			}
		}
		catch (System.Exception ex)
		{
			System.Console.Write(ex.ToString());
		}
	}

	/// <summary>
	/// Same dashed, rotated drawing for each list in PartPoints, except that a part needs at least
	/// three points as well as one visible vertex.
	/// </summary>
	private void DrawPartOutlines(System.Drawing.Graphics graphics)
	{
		System.Collections.Generic.List<System.Drawing.Point> list = new System.Collections.Generic.List<System.Drawing.Point>();
		System.Drawing.Pen pen = new System.Drawing.Pen(System.Drawing.Color.Black)
		{
			DashStyle = System.Drawing.Drawing2D.DashStyle.Dash
		};
		if (editState.PartPoints == null || editState.PartPoints.Length == 0)
		{
			return;
		}
		for (int i = 0; i < editState.PartPoints.Length; i++)
		{
			list.Clear();
			bool flag = false;
			for (int j = 0; j < editState.PartPoints[i].Count; j++)
			{
				TGIS_Point p = editState.PartPoints[i][j];
				if (editState.Distance != 0.0)
				{
					p = ShapeExtensions.RotatePoint(p, editState.Distance, editState.ReferencePoint);
				}
				System.Drawing.Point point = GIS.MapToScreen(p);
				if (!flag && point.X > 0 && point.X < GIS.Width && point.Y > 0 && point.Y < GIS.Height)
				{
					flag = true;
				}
				list.Add(point);
			}
			if (!flag || list.Count <= 2)
			{
				continue;
			}
			System.Drawing.Point point2 = list[0];
			for (int k = 1; k < list.Count; k++)
			{
				System.Drawing.Point point3 = list[k];
				graphics.DrawLine(pen, point2, point3);
				point2 = point3;
			}
		}
	}

	/// <summary>
	/// Draws a 32 px line through center perpendicular to the tail-to-head direction. The |dy| and
	/// |dx| of that direction are scaled to 16 px, with signs taken from where head lies relative
	/// to tail. E.g. a horizontal arm gives a vertical tick from center.Y − 16 to center.Y + 16.
	/// Adding 0.5 before truncation rounds the ends.
	/// </summary>
	private void DrawArrowTick(System.Drawing.Point tail, System.Drawing.Point head, System.Drawing.Point center, System.Drawing.Graphics graphics)
	{
		double dx = System.Math.Abs(head.X - tail.X);
		double dy = System.Math.Abs(head.Y - tail.Y);
		double length = System.Math.Sqrt(dx * dx + dy * dy);
		double offsetX = dy * 16.0 / length;
		double offsetY = dx * 16.0 / length;
		double x;
		double y;
		if (head.Y > tail.Y)
		{
			x = (double)center.X + offsetX;
		}
		else
		{
			x = (double)center.X - offsetX;
		}
		if (head.X > tail.X)
		{
			y = (double)center.Y - offsetY;
		}
		else
		{
			y = (double)center.Y + offsetY;
		}
		System.Drawing.Point start = new System.Drawing.Point((int)(x + 0.5), (int)(y + 0.5));
		if (head.Y > tail.Y)
		{
			x = (double)center.X - offsetX;
		}
		else
		{
			x = (double)center.X + offsetX;
		}
		if (head.X > tail.X)
		{
			y = (double)center.Y + offsetY;
		}
		else
		{
			y = (double)center.Y - offsetY;
		}
		System.Drawing.Point end = new System.Drawing.Point((int)(x + 0.5), (int)(y + 0.5));
		System.Drawing.Pen pen = new System.Drawing.Pen(System.Drawing.Color.Black);
		graphics.DrawLine(pen, start, end);
	}

	/// <summary>
	/// A press within 16 px of the reference point starts moving the centre, unless pick-rotate is
	/// checked. A press within 32 px of the saved arm end starts turning. Either switches the
	/// viewer to Edit mode; otherwise the click is handled as an ordinary edit click.
	/// </summary>
	internal void HandleRotateMouseDown(System.Drawing.Point screenPoint, TGIS_Point mapPoint)
	{
		System.Drawing.Point point = GIS.MapToScreen(editState.ReferencePoint);
		editState.IsChanged = !pickRotateCommand.Checked && IsWithinDistance(point, screenPoint, 16.0);
		editState.IsSplit = IsWithinDistance(editState.ScreenPoint, screenPoint, 32.0);
		if (!editState.IsSplit && !editState.IsChanged)
		{
			HandleEditClick(mapPoint);
			return;
		}
		GIS.Mode = TGIS_ViewerMode.Edit;
	}

	/// <summary>
	/// Same hit test for the origin tool against tgis_Point_0 and tgis_Point_1; the second is
	/// ignored while lineSnapCommand is checked.
	/// </summary>
	internal void HandleOriginMouseDown(System.Drawing.Point screenPoint, TGIS_Point mapPoint)
	{
		System.Drawing.Point point = GIS.MapToScreen(tgis_Point_0);
		editState.IsChanged = !pickOriginCommand.Checked && IsWithinDistance(point, screenPoint, 16.0);
		point = GIS.MapToScreen(tgis_Point_1);
		editState.IsSplit = !lineSnapCommand.Checked && IsWithinDistance(point, screenPoint, 32.0);
		if (!editState.IsSplit && !editState.IsChanged)
		{
			HandleEditClick(mapPoint);
			return;
		}
		GIS.Mode = TGIS_ViewerMode.Edit;
	}

	/// <summary>
	/// Rounds to 6 decimals for a geographic viewer CS or map units const_2, to MapDimension.Digits
	/// otherwise, and to 3 with no project. Math.Round throws for digits outside 0–15.
	/// </summary>
	private string FormatCoordinate(double value)
	{
		int digits;
		if (GIS.CS is TGIS_CSGeographicCoordinateSystem)
		{
			digits = 6;
		}
		else if (mainForm.GetProject() != null)
		{
			if (mainForm.GetProject().MapDimension.Units == FieldCatalog.MapUnitKind.const_2)
			{
				digits = 6;
			}
			else
			{
				digits = mainForm.GetProject().MapDimension.Digits;
			}
		}
		else
		{
			digits = 3;
		}
		return Math.Round(value, digits).ToString();
	}

	/// <summary>
	/// When moving the centre, the snapped cursor becomes the reference point, and the X/Y boxes
	/// and map are redrawn with isProcessingMouse raised until finally. When turning, only txtDeg
	/// is updated.
	/// </summary>
	internal void HandleRotateMouseMove(TGIS_Point point)
	{
		if (editState.IsChanged)
		{
			try
			{
				isProcessingMouse = true;
				point = GetSnappedPoint(point, 10);
				editState.ReferencePoint = point;
				((Control)txtX).Text = FormatCoordinate(point.X);
				((Control)txtY).Text = FormatCoordinate(point.Y);
				((Control)txtX).Refresh();
				((Control)txtY).Refresh();
				((Control)GIS).Refresh();
			}
			finally
			{
				isProcessingMouse = false;
			}
		}
		else
		{
			if (!editState.IsSplit)
			{
				return;
			}
			TGIS_Point origin = editState.ReferencePoint;
			// value is minus the sine of the cursor direction, so asin gives the negated angle on
			// the right half. The left half is mirrored around ±180 and the sign flipped, giving
			// the counter-clockwise angle in [−180, 180). E.g. up-left at 45°: asin −45, mirror
			// −135, negation 135.
			double value = System.Math.Sqrt((point.X - origin.X) * (point.X - origin.X) + (point.Y - origin.Y) * (point.Y - origin.Y));
			value = (origin.Y - point.Y) / value;
			double angle = System.Math.Asin(value);
			angle = System.Math.Round(angle * 180.0 / System.Math.PI, 3);
			if (point.X < origin.X)
			{
				angle = ((angle < 0.0) ? (-(180.0 + angle)) : (180.0 - angle));
			}
			angle = 0.0 - angle;
			// Unless Shift alone is held, the angle snaps to the nearest multiple of 45 when
			// within 3 degrees. E.g. 43.5 gives 0.967 + 0.5, truncated to 1, so 45; that is 1.5
			// off and snaps. 40 also rounds to 45 but is 5 off and stays.
			if (Control.ModifierKeys != Keys.Shift)
			{
				value = angle / 45.0;
				value = ((value > 0.0) ? (value + 0.5) : (value - 0.5));
				value = (double)(int)value * 45.0;
				if (System.Math.Abs(value - angle) < 3.0)
				{
					angle = value;
				}
			}
			((Control)txtDeg).Text = angle.ToString();
			((Control)txtDeg).Refresh();
		}
	}

	/// <summary>
	/// True when the pixel distance is strictly less than distance.
	/// </summary>
	private bool IsWithinDistance(System.Drawing.Point first, System.Drawing.Point second, double distance)
	{
		double dx = second.X - first.X;
		double dy = second.Y - first.Y;
		if (System.Math.Sqrt(dx * dx + dy * dy) < distance)
		{
			return true;
		}
		return false;
	}
}

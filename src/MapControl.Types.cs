using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.WindowsAPICodePack.Dialogs;
using PCSWMM;
using TatukGIS.NDK;
using TatukGIS.NDK.WinForms;
using PCSWMM.Properties;


public partial class MapControl : UserControl, ITabHost, IListHost, IFavoriteStore, IMessageFilter, IGraphicsPainter, INamedLayer
{
	/// <summary>
	/// The explicit interface member returns the control's own Name, so anything handled as an
	/// INamedLayer sees this control by the name it was given.
	/// </summary>
	string INamedLayer.Name
	{
		get
		{
			return Name;
		}
	}

	public enum ArrowStyle
	{
		None,
		Open,
		Filled,
		Fancy
	}

	private static class StaticHandlers
	{
		public static KeyPressEventHandler KeyPressHandler;

		public static Func<string, bool> NameFilter;
	}

	public class ArrowSettings
	{
		public ArrowStyle HeadStyle;

		public bool ShowLine;

		public int HeadSize;

		public bool Dashed;

		public Color HeadColor;

		public bool Visible;

		public bool Filled2;

		/// <summary>
		/// The defaults give a visible, filled, solid green head of size 10 with no line drawn.
		/// </summary>
		public ArrowSettings()
		{
			HeadSize = 10;
			HeadStyle = ArrowStyle.Filled;
			ShowLine = false;
			Dashed = false;
			HeadColor = Color.Green;
			Visible = true;
			Filled2 = false;
		}
	}

	public enum EditModes
	{
		Edit,
		Translate,
		Rotate,
		Adjust,
		Snap,
		Relocate,
		Insert,
		Simplify,
		Densify,
		Slide,
		Split,
		Union,
		Straighten
	}

	private class EditTarget
	{
		public string Name;

		public string Description;

		public double Distance;

		public TGIS_Point StartPoint;

		public TGIS_Point EndPoint;

		public bool IsSnapped;

		public int StartIndex;

		public int EndIndex;

		public bool IsDirty;

		/// <summary>
		/// Only Name and IsDirty are set here, so StartIndex and EndIndex start at 0 and the points
		/// at their default value until the caller fills them.
		/// </summary>
		public EditTarget(string name)
		{
			IsDirty = false;
			Name = name;
		}
	}

	private class LinkInfo
	{
		public TLink Link;

		public double Length;

		public bool IsSelected;
	}

	/// <summary>
	/// Holds the working state of one map edit. Reset puts it back to "no target", and
	/// FindCandidates and UndoLast keep a stack of pre-edit shape snapshots in CandidateGroups.
	/// </summary>
	private class EditState
	{
		public TGIS_Point FirstPoint;

		public TGIS_Point SecondPoint;

		public TGIS_Point ThirdPoint;

		public TGIS_Point FourthPoint;

		public TGIS_Point[] Points;

		public double[] Offsets;

		public double Tolerance;

		public double Scale;

		public Dictionary<string, LinkInfo> LinkMap;

		public long TargetUid;

		public TGIS_Shape TargetShape;

		public double Angle;

		public int PartIndex;

		public TGIS_Point ReferencePoint;

		public Point ScreenPoint;

		public double Distance;

		public List<long> SelectedUids;

		public TGIS_LayerVector TargetLayer;

		public int TargetLayerIndex;

		public TGIS_LayerVector SecondaryLayer;

		public bool HasCandidates;

		public bool IsEditing;

		public List<TGIS_Point>[] PartPoints;

		public bool IsChanged;

		public bool IsSplit;

		public List<ShapeSmoother> Candidates;

		public List<List<ShapeSmoother>> CandidateGroups;

		public TGIS_Point HitPoint;

		public TGIS_Point PreviousHitPoint;

		public bool IsHitActive;

		public List<ShapeSmoother> UndoItems;

		public List<ShapeSmoother> RedoItems;

		public TGIS_CSCoordinateSystem CoordinateSystem;

		/// <summary>
		/// LinkMap must already be allocated, because it is cleared rather than replaced. TargetUid
		/// -1 marks "no target". The reference points, HitPoint, UndoItems and RedoItems are left
		/// as they are.
		/// </summary>
		public void Reset()
		{
			TargetUid = -1L;
			TargetShape = null;
			LinkMap.Clear();
			Distance = 0.0;
			IsHitActive = false;
			Points = null;
			Offsets = null;
			Tolerance = 0.0;
			Scale = 0.0;
			SelectedUids = null;
			TargetLayer = null;
			PartPoints = null;
			Candidates = null;
			ClearCandidateGroups();
		}

		/// <summary>
		/// HitPoint is projected to screen pixels and tested against a 10x10 square around it. For
		/// a hit at screen (100,200) the square spans X 95..104 and Y 195..204, and
		/// Rectangle.Contains excludes the right and bottom edges, so (105,200) misses.
		/// </summary>
		public bool IsHitAt(Point location)
		{
			if (IsHitActive)
			{
				Point point = AppContext.MainForm.Viewer.MapToScreen(HitPoint);
				Rectangle rect = new Rectangle(point.X - 5, point.Y - 5, 10, 10);
				return rect.Contains(location);
			}
			return false;
		}

		/// <summary>
		/// Candidates is refilled on every call, while CandidateGroups grows by one group on each
		/// call that finds something. The result tells whether any shape has a vertex at HitPoint.
		/// Any exception, such as a null TargetLayer, is written to the console and gives false.
		/// </summary>
		public bool FindCandidates()
		{
			try
			{
				if (Candidates == null)
				{
					Candidates = new List<ShapeSmoother>();
				}
				else
				{
					Candidates.Clear();
				}
				if (CandidateGroups == null)
				{
					CandidateGroups = new List<List<ShapeSmoother>>();
				}
				CoordinateSystem = TargetLayer.CS;
				TGIS_Shape searchShape = CreateSearchPolygon();
				List<ShapeSmoother> list = new List<ShapeSmoother>();
				// Both layers add to the same group. A null SecondaryLayer is skipped inside
				// CollectCandidates.
				CollectCandidates(TargetLayer, searchShape, list);
				CollectCandidates(SecondaryLayer, searchShape, list);
				// Only non-empty groups are pushed, so every group UndoLast pops has shapes to
				// restore.
				if (list.Count > 0)
				{
					CandidateGroups.Add(list);
				}
				return Candidates.Count > 0;
			}
			catch (Exception ex)
			{
				Console.Write(ex.ToString());
			}
			return false;
		}

		/// <summary>
		/// Each shape found near the search box is kept only if it has a vertex within Tolerance of
		/// HitPoint. It is then wrapped twice: the first wrapper, which has VertexRefs filled, goes
		/// to Candidates for editing. A second, fresh wrapper goes to the group as an untouched
		/// copy of the geometry that UndoLast can write back later.
		/// </summary>
		private void CollectCandidates(TGIS_LayerVector layer, TGIS_Shape searchShape, List<ShapeSmoother> group)
		{
			if (layer == null)
			{
				return;
			}
			List<long> list = VectorLayerExtensions.FindRelatedShapes(layer, searchShape, SearchScope.Value2, null);
			for (int i = 0; i < list.Count; i++)
			{
				TGIS_Shape shape = layer.GetShape(list[i]);
				// The editable shape returned here replaces the one read from the layer, and both
				// wrappers are built from it.
				shape = shape.MakeEditable();
				ShapeSmoother item = new ShapeSmoother(shape);
				item.FindVerticesNear(HitPoint);
				if (item.VertexRefs != null && item.VertexRefs.Count > 0)
				{
					Candidates.Add(item);
					item = new ShapeSmoother(shape);
					group.Add(item);
				}
			}
		}

		/// <summary>
		/// Five screen pixels are converted to map units along each axis, and a closed rectangle,
		/// whose first point is repeated at the end, is built around HitPoint. dy comes out
		/// negative when map Y grows upward while screen Y grows downward, but the four corners
		/// still cover the same area.
		/// </summary>
		private TGIS_Shape CreateSearchPolygon()
		{
			Point point = AppContext.MainForm.Viewer.MapToScreen(HitPoint);
			Point offsetPoint = new Point(point.X + 5, point.Y);
			TGIS_Point mapPoint = AppContext.MainForm.Viewer.ScreenToMap(offsetPoint);
			double dx = mapPoint.X - HitPoint.X;
			offsetPoint = new Point(point.X, point.Y + 5);
			mapPoint = AppContext.MainForm.Viewer.ScreenToMap(offsetPoint);
			double dy = mapPoint.Y - HitPoint.Y;
			TGIS_ShapePolygon polygon = new TGIS_ShapePolygon();
			polygon.Reset();
			// The extent lock brackets the point additions and is released by Unlock before the
			// polygon is returned.
			polygon.Lock(TGIS_Lock.Extent);
			polygon.AddPart();
			mapPoint = new TGIS_Point(HitPoint.X - dx, HitPoint.Y - dy);
			polygon.AddPoint(mapPoint);
			polygon.AddPoint(new TGIS_Point(HitPoint.X - dx, HitPoint.Y + dy));
			polygon.AddPoint(new TGIS_Point(HitPoint.X + dx, HitPoint.Y + dy));
			polygon.AddPoint(new TGIS_Point(HitPoint.X + dx, HitPoint.Y - dy));
			polygon.AddPoint(mapPoint);
			polygon.Unlock();
			return polygon;
		}

		internal bool HasCandidateGroups()
		{
			if (CandidateGroups != null && CandidateGroups.Count != 0)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Each inner list is emptied and its slot set to null before the outer list is cleared, so
		/// no caller still holding a group keeps its snapshots.
		/// </summary>
		internal void ClearCandidateGroups()
		{
			if (CandidateGroups != null && CandidateGroups.Count != 0)
			{
				for (int i = 0; i < CandidateGroups.Count; i++)
				{
					if (CandidateGroups[i] != null)
					{
						CandidateGroups[i].Clear();
						CandidateGroups[i] = null;
					}
				}
				CandidateGroups.Clear();
			}
		}

		/// <summary>
		/// The most recent group is popped (last in, first out) and each stored snapshot is written
		/// back to its layer. The group is removed before writing, so it is gone even if a write
		/// throws. Attributes are refreshed only for TargetLayerIndex 0 when the settings flag is
		/// on.
		/// </summary>
		internal void UndoLast()
		{
			try
			{
				FormMain formMain = AppContext.MainForm;
				if (CandidateGroups != null && CandidateGroups.Count != 0)
				{
					int index = CandidateGroups.Count - 1;
					List<ShapeSmoother> list = CandidateGroups[index];
					CandidateGroups.RemoveAt(index);
					if (list != null && list.Count > 0)
					{
						for (index = 0; index < list.Count; index++)
						{
							list[index].WriteBack();
						}
						list.Clear();
						formMain.RefreshViewer();
						if (TargetLayerIndex == 0 && formMain.GetSettingsFlag())
						{
							formMain.RefreshAttributesAsync();
						}
					}
				}
			}
			catch (Exception ex)
			{
				Console.Write(ex.ToString());
			}
		}
	}

	/// <summary>
	/// The path is recorded as the active file. The main viewer is then searched for a vector layer
	/// whose path matches after trimming, ignoring case. If no match exists and the file is on
	/// disk, the layer is built from the file. Otherwise the loaded layer is copied into the mini
	/// viewer. Either way, an outline-only overview layer is added on top.
	/// </summary>
	private async void LoadOverview(string path)
	{
		try
		{
			if (string.IsNullOrEmpty(path))
			{
				return;
			}
			string layerName = null;
			mainForm.ModelBridge.ActiveFilePath = path;
			TGIS_Layer layer;
			for (int i = 0; i < GisViewer.Items.Count; i++)
			{
				layer = (TGIS_Layer)GisViewer.Items[i];
				if (AppHelpers.EqualsIgnoreCaseTrimmed(layer.Path, path) && layer is TGIS_LayerVector)
				{
					layerName = layer.Name;
					break;
				}
			}
			// The mini viewer is closed before any layer is added, so the overview starts from an
			// empty viewer.
			GisMiniViewer.Close();
			if (layerName == null && File.Exists(path))
			{
				layer = CreateLayerFromFile(path);
			}
			else
			{
				TGIS_LayerVector sourceLayer = (TGIS_LayerVector)GisViewer.Get(layerName);
				layer = await AddLayerAsync(sourceLayer);
			}
			if (layer != null)
			{
				// The overview layer draws only a red outline with a clear fill. The arc created
				// on it is kept in overviewShape.
				TGIS_LayerVector overviewLayer = new TGIS_LayerVector();
				overviewLayer.Params.Area.OutlineWidth = -1;
				overviewLayer.Params.Area.Pattern = TGIS_BrushStyle.Clear;
				overviewLayer.Params.Area.OutlineColor = TGIS_Color.Red;
				overviewLayer.Name = OverviewLayerName;
				GisMiniViewer.Add(overviewLayer);
				overviewShape = ((TGIS_LayerVector)GisMiniViewer.Get(overviewLayer.Name)).CreateShape(TGIS_ShapeType.Arc);
				GisMiniViewer.Cursor = Cursors.Hand;
				// The layout is sized from the source layer's extent before the panel is shown.
				// The extent is then recalculated and zoomed to full before the overview rectangle
				// is updated.
				UpdateOverviewLayout(layer.Extent);
				pnlOverview.Visible = true;
				GisMiniViewer.RecalcExtent();
				GisMiniViewer.FullExtent();
				UpdateOverviewRectangle();
				UpdateCommandStates();
				ViewerExtensions.InvalidateMapSafe(GisMiniViewer);
				if (mainForm.SyncController != null)
				{
					mainForm.SyncController.UpdateOverview();
				}
			}
		}
		catch (Exception ex)
		{
			// On any failure the active file path is cleared again, and a localized message naming
			// only the file is shown.
			mainForm.ModelBridge.ActiveFilePath = null;
			Console.Write(ex.ToString());
			FormMessage.ShowTextWithKindCaption(Localizer2.GetLocalizedString("2365") + Path.GetFileName(path), Localizer2.GetLocalizedString("182"), MessageButtons.OK, MessageBoxIcon.Hand);
		}
	}

	/// <summary>
	/// Nothing here is awaited, so the copy runs at once on the calling thread and the task is
	/// already complete when it is returned. A null source gives null. The copy takes the source
	/// name as both name and caption.
	/// </summary>
	private async Task<TGIS_Layer> AddLayerAsync(TGIS_LayerVector sourceLayer)
	{
		if (sourceLayer == null)
		{
			return null;
		}
		TGIS_LayerVector copyLayer = new TGIS_LayerVector
		{
			Name = sourceLayer.Name,
			Caption = sourceLayer.Name,
			Transparency = 100
		};
		// The copy runs on the UI thread, which owns both viewers; Active is set only after all shapes and display
		// parameters have been copied.
		new Action(delegate
		{
			copyLayer.ImportStructure(sourceLayer);
			GisMiniViewer.Add(copyLayer);
			// The copy is fetched again by name so that the shapes go into the instance the mini
			// viewer holds.
			copyLayer = (TGIS_LayerVector)GisMiniViewer.Get(copyLayer.Name);
			// The loop walks every shape in the source across the whole world with FindFirst and
			// FindNext until null. Each shape is made editable before its geometry and fields are
			// copied into a new shape of the layer's default type.
			TGIS_Shape shape = sourceLayer.FindFirst(TGIS_Utils.GisWholeWorld());
			while (shape != null)
			{
				shape = shape.MakeEditable();
				TGIS_Shape newShape = copyLayer.CreateShape(sourceLayer.DefaultShapeType);
				newShape.CopyGeometry(shape);
				newShape.CopyFields(shape);
				shape = sourceLayer.FindNext();
			}
			VectorLayerExtensions.CopyParamsFrom(copyLayer, sourceLayer);
			copyLayer.Active = true;
		})();
		return copyLayer;
	}
}

/// <summary>
/// Keeps an in-memory copy of one shape's parts as point lists. Vertex edits, removals and
/// smoothing are applied to this copy, and WriteBack rebuilds the real shape from it.
/// </summary>
internal class ShapeSmoother
{
	/// <summary>
	/// Used for matching vertices and for deciding whether a ring is closed. It is much smaller
	/// than the 1E-05 distance the constructor uses to drop repeated points.
	/// </summary>
	internal const double Tolerance = 1E-07;

	internal long Uid;

	internal int PartCount;

	internal List<TGIS_Point>[] Parts;

	internal List<VertexRef> VertexRefs;

	internal TGIS_Extent Extent;

	private TGIS_LayerVector layer;

	private int layerTypeIndex;

	internal ShapeSmoother(TGIS_Shape shape)
	{
		// The first point of every part is always kept, so this starting value never causes a
		// point to be dropped.
		TGIS_Point previous = new TGIS_Point(0, 0);
		PartCount = shape.GetNumParts();
		Uid = shape.Uid;
		Extent = shape.Extent;
		layer = shape.Layer;
		// The layer type is fixed at construction, and WriteBack uses it to choose whether to
		// update area or length.
		layerTypeIndex = AppContext.MainForm.GetLayerTypeIndex(layer);
		Parts = new List<TGIS_Point>[PartCount];
		shape.Lock(TGIS_Lock.Projection);
		for (int i = 0; i < PartCount; i++)
		{
			int partSize = shape.GetPartSize(i);
			List<TGIS_Point> list = new List<TGIS_Point>();
			for (int j = 0; j < partSize; j++)
			{
				TGIS_Point point = shape.GetPoint(i, j);
				// A point closer than 1E-05 to the last kept point is dropped. From (0,0),
				// (0,0.000001), (1,0) only (0,0) and (1,0) remain, so indices in Parts can differ
				// from the shape's own indices.
				if (j == 0 || !(TGIS_Utils.GisPoint2Point(previous, point) < 1E-05))
				{
					list.Add(point);
					previous = point;
				}
			}
			Parts[i] = list;
		}
		shape.Unlock();
	}

	/// <summary>
	/// An out-of-range part index is ignored. If the ring is closed, meaning its first and last
	/// points lie within Tolerance, moving either end moves the other too, so it stays closed.
	/// Closure is tested before the new point is stored.
	/// </summary>
	internal void SetVertex(int partIndex, int vertexIndex, TGIS_Point point)
	{
		if (partIndex < 0 || partIndex >= Parts.Length)
		{
			return;
		}
		bool flag = false;
		if (vertexIndex == 0 || vertexIndex == Parts[partIndex].Count - 1)
		{
			if (TGIS_Utils.GisPoint2Point(Parts[partIndex][0], Parts[partIndex][Parts[partIndex].Count - 1]) < Tolerance)
			{
				flag = true;
			}
		}
		Parts[partIndex][vertexIndex] = point;
		if (flag)
		{
			if (vertexIndex == 0)
			{
				Parts[partIndex][Parts[partIndex].Count - 1] = point;
			}
			else
			{
				Parts[partIndex][0] = point;
			}
		}
	}

	/// <summary>
	/// For each part, the vertex indices named in VertexRefs are collected and the part is rebuilt
	/// without them. The rebuilt part is kept only if more than two points remain. With four points
	/// and references to 1 and 2, only two would remain, so the part is left unchanged. VertexRefs
	/// must be filled first.
	/// </summary>
	internal void RemoveReferencedVertices()
	{
		Dictionary<int, int> dictionary = new Dictionary<int, int>();
		List<TGIS_Point> list = new List<TGIS_Point>();
		for (int i = 0; i < PartCount; i++)
		{
			dictionary.Clear();
			for (int j = 0; j < VertexRefs.Count; j++)
			{
				if (VertexRefs[j].PartIndex == i && !dictionary.ContainsKey(VertexRefs[j].VertexIndex))
				{
					dictionary.Add(VertexRefs[j].VertexIndex, j);
				}
			}
			if (dictionary.Count == 0)
			{
				continue;
			}
			list.Clear();
			for (int k = 0; k < Parts[i].Count; k++)
			{
				if (!dictionary.ContainsKey(k))
				{
					list.Add(Parts[i][k]);
				}
			}
			if (list.Count > 2)
			{
				Parts[i] = new List<TGIS_Point>(list);
			}
		}
	}

	/// <summary>
	/// Every referenced vertex is set to the same point, with part and vertex indices checked
	/// against the current lists. Coincident vertices found by FindVerticesNear, such as both ends
	/// of a ring, therefore move together.
	/// </summary>
	internal void MoveReferencedVertices(TGIS_Point point)
	{
		for (int i = 0; i < VertexRefs.Count; i++)
		{
			int partIndex = VertexRefs[i].PartIndex;
			if (partIndex >= 0 && partIndex < Parts.Length)
			{
				int vertexIndex = VertexRefs[i].VertexIndex;
				if (vertexIndex >= 0 && vertexIndex < Parts[partIndex].Count)
				{
					Parts[partIndex][vertexIndex] = point;
				}
			}
		}
	}

	/// <summary>
	/// The live shape is fetched by Uid from the layer captured at construction. Its geometry is
	/// reset and refilled part by part from Parts. Area or length is then recomputed according to
	/// the layer type and the settings flag.
	/// </summary>
	internal void WriteBack()
	{
		TGIS_Shape shape = layer.GetShape(Uid);
		shape = shape.MakeEditable();
		shape.Reset();
		shape.Lock(TGIS_Lock.Projection);
		for (int i = 0; i < PartCount; i++)
		{
			shape.AddPart();
			for (int j = 0; j < Parts[i].Count; j++)
			{
				TGIS_Point p = Parts[i][j];
				shape.AddPoint(p);
			}
		}
		shape.Unlock();
		FormMain formMain = AppContext.MainForm;
		if (formMain.IsValidLayerType(layerTypeIndex))
		{
			if (formMain.IsSwmmEngine() && layerTypeIndex == 0 && formMain.GetSettingsFlag())
			{
				ShapeMeasures.UpdateShapeArea(shape, null);
			}
			else if (formMain.IsLayerTypeExtended(layerTypeIndex) && formMain.GetSettingsFlag())
			{
				ShapeMeasures.UpdateShapeLength(shape, null);
			}
		}
		else if (formMain.GetLayerCatalog().IsSubcatchmentLayer(layer) && formMain.GetSettingsFlag())
		{
			ShapeMeasures.UpdateShapeArea(shape, null);
		}
	}

	/// <summary>
	/// Every vertex in every part that lies within Tolerance of the point is recorded, so shared
	/// vertices across parts and both ends of a closed ring are all captured. Earlier references
	/// are discarded.
	/// </summary>
	internal void FindVerticesNear(TGIS_Point point)
	{
		if (Parts == null)
		{
			return;
		}
		if (VertexRefs == null)
		{
			VertexRefs = new List<VertexRef>();
		}
		else
		{
			VertexRefs.Clear();
		}
		for (int i = 0; i < PartCount; i++)
		{
			for (int j = 0; j < Parts[i].Count; j++)
			{
				if (TGIS_Utils.GisPoint2Point(point, Parts[i][j]) < Tolerance)
				{
					VertexRef item = new VertexRef
					{
						PartIndex = i,
						VertexIndex = j
					};
					VertexRefs.Add(item);
				}
			}
		}
	}

	/// <summary>
	/// Each interior vertex is replaced by the average of the midpoints of its two adjacent
	/// segments, which equals (previous + 2·current + next)/4. The middle of (0,0),(2,4),(4,0)
	/// becomes (2,2). The work runs in place from left to right, so the left neighbour used has
	/// already been smoothed. End points, and parts with fewer than three points, are not changed.
	/// </summary>
	internal void SmoothVertices()
	{
		for (int i = 0; i < Parts.Length; i++)
		{
			for (int j = 2; j < Parts[i].Count; j++)
			{
				TGIS_Point first = Parts[i][j - 2];
				TGIS_Point second = Parts[i][j - 1];
				TGIS_Point midA = new TGIS_Point((first.X + second.X) / 2.0, (first.Y + second.Y) / 2.0);
				first = Parts[i][j - 1];
				second = Parts[i][j];
				TGIS_Point midB = new TGIS_Point((first.X + second.X) / 2.0, (first.Y + second.Y) / 2.0);
				Parts[i][j - 1] = new TGIS_Point((midA.X + midB.X) / 2.0, (midA.Y + midB.Y) / 2.0);
			}
		}
	}
}

internal class PartGroup
{
	internal int Index;

	internal List<VertexRef> Members;

	internal PartGroup(int index)
	{
		Index = index;
		Members = new List<VertexRef>();
	}
}

/// <summary>
/// Indices refer to the deduplicated lists in ShapeSmoother.Parts, not to the original shape's
/// points.
/// </summary>
internal class VertexRef
{
	internal int PartIndex;

	internal int VertexIndex;
}

[DebuggerDisplay("Jun = {JunName}")]
internal class CellSource
{
	internal long Id;

	internal string Label;

	private double depth;

	internal int UpstreamIndex;

	internal int DownstreamIndex;

	internal int OutletIndex;

	internal double Elevation;

	internal double GetDepth()
	{
		return depth;
	}

	private void SetDepth(double value)
	{
		depth = value;
	}

	/// <summary>
	/// Depth can be set only here. The three indices start at -1.
	/// </summary>
	internal CellSource(long id, string label, double depthValue)
	{
		Id = id;
		Label = label;
		SetDepth(depthValue);
		UpstreamIndex = -1;
		DownstreamIndex = -1;
		OutletIndex = -1;
	}
}

/*
 * Moves the selected shapes of the current editable vector layer and keeps connected network
 * geometry and coordinate attributes in step. LoadSelection takes a snapshot of the selected UIDs
 * and their centroids. For some layer types it also records, for each selected shape, the links
 * attached at its node or end nodes, with Flags marking which link end touches the node. BeginDrag
 * applies a fixed offset either through the project's node and link model or by offsetting shapes
 * directly. ShapeDragTool uses the same snapshot while dragging: MoveSelection places each shape
 * at its stored centroid plus the drag delta, MoveShape drags attached link ends along, and
 * SetRenderer draws the rubber-band line. The snapshot lists are parallel arrays indexed by
 * selection position, so LoadSelection must run before the other calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using TatukGIS.NDK;
using System.IO;

internal class ShapeDragBase
{
	/// <summary>
	/// UIDs of the shapes selected in `layer` when LoadSelection ran. Position i lines up with
	/// selectedCentroids[i], inletLinks[i] and outletLinks[i].
	/// </summary>
	protected List<long> selectedUids;

	/// <summary>
	/// Centroid of each selected shape, captured at LoadSelection. MoveSelection adds the whole
	/// drag delta to these, so each move is computed from the starting position instead of
	/// accumulating step by step.
	/// </summary>
	protected List<TGIS_Point> selectedCentroids;

	/// <summary>
	/// Per selected shape, the links attached to its inlet node, or to the shape itself for the
	/// enabled layer type. Each FileInfo2 holds the layer name in Name, the link uid in Size, the
	/// link ID in Path, and in Flags which link end touches the node.
	/// </summary>
	protected List<FileInfo2>[] inletLinks;

	/// <summary>
	/// Same layout as inletLinks but for the outlet node. It is assigned only in the extended-layer
	/// branch of LoadSelection.
	/// </summary>
	protected List<FileInfo2>[] outletLinks;

	/// <summary>
	/// Layer captured by LoadSelection. MoveSelection and SaveCoordinates work on it, while
	/// ApplyMove re-reads the current layer instead.
	/// </summary>
	protected TGIS_LayerVector layer;

	protected FormMain mainForm;

	internal ShapeDragBase()
	{
		mainForm = AppContext.MainForm;
	}

	/// <summary>
	/// Takes a fresh snapshot and immediately shifts it. The offset is a displacement, not a target
	/// position.
	/// </summary>
	internal void BeginDrag(TGIS_Point offset)
	{
		LoadSelection();
		ApplyMove(offset);
	}

	/// <summary>
	/// Rebuilds the snapshot only for a current layer that is non-null, not a pixel layer, and
	/// editable. Otherwise it empties the UID and centroid lists, so later moves see a count of
	/// zero and do nothing.
	/// </summary>
	internal void LoadSelection()
	{
		if (mainForm.GetCurrentLayer() != null && !(mainForm.GetCurrentLayer() is TGIS_LayerPixel) && mainForm.IsLayerEditable())
		{
			// When the refresh command is checked, map state is refreshed before any shape is
			// read.
			if (mainForm.MapPanel.RefreshCommand.Checked)
			{
				mainForm.RefreshMapState();
			}
			layer = (TGIS_LayerVector)mainForm.GetCurrentLayer();
			int layerIndex = mainForm.GetLayerNameIndex(layer.Name);
			selectedUids = AppHelpers.GetSelectedShapeIds(layer);
			selectedCentroids = new List<TGIS_Point>();
			int i;
			for (i = 0; i < selectedUids.Count; i++)
			{
				TGIS_Shape shape = layer.GetShape(selectedUids[i]);
				// The centroid is read from the shape returned by MakeEditable.
				shape = shape.MakeEditable();
				selectedCentroids.Add(shape.Centroid());
			}
			// i is reused as the selection count and sizes the link arrays.
			i = selectedUids.Count;
			if (i > 0 && mainForm.IsValidLayerType(layerIndex))
			{
				// The tracer is created on first use and reset before each collection pass.
				if (mainForm.Tracer == null)
				{
					mainForm.Tracer = new ProfileTracer(mainForm);
				}
				int j;
				// For the enabled type, the selected shape's own name is looked up as a node, so
				// inletLinks[j] lists the links touching that shape.
				if (mainForm.IsLayerTypeEnabled(layerIndex))
				{
					mainForm.Tracer.Reset();
					inletLinks = new List<FileInfo2>[i];
					for (j = 0; j < selectedUids.Count; j++)
					{
						TGIS_Shape nodeShape = layer.GetShape(selectedUids[j]);
						CollectConnectedLinks((nodeShape != null) ? ShapeExtensions.GetName(nodeShape) : null, 0, j);
					}
				}
				else if (mainForm.IsLayerTypeExtended(layerIndex))
				{
					// For the extended type, the shape's InletNode and OutletNode fields name its
					// two end nodes. Their links go into inletLinks[j] and outletLinks[j].
					mainForm.Tracer.Reset();
					inletLinks = new List<FileInfo2>[i];
					outletLinks = new List<FileInfo2>[i];
					for (j = 0; j < selectedUids.Count; j++)
					{
						TGIS_Shape linkShape = layer.GetShape(selectedUids[j]);
						CollectConnectedLinks(AppHelpers.GetShapeFieldString(linkShape, "InletNode"), 0, j);
						CollectConnectedLinks(AppHelpers.GetShapeFieldString(linkShape, "OutletNode"), 1, j);
					}
				}
			}
		}
		else
		{
			// The link arrays are left untouched here; only the two lists are emptied.
			if (selectedUids != null)
			{
				selectedUids.Clear();
			}
			if (selectedCentroids != null)
			{
				selectedCentroids.Clear();
			}
		}
	}

	/// <summary>
	/// direction 0 fills inletLinks[index] and direction 1 fills outletLinks[index]. The slot
	/// receives an empty list before the node lookup, so an unknown node, or a node without a
	/// shape, leaves an empty list rather than null. An index past the array length returns without
	/// touching anything.
	/// </summary>
	private void CollectConnectedLinks(string nodeName, int direction, int index)
	{
		if (direction == 0)
		{
			if (index < inletLinks.Length)
			{
				inletLinks[index] = new List<FileInfo2>();
			}
			else
			{
				return;
			}
		}
		if (direction == 1)
		{
			if (index < outletLinks.Length)
			{
				outletLinks[index] = new List<FileInfo2>();
			}
			else
			{
				return;
			}
		}
		PCSWMM.TBaseNode tBaseNode = mainForm.GetActiveProject().FindNode(nodeName);
		TGIS_Shape nodeShape;
		if (tBaseNode != null)
		{
			nodeShape = tBaseNode.GetShape();
		}
		else
		{
			nodeShape = null;
		}
		if (nodeShape == null)
		{
			return;
		}
		// The node's position is taken as its first vertex and compared with both ends of each
		// link.
		TGIS_Point point = nodeShape.GetPoint(0, 0);
		for (int i = 0; i < tBaseNode.Links.Count; i++)
		{
			PCSWMM.TLink tLink = tBaseNode.Links[i];
			TGIS_Shape linkShape = tLink.GetLinkShape();
			if (linkShape != null)
			{
				FileInfo2 item = new FileInfo2
				{
					Name = linkShape.Layer.Name,
					Size = linkShape.Uid,
					Path = tLink.ID
				};
				TGIS_Point point2 = linkShape.GetPoint(0, 0);
				TGIS_Point point3 = linkShape.GetPoint(0, linkShape.GetNumPoints() - 1);
				// num is the distance from the node to the link's first vertex and num2 the
				// distance to its last. Example: node at (0,0) and link from (10,0) to (0,0) give
				// num=10 and num2=0. If Node1 is this node, num>num2, so ReversePartOrder is
				// called and Flags becomes 0.
				double num = TGIS_Utils.GisPoint2Point(point, point2);
				double num2 = TGIS_Utils.GisPoint2Point(point, point3);
				// Node IDs are compared trimmed and case-insensitively. Flags 0 means Node1 and
				// the first vertex; Flags 1 means Node2 and the last vertex.
				if (AppHelpers.EqualsIgnoreCaseTrimmed(tLink.Node1, tBaseNode.ID))
				{
					if (num > num2)
					{
						mainForm.ReversePartOrder(linkShape);
					}
					item.Flags = 0;
				}
				else
				{
					// Links whose Node1 and Node2 both differ from this node are skipped.
					if (!AppHelpers.EqualsIgnoreCaseTrimmed(tLink.Node2, tBaseNode.ID))
					{
						continue;
					}
					if (num < num2)
					{
						mainForm.ReversePartOrder(linkShape);
					}
					item.Flags = 1;
				}
				if (direction == 0)
				{
					inletLinks[index].Add(item);
				}
				else
				{
					outletLinks[index].Add(item);
				}
			}
		}
	}

	/// <summary>
	/// Two paths. On known layers of arc or default point type, the move goes through the project
	/// model: collect the affected node names, offset those nodes, then update every link attached
	/// to any of them. Other layers offset each shape directly. On known layers, that path also
	/// rewrites X/Y attributes from the new centroid.
	/// </summary>
	private void ApplyMove(TGIS_Point offset)
	{
		if (selectedUids == null || selectedUids.Count == 0)
		{
			return;
		}
		TGIS_LayerVector currentLayer = (TGIS_LayerVector)mainForm.GetCurrentLayer();
		bool flag = mainForm.IsKnownLayerName(currentLayer.Name);
		// flag2 is true when the control-point tool is active and targets this layer. Each moved
		// shape then also updates the tool's target point.
		bool flag2 = mainForm.GetControlPointTool().IsActive && currentLayer.Name == mainForm.GetControlPointTool().GetTargetLayerName();
		if (flag && (currentLayer.DefaultShapeType == TGIS_ShapeType.Arc || VectorLayerExtensions.HasDefaultPointType(currentLayer)))
		{
			Dictionary<string, string> dictionary = GetAffectedNodeNames(currentLayer);

			Dictionary<string, PCSWMM.TLink> dictionary2 = MoveNodes(dictionary, offset);
			UpdateLinks(dictionary2, offset);
		}
		else
		{
			ProgressCounter progress = new ProgressCounter(string.Format(Localizer2.GetLocalizedString("647"), selectedUids.Count, currentLayer.Name), selectedUids.Count, false);
			List<PCSWMM.LyrProp.TField> list = LayerFieldConfig.GetFieldsByAttribute(currentLayer, "X");
			List<PCSWMM.LyrProp.TField> list2 = LayerFieldConfig.GetFieldsByAttribute(currentLayer, "Y");
			for (int i = 0; i < selectedUids.Count; i++)
			{
				progress.Increment(0);
				TGIS_Shape shape = currentLayer.GetShape(selectedUids[i]);
				shape = shape.MakeEditable();
				mainForm.ShapeEditor.OffsetShape(shape, offset.X, offset.Y);
				if (flag)
				{
					TGIS_Point centroid = shape.Centroid();
					// The centroid is converted with the layer CS's FromCS from the viewer CS.
					// This happens only when the two systems differ and the shape's lock level is
					// below Projection.
					if (!currentLayer.CS.Equals(mainForm.GisViewer.CS) && shape.LockLevel < TGIS_Lock.Projection)
					{
						centroid = currentLayer.CS.FromCS(mainForm.GisViewer.CS, centroid);
					}
					mainForm.SetShapeAttribute(shape, "X", centroid.X, true, list, false);
					mainForm.SetShapeAttribute(shape, "Y", centroid.Y, false, list2, false);
				}
				if (flag2)
				{
					mainForm.GetControlPointTool().UpdateTargetPoint(shape);
				}
			}
			progress.Finish();
		}
		// Status, viewer and attributes are refreshed after either path.
		mainForm.RefreshStatusSafe(flag);
		mainForm.RefreshViewer();
		mainForm.RefreshAttributesAsync();
	}

	/// <summary>
	/// Returns the affected node names as a case-insensitive dictionary whose keys equal their
	/// values. On arc layers it holds both end nodes of each selected link found in the project; on
	/// other layers, the selected shapes' own names. Duplicates collapse: two selected links
	/// sharing node J1 contribute J1 once.
	/// </summary>
	private Dictionary<string, string> GetAffectedNodeNames(TGIS_LayerVector vectorLayer)
	{
		PCSWMM.TBaseProject tBaseProject = mainForm.GetActiveProject();
		Dictionary<string, string> dictionary = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
		if (vectorLayer.DefaultShapeType == TGIS_ShapeType.Arc)
		{
			for (int i = 0; i < selectedUids.Count; i++)
			{
				TGIS_Shape shape = vectorLayer.GetShape(selectedUids[i]);
				string shapeName;
				if (shape == null)
				{
					shapeName = null;
				}
				else
				{
					shapeName = ShapeExtensions.GetName(shape);
				}
				string text = shapeName;
				PCSWMM.TLink tLink = tBaseProject.FindLink(text);
				if (tLink != null)
				{
					if (!dictionary.ContainsKey(tLink.Node1))
					{
						dictionary.Add(tLink.Node1, tLink.Node1);
					}
					if (!dictionary.ContainsKey(tLink.Node2))
					{
						dictionary.Add(tLink.Node2, tLink.Node2);
					}
				}
			}
		}
		else
		{
			for (int j = 0; j < selectedUids.Count; j++)
			{
				TGIS_Shape shape2 = vectorLayer.GetShape(selectedUids[j]);
				string shapeName2;
				if (shape2 == null)
				{
					shapeName2 = null;
				}
				else
				{
					shapeName2 = ShapeExtensions.GetName(shape2);
				}
				string text2 = shapeName2;
				if (!dictionary.ContainsKey(text2))
				{
					dictionary.Add(text2, text2);
				}
			}
		}
		return dictionary;
	}

	/// <summary>
	/// Offsets each named node in the project model and writes the node's new X/Y into its shape's
	/// attributes. Returns every link touching any moved node, keyed case-insensitively by link ID,
	/// so a link between two moved nodes appears once. Returns null for a null or empty name set or
	/// no active project.
	/// </summary>
	private Dictionary<string, PCSWMM.TLink> MoveNodes(Dictionary<string, string> nodeNames, TGIS_Point offset)
	{
		PCSWMM.TBaseProject tBaseProject = mainForm.GetActiveProject();
		if (nodeNames != null && nodeNames.Count != 0 && tBaseProject != null)
		{
			// Field lists are cached per layer-type index from GetShapeLayerType, with arrays
			// sized by DisplayLabels. Each X or Y lookup therefore runs at most once per layer
			// type per call.
			List<PCSWMM.LyrProp.TField>[] array = new List<PCSWMM.LyrProp.TField>[AppConstants.DisplayLabels().Length];
			List<PCSWMM.LyrProp.TField>[] array2 = new List<PCSWMM.LyrProp.TField>[AppConstants.DisplayLabels().Length];
			Dictionary<string, PCSWMM.TLink> dictionary = new Dictionary<string, PCSWMM.TLink>(StringComparer.InvariantCultureIgnoreCase);
			ProgressCounter progress = new ProgressCounter(string.Format(Localizer2.GetLocalizedString("645"), nodeNames.Count), nodeNames.Count, false);
			foreach (string key in nodeNames.Keys)
			{
				progress.Increment(0);
				PCSWMM.TBaseNode tBaseNode = tBaseProject.FindNode(key);
				if (tBaseNode != null)
				{
					tBaseNode.Offset(offset.X, offset.Y);
				}
				if (tBaseNode != null)
				{
					for (int i = 0; i < tBaseNode.Links.Count; i++)
					{
						PCSWMM.TLink tLink = tBaseNode.Links[i];
						if (!dictionary.ContainsKey(tLink.ID))
						{
							dictionary.Add(tLink.ID, tLink);
						}
					}
					TGIS_Shape shape = tBaseNode.GetShape();
					if (shape != null)
					{
						int num = tBaseNode.GetShapeLayerType();
						if (array[num] == null)
						{
							array[num] = LayerFieldConfig.GetFieldsByAttribute(shape.Layer, "X");
						}
						mainForm.SetShapeAttribute(shape, "X", tBaseNode.X, true, array[num], false);
						if (array2[num] == null)
						{
							array2[num] = LayerFieldConfig.GetFieldsByAttribute(shape.Layer, "Y");
						}
						mainForm.SetShapeAttribute(shape, "Y", tBaseNode.Y, false, array2[num], false);
					}
				}
			}
			progress.Finish();
			return dictionary;
		}
		return null;
	}

	/// <summary>
	/// Passes every collected link to UpdateLinkNodes with the same offset. A null or empty
	/// dictionary, which MoveNodes returns when it moved nothing, does nothing.
	/// </summary>
	private void UpdateLinks(Dictionary<string, PCSWMM.TLink> links, TGIS_Point offset)
	{
		if (links != null && links.Count != 0)
		{
			ProgressCounter progress = new ProgressCounter(string.Format(Localizer2.GetLocalizedString("646"), links.Count), links.Count, false);
			foreach (KeyValuePair<string, PCSWMM.TLink> keyValuePair in links)
			{
				progress.Increment(0);
				PCSWMM.TLink value = keyValuePair.Value;
				mainForm.UpdateLinkNodes(value, offset.X, offset.Y, false);
			}
			progress.Finish();
			return;
		}
	}
}

/// <summary>
/// Interactive drag built on the base snapshot. startPoint and endPoint are the canvas positions of
/// the rubber-band line that SetRenderer draws.
/// </summary>
internal class ShapeDragTool : ShapeDragBase, IRendererHost
{
	internal Point startPoint;

	internal Point endPoint;

	/// <summary>
	/// Places each selected shape at its captured centroid plus (toPoint − fromPoint). Example:
	/// centroid (100,50), from (10,10) and to (13,6) give (103,46). The viewer is locked during the
	/// loop, and the finally block invalidates the map and releases the lock even if a move throws.
	/// </summary>
	internal void MoveSelection(TGIS_Point fromPoint, TGIS_Point toPoint)
	{
		TGIS_Shape shape = null;
		TGIS_Point point = default(TGIS_Point);
		ViewerLock viewerLock = new ViewerLock(mainForm.GisViewer);
		try
		{
			for (int i = 0; i < selectedUids.Count; i++)
			{
				shape = layer.GetShape(selectedUids[i]);
				TGIS_Point centroid = selectedCentroids[i];
				point.X = toPoint.X - fromPoint.X + centroid.X;
				point.Y = toPoint.Y - fromPoint.Y + centroid.Y;
				// Snapping applies only when it is enabled and the layer's default type carries
				// the Point flag.
				if (mainForm.MapPanel.IsSnapEnabled() && VectorLayerExtensions.HasShapeTypeFlags(layer.DefaultShapeType, TGIS_ShapeType.Point))
				{
					mainForm.MapPanel.SnapPoint(ref point);
				}
				MoveShape(shape, point, i);
			}
		
			bool isKnownLayer = mainForm.IsKnownLayerName(layer.Name);
			mainForm.RefreshStatusSafe(isKnownLayer);
		}
		finally
		{
			ViewerExtensions.InvalidateMapSafe(mainForm.GisViewer);
			viewerLock.ReleaseLock();
		}
	}

	/// <summary>
	/// Reselects each snapshot shape, then writes coordinates only for an IsExcludedLayer layer
	/// under the SWMM engine. Points and polygons store their centroid; arcs push their end
	/// vertices into their end nodes' attributes.
	/// </summary>
	internal void SaveCoordinates()
	{
		List<PCSWMM.LyrProp.TField> list = LayerFieldConfig.GetFieldsByAttribute(layer, "X");
		List<PCSWMM.LyrProp.TField> list2 = LayerFieldConfig.GetFieldsByAttribute(layer, "Y");
		ViewerLock viewerLock = new ViewerLock(layer.Viewer.Ref);
		for (int i = 0; i < selectedUids.Count; i++)
		{
			TGIS_Shape shape = layer.GetShape(selectedUids[i]);
			ShapeExtensions.Select(shape);
			if (AppHelpers.IsExcludedLayer(layer) && mainForm.IsSwmmEngine())
			{
				if (VectorLayerExtensions.HasShapeTypeFlags(layer.DefaultShapeType, TGIS_ShapeType.Point))
				{
					SetShapeCoordinates(shape, shape.Centroid());
				}
				else if (layer.DefaultShapeType == TGIS_ShapeType.Polygon)
				{
					SetShapeCoordinates(shape, shape.Centroid());
				}
				else if (layer.DefaultShapeType == TGIS_ShapeType.Arc)
				{
					UpdateLinkEndNodes(shape);
				}
			}
		}
		viewerLock.ReleaseLock();
	}

	/// <summary>
	/// The first vertex goes to the InletNode shape and the last vertex to the OutletNode shape.
	/// </summary>
	private void UpdateLinkEndNodes(TGIS_Shape linkShape)
	{
		TGIS_Point point = linkShape.GetPoint(0, 0);
		string nodeName = AppHelpers.GetShapeFieldString(linkShape, "InletNode");
		MoveNodeCoordinates(nodeName, point);
		point = linkShape.GetPoint(0, linkShape.GetNumPoints() - 1);
		nodeName = AppHelpers.GetShapeFieldString(linkShape, "OutletNode");
		MoveNodeCoordinates(nodeName, point);
	}

	/// <summary>
	/// Writes only the X/Y attributes of the node shape; its geometry stays where it is. Unknown
	/// names are ignored.
	/// </summary>
	private void MoveNodeCoordinates(string nodeName, TGIS_Point point)
	{
		TGIS_Shape shape = mainForm.FindNodeShape(nodeName);
		if (shape != null)
		{
			SetShapeCoordinates(shape, point);
		}
	}

	/// <summary>
	/// Runs only when the settings flag is set. It recomputes the length of snapshot links whose
	/// layer name passes IsKindFiveName. The extended type covers inlet and outlet links and skips
	/// links that are themselves selected. The enabled type covers inlet links only, without that
	/// check.
	/// </summary>
	internal void RefreshConnectedShapes(string layerName)
	{
		int num = mainForm.GetLayerNameIndex(layerName);
		if (mainForm.GetSettingsFlag())
		{
			int i;
			if (mainForm.IsLayerTypeExtended(num))
			{
				for (i = 0; i < selectedUids.Count; i++)
				{
					for (int j = 0; j < inletLinks[i].Count; j++)
					{
						TGIS_LayerVector linkLayer = (TGIS_LayerVector)mainForm.GisViewer.Get(inletLinks[i][j].Name);
						if (linkLayer != null)
						{
							TGIS_Shape shape = linkLayer.GetShape(inletLinks[i][j].Size);
							if (shape != null && !IsSelected(shape) && mainForm.IsKindFiveName(shape.Layer.Name))
							{
								ShapeMeasures.UpdateShapeLength(shape, null);
							}
						}
					}
					if (outletLinks != null)
					{
						for (int k = 0; k < outletLinks[i].Count; k++)
						{
							TGIS_LayerVector linkLayer2 = (TGIS_LayerVector)mainForm.GisViewer.Get(outletLinks[i][k].Name);
							if (linkLayer2 != null)
							{
								TGIS_Shape shape2 = linkLayer2.GetShape(outletLinks[i][k].Size);
								if (shape2 != null && !IsSelected(shape2) && mainForm.IsKindFiveName(shape2.Layer.Name))
								{
									ShapeMeasures.UpdateShapeLength(shape2, null);
								}
							}
						}
					}
				}
				return;
			}
			if (mainForm.IsLayerTypeEnabled(num))
			{
				for (i = 0; i < selectedUids.Count; i++)
				{
					for (int l = 0; l < inletLinks[i].Count; l++)
					{
						TGIS_LayerVector linkLayer3 = (TGIS_LayerVector)mainForm.GisViewer.Get(inletLinks[i][l].Name);
						if (linkLayer3 != null)
						{
							TGIS_Shape shape3 = linkLayer3.GetShape(inletLinks[i][l].Size);
							if (shape3 != null && mainForm.IsKindFiveName(shape3.Layer.Name))
							{
								ShapeMeasures.UpdateShapeLength(shape3, null);
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Moves one snapshot shape to point and carries dependent geometry with it. index selects its
	/// entries in inletLinks and outletLinks.
	/// </summary>
	private void MoveShape(TGIS_Shape shape, TGIS_Point point, int index)
	{
		if (shape == null)
		{
			return;
		}
		shape = shape.MakeEditable();
		TGIS_Shape linkShape = null;
		TGIS_LayerVector shapeLayer = shape.Layer;
		TGIS_LayerVector linkLayer = null;
		bool flag;
		// flag records whether the layer is known and is reused below. On a known arc layer, both
		// end vertices are probed first; if either read throws, the shape is left unmoved.
		if ((flag = mainForm.IsKnownLayerName(shapeLayer.Name)) && shapeLayer.DefaultShapeType == TGIS_ShapeType.Arc)
		{
			try
			{
				shape.GetPoint(0, 0);
				shape.GetPoint(0, shape.GetNumPoints() - 1);
			}
			catch
			{
				return;
			}
		}
		shape.SetPosition(point, null, 0.0);
		if (mainForm.IsKindZeroLayer(shapeLayer.Name))
		{
			SetShapeCoordinates(shape, point);
		}
		// Keeps the control-point tool in sync when a point shape from its source or target layer
		// moves.
		if (mainForm.GetControlPointTool().IsActive && shapeLayer.DefaultShapeType == TGIS_ShapeType.Point)
		{
			if (shape.Layer.Name == mainForm.GetControlPointTool().SourceLayerName)
			{
				mainForm.GetControlPointTool().UpdateSourcePoint(shape);
			}
			else if (shape.Layer.Name == mainForm.GetControlPointTool().GetTargetLayerName())
			{
				mainForm.GetControlPointTool().UpdateTargetPoint(shape);
			}
		}
		// If the shape's Name field is not a project node, the links collected at LoadSelection
		// are edited directly through UpdateAttachedLinks. Otherwise the node's SaveLinks is
		// called.
		if (flag && VectorLayerExtensions.HasShapeTypeFlags(shapeLayer.DefaultShapeType, TGIS_ShapeType.Point))
		{
			PCSWMM.TBaseNode tBaseNode = mainForm.GetActiveProject().FindNode(AppHelpers.GetShapeFieldString(shape, "Name"));
			if (tBaseNode == null)
			{
				UpdateAttachedLinks(point, index);
			}
			else
			{
				tBaseNode.SaveLinks();
			}
			SetShapeCoordinates(shape, point);
		}
		// Moves the inlet node to the new first vertex and reshapes each unselected link in
		// inletLinks[index], so the end chosen by Flags lands there. The outlet side is handled
		// the same way with the last vertex. Selected links are skipped because they move
		// themselves.
		if (flag && shapeLayer.DefaultShapeType == TGIS_ShapeType.Arc)
		{
			point = shape.GetPoint(0, 0);
			MoveNode(AppHelpers.GetShapeFieldString(shape, "InletNode"), point);
			for (int i = 0; i < inletLinks[index].Count; i++)
			{
				linkLayer = (TGIS_LayerVector)mainForm.GisViewer.Get(inletLinks[index][i].Name);
				if (linkLayer != null)
				{
					linkShape = linkLayer.GetShape(inletLinks[index][i].Size);
					if (linkShape != null && !IsSelected(linkShape))
					{
						linkShape = linkShape.MakeEditable();
						TGIS_Point[] array = new TGIS_Point[linkShape.GetNumPoints()];
						for (int j = 0; j < array.Length; j++)
						{
							array[j] = linkShape.GetPoint(0, j);
						}
						if (inletLinks[index][i].Flags == 0)
						{
							array[0] = point;
						}
						else
						{
							array[array.Length - 1] = point;
						}
						// The link is rebuilt as one part from part 0's vertices with one end
						// replaced, inside an extent lock.
						linkShape.Reset();
						linkShape.Lock(TGIS_Lock.Extent);
						linkShape.AddPart();
						for (int k = 0; k < array.Length; k++)
						{
							linkShape.AddPoint(array[k]);
						}
						linkShape.Unlock();
					}
				}
			}
			point = shape.GetPoint(0, shape.GetNumPoints() - 1);
			MoveNode(AppHelpers.GetShapeFieldString(shape, "OutletNode"), point);
			for (int l = 0; l < outletLinks[index].Count; l++)
			{
				linkLayer = (TGIS_LayerVector)mainForm.GisViewer.Get(outletLinks[index][l].Name);
				if (linkLayer != null)
				{
					linkShape = linkLayer.GetShape(outletLinks[index][l].Size);
					if (linkShape != null && !IsSelected(linkShape))
					{
						linkShape = linkShape.MakeEditable();
						TGIS_Point[] array2 = new TGIS_Point[linkShape.GetNumPoints()];
						for (int m = 0; m < array2.Length; m++)
						{
							array2[m] = linkShape.GetPoint(0, m);
						}
						if (outletLinks[index][l].Flags == 0)
						{
							array2[0] = point;
						}
						else
						{
							array2[array2.Length - 1] = point;
						}
						linkShape.Reset();
						linkShape.Lock(TGIS_Lock.Extent);
						linkShape.AddPart();
						for (int n = 0; n < array2.Length; n++)
						{
							linkShape.AddPoint(array2[n]);
						}
						linkShape.Unlock();
					}
				}
			}
		}
	}

	/// <summary>
	/// Converts point from the viewer CS into the layer CS when the two differ, then stores it in
	/// the layer's X and Y attribute fields. Static, so it reads the main form from AppContext.
	/// </summary>
	internal static void SetShapeCoordinates(TGIS_Shape shape, TGIS_Point point)
	{
		TGIS_LayerVector shapeLayer = shape.Layer;
		FormMain form = AppContext.MainForm;
		TGIS_Point value;
		if (!shapeLayer.CS.Equals(form.GisViewer.CS))
		{
			value = shapeLayer.CS.FromCS(form.GisViewer.CS, point);
		}
		else
		{
			value = point;
		}
		List<PCSWMM.LyrProp.TField> list = LayerFieldConfig.GetFieldsByAttribute(shapeLayer, "X");
		List<PCSWMM.LyrProp.TField> list2 = LayerFieldConfig.GetFieldsByAttribute(shapeLayer, "Y");
		form.SetShapeAttribute(shape, "X", value.X, true, list, false);
		form.SetShapeAttribute(shape, "Y", value.Y, false, list2, false);
	}

	/// <summary>
	/// Moves the node end of each inlet link to point, the same way MoveShape does. Lengths are
	/// updated when the settings flag is set or the user has confirmed. Otherwise
	/// ConfirmLayerUpdate is asked at most once, and later links after a declined prompt get no
	/// length update.
	/// </summary>
	private void UpdateAttachedLinks(TGIS_Point point, int index)
	{
		bool confirmed = false;
		bool flag = true;
		for (int i = 0; i < inletLinks[index].Count; i++)
		{
			TGIS_LayerVector linkLayer = (TGIS_LayerVector)mainForm.GisViewer.Get(inletLinks[index][i].Name);
			if (linkLayer != null)
			{
				TGIS_Shape linkShape = linkLayer.GetShape(inletLinks[index][i].Size);
				if (linkShape != null)
				{
					linkShape = linkShape.MakeEditable();
					TGIS_Point[] array = new TGIS_Point[linkShape.GetNumPoints()];
					for (int j = 0; j < array.Length; j++)
					{
						array[j] = linkShape.GetPoint(0, j);
					}
					if (inletLinks[index][i].Flags == 0)
					{
						array[0] = point;
					}
					else
					{
						array[array.Length - 1] = point;
					}
					linkShape.Reset();
					linkShape.Lock(TGIS_Lock.Extent);
					linkShape.AddPart();
					for (int k = 0; k < array.Length; k++)
					{
						linkShape.AddPoint(array[k]);
					}
					linkShape.Unlock();
					if (mainForm.GetSettingsFlag() | confirmed)
					{
						ShapeMeasures.UpdateShapeLength(linkShape, null);
					}
					else if (flag)
					{
						flag = false;
						mainForm.ConfirmLayerUpdate(linkLayer, true, out confirmed);
						if ((mainForm.GetSettingsFlag() || mainForm.IsProjectSaved) | confirmed)
						{
							ShapeMeasures.UpdateShapeLength(linkShape, null);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// A UID match alone is not enough, because UIDs can repeat across layers. The shape's layer
	/// name must also match the current layer's name, trimmed and case-insensitively.
	/// </summary>
	private bool IsSelected(TGIS_Shape shape)
	{
		for (int i = 0; i < selectedUids.Count; i++)
		{
			if (selectedUids[i] == shape.Uid && AppHelpers.EqualsIgnoreCaseTrimmed(mainForm.GetCurrentLayer().Name, shape.Layer.Name))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Unlike MoveNodeCoordinates, this moves the node's geometry as well as its X/Y attributes.
	/// </summary>
	private void MoveNode(string nodeName, TGIS_Point point)
	{
		TGIS_Shape shape = mainForm.FindNodeShape(nodeName);
		if (shape != null)
		{
			shape = shape.MakeEditable();
			shape.SetPosition(point, shape.Layer, 0.0);
			SetShapeCoordinates(shape, point);
		}
	}

	/// <summary>
	/// Draws a dotted black line one pixel wide from startPoint to endPoint. It then draws a yellow
	/// circle with no outline, ControlGap across, centred on endPoint. Example: ControlGap 8 gives
	/// num 4 and an ellipse from endPoint−4 of size 8.
	/// </summary>
	public void SetRenderer(TGIS_RendererAbstract renderer)
	{
		renderer.CanvasPen.Style = TGIS_PenStyle.Dot;
		renderer.CanvasPen.Color = TGIS_Color.Black;
		renderer.CanvasPen.Width = 1;
		ViewerExtensions.DrawCanvasLine(renderer, startPoint, endPoint);
		renderer.CanvasPen.Style = TGIS_PenStyle.Clear;
		renderer.CanvasBrush.Color = TGIS_Color.Yellow;
		int num = LayoutHelpers.ControlGap / 2;
		renderer.CanvasDrawEllipse(endPoint.X - num, endPoint.Y - num, LayoutHelpers.ControlGap, LayoutHelpers.ControlGap);
	}
}

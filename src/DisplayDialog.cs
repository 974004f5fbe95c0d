using System;
using System.Collections.Generic;
using PCSWMM;
using PCSWMM.Scripts;
using TatukGIS.NDK;

/// <summary>
/// Network tracing over the active project's nodes and links: from a node or link, the entities
/// upstream (against the link direction Node1 -> Node2) or downstream of it. The map commands
/// select the traced shapes; the script entities (PyEntity) get them as a list. Shapes are found
/// by ID in the node and link layers.
/// </summary>
internal class DisplayDialog
{
	private readonly FormMain formMain;

	public DisplayDialog()
	{
		formMain = AppContext.MainForm;
	}

	/// <summary>The nodes and links next to the shape in the given direction (one step).</summary>
	internal List<PyEntity> TraceNextStep(TGIS_Shape shape, TGIS_LayerVector layer, bool upstream)
	{
		return ToEntities(Trace(ShapeExtensions.GetName(shape), upstream, false));
	}

	/// <summary>Every node and link connected to the shape in the given direction.</summary>
	internal List<PyEntity> TraceConnected(TGIS_Shape shape, TGIS_LayerVector layer, bool upstream)
	{
		return ToEntities(Trace(ShapeExtensions.GetName(shape), upstream, true));
	}

	/// <summary>
	/// Selects on the map what lies upstream (or downstream) of the selected shapes of the current
	/// layer: all of it when connected, else the next step only. keepSelection adds to the
	/// current selection instead of replacing it.
	/// </summary>
	internal void SelectTraced(bool upstream, bool connected, bool keepSelection)
	{
		List<string> ids = new List<string>();
		foreach (string start in SelectedNames())
		{
			ids.AddRange(Trace(start, upstream, connected));
		}
		SelectOnMap(ids, keepSelection);
	}

	/// <summary>
	/// Selects on the map the network connected to the selected shapes in both directions: the
	/// whole connected network when wholeNetwork, else the next step up and down.
	/// </summary>
	internal void SelectConnectedNetwork(bool wholeNetwork, bool keepSelection)
	{
		List<string> ids = new List<string>();
		foreach (string start in SelectedNames())
		{
			ids.AddRange(Trace(start, true, wholeNetwork));
			ids.AddRange(Trace(start, false, wholeNetwork));
		}
		SelectOnMap(ids, keepSelection);
	}

	private List<string> SelectedNames()
	{
		List<string> names = new List<string>();
		if (!formMain.TryGetVectorLayer(out TGIS_LayerVector layer) || layer.SelectedList == null)
		{
			return names;
		}
		foreach (long uid in layer.SelectedList.ToArray())
		{
			TGIS_Shape shape = layer.GetShape(uid);
			if (shape != null)
			{
				names.Add(ShapeExtensions.GetName(shape));
			}
		}
		return names;
	}

	/// <summary>
	/// IDs of the nodes and links reached from the named node or link (not including it). A link
	/// leads to its upstream (Node1) or downstream (Node2) node, a node to its links that end
	/// (upstream) or start (downstream) there. Loops end where an entity was already reached.
	/// </summary>
	private List<string> Trace(string startId, bool upstream, bool connected)
	{
		List<string> result = new List<string>();
		TBaseProject project = formMain.GetActiveProject();
		if (project == null || string.IsNullOrEmpty(startId))
		{
			return result;
		}
		HashSet<string> seen = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
		seen.Add(startId);
		Queue<TBaseNode> nodes = new Queue<TBaseNode>();
		TBaseNode startNode = project.FindNodeInAnyList(startId);
		if (startNode != null)
		{
			nodes.Enqueue(startNode);
		}
		else
		{
			TLink startLink = project.FindAnyLink(startId);
			if (startLink == null)
			{
				return result;
			}
			TBaseNode next = project.FindNodeInAnyList(upstream ? startLink.Node1 : startLink.Node2);
			if (next == null || !seen.Add(next.ID))
			{
				return result;
			}
			result.Add(next.ID);
			if (!connected)
			{
				return result;
			}
			nodes.Enqueue(next);
		}
		while (nodes.Count > 0)
		{
			TBaseNode node = nodes.Dequeue();
			if (node.Links == null)
			{
				continue;
			}
			foreach (TLink link in node.Links)
			{
				string near = upstream ? link.Node2 : link.Node1;
				if (!string.Equals(near, node.ID, StringComparison.InvariantCultureIgnoreCase) || !seen.Add(link.ID))
				{
					continue;
				}
				result.Add(link.ID);
				TBaseNode far = project.FindNodeInAnyList(upstream ? link.Node1 : link.Node2);
				if (far != null && seen.Add(far.ID))
				{
					result.Add(far.ID);
					if (connected)
					{
						nodes.Enqueue(far);
					}
				}
			}
		}
		return result;
	}

	private List<PyEntity> ToEntities(List<string> ids)
	{
		List<PyEntity> entities = new List<PyEntity>();
		foreach (string id in ids)
		{
			TGIS_Shape shape = formMain.FindShape(id);
			if (shape != null)
			{
				entities.Add(new PyEntity(shape));
			}
		}
		return entities;
	}

	private void SelectOnMap(List<string> ids, bool keepSelection)
	{
		List<TGIS_Shape> shapes = new List<TGIS_Shape>();
		foreach (string id in ids)
		{
			TGIS_Shape shape = formMain.FindShape(id);
			if (shape != null)
			{
				shapes.Add(shape);
			}
		}
		if (!keepSelection)
		{
			HashSet<TGIS_LayerVector> layers = new HashSet<TGIS_LayerVector>();
			foreach (TGIS_Shape shape in shapes)
			{
				if (shape.Layer is TGIS_LayerVector layer && layers.Add(layer))
				{
					layer.DeselectAll();
				}
			}
		}
		foreach (TGIS_Shape shape in shapes)
		{
			shape.MakeEditable().IsSelected = true;
		}
		formMain.RefreshMap();
	}
}

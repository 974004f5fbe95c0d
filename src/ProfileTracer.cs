/*
 * Traces a connected run of links through the active project and turns it into a profile of nodes
 * and conduits. A profile can come from comma-separated selected objects, from a list of link IDs,
 * or from a saved profile name. TraceProfile finds a path between each pair of neighbouring
 * selected objects and joins the pieces into `links`. The build then runs in a fixed order:
 * CollectConduits fills `conduitData` and `nodeData` from map shapes, BuildLists copies them into
 * `conduits` and `nodes`, and BuildIndices lays out positions in the order node, conduit, node.
 * ProfilePanel.LoadProfile receives all three lists, and any problems are collected as numbered
 * messages in `messages`.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using PCSWMM;
using PCSWMM.Profile;
using PCSWMM.User_Controls;
using TatukGIS.NDK;
using TatukGIS.NDK.WinForms;

public partial class ProfileTracer
{
	private FormMain formMain;

	/// <summary>
	/// Ordered path links, so that each link shares a node with the link before it; BuildIndices
	/// depends on that order.
	/// </summary>
	private List<TLink> links;

	/// <summary>
	/// Node data keyed by caption, case-insensitive, so one node reached from two conduits is
	/// stored once.
	/// </summary>
	private Dictionary<string, NodeElevationData> nodeData;

	private Dictionary<string, ConduitLink> conduitData;

	public bool HasErrors;

	private List<string> messages;

	private int messageNumber;

	/// <summary>
	/// Filled by BuildLists from the two dictionaries; the positions in `indices` point into these
	/// lists, so they must be rebuilt together.
	/// </summary>
	private List<NodeElevationData> nodes;

	private List<ConduitLink> conduits;

	/// <summary>
	/// Positions laid out as node, conduit, node, conduit, ..., node; for n links this gives 2n+1
	/// entries.
	/// </summary>
	private List<int> indices;

	public ProfileTracer(FormMain mainForm)
	{
		formMain = mainForm;
		links = new List<TLink>();
		nodeData = new Dictionary<string, NodeElevationData>(StringComparer.InvariantCultureIgnoreCase);
		conduitData = new Dictionary<string, ConduitLink>(StringComparer.InvariantCultureIgnoreCase);
		messages = new List<string>();
		nodes = new List<NodeElevationData>();
		conduits = new List<ConduitLink>();
		indices = new List<int>();
	}

	/// <summary>
	/// Any message, warning or not, sets HasErrors, and the number in front comes from
	/// `messageNumber`, which ResetState sets back to 1.
	/// </summary>
	private void AddMessage(string message)
	{
		string item = $"{messageNumber}. {message}";
		messageNumber++;
		if (!HasErrors)
		{
			HasErrors = true;
		}
		messages.Add(item);
	}

	/// <summary>
	/// Pops the newest path found by FindPath off the stack and joins it to `pathLinks`. The new
	/// piece goes on the end when its first link touches the current last link, or in front when
	/// its last link touches the current first link. Returns false when the stack is empty or the
	/// piece touches neither end.
	/// </summary>
	private bool AppendPath(Stack stack, List<TLink> pathLinks, TLink startLink)
	{
		List<TLink> path = new List<TLink>();
		if (stack.Count == 0)
		{
			return false;
		}
		while (stack.Count > 0)
		{
			path.Add((TLink)stack.Pop());
		}
		// The starting link is put in front of the new piece only when it is not already in
		// `pathLinks` (checked by reference) and does not match the piece's first ID.
		if (startLink != null)
		{
			int num = 0;
			for (; num < pathLinks.Count; num++)
			{
				if ((object)pathLinks[num] == startLink)
				{
					break;
				}
			}
			if (num >= pathLinks.Count && !AppHelpers.EqualsIgnoreCaseTrimmed(startLink.ID, path[0].ID))
			{
				path.Insert(0, startLink);
			}
		}
		if (pathLinks.Count == 0)
		{
			pathLinks.AddRange(path);
			return true;
		}
		TLink tLink = pathLinks[pathLinks.Count - 1];
		TLink obj = path[0];
		if (tLink == null || obj == null)
		{
			return false;
		}
		// Example: the path ends with link A-B and the new piece starts with B-C; they share B, so
		// the piece is added to the end.
		if (AppHelpers.EqualsIgnoreCaseTrimmed(tLink.Node1, obj.Node1) || AppHelpers.EqualsIgnoreCaseTrimmed(tLink.Node1, obj.Node2) || AppHelpers.EqualsIgnoreCaseTrimmed(tLink.Node2, obj.Node1) || AppHelpers.EqualsIgnoreCaseTrimmed(tLink.Node2, obj.Node2))
		{
			for (int i = 0; i < path.Count; i++)
			{
				pathLinks.Add(path[i]);
			}
			return true;
		}
		tLink = pathLinks[0];
		obj = path[path.Count - 1];
		if (tLink == null || obj == null)
		{
			return false;
		}
		if (!AppHelpers.EqualsIgnoreCaseTrimmed(tLink.Node1, obj.Node1) && !AppHelpers.EqualsIgnoreCaseTrimmed(tLink.Node1, obj.Node2) && !AppHelpers.EqualsIgnoreCaseTrimmed(tLink.Node2, obj.Node1) && !AppHelpers.EqualsIgnoreCaseTrimmed(tLink.Node2, obj.Node2))
		{
			return false;
		}
		// Prepending is done by adding the old links after the new piece and then replacing the
		// contents of `pathLinks`, which keeps the same list object.
		for (int j = 0; j < pathLinks.Count; j++)
		{
			path.Add(pathLinks[j]);
		}
		pathLinks.Clear();
		pathLinks.AddRange(path);
		return true;
	}

	/// <summary>
	/// Picks the node to continue tracing from when the from-object is a link already in the path.
	/// If it is the first link, the result is its end not shared with the second link; if it is the
	/// last link, its end not shared with the one before it. Returns null when `link` is at neither
	/// end, which leaves the caller's stack empty and so reports no path.
	/// </summary>
	private TBaseNode GetStartingNode(List<TLink> pathLinks, TLink link, TBaseNode startNode)
	{
		TBaseNode result = null;
		TBaseProject tBaseProject = formMain.GetActiveProject();
		if (pathLinks.Count != 0 && link != null)
		{
			// With one link in the path there is no neighbour to compare with, so Node2 is used
			// unless it is the node the trace started from, in which case Node1 is used.
			if (pathLinks.Count == 1)
			{
				if (AppHelpers.EqualsIgnoreCaseTrimmed(pathLinks[0].ID, link.ID))
				{
					result = tBaseProject.FindAnyNode(link.Node2);
					if (AppHelpers.EqualsIgnoreCaseTrimmed(result.ID, startNode.ID))
					{
						result = tBaseProject.FindAnyNode(link.Node1);
					}
				}
			}
			else if (AppHelpers.EqualsIgnoreCaseTrimmed(pathLinks[0].ID, link.ID))
			{
				TLink tLink = pathLinks[0];
				TLink tLink2 = pathLinks[1];
				if (AppHelpers.EqualsIgnoreCaseTrimmed(tLink.Node1, tLink2.Node2) || AppHelpers.EqualsIgnoreCaseTrimmed(tLink.Node1, tLink2.Node1))
				{
					result = tBaseProject.FindAnyNode(tLink.Node2);
				}
				else if (AppHelpers.EqualsIgnoreCaseTrimmed(tLink.Node2, tLink2.Node2) || AppHelpers.EqualsIgnoreCaseTrimmed(tLink.Node2, tLink2.Node1))
				{
					result = tBaseProject.FindAnyNode(tLink.Node1);
				}
			}
			else if (AppHelpers.EqualsIgnoreCaseTrimmed(pathLinks[pathLinks.Count - 1].ID, link.ID))
			{
				TLink tLink3 = pathLinks[pathLinks.Count - 1];
				TLink tLink4 = pathLinks[pathLinks.Count - 2];
				if (AppHelpers.EqualsIgnoreCaseTrimmed(tLink3.Node1, tLink4.Node2) || AppHelpers.EqualsIgnoreCaseTrimmed(tLink3.Node1, tLink4.Node1))
				{
					result = tBaseProject.FindAnyNode(tLink3.Node2);
				}
				else if (AppHelpers.EqualsIgnoreCaseTrimmed(tLink3.Node2, tLink4.Node2) || AppHelpers.EqualsIgnoreCaseTrimmed(tLink3.Node2, tLink4.Node1))
				{
					result = tBaseProject.FindAnyNode(tLink3.Node1);
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Takes matching comma-separated ID and type lists and turns each entry into a node or link
	/// object. A type that matches neither label is skipped without a message. It traces a path
	/// between each neighbouring pair of objects and builds and shows the profile. Returns false on
	/// any lookup, path or build failure; message boxes are shown for input and path errors.
	/// </summary>
	public bool TraceProfile(string objectIds, string objectTypes, int parallelMode, string material)
	{
		string text = Localizer2.GetLocalizedString("2851") + objectIds;
		Dictionary<string, int> selectedLinks = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
		string text2 = null;
		// The material is passed to FindPath only in parallel mode 5; in every other mode the
		// trace is run with null.
		if (parallelMode == 5 && !string.IsNullOrEmpty(material))
		{
			text2 = material;
		}
		ResetState();
		TBaseProject tBaseProject = formMain.GetActiveProject();
		if (tBaseProject == null)
		{
			return false;
		}
		List<object> list = new List<object>();
		char[] separator = new char[1] { ',' };
		string[] array = objectIds.Split(separator);
		string[] array2 = objectTypes.Split(separator);
		// Each ID must have one type at the same position, so lists of different lengths are
		// rejected before anything is looked up.
		if (array2.Length != array.Length)
		{
			return false;
		}
		int i;
		for (i = 0; i < array.Length; i++)
		{
			if (array[i] != null)
			{
				array[i] = array[i].Trim();
			}
			if (array2[i] != null)
			{
				array2[i] = array2[i].Trim();
			}
		}
		for (i = 0; i < array.Length; i++)
		{
			if (string.IsNullOrEmpty(array[i]))
			{
				continue;
			}
			if (array2[i] == AppConstants.SaveMenuLabel)
			{
				TBaseNode tBaseNode = tBaseProject.FindAnyNode(array[i]);
				if (tBaseNode == null)
				{
					FormMessage.ShowTextWithCaptionAndIcon(string.Format(Localizer2.GetLocalizedString("1998"), array[i]), text, MessageBoxIcon.Hand);
					return false;
				}
				list.Add(tBaseNode);
			}
			else if (array2[i] == AppConstants.PrintMenuTitle)
			{
				TLink tLink = tBaseProject.FindAnyLink(array[i]);
				if (tLink == null)
				{
					FormMessage.ShowTextWithCaptionAndIcon(string.Format(Localizer2.GetLocalizedString("2861"), array[i]), text, MessageBoxIcon.Hand);
					return false;
				}
				list.Add(tLink);
				// Links the user picked are recorded with their position, and
				// ApplyParallelLinkPreference never replaces them; a repeated ID keeps its first
				// position.
				if (!selectedLinks.ContainsKey(array[i]))
				{
					selectedLinks.Add(array[i], i);
				}
			}
		}
		if (list.Count < 2)
		{
			FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("2853"), text, MessageBoxIcon.Hand);
			return false;
		}
		try
		{
			// The project is prepared before any FindPath call.
			PrepareProject();
			Stack stack = new Stack();
			links = new List<TLink>();
			TBaseNode startNode = null;
			for (i = 0; i < list.Count - 1; i++)
			{
				TBaseNode fromNode;
				TLink fromLink;
				if (list[i] is TBaseNode tBaseNode3)
				{
					fromNode = tBaseNode3;
					fromLink = null;
				}
				else
				{
					fromLink = (TLink)list[i];
					fromNode = null;
				}
				TBaseNode toNode;
				TLink toLink;
				if (list[i + 1] is TBaseNode tBaseNode4)
				{
					toNode = tBaseNode4;
					toLink = null;
				}
				else
				{
					toLink = (TLink)list[i + 1];
					toNode = null;
				}
				if (fromNode == null)
				{
					// For the first segment starting at a link, the trace is tried from Node1
					// first. If that finds nothing, marks are reset from the still-empty `links`
					// and the trace is tried again from Node2.
					if (links.Count == 0)
					{
						fromNode = tBaseProject.FindAnyNode(fromLink.Node1);
						FindPath(fromNode, toNode, toLink, stack, text2);
						if (stack.Count == 0)
						{
							fromNode = tBaseProject.FindAnyNode(fromLink.Node2);
							MarkLinks(links);
							FindPath(fromNode, toNode, toLink, stack, text2);
						}
					}
					else
					{
						fromNode = GetStartingNode(links, fromLink, startNode);
						if (fromNode != null)
						{
							// When the continuation node is already the target node, this segment
							// is empty, so it is skipped without adding a path.
							if ((object)fromNode == toNode)
							{
								continue;
							}
							FindPath(fromNode, toNode, toLink, stack, text2);
						}
					}
				}
				else
				{
					FindPath(fromNode, toNode, toLink, stack, text2);
				}
				// The node of the first segment is kept so that GetStartingNode can pick the far
				// end of a single-link path on later segments.
				if (i == 0)
				{
					startNode = fromNode;
				}
				if (stack.Count == 0)
				{
					string message = Localizer2.GetLocalizedString("2854");
					// The error text depends on which trace options are on, so the user sees which
					// setting may have blocked the path.
					if (formMain.IsDownstreamTraceOnly && formMain.IsAvoidingOutlets)
					{
						message = Localizer2.GetLocalizedString("2855");
					}
					else if (formMain.IsDownstreamTraceOnly)
					{
						message = Localizer2.GetLocalizedString("2856");
					}
					else if (formMain.IsAvoidingOutlets)
					{
						message = Localizer2.GetLocalizedString("2857");
					}
					message = message + "\r\n\r\n" + string.Format(Localizer2.GetLocalizedString("2858"), objectIds);
					FormMessage.ShowTextWithCaptionAndIcon(message, text, MessageBoxIcon.Hand);
					return false;
				}
				if (!AppendPath(stack, links, fromLink))
				{
					return false;
				}
				// After each joined segment, links are marked again so their Marked flags match
				// the path built so far.
				MarkLinks(links);
			}
			if (parallelMode != 0)
			{
				ApplyParallelLinkPreference(parallelMode, material, selectedLinks);
			}
			if (messages.Count > 0)
			{
				string text3 = "";
				for (i = 0; i < messages.Count; i++)
				{
					text3 = text3 + messages[i] + "\r\n";
				}
				formMain.WriteLogMessage(text3, AppConstants.ApplicationTitle);
			}
			// The node and conduit data are cleared so the build starts only from the final
			// `links`, including any parallel links swapped in above.
			nodeData.Clear();
			conduitData.Clear();
			CollectConduits();
			BuildLists();
			if (BuildIndices())
			{
				formMain.ResetViewer();
				SelectProfileShapes();
				ProfilePanel.LoadProfile(conduits, nodes, indices, false, null, null, null);
				return true;
			}
			Viewer.Refresh();
		}
		catch (Exception ex)
		{
			FormMessage.ShowTextWithCaptionAndIcon(AppHelpers.GetExceptionDetails(ex), text, MessageBoxIcon.Hand);
		}
		if (HasErrors)
		{
			WriteMessagesToLog();
		}
		return false;
	}

	/// <summary>
	/// Builds and shows a profile straight from a ready-made ordered link list. `pathLinks` becomes
	/// the tracer's own list by reference, and messages are not reset first.
	/// </summary>
	public bool LoadLinks(List<TLink> pathLinks)
	{
		try
		{
			links = pathLinks;
			nodeData.Clear();
			conduitData.Clear();
			CollectConduits();
			BuildLists();
			if (BuildIndices())
			{
				formMain.ResetViewer();
				SelectProfileShapes();
				ProfilePanel.LoadProfile(conduits, nodes, indices, false, null, null, null);
				return true;
			}
			Viewer.Refresh();
		}
		catch (Exception exception)
		{
			AppHelpers.ShowErrorDialog(exception, null);
		}
		return false;
	}

	private void WriteMessagesToLog()
	{
		StringBuilder stringBuilder = new StringBuilder();
		for (int i = 0; i < messages.Count; i++)
		{
			stringBuilder.AppendLine(messages[i]);
		}
		string text = stringBuilder.ToString();
		if (!string.IsNullOrEmpty(text))
		{
			formMain.WriteLogMessage(text, AppConstants.ApplicationTitle);
		}
	}

	internal string GetMessages()
	{
		StringBuilder stringBuilder = new StringBuilder();
		for (int i = 0; i < messages.Count; i++)
		{
			stringBuilder.AppendLine(messages[i]);
		}
		return stringBuilder.ToString();
	}

	/// <summary>
	/// Loads a saved profile by name. A profile that lists links is rebuilt through LoadLinkIds.
	/// Otherwise, on the SWMM engine, its profile-line shape is found by name, selected, and handed
	/// to ConduitProfileBuilder. Messages go to the log only for interactive loads, meaning not
	/// batch and with no profileObjects.
	/// </summary>
	internal bool LoadFavoriteProfile(string profileName, bool isBatch, List<ProfileObject> profileObjects)
	{
		ResetState();
		try
		{
			TBaseProject tBaseProject = formMain.GetActiveProject();
			if (tBaseProject == null)
			{
				AddMessage(KeyStore.FirstKey);
				return false;
			}
			if (!tBaseProject.Profiles.ContainsKey(profileName))
			{
				AddMessage(string.Format(Localizer2.GetLocalizedString("2859"), profileName));
				return false;
			}
			tBaseProject.Profiles.TryGetValue(profileName, out var value);
			string[] array = value.GetLinks();
			// A stored link list takes priority over a profile-line name; the line path is tried
			// only when the list is null or empty.
			if (array != null && array.Length >= 1)
			{
				bool num = LoadLinkIds(array, isBatch, profileObjects, value.Properties);
				if (num)
				{
					ProfileRenderer gClass = formMain.HydraulicPanel.GetCurrentProfile();
					if (gClass != null)
					{
						gClass.SetOutputPath(profileName);
						formMain.HydraulicPanel.SelectProfile(gClass.GetOutputPath());
					}
				}
				return num;
			}
			if (formMain.IsSwmmEngine() && !string.IsNullOrEmpty(value.ProfileLineName))
			{
				if (formMain.GetProfileLineLayerInfo().IsLayerSet)
				{
					if (formMain.GetProfileLineLayerInfo().TryGetProfileLineLayer(out var profileLineLayer))
					{
						Dictionary<string, long> dictionary = VectorLayerExtensions.BuildShapeNameIndex(profileLineLayer);
						if (dictionary != null && dictionary.TryGetValue(value.ProfileLineName, out var value2))
						{
							TGIS_Shape tGIS_Shape = profileLineLayer.GetShape(value2);
							if (tGIS_Shape != null)
							{
								tGIS_Shape = tGIS_Shape.MakeEditable();
								profileLineLayer.DeselectAll();
								tGIS_Shape.IsSelected = true;
								ConduitProfileBuilder.GetInstance().BuildProfile(tGIS_Shape, value.Properties);
								formMain.HydraulicPanel.SelectProfile(value.Name);
								return true;
							}
						}
						AddMessage(Localizer2.GetLocalizedString("10920") + AppConstants.ColonSeparator() + value.ProfileLineName);
					}
					else
					{
						AddMessage(Localizer2.GetLocalizedString("10921"));
					}
				}
				else
				{
					AddMessage(Localizer2.GetLocalizedString("10919"));
				}
				return false;
			}
			AddMessage(Localizer2.GetLocalizedString("2860"));
			return false;
		}
		finally
		{
			if (HasErrors && !isBatch && profileObjects == null)
			{
				WriteMessagesToLog();
			}
		}
	}

	/// <summary>
	/// Resolves each ID to a project link; the first unknown ID stops the load with a message. The
	/// saved properties are applied to the current profile view before the lists are built. In
	/// batch mode, viewer reset and shape selection are skipped. Exceptions are turned into
	/// messages rather than dialogs.
	/// </summary>
	internal bool LoadLinkIds(string[] linkIds, bool isBatch, List<ProfileObject> profileObjects, ProfileProperties profileProperties)
	{
		try
		{
			if (linkIds == null)
			{
				return false;
			}
			links.Clear();
			TBaseProject tBaseProject = formMain.GetActiveProject();
			int i;
			for (i = 0; i < linkIds.Length; i++)
			{
				TLink tLink = tBaseProject.FindAnyLink(linkIds[i]);
				if (tLink == null)
				{
					AddMessage(string.Format(Localizer2.GetLocalizedString("2861"), linkIds[i]));
					return false;
				}
				links.Add(tLink);
			}
			nodeData.Clear();
			conduitData.Clear();
			formMain.HydraulicPanel.EnsureProfileView();
			formMain.HydraulicPanel.GetCurrentProfile()?.GetProfile().ApplyProperties(profileProperties, true, true);
			CollectConduits();
			BuildLists();
			if (BuildIndices())
			{
				if (!isBatch)
				{
					formMain.ResetViewer();
					SelectProfileShapes();
				}
				ProfilePanel.LoadProfile(conduits, nodes, indices, isBatch, profileObjects, profileProperties, null);
				return true;
			}
			Viewer.Refresh();
		}
		catch (Exception ex)
		{
			AddMessage(ex.Message + "\r\n" + ex.StackTrace);
		}
		return false;
	}

	/// <summary>
	/// Clears state left from the last run so that message numbers start at 1 and HasErrors
	/// reflects only this run.
	/// </summary>
	private void ResetState()
	{
		nodeData.Clear();
		conduitData.Clear();
		messages.Clear();
		messageNumber = 1;
		HasErrors = false;
	}

	/// <summary>
	/// Walks `links` in order to lay out node, conduit, node positions. Each step moves to the
	/// link's other end from the current node. Example: links A-B and B-C give the start node A,
	/// because A is not shared with the second link, then positions for A, A-B, B, B-C and C.
	/// Returns false when there are no links, when a link does not touch the current node, or when
	/// a name is not found in `nodes` or `conduits`.
	/// </summary>
	private bool BuildIndices()
	{
		try
		{
			indices.Clear();
			string nodeName;
			TLink tLink;
			// The start node is whichever end of the first link is not shared with the second
			// link; if Node1 is shared, Node2 is used.
			if (links.Count > 1)
			{
				tLink = links[0];
				TLink obj2 = links[1];
				if (!AppHelpers.EqualsIgnoreCaseTrimmed(tLink.Node1, obj2.Node1) && !AppHelpers.EqualsIgnoreCaseTrimmed(tLink.Node1, obj2.Node2))
				{
					nodeName = tLink.Node1;
				}
				else
				{
					nodeName = tLink.Node2;
				}
			}
			else
			{
				if (links.Count != 1)
				{
					return false;
				}
				// A single link has no neighbour to orient it, so it is always read from Node1 to
				// Node2.
				tLink = links[0];
				nodeName = tLink.Node1;
			}
			// A missing start node fails the build, as later lookups do.
			int num = FindNodeIndex(nodeName);
			if (num < 0)
			{
				AddMessage(string.Format(Localizer2.GetLocalizedString("2633"), nodeName));
				return false;
			}
			indices.Add(num);
			for (int i = 0; i < links.Count; i++)
			{
				tLink = links[i];
				if (AppHelpers.EqualsIgnoreCaseTrimmed(nodeName, tLink.Node1))
				{
					nodeName = tLink.Node2;
				}
				else if (AppHelpers.EqualsIgnoreCaseTrimmed(nodeName, tLink.Node2))
				{
					nodeName = tLink.Node1;
				}
				else
				{
					AddMessage(string.Format(Localizer2.GetLocalizedString("2862"), nodeName, tLink.ID));
					return false;
				}
				num = FindConduitIndex(links[i].ID);
				if (num < 0)
				{
					AddMessage(string.Format(Localizer2.GetLocalizedString("2634"), links[i].ID));
					return false;
				}
				indices.Add(num);
				num = FindNodeIndex(nodeName);
				if (num < 0)
				{
					AddMessage(string.Format(Localizer2.GetLocalizedString("2633"), nodeName));
					return false;
				}
				indices.Add(num);
			}
			return true;
		}
		catch (Exception ex)
		{
			AddMessage(ex.Message);
			return false;
		}
	}

	/// <summary>
	/// Linear, case-insensitive search by name; returns -1 when not found, and BuildIndices reports
	/// that case.
	/// </summary>
	private int FindConduitIndex(string name)
	{
		for (int i = 0; i < conduits.Count; i++)
		{
			if (AppHelpers.EqualsIgnoreCaseTrimmed(conduits[i].Name, name))
			{
				return i;
			}
		}
		return -1;
	}

	private int FindNodeIndex(string name)
	{
		for (int i = 0; i < nodes.Count; i++)
		{
			if (AppHelpers.EqualsIgnoreCaseTrimmed(nodes[i].Caption, name))
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Copies both dictionaries into the lists in dictionary order. Before each node is added, the
	/// conduits connected to it that are not on the profile are attached to it.
	/// </summary>
	private void BuildLists()
	{
		nodes.Clear();
		conduits.Clear();
		foreach (KeyValuePair<string, NodeElevationData> item in nodeData)
		{
			NodeElevationData gClass = item.Value;
			AddConnectedConduits(gClass, conduitData);
			nodes.Add(gClass);
		}
		foreach (KeyValuePair<string, ConduitLink> item2 in conduitData)
		{
			conduits.Add(item2.Value);
		}
	}

	/// <summary>
	/// For each link at the node that is not already in `conduitLookup`, searches the link layers
	/// in order and loads the shape from the first layer whose entries contain the ID. The search
	/// stops at that layer even when no shape is returned. Loaded conduits go into `node.Links`,
	/// not into the lookup.
	/// </summary>
	internal void AddConnectedConduits(NodeElevationData node, Dictionary<string, ConduitLink> conduitLookup)
	{
		TBaseNode tBaseNode = formMain.GetActiveProject().FindAnyNode(node.Caption);
		if (tBaseNode != null)
		{
			for (int i = 0; i < tBaseNode.Links.Count; i++)
			{
				TLink tLink = tBaseNode.Links[i];
				if (conduitLookup.ContainsKey(tLink.ID))
				{
					continue;
				}
				IEnumerator<int> enumerator = formMain.MapPanel.GetLinkLayerIndices().GetEnumerator();
				try
				{
					while (enumerator.MoveNext())
					{
						int current = enumerator.Current;
						if (formMain.LayerEntries[current].Contains(tLink.ID))
						{
							TGIS_Shape tGIS_Shape = formMain.FindShape(current, tLink.ID);
							if (tGIS_Shape != null)
							{
								ConduitLink gClass = new ConduitLink();
								LoadConduit(tGIS_Shape, gClass);
								node.Links.Add(gClass);
							}
							break;
						}
					}
				}
				finally
				{
					enumerator.Dispose();
				}
			}
		}
		else
		{
			AddMessage(string.Format(Localizer2.GetLocalizedString("2633"), node.Caption));
		}
	}

	/// <summary>
	/// Duplicates are removed first, so each link is loaded once. The first link with no shape
	/// stops the collection, and BuildIndices then fails to find that conduit.
	/// </summary>
	private void CollectConduits()
	{
		RemoveDuplicateLinks();
		for (int i = 0; i < links.Count; i++)
		{
			TGIS_Shape tGIS_Shape = formMain.ShapeLookup.FindLinkShape(links[i].ID);
			if (tGIS_Shape != null)
			{
				AddConduit(tGIS_Shape);
			}
			else
			{
				AddMessage(string.Format(Localizer2.GetLocalizedString("2634"), links[i].ID));
				return;
			}
		}
	}

	/// <summary>
	/// A conduit that fails to load or repeats an existing name is skipped, and so are its end
	/// nodes. Otherwise its inlet and outlet nodes are added as well.
	/// </summary>
	private void AddConduit(TGIS_Shape shape)
	{
		ConduitLink gClass = new ConduitLink();
		if (LoadConduit(shape, gClass) && !conduitData.ContainsKey(gClass.Name))
		{
			conduitData.Add(gClass.Name, gClass);
			AddNode(gClass.InletNode);
			AddNode(gClass.OutletNode);
		}
	}

	/// <summary>
	/// Accepts the shape only when its layer has a valid type and passes IsLayerTypeExtended; each
	/// rejection adds a message naming the layer.
	/// </summary>
	internal bool LoadConduit(TGIS_Shape shape, ConduitLink conduit)
	{
		if (conduit != null && shape != null)
		{
			shape = shape.MakeEditable();
			string layerName = shape.Layer?.Name;
			int layerIndex = formMain.GetLayerNameIndex(layerName);
			if (!formMain.IsValidLayerType(layerIndex))
			{
				AddMessage(string.Format(Localizer2.GetLocalizedString("2628"), layerName));
				return false;
			}
			if (!formMain.IsLayerTypeExtended(layerIndex))
			{
				AddMessage(layerName + Localizer2.GetLocalizedString("2867"));
				return false;
			}
			conduit.SetShape(shape);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Depth is the highest Ydata value minus the lowest, rounded to 3 decimals. Example: values 2,
	/// 5 and 3.5 give 3.0. With no name, no match or no values, the starting bounds give -20000,
	/// which is clamped to 0.
	/// </summary>
	public static double GetTransectDepth(TProject project, string transectName)
	{
		double num = -10000.0;
		double num2 = 10000.0;
		if (transectName != "")
		{
			// The list entry found by name is cast to TTransect, so any entry found under that
			// name must be a transect.
			project.Lists[24].TryGetValue(transectName, out var value);
			if (value != null)
			{
				TTransect tTransect = (TTransect)value;
				for (int i = 0; i < tTransect.Ydata.Count; i++)
				{
					double num3 = AppHelpers.ToDoubleOrZero(tTransect.Ydata[i]);
					if (num3 > num)
					{
						num = num3;
					}
					if (num3 < num2)
					{
						num2 = num3;
					}
				}
			}
		}
		double num4 = Math.Round(num - num2, 3);
		if (num4 < 0.0)
		{
			num4 = 0.0;
		}
		return num4;
	}

	/// <summary>
	/// Same max-minus-min rule as GetTransectDepth, with no rounding and in float. The transect
	/// name is read from the shape's "Transect" field.
	/// </summary>
	public static float GetShapeTransectDepth(TProject project, TGIS_Shape shape)
	{
		float num = -10000f;
		float num2 = 10000f;
		string text = AppHelpers.GetShapeFieldString(shape, "Transect");
		if (!string.IsNullOrEmpty(text))
		{
			project.Lists[24].TryGetValue(text, out var value);
			if (value != null)
			{
				TTransect tTransect = (TTransect)value;
				for (int i = 0; i < tTransect.Ydata.Count; i++)
				{
					float num3 = (float)AppHelpers.ToDoubleOrZero(tTransect.Ydata[i]);
					if (num3 > num)
					{
						num = num3;
					}
					if (num3 < num2)
					{
						num2 = num3;
					}
				}
			}
		}
		float num4 = num - num2;
		if (num4 < 0f)
		{
			num4 = 0f;
		}
		return num4;
	}

	/// <summary>
	/// Skips names already stored, so a node shared by two conduits is loaded once. A node with no
	/// shape adds a message but does not stop the build.
	/// </summary>
	private void AddNode(string nodeName)
	{
		if (nodeData.ContainsKey(nodeName))
		{
			return;
		}
		TGIS_Shape tGIS_Shape = formMain.ShapeLookup.FindNodeShape(nodeName);
		if (tGIS_Shape != null)
		{
			NodeElevationData gClass = new NodeElevationData();
			if (LoadNode(tGIS_Shape, gClass, IgnoreDuplicateNameError: false))
			{
				nodeData.Add(gClass.Caption, gClass);
			}
		}
		else
		{
			AddMessage(string.Format(Localizer2.GetLocalizedString("2633"), nodeName));
		}
	}

	/// <summary>
	/// Returns false when the shape's "Name" field is already a key in `nodeData`, unless
	/// IgnoreDuplicateNameError is set. It also returns false when the layer type is invalid or not
	/// enabled. Only then is the node state loaded from the shape.
	/// </summary>
	internal bool LoadNode(TGIS_Shape shape, NodeElevationData node, bool IgnoreDuplicateNameError)
	{
		if (shape == null)
		{
			return false;
		}
		shape = shape.MakeEditable();
		string text = AppHelpers.GetShapeFieldString(shape, "Name");
		if (nodeData.ContainsKey(text) && !IgnoreDuplicateNameError)
		{
			return false;
		}
		string layerName = shape.Layer.Name;
		int layerIndex = formMain.GetLayerNameIndex(layerName);
		if (!formMain.IsValidLayerType(layerIndex))
		{
			AddMessage(string.Format(Localizer2.GetLocalizedString("2628"), layerName));
			return false;
		}
		if (!formMain.IsLayerTypeEnabled(layerIndex))
		{
			AddMessage(layerName + Localizer2.GetLocalizedString("2868"));
			return false;
		}
		node.LoadState(shape);
		return true;
	}

	/// <summary>
	/// Selects every path link shape and every profile node shape on the map. Work is done under a
	/// viewer lock, which is released in finally even if a lookup throws. Missing shapes or layers
	/// add messages and are skipped.
	/// </summary>
	private void SelectProfileShapes()
	{
		ViewerLock viewerLock = new ViewerLock(formMain.MapViewer);
		try
		{
			for (int i = 0; i < links.Count; i++)
			{
				TGIS_Shape tGIS_Shape = formMain.ShapeLookup.FindLinkShape(links[i].ID);
				if (tGIS_Shape != null)
				{
					ShapeExtensions.Select(tGIS_Shape);
				}
				else
				{
					AddMessage(string.Format(Localizer2.GetLocalizedString("2874"), links[i].GetTypeName(), links[i].ID));
				}
			}
			foreach (KeyValuePair<string, NodeElevationData> item in nodeData)
			{
				NodeElevationData value = item.Value;
				TGIS_LayerVector tGIS_LayerVector = (TGIS_LayerVector)Viewer.Get(value.FontName);
				if (tGIS_LayerVector == null)
				{
					AddMessage(string.Format(Localizer2.GetLocalizedString("2628"), value.FontName));
					continue;
				}
				TGIS_Shape tGIS_Shape2 = tGIS_LayerVector.GetShape(value.ShapeId);
				if (tGIS_Shape2 != null)
				{
					ShapeExtensions.Select(tGIS_Shape2);
				}
				else
				{
					AddMessage(string.Format(Localizer2.GetLocalizedString("2869"), value.ShapeId, value.FontName));
				}
			}
		}
		finally
		{
			viewerLock.ReleaseLock();
		}
	}

	/// <summary>
	/// Sets Marked on every link in the project lists for the current engine: true when its ID is
	/// in `pathLinks`, false otherwise. Marks from earlier passes are therefore fully replaced.
	/// </summary>
	private void MarkLinks(List<TLink> pathLinks)
	{
		Dictionary<string, string> dictionary = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
		if (pathLinks == null)
		{
			return;
		}
		int num4;
		int num3;
		if (formMain.IsEpanetEngine())
		{
			num3 = 3;
			num4 = 5;
		}
		else
		{
			num3 = 8;
			num4 = 12;
		}
		int i;
		for (i = 0; i < pathLinks.Count; i++)
		{
			if (!dictionary.ContainsKey(pathLinks[i].ID))
			{
				dictionary.Add(pathLinks[i].ID, pathLinks[i].ID);
			}
		}
		for (i = num3; i <= num4; i++)
		{
			foreach (KeyValuePair<string, TObject> item in formMain.GetActiveProject().Lists[i])
			{
				TLink tLink = (TLink)(object)item.Value;
				if (dictionary.ContainsKey(tLink.ID))
				{
					tLink.Marked = true;
				}
				else
				{
					tLink.Marked = false;
				}
			}
		}
	}

	internal void PrepareProject()
	{
		formMain.GetActiveProject()?.PrepareForRun();
	}

	/// <summary>
	/// First clears the outlet-subcatchment sets of nodes in lists 4 to 7, then re-adds each list-3
	/// entry to the node named by its Data[6]. Entries with no value there, or naming no node, are
	/// left unattached.
	/// </summary>
	internal void RebuildOutletSubcatchments()
	{
		TProject tProject = formMain.GetProject();
		if (tProject == null)
		{
			return;
		}
		for (int i = 4; i <= 7; i++)
		{
			foreach (KeyValuePair<string, TObject> item in tProject.Lists[i])
			{
				TNode tNode = (TNode)(object)item.Value;
				tNode.ClearOutletSubcatchments();
			}
		}
		foreach (KeyValuePair<string, TObject> item2 in tProject.Lists[3])
		{
			TSubcatch tSubcatch = (TSubcatch)(object)item2.Value;
			string text = tSubcatch.Data[6];
			if (string.IsNullOrEmpty(text))
			{
				continue;
			}
			TNode tNode2 = tProject.FindNodeById(text);
			if (tNode2 != null)
			{
				tNode2.AddOutletSubcatchment(tSubcatch);
			}
		}
	}

	private void FindPath(TBaseNode fromNode, TBaseNode toNode, TLink toLink, Stack stack, string material)
	{
		formMain.GetActiveProject().FindPath(fromNode, toNode, toLink, stack, material);
	}

	/// <summary>
	/// Keeps the first occurrence of each ID, ignoring case. The list is replaced only when
	/// duplicates were found, so otherwise the same list object stays in `links`.
	/// </summary>
	private void RemoveDuplicateLinks()
	{
		List<TLink> list = new List<TLink>();
		Dictionary<string, TLink> dictionary = new Dictionary<string, TLink>(StringComparer.OrdinalIgnoreCase);
		for (int i = 0; i < links.Count; i++)
		{
			if (!dictionary.ContainsKey(links[i].ID))
			{
				list.Add(links[i]);
				dictionary.Add(links[i].ID, links[i]);
			}
		}
		if (list.Count < links.Count)
		{
			links = list;
		}
	}

	/// <summary>
	/// For each path link not picked by the user, looks at pipes leaving its Node1 that join the
	/// same two nodes and may swap one in. Modes 1 and 2 keep scanning, comparing each candidate
	/// with the link currently chosen. Modes 3, 4 and 5 keep the current link if it already meets
	/// the test, otherwise take the first candidate that does, then stop.
	/// </summary>
	private void ApplyParallelLinkPreference(int parallelMode, string material, Dictionary<string, int> selectedLinks)
	{
		bool addNodeInverts = formMain.HasValidConduits();
		if (parallelMode == 0)
		{
			return;
		}
		TBaseProject tBaseProject = formMain.GetActiveProject();
		for (int i = 0; i < links.Count; i++)
		{
			TLink tLink = links[i];
			if (selectedLinks.ContainsKey(tLink.ID))
			{
				continue;
			}
			TBaseNode tBaseNode = tBaseProject.FindAnyNode(tLink.Node1);
			string node2 = tLink.Node2;
			if (tBaseNode == null)
			{
				continue;
			}
			for (int j = 0; j < tBaseNode.Links.Count; j++)
			{
				TLink tLink2 = tBaseNode.Links[j];
				if (!tLink2.IsPipe || AppHelpers.EqualsIgnoreCaseTrimmed(tLink2.ID, tLink.ID) || !tLink2.ConnectsNodes(tLink.Node1, node2))
				{
					continue;
				}
				// In mode 1 a non-pipe is always replaced by a parallel pipe, and a pipe is
				// replaced when the candidate's offsets are not lower. Mode 2 applies the reverse
				// comparison.
				if (parallelMode == 1)
				{
					if (!tLink.IsPipe)
					{
						links[i] = tLink2;
						tLink = tLink2;
					}
					else if (HasHigherOffsets(tLink2, tLink, addNodeInverts))
					{
						links[i] = tLink2;
						tLink = tLink2;
					}
				}
				else if (parallelMode == 2)
				{
					if (!tLink.IsPipe)
					{
						links[i] = tLink2;
						tLink = tLink2;
					}
					else if (HasHigherOffsets(tLink, tLink2, addNodeInverts))
					{
						links[i] = tLink2;
						tLink = tLink2;
					}
				}
				else if (parallelMode == 3)
				{
					if (tLink.IsValidCurveType())
					{
						break;
					}
					if (tLink2.IsValidCurveType())
					{
						links[i] = tLink2;
						break;
					}
				}
				else if (parallelMode == 4)
				{
					if (IsPlainConduit(tLink))
					{
						break;
					}
					if (IsPlainConduit(tLink2))
					{
						links[i] = tLink2;
						break;
					}
				}
				else if (parallelMode == 5)
				{
					// Mode 5 compares field 4 of each link's Data with the requested material,
					// ignoring case.
					if (AppHelpers.EqualsIgnoreCaseTrimmed(tLink.Data[4], material))
					{
						break;
					}
					if (AppHelpers.EqualsIgnoreCaseTrimmed(tLink2.Data[4], material))
					{
						links[i] = tLink2;
						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// Returns true only when `first` is at least as high as `second` at both ends, comparing
	/// Data[7] and then Data[8]. Ties count as higher. Example: 1.2 and 0.8 against 1.0 and 0.8
	/// gives true. When addNodeInverts is set, each end also adds Data[7] of the matching node of
	/// `first` to both values. On the EPANET engine it always returns false.
	/// </summary>
	private bool HasHigherOffsets(TLink first, TLink second, bool addNodeInverts)
	{
		if (formMain.IsEpanetEngine())
		{
			return false;
		}
		double num = AppHelpers.ParseDoubleOrZero(first.Data[7]);
		double num2 = AppHelpers.ParseDoubleOrZero(second.Data[7]);
		if (addNodeInverts)
		{
			TNode tNode = formMain.GetProject().FindNodeById(first.Node1);
			if (tNode != null)
			{
				double num3 = AppHelpers.ParseDoubleOrZero(tNode.Data[7]);
				num += num3;
				num2 += num3;
			}
		}
		if (num < num2)
		{
			return false;
		}
		num = AppHelpers.ParseDoubleOrZero(first.Data[8]);
		num2 = AppHelpers.ParseDoubleOrZero(second.Data[8]);
		if (addNodeInverts)
		{
			TNode tNode2 = formMain.GetProject().FindNodeById(first.Node2);
			if (tNode2 != null)
			{
				double num4 = AppHelpers.ParseDoubleOrZero(tNode2.Data[7]);
				num += num4;
				num2 += num4;
			}
		}
		if (num < num2)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// On EPANET, any pipe counts. Otherwise the link must have ObjType 8 and no valid curve type;
	/// a null link gives false.
	/// </summary>
	private bool IsPlainConduit(TLink link)
	{
		if (formMain.IsEpanetEngine())
		{
			return link.IsPipe;
		}
		if (link != null)
		{
			if (link.ObjType != 8)
			{
				return false;
			}
			return !link.IsValidCurveType();
		}
		return false;
	}

	private TGIS_ViewerWnd Viewer
	{
		get
		{
			return formMain.MapViewer;
		}
	}

	private ProfileView ProfilePanel
	{
		get
		{
			return formMain.HydraulicPanel;
		}
	}
}

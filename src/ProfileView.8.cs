using System;
using System.Collections.Generic;
using System.Windows.Forms;

using TatukGIS.NDK;

using Nevron.UI.WinForm.Controls;
using Nevron.GraphicsCore;

using PCSWMM;


public partial class ProfileView : System.Windows.Forms.UserControl, ITabHost, IListHost, IFavoriteStore, INamedLayer
{
    /// <summary>
    /// Traces a profile through the given link. It walks at most two pipes upstream from Node1 and,
    /// when none exist and the flag allows, two downstream. It then walks two downstream from
    /// Node2, or back upstream from Node2 when nothing continues. The result is a node chain with
    /// exactly one more node than links. On any failure it returns without changing the profile.
    /// </summary>
    internal void ShowProfileForLink(TLink tlink_0)
    {
        if (tlink_0 == null)
        {
            return;
        }
        try
        {
            List<ConduitLink> list = new List<ConduitLink>();
            List<NodeElevationData> list2 = new List<NodeElevationData>();
            List<int> list3 = new List<int>();
            TatukGIS.NDK.TGIS_Layer tgis_Layer = VectorLayerExtensions.FindLayerByName(mainForm.tgis_ViewerWnd_0, tlink_0.GetTypeName());
            if (tgis_Layer != null && mainForm.GetCurrentLayer() != tgis_Layer)
            {
                mainForm.SetCurrentLayer(tgis_Layer);
            }
            TBaseNode tbaseNode = mainForm.GetActiveProject()?.vmethod_10(tlink_0.Node1);
            if (tbaseNode == null)
            {
                return;
            }
            TBaseNode tbaseNode2 = tbaseNode;
            Stack<TBaseNode> stack = new Stack<TBaseNode>();
            Stack<TLink> stack2 = new Stack<TLink>();
            // Doubles as the visited set, so each walk step never reuses a link already placed in
            // the profile.
            profileLinks = new Dictionary<string, TLink>(StringComparer.InvariantCultureIgnoreCase);
            // Each walk adds at most one link, and it prefers pipes. Calling it twice from the
            // latest node extends the chain by up to two links in that direction.
            if (!WalkUpstreamStacks(tbaseNode, stack, stack2))
            {
                return;
            }
            if (stack.Count > 0)
            {
                tbaseNode = stack.Peek();
                if (!WalkUpstreamStacks(tbaseNode, stack, stack2))
                {
                    return;
                }
            }
            // The walk turns downstream only when no upstream link was found at all. The selected
            // link is registered first so the walk cannot pick it back up.
            if (stack.Count == 0 && !mainForm.bool_15)
            {
                if (profileLinks.ContainsKey(tlink_0.ID))
                {
                    profileLinks.Remove(tlink_0.ID);
                }
                profileLinks.Add(tlink_0.ID, tlink_0);
                if (!WalkDownstreamStacks(tbaseNode, stack, stack2))
                {
                    return;
                }
                if (stack.Count > 0)
                {
                    tbaseNode = stack.Peek();
                    if (!AppHelpers.EqualsIgnoreCaseTrimmed(tbaseNode.ID, tbaseNode2.ID) && !WalkDownstreamStacks(tbaseNode, stack, stack2))
                    {
                        return;
                    }
                }
            }
            List<TBaseNode> list4 = new List<TBaseNode>();
            List<TLink> list5 = new List<TLink>();
            // Stacks pop newest-first, so the farthest upstream node comes first and the chain
            // runs upstream to downstream.
            while (stack.Count > 0)
            {
                tbaseNode = stack.Pop();
                list4.Add(tbaseNode);
            }
            while (stack2.Count > 0)
            {
                TLink tlink = stack2.Pop();
                list5.Add(tlink);
            }
            // The selected link sits between its Node1 and its Node2, which are appended next.
            list5.Add(tlink_0);
            list4.Add(tbaseNode2);
            if (profileLinks.ContainsKey(tlink_0.ID))
            {
                profileLinks.Remove(tlink_0.ID);
            }
            profileLinks.Add(tlink_0.ID, tlink_0);
            tbaseNode = mainForm.GetActiveProject()?.vmethod_10(tlink_0.Node2);
            if (tbaseNode == null)
            {
                return;
            }
            tbaseNode2 = tbaseNode;
            list4.Add(tbaseNode);
            if (!WalkDownstreamLists(tbaseNode, list4, list5))
            {
                return;
            }
            // When the last node is still Node2, nothing was added downstream, and the second walk
            // is skipped.
            tbaseNode = list4[list4.Count - 1];
            if (!AppHelpers.EqualsIgnoreCaseTrimmed(tbaseNode.ID, tbaseNode2.ID) && !WalkDownstreamLists(tbaseNode, list4, list5))
            {
                return;
            }
            tbaseNode = list4[list4.Count - 1];
            // With no downstream continuation, the chain is extended by walking upstream links
            // into Node2 instead.
            if (AppHelpers.EqualsIgnoreCaseTrimmed(tbaseNode.ID, tbaseNode2.ID) && !mainForm.bool_15)
            {
                if (!WalkUpstreamLists(tbaseNode, list4, list5))
                {
                    return;
                }
                tbaseNode = list4[list4.Count - 1];
                if (!AppHelpers.EqualsIgnoreCaseTrimmed(tbaseNode.ID, tbaseNode2.ID) && !WalkUpstreamLists(tbaseNode, list4, list5))
                {
                    return;
                }
            }
            // A consistent chain has n nodes and n-1 links. Anything else means a walk branched or
            // failed, and nothing is drawn.
            if (list4.Count != list5.Count + 1)
            {
                return;
            }
            Dictionary<string, ConduitLink> dictionary = new Dictionary<string, ConduitLink>(StringComparer.InvariantCultureIgnoreCase);
            for (int i = 0; i < list5.Count; i++)
            {
                TatukGIS.NDK.TGIS_Shape tgis_Shape = list5[i].GetLinkShape();
                if (tgis_Shape == null)
                {
                    return;
                }
                ConduitLink gclass = new ConduitLink();
                if (!mainForm.gclass34_0.method_19(tgis_Shape, gclass))
                {
                    return;
                }
                list.Add(gclass);
                // Duplicate conduit keys are skipped here. The node version adds without this
                // check and would throw on a repeated key.
                if (!dictionary.ContainsKey(gclass.string_0))
                {
                    dictionary.Add(gclass.string_0, gclass);
                }
            }
            for (int i = 0; i < list4.Count; i++)
            {
                TatukGIS.NDK.TGIS_Shape tgis_Shape = list4[i]?.GetShape();
                if (tgis_Shape == null)
                {
                    return;
                }
                NodeElevationData gclass2 = new NodeElevationData();
                if (!mainForm.gclass34_0.method_21(tgis_Shape, gclass2, true))
                {
                    return;
                }
                mainForm.gclass34_0.method_16(gclass2, dictionary);
                list2.Add(gclass2);
                // Builds segment index pairs (i-1, i). Example: for 3 nodes the list is {0, 0,1,
                // 1,2}.
                if (i == 0)
                {
                    list3.Add(i);
                }
                else
                {
                    list3.Add(i - 1);
                    list3.Add(i);
                }
                if (!mainForm.gclass280_1.Visible)
                {
                    mainForm.gclass280_1.method_7();
                }
            }
            LoadProfile(list, list2, list3, false, null, null, null);
            LastElementId = tlink_0.ID;
            LastNodeId = string.Empty;
            HoverItemName = null;
            RefreshProfilePanel();
            pnlProfile.Focus();
        }
        catch (Exception ex)
        {
            Console.Write(ex.Message);
        }
    }

    /// <summary>
    /// Follows the first link whose Node2 is this node, preferring pipes and then any link type. It
    /// pushes the link and its upstream node. It returns false only when that node cannot be
    /// resolved. Finding no link leaves the stacks unchanged and still returns true.
    /// </summary>
    private bool WalkUpstreamStacks(TBaseNode tbaseNode_0, Stack<TBaseNode> stack_0, Stack<TLink> stack_1)
    {
        int i = 0;
        int count = tbaseNode_0.Links.Count;
        while (i < count)
        {
            TLink tlink = tbaseNode_0.Links[i];
            if (AppHelpers.EqualsIgnoreCaseTrimmed(tlink.Node2, tbaseNode_0.ID) && tlink.IsPipe && !profileLinks.ContainsKey(tlink.ID))
            {
                stack_1.Push(tlink);
                if (!profileLinks.ContainsKey(tlink.ID))
                {
                    profileLinks.Add(tlink.ID, tlink);
                }
                TBaseNode tbaseNode2 = mainForm.GetActiveProject().vmethod_10(tlink.Node1);
                if (tbaseNode2 == null)
                {
                    return false;
                }
                stack_0.Push(tbaseNode2);
                break;
            }
            i++;
        }
        // The loop ran to the end without a break, so no pipe qualified, and the search falls back
        // to non-pipe links.
        if (i >= count)
        {
            for (int j = 0; j < tbaseNode_0.Links.Count; j++)
            {
                TLink tlink = tbaseNode_0.Links[j];
                if (AppHelpers.EqualsIgnoreCaseTrimmed(tlink.Node2, tbaseNode_0.ID) && !profileLinks.ContainsKey(tlink.ID))
                {
                    stack_1.Push(tlink);
                    if (!profileLinks.ContainsKey(tlink.ID))
                    {
                        profileLinks.Add(tlink.ID, tlink);
                    }
                    TBaseNode tbaseNode2 = mainForm.GetActiveProject()?.vmethod_10(tlink.Node1);
                    if (tbaseNode2 == null)
                    {
                        return false;
                    }
                    stack_0.Push(tbaseNode2);
                    break;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Same as the stack version, but appends to the end of the chain lists.
    /// </summary>
    private bool WalkUpstreamLists(TBaseNode tbaseNode_0, List<TBaseNode> list_1, List<TLink> list_2)
    {
        int i = 0;
        int count = tbaseNode_0.Links.Count;
        while (i < count)
        {
            TLink tlink = tbaseNode_0.Links[i];
            if (AppHelpers.EqualsIgnoreCaseTrimmed(tlink.Node2, tbaseNode_0.ID) && tlink.IsPipe && !profileLinks.ContainsKey(tlink.ID))
            {
                list_2.Add(tlink);
                if (!profileLinks.ContainsKey(tlink.ID))
                {
                    profileLinks.Add(tlink.ID, tlink);
                }
                TBaseNode tbaseNode2 = mainForm.GetActiveProject().vmethod_10(tlink.Node1);
                if (tbaseNode2 == null)
                {
                    return false;
                }
                list_1.Add(tbaseNode2);
                break;
            }
            i++;
        }
        if (i >= count)
        {
            for (int j = 0; j < tbaseNode_0.Links.Count; j++)
            {
                TLink tlink = tbaseNode_0.Links[j];
                if (AppHelpers.EqualsIgnoreCaseTrimmed(tlink.Node2, tbaseNode_0.ID) && !profileLinks.ContainsKey(tlink.ID))
                {
                    list_2.Add(tlink);
                    if (!profileLinks.ContainsKey(tlink.ID))
                    {
                        profileLinks.Add(tlink.ID, tlink);
                    }
                    TBaseNode tbaseNode2 = mainForm.GetActiveProject().vmethod_10(tlink.Node1);
                    if (tbaseNode2 == null)
                    {
                        return false;
                    }
                    list_1.Add(tbaseNode2);
                    break;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Mirror of the upstream walk: follows links leaving this node (Node1) toward Node2.
    /// </summary>
    private bool WalkDownstreamStacks(TBaseNode tbaseNode_0, Stack<TBaseNode> stack_0, Stack<TLink> stack_1)
    {
        int i = 0;
        int count = tbaseNode_0.Links.Count;
        while (i < count)
        {
            TLink tlink = tbaseNode_0.Links[i];
            if (AppHelpers.EqualsIgnoreCaseTrimmed(tlink.Node1, tbaseNode_0.ID) && tlink.IsPipe && !profileLinks.ContainsKey(tlink.ID))
            {
                stack_1.Push(tlink);
                if (!profileLinks.ContainsKey(tlink.ID))
                {
                    profileLinks.Add(tlink.ID, tlink);
                }
                TBaseNode tbaseNode2 = mainForm.GetActiveProject().vmethod_10(tlink.Node2);
                if (tbaseNode2 == null)
                {
                    return false;
                }
                stack_0.Push(tbaseNode2);
                break;
            }
            i++;
        }
        if (i >= count)
        {
            for (int j = 0; j < tbaseNode_0.Links.Count; j++)
            {
                TLink tlink = tbaseNode_0.Links[j];
                if (AppHelpers.EqualsIgnoreCaseTrimmed(tlink.Node1, tbaseNode_0.ID) && !profileLinks.ContainsKey(tlink.ID))
                {
                    stack_1.Push(tlink);
                    if (!profileLinks.ContainsKey(tlink.ID))
                    {
                        profileLinks.Add(tlink.ID, tlink);
                    }
                    TBaseNode tbaseNode2 = mainForm.GetActiveProject().vmethod_10(tlink.Node2);
                    if (tbaseNode2 == null)
                    {
                        return false;
                    }
                    stack_0.Push(tbaseNode2);
                    break;
                }
            }
        }
        return true;
    }

    private bool WalkDownstreamLists(TBaseNode tbaseNode_0, List<TBaseNode> list_1, List<TLink> list_2)
    {
        int i = 0;
        int count = tbaseNode_0.Links.Count;
        while (i < count)
        {
            TLink tlink = tbaseNode_0.Links[i];
            if (AppHelpers.EqualsIgnoreCaseTrimmed(tlink.Node1, tbaseNode_0.ID) && tlink.IsPipe && !profileLinks.ContainsKey(tlink.ID))
            {
                list_2.Add(tlink);
                if (!profileLinks.ContainsKey(tlink.ID))
                {
                    profileLinks.Add(tlink.ID, tlink);
                }
                TBaseNode tbaseNode2 = mainForm.GetActiveProject()?.vmethod_10(tlink.Node2);
                if (tbaseNode2 == null)
                {
                    return false;
                }
                list_1.Add(tbaseNode2);
                break;
            }
            i++;
        }
        if (i >= count)
        {
            for (int j = 0; j < tbaseNode_0.Links.Count; j++)
            {
                TLink tlink = tbaseNode_0.Links[j];
                if (AppHelpers.EqualsIgnoreCaseTrimmed(tlink.Node1, tbaseNode_0.ID) && !profileLinks.ContainsKey(tlink.ID))
                {
                    list_2.Add(tlink);
                    if (!profileLinks.ContainsKey(tlink.ID))
                    {
                        profileLinks.Add(tlink.ID, tlink);
                    }
                    TBaseNode tbaseNode2 = mainForm.GetActiveProject()?.vmethod_10(tlink.Node2);
                    if (tbaseNode2 == null)
                    {
                        return false;
                    }
                    list_1.Add(tbaseNode2);
                    break;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// The same chain-building as the link version, but seeded with the node alone, so the chain
    /// runs through it. When no links are found at all, a message naming the node is shown instead
    /// of a profile.
    /// </summary>
    internal void ShowProfileForNode(TBaseNode tbaseNode_0)
    {
        if (tbaseNode_0 == null)
        {
            return;
        }
        List<ConduitLink> list = new List<ConduitLink>();
        List<NodeElevationData> list2 = new List<NodeElevationData>();
        List<int> list3 = new List<int>();
        TatukGIS.NDK.TGIS_Layer tgis_Layer = VectorLayerExtensions.FindLayerByName(mainForm.tgis_ViewerWnd_0, tbaseNode_0.GetTableName());
        if (tgis_Layer != null && mainForm.GetCurrentLayer() != tgis_Layer)
        {
            mainForm.SetCurrentLayer(tgis_Layer);
        }
        TBaseNode tbaseNode = tbaseNode_0;
        Stack<TBaseNode> stack = new Stack<TBaseNode>();
        Stack<TLink> stack2 = new Stack<TLink>();
        profileLinks = new Dictionary<string, TLink>(StringComparer.InvariantCultureIgnoreCase);
        if (!WalkUpstreamStacks(tbaseNode_0, stack, stack2))
        {
            return;
        }
        if (stack.Count > 0)
        {
            tbaseNode_0 = stack.Peek();
            if (!WalkUpstreamStacks(tbaseNode_0, stack, stack2))
            {
                return;
            }
        }
        if (stack.Count == 0 && !mainForm.bool_15)
        {
            tbaseNode_0 = tbaseNode;
            if (!WalkDownstreamStacks(tbaseNode_0, stack, stack2))
            {
                return;
            }
            if (stack.Count > 0)
            {
                tbaseNode_0 = stack.Peek();
                if (!AppHelpers.EqualsIgnoreCaseTrimmed(tbaseNode_0.ID, tbaseNode.ID) && !WalkDownstreamStacks(tbaseNode_0, stack, stack2))
                {
                    return;
                }
            }
        }
        List<TBaseNode> list4 = new List<TBaseNode>();
        List<TLink> list5 = new List<TLink>();
        while (stack.Count > 0)
        {
            tbaseNode_0 = stack.Pop();
            list4.Add(tbaseNode_0);
        }
        while (stack2.Count > 0)
        {
            TLink tlink = stack2.Pop();
            list5.Add(tlink);
        }
        list4.Add(tbaseNode);
        if (!WalkDownstreamLists(tbaseNode, list4, list5))
        {
            return;
        }
        tbaseNode_0 = list4[list4.Count - 1];
        if (!AppHelpers.EqualsIgnoreCaseTrimmed(tbaseNode_0.ID, tbaseNode.ID) && !WalkDownstreamLists(tbaseNode_0, list4, list5))
        {
            return;
        }
        tbaseNode_0 = list4[list4.Count - 1];
        if (AppHelpers.EqualsIgnoreCaseTrimmed(tbaseNode_0.ID, tbaseNode.ID) && !mainForm.bool_15)
        {
            if (!WalkUpstreamLists(tbaseNode_0, list4, list5))
            {
                return;
            }
            tbaseNode_0 = list4[list4.Count - 1];
            if (!AppHelpers.EqualsIgnoreCaseTrimmed(tbaseNode_0.ID, tbaseNode.ID) && !WalkUpstreamLists(tbaseNode_0, list4, list5))
            {
                return;
            }
        }
        if (list4.Count != list5.Count + 1)
        {
            return;
        }
        Dictionary<string, ConduitLink> dictionary = new Dictionary<string, ConduitLink>(StringComparer.InvariantCultureIgnoreCase);
        for (int i = 0; i < list5.Count; i++)
        {
            TatukGIS.NDK.TGIS_Shape tgis_Shape = list5[i].GetLinkShape();
            if (tgis_Shape == null)
            {
                return;
            }
            ConduitLink gclass = new ConduitLink();
            if (!mainForm.gclass34_0.method_19(tgis_Shape, gclass))
            {
                return;
            }
            list.Add(gclass);
            dictionary.Add(gclass.string_0, gclass);
        }
        for (int i = 0; i < list4.Count; i++)
        {
            TatukGIS.NDK.TGIS_Shape tgis_Shape = list4[i]?.GetShape();
            if (tgis_Shape == null)
            {
                return;
            }
            NodeElevationData gclass2 = new NodeElevationData();
            if (!mainForm.gclass34_0.method_21(tgis_Shape, gclass2, true))
            {
                return;
            }
            mainForm.gclass34_0.method_16(gclass2, dictionary);
            list2.Add(gclass2);
            if (i == 0)
            {
                list3.Add(i);
            }
            else
            {
                list3.Add(i - 1);
                list3.Add(i);
            }
        }
        if (list.Count > 0)
        {
            LoadProfile(list, list2, list3, false, null, null, null);
            LastNodeId = tbaseNode.ID;
            LastElementId = string.Empty;
            HoverItemName = null;
            RefreshProfilePanel();
            if (!mainForm.gclass280_1.Visible)
            {
                mainForm.gclass280_1.method_7();
                return;
            }
        }
        else
        {
            FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("5898"), tbaseNode_0.ID), MessageBoxIcon.Hand);
        }
    }

    private void ncommand_6_Click(object sender, CommandEventArgs e)
    {
        if (string.IsNullOrEmpty(LastElementId))
        {
            return;
        }
        // A top-level click goes ahead only right after the menu was shown, and it consumes that
        // state.
        if (((NCommand)sender).ParentCommand == null)
        {
            if (!gclass84_0.isRecentlyShown)
            {
                return;
            }
            gclass84_0.isRecentlyShown = false;
        }
        if (mainForm.TryCommitLink(LastElementId, null))
        {
            mainForm.RefreshStatusSafe(true);
        }
        mainForm.RefreshAttributesAsync();
    }

    internal bool TryGetLinkDepth(string string_27, out float float_28)
    {
        TBaseNode tbaseNode = mainForm.GetActiveProject()?.vmethod_10(string_27);
        float_28 = 0f;
        try
        {
            TatukGIS.NDK.TGIS_Shape tgis_Shape = mainForm.gclass27_0.method_61(string_27);
            if (tbaseNode != null && tgis_Shape != null)
            {
                tgis_Shape = tgis_Shape.MakeEditable();
                double double_ = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(tgis_Shape, ModelConstants.GetElevationLabel(tbaseNode.GetShapeLayerType())));
                float_28 = GetMaxBoundaryHeight(tbaseNode, double_);
                return true;
            }
        }
        catch
        {
        }
        return false;
    }

    /// <summary>
    /// Returns the highest top, rounded to 3 decimals, among the node's connected links: the crown
    /// of a pipe, or the top of structure types 10 and 11. The EPANET engine uses the node
    /// elevation plus diameter instead. The result is -100000 when nothing contributes.
    /// </summary>
    internal float GetMaxBoundaryHeight(TBaseNode tbaseNode_0, double double_0)
    {
        double num = -100000d;
        for (int i = 0; i < tbaseNode_0.Links.Count; i++)
        {
            if (tbaseNode_0.Links[i] != null)
            {
                TatukGIS.NDK.TGIS_Shape tgis_Shape = tbaseNode_0.Links[i].GetLinkShape();
                if (tgis_Shape != null && !ShapeExtensions.IsAny2DTag(tgis_Shape))
                {
                    tgis_Shape = tgis_Shape.MakeEditable();
                    double num2 = num;
                    if (mainForm.IsEpanetEngine())
                    {
                        num2 = AddDiameterOffset(tbaseNode_0.Links[i], tgis_Shape, double_0);
                    }
                    else if (tbaseNode_0.Links[i].IsPipe)
                    {
                        num2 = GetConduitSectionHeight(tbaseNode_0.ID, tbaseNode_0.Links[i], tgis_Shape, double_0);
                    }
                    else if (tbaseNode_0.Links[i].ObjType == 11 || tbaseNode_0.Links[i].ObjType == 10)
                    {
                        num2 = GetStructureHeight(tbaseNode_0.ID, tbaseNode_0.Links[i], tgis_Shape, double_0);
                    }
                    // Links of other types keep num2 equal to the running maximum, so they never
                    // raise it.
                    if (num2 > num)
                    {
                        num = num2;
                    }
                }
            }
        }
        return (float)System.Math.Round(num, 3);
    }

    /// <summary>
    /// Only link types 3 and 5 add their diameter to the elevation. Other types return the
    /// elevation unchanged.
    /// </summary>
    private double AddDiameterOffset(TLink tlink_0, TatukGIS.NDK.TGIS_Shape tgis_Shape_0, double double_0)
    {
        double num = double_0;
        if (tlink_0.ObjType == 3 || tlink_0.ObjType == 5)
        {
            double double_ = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(tgis_Shape_0, "Diameter"));
            num += ConvertDiameterUnits(double_);
        }
        return num;
    }

    /// <summary>
    /// Inches become feet (/12) when the project check is true, and millimetres become metres
    /// (/1000) otherwise. Example: 300 mm gives 0.3.
    /// </summary>
    private double ConvertDiameterUnits(double double_0)
    {
        if (AppContext.MainForm.GetEpanetProject().HasTimeBasedUnits())
        {
            double_0 /= 12.0;
        }
        else
        {
            double_0 /= 1000.0;
        }
        return double_0;
    }

    /// <summary>
    /// The offset applies only at the link's Node1; at the other end it is zero. A type 10 link
    /// whose Type matches the catalog entry has no height.
    /// </summary>
    private double GetStructureHeight(string string_27, TLink tlink_0, TatukGIS.NDK.TGIS_Shape tgis_Shape_0, double double_0)
    {
        bool flag = mainForm.HasValidConduits();
        double num;
        if (AppHelpers.EqualsIgnoreCaseTrimmed(string_27, tlink_0?.Node1))
        {
            num = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(tgis_Shape_0, "InOffset"));
        }
        else
        {
            num = 0.0;
        }
        double num2 = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(tgis_Shape_0, "Height"));
        if (tlink_0.ObjType == 10)
        {
            string type = AppHelpers.GetShapeFieldString(tgis_Shape_0, "Type");
            if (AppHelpers.EqualsIgnoreCaseTrimmed(type, FieldCatalog.string_47[1]))
            {
                num2 = 0.0;
            }
        }
        if (flag)
        {
            if (num < 0.0)
            {
                num = 0.0;
            }
            num2 = double_0 + num + num2;
        }
        else
        {
            if (double_0 > num)
            {
                num = double_0;
            }
            num2 = num + num2;
        }
        return num2;
    }

    private double GetConduitSectionHeight(string string_27, TLink tlink_0, TatukGIS.NDK.TGIS_Shape tgis_Shape_0, double double_0)
    {
        bool flag = mainForm.HasValidConduits();
        double num;
        if (AppHelpers.EqualsIgnoreCaseTrimmed(string_27, tlink_0.Node1))
        {
            num = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(tgis_Shape_0, "InOffset"));
        }
        else
        {
            num = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(tgis_Shape_0, "OutOffset"));
        }
        string text = AppHelpers.GetShapeFieldString(tgis_Shape_0, "XSection");
        double num2;
        if (AppHelpers.EqualsIgnoreCaseTrimmed(text, "IRREGULAR"))
        {
            string string_ = AppHelpers.GetShapeFieldString(tgis_Shape_0, "Transect");
            TTransect ttransect = mainForm.GetActiveProject().vmethod_39(string_);
            // An unknown transect gives 0 rather than a level.
            num2 = 0.0;
            if (ttransect != null)
            {
                num2 = ttransect.CalculateRoundedDepth();
                num2 = ComputeSectionLevel(flag, double_0, num, num2);
            }
        }
        else
        {
            num2 = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(tgis_Shape_0, "Geom1"));
            double cx = AppHelpers.ToDoubleOrZero(tgis_Shape_0.GetField("Geom2"));
            // Geom1 is adjusted by reference for the shape type, Geom2 and units before the level
            // is computed.
            FormXsect.smethod_12(text, cx, mainForm.GetActiveProject().UnitSystem, ref num2);
            num2 = ComputeSectionLevel(flag, double_0, num, num2);
        }
        return num2;
    }

    /// <summary>
    /// In offset mode, a negative offset is treated as 0 and the result is invert + offset + depth.
    /// Example: 100 + 0.5 + 1.2 = 101.7. Otherwise the offset is an absolute elevation, raised to
    /// at least the invert, and the result is max(invert, offset) + depth. Example: max(100, 99) +
    /// 1.2 = 101.2.
    /// </summary>
    internal static double ComputeSectionLevel(bool bool_32, double double_0, double double_1, double double_2)
    {
        if (bool_32)
        {
            if (double_1 < 0.0)
            {
                double_1 = 0.0;
            }
            return double_0 + double_1 + double_2;
        }
        if (double_0 > double_1)
        {
            double_1 = double_0;
        }
        return double_1 + double_2;
    }

    /// <summary>
    /// Resets every renderer's value series to one slot per loaded series. A slot is filled and
    /// flagged only for enabled series that are not the current one and that return data. The time
    /// steps and slider range are then rebuilt from those series.
    /// </summary>
    internal void RefreshAnimationData()
    {
        for (int i = 0; i < gclass96_1.Length; i++)
        {
            gclass96_1[i].ValueSeries = new List<float[,]>();
            if (mainForm.gclass1_0 != null)
            {
                gclass96_1[i].Flags = new bool[mainForm.gclass1_0.list_0.Count];
                for (int j = 0; j < mainForm.gclass1_0.list_0.Count; j++)
                {
                    gclass96_1[i].ValueSeries.Add(null);
                    gclass96_1[i].Flags[j] = false;
                    if (!AppHelpers.EqualsIgnoreCaseTrimmed(mainForm.gclass1_0.string_110, mainForm.gclass1_0.list_0[j].gclass1_0.string_110) && mainForm.gclass1_0.list_0[j].bool_2)
                    {
                        bool flag;
                        float[,] array = mainForm.gclass1_0.list_0[j].BuildFloatGrid(mainForm, gclass96_1[i], out flag);
                        if (flag)
                        {
                            gclass96_1[i].ValueSeries[j] = array;
                            gclass96_1[i].Flags[j] = true;
                        }
                    }
                }
            }
        }
        BuildTimeSteps();
        if (gclass93_0.Timestamps != null)
        {
            isAnimating = false;
            AnimateControl.SetMaximumAndClamp(gclass93_0.Timestamps.Length - 1);
            // An empty selection, where start equals end, is widened to the full timeline. A range
            // the user already chose is kept.
            if (AnimateControl.RangeStart == AnimateControl.RangeEnd)
            {
                AnimateControl.SetRange(0, gclass93_0.Timestamps.Length - 1);
            }
        }
    }

    /// <summary>
    /// Timestamps and index groups are rebuilt only when frame times exist and playback is enabled.
    /// Otherwise the previous arrays are kept.
    /// </summary>
    private void BuildTimeSteps()
    {
        if (FrameTimes != null && IsPlaybackEnabled)
        {
            SortedList<DateTime, DateTime> sortedList = CollectAllTimeStamps();
            StoreTimeSteps(sortedList);
            BuildFrameIndexes(sortedList.Count);
            return;
        }
    }

    /// <summary>
    /// Copies the sorted keys in ascending order, so Timestamps is strictly increasing.
    /// </summary>
    private void StoreTimeSteps(SortedList<DateTime, DateTime> sortedList_0)
    {
        gclass93_0.Timestamps = new DateTime[sortedList_0.Count];
        int num = 0;
        foreach (DateTime key in sortedList_0.Keys)
        {
            gclass93_0.Timestamps[num++] = key;
        }
    }

    /// <summary>
    /// Adds one entry per series in list order, null where the series has no times. Frame-based
    /// series are skipped when playback is off, so entries then no longer line up one to one with
    /// the series list.
    /// </summary>
    private void BuildFrameIndexes(int int_11)
    {
        gclass93_0.IndexGroups = new List<int[]>();
        for (int i = 0; i < mainForm.gclass1_0.list_0.Count; i++)
        {
            DateTime[] dateTime_;
            if (mainForm.gclass1_0.list_0[i].bool_1)
            {
                if (!IsPlaybackEnabled)
                {
                    continue;
                }
                dateTime_ = FrameTimes;
            }
            else
            {
                dateTime_ = mainForm.gclass1_0.list_0[i].dateTime_0;
            }
            if (dateTime_ == null)
            {
                gclass93_0.IndexGroups.Add(null);
            }
            else
            {
                int[] array = MapFrameIndexes(dateTime_, int_11);
                gclass93_0.IndexGroups.Add(array);
            }
        }
    }

    /// <summary>
    /// Maps each global timestamp to an index in one series' own times; a series keeps its index
    /// until the global clock reaches its next time. The series needs at least two times, since its
    /// second entry is read at once. Example: series times {t0,t2,t4} against global
    /// {t0,t1,t2,t3,t4} gives {0,0,1,1,2}.
    /// </summary>
    private int[] MapFrameIndexes(DateTime[] dateTime_4, int int_11)
    {
        int[] array = new int[int_11];
        DateTime dateTime = dateTime_4[1];
        array[0] = 0;
        int num2 = 0;
        bool flag = false;
        for (int i = 1; i < array.Length; i++)
        {
            // Each match with the series' next time advances the index by one.
            if (gclass93_0.Timestamps[i] == dateTime)
            {
                if (flag)
                {
                    flag = false;
                }
                else
                {
                    num2++;
                }
                int num3 = num2 + 1;
                // Past the end of the series, the last time is compared again so the index stops
                // at the final entry.
                dateTime = ((num3 >= dateTime_4.Length) ? dateTime_4[dateTime_4.Length - 1] : dateTime_4[num3]);
                // Once the series is used up, every remaining global step takes the last valid
                // index and the loop ends.
                if (num2 >= dateTime_4.Length)
                {
                    num2--;
                    while (i < array.Length)
                    {
                        array[i] = num2;
                        i++;
                    }
                    break;
                }
            }
            array[i] = num2;
        }
        return array;
    }

    /// <summary>
    /// Builds the union of playback frame times and, when the overview is on, every non-frame
    /// series' times, sorted and without duplicates. Duplicates are skipped because SortedList.Add
    /// throws on an existing key.
    /// </summary>
    private SortedList<DateTime, DateTime> CollectAllTimeStamps()
    {
        SortedList<DateTime, DateTime> sortedList = new SortedList<DateTime, DateTime>();
        for (int i = 0; i < FrameTimes.Length; i++)
        {
            if (!sortedList.ContainsKey(FrameTimes[i]))
            {
                sortedList.Add(FrameTimes[i], FrameTimes[i]);
            }
        }
        if (IsOverviewVisible && mainForm.gclass1_0.list_0 != null)
        {
            for (int j = 0; j < mainForm.gclass1_0.list_0.Count; j++)
            {
                if (!mainForm.gclass1_0.list_0[j].bool_1 && mainForm.gclass1_0.list_0[j].dateTime_0 != null)
                {
                    for (int k = 0; k < mainForm.gclass1_0.list_0[j].dateTime_0.Length; k++)
                    {
                        if (!sortedList.ContainsKey(mainForm.gclass1_0.list_0[j].dateTime_0[k]))
                        {
                            sortedList.Add(mainForm.gclass1_0.list_0[j].dateTime_0[k], mainForm.gclass1_0.list_0[j].dateTime_0[k]);
                        }
                    }
                }
            }
        }
        return sortedList;
    }

    /// <summary>
    /// Recomputes conduit end offsets relative to this node's invert, in each renderer's conduit
    /// list and in its own node's link list. The outlet end is updated only for type 5. A chart is
    /// redrawn only when something changed. A null renderer stops the whole loop.
    /// </summary>
    private void ApplyBaseOffset(NodeElevationData gclass89_0)
    {
        for (int i = 0; i < gclass96_1.Length; i++)
        {
            ProfileRenderer gclass = gclass96_1[i];
            if (gclass == null)
            {
                return;
            }
            bool flag = false;
            for (int j = 0; j < gclass.Conduits.Count; j++)
            {
                ConduitLink gclass2 = gclass.Conduits[j];
                if (gclass2 != null && !gclass2.vmethod_0())
                {
                    if (AppHelpers.EqualsIgnoreCaseTrimmed(gclass2.string_4, gclass89_0.string_0))
                    {
                        gclass2.float_2 = gclass2.float_4 - gclass89_0.InvertElevation;
                        flag = true;
                    }
                    else if (AppHelpers.EqualsIgnoreCaseTrimmed(gclass2.string_5, gclass89_0.string_0) && gclass2.int_0 == 5)
                    {
                        gclass2.float_3 = gclass2.float_5 - gclass89_0.InvertElevation;
                        flag = true;
                    }
                }
            }
            for (int k = 0; k < gclass.Nodes.Count; k++)
            {
                NodeElevationData gclass3 = gclass.Nodes[k];
                if (gclass3 != null && !gclass3.IsLabelHidden() && gclass3.string_0 == gclass89_0.string_0)
                {
                    for (int l = 0; l < gclass3.Links.Count; l++)
                    {
                        ConduitLink gclass2 = gclass3.Links[l];
                        if (AppHelpers.EqualsIgnoreCaseTrimmed(gclass2.string_4, gclass89_0.string_0))
                        {
                            gclass2.float_2 = gclass2.float_4 - gclass89_0.InvertElevation;
                            flag = true;
                        }
                        else if (AppHelpers.EqualsIgnoreCaseTrimmed(gclass2.string_5, gclass89_0.string_0) && gclass2.int_0 == 5)
                        {
                            gclass2.float_3 = gclass2.float_5 - gclass89_0.InvertElevation;
                            flag = true;
                        }
                    }
                }
            }
            if (flag)
            {
                gclass.DrawChart(null);
            }
        }
    }

    /// <summary>
    /// Display() is expected to block until the popup closes, which is why the control and popup
    /// are disposed right after it. The time is recorded so a quick re-click does not reopen it.
    /// </summary>
    private void ShowScenarioPropertiesPopup()
    {
        if (!MyPopup.CanActivate())
        {
            return;
        }
        NPopup npopup = mainForm.CreatePopup(this);
        ScenarioProperties scenarioProperties = new ScenarioProperties(npopup, ScenarioFillStyle.Value1, null);
        scenarioProperties.RefreshGrid();
        scenarioProperties.UpdateScenarioButton(IsOverviewVisible);
        npopup.PlacementTarget = barOptions;
        npopup.PlacementInfo.Offset = new NPoint((float)CommandOverview.VisualState.Bounds.Left, -2f);
        npopup.HostedControl = scenarioProperties;
        npopup.Size = new NSize(scenarioProperties.Size);
        npopup.Displayed += OnPopupDisplayed2;
        npopup.Display();
        MyPopup.lastClickTime = DateTime.Now;
        scenarioProperties.Dispose();
        scenarioProperties = null;
        npopup.Dispose();
    }

    private void OnPopupDisplayed2(object sender, EventArgs e)
    {
        ScenarioProperties scenarioProperties = ((NPopup)sender).HostedControl as ScenarioProperties;
        if (scenarioProperties != null)
        {
            scenarioProperties.StartFileCheck();
        }
    }

    internal void EnableOtherSeries()
    {
        CommandOverview.Checked = true;
        IsOverviewVisible = true;
    }

    private void ncommand_32_Click(object sender, CommandEventArgs e)
    {
        if (ChangeStepToggle.Checked)
        {
            ChangeStepToggle.Checked = false;
        }
        // Current value minus 2 is used as the step-back target.
        int num = AnimateControl.GetCurrentValue() - 2;
        AnimateControl.SetCurrentValue(num);
    }

    private void ncommand_33_Click(object sender, CommandEventArgs e)
    {
        if (ChangeStepToggle.Checked)
        {
            ChangeStepToggle.Checked = false;
        }
        int num = AnimateControl.GetCurrentValue();
        AnimateControl.SetCurrentValue(num);
    }

    internal void ClearFollowCheck()
    {
        if (ChangeStepToggle.Checked)
        {
            ChangeStepToggle.Checked = false;
        }
    }

    /// <summary>
    /// When play is disabled, all transport controls are turned off. Share stays enabled only if it
    /// is already checked.
    /// </summary>
    internal void UpdateAnimationCommands()
    {
        if (AnimatePlayCommand == null)
        {
            return;
        }
        bool enabled;
        if (!(enabled = AnimatePlayCommand.Enabled))
        {
            AnimateRewindCommand.Enabled = false;
            AnimateStepCommand.Enabled = false;
            AnimateStopCommand.Enabled = false;
            AnimateControl.Enabled = false;
            CommandShare.Enabled = CommandShare.Checked;
            return;
        }
        CommandShare.Enabled = enabled;
        AnimateRewindCommand.Enabled = AnimateControl.CanDecrease();
        AnimateStepCommand.Enabled = AnimateControl.CanIncrease();
        AnimateStopCommand.Enabled = AnimateRewindCommand.Enabled;
        AnimateControl.Enabled = true;
        barAnimate.Refresh();
    }
}

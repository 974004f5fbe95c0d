/*
 * Raises node inverts so that selected conduits reach a target slope, then writes the new
 * elevations to the node layers. ValidateInputs checks either a fixed percent slope or a numeric
 * slope attribute and selects the conduits. ExecuteCore walks those conduits and has
 * setConduitSlope work out each upstream rise; setOneNode adds that rise into the shared nodes
 * dictionary and can carry it to the nodes upstream. ShowResult previews these pending records in
 * a grid and flags diverging nodes whose other outlets miss the target, while CheckNodes followed
 * by Apply commit them. Problems collect in ErrList and reach the log through ShowResult or
 * ReportError.
 */
using Nevron.UI.WinForm.Controls;
using Python.Runtime;
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using TatukGIS.NDK;
using System.Linq;

namespace PCSWMM.Scripts
{
    public class PySetSlope : PyBaseTool
    {

        #region User defined properties
        /// <summary>
        /// Script-supplied conduits share the base class's EntitiesFromScript list, and setting
        /// this property replaces that list.
        /// </summary>
        public List<Scripts.PyEntity> Conduits { get { return EntitiesFromScript;} set { EntitiesFromScript = value; }}
        /// <summary>
        /// Target slope in percent. ValidateInputs accepts only values above 0 and at most 100, and
        /// skips this check when SlopeFromAttribute is set. It starts from the value that
        /// FormSetSlope.LoadSavedSlope returns.
        /// </summary>
        public double Slope { get; set; }
        public bool SlopeFromAttribute { get; set; } = false;
        /// <summary>
        /// Name of a numeric conduit field holding each conduit's slope in percent. ExecuteCore
        /// logs and skips any conduit whose value parses to 0 or whose magnitude exceeds 100.
        /// </summary>
        public string SlopeAttribute { get; set; }
        /// <summary>
        /// Decides which of rim and depth stays fixed when a node's invert moves. When true, Apply
        /// and ShowResult keep the rim and shrink the depth; when false, they keep the depth and
        /// move the rim with the invert.
        /// </summary>
        public bool PreserveNodeRim { get; set; } = true;
        /// <summary>
        /// When true, setConduitSlope also lifts every node it reaches upstream through incoming
        /// links, by the same rise as the conduit's upstream node.
        /// </summary>
        public bool RaiseUpstreamNodes { get; set; } = true;
        /// <summary>
        /// When true, a conduit whose upstream end would have to be lowered, because it is already
        /// steeper than the target, is left unchanged.
        /// </summary>
        public bool ApplyToFlatterConduitsOnly { get; set; } = true;
        #endregion                                                                                                                                         

        /// <summary>
        /// Target as a fraction (percent / 100), so 2 becomes 0.02. In attribute mode ExecuteCore
        /// overwrites it for each conduit, so afterwards it holds the value read for the last
        /// conduit.
        /// </summary>
        private double slope;
        private TGIS_LayerVector lyrConduit;
        
        /// <summary>
        /// Pending node records keyed by node ID, ignoring case. As ShowResult and Apply read them,
        /// MaxX is the new invert, MinX the starting invert, MaxY the rim and MinY the depth.
        /// </summary>
        private Dictionary<string, ShapeRecord2> nodes;
        /// <summary>
        /// Raised nodes that have more than one downstream link, mapped to their object type so
        /// that ShowResult can fetch them with GetNodeInList and check every outgoing conduit.
        /// </summary>
        private Dictionary<string, int> divNodes;

        //Error handling
        bool hasError = false;
        /// <summary>
        /// Error text built by logErrorMsg. ExecuteCore and ResetError create it fresh, so it is
        /// null before either has run.
        /// </summary>
        StringBuilder ErrList;
        int ErrCount = 0;

        public PySetSlope()
        {
            Title = Localizer2.GetLocalizedString("7062");
            Slope = FormSetSlope.LoadSavedSlope(); //Load global value
        }
        protected override bool ValidateInputs()
        {
            CheckSWMMProject();

            // Conduit layer, looked up under object-type name index 5. SetEntities later selects
            // the conduits from this same layer.
            lyrConduit = (TGIS_LayerVector)mainForm.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[5]);
            if(SlopeFromAttribute)
            {
                if(string.IsNullOrEmpty(SlopeAttribute))
                {
                    HandleError("Slope attribute not specified.");
                    return false;
                }
                if (!VectorLayerExtensions.HasField(lyrConduit, SlopeAttribute))
                {
                    HandleError(string.Format(Localizer2.GetLocalizedString("1108"), SlopeAttribute, AppConstants.ToolbarLabels()[5]));
                    return false;
                }
                if (!VectorLayerExtensions.HasNumericField(lyrConduit, SlopeAttribute))
                {
                    HandleError("Slope attribute is not numeric.");
                    return false;
                }
            }
            else
            {
                if (Slope <= 0)
                {
                    HandleError(Localizer2.GetLocalizedString("7069"));
                    return false;
                }
                else if (Slope > 100)
                {
                    HandleError(Localizer2.GetLocalizedString("7070"));
                    return false;
                }
                // Converts percent to rise over run, so 1.5 becomes 0.015; ExecuteCore derives the
                // angle from this value.
                slope = Slope / 100.0;
            }
            if (!SetEntities(lyrConduit))
                return false;
            return true;
        }
        protected override void ExecuteCore()
        {
            List<long> lstConduit = EntitiesFromGUI;
            // New maps on every run mean a rerun starts from the model's current elevations
            // instead of adding to earlier pending rises.
            nodes = new Dictionary<string, ShapeRecord2>(StringComparer.InvariantCultureIgnoreCase);
            divNodes = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
            ErrList = new StringBuilder();
            EnsureModelConnection();

            string plyLength;
            double angle;

            ProgressCounter pgBar = new ProgressCounter(Localizer2.GetLocalizedString("7007"), lstConduit.Count, false);
            for (int j = 0; j < lstConduit.Count; j++)
            {
                pgBar.Increment(0);
                TGIS_Shape shp = lyrConduit.GetShape(lstConduit[j]);
                shp = shp.MakeEditable();
                plyLength = shp != null ? ShapeExtensions.GetName(shp) : null;
                if (SlopeFromAttribute)
                {
                    string slopeValue = AppHelpers.GetShapeFieldString(shp, SlopeAttribute);
                    // Empty or unparseable values become 0, so the conduit is logged and skipped.
                    // Negative percentages between -100 and 0 pass this check.
                    slope = AppHelpers.ParseDoubleOrZero(slopeValue);
                    if (slope != 0 && Math.Abs(slope) <= 100)
                        slope = slope / 100.0;
                    else
                    {
                        logErrorMsg(string.Format(Localizer2.GetLocalizedString("7071"), slope, plyLength));
                        continue;
                    }
                }
                // The conduit length runs along the slope, so this angle splits it into horizontal
                // and vertical parts inside setConduitSlope.
                angle = Math.Atan(slope);
                setConduitSlope(plyLength, slope, angle);
            }
            pgBar.Finish();
            // Without UpdateModel the results stay pending in nodes. CheckNodes cancels the write
            // when any field prompt returns true.
            if (UpdateModel)
            {
                if (!CheckNodes(out var aLst, mainForm))
                    return;
                Apply(aLst);
            }
        }

        /// <summary>
        /// Each message is followed by a blank line and counted in ErrCount, which ShowResult and
        /// ReportError print above the list.
        /// </summary>
        private void logErrorMsg(string truyenVao)
        {
            hasError = true;
            ErrList.AppendLine(truyenVao);
            ErrList.AppendLine();
            ErrCount++;
        }

        /// <summary>
        /// Clears all error state. ExecuteCore only replaces ErrList and leaves ErrCount and
        /// hasError as they were.
        /// </summary>
        internal void ResetError()
        {
            ErrList = new StringBuilder();
            ErrCount = 0;
            hasError = false;
        }

        /// <summary>
        /// Gathers the distinct layer indexes of pending nodes, skipping negative codes, and
        /// prompts once per layer for expression fields on InvertElev and the paired Depth or
        /// RimElev attribute. It returns false as soon as a prompt returns true, leaving lyrs
        /// empty; otherwise lyrs lists the layers that Apply needs.
        /// </summary>
        internal bool CheckNodes(out List<int> lyrs, Form owner)
        {
            Dictionary<int, int> layerIndx = new Dictionary<int, int>();
            lyrs = new List<int>();

            string invertAttr;
            foreach (ShapeRecord2 node in nodes.Values)
            {
                int layerIndex = node.Code;
                if (layerIndex < 0)
                    continue;
                if (!layerIndx.ContainsKey(layerIndex))
                    layerIndx.Add(layerIndex, 0);
                else continue;
                // Depth is the paired attribute only when ShowNotes is set and the layer index is
                // not 2, and Apply uses the same rule.
                if (mainForm.ShowNotes && layerIndex != 2)
                    invertAttr = "Depth";
                else
                    invertAttr = "RimElev";

                TGIS_LayerVector queryLyr = (TGIS_LayerVector)mainForm.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[layerIndex]);
                if (mainForm.PromptExpressionFields(Title, queryLyr, new string[] { "InvertElev", invertAttr }, owner))
                    return false;
            }
            foreach (int a in layerIndx.Keys)
                lyrs.Add(a);
            return true;
        }
        /// <summary>
        /// Writes each pending node's new invert and its paired Depth or RimElev value to the shape
        /// found by its label, and logs labels that have no shape. It then refreshes the hydraulic
        /// groups, recomputes link slopes around every changed node and adds expression fields on
        /// the given layers. Any exception is shown in an error dialog rather than passed to the
        /// caller.
        /// </summary>
        internal void Apply(List<int> lyrs)
        {
            string newProp2;
            double val2;

            StringBuilder errorList = new StringBuilder();

            try
            {
                if (nodes.Count == 0)
                    return;
                ProgressCounter pgBar = new ProgressCounter(Localizer2.GetLocalizedString("7068"), nodes.Count, false);

               TGIS_Shape shp;
                string name;
                foreach (ShapeRecord2 node in nodes.Values)
                {
                    name = node.Label;
                    shp = mainForm.gclass27_0.method_61(name);
                    if (shp == null)
                    {
                        errorList.AppendLine(string.Format(Localizer2.GetLocalizedString("6795"), name));
                        continue;
                    }
                    shp = shp.MakeEditable();
                    int temp = mainForm.GetLayerNameIndex(shp.Layer.Name);
                    if (mainForm.ShowNotes && temp != 2)
                    {
                        newProp2 = "Depth";
                        // A kept rim leaves depth = rim - new invert; otherwise the depth is kept
                        // and the rim moves with the invert (as the results grid shows).
                        if (PreserveNodeRim)
                            val2 = node.MaxY - node.MaxX;
                        else
                            val2 = node.MinY;
                    }
                    else
                    {
                        newProp2 = "RimElev";
                        if (!PreserveNodeRim)
                            val2 = node.MaxX + node.MinY;
                        else
                            val2 = node.MaxY;
                    }

                    // Example: an invert raised from 10 to 11 with rim 15 and depth 5 writes depth
                    // 4 and keeps rim 15 when PreserveNodeRim is set. Otherwise it keeps depth 5,
                    // or writes rim 16 when the paired attribute is RimElev.
                    mainForm.SetShapeAttribute(shp, "InvertElev", node.MaxX, true, LayerFieldConfig.GetFieldsByAttribute(shp.Layer, "InvertElev"), false);
                    mainForm.SetShapeAttribute(shp, newProp2, val2, true, LayerFieldConfig.GetFieldsByAttribute(shp.Layer, newProp2), false);
                    pgBar.Increment(0);
                }
                mainForm.HydraulicPanel.ResetAllGroups();
                mainForm.HydraulicPanel.RefreshAllGroups();
                // Runs only after every invert is written, so each link slope uses the final
                // elevations at both of its ends.
                foreach (string name2 in nodes.Keys)
                    mainForm.ComputeLinkSlopes(name2);

                List<string> lyrNullAtts = new List<string>();
                for (int i = 0; i < lyrs.Count; i++)
                {
                    if (mainForm.ShowNotes && lyrs[i] != 2)
                        newProp2 = "Depth";
                    else
                        newProp2 = "RimElev";
                    lyrNullAtts.Clear();
                    lyrNullAtts.Add("InvertElev");
                    lyrNullAtts.Add(newProp2);
                    TGIS_LayerVector lyrTemp = (TGIS_LayerVector)mainForm.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[lyrs[i]]);
                    // Stops at the first layer for which TryAddExpressionFields returns true, so
                    // later layers get no fields.
                    if (mainForm.TryAddExpressionFields(lyrTemp, lyrNullAtts))
                        break;
                }

                pgBar.Finish();

                mainForm.method_487(true);
                mainForm.imethod_0()?.SetHasChanged(false);
                mainForm.RefreshStableView();
                mainForm.RefreshAttributesAsync();
                mainForm.RefreshViewer();

                string err = errorList.ToString();
                if (!string.IsNullOrEmpty(err))
                    mainForm.WriteLogMessage(err, Localizer2.GetLocalizedString("1223"));
            }
            catch (Exception ex)
            {
                AppHelpers.ShowErrorDialog(ex, null);
            }
        }

        /// <summary>
        /// Finds the conduit by name and works out how far its upstream node must rise so that the
        /// inlet sits length·sin(angle) above the outlet. Pending inverts from nodes are used where
        /// present, so changes from earlier conduits carry over. Example: target 2%, length 100,
        /// downstream invert 10, both offsets 0, upstream invert 11. The vertical part is about
        /// 1.9996, so the rise is 10 + 0 + 1.9996 − 11 ≈ 0.9996.
        /// </summary>
        private void setConduitSlope(string name, double slope, double angle)
        {
            TLink datLink;
            TNode datNode;
            Queue<TLink> lnk;
            lnk = new Queue<TLink>();
            datLink = mainForm.imethod_0().FindLinkInAnyList(name);
            if (datLink == null)
            {
                logErrorMsg(string.Format(Localizer2.GetLocalizedString("1318"), name));
                return;
            }
            int i;
            double elev1, length, invElev2;

            ShapeRecord2 nd;
            double elev2;
            if (nodes.ContainsKey(datLink.Node2))
            {
                nodes.TryGetValue(datLink.Node2, out nd);
                elev2 = nd.MaxX;
            }
            else
            {
                datNode = mainForm.imethod_0().GetNodeById(datLink.Node2);
                if (datNode == null)
                {
                    logErrorMsg(Localizer2.GetLocalizedString("1319") + datLink.ID);
                    return;
                }
                elev2 = Convert.ToDouble(datNode.Data[7]);
            }
            invElev2 = Convert.ToDouble(datLink.Data[8]);

            datNode = mainForm.imethod_0().GetNodeById(datLink.Node1);
            if (datNode == null)
            {
                logErrorMsg(Localizer2.GetLocalizedString("6428") + datLink.ID);
                return;
            }
            if (nodes.ContainsKey(datLink.Node1))
            {
                nodes.TryGetValue(datLink.Node1, out nd);
                elev1 = nd.MaxX;
            }
            else
            {
                elev1 = Convert.ToDouble(datNode.Data[7]);
            }
            double orgInv1 = Convert.ToDouble(datLink.Data[7]);
            // Upstream conduit invert, read as the node invert plus the inlet offset at link data
            // index 7. Index 8 is read as the outlet offset and index 5 as the length.
            double depOff1 = elev1 + orgInv1;
            length = Convert.ToDouble(datLink.Data[5]);
            if (length <= 0)
            {
                logErrorMsg(string.Format(Localizer2.GetLocalizedString("706"), datLink.ID));
                return;
            }
            double lngOffH = length * Math.Cos(angle);
            double lngOffV = length * Math.Sin(angle);
            // Rise needed at the upstream end: the target inlet elevation (outlet elevation plus
            // the vertical part) minus the current inlet elevation.
            lngOffV = elev2 + invElev2 + lngOffV - depOff1;
            // Changes smaller than 0.0001 count as already at the target.
            if (Math.Abs(lngOffV) < 0.0001)
                return;
            // Past the check above, a value below 0.0001 here can only be a negative rise, which
            // means the conduit is already steeper than the target.
            if (ApplyToFlatterConduitsOnly && lngOffV < 0.0001)
            {
                return;
            }
            // org is the new drop from inlet to outlet. If dividing it by the horizontal part
            // leaves it just under the target through rounding, the rise gains an extra 0.001 so
            // the slope lands on or above the target.
            double org = depOff1 + lngOffV - elev2 - invElev2;
            if (org / lngOffH < slope)
                lngOffV += 0.001;
            setOneNode(datNode, lngOffV);
            // Visited set for this conduit's upstream walk. It stops a node being raised twice in
            // one call, though rises from different conduits still add up in nodes.
            Dictionary<string, int> dN = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase) { { datNode.ID, 0 } };
            if (!RaiseUpstreamNodes)
                return;
            // Links whose downstream node is this node lead upstream. The queue walks them breadth
            // first and lifts each upstream node by the same rise.
            for (i = 0; i < datNode.Links.Count; i++)
            {
                if (datNode.Links[i].Node2 == datNode.ID)
                    lnk.Enqueue(datNode.Links[i]);
            }
            while (lnk.Count > 0)
            {
                datLink = lnk.Dequeue();
                // A self-loop would requeue the same node, so it is logged and skipped.
                if (datLink.Node1 == datLink.Node2)
                {
                    logErrorMsg(string.Format(Localizer2.GetLocalizedString("6429"), datLink.ID, datLink.Node2));
                    continue;
                }
                datNode = mainForm.imethod_0().GetNodeById(datLink.Node1);
                if (datNode == null)
                {
                    logErrorMsg(Localizer2.GetLocalizedString("6428") + datLink.ID);
                    continue;
                }
                if (dN.ContainsKey(datNode.ID))
                    continue;
                setOneNode(datNode, lngOffV);
                dN.Add(datNode.ID, 0);
                for (i = 0; i < datNode.Links.Count; i++)
                {
                    if (datNode.Links[i].Node2 == datNode.ID)
                        lnk.Enqueue(datNode.Links[i]);
                }
            }
        }

        /// <summary>
        /// Adds delta to a node's pending invert, and repeated calls accumulate. On the first call
        /// for a node it builds the record from the model with FormSetSlope.BuildNodeInfo and
        /// stores it. A node with more than one downstream link is also recorded in divNodes.
        /// </summary>
        private void setOneNode(TNode aNode, double delta)
        {
            if (aNode == null)
                return;
            ShapeRecord2 info;
            if (nodes.ContainsKey(aNode.ID))
            {
                nodes.TryGetValue(aNode.ID, out info);
            }
            else
            {
                info = FormSetSlope.BuildNodeInfo(aNode);
                nodes.Add(aNode.ID, info);
                if (aNode.NumDownLinks > 1 && !divNodes.ContainsKey(aNode.ID))
                    divNodes.Add(aNode.ID, aNode.ObjType);
            }
            info.MaxX = info.MaxX + delta;
        }

        /// <summary>
        /// Fills the preview grid with one row per pending node: label, type, starting invert, new
        /// invert and change, then either old and new depth (PreserveNodeRim) or old and new rim,
        /// plus an empty note column. A new depth at or below 0 is logged and shown as 0. For each
        /// node in divNodes, every outgoing link of object type 8 has its resulting slope compared
        /// with the target, and mismatches go into that node's note. The gathered error list is
        /// then written to the log.
        /// </summary>
        internal void ShowResult(NListView grid)
        {
            grid.Items.Clear();
            string tg;
            ListViewItem tI;
            double lv;
            double tgg;
            int n;

            foreach (ShapeRecord2 lvI in nodes.Values)
            {
                tI = new ListViewItem(lvI.Label);
                tI.SubItems.Add(AppConstants.DisplayLabels()[lvI.Code]);
                tI.SubItems.Add(lvI.MinX.ToString());
                tI.SubItems.Add((Math.Round(lvI.MaxX, 3)).ToString());
                tI.SubItems.Add((Math.Round(lvI.MaxX - lvI.MinX, 3)).ToString());
                if (PreserveNodeRim)
                {
                    tI.SubItems.Add(lvI.MinY.ToString());
                    lv = Math.Round(lvI.MaxY - lvI.MaxX, 3);
                    if (lv <= 0)
                    {
                        logErrorMsg(string.Format(Localizer2.GetLocalizedString("7072"), AppConstants.DisplayLabels()[lvI.Code], lvI.Label));
                        lv = 0;
                    }
                    tI.SubItems.Add(lv.ToString());

                }
                else
                {
                    tgg = Math.Round(lvI.MaxX + lvI.MinY, 3);
                    tI.SubItems.Add(lvI.MaxY.ToString());
                    tI.SubItems.Add(tgg.ToString());
                }
                tI.SubItems.Add(string.Empty);
                grid.Items.Add(tI);
            }
            if (divNodes.Count > 0)
            {
                foreach (KeyValuePair<string, int> kv in divNodes)
                {
                    TNode node = mainForm.imethod_0().GetNodeInList(kv.Value, kv.Key);
                    if (node == null || nodes.ContainsKey(node.ID) == false)
                        continue;
                    ShapeRecord2 id;
                    nodes.TryGetValue(node.ID, out id);
                    double ch1 = id.MaxX;
                    tg = string.Empty;
                    for (n = 0; n < node.Links.Count; n++)
                    {
                        TLink link = node.Links[n];
                        if (link.Node1 != node.ID)
                            continue;
                        if (link.ObjType != 8)
                            continue;
                        double invOff = Convert.ToDouble(link.Data[7]);
                        double invDown;
                        if (nodes.ContainsKey(link.Node2))
                        {
                            nodes.TryGetValue(link.Node2, out id);
                            invDown = id.MaxX;
                        }
                        else
                        {
                            TNode downNode = mainForm.imethod_0().GetNodeById(link.Node2);
                            if (downNode == null)
                                continue;
                            invDown = Convert.ToDouble(downNode.Data[7]);
                        }
                        double invSur = Convert.ToDouble(link.Data[8]);
                        // Drop from inlet to outlet, using pending inverts where present. l then
                        // becomes the horizontal length by Pythagoras: length 100 with a drop of 2
                        // gives about 99.98 and a slope of about 2.0%.
                        double dt = ch1 + invOff - (invDown + invSur);
                        double l = Convert.ToDouble(link.Data[5]);
                        double t = l * l - dt * dt;
                        if (t > 0)
                            l = Math.Sqrt(t);
                        else
                            l = 0;
                        t = dt / l;
                        // With slopes from the attribute each conduit has its own target (in
                        // percent); one with no valid slope there has none to miss.
                        double target = slope;
                        if (SlopeFromAttribute)
                        {
                            target = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(mainForm.gclass27_0.FindShapeInLayer(5, link.ID), SlopeAttribute));
                            if (target == 0 || Math.Abs(target) > 100)
                                continue;
                            target = target / 100.0;
                        }
                        // The tolerance of 0.00005 is a fraction, equal to 0.005 percentage
                        // points. Each flagged link is listed as "ID: x%" with two decimals.
                        if (Math.Abs(t - target) > 0.00005)
                        {
                            if (tg == string.Empty)
                                tg = string.Format(" {0}: {1}%", link.ID, Math.Round(t * 100, 2));
                            else
                                tg += string.Format(", {0}: {1}%", link.ID, Math.Round(t * 100, 2));
                        }

                    }
                    if (tg != string.Empty)
                    {
                        for (n = 0; n < grid.Items.Count; n++)
                        {
                            // The note goes into the row whose first column text equals the node
                            // ID. Column 7 is the empty column added above.
                            if (grid.Items[n].SubItems[0].Text == node.ID)
                                break;
                        }
                        if (n < grid.Items.Count)
                            grid.Items[n].SubItems[7].Text = Localizer2.GetLocalizedString("7073") + tg;
                    }

                }
            }

            if (hasError)
            {
                tg = AppConstants.ApplicationTitle + "\r\n" + string.Format(Localizer2.GetLocalizedString("6415"), ErrCount) + ErrList.ToString();
                mainForm.WriteLogMessage(tg, Title);
            }
        }

        /// <summary>
        /// Appends the error count and list to the caller's message only when errors were logged,
        /// and writes the message to the log in every case.
        /// </summary>
        internal void ReportError(StringBuilder message)
        {
            string hah;
            if (hasError)
            {
                hah = string.Format(Localizer2.GetLocalizedString("6415"), ErrCount);
                message.AppendLine(hah);
                hah = ErrList.ToString();
                message.AppendLine(hah);
            }
            hah = message.ToString();
            mainForm.WriteLogMessage(hah, Localizer2.GetLocalizedString("7067"));
        }
    }
}

/*
 * Cleans up a project by removing support objects that nothing references, converting orphaned
 * nodes to another node type, and dropping control rules whose actions name a missing link. It
 * also moves a node shape and its project object between node types, and draws transect
 * cross-section markers on the map. PurgeUnusedObjects and ReportObjectCounts write matching
 * sections to the shared reportBuilder field and to a caller-supplied log, so their output can be
 * compared line for line. Objects live in project.Lists and are addressed by fixed list numbers.
 * Node types map to list numbers differently depending on whether IsEpanetEngine is true.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using TatukGIS.NDK;

public partial class MapControl
{
    /// <summary>
    /// Removes unused objects list by list and writes two reports. reportBuilder gets "kept of
    /// total" counts. log gets the kept IDs. A list that starts empty adds nothing to
    /// either report.
    /// </summary>
    private void PurgeUnusedObjects(PCSWMM.TProject project, StringBuilder log)
    {
        // iLoop is reused throughout: first as the index of each removal loop, then as the list
        // number 15..21 in the curve section.
        int iLoop;

        // Both headings are written before any list is checked, so the reports always get them,
        // even when every list is empty.
        this.reportBuilder.AppendLine(Localizer2.GetLocalizedString("2332"));
        
        log.AppendLine(Localizer2.GetLocalizedString("2333"));

        // Each section follows the same pattern: classify each object, remove the unused ones,
        // then write one count line to reportBuilder and, if anything was kept, the kept IDs to
        // log.
        if (project.Lists[2].Count > 0)
        {
            // Unused IDs are collected first and removed in a second pass, so the list is not
            // changed while its Values are being enumerated.
            List<string> list = new List<string>();

            // The count is taken before removal, so kept = total - removed. For example, 5 objects
            // with 2 unused give a "3 of 5" line, and log lists the 3 kept IDs.
            var tempInt = project.Lists[2].Count;
            string str2 = "";

            foreach (PCSWMM.TRaingage raingage in project.Lists[2].Values)
            {
                if (!FormRaingage.IsGageUsed(project, raingage))
                {
                    list.Add(raingage.ID);
                }
                else
                {
                    // Each kept ID becomes one tab-indented line ending in CRLF. This block of
                    // lines is appended to log below.
                    str2 = str2 + "\t" + raingage.ID + "\r\n";
                }
            }

            iLoop = 0;
            while (iLoop < list.Count)
            {
                project.Lists[2].Remove(list[iLoop]);

                iLoop++;
            }

            this.reportBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("2334"), tempInt - list.Count, tempInt));
            // The log section needs at least one kept object. When every object is removed, the
            // report still shows "0 of N", but the log gets nothing for this list.
            if (tempInt > list.Count)
            {
                log.AppendLine(string.Format(Localizer2.GetLocalizedString("2335"), tempInt - list.Count));
                log.AppendLine(str2);
            }
        }

        if (project.Lists[28].Count > 0)
        {
            List<string> i = new List<string>();

            var num2 = project.Lists[28].Count;
            string str3 = "";

            // Same pattern for list 28. Here an object is kept only when
            // FormAquifer.IsAquiferInUse returns true.
            foreach (PCSWMM.TAquifer aquifer in project.Lists[28].Values)
            {
                if (!FormAquifer.IsAquiferInUse(project, aquifer))
                {
                    i.Add(aquifer.ID);
                }
                else
                {
                    str3 = str3 + "\t" + aquifer.ID + "\r\n";
                }
            }

            iLoop = 0;
            while (iLoop < i.Count)
            {
                project.Lists[28].Remove(i[iLoop]);

                iLoop++;
            }

            this.reportBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("2336"), num2 - i.Count, num2));

            if (num2 > i.Count)
            {
                log.AppendLine(string.Format(Localizer2.GetLocalizedString("2337"), num2 - i.Count));
                log.AppendLine(str3);
            }
        }

        if (project.Lists[31].Count > 0)
        {
            List<string> i = new List<string>();

            var num2 = project.Lists[31].Count;
            string str4 = "";

            // Same pattern for list 31, judged by FormSnowPack.IsPackUsed.
            foreach (PCSWMM.TSnowpack pack in project.Lists[31].Values)
            {
                if (!FormSnowPack.IsPackUsed(project, pack))
                {
                    i.Add(pack.ID);
                }
                else
                {
                    str4 = str4 + "\t" + pack.ID + "\r\n";
                }
            }

            iLoop = 0;
            while (iLoop < i.Count)
            {
                project.Lists[31].Remove(i[iLoop]);

                iLoop++;
            }

            this.reportBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("2338"), num2 - i.Count, num2));

            if (num2 > i.Count)
            {
                log.AppendLine(string.Format(Localizer2.GetLocalizedString("2339"), num2 - i.Count));
                log.AppendLine(str4);
            }
        }

        if (project.Lists[25].Count > 0)
        {
            List<string> i = new List<string>();

            var num2 = project.Lists[25].Count;
            string str5 = "";

            // Same pattern for list 25. An object here is kept only when
            // FormHydrograph.IsUsedByNodes finds it, so no other kind of reference is checked.
            foreach (PCSWMM.THydrograph hydrograph in project.Lists[25].Values)
            {
                if (!FormHydrograph.IsUsedByNodes(project, hydrograph))
                {
                    i.Add(hydrograph.ID);
                }
                else
                {
                    str5 = str5 + "\t" + hydrograph.ID + "\r\n";
                }
            }

            iLoop = 0;
            while (iLoop < i.Count)
            {
                project.Lists[25].Remove(i[iLoop]);

                iLoop++;
            }

            this.reportBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("2340"), num2 - i.Count, num2));

            if (num2 > i.Count)
            {
                log.AppendLine(string.Format(Localizer2.GetLocalizedString("2341"), num2 - i.Count));
                log.AppendLine(str5);
            }
        }

        if (project.Lists[32].Count > 0)
        {
            List<string> i = new List<string>();

            var num2 = project.Lists[32].Count;
            string str6 = "";

            // Same pattern for list 32, judged by FormLID.IsLidInUse. Its report keys differ from
            // the other sections.
            foreach (LidSection.TLID tlid in project.Lists[32].Values)
            {
                if (!FormLID.IsLidInUse(project, tlid))
                {
                    i.Add(tlid.ID);
                }
                else
                {
                    str6 = str6 + "\t" + tlid.ID + "\r\n";
                }
            }

            for (var unusedIdIndex = 0; unusedIdIndex < i.Count; unusedIdIndex++)
            {
                project.Lists[32].Remove(i[unusedIdIndex]);
            }

            this.reportBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("9102"), num2 - i.Count, num2));

            if (num2 > i.Count)
            {
                log.AppendLine(string.Format(Localizer2.GetLocalizedString("9103"), num2 - i.Count));
                log.AppendLine(str6);
            }
        }

        if (project.Lists[24].Count > 0)
        {
            List<string> i = new List<string>();

            var num2 = project.Lists[24].Count;
            string str7 = "";

            // The use counts are built once, before the loop. Only whether an ID is a key matters
            // here; the count values are not read.
            var dictionary = FormTransect.CountTransectUses(project);

            foreach (PCSWMM.TTransect transect in project.Lists[24].Values)
            {
                if (!dictionary.ContainsKey(transect.ID))
                {
                    i.Add(transect.ID);
                }
                else
                {
                    str7 = str7 + "\t" + transect.ID + "\r\n";
                }
            }

            iLoop = 0;
            while (iLoop < i.Count)
            {
                project.Lists[24].Remove(i[iLoop]);

                iLoop++;
            }

            this.reportBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("2342"), num2 - i.Count, num2));

            if (num2 > i.Count)
            {
                log.AppendLine(string.Format(Localizer2.GetLocalizedString("2343"), num2 - i.Count));
                log.AppendLine(str7);
            }
        }

        // Curves in list 14 are judged only against the text of the project's control rules, not
        // against any other object.
        if (project.Lists[14].Count > 0)
        {
            List<string> i = new List<string>();

            var num2 = project.Lists[14].Count;

            if (project.ControlRules.Count > 0)
            {
                var str8 = "";

                iLoop = 0;
                while (iLoop < project.ControlRules.Count)
                {
                    // All rule lines are joined into one CRLF-separated string, so a single search
                    // finds an ID in any rule.
                    str8 = str8 + project.ControlRules[iLoop] + "\r\n";
                    iLoop++;
                }

                var str9 = "";

                foreach (PCSWMM.TCurve curve in project.Lists[14].Values)
                {
                    // Any occurrence of the ID as a substring of the joined text counts as a use.
                    // string.IndexOf(string) compares case-sensitively and by the current culture.
                    if (str8.IndexOf(curve.ID) < 0)
                    {
                        i.Add(curve.ID);
                    }
                    else
                    {
                        str9 = str9 + "\t" + curve.ID + "\r\n";
                    }
                }

                iLoop = 0;
                while (iLoop < i.Count)
                {
                    project.Lists[14].Remove(i[iLoop]);

                    iLoop++;
                }

                reportBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("2344"), num2 - i.Count, num2));

                if (num2 > i.Count)
                {
                    log.AppendLine(string.Format(Localizer2.GetLocalizedString("2345"), num2 - i.Count));
                    log.AppendLine(str9);
                }
            }
            else
            {
                // With no control rules, every curve in list 14 is removed. Only a count line goes
                // to reportBuilder, and log gets nothing for this list.
                project.Lists[14].Clear();

                reportBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("2346"), num2));
            }
        }

        // Lists 15 through 21 inclusive, seven lists in all. Each is checked with
        // FormCurve.IsCurveInUse, which receives the list number.
        iLoop = 15;
        while (iLoop <= 21)
        {
            if (project.Lists[iLoop].Count > 0)
            {
                List<string> i = new List<string>();

                var num2 = project.Lists[iLoop].Count;
                string str10 = "";

                foreach (PCSWMM.TCurve curve2 in project.Lists[iLoop].Values)
                {
                    if (!FormCurve.IsCurveInUse(project, iLoop, curve2))
                    {
                        i.Add(curve2.ID);
                    }
                    else
                    {
                        str10 = str10 + "\t" + curve2.ID + "\r\n";
                    }
                }

                for (var curveIndex = 0; curveIndex < i.Count; curveIndex++)
                {
                    project.Lists[iLoop].Remove(i[curveIndex]);
                }

                // CurveKindNames is indexed by iLoop - 14, giving 1..7 for lists 15..21, so index
                // 0 is not used here.
                this.reportBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("2347"), num2 - i.Count, num2, FormCurve.CurveKindNames[iLoop - 14]));
                if (num2 > i.Count)
                {
                    log.AppendLine(string.Format(Localizer2.GetLocalizedString("2348"), num2 - i.Count, FormCurve.CurveKindNames[iLoop - 14]));
                    log.AppendLine(str10);
                }

            }

            iLoop++;
        }

        if (project.Lists[22].Count > 0)
        {
            List<string> i = new List<string>();

            var num2 = project.Lists[22].Count;
            var str11 = "";

            // The referenced names are gathered once for the whole project. A timeseries is kept
            // only when its ID is a key of that result.
            var dictionary2 = project.GetReferencedNames();

            foreach (PCSWMM.TTimeseries timeseries in project.Lists[22].Values)
            {
                if (!dictionary2.ContainsKey(timeseries.ID))
                {
                    i.Add(timeseries.ID);
                }
                else
                {
                    str11 = str11 + "\t" + timeseries.ID + "\r\n";
                }
            }

            for (var seriesIndex = 0; seriesIndex < i.Count; seriesIndex++)
            {
                project.Lists[22].Remove(i[seriesIndex]);
            }

            reportBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("2349"), num2 - i.Count, num2));

            if (num2 > i.Count)
            {
                log.AppendLine(string.Format(Localizer2.GetLocalizedString("2350"), num2 - i.Count));
                log.AppendLine(str11);
            }
        }

        if (project.Lists[23].Count > 0)
        {
            List<string> i = new List<string>();

            var num2 = project.Lists[23].Count;
            string str12 = "";

            // Same pattern for list 23, judged by FormPattern.IsPatternUsed.
            foreach (PCSWMM.TPattern pattern in project.Lists[23].Values)
            {
                if (!FormPattern.IsPatternUsed(project, pattern))
                {
                    i.Add(pattern.ID);
                }
                else
                {
                    str12 = str12 + "\t" + pattern.ID + "\r\n";
                }
            }

            for (var patternIndex = 0; patternIndex < i.Count; patternIndex++)
            {
                project.Lists[23].Remove(i[patternIndex]);
            }

            reportBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("2351"), num2 - i.Count, num2));

            if (num2 > i.Count)
            {
                log.AppendLine(string.Format(Localizer2.GetLocalizedString("2352"), num2 - i.Count));
                log.AppendLine(str12);
            }
        }
    }

    /// <summary>
    /// Writes the same headings and report keys as PurgeUnusedObjects but removes nothing. Each
    /// "kept of total" line gets the full count twice, and log lists every ID. No section is
    /// written for list 32. For list 14 without control rules, only the count line is written, as
    /// in the purge.
    /// </summary>
    private void ReportObjectCounts(PCSWMM.TProject project, StringBuilder log)
    {
        int iLoop;

        this.reportBuilder.AppendLine(Localizer2.GetLocalizedString("2332"));
        
        log.AppendLine(Localizer2.GetLocalizedString("2333"));

        // Lists are visited in the same order as in PurgeUnusedObjects, so both reports line up
        // section by section.
        if (project.Lists[2].Count > 0)
        {
            var num2 = project.Lists[2].Count;
            string str = "";
            foreach (PCSWMM.TRaingage raingage in project.Lists[2].Values)
            {
                str = str + "\t" + raingage.ID + "\r\n";
            }

            this.reportBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("2334"), num2, num2));
            log.AppendLine(string.Format(Localizer2.GetLocalizedString("2335"), num2));
            log.AppendLine(str);
        }

        if (project.Lists[28].Count > 0)
        {
            var num2 = project.Lists[28].Count;
            string str2 = "";

            foreach (PCSWMM.TAquifer aquifer in project.Lists[28].Values)
            {
                str2 = str2 + "\t" + aquifer.ID + "\r\n";
            }

            this.reportBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("2336"), num2, num2));
            log.AppendLine(string.Format(Localizer2.GetLocalizedString("2337"), num2));
            log.AppendLine(str2);
        }

        if (project.Lists[31].Count > 0)
        {
            var num2 = project.Lists[31].Count;
            string str3 = "";

            foreach (PCSWMM.TSnowpack pack in project.Lists[31].Values)
            {
                str3 = str3 + "\t" + pack.ID + "\r\n";
            }

            this.reportBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("2338"), num2, num2));
            log.AppendLine(string.Format(Localizer2.GetLocalizedString("2339"), num2));
            log.AppendLine(str3);
        }

        if (project.Lists[25].Count > 0)
        {
            var num2 = project.Lists[25].Count;
            string str4 = "";

            foreach (PCSWMM.THydrograph hydrograph in project.Lists[25].Values)
            {
                str4 = str4 + "\t" + hydrograph.ID + "\r\n";
            }

            this.reportBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("2340"), num2, num2));
            log.AppendLine(string.Format(Localizer2.GetLocalizedString("2341"), num2));
            log.AppendLine(str4);
        }

        if (project.Lists[24].Count > 0)
        {
            var num2 = project.Lists[24].Count;
            string str5 = "";

            foreach (PCSWMM.TTransect transect in project.Lists[24].Values)
            {
                str5 = str5 + "\t" + transect.ID + "\r\n";
            }

            this.reportBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("2342"), num2, num2));
            log.AppendLine(string.Format(Localizer2.GetLocalizedString("2343"), num2));
            log.AppendLine(str5);
        }

        if (project.Lists[14].Count > 0)
        {
            var num2 = project.Lists[14].Count;

            // The list 14 output still depends on whether control rules exist. With rules, every
            // curve ID is logged; without rules, only the 2346 line is written.
            if (project.ControlRules.Count > 0)
            {
                var str6 = "";
                iLoop = 0;
                while (iLoop < project.ControlRules.Count)
                {
                    str6 = str6 + project.ControlRules[iLoop] + "\r\n";
                    iLoop++;
                }

                var str7 = "";

                foreach (PCSWMM.TCurve curve in project.Lists[14].Values)
                {
                    str7 = str7 + "\t" + curve.ID + "\r\n";
                }

                this.reportBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("2344"), num2, num2));
                log.AppendLine(string.Format(Localizer2.GetLocalizedString("2345"), num2));
                log.AppendLine(str7);
            }
            else
            {
                this.reportBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("2346"), num2));
            }
        }

        // Covers lists 15..21 and labels them through CurveKindNames[iLoop - 14], as the purge
        // does.
        iLoop = 15;
        while (iLoop <= 21)
        {
            if (project.Lists[iLoop].Count > 0)
            {
                var num2 = project.Lists[iLoop].Count;
                string str8 = "";

                foreach (PCSWMM.TCurve curve2 in project.Lists[iLoop].Values)
                {
                    str8 = str8 + "\t" + curve2.ID + "\r\n";
                }

                this.reportBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("2347"), num2, num2, FormCurve.CurveKindNames[iLoop - 14]));
                log.AppendLine(string.Format(Localizer2.GetLocalizedString("2348"), num2, FormCurve.CurveKindNames[iLoop - 14]));
                log.AppendLine(str8);
            }

            iLoop++;
        }

        if (project.Lists[22].Count > 0)
        {
            var num2 = project.Lists[22].Count;
            string str9 = "";

            foreach (PCSWMM.TTimeseries timeseries in project.Lists[22].Values)
            {
                str9 = str9 + "\t" + timeseries.ID + "\r\n";
            }

            this.reportBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("2349"), num2, num2));
            log.AppendLine(string.Format(Localizer2.GetLocalizedString("2350"), num2));
            log.AppendLine(str9);
        }

        if (project.Lists[23].Count > 0)
        {
            var num2 = project.Lists[23].Count;
            string str10 = "";

            foreach (PCSWMM.TPattern pattern in project.Lists[23].Values)
            {
                str10 = str10 + "\t" + pattern.ID + "\r\n";
            }

            this.reportBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("2351"), num2, num2));
            log.AppendLine(string.Format(Localizer2.GetLocalizedString("2352"), num2));
            log.AppendLine(str10);
        }
    }

    /// <summary>
    /// For node types 1, 3 and 4, this finds nodes in list type+3 where no entry in Links has Node1
    /// equal to the node's ID, with both values trimmed and compared ignoring case. A node with no
    /// links qualifies too. Each such node is recreated through GetOrCreateNode with type 5 under
    /// the same ID, keeps its position and inflow settings, and is removed from its old list. Its
    /// shape goes to overrides when one is given.
    /// </summary>
    private void RelocateOrphanNodes(PCSWMM.TProject project, LayerOverrides overrides, StringBuilder log)
    {
        int i;
        int num4;
        PCSWMM.TNode node;
        TGIS_Shape shape;
        // Keys compare ignoring case. This dictionary is cleared and refilled for each node type.
        var dictionaryNodes = new Dictionary<string, PCSWMM.TNode>(StringComparer.InvariantCultureIgnoreCase);

        log.AppendLine(Localizer2.GetLocalizedString("2353"));

        if (project != null)
        {
            project.PrepareForRun();
        }

        // i takes the values 1, 3 and 4, which read lists 4, 6 and 7. The same i selects the label
        // from ToolbarLabels().
        for (i = 1; i <= 4; i++)
        {
            if (i != 2)
            {
                try
                {
                    dictionaryNodes.Clear();

                    foreach (var unprocessedNodeKeyValue in project.Lists[i + 3])
                    {
                        node = (PCSWMM.TNode)unprocessedNodeKeyValue.Value;

                        // The loop stops at the first link whose Node1 is this node. If none
                        // matches, num4 ends equal to Links.Count. For example, a node with two
                        // links whose Node1 names other nodes ends with num4 = 2 and is collected.
                        for (num4 = 0; num4 < node.Links.Count; num4++)
                        {
                            if (AppHelpers.EqualsIgnoreCaseTrimmed(node.Links[num4].Node1, node.ID))
                            {
                                break;
                            }
                        }

                        if (num4 >= node.Links.Count)
                        {
                            dictionaryNodes.Add(node.ID, node);
                        }
                    }

                    // No orphans of this type writes one 2354 line, with the type's label, to log.
                    if (dictionaryNodes.Count == 0)
                    {
                        log.AppendLine(string.Format(Localizer2.GetLocalizedString("2354"), AppConstants.ToolbarLabels()[i]));
                    }
                    else
                    {
                        var flagConverted = false;
                        var str = "";

                        var tempInt = 0;
                        foreach (var dictionaryNodesKey in dictionaryNodes.Keys)
                        {
                            // node2 is the original node. The node variable is reused below for
                            // the newly created one.
                            dictionaryNodes.TryGetValue(dictionaryNodesKey, out var node2);

                            node = (PCSWMM.TNode)project.GetOrCreateNode(5, dictionaryNodesKey);

                            // The new node's Data is first reset to the DefProp[5] defaults. Only
                            // Data[7] is then copied over, so its other Data entries keep those
                            // defaults.
                            AppHelpers.CopyStringArray(project.DefProp[5].Data, node.Data);
                            node.X = node2.X;
                            node.Y = node2.Y;
                            node.Data[7] = node2.Data[7];
                            node.DXInflow = node2.DXInflow;
                            node.DWInflow = node2.DWInflow;
                            node.IIArea = node2.IIArea;
                            node.IIGroup = node2.IIGroup;
                            node.Treatment = node2.Treatment;

                            // The removal affects the project list, not dictionaryNodes, whose
                            // Keys are being enumerated, so the loop can continue.
                            project.Lists[i + 3].Remove(dictionaryNodesKey);

                            str = str + "\t\t" + dictionaryNodesKey + "\r\n";

                            tempInt++;

                            // The shape is taken from the original node after that node has left
                            // the project list. When overrides is null, the shape is not used.
                            shape = node2.GetShape();
                            if (overrides != null)
                            {
                                overrides.AddShape(shape);
                            }

                            flagConverted = true;
                        }

                        // flagConverted is set on every pass of the loop, and this branch only
                        // runs when dictionaryNodes has entries.
                        if (flagConverted)
                        {
                            log.AppendLine($"\t{tempInt} {AppConstants.ToolbarLabels()[i]}");
                            log.AppendLine(str);
                        }
                    }
                }
                catch (Exception exception)
                {
                    // A failure ends only the current type's pass. Nodes converted before the
                    // exception stay converted, and the remaining types are still processed.
                    log.AppendLine(Localizer2.GetLocalizedString("2355") + exception.Message + AppConstants.ColonSeparator() + AppConstants.ToolbarLabels()[i]);
                }
            }
        }
    }
    
    /// <summary>
    /// Converts a node shape from type fromType to type toType, moving its project object with it. It
    /// returns null when an argument or the active project is missing, when both types are equal,
    /// or when a type is out of range.
    /// </summary>
    internal TGIS_Shape ConvertShapeToObject(TGIS_Shape nodeShape, int fromType, TGIS_LayerVector targetLayer, int toType, bool keepSource)
    {
        var projectObj = this.mainForm.GetActiveProject();
        if ((nodeShape == null) || (targetLayer == null) || (projectObj == null))
        {
            return null;
        }

        if (toType == fromType)
        {
            return null;
        }

        // The layer comes from the source shape, so the delete below acts on the layer nodeShape
        // belongs to, even when targetLayer is a different layer.
        var layer = nodeShape.Layer;
        int targetList;
        int sourceList;

        // When IsEpanetEngine is true, a type equals its list number and only types up to 2 are
        // accepted. Otherwise list = type + 3, so type 1 uses list 4 and type 4 uses list 7.
        if (this.mainForm.IsEpanetEngine())
        {
            if ((toType > 2) || (fromType > 2))
            {
                return null;
            }

            targetList = toType;
            sourceList = fromType;
        }
        else
        {
            if ((toType > 4) || (fromType > 4))
            {
                return null;
            }

            targetList = toType + 3;
            sourceList = fromType + 3;
        }

        var shapeName = ShapeExtensions.GetName(nodeShape);
        // The new shape is built on targetLayer from nodeShape and given the same name. That name
        // is also the key used below in the project lists.
        var newShape = VectorLayerExtensions.CreateCentroidShape(targetLayer, nodeShape);
        this.mainForm.SetShapeAttribute(newShape, "Name", shapeName, false, null, false);
        this.mainForm.gclass27_0.method_10(newShape, targetList, keepSource, true);
        // The new shape must be fully filled before the old one is deleted, because the attributes
        // are read from nodeShape.
        this.mainForm.CopyShapeAttributes(nodeShape, newShape, targetLayer);
        if (this.mainForm.IsEpanetEngine())
        {
            // Because the types differ, at most one branch runs. Elevation moves from the
            // reservoir column's field into "Elevation" when leaving type 1, and back the other
            // way when entering type 1.
            if (fromType == 1)
            {
                var name = ModelConstants.ReservoirColumnList()[5].GetLayerFieldName();
                newShape.SetField("Elevation", nodeShape.GetField(name));
            }
            else if (toType == 1)
            {
                var columnName = ModelConstants.ReservoirColumnList()[5].GetLayerFieldName();
                newShape.SetField(columnName, nodeShape.GetField("Elevation"));
            }
        }

        layer.Delete(nodeShape.Uid);
        // The old project object is found by the shape's name. Its UserNotes are read before it is
        // removed from the source list.
        projectObj.Lists[sourceList].TryGetValue(shapeName, out var oldObject);
        PCSWMM.TBaseNode oldNode = (PCSWMM.TBaseNode)oldObject;
        var userNotes = oldNode.UserNotes;

        projectObj.Lists[sourceList].Remove(shapeName);

        if (!keepSource)
        {
            // With keepSource true, the name stays registered in shapeNameIndexes for the old
            // type.
            this.mainForm.shapeNameIndexes[fromType].Unregister(shapeName);
        }

        // The target object is looked up by the same name in the target list, and the saved notes
        // are assigned to it.
        var newNode = projectObj.LookupNode(targetList, shapeName);
        newNode.UserNotes = userNotes;

        // When neither engine check is true, only the notes and links are carried over.
        if (this.mainForm.IsSwmmEngine())
        {
            this.CopyNodeProperties(oldNode, newNode);
        }
        else if (this.mainForm.IsEpanetEngine())
        {
            this.CopyNodeElevation(oldNode, newNode);
        }

        // The old node's links are appended to whatever Links the new node already has; existing
        // entries are not replaced.
        for (var linkIndex = 0; linkIndex < oldNode.Links.Count; linkIndex++)
        {
            newNode.Links.Add(oldNode.Links[linkIndex]);
        }

        return newShape;
    }
    
    /// <summary>
    /// Copies Data[5] only when both nodes have ObjType 0 or 2. A source of any other type returns
    /// early, and a target of any other type is left unchanged. For example, a source of type 0
    /// with a target of type 1 copies nothing.
    /// </summary>
    private void CopyNodeElevation(PCSWMM.TBaseNode source, PCSWMM.TBaseNode target)
    {
        string elevation;

        if (source.ObjType == 0)
        {
            elevation = source.Data[5];
        }
        else
        {
            if (source.ObjType != 2)
            {
                return;
            }

            elevation = source.Data[5];
        }

        if (target.ObjType == 0)
        {
            target.Data[5] = elevation;
        }
        else
        {
            if (target.ObjType == 2)
            {
                target.Data[5] = elevation;
            }
        }
    }
    
    /// <summary>
    /// Does anything only when both nodes are TNode instances; otherwise it returns without change.
    /// It carries over the inflows through CopyInflowsFrom, both subcatchment references, and
    /// Data[7].
    /// </summary>
    private void CopyNodeProperties(PCSWMM.TBaseNode source, PCSWMM.TBaseNode target)
    {
        var node = source as PCSWMM.TNode;

        if (node != null)
        {
            var node2 = target as PCSWMM.TNode;

            if (node2 != null)
            {
                node2.CopyInflowsFrom(node);
                node2.OutletSubcatchments = node.OutletSubcatchments;
                node2.RoutedSubcatchments = node.RoutedSubcatchments;
                node2.Data[7] = node.Data[7];
            }
        }
    }
    
    /// <summary>
    /// Deletes each control-rule block whose action names a link that FindAnyLink cannot find. A
    /// block runs from a line starting with RULE to the line before the next RULE. All matching of
    /// RULE, THEN and the keywords ignores case and leading or trailing spaces. Null or empty rule
    /// lists are left as they are.
    /// </summary>
    private void RemoveInvalidControlRules(PCSWMM.TProject project)
    {
        int ruleIndex;
        int index;
        int num5;

        if ((project.ControlRules != null) && (project.ControlRules.Count != 0))
        {
            var list = new List<int>();
            var flag = false;
            var flag2 = false;
            string text1;
            int num4 = 0;

            // These four keywords are tried in array order, and the first one found anywhere in
            // the line is used, even if another keyword appears earlier in the line.
            var strArray = new string[] { "PUMP", "ORIFICE", "WEIR", "OUTLET" };
            ruleIndex = 0;
            while (ruleIndex < project.ControlRules.Count)
            {
                text1 = project.ControlRules[ruleIndex];
                if (!string.IsNullOrEmpty(text1))
                {
                    text1 = text1.Trim();
                    // A RULE line starts a new block. It resets the THEN state and records where
                    // the block begins in num4.
                    if (text1.StartsWith("RULE", StringComparison.InvariantCultureIgnoreCase))
                    {
                        flag = true;
                        flag2 = false;
                        num4 = ruleIndex;
                    }

                    // Action lines are checked only after a THEN has appeared inside the current
                    // block. The THEN line itself is checked too.
                    if (flag && (text1.IndexOf("THEN", StringComparison.InvariantCultureIgnoreCase) >= 0))
                    {
                        flag2 = true;
                    }

                    if (flag2)
                    {
                        num5 = -1;
                        index = 0;
                        while (index < strArray.Length)
                        {
                            num5 = text1.IndexOf(strArray[index], StringComparison.InvariantCultureIgnoreCase);
                            if (num5 >= 0)
                            {
                                break;
                            }

                            index++;
                        }

                        if (index < strArray.Length)
                        {
                            // This skips the keyword and one separator character. For "THEN PUMP
                            // P9 STATUS = ON", PUMP is found at 5, the substring from 10 is "P9
                            // STATUS = ON", and the name is "P9".
                            text1 = text1.Substring((num5 + strArray[index].Length) + 1);
                            text1 = text1.Trim();
                            num5 = text1.IndexOf(' ');
                            // A name is taken only when a space follows it, so a line ending right
                            // after the name is not checked.
                            if (num5 > 0)
                            {
                                var text2 = text1.Substring(0, num5);
                                text2 = text2.Trim();
                                if (project.FindAnyLink(text2) == null)
                                {
                                    // The whole block is marked, from its RULE line through each
                                    // following line up to the next RULE or the end of the list.
                                    list.Add(num4);
                                    ruleIndex = num4 + 1;
                                    while (ruleIndex < project.ControlRules.Count)
                                    {
                                        text1 = project.ControlRules[ruleIndex];
                                        if (!string.IsNullOrEmpty(text1))
                                        {
                                            text1 = text1.Trim();
                                            if (text1.StartsWith("RULE", StringComparison.InvariantCultureIgnoreCase))
                                            {
                                                break;
                                            }
                                        }

                                        list.Add(ruleIndex);
                                        ruleIndex++;
                                    }

                                    // Stepping back one lets the outer increment land on the RULE
                                    // line that stopped the inner scan, so that next block is
                                    // still examined.
                                    ruleIndex--;
                                    flag = false;
                                    flag2 = false;
                                }
                            }
                        }
                    }
                }

                ruleIndex++;
            }

            // Indices are removed from last to first, so earlier indices stay valid while later
            // lines are removed. The bound check skips any index past the current end.
            ruleIndex = list.Count - 1;
            while (ruleIndex >= 0)
            {
                if (list[ruleIndex] < project.ControlRules.Count)
                {
                    project.ControlRules.RemoveAt(list[ruleIndex]);
                }

                ruleIndex--;
            }
        }
    }
    
    /// <summary>
    /// Draws only when all arguments are set and the shape yields two middle points. Any exception
    /// is written to the console and not passed on to the caller.
    /// </summary>
    internal void DrawTransect(TGIS_RendererAbstract renderer, TGIS_Shape shape, PCSWMM.TTransect transect)
    {
        try
        {
            if (renderer != null && shape != null && transect != null)
            {
                // The first middle point is passed as fromPoint and the second as center, so the
                // bearing runs from the first point to the second.
                if (ShapeArrowRenderer.GetInstance().TryGetMiddlePoints(shape, out TGIS_Point firstMiddle, out TGIS_Point secondMiddle))
                {
                    this.DrawTransectMarkers(renderer, firstMiddle, secondMiddle, transect);
                }
            }
        }
        catch (Exception exception)
        {
            Console.Write(exception.ToString());
        }
    }
    
    /// <summary>
    /// Draws the cross-section across the shape, centred on center. It draws two line
    /// segments, a filled dot at each bank station, and, when this is the only highlighted
    /// transect, a ring around the whole line.
    /// </summary>
    private void DrawTransectMarkers(TGIS_RendererAbstract renderer, TGIS_Point fromPoint, TGIS_Point center, PCSWMM.TTransect transect)
    {
        int i;
        bool isHighlighted = false;

        // Highlighted transects get a red pen 2 wide; the rest use the edit head colour at width
        // 1. The dot radius below is therefore 4 or 2 pixels.
        if (this.highlightedTransects.ContainsKey(transect.ID))
        {
            renderer.CanvasPen.Color = TGIS_Color.Red;
            renderer.CanvasPen.Width = 2;

            isHighlighted = true;
        }
        else
        {
            renderer.CanvasPen.Color = ConversionExtensions.ToTatukColor(this.GetEditStateInfo().HeadColor);
            renderer.CanvasPen.Width = 1;
        }

        renderer.CanvasPen.Style = TGIS_PenStyle.Solid;
        // The dots are always filled red, whatever the pen colour.
        renderer.CanvasBrush.Color = TGIS_Color.Red;
        renderer.CanvasBrush.Style = TGIS_BrushStyle.Solid;
        
        var dotRadius = renderer.CanvasPen.Width * 2;

        var stations = new List<double>();
        // Stations are copied so that the scaling below does not change transect.Xdata.
        stations.AddRange(transect.Xdata);

        var flag = false;
        var hasRightBank = false;
        var hasLeftBank = flag;
        var num3 = 0;
        var rightIndex = 0;
        var leftIndex = num3;

        // Data[3] holds the left bank station, where 0 means none and index 0 is used. Otherwise
        // an exact match in the stations is required. With no match, nothing is drawn, although
        // the pen and brush have already been set.
        var leftStation = Convert.ToDouble(transect.Data[3]);
        if (leftStation == 0.0)
        {
            leftIndex = 0;
            hasLeftBank = false;
        }
        else
        {
            for (i = 0; i < stations.Count; i++)
            {
                if (stations[i] == leftStation)
                {
                    leftIndex = i;
                    hasLeftBank = true;
                    break;
                }
            }

            if (i >= stations.Count)
            {
                return;
            }
        }

        // The right bank works the same way, except that 0 falls back to the last station.
        var rightStationValue = Convert.ToDouble(transect.Data[4]);
        if (rightStationValue == 0.0)
        {
            rightIndex = stations.Count - 1;
            hasRightBank = false;
        }
        else
        {
            for (i = 0; i < stations.Count; i++)
            {
                if (stations[i] == rightStationValue)
                {
                    rightIndex = i;
                    hasRightBank = true;
                    break;
                }
            }

            if (i >= stations.Count)
            {
                return;
            }
        }

        // A factor that is 0, negative or unparsable becomes 1. Bank matching above used the
        // unscaled values. For example, stations 0, 10, 20 with left bank 10 and factor 2 match
        // index 1, and the left station becomes 20.
        var stationFactor = AppHelpers.ParseDoubleOrZero(transect.Data[5]);
        if (stationFactor <= 0.0)
        {
            stationFactor = 1.0;
        }

        if (stationFactor != 1.0)
        {
            for (i = 0; i < stations.Count; i++)
            {
                stations[i] *= stationFactor;
            }
        }

        var rightStation = stations[rightIndex];
        leftStation = stations[leftIndex];

        // These are the span between the two stations and its midpoint, rounded to 6 places. For
        // example, stations 0..100 with left 20 and right 80 give a span of 60 and a midpoint of
        // 50. The segments then run 50 either way from center, and the dots sit 30 from it.
        var span = Math.Round(rightStation - leftStation, 6);
        var midStation = Math.Round(leftStation + (span / 2.0), 6);

        var bearing = this.GetBearing(fromPoint, center);
        var centerScreen = this.GisViewer.MapToScreen(center);
        // The first segment runs midStation - stations[0] from center with the fourth argument
        // true. The second runs stations[last] - midStation with it false. Both use the same
        // bearing.
        var endScreen = this.GisViewer.MapToScreen(this.ComputeDestinationPoint(center, bearing, midStation - stations[0], true, false));

        ViewerExtensions.DrawCanvasLine(renderer, endScreen, centerScreen);

        var lineStart = endScreen;
        endScreen = this.GisViewer.MapToScreen(this.ComputeDestinationPoint(center, bearing, stations[stations.Count - 1] - midStation, false, false));
        ViewerExtensions.DrawCanvasLine(renderer, endScreen, centerScreen);

        var lineEnd = endScreen;

        // The pen is cleared so that the bank dots are drawn as fills only, without an outline.
        renderer.CanvasPen.Style = TGIS_PenStyle.Clear;
        if (hasLeftBank)
        {
            endScreen = this.GisViewer.MapToScreen(this.ComputeDestinationPoint(center, bearing, midStation - leftStation, true, false));
            renderer.CanvasDrawEllipse(endScreen.X - dotRadius, endScreen.Y - dotRadius, dotRadius + dotRadius, dotRadius + dotRadius);
        }

        if (hasRightBank)
        {
            endScreen = this.GisViewer.MapToScreen(this.ComputeDestinationPoint(center, bearing, rightStation - midStation, false, false));
            renderer.CanvasDrawEllipse(endScreen.X - dotRadius, endScreen.Y - dotRadius, dotRadius + dotRadius, dotRadius + dotRadius);
        }

        // The ring is centred on the midpoint of the two segment ends, and its radius is half
        // their distance plus 6 pixels. For example, ends at (0,0) and (80,60) give a length of
        // 100, a ring centre of (40,30) and a radius of 56.
        if (isHighlighted && (this.highlightedTransects.Count == 1))
        {
            var ringCenter = new Point((lineEnd.X + lineStart.X) / 2, (lineEnd.Y + lineStart.Y) / 2);
            double lineDx = lineEnd.X - lineStart.X;
            double lineDy = lineEnd.Y - lineStart.Y;

            var ringRadius = (int)((Math.Sqrt((lineDx * lineDx) + (lineDy * lineDy)) / 2.0) + 6.0);

            // The brush is cleared so that the ring is drawn as an outline and does not cover the
            // line.
            renderer.CanvasBrush.Style = TGIS_BrushStyle.Clear;
            renderer.CanvasPen.Color = TGIS_Color.Red;
            renderer.CanvasPen.Style = TGIS_PenStyle.Solid;
            renderer.CanvasDrawEllipse(ringCenter.X - ringRadius, ringCenter.Y - ringRadius, ringRadius + ringRadius, ringRadius + ringRadius);
        }
    }
    
    internal double GetBearing(TGIS_Point fromPoint, TGIS_Point toPoint)
    {
        // Delegates to the static overload and passes the current edit state's Visible flag as its
        // third argument.
        var num = MapControl.GetBearing(fromPoint, toPoint, this.GetEditStateInfo().Visible);

        return num;
    }
}

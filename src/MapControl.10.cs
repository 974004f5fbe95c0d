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
    /// total" counts. stringBuilder_1 gets the kept IDs. A list that starts empty adds nothing to
    /// either report.
    /// </summary>
    private void PurgeUnusedObjects(PCSWMM.TProject tproject_0, StringBuilder stringBuilder_1)
    {
        int iLoop;

        this.reportBuilder.AppendLine(Localizer2.GetLocalizedString("2332"));
        
        stringBuilder_1.AppendLine(Localizer2.GetLocalizedString("2333"));

        if (tproject_0.Lists[2].Count > 0)
        {
            List<string> list = new List<string>();

            // The count is taken before removal, because both report lines depend on it.
            var tempInt = tproject_0.Lists[2].Count;
            string str2 = "";

            // IDs are gathered first and removed after the scan, so the collection is not changed
            // while its Values are enumerated.
            foreach (PCSWMM.TRaingage raingage in tproject_0.Lists[2].Values)
            {
                if (!FormRaingage.smethod_13(tproject_0, raingage))
                {
                    list.Add(raingage.ID);
                }
                else
                {
                    // Only objects that are kept are listed. For example, 5 gauges with 2 unused
                    // give a count of 3 of 5 and list the 3 kept IDs.
                    str2 = str2 + "\t" + raingage.ID + "\r\n";
                }
            }

            iLoop = 0;
            while (iLoop < list.Count)
            {
                tproject_0.Lists[2].Remove(list[iLoop]);

                iLoop++;
            }

            this.reportBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("2334"), tempInt - list.Count, tempInt));
            if (tempInt > list.Count)
            {
                stringBuilder_1.AppendLine(string.Format(Localizer2.GetLocalizedString("2335"), tempInt - list.Count));
                stringBuilder_1.AppendLine(str2);
            }
        }

        if (tproject_0.Lists[28].Count > 0)
        {
            List<string> i = new List<string>();

            var num2 = tproject_0.Lists[28].Count;
            string str3 = "";

            foreach (PCSWMM.TAquifer aquifer in tproject_0.Lists[28].Values)
            {
                if (!FormAquifer.IsAquiferInUse(tproject_0, aquifer))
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
                tproject_0.Lists[28].Remove(i[iLoop]);

                iLoop++;
            }

            this.reportBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("2336"), num2 - i.Count, num2));

            if (num2 > i.Count)
            {
                stringBuilder_1.AppendLine(string.Format(Localizer2.GetLocalizedString("2337"), num2 - i.Count));
                stringBuilder_1.AppendLine(str3);
            }
        }

        if (tproject_0.Lists[31].Count > 0)
        {
            List<string> i = new List<string>();

            var num2 = tproject_0.Lists[31].Count;
            string str4 = "";

            foreach (PCSWMM.TSnowpack pack in tproject_0.Lists[31].Values)
            {
                if (!FormSnowPack.smethod_6(tproject_0, pack))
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
                tproject_0.Lists[31].Remove(i[iLoop]);

                iLoop++;
            }

            this.reportBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("2338"), num2 - i.Count, num2));

            if (num2 > i.Count)
            {
                stringBuilder_1.AppendLine(string.Format(Localizer2.GetLocalizedString("2339"), num2 - i.Count));
                stringBuilder_1.AppendLine(str4);
            }
        }

        if (tproject_0.Lists[25].Count > 0)
        {
            List<string> i = new List<string>();

            var num2 = tproject_0.Lists[25].Count;
            string str5 = "";

            foreach (PCSWMM.THydrograph hydrograph in tproject_0.Lists[25].Values)
            {
                if (!FormHydrograph.smethod_12(tproject_0, hydrograph))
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
                tproject_0.Lists[25].Remove(i[iLoop]);

                iLoop++;
            }

            this.reportBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("2340"), num2 - i.Count, num2));

            if (num2 > i.Count)
            {
                stringBuilder_1.AppendLine(string.Format(Localizer2.GetLocalizedString("2341"), num2 - i.Count));
                stringBuilder_1.AppendLine(str5);
            }
        }

        if (tproject_0.Lists[32].Count > 0)
        {
            List<string> i = new List<string>();

            var num2 = tproject_0.Lists[32].Count;
            string str6 = "";

            foreach (LidSection.TLID tlid in tproject_0.Lists[32].Values)
            {
                if (!FormLID.smethod_2(tproject_0, tlid))
                {
                    i.Add(tlid.ID);
                }
                else
                {
                    str6 = str6 + "\t" + tlid.ID + "\r\n";
                }
            }

            for (var int_4 = 0; int_4 < i.Count; int_4++)
            {
                tproject_0.Lists[32].Remove(i[int_4]);
            }

            this.reportBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("9102"), num2 - i.Count, num2));

            if (num2 > i.Count)
            {
                stringBuilder_1.AppendLine(string.Format(Localizer2.GetLocalizedString("9103"), num2 - i.Count));
                stringBuilder_1.AppendLine(str6);
            }
        }

        if (tproject_0.Lists[24].Count > 0)
        {
            List<string> i = new List<string>();

            var num2 = tproject_0.Lists[24].Count;
            string str7 = "";

            // The referenced transect IDs are built once, not once per transect.
            var dictionary = FormTransect.smethod_13(tproject_0);

            foreach (PCSWMM.TTransect transect in tproject_0.Lists[24].Values)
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
                tproject_0.Lists[24].Remove(i[iLoop]);

                iLoop++;
            }

            this.reportBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("2342"), num2 - i.Count, num2));

            if (num2 > i.Count)
            {
                stringBuilder_1.AppendLine(string.Format(Localizer2.GetLocalizedString("2343"), num2 - i.Count));
                stringBuilder_1.AppendLine(str7);
            }
        }

        if (tproject_0.Lists[14].Count > 0)
        {
            List<string> i = new List<string>();

            var num2 = tproject_0.Lists[14].Count;

            // Curves in list 14 count as used only through control rules. With no rules, every
            // curve in the list is dropped, only the total is reported, and none are listed.
            if (tproject_0.ControlRules.Count > 0)
            {
                var str8 = "";

                iLoop = 0;
                while (iLoop < tproject_0.ControlRules.Count)
                {
                    str8 = str8 + tproject_0.ControlRules[iLoop] + "\r\n";
                    iLoop++;
                }

                var str9 = "";

                foreach (PCSWMM.TCurve curve in tproject_0.Lists[14].Values)
                {
                    // A curve is kept when its ID appears anywhere in the joined rule text as a
                    // substring.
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
                    tproject_0.Lists[14].Remove(i[iLoop]);

                    iLoop++;
                }

                reportBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("2344"), num2 - i.Count, num2));

                if (num2 > i.Count)
                {
                    stringBuilder_1.AppendLine(string.Format(Localizer2.GetLocalizedString("2345"), num2 - i.Count));
                    stringBuilder_1.AppendLine(str9);
                }
            }
            else
            {
                tproject_0.Lists[14].Clear();

                reportBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("2346"), num2));
            }
        }

        // Lists 15..21 are checked one by one. CurveKindNames is indexed by list number minus 14,
        // so it needs at least 8 entries.
        iLoop = 15;
        while (iLoop <= 21)
        {
            if (tproject_0.Lists[iLoop].Count > 0)
            {
                List<string> i = new List<string>();

                var num2 = tproject_0.Lists[iLoop].Count;
                string str10 = "";

                foreach (PCSWMM.TCurve curve2 in tproject_0.Lists[iLoop].Values)
                {
                    if (!FormCurve.IsCurveInUse(tproject_0, iLoop, curve2))
                    {
                        i.Add(curve2.ID);
                    }
                    else
                    {
                        str10 = str10 + "\t" + curve2.ID + "\r\n";
                    }
                }

                for (var int_7 = 0; int_7 < i.Count; int_7++)
                {
                    tproject_0.Lists[iLoop].Remove(i[int_7]);
                }

                this.reportBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("2347"), num2 - i.Count, num2, FormCurve.CurveKindNames[iLoop - 14]));
                if (num2 > i.Count)
                {
                    stringBuilder_1.AppendLine(string.Format(Localizer2.GetLocalizedString("2348"), num2 - i.Count, FormCurve.CurveKindNames[iLoop - 14]));
                    stringBuilder_1.AppendLine(str10);
                }

            }

            iLoop++;
        }

        if (tproject_0.Lists[22].Count > 0)
        {
            List<string> i = new List<string>();

            var num2 = tproject_0.Lists[22].Count;
            var str11 = "";

            // The referenced names are gathered once for all time series.
            var dictionary2 = tproject_0.GetReferencedNames();

            foreach (PCSWMM.TTimeseries timeseries in tproject_0.Lists[22].Values)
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

            for (var int_8 = 0; int_8 < i.Count; int_8++)
            {
                tproject_0.Lists[22].Remove(i[int_8]);
            }

            reportBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("2349"), num2 - i.Count, num2));

            if (num2 > i.Count)
            {
                stringBuilder_1.AppendLine(string.Format(Localizer2.GetLocalizedString("2350"), num2 - i.Count));
                stringBuilder_1.AppendLine(str11);
            }
        }

        if (tproject_0.Lists[23].Count > 0)
        {
            List<string> i = new List<string>();

            var num2 = tproject_0.Lists[23].Count;
            string str12 = "";

            foreach (PCSWMM.TPattern pattern in tproject_0.Lists[23].Values)
            {
                if (!FormPattern.smethod_17(tproject_0, pattern))
                {
                    i.Add(pattern.ID);
                }
                else
                {
                    str12 = str12 + "\t" + pattern.ID + "\r\n";
                }
            }

            for (var int_9 = 0; int_9 < i.Count; int_9++)
            {
                tproject_0.Lists[23].Remove(i[int_9]);
            }

            reportBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("2351"), num2 - i.Count, num2));

            if (num2 > i.Count)
            {
                stringBuilder_1.AppendLine(string.Format(Localizer2.GetLocalizedString("2352"), num2 - i.Count));
                stringBuilder_1.AppendLine(str12);
            }
        }
    }

    /// <summary>
    /// Uses the same message keys and layout as PurgeUnusedObjects, but passes each list's full
    /// count into both placeholders and lists every ID.
    /// </summary>
    private void ReportObjectCounts(PCSWMM.TProject tproject_0, StringBuilder stringBuilder_1)
    {
        int iLoop;

        this.reportBuilder.AppendLine(Localizer2.GetLocalizedString("2332"));
        
        stringBuilder_1.AppendLine(Localizer2.GetLocalizedString("2333"));

        if (tproject_0.Lists[2].Count > 0)
        {
            var num2 = tproject_0.Lists[2].Count;
            string str = "";
            foreach (PCSWMM.TRaingage raingage in tproject_0.Lists[2].Values)
            {
                str = str + "\t" + raingage.ID + "\r\n";
            }

            this.reportBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("2334"), num2, num2));
            stringBuilder_1.AppendLine(string.Format(Localizer2.GetLocalizedString("2335"), num2));
            stringBuilder_1.AppendLine(str);
        }

        if (tproject_0.Lists[28].Count > 0)
        {
            var num2 = tproject_0.Lists[28].Count;
            string str2 = "";

            foreach (PCSWMM.TAquifer aquifer in tproject_0.Lists[28].Values)
            {
                str2 = str2 + "\t" + aquifer.ID + "\r\n";
            }

            this.reportBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("2336"), num2, num2));
            stringBuilder_1.AppendLine(string.Format(Localizer2.GetLocalizedString("2337"), num2));
            stringBuilder_1.AppendLine(str2);
        }

        if (tproject_0.Lists[31].Count > 0)
        {
            var num2 = tproject_0.Lists[31].Count;
            string str3 = "";

            foreach (PCSWMM.TSnowpack pack in tproject_0.Lists[31].Values)
            {
                str3 = str3 + "\t" + pack.ID + "\r\n";
            }

            this.reportBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("2338"), num2, num2));
            stringBuilder_1.AppendLine(string.Format(Localizer2.GetLocalizedString("2339"), num2));
            stringBuilder_1.AppendLine(str3);
        }

        if (tproject_0.Lists[25].Count > 0)
        {
            var num2 = tproject_0.Lists[25].Count;
            string str4 = "";

            foreach (PCSWMM.THydrograph hydrograph in tproject_0.Lists[25].Values)
            {
                str4 = str4 + "\t" + hydrograph.ID + "\r\n";
            }

            this.reportBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("2340"), num2, num2));
            stringBuilder_1.AppendLine(string.Format(Localizer2.GetLocalizedString("2341"), num2));
            stringBuilder_1.AppendLine(str4);
        }

        if (tproject_0.Lists[24].Count > 0)
        {
            var num2 = tproject_0.Lists[24].Count;
            string str5 = "";

            foreach (PCSWMM.TTransect transect in tproject_0.Lists[24].Values)
            {
                str5 = str5 + "\t" + transect.ID + "\r\n";
            }

            this.reportBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("2342"), num2, num2));
            stringBuilder_1.AppendLine(string.Format(Localizer2.GetLocalizedString("2343"), num2));
            stringBuilder_1.AppendLine(str5);
        }

        if (tproject_0.Lists[14].Count > 0)
        {
            var num2 = tproject_0.Lists[14].Count;

            if (tproject_0.ControlRules.Count > 0)
            {
                var str6 = "";
                iLoop = 0;
                while (iLoop < tproject_0.ControlRules.Count)
                {
                    str6 = str6 + tproject_0.ControlRules[iLoop] + "\r\n";
                    iLoop++;
                }

                var str7 = "";

                foreach (PCSWMM.TCurve curve in tproject_0.Lists[14].Values)
                {
                    str7 = str7 + "\t" + curve.ID + "\r\n";
                }

                this.reportBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("2344"), num2, num2));
                stringBuilder_1.AppendLine(string.Format(Localizer2.GetLocalizedString("2345"), num2));
                stringBuilder_1.AppendLine(str7);
            }
            else
            {
                // As in PurgeUnusedObjects, list 14 is cleared when there are no control rules.
                tproject_0.Lists[14].Clear();

                this.reportBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("2346"), num2));
            }
        }

        iLoop = 15;
        while (iLoop <= 21)
        {
            if (tproject_0.Lists[iLoop].Count > 0)
            {
                var num2 = tproject_0.Lists[iLoop].Count;
                string str8 = "";

                foreach (PCSWMM.TCurve curve2 in tproject_0.Lists[iLoop].Values)
                {
                    str8 = str8 + "\t" + curve2.ID + "\r\n";
                }

                this.reportBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("2347"), num2, num2, FormCurve.CurveKindNames[iLoop - 14]));
                stringBuilder_1.AppendLine(string.Format(Localizer2.GetLocalizedString("2348"), num2, FormCurve.CurveKindNames[iLoop - 14]));
                stringBuilder_1.AppendLine(str8);
            }

            iLoop++;
        }

        if (tproject_0.Lists[22].Count > 0)
        {
            var num2 = tproject_0.Lists[22].Count;
            string str9 = "";

            foreach (PCSWMM.TTimeseries timeseries in tproject_0.Lists[22].Values)
            {
                str9 = str9 + "\t" + timeseries.ID + "\r\n";
            }

            this.reportBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("2349"), num2, num2));
            stringBuilder_1.AppendLine(string.Format(Localizer2.GetLocalizedString("2350"), num2));
            stringBuilder_1.AppendLine(str9);
        }

        if (tproject_0.Lists[23].Count > 0)
        {
            var num2 = tproject_0.Lists[23].Count;
            string str10 = "";

            foreach (PCSWMM.TPattern pattern in tproject_0.Lists[23].Values)
            {
                str10 = str10 + "\t" + pattern.ID + "\r\n";
            }

            this.reportBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("2351"), num2, num2));
            stringBuilder_1.AppendLine(string.Format(Localizer2.GetLocalizedString("2352"), num2));
            stringBuilder_1.AppendLine(str10);
        }
    }

    /// <summary>
    /// Converts every node in lists 4, 6 and 7 that no link lists as Node1 into a node created by
    /// GetOrCreateNode(5, ...). Each node type is handled under its own try, so a failure is
    /// reported and the remaining types still run.
    /// </summary>
    private void RelocateOrphanNodes(PCSWMM.TProject tproject_0, LayerOverrides class983_0, StringBuilder stringBuilder_1)
    {
        int i;
        int num4;
        PCSWMM.TNode node;
        TGIS_Shape shape;
        // IDs that differ only in case share a key here. A second such ID makes Add throw, and the
        // catch below then ends that node type.
        var dictionaryNodes = new Dictionary<string, PCSWMM.TNode>(StringComparer.InvariantCultureIgnoreCase);

        stringBuilder_1.AppendLine(Localizer2.GetLocalizedString("2353"));

        if (tproject_0 != null)
        {
            tproject_0.PrepareForRun();
        }

        // i runs over 1, 3 and 4. It indexes ToolbarLabels() and maps to project list i + 3.
        for (i = 1; i <= 4; i++)
        {
            if (i != 2)
            {
                try
                {
                    dictionaryNodes.Clear();

                    foreach (var unprocessedNodeKeyValue in tproject_0.Lists[i + 3])
                    {
                        node = (PCSWMM.TNode)unprocessedNodeKeyValue.Value;

                        // num4 ends equal to Links.Count only when no link starts at this node. A
                        // node with no links at all is therefore converted too.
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

                    if (dictionaryNodes.Count == 0)
                    {
                        stringBuilder_1.AppendLine(string.Format(Localizer2.GetLocalizedString("2354"), AppConstants.ToolbarLabels()[i]));
                    }
                    else
                    {
                        var flagConverted = false;
                        var str = "";

                        var tempInt = 0;
                        foreach (var dictionaryNodesKey in dictionaryNodes.Keys)
                        {
                            dictionaryNodes.TryGetValue(dictionaryNodesKey, out var node2);

                            node = (PCSWMM.TNode)tproject_0.GetOrCreateNode(5, dictionaryNodesKey);

                            // The defaults are copied first so that the values copied from node2
                            // below overwrite them, not the other way round.
                            AppHelpers.CopyStringArray(tproject_0.DefProp[5].Data, node.Data);
                            node.X = node2.X;
                            node.Y = node2.Y;
                            node.Data[7] = node2.Data[7];
                            node.DXInflow = node2.DXInflow;
                            node.DWInflow = node2.DWInflow;
                            node.IIArea = node2.IIArea;
                            node.IIGroup = node2.IIGroup;
                            node.Treatment = node2.Treatment;

                            // Removing from the project list is safe here because the loop runs
                            // over dictionaryNodes, not over the project list.
                            tproject_0.Lists[i + 3].Remove(dictionaryNodesKey);

                            str = str + "\t\t" + dictionaryNodesKey + "\r\n";

                            tempInt++;

                            shape = node2.GetShape();
                            if (class983_0 != null)
                            {
                                class983_0.AddShape(shape);
                            }

                            flagConverted = true;
                        }

                        if (flagConverted)
                        {
                            stringBuilder_1.AppendLine($"\t{tempInt} {AppConstants.ToolbarLabels()[i]}");
                            stringBuilder_1.AppendLine(str);
                        }
                    }
                }
                catch (Exception exception)
                {
                    stringBuilder_1.AppendLine(Localizer2.GetLocalizedString("2355") + exception.Message + AppConstants.ColonSeparator() + AppConstants.ToolbarLabels()[i]);
                }
            }
        }
    }
    
    /// <summary>
    /// Converts a node shape from type int_25 to type int_26, moving its project object with it. It
    /// returns null when an argument or the active project is missing, when both types are equal,
    /// or when a type is out of range.
    /// </summary>
    internal TGIS_Shape ConvertShapeToObject(TGIS_Shape tgis_Shape_1, int int_25, TGIS_LayerVector tgis_LayerVector_1, int int_26, bool bool_12)
    {
        var projectObj = this.mainForm.GetActiveProject();
        if ((tgis_Shape_1 == null) || (tgis_LayerVector_1 == null) || (projectObj == null))
        {
            return null;
        }

        if (int_26 == int_25)
        {
            return null;
        }

        var layer = tgis_Shape_1.Layer;
        int i;
        int num5;

        if (this.mainForm.IsEpanetEngine())
        {
            if ((int_26 > 2) || (int_25 > 2))
            {
                return null;
            }

            i = int_26;
            num5 = int_25;
        }
        else
        {
            // SWMM accepts types 0..4 and shifts them by 3 to reach the project list. For example,
            // type 1 maps to Lists[4]. EPANET accepts 0..2 and uses them unchanged.
            if ((int_26 > 4) || (int_25 > 4))
            {
                return null;
            }

            i = int_26 + 3;
            num5 = int_25 + 3;
        }

        var str = ShapeExtensions.GetName(tgis_Shape_1);
        var shape = VectorLayerExtensions.CreateCentroidShape(tgis_LayerVector_1, tgis_Shape_1);
        this.mainForm.SetShapeAttribute(shape, "Name", str, false, null, false);
        this.mainForm.gclass27_0.method_10(shape, i, bool_12, true);
        // The new shape must be fully filled before the old one is deleted, because the attributes
        // are read from tgis_Shape_1.
        this.mainForm.CopyShapeAttributes(tgis_Shape_1, shape, tgis_LayerVector_1);
        if (this.mainForm.IsEpanetEngine())
        {
            // The value in the reservoir column field is carried to or from "Elevation" whenever
            // type 1 is on either side of the conversion.
            if (int_25 == 1)
            {
                var name = ModelConstants.ReservoirColumnList()[5].method_7();
                shape.SetField("Elevation", tgis_Shape_1.GetField(name));
            }
            else if (int_26 == 1)
            {
                var str3 = ModelConstants.ReservoirColumnList()[5].method_7();
                shape.SetField(str3, tgis_Shape_1.GetField("Elevation"));
            }
        }

        layer.Delete(tgis_Shape_1.Uid);
        // The old object is looked up by shape name, so the shape name and the project ID must
        // match.
        projectObj.Lists[num5].TryGetValue(str, out var obj2);
        PCSWMM.TBaseNode node = (PCSWMM.TBaseNode)obj2;
        // UserNotes are kept before the old object is removed, then given to the new object.
        var userNotes = node.UserNotes;

        projectObj.Lists[num5].Remove(str);

        if (!bool_12)
        {
            this.mainForm.struct37_0[int_25].method_9(str);
        }

        var tbaseNode_ = projectObj.vmethod_11(i, str);
        tbaseNode_.UserNotes = userNotes;

        if (this.mainForm.IsSwmmEngine())
        {
            this.CopyNodeProperties(node, tbaseNode_);
        }
        else if (this.mainForm.IsEpanetEngine())
        {
            this.CopyNodeElevation(node, tbaseNode_);
        }

        // The link references are carried over so the new node keeps the old node's connections.
        for (var num8 = 0; num8 < node.Links.Count; num8++)
        {
            tbaseNode_.Links.Add(node.Links[num8]);
        }

        return shape;
    }
    
    /// <summary>
    /// Only types 0 and 2 carry a value in Data[5]. Any other source or target type leaves the
    /// target unchanged.
    /// </summary>
    private void CopyNodeElevation(PCSWMM.TBaseNode tbaseNode_0, PCSWMM.TBaseNode tbaseNode_1)
    {
        string text1;

        if (tbaseNode_0.ObjType == 0)
        {
            text1 = tbaseNode_0.Data[5];
        }
        else
        {
            if (tbaseNode_0.ObjType != 2)
            {
                return;
            }

            text1 = tbaseNode_0.Data[5];
        }

        if (tbaseNode_1.ObjType == 0)
        {
            tbaseNode_1.Data[5] = text1;
        }
        else
        {
            if (tbaseNode_1.ObjType == 2)
            {
                tbaseNode_1.Data[5] = text1;
            }
        }
    }
    
    /// <summary>
    /// Copies only when both nodes are TNode. Otherwise nothing is copied.
    /// </summary>
    private void CopyNodeProperties(PCSWMM.TBaseNode tbaseNode_0, PCSWMM.TBaseNode tbaseNode_1)
    {
        var node = tbaseNode_0 as PCSWMM.TNode;

        if (node != null)
        {
            var node2 = tbaseNode_1 as PCSWMM.TNode;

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
    /// Deletes every control rule whose action line names a link that FindAnyLink cannot find. A
    /// rule runs from a line starting with RULE up to the line before the next RULE line. Lines
    /// before the first RULE are never examined.
    /// </summary>
    private void RemoveInvalidControlRules(PCSWMM.TProject tproject_0)
    {
        int int_0;
        int index;
        int num5;

        if ((tproject_0.ControlRules != null) && (tproject_0.ControlRules.Count != 0))
        {
            var list = new List<int>();
            var flag = false;
            var flag2 = false;
            string text1;
            int num4 = 0;

            var strArray = new string[] { "PUMP", "ORIFICE", "WEIR", "OUTLET" };
            int_0 = 0;
            while (int_0 < tproject_0.ControlRules.Count)
            {
                text1 = tproject_0.ControlRules[int_0];
                if (!string.IsNullOrEmpty(text1))
                {
                    text1 = text1.Trim();
                    if (text1.StartsWith("RULE", StringComparison.InvariantCultureIgnoreCase))
                    {
                        flag = true;
                        flag2 = false;
                        num4 = int_0;
                    }

                    // Once THEN has been seen inside a rule, flag2 stays set, so every later line
                    // of that rule is checked as an action line until the next RULE line.
                    if (flag && (text1.IndexOf("THEN", StringComparison.InvariantCultureIgnoreCase) >= 0))
                    {
                        flag2 = true;
                    }

                    if (flag2)
                    {
                        num5 = -1;
                        index = 0;
                        // Keywords are tried in array order, not by where they sit in the line. A
                        // line holding both PUMP and WEIR is parsed after PUMP.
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
                            // The one extra character skips the separator after the keyword. For
                            // example, "THEN PUMP P1 STATUS = OFF" becomes "P1 STATUS = OFF", and
                            // the link ID is "P1". If nothing follows the ID, there is no space
                            // and the line is not checked.
                            text1 = text1.Substring((num5 + strArray[index].Length) + 1);
                            text1 = text1.Trim();
                            num5 = text1.IndexOf(' ');
                            if (num5 > 0)
                            {
                                var text2 = text1.Substring(0, num5);
                                text2 = text2.Trim();
                                if (tproject_0.FindAnyLink(text2) == null)
                                {
                                    // The whole rule is marked, from its RULE line through every
                                    // following line before the next RULE line, including blank
                                    // ones.
                                    list.Add(num4);
                                    int_0 = num4 + 1;
                                    while (int_0 < tproject_0.ControlRules.Count)
                                    {
                                        text1 = tproject_0.ControlRules[int_0];
                                        if (!string.IsNullOrEmpty(text1))
                                        {
                                            text1 = text1.Trim();
                                            if (text1.StartsWith("RULE", StringComparison.InvariantCultureIgnoreCase))
                                            {
                                                break;
                                            }
                                        }

                                        list.Add(int_0);
                                        int_0++;
                                    }

                                    // Steps back one line so the outer increment lands on the next
                                    // RULE line and starts the next rule fresh. Resetting both
                                    // flags keeps a rule from being marked twice.
                                    int_0--;
                                    flag = false;
                                    flag2 = false;
                                }
                            }
                        }
                    }
                }

                int_0++;
            }

            // Indices were collected in ascending order. Removing from the end keeps the earlier
            // indices pointing at the same lines.
            int_0 = list.Count - 1;
            while (int_0 >= 0)
            {
                if (list[int_0] < tproject_0.ControlRules.Count)
                {
                    tproject_0.ControlRules.RemoveAt(list[int_0]);
                }

                int_0--;
            }
        }
    }
    
    internal void DrawTransect(TGIS_RendererAbstract tgis_RendererAbstract_0, TGIS_Shape tgis_Shape_1, PCSWMM.TTransect ttransect_0)
    {
        // An exception is written to the console and the transect is skipped, so the rest of the
        // map still renders.
        try
        {
            if (tgis_RendererAbstract_0 != null && tgis_Shape_1 != null && ttransect_0 != null)
            {
                // Nothing is drawn when the shape yields no middle points.
                if (ShapeArrowRenderer.GetInstance().TryGetMiddlePoints(tgis_Shape_1, out TGIS_Point tgis_Point_, out TGIS_Point tgis_Point_2))
                {
                    this.DrawTransectMarkers(tgis_RendererAbstract_0, tgis_Point_, tgis_Point_2, ttransect_0);
                }
            }
        }
        catch (Exception exception)
        {
            Console.Write(exception.ToString());
        }
    }
    
    /// <summary>
    /// Draws the cross-section across the shape, centred on tgis_Point_4. It draws two line
    /// segments, a filled dot at each bank station, and, when this is the only highlighted
    /// transect, a ring around the whole line.
    /// </summary>
    private void DrawTransectMarkers(TGIS_RendererAbstract tgis_RendererAbstract_0, TGIS_Point tgis_Point_3, TGIS_Point tgis_Point_4, PCSWMM.TTransect ttransect_0)
    {
        int i;
        bool eventOccured = false;

        if (this.highlightedTransects.ContainsKey(ttransect_0.ID))
        {
            tgis_RendererAbstract_0.CanvasPen.Color = TGIS_Color.Red;
            tgis_RendererAbstract_0.CanvasPen.Width = 2;

            eventOccured = true;
        }
        else
        {
            tgis_RendererAbstract_0.CanvasPen.Color = ConversionExtensions.ToTatukColor(this.GetEditStateInfo().HeadColor);
            tgis_RendererAbstract_0.CanvasPen.Width = 1;
        }

        tgis_RendererAbstract_0.CanvasPen.Style = TGIS_PenStyle.Solid;
        tgis_RendererAbstract_0.CanvasBrush.Color = TGIS_Color.Red;
        tgis_RendererAbstract_0.CanvasBrush.Style = TGIS_BrushStyle.Solid;
        
        // The dot radius is twice the pen width: 2 px normally, 4 px when highlighted.
        var tempInt = tgis_RendererAbstract_0.CanvasPen.Width * 2;

        var list = new List<double>();
        list.AddRange(ttransect_0.Xdata);

        var flag = false;
        var flag2 = false;
        var flag3 = flag;
        var num3 = 0;
        var num4 = 0;
        var num5 = num3;

        var num2 = Convert.ToDouble(ttransect_0.Data[3]);
        if (num2 == 0.0)
        {
            num5 = 0;
            flag3 = false;
        }
        else
        {
            for (i = 0; i < list.Count; i++)
            {
                if (list[i] == num2)
                {
                    num5 = i;
                    flag3 = true;
                    break;
                }
            }

            if (i >= list.Count)
            {
                return;
            }
        }

        // Same rule as the left station, except that 0 falls back to the last station.
        var num6 = Convert.ToDouble(ttransect_0.Data[4]);
        if (num6 == 0.0)
        {
            num4 = list.Count - 1;
            flag2 = false;
        }
        else
        {
            for (i = 0; i < list.Count; i++)
            {
                if (list[i] == num6)
                {
                    num4 = i;
                    flag2 = true;
                    break;
                }
            }

            if (i >= list.Count)
            {
                return;
            }
        }

        // A missing, unparsable, zero or negative factor becomes 1. The stations are scaled before
        // any distance is taken.
        var num7 = AppHelpers.ParseDoubleOrZero(ttransect_0.Data[5]);
        if (num7 <= 0.0)
        {
            num7 = 1.0;
        }

        if (num7 != 1.0)
        {
            for (i = 0; i < list.Count; i++)
            {
                list[i] *= num7;
            }
        }

        var num8 = list[num4];
        num2 = list[num5];

        // These are the span between the two stations and its midpoint, rounded to 6 places. For
        // example, stations 0..100 with left 20 and right 80 give a span of 60 and a midpoint of
        // 50. The segments then run 50 either way from tgis_Point_4, and the dots sit 30 from it.
        var num9 = Math.Round(num8 - num2, 6);
        var num10 = Math.Round(num2 + (num9 / 2.0), 6);

        var num11 = this.GetBearing(tgis_Point_3, tgis_Point_4);
        var point = this.GisViewer.MapToScreen(tgis_Point_4);
        var point2 = this.GisViewer.MapToScreen(this.ComputeDestinationPoint(tgis_Point_4, num11, num10 - list[0], true, false));

        ViewerExtensions.DrawCanvasLine(tgis_RendererAbstract_0, point2, point);

        var tempPoint1 = point2;
        point2 = this.GisViewer.MapToScreen(this.ComputeDestinationPoint(tgis_Point_4, num11, list[list.Count - 1] - num10, false, false));
        ViewerExtensions.DrawCanvasLine(tgis_RendererAbstract_0, point2, point);

        var tempPoint2 = point2;

        // Pen off so the dots are filled with the red brush and drawn without an outline.
        tgis_RendererAbstract_0.CanvasPen.Style = TGIS_PenStyle.Clear;
        if (flag3)
        {
            point2 = this.GisViewer.MapToScreen(this.ComputeDestinationPoint(tgis_Point_4, num11, num10 - num2, true, false));
            tgis_RendererAbstract_0.CanvasDrawEllipse(point2.X - tempInt, point2.Y - tempInt, tempInt + tempInt, tempInt + tempInt);
        }

        if (flag2)
        {
            point2 = this.GisViewer.MapToScreen(this.ComputeDestinationPoint(tgis_Point_4, num11, num8 - num10, false, false));
            tgis_RendererAbstract_0.CanvasDrawEllipse(point2.X - tempInt, point2.Y - tempInt, tempInt + tempInt, tempInt + tempInt);
        }

        // The ring is drawn only when exactly one transect is highlighted. Its radius is half the
        // on-screen line length plus 6 px, so ends 100 px apart give a radius of 56.
        if (eventOccured && (this.highlightedTransects.Count == 1))
        {
            var point4 = new Point((tempPoint2.X + tempPoint1.X) / 2, (tempPoint2.Y + tempPoint1.Y) / 2);
            double num14 = tempPoint2.X - tempPoint1.X;
            double num15 = tempPoint2.Y - tempPoint1.Y;

            var num16 = (int)((Math.Sqrt((num14 * num14) + (num15 * num15)) / 2.0) + 6.0);

            tgis_RendererAbstract_0.CanvasBrush.Style = TGIS_BrushStyle.Clear;
            tgis_RendererAbstract_0.CanvasPen.Color = TGIS_Color.Red;
            tgis_RendererAbstract_0.CanvasPen.Style = TGIS_PenStyle.Solid;
            tgis_RendererAbstract_0.CanvasDrawEllipse(point4.X - num16, point4.Y - num16, num16 + num16, num16 + num16);
        }
    }
    
    /// <summary>
    /// Passes the edit state's Visible flag through to the static overload.
    /// </summary>
    internal double GetBearing(TGIS_Point tgis_Point_3, TGIS_Point tgis_Point_4)
    {
        var num = MapControl.GetBearing(tgis_Point_3, tgis_Point_4, this.GetEditStateInfo().Visible);

        return num;
    }
}

using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.Serialization.Formatters.Binary;
using PCSWMM.Utility;
using TatukGIS.NDK;

/// <summary>
/// Splits one multi-part polygon into separate shapes, or merges several selected polygons into one
/// shape, keeping each ring's holes under it.
/// </summary>
internal class PolygonEditor
{
    internal static void SplitOrMergeSelection()
    {
        FormMain formMain = AppContext.MainForm;
        TGIS_LayerVector tgis_LayerVector = formMain.GetCurrentLayer() as TGIS_LayerVector;
        if (tgis_LayerVector != null)
        {
            TGIS_Shape tgis_Shape;
            // One scratch polygon is reused for every shape added; WriteTo resets it before each
            // write from a root ring.
            TGIS_Shape tgis_Shape2 = new TGIS_ShapePolygon();
            List<long> list = AppHelpers.GetSelectedShapeIds(tgis_LayerVector);
            // With exactly one shape selected the split path runs; a single-ring shape falls
            // through and nothing changes.
            if (list.Count == 1)
            {
                TGIS_Shape tgis_Shape3 = tgis_LayerVector.GetShape(list[0]);
                tgis_Shape3 = tgis_Shape3.MakeEditable();
                List<PolygonRing> list2 = ShapeExtensions.SplitIntoRings(tgis_Shape3);
                if (list2 != null && list2.Count > 1)
                {
                    string text = ShapeExtensions.GetName(tgis_Shape3);
                    int num = 0;
                    foreach (PolygonRing ring in list2)
                    {
                        ring.WriteTo(tgis_Shape2, false);
                        num++;
                        // The source shape's Name is overwritten per part so CopyFields carries
                        // the suffixed name, e.g. "Pond" gives "Pond_1", "Pond_2".
                        tgis_Shape3.SetField("Name", text + "_" + num);
                        tgis_Shape2.CopyFields(tgis_Shape3);
                        tgis_Shape = tgis_LayerVector.AddShape(tgis_Shape2);
                        formMain.gclass27_0.method_13(tgis_Shape, false, null, null);
                    }
                    // Restores the original name before the source shape is deleted.
                    tgis_Shape3.SetField("Name", text);
                    // The source is deleted only after all parts are added, so a failure part-way
                    // leaves the original in place.
                    formMain.DeleteNodesAndLinks(tgis_LayerVector, list, null);
                    return;
                }
            }
            else if (list.Count > 1)
            {
                PolygonRing merged = null;
                // Holds each shape's ring list; only element zero of the first shape becomes the
                // root.
                List<PolygonRing>[] array = new List<PolygonRing>[list.Count];
                for (int i = 0; i < list.Count; i++)
                {
                    tgis_Shape = tgis_LayerVector.GetShape(list[i]);
                    tgis_Shape = tgis_Shape.MakeEditable();
                    array[i] = ShapeExtensions.SplitIntoRings(tgis_Shape);
                    if (array[i] == null || array[i].Count == 0)
                    {
                        continue;
                    }
                    if (merged == null)
                    {
                        // The first ring of the first selected shape becomes the root and every
                        // other ring, from any shape, hangs under it, so one shape is written with
                        // all rings as parts.
                        merged = array[i][0];
                        for (int j = 1; j < array[i].Count; j++)
                        {
                            merged.AddChild(array[i][j]);
                        }
                    }
                    else
                    {
                        for (int j = 0; j < array[i].Count; j++)
                        {
                            merged.AddChild(array[i][j]);
                        }
                    }
                }
                if (merged == null)
                {
                    return;
                }
                // Attributes of the merged shape come from the first selected shape.
                TGIS_Shape tgis_Shape4 = tgis_LayerVector.GetShape(list[0]);
                tgis_Shape4 = tgis_Shape4.MakeEditable();
                merged.WriteTo(tgis_Shape2, false);
                tgis_Shape2.CopyFields(tgis_Shape4);
                // The selection is deleted before the merged shape is added, unlike the split path
                // which adds first.
                formMain.DeleteNodesAndLinks(tgis_LayerVector, list, null);
                tgis_Shape = tgis_LayerVector.AddShape(tgis_Shape2);
                formMain.gclass27_0.method_13(tgis_Shape, false, null, null);
            }
        }
    }

    /// <summary>
    /// Writes the rings as one polygon with the first ring as root and the rest as its children;
    /// does nothing for non-polygon shapes, a null list or an empty list.
    /// </summary>
    internal static void WriteRingsToShape(TGIS_Shape tgis_Shape_0, List<PolygonRing> list_0)
    {
        if (tgis_Shape_0 is TGIS_ShapePolygon)
        {
            PolygonRing root = null;
            if (list_0 != null)
            {
                foreach (PolygonRing ring in list_0)
                {
                    if (root == null)
                    {
                        root = ring;
                    }
                    else
                    {
                        root.AddChild(ring);
                    }
                }
                if (root != null)
                {
                    root.WriteTo(tgis_Shape_0, false);
                }
            }
        }
    }

    /// <summary>
    /// Builds a ring tree from a polygon's parts using topology part status; the out flag is set
    /// when any part reports status -1. Returns null for non-polygons or shapes with no parts.
    /// </summary>
    internal static List<PolygonRing> BuildRings(TGIS_Shape tgis_Shape_0, out bool bool_0)
    {
        bool_0 = false;
        int numParts = tgis_Shape_0.GetNumParts();
        TGIS_ShapePolygon tgis_ShapePolygon = tgis_Shape_0 as TGIS_ShapePolygon;
        if (tgis_ShapePolygon != null)
        {
            if (numParts > 1)
            {
                int parent;
                List<TGIS_Point>[] array = AppHelpers.GetShapeParts(tgis_Shape_0);
                PolygonRing[] array2 = new PolygonRing[array.Length];
                int[] array3 = new int[array.Length];
                TGIS_Topology tgis_Topology = new TGIS_Topology();
                for (int i = 0; i < array.Length; i++)
                {
                    parent = 0;
                    // PartStatus gives the status and the index of the enclosing part;
                    // out-of-range parents leave the ring at top level.
                    int num2 = tgis_Topology.PartStatus(tgis_ShapePolygon, i, ref parent);
                    array2[i] = new PolygonRing(array[i], num2);
                    if (array2[i].IsMarked())
                    {
                        bool_0 = true;
                    }
                    array3[i] = parent;
                    // Resets only the local variable; the stored parent index in array3 is
                    // unchanged.
                    if (parent >= 0 && parent < array2.Length && array2[parent] == null)
                    {
                        parent = 0;
                    }
                }
                // Parents are linked in a second pass so every ring already exists when AddChild
                // runs.
                for (int j = 0; j < array.Length; j++)
                {
                    parent = array3[j];
                    if (parent >= 0 && parent < array2.Length)
                    {
                        array2[parent].AddChild(array2[j]);
                    }
                }
                // Rings without a parent are the top-level results; their children travel with
                // them.
                List<PolygonRing> list = new List<PolygonRing>();
                for (int k = 0; k < array2.Length; k++)
                {
                    if (array2[k].Parent() == null)
                    {
                        list.Add(array2[k]);
                    }
                }
                return list;
            }
            if (numParts == 1)
            {
                List<PolygonRing> list2 = new List<PolygonRing>();
                List<TGIS_Point>[] array4 = AppHelpers.GetShapeParts(tgis_Shape_0);
                // A single-part polygon gets status 0, so it never counts as marked.
                list2.Add(new PolygonRing(array4[0], 0));
                return list2;
            }
        }
        return null;
    }
}

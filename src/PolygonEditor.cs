/*
 * Splits one selected multi-ring polygon into separate shapes, or merges several selected shapes
 * into one polygon, with PolygonRing trees as the go-between. Shapes become rings through
 * ShapeExtensions.SplitIntoRings or BuildRings, which nests parts by the parent index
 * TGIS_Topology reports, and rings go back into shapes through PolygonRing.WriteTo.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.Serialization.Formatters.Binary;
using PCSWMM.Utility;
using TatukGIS.NDK;

internal class PolygonEditor
{
    /// <summary>
    /// Acts only on a vector current layer: one selected shape with several rings is split, two or
    /// more selected shapes are merged, and other cases change nothing.
    /// </summary>
    internal static void SplitOrMergeSelection()
    {
        FormMain formMain = AppContext.MainForm;
        TGIS_LayerVector layer = formMain.GetCurrentLayer() as TGIS_LayerVector;
        if (layer != null)
        {
            TGIS_Shape addedShape;
            // Reused for each shape added; WriteTo resets it whenever the ring written has no
            // parent.
            TGIS_Shape scratchPolygon = new TGIS_ShapePolygon();
            List<long> list = AppHelpers.GetSelectedShapeIds(layer);
            if (list.Count == 1)
            {
                TGIS_Shape sourceShape = layer.GetShape(list[0]);
                sourceShape = sourceShape.MakeEditable();
                List<PolygonRing> rings = ShapeExtensions.SplitIntoRings(sourceShape);
                if (rings != null && rings.Count > 1)
                {
                    string originalName = ShapeExtensions.GetName(sourceShape);
                    int partNumber = 0;
                    foreach (PolygonRing ring in rings)
                    {
                        ring.WriteTo(scratchPolygon, false);
                        partNumber++;
                        // The source's Name is set to the numbered name just before CopyFields so
                        // each part gets it, e.g. original "S1" with three rings gives "S1_1",
                        // "S1_2" and "S1_3".
                        sourceShape.SetField("Name", originalName + "_" + partNumber);
                        scratchPolygon.CopyFields(sourceShape);
                        addedShape = layer.AddShape(scratchPolygon);
                        formMain.gclass27_0.method_13(addedShape, false, null, null);
                    }
                    sourceShape.SetField("Name", originalName);
                    formMain.DeleteNodesAndLinks(layer, list, null);
                    return;
                }
            }
            else if (list.Count > 1)
            {
                PolygonRing merged = null;
                // The first shape yielding rings gives the root; all other rings, from it and from
                // later shapes, become direct children of that root.
                List<PolygonRing>[] ringLists = new List<PolygonRing>[list.Count];
                for (int i = 0; i < list.Count; i++)
                {
                    addedShape = layer.GetShape(list[i]);
                    addedShape = addedShape.MakeEditable();
                    ringLists[i] = ShapeExtensions.SplitIntoRings(addedShape);
                    // If no shape yields rings, merged stays null and nothing is deleted.
                    if (ringLists[i] == null || ringLists[i].Count == 0)
                    {
                        continue;
                    }
                    if (merged == null)
                    {
                        merged = ringLists[i][0];
                        for (int j = 1; j < ringLists[i].Count; j++)
                        {
                            merged.AddChild(ringLists[i][j]);
                        }
                    }
                    else
                    {
                        for (int j = 0; j < ringLists[i].Count; j++)
                        {
                            merged.AddChild(ringLists[i][j]);
                        }
                    }
                }
                if (merged == null)
                {
                    return;
                }
                TGIS_Shape firstShape = layer.GetShape(list[0]);
                firstShape = firstShape.MakeEditable();
                merged.WriteTo(scratchPolygon, false);
                // Attributes come from the first selected shape and are copied before the
                // selection is passed to DeleteNodesAndLinks, then the merged polygon is added.
                scratchPolygon.CopyFields(firstShape);
                formMain.DeleteNodesAndLinks(layer, list, null);
                addedShape = layer.AddShape(scratchPolygon);
                formMain.gclass27_0.method_13(addedShape, false, null, null);
            }
        }
    }

    /// <summary>
    /// The first ring is root and each later ring becomes its direct child, which sets their
    /// Parent; non-polygons and null or empty lists leave the shape unchanged.
    /// </summary>
    internal static void WriteRingsToShape(TGIS_Shape shape, List<PolygonRing> rings)
    {
        if (shape is TGIS_ShapePolygon)
        {
            PolygonRing root = null;
            if (rings != null)
            {
                foreach (PolygonRing ring in rings)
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
                    root.WriteTo(shape, false);
                }
            }
        }
    }

    /// <summary>
    /// Returns the top-level rings of a polygon, with each part nested under the ring
    /// TGIS_Topology.PartStatus names as its parent; a single-part polygon gives one ring with
    /// status 0, and a non-polygon or part-less shape gives null. hasMarkedPart reports whether any
    /// part got status -1.
    /// </summary>
    internal static List<PolygonRing> BuildRings(TGIS_Shape shape, out bool hasMarkedPart)
    {
        hasMarkedPart = false;
        int numParts = shape.GetNumParts();
        TGIS_ShapePolygon polygon = shape as TGIS_ShapePolygon;
        if (polygon != null)
        {
            if (numParts > 1)
            {
                int parent;
                List<TGIS_Point>[] parts = AppHelpers.GetShapeParts(shape);
                PolygonRing[] rings = new PolygonRing[parts.Length];
                int[] parentIndexes = new int[parts.Length];
                TGIS_Topology topology = new TGIS_Topology();
                for (int i = 0; i < parts.Length; i++)
                {
                    parent = 0;
                    int status = topology.PartStatus(polygon, i, ref parent);
                    rings[i] = new PolygonRing(parts[i], status);
                    if (rings[i].IsMarked())
                    {
                        hasMarkedPart = true;
                    }
                    parentIndexes[i] = parent;
                    // Resets only the local variable; the stored parent index in parentIndexes is
                    // unchanged.
                    if (parent >= 0 && parent < rings.Length && rings[parent] == null)
                    {
                        parent = 0;
                    }
                }
                // Parent links are made in a second pass so every ring exists first; a parent
                // index outside 0..parts.Length-1 leaves the ring at top level. Example: two parts
                // where part 1 reports parent 0 and part 0 reports an out-of-range index give one
                // top ring holding part 1 as child.
                for (int j = 0; j < parts.Length; j++)
                {
                    parent = parentIndexes[j];
                    if (parent >= 0 && parent < rings.Length)
                    {
                        rings[parent].AddChild(rings[j]);
                    }
                }
                List<PolygonRing> topRings = new List<PolygonRing>();
                for (int k = 0; k < rings.Length; k++)
                {
                    if (rings[k].Parent() == null)
                    {
                        topRings.Add(rings[k]);
                    }
                }
                return topRings;
            }
            if (numParts == 1)
            {
                List<PolygonRing> singleRing = new List<PolygonRing>();
                List<TGIS_Point>[] singleParts = AppHelpers.GetShapeParts(shape);
                singleRing.Add(new PolygonRing(singleParts[0], 0));
                return singleRing;
            }
        }
        return null;
    }
}

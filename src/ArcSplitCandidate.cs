/*
 * Removes a mesh cell by handing its area to neighbouring shapes, guided by merge scores and a
 * cutting arc. TryMergeCell loads two neighbours and does one of two things. Either one neighbour
 * absorbs the whole cell, or an arc built from the shape produced by merging the two neighbours
 * cuts the cell, and the pieces go to the neighbours. EvaluateCandidate scores each pairing of a
 * source with a possible partner, and PickBestCandidate chooses among them. Neighbours are changed
 * in place with CopyGeometry before the cell is deleted, and every false result leaves the cell in
 * the mesh.
 */
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using TatukGIS.NDK;

/// <summary>
/// Holds one pairing of a source shape with a partner: whether they merge, the merge score, their
/// union, and the two flags that PickBestCandidate uses to rank the pairing.
/// </summary>
internal class ArcSplitCandidate
{
    private TatukGIS.NDK.TGIS_Shape source;
    private TatukGIS.NDK.TGIS_Shape partner;
    private bool canMerge;
    private double score;
    /// <summary>
    /// True only when the union is not cut by the arc and the source is below 80 % of the partner's
    /// area.
    /// </summary>
    private bool isSingleArc;
    /// <summary>
    /// Stays true unless a union was built and the arc does not cut it, so a pairing that cannot
    /// merge is left out of the fallback choice.
    /// </summary>
    private bool isMultiArc;
    private TatukGIS.NDK.TGIS_Shape merged;

    internal TatukGIS.NDK.TGIS_Shape Source
    {
        get { return source; }
        private set { source = value; }
    }

    internal TatukGIS.NDK.TGIS_Shape Partner
    {
        get { return partner; }
        private set { partner = value; }
    }

    internal double Score
    {
        get { return score; }
        private set { score = value; }
    }

    internal bool IsSingleArc
    {
        get { return isSingleArc; }
        private set { isSingleArc = value; }
    }

    internal bool IsMultiArc
    {
        get { return isMultiArc; }
        private set { isMultiArc = value; }
    }

    internal TatukGIS.NDK.TGIS_Shape Merged
    {
        get { return merged; }
        private set { merged = value; }
    }

    /// <summary>
    /// Starting as multi-arc means an unevaluated or unmergeable pairing cannot win either pass of
    /// PickBestCandidate.
    /// </summary>
    private ArcSplitCandidate(TatukGIS.NDK.TGIS_Shape shape)
    {
        Source = shape;
        IsSingleArc = false;
        IsMultiArc = true;
    }

    /// <summary>
    /// Compares against 80 % of the reference area: a reference of 100 with a candidate of 79 gives
    /// true, and 80 gives false. Either shape being null gives false.
    /// </summary>
    internal static bool IsMuchSmaller(TatukGIS.NDK.TGIS_Shape reference, TatukGIS.NDK.TGIS_Shape candidate)
    {
        if (reference is object && candidate is object)
        {
            double referenceArea = reference.Area();
            if (candidate.Area() < referenceArea * 0.8d)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        return false;
    }

    /// <summary>
    /// Reads only the first two entries of neighbourIds. The cell's uid is kept so the cell can be
    /// deleted after the neighbours take over its area.
    /// </summary>
    internal static bool TryMergeCell(TatukGIS.NDK.TGIS_ShapeArc arc, PCSWMM.Scripts.Py2DCreateMesh mesh, TatukGIS.NDK.TGIS_Shape cell, System.Collections.Generic.List<long> neighbourIds, FormDebug formDebug)
    {
        ArcSplitCandidate candidate = null;
        TatukGIS.NDK.TGIS_Shape firstNeighbour = null;
        TatukGIS.NDK.TGIS_Shape secondNeighbour = null;
        TatukGIS.NDK.TGIS_Shape mergedNeighbours;
        TatukGIS.NDK.TGIS_Shape firstPart;
        TatukGIS.NDK.TGIS_Shape secondPart = null;
        System.Collections.ArrayList parts;
        TatukGIS.NDK.TGIS_ShapeArc splitArc;
        TatukGIS.NDK.TGIS_Point anchor = new TatukGIS.NDK.TGIS_Point();
        long uid = cell.Uid;
        firstNeighbour = mesh.lyr2D.GetShape(neighbourIds[0]);
        firstNeighbour = firstNeighbour.MakeEditable();
        secondNeighbour = mesh.lyr2D.GetShape(neighbourIds[1]);
        secondNeighbour = secondNeighbour.MakeEditable();
        // Neighbours that cannot merge give no line to cut with, so the whole cell is offered to
        // each of them, and the best-scoring neighbour absorbs it.
        if (!ShapeExtensions.TryMergeShapes(firstNeighbour, secondNeighbour, out mergedNeighbours, out var mergeScore, false))
        {
            candidate = PickBestCandidate(arc, cell, firstNeighbour, secondNeighbour);
            if (candidate is object && candidate.Merged is object)
            {
                candidate.Partner.CopyGeometry(candidate.Merged);
                mesh.DeleteCell(uid);
                return true;
            }

            return false;
        }

        if (!ArcSplitCandidate.TryBuildArc(mergedNeighbours, cell, out splitArc, out anchor))
        {
            return false;
        }

        parts = (System.Collections.ArrayList)(object)AppHelpers.SharedTopology().SplitByArc(cell, splitArc, true);
        if (parts is null)
        {
            return false;
        }

        // Any count other than two is drawn for debugging. A single part means the cell was not
        // divided, and more than two parts are rejected.
        if (parts.Count != 2)
        {
            if (formDebug is object)
            {
                formDebug.AddLine(splitArc);
            }

            if (parts.Count != 1)
            {
                return false;
            }

            firstPart = (TatukGIS.NDK.TGIS_Shape)parts[0];
            // The undivided cell is offered to the second neighbour first, then to the first.
            if (ArcSplitCandidate.TryAbsorbIntoNeighbour(arc, firstPart, secondNeighbour, splitArc, formDebug))
            {
                mesh.DeleteCell(uid);
                return true;
            }

            if (!ArcSplitCandidate.TryAbsorbIntoNeighbour(arc, firstPart, firstNeighbour, splitArc, formDebug))
            {
                return false;
            }

            mesh.DeleteCell(uid);
            return true;
        }
        else
        {
            firstPart = (TatukGIS.NDK.TGIS_Shape)parts[0];
            secondPart = (TatukGIS.NDK.TGIS_Shape)parts[1];
            // Scores each piece against the first neighbour. The chosen piece goes to the first
            // neighbour and the other piece to the second.
            candidate = PickBestCandidate(arc, firstNeighbour, firstPart, secondPart);
            if (candidate is null || !candidate.ApplySplit(firstNeighbour, secondNeighbour, firstPart, secondPart, formDebug))
            {
                return false;
            }

            mesh.DeleteCell(uid);
            return true;
        }
    }

    /// <summary>
    /// Both unions are computed before either neighbour changes, so a failed union leaves both as
    /// they were. If Partner is firstPart, each neighbour gains the part of the same rank; if
    /// Partner is secondPart, the pairs swap; any other Partner gives false.
    /// </summary>
    private bool ApplySplit(TatukGIS.NDK.TGIS_Shape firstNeighbour, TatukGIS.NDK.TGIS_Shape secondNeighbour, TatukGIS.NDK.TGIS_Shape firstPart, TatukGIS.NDK.TGIS_Shape secondPart, FormDebug formDebug)
    {
        if (Partner == firstPart)
        {
            firstPart = firstNeighbour.Union(firstPart, true);
            secondPart = secondNeighbour.Union(secondPart, true);
            if (firstPart is null || secondPart is null)
            {
                return false;
            }

            firstNeighbour.CopyGeometry(firstPart);
            secondNeighbour.CopyGeometry(secondPart);
            if (formDebug is object)
            {
                formDebug.AddColoredShape(firstPart, Color.Pink);
                formDebug.AddColoredShape(secondPart, Color.Navy);
            }

            return true;
        }
        else
        {
            if (Partner != secondPart)
            {
                return false;
            }

            firstPart = secondNeighbour.Union(firstPart, true);
            secondPart = firstNeighbour.Union(secondPart, true);
            if (firstPart is null || secondPart is null)
            {
                return false;
            }

            secondNeighbour.CopyGeometry(firstPart);
            firstNeighbour.CopyGeometry(secondPart);
            if (formDebug is object)
            {
                formDebug.AddColoredShape(firstPart, Color.Pink);
                formDebug.AddColoredShape(secondPart, Color.Navy);
                formDebug.Refresh();
            }

            return true;
        }
    }

    /// <summary>
    /// Hands the piece to neighbour when the two merge and their union is not cut by the original
    /// arc. Cutting the union with splitArc must then give one part, or two parts whose smaller
    /// area is under 1E-06. Parts of 5E-07 and 40 pass, while parts of 2E-06 and 40 fail. neighbour
    /// changes only on success.
    /// </summary>
    private static bool TryAbsorbIntoNeighbour(TatukGIS.NDK.TGIS_ShapeArc arc, TatukGIS.NDK.TGIS_Shape piece, TatukGIS.NDK.TGIS_Shape neighbour, TatukGIS.NDK.TGIS_ShapeArc splitArc, FormDebug formDebug)
    {
        TatukGIS.NDK.TGIS_Shape part = null;
        TatukGIS.NDK.TGIS_Shape mergedShape;
        double mergeScore = 0.0d;
        if (ShapeExtensions.TryMergeShapes(piece, neighbour, out mergedShape, out mergeScore, false))
        {
            piece = neighbour.Union(piece, true);
            if (piece is null)
            {
                return false;
            }

            if (!ArcSplitCandidate.IsNotSplitByArc(arc, piece))
            {
                return false;
            }

            System.Collections.ArrayList parts = (System.Collections.ArrayList)(object)AppHelpers.SharedTopology().SplitByArc(piece, splitArc, true);
            if (parts is object)
            {
                if (parts.Count == 1)
                {
                    neighbour.CopyGeometry(piece);
                    if (formDebug is object)
                    {
                        formDebug.AddColoredShape(piece, Color.Pink);
                    }

                    return true;
                }
                else if (parts.Count == 2)
                {
                    part = (TatukGIS.NDK.TGIS_Shape)parts[0];
                    double smallerArea = part.Area();
                    if (formDebug is object)
                    {
                        formDebug.AddColoredShape(part, Color.Green);
                    }

                    part = (TatukGIS.NDK.TGIS_Shape)parts[1];
                    double otherArea = part.Area();
                    if (formDebug is object)
                    {
                        formDebug.AddColoredShape(part, Color.Blue);
                        formDebug.AddColoredShape(splitArc, Color.Red);
                    }

                    if (smallerArea > otherArea)
                    {
                        smallerArea = otherArea;
                    }

                    if (smallerArea < 1E-06d)
                    {
                        neighbour.CopyGeometry(piece);
                        return true;
                    }
                }
            }
        }

        return false;
    }

    private void BuildMerged()
    {
        Merged = Partner?.Union(Source, true);
    }

    /// <summary>
    /// Builds a cutting arc from the first part of line. The end nearer the cell's centroid is
    /// pushed outward along its end segment by the cell's reach, and anchor gets that end's
    /// original position. With an anchor of (0,0), a next point of (3,4) and a reach of 10, the
    /// segment length is 5, the offset is (6,8) and the new end is (-6,-8).
    /// </summary>
    internal static bool TryBuildArc(TatukGIS.NDK.TGIS_Shape line, TatukGIS.NDK.TGIS_Shape cell, out TatukGIS.NDK.TGIS_ShapeArc arc, out TatukGIS.NDK.TGIS_Point anchor)
    {
        TatukGIS.NDK.TGIS_Point extendedPoint = new TatukGIS.NDK.TGIS_Point();
        TatukGIS.NDK.TGIS_Point centroid;
        double reach;
        bool atEnd = false;
        List<TatukGIS.NDK.TGIS_Point> list = new List<TatukGIS.NDK.TGIS_Point>();
        arc = null;
        anchor = new TatukGIS.NDK.TGIS_Point();
        if (line is null)
        {
            return false;
        }

        int numPoints = line.GetNumPoints();
        if (numPoints < 2)
        {
            return false;
        }

        for (int i = 0, loopTo = numPoints - 1; i <= loopTo; i++)
            list.Add(line.GetPoint(0, i));
        TatukGIS.NDK.TGIS_Point startPoint = list[0];
        TatukGIS.NDK.TGIS_Point endPoint = list[numPoints - 1];
        // Drops trailing points that repeat the start point, as a closed ring would, but never
        // goes below two points.
        while (numPoints > 2 && TatukGIS.NDK.TGIS_Utils.GisPoint2Point(startPoint, endPoint) < 1E-07d)
        {
            list.RemoveAt(numPoints - 1);
            numPoints -= 1;
            endPoint = list[numPoints - 1];
        }

        ArcSplitCandidate.GetCentroidAndReach(cell, out centroid, out reach);
        double startDistance = TatukGIS.NDK.TGIS_Utils.GisPoint2Point(centroid, startPoint);
        double endDistance = TatukGIS.NDK.TGIS_Utils.GisPoint2Point(centroid, endPoint);
        if (startDistance <= endDistance)
        {
            anchor = startPoint;
            endPoint = list[1];
        }
        else
        {
            anchor = endPoint;
            startPoint = endPoint;
            endPoint = list[numPoints - 2];
            atEnd = true;
        }

        double segmentLength = TatukGIS.NDK.TGIS_Utils.GisPoint2Point(startPoint, endPoint);
        if (segmentLength == 0.0d)
        {
            return false;
        }

        // Scaling the unit direction from the anchor towards its neighbour by reach, then
        // subtracting it, moves the point away from the rest of the line.
        double offsetY = (endPoint.Y - startPoint.Y) * reach / segmentLength;
        double offsetX = (endPoint.X - startPoint.X) * reach / segmentLength;
        extendedPoint.Y = startPoint.Y - offsetY;
        extendedPoint.X = startPoint.X - offsetX;
        if (!atEnd)
        {
            list[0] = extendedPoint;
        }
        else
        {
            list[numPoints - 1] = extendedPoint;
        }

        arc = new TatukGIS.NDK.TGIS_ShapeArc();
        arc.Reset();
        arc.Lock(TatukGIS.NDK.TGIS_Lock.Projection);
        arc.AddPart();
        for (int j = 0, loopTo1 = list.Count - 1; j <= loopTo1; j++)
            arc.AddPoint(list[j]);
        arc.Unlock();
        return true;
    }

    /// <summary>
    /// Reach is twice the diagonal of the shape's extent. A 30 by 40 extent has a diagonal of 50
    /// and a reach of 100, so an end that lies inside the extent is moved outside it.
    /// </summary>
    private static void GetCentroidAndReach(TatukGIS.NDK.TGIS_Shape shape, out TatukGIS.NDK.TGIS_Point centroid, out double reach)
    {
        centroid = shape.Centroid();
        TatukGIS.NDK.TGIS_Point lowerRight = new TatukGIS.NDK.TGIS_Point(shape.Extent.XMax, shape.Extent.YMin);
        TatukGIS.NDK.TGIS_Point upperLeft = new TatukGIS.NDK.TGIS_Point(shape.Extent.XMin, shape.Extent.YMax);
        reach = TatukGIS.NDK.TGIS_Utils.GisPoint2Point(lowerRight, upperLeft) * 2.0d;
    }

    /// <summary>
    /// Gives false only when the cut yields more than one part; null inputs and a null split result
    /// count as not cut.
    /// </summary>
    internal static bool IsNotSplitByArc(TatukGIS.NDK.TGIS_ShapeArc arc, TatukGIS.NDK.TGIS_Shape shape)
    {
        if (arc is object && shape is object)
        {
            System.Collections.ArrayList parts = (System.Collections.ArrayList)(object)AppHelpers.SharedTopology().SplitByArc(shape, arc, true);
            if (parts is object && parts.Count > 1)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// The first pass keeps the highest positive score among IsSingleArc candidates, and earlier
    /// candidates win ties. With no winner and exactly two candidates, a second pass takes those
    /// that are not IsMultiArc: their union is uncut, but the source is not much smaller than the
    /// partner. If no score is above zero, the result is null.
    /// </summary>
    internal static ArcSplitCandidate PickBestCandidate(TatukGIS.NDK.TGIS_ShapeArc arc, TatukGIS.NDK.TGIS_Shape source, params TatukGIS.NDK.TGIS_Shape[] partners)
    {
        double bestScore = 0.0d;
        ArcSplitCandidate best = null;
        ArcSplitCandidate[] candidates = ArcSplitCandidate.EvaluateCandidates(arc, source, partners);
        int first = 0;
        int last = candidates.Length - 1;
        for (int i = first; i <= last; i++)
        {
            if (candidates[i].IsSingleArc && candidates[i].Score > bestScore)
            {
                bestScore = candidates[i].Score;
                best = candidates[i];
            }
        }

        if (best is null && candidates.Length == 2)
        {
            ArcSplitCandidate item = candidates[0];
            ArcSplitCandidate other = candidates[1];
            if (!item.IsMultiArc && item.Score > bestScore)
            {
                bestScore = item.Score;
                best = item;
            }

            if (!other.IsMultiArc && other.Score > bestScore)
            {
                bestScore = other.Score;
                best = other;
            }
        }

        return best;
    }

    /// <summary>
    /// Builds one candidate per partner, in partner order, which decides ties in PickBestCandidate.
    /// </summary>
    private static ArcSplitCandidate[] EvaluateCandidates(TatukGIS.NDK.TGIS_ShapeArc arc, TatukGIS.NDK.TGIS_Shape source, TatukGIS.NDK.TGIS_Shape[] partners)
    {
        ArcSplitCandidate[] candidates = new ArcSplitCandidate[partners.Length];
        int first = 0;
        int last = candidates.Length - 1;
        for (int i = first; i <= last; i++)
            candidates[i] = ArcSplitCandidate.EvaluateCandidate(arc, source, partners[i]);
        return candidates;
    }

    /// <summary>
    /// Score is stored whether or not the merge succeeds. The flags change only when a union
    /// exists: IsMultiArc then reflects whether the arc cuts the union, and IsSingleArc also needs
    /// the area test to pass.
    /// </summary>
    private static ArcSplitCandidate EvaluateCandidate(TatukGIS.NDK.TGIS_ShapeArc arc, TatukGIS.NDK.TGIS_Shape source, TatukGIS.NDK.TGIS_Shape partner)
    {
        TatukGIS.NDK.TGIS_Shape mergedShape = null;
        double mergeScore;
        ArcSplitCandidate candidate = new ArcSplitCandidate(source);
        candidate.Partner = partner;
        candidate.canMerge = ShapeExtensions.TryMergeShapes(source, partner, out mergedShape, out mergeScore, false);
        candidate.Score = mergeScore;
        if (candidate.canMerge)
        {
            candidate.BuildMerged();
            if (candidate.Merged is object)
            {
                candidate.IsSingleArc = ArcSplitCandidate.IsNotSplitByArc(arc, candidate.Merged);
                candidate.IsMultiArc = !candidate.IsSingleArc;
                if (!ArcSplitCandidate.IsMuchSmaller(partner, source))
                {
                    candidate.IsSingleArc = false;
                }
            }
        }

        return candidate;
    }

    /// <summary>
    /// Checks the source against two thirds of the partner's area: with a partner of 90, a source
    /// of 59 gives true and 60 gives false.
    /// </summary>
    internal bool IsSmallerThanPartner()
    {
        TatukGIS.NDK.TGIS_Shape sourceShape = Source;
        TatukGIS.NDK.TGIS_Shape partnerShape = Partner;
        double sourceArea = sourceShape.Area();
        double partnerArea = partnerShape.Area();
        if (sourceArea >= partnerArea * 2.0d / 3.0d)
        {
            return false;
        }

        return true;
    }
}

/*
 * Holds a shape's uid and centroid, gathers statistics over FloatGrid cells under the shape, and
 * blends per-class vectors by each class's share of cells. ComputeStatistics fills the sums,
 * extremes, mean, value counts and no-data count. GetStatistic and BlendClassVectors read these
 * values, so ComputeStatistics runs first for each grid and layer.
 */
using System.Collections.Generic;
using System.Text;
using TatukGIS.NDK;

internal class ShapeMetrics
{
    internal long ShapeUid;

    internal TGIS_Point Centroid;

    private double sum;

    private double mean;

    private double minimum;

    private double maximum;

    private double weightedValue;

    private Dictionary<float, int> valueCounts;

    private int noDataCount;

    /// <summary>
    /// Each class's share of the cells, indexed by the class index, and filled by
    /// BlendClassVectors.
    /// </summary>
    internal double[] ClassWeights;

    internal ShapeMetrics(TGIS_Shape shape)
    {
        ShapeUid = shape.Uid;
        Centroid = shape.Centroid();
    }

    /// <summary>
    /// When the other metric is an arc, the arc's own measure is used so that it is shape-exact.
    /// Otherwise the distance is centroid to centroid, and a null metric gives -1.
    /// </summary>
    internal virtual double DistanceTo(ShapeMetrics other)
    {
        ArcShapeMetric arcMetric = other as ArcShapeMetric;
        if (arcMetric != null)
        {
            return arcMetric.DistanceTo(this);
        }
        if (other != null)
        {
            return TGIS_Utils.GisPoint2Point(Centroid, other.Centroid);
        }
        return -1.0;
    }

    /// <summary>
    /// Codes 0 to 4 select sum, maximum, minimum, weighted value and mean. Any other code appends a
    /// message and returns 0.
    /// </summary>
    internal double GetStatistic(int calculationType, StringBuilder errors)
    {
        double result = 0.0;
        switch (calculationType)
        {
            case 0:
                result = sum;
                break;
            case 1:
                result = maximum;
                break;
            case 2:
                result = minimum;
                break;
            case 3:
                result = weightedValue;
                break;
            case 4:
                result = mean;
                break;
            default:
                errors.Append(Localizer2.GetLocalizedString("6462") + calculationType.ToString());
                break;
        }
        return result;
    }

    internal void ComputeStatistics(FloatGrid grid, TGIS_LayerVector layer)
    {
        List<SamplePoint> cells;
        TGIS_Shape shape = layer.GetShape(ShapeUid);
        shape = shape.MakeEditable();
        TGIS_ShapePolygon polygon = shape as TGIS_ShapePolygon;
        // Polygons collect the cells they contain, and any other shape is treated as an arc.
        if (polygon != null)
        {
            cells = grid.FindCellsInPolygon(polygon, true);
        }
        else
        {
            cells = grid.FindCellsInArc(shape.AsArc(), true);
        }
        sum = 0.0;
        int count = 0;
        float value = 0f;
        valueCounts = new Dictionary<float, int>();
        noDataCount = 0;
        for (int i = 0; i < cells.Count; i++)
        {
            // No-data cells count only toward noDataCount, so they affect neither the sum, the
            // extremes nor the mean.
            if (grid.IsNoData(cells[i].index.X, cells[i].index.Y))
            {
                noDataCount++;
                continue;
            }
            value = grid.GetValue(cells[i].index.X, cells[i].index.Y);
            // The first valid cell seeds both the minimum and the maximum.
            if (count == 0)
            {
                minimum = (maximum = value);
            }
            else
            {
                if (minimum > (double)value)
                {
                    minimum = value;
                }
                if (maximum < (double)value)
                {
                    maximum = value;
                }
            }
            count++;
            sum += value;
            if (valueCounts.ContainsKey(value))
            {
                valueCounts[value]++;
            }
            else
            {
                valueCounts[value] = 1;
            }
        }
        // With no valid cells, mean is not assigned and keeps its earlier value.
        if (count > 0)
        {
            mean = sum / (double)count;
        }
        // The weighted value comes from the value counts, with the last value read also passed in.
        weightedValue = FormAreaWeighting.GetMostCounted(valueCounts, value);
    }

    /// <summary>
    /// Each cell value is matched as its float ToString text against classIndices. For example,
    /// take 3 no-data cells, value 1 five times (matched) and value 2 twice (unmatched). The total
    /// is 10 and the matched count is 5. Without matchedOnly, if an other class exists, it gets
    /// (10-5)/10 = 0.5 and class 1 gets 0.5. With matchedOnly, class 1 gets 5/5 = 1. Class indices
    /// must be below classVectors.Count.
    /// </summary>
    internal double[] BlendClassVectors(Dictionary<string, float[]> classVectors, Dictionary<string, int> classIndices, bool matchedOnly, List<string> vectorNames)
    {
        int total = noDataCount;
        int matched = 0;
        double[] result = new double[vectorNames.Count];
        string[] classNames = new string[classVectors.Count];
        ClassWeights = new double[classVectors.Count];
        foreach (KeyValuePair<float, int> item in valueCounts)
        {
            total += item.Value;
            string key = item.Key.ToString();
            if (classIndices.ContainsKey(key))
            {
                matched += item.Value;
                classIndices.TryGetValue(key, out var index);
                ClassWeights[index] = item.Value;
                classNames[index] = key;
            }
        }
        if (matchedOnly)
        {
            total = matched;
        }
        else if (classIndices.ContainsKey(FormAreaWeighting.otherClassName))
        {
            classIndices.TryGetValue(FormAreaWeighting.otherClassName, out var otherIndex);
            ClassWeights[otherIndex] = total - matched;
            classNames[otherIndex] = FormAreaWeighting.otherClassName;
        }
        // A zero total leaves the raw counts, which are all zero in that case.
        if (total > 0)
        {
            for (int i = 0; i < ClassWeights.Length; i++)
            {
                ClassWeights[i] /= total;
            }
        }
        for (int j = 0; j < result.Length; j++)
        {
            double blended = 0.0;
            for (int k = 0; k < classNames.Length; k++)
            {
                // Classes that had no cells have no name and add nothing to the blend.
                if (classNames[k] != null)
                {
                    classVectors.TryGetValue(classNames[k], out var vector);
                    blended += ClassWeights[k] * (double)vector[j];
                }
            }
            result[j] = blended;
        }
        return result;
    }
}

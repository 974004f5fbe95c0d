/*
 * Holds one saved query expression as a favorite and uses the expression itself as its display
 * text and ToString. FilterByQuery narrows a list of shape metrics to the shapes that the
 * expression selects on a layer.
 */
using PCSWMM;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using TatukGIS.NDK;

internal class QueryFavorite : BaseFavorite
{
    [SpecialName]
    internal string Expression()
    {
        return expression;
    }

    [SpecialName]
    private void SetExpression(string value)
    {
        expression = value;
    }

    private string expression = string.Empty;

    internal QueryFavorite(string value)
    {
        SetExpression(value);
    }

    internal override string GetDisplayName()
    {
        return Expression();
    }

    public override string ToString()
    {
        return Expression();
    }

    internal override void Rename(string name)
    {
        base.Rename(name);
    }

    internal override void OnLoaded()
    {
        base.OnLoaded();
    }

    /// <summary>
    /// An empty expression returns the input list itself, unfiltered. Otherwise the matching uids
    /// go into a dictionary for lookup, metrics whose ShapeUid is not matched are dropped, and the
    /// kept metrics stay in their original order.
    /// </summary>
    internal List<ShapeMetrics> FilterByQuery(TGIS_LayerVector layer, List<ShapeMetrics> metrics)
    {
        if (string.IsNullOrEmpty(Expression()))
        {
            return metrics;
        }
        Dictionary<long, int> matches = (from id in VectorLayerExtensions.GetShapeIdsByExpression(layer, Expression())
                                         select id).ToDictionary((long uid) => uid, (long uid) => 8);
        List<ShapeMetrics> list = new List<ShapeMetrics>();
        Dictionary<long, int> dictionary = matches;
        if (dictionary != null)
        {
            foreach (ShapeMetrics current in metrics)
            {
                if (dictionary.ContainsKey(current.ShapeUid))
                {
                    list.Add(current);
                }
            }
            return list;
        }
        return list;
    }
}

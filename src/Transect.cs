/*
 * Holds one named transect: its channel sections, samples, start and end points, and the names of
 * the shapes upstream and downstream of it. SetName passes the name as conduit to every section
 * already in profiles. TryGetMaxHgl reads the MaxHGL field of the two named shapes.
 */
using System.Collections.Generic;
using System.Diagnostics;
using TatukGIS.NDK;

[DebuggerDisplay("Name: {Name}, Transects #: {Transects.Count}")]
public class Transect
{
    #region Fields
    internal string name;
    internal List<ChannelSection> profiles;
    internal double offset;
    internal List<TransectManager2.TransectSample> sections;
    internal string upstreamShapeName;
    internal string downstreamShapeName;
    internal TGIS_Point startPoint;
    internal TGIS_Point endPoint;
    #endregion

    #region Methods
    public Transect()
    {
        offset = 0.0;
        name = null;
        profiles = new List<ChannelSection>();
        sections = new List<TransectManager2.TransectSample>();
    }

    /// <summary>
    /// Sections added after this call keep their earlier conduit name.
    /// </summary>
    internal void SetName(string transectName)
    {
        name = transectName;
        for (int i = 0; i < profiles.Count; i++)
        {
            profiles[i].SetConduit(transectName);
        }
    }

    internal bool TryGetMaxHgl(out double steadyUpstream, out double steadyDownstream)
    {
        var upstreamShape   = AppContext.MainForm.gclass27_0.method_61(upstreamShapeName);
        var downstreamShape = AppContext.MainForm.gclass27_0.method_61(downstreamShapeName);

        if (upstreamShape != null && downstreamShape != null)
        {
            steadyUpstream = System.Convert.ToDouble(upstreamShape.GetField("MaxHGL"));
            steadyDownstream = System.Convert.ToDouble(downstreamShape.GetField("MaxHGL"));
            return true;
        }
        else
        {
            steadyDownstream = 0;
            steadyUpstream = 0;
        }

        return false;
    }
    #endregion
}

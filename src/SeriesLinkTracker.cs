/*
 * Tracks one link and decides whether it sits inside a simple chain, meaning each end node joins
 * exactly two links and the other link there has the same object type and runs in the same
 * direction. TryUpdateSeries reads the link's length, can re-find the link in the project and
 * reject it when too long, then checks the start node for PreviousLink and the end node for
 * NextLink. After the call, callers read IsInSeries, Length and the neighbour fields.
 */
using System;
using System.Diagnostics;
using PCSWMM;

[DebuggerDisplay("{CurrLinkId} ({Length})")]
public class SeriesLinkTracker
{
    public TLink PreviousLink;
    public TLink Link;
    public string CurrLinkId;
    public TLink NextLink;
    public Double Length;
    public Boolean IsInSeries;

    public SeriesLinkTracker(TLink link)
    {
        this.Link = link;
        // With a null link, construction still succeeds; TryUpdateSeries then returns false.
        this.CurrLinkId = link?.ID;
        this.IsInSeries = false;
    }
    /// <summary>
    /// Returns false only for a null, unfound or too-long link, and true otherwise even with no
    /// neighbour, so IsInSeries holds the chain result. Example: maxLength 50 and Length 60 give
    /// false.
    /// </summary>
    internal bool TryUpdateSeries(TBaseProject project, double maxLength)
    {
        int objType;
        TLink link = this.Link;
        this.IsInSeries = false;

        if (link == null)
        {
            return false;
        }
        if (project is TProject)
        {
            // The type code is used both to look the link up and to require neighbours of the same
            // type.
            objType = 8;
            // When maxLength is zero or below, the stored link is used without a lookup and no
            // length limit applies.
            if (maxLength > 0.0)
            {
                link = (TLink)project.FindLink(objType, link.ID);
                if (link == null)
                {
                    this.Link = null;
                    return false;
                }
            }
            this.Length = AppHelpers.ParseDoubleOrZero(link.Data[5]);
        }
        else
        {
            objType = 3;
            if (maxLength > 0.0)
            {
                link = (TLink)project.FindLink(objType, link.ID);
                if (link == null)
                {
                    this.Link = null;
                    return false;
                }
            }
            this.Length = AppHelpers.ParseDoubleOrZero(link.Data[5]);
        }
        if (maxLength > 0.0 && this.Length > maxLength)
        {
            return false;
        }
        TBaseNode node = project.FindNode(link.Node1);
        // The other link at the start node must end at this node (its Node2), so it leads into the
        // current link.
        if (node != null && node.Links.Count == 2)
        {
            if (node.Links[0] == link)
            {
                if (node.Links[1].ObjType == objType && AppHelpers.EqualsIgnoreCaseTrimmed(node.Links[1].Node2, node.ID))
                {
                    this.IsInSeries = true;
                    this.PreviousLink = node.Links[1];
                }
            }
            else if (node.Links[1] == link && node.Links[0].ObjType == objType && AppHelpers.EqualsIgnoreCaseTrimmed(node.Links[0].Node2, node.ID))
            {
                this.IsInSeries = true;
                this.PreviousLink = node.Links[0];
            }
        }
        // The end node mirrors the start check, but here the other link must start at this node
        // (its Node1).
        node = project.FindNode(link.Node2);
        if (node != null && node.Links.Count == 2)
        {
            if (node.Links[0] == link)
            {
                if (node.Links[1].ObjType == objType && AppHelpers.EqualsIgnoreCaseTrimmed(node.Links[1].Node1, node.ID))
                {
                    this.IsInSeries = true;
                    this.NextLink = node.Links[1];
                    return true;
                }
            }
            else if (node.Links[1] == link && node.Links[0].ObjType == objType && AppHelpers.EqualsIgnoreCaseTrimmed(node.Links[0].Node1, node.ID))
            {
                this.IsInSeries = true;
                this.NextLink = node.Links[0];
                return true;
            }
        }
        return true;
    }
}

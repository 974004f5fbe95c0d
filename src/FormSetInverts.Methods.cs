/*
 * Two helper searches scan the links attached to AnchorNode. Each returns the first link that has
 * ObjType 8, passes a predicate, and whose far-end node has a nonzero Data[7] value.
 * UpstreamLinkSearch follows links whose Node1 is the anchor and checks their Node2;
 * DownstreamLinkSearch does the reverse. The stricter predicates also require the far end to be a
 * key of the owner's selectedNodes map.
 */
using System;
using PCSWMM;

public partial class FormSetInverts : HelpAwareForm
{
    private sealed class UpstreamLinkSearch
    {
        public TNode AnchorNode;

        public FormSetInverts owner;

        public TNode neighborNode;

        public double neighborInvert;

        /// <summary>
        /// Accepts a link only if it leaves the anchor through Node1 and its Node2 is a selected
        /// node; the owner must have filled selectedNodes first.
        /// </summary>
        internal bool IsSelectedUpstreamLink(TLink link)
        {
            if (AppHelpers.EqualsIgnoreCaseTrimmed(AnchorNode.ID, link.Node1))
            {
                return owner.selectedNodes.ContainsKey(link.Node2);
            }
            return false;
        }

        internal bool IsUpstreamLink(TLink link)
        {
            return AppHelpers.EqualsIgnoreCaseTrimmed(AnchorNode.ID, link.Node1);
        }

        /// <summary>
        /// Walks AnchorNode.Links in order and returns the first match, or null. neighborNode and
        /// neighborInvert are overwritten for each candidate, so after a hit they describe that
        /// link's Node2. A neighbor missing from the project, or with a zero or unparseable
        /// Data[7], is passed over.
        /// </summary>
        internal TLink FindLinkWithInvert(Func<TLink, bool> predicate)
        {
            TLink tLink;
            for (int i = 0; i < AnchorNode.Links.Count; i++)
            {
                tLink = AnchorNode.Links[i];
                if (tLink.ObjType != 8 || !predicate(tLink))
                {
                    continue;
                }
                neighborNode = owner.formMain.GetProject().GetNodeById(tLink.Node2);
                if (neighborNode != null)
                {
                    neighborInvert = AppHelpers.ParseDoubleOrZero(neighborNode.Data[7]);
                    if (neighborInvert != 0.0)
                    {
                        return tLink;
                    }
                }
            }
            return null;
        }
    }

    private sealed class DownstreamLinkSearch
    {
        public TNode AnchorNode;

        public FormSetInverts owner;

        public TNode neighborNode;

        public double neighborInvert;

        /// <summary>
        /// Mirror of the upstream rule: the link must end at the anchor through Node2, and its
        /// Node1 must be a selected node.
        /// </summary>
        internal bool IsSelectedDownstreamLink(TLink link)
        {
            if (AppHelpers.EqualsIgnoreCaseTrimmed(AnchorNode.ID, link.Node2))
            {
                return owner.selectedNodes.ContainsKey(link.Node1);
            }
            return false;
        }

        internal bool IsDownstreamLink(TLink link)
        {
            return AppHelpers.EqualsIgnoreCaseTrimmed(AnchorNode.ID, link.Node2);
        }

        /// <summary>
        /// Same scan as the upstream search, but it reads the neighbor at each link's Node1 end.
        /// </summary>
        internal TLink FindLinkWithInvert(Func<TLink, bool> predicate)
        {
            TLink tLink;
            for (int i = 0; i < AnchorNode.Links.Count; i++)
            {
                tLink = AnchorNode.Links[i];
                if (tLink.ObjType != 8 || !predicate(tLink))
                {
                    continue;
                }
                neighborNode = owner.formMain.GetProject().GetNodeById(tLink.Node1);
                if (neighborNode != null)
                {
                    neighborInvert = AppHelpers.ParseDoubleOrZero(neighborNode.Data[7]);
                    if (neighborInvert != 0.0)
                    {
                        return tLink;
                    }
                }
            }
            return null;
        }
    }
}

/*
 * Turns a saved profile favourite, an ordered list of link names, into the chain of nodes and
 * links it runs along. Every read of Links or Nodes calls findPath, which rebuilds all the lists
 * from scratch. It resolves the names to project links, collects distinct link IDs and node names
 * into lookup tables, and flattens those into indexable lists. It then walks the links in order to
 * fill profileList with alternating node and link indexes. Problems are gathered in errLog and,
 * once any are logged, raised as one exception prefixed with the profile name.
 */
namespace PCSWMM.Scripts
{
    using PCSWMM.User_Controls;
    using System;
    using System.Collections.Generic;
    using System.Text;

    public class PyProfile
    {
        /// <summary>
        /// Recomputes the whole path on each access, so reading Links and then Nodes walks the
        /// profile twice.
        /// </summary>
        public PyLink[] Links =>
            this.getProfileLinks();

        public PyVisualObject[] Nodes =>
            this.getProfileNodes();

        /// <summary>
        /// Null when there is no favourite, and ToString then returns null as well.
        /// </summary>
        public string Name
        {
            get
            {
                TProfileFavorite profile = this.profile;
                return profile?.Name;
            }
        }

        private TBaseProject project;

        private TProfileFavorite profile;

        /// <summary>
        /// Project links in the favourite's order, duplicates included; this order drives the walk
        /// in getProfile.
        /// </summary>
        private List<TLink> links;

        /// <summary>
        /// The keys act as a case-insensitive set of node names; every value stored is 0.
        /// </summary>
        private Dictionary<string, int> nodeTable;

        private Dictionary<string, TLink> linkTable;

        private List<string> nodeList;

        private List<TLink> linkList;

        /// <summary>
        /// Alternating indexes: even positions point into nodeList and odd positions into linkList.
        /// A path of n links gives 2n+1 entries; for example, links A and B give node, A, node, B,
        /// node.
        /// </summary>
        private List<int> profileList;

        private StringBuilder errLog;

        /// <summary>
        /// True only after the latest findPath completed the walk; the readers return an empty
        /// array otherwise.
        /// </summary>
        private bool okFlag;

        internal PyProfile(TBaseProject project, TProfileFavorite favorite)
        {
            this.project = project;
            this.profile = favorite;
        }

        /// <summary>
        /// Records a link once per ID and registers both of its end nodes, so a repeated link adds
        /// nothing.
        /// </summary>
        private void addToConduitList(TLink conduit)
        {
            if (!this.linkTable.ContainsKey(conduit.ID))
            {
                this.linkTable.Add(conduit.ID, conduit);
                this.addToNodeList(conduit.Node1);
                this.addToNodeList(conduit.Node2);
            }
        }

        private void addToNodeList(string nodeName)
        {
            if (!this.nodeTable.ContainsKey(nodeName))
            {
                this.nodeTable.Add(nodeName, 0);
            }
        }

        /// <summary>
        /// With no favourite or a null link array, the lists are not rebuilt and okFlag stays
        /// false.
        /// </summary>
        private void findPath()
        {
            try
            {
                this.okFlag = false;
                string[] strArray = this.profile?.GetLinks();
                if (strArray != null)
                {
                    this.initLists();
                    this.getLinks(strArray);
                    this.refreshList();
                    this.getList();
                    if (this.getProfile())
                    {
                        this.okFlag = true;
                    }
                }
            }
            catch (Exception exception)
            {
                // An unknown link name thrown by getLinks lands here, so it is reported through
                // the finally block like the other errors.
                this.logErrorMsg(exception.Message);
            }
            finally
            {
                // Errors logged by getProfile make it return false rather than throw, so this is
                // where they surface. An empty favourite logs nothing and simply yields no
                // objects.
                if (this.errLog != null && this.errLog.Length > 0)
                {
                    throw new Exception(this.profile.Name + ": " + this.errLog.ToString());
                }
            }
        }

        private void getLinkList(List<PyLink> links)
        {
            // Starts at 1 and steps by 2 to visit only the link positions of profileList.
            for (int i = 1; i < this.profileList.Count; i += 2)
            {
                links.Add(this.linkList[this.profileList[i]].CreatePyLink(this.project));
            }
        }

        /// <summary>
        /// A linear, trimmed, case-insensitive search that returns -1 when the name is absent.
        /// </summary>
        private int getLinkIndex(string name)
        {
            for (int i = 0; i < this.linkList.Count; i++)
            {
                if (AppHelpers.EqualsIgnoreCaseTrimmed(this.linkList[i].ID, name))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Resolves each name with FindAnyLink and stops with an exception at the first name that
        /// is not found.
        /// </summary>
        private void getLinks(string[] links)
        {
            for (int i = 0; i < links.Length; i++)
            {
                TLink link = this.project.FindAnyLink(links[i]);
                if (link == null)
                {
                    throw new Exception(string.Format(StringTable.LookupText("2861"), links[i]));
                }
                this.links.Add(link);
            }
        }

        /// <summary>
        /// Flattens the tables into lists whose positions are the indexes stored in profileList.
        /// </summary>
        private void getList()
        {
            foreach (KeyValuePair<string, int> pair in this.nodeTable)
            {
                this.nodeList.Add(pair.Key);
            }
            foreach (KeyValuePair<string, TLink> pair2 in this.linkTable)
            {
                this.linkList.Add(pair2.Value);
            }
        }

        private int getNodeIndex(string name)
        {
            for (int i = 0; i < this.nodeList.Count; i++)
            {
                if (AppHelpers.EqualsIgnoreCaseTrimmed(this.nodeList[i], name))
                {
                    return i;
                }
            }
            return -1;
        }

        private PyVisualObject[] getProfileNodes()
        {
            List<PyVisualObject> nodes = new List<PyVisualObject>();
            this.findPath();
            if (this.okFlag)
            {
                this.getNodeList(nodes);
            }
            return nodes.ToArray();
        }

        private PyLink[] getProfileLinks()
        {
            List<PyLink> links = new List<PyLink>();
            this.findPath();
            if (this.okFlag)
            {
                this.getLinkList(links);
            }
            return links.ToArray();
        }

        private void getNodeList(List<PyVisualObject> nodes)
        {
            for (int i = 0; i < this.profileList.Count; i += 2)
            {
                string str = this.nodeList[this.profileList[i]];
                TBaseNode node = this.project.FindNode(str);
                if (node == null)
                {
                    // This exception is raised after findPath has finished, so its message lacks
                    // the profile-name prefix.
                    throw new Exception(string.Format(StringTable.LookupText("2633"), str));
                }
                nodes.Add(node.CreatePyVisualObject(this.project));
            }
        }

        /// <summary>
        /// Picks a start node, then steps through the links in order to each link's other end,
        /// appending the link index and the next node index. Example: links A (N1 to N2) and B (N2
        /// to N3) start at N1 because A.Node1 is not an end of B, giving N1, A, N2, B, N3. Had A
        /// been stored as N2 to N1, A.Node1 would match B and the start would become A.Node2, which
        /// is N1.
        /// </summary>
        private bool getProfile()
        {
            try
            {
                int item;
                string str;
                this.profileList.Clear();
                if (this.links.Count > 1)
                {
                    TLink link = this.links[0];
                    TLink link2 = this.links[1];
                    // The start is the end of the first link that is not shared with the second
                    // link; if Node1 is shared, Node2 is taken.
                    if (!AppHelpers.EqualsIgnoreCaseTrimmed(link.Node1, link2.Node1) && !AppHelpers.EqualsIgnoreCaseTrimmed(link.Node1, link2.Node2))
                    {
                        str = link.Node1;
                    }
                    else
                    {
                        str = link.Node2;
                    }
                }
                else if (this.links.Count == 1)
                {
                    TLink link3 = this.links[0];
                    // A single link has no neighbour to orient by, so the walk starts from its
                    // Node1.
                    str = link3.Node1;
                }
                else
                {
                    // No links means no path, and nothing is logged.
                    return false;
                }
                item = this.getNodeIndex(str);
                this.profileList.Add(item);
                int index = 0;
                while (index < this.links.Count)
                {
                    TLink link4 = this.links[index];
                    // Links may be stored in either direction, so the current node decides which
                    // end is entered and which end is reached.
                    if (AppHelpers.EqualsIgnoreCaseTrimmed(str, link4.Node1))
                    {
                        str = link4.Node2;
                    }
                    else if (AppHelpers.EqualsIgnoreCaseTrimmed(str, link4.Node2))
                    {
                        str = link4.Node1;
                    }
                    else
                    {
                        // The current node is on neither end of this link, so the links do not
                        // form a continuous chain.
                        this.logErrorMsg(string.Format(StringTable.LookupText("2862"), str, link4.ID));
                        return false;
                    }
                    item = this.getLinkIndex(this.links[index].ID);
                    if (item < 0)
                    {
                        this.logErrorMsg(string.Format(StringTable.LookupText("2634"), this.links[index].ID));
                        return false;
                    }
                    this.profileList.Add(item);
                    item = this.getNodeIndex(str);
                    if (item < 0)
                    {
                        this.logErrorMsg(string.Format(StringTable.LookupText("2633"), str));
                        return false;
                    }
                    this.profileList.Add(item);
                    index++;
                }
                return true;
            }
            catch (Exception exception)
            {
                // Any unexpected exception is logged and ends the walk as a failure.
                this.logErrorMsg(exception.Message);
                return false;
            }
        }

        private void initLists()
        {
            // Ignoring case keeps lookup here consistent with the AppHelpers.EqualsIgnoreCaseTrimmed
            // comparisons in the walk.
            this.nodeTable = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            this.linkTable = new Dictionary<string, TLink>(StringComparer.OrdinalIgnoreCase);
            this.links = new List<TLink>();
            this.profileList = new List<int>();
            this.nodeList = new List<string>();
            this.linkList = new List<TLink>();
            this.errLog = new StringBuilder();
        }

        private void logErrorMsg(string message)
        {
            this.errLog.AppendLine(message);
        }

        /// <summary>
        /// Builds the tables from the resolved links, so it must run after getLinks and before
        /// getList.
        /// </summary>
        private void refreshList()
        {
            for (int i = 0; i < this.links.Count; i++)
            {
                this.addToConduitList(this.links[i]);
            }
        }

        public override string ToString()
        {
            return this.Name;
        }
    }
}

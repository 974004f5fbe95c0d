/*
 * Stores a saved profile: a name, a profile line name, display properties and a string of element
 * IDs separated by '\r'. GetLinks splits that string into IDs. ContainsLink checks whether an ID
 * appears as a whole entry, ignoring case.
 */
using PCSWMM.Profile;
using System;

namespace PCSWMM.User_Controls
{
    [Serializable]
    public class TProfileFavorite : BaseFavorite
    {        
        #region Members
                
        public string ProfileLinks;          // Chain of elements separated by return.

        public string ProfileLineName;      // The name of the profile line.

        public ProfileProperties Properties;

        #endregion Members

        #region Methods        

        public TProfileFavorite(string name) 
        {            
            this.Name = name;            
            this.Properties = new ProfileProperties(null);
        }

        public string[] GetLinks()
        {
            // A null or empty link string gives null, not an empty array. Empty entries between
            // separators are dropped.
            if (string.IsNullOrEmpty(this.ProfileLinks))
            {
                return null;
            }

            // The IDs of the elements are delimited by return.
            char[] array = new char[] { '\r' };
            return this.ProfileLinks.Split(array, StringSplitOptions.RemoveEmptyEntries);
        }

        internal bool ContainsLink(string nodeID)
        {
            try
            {
                if (string.IsNullOrEmpty(nodeID))
                {
                    return false;
                }

                if (this.ProfileLinks == null)
                {
                    return false;
                }

                // The links are delimited by return
                char delim = '\r';
                // A hit counts only when it is bounded by the string's start or end, or by '\r',
                // on both sides. In "J10\rJ1", searching for "J1" first hits "J10" and fails on
                // the '0'. The next hit, after '\r' and at the end of the string, succeeds.
                int index = this.ProfileLinks.IndexOf(nodeID, StringComparison.OrdinalIgnoreCase);
                while (index >= 0)
                {
                    int index2 = index - 1;
                    bool startOk = index2 < 0 || this.ProfileLinks[index2] == delim;

                    index2 = index + nodeID.Length;
                    bool endOk = index2 >= this.ProfileLinks.Length || this.ProfileLinks[index2] == delim;

                    if (startOk && endOk)
                    {
                        return true;
                    }

                    index = this.ProfileLinks.IndexOf(nodeID, index + 1, StringComparison.OrdinalIgnoreCase);
                }

                return false;
            }
            catch
            {
                // Any exception during the search is reported as not found.
                return false;
            }
        }

        #endregion Methods

    } // class

} // namespace

/*
 * Wraps an EPANET junction for scripts. Fields are read from the node's Data strings, with numeric
 * getters parsing the text to a double, and written through the base class's Set*Field helpers
 * with the junction column list. The BaseDemand, DemandPattern and DemandCategory setters call
 * SyncDataFromDemands after writing. PyDemand carries one demand row between scripts and the node.
 */
using System;
using System.Collections.Generic;
using PCSWMM.EPANET;

namespace PCSWMM.Scripts
{
    public class PyEPANETJunction : PyBaseNode
    {
        /// <summary>
        /// The node passed to the base constructor, cast to TJunc; it is null when the node is
        /// another type.
        /// </summary>
        TJunc TheNode;
        internal PyEPANETJunction(TBaseNode node, TBaseProject project):base(node, project)
        {
            TheNode = node as TJunc;
        }


        #region "Junctions"

        // Elevation
        public object Elev
        {
            get { return AppHelpers.ParseDoubleOrZero(TheNode.Data[(int)TJunc.TConstants.Elev]); }
            set { SetValueField(ModelConstants.JunctionColumnList(), (int)TJunc.TConstants.Elev, value); }
        }

        // BaseDemand
        public object BaseDemand
        {
            get { return AppHelpers.ParseDoubleOrZero(TheNode.Data[(int)TJunc.TConstants.Demand]); }
            set
            {
                // The field write comes before SyncDataFromDemands, and DemandPattern follows the
                // same order.
                SetValueField(ModelConstants.JunctionColumnList(), (int)TJunc.TConstants.Demand, value);
                TheNode.SyncDataFromDemands();
            }
        }

        // DemandPattern
        public string DemandPattern
        {
            get { return TheNode.Data[(int)TJunc.TConstants.Pattern]; }
            set
            {
                SetNameField(ModelConstants.JunctionColumnList(), (int)TJunc.TConstants.Pattern, value);
                TheNode.SyncDataFromDemands();
            }
        }

        // Emmitter
        public object EmitterCoeff
        {
            get { return AppHelpers.ParseDoubleOrZero(TheNode.Data[(int)TJunc.TConstants.Emitter]); }
            set { SetValueField(ModelConstants.JunctionColumnList(), (int)TJunc.TConstants.Emitter, value); }
        }

        // InitialQuality
        public object InitialQuality
        {
            get { return AppHelpers.ParseDoubleOrZero(TheNode.Data[(int)TJunc.TConstants.Quality]); }
            set { SetValueField(ModelConstants.JunctionColumnList(), (int)TJunc.TConstants.Quality, value); }
        }

        // SourceQuality
        public object SourceQuality
        {
            get { return AppHelpers.ParseDoubleOrZero(TheNode.Data[(int)TJunc.TConstants.SourceQuality]); }
            set { SetValueField(ModelConstants.JunctionColumnList(), (int)TJunc.TConstants.SourceQuality, value); }
        }

        // SourcePattern
        public string SourcePattern
        {
            get { return TheNode.Data[(int)TJunc.TConstants.SourcePattern]; }
            set { SetNameField(ModelConstants.JunctionColumnList(), (int)TJunc.TConstants.SourcePattern, value); }
        }

        // SourceType
        public string SourceType
        {
            get { return TheNode.Data[(int)TJunc.TConstants.SourceType]; }
            set { SetListField(ModelConstants.JunctionColumnList(),(int)TJunc.TConstants.SourceType, ModelConstants.QualityParamNames, value); }
        }
        public object DemandCategory
        {
            get { return getDemands(); }
            set { setDemands(value); }
        }
        /// <summary>
        /// An empty demand list is first filled by EnsureDemandCount, so reads return the entries
        /// that call creates. Each TDemand is copied into a new PyDemand, so editing the returned
        /// objects does not change the node.
        /// </summary>
        PyDemand[] getDemands()
        {
            var _lstDemands = new List<PyDemand>();
            if (TheNode.Demands.Count == 0) TheNode.EnsureDemandCount();
            foreach (TDemand demand in TheNode.Demands)
            {
                _lstDemands.Add(new PyDemand(demand));
            }
            return _lstDemands.ToArray();
        }
        /// <summary>
        /// Replaces all demands. An empty list resets BaseDemand to 0 and DemandPattern to ""
        /// through their setters; otherwise each PyDemand becomes a TDemand for this node's ID. The
        /// map shape is updated before Changed.
        /// </summary>
        void setDemands(object value)
        {
            var _lstDemands = PCSWMMpy.GetArray<PyDemand>(value);
            TheNode.Demands.Clear();
            if (_lstDemands.Count == 0)
            {
                BaseDemand = 0;
                DemandPattern = string.Empty;
            }
            else
            {
                for (int i = 0; i < _lstDemands.Count; i++)
                {
                    TheNode.Demands.Add(_lstDemands[i].GetDemand(TheNode.ID));
                }
            }
            TheNode.SyncDataFromDemands();
            TheNode.UpdateMapShape();
            Changed();
        }

        public void add_demand(double demand, string pattern, string category=null)
        {
            // Zero, negative and NaN demands return silently, because !(demand > 0) is true for
            // all three.
            if (!(demand > 0)) return;
            PyValidate.CheckName(pattern);
            TheNode.EnsureDemandCount();
            TheNode.AddDemand(demand.ToString(), pattern, category);
            TheNode.UpdateMapShape();
            Changed();
        }
        public void delete_demand(double demand, string pattern, string category = null)
        {
            string _demand = demand.ToString();
            // The search begins at index 1, so the first entry in Demands is never matched or
            // removed here.
            int _ind = 1;
            TDemand _demand1;
            for (; _ind < TheNode.Demands.Count; _ind++)
            {
                _demand1 = TheNode.Demands[_ind];
                // The demand is compared as text from double.ToString, and a null category matches
                // an empty one. For example, 2.5 matches a stored "2.5" but not "2.50".
                if (_demand1.Demand == _demand && _demand1.Pattern == pattern && (_demand1.Category==category || (string.IsNullOrEmpty(_demand1.Category) && string.IsNullOrEmpty(category))))
                    break;
            }
            if (_ind >= TheNode.Demands.Count) return;
            TheNode.Demands.RemoveAt(_ind);
            TheNode.UpdateMapShape();
            Changed();
        }
        #endregion
    }

    /// <summary>
    /// Plain copy of one demand row, with the stored demand text parsed to a double. GetDemand
    /// turns it back into a TDemand for a given node ID and writes the demand with ToString.
    /// </summary>
    public class PyDemand
    {
        public double BaseDemand;
        public string Pattern;
        public string Category;
        internal PyDemand(TDemand demand)
        {
            BaseDemand = AppHelpers.ParseDoubleOrZero(demand.Demand);
            Pattern = demand.Pattern;
            Category = demand.Category;
        }

        internal TDemand GetDemand(string Node)
        {
            return new TDemand(Node) { Demand = BaseDemand.ToString(), Pattern = Pattern, Category = Category }; 
        }
    }

}

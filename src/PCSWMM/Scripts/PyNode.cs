/*
 * Exposes a network node to scripts: elevations, unit hydrograph and sewershed values, and
 * dictionaries of direct inflows, dry-weather inflows and treatments keyed by constituent. For a
 * node of the current project, writes are also pushed to the node's shape fields through
 * PyValidate.SetField, and the value that call returns is what gets stored; otherwise the raw
 * value is stored. The inflow indexers create a record on first read, and their setters only act
 * on null, which removes the record. SetInflow, RemoveDWInflow and UpdateInflowField are also
 * called by PyDWInflow to keep FLOW values in step with the node fields.
 */
using IronPython.Runtime;
using System;
using System.Collections.Generic;

namespace PCSWMM.Scripts
{
    public class PyNode : PyBaseNode
    {
        TProject project;
        internal TNode TheNode;

        public IndexProperty<string, PyDirectInflow> DirectInflow;
        public IndexProperty<string, PyDWInflow> DWInflow;
        public IndexProperty<string, string> Treatment;

        public PythonDictionary DirectInflows
        {
            get { return getDirectInflows(); }
        }

        public PythonDictionary DWInflows
        {
            get { return getDWInflows(); }
        }

        public PythonDictionary Treatments
        {
            get { return getTreatments(); }
        }

        public object InvertElev
        {
            get { return AppHelpers.ParseDoubleOrZero(TheNode.Data[7]); }
            set
            {
                // After the elevation is stored, link slopes are recomputed for this node's name,
                // but only for the current project when the main form reports the SWMM engine. The
                // call goes through formMain.Invoke.
                SetValueField(FieldCatalog.GetNodeFields(), 7, value);

                if (IsCurrentProject)
                {
                    FormMain formMain = AppContext.MainForm;
                    if (formMain != null && formMain.IsSwmmEngine())
                    {
                        formMain.Invoke((Action)(() => formMain.ComputeLinkSlopes(Name)));
                    }
                }
            }
        }

        public object RimElev
        {
            get
            {
                // Only current-project nodes support RimElev; other nodes throw with the
                // input-file message.
                if (!IsCurrentProject)
                    throw new Exception("RimElev is not a valid PySWMMInputFile property.");

                return AppHelpers.ToDoubleOrZero(entity["RimElev"]);
            }
            set
            {
                if (!IsCurrentProject)
                    throw new Exception("RimElev is not a valid PySWMMInputFile property.");

                PyValidate.CheckNumber(value);
                entity["RimElev"] = value;
            }
        }

        public string UH
        {
            get { return TheNode.IIGroup; }
            set
            {
                PyValidate.CheckName(value);
                if (IsCurrentProject)
                {
                    var prop = FieldCatalog.GetNodeFields()[9];
                    // SetField returns the text written to the shape, and that text is kept in
                    // place of the raw input.
                    string newValue = PyValidate.SetField(TheNode.GetShape(), prop.FieldName, value);
                    TheNode.IIGroup = newValue;
                }
                else
                {
                    TheNode.IIGroup = value;
                }

                this.Changed();
                UpdateInflowField();
            }
        }

        public object SewershedArea
        {
            get { return TheNode.IIArea; }
            set
            {
                PyValidate.CheckNumber(value);
                if (IsCurrentProject)
                {
                    var prop = FieldCatalog.GetNodeFields()[10];
                    string newValue = PyValidate.SetField(TheNode.GetShape(), prop.FieldName, value);
                    // The text returned by SetField is parsed back to a number before being
                    // stored.
                    TheNode.IIArea = AppHelpers.ParseDoubleOrZero(newValue);
                }
                else
                {
                    TheNode.IIArea = AppHelpers.ToDoubleOrZero(value);
                }
                this.Changed();
                UpdateInflowField();
            }
        }

        internal PyNode(TNode node, TBaseProject project) : base(node, project)
        {
            this.project = project as TProject;
            TheNode = node;

            DirectInflow = new IndexProperty<string, PyDirectInflow>(getDirectInflow, setDirectInflow);
            DWInflow = new IndexProperty<string, PyDWInflow>(getDWInflow, setDWInflow);
            Treatment = new IndexProperty<string, string>(getTreatment, setTreatment);
        }

        private PyDirectInflow getDirectInflow(string constituent)
        {
            // FLOW is accepted without a pollutant check.
            CheckPollutant(constituent, project);

            TInflow inflow;
            if (TheNode.DXInflow.ContainsKey(constituent))
            {
                TheNode.DXInflow.TryGetValue(constituent, out inflow);
                return new PyDirectInflow(inflow, this);
            }

            // A missing constituent gets a new record (true for direct, false for dry weather)
            // with Data[0] set. It is added at once, so reading a new name creates its inflow.
            inflow = new TInflow(true);
            inflow.Data[0] = constituent;
            TheNode.DXInflow.Add(constituent, inflow);
            UpdateInflowField();
            return new PyDirectInflow(inflow, this);
        }

        private PyDWInflow getDWInflow(string constituent)
        {
            CheckPollutant(constituent, project);

            TInflow inflow;
            if (TheNode.DWInflow.ContainsKey(constituent))
            {
                TheNode.DWInflow.TryGetValue(constituent, out inflow);
                return new PyDWInflow(inflow, this);
            }

            inflow = new TInflow(false);
            inflow.Data[0] = constituent;
            TheNode.DWInflow.Add(constituent, inflow);
            UpdateInflowField();
            return new PyDWInflow(inflow, this);
        }

        internal void CheckPollutant(string pollutant)
        {
            CheckPollutant(pollutant, project);
        }

        internal static void CheckPollutant(string pollutant, TProject project)
        {
            if (!AppHelpers.EqualsIgnoreCaseTrimmed(pollutant, "FLOW"))
            {
                PyValidate.CheckPollutant(pollutant, project);
            }
        }

        private void setDirectInflow(string constituent, PyDirectInflow inflow)
        {
            CheckPollutant(constituent, project);
            // Only null is acted on: it removes the record for the constituent.
            if (inflow == null)
            {
                RemoveDirectInflow(constituent);
                return;
            }
        }

        private void setDWInflow(string constituent, PyDWInflow inflow)
        {
            CheckPollutant(constituent, project);
            if (inflow == null)
            {
                RemoveDWInflow(constituent);
                return;
            }
        }

        internal void RemoveDirectInflow(string constituent)
        {
            if (TheNode.DXInflow.ContainsKey(constituent))
            {
                TheNode.DXInflow.Remove(constituent);

                // Removing FLOW also resets node fields 2, 3, 0 and 1 to empty, 1, 0 and empty, by
                // calling SetInflow on a new local TInflow that is not kept. For a node outside
                // the current project, only the Changed() calls have an effect.
                if (AppHelpers.EqualsIgnoreCaseTrimmed(constituent, "FLOW"))
                {
                    TInflow inflow = new TInflow(true);
                    SetInflow(FieldCatalog.GetNodeFields()[2], inflow, 1, string.Empty);
                    SetInflow(FieldCatalog.GetNodeFields()[3], inflow, 4, 1);
                    SetInflow(FieldCatalog.GetNodeFields()[0], inflow, 5, 0);
                    SetInflow(FieldCatalog.GetNodeFields()[1], inflow, 6, string.Empty);
                }

                UpdateInflowField();
            }
        }

        internal void RemoveDWInflow(string constituent)
        {
            if (TheNode.DWInflow.ContainsKey(constituent))
            {
                TheNode.DWInflow.Remove(constituent);

                if (AppHelpers.EqualsIgnoreCaseTrimmed(constituent, "FLOW"))
                {
                    TInflow inflow = new TInflow(false);
                    // Dry-weather FLOW reset uses fields 4 to 8, the same ones PyDWInflow writes:
                    // the average goes to 0 and the four patterns to empty.
                    SetInflow(FieldCatalog.GetNodeFields()[4], inflow, 1, 0);
                    SetInflow(FieldCatalog.GetNodeFields()[5], inflow, 2, string.Empty);
                    SetInflow(FieldCatalog.GetNodeFields()[6], inflow, 3, string.Empty);
                    SetInflow(FieldCatalog.GetNodeFields()[7], inflow, 4, string.Empty);
                    SetInflow(FieldCatalog.GetNodeFields()[8], inflow, 5, string.Empty);
                }

                UpdateInflowField();
            }
        }

        internal void UpdateInflowField()
        {
            // Only current-project nodes write the inflow flag to their shape.
            if (IsCurrentProject)
            {
                TheNode.WriteInflowsFlag(TheNode.GetShape());
            }
        }

        private PythonDictionary getDirectInflows()
        {
            PythonDictionary pyDict = new PythonDictionaryExt();
            foreach (KeyValuePair<string, TInflow> kv in TheNode.DXInflow)
            {
                pyDict.Add(kv.Key, new PyDirectInflow(kv.Value, this));
            }

            return pyDict;
        }

        private PythonDictionary getDWInflows()
        {
            PythonDictionary pyDict = new PythonDictionaryExt();
            foreach (KeyValuePair<string, TInflow> kv in TheNode.DWInflow)
            {
                pyDict.Add(kv.Key, new PyDWInflow(kv.Value, this));
            }

            return pyDict;
        }

        internal void SetInflow(FieldCatalog.FieldDefinition prop, TInflow inflow, int attr_Index, object value)
        {
            string newValue;
            // For the current project the shape field is written first and its returned text is
            // stored. For example, a FLOW average of 2.5 goes to node field 4, and the text
            // SetField returns lands in Data[1]. Otherwise ToString() of the value is stored, and
            // null stays null.
            if (IsCurrentProject)
            {
                string name = prop.GetFieldName();
                newValue = PyValidate.SetField(TheNode.GetShape(), name, value);
            }
            else
            {
                newValue = value?.ToString();
            }

            inflow.Data[attr_Index] = newValue;
            Changed();
        }

        private PythonDictionary getTreatments()
        {
            PythonDictionary pyDict = new PythonDictionaryExt();

            foreach (KeyValuePair<string, string> kv in TheNode.Treatment)
            {
                pyDict.Add(kv.Key, kv.Value);
            }

            return pyDict;
        }

        private string getTreatment(string pollutant)
        {
            PyValidate.CheckPollutant(pollutant, project);

            string value;
            if (TheNode.Treatment.ContainsKey(pollutant))
            {
                TheNode.Treatment.TryGetValue(pollutant, out value);
            }
            else
            {
                // A valid pollutant with no treatment reads as null.
                value = null;
            }

            return value;
        }

        private void setTreatment(string pollutant, string function)
        {
            PyValidate.CheckPollutant(pollutant, project);

            if(IsCurrentProject)
            {
                // If there is no main form or no treatment field for the pollutant, the function
                // text is stored unchanged.
                var prop = AppContext.MainForm?.fieldRegistry.GetTreatmentField(pollutant);
                if(prop != null)
                {
                    function = PyValidate.SetField(TheNode.GetShape(), prop.GetFieldName(), function);
                }
            }
            TheNode.SetTreatment(pollutant, function);
        }

        public void clear_inflow()
        {
            bool flag;
            TheNode.ClearInflows(out flag);
            // The shape and status refresh only run when ClearInflows sets flag and the node
            // belongs to the current project.
            if (flag && IsCurrentProject)
            {
                TheNode.RefreshShapeInflows();
                AppContext.MainForm?.RefreshStatusSafe(true);
            }
        }
    }
}

/*
 * Wraps one dry-weather inflow record of a node for scripts. It reads and writes the record's Data
 * slots: slot 0 is the constituent, slot 1 the average value and slots 2 to 5 four patterns. When
 * the constituent is FLOW, each setter goes through the owning PyNode's SetInflow, which for the
 * current project also writes the matching field from FieldCatalog.GetNodeFields(). Other
 * constituents are written straight into Data. Renaming the constituent moves the record to a new
 * key in the node's DWInflow dictionary, and every setter ends with node.Changed().
 */
using System;

namespace PCSWMM.Scripts
{
    public class PyDWInflow
    {
        /// <summary>
        /// Cached from Data[0] by checkFlow. It must be recomputed whenever the constituent
        /// changes, because each setter uses it to choose between the node-field path and the
        /// direct Data write.
        /// </summary>
        private bool isFlow;
        private TInflow inflow;
        private PyNode node;

        internal PyDWInflow(TInflow inflow, PyNode node)
        {
            this.inflow = inflow;
            this.node = node;
            checkFlow();
        }

        private void checkFlow()
        {
            // The compare trims and ignores case, so " flow " also counts as FLOW.
            isFlow = AppHelpers.EqualsIgnoreCaseTrimmed(inflow.Data[0], "FLOW");
        }

        public string Constituent
        {
            get { return inflow.Data[0]; }
            set
            {
                // FLOW passes without a pollutant check; any other name must be a pollutant of the
                // project.
                node.CheckPollutant(value);
                // A name equal to the current one (ignoring case and spaces) does nothing, so a
                // record is never rejected as a duplicate of its own key.
                if (!AppHelpers.EqualsIgnoreCaseTrimmed(inflow.Data[0], value))
                {
                    if (node.TheNode.DWInflow.ContainsKey(value))
                    {
                        throw new Exception("Dry Weather inflow '" + value + "' already exists.");
                    }

                    // The record is removed under its old key before being re-added under the new
                    // one. If the old key was FLOW, RemoveDWInflow also resets the node's FLOW
                    // fields.
                    node.RemoveDWInflow(inflow.Data[0]);
                    inflow.Data[0] = value;
                    node.TheNode.DWInflow.Add(value, inflow);
                    node.UpdateInflowField();
                    // Recomputed after the rename so later setters use the write path of the new
                    // constituent.
                    checkFlow();
                    node.Changed();
                }
            }
        }

        public object AvgValue
        {
            get { return AppHelpers.ParseDoubleOrZero(inflow.Data[1]); }
            set
            {
                if(isFlow)
                {
                    // Node field index is the Data index plus 3: Data[1] uses field 4, Data[2]
                    // field 5, and so on up to Data[5] with field 8.
                    var prop = FieldCatalog.GetNodeFields()[4];
                    node.SetInflow(prop, inflow, 1, PyValidate.CheckNumber(value));
                }
                else
                {
                    // For a non-FLOW constituent, the text returned by CheckNumber is stored and
                    // no node field is touched.
                    inflow.Data[1] = PyValidate.CheckNumber(value);
                }

                node.Changed();
            }
        }

        public string Pattern1
        {
            get { return inflow.Data[2]; }
            set
            {
                PyValidate.CheckName(value);
                if (isFlow)
                {
                    var prop = FieldCatalog.GetNodeFields()[5];
                    node.SetInflow(prop, inflow, 2, value);
                }
                else
                {
                    inflow.Data[2] = value?.ToString();
                }

                node.Changed();
            }
        }

        public string Pattern2
        {
            get { return inflow.Data[3]; }
            set
            {
                PyValidate.CheckName(value);
                if (isFlow)
                {
                    var prop = FieldCatalog.GetNodeFields()[6];
                    node.SetInflow(prop, inflow, 3, value);
                }
                else
                {
                    inflow.Data[3] = value?.ToString();
                }

                node.Changed();
            }
        }

        public string Pattern3
        {
            get { return inflow.Data[4]; }
            set
            {
                PyValidate.CheckName(value);
                if (isFlow)
                {
                    var prop = FieldCatalog.GetNodeFields()[7];
                    node.SetInflow(prop, inflow, 4, value);
                }
                else
                {
                    inflow.Data[4] = value?.ToString();
                }

                node.Changed();
            }
        }

        public string Pattern4
        {
            get { return inflow.Data[5]; }
            set
            {
                PyValidate.CheckName(value);
                if (isFlow)
                {
                    var prop = FieldCatalog.GetNodeFields()[8];
                    node.SetInflow(prop, inflow, 5, value);
                }
                else
                {
                    inflow.Data[5] = value?.ToString();
                }

                node.Changed();
            }
        }
    }
}

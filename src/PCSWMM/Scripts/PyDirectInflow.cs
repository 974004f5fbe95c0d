using System;

namespace PCSWMM.Scripts
{
	/// <summary>
	/// This class is used in Python for scripting and is NOT used in the PCSWMM app.

	///Applies to Outfall, Storage, Divider and Junction Nodes.
	/// </summary>
	public class PyDirectInflow
	{
		bool isFlow;
		TInflow inflow;
		PyNode node;

		internal PyDirectInflow(TInflow inflow, PyNode node)
		{
			this.inflow = inflow;
			this.node = node;
			checkFlow();
		}

		void checkFlow()
		{
			// The FLOW entry is special: its edits go through node.SetInflow and its type is fixed
			// to FLOW.
			isFlow = AppHelpers.EqualsIgnoreCaseTrimmed(inflow.Data[0], "FLOW");
		}

		/// <summary> 
		/// Get or set the Constituent name.
		/// </summary>
		public string Constituent
		{
			get { return inflow.Data[0]; }
			set
			{
				node.CheckPollutant(value);

				// A case- and whitespace-insensitive match with the current name is a no-op and
				// does not rename the entry.
				if (!AppHelpers.EqualsIgnoreCaseTrimmed(inflow.Data[0], value))
				{
					// Duplicate names are rejected before the old key is removed, so a failed
					// rename leaves the node's DXInflow unchanged.
					if (node.TheNode.DXInflow.ContainsKey(value))
					{
						throw new Exception($"Direct inflow '{value}' already exists.");
					}

					// The entry is re-keyed in order: remove the old key, rename, add under the
					// new key.
					node.RemoveDirectInflow(inflow.Data[0]);
					inflow.Data[0] = value;
					node.TheNode.DXInflow.Add(value, inflow);

					// isFlow is recomputed after the rename so the type can be forced to FLOW, or
					// moved off FLOW to concentration.
					checkFlow();
					if (isFlow)
					{
						inflow.Data[2] = "FLOW";
					}
					else if (AppHelpers.EqualsIgnoreCaseTrimmed(inflow.Data[2], "FLOW"))
					{
						inflow.Data[2] = FormInflows.InflowTypes[1]; //Concentration
					}

					node.UpdateInflowField();
					node.Changed();
				}
			}
		}

		/// <summary>
		/// Get or set the Time series name.
		/// </summary>
		public string TimeSeries
		{
			get { return inflow.Data[1]; }
			set
			{
				PyValidate.CheckName(value);

				// For the FLOW entry the change goes through SetInflow with the matching node
				// inflow field and data slot.
				if (isFlow)
				{
					node.SetInflow(FieldCatalog.InflowFields()[2], inflow, 1, value);
				}
				else
				{
					inflow.Data[1] = value;
				}

				node.Changed();
			}
		}

		/// <summary>
		/// Get or set the Inflow type (FLOW, CONCEN, or MASS).
		/// </summary>
		public string InflowType
		{
			get { return inflow.Data[2]; }
			set
			{
				// The FLOW entry's type cannot change; any value given is ignored and FLOW is
				// kept.
				if (isFlow)
				{
					inflow.Data[2] = "FLOW";
				}
				else
				{
					inflow.Data[2] = PyValidate.CheckList(FormInflows.InflowTypes, value);
				}

				node.Changed();
			}
		}

		/// <summary>
		/// Get or set the Mass Units Conversion factor.
		/// </summary>
		public object MassUnitConvFactor
		{
			get { return AppHelpers.ParseDoubleOrZero(inflow.Data[3]); }
			set
			{
				// The mass factor has no flow-specific path and is always written directly.
				inflow.Data[3] = PyValidate.CheckNumber(value);
				node.Changed();
			}
		}

		/// <summary>
		/// Get or set the Scale factor.
		/// </summary>
		public object ScaleFactor
		{
			get { return AppHelpers.ParseDoubleOrZero(inflow.Data[4]); }
			set
			{
				if (isFlow)
				{
					node.SetInflow(FieldCatalog.InflowFields()[3], inflow, 4, PyValidate.CheckNumber(value));
				}
				else
				{
					inflow.Data[4] = PyValidate.CheckNumber(value);
				}

				node.Changed();
			}
		}

		/// <summary>
		/// Get or set the Base (constant) value of the inflow. Optional.
		/// </summary>
		public object Baseline
		{
			get { return AppHelpers.ParseDoubleOrZero(inflow.Data[5]); }
			set
			{
				if (isFlow)
				{
					node.SetInflow(FieldCatalog.InflowFields()[0], inflow, 5, PyValidate.CheckNumber(value));
				}
				else
				{
					inflow.Data[5] = PyValidate.CheckNumber(value);
				}

				node.Changed();
			}
		}

		/// <summary>
		/// Get or set the name of the pattern applied to the baseline value. Optional.
		/// </summary>
		public string BaselinePattern
		{
			get { return inflow.Data[6]; }
			set
			{
				PyValidate.CheckName(value);


				if (isFlow)
				{
					node.SetInflow(FieldCatalog.InflowFields()[1], inflow, 6, value);
				}
				else
				{
					inflow.Data[6] = value?.ToString();
				}

				node.Changed();
			}
		}
	}
}

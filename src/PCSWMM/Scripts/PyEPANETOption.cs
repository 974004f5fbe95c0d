/*
 * Exposes the EPANET options object to scripts as five groups of properties: hydraulics, quality,
 * reactions, times and energy. The constructor wraps the TOptions once in a PyNonVisualObject and
 * hands that same wrapper to every group, so all groups read and write one options object. Getters
 * return the stored text from Data directly, even where the property type is object, so numbers
 * come back as strings. Each setter picks a wrapper helper by kind of value: SetVauleProp,
 * SetListProp with a name list from ModelConstants, SetNameProp or SetProp.
 */
using System;
using PCSWMM.EPANET;
using IronPython.Runtime;

namespace PCSWMM.Scripts
{
    public class PyEPANETOption
    {

        /// <summary>
        /// The group references are readonly and set once in the constructor; a group cannot be
        /// replaced, but its properties stay writable.
        /// </summary>
        public readonly PyHydraulics Hydraulics;
        public readonly PyQuality Quality;
        public readonly PyReaction Reactions;
        public readonly PyTime Times;
        public readonly PyEnergy Energy;
        internal PyEPANETOption(TOptions options, TBaseProject project)
        {
            // One wrapper is shared by all five groups, so a change made through any group is
            // visible through the others.
            PyNonVisualObject _pyobj = new PyNonVisualObject(); _pyobj.SetObject(options, project);
            Hydraulics = new PyHydraulics(_pyobj);
            Quality = new PyQuality(_pyobj);
            Reactions = new PyReaction(_pyobj);
            Times = new PyTime(_pyobj);
            Energy = new PyEnergy(_pyobj);
        }
    }

    /// <summary>
    /// Hydraulic settings. FlowUnits is the only setter here that can route through the main form,
    /// and several later setters call PyEPANETTank.CheckVersion2_2 before writing.
    /// </summary>
    public class PyHydraulics
    {
        PyNonVisualObject options;
        internal PyHydraulics(PyNonVisualObject options)
        {
            this.options = options;
        }
        public string FlowUnits
        {
            get { return options.Object.Data[(int)TOptions.TConstants.FLOWUNITS]; }
            set
            {
                // The value is checked against ModelConstants.FlowUnitNames first. If it equals
                // the current units, ignoring case and surrounding spaces, nothing happens.
                var _val = PyValidate.CheckList(ModelConstants.FlowUnitNames, value,"FlowUnits");
                if (!AppHelpers.EqualsIgnoreCaseTrimmed(_val, options.Object.Data[(int)TOptions.TConstants.FLOWUNITS]))
                {
                    // For the active project, the checked value goes to MainForm.SwitchProject
                    // through Invoke rather than into Data. For any other project, the assigned
                    // value is written straight into Data.
                    if (options.IsCurrentProject)
                    {
                        var _main1 = AppContext.MainForm;
                        _main1.Invoke(new Action<string>(_main1.SwitchProject), _val);
                    }
                    else
                        options.Object.Data[(int)TOptions.TConstants.FLOWUNITS] = value;
                }

            }
        }
        public string HeadLossFormula
        {
            get { return options.Object.Data[(int)TOptions.TConstants.HEADLOSS]; }
            // The assigned value must be one of ModelConstants.HeadlossFormulaNames; this is
            // enforced through SetListProp.
            set { options.SetListProp((int)TOptions.TConstants.HEADLOSS, ModelConstants.HeadlossFormulaNames, value); }
        }
        public object SpecificGravity
        {
            // Like every numeric option in this file, the getter returns the stored text, so a
            // script must convert it before doing arithmetic with it.
            get { return options.Object.Data[(int)TOptions.TConstants.SPECGRAV]; }
            set { options.SetVauleProp((int)TOptions.TConstants.SPECGRAV, value); }
        }
        public object RelativeViscosity
        {
            get { return options.Object.Data[(int)TOptions.TConstants.VISCOS]; }
            set { options.SetVauleProp((int)TOptions.TConstants.VISCOS, value); }
        }
        public object MaxTrials
        {
            get { return options.Object.Data[(int)TOptions.TConstants.TRIALS]; }
            set { options.SetVauleProp((int)TOptions.TConstants.TRIALS, value); }
        }
        public object Accuracy
        {
            get { return options.Object.Data[(int)TOptions.TConstants.ACCURACY]; }
            set { options.SetVauleProp((int)TOptions.TConstants.ACCURACY, value); }
        }
        public string IfUnbalancedAction
        {
            get { return options.Object.Data[(int)TOptions.TConstants.UNBALANCED]; }
            // Limited to ModelConstants.UnbalancedNames; StatusReport below works the same way
            // with StatusReportNames.
            set { options.SetListProp((int)TOptions.TConstants.UNBALANCED, ModelConstants.UnbalancedNames, value); }
        }
        public string DefaultPattern
        {
            get { return options.Object.Data[(int)TOptions.TConstants.PATTERN]; }
            // Stored with SetNameProp, the same helper used for TraceNode and PricePattern.
            set { options.SetNameProp((int)TOptions.TConstants.PATTERN, value); }
        }
        public object DemandMultiplier
        {
            get { return options.Object.Data[(int)TOptions.TConstants.DEMANDMULT]; }
            set { options.SetVauleProp((int)TOptions.TConstants.DEMANDMULT, value); }
        }
        public object EmitterExp
        {
            get { return options.Object.Data[(int)TOptions.TConstants.EMITEREXPON]; }
            set { options.SetVauleProp((int)TOptions.TConstants.EMITEREXPON, value); }
        }
        public string StatusReport
        {
            get { return options.Object.Data[(int)TOptions.TConstants.STATUSREPORT]; }
            set { options.SetListProp((int)TOptions.TConstants.STATUSREPORT, ModelConstants.StatusReportNames, value); }
        }
        public object CheckFrequency
        {
            get { return options.Object.Data[(int)TOptions.TConstants.CHECKFREQ]; }
            set { options.SetVauleProp((int)TOptions.TConstants.CHECKFREQ, value); }
        }
        public object MaxCheckNumber
        {
            get { return options.Object.Data[(int)TOptions.TConstants.MAXCHKNUM]; }
            set { options.SetVauleProp((int)TOptions.TConstants.MAXCHKNUM, value); }
        }
        public object DampLimit
        {
            get { return options.Object.Data[(int)TOptions.TConstants.DAMPLIMIT]; }
            set { options.SetVauleProp((int)TOptions.TConstants.DAMPLIMIT, value); }
        }
        public object MaxHeadError
        {
            get { return options.Object.Data[(int)TOptions.TConstants.MAXHEADERR]; }
            // The version check runs first. If it throws, MaxHeadError is left unchanged;
            // MaxFlowChange, DemandModel, MinPressure, RequiredPressure and PressureExp follow the
            // same order.
            set { PyEPANETTank.CheckVersion2_2(options.Project, "MaxHeadError");
                options.SetVauleProp((int)TOptions.TConstants.MAXHEADERR, value); }
        }
        public object MaxFlowChange
        {
            get { return options.Object.Data[(int)TOptions.TConstants.MAXFLOWERR]; }
            set
            {
                PyEPANETTank.CheckVersion2_2(options.Project, "MaxFlowChange");
                options.SetVauleProp((int)TOptions.TConstants.MAXFLOWERR, value);
            }
        }
        public string DemandModel
        {
            get { return options.Object.Data[(int)TOptions.TConstants.DEMANDMODEL]; }
            // The version check comes first, then the value must be one of
            // ModelConstants.DemandModelNames.
            set { PyEPANETTank.CheckVersion2_2(options.Project, "DemandModel");
                options.SetListProp((int)TOptions.TConstants.DEMANDMODEL, ModelConstants.DemandModelNames, value); }
        }
        public object MinPressure
        {
            get { return options.Object.Data[(int)TOptions.TConstants.MINPRESSURE]; }
            set
            {
                PyEPANETTank.CheckVersion2_2(options.Project, "MinPressure");
                options.SetVauleProp((int)TOptions.TConstants.MINPRESSURE, value);
            }
        }
        public object RequiredPressure
        {
            get { return options.Object.Data[(int)TOptions.TConstants.REQPRESSURE]; }
            set
            {
                PyEPANETTank.CheckVersion2_2(options.Project, "RequiredPressure");
                options.SetVauleProp((int)TOptions.TConstants.REQPRESSURE, value);
            }
        }
        public object PressureExp
        {
            get { return options.Object.Data[(int)TOptions.TConstants.PRESSURE_EXP]; }
            set
            {
                PyEPANETTank.CheckVersion2_2(options.Project, "PressureExp");
                options.SetVauleProp((int)TOptions.TConstants.PRESSURE_EXP, value);
            }
        }
    }

    /// <summary>
    /// Water quality settings. Parameter is written with SetProp, so unlike MassUnits it is not
    /// matched against a list in this class.
    /// </summary>
    public class PyQuality
    {
        PyNonVisualObject options;
        public PyQuality(PyNonVisualObject options)
        {
            this.options = options;
        }
        public string Parameter
        {
            get { return options.Object.Data[(int)TOptions.TConstants.PARAMETER]; }
            set { options.SetProp((int)TOptions.TConstants.PARAMETER, value); }
        }
        public string MassUnits
        {
            get { return options.Object.Data[(int)TOptions.TConstants.MASS_UNITS]; }
            // Limited to ModelConstants.ConcentrationUnitNames.
            set { options.SetListProp((int)TOptions.TConstants.MASS_UNITS, ModelConstants.ConcentrationUnitNames, value); }
        }
        public object RelativeDiffusivity
        {
            get { return options.Object.Data[(int)TOptions.TConstants.RELATIVE_DIFF]; }
            set { options.SetVauleProp((int)TOptions.TConstants.RELATIVE_DIFF, value); }
        }
        public string TraceNode
        {
            get { return options.Object.Data[(int)TOptions.TConstants.TRACE_NODE]; }
            set { options.SetNameProp((int)TOptions.TConstants.TRACE_NODE, value); }
        }
        public object QualityTolerance
        {
            get { return options.Object.Data[(int)TOptions.TConstants.QUAL_TOL]; }
            set { options.SetVauleProp((int)TOptions.TConstants.QUAL_TOL, value); }
        }
    }

    /// <summary>
    /// Reaction settings. BulkReactionOrder takes a number, while WallReactionOrder must be one of
    /// ModelConstants.ReactionOrderChoices.
    /// </summary>
    public class PyReaction
    {
        PyNonVisualObject options;
        public PyReaction(PyNonVisualObject options)
        {
            this.options = options;
        }
        public object BulkReactionOrder
        {
            get { return options.Object.Data[(int)TOptions.TConstants.BULK_ORDER]; }
            set { options.SetVauleProp((int)TOptions.TConstants.BULK_ORDER, value); }
        }
        public string WallReactionOrder
        {
            get { return options.Object.Data[(int)TOptions.TConstants.WALL_ORDER]; }
            set { options.SetListProp((int)TOptions.TConstants.WALL_ORDER, ModelConstants.ReactionOrderChoices, value); }
        }
        public object GlobalBulkCoeff
        {
            get { return options.Object.Data[(int)TOptions.TConstants.BULK_COEFF]; }
            set { options.SetVauleProp((int)TOptions.TConstants.BULK_COEFF, value); }
        }
        public object GlobalWallCoeff
        {
            get { return options.Object.Data[(int)TOptions.TConstants.WALL_COEFF]; }
            set { options.SetVauleProp((int)TOptions.TConstants.WALL_COEFF, value); }
        }
        public object LimitingConcentration
        {
            get { return options.Object.Data[(int)TOptions.TConstants.LIMIT_CONC]; }
            set { options.SetVauleProp((int)TOptions.TConstants.LIMIT_CONC, value); }
        }
        public object WallCoeffCorrelation
        {
            get { return options.Object.Data[(int)TOptions.TConstants.WALL_CORREL]; }
            set { options.SetVauleProp((int)TOptions.TConstants.WALL_CORREL, value); }
        }
    }

    /// <summary>
    /// Time settings held as strings. Every setter except Statistic uses SetProp, so this class
    /// does not check the format of the time text; Statistic must be one of
    /// ModelConstants.StatisticNames.
    /// </summary>
    public class PyTime
    {
        PyNonVisualObject options;
        public PyTime(PyNonVisualObject options)
        {
            this.options = options;
        }
        public string TotalDuration
        {
            get { return options.Object.Data[(int)TOptions.TConstants.DURATION]; }
            set { options.SetProp((int)TOptions.TConstants.DURATION, value); }
        }
        public string HydraulicTimeStep
        {
            get { return options.Object.Data[(int)TOptions.TConstants.HYDSTEP]; }
            set { options.SetProp((int)TOptions.TConstants.HYDSTEP, value); }
        }
        public string QualityTimeStep
        {
            get { return options.Object.Data[(int)TOptions.TConstants.QUALSTEP]; }
            set { options.SetProp((int)TOptions.TConstants.QUALSTEP, value); }
        }
        public string PatternTimeStep
        {
            get { return options.Object.Data[(int)TOptions.TConstants.PATSTEP]; }
            set { options.SetProp((int)TOptions.TConstants.PATSTEP, value); }
        }
        public string PatternStartTime
        {
            get { return options.Object.Data[(int)TOptions.TConstants.PATSTART]; }
            set { options.SetProp((int)TOptions.TConstants.PATSTART, value); }
        }
        public string ReportingTimeStep
        {
            get { return options.Object.Data[(int)TOptions.TConstants.RPTSTEP]; }
            set { options.SetProp((int)TOptions.TConstants.RPTSTEP, value); }
        }
        public string ReportStartTime
        {
            get { return options.Object.Data[(int)TOptions.TConstants.RPTSTART]; }
            set { options.SetProp((int)TOptions.TConstants.RPTSTART, value); }
        }
        public string StartingTimeOfDay
        {
            get { return options.Object.Data[(int)TOptions.TConstants.STARTTIME]; }
            set { options.SetProp((int)TOptions.TConstants.STARTTIME, value); }
        }
        public string Statistic
        {
            get { return options.Object.Data[(int)TOptions.TConstants.STATISTIC]; }
            set { options.SetListProp((int)TOptions.TConstants.STATISTIC, ModelConstants.StatisticNames, value); }
        }
    }

    /// <summary>
    /// Global energy settings. PricePattern is stored as a name and the other three as numbers.
    /// </summary>
    public class PyEnergy
    {
        PyNonVisualObject options;
        public PyEnergy(PyNonVisualObject options)
        {
            this.options = options;
        }
        public object PumpEfficiency
        {
            get { return options.Object.Data[(int)TOptions.TConstants.PUMP_EFFIC]; }
            set { options.SetVauleProp((int)TOptions.TConstants.PUMP_EFFIC, value); }
        }
        public object EnergyPricePerKwh
        {
            get { return options.Object.Data[(int)TOptions.TConstants.PRICE]; }
            set { options.SetVauleProp((int)TOptions.TConstants.PRICE, value); }
        }
        public string PricePattern
        {
            get { return options.Object.Data[(int)TOptions.TConstants.PRICEPATTERN]; }
            set { options.SetNameProp((int)TOptions.TConstants.PRICEPATTERN, value); }
        }
        public object DemandCharge
        {
            get { return options.Object.Data[(int)TOptions.TConstants.DEMANDCHARGE]; }
            set { options.SetVauleProp((int)TOptions.TConstants.DEMANDCHARGE, value); }
        }
    }
}

/*
 * Exposes a conduit link to Python scripts as typed properties over the link's string array
 * TheLink.Data and its optional inlet record in TheLink.Inlet. Getters read a fixed slot,
 * converting numeric slots to number objects and returning name and list slots as raw strings.
 * Each setter passes the same slot index, with the matching field definitions, to an inherited
 * Set*Field helper, so the index and the field list must agree. Setters that change the drawn
 * geometry redraw it, and the Street and inlet properties require SWMM 5.2.1 or later when the
 * link belongs to the current project.
 */
using System;

namespace PCSWMM.Scripts {
    /// <summary>
    /// The editor representation of a conduit for an active model in PCSWMM.
    /// </summary>
    /// <example code=".py">
    /// from pcswmm import app, PyConduit
    /// project = app.getCurrentModel()
    /// conduit = project.getLink("1001")
    /// conduit.Inlet = "Generic2x1" #SWMM 5.2.1 or later only
    /// </example>
    public class PyConduit : PyLink {
        /// <summary>
        /// Only code in this assembly can construct it. Each property uses the same index into
        /// TheLink.Data as into FieldCatalog.GetConduitFields(), so the two must stay aligned.
        /// </summary>
        internal PyConduit(TLink aLink, TBaseProject project) : base(aLink, project) { }

        /// <summary>
        /// Length and both offsets change how the link is drawn, so after storing the value their
        /// setters redraw the link shape, but only for the project open in the main form; if
        /// MainForm is null, nothing is redrawn.
        /// </summary>
        public Object Length {
            get { return AppHelpers.ToNumberObject(TheLink.Data[5]); }
            set {
                SetValueField(FieldCatalog.GetConduitFields(), 5, value);
                if (IsCurrentProject) AppContext.MainForm?.RefreshShape(TheLink.GetLinkShape(), null);
            }
        }
        /// <summary>
        /// Plain numeric fields like this one only store the value through SetValueField and are
        /// read back through ToNumberObject, with no redraw.
        /// </summary>
        public Object Roughness {
            get { return AppHelpers.ToNumberObject(TheLink.Data[6]); }
            set { SetValueField(FieldCatalog.GetConduitFields(), 6, value); }
        }
        public Object InletOffset {
            get { return AppHelpers.ToNumberObject(TheLink.Data[7]); }
            set {
                SetValueField(FieldCatalog.GetConduitFields(), 7, value);
                if (IsCurrentProject) AppContext.MainForm?.RefreshShape(TheLink.GetLinkShape(), null);
            }
        }
        public Object OutletOffset {
            get { return AppHelpers.ToNumberObject(TheLink.Data[8]); }
            set {
                SetValueField(FieldCatalog.GetConduitFields(), 8, value);
                if (IsCurrentProject) AppContext.MainForm?.RefreshShape(TheLink.GetLinkShape(), null);
            }
        }
        public Object InitialFlow {
            get { return AppHelpers.ToNumberObject(TheLink.Data[9]); }
            set { SetValueField(FieldCatalog.GetConduitFields(), 9, value); }
        }
        public Object FlowLimit {
            get { return AppHelpers.ToNumberObject(TheLink.Data[10]); }
            set { SetValueField(FieldCatalog.GetConduitFields(), 10, value); }
        }
        public Object EntryLossCoeff {
            get { return AppHelpers.ToNumberObject(TheLink.Data[11]); }
            set { SetValueField(FieldCatalog.GetConduitFields(), 11, value); }
        }
        public Object ExitLossCoeff {
            get { return AppHelpers.ToNumberObject(TheLink.Data[12]); }
            set { SetValueField(FieldCatalog.GetConduitFields(), 12, value); }
        }
        public Object AvgLossCoeff {
            get { return AppHelpers.ToNumberObject(TheLink.Data[13]); }
            set { SetValueField(FieldCatalog.GetConduitFields(), 13, value); }
        }
        public Object SeepageRate {
            get { return AppHelpers.ToNumberObject(TheLink.Data[14]); }
            set { SetValueField(FieldCatalog.GetConduitFields(), 14, value); }
        }
        public string FlapGate {
            get { return TheLink.Data[15]; }
            set { SetListField(FieldCatalog.GetConduitFields(), 15, FieldCatalog.PollutantUnitValues, value); }
        }
        public string XSection {
            get { return TheLink.Data[16]; }
            set {
                // The text is first resolved to a cross-section option, and an unknown name throws
                // before anything is written. SetListField then gets the option's value list as
                // the allowed choices and opt.values[0] as the value, so the stored text is that
                // first entry, which is not necessarily the string passed in.
                var opt = FormXsect.GetOption(value);
                if (opt == null) throw new Exception("Invalid cross section: " + value);
                SetListField(FieldCatalog.GetConduitFields(), 16, opt.values, opt.values[0]);
            }
        }
        public Object Geom1 {
            get { return AppHelpers.ToNumberObject(TheLink.Data[17]); }
            set { SetValueField(FieldCatalog.GetConduitFields(), 17, value); }
        }
        public Object Geom2 {
            get { return AppHelpers.ToNumberObject(TheLink.Data[18]); }
            set { SetValueField(FieldCatalog.GetConduitFields(), 18, value); }
        }
        public Object Geom3 {
            get { return AppHelpers.ToNumberObject(TheLink.Data[19]); }
            set { SetValueField(FieldCatalog.GetConduitFields(), 19, value); }
        }
        public Object Geom4 {
            get { return AppHelpers.ToNumberObject(TheLink.Data[20]); }
            set { SetValueField(FieldCatalog.GetConduitFields(), 20, value); }
        }
        public Object Barrels {
            // The setter runs the value through checkBarrels and uses this field's label in any
            // error message.
            get { return AppHelpers.ToIntOrZero(TheLink.Data[21]); }
            set { SetValueField(FieldCatalog.GetConduitFields(), 21, checkBarrels(value, FieldCatalog.GetConduitFields()[21].Label)); }
        }
        /// <summary>
        /// Accepts a Python int unchanged, or else a boxed .NET int. The (int) cast is an unbox, so
        /// a boxed double such as 2.0, a string "2", or null all throw. The catch turns that into a
        /// localized error naming the attribute, the value, a display label and the link ID.
        /// </summary>
        private object checkBarrels(Object value, string attr) {
            try {
                if (value is Python.Runtime.PyInt) return value;
                return (int)value;
            } catch {
                throw new Exception(string.Format(StringTable.GetLocalizedString("3682"), attr, value, AppConstants.DisplayLabels()[5], TheLink.ID));
            }
        }
        public string Transect {
            get { return TheLink.Data[22]; }
            set { SetNameField(FieldCatalog.GetConduitFields(), 22, value); }
        }
        public string Street {
            get {
                // The version check runs only when the link belongs to the current project; for
                // any other project the value is read and written without it.
                if (IsCurrentProject && !AppContext.MainForm.IsSwmm521OrLater()) throw new Exception("PyConduit.Street only applies to SWMM5.2.1 or later.");
                return TheLink.Data[26]; 
            }
            set {
                if (IsCurrentProject && !AppContext.MainForm.IsSwmm521OrLater()) throw new Exception("PyConduit.Street only applies to SWMM5.2.1 or later.");
                SetNameField(FieldCatalog.GetConduitFields(), 26, value);
            }
        }
        public string ShapeCurve {
            get { return TheLink.Data[23]; }
            set { SetNameField(FieldCatalog.GetConduitFields(), 23, value); }
        }
        public Object CulvertCode {
            get { return TheLink.Data[24]; }
            set { SetField(FieldCatalog.GetConduitFields(), 24, checkCulvert(value)); }
        }
        private Object checkCulvert(Object value) {
            try {
                // A null or empty value is stored as an empty string. Anything else must pass
                // Convert.ToInt32, so "5" gives 5, a double 4.5 rounds to the even 4, and "abc" or
                // an out-of-range value throws and is rethrown as an invalid culvert code.
                if (string.IsNullOrEmpty(value == null ? null : value.ToString())) return string.Empty; //this is allowed!
                return Convert.ToInt32(value);
            } catch {
                throw new Exception("Invalid culvert code: " + (value == null ? null : value.ToString()));
            }
        }
        public string Inlet {
            get {
                // With no inlet, this returns null (0 for the numeric inlet properties) before the
                // version check, so such reads do not throw on an older SWMM version. The check
                // applies only once an inlet exists.
                if (TheLink.Inlet == null) return null;
                checkSWMM521("Inlet", false);
                return TheLink.Inlet.Data[0];
            }
            set { 
                // Passing true creates an empty inlet record when none exists, so the first inlet
                // property written brings the inlet into being. After the write, the inlet shape
                // is rebuilt from the link shape.
                checkSWMM521("Inlet", true);
                PyValidate.CheckName(value);
                SetField(FormInletUsage.GetInletProperties(), 0, value);
                TheLink.UpdateInletShape(TheLink.GetLinkShape());
            }
        }
        /// <summary>
        /// Throws, naming the property, when the current project uses a SWMM version before 5.2.1.
        /// With initInlet true it also attaches a new TInletUsage when the link has none; getters
        /// pass false, so reading never creates one.
        /// </summary>
        private void checkSWMM521(string name, bool initInlet = false) {
            if (IsCurrentProject && !AppContext.MainForm.IsSwmm521OrLater()) throw new Exception(string.Format("PyConduit.{0} only applies to SWMM5.2.1 or later.", name));
            if (initInlet) {
                if (TheLink.Inlet == null) TheLink.Inlet = new TInletUsage();
            }
        }
        public string InletCaptureNode {
            get { 
                if (TheLink.Inlet == null) return null;
                checkSWMM521("InletCaptureNode", false);
                return TheLink.Inlet.Data[1]; }
            set { 
                checkSWMM521("InletCaptureNode", true);
                PyValidate.CheckName(value);
                SetField(FormInletUsage.GetInletProperties(), 1, value);
                TheLink.UpdateInletShape(TheLink.GetLinkShape());
            }
        }
        public Object InletNumber {
            get {
                if (TheLink.Inlet == null) return 0;
                checkSWMM521("InletNumber", false);
                return AppHelpers.ToIntOrZero(TheLink.Inlet.Data[2]); }
            set {
                checkSWMM521("InletNumber", true);
                // The inlet count goes through checkBarrels, so it must be an int, and the inlet
                // field's label is used in the error.
                SetValueField(FormInletUsage.GetInletProperties(), 2, checkBarrels(value, FormInletUsage.GetInletProperties()[2].Label));
            }
        }
        public Object InletPercentClogged {
            get { 
                if (TheLink.Inlet == null) return 0;
                checkSWMM521("InletPercentClogged", false);
                return AppHelpers.ToNumberObject(TheLink.Inlet.Data[3]); }
            set {
                checkSWMM521("InletPercentClogged", true);
                SetValueField(FormInletUsage.GetInletProperties(), 3, value);
            }
        }
        public Object InletFlowRestriction {
            get { 
                if (TheLink.Inlet == null) return 0;
                checkSWMM521("InletFlowRestriction", false);
                return AppHelpers.ToNumberObject(TheLink.Inlet.Data[4]); }
            set {
                checkSWMM521("InletFlowRestriction", true);
                SetValueField(FormInletUsage.GetInletProperties(), 4, value);
            }
        }
        public Object InletDepressionHeight {
            get { 
                if (TheLink.Inlet == null) return 0;
                checkSWMM521("InletDepressionHeight", false);
                return AppHelpers.ToNumberObject(TheLink.Inlet.Data[5]); }
            set {
                checkSWMM521("InletDepressionHeight", true);
                SetValueField(FormInletUsage.GetInletProperties(), 5, value);
            }
        }
        public Object InletDepressionWidth {
            get { 
                if (TheLink.Inlet == null) return 0;
                checkSWMM521("InletDepressionWidth", false);
                return AppHelpers.ToNumberObject(TheLink.Inlet.Data[6]); }
            set {
                checkSWMM521("InletDepressionWidth", true);
                SetValueField(FormInletUsage.GetInletProperties(), 6, value);
            }
        }
        public string InletPlacement {
            get { 
                if (TheLink.Inlet == null) return null;
                checkSWMM521("InletPlacement", false);
                return TheLink.Inlet.Data[7];}
            set {
                checkSWMM521("InletPlacement", true);
                // Placement is limited to FormInletUsage.ModeNames by SetListField.
                SetListField(FormInletUsage.GetInletProperties(), 7, FormInletUsage.ModeNames, value);
            }
        }
    }
}

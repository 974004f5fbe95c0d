/*
 * Exposes a project's simulation options and reporting lists to scripts. Most properties read or
 * write one text slot of options.Data at a fixed index, parsing numbers on read. Setters validate
 * through PyValidate and then call setOption, which writes only on a real change and then calls
 * changed(). changed() refreshes the main form's status only when this wrapper's project was the
 * main form's project at construction. For that current project, flow units, link offset type and
 * infiltration model are handed to the main form on its UI thread through Invoke; for other
 * projects they are written directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PCSWMM;
using System.Windows.Forms;

namespace PCSWMM.Scripts
{
    public class PySWMMOption
    {
        private const int None_Index = 0;
        private const int Full_Index = 2;

        private TProject project;
        private TOptions options;
        /// <summary>
        /// Captured once in the constructor; a later project switch in the main form does not
        /// update it.
        /// </summary>
        private bool isCurrentProject;


        public object Events
        {
            get
            {
                return getEvents();
            }
            set
            {
                setEvents(value);
            }
        }

        /// <summary>
        /// Builds a fresh list from project.Events on every read, so editing the returned list does
        /// not change the project until it is assigned back through Events.
        /// </summary>
        private object getEvents()
        {
            PyEvent o;
            List<PyEvent> events = new List<PyEvent>();

            List<string> keys = new List<string>();
            int count = 0;

            for (int i = 0; i < project.Events.Count; i++)
            {
                string line = project.Events[i];

                // Lines shorter than two characters are skipped.
                if (!string.IsNullOrEmpty(line) && line.Length >= 2)
                {
                    o = new PyEvent();

                    // A leading ';' marks a disabled event: Use becomes false and the marker is
                    // removed before the fields are split.
                    if (line[0] == ';')
                    {
                        o.Use = false;
                        line = line.Substring(1);
                    }
                    else
                    {
                        o.Use = true;
                    }

                    AppHelpers.SplitQuotedFields(line, ref keys, ref count);
                    // Lines with fewer than four fields are dropped, and fields past the fourth
                    // are ignored. The first four are, in order, start date, start time, end date
                    // and end time.
                    if (count >= 4)
                    {
                        o.StartDate = keys[0];
                        o.StartTime = keys[1];
                        o.EndDate = keys[2];
                        o.EndTime = keys[3];

                        events.Add(o);
                    }
                }
            }

            return events;
        }

        private void setEvents(object events)
        {
            // Existing events are cleared first, so assigning null or an empty list removes all of
            // them.
            project.Events.Clear();

            List<PyEvent> eventsList = PCSWMMpy.GetArray<PyEvent>(events);

            if (eventsList != null && eventsList.Count > 0)
            {
                for (int i = 0; i < eventsList.Count; i++)
                {
                    // Events that fail IsValid are skipped without error; the rest are stored as
                    // their ToString text.
                    if (eventsList[i].IsValid())
                    {
                        project.Events.Add(eventsList[i].ToString());
                    }
                }
            }

            // changed() runs even when no event was added.
            changed();
        }


        internal PySWMMOption(TProject project, TOptions options)
        {
            this.project = project;
            this.options = options;

            // With no main form, the null-conditional gives null, so the flag is false for any
            // non-null project.
            isCurrentProject = object.ReferenceEquals(project, AppContext.MainForm?.GetProject());
        }

        //Properties
        public string FlowUnits
        {
            get
            {
                return options.Data[0];
            }

            set
            {
                // The keyword returned by PyValidate.CheckList, not the raw argument, is what gets
                // compared and stored.
                string new_flow_unit = PyValidate.CheckList(FieldCatalog.FlowUnitValues, value);

                // For the current project, the new unit goes to the main form's SwitchProject on
                // its UI thread, and only when it differs, case-insensitively and trimmed, from
                // the stored one. In that case options.Data[0] is not written here.
                if (isCurrentProject)
                {
                    FormMain mainForm = AppContext.MainForm;

                    if (!AppHelpers.EqualsIgnoreCaseTrimmed(new_flow_unit, options.Data[0]))
                    {
                        mainForm.Invoke(new Action<string>(mainForm.SwitchProject), new object[] { new_flow_unit });
                    }
                }
                else
                {
                    // For other projects the slot is written directly, without calling changed().
                    options.Data[0] = new_flow_unit;
                }
            }
        }

        /// <summary>
        /// OffsetType and InfilModel have no setters here; they change through the link_offset_type
        /// indexer and set_infil_model.
        /// </summary>
        public string OffsetType
        {
            get
            {
                return options.Data[27];
            }
        }

        public string InfilModel
        {
            get
            {
                return options.Data[1];
            }
        }

        public string RoutingMethod
        {
            get
            {
                return options.Data[2];
            }

            set
            {
                // Keyword setters store the value returned by PyValidate.CheckList rather than the
                // argument as given.
                string newString = PyValidate.CheckList(FieldCatalog.RoutingModelKeywords, value);
                setOption(2, newString);
            }
        }

        public string AllowPonding
        {
            get
            {
                return options.Data[16];
            }

            set
            {
                string newString = PyValidate.CheckList(FieldCatalog.PollutantUnitValues, value);
                setOption(16, newString);
            }
        }

        public object MinConduitSlope
        {
            get
            {
                // Numeric getters return the slot parsed as a double, or 0 when the helper cannot
                // parse it. Setters store the text returned by PyValidate.CheckNumber.
                return AppHelpers.ParseDoubleOrZero(options.Data[28]);
            }

            set
            {
                setOption(28,  PyValidate.CheckNumber(value));
            }
        }

        /// <summary>
        /// The start, report and end dates and times are stored as given, with no format check.
        /// </summary>
        public string StartDate
        {
            get
            {
                return options.Data[3];
            }

            set
            {
                setOption(3, value);
            }
        }

        public string StartTime
        {
            get
            {
                return options.Data[4];
            }

            set
            {
                setOption(4, value);
            }
        }

        public string StartReportDate
        {
            get
            {
                return options.Data[5];
            }

            set
            {
                setOption(5, value);
            }
        }

        public string StartReportTime
        {
            get
            {
                return options.Data[6];
            }

            set
            {
                setOption(6, value);
            }
        }

        public string EndDate
        {
            get
            {
                return options.Data[7];
            }

            set
            {
                setOption(7, value);
            }
        }

        public string EndTime
        {
            get
            {
                return options.Data[8];
            }

            set
            {
                setOption(8, value);
            }
        }

        public double SimulationDuration
        {
            get
            {
                // Read from options.GetDurationSeconds(true). The setter hands the value to
                // options.ShiftStartTime and calls changed() without comparing the old and new
                // values.
                return options.GetDurationSeconds(true);
            }
            set
            {
                options.ShiftStartTime(value);

                changed();
            }
        }

        public string StartSweepOn
        {
            get
            {
                return options.Data[9];
            }

            set
            {
                setOption(9, value);
            }
        }

        public string EndSweepOn
        {
            get
            {
                return options.Data[10];
            }

            set
            {
                setOption(10, value);
            }
        }

        public double AntecedentDryDays
        {
            get
            {
                return AppHelpers.ParseDoubleOrZero(options.Data[11]);
            }

            set
            {
                // Stored as the double's ToString text.
                setOption(11, value.ToString());
            }
        }

        public string SimulationPeriodFromTimeSeries
        {
            get
            {
                // Reads always return an empty string; only assignment has an effect.
                return string.Empty;
            }

            set
            {
                TObject objTimeseries;

                // Looks the name up in project.Lists[22]. A missing name, or an entry that isn't a
                // TTimeseries, throws with the series name in the message.
                project.Lists[22].TryGetValue(value, out objTimeseries);

                TTimeseries timeseries = objTimeseries as TTimeseries;
                if (timeseries == null)
                {
                    throw new Exception(string.Format("Timeseries '{0}' not found.", value));
                }

                // The date range is set by the project itself; this setter does not call
                // changed().
                project.TrySetDateRangeFromSeries(timeseries, 0, 0);
            }
        }

        //-------- Flags ----------
        public bool IgnoreRainfall
        {
            get
            {
                // The flags go through getBoolean and setBoolean. Their slots run from 29 to 34
                // but not in property order.
                return getBoolean(29);
            }

            set
            {
                setBoolean(29, value);
            }
        }

        public bool IgnoreFlowRouting
        {
            get
            {
                return getBoolean(32);
            }

            set
            {
                setBoolean(32, value);
            }
        }

        public bool IgnoreSnowmelt
        {
            get
            {
                return getBoolean(30);
            }

            set
            {
                setBoolean(30, value);
            }
        }

        public bool IgnoreGW
        {
            get
            {
                return getBoolean(31);
            }

            set
            {
                setBoolean(31, value);
            }
        }

        public bool IgnoreRDII
        {
            get
            {
                return getBoolean(34);
            }

            set
            {
                setBoolean(34, value);
            }
        }

        public bool IgnoreQuality
        {
            get
            {
                return getBoolean(33);
            }

            set
            {
                setBoolean(33, value);
            }
        }

        public bool IgnoreWaterage
        {
            get
            {
                // Inverted flag: it is true when slot 43 holds "NO", and assigning true stores
                // "NO". For example, a slot holding "YES" reads as false.
                return AppHelpers.EqualsIgnoreCaseTrimmed(options.Data[43], "NO");
            }

            set
            {
                string newString = value ? "NO" : "YES";
                setOption(43, newString);
            }
        }


        private bool getBoolean(int index)
        {
            // Only "YES", in any case and with surrounding spaces trimmed, reads as true; empty,
            // null or other text reads as false.
            return AppHelpers.EqualsIgnoreCaseTrimmed(options.Data[index], "YES");
        }
        private void setBoolean(int index, bool value)
        {
            string newString = value ? "YES" : "NO";
            setOption(index, newString);
        }



        public string ReportStep
        {
            get
            {
                // Step values are stored as raw text without validation. WetStep uses slot 13 and
                // DryStep uses slot 14.
                return options.Data[12];
            }

            set
            {
                setOption(12, value);
            }
        }

        public string DryStep
        {
            get
            {
                return options.Data[14];
            }

            set
            {
                setOption(14, value);
            }
        }

        public string WetStep
        {
            get
            {
                return options.Data[13];
            }

            set
            {
                setOption(13, value);
            }
        }

        public string RuleStep
        {
            get
            {
                return options.Data[42];
            }

            set
            {
                setOption(42, value);
            }
        }

        public object RoutingStep
        {
            get
            {
                return options.Data[15];
            }

            set
            {
                // Any object is accepted and stored as its ToString text; null stores null.
                setOption(15, value?.ToString());
            }
        }

        public string SkipSteadyFlow
        {
            get
            {
                return options.Data[22];
            }

            set
            {
                setOption(22, PyValidate.CheckList(FieldCatalog.PollutantUnitValues, value));
            }
        }

        public object SystemFlowTolerance
        {
            get
            {
                return AppHelpers.ParseDoubleOrZero(options.Data[37]);
            }

            set
            {
                setOption(37, PyValidate.CheckNumber(value));
            }
        }

        public object LateralFlowTolerance
        {
            get
            {
                return AppHelpers.ParseDoubleOrZero(options.Data[38]);
            }

            set
            {
                setOption(38, PyValidate.CheckNumber(value));
            }
        }


        public string DWInertialTerms
        {
            get
            {
                return options.Data[17];
            }

            set
            {
                // Scripts assign Keep, Dampen or Ignore, but the slot stores NONE, FULL or
                // PARTIAL. The getter therefore returns the stored keyword, not the word that was
                // assigned.
                string term = PyValidate.CheckList(InertialTerms, value);
                setOption(17, getInertialTerm(term));
            }
        }

        private string getInertialTerm(string term)
        {
            // The index into InertialTerms decides the result: 0 (Keep) gives NONE, 2 (Ignore)
            // gives FULL, and any other index, including Dampen's 1, gives PARTIAL.
            int index = AppHelpers.FindPrefixIndex(term, InertialTerms, 4);
            if (index == 0)
            {
                return "NONE";
            }
            if (index == 2)
            {
                return "FULL";
            }
            return "PARTIAL";
        }

        public string DWNormalFlowCriterion
        {
            get
            {
                return options.Data[21];
            }

            set
            {
                //"SLOPE", "FROUDE", "BOTH", "NONE"
                if (object.ReferenceEquals(project, AppContext.MainForm?.GetProject())
                    && AppHelpers.EqualsIgnoreCaseTrimmed(value, "NONE")
                    && SwmmVersions.GetNumber(AppContext.MainForm.gclass1_0.tswmm_0) < 5.2002E+4)
                {
                    throw new Exception(string.Format("{0} is invalid value.", value));
                }

                // Otherwise the value must pass the SLOPE, FROUDE, BOTH or NONE list.
                setOption(21, PyValidate.CheckList(FlowTerms, value));
            }
        }

        public string DWForcemainEq
        {
            get
            {
                return options.Data[26];
            }

            set
            {
                setOption(26, PyValidate.CheckList(ForcemainTerms, value));
            }
        }

        public string SurchargeMethod
        {
            get
            {
                return options.Data[41];
            }

            set
            {
                setOption(41, PyValidate.CheckList(FieldCatalog.SurchargeMethodKeywords, value));
            }
        }

        public object VariableTimeStepPercent
        {
            get
            {
                return AppHelpers.ParseDoubleOrZero(options.Data[18]);
            }

            set
            {
                setOption(18, PyValidate.CheckNumber(value));
            }
        }

        public object MinVariableStep
        {
            get
            {
                return AppHelpers.ParseDoubleOrZero(options.Data[39]);
            }

            set
            {
                setOption(39, PyValidate.CheckNumber(value));
            }
        }

        public object ConduitLengtheningStep
        {
            get
            {
                return AppHelpers.ParseDoubleOrZero(options.Data[19]);
            }

            set
            {
                setOption(19, PyValidate.CheckNumber(value));
            }
        }

        public object MinNodeSurfaceArea
        {
            get
            {
                return AppHelpers.ParseDoubleOrZero(options.Data[20]);
            }

            set
            {
                setOption(20, PyValidate.CheckNumber(value));
            }
        }

        public object MaxTrialsPerStep
        {
            get
            {
                return AppHelpers.ToIntOrZero(options.Data[35]);
            }

            set
            {
                // The text returned by CheckNumber is discarded; the value is converted by
                // ToIntOrZero and stored as integer text. Threads does the same.
                PyValidate.CheckNumber(value);
                int newvalue = AppHelpers.ToIntOrZero(value);
                setOption(35, newvalue.ToString());
            }
        }

        public object HeadConvergenceTolerance
        {
            get
            {
                return AppHelpers.ParseDoubleOrZero(options.Data[36]);
            }

            set
            {
                setOption(36, PyValidate.CheckNumber(value));
            }
        }

        public object Threads
        {
            get
            {
                return AppHelpers.ToIntOrZero(options.Data[40]);
            }

            set
            {
                PyValidate.CheckNumber(value);
                int newvalue = AppHelpers.ToIntOrZero(value);
                setOption(40, newvalue.ToString());
            }
        }


        private void setOption(int attr_Index, string value)
        {
            // This is an ordinal string comparison, so "yes" replacing "YES" counts as a change.
            // An identical value neither writes nor refreshes.
            if (options.Data[attr_Index] != value)
            {
                options.Data[attr_Index] = value;
                changed();
            }
        }

        private void changed()
        {
            // No refresh happens for other projects, and nothing else is notified here.
            if (isCurrentProject)
            {
                AppContext.MainForm?.RefreshStatusSafe(true);
            }
        }

        public object InterfaceFiles
        {
            get
            {
                return getInterfaceFiles();
            }

            set
            {
                setInterfaceFiles(value);
            }
        }

        /// <summary>
        /// Each line is parsed into a new PyInterfaceFile, and a line that doesn't split into three
        /// fields yields an entry with null fields. The result is an array copy, so edits must be
        /// assigned back.
        /// </summary>
        private object getInterfaceFiles()
        {
            List<PyInterfaceFile> files = new List<PyInterfaceFile>();

            for (int i = 0; i < project.IfaceFiles.Count; i++)
            {
                PyInterfaceFile file = new PyInterfaceFile(project.IfaceFiles[i]);
                files.Add(file);
            }

            return files.ToArray();
        }

        private void setInterfaceFiles(object list)
        {
            // The script value is converted before the old lines are cleared. Every entry is then
            // written back through GetIfileString, which re-quotes the paths.
            List<PyInterfaceFile> files = PCSWMMpy.GetArray<PyInterfaceFile>(list);
            project.IfaceFiles.Clear();

            for (int i = 0; i < files.Count; i++)
            {
                project.IfaceFiles.Add(files[i].GetIfileString());
            }

            changed();
        }

        public object ReportSubcatchmentNames
        {
            get
            {
                // Returns the project's own list, so changes made to it from a script bypass
                // changed().
                return project.SubNames;
            }
            set
            {
                // Assigning a name list turns the matching report-all flag off and replaces the
                // list. Nodes and links behave the same way.
                project.ReportAllSub = false;
                project.SubNames = PCSWMMpy.GetArray<string>(value);

                changed();
            }
        }

        public object ReportNodeNames
        {
            get
            {
                return project.NodeNames;
            }
            set
            {
                project.ReportAllNodes = false;
                project.NodeNames = PCSWMMpy.GetArray<string>(value);
                changed();
            }
        }

        public object ReportLinkNames
        {
            get
            {
                return project.LinkNames;
            }
            set
            {
                project.ReportAllLinks = false;
                project.LinkNames = PCSWMMpy.GetArray<string>(value);
                changed();
            }
        }

        public bool ReportAllSubcatchments
        {
            get
            {
                return project.ReportAllSub;
            }
            set
            {
                // Acts only on a real change. Turning the flag on clears the name list, while
                // turning it off leaves the list as it is, which is empty if it was cleared
                // earlier.
                if (project.ReportAllSub != value)
                {
                    project.ReportAllSub = value;

                    if (project.ReportAllSub)
                    {
                        project.SubNames.Clear();
                    }

                    changed();
                }
            }
        }

        public bool ReportAllNodes
        {
            get
            {
                return project.ReportAllNodes;
            }
            set
            {
                if (project.ReportAllNodes != value)
                {
                    project.ReportAllNodes = value;

                    if (project.ReportAllNodes)
                    {
                        project.NodeNames.Clear();
                    }

                    changed();
                }
            }
        }

        public bool ReportAllLinks
        {
            get
            {
                return project.ReportAllLinks;
            }
            set
            {
                if (project.ReportAllLinks != value)
                {
                    project.ReportAllLinks = value;

                    if (project.ReportAllLinks)
                    {
                        project.LinkNames.Clear();
                    }

                    changed();
                }
            }
        }


        public bool ReportAverageResults
        {
            get
            {
                return options.ReportAverage;
            }
            set
            {
                // Stored as a bool on options, not in a text slot; changed() runs only on a real
                // change.
                if (options.ReportAverage != value)
                {
                    options.ReportAverage = value;
                    changed();
                }
            }
        }

        public object ReportControlActions
        {
            get
            {
                // Reads as a bool that is true only for YES.
                return stringToBool(options.Data[24]);
            }
            set
            {
                string s = checkBoolen(value);
                setOption(24, s);
            }
        }
        private bool stringToBool(string text)
        {
            return AppHelpers.EqualsIgnoreCaseTrimmed(text, "YES");
        }

        private string checkBoolen(object value)
        {
            // A bool maps to YES or NO. Any other value is converted to text, with null staying
            // null, and passed to PyValidate.CheckList, whose result is stored.
            if (value is bool)
            {
                if (!(bool)value)
                {
                    return "NO";
                }
                return "YES";
            }

            return PyValidate.CheckList(FieldCatalog.PollutantUnitValues, value?.ToString());
        }

        public object ReportInputSummary
        {
            get
            {
                return stringToBool(options.Data[25]);
            }
            set
            {
                string s = checkBoolen(value);
                setOption(25, s);
            }
        }

        /// <summary>
        /// IndexerName gives the indexer the metadata name link_offset_type, so scripts call it by
        /// that name. It is set-only, keyed by the offset keyword, and the assigned bool is the
        /// update flag.
        /// </summary>
        [System.Runtime.CompilerServices.IndexerName ("link_offset_type")]
        public bool this[string type]
        {
            set
            {
                bool updateValues = value;
                type = PyValidate.CheckList(FieldCatalog.LinkOffsetKeywords, type);
                // For the current project, the main form applies the option and refreshes on its
                // UI thread. Otherwise only slot 27 is written, the bool is ignored and changed()
                // isn't called.
                if (isCurrentProject)
                {
                    FormMain formMain = AppContext.MainForm;
                    formMain.Invoke((Action)delegate
                        {
                            formMain.ApplyDataOption(type, updateValues);
                            formMain.RefreshStatusSafe(true);
                        });
                }
                else
                {
                    project.Options.Data[27] = type;
                }
            }
        }

        public void set_infil_model(string new_model, bool value = false)
        {
            bool update_existing = value;
            // Reads the model from project.Options rather than from the options field.
            string oldModel = project.Options.Data[1];

            // The equality test runs before validation and compares the raw argument, so passing
            // the current model, in any case, returns without any check.
            if (AppHelpers.EqualsIgnoreCaseTrimmed(oldModel, new_model))
            {
                return;
            }

            new_model = PyValidate.CheckList(FieldCatalog.InfiltrationModelKeywords, new_model);
            if (isCurrentProject)
            {
                FormMain formMain = AppContext.MainForm;
                formMain.Invoke((Action)delegate
                    {
                        formMain.ChangeProjectOption(new_model, update_existing);
                    });
            }
            else
            {
                // For other projects, the model is set with SetUnitsOption, and RenameInfilModel
                // is called with the old and new names only when update_existing is true.
                project.SetUnitsOption(new_model);

                if (update_existing)
                {
                    project.RenameInfilModel(oldModel, new_model);
                }
            }
        }


        /// <summary>
        /// getInertialTerm relies on this order.
        /// </summary>
        private static readonly string[] InertialTerms = new string[3]
        {
            "Keep",
            "Dampen",
            "Ignore"
        };

        private static readonly string[] FlowTerms = new string[4]
        {
            "SLOPE",
            "FROUDE",
            "BOTH",
            "NONE"
        };

        private static readonly string[] ForcemainTerms = new string[2]
        {
            "H-W",
            "D-W"
        };
    }
}

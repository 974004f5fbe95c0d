/*
 * Wraps a freshly created TTimeseries so a script can fill it through the inherited timeseries
 * API, then show it as rainfall or build a model run from it. add_to_graph and setup_model both
 * call validateInputs first. That check tests RainFormat and RainUnits against FieldCatalog lists
 * and requires at least two points; calling add_to_graph with true then chains into setup_model.
 * Graph calls run on the main form's thread, through Invoke when needed. setup_model derives the
 * rain interval and simulation window from the series itself, starting at the project start or at
 * today's midnight.
 */
using System;
using System.Linq;

namespace PCSWMM.Scripts
{
    /// <summary>
    /// Contains the input parameters to create a custom Design Storm (DS).
    /// </summary>
    /// <remarks>
    /// This is more flexible than the other inherited DS classes as this is driven by a <see cref="TTimeseries"/> object
    /// which allows the user to simply pass on any timeseries API method to prepare this DS. Several methods are provided
    /// to simplify this for this special case, the DS tool.
    /// </remarks>
    public class PyCustomDesignStorm : PySWMMTimeSeries
    {
        /// <summary>
        /// Holds the value PyValidate.CheckList returns for the format; its position in
        /// FieldCatalog.RainFormats is the format index the graph receives.
        /// </summary>
        private string rainfallFormat;
        internal string ExternalFile;
        /// <summary>
        /// Created in the constructor and handed to the base through SetObject, so edits made
        /// through the inherited API land in the same object that is graphed and modelled.
        /// </summary>
        TTimeseries timeseries;
        /// <summary>
        /// Captured once at construction; validateInputs and getSimulationDuration read the project
        /// from it, while setup_model reads AppContext.MainForm afresh.
        /// </summary>
        FormMain mainForm;

        /// <summary>
        /// Gets or sets the timeseries name.
        /// </summary>
        public string Name
        {
            // Reads null rather than throwing when no series is attached; the setter likewise
            // ignores writes in that case.
            get { return timeseries?.ID; }
            set
            {
                if (timeseries != null)
                {
                    timeseries.ID = value;
                }
            }
        }
        /// <summary>
        /// Gets or sets the rainfall format.
        /// </summary>
        public string RainFormat
        {
            get { return rainfallFormat; }
            set
            {
                var val = PyValidate.CheckList(FieldCatalog.RainFormats, value, "RainFormat");
                rainfallFormat = val;
            }
        }

        /// <summary>
        /// Gets or sets the rain units.
        /// </summary>
        public string RainUnits { get; set; }

        /// <summary>
        /// Create a new <see cref="PyCustomDesignStorm"/> object.
        /// </summary>
        public PyCustomDesignStorm()
        {
            mainForm = AppContext.MainForm;
            timeseries = new TTimeseries();
            SetObject(timeseries);
        }

        /// <summary>
        /// Builds the units label for the graph from RainUnits, appending string-table text 4359
        /// only when RainFormat is index 0 of FieldCatalog.RainFormats; any other format, including
        /// one not in the list (index -1), leaves the units unchanged.
        /// </summary>
        private string getRainUnits()
        {
            var at = RainUnits;
            if (Array.IndexOf(FieldCatalog.RainFormats, RainFormat) == 0)
            {
                at += StringTable.LookupText("4359");
            }
            return at;
        }

        /// <summary>
        /// Failures throw rather than return false. The project is required only when setupModel is
        /// true, so graphing alone works with no project open. The empty case is tested first to
        /// give its own message, and two points are the minimum because getSimulationDuration
        /// subtracts the first two times.
        /// </summary>
        private bool validateInputs(bool setupModel)
        {
            PyValidate.CheckList(FieldCatalog.RainFormats, RainFormat, "RainFormat");
            PyValidate.CheckList(FieldCatalog.RainUnitValues, RainUnits, "RainUnits");
            if (setupModel && mainForm.GetProject() == null)
            {
                throw new Exception("Please open a PCSWMM/SWMM5 project first.");
            }
            if (timeseries.Dates.Count == 0)
            {
                throw new Exception("No data found in the timeseries.");
            }
            if (timeseries.Dates.Count < 2)
            {
                throw new Exception("Not enough data found in the timeseries.");
            }
            return true;
        }

        /// <summary>
        /// Add timeseries to the graph panel.
        /// </summary>
        public void add_to_graph(bool value = false)
        {
            if (!validateInputs(value)) { return; }
            // The local shadows the rainfallFormat field and is the index AddRainfallTimeseries
            // takes as the format.
            int rainfallFormat = Array.IndexOf(FieldCatalog.RainFormats, RainFormat);
            // The graph is a UI component, so the call runs directly on the form's thread and is
            // marshalled with Invoke from any other thread, which blocks until it completes.
            if (!mainForm.InvokeRequired)
            {
                mainForm.Graph.AddRainfallTimeseries(timeseries, false, rainfallFormat, getRainUnits());
            }
            else
            {
                mainForm.Invoke(new Action(() =>
                {
                    mainForm.Graph.AddRainfallTimeseries(timeseries, false, rainfallFormat, getRainUnits());
                }));
            }
            // The flag that made the project mandatory above also triggers model setup, which
            // validates again with the project required.
            if (value)
            {
                setup_model();
            }
        }

        /// <summary>
        /// Setup model.
        /// </summary>
        public void setup_model()
        {
            string rainInterval;
            if (!validateInputs(true)) { return; }
            // rainInterval comes back as the series' smallest step, formatted by
            // FormTSEditor.FormatInterval.
            var simDuration = getSimulationDuration(out rainInterval);
            var formMain = AppContext.MainForm;
            if (!formMain.InvokeRequired)
            {
                formMain.Graph.SetupRainfallModel(timeseries, RainFormat, rainInterval, simDuration);
                return;
            }
            formMain.Invoke(new Action(() =>
            {
                formMain.Graph.SetupRainfallModel(timeseries, RainFormat, rainInterval, simDuration);
            }));
        }

        private DisaggregationEngine.StormEvent getSimulationDuration(out string rainInterval)
        {
            // Placeholder that is always overwritten before a normal return.
            rainInterval = "0:05";
            DateTime dateTime;
            if (mainForm.GetProject() == null)
            {
                dateTime = DateTime.Now;
                // Truncates the current time to midnight so the window starts on a whole day.
                dateTime = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day);
            }
            else
            {
                dateTime = mainForm.GetProject().Options.GetStartDateTime(true);
            }
            DisaggregationEngine.StormEvent result = new DisaggregationEngine.StormEvent();
            result.StartTime = dateTime;
            TimeSeriesType tt = new TimeSeriesType();
            tt.LoadFromTTimeseries(timeseries, dateTime);
            // Seeds the minimum with the first gap, and the loop from index 2 compares each later
            // gap; times 0:00, 0:10, 0:15 and 0:45 therefore give 5 minutes.
            TimeSpan tsInterval = tt.Time[1] - tt.Time[0];
            for (int i = 2; i < tt.Time.Length; i++)
            {
                TimeSpan ts = tt.Time[i] - tt.Time[i - 1];
                if (ts.TotalMinutes < tsInterval.TotalMinutes)
                {
                    tsInterval = ts;
                }
            }
            // Duplicate times give a gap of 0 and unordered times a negative gap; both are caught
            // here along with any step under one minute.
            if (tsInterval.TotalMinutes < 1)
            {
                throw new Exception("Invalid time interval in minutes: " + tsInterval.TotalMinutes.ToString());
            }
            rainInterval = FormTSEditor.FormatInterval(tsInterval.TotalMinutes);
            var duration = tt.Time[tt.Time.Length - 1] - tt.Time[0];
            var durationh = duration.TotalHours;
            // A series shorter than a day gets a window twice its length, so a 3-hour series ends
            // the simulation 6 hours after start, while a 30-hour series keeps 30 hours.
            if (durationh < 24.0)
            {
                durationh *= 2.0;
            }
            result.EndTime = dateTime.AddHours(durationh);

            return result;
        }
    }
}

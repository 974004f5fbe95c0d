using System;
using System.Data.SQLite;

namespace PCSWMM.Scripts
{
    /// <summary>
    /// Factory for generating design storms.
    /// </summary>
    public class PyDesignStorm
    {
        /// <summary>
        /// Creates a new AES design storm instance.
        /// </summary>
        public PyDesignStormAES AES { get { return new PyDesignStormAES(); } }

        /// <summary>
        /// Creates a new California design storm instance.
        /// </summary>
        public PyDesignStormCalifornia California { get { return new PyDesignStormCalifornia(); } }

        /// <summary>
        /// Creates a new Florida Type II design storm instance.
        /// </summary>
        public PyDesignStormFloridaTypeII FloridaTypeII { get { return new PyDesignStormFloridaTypeII(); } }

        /// <summary>
        /// Creates a new MSE design storm instance.
        /// </summary>
        public PyDesignStormMSE MSE { get { return new PyDesignStormMSE(); } }

        /// <summary>
        /// Creates a new Nevada design storm instance.
        /// </summary>
        public PyDesignStormNevada Nevada { get { return new PyDesignStormNevada(); } }

        /// <summary>
        /// Creates a new NOAA design storm instance.
        /// </summary>
        public PyDesignStormNOAA NOAA { get { return new PyDesignStormNOAA(); } }

        /// <summary>
        /// Creates a new NRCC design storm instance.
        /// </summary>
        public PyDesignStormNRCC NRCC { get { return new PyDesignStormNRCC(); } }

        /// <summary>
        /// Creates a new Southern African SCS design storm instance.
        /// </summary>
        public PyDesignStormSASCS SASCS { get { return new PyDesignStormSASCS(); } }

        /// <summary>
        /// Creates a new SCS design storm instance.
        /// </summary>
        public PyDesignStormSCS SCS { get { return new PyDesignStormSCS(); } }

        /// <summary>
        /// Creates a new Calgary design storm instance.
        /// </summary>
        public PyDesignStormCalgary Calgary { get { return new PyDesignStormCalgary(); } }

        /// <summary>
        /// Creates a new Edmonton design storm instance.
        /// </summary>
        public PyDesignStormEdmonton Edmonton { get { return new PyDesignStormEdmonton(); } }

        /// <summary>
        /// Creates a new Hurricane Hazel design storm instance.
        /// </summary>
        public PyDesignStormHurricaneHazel HurricaneHazel { get { return new PyDesignStormHurricaneHazel(); } }

        /// <summary>
        /// Creates a new Timmins design storm instance.
        /// </summary>
        public PyDesignStormTimmins Timmins { get { return new PyDesignStormTimmins(); } }

        /// <summary>
        /// Creates a new Huff design storm instance.
        /// </summary>
        public PyDesignStormHuff Huff { get { return new PyDesignStormHuff(); } }

        /// <summary>
        /// Creates a new Symmetric design storm instance.
        /// </summary>
        public PyDesignStormSymmetric Symmetric { get { return new PyDesignStormSymmetric(); } }

        /// <summary>
        /// Creates a new Chicago design storm instance.
        /// </summary>
        public PyDesignStormChicago Chicago { get { return new PyDesignStormChicago(); } }
    }

    /// <summary>
    /// Base tool for generating design storms.
    /// </summary>
    public class PyBaseDesignStorm : PyBaseTool
    {
        private string name;
        private PySWMMTimeSeries series;
        internal ISeriesData designStorm;
        /// <summary>
        /// Gets or set the name for the output timeseries.
        /// </summary>
        public string Name
        {
            get { return name; }
            set
            {
                string error;
                if (!PyValidate.ValidateName(value, out error)) { HandleError(error); }
                name = value;
            }
        }

        /// <summary>
        /// Gets or sets the total amount of rainfall to be distributed.
        /// </summary>
        public virtual double TotalRainfall { get; set; }

        /// <summary>
        /// Gets or sets the rainfall format.
        /// </summary>
        public virtual string RainFormat
        {
            get
            {
                // With no storm model the format reads as empty, and a set is checked but then
                // dropped.
                if (designStorm != null)
                {
                    return FieldCatalog.RainFormats[designStorm.GetIndex()];
                }
                return string.Empty;
            }
            set
            {
                var val = PyValidate.CheckList(FieldCatalog.RainFormats, value, "RainFormat");
                if (designStorm != null && val != null)
                {
                    designStorm.SetIndex(Array.IndexOf(FieldCatalog.RainFormats, val));
                }
            }
        }

        /// <summary>
        /// Gets whether to use the SWMM project setup as the default for the design storm.
        /// </summary>
        public bool SetupModel { get; set; } = true;

        /// <summary>
        /// Gets whether to add the design storm timeseries to the graph panel.
        /// </summary>
        public bool AddToGraph { get; set; } = true;

        /// <summary>
        /// Gets the timeseries generated as result.
        /// </summary>
        public PySWMMTimeSeries ResultTimeseries { get { return series; } }
        /// <summary>
        /// Localised unit labels for minutes and hours, available to derived storms.
        /// </summary>
        protected string strMinute = StringTable.LookupText("1255");
        protected string strHour = StringTable.LookupText("4759");

        internal PyBaseDesignStorm()
        {
            Title = "Design Storm";
        }

        internal PyBaseDesignStorm(ISeriesData design)
        {
            designStorm = design;
            Title = "Custom Design Storm";
        }

        /// <summary>
        /// Gets the DS type for the DS class.
        /// </summary>
        protected virtual string GetDSType()
        {
            return null;
        }

        protected override bool ValidateInputs()
        {
            // Check SWMM Project
            if (SetupModel) { CheckSWMMProject(); }

            // Totals and storm type are pushed into the model before HasData, so the data check
            // sees the current inputs.
            if (designStorm is RainfallStormModel storm)
            {
                storm.SetTotalRainfall(TotalRainfall);
                if (storm is DesignStormTypeModel type)
                {
                    type.SetDesignStormType(GetDSType());
                }
            }

            // A null name falls back to the storm's description; a name set through the property
            // was already checked there.
            if (Name == null) { Name = designStorm.GetDescription(); }

            if (!PyValidate.ValidateName(name, out string error))
            {
                HandleError(error);
                return false;
            }
            designStorm.SetName(name);

            // When the model has no data, its title is reported as the error text.
            if (!designStorm.HasData())
            {
                HandleError(designStorm.GetTitle());
                return false;
            }

            return base.ValidateInputs();
        }

        /// <summary>
        /// Checks if the provided total rainfall value is greater than zero.
        /// </summary>
        /// <param name="totalRainfall">The total amount of rainfall to evaluate.</param>
        internal void ValidateTotalRainfall(double totalRainfall)
        {
            if (totalRainfall <= 0)
            {
                HandleError(StringTable.LookupText("4343"));
            }
        }

        /// <summary>
        /// Checks if the given interval is valid (i.e. "HH:mm") and returns the value in minutes.
        /// </summary>
        /// <param name="intervalString">The interval to assess, in the form of a colon-separated "HH:mm" string.</param>
        protected int ValidateRainInterval(string intervalString)
        {
            string errMsg = StringTable.LookupText("4341");

            int totalInterval = 0;
            // A null interval counts as malformed; "1:30" gives 90 minutes.
            var splittedText = intervalString?.Split(':');
            if (splittedText == null || splittedText.Length != 2)
            {
                HandleError(errMsg);
            }
            // If HandleError returns rather than throws, a bad split still reaches the parse and
            // is caught here, and the method returns 0.
            try
            {
                int hh = int.Parse(splittedText[0]);
                int mm = int.Parse(splittedText[1]);
                // Minutes must lie in 0..59; hours have no upper limit.
                if (hh < 0 || mm < 0 || mm >= 60)
                {
                    HandleError(errMsg);
                }
                totalInterval = hh * 60 + mm;
            }
            catch
            {
                HandleError(errMsg);
            }
            return totalInterval;
        }

        /// <summary>
        /// Checks if the storm duration is greater than zero.
        /// </summary>
        /// <param name="duration">The storm duration.</param>
        protected void ValidateDuration(double duration)
        {
            if (duration <= 0.0)
            {
                HandleError(StringTable.LookupText("4340"));
            }
        }

        /// <summary>
        /// Checks if the storm duration is greater than the given interval.
        /// </summary>
        /// <param name="duration">The storm duration to assess, in minutes.</param>
        /// <param name="interval">The interval to assess, in minutes.</param>
        protected void ValidateDuration(double duration, int interval)
        {
            // Equal values also fail: a 5-minute storm with a 5-minute interval gives no more than
            // one step.
            if (duration <= interval)
            {
                HandleError(string.Format(StringTable.LookupText("4344"), duration.ToString() + " < " + interval.ToString()));
            }
        }

        protected override void ExecuteCore()
        {
            if (designStorm is null)
            {
                HandleError("Design storm is not initialized.");
                return;
            }

            // initialise a new timeseries object if one wasn't already provided
            if (designStorm.GetSeries() is null)
            {
                designStorm.SetSeries(new TTimeseries());
                designStorm.GetSeries().ID = designStorm.GetDescription();
            }

            // Despite its name, this call is what fills the series; it must come after the series
            // exists and before it is wrapped below.
            designStorm.Clone();

            if (designStorm.GetSeries() != null)
            {
                series = new PySWMMTimeSeries();
                series.SetObject(designStorm.GetSeries());
            }

            // Adding to the graph takes SetupModel as a flag, so the graph call also handles the
            // model setup; setupModel runs only when nothing is graphed.
            if (AddToGraph)
            {
                addToGraphAndSetupModel();
            }
            else
            {
                setupModel();
            }

            base.ExecuteCore();
        }

        private void addToGraphAndSetupModel()
        {
            var ts = series.Object as TTimeseries;
            if (ts != null)
            {
                var formMain = AppContext.MainForm;
                // Graph calls must run on the UI thread, so they are marshalled through Invoke
                // when the script runs on another thread.
                if (!formMain.InvokeRequired)
                {
                    formMain.Graph.AddRainfallTimeseries(ts, SetupModel, designStorm.GetIndex(), designStorm.GetSource());
                    return;
                }
                formMain.Invoke(new Action(() =>
                {
                    formMain.Graph.AddRainfallTimeseries(ts, SetupModel, designStorm.GetIndex(), designStorm.GetSource());
                }));
            }
        }

        private void setupModel()
        {
            var ts = series.Object as TTimeseries;
            if (ts != null && SetupModel)
            {
                var simDuration = getSimulationDuration();
                var formMain = AppContext.MainForm;
                string rainFormat = FieldCatalog.RainFormats[designStorm.GetIndex()];

                if (!formMain.InvokeRequired)
                {
                    formMain.Graph.SetupRainfallModel(ts, rainFormat, designStorm.GetUnits(), simDuration);
                    return;
                }
                formMain.Invoke(new Action(() =>
                {
                    formMain.Graph.SetupRainfallModel(ts, rainFormat, designStorm.GetUnits(), simDuration);
                }));
            }
        }

        /// <summary>
        /// The simulation starts at the project start date, or at today's midnight when no project
        /// is open.
        /// </summary>
        private DisaggregationEngine.StormEvent getSimulationDuration()
        {
            DateTime dateTime;
            if (mainForm.GetProject() == null)
            {
                dateTime = DateTime.Now;
                dateTime = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day);
            }
            else
            {
                dateTime = mainForm.GetProject().Options.GetStartDateTime(true);
            }

            var result = new DisaggregationEngine.StormEvent();
            result.StartTime = dateTime;

            // Storms shorter than 24 hours get twice their length so runoff can drain after the
            // rain ends, e.g. a 6-hour storm gives a 12-hour run; 24 hours or more runs exactly as
            // long.
            var duration = designStorm.GetFactor();
            if (duration < 24.0)
            {
                duration *= 2.0;
            }
            result.EndTime = dateTime.AddHours(duration);
            return result;
        }

        /// <summary>
        /// A number is read as minutes and turned into "HH:mm", e.g. 90 gives "01:30"; anything
        /// else is passed on as text and checked.
        /// </summary>
        protected string GetInterval(object value)
        {
            string str;
            double minutes;
            if (AppHelpers.TryToDouble(value, out minutes))
            {
                // it's a value in minutes
                DateTime dt = new DateTime(2000, 1, 1, 0, 0, 0);
                dt = dt.AddMinutes(minutes);
                str = dt.ToString("HH:mm");
            }
            else
            {
                str = value?.ToString();
            }
            ValidateRainInterval(str);
            return str;
        }
    }
}

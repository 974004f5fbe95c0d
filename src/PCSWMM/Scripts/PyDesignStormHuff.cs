/*
 * Configures a Huff quartile storm from an area label, a quartile label, a duration in minutes and
 * a rain interval. ValidateInputs checks the labels, converts the interval to minutes and limits
 * the step count. It then pushes all values into the QuartileRainfallSeries before the base
 * checks.
 */
namespace PCSWMM.Scripts
{
    /// <summary>
    /// Generates 'Huff' design storms.
    /// </summary>
    public class PyDesignStormHuff : PyBaseDesignStorm
    {
        private string area;
        private string quartile;
        private int rainIntervalInMinutes;
        private QuartileRainfallSeries huff;

        /// <summary>
        /// Gets or sets the area.
        /// </summary>
        public string Area
        {
            get { return area; }
            set
            {
                area = PyValidate.CheckList(QuartileRainfallSeries.RangeLabels, value);
            }
        }

        /// <summary>
        /// Gets or sets the Huff quartile.
        /// </summary>
        public string Quartile
        {
            get { return quartile; }
            set
            {
                quartile = PyValidate.CheckList(QuartileRainfallSeries.QuartileLabels, value);
            }
        }

        /// <summary>
        /// Gets or sets the storm duration in minutes.
        /// </summary>
        public int Duration { get; set; }

        /// <summary>
        /// Gets or sets the rain interval as HH:mm or minutes.
        /// </summary>
        public object RainInterval { get { return designStorm.GetUnits(); } set { designStorm.SetUnits(GetInterval(value)); } }

        internal PyDesignStormHuff()
        {
            Title = "Huff";
            designStorm = huff = new QuartileRainfallSeries(Title, ProfileKind.Huff);
            area = QuartileRainfallSeries.RangeLabels[0];
            quartile = QuartileRainfallSeries.QuartileLabels[0];
            Duration = 60;
            RainInterval = "0:05";
            // Mirrors the "0:05" default; ValidateInputs recomputes it from the stored string.
            rainIntervalInMinutes = 5;
        }

        protected override bool ValidateInputs()
        {
            ValidateTotalRainfall(TotalRainfall);
            PyValidate.CheckList(QuartileRainfallSeries.RangeLabels, Area, "Huff Area");
            PyValidate.CheckList(QuartileRainfallSeries.QuartileLabels, Quartile, "Huff Quartile");
            rainIntervalInMinutes = ValidateRainInterval(designStorm.GetUnits());
            // Duration must be strictly greater than the interval, both in minutes.
            ValidateDuration(Duration, rainIntervalInMinutes);

            // The step count rounds up: 60 minutes at 7-minute steps is 8 remainder 4, so 9 steps.
            // More than 1000 steps is rejected.
            var n = Duration / rainIntervalInMinutes;
            if ((Duration % rainIntervalInMinutes) > 0)
            {
                n++;
            }
            if (n > 1000)
            {
                HandleError(StringTable.LookupText("4346"));
                return false;
            }

            huff.set_Range(Area);
            huff.set_Quartile(Quartile);
            huff.SetRainInterval(rainIntervalInMinutes);
            // The factor is in hours, so 90 minutes gives 1.5; the base uses it for the simulation
            // window, doubling it under 24 hours so the run ends 3 hours after start.
            huff.SetFactor(Duration / 60.0);

            return base.ValidateInputs();
        }
    }
}

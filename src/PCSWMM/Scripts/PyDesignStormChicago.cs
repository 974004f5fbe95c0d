/*
 * Configures a Chicago storm from four coefficients, a duration in hours and a rain interval held
 * as an HH:mm string on the storm model. ValidateInputs checks each coefficient's range, converts
 * the duration to minutes and requires it to exceed the interval. It then passes everything to
 * ChicagoStorm.SetParameters before the base checks run.
 */
namespace PCSWMM.Scripts
{
    /// <summary>
    /// Generates 'Chicago' design storms.
    /// </summary>
    public class PyDesignStormChicago : PyBaseDesignStorm
    {
        private ChicagoStorm chicago;
        public double CoefficientA { get { return kn; } set { kn = value; } }
        public double CoefficientB { get { return ko; } set { ko = value; } }
        public double CoefficientC { get { return kp; } set { kp = value; } }
        public double CoefficientD { get { return kq; } set { kq = value; } }

        /// <summary>
        /// Numbers are read as minutes and turned into HH:mm by GetInterval, so 15 is stored as
        /// "00:15"; strings are stored as given after validation.
        /// </summary>
        public object RainInterval { get { return designStorm.GetUnits(); } set { designStorm.SetUnits(GetInterval(value)); } }

        internal double TotalRainfall { get; }
        public string TimeUnits { get; set; } = "min";
        private double kn = 410.76;
        private double ko = 1.533;
        private double kp = 0.656;
        private double kq = 0.35;

        public double Duration { get; set; } = 3;

        internal PyDesignStormChicago()
        {
            Title = "Chicago";
            designStorm = chicago = new ChicagoStorm(Title, ProfileKind.Chicago);
            RainInterval = "0:05";
        }

        protected override bool ValidateInputs()
        {
            if (CoefficientA <= 0)
            {
                HandleError(StringTable.LookupText("4347"));
                return false;
            }
            if (CoefficientB < 0)
            {
                HandleError(StringTable.LookupText("4353"));
                return false;
            }
            if (CoefficientC <= 0)
            {
                HandleError(StringTable.LookupText("4349"));
                return false;
            }
            var interval = ValidateRainInterval(designStorm.GetUnits());
            // Duration is in hours; the default 3 becomes 180 minutes, which passes against the
            // default 5-minute interval.
            double dduration = Duration * 60;
            if (dduration <= interval)
            {
                HandleError(string.Format(StringTable.LookupText("4344"), interval));
                return false;
            }
            // D must lie strictly between 0 and 1, so both 0 and 1 are rejected.
            if (CoefficientD <= 0 || CoefficientD >= 1)
            {
                HandleError(StringTable.LookupText("4350"));
                return false;
            }
            chicago.SetParameters(CoefficientA, CoefficientB, CoefficientC, CoefficientD, dduration, interval);
            // Only the exact strings "h" and "min" are accepted, mapped to 1 and 0.
            if (TimeUnits == "h")
            {
                chicago.SetTimeUnits(1);
            }
            else
            if (TimeUnits == "min")
            {
                chicago.SetTimeUnits(0);
            }
            else
            {
                HandleError("Time units can only be 'h' or 'min'.");
                return false;
            }

            return base.ValidateInputs();
        }
    }
}

/*
 * Builds a runoff response kernel from a time-area curve routed through a linear reservoir.
 * ValidateInputs reads the storage coefficient field and logs when it is not positive, then defers
 * to the base. The base calls PrepareInputs, which first sets area, concentration time and step
 * length. It then chains curve, increments, scaling, reservoir and flow conversion into values,
 * with times one step apart. Afterwards it optionally converts units and finds the peak and the
 * rising and falling times.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using TatukGIS.NDK;
using PCSWMM;

class RunoffHydrograph : RoutedHydrograph
{
    private double storageCoefficient;

    private double areaSquareMiles;

    private double concentrationTime;

    private double stepHours;

    internal RunoffHydrograph(TGIS_Shape shape, ArmInterfaceExporter exporter)
        : base(shape, exporter)
    {
    }

    internal override bool ValidateInputs(Dictionary<string, RainfallWindow> rainfall)
    {
        FieldCatalog.FieldDefinition definition = RunoffOptions.FieldDefinitions()[13];
        storageCoefficient = AppHelpers.ToDoubleOrZero(GetShape().GetField(definition.GetLayerFieldName()));
        if (storageCoefficient <= 0.0)
        {
            gclass181_0.LogError(this.BuildLogPrefix() + string.Format(Localizer2.GetLocalizedString("8456"), definition.CaptionText, this.storageCoefficient));
        }
        bool result = base.ValidateInputs(rainfall);
        return result;
    }

    internal override void OnDefaultsApplied()
    {
        base.OnDefaultsApplied();
        // Defaults are an area of 1280, a storage of 120 and a coefficient of 2.1.
        AppHelpers.SetPrivatePropertyValue(this, "Area", typeof(SubcatchmentModel), 1280.0);
        SetStorage(120.0);
        storageCoefficient = 2.1;
    }

    internal override void PrepareInputs()
    {
        ComputeDerivedParameters();
        ComputeHydrographTimes();
    }

    internal void ComputeDerivedParameters()
    {
        // Using the step length as the discharge rate means the base check passes whenever the
        // step is positive.
        this.SetDischargeRate(this.gclass181_0.ComputeStepMinutes());
        double area;
        if (gclass181_0?.Project() != null && gclass181_0.Project().UnitSystem != default(FieldCatalog.TUnitSystem))
        {
            // The area becomes square miles through the 1/640 factor, first divided by 0.404686
            // when the unit system is not the default. For example, 1280 in the default system
            // gives 2.
            area = this.GetArea() * 0.0015625 / 0.404686;
        }
        else
        {
            area = this.GetArea() * 0.0015625;
        }
        areaSquareMiles = area;
        // Storage divided by 60 gives the concentration time in the same hours as stepHours.
        concentrationTime = this.GetStorage() / 60.0;
        stepHours = gclass181_0.ComputeStepHours();
    }

    /// <summary>
    /// PrepareInputs recomputes the concentration time from storage, so a value set here before it
    /// runs is overwritten.
    /// </summary>
    internal void SetRoutingParameters(double concentration, double coefficient)
    {
        concentrationTime = concentration;
        storageCoefficient = coefficient;
    }

    internal double ComputePeakIntensity()
    {
        return this.peakValue * (this.risingTime / 60.0 - 0.5 * this.gclass181_0.ComputeStepHours()) / 640.0 / this.areaSquareMiles;
    }

    internal double ComputeTimeFactor()
    {
        return 1.048 * (this.risingTime / 60.0 - 0.75 * this.gclass181_0.ComputeStepHours());
    }

    internal void ComputeHydrographTimes()
    {
        BuildHydrograph();

        if (gclass181_0.Project() != null && gclass181_0.Project().UnitSystem == FieldCatalog.TUnitSystem.SI)
        {
            this.ConvertUnits();
        }

        int peakIndex = 0;
        this.peakValue = 0.0;
        for (int i = 0; i < this.values.Count; i++)
        {
            if (this.values[i] > this.peakValue)
            {
                this.peakValue = this.values[i];
                peakIndex = i;
            }
        }
        // Counts whole steps before the peak and from the peak to the end, in minutes.
        this.risingTime = (double)peakIndex * this.stepHours * 60.0;
        this.fallingTime = (double)(this.values.Count - peakIndex) * this.stepHours * 60.0;
    }

    private void BuildHydrograph()
    {
        List<double> timeArea = BuildTimeAreaCurve();
        List<double> increments = Differentiate(timeArea);
        List<double> scaled = ScaleIncrements(increments);
        List<double> routed = ApplyLinearReservoir(scaled);

        ConvertToFlow(routed);

        double time = 0.0;
        this.times = new List<double>();
        for (int i = 0; i < this.values.Count; i++)
        {
            this.times.Add(time);
            time += this.gclass181_0.ComputeStepMinutes();
        }
    }

    private void ConvertToFlow(List<double> routed)
    {
        values = new List<double>
        {
            0d
        };
        for (int i = 1; i < routed.Count; i++)
        {
            // Averages adjacent ordinates, scales the result by 5280² / 43200, and stops at the
            // first flow below 1e-8, which trims the tail.
            double flow = (routed[i] + routed[i - 1]) / 2d * 5280d * 5280d / 43200d;
            if (flow < 1E-08)
            {
                break;
            }
            this.values.Add(flow);
        }
    }

    private List<double> ApplyLinearReservoir(List<double> inflows)
    {
        List<double> outflows = new List<double>();
        // Reservoir weight (K − dt/2) / (K + dt/2). For example, K = 2.1 with dt = 0.25 gives
        // about 0.8876 retained and 0.1124 passed through.
        double retention = (storageCoefficient - 0.5 * stepHours) / (storageCoefficient + 0.5 * stepHours);
        double passThrough = 1d - retention;
        double total = 0d;
        double previous = 0f;
        for (int i = 0; i < inflows.Count; i++)
        {
            double inflowPart = passThrough * inflows[i];
            double storedPart = retention * previous;
            double outflow = inflowPart + storedPart;
            outflows.Add(outflow);
            previous = outflow;
            total += outflow;
        }

        // Only with a weight strictly between 0 and 1 does it keep draining until the summed
        // outflow reaches 0.9995 of the area, or the list covers more than 120 hours.
        if(retention>0 && retention<1)
        {
            double maxHours = 120f;

            while (total * stepHours / areaSquareMiles <= 0.9995)
             { 
                double storedPart = retention * previous;
                double outflow = storedPart;
                outflows.Add(outflow);
                previous = outflow;
                total += outflow;

                if (outflows.Count * stepHours > maxHours)
                    break;
            }
        }

        return outflows;
    }

    /// <summary>
    /// Cumulative contributing area at each step up to the concentration time, using
    /// 1.414·(t/Tc)^1.5 for the first half and its mirror for the second. For example, Tc = 1 and
    /// dt = 0.25 give 0, 0.177A, 0.5A, 0.823A and A. The small tolerance keeps t = Tc despite
    /// floating drift.
    /// </summary>
    private List<double> BuildTimeAreaCurve()
    {
        List<double> curve = new List<double>();
        double time = 0d;
        double halfTime = concentrationTime / 2d;
        while (time <= concentrationTime + 1e-9 * stepHours)
        {
            double area;
            if (time <= halfTime)
            {
                area = 1.414 * Math.Pow(time / concentrationTime, 1.5) * areaSquareMiles;
            }
            else
            {
                area = (1d - 1.414 * Math.Pow(Math.Max(0.0, 1.0 - time / concentrationTime), 1.5)) * areaSquareMiles;
            }
            curve.Add(area);
            time += (double)stepHours;
        }
        return curve;
    }

    private List<double> Differentiate(List<double> cumulative)
    {
        List<double> differences = new List<double>
        {
            0f
        };
        for (int i = 1; i < cumulative.Count; i++)
        {
            differences.Add(cumulative[i] - cumulative[i - 1]);
        }
        return differences;
    }

    private List<double> ScaleIncrements(List<double> increments)
    {
        List<double> result = new List<double>();
        for (int i = 0; i < increments.Count; i++)
        {
            // Increments.Count − 1 is the number of steps, so the factor is about 1 and each
            // increment becomes a per-hour rate. In the example above that is 4 / 4.
            double scaled = increments[i] / (this.concentrationTime / this.stepHours) * (double)(increments.Count - 1) / this.stepHours;
            result.Add(scaled);
        }
        return result;
    }
}

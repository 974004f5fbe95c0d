/*
 * Holds the values of every location of a source function at one time index, plus their rounded
 * minimum, maximum, median, mean and standard deviation. Assigning SourceFunction sizes the value
 * array and resets the index and the loaded marker. RefreshValues then loads data if needed,
 * copies one value per location, sorts the values and computes the statistics, and it skips all of
 * this when the index has not changed. BuildDisplayText and GetCurrentTime label the series with
 * the time at the current index.
 */
using System;
using System.Collections.Generic;
using PCSWMM;

/// <summary>
/// Tracks the values of a function's locations at one time step and their statistics.
/// </summary>
public class TimeSeriesTracker
{
    public string SeriesName;
    public string Label;
    public bool NeedsRefresh;
    public bool IsAnalyzable;
    public int LocationCount;
    public double[] Values;
    public string FunctionName;
    public Dictionary<string, int> LookupTable;
    public double MinValue;
    public double MaxValue;
    public double MeanValue;
    public double MedianValue;
    public double StdDeviation;

    private bool _isPending;
    private int _currentIndex;
    /// <summary>
    /// Index whose values are in Values, or -1 when none are; this lets RefreshValues skip repeated
    /// reads.
    /// </summary>
    private int _loadedIndex;
    private FunctionType _sourceFunction;

    public TimeSeriesTracker(string seriesName, string label, bool isAnalyzable)
    {
        SeriesName = seriesName;
        Label = label;
        NeedsRefresh = false;
        IsAnalyzable = isAnalyzable;
        LookupTable = new Dictionary<string, int>();
    }

    public bool IsPending
    {
        get { return _isPending; }
        private set { _isPending = value; }
    }

    public int CurrentIndex
    {
        get { return _currentIndex; }
        set { _currentIndex = value; }
    }

    /// <summary>
    /// Must be set before RefreshValues or GetCurrentTime is used, since both read the function.
    /// Setting it resets the index to 0 and the loaded marker to -1, so the next refresh always
    /// reads.
    /// </summary>
    public FunctionType SourceFunction
    {
        get { return _sourceFunction; }
        set
        {
            _sourceFunction = value;
            IsPending = true;
            IsAnalyzable = true;
            NeedsRefresh = true;
            LocationCount = _sourceFunction.Locations.Count;
            Values = new double[_sourceFunction.Locations.Count];
            FunctionName = _sourceFunction.Name;
            CurrentIndex = 0;
            _loadedIndex = -1;
        }
    }

    /// <summary>
    /// Computes minimum, maximum, median, mean and standard deviation of the values.
    /// </summary>
    public void ComputeStatistics()
    {
        if (!IsAnalyzable)
        {
            return;
        }

        if (Values == null || Values.Length == 0)
        {
            return;
        }

        // Sorts in place, so after a refresh Values[i] no longer lines up with Locations[i].
        // Median example: {4, 1, 3, 2} sorts to 1, 2, 3, 4, middle is 2, median (2 + 3) / 2 = 2.5;
        // for {5, 1, 3}, middle is 1 and the median is 3.
        Array.Sort(Values);

        const int digits = 3;
        int middle = Values.Length / 2;

        MinValue = Math.Round(Values[0], 3);
        MaxValue = Math.Round(Values[Values.Length - 1], 3);

        if (Values.Length % 2 == 0)
        {
            double median = (Values[middle - 1] + Values[middle]) / 2d;
            MedianValue = Math.Round(median, digits);
        }
        else
        {
            MedianValue = Math.Round(Values[middle], digits);
        }

        double sum = 0d;
        for (int i = 0; i < Values.Length; i++)
        {
            sum += Values[i];
        }
        MeanValue = Math.Round(sum / Values.Length, digits);

        // Population variance, divided by N and taken around the rounded mean. Example: {1, 2, 3,
        // 4} has mean 2.5, squared deviations summing to 5, variance 1.25, and deviation 1.118.
        double variance = 0d;
        for (int i = 0; i < Values.Length; i++)
        {
            variance += (Values[i] - MeanValue) * (Values[i] - MeanValue);
        }
        variance /= Values.Length;
        StdDeviation = Math.Round(Math.Sqrt(variance), digits);
    }

    /// <summary>
    /// Reads the values at the current index, unless they were read already.
    /// </summary>
    internal void RefreshValues()
    {
        // Values are read only when the index differs from the last loaded one.
        if (_loadedIndex == CurrentIndex)
        {
            return;
        }

        EnsureDataLoaded();

        for (int i = 0; i < Values.Length; i++)
        {
            Values[i] = _sourceFunction.Locations[i].Value[CurrentIndex];
        }

        ComputeStatistics();
        _loadedIndex = CurrentIndex;
    }

    private void EnsureDataLoaded()
    {
        // For output files the function is loaded on demand and the index is clamped to 0 through
        // TimeArray.Length - 1. Other files load each location instead and do not clamp the index.
        if (_sourceFunction.TSFile.IsOutput)
        {
            if (!_sourceFunction.Loaded)
            {
                _sourceFunction.Load(_sourceFunction.Index);
            }

            if (CurrentIndex < 0)
            {
                CurrentIndex = 0;
            }

            if (CurrentIndex >= _sourceFunction.TSFile.TimeArray.Length)
            {
                CurrentIndex = _sourceFunction.TSFile.TimeArray.Length - 1;
            }
        }
        else
        {
            LoadLocations();
        }
    }

    private void LoadLocations()
    {
        FormMain mainForm = AppContext.MainForm;
        mainForm.SetProgressBar(string.Format(Localizer2.GetLocalizedString("6385"), _sourceFunction.Type),
            _sourceFunction.Locations.Count);

        // Progress is updated every step + 1 locations. Example: 250 locations give step 2 and an
        // update after every third location; fewer than 100 give step 0, so every location updates
        // it.
        int step = _sourceFunction.Locations.Count / 100;
        int counter = 0;
        for (int i = 0; i < _sourceFunction.Locations.Count; i++)
        {
            TimeSeriesType location = _sourceFunction.Locations[i];
            if (!location.IsLoaded)
            {
                location.EnsureLoaded();
            }

            counter++;
            if (counter > step)
            {
                counter = 0;
                mainForm.SetRange(i, 1);
            }
        }

        mainForm.CloseBar();
    }

    /// <summary>
    /// Returns the series name alone unless IsPending is set. When it is set, the name and current
    /// time are formatted with resource 9511, or with "{0} at {1}" for English and "{0} ({1})" for
    /// other languages.
    /// </summary>
    internal string BuildDisplayText(bool useLocalizedFormat)
    {
        string format;
        if (Localizer2.GetLanguage() == Localizer2.Languages.English)
        {
            format = "{0} at {1}";
        }
        else
        {
            format = "{0} ({1})";
        }

        if (IsPending && useLocalizedFormat)
        {
            return string.Format(Localizer2.GetLocalizedString("9511"), SeriesName, GetCurrentTime().ToString());
        }

        if (IsPending)
        {
            return string.Format(format, SeriesName, GetCurrentTime().ToString());
        }

        return SeriesName;
    }

    /// <summary>
    /// Output files take the time from the file's time array, loading the first location if that
    /// array is missing. Other files use the first location's own times. The index is not clamped
    /// here, and Locations must not be empty.
    /// </summary>
    internal DateTime GetCurrentTime()
    {
        if (SourceFunction.TSFile.IsOutput)
        {
            if (SourceFunction.TSFile.TimeArray == null)
            {
                SourceFunction.Locations[0].EnsureLoaded();
            }

            return _sourceFunction.TSFile.TimeArray[CurrentIndex];
        }

        TimeSeriesType location = SourceFunction.Locations[0];
        if (!location.IsLoaded)
        {
            location.EnsureLoaded();
        }

        return location.Time[CurrentIndex];
    }
}

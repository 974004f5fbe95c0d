/*
 * Holds one series' settings as plain fields: state flags, a label and index, range, step and
 * default values, a unit, and the time series they belong to.
 */
using PCSWMM;
using System.Windows.Forms;

public class SeriesSettings
{
	internal bool isEnabled;

	internal bool isVisible;

	internal bool isLocked;

	internal bool isSelected;

	internal bool isChanged;

	internal bool isReadOnly;

	internal bool isDefault;

	internal double startValue;

	internal string label;

	internal int index;

	internal double endValue;

	internal double stepValue;

	internal double minValue;

	internal double maxValue;

	internal double defaultValue;

	internal TimeSeriesType seriesType;

	internal string unit;

	internal double baseValue;
}

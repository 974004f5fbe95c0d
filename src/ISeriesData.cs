/*
 * Accessors for a named TTimeseries with index, scaling factor, units, columns and title; HasData,
 * GetDescription and GetSource have no setters, and Clone returns a TTimeseries rather than an
 * ISeriesData.
 */
using PCSWMM;

public interface ISeriesData
{
	string GetName();

	void SetName(string name);

	int GetIndex();

	void SetIndex(int index);

	double GetFactor();

	void SetFactor(double factor);

	string GetUnits();

	void SetUnits(string units);

	string[] GetColumns();

	void SetColumns(string[] columns);

	TTimeseries GetSeries();

	void SetSeries(TTimeseries series);

	string GetTitle();

	void SetTitle(string title);

	bool HasData();

	TTimeseries Clone();

	string GetDescription();

	string GetSource();
}

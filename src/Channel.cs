/*
 * Holds one named measurement channel: its units, order, description, its own timestamp and value
 * lists, and the Series2 entries that belong to it, keyed by name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

[DebuggerDisplay("{Name} - {Units}")]
internal class Channel
{
	internal string Name;

	internal string Units;

	internal int Order;

	internal Dictionary<string, Series2> SeriesByName;

	internal string Description;

	internal List<DateTime> Timestamps;

	internal List<float> Values;

	internal Channel(string name, string units, int order)
	{
		Name = name;
		Units = units;
		Order = order;
		// Series names are matched ignoring case with invariant culture, so "Flow" and "flow" map
		// to the same entry.
		SeriesByName = new Dictionary<string, Series2>(StringComparer.InvariantCultureIgnoreCase);
		Timestamps = new List<DateTime>();
		Values = new List<float>();
	}
}

/*
 * Named lookups: TryGetTimestamp returns a bool with an out DateTime, and TryGetValues returns
 * floats with an out step.
 */
using System;

public interface IStorage
{
	string GetVersion();

	bool TryGetTimestamp(string name, out DateTime timestamp);

	bool Matches(string name, string value);

	float[] TryGetValues(string name, out float step);

	bool Contains(string name);

	DateTimeFormatParser GetSettings();
}

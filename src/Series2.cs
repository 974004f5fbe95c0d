/*
 * Holds one named series with its own timestamp and value lists, plus an IsFilled flag that starts
 * false.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

[DebuggerDisplay("Name: {Name}")]
internal class Series2
{
	internal string Name;

	internal List<DateTime> Timestamps;

	internal List<float> Values;

	internal bool IsFilled;

	internal Series2(string name)
	{
		IsFilled = false;
		Name = name;
		Timestamps = new List<DateTime>();
		Values = new List<float>();
	}
}

/*
 * Holds a label with parallel, initially empty lists of timestamps and float values.
 */
using System;
using System.Collections.Generic;
using TatukGIS.NDK;

public class SeriesBuffer
{
	public string Label;

	public List<DateTime> Times;

	public List<float> Values;

	public SeriesBuffer()
	{
		Times = new List<DateTime>();
		Values = new List<float>();
	}
}

/*
 * Pairs an array of timestamps with a list of integer index arrays.
 */
using System;
using System.Collections.Generic;

#nullable disable

public class SeriesData2
{
	public DateTime[] Timestamps;

	public List<int[]> IndexGroups;
}

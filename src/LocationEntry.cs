/*
 * Pairs a location ID with an index, and displays as the bare ID through ToString.
 */
using System;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using PCSWMM.Enums;

internal class LocationEntry
{
	internal string Id;

	internal int Index;

	internal LocationEntry(string id, int index)
	{
		Id = id;
		Index = index;
	}

	public override string ToString()
	{
		return Id;
	}
}

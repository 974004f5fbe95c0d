/*
 * Plain record holder: the three-argument constructor leaves ShapeIds null and IsLocked false,
 * while the title-only one creates an empty ShapeIds list and leaves Source null and Length zero.
 */
using System.Collections.Generic;
using PCSWMM;
using System.Windows.Forms;
using TatukGIS.Viewer.Forms;
using TatukGIS.Libraries;
using TatukGIS.NDK;
using PCSWMM.Enums;

class ShapeRecord
{
	internal string Title;

	internal string Source;

	internal bool IsLocked;

	internal long Length;

	internal List<long> ShapeIds;

	internal ShapeRecord(string title, string source, long length)
	{
		Title = title;
		Source = source;
		Length = length;
		IsLocked = false;
	}

	internal ShapeRecord(string title)
	{
		Title = title;
		ShapeIds = new List<long>();
	}
}

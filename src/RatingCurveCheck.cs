/*
 * When LeftMargin() is below 50014, selects layer 9 shapes by their RatingCurv field, and
 * WriteReport writes them as one table.
 */
using System.Windows.Forms;
using TatukGIS.NDK;



internal class RatingCurveCheck : ShapeLayerOperation
{
	internal RatingCurveCheck(SwmmVersionSwitcher switcher)
		: base(switcher)
	{
	}

	internal override void Execute()
	{
		if (Project().LeftMargin() < 50014.0)
		{
			SelectShapes(9, "RatingCurv", KindOfItem.Option3, null);
		}
	}

	internal override void WriteReport()
	{
		string text = string.Format(Localizer2.GetLocalizedString("3619"), Project().Title());
		Project().WriteTable(text, items);
	}

	internal override void UpdateShape(TatukGIS.NDK.TGIS_Shape shape)
	{
		// The value is upper-cased first, so a trailing "head" in any case is caught. Replace
		// swaps every HEAD, not only the last one: "HEADHEAD" becomes "DEPTHDEPTH". Values not
		// ending in HEAD are not written back.
		string text = AppHelpers.GetShapeFieldString(shape, "RatingCurv");
		text = text.ToUpper();
		if (text.EndsWith("HEAD"))
		{
			text = text.Replace("HEAD", "DEPTH");
			shape.SetField("RatingCurv", text);
		}
	}
}

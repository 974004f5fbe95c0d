/*
 * When LeftMargin() is below 51006 and TopMargin() is at least 51006, selects layer 5 shapes by
 * the layer field of ConduitFields()[14]. That field's caption becomes the label and the default
 * value is 0.
 */
using System.Windows.Forms;
using TatukGIS.NDK;



internal class CrossSectionSourceCheck : ShapeLayerOperation
{
	internal CrossSectionSourceCheck(SwmmVersionSwitcher switcher)
		: base(switcher)
	{
	}

	internal override void Execute()
	{
		if (Project().LeftMargin() < 51006.0 && Project().TopMargin() >= 51006.0)
		{
			FieldCatalog.FieldDefinition definition = FieldCatalog.ConduitFields()[14];
			label = definition.CaptionText;
			defaultValue = 0;
			SelectShapes(5, definition.GetLayerFieldName(), KindOfItem.Option1, null);
		}
	}
}

/*
 * When LeftMargin() is below 50014, selects layer 5 shapes by the field of ConduitFields()[24]
 * with KindOfItem.Option0. WriteReport writes them as one table titled by localized string 3615.
 * The default value is empty from construction on.
 */
using System.Windows.Forms;
using TatukGIS.NDK;


internal class LegacyEntryCheck : ShapeLayerOperation
{
	internal LegacyEntryCheck(SwmmVersionSwitcher switcher)
		: base(switcher)
	{
		defaultValue = string.Empty;
	}

	internal override void Execute()
	{
		if (Project().LeftMargin() < 50014.0)
		{
			FieldCatalog.FieldDefinition definition = FieldCatalog.ConduitFields()[24];
			SelectShapes(5, definition.GetLayerFieldName(), KindOfItem.Option0, null);
		}
	}

	internal override void WriteReport()
	{
		string text = string.Format(Localizer2.GetLocalizedString("3615"), "", Project().Title());
		Project().WriteTable(text, items);
	}
}

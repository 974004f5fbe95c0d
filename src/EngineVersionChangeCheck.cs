/*
 * Reacts to a change of engine version away from SwmmVersion.SWMM5_1_907. OnEngineVersionChanged
 * selects layer 2 shapes whose OutfallFields()[10] field matches OutfallTypeKeywords[5] and sets
 * the default to OutfallTypeKeywords[0]. WriteReport then writes those items as one table.
 */
using System.Windows.Forms;
using TatukGIS.NDK;



internal class EngineVersionChangeCheck : ShapeLayerOperation
{
	internal EngineVersionChangeCheck(SwmmVersionSwitcher switcher)
		: base(switcher)
	{
	}

	internal void OnEngineVersionChanged(SwmmVersions.SwmmVersion newVersion)
	{
		FormMain formMain = AppContext.MainForm;
		// Nothing is selected when the main form has no gclass1_0 object, when it is not on
		// SWMM5_1_907, or when the new version is SWMM5_1_907 as well.
		if (formMain.gclass1_0 != null && formMain.gclass1_0.tswmm_0 == SwmmVersions.SwmmVersion.SWMM5_1_907 && newVersion != SwmmVersions.SwmmVersion.SWMM5_1_907)
		{
			FieldCatalog.FieldDefinition definition = FieldCatalog.OutfallFields()[10];
			label = definition.CaptionText;
			SelectShapes(2, definition.GetLayerFieldName(), KindOfItem.Option4, FieldCatalog.OutfallTypeKeywords[5]);
			defaultValue = FieldCatalog.OutfallTypeKeywords[0];
		}
	}

	internal override void WriteReport()
	{
		// The title joins a display label, the keyword being replaced and the formatted header.
		string text = AppConstants.DisplayLabels()[2] + AppConstants.ColonSeparator() + FieldCatalog.OutfallTypeKeywords[5] + AppConstants.WordSpacing() + string.Format(Project().Header(), label, Project().Title());
		Project().WriteTable(text, items);
	}
}

/*
 * A subcatchment layer built from every project layer item, taking its name and shape types from
 * an existing vector layer. Adding new fields first needs the storage's runoff confirmation, and
 * saving syncs the layer back to storage.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using PCSWMM.Utility;

internal class LayerCopy : SubcatchmentLayer
{
	internal LayerCopy(PcswmmVectorLayer sourceLayer, ProjectFile project) : base(ProjectFile.GetAllLayerItems().ToArray(), project)
	{
		Name = sourceLayer.Name;
		SupportedShapes = sourceLayer.SupportedShapes;
		DefaultShapeType = sourceLayer.DefaultShapeType;
	}

	internal override bool ConfirmNewFields(List<PCSWMM.LyrProp.TField> fields)
	{
		var settings = new RunoffSettings(null);
		// ConfirmReplace is handed over as the callback for a Yes/No prompt, and a false result
		// cancels the field change before the base check runs.
		if (!GetStorage().ConfirmAlternativeRunoff(settings, ConfirmReplace))
		{
			return false;
		}
		return base.ConfirmNewFields(fields);
	}

	internal override TatukGIS.NDK.TGIS_Shape BuildShape(PCSWMM.TObject item)
	{
		return base.BuildShape(item);
	}

	public override void SaveData()
	{
		GetStorage().SyncLayer(this);
	}

	private bool ConfirmReplace()
	{
		return FormMessage.ShowTextWithKindCaption(Localizer2.GetLocalizedString("9618"), GetStorage().ProjectName, MessageButtons.YesNo, MessageBoxIcon.Question) == DlgResult.Yes;
	}
}

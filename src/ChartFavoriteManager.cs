/*
 * Sets the chart favorites manager's help index, title and command texts from localized strings.
 * Each tooltip repeats the command's own text in bold, followed by a localized description.
 */
using PCSWMM;

internal class ChartFavoriteManager : BaseFavoriteManager
{
	public ChartFavoriteManager(ChartFavoritesController controller)
		: base(controller)
	{
		HelpIndex = 188;
	}

	protected override void ApplyButtonLabels()
	{
		base.ApplyButtonLabels();
		Title = Localizer2.GetLocalizedString("9504");
		AddCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", AddCommand.Properties.Text) + Localizer2.GetLocalizedString("9505");
		RenameCommand.Properties.Text = Localizer2.GetLocalizedString("599");
		RenameCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", RenameCommand.Properties.Text) + Localizer2.GetLocalizedString("9506");
		DeleteCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", DeleteCommand.Properties.Text) + Localizer2.GetLocalizedString("6376");
	}
}

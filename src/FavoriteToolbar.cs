/// <summary>
/// Toolbar manager for favorites with help index 241 and a fixed button style. After the base
/// labels are applied, it sets a localized title and a rename caption, and gives add, rename and
/// delete tooltips that show the command text in bold above a localized description.
/// </summary>
internal class FavoriteToolbar : BaseFavoriteManager
{
	public FavoriteToolbar(FavoriteControl owner) : base(owner)
	{
		base.HelpIndex = 241;
		this.buttonStyle = ButtonStyle.const_6;
	}

	protected override void ApplyButtonLabels()
	{
		base.ApplyButtonLabels();
		base.Title = Localizer2.GetLocalizedString("8895");
		this.AddCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", this.AddCommand.Properties.Text) + Localizer2.GetLocalizedString("1690");
		this.RenameCommand.Properties.Text = Localizer2.GetLocalizedString("599");
		this.RenameCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", this.RenameCommand.Properties.Text) + Localizer2.GetLocalizedString("2205");
		this.DeleteCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", this.DeleteCommand.Properties.Text) + Localizer2.GetLocalizedString("6376");
	}

	internal string label;
}

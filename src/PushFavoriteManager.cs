/*
 * Configures the favorite list for push favorites, setting its help index, push button style and
 * localized labels. A selected PushFavorite is handed back to the FormPushChanges that owns the
 * hosting control.
 */
using PCSWMM;

internal class PushFavoriteManager : BaseFavoriteManager
{
	private PushFavoriteControl control;

	internal string displayText;

	public PushFavoriteManager(PushFavoriteControl control) : base(control)
	{
		this.HelpIndex = 106;
		this.control = control;
		this.buttonStyle = ButtonStyle.Push;
	}

	/// <summary>
	/// Each tooltip is the command's text in bold, two line breaks, then a localized description.
	/// </summary>
	protected override void ApplyButtonLabels()
	{
		base.ApplyButtonLabels();
		base.Title = Localizer2.GetLocalizedString("10839");
		this.AddCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", this.AddCommand.Properties.Text) + Localizer2.GetLocalizedString("10840");
		this.RenameCommand.Properties.Text = Localizer2.GetLocalizedString("599");
		this.RenameCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", this.RenameCommand.Properties.Text) + Localizer2.GetLocalizedString("10841");
		this.DeleteCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", this.DeleteCommand.Properties.Text) + Localizer2.GetLocalizedString("6376");
	}

	/// <summary>
	/// Favorites of any other type are ignored.
	/// </summary>
	internal override void OnFavoriteSelected(BaseFavorite favorite)
	{
		PushFavorite pushFavorite = favorite as PushFavorite;
		if (pushFavorite == null)
		{
			return;
		}
		this.control.GetFormPushChanges().SelectFavorite(pushFavorite);
	}
}

/*
 * A toolbar of three checkable commands, set A, intersection and union, that act as one exclusive
 * choice. The constructor creates each command with its icon, click handler and an HTML tooltip,
 * checks set A, and adds all three in that order. Each click handler checks its own command and
 * unchecks the other two, so exactly one stays checked. Other code reads the choice through the
 * getters and can enable or disable the group together.
 */
using Nevron.UI.WinForm.Controls;

internal class SetOperationCommands : StyledToolbar
{
	private readonly NCommand optionsPopupCommand;

	private readonly NCommand pageCommandOne;

	private readonly NCommand pageCommandTwo;

	internal NCommand GetSetACommand()
	{
		return this.optionsPopupCommand;
	}

	internal NCommand GetIntersectionCommand()
	{
		return this.pageCommandOne;
	}

	internal NCommand GetUnionCommand()
	{
		return this.pageCommandTwo;
	}

	public SetOperationCommands()
	{
		this.optionsPopupCommand = new NCommand();
		// Set A starts checked, so the group has a selection before any click.
		this.GetSetACommand().Checked = true;
		this.GetSetACommand().Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_set_a;
		this.GetSetACommand().Properties.TooltipHeading = false;
		this.GetSetACommand().Click += this.OnSetAClick;
		this.pageCommandOne = new NCommand();
		this.GetIntersectionCommand().Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_set_intersec;
		this.GetIntersectionCommand().Properties.TooltipHeading = false;
		this.GetIntersectionCommand().Click += this.OnIntersectionClick;
		this.pageCommandTwo = new NCommand();
		this.GetUnionCommand().Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_set_union;
		this.GetUnionCommand().Properties.TooltipHeading = false;
		this.GetUnionCommand().Click += this.OnUnionClick;
		// The shared heading prefix, followed by a colon separator, which each tooltip extends
		// with its own command name.
		string text = Localizer2.GetLocalizedString("10134") + AppConstants.ColonSeparator();
		// Each tooltip is the bold prefix and command name, two line breaks, then the command's
		// description text.
		this.GetSetACommand().Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", text + Localizer2.GetLocalizedString("10148")) + Localizer2.GetLocalizedString("10157");
		this.GetIntersectionCommand().Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", text + Localizer2.GetLocalizedString("10135")) + Localizer2.GetLocalizedString("10158");
		this.GetUnionCommand().Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", text + Localizer2.GetLocalizedString("997")) + Localizer2.GetLocalizedString("10159");
		this.Commands.AddRange(new NCommand[]
		{
			this.GetSetACommand(),
			this.GetIntersectionCommand(),
			this.GetUnionCommand()
		});
	}

	private void OnSetAClick(object sender, CommandEventArgs e)
	{
		this.GetSetACommand().Checked = true;
		NCommand intersectionCommand = this.GetIntersectionCommand();
		this.GetUnionCommand().Checked = false;
		intersectionCommand.Checked = false;
	}

	private void OnIntersectionClick(object sender, CommandEventArgs e)
	{
		this.GetIntersectionCommand().Checked = true;
		NCommand setACommand = this.GetSetACommand();
		this.GetUnionCommand().Checked = false;
		setACommand.Checked = false;
	}

	private void OnUnionClick(object sender, CommandEventArgs e)
	{
		this.GetUnionCommand().Checked = true;
		NCommand setACommand = this.GetSetACommand();
		this.GetIntersectionCommand().Checked = false;
		setACommand.Checked = false;
	}

	/// <summary>
	/// Enables or disables all three commands together, leaving their checked state as it is.
	/// </summary>
	internal void SetCommandsEnabled(bool enabled)
	{
		NCommand setACommand = this.GetSetACommand();
		NCommand intersectionCommand = this.GetIntersectionCommand();
		this.GetUnionCommand().Enabled = enabled;
		intersectionCommand.Enabled = enabled;
		setACommand.Enabled = enabled;
	}
}

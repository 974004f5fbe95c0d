/*
 * Gives animateCommand a further name; ncommand_37 and AnimateCommand reach the same field.
 */
using Nevron.UI.WinForm.Controls;

public partial class MapControl
{
	internal NCommand ShowFlowArrowsCommand => animateCommand;
}

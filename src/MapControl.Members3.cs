using Nevron.UI.WinForm.Controls;

public partial class MapControl
{
	internal void method_75() { RefreshCommandStatesFromForm(); }

	internal NCommand ShowFlowArrowsCommand => animateCommand;
}

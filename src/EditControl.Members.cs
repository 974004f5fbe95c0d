/// <summary>
/// Other names under which the edit panel's combo boxes are reached.
/// </summary>
public partial class EditControl
{
	private ItemGridControl cmbSource => this.cmbItem;

	private ItemGridControl cmbLocation => this.cmbBaseLocation;
}

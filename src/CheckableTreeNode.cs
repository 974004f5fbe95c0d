/*
 * A Nevron tree node whose check state is read and written as a boolean, so callers never handle
 * the library's check-state enum directly.
 */
using Nevron.UI.WinForm.Controls;
using Color = System.Drawing.Color;

class CheckableTreeNode : Nevron.UI.WinForm.Controls.NTreeNode {
internal CheckableTreeNode(System.String text) {
		this.Text = text;
	}

	public System.Boolean GetChecked() {
		return base.CheckState == Nevron.UI.WinForm.Controls.ItemCheckState.Checked;
	}

	/// <summary>
	/// Any value other than true sets Unchecked, so this setter cannot produce an indeterminate
	/// state.
	/// </summary>
	internal void SetChecked(System.Boolean isChecked) {
		if (isChecked) {
			base.CheckState = Nevron.UI.WinForm.Controls.ItemCheckState.Checked;
			return;
		}
		base.CheckState = Nevron.UI.WinForm.Controls.ItemCheckState.Unchecked;
	}

}

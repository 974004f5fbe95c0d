using Nevron.UI.WinForm.Controls;
using Color = System.Drawing.Color;

/// <summary>
/// Tree node that carries an AnchorKind fixed at construction.
/// </summary>
class KindedTreeNode : Nevron.UI.WinForm.Controls.NTreeNode {
    private readonly AnchorKind nodeKind;
    internal KindedTreeNode(System.String string_0, AnchorKind enum15_1) {
        this.Text = string_0;
        this.nodeKind = enum15_1;
    }

    public AnchorKind GetNodeKind() {
        return this.nodeKind;
    }
}

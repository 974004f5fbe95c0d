/*
 * A Nevron tree node that carries a fixed AnchorKind, set once at construction.
 */
using Nevron.UI.WinForm.Controls;
using Color = System.Drawing.Color;

class KindedTreeNode : Nevron.UI.WinForm.Controls.NTreeNode {
    private readonly AnchorKind nodeKind;
    internal KindedTreeNode(System.String text, AnchorKind kind) {
        this.Text = text;
        this.nodeKind = kind;
    }

    public AnchorKind GetNodeKind() {
        return this.nodeKind;
    }
}

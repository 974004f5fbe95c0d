/*
 * Wraps one field as a graph node with two neighbour lists, a mark flag and an index.
 */
using System.Collections.Generic;
using PCSWMM.LyrProp;

internal class FieldTreeNode
{
    internal string Name;
    internal TField Field;
    internal List<FieldTreeNode> Down;
    internal List<FieldTreeNode> Up2;
    internal bool Marked;
    internal int Index;

    internal FieldTreeNode(TField field)
    {
        Field = field;
        Name = field.Name;
        // Index starts at -1, and both lists start empty rather than null.
        Index = -1;
        Marked = false;
        Down = new List<FieldTreeNode>();
        Up2 = new List<FieldTreeNode>();
    }

    public override string ToString()
    {
        // For example "Depth Up(1) Dn(2)".
        return string.Format("{0} Up({1}) Dn({2})", Name, Up2.Count, Down.Count);
    }
}

/// <summary>
/// Other names under which callers reach the list's members.
/// </summary>
internal partial class ShapeList
{
    /// <summary>
    /// Forwards alternative member names to the list's own members: the hosting control, the count,
    /// adding one or many texts or items, reading by index, the sort flag and text lookup. Several
    /// names reach the same member; for example, GetItem, GetAt and method_10 all return
    /// this[index].
    /// </summary>
    internal PopupListControl method_0()
    {
        return this.Control;
    }

    internal void method_1(PopupListControl control)
    {
        this.Control = control;
    }

    internal int method_2()
    {
        return this.Count;
    }

    internal int GetCount()
    {
        return this.Count;
    }

    internal void Add(string text)
    {
        this.AddText(text);
    }

    internal void AddItem(string text)
    {
        this.AddText(text);
    }

    /// <summary>
    /// The ListItem argument selects an AddItem overload taking a ListItem, so this call does not
    /// reach the string AddItem above.
    /// </summary>
    internal void Add(ListItem item)
    {
        this.AddItem(item);
    }

    internal void AddRange(string[] texts)
    {
        this.AddTexts(texts);
    }

    internal void AddRange(ListItem[] newItems)
    {
        this.AddItems(newItems);
    }

    /// <summary>
    /// Despite its name, this passes index to RefreshRow.
    /// </summary>
    internal void SetSelected(int index)
    {
        this.RefreshRow(index);
    }

    internal ListItem method_10(int index)
    {
        return this[index];
    }

    internal ListItem GetItem(int index)
    {
        return this[index];
    }

    internal ListItem GetAt(int index)
    {
        return this[index];
    }

    /// <summary>
    /// Whether added items are placed in sort order.
    /// </summary>
    internal bool Sorted
    {
        get
        {
            return this.sorted;
        }
        set
        {
            // The setter only stores the flag; it does not reorder items already in the list.
            this.sorted = value;
        }
    }

    internal bool method_14(string text)
    {
        return this.ContainsText(text);
    }

    internal bool Contains(string text)
    {
        return this.ContainsText(text);
    }
}

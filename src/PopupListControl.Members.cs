using System;
using System.Windows.Forms;

/// <summary>
/// Other names under which callers reach the list control's members.
/// </summary>
public partial class PopupListControl
{
	internal ShapeList Items => this.items;

	internal ShapeList ItemList => this.items;

	internal ShapeList itemList => this.items;

	internal int GetSelectedIndex() => this.SelectedIndex();

	internal void SetSelectedIndex(int index) => this.SelectedIndex(index);

	internal void SelectText(string text) => this.ApplyText(text);

	internal void SelectByText(string text) => this.ApplyText(text);

	internal void AddSelectedIndexChangedHandler(EventHandler handler) => this.SelectedIndexChanged(handler);

	/// <summary>
	/// The text shown greyed while nothing is selected.
	/// </summary>
	internal void SetEmptyText(string text) => this.Caption(text);

	internal string GetEmptyText() => this.Caption();

	internal Control GetContent() => this.HostedControl();
}

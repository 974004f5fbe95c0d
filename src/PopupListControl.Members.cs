using System;
using System.Windows.Forms;

/// <summary>
/// Other names under which callers reach the list control's members.
/// </summary>
public partial class PopupListControl
{
	internal ShapeList class232_0 => this.items;

	internal ShapeList Items => this.items;

	internal ShapeList ItemList => this.items;

	internal ShapeList itemList => this.items;

	internal int method_2() => this.SelectedIndex();

	internal int GetSelectedIndex() => this.SelectedIndex();

	internal void method_3(int index) => this.SelectedIndex(index);

	internal void SetSelectedIndex(int index) => this.SelectedIndex(index);

	internal void method_5(string text) => this.ApplyText(text);

	internal void SelectText(string text) => this.ApplyText(text);

	internal void SelectByText(string text) => this.ApplyText(text);

	internal void method_18(EventHandler handler) => this.SelectedIndexChanged(handler);

	internal void AddSelectedIndexChangedHandler(EventHandler handler) => this.SelectedIndexChanged(handler);

	/// <summary>
	/// The text shown greyed while nothing is selected.
	/// </summary>
	internal void SetEmptyText(string text) => this.Caption(text);

	internal string GetEmptyText() => this.Caption();

	internal Control method_6() => this.HostedControl();

	internal Control GetContent() => this.HostedControl();

	internal void method_7(Control control) => this.HostedControl(control);
}

/*
 * Hosts an ItemGrid as the drop-down list of a PopupListControl, and shares the grid's ShapeList
 * as the control's item list. When the popup opens, the grid's rows are reloaded if they are out
 * of step with the items, the grid is sized to at most maxVisibleRows rows, and its selection is
 * matched to the control's selected index. Clicking a row closes the popup and makes that row the
 * selected index; setting text picks the index through FindItemIndex.
 */
using System;
using System.Windows.Forms;

[System.ComponentModel.Designer(typeof(System.Windows.Forms.Design.ControlDesigner))]
[System.Runtime.InteropServices.ComVisible(true)]
[System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDispatch)]
[System.ComponentModel.DefaultProperty("Items")]
[System.ComponentModel.DefaultBindingProperty("Text")]
[System.ComponentModel.DefaultEvent("SelectedIndexChanged")]
public partial class ItemGridControl : PopupListControl
{
	/// <summary>
	/// Upper limit on the rows shown in the popup before scrolling; 8 by default.
	/// </summary>
	private int maxVisibleRows;

	private ItemGrid itemGrid;

	internal int GetMaxVisibleRows()
	{
		return this.maxVisibleRows;
	}

	internal void SetMaxVisibleRows(int value)
	{
		this.maxVisibleRows = value;
	}

	public ItemGridControl()
	{
		this.itemGrid = new ItemGrid();
		this.itemGrid.EnsureNameColumn();
		this.maxVisibleRows = 8;
		base.HostedControl(this.itemGrid);
		// The control and the grid share one ShapeList, so items added through either one appear
		// in both.
		this.items = this.itemGrid.Items;
		this.items.Control = this;
		// The grid's own border is turned off; ItemGrid.OnPaint then draws no frame.
		this.itemGrid.BorderStyle = BorderStyle.None;
		this.itemGrid.CellMouseClick += this.itemGrid_CellMouseClick;
		base.FontChanged += this.ItemGridControl_FontChanged;
	}

	private void ItemGridControl_FontChanged(object sender, EventArgs e)
	{
		if (this.itemGrid != null)
		{
			this.itemGrid.Font = base.Font;
		}
	}

	private void itemGrid_CellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
	{
		// Clicks on the header row (index -1) and clicks past the item count are ignored.
		if (e.RowIndex >= 0 && e.RowIndex < this.items.Count)
		{
			base.CloseHostedPopup(true);
			base.SelectedIndex(e.RowIndex);
		}
	}

	public void Reload()
	{
		this.itemGrid.ReloadRows();
	}

	internal override void OnPopupOpening()
	{
		// Row count is used as a cheap check; ClearRows or newly added items leave the rows out of
		// step with the items.
		if (this.itemGrid.Rows.Count != this.items.Count)
		{
			this.itemGrid.ReloadRows();
		}
		// For example, with 20 items, a limit of 8 and a row height of 18, the grid is 144 pixels
		// tall plus a scaled 3 pixels; with no items, it is only the 3-pixel padding.
		int num = this.maxVisibleRows;
		if (this.items.Count < num)
		{
			num = this.items.Count;
		}
		this.itemGrid.Size = new System.Drawing.Size(Math.Max(base.Width, this.dropDownWidth), this.itemGrid.GetRowHeight() * num + AppHelpers.ScaleVertical(3));
		this.itemGrid.UpdateVerticalScrollRange();
		if (this.itemGrid.GetSelectedRow() != base.SelectedIndex())
		{
			this.itemGrid.SetSelectedRow(base.SelectedIndex());
		}
	}

	public override string ToString()
	{
		return base.Text;
	}

	/// <summary>
	/// Text that matches no item gives -1.
	/// </summary>
	internal override void ApplyText(string text)
	{
		base.SelectedIndex(FindItemIndex(this.items, text));
	}

	/// <summary>
	/// Returns the first index whose item matches: by text through
	/// AppHelpers.EqualsIgnoreCaseTrimmed, then by exact layer name for LayerItem values, or by
	/// exact string for string values. A null list, null or empty text, or no match gives -1; null
	/// items are skipped.
	/// </summary>
	internal static int FindItemIndex(ShapeList shapeList, string text)
	{
		if (shapeList != null && !string.IsNullOrEmpty(text))
		{
			for (int i = 0; i < shapeList.Count; i++)
			{
				if (shapeList.GetItem(i) != null)
				{
					if (AppHelpers.EqualsIgnoreCaseTrimmed(text, shapeList.GetItem(i).GetText()))
					{
						return i;
					}
					if (shapeList.GetItem(i).Value is LayerItem layerItem)
					{
						if (layerItem.GetLayerName() == text)
						{
							return i;
						}
					}
					else if (shapeList.GetItem(i).Value is string itemText && itemText == text)
					{
						return i;
					}
				}
			}
		}
		return -1;
	}

	/// <summary>
	/// Clears only the grid rows; the items remain, and the next popup reloads the rows.
	/// </summary>
	internal void ClearRows()
	{
		this.itemGrid.Rows.Clear();
	}

	internal void AddItem(string text)
	{
		this.items.AddText(text);
		base.SelectedIndex(this.items.Count - 1);
	}
}

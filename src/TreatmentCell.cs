/*
 * A grid text cell that takes its value from the hosting SeriesGridView's series instead of its
 * own storage. When that series is a TimeSeriesTreatment, the cell's background is tinted
 * according to the displayed value. Edits are accepted but not stored.
 */
using System;
using System.Data;
using System.Windows.Forms;

public class TreatmentCell : DataGridViewTextBoxCell
{
	public override DataGridViewCellStyle GetInheritedStyle(DataGridViewCellStyle inheritedCellStyle, int rowIndex, bool includeColors)
	{
		DataGridViewCellStyle inheritedStyle = base.GetInheritedStyle(inheritedCellStyle, rowIndex, includeColors);
		SeriesGridView gclass = base.DataGridView as SeriesGridView;
		if (gclass != null && gclass.GetSeries() != null && gclass.GetSeries() is TimeSeriesTreatment)
		{
			object cellValue = gclass.GetSeries().GetValue(rowIndex, this.ColumnIndex);
			if (cellValue != null)
			{
				string a = cellValue.ToString();
				// A value equal to one label gets the warning color and a value equal to the other
				// gets the error color. Any other value keeps the inherited style.
				if (a == DataTreatment.GetTypeBLabel())
				{
					inheritedStyle.BackColor = AppContext.MainForm.warningColor;
				}
				else if (a == DataTreatment.GetTypeCLabel())
				{
					inheritedStyle.BackColor = AppContext.MainForm.errorColor;
				}
			}
		}
		return inheritedStyle;
	}

	protected override object GetValue(int rowIndex)
	{
		if (base.DataGridView is SeriesGridView)
		{
			if ((base.DataGridView as SeriesGridView).GetSeries() == null)
			{
				return null;
			}
			return (base.DataGridView as SeriesGridView).GetSeries().GetValue(rowIndex, this.ColumnIndex);
		}
		return base.GetValue(rowIndex);
	}

	protected override bool SetValue(int rowIndex, object value)
	{
		// Reports success without storing anything, so the cell keeps showing the series' value
		// through GetValue.
		return true;
	}
}

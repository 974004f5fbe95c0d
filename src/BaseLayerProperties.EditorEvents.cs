/*
 * Routes the layer editor's WinForms and Nevron command events to methods of the layer properties
 * control. Most handlers forward to a single Apply method. The three width/size handlers pass
 * their track bar and value label to SyncTrackBarToLayer, the color buttons go to
 * ApplyColorToSelection, and each gradient button opens a popup tied to its matching color button.
 * The color-range commands edit lstColorRanges rows directly and, only after a change, ask
 * gclass259_0 (when it is not null) to refresh.
 */
using Nevron.UI.WinForm.Controls;
using System;
using System.Windows.Forms;

public partial class BaseLayerProperties : UserControl
{
	private void headerCommand_Click(object sender, CommandEventArgs e)
	{
		OpenLayerWizard();
	}

	private void txtLegend_TextChanged(object sender, EventArgs e)
	{
		ApplyLegend();
	}

	private void txtQuery_TextChanged(object sender, EventArgs e)
	{
		ApplyQuery();
	}

	private void chkVisible_CheckedChanged(object sender, EventArgs e)
	{
		ApplyVisible();
	}

	private void chkDEMShadow_CheckedChanged(object sender, EventArgs e)
	{
		ApplyDemShadow();
	}

	private void chkDEMAntialiasing_CheckedChanged(object sender, EventArgs e)
	{
		ApplyDemAntialiasing();
	}

	private void HandleSubOutlineRefresh(object sender, EventArgs e)
	{
		ApplySubOutlineColor();
	}

	private void HandleSubOutlineWidthChanged(object sender, EventArgs e)
	{
		SyncTrackBarToLayer(barSubOutlineWidth, lblSubOutlineWidthValue);
	}

	private void HandleSubColorClick(object sender, EventArgs e)
	{
		ApplyColorToSelection(btnSubColor);
	}

	private void btnSubGradient_Click(object sender, EventArgs e)
	{
		ShowGradientPopup(btnSubGradient, btnSubColor);
	}

	private void HandleSubGradientChanged(object sender, EventArgs e)
	{
		ApplySubFillStyle();
	}

	/// <summary>
	/// Forwards to ApplySubOutlineStyle, not to a fill or gradient method.
	/// </summary>
	private void HandleSubGradientReset(object sender, EventArgs e)
	{
		ApplySubOutlineStyle();
	}

	private void HandlePointOptionChanged(object sender, EventArgs e)
	{
		ApplyPointStyle();
	}

	private void HandlePointSizeChanged(object sender, EventArgs e)
	{
		SyncTrackBarToLayer(barPointSize, lblPointSizeValue);
	}

	private void HandlePointColorClick(object sender, EventArgs e)
	{
		ApplyColorToSelection(btnPointColor);
	}

	private void btnPointGradient_Click(object sender, EventArgs e)
	{
		ShowGradientPopup(btnPointGradient, btnPointColor);
	}

	private void chkPointOutline_CheckedChanged(object sender, EventArgs e)
	{
		ApplyPointOutline();
	}

	private void HandlePointGradientReset(object sender, EventArgs e)
	{
		ApplyLineStyle();
	}

	private void HandleLineWidthChanged(object sender, EventArgs e)
	{
		SyncTrackBarToLayer(barLineWidth, lblLineWidthValue);
	}

	private void HandleLineColorClick(object sender, EventArgs e)
	{
		ApplyColorToSelection(btnLineColor);
	}

	private void btnLineGradient_Click(object sender, EventArgs e)
	{
		ShowGradientPopup(btnLineGradient, btnLineColor);
	}

	private void chkLineOutline_CheckedChanged(object sender, EventArgs e)
	{
		ApplyLineOutline();
	}

	/// <summary>
	/// Forwards to ApplyLabelAlignment.
	/// </summary>
	private void HandleLineGradientReset(object sender, EventArgs e)
	{
		ApplyLabelAlignment();
	}

	private void pixelAddCommand_Click(object sender, CommandEventArgs e)
	{
		// AddColorRangeRow reports whether a row was added, so a refused row triggers no refresh.
		if (AddColorRangeRow(BaseColor, pendingBorderColor))
		{
			gclass259_0?.MarkForRefresh();
		}
	}

	private void pixelRemoveCommand_Click(object sender, CommandEventArgs e)
	{
		DataGridViewSelectedRowCollection selectedRows = lstColorRanges.SelectedRows;
		// Acts only on a single selected row, so a multi-row or empty selection does nothing.
		if (selectedRows != null && selectedRows.Count == 1)
		{
			lstColorRanges.Rows.RemoveAt(selectedRows[0].Index);
			gclass259_0?.MarkForRefresh();
		}
	}

	private void pixelDeleteCommand_Click(object sender, CommandEventArgs e)
	{
		// Skips an empty grid so that clearing nothing does not cause a refresh.
		if (lstColorRanges.Rows.Count > 0)
		{
			lstColorRanges.Rows.Clear();
			gclass259_0?.MarkForRefresh();
		}
	}

	/// <summary>
	/// Static delegate slots, so they are shared by every BaseLayerProperties instance rather than
	/// held per control.
	/// </summary>
	private static class ChartHandlerCache
	{
		public static KeyPressEventHandler KeyPressHandler;

		public static DataGridViewCellEventHandler DataGridViewCellHandler;

		public static DataGridViewDataErrorEventHandler DataGridViewDataErrorHandler;
	}
}

/*
 * A tab control with tab closing turned off, no arrows, no curves and no focus rectangle, drawn by
 * StyledTabRenderer. It exposes an event that can veto tab selection, the renderer's flag, and the
 * height of its internal tab strip, which is read from a non-public field.
 */
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using System.Drawing;
using System.Runtime.CompilerServices;

internal class Control4 : NTabControl
{
	private NTabStrip tabStrip;

	[SpecialName]
	internal bool GetRendererFlag()
	{
		// Assumes the renderer is still the StyledTabRenderer set in the constructor; any other
		// renderer makes the cast throw.
		return ((StyledTabRenderer)base.Renderer).GetRenderFlag();
	}

	[SpecialName]
	internal void SetRendererFlag(bool value)
	{
		((StyledTabRenderer)base.Renderer).SetRenderFlag(value);
	}

	[SpecialName]
	internal int GetTabStripHeight()
	{
		if (tabStrip == null)
		{
			// Looked up once and cached; if the field is missing, reading Height throws.
			tabStrip = (NTabStrip)AppHelpers.GetPrivateFieldValue(this, "l1l1IlII1", typeof(NTabControl));
		}
		return tabStrip.Height;
	}

	public Control4()
	{
		// Every closing request is cancelled, and middle-click closing is turned off as well.
		base.ClosingTab += CancelClosingTab;
		base.CloseTabOnMiddleClick = false;
		base.TabCurveWidth = 0;
		base.HasArrows = false;
		base.ShowFocusRect = false;
		base.Renderer = new StyledTabRenderer(this);
		// Runs after the renderer is set; a tab strip shorter than the check-box size gets square
		// images of that size.
		if (GetTabStripHeight() < AppHelpers.checkBoxSize && tabStrip != null)
		{
			tabStrip.ImageSize = new Size(AppHelpers.checkBoxSize, AppHelpers.checkBoxSize);
		}
	}

	/// <summary>Raised before a tab is selected; setting Cancel keeps the current tab.</summary>
	internal event System.ComponentModel.CancelEventHandler SelectingTab;

	protected override void OnSelecting(System.Windows.Forms.TabControlCancelEventArgs e)
	{
		if (SelectingTab != null)
		{
			System.ComponentModel.CancelEventArgs args = new System.ComponentModel.CancelEventArgs(e.Cancel);
			SelectingTab(this, args);
			// Handlers see the current Cancel value, and their answer is copied back before the
			// base handling.
			e.Cancel = args.Cancel;
		}
		base.OnSelecting(e);
	}

	/// <summary>The width of the control's border, kept clear at the right of the tab strip.</summary>
	internal int TabBorderPadding => System.Windows.Forms.SystemInformation.BorderSize.Width;

	/// <summary>The horizontal padding of the tabs.</summary>
	internal int TabWidthPadding => Padding.Horizontal;

	public static void CancelClosingTab(object sender, System.ComponentModel.CancelEventArgs e)
	{
		// Always cancels; it is public so it can be attached to other controls' closing events
		// too.
		e.Cancel = true;
	}
}

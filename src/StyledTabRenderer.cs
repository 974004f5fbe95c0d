/*
 * Draws tabs for the styled tab control. Tabs are skipped while the control is hidden, and a page
 * marked grayed out gets gray text. For the background, the tab and the renderer flag decide
 * between a clipped gradient, the base drawing, or a plain palette fill. The page behind each tab
 * is read from non-public fields of the tab.
 */
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.CompilerServices;

internal class StyledTabRenderer : NTabControlRenderer
{
	private NTabControl tabControl;

	private bool renderFlag;

	[SpecialName]
	internal bool GetRenderFlag()
	{
		return renderFlag;
	}

	[SpecialName]
	internal void SetRenderFlag(bool value)
	{
		renderFlag = value;
	}

	public StyledTabRenderer(NTabControl owner)
		: base(owner)
	{
		tabControl = owner;
		renderFlag = false;
	}

	public override void DrawTab(Nevron.UI.WinForm.Controls.NTab tab, Graphics graphics)
	{
		if (tabControl.Visible)
		{
			base.DrawTab(tab, graphics);
		}
	}

	protected override Color GetTabTextColor()
	{
		Color tabTextColor = base.GetTabTextColor();
		// Text is gray only when the tab's page is a StyledTabPage marked grayed out.
		object obj = AppHelpers.GetPrivateFieldValue(m_Tab, "l1l1lIIIl", typeof(Nevron.UI.WinForm.Controls.NTab));
		if (obj != null && obj is StyledTabPage && ((StyledTabPage)obj).GetGrayedOut())
		{
			tabTextColor = NColorHelper.ToGrayScale(tabTextColor);
		}
		return tabTextColor;
	}

	protected override void DrawTabStandardBackground(Graphics graphics)
	{
		bool isSelected = m_Tab.Selected;
		if (AppContext.MainForm == null)
		{
			base.DrawTabStandardBackground(graphics);
			return;
		}
		Color startColor = AppContext.MainForm.color_3;
		Color endColor = AppContext.MainForm.color_3;
		object obj = AppHelpers.GetPrivateFieldValue(m_Tab, "l1l1lIII1", typeof(Nevron.UI.WinForm.Controls.NTab));
		// A StyledTabPage found here is always drawn as unselected, with the plain fill.
		if (obj != null && obj is StyledTabPage)
		{
			isSelected = false;
		}
		// The gradient path needs both selection and the flag. Both ends use the same main-form
		// color, so the result is one color clipped to the tab's outline.
		if (isSelected && GetRenderFlag())
		{
			Region clip = graphics.Clip;
			GraphicsPath path = (GraphicsPath)AppHelpers.GetPrivateFieldValue(m_Tab, "m_Path", typeof(Nevron.UI.WinForm.Controls.NTab));
			graphics.SetClip(path);
			Rectangle tabBounds = m_TabBounds;
			float fBrushAngle = m_fBrushAngle;
			LinearGradientBrush linearGradientBrush = new LinearGradientBrush(tabBounds, startColor, endColor, m_fBrushAngle);
			NBrushHelper.ApplyBlend(linearGradientBrush, m_Palette.BlendStyle);
			graphics.FillRectangle(linearGradientBrush, m_TabBounds);
			// The saved brush angle and clip are put back, so later drawing is not affected.
			m_fBrushAngle = fBrushAngle;
			linearGradientBrush.Dispose();
			graphics.Clip = clip;
		}
		else if (isSelected)
		{
			base.DrawTabStandardBackground(graphics);
		}
		else
		{
			Rectangle tabBounds2 = m_TabBounds;
			SolidBrush solidBrush = new SolidBrush(Nevron.UI.WinForm.Controls.NUIManager.Palette.Control);
			graphics.FillRectangle(solidBrush, tabBounds2);
			solidBrush.Dispose();
		}
	}
}

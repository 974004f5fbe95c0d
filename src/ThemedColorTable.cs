/*
 * Colour table for the professional tool-strip renderer that takes every colour it overrides from
 * the current UI palette, so menus and tool strips follow the theme. Tool-strip, content-panel and
 * panel gradients run from ControlLight towards ControlDark, passing Control where there is a
 * middle stop. The image margin instead goes Control, ControlLight, ControlDark. Borders and both
 * separator colours use ControlBorder, and selected menu items use Highlight. Each getter reads
 * the palette when called, so palette changes show on the next repaint.
 */
using System.Drawing;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;

internal class ThemedColorTable : ProfessionalColorTable
{
	public override Color MenuBorder
	{
		get
		{
			return NUIManager.Palette.ControlBorder;
		}
	}

	public override Color MenuItemBorder
	{
		get
		{
			return NUIManager.Palette.ControlBorder;
		}
	}

	public override Color MenuItemSelected
	{
		get
		{
			return NUIManager.Palette.Highlight;
		}
	}

	public override Color ToolStripBorder
	{
		get
		{
			return NUIManager.Palette.ControlBorder;
		}
	}

	public override Color ToolStripGradientBegin
	{
		get
		{
			return NUIManager.Palette.ControlLight;
		}
	}

	public override Color ToolStripGradientMiddle
	{
		get
		{
			return NUIManager.Palette.Control;
		}
	}

	public override Color ToolStripGradientEnd
	{
		get
		{
			return NUIManager.Palette.ControlDark;
		}
	}

	public override Color ToolStripContentPanelGradientBegin
	{
		get
		{
			return NUIManager.Palette.ControlLight;
		}
	}

	public override Color ToolStripContentPanelGradientEnd
	{
		get
		{
			return NUIManager.Palette.ControlDark;
		}
	}

	public override Color ToolStripPanelGradientBegin
	{
		get
		{
			return NUIManager.Palette.ControlLight;
		}
	}

	public override Color ToolStripPanelGradientEnd
	{
		get
		{
			return NUIManager.Palette.ControlDark;
		}
	}

	public override Color ImageMarginGradientBegin
	{
		get
		{
			return NUIManager.Palette.Control;
		}
	}

	public override Color ImageMarginGradientMiddle
	{
		get
		{
			return NUIManager.Palette.ControlLight;
		}
	}

	public override Color ImageMarginGradientEnd
	{
		get
		{
			return NUIManager.Palette.ControlDark;
		}
	}

	public override Color SeparatorDark
	{
		get
		{
			return NUIManager.Palette.ControlBorder;
		}
	}

	public override Color SeparatorLight
	{
		get
		{
			return NUIManager.Palette.ControlBorder;
		}
	}
}

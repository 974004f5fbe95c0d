/*
 * Menu renderer that draws a command's image itself. It builds a one-off draw description from the
 * command's image settings and current visual state. When the command has no image, the base
 * renderer draws instead.
 */
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;

public class MenuImageRenderer : NMenuRenderer
{
	public MenuImageRenderer(NMenuWindow menuWindow)
		: base(menuWindow)
	{
	}

	protected override Rectangle GetImageRect(NCommand comm)
	{
		return base.GetImageRect(comm);
	}

	public override void DrawImage(NCommand comm, Graphics graphics)
	{
		Image image = comm.Properties.ImageInfo.Image;
		if (image != null)
		{
			Rectangle imageRect = GetImageRect(comm);
			// Under Office2003, a pressed command's image is nudged one pixel right and down.
			if (m_Palette.Scheme == ColorScheme.Office2003 && comm.VisualState.State == CommandState.Pressed)
			{
				imageRect.Offset(1, 1);
			}
			// Fading applies only in the Normal state with FadeImage set; the alpha of 0.65 then
			// replaces the configured alpha.
			bool fadeImage = comm.VisualState.State == CommandState.Normal && comm.Properties.FadeImage;
			NDrawImageInfo imageInfo = comm.Properties.ImageInfo;
			bool showShadow = comm.Properties.ImageShadow && (comm.VisualState.State == CommandState.PressedDown || comm.VisualState.State == CommandState.Selected);
			// The shadow is forced on while pressed down or selected if ImageShadow is set,
			// otherwise the configured shadow is kept; the description is disposed right after
			// drawing.
			NDrawImageInfo nDrawImageInfo = new NDrawImageInfo();
			nDrawImageInfo.Disabled = !comm.Enabled || imageInfo.Disabled;
			nDrawImageInfo.Alpha = ((!fadeImage) ? imageInfo.Alpha : 0.65f);
			nDrawImageInfo.Image = image;
			nDrawImageInfo.Shadow = showShadow || imageInfo.Shadow;
			nDrawImageInfo.DestinationRect = imageRect;
			nDrawImageInfo.DrawMode = imageInfo.DrawMode;
			NUIRenderer.DrawImage(graphics, nDrawImageInfo);
			nDrawImageInfo.Dispose();
		}
		else
		{
			base.DrawImage(comm, graphics);
		}
	}
}

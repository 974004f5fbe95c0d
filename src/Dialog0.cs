/*
 * A maximized, landscape print preview for one chart control at a time, of three possible chart
 * types. Each setter stores its control and clears the other two, so at most one is set. When a
 * page prints, the printable area is taken from the paper size, margins and hard margins, and the
 * chart is rendered as a bitmap of that size. The bitmap is drawn at the top-left margin and kept
 * as the copy image.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Windows.Forms;
using Gigasoft.ProEssentials;

internal class Dialog0 : CopyPrintPreviewDialog
{
	private Pego pegoControl;

	private Pesgo pesgoControl;

	private Pepco pepcoControl;

	internal Pego GetPegoControl()
	{
		return pegoControl;
	}

	internal void SetPegoControl(Pego control)
	{
		pegoControl = control;
		pesgoControl = null;
		pepcoControl = null;
	}

	internal Pesgo GetPesgoControl()
	{
		return pesgoControl;
	}

	internal void SetPesgoControl(Pesgo control)
	{
		pesgoControl = control;
		pegoControl = null;
		pepcoControl = null;
	}

	internal Pepco GetPepcoControl()
	{
		return pepcoControl;
	}

	internal void SetPepcoControl(Pepco control)
	{
		pepcoControl = control;
		pesgoControl = null;
		pegoControl = null;
	}

	internal Dialog0(bool option)
		: base(option)
	{
		Document = new PrintDocument();
		Document.PrintPage += OnPrintPage;
		Document.DefaultPageSettings.Landscape = true;
		WindowState = FormWindowState.Maximized;
	}

	private void OnPrintPage(object sender, PrintPageEventArgs e)
	{
		try
		{
			int left = Document.DefaultPageSettings.Margins.Left;
			int top = Document.DefaultPageSettings.Margins.Top;
			int right = Document.DefaultPageSettings.Margins.Right;
			int bottom = Document.DefaultPageSettings.Margins.Bottom;
			int printHeight;
			int printWidth;
			// In landscape the paper's height becomes the printable width, and its width the
			// printable height.
			if (Document.DefaultPageSettings.Landscape)
			{
				int height = Document.DefaultPageSettings.PaperSize.Height;
				printHeight = Document.DefaultPageSettings.PaperSize.Width;
				printWidth = height - left - right;
				printHeight -= top + bottom;
			}
			else
			{
				int width = Document.DefaultPageSettings.PaperSize.Width;
				printHeight = Document.DefaultPageSettings.PaperSize.Height;
				printWidth = width - left - right;
				printHeight -= top + bottom;
			}
			printWidth = (int)((float)printWidth - Document.DefaultPageSettings.HardMarginX * 2f);
			printHeight = (int)((float)printHeight - Document.DefaultPageSettings.HardMarginY * 2f);
			Image image = null;
			// Without fit, the chart keeps its on-screen size and aspect ratio and is only scaled
			// down. Example: area 1000x700, control 1200x600 becomes 1000x500, and since 500 fits
			// the height it stays.
			if (!GetFitEnabled())
			{
				GetControlSize(out var controlWidth, out var controlHeight);
				// Width and height are forced to at least 1 before being used as divisors.
				if (controlWidth <= 0)
				{
					controlWidth = 1;
				}
				if (controlWidth > printWidth)
				{
					controlHeight = controlHeight * printWidth / controlWidth;
					controlWidth = printWidth;
				}
				if (controlHeight <= 0)
				{
					controlHeight = 1;
				}
				if (controlHeight > printHeight)
				{
					controlWidth = controlWidth * printHeight / controlHeight;
					controlHeight = printHeight;
				}
				printWidth = controlWidth;
				printHeight = controlHeight;
			}
			if (pegoControl != null)
			{
				image = pegoControl.PeFunction.Image.BitmapToImage(printWidth, printHeight);
			}
			else if (pesgoControl != null)
			{
				image = pesgoControl.PeFunction.Image.BitmapToImage(printWidth, printHeight);
			}
			else
			{
				if (pepcoControl == null)
				{
					// With no control set, the page prints blank and CopyImage keeps its previous
					// value.
					return;
				}
				image = pepcoControl.PeFunction.Image.BitmapToImage(printWidth, printHeight);
			}
			Bitmap bitmap = new Bitmap(image);
			e.Graphics.DrawImage(bitmap, left, top);
			CopyImage = bitmap;
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// The check order differs from OnPrintPage, but that does not matter because the setters leave
	/// at most one control set.
	/// </summary>
	private void GetControlSize(out int width, out int height)
	{
		width = 0;
		height = 0;
		if (pesgoControl != null)
		{
			width = pesgoControl.Width;
			height = pesgoControl.Height;
		}
		else if (pegoControl != null)
		{
			width = pegoControl.Width;
			height = pegoControl.Height;
		}
		else if (pepcoControl != null)
		{
			width = pepcoControl.Width;
			height = pepcoControl.Height;
		}
	}
}

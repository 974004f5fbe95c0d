using Nevron.UI.WinForm.Controls;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using PCSWMM.EPANET;
using System.Diagnostics;

namespace PCSWMM
{
	public class FormWelcome : Form
	{
		/// <summary>
		/// Right-aligned, top-anchored format used by DrawLabel; InitializeLabelFormat rebuilds it
		/// at the start of each DrawInfo call.
		/// </summary>
		private StringFormat labelFormat;

		private IContainer components;

		public FormWelcome()
		{
			InitializeComponent();
			TopMost = true;
		}

		public static string GetFileVersion()
		{
			return FileVersionInfo.GetVersionInfo(Application.ExecutablePath).FileVersion;
		}

		public void DrawLayeredBitmap(Bitmap bitmap, byte opacity)
		{
			// The format is checked before any device context is taken, so a rejected bitmap
			// leaves nothing to release.
			if (bitmap.PixelFormat != PixelFormat.Format32bppArgb)
			{
				throw new ApplicationException("The bitmap must be 32bpp with alpha-channel.");
			}
			IntPtr screenDc = NativeMethods.GetDC(IntPtr.Zero);
			IntPtr memoryDc = NativeMethods.CreateCompatibleDC(screenDc);
			IntPtr hBitmap = IntPtr.Zero;
			IntPtr oldBitmap = IntPtr.Zero;
			// Fixing 96 dpi makes point-sized fonts draw at a known pixel size, for example 12 pt
			// becomes 16 px, whatever resolution the bitmap carried.
			bitmap.SetResolution(96f, 96f);
			Graphics graphics = Graphics.FromImage(bitmap);
			// Text is drawn into the bitmap itself before conversion, so it becomes part of the
			// layered image.
			DrawInfo(graphics);
			try
			{
				int width = bitmap.Width;
				int height = bitmap.Height;
				// GetHbitmap creates a separate GDI bitmap that the finally block frees with
				// DeleteObject; the argument is the background colour, here fully transparent
				// black.
				hBitmap = bitmap.GetHbitmap(Color.FromArgb(0));
				oldBitmap = NativeMethods.SelectObject(memoryDc, hBitmap);
				Size size = new Size(width, height);
				Point sourcePoint = new Point(0, 0);
				Point topPos = new Point(Left, Top);
				NativeMethods.BlendFunction blend = default(NativeMethods.BlendFunction);
				blend.BlendOp = 0;
				blend.BlendFlags = 0;
				// SourceConstantAlpha scales the whole image on top of each pixel's own alpha: 255
				// keeps it as drawn, and 128 roughly halves it.
				blend.SourceConstantAlpha = opacity;
				blend.AlphaFormat = 1;
				// The layered call uses the current Left/Top and sizes the window to the bitmap;
				// only then is it centred, so a 1920x1080 screen and a 600x400 bitmap give (660,
				// 340).
				NativeMethods.UpdateLayeredWindow(Handle, screenDc, ref topPos, ref size, memoryDc, ref sourcePoint, 0, ref blend, 2);
				Location = new Point((Screen.PrimaryScreen.Bounds.Width - width) / 2, (Screen.PrimaryScreen.Bounds.Height - height) / 2);
			}
			finally
			{
				NativeMethods.ReleaseDC(IntPtr.Zero, screenDc);
				// The old bitmap goes back into the memory DC before hBitmap is deleted, because
				// GDI will not delete a bitmap that is still selected into a DC.
				if (hBitmap != IntPtr.Zero)
				{
					NativeMethods.SelectObject(memoryDc, oldBitmap);
					NativeMethods.DeleteObject(hBitmap);
				}
				NativeMethods.DeleteDC(memoryDc);
			}
		}

		private void DrawInfo(Graphics graphics)
		{
			Color accentColor = Color.FromArgb(38, 178, 216);
			Color textColor = Color.FromArgb(218, 215, 212);
			Brush accentBrush = new SolidBrush(accentColor);
			Brush textBrush = new SolidBrush(textColor);
			Rectangle labelRect = new Rectangle(28, 0, 300, 8);
			string label = Localizer2.GetLocalizedString("1693") + AppConstants.ColonSeparator();
			InitializeLabelFormat();
			Font labelFont;
			Font valueFont;
			Font smallFont;
			// Chinese uses the localizer's font name; other languages use Arial and an upper-cased
			// label.
			if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
			{
				labelFont = new Font(Localizer2.GetFontName(), 12f, FontStyle.Bold);
				valueFont = new Font(Localizer2.GetFontName(), 13f);
				smallFont = new Font(Localizer2.GetFontName(), 11f);
			}
			else
			{
				labelFont = new Font("Arial", 11f, FontStyle.Bold);
				valueFont = new Font("Arial", 12f);
				smallFont = new Font("Arial", 10f);
				label = label.ToUpper();
			}
			// The box is the label font height plus 8 tall, so right-aligned text fits inside it.
			labelRect.Height = labelFont.Height + 8;
			int sectionGap = 40;
			labelRect.Y = 205;
			int y = 205;
			int valueX = labelRect.Right + 12;
			DrawLabel(graphics, "PCSWMM" + AppConstants.WordSpacing() + label, labelFont, accentBrush, labelRect);
			string value = GetVersionText();
			graphics.DrawString(value, valueFont, textBrush, new PointF(valueX, 205f));
			y = 245;
			labelRect.Y = y;
			DrawLabel(graphics, "SWMM" + AppConstants.WordSpacing() + label, labelFont, accentBrush, labelRect);
			value = GetSwmmVersionText();
			graphics.DrawString(value, valueFont, textBrush, new PointF(valueX, 245f));
			y = 285;
			labelRect.Y = y;
			DrawLabel(graphics, "EPANET" + AppConstants.WordSpacing() + label, labelFont, accentBrush, labelRect);
			value = GetEpanetVersionText();
			graphics.DrawString(value, valueFont, textBrush, new PointF(valueX, 285f));
			LicenseInfo license = LicenseManager.CurrentLicense;
			string licensee;
			string licenseNumber;
			string email;
			// The current license is used only when it exists, has a license number and a licensee
			// name is set; otherwise all three values come from the General registry section,
			// empty when absent.
			if (license != null && !string.IsNullOrEmpty(license.GetLicenseNumber()) && !string.IsNullOrEmpty(PCSWMM.BaseFavorite.Licensee))
			{
				licensee = PCSWMM.BaseFavorite.Licensee;
				licenseNumber = license.GetLicenseNumber();
				email = license.GetUserName();
			}
			else
			{
				licensee = GetRegisteredName();
				licenseNumber = AppHelpers.ReadRegistryString(null, "General", "License Number", "");
				email = AppHelpers.ReadRegistryString(null, "General", "Email", "");
			}
			label = Localizer2.GetLocalizedString("9606");
			labelRect.Y = y += sectionGap;
			DrawLabel(graphics, label, labelFont, accentBrush, labelRect);
			graphics.DrawString(licensee, valueFont, textBrush, new PointF(valueX, y));
			y += valueFont.Height + 5;
			graphics.DrawString(email, valueFont, textBrush, new PointF(valueX, y));
			y += valueFont.Height + 5;
			label = Localizer2.GetLocalizedString("1699");
			graphics.DrawString(label + AppConstants.WordSpacing() + licenseNumber, valueFont, textBrush, new PointF(valueX, y));
			y = 416;
			labelRect.Y = y;
			label = Localizer2.GetLocalizedString("9607");
			DrawLabel(graphics, label, labelFont, accentBrush, labelRect);
			label = "Sample Engineering Ltd.";
			graphics.DrawString(label, valueFont, textBrush, new PointF(valueX, 416f));
			y = 416 + valueFont.Height + 5;
			label = Localizer2.GetLocalizedString("1700");
			DateTime now = DateTime.Now;
			label = string.Format(label, now.Year);
			graphics.DrawString(label, smallFont, textBrush, new PointF(valueX + 2, y));
		}

		/// <summary>
		/// Must run before any DrawLabel call, because DrawLabel passes labelFormat to DrawString.
		/// </summary>
		private void InitializeLabelFormat()
		{
			labelFormat = new StringFormat();
			labelFormat.Alignment = StringAlignment.Far;
			labelFormat.LineAlignment = StringAlignment.Near;
		}

		private void DrawLabel(Graphics graphics, string text, Font font, Brush brush, Rectangle bounds)
		{
			graphics.DrawString(text, font, brush, bounds, labelFormat);
		}

		/// <summary>
		/// Returns two engine version names joined by " - ".
		/// </summary>
		internal static string GetEpanetVersionText()
		{
			return EngineWrapper.GetVersionName(VEPANET.EPANET2_0_12) + " - " + EngineWrapper.GetVersionName(VEPANET.EPANET2_2);
		}

		internal static string GetSwmmVersionText()
		{
			return SwmmVersions.GetName(SwmmVersions.SwmmVersion.SWMM5_0_013) + " - " + SwmmVersions.GetName(SwmmVersions.SwmmVersion.SWMM5_2_4);
		}

		/// <summary>
		/// Joins first and last names with a space, so when neither is stored the result is a
		/// single space.
		/// </summary>
		private string GetRegisteredName()
		{
			string firstName = AppHelpers.ReadRegistryString(null, "General", "First Name", "");
			string lastName = AppHelpers.ReadRegistryString(null, "General", "Last Name", "");
			return firstName + " " + lastName;
		}

		/// <summary>
		/// Concatenates the file version, a space, a localized string and FormMain.EmptyString(),
		/// then appends one of two localized strings chosen by FormMain.FilledOptionEnabled.
		/// </summary>
		private string GetVersionText()
		{
			string str = GetFileVersion() + " ";
			str += Localizer2.GetLocalizedString("1694");
			str += FormMain.EmptyString();
			if (FormMain.FilledOptionEnabled)
			{
				str = str + AppConstants.WordSpacing() + Localizer2.GetLocalizedString("9012");
			}
			else
			{
				str = str + AppConstants.WordSpacing() + Localizer2.GetLocalizedString("9013");
			}
			return str;
		}

		protected override CreateParams CreateParams
		{
			get
			{
				CreateParams createParams = base.CreateParams;
				// The flag is ORed into the extended style that is read when the handle is
				// created, so it is already set when DrawLayeredBitmap uses Handle.
				createParams.ExStyle |= 524288;
				return createParams;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Borderless, with no control box, icon or taskbar entry; the layered call later resizes
		/// the window to the bitmap.
		/// </summary>
		private void InitializeComponent()
		{
			SuspendLayout();
			ClientSize = new Size(419, 279);
			ControlBox = false;
			FormBorderStyle = FormBorderStyle.None;
			Name = "FormWelcome";
			ShowIcon = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterScreen;
			Text = "WelcomeForm";
			ResumeLayout(false);
		}
	}
}

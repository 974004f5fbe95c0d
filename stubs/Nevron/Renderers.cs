// Stand-in for the Nevron UI library: Nevron.UI.WinForm.Controls, the UI manager, palette and
// renderers. They keep what is set and draw nothing of their own but a fill. Only what the program calls.
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Threading;
using System.Windows.Forms;
using Nevron.GraphicsCore;
using Nevron.UI;
using WinFormsApplication = System.Windows.Forms.Application;

namespace Nevron.UI.WinForm.Controls
{
	using Graphics = global::System.Drawing.Graphics;

	/// <summary>The global palette applied to the library's controls.</summary>
	public static class NUIManager
	{
		public static NPalette Palette { get; set; } = new NPalette();

		public static int ThreadID => Thread.CurrentThread.ManagedThreadId;

		public static Rectangle VirtualScreen => SystemInformation.VirtualScreen;

		/// <summary>Hands the global palette to all open forms' controls.</summary>
		public static void ApplyPalette()
		{
			foreach (Form form in WinFormsApplication.OpenForms)
				ApplyPalette(form);
		}

		/// <summary>Hands the global palette to a control and the library controls inside it.</summary>
		public static void ApplyPalette(Control control)
		{
			if (control == null)
				return;
			if (control is NRendererProviderControl provider && provider.PaletteInheritance == default(PaletteInheritance))
				provider.Palette = Palette;
			foreach (Control child in control.Controls)
				ApplyPalette(child);
			control.Invalidate();
		}
	}

	public class NPaletteColorTable
	{
		public NPaletteColorTable(NPalette palette)
		{
			Control = new NColorInfo(palette.Control);
			ControlText = new NColorInfo(palette.ControlText);
		}

		public NColorInfo Control { get; }

		public NColorInfo ControlText { get; }
	}

	/// <summary>A set of colours and a blend style; holds what is set.</summary>
	public class NPalette : ICloneable
	{
		public ColorScheme Scheme { get; set; }

		public BlendStyle BlendStyle { get; set; }

		public Color Control { get; set; } = SystemColors.Control;

		public Color ControlText { get; set; } = SystemColors.ControlText;

		public Color ControlBorder { get; set; } = SystemColors.ControlDark;

		public Color ControlDark { get; set; } = SystemColors.ControlDark;

		public Color ControlLight { get; set; } = SystemColors.ControlLight;

		public Color Border { get; set; } = SystemColors.ControlDark;

		public Color SecondaryBorder { get; set; } = SystemColors.ControlDark;

		public Color SelectedBorder { get; set; } = SystemColors.Highlight;

		public Color Window { get; set; } = SystemColors.Window;

		public Color WindowText { get; set; } = SystemColors.WindowText;

		public Color Highlight { get; set; } = SystemColors.Highlight;

		public Color HighlightDark { get; set; } = SystemColors.Highlight;

		public Color HighlightLight { get; set; } = SystemColors.GradientInactiveCaption;

		public Color HighlightText { get; set; } = SystemColors.HighlightText;

		public Color CheckedDark { get; set; } = SystemColors.Highlight;

		public Color CheckedLight { get; set; } = SystemColors.GradientInactiveCaption;

		public Color PressedDark { get; set; } = SystemColors.Highlight;

		public Color PressedLight { get; set; } = SystemColors.GradientActiveCaption;

		public Color Caption { get; set; } = SystemColors.ActiveCaption;

		public Color CaptionText { get; set; } = SystemColors.ActiveCaptionText;

		public Color Menu { get; set; } = SystemColors.Menu;

		public Color MenuText { get; set; } = SystemColors.MenuText;

		public NColorInfo ControlCI => new NColorInfo(Control);

		public NColorInfo ControlTextCI => new NColorInfo(ControlText);

		public NColorInfo CaptionCI => new NColorInfo(Caption);

		public NPaletteColorTable ColorTable => new NPaletteColorTable(this);

		public bool ThemeEnabled { get; set; }

		public bool IsWindowsClassicThemeEnabled => false;

		public bool IsXPThemeEnabled => false;

		public object Clone() => MemberwiseClone();

		public void Copy(NPalette palette)
		{
			if (palette != null)
			{
				foreach (var property in typeof(NPalette).GetProperties())
				{
					if (property.CanWrite)
						property.SetValue(this, property.GetValue(palette));
				}
			}
		}

		public bool ShouldSerialize() => false;

		public void Reset() => Copy(new NPalette());
	}

	public class NUIRenderer : IDisposable
	{
		protected NPalette m_Palette = new NPalette();

		protected SolidBrush m_Brush = new SolidBrush(SystemColors.ControlText);

		protected Pen m_Pen = new Pen(SystemColors.ControlDark);

		public NUIRenderer() { }

		public NUIRenderer(object owner) { Owner = owner; }

		public object Owner { get; set; }

		public Control Parent { get => Owner as Control; set => Owner = value; }

		public NPalette Palette { get => m_Palette; set => m_Palette = value; }

		public SolidBrush Brush => m_Brush;

		public StringFormat StringFormat { get; set; } = new StringFormat();

		public virtual void Dispose()
		{
			m_Brush.Dispose();
			m_Pen.Dispose();
		}

		public static void DrawArrow(Graphics graphics, Rectangle bounds, Direction direction, Color color, bool enabled) { }

		public static void Fill(Graphics graphics, Rectangle bounds, float angle, Color begin, Color end, BlendStyle style, RoundingStyle rounding)
		{
			if (bounds.Width <= 0 || bounds.Height <= 0)
				return;
			using (var brush = new LinearGradientBrush(bounds, begin, end, angle))
				graphics.FillRectangle(brush, bounds);
		}

		public static void Draw(Graphics graphics, Rectangle bounds, Color border, Color fill, RoundingStyle rounding, bool gammaCorrected) { }

		public static void DrawBorder3D(Graphics graphics, Rectangle bounds, BorderStyle3D style, Color baseColor, Color borderColor) { }

		public static void DrawCheckBox(Graphics graphics, NPalette palette, Rectangle bounds, ButtonState state, bool hot) { }

		public static void DrawRadioButton(Graphics graphics, NPalette palette, Rectangle bounds, ButtonState state, bool hot) { }

		public static void DrawCheckGlyph(Graphics graphics, Rectangle bounds, Color color) { }

		public static void DrawImage(Graphics graphics, Image image, Rectangle bounds, bool disabled, bool shadow) { }

		public static void DrawImage(Graphics graphics, NDrawImageInfo info) { }

		public static void ToGrayScale(Bitmap bitmap, int amount) { }
	}

	/// <summary>How to draw a command image; holds what is set.</summary>
	public class NDrawImageInfo : IDisposable
	{
		public void Dispose() { }

		public Image Image { get; set; }

		public ImageDrawMode DrawMode { get; set; }

		public bool Disabled { get; set; }

		public float Alpha { get; set; } = 1f;

		public bool Shadow { get; set; }

		public Rectangle DestinationRect { get; set; }
	}

	/// <summary>A colour with derived shades.</summary>
	public class NColorInfo
	{
		public NColorInfo(Color color) { Color = color; }

		public Color Color { get; }

		public Color LightLight => ControlPaint.LightLight(Color);

		public Color GetGrayed(int amount) => NColorHelper.IncreaseBrightness(NColorHelper.ToGrayScale(Color), amount);
	}

	public class NButtonRenderer : NUIRenderer
	{
		public NButtonRenderer() { }

		public NButtonRenderer(ButtonBase owner) : base(owner) { }

		public virtual void DrawBackground(Graphics graphics, NButtonBaseInfo info) { }

		public virtual void DrawBorder(Graphics graphics, NButtonBaseInfo info) { }

		public virtual void DrawButtonDisabled(Graphics graphics, NButtonBaseInfo info) { }

		public virtual void DrawFocusRect(Graphics graphics, NButtonBaseInfo info, bool textOnly) { }

		public virtual void DrawImage(Graphics graphics, NButtonBaseInfo info) { }

		public virtual void DrawText(Graphics graphics, NButtonBaseInfo info) { }
	}

	public class NListBoxRenderer : NUIRenderer
	{
		protected NListBox m_List;

		protected Rectangle m_FillRect;

		protected Rectangle m_CheckRect;

		protected Rectangle m_ImageRect;

		protected Rectangle m_LeftRect;

		protected Rectangle m_TextRect;

		public NListBoxRenderer() { }

		public NListBoxRenderer(NListBox listBox) : base(listBox) { m_List = listBox; }

		public virtual void DrawItem(Graphics graphics, NListBoxItem item) { }

		public virtual void DrawItemBackground(Graphics graphics, NListBoxItem item) { }

		protected virtual void DrawCheckMark(Graphics graphics, NListBoxItem item) { }

		protected virtual void UpdateRects(Graphics graphics, NListBoxItem item) { }
	}

	public class NComboBoxRenderer : NListBoxRenderer
	{
		public NComboBoxRenderer(NComboBoxList list) : base(list) { }

		protected virtual void DrawButtonArrow(Graphics graphics, Rectangle bounds) { }
	}

	public class NCommandRenderer : NUIRenderer
	{
		public NCommandRenderer() { }

		public NCommandRenderer(object owner) : base(owner) { }

		public virtual void DrawCommand(NCommand command, Graphics graphics) { }

		public virtual void DrawArrow(NCommand command, Graphics graphics) { }

		public virtual void DrawSeparator(NCommand command, Graphics graphics) { }

		public virtual void DrawImage(NCommand command, Graphics graphics) { }

		protected virtual void UpdateTextBrush(NCommand command) { }

		protected virtual Rectangle GetImageRect(NCommand command) => Rectangle.Empty;
	}

	public class NToolbarRenderer : NCommandRenderer
	{
		public NToolbarRenderer() { }

		public NToolbarRenderer(NCommandParent parent) : base(parent) { }
	}

	public class NMenuRenderer : NCommandRenderer
	{
		public NMenuRenderer() { }

		public NMenuRenderer(NMenuWindow menuWindow) : base(menuWindow) { }
	}

	public class NExpanderRenderer : NUIRenderer
	{
		protected virtual void DrawHeaderArrow(Graphics graphics) { }
	}

	public class NTabControlRenderer : NUIRenderer
	{
		protected NTab m_Tab;

		protected Rectangle m_TabBounds;

		protected float m_fBrushAngle = 90f;

		public NTabControlRenderer(NTabControl owner) : base(owner) { }

		public virtual void DrawTab(NTab tab, Graphics graphics) { m_Tab = tab; }

		protected virtual Color GetTabTextColor() => SystemColors.ControlText;

		protected virtual void DrawTabStandardBackground(Graphics graphics) { }
	}

	public class NUpDownRenderer : NUIRenderer
	{
		public NUpDownRenderer(UpDownBase owner) : base(owner) { }

		protected void DrawArrow(Graphics graphics, Rectangle bounds, Direction direction) =>
			DrawArrow(graphics, bounds, direction, SystemColors.ControlText, Parent == null || Parent.Enabled);
	}
}

// Stand-in for the Nevron UI library: Nevron.UI.WinForm.Controls, the UI manager, palette and
// renderers. They keep what is set and draw nothing of their own. Only what the program calls.
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Threading;
using System.Windows.Forms;
using Nevron.GraphicsCore;
using Nevron.UI;

namespace Nevron.UI.WinForm.Controls
{
	using Graphics = global::System.Drawing.Graphics;

	/// <summary>The global palette applied to the library's controls.</summary>
	public static class NUIManager
	{
		public static NPalette Palette { get; set; } = new NPalette();

		public static int ThreadID => Thread.CurrentThread.ManagedThreadId;

		public static void ApplyPalette(Control control) { }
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

	public class NUIRenderer
	{
		public NUIRenderer() { }

		public NUIRenderer(object owner) { Owner = owner; }

		public object Owner { get; }

		public NPalette Palette { get; set; } = new NPalette();

		public StringFormat StringFormat { get; set; } = new StringFormat();

		public static void DrawArrow(Graphics graphics, Rectangle bounds, Direction direction, Color color, bool enabled) { }

		public static void Fill(Graphics graphics, Rectangle bounds, float angle, Color begin, Color end, BlendStyle style, RoundingStyle rounding) { }
	}

	/// <summary>What a button renderer is told of the button it draws.</summary>
	public class NButtonBaseInfo
	{
		public Rectangle Bounds { get; set; }

		public InteractiveState State { get; set; }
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
		public NListBoxRenderer() { }

		public NListBoxRenderer(NListBox listBox) : base(listBox) { }

		public NListBoxRenderer(NComboBoxList list) : base(list) { }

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

		public NToolbarRenderer(NToolbar toolbar) : base(toolbar) { }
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
		public NTabControlRenderer(NTabControl owner) : base(owner) { }

		public virtual void DrawTab(NTab tab, Graphics graphics) { }

		protected virtual Color GetTabTextColor() => SystemColors.ControlText;

		protected virtual void DrawTabStandardBackground(Graphics graphics) { }
	}

	public class NUpDownRenderer : NUIRenderer
	{
		public NUpDownRenderer(UpDownBase owner) : base(owner) { }
	}
}

// Stand-in for the Nevron UI library: Nevron.UI.WinForm.Controls, the controls. Each control derives
// from the nearest System.Windows.Forms control, keeps what is set and raises the usual events.
// Only what the program calls.
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Nevron.GraphicsCore;
using Nevron.UI;

namespace Nevron.UI.WinForm.Controls
{
	using Graphics = global::System.Drawing.Graphics;

	/// <summary>A control that has a renderer and a palette.</summary>
	public interface NControl
	{
		NUIRenderer Renderer { get; set; }
	}

	/// <summary>A control whose palette can be replaced or inherited.</summary>
	public interface NRendererProviderControl
	{
		NPalette Palette { get; set; }

		PaletteInheritance PaletteInheritance { get; set; }
	}

	public interface INSkinnableControl
	{
		void OnCurrentSkinChanged();
	}

	public interface INRendererProvider { }

	public interface INPaletteProvider { }

	public interface INControlBorderProvider
	{
		bool Enabled { get; }
	}

	/// <summary>The border of a control; holds what is set.</summary>
	public class NControlBorder
	{
		public NControlBorder() { }

		public NControlBorder(Control owner) { Owner = owner; }

		public Control Owner { get; }

		public BorderStyle3D Style { get; set; }

		public Color Color { get; set; }

		public int Width { get; set; } = 1;
	}

	/// <summary>A fill or stroke description; holds what is set.</summary>
	public class NRenderInfo
	{
		public Color Color { get; set; }

		public Color Color2 { get; set; }

		public FillStyle FillStyle { get; set; }

		public GradientStyle GradientStyle { get; set; }

		public RoundingEdges RoundingEdges { get; set; }

		public int Rounding { get; set; }

		public float Angle { get; set; }

		public float Width { get; set; } = 1;
	}

	public class NSkin { }

	public class NButton : Button, NControl, NRendererProviderControl
	{
		public NButton() { Renderer = CreateRendererCore(); }

		public NUIRenderer Renderer { get; set; }

		public NPalette Palette { get; set; } = new NPalette();

		public PaletteInheritance PaletteInheritance { get; set; }

		public NControlBorder Border { get; } = new NControlBorder();

		protected virtual NButtonRenderer CreateRendererCore() => new NButtonRenderer(this);
	}

	public class NOptionButton : NButton
	{
		public virtual void ShowOptions() { }

		protected virtual void DrawArrow(Graphics graphics) { }
	}

	public class NColorButton : NButton
	{
		public Color Color { get; set; }
	}

	public class NCheckBox : CheckBox, NControl, NRendererProviderControl
	{
		public NUIRenderer Renderer { get; set; } = new NButtonRenderer();

		public NPalette Palette { get; set; } = new NPalette();

		public PaletteInheritance PaletteInheritance { get; set; }
	}

	public class NRadioButton : RadioButton, NControl, NRendererProviderControl
	{
		public NUIRenderer Renderer { get; set; } = new NButtonRenderer();

		public NPalette Palette { get; set; } = new NPalette();

		public PaletteInheritance PaletteInheritance { get; set; }
	}

	public class NTextBox : TextBox, NRendererProviderControl
	{
		public NPalette Palette { get; set; } = new NPalette();

		public PaletteInheritance PaletteInheritance { get; set; }

		public NControlBorder Border { get; } = new NControlBorder();
	}

	public class NRichTextBox : RichTextBox, NRendererProviderControl
	{
		public NPalette Palette { get; set; } = new NPalette();

		public PaletteInheritance PaletteInheritance { get; set; }

		public NControlBorder Border { get; } = new NControlBorder();
	}

	public class NComboBox : ComboBox, NRendererProviderControl
	{
		public NPalette Palette { get; set; } = new NPalette();

		public PaletteInheritance PaletteInheritance { get; set; }

		public NControlBorder Border { get; } = new NControlBorder();

		protected virtual NComboBoxList CreateListCore() => new NComboBoxList(this);

		protected virtual Point GetDropDownLocation() => PointToScreen(new Point(0, Height));

		protected virtual TextBox CreateEditControl() => new TextBox();

		protected virtual bool OnEditBoxMessage(ref Message m) => false;

		protected virtual void SetState(InteractiveState state) { }
	}

	public class NFontComboBox : NComboBox { }

	/// <summary>The drop-down list of a combo box.</summary>
	public class NComboBoxList : Control
	{
		public NComboBoxList() { }

		public NComboBoxList(NComboBox comboBox) { ComboBox = comboBox; }

		public NComboBox ComboBox { get; }
	}

	public class NListBox : ListBox, NRendererProviderControl
	{
		public NListBox() { Renderer = CreateRendererCore(); }

		public NListBoxRenderer Renderer { get; set; }

		public NPalette Palette { get; set; } = new NPalette();

		public PaletteInheritance PaletteInheritance { get; set; }

		public NControlBorder Border { get; } = new NControlBorder();

		protected virtual NListBoxRenderer CreateRendererCore() => new NListBoxRenderer(this);
	}

	public class NListBoxItem
	{
		public NListBoxItem() { }

		public NListBoxItem(object item) { Item = item; Text = item?.ToString(); }

		public object Item { get; set; }

		public string Text { get; set; }

		public object Tag { get; set; }

		public Rectangle Bounds { get; set; }

		public override string ToString() => Text ?? string.Empty;
	}

	public class NListBoxItemCollection : CollectionBase { }

	public class NListView : ListView, NRendererProviderControl
	{
		public NPalette Palette { get; set; } = new NPalette();

		public PaletteInheritance PaletteInheritance { get; set; }
	}

	public class NGroupBox : GroupBox, NRendererProviderControl
	{
		public NPalette Palette { get; set; } = new NPalette();

		public PaletteInheritance PaletteInheritance { get; set; }

		protected virtual void DrawBorder(Graphics graphics, Rectangle borderRect) { }

		protected virtual void DrawText(Graphics graphics) { }
	}

	public class NProgressBar : ProgressBar, NRendererProviderControl
	{
		public NPalette Palette { get; set; } = new NPalette();

		public PaletteInheritance PaletteInheritance { get; set; }
	}

	public class NWaitingBar : Control { }

	public class NUIPanel : Panel, NRendererProviderControl
	{
		private bool loaded;

		public NPalette Palette { get; set; } = new NPalette();

		public PaletteInheritance PaletteInheritance { get; set; }

		public NControlBorder Border { get; } = new NControlBorder();

		public NRenderInfo FillInfo { get; } = new NRenderInfo();

		public NRenderInfo StrokeInfo { get; } = new NRenderInfo();

		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			if (!loaded)
			{
				loaded = true;
				OnLoad(EventArgs.Empty);
			}
		}

		protected virtual void OnLoad(EventArgs e) { }
	}

	public class NDecorator : Panel, NRendererProviderControl
	{
		public NPalette Palette { get; set; } = new NPalette();

		public PaletteInheritance PaletteInheritance { get; set; }

		public NRenderInfo FillInfo { get; } = new NRenderInfo();

		public NRenderInfo StrokeInfo { get; } = new NRenderInfo();
	}

	public class NShadowDecorator : NDecorator { }

	public class NExpander : Panel
	{
		public ExpanderState State { get; set; } = ExpanderState.Expanded;
	}

	public class NTabControl : TabControl, NRendererProviderControl
	{
		public NPalette Palette { get; set; } = new NPalette();

		public PaletteInheritance PaletteInheritance { get; set; }
	}

	public class NTabPage : TabPage
	{
		public NTabPage() { }

		public NTabPage(string text) : base(text) { }
	}

	/// <summary>One tab drawn by a tab control renderer.</summary>
	public class NTab { }

	public class NTabStrip : Control { }

	public class NLineControl : Control { }

	public class NRichTextLabel : Label { }

	public class NStatusBar : StatusBar { }

	public class NStatusBarPanel : StatusBarPanel { }

	public class NSplitter : Splitter { }

	public class NHScrollBar : HScrollBar { }

	public class NVScrollBar : VScrollBar
	{
		protected virtual int GetThumbPixelSize() => 0;
	}

	public class NTrackBar : Control
	{
		private bool loaded;

		public NRangeElement TrackBarElement { get; } = new NRangeElement();

		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			if (!loaded)
			{
				loaded = true;
				OnLoad(EventArgs.Empty);
			}
		}

		protected virtual void OnLoad(EventArgs e) { }
	}

	public class NDateTimePicker : DateTimePicker
	{
		public NControlBorder Border { get; } = new NControlBorder();
	}

	public class NColorPicker : Control
	{
		public Color Color { get; set; }
	}

	/// <summary>A pane of colour commands in a colour picker.</summary>
	public class NColorPaneBase : Control
	{
		protected virtual int DefaultColumns => 8;

		protected virtual Color GetColor(NCommand command) => Color.Empty;

		protected virtual GraphicsPath GetCommandPath(RectangleF bounds)
		{
			var path = new GraphicsPath();
			path.AddRectangle(bounds);
			return path;
		}

		protected virtual string GetTooltip(NCommand command) => null;

		protected virtual void DrawCommand(NCommand command, Graphics graphics) { }

		protected virtual void PopulateColors() { }
	}

	public class NLayeredWindow : Form
	{
		public virtual void ShowWindow(Point screenLocation)
		{
			Location = screenLocation;
			Show();
		}
	}

	public class NTaskDialog : Form
	{
		protected virtual int ShowCore(IWin32Window owner, NRectangle bounds) => (int)ShowDialog(owner);
	}

	/// <summary>A pop-up window hosting a control.</summary>
	public class NPopup : Component
	{
		public Control HostedControl { get; set; }

		public NPopupAnimationInfo AnimationInfo { get; } = new NPopupAnimationInfo();

		public virtual void Display() { }
	}

	public class NPopupNotify : NPopup
	{
		protected virtual void OnDisplayed(EventArgs e) { }

		protected virtual void OnClosed(EventArgs e) { }
	}

	public class NTooltip : Component { }

	public class NTooltipInfo { }

	public class NScrollableElement : NThemableElement { }

	public class NWinFormScrollableElement : NScrollableElement
	{
		protected virtual void PerformLayoutCore() { }

		public virtual void CreateFieldNonSerializedObjects() { }
	}

	public class NVScrollBarElement : NRangeElement { }

	public class NPushButtonElement : NImageAndTextItem { }

	public class ScrollBarEventArgs : EventArgs { }

	public delegate void ScrollBarEventHandler(object sender, ScrollBarEventArgs e);

	public class NValueUpdateEventArgs : EventArgs { }

	public class NFilterMessageEventArgs : EventArgs { }

	public delegate void NPreFilterMessageEventHandler(object sender, NFilterMessageEventArgs e);
}

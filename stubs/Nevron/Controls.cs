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
using Nevron.UI.WinForm;

namespace Nevron.UI.WinForm.Controls
{
	using Graphics = global::System.Drawing.Graphics;

	/// <summary>A control that has a renderer.</summary>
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

	/// <summary>A scroll bar of the library (horizontal or vertical).</summary>
	public interface NScrollBar
	{
		int Maximum { get; set; }

		int LargeChange { get; set; }
	}

	/// <summary>The border of a control; holds what is set.</summary>
	public class NControlBorder
	{
		public NControlBorder() { }

		public NControlBorder(Control owner) { Owner = owner; }

		public Control Owner { get; }

		public BorderStyle3D Style { get; set; }

		public Color BaseColor { get; set; }

		public int BorderWidth { get; set; } = 1;

		public bool InteractiveBorder { get; set; }

		public NPadding Margins => new NPadding(BorderWidth, BorderWidth, BorderWidth, BorderWidth);

		public void Update() { }

		// The program calls these two non-frame-painting hooks by name; they do nothing here.
		public void l1l1I1Il1I(Control control, NPalette palette, Message m) { }

		public void l1l1I1IllI(ref Message m) { }
	}

	/// <summary>A fill, stroke or shadow description; holds what is set.</summary>
	public class NRenderInfo
	{
		public bool Draw { get; set; } = true;

		public Color Color { get; set; }

		public Color Gradient1 { get; set; }

		public Color Gradient2 { get; set; }

		public float GradientAngle { get; set; }

		public FillStyle FillStyle { get; set; }

		public GradientStyle GradientStyle { get; set; }

		public RoundingEdges RoundingEdges { get; set; }

		public int Rounding { get; set; }

		public DashStyle DashStyle { get; set; }

		public PenStyle PenStyle { get; set; }

		public int PenWidth { get; set; } = 1;
	}

	public class NFillInfo : NRenderInfo { }

	public class NStrokeInfo : NRenderInfo { }

	public class NShadowInfo : NRenderInfo
	{
		public int OffsetX { get; set; } = 3;

		public int OffsetY { get; set; } = 3;
	}

	public class NSkin
	{
		public NSkinResource Resource { get; private set; }

		public bool Load(NSkinResource resource)
		{
			Resource = resource;
			return resource != null;
		}
	}

	public class NSkinResource
	{
		public NSkinResource(SkinResourceType type, string name) { Type = type; Name = name; }

		public SkinResourceType Type { get; }

		public string Name { get; }
	}

	/// <summary>Keeps the current skin and the controls that follow it.</summary>
	public class NSkinManager
	{
		private readonly ArrayList instances = new ArrayList();

		public static NSkinManager Instance { get; } = new NSkinManager();

		public NSkin Skin { get; set; }

		public bool Enabled => Skin != null;

		public void RegisterSkinnableInstance(INSkinnableControl control) => instances.Add(control);

		public void UnregisterSkinnableInstance(INSkinnableControl control) => instances.Remove(control);
	}

	/// <summary>Shows tooltips for controls.</summary>
	public class NTooltipController
	{
		private Control requester;

		public static NTooltipController Instance { get; } = new NTooltipController();

		public bool HasRequest(Control control) => requester == control;

		public void Display(Control control, NTooltipInfo info) { requester = control; }

		public void Close() { requester = null; }
	}

	/// <summary>Settable properties of a button (also what its renderer is told).</summary>
	public class NButtonBaseInfo
	{
		public Rectangle Bounds { get; set; }

		public InteractiveState State { get; set; }

		public int BorderOffset { get; set; }

		public Size ImageSize { get; set; } = new Size(16, 16);

		public bool ShowFocusRect { get; set; } = true;

		public bool WrapText { get; set; }

		public NTooltipInfo TooltipInfo { get; set; } = new NTooltipInfo();
	}

	public class NButtonBase : Button, NControl, NRendererProviderControl
	{
		public NUIRenderer Renderer { get; set; }

		public NPalette Palette { get; set; } = new NPalette();

		public PaletteInheritance PaletteInheritance { get; set; }

		public NControlBorder Border { get; } = new NControlBorder();

		public NButtonBaseInfo ButtonProperties { get; } = new NButtonBaseInfo();

		public InteractiveState State { get; protected set; }

		protected override void OnMouseEnter(EventArgs e) { State = InteractiveState.Hover; base.OnMouseEnter(e); }

		protected override void OnMouseLeave(EventArgs e) { State = InteractiveState.Normal; base.OnMouseLeave(e); }
	}

	public class NButton : NButtonBase
	{
		public NButton() { Renderer = CreateRendererCore(); }

		protected virtual NButtonRenderer CreateRendererCore() => new NButtonRenderer(this);
	}

	/// <summary>A button with an arrow that opens a menu of commands.</summary>
	public class NOptionButton : NButton
	{
		protected int m_nArrowWidth = 12;

		protected OptionButtonMode m_Mode;

		protected bool m_bShowArrow = true;

		public bool ShowArrow { get => m_bShowArrow; set => m_bShowArrow = value; }

		public NCommandCollection Commands { get; } = new NCommandCollection();

		public NMenuWindow MenuWindow { get; } = new NMenuWindow();

		public int ArrowWidth { get => m_nArrowWidth; set => m_nArrowWidth = value; }

		public virtual void ShowOptions() { }

		protected virtual void DrawArrow(Graphics graphics) { }
	}

	public class NColorButton : NOptionButton
	{
		private Color color;

		public Color Color
		{
			get => color;
			set
			{
				if (color != value)
				{
					color = value;
					ColorChanged?.Invoke(this, EventArgs.Empty);
				}
			}
		}

		public bool ArrowClickOptions { get; set; }

		public event EventHandler ColorChanged;
	}

	public class NCheckBox : CheckBox, NControl, NRendererProviderControl
	{
		public NUIRenderer Renderer { get; set; } = new NButtonRenderer();

		public NPalette Palette { get; set; } = new NPalette();

		public PaletteInheritance PaletteInheritance { get; set; }

		public NButtonBaseInfo ButtonProperties { get; } = new NButtonBaseInfo();

		public InteractiveState State { get; protected set; }
	}

	public class NRadioButton : RadioButton, NControl, NRendererProviderControl
	{
		public NUIRenderer Renderer { get; set; } = new NButtonRenderer();

		public NPalette Palette { get; set; } = new NPalette();

		public PaletteInheritance PaletteInheritance { get; set; }

		public NButtonBaseInfo ButtonProperties { get; } = new NButtonBaseInfo();

		public InteractiveState State { get; protected set; }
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

	/// <summary>Settable properties of the list of a combo box.</summary>
	public class NListProperties
	{
		public int ItemHeight { get; set; } = 16;

		public int ColumnWidth { get; set; }

		public bool ColumnOnLeft { get; set; }

		public bool Sorted { get; set; }

		public object DataSource { get; set; }

		public string DisplayMember { get; set; }

		public string CheckBoxDataMember { get; set; }
	}

	public class NComboBox : ComboBox, NRendererProviderControl
	{
		public NComboBox()
		{
			Renderer = new NComboBoxRenderer(CreateListCore());
		}

		public NPalette Palette { get; set; } = new NPalette();

		public PaletteInheritance PaletteInheritance { get; set; }

		public NControlBorder Border { get; } = new NControlBorder();

		public NComboBoxRenderer Renderer { get; set; }

		public NListProperties ListProperties { get; } = new NListProperties();

		public bool Editable { get; set; } = true;

		public TextBox EditControl { get; protected set; }

		public bool LoopEntered { get; protected set; }

		public bool AutoSizeDropDown { get; set; }

		public Rectangle GetArrowRect() => new Rectangle(Width - 18, 0, 18, Height);

		protected virtual NComboBoxList CreateListCore() => new NComboBoxList(this);

		protected virtual Point GetDropDownLocation() => PointToScreen(new Point(0, Height));

		protected virtual TextBox CreateEditControl() => new TextBox();

		protected virtual bool OnEditBoxMessage(ref Message m) => false;

		protected virtual void SetState(InteractiveState state) { }
	}

	public class NFontComboBox : NComboBox
	{
		public FontDisplayStyle DisplayStyle { get; set; }
	}

	/// <summary>The drop-down list of a combo box.</summary>
	public class NComboBoxList : NListBox
	{
		public NComboBoxList() { }

		public NComboBoxList(NComboBox comboBox) { ComboBox = comboBox; }

		public NComboBox ComboBox { get; }

		public int IndexFromPoint(int x, int y) => IndexFromPoint(new Point(x, y));
	}

	public class NListBoxItemCheckEventArgs : EventArgs
	{
		public NListBoxItemCheckEventArgs(NListBoxItem item) { Item = item; }

		public NListBoxItem Item { get; }
	}

	public delegate void NListBoxItemCheckedEventHandler(object sender, NListBoxItemCheckEventArgs e);

	public class NListBox : ListBox, NRendererProviderControl
	{
		public NListBox() { Renderer = CreateRendererCore(); }

		public NListBoxRenderer Renderer { get; set; }

		public NPalette Palette { get; set; } = new NPalette();

		public PaletteInheritance PaletteInheritance { get; set; }

		public NControlBorder Border { get; } = new NControlBorder();

		public Size ImageSize { get; set; } = new Size(16, 16);

		public bool CheckBoxes { get; set; }

		public NSkin Skin { get; set; }

		public event NListBoxItemCheckedEventHandler CheckedChanged;

		protected virtual NListBoxRenderer CreateRendererCore() => new NListBoxRenderer(this);

		protected virtual void OnCheckedChanged(NListBoxItemCheckEventArgs e) => CheckedChanged?.Invoke(this, e);
	}

	public class NListBoxItem
	{
		public NListBoxItem() { }

		public NListBoxItem(object item) { Item = item; Text = item?.ToString(); }

		public object Item { get; set; }

		public string Text { get; set; }

		public object Tag { get; set; }

		public bool Checked { get; set; }

		public int Index { get; set; } = -1;

		public Size ImageSize { get; set; }

		public Rectangle Bounds { get; set; }

		public override string ToString() => Text ?? string.Empty;
	}

	public class NListBoxItemCollection : CollectionBase
	{
		public NListBoxItem this[int index] => (NListBoxItem)List[index];

		public int Add(object item) => List.Add(item as NListBoxItem ?? new NListBoxItem(item));

		public void AddRange(object[] items)
		{
			foreach (object item in items)
				Add(item);
		}
	}

	public class NListView : ListView, NRendererProviderControl, ISupportInitialize
	{
		public NPalette Palette { get; set; } = new NPalette();

		public PaletteInheritance PaletteInheritance { get; set; }

		public ArrayList ExtendedColumns { get; } = new ArrayList();

		public int HeaderHeight { get; set; } = 20;

		public bool HeaderCustomDraw { get; set; }

		public bool ItemCustomDraw { get; set; }

		public bool AlternateRows { get; set; }

		public Color AlternateRowColorBackColor { get; set; }

		public bool SortedColumnShading { get; set; }

		public void BeginInit() { }

		public void EndInit() { }
	}

	/// <summary>Extra settings of a list view column (alignment, padding, sorting).</summary>
	public class NHeaderColumnExtendedInfo
	{
		public NHeaderColumnExtendedInfo(ColumnHeader column, ContentAlignment headerAlign, ContentAlignment contentAlign, ContentAlignment imageAlign,
			ImageTextRelation imageTextRelation, Image image, NPadding padding, bool sortable, SortMode sortMode, bool resizable)
		{
			Column = column;
			HeaderAlign = headerAlign;
			ContentAlign = contentAlign;
			ImageAlign = imageAlign;
			ImageTextRelation = imageTextRelation;
			Image = image;
			Padding = padding;
			Sortable = sortable;
			SortMode = sortMode;
			Resizable = resizable;
		}

		public ColumnHeader Column { get; }

		public ContentAlignment HeaderAlign { get; set; }

		public ContentAlignment ContentAlign { get; set; }

		public ContentAlignment ImageAlign { get; set; }

		public ImageTextRelation ImageTextRelation { get; set; }

		public Image Image { get; set; }

		public NPadding Padding { get; set; }

		public bool Sortable { get; set; }

		public SortMode SortMode { get; set; }

		public bool Resizable { get; set; }
	}

	public class NGroupBox : GroupBox, NRendererProviderControl
	{
		public NPalette Palette { get; set; } = new NPalette();

		public PaletteInheritance PaletteInheritance { get; set; }

		public GroupBoxStyle Style { get; set; }

		public int ImageIndex { get; set; } = -1;

		protected virtual void DrawBorder(Graphics graphics, Rectangle borderRect) { }

		protected virtual void DrawText(Graphics graphics) { }
	}

	/// <summary>Settable properties of a progress bar.</summary>
	public class NProgressBarProperties
	{
		public bool Segments { get; set; }

		public int SegmentStep { get; set; }

		public ProgressBarStyle Style { get; set; }
	}

	public class NProgressBar : ProgressBar, NRendererProviderControl
	{
		public NPalette Palette { get; set; } = new NPalette();

		public PaletteInheritance PaletteInheritance { get; set; }

		public NProgressBarProperties Properties { get; } = new NProgressBarProperties();
	}

	public class NWaitingBar : Control
	{
		public NPalette Palette { get; set; } = new NPalette();
	}

	public class NUIPanel : Panel, NRendererProviderControl
	{
		private bool loaded;

		public NPalette Palette { get; set; } = new NPalette();

		public PaletteInheritance PaletteInheritance { get; set; }

		public NControlBorder Border { get; } = new NControlBorder();

		public NFillInfo FillInfo { get; } = new NFillInfo();

		public NStrokeInfo StrokeInfo { get; } = new NStrokeInfo();

		public bool UseCustomScrollBars { get; set; }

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

	public class NDecorator : Panel, NRendererProviderControl, ISupportInitialize
	{
		public NPalette Palette { get; set; } = new NPalette();

		public PaletteInheritance PaletteInheritance { get; set; }

		public NFillInfo FillInfo { get; } = new NFillInfo();

		public NStrokeInfo StrokeInfo { get; } = new NStrokeInfo();

		public NShadowInfo ShadowInfo { get; } = new NShadowInfo();

		public void BeginInit() { }

		public void EndInit() { }
	}

	public class NShadowDecorator : NDecorator { }

	/// <summary>A panel that expands and collapses under a header.</summary>
	public class NExpander : Panel
	{
		private ExpanderState state = ExpanderState.Expanded;

		public ExpanderState State
		{
			get => state;
			set
			{
				if (state != value)
				{
					state = value;
					StateChanged?.Invoke(this, EventArgs.Empty);
				}
			}
		}

		public bool Animate { get; set; }

		public bool FocusRect { get; set; }

		public NExpanderRenderer Renderer { get; set; } = new NExpanderRenderer();

		public event EventHandler StateChanged;
	}

	public class NTabControl : TabControl, NRendererProviderControl
	{
		public NTabControl() { Renderer = new NTabControlRenderer(this); }

		public NPalette Palette { get; set; } = new NPalette();

		public PaletteInheritance PaletteInheritance { get; set; }

		public NTabControlRenderer Renderer { get; set; }

		public bool CloseTabOnMiddleClick { get; set; }

		public bool HasArrows { get; set; }

		public bool ShowFocusRect { get; set; }

		public int TabCurveWidth { get; set; }

		public event CancelEventHandler ClosingTab;
	}

	public class NTabPage : TabPage
	{
		public NTabPage() { }

		public NTabPage(string text) : base(text) { }
	}

	/// <summary>One tab drawn by a tab control renderer.</summary>
	public class NTab { }

	public class NTabStrip : Control
	{
		public Size ImageSize { get; set; } = new Size(16, 16);
	}

	public class NLineControl : Control
	{
		public Orientation Orientation { get; set; }
	}

	/// <summary>A label showing rich (HTML-like) text.</summary>
	public class NRichTextLabel : Label, ISupportInitialize
	{
		public NImageAndTextItem Item { get; } = new NImageAndTextItem();

		public NRectangle ElementBounds => new NRectangle(ClientRectangle);

		public NFillInfo FillInfo { get; } = new NFillInfo();

		public NStrokeInfo StrokeInfo { get; } = new NStrokeInfo();

		public NShadowInfo ShadowInfo { get; } = new NShadowInfo();

		public void BeginInit() { }

		public void EndInit() { }
	}

	public class NStatusBar : StatusBar
	{
		public NPalette Palette { get; set; } = new NPalette();
	}

	public class NStatusBarPanel : StatusBarPanel
	{
		public bool Visible { get; set; } = true;

		public Color BackColor { get; set; }

		public Color ForeColor { get; set; }

		public Control Control { get; set; }

		public Rectangle Bounds { get; set; }
	}

	public class NSplitter : Splitter { }

	public class ScrollBarEventArgs : EventArgs
	{
		public ScrollBarEventArgs(int oldValue, int newValue) { OldValue = oldValue; NewValue = newValue; }

		public int OldValue { get; }

		public int NewValue { get; }
	}

	public delegate void ScrollBarEventHandler(object sender, ScrollBarEventArgs e);

	public class NHScrollBar : HScrollBar, NScrollBar { }

	public class NVScrollBar : VScrollBar, NScrollBar
	{
		protected virtual int GetThumbPixelSize() => 0;
	}

	public class NScrollBarButton { }

	public class NValueUpdateEventArgs : EventArgs { }

	public delegate void NValueUpdateEventHandler(object sender, NValueUpdateEventArgs e);

	/// <summary>The track bar element of a track bar: value, ticks and thumb.</summary>
	public class NTrackBarElement : NRangeElement
	{
		public NTickInfo TickInfo { get; set; }

		public NSize ThumbSize { get; set; }

		public NBoundableElement Thumb { get; } = new NBoundableElement();

		public event NValueUpdateEventHandler ValueUpdateRequested;

		public NRectangle GetShaftBounds() => Bounds;
	}

	public class NTrackBar : Control, ISupportInitialize
	{
		private bool loaded;

		public NTrackBarElement TrackBarElement { get; } = new NTrackBarElement();

		public void BeginInit() { }

		public void EndInit() { }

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

		public NPalette Palette { get; set; } = new NPalette();

		public NRectangle GetDropDownButtonRect() => new NRectangle(Width - 18, 0, 18, Height);
	}

	public class NColorPicker : Control
	{
		private Color color;

		public Color Color
		{
			get => color;
			set
			{
				if (color != value)
				{
					color = value;
					ColorChanged?.Invoke(this, EventArgs.Empty);
				}
			}
		}

		public event EventHandler ColorChanged;
	}

	/// <summary>A pane of colour commands in a colour picker.</summary>
	public class NColorPaneBase : Control
	{
		public Size CommandSize { get; set; } = new Size(16, 16);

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

	public class NColorDialog : ColorDialog
	{
		public NColorDialog(Color color) { Color = color; }

		public IWin32Window Owner { get; set; }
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

	public class NFilterMessageEventArgs : EventArgs
	{
		public NFilterMessageEventArgs(Message message) { Message = message; }

		public Message Message { get; }

		public bool Cancel { get; set; }
	}

	public delegate void NPreFilterMessageEventHandler(object sender, NFilterMessageEventArgs e);

	/// <summary>A pop-up window hosting a control; shown at its placement target.</summary>
	public class NPopup : Component
	{
		private Form window;

		public static event NPreFilterMessageEventHandler PreFilterMessage;

		public Control HostedControl { get; set; }

		public Control PlacementTarget { get; set; }

		public NPopupPlacementInfo PlacementInfo { get; } = new NPopupPlacementInfo();

		public NPopupAnimationInfo AnimationInfo { get; } = new NPopupAnimationInfo();

		public NSize Size { get; set; }

		public Point Location { get; set; }

		public IWin32Window Owner { get; set; }

		public NPadding Padding { get; set; }

		public PopupRounding Rounding { get; set; }

		public PopupBorderStyle BorderStyle { get; set; }

		public Point ShadowOffset { get; set; } = new Point(4, 4);

		public bool HasShadow { get; set; } = true;

		public bool TopMost { get; set; }

		public bool ActivateOnDisplay { get; set; }

		public Keys AcceptKey { get; set; }

		public PopupCloseResult CloseResult { get; set; }

		public bool IsDisplayed => window != null && window.Visible;

		public event EventHandler Displayed;

		public event CancelEventHandler Closing;

		public event EventHandler Closed;

		public virtual void Display()
		{
			if (window == null)
			{
				window = new Form
				{
					FormBorderStyle = FormBorderStyle.None,
					ShowInTaskbar = false,
					StartPosition = FormStartPosition.Manual,
					TopMost = TopMost,
				};
				window.Deactivate += (s, e) => Close();
			}
			Size size = Size.IsEmpty && HostedControl != null ? HostedControl.Size : (Size)Size;
			window.ClientSize = size;
			if (HostedControl != null && HostedControl.Parent != window)
			{
				HostedControl.Dock = DockStyle.Fill;
				window.Controls.Add(HostedControl);
			}
			Point location = Location;
			if (PlacementTarget != null)
				location = PlacementTarget.PointToScreen(new Point(PlacementInfo.Offset.X, PlacementTarget.Height + PlacementInfo.Offset.Y));
			window.Location = location;
			if (Owner is Form owner)
				window.Show(owner);
			else
				window.Show();
			OnDisplayed(EventArgs.Empty);
		}

		public void Close()
		{
			if (window == null || !window.Visible)
				return;
			var e = new CancelEventArgs();
			Closing?.Invoke(this, e);
			if (e.Cancel)
				return;
			window.Hide();
			OnClosed(EventArgs.Empty);
		}

		protected virtual void OnDisplayed(EventArgs e) => Displayed?.Invoke(this, e);

		protected virtual void OnClosed(EventArgs e) => Closed?.Invoke(this, e);

		protected override void Dispose(bool disposing)
		{
			if (disposing && window != null)
			{
				window.Controls.Clear();
				window.Dispose();
				window = null;
			}
			base.Dispose(disposing);
		}

		internal static bool RaisePreFilterMessage(object sender, Message message)
		{
			var e = new NFilterMessageEventArgs(message);
			PreFilterMessage?.Invoke(sender, e);
			return e.Cancel;
		}
	}

	public class NPopupCaption
	{
		public NImageAndTextItem Content { get; } = new NImageAndTextItem();
	}

	/// <summary>A notification pop-up (caption and content) that hides by itself.</summary>
	public class NPopupNotify : NPopup
	{
		public NPopupCaption Caption { get; } = new NPopupCaption();

		public NImageAndTextItem Content { get; } = new NImageAndTextItem();

		public NPalette Palette { get; set; } = new NPalette();

		public Font Font { get; set; }

		public PopupAnimation Animation { get; set; }

		public PopupAnimationDirection AnimationDirection { get; set; }

		public int AnimationInterval { get; set; }

		public int AnimationSteps { get; set; }

		public bool AutoHide { get; set; }

		public int VisibleSpan { get; set; }

		public int Opacity { get; set; } = 255;

		public bool FullOpacityOnMouseOver { get; set; }

		public bool VisibleOnMouseOver { get; set; }

		public bool OptionsButton { get; set; }

		public PredefinedPopupStyle PredefinedStyle { get; set; }

		public void Show() => Display();
	}

	public class NTooltipInfo : IDisposable
	{
		public string ContentText { get; set; }

		public int InitialDelay { get; set; }

		public int VisibleDuration { get; set; }

		public TooltipTriggerEvent TirggerEvent { get; set; }

		public NPopupPlacementInfo PlacementInfo { get; } = new NPopupPlacementInfo();

		public void Dispose() { }
	}

	/// <summary>A tooltip with a heading and a content; set on a control.</summary>
	public class NTooltip : Component
	{
		public NImageAndTextItem Content { get; } = new NImageAndTextItem();

		public NImageAndTextItem Heading { get; } = new NImageAndTextItem();

		public bool HasRounding { get; set; }

		public int ShowDelay { get; set; }

		public int HideDelay { get; set; }

		public bool Visible { get; private set; }

		public Control Target { get; private set; }

		public void SetTooltip(Control control) { Target = control; }

		public void RemoveTooltip()
		{
			Target = null;
			Visible = false;
		}
	}

	/// <summary>A panel with a header and a footer.</summary>
	public class NGrouper : Panel
	{
		public NImageAndTextItem HeaderItem { get; } = new NImageAndTextItem();

		public NImageAndTextItem FooterItem { get; } = new NImageAndTextItem();

		public NFillInfo FooterFillInfo { get; } = new NFillInfo();

		public NShadowInfo ShadowInfo { get; } = new NShadowInfo();
	}

	public class NScrollableElement : NThemableElement
	{
		public NRectangle LayoutRectangle { get; set; }

		public NRectangle ViewBounds { get; set; }

		public NRectangle ChildrenClipRect { get; set; }

		public void PerformLayout() => PerformLayoutCore();

		protected virtual void PerformLayoutCore() { }
	}

	public class NWinFormScrollableElement : NScrollableElement
	{
		public virtual void CreateFieldNonSerializedObjects() { }
	}

	public class NVScrollBarElement : NRangeElement { }

	public class NPushButtonElement : NImageAndTextItem
	{
		public int Id { get; set; }
	}
}

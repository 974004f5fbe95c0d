// Stand-in for the Nevron UI library: Nevron.UI.WinForm.Controls, the controls. Each control derives
// from the nearest System.Windows.Forms control, keeps what is set and raises the usual events.
// Only what the program calls.
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Net;
using System.Text.RegularExpressions;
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

		/// <summary>
		/// Update does nothing here and the border is never painted; Style, BaseColor, BorderWidth
		/// and InteractiveBorder are only stored. The library's border draws itself by them.
		/// </summary>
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

		/// <summary>
		/// Load reads nothing from the resource. It keeps the resource and reports success for any
		/// one that is not null, while the library's skin loads its images and colours from it.
		/// </summary>
		public bool Load(NSkinResource resource)
		{
			Resource = resource;
			return resource != null;
		}
	}

	public class NSkinResource
	{
		public NSkinResource(SkinResourceType type, string name) { Type = type; Name = name; }

		public string AssemblyName { get; set; }

		public SkinResourceType Type { get; }

		public string Name { get; }
	}

	/// <summary>Keeps the current skin and the controls that follow it.</summary>
	public class NSkinManager
	{
		private readonly ArrayList instances = new ArrayList();

		public static NSkinManager Instance { get; } = new NSkinManager();

		/// <summary>
		/// Setting Skin calls OnCurrentSkinChanged on none of the registered controls, which the
		/// library's manager does when its skin changes.
		/// </summary>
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

		/// <summary>
		/// Display only records the requester for HasRequest. No tooltip appears, while the library
		/// opens a tooltip window with the info.
		/// </summary>
		public void Display(Control control, NTooltipInfo info) { requester = control; }

		public void Close() { requester = null; }
	}

	/// <summary>Settable properties of a button (also what its renderer is told).</summary>
	public class NButtonBaseInfo
	{
		private InteractiveState m_State;

		public Rectangle Bounds { get; set; }

		public InteractiveState State { get => m_State; set => m_State = value; }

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

		public bool TransparentBackground { get; set; }

		public bool Selectable
		{
			get => GetStyle(ControlStyles.Selectable);
			set => SetStyle(ControlStyles.Selectable, value);
		}

		/// <summary>
		/// The state only moves between Hover and Normal and no pressed state is ever set, unlike
		/// the library's buttons.
		/// </summary>
		protected override void OnMouseEnter(EventArgs e) { State = InteractiveState.Hover; base.OnMouseEnter(e); }

		protected override void OnMouseLeave(EventArgs e) { State = InteractiveState.Normal; base.OnMouseLeave(e); }
	}

	public class NButton : NButtonBase
	{
		public NButton() { Renderer = CreateRendererCore(); }

		public NVisibility Visibility { set => Visible = value != NVisibility.Collapsed; }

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

		public OptionButtonMode Mode { get => m_Mode; set => m_Mode = value; }

		/// <summary>Whether a click on the arrow opens the commands (otherwise it raises ArrowClick).</summary>
		public bool ArrowClickOptions { get; set; } = true;

		public event EventHandler ArrowClick;

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			if (e.Button == MouseButtons.Left && e.X >= Width - m_nArrowWidth)
			{
				if (ArrowClickOptions && Commands.Count > 0)
					ShowOptions();
				else
					ArrowClick?.Invoke(this, EventArgs.Empty);
			}
		}

		/// <summary>Opens the commands as a menu under the button.</summary>
		public virtual void ShowOptions()
		{
			// The options open as a WinForms ContextMenuStrip. MenuWindow's events are never
			// raised and its options other than Font are ignored, while the library opens them in
			// its menu window.
			var strip = new ContextMenuStrip();
			if (MenuWindow.MenuOptions.Font != null)
				strip.Font = MenuWindow.MenuOptions.Font;
			strip.Items.AddRange(NCommandParent.BuildMenuItems(Commands, null));
			strip.Closed += (s, e) => strip.BeginInvoke(new Action(() => { NCommandParent.DisposeItems(strip.Items); strip.Dispose(); }));
			strip.Show(this, new Point(0, Height));
		}

		protected Rectangle GetArrowRect() => new Rectangle(Width - m_nArrowWidth, 0, m_nArrowWidth, Height);

		/// <summary>
		/// DrawArrow is never called in this stub and no arrow is drawn, so the button paints as a
		/// plain Button. A left click on its rightmost ArrowWidth pixels still acts as an arrow
		/// click.
		/// </summary>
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

		public TextBoxInputMode InputMode { get; set; }

		/// <summary>
		/// UpdateScrollBars does nothing in this stub; the text box's own scroll bars follow its
		/// content.
		/// </summary>
		public void UpdateScrollBars() { }

		public PaletteInheritance PaletteInheritance { get; set; }

		public NControlBorder Border { get; } = new NControlBorder();

		/// <summary>Keys typed into a combo box reach its edit box's handlers.</summary>
		internal void RaiseKeyDown(KeyEventArgs e) => OnKeyDown(e);

		internal void RaiseKeyPress(KeyPressEventArgs e) => OnKeyPress(e);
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
		private NComboBoxList list;
		private NComboBoxRenderer renderer;

		private NComboBoxList List => list ?? (list = CreateListCore());

		/// <summary>The edit box is made by CreateEditControl and kept in step with the combo box's
		/// text; keys typed into the combo box go through its events first.</summary>
		public NComboBox()
		{
			EditControl = CreateEditControl();
			EditControl.TextChanged += (s, e) =>
			{
				if (DropDownStyle != ComboBoxStyle.DropDownList && Text != EditControl.Text)
					Text = EditControl.Text;
			};
		}

		protected override void OnTextChanged(EventArgs e)
		{
			if (EditControl != null && EditControl.Text != Text)
				EditControl.Text = Text;
			base.OnTextChanged(e);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			(EditControl as NTextBox)?.RaiseKeyDown(e);
			if (!e.Handled)
				base.OnKeyDown(e);
		}

		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			(EditControl as NTextBox)?.RaiseKeyPress(e);
			if (!e.Handled)
				base.OnKeyPress(e);
		}

		/// <summary>The items, kept by the drop-down list and copied to the combo box when they change.</summary>
		public new NListBoxItemCollection Items => List.Items;

		public override int SelectedIndex
		{
			get => base.SelectedIndex;
			set
			{
				SyncItems();
				base.SelectedIndex = value;
			}
		}

		internal void SyncItems()
		{
			bool same = base.Items.Count == List.Items.Count;
			for (int i = 0; same && i < List.Items.Count; i++)
				same = ReferenceEquals(base.Items[i], List.Items[i]);
			if (same)
				return;
			object selected = base.SelectedItem;
			BeginUpdate();
			base.Items.Clear();
			foreach (object item in List.Items)
				base.Items.Add(item);
			EndUpdate();
			if (selected != null && base.Items.Contains(selected))
				base.SelectedItem = selected;
		}

		public NPalette Palette { get; set; } = new NPalette();

		public PaletteInheritance PaletteInheritance { get; set; }

		public NControlBorder Border { get; } = new NControlBorder();

		public NComboBoxRenderer Renderer
		{
			get => renderer ?? (renderer = new NComboBoxRenderer(List));
			set => renderer = value;
		}

		public NListProperties ListProperties { get; } = new NListProperties();

		/// <summary>
		/// Editable, AutoSizeDropDown, ImageList and AcceptTextChangeOnReturnOnly are only stored
		/// and change nothing in this stub. With Editable false the library's combo box takes no
		/// typed text, which here only the DropDownList style gives.
		/// </summary>
		public bool Editable { get; set; } = true;

		public TextBox EditControl { get; protected set; }

		public bool LoopEntered { get; protected set; }

		public bool AutoSizeDropDown { get; set; }

		public int DropDownItems { get => MaxDropDownItems; set => MaxDropDownItems = Math.Max(1, Math.Min(100, value)); }

		public ImageList ImageList { get; set; }

		public bool AcceptTextChangeOnReturnOnly { get; set; }

		public NTooltipInfo TooltipInfo { get; } = new NTooltipInfo();

		public event EventHandler BeforeDrop;

		/// <summary>Fills the items with an enumeration's values: each item's text is the name, its tag the value.</summary>
		public void FillFromEnum(Type enumType)
		{
			Items.Clear();
			foreach (object value in Enum.GetValues(enumType))
				Items.Add(new NListBoxItem(value) { Text = Enum.GetName(enumType, value) });
		}

		protected override void OnDropDown(EventArgs e)
		{
			BeforeDrop?.Invoke(this, EventArgs.Empty);
			SyncItems();
			base.OnDropDown(e);
		}

		public Rectangle GetArrowRect() => new Rectangle(Width - 18, 0, 18, Height);

		protected virtual NComboBoxList CreateListCore() => new NComboBoxList(this);

		protected virtual Point GetDropDownLocation() => PointToScreen(new Point(0, Height));

		protected virtual TextBox CreateEditControl() => new NTextBox();

		/// <summary>
		/// OnEditBoxMessage and SetState are never called in this stub.
		/// </summary>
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

		internal override void OnItemsChanged() => ComboBox?.SyncItems();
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

		public new NListBoxItemCollection Items => (NListBoxItemCollection)base.Items;

		public CheckStyle CheckStyle { get; set; }

		public string CheckBoxDataMember { get; set; }

		public bool ShowFocusRect { get; set; } = true;

		public bool ColumnOnLeft { get; set; }

		public void SelectAll()
		{
			if (SelectionMode == SelectionMode.MultiSimple || SelectionMode == SelectionMode.MultiExtended)
			{
				for (int i = 0; i < base.Items.Count; i++)
					SetSelected(i, true);
			}
		}

		public NListBoxRenderer Renderer { get; set; }

		public NPalette Palette { get; set; } = new NPalette();

		public PaletteInheritance PaletteInheritance { get; set; }

		public NControlBorder Border { get; } = new NControlBorder();

		public Size ImageSize { get; set; } = new Size(16, 16);

		public bool CheckBoxes { get; set; }

		public NSkin Skin { get; set; }

		public event NListBoxItemCheckedEventHandler CheckedChanged;

		protected virtual NListBoxRenderer CreateRendererCore() => new NListBoxRenderer(this);

		protected override ObjectCollection CreateItemCollection() => new NListBoxItemCollection(this);

		internal virtual void OnItemsChanged() { }

		protected virtual void OnCheckedChanged(NListBoxItemCheckEventArgs e) => CheckedChanged?.Invoke(this, e);
	}

	public class NListBoxItem
	{
		public NListBoxItem() { }

		public NListBoxItem(object item) { Item = item; Tag = item; Text = item?.ToString(); }

		public object Item { get; set; }

		public string Text { get; set; }

		public object Tag { get; set; }

		public bool Checked { get; set; }

		public int Index { get; set; } = -1;

		public int ImageIndex { get; set; } = -1;

		public Size ImageSize { get; set; }

		public Rectangle Bounds { get; set; }

		public override string ToString() => Text ?? string.Empty;
	}

	/// <summary>The items of a list box (or of a combo box's list): each is an NListBoxItem; a
	/// value that is not one is wrapped. Text look-ups match an item's text.</summary>
	public class NListBoxItemCollection : ListBox.ObjectCollection
	{
		private readonly NListBox owner;

		public NListBoxItemCollection(NListBox owner) : base(owner) { this.owner = owner; }

		public new NListBoxItem this[int index]
		{
			get => (NListBoxItem)base[index];
			set
			{
				base[index] = value;
				Changed();
			}
		}

		public new int Add(object item)
		{
			int index = base.Add(Wrap(item));
			Changed();
			return index;
		}

		public void AddRange(object[] items)
		{
			foreach (object item in items)
				base.Add(Wrap(item));
			Changed();
		}

		public new void Insert(int index, object item)
		{
			base.Insert(index, Wrap(item));
			Changed();
		}

		public new void Remove(object value)
		{
			int index = IndexOf(value);
			if (index >= 0)
				RemoveAt(index);
		}

		public new void RemoveAt(int index)
		{
			base.RemoveAt(index);
			Changed();
		}

		public new void Clear()
		{
			base.Clear();
			Changed();
		}

		public new int IndexOf(object value)
		{
			for (int i = 0; i < Count; i++)
			{
				NListBoxItem item = this[i];
				if (Equals(item, value) || (value is string text && item.Text == text) || (value != null && Equals(item.Item, value)))
					return i;
			}
			return -1;
		}

		public new bool Contains(object value) => IndexOf(value) >= 0;

		/// <summary>Moves an item to a new position.</summary>
		public void SetIndex(int oldIndex, int newIndex)
		{
			NListBoxItem item = this[oldIndex];
			base.RemoveAt(oldIndex);
			base.Insert(newIndex, item);
			Changed();
		}

		private static NListBoxItem Wrap(object item) => item as NListBoxItem ?? new NListBoxItem(item);

		private void Changed()
		{
			for (int i = 0; i < Count; i++)
				this[i].Index = i;
			owner.OnItemsChanged();
		}
	}

	public class NListView : ListView, NRendererProviderControl, ISupportInitialize
	{
		public NPalette Palette { get; set; } = new NPalette();

		public PaletteInheritance PaletteInheritance { get; set; }

		/// <summary>
		/// ExtendedColumns, HeaderHeight, the custom-draw flags, AlternateRows and
		/// SortedColumnShading are only stored, and UpdateHeader does nothing. The header and rows
		/// look as a plain ListView's do, without the library's alignment, padding or alternate row
		/// colours.
		/// </summary>
		public ArrayList ExtendedColumns { get; } = new ArrayList();

		public int HeaderHeight { get; set; } = 20;

		public bool HeaderCustomDraw { get; set; }

		public bool ItemCustomDraw { get; set; }

		public bool AlternateRows { get; set; }

		public Color AlternateRowColorBackColor { get; set; }

		public bool SortedColumnShading { get; set; }

		/// <summary>Sorts the rows by the text of one column.</summary>
		public void Sort(int column)
		{
			ListViewItemSorter = global::System.Collections.Generic.Comparer<ListViewItem>.Create((a, b) => string.Compare(
				column < a.SubItems.Count ? a.SubItems[column].Text : string.Empty,
				column < b.SubItems.Count ? b.SubItems[column].Text : string.Empty, StringComparison.CurrentCulture));
			Sort();
		}

		public void UpdateHeader() { }

		public void UpdateScrollBars() { }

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

		protected Rectangle GetTextRect()
		{
			Size size = TextRenderer.MeasureText(Text ?? string.Empty, Font);
			return new Rectangle(8, 0, size.Width, size.Height);
		}

		/// <summary>
		/// DrawBorder and DrawText are never called by this stub and Style is only stored, so the
		/// group box paints as a plain GroupBox.
		/// </summary>
		protected virtual void DrawBorder(Graphics graphics, Rectangle borderRect) { }

		protected virtual void DrawText(Graphics graphics) { }
	}

	/// <summary>Settable properties of a progress bar.</summary>
	public class NProgressBarProperties
	{
		private readonly ProgressBar owner;

		public NProgressBarProperties(ProgressBar owner) { this.owner = owner; }

		public int Minimum { get => owner.Minimum; set => owner.Minimum = value; }

		public int Maximum { get => owner.Maximum; set => owner.Maximum = value; }

		public int Value { get => owner.Value; set => owner.Value = value; }

		public string Text { get => owner.Text; set => owner.Text = value; }

		/// <summary>
		/// ShowText, Segments, SegmentStep and Style are only stored. The bar draws as a plain
		/// ProgressBar with no text or segments, unlike the library's progress bar.
		/// </summary>
		public bool ShowText { get; set; }

		public bool Segments { get; set; }

		public int SegmentStep { get; set; }

		public ProgressBarStyle Style { get; set; }
	}

	public class NProgressBar : ProgressBar, NRendererProviderControl
	{
		public NPalette Palette { get; set; } = new NPalette();

		public PaletteInheritance PaletteInheritance { get; set; }

		public NProgressBar() { Properties = new NProgressBarProperties(this); }

		public NProgressBarProperties Properties { get; }
	}

	public class NWaitingBarProperties
	{
		public string Text { get; set; }

		public ProgressBarStyle Style { get; set; }
	}

	public class NWaitingBar : Control
	{
		public NPalette Palette { get; set; } = new NPalette();

		public NWaitingBarProperties Properties { get; } = new NWaitingBarProperties();

		public bool Waiting { get; private set; }

		/// <summary>
		/// BeginWait and EndWait only set Waiting and repaint. The control paints nothing, so no
		/// waiting animation appears, which the library's waiting bar shows.
		/// </summary>
		public void BeginWait()
		{
			Waiting = true;
			Invalidate();
		}

		public void EndWait()
		{
			Waiting = false;
			Invalidate();
		}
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

		public void ApplyPalette() => Invalidate();

		/// <summary>
		/// HScroll and VScroll are new scroll bars that are never placed on the panel, and
		/// UseCustomScrollBars is only stored. The panel scrolls with its own WinForms scroll bars,
		/// and setting these changes nothing on screen.
		/// </summary>
		public new NHScrollBar HScroll { get; } = new NHScrollBar();

		public new NVScrollBar VScroll { get; } = new NVScrollBar();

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

	/// <summary>A control with a fill, a stroke and a palette (which it keeps and does not draw).</summary>
	public class NDecorator : NUIElementHost, NRendererProviderControl, ISupportInitialize
	{
		public NPalette Palette { get; set; } = new NPalette();

		public PaletteInheritance PaletteInheritance { get; set; }

		public NFillInfo FillInfo { get; } = new NFillInfo();

		public NStrokeInfo StrokeInfo { get; } = new NStrokeInfo();

		public void ApplyPalette() => Invalidate();

		public void BeginInit() { }

		public void EndInit() { }
	}

	public class NShadowDecorator : NDecorator
	{
		public NShadowInfo ShadowInfo { get; } = new NShadowInfo();
	}

	/// <summary>A panel that expands and collapses under a header.</summary>
	public class NExpander : Panel, ISupportInitialize
	{
		public void BeginInit() { }

		public void EndInit() { }

		private ExpanderState state = ExpanderState.Expanded;

		/// <summary>
		/// Changing State only raises StateChanged. The panel neither collapses nor expands and
		/// Animate is ignored, while the library's expander hides or shows its content.
		/// </summary>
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

	/// <summary>The pages of a tab control, typed as the library's pages; kept in step with the
	/// control's own pages.</summary>
	public class NTabPageCollection : CollectionBase
	{
		private readonly NTabControl owner;

		public NTabPageCollection(NTabControl owner) { this.owner = owner; }

		public NTabPage this[int index] => List[index] as NTabPage;

		public int Add(TabPage page) => List.Add(page);

		public void AddRange(TabPage[] pages)
		{
			foreach (TabPage page in pages)
				List.Add(page);
		}

		public void Insert(int index, TabPage page) => List.Insert(index, page);

		public void Remove(TabPage page) => List.Remove(page);

		public bool Contains(TabPage page) => List.Contains(page);

		public int IndexOf(TabPage page) => List.IndexOf(page);

		protected override void OnInsertComplete(int index, object value)
		{
			base.OnInsertComplete(index, value);
			owner.Synchronizing = true;
			try
			{
				((TabControl)owner).TabPages.Insert(index, (TabPage)value);
			}
			finally
			{
				owner.Synchronizing = false;
			}
		}

		protected override void OnRemoveComplete(int index, object value)
		{
			base.OnRemoveComplete(index, value);
			owner.Synchronizing = true;
			try
			{
				((TabControl)owner).TabPages.Remove((TabPage)value);
			}
			finally
			{
				owner.Synchronizing = false;
			}
		}

		protected override void OnClearComplete()
		{
			base.OnClearComplete();
			owner.Synchronizing = true;
			try
			{
				((TabControl)owner).TabPages.Clear();
			}
			finally
			{
				owner.Synchronizing = false;
			}
		}

		internal void Added(TabPage page)
		{
			if (!InnerList.Contains(page))
				InnerList.Insert(Math.Min(((TabControl)owner).TabPages.IndexOf(page), InnerList.Count), page);
		}

		internal void Removed(TabPage page) => InnerList.Remove(page);
	}

	public class NTabControl : TabControl, NRendererProviderControl
	{
		/// <summary>The tab strip, under the library's own (obfuscated) field name that the program reads.</summary>
		private readonly NTabStrip l1l1IlII1 = new NTabStrip();

		public NTabControl()
		{
			TabPages = new NTabPageCollection(this);
			Renderer = new NTabControlRenderer(this);
		}

		public new NTabPageCollection TabPages { get; }

		internal bool Synchronizing { get; set; }

		protected override void OnControlAdded(ControlEventArgs e)
		{
			base.OnControlAdded(e);
			if (!Synchronizing && e.Control is TabPage page)
				TabPages.Added(page);
		}

		protected override void OnControlRemoved(ControlEventArgs e)
		{
			base.OnControlRemoved(e);
			if (!Synchronizing && e.Control is TabPage page)
				TabPages.Removed(page);
		}

		public NPalette Palette { get; set; } = new NPalette();

		public PaletteInheritance PaletteInheritance { get; set; }

		public NTabControlRenderer Renderer { get; set; }

		public bool CloseTabOnMiddleClick { get; set; }

		public bool HasArrows { get; set; }

		public bool ShowFocusRect { get; set; }

		public int TabCurveWidth { get; set; }

		/// <summary>The space around the pages (the system tab control's Padding is the tab text's).</summary>
		public new Padding Padding { get; set; }

		public bool Selectable
		{
			get => GetStyle(ControlStyles.Selectable);
			set => SetStyle(ControlStyles.Selectable, value);
		}

		public event EventHandler SelectedTabChanged;

		protected override void OnSelectedIndexChanged(EventArgs e)
		{
			base.OnSelectedIndexChanged(e);
			// No tab is selected while the pages are being cleared: the event waits for a tab.
			if (base.SelectedTab != null)
				SelectedTabChanged?.Invoke(this, e);
		}

		public TabFitMode TabFitMode { get; set; }

		public TabAlign TabAlign { get; set; }

		public new NTabPage SelectedTab
		{
			get => base.SelectedTab as NTabPage;
			set => base.SelectedTab = value;
		}

		/// <summary>
		/// ClosingTab is never raised in this stub. CloseTabOnMiddleClick, HasArrows,
		/// TabCurveWidth, TabFitMode and TabAlign are only stored, so a middle click closes no tab
		/// and the tabs look as a plain TabControl's.
		/// </summary>
		public event CancelEventHandler ClosingTab;
	}

	public class NTabPage : TabPage
	{
		public NTabPage() { }

		public NTabPage(string text) : base(text) { }
	}

	/// <summary>One tab drawn by a tab control renderer.</summary>
	public class NTab
	{
		private GraphicsPath m_Path;

		public GraphicsPath Path { get => m_Path; set => m_Path = value; }

		public bool Selected { get; set; }
	}

	public class NTabStrip : Control
	{
		public Size ImageSize { get; set; } = new Size(16, 16);
	}

	public class NLineControl : Control
	{
		public NPalette Palette { get; set; } = new NPalette();

		public Orientation Orientation { get; set; }
	}

	/// <summary>A label showing rich (HTML-like) text; shows the text without its mark-up.</summary>
	public class NRichTextLabel : NShadowDecorator
	{
		public NRichTextLabel()
		{
			SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer, true);
		}

		public NImageAndTextItem Item { get; } = new NImageAndTextItem();

		public NRectangle ElementBounds => new NRectangle(ClientRectangle);

		public override string Text
		{
			get => Item.Text ?? base.Text;
			set
			{
				Item.Text = value;
				base.Text = value;
				Invalidate();
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			string text = Item.Text;
			if (string.IsNullOrEmpty(text))
				return;
			text = Regex.Replace(text, @"<br\s*/?>", "\n", RegexOptions.IgnoreCase);
			text = Regex.Replace(text, "<[^>]*>", string.Empty);
			text = WebUtility.HtmlDecode(text);
			TextRenderer.DrawText(e.Graphics, text, Font, ClientRectangle, ForeColor, TextFormatFlags.WordBreak | TextFormatFlags.Left | TextFormatFlags.Top);
		}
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

		public new BorderStyle3D BorderStyle { get; set; }
	}

	public class NSplitter : Splitter { }

	public class ScrollBarEventArgs : EventArgs
	{
		public ScrollBarEventArgs(int oldValue, int newValue) { OldValue = oldValue; NewValue = newValue; }

		public int OldValue { get; }

		public int NewValue { get; }
	}

	public delegate void ScrollBarEventHandler(object sender, ScrollBarEventArgs e);

	public class NHScrollBar : HScrollBar, NScrollBar
	{
		private int oldValue;

		public new event ScrollBarEventHandler ValueChanged;

		protected override void OnValueChanged(EventArgs e)
		{
			base.OnValueChanged(e);
			var args = new ScrollBarEventArgs(oldValue, Value);
			oldValue = Value;
			ValueChanged?.Invoke(this, args);
		}
	}

	public class NVScrollBar : VScrollBar, NScrollBar
	{
		private int oldValue;

		public new event ScrollBarEventHandler ValueChanged;

		protected override void OnValueChanged(EventArgs e)
		{
			base.OnValueChanged(e);
			var args = new ScrollBarEventArgs(oldValue, Value);
			oldValue = Value;
			ValueChanged?.Invoke(this, args);
		}

		protected virtual int GetThumbPixelSize() => 0;
	}

	/// <summary>A button of a scroll bar (an arrow or the thumb).</summary>
	public class NScrollBarButton
	{
		public bool IsThumb { get; set; }

		public Direction Direction { get; set; }
	}


	/// <summary>The track bar element of a track bar: value, ticks and thumb.</summary>
	public class NTrackBarElement : NRangeElement
	{
		public NTickInfo TickInfo { get; set; }

		public NSize ThumbSize { get; set; }

		public NBoundableElement Thumb { get; } = new NBoundableElement();

		/// <summary>The orientation as a layout direction (the range element keeps it as an Orientation).</summary>
		public new LayoutOrientation Orientation
		{
			get => base.Orientation == global::System.Windows.Forms.Orientation.Horizontal ? LayoutOrientation.LeftToRight : (LayoutOrientation)1;
			set => base.Orientation = value == LayoutOrientation.LeftToRight ? global::System.Windows.Forms.Orientation.Horizontal : global::System.Windows.Forms.Orientation.Vertical;
		}

		public NRectangle GetShaftBounds() => Bounds;
	}

	public class NTrackBar : Control, ISupportInitialize
	{
		private bool loaded;

		/// <summary>The track bar draws over its parent, so a transparent back colour is allowed.</summary>
		public NTrackBar() => SetStyle(ControlStyles.SupportsTransparentBackColor, true);

		/// <summary>
		/// The control draws nothing and takes no mouse or keyboard input in this stub. The element
		/// only holds what is set, while the library's track bar draws a shaft, ticks and a thumb
		/// that can be dragged.
		/// </summary>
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
		private Color m_Color;

		public Color Color
		{
			get => m_Color;
			set
			{
				if (m_Color != value)
				{
					m_Color = value;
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

		protected void SetChecked(NCommand command)
		{
			if (command != null)
				command.Checked = true;
		}

		/// <summary>
		/// DrawCheckedEffect does nothing here. DrawCommand, GetColor, GetTooltip, GetCommandPath
		/// and PopulateColors are never called by this stub, so the pane shows no colours, while
		/// the library's pane draws a grid of colour cells by them.
		/// </summary>
		protected void DrawCheckedEffect(Graphics graphics, Rectangle bounds, NCommand command) { }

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
		public bool Moveable { get; set; } = true;

		public bool Transparent { get; set; }

		public void HideWindow() => Hide();

		public virtual void ShowWindow(Point screenLocation)
		{
			Location = screenLocation;
			Show();
		}
	}

	/// <summary>A check box element (used for a task dialog's verification).</summary>
	public class NCheckBoxElement : NImageAndTextItem
	{
		public CheckState CheckState { get; set; }
	}

	/// <summary>A task dialog: a title, a content, predefined and user buttons, a verification
	/// check box and a footer. Show returns the id of the button pressed.</summary>
	public class NTaskDialog : NDisposableObject
	{
		public string Title { get; set; }

		public NLabelElement Content { get; } = new NLabelElement();

		public NLabelElement Footer { get; } = new NLabelElement();

		public NCheckBoxElement Verification { get; } = new NCheckBoxElement();

		public TaskDialogButtons PredefinedButtons { get; set; }

		public NPushButtonElement[] LargeUserButtons { get; set; } = new NPushButtonElement[0];

		public int DefaultButtonId { get; set; }

		public int PreferredWidth { get; set; } = 400;

		public TaskDialogDisplayPosition DisplayPosition { get; set; }

		public int Show() => Show(null);

		public int Show(IWin32Window owner) => ShowCore(owner, NRectangle.Empty);

		protected virtual int ShowCore(IWin32Window owner, NRectangle bounds)
		{
			// The dialog is a plain WinForms form whose client height is fixed at 200. Footer,
			// DisplayPosition and the bounds argument are not used, and the texts show without
			// their mark-up, while the library draws its own task dialog with a footer and
			// formatted text.
			using (var form = new Form())
			{
				form.Text = Title;
				form.FormBorderStyle = FormBorderStyle.FixedDialog;
				form.MinimizeBox = false;
				form.MaximizeBox = false;
				form.ShowInTaskbar = false;
				form.StartPosition = owner == null ? FormStartPosition.CenterScreen : FormStartPosition.CenterParent;
				var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Padding = new Padding(6) };
				var content = new Label { Dock = DockStyle.Fill, Padding = new Padding(10), Text = PlainText(Content.Text) };
				int result = 2;
				void AddButton(int id, string text)
				{
					var button = new Button { Text = text, AutoSize = true };
					button.Click += (s, e) => { result = id; form.Close(); };
					buttons.Controls.Add(button);
					if (id == DefaultButtonId)
						form.AcceptButton = button;
				}
				// Windows' ids of the common buttons: IDOK 1, IDCANCEL 2, IDRETRY 4, IDYES 6, IDNO 7, IDCLOSE 8.
				if ((PredefinedButtons & TaskDialogButtons.Close) != 0) AddButton(8, "Close");
				if ((PredefinedButtons & TaskDialogButtons.Cancel) != 0) AddButton(2, "Cancel");
				if ((PredefinedButtons & TaskDialogButtons.Retry) != 0) AddButton(4, "Retry");
				if ((PredefinedButtons & TaskDialogButtons.No) != 0) AddButton(7, "No");
				if ((PredefinedButtons & TaskDialogButtons.Yes) != 0) AddButton(6, "Yes");
				if ((PredefinedButtons & TaskDialogButtons.OK) != 0) AddButton(1, "OK");
				var users = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.TopDown, AutoSize = true, Padding = new Padding(10, 0, 10, 0) };
				foreach (NPushButtonElement element in LargeUserButtons ?? new NPushButtonElement[0])
				{
					int id = element.Id;
					var button = new Button { Text = PlainText(element.Text), Image = element.Image, TextImageRelation = TextImageRelation.ImageBeforeText, AutoSize = true };
					button.Click += (s, e) => { result = id; form.Close(); };
					users.Controls.Add(button);
				}
				CheckBox verification = null;
				if (!string.IsNullOrEmpty(Verification.Text))
				{
					verification = new CheckBox { Text = PlainText(Verification.Text), Dock = DockStyle.Bottom, AutoSize = true, Checked = Verification.CheckState == CheckState.Checked };
					form.Controls.Add(verification);
				}
				form.Controls.Add(content);
				form.Controls.Add(users);
				form.Controls.Add(buttons);
				form.ClientSize = new Size(PreferredWidth, 200);
				form.ShowDialog(owner);
				if (verification != null)
					Verification.CheckState = verification.CheckState;
				return result;
			}
		}

		private static string PlainText(string text)
		{
			if (string.IsNullOrEmpty(text))
				return string.Empty;
			text = Regex.Replace(text, @"<br\s*/?>", "\n", RegexOptions.IgnoreCase);
			text = Regex.Replace(text, "<[^>]*>", string.Empty);
			return WebUtility.HtmlDecode(text);
		}
	}

	public class NFilterMessageEventArgs : EventArgs
	{
		public NFilterMessageEventArgs(Message message) { Message = message; }

		public Message Message { get; }

		public bool Cancel { get; set; }
	}

	public delegate void NPreFilterMessageEventHandler(object sender, NFilterMessageEventArgs e);

	/// <summary>A pop-up window hosting a control; shown at its placement target. Display waits until
	/// the popup is closed (by Close, its window's close, Escape, or AcceptKey for an OK result), as a
	/// modal window does, so the caller reads the result after it; a notification doesn't wait.</summary>
	public class NPopup : Component
	{
		private Form window;
		private bool ended, disposed;

		public static event NPreFilterMessageEventHandler PreFilterMessage;

		public Control HostedControl { get; set; }

		public Control PlacementTarget { get; set; }

		public NPopupPlacementInfo PlacementInfo { get; } = new NPopupPlacementInfo();

		public NPopupAnimationInfo AnimationInfo { get; set; } = new NPopupAnimationInfo();

		public NSize Size { get; set; }

		public Point Location { get; set; }

		public IWin32Window Owner { get; set; }

		public NPadding Padding { get; set; }

		/// <summary>
		/// Rounding, BorderStyle, ShadowOffset, HasShadow, Padding, AnimationInfo and
		/// ActivateOnDisplay are only stored. The popup shows as a borderless form with no shadow,
		/// rounding or animation.
		/// </summary>
		public PopupRounding Rounding { get; set; }

		public PopupBorderStyle BorderStyle { get; set; }

		public Point ShadowOffset { get; set; } = new Point(4, 4);

		public bool HasShadow { get; set; } = true;

		public bool TopMost { get; set; }

		public bool ActivateOnDisplay { get; set; }

		public Keys AcceptKey { get; set; } = Keys.Enter;

		public PopupCloseResult CloseResult { get; set; }

		public bool IsDisplayed => window != null && window.Visible;

		public event EventHandler Displayed;

		public event CancelEventHandler Closing;

		public event EventHandler Closed;

		public virtual void Display()
		{
			if (IsDisplayed)
				return;
			if (window == null)
			{
				window = new PopupWindow(this)
				{
					FormBorderStyle = FormBorderStyle.None,
					ShowInTaskbar = false,
					StartPosition = FormStartPosition.Manual,
					TopMost = TopMost,
				};
				window.VisibleChanged += (s, e) =>
				{
					if (window == null || !window.Visible)
						return;
					if (HostedControl != null)
						HostedControl.Enabled = true; // Mono's modal loop disables every other form, a hosted one too
					OnDisplayed(EventArgs.Empty);
				};
				window.FormClosing += (s, e) =>
				{
					// A close of the window itself (not through Close) asks the Closing handlers too.
					if (!ended)
						ended = !(e.Cancel = !CanClose());
				};
			}
			Size size = Size.IsEmpty && HostedControl != null ? HostedControl.Size : (Size)Size;
			window.ClientSize = size;
			if (HostedControl != null && HostedControl.Parent != window)
			{
				HostedControl.Dock = DockStyle.Fill;
				window.Controls.Add(HostedControl);
				HostedControl.Visible = true; // a hosted form (TopLevel off) stays hidden, and unloaded, until shown
			}
			Point location = Location;
			if (PlacementTarget != null)
				location = PlacementTarget.PointToScreen(new Point(PlacementInfo.Offset.X, PlacementTarget.Height + PlacementInfo.Offset.Y));
			window.Location = location;
			IWin32Window owner = Owner ?? PlacementTarget?.FindForm();
			ended = false;
			CloseResult = PopupCloseResult.Cancel;
			if (this is NPopupNotify)
			{
				window.Show(owner);
				return;
			}
			window.ShowDialog(owner);
			OnClosed(EventArgs.Empty);
			if (disposed)
				Dispose(true);
		}

		public void Close()
		{
			if (window == null || !window.Visible || ended || !CanClose())
				return;
			ended = true;
			if (window.Modal)
			{
				window.DialogResult = DialogResult.OK; // Display's wait ends and raises Closed
				window.Hide(); // at once, not when the handler that closes it returns
				return;
			}
			window.Hide();
			OnClosed(EventArgs.Empty);
		}

		private bool CanClose()
		{
			var e = new CancelEventArgs();
			Closing?.Invoke(this, e);
			return !e.Cancel;
		}

		/// <summary>The popup's window: Escape closes it, AcceptKey closes it with an OK result.</summary>
		private sealed class PopupWindow : Form
		{
			private readonly NPopup popup;

			public PopupWindow(NPopup popup) { this.popup = popup; }

			protected override bool ProcessDialogKey(Keys keyData)
			{
				if (keyData != Keys.Escape && (keyData != popup.AcceptKey || keyData == Keys.None))
					return base.ProcessDialogKey(keyData);
				popup.CloseResult = keyData == Keys.Escape ? PopupCloseResult.Cancel : PopupCloseResult.OK;
				popup.Close();
				return true;
			}
		}

		protected virtual void OnDisplayed(EventArgs e) => Displayed?.Invoke(this, e);

		protected virtual void OnClosed(EventArgs e) => Closed?.Invoke(this, e);

		protected override void Dispose(bool disposing)
		{
			// Disposed within its own wait (a handler run from the popup), the window stays until the wait ends:
			// a window disposed while its modal loop runs never ends that loop.
			disposed = disposing;
			if (disposing && window != null && !window.Modal)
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

		/// <summary>
		/// AutoHide, VisibleSpan, the animation settings, Opacity and the mouse-over flags are only
		/// stored, and Caption and Content are not drawn. The notification neither fades nor hides
		/// by itself and stays until closed, while the library hides it after VisibleSpan when
		/// AutoHide is set.
		/// </summary>
		public bool AutoHide { get; set; }

		public int VisibleSpan { get; set; }

		public int Opacity { get; set; } = 255;

		public bool FullOpacityOnMouseOver { get; set; }

		public bool VisibleOnMouseOver { get; set; }

		public bool OptionsButton { get; set; }

		public PredefinedPopupStyle PredefinedStyle { get; set; }

		public Rectangle PreferredBounds { get; set; }

		public void Show() => Display();
	}

	public class NTooltipInfo : IDisposable
	{
		public string ContentText { get; set; }

		public string CaptionText { get; set; }

		public Image ContentImage { get; set; }

		public TextRenderMode ContentTextRenderMode { get; set; }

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

		/// <summary>
		/// SetTooltip only records the target. No tooltip shows and Visible is never set true,
		/// while the library shows the Heading and Content over the control.
		/// </summary>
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
		/// <summary>
		/// HeaderItem, FooterItem, FooterFillInfo and ShadowInfo are only stored. The grouper
		/// paints as a plain Panel, with no header, footer or shadow.
		/// </summary>
		public NImageAndTextItem HeaderItem { get; } = new NImageAndTextItem();

		public NImageAndTextItem FooterItem { get; } = new NImageAndTextItem();

		public NFillInfo FooterFillInfo { get; } = new NFillInfo();

		public NShadowInfo ShadowInfo { get; } = new NShadowInfo();
	}

	public class NScrollableElement : NThemableElement
	{
		protected void LayoutScrollbars() { }

		protected void UpdateScrollbars() { }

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

/*
 * Extends a combo box in three ways. It shows grey placeholder text while nothing is selected or
 * typed, and it maps items to vector layers by layer name. The constructor reads the base
 * renderer's private list by reflection and puts a ComboBoxRendererWithArrow over it, while
 * CreateListCore supplies the HoverComboBoxList. Without editing, the placeholder is painted in
 * OnPaint. With editing, it is drawn straight onto the edit box's window after state changes, some
 * window messages and edit-box messages, since the text box paints over the combo.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Nevron.System;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;

public class ComboBoxWithDefaultText : NComboBox
{
	public string DefaultText { get; set; }

	public int GetDropDownOffset()
	{
		return this.dropDownOffset;
	}

	public void SetDropDownOffset(int offset)
	{
		this.dropDownOffset = offset;
	}

	public int GetArrowWidth()
	{
		return base.GetArrowRect().Width;
	}

	public bool IsLoopEntered()
	{
		return base.LoopEntered;
	}

	internal NComboBoxList GetListControl()
	{
		return this.listControl;
	}

	private void SetListControl(NComboBoxList list)
	{
		this.listControl = list;
	}

	/// <summary>
	/// When the selected item's Tag is a LayerItem, this returns that layer's name instead of the
	/// item text, so callers see the layer name.
	/// </summary>
	public override string Text
	{
		get
		{
			if (base.SelectedIndex >= 0)
			{
				LayerItem layerItem = base.Items[base.SelectedIndex].Tag as LayerItem;
				if (layerItem != null)
				{
					return layerItem.GetLayerName();
				}
			}
			return base.Text;
		}
		set
		{
			base.Text = value;
		}
	}

	public object GetSelectedObject()
	{
		return base.SelectedItem;
	}

	/// <summary>
	/// Tries plain selection first. If nothing ends up selected and the value is a string, it scans
	/// items in order and picks the first whose layer name (for LayerItem tags) or item text equals
	/// it. Any other value, or no match, leaves SelectedIndex below zero.
	/// </summary>
	public void SelectMatchingItem(object item)
	{
		base.SelectedItem = item;
		if (base.SelectedIndex < 0)
		{
			string text = item as string;
			if (text != null)
			{
				int i = 0;
				while (i < base.Items.Count)
				{
					LayerItem layerItem = base.Items[i].Tag as LayerItem;
					if (layerItem != null)
					{
						if (layerItem.GetLayerName() == text)
						{
							base.SelectedIndex = i;
							return;
						}
					}
					else if (base.Items[i].Text == text)
					{
						base.SelectedIndex = i;
						return;
					}
					i++;
				}
			}
		}
	}

	public ComboBoxWithDefaultText()
	{
		this.DefaultText = null;
		// If the renderer's m_List field cannot be read as an NComboBoxList, the default renderer
		// stays and GetListControl returns null.
		NComboBoxList list = AppHelpers.GetPrivateFieldValue(base.Renderer, "m_List", typeof(NComboBoxRenderer)) as NComboBoxList;
		if (list != null)
		{
			this.SetListControl(list);
			base.Renderer = new ComboBoxRendererWithArrow(list, this);
		}
	}

	internal void AddVectorLayer(TatukGIS.NDK.TGIS_LayerVector layer)
	{
		// The count taken before Add is the new item's index, since Add appends. The Tag and Text
		// are then set through that index.
		int count = base.Items.Count;
		LayerItem layerItem = new LayerItem(layer);
		base.Items.Add(layerItem);
		base.Items[count].Tag = layerItem;
		base.Items[count].Text = layerItem.GetLayerName();
	}

	protected override Point GetDropDownLocation()
	{
		Point result = base.GetDropDownLocation();
		if (this.GetDropDownOffset() != 0)
		{
			result.X += this.GetDropDownOffset();
		}
		return result;
	}

	protected override NComboBoxList CreateListCore()
	{
		return new HoverComboBoxList(this);
	}

	internal void AddItems(object[] items)
	{
		if (items != null && items.Length != 0)
		{
			base.BeginUpdate();
			base.Items.AddRange(items);
			base.EndUpdate();
		}
	}

	protected override TextBox CreateEditControl()
	{
		// Keeps its own reference to the edit box so DrawDefaultTextInEditBox can draw on it and
		// size changes re-run AdjustEditControlBounds.
		this.editTextBox = base.CreateEditControl();
		this.editTextBox.SizeChanged += new EventHandler(this.editTextBox_SizeChanged);
		return this.editTextBox;
	}

	private void editTextBox_SizeChanged(object sender, EventArgs e)
	{
		this.AdjustEditControlBounds();
	}

	protected override void OnSizeChanged(EventArgs e)
	{
		base.OnSizeChanged(e);
		AppHelpers.ApplyScaledItemHeight(this);
	}
	/// <summary>
	/// Moves the edit box to X = ControlGap - 1, Y = 3 and makes it Height - 6 tall. Its width is
	/// Width minus 20 scaled pixels, that X and 3, which leaves room for the arrow. For example,
	/// ControlGap 4, scaleX 1 and Width 120 give X 3 and width 94. It acts only when the box
	/// reaches past Width - 18 or sits at another X.
	/// </summary>
	private void AdjustEditControlBounds()
	{
        int num = LayoutHelpers.ControlGap - 1;
		if (base.Editable && base.EditControl != null && (base.EditControl.Bounds.Right > base.Width - 18 || base.EditControl.Location.X != num))
		{
			var intVar = (int)((float)(base.Width) - (20f * AppHelpers.scaleX) - num - (3f));
			base.EditControl.Location = new Point(num, 3);
			base.EditControl.Size = new Size(intVar, base.Height - 6);
		}
	}

	/// <summary>
	/// The base state change is followed by an invalidate, which repaints the combo. In edit mode
	/// the placeholder is then drawn again on the edit box.
	/// </summary>
	protected override void SetState(InteractiveState state)
	{
		base.SetState(state);
		base.Invalidate();
		if (base.Editable)
		{
			this.DrawDefaultTextInEditBox();
		}
	}

	/// <summary>
	/// Exceptions raised while painting are written to the console and not rethrown.
	/// </summary>
	protected override void OnPaint(PaintEventArgs e)
	{
		try
		{
			Graphics graphics = e.Graphics;
			base.OnPaint(e);
			string text = base.Text;
			if (string.IsNullOrEmpty(text))
			{
				if (base.Editable && base.EditControl != null && base.EditControl.Visible)
				{
					if (!string.IsNullOrEmpty(base.EditControl.Text))
					{
						return;
					}
					this.DrawDefaultTextInEditBox();
				}
				else
				{
					text = this.DefaultText;
					if (!string.IsNullOrEmpty(text))
					{
						// Insets 2 px on each side and also subtracts the scroll-bar width as room
						// for the arrow. It then shifts 2 px right and narrows by 2. For example,
						// Width 150 with a 17 px scroll-bar width gives X 4 and width 127, and the
						// text is truncated to 121 px.
						Rectangle rectangle = new Rectangle(2, 2, base.Width - SystemInformation.VerticalScrollBarWidth - 4, base.Height - 4);
						rectangle.Offset(2, 0);
						rectangle.Width -= 2;
						SolidBrush brush = new SolidBrush(NColorHelper.ToGrayScale(NUIManager.Palette.ControlText));
						text = AppHelpers.TruncateWithEllipsis(text, rectangle.Width - 6, this.Font);
						StringFormat stringFormat = new StringFormat
						{
							Alignment = StringAlignment.Near,
							LineAlignment = StringAlignment.Center
						};
						TextFormatFlags flags = ButtonThemeRenderer.ToTextFormatFlags(stringFormat);
						TextRenderer.DrawText(graphics, text, this.Font, rectangle, brush.Color, flags);
					}
				}
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
        }
    }

	protected override void WndProc(ref Message m)
	{
		base.WndProc(ref m);
		// For these two messages, the placeholder is redrawn on a visible, empty edit box after
		// base handling.
		if (m.Msg == 512 || m.Msg == 521)
		{
			if (base.Editable && base.EditControl != null && base.EditControl.Visible)
			{
				if (!string.IsNullOrEmpty(base.EditControl.Text))
				{
					return;
				}
				this.DrawDefaultTextInEditBox();
			}
		}
	}

	/// <summary>
	/// The base handler runs first and its result is always returned. The placeholder is redrawn
	/// for messages 15, 133 and 20, and for 514, 675, 673 and 521; all others leave it alone.
	/// </summary>
	protected override bool OnEditBoxMessage(ref Message m)
	{
		bool result = base.OnEditBoxMessage(ref m);
		if (m.Msg != 15 && m.Msg != 133)
		{
			if (m.Msg != 20)
			{
				if (m.Msg == 514 || m.Msg == 675 || m.Msg == 673 || m.Msg == 521)
				{
					this.DrawDefaultTextInEditBox();
				}
				return result;
			}
		}
		this.DrawDefaultTextInEditBox();
		return result;
	}

	/// <summary>
	/// Draws only when the edit box exists and is empty and DefaultText has non-space content. The
	/// whole edit box is cleared to the combo's BackColor before the grey, ellipsis-truncated text
	/// is drawn. Drawing goes through a Graphics made from the edit box handle, so the next repaint
	/// of the box removes it.
	/// </summary>
	private void DrawDefaultTextInEditBox()
	{
		if (this.editTextBox != null && string.IsNullOrEmpty(this.editTextBox.Text) && !string.IsNullOrWhiteSpace(this.DefaultText) && base.EditControl != null)
		{
			string text = this.DefaultText;
			Rectangle clientRectangle = this.editTextBox.ClientRectangle;
			SolidBrush brush = new SolidBrush(NColorHelper.ToGrayScale(NUIManager.Palette.ControlText));
			text = AppHelpers.TruncateWithEllipsis(text, clientRectangle.Width - 6, this.Font);
			StringFormat stringFormat = new StringFormat
			{
				Alignment = StringAlignment.Near,
				LineAlignment = StringAlignment.Center
			};
			TextFormatFlags flags = ButtonThemeRenderer.ToTextFormatFlags(stringFormat);
			using (Graphics graphics = Graphics.FromHwnd(this.editTextBox.Handle))
			{
				graphics.Clear(base.BackColor);
				TextRenderer.DrawText(graphics, text, this.Font, clientRectangle, brush.Color, flags);
			}
		}
	}

	private NComboBoxList listControl;

	/// <summary>
	/// Pixels added to the drop-down's X position. Zero keeps the base location.
	/// </summary>
	private int dropDownOffset;

	private TextBox editTextBox;
}

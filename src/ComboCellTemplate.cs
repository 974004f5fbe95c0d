using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

/// <summary>
/// The program's combo box grid cell: painted flat by DataGridViewComboBoxCellPainter, with a
/// grey text shown while it has no value (emptyText), and optionally edited in a shared combo box
/// that accepts typed values (SetEditingComboBox). Its static helpers are shared by the other custom cells
/// (button and text cells): which paint parts to draw, cached brushes, text flags, error-icon and
/// text bounds, and the combo box drawing the visual-style renderer does not offer directly.
/// </summary>
internal class ComboCellTemplate : DataGridViewComboBoxCell
{
	private const int IconMarginWidth = 4;

	private const int IconMarginHeight = 4;

	private const int IconWidth = 12;

	private const int IconHeight = 11;

	// The readonly (drop-down list) combo box: part 5 of the COMBOBOX class.
	private const int ReadOnlyButtonPart = 5;

	private static readonly Dictionary<Color, SolidBrush> brushes = new Dictionary<Color, SolidBrush>();

	private static VisualStyleRenderer comboRenderer;

	/// <summary>The text shown while the cell has no value.</summary>
	internal string emptyText;

	/// <summary>Whether the value area gets its flat frame.</summary>
	internal bool drawFrame = true;

	private bool acceptsTypedValues;

	private ComboBoxWithDefaultText editingComboBox;

	private DataGridViewComboBoxCellPainter painter;

	public ComboCellTemplate()
	{
	}

	public ComboCellTemplate(string[] items)
	{
		if (items != null)
		{
			Items.AddRange(items);
		}
	}

	public override Type EditType
	{
		get
		{
			return (editingComboBox != null) ? typeof(ComboBoxEditingControl) : base.EditType;
		}
	}

	public override object Clone()
	{
		ComboCellTemplate cell = (ComboCellTemplate)base.Clone();
		cell.emptyText = emptyText;
		cell.drawFrame = drawFrame;
		cell.acceptsTypedValues = acceptsTypedValues;
		cell.editingComboBox = editingComboBox;
		return cell;
	}

	/// <summary>Lets the cell keep values typed in that are not among its items.</summary>
	internal void SetAcceptsTypedValues(bool value)
	{
		acceptsTypedValues = value;
	}

	/// <summary>The drop-down button's height for the cell's font.</summary>
	internal int GetButtonHeight(Graphics graphics, DataGridViewCellStyle cellStyle)
	{
		return TextRenderer.MeasureText(graphics, " ", cellStyle.Font).Height + 4;
	}

	/// <summary>The cell draws its own flat combo box rather than the themed one.</summary>
	internal bool DrawsFlatComboBox()
	{
		return true;
	}

	/// <summary>The combo box the cell is edited in (shared by cells that offer the same names).</summary>
	internal void SetEditingComboBox(ComboBoxWithDefaultText comboBox)
	{
		editingComboBox = comboBox;
	}

	public override void InitializeEditingControl(int rowIndex, object initialFormattedValue, DataGridViewCellStyle dataGridViewCellStyle)
	{
		base.InitializeEditingControl(rowIndex, initialFormattedValue, dataGridViewCellStyle);
		if (DataGridView.EditingControl is ComboBoxEditingControl editingControl && editingComboBox != null)
		{
			editingControl.AttachComboBox(editingComboBox, initialFormattedValue);
			editingControl.editedCell = this;
		}
	}

	protected override object GetFormattedValue(object value, int rowIndex, ref DataGridViewCellStyle cellStyle, System.ComponentModel.TypeConverter valueTypeConverter, System.ComponentModel.TypeConverter formattedValueTypeConverter, DataGridViewDataErrorContexts context)
	{
		// A typed value that is not among the items is shown as it is.
		if (acceptsTypedValues && value is string text && !Items.Contains(text))
		{
			return text;
		}
		return base.GetFormattedValue(value, rowIndex, ref cellStyle, valueTypeConverter, formattedValueTypeConverter, context);
	}

	protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates elementState, object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
	{
		if (painter == null)
		{
			painter = new DataGridViewComboBoxCellPainter(this);
		}
		painter.PaintCell(graphics, clipBounds, cellBounds, rowIndex, elementState, formattedValue, errorText, cellStyle, advancedBorderStyle, out _, paintParts, false, true);
	}

	/// <summary>Text flags for a cell style's alignment and wrap mode.</summary>
	internal static TextFormatFlags GetTextFormatFlags(bool rightToLeft, DataGridViewContentAlignment alignment, DataGridViewTriState wrapMode)
	{
		return GroupedColumnHeaderGrid.GetTextFormatFlags(rightToLeft, alignment, wrapMode);
	}

	internal static bool PaintsBackground(DataGridViewPaintParts paintParts)
	{
		return (paintParts & DataGridViewPaintParts.Background) != DataGridViewPaintParts.None;
	}

	/// <summary>A brush of the colour, kept for reuse; callers must not dispose it.</summary>
	internal static SolidBrush GetCachedBrush(Color color, DataGridView grid)
	{
		lock (brushes)
		{
			SolidBrush brush;
			if (!brushes.TryGetValue(color, out brush))
			{
				brush = new SolidBrush(color);
				brushes.Add(color, brush);
			}
			return brush;
		}
	}

	internal static bool PaintsSelectionBackground(DataGridViewPaintParts paintParts)
	{
		return (paintParts & DataGridViewPaintParts.SelectionBackground) != DataGridViewPaintParts.None;
	}

	internal static bool PaintsBorder(DataGridViewPaintParts paintParts)
	{
		return (paintParts & DataGridViewPaintParts.Border) != DataGridViewPaintParts.None;
	}

	internal static bool PaintsErrorIcon(DataGridViewPaintParts paintParts)
	{
		return (paintParts & DataGridViewPaintParts.ErrorIcon) != DataGridViewPaintParts.None;
	}

	internal static bool PaintsFocus(DataGridViewPaintParts paintParts)
	{
		return (paintParts & DataGridViewPaintParts.Focus) != DataGridViewPaintParts.None;
	}

	/// <summary>
	/// Where the error icon goes in the value bounds: at the right end (left end when right to
	/// left), centred vertically; empty when the bounds are too small for it.
	/// </summary>
	internal static Rectangle GetErrorIconRectangle(Rectangle valueBounds, bool rightToLeft)
	{
		if (valueBounds.Width >= IconMarginWidth * 2 + IconWidth && valueBounds.Height >= IconMarginHeight * 2 + IconHeight)
		{
			return new Rectangle(rightToLeft ? (valueBounds.Left + IconMarginWidth) : (valueBounds.Right - IconMarginWidth - IconWidth), valueBounds.Y + (valueBounds.Height - IconHeight) / 2, IconWidth, IconHeight);
		}
		return Rectangle.Empty;
	}

	internal static bool PaintsContentForeground(DataGridViewPaintParts paintParts)
	{
		return (paintParts & DataGridViewPaintParts.ContentForeground) != DataGridViewPaintParts.None;
	}

	internal static bool PaintsContentBackground(DataGridViewPaintParts paintParts)
	{
		return (paintParts & DataGridViewPaintParts.ContentBackground) != DataGridViewPaintParts.None;
	}

	/// <summary>The flat one-pixel frame of a custom-rendered combo box.</summary>
	internal static void DrawFlatFrame(Graphics graphics, Rectangle bounds)
	{
		ControlPaint.DrawBorder(graphics, bounds, SystemColors.ControlDark, ButtonBorderStyle.Solid);
	}

	/// <summary>The body of a drop-down list combo box, which looks like a button.</summary>
	internal static void DrawDropDownListBody(Graphics graphics, Rectangle bounds, ComboBoxState state)
	{
		VisualStyleRenderer renderer = GetComboRenderer();
		renderer.SetParameters(VisualStyleElement.ComboBox.DropDownButton.Normal.ClassName, ReadOnlyButtonPart, (int)state);
		renderer.DrawBackground(graphics, bounds);
	}

	/// <summary>The renderer of the drop-down list combo box (its colours give the text colour).</summary>
	internal static VisualStyleRenderer GetComboRenderer()
	{
		if (comboRenderer == null)
		{
			comboRenderer = new VisualStyleRenderer(VisualStyleElement.ComboBox.DropDownButton.Normal.ClassName, ReadOnlyButtonPart, (int)ComboBoxState.Normal);
		}
		return comboRenderer;
	}

	/// <summary>The bounds the text takes inside the cell bounds when drawn with these flags.</summary>
	internal static Rectangle GetTextBounds(Rectangle bounds, string text, TextFormatFlags flags, DataGridViewCellStyle cellStyle)
	{
		if ((flags & TextFormatFlags.SingleLine) != TextFormatFlags.Default)
		{
			Size single = TextRenderer.MeasureText(text, cellStyle.Font, new Size(int.MaxValue, int.MaxValue), flags);
			if (single.Width > bounds.Width)
			{
				flags |= TextFormatFlags.EndEllipsis;
			}
		}
		Size size = TextRenderer.MeasureText(text, cellStyle.Font, new Size(bounds.Width, bounds.Height), flags);
		size.Width = System.Math.Min(size.Width, bounds.Width);
		size.Height = System.Math.Min(size.Height, bounds.Height);
		int x = bounds.X;
		if ((flags & TextFormatFlags.HorizontalCenter) != TextFormatFlags.Default)
		{
			x = bounds.X + (bounds.Width - size.Width) / 2;
		}
		else if ((flags & TextFormatFlags.Right) != TextFormatFlags.Default)
		{
			x = bounds.Right - size.Width;
		}
		int y = bounds.Y;
		if ((flags & TextFormatFlags.VerticalCenter) != TextFormatFlags.Default)
		{
			y = bounds.Y + (bounds.Height - size.Height) / 2;
		}
		else if ((flags & TextFormatFlags.Bottom) != TextFormatFlags.Default)
		{
			y = bounds.Bottom - size.Height;
		}
		return new Rectangle(x, y, size.Width, size.Height);
	}
}

/*
 * Paints a DataGridView combo-box cell with the Nevron palette and the WinForms combo renderers,
 * and works out where its drop-down button and error icon sit. PaintCell first calls
 * CalculateCellLayout, which paints the border, padding and background, trims the cell to its
 * value rectangle and packs the cell's state into a ten-slot bool array. PaintCell then uses that
 * array to size and place the button, draw it and its arrow, the focus rectangle, the text through
 * PaintText and the error icon. CalculateCellLayout sets the backgroundBrush field that the later
 * steps read, so it has to run first. Grid internals such as the mouse cell, focus cues, border
 * widths and error icon are reached by reflection on non-public members.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using Nevron.UI.WinForm.Controls;

internal class DataGridViewComboBoxCellPainter
{
	/// <summary>
	/// Passed as the declaring type when PaintBorder, BorderWidths and PaintErrorIcon are invoked
	/// by reflection on the cell.
	/// </summary>
	private Type cellType;

	/// <summary>
	/// Paints the hover background of the button in flat and popup styles; it is created again in
	/// PaintCell if it is null.
	/// </summary>
	private ComboButtonPainter buttonPainter;

	/// <summary>
	/// Cached brush chosen by CalculateCellLayout from the back or selection color; PaintCell
	/// recolors it for the arrow and puts the color back afterwards.
	/// </summary>
	private SolidBrush backgroundBrush;

	/// <summary>
	/// Every paint path reads cell.DataGridView, so the cell must belong to a grid when it is
	/// painted.
	/// </summary>
	private DataGridViewCell cell;

	internal DataGridViewComboBoxCellPainter(DataGridViewCell cell)
	{
		this.cell = cell;
		this.buttonPainter = new ComboButtonPainter(null);
		this.cellType = typeof(DataGridViewCell);
	}

	/// <summary>
	/// With paint false it only lays out and returns rectangles. dropDownButtonBounds stays Empty
	/// while editing or when the button would be zero-sized. The return value is the error-icon
	/// rectangle only when computeErrorIconBounds is set and errorText is non-empty; otherwise it
	/// is Empty.
	/// </summary>
	internal Rectangle PaintCell(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates elementState, object value, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, out Rectangle dropDownButtonBounds, DataGridViewPaintParts paintParts, bool computeErrorIconBounds, bool paint)
	{
		if (this.buttonPainter == null)
		{
			this.buttonPainter = new ComboButtonPainter(null);
		}
		Pen borderPen = new Pen(NUIManager.Palette.Border);
		Rectangle emptyBounds = Rectangle.Empty;
		dropDownButtonBounds = Rectangle.Empty;
		bool[] flags;
		ComboBoxState comboState;
		Rectangle valueBounds = this.CalculateCellLayout(graphics, clipBounds, cellBounds, rowIndex, elementState, cellStyle, advancedBorderStyle, paintParts, paint, out flags, out comboState);
		// Button width is the scroll thumb width capped by the value width minus 7; e.g. thumb 17
		// and value width 20 give min(17, 13) = 13, and a value width of 7 or less gives no
		// button.
		int buttonWidth = Math.Min(SystemInformation.HorizontalScrollBarThumbWidth, valueBounds.Width - 6 - 1);
		bool rightToLeft = this.cell.DataGridView.RightToLeft == RightToLeft.Yes;
		Rectangle errorIconBounds;
		// flags[6] means the editing control is shown over this cell, so no button is laid out or
		// drawn under it.
		if (!flags[6])
		{
			int buttonHeight;
			// Classic style (neither visual styles nor flat/popup) keeps a 2 px margin top and
			// bottom; the other styles keep 1 px, except custom rendering, which uses the full
			// height.
			if (!flags[3] && !flags[1])
			{
				buttonHeight = Math.Min(this.GetDropDownButtonHeight(graphics, cellStyle), valueBounds.Height - 4);
			}
			else
			{
				buttonHeight = Math.Min(this.GetDropDownButtonHeight(graphics, cellStyle), flags[4] ? valueBounds.Height : (valueBounds.Height - 2));
			}
			if (buttonWidth > 0 && buttonHeight > 0)
			{
				Rectangle buttonBounds;
				// The inset matches the height rule above: 2 px for classic, flush for custom
				// rendering, 1 px otherwise. Right-to-left moves the button to the left edge.
				if (!flags[3] && !flags[1])
				{
					buttonBounds = new Rectangle(rightToLeft ? (valueBounds.Left + 2) : (valueBounds.Right - buttonWidth - 2), valueBounds.Top + 2, buttonWidth, buttonHeight);
				}
				else if (flags[4])
				{
					buttonBounds = new Rectangle(rightToLeft ? valueBounds.Left : (valueBounds.Right - buttonWidth), valueBounds.Top, buttonWidth, buttonHeight);
				}
				else
				{
					buttonBounds = new Rectangle(rightToLeft ? (valueBounds.Left + 1) : (valueBounds.Right - buttonWidth - 1), valueBounds.Top + 1, buttonWidth, buttonHeight);
				}
				// A custom-rendered cell showing only the button makes the whole value rectangle
				// the clickable button area.
				if (flags[4] && flags[9] && !flags[8])
				{
					dropDownButtonBounds = valueBounds;
				}
				else
				{
					dropDownButtonBounds = buttonBounds;
				}
				if (paint && ComboCellTemplate.PaintsContentBackground(paintParts))
				{
					if (flags[9])
					{
						// Flat and popup styles paint only a hover background, and only while the
						// mouse is over an editable cell in popup style.
						if (flags[1])
						{
							if (flags[2] && !this.cell.ReadOnly)
							{
								Rectangle backgroundBounds = new Rectangle(buttonBounds.X, buttonBounds.Y, buttonBounds.Width, cellBounds.Height - 2);
								this.buttonPainter.PaintBackground(graphics, backgroundBounds, InteractiveState.Hover);
							}
						}
						else if (flags[3])
						{
							if (flags[4])
							{
								// A full combo box needs only the button. The button-only style
								// draws the list body across the value area and then a
								// Normal-state button on top of it.
								if (flags[8])
								{
									ComboBoxRenderer.DrawDropDownButton(graphics, buttonBounds, comboState);
								}
								else
								{
									ComboCellTemplate.DrawDropDownListBody(graphics, valueBounds, comboState);
									ComboBoxRenderer.DrawDropDownButton(graphics, buttonBounds, ComboBoxState.Normal);
								}
							}
							else
							{
								ComboBoxRenderer.DrawDropDownButton(graphics, buttonBounds, comboState);
							}
						}
						else
						{
							// Classic style fills the button with the control color; the 3D edges
							// are drawn by hand just below.
							graphics.FillRectangle(SystemBrushes.Control, buttonBounds);
						}
					}
					// Classic style only: a raised 3D edge is drawn around the button, and a
					// sunken edge around the value box when the full combo box shows.
					if (!flags[1] && !flags[3] && (flags[8] || flags[9]))
					{
						Color controlColor = SystemColors.Control;
						Color nearestControlColor = controlColor;
						Color darkColor;
						Color darkDarkColor;
						Color lightLightColor;
						Pen edgePen;
						bool isSystemControlColor = controlColor.ToKnownColor() == SystemColors.Control.ToKnownColor();
						bool highContrast = SystemInformation.HighContrast;
						if (controlColor == SystemColors.Control)
						{
							darkColor = SystemColors.ControlDark;
							darkDarkColor = SystemColors.ControlDarkDark;
							lightLightColor = SystemColors.ControlLightLight;
						}
						else
						{
							darkColor = ControlPaint.Dark(controlColor);
							lightLightColor = ControlPaint.LightLight(controlColor);
							if (highContrast)
							{
								darkDarkColor = ControlPaint.LightLight(controlColor);
							}
							else
							{
								darkDarkColor = ControlPaint.DarkDark(controlColor);
							}
						}
						darkColor = graphics.GetNearestColor(darkColor);
						darkDarkColor = graphics.GetNearestColor(darkDarkColor);
						nearestControlColor = graphics.GetNearestColor(nearestControlColor);
						lightLightColor = graphics.GetNearestColor(lightLightColor);
						// With the system control color, stock SystemPens are used and nothing is
						// disposed. Otherwise one Pen is created, recolored for each pass and
						// disposed at the end.
						if (isSystemControlColor)
						{
							if (SystemInformation.HighContrast)
							{
								edgePen = SystemPens.ControlLight;
							}
							else
							{
								edgePen = SystemPens.Control;
							}
						}
						else
						{
							edgePen = new Pen(lightLightColor);
						}
						// The passes run in this order: light outer top/left, dark-dark outer
						// bottom/right, light-light inner top/left, dark inner bottom/right. The
						// value box gets the light color on its bottom/right and dark-dark on its
						// top/left, which reverses the button's edges.
						if (flags[9])
						{
							graphics.DrawLine(edgePen, buttonBounds.X, buttonBounds.Y, buttonBounds.X + buttonBounds.Width - 1, buttonBounds.Y);
							graphics.DrawLine(edgePen, buttonBounds.X, buttonBounds.Y, buttonBounds.X, buttonBounds.Y + buttonBounds.Height - 1);
						}
						if (flags[8])
						{
							graphics.DrawLine(edgePen, valueBounds.X, valueBounds.Y + valueBounds.Height - 1, valueBounds.X + valueBounds.Width - 1, valueBounds.Y + valueBounds.Height - 1);
							graphics.DrawLine(edgePen, valueBounds.X + valueBounds.Width - 1, valueBounds.Y, valueBounds.X + valueBounds.Width - 1, valueBounds.Y + valueBounds.Height - 1);
						}
						if (isSystemControlColor)
						{
							edgePen = SystemPens.ControlDarkDark;
						}
						else
						{
							edgePen.Color = darkDarkColor;
						}
						if (flags[9])
						{
							graphics.DrawLine(edgePen, buttonBounds.X, buttonBounds.Y + buttonBounds.Height - 1, buttonBounds.X + buttonBounds.Width - 1, buttonBounds.Y + buttonBounds.Height - 1);
							graphics.DrawLine(edgePen, buttonBounds.X + buttonBounds.Width - 1, buttonBounds.Y, buttonBounds.X + buttonBounds.Width - 1, buttonBounds.Y + buttonBounds.Height - 1);
						}
						if (flags[8])
						{
							graphics.DrawLine(edgePen, valueBounds.X, valueBounds.Y, valueBounds.X + valueBounds.Width - 2, valueBounds.Y);
							graphics.DrawLine(edgePen, valueBounds.X, valueBounds.Y, valueBounds.X, valueBounds.Y + valueBounds.Height - 1);
						}
						if (isSystemControlColor)
						{
							edgePen = SystemPens.ControlLightLight;
						}
						else
						{
							edgePen.Color = nearestControlColor;
						}
						if (flags[9])
						{
							graphics.DrawLine(edgePen, buttonBounds.X + 1, buttonBounds.Y + 1, buttonBounds.X + buttonBounds.Width - 2, buttonBounds.Y + 1);
							graphics.DrawLine(edgePen, buttonBounds.X + 1, buttonBounds.Y + 1, buttonBounds.X + 1, buttonBounds.Y + buttonBounds.Height - 2);
						}
						if (isSystemControlColor)
						{
							edgePen = SystemPens.ControlDark;
						}
						else
						{
							edgePen.Color = darkColor;
						}
						if (flags[9])
						{
							graphics.DrawLine(edgePen, buttonBounds.X + 1, buttonBounds.Y + buttonBounds.Height - 2, buttonBounds.X + buttonBounds.Width - 2, buttonBounds.Y + buttonBounds.Height - 2);
							graphics.DrawLine(edgePen, buttonBounds.X + buttonBounds.Width - 2, buttonBounds.Y + 1, buttonBounds.X + buttonBounds.Width - 2, buttonBounds.Y + buttonBounds.Height - 2);
						}
						if (!isSystemControlColor)
						{
							edgePen.Dispose();
						}
					}
					// The arrow is drawn only if the button is at least 5x3 px.
					if (buttonWidth >= 5 && buttonHeight >= 3 && flags[9])
					{
						// The brush comes from a cache, so its back color is saved here and
						// restored after the arrow is filled.
						Color savedColor = this.backgroundBrush.Color;
						if (this.cell.DataGridView.Enabled)
						{
							this.backgroundBrush.Color = ((SolidBrush)SystemBrushes.ControlText).Color;
						}
						else
						{
							this.backgroundBrush.Color = NUIManager.Palette.ControlCI.GetGrayed(-30);
						}
						if (flags[1])
						{
							// The flat arrow is a 5 px wide, 3 px tall triangle around the center,
							// nudged by one pixel for odd sizes. For example, a 13x20 button at
							// (100,2) has center (106,12), which becomes (107,12), giving points
							// (105,11), (110,11) and (107,14).
							Point center = new Point(buttonBounds.Left + buttonBounds.Width / 2, buttonBounds.Top + buttonBounds.Height / 2);
							center = new Point(center.X + buttonBounds.Width % 2, center.Y + buttonBounds.Height % 2);
							Point[] arrow = new Point[]
							{
								new Point(center.X - 2, center.Y - 1),
								new Point(center.X + 3, center.Y - 1),
								new Point(center.X, center.Y + 2)
							};
							graphics.FillPolygon(this.backgroundBrush, arrow);
						}
						else if (!flags[3])
						{
							// The button is widened one pixel to the left for centering and
							// restored after drawing. With X 100, W 13, Top 2, H 20 it becomes X
							// 99, W 14, so the tip is (99+6+1, 2+12+0) = (106,14) and the corners
							// are (103,10) and (109,10).
							buttonBounds.X--;
							buttonBounds.Width++;
							Point tip = new Point(buttonBounds.Left + (buttonBounds.Width - 1) / 2, buttonBounds.Top + (buttonBounds.Height + 4) / 2);
							tip = new Point(tip.X + ((buttonBounds.Width + 1) % 2), tip.Y + (buttonBounds.Height % 2));
							Point leftCorner = new Point(tip.X - 3, tip.Y - 4);
							Point rightCorner = new Point(tip.X + 3, tip.Y - 4);
							Point[] arrow = new Point[]
							{
								leftCorner,
								rightCorner,
								tip
							};
							graphics.FillPolygon(this.backgroundBrush, arrow);
							graphics.DrawLine(SystemPens.ControlText, leftCorner.X, leftCorner.Y, rightCorner.X, rightCorner.Y);
							buttonBounds.X++;
							buttonBounds.Width--;
						}
						this.backgroundBrush.Color = savedColor;
					}
					// Popup hot and editable: outlines the button from one pixel higher, down to
					// the cell height minus 2.
					if (flags[2] && flags[8] && !this.cell.ReadOnly)
					{
						buttonBounds.Y--;
						buttonBounds.Height = cellBounds.Height - 2;
						graphics.DrawRectangle(borderPen, buttonBounds);
					}
				}
			}
		}
		// The error icon starts from the whole value area, and the text from the value area inset
		// by 2 px on each side.
		errorIconBounds = valueBounds;
		Rectangle textBounds = Rectangle.Inflate(valueBounds, -2, -2);
		if (flags[4])
		{
			if (!rightToLeft)
			{
				textBounds.X--;
			}
			textBounds.Width++;
		}
		// The button's width is taken out of both the text and the error-icon areas, plus a 1 px
		// gap in classic style. In right-to-left the button sits on the left, so both areas also
		// move right.
		if (flags[9])
		{
			if (!flags[3] && !flags[1])
			{
				errorIconBounds.Width -= buttonWidth + 1;
				textBounds.Width -= buttonWidth + 1;
				if (rightToLeft)
				{
					errorIconBounds.X += buttonWidth + 1;
					textBounds.X += buttonWidth + 1;
				}
			}
			else
			{
				errorIconBounds.Width -= buttonWidth;
				textBounds.Width -= buttonWidth;
				if (rightToLeft)
				{
					errorIconBounds.X += buttonWidth;
					textBounds.X += buttonWidth;
				}
			}
		}
		// Focus, text and error icon are skipped when the text area is 1 px or smaller.
		if (textBounds.Width > 1 && textBounds.Height > 1)
		{
			// Falls back to the grid's Focused value when the private ShowFocusCues property
			// cannot be read.
			bool showFocusCues = AppHelpers.GetPrivatePropertyValue(this.cell.DataGridView, "ShowFocusCues", typeof(DataGridView)) as bool? ?? this.cell.DataGridView.Focused;
			// The focus rectangle is drawn only for the current cell when it is not being edited,
			// painting is on, focus painting is requested, the grid has focus and focus cues are
			// shown.
			if (flags[5] && !flags[6] && (ComboCellTemplate.PaintsFocus(paintParts) & showFocusCues) && this.cell.DataGridView.Focused & paint)
			{
				// Flat/popup style: the focus rectangle grows by 1 px toward the left
				// (left-to-right only) and by 1 px up and down. Custom rendering shrinks it by 1
				// px on each side and skips it if nothing is left.
				if (flags[1])
				{
					Rectangle focusBounds = textBounds;
					if (!rightToLeft)
					{
						focusBounds.X--;
					}
					focusBounds.Width++;
					focusBounds.Y--;
					focusBounds.Height += 2;
					ControlPaint.DrawFocusRectangle(graphics, focusBounds, Color.Empty, this.backgroundBrush.Color);
				}
				else if (flags[4])
				{
					Rectangle focusBounds = textBounds;
					focusBounds.X++;
					focusBounds.Width -= 2;
					focusBounds.Y++;
					focusBounds.Height -= 2;
					if (focusBounds.Width > 0 && focusBounds.Height > 0)
					{
						ControlPaint.DrawFocusRectangle(graphics, focusBounds, Color.Empty, this.backgroundBrush.Color);
					}
				}
				else
				{
					ControlPaint.DrawFocusRectangle(graphics, textBounds, Color.Empty, this.backgroundBrush.Color);
				}
			}
			if (flags[2] && !this.cell.ReadOnly)
			{
				// DrawRectangle covers width+1 by height+1 pixels, so the bounds shrink first to
				// keep the hover outline inside the value area.
				valueBounds.Width--;
				valueBounds.Height--;
				if (!flags[6] & paint && ComboCellTemplate.PaintsContentBackground(paintParts) && flags[8])
				{
					graphics.DrawRectangle(borderPen, valueBounds);
				}
			}
			this.PaintText(graphics, textBounds, flags, value, cellStyle, rightToLeft);
			if (this.cell.DataGridView.ShowCellErrors & paint && ComboCellTemplate.PaintsErrorIcon(paintParts))
			{
				// Editing cells return Empty right after the error icon is painted.
				AppHelpers.InvokeNonPublicMethod(this.cellType, this.cell, "PaintErrorIcon", new object[]
				{
					graphics,
					cellBounds,
					errorIconBounds,
					errorText
				}, false, null);
				if (flags[6])
				{
					return Rectangle.Empty;
				}
			}
		}
		borderPen.Dispose();
		// The result is Empty unless bounds were requested and there is error text; otherwise the
		// icon rectangle comes from the error-icon area.
		if (!computeErrorIconBounds)
		{
			return emptyBounds;
		}
		if (!string.IsNullOrEmpty(errorText))
		{
			return ComboCellTemplate.GetErrorIconRectangle(errorIconBounds, rightToLeft);
		}
		return Rectangle.Empty;
	}

	/// <summary>
	/// Delegates to ComboCellTemplate; any other cell type gets a fixed height of 8.
	/// </summary>
	private int GetDropDownButtonHeight(Graphics graphics, DataGridViewCellStyle cellStyle)
	{
		ComboCellTemplate comboCell = this.cell as ComboCellTemplate;
		if (comboCell != null)
		{
			return comboCell.GetButtonHeight(graphics, cellStyle);
		}
		return 8;
	}

	/// <summary>
	/// Only string values are drawn. A null or non-string value draws nothing, and an empty string
	/// is replaced by the cell's emptyText when the cell is a ComboCellTemplate.
	/// </summary>
	private void PaintText(Graphics graphics, Rectangle textBounds, bool[] flags, object value, DataGridViewCellStyle cellStyle, bool rightToLeft)
	{
		string text = value as string;
		if (text != null)
		{
			// Non-wrapping text moves down 1 px and loses 1 px of height. Left-to-right text also
			// moves left 1 px and widens 1 px, while right-to-left text widens 2 px.
			int verticalOffset = (cellStyle.WrapMode == DataGridViewTriState.True) ? 0 : 1;
			if (rightToLeft)
			{
				textBounds.Offset(0, verticalOffset);
				textBounds.Width += 2;
			}
			else
			{
				textBounds.Offset(-1, verticalOffset);
				textBounds.Width++;
			}
			textBounds.Height -= verticalOffset;
			if (textBounds.Width > 0 && textBounds.Height > 0)
			{
				TextFormatFlags textFormatFlags = ComboCellTemplate.GetTextFormatFlags(rightToLeft, cellStyle.Alignment, cellStyle.WrapMode);
				// No text is drawn while editing, because the editing control sits over the cell.
				if (!flags[6])
				{
					if ((textFormatFlags & TextFormatFlags.SingleLine) != TextFormatFlags.Default)
					{
						textFormatFlags |= TextFormatFlags.EndEllipsis;
					}
					Color color;
					// The combo renderer's text color is used first when a custom-rendered box or
					// button shows, then the selection fore color for selected cells, then the
					// normal fore color. A disabled grid overrides all of these with a grayed
					// color.
					if (flags[4] && (flags[9] || flags[8]))
					{
						color = ComboCellTemplate.GetComboRenderer().GetColor(ColorProperty.TextColor);
					}
					else if (flags[7])
					{
						color = cellStyle.SelectionForeColor;
					}
					else
					{
						color = cellStyle.ForeColor;
					}
					if (!this.cell.DataGridView.Enabled)
					{
						color = NUIManager.Palette.ControlTextCI.GetGrayed(-100);
					}
					if (string.IsNullOrEmpty(text))
					{
						ComboCellTemplate comboCell = this.cell as ComboCellTemplate;
						if (comboCell != null)
						{
							text = comboCell.emptyText;
						}
					}
					TextRenderer.DrawText(graphics, text, cellStyle.Font, textBounds, color, textFormatFlags);
				}
			}
		}
	}

	/// <summary>
	/// Returns the value rectangle: the cell bounds minus the border widths, then minus the
	/// padding. For example, cell (0,0,100,22) with borders left 0, top 0, right 1, bottom 1 gives
	/// (0,0,99,21), and padding 2 on every side then gives (2,2,95,17). When paint is set it also
	/// paints the border, padding and background.
	/// </summary>
	internal Rectangle CalculateCellLayout(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates elementState, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts, bool paint, out bool[] flags, out ComboBoxState comboState)
	{
		// The mouse cell is read from a private DataGridView field. X is the column and Y is the
		// row; a grid without the field has no cell under the mouse.
		Point mouseEnteredCell = AppHelpers.GetPrivateFieldValue(this.cell.DataGridView, "ptMouseEnteredCell", typeof(DataGridView)) as Point? ?? new Point(-1, -1);
		bool rightToLeft = this.cell.DataGridView.RightToLeft == RightToLeft.Yes;
		// Falls back to false when the private DataGridViewComboBoxCell field cannot be read.
		bool mouseInDropDownButton = AppHelpers.GetPrivateFieldValue(this.cell, "mouseInDropDownButtonBounds", typeof(DataGridViewComboBoxCell)) as bool? ?? false;
		// Defaults for cells that are not ComboCellTemplate: popup style, custom rendering, full
		// combo box, frame drawn, shown on every cell.
		FlatStyle flatStyle = FlatStyle.Popup;
		bool customRendering = true;
		bool currentCellOnly = false;
		bool paintFrame = true;
		DataGridViewComboBoxDisplayStyle displayStyle = DataGridViewComboBoxDisplayStyle.ComboBox;
		ComboCellTemplate comboCell = this.cell as ComboCellTemplate;
		if (comboCell != null)
		{
			flatStyle = comboCell.FlatStyle;
			customRendering = comboCell.DrawsFlatComboBox();
			displayStyle = comboCell.DisplayStyle;
			currentCellOnly = comboCell.DisplayStyleForCurrentCellOnly;
			paintFrame = comboCell.drawFrame;
		}
		bool isFlatOrPopup = flatStyle == FlatStyle.Flat || flatStyle == FlatStyle.Popup;
		bool isPopupHot = flatStyle == FlatStyle.Popup && mouseEnteredCell.Y == rowIndex && mouseEnteredCell.X == this.cell.ColumnIndex;
		// Visual styles apply only to the Standard or System flat style, and only when the
		// application renders with them.
		bool visualStyles = !isFlatOrPopup && Application.RenderWithVisualStyles;
		bool renderVisualStyles = visualStyles;
		bool customRender = visualStyles && customRendering;
		comboState = ComboBoxState.Normal;
		if (mouseEnteredCell.Y == rowIndex && mouseEnteredCell.X == this.cell.ColumnIndex && mouseInDropDownButton)
		{
			comboState = ComboBoxState.Hot;
		}
		// The border is painted before any fill so that later fills stay inside the border widths.
		if (paint && ComboCellTemplate.PaintsBorder(paintParts))
		{
			AppHelpers.InvokeNonPublicMethod(this.cellType, this.cell, "PaintBorder", new object[]
			{
				graphics,
				clipBounds,
				cellBounds,
				cellStyle,
				advancedBorderStyle
			}, false, null);
		}
		Rectangle borderWidths = (Rectangle)AppHelpers.InvokeNonPublicMethod(this.cellType, this.cell, "BorderWidths", new object[]
		{
			advancedBorderStyle
		}, false, null);
		Rectangle valueBounds = cellBounds;
		valueBounds.Offset(borderWidths.X, borderWidths.Y);
		valueBounds.Width -= borderWidths.Right;
		valueBounds.Height -= borderWidths.Bottom;
		Point currentCellAddress = this.cell.DataGridView.CurrentCellAddress;
		bool isCurrentCell = currentCellAddress.X == this.cell.ColumnIndex && currentCellAddress.Y == rowIndex;
		bool currentCell = isCurrentCell;
		bool isEditing = isCurrentCell && (this.cell.DataGridView.EditingControl != null && this.cell.DataGridView.EditingControl.Visible);
		bool isSelected = (elementState & DataGridViewElementStates.Selected) > DataGridViewElementStates.None;
		// With DisplayStyleForCurrentCellOnly set, only the current cell shows the combo box or
		// button.
		bool showComboBox = displayStyle == DataGridViewComboBoxDisplayStyle.ComboBox && ((currentCellOnly & currentCell) || !currentCellOnly);
		bool showDropDownButton = displayStyle != DataGridViewComboBoxDisplayStyle.Nothing && ((currentCellOnly & currentCell) || !currentCellOnly);
		// Cells that carry a CellButton keep the normal back color even when selected.
		if (CellButton.HasButton(this.cell.DataGridView.Rows[rowIndex].Cells[this.cell.ColumnIndex]))
		{
			this.backgroundBrush = ComboCellTemplate.GetCachedBrush(cellStyle.BackColor, this.cell.DataGridView);
		}
		else if ((ComboCellTemplate.PaintsSelectionBackground(paintParts) & isSelected) && !isEditing)
		{
			this.backgroundBrush = ComboCellTemplate.GetCachedBrush(cellStyle.SelectionBackColor, this.cell.DataGridView);
		}
		else
		{
			this.backgroundBrush = ComboCellTemplate.GetCachedBrush(cellStyle.BackColor, this.cell.DataGridView);
		}
		// Padding and background are filled only with a fully opaque brush, so translucent colors
		// leave the area unpainted.
		if (paint && ComboCellTemplate.PaintsBackground(paintParts) && this.backgroundBrush.Color.A == 255 && valueBounds.Width > 0 && valueBounds.Height > 0)
		{
			this.PaintPadding(graphics, valueBounds, cellStyle, this.backgroundBrush, rightToLeft);
		}
		// Padding is removed only after PaintPadding has filled it using the bounds that still
		// include it.
		if (cellStyle.Padding != Padding.Empty)
		{
			if (rightToLeft)
			{
				valueBounds.Offset(cellStyle.Padding.Right, cellStyle.Padding.Top);
			}
			else
			{
				valueBounds.Offset(cellStyle.Padding.Left, cellStyle.Padding.Top);
			}
			valueBounds.Width -= cellStyle.Padding.Horizontal;
			valueBounds.Height -= cellStyle.Padding.Vertical;
		}
		if (paint && valueBounds.Width > 0 && valueBounds.Height > 0)
		{
			if (renderVisualStyles && showComboBox)
			{
				// Visual-style combo box: a custom flat frame or the renderer's text box is drawn,
				// and the non-custom path then refills the inner area 1 px in from its edge.
				if (customRender && ComboCellTemplate.PaintsBackground(paintParts) && this.backgroundBrush.Color.A == 255)
				{
					graphics.FillRectangle(this.backgroundBrush, valueBounds.Left, valueBounds.Top, valueBounds.Width, valueBounds.Height);
				}
				if (ComboCellTemplate.PaintsContentBackground(paintParts))
				{
					if (customRender)
					{
						if (paintFrame)
						{
							ComboCellTemplate.DrawFlatFrame(graphics, valueBounds);
						}
					}
					else
					{
						ComboBoxRenderer.DrawTextBox(graphics, valueBounds, comboState);
					}
				}
				if (!customRender && ComboCellTemplate.PaintsBackground(paintParts) && this.backgroundBrush.Color.A == 255 && valueBounds.Width > 2 && valueBounds.Height > 2)
				{
					graphics.FillRectangle(this.backgroundBrush, valueBounds.Left + 1, valueBounds.Top + 1, valueBounds.Width - 2, valueBounds.Height - 2);
				}
			}
			else if (ComboCellTemplate.PaintsBackground(paintParts) && this.backgroundBrush.Color.A == 255)
			{
				// Reached with custom rendering only when the full combo box is hidden, so the
				// button-only style gets a light outline instead of a fill.
				if (customRender && showDropDownButton && !showComboBox)
				{
					graphics.DrawRectangle(SystemPens.ControlLightLight, new Rectangle(valueBounds.X, valueBounds.Y, valueBounds.Width - 1, valueBounds.Height - 1));
				}
				else
				{
					graphics.FillRectangle(this.backgroundBrush, valueBounds.Left, valueBounds.Top, valueBounds.Width, valueBounds.Height);
				}
			}
		}
		// Slots: 0 unused false, 1 flat or popup, 2 popup hot, 3 visual styles, 4 custom render, 5
		// current cell, 6 editing, 7 selected, 8 full combo box shown, 9 drop-down button shown.
		// PaintCell and PaintText index these slots by number.
		flags = new bool[]
		{
			false,
			isFlatOrPopup,
			isPopupHot,
			renderVisualStyles,
			customRender,
			currentCell,
			isEditing,
			isSelected,
			showComboBox,
			showDropDownButton
		};
		return valueBounds;
	}

	/// <summary>
	/// Fills the four padding strips inside bounds. The side strips run the full height, and the
	/// top and bottom strips span only the width between them. In right-to-left the right padding
	/// is drawn on the left edge and the left padding on the right edge.
	/// </summary>
	private void PaintPadding(Graphics graphics, Rectangle bounds, DataGridViewCellStyle cellStyle, Brush brush, bool rightToLeft)
	{
		Rectangle rectangle;
		if (rightToLeft)
		{
			rectangle = new Rectangle(bounds.X, bounds.Y, cellStyle.Padding.Right, bounds.Height); // Right
			graphics.FillRectangle(brush, rectangle);
			rectangle.X = bounds.Right - cellStyle.Padding.Left;
			rectangle.Width = cellStyle.Padding.Left; // Left
			graphics.FillRectangle(brush, rectangle);
			rectangle.X = bounds.Left + cellStyle.Padding.Right;
		}
		else
		{
			rectangle = new Rectangle(bounds.X, bounds.Y, cellStyle.Padding.Left, bounds.Height); // Left
			graphics.FillRectangle(brush, rectangle);
			rectangle.X = bounds.Right - cellStyle.Padding.Right;
			rectangle.Width = cellStyle.Padding.Right; // Right
			graphics.FillRectangle(brush, rectangle);
			rectangle.X = bounds.Left + cellStyle.Padding.Left;
		}
		rectangle.Y = bounds.Y;
		rectangle.Width = bounds.Width - cellStyle.Padding.Horizontal;
		rectangle.Height = cellStyle.Padding.Top; // Top
		graphics.FillRectangle(brush, rectangle);
		rectangle.Y = bounds.Bottom - cellStyle.Padding.Bottom;
		rectangle.Height = cellStyle.Padding.Bottom; // Bottom
		graphics.FillRectangle(brush, rectangle);
	}
}

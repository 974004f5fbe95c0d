/*
 * A popup for choosing a percentage from a grid of coloured cells or typing a custom value.
 * BindSource stores the palette and value list and builds one cell per value. It has to run before
 * Load, because Load reads the palette's current value into the text box. Hovering a cell moves
 * the pnlCurrent frame to it, and pnlSelected frames the cell equal to the bound value. A click,
 * Enter or Apply closes the popup and then hands the value to palette.PickValue; a typed value
 * missing from the list is first passed to AddKnownValue.
 */
using Nevron.UI.WinForm.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

public class UncertaintyPicker : MyPopup
{
	/// <summary>
	/// Display order of the cells. BindSource replaces this with the list reference it receives,
	/// and Apply checks typed values against it.
	/// </summary>
	private List<int> values;

	private CellColorPalette palette;

	/// <summary>
	/// The value framed by pnlSelected while BuildCells runs; a cell click also updates it.
	/// </summary>
	private int selectedValue;

	/// <summary>
	/// Set by BuildCells to Height plus the panel's height change; the popup's own Height is not
	/// changed there.
	/// </summary>
	internal int AdjustedHeight;

	private IContainer components = null;

	private CaptionTextBox txtValue;

	private Label lblValue;

	private Label lblUnit;

	private NButton btnApply;

	private NDecorator pnlCurrent;

	private NDecorator pnl;

	private NDecorator pnlSelected;

	private NButton btnClose;

	/// <summary>
	/// Row height: 33 pixels, or more if vertical scaling enlarges it.
	/// </summary>
	private int cellHeight = Math.Max(33, AppHelpers.ScaleVertical(33));

	public UncertaintyPicker()
	{
		HelpIndex = 197;
		InitializeComponent_1();
		Title = Localizer2.GetLocalizedString("7627");
		lblValue.Text = Localizer2.GetLocalizedString("110") + AppConstants.ColonSeparator();
		btnApply.Text = Localizer2.GetLocalizedString("31");
		btnClose.Text = Localizer2.GetLocalizedString("168");
		values = new List<int>();
		// Keeps a 6-pixel gap before the text box when localized text widens the label. Example:
		// at X 254 with width 60, the right edge plus gap is 320, which is past 305, so the label
		// moves to 305 - 6 - 60 = 239.
		int labelRight = lblValue.Location.X + lblValue.Width + 6;
		if (labelRight > txtValue.Location.X)
		{
			labelRight = txtValue.Location.X - 6 - lblValue.Width;
			lblValue.Location = new System.Drawing.Point(labelRight, lblValue.Location.Y);
		}
		pnl.TabStop = false;
		pnlCurrent.TabStop = false;
		pnlSelected.TabStop = false;
		btnApply.Renderer = new ButtonThemeRenderer(btnApply);
		btnClose.Renderer = new ButtonThemeRenderer(btnClose);
	}

	internal void BindSource(CellColorPalette source, List<int> valueList, string name)
	{
		palette = source;
		values = valueList;
		Title = Localizer2.GetLocalizedString("7902") + AppConstants.ColonSeparator() + name;
		selectedValue = source.GetValue();
		BuildCells();
	}

	/// <summary>
	/// With no accept key, Enter is left to txtValue_KeyPress, which applies the typed value.
	/// </summary>
	public override void SetPopup(NPopup popup)
	{
		base.SetPopup(popup);
		popup.AcceptKey = Keys.None;
	}

	private void UncertaintyPicker_Load(object sender, EventArgs e)
	{
		try
		{
			BackColor = NUIManager.Palette.Control;
			pnlSelected.StrokeInfo.Draw = true;
			pnlSelected.StrokeInfo.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
			pnlSelected.StrokeInfo.Rounding = 3;
			pnlSelected.FillInfo.FillStyle = FillStyle.SimpleGradient;
			pnlSelected.FillInfo.Gradient1 = NUIManager.Palette.HighlightLight;
			pnlSelected.FillInfo.Gradient2 = NUIManager.Palette.HighlightDark;
			pnlCurrent.FillInfo.FillStyle = FillStyle.SimpleGradient;
			pnlCurrent.FillInfo.Gradient1 = NUIManager.Palette.HighlightLight;
			pnlCurrent.FillInfo.Gradient2 = NUIManager.Palette.HighlightDark;
			pnlCurrent.FillInfo.Color = NUIManager.Palette.ControlDark;
			pnlCurrent.StrokeInfo.Draw = true;
			pnlCurrent.StrokeInfo.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
			pnlCurrent.StrokeInfo.Rounding = 3;
			// Selected and focused, so the first typed digit replaces the current value.
			txtValue.Text = palette.GetValue().ToString() ?? "";
			txtValue.SelectAll();
			txtValue.Focus();
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	internal void CloseDialog()
	{
		LayoutHelpers.FitClientToButton(btnClose, this);
	}

	/// <summary>
	/// Lays out cells row by row, using 7 columns or 10 when there are more than 70 values. Example
	/// with 20 values, a panel 517 wide and cellHeight 33: 3 rows, cellWidth (517-4)/7 = 73, left
	/// (517-511)/2+3 = 6, margin 3. heightChange is then 6 + 99 - 275 = -170, so the panel and the
	/// controls below it move up by 170.
	/// </summary>
	private void BuildCells()
	{
		int columns = 7;
		if (values.Count > 70)
		{
			columns = 10;
		}
		int rows = values.Count / columns;
		if (values.Count % columns > 0)
		{
			rows++;
		}
		int margin = 2;
		int cellWidth = (pnl.Width - 4) / columns;
		int innerWidth = cellWidth - 6;
		int innerHeight = cellHeight - 6;
		pnlCurrent.Size = new System.Drawing.Size(cellWidth, cellHeight);
		pnlSelected.Size = new System.Drawing.Size(cellWidth, cellHeight);
		SuspendLayout();
		pnl.SuspendLayout();
		// left centres the leftover width and adds the 3-pixel inset of a cell inside its frame.
		// margin is that leftover half, reused above and below the rows.
		int left = (pnl.Width - columns * cellWidth) / 2 + 3;
		margin = left - 3;
		int heightChange = margin * 2 + cellHeight * rows;
		heightChange -= pnl.Height;
		AdjustedHeight = Height;
		if (heightChange != 0)
		{
			pnl.Height += heightChange;
			AdjustedHeight = Height + heightChange;
			lblValue.Location = new System.Drawing.Point(lblValue.Location.X, lblValue.Location.Y + heightChange);
			lblUnit.Location = new System.Drawing.Point(lblUnit.Location.X, lblValue.Location.Y);
			txtValue.Location = new System.Drawing.Point(txtValue.Location.X, txtValue.Location.Y + heightChange);
			btnApply.Location = new System.Drawing.Point(btnApply.Location.X, btnApply.Location.Y + heightChange);
			btnClose.Location = new System.Drawing.Point(btnClose.Location.X, btnApply.Location.Y);
		}
		int y = margin + 3;
		int x = left;
		bool selectedFound = false;
		for (int i = 0; i < values.Count; i++)
		{
			// Starting a new row every columns cells resets x and advances y by one row height.
			if (i > 0 && i % columns == 0)
			{
				y += cellHeight;
				x = left;
			}
			if (values[i] == selectedValue)
			{
				// Frames are full cell size and sit 3 pixels up and left, so they show as a border
				// around the smaller cell.
				pnlSelected.Location = new System.Drawing.Point(x - 3, y - 3);
				selectedFound = true;
			}
			NDecorator cell = new NDecorator();
			cell.StrokeInfo.Draw = false;
			cell.Tag = 1;
			cell.FillInfo.FillStyle = FillStyle.SimpleFilling;
			cell.FillInfo.Color = palette.GetValueColor(values[i]);
			pnl.Controls.Add(cell);
			cell.Location = new System.Drawing.Point(x, y);
			cell.Size = new System.Drawing.Size(innerWidth, innerHeight);
			cell.MouseEnter += New_MouseEnter;
			cell.MouseLeave += New_MouseLeave;
			cell.MouseClick += New_MouseClick;
			cell.TabStop = false;
			// The label covers the middle of the cell, so it gets the same three handlers. Its Tag
			// holds the value that the click handler reads.
			Label label = new Label();
			label.Text = $"{values[i]} %";
			label.AutoSize = true;
			label.Tag = values[i];
			label.BackColor = System.Drawing.Color.Transparent;
			cell.Controls.Add(label);
			label.Location = new System.Drawing.Point((innerWidth - label.Width) / 2, (innerHeight - label.Height) / 2);
			label.MouseEnter += New_MouseEnter;
			label.MouseLeave += New_MouseLeave;
			label.MouseClick += New_MouseClick;
			x += cellWidth;
		}
		if (!selectedFound)
		{
			pnlSelected.Visible = false;
		}
		pnlCurrent.Visible = false;
		pnlCurrent.SendToBack();
		// Both frames go behind the cells so only their edges show.
		pnlSelected.SendToBack();
		pnl.ResumeLayout(performLayout: false);
		ResumeLayout(performLayout: false);
	}

	private void New_MouseClick(object sender, MouseEventArgs e)
	{
		int value;
		Label label;
		if (sender is Label)
		{
			label = (Label)sender;
		}
		else
		{
			Nevron.UI.WinForm.Controls.NDecorator cell = (Nevron.UI.WinForm.Controls.NDecorator)sender;
			// A cell's only child is the label added in BuildCells.
			label = (Label)cell.Controls[0];
		}
		value = (int)label.Tag;
		selectedValue = value;
		ClosePopup();
		// The popup is closed before the value is handed to the palette.
		palette.PickValue(value);
	}

	private void New_MouseLeave(object sender, EventArgs e)
	{
		// Moving from a cell onto its own label raises MouseLeave on the cell, so the frame is
		// hidden only when the cursor is really outside the cell.
		if (!(sender is Label))
		{
			Control control = (Nevron.UI.WinForm.Controls.NDecorator)sender;
			System.Drawing.Point position = Cursor.Position;
			System.Drawing.Point pt = control.PointToClient(position);
			if (!control.ClientRectangle.Contains(pt))
			{
				pnlCurrent.Visible = false;
			}
		}
	}

	private void New_MouseEnter(object sender, EventArgs e)
	{
		Nevron.UI.WinForm.Controls.NDecorator cell = (!(sender is Label)) ? ((Nevron.UI.WinForm.Controls.NDecorator)sender) : ((Nevron.UI.WinForm.Controls.NDecorator)((Label)sender).Parent);
		pnlCurrent.Visible = true;
		pnlCurrent.Location = new System.Drawing.Point(cell.Location.X - 3, cell.Location.Y - 3);
	}

	/// <summary>
	/// Lets backspace (8) and the digits '0' to '9' (48 to 57) through and turns any other
	/// character into 0, which is written back as the key character.
	/// </summary>
	private int FilterDigit(int keyChar)
	{
		if (keyChar == 8)
		{
			return keyChar;
		}
		if (keyChar < 48 || keyChar > 57)
		{
			keyChar = 0;
		}
		return keyChar;
	}

	private void txtValue_KeyPress(object sender, KeyPressEventArgs e)
	{
		// Enter applies directly and is not passed through the digit filter.
		if (e.KeyChar == '\r')
		{
			btnApply_Click(null, null);
		}
		else
		{
			e.KeyChar = (char)FilterDigit(e.KeyChar);
		}
	}

	private void btnApply_Click(object sender, EventArgs e)
	{
		// Formatted first so the same error text serves both a negative value and a failed
		// conversion.
		string message = string.Format(Localizer2.GetLocalizedString("7630"), txtValue.Text);
		try
		{
			// Applies only when both calls return false; otherwise help is shown and the popup
			// closes without picking.
			if (!AppContext.MainForm.GetRealtimeRunManager().method_0() && !AppContext.MainForm.GetRealtimeRunManager().method_1())
			{
				// Throws on empty text or a number too large for an int, and that ends in the
				// catch message.
				int value = Convert.ToInt32(txtValue.Text);
				if (value < 0)
				{
					FormMessage.ShowTextWithIcon(message, MessageBoxIcon.Hand);
					return;
				}
				if (!values.Contains(value))
				{
					palette.AddKnownValue(value);
				}
				ClosePopup();
				palette.PickValue(value);
			}
			else
			{
				AppContext.MainForm.GetRealtimeRunManager().ShowHelp();
				ClosePopup();
			}
		}
		catch
		{
			FormMessage.ShowTextWithIcon(message, MessageBoxIcon.Hand);
		}
	}

	private void btnClose_Click(object sender, EventArgs e)
	{
		ClosePopup();
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	private void InitializeComponent_1()
	{
		txtValue = new CaptionTextBox();
		lblValue = new Label();
		lblUnit = new Label();
		btnApply = new Nevron.UI.WinForm.Controls.NButton();
		pnlCurrent = new Nevron.UI.WinForm.Controls.NDecorator();
		pnl = new Nevron.UI.WinForm.Controls.NDecorator();
		pnlSelected = new Nevron.UI.WinForm.Controls.NDecorator();
		btnClose = new Nevron.UI.WinForm.Controls.NButton();
		((System.ComponentModel.ISupportInitialize)pnlCurrent).BeginInit();
		((System.ComponentModel.ISupportInitialize)pnl).BeginInit();
		pnl.SuspendLayout();
		((System.ComponentModel.ISupportInitialize)pnlSelected).BeginInit();
		SuspendLayout();
		txtValue.Caption = null;
		txtValue.SetPasteFilterEnabled(false);
		txtValue.Location = new System.Drawing.Point(305, 308);
		txtValue.Name = "txtValue";
		txtValue.Size = new System.Drawing.Size(35, 18);
		txtValue.TabIndex = 4;
		txtValue.Text = "999";
		txtValue.TextAlign = HorizontalAlignment.Center;
		txtValue.KeyPress += new KeyPressEventHandler(txtValue_KeyPress);
		lblValue.AutoSize = true;
		lblValue.Location = new System.Drawing.Point(254, 310);
		lblValue.Name = "lblValue";
		lblValue.Size = new System.Drawing.Size(45, 13);
		lblValue.TabIndex = 55;
		lblValue.Text = "Custom:";
		lblUnit.AutoSize = true;
		lblUnit.Location = new System.Drawing.Point(343, 310);
		lblUnit.Name = "lblUnit";
		lblUnit.Size = new System.Drawing.Size(15, 13);
		lblUnit.TabIndex = 57;
		lblUnit.Text = "%";
		btnApply.DialogResult = DialogResult.OK;
		btnApply.Location = new System.Drawing.Point(364, 306);
		btnApply.Name = "btnApply";
		btnApply.Size = new System.Drawing.Size(75, 23);
		btnApply.TabIndex = 5;
		btnApply.Text = "Apply";
		btnApply.UseVisualStyleBackColor = false;
		btnApply.Click += new EventHandler(btnApply_Click);
		pnlCurrent.FillInfo.Gradient1 = System.Drawing.Color.FromArgb(255, 255, 0);
		pnlCurrent.FillInfo.Gradient2 = System.Drawing.Color.FromArgb(255, 0, 0);
		pnlCurrent.Location = new System.Drawing.Point(34, 52);
		pnlCurrent.Name = "pnlCurrent";
		pnlCurrent.Size = new System.Drawing.Size(69, 34);
		pnlCurrent.TabIndex = 2;
		pnlCurrent.Text = "nDecorator1";
		pnl.Controls.Add(pnlSelected);
		pnl.Controls.Add(pnlCurrent);
		pnl.Location = new System.Drawing.Point(3, 28);
		pnl.Name = "pnl";
		pnl.Size = new System.Drawing.Size(517, 275);
		pnl.TabIndex = 1;
		pnl.Text = "nDecorator1";
		pnlSelected.FillInfo.Gradient1 = System.Drawing.Color.FromArgb(255, 255, 0);
		pnlSelected.FillInfo.Gradient2 = System.Drawing.Color.FromArgb(255, 0, 0);
		pnlSelected.Location = new System.Drawing.Point(266, 81);
		pnlSelected.Name = "pnlSelected";
		pnlSelected.Size = new System.Drawing.Size(69, 34);
		pnlSelected.TabIndex = 3;
		pnlSelected.Text = "nDecorator1";
		btnClose.DialogResult = DialogResult.Cancel;
		btnClose.Location = new System.Drawing.Point(445, 306);
		btnClose.Name = "btnClose";
		btnClose.Size = new System.Drawing.Size(75, 23);
		btnClose.TabIndex = 6;
		btnClose.Text = "&Close";
		btnClose.UseVisualStyleBackColor = false;
		btnClose.Click += new EventHandler(btnClose_Click);
		base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		base.AutoScaleMode = AutoScaleMode.Font;
		Controls.Add(btnClose);
		Controls.Add(pnl);
		Controls.Add(lblValue);
		Controls.Add(lblUnit);
		Controls.Add(txtValue);
		Controls.Add(btnApply);
		Name = "UncertaintyPicker";
		base.Size = new System.Drawing.Size(524, 334);
		base.Load += new EventHandler(UncertaintyPicker_Load);
		// Setting each index to 0 in turn leaves btnClose frontmost, then pnl, lblValue, lblUnit,
		// txtValue and btnApply, all ahead of any controls the base class added.
		base.Controls.SetChildIndex(btnApply, 0);
		base.Controls.SetChildIndex(txtValue, 0);
		base.Controls.SetChildIndex(lblUnit, 0);
		base.Controls.SetChildIndex(lblValue, 0);
		base.Controls.SetChildIndex(pnl, 0);
		base.Controls.SetChildIndex(btnClose, 0);
		((System.ComponentModel.ISupportInitialize)pnlCurrent).EndInit();
		((System.ComponentModel.ISupportInitialize)pnl).EndInit();
		pnl.ResumeLayout(performLayout: false);
		((System.ComponentModel.ISupportInitialize)pnlSelected).EndInit();
		ResumeLayout(performLayout: false);
		PerformLayout();
	}
}

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Nevron.GraphicsCore;
using Nevron.UI.WinForm.Controls;

/// <summary>
/// Swatch in the table header showing the uncertainty value (a percentage) of the selected cells,
/// in its colour. A click opens an UncertaintyPicker with the known values; the value picked there
/// is reported to the table through the handler given to AddValuePickedHandler, which colours the cells.
/// </summary>
public class CellColorPalette : Control
{
	private readonly List<int> values = new List<int>();

	private int currentValue = -1;

	private string fieldName;

	private LegendCommandInvokedHandler valuePicked;

	public CellColorPalette()
	{
		SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);
	}

	/// <summary>Adds the handler told of each value picked.</summary>
	internal void AddValuePickedHandler(LegendCommandInvokedHandler handler)
	{
		valuePicked += handler;
	}

	/// <summary>Name of the field the value belongs to, shown in the picker's title.</summary>
	internal void SetFieldName(string name)
	{
		fieldName = name;
	}

	/// <summary>The value shown, -1 for none.</summary>
	internal int GetValue()
	{
		return currentValue;
	}

	internal void SetValue(int value)
	{
		currentValue = value;
		Invalidate();
	}

	/// <summary>
	/// Colour of an uncertainty value: none for 0 (or less), else from pale yellow at 1 % to red
	/// at 100 % and above.
	/// </summary>
	internal Color GetValueColor(int value)
	{
		if (value <= 0)
		{
			return Color.Empty;
		}
		double t = Math.Min(100, value) / 100.0;
		return Color.FromArgb(255, (int)(255 - 55 * t), (int)(230 * (1 - t)));
	}

	/// <summary>Shows the value and tells the handlers it was picked.</summary>
	internal void PickValue(int value)
	{
		SetValue(value);
		valuePicked?.Invoke(this, new CellColorEventArgs(value));
	}

	/// <summary>Adds a value typed in the picker to the known values.</summary>
	internal void AddKnownValue(int value)
	{
		if (!values.Contains(value))
		{
			values.Add(value);
			values.Sort();
		}
	}

	internal void SetItems(List<int> items)
	{
		values.Clear();
		foreach (int value in items)
		{
			AddKnownValue(value);
		}
	}

	internal void Reset()
	{
		values.Clear();
		SetValue(-1);
	}

	protected override void OnClick(EventArgs e)
	{
		base.OnClick(e);
		if (!Enabled || !MyPopup.CanActivate())
		{
			return;
		}
		UncertaintyPicker picker = new UncertaintyPicker();
		picker.BindSource(this, values, fieldName);
		NPopup popup = AppContext.MainForm.CreatePopup(this);
		picker.SetPopup(popup);
		popup.PlacementTarget = this;
		popup.HostedControl = picker;
		popup.Size = new NSize(picker.Size.Width, picker.Size.Height);
		picker.HookPopupClosed();
		popup.Display();
		MyPopup.lastClickTime = DateTime.Now;
	}

	protected override void OnPaint(PaintEventArgs e)
	{
		base.OnPaint(e);
		Rectangle bounds = new Rectangle(0, 0, Width - 1, Height - 1);
		Color color = GetValueColor(currentValue);
		if (!color.IsEmpty && Enabled)
		{
			using (SolidBrush brush = new SolidBrush(color))
			{
				e.Graphics.FillRectangle(brush, bounds);
			}
		}
		e.Graphics.DrawRectangle(SystemPens.ControlDark, bounds);
		if (currentValue >= 0)
		{
			TextRenderer.DrawText(e.Graphics, currentValue + " %", Font, bounds, Enabled ? ForeColor : SystemColors.GrayText, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
		}
	}
}

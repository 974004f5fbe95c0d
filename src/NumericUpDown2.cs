/*
 * Per-button state for the two spin buttons, plus a native hook that takes over painting and mouse
 * messages of the up-down control's button panel. The hook paints both SpinButton objects through
 * the owner's SpinButtonRenderer and forwards mouse messages to the SkinnedUpDown handlers. Those
 * handlers update each button's state, and SetState invalidates the button's area so the next
 * paint shows the change.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Nevron.Interop.Win32;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;

public class SpinButton
{
	internal bool isPressed;

	internal Rectangle arrowRect;

	internal Rectangle buttonRect;

	internal Direction arrowDirection;

	internal Control owner;

	internal InteractiveState state;

	internal SpinButton(Control ownerControl)
	{
		owner = ownerControl;
		buttonRect = Rectangle.Empty;
		state = InteractiveState.Normal;
		arrowDirection = Direction.None;
		isPressed = false;
	}

	/// <summary>
	/// Pressed and over gives Interactive, pressed but off the button gives Hot, over but not
	/// pressed gives Hot, otherwise Normal.
	/// </summary>
	internal void UpdateStateFromMouse()
	{
		Point point = owner.PointToClient(Control.MousePosition);
		bool isOver = buttonRect.Contains(point);
		if (isPressed)
		{
			SetState(isOver ? InteractiveState.Interactive : InteractiveState.Hot);
		}
		else
		{
			SetState(isOver ? InteractiveState.Hot : InteractiveState.Normal);
		}
	}

	[System.Runtime.CompilerServices.SpecialName]
	public Rectangle GetArrowRect()
	{
		return arrowRect;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public Rectangle GetButtonRect()
	{
		return buttonRect;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public bool GetIsPressed()
	{
		return isPressed;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public Direction GetArrowDirection()
	{
		return arrowDirection;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public InteractiveState GetState()
	{
		return state;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public Control GetOwner()
	{
		return owner;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal InteractiveState GetCurrentState()
	{
		return state;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetState(InteractiveState newState)
	{
		// Repaints only on a real change, and only the button's own rectangle in the owner.
		if (state != newState)
		{
			state = newState;
			owner.Invalidate(buttonRect);
		}
	}
}
/// <summary>
/// Attaches to the native handle of the up-down's first child, which the code treats as the button
/// panel.
/// </summary>
internal class ButtonContainerHook : NativeWindow
{
	internal Control buttonPanel;

	internal SkinnedUpDown upDown;

	internal ButtonContainerHook(SkinnedUpDown ownerUpDown)
	{
		upDown = ownerUpDown;
		buttonPanel = upDown.Controls[0];
		AssignHandle(buttonPanel.Handle);
	}

	protected override void WndProc(ref Message m)
	{
		NPalette palette = upDown.spinRenderer.Palette;

		switch (m.Msg)
		{
		// Paints the panel itself between BeginPaint and EndPaint: clears it with the palette's
		// control colour, then draws the up and down buttons; base is not called, so default
		// painting does not run.
		case 15:
		{
			NUser32.PAINTSTRUCT paintStruct = default(NUser32.PAINTSTRUCT);
			Graphics graphics = Graphics.FromHdc(NUser32.BeginPaint(m.HWnd, ref paintStruct));
			graphics.Clear(palette.ColorTable.Control.Color);
			upDown.spinRenderer.DrawSpinButton(graphics, upDown.upButton);
			upDown.spinRenderer.DrawSpinButton(graphics, upDown.downButton);
			graphics.Dispose();
			NUser32.EndPaint(m.HWnd, ref paintStruct);
			m.Result = IntPtr.Zero;
			break;
		}
		case 675:
			upDown.HandleMouseLeave();
			base.WndProc(ref m);
			break;
		case 513:
		case 515:
		{
			Point point = Control.MousePosition;
			point = upDown.PointToClient(point);
			upDown.HandleButtonPress(point);
			base.WndProc(ref m);
			break;
		}
		case 512:
			upDown.HandleMouseMove();
			base.WndProc(ref m);
			break;
		case 514:
			upDown.HandleMouseUp();
			base.WndProc(ref m);
			break;
		// Answered with zero and not passed to base; the painting branch clears the background
		// itself.
		case 20:
			m.Result = IntPtr.Zero;
			break;
		// The hook detaches from the handle in this branch before passing the message on.
		case 2:
			ReleaseHandle();
			base.WndProc(ref m);
			break;
		default:
			base.WndProc(ref m);
			break;
		}
	}
}

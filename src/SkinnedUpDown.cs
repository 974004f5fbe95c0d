/*
 * Numeric up-down control that paints its border, spin buttons and colours from a palette and
 * optional skin, and can show a suffix after the number in its text box. The constructor wires the
 * renderer, border and text box hover handlers. OnHandleCreated attaches a ButtonContainerHook to
 * the button panel and builds the two SpinButton objects, whose rectangles resize then keeps
 * current. Mouse messages from the hook come back through HandleButtonPress, HandleMouseMove,
 * HandleMouseUp and HandleMouseLeave, and WndProc hands border painting and sizing messages to
 * controlBorder. The code treats Controls[0] as the button panel and Controls[1] as the text box.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Nevron.Interop.Win32;
using Nevron.Reflection;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;

public class SkinnedUpDown : NumericUpDown, INRendererProvider, INPaletteProvider, INControlBorderProvider, INSkinnableControl
{
	[NonSerialized]
	internal NControlBorder controlBorder;

	internal bool skinningEnabled;

	internal NSkin customSkin;

	internal SpinButton downButton;

	internal SpinButton upButton;

	/// <summary>
	/// Set while UpdateTextBoxText writes the text box, so that write is not reported as a user
	/// edit.
	/// </summary>
	internal bool isUpdatingText;

	/// <summary>
	/// Null until SetSuffix accepts a value; appended to the displayed number and stripped again by
	/// Text.
	/// </summary>
	internal string suffix;

	internal bool isTextBoxHovered;

	internal bool hasFocus;

	internal SpinButtonRenderer spinRenderer;

	/// <summary>
	/// Key under which EditTextChanged handlers are kept in the control's Events list.
	/// </summary>
	private static object EditTextChangedEvent = new object();

	/// <summary>
	/// Designer serialization hooks: the default border colour and style are never written, the
	/// border only when NUISystem says so, and the palette only when it reports changes.
	/// </summary>
	[NObfuscatorVisible(false)]
	public bool ShouldSerializeDefaultBaseBorderColor()
	{
		return false;
	}

	[NObfuscatorVisible(false)]
	public bool ShouldSerializeBorder()
	{
		return NUISystem.ShouldSerializeObject(controlBorder);
	}

	[NObfuscatorVisible(false)]
	public bool ShouldSerializeDefaultBorderStyle()
	{
		return false;
	}

	[NObfuscatorVisible(false)]
	public bool ShouldSerializePalette()
	{
		return spinRenderer.Palette.ShouldSerialize();
	}

	/// <summary>
	/// Handlers added here are raised from OnTextBoxTextChanged.
	/// </summary>
	[SpecialName]
	public void AddEditTextChanged(EventHandler handler)
	{
		base.Events.AddHandler(EditTextChangedEvent, handler);
	}

	[SpecialName]
	public void RemoveEditTextChanged(EventHandler handler)
	{
		base.Events.RemoveHandler(EditTextChangedEvent, handler);
	}

	public SkinnedUpDown()
	{
		// Paired with the unregistration in Dispose.
		NSkinManager.Instance.RegisterSkinnableInstance(this);
		// Turns both styles off; the height is instead forced in SetBoundsCore.
		SetStyle(ControlStyles.Opaque | ControlStyles.FixedHeight, false);
		skinningEnabled = true;
		// The renderer and border must exist before ApplyPalette, which reads Palette from the
		// renderer and updates the border.
		spinRenderer = new SpinButtonRenderer(this);
		controlBorder = new NControlBorder(this);
		// The native border is turned off because controlBorder draws the border.
		base.BorderStyle = BorderStyle.None;
		Control control = base.Controls[1];
		control.MouseEnter += OnTextBoxMouseEnter;
		control.MouseLeave += OnTextBoxMouseLeave;
		ApplyPalette(NUIManager.Palette);
	}

	/// <summary>
	/// Copies the palette's values into the renderer's palette instead of keeping the object; a
	/// null palette skips the copy but still refreshes colours, border and layout.
	/// </summary>
	public virtual void ApplyPalette(NPalette palette)
	{
		if (palette != null)
		{
			Palette.Copy(palette);
		}
		UpdateColors();
		controlBorder.Update();
		OnTextBoxResize(null, EventArgs.Empty);
		Invalidate(true);
	}

	/// <summary>
	/// Writes the fields directly, bypassing SetState, so nothing is invalidated and callers must
	/// repaint; needs both buttons, which exist only after OnHandleCreated.
	/// </summary>
	protected internal virtual void ResetButtonStates()
	{
		upButton.state = InteractiveState.Normal;
		upButton.isPressed = false;
		downButton.state = InteractiveState.Normal;
		downButton.isPressed = false;
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing)
		{
			if (spinRenderer != null)
			{
				spinRenderer.Dispose();
			}
			NSkinManager.Instance.UnregisterSkinnableInstance(this);
		}
		base.Dispose(disposing);
	}

	protected string GetTextWithoutSuffix()
	{
		// Removes every occurrence of the suffix, not only a trailing one; Text calls this only
		// with a non-empty suffix, since Replace rejects an empty search string.
		return (Controls[1] as TextBox).Text.Replace(suffix, "");
	}

	void INSkinnableControl.OnCurrentSkinChanged()
	{
		if (IsHandleCreated)
		{
			controlBorder.Update();
			Invalidate(true);
		}
	}

	protected internal virtual void OnTextBoxMouseEnter(object sender, EventArgs e)
	{
		isTextBoxHovered = true;
		if (controlBorder.InteractiveBorder)
		{
			// Sending message 133 to this control re-enters WndProc, which has controlBorder
			// redraw the border for the new hover state.
			NUser32.SendMessage(base.Handle, 133, 1, 0);
		}
	}

	protected internal virtual void OnTextBoxMouseLeave(object sender, EventArgs e)
	{
		isTextBoxHovered = false;
		if (controlBorder.InteractiveBorder)
		{
			NUser32.SendMessage(base.Handle, 133, 1, 0);
		}
	}

	protected override void OnEnabledChanged(EventArgs e)
	{
		base.OnEnabledChanged(e);
		UpdateColors();
		if (IsHandleCreated)
		{
			// Recomputes the non-client area so the border reflects the enabled state.
			NUser32.SendNCCalcSize(base.Handle, false);
		}
	}

	protected override void OnEnter(EventArgs e)
	{
		base.OnEnter(e);
		hasFocus = true;
		if (controlBorder.InteractiveBorder)
		{
			Refresh();
		}
	}

	protected override void OnHandleCreated(EventArgs e)
	{
		base.OnHandleCreated(e);
		// No reference to the hook is kept; it stays attached to the panel's handle. The buttons
		// belong to the panel, so their rectangles and invalidation use panel coordinates.
		new ButtonContainerHook(this);
		Control control = base.Controls[0];
		upButton = new SpinButton(control);
		upButton.arrowDirection = Direction.Up;
		downButton = new SpinButton(control);
		downButton.arrowDirection = Direction.Down;
		UpdateButtonRects();
	}

	protected override void OnLayout(LayoutEventArgs levent)
	{
		base.OnLayout(levent);
		if (base.Controls.Count >= 2)
		{
			// Keeps the text box one pixel from the top after base layout; the count check guards
			// against missing children.
			base.Controls[1].Top = 1;
		}
	}

	protected override void OnLeave(EventArgs e)
	{
		base.OnLeave(e);
		hasFocus = false;
		if (controlBorder.InteractiveBorder)
		{
			Refresh();
		}
	}

	protected override void OnResize(EventArgs e)
	{
		base.OnResize(e);
		// Button rectangles can only be updated once OnHandleCreated has created the buttons.
		if (IsHandleCreated)
		{
			UpdateButtonRects();
		}
	}

	/// <summary>
	/// The up button is checked first; a point outside both buttons changes nothing.
	/// </summary>
	protected internal virtual void HandleButtonPress(Point point)
	{
		if (upButton.buttonRect.Contains(point))
		{
			upButton.SetState(InteractiveState.Interactive);
			upButton.isPressed = true;
		}
		else if (downButton.buttonRect.Contains(point))
		{
			downButton.SetState(InteractiveState.Interactive);
			downButton.isPressed = true;
		}
	}

	protected internal virtual void HandleMouseLeave()
	{
		ResetButtonStates();
		Refresh();
		isTextBoxHovered = false;
		if (controlBorder.InteractiveBorder)
		{
			NUser32.SendMessage(base.Handle, 133, 1, 0);
		}
	}

	protected internal virtual void HandleMouseMove()
	{
		upButton.UpdateStateFromMouse();
		downButton.UpdateStateFromMouse();
		isTextBoxHovered = true;
		if (controlBorder.InteractiveBorder)
		{
			NUser32.SendMessage(base.Handle, 133, 1, 0);
		}
	}

	/// <summary>
	/// Both buttons go back to Normal, then hover is read again, so a button still under the cursor
	/// becomes Hot.
	/// </summary>
	protected internal virtual void HandleMouseUp()
	{
		ResetButtonStates();
		upButton.UpdateStateFromMouse();
		downButton.UpdateStateFromMouse();
	}

	protected override void OnTextBoxTextChanged(object sender, EventArgs e)
	{
		// Text written by UpdateTextBoxText is skipped; user edits run the base handling, then
		// EditTextChanged, then ValueChanged.
		if (!isUpdatingText)
		{
			base.OnTextBoxTextChanged(sender, e);
			(base.Events[EditTextChangedEvent] as EventHandler)?.Invoke(this, e);
			OnValueChanged(e);
		}
	}

	public override void Refresh()
	{
		base.Refresh();
		UpdateColors();
		NUser32.SendMessage(base.Handle, 133, 1, 0);
	}

	protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified)
	{
		// The requested height is always replaced by CalculatePreferredHeight.
		height = CalculatePreferredHeight();
		if (IsHandleCreated)
		{
			// With a handle, SetWindowPos is called directly, and extra flags are added only when
			// position or size equals the current one; without one, UpdateBounds just records the
			// bounds.
			int flags = 20;
			if (base.Left == x && base.Top == y)
			{
				flags |= 2;
			}
			if (base.Width == width && base.Height == height)
			{
				flags |= 1;
			}
			NUser32.SetWindowPos(base.Handle, IntPtr.Zero, x, y, width, height, flags);
		}
		else
		{
			UpdateBounds(x, y, width, height);
		}
	}

	protected virtual void UpdateTextBoxText()
	{
		TextBox textBox = Controls[1] as TextBox;
		if (textBox != null)
		{
			// The flag spans the write so OnTextBoxTextChanged ignores it.
			isUpdatingText = true;
			// Text strips any suffix already in the box, so it is not doubled: a value shown as
			// "5" with suffix " kg" becomes "5 kg".
			string text = Text;
			if (suffix != null)
			{
				text += suffix;
			}
			textBox.Text = text;
			isUpdatingText = false;
		}
	}

	[SpecialName]
	public virtual string GetSuffix()
	{
		return suffix;
	}

	[SpecialName]
	public virtual void SetSuffix(string value)
	{
		// An invalid suffix is ignored and the old one stays; a valid one re-renders the text.
		if (IsValidSuffix(value))
		{
			suffix = value;
			UpdateEditText();
		}
	}

	/// <summary>
	/// A disabled control grays both colours, the background only slightly (0.1).
	/// </summary>
	protected internal virtual void UpdateColors()
	{
		NPalette palette = spinRenderer.Palette;
		Color backColor = palette.Window;
		Color foreColor = palette.WindowText;
		if (!base.Enabled)
		{
			backColor = NColorHelper.ToGrayScale(backColor, 0.1f);
			foreColor = NColorHelper.ToGrayScale(foreColor);
		}
		base.BackColor = backColor;
		base.ForeColor = foreColor;
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	public virtual void UpdateBorder()
	{
		if (IsHandleCreated)
		{
			// Re-applying the current bounds forces the height through CalculatePreferredHeight;
			// the non-client area is then recalculated for the border.
			SetBoundsCore(base.Left, base.Top, base.Width, base.Height, BoundsSpecified.All);
			NUser32.SendNCCalcSize(base.Handle, resizeRedraw: false);
		}
	}

	protected internal virtual void UpdateButtonRects()
	{
		// Does nothing before OnHandleCreated creates the buttons.
		if (base.Controls.Count != 0 && upButton != null)
		{
			Rectangle clientRect = ClientRectangle;
			Control buttonPanel = base.Controls[0];
			Rectangle panelRect = new Rectangle(0, 0, buttonPanel.Width, buttonPanel.Height);
			// For a panel 16 wide and 21 high: halfHeight is 10, the up button is (0,0,16,10),
			// arrows are 8 by 4 since the height is at least 16, and the up arrow sits at (4,3).
			int halfHeight = panelRect.Height / 2;
			upButton.buttonRect = new Rectangle(0, 0, panelRect.Width, halfHeight);
			Rectangle buttonRect = upButton.buttonRect;
			int arrowWidth;
			int arrowHeight;
			if (panelRect.Height >= 16)
			{
				arrowWidth = 8;
				arrowHeight = 4;
			}
			else
			{
				arrowWidth = 6;
				arrowHeight = 3;
			}
			upButton.arrowRect = new Rectangle(buttonRect.Left + (buttonRect.Width - arrowWidth) / 2, buttonRect.Top + (buttonRect.Height - arrowHeight) / 2, arrowWidth, arrowHeight);
			int upBottom = upButton.buttonRect.Bottom;
			// The down button starts where the up one ends and takes the rest of the control's
			// client height; its arrow sits one pixel further right, at x 5 in the example above.
			downButton.buttonRect = new Rectangle(0, upBottom, panelRect.Width, clientRect.Height - upBottom);
			buttonRect = downButton.buttonRect;
			downButton.arrowRect = new Rectangle(buttonRect.Left + (buttonRect.Width - arrowWidth) / 2 + 1, buttonRect.Top + (buttonRect.Height - arrowHeight) / 2, arrowWidth, arrowHeight);
		}
	}

	protected override void UpdateEditText()
	{
		base.UpdateEditText();
		UpdateTextBoxText();
	}

	protected virtual bool IsValidSuffix(string value)
	{
		// Accepts only letters, Unicode symbols and spaces: " kg" or "°" pass, while anything with
		// a digit fails. An empty string passes, and a null value throws at ToCharArray.
		char[] chars = value.ToCharArray();
		for (int i = 0; i < chars.Length; i++)
		{
			char c = chars[i];
			if (!char.IsLetter(c) && !char.IsSymbol(c) && c != ' ')
			{
				return false;
			}
		}
		return true;
	}

	protected override void WndProc(ref Message m)
	{
		switch (m.Msg)
		{
		// Both messages are handled entirely by controlBorder and never reach base.
		case 133:
			controlBorder.l1l1I1Il1I(this, Palette, m);
			return;
		case 131:
			controlBorder.l1l1I1IllI(ref m);
			return;
		}
		base.WndProc(ref m);
	}

	[SpecialName]
	public int CalculatePreferredHeight()
	{
		// Font height plus 2 plus the border margins, rounded up to even: font height 13 and
		// margins height 4 give 19, then 20.
		int height = FontHeight + 2;
		if (controlBorder != null)
		{
			NPadding margins = controlBorder.Margins;
			height += margins.Height;
		}
		if (height % 2 > 0)
		{
			height++;
		}
		return height;
	}

	public NControlBorder Border => controlBorder;

	public int BorderWidth
	{
		get
		{
			if (controlBorder == null)
			{
				// Zero when no border object exists.
				return 0;
			}
			return controlBorder.BorderWidth;
		}
	}

	public NSkin CurrentSkin
	{
		get
		{
			// With skinning off the result is null; otherwise the control's own skin wins, then
			// the global skin if the manager is enabled, else null.
			if (skinningEnabled)
			{
				if (customSkin != null)
				{
					return customSkin;
				}
				if (NSkinManager.Instance.Enabled)
				{
					return NSkinManager.Instance.Skin;
				}
			}
			return null;
		}
	}

	public Color DefaultBaseBorderColor => spinRenderer.Palette.ControlBorder;

	public virtual BorderStyle3D DefaultBorderStyle
	{
		get
		{
			// Any colour scheme whose value is not zero gets the Office2007 border style.
			if (spinRenderer.Palette.Scheme != 0)
			{
				return BorderStyle3D.Office2007;
			}
			return BorderStyle3D.RaisedInner;
		}
	}

	public bool EnableSkinning
	{
		get
		{
			return skinningEnabled;
		}
		set
		{
			// Only stores the flag; nothing is repainted here.
			if (skinningEnabled != value)
			{
				skinningEnabled = value;
			}
		}
	}

	public bool IsBorderHot
	{
		get
		{
			// Reports hot whenever the control has focus, holds mouse capture or is disabled;
			// otherwise only while the cursor is inside the client rectangle.
			if (!base.ContainsFocus && !base.Capture && base.Enabled)
			{
				Point point = PointToClient(Control.MousePosition);
				return ClientRectangle.Contains(point);
			}
			return true;
		}
	}

	bool INControlBorderProvider.Enabled => base.Enabled;

	public NPalette Palette
	{
		get
		{
			return spinRenderer.Palette;
		}
		set
		{
			// Null throws ArgumentException; otherwise the renderer's palette is replaced and the
			// control refreshed.
			spinRenderer.Palette = value ?? throw new ArgumentException("You may not assign null as Palette.");
			Refresh();
		}
	}

	public PaletteInheritance PaletteInheritance
	{
		get
		{
			// Always Control; the setter discards its value.
			return PaletteInheritance.Control;
		}
		set
		{
		}
	}

	public NUIRenderer Renderer
	{
		get
		{
			return spinRenderer;
		}
		set
		{
			// The current palette is copied into the new renderer before replacing it; a renderer
			// that is not a SpinButtonRenderer is rejected with ArgumentException.
			SpinButtonRenderer newRenderer = value as SpinButtonRenderer;
			if (newRenderer == null)
			{
				throw new ArgumentException("Renderer must be a SpinButtonRenderer.");
			}
			value.Palette.Copy(spinRenderer.Palette);
			spinRenderer = newRenderer;
			// DrawSpinButton reads Parent.Enabled, so the new renderer must point back at this
			// control.
			spinRenderer.Parent = this;
			Refresh();
		}
	}

	public NSkin Skin
	{
		get
		{
			return customSkin;
		}
		set
		{
			if (customSkin != value)
			{
				customSkin = value;
			}
		}
	}

	public override string Text
	{
		get
		{
			// With a non-empty suffix, the value comes from the text box with the suffix removed.
			if (suffix != null && suffix.Length != 0)
			{
				return GetTextWithoutSuffix();
			}
			return base.Text;
		}
		set
		{
			base.Text = value;
		}
	}
}

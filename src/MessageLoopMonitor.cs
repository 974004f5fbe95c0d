/// <summary>
/// Runs a private Win32 message loop for a drag tracked through an IDragHandler, passing each
/// message to FilterMessage first; messages it returns true for are never translated or dispatched.
/// The loop ends when the static stop flag is set by RequestStop, by a disposed main form, or by
/// the left button no longer being held. Because the flag is static, RequestStop ends any
/// instance's loop.
/// </summary>
class MessageLoopMonitor {
	internal IDragHandler dragHandler = null;
	internal System.Drawing.Point LastMousePosition = new System.Drawing.Point(0, 0);

	private static bool stopRequested = false;
	private bool requireLeftButton = false;
	[System.Runtime.CompilerServices.SpecialName]
	public bool get_IsRunning() {
		return this.isRunning;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void set_IsRunning(bool value) {
		this.isRunning = value;
	}
	private bool isRunning = false;

	internal MessageLoopMonitor(IDragHandler handler) {
		this.dragHandler = handler;
		this.requireLeftButton = true;
	}

	public static void RequestStop() {
		MessageLoopMonitor.stopRequested = true;
	}

	public void PumpMessages() {
		Nevron.Interop.Win32.NUser32.MSG mSG = default(Nevron.Interop.Win32.NUser32.MSG);
		// Clearing the flag here discards a RequestStop made before the loop starts.
		MessageLoopMonitor.stopRequested = false;
		
		FormMain mainForm = AppContext.MainForm;
		this.set_IsRunning(true);
		
		int x;
		// GetMessage returns 0 to end the loop and -1 on error; an error still runs the stop
		// checks, then skips dispatch.
		while ((x = Nevron.Interop.Win32.NUser32.GetMessage(ref mSG, System.IntPtr.Zero, 0, 0)) != 0) {

			// Any message seen while the mouse buttons are not exactly Left stops the loop, except
			// message 514, which reaches FilterMessage.
			if (this.requireLeftButton && System.Windows.Forms.Control.MouseButtons != System.Windows.Forms.MouseButtons.Left && mSG.msg != 514) {
				MessageLoopMonitor.stopRequested = true;
				this.dragHandler.SetDragging(false);
			}
			if (mainForm != null && mainForm.IsDisposed) {
				MessageLoopMonitor.stopRequested = true;
			}
			if (MessageLoopMonitor.stopRequested) {
				break;
			}
			if (x == -1) {
				continue;
			}
			System.Windows.Forms.Message message = System.Windows.Forms.Message.Create(mSG.hwnd, mSG.msg, mSG.wParam, mSG.lParam);
			if (!this.FilterMessage(ref message)) {
				Nevron.Interop.Win32.NUser32.TranslateMessage(ref mSG);
				Nevron.Interop.Win32.NUser32.DispatchMessage(ref mSG);
			}
			// A stop requested while handling this message ends the loop before waiting for the
			// next one.
			if (MessageLoopMonitor.stopRequested) {
				break;
			}
		}
	}

	public bool FilterMessage(ref System.Windows.Forms.Message message) {
		System.Drawing.Point mousePosition = default(System.Drawing.Point);
		switch (message.Msg) {
			case 256: {
				int num = message.WParam.ToInt32();
				switch (num) {
					case 91:
					case 92:
					case 93:
					case 13:
					case 27: {
						this.dragHandler.SetDragging(false);
					}
					break;
				}
			}
			return false;
			case 260:
			case 274: {
				this.dragHandler.SetDragging(false);
			}
			return false;
			case 275: {
				return false;
			}
			// A move to an unchanged position is still consumed but does not call EndDrag.
			case 512: {
				mousePosition = System.Windows.Forms.Control.MousePosition;
				if (this.LastMousePosition != mousePosition) {
					this.dragHandler.EndDrag();
					this.LastMousePosition = mousePosition;
				}
			}
			return true;
			case 514: {
				this.dragHandler.SetDragging(true);
			}
			return true;
			case 791:
			case 15:
			return false;
			case 32:
			return true;
		}
		// Other messages from 257 to 262 are consumed unless WParam is 13 or 27: WParam 65 returns
		// true, while 27 stops dragging and is dispatched.
		if (message.Msg >= 256 && message.Msg <= 262) {
			int num2 = message.WParam.ToInt32();
			if (num2 != 13 && num2 != 27) {
				return true;
			}
			this.dragHandler.SetDragging(false);
		}
		return false;
	}

	/// <summary>
	/// Only clears IsRunning; a running loop is ended by RequestStop.
	/// </summary>
	public void Stop() {
		this.set_IsRunning(false);
	}
}

/*
 * Shows a modal or modeless message dialog with up to four themed buttons, an optional icon and an
 * optional check box, and reports the user's choice through the shared static LastResult. The
 * static Show* helpers build a FormMessage, show it through ShowForm or directly with ShowDialog,
 * then return LastResult. The constructor sizes and wraps the message, maps the MessageButtons
 * value onto the four buttons' texts and DlgResult tags, and picks the owner. The Load handler
 * resets LastResult to Cancel, applies the palette, and runs FitClientSize and then
 * ArrangeButtons. Each button click copies that button's tag into LastResult and closes the form.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using PCSWMM.Utility;
using Properties = PCSWMM.Properties;

	/// <summary>
	/// Button captions are held in static fields shared by every instance, so calling
	/// InitializeTexts again after a language change affects dialogs built afterwards.
	/// </summary>
	public class FormMessage : Form {
		public static string DefaultCaption;
		internal static string AbortText;
		internal static string RetryText;
		internal static string IgnoreText;
		internal static string OkText;
		internal static string YesText;
		internal static string NoText;
		internal static string CancelText;
		internal static string NoToAllText, YesToAllText, CloseText, RunText, CopyText, PrintText;
		/// <summary>
		/// When set, alive and on the calling thread, becomes the owner of each new dialog;
		/// otherwise dialogs open top-most.
		/// </summary>
		public static Form OwnerForm;
		/// <summary>
		/// Shared by all instances: Load sets it to Cancel and the button handlers overwrite it, so
		/// it holds the answer of the most recently shown dialog.
		/// </summary>
		public static DlgResult LastResult;
		public static Action<List<NButton>> ButtonsCallback;
		private NCheckBox checkBox;
		private IContainer components;
		private PictureBox pictureBox;
		private NButton btnYes;
		private NButton btnCancel;
		private NButton btnNo;
		private Label lblMessage;
		private NButton btnYesToAll;

		/// <summary>
		/// Runs once before first use so the button caption fields are filled before any
		/// constructor reads them.
		/// </summary>
		static FormMessage() {
			DefaultCaption = "PCSWMM";
			InitializeTexts();
		}
		public static void InitializeTexts() {
			AbortText = Localizer2.GetLocalizedString("8349");
			RetryText = Localizer2.GetLocalizedString("8350");
			IgnoreText = Localizer2.GetLocalizedString("8351");
			OkText = Localizer2.GetLocalizedString("4");
			YesText = Localizer2.GetLocalizedString("60");
			NoText = Localizer2.GetLocalizedString("61");
			CancelText = Localizer2.GetLocalizedString("3");
			YesToAllText = Localizer2.GetLocalizedString("987");
			NoToAllText = Localizer2.GetLocalizedString("988");
			RunText = Localizer2.GetLocalizedString("8102");
			CloseText = Localizer2.GetLocalizedString("199");

			CopyText = Localizer2.GetLocalizedString("451");
			PrintText = Localizer2.GetLocalizedString("2242");
		}

		protected Label MessageLabel() {
			return lblMessage;
		}
		/// <summary>
		/// Creates the check box lazily, captioned with DefaultCaption until the caller changes it.
		/// Call this before the form is shown, because only Load gives it a proper height and only
		/// FitClientSize moves it below the message.
		/// </summary>
		public NCheckBox CheckBox() {
			if (checkBox == null) {
				checkBox = new NCheckBox();
				checkBox.AutoSize = true;
				checkBox.Text = DefaultCaption;
				checkBox.ButtonProperties.BorderOffset = 2;
				Controls.Add(checkBox);
				checkBox.Location = new Point(btnYesToAll.Location.X, btnYesToAll.Location.Y - 12 - checkBox.Height);
			}

			return checkBox;
		}

		/// <summary>
		/// Any exception during setup is written to the console and swallowed, so a partly built
		/// form can still be shown.
		/// </summary>
		public FormMessage(string message, string caption, MessageButtons buttons, MessageBoxIcon icon) {
			try {
				InitializeComponent();
				if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese) {
					Font = Localizer2.GetUiFont();
				}
				btnYes.Text = Localizer2.GetLocalizedString("60");
				btnCancel.Text = Localizer2.GetLocalizedString("3");
				btnNo.Text = Localizer2.GetLocalizedString("61");
				btnYesToAll.Text = Localizer2.GetLocalizedString("987");
				Text = Localizer2.GetLocalizedString("192");
				AutoSize = true;
				AutoSizeMode = AutoSizeMode.GrowOnly;
				// Caps the dialog at three quarters of the working area of the screen the form is
				// on, and the message width is derived from this cap.
				var screen = Screen.FromControl(this);
				if (screen != null) {
					MaximumSize = new Size(screen.WorkingArea.Width * 3 / 4, screen.WorkingArea.Height * 3 / 4);
				}
				// These tags are defaults; SetupButtons may replace them, and the click handlers
				// read them back into LastResult.
				btnYes.Tag = DlgResult.Yes;
				btnYesToAll.Tag = DlgResult.Yes2All;
				btnNo.Tag = DlgResult.No;
				btnCancel.Tag = DlgResult.Cancel;
				if (message == null) {
					message = "";
				}
				int messageMaxWidth = MaximumSize.Width - LayoutHelpers.FormMargin * 2 - lblMessage.Left;
				lblMessage.MaximumSize = new Size(messageMaxWidth, 0);
				lblMessage.Text = message;
				// A long single line is rewrapped toward a 2:1 block. For example, with a label
				// 1000 by 20 the area is 20000; at ratio 2 the new height is sqrt(10000) = 100 and
				// the width becomes 200.
				if (lblMessage.Width > messageMaxWidth * 2 / 3 && lblMessage.Width * 1.0 / lblMessage.Height > 10) {
					double area = lblMessage.Width * lblMessage.Height;
					double ratio = MaximumSize.Width * 1.0 / MaximumSize.Height;
					// Clamping to 2 stops a tall, narrow screen from producing a message block
					// taller than it is wide.
					if (ratio < 2) {
						ratio = 2;
					}
					double newHeight = Math.Sqrt(area / ratio);
					messageMaxWidth = (int)(area / newHeight);
					lblMessage.MaximumSize = new Size(messageMaxWidth, 0);
				}

				// If the message still overflows, auto-size is turned off and the height is capped
				// so the buttons still fit below it. Text longer than 7888 characters is cut and
				// ends with "...".
				if (lblMessage.Size.Width > MaximumSize.Width || lblMessage.Size.Height > MaximumSize.Height) {
					lblMessage.AutoSize = false;
					lblMessage.MaximumSize = new Size(messageMaxWidth, MaximumSize.Height - lblMessage.Location.Y * 2 - LayoutHelpers.FormMargin * 3 - btnCancel.Height);
					if (message.Length > 7888) {
						lblMessage.Text = message.Substring(0, 7888) + "...";
					}
				}

				lblMessage.SendToBack();
				// Centres a short message vertically against the 32-pixel icon. For example, a
				// 13-pixel label gives (32 - 13) / 2 = 9, plus 22 - 2, so it is placed at y = 29.
				// A taller label keeps its position.
				var offset = (pictureBox.Height - lblMessage.Height) / 2;
				if (offset > 0) {
					offset = offset + pictureBox.Location.Y - 2;
					lblMessage.Location = new Point(lblMessage.Location.X, offset);
				}

				if (string.IsNullOrEmpty(caption)) {
					Text = DefaultCaption;
				}
				else {
					Text = caption;
				}

				SetupButtons(buttons);
				SetIcon(icon);

				// InvokeRequired is checked so a form owned by another thread is not used as the
				// owner. A minimized owner is restored so the dialog is not hidden behind it.
				if (OwnerForm != null && !OwnerForm.IsDisposed && !OwnerForm.InvokeRequired) {
					Owner = OwnerForm;
					if (OwnerForm.WindowState == FormWindowState.Minimized) {
						OwnerForm.WindowState = FormWindowState.Normal;
					}
				}
				else {
					TopMost = true;
					Location = new Point(20, 20);
				}
				// The icon and buttons must be set up first, because this sizing reads the label's
				// final bounds and the check box.
				FitClientSize();

				Icon = Properties.Resources.pcswmm;
				ShowIcon = true;

				btnYes.Renderer = new ButtonThemeRenderer(btnYes);
				btnYesToAll.Renderer = new ButtonThemeRenderer(btnYesToAll);
				btnNo.Renderer = new ButtonThemeRenderer(btnNo);
				btnCancel.Renderer = new ButtonThemeRenderer(btnCancel);
			} catch (Exception ex) {
				Console.Write(ex.Message);

			}
		}
		private void FormMessage_Load(object sender, EventArgs e) {
			NUIManager.ApplyPalette(this);
			lblMessage.BackColor = btnYes.Renderer.Palette.Control;
			lblMessage.BorderStyle = BorderStyle.None;
			lblMessage.ForeColor = NUIManager.Palette.ControlText;
			BackColor = btnYes.Renderer.Palette.Control;
			pictureBox.BackgroundImageLayout = ImageLayout.Stretch;
			// Resetting here means a dialog closed without pressing a button reports Cancel, not a
			// value left over from an earlier dialog.
			LastResult = DlgResult.Cancel;

			// Auto-size is switched off so the check box height can be raised to at least one font
			// line plus the button margin.
			if (this.checkBox != null) {
				checkBox.AutoSize = false;
				int suitableHeight = checkBox.Font.Height + LayoutHelpers.ButtonMargin;
				if (checkBox.Height < suitableHeight) {
					checkBox.Height = suitableHeight;
				}

				AppHelpers.ResizeCheckAndRadioButtons(this);
				FormMain.ApplyButtonTheme(this);
			}
			// Sizing comes before arranging because ArrangeButtons centres the buttons within the
			// current ClientSize.
			FitClientSize();
			ArrangeButtons();

			this.Focus();
			// Hooked only after the first arrangement, so later size changes re-centre the
			// buttons.
			this.SizeChanged += FormMessage_SizeChanged;
			if (AppContext.MainForm != null && AppContext.MainForm.IsWelcomeOpen()) {
				TopMost = true;
			}
		}

		private void FormMessage_SizeChanged(object sender, EventArgs e) {
			ArrangeButtons();
		}

		/// <summary>
		/// Width is the label's right edge plus margins, but never below 388. Height stacks the
		/// label, the optional check box, a margin, a button row and a closing margin. ClientSize
		/// is assigned only when it actually changes, which avoids a needless SizeChanged.
		/// </summary>
		private void FitClientSize() {
			int clientWidth = Math.Max(this.lblMessage.Bounds.Right + LayoutHelpers.FormMargin * 2 + LayoutHelpers.ControlGap, 388);
			int clientHeight = lblMessage.Bounds.Bottom;
			if (this.checkBox != null) {
				checkBox.Location = new Point(lblMessage.Location.X, clientHeight + LayoutHelpers.FormMargin);
				clientHeight = checkBox.Bounds.Bottom;
			}

			clientHeight = clientHeight + LayoutHelpers.FormMargin + btnCancel.Height + LayoutHelpers.FormMargin;

			if (clientWidth != ClientSize.Width || clientHeight != ClientSize.Height) {
				ClientSize = new Size(clientWidth, clientHeight);
			}
		}

		/// <summary>
		/// Any other icon value leaves the picture box empty.
		/// </summary>
		private void SetIcon(MessageBoxIcon icon) {
			switch (icon) {
				case MessageBoxIcon.Question:
					pictureBox.BackgroundImage = Properties.Resources.help;
					break;
				case MessageBoxIcon.Hand:
					pictureBox.BackgroundImage = Properties.Resources.error;
					break;
				case MessageBoxIcon.Information:
					pictureBox.BackgroundImage = Properties.Resources.information;
					break;
				case MessageBoxIcon.Exclamation:
					pictureBox.BackgroundImage = Properties.Resources.r7c2;
					break;
			}
		}

		/// <summary>
		/// Widens the picture box only when the image is wider than it, and moves the message 6
		/// pixels to the right of the image.
		/// </summary>
		public void SetImage(Image image) {
			pictureBox.BackgroundImage = image;
			if (image != null && pictureBox.Width < image.Width) {
				pictureBox.Size = image.Size;
				lblMessage.Location = new Point(pictureBox.Location.X + pictureBox.Width + 6, lblMessage.Location.Y);
			}
		}

		/// <summary>
		/// Each case sets the captions, the DlgResult tags, and which buttons answer Enter
		/// (AcceptButton) and Escape (CancelButton).
		/// </summary>
		private void SetupButtons(MessageButtons buttons) {
			switch (buttons) {
				case MessageButtons.const_0:
					SetOneButton(OkText, DlgResult.OK);
					break;
				case MessageButtons.const_1:
					SetTwoButtons(OkText, DlgResult.OK, CancelText, DlgResult.Cancel);
					break;
				case MessageButtons.const_2:
					SetThreeButtons(AbortText, DlgResult.Abort, RetryText, DlgResult.Retry, IgnoreText, DlgResult.Ignore);
					break;
				case MessageButtons.const_3:
					SetThreeButtons(YesText, DlgResult.Yes, NoText, DlgResult.No, CancelText, DlgResult.Cancel);
					break;
				case MessageButtons.YesNo:
					SetTwoButtons(YesText, DlgResult.Yes, NoText, DlgResult.No);
					break;
				case MessageButtons.const_5:
					SetTwoButtons(RetryText, DlgResult.Retry, CancelText, DlgResult.Cancel);
					break;
				case MessageButtons.const_6:
					// All four buttons stay visible here, and their tags keep the constructor
					// defaults.
					btnYesToAll.Text = YesToAllText;
					btnYes.Text = YesText;

					btnNo.Text = NoText;
					btnCancel.Text = CancelText;
					AcceptButton = btnYes;
					CancelButton = btnCancel;
					break;
				case MessageButtons.const_7:
					btnYesToAll.Text = YesToAllText;
					btnYes.Text = YesText;
					btnNo.Text = NoText;
					// Escape maps to No because the Cancel button is hidden.
					btnCancel.Visible = false;
					AcceptButton = btnYes;
					CancelButton = btnNo;
					break;
				case MessageButtons.const_8:
					btnYesToAll.Text = YesToAllText;
					btnYes.Text = YesText;
					btnNo.Text = NoText;
					// The Cancel button is reused as a "no to all" button with its own tag.
					btnCancel.Text = NoToAllText;
					btnCancel.Tag = DlgResult.No2All;
					AcceptButton = btnYes;
					CancelButton = btnCancel;
					break;
				case MessageButtons.const_9:
					SetTwoButtons(RunText, DlgResult.Run, CloseText, DlgResult.Close);
					break;
				case MessageButtons.const_10:
					SetTwoButtons(RunText, DlgResult.Run, CancelText, DlgResult.Cancel);
					break;
				case MessageButtons.const_11:
					SetTwoButtons(PrintText, DlgResult.Print, CloseText, DlgResult.Close);
					break;
				case MessageButtons.const_12:
					SetTwoButtons(CopyText, DlgResult.Copy, CloseText, DlgResult.Close);
					break;
				case MessageButtons.const_13:
					SetThreeButtons(PrintText, DlgResult.Print, CopyText, DlgResult.Copy, CloseText, DlgResult.Close);
					break;
				case MessageButtons.const_14:
					SetOneButton(CloseText, DlgResult.Close);
					break;
				case MessageButtons.const_15:
					// Hides every button and shows the window's control box, so only the title-bar
					// close dismisses the dialog and Load's Cancel is what gets reported.
					var cancelButton = btnCancel;
					var btnNo2 = btnNo;
					var btnYes2 = btnYes;
					btnYesToAll.Visible = false;
					btnYes2.Visible = false;
					btnNo2.Visible = false;
					cancelButton.Visible = false;
					ControlBox = true;
					break;
			}
		}

		private void SetThreeButtons(string yesText, DlgResult yesResult, string noText, DlgResult noResult, string cancelText, DlgResult cancelResult) {
			this.btnYes.Text = yesText;
			this.btnYes.Tag = yesResult;
			this.btnNo.Text = noText;
			this.btnNo.Tag = noResult;
			this.btnCancel.Text = cancelText;
			this.btnCancel.Tag = cancelResult;
			this.btnYesToAll.Visible = false;
			AcceptButton = btnYes;
			CancelButton = btnCancel;

		}

		/// <summary>
		/// Both Enter and Escape trigger the single button, so either key returns its result.
		/// </summary>
		private void SetOneButton(string yesText, DlgResult yesResult) {
			this.btnYes.Text = yesText;
			this.btnYes.Tag = yesResult;
			this.btnNo.Visible = false;
			this.btnCancel.Visible = false;
			this.btnYesToAll.Visible = false;
			AcceptButton = btnYes;
			CancelButton = btnYes;

		}

		private void SetTwoButtons(string yesText, DlgResult yesResult, string cancelText, DlgResult cancelResult) {
			this.btnYes.Text = yesText;
			this.btnYes.Tag = yesResult;
			this.btnCancel.Text = cancelText;
			this.btnCancel.Tag = cancelResult;
			this.btnNo.Visible = false;
			this.btnYesToAll.Visible = false;
			AcceptButton = btnYes;
			CancelButton = btnCancel;

		}

		/// <summary>
		/// Buttons sit in a fixed order with 6-pixel gaps and are centred along the bottom with at
		/// least 12 pixels of padding on each side. For example, three visible 75-pixel buttons
		/// span 237 pixels; in a 388-pixel client area they start at x = (388 - 237) / 2 = 75. If
		/// the buttons do not fit, the form is widened by the shortfall first.
		/// </summary>
		private void ArrangeButtons() {
			int width = ClientSize.Width;
			int length;
			int width2;
			if (btnYesToAll.Visible) {
				width2 = btnYesToAll.Width;
			}
			else {
				width2 = 0;
			}
			if (btnYes.Visible) {
				if (width2 == 0) {
					width2 = btnYes.Width;
				}
				else {
					width2 = width2 + 6 + btnYes.Width;
				}
			}
			if (btnNo.Visible) {
				if (width2 == 0) {
					width2 = btnNo.Width;
				}
				else {
					width2 = width2 + 6 + btnNo.Width;
				}
			}
			if (btnCancel.Visible) {
				if (width2 == 0) {
					width2 = btnCancel.Width;
				}
				else {
					width2 = width2 + 6 + btnCancel.Width;
				}
			}
			if (width2 + 24 > width) {
				length = width2 + 24 - width;
				width = width2 + 24;
				this.Width += length;
			}
			length = (width - width2) / 2;
			// Reuses width2 as the shared top edge of the button row, FormMargin above the bottom
			// of the client area.
			width2 = ClientSize.Height - LayoutHelpers.FormMargin - btnYes.Height;
			if (btnYesToAll.Visible) {
				btnYesToAll.Location = new Point(length, width2);
				length = length + btnYesToAll.Width + 6;
			}
			if (btnYes.Visible) {
				btnYes.Location = new Point(length, width2);
				length = length + btnYes.Width + 6;
			}
			if (btnNo.Visible) {
				btnNo.Location = new Point(length, width2);
				length = length + btnNo.Width + 6;
			}
			if (btnCancel.Visible) {
				btnCancel.Location = new Point(length, width2);
			}
		}

		/// <summary>
		/// Each Show* helper returns LastResult once ShowForm returns. On the modeless path that
		/// happens at once, so the value returned is whatever LastResult held before the user
		/// answers.
		/// </summary>
		static public DlgResult ShowText(string message) {
			ShowForm(new FormMessage(message, null, MessageButtons.const_0, MessageBoxIcon.None));
			return LastResult;
		}

		static public DlgResult ShowTextWithCaption(string message, string caption) {
			ShowForm(new FormMessage(message, caption, MessageButtons.const_0, MessageBoxIcon.None));
			return LastResult;
		}

		static public DlgResult ShowTextWithIcon(string message, MessageBoxIcon icon) {
			try {
				ShowForm(new FormMessage(message, null, MessageButtons.const_0, icon));
			}
			catch (Exception e) {
				Console.Write(e.Message);
			}
			return LastResult;
		}

		static public DlgResult ShowTextWithCaptionAndIcon(string message, string caption, MessageBoxIcon icon) {
			ShowForm(new FormMessage(message, caption, MessageButtons.const_0, icon));
			return LastResult;
		}

		static public DlgResult ShowTextWithKind(string message, string caption, MessageButtons buttons) {
			ShowForm(new FormMessage(message, caption, buttons, MessageBoxIcon.None));
			return LastResult;
		}

		static public DlgResult ShowTextWithKindAndIcon(string message, MessageButtons buttons, MessageBoxIcon icon) {
			ShowForm(new FormMessage(message, null, buttons, icon));
			return LastResult;
		}

		static public DlgResult ShowTextTopMost(string message, MessageButtons buttons, MessageBoxIcon icon, bool topMost) {
			ShowForm(new FormMessage(message, null, buttons, icon) { TopMost = topMost });
			return LastResult;
		}

		/// <summary>
		/// Always modal regardless of AppContext.ModalMessages, and top-most whenever the owner is
		/// top-most.
		/// </summary>
		static public DlgResult ShowTextOwned(string message, MessageButtons buttons, MessageBoxIcon icon, Form owner) {
			var form = new FormMessage(message, null, buttons, icon) { Owner = owner };
			if (owner != null && owner.TopMost) {
				form.TopMost = true;
			}

			form.ShowDialog();
			form.Dispose();
			return LastResult;
		}

		static public DlgResult ShowTextWithKindCaption(string message, string caption, MessageButtons buttons, MessageBoxIcon icon) {
			ShowForm(new FormMessage(message, caption, buttons, icon));
			return LastResult;
		}

		static public DlgResult ShowTextLegacy(string message, string caption, MessageButtons buttons, MessageBoxIcon icon) {
			ShowForm(new Form1(message, caption, buttons, icon));
			return LastResult;
		}

		/// <summary>
		/// Modal dialogs are disposed after they close. A modeless dialog stays open, and a
		/// FormMessage also echoes its text to the console.
		/// </summary>
		static private void ShowForm(Form form) {
			if (AppContext.ModalMessages) {
				form.ShowDialog();
				form.Dispose();
			}
			else {
				form.Show();
				var value = form as FormMessage;
				if (value != null) {
					Console.WriteLine();
					Console.WriteLine(value.lblMessage.Text);
				}
			}
		}

		static public DlgResult ShowOwnedWithCaption(string message, string caption, MessageButtons buttons, MessageBoxIcon icon, Form owner) {
			var f = new FormMessage(message, caption, buttons, icon) { Owner = owner };
			if (owner != null && owner.TopMost) {
				f.TopMost = true;
			}

			f.ShowDialog();
			f.Dispose();
			return LastResult;
		}

		/// <summary>
		/// Always modal, with TopMost taken from the argument rather than from any owner.
		/// </summary>
		static public DlgResult ShowTopMostWithCaption(string message, string caption, MessageButtons buttons, MessageBoxIcon icon, bool topMost) {
			var f = new FormMessage(message, caption, buttons, icon) { TopMost = topMost };
			f.ShowDialog();
			f.Dispose();
			return LastResult;
		}

		/// <summary>
		/// A null tag falls back to the button's natural result. Otherwise the tag set by
		/// SetupButtons decides the result.
		/// </summary>
		private void btnYesToAll_Click(object sender, EventArgs e) {
			if (btnYesToAll.Tag == null) {
				LastResult = DlgResult.Yes2All;
			}
			else {
				LastResult = (DlgResult)btnYesToAll.Tag;
			}

			Close();
		}

		private void btnYes_Click(object sender, EventArgs e) {
			if (btnYes.Tag == null) {
				LastResult = DlgResult.Yes;
			}
			else {
				LastResult = (DlgResult)btnYes.Tag;
			}
			Close();
		}

		private void btnNo_Click(object sender, EventArgs e) {
			if (btnNo.Tag == null) {
				LastResult = DlgResult.No;
			}
			else {
				LastResult = (DlgResult)btnNo.Tag;
			}
			Close();
		}

		private void btnCancel_Click(object sender, EventArgs e) {
			if (btnCancel.Tag == null) {
				LastResult = DlgResult.Cancel;
			}
			else {
				LastResult = (DlgResult)btnCancel.Tag;
			}
			Close();
		}

		public void SetYesText(string text) {
			SetButtonText(btnYes, text);
		}

		public void SetNoText(string text) {
			SetButtonText(btnNo, text);
		}

		/// <summary>
		/// With closeOnClick false the click handler is detached, DialogResult is cleared and
		/// Escape is unbound. Pressing the button then neither closes the form nor changes
		/// LastResult, so the caller must attach its own handler.
		/// </summary>
		public void SetCancelText(string text, bool closeOnClick = true) {
			SetButtonText(btnCancel, text);
			if (!closeOnClick) {
				btnCancel.DialogResult = DialogResult.None;
				btnCancel.Click -= btnCancel_Click;
				CancelButton = null;
			}
		}

		/// <summary>
		/// Widens the button to fit the text plus 18 pixels but never narrows it. ArrangeButtons
		/// then uses the new width when it lays out the row.
		/// </summary>
		private void SetButtonText(NButton button, string text) {
			button.Text = text;
			int width = AppHelpers.MeasureTextWidth(text, button.Font) + 18;
			if (width > button.Width) {
				button.Width = width;
			}
		}

		protected override void Dispose(bool disposing) {
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// The designer layout starts with ControlBox off, so the buttons are the normal way to
		/// close. The button positions here are overwritten by ArrangeButtons.
		/// </summary>
		private void InitializeComponent() {
			this.pictureBox = new PictureBox();
			this.btnYes = new NButton();
			this.btnCancel = new NButton();
			this.btnNo = new NButton();
			this.lblMessage = new Label();
			this.btnYesToAll = new NButton();
			((ISupportInitialize)(this.pictureBox)).BeginInit();
			this.SuspendLayout();
			// pictureBox
			this.pictureBox.Location = new Point(22, 22);
			this.pictureBox.Name = "pictureBox";
			this.pictureBox.Size = new Size(32, 32);
			this.pictureBox.TabIndex = 0;
			this.pictureBox.TabStop = false;
			// btnYes
			this.btnYes.Location = new Point(114, 98);
			this.btnYes.Name = "btnYes";
			this.btnYes.Size = new Size(75, 23);
			this.btnYes.TabIndex = 2;
			this.btnYes.Text = "&Yes";
			this.btnYes.Click += new System.EventHandler(btnYes_Click);
			// btnCancel
			this.btnCancel.Location = new Point(276, 98);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new Size(75, 23);
			this.btnCancel.TabIndex = 4;
			this.btnCancel.Text = "&Cancel";
			this.btnCancel.Click += new System.EventHandler(btnCancel_Click);
			// btnNo
			this.btnNo.Location = new Point(195, 98);
			this.btnNo.Name = "btnNo";
			this.btnNo.Size = new Size(75, 23);
			this.btnNo.TabIndex = 3;
			this.btnNo.Text = "&No";
			this.btnNo.Click += new System.EventHandler(btnNo_Click);
			// lblMessage
			this.lblMessage.AutoSize = true;
			this.lblMessage.Location = new Point(67, 22);
			this.lblMessage.Name = "lblMessage";
			this.lblMessage.Size = new Size(0, 13);
			this.lblMessage.TabIndex = 6;
			// btnYesToAll
			this.btnYesToAll.Location = new Point(33, 98);
			this.btnYesToAll.Name = "btnYesToAll";
			this.btnYesToAll.Size = new Size(75, 23);
			this.btnYesToAll.TabIndex = 1;
			this.btnYesToAll.Text = "Yes to &all";
			this.btnYesToAll.Click += new System.EventHandler(btnYesToAll_Click);
			// FormMessage
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(379, 133);
			this.ControlBox = false;
			this.Controls.Add(this.btnYesToAll);
			this.Controls.Add(this.btnNo);
			this.Controls.Add(this.lblMessage);
			this.Controls.Add(this.btnYes);
			this.Controls.Add(this.pictureBox);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = FormBorderStyle.Fixed3D;
			this.KeyPreview = true;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormMessage";
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "Title";
			this.Load += new System.EventHandler(FormMessage_Load);
			((ISupportInitialize)(this.pictureBox)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}

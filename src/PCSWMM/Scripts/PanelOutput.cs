/*
 * A WinForms panel that shows script output in a read-only rich text box, under a header label and
 * a small toolbar with copy, clear and show/hide commands. Split and hide requests go to the host
 * assigned through Host, and splitting is wired only if that host reports CanSplit when it is
 * assigned. ShowOutput appends text on the UI thread of the box's top-level form, using
 * BeginInvoke when it is called from another thread. ShowDividerLine adds a separator under the
 * header and flattens the text box border, and DividerPosition relies on that line having been
 * created.
 */
using Nevron.GraphicsCore;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using PCSWMM.Properties;
using PCSWMM.Utility;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace PCSWMM.Scripts
{
	public class PanelOutput : Panel
	{
		public int MinHeight
		{
			get
			{
				// Twice the header height minus 3; with the designer's 26-pixel header this is 49.
				return this.lblOutputHeader.Height * 2 - 3;
			}
		}

		internal Image WatchIcon { get; private set; }

		internal NRichTextBox Output
		{
			get
			{
				return this.txtOutput;
			}
		}

		internal int DividerPosition
		{
			get
			{
				return this.lnBelowOutputHeader.Top;
			}
		}

		internal IPanelOutputParent Host
		{
			get
			{
				return this.host;
			}
			set
			{
				this.host = value;
				// Split dragging is enabled only when a non-null host allows it, and the MouseDown
				// handler is subscribed at the moment of assignment.
				bool canSplit = this.host != null && this.host.CanSplit;
				if (canSplit)
				{
					this.lblOutputHeader.Cursor = Cursors.HSplit;
					this.lblOutputHeader.MouseDown += this.lblOutputHeader_MouseDown;
				}
			}
		}

		internal Label Header
		{
			get
			{
				return this.lblOutputHeader;
			}
		}

		public PanelOutput()
		{
			this.InitializeComponent();
			this.UpdateStrings();
			this.setIcons();
			this.attachEventHandlers();
			this.IsHide = false;
			this.lblOutputHeader.ForeColor = FormMain.HeaderForeColor;
			// Half the control gap is applied on every side of the text inside the box.
			int margin = LayoutHelpers.ControlGap / 2;
			RichTextBoxHelper.SetInnerMargins(this.txtOutput, margin, margin, margin, margin);
			// Places the toolbar above the text box at its right edge; this is redone on every
			// resize.
			LayoutHelpers.AlignAboveRight(this.barOutputHeader, this.txtOutput);
		}

		internal void UpdateStrings()
		{
			this.lblOutputHeader.Text = Localizer2.GetLocalizedString("2151");
			this.cmdShowHideOutput.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", Localizer2.GetLocalizedString("10194")) + Localizer2.GetLocalizedString("10195");
			this.cmdClearOutput.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", Localizer2.GetLocalizedString("10046")) + Localizer2.GetLocalizedString("10198");
			this.cmdCopyOutput.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", Localizer2.GetLocalizedString("10047")) + Localizer2.GetLocalizedString("10199");
		}

		private void setIcons()
		{
			NSize zero = NSize.Zero;
			this.hideOutput = ProjectControl.CreateArrowIcon(true, out zero);
			this.cmdShowHideOutput.Properties.ImageInfo.Image = this.hideOutput;
			// The show icon is a flipped copy of the hide arrow, so the two icons have the same
			// size.
			this.showOutput = (this.hideOutput.Clone() as Image);
			this.showOutput.RotateFlip(RotateFlipType.Rotate180FlipX);
			// Builds a 32x16 icon with the watch resource in the left 16 pixels and the arrow,
			// turned 90 degrees, in the right 16.
			using (Bitmap bitmap = new Bitmap(32, 16))
			{
				using (Graphics graphics = Graphics.FromImage(bitmap))
				{
					graphics.DrawImage(Resources.watch, new Rectangle(0, 0, 16, 16));
					using (Image image = this.hideOutput.Clone() as Image)
					{
						image.RotateFlip(RotateFlipType.Rotate90FlipNone);
						graphics.DrawImage(image, new Rectangle(16, 0, 16, 16));
					}
					graphics.Save();
				}
				// The clone lets WatchIcon outlive the bitmap that is disposed when the using
				// block ends.
				this.WatchIcon = (bitmap.Clone() as Image);
			}
		}

		private void attachEventHandlers()
		{
			this.cmdShowHideOutput.Click += this.cmdShowHideOutput_Click;
			this.cmdClearOutput.Click += this.cmdClearOutput_Click;
			this.cmdCopyOutput.Click += this.cmdCopyOutput_Click;
			base.SizeChanged += this.panelOutput_SizeChanged;
		}

		private void panelOutput_SizeChanged(object sender, EventArgs e)
		{
			this.txtOutput.Width = base.Width;
			// Fills from the top of the box to one pixel above the panel bottom; for example, a
			// 100-pixel panel with the box at y 26 gives a height of 73.
			this.txtOutput.Height = base.Height - 1 - this.txtOutput.Location.Y;
			LayoutHelpers.AlignAboveRight(this.barOutputHeader, this.txtOutput);
			// The divider exists only after ShowDividerLine has run.
			if (this.lnBelowOutputHeader != null)
			{
				this.lnBelowOutputHeader.Width = base.Width;
			}
		}

		private void InitializeComponent()
		{
			this.barOutputHeader = new StyledToolbar();
			this.cmdCopyOutput = new NCommand();
			this.cmdClearOutput = new NCommand();
			this.cmdShowHideOutput = new NCommand();
			this.lblOutputHeader = new Label();
			this.txtOutput = new NRichTextBox();
			base.SuspendLayout();
			this.barOutputHeader.BackgroundType = BackgroundType.Transparent;
			this.barOutputHeader.Commands.AddRange(new NCommand[]
			{
				this.cmdCopyOutput,
				this.cmdClearOutput,
				this.cmdShowHideOutput
			});
			this.barOutputHeader.HasGripper = false;
			this.barOutputHeader.Location = new Point(656, 0);
			this.barOutputHeader.Margin = new Padding(3, 1, 3, 3);
			this.barOutputHeader.Name = "barOutputHeader";
			this.barOutputHeader.Size = new Size(70, 26);
			this.cmdCopyOutput.Properties.ImageInfo.Image = Resources._16_copy;
			this.cmdClearOutput.Properties.ImageInfo.Image = Resources.clear_console;
			this.cmdShowHideOutput.Properties.ImageInfo.Image = Resources._16_remove;
			this.lblOutputHeader.BackColor = Color.Transparent;
			this.lblOutputHeader.Dock = DockStyle.Top;
			this.lblOutputHeader.Location = new Point(0, 0);
			this.lblOutputHeader.Name = "lblOutputHeader";
			this.lblOutputHeader.Size = new Size(726, 26);
			this.lblOutputHeader.TabIndex = 1;
			this.lblOutputHeader.TextAlign = ContentAlignment.MiddleLeft;
			this.txtOutput.BackColor = Color.White;
			this.txtOutput.BorderStyle = BorderStyle.FixedSingle;
			this.txtOutput.Dock = DockStyle.None;
			this.txtOutput.Font = new Font("Courier New", 9f, FontStyle.Regular, GraphicsUnit.Point, 0);
			this.txtOutput.ForeColor = Color.Gray;
			this.txtOutput.Location = new Point(0, 26);
			this.txtOutput.Name = "txtOutput";
			this.txtOutput.ReadOnly = true;
			this.txtOutput.ScrollBars = RichTextBoxScrollBars.Vertical;
			this.txtOutput.Size = new Size(726, 61);
			this.txtOutput.TabIndex = 0;
			this.txtOutput.Text = "";
			base.Controls.Add(this.barOutputHeader);
			base.Controls.Add(this.lblOutputHeader);
			base.Controls.Add(this.txtOutput);
			base.ResumeLayout(false);
		}

		private void lblOutputHeader_MouseDown(object sender, MouseEventArgs e)
		{
			// Double-clicks and other buttons are ignored, so only a plain left press starts a
			// split.
			bool isSingleLeftClick = e.Button == MouseButtons.Left && e.Clicks == 1;
			if (isSingleLeftClick)
			{
				this.Host.StartSplit();
			}
		}

		internal void Clear()
		{
			// Goes through the command so the same confirmation prompt applies.
			this.cmdClearOutput.PerformClick();
		}

		internal void SetHideButtonIcon(bool hide)
		{
			// When hidden, the button shows the arrow that means show.
			this.IsHide = hide;
			this.cmdShowHideOutput.Properties.ImageInfo.Image = (hide ? this.showOutput : this.hideOutput);
		}

		private void cmdShowHideOutput_Click(object sender, CommandEventArgs e)
		{
			// Flips the local state before telling the host, so the icon and the host's state stay
			// in step.
			this.SetHideButtonIcon(!this.IsHide);
			this.Host.ToggleHide();
		}

		private void cmdClearOutput_Click(object sender, CommandEventArgs e)
		{
			bool isEmpty = string.IsNullOrEmpty(this.txtOutput.Text);
			if (!isEmpty)
			{
				// The text is cleared only on a Yes answer, and an empty box asks nothing.
				bool declined = FormMessage.ShowTextWithKindAndIcon(Localizer2.GetLocalizedString("10762"), MessageButtons.YesNo, MessageBoxIcon.Question) != DlgResult.Yes;
				if (!declined)
				{
					this.txtOutput.Text = null;
				}
			}
		}

		private void cmdCopyOutput_Click(object sender, CommandEventArgs e)
		{
			try
			{
				string outputText = this.txtOutput.Text;
				// Text with bare LF line ends becomes CRLF for the clipboard, so "a\nb" becomes
				// "a\r\nb"; text that already holds any CRLF is left unchanged.
				outputText = ((outputText.IndexOf('\n') < 0 || outputText.IndexOf("\r\n") >= 0) ? outputText : outputText.Replace("\n", "\r\n"));
				bool isEmpty = string.IsNullOrEmpty(outputText);
				if (isEmpty)
				{
					// Empty output empties the clipboard rather than leaving its old contents
					// there.
					Clipboard.Clear();
				}
				else
				{
					Clipboard.SetText(outputText);
				}
			}
			catch (Exception ex)
			{
				// Clipboard failures are shown in an error dialog instead of being passed to the
				// caller.
				AppHelpers.ShowErrorDialog(ex, null);
			}
		}

		internal void ShowOutput(string text)
		{
			PanelOutput.ShowOutput(this.txtOutput, text);
		}

		/// <summary>
		/// Static so the same append logic can be used with any text box.
		/// </summary>
		internal static void ShowOutput(TextBoxBase txtOutput, string text)
		{
			// Null or empty text appends nothing.
			bool isEmpty = string.IsNullOrEmpty(text);
			bool hasText = !isEmpty;
			if (hasText)
			{
				try
				{
					// The lambda ignores its argument and appends the captured text. It is
					// passed through BeginInvoke anyway, to match the Action<string> signature.
					Action<string> action = delegate(string ignored)
					{
						TextBoxBase textBoxBase = txtOutput;
						// Every append begins with CRLF, so text added to an empty box is preceded
						// by a blank line.
						textBoxBase.Text = textBoxBase.Text + "\r\n" + text;
						// Moving the caret to the end and scrolling to it keeps the newest line
						// visible.
						txtOutput.SelectionStart = txtOutput.Text.Length;
						txtOutput.ScrollToCaret();
					};
					// With no top-level control, as when the box is not on a form, nothing is
					// appended.
					Control control = txtOutput?.TopLevelControl;
					bool hasForm = control != null;
					if (hasForm)
					{
						bool invokeRequired = control.InvokeRequired;
						if (invokeRequired)
						{
							// The append runs later on the UI thread, and the caller does not wait
							// for it.
							control.BeginInvoke(action, new object[]
							{
								text
							});
						}
						else
						{
							action(text);
						}
					}
				}
				catch
				{
				}
			}
		}

		internal void ShowDividerLine()
		{
			this.lnBelowOutputHeader = new SeparatorLine();
			this.lnBelowOutputHeader.SetLineColor(NUIManager.Palette.ControlBorder);
			this.lnBelowOutputHeader.BackColor = Color.Transparent;
			this.lnBelowOutputHeader.SetVertical(false);
			this.lnBelowOutputHeader.SetOffset(0);
			this.lnBelowOutputHeader.SetDashStyle(DashStyle.Solid);
			this.lnBelowOutputHeader.SetLineWidth(1);
			// The line sits directly under the header label.
			this.lnBelowOutputHeader.Location = new Point(0, this.lblOutputHeader.Bottom);
			this.lnBelowOutputHeader.Name = "lnBelowOutputHeader";
			this.lnBelowOutputHeader.SetToggleState(ToggleState.Value0);
			this.lnBelowOutputHeader.Size = new Size(726, 1);
			this.lnBelowOutputHeader.TabStop = false;
			base.Controls.Add(this.lnBelowOutputHeader);
			// Brought to the front so the line draws above the text box.
			this.lnBelowOutputHeader.BringToFront();
			// The divider takes the place of the text box's own single border.
			this.txtOutput.BorderStyle = BorderStyle.None;
			this.txtOutput.Border.Style = BorderStyle3D.Flat;
			this.lblOutputHeader.Padding = new Padding(2, 0, 0, 0);
		}

		private Label lblOutputHeader;

		private SeparatorLine lnBelowOutputHeader;

		private NRichTextBox txtOutput;

		private StyledToolbar barOutputHeader;

		private NCommand cmdCopyOutput;

		private NCommand cmdClearOutput;

		private NCommand cmdShowHideOutput;

		private Image showOutput;

		private Image hideOutput;

		internal bool IsHide;

		private IPanelOutputParent host;
	}
}

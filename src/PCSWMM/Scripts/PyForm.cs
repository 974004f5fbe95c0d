/*
 * Builds a script-driven dialog: it wraps a help-aware form whose controls are placed by the base
 * container, and which ends in a row of up to four bottom-right buttons. The constructor runs
 * initForm, which creates the buttons, labels and hides them for the chosen button set, then wires
 * their clicks. Clicks on the close button close the form; the other buttons pass their 1-based
 * index to ButtonAction. On load the form is sized around its content, and on closing the text of
 * top-level caption text boxes and default-text combo boxes is stored by control name.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using PCSWMM.Utility;

namespace PCSWMM.Scripts
{
    public class PyForm : PyContainerControl
    {
        #region Fields

        /// <summary>
        /// The dialog all layout and show calls act on; created once in initForm.
        /// </summary>
        private HelpAwareForm form;

        /// <summary>
        /// Widest client width needed so far, grown by checkFormWidth and applied in setFormSize.
        /// </summary>
        private int formWidth;

        /// <summary>
        /// Callback that receives the 1-based index of the clicked button; may be null, in which
        /// case clicks do nothing.
        /// </summary>
        internal Action<int> ButtonAction;

        private HighlightableButton button1;

        private HighlightableButton button2;

        private HighlightableButton button3;

        private HighlightableButton button4;

        /// <summary>
        /// Button given to AppHelpers.ConfigureDialog as the run button; left null by the button
        /// sets that don't assign it.
        /// </summary>
        private HighlightableButton btnRun;

        /// <summary>
        /// Button whose click closes the form instead of calling ButtonAction; also adds its height
        /// to the space checkFormWidth reserves.
        /// </summary>
        private HighlightableButton btnClose;
        #endregion

        #region Properties

        /// <summary>
        /// The form most recently displayed through show, set just before it is shown.
        /// </summary>
        internal static Form LastForm
        {
            get;
            private set;
        }

        public HighlightableButton Button1
        {
            get
            {
                return button1;
            }
        }
        public HighlightableButton Button2
        {
            get
            {
                return button2;
            }
        }
        public HighlightableButton Button3
        {
            get
            {
                return button3;
            }
        }
        public HighlightableButton Button4
        {
            get
            {
                return button4;
            }
        }

        public Form Form
        {
            get
            {
                return this.form;
            }
        }

        public string HelpLink
        {
            get
            {
                return this.form.HelpUrl;
            }
            set
            {
                this.form.HelpUrl = value;
            }
        }

        /// <summary>
        /// Context Help Topic ID
        /// </summary>
        internal int HelpIndex
        {
            get
            {
                return this.form.HelpTopic;
            }
            set
            {
                this.form.HelpTopic = value;
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// The action is stored before initForm runs so the click handlers wired there already see
        /// it.
        /// </summary>
        internal PyForm(string caption, Action<int> action = null, FormBorderStyle border_style = FormBorderStyle.Fixed3D, MessageButtons button_type = MessageButtons.OKCancel)
        {
            this.ButtonAction = action;
            this.initForm(caption, border_style, button_type);
        }

        #endregion
        #region Protected Methods

        /// <summary>
        /// Grows the dialog after a control is added so the control fits, with 20 pixels to its
        /// right and 24 below it. For example, a control whose right edge is 300 and bottom is 200
        /// asks for width 320 and height 224, plus the close button's height (247 with a 23-pixel
        /// button). The client size only changes when one of these exceeds the current size.
        /// </summary>
        protected override void checkFormWidth(Control control)
        {
            if (control != null)
            {
                if (control.Bounds.Right + 20 > this.formWidth)
                {
                    this.formWidth = control.Bounds.Right + 20;
                }

                int num = control.Bounds.Bottom + 24;
                if (this.btnClose != null && this.btnClose.Visible)
                {
                    num += this.btnClose.Height;
                }
                if (num > this.form.ClientSize.Height || this.formWidth > this.form.ClientSize.Width)
                {
                    this.form.ClientSize = new Size(this.formWidth, num);
                    return;
                }
            }
        }

        #endregion

        #region Init & Events
        /// <summary>
        /// Order matters here: buttons must exist before setButtons labels them, setButtons must
        /// assign btnClose before addButtonEvent checks it, and visibility must be final before
        /// setButtonLocation lays them out.
        /// </summary>
        private void initForm(string caption, FormBorderStyle border_style, MessageButtons button_type)
        {
            this.form = new HelpAwareForm();
            this.form.HelpEnabled = true;
            // Small starting height; setFormSize later enlarges the client area to fit the
            // content.
            this.form.Height = 60;
            this.form.MinimumSize = new Size(200, 90);
            this.form.BackColor = NUIManager.Palette.Control;
            this.form.Load += this.form_Load;

            if (!string.IsNullOrEmpty(caption))
            {
                this.form.Text = caption;
            }
            else
            {
                this.form.Text = FormMessage.DefaultCaption;
            }

            setContainer(form);
            this.formWidth = this.form.ClientSize.Width;

            // Buttons are created at the top of the layout; CurrentY is then set to 18 so script
            // controls start below that offset.
            this.CurrentY = 0;
            this.createButtons();

            this.CurrentY = 18;
            this.setButtons(button_type);
            this.form.TopMost = true;
            this.setButtonLocation();

            this.form.FormClosing += form_FormClosing;
            AppHelpers.ConfigureDialog(this.form, btnRun, btnClose, FormMain.AdjustFormLayout);

            // Every button, hidden or not, gets a handler; the index passed is what ButtonAction
            // receives.
            addButtonEvent(button1, 1);
            addButtonEvent(button2, 2);
            addButtonEvent(button3, 3);
            addButtonEvent(button4, 4);

            // Border style is applied last, after all sizing done during setup.
            this.form.FormBorderStyle = border_style;
        }

        private void addButtonEvent(HighlightableButton button, int index)
        {
            // Copy of the index captured by the click closure.
            int btnIndex = index;
            // Only the button set as btnClose closes the form; all others, including the run
            // button, go through doRun.
            if (btnClose != null && btnClose == button)
            {
                this.btnClose.Click += delegate (object sender, EventArgs e)
                {
                    this.form.Close();
                };
            }
            else
            {
                button.Click += delegate (object sender, EventArgs e)
                {
                    this.doRun(btnIndex);
                };
            }
        }

        /// <summary>
        /// Sets each visible button's text and DlgResult tag for the chosen set, and records which
        /// buttons are the run and close buttons. Sets that hide buttons rely on the show helpers,
        /// since buttons start visible.
        /// </summary>
        private void setButtons(MessageButtons button_type)
        {
            switch (button_type)
            {
                case MessageButtons.OK:
                    btnRun = button1;
                    this.showOneButton(FormMessage.OkText, DlgResult.OK);
                    return;
                case MessageButtons.OKCancel:
                    btnRun = button1;
                    btnClose = button2;
                    this.showTwoButtons(FormMessage.OkText, DlgResult.OK, FormMessage.CancelText, DlgResult.Cancel);
                    return;
                case MessageButtons.AbortRetryIgnore:
                    this.showThreeButtons(FormMessage.AbortText, DlgResult.Abort, FormMessage.RetryText, DlgResult.Retry, FormMessage.IgnoreText, DlgResult.Ignore);
                    break;
                case MessageButtons.YesNoCancel:
                    btnClose = button3;
                    this.showThreeButtons(FormMessage.YesText, DlgResult.Yes, FormMessage.NoText, DlgResult.No, FormMessage.CancelText, DlgResult.Cancel);
                    break;
                case MessageButtons.YesNo:
                    this.showTwoButtons(FormMessage.YesText, DlgResult.Yes, FormMessage.NoText, DlgResult.No);
                    return;
                case MessageButtons.RetryCancel:
                    btnRun = button1;
                    btnClose = button2;
                    this.showTwoButtons(FormMessage.RetryText, DlgResult.Retry, FormMessage.CancelText, DlgResult.Cancel);
                    return;
                case MessageButtons.AllYesNoCancel:
                    // Four-button sets use showFourButtons, which fixes the first three as Yes to
                    // All, Yes and No, so only the fourth label is chosen here.
                    btnClose = button4;
                    this.showFourButtons(FormMessage.CancelText, DlgResult.Cancel);
                    return;
                case MessageButtons.YesAllNoAll:
                    this.showThreeButtons(FormMessage.YesToAllText, DlgResult.Yes2All, FormMessage.YesText, DlgResult.Yes, FormMessage.NoText, DlgResult.No);
                    break;
                case MessageButtons.YseNoAllNo2All:
                    this.showFourButtons(FormMessage.NoToAllText, DlgResult.No2All);
                    return;
                case MessageButtons.RunClose:
                    btnRun = button1;
                    btnClose = button2;
                    this.showTwoButtons(FormMessage.RunText, DlgResult.Run, FormMessage.CloseText, DlgResult.Close);
                    return;
                case MessageButtons.RunCancel:
                    btnRun = button1;
                    btnClose = button2;
                    this.showTwoButtons(FormMessage.RunText, DlgResult.Run, FormMessage.CancelText, DlgResult.Cancel);
                    return;
                case MessageButtons.PrintClose:
                    btnRun = button1;
                    btnClose = button2;
                    this.showTwoButtons(FormMessage.PrintText, DlgResult.Print, FormMessage.CloseText, DlgResult.Close);
                    return;
                case MessageButtons.CopyClose:
                    btnRun = button1;
                    btnClose = button2;
                    this.showTwoButtons(FormMessage.CopyText, DlgResult.Copy, FormMessage.CloseText, DlgResult.Close);
                    return;
                case MessageButtons.PrintCopyClose:
                    btnClose = button3;
                    this.showThreeButtons(FormMessage.PrintText, DlgResult.Print, FormMessage.CopyText, DlgResult.Copy, FormMessage.CloseText, DlgResult.Close);
                    break;
                case MessageButtons.Close:
                    btnClose = button1;
                    this.showOneButton(FormMessage.CloseText, DlgResult.Close);
                    break;  
                // No buttons: all four are hidden, so setButtonLocation still places button1 but
                // it stays invisible.
                case MessageButtons.None:
                default:
                    HighlightableButton button21 = button1;
                    HighlightableButton nButton4 = button2;
                    HighlightableButton nButton5 = button3;
                    button4.Visible = false;
                    nButton5.Visible = false;
                    nButton4.Visible = false;
                    button21.Visible = false;
                    break;
            }
        }

        /// <summary>
        /// Keeps all four buttons visible; button1 to button3 always get Yes to All, Yes and No,
        /// and only button4 takes the given text and tag.
        /// </summary>
        private void showFourButtons(string text, DlgResult tag3)
        {
            this.button1.Text = FormMessage.YesToAllText;
            this.button1.Tag = DlgResult.Yes2All;

            this.button2.Text = FormMessage.YesText;
            this.button2.Tag = DlgResult.Yes;

            this.button3.Text = FormMessage.NoText;
            this.button3.Tag = DlgResult.No;

            this.button4.Text = text;
            this.button4.Tag = tag3;
        }

        private void showOneButton(string text, DlgResult tag1)
        {
            this.button2.Visible = false;
            this.button3.Visible = false;
            this.button4.Visible = false;
            this.button1.Text = text;
            this.button1.Tag = tag1;
        }

        private void showTwoButtons(string text1, DlgResult tag1, string text2, DlgResult tag2)
        {
            this.button3.Visible = false;
            this.button4.Visible = false;

            this.button1.Text = text1;
            this.button1.Tag = tag1;

            this.button2.Text = text2;
            this.button2.Tag = tag2;
        }

        private void showThreeButtons(string text1, DlgResult tag1, string text2, DlgResult tag2, string text3, DlgResult tag3)
        {
            this.button4.Visible = false;

            this.button1.Text = text1;
            this.button1.Tag = tag1;

            this.button2.Text = text2;
            this.button2.Tag = tag2;

            this.button3.Text = text3;
            this.button3.Tag = tag3;
        }

        /// <summary>
        /// Saves the text of top-level caption text boxes and default-text combo boxes under their
        /// control names. Controls nested inside other containers are not visited. Any exception is
        /// swallowed so the form still closes.
        /// </summary>
        private void form_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                foreach (Control control in this.form.Controls)
                {
                    CaptionTextBox ec = control as CaptionTextBox;
                    if (ec != null)
                    {
                        saveSetting(ec.Name, ec.Text);
                    }
                    else
                    {
                        ComboBoxWithDefaultText cc = control as ComboBoxWithDefaultText;
                        if (cc != null)
                        {
                            saveSetting(cc.Name, cc.Text);
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs once the form is about to appear, when all script controls have been added, so
        /// final sizing happens here rather than in the constructor.
        /// </summary>
        private void form_Load(object sender, EventArgs e)
        {
            NUIManager.ApplyPalette(this.form);
            this.form.BackColor = NUIManager.Palette.Control;

            AppHelpers.ResizeCheckAndRadioButtons(form);

            // The help button is shown only when a help link or a positive topic id was set.
            if (string.IsNullOrEmpty(HelpLink) && HelpIndex <= 0)
            {
                this.form.HelpButton = false;
            }

            this.setFormSize();

            // A negative left edge means the buttons ran past the form's left side; the form is
            // widened by the overflow plus the margin. For example, Left = -40 adds FormMargin +
            // 40.
            if (this.button1.Left < 0)
            {
                this.form.Width += LayoutHelpers.FormMargin - this.button1.Left;
            }
            FormMain.AdjustFormLayout(this.form);
        }

        /// <summary>
        /// An empty or null name is skipped; a repeated name overwrites the earlier value, so the
        /// last matching control wins.
        /// </summary>
        private void saveSetting(string name, string text)
        {
            if (string.IsNullOrEmpty(name))
            {
                return;
            }
            if (stringSettings.ContainsKey(name))
            {
                stringSettings[name] = text;
                return;
            }
            stringSettings.Add(name, text);
        }
        #endregion

        #region Show

        /// <summary>
        /// Shows the dialog modally under the given owner.
        /// </summary>
        internal void Show(Form owner)
        {
            this.form.Owner = owner;
            this.show(false);
        }

        /// <summary>
        /// Cross-thread checks are turned off while the form is shown and restored in finally, even
        /// if showing fails. A modal form is disposed once ShowDialog returns; a modeless form is
        /// left open. A ThreadAbortException is ignored without a message; any other error is
        /// reported through show_error.
        /// </summary>
        public void show(bool hostByPCSWMM = false, bool modal = true)
        {
            bool old = Control.CheckForIllegalCrossThreadCalls;
            try
            {
                Control.CheckForIllegalCrossThreadCalls = false;
                if (hostByPCSWMM)
                {
                    this.form.Owner = AppContext.MainForm;
                }
                InitForm();
                PyForm.LastForm = this.form;

                if (modal)
                {
                    this.form.ShowDialog();
                    if (!this.form.IsDisposed)
                    {
                        this.form.Dispose();
                    }
                }
                else
                {
                    this.form.Show();
                }
            }
            catch (Exception error)
            {
                if (error is ThreadAbortException) return;
                this.show_error(error.Message);
            }
            finally
            {
                Control.CheckForIllegalCrossThreadCalls = old;
            }
        }

        /// <summary>
        /// Centres the dialog over the main window's bounds. For example, a main window at X = 100
        /// with width 1000 and a form 400 wide gives x = 100 + (1000 - 400) / 2 = 400. The size
        /// used is the one at this moment, before form_Load resizes it.
        /// </summary>
        internal void InitForm()
        {
            Rectangle workRect = AppContext.MainForm.Bounds;
            this.form.StartPosition = FormStartPosition.Manual;
            int x = workRect.X + (workRect.Width - form.Width) / 2;
            int y = workRect.Y + (workRect.Height - this.form.Height) / 2;
            this.form.Location = new Point(x, y);

            // An unowned dialog gets its own taskbar entry and icon. When it is shown, the main
            // window is activated first and then this form, so the dialog ends up in front.
            if (form.Owner == null)
            {
                form.ShowInTaskbar = true;
                form.ShowIcon = true;
                form.Icon = Properties.Resources.pcswmm;
                this.form.Shown += (sender, e) =>
                {
                    AppContext.MainForm.Activate();
                    form.Activate();
                };
            }
        }

        public void show_error(string error_msg)
        {
            // No message once the form is disposed, since it would be used as the message box
            // owner.
            if (this.form.IsDisposed) return;

            FormMessage.ShowTextOwned(error_msg, MessageButtons.OK, MessageBoxIcon.Hand, this.form);
        }
        #endregion

        #region Close & Cancel
        /// <summary>
        /// Closes and disposes the form through Invoke so the work runs on the thread that owns the
        /// form, letting scripts on other threads call this. Does nothing if the form is null or
        /// already disposed.
        /// </summary>
        public void close()
        {
            if (this.form != null)
            {
                if (!this.form.IsDisposed)
                {
                    Action method = delegate ()
                    {
                        this.form.Close();
                        this.form.Dispose();
                    };
                    this.form.Invoke(method);
                    return;
                }
            }
        }

        #endregion

        #region Buttons Operation

        /// <summary>
        /// Texts given here are placeholders; setButtons replaces them for the visible buttons.
        /// Anchors are None so the buttons do not move while the form is resized during setup.
        /// </summary>
        private void createButtons()
        {
            this.button1 = this.addButton(FormMessage.PrintText, 75);
            this.button1.Anchor = AnchorStyles.None;
            this.button2 = this.addButton(FormMessage.RunText, 75);
            this.button2.Anchor = AnchorStyles.None;
            this.button3 = this.addButton(FormMessage.CloseText, 75);
            this.button3.Anchor = AnchorStyles.None;
            this.button4 = this.addButton(FormMessage.CloseText, 75);
            this.button4.Anchor = AnchorStyles.None;
        }

        /// <summary>
        /// Places the visible buttons right to left along the bottom margin, stepping left by
        /// ControlGap plus the next button's width. For example, with client width 300, margin 12,
        /// gap 6 and 75-wide buttons, button4 is at x = 213 and button3 at x = 132. button1 is
        /// always placed, visible or not.
        /// </summary>
        private void setButtonLocation()
        {
            int x = this.form.ClientSize.Width - LayoutHelpers.FormMargin - this.button4.Width;
            int y = this.form.ClientSize.Height - LayoutHelpers.FormMargin - this.button4.Height;
            if (this.button4.Visible)
            {
                this.button4.Location = new Point(x, y);
                x = x - LayoutHelpers.ControlGap - this.button3.Width;
            }
            if (this.button3.Visible)
            {
                this.button3.Location = new Point(x, y);
                x = x - LayoutHelpers.ControlGap - this.button2.Width;
            }
            if (this.button2.Visible)
            {
                this.button2.Location = new Point(x, y);
                x = x - LayoutHelpers.ControlGap - this.button1.Width;
            }
            this.button1.Location = new Point(x, y);
        }

        /// <summary>
        /// Works out the final client height from the base layout position. At 18 or less that
        /// position becomes just the margin; above 18 the margin is added. Room for the button row
        /// and another margin is added when button1 or button4 is visible. The size only grows, to
        /// the wider of formWidth and the current width.
        /// </summary>
        private void setFormSize()
        {
            if (base.YPosition <= 18)
            {
                base.YPosition = LayoutHelpers.FormMargin;
            }
            else
            {
                base.YPosition += LayoutHelpers.FormMargin;
            }
            if (this.button4.Visible || this.button1.Visible)
            {
                base.YPosition += this.button4.Height + LayoutHelpers.FormMargin;
            }
            if (this.formWidth > this.form.ClientSize.Width || base.YPosition > this.form.ClientSize.Height)
            {
                this.form.ClientSize = new Size(this.formWidth, base.YPosition);
            }

            this.setButtonLocation();
            HighlightableButton nButton = this.button1;
            HighlightableButton nButton2 = this.button2;
            HighlightableButton nButton3 = this.button3;
            HighlightableButton nButton4 = this.button4;
            // Anchored bottom-right only after final placement, so later resizing keeps the
            // buttons in the bottom-right corner.
            nButton4.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            nButton3.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            nButton2.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            nButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        }

        #endregion

        #region Do
        /// <summary>
        /// Exceptions thrown by the script callback are caught here so a failing action cannot
        /// escape the click event.
        /// </summary>
        private void doRun(int buttonIndex)
        {
            try
            {
                this.ButtonAction?.Invoke(buttonIndex);
            }
            catch (Exception e)
            {
                this.handleError(e);
            }
        }

        /// <summary>
        /// A thread abort raised inside the callback is cancelled with ResetAbort and the form is
        /// closed. Any other error is shown with a "Run error:" prefix.
        /// </summary>
        private void handleError(Exception ex)
        {
            if (ex is ThreadAbortException)
            {
                Thread.ResetAbort();
                this.form.Close();
                return;
            }

            this.show_error("Run error: " + ex.Message);
        }

        #endregion
    }
}

/*
 * A user control that serves as the content of a popup and draws its own title bar with a close
 * button and an optional help button. The owner hands over the popup with SetPopup, then
 * HookPopupClosed makes closing the popup dispose both the popup and its hosted control. Pressing
 * F1 or the help button opens help for HelpIndex. Tab cycles focus inside the control, and Enter
 * calls OnEnterPressed for subclasses.
 */
using Nevron.UI.WinForm.Controls;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

public class MyPopup : UserControl
{
	/// <summary>
	/// Shared by all instances and read by CanActivate; the code shown here only reads it and moves
	/// it back.
	/// </summary>
	internal static DateTime lastClickTime;

	internal NPopup popup;

	private int helpIndex;

	private StyledToolbar titleToolbar;

	private NCommand helpCommand;

	private NCommand closeCommand;

	private IContainer components;

	private ToolbarDecorator barTitle;

	private Label lblTitle;

	internal string Title
	{
		get
		{
			return lblTitle.Text;
		}
		set
		{
			lblTitle.Text = value;
		}
	}

	public int TitleBarBottom
	{
		get
		{
			return barTitle.Bounds.Bottom;
		}
	}

	internal int HelpIndex
	{
		get
		{
			return helpIndex;
		}
		set
		{
			helpIndex = value;
		}
	}

	public MyPopup()
	{
		// Order matters: InitializeComponent creates barTitle, which CreateTitleToolbar and
		// ApplyPalette both use.
		InitializeComponent();
		CreateTitleToolbar();
		ApplyPalette();
	}

	internal void ApplyPalette()
	{
		BackColor = NUIManager.Palette.Control;
		UpdateTitleBarColors();
	}

	internal void HookPopupClosed()
	{
		if (popup != null)
		{
			// Without this hook, closing the popup would leave it and its hosted control
			// undisposed.
			popup.Closed += new EventHandler(popup_Closed);
		}
	}

	internal virtual void ReleasePopup()
	{
		if (popup != null)
		{
			popup.HostedControl?.Dispose();
			popup.Dispose();
			// Clearing the field makes a repeated call do nothing and stops ClosePopup from
			// reaching a disposed popup.
			popup = null;
		}
	}

	protected virtual void OnPopupShown()
	{
	}

	protected virtual void OnPopupHidden()
	{
	}

	internal virtual void HideTitleBar()
	{
		barTitle.Visible = false;
	}

	protected override void OnLoad(EventArgs e)
	{
		base.OnLoad(e);
		AddHelpCommand();
		CenterTitleLabel();
		UpdateTitleBarColors();
	}

	private void UpdateTitleBarColors()
	{
		if (AppHelpers.colorScheme == ColorScheme.Visual2005Professional)
		{
			// Only the red channel is used, so the result is gray: with LightLight.R = 200, (255 +
			// 200) / 2 = 227 gives Gradient1 = (227, 227, 227).
			int num = (255 + NUIManager.Palette.CaptionCI.LightLight.R) / 2;
			barTitle.FillInfo.Gradient1 = Color.FromArgb(num, num, num);
			num = (NUIManager.Palette.Caption.R + NUIManager.Palette.CaptionCI.LightLight.R) / 2;
			barTitle.FillInfo.Gradient2 = Color.FromArgb(num, num, num);
		}
		else
		{
			barTitle.FillInfo.Gradient1 = NUIManager.Palette.CaptionCI.LightLight;
			barTitle.FillInfo.Gradient2 = NUIManager.Palette.Caption;
		}
	}

	internal void CenterTitleLabel()
	{
		// Centers the label vertically with integer division: a bar height of 18 and a label
		// height of 13 give y = 5 / 2 = 2.
		lblTitle.Location = new Point(lblTitle.Location.X, (barTitle.Height - lblTitle.Height) / 2);
	}

	private void AddHelpCommand()
	{
		// This runs from OnLoad, so HelpIndex must be set before the control loads. Otherwise no
		// help button appears.
		if (HelpIndex > 0)
		{
			helpCommand = new NCommand();
			helpCommand.Properties.Text = "?";
			helpCommand.Click += new CommandEventHandler(helpCommand_Click);
			helpCommand.Properties.TooltipHeading = false;
			helpCommand.Properties.TooltipText = Localizer2.GetLocalizedString("2393");
			// Inserting at index 0 puts the help button before the close button.
			titleToolbar.Commands.Insert(0, helpCommand);
		}
	}

	private void CreateTitleToolbar()
	{
		titleToolbar = new StyledToolbar();
		titleToolbar.DefaultCommandStyle = CommandStyle.Format;
		titleToolbar.ImageSize = AppHelpers.ScaleDimensions(13, 13);
		titleToolbar.CommandSize = AppHelpers.ScaleDimensions(15, 15);
		closeCommand = new NCommand();
		closeCommand.Properties.Text = "X";
		closeCommand.Click += new CommandEventHandler(closeCommand_Click);
		closeCommand.Properties.TooltipHeading = false;
		closeCommand.Properties.TooltipText = Localizer2.GetLocalizedString("199");
		titleToolbar.Commands.Add(closeCommand);
		titleToolbar.Dock = DockStyle.Right;
		barTitle.Controls.Add(titleToolbar);
		barTitle.LayoutToolbars();
	}

	private void closeCommand_Click(object sender, CommandEventArgs e)
	{
		ClosePopup();
	}

	public virtual void SetPopup(NPopup newPopup)
	{
		popup = newPopup;
	}

	public void ClosePopup()
	{
		if (popup != null)
		{
			popup.Close();
		}
	}

	protected override bool ProcessKeyPreview(ref Message msg)
	{
		// 256 is the Win32 WM_KEYDOWN message, and WParam holds the virtual key: 112 is F1, 9 is
		// Tab and 13 is Enter.
		if (msg.Msg == 256)
		{
			int keyCode = (int)(IntPtr)msg.WParam;
			if (keyCode == 112)
			{
				ShowHelp();
				return true;
			}
			if (keyCode == 9)
			{
				bool forward;
				// This is an exact comparison, so only Shift on its own moves focus backwards.
				// Ctrl+Shift+Tab still moves forwards.
				if (ModifierKeys == Keys.Shift)
				{
					forward = false;
				}
				else
				{
					forward = true;
				}
				return SelectNextControl(ActiveControl, forward, true, true, true);
			}
			if ((int)(IntPtr)msg.WParam == 13)
			{
				// Enter is not consumed here; the message still goes on to the base handler.
				OnEnterPressed();
			}
		}
		return base.ProcessKeyPreview(ref msg);
	}

	protected virtual void OnEnterPressed()
	{
	}

	private void helpCommand_Click(object sender, CommandEventArgs e)
	{
		ShowHelp();
	}

	private void ShowHelp()
	{
		if (HelpIndex > 0)
		{
			AppHelpers.OpenFileInBackground("https://www.vendor.example/help.aspx?index=" + HelpIndex + global::Help.GetHashParameter());
		}
	}

	internal static bool CanActivate()
	{
		// A call made within 0.2 s of lastClickTime returns false and moves the time back one
		// hour, so the next call returns true. For example, a call 0.1 s after a click is refused
		// and the one after it is allowed.
		if ((DateTime.Now - lastClickTime).TotalSeconds < 0.2)
		{
			lastClickTime = lastClickTime.AddHours(-1.0);
			return false;
		}
		return true;
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	private void InitializeComponent()
	{
		barTitle = new ToolbarDecorator();
		lblTitle = new Label();
		((ISupportInitialize)barTitle).BeginInit();
		barTitle.SuspendLayout();
		SuspendLayout();
		barTitle.Controls.Add(lblTitle);
		barTitle.Dock = DockStyle.Top;
		var fillInfo = barTitle.FillInfo;
		fillInfo.FillStyle = FillStyle.Solid;
		fillInfo.Gradient1 = Color.FromArgb(171, 171, 171);
		fillInfo.Gradient2 = Color.FromArgb(86, 86, 86);
		barTitle.Location = new Point(0, 0);
		barTitle.Margin = new Padding(2, 2, 2, 2);
		barTitle.Name = "barTitle";
		barTitle.SetRowCount(1);
		barTitle.Size = new Size(400, 18);
		NRenderInfo strokeInfo = barTitle.StrokeInfo;
		strokeInfo.Draw = false;
		barTitle.TabIndex = 13;
		lblTitle.AutoSize = true;
		lblTitle.BackColor = Color.Transparent;
		lblTitle.Location = new Point(2, 2);
		lblTitle.Margin = new Padding(2, 0, 2, 0);
		lblTitle.Name = "lblTitle";
		lblTitle.Size = new Size(35, 13);
		lblTitle.TabIndex = 14;
		lblTitle.Text = "label1";
		base.AutoScaleDimensions = new SizeF(6f, 13f);
		base.AutoScaleMode = AutoScaleMode.Font;
		base.Controls.Add(barTitle);
		base.Name = "MyPopup";
		base.Size = new Size(400, 372);
		((ISupportInitialize)barTitle).EndInit();
		barTitle.ResumeLayout(false);
		barTitle.PerformLayout();
		ResumeLayout(false);
	}

	private void popup_Closed(object sender, EventArgs e)
	{
		ReleasePopup();
	}
}

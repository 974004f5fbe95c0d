/*
 * Shows the progress of installing the default Python interpreter from an archive. When the form
 * is first shown, it builds a DefaultPythonInterpreter with this form as its IProgressBar and
 * starts the install. It passes AppendOutput for installer text and ShowOutput to reveal the log
 * panel. Installer text is filtered line by line: some lines advance the progress bar, and the
 * rest land in the read-only log box. The IProgressBar setters and the close and show-output
 * callbacks check InvokeRequired. Off the UI thread, each packs its arguments into a small state
 * object and marshals the work onto the UI thread before touching controls.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Nevron.GraphicsCore;
using Nevron.UI.WinForm.Controls;
using PCSWMM.Properties;
using PCSWMM.Scripts;

public class FormInstallDefaultPython : Form, IProgressBar
{
	/// <summary>
	/// The log box height is captured before the box is hidden, so SetOutputCollapsed can restore
	/// it later. ControlBox is off, so the window has no close button and closes through
	/// RequestClose.
	/// </summary>
	internal FormInstallDefaultPython()
	{
		this.InitializeComponent();
		this.Shown += this.FormInstallDefaultPython_Shown;
		bool customScheme;
		NUIManager.Palette.Scheme = FormMain.LoadColorScheme(out customScheme);
		NUIManager.ApplyPalette(this);
		this.BackColor = NUIManager.Palette.Control;
		this.StartPosition = FormStartPosition.CenterParent;
		this.ShowIcon = true;
		this.ShowInTaskbar = true;
		this.Icon = Resources.pcswmm;
		this.ControlBox = false;
		int margin = LayoutHelpers.ControlGap / 2;
		RichTextBoxHelper.SetInnerMargins(this.txtOutput, margin, margin, margin, margin);
		this.outputHeight = this.txtOutput.Height;
		this.txtOutput.Visible = false;
		this.InitializeOutputToggle();
	}

	/// <summary>
	/// Double-clicks on the non-client area, such as the title bar, are answered with zero and
	/// never reach the base handler, so they trigger no default window action.
	/// </summary>
	protected override void WndProc(ref Message message)
	{
		if (message.Msg == 163)
		{
			message.Result = IntPtr.Zero;
			return;
		}
		base.WndProc(ref message);
	}

	/// <summary>
	/// Refresh plus DoEvents paints the new label text before InstallFromArchive starts.
	/// InstallFromArchive is called here on the UI thread.
	/// </summary>
	private void FormInstallDefaultPython_Shown(object sender, EventArgs e)
	{
		DefaultPythonInterpreter interpreter = new DefaultPythonInterpreter(this, false);
		if (Localizer2.GetLanguage() == Localizer2.Languages.English)
		{
			this.lblNotes.Text = "Installing " + interpreter.Caption + " and JupyterLab for PCSWMM...";
		}
		else
		{
			this.lblNotes.Text = Localizer2.GetLocalizedString("10708");
		}
		base.Refresh();
		Application.DoEvents();
		interpreter.InstallFromArchive(new Action<string>(this.AppendOutput), new Action(this.ShowOutput));
	}

	/// <summary>
	/// Callable from a worker thread. Off the UI thread, the close is queued with BeginInvoke and
	/// this returns at once.
	/// </summary>
	internal void RequestClose()
	{
		if (base.InvokeRequired)
		{
			base.BeginInvoke(new Action(this.CloseForm));
			return;
		}
		this.Close();
	}

	/// <summary>
	/// Off the UI thread the reveal is queued with BeginInvoke; the toggle bar and log box become
	/// visible together.
	/// </summary>
	private void ShowOutput()
	{
		if (base.InvokeRequired)
		{
			base.BeginInvoke(new Action(this.ShowOutputPanel));
			return;
		}
		this.barOutput.Visible = true;
		this.txtOutput.Visible = true;
	}

	/// <summary>
	/// The expanded arrow is a copy of the collapsed one, turned 180 degrees and mirrored
	/// horizontally, which nets to a vertical flip. The panel starts collapsed, and its toggle bar
	/// stays hidden until ShowOutput runs.
	/// </summary>
	private void InitializeOutputToggle()
	{
		NSize size;
		this.collapsedImage = ProjectControl.CreateArrowIcon(true, out size);
		this.expandedImage = (this.collapsedImage.Clone() as Image);
		this.expandedImage.RotateFlip(RotateFlipType.Rotate180FlipX);
		NCommandProperties properties = this.toggleOutputCommand.Properties;
		properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", Localizer2.GetLocalizedString("10194")) + Localizer2.GetLocalizedString("10195");
		this.toggleOutputCommand.Click += this.toggleOutputCommand_Click;
		this.SetOutputCollapsed(true);
		this.barOutput.Visible = false;
	}

	private void toggleOutputCommand_Click(object sender, CommandEventArgs e)
	{
		this.SetOutputCollapsed(!this.outputCollapsed);
	}

	/// <summary>
	/// Collapsing shrinks the log box to the toggle bar's height rather than hiding it. The client
	/// height is then set to the box's bottom plus the label's top offset, so the bottom margin
	/// matches the top one. With designer sizes before scaling, expanded gives 110 + 257 + 34 = 401
	/// and collapsed gives 110 + 26 + 34 = 170.
	/// </summary>
	private void SetOutputCollapsed(bool collapsed)
	{
		this.outputCollapsed = collapsed;
		this.toggleOutputCommand.Properties.ImageInfo.Image = (collapsed ? this.collapsedImage : this.expandedImage);
		if (this.outputCollapsed)
		{
			this.txtOutput.Height = this.barOutput.Height;
		}
		else
		{
			this.txtOutput.Height = this.outputHeight;
		}
		base.ClientSize = new Size(base.ClientSize.Width, this.txtOutput.Bottom + this.lblNotes.Top);
	}

	/// <summary>
	/// A chunk may hold several lines joined by CR, LF or CRLF. Splitting on both characters turns
	/// each CRLF into an extra empty entry, which IsIgnoredLine drops. Ignored lines are checked
	/// first, so they never step the bar. For example, "Collecting numpy\r\n  Using cached x\r\n"
	/// splits into five entries, keeps only "Collecting numpy", and advances the bar by one. Kept
	/// lines are rejoined with CRLF, and nothing is written if none survive.
	/// </summary>
	private void AppendOutput(string output)
	{
		if (string.IsNullOrEmpty(output))
		{
			return;
		}
		string[] lines = output.Split(new char[]
		{
			'\r',
			'\n'
		});
		output = null;
		int i = 0;
		while (i < lines.Length)
		{
			string line = lines[i];
			if (!this.IsIgnoredLine(line) && !this.IsProgressLine(line))
			{
				if (output == null)
				{
					output = line;
				}
				else
				{
					output = output + "\r\n" + line;
				}
			}
			i++;
		}
		if (string.IsNullOrEmpty(output))
		{
			return;
		}
		PanelOutput.ShowOutput(this.txtOutput, output);
	}

	/// <summary>
	/// Both prefixes advance the bar by one step, but only warning lines are dropped from the log;
	/// Collecting lines stay visible.
	/// </summary>
	private bool IsProgressLine(string line)
	{
		if (line.StartsWith("  WARNING:"))
		{
			this.Step(this.barProgress.Properties.Value + 1);
			return true;
		}
		if (line.StartsWith("Collecting "))
		{
			this.Step(this.barProgress.Properties.Value + 1);
		}
		return false;
	}

	private bool IsIgnoredLine(string line)
	{
		return string.IsNullOrEmpty(line) || line.StartsWith("  Consider") || line.StartsWith("  Using") || line.StartsWith("[notice] ") || line.StartsWith("Requirement ");
	}

	/// <summary>
	/// Returns the bar's maximum, not its current value.
	/// </summary>
	public int GetProgress()
	{
		return this.barProgress.Properties.Maximum;
	}

	/// <summary>
	/// Only the maximum changes; the current value is left as it is.
	/// </summary>
	public void SetProgress(int maximum)
	{
		FormInstallDefaultPython.MaxValueState state = new FormInstallDefaultPython.MaxValueState();
		state.Owner = this;
		state.Maximum = maximum;
		if (base.InvokeRequired)
		{
			base.BeginInvoke(new Action(state.ApplyMaximum));
			return;
		}
		this.barProgress.Properties.Maximum = state.Maximum;
	}

	public void CloseBar()
	{
		this.SetRunning(false);
	}

	/// <summary>
	/// Step passes zero as pumpEvents, so it never runs DoEvents.
	/// </summary>
	public void Step(int value)
	{
		this.SetRange(value, 0);
	}

	public void SetRange(int value, int pumpEvents)
	{
		FormInstallDefaultPython.ProgressState state = new FormInstallDefaultPython.ProgressState();
		state.Owner = this;
		state.Value = value;
		state.PumpEvents = pumpEvents;
		if (base.InvokeRequired)
		{
			base.BeginInvoke(new Action(state.ApplyProgress));
			return;
		}
		this.UpdateProgress(state.Value, state.PumpEvents);
	}

	/// <summary>
	/// When the value reaches or passes the maximum, the bar wraps instead of filling. With a
	/// maximum of 10, a value of 10 resets the maximum to 32 and shows 2, so repeated per-line
	/// steps keep cycling the bar. A positive pumpEvents lets pending window messages run after the
	/// repaint.
	/// </summary>
	private void UpdateProgress(int value, int pumpEvents)
	{
		if (this.barProgress.Properties.Maximum <= value)
		{
			this.barProgress.Properties.Maximum = 32;
			value = 2;
		}
		this.barProgress.Properties.Value = value;
		this.barProgress.Refresh();
		if (pumpEvents > 0)
		{
			Application.DoEvents();
		}
	}

	public void SetCaption(string text)
	{
		FormInstallDefaultPython.ProgressTextState state = new FormInstallDefaultPython.ProgressTextState();
		state.Owner = this;
		state.Text = text;
		if (base.InvokeRequired)
		{
			base.BeginInvoke(new Action(state.ApplyText));
			return;
		}
		state.SetText();
	}

	/// <summary>
	/// Unlike the other setters, this uses Invoke, so a worker thread waits until the bar is
	/// configured and marked running before it continues.
	/// </summary>
	public void SetProgressBar(string text, int maxValue)
	{
		FormInstallDefaultPython.ProgressBarState state = new FormInstallDefaultPython.ProgressBarState();
		state.Owner = this;
		state.Text = text;
		state.Maximum = maxValue;
		if (base.InvokeRequired)
		{
			base.Invoke(new Action(state.ApplyProgressBar));
			return;
		}
		FormMain.ConfigureProgressBar(this.barProgress, state.Text, state.Maximum);
		this.SetRunning(true);
	}

	/// <summary>
	/// isRunning is set true by SetProgressBar and false by CloseBar.
	/// </summary>
	public bool IsRunning()
	{
		return this.isRunning;
	}

	private void SetRunning(bool running)
	{
		this.isRunning = running;
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && this.components != null)
		{
			this.components.Dispose();
		}
		base.Dispose(disposing);
	}

	private void InitializeComponent()
	{
		this.lblNotes = new Label();
		this.barProgress = new NProgressBar();
		this.txtOutput = new NRichTextBox();
		this.barOutput = new StyledToolbar();
		this.toggleOutputCommand = new NCommand();
		base.SuspendLayout();
		this.lblNotes.AutoSize = true;
		this.lblNotes.Location = new Point(73, 34);
		this.lblNotes.Name = "lblNotes";
		this.lblNotes.Size = new Size(44, 16);
		this.lblNotes.TabIndex = 41;
		this.lblNotes.Text = "label1";
		this.barProgress.Location = new Point(77, 65);
		this.barProgress.Margin = new Padding(4);
		this.barProgress.Name = "barProgress";
		this.barProgress.Size = new Size(528, 22);
		this.barProgress.TabIndex = 42;
		this.txtOutput.Font = new Font("Courier New", 9f, FontStyle.Regular, GraphicsUnit.Point, 0);
		this.txtOutput.Location = new Point(77, 110);
		this.txtOutput.Name = "txtOutput";
		this.txtOutput.ReadOnly = true;
		this.txtOutput.ScrollBars = RichTextBoxScrollBars.Vertical;
		this.txtOutput.Size = new Size(528, 257);
		this.txtOutput.TabIndex = 8;
		this.barOutput.BackgroundType = BackgroundType.Transparent;
		this.barOutput.Commands.AddRange(new NCommand[]
		{
			this.toggleOutputCommand
		});
		this.barOutput.HasGripper = false;
		this.barOutput.Location = new Point(612, 62);
		this.barOutput.Margin = new Padding(3, 1, 3, 3);
		this.barOutput.Name = "barOutput";
		this.barOutput.Size = new Size(26, 26);
		this.toggleOutputCommand.Properties.ImageInfo.Image = Resources._16_remove;
		base.AutoScaleDimensions = new SizeF(8f, 16f);
		base.AutoScaleMode = AutoScaleMode.Font;
		base.ClientSize = new Size(691, 438);
		base.Controls.Add(this.barOutput);
		base.Controls.Add(this.txtOutput);
		base.Controls.Add(this.barProgress);
		base.Controls.Add(this.lblNotes);
		base.FormBorderStyle = FormBorderStyle.FixedDialog;
		base.Margin = new Padding(4);
		base.Name = "FormInstallDefaultPython";
		this.Text = "FormInstallDefaultPython";
		base.ResumeLayout(false);
		base.PerformLayout();
	}

	private void CloseForm()
	{
		this.Close();
	}

	private void ShowOutputPanel()
	{
		this.barOutput.Visible = true;
		this.txtOutput.Visible = true;
	}

	private Image expandedImage;

	private Image collapsedImage;

	private bool outputCollapsed;

	private int outputHeight;

	private const int WM_NCLBUTTONDBLCLK = 163;

	private bool isRunning;

	private IContainer components;

	private Label lblNotes;

	private NProgressBar barProgress;

	private NRichTextBox txtOutput;

	private StyledToolbar barOutput;

	private NCommand toggleOutputCommand;

	/// <summary>
	/// MaxValueState, ProgressState, ProgressTextState and ProgressBarState each carry one call's
	/// arguments, so the matching update can be replayed on the UI thread through BeginInvoke or
	/// Invoke.
	/// </summary>
	private sealed class MaxValueState
	{
		internal void ApplyMaximum()
		{
			this.Owner.barProgress.Properties.Maximum = this.Maximum;
		}

		public FormInstallDefaultPython Owner;

		public int Maximum;
	}

	private sealed class ProgressState
	{
		internal void ApplyProgress()
		{
			this.Owner.UpdateProgress(this.Value, this.PumpEvents);
		}

		public FormInstallDefaultPython Owner;

		public int Value;

		public int PumpEvents;
	}

	private sealed class ProgressTextState
	{
		internal void ApplyText()
		{
			this.SetText();
		}

		internal void SetText()
		{
			// Skips the update when the bar field is null.
			if (this.Owner.barProgress != null)
			{
				this.Owner.barProgress.Properties.Text = this.Text;
			}
		}

		public FormInstallDefaultPython Owner;

		public string Text;
	}

	private sealed class ProgressBarState
	{
		internal void ApplyProgressBar()
		{
			FormMain.ConfigureProgressBar(this.Owner.barProgress, this.Text, this.Maximum);
			this.Owner.SetRunning(true);
		}

		public FormInstallDefaultPython Owner;

		public string Text;

		public int Maximum;
	}
}

/*
 * Sets up a video recording of a target control. The four region boxes and video.Region are kept
 * in step, and for a map viewer target a drag editor follows the same rectangle. Record checks the
 * file, configures the video and starts it. Closing then either invalidates the layer or clears
 * the video's setup flag, depending on whether recording started. The region handlers are attached
 * only after the initial values are filled, so building the form does not invalidate the target.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using PCSWMM.Animate;

// Form of the program's own, written from its callers: the video recording setup (the recorded
// region of the target control, the file and the frame rate), and the overwrite question that
// file dialogs ask.
public class FormVideoSetup : Form
{
	/// <summary>
	/// Invalidated on close, but only after recording has started.
	/// </summary>
	private readonly INamedLayer layer;

	/// <summary>
	/// Gets its Region on every box change, and gets Configure and StartRecording when Record
	/// succeeds. Its IsSetup is cleared when the form closes without recording.
	/// </summary>
	private readonly Video video;

	/// <summary>
	/// Its client size gives the default region, and it is invalidated after each region change so
	/// it repaints with the new rectangle.
	/// </summary>
	private readonly Control target;

	private NumericUpDown numX;

	private NumericUpDown numY;

	private NumericUpDown numWidth;

	private NumericUpDown numHeight;

	private NumericUpDown numFrameRate;

	private TextBox txtFile;

	/// <summary>
	/// Set only by a successful Record click. OnFormClosed reads it to choose between invalidating
	/// the layer and clearing the video's setup flag.
	/// </summary>
	private bool started;

	// The region drawn and dragged over the map's viewer, when the viewer is recorded.
	private VideoRegionEditor regionEditor;

	internal FormVideoSetup(INamedLayer layer, Video video, Control target)
	{
		this.layer = layer;
		this.video = video;
		this.target = target;
		this.Text = "Video Setup";
		this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
		this.StartPosition = FormStartPosition.CenterScreen;
		this.ClientSize = new Size(360, 190);
		this.numX = FormVideoSetup.NewBox(80, 12);
		this.numY = FormVideoSetup.NewBox(260, 12);
		this.numWidth = FormVideoSetup.NewBox(80, 42);
		this.numHeight = FormVideoSetup.NewBox(260, 42);
		this.numFrameRate = FormVideoSetup.NewBox(80, 72);
		this.numFrameRate.Minimum = 1;
		this.numFrameRate.Maximum = 60;
		this.numFrameRate.Value = 10;
		this.txtFile = new TextBox { Location = new Point(80, 102), Width = 236 };
		Button btnBrowse = new Button { Text = "...", Location = new Point(320, 101), Width = 30 };
		btnBrowse.Click += new EventHandler(this.btnBrowse_Click);
		Button btnRecord = new Button { Text = "Record", Location = new Point(194, 156) };
		btnRecord.Click += new EventHandler(this.btnRecord_Click);
		Button btnClose = new Button { Text = "Close", Location = new Point(276, 156) };
		btnClose.Click += delegate { this.Close(); };
		this.Controls.AddRange(new Control[]
		{
			new Label { Text = "Left", Location = new Point(8, 14), AutoSize = true },
			new Label { Text = "Top", Location = new Point(190, 14), AutoSize = true },
			new Label { Text = "Width", Location = new Point(8, 44), AutoSize = true },
			new Label { Text = "Height", Location = new Point(190, 44), AutoSize = true },
			new Label { Text = "Frames/s", Location = new Point(8, 74), AutoSize = true },
			new Label { Text = "File", Location = new Point(8, 105), AutoSize = true },
			this.numX, this.numY, this.numWidth, this.numHeight, this.numFrameRate, this.txtFile, btnBrowse, btnRecord, btnClose
		});
		// An empty Region means none was chosen yet, so the whole client area is used; an 800x600
		// target gives (0, 0, 800, 600).
		Rectangle region = video.Region.IsEmpty ? new Rectangle(Point.Empty, target.ClientSize) : video.Region;
		// Runs before the ValueChanged handlers are attached, so filling the boxes here neither
		// rebuilds the region from the boxes nor invalidates the target.
		this.SetRegion(region.X, region.Y, region.Width, region.Height);
		if (target is TatukGIS.NDK.WinForms.TGIS_ViewerWnd)
		{
			// Only a viewer target gets the drag editor; for any other control the region is set
			// through the boxes alone.
			this.regionEditor = new VideoRegionEditor(this);
			this.regionEditor.SetBounds(region.X, region.Y, region.Width, region.Height);
		}
		this.txtFile.Text = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyVideos), "Animation.avi");
		this.numX.ValueChanged += new EventHandler(this.Region_ValueChanged);
		this.numY.ValueChanged += new EventHandler(this.Region_ValueChanged);
		this.numWidth.ValueChanged += new EventHandler(this.Region_ValueChanged);
		this.numHeight.ValueChanged += new EventHandler(this.Region_ValueChanged);
	}

	private static NumericUpDown NewBox(int x, int y)
	{
		return new NumericUpDown { Location = new Point(x, y), Width = 90, Maximum = 10000 };
	}

	/// <summary>Shows the name of what is recorded in the title.</summary>
	internal void SetTitle(string title)
	{
		this.Text = "Video Setup - " + title;
	}

	/// <summary>Shows the size of the region while it is dragged.</summary>
	internal void ShowRegionSize(int width, int height)
	{
		// NumericUpDown.Value throws outside Minimum..Maximum, so the size is clamped first: 12000
		// shows as 10000 and -5 shows as 0.
		this.numWidth.Value = Math.Max(this.numWidth.Minimum, Math.Min(this.numWidth.Maximum, width));
		this.numHeight.Value = Math.Max(this.numHeight.Minimum, Math.Min(this.numHeight.Maximum, height));
	}

	/// <summary>Takes the region drawn on the target.</summary>
	internal void SetRegion(int x, int y, int width, int height)
	{
		// The boxes show clamped values, while the last line stores the arguments as given. Any
		// box changes fire Region_ValueChanged first, so the plain assignment is what video.Region
		// ends with.
		this.numX.Value = Math.Max(0, Math.Min(this.numX.Maximum, x));
		this.numY.Value = Math.Max(0, Math.Min(this.numY.Maximum, y));
		this.ShowRegionSize(width, height);
		this.video.Region = new Rectangle(x, y, width, height);
	}

	private void Region_ValueChanged(object sender, EventArgs e)
	{
		// Rebuilt from all four boxes whenever any one changes. SetRegion changing four values
		// therefore runs this up to four times.
		this.video.Region = new Rectangle((int)this.numX.Value, (int)this.numY.Value, (int)this.numWidth.Value, (int)this.numHeight.Value);
		this.regionEditor?.SetBounds(this.video.Region.X, this.video.Region.Y, this.video.Region.Width, this.video.Region.Height);
		// Repaints the target so it shows the new region.
		this.target.Invalidate();
	}

	private void btnBrowse_Click(object sender, EventArgs e)
	{
		using (SaveFileDialog dialog = new SaveFileDialog())
		{
			dialog.Filter = "Video files (*.avi)|*.avi";
			// The dialog opens at the current path, and only OK replaces the text.
			dialog.FileName = this.txtFile.Text;
			if (dialog.ShowDialog(this) == DialogResult.OK)
			{
				this.txtFile.Text = dialog.FileName;
			}
		}
	}

	private void btnRecord_Click(object sender, EventArgs e)
	{
		string path = this.txtFile.Text.Trim();
		// An empty path or a zero size returns quietly and leaves the form open. The boxes'
		// minimum is 0, so "<= 0" here means exactly 0.
		if (path.Length == 0 || this.numWidth.Value <= 0 || this.numHeight.Value <= 0)
		{
			return;
		}
		// The question is asked only when the file exists. Any answer but Yes leaves the form
		// open.
		if (File.Exists(path) && MessageBox.Show(this, FormVideoSetup.FormatOverwriteQuestion(path), this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
		{
			return;
		}
		this.video.Configure(path, (int)this.numFrameRate.Value, 0);
		this.video.StartRecording();
		// Must be set before Close, because OnFormClosed runs inside Close and reads it.
		this.started = true;
		this.Close();
	}

	protected override void OnFormClosed(FormClosedEventArgs e)
	{
		if (this.regionEditor != null)
		{
			// The viewer tag is cleared whenever an editor was made, whether or not recording
			// started.
			ViewerExtensions.ClearViewerTag(this.regionEditor.ViewerWnd);
		}
		// Closing by the Close button or the title bar, without Record, marks the video as not set
		// up.
		if (!this.started)
		{
			this.video.IsSetup = false;
		}
		else
		{
			this.layer.Invalidate();
		}
		base.OnFormClosed(e);
	}

	/// <summary>The question asked before a file is overwritten.</summary>
	internal static string FormatOverwriteQuestion(string fileName)
	{
		// Two line breaks leave a blank line between the statement and the question.
		// GetOverwritePrompt and BuildOverwriteMessage return this same text.
		return string.Format("The file '{0}' already exists.\r\n\r\nDo you want to replace it?", fileName);
	}

	internal static string GetOverwritePrompt(string fileName)
	{
		return FormVideoSetup.FormatOverwriteQuestion(fileName);
	}

	internal static string BuildOverwriteMessage(string fileName)
	{
		return FormVideoSetup.FormatOverwriteQuestion(fileName);
	}
}

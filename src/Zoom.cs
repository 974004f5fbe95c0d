/*
 * A zoom bar control with a zoom-out button, a slider, zoom-in and full-extent buttons, and a
 * percentage label that the control measures and paints itself. SetRange installs the function
 * that maps zoom factors onto slider values, and SetZoomLevel updates the label, the enabled
 * buttons and the slider from a zoom factor. The buttons only move the slider, snapping to
 * multiples of stepSize within its range.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using PCSWMM.Properties;

public class Zoom : UserControl
{
  private System.Func<float, int> toTrackValue;
  private string labelMeasureText;
  private IContainer components;
  internal ClickJumpTrackBar barZoom;
  private StyledToolbar barZoomIn;
  private NCommand optionsPopupCommand;
  private StyledToolbar barZoomOut;
  private NCommand pageCommandOne;
  private NCommand pageCommandTwo;
  private NCommand pageCommandThree;
  private int stepSize = 10;

  public Zoom()
  {
    this.InitializeComponent();
    this.BackColor = NUIManager.Palette.Control;
    // The label's width is measured from this initial designer text, so it keeps that width when
    // the text later changes.
    this.labelMeasureText = this.optionsPopupCommand.Properties.Text;
    this.optionsPopupCommand.Enabled = false;
    this.optionsPopupCommand.OwnMeasure = true;
    this.optionsPopupCommand.OwnPaint = true;
    this.optionsPopupCommand.Measure += new MeasureCommandEventHandler(this.optionsPopupCommand_Measure);
    this.optionsPopupCommand.Paint += new DrawCommandEventHandler(this.optionsPopupCommand_Paint);
    this.pageCommandThree.Click += new CommandEventHandler(this.pageCommandThree_Click);
    this.pageCommandTwo.Click += new CommandEventHandler(this.pageCommandTwo_Click);
    this.pageCommandOne.Click += new CommandEventHandler(this.pageCommandOne_Click);
  }

  private void optionsPopupCommand_Measure(object sender, MeasureCommandEventArgs e)
  {
    SizeF sizeF = e.Graphics.MeasureString(this.labelMeasureText, this.barZoomIn.Font);
    e.Handled = true;
    // Width is the text width plus the layout margin and gap; the height proposed by the toolbar
    // is kept.
    e.Size = new Size((int) sizeF.Width + LayoutHelpers.FormMargin + LayoutHelpers.ControlGap, e.Size.Height);
  }

  private void optionsPopupCommand_Paint(object sender, DrawCommandEventArgs e)
  {
    Graphics graphics = e.Graphics;
    Rectangle bounds = this.optionsPopupCommand.VisualState.Bounds;
    SolidBrush solidBrush = new SolidBrush(NUIManager.Palette.WindowText);
    StringFormat format = new StringFormat()
    {
      LineAlignment = StringAlignment.Center,
      Alignment = StringAlignment.Center
    };
    // Centres the current percentage text in the command's bounds, using the palette's window text
    // colour.
    graphics.DrawString(this.optionsPopupCommand.Properties.Text, this.barZoomIn.Font, (Brush) solidBrush, (RectangleF) bounds, format);
    solidBrush.Dispose();
    e.Handled = true;
  }

  /// <summary>Sets the zoom min/max.</summary>
  /// <param name="maximum">The maximum zoom</param>
  /// <param name="minimum">The minimum zoom</param>
  /// <param name="toTrackValue">The function that maps a zoom to a slider value</param>
  public void SetRange(float maximum, float minimum, System.Func<float, int> toTrackValue)
  {
    this.toTrackValue = toTrackValue;
    this.barZoom.TrackBarElement.Maximum = toTrackValue(maximum);
    this.barZoom.TrackBarElement.Minimum = toTrackValue(minimum);
  }

  /// <summary>Sets the zoom value.</summary>
  /// <param name="zoom">The zoom factor</param>
  public void SetZoomLevel(float zoom)
  {
    this.optionsPopupCommand.Properties.Text = this.FormatPercent(zoom);
    this.pageCommandTwo.Enabled = this.barZoom.TrackBarElement.Value < this.barZoom.TrackBarElement.Maximum;
    this.pageCommandOne.Enabled = this.barZoom.TrackBarElement.Value > this.barZoom.TrackBarElement.Minimum;
    // Before SetRange has been called, only the label and button states change.
    if (this.toTrackValue == null)
      return;
    int currentValue = this.toTrackValue(zoom);
    // Assigns the value only when it differs, so an unchanged zoom does not move the slider.
    if (this.barZoom.TrackBarElement.Value == currentValue)
      return;
    this.barZoom.TrackBarElement.Value = currentValue;
  }

  /// <summary>
  /// For example, 1.5 becomes "150.0%".
  /// </summary>
  private string FormatPercent(float zoom) => string.Format("{0:0.0}%", (object) (zoom * 100f));

  protected override void Dispose(bool disposing)
  {
    if (disposing && this.components != null)
      this.components.Dispose();
    base.Dispose(disposing);
  }

  private void InitializeComponent()
  {
    this.barZoomOut = new StyledToolbar();
    this.pageCommandOne = new NCommand();
    this.barZoomIn = new StyledToolbar();
    this.pageCommandTwo = new NCommand();
    this.optionsPopupCommand = new NCommand();
    this.barZoom = new ClickJumpTrackBar();
    this.pageCommandThree = new NCommand();
    this.barZoom.BeginInit();
    this.SuspendLayout();
    this.barZoomOut.BackgroundType = BackgroundType.Style;
    this.barZoomOut.Commands.AddRange(new NCommand[1]
    {
      this.pageCommandOne
    });
    this.barZoomOut.DefaultCommandStyle = CommandStyle.TextOnly;
    this.barZoomOut.HasGripper = false;
    this.barZoomOut.Location = new Point(2, 5);
    this.barZoomOut.Name = "barZoomOut";
    this.barZoomOut.Size = new Size(26, 26);
    this.barZoomOut.Text = "tToolbar1";
    this.pageCommandOne.Properties.ImageInfo.Image = (Image) Resources._16_Zoom_previous;
    this.pageCommandOne.Properties.Style = CommandStyle.ImageOnly;
    this.barZoomIn.BackgroundType = BackgroundType.Style;
    this.barZoomIn.Commands.AddRange(new NCommand[3]
    {
      this.pageCommandTwo,
      this.pageCommandThree,
      this.optionsPopupCommand
    });
    this.barZoomIn.DefaultCommandStyle = CommandStyle.ImageAndText;
    this.barZoomIn.HasGripper = false;
    this.barZoomIn.Location = new Point(315, 5);
    this.barZoomIn.Name = "barZoomIn";
    this.barZoomIn.Size = new Size(106, 26);
    this.barZoomIn.Text = "tToolbar1";
    this.pageCommandTwo.Properties.ImageInfo.Image = (Image) Resources._16_Zoom_next;
    this.pageCommandTwo.Properties.Style = CommandStyle.ImageOnly;
    this.optionsPopupCommand.Properties.Style = CommandStyle.TextOnly;
    this.optionsPopupCommand.Properties.Text = "2000.0%";
    this.barZoom.Location = new Point(31, 3);
    this.barZoom.Name = "barZoom";
    this.barZoom.Size = new Size(283, 33);
    this.barZoom.TabIndex = 0;
    this.barZoom.TrackBarElement.Maximum = 100;
    this.barZoom.TrackBarElement.TickInfo = new NTickInfo(3, 1, TickStyle.None);
    this.pageCommandThree.Properties.ImageInfo.Image = (Image) Resources._16_fullExtent;
    this.AutoScaleDimensions = new SizeF(6f, 13f);
    this.AutoScaleMode = AutoScaleMode.Font;
    this.Controls.Add((Control) this.barZoomIn);
    this.Controls.Add((Control) this.barZoomOut);
    this.Controls.Add((Control) this.barZoom);
    this.Name = nameof (Zoom);
    this.Size = new Size(428, 40);
    this.barZoom.EndInit();
    this.ResumeLayout(false);
    this.PerformLayout();
  }

  private void pageCommandThree_Click(object sender, CommandEventArgs e)
  {
    // Jumps to slider value 100, or to the minimum if that is higher.
    this.barZoom.TrackBarElement.Value = System.Math.Max(100, this.barZoom.TrackBarElement.Minimum);
  }

  private void pageCommandTwo_Click(object sender, CommandEventArgs e)
  {
    // Rounds up to the next multiple of stepSize, capped at the maximum: 23 goes to 30, and 30
    // goes to 40.
    this.barZoom.TrackBarElement.Value = System.Math.Min((this.barZoom.TrackBarElement.Value + this.stepSize) / this.stepSize * this.stepSize, this.barZoom.TrackBarElement.Maximum);
  }

  /// <summary>
  /// Rounds down to the previous multiple of stepSize, kept at or above the minimum: 23 goes to 20,
  /// and 30 goes to 20.
  /// </summary>
  private void pageCommandOne_Click(object sender, CommandEventArgs e) => this.barZoom.TrackBarElement.Value = System.Math.Max((this.barZoom.TrackBarElement.Value - 1) / this.stepSize * this.stepSize, this.barZoom.TrackBarElement.Minimum);
}

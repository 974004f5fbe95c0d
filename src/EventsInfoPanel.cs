using Nevron.UI.WinForm.Controls;
using System;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// The class implements NWaitingBar's derivative.
/// </summary>
internal class EventsInfoPanel : NWaitingBar
{
  private IStateful currentTask;
  private Control anchorControl;
  private string message;
  private TextFormatFlags textFlags;
  private Rectangle messageRect;

  internal IStateful CurrentTask
  {
    get => currentTask;
    set => currentTask = value;
  }

  internal Control AnchorControl
  {
    get => anchorControl;
    set
    {
      anchorControl = value;
      if (anchorControl == null)
        return;
      anchorControl.SizeChanged += new EventHandler(AnchorControl_SizeChanged);
    }
  }

  /// <summary>
  /// The construction method.
  /// </summary>
  internal EventsInfoPanel()
  {
    InitializeFormat();
  }

  internal static EventsInfoPanel Create(System.Windows.Forms.Control parent)
  {
    EventsInfoPanel progressWheel = new EventsInfoPanel();
    parent?.Controls.Add(progressWheel);
    progressWheel.Visible = false;
    NUIManager.ApplyPalette(progressWheel);
    return progressWheel;
  }

  private void InitializeFormat()
  {
    StringFormat format = new StringFormat(StringFormat.GenericDefault);
    format.LineAlignment = StringAlignment.Center;
    format.Alignment = StringAlignment.Center;
    // Text is centred both horizontally and vertically.
    textFlags = ButtonThemeRenderer.ToTextFormatFlags(format);
  }

  internal void SetMessage()
  {
    message = Localizer2.GetLocalizedString("32");
    UpdateMessageRect();
  }

  private void UpdateMessageRect()
  {
    // Text width plus 12 px, right-aligned with a 1 px inset. For example, 80 px of text on a 300
    // x 24 bar gives (207, 1, 92, 22).
    int num = AppHelpers.MeasureTextWidth(message, Font) + 12;
    messageRect = new Rectangle(Width - num - 1, 1, num, Height - 2);
  }

  /// <summary>
  /// Drops the task without calling Start on it; CancelTask calls Start first.
  /// </summary>
  internal new void Hide()
  {
    EndWait();
    Visible = false;
    CurrentTask = null;
  }

  /// <summary>
  /// The previous task gets Start and the new one gets Stop. In SeriesEventLoader, Start cancels
  /// and Stop begins loading. A null task only hides the bar.
  /// </summary>
  internal void Start(IStateful task)
  {
    if (CurrentTask != null)
      CurrentTask.Start();
    CurrentTask = task;
    if (task != null)
    {
      BringToFront();
      Visible = true;
      BeginWait();
      task.Stop();
    }
    else
    {
      EndWait();
      Visible = false;
    }
  }

  private void CancelTask(object sender, EventArgs e)
  {
    CurrentTask?.Start();
    Hide();
  }

  protected override void OnSizeChanged(EventArgs e)
  {
    base.OnSizeChanged(e);
    UpdateMessageRect();
  }

  protected override void OnPaint(PaintEventArgs e)
  {
    base.OnPaint(e);
    DrawMessage(e.Graphics);
  }

  private void DrawMessage(Graphics graphics)
  {
    // The highlight follows the mouse position at paint time, so it changes only when the control
    // repaints.
    Point client = PointToClient(Control.MousePosition);
    if (messageRect.Contains(client))
      DrawHighlight(graphics);
    TextRenderer.DrawText(graphics, message, Font, messageRect, NUIManager.Palette.ControlText, textFlags);
  }

  private void DrawHighlight(Graphics graphics)
  {
    Color colorTo = NUIManager.Palette.HighlightLight;
    Color colorFrom = NUIManager.Palette.HighlightDark;
    NUIRenderer.Fill(graphics, messageRect, 90f, colorFrom, colorTo, Palette.BlendStyle, RoundingStyle.All);
  }

  protected override void OnMouseClick(MouseEventArgs e)
  {
    base.OnMouseClick(e);
    if (!messageRect.Contains(e.Location))
      return;
    CancelTask(this, e);
  }

  private void AnchorControl_SizeChanged(object sender, EventArgs e)
  {
    int width = anchorControl.Width;
    // Two thirds of the anchor's width, centred: an anchor 600 wide gives width 400 at X + 100.
    // Vertical centring uses the current Height.
    Width = width * 2 / 3;
    Location = new Point(anchorControl.Location.X + width / 6, anchorControl.Location.Y + (anchorControl.Height - Height) / 2);
  }
}

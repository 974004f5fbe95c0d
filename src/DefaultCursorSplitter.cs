/*
 * Splitter that keeps the default arrow cursor over itself; none of its mouse overrides calls the
 * base handler, so the Splitter's own mouse handling and the matching events never run.
 */
using System;
using System.Windows.Forms;

internal class DefaultCursorSplitter : Splitter
{
  /// <summary>
  /// MinSize sets the smallest size, 150 pixels, that the splitter lets the control it resizes
  /// shrink to.
  /// </summary>
  public DefaultCursorSplitter() => this.MinSize = 150;

  protected override void OnMouseMove(MouseEventArgs e) => Cursor.Current = Cursors.Default;

  protected override void OnMouseEnter(EventArgs e) => Cursor.Current = Cursors.Default;

  protected override void OnMouseDown(MouseEventArgs e) => Cursor.Current = Cursors.Default;

  protected override void OnMouseHover(EventArgs e) => Cursor.Current = Cursors.Default;

  /// <summary>
  /// Left empty so mouse-up also skips the base handler.
  /// </summary>
  protected override void OnMouseUp(MouseEventArgs e)
  {
  }
}

using System.Drawing;

namespace PCSWMM.Animate
{
  /// <summary>
  /// Preparing a recording and recording one painted frame.
  /// </summary>
  internal partial class Video
  {
    /// <summary>
    /// Readies a new recording: frames left from an earlier one are dropped, and in skip mode the
    /// frame stepping starts again from the first capture.
    /// </summary>
    internal void Initialize()
    {
      DeleteFrameFiles();
      framePaths.Clear();
      if (skipFrames)
      {
        frameCounter = 0;
        nextFrameThreshold = 0.0;
      }
    }

    /// <summary>
    /// Draws the region marks on graphics and then captures the region as the next frame.
    /// </summary>
    internal void RecordFrame(Graphics graphics)
    {
      DrawRegionFrame(graphics);
      CaptureFrame();
    }
  }
}

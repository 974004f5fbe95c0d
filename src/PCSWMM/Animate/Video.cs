/*
 * Records part of a control's screen as a video. StartRecording starts a blinking outline around
 * the region, and each CaptureFrame call copies the region's pixels into a temporary PNG.
 * CreateVideo stamps a logo on every frame, encodes them, deletes the temporary files and offers
 * to open the result. Configure sets the file, compressor and frame-rate policy that CaptureFrame
 * and CreateVideo read, so it belongs before capturing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;

namespace PCSWMM.Animate
{
  internal partial class Video
  {

    #region FIELDS

    private System.Windows.Forms.Control targetControl;

    /// <summary>
    /// Temporary PNG paths in capture order; CreateVideo encodes them in this order and then
    /// deletes the files.
    /// </summary>
    private List<string> framePaths;

    private int frameRate;

    /// <summary>
    /// Capture area in the target control's client coordinates; an empty region makes CaptureFrame
    /// do nothing.
    /// </summary>
    private Rectangle region;

    private string fileName;

    private bool isSetup;

    private int compressor;

    private bool isRecording;

    private Timer playTimer;

    private bool showRegion;

    private bool skipFrames;

    /// <summary>
    /// Counts capture calls while skipping frames, but holds the repeat count 2 while repeating
    /// frames.
    /// </summary>
    private int frameCounter;

    private double frameStep;

    private double nextFrameThreshold;

    private bool repeatFrames;

    #endregion



    #region PROPERTIES

    internal Rectangle Bounds => targetControl.Bounds;

    internal Rectangle Region
    {
      get { return region; }
      set { region = value; }
    }

    internal bool IsSetup
    {
      get { return isSetup; }
      set { isSetup = value; }
    }

    internal int Compressor => compressor;

    public bool IsRecording => isRecording;

    internal bool ShowRegion => showRegion;

    #endregion



    internal Video()
    {
      IsSetup = false;
      framePaths = new List<string>();

      // setup a timer for showing the selected area
      playTimer = new Timer();
      playTimer.Tick += PlayTimer_Tick;
    }

    #region METHODS

    internal void SetTarget(System.Windows.Forms.Control control)
    {
      targetControl = control;
      framePaths.Clear();
      targetControl.Refresh();
    }

    internal void StartRecording()
    {
      isRecording = true;
      showRegion = true;
      playTimer.Interval = 300;
      playTimer.Start();
    }

    /// <summary>
    /// Alternates the outline: shown for 300 ms, hidden for 600 ms.
    /// </summary>
    private void PlayTimer_Tick(object sender, EventArgs e)
    {
      showRegion = !showRegion;
      if (showRegion)
      {
        playTimer.Interval = 300;
      }
      else
      {
        playTimer.Interval = 600;
      }
    }

    /// <summary>
    /// Adding both rectangles to one path under the default alternate fill mode leaves the inner
    /// rectangle unfilled, so only the surrounding ring is shaded. Nothing is drawn when inner is
    /// empty.
    /// </summary>
    private void ShadeOutside(Graphics graphics, Rectangle outer, Rectangle inner)
    {
      Color color = Color.Gray;
      color = Color.FromArgb(88, color.R, color.G, color.B);
      SolidBrush solidBrush = new SolidBrush(color);
      if (inner.IsEmpty)
      {
        return;
      }
      GraphicsPath graphicsPath = new GraphicsPath();
      graphicsPath.AddRectangle(inner);
      graphicsPath.AddRectangle(outer);
      graphics.FillPath(solidBrush, graphicsPath);
    }

    /// <summary>
    /// Four 20-pixel L-shaped corner marks are drawn 4 pixels outside region, and only while
    /// showRegion is set. Because the marks and the shading both lie outside region, captured
    /// pixels contain neither.
    /// </summary>
    internal void DrawRegionFrame(Graphics graphics)
    {
      int thickness = 4;
      int cornerLength = 20;
      Point[] corner = new Point[3];
      Rectangle controlBounds = new Rectangle(0, 0, targetControl.Width, targetControl.Height);
      ShadeOutside(graphics, controlBounds, region);
      if (showRegion)
      {
        Pen pen = new Pen(Color.FromArgb(144, 238, 144), thickness);
        corner[0] = new Point(region.X - thickness, region.Y + cornerLength);
        corner[1] = new Point(region.X - thickness, region.Y - thickness);
        corner[2] = new Point(region.X + cornerLength, region.Y - thickness);
        graphics.DrawLines(pen, corner);
        corner[0] = new Point(region.Right - cornerLength, region.Y - thickness);
        corner[1] = new Point(region.Right + thickness, region.Y - thickness);
        corner[2] = new Point(region.Right + thickness, region.Y + cornerLength);
        graphics.DrawLines(pen, corner);
        corner[0] = new Point(region.Right + thickness, region.Bottom - cornerLength);
        corner[1] = new Point(region.Right + thickness, region.Bottom + thickness);
        corner[2] = new Point(region.Right - cornerLength, region.Bottom + thickness);
        graphics.DrawLines(pen, corner);
        corner[0] = new Point(region.X - thickness, region.Bottom - cornerLength);
        corner[1] = new Point(region.X - thickness, region.Bottom + thickness);
        corner[2] = new Point(region.X + cornerLength, region.Bottom + thickness);
        graphics.DrawLines(pen, corner);
        pen.Dispose();
      }
    }

    /// <summary>
    /// When skipping, a call captures only once the counter reaches the threshold, which then rises
    /// by frameStep. With frameStep 1.5, calls 4, 7 and 10 are dropped, so two of every three calls
    /// are kept.
    /// </summary>
    internal void CaptureFrame()
    {
      if (skipFrames)
      {
        frameCounter++;
        if (frameCounter < nextFrameThreshold)
        {
          return;
        }
        nextFrameThreshold += frameStep;
      }
      if (targetControl != null && !region.IsEmpty)
      {
        Bitmap bitmap = GrabImage(targetControl, region);
        if (bitmap == null)
        {
          return;
        }
        // Each frame is saved to a new temporary file as PNG, and a collection is forced after
        // every capture.
        string tempFileName = Path.GetTempFileName();
        bitmap.Save(tempFileName, System.Drawing.Imaging.ImageFormat.Png);
        framePaths.Add(tempFileName);
        bitmap.Dispose();
        GC.Collect();
      }
    }

    /// <summary>
    /// Copies the on-screen pixels currently painted in the control's device context at bounds into
    /// a new bitmap. Both device contexts are released before their Graphics objects are disposed.
    /// </summary>
    private Bitmap GrabImage(System.Windows.Forms.Control control, Rectangle bounds)
    {
      Bitmap bitmap;
      using (Graphics source = control.CreateGraphics())
      {
        bitmap = new Bitmap(bounds.Width, bounds.Height, source);
        using (Graphics target = Graphics.FromImage(bitmap))
        {
          nint sourceHdc = source.GetHdc();
          nint targetHdc = target.GetHdc();
          int rasterOp = 13369376;
          NativeMethods.BitBlt(targetHdc, 0, 0, bounds.Width, bounds.Height, sourceHdc, bounds.X, bounds.Y, rasterOp);
          source.ReleaseHdc(sourceHdc);
          target.ReleaseHdc(targetHdc);
        }
      }

      return bitmap;
    }

    /// <summary>
    /// Stops recording and the outline timer first. Fewer than two frames produce no video, but the
    /// finally block still deletes the temporary files.
    /// </summary>
    internal void CreateVideo()
    {
      VideoEncoder encoder = null;
      FormMain formMain = AppContext.MainForm;
      System.Drawing.Image image;
      Rectangle logoSource;
      Rectangle logoTarget;
      bool videoCreated = false;
      try
      {
        isRecording = false;
        playTimer.Enabled = false;
        if (framePaths.Count <= 1)
        {
          return;
        }

        AppHelpers.ShowWaitCursor();
        formMain.SetProgressBar(Localizer2.GetLocalizedString("2382"), framePaths.Count);
        if (!string.IsNullOrEmpty(framePaths[0]) && File.Exists(framePaths[0]))
        {
          Bitmap frame = (Bitmap)System.Drawing.Image.FromFile(framePaths[0]);
          image = PCSWMM.Properties.Resources.zenmevan;
          logoSource = new Rectangle(0, 0, image.Width, image.Height);
          // The logo sits 8 pixels from the bottom-right corner. If its top-left falls under 10 on
          // either axis, no video is written. Example: a 640 by 480 frame with a 100 by 40 logo
          // puts the logo at (532, 432).
          logoTarget = new Rectangle(frame.Width - 8 - image.Width, frame.Height - 8 - image.Height, image.Width, image.Height);
          if (logoTarget.X >= 10 && logoTarget.Y >= 10)
          {
            Graphics.FromImage(frame).DrawImage(image, logoTarget, logoSource, GraphicsUnit.Pixel);
            if (frameRate > 30)
            {
              frameRate = 30;
            }
            if (frameRate < 1)
            {
              frameRate = 1;
            }
            encoder = new VideoEncoder(fileName, frameRate, compressor);
            encoder.AddFrame(frame);
            // With repeatFrames, each frame is written frameCounter more times, so after Configure
            // with under 3 fps every capture appears three times at 3 fps.
            if (repeatFrames)
            {
              for (int i = 0; i < frameCounter; i++)
              {
                encoder.WriteFrame(frame, false);
              }
            }
            frame.Dispose();
            frame = null;
            for (int j = 1; j < framePaths.Count; j++)
            {
              formMain.Step(j);
              frame = (Bitmap)System.Drawing.Image.FromFile(framePaths[j]);
              Graphics.FromImage(frame).DrawImage(image, logoTarget, logoSource, GraphicsUnit.Pixel);
              encoder.WriteFrame(frame, true);
              if (repeatFrames)
              {
                for (int k = 0; k < frameCounter; k++)
                {
                  encoder.WriteFrame(frame, false);
                }
              }
              frame.Dispose();
              frame = null;
            }
            encoder.Close();
            encoder = null;
            // The completed dialog appears only if the output file exists after the encoder
            // closes.
            videoCreated = File.Exists(fileName);
            return;
          }
          return;
        }
        return;
      }
      catch (Exception ex)
      {
        AppHelpers.ShowErrorDialog(ex, null);
        return;
      }
      finally
      {
        // Runs on success, early return or error. It deletes the temporary files, resets the list,
        // cursor and progress bar, closes an encoder left open by an exception, and clears the tag
        // of a TatukGIS viewer target.
        DeleteFrameFiles();
        framePaths.Clear();
        AppHelpers.ResetCursor();
        formMain.CloseBar();
        if (encoder != null)
        {
          encoder.Close();
        }
        TatukGIS.NDK.WinForms.TGIS_ViewerWnd tGIS_ViewerWnd = targetControl as TatukGIS.NDK.WinForms.TGIS_ViewerWnd;
        if (tGIS_ViewerWnd != null)
        {
          ViewerExtensions.ClearViewerTag(tGIS_ViewerWnd);
        }
        if (videoCreated)
        {
          this.ShowCompletedDialog();
        }
      }
    }

    /// <summary>
    /// Button 0 opens the video and button 1 opens its folder; Cancel does nothing. The detail line
    /// shows the file name and size.
    /// </summary>
    private void ShowCompletedDialog()
    {
      int openFolderOption = 1;
      TaskDialog dialog = new TaskDialog(null);
      dialog.AddButtonWithDetail(0, PCSWMM.Properties.Resources.video48, Localizer2.GetLocalizedString("2383"), Localizer2.GetLocalizedString("2384"));
      dialog.AddButtonWithDetail(1, PCSWMM.Properties.Resources.OpenProject, Localizer2.GetLocalizedString("2385"), Localizer2.GetLocalizedString("2386"));
      dialog.ConfigureDialogWithDetails(Localizer2.GetLocalizedString("2103"), Localizer2.GetLocalizedString("2387"), string.Format("{0} ({1})", Path.GetFileName(fileName), ProjectInfo.GetFileSizeText(fileName)), TaskDialogButtons.Cancel, 0);
      int choice = dialog.ShowDialog();
      if (choice == 0)
      {
        AppHelpers.OpenFileInBackground(fileName);
        return;
      }
      if (choice == openFolderOption)
      {
        AppHelpers.OpenInExplorer(fileName);
      }
    }

    private void DeleteFrameFiles()
    {
      for (int i = 0; i < framePaths.Count; i++)
      {
        try
        {
          File.Delete(framePaths[i]);
        }
        catch
        {
        }
      }
    }

    /// <summary>
    /// Above 30 fps, output is 30 fps and captures are thinned with frameStep = requested / 30, so
    /// 60 keeps every other one. Below 3 fps, output is 3 fps and each capture is written three
    /// times. Otherwise the requested rate is used as given.
    /// </summary>
    internal void Configure(string path, int framesPerSecond, int compressorId)
    {
      compressor = compressorId;
      fileName = path;
      if (framesPerSecond > 30)
      {
        frameRate = 30;
        repeatFrames = false;
        skipFrames = true;
        frameStep = (double)framesPerSecond / 30.0;
        nextFrameThreshold = 0.0;
        frameCounter = 0;
        return;
      }
      if (framesPerSecond < 3)
      {
        frameRate = 3;
        skipFrames = false;
        repeatFrames = true;
        frameCounter = 2;
        return;
      }
      repeatFrames = false;
      skipFrames = false;
      frameRate = framesPerSecond;
    }

    /// <summary>
    /// Creates a region editor linked to this clip and sets its bounds to the current Region.
    /// </summary>
    internal void ShowSelectionOverlay()
    {
      VideoRegionEditor regionEditor = new VideoRegionEditor(null)
      {
        VideoClip = this
      };
      regionEditor.SetBounds(Region.X, Region.Y, Region.Width, Region.Height);
    }

    #endregion
  }
}

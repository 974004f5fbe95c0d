using System;
using Nevron.GraphicsCore;

public class ClickJumpTrackBar : Nevron.UI.WinForm.Controls.NTrackBar {
    public bool ClickToJump;

    public ClickJumpTrackBar() {
    }

    /// <summary>
    /// The thumb size is scaled once the control loads, so it follows display scaling.
    /// </summary>
    protected override void OnLoad(System.EventArgs eventArgs_0) {
        base.OnLoad(eventArgs_0);
        int nwidth_ = AppHelpers.ScaleHorizontal(base.TrackBarElement.ThumbSize.Width);
        int nheight_ = AppHelpers.ScaleVertical(base.TrackBarElement.ThumbSize.Height);
        base.TrackBarElement.ThumbSize = new NSize((float)nwidth_, (float)nheight_);
    }

    protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs mouseEventArgs_0) {
        // The jump applies only to left-to-right orientation; a press on the thumb still starts a
        // normal drag.
        if (ClickToJump && base.TrackBarElement.Orientation == Nevron.UI.LayoutOrientation.LeftToRight) {
            Nevron.GraphicsCore.NRectangle bounds = base.TrackBarElement.Thumb.Bounds;
            if (bounds.Contains(mouseEventArgs_0.X, mouseEventArgs_0.Y)) {
                base.OnMouseDown(mouseEventArgs_0);
                return;
            }
            int num = base.TrackBarElement.Minimum;
            int num2 = base.TrackBarElement.Maximum;
            Nevron.GraphicsCore.NRectangle shaftBounds = base.TrackBarElement.GetShaftBounds();
            int num3;
            if (mouseEventArgs_0.X <= shaftBounds.X) {
                num3 = num;
            } else if (mouseEventArgs_0.X >= shaftBounds.Right) {
                num3 = num2;
            } else {
                // Pixels per value step; the click's offset along the shaft maps linearly to a
                // value. Example: a 100-pixel shaft with range 0..10 gives 10 px per step, so x =
                // shaft.X + 47 gives 5. When Minimum equals Maximum this divides by zero, and the
                // result is infinity rather than an exception.
                double num4 = (double)(shaftBounds.Width) * 1.0 / (double)(num2 - num);
                num3 = (int)Math.Round((double)(mouseEventArgs_0.X - shaftBounds.X) / num4 + num);
            }
            base.TrackBarElement.Value = num3;
            return;
        }
        base.OnMouseDown(mouseEventArgs_0);
    }
}

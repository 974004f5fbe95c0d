/*
 * A Nevron track bar that can jump the thumb straight to a clicked spot on a left-to-right shaft
 * when ClickToJump is set. It also rescales the thumb size once, when the control loads.
 */
using System;
using Nevron.GraphicsCore;

public class ClickJumpTrackBar : Nevron.UI.WinForm.Controls.NTrackBar {
    public bool ClickToJump;

    public ClickJumpTrackBar() {
    }

    protected override void OnLoad(System.EventArgs e) {
        base.OnLoad(e);
        // Both thumb dimensions are passed through the AppHelpers scaling helpers before they are
        // written back as the thumb size.
        int thumbWidth = AppHelpers.ScaleHorizontal(base.TrackBarElement.ThumbSize.Width);
        int thumbHeight = AppHelpers.ScaleVertical(base.TrackBarElement.ThumbSize.Height);
        base.TrackBarElement.ThumbSize = new NSize((float)thumbWidth, (float)thumbHeight);
    }

    protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e) {
        if (ClickToJump && base.TrackBarElement.Orientation == Nevron.UI.LayoutOrientation.LeftToRight) {
            Nevron.GraphicsCore.NRectangle bounds = base.TrackBarElement.Thumb.Bounds;
            // A press on the thumb itself goes to the base handler, so dragging the thumb still
            // works.
            if (bounds.Contains(e.X, e.Y)) {
                base.OnMouseDown(e);
                return;
            }
            int minimum = base.TrackBarElement.Minimum;
            int maximum = base.TrackBarElement.Maximum;
            Nevron.GraphicsCore.NRectangle shaftBounds = base.TrackBarElement.GetShaftBounds();
            int newValue;
            // Clicks before the shaft start or past its end are clamped to Minimum and Maximum.
            if (e.X <= shaftBounds.X) {
                newValue = minimum;
            } else if (e.X >= shaftBounds.Right) {
                newValue = maximum;
            } else {
                // For example, with a shaft at X=10 that is 200 wide and a range of 0–100,
                // pixelsPerStep is 2. A click at X=110 gives 100/2+0 = 50.
                double pixelsPerStep = (double)(shaftBounds.Width) * 1.0 / (double)(maximum - minimum);
                newValue = (int)Math.Round((double)(e.X - shaftBounds.X) / pixelsPerStep + minimum);
            }
            base.TrackBarElement.Value = newValue;
            return;
        }
        base.OnMouseDown(e);
    }
}

/*
 * Holds the geometry of one tab drag: the source and target rectangles, where the drag started,
 * where the pointer grabbed the tab, and where a floating window should sit, plus an export
 * format. Each value has a plain get/set pair with no checks.
 */
using System.Drawing;

namespace PCSWMM
{
    public partial class DragInfo
    {
        public DragInfo()
        {

        }



        public Rectangle GetSourceBounds()
        {
            return this.sourceBounds;
        }

        public void SetSourceBounds(Rectangle value)
        {
            this.sourceBounds = value;
        }

        public Point GetGrabOffset()
        {
            return this.grabOffset;
        }

        public void SetGrabOffset(Point value)
        {
            this.grabOffset = value;
        }

        public Point GetStartPoint()
        {
            return this.startPoint;
        }

        public void SetStartPoint(Point value)
        {
            this.startPoint = value;
        }

        public Rectangle GetTargetBounds()
        {
            return this.targetBounds;
        }

        public void SetTargetBounds(Rectangle value)
        {
            this.targetBounds = value;
        }

        public Rectangle GetFloatingBounds()
        {
            return this.floatingBounds;
        }

        public void SetFloatingBounds(Rectangle value)
        {
            this.floatingBounds = value;
        }

        public ExportFormat GetFormat()
        {
            return this.format;
        }

        public void SetFormat(ExportFormat value)
        {
            this.format = value;
        }

        private Rectangle sourceBounds;

        /// <summary>
        /// ShowForItem subtracts this from the mouse position to place a new floating window, so
        /// the pointer keeps the same offset into the window as it had into the grabbed tab.
        /// </summary>
        private Point grabOffset;

        private Point startPoint;

        private Rectangle targetBounds;

        /// <summary>
        /// Only the location is read by FormFloating. A (0,0) location counts as unset and makes
        /// ShowForItem fall back to the grab offset.
        /// </summary>
        private Rectangle floatingBounds;

        private ExportFormat format;
    }
}

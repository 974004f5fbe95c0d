/*
 * Every method here forwards to one of five accessor groups: GetSourceBounds, GetGrabOffset and
 * SetGrabOffset, GetStartPoint, GetFloatingBounds and SetFloatingBounds, and GetFormat and
 * SetFormat. Names that differ only in wording reach one value, so a rectangle stored by
 * SetWindowBounds, SetImageBounds or SetScreenBounds is what GetWindowBounds, GetImageBounds and
 * GetDragBounds all return.
 */
using System.Drawing;

namespace PCSWMM
{
    /// <summary>
    /// Other names under which callers read and set the drag geometry.
    /// </summary>
    public partial class DragInfo
    {
        public Rectangle GetTabBounds() => GetSourceBounds();

        public Rectangle GetItemBounds() => GetSourceBounds();

        public Point GetOffset() => GetGrabOffset();

        public Point GetDragOffset() => GetGrabOffset();

        public void SetOffset(Point value) => SetGrabOffset(value);

        /// <summary>
        /// GetMouseDownPoint has no setter among these names.
        /// </summary>
        public Point GetMouseDownPoint() => GetStartPoint();

        public Rectangle GetWindowBounds() => GetFloatingBounds();

        public void SetWindowBounds(Rectangle value) => SetFloatingBounds(value);

        public Rectangle GetImageBounds() => GetFloatingBounds();

        public void SetImageBounds(Rectangle value) => SetFloatingBounds(value);

        public void SetScreenBounds(Rectangle value) => SetFloatingBounds(value);

        public Rectangle GetDragBounds() => GetFloatingBounds();

        public ExportFormat GetState() => GetFormat();

        public ExportFormat GetMode() => GetFormat();

        public void SetState(ExportFormat value) => SetFormat(value);
    }
}

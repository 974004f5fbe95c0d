using System.Drawing;

namespace PCSWMM
{
    /// <summary>
    /// Other names under which callers read and set the drag geometry.
    /// </summary>
    public partial class DragInfo
    {
        public Rectangle method_0() => GetSourceBounds();

        public void method_1(Rectangle value) => SetSourceBounds(value);

        public Rectangle GetTabBounds() => GetSourceBounds();

        public Rectangle GetItemBounds() => GetSourceBounds();

        public Point method_2() => GetGrabOffset();

        public void method_3(Point value) => SetGrabOffset(value);

        public Point GetOffset() => GetGrabOffset();

        public Point GetDragOffset() => GetGrabOffset();

        public void SetOffset(Point value) => SetGrabOffset(value);

        public Point method_4() => GetStartPoint();

        public void method_5(Point value) => SetStartPoint(value);

        public Point GetMouseDownPoint() => GetStartPoint();

        public Rectangle method_6() => GetTargetBounds();

        public void method_7(Rectangle value) => SetTargetBounds(value);

        public Rectangle method_8() => GetFloatingBounds();

        public void method_9(Rectangle value) => SetFloatingBounds(value);

        public Rectangle GetWindowBounds() => GetFloatingBounds();

        public void SetWindowBounds(Rectangle value) => SetFloatingBounds(value);

        public Rectangle GetImageBounds() => GetFloatingBounds();

        public void SetImageBounds(Rectangle value) => SetFloatingBounds(value);

        public void SetScreenBounds(Rectangle value) => SetFloatingBounds(value);

        public Rectangle GetDragBounds() => GetFloatingBounds();

        public ExportFormat method_10() => GetFormat();

        public void method_11(ExportFormat value) => SetFormat(value);

        public ExportFormat GetState() => GetFormat();

        public ExportFormat GetMode() => GetFormat();

        public void SetState(ExportFormat value) => SetFormat(value);
    }
}

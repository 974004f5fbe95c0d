/*
 * Contract for an item that handles mouse events and exposes its drag state, size, info and
 * handler; HandleMouseEvent and TryBeginDrag report results as bool.
 */
using System.Drawing;
using System.Windows.Forms;
using PCSWMM;

public interface IDraggable
{
	bool HandleMouseEvent(MouseEventArgs e);

	bool TryBeginDrag();

	void CancelDrag();

	void ResetDrag();

	bool AllowDrag { get; set; }

	IDragHandler DragHandler { get; }

	DragInfo DragInfo { get; }

	Size DragSize { get; }

	bool IsDragging { get; }
}

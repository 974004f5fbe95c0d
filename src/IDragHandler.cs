/// <summary>
/// Contract that checks and starts drags of an IDraggable and reports its host.
/// </summary>
public interface IDragHandler
{
	bool CanDrag(IDraggable item);

	bool TryStartDrag(IDraggable item);

	void SetDragging(bool dragging);

	void EndDrag();

	IDraggable GetHost();

	bool IsActive();
}

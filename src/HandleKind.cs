/// <summary>
/// The resize handle of a SelectionBox under the mouse: const_0 none (the body moves), then top,
/// bottom, right, left, top-right, top-left, bottom-right and bottom-left, in the order
/// SelectionBox tests them.
/// </summary>
public enum HandleKind
{
	const_0,
	const_1,
	const_2,
	const_3,
	const_4,
	const_5,
	const_6,
	const_7,
	const_8
}

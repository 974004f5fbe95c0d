/*
 * Gets an integer Rectangle and sets it from x, y, width and height.
 */
using System.Drawing;

internal interface IBounds
{
	Rectangle GetBounds();

	void SetBounds(int x, int y, int width, int height);
}

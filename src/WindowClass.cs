/// <summary>
/// The window classes whose visual-style theme ButtonThemeRenderer opens; the member name is the
/// class name passed to OpenThemeData.
/// </summary>
public enum WindowClass
{
	BUTTON
}

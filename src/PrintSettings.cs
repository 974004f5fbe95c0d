/// <summary>
/// Holds the settings used when printing text.
/// </summary>
public class PrintSettings
{
	/// <summary>
	/// The header text.
	/// </summary>
	public string Header;

	/// <summary>
	/// Whether line numbers are printed.
	/// </summary>
	public bool ShowLineNumbers;

	/// <summary>
	/// Whether the header is printed.
	/// </summary>
	public bool ShowHeader;

	/// <summary>
	/// By default nothing extra is printed: empty header and no line numbers.
	/// </summary>
	public PrintSettings()
	{
		Header = "";
		ShowLineNumbers = false;
		ShowHeader = false;
	}
}

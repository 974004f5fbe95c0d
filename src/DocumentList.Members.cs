/// <summary>
/// Names under which the main window links its panel line to the documents list.
/// </summary>
public partial class DocumentList
{
	/// <summary>The control the main window's linked line (Control7) follows: this list.</summary>
	internal System.Windows.Forms.Control GetPreviewSource() => this;
}

/*
 * Gives fields of the template form extra private names. Each property reads one backing field
 * and, where it has a setter, writes that same field, so code using either name sees the same
 * object. The arrow-bodied names are read-only.
 */
using System.Windows.Forms;

/// <summary>
/// Other names under which the template form's parts are reached.
/// </summary>
public partial class FormTemplate
{
	private PrintPage gclass213_0
	{
		get { return currentPage; }
		set { currentPage = value; }
	}

	/// <summary>
	/// Reads and writes the same currentPage as gclass213_0, so a page set through one name is at
	/// once seen through the other.
	/// </summary>
	private PrintPage printPage
	{
		get { return currentPage; }
		set { currentPage = value; }
	}

	private PageCanvas gcontrol9_0
	{
		get { return pageCanvas; }
		set { pageCanvas = value; }
	}

	private ThemedListBox gclass202_0
	{
		get { return listBox; }
		set { listBox = value; }
	}

	private ThemedListBox objectList => listBox;

	private TimedContextMenu gclass84_0
	{
		get { return contextMenu; }
		set { contextMenu = value; }
	}

	private CopyPrintPreviewDialog printDialog
	{
		get { return imageDialog; }
		set { imageDialog = value; }
	}

	private StyledToolbar outputBar => fileToolbar;

	private StyledToolbar clipboardBar => clipboardToolbar;

	/// <summary>
	/// Returns the same clipboardToolbar as clipboardBar, so the two names always give one toolbar.
	/// Neither name can replace it.
	/// </summary>
	private StyledToolbar editBar => clipboardToolbar;

	private StyledToolbar deleteBar => objectsToolbar;

	private StyledToolbar compactEditBar => smallObjectsToolbar;

	private StyledToolbar gclass113_6
	{
		get { return extraToolbar; }
		set { extraToolbar = value; }
	}

	private StyledToolbar gclass113_7
	{
		get { return listToolbar; }
		set { listToolbar = value; }
	}
}

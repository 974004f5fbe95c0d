/*
 * Export contract for text, images, copied files, a chosen FileType and selected DataGridView
 * rows; every member except ExportText takes a target file name.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using PCSWMM;

internal interface IExporter
{
	void ExportText(string text, bool append);

	void ExportImage(Image image, string fileName);

	void ExportFile(string source, string fileName);

	void ExportAs(FileType fileType, string fileName);

	void ExportGridRows(DataGridView grid, List<int> rows, string fileName);

	void ExportGridSelection(DataGridView grid, List<int> rows, string fileName);
}

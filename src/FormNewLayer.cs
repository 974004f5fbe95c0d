using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

// Form of the program's own, written from its callers: the choice of the shape type of a new
// layer (points or polygons), and the file of a new layer.
public class FormNewLayer : Form
{
	/// <summary>Set when points were chosen; polygons otherwise.</summary>
	internal bool pointSelected;

	private RadioButton optPoint;

	public FormNewLayer()
	{
		this.Text = "New Layer";
		this.FormBorderStyle = FormBorderStyle.FixedDialog;
		this.MaximizeBox = false;
		this.MinimizeBox = false;
		this.StartPosition = FormStartPosition.CenterParent;
		this.ClientSize = new Size(240, 110);
		this.optPoint = new RadioButton { Text = "Points", Location = new Point(12, 12), AutoSize = true, Checked = true };
		RadioButton optPolygon = new RadioButton { Text = "Polygons", Location = new Point(12, 38), AutoSize = true };
		Button btnOK = new Button { Text = "OK", Location = new Point(74, 76), DialogResult = DialogResult.OK };
		btnOK.Click += delegate { this.pointSelected = this.optPoint.Checked; };
		Button btnCancel = new Button { Text = "Cancel", Location = new Point(156, 76), DialogResult = DialogResult.Cancel };
		this.Controls.AddRange(new Control[] { this.optPoint, optPolygon, btnOK, btnCancel });
		this.AcceptButton = btnOK;
		this.CancelButton = btnCancel;
	}

	/// <summary>
	/// Asks for the shape file of a new layer, gives the layer that path and the file's name and
	/// adds it to the map, where the callers import it from. False when the user cancels.
	/// </summary>
	internal static bool CreateLayer(TatukGIS.NDK.TGIS_LayerVector layer, string defaultName)
	{
		using (SaveFileDialog dialog = new SaveFileDialog())
		{
			dialog.Filter = "Shape files (*.shp)|*.shp";
			dialog.DefaultExt = "shp";
			dialog.FileName = defaultName;
			if (dialog.ShowDialog(AppContext.MainForm) != DialogResult.OK)
			{
				return false;
			}
			layer.Path = dialog.FileName;
			layer.Name = Path.GetFileNameWithoutExtension(dialog.FileName);
			AppContext.MainForm.GisViewer.Add(layer);
			return true;
		}
	}
}

/*
 * Collects a source radar file path and a destination shape file path, then passes both to the
 * IStorage object given to the constructor. The constructor chooses the wording by whether that
 * object is an HrapGridImporter, pre-fills the destination from the vector layer found for the
 * main form's current product file, and wires up the buttons. Create checks the inputs and, when
 * the importer accepts them, stores the destination in outputPath and closes the form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;

public class FormHRAPGrid : Form
{
	public FormHRAPGrid(IStorage importer)
	{
		this.importer = importer;
		this.InitializeComponent();
		// Any other importer, including null, gets the NetCDF wording.
		if (importer is HrapGridImporter)
		{
			this.lblNotes.Text = "Create HRAP radar grid layer from XMRG binary file.";
			this.lblSrc.Text = "Source XMRG file:";
			this.Text = "Create HRAP Radar Grid";
		}
		else
		{
			this.lblNotes.Text = "Create NetCDF radar grid layer from nc file.";
			this.lblSrc.Text = "Source nc file:";
			this.Text = "Create NetCDF Radar Grid";
		}
		this.lblDst.Text = "Destination shape file:";
		this.btnBrowseSrc.Text = (this.btnBrowseDst.Text = Localizer2.GetLocalizedString("890") + "...");
		this.btnCancel.Text = Localizer2.GetLocalizedString("32");
		this.btnCreate.Text = Localizer2.GetLocalizedString("598");
		AppHelpers.ConfigureDialog(this, this.btnCreate, this.btnCancel, delegate(Form form)
		{
			FormMain.ApplyButtonTheme(form);
		});
		// formMain has to be set before the layer lookup below, and the destination browse handler
		// relies on it as well.
		this.formMain = AppContext.MainForm;
		TatukGIS.NDK.TGIS_LayerVector layer = this.formMain.radarDataManager.FindVectorLayer(this.formMain.radarDataManager.ProductFileName);
		if (layer != null)
		{
			this.txtDst.Text = layer.Path;
		}
		base.Owner = this.formMain;
		NUIManager.ApplyPalette(this);
		this.BackColor = NUIManager.Palette.Control;
		this.btnBrowseSrc.Click += this.btnBrowseSrc_Click;
		this.btnBrowseDst.Click += this.btnBrowseDst_Click;
		this.btnCreate.Click += this.btnCreate_Click;
		this.btnCancel.Click += this.btnCancel_Click;
	}

	private void btnBrowseSrc_Click(object sender, EventArgs e)
	{
		OpenFileDialog openFileDialog = new OpenFileDialog();
		try
		{
			if (openFileDialog.ShowDialog() != DialogResult.Cancel)
			{
				this.txtSrc.Text = openFileDialog.FileName;
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		finally
		{
			openFileDialog.Dispose();
		}
	}

	private void btnBrowseDst_Click(object sender, EventArgs e)
	{
		OpenFileDialog openFileDialog = new OpenFileDialog();
		try
		{
			openFileDialog.Filter = "ArcView Shape Files (*.shp)|*.SHP";
			openFileDialog.Title = Localizer2.GetLocalizedString("4259");
			openFileDialog.CheckFileExists = false;
			// The suggested file name is the importer's GetVersion result plus ".shp".
			// CheckFileExists is false so that the user can name a shape file that does not exist
			// yet.
			openFileDialog.FileName = this.importer.GetVersion() + ".shp";
			TatukGIS.NDK.TGIS_LayerVector layer = this.formMain.radarDataManager.FindVectorLayer(this.formMain.radarDataManager.ProductFileName);
			string path;
			if (layer != null)
			{
				path = layer.Path;
			}
			else
			{
				path = null;
			}
			// With no matching layer, or a layer with an empty path, the dialog starts in the
			// stored location path at index 8. Otherwise it starts in that layer's folder.
			if (string.IsNullOrEmpty(path))
			{
				openFileDialog.InitialDirectory = this.formMain.locationPaths.GetPath(8);
			}
			else
			{
				openFileDialog.InitialDirectory = System.IO.Path.GetDirectoryName(path);
			}
			if (openFileDialog.ShowDialog() != DialogResult.Cancel)
			{
				this.txtDst.Text = openFileDialog.FileName;
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		finally
		{
			openFileDialog.Dispose();
		}
	}

	private void btnCreate_Click(object sender, EventArgs e)
	{
		try
		{
			// The checks run in order and stop at the first failure, focusing the box at fault:
			// empty source, missing source file, empty destination. An existing destination then
			// needs a Yes before the import goes on, while a new destination skips the question.
			if (string.IsNullOrEmpty(this.txtSrc.Text))
			{
				FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("1719"), AppHelpers.StripUnitSuffix(this.lblSrc.Text)), MessageBoxIcon.Hand);
				this.txtSrc.Focus();
			}
			else if (!System.IO.File.Exists(this.txtSrc.Text))
			{
				FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("5801"), this.txtSrc.Text), MessageBoxIcon.Hand);
				this.txtSrc.Focus();
			}
			else if (string.IsNullOrEmpty(this.txtDst.Text))
			{
				FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("1719"), AppHelpers.StripUnitSuffix(this.lblDst.Text)), MessageBoxIcon.Hand);
				this.txtDst.Focus();
			}
			else if (!System.IO.File.Exists(this.txtDst.Text) || FormMessage.ShowTextWithKindAndIcon(FormVideoSetup.FormatOverwriteQuestion(this.txtDst.Text), MessageButtons.YesNo, MessageBoxIcon.Question) == PCSWMM.Utility.DlgResult.Yes)
			{
				// outputPath is assigned and the form closed only when Matches returns true.
				// Otherwise the form stays open with the entered paths kept.
				if (this.importer.Matches(this.txtSrc.Text, this.txtDst.Text))
				{
					this.outputPath = this.txtDst.Text;
					base.Close();
				}
				else
				{
					FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("3413"), this.txtSrc.Text), MessageBoxIcon.Hand);
				}
			}
		}
		catch (Exception ex)
		{
			// Any exception is shown and the form stays open, leaving outputPath unchanged.
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	private void btnCancel_Click(object sender, EventArgs e)
	{
		base.Close();
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing)
		{
			if (this.components != null)
			{
				this.components.Dispose();
			}
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// The label and button texts set here are placeholders that the constructor overwrites after
	/// this call.
	/// </summary>
	private void InitializeComponent()
	{
		this.lblSrc = new System.Windows.Forms.Label();
		this.txtSrc = new CaptionTextBox();
		this.btnBrowseSrc = new NButton();
		this.lblDst = new System.Windows.Forms.Label();
		this.txtDst = new CaptionTextBox();
		this.btnBrowseDst = new NButton();
		this.btnCreate = new NButton();
		this.btnCancel = new NButton();
		this.lblNotes = new System.Windows.Forms.Label();
		base.SuspendLayout();
		this.lblSrc.AutoSize = true;
		this.lblSrc.Location = new Point(28, 69);
		this.lblSrc.Name = "lblSrc";
		this.lblSrc.Size = new Size(121, 13);
		this.lblSrc.TabIndex = 64;
		this.lblSrc.Text = "Data repository location:";
		this.txtSrc.Location = new Point(31, 85);
		this.txtSrc.Name = "txtSrc";
		this.txtSrc.Size = new Size(473, 18);
		this.txtSrc.TabIndex = 1;
		this.btnBrowseSrc.Location = new Point(510, 83);
		this.btnBrowseSrc.Name = "btnBrowseSrc";
		this.btnBrowseSrc.Size = new Size(75, 23);
		this.btnBrowseSrc.TabIndex = 2;
		this.btnBrowseSrc.Text = "&Browse...";
		this.btnBrowseSrc.UseVisualStyleBackColor = false;
		this.lblDst.AutoSize = true;
		this.lblDst.Location = new Point(28, 126);
		this.lblDst.Name = "lblDst";
		this.lblDst.Size = new Size(121, 13);
		this.lblDst.TabIndex = 67;
		this.lblDst.Text = "Data repository location:";
		this.txtDst.Location = new Point(31, 142);
		this.txtDst.Name = "txtDst";
		this.txtDst.Size = new Size(473, 18);
		this.txtDst.TabIndex = 3;
		this.btnBrowseDst.Location = new Point(510, 140);
		this.btnBrowseDst.Name = "btnBrowseDst";
		this.btnBrowseDst.Size = new Size(75, 23);
		this.btnBrowseDst.TabIndex = 4;
		this.btnBrowseDst.Text = "&Browse...";
		this.btnBrowseDst.UseVisualStyleBackColor = false;
		this.btnCreate.Location = new Point(429, 189);
		this.btnCreate.Name = "btnCreate";
		this.btnCreate.Size = new Size(75, 23);
		this.btnCreate.TabIndex = 8;
		this.btnCreate.Text = "&OK";
		this.btnCreate.UseVisualStyleBackColor = false;
		this.btnCancel.DialogResult = DialogResult.Cancel;
		this.btnCancel.Location = new Point(510, 189);
		this.btnCancel.Name = "btnCancel";
		this.btnCancel.Size = new Size(75, 23);
		this.btnCancel.TabIndex = 9;
		this.btnCancel.Text = "&Cancel";
		this.btnCancel.UseVisualStyleBackColor = false;
		this.lblNotes.AutoSize = true;
		this.lblNotes.Location = new Point(28, 28);
		this.lblNotes.Name = "lblNotes";
		this.lblNotes.Size = new Size(121, 13);
		this.lblNotes.TabIndex = 70;
		this.lblNotes.Text = "Data repository location:";
		base.AutoScaleDimensions = new SizeF(6f, 13f);
		base.AutoScaleMode = AutoScaleMode.Font;
		base.ClientSize = new Size(614, 224);
		base.Controls.Add(this.lblNotes);
		base.Controls.Add(this.btnCreate);
		base.Controls.Add(this.btnCancel);
		base.Controls.Add(this.lblDst);
		base.Controls.Add(this.txtDst);
		base.Controls.Add(this.btnBrowseDst);
		base.Controls.Add(this.lblSrc);
		base.Controls.Add(this.txtSrc);
		base.Controls.Add(this.btnBrowseSrc);
		base.Name = "FormHRAPGrid";
		this.Text = "FormHRAPGrid";
		base.ResumeLayout(false);
		base.PerformLayout();
	}

	private FormMain formMain;

	private IStorage importer;

	/// <summary>
	/// Callers read this after the form closes. It remains null unless Create succeeded.
	/// </summary>
	internal string outputPath;

	private System.ComponentModel.IContainer components;

	private System.Windows.Forms.Label lblSrc;

	private CaptionTextBox txtSrc;

	private NButton btnBrowseSrc;

	private System.Windows.Forms.Label lblDst;

	private CaptionTextBox txtDst;

	private NButton btnBrowseDst;

	private NButton btnCreate;

	private NButton btnCancel;

	private System.Windows.Forms.Label lblNotes;
}

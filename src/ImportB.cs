using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using PCSWMM.Enums;
using PCSWMM.Properties;
using PCSWMM.Scripts;

/// <summary>
/// Backstage page listing the kinds of import: another input file merged into the project (SWMM5,
/// HEC-RAS, LandXML), layers from GIS files, databases and spreadsheets, and time series files.
/// Each item opens the main window's import for that source; the scripts tagged for the page
/// follow and run on click.
/// </summary>
public class ImportB : UserControl, IFlushable
{
	private NGalleryPanel galleryPanel;

	private Backstage backstage;

	private string textColor;

	private IContainer components;

	private Header headerImport;

	public ImportB(Backstage backstage)
	{
		textColor = AppHelpers.ColorToHex(NUIManager.Palette.ControlText);
		this.backstage = backstage;
		InitializeComponent();
		int num = AppHelpers.ScaleVertical(58);
		if (backstage.GetContentWidth() > backstage.thumbnailSize)
		{
			headerImport.Width = backstage.thumbnailSize;
		}
		int x = headerImport.Location.X;
		int num2 = headerImport.Location.Y + headerImport.Height;
		galleryPanel = Help.CreateGalleryPanel(x, num2, headerImport.Bounds.Right - x - 6, num);
		galleryPanel.ItemClick += GalleryPanel_ItemClick;
		Controls.Add(galleryPanel);
		FillItems();
		galleryPanel.Height = num * galleryPanel.Items.Count + 3;
	}

	/// <summary>
	/// Fills the header and the items again, e.g. after the language changed.
	/// </summary>
	internal void FillItems()
	{
		headerImport.Text = Localizer2.GetLocalizedString("442");
		galleryPanel.Items.Clear();
		AddItem(Resources.importSWMM5, "SWMM5", ImportSourceType.SWMM5);
		AddItem(Resources.importHEC_RAS, "HEC-RAS", ImportSourceType.HECRAS);
		AddItem(Resources.landXML, "LandXML", ImportSourceType.LandXML);
		AddItem(Resources.importGIS, "GIS", ImportSourceType.GIS);
		AddItem(Resources.importDB, "Database", ImportSourceType.Database);
		AddItem(Resources.importExcel, "Excel / Access", ImportSourceType.ExcelAccess);
		AddItem(Resources.importtimeseries, "Time series", ImportSourceType.Timeseries);
	}

	private void AddItem(Image image, string heading, ImportSourceType sourceType)
	{
		Backstage.AddGalleryItem(galleryPanel, image, TaskDialog.BuildHeadedText(heading, string.Empty), sourceType);
	}

	/// <summary>
	/// The scripts tagged for this page follow its kinds, listed again on every flush as Save &amp;
	/// Send lists its own.
	/// </summary>
	async void IFlushable.Flush()
	{
		ApplyPaletteChanges();
		List<ScriptFile> scripts = await CodeExplorer.GetScriptsByTagAsync(CodeExplorer.Tag_Import, AppContext.MainForm.GetEngineName());
		FillItems();
		SaveSend.LoadScriptItems(scripts, galleryPanel);
		galleryPanel.Height = galleryPanel.ItemSize.Height * galleryPanel.Items.Count + 3;
	}

	protected void ApplyPaletteChanges()
	{
		NUIManager.ApplyPalette(this);
		string a = AppHelpers.ColorToHex(NUIManager.Palette.ControlText);
		if (a != textColor)
		{
			ProjectFile.ReplaceGalleryLabelText(galleryPanel, textColor, a);
			textColor = a;
		}
	}

	private void GalleryPanel_ItemClick(object sender, NGalleryItemEventArgs e)
	{
		FormMain formMain = AppContext.MainForm;
		NGalleryItem item = e.Item;
		if (item != null && item.Label != null && item.Label.Tag is string module)
		{
			formMain.ShowRightDock();
			CodeExplorer.RunScript(module);
			return;
		}
		if (item == null || item.Label == null || !(item.Label.Tag is ImportSourceType))
		{
			return;
		}
		ImportSourceType sourceType = (ImportSourceType)item.Label.Tag;
		// Input files are merged into the open project, so one has to be open for them.
		if ((sourceType == ImportSourceType.SWMM5 || sourceType == ImportSourceType.SWMM4 || sourceType == ImportSourceType.HECRAS || sourceType == ImportSourceType.LandXML) && !backstage.EnsureProjectOpen(true))
		{
			return;
		}
		formMain.ShowRightDock();
		formMain.ImportFrom(sourceType);
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	private void InitializeComponent()
	{
		headerImport = new Header();
		SuspendLayout();
		headerImport.BackColor = Color.Transparent;
		headerImport.ForeColor = Color.FromArgb(98, 98, 98);
		headerImport.Location = new Point(18, 18);
		headerImport.Margin = new Padding(5, 4, 5, 4);
		headerImport.Name = "headerImport";
		headerImport.Size = new Size(378, 30);
		headerImport.TabIndex = 5;
		AutoScaleDimensions = new SizeF(6f, 13f);
		AutoScaleMode = AutoScaleMode.Font;
		Controls.Add(headerImport);
		Name = "ImportB";
		Size = new Size(886, 561);
		ResumeLayout(false);
	}
}

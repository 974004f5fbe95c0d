/*
 * Builds a backstage page of four item galleries: archive, export and image galleries stacked in
 * the left column under their headers, and a script gallery in the right column spanning the same
 * height. The constructor lays the galleries out from the header positions, and RefreshItems fills
 * the three fixed galleries with localized labels. A click on any item goes to gallery_ItemClick,
 * which dispatches on the type of the label's tag to an action method or runs a script by module
 * name. Flush, called through IFlushable, reapplies the palette, redoes the layout when item
 * heights changed, and reloads the scripts.
 */
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.Properties;
using PCSWMM.Scripts;
using PCSWMM.Utility;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

public class SaveSend : UserControl, IFlushable
{
	/// <summary>
	/// Item counts used for the initial gallery heights; they match the number of items
	/// RefreshItems adds to each gallery (2, 5 and 2).
	/// </summary>
	private const int ArchiveItemCount = 2;

	private const int ExportItemCount = 5;

	private const int ImageItemCount = 2;

	private Nevron.UI.WinForm.Controls.NGalleryPanel archiveGallery;

	private Nevron.UI.WinForm.Controls.NGalleryPanel exportGallery;

	private Nevron.UI.WinForm.Controls.NGalleryPanel imageGallery;

	private Nevron.UI.WinForm.Controls.NGalleryPanel scriptGallery;

	private Backstage backstage;

	/// <summary>
	/// Hex of the palette text colour last applied to the gallery labels; ApplyPalette compares
	/// against it to detect a palette change.
	/// </summary>
	private string paletteTextColor;

	private IContainer components;

	private Header headerArchive;

	private Header headerExport;

	private Header headerImage;

	private Header headerScript;

	public SaveSend(Backstage backstage)
	{
		this.paletteTextColor = AppHelpers.ColorToHex(Nevron.UI.WinForm.Controls.NUIManager.Palette.ControlText);
		this.backstage = backstage;
		this.InitializeComponent();
		// Row height shared by all galleries, 62 pixels scaled for the display; a gallery is
		// itemHeight × item count + 3 tall, e.g. 62 × 5 + 3 = 313 for export at unscaled size.
		int itemHeight = AppHelpers.ScaleVertical(62);
		// When the content area is wider than one thumbnail, all four headers shrink to thumbnail
		// width and the script header moves left so it keeps its gap from the archive header (with
		// the designer values, 468 − 396 = 72).
		if (backstage.GetContentWidth() > backstage.thumbnailSize)
		{
			int gap = this.headerScript.Location.X - this.headerArchive.Bounds.Right;
			this.headerArchive.Width = backstage.thumbnailSize;
			this.headerExport.Width = backstage.thumbnailSize;
			this.headerImage.Width = backstage.thumbnailSize;
			this.headerScript.Width = backstage.thumbnailSize;
			this.headerScript.Location = new Point(this.headerArchive.Bounds.Right + gap, this.headerArchive.Location.Y);
		}
		int left = this.headerArchive.Location.X;
		int y = this.headerArchive.Location.Y + this.headerArchive.Height;
		// Each gallery runs from the left column edge to 6 pixels short of its header's right
		// edge.
		this.archiveGallery = Help.CreateGalleryPanel(left, y, this.headerArchive.Bounds.Right - left - 6, itemHeight);
		this.archiveGallery.ItemClick += new NGalleryItemEventHandler(this.gallery_ItemClick);
		this.archiveGallery.Height = itemHeight * ArchiveItemCount + 3;
		base.Controls.Add(this.archiveGallery);
		// 18 pixels separate a gallery from the next header; the export and image headers keep
		// their designer X but take this Y.
		y = y + this.archiveGallery.Height + 18;
		this.headerExport.Location = new Point(this.headerExport.Location.X, y);
		y += this.headerExport.Height;
		this.exportGallery = Help.CreateGalleryPanel(left, y, this.headerExport.Bounds.Right - left - 6, itemHeight);
		this.exportGallery.ItemClick += new NGalleryItemEventHandler(this.gallery_ItemClick);
		this.exportGallery.Height = itemHeight * ExportItemCount + 3;
		base.Controls.Add(this.exportGallery);
		y = y + this.exportGallery.Height + 18;
		this.headerImage.Location = new Point(this.headerImage.Location.X, y);
		y += this.headerImage.Height;
		this.imageGallery = Help.CreateGalleryPanel(left, y, this.headerImage.Bounds.Right - left - 6, itemHeight);
		this.imageGallery.ItemClick += new NGalleryItemEventHandler(this.gallery_ItemClick);
		this.imageGallery.Height = itemHeight * ImageItemCount + 3;
		base.Controls.Add(this.imageGallery);
		left = this.headerScript.Location.X;
		// The script gallery starts level with the archive gallery, and its height makes its
		// bottom meet the image gallery's bottom; its vertical scroll bar is forced visible.
		this.scriptGallery = Help.CreateGalleryPanel(left, this.archiveGallery.Location.Y, this.headerScript.Bounds.Right - left - 6, itemHeight);
		this.scriptGallery.ItemClick += new NGalleryItemEventHandler(this.gallery_ItemClick);
		this.scriptGallery.Height = this.imageGallery.Bounds.Bottom - this.scriptGallery.Location.Y;
		this.scriptGallery.VScrollVisibility = Nevron.UI.ScrollVisibility.Visible;
		base.Controls.Add(this.scriptGallery);
		// Only the three fixed galleries are filled here; script items are loaded when Flush runs.
		this.RefreshItems();
	}

	/// <summary>
	/// Clears each fixed gallery before adding, so calling it again replaces items rather than
	/// duplicating them; the script gallery is left untouched.
	/// </summary>
	internal void RefreshItems()
	{
		this.headerArchive.Text = Localizer2.GetLocalizedString("2529");
		this.headerExport.Text = Localizer2.GetLocalizedString("2533");
		this.headerImage.Text = Localizer2.GetLocalizedString("2541");
		this.headerScript.Text = Localizer2.GetLocalizedString("10235");
		this.archiveGallery.Items.Clear();
		string text = Localizer2.GetLocalizedString("980");
		// For English only, the first archive title and the first export title are converted to
		// title case.
		if (Localizer2.GetLanguage() == Localizer2.Languages.English)
		{
			text = AppHelpers.TitleCaseWords(text);
		}
		text = TaskDialog.BuildHeadedText(text, Localizer2.GetLocalizedString("2530"));
		// The last argument is the kind value that gallery_ItemClick expects to find as the item's
		// label tag.
		Backstage.AddGalleryItem(this.archiveGallery, Resources.package48, text, SwitchKind.Option0);
		text = TaskDialog.BuildHeadedText(Localizer2.GetLocalizedString("2531"), Localizer2.GetLocalizedString("2532"));
		Backstage.AddGalleryItem(this.archiveGallery, Resources.packageBox48, text, SwitchKind.Option1);
		this.exportGallery.Items.Clear();
		text = Localizer2.GetLocalizedString("2084");
		if (Localizer2.GetLanguage() == Localizer2.Languages.English)
		{
			text = AppHelpers.TitleCaseWords(text);
		}
		text = TaskDialog.BuildHeadedText(text, Localizer2.GetLocalizedString("2534"));
		Backstage.AddGalleryItem(this.exportGallery, null, text, PriorityKind.Option0);
		text = TaskDialog.BuildHeadedText(Localizer2.GetLocalizedString("2535"), Localizer2.GetLocalizedString("2536"));
		Backstage.AddGalleryItem(this.exportGallery, null, text, PriorityKind.Option1);
		text = TaskDialog.BuildHeadedText(Localizer2.GetLocalizedString("2537"), Localizer2.GetLocalizedString("2538"));
		Backstage.AddGalleryItem(this.exportGallery, null, text, PriorityKind.Option2);
		text = TaskDialog.BuildHeadedText(Localizer2.GetLocalizedString("2539"), Localizer2.GetLocalizedString("2540"));
		Backstage.AddGalleryItem(this.exportGallery, null, text, PriorityKind.Option3);
		text = TaskDialog.BuildHeadedText(Localizer2.GetLocalizedString("9626"), Localizer2.GetLocalizedString("9627"));
		Backstage.AddGalleryItem(this.exportGallery, null, text, PriorityKind.Option4);
		this.imageGallery.Items.Clear();
		text = TaskDialog.BuildHeadedText(Localizer2.GetLocalizedString("2542"), Localizer2.GetLocalizedString("2543"));
		Backstage.AddGalleryItem(this.imageGallery, Resources.map48, text, PolarityKind.Option0);
		text = TaskDialog.BuildHeadedText(Localizer2.GetLocalizedString("2544"), Localizer2.GetLocalizedString("2545"));
		Backstage.AddGalleryItem(this.imageGallery, Resources.graph48, text, PolarityKind.Option1);
	}

	void IFlushable.Flush()
	{
		this.ApplyPalette();
		// The expected height is item height × item count + 3; only the archive gallery is
		// compared. On a mismatch, all four galleries and the export and image headers are
		// repositioned from the archive header down, with the same 18-pixel gaps as the
		// constructor.
		int height = this.archiveGallery.ItemSize.Height * this.archiveGallery.Items.Count + 3;
		if (this.archiveGallery.Height != height)
		{
			this.archiveGallery.Height = height;
			this.exportGallery.Height = this.exportGallery.ItemSize.Height * this.exportGallery.Items.Count + 3;
			this.imageGallery.Height = this.imageGallery.ItemSize.Height * this.imageGallery.Items.Count + 3;
			int top = this.headerArchive.Location.Y + this.headerArchive.Height;
			this.archiveGallery.Location = new Point(this.archiveGallery.Location.X, top);
			this.scriptGallery.Location = new Point(this.scriptGallery.Location.X, top);
			top = top + this.archiveGallery.Height + 18;
			this.headerExport.Location = new Point(this.headerExport.Location.X, top);
			top += this.headerExport.Height;
			this.exportGallery.Location = new Point(this.exportGallery.Location.X, top);
			top = top + this.exportGallery.Height + 18;
			this.headerImage.Location = new Point(this.headerImage.Location.X, top);
			top += this.headerImage.Height;
			this.imageGallery.Location = new Point(this.imageGallery.Location.X, top);
			this.scriptGallery.Height = this.imageGallery.Bounds.Bottom - this.scriptGallery.Location.Y;
		}
		// Scripts are reloaded on every flush, whether or not the layout changed.
		this.RefreshScripts();
	}

	/// <summary>
	/// Applies the current palette to the control; if the text colour changed, the previous
	/// colour's hex is replaced with the new one in every gallery's label text, and the new value
	/// is recorded.
	/// </summary>
	protected void ApplyPalette()
	{
		Nevron.UI.WinForm.Controls.NUIManager.ApplyPalette(this);
		string text = AppHelpers.ColorToHex(Nevron.UI.WinForm.Controls.NUIManager.Palette.ControlText);
		if (text != this.paletteTextColor)
		{
			ProjectFile.ReplaceGalleryLabelText(this.archiveGallery, this.paletteTextColor, text);
			ProjectFile.ReplaceGalleryLabelText(this.exportGallery, this.paletteTextColor, text);
			ProjectFile.ReplaceGalleryLabelText(this.imageGallery, this.paletteTextColor, text);
			ProjectFile.ReplaceGalleryLabelText(this.scriptGallery, this.paletteTextColor, text);
			this.paletteTextColor = text;
		}
	}

	/// <summary>
	/// Clicks on items without a label are ignored, and the right dock is shown before any action
	/// runs. A SwitchKind, PriorityKind or PolarityKind tag runs the archive, export or image
	/// action; a string tag is a script module name passed to CodeExplorer.RunScript; any other tag
	/// does nothing.
	/// </summary>
	private void gallery_ItemClick(object sender, NGalleryItemEventArgs e)
	{
		NGalleryItem nGalleryItem = e.Item;
		if (nGalleryItem != null && nGalleryItem.Label != null)
		{
			AppContext.MainForm.ShowRightDock();
			object tag = ((Nevron.UI.NUIFrameworkElement)nGalleryItem.Label).Tag;
			if (tag is SwitchKind)
			{
				this.RunArchiveAction((SwitchKind)tag);
				return;
			}
			if (tag is PriorityKind)
			{
				this.RunExportAction((PriorityKind)tag);
				return;
			}
			if (tag is PolarityKind)
			{
				this.RunImageAction((PolarityKind)tag);
				return;
			}
			string text = tag as string;
			if (text != null)
			{
				CodeExplorer.RunScript(text);
			}
		}
	}

	/// <summary>
	/// Option0, Option3 and Option4 run only when EnsureProjectOpen returns true; Option3 passes
	/// true to it, while the others pass false.
	/// </summary>
	private void RunExportAction(PriorityKind kind)
	{
		FormMain formMain = AppContext.MainForm;
		switch (kind)
		{
		default:
			break;
		case PriorityKind.Option0:
			if (this.backstage.EnsureProjectOpen(false))
			{
				formMain.MapPanel.ExportLayers();
			}
			break;
		case PriorityKind.Option1:
			// While the current project has KeepTempFiles set, the active-layer export is refused
			// with a message; otherwise layer editing is ended before the export.
			if (formMain.CurrentProject != null && formMain.CurrentProject.KeepTempFiles)
			{
				FormMessage.ShowTextWithIcon(KeyStore.FirstKey, MessageBoxIcon.Hand);
			}
			else
			{
				formMain.LayerEditor.EndEdit();
				formMain.ExportActiveLayer();
			}
			break;
		case PriorityKind.Option2:
			formMain.ActivateGraphSummary();
			break;
		case PriorityKind.Option3:
			if (this.backstage.EnsureProjectOpen(true))
			{
				formMain.ActivateHydraulicView();
			}
			break;
		case PriorityKind.Option4:
			if (this.backstage.EnsureProjectOpen(false))
			{
				this.ExportLandXml();
			}
			break;
		}
	}

	private void RunImageAction(PolarityKind kind)
	{
		FormMain formMain = AppContext.MainForm;
		switch (kind)
		{
		case PolarityKind.Option1:
			formMain.ActivateGraphView();
			break;
		case PolarityKind.Option0:
			// Same KeepTempFiles guard as the active-layer export; any other kind value does
			// nothing.
			if (formMain.CurrentProject != null && formMain.CurrentProject.KeepTempFiles)
			{
				FormMessage.ShowTextWithIcon(KeyStore.FirstKey, MessageBoxIcon.Hand);
			}
			else
			{
				formMain.ExportImage();
			}
			break;
		}
	}

	/// <summary>
	/// Both archive actions need EnsureProjectOpen(true) to succeed first; Option0 opens the
	/// package dialog and Option1 the document view.
	/// </summary>
	private void RunArchiveAction(SwitchKind kind)
	{
		FormMain formMain = AppContext.MainForm;
		switch (kind)
		{
		case SwitchKind.Option1:
			if (this.backstage.EnsureProjectOpen(true))
			{
				formMain.ActivateDocumentView();
			}
			break;
		case SwitchKind.Option0:
			if (this.backstage.EnsureProjectOpen(true))
			{
				formMain.ShowPackageProjectDialog();
			}
			break;
		}
	}

	/// <summary>
	/// The save dialog does not ask about overwriting, so an existing file is confirmed here, and
	/// any answer but Yes cancels. A null or empty path, from a cancelled dialog or an error, also
	/// ends without exporting.
	/// </summary>
	private void ExportLandXml()
	{
		string text = this.PromptExportPath();
		if (string.IsNullOrEmpty(text))
		{
			return;
		}
		if (System.IO.File.Exists(text) && FormMessage.ShowTextWithKindAndIcon(FormVideoSetup.BuildOverwriteMessage(text), MessageButtons.YesNo, MessageBoxIcon.Question) != DlgResult.Yes)
		{
			return;
		}
		LandXmlExporter exporter = new LandXmlExporter();
		exporter.Export(text);
	}

	/// <summary>
	/// Returns the chosen file name, or null when the dialog is cancelled or throws; a throw also
	/// shows an error dialog. The dialog is disposed in every case.
	/// </summary>
	private string PromptExportPath()
	{
		string result = null;
		SaveFileDialog saveFileDialog = new SaveFileDialog();
		try
		{
			saveFileDialog.Filter = FormImport.LandXmlFilter();
			saveFileDialog.Title = Localizer2.GetLocalizedString("9628");
			saveFileDialog.OverwritePrompt = false;
			if (saveFileDialog.ShowDialog(this) == DialogResult.OK)
			{
				result = saveFileDialog.FileName;
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		finally
		{
			saveFileDialog.Dispose();
			saveFileDialog = null;
		}
		return result;
	}

	/// <summary>
	/// Fetches scripts tagged "FileSaveAndSend" for the current engine; the old items stay visible
	/// until the await completes and are then replaced.
	/// </summary>
	private async void RefreshScripts()
	{
		List<ScriptFile> scripts = await CodeExplorer.GetScriptsByTagAsync("FileSaveAndSend", AppContext.MainForm.GetEngineName());
		this.scriptGallery.Items.Clear();
		SaveSend.LoadScriptItems(scripts, this.scriptGallery);
	}

	/// <summary>
	/// Adds the scripts after the gallery's items (the import page's kinds). Scripts that have an
	/// importer come first, with the importer's title and a translated description. The rest follow
	/// with their tool name and untranslated description. Order within each group is kept.
	/// </summary>
	internal static void LoadScriptItems(List<ScriptFile> scripts, Nevron.UI.WinForm.Controls.NGalleryPanel gallery)
	{
		List<ScriptFile> unmatched = new List<ScriptFile>();
		foreach (ScriptFile script in scripts)
		{
			ScriptInfo2 importer;
			if (DefaultPythonInterpreter.TryGetImporter(script.FilePath, out importer))
			{
				string label = TaskDialog.BuildHeadedText(importer.GetTitle(), Localizer.Translate(script.GetDescription()));
				Backstage.AddGalleryItem(gallery, PCSWMM.Properties.Resources.python48, label, script.GetModuleName());
			}
			else
			{
				unmatched.Add(script);
			}
		}
		foreach (ScriptFile script in unmatched)
		{
			string label = TaskDialog.BuildHeadedText(script.ToolName, script.GetDescription());
			Backstage.AddGalleryItem(gallery, PCSWMM.Properties.Resources.python48, label, script.GetModuleName());
		}
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && this.components != null)
		{
			this.components.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// Creates only the four headers at designer positions; the constructor adds the galleries and
	/// moves the export and image headers below them.
	/// </summary>
	private void InitializeComponent()
	{
		this.headerArchive = new Header();
		this.headerExport = new Header();
		this.headerImage = new Header();
		this.headerScript = new Header();
		this.SuspendLayout();
		this.headerArchive.BackColor = Color.Transparent;
		this.headerArchive.Font = new Font("Arial", 12f, FontStyle.Bold);
		this.headerArchive.ForeColor = Color.FromArgb(98, 98, 98);
		this.headerArchive.Location = new Point(18, 18);
		this.headerArchive.Margin = new Padding(5, 4, 5, 4);
		this.headerArchive.Name = "headerArchive";
		this.headerArchive.Size = new Size(378, 31);
		this.headerArchive.TabIndex = 4;
		this.headerExport.BackColor = Color.Transparent;
		this.headerExport.Font = new Font("Arial", 12f, FontStyle.Bold);
		this.headerExport.ForeColor = Color.FromArgb(98, 98, 98);
		this.headerExport.Location = new Point(18, 98);
		this.headerExport.Margin = new Padding(5, 4, 5, 4);
		this.headerExport.Name = "headerExport";
		this.headerExport.Size = new Size(378, 31);
		this.headerExport.TabIndex = 5;
		this.headerImage.BackColor = Color.Transparent;
		this.headerImage.Font = new Font("Arial", 12f, FontStyle.Bold);
		this.headerImage.ForeColor = Color.FromArgb(98, 98, 98);
		this.headerImage.Location = new Point(18, 189);
		this.headerImage.Margin = new Padding(5, 4, 5, 4);
		this.headerImage.Name = "headerImage";
		this.headerImage.Size = new Size(378, 31);
		this.headerImage.TabIndex = 6;
		this.headerScript.BackColor = Color.Transparent;
		this.headerScript.Font = new Font("Arial", 12f, FontStyle.Bold);
		this.headerScript.ForeColor = Color.FromArgb(98, 98, 98);
		this.headerScript.Location = new Point(468, 18);
		this.headerScript.Margin = new Padding(5, 4, 5, 4);
		this.headerScript.Name = "headerScript";
		this.headerScript.Size = new Size(378, 31);
		this.headerScript.TabIndex = 7;
		base.AutoScaleDimensions = new SizeF(6f, 13f);
		base.AutoScaleMode = AutoScaleMode.Font;
		base.Controls.Add(this.headerScript);
		base.Controls.Add(this.headerImage);
		base.Controls.Add(this.headerExport);
		base.Controls.Add(this.headerArchive);
		base.Name = "SaveSend";
		base.Size = new Size(950, 507);
		this.ResumeLayout(false);
	}
}

/*
 * Dialog that lists every file in the current layer's folder whose name matches the layer's base
 * name, all checked by default. After a Yes confirmation it removes the layer from the map,
 * refreshes the map, gallery, command states and recent-layer lists, and then sends the checked
 * files to the Recycle Bin. DeleteLayer is also callable without the dialog. Passing null files
 * makes it scan the folder itself, so every matching file is deleted.
 */
using Nevron.UI.WinForm.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using TatukGIS.Formats;
using TatukGIS.NDK;

public class FormDeleteLayer : HelpAwareForm
{
	private FormMain formMain;

	/// <summary>
	/// Captured in the Load handler rather than the constructor, so it is null until the form is
	/// loaded.
	/// </summary>
	private TGIS_Layer layer;

	private IContainer components;

	private ThemedListBox checkedListBoxFiles;

	private Label label1;

	private NButton btnOK;

	private NButton btnCancel;

	private NCheckBox chkSelectAll;

	public FormDeleteLayer(FormMain mainForm)
	{
		HelpTopic = 29;
		formMain = mainForm;
		InitializeComponent();
		label1.Text = Localizer2.GetLocalizedString("156");
		((Control)btnOK).Text = Localizer2.GetLocalizedString("35");
		((Control)btnCancel).Text = Localizer2.GetLocalizedString("3");
		((Control)chkSelectAll).Text = Localizer2.GetLocalizedString("13");
		base.Owner = mainForm;
		base.Text = Localizer2.GetLocalizedString("159") + AppConstants.ColonSeparator() + mainForm.GetCurrentLayer().Name;
		FormMain.ApplyButtonTheme(this);
		AppHelpers.ResizeCheckAndRadioButtons(this);
	}

	private void btnOK_Click(object sender, EventArgs e)
	{
		int index = 0;
		// Stops at the first checked item, so index equals Count only when nothing is checked.
		while (index < checkedListBoxFiles.Items.Count && !checkedListBoxFiles.Items[index].Checked)
		{
			index++;
		}
		if (index >= checkedListBoxFiles.Items.Count)
		{
			// With nothing checked an error is shown and the dialog stays open.
			FormMessage.ShowTextWithKindCaption(Localizer2.GetLocalizedString("5041"), Localizer2.GetLocalizedString("159"), MessageButtons.const_0, MessageBoxIcon.Hand);
		}
		else
		{
			PCSWMM.Utility.DlgResult result = FormMessage.ShowTextWithKindCaption(Localizer2.GetLocalizedString("158"), Localizer2.GetLocalizedString("159"), MessageButtons.YesNo, MessageBoxIcon.Question);
			if (result == PCSWMM.Utility.DlgResult.No)
			{
				return;
			}
			if (result == PCSWMM.Utility.DlgResult.Yes)
			{
				// When method_0 reports true, the run manager's help is shown and nothing is
				// deleted; the dialog stays open.
				if (formMain.GetRealtimeRunManager().method_0())
				{
					formMain.GetRealtimeRunManager().ShowHelp();
					return;
				}
				List<string> checkedFiles = GetCheckedFiles();
				DeleteLayer(layer, checkedFiles);
			}
			// Reached for any result other than No, and closes the dialog after the delete has
			// run.
			Close();
		}
	}

	/// <summary>
	/// The layer leaves the map and every view is refreshed before any file is touched. Any
	/// exception from these steps or from a file deletion is caught and shown, and the remaining
	/// steps are skipped. A null layer returns silently.
	/// </summary>
	internal static void DeleteLayer(TGIS_Layer layerToDelete, List<string> files)
	{
		FormMain formMain = AppContext.MainForm;
		try
		{
			if (layerToDelete == null)
			{
				return;
			}
			formMain.DeleteLayerByName(layerToDelete.Name);
			ViewerExtensions.InvalidateMapSafe(formMain.tgis_ViewerWnd_0);
			formMain.layerCtrl.gclass283_0.RefreshGallery();
			formMain.MapPanel.RefreshCommandStatesFromForm();
			if (formMain.gclass1_0 != null)
			{
				formMain.gclass1_0.method_115();
				FormOpenLayer.RemoveRecentLayer(layerToDelete.Path);
				formMain.gclass1_0.RemoveRecentLayer(layerToDelete.Path);
			}
			if (formMain.radarDataManager != null)
			{
				formMain.radarDataManager.RequestProjectRefresh();
			}
			DeleteLayerFiles(layerToDelete, files);
		}
		catch (Exception ex)
		{
			FormMessage.ShowTextWithKindAndIcon(Localizer2.GetLocalizedString("160") + ex.ToString(), MessageButtons.const_0, MessageBoxIcon.Hand);
			Console.Write(ex);
		}
	}

	/// <summary>
	/// PCSWMM vector layers keep their files. Deletion stops at the first error other than a
	/// missing file, because that exception propagates to DeleteLayer's catch.
	/// </summary>
	private static void DeleteLayerFiles(TGIS_Layer layerToDelete, List<string> files)
	{
		if (layerToDelete is PcswmmVectorLayer)
		{
			return;
		}
		if (files == null)
		{
			files = GetLayerFiles(layerToDelete);
		}
		int index = 0;
		string file;
		while (true)
		{
			if (index < files.Count)
			{
				file = files[index];
				try
				{
					Microsoft.VisualBasic.FileIO.FileSystem.DeleteFile(file, Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs, Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin);
				}
				catch (FileNotFoundException)
				{
				}
				index++;
				continue;
			}
			break;
		}
	}

	/// <summary>
	/// The match ignores case and also accepts sidecar names. For example, for C:\data\Roads.shp
	/// the base is ROADS and the full name is ROADS.SHP. Roads.dbf and roads.shx match, and so does
	/// Roads.shp.xml, whose name without extension is Roads.shp. Roads2.dbf does not match.
	/// </summary>
	private static List<string> GetLayerFiles(TGIS_Layer layerToScan)
	{
		List<string> layerFiles = new List<string>();
		string directoryName = Path.GetDirectoryName(layerToScan.Path);
		string baseName = Path.GetFileNameWithoutExtension(layerToScan.Path).ToUpper();
		string fullName = baseName + Path.GetExtension(layerToScan.Path).ToUpper();
		string[] files = Directory.GetFiles(directoryName);
		for (int i = 0; i < files.Length; i++)
		{
			string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(files[i]);
			if (fileNameWithoutExtension.ToUpper().Equals(baseName) || fileNameWithoutExtension.ToUpper().Equals(fullName))
			{
				layerFiles.Add(files[i]);
			}
		}
		return layerFiles;
	}

	private List<string> GetCheckedFiles()
	{
		string value;
		List<string> checkedFiles = new List<string>();
		for (int i = 0; i < checkedListBoxFiles.Items.Count; i++)
		{
			if (checkedListBoxFiles.Items[i].Checked)
			{
				// Relies on the item's text being the full path added in the Load handler.
				value = checkedListBoxFiles.Items[i].ToString();
				checkedFiles.Add(value);
			}
		}
		return checkedFiles;
	}

	private void btnCancel_Click(object sender, EventArgs e)
	{
		Close();
	}

	private void FormDeleteLayer_Load(object sender, EventArgs e)
	{
		NUIManager.ApplyPalette(this);
		BackColor = NUIManager.Palette.Control;
		layer = formMain.GetCurrentLayer();
		checkedListBoxFiles.CheckBoxes = true;
		List<string> layerFiles = GetLayerFiles(layer);
		for (int i = 0; i < layerFiles.Count; i++)
		{
			checkedListBoxFiles.Items.Add(layerFiles[i]);
		}
		// Checked is set before the handler is attached, so the explicit call that follows is what
		// checks every item the first time.
		chkSelectAll.Checked = true;
		chkSelectAll.CheckedChanged += chkSelectAll_CheckedChanged;
		chkSelectAll_CheckedChanged(null, null);
	}

	private void chkSelectAll_CheckedChanged(object sender, EventArgs e)
	{
		for (int i = 0; i < checkedListBoxFiles.Items.Count; i++)
		{
			checkedListBoxFiles.Items[i].Checked = chkSelectAll.Checked;
		}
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
		this.checkedListBoxFiles = new ThemedListBox();
		this.label1 = new System.Windows.Forms.Label();
		this.btnOK = new Nevron.UI.WinForm.Controls.NButton();
		this.btnCancel = new Nevron.UI.WinForm.Controls.NButton();
		this.chkSelectAll = new Nevron.UI.WinForm.Controls.NCheckBox();
		this.SuspendLayout();
		this.checkedListBoxFiles.CheckBoxDataMember = "";
		this.checkedListBoxFiles.FormattingEnabled = true;
		this.checkedListBoxFiles.HorizontalScrollbar = true;
		this.checkedListBoxFiles.IntegralHeight = false;
		this.checkedListBoxFiles.Location = new System.Drawing.Point(24, 37);
		this.checkedListBoxFiles.Name = "checkedListBoxFiles";
		this.checkedListBoxFiles.Size = new System.Drawing.Size(742, 388);
		this.checkedListBoxFiles.TabIndex = 2;
		this.label1.AutoSize = true;
		this.label1.Location = new System.Drawing.Point(21, 21);
		this.label1.Name = "label1";
		this.label1.Size = new System.Drawing.Size(96, 13);
		this.label1.TabIndex = 11;
		this.label1.Text = "Files to be deleted:";
		this.btnOK.Location = new System.Drawing.Point(317, 440);
		this.btnOK.Name = "btnOK";
		this.btnOK.Size = new System.Drawing.Size(75, 23);
		this.btnOK.TabIndex = 0;
		this.btnOK.Text = "&OK";
		this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
		this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		this.btnCancel.Location = new System.Drawing.Point(398, 440);
		this.btnCancel.Name = "btnCancel";
		this.btnCancel.Size = new System.Drawing.Size(75, 23);
		this.btnCancel.TabIndex = 1;
		this.btnCancel.Text = "&Cancel";
		this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
		this.chkSelectAll.ButtonProperties.BorderOffset = 2;
		this.chkSelectAll.Location = new System.Drawing.Point(24, 440);
		this.chkSelectAll.Name = "chkSelectAll";
		this.chkSelectAll.Size = new System.Drawing.Size(83, 17);
		this.chkSelectAll.TabIndex = 5;
		this.chkSelectAll.Text = "Select all";
		base.AcceptButton = this.btnOK;
		base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		base.CancelButton = this.btnCancel;
		base.ClientSize = new System.Drawing.Size(790, 475);
		base.Controls.Add(this.chkSelectAll);
		base.Controls.Add(this.checkedListBoxFiles);
		base.Controls.Add(this.btnOK);
		base.Controls.Add(this.label1);
		base.Controls.Add(this.btnCancel);
		base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
		base.MaximizeBox = false;
		base.MinimizeBox = false;
		base.Name = "FormDeleteLayer";
		base.ShowIcon = false;
		base.ShowInTaskbar = false;
		base.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
		base.Load += new System.EventHandler(FormDeleteLayer_Load);
		this.ResumeLayout(false);
		this.PerformLayout();
	}
}

/*
 * Splits each polygon of the current vector layer into Voronoi cells grown from the point features
 * that fall inside it, shows the pieces in an embedded viewer, and on a second confirmation
 * replaces the original polygons with those pieces. The constructor and Load set up the options,
 * and Shown fills the point-layer list and builds three work layers in the embedded viewer:
 * Polygon, Point and Results. The first Analyze click runs PrepareAnalysis and then RunAnalysis,
 * which calls ProcessShape for each source polygon. ProcessShape collects points, builds and clips
 * the Voronoi cells, sets their attributes, and then either assigns outlets or generates names
 * before copying the pieces into Results. Subcatchment and runoff layers get outlet and naming
 * handling, while other layers get numeric and text attributes shared out by area. Static fields
 * keep the dialog's choices from one opening to the next.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using TatukGIS.NDK;

public class FormVoronoi : HelpAwareForm
{
	private const int FORM_STANDARD = 0;

	private const int FORM_MAXIMIZED = 1;

	/// <summary>
	/// Remembered across dialog instances; Shown restores it only when it is above 1 and within the
	/// item count, so the two fixed entries are never restored this way.
	/// </summary>
	private static int lastLayerIndex;

	/// <summary>
	/// These static defaults are saved in FormClosing and reapplied in Shown only for subcatchment
	/// or runoff layers.
	/// </summary>
	private static bool setOutletsDefault = true;

	private static bool renameDefault = true;

	/// <summary>
	/// Must be non-empty when names are derived from outlets, or PrepareAnalysis refuses to run.
	/// </summary>
	private static string namePrefix = "S";

	/// <summary>
	/// Starts as null; UpdateNamePreview and ReadNameAffixes both treat a null cell as no suffix.
	/// </summary>
	private static string nameSuffix;

	/// <summary>
	/// Index of the strip mode passed to FormRenumber.DeriveName when a name is built from an
	/// outlet.
	/// </summary>
	private static int stripModeIndex = 1;

	private FormMain formMain;

	/// <summary>
	/// Collects per-shape messages during a run; RunAnalysis writes it to the main log only when it
	/// is non-empty.
	/// </summary>
	private System.Text.StringBuilder log;

	private TGIS_LayerVector sourceLayer;

	/// <summary>
	/// Point layers searched for seed points, with known layers first and other layers after them;
	/// PrepareAnalysis narrows it to match the combo choice.
	/// </summary>
	private List<string> pointLayerNames;

	/// <summary>
	/// Source uid mapped to code 8; RemoveOriginalShapes never deletes a uid listed here.
	/// </summary>
	private Dictionary<long, int> skippedShapes;

	private bool isSubcatchmentLayer;

	private bool isRunoffLayer;

	/// <summary>
	/// Case-insensitive set of names that new names must avoid, with each key equal to its value;
	/// it is seeded with existing ids and grows as pieces are named.
	/// </summary>
	private Dictionary<string, string> usedNames;

	/// <summary>
	/// Filled only for layers that are neither subcatchment nor runoff, and drives
	/// ApportionAttributes.
	/// </summary>
	private Dictionary<string, TGIS_FieldType> fieldTypes;

	/// <summary>
	/// Source uids that yielded at least one piece; these are the shapes ApplyResults removes.
	/// </summary>
	private List<long> processedShapes;

	/// <summary>
	/// Set only when outlets are assigned and every listed point layer is a known layer.
	/// </summary>
	private bool hasTimeArray;

	/// <summary>
	/// When true, piece names are built from outlet node names instead of the automatic id
	/// sequence.
	/// </summary>
	private bool isPlaying;

	private System.ComponentModel.IContainer components;

	private Panel pnlMain;

	private ItemGridControl cmbLayer;

	private Label lblTitle;

	private Label timeLabel;

	private DataGridView gridSub;

	private ItemGridControl cmbStripSub;

	private Nevron.UI.WinForm.Controls.NCheckBox chkSelectedOnly;

	private Label lblSrcLyr;

	private Nevron.UI.WinForm.Controls.NButton btnAnalyze;

	private Nevron.UI.WinForm.Controls.NButton btnCancel;

	private TatukGIS.NDK.WinForms.TGIS_ViewerWnd GIS;

	private Panel pnlSub;

	private Nevron.UI.WinForm.Controls.NCheckBox chkRenameSub;

	private Nevron.UI.WinForm.Controls.NCheckBox chkSetOutlet;

	private Label lblLyr;

	private Label label2;

	private Panel pnlNonSub;

	private ItemGridControl cmbTextAttr;

	private Label label3;

	private ItemGridControl cmbNumAttr;

	private Label label1;

	public FormVoronoi(FormMain mainForm)
	{
		HelpTopic = 93;
		InitializeComponent();
		label3.Text = Localizer2.GetLocalizedString("1330");
		label1.Text = Localizer2.GetLocalizedString("1329");
		label2.Text = Localizer2.GetLocalizedString("7233");
		chkRenameSub.Text = Localizer2.GetLocalizedString("7234");
		chkSetOutlet.Text = Localizer2.GetLocalizedString("7235");
		chkSelectedOnly.Text = Localizer2.GetLocalizedString("1713");
		lblSrcLyr.Text = Localizer2.GetLocalizedString("6626");
		btnAnalyze.Text = Localizer2.GetLocalizedString("6799") + "...";
		btnCancel.Text = Localizer2.GetLocalizedString("3");
		formMain = mainForm;
		base.Owner = mainForm;
		if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
		{
			lblTitle.Font = new Font(base.Font.Name, base.Font.Size, FontStyle.Bold);
		}
		FormMain.ApplyButtonTheme(this);
		// Shrinks the client area to the Cancel button's corner plus a 12-pixel margin, which
		// leaves the designer-placed viewer at x 586 outside the visible area until the first run
		// moves it.
		base.ClientSize = new Size(btnCancel.Bounds.Right + 12, btnCancel.Bounds.Bottom + 12);
		base.Load += FormVoronoi_Load;
		btnAnalyze.Click += btnAnalyze_Click;
		base.Resize += FormVoronoi_Resize;
		base.FormClosing += FormVoronoi_FormClosing;
		base.Shown += FormVoronoi_Shown;
		// Four strip modes; the selected index is handed to FormRenumber.DeriveName through
		// GetUniqueName.
		cmbStripSub.items.AddTexts(new string[4]
		{
			Localizer2.GetLocalizedString("6811"),
			Localizer2.GetLocalizedString("6812"),
			Localizer2.GetLocalizedString("6813"),
			Localizer2.GetLocalizedString("6814")
		});
		cmbStripSub.SelectedIndex(stripModeIndex);
		FormRenumber.SetGridRowHeight(gridSub, cmbLayer.Height);
		InitializeNameGrid();
		gridSub.CellEndEdit += gridSub_CellEndEdit;
	}

	/// <summary>
	/// The grid holds one row whose cells are a label, the prefix, the suffix and a read-only
	/// preview in column 3; the row is sized to fill the grid below its header.
	/// </summary>
	private void InitializeNameGrid()
	{
		gridSub.Rows.Add();
		gridSub.Rows[0].Cells[0].Value = AppConstants.DisplayLabels()[0];
		gridSub.Rows[0].Cells[1].Value = namePrefix;
		gridSub.Rows[0].Cells[2].Value = nameSuffix;
		gridSub.Rows[0].Height = gridSub.Height - gridSub.ColumnHeadersHeight;
	}

	private void gridSub_CellEndEdit(object sender, DataGridViewCellEventArgs e)
	{
		UpdateNamePreview();
	}

	/// <summary>
	/// Builds a sample name by wrapping "0001" in the trimmed prefix and suffix; for example prefix
	/// "S" and suffix "_A" give "S0001_A". Because both parts are trimmed, a space can only come
	/// from inside the prefix or suffix (for example "S 1" gives "S 10001"), and the preview is
	/// then shown in red.
	/// </summary>
	private void UpdateNamePreview()
	{
		if (gridSub.Rows.Count == 1)
		{
			string preview = "0001";
			if (gridSub.Rows[0].Cells[1].Value != null)
			{
				preview = gridSub.Rows[0].Cells[1].Value.ToString().Trim() + preview;
			}
			if (gridSub.Rows[0].Cells[2].Value != null)
			{
				preview += gridSub.Rows[0].Cells[2].Value.ToString().Trim();
			}
			gridSub.Rows[0].Cells[3].Value = preview;
			DataGridViewCellStyle style = gridSub.Rows[0].Cells[3].Style;
			if (preview.IndexOf(' ') > 0)
			{
				style.ForeColor = Color.Red;
			}
			else
			{
				style.ForeColor = Nevron.UI.WinForm.Controls.NUIManager.Palette.ControlText;
			}
		}
	}

	/// <summary>
	/// Saves the options only when their controls are enabled, so a disabled, auto-unchecked box
	/// does not overwrite the remembered default; the prefix and suffix are kept only when renaming
	/// was available.
	/// </summary>
	private void FormVoronoi_FormClosing(object sender, FormClosingEventArgs e)
	{
		lastLayerIndex = cmbLayer.SelectedIndex();
		if (chkSetOutlet.Enabled)
		{
			setOutletsDefault = chkSetOutlet.Checked;
			if (chkRenameSub.Enabled)
			{
				renameDefault = chkRenameSub.Checked;
				stripModeIndex = cmbStripSub.SelectedIndex();
				ReadNameAffixes();
			}
		}
		GIS.Close();
	}

	/// <summary>
	/// A null cell becomes an empty string; any other value is stored trimmed.
	/// </summary>
	private void ReadNameAffixes()
	{
		if (gridSub.Rows[0].Cells[1].Value == null)
		{
			namePrefix = string.Empty;
		}
		else
		{
			namePrefix = gridSub.Rows[0].Cells[1].Value.ToString().Trim();
		}
		if (gridSub.Rows[0].Cells[2].Value == null)
		{
			nameSuffix = string.Empty;
		}
		else
		{
			nameSuffix = gridSub.Rows[0].Cells[2].Value.ToString().Trim();
		}
	}

	/// <summary>
	/// Acts only in preview mode, which starts once a run has set the Analyze text. The viewer
	/// fills the client area minus 12 horizontally and minus 18 plus the button height vertically,
	/// and the buttons sit 6 below it, aligned to the right with a 6 gap.
	/// </summary>
	private void FormVoronoi_Resize(object sender, EventArgs e)
	{
		if (btnAnalyze.Text == AppConstants.ErrorDialogTitle)
		{
			GIS.Width = base.ClientSize.Width - AppHelpers.ScaleHorizontal(12);
			GIS.Height = base.ClientSize.Height - AppHelpers.ScaleVertical(18) - btnAnalyze.Height;
			int y = GIS.Height + GIS.Location.Y + AppHelpers.ScaleVertical(6);
			int x = base.ClientSize.Width - AppHelpers.ScaleHorizontal(6) - btnCancel.Width;
			btnCancel.Location = new Point(x, y);
			x = x - AppHelpers.ScaleHorizontal(6) - btnAnalyze.Width;
			btnAnalyze.Location = new Point(x, y);
		}
	}

	private void FormVoronoi_Load(object sender, EventArgs e)
	{
		Nevron.UI.WinForm.Controls.NUIManager.ApplyPalette(this);
		base.BackColor = Nevron.UI.WinForm.Controls.NUIManager.Palette.Control;
		AppHelpers.ResizeCheckAndRadioButtons(pnlSub);
		AppHelpers.ResizeCheckAndRadioButtons(pnlMain);
		base.Text = Localizer2.GetLocalizedString("7236");
		lblTitle.Text = Localizer2.GetLocalizedString("7237");
		timeLabel.Text = Localizer2.GetLocalizedString("7238");
		cmbNumAttr.items.AddText(Localizer2.GetLocalizedString("1335"));
		cmbNumAttr.items.AddText(Localizer2.GetLocalizedString("7239"));
		cmbNumAttr.items.AddText(Localizer2.GetLocalizedString("1337"));
		// Numeric index 1 is the area-proportional split in ApportionAttributes, and text index 0
		// copies values unchanged.
		cmbNumAttr.SelectedIndex(1);
		cmbTextAttr.items.AddText(Localizer2.GetLocalizedString("1335"));
		cmbTextAttr.items.AddText(Localizer2.GetLocalizedString("1337"));
		cmbTextAttr.SelectedIndex(0);
		// Both option panels share one spot, and only one of them stays visible depending on the
		// layer kind.
		pnlNonSub.Location = pnlSub.Location;
		sourceLayer = (TGIS_LayerVector)formMain.GetCurrentLayer();
		// The layer counts as a subcatchment layer only under the SWMM engine and when its name
		// index is 0.
		isSubcatchmentLayer = formMain.IsSwmmEngine() && formMain.GetLayerNameIndex(sourceLayer.Name) == 0;
		isRunoffLayer = formMain.GetRunoffSettings().IsSubcatchmentLayer(sourceLayer);
		lblLyr.Text = sourceLayer.Name;
		if (!isSubcatchmentLayer && !isRunoffLayer)
		{
			pnlSub.Visible = false;
		}
		else
		{
			pnlNonSub.Visible = false;
		}
		// Moves the layer name and combo to the right when the localized label2 text is wider than
		// the designer space.
		int x = label2.Bounds.Right + 6;
		if (x > lblLyr.Location.X)
		{
			lblLyr.Location = new Point(x, lblLyr.Location.Y);
			cmbLayer.Location = new Point(x, cmbLayer.Location.Y);
		}
		// Widens the panel and form when the localized description is wider than the form, then
		// right-aligns both buttons again.
		x = timeLabel.Bounds.Right + 12;
		if (x > base.ClientSize.Width)
		{
			pnlMain.Width = x;
			base.ClientSize = new Size(x, base.ClientSize.Height);
			x = x - 12 - btnCancel.Width;
			btnCancel.Location = new Point(x, btnCancel.Location.Y);
			x = x - 6 - btnAnalyze.Width;
			btnAnalyze.Location = new Point(x, btnAnalyze.Location.Y);
		}
		// Converts cmbLayer's form-panel x coordinate into pnlSub coordinates so the strip combo
		// lines up with it.
		cmbStripSub.Location = new Point(cmbLayer.Location.X - pnlSub.Location.X, cmbStripSub.Location.Y);
	}

	/// <summary>
	/// Runs after the form is painted so that a failure can be reported and the dialog closed. On
	/// an exception the error is shown and the form closes.
	/// </summary>
	private void FormVoronoi_Shown(object sender, EventArgs e)
	{
		try
		{
			Refresh();
			// The selected-only option is enabled, and checked by default, only when the source
			// layer has a selection.
			List<long> selectedIds = AppHelpers.GetSelectedShapeIds(sourceLayer);
			chkSelectedOnly.Enabled = false;
			if (selectedIds.Count > 0)
			{
				chkSelectedOnly.Checked = true;
				chkSelectedOnly.Enabled = true;
			}
			// The combo entries at index 0 and 1 are fixed choices; point layers follow from index
			// 2.
			cmbLayer.items.AddText(Localizer2.GetLocalizedString("7240"));
			string legacyTitle = ModelConstants.ToLegacyTitle(Localizer2.GetLocalizedString("7241"), false);
			cmbLayer.items.AddText(legacyTitle);
			LoadPointLayers();
			// With no point layer available there is nothing to seed cells from, so the dialog
			// closes.
			if (pointLayerNames.Count == 0)
			{
				FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("7242"), MessageBoxIcon.Hand);
				Close();
				return;
			}
			if (!isSubcatchmentLayer && !isRunoffLayer)
			{
				cmbLayer.SelectedIndex(0);
			}
			else
			{
				cmbLayer.SelectedIndex(1);
			}
			if (lastLayerIndex > 1 && lastLayerIndex < cmbLayer.items.method_2())
			{
				cmbLayer.SelectedIndex(lastLayerIndex);
			}
			// The handler is attached after the programmatic selections and invoked once
			// explicitly below, after the work layers exist.
			cmbLayer.SelectedIndexChanged(cmbLayer_SelectedIndexChanged);
			pnlSub.Enabled = isSubcatchmentLayer || isRunoffLayer;
			if (isSubcatchmentLayer || isRunoffLayer)
			{
				chkSetOutlet.Checked = setOutletsDefault;
				chkRenameSub.Checked = renameDefault;
				gridSub.Rows[0].Cells[1].Value = namePrefix;
				gridSub.Rows[0].Cells[2].Value = nameSuffix;
			}
			UpdateNamePreview();
			// CreatePointLayer reads pointLayerNames[0], so it must run after LoadPointLayers and
			// the empty check.
			CreatePolygonLayer();
			CreatePointLayer();
			CreateResultsLayer();
			GIS.CS = sourceLayer.CS;
			ActiveControl = btnAnalyze;
			cmbLayer_SelectedIndexChanged(null, null);
			// The handlers are wired after the initial checked states are set, and the manual
			// calls below then sync the dependent controls once.
			chkRenameSub.CheckedChanged += chkRenameSub_CheckedChanged;
			chkSetOutlet.CheckedChanged += chkSetOutlet_CheckedChanged;
			chkSetOutlet.EnabledChanged += chkSetOutlet_EnabledChanged;
			chkRenameSub.EnabledChanged += chkRenameSub_EnabledChanged;
			if (chkSetOutlet.Enabled)
			{
				chkSetOutlet_CheckedChanged(null, null);
			}
			if (chkRenameSub.Enabled)
			{
				chkRenameSub_CheckedChanged(null, null);
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
			Close();
		}
	}

	/// <summary>
	/// Accepts vector layers from the main viewer that have a file path and a point or multipoint
	/// shape type. Known layers are loaded into the combo first, and the others are appended
	/// afterwards as plain text.
	/// </summary>
	private void LoadPointLayers()
	{
		pointLayerNames = new List<string>();
		List<string> otherNames = new List<string>();
		for (int i = 0; i < formMain.tgis_ViewerWnd_0.Items.Count; i++)
		{
			TGIS_LayerVector layer = formMain.tgis_ViewerWnd_0.Items[i] as TGIS_LayerVector;
			if (layer != null && !string.IsNullOrEmpty(layer.Path) && (VectorLayerExtensions.HasShapeTypeFlags(layer.DefaultShapeType, TGIS_ShapeType.Point) || layer.DefaultShapeType == TGIS_ShapeType.MultiPoint))
			{
				if (formMain.IsKnownLayerName(layer.Name))
				{
					cmbLayer.LoadLayer(layer);
					pointLayerNames.Add(layer.Name);
				}
				else
				{
					otherNames.Add(layer.Name);
				}
			}
		}
		if (otherNames.Count > 0)
		{
			cmbLayer.items.AddTexts(otherNames.ToArray());
			pointLayerNames.AddRange(otherNames);
		}
	}

	/// <summary>
	/// Holds the in-memory copy of the polygon currently being split; CollectPoints adds it and
	/// ClearWorkLayers empties it.
	/// </summary>
	private void CreatePolygonLayer()
	{
		TGIS_LayerVector layer = new TGIS_LayerVector();
		layer.Name = "Polygon";
		layer.DefaultShapeType = TGIS_ShapeType.Polygon;
		layer.CS = sourceLayer.CS;
		formMain.AddLayerMarshalled(GIS, layer, false);
	}

	/// <summary>
	/// A shapefile in the temp folder that receives the seed points for one polygon at a time. It
	/// is first filled by importing the first point layer, whose shapes ClearWorkLayers removes
	/// before each polygon. The layer is fetched again from the viewer after adding, and a
	/// 255-character Name field is ensured for outlet names.
	/// </summary>
	private void CreatePointLayer()
	{
		TGIS_LayerVector layer = new TGIS_LayerVector();
		layer.Name = "Point";
		layer.DefaultShapeType = TGIS_ShapeType.Point;
		string path = System.IO.Path.GetTempPath();
		if (!path.EndsWith("\\"))
		{
			path += "\\";
		}
		path += "Voronoi.shp";
		layer = (TGIS_LayerVector)(object)TGIS_Utils.GisCreateLayer(layer.Name, path);
		layer.Path = path;
		TGIS_LayerVector firstPointLayer = (TGIS_LayerVector)(object)formMain.tgis_ViewerWnd_0.Get(pointLayerNames[0]);
		layer.ImportLayer(firstPointLayer, firstPointLayer.Extent, TGIS_ShapeType.Point, "", false);
		formMain.AddLayerMarshalled(GIS, layer, false);
		layer = (TGIS_LayerVector)(object)GIS.Get(layer.Name);
		layer.DefaultShapeType = TGIS_ShapeType.Point;
		layer.CS = sourceLayer.CS;
		if (layer.FindFieldInternal("Name") < 0)
		{
			layer.AddField("Name", TGIS_FieldType.String, 255, 0);
		}
	}

	/// <summary>
	/// Accumulates every piece of every polygon, using the source layer's field structure so
	/// CopyFields can match fields by name.
	/// </summary>
	private void CreateResultsLayer()
	{
		TGIS_LayerVector layer = new TGIS_LayerVector();
		layer.Name = "Results";
		layer.DefaultShapeType = TGIS_ShapeType.Polygon;
		layer.ImportStructure(sourceLayer);
		layer.CS = sourceLayer.CS;
		formMain.AddLayerMarshalled(GIS, layer, false);
	}

	/// <summary>
	/// Disabling either box unchecks it. Together with the CheckedChanged handlers, this chain
	/// means that clearing outlets disables renaming, which unchecks it and disables the grid and
	/// strip combo.
	/// </summary>
	private void chkRenameSub_EnabledChanged(object sender, EventArgs e)
	{
		if (!chkRenameSub.Enabled)
		{
			chkRenameSub.Checked = false;
		}
	}

	private void chkSetOutlet_EnabledChanged(object sender, EventArgs e)
	{
		if (!chkSetOutlet.Enabled)
		{
			chkSetOutlet.Checked = false;
		}
	}

	/// <summary>
	/// Renaming from outlets is available only while outlet assignment is checked.
	/// </summary>
	private void chkSetOutlet_CheckedChanged(object sender, EventArgs e)
	{
		chkRenameSub.Enabled = chkSetOutlet.Checked;
	}

	private void chkRenameSub_CheckedChanged(object sender, EventArgs e)
	{
		gridSub.Enabled = chkRenameSub.Checked;
		cmbStripSub.Enabled = chkRenameSub.Checked;
	}

	/// <summary>
	/// Index 0 always disables the subcatchment options. Index 1 needs the SWMM engine, and a
	/// specific layer needs the SWMM engine and a known layer name. Disabling pnlSub also disables
	/// its children, so their EnabledChanged handlers uncheck the boxes.
	/// </summary>
	private void cmbLayer_SelectedIndexChanged(object sender, EventArgs e)
	{
		bool enableRename;
		if (cmbLayer.SelectedIndex() == 0)
		{
			enableRename = false;
		}
		else if (cmbLayer.SelectedIndex() == 1)
		{
			enableRename = formMain.IsSwmmEngine();
		}
		else
		{
			enableRename = formMain.IsSwmmEngine() && formMain.IsKnownLayerName(cmbLayer.Text);
		}
		pnlSub.Enabled = enableRename;
		if (chkRenameSub.Enabled)
		{
			chkRenameSub_CheckedChanged(null, null);
		}
	}

	/// <summary>
	/// The button has two roles. Before a run it analyses and switches the form to preview mode;
	/// after a run, when its text equals AppConstants.ErrorDialogTitle, it applies the results.
	/// </summary>
	private void btnAnalyze_Click(object sender, EventArgs e)
	{
		if (btnAnalyze.Text == AppConstants.ErrorDialogTitle)
		{
			// Applies the results with the form disabled only when neither run-manager check
			// returns true; otherwise ShowHelp is called and the form stays open.
			if (!formMain.GetRealtimeRunManager().method_0() && !formMain.GetRealtimeRunManager().method_1())
			{
				Enabled = false;
				ApplyResults();
				Enabled = true;
				Close();
			}
			else
			{
				formMain.GetRealtimeRunManager().ShowHelp();
			}
			return;
		}
		try
		{
			AppHelpers.ShowWaitCursor();
			hasTimeArray = false;
			isPlaying = false;
			// A false result returns early, and the finally block still restores the cursor.
			if (!PrepareAnalysis())
			{
				return;
			}
			RunAnalysis();
			pnlMain.Visible = false;
			FormBorderStyle = FormBorderStyle.Sizable;
			MaximizeBox = true;
			GIS.Location = AppHelpers.ScalePoint(6, 6);
			btnAnalyze.Text = AppConstants.ErrorDialogTitle;
			Size = AppHelpers.ScaleDimensions(800, 600);
			// Centres the scaled 800x600 window on the primary screen's working area; for example,
			// a 1920x1040 area gives (560, 220).
			int x = (Screen.PrimaryScreen.WorkingArea.Width - Width) / 2;
			int y = (Screen.PrimaryScreen.WorkingArea.Height - Height) / 2;
			Location = new Point(x, y);
			Text = Localizer2.GetLocalizedString("7243");
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		finally
		{
			AppHelpers.ResetCursor();
		}
	}

	/// <summary>
	/// Narrows pointLayerNames to the combo choice. Index 1 keeps only known layers, stepping i
	/// back after each removal so the shifted item is checked; index 2 and above keep only the
	/// chosen layer; index 0 keeps all. It then prepares field types or outlet flags, checks the
	/// prefix and seeds usedNames. A false return stops the run.
	/// </summary>
	private bool PrepareAnalysis()
	{
		int i;
		if (cmbLayer.SelectedIndex() == 1)
		{
			i = 0;
			for (; i < pointLayerNames.Count; i++)
			{
				if (!formMain.IsKnownLayerName(pointLayerNames[i]))
				{
					pointLayerNames.RemoveAt(i);
					i--;
				}
			}
		}
		else if (cmbLayer.SelectedIndex() != 0)
		{
			pointLayerNames.Clear();
			pointLayerNames.Add(cmbLayer.Text);
		}
		if (!isSubcatchmentLayer && !isRunoffLayer)
		{
			// Uses a case-insensitive map that skips deleted fields and later duplicates of a
			// name.
			fieldTypes = new Dictionary<string, TGIS_FieldType>(StringComparer.InvariantCultureIgnoreCase);
			for (i = 0; i < sourceLayer.Fields.Count; i++)
			{
				TGIS_FieldInfo fieldInfo = sourceLayer.FieldInfo(i);
				if (!fieldInfo.Deleted && !fieldTypes.ContainsKey(fieldInfo.Name))
				{
					fieldTypes.Add(fieldInfo.Name, fieldInfo.FieldType);
				}
			}
		}
		else
		{
			// Counts the leading known layers; i reaches the count only when every listed layer is
			// known.
			for (i = 0; i < pointLayerNames.Count && formMain.IsKnownLayerName(pointLayerNames[i]); i++)
			{
			}
			hasTimeArray = chkSetOutlet.Checked && i >= pointLayerNames.Count;
			if (hasTimeArray)
			{
				isPlaying = chkRenameSub.Checked && i >= pointLayerNames.Count;
			}
		}
		if (isPlaying)
		{
			ReadNameAffixes();
			if (string.IsNullOrEmpty(namePrefix))
			{
				FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("6842"), MessageBoxIcon.Hand);
				return false;
			}
		}
		// Existing ids are reserved: subcatchment ids from project list 3, or runoff shape ids.
		usedNames = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
		if (isSubcatchmentLayer)
		{
			foreach (string key in formMain.GetProject().Lists[3].Keys)
			{
				usedNames.Add(key, key);
			}
		}
		else if (isRunoffLayer)
		{
			foreach (string key2 in formMain.GetRunoffSettings().GetShapeIds().Keys)
			{
				usedNames.Add(key2, key2);
			}
		}
		return true;
	}

	/// <summary>
	/// Rebuilds the per-run state, processes either the selected shapes or all shapes, and then
	/// tidies the work layers, colours the pieces, zooms and reports.
	/// </summary>
	private void RunAnalysis()
	{
		skippedShapes = new Dictionary<long, int>();
		log = new System.Text.StringBuilder();
		processedShapes = new List<long>();
		List<long> shapeIds;
		if (chkSelectedOnly.Enabled && chkSelectedOnly.Checked)
		{
			shapeIds = AppHelpers.GetSelectedShapeIds(sourceLayer);
		}
		else
		{
			shapeIds = AppHelpers.GetAllShapeIds(sourceLayer);
		}
		if (isSubcatchmentLayer)
		{
			// Restarts the subcatchment id sequence at 1; GetUniqueName then skips ids already in
			// usedNames or on the map.
			formMain.GetProject().IDPrefix[3].NextID = 1;
		}
		formMain.SetProgressBar(Localizer2.GetLocalizedString("7244"), shapeIds.Count);
		// The bar advances once sinceStep exceeds count/100; 250 shapes give a step of 2 and an
		// update every third shape, and fewer than 100 shapes update on every shape.
		int progressStep = shapeIds.Count / 100;
		int sinceStep = 0;
		for (int i = 0; i < shapeIds.Count; i++)
		{
			sinceStep++;
			if (sinceStep > progressStep)
			{
				formMain.Step(i);
				sinceStep = 0;
			}
			ProcessShape(shapeIds[i]);
		}
		ClearWorkLayers();
		ColorResults();
		GIS.FullExtent();
		ViewerExtensions.InvalidateMapSafe(GIS);
		formMain.CloseBar();
		string logText = log.ToString();
		if (!string.IsNullOrEmpty(logText))
		{
			formMain.WriteLogMessage(logText, Text);
		}
	}

	/// <summary>
	/// Colours each piece only when there are fewer than 100 of them. Each colour comes from its
	/// index as a seed, so repeated runs give the same colours, and IgnoreShapeParams is turned off
	/// so these per-shape colours are drawn.
	/// </summary>
	private void ColorResults()
	{
		List<long> shapeIds = AppHelpers.GetAllShapeIds(GetResultsLayer());
		if (shapeIds.Count < 100)
		{
			TGIS_LayerVector resultsLayer = GetResultsLayer();
			resultsLayer.IgnoreShapeParams = false;
			for (int i = 0; i < shapeIds.Count; i++)
			{
				((TGIS_ParamsFeature)resultsLayer.GetShape(shapeIds[i]).Params.Area).Color = ConversionExtensions.ToTatukColor(AppHelpers.RandomColorFromSeed(i));
			}
		}
	}

	/// <summary>
	/// Handles one source polygon from start to finish; returns early and leaves the shape
	/// untouched when BuildVoronoi reports too few points.
	/// </summary>
	private void ProcessShape(long shapeUid)
	{
		ClearWorkLayers();
		string name = null;
		TGIS_Shape shape = sourceLayer.GetShape(shapeUid).MakeEditable();
		TGIS_ShapePolygon polygon = CollectPoints(shape);
		if (!BuildVoronoi(polygon, shapeUid))
		{
			return;
		}
		TGIS_LayerVector layer = GetVoronoiLayer();
		SetAreaAttributes(layer, shape);
		if (isSubcatchmentLayer || isRunoffLayer)
		{
			// Releases the original name so the generated sequence may reuse it for a piece.
			name = ((shape != null) ? ShapeExtensions.GetName(shape) : null);
			if (usedNames.ContainsKey(name))
			{
				usedNames.Remove(name);
			}
		}
		if (hasTimeArray)
		{
			AssignOutlets(layer);
		}
		else if (isSubcatchmentLayer || isRunoffLayer)
		{
			AssignNewNames(layer);
		}
		List<long> pieceIds = AppHelpers.GetAllShapeIds(layer);
		if (pieceIds.Count == 0)
		{
			// A polygon whose cells all vanished is marked skipped and is kept in the source
			// layer.
			skippedShapes.Add(shapeUid, 8);
		}
		else
		{
			processedShapes.Add(shapeUid);
		}
		CopyToResults(layer, pieceIds);
		// The Voronoi layer is deleted here so that the next polygon builds a fresh one.
		GIS.Delete(layer.Name);
	}

	/// <summary>
	/// Needs at least two seed points; otherwise it logs the uid and count and marks the shape
	/// skipped. It builds a TGIS_LayerVoronoi from the points within the polygon's extent, fetches
	/// it again from the viewer, gives it the source fields, and clips its cells.
	/// </summary>
	private bool BuildVoronoi(TGIS_ShapePolygon polygon, long shapeUid)
	{
		string name = "Voronoi";
		TGIS_LayerVector layer = GetPointLayer();
		List<long> pointIds = AppHelpers.GetAllShapeIds(layer);
		if (pointIds.Count < 2)
		{
			log.AppendLine(string.Format(Localizer2.GetLocalizedString("7245"), shapeUid, pointIds.Count));
			skippedShapes.Add(shapeUid, 8);
			return false;
		}
		if (GIS.Get(name) != null)
		{
			GIS.Delete(name);
		}
		GIS.FullExtent();
		ViewerExtensions.InvalidateMapSafe(GIS);
		TGIS_LayerVector voronoiLayer = new TGIS_LayerVoronoi();
		voronoiLayer.Name = name;
		voronoiLayer.ImportLayer(layer, polygon.Extent, TGIS_ShapeType.Unknown, "", false);
		formMain.AddLayerMarshalled(GIS, voronoiLayer, false);
		ViewerExtensions.InvalidateMapSafe(GIS);
		voronoiLayer = (TGIS_LayerVector)(object)GIS.Get(name);
		voronoiLayer.ImportStructure(sourceLayer);
		ClipToPolygon(voronoiLayer, polygon);
		return true;
	}

	private TGIS_LayerVector GetVoronoiLayer()
	{
		string name = "Voronoi";
		return (TGIS_LayerVector)(object)GIS.Get(name);
	}

	private TGIS_LayerVector GetPointLayer()
	{
		return (TGIS_LayerVector)(object)GIS.Get("Point");
	}

	private TGIS_LayerVector GetResultsLayer()
	{
		return (TGIS_LayerVector)(object)GIS.Get("Results");
	}

	/// <summary>
	/// Gives each piece the next free automatic id and reserves it at once so later pieces skip it.
	/// </summary>
	private void AssignNewNames(TGIS_LayerVector layer)
	{
		List<long> shapeIds = AppHelpers.GetAllShapeIds(layer);
		for (int i = 0; i < shapeIds.Count; i++)
		{
			TGIS_Shape shape = layer.GetShape(shapeIds[i]).MakeEditable();
			string name = GetUniqueName(null, false);
			shape.SetField("Name", name);
			usedNames.Add(name, name);
		}
	}

	/// <summary>
	/// Adds each piece's geometry to Results and then copies its field values onto the new shape.
	/// </summary>
	private void CopyToResults(TGIS_LayerVector layer, List<long> shapeIds)
	{
		TGIS_LayerVector resultsLayer = GetResultsLayer();
		for (int i = 0; i < shapeIds.Count; i++)
		{
			TGIS_Shape shape = layer.GetShape(shapeIds[i]).MakeEditable();
			resultsLayer.AddShape(shape).MakeEditable().CopyFields(shape);
		}
	}

	/// <summary>
	/// Cell ids are gathered before the loop, so clipped shapes added during the loop are not
	/// visited again. A cell is replaced only when clipping reduced it; for example a cell of area
	/// 10 clipped to 6 is swapped, while a cell wholly inside the polygon keeps equal areas and
	/// stays.
	/// </summary>
	private void ClipToPolygon(TGIS_LayerVector layer, TGIS_ShapePolygon polygon)
	{
		List<long> cellIds = AppHelpers.GetAllShapeIds(layer);
		for (int i = 0; i < cellIds.Count; i++)
		{
			TGIS_Shape cell = layer.GetShape(cellIds[i]);
			cell = cell.MakeEditable();
			double cellArea = cell.Area();
			TGIS_Shape clipped = polygon.Intersection(cell, true);
			double clippedArea = clipped.Area();
			if (cellArea > clippedArea)
			{
				layer.Delete(cellIds[i]);
				layer.AddShape(clipped);
			}
		}
	}

	/// <summary>
	/// Copies the source shape into the Polygon work layer and searches each listed point layer in
	/// the main viewer. It uses the shape's extent, or its projected extent when reprojection is
	/// needed, with the DE-9IM pattern "T********". Each hit's centroid is converted to the source
	/// CS when needed, checked again with a point-in-polygon test, and then added to the Point work
	/// layer. The editable polygon copy is returned.
	/// </summary>
	private TGIS_ShapePolygon CollectPoints(TGIS_Shape shape)
	{
		TGIS_LayerVector pointLayer = GetPointLayer();
		TGIS_Shape shapeCopy = ((TGIS_LayerVector)(object)GIS.Get("Polygon")).AddShape(shape);
		TGIS_ShapePolygon polygon = (TGIS_ShapePolygon)(object)shapeCopy.MakeEditable();
		bool reproject = VectorLayerExtensions.IsReprojectionNeeded(sourceLayer);
		for (int i = 0; i < pointLayerNames.Count; i++)
		{
			TGIS_LayerVector sourcePoints = (TGIS_LayerVector)(object)formMain.tgis_ViewerWnd_0.Get(pointLayerNames[i]);
			if (sourcePoints == null)
			{
				continue;
			}
			TGIS_Extent extent;
			if (reproject)
			{
				extent = shape.ProjectedExtent;
			}
			else
			{
				extent = shape.Extent;
			}
			for (TGIS_Shape found = sourcePoints.FindFirst(extent, "", polygon, "T********", true); found != null; found = sourcePoints.FindNext())
			{
				found = found.MakeEditable();
				TGIS_Point ptg = found.Centroid();
				if (reproject)
				{
					ptg = sourceLayer.CS.FromCS(formMain.tgis_ViewerWnd_0.CS, ptg);
				}
				if (TGIS_Utils.GisIsPointInsidePolygon(ptg, polygon))
				{
					shapeCopy = pointLayer.CreateShape(TGIS_ShapeType.Point);
					shapeCopy.Lock(TGIS_Lock.Projection);
					shapeCopy.AddPart();
					shapeCopy.AddPoint(ptg);
					shapeCopy.Unlock();
					shapeCopy = shapeCopy.MakeEditable();
					// Point names are copied only when they will become outlets.
					if (hasTimeArray)
					{
						shapeCopy.SetField("Name", found.GetField("Name"));
					}
				}
			}
		}
		ProjectFile.SaveLayerSafely(pointLayer);
		return polygon;
	}

	/// <summary>
	/// For each seed point, it finds the piece under the point's centroid within a tolerance of 1.0
	/// / GIS.Zoom, sets that piece's Outlet to the point's name, and names the piece. If two points
	/// land in the same piece, the later one overwrites Outlet and Name, but both names stay
	/// reserved. Pieces that no point reached are named by NameUnassigned.
	/// </summary>
	private void AssignOutlets(TGIS_LayerVector layer)
	{
		TGIS_LayerVector pointLayer = GetPointLayer();
		List<long> pointIds = AppHelpers.GetAllShapeIds(pointLayer);
		Dictionary<long, int> unassigned = BuildUidIndex(layer);
		for (int i = 0; i < pointIds.Count; i++)
		{
			TGIS_Shape shape = pointLayer.GetShape(pointIds[i]);
			shape = shape.MakeEditable();
			string name = ((shape != null) ? ShapeExtensions.GetName(shape) : null);
			TGIS_Point centroid = shape.Centroid();
			shape = layer.Locate(centroid, 1.0 / GIS.Zoom);
			if (shape == null)
			{
				log.AppendLine($"No subcatchment found for node {name}.");
				continue;
			}
			shape = shape.MakeEditable();
			shape.SetField("Outlet", name);
			if (unassigned.ContainsKey(shape.Uid))
			{
				unassigned.Remove(shape.Uid);
			}
			name = GetUniqueName(name, isPlaying);
			shape.SetField("Name", name);
			usedNames.Add(name, name);
		}
		NameUnassigned(unassigned, layer);
	}

	/// <summary>
	/// Logs how many pieces got no outlet and gives each one an automatic id.
	/// </summary>
	private void NameUnassigned(Dictionary<long, int> unassigned, TGIS_LayerVector layer)
	{
		if (unassigned.Count > 0)
		{
			log.AppendLine($"{unassigned.Count} subcatchments' outlet not assigned.");
			foreach (long key in unassigned.Keys)
			{
				int shapeId = (int)key;
				TGIS_Shape shape = layer.GetShape(shapeId).MakeEditable();
				string name = GetUniqueName(null, false);
				shape.SetField("Name", name);
				usedNames.Add(name, name);
			}
		}
	}

	/// <summary>
	/// Maps each piece uid to its position; AssignOutlets uses only the keys, as the set of pieces
	/// still without an outlet.
	/// </summary>
	private Dictionary<long, int> BuildUidIndex(TGIS_LayerVector layer)
	{
		Dictionary<long, int> indexByUid = new Dictionary<long, int>();
		List<long> shapeIds = AppHelpers.GetAllShapeIds(layer);
		for (int i = 0; i < shapeIds.Count; i++)
		{
			indexByUid.Add(shapeIds[i], i);
		}
		return indexByUid;
	}

	/// <summary>
	/// Copies every source field onto each piece. Plain layers then go to ApportionAttributes.
	/// Subcatchment or runoff pieces get Area either formatted from their geometry, when the
	/// settings flag is on, or as the stored area scaled by geometric share: stored 12.5 on a piece
	/// covering 30 percent gives 3.75. They also get X and Y from the piece's centroid.
	/// </summary>
	private void SetAreaAttributes(TGIS_LayerVector layer, TGIS_Shape source)
	{
		double sourceArea = source.Area();
		double storedArea = AppHelpers.ToDoubleOrZero(source.GetField("Area"));
		List<long> pieceIds = AppHelpers.GetAllShapeIds(layer);
		for (int i = 0; i < pieceIds.Count; i++)
		{
			TGIS_Shape piece = layer.GetShape(pieceIds[i]);
			piece = piece.MakeEditable();
			piece.CopyFields(source);
			if (!isSubcatchmentLayer && !isRunoffLayer)
			{
				ApportionAttributes(piece, source);
				continue;
			}
			string value;
			if (formMain.GetSettingsFlag())
			{
				value = ShapeMeasures.FormatArea(piece);
			}
			else
			{
				value = Math.Round(storedArea * piece.Area() / sourceArea, 5).ToString();
			}
			piece.SetField("Area", value);
			piece.SetField("X", piece.Centroid().X);
			piece.SetField("Y", piece.Centroid().Y);
		}
	}

	/// <summary>
	/// For numbers, mode 0 copies the value, mode 1 scales it by the area share and rounds to 3
	/// places (100 on a piece of 250 out of 1000 gives 25), and mode 2 writes "0". For text, mode 0
	/// copies the value and the other mode clears it.
	/// </summary>
	private void ApportionAttributes(TGIS_Shape target, TGIS_Shape source)
	{
		double sourceArea = source.Area();
		foreach (KeyValuePair<string, TGIS_FieldType> item in fieldTypes)
		{
			if (item.Value == TGIS_FieldType.Number || item.Value == TGIS_FieldType.Float)
			{
				if (cmbNumAttr.SelectedIndex() == 0)
				{
					string value = AppHelpers.GetShapeFieldString(source, item.Key);
					target.SetField(item.Key, value);
					continue;
				}
				if (cmbNumAttr.SelectedIndex() == 1)
				{
					double value2 = AppHelpers.ToDoubleOrZero(source.GetField(item.Key));
					value2 = value2 * target.Area() / sourceArea;
					value2 = Math.Round(value2, 3);
					target.SetField(item.Key, value2);
					continue;
				}
				target.SetField(item.Key, "0");
			}
			else if (cmbTextAttr.SelectedIndex() == 0)
			{
				string value = AppHelpers.GetShapeFieldString(source, item.Key);
				target.SetField(item.Key, value);
			}
			else
			{
				target.SetField(item.Key, string.Empty);
			}
		}
	}

	/// <summary>
	/// Wraps the derived name in the saved prefix and suffix; if DeriveName returns "J12" with
	/// prefix "S" and no suffix, the result is "SJ12".
	/// </summary>
	private string BuildNameFromOutlet(string outletName, int stripMode)
	{
		string name = FormRenumber.DeriveName(outletName, stripMode);
		if (!string.IsNullOrEmpty(namePrefix))
		{
			name = namePrefix + name;
		}
		if (!string.IsNullOrEmpty(nameSuffix))
		{
			name += nameSuffix;
		}
		return name;
	}

	/// <summary>
	/// Outlet names get "_i" appended to the current name until the result is free, so the suffixes
	/// build on each other: "S5" taken gives "S5_1", and if that is also taken, "S5_1_2". Automatic
	/// ids force an increment of at least 1 and draw from the runoff or subcatchment sequence until
	/// an id is neither reserved nor existing.
	/// </summary>
	private string GetUniqueName(string outletName, bool fromOutlet)
	{
		string name;
		if (fromOutlet)
		{
			name = BuildNameFromOutlet(outletName, cmbStripSub.SelectedIndex());
			for (int i = 1; NameExists(name); i++)
			{
				name = string.Format("{0}_{1}", name, i);
			}
		}
		else
		{
			if (formMain.GetProject().IDincrement <= 0)
			{
				formMain.GetProject().IDincrement = 1;
			}
			if (isRunoffLayer)
			{
				do
				{
					name = formMain.GetProject().IDPrefixRunoff.GetNextId(formMain.GetProject().IDincrement);
				}
				while (usedNames.ContainsKey(name) || formMain.GetRunoffSettings().IdExists(name));
			}
			else
			{
				do
				{
					name = formMain.GetProject().IDPrefix[3].GetNextId(formMain.GetProject().IDincrement);
				}
				while (usedNames.ContainsKey(name) || formMain.GetProject().IsIdOnMap(name));
			}
		}
		return name;
	}

	/// <summary>
	/// Checks reserved names first, then runoff ids for runoff layers or map ids otherwise.
	/// </summary>
	private bool NameExists(string name)
	{
		if (isRunoffLayer)
		{
			return usedNames.ContainsKey(name) || formMain.GetRunoffSettings().IdExists(name);
		}
		return usedNames.ContainsKey(name) || formMain.GetProject().IsIdOnMap(name);
	}

	/// <summary>
	/// Ids are collected before deleting so the loops are not disturbed by removals; this resets
	/// both work layers before each polygon and after the run.
	/// </summary>
	private void ClearWorkLayers()
	{
		TGIS_LayerVector polygonLayer = (TGIS_LayerVector)(object)GIS.Get("Polygon");
		TGIS_LayerVector pointLayer = GetPointLayer();
		List<long> shapeIds = AppHelpers.GetAllShapeIds(polygonLayer);
		for (int i = 0; i < shapeIds.Count; i++)
		{
			polygonLayer.Delete(shapeIds[i]);
		}
		shapeIds = AppHelpers.GetAllShapeIds(pointLayer);
		for (int i = 0; i < shapeIds.Count; i++)
		{
			pointLayer.Delete(shapeIds[i]);
		}
	}

	/// <summary>
	/// Removes the originals before adding the pieces. Errors are shown but not rethrown, so the
	/// caller still re-enables and closes the form.
	/// </summary>
	private void ApplyResults()
	{
		try
		{
			RemoveOriginalShapes();
			AddResultShapes();
			formMain.RefreshViewer();
			formMain.RefreshStableView();
			formMain.RefreshAttributesAsync();
			if (isSubcatchmentLayer)
			{
				formMain.RefreshStatusSafe(true);
			}
			else if (formMain.gclass1_0 != null)
			{
				formMain.gclass1_0.RequestRefresh();
			}
		}
		catch (Exception e)
		{
			AppHelpers.ShowErrorDialog(e, null);
		}
	}

	/// <summary>
	/// Adds each Results piece to the source layer and copies its attributes across. The private
	/// FParams field of the added shape is set to null, replacing the per-shape parameters,
	/// including the preview colours, carried from Results.
	/// </summary>
	private void AddResultShapes()
	{
		TGIS_LayerVector resultsLayer = GetResultsLayer();
		List<long> shapeIds = AppHelpers.GetAllShapeIds(resultsLayer);
		Type type = typeof(TGIS_Shape);
		for (int i = 0; i < shapeIds.Count; i++)
		{
			TGIS_Shape result = resultsLayer.GetShape(shapeIds[i]);
			result = result.MakeEditable();
			TGIS_Shape added = sourceLayer.AddShape(result);
			added = added.MakeEditable();
			VectorLayerExtensions.CopyShapeAttributes(sourceLayer, result, added);
			AppHelpers.SetPrivateFieldValue(added, "FParams", type, null);
			if (!isSubcatchmentLayer && !isRunoffLayer)
			{
				ShapeExtensions.ApplyAutoExpressions(added);
			}
			else
			{
				formMain.gclass27_0.method_13(added, false, null, null);
			}
		}
	}

	/// <summary>
	/// Removes only polygons that produced pieces and were not marked skipped. Plain layers delete
	/// the shape directly, while subcatchment and runoff shapes go through gclass27_0.DeleteShape.
	/// </summary>
	private void RemoveOriginalShapes()
	{
		for (int i = 0; i < processedShapes.Count; i++)
		{
			if (skippedShapes.ContainsKey(processedShapes[i]))
			{
				continue;
			}
			if (!isSubcatchmentLayer && !isRunoffLayer)
			{
				sourceLayer.Delete(processedShapes[i]);
				continue;
			}
			TGIS_Shape shape = sourceLayer.GetShape(processedShapes[i]);
			shape = shape.MakeEditable();
			formMain.gclass27_0.DeleteShape(shape);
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

	/// <summary>
	/// The designer layout places the viewer at x 586, beyond the client size the constructor sets,
	/// so the viewer is hidden until a run moves it to (6, 6); the placeholder texts are replaced
	/// with localized strings.
	/// </summary>
	private void InitializeComponent()
	{
		pnlMain = new Panel();
		pnlNonSub = new Panel();
		cmbTextAttr = new ItemGridControl();
		label3 = new Label();
		cmbNumAttr = new ItemGridControl();
		label1 = new Label();
		label2 = new Label();
		lblLyr = new Label();
		pnlSub = new Panel();
		gridSub = new DataGridView();
		chkRenameSub = new Nevron.UI.WinForm.Controls.NCheckBox();
		cmbStripSub = new ItemGridControl();
		chkSetOutlet = new Nevron.UI.WinForm.Controls.NCheckBox();
		cmbLayer = new ItemGridControl();
		lblTitle = new Label();
		timeLabel = new Label();
		chkSelectedOnly = new Nevron.UI.WinForm.Controls.NCheckBox();
		lblSrcLyr = new Label();
		btnAnalyze = new Nevron.UI.WinForm.Controls.NButton();
		btnCancel = new Nevron.UI.WinForm.Controls.NButton();
		GIS = new TatukGIS.NDK.WinForms.TGIS_ViewerWnd();
		pnlMain.SuspendLayout();
		pnlNonSub.SuspendLayout();
		pnlSub.SuspendLayout();
		((System.ComponentModel.ISupportInitialize)gridSub).BeginInit();
		SuspendLayout();
		pnlMain.Controls.Add(pnlNonSub);
		pnlMain.Controls.Add(label2);
		pnlMain.Controls.Add(lblLyr);
		pnlMain.Controls.Add(pnlSub);
		pnlMain.Controls.Add(cmbLayer);
		pnlMain.Controls.Add(lblTitle);
		pnlMain.Controls.Add(timeLabel);
		pnlMain.Controls.Add(chkSelectedOnly);
		pnlMain.Controls.Add(lblSrcLyr);
		pnlMain.Location = new Point(0, 0);
		pnlMain.Name = "pnlMain";
		pnlMain.Size = new Size(468, 284);
		pnlMain.TabIndex = 0;
		pnlNonSub.Controls.Add(cmbTextAttr);
		pnlNonSub.Controls.Add(label3);
		pnlNonSub.Controls.Add(cmbNumAttr);
		pnlNonSub.Controls.Add(label1);
		pnlNonSub.Location = new Point(221, 12);
		pnlNonSub.Name = "pnlNonSub";
		pnlNonSub.Size = new Size(341, 73);
		pnlNonSub.TabIndex = 73;
		cmbTextAttr.IsHighlighted(false);
		cmbTextAttr.HighlightColor(Color.White);
		cmbTextAttr.Caption(null);
		cmbTextAttr.PopupWidth(166);
		cmbTextAttr.IsActive(true);
		cmbTextAttr.Location = new Point(124, 39);
		cmbTextAttr.Name = "cmbTextAttr";
		cmbTextAttr.Size = new Size(166, 19);
		cmbTextAttr.TabIndex = 8;
		label3.AutoSize = true;
		label3.Location = new Point(15, 16);
		label3.Name = "label3";
		label3.Size = new Size(95, 13);
		label3.TabIndex = 5;
		label3.Text = "Numeric attributes:";
		cmbNumAttr.IsHighlighted(false);
		cmbNumAttr.HighlightColor(Color.White);
		cmbNumAttr.Caption(null);
		cmbNumAttr.PopupWidth(166);
		cmbNumAttr.IsActive(true);
		cmbNumAttr.Location = new Point(124, 13);
		cmbNumAttr.Name = "cmbNumAttr";
		cmbNumAttr.Size = new Size(166, 19);
		cmbNumAttr.TabIndex = 7;
		label1.AutoSize = true;
		label1.Location = new Point(15, 41);
		label1.Name = "label1";
		label1.Size = new Size(77, 13);
		label1.TabIndex = 6;
		label1.Text = "Text attributes:";
		label2.AutoSize = true;
		label2.Location = new Point(25, 78);
		label2.Name = "label2";
		label2.Size = new Size(73, 13);
		label2.TabIndex = 31;
		label2.Text = "Polygon layer:";
		lblLyr.AutoSize = true;
		lblLyr.Location = new Point(116, 78);
		lblLyr.Name = "lblLyr";
		lblLyr.Size = new Size(65, 13);
		lblLyr.TabIndex = 30;
		lblLyr.Text = "place holder";
		pnlSub.Controls.Add(gridSub);
		pnlSub.Controls.Add(chkRenameSub);
		pnlSub.Controls.Add(cmbStripSub);
		pnlSub.Controls.Add(chkSetOutlet);
		pnlSub.Location = new Point(28, 127);
		pnlSub.Name = "pnlSub";
		pnlSub.Size = new Size(438, 127);
		pnlSub.TabIndex = 4;
		gridSub.ColumnCount = 4;
		gridSub.AllowUserToAddRows = false;
		gridSub.AllowUserToDeleteRows = false;
		gridSub.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
		gridSub.Location = new Point(64, 78);
		gridSub.Name = "gridSub";
		gridSub.Size = new Size(370, 43);
		gridSub.TabIndex = 8;
		chkRenameSub.ButtonProperties.BorderOffset = 2;
		chkRenameSub.Location = new Point(30, 28);
		chkRenameSub.Name = "chkRenameSub";
		chkRenameSub.Size = new Size(239, 17);
		chkRenameSub.TabIndex = 6;
		chkRenameSub.Text = "Name subcatchments based on outlets";
		cmbStripSub.IsHighlighted(false);
		cmbStripSub.HighlightColor(Color.White);
		cmbStripSub.Caption(null);
		cmbStripSub.PopupWidth(258);
		cmbStripSub.IsActive(true);
		cmbStripSub.Location = new Point(91, 51);
		cmbStripSub.Name = "cmbStripSub";
		cmbStripSub.Size = new Size(258, 18);
		cmbStripSub.TabIndex = 7;
		chkSetOutlet.ButtonProperties.BorderOffset = 2;
		chkSetOutlet.Location = new Point(0, 5);
		chkSetOutlet.Name = "chkSetOutlet";
		chkSetOutlet.Size = new Size(261, 17);
		chkSetOutlet.TabIndex = 5;
		chkSetOutlet.Text = "Assign subcatchment outlets to nodes";
		cmbLayer.IsHighlighted(false);
		cmbLayer.HighlightColor(Color.White);
		cmbLayer.Caption(null);
		cmbLayer.PopupWidth(258);
		cmbLayer.IsActive(true);
		cmbLayer.Location = new Point(119, 102);
		cmbLayer.Name = "cmbLayer";
		cmbLayer.Size = new Size(258, 19);
		cmbLayer.TabIndex = 2;
		lblTitle.AutoSize = true;
		lblTitle.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
		lblTitle.Location = new Point(25, 19);
		lblTitle.Name = "lblTitle";
		lblTitle.Size = new Size(77, 13);
		lblTitle.TabIndex = 28;
		lblTitle.Text = "place holder";
		timeLabel.AutoSize = true;
		timeLabel.Location = new Point(25, 39);
		timeLabel.Name = "lbl";
		timeLabel.Size = new Size(65, 13);
		timeLabel.TabIndex = 14;
		timeLabel.Text = "place holder";
		chkSelectedOnly.ButtonProperties.BorderOffset = 2;
		chkSelectedOnly.Location = new Point(28, 259);
		chkSelectedOnly.Name = "chkSelectedOnly";
		chkSelectedOnly.Size = new Size(273, 17);
		chkSelectedOnly.TabIndex = 9;
		chkSelectedOnly.Text = "Selected polygons only";
		lblSrcLyr.AutoSize = true;
		lblSrcLyr.Location = new Point(25, 103);
		lblSrcLyr.Name = "lblSrcLyr";
		lblSrcLyr.Size = new Size(59, 13);
		lblSrcLyr.TabIndex = 25;
		lblSrcLyr.Text = "Point layer:";
		btnAnalyze.Location = new Point(312, 290);
		btnAnalyze.Name = "btnAnalyze";
		btnAnalyze.Size = new Size(75, 23);
		btnAnalyze.TabIndex = 11;
		btnAnalyze.Text = "Analyze...";
		btnCancel.DialogResult = DialogResult.Cancel;
		btnCancel.Location = new Point(393, 290);
		btnCancel.Name = "btnCancel";
		btnCancel.Size = new Size(75, 23);
		btnCancel.TabIndex = 12;
		btnCancel.Text = "&Cancel";
		GIS.Cursor = Cursors.Default;
		GIS.Location = new Point(586, 39);
		GIS.MinZoomSize = -5;
		GIS.Name = "GIS";
		GIS.SelectionColor = Color.FromArgb(255, 255, 255);
		GIS.SelectionTransparency = 100;
		GIS.Size = new Size(472, 433);
		GIS.TabIndex = 88;
		AcceptButton = btnAnalyze;
		AutoScaleDimensions = new SizeF(6f, 13f);
		AutoScaleMode = AutoScaleMode.Font;
		CancelButton = btnCancel;
		ClientSize = new Size(1153, 557);
		Controls.Add(GIS);
		Controls.Add(pnlMain);
		Controls.Add(btnAnalyze);
		Controls.Add(btnCancel);
		Name = "FormVoronoi";
		pnlMain.ResumeLayout(false);
		pnlMain.PerformLayout();
		pnlNonSub.ResumeLayout(false);
		pnlNonSub.PerformLayout();
		pnlSub.ResumeLayout(false);
		((System.ComponentModel.ISupportInitialize)gridSub).EndInit();
		ResumeLayout(false);
	}
}
